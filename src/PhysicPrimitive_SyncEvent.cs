/*
 * Carries a vertical offset and a vertical size, at indexes 0 and 1, for a physics primitive
 * event.
 */
using UnityEngine;
using System;

public class PhysicPrimitive_SyncEvent : SyncEvent
{
  public PhysicPrimitive_SyncEvent(string targetID, float triggerTime, float offsetY, float sizeY)
    : base(targetID, SyncEvent.EventType.PhysicPrimitive, triggerTime)
  {
    // Both are floats, which EncodeData rounds to three decimals.
    _eventDataList.Add(offsetY);
    _eventDataList.Add(sizeY);
  }

  public PhysicPrimitive_SyncEvent(SyncEvent syncEvent)
    : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
  {
    _eventDataList = syncEvent.EventDataList;
  }

  public float OffsetY
  {
    get { return (float)_eventDataList[0]; }
  }

  public float SizeY
  {
    get { return (float)_eventDataList[1]; }
  }
}
