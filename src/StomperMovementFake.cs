/*
 * Gives a stomp scale ratio that rises linearly from 0 to 1 over one second after the start time,
 * 0.5 at half a second, and holds 0 before it and 1 after.
 */
using UnityEngine;

public class StomperMovementFake : Stomper_Movement
{
	private float _startTime;
	private const float STOMP_DURATION = 1.0f;
	
	public StomperMovementFake(float startTime) : base()
	{
		_startTime = startTime;
		_validParameters = true;
	}
	
    public override float GetStompScaleRatio(float time)
    {
		return Mathf.Clamp((time - _startTime) / STOMP_DURATION , 0, 1);	
	}
}
