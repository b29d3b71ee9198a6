/*
 * Registers a looping stunned clip and cross-fades to it whenever the state is entered.
 */
using UnityEngine;

class AIStateStunned : AIState
{
	public AnimationClip Animation;

	public override void Start()
	{
		base.Start();
		_animationController.AddAnim(Animation, "StunnedLoop", WrapMode.Loop);
	}

	public override void OnAIStateIn()
	{
		_animationController.CrossFade("StunnedLoop", 0.1f);
	}
}
