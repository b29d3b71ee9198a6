/*
 * Carries a damage type and a damage amount as two int slots, packed in that order and unboxed by
 * the same indexes.
 */
using System;

public class Damage_SyncEvent : SyncEvent
{
	public Damage_SyncEvent(string targetID, float triggerTime
		, int damageType, int damage
		): base(targetID, SyncEvent.EventType.Damage, triggerTime)
	{
		this._eventDataList.Add(damageType);
		this._eventDataList.Add(damage);
		
	}
	
	public Damage_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	public int DamageType { get { return (int)_eventDataList[0]; } }
	public int Damage { get { return (int)_eventDataList[1]; } }
	
	
}
