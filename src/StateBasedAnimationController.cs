/*
 * SetState finds the animation mapped to a state name, stores it and cross-fades to it as a loop.
 * PlayAnimation cross-fades a one-shot, then queues that stored loop after it. A one-shot played
 * before any SetState, or after an unmatched one, has nothing queued behind it.
 */
using System;
using UnityEngine;

// The launcher's avatar: each launcher state (logged out, logged in, settings) has a looping
// animation; a one-shot animation plays over it and then returns to it.
public class StateBasedAnimationController : MonoBehaviour
{
	[Serializable]
	public class StateAnimation
	{
		public string State;
		public string AnimationName;
	}

	public StateAnimation[] States;
	public float FadeLength = 0.2f;

	private Animation _animation;
	private string _loopAnimation;

	private Animation GetAnimation()
	{
		if (_animation == null)
			_animation = GetComponentInChildren<Animation>();
		return _animation;
	}

	public void SetState(string name)
	{
		// Cleared first, so an unmatched name leaves no earlier loop for PlayAnimation to return
		// to.
		_loopAnimation = null;
		if (States != null)
		{
			foreach (StateAnimation state in States)
			{
				if (state.State == name)
				{
					_loopAnimation = state.AnimationName;
					break;
				}
			}
		}

		Animation anim = GetAnimation();
		if (anim == null || string.IsNullOrEmpty(_loopAnimation) || anim[_loopAnimation] == null)
			return;
		anim[_loopAnimation].wrapMode = WrapMode.Loop;
		anim.CrossFade(_loopAnimation, FadeLength);
	}

	public void PlayAnimation(string name)
	{
		Animation anim = GetAnimation();
		if (anim == null || anim[name] == null)
			return;
		anim[name].wrapMode = WrapMode.Once;
		anim.CrossFade(name, FadeLength);
		// CompleteOthers starts the loop only after the one-shot has finished.
		if (!string.IsNullOrEmpty(_loopAnimation) && anim[_loopAnimation] != null)
			anim.PlayQueued(_loopAnimation, QueueMode.CompleteOthers);
	}
}
