/*
 * Snapshots a grappling hook's swing: angular velocity, angular acceleration, rope length, an int
 * acceleration direction and rope angle, as five slots packed in parameter order and read back by
 * position.
 */
using System;

public class GrapplingHookPosition_SyncEvent : SyncEvent
{
	public GrapplingHookPosition_SyncEvent(string targetID, float triggerTime
		, float angularVelocity
		, float angularAccel
		, float ropeLength
		, int angularAccelDir
		, float ropeAngle

		): base(targetID, SyncEvent.EventType.GrapplingHookPosition, triggerTime)
	{
		_eventDataList.Add(angularVelocity);
		_eventDataList.Add(angularAccel);
		_eventDataList.Add(ropeLength);
		_eventDataList.Add(angularAccelDir);
		_eventDataList.Add(ropeAngle);
	}
	
	public GrapplingHookPosition_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	public float AngularVelocity		{get { return (float)_eventDataList[0]; } }
	public float AngularAccel			{get { return (float)_eventDataList[1]; } }
	public float RopeLength				{get { return (float)_eventDataList[2]; } }
	/// <summary>
	/// Direction is the only int among floats here; if it arrived boxed as a float, this cast would
	/// throw.
	/// </summary>
	public int	AngularAccelDir			{get { return (int)_eventDataList[3]; } }
	public float RopeAngle 				{get { return (float)_eventDataList[4]; } }
}
