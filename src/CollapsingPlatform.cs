/*
 * Drives a platform through a stand, shake, collapse and regenerate cycle, cross-fading one of
 * four named clips at each change. Start registers the clips and plays the standing loop. Only a
 * received CollapsingPlatform sync event enters Shake or Regen. Update first drains pending
 * events, then moves Shake to Collapse once the event's timer passes, and Collapse to Regen once
 * the collapse clip stops playing. The collider's trigger flag is shared state: collapsing sets
 * it, the regenerate event clears it, and Regen returns to Stand only while it is clear.
 */
using UnityEngine;
using System;

[AddComponentMenu("GameObjects/Platforms/CollapsingPlatform")]
public class CollapsingPlatform : EventController {

    private enum CollapsingPlatformState {
        Stand,
        Shake,
        Collapse,
        Regen
    }	
	
	[MQ] public float ShakingTime = 1.5f;	
	[MQ] public float RegenTime = 10f;		
	
	/// <summary>
	/// Starts at Stand, the enum's default, so Update does nothing until an event arrives.
	/// </summary>
	private CollapsingPlatformState _state;
	/// <summary>
	/// Taken from the collapse event rather than from local time.
	/// </summary>
	private float _nextTimer;	
	
	private AnimationController _animationController;
	public AnimationClip AnimationStand;
	public AnimationClip AnimationShake;
	public AnimationClip AnimationCollapse;
	public AnimationClip AnimationRegen;	
	
	public override void Start()
	{	
		_animationController = GetComponent<AnimationController>();
		if(_animationController != null && gameObject.animation)
		{ 	
			_animationController.RegisterAnimation(gameObject.animation);
		}			
		
		// These names are the keys for every later Play, CrossFade and IsPlaying call; collapse
		// clamps on its last frame and regen plays once so its end can be detected.
		_animationController.AddAnim(AnimationStand, "stand", WrapMode.Loop);
		_animationController.AddAnim(AnimationShake, "shake", WrapMode.Loop);
		_animationController.AddAnim(AnimationCollapse, "collapse", WrapMode.ClampForever);
		_animationController.AddAnim(AnimationRegen, "regen", WrapMode.Once);
		
		_animationController.Play("stand");		
	}	

    protected void Update()
    {
		// Events come first so a state set this frame is checked by the same frame's switch.
		ProcessSyncEvents();
		
		switch(_state)
		{
			case CollapsingPlatformState.Stand :
				break;
			case CollapsingPlatformState.Shake :
				// Strict comparison: with a timer of 5.0 the platform still shakes at time 5.0 and
				// collapses on the first frame after it.
				if(Clock.time > _nextTimer)
				{
					// As a trigger the collider no longer blocks bodies, so whatever stands on it
					// falls through.
					collider.isTrigger = true;
					_state = CollapsingPlatformState.Collapse;	
					_animationController.CrossFade("collapse", 0.1f);
				}
				break;
			case CollapsingPlatformState.Collapse :
				if(_animationController.IsPlaying("collapse") == false)
				{
					_state = CollapsingPlatformState.Regen;
				}
				break;
			case CollapsingPlatformState.Regen :
				// Reaching Regen from Collapse alone is not enough; the regenerate event must have
				// made the collider solid and the regen clip must have finished.
				if(collider.isTrigger == false && _animationController.IsPlaying("regen") == false)
				{
					_state = CollapsingPlatformState.Stand;
					_animationController.CrossFade("stand", 0.1f);					
				}				
				break;
		}
    }
	
	protected override void ProcessSyncEvent(SyncEvent receivedEvent)
	{
		if(receivedEvent.Type == SyncEvent.EventType.CollapsingPlatform)
		{
			CollapsingPlatform_SyncEvent syncEvent = new CollapsingPlatform_SyncEvent(receivedEvent);
			if(syncEvent.Collapse)
			{
				_state = CollapsingPlatformState.Shake;
				_animationController.CrossFade("shake", 0.1f);
				_nextTimer = syncEvent.Timer;
			}
			else
			{
				_state = CollapsingPlatformState.Regen;	
				_animationController.CrossFade("regen", 0.1f);				
				// The collider is solid before the regen clip finishes, and Update waits for the
				// clip before returning to Stand.
				collider.isTrigger = false;
			}
		}
	}
}
