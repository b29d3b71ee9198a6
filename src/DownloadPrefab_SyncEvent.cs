/*
 * Names one prefab to download, kept as the only data slot; events built here and events adopted
 * from an incoming list are read the same way.
 */
using System;

public class DownloadPrefab_SyncEvent : SyncEvent
{
	public DownloadPrefab_SyncEvent(string targetID, float triggerTime, string prefabToDownload) : base(targetID, SyncEvent.EventType.DownloadPrefab, triggerTime)
	{
		_eventDataList.Add(prefabToDownload);
	}
	
	public DownloadPrefab_SyncEvent(SyncEvent syncEvent) : base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		_eventDataList = syncEvent.EventDataList;
	}
	
	public string PrefabToDownload { get { return (string)_eventDataList[0]; } }
}
