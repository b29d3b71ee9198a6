/// <summary>
/// Carries one flag, stored as 1 or 0 in slot 0; AsBouncer is true only when that slot holds 1,
/// whichever constructor built the event.
/// </summary>
public class Bouncer_SyncEvent : SyncEvent
{
	public Bouncer_SyncEvent(string targetID, float triggerTime, bool asBouncer) : base(targetID, SyncEvent.EventType.Bouncer, triggerTime)
	{
		_eventDataList.Add(System.Convert.ToInt32(asBouncer));
	}
	
	public Bouncer_SyncEvent(SyncEvent syncEvent) : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		_eventDataList = syncEvent.EventDataList;
	}
	
	public bool AsBouncer { get { return (int)_eventDataList[0] == 1; } }
}
