/*
 * Marks the Done phase, mirroring the Active state. In, Execute and Out stamp a private
 * event-state object with Done and the matching status, then broadcast it to
 * CurrentSocialEventStateReciever receivers on this object and its children. Entry also sends an
 * analytics log and a party-end analytics call.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIStateGlobalInteractionDone : AIState 
{
	private GlobalInteractionEventState _globalInteractionEventState = new GlobalInteractionEventState();
	
	/// <summary>
	/// Resets the static percentage shared with the controller and the other states;
	/// GlobalEventsActiveState derives its animation phase from this value.
	/// </summary>
	public override void Start()
	{
		base.Start();
		GlobalInteractionController.PercentageOfRequiredInteractions = 0;	
	}
	
	/// <summary>
	/// The broadcast comes before the analytics calls, so presenters start the Done animation set
	/// first.
	/// </summary>
	public override void In(float startTime, List<string> args)
	{
		base.In( startTime, args );
		_globalInteractionEventState.CurrentState = GlobalInteractionEvents.GlobalInteractionStateMachineState.Done;
		_globalInteractionEventState.CurrentInteractionStatus = GlobalInteractionEvents.CurrentGlobalInteractionStateStatus.In;
		
		BroadcastMessage("CurrentSocialEventStateReciever", _globalInteractionEventState, SendMessageOptions.DontRequireReceiver);

        Omniture.LogOmniture( "MQStats.trackPartyStart", new object[] { gameObject.name });
        Analytics.Party.OnPartyEnd();
	}
	
	/// <summary>
	/// Repeated Execute broadcasts leave the Done presenter idle, because its bank index is fixed
	/// at 0 and the status does not change.
	/// </summary>
	public override void Execute()
	{
		_globalInteractionEventState.CurrentState = GlobalInteractionEvents.GlobalInteractionStateMachineState.Done;
		_globalInteractionEventState.CurrentInteractionStatus = GlobalInteractionEvents.CurrentGlobalInteractionStateStatus.Execute;
		
		BroadcastMessage("CurrentSocialEventStateReciever", _globalInteractionEventState, SendMessageOptions.DontRequireReceiver);
	}	
	
	/// <summary>
	/// Out lets the Done presenter queue entry 0's exit clip.
	/// </summary>
	public override void Out(float startTime, List<string> args)
	{
		base.Out( startTime, args );
		_globalInteractionEventState.CurrentState = GlobalInteractionEvents.GlobalInteractionStateMachineState.Done;
		_globalInteractionEventState.CurrentInteractionStatus = GlobalInteractionEvents.CurrentGlobalInteractionStateStatus.Out;
		
		BroadcastMessage("CurrentSocialEventStateReciever", _globalInteractionEventState, SendMessageOptions.DontRequireReceiver);
	}	
}
