/*
 * Shows the Idle animation on every update and never ends on its own.
 */
using UnityEngine;

public class AI_Behavior_Idle : AI_Behavior
{
	public AI_Behavior_Idle() {
	}
	
	public override void Start(AIProcessData aiData, float startTime, string[] args)
	{
		
	}
	
	public override bool Update(AIProcessData aiData, float clockTime)
	{
		aiData.Intern_AnimName = "Idle";
		return true;
	}
	
	public override void Stop(AIProcessData aiData)
	{
	}
}
