/*
 * Reports a trigger outcome as a success flag, the triggering id and an activate flag in slots 0
 * to 2. A second constructor also appends a fixed "WeatherChange" string in slot 3, the level in
 * slot 4 and a global flag in slot 5.
 */
using System;

public class Trigger_SyncEvent : SyncEvent
{
	public Trigger_SyncEvent(string targetID, float triggerTime
		, bool success, string triggeredBy
		, bool activate): base(targetID, SyncEvent.EventType.Trigger, triggerTime)
	{
		_eventDataList.Add(Convert.ToInt32(success));
		_eventDataList.Add(triggeredBy);
		_eventDataList.Add(Convert.ToInt32(activate));
	}
	
	public Trigger_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}


	public Trigger_SyncEvent(string targetID, float triggerTime
		, bool success, string triggeredBy
		, int level, bool isGlobal
		, bool activate): base(targetID, SyncEvent.EventType.Trigger, triggerTime)
	{
		_eventDataList.Add(Convert.ToInt32(success));
		_eventDataList.Add(triggeredBy);
		_eventDataList.Add(Convert.ToInt32(activate));
		_eventDataList.Add("WeatherChange");
		_eventDataList.Add(Convert.ToInt32(level));
		_eventDataList.Add(Convert.ToInt32(isGlobal));
	}
	
	public bool Success	 		{ get { return (int)_eventDataList[0] == 1; } }
	public string TriggeredByID	{ get { return (string)_eventDataList[1]; } }
	public bool Activate { get { return (int)_eventDataList[2] == 1; } }
	
	/// <summary>
	/// Bananas and PartyChestActivate both reread slot 0, the value Success reads, once as a raw
	/// int and once as a flag.
	/// </summary>
	public int Bananas		 		{ get { return (int)_eventDataList[0]; } }
	
	public bool PartyChestActivate	{ get { return (int)_eventDataList[0] == 1; } }
	
	/// <summary>
	/// Slot 4 exists only when the second constructor built the event or the received list carries
	/// it.
	/// </summary>
	public int WeatherChange	{ get { return (int)_eventDataList[4]; } }
	
}
