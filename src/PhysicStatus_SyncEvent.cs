/*
 * Builds and reads physics settings for a target. These are a forced flag, three 0/1 switches for
 * gravity, ground friction and air friction, four float tuning values, and optionally a
 * last-performance string. Both building constructors write the same first eight slots, and only
 * the second adds a ninth at index 8. The getters start at index 1, since the forced flag at index
 * 0 has no getter.
 */
using UnityEngine;

public class PhysicStatus_SyncEvent : SyncEvent
{
  public PhysicStatus_SyncEvent(string targetID, float triggerTime, bool forced, 
    bool gravityEnabled, bool applyGroundFriction, bool applyAirFriction, float airFrictionBonus, float forceMaxFallSpeed, float speedFactor, float gravityFactor)
    : base(targetID, SyncEvent.EventType.PhysicStatus, triggerTime)
  {
    // System.Convert is fully qualified because this file imports only UnityEngine.
    _eventDataList.Add(System.Convert.ToInt32(forced));
    _eventDataList.Add(System.Convert.ToInt32(gravityEnabled));
    _eventDataList.Add(System.Convert.ToInt32(applyGroundFriction));
    _eventDataList.Add(System.Convert.ToInt32(applyAirFriction));    
    _eventDataList.Add(airFrictionBonus);    
    _eventDataList.Add(forceMaxFallSpeed);
    _eventDataList.Add(speedFactor);
    _eventDataList.Add(gravityFactor);    
  }

  /// <summary>
  /// Same layout as the constructor above, with lastPerformance appended at index 8.
  /// </summary>
  public PhysicStatus_SyncEvent(string targetID, float triggerTime, bool forced,
  bool gravityEnabled, bool applyGroundFriction, bool applyAirFriction, float airFrictionBonus, float forceMaxFallSpeed, float speedFactor, float gravityFactor, string lastPerformance)
  : base(targetID, SyncEvent.EventType.PhysicStatus, triggerTime)
  {
    _eventDataList.Add(System.Convert.ToInt32(forced));
    _eventDataList.Add(System.Convert.ToInt32(gravityEnabled));
    _eventDataList.Add(System.Convert.ToInt32(applyGroundFriction));
    _eventDataList.Add(System.Convert.ToInt32(applyAirFriction));
    _eventDataList.Add(airFrictionBonus);
    _eventDataList.Add(forceMaxFallSpeed);
    _eventDataList.Add(speedFactor);
    _eventDataList.Add(gravityFactor);
    _eventDataList.Add(lastPerformance);
  }

  public PhysicStatus_SyncEvent(SyncEvent syncEvent)
    : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
  {
    _eventDataList = syncEvent.EventDataList;
  }

  public bool GravityEnabled
  {
    // Only 1 reads as true, matching the 0/1 values written by Convert.ToInt32.
    get { return (int)_eventDataList[1] == 1; }
  }

  public bool ApplyGroundFriction
  {
    get { return ((int)_eventDataList[2] == 1); }
  }

  public bool ApplyAirFriction
  {
    get { return ((int)_eventDataList[3] == 1); }
  }  	

  public float AirFrictionBonus
  {
      // Floats must be decoded with the 'f' prefix; the unbox cast fails on any other boxed type.
      get { return (float)_eventDataList[4]; }
  }

  public float ForceMaxFallSpeed
  {
      get { return (float)_eventDataList[5]; }
  }

  public float SpeedFactor
  {
    get { return (float)_eventDataList[6]; }
  }

  public float GravityFactor
  {
    get { return (float)_eventDataList[7]; }
  }

  public string LastPerformance
  {
  	// Throws ArgumentOutOfRangeException for events from the first constructor, whose list ends at
  	// index 7.
  	get { return (string)_eventDataList[8]; }
  }
}
