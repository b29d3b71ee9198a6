/*
 * Moves an agent back and forth along a straight segment that starts at its spawn point, on a
 * repeating timed cycle: outbound walk, optional wait, return walk, optional wait. Start derives
 * the segment, the cycle length and the step boundaries (as fractions of one cycle), then
 * back-dates the cycle start so the agent resumes from its current position or from a ratio passed
 * in args. Each Update turns clock time into a cycle ratio, picks the step from it, and drives an
 * AI_Action_GoTo for the walking steps. Stop records the facing so the next Start knows which leg
 * the agent was on.
 */
using System;
using UnityEngine;
using System.Globalization;

public class AI_Behavior_Patrol : AI_Behavior
{
	/// <summary>
	/// Config is only stored here; the starting _direction comes from the forced direction, so with
	/// 0 (no forcing) the first Start treats the agent as on the return leg until Stop replaces it
	/// with the real facing.
	/// </summary>
	public AI_Behavior_Patrol (float patrolMoveSpeed, float patrolEndPathWaitTime, float patrolDistanceX, float patrolDistanceY, int patrolForceDirectionX, float patrolInitialProgressRatio)
	{
		Patrol_MoveSpeed = patrolMoveSpeed;
		Patrol_EndPathWaitTime = patrolEndPathWaitTime;
		Patrol_DistanceX = patrolDistanceX;
		Patrol_DistanceY = patrolDistanceY;
		Patrol_ForceDirectionX = patrolForceDirectionX;
		Patrol_InitialProgressRatio = patrolInitialProgressRatio;

		_direction = patrolForceDirectionX;
	}

	/// <summary>
	/// Returns the last computed cycle ratio as the single entry Start accepts in args; ToString
	/// uses the current culture and may emit a comma decimal, which Start turns back into a dot
	/// before parsing.
	/// </summary>
	public override string[] GetInitArgs ()
	{
		return new string[]{ _currentRatio.ToString() };
	}

	public override void Start (AIProcessData aiData, float startTime, string[] args)
	{
		// Initialize private vars
		_currentStep = 0;
		_firstPointX = aiData.Intern_SpawnPosX;
		_firstPointY = aiData.Intern_SpawnPosY;
		_secondPointX = _firstPointX + Patrol_DistanceX;
		_secondPointY = _firstPointY + Patrol_DistanceY;
		// Euclidean length of the patrol segment, e.g. distances (3, 4) give 5.
		_distanceLength = (float)Math.Sqrt((_secondPointX - _firstPointX) * (_secondPointX - _firstPointX) + (_secondPointY - _firstPointY) * (_secondPointY - _firstPointY));

		_currentRatio = Patrol_InitialProgressRatio;
		// SetStats must run before CalculateProgressRatio, which scales distances into the step
		// ratios SetStats computes.
		SetStats(aiData);
		CalculateProgressRatio(aiData);
		// A single non-empty arg overrides the position-derived ratio; if parsing fails new_ratio
		// stays 0, so the cycle restarts at the beginning of the outbound walk.
		if( args != null && args.Length == 1 && args[0] != string.Empty )
		{
			float new_ratio = 0f;
			float.TryParse(args[0].Replace(",", "."), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out new_ratio);
			_currentRatio = Patrol_InitialProgressRatio = new_ratio;
		}
		// Back-dates the cycle so GetBehaviorRatio returns the initial ratio at startTime, e.g.
		// ratio 0.5 with a 6 s cycle puts the start 3 s earlier.
		_behaviorStartTime = startTime - Patrol_InitialProgressRatio * _behaviorDuration;

		// Sync var initialization for Overall
		aiData.Intern_MinPointX = Math.Min(_firstPointX, _secondPointX);
		aiData.Intern_MinPointY = Math.Min(_firstPointY, _secondPointY);
		aiData.Intern_MaxPointX = Math.Max(_firstPointX, _secondPointX);
		aiData.Intern_MaxPointY = Math.Max(_firstPointY, _secondPointY);

		LogFacade.debug(LogFacade.Context.AIStateMachine, "AI_Behavior_Patrol.Start;  startTime=" + startTime + " posX=" + aiData.Sync_PosX + " posY=" + aiData.Sync_PosY + " from=" + _firstPointX + "," + _firstPointY + " to=" + _secondPointX + "," + _secondPointY + " _behaviorStartTime=" + _behaviorStartTime + " _distanceLength=" + _distanceLength + " _behaviorDuration=" + _behaviorDuration + " Patrol_InitialProgressRatio=" + Patrol_InitialProgressRatio);
	}

	public override bool Update (AIProcessData aiData, float clockTime)
	{
		_currentRatio = GetBehaviorRatio(aiData, clockTime);
		aiData.SyncInit_ProgressRatio = _currentRatio;

		// Ratio ranges: below first = outbound walk, up to second = wait at the far point, up to
		// third = return walk, beyond = wait at the spawn point. A GoTo is built only on entering
		// a walking step, timed in clock seconds from the current cycle start, so each new cycle
		// re-enters step 1 and gets a fresh GoTo.
		if (_currentRatio < _firstStepRatio)
		{
			if (1 != _currentStep)
			{
				_currentStep = 1;
				float startTime = _behaviorStartTime;
				float endTime = startTime + _firstStepRatio * _behaviorDuration;
				_goTo = new AI_Action_GoTo(ref aiData, _firstPointX, _firstPointY, _secondPointX, _secondPointY, startTime, endTime, false);
				aiData.Intern_AnimName = "Patrol";
			}
			_goTo.Update(ref aiData, clockTime);
		}
		else if (_currentRatio < _secondStepRatio && Patrol_EndPathWaitTime > 0f)
		{
			if (2 != _currentStep)
			{
				_currentStep = 2;
				aiData.Intern_AnimName = "Idle";
			}
			aiData.Sync_PosX = _secondPointX;
			aiData.Sync_PosY = _secondPointY;
		}
		else if (_currentRatio < _thirdStepRatio)
		{
			if (3 != _currentStep)
			{
				_currentStep = 3;
				float startTime = _behaviorStartTime + _secondStepRatio * _behaviorDuration;
				float endTime = startTime + (_thirdStepRatio - _secondStepRatio) * _behaviorDuration;
				_goTo = new AI_Action_GoTo(ref aiData, _secondPointX, _secondPointY, _firstPointX, _firstPointY, startTime, endTime, false);
				aiData.Intern_AnimName = "Patrol";
			}
			_goTo.Update(ref aiData, clockTime);
		}
		else
		{
			if (0f < Patrol_EndPathWaitTime)
			{
				if (4 != _currentStep)
				{
					_currentStep = 4;
					aiData.Intern_AnimName = "Idle";
				}
				aiData.Sync_PosX = _firstPointX;
				aiData.Sync_PosY = _firstPointY;
			}
		}
		// A nonzero forced direction overrides whatever facing the GoTo set, on every frame.
		if (0 != Patrol_ForceDirectionX)
		{
			aiData.Intern_Dir = Patrol_ForceDirectionX;
		}

		// The patrol never ends by itself; it keeps cycling until stopped.
		return true;
	}

	/// <summary>
	/// Once the clock passes the end of the current cycle, the start moves forward by whole cycles.
	/// E.g. start 0, duration 6, clock 13: int(13/6)+1 = 3, but 0+18 &gt; 13 so it drops to 2 and
	/// the start becomes 12, giving ratio 1/6.
	/// </summary>
	public override float GetBehaviorRatio (AIProcessData aiData, float clockTime)
	{
		if (clockTime > _behaviorStartTime + _behaviorDuration)
		{
			int completedCycles = (int)((clockTime - _behaviorStartTime) / _behaviorDuration) + 1;
			if (_behaviorStartTime + completedCycles * _behaviorDuration > clockTime)
				completedCycles--;
			_behaviorStartTime += completedCycles * _behaviorDuration;
		}

		float ratio = (clockTime - _behaviorStartTime) / _behaviorDuration;
		if (ratio > 1f)
			ratio = 1f;
		else if (ratio < 0f)
			ratio = 0f;

		return ratio;
	}

	/// <summary>
	/// Projects the current position onto the leg the agent is facing along: the distance from that
	/// leg's start point, as a fraction of the segment, is scaled into the leg's ratio range. E.g.
	/// length 4, first ratio 1/3, 2 units past the first point gives 1/6.
	/// </summary>
	protected void	CalculateProgressRatio(AIProcessData aiData)
	{
		if (1 == _direction)
		{
			float dx = aiData.Sync_PosX - _firstPointX;
			float dy = aiData.Sync_PosY - _firstPointY;
			float distanceFromStart = (float)Math.Sqrt(dx * dx + dy * dy);
			Patrol_InitialProgressRatio = (_firstStepRatio) * distanceFromStart / _distanceLength;
		}
		else
		{
			float dx = aiData.Sync_PosX - _secondPointX;
			float dy = aiData.Sync_PosY - _secondPointY;
			float distanceFromSecond = (float)Math.Sqrt(dx * dx + dy * dy);//distanceFromStart in other direction
			Patrol_InitialProgressRatio = _secondStepRatio + (_thirdStepRatio - _secondStepRatio) * distanceFromSecond / _distanceLength;
		}
	}

	/// <summary>
	/// Keeps the facing at stop time; the next Start uses it to decide which leg the current
	/// position belongs to.
	/// </summary>
	public override void Stop (AIProcessData aiData)
	{
		_direction = aiData.Intern_Dir;
	}

	/// <summary>
	/// E.g. length 4, speed 2, wait 1: each walk takes 2 s, so duration = 2*(2+1) = 6 and the
	/// ratios are 1/3, 1/2 and 5/6.
	/// </summary>
	public override void SetStats (AIProcessData aiData)
	{
		_behaviorDuration = 2f * (_distanceLength / Patrol_MoveSpeed + Patrol_EndPathWaitTime);
		_firstStepRatio = _distanceLength / Patrol_MoveSpeed / _behaviorDuration;
		_secondStepRatio = _firstStepRatio + Patrol_EndPathWaitTime / _behaviorDuration;
		_thirdStepRatio = _secondStepRatio + _distanceLength / Patrol_MoveSpeed / _behaviorDuration;

		// The ratios are computed before this division, so the speed factor only shortens the
		// cycle and leaves the step proportions unchanged.
		_behaviorDuration = _behaviorDuration / aiData.Sync_SpeedFactor;
	}

	/// <summary>
	/// Comeback target is the point on the patrol line nearest the agent's current position.
	/// </summary>
	public override void GetComebackPosition(AIProcessData aiData, ref float outPosX, ref float outPosY)
	{
		aiData.Utilities.GetClosePointOnLine(ref outPosX, ref outPosY, aiData.Sync_PosX, aiData.Sync_PosY, _firstPointX, _firstPointY, _secondPointX, _secondPointY);
	}

	// Intern Properties
	private float	Patrol_MoveSpeed;
	private float	Patrol_EndPathWaitTime;
	private float	Patrol_DistanceX;
	private float	Patrol_DistanceY = 0.0f;
	private int		Patrol_ForceDirectionX = 0;
	private float	Patrol_InitialProgressRatio = 0.0f;

	// Intern Properties
	private float _firstPointX = 0f;
	private float _firstPointY = 0f;
	private float _secondPointX = 0f;
	private float _secondPointY = 0f;
	// Current step: 1=First Move 2=After First Move 3=Second Move 4=After Second Move
	private int _currentStep = 0;
	private float _distanceLength = 0f;
	private float _behaviorStartTime = 0f;
	private float _behaviorDuration = 0f;
	private float _firstStepRatio = 0f;
	private float _secondStepRatio = 0f;
	private float _thirdStepRatio = 0f;
	/// <summary>
	/// Last ratio from Update or Start, read by GetInitArgs.
	/// </summary>
	private float _currentRatio = 0f;

	private AI_Action_GoTo _goTo;
	private int _direction;
}
