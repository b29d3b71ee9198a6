/*
 * Replays the Activation clip every Delay seconds: Start registers it with the AnimationController
 * and arms a countdown, and Update re-arms the countdown each time the clip fires.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Misc/AnimatedDecoration")]
public class AnimatedDecoration : DataComponentAccessor 
{
    [MQ]
	public float				Delay;
	public AnimationClip		Activation = null;
	
	private AnimationController	_animationController;
	private float				_nextActivation;
	
	public void Start()
	{
		_animationController = GetComponent<AnimationController>();
        _animationController.RegisterAnimation(GetComponent<Animation>());
		
		_animationController.AddAnim( this.Activation, "Activation", WrapMode.Once);
		_nextActivation = Delay;
	}
	
	public void Update () 
	{
		// With Delay at zero or below, the countdown never starts, so the clip never plays.
		if (_nextActivation > 0.0f)
		{
			_nextActivation -= Time.deltaTime;
			
			if (_nextActivation <= 0.0f)
			{
				_nextActivation = Delay;
				_animationController.Play("Activation");
			}
		}
	}
}
