/*
 * Carries a damage zone's lifetime, X/Y/Z position and weapon prefab name in five slots, built
 * under the Melee event type or taken from a received event.
 */
using System;

public class DamageZone_SyncEvent : SyncEvent
{
	public DamageZone_SyncEvent(string targetID, float triggerTime
		, float posX, float posY, float posZ, float speedX, float speedY
		, float lifeTime, int projectileId
		, string weaponPrefabName
		): base(targetID, SyncEvent.EventType.Melee, triggerTime)
	{
		// Lifetime goes first, before the position, and the getters' indexes follow this slot
		// order rather than the parameter order.
		_eventDataList.Add(lifeTime);
		_eventDataList.Add(posX);
		_eventDataList.Add(posY);
		_eventDataList.Add(posZ);
		_eventDataList.Add(weaponPrefabName);
	}
	
	public DamageZone_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	public float LifeTime 			{ get { return (float)_eventDataList[0]; } }
	
	public float PosX 				{ get { return (float)_eventDataList[1]; } }
	public float PosY 				{ get { return (float)_eventDataList[2]; } }
	public float PosZ 				{ get { return (float)_eventDataList[3]; } }
	
	public string weaponPrefabName 	{ get { return (string)_eventDataList[4]; } }
}
