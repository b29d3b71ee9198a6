/*
 * Holds the settings for a charging attack: a delay, charge-in and loop animation names, effect
 * name lists for each phase, and speed and distance vectors.
 */
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class ChargeAttackItemData
{
  public float ChargeTimeDelay;
  public string AnimationChargeIn = string.Empty;
  public string AnimationChargeLoop = string.Empty;
  public List<string> ChargeInFXs = new List<string>();
  public List<string> ChargeLoopFXs = new List<string>();
  public List<string> ChargeEndFXs = new List<string>();
  public Vector2 ChargingSpeed = Vector2.zero;
  public Vector2 ChargingMaxDistance = Vector2.zero;
  /// <summary>
  /// NonSerialized, so these two keep their code defaults and are not saved with the data.
  /// </summary>
  [System.NonSerialized]
  public int RayMask = 264193;
  [System.NonSerialized]
  public Vector2 RayMinDist = Vector2.zero;
}
