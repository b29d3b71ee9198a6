/*
 * Reads a decoded launch-item event through typed getters over the shared data list. Positions are
 * at indexes 0 to 2, speeds at 3 and 4, lifetime at 5, the projectile ID at 6 and a 0/1 grenade
 * flag at 7. Only a wrapping constructor exists, so the list must already hold values of exactly
 * these boxed types.
 */
using UnityEngine;
using System;

public class AILaunchItem_SyncEvent : SyncEvent
{

    /// <summary>
    /// Shares the source event's list rather than copying it, so a change made through either
    /// object is seen by both.
    /// </summary>
    public AILaunchItem_SyncEvent(SyncEvent syncEvent)
        : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
    {
        _eventDataList = syncEvent.EventDataList;
    }

    public float PosX
    {
        get { return (float)_eventDataList[0]; }
    }

    public float PosY
    {
        get { return (float)_eventDataList[1]; }
    }

    public float PosZ
    {
        get { return (float)_eventDataList[2]; }
    }

    public float SpeedX
    {
        get { return (float)_eventDataList[3]; }
    }

    public float SpeedY
    {
        get { return (float)_eventDataList[4]; }
    }

    public float LifeTime
    {
        get { return (float)_eventDataList[5]; }
    }

    public int ProjectileId
    {
        get { return (int)_eventDataList[6]; }
    }

    public bool isGrenade
    {
        // Only the integer 1 reads as true; any other integer reads as false.
        get { return (int)_eventDataList[7] == 1; }
    }

    public string GetDebugString()
    {
        // float.ToString() here follows the current culture, so the decimal separator can differ
        // from EncodeData's invariant output.
        return "x: " + PosX.ToString() + " y: " + PosY.ToString() + " z: " + PosZ.ToString() + " spdx: " +
            SpeedX.ToString() + " spdy: " + SpeedY.ToString() + " lifetime: " + LifeTime.ToString() + " projid: " + ProjectileId.ToString() + " lob: " + isGrenade.ToString();
    }
};
