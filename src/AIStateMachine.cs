/*
 * Drives a networked enemy from sync events. OnSyncEvent only queues them, and Update drains the
 * queue once Start has indexed the sibling AIState components and fetched the controllers.
 * ManageSyncEvent then sends each event, by type, to a handler that forwards it to those
 * components or sends a message on the GameObject. AI state events switch AIStates by calling Out
 * and In. Each frame, the name of the first activated state is exposed for inspection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using A2mCore;
using static A2m.Server.ExtLevelEditor;

// AI State Machine, handles individual AI states.

public class AIStateMachine : DataComponentAccessor {

	public string DeathSound;
	
	/// <summary>
	/// These are fetched in Start and are null before it runs, which is why queued events wait for
	/// _started.
	/// </summary>
	protected EnemyController _enemyController;
	protected ParticlesController _particlesController;
	protected AnimationController _animationController;
	protected SoundController _soundController;

	protected bool _started;

	public string DebugCurrentState = string.Empty;

	/// <summary>
	/// Keyed by each AIState component's full type name; AIState sync events must use these names
	/// to reach a state.
	/// </summary>
	protected Dictionary<string,AIState> _states = new Dictionary<string, AIState>();

	// Sync event queue for processing all sync events.
	protected List<SyncEvent> _syncEventQueue = new List<SyncEvent>();

	public virtual void Start()
	{
		AIState[] states = GetComponents<AIState>();
		foreach(AIState state in states)
		{
			// Dictionary.Add throws on a duplicate key, so each AIState type may appear only once
			// on the object.
			_states.Add(state.GetType().ToString(), state);
		}

		_enemyController = GetComponent<EnemyController>();
		_particlesController = GetComponent<ParticlesController>();
		_animationController = GetComponent<AnimationController>();
		_soundController = GetComponent<SoundController>();

		_started = true;
	}
	
	public void OnEnemyDead()
	{
		_particlesController.StopAllParticles();
		_soundController.PlaySound(DeathSound, transform, -1, true, 1f);
	}
	
	/// <summary>
	/// Returns the first state with StateActivated set, in dictionary enumeration order, or null
	/// when none is set.
	/// </summary>
	protected virtual AIState GetActiveState()
	{
		foreach(KeyValuePair<string, AIState> kvp in _states)
		{
			if (kvp.Value.StateActivated)
				return kvp.Value;
		}
		return null;
	}

	public void OnAffectedSlaveWithStatusEffect( StatusEffect_SyncEvent syncEvent )
	{
		// Only the start of a damage-type effect sends OnHitPlayer.
		if( syncEvent.Start && StatusEffects.IsDamageEffect( syncEvent.EffectType ) )
		{
			SendMessage( "OnHitPlayer", null, SendMessageOptions.DontRequireReceiver );
		}
	}

	public virtual void Update()
	{
		// If any events to process.
		if( _syncEventQueue.Count > 0 && _started )
		{
			// Handlers run in arrival order. A handler must not queue a new event synchronously,
			// because changing a List inside foreach throws.
			foreach( SyncEvent tevent in _syncEventQueue )
			{
				ManageSyncEvent( tevent );
			}
			_syncEventQueue.Clear();
		}

		AIState activeState = GetActiveState();
		DebugCurrentState = activeState!=null ? activeState.GetType().ToString() : "null";
	}

	protected void OnInitDataCompleted()
	{
		// Request queued events if I'm registered in sync manager.
		if( GameFlow.SyncManager )
		{
			GameFlow.SyncManager.RequestQueuedSyncEvents( name );
		}
	}
	
	/// <summary>
	/// Used by sync manager to add a sync event.
	/// </summary>
	/// <param name="syncEvent"></param>
	protected virtual void OnSyncEvent(SyncEvent syncEvent)
	{
		// Only queues the event; processing waits for Update.
		_syncEventQueue.Add(syncEvent);
	}
	
	/// <summary>
	/// Process sync events.
	/// </summary>
	/// <param name="syncEvent"></param>
	private void ManageSyncEvent( SyncEvent syncEvent )
	{
		// Each case rebuilds the generic event in its typed form; event types not listed here are
		// dropped.
		switch( syncEvent.Type )
		{
		case SyncEvent.EventType.AILaunchItem:
				ProcessAILaunchItemSyncEvent( new AILaunchItem_SyncEvent( syncEvent ) );
				break;
		case SyncEvent.EventType.AIInit:
				ProcessAIInitSyncEvent( new AIInit_SyncEvent( syncEvent ) );
				break;
		case SyncEvent.EventType.AiHealth:
				ProcessAIHealthSyncEvent( new AiHealth_SyncEvent( syncEvent ) );
				break;
		case SyncEvent.EventType.StatusEffect:
				ProcessStatusEffectSyncEvent( new StatusEffect_SyncEvent( syncEvent ) );
				break;
		case SyncEvent.EventType.ProjectileHit:
				ProcessProjectileHitEvent( new ProjectileHit_SyncEvent( syncEvent ) );
				break;
		case SyncEvent.EventType.AIState:
				ProcessAIStateSyncEvent( new AIState_SyncEvent( syncEvent ) );
				break;
		case SyncEvent.EventType.AIDie:
				ProcessAIDieSyncEvent( new AIDie_SyncEvent( syncEvent ) );
				break;
		case SyncEvent.EventType.MeleeHit:
				ProcessMeleeHitSyncEvent( new MeleeHit_SyncEvent( syncEvent ) );
				break;
		default:
				break;
		}
	}
	
	public void ProcessAILaunchItemSyncEvent( AILaunchItem_SyncEvent syncEvent )
	{
		gameObject.SendMessage( "OnProjectileLaunched", syncEvent, SendMessageOptions.DontRequireReceiver );
	}
	
	// Init data.
	private void ProcessAIInitSyncEvent(AIInit_SyncEvent syncEvent)
	{
		InterObjStatus status = GetComponent<InterObjStatus>();
		status.ApplyModifiers(syncEvent);
		_enemyController.ApplyModifiers(syncEvent.Sync_ScaleModifier);
	}
	
	// Set health.
	protected virtual void ProcessAIHealthSyncEvent(AiHealth_SyncEvent syncEvent)
	{
		_enemyController.SetHealth( syncEvent );

		InterObjStatus status = GetComponent<InterObjStatus>();
		status.ApplyResistModifiers( syncEvent.Resisted, syncEvent.Resistance );
	}

	// Add new status effect.
	private void ProcessStatusEffectSyncEvent(StatusEffect_SyncEvent syncEvent)
	{
		_enemyController.StatusEffectsManager.ApplyStatusEffect( syncEvent );
	}

	// Handle projectile hitting me.
	private void ProcessProjectileHitEvent( ProjectileHit_SyncEvent syncEvent )
	{
		_enemyController.GetProjectileHitSyncEvent( syncEvent );
		// The hit is always forwarded, but the deflect effect plays only when this GameObject's
		// name is the one that was hit.
		if( syncEvent.Deflected && syncEvent.HitGoId == gameObject.name )
		{
			_enemyController.PlayDeflectFX();
		}
	}
	
	// Change AI state.
	private void ProcessAIStateSyncEvent( AIState_SyncEvent syncEvent )
	{
		// Every state being left gets Out with time 0 before any target state gets In with the
		// trigger time, so exits run before entries; names not found among this object's states
		// are skipped.
		foreach( KeyValuePair<string, ComponentSettings> kvp in syncEvent.InStates )
		{
			if( _states.ContainsKey(kvp.Key) )
			{
				_states[kvp.Key].Out( 0.0f, kvp.Value );
			}
		}
		
		foreach( KeyValuePair<string, ComponentSettings> kvp in syncEvent.GoToStates )
		{
			if( _states.ContainsKey(kvp.Key) )
			{
				_states[kvp.Key].In( syncEvent.TriggerTime, kvp.Value );
			}
		}
	}

	// AI going to die, proto change states.
	protected virtual void ProcessAIDieSyncEvent(AIDie_SyncEvent syncEvent)
	{
		// Keeps the event and the position at processing time for the download callback to use.
		AIController.DeathData vData = new AIController.DeathData();
		vData.DeathEvent = syncEvent;
		vData.DeathPos = transform.position;
		if( syncEvent.SpawnItemQuantity > 0 )
		{
			// Load orb to spawn.
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle( AIController.OnSpawnOrbDownloaded, vData, GameFlow.HUDWindow.TribeOrb, false );
		}
	}

	// Handle melee hits.
	public void ProcessMeleeHitSyncEvent( MeleeHit_SyncEvent syncEvent )
	{
		// No error is raised if no component on this GameObject handles the message.
		gameObject.SendMessage( "OnMeleeHit", syncEvent, SendMessageOptions.DontRequireReceiver );
	}
}
