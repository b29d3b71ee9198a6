/*
 * Carries a joint index and an X and Y distance for it, as three slots packed in that order; the
 * getters read the int first and the two floats after it.
 */
using System;

public class TailMaze_SyncEvent : SyncEvent
{
	public TailMaze_SyncEvent(string targetID, float triggerTime
		, int jointIndex, float distX, float distY
		): base(targetID, SyncEvent.EventType.TailMaze, triggerTime)
	{
		_eventDataList.Add(jointIndex);
		_eventDataList.Add(distX);
		_eventDataList.Add(distY);
	}
	
	public TailMaze_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	public int JointIndex	{ get { return (int)_eventDataList[0]; } }
	public float DistanceX 	{ get { return (float)_eventDataList[1]; } }
	public float DistanceY 	{ get { return (float)_eventDataList[2]; } }
}
