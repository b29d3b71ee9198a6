using System;

/// <summary>
/// Carries one AI action: position, speed factor, behaviour id and arguments, target position,
/// direction, an awareness flag and an ability index.
/// </summary>
public class AIDo_SyncEvent : SyncEvent
{
	public AIDo_SyncEvent(string targetID, float triggerTime, float posX, float posY
		, float speedFactor, int behaviorId, string behaviorArgs, float targetPosX, float targetPosY
		, int dir, bool awareMode, int abilityIdx)
		: base(targetID, SyncEvent.EventType.AIDo, triggerTime)
	{
		// Ten slots in a fixed order, and each getter unboxes by index.
		_eventDataList.Add(posX);
		_eventDataList.Add(posY);
		_eventDataList.Add(speedFactor);
		_eventDataList.Add(behaviorId);
		_eventDataList.Add(behaviorArgs);
		_eventDataList.Add(targetPosX);
		_eventDataList.Add(targetPosY);
		_eventDataList.Add(dir);
		// The awareness flag is written as 1 or 0.
		_eventDataList.Add(Convert.ToInt32(awareMode));
		_eventDataList.Add(abilityIdx);
	}


	public AIDo_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	public float Sync_PosX 			{ get { return (float)_eventDataList[0]; }}
	public float Sync_PosY 			{ get { return (float)_eventDataList[1]; }}
	
	public float Sync_SpeedFactor 			{ get { return (float)_eventDataList[2]; }}
	public int Sync_BehaviorId 				{ get { return (int)_eventDataList[3]; }}
	public string Sync_BehaviorArgs 		{ get { return (string)_eventDataList[4]; }}
	public float Sync_TargetPosX 			{ get { return (float)_eventDataList[5]; }}
	public float Sync_TargetPosY 			{ get { return (float)_eventDataList[6]; }}
	
	public int SyncInit_Dir 	{ get { return (int)_eventDataList[7]; }}
	public bool Sync_AwareMode 	{ get { return ((int)_eventDataList[8] == 1); }}
}
