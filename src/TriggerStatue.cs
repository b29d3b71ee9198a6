/*
 * A cooperative statue arena, built on TriggerCoopController, that runs an intro, reacts to hurt
 * and interaction levels, and plays an outro on success or failure. Start registers the statue's
 * animations, gathers twelve target IDs and counts the configured camera zones. Update moves the
 * fog fade, fires the delayed outro, and fetches the player's InputController, which InputBlocked
 * needs. The intro and outro methods toggle _activated and block or unblock input. They also drive
 * music and particles. ProcessSyncEvent maps the network interaction count to particle stages, and
 * UpdateHurtLevel maps a 0–1 ratio to hurt animations and further particle stages.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("GameObjects/Trigger/TriggerStatue")]
public class TriggerStatue : TriggerCoopController
{
	/// <summary>
	/// Together with the inherited Target to Target08 IDs, these fill _objectIds in order;
	/// GetSwitchBase searches that list.
	/// </summary>
	[MQ] public int 		Target09LevelEditorID;
	[MQ] public int 		Target10LevelEditorID;
	[MQ] public int 		Target11LevelEditorID;
	[MQ] public int 		Target12LevelEditorID;
	[MQ] public int 		TargetReward01LevelEditorID;
	[MQ] public int 		TargetReward02LevelEditorID;
	[MQ] public int 		TargetReward03LevelEditorID;
	[MQ] public int 		TargetReward04LevelEditorID;

	public AnimationClip 	AnimationActivateIn; 
	public AnimationClip 	AnimationDestroy; 

	public AnimationClip 	HurtLevel01; 
	public AnimationClip 	HurtLevel01Loop; 
	public AnimationClip 	HurtLevel02; 
	public AnimationClip 	HurtLevel02Loop; 
	public AnimationClip 	HurtLevel03; 
	public AnimationClip 	HurtLevel03Loop; 

	public AnimationClip 	AnimationTriggerUpdateAnimation; 
	public BoxCollider		ActivationCollision; 

	protected MusicController	_musicController;
	protected ParticlesController _particleController; 

	protected InputController	_inputController;
	/// <summary>
	/// Name of the particle effect now playing, so that it can be faded before another one starts.
	/// </summary>
	protected string			_currentFXName;
	protected GameObject		_spawnObj; 
	protected bool				_succeeded; 
	protected bool 				_activated; 
	protected bool 				_fogInterpolationToBlack; 
	protected float				_fogInterpolation; 
	/// <summary>
	/// Last hurt level handled by UpdateHurtLevel; work is done only when the level changes.
	/// </summary>
	protected int				_previousFxRatio; 
	protected float				_activationRatio; 

	protected bool				_introDone; 
	protected float				_introStartTime; 
	protected int 				_currentIntroPhase; 
	protected float				_introTimeLimit; 
	protected string			_timerSound; 

	protected bool				_outroStarted; 
	protected float 			_outroStartTime; 
	protected float				_outroCutsceneLength; 
	protected float				_outroDelay; 

	public float				DelayBeforeCameraScript = 3.0f; 

	protected List<string> 		_objectIds = new List<string>(); 
	/// <summary>
	/// Ends as the number of non-empty CamZone names minus one, e.g. three named zones give 2 and
	/// none gives -1.
	/// </summary>
	protected int				_lastIntroCameraIndex = -1; 

	protected string			_exitReason = string.Empty; 
	
	/// <summary>
	/// _inputController is assigned only in Update, once GameFlow.Player exists, so this property
	/// needs that first.
	/// </summary>
	protected bool InputBlocked
	{
		get{ return _inputController.IsInputBlocked(); }
		set{ _inputController.BlockInput(value, this); }
	}

	public override void Start()
	{
		base.Start(); 

		_musicController = GameFlow.MusicController;
		_particleController = GetComponent<ParticlesController>(); 

		_animationController.AddAnim(AnimationActivateIn, "ActivateIn", WrapMode.ClampForever); 
		_animationController.AddAnim(AnimationDestroy, "Destroy", WrapMode.ClampForever); 

		_animationController.AddAnim(HurtLevel01, "Hurt01", WrapMode.ClampForever); 
	 	_animationController.AddAnim(HurtLevel01Loop, "Hurt01Loop", WrapMode.Loop); 
		_animationController.AddAnim(HurtLevel02, "Hurt02", WrapMode.ClampForever); 
	 	_animationController.AddAnim(HurtLevel02Loop, "Hurt02Loop", WrapMode.Loop); 
		_animationController.AddAnim(HurtLevel03, "Hurt03", WrapMode.ClampForever); 
	 	_animationController.AddAnim(HurtLevel03Loop, "Hurt03Loop", WrapMode.Loop); 

		_animationController.AddAnim(AnimationTriggerUpdateAnimation, "TriggerUpdate", WrapMode.ClampForever); 

		// Order matters: GetSwitchBase returns the first ArenaSwitchBase found along this list.
		_objectIds.Add(TargetLevelEditorID.ToString());
		_objectIds.Add(Target02LevelEditorID.ToString());
		_objectIds.Add(Target03LevelEditorID.ToString());
		_objectIds.Add(Target04LevelEditorID.ToString());
		_objectIds.Add(Target05LevelEditorID.ToString());
		_objectIds.Add(Target06LevelEditorID.ToString());
		_objectIds.Add(Target07LevelEditorID.ToString());
		_objectIds.Add(Target08LevelEditorID.ToString());
		_objectIds.Add(Target09LevelEditorID.ToString());
		_objectIds.Add(Target10LevelEditorID.ToString());
		_objectIds.Add(Target11LevelEditorID.ToString());
		_objectIds.Add(Target12LevelEditorID.ToString());
		
		_lastIntroCameraIndex = -1; 
		if(!string.IsNullOrEmpty(_cameraScript.CamZone1))
		{
			_lastIntroCameraIndex++; 
		}
		
		if(!string.IsNullOrEmpty(_cameraScript.CamZone2))
		{
			_lastIntroCameraIndex++; 
		}
		
		if(!string.IsNullOrEmpty(_cameraScript.CamZone3))
		{
			_lastIntroCameraIndex++; 
		}
		
		if(!string.IsNullOrEmpty(_cameraScript.CamZone4))
		{
			_lastIntroCameraIndex++; 
		}
		
		if(!string.IsNullOrEmpty(_cameraScript.CamZone5))
		{
			_lastIntroCameraIndex++; 
		}
		
		if(!string.IsNullOrEmpty(_cameraScript.CamZone6))
		{
			_lastIntroCameraIndex++; 
		}
		
		if(!string.IsNullOrEmpty(_cameraScript.CamZone7))
		{
			_lastIntroCameraIndex++; 
		}
		
		if(!string.IsNullOrEmpty(_cameraScript.CamZone8))
		{
			_lastIntroCameraIndex++; 
		}
		
		if(!string.IsNullOrEmpty(_cameraScript.CamZone9))
		{
			_lastIntroCameraIndex++; 
		}
		
		if(!string.IsNullOrEmpty(_cameraScript.CamZone10))
		{
			_lastIntroCameraIndex++; 
		}
		
		if(!string.IsNullOrEmpty(_cameraScript.CamZone11))
		{
			_lastIntroCameraIndex++; 
		}
		
		if(!string.IsNullOrEmpty(_cameraScript.CamZone12))
		{
			_lastIntroCameraIndex++; 
		}
		
		if(!string.IsNullOrEmpty(_cameraScript.CamZone13))
		{
			_lastIntroCameraIndex++; 
		}
		
		if(!string.IsNullOrEmpty(_cameraScript.CamZone14))
		{
			_lastIntroCameraIndex++; 
		}
		
		if(!string.IsNullOrEmpty(_cameraScript.CamZone15))
		{
			_lastIntroCameraIndex++; 
		} 

		_introDone = false; 
		// The inherited TimerSound is saved and then blanked; EndStatueAnimation plays the saved
		// copy once the intro ends.
		_timerSound = TimerSound; 
		TimerSound = string.Empty; 
	}
	
	/// <summary>
	/// Marks the statue active, resets the fog fade to zero and blocks input. The intro limit is
	/// the current time plus the camera script's duration, or just the current time when there is
	/// no camera script.
	/// </summary>
	protected void StartIntroCutscene()
	{
		_introDone = false; 
		_introStartTime = Time.time; 
		_currentIntroPhase = -1; 
		_introTimeLimit = Time.time; 

		_fogInterpolation = 0.0f; 
		_fogInterpolationToBlack = false; 

		_activated = true; 

		if(_cameraScript != null)
		{
			_introTimeLimit += _cameraScript.CameraScriptDuration; 
		}

		InputBlocked = true; 

		GameFlow.FollowCamObject.camera.backgroundColor = Color.black; 
	}

	/// <summary>
	/// Does nothing unless the statue was activated, so a second call after _activated is cleared
	/// has no effect. A zero _outroDelay becomes 0.1 seconds so that Update can later call
	/// OnOutroCutscene.
	/// </summary>
	protected void StartOutroCutscene()
	{
		if(!_activated)
		{
			return; 
		}

		if(_musicController)
		{
			_musicController.StopMusic(MusicDefines.MusicChannelType.Contextual); 
			_musicController.PlayBattleEndMusic(_success, MusicDefines.MusicPlayMode.Once, MusicDefines.PlayingPriority.Medium); 
		}

		// Delete FX
		_particleController.FadeParticles(_currentFXName); 
		_activated = false;  

		if(_outroDelay == 0.0f)
		{
			_outroDelay = 0.1f; 
		}

		// On success, the switch is notified only when a Destroy clip exists, the same condition
		// OnOutroCutscene uses to play it.
		if(_success && AnimationDestroy != null)
		{
			ArenaSwitchBase switchBase = GetSwitchBase(); 
			if(switchBase != null)
			{
				switchBase.ArenaSuccess(); 
			}
		}

		InputBlocked = true; 
	}

	/// <summary>
	/// Clearing _outroDelay first makes Update call this only once per outro. The cutscene length
	/// stays zero unless the Destroy clip is queued.
	/// </summary>
	protected void OnOutroCutscene()
	{
		_outroDelay = 0.0f; 
		_outroStarted = true; 
		_outroStartTime = Time.time; 
		_outroCutsceneLength = 0.0f; 
		
		if(_success && AnimationDestroy != null)
		{
			_succeeded = true ; 
			_animationController.CrossFadeQueued("Destroy", 0.1f); 
			_outroCutsceneLength = _animationController.GetLength("Destroy");
		}
	}

	/// <summary>
	/// After success the activation collider turns solid, so the arena cannot be triggered again
	/// through it.
	/// </summary>
	protected void EndOutroCutscene()
	{
		_outroStarted = false; 
		if(_success)
		{
			ActivationCollision.isTrigger = false; 
		}

		InputBlocked = false; 
	}

	/// <summary>
	/// The "Activate" clip is queued after ActivateIn only when both clips are set. Particle prefab
	/// index 3 is the intro effect and is played only if the list holds more than three entries.
	/// </summary>
	protected void StartStatueAnimation(bool SwitchParticles)
	{
		if(AnimationActivateIn != null && AnimationActivate != null)
		{
			_animationController.CrossFade("ActivateIn", 0.1f); 
			_animationController.CrossFadeQueued("Activate", 0.1f); 
		}

		if(SwitchParticles)
		{
			if(!string.IsNullOrEmpty(_currentFXName))
			{
				_particleController.FadeParticles(_currentFXName); 
			}

			if(_particleController.PrefabParticles.Count > 3)
			{
				_currentFXName = _particleController.PrefabParticles[3]; 
				_particleController.PlayParticles(_particleController.PrefabParticles[3], transform, -1, transform.position); 
			}

		}
	}

	protected void EndStatueAnimation()
	{
		_introDone = true; 
		_introStartTime = 0.0f; 

		if(_musicController)
		{
			_musicController.PlayBattleMusic(); 
		}

		InputBlocked = false; 

		if(!string.IsNullOrEmpty(_timerSound))
		{
			_soundController.PlaySound(_timerSound, transform, -1, true, 1.0f); 
		}
	}

	protected void PauseBackgroundMusic()
	{
		if(_musicController)
		{
			_musicController.PauseMusic(MusicDefines.MusicChannelType.Background, true); 
		}
	}

	/// <summary>
	/// Every child CameraZone has "_" plus _objectID appended to its name, but only the CamZone
	/// fields containing Key are renamed to match. For example, "ZoneA" with _objectID 42 becomes
	/// "ZoneA_42".
	/// </summary>
	protected void RenameCameraZones(string Key)
	{
		if(_cameraScript != null)
		{
			CameraZone[] cameraZones = GetComponentsInChildren<CameraZone>(); 
			foreach(CameraZone cameraZone in cameraZones)
			{
				cameraZone.name = cameraZone.name + "_" + _objectID; 
			}

			if(!string.IsNullOrEmpty(_cameraScript.CamZone1) && _cameraScript.CamZone1.Contains(Key))
			{
				_cameraScript.CamZone1 = _cameraScript.CamZone1 + "_" + _objectID; 
			}
			
			if(!string.IsNullOrEmpty(_cameraScript.CamZone2) && _cameraScript.CamZone2.Contains(Key))
			{
				_cameraScript.CamZone2 = _cameraScript.CamZone2 + "_" + _objectID; 
			}
			
			if(!string.IsNullOrEmpty(_cameraScript.CamZone3) && _cameraScript.CamZone3.Contains(Key))
			{
				_cameraScript.CamZone3 = _cameraScript.CamZone3 + "_" + _objectID; 
			}
			
			if(!string.IsNullOrEmpty(_cameraScript.CamZone4) && _cameraScript.CamZone4.Contains(Key))
			{
				_cameraScript.CamZone4 = _cameraScript.CamZone4 + "_" + _objectID; 
			}
			
			if(!string.IsNullOrEmpty(_cameraScript.CamZone5) && _cameraScript.CamZone5.Contains(Key))
			{
				_cameraScript.CamZone5 = _cameraScript.CamZone5 + "_" + _objectID; 
			}
			
			if(!string.IsNullOrEmpty(_cameraScript.CamZone6) && _cameraScript.CamZone6.Contains(Key))
			{
				_cameraScript.CamZone6 = _cameraScript.CamZone6 + "_" + _objectID; 
			}
			
			if(!string.IsNullOrEmpty(_cameraScript.CamZone7) && _cameraScript.CamZone7.Contains(Key))
			{
				_cameraScript.CamZone7 = _cameraScript.CamZone7 + "_" + _objectID; 
			}
			
			if(!string.IsNullOrEmpty(_cameraScript.CamZone8) && _cameraScript.CamZone8.Contains(Key))
			{
				_cameraScript.CamZone8 = _cameraScript.CamZone8 + "_" + _objectID; 
			}
			
			if(!string.IsNullOrEmpty(_cameraScript.CamZone9) && _cameraScript.CamZone9.Contains(Key))
			{
				_cameraScript.CamZone9 = _cameraScript.CamZone9 + "_" + _objectID; 
			}
			
			if(!string.IsNullOrEmpty(_cameraScript.CamZone10) && _cameraScript.CamZone10.Contains(Key))
			{
				_cameraScript.CamZone10 = _cameraScript.CamZone10 + "_" + _objectID; 
			}
			
			if(!string.IsNullOrEmpty(_cameraScript.CamZone11) && _cameraScript.CamZone11.Contains(Key))
			{
				_cameraScript.CamZone11 = _cameraScript.CamZone11 + "_" + _objectID; 
			}
			
			if(!string.IsNullOrEmpty(_cameraScript.CamZone12) && _cameraScript.CamZone12.Contains(Key))
			{
				_cameraScript.CamZone12 = _cameraScript.CamZone12 + "_" + _objectID; 
			}
			
			if(!string.IsNullOrEmpty(_cameraScript.CamZone13) && _cameraScript.CamZone13.Contains(Key))
			{
				_cameraScript.CamZone13 = _cameraScript.CamZone13 + "_" + _objectID; 
			}
			
			if(!string.IsNullOrEmpty(_cameraScript.CamZone14) && _cameraScript.CamZone14.Contains(Key))
			{
				_cameraScript.CamZone14 = _cameraScript.CamZone14 + "_" + _objectID; 
			}
			
			if(!string.IsNullOrEmpty(_cameraScript.CamZone15) && _cameraScript.CamZone15.Contains(Key))
			{
				_cameraScript.CamZone15 = _cameraScript.CamZone15 + "_" + _objectID; 
			}
		}
	}

	/// <summary>
	/// Returns the first ArenaSwitchBase found among the target scene objects, or null if none has
	/// one.
	/// </summary>
	protected ArenaSwitchBase GetSwitchBase()
	{
		foreach(string objectId in _objectIds)
		{
			GameObject sceneObj = GameFlow.GetSceneObject(objectId);
			if(sceneObj != null)
			{
				ArenaSwitchBase switchBase = sceneObj.GetComponent<ArenaSwitchBase>(); 
				if(switchBase != null)
				{
					return switchBase; 
				}
			}
		}

		return null; 
	}

	/// <summary>
	/// The spawn child is chosen by the local user's rank among the sorted avatar IDs, plus one.
	/// For example, avatars {12, 3, 7} sort to {3, 7, 12}; user 7 is at index 1, which gives
	/// "SpawnPoint_Respawn02". If the user is not in the list, the index equals the avatar count
	/// before the increment.
	/// </summary>
	protected void SetSpawnPoint()
	{
		// Retrieves the right respawn id 
		List<int>	avatarIdList = new List<int>(); 
		foreach(int avatarId in GameFlow.RoomManager.Avatars.Keys)
		{
			avatarIdList.Add(avatarId); 
		}
		avatarIdList.Sort(); 
		
		int cpt = 0; 
		for(cpt = 0; cpt < avatarIdList.Count; cpt++)
		{
			if(avatarIdList[cpt] == GameGlobals.CharacterInfos.PlayerInfos.User.GetId())
			{
				break;
			}
		}

		cpt++; 
		_spawnObj = transform.FindChild("SpawnPoint_Respawn0" + cpt).gameObject;
		GameFlow.PlayerController.CurrentSpawnPoint = _spawnObj.GetComponent<SpawnPoint>(); 
	}

	protected override void Update()
	{	
		base.Update();

		UpdateFog(); 

		// The delay is measured against _outroStartTime, which OnOutroCutscene sets.
		if(_outroDelay != 0.0f)
		{
			if(Time.time - _outroStartTime > _outroDelay)
			{
				OnOutroCutscene(); 
			}
		}

		// Get inputcontroller
		if(_inputController == null && GameFlow.Player != null)
		{
			_inputController = GameFlow.Player.GetComponent<InputController>(); 
		}

	}

	/// <summary>
	/// Ratio is scaled to a level by floor(Ratio * 3): 0.5 gives 1 (Hurt01) and 1.0 gives 3
	/// (Hurt03). Level 0 plays no animation. The particle effect uses index level + 3, so 0.5
	/// selects prefab 4, and it is swapped only when the list is long enough and the name differs.
	/// </summary>
	protected void UpdateHurtLevel(float Ratio)
	{
		if(!_activated)
		{
			return; 
		}

		int HurtLevel = (int)Mathf.Floor(Ratio * 3); 
		if(HurtLevel != _previousFxRatio)
		{
			_previousFxRatio = HurtLevel; 

			string animation = string.Empty; 
			string animationLoop = string.Empty; 

			if(HurtLevel == 1 && 
				(_animationController.CurrentlyPlayingAnimationName != "Hurt01Loop" || _animationController.CurrentlyPlayingAnimationName != "Hurt01"))
			{
				animation = "Hurt01"; 
				animationLoop = "Hurt01Loop"; 
			}
			else if(HurtLevel == 2 && 
				(_animationController.CurrentlyPlayingAnimationName != "Hurt02Loop" || _animationController.CurrentlyPlayingAnimationName != "Hurt02"))
			{
				animation = "Hurt02"; 
				animationLoop = "Hurt02Loop"; 
			}
			else if(HurtLevel == 3 && 
				(_animationController.CurrentlyPlayingAnimationName != "Hurt03Loop" || _animationController.CurrentlyPlayingAnimationName != "Hurt03"))
			{
				animation = "Hurt03"; 
				animationLoop = "Hurt03Loop"; 
			}

			if(animation != string.Empty)
			{
				_animationController.CrossFade(animation, 0.1f); 
				_animationController.CrossFadeQueued(animationLoop, 0.1f); 
			}

			HurtLevel += 3; 
			if(HurtLevel < _particleController.PrefabParticles.Count)
			{
				if(_particleController.PrefabParticles[HurtLevel] != _currentFXName)
				{
					_particleController.FadeParticles(_currentFXName); 
					_particleController.PlayParticles(_particleController.PrefabParticles[HurtLevel], transform, -1, transform.position); 
					_currentFXName = _particleController.PrefabParticles[HurtLevel]; 
				}
			}
		}
	}

	/// <summary>
	/// The fade moves at one unit per second. While activated with _fogInterpolationToBlack set, it
	/// rises toward 1; while inactive with the flag clear, it falls toward 0. The follow-cam plane
	/// gets 1 minus the value.
	/// </summary>
	void UpdateFog()
	{
		if(_activated)
		{
			if(_fogInterpolationToBlack == true && _fogInterpolation < 1.0f)
			{
				_fogInterpolation = Mathf.Min(_fogInterpolation + Time.deltaTime, 1.0f); 
				if(GameFlow.CameraManager.GetFollowCam().PlaneController != null)
				{
					GameFlow.CameraManager.GetFollowCam().PlaneController.Fade(1.0f - _fogInterpolation); 
				}
			}
		}
		else
		{
			if(_fogInterpolationToBlack == false && _fogInterpolation > 0.0f)
			{
				_fogInterpolation = Mathf.Max(_fogInterpolation - Time.deltaTime, 0.0f); 
				if(GameFlow.CameraManager.GetFollowCam().PlaneController != null)
				{
					GameFlow.CameraManager.GetFollowCam().PlaneController.Fade(1.0f - _fogInterpolation); 
				}
			}
		}
	}

	/// <summary>
	/// Once the statue has succeeded, every sync event is ignored. A Trigger event that is neither
	/// activation nor success while Destroy is playing resets the statue and makes the activation
	/// collider a trigger again, before the base class handles the event.
	/// </summary>
	protected override void ProcessSyncEvent( SyncEvent receivedEvent)
	{
		if(_succeeded)
		{
			return; 
		}

		if(receivedEvent.Type == SyncEvent.EventType.Trigger)
		{
			Trigger_SyncEvent triggerEvent = new Trigger_SyncEvent(receivedEvent); 
			if(!triggerEvent.Activate && !triggerEvent.Success)
			{
				if(_animationController.CurrentlyPlayingAnimationName == "Destroy")
				{	
					_animationController.Play("Reset");  
					ActivationCollision.isTrigger = true; 
				}
			}

			_exitReason = triggerEvent.TriggeredByID; 
		}
		
		base.ProcessSyncEvent(receivedEvent); 

		if(receivedEvent.Type == SyncEvent.EventType.TriggerUpdate)
		{
			TriggerUpdate_SyncEvent triggerUpdateEvent = new TriggerUpdate_SyncEvent(receivedEvent); 
			// The stage is floor(interactions / avatars * 3) - 1. For example, 2 of 4 avatars
			// gives 0.5, then 1, then prefab 0; 0 interactions gives -1, which fades the current
			// effect; 4 of 4 gives prefab 2.
			_activationRatio = (float)triggerUpdateEvent.NbInteractions / GameFlow.RoomManager.Avatars.Count; 

			int HurtLevel = (int)Mathf.Floor(_activationRatio * 3); 
			HurtLevel += -1; 

			if(HurtLevel == -1 && !string.IsNullOrEmpty(_currentFXName))
			{
				_particleController.FadeParticles(_currentFXName); 
				_currentFXName = string.Empty; 
			}

			if(HurtLevel != -1 && HurtLevel < _particleController.PrefabParticles.Count)
			{
				if(_particleController.PrefabParticles[HurtLevel] != _currentFXName)
				{
					if(!string.IsNullOrEmpty(_currentFXName))
					{
						_particleController.FadeParticles(_currentFXName); 
					}
					_particleController.PlayParticles(_particleController.PrefabParticles[HurtLevel], transform, -1, transform.position); 

					if(AnimationTriggerUpdateAnimation != null)
					{
						_animationController.CrossFade("TriggerUpdate", 0.1f); 
					}

					_currentFXName = _particleController.PrefabParticles[HurtLevel]; 
				}
			}
		}
	}
}
