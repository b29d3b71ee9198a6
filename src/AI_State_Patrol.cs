/*
 * Patrols forever between waypoint A, the initial position, and waypoint B, offset by the
 * configured distance, on a looping event timeline. "Idle"/"Move" run A to B and "Idle2"/"Move2"
 * run B to A. At each event boundary OnEvent picks origin, destination and facing, and snaps to
 * the origin. During the move events, Execute interpolates with EventRatio and can add a vertical
 * sine bob.
 */
using System;

public class AI_State_Patrol : AI_State
{
	private int _patrolDirection=-1;
	private vector3 _movementDistance;
	/// <summary>
	/// Number of sine half periods per leg; zero or less disables the bob.
	/// </summary>
	private int _sinusPathNbHalfPeriod;
	
	private vector3 _waypointA;
	private vector3 _waypointB;
	private vector3 _currentPosition;

	private vector3 _origin;
	private vector3 _destination;

	public AI_State_Patrol(AIDataEvent[] events, float movementDistanceX, float movementDistanceY, int sinPathNbHalfPeriod): base(events, true)
	{
		_movementDistance=new vector3(movementDistanceX, movementDistanceY, 0);
		_sinusPathNbHalfPeriod=sinPathNbHalfPeriod;
		_currentPosition=new vector3(0,0,0);
	}

	public void Init(vector3 aInitialPosition)
	{
		_waypointA=new vector3(aInitialPosition);
		_waypointB=aInitialPosition+_movementDistance;
		_currentPosition=new vector3(_waypointA);
	}

	public vector3 GetCurrentPosition()
	{
		return _currentPosition;
	}

	public int GetDirection()
	{
		return _patrolDirection;
	}

	public override void OnEvent(string eventName)
	{
		switch (eventName)
		{
			case "Idle":
			case "Move":
				_destination=new vector3(_waypointB);
				_origin=new vector3(_waypointA);
				// Math.Sign yields 0 when a leg has no x movement.
				_patrolDirection=Math.Sign(_destination.x-_origin.x);
				break;
			case "Idle2":
			case "Move2":
				_destination=new vector3(_waypointA);
				_origin=new vector3(_waypointB);
				_patrolDirection=Math.Sign(_destination.x-_origin.x);
				break;
			default:
				break;
		}
		// The snap runs for every event name; for unknown names it uses whatever origin the
		// previous event left.
		_currentPosition=new vector3(_origin);
	}

	public override void Execute(float clockTime)
	{
		base.Execute(clockTime);
		if (Activated)
		{
			switch (CurrentEventName)
			{
				case "Move":
				case "Move2":
                    ExecuteMove(clockTime);
                    break;
				default:
					break;
			}
		}
	}

	private void ExecuteMove(float clockTime)
	{
		//Trajectory
		vector3 delta=_destination-_origin;
		_currentPosition=_origin+delta*EventRatio;

		// Example: 2 half periods at EventRatio 0.25 gives sin(0.5π)=1, so +0.8 height; the bob is
		// about 0 at both ends of the leg.
		if (_sinusPathNbHalfPeriod>0)
		{
			//Vertical
			_currentPosition.y+=(float)Math.Sin(EventRatio*_sinusPathNbHalfPeriod*3.1416f)*0.8f;
		}
	}
}
