/*
 * Schedules the breath attack as casting, breath and cooldown entries built from the three tunable
 * times. Each method switches to the in, looping or out animation. Phase2 and Phase3 read
 * AirFlowID to find the air-flow scene object they drive.
 */
using UnityEngine;

public class AIStateTrollBreath : AIState
{
	[MQConstant]
	public float CastingTime;

	[MQConstant]
	public float Duration;

	[MQConstant]
	public float CooldownTime;

	[MQ]
	public int AirFlowID;

	public AnimationClip AnimIn;

	public AnimationClip AnimLoop;

	public AnimationClip AnimOut;

	public override void Start()
	{
		base.Start();
		this._state = new AI_State(new AIDataEvent[]
		{
			new AIDataEvent(this.CastingTime, "Casting"),
			new AIDataEvent(this.Duration, "Breath"),
			new AIDataEvent(this.CooldownTime, "Cooldown")
		}, false);
		((AI_State)this._state).Observers += this;
		// The in and out clips hold their last frame, while the loop clip repeats until the next
		// cross-fade.
		this._animationController.AddAnim(this.AnimIn, "BreathIn", WrapMode.ClampForever);
		this._animationController.AddAnim(this.AnimLoop, "BreathLoop", WrapMode.Loop);
		this._animationController.AddAnim(this.AnimOut, "BreathOut", WrapMode.ClampForever);
	}

	public void StateIn()
	{
		this._animationController.CrossFade("BreathIn", 0.3f);
	}

	public void Breath()
	{
		this._animationController.CrossFade("BreathLoop", 0.3f);
	}

	public void Cooldown()
	{
		this._animationController.CrossFade("BreathOut", 0.3f);
	}
}
