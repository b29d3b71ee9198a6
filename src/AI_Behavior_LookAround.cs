using System;
using System.Globalization;

/// <summary>
/// Stands alert and turns round every lookAround_LookTime seconds, scanning for a target on the
/// way. The cycle (one look each way) repeats, so Update never ends the behaviour; the script that
/// started it decides how long it lasts.
/// </summary>
public class AI_Behavior_LookAround : AI_Behavior
{
	public AI_Behavior_LookAround (float lookAroundLookTime, float lookAroundInitialProgressRatio, bool lookAroundSnapOnGround)
	{
		LookAround_LookTime = lookAroundLookTime;
		LookAround_InitialProgressRatio = lookAroundInitialProgressRatio;
		LookAround_SnapOnGround = lookAroundSnapOnGround;
	}

	public override string[] GetInitArgs ()
	{
		return new string[]{ _currentRatio.ToString(CultureInfo.InvariantCulture) };
	}

	public override void Start (AIProcessData aiData, float startTime, string[] args)
	{
		// The first look keeps the facing the enemy had when it became aware.
		_startDirection = aiData.Intern_Dir != 0 ? aiData.Intern_Dir : 1;
		_currentRatio = LookAround_InitialProgressRatio;
		// A saved ratio from GetInitArgs overrides the initial one.
		if (args != null && args.Length == 1 && args[0] != string.Empty)
			float.TryParse(args[0].Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out _currentRatio);
		SetStats(aiData);
		_behaviorStartTime = startTime - _currentRatio * _behaviorDuration;

		aiData.Intern_AnimName = "IdleAlert";
		aiData.Intern_ScanTarget = true;
		aiData.Intern_FrontTargetFound = false;
		aiData.Intern_BackTargetFound = false;

		// Snap on ground: moves straight down to the spawn height over 0.5 seconds, keeping X.
		_goTo = null;
		if (LookAround_SnapOnGround)
			_goTo = new AI_Action_GoTo(ref aiData, aiData.Sync_PosX, aiData.Sync_PosY, aiData.Sync_PosX, aiData.Intern_SpawnPosY, startTime, startTime + 0.5f, false);

		LogFacade.debug(LogFacade.Context.AIStateMachine, "AI_Behavior_LookAround.Start;  startTime=" + startTime + " dir=" + _startDirection + " ratio=" + _currentRatio + " duration=" + _behaviorDuration);
	}

	public override bool Update (AIProcessData aiData, float clockTime)
	{
		_currentRatio = GetBehaviorRatio(aiData, clockTime);
		aiData.SyncInit_ProgressRatio = _currentRatio;

		if (_goTo != null)
			_goTo.Update(ref aiData, clockTime);

		// First half of the cycle looks the start way, second half the other way.
		aiData.Intern_Dir = _currentRatio < 0.5f ? _startDirection : -_startDirection;
		aiData.Intern_AnimName = "IdleAlert";

		if (aiData.Intern_ScanTarget)
		{
			// A null result (no scan service, or nobody seen) leaves the last findings as they are.
			vector3 target = aiData.services.findTarget(clockTime);
			if (target != null)
			{
				aiData.Sync_TargetPosX = target.x;
				aiData.Sync_TargetPosY = target.y;
				if (Math.Sign(target.x - aiData.Sync_PosX) == -aiData.Intern_Dir)
				{
					aiData.Intern_BackTargetFound = true;
					aiData.Intern_BackTargetPosX = target.x;
					aiData.Intern_BackTargetPosY = target.y;
				}
				else
				{
					aiData.Intern_FrontTargetFound = true;
					aiData.Intern_FrontTargetPosX = target.x;
					aiData.Intern_FrontTargetPosY = target.y;
				}
			}
		}
		return true;
	}

	public override float GetBehaviorRatio (AIProcessData aiData, float clockTime)
	{
		if (_behaviorDuration <= 0f)
			return 0f;
		// Wraps the start time forward by whole cycles so the ratio keeps looping within [0,1).
		if (clockTime > _behaviorStartTime + _behaviorDuration)
			_behaviorStartTime += (float)Math.Floor((clockTime - _behaviorStartTime) / _behaviorDuration) * _behaviorDuration;

		float ratio = (clockTime - _behaviorStartTime) / _behaviorDuration;
		if (ratio > 1f)
			ratio = 1f;
		else if (ratio < 0f)
			ratio = 0f;
		return ratio;
	}

	public override void Stop (AIProcessData aiData)
	{
		aiData.Intern_ScanTarget = false;
	}

	public override void SetStats (AIProcessData aiData)
	{
		// One look each way; a speed factor of 2 halves it.
		_behaviorDuration = 2f * LookAround_LookTime / aiData.Sync_SpeedFactor;
	}

	// Intern Properties
	private float	LookAround_LookTime;
	private float	LookAround_InitialProgressRatio;
	private bool	LookAround_SnapOnGround;

	private int _startDirection = 1;
	private float _behaviorStartTime = 0f;
	private float _behaviorDuration = 0f;
	private float _currentRatio = 0f;
	private AI_Action_GoTo _goTo;
}
