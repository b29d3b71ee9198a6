/*
 * Loops a wait clip under an ID that subclasses can change. AIStateWait2 sets its ID in the
 * constructor, which runs before Start registers the clip under that ID.
 */
using UnityEngine;

class AIStateWait : AIState
{
	[MQConstant] public float WaitDuration;

	public AnimationClip AnimationWait;
	public string WaitSound;

	protected string _animationID = "Wait";

	public override void Start()
	{
		base.Start();

		_animationController.AddAnim(AnimationWait, _animationID, WrapMode.Loop);
	}

	public float GetTimeSinceStart()
	{
		return Clock.time - _stateStartTime;
	}

	public override void OnAIStateIn()
	{
		_animationController.CrossFade(_animationID, 0.2f);
		// The sound is optional, and an empty name skips it.
		if (!string.IsNullOrEmpty(WaitSound))
			_soundController.PlaySound(WaitSound, transform, -1, true, 1.0f);
	}
}

class AIStateWait2 : AIStateWait
{
	public AIStateWait2()
	{
		_animationID = "Wait2";
	}
}
