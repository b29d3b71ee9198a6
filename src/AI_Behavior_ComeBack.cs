using System;
using System.Globalization;

/// <summary>
/// Walks back at comeBack_MoveSpeed to the comeback position of the behaviour to recover to (the
/// nearest patrol point for a patrol), or to the spawn point when there is none. Ends on arrival.
/// </summary>
public class AI_Behavior_ComeBack : AI_Behavior
{
	public AI_Behavior_ComeBack (float comeBackMoveSpeed)
	{
		ComeBack_MoveSpeed = comeBackMoveSpeed;
	}

	public override string[] GetInitArgs ()
	{
		// The goal travels with the behaviour so a replica returns to the same point.
		return new string[]{ _toPosX.ToString(CultureInfo.InvariantCulture), _toPosY.ToString(CultureInfo.InvariantCulture) };
	}

	public override void Start (AIProcessData aiData, float startTime, string[] args)
	{
		float x, y;
		if (args != null && args.Length == 2
		    && float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
		    && float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
		{
			_toPosX = x;
			_toPosY = y;
		}
		else if (aiData.Intern_RecoverToBehavior != null)
			aiData.Intern_RecoverToBehavior.GetComebackPosition(aiData, ref _toPosX, ref _toPosY);
		else
		{
			_toPosX = aiData.Intern_SpawnPosX;
			_toPosY = aiData.Intern_SpawnPosY;
		}

		float dx = _toPosX - aiData.Sync_PosX;
		float dy = _toPosY - aiData.Sync_PosY;
		float distance = (float)Math.Sqrt(dx * dx + dy * dy);
		float speed = ComeBack_MoveSpeed * aiData.Sync_SpeedFactor;
		// Without a speed the enemy is put back at once.
		_endTime = startTime + (speed > 0f ? distance / speed : 0f);
		_goTo = new AI_Action_GoTo(ref aiData, aiData.Sync_PosX, aiData.Sync_PosY, _toPosX, _toPosY, startTime, _endTime, false);
		aiData.Intern_AnimName = "Patrol";

		LogFacade.debug(LogFacade.Context.AIStateMachine, "AI_Behavior_ComeBack.Start;  startTime=" + startTime + " posX=" + aiData.Sync_PosX + " posY=" + aiData.Sync_PosY + " to=" + _toPosX + "," + _toPosY + " endTime=" + _endTime);
	}

	public override bool Update (AIProcessData aiData, float clockTime)
	{
		_goTo.Update(ref aiData, clockTime);
		if (clockTime >= _endTime)
		{
			aiData.Intern_AnimName = "Idle";
			return false;
		}
		aiData.Intern_AnimName = "Patrol";
		return true;
	}

	public override void Stop (AIProcessData aiData)
	{
	}

	// Intern Properties
	private float	ComeBack_MoveSpeed;

	private float _toPosX = 0f;
	private float _toPosY = 0f;
	private float _endTime = 0f;
	private AI_Action_GoTo _goTo;
}
