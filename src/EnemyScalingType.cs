/*
 * Serializable choice between scaling enemies by world or by enemy type, valued 0 and 1.
 */
using System;
using UnityEngine;

[Serializable]
public enum EnemyScalingType
{
    WorldScaling = 0,
    EnemyTypeScaling = 1
}
