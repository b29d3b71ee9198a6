using UnityEngine;
using System;

/// <summary>
/// The trigger time is always 0. Layout: [0] emote name, [1] ignore-in-medals flag as 0 or 1.
/// </summary>
public class Emote_SyncEvent : SyncEvent
{
    public Emote_SyncEvent(string targetID, string emoteName, bool ignoreEmoteInMedals)
        : base(targetID, SyncEvent.EventType.Emote, 0f)
    {
        _eventDataList.Add(emoteName);
        //Sync IgnoreEmoteInMedals as an integer, while it is a boolean in GameStatistics class (isHorse)
        _eventDataList.Add(Convert.ToInt32(ignoreEmoteInMedals));
    }

    public Emote_SyncEvent(SyncEvent syncEvent)
        : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
    {
        _eventDataList = syncEvent.EventDataList;
    }
}
