/*
 * Builds and reads a projectile hit: the projectile ID, the ID string of what was hit and a 0/1
 * deflection flag. An optional position can follow at indexes 3 and 4.
 */
using System;

public class ProjectileHit_SyncEvent : SyncEvent
{
    public ProjectileHit_SyncEvent(string targetID, float triggerTime, int projectileId, string hitGoId, bool deflected)
        : base(targetID, SyncEvent.EventType.ProjectileHit, triggerTime)
    {
        _eventDataList.Add(projectileId);
        _eventDataList.Add(hitGoId);
        _eventDataList.Add(Convert.ToInt32(deflected));
    }

    public ProjectileHit_SyncEvent(SyncEvent syncEvent)
        : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
    {
        _eventDataList = syncEvent.EventDataList;
    }

    public int ProjectileId
    {
        get { return (int) _eventDataList[0]; }
    }

    public string HitGoId
    {
        get { return (string) _eventDataList[1]; }
    }

    public bool Deflected
    {
        get { return (int) _eventDataList[2] == 1; }
    }

    // Optional fields for hits performed respecting local player
    public float PosX
    {
        // The constructor writes only three fields, so these getters throw
        // ArgumentOutOfRangeException unless a decoded event carries five or more.
        get { return (float)_eventDataList[3]; }
    }

    public float PosY
    {
        get { return (float)_eventDataList[4]; }
    }
}
