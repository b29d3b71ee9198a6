using System;
using UnityEngine;

public class UIEmoteMenu : MonoBehaviour
{
	public UnityEngine.Texture2D[] Backgrounds;
	
	private UIContainer _backgroundContainer;
	private UIContainer _disabledPremiumButtonGroup;

	private void Start() {
        _backgroundContainer = gameObject.GetComponent<UIContainer>();
        _disabledPremiumButtonGroup = transform.FindChild("DisabledPremiumButtonGroup").GetComponent<UIContainer>();
		// Applied once by hand because the event below only fires on later changes.
		SubscribeStatusUpdated(GameFlow.Subscribe);
		
	   /*
		* This block of code finds the buttons in the menu that are enabled for omniture tracking and tracks the emote buttons onlay 
		* when they become visible
		*/
		UIButton[] buttonList = transform.GetComponentsInChildren<UIButton>();
		string emoteList = "";
		for (int ii = 0; ii < buttonList.Length; ii++) 
		{
			if (buttonList[ii].GetDisplay() && buttonList[ii].MessageOnClick=="EmoteClicked")
			{
				if(emoteList!="")
				{
					emoteList += ", ";
				}
				emoteList += buttonList[ii].MessageDataOnClick; 
			}
		}
		// The list is comma separated, for example "wave, dance"; it is empty if no visible emote
		// buttons exist.
		Omniture.LogOmniture("MQStats.emoteSelectionStarted",new object[]{emoteList});
		
		//Make sure that updates regarding the player subscription status change the scale state of the buttons
		GameFlow.SubscribeStatusUpdated += SubscribeStatusUpdated;
	}

	private void EmoteClicked(string emoteName) {
		GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.EmotesWheel);
		GameFlow.StateActEmote.SetEmoteChosen(emoteName, -1.0f);
		
		Omniture.LogOmniture("MQStats.emoteSelected",new object[]{emoteName});

		if (Debug.isDebugBuild)
			Debug.Log("Do emote " + emoteName);

        AvatarSyncEventGenerator avatarSyncEventGenerator = GameFlow.Player.GetComponent<AvatarSyncEventGenerator>();
        avatarSyncEventGenerator.GenerateEmoteEvent(emoteName);
	}

	private void BlockedEmoteClicked(string emoteName) {
		if (Debug.isDebugBuild)
			Debug.Log("Blocked premium emote " + emoteName);
		
		GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.EmotesWheel);
		GameFlow.ContextualPopup.OpenEmote();
	}

    private void SubscribeStatusUpdated(bool subscribed)
    {
        _disabledPremiumButtonGroup.SetDisplay(!subscribed);
        // Backgrounds needs at least two entries: index 0 for subscribers, index 1 otherwise.
        _backgroundContainer.ChangeNormalBackground(Backgrounds[subscribed ? 0 : 1]);
    }

	private void OnEnable() {
		// On the first enable Start has not run yet and subscribes by itself.
		if (_backgroundContainer != null) {
			SubscribeStatusUpdated(GameFlow.Subscribe);
			GameFlow.SubscribeStatusUpdated += SubscribeStatusUpdated;
		}
	}

	/// <summary>
	/// Unsubscribes while the menu is disabled; OnEnable subscribes again once Start has run.
	/// </summary>
	private void OnDisable() {
		GameFlow.SubscribeStatusUpdated -= SubscribeStatusUpdated;
	}
	
    [System.Serializable]
	public class PremiumButtonGroup
    {
        public UIButton Enabled;
        public UIButton Disabled;
    }

}
