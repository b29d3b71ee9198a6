/*
 * Wraps a set of registered Unity Animation components so that each play, cross-fade, stop and
 * per-state setter goes to all of them, while queries read only the first one. It tracks the
 * current clip name, a single queued clip and a list of queued cross-fades, which Update starts
 * once the current clip stops. Requesting a clip that is already playing cross-fades to an "ALT_"
 * twin of the same clip, so the clip restarts. On objects without an AvatarController it disables
 * animation off-screen once the clip ends, and re-enables it on visibility or a new request.
 * Animation events are routed here to sounds, particles and broadcast messages.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationController : MonoBehaviour
{
	/// <summary>
	/// -1 means unset; PlayCallbackSound uses this volume only when it is not -1 and no explicit
	/// volume was passed.
	/// </summary>
	public float GlobalAnimationVolume = -1;
	/// <summary>
	/// Copy of the last value given to CurrentlyPlayingAnimationName, written even when the name
	/// did not change.
	/// </summary>
	public string CurrentAnimationDebug;
		
	/// <summary>
	/// Every fan-out call targets each entry, but GetTime, GetSpeed, GetLength, GetClip and
	/// CrossFade's replay check read only element 0, so registration order matters.
	/// </summary>
	private List<Animation> _registeredAnimationsList = new List<Animation>();
	/// <summary>
	/// Read only by AnimationClipExists and GetClipCount; Play and CrossFade validate against the
	/// Animation components instead.
	/// </summary>
	private List<AnimationClip> _addedAnimationClipsList = new List<AnimationClip>();
	private string _currentlyPlayingAnimationName = string.Empty;
	private ICallbackInterpreter _callbackInterpreter;
	private SoundController _soundController;
	
	private bool _active = true;
	/// <summary>
	/// True when Awake finds no AvatarController; it enables the off-screen deactivation in Update
	/// and the reactivation in Play and CrossFade.
	/// </summary>
	private bool _manageAnimationClipping;
	private bool _onScreen;
	/// <summary>
	/// Set by IsPlaying(name, ignoreLoop) and kept for every later IsPlaying call, including the
	/// ones in Update.
	/// </summary>
	private bool _ignoreLoopAnimationWhenTransitioning;
	
	/// <summary>
	/// Clip time sampled in the previous Update, used to detect a loop wrap; Play and CrossFade
	/// reset it to -1 so the first comparison cannot see one.
	/// </summary>
	private float _prevAnimTime = -1;
	/// <summary>
	/// Single pending clip: a later PlayQueued or two-argument CrossFadeQueued overwrites it, and
	/// Play, Pause and CrossFade clear it.
	/// </summary>
	private string _queuedAnimationName;
	
	//config
	private WrapMode _wrapMode;
	private bool _animatePhysics;
	private bool _isEnabled;
	private bool _isPlayAutomatically;
	private string _tag;
	private string _name;
	
	/// <summary>
	/// 0 makes Update start the queued clip with Play instead of CrossFade.
	/// </summary>
	private float _queuedAnimFadeTime;
	private float _animFadeTime;
	/// <summary>
	/// Blocks Play and CrossFade, but not Pause.
	/// </summary>
	private bool _lockAnimation = false;
	
	/// <summary>
	/// Maps a clip name to its "ALT_" twin, filled by CrossFade; IsPlaying checks both names.
	/// </summary>
	private Dictionary<string, string> _alternateAnimationNames = new Dictionary<string, string>();
	
	private float _globalSpeedFactor = 1;
	/// <summary>
	/// FIFO of names; Update starts at most one per frame with a 0.3 second fade.
	/// </summary>
	private List<string> _crossFadeQueuedAnimationClips = new List<string>();
	ParticlesController _particlesControllerComponent = null;

	/// <summary>
	/// Looked up on first use and cached for later reads.
	/// </summary>
	private ParticlesController _particlesController
	{
		get
		{
			if (_particlesControllerComponent == null)
			{
				_particlesControllerComponent = GetComponent<ParticlesController>();
			}
			return _particlesControllerComponent;
		}
	}

	public float AnimFadeTime
	{
		get {return _animFadeTime;}
	}
	
	public bool LockAnimation
	{
		get { return _lockAnimation; }
		set { _lockAnimation = value; }
	}

	public string CurrentlyPlayingAnimationName
	{
		get { return _currentlyPlayingAnimationName; }
		set {
			// Only a real name change stops looping sounds tagged with this instance id and tells
			// the particles controller.
			if (_currentlyPlayingAnimationName != value)
			{
				//if getting a new clip name, reset the particles and sound
				_currentlyPlayingAnimationName = value;

				if (_soundController)
				{
					_soundController.StopLoopingSoundByAnimID(GetInstanceID());
				}

				if (_particlesController)
				{
					_particlesController.AnimationChanged();
				}
			}
			CurrentAnimationDebug = string.Copy(value);
		}
	}

	/// <summary>
	/// These setters store the value and push it to the animations registered at that moment;
	/// animations registered later do not receive it.
	/// </summary>
	public WrapMode wrapMode
	{
		set
		{
			_wrapMode = value;
			_registeredAnimationsList.ForEach((anim)=> anim.wrapMode = _wrapMode);
		}
		get
		{
			return _wrapMode;
		}
	}
	
	public bool animatePhysics
	{
		set
		{
			_animatePhysics = value;
			_registeredAnimationsList.ForEach((anim) => anim.animatePhysics = _animatePhysics);
		}
		get
		{
			return _animatePhysics;
		}
	}
		
	/// <summary>
	/// Declared on this class, so through an AnimationController reference it toggles the
	/// registered Animation components rather than this behaviour.
	/// </summary>
	public bool enabled
	{
		set
		{
			_isEnabled = value;
			_registeredAnimationsList.ForEach((anim)=>anim.enabled = _isEnabled);
		}
		get
		{
			return _isEnabled;
		}
	}
	
	public bool playAutomatically
	{
		set
		{
			_isPlayAutomatically = value;
			_registeredAnimationsList.ForEach((anim)=>anim.playAutomatically = _isPlayAutomatically);
		}
		get
		{
			return _isPlayAutomatically;
		}
	}
	
	/// <summary>
	/// Not applied to existing speeds; it takes effect on the next SetSpeed call.
	/// </summary>
	public float GlobalSpeedFactor
	{
		set
		{
			_globalSpeedFactor = value;
		}
		get
		{
			return _globalSpeedFactor;
		}
	}

	/// <summary>
	/// Stores the name for log messages only; the GameObject is not renamed.
	/// </summary>
	public string name
	{
		set
		{
			_name = value;
		}
		get
		{
			return _name;
		}
	}

	public string tag
	{
		get
		{
			return _tag;
		}
		set
		{
			_tag = value;
			_registeredAnimationsList.ForEach((anim)=> anim.tag = _tag);
		}
	}

	/// <summary>
	/// Collects the named state from each registered animation that has it; the list is empty when
	/// none do.
	/// </summary>
	public List<AnimationState> this[string aName]
	{
		get
		{
			List<AnimationState> result = new List<AnimationState>();
			foreach(Animation iterAnim in _registeredAnimationsList)
			{
				if ( iterAnim[aName] != null )
					result.Add(iterAnim[aName]);
			}
			return result;
		}
	}

	void Awake ()
	{
		wrapMode = WrapMode.Default;
		animatePhysics= false;
		enabled = true;
		// Captures the GameObject's name before any later assignment to this class's name
		// property.
		name = this.gameObject.name;
		playAutomatically = true;

		_soundController = GetComponent<SoundController>();
		_callbackInterpreter = GetComponent<ICallbackInterpreter>();
		
		// if we don't have an avatar controller we: attached this component
		// to a non-avatar asset animations (e.g. A doors and object) -> to free memory we must find the object renderer 
		// and clip it based on its visibility
		if(GetComponent<AvatarController>() == null)
			_manageAnimationClipping = true;
	}
	
	void Start ()
	{
		// Clipping management applies only to objects without an AvatarController.
		GameFlow.Manager.ValidateKinematicRigidbody(gameObject);
		
		if(_manageAnimationClipping)
		{
			// this parts is used to clip animation on assets
			Renderer renderer = this.GetComponentInChildren<Renderer>();
			// A RenderController is attached only when the renderer sits on a child, and only
			// once, with NotifyTo pointing back here.
			if(renderer != null && renderer.gameObject != this.gameObject)
			{
				if(!renderer.GetComponent<RenderController>())
				{
					RenderController controller = (RenderController)renderer.gameObject.AddComponent(typeof(RenderController));
					controller.NotifyTo = this.gameObject;
				}
			}
		}
	}
	
	void Update()
	{
		if(CurrentlyPlayingAnimationName != null)
		{
			// Once the current clip has stopped, a queued clip starts: cross-faded when its fade
			// time is positive, played plainly otherwise.
			if (!IsPlaying(CurrentlyPlayingAnimationName) &&  _queuedAnimationName != null)
			{
				if(_queuedAnimFadeTime > 0)
				{
					CrossFade(_queuedAnimationName, _queuedAnimFadeTime);					
				}
				else
				{
					Play(_queuedAnimationName);		
					_animFadeTime = 0.0f;
				}
				
				// When the queued clip became current, record its fade time and reapply its speed
				// through SetSpeed.
				if(CurrentlyPlayingAnimationName == _queuedAnimationName)
				{
					_animFadeTime = _queuedAnimFadeTime;
					SetSpeed(CurrentlyPlayingAnimationName, GetSpeed(CurrentlyPlayingAnimationName));
				}
				// Cleared whether or not the request was accepted, so a rejected queued clip is
				// not retried.
				_queuedAnimationName = null;
			}

			if ( _crossFadeQueuedAnimationClips.Count > 0 && IsPlaying(CurrentlyPlayingAnimationName) == false)
			{
				// Queued entries always use a fixed 0.3 second fade.
				CrossFade(_crossFadeQueuedAnimationClips[0], 0.3f);
				_crossFadeQueuedAnimationClips.RemoveAt(0);
			}
		}
		
		if(_registeredAnimationsList.Count > 0 && string.IsNullOrEmpty(_currentlyPlayingAnimationName))
		if(_registeredAnimationsList[0].clip != null)
		{
			// Adopts the first animation's default clip when no name is set yet; writing the field
			// directly skips the sound and particle reset in the property setter.
			_currentlyPlayingAnimationName = _registeredAnimationsList[0].clip.name;
		}
		
		
		if(_registeredAnimationsList.Count > 0 && _manageAnimationClipping)
		{
			if(!_onScreen && _active && !string.IsNullOrEmpty(_currentlyPlayingAnimationName))
			{
				// when an animation is done it should deactivate itself and the animated model
				// it is an optimization managed by this same controller
				if(!IsPlaying(_currentlyPlayingAnimationName) || GetTime(_currentlyPlayingAnimationName) < _prevAnimTime ||  GetTime(_currentlyPlayingAnimationName) > GetLength(_currentlyPlayingAnimationName))
				{
					_active = false;
					SetActiveAnimation(_active);
				}
			}
			
			if(_active && !string.IsNullOrEmpty(_currentlyPlayingAnimationName))
			{
				// Time is tracked only while active, so the wrap check compares against the last
				// active frame.
				_prevAnimTime = GetTime(_currentlyPlayingAnimationName);
			}
		}
	}
	
	public void RemoveClip (AnimationClip aClip)
	{
		// Presence is checked by clip name, while removal from the list is by reference.
		if(AnimationClipExists(aClip.name)) /// only remove clip if it is there
		{
			_addedAnimationClipsList.Remove(aClip);
			foreach(Animation iterAnim in _registeredAnimationsList)
			{
				iterAnim.RemoveClip(aClip);
			}
		}
		else
		{
			GameFlow.Log("RemoveClip(" + name + " " + aClip.name +") : AnimationClip not present");
		}
	}
	
	public void AddClip(AnimationClip aClip, string aName, int aFirstFrane, int aLastFrame, bool aAddLoopFrame)
	{
		// The duplicate check uses the clip's own name, not aName.
		if(!AnimationClipExists(aClip.name)) /// don't add clip twice
		{
			_addedAnimationClipsList.Add(aClip);
			foreach(Animation iterAnim in _registeredAnimationsList)
			{
				iterAnim.AddClip(aClip, aName, aFirstFrane, aLastFrame, aAddLoopFrame);
			}
		}
		else
		{
			GameFlow.Log("AddClip : AnimationClip already added");
		}
	}
	
	/// <summary>
	/// Adds without a duplicate check, which lets CrossFade register the same clip again under its
	/// "ALT_" name.
	/// </summary>
	public void AddClip(AnimationClip aClip, string aName)
	{
		_addedAnimationClipsList.Add(aClip);
		foreach(Animation iterAnim in _registeredAnimationsList)
		{
			iterAnim.AddClip(aClip, aName);
		}
	}

	public bool AddAnim(string animClipName, string animName, WrapMode wrapMode)
	{
		if (!string.IsNullOrEmpty(animClipName))
		{
			// Fetches the clip from the animation bank by name; a null result makes the other
			// overload return false.
			return AddAnim(GameFlow.AnimationBankManager.GetBankObject(animClipName), animName, wrapMode);
		}
		return false;
	}

	public bool AddAnim(AnimationClip animClip, string animName, WrapMode wrapMode = WrapMode.Default)
	{
		if (animClip != null && !string.IsNullOrEmpty(animName))
		{
			AddClip (animClip, animName);
			// Applied after AddClip, so it reaches each animation that now holds the state.
			SetWrapMode(animName, wrapMode);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Each per-state setter below changes only the registered animations that have a state named
	/// aName; the others are skipped silently.
	/// </summary>
	public void SetTime(string aName, float aFloat)
	{
		_registeredAnimationsList.ForEach((anim) =>
		{
			if (anim[aName] != null)
				anim[aName].time = aFloat;
		});
	}

	public void SetNormalizedTime(string aName, float aFloat)
	{
		_registeredAnimationsList.ForEach((anim) =>
		{
			if (anim[aName] != null) 
				anim[aName].normalizedTime = aFloat;
		});
	}

	public void SetSpeed(string aName, float aFloat)
	{
		_registeredAnimationsList.ForEach((anim) =>
		{
			if (anim[aName] != null) 
				anim[aName].speed = aFloat * _globalSpeedFactor;
		});
	}

	public void SetEnable(string aName, bool aBool)
	{
		_registeredAnimationsList.ForEach((anim) =>
		{
			if (anim[aName] != null) 
				anim[aName].enabled = aBool; 
		});
	}

	public void SetWeight(string aName, float aFloat)
	{
		_registeredAnimationsList.ForEach((anim) =>
		{
			if (anim[aName] != null) anim[aName].weight = aFloat; 
		});
	}

	public void SetWrapMode(string aName, WrapMode aWrapMode)
	{
		_registeredAnimationsList.ForEach((anim) =>
		{
			if (anim[aName] != null) anim[aName].wrapMode = aWrapMode; 
		});
	}

	public void SetNormalizedSpeed(string aName, float aFloat)
	{
		_registeredAnimationsList.ForEach((anim) =>
		{
			if (anim[aName] != null) anim[aName].normalizedSpeed = aFloat; 
		});
	}

	public void SetLayer(string aName, int aInt)
	{
		_registeredAnimationsList.ForEach((anim) =>
		{
			if (anim[aName] != null) anim[aName].layer = aInt; 
		});
	}

	public void SetBlendMode(string aName, AnimationBlendMode aBlendMode)
	{
		_registeredAnimationsList.ForEach((anim) =>
		{
			if (anim[aName] != null) anim[aName].blendMode = aBlendMode; 
		});
	}

	public void AddMixingTransform(string aName, Transform aMix, bool aIsRecursive)
	{
		_registeredAnimationsList.ForEach((anim) =>
		{
			if (anim[aName] != null) anim[aName].AddMixingTransform(aMix, aIsRecursive); 
		});
	}

	public float GetTime(string aName)
	{
		// A null or empty name returns 0 without logging; with no registered animation it logs an
		// error and returns 0.
		if(!string.IsNullOrEmpty(aName))
		{
			if(_registeredAnimationsList.Count > 0)
				return _registeredAnimationsList[0][aName].time;
		
			GameFlow.LogError("AnimationController : GetTime(" + name + " " + aName + ") : No registered animation to query");
		}
		return 0.0f;
	}

	public float GetSpeed(string aName)
	{
		// Returns 0 when there is no registered animation or the first one lacks the state.
		if(_registeredAnimationsList.Count > 0 && _registeredAnimationsList[0][aName] != null)
			return _registeredAnimationsList[0][aName].speed;

		return 0.0f;
	}

	public float GetLength(string aName)
	{
		if(!string.IsNullOrEmpty(aName))
		{
			if(_registeredAnimationsList.Count > 0)
				return _registeredAnimationsList[0][aName].length;
			
			GameFlow.LogError("AnimationController : GetLength(" + aName + ") : No registered animation to query");
		}
		
		return 0.0f;
	}

	public void SetActiveAnimation(bool active)
	{
		// Sets Animation.enabled directly without updating _isEnabled, so the enabled getter can
		// differ from the components.
		_registeredAnimationsList.ForEach((anim) => anim.enabled = active);
	}

	public void Stop()
	{
		_registeredAnimationsList.ForEach((anim) => anim.Stop());
	}

	public void Stop(string aName)
	{
		_registeredAnimationsList.ForEach((anim) => anim.Stop(aName));
	}

	public void Rewind(string aName)
	{
		_registeredAnimationsList.ForEach((anim) => anim.Rewind(aName));
	}

	public void Rewind()
	{
		_registeredAnimationsList.ForEach((anim) => anim.Rewind());
	}
	
	/// <summary>
	/// Returns true only if every registered animation has the state and is playing it; a state at
	/// or past its length counts as stopped unless it loops and loop-ignoring is off. With no
	/// registered animations the loop is skipped and the result is true.
	/// </summary>
	bool IsAnimReallyPlaying(string name, bool alt)
	{
		string animationName = name;
		// In alt mode the name is swapped for its "ALT_" twin, and a name without a twin returns
		// false.
		if(alt) // check the alternate animation
		{
			if(_alternateAnimationNames.ContainsKey(name))
			{
				animationName = _alternateAnimationNames[name];
			}
			else
			{			
				return false; // maybe our animation doesn't have an alternative, the alt is for realignment only
			}
		}
		
		for(int n = 0; n < _registeredAnimationsList.Count; ++n)
		{
			Animation anim = _registeredAnimationsList[n];
			if(anim[animationName])
			{
				if(!anim.IsPlaying(animationName))
					return false;
				else
				{
					// in the case an animation reach the end
					if(anim[animationName].time >= anim[animationName].length)
					{
						if(anim[animationName].wrapMode != WrapMode.Loop || _ignoreLoopAnimationWhenTransitioning)// and it is not a looping animation we are not "playing"
						{
							return false;
						}
					}
				}
			}
			else
				return false;
		}
		
		return true;
	}
	
	public bool IsCurrentlyPlayingName(string animName)
    {
        // Removes every "ALT_" so that a replayed twin matches its base name. Example: "ALT_Walk"
        // becomes "Walk".
        string name = _currentlyPlayingAnimationName.Replace("ALT_", string.Empty);
        return name == animName;
    }
	
	public bool IsPlaying(string name)
	{
		// True if either the clip itself or its "ALT_" twin is playing.
		return IsAnimReallyPlaying(name, false) || IsAnimReallyPlaying(name, true);
	}

	public bool IsPlaying(string name, bool ignoreLoop)
	{
		_ignoreLoopAnimationWhenTransitioning = ignoreLoop;
		return IsPlaying(name);
	}

	public bool IsAnimQueued()
	{
		return !string.IsNullOrEmpty(_queuedAnimationName);
	}

	public bool IsQueued(string name)
	{
		return _queuedAnimationName == name;
	}
	
	/// <summary>
	/// Also returns false when the clip is already playing.
	/// </summary>
	public bool PlayIfNotPlaying(string aAnimName)
	{
        bool played = false;

        if(!IsPlaying(aAnimName))
        {
            played = Play( aAnimName );
        }

        return ( played );
	}
	
	public bool Play(string aAnimName)
	{
		// Rejected when locked or when no registered animation holds the clip.
		if(!_lockAnimation && ValidateAnimationRequest(aAnimName))
		{
			if(_manageAnimationClipping)
			{
				_active = true;
				SetActiveAnimation(_active);
				_prevAnimTime = -1.0f;
				
				Stop();
			}
			
			// Assigning through the property resets looping sounds and particles before all sounds
			// are stopped.
			CurrentlyPlayingAnimationName = aAnimName;
			_queuedAnimationName = null;
			
			if(_soundController != null)
			{
				_soundController.StopAllSound();
			}
			
			// stop & play all registered animations associated by this animator
			foreach(Animation iterAnim in _registeredAnimationsList)
			{
				// Stops at the first animation whose Play fails and returns false; animations
				// handled before it keep the new clip.
				if(!iterAnim.Play(aAnimName, PlayMode.StopAll))
					return false;
			}
			
			// Reapplies the current speed through SetSpeed so the global factor is multiplied in.
			// Example: state speed 1 with a factor of 2 becomes 2.
			SetSpeed(CurrentlyPlayingAnimationName, GetSpeed(CurrentlyPlayingAnimationName));
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Runs the same start sequence as Play, but skips the lock check, clip validation and the
	/// off-screen reactivation.
	/// </summary>
	public bool Pause(string aAnimName)
	{
		CurrentlyPlayingAnimationName = aAnimName;
		_queuedAnimationName = null;
		
		if(_soundController != null)
		{
			_soundController.StopAllSound();
		}
		
		// stop & play all registered animations associated by this animator
		foreach(Animation iterAnim in _registeredAnimationsList)
		{
			if(!iterAnim.Play(aAnimName, PlayMode.StopAll))
				return false;
		}
		
		SetSpeed(CurrentlyPlayingAnimationName, GetSpeed(CurrentlyPlayingAnimationName));

		return true;
	}

	public void CrossFade(string name, float fadeLength = 0.3f)
	{
		string playName = name;

		// Validation uses the base name, even if the fade is redirected to the twin.
		if ( !_lockAnimation && ValidateAnimationRequest( playName ))
		{
			if(_manageAnimationClipping)
			{
				_active = true;
				SetActiveAnimation(_active);
				_prevAnimTime = -1.0f;
			}
			
			// If the animation is already playing a transition to the same type of animation is requested start the animation from the beginning
			if(_registeredAnimationsList[0].IsPlaying(name))
			{
				AnimationClip clip = null;
				
				string altName = "ALT_" + name;
				if(!_alternateAnimationNames.ContainsKey(name))
				{
					_alternateAnimationNames.Add(name, altName);
				}
				playName = altName;
				
				// The twin is created once from the original clip, and the original's wrap mode is
				// copied onto it in the first animation.
				if(_registeredAnimationsList[0][altName] == null)
				{// unless we don't have it
					clip = _registeredAnimationsList[0][name].clip;
					
					AddClip(clip, altName);
					
					_registeredAnimationsList[0][altName].wrapMode = _registeredAnimationsList[0][name].wrapMode;
				}
			}
			
			CurrentlyPlayingAnimationName = playName;
			
			if(_soundController != null)
			{
				_soundController.StopAllSound();
			}
			
			_animFadeTime = fadeLength;
			_queuedAnimationName = null;
			
			// cross fade all registered animations associated by this animator
			_registeredAnimationsList.ForEach((anim) => anim.CrossFade(playName, fadeLength, PlayMode.StopAll));

			SetSpeed(CurrentlyPlayingAnimationName, GetSpeed(CurrentlyPlayingAnimationName));
		}
	}

	/// <summary>
	/// Single slot: a new call replaces any pending name and fade.
	/// </summary>
	public void CrossFadeQueued(string aName, float aFadeLength)
	{
		_queuedAnimationName = aName;
		_queuedAnimFadeTime = aFadeLength;
	}

	/// <summary>
	/// Appended to the FIFO list that Update consumes with a 0.3 second fade.
	/// </summary>
	public void CrossFadeQueued(string aName)
	{
		_crossFadeQueuedAnimationClips.Add( aName );	
	}
	
	public void PlayQueued(string aName)
	{
		_queuedAnimationName = aName;
		_queuedAnimFadeTime = 0.0f;
	}
	
	private bool ValidateAnimationRequest(string animationName)
	{	
		// Valid when any registered animation holds a clip of that name.
		return AnimationClipAdded(animationName);
	}
	
	public int GetClipCount()
	{
		return _addedAnimationClipsList.Count;
	}

	public void Sample()
	{
		_registeredAnimationsList.ForEach((anim) => anim.Sample());
	}

	public void Blend(string aName, float aTargetWeight, float aFadeLength)
	{
		_registeredAnimationsList.ForEach((anim) => anim.Blend(aName, aTargetWeight, aFadeLength));
	}

	public void SyncLayer(int aLayer)
	{
		_registeredAnimationsList.ForEach((anim) => anim.SyncLayer(aLayer));
	}

	public void AddEndAnimCallback(AnimationClip clip, string endAnimCallback)
	{
		// Adds the event to the clip asset itself, so every Animation using the clip fires it, and
		// each call adds another event.
		AnimationEvent clipEvent = new AnimationEvent();
		clipEvent.time = clip.length;
		clipEvent.functionName = endAnimCallback;
		// DontRequireReceiver avoids an error when no component defines the function.
		clipEvent.messageOptions = SendMessageOptions.DontRequireReceiver;
		
		clip.AddEvent(clipEvent);
	}

	public void PlayCallbackSound(AnimationEvent animEvent)
	{
		PlayCallbackSound(animEvent, -1);
	}

	public void PlayCallbackSound(AnimationEvent animEvent, float soundVolume)
	{
		if ( _soundController != null )
		{
			// The event string is swapped for the interpreter's associated asset name only when
			// the sound controller has that sfx.
			string soundID = animEvent.stringParameter;
			
			if ( _callbackInterpreter != null )
			{
				string associatedAssetName = _callbackInterpreter.GetAssociatedAssetName( soundID );
				
				if ( _soundController.HasSfx( associatedAssetName ) )
				{
					soundID = associatedAssetName;
				}
			}

			// evaluate for avatar use
			SlaveController slaveController = GetComponent<SlaveController>();
			// Priority order: morph form (chicken sound mapping), talk voice-over (gender and
			// underwater suffix), explicit volume, global volume, then the default.
			if (slaveController != null && slaveController.AvatarMorphForm != null)
			{
				_soundController.PlaySound(GetAppropriateMorphTalk(soundID), transform, GetInstanceID(), true, 1);
			}
			else if (animEvent.stringParameter.Contains("PF_VO_Talk"))
			{
				_soundController.PlaySound(GetAppropriateMonkeyTalkVO(soundID), transform, GetInstanceID(), true, 1, soundVolume);
			}
			else if (soundVolume != -1)
			{
				_soundController.PlaySound(soundID, transform, GetInstanceID(), true, 1, soundVolume);
			}
			else if (GlobalAnimationVolume != -1)
			{
				_soundController.PlaySound(soundID, transform, GetInstanceID(), true, 1, GlobalAnimationVolume);
			}
			else
			{
				_soundController.PlaySound(soundID, transform, GetInstanceID(), true, 1);
			}
		}
	}

	public void PlayCallbackParticles(AnimationEvent animEvent)
	{
		// Stop events only take effect for "FX_Run".
		if (animEvent.functionName == "StopCallbackParticles")
		{
			if (animEvent.stringParameter == "FX_Run")
			{
				StopCallbackParticles (animEvent);
			}
		}
		else
		{
			string effectID = animEvent.stringParameter;

			if ( _callbackInterpreter != null )
			{
				string associatedAssetName = _callbackInterpreter.GetAssociatedAssetName( effectID );

				if ( _particlesController != null && _particlesController.HasFx( associatedAssetName ) )
				{
					effectID = associatedAssetName;
				}
			}
			
			bool callbackHandled = false;

			// determine if we have a custom callback handler, e.g., for multiples
			Component[] scripts = GetComponents<MonoBehaviour>();

			// Only the first IParticleCallbackHandler is consulted; if it returns false, the
			// default path below still runs.
			foreach ( Component script in scripts )
			{
				if ( script is IParticleCallbackHandler )
				{
					callbackHandled = ((IParticleCallbackHandler)script).HandleParticleCallback( effectID, true );
					
					break;
				}
			}
			
			// otherwise, use the default particles controller
			if ( !callbackHandled )
			{
				if ( _particlesController != null )
				{
					_particlesController.PlayParticles(effectID, transform, GetInstanceID(), transform.position);				
				}
				else
				{
					// Without a particles controller, the event is forwarded as a message to this
					// object's components.
					SendMessage("OnPlayCallbackParticles", animEvent, SendMessageOptions.DontRequireReceiver);	
				}
			}
		}
	}
			
	public void StopCallbackParticles(AnimationEvent animEvent)
	{
		if ( _particlesController != null )
		{
			_particlesController.StopParticles(animEvent.stringParameter, transform, GetInstanceID());
		}
		else
		{
			SendMessage("OnStopCallbackParticles", animEvent, SendMessageOptions.DontRequireReceiver);
		}
	}

	// dispatch arbitrary go messages.
	// these are resolved on a per-gameobject basis.
	public void PlayCallbackAction(AnimationEvent animEvent)
	{
		// action id is map_index. retrieve it.
		int partitionIndex = animEvent.stringParameter.LastIndexOf("_");
		// Splits at the last underscore into method and action id. Example: "Open_Door_2" gives
		// method "Open_Door" and id 2.
		string method = animEvent.stringParameter.Substring(0, partitionIndex);
		int actionId = int.Parse(animEvent.stringParameter.Substring(partitionIndex+1));

		// BroadcastMessage reaches this object and all of its children.
		BroadcastMessage(method, actionId, SendMessageOptions.DontRequireReceiver);
	}

	public void UnregisterAnimation(Animation aAnim)
	{
		// Presence is checked by object name, while removal is by reference.
		if(_AnimationExists(aAnim))
		{
			_registeredAnimationsList.Remove(aAnim);
		}
		else
		{
			GameFlow.Log("UnregisterAnimation(" + aAnim.name + ") : Animation not registered");
		}
	}

	public void RegisterAnimation(Animation aAnim)
	{
		// Null is ignored, and an Animation whose object name is already registered is rejected.
		if(aAnim != null && !_AnimationExists(aAnim))
		{
			_registeredAnimationsList.Add(aAnim);
		}
	}

	public void ResetAnimationList()
	{
		// Replaces both lists without stopping the animations that were registered.
		_registeredAnimationsList = new List<Animation>();
		_addedAnimationClipsList = new List<AnimationClip>();
	}

	private bool _AnimationExists(Animation aAnim)
	{
		foreach(Animation iterAnim in _registeredAnimationsList)
		{
			if(iterAnim.name == aAnim.name)
				return true;
		}
		return false;
	}

	public Animation GetAnimationByName(string aAnim)
	{
		foreach(Animation iterAnim in _registeredAnimationsList)
		{
			if(iterAnim.name == aAnim)
				return iterAnim;
		}
		return null;
	}

	public bool AnimationClipExists(string aName)
	{
		foreach(AnimationClip iterAnim in _addedAnimationClipsList)
		{
			if(iterAnim.name == aName)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Unlike AnimationClipExists, this asks the Animation components rather than the added-clip
	/// list.
	/// </summary>
	public bool AnimationClipAdded(string aName)
	{
		foreach(Animation iterAnim in _registeredAnimationsList)
		{
			if(iterAnim.GetClip(aName) != null)
				return true;
		}
		return false;
	}

	public bool IsAnimationAdded(string name)
	{
		try
		{
			return _registeredAnimationsList[0][name] != null;
		}
		catch(System.Exception)
		{
			return true;
		}
	}

	public AnimationClip GetClip(string name)
	{
		// Checks for the clip on the first animation, then returns its state's clip.
		return _registeredAnimationsList[0].GetClip(name) != null ? _registeredAnimationsList[0][name].clip : null;
	}
	
	public WrapMode GetWrapMode(string name)
	{
		return _registeredAnimationsList[0][name].wrapMode;
	}
	
	string GetAppropriateMonkeyTalkVO(string monkeyTalkTag)
	{
		// evaluate for appropriate monkeytalk
		SlaveController slaveController = GetComponent<SlaveController>();
		
		if (slaveController != null)
		{
			// Example: tag "PF_VO_Talk" for gender 0 underwater gives "PF_VO_Talk_Boy_UW".
			string suffix = slaveController.IsUnderwater() ? "_UW" : string.Empty;
			string gender = GameGlobals.Connection.ClientState.Player.Character.Gender == 0 ? "_Boy" : "_Girl";
			
			return monkeyTalkTag+gender+suffix;
		}
		
		return monkeyTalkTag;
	}
	
	string GetAppropriateMorphTalk(string monkeyTalkTag)
	{
		// chicken has unique talk sfxs
		if (monkeyTalkTag.Contains("Chicken"))
			return monkeyTalkTag;
		
		// chicken gets handed something else
		string choice = "PF_SFX_Chicken01_Idle";
		// Checks run in order, so a tag containing both "Happy" and "Sleep" maps to the Happy
		// sound; anything unmatched gets the Idle sound.
		if (monkeyTalkTag.Contains("Happy")) choice = "PF_SFX_Chicken01_Happy";
		else if (monkeyTalkTag.Contains("Sleep")) choice = "PF_SFX_Chicken01_Sleep";
		else if (monkeyTalkTag.Contains("Scratch") || monkeyTalkTag.Contains("Snif")) choice = "PF_SFX_Chicken01_Impatient";
		
		return choice;
	}
	
	void OnBecameVisible()
	{
		_onScreen = true;
		// Re-enables animation without resetting _prevAnimTime.
		if(!_active) // wasn't active
		{
			// activate animation
			_active = true;
			SetActiveAnimation(_active);
		}
	}
	
	void OnBecameInvisible()
	{
		_onScreen = false;
	}
}
