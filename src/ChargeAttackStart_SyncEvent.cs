/*
 * Records the start of a charge attack in six slots: maximum X and Y position, X and Y velocity,
 * item id and zone id. The first constructor fills them in that order; the second takes a received
 * event's list, and the getters read by the same indexes.
 */
using System;

public class ChargeAttackStart_SyncEvent : SyncEvent
{
	public ChargeAttackStart_SyncEvent(string targetID, float triggerTime
		, float maxPosX, float maxPosY
		, float velocityX, float velocityY
		, int itemId, int zoneId
		): base(targetID, SyncEvent.EventType.ChargeAttackStart, triggerTime)
	{
		this._eventDataList.Add(maxPosX);
		this._eventDataList.Add(maxPosY);
		this._eventDataList.Add(velocityX);
		this._eventDataList.Add(velocityY);
		this._eventDataList.Add(itemId);
		this._eventDataList.Add(zoneId);
	}
	
	public ChargeAttackStart_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	public float MaxPosX 		{ get { return (float)_eventDataList[0]; } }
	public float MaxPosY 		{ get { return (float)_eventDataList[1]; } }
	
	public float VelocityX		{ get { return (float)_eventDataList[2]; } }
	public float VelocityY 		{ get { return (float)_eventDataList[3]; } }
	
	public int ItemId 			{ get { return (int)_eventDataList[4]; } }
	public int ZoneId 			{ get { return (int)_eventDataList[5]; } }

}
