/*
 * Runs one networked enemy: it turns server sync events into AI state, ticks the current behavior,
 * and forwards the result to animation, sound and movement. Events that arrive before Start, and
 * AIDo events that arrive before AIInit, wait in _pendingEvents and are replayed at the start of
 * each UpdateAI. AIInit builds the behaviors, stats and spawn position. The first applied AIDo
 * picks a behavior and marks the controller initialized, and only then does UpdateAI tick it.
 * FixedUpdate moves the object to the synced position held in the shared AIProcessData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 
/// class AIController
/// 
/// AIController is the central place that manages all sub-resources (ie. sub-controllers)
/// associated with AI. It contains and manages a list of AIBehaviors,
/// it contains the AIAnimation class, the AISound class and the AIProcessData class.
/// All these sub-entities helps to cleary separate and manage AI tasks.
/// This class also manages synchronization and importing AI data for all enemies.
/// </summary>

[RequireComponent(typeof(AISound))]
[RequireComponent(typeof(AIEventController))]
[RequireComponent(typeof(AI_Stats_Global))]
[AddComponentMenu("AI/Controllers/AIController")]
[RequireComponent(typeof(AIAnimation))]
public class AIController : ICallbackInterpreter {
	/// <summary>
	/// The behavior list and each behavior's argument string are both split on this same backquote.
	/// </summary>
	private const char ENEMYBEHAVIORS_DELIMITER = '`';
	private const char BEHAVIORARGS_DELIMITER = '`';

	List<EnemyBehavior> _behaviors = null;
	AIAnimation _aiAnimation;
    private AIDefines.VisualControllers _visualControllers;
	AISound _aiSound;

	private AvatarController _avatarController;
	
	AIProcessData _aiData = new AIProcessData();

	/// <summary>
	/// Set by the AIInit handler. Until then, AIDo events are queued again instead of applied.
	/// </summary>
	bool _syncInitReceived = false;
	/// <summary>
	/// Set when the first AIDo event is applied. Until then, UpdateAI stops after draining the
	/// queue and death events stay queued.
	/// </summary>
	bool _initialized = false;
	bool _lifeBarActivated = false;
	/// <summary>
	/// Set at the end of Start. Before that, init and AIDo events are queued, because the component
	/// references their handlers use are not yet fetched.
	/// </summary>
	bool _started = false;
    
	EnemyBehavior _currentBehavior = null;
	AIDefines.EnemyType _enemyType = AIDefines.EnemyType.Rock;
	GameObject _projectilePrefab = null;

	/// <summary>
	/// Holds the level from an init event that arrived before Start fetched the avatar controller.
	/// Start applies it unless it is -1.
	/// </summary>
	int _level = 1;

	public bool LifeBarActivated {
		get {
			return _lifeBarActivated;
		}		
	}


	/// <summary>
	/// Events held until the controller can apply them, replayed in arrival order by UpdateAI.
	/// </summary>
	private List<SyncEvent> _pendingEvents = new List<SyncEvent>();
	private Dictionary<string, GameObject> _projectilePrefabs = new Dictionary<string, GameObject>();

	/// <summary>
	/// The type is derived in Awake so it is ready when Start copies it into the visual
	/// controllers.
	/// </summary>
	private void Awake() {
		_enemyType = GetEnemyType();
	}

	private void Start() {
		GameFlow.Manager.ValidateKinematicRigidbody( this.gameObject );
		
		_aiAnimation = GetComponent<AIAnimation>();
		_aiSound = GetComponent<AISound>();	
		_avatarController = GetComponent<AvatarController>();
		_visualControllers.Type = _enemyType;
		_visualControllers.Animation = GetComponent<AnimationController>();
		_visualControllers.Fx = GetComponent<ParticlesController>();
		_visualControllers.Sounds = GetComponent<SoundController>();
		
		if( _level != -1 ) {
			((EnemyController)_avatarController).Level = _level;
		}
			
		// Seeding the synced position with the placed position keeps FixedUpdate from moving the
		// object before any sync event supplies one.
		_aiData.Sync_PosX = transform.position.x;
		_aiData.Sync_PosY = transform.position.y;
		_aiData.Sync_PosZ = transform.position.z;
		
		_started = true;
	}

	/// <summary>
	/// The check runs on the resource list rebuilt by InitResources. Its result decides whether
	/// animation and asset names get the behavior's index prefix.
	/// </summary>
	public bool behaviorHasAbilityResource( EnemyBehavior beh ) {
		return beh.Resources.Find(delegate(EnemyBehaviorResource _res){ return _res is EnemyBehaviorAbilityResource; })!=null;
	}

	public void UpdateAI() {
		if( _pendingEvents.Count > 0 ) {
			// The queue is copied and cleared before replay, because replayed events can be queued
			// again (for example an AIDo before its AIInit). Those land in the fresh queue and
			// wait for the next call instead of looping here.
			List<SyncEvent> events = new List<SyncEvent>();
			events.AddRange( _pendingEvents );
			_pendingEvents.Clear();
			for( int i = 0; i < events.Count; i++ ) {
				ProcessSyncEvents( events[ i ] );
			}
		}
		if( !_initialized ) {
			return;
		}
		
        string potentialAnimName = string.Empty;
	    if( _currentBehavior != null ) {

			_currentBehavior.Update(_aiData, Clock.time);
			
			potentialAnimName = _aiData.Intern_AnimName;
			
			// Ability clips are registered as index#name, so the name is mangled with this
			// behavior's index. AIAnimation falls back to the plain name if no such clip exists.
			if( behaviorHasAbilityResource(_currentBehavior) ) {
				potentialAnimName = MangleName( _currentBehavior.Idx, _aiData.Intern_AnimName );
			}	
		}
				
		_avatarController.ForceDirectionX = _aiData.Intern_Dir;

		_aiAnimation.UpdateAnimation(potentialAnimName, _aiData);

		_aiSound.UpdateSound(_aiData);
	}

	private void FixedUpdate() {
		// Z comes from the init event's spawn position, since AIDo events update only X and Y.
		Vector3 vpos = new Vector3( _aiData.Sync_PosX, _aiData.Sync_PosY, _aiData.Sync_PosZ );
		
		if( vpos != transform.position ) {
		    // With a rigidbody, the move goes through the physics engine; without one, the
		    // transform is set directly.
		    if(rigidbody) 
				rigidbody.MovePosition( vpos );
		    else
				transform.position = vpos;
		}
	}

	public void SetBehavior( string behaviorType, string[] args, float clockTime ) {
		// The first behavior whose TypeName matches is used. An unknown type name leaves the
		// current behavior unchanged.
		EnemyBehavior behav = _behaviors.Find(delegate(EnemyBehavior beh){ return beh.TypeName == behaviorType; });
		if( behav !=null ) {
			SetBehavior( behav.Idx, args, clockTime );
		}
	}

	public void SetBehavior( int behaviorId, string[] args, float clockTime ) {
		SendMessage( "SetBehaviorDebug", behaviorId.ToString(), SendMessageOptions.DontRequireReceiver );
		// -1 clears the current behavior. Other ids index _behaviors directly, which works because
		// Init gives each behavior its list position as Idx.
		_currentBehavior = behaviorId == -1 ? null : _behaviors[behaviorId];
		if( _currentBehavior != null ) {
			_currentBehavior.Start( _aiData, clockTime, args, new AIServices() );
		}
	}

	private AIDefines.EnemyType GetEnemyType() {
		// The checks run in this order and the first hit wins: "LavaBoss" contains "lava" and
		// becomes Lava, not Boss. Names that match none default to Rock.
		if( name.ToLower().Contains("rock") ) {
			return AIDefines.EnemyType.Rock;
		}
		else if( name.ToLower().Contains("lava") ) {
			return AIDefines.EnemyType.Lava;
		}
		else if( name.ToLower().Contains("boss") ) {
			return AIDefines.EnemyType.Boss;
		}
		else if( name.ToLower().Contains("invis") ) {
			return AIDefines.EnemyType.Invisible;
		}
		else if( name.ToLower().Contains("swamp") ) {
			return AIDefines.EnemyType.Swamp;
		}
		return AIDefines.EnemyType.Rock;
	}

	public AIProcessData GetData() {
		return _aiData;
	}

	public void ProcessSyncEvent(AIDo_SyncEvent syncEvent) {
		if( _syncInitReceived ) {
			_aiData.Sync_PosX = syncEvent.Sync_PosX;
			_aiData.Sync_PosY = syncEvent.Sync_PosY;
			_aiData.Sync_TargetPosX = syncEvent.Sync_TargetPosX;
			_aiData.Sync_TargetPosY = syncEvent.Sync_TargetPosY;
			_aiData.Intern_PendingSpeedFactor = syncEvent.Sync_SpeedFactor;
			_aiData.SyncInit_Dir = syncEvent.SyncInit_Dir;
			_aiData.Sync_AwareMode = syncEvent.Sync_AwareMode;
			_aiData.Intern_Dir = syncEvent.SyncInit_Dir;
			// Arguments arrive as one backquote-joined string, so "Death`2" becomes { "Death", "2"
			// }. The behavior starts at the event's trigger time.
			SetBehavior( syncEvent.Sync_BehaviorId, syncEvent.Sync_BehaviorArgs.Split(BEHAVIORARGS_DELIMITER), syncEvent.TriggerTime );
			_initialized = true;
		}
		else {
			// AIDo events wait until the queued AIInit has been handled by UpdateAI.
			_pendingEvents.Add( syncEvent );
		}
	}

	private void ProcessSyncEvents( SyncEvent syncEvent ) {
		// Each queued raw event is wrapped in its typed class. AIDie goes through SyncAiDie, so it
		// is queued again if the controller is still not initialized.
		switch( syncEvent.Type ) {
			case SyncEvent.EventType.AIInit:
				ProcessSyncEvent( new AIInit_SyncEvent( syncEvent ) );
				break;
			case SyncEvent.EventType.AIDo:
				ProcessSyncEvent( new AIDo_SyncEvent( syncEvent ) );
				break;
			case SyncEvent.EventType.AIDie:
				SyncAiDie( new AIDie_SyncEvent( syncEvent ) );
				break;
			default:
				Debug.Log("unexpected SyncEvent");
				break;
		}
	}

	public void InitResources( EnemyBehavior beh ) {
		// Resources are rebuilt as typed objects, and each one starts its asset download when
		// constructed. Types other than "EABIL" and "PROJ" are dropped from the behavior.
		List<EnemyBehaviorResource> resources = new List<EnemyBehaviorResource>();
		
		foreach( EnemyBehaviorResource res in beh.Resources ) {
			switch( res.getTypeName() ) {
				case "EABIL":
					resources.Add( new EnemyBehaviorAbilityResource( res.getPrefabName(), beh.Idx, _visualControllers ) );
					break;
				case "PROJ":
					resources.Add( new EnemyBehaviorProjectileResource( res.getPrefabName() ) );
					break;
				default:
					break;
			}
		}
		
		beh.Resources = resources;
	}

	public void Init( AIInit_SyncEvent initEvent ) {
		_behaviors = new List<EnemyBehavior>();
		int i = 0;
		
		// Behavior indices follow list order: "A`B`C" gives Idx 0, 1 and 2. A later init replaces
		// the whole list.
		foreach( string behDesc in initEvent.Behaviors.Split(ENEMYBEHAVIORS_DELIMITER) ) {
			EnemyBehavior beh = new EnemyBehavior( behDesc );
			beh.Idx = i;
			InitResources( beh );
			_behaviors.Add( beh );
			i++;
		}
	}

	public void SetAIStatsGlobalFromSyncEvent( AIInit_SyncEvent syncEvent ) {
		AI_Stats_Global aiStatsGlobal=gameObject.GetComponent<AI_Stats_Global>();
		if(aiStatsGlobal!=null) {
			aiStatsGlobal.Global_viewOffsetY = syncEvent.globalProperties.Global_ViewOffsetY;
			aiStatsGlobal.Global_BackDetectionRangeX = syncEvent.globalProperties.Global_BackDetectionRangeX;
			aiStatsGlobal.Global_BackDetectionRangeUpY = syncEvent.globalProperties.Global_BackDetectionRangeUpY;
			aiStatsGlobal.Global_BackDetectionRangeDownY = syncEvent.globalProperties.Global_BackDetectionRangeDownY;
			aiStatsGlobal.Global_FrontDetectionRangeX = syncEvent.globalProperties.Global_FrontDetectionRangeX;
			aiStatsGlobal.Global_FrontDetectionRangeUpY = syncEvent.globalProperties.Global_FrontDetectionRangeUpY;
			aiStatsGlobal.Global_FrontDetectionRangeDownY = syncEvent.globalProperties.Global_FrontDetectionRangeDownY;
			aiStatsGlobal.Global_ShootOffsetY = syncEvent.globalProperties.Global_ShootOffsetY;
			aiStatsGlobal.Global_DetectionSourceOnPatrolLine = syncEvent.globalProperties.Global_DetectionSourceOnPatrolLine;
			aiStatsGlobal.Global_DetectionLimitedByPatrolLine = syncEvent.globalProperties.Global_DetectionLimitedByPatrolLine;
			aiStatsGlobal.Global_ShootingProjectilePrefabName = syncEvent.globalProperties.Global_ShootingProjectilePrefabName;
			aiStatsGlobal.Global_DisableCollision = syncEvent.globalProperties.Global_DisableCollision;
		}
		
		AI_Stats_Generic aiStatsGeneric = gameObject.GetComponent< AI_Stats_Generic >();
		if( aiStatsGeneric != null ) {
			aiStatsGeneric.PatrolGizmoStartPos = new Vector3( syncEvent.Sync_SpawnPosX, syncEvent.Sync_SpawnPosY, gameObject.transform.position.z );
		}
		
		// Before Start the avatar controller is still null, so the level is kept in _level for
		// Start to apply.
		if( _avatarController != null ) {
			((EnemyController)_avatarController).Level = syncEvent.Level;
		}
		else {
			_level = syncEvent.Level;
		}
	}

	void OnProjectileDownloaded( string name, object data ) {
		// The prefab used by AILaunchItem. It stays null until this download completes.
		_projectilePrefab = (GameObject) GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset( name );
	}
	
	void OnProjectileDownloadedD( string name, object data ) {
		_projectilePrefabs[ name ] = (GameObject) GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset( name );
	}
	
	public void SyncInitAIData(AIInit_SyncEvent syncEvent) {
		if( _started ) {
			ProcessSyncEvent( syncEvent );
		}
		else {
			_pendingEvents.Add( syncEvent );
		}
	}

	public void SyncAIData(AIDo_SyncEvent syncEvent) {
		if( _started ) {
			ProcessSyncEvent( syncEvent );
		}
		else {
			_pendingEvents.Add( syncEvent );
		}
	}

	public void SyncAiDie( AIDie_SyncEvent syncEvent ) {
		// Death waits until Start has run and an AIDo has been applied; until then it is queued.
		if( _started && _initialized ) {
			ProcessSyncEvent( syncEvent );
		}
		else {
			_pendingEvents.Add( syncEvent );
		}
	}

	public void ProcessSyncEvent(AIInit_SyncEvent syncEvent) {
		// Stats go in first, because the collision and projectile checks below read _aiData after
		// SetStats has received the event's global properties.
		_aiData.SetStats( syncEvent.globalProperties );
		Init(syncEvent);
		SetAIStatsGlobalFromSyncEvent(syncEvent);
		
		if( _aiData.Global_DisableCollision ) {
			_avatarController.rigidbody.detectCollisions = false;
		}

		if( _aiData.Global_ShootingProjectilePrefabName != null ) {
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle( OnProjectileDownloaded, null, _aiData.Global_ShootingProjectilePrefabName, false );
		}
		
		_syncInitReceived = true;
		_aiData.SyncInit_PosX = syncEvent.SyncInit_PosX;
		_aiData.SyncInit_PosY = syncEvent.SyncInit_PosY;
		_aiData.Intern_SpawnPosX = syncEvent.Sync_SpawnPosX;
		_aiData.Intern_SpawnPosY = syncEvent.Sync_SpawnPosY;
		_aiData.Intern_SpawnPosZ = syncEvent.Sync_SpawnPosZ;
		_aiData.SyncInit_ProgressRatio = syncEvent.SyncInit_ProgressRatio;
		// The synced position becomes the spawn point, so FixedUpdate moves the object there.
		_aiData.Sync_PosX = syncEvent.Sync_SpawnPosX;
		_aiData.Sync_PosY = syncEvent.Sync_SpawnPosY;
		_aiData.Sync_PosZ = syncEvent.Sync_SpawnPosZ;
		
		_aiData.Intern_MaxHealth = syncEvent.MaxHealth;
		_aiData.Intern_CurrentHealth = syncEvent.Health;
	}
	
	public void ProcessSyncEvent(AIDie_SyncEvent syncEvent) {
		if( !syncEvent.Suicide ) {
			// A suicide skips the death behavior. Any other death switches to "Acting" with
			// "Death" as its argument.
			SetBehavior("Acting", new string[] { "Death" }, syncEvent.TriggerTime );
		}
		
		DeathData deathData = new DeathData();
		deathData.DeathEvent = syncEvent;
		// The position is captured now, because the orb is spawned later in the download callback,
		// which receives this struct as its data object.
		deathData.DeathPos = this.transform.position;
		
		if(syncEvent.SpawnItemQuantity > 0)
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle( OnSpawnOrbDownloaded, deathData, GameFlow.HUDWindow.TribeOrb, false );
	}

	public struct DeathData {
		public AIDie_SyncEvent DeathEvent;
		public Vector3 DeathPos;		
	}
	
	public void SyncHealthAIData(AiHealth_SyncEvent syncEvent) {
		_aiData.Intern_CurrentHealth = syncEvent.Health;
	}
	
	public void AILaunchItem(AILaunchItem_SyncEvent syncEvent) {
		ProjectileController.LaunchHelper( syncEvent, this.transform.position.z, _projectilePrefab, _avatarController );
	}
	
	/// <summary>
	/// Inside a behavior with an ability resource, the callback name gets that behavior's index
	/// prefix, matching how ability assets are registered. Otherwise it is returned unchanged.
	/// </summary>
	public override string GetAssociatedAssetName( string callbackName ) {
		string name = callbackName;
		if( _currentBehavior != null && behaviorHasAbilityResource( _currentBehavior ) ) {
			name = MangleName( _currentBehavior.Idx, callbackName );
		}
		return name;	
	}

	public static void OnSpawnOrbDownloaded( string name, object data ) {
		if( data != null ) { 
			DeathData deathData = (DeathData) data;
			// The orb starts only when both the killer object and the downloaded prefab are found;
			// otherwise nothing happens.
			GameObject KilledByObject = GameFlow.GetSceneObject(deathData.DeathEvent.KilledByID);
			GameObject orbPrefab = (GameObject) GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset( name );
		
			if(orbPrefab != null && KilledByObject != null)
				OrbController.StartReputationOrb( KilledByObject, deathData.DeathPos, deathData.DeathEvent.SpawnItemQuantity );
		}
	}

	public void InitializeLifeBar() {
		InterObjStatus interObjStatus = GetComponent<InterObjStatus>();
		// Only a boss life bar gets shard data: the object ids of every object of the four shard
		// prefabs across all planes, in that prefab order.
		if( interObjStatus != null && interObjStatus.LifeBar != null && interObjStatus.LifeBar is UIBossLifeBar ) {
			List< string > shards = new List< string >();
			
			foreach( SelectedObject shardOld in GameFlow.SceneData.LevelData.GetAllObjectsOfPrefabNameInAllPlanes( "GE_R01_VespidShard_BRK" ) ) {
				shards.Add( shardOld.Obj.ObjectId.ToString() );			
			}
			
			foreach( SelectedObject shardCeiling in GameFlow.SceneData.LevelData.GetAllObjectsOfPrefabNameInAllPlanes( "GE_R01_VespidShard_Ceiling_BRK" ) ) {
				shards.Add( shardCeiling.Obj.ObjectId.ToString() );			
			}
			
			foreach( SelectedObject shardWall1 in GameFlow.SceneData.LevelData.GetAllObjectsOfPrefabNameInAllPlanes( "GE_R01_VespidShard_Wall01_BRK" ) ) {
				shards.Add( shardWall1.Obj.ObjectId.ToString() );			
			}
			
			foreach( SelectedObject shardWall2 in GameFlow.SceneData.LevelData.GetAllObjectsOfPrefabNameInAllPlanes( "GE_R01_VespidShard_Wall02_BRK" ) ) {
				shards.Add( shardWall2.Obj.ObjectId.ToString() );
			}
			
			_lifeBarActivated = true;
			
			interObjStatus.LifeBar.SendMessage( "SetShardCount", shards, SendMessageOptions.DontRequireReceiver );
		}
	}

	public void RemoveLifeBar() {
		InterObjStatus interObjStatus = GetComponent<InterObjStatus>();
		if( interObjStatus != null && interObjStatus.LifeBar != null  ) {
			_lifeBarActivated = false;
			interObjStatus.LifeBar.SendMessage( "Hide", null, SendMessageOptions.DontRequireReceiver );
		}
	}
}
