/*
 * Activates a linked trigger receiver and shows an object the first time the player's avatar
 * enters, and can follow up with a companion dialog. On entry it asks CompanionEvents for an event
 * keyed by level and object id. If one exists and BlockingInputDuration is positive, it focuses
 * the tutorial on this object and blocks input. When the duration ends, Update unblocks input and
 * opens CompanionDialog, and OpenMenuLoadedCompanionDialog fills it with the event text.
 * Destroying that dialog enables OnEndObjectToEnable. Once the player is instantiated, both enable
 * targets start hidden.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Trigger/LocalTriggerController")]
public class LocalTriggerController : DataComponentAccessor
{
	[MQ]
    public int ObjectToActivate = -1;
	[MQ]
    public int ObjectToEnable = -1;
	[MQ]
    public int OnEndObjectToEnable = -1;
	[MQ]
    public float BlockingInputDuration;
	
	/// <summary>
	/// Time.time at which the input block ends. A value of -1 means no block is pending.
	/// </summary>
	private float _inputblockingEndTime = -1;
	bool _activated = false;
	/// <summary>
	/// Refreshed on every qualifying entry and read later by the dialog callback.
	/// </summary>
	CompanionDefines.CompanionEvent _activeCompanionEvent;
	
	void Start()
	{
		GameFlow.PlayerInstantiated += PlayerInstantiated;
		// Removing before adding keeps a single subscription, even if OnEnable already registered
		// the handler.
		GameFlow.HUDWindow.MenuDestroyedDone -= OnMenuUpdate;
		GameFlow.HUDWindow.MenuDestroyedDone += OnMenuUpdate;
	}
	
	void Update()
	{
		// Example: entry at 5.0 with BlockingInputDuration 3 sets the end time to 8.0. The first
		// frame after 8.0 runs this block once, then resets the end time to -1.
		if(BlockingInputDuration != 0 && _inputblockingEndTime > 0 && Time.time > _inputblockingEndTime)
		{
			TutorialData.ResetTutorialFocus();
			GameFlow.InputController.BlockInput(false, this);

			// The handler is registered before OpenMenu so it sees the instantiation. Removing it
			// first prevents duplicate handlers.
			GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedCompanionDialog;
			GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuLoadedCompanionDialog;

            GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.CompanionDialog);
			
			_inputblockingEndTime = -1f;
		}
	}
	
    void OnTriggerEnter(Collider hit)
    {
        // The player is recognised by instance id. _activated stops later entries from repeating
        // the activation.
        if(hit != null && GameFlow.Player != null && !_activated && hit.gameObject.GetInstanceID() == GameFlow.Player.GetInstanceID())
        {
			AvatarController avatarController = hit.GetComponent<AvatarController>();		
			ObjectUniqueId oid = gameObject.GetComponent<ObjectUniqueId>();
			int currentLevelID = GameFlow.WorldGraph.LevelIDFromName(GameFlow.SceneData.LevelNameInLevelEditor);
			// The key joins the level id and this object's ObjectUniqueId with an underscore, so
			// level 12 and object 345 give "12_345".
			_activeCompanionEvent = GameFlow.CompanionEvents.CompanionEventValidation(currentLevelID.ToString()+"_"+oid.ObjectId);
			
			// Only colliders that carry an AvatarController activate the trigger.
			if (avatarController != null)
			{
				Activate(true);
				
				// Input is blocked only when a companion event applies and the duration is
				// positive.
				if (_activeCompanionEvent != null && BlockingInputDuration>0)
				{
	                TutorialData.SetTutorialFocus(this.gameObject);
					_inputblockingEndTime = Time.time + BlockingInputDuration;
					GameFlow.InputController.BlockInput(true, this);
				}
			}
        }
		
    }
	
	/// <summary>
	/// Changes the flag without sending events or toggling objects, unlike Activate.
	/// </summary>
	public void SetActivated(bool activate)
	{
		_activated = activate;	
	}
	
	public void Activate(bool activate)
	{
		// Does nothing when the state is unchanged, so repeated calls do not resend events.
		if(_activated == activate)
			return;
		
		_activated = activate;
		
		if (_activated)
		{
			// Activation goes out as a sync event through the room manager, while deactivation
			// below calls the receiver directly.
			TriggerReceiver_SyncEvent receivedEvent = new TriggerReceiver_SyncEvent(ObjectToActivate.ToString(), Clock.time,"-1", true, 0);
            GameFlow.RoomManager.PushEvent(receivedEvent);
		}
		else
		{
			GameObject go = GameFlow.GetSceneObject(ObjectToActivate.ToString());
			if (go != null)
			{
				TriggerReceiver triggerReceiver = go.GetComponent<TriggerReceiver>();
				if (triggerReceiver != null)
					triggerReceiver.Activate(_activated, 0);
			}
		}
		
		// ObjectToEnable follows the activation state in both directions.
		GameObject sceneObject = GameFlow.GetSceneObject(ObjectToEnable.ToString());
		if (sceneObject != null)
			sceneObject.active = _activated;
	}
	
    public void OpenMenuLoadedCompanionDialog(string menuOpened, object data)
    {
        // Ignores other menus and unsubscribes itself, so the dialog is filled once per opening.
        if(menuOpened == GameFlow.HUDWindow.CompanionDialog.MenuName)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedCompanionDialog;
            GameFlow.HUDWindow.CompanionDialog.Menu.GetComponent<UIDialogBox>().InitializeDialogBox(this.gameObject, null, _activeCompanionEvent.EventMessage, false, VoiceOverController.VOContext.comp, _activeCompanionEvent.EventId);
        }
    }
	
    private void PlayerInstantiated(bool isIntantiated)
    {
        if(isIntantiated)
        {
            // Unsubscribes on the first true notification, so the objects are hidden only once.
            GameFlow.PlayerInstantiated -= PlayerInstantiated;
			GameObject sceneObject = GameFlow.GetSceneObject(ObjectToEnable.ToString());
			if (sceneObject != null)
				sceneObject.active = false;
			
			sceneObject = GameFlow.GetSceneObject(OnEndObjectToEnable.ToString());
			if (sceneObject != null)
				sceneObject.active = false;
        }
    }

    private void OnEnable()
    {
        if(GameFlow.HUDWindow != null)
        {
            GameFlow.HUDWindow.MenuDestroyedDone -= OnMenuUpdate;
            GameFlow.HUDWindow.MenuDestroyedDone += OnMenuUpdate;
        }
    }

    private void OnDisable()
    {
        GameFlow.PlayerInstantiated-= PlayerInstantiated;
        if(GameFlow.HUDWindow != null)
        {
            GameFlow.HUDWindow.MenuDestroyedDone -= OnMenuUpdate;
        }
    }

    public void OnMenuUpdate(string menuName, object data)
    {
        // Closing the companion dialog reveals OnEndObjectToEnable.
        if(menuName == GameFlow.HUDWindow.CompanionDialog.MenuName)
        {
            GameObject refObj = GameFlow.GetSceneObject(OnEndObjectToEnable.ToString());
			if (refObj != null)
                refObj.active = true;
        }
    }
}
