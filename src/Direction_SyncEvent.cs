/*
 * Sends a forced flag and a direction integer, and reads back only the direction.
 */
using UnityEngine;
using System;


public class Direction_SyncEvent : SyncEvent
{
    public Direction_SyncEvent(string targetID, float triggerTime, bool forced, int direction)
        : base(targetID, SyncEvent.EventType.Direction, triggerTime)
    {
        // Index 0 holds forced as 0 or 1, which puts the direction at index 1.
        _eventDataList.Add(Convert.ToInt32(forced));
        _eventDataList.Add(direction);
    }

    public Direction_SyncEvent(SyncEvent syncEvent)
        : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
    {
        _eventDataList = syncEvent.EventDataList;
    }

    public int Direction
    {
        get { return (int)_eventDataList[1]; }
    }
}
