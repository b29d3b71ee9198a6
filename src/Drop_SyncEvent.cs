/*
 * Reads a drop state and an x, y position from an incoming event.
 */
using System;

public class Drop_SyncEvent : SyncEvent
{
	public Drop_SyncEvent(SyncEvent syncEvent) : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		_eventDataList = syncEvent.EventDataList;
	}
	
	/// <summary>
	/// The stored int is cast straight to DropState, so a value outside the enum passes through
	/// unchecked.
	/// </summary>
	public DropController.DropState State { get { return (DropController.DropState) (int) _eventDataList[0]; } }
	public float PositionX { get { return (float)_eventDataList[1]; } }
	public float PositionY { get { return (float)_eventDataList[2]; } }
}
