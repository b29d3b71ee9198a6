/*
 * Reports a collision with a named target: the target id, a colliding flag stored as 0 or 1, and a
 * message string, all read back by position.
 */
using System;

public class NotifyCollision_SyncEvent : SyncEvent
{
	public NotifyCollision_SyncEvent(string targetID, float triggerTime
		, string collisionTarget, bool colliding
		, string message )
		: base(targetID, SyncEvent.EventType.NotifyCollision, triggerTime)
	{
		_eventDataList.Add(collisionTarget);
		_eventDataList.Add((Convert.ToInt32(colliding)));
		_eventDataList.Add(message);
	}
	
	public NotifyCollision_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	public string CollisionTarget { get { return (string)_eventDataList[0]; } }
	/// <summary>
	/// Any int other than 1 in slot 1 reads as not colliding.
	/// </summary>
	public bool Colliding { get { return (int)_eventDataList[1] == 1; } }
	public string Message { get { return (string)_eventDataList[2]; } }	
}
