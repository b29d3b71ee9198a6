/*
 * Holds [MQ]-tagged rotation speed and launch velocity bounds, with their defaults.
 */
using UnityEngine;

public class LauncherControllerData : DataComponentAccessor {
    [MQ] public float RotationSpeed = 50.0f;
    [MQ] public float MaxLaunchVelocity = 40.0f;
    [MQ] public float MinLaunchVelocity = 15.0f;
}
