/*
 * Marks the Active phase of the global interaction machine. On entry, on each Execute call and on
 * exit it stamps one shared event-state object with Active plus In, Execute or Out. It then
 * broadcasts that object to this GameObject and its children, so a GlobalEventsManager there can
 * drive the Active presenter. Entry also records analytics for the start of the active period.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIStateGlobalInteractionActive : AIState
{
	/// <summary>
	/// Created once per state and passed by reference in every broadcast, so a receiver that stores
	/// it sees each later change of status.
	/// </summary>
	private GlobalInteractionEventState _globalInteractionEventState = new GlobalInteractionEventState();
	
	public GlobalInteractionEventState InteractionEventState
	{
		get{return _globalInteractionEventState;}
	}
	
	/// <summary>
	/// base.In runs before the status is set and broadcast; with DontRequireReceiver, objects
	/// lacking a CurrentSocialEventStateReciever method are skipped without error.
	/// </summary>
	public override void In(float startTime, List<string> args)
	{
		base.In( startTime, args );
		_globalInteractionEventState.CurrentState = GlobalInteractionEvents.GlobalInteractionStateMachineState.Active;
		_globalInteractionEventState.CurrentInteractionStatus = GlobalInteractionEvents.CurrentGlobalInteractionStateStatus.In;
		
		BroadcastMessage("CurrentSocialEventStateReciever", _globalInteractionEventState, SendMessageOptions.DontRequireReceiver);

        Omniture.LogOmniture( "MQStats.trackActivePeriodStart", new object[] { gameObject.name });
        Analytics.Party.OnPartyStart();
	}
	
	/// <summary>
	/// Rebroadcasts Execute on each call; presenters compare status and bank index with what they
	/// last handled, so repeats only matter when the percentage moves the Active bank index.
	/// </summary>
	public override void Execute()
	{
		_globalInteractionEventState.CurrentState = GlobalInteractionEvents.GlobalInteractionStateMachineState.Active;
		_globalInteractionEventState.CurrentInteractionStatus = GlobalInteractionEvents.CurrentGlobalInteractionStateStatus.Execute;
		
		BroadcastMessage("CurrentSocialEventStateReciever", _globalInteractionEventState, SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// Sends Out after base.Out so presenters can queue the phase's exit clip.
	/// </summary>
	public override void Out(float startTime, List<string> args)
	{
		base.Out( startTime, args );
		_globalInteractionEventState.CurrentState = GlobalInteractionEvents.GlobalInteractionStateMachineState.Active;
		_globalInteractionEventState.CurrentInteractionStatus = GlobalInteractionEvents.CurrentGlobalInteractionStateStatus.Out;
		
		BroadcastMessage("CurrentSocialEventStateReciever", _globalInteractionEventState, SendMessageOptions.DontRequireReceiver);
	}
}
