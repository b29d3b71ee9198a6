/*
 * Registers a looping idle clip and cross-fades to it whenever the state is entered.
 */
using UnityEngine;

class AIStateIdle : AIState
{
	public AnimationClip AnimationIdle;

	public override void Start()
	{
		base.Start();
		_animationController.AddAnim(AnimationIdle, "Idle", WrapMode.Loop);
	}

	public override void OnAIStateIn()
	{
		_animationController.CrossFade("Idle", 0.2f);
	}
}
