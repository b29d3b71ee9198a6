/*
 * Builds and reads animation events whose payload is a forced flag, an animation reference, then
 * speed, time and fade time. A known name is stored as its AnimType number in string form and an
 * unknown one as the name itself. AnimName turns either form back into a name.
 */
using UnityEngine;
using System;


public class Animation_SyncEvent : SyncEvent
{
    public Animation_SyncEvent(string targetID, float triggerTime, bool forced, string animName, float animSpeed, float animTime, float animFadeTime)
        : base(targetID, SyncEvent.EventType.Animation, triggerTime)
    {
        // Index 0 holds forced as 0 or 1, and no getter reads it here.
        _eventDataList.Add(Convert.ToInt32(forced));

        // Every "ALT_" occurrence is removed, so "ALT_run" is looked up as "run". Replace runs
        // before the try, so a null animName is not caught below.
        animName = animName.Replace("ALT_", string.Empty);

        try
        {
            // This first parse only checks the name: an unknown name throws and lands in the
            // catch, which stores the raw name instead.
            Enum.Parse(typeof(AnimType), animName);
            // For "run" this stores the string "68", not an int, so the field encodes with the 's'
            // prefix.
            _eventDataList.Add(((int)Enum.Parse(typeof(AnimType), animName)).ToString());
        }
        catch (Exception e)
        {
            GameFlow.LogError("The Animation " + animName + " was not found in the AnimType in SyncEvent.cs "+e.Message);
            _eventDataList.Add(animName);
        }

        _eventDataList.Add(animSpeed);
        _eventDataList.Add(animTime);
        _eventDataList.Add(animFadeTime);
    }

    public Animation_SyncEvent(SyncEvent syncEvent)
        : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
    {
        _eventDataList = syncEvent.EventDataList;
    }

    public string AnimName
    {
        get { 
            int result = 0;
            int.TryParse(_eventDataList[1].ToString(), out result);

            // TryParse gives 0 on failure and AnimType has no member 0, so 0 marks a field that
            // holds a raw name.
            if (result == 0)
            {
                //newer cros send anim names, so techniqually we should never reach this.
                return (string)_eventDataList[1];
            }

            // A number with no matching member comes back as its digits, for example "200".
            return ((AnimType)result).ToString();
        }
    }

    public float AnimSpeed
    {
        get { return (float)_eventDataList[2]; }
    }

    public float AnimTime
    {
        get { return (float)_eventDataList[3]; }
    }

    public float AnimFadeTime
    {
        get { return (float)_eventDataList[4]; }
    }
}
