/*
 * Describes a grappling hook shot: the object hit, the anchor position on three axes, the anchor
 * offset on two, whether the hit counts and a deploy mode. The eight slots go in by parameter
 * order, with the hit flag stored as 0 or 1, and each getter unboxes its own index.
 */
using System;

public class GrapplingHook_SyncEvent : SyncEvent
{
	public GrapplingHook_SyncEvent(string targetID, float triggerTime
		, string interactionObjectID
		, float anchorPosX, float anchorPosY, float anchorPosZ
		, float anchorOffsetX, float anchorOffsetY
		, bool validHit
		, int deployMode
		): base(targetID, SyncEvent.EventType.GrapplingHook, triggerTime)
	{
		_eventDataList.Add(interactionObjectID);
		_eventDataList.Add(anchorPosX);
		_eventDataList.Add(anchorPosY);
		_eventDataList.Add(anchorPosZ);
		_eventDataList.Add(anchorOffsetX);
		_eventDataList.Add(anchorOffsetY);
		_eventDataList.Add(Convert.ToInt32(validHit));
		_eventDataList.Add(deployMode);
	}
	
	public GrapplingHook_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	public string InteractionObjectID 	{ get { return (string)_eventDataList[0]; } }
	
	public float AnchorPosX 			{ get { return (float)_eventDataList[1]; } }
	public float AnchorPosY 			{ get { return (float)_eventDataList[2]; } }
	public float AnchorPosZ 			{ get { return (float)_eventDataList[3]; } }

	public float AnchorOffsetX 			{ get { return (float)_eventDataList[4]; } }
	public float AnchorOffsetY 			{ get { return (float)_eventDataList[5]; } }
	
	/// <summary>
	/// Only exactly 1 reads as a valid hit; any other int in slot 6, including 2, reads as false.
	/// </summary>
	public bool ValidHit 				{ get { return ((int)_eventDataList[6] == 1); } }
	
	public int DeployMode				{ get { return (int)_eventDataList[7]; }}
}
