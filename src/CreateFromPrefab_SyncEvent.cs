/*
 * Carries a prefab name at index 0 and a float offset at index 1 for a create-from-prefab event,
 * and reads both back from a built or decoded event.
 */
using UnityEngine;
using System;

public class CreateFromPrefab_SyncEvent : SyncEvent
{
  public CreateFromPrefab_SyncEvent(string targetID, float triggerTime, string prefabName, float itemOffset)
    : base(targetID, SyncEvent.EventType.CreateFromPrefab, triggerTime)
  {
    _eventDataList.Add(prefabName);
    _eventDataList.Add(itemOffset);
  }

  public CreateFromPrefab_SyncEvent(SyncEvent syncEvent)
    : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
  {
    // Shares the source event's list rather than copying it.
    _eventDataList = syncEvent.EventDataList;
  }

  public string PrefabName
  {
    get { return (string)_eventDataList[0]; }
  }

  public float ItemOffset
  {
    get { return (float)_eventDataList[1]; }
  }
}
