/*
 * Runs a one-shot spike attack as a time-driven state machine: travel from the current position to
 * a target, attack and fire projectiles, then travel back. Start builds two
 * TrapezoidalVelocityProfile moves and precomputes every phase time relative to the start. Update
 * advances at most one state per call and writes the resulting position to the AI data each frame.
 * Collisions are switched off during travel and back on during the attack. The _hasStarted flag
 * makes repeated Start calls no-ops until the run reaches DONE or Stop is called.
 */
using System.Globalization;
using UnityEngine;

public class AI_Behavior_Spike : AI_Behavior
{
	private float _startTime;
	/// <summary>
	/// Both anticipation times are subtracted from the phase boundaries, so the attack starts
	/// before the forward move ends and the return move starts before the back-in wait is over.
	/// </summary>
	private float attackAnticipationTime = 0.7f;
	private float backAnticipationTime = 0.416f;

	private float travelSpeedForward;
	private float travelSpeedBackward;
	private float frontInDuration;
	private float attackShootTime;
	private float attackDuration;
	private float backInDuration;
	private float detectionRadius;
	private float projectileSpeed;
	private int targettedProjectileCount;
	private int randomProjectileCount;
	private float spreadAngle;

	private float _startTravelFrontTime;
	private TrapezoidalVelocityProfile _travelFront;
	private float _attackStartTime;
	private float _attackShootTime;
	private float _attackDoneTime;
	private float _startTravelBackTime;
	private TrapezoidalVelocityProfile _travelBack;
	private float _travelBackDoneTime;

	private vector3 initPos;
	private vector3 targetPos;
	private vector3 returnPos;
	private vector3 currentPos;

	/// <summary>
	/// Set by Start and cleared in DONE or by Stop; while set, further Start calls keep the current
	/// run.
	/// </summary>
	private bool _hasStarted;

	public AI_Behavior_Spike(float speedForward, float speedBackward, float inDurationForward, float attackDuration, float attackShootTime, float inDurationBackward,  float spreadAngle, float detectionRadius, int targettedProjectileCount, int randomProjectileCount, float projectileSpeed)
	{
		travelSpeedForward = speedForward;
		travelSpeedBackward = speedBackward;
		frontInDuration = inDurationForward;
		this.attackShootTime = attackShootTime;
		this.attackDuration = attackDuration;
		backInDuration = inDurationBackward;
		this.spreadAngle = spreadAngle;
		this.detectionRadius = detectionRadius;
		this.targettedProjectileCount = targettedProjectileCount;
		this.randomProjectileCount = randomProjectileCount;
		this.projectileSpeed = projectileSpeed;
	}

	private enum State
	{
		NONE,
		FRONTIN,
		FRONTTRAVEL,
		FRONTATTACK0,
		FRONTATTACK1,
		FRONTATTACK2,
		BACKIN0,
		BACKIN1,
		TRAVELBACK,
		DONE,
	};

	private State st;

	public override void Start(AIProcessData aiData, float startTime, string[] args)
	{
		if (!_hasStarted)
		{
			_hasStarted = true;

			_startTime = startTime;
			st = State.NONE;
	
			initPos = new vector3(aiData.Sync_PosX, aiData.Sync_PosY, aiData.Sync_PosZ);
			currentPos = new vector3(aiData.Sync_PosX, aiData.Sync_PosY, aiData.Sync_PosZ);
			// Exactly five args give target x and y, the return z and both travel speeds; a
			// malformed entry makes float.Parse throw. Any other count keeps all three points at
			// the start position, so the spike attacks in place.
			if (args != null && args.Length == 5) {
				targetPos = new vector3(float.Parse(args[0],CultureInfo.InvariantCulture), float.Parse(args[1],CultureInfo.InvariantCulture), 0);
				returnPos = new vector3(initPos.x, initPos.y , float.Parse(args[2],CultureInfo.InvariantCulture));
				travelSpeedForward  = float.Parse(args[3],CultureInfo.InvariantCulture);
				travelSpeedBackward = float.Parse(args[4],CultureInfo.InvariantCulture);
			}
			else
			{
				targetPos = initPos;
				returnPos = initPos;
			}

			//**************************************
			//**************************************
			_startTravelFrontTime = frontInDuration;
			_travelFront = new TrapezoidalVelocityProfile(initPos,
			                                              targetPos,
			                                              travelSpeedForward,
			                                              ((travelSpeedForward) * 4));
			
			_attackStartTime = _startTravelFrontTime + _travelFront.duration() - attackAnticipationTime;
			_attackShootTime = _attackStartTime + attackShootTime;
			_attackDoneTime = _attackStartTime + attackDuration;

			//**************************************
			_startTravelBackTime = _attackDoneTime + backInDuration - backAnticipationTime;
			_travelBack = new TrapezoidalVelocityProfile(targetPos,
			                                             returnPos,
			                                             travelSpeedBackward,
			                                             travelSpeedBackward * 4);
			_travelBackDoneTime = _startTravelBackTime + _travelBack.duration();
	



			
			// Collisions stay off until the forward move has finished, and are switched off again
			// when the return travel begins.
			aiData.services.setcollisions(false);
			
			//**************************************
			LogFacade.debug("Spike.Start" + 
			                " time=" + startTime +
			                " duration=" + _travelBackDoneTime +
			                " init x=" + initPos.x +
			                " y=" + initPos.y +
			                " z=" + initPos.z +
			                " target x=" + targetPos.x +
			                " y=" + targetPos.y +
			                " z=" + targetPos.z +
			                " return x=" + returnPos.x +
			                " y=" + returnPos.y +
			                " z=" + returnPos.z);
		}
	}
	
	public override bool Update (AIProcessData aiData, float clockTime)
	{
		// All phase times are relative to the start stored by Start.
		float _time = clockTime - _startTime;

		aiData.Intern_Dir = 0; //always look forward without changing direction

		switch (st)
		{
		// Each call moves at most one state, so even after a long clock jump the phases are passed
		// one per frame.
		case State.NONE:
			st = State.FRONTIN;
			break;
		case State.FRONTIN:
			aiData.Intern_AnimName = "TravelFrontIN";
			if ( _time > _startTravelFrontTime )
			{
				st=State.FRONTTRAVEL;
			}
			break;
		case State.FRONTTRAVEL:
			aiData.Intern_AnimName = "TravelFrontLoop";
			// The profile is sampled with time since the forward move began; currentPos keeps its
			// last value in states that do not sample.
			currentPos = _travelFront.update(_time - _startTravelFrontTime);

			if (_time > _attackStartTime)
			{
				st=State.FRONTATTACK0;
			}
			break;
		case State.FRONTATTACK0:
			aiData.Intern_AnimName = "SpikeAttack";
			currentPos = _travelFront.update(_time - _startTravelFrontTime);

			// Leaves this state when the forward profile reports done rather than at a set time.
			if (_travelFront.done(_time - _startTravelFrontTime))
			{
				aiData.services.setcollisions(true);
				st=State.FRONTATTACK1;
			}
			break;
		case State.FRONTATTACK1:
			aiData.Intern_AnimName = "SpikeAttack";
			if (_time > _attackShootTime)
			{
				// Fires only once, on the first frame past the shoot time; with no target in range
				// nothing is fired but the state still advances.
				vector3 closestTargetPos = aiData.services.findClosestTarget(detectionRadius);
				if (closestTargetPos != null) {
					// The first spread aims the targeted count within spreadAngle; the second
					// sends the random count over a full 360 degrees, both from the shoot offset
					// above the agent.
					aiData.services.spread(clockTime, projectileSpeed, targettedProjectileCount, spreadAngle, new vector3(aiData.Sync_PosX,
						aiData.Sync_PosY + aiData.Global_ShootOffsetY, aiData.Sync_PosZ), closestTargetPos);
					aiData.services.spread(clockTime, projectileSpeed, randomProjectileCount, 360.0f, new vector3(aiData.Sync_PosX,
						aiData.Sync_PosY + aiData.Global_ShootOffsetY, aiData.Sync_PosZ), closestTargetPos);
				}
				st = State.FRONTATTACK2;
			}
			break;
		case State.FRONTATTACK2:
			aiData.Intern_AnimName = "SpikeAttack";
			if (_time > _attackDoneTime)
			{
				st=State.BACKIN0;
			}
			break;
		case State.BACKIN0:
			aiData.Intern_AnimName = "TravelBackIN";
			if (_time > _startTravelBackTime)
			{
				st=State.BACKIN1;
			}
			break;
		case State.BACKIN1:
			aiData.Intern_AnimName = "TravelBackIN";
			// The return move already runs during the back-in anticipation window before the loop
			// animation starts.
			currentPos = _travelBack.update(_time - _startTravelBackTime);
			
			if (_time > _startTravelBackTime+backAnticipationTime)
			{
				st=State.TRAVELBACK;
				aiData.services.setcollisions(false);
			}
			break;
		case State.TRAVELBACK:
			aiData.Intern_AnimName = "TravelBackLoop";
			currentPos = _travelBack.update(_time - _startTravelBackTime);
			
			if (_time > _travelBackDoneTime)
			{
				st=State.DONE;
			}
			break;
		// Clearing the flag lets the next Start set up a new run.
		case State.DONE:
			aiData.Intern_AnimName = "Idle";
			_hasStarted=false;
			break;
		}
		
		// The position is written every frame, so states that do not sample a profile hold the
		// last computed point.
		aiData.Sync_PosX = currentPos.x;
		aiData.Sync_PosY = currentPos.y;
		aiData.Sync_PosZ = currentPos.z;
		
		if (st == State.DONE )
			return false;
		
		return true;
	}
	
	/// <summary>
	/// Clearing the flag lets the next Start reinitialize, even in the middle of a run.
	/// </summary>
	public override void Stop (AIProcessData aiData)
	{
		_hasStarted=false;

	}
}
