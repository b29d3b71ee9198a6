/*
 * Marks the Inactive phase. In, Execute and Out stamp a private event-state object with InActive
 * and the matching status and broadcast it by name to this object and its children.
 * GlobalEventsManager routes it to the Inactive presenter there, which also sets its percentage
 * display to 0.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIStateGlobalInteractionInactive : AIState
{
	private GlobalInteractionEventState _globalInteractionEventState = new GlobalInteractionEventState();
	
	/// <summary>
	/// Clears the static completion percentage read by the Active presenter and the controller's
	/// state query.
	/// </summary>
	public override void Start()
	{
		base.Start();
		GlobalInteractionController.PercentageOfRequiredInteractions = 0;	
	}
	
	/// <summary>
	/// The first broadcast of this phase; the Inactive presenter queues entry 0's In clip in
	/// response.
	/// </summary>
	public override void In(float startTime, List<string> args)
	{
		base.In( startTime, args );
		_globalInteractionEventState.CurrentState = GlobalInteractionEvents.GlobalInteractionStateMachineState.InActive;
		_globalInteractionEventState.CurrentInteractionStatus = GlobalInteractionEvents.CurrentGlobalInteractionStateStatus.In;
		
		BroadcastMessage("CurrentSocialEventStateReciever", _globalInteractionEventState, SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// Status Execute makes the presenter queue entry 0's loop clip, preceded by the In clip if
	/// that was not the last clip it queued.
	/// </summary>
	public override void Execute()
	{
		_globalInteractionEventState.CurrentState = GlobalInteractionEvents.GlobalInteractionStateMachineState.InActive;
		_globalInteractionEventState.CurrentInteractionStatus = GlobalInteractionEvents.CurrentGlobalInteractionStateStatus.Execute;
		
		BroadcastMessage("CurrentSocialEventStateReciever", _globalInteractionEventState, SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// Out makes the presenter queue entry 0's exit clip.
	/// </summary>
	public override void Out( float startTime, List<string> args )
	{
		base.Out( startTime, args );
		_globalInteractionEventState.CurrentState = GlobalInteractionEvents.GlobalInteractionStateMachineState.InActive;
		_globalInteractionEventState.CurrentInteractionStatus = GlobalInteractionEvents.CurrentGlobalInteractionStateStatus.Out;
		
		BroadcastMessage("CurrentSocialEventStateReciever", _globalInteractionEventState, SendMessageOptions.DontRequireReceiver);
	}
}
