/*
 * Runs a one-shot volley attack whose counts, delays, spread and cooldowns all come from the
 * constructor. Start computes the total duration and the boundaries of three steps (start
 * cooldown, shooting, end cooldown), turns the agent toward the target's x position and takes the
 * projectile prefab from the global AI data. Each Update converts clock time to a clamped progress
 * ratio, writes it to the AI data and runs the matching step. The AI_Action_Shoot is created once
 * on entering the shooting step and then updated every frame. Update returns false when the ratio
 * reaches 1, signalling the end of the behavior.
 */
using System;
using UnityEngine;

public class AI_Behavior_Shooting : AI_Behavior
{
	public AI_Behavior_Shooting (int shooting_NbBulletsPerRound,
	                             float shooting_FireSpreadAngle,
	                             float shooting_DelayBetweenBullet,
	                             float shooting_DelayShot_Anim,
	                             int shooting_NbFireRounds,
	                             float shooting_DelayBetweenFireRound,
	                             float shooting_StartCoolDownTime,
	                             float shooting_EndCoolDownTime,
	                             float shooting_ProjectileSpeed,
	                             bool shooting_FireSpreadClockwise,
								 float shooting_FireSpreadStartAngle)
	{
		// Initialize Overall properties
		Shooting_NbBulletsPerRound = shooting_NbBulletsPerRound;
		Shooting_FireSpreadAngle = shooting_FireSpreadAngle;
		Shooting_DelayBetweenBullet = shooting_DelayBetweenBullet;
		Shooting_DelayShot_Anim = shooting_DelayShot_Anim;
		Shooting_NbFireRounds = shooting_NbFireRounds;
		Shooting_DelayBetweenFireRound = shooting_DelayBetweenFireRound;
		Shooting_StartCoolDownTime = shooting_StartCoolDownTime;
		Shooting_EndCoolDownTime = shooting_EndCoolDownTime;
		Shooting_ProjectileSpeed = shooting_ProjectileSpeed;
		Shooting_FireSpreadClockwise = shooting_FireSpreadClockwise;
		Shooting_FireSpreadStartAngle = shooting_FireSpreadStartAngle;
	}

	public override void Start (AIProcessData aiData, float startTime, string[] args)
	{
		// Initialize private vars
		// Initial Progress Ratio for Overall
		Shooting_InitialProgressRatio = 0.0f;
		
		// Internal vars for Shooting
		_behaviorDuration = Shooting_StartCoolDownTime + Shooting_NbFireRounds * Shooting_DelayBetweenFireRound + Shooting_EndCoolDownTime + Shooting_DelayBetweenBullet * (Shooting_NbBulletsPerRound - 1) * Shooting_NbFireRounds + 0.5f;
		_firstStepRatio = Shooting_StartCoolDownTime / _behaviorDuration;
		_secondStepRatio = 1f - (Shooting_EndCoolDownTime / _behaviorDuration);
		
		_currentStep = 0;
		// With the initial ratio reset to 0 this equals startTime; _behaviorDuration stays
		// unscaled and is divided by the speed factor where used.
		_behaviorStartTime = startTime - Shooting_InitialProgressRatio * (_behaviorDuration / aiData.Sync_SpeedFactor);

		float tX = aiData.Sync_TargetPosX;
		float tmpX = aiData.Sync_PosX;
		// Turns toward the target along x; an exactly equal x keeps the previous facing.
		if (Math.Abs(tX - tmpX) > 0f)
		{
			aiData.Intern_Dir = Math.Sign(tX - tmpX);
		}
		// The projectile comes from the global shooting prefab, not from a constructor value.
		aiData.Intern_FirePrefab = aiData.Global_ShootingProjectilePrefabName;
	}

	public override bool Update (AIProcessData aiData, float clockTime)
	{
		_currentRatio = GetBehaviorRatio(aiData, clockTime);
		aiData.SyncInit_ProgressRatio = _currentRatio;
		// Both cooldown steps only set the alert idle animation once on entry; no firing happens
		// outside the middle ratio range.
		if (_currentRatio < _firstStepRatio)
		{
			if (1 != _currentStep)
			{
				_currentStep = 1;
				aiData.Intern_AnimName = "IdleAlert";
			}
		}
		else if (_currentRatio < _secondStepRatio)
		{
			if (2 != _currentStep)
			{
				_currentStep = 2;
				// Clock time at which the start cooldown ends, e.g. start 10, first ratio 0.5/4.3,
				// duration 4.3, speed factor 2: 10 + 0.5/2 = 10.25.
				float actionStartTime = _behaviorStartTime + _firstStepRatio * _behaviorDuration / aiData.Sync_SpeedFactor;
				_shoot = new AI_Action_Shoot(ref aiData, actionStartTime,
				                             Shooting_NbBulletsPerRound,
				                             Shooting_FireSpreadStartAngle,
				                             Shooting_FireSpreadAngle,
				                             Shooting_NbFireRounds,
				                             Shooting_DelayBetweenBullet / aiData.Sync_SpeedFactor,
				                             Shooting_DelayBetweenFireRound / aiData.Sync_SpeedFactor,
				                             Shooting_ProjectileSpeed,
				                             Shooting_FireSpreadClockwise,
				                             Shooting_DelayShot_Anim,
				                             false);
			}
			_shoot.Update(ref aiData, clockTime);
		}
		else
		{
			if (3 != _currentStep)
			{
				_currentStep = 3;
				aiData.Intern_AnimName = "IdleAlert";
			}
		}
		
		// End of custom action
		if (1f == _currentRatio)
			return false;
		return true;
	}
	
	public override void Stop (AIProcessData aiData)
	{
	}
	
	/// <summary>
	/// Elapsed clock time over the speed-scaled duration, clamped to [0, 1]; e.g. duration 4.3,
	/// factor 2, 1.075 s elapsed gives 0.5.
	/// </summary>
	public override float GetBehaviorRatio (AIProcessData aiData, float clockTime)
	{
		float ratio;
		
		ratio = (clockTime - _behaviorStartTime) / (_behaviorDuration / aiData.Sync_SpeedFactor);
		if (ratio > 1f)
			ratio = 1f;
		else if (ratio < 0f)
			ratio = 0f;
		return ratio;
	}
	
	public float GetBehaviorStartTime ()
	{
		return _behaviorStartTime;
	}
	
	/// <summary>
	/// Unscaled duration; the clock length is this divided by the speed factor.
	/// </summary>
	public float GetBehaviorDuration ()
	{
		return _behaviorDuration;
	}

	public float GetCurrentRatio()
	{
		return _currentRatio;
	}

	private int		Shooting_NbBulletsPerRound;
	private float	Shooting_FireSpreadAngle;
	private float	Shooting_DelayBetweenBullet;
	private int		Shooting_NbFireRounds;
	private float	Shooting_DelayBetweenFireRound;
	private float	Shooting_StartCoolDownTime;
	private float	Shooting_EndCoolDownTime;
	private float	Shooting_ProjectileSpeed;
	private float	Shooting_DelayShot_Anim;
	private bool	Shooting_FireSpreadClockwise = false;
	private float	Shooting_FireSpreadStartAngle = 0.0f;
	// Initial Progress Ratio for Overall
	public float	Shooting_InitialProgressRatio = 0f;

	// Intern Properties
	// Current step: 1=StartCoolDown 2=Shoot 3=EndCoolDown
	private int		_currentStep = 0;
	private float	_firstStepRatio = 0f;
	private float	_secondStepRatio = 0f;
	private AI_Action_Shoot _shoot;
	protected float	_behaviorStartTime = 0f;
	protected float	_behaviorDuration = 0f;
	protected float	_currentRatio = 0f;
}
