/*
 * Tells a receiver who triggered it, whether to activate and a progress ratio, in three slots; the
 * activate flag is stored as 0 or 1 and reads true only when it equals 1.
 */
using System;

public class TriggerReceiver_SyncEvent : SyncEvent
{
	public TriggerReceiver_SyncEvent(string targetID, float triggerTime
		, string triggeredBy
		, bool activate
		, float progressRatio
		): base(targetID, SyncEvent.EventType.TriggerReceiver, triggerTime)
	{
		_eventDataList.Add(triggeredBy);
		_eventDataList.Add(Convert.ToInt32(activate));
		_eventDataList.Add(progressRatio);
	}
	
	public TriggerReceiver_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	public string TriggeredByID					{ get { return (string)_eventDataList[0]; } }
	public bool Activate						{ get { return (int)_eventDataList[1] == 1; } }
	public float ProgressRatio					{ get { return (float)_eventDataList[2]; } }
}
