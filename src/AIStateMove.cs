/*
 * Moves an enemy along the position that AI_State_Move supplies. Each axis is smoothed by a
 * critically damped spring, so the transform trails the computed point instead of jumping to it.
 * SetOtherParams passes the target and origin from level data to the state, and needs Start to
 * have created that state first. StateIn switches to the looping move animation.
 */
using System.Collections.Generic;
using UnityEngine;

class AIStateMove : AIState
{
	[MQConstant] public float MovementSpeed;

	public AnimationClip MovementAnimation;

	/// <summary>
	/// The spring velocity for each axis, kept between Execute calls so the smoothing carries over
	/// from frame to frame.
	/// </summary>
	private vector3 _dampingVelocity = new vector3(0, 0, 0);

	protected AI_State_Move State { get { return (AI_State_Move)_state; } }

	public override void Start()
	{
		base.Start();

		_state = new AI_State_Move(MovementSpeed);
		State.Observers.Add(this);

		_animationController.AddAnim(MovementAnimation, "Move", WrapMode.Loop);
	}

	public override void Execute()
	{
		vector3 oldPos = new vector3(gameObject.transform.position.x, gameObject.transform.position.y, gameObject.transform.position.z);
		vector3 newPos = State.CurrentPosition;
		vector3 targetPos = new vector3(0.0f, 0.0f, 0.0f);
		// The same stiffness is used for all three axes.
		float omega = 200.0f;
		MathUtils.CriticallyDampedSpring1D(omega, oldPos.x, newPos.x, ref _dampingVelocity.x, ref targetPos.x, Time.deltaTime);
		MathUtils.CriticallyDampedSpring1D(omega, oldPos.y, newPos.y, ref _dampingVelocity.y, ref targetPos.y, Time.deltaTime);
		MathUtils.CriticallyDampedSpring1D(omega, oldPos.z, newPos.z, ref _dampingVelocity.z, ref targetPos.z, Time.deltaTime);
		gameObject.transform.position = new Vector3(targetPos.x, targetPos.y, targetPos.z);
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
			// Only the sign matters for facing. For example, fromX 5 and targetX 2 give 3, while
			// fromX 2 and targetX 5 give -3.
			_enemyController.ForceDirectionX = (int)(fromX - targetX);
			State.Init(new vector3(targetX, targetY, targetZ), new vector3(fromX, fromY, fromZ));
		}
	}

	// data-based callbacks
	public void StateIn()
	{
		_animationController.CrossFade("Move", 0.2f);
	}
}
