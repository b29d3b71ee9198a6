/*
 * Plays queued animation clips one after another on this object's Animation. Presenters enqueue
 * clip names. On each Update with no clip in progress, a coroutine dequeues the next name,
 * cross-fades to it and restarts a matching sound if one exists. It then broadcasts
 * PlayGlobalParticleVFX with the clip name and waits the clip's length before allowing the next.
 * With Loop wrap mode, the last clip keeps repeating while the queue is empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GlobalInteractionAnimationState : MonoBehaviour
{
	protected Animation _animation;
	protected ParticlesController _particlesController;
	protected SoundController _soundController;
    /// <summary>
    /// Prepended to each clip name to form the sound name looked up for that clip.
    /// </summary>
    public string SoundPlayedWithAnimationPrefix = "PF_SFX_NPC_EVT_ForestGuard01_";
	
	public bool DebugAllowed = false;
	
	private string _currentAnimationPlaying = string.Empty;
	private string _currentSoundPlaying = string.Empty;
	
	private Queue<string> _listOfAnimationsToPlay = new Queue<string>();
	/// <summary>
	/// Cleared while a clip plays and set again after its length has passed, so only one queued
	/// clip plays at a time.
	/// </summary>
	private bool _readyToPlayNextAnimation = true;
	
	private int _animationBankIndex = 0;
	
	private string _lastAnimationToBeQueued = string.Empty;
	
	public void Start()
	{
		_particlesController = GetComponent<ParticlesController>();
		_soundController = GetComponent<SoundController>();
		
		_animation = GetComponent<Animation>(); 
		
		// Loop keeps the current clip repeating until the next queued clip replaces it.
		_animation.wrapMode = WrapMode.Loop;
	}
	
	public void Update()
	{
		if( _readyToPlayNextAnimation)
		{
			// Started every frame while the gate is open; the coroutine ends at once when the
			// queue is empty.
			StartCoroutine( QueueAnimations() );
		}
	}
	
	/// <summary>
	/// Not read by the playback code in this class.
	/// </summary>
	public int AnimationBankIndex
	{
		get{return _animationBankIndex;}
		set{_animationBankIndex = value;}
	}
	
	public string LastAnimationToBeQueued
	{
		get{return _lastAnimationToBeQueued;}
		set{_lastAnimationToBeQueued = value;}
	}
	
	public string CurrentAnimationPlaying
	{
		get{return _currentAnimationPlaying;}
	}
	
	/// <summary>
	/// Drops a name equal to the last enqueued one: A,A,B queues A,B, while A,B,A queues all three.
	/// </summary>
	public void AddAnimationToTheQueue(string animationToQueue)
	{
		if(_lastAnimationToBeQueued != animationToQueue)
		{
			_lastAnimationToBeQueued = animationToQueue;
			_listOfAnimationsToPlay.Enqueue(animationToQueue);
		}
	}
	
	private IEnumerator QueueAnimations()
	{
		if( _listOfAnimationsToPlay.Count > 0 )
		{
			_readyToPlayNextAnimation = false;
			_currentAnimationPlaying = _listOfAnimationsToPlay.Dequeue();
			
			_animation.CrossFade(_currentAnimationPlaying, 0.3f);
			
			_currentSoundPlaying = SoundPlayedWithAnimationPrefix + _currentAnimationPlaying;
			
			// All sound stops even when the new clip has no sound of its own.
			_soundController.StopAllSound();
			
			if(_soundController.HasSfx(_currentSoundPlaying))
			{
				_soundController.PlaySound(_currentSoundPlaying, transform, -1, true, 1.0f);
			}
			
			// The clip must exist on the Animation component; its length is how long the next
			// queued clip waits.
			float animationLength = _animation.GetClip(_currentAnimationPlaying).length;
			
			// Presenters on this object and its children receive the clip name and decide whether
			// to play effects.
			BroadCastGlobalEventParticles();
			
			
			yield return new WaitForSeconds( animationLength );
			_readyToPlayNextAnimation = true;
		}
	}
	
	private void BroadCastGlobalEventParticles()
	{
		BroadcastMessage("PlayGlobalParticleVFX", _currentAnimationPlaying ,SendMessageOptions.DontRequireReceiver );
	}
}
