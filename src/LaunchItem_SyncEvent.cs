/*
 * Builds and reads an item-launch event with eight fields: position x, y and z, speed x and y,
 * lifetime, projectile ID and a weapon prefab name. The first seven share their indexes with
 * AILaunchItem_SyncEvent, whose index 7 is an integer flag instead of a name. Getters unbox by
 * fixed index, so the order of the Add calls is the layout.
 */
using UnityEngine;
using System;

public class LaunchItem_SyncEvent : SyncEvent
{
  public LaunchItem_SyncEvent(string targetID, float triggerTime, float posX, float posY, float posZ, float speedX, float speedY, float lifeTime, int projectileId, string weaponPrefabName)
    : base(targetID, SyncEvent.EventType.LaunchItem, triggerTime)
  {
    _eventDataList.Add(posX);
    _eventDataList.Add(posY);
    _eventDataList.Add(posZ);
    _eventDataList.Add(speedX);
    _eventDataList.Add(speedY);
    _eventDataList.Add(lifeTime);
    // The ID is boxed as int; ProjectileId unboxes it with an int cast, which fails if the value
    // was decoded as a long.
    _eventDataList.Add(projectileId);
    _eventDataList.Add(weaponPrefabName);
  }

  public LaunchItem_SyncEvent(SyncEvent syncEvent)
    : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
  {
    _eventDataList = syncEvent.EventDataList;
  }

  public float PosX
  {
    get { return (float)_eventDataList[0]; }
  }

  public float PosY
  {
    get { return (float)_eventDataList[1]; }
  }

  public float PosZ
  {
    get { return (float)_eventDataList[2]; }
  }

  public float SpeedX
  {
    get { return (float)_eventDataList[3]; }
  }

  public float SpeedY
  {
    get { return (float)_eventDataList[4]; }
  }

  public float LifeTime
  {
    get { return (float)_eventDataList[5]; }
  }

  public int ProjectileId
  {
    get { return (int)_eventDataList[6]; }
  }

  public string weaponPrefabName
  {
    get { return (string)_eventDataList[7]; }
  }
};
