using UnityEngine;

using CompanionDefines;

/// <summary>
/// Local trigger that starts a LocalAnimationPlayer on another object when the idle player
/// interacts.
/// </summary>
[AddComponentMenu("GameObjects/Trigger/LocalCompanionTriggerController")]
public class LocalCompanionTriggerController : DataComponentAccessor 
{
    // COMPANION TRIGGER VARIABLES ///////////////////////////////////////////////

    // Settings set from the lua scripts
    [MQ]
    public int NotifyObjectId = -1;

    bool _interactionCalled = false;
	/////////////////////////////////////////////////////////

    /////////////////////////////////////////////////////////
    // Start
    /////////////////////////////////////////////////////////
	void Start () 
	{
		
	}
	
    public void Interaction()
    {
        // _interactionCalled is never set, so repeats are stopped only by deactivating this
        // object.
        if (!_interactionCalled)
        {
            // We only authorize the interaction if the player is idle
            if (GameFlow.Player.GetComponent<StateMachine>().GetCurrentState().GetType() == typeof(StateIdle))
            {
                // The target must have a LocalAnimationPlayer, otherwise PlayStart throws on null.
                GameObject notifyObject = GameFlow.GetSceneObject(NotifyObjectId.ToString());

                if (notifyObject != null)
                {
                    LocalAnimationPlayer localAnimationPlayer = notifyObject.GetComponent<LocalAnimationPlayer>();

                    localAnimationPlayer.PlayStart();

                    // hide the interaction key
                    GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);

                    // hide the trigger
                    this.gameObject.active = false;
                }
            }
        }
    }
}
