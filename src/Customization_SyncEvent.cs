/*
 * Carries one player ID, at index 0, for a customization event.
 */
using UnityEngine;
using System;

public class Customization_SyncEvent : SyncEvent
{
    public Customization_SyncEvent(string targetID, float triggerTime, int playerID)
        : base(targetID, SyncEvent.EventType.Customization, 0f)
  {
      _eventDataList.Add(playerID);
  }

    public Customization_SyncEvent(SyncEvent syncEvent)
        : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
  {
    _eventDataList = syncEvent.EventDataList;
  }

  public int PlayerID
  {
    get { return (int)_eventDataList[0]; }
  }
}
