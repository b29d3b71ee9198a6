/*
 * Carries current health, maximum health and an origin string in three slots, written by the first
 * constructor and read back by index from either.
 */
using System;

public class Health_SyncEvent : SyncEvent
{
	public Health_SyncEvent(string targetID, float triggerTime
		, int health, int maxHealth
		, string origin
		): base(targetID, SyncEvent.EventType.Health, triggerTime)
	{
		this._eventDataList.Add(health);
		this._eventDataList.Add(maxHealth);
		// The origin is stored as given, so a null origin reads back as null.
		this._eventDataList.Add(origin);
	}
	
	public Health_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	public int Health { get { return (int)_eventDataList[0]; } }
	public int MaxHealth { get { return (int)_eventDataList[1]; } }
	public string Origin { get { return (string)_eventDataList[2]; } }
}
