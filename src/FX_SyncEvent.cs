/*
 * Describes an effect to play, stop or fade: a prefab name, a 2D start position and an FXState
 * stored as its integer.
 */
using UnityEngine;
using System;

public class FX_SyncEvent : SyncEvent
{
  /// <summary>
  /// Values travel as integers, so Play, Stop and Fade are sent as 0, 1 and 2; reordering the
  /// members changes what a received number means.
  /// </summary>
  public enum FXState
  {
    Play = 0,
    Stop,
    Fade
  }

  public FX_SyncEvent(string targetID, float triggerTime, string prefabName, float initiatePositionX, float initiatePositionY, FXState state)
    : base(targetID, SyncEvent.EventType.FX, triggerTime)
  {
    _eventDataList.Add(prefabName);
    _eventDataList.Add(initiatePositionX);
    _eventDataList.Add(initiatePositionY);
    _eventDataList.Add((int)state);
  }

  public FX_SyncEvent(SyncEvent syncEvent)
    : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
  {
    _eventDataList = syncEvent.EventDataList;
  }

  public string PrefabName
  {
    get { return (string)_eventDataList[0]; }
  }

  public float InitiatePositionX
  {
    get { return (float)_eventDataList[1]; }
  }

  public float InitiatePositionY
  {
    get { return (float)_eventDataList[2]; }
  }

  public FXState State
  {
    // There is no range check, so an integer such as 7 becomes an FXState with no named member.
    get { return (FXState)(int)_eventDataList[3]; }
  }
}
