/*
 * Runs a hamster's jump attack. Three named events (in, loop, out) time the attack, and
 * AI_State_HamsterAttack computes the path between two points that the level data supplies. Start
 * must run before SetOtherParams, because Init is called on the state that Start creates. Each
 * frame, Execute copies the state's position onto the transform.
 */
using System.Collections.Generic;
using UnityEngine;

class AIStateHamsterAttack : AIState
{
	public AnimationClip AttackInAnimation;
	public AnimationClip AttackLoopAnimation;
	public AnimationClip AttackOutAnimation;
	public string DigDirtFX, DiveDirtFX, AttackSound;

	[MQConstant] public float InTime;
	[MQConstant] public float LoopTime;
	[MQConstant] public float OutTime;
	[MQConstant] public float JumpHeight = 2;

	protected GameObject _projectilePrefab;

	public AI_State_HamsterAttack State { get { return (AI_State_HamsterAttack)_state; } }

	public override void Start()
	{
		base.Start();

		// The event names match the callback methods below, and the durations come from the tuned
		// constants. JumpHeight is passed to the state as well.
		_state = new AI_State_HamsterAttack(new AIDataEvent[]
		{
			new AIDataEvent(InTime, "AttackIn"),
			new AIDataEvent(LoopTime, "AttackLoop"),
			new AIDataEvent(OutTime, "AttackOut")
		}, JumpHeight);
		State.Observers += this;

		_animationController.AddAnim(AttackInAnimation, "AttackIn", WrapMode.ClampForever);
		_animationController.AddAnim(AttackLoopAnimation, "AttackLoop", WrapMode.Loop);
		_animationController.AddAnim(AttackOutAnimation, "AttackOut", WrapMode.ClampForever);

		// The dirt particles play from spawn until AttackIn fades them.
		_particlesController.PlayParticles(DigDirtFX, transform, -1, transform.position);
	}

	// given by the level data
	public override void SetOtherParams(List<string> args)
	{
		float targetX, targetY, targetZ, fromX, fromY, fromZ;
		if (args.Count >= 6 &&
			float.TryParse(args[0], out targetX) &&
			float.TryParse(args[1], out targetY) &&
			float.TryParse(args[2], out targetZ) &&
			float.TryParse(args[3], out fromX) &&
			float.TryParse(args[4], out fromY) &&
			float.TryParse(args[5], out fromZ))
		{
			// The facing follows the sign of from minus target, and the int cast truncates. For
			// example, fromX 2 and targetX 2.6 give (int)(-0.6) = 0.
			_enemyController.ForceDirectionX = (int)(fromX - targetX);
			State.Init(new vector3(targetX, targetY, targetZ), new vector3(fromX, fromY, fromZ));
		}
	}

	public override void Execute()
	{
		vector3 newPos = State.CurrentPosition;
		// Unlike the move and patrol states, there is no spring smoothing here, so the position is
		// applied as is.
		gameObject.transform.position = new Vector3(newPos.x, newPos.y, newPos.z);
	}

	// data-based callbacks
	public void AttackIn()
	{
		_particlesController.FadeParticles(DigDirtFX);
		_particlesController.FadeParticles(DiveDirtFX);
		_animationController.CrossFade("AttackIn", 0.2f);
		_soundController.PlaySound(AttackSound, transform, -1, true, 1.0f);
	}
	public void AttackLoop()
	{
		_animationController.CrossFade("AttackLoop", 0.2f);
	}
	public void AttackOut()
	{
		_animationController.CrossFade("AttackOut", 0.2f);
	}
}
