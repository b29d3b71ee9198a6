/*
 * Receives sync events for one enemy and routes each to the component that applies it.
 * ProcessSyncEvent wraps the raw event in its typed class according to its type and calls one
 * handler. AI state and death events go to AIController. Hit, status, scale and health events go
 * to EnemyController, and phase events go to a BossController if one is present. Types not listed
 * are ignored, and GenerateHurtEvent queues an outgoing damage event through the base controller.
 */
using UnityEngine;

/// <summary>
/// 
/// class AIEventController
/// 
/// This class encapsulates all relevant AI events occuring for that GameObject. It processes
/// all Incoming/Outgoing of events, and passes them to relevant sub-classes to be processed.
/// </summary>
[AddComponentMenu("AI/Controllers/AIEventController")]
public class AIEventController : EventController {
	
	public string TargetID;

	AIController _aiController;
	EnemyController _enemyController;
	BossController _bossController;
	/// <summary>
	/// Guards Init, so the component lookups happen once whether Start or a handler triggers them.
	/// </summary>
	bool _init = false;
	
	public override void Start () {
		base.Start();
		Init();
	}
	
	private void Init() {
		// Each handler calls Init itself, so events handled before Start still find the AI and
		// enemy controllers.
		if(!_init) {
			_aiController = GetComponent<AIController>() as AIController;
			_enemyController = GetComponent<EnemyController>() as EnemyController;
			_init = true;
		}
	}

	public void GenerateHurtEvent( int damageType, int hitDamage ) {
		// The event carries this object's id and the current clock time.
		Damage_SyncEvent syncEvent = new Damage_SyncEvent( _objectID, Clock.time, damageType, hitDamage );
		AddSyncEvent( syncEvent );
	}
	
	protected override void ProcessSyncEvent( SyncEvent syncEvent ) {
		switch( syncEvent.Type ) {
			case SyncEvent.EventType.AILaunchItem:
				ProcessAILaunchItemEvent( new AILaunchItem_SyncEvent( syncEvent ) );
				break;
			case SyncEvent.EventType.AiHealth:
				ProcessHealthEvent( new AiHealth_SyncEvent( syncEvent ) );
				break;
			case SyncEvent.EventType.AIInit:
				ProcessAIInitEvent( new AIInit_SyncEvent( syncEvent ) );
				break;
			case SyncEvent.EventType.AIDo:
				ProcessAIDoEvent( new AIDo_SyncEvent( syncEvent ) );
				break;
			case SyncEvent.EventType.StatusEffect:
				ProcessStatusEffectEvent( new StatusEffect_SyncEvent( syncEvent ) );
				break;
			case SyncEvent.EventType.ProjectileHit:
				ProcessProjectileHitEvent( new ProjectileHit_SyncEvent( syncEvent ) );
				break;
			case SyncEvent.EventType.PhaseSync:
				ProcessPhaseSyncEvent( new PhaseSync_SyncEvent( syncEvent ) );
				break;
			case SyncEvent.EventType.AIDie:
				ProcessAIDieSyncEvent( new AIDie_SyncEvent( syncEvent ) );
				break;
			case SyncEvent.EventType.ObjectScaled:
				ProcessAIObjectScaledEvent( new AIObjectScaled_SyncEvent( syncEvent ) );
				break;
			default:
				break;
		}
	}	
	
	private void ProcessAIDieSyncEvent( AIDie_SyncEvent syncEvent ) {
		Init();
		_aiController.SyncAiDie( syncEvent );
	}
	
	private void ProcessPhaseSyncEvent( PhaseSync_SyncEvent syncEvent ) {
		// The boss controller is looked up lazily and only for phase events. Objects without one
		// ignore these events.
		if(_bossController==null) {
			_bossController = GetComponent<BossController>() as BossController;
		}
		if(_bossController) {
			_bossController.SetPhaseSync( syncEvent );
		}
	}

	private void ProcessStatusEffectEvent(StatusEffect_SyncEvent syncEvent) {
		Init();
		_enemyController.StatusEffectsManager.ApplyStatusEffect( syncEvent );
	}

	private void ProcessProjectileHitEvent(ProjectileHit_SyncEvent syncEvent) {
		Init();
		_enemyController.GetProjectileHitSyncEvent( syncEvent );
		// The deflect effect plays only when the hit was deflected and the reported game object
		// name equals this object's name.
		if( syncEvent.Deflected && syncEvent.HitGoId == this.gameObject.name ) {
			_enemyController.PlayDeflectFX();
		}
	}

	private void ProcessAIDoEvent(AIDo_SyncEvent syncEvent) {
		Init();
		_aiController.SyncAIData(syncEvent);
	}

	private void ProcessAILaunchItemEvent(AILaunchItem_SyncEvent syncEvent) {
		Init();
		_aiController.AILaunchItem(syncEvent);
	}

	private void ProcessAIInitEvent(AIInit_SyncEvent syncEvent) {
		Init();
		// The AI controller decides whether to queue or apply the init. The modifiers below are
		// applied right away in either case.
		_aiController.SyncInitAIData(syncEvent);
		
		//Setting Modifier attributes
		InterObjStatus interObjStatus = GetComponent<InterObjStatus>() as InterObjStatus;
		interObjStatus.ApplyModifiers(syncEvent);
		
		//apply modifier to enemy
		_enemyController.ApplyModifiers(syncEvent.Sync_ScaleModifier);
	}

	private void ProcessAIObjectScaledEvent(AIObjectScaled_SyncEvent syncEvent){
		Init();
		_enemyController.ProcessAIObjectScaledEvent(syncEvent);
	}
	
	protected virtual void ProcessHealthEvent(AiHealth_SyncEvent syncEvent) {
		Init();
		// Health is applied in three places: the enemy state, the AI process data, and the
		// resistance modifiers through InterObjStatus.
		_enemyController.SetHealth(syncEvent);
		_aiController.SyncHealthAIData(syncEvent);
		InterObjStatus interObjStatus = GetComponent<InterObjStatus>() as InterObjStatus;
		interObjStatus.ApplyResistModifiers(syncEvent.Resisted, syncEvent.Resistance);
	}
}
