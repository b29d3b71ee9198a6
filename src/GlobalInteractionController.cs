/*
 * Owns the state machine for the global interaction event. It keeps the completion percentage in a
 * static field that any component can read and updates it from GlobalInteractionEvent sync events.
 * It also reports which of the three phase states is running. The Active presenter reads the
 * percentage to choose its animation phase.
 */
using UnityEngine;

[AddComponentMenu("Characters/Controllers/SocialEvents/GlobalInteractionController")]
public class GlobalInteractionController : AIStateMachine
{
	AIStateGlobalInteractionInactive InactiveState;
	AIStateGlobalInteractionActive ActiveState;
	AIStateGlobalInteractionDone DoneState;
	
	[MQ]
	public int MinimumRequiredInteractions = 100;
	[MQ]
	public float RequiredInteractionsMultiplier = 1.4f;
    
    [MQ]
    public int BananasAwarded;
    [MQ]
    public float PartyDuration;

    [MQ]
    public float PollInterval = 5.0f;
	[MQ]
	public string TimedEventName = string.Empty;
	public TimedEvent TimedEvent = new TimedEvent();
	
	
	/// <summary>
	/// Static, so every controller and state shares one value; Start here and in the Inactive and
	/// Done states resets it to 0.
	/// </summary>
	private static int _percentageOfRequiredInteractions = 0;
    public GlobalEventPopupVO GlobalEventPopups;
    public bool IsMemberOnlyEvent = false;

    /// <summary>
    /// Coarse phase reported by GetActiveStateForController.
    /// </summary>
    public enum CurrentState
    {   
        INACTIVE,
        ACTIVE,
        DONE
    }
    
    public override void Start()
	{
        base.Start();
        _percentageOfRequiredInteractions = 0;
	}
	
	/// <summary>
	/// Only GlobalInteractionEvent sync events change the percentage, which takes
	/// PercentageComplete exactly as received.
	/// </summary>
	protected override void OnSyncEvent( SyncEvent syncEvent )
	{
		base.OnSyncEvent(syncEvent);
		GlobalInteractionEvent_SyncEvent syncT;
		switch(syncEvent.Type)
		{
			case SyncEvent.EventType.GlobalInteractionEvent:
			syncT = new GlobalInteractionEvent_SyncEvent(syncEvent);
			_percentageOfRequiredInteractions = syncT.PercentageComplete;
			break;
		}
	}
	
	/// <summary>
	/// Also written directly by the Inactive and Done states in their Start methods.
	/// </summary>
	public static int PercentageOfRequiredInteractions
	{
		get{return _percentageOfRequiredInteractions;}
		set{_percentageOfRequiredInteractions = value;}
	}
	
    /// <summary>
    /// Maps the running AI state to the enum by exact type. With no running state, a percentage
    /// above 0 gives ACTIVE and any other value INACTIVE; example: no state and 30 gives ACTIVE. An
    /// unrecognised state type also yields INACTIVE.
    /// </summary>
    public CurrentState GetActiveStateForController() {
        AIState activeState = GetActiveState();
        CurrentState stateToReturn = CurrentState.INACTIVE;

        if (activeState == null &&
            _percentageOfRequiredInteractions > 0) {
            stateToReturn = CurrentState.ACTIVE;
            return stateToReturn;
        }
        else if (activeState == null) {
            return stateToReturn;
        }

        if (activeState.GetType() == typeof(AIStateGlobalInteractionInactive)) {
            stateToReturn = CurrentState.INACTIVE;
        }
        else if (activeState.GetType() == typeof(AIStateGlobalInteractionActive)) {
            stateToReturn = CurrentState.ACTIVE;
        }
        else if (activeState.GetType() == typeof(AIStateGlobalInteractionDone)) {
            stateToReturn = CurrentState.DONE;
        }
        return stateToReturn;
    }
}
