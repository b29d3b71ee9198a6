/*
 * Builds and reads a status effect event with eight fields. They are a client sync ID, effect
 * type, effect value, duration, tick count, a start flag, the source prefab name and a premium
 * flag. ToString lists the raw fields in order for logging.
 */
using UnityEngine;
using A2m.Server;

public class StatusEffect_SyncEvent : SyncEvent
{
  public StatusEffect_SyncEvent(string targetID, float triggerTime, int effectType, int effectValue, int duration, bool start, string prefabFrom, bool isPremium)
    : base(targetID, SyncEvent.EventType.StatusEffect, triggerTime)
  {
    _eventDataList.Add(0);  //clientSyncId not used for now
    _eventDataList.Add(effectType);
    _eventDataList.Add(effectValue);
    _eventDataList.Add(duration);
    _eventDataList.Add(0);  // ticks not used for now
    // start and isPremium travel as 0 or 1; their getters accept only 1 as true.
    _eventDataList.Add(System.Convert.ToInt32(start));
    _eventDataList.Add(prefabFrom);
    _eventDataList.Add(System.Convert.ToInt32(isPremium));
  }

  public StatusEffect_SyncEvent(SyncEvent syncEvent)
    : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
  {
    _eventDataList = syncEvent.EventDataList;
  }

  public int ClientSyncId
  {
    get { return (int)_eventDataList[0]; }
  }

  public ItemEffectType EffectType
  {
    // The integer is cast to ItemEffectType with no range check.
    get { return (ItemEffectType)(int)_eventDataList[1]; }
  }

  public int EffectValue
  {
    get { return (int)_eventDataList[2]; }
  }

  public int Duration
  {
    get { return (int)_eventDataList[3]; }
  }

  public int Ticks
  {
    get { return (int)_eventDataList[4]; }
  }

  public bool Start
  {
    get { return ((int)_eventDataList[5] == 1); }
  }

  public string PrefabFrom
  {
    get { return (string)_eventDataList[6]; }
  }

  public bool IsPremium
  {
    get { return ((int)_eventDataList[7] == 1); }
  }

  public override string ToString()
  {
    string str = "StatusEffect_SyncEvent [";
    bool first = true;
    // The first flag keeps a separator from appearing before the first item, giving for example
    // "StatusEffect_SyncEvent [0 | 3 | 10 | 5 | 0 | 1 | fx | 0]".
    foreach(object item in _eventDataList)
    {
      if (!first)
        str += " | ";
      str += item;
      first = false;
    }
    str += "]";
    return str;
  }
}
