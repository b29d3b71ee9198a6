/*
 * Builds a morph event from a duration, a morph name, a player name and the current
 * SlaveController character name, and reads three of these back by index.
 */
using UnityEngine;

public class Morph_SyncEvent : SyncEvent
{
    public Morph_SyncEvent(string targetID, float triggerTime, float duration, string morphName, string playername)
        : base(targetID, SyncEvent.EventType.Morph, triggerTime)
    {
        _eventDataList.Add(duration);
        _eventDataList.Add(morphName);
		_eventDataList.Add(playername);
		// This value is read from GameFlow.SlaveController when the event is built rather than
		// passed in; SyncParams returns it from index 3.
		_eventDataList.Add(GameFlow.SlaveController.CharacterName);
    }

    public Morph_SyncEvent(SyncEvent syncEvent)
        : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
    {
        _eventDataList = syncEvent.EventDataList;
    }

    /// <summary>
    /// Index 0 holds the float duration.
    /// </summary>
    public float CharacterId
    {
        get { return (float)_eventDataList[0]; }
    }

    /// <summary>
    /// Index 1 holds the morph name.
    /// </summary>
    public string ProfileId
    {
        get { return (string)_eventDataList[1]; }
    }

    public string SyncParams
    {
        // Index 2, the player name, has no getter.
        get { return (string)_eventDataList[3]; }
    }
}
