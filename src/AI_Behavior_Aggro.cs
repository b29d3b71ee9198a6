using System;
using System.Globalization;

/// <summary>
/// Charges the target at aggro_AttackSpeed, running aggro_MoveBeyondTargetDistance past it. With
/// aggro_StayOnPatrolPath the run is kept within the patrol bounds, widened along X by
/// aggro_AttackBeyondPatrolLine. On arrival a target still within the vertical detection ranges
/// starts a new run; otherwise the behaviour ends.
/// </summary>
public class AI_Behavior_Aggro : AI_Behavior
{
	public AI_Behavior_Aggro (float aggroAttackSpeed, float aggroMoveBeyondTargetDistance, bool aggroStayOnPatrolPath, float aggroAttackBeyondPatrolLine, float aggroDetectionRangeUpY, float aggroDetectionRangeDownY)
	{
		Aggro_AttackSpeed = aggroAttackSpeed;
		Aggro_MoveBeyondTargetDistance = aggroMoveBeyondTargetDistance;
		Aggro_StayOnPatrolPath = aggroStayOnPatrolPath;
		Aggro_AttackBeyondPatrolLine = aggroAttackBeyondPatrolLine;
		Aggro_DetectionRangeUpY = aggroDetectionRangeUpY;
		Aggro_DetectionRangeDownY = aggroDetectionRangeDownY;
	}

	public override string[] GetInitArgs ()
	{
		// The goal of the current run travels with the behaviour so a replica runs to the same point.
		return new string[]{ _toPosX.ToString(CultureInfo.InvariantCulture), _toPosY.ToString(CultureInfo.InvariantCulture) };
	}

	public override void Start (AIProcessData aiData, float startTime, string[] args)
	{
		float x, y;
		if (args != null && args.Length == 2
		    && float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
		    && float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
		{
			StartRun(aiData, startTime, x, y);
			return;
		}
		// Without a fresh scan the last known target (Sync_TargetPos) is charged.
		FindTarget(aiData, startTime);
		StartRunToTarget(aiData, startTime);
	}

	public override bool Update (AIProcessData aiData, float clockTime)
	{
		_goTo.Update(ref aiData, clockTime);
		if (clockTime < _endTime)
		{
			aiData.Intern_AnimName = "PatrolOffensive";
			return true;
		}

		// Arrived: face the target, then charge again if it is still seen and in range.
		aiData.Intern_AnimName = "IdleAlert";
		bool found = FindTarget(aiData, clockTime);
		float dx = aiData.Sync_TargetPosX - aiData.Sync_PosX;
		if (Math.Abs(dx) > 0f)
			aiData.Intern_Dir = Math.Sign(dx);
		if (!found || !IsInRange(aiData))
			return false;
		StartRunToTarget(aiData, clockTime);
		return true;
	}

	public override void Stop (AIProcessData aiData)
	{
	}

	/// <summary>
	/// A comeback is needed when the enemy is away from the comeback position of the behaviour to
	/// return to, or from its spawn point when there is none.
	/// </summary>
	public override bool MustDoComeback (AIProcessData aiData, AI_Behavior behavior)
	{
		float toPosX = aiData.Intern_SpawnPosX;
		float toPosY = aiData.Intern_SpawnPosY;
		if (behavior != null)
			behavior.GetComebackPosition(aiData, ref toPosX, ref toPosY);
		float dx = toPosX - aiData.Sync_PosX;
		float dy = toPosY - aiData.Sync_PosY;
		return dx * dx + dy * dy > 0.0001f;
	}

	private bool FindTarget (AIProcessData aiData, float clockTime)
	{
		vector3 target = aiData.services.findTarget(clockTime);
		if (target == null)
			return false;
		aiData.Sync_TargetPosX = target.x;
		aiData.Sync_TargetPosY = target.y;
		return true;
	}

	/// <summary>
	/// A detection range of 0 or less does not limit that side.
	/// </summary>
	private bool IsInRange (AIProcessData aiData)
	{
		float dy = aiData.Sync_TargetPosY - aiData.Sync_PosY;
		if (Aggro_DetectionRangeUpY > 0f && dy > Aggro_DetectionRangeUpY)
			return false;
		if (Aggro_DetectionRangeDownY > 0f && -dy > Aggro_DetectionRangeDownY)
			return false;
		return true;
	}

	private void StartRunToTarget (AIProcessData aiData, float startTime)
	{
		float dx = aiData.Sync_TargetPosX - aiData.Sync_PosX;
		int dir = Math.Abs(dx) > 0f ? Math.Sign(dx) : aiData.Intern_Dir;
		float toPosX = aiData.Sync_TargetPosX + dir * Aggro_MoveBeyondTargetDistance;
		float toPosY = aiData.Sync_TargetPosY;
		if (Aggro_StayOnPatrolPath)
		{
			// Patrol bounds as set by the patrol behaviour, widened along X only.
			toPosX = Math.Max(aiData.Intern_MinPointX - Aggro_AttackBeyondPatrolLine, Math.Min(aiData.Intern_MaxPointX + Aggro_AttackBeyondPatrolLine, toPosX));
			toPosY = Math.Max(aiData.Intern_MinPointY, Math.Min(aiData.Intern_MaxPointY, toPosY));
		}
		StartRun(aiData, startTime, toPosX, toPosY);
	}

	private void StartRun (AIProcessData aiData, float startTime, float toPosX, float toPosY)
	{
		_toPosX = toPosX;
		_toPosY = toPosY;
		float dx = _toPosX - aiData.Sync_PosX;
		float dy = _toPosY - aiData.Sync_PosY;
		float speed = Aggro_AttackSpeed * aiData.Sync_SpeedFactor;
		_endTime = startTime + (speed > 0f ? (float)Math.Sqrt(dx * dx + dy * dy) / speed : 0f);
		_goTo = new AI_Action_GoTo(ref aiData, aiData.Sync_PosX, aiData.Sync_PosY, _toPosX, _toPosY, startTime, _endTime, false);
		aiData.Intern_AnimName = "PatrolOffensive";

		LogFacade.debug(LogFacade.Context.AIStateMachine, "AI_Behavior_Aggro.StartRun;  startTime=" + startTime + " posX=" + aiData.Sync_PosX + " posY=" + aiData.Sync_PosY + " to=" + _toPosX + "," + _toPosY + " endTime=" + _endTime);
	}

	// Intern Properties
	private float	Aggro_AttackSpeed;
	private float	Aggro_MoveBeyondTargetDistance;
	private bool	Aggro_StayOnPatrolPath;
	private float	Aggro_AttackBeyondPatrolLine;
	private float	Aggro_DetectionRangeUpY;
	private float	Aggro_DetectionRangeDownY;

	private float _toPosX = 0f;
	private float _toPosY = 0f;
	private float _endTime = 0f;
	private AI_Action_GoTo _goTo;
}
