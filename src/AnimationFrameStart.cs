/*
 * Sets every animation state on this object and its children to FrameStart when the component
 * starts, offsetting where clips begin.
 */
using UnityEngine;

public class AnimationFrameStart : DataComponentAccessor
{
	[FLOAT_GAME_DATA]
	public float FrameStart;
	

	public void Start ()
	{
		if(animation != null)
		{
			foreach(AnimationState state in animation)
				state.time = FrameStart;
		}
		
		Animation[] animationsRecursive = GetComponentsInChildren<Animation>();
		foreach(Animation anim in animationsRecursive)
		{
			foreach(AnimationState state in anim)
				state.time = FrameStart;
		}
	}
}
