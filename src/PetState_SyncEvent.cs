/*
 * Builds and reads a pet state event: two zero placeholders, a StateSyncType stored as an integer,
 * and a parameter string, at indexes 0 to 3.
 */
using UnityEngine;

public class PetState_SyncEvent : SyncEvent
{
    public PetState_SyncEvent(string targetID, float triggerTime, PetInformation.StateSyncType syncType, string syncParams)
        : base(targetID, SyncEvent.EventType.PetState, triggerTime)
    {
        _eventDataList.Add(0);  //character id not used for pets data right now
        _eventDataList.Add(0);  //profile id not used for pets data right now
        _eventDataList.Add((int)syncType);
        _eventDataList.Add(syncParams);
    }

    public PetState_SyncEvent(SyncEvent syncEvent)
        : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
    {
        _eventDataList = syncEvent.EventDataList;
    }

    public int CharacterId
    {
        // Reads 0 for events built by the constructor above; only a decoded event can carry
        // another value.
        get { return (int)_eventDataList[0]; }
    }

    public int ProfileId
    {
        get { return (int)_eventDataList[1]; }
    }

    public PetInformation.StateSyncType SyncType
    {
        get {
                int syncTypeValue = (int)_eventDataList[2];
                // Out-of-range values fall back to 5, so a stored 9 or -1 reads as 5 while a
                // stored 3 reads as 3.
                if (syncTypeValue < 0 || syncTypeValue > 5)
                    syncTypeValue = 5; // none
                return (PetInformation.StateSyncType)syncTypeValue;
            }
    }

    public string SyncParams
    {
        get { return (string)_eventDataList[3]; }
    }
}
