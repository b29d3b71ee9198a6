/*
 * Bounce event holding an x position, a y position and an object id in slots 0, 1 and 2, built
 * either locally or from an incoming event.
 */
using System;

public class Bounce_SyncEvent : SyncEvent
{
	public Bounce_SyncEvent(string targetID, float triggerTime, float positionX, float positionY, string objectId) : base(targetID, SyncEvent.EventType.Bounce, triggerTime)
	{
		_eventDataList.Add(positionX);
		_eventDataList.Add(positionY);
        _eventDataList.Add(objectId);
	}
	
	/// <summary>
	/// The getters assume the incoming list follows the same three-slot order.
	/// </summary>
	public Bounce_SyncEvent(SyncEvent syncEvent) : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		_eventDataList = syncEvent.EventDataList;
	}
	
	public float PositionX { get { return (float)_eventDataList[0]; } }
	public float PositionY { get { return (float)_eventDataList[1]; } }
    public string ObjectId { get { return (string)_eventDataList[2]; } }
}
