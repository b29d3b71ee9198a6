/*
 * Reads a float timer from slot 0 and a collapse flag from slot 1, which is true only when that
 * slot holds 1.
 */
using System;

public class CollapsingPlatform_SyncEvent : SyncEvent
{
	public CollapsingPlatform_SyncEvent(SyncEvent syncEvent) : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		_eventDataList = syncEvent.EventDataList;
	}
	
	public float Timer { get { return (float)_eventDataList[0]; } }
	public bool Collapse { get { return (int)_eventDataList[1] == 1; } }
}
