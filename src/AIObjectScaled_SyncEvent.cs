/*
 * Copies health, maximum health and level from slots 0 to 2 of a received event into fields once,
 * in the constructor, so later changes to that list do not show here.
 */
using System;

public class AIObjectScaled_SyncEvent : SyncEvent
{
	public AIObjectScaled_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
		this.health = (int)_eventDataList[0];
		this.maxHealth = (int)_eventDataList[1];
		this.level = (int)_eventDataList[2];
	}
	private int level;
	public int Health { get { return health; }}
	public int MaxHealth { get { return maxHealth; }}
	private int maxHealth;
	private int health;
	public int Level { get { return level; }}
}
