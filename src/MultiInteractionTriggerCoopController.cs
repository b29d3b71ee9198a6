/*
 * Extends TriggerCoopController for a trigger that needs several interactions, playing numbered
 * animation clips per interaction count. Awake registers the clips as Activate1..n, Deactivate1..n
 * and ActivateLoop1..n. ProcessSyncEvent compares each TriggerUpdate count with
 * _currentActivationCount to choose an activate or deactivate crossfade, then queues the loop for
 * the new count. Trigger events jump straight to full activation or back to zero. Update replaces
 * the base update and itself calls GenerateSyncEvents and ProcessSyncEvents, resets the rotation
 * when Flip is set, and plays the timer lap sound.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Trigger/MultiInteractionTriggerCoopController")]
public class MultiInteractionTriggerCoopController : TriggerCoopController
{
	/// <summary>
	/// Awake reads Length on all three arrays, so each must be assigned.
	/// </summary>
	public AnimationClip[] AnimationsActivate = null;
	public AnimationClip[] AnimationsLoop = null;
	public AnimationClip[] AnimationsDeactivate = null;
	/// <summary>
	/// Last interaction count received, used to tell whether the count rose or fell.
	/// </summary>
	private int _currentActivationCount = 0;
	
	public override void Awake()
	{
		base.Awake();
		// Clip names are 1-based, so element 0 is registered as "Activate1".
		for (int i = 0; i < AnimationsActivate.Length; ++i)
		{
			_animationController.AddAnim(AnimationsActivate[i], "Activate" + (i+1), WrapMode.ClampForever);
		}
		for (int i = 0; i < AnimationsDeactivate.Length; ++i)
		{
			_animationController.AddAnim(AnimationsDeactivate[i], "Deactivate" + (i+1), WrapMode.ClampForever); 
		}
		for (int i = 0; i < AnimationsLoop.Length; ++i)
		{
			_animationController.AddAnim(AnimationsLoop[i], "ActivateLoop" + (i+1), WrapMode.Loop);
		}
	}
	
	protected override void Update()
	{
		GenerateSyncEvents();
		ProcessSyncEvents();
		
		if (Flip)
		{
			gameObject.transform.localRotation = Quaternion.Euler(0, 0, 0);	
		}
		
		if (_timerStarted)
		{
			// While _timeNextLap is above _timerEndedLaps, each lap shortens the interval by
			// _diminutionLap. Example: 2 with a step of 0.5 and a floor of 1 goes 2, 1.5, 1, then
			// stays at 1.
			if (Time.time - _timeBetweenLap  >= _timeNextLap)
			{
				if (_timeNextLap > _timerEndedLaps)
					_timeNextLap-= _diminutionLap;
				
				_timeBetweenLap  = Time.time;
				
				if (TimerSound != string.Empty)
				{
                    if (AnimationLoop != null && AnimationLoopOff != null)
                    {
                        // Each lap alternates between the final loop clip and "LoopingOff".
                        if (_animationController.CurrentlyPlayingAnimationName == "ActivateLoop" + AnimationsActivate.Length)
                        {
							_animationController.Play("LoopingOff"); 
                        }
                        else
                        {
							_animationController.Play("ActivateLoop" + AnimationsActivate.Length); 
                        }
                    }

					_soundController.PlaySound(TimerSound, gameObject.transform, -1, true, 1.0f);
				}
			}
		}
	}
	
	protected override void ProcessSyncEvent(SyncEvent receivedEvent)
	{
		if (receivedEvent.Type == SyncEvent.EventType.TriggerUpdate)
		{
			TriggerUpdate_SyncEvent triggerUpdateEvent = new TriggerUpdate_SyncEvent(receivedEvent);
			// An update that reaches NbInteractionsNeeded plays nothing here; the Trigger event
			// handles full activation.
			if (triggerUpdateEvent.NbInteractions != NbInteractionsNeeded)
			{
				if (triggerUpdateEvent.NbInteractions != 0)
				{
					// Example: going from 1 to 2 crossfades "Activate2", and going from 2 to 1
					// crossfades "Deactivate2". The loop for the new count is queued afterwards.
					// Counts beyond an array's length skip that clip.
					if (triggerUpdateEvent.NbInteractions > _currentActivationCount)
					{
						if (triggerUpdateEvent.NbInteractions <= AnimationsActivate.Length)
							_animationController.CrossFade("Activate"+triggerUpdateEvent.NbInteractions, 0.2f);
					}
					else
					{
						if (_currentActivationCount <= AnimationsDeactivate.Length)
							_animationController.CrossFade("Deactivate"+_currentActivationCount, 0.2f);
					}
					
					if (triggerUpdateEvent.NbInteractions <= AnimationsLoop.Length)
						_animationController.CrossFadeQueued("ActivateLoop"+triggerUpdateEvent.NbInteractions, 0.2f);
				}
				else
				{
					// Dropping to zero always plays Deactivate1, then queues "Reset".
					_animationController.CrossFade("Deactivate"+1, 0.2f);
					_animationController.CrossFadeQueued("Reset", 0.2f);
				}
			}
			
			// Recorded even when the count equals NbInteractionsNeeded.
			_currentActivationCount = triggerUpdateEvent.NbInteractions;
		}
		
		if (receivedEvent.Type == SyncEvent.EventType.Trigger)
		{
			Trigger_SyncEvent triggerEvent = new Trigger_SyncEvent(receivedEvent);
	        _success = triggerEvent.Success;
			
			if (triggerEvent.Activate)
			{
				// Full activation sets the count to the target, so a later update is compared
				// against it.
				_currentActivationCount = NbInteractionsNeeded;
				
	            if (!_active)
	            {
					_active = true;
					_triggeredByID = triggerEvent.TriggeredByID;
					
					//Play the animation
					_animationController.CrossFade("Activate"+AnimationsActivate.Length, 0.2f);
					// Full activation uses the last activate clip and its matching loop.
					_animationController.CrossFadeQueued("ActivateLoop"+AnimationsActivate.Length, 0.2f);
					
					OnActivation(triggerEvent.TriggerTime);
	                if (DisabledAfterActivation)
	                {   
	                    // Destruction happens after OnActivation has run.
	                    Destroy(gameObject);
	                }
				}
			}
			else if (!triggerEvent.Activate)
			{
				// Any deactivation resets the count, even if the trigger was already inactive.
				_currentActivationCount = 0;
				if (_active)
				{
					_active = false; 
					_triggeredByID = string.Empty;
					
					//Stop the animation
					if (_particlesController!=null && !string.IsNullOrEmpty(ActivatedFX))
			            _particlesController.StopParticles(ActivatedFX, transform, -1);
	                
				
	                OnDeactivation();
				}
			}
		}
	}
}
