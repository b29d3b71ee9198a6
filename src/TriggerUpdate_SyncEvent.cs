/*
 * Carries one interaction count as an int in slot 0, written by the first constructor and read by
 * NbInteractions.
 */
using System;

public class TriggerUpdate_SyncEvent : SyncEvent
{
	public TriggerUpdate_SyncEvent(string targetID, float triggerTime
		,  int nbInteractions
		): base(targetID, SyncEvent.EventType.TriggerUpdate, triggerTime)
	{
		this._eventDataList.Add(nbInteractions);
	}
	
	public TriggerUpdate_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	public int NbInteractions	 		{ get { return (int)_eventDataList[0]; } }
}
