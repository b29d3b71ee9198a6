/*
 * Describes a charge attack in ten slots: a stomping flag, start position, start delay, speed,
 * maximum position, item id and zone id. Values go in by parameter order and come out by index
 * through the getters, on a freshly built event or on one made from a received event.
 */
using System;

public class ChargeAttack_SyncEvent : SyncEvent
{
	public ChargeAttack_SyncEvent(string targetID, float triggerTime
		, bool isStomping
		, float posX, float posY, float startDelay
		, float speedX, float speedY
		, float maxPosX, float maxPosY
		, int itemId, int zoneId
		): base(targetID, SyncEvent.EventType.ChargeAttack, triggerTime)
	{
		// Converting the bool to 0 or 1 lets the getter unbox slot 0 as an int.
		this._eventDataList.Add(Convert.ToInt32(isStomping));
		this._eventDataList.Add(posX);
		this._eventDataList.Add(posY);
		this._eventDataList.Add(startDelay);
		this._eventDataList.Add(speedX);
		this._eventDataList.Add(speedY);
		this._eventDataList.Add(maxPosX);
		this._eventDataList.Add(maxPosY);
		this._eventDataList.Add(itemId);
		this._eventDataList.Add(zoneId);
	}
	
	public ChargeAttack_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	/// <summary>
	/// IsCharging reads slot 0, which the first constructor fills from isStomping.
	/// </summary>
	public bool IsCharging	{ get { return (int)_eventDataList[0] == 1; } }

	public float PosX	 	{ get { return (float)_eventDataList[1]; } }
	public float PosY 		{ get { return (float)_eventDataList[2]; } }
	
	public float StartDelay { get { return (float)_eventDataList[3]; } }
	
	public float SpeedX 	{ get { return (float)_eventDataList[4]; } }
	public float SpeedY 	{ get { return (float)_eventDataList[5]; } }
	
	public float MaxPosX 	{ get { return (float)_eventDataList[6]; } }
	public float MaxPosY 	{ get { return (float)_eventDataList[7]; } }
	
	public int ItemId 		{ get { return (int)_eventDataList[8]; } }
	public int ZoneId 		{ get { return (int)_eventDataList[9]; } }
}
