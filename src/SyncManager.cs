/*
 * Drains sync events from RoomManager each frame and routes them. An event whose target exists is
 * broadcast to it; an event for a spawned enemy, with an id made of spawner and index, is paired
 * or queued until the spawner can spawn; any other event is queued per target until
 * RequestQueuedSyncEvents hands it back.
 */
using UnityEngine;
using System.Collections.Generic;

public class SyncManager : MonoBehaviour
{
	/// <summary>
	/// Pending AIInit/AIDo pairs, keyed by the full target id; an entry is removed once its pair is
	/// complete and spawned.
	/// </summary>
	Dictionary<string, SpawnEvent> _spawnEvents = new Dictionary<string, SpawnEvent>();
	/// <summary>
	/// Pairs one AIInit with one AIDo; the pair is complete only when their trigger times differ by
	/// less than 0.1.
	/// </summary>
	class SpawnEvent
	{
		public bool Complete = false;
		public SyncEvent AIInit;
		public SyncEvent AIDo;

		
		public void AddInitEvent(SyncEvent initEvent)
		{
			AIInit = initEvent;
			if (AIDo != null)
			{
				// For example, an init at 5.00 with a do at 5.05 completes the pair; with a do at
				// 5.30, the do is dropped and the new init waits for another.
				if (Mathf.Abs(AIInit.TriggerTime - AIDo.TriggerTime) < .1f)
				{
					Complete = true;
				}
				else AIDo = null;
			}
		}
		
		public void AddDoEvent(SyncEvent doEvent)
		{
			AIDo = doEvent;
			if (AIInit != null)
			{
				// On a mismatch, the older init is dropped and the newest do is kept.
				if (Mathf.Abs(AIInit.TriggerTime - AIDo.TriggerTime) < .1f)
				{
					Complete = true;
				}
				else AIInit = null;
			}
		}
	}
	
	/// <summary>
	/// Events held per target id until RequestQueuedSyncEvents is called for that id.
	/// </summary>
	Dictionary<string, List<SyncEvent>> _queuedEvents = new Dictionary<string, List<SyncEvent>>();

	void Awake()
	{
		// Registered in Awake so other components can reach it through GameFlow before Start runs.
		GameFlow.SyncManager = this;
	}
	// Use this for initialization
	void Start ()
	{
		transform.parent = RoomManager.GetLevelFolder().transform;
	}
	
	// Update is called once per frame
	public void Update ()
	{
		GrabSyncEvents();
	}
	
	void GrabSyncEvents()
	{
		// Pulls until PullEvent returns null, so every event available this frame is handled in
		// the same Update.
		if (GameFlow.RoomManager == null) return;
		while (true)
		{
			SyncEvent sEvent = GameFlow.RoomManager.PullEvent();
			try
			{
				if (sEvent == null) break;
				SendSyncEvents(sEvent);
			}
			catch (System.Exception ex)
			{
				// A failing event is logged and the loop goes on to the next one.
				GameFlow.LogError("Unhandled exception processing SyncEvent " + sEvent.EncodeData() + ex.Message);
			}
		}
	}
	
	
	void SendSyncEvents(SyncEvent syncEvent)
	{
		GameObject targetObject = null;
		targetObject = GameFlow.GetSceneObject(syncEvent.TargetID);
		if(targetObject != null)
		{
			// DontRequireReceiver lets objects that lack an OnSyncEvent handler ignore the
			// message.
			targetObject.BroadcastMessage("OnSyncEvent", syncEvent, SendMessageOptions.DontRequireReceiver);
		}
		else if(syncEvent.TargetID.Contains("_"))
		{
			// this event is for a spawned enemy.
			int spawnID = -1;
			// Splits at the first underscore, for example "7_3" gives spawner "7" and enemy index
			// 3; if the spawner is missing or the index does not parse, nothing further is done
			// with the event.
			int index = syncEvent.TargetID.IndexOf("_");
			string spawnerStr = syncEvent.TargetID.Substring(0,index);
			string enemyStr = syncEvent.TargetID.Substring(index+1);
			bool enemyIDAcquired = int.TryParse(enemyStr, out spawnID);
			GameObject targetSpawner = GameFlow.GetSceneObject(spawnerStr);
			if(targetSpawner != null && enemyIDAcquired)
			{
				// The type is matched by name, ignoring case, and death notices go straight to the
				// spawner.
				if (syncEvent.Type.ToString().ToLower().Contains("aihealth"))
				{
					// this is a special syncEvent which contains death info, send it down the chain immediately.
					if(targetSpawner != null && targetSpawner.GetComponent<BaseSpawnerController>() != null)
					{
						BaseSpawnerController msc = targetSpawner.GetComponent<BaseSpawnerController>();
						msc.NotifyEnemyIndexDeath(syncEvent);
					}
				}
				else
				{
					// Only AIDo and AIInit fill the pair; AIState events are queued instead, for
					// when the enemy exists.
					if (!_spawnEvents.ContainsKey(syncEvent.TargetID))
					{
						_spawnEvents.Add(syncEvent.TargetID, new SpawnEvent());
					}
					if (syncEvent.Type == SyncEvent.EventType.AIDo)
					{
						_spawnEvents[syncEvent.TargetID].AddDoEvent(syncEvent);
					}
					else if (syncEvent.Type == SyncEvent.EventType.AIInit)
					{
						_spawnEvents[syncEvent.TargetID].AddInitEvent(syncEvent);
					}
					else if (syncEvent.Type == SyncEvent.EventType.AIState)
					{
						if (!_queuedEvents.ContainsKey(syncEvent.TargetID))
						{
							_queuedEvents.Add(syncEvent.TargetID, new List<SyncEvent>());
						}
						// queue these up for when the object is spawned.
						_queuedEvents[syncEvent.TargetID].Add(syncEvent);
					}
					
					// A complete pair spawns the enemy at once with both events, and then the
					// entry is cleared.
					if (_spawnEvents[syncEvent.TargetID].Complete)
					{
						// time to spawn this baby.
						BaseSpawnerController bsc = targetSpawner.GetComponent<BaseSpawnerController>();
						bsc.ForceSpawn(spawnID, _spawnEvents[syncEvent.TargetID].AIInit, _spawnEvents[syncEvent.TargetID].AIDo);
						_spawnEvents.Remove(syncEvent.TargetID);
					}
				}
			}
		}
		else
		{
			// store these guys till an interaction object is spawned.
			if (!_queuedEvents.ContainsKey(syncEvent.TargetID))
			{
				_queuedEvents.Add(syncEvent.TargetID, new List<SyncEvent>());
			}
			_queuedEvents[syncEvent.TargetID].Add(syncEvent);
		}
	}
	
	
	/// <summary>
	/// Hands every queued event for the target back to RoomManager's local queue and forgets them,
	/// so a second call for the same id does nothing.
	/// </summary>
	public void RequestQueuedSyncEvents(string targetID)
	{
		if (GameFlow.RoomManager != null && _queuedEvents.ContainsKey(targetID))
		{
			foreach (SyncEvent queued in _queuedEvents[targetID])
			{
				GameFlow.RoomManager.PushEventInLocalQueue(queued);
			}
			_queuedEvents.Remove(targetID);
		}
	}
}
