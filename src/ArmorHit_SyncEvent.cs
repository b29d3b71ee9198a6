/*
 * Wraps an incoming event and reads a health value from the first slot of its data.
 */
using System;

public class ArmorHit_SyncEvent : SyncEvent
{
	public ArmorHit_SyncEvent(SyncEvent syncEvent) : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		_eventDataList = syncEvent.EventDataList;
	}
	
	public int Health { get { return (int)_eventDataList[0]; } }
}
