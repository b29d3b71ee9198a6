/*
 * Pairs an event name with a float length, both set by the constructor.
 */
using UnityEngine;

public class AIDataEvent
{
    public float Length;
    public string EventName;

    public AIDataEvent(float length, string eventName)
    {
        Length = length;
        EventName = eventName;
    }
}
