/*
 * Builds and reads a basic physics snapshot: a forced flag, position and velocity on three axes,
 * and an on-ground flag. Booleans travel as 0/1 integers. The getters start at index 1 because
 * index 0 holds the forced flag, which has no getter here.
 */
using UnityEngine;
using System;


public class PhysicBasic_SyncEvent : SyncEvent
{
    public PhysicBasic_SyncEvent(string targetID, float triggerTime, bool forced, float posX, float posY, float posZ, float velX, float velY, float velZ, bool onGround)
        : base(targetID, SyncEvent.EventType.PhysicBasic, triggerTime)
    {
        _eventDataList.Add(Convert.ToInt32(forced));
        _eventDataList.Add(posX);
        _eventDataList.Add(posY);
        _eventDataList.Add(posZ);
        _eventDataList.Add(velX);
        _eventDataList.Add(velY);
        _eventDataList.Add(velZ);
        // onGround becomes 0 or 1; OnGround reads it back as true only for exactly 1.
        _eventDataList.Add(Convert.ToInt32(onGround));
    }

    public PhysicBasic_SyncEvent(SyncEvent syncEvent)
        : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
    {
        _eventDataList = syncEvent.EventDataList;
    }

    public float PositionX
    {
        // Index 1, not 0, because the forced flag comes first.
        get { return (float)_eventDataList[1]; }
    }

    public float PositionY
    {
        get { return (float)_eventDataList[2]; }
    }

    public float PositionZ
    {
        get { return (float)_eventDataList[3]; }
    }

    public float VelocityX
    {
        get { return (float)_eventDataList[4]; }
    }

    public float VelocityY
    {
        get { return (float)_eventDataList[5]; }
    }

    public float VelocityZ
    {
        get { return (float)_eventDataList[6]; }
    }

    public bool OnGround
    {
        get { return (int)_eventDataList[7] == 1; }
    }
}
