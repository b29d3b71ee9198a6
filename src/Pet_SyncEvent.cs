/*
 * Reads a decoded pet event with the same four-slot layout as PetState_SyncEvent, but with a
 * SyncEventType at index 2.
 */
using System;
using UnityEngine;

public class Pet_SyncEvent : SyncEvent
{
    public Pet_SyncEvent(SyncEvent syncEvent)
        : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
    {
        _eventDataList = syncEvent.EventDataList;
    }

    public int CharacterId
    {
        get { return (int)_eventDataList[0]; }
    }

    public int ProfileId
    {
        get { return (int)_eventDataList[1]; }
    }

    public PetInformation.SyncEventType SyncType
    {
        get
        {
            int syncTypeValue = (int)_eventDataList[2];

            // Values outside 0 to 2 read as 2, so a stored 4 or -1 becomes 2.
            if (syncTypeValue < 0 || syncTypeValue > 2)
                syncTypeValue = 2; // Not used
                
            return (PetInformation.SyncEventType)syncTypeValue;
        }
    }

    public string SyncParams
    {
        get { return (string)_eventDataList[3]; }
    }
}
