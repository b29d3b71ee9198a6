/*
 * Plays a one-shot activation animation and sound when a GlobalInteractionEventReciever message
 * reaches this object.
 */
using UnityEngine;

public class GlobalEventTriggerReciever : MonoBehaviour
{
	private Animation _animation;
	private SoundController _soundController;
	public string ActivateAnimation = string.Empty;
	public string ActivationSoundName = string.Empty;
	
	// Use this for initialization
	public void Start()
	{
		// Start must run before the receiver method, which uses both components fetched here.
		_animation = GetComponent<Animation>();
		_animation.wrapMode = WrapMode.Once;
		_soundController = GetComponent<SoundController>();
	}
	
	public void GlobalInteractionEventReciever() 
	{
		// The cross-fade takes 0.3 seconds, and the Once wrap mode set in Start stops the clip
		// after one play.
		_animation.CrossFade(ActivateAnimation, 0.3f);
		_soundController.PlaySound(ActivationSoundName, transform, -1, true, 1.0f);
	}
}
