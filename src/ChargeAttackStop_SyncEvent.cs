/*
 * Records the end of a charge attack in five slots: stop position X and Y, item id, zone id and a
 * hit id string, whose order the getters rely on.
 */
using System;

public class ChargeAttackStop_SyncEvent : SyncEvent
{
	public ChargeAttackStop_SyncEvent(string targetID, float triggerTime
		, float posX, float posY
		, int itemId, int zoneId
		, string hitId
		): base(targetID, SyncEvent.EventType.ChargeAttackStop, triggerTime)
	{
		this._eventDataList.Add(posX);
		this._eventDataList.Add(posY);
		this._eventDataList.Add(itemId);
		this._eventDataList.Add(zoneId);
		this._eventDataList.Add(hitId);
	}
	
	public ChargeAttackStop_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	public float PosX 		{ get { return (float)_eventDataList[0]; } }
	public float PosY 		{ get { return (float)_eventDataList[1]; } }
	
	public int ItemId 		{ get { return (int)_eventDataList[2]; } }
	public int ZoneId 		{ get { return (int)_eventDataList[3]; } }
	
	/// <summary>
	/// Slot 4 is cast straight to string, so a null hit id passed in reads back as null.
	/// </summary>
	public string HitId 	{ get { return (string)_eventDataList[4]; } }
}
