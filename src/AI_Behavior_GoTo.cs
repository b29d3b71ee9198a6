/*
 * Moves a unit to a target along a trapezoidal velocity profile. Start reads x, y, z and a speed
 * from args, parsed with the invariant culture, and sets the acceleration to four times the speed.
 * Update places the unit on the profile until its duration ends, then snaps it to the target and
 * reports that it has finished.
 */
using System.Globalization;
using UnityEngine;

public class AI_Behavior_GoTo : AI_Behavior
{
	private float _startTime;
	private TrapezoidalVelocityProfile _trajectory;
	private vector3 initPos;
	private vector3 gotoPos;
	private vector3 currentPos;
	
	private float _velocity = 4f;
	private float _accel = 4f;
	
	public AI_Behavior_GoTo() {
	}
	
	public override void Start(AIProcessData aiData, float startTime, string[] args)
	{
		
		//TRAPEZOIDAL PROFILE WAY
		_startTime = startTime;
		initPos = new vector3(aiData.Sync_PosX, aiData.Sync_PosY, aiData.Sync_PosZ);
		
		// Exactly four arguments are required. Any other count makes the target the start point,
		// so the unit does not move. float.Parse throws on malformed text.
		if (args != null && args.Length ==4) {
			gotoPos = new vector3(float.Parse(args[0], CultureInfo.InvariantCulture), float.Parse(args[1], CultureInfo.InvariantCulture), float.Parse(args[2], CultureInfo.InvariantCulture));
			_velocity = float.Parse(args[3], CultureInfo.InvariantCulture);
			// These assignments overwrite the instance fields, so a later Start without arguments
			// reuses the last velocity and acceleration, not the 4/4 defaults.
			_accel = _velocity * 4f;
		}
		else {
			gotoPos = initPos;
		}
		
		_trajectory = new TrapezoidalVelocityProfile(initPos, gotoPos, _velocity, _accel);
		
		LogFacade.debug ("AI_Behavior_GoTo.Start : duration=" + _trajectory.duration() + " init x=" + initPos.x + " y=" + initPos.y + " z=" + initPos.z + 
		                 " goto x=" + gotoPos.x + " y=" + gotoPos.y + " z=" + gotoPos.z);
	}	
	
	public override bool Update(AIProcessData aiData, float clockTime)
	{
		float t = clockTime - _startTime;
		
		bool shouldStop = false;
		
		//terminou
		if (t > _trajectory.duration())
		{
			currentPos = gotoPos;
			shouldStop = true;
		}
		else
			currentPos = _trajectory.update(t);
		
		aiData.Sync_PosX = currentPos.x;
		aiData.Sync_PosY = currentPos.y;
		aiData.Sync_PosZ = currentPos.z;
		
		return !shouldStop;
	}
	
	public override void Stop(AIProcessData aiData)
	{
	}
}
