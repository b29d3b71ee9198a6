/*
 * Mutable phase-and-status pair that the AI states fill in and broadcast; it starts as InActive
 * with status In. Receivers hold a reference to it, not a copy.
 */
using UnityEngine;

public class GlobalInteractionEventState
{
	private GlobalInteractionEvents.GlobalInteractionStateMachineState _currentState = GlobalInteractionEvents.GlobalInteractionStateMachineState.InActive;
	private GlobalInteractionEvents.CurrentGlobalInteractionStateStatus _currentInteractionStatus = GlobalInteractionEvents.CurrentGlobalInteractionStateStatus.In;
	
#region Public property accessors
	public GlobalInteractionEvents.GlobalInteractionStateMachineState CurrentState
	{
		get{return _currentState;}
		set{_currentState = value;}
	}
	
	public GlobalInteractionEvents.CurrentGlobalInteractionStateStatus CurrentInteractionStatus
	{
		get{return _currentInteractionStatus;}
		set{_currentInteractionStatus = value;}
	}
#endregion
}
