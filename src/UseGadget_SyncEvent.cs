/*
 * Gadget use event holding a prefab name, an enable flag and a status message in slots 0 to 2.
 */
using System;

public class UseGadget_SyncEvent : SyncEvent
{
	public UseGadget_SyncEvent(string targetID, float triggerTime, string gadgetPrefabName, bool enable, string statusMsg) : base(targetID, SyncEvent.EventType.UseGadget, triggerTime)
	{
		_eventDataList.Add(gadgetPrefabName);
		// The flag is stored as 1 or 0, and Enable is true only when the slot holds 1; adopted
		// lists must keep the same order.
		_eventDataList.Add(Convert.ToInt32(enable));
		_eventDataList.Add(statusMsg);
	}
	
	public UseGadget_SyncEvent(SyncEvent syncEvent) : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		_eventDataList = syncEvent.EventDataList;
	}
	
	public string GadgetPrefabName { get { return (string)_eventDataList[0]; } }
	public bool Enable { get { return (int)_eventDataList[1] == 1; } }
	public string StatusMsg { get { return (string)_eventDataList[2]; } }
}
