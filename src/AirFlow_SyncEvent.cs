/*
 * Holds whether an air flow is on, its X and Y force and an acceleration, as four positional slots
 * read back by index.
 */
using System;

public class AirFlow_SyncEvent : SyncEvent
{
	public AirFlow_SyncEvent(string targetID, float triggerTime
		, bool isAirFlow
		, float airFlowForceX, float airFlowForceY, float AirFlowAcceleration)
		: base(targetID, SyncEvent.EventType.AirFlow, triggerTime)
	{
		// The flag is stored as 0 or 1 so the getter can unbox it as an int and compare it with 1.
		_eventDataList.Add(Convert.ToInt32(isAirFlow));
		_eventDataList.Add(airFlowForceX);
		_eventDataList.Add(airFlowForceY);
		_eventDataList.Add(AirFlowAcceleration);
	}

	public AirFlow_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	public bool IsAirFlow { get { return (int)_eventDataList[0] == 1; } }
	public float AirFlowForceX { get { return (float)_eventDataList[1]; } }
	public float AirFlowForceY { get { return (float)_eventDataList[2]; } }
	public float AirFlowAcceleration { get { return (float)_eventDataList[3]; } }
}
