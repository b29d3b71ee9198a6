/*
 * Switches underwater physics for a target using five slots read back by position: a flag stored
 * as 0 or 1, then maximum fall speed, gravity, air friction and ground friction as floats.
 */
using System;

public class Underwater_SyncEvent : SyncEvent
{
	public Underwater_SyncEvent(string targetID, float triggerTime
		, bool isUnderwater
		, float maxFallSpeed, float gravity, float airFriction, float groundFriction)
		: base(targetID, SyncEvent.EventType.Underwater, triggerTime)
	{
		_eventDataList.Add(Convert.ToInt32(isUnderwater));
		_eventDataList.Add(maxFallSpeed);
		_eventDataList.Add(gravity);
		_eventDataList.Add(airFriction);
		_eventDataList.Add(groundFriction);
	}
	
	public Underwater_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	/// <summary>
	/// This is true only when slot 0 is exactly 1, and the first constructor ensures a 0 or 1 value
	/// by converting the bool.
	/// </summary>
	public bool IsUnderwater { get { return (int)_eventDataList[0] == 1; } }
	public float MaxFallSpeed { get { return (float)_eventDataList[1]; } }
	public float Gravity { get { return (float)_eventDataList[2]; } }
	public float AirFriction { get { return (float)_eventDataList[3]; } }
	public float GroundFriction { get { return (float)_eventDataList[4]; } }
}
