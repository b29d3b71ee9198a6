/*
 * Builds and reads an interaction event: the ID of the object, its InteractionObjectType as an
 * integer, an entry flag and a 0/1 interact flag, at indexes 0 to 3.
 */
using UnityEngine;
using System;

public class InteractionID_SyncEvent : SyncEvent
{
  public InteractionID_SyncEvent(string targetID, float triggerTime, string interactionObjectID, ObjectSynchronization.InteractionObjectType interactionObjectType, bool interact)
    : base(targetID, SyncEvent.EventType.InteractID, triggerTime)
  {
    _eventDataList.Add(interactionObjectID);
    _eventDataList.Add((int)interactionObjectType);
    // Index 2 is written as 0 here, so IsAllowedEntry is false for events built by this
    // constructor; only a decoded event can carry another value.
    _eventDataList.Add(0);
    _eventDataList.Add(Convert.ToInt32(interact));
  }

  public InteractionID_SyncEvent(SyncEvent syncEvent)
    : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
  {
    _eventDataList = syncEvent.EventDataList;
  }

  public string InteractionObjectID
  {
    get { return (string)_eventDataList[0]; }
  }
  public ObjectSynchronization.InteractionObjectType InteractionObjectType
  {
    get { return (ObjectSynchronization.InteractionObjectType)(int)_eventDataList[1]; }
  }

  public bool IsAllowedEntry
  {
    // Any nonzero value reads as true, whereas Interact below needs exactly 1.
    get { return ((int)_eventDataList[2]) != 0; }
  }

  public bool Interact
  {
    get { return (int)_eventDataList[3] == 1; }
  }
}
