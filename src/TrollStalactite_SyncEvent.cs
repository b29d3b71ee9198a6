/// <summary>
/// Reads a fallen flag from slot 0 of an incoming event; it is true only when that slot holds 1.
/// </summary>
public class TrollStalactite_SyncEvent : SyncEvent
{
	public TrollStalactite_SyncEvent(SyncEvent syncEvent) : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		_eventDataList = syncEvent.EventDataList;
	}
	
	public bool Fallen { get { return (int)_eventDataList[0] == 1; } }
}
