/*
 * Carries a single angle, as a float at index 0, for a rotation event.
 */
using UnityEngine;
using System;

public class Rotation_SyncEvent : SyncEvent
{
  public Rotation_SyncEvent(string targetID, float triggerTime, float angle)
    : base(targetID, SyncEvent.EventType.Rotation, triggerTime)
  {
    // EncodeData rounds it to three decimals, so 45.12345 is sent as f45.123.
    _eventDataList.Add(angle);
  }

  public Rotation_SyncEvent(SyncEvent syncEvent)
    : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
  {
    _eventDataList = syncEvent.EventDataList;
  }

  public float Angle
  {
    get { return (float)_eventDataList[0]; }
  }
}
