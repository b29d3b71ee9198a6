using System;

/// <summary>
/// Carries the platform's ID, the offset on it and its type.
/// </summary>
public class Platform_SyncEvent : SyncEvent
{
	public Platform_SyncEvent(string targetID, float triggerTime
		, string platformObjectID
		, float offsetX, float offsetY
		, MovingPlatformDefines.PlatformTypes type
		): base(targetID, SyncEvent.EventType.Platform, triggerTime)
	{
		_eventDataList.Add(platformObjectID);
		_eventDataList.Add(offsetX);
		_eventDataList.Add(offsetY);
		// The enum is sent as its int value and rebuilt by PlatformType.
		_eventDataList.Add( (int)type );
	}
	
	public Platform_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	public string PlatformObjectID { get { return (string)_eventDataList[0]; } }
	
	public float OffsetX { get { return (float)_eventDataList[1]; } }
	public float OffsetY { get { return (float)_eventDataList[2]; } }
	
	
	public MovingPlatformDefines.PlatformTypes PlatformType
	{
		get
		{
			// A value at or above Count falls back to Basic, so a type outside the known range
			// never reaches callers. Negative values are not checked.
			return (int)_eventDataList[3] < (int)MovingPlatformDefines.PlatformTypes.Count ? (MovingPlatformDefines.PlatformTypes)_eventDataList[3] : MovingPlatformDefines.PlatformTypes.Basic;
		}
	}
}
