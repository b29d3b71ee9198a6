/*
 * Packs an AI death into five positional slots: dropped item prefab name, quantity, a loot flag,
 * the killer's id and a suicide flag. The getters read the slots back by index, whether the event
 * was built from arguments or taken from a received event.
 */
using System;

public class AIDie_SyncEvent : SyncEvent
{
	public AIDie_SyncEvent(string targetID, float triggerTime
		, string spawnItemPrefabName, int spawnItemQuantity, int SpawnLoot
		, string killedByID, bool suicide)
		: base(targetID, SyncEvent.EventType.AIDie, triggerTime)
	{
		_eventDataList.Add(spawnItemPrefabName);
		_eventDataList.Add(spawnItemQuantity);
		// The loot value stays an int, and the getter treats only exactly 1 as true, so 2 reads as
		// false.
		_eventDataList.Add(SpawnLoot);
		_eventDataList.Add(killedByID);
		_eventDataList.Add(suicide);
	}
	
	public AIDie_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	public string SpawnItemPrefabName { get { return (string)_eventDataList[0]; } }
	public int SpawnItemQuantity { get { return (int)_eventDataList[1]; } }
	public bool SpawnLoot { get { return (int)_eventDataList[2] == 1; } }
	public string KilledByID { get { return (string)_eventDataList[3]; } }
	public bool Suicide { get { return (int)_eventDataList[4] == 1; } }
}
