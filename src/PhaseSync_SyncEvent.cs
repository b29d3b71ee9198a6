/*
 * Carries a phase, an attack and a step number as three int slots; Phase, Attack and Step read
 * them back in that order from a built or a received event.
 */
using System;

public class PhaseSync_SyncEvent : SyncEvent
{
	public PhaseSync_SyncEvent(string targetID, float triggerTime
		, int currentPhase, int currentAttack, int currentStep
		): base(targetID, SyncEvent.EventType.PhaseSync, triggerTime)
	{
		this._eventDataList.Add(currentPhase);
		this._eventDataList.Add(currentAttack);
		this._eventDataList.Add(currentStep);
	}
	
	public PhaseSync_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	public int Phase { get { return (int)_eventDataList[0]; } }
	public int Attack { get { return (int)_eventDataList[1]; } }
	public int Step { get { return (int)_eventDataList[2]; } }
}
