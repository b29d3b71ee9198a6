/*
 * Moves a target to a 2D position and says whether it lands on the back plane. The position is at
 * indexes 0 and 1 and the back-plane flag, a 0/1 integer, is at index 2.
 */
using UnityEngine;
using System;


public class PhysicTeleport_SyncEvent : SyncEvent
{
	public PhysicTeleport_SyncEvent(string targetID, float triggerTime, float posX, float posY,bool onBackPlane)
		: base(targetID, SyncEvent.EventType.PhysicTeleport, triggerTime)
	{
		_eventDataList.Add(posX);
		_eventDataList.Add(posY);
        // OnBackPlane reads true only for exactly 1.
        _eventDataList.Add(Convert.ToInt32(onBackPlane));
    }

    public PhysicTeleport_SyncEvent(SyncEvent syncEvent)
        : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
    {
        _eventDataList = syncEvent.EventDataList;
    }

	public float PositionX
	{
		get { return (float)_eventDataList[0]; }
	}

	public float PositionY
	{
		get { return (float)_eventDataList[1]; }
	}

    public bool OnBackPlane
    {
        get { return (int)_eventDataList[2] == 1; }
    }
}
