/*
 * Respawn request with no data of its own; the second constructor only adopts an incoming event's
 * list.
 */
using System;
	
public class RequestRespawn_SyncEvent : SyncEvent
{
	public RequestRespawn_SyncEvent(string targetID, float triggerTime) : base(targetID, SyncEvent.EventType.RequestRespawn, triggerTime)
	{
	}
	
	public RequestRespawn_SyncEvent( SyncEvent syncEvent ) : base( syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime )
	{
		_eventDataList = syncEvent.EventDataList;
	}
}
