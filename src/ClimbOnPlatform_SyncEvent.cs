/*
 * Names the object an entity climbs onto and its X and Y offset to that collider, in three slots
 * read back by position from a built or a received event.
 */
using System;

public class ClimbOnPlatform_SyncEvent : SyncEvent
{
	public ClimbOnPlatform_SyncEvent(string targetID, float triggerTime
		, string interactionObjectID
		, float toColliderOffsetX, float toColliderOffsetY
		): base(targetID, SyncEvent.EventType.ClimbOnPlatform, triggerTime)
	{
		_eventDataList.Add(interactionObjectID);
		_eventDataList.Add(toColliderOffsetX);
		_eventDataList.Add(toColliderOffsetY);
	}
	
	public ClimbOnPlatform_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	public string InteractionObjectID 	{ get { return (string)_eventDataList[0]; } }
	
	/// <summary>
	/// The offsets must arrive boxed as floats for these casts to succeed.
	/// </summary>
	public float ToColliderOffsetX 		{ get { return (float)_eventDataList[1]; } }
	public float ToColliderOffsetY 		{ get { return (float)_eventDataList[2]; } }
}
