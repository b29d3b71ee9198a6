/*
 * Plays a one-shot ranged attack in three timed steps: a start cooldown, a shooting phase run by
 * AI_Action_Shoot, and an end cooldown. Start computes the total duration and the two step
 * boundaries as fractions of it, turns the agent toward the target's x position and sets the
 * projectile prefab and lob gravity on the shared AI data. Update maps clock time to a clamped
 * ratio, picks the step, and returns false once the ratio reaches 1 so the caller can leave the
 * behavior. The speed factor is applied whenever durations are turned into clock seconds.
 */
using System;
using UnityEngine;

public class AI_Behavior_Projectile : AI_Behavior
{
	public AI_Behavior_Projectile (string projPrefabName, float speed, float angle, int cntPerRound, float delay, float delayBetween, float gravity_)
	{
		projectilePrefabName = projPrefabName;
		projectileSpeed = speed;
		projectileAngle = angle;
		projectileCntPerRound = cntPerRound;
		delayPerShot = delay;
		delayBetweenFireRounds = delayBetween;
		gravity = gravity_;
	}

	public override void Start (AIProcessData aiData, float startTime, string[] args)
	{
		Shooting_InitialProgressRatio = 0.0f;

		// With the defaults (cooldowns 1, 3 rounds, 1 s between rounds, 1 shot per round): 1 + 3 +
		// 1 + 0 + 0.5 = 5.5 s, so the first ratio is about 0.18 and the second about 0.82.
		_behaviorDuration = Shooting_StartCoolDownTime + Shooting_NbFireRounds * delayBetweenFireRounds + Shooting_EndCoolDownTime + delayPerShot * (projectileCntPerRound - 1) * Shooting_NbFireRounds + 0.5f;
		_firstStepRatio = Shooting_StartCoolDownTime / _behaviorDuration;
		_secondStepRatio = 1f - (Shooting_EndCoolDownTime / _behaviorDuration);

		_currentStep = 0;
		// The duration is stored unscaled and divided by the speed factor wherever it becomes
		// clock time; since the initial ratio was just reset to 0, this start equals startTime.
		_behaviorStartTime = startTime - Shooting_InitialProgressRatio * (_behaviorDuration / aiData.Sync_SpeedFactor);

		float tX = aiData.Sync_TargetPosX;
		float tmpX = aiData.Sync_PosX;
		// Faces toward the target along x; when both x positions are equal the previous facing is
		// kept.
		if (Math.Abs(tX - tmpX) > 0f)
		{			
			aiData.Intern_Dir = Math.Sign(tX - tmpX);
		}
		aiData.Intern_FirePrefab = projectilePrefabName;
		aiData.Intern_FireLobGravity = gravity;
	}

	public override bool Update (AIProcessData aiData, float clockTime)
	{
		_currentRatio = GetBehaviorRatio(aiData, clockTime);
		aiData.SyncInit_ProgressRatio = _currentRatio;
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
				// The shooting action starts where the start cooldown ends, in clock seconds; its
				// delays are divided by the same speed factor so the whole sequence scales
				// together.
				float actionStartTime = _behaviorStartTime + _firstStepRatio * _behaviorDuration / aiData.Sync_SpeedFactor;
				_shoot = new AI_Action_Shoot(ref aiData, actionStartTime,
				                             projectileCntPerRound,
				                             projectileAngle,
				                             Shooting_FireSpreadAngle,
				                             Shooting_NbFireRounds,
				                             delayPerShot / aiData.Sync_SpeedFactor,
				                             delayBetweenFireRounds / aiData.Sync_SpeedFactor,
				                             projectileSpeed,
				                             Shooting_FireSpreadClockwise,
				                             Shooting_DelayShot_Anim,
				                             true);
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
    /// Returns the unscaled duration; divide by the speed factor for clock seconds.
    /// </summary>
    public float GetBehaviorDuration ()
    {
        return _behaviorDuration;
    }

	public float GetCurrentRatio()
	{
		return _currentRatio;
	}

	// KEPT for compatibility
	protected string	projectilePrefabName = string.Empty;
	protected float		projectileSpeed = 5f;
	protected float		projectileAngle = 45f;
	protected int		projectileCntPerRound = 1;
	protected float		delayPerShot = 1f;
	protected float		delayBetweenFireRounds = 1f;
	protected float		gravity = 1f;

	/// <summary>
	/// Start always resets this to 0, so a value set before Start has no effect on timing.
	/// </summary>
	public float		Shooting_InitialProgressRatio = 0f;
	/// <summary>
	/// These settings have no constructor parameters, so every instance uses these defaults.
	/// </summary>
	private bool		Shooting_FireSpreadClockwise = false;
	private float		Shooting_FireSpreadAngle = 5f;
	private int			Shooting_NbFireRounds = 3;
	private float		Shooting_StartCoolDownTime = 1f;
	private float		Shooting_EndCoolDownTime = 1f;
	private float		Shooting_DelayShot_Anim = 0.5f;

	// Intern Properties
	private int			_currentStep = 0; // Current step: 1=StartCoolDown 2=Shoot 3=EndCoolDown
	private float		_firstStepRatio = 0f;
	private float		_secondStepRatio = 0f;
	private AI_Action_Shoot _shoot;
	protected float		_behaviorStartTime = 0f;
	protected float		_behaviorDuration = 0f;
	protected float		_currentRatio = 0f;
}
