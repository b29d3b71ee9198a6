/*
 * Carries one hide flag, stored as 0 or 1 in slot 0 and read back as true only when it equals 1.
 */
using System;

public class Hide_SyncEvent : SyncEvent
{
	public Hide_SyncEvent(string targetID, float triggerTime, bool hide
		): base(targetID, SyncEvent.EventType.Hide, triggerTime)
	{
		this._eventDataList.Add(Convert.ToInt32(hide));
	}
	
	public Hide_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	public bool Hide { get { return (int)_eventDataList[0] == 1; } }
}
