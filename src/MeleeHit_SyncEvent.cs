/*
 * Reads a decoded melee-hit event: a deflection flag at index 0 and, when present, a position at
 * indexes 1 and 2.
 */
using System;

public class MeleeHit_SyncEvent : SyncEvent
{
    public MeleeHit_SyncEvent(SyncEvent syncEvent)
        : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
    {
        _eventDataList = syncEvent.EventDataList;
    }

    public bool Deflected
    {
        get { return (int) _eventDataList[0] == 1; }
    }

    // Optional fields for hits performed respecting local player
    public float PosX
    {
        // Throws ArgumentOutOfRangeException if the list holds only the flag.
        get { return (float)_eventDataList[1]; }
    }

    public float PosY
    {
        get { return (float)_eventDataList[2]; }
    }

}
