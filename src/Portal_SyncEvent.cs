/*
 * Asks to enter a level through a portal object. A locally built event puts 0 in the
 * entry-permission slot and an empty string in the spawn-point slot, so other values there come
 * from a received event's list.
 */
using System;

public class Portal_SyncEvent : SyncEvent
{
	public Portal_SyncEvent(string targetID, float triggerTime
		, string interactionObjectID, string levelName)
		: base(targetID, SyncEvent.EventType.Portal, triggerTime)
	{
		_eventDataList.Add(interactionObjectID);
		_eventDataList.Add(levelName);
		_eventDataList.Add(0);
		_eventDataList.Add(string.Empty);
	}
	
	public Portal_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	public string InteractionObjectID  { get { return (string)_eventDataList[0]; } }
	public string LevelName  	{ get { return (string)_eventDataList[1]; } }
	/// <summary>
	/// Any nonzero value counts as allowed, not just 1.
	/// </summary>
	public bool IsAllowedEntry 	{ get { return ((int)_eventDataList[2] != 0); } }
	public string SpawnPointID 	{ get { return (string)_eventDataList[3]; } }
}
