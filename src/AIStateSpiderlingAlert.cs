/*
 * Registers a looping alert clip and cross-fades to it on entry. Leaving the state does nothing.
 */
using UnityEngine;

class AIStateSpiderlingAlert : AIState
{
	public AnimationClip Animation;

	[MQ]     public float AlertTime = 1.0f;

	public override void Start()
	{
		base.Start();
		_animationController.AddAnim(Animation, "AlertLoop", WrapMode.Loop);
	}

	public override void OnAIStateIn()
	{
		_animationController.CrossFade("AlertLoop", 0.1f);
	}

	public override void OnAIStateOut()
	{
	}
}
