/*
 * Charm event with a flag and an item id. The flag is written as 1 or 0 in slot 0 and reads true
 * only for 1; the id sits in slot 1.
 */
using System;

public class Charm_SyncEvent : SyncEvent
{
    public Charm_SyncEvent(string targetID, float triggerTime, bool charm, int itemId) : base(targetID, SyncEvent.EventType.Charm, triggerTime)
    {
        _eventDataList.Add(charm ? 1 : 0);
        _eventDataList.Add(itemId);
    }

    public Charm_SyncEvent(SyncEvent syncEvent) : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
    {
        _eventDataList = syncEvent.EventDataList;
    }

    public bool Charm { get { return (int)_eventDataList[0] == 1; } }
    public int ItemId { get { return (int)_eventDataList[1]; } }
}
