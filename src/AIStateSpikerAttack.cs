/*
 * Runs a spiker's ranged attack. The Shoot event fires after ShootTime, fades the dirt particles,
 * cross-fades to the shoot clip and plays the detect sound. The projectile prefab is loaded from
 * an asset bundle when Start runs and stored by the download callback. Launch sync events spawn
 * projectiles and aim them along their speed. Level data can force the facing direction.
 */
using UnityEngine;

class AIStateSpikerAttack : AIState
{
	public AnimationClip AnimationShoot;
	public string DetectSound, DigDirtFX, DiveDirtFX;

	[MQConstant] public float ShootTime;
	[MQConstant] public string Projectile              = "COL_PRJ_SpikeRock01";
	[MQConstant] public float ProjectileSpeed          = 2.0f;
	[MQConstant] public int NumberOfProjectiles        = 3;
	[MQConstant] public float ProjectileTime;
	[MQConstant] public float FirstProjectileAngleOffset;
	[MQConstant] public float AngleBetweenProjectiles  = 15.0f;

	protected GameObject _projectilePrefab;

	public AI_State State { get { return (AI_State)_state; } }

	public override void Start()
	{
		base.Start();

		// ShootTime has no default here, so it must be set as a constant. Otherwise the event's
		// duration is zero.
		_state = new AI_State(new AIDataEvent[]
		{
			new AIDataEvent(ShootTime, "Shoot"),
		}, false);
		State.Observers += this;

		_animationController.AddAnim(AnimationShoot, "Shoot", WrapMode.ClampForever);

		// textures and mesh
		if (!string.IsNullOrEmpty(Projectile))
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnProjectileDownloaded, null, Projectile, false);
		
		// The dirt particles play until Shoot fades them.
		_particlesController.PlayParticles(DigDirtFX, transform, -1, transform.position);
	}

	// given by the level data
	public override void SetOtherParams(System.Collections.Generic.List<string> args)
	{
		int newDirection;
		// Only an integer first argument changes the facing. For example, "1" sets it to 1.
		if (args.Count >= 1 && int.TryParse(args[0], out newDirection))
			_enemyController.ForceDirectionX = newDirection;
	}

	// data-based callbacks
	public void Shoot()
	{
		_particlesController.FadeParticles(DigDirtFX);
		_particlesController.FadeParticles(DiveDirtFX);
		_animationController.CrossFade("Shoot", 0.1f);
		_soundController.PlaySound(DetectSound, transform, -1, true, 1.0f);
	}

	// asset bundles
	private void OnProjectileDownloaded(string name, object data)
	{
		// Until this callback runs, launches pass a null prefab to LaunchHelper.
		_projectilePrefab = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name);
	}

	// synchronization callbacks
	public void OnProjectileLaunched(AILaunchItem_SyncEvent syncEvent)
	{
		GameObject projectile = ProjectileController.LaunchHelper(syncEvent, transform.position.z, _projectilePrefab, _enemyController);
		float angle = 0.0f;
		float roll = 0.0f;
		// For example, speed (2, 0) gives 0 degrees, so pitch 0 with roll 90. Speed (-2, 0) gives
		// 180, and 180 - 180 = 0 with roll -90. A vertical shot with SpeedX 0 takes the else
		// branch.
		if (syncEvent.SpeedX > 0)
		{
			float projAngle = (float)System.Math.Atan2(syncEvent.SpeedY, syncEvent.SpeedX);
			projAngle *= (180.0f / Mathf.PI);
			angle = -projAngle;
			roll = 90.0f;
		}
		else
		{
			float projAngle = (float)System.Math.Atan2(syncEvent.SpeedY, syncEvent.SpeedX);
			projAngle *= (180.0f / Mathf.PI);
			angle = projAngle - 180.0f;
			roll = -90.0f;
		}
		// The pitch goes into x and the roll value into y.
		projectile.transform.localEulerAngles = new Vector3(angle, roll, 0);
	}
}
