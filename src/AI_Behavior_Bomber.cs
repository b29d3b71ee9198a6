/*
 * Runs a bomber sequence timed from Start: the In animation, then Loop, then End. Once outTime has
 * passed after the loop ends, it makes one suicide call followed by one bomb call in the unit's
 * facing direction, then ends.
 */
using UnityEngine;

public class AI_Behavior_Bomber : AI_Behavior
{
	private float _behaviorStartTime;
	private float inTime;
	private float loopTime;
	private const float outTime = 0.2f;
	private bool enteredCompleted;
	
	public AI_Behavior_Bomber(float inDuration, float loopDuration)
	{
		inTime = inDuration;
		// loopTime is measured from the start, not as a duration. Example: inDuration 1 and
		// loopDuration 2 give In for 0..1s, Loop until 3s, End after that, and the bomb at just
		// over 3.2s.
		loopTime = inTime + loopDuration;
	}
	
	public override void Start(AIProcessData aiData, float startTime, string[] args)
	{
		LogFacade.debug("AI_Behavior_Bomber.Start " + startTime);
		
		_behaviorStartTime = startTime;
		enteredCompleted = false;
	}
	
	public override bool Update(AIProcessData aiData, float clockTime)
	{
		float clkrelative = clockTime - _behaviorStartTime; 
		if (clkrelative >= 0f && clkrelative <= inTime){
			aiData.Intern_AnimName = "In";
		}else if (clkrelative > inTime && clkrelative <= loopTime){
			aiData.Intern_AnimName = "Loop";
		}else if (clkrelative > loopTime){
			aiData.Intern_AnimName = "End";
		}
				
		//catch the outro
		if (clkrelative > loopTime + outTime){
			// The flag makes the service calls happen only once, even if Update is called again
			// after the behavior ends.
			if (!enteredCompleted){
				enteredCompleted = true;
				//suicide, otherwise the bomber will hit the player at similar time as it bombs
				aiData.services.suicide();
				//up and go!
				aiData.services.bomb(aiData.Intern_Dir);
			}
			//mission accomplished
			return false;
		}
		return true;
	}	
	
	public override void Stop(AIProcessData aiData)
	{
	}
}
