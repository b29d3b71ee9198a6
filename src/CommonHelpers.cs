/*
 * Steps a value toward a target by at most a given amount without passing it: 3 toward 0 by 10
 * gives 0.
 */
using System;
using UnityEngine;

public static class CommonHelpers
{
    public static float GetValueCloserTo(float Value, float DesiredValue, float Augment)
    {
        if (Value < DesiredValue)
            return Math.Min(Value + Augment, DesiredValue);

        if (Value > DesiredValue)
            return Math.Max(Value - Augment, DesiredValue);

        return Value;
    }
}
