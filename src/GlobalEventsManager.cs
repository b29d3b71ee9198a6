/*
 * Receives phase broadcasts from the AI states and routes each one to the matching presenter on
 * this object. Before routing, it gives all three presenters the same event-state reference. It
 * also keeps a completion percentage for the inspector: 0 when InActive, the controller's shared
 * value when Active and 100 when Done. The RequireComponent list guarantees the presenters and the
 * animation, sound and particle components they fetch are present.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
[RequireComponent(typeof(GlobalEventsDoneState))]
[RequireComponent(typeof(SoundController))]
[RequireComponent(typeof(ParticlesController))]
[RequireComponent(typeof(GlobalInteractionAnimationState))]
[RequireComponent(typeof(GlobalEventsActiveState))]
[RequireComponent(typeof(GlobalEventsInactiveState))]
public class GlobalEventsManager : MonoBehaviour, IInspectable
{
	private GlobalEventsInactiveState _globalEventsInactiveState;
	private GlobalEventsActiveState _globalEventsActiveState;
	private GlobalEventsDoneState _globalEventsDoneState;
	
	/// <summary>
	/// Feeds only the inspector description.
	/// </summary>
	int _percentageComplete = 0;
	
	void IInspectable.PreProcessInspectorContent( ref InspectorDefines.InspectedObjectInfos inspectorInfos )
	{

	}

    void IInspectable.PostProcessInspectorContent( ref InspectorDefines.InspectedObjectInfos inspectorInfos ) 
	{

	}

    /// <summary>
    /// Keeps the first line of the existing description and appends the percentage unless the
    /// stored state is InActive. This relies on a broadcast having already set the inactive
    /// presenter's state.
    /// </summary>
    void IInspectable.UpdateInspectorContent( ref InspectorDefines.InspectedObjectInfos inspectorInfos ) 
	{
		string desc = inspectorInfos.Description.Split(new char [] { '\n' })[0];
		if( _globalEventsInactiveState.CurrentGlobalInteractionEventState.CurrentState != GlobalInteractionEvents.GlobalInteractionStateMachineState.InActive )
		{
			desc += "\nPercent complete : " + _percentageComplete + "%"; 
		}

		inspectorInfos.Description = desc;
	}

	// Use this for initialization
	private void Start()
	{
		// Presenters are fetched here once; the receiver below relies on them being set.
		_globalEventsInactiveState = GetComponent<GlobalEventsInactiveState>();
		_globalEventsActiveState = GetComponent<GlobalEventsActiveState>();
		_globalEventsDoneState = GetComponent<GlobalEventsDoneState>();
	}
	
	/// <summary>
	/// Reachable by BroadcastMessage although private. All presenters receive the state before any
	/// handles it, so their particle checks use the latest phase.
	/// </summary>
	private void CurrentSocialEventStateReciever(GlobalInteractionEventState globalInteractionEventState)
	{
		_globalEventsInactiveState.CurrentGlobalInteractionEventState = globalInteractionEventState;
		_globalEventsActiveState.CurrentGlobalInteractionEventState = globalInteractionEventState;
		_globalEventsDoneState.CurrentGlobalInteractionEventState = globalInteractionEventState;
		
		switch(globalInteractionEventState.CurrentState)
		{
			case GlobalInteractionEvents.GlobalInteractionStateMachineState.InActive:
				_percentageComplete = 0;
				_globalEventsInactiveState.HandleInteraction(globalInteractionEventState);
				break;
			case GlobalInteractionEvents.GlobalInteractionStateMachineState.Active:
				_percentageComplete = GlobalInteractionController.PercentageOfRequiredInteractions;
				_globalEventsActiveState.HandleInteraction(globalInteractionEventState);
				break;
			case GlobalInteractionEvents.GlobalInteractionStateMachineState.Done:
				_percentageComplete = 100;
				_globalEventsDoneState.HandleInteraction(globalInteractionEventState);
				break;
		}
	}
}
