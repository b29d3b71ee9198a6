/*
 * Describes an AI's starting state in fifteen positional slots: current and spawn positions,
 * progress ratio, health and maximum health, three modifiers, stars, level, a global-properties
 * string and a behaviour string. One constructor packs them in that order; the other takes a
 * received event's data list. Each getter unboxes its own index, so the sending and receiving
 * orders must match exactly.
 */
using System;

public class AIInit_SyncEvent : SyncEvent
{
	public AIInit_SyncEvent(string targetID, float triggerTime
		, float posX, float posY
		, float spawnPosX, float spawnPosY, float spawnPosZ
		, float progressRatio, int health, int maxHealth
		, float healthModifier, float scaleModifier, float resistanceModifier
		, int stars, int level
		, string globalProperties
		, string behaviors
		): base(targetID, SyncEvent.EventType.AIInit, triggerTime)
	{
		_eventDataList.Add(posX);
		_eventDataList.Add(posY);
		_eventDataList.Add(spawnPosX);
		_eventDataList.Add(spawnPosY);
		_eventDataList.Add(spawnPosZ);
		_eventDataList.Add(progressRatio);
		_eventDataList.Add(health);
		_eventDataList.Add(maxHealth);
		_eventDataList.Add(healthModifier);
		_eventDataList.Add(scaleModifier);
		_eventDataList.Add(resistanceModifier);
		_eventDataList.Add(stars);
		_eventDataList.Add(level);
		_eventDataList.Add(globalProperties);
		_eventDataList.Add(behaviors);
	}

	public AIInit_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	/// <summary>
	/// A float slot must hold a boxed float, because unboxing a boxed double or int with a float
	/// cast throws InvalidCastException.
	/// </summary>
	public float SyncInit_PosX 			{ get { return (float)_eventDataList[0]; }}
	public float SyncInit_PosY 			{ get { return (float)_eventDataList[1]; }}
	
	public float Sync_SpawnPosX			{ get { return (float)_eventDataList[2]; }}
	public float Sync_SpawnPosY 		{ get { return (float)_eventDataList[3]; }}
	public float Sync_SpawnPosZ 		{ get { return (float)_eventDataList[4]; }}
	
	public float SyncInit_ProgressRatio { get { return (float)_eventDataList[5]; }}
	
	public int Health { get { return (int)_eventDataList[6]; }}
	public int MaxHealth { get { return (int)_eventDataList[7]; }}
	
	public float Sync_HealthModifier { get { return (float)_eventDataList[8]; }}
	public float Sync_ScaleModifier { get { return (float)_eventDataList[9]; }}
	public float Sync_ResistanceModifier { get { return (float)_eventDataList[10]; }}
	
	public int Stars 					{ get { return (int)_eventDataList[11]; }}
	public int Level 					{ get { return (int)_eventDataList[12]; }}
	
	/// <summary>
	/// A new GlobalProperties is built from the slot-13 string on every read, so a caller that
	/// needs it several times can keep the result.
	/// </summary>
	public GlobalProperties globalProperties	{ get { return new GlobalProperties((string)_eventDataList[13]); }}

	public string Behaviors 			{ get { return (string)_eventDataList[14]; }}
	
}
