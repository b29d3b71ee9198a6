/*
 * Builds and reads a melee event holding a lifetime, a 3D position and a weapon prefab name, in
 * that order.
 */
using UnityEngine;
using System;

public class Melee_SyncEvent : SyncEvent
{
    public Melee_SyncEvent(string targetID, float triggerTime, float posX, float posY, float posZ, float speedX, float speedY, float lifeTime, int projectileId, string weaponPrefabName)
        :base(targetID, SyncEvent.EventType.Melee, triggerTime)
    {
        // Lifetime comes first here, so the indexes differ from LaunchItem_SyncEvent despite the
        // similar parameter list: LifeTime is index 0, not 5, and the prefab name is index 4, not
        // 7.
        _eventDataList.Add(lifeTime);
        _eventDataList.Add(posX);
        _eventDataList.Add(posY);
        _eventDataList.Add(posZ);
        _eventDataList.Add(weaponPrefabName);
    }

    public Melee_SyncEvent(SyncEvent syncEvent)
        : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
    {
        _eventDataList = syncEvent.EventDataList;
    }

    public float LifeTime
    {
        get { return (float)_eventDataList[0]; }
    }

    public float PosX
    {
        get { return (float)_eventDataList[1]; }
    }

    public float PosY
    {
        get { return (float)_eventDataList[2]; }
    }

    public float PosZ
    {
        get { return (float)_eventDataList[3]; }
    }

    public string weaponPrefabName
    {
        get { return (string)_eventDataList[4]; }
    }
};
