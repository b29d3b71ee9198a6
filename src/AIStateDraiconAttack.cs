/*
 * Runs a Draicon's attack cycle. Start builds six timed events (Aggro, Attack, Fire, Resolution,
 * Flee, Reload), gives them to an AI_State_DraiconAttack with MovementSpeed and registers for
 * callbacks into the same-named methods. It also requests two asset bundles, the attack effect and
 * the fire dart. Their callbacks register the effect with the particle controller and keep the
 * dart prefab for launches. Execute eases the transform toward the state's position each frame.
 * Fire drops the DraiconEnemyController immunity, which that controller's Update turns back on
 * while the wait state is active.
 */
using UnityEngine;

[AddComponentMenu("Characters/Controllers/States/AIStateDraiconAttack")]
public class AIStateDraiconAttack : AIState
{
	public enum ProjectilePatternType
	{
		Projectile8,
		Projectile12,
		Projectile16
	};
	
	[MQConstant()]
	public float AttackRecoveryDuration;
	[MQConstant()]
	public float AttackRange;
	[MQConstant()]
	public float ReloadDuration;
	[MQConstant()]
	public float MovementSpeed;
	[MQConstant()]
	public float AttackAnimDuration;
	[MQConstant()]
	public float DelayBeforeFiring;
	[MQConstant()]
	public float ProjectileSpeed;
	[MQConstant()]
	public ProjectilePatternType ProjectileAmount;
	
	public AnimationClip PatrolAnim;
	public AnimationClip AttackAnim;
	public AnimationClip StunAnim;
	
	public string PrefabAttackFX = string.Empty;
	public string PrefabFireDartFX = string.Empty;
	public string DetectSound;
	public string AttackSound;
	private DraiconEnemyController _draiconEnemyController;
	private GameObject _prefabFireDart;
	private vector3 _dampingVelocity = new vector3(0, 0, 0);

	public AI_State_DraiconAttack State
	{
		get
		{
			return (AI_State_DraiconAttack)_state;
		}
	}

	public override void Start()
	{
		base.Start();		
		
		_draiconEnemyController = GetComponent<DraiconEnemyController>();
		
		_animationController.AddAnim(PatrolAnim, "PatrolAlert", WrapMode.Loop);
		// Attack plays once, while stun and patrol loop until another cross-fade replaces them.
		_animationController.AddAnim(AttackAnim, "Attack", WrapMode.Once);
		_animationController.AddAnim(StunAnim, "Stun", WrapMode.Loop);
		
		// The Attack and Fire times add up to AttackAnimDuration: with 1.2 and a delay of 0.4,
		// Attack gets 0.4 and Fire gets 0.8.
		AIDataEvent[] data =
		{
			new AIDataEvent(0, "Aggro"),
				new AIDataEvent(DelayBeforeFiring, "Attack"),
				new AIDataEvent(AttackAnimDuration - DelayBeforeFiring, "Fire"),
				new AIDataEvent(AttackRecoveryDuration, "Resolution"),
				new AIDataEvent(0, "Flee"),
				new AIDataEvent(ReloadDuration, "Reload")
		};
		_state = new AI_State_DraiconAttack(data, MovementSpeed);
		
		State.Observers.Add(this);
		
		// A download is requested only when its name is set; with no dart name, _prefabFireDart
		// stays null.
		if(!string.IsNullOrEmpty(PrefabAttackFX))
		{	
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(
			OnPrefabDownloadComplete, null, PrefabAttackFX);
		}
		
		if(!string.IsNullOrEmpty(PrefabFireDartFX))
		{	
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(
			OnProjectileDownloaded, null, PrefabFireDartFX);
		}		
	}
	
	/// <summary>
	/// Looks the downloaded name up in the level's prefab library and does nothing if the name is
	/// unknown. The bundle's main asset is added as an effect only when it is present.
	/// </summary>
	public void OnPrefabDownloadComplete(string prefabName, object data)
	{
		PrefabInfo prefabInfo =  GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(prefabName);
		
		if(prefabInfo!=null)
		{
			AssetBundleDownload bundle =  GameFlow.SceneData.AssetBundleObjects[prefabInfo.Name];
			GameObject projectilePrefab = (GameObject)bundle.GetMainAsset();
			
			if(projectilePrefab != null)
			{
				_particlesController.AddFx(projectilePrefab);
			}
		}
	}
	
	/// <summary>
	/// Stores the bundle's main asset for OnProjectileLaunched; until this runs, launches get
	/// whatever _prefabFireDart holds, which is null by default.
	/// </summary>
	public void OnProjectileDownloaded(string prefabName, object data)
	{
		PrefabInfo prefabInfo =  GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(prefabName);
		
		if(prefabInfo!=null)
		{
			AssetBundleDownload bundle =  GameFlow.SceneData.AssetBundleObjects[prefabInfo.Name];
			_prefabFireDart = (GameObject)bundle.GetMainAsset();
		}
	}

	public override void Execute()
	{
		vector3 currentPosition = State.GetCurrentPosition();
		
		// Same per-axis spring easing as the aggro state; a null position leaves the transform and
		// facing as they are.
		if( currentPosition != null) 
		{
			vector3 oldPosition = new vector3(gameObject.transform.position.x, gameObject.transform.position.y, gameObject.transform.position.z);
			vector3 targetPosition = new vector3(State.GetCurrentPosition());
			vector3 newPosition = new vector3(0, 0, 0);
			
			float smoothTime = 200.0f;
			
			MathUtils.CriticallyDampedSpring1D(smoothTime, oldPosition.x, targetPosition.x, ref _dampingVelocity.x, ref newPosition.x, Time.deltaTime);
			MathUtils.CriticallyDampedSpring1D(smoothTime, oldPosition.y, targetPosition.y, ref _dampingVelocity.y, ref newPosition.y, Time.deltaTime);
			MathUtils.CriticallyDampedSpring1D(smoothTime, oldPosition.z, targetPosition.z, ref _dampingVelocity.z, ref newPosition.z, Time.deltaTime);
			
			gameObject.transform.position = new Vector3(newPosition.x, newPosition.y, newPosition.z);
			
			_enemyController.ForceDirectionX = State.GetDirection();
		}
	}

	/**
	 *	OVERRIDE FUNCTIONS
	 **/	

	//args are start vector and end vector to move to

	public override void SetOtherParams(System.Collections.Generic.List<string> args)
	{
		// At least six values are needed: the first three form the start point and the next three
		// the end point. Any further values are ignored.
		if(args.Count >= 6)
		{
			vector3 start_vec = new vector3(BundledXML.ParseFloat(args[0]), BundledXML.ParseFloat(args[1]), BundledXML.ParseFloat(args[2]));
			vector3 end_vec = new vector3(BundledXML.ParseFloat(args[3]), BundledXML.ParseFloat(args[4]), BundledXML.ParseFloat(args[5]));
			State.Init(start_vec, end_vec);
		}
	}	

	/**
	 *	AI FUNCTIONS									>>Called in AI_Data_Event's data
	 **/	

	public void Aggro()
	{
		_soundController.PlaySound(DetectSound, transform, -1, true);
	}

	public void Attack()
	{
		_animationController.CrossFade("Attack", 0.1f);
	}
	
	public void Fire()
	{
		// Immunity ends as the shot fires; DraiconEnemyController.Update turns it back on whenever
		// the wait state is active.
		_draiconEnemyController.SetIsImmune(false);
		_soundController.PlaySound(AttackSound, transform, -1, true);
	}
	
	public void Resolution()
	{
		_animationController.CrossFade("Stun", 0.1f);
	}
	
	public void Flee()
	{
		_animationController.CrossFade("PatrolAlert", 0.1f );
	}

	public void OnProjectileLaunched(AILaunchItem_SyncEvent syncEvent)
	{
		// Launches at this object's depth, using the downloaded dart prefab and this enemy's
		// controller.
		ProjectileController.LaunchHelper(syncEvent, transform.position.z, _prefabFireDart, _enemyController);
	}
}
