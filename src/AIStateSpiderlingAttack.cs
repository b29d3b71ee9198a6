/*
 * Runs a spiderling's ranged attack. A single timed Shoot event fades the dirt particles,
 * cross-fades to the shoot clip and plays the detect sound. The projectile prefab is requested
 * from an asset bundle in Start and stored when the download callback fires. Each launch sync
 * event spawns a projectile through LaunchHelper and turns it to match its velocity. Level data
 * can force the facing direction.
 */
using UnityEngine;

class AIStateSpiderlingAttack : AIState
{
	public AnimationClip AnimationShoot;
	public string DetectSound, DigDirtFX, DiveDirtFX;

	[MQConstant] public float ShotInterval             = 0.25f;
	[MQConstant] public float ShootTime                = 2.0f;
	[MQConstant] public float ShootDelay               = 1.0f;
	[MQConstant] public string Projectile              = "COL_PRJ_Spiderling01";
	[MQConstant] public float ProjectileSpeed          = 10.0f;
	[MQConstant] public float FirstProjectileAngleOffset = 35.0f;
	[MQConstant] public int NumberOfProjectiles        = 1;
	[MQConstant] public float AngleBetweenProjectiles  = -9.0f;

	protected GameObject _projectilePrefab;

	public AI_State State { get { return (AI_State)_state; } }

	public override void Start()
	{
		base.Start();

		// A single event, named to match the Shoot callback, that lasts ShootTime.
		_state = new AI_State(new AIDataEvent[]
		{
			new AIDataEvent(ShootTime, "Shoot"),
		}, false);
		State.Observers += this;

		_animationController.AddAnim(AnimationShoot, "Shoot", WrapMode.ClampForever);

		// textures and mesh
		if (!string.IsNullOrEmpty(Projectile))
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnProjectileDownloaded, null, Projectile, false);
		
		// The dirt particles play from spawn until Shoot fades them.
		_particlesController.PlayParticles(DigDirtFX, transform, -1, transform.position);
	}

	// given by the level data
	public override void SetOtherParams(System.Collections.Generic.List<string> args)
	{
		int newDirection;
		// A missing or non-integer first argument leaves the facing unchanged. For example, "-1"
		// sets it to -1.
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
		// Until this callback runs, _projectilePrefab is null, and that is the value launches
		// arriving earlier pass to LaunchHelper.
		_projectilePrefab = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name);
	}

	// synchronization callbacks
	public void OnProjectileLaunched(AILaunchItem_SyncEvent syncEvent)
	{
		GameObject projectile = ProjectileController.LaunchHelper(syncEvent, transform.position.z, _projectilePrefab, _enemyController);
		float angle = 0.0f;
		float roll = 0.0f;
		// Atan2 gives the velocity direction in degrees. For example, speed (1, 1) gives 45, so
		// the pitch is -45 with roll 90. For (-1, 1) it gives 135, and 135 - 180 = -45 with roll
		// -90. A SpeedX of zero takes the else branch.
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
		// The roll value goes into the y component of the local Euler angles.
		projectile.transform.localEulerAngles = new Vector3(angle, roll, 0);
	}
}
