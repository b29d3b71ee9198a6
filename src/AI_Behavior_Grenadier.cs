/*
 * Runs a grenadier attack timed from Start: an In animation, a Loop, and then Out windows in which
 * one projectile is launched per window. When a window ends with fewer than projCount projectiles
 * launched, the next window is scheduled. The attack ends after the last window. Tracking mode
 * asks the services for a fresh target before each throw.
 */
using UnityEngine;
using System;

public class AI_Behavior_Grenadier : AI_Behavior
{
	private float _behaviorStartTime;
	private float inTime;
	private float loopTime;
	private float outTime;
	private float outDuration;
	
	private bool isTracking;
	private float projSpeed;
	private float maxHeight;
	
	private float _outTime;
	private int projCount;
	
	private bool enteredOut;
	
	private int projLaunched;
	
	public AI_Behavior_Grenadier(float inDuration, 
			float loopDuration, float outDuration,
			bool isTracking, 
			int projCount, 
			float projSpeed,
			float maxHeight)
	{
		// These are cumulative offsets from the start. Example: in 1, loop 1, out 0.5 give Loop
		// ending at 2 and the first Out window ending at 2.5.
		inTime = inDuration;
		loopTime = inTime + loopDuration;
		outTime = loopTime + outDuration;
		this.outDuration = outDuration;
		this.isTracking = isTracking;
		this.projCount = projCount;
		this.projSpeed = projSpeed;
		this.maxHeight = maxHeight;
	}
	
	public override void Start(AIProcessData aiData, float startTime, string[] args)
	{
		_behaviorStartTime = startTime;
		
		// _outTime is a working copy that grows by outDuration for each extra window. Start resets
		// it so the behavior can be reused.
		_outTime = outTime;
		
		enteredOut = false;
		projLaunched = 0;
		
		// The unit faces the stored target, so the shoot offset below is mirrored toward it.
		aiData.Intern_Dir = Math.Sign(aiData.Sync_TargetPosX - aiData.Sync_PosX);
	}
	
	public override bool Update(AIProcessData aiData, float clockTime)
	{
		float clkrelative = clockTime - _behaviorStartTime;
		//time to visualize the projectile is released
		if (clkrelative >= 0f && clkrelative <= inTime)
		{
			aiData.Intern_AnimName = "In";
		}
		else if (clkrelative > inTime && clkrelative <= loopTime)
		{
			aiData.Intern_AnimName = "Loop";
		}
		//arrived to base
		else if (clkrelative > loopTime && clkrelative <= _outTime)
		{
			
			//enjoy it, it's free! create a projectile!
			if (!enteredOut)
			{
				projLaunched++;
				//just to confirm the previous loop with a new projectile is shown
				aiData.Intern_ForceAnimRepetition = true;
				
				enteredOut = true;
				
				float initPosX;
				float initPosY;
				
				//create projectile
				
				initPosX = aiData.Sync_PosX + aiData.Global_ShootOffsetX * aiData.Intern_Dir;
				initPosY = aiData.Sync_PosY + aiData.Global_ShootOffsetY;
				
				if (isTracking)
				{
					vector3 targetPos = aiData.services.findTarget(clockTime);
					// A null result keeps the previous target.
					if (targetPos != null)
					{
						aiData.Sync_TargetPosX = targetPos.x;
						aiData.Sync_TargetPosY = targetPos.y;
						aiData.Intern_Dir = Math.Sign(aiData.Sync_TargetPosX - aiData.Sync_PosX);
					}
				}
				
				aiData.services.projectile(clockTime, projSpeed, maxHeight, new vector3(initPosX, initPosY,0), new vector3(aiData.Sync_TargetPosX,aiData.Sync_TargetPosY,0));
			}
			
			aiData.Intern_AnimName = "Out";
		}
		else if (projLaunched < projCount)
		{
			// The frame that extends the window changes no animation. The next frame inside the
			// new window launches. Example: with count 3, launches come after 2.0, 2.5 and 3.0s,
			// and the behavior ends after 3.5s.
			_outTime += outDuration;
			enteredOut = false;
		}
		else
		{
			return false;
		}
		return true;
	}	
	
	public override void Stop(AIProcessData aiData)
	{
	}
}
