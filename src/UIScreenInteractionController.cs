/*
 * Routes clicks on world objects by layer. Clicking GameFlow.Slave opens the emote wheel, clicking
 * any other object on the Slave layer opens a social contextual menu for it, and clicking a nearby
 * NPC while idle sends a trigger event to the server. During target tracking, either kind of Slave
 * click launches a targeted weapon instead. The social menu finishes opening later, so the clicked
 * controller is kept in a field and passed to the menu by a one-shot MenuInstantiateDone handler.
 */
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/MainWindow/UIScreenInteractionController")]
public class UIScreenInteractionController : MonoBehaviour {

	private UITexture _renderTexture;
	private StateActEmote _stateActEmote;

	private string _clickedSlaveName = string.Empty;
	/// <summary>
	/// Clicked controller kept between the click and the menu's MenuInstantiateDone event, which
	/// passes it to the menu.
	/// </summary>
	private SlaveController _clickedSlaveController = null;

	public void OnObjectClick(Transform objectClicked) {
		int layer = objectClicked.gameObject.layer;

		// Matching on name as well as layer separates GameFlow.Slave from other objects on the
		// Slave layer, which take the next branch.
		if (GameFlow.Slave != null && GameFlow.Player != null && layer == LayerMask.NameToLayer("Slave") && objectClicked.gameObject.name == GameFlow.Slave.name ) {
			
			//Handle game flow for catching a pet during a tracking mission seperately from the emotes wheel toast...
			if (GameFlow.HUDWindow.TargetTracking) {
				SlaveController slaveController = objectClicked.gameObject.GetComponent<SlaveController>();

				// No shot is fired if either the clicked controller or GameFlow.SlaveController
				// has isDoNotMorph set.
				if (slaveController != null && !slaveController.isDoNotMorph && !GameFlow.SlaveController.isDoNotMorph){
					GameFlow.SlaveController.LaunchTargetedWeapon(slaveController.CharacterName, GameFlow.MorphingManager.morphOverride, 150f);
				}
				
			}
			else if (GameFlow.HUDWindow.EmotesWheel.Menu == null && GameFlow.PlayerController.GetSM().GetCurrentState().GetType() == typeof(StateIdle) && !GameFlow.HUDWindow.PlayerInNewbZone) {
				// Reached only when the wheel is not open, the player is in StateIdle and
				// PlayerInNewbZone is false; the texture and emote state are looked up once and
				// cached.
				GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.EmotesWheel);
				if (_renderTexture == null)
					_renderTexture = transform.FindChild("1_Texture").GetComponent<UITexture>();
				if (_stateActEmote == null)
					_stateActEmote = GameFlow.StateActEmote;
			}
			
		} else if (layer == LayerMask.NameToLayer("Slave")) {
			//Handle game flow for catching a pet during a tracking mission seperately from the contextual menu...
			if (GameFlow.HUDWindow.TargetTracking) {
				SlaveController slaveController = objectClicked.gameObject.GetComponent<SlaveController>();

				if (slaveController != null && !slaveController.isDoNotMorph && !GameFlow.SlaveController.isDoNotMorph)
				{
					GameFlow.SlaveController.LaunchTargetedWeapon(slaveController.CharacterName, GameFlow.MorphingManager.morphOverride, 150f);
				}
			}
			else if (GameGlobals.GetToolTip() != null) 
			{
                UIMouseEventsHandler mouseEvents = GameGlobals.GetToolTip().GetComponent<UIMouseEventsHandler>();
                if (mouseEvents != null && mouseEvents.SelectObject)
                {
                    _clickedSlaveController = objectClicked.gameObject.GetComponent<SlaveController>();
                    _clickedSlaveName = _clickedSlaveController.CharacterName;

                    if (UISocialContextualMenu.USE_VERSION_2)
                    {
                        // Subscribing before OpenMenu puts the handler in place whenever the event
                        // is raised; USE_VERSION_2 picks which menu and handler pair is used.
                        GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuLoadedSocialContextualMenuV2;
                        GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.SocialContextualMenuV2);
                    }
                    else
                    {
                        GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuLoadedSocialContextualMenu;
                        GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.SocialContextualMenu);
                    }

				}
			}

		} else if ((layer == LayerMask.NameToLayer("NPC")) && (GameFlow.PlayerController.GetSM().GetCurrentState().GetType() == typeof(StateIdle)) ){
			// Only NPCs within 5 units of the player along x react, and only while the player is
			// idle.
			if ( Mathf.Abs(objectClicked.transform.position.x - GameFlow.Player.transform.position.x) < 5.0f )
			{
				ObjectUniqueId uniqueIdComponent = objectClicked.gameObject.GetComponent<ObjectUniqueId>();
				GameFlow.Log("Clicked " + objectClicked.name + " " + uniqueIdComponent.ObjectId);
				
				// The server queue receives the NPC's ObjectId stamped with Clock.time.
				Trigger_SyncEvent trigger_SyncEvent = new Trigger_SyncEvent(uniqueIdComponent.ObjectId, Clock.time, false, string.Empty, true);
				GameFlow.RoomManager.PushEventInServerQueue(trigger_SyncEvent);
			}
		}
	}

	const int T0CR_09_05 = 934;
	private bool HasAcceptedOrCompletedT0CR_09_05()
	{
		// True once quest T0CR_09_05 has been accepted, or completed and validated.
		return GameFlow.QuestManager.IsQuestAccepted(T0CR_09_05) || GameFlow.QuestManager.IsQuestCompletedAndValidated(T0CR_09_05);
	}

    private void OpenMenuLoadedSocialContextualMenu(string menuToOpen, object data)
	{
		// Detaches on the first event it receives, whichever menu that event reports, so each
		// click passes the slave on at most once.
		GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedSocialContextualMenu;
		
		// The event reports any menu, so this name check keeps other menus from receiving the
		// slave.
		if (menuToOpen == GameFlow.HUDWindow.SocialContextualMenu.MenuName)
		{
			SetSlaveClickedInMenu();
		}
    }

    private void SetSlaveClickedInMenu()
    {
        UISocialContextualMenu socialContextual = GameFlow.HUDWindow.SocialContextualMenu.Menu.GetComponent<UISocialContextualMenu>();
        if (socialContextual != null)
        {
            socialContextual.SetSlaveClicked(_clickedSlaveController);
        }
    }

    private void OpenMenuLoadedSocialContextualMenuV2(string menuToOpen, object data)
    {
        GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedSocialContextualMenuV2;

        if (menuToOpen == GameFlow.HUDWindow.SocialContextualMenuV2.MenuName)
        {
            SetSlaveClickedInMenuV2();
        }
    }

    private void SetSlaveClickedInMenuV2()
    {
        UISocialContextualMenuVersion2 socialContextual = GameFlow.HUDWindow.SocialContextualMenuV2.Menu.GetComponent<UISocialContextualMenuVersion2>();
        if (socialContextual != null)
        {
            socialContextual.SetSlaveClicked(_clickedSlaveController, false, null);
        }
    }
    

	public Vector2 WorldToUIPosition(Vector3 worldPosition) {
		Vector3 mainPos = GameFlow.SceneCamera.WorldToScreenPoint(worldPosition);
		// we set the scaledPos to a fit a false UIViewPort of 800x600 and move the tooltip to the clicked point
		// note : before GUIUtiliy.ScreenToGUIPoint, Y axis was inversed
		mainPos.x *= 800 / (float)Screen.width;
		// Example: on a 1600x1200 screen, screen point (400, 300) becomes (200, 150) before the
		// GUI conversion; z is dropped.
		mainPos.y *= 600 / (float)Screen.height;

		Vector2 screenPos = GUIUtility.ScreenToGUIPoint(new Vector2(mainPos.x, mainPos.y));
		return screenPos;
	}
}
