/*
 * Runs a scripted fly-in, attack and fly-back sequence for an AI entity as a time-driven state
 * machine. Start computes every phase boundary once, from the configured durations and two
 * trapezoidal velocity profiles. Each Update then compares the time elapsed since start against
 * those boundaries and advances through the states in declared order. It also sets the animation
 * name and writes the current position back into the sync position fields. Collisions are disabled
 * at start, enabled once the front profile reports arrival, and disabled again when the
 * back-travel loop begins. Update returns false once DONE is reached, so Start must run first to
 * set the start time and profiles.
 */
using System.Globalization;

public class AI_Behavior_Stinger : AI_Behavior
{
	/// <summary>
	/// States are visited strictly in this order, and each Update call advances at most one step.
	/// </summary>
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
	}

	// Configuration params
	private float travelSpeedForward = 12;
	private float travelSpeedBackward = 4;
	private float frontInDuration = 0.43f;
	private float attackAnticipationTime = 0.7f;
	private float attackBombTime = 1f;
	private float attackDuration = 2.67f;
	private float backAnticipationTime = 0.416f;
	/// <summary>
	/// Has no default and is set only by the constructor.
	/// </summary>
	private float backInDuration;

	// Calculated times
	private float _startTime;
	private float _startTravelFrontTime;
	/// <summary>
	/// Carries the entity from initPos to targetPos; it is queried with time measured from
	/// _startTravelFrontTime, so its own clock begins at zero.
	/// </summary>
	private TrapezoidalVelocityProfile _travelFront;
	/// <summary>
	/// These boundaries are seconds relative to _startTime, not absolute clock values.
	/// </summary>
	private float _attackStartTime;
	private float _attackBombTime;
	private float _attackDoneTime;
	private float _startTravelBackTime;
	private TrapezoidalVelocityProfile _travelBack;
	private float _travelBackDoneTime;

	// Positions
	private vector3 initPos;
	private vector3 targetPos;
	private vector3 returnPos;

	// Animation params
	private vector3 currentPos;

	// Behavior state
	private bool _hasStarted;
	private State st;

	/// <summary>
	/// attackAnticipationTime and backAnticipationTime are not parameters and keep their field
	/// defaults; both speeds may still be replaced by Start's arguments.
	/// </summary>
	public AI_Behavior_Stinger(float speedForward, float speedBackward, float inDurationForward, float attackDuration, float damageAttackTimeOffset, float inDurationBackward)
	{
		travelSpeedForward = speedForward;
		travelSpeedBackward = speedBackward;
		frontInDuration = inDurationForward;
		attackBombTime = damageAttackTimeOffset;
		this.attackDuration = attackDuration;
		backInDuration = inDurationBackward;
	}

	public override void Start(AIProcessData aiData, float startTime, string[] args)
	{
		// The guard keeps a repeated Start call from resetting a run in progress; the flag is
		// cleared on reaching DONE or by Stop.
		if (!_hasStarted)
		{
			_hasStarted = true;
			_startTime = startTime;
			st = State.NONE;

			initPos = new vector3(aiData.Sync_PosX, aiData.Sync_PosY, aiData.Sync_PosZ);
			currentPos = new vector3(aiData.Sync_PosX, aiData.Sync_PosY, aiData.Sync_PosZ);
			// Exactly eight args means target xyz, return xyz, forward speed, backward speed, all
			// in invariant-culture text. Any other count, or null, keeps target and return at the
			// current position, so both travel legs have zero length.
			if (args!=null && args.Length == 8)
			{
				targetPos = new vector3(float.Parse(args[0], CultureInfo.InvariantCulture), float.Parse(args[1], CultureInfo.InvariantCulture), float.Parse(args[2],CultureInfo.InvariantCulture));
				returnPos = new vector3(float.Parse(args[3], CultureInfo.InvariantCulture), float.Parse(args[4], CultureInfo.InvariantCulture), float.Parse(args[5],CultureInfo.InvariantCulture));
				travelSpeedForward= float.Parse(args[6], CultureInfo.InvariantCulture);
				travelSpeedBackward = float.Parse(args[7], CultureInfo.InvariantCulture);
			} else
			{
				targetPos = initPos;
				returnPos = initPos;
			}
			// Calculate state time events
			_startTravelFrontTime = frontInDuration;
			// The fourth profile argument is four times the cruise speed.
			_travelFront = new TrapezoidalVelocityProfile(initPos, targetPos, travelSpeedForward, travelSpeedForward * 4);
			// The attack animation starts attackAnticipationTime before arrival. Example with
			// defaults and a front profile lasting 2 s: attack start 0.43+2-0.7=1.73, bomb 2.73,
			// attack done 1.73+2.67=4.4, travel back from 4.4+backInDuration-0.416.
			_attackStartTime = _startTravelFrontTime + _travelFront.duration() - attackAnticipationTime;
			_attackBombTime = _attackStartTime + attackBombTime;
			_attackDoneTime = _attackStartTime + attackDuration;
			_startTravelBackTime = _attackDoneTime + backInDuration - backAnticipationTime;
			_travelBack = new TrapezoidalVelocityProfile(targetPos, returnPos, travelSpeedBackward, travelSpeedBackward * 4);
			_travelBackDoneTime = _startTravelBackTime + _travelBack.duration();

			// Collisions stay off during the fly-in.
			aiData.services.setcollisions(false);
            LogFacade.debug("Stinger.Start time=" + startTime + " duration=" + _travelBackDoneTime + " init x=" + initPos.x + " y=" + initPos.y + " z=" + initPos.z + " target x=" + targetPos.x + " y=" + targetPos.y + " z=" + targetPos.z + " return x=" + returnPos.x + " y=" + returnPos.y + " z=" + returnPos.z);
		}
	}

	public override bool Update(AIProcessData aiData, float clockTime)
	{
		float dt = clockTime - _startTime;
		// Direction is forced to 0 on every tick, so the bomb call in FRONTATTACK1 always receives
		// 0.
		aiData.Intern_Dir = 0;
		switch (st)
		{
			// NONE only spends one tick before the timeline starts.
			case State.NONE:
				st = State.FRONTIN;
				break;
			case State.FRONTIN:
				aiData.Intern_AnimName = "TravelFrontIN";
				if (dt > _startTravelFrontTime)
				{
					st = State.FRONTTRAVEL;
				}
				break;
			case State.FRONTTRAVEL:
				aiData.Intern_AnimName = "TravelFrontLoop";
				currentPos = _travelFront.update(dt - _startTravelFrontTime);
				if (dt > _attackStartTime)
				{
					st = State.FRONTATTACK0;
				}
				break;
			case State.FRONTATTACK0:
				aiData.Intern_AnimName = "StingerAttacks";
				// The attack animation overlaps the end of travel; the move to FRONTATTACK1 waits
				// for the profile to report arrival rather than for a time.
				currentPos = _travelFront.update(dt - _startTravelFrontTime);
				if (_travelFront.done(dt - _startTravelFrontTime))
				{
					aiData.services.setcollisions(true);
					st = State.FRONTATTACK1;
				}
				break;
			case State.FRONTATTACK1:
				aiData.Intern_AnimName = "StingerAttacks";
				// The bomb fires once, on the first tick after arrival that is also past
				// _attackBombTime.
				if (dt > _attackBombTime)
				{
					aiData.services.bomb(aiData.Intern_Dir);
					st = State.FRONTATTACK2;
				}
				break;
			case State.FRONTATTACK2:
				aiData.Intern_AnimName = "StingerAttacks";
				if (dt > _attackDoneTime)
				{
					st = State.BACKIN0;
					LogFacade.debug("dt=" + dt + " st=" + st + " currentPos x=" + currentPos.x + " y=" + currentPos.y + " z=" + currentPos.z);
				}
				break;
			case State.BACKIN0:
				aiData.Intern_AnimName = "TravelBackIN";
				// Position is not updated here, so the entity holds at the last front-profile
				// position.
				if (dt > _startTravelBackTime)
				{
					st = State.BACKIN1;
					LogFacade.debug("dt=" + dt + " st=" + st + " currentPos x=" + currentPos.x + " y=" + currentPos.y + " z=" + currentPos.z);
				}
				break;
			case State.BACKIN1:
				aiData.Intern_AnimName = "TravelBackIN";
				// The back profile starts moving while TravelBackIN still plays, for
				// backAnticipationTime seconds, before switching to the loop animation.
				currentPos = _travelBack.update(dt - _startTravelBackTime);
				if (dt > _startTravelBackTime + backAnticipationTime)
				{
					st = State.TRAVELBACK;
					aiData.services.setcollisions(false);
					LogFacade.debug("dt=" + dt + " st=" + st + " duration" + _travelBack.duration() + " currentPos x=" + currentPos.x + " y=" + currentPos.y + " z=" + currentPos.z);
				}
				break;
			case State.TRAVELBACK:
				aiData.Intern_AnimName = "TravelBackLoop";
				currentPos = _travelBack.update(dt - _startTravelBackTime);
				if (dt > _travelBackDoneTime)
				{
					st = State.DONE;
					// Clearing the flag lets a later Start begin a new run.
					_hasStarted = false;
					LogFacade.debug("dt=" + dt + " st=" + st + " currentPos x=" + currentPos.x + " y=" + currentPos.y + " z=" + currentPos.z);
				}
				break;
			case State.DONE:
				aiData.Intern_AnimName = "Idle";
				break;
		}
		// Position is written on every tick, including states that leave currentPos unchanged.
		aiData.Sync_PosX = currentPos.x;
		aiData.Sync_PosY = currentPos.y;
		aiData.Sync_PosZ = currentPos.z;
		if (st == State.DONE)
		{
			return false;
		}
		return true;
	}

    /// <summary>
    /// Only the start flag is cleared; st itself is reset to NONE by the next Start.
    /// </summary>
    public override void Stop(AIProcessData aiData)
    {
		_hasStarted = false;
    }
}
