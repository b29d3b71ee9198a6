/*
 * Carries one spawn count as an int in slot 0, packed by the first constructor and unboxed by
 * SpawnCount on either form.
 */
using System;

public class Spawn_SyncEvent : SyncEvent
{
	public Spawn_SyncEvent(string targetID, float triggerTime
		, int spawnCount
		): base(targetID, SyncEvent.EventType.Spawn, triggerTime)
	{
		this._eventDataList.Add(spawnCount);
	}
	
	public Spawn_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}

	public int SpawnCount	{ get { return (int)_eventDataList[0]; } }
}
