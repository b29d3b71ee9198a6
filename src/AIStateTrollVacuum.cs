/*
 * Sequences the troll's vacuum attack as Casting, Vacuum and Cooldown events, cross-fading from
 * the intro animation to the loop and then to the outro.
 */
using UnityEngine;

public class AIStateTrollVacuum : AIState {

	[MQConstant()]
	public float CastingTime;
	[MQConstant()]
	public float Duration;
	[MQConstant()]
	public float CooldownTime;

	[MQ()]
	public int AirFlowID;

	public AnimationClip AnimIn;
	public AnimationClip AnimLoop;
	public AnimationClip AnimOut;
	
	public override void Start ()
	{
		base.Start ();

		AIDataEvent[] data =
		{
			new AIDataEvent(CastingTime, "Casting"),
			new AIDataEvent(Duration, "Vacuum"),
			new AIDataEvent(CooldownTime, "Cooldown"),
		};
		_state = new AI_State(data);
		((AI_State)_state).Observers += this;

		// The in and out clips clamp on their last frame while the loop repeats, so each pose
		// holds until the next cross-fade.
		_animationController.AddAnim(AnimIn, "VacuumIn", WrapMode.ClampForever);
		_animationController.AddAnim(AnimLoop, "VacuumLoop", WrapMode.Loop);
		_animationController.AddAnim(AnimOut, "VacuumOut", WrapMode.ClampForever);
	}

	public void StateIn()
	{
		_animationController.CrossFade("VacuumIn", 0.3f);
	}

	public void Vacuum()
	{
		_animationController.CrossFade("VacuumLoop", 0.3f);
	}

	public void Cooldown()
	{
		_animationController.CrossFade("VacuumOut", 0.3f);
	}
}
