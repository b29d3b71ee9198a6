/*
 * Drives an object's renderers, colliders, appearing animation, sound and particle effect from how
 * far the player has got in one quest. Start fills a five-entry list of stage settings in enum
 * order and subscribes to inventory, quest and loading-screen events. Each event, and every frame
 * while the loading screen is closed, calls RefreshVisibility. Activate picks the current stage
 * and ChangeVisibilityTo plays that stage's effects and records the wanted visible and enabled
 * state. UpdateEnableFlags then applies that state to every child renderer and collider, at most
 * once per timer period, and notifies sibling scripts when anything changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[AddComponentMenu("GameObjects/Quest/ActivationController")]
class ActivationController : DataComponentAccessor
{
	/// <summary>
	/// Seconds that must pass, counted only in frames where the loading screen is closed, between
	/// two applications of renderer and collider state.
	/// </summary>
	private const float UPDATE_VISIBILITY_TIMER = 1.0f;

	/** Multi-quest support */
	[MQ]
	public int QuestId;
	
	/** Multi-quest support */
	[MQ]
	public int ObjectiveId;
	
	/** Multi-quest support */
	[MQ]
	public int QuestCompletedId;
	
	/** Multi-quest support */
	[MQ]
	public bool CheckOnLoadOnly;
	
	/**
	 * If there is no Animation component on the same object, you can define a GameObject to play the Animation on.
	 */
	public GameObject ObjectToPlayAnimOn;
	
	/// <summary>
	/// One settings block per quest stage. Start adds them to _visibilityList in this order, which
	/// must match VisibilityTimingIndex, so a stage's enum value is also its list index.
	/// </summary>
	public VisibilityController VisibilityBeforeQuest;
	public VisibilityController VisibilityQuestAcquired;
	public VisibilityController VisibilityObjectInteractedWith;
	public VisibilityController VisibilityObjectiveComplete;
	public VisibilityController VisibilityQuestCompleted;
	/** Multi-quest support */
	[MQ]
	public bool VisibleBeforeQuest = true;
	/// <summary>
	/// Start copies each Visible/Enabled pair into the matching VisibilityController, so changing
	/// these after Start has no effect.
	/// </summary>
	[MQ]
	public bool EnabledBeforeQuest = true;
	[MQ]
	public bool VisibleQuestAcquired = true;
	[MQ]
	public bool EnabledQuestAcquired = true;
	[MQ]
	public bool VisibleObjectInteractedWith = true;
	[MQ]
	public bool EnabledObjectInteractedWith = true;
	[MQ]
	public bool VisibleObjectiveComplete = true;
	[MQ]
	public bool EnabledObjectiveComplete = true;
	[MQ]
	public bool VisibleQuestCompleted = true;
	[MQ]
	public bool EnabledQuestCompleted = true;
	/// <summary>
	/// When OverrideVisibility is set, OverrideVisibilityValue replaces the stage's Visible value
	/// at every refresh, while the stage's Enabled value still drives the colliders.
	/// </summary>
	public bool OverrideVisibility = false;
	public bool OverrideVisibilityValue = true;
	public bool ParticleFxLinkedWithObject = true;
	
	/// <summary>
	/// Per-stage settings: an optional clip registered as "Activation" plus the stage index, a
	/// sound bank name and a particle prefab name, both trimmed in Start.
	/// </summary>
	[System.Serializable]
	public class VisibilityController
	{
		/// <summary>
		/// Private fields of a serializable class are not saved by Unity, so these hold only what
		/// Start copies in from the component's bool fields.
		/// </summary>
		private bool _visible;
		private bool _enabled;
		
		public bool Visible
		{
			get { return _visible; }
			set { _visible = value; }
		}
		
		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}
		
		public AnimationClip AppearingAnim;
		public string AppearingSound;
		public string ParticleFx;
		public WrapMode AnimWrapMode = WrapMode.Once;
	}
	
	/// <summary>
	/// Filled once in Start with exactly five entries, indexed by VisibilityTimingIndex.
	/// </summary>
	List<VisibilityController> _visibilityList = new List<VisibilityController>();
	/// <summary>
	/// Starts true, so Update does nothing until UILoading reports the loading screen as closed.
	/// </summary>
	bool _isLoadingScreenOpened = true;
	
	private enum VisibilityTimingIndex
	{
		BeforeQuest = 0,
		QuestAcquired,
		ObjectInteractedWith,
		ObjectiveCompleted,
		QuestCompleted,
		/// <summary>
		/// Marks that no stage has been applied yet. Its value, 5, is past the last list index, so
		/// it must never be used to index _visibilityList.
		/// </summary>
		NONE
	};
	
	private AnimationController _animationController;
	private SoundController _soundController;
	
	/// <summary>
	/// Because this starts at NONE, the first ChangeVisibilityTo call always counts as a stage
	/// change and plays that stage's effects.
	/// </summary>
	VisibilityTimingIndex _currentVisibilityIndex = VisibilityTimingIndex.NONE;
	
	/// <summary>
	/// Set while a hidden stage waits for its appearing clip to end. Update then hides the object
	/// once the controller reports the clip is no longer playing.
	/// </summary>
	string _currentStateAnim = null;
	bool _currentAnimIsNotFinished = false;
	bool _currentlyVisible = false;
	bool _currentlyEnabled = false;
	float _updateVisibilityTimer = 0.0f;
	
	InventoryManager.OnItemAdded _onItemAdded;
	QuestManager.OnQuestCompletedHandler _onQuestCompleted;
	QuestManager.OnQuestAdded _onQuestAdded;
	QuestManager.OnQuestObjectiveCompletedHandler _onQuestObjectiveComplete;
	UILoading.LoadingScreenHandler _onLoadingScreenFace;
	
	/// <summary>
	/// Set by OnInteract and cleared by SetAsNotInteractedWith. It matters only while the quest is
	/// accepted and the objective is not yet complete.
	/// </summary>
	private bool ObjectHasBeenInteractedWith = false;
	
	private ParticlesController _particlesController;
	
	/// <summary>
	/// The next refresh falls back from ObjectInteractedWith to QuestAcquired, if the quest is
	/// still accepted and the objective is not complete.
	/// </summary>
	public void SetAsNotInteractedWith()
	{
		ObjectHasBeenInteractedWith = false;
	}
	
	// Use this for initialization
	void Awake()
	{
		// The animation controller can come from another object, but sound and particles are
		// always looked up on this object.
		_animationController = ObjectToPlayAnimOn != null ? ObjectToPlayAnimOn.GetComponent<AnimationController>() : this.GetComponent<AnimationController>();
		_soundController = this.GetComponent<SoundController>();
		_particlesController = this.GetComponent<ParticlesController>();
	}
	
	void Start()
	{
		// Kept in fields so OnEnable and OnDisable can add and remove the same delegate instances.
		_onItemAdded = () =>
		{
			LogFacade.debug(LogFacade.Context.Visibility, "ActivationController.Activate _onItemAdded " + this.gameObject.name, this.gameObject);
			RefreshVisibility();
		};
		_onQuestCompleted = (int questId) =>
		{
			LogFacade.debug(LogFacade.Context.Visibility, "ActivationController.Activate _onQuestCompleted " + this.gameObject.name, this.gameObject);
			RefreshVisibility();
		};
		_onQuestAdded = (int questId) =>
		{
			LogFacade.debug(LogFacade.Context.Visibility, "ActivationController.Activate _onQuestAdded " + this.gameObject.name, this.gameObject);
			RefreshVisibility();
		};
		_onQuestObjectiveComplete = (int questId, int questObjId) =>
		{
			LogFacade.debug(LogFacade.Context.Visibility, "ActivationController.Activate _onQuestObjectiveComplete " + this.gameObject.name, this.gameObject);
			RefreshVisibility();
		};
		_onLoadingScreenFace = (bool isOpen) =>
		{
			_isLoadingScreenOpened = isOpen;
		};
		
		GameFlow.InventoryManager.OnItemAddedNotifier += _onItemAdded;
		GameFlow.QuestManager.OnQuestCompleted += _onQuestCompleted;
		GameFlow.QuestManager.OnQuestAddedNotify += _onQuestAdded;
		GameFlow.QuestManager.OnQuestObjectiveCompleted += _onQuestObjectiveComplete;
		
		UILoading.OnLoadingScreenFade += _onLoadingScreenFace;
				
		// The list is built in enum order. For example, VisibilityObjectiveComplete becomes entry
		// 3 and matches ObjectiveCompleted = 3.
		VisibilityBeforeQuest.Visible = VisibleBeforeQuest;
		VisibilityBeforeQuest.Enabled = EnabledBeforeQuest;
		_visibilityList.Add(VisibilityBeforeQuest);
		
		VisibilityQuestAcquired.Visible = VisibleQuestAcquired;
		VisibilityQuestAcquired.Enabled = EnabledQuestAcquired;
		_visibilityList.Add(VisibilityQuestAcquired);
		
		VisibilityObjectInteractedWith.Visible = VisibleObjectInteractedWith;
		VisibilityObjectInteractedWith.Enabled = EnabledObjectInteractedWith;
		_visibilityList.Add(VisibilityObjectInteractedWith);
		
		VisibilityObjectiveComplete.Visible = VisibleObjectiveComplete;
		VisibilityObjectiveComplete.Enabled = EnabledObjectiveComplete;
		_visibilityList.Add(VisibilityObjectiveComplete);
		
		VisibilityQuestCompleted.Visible = VisibleQuestCompleted;
		VisibilityQuestCompleted.Enabled = EnabledQuestCompleted;
		_visibilityList.Add(VisibilityQuestCompleted);
		
		
		// Applies the starting stage at once. With CheckOnLoadOnly this happens only while the
		// loading screen is still open.
		if(ShouldEnable())
		{
			RefreshVisibility();
		}
		
		
		// Clips are registered only when the target object also has a legacy Animation component.
		if(_animationController != null && (ObjectToPlayAnimOn != null ? ObjectToPlayAnimOn.animation : gameObject.animation))
		{
			_animationController.RegisterAnimation((ObjectToPlayAnimOn != null ? ObjectToPlayAnimOn.animation : gameObject.animation));
			for(int i = 0; i < _visibilityList.Count; ++i)
			{
				if(_visibilityList[i].AppearingAnim != null)
				{
					// The clip name uses the list index, which ChangeVisibilityTo rebuilds from
					// the enum value. For example, index 4 gives "Activation4" for QuestCompleted.
					_animationController.AddAnim(_visibilityList[i].AppearingAnim, "Activation" + i, _visibilityList[i].AnimWrapMode);
				}
			}
		}
		
		if(_soundController != null)
		{
			for(int i = 0; i < _visibilityList.Count; ++i)
			{
				if(!string.IsNullOrEmpty(_visibilityList[i].AppearingSound))
				{
					// The trimmed name is written back, so the later PlaySound uses the same
					// string that was registered as a bank.
					_visibilityList[i].AppearingSound = _visibilityList[i].AppearingSound.Trim();
					_soundController.AddSoundBank(_visibilityList[i].AppearingSound);
				}
			}
		}
		
		if(_particlesController != null)
		{
			for(int particleFxIndex = 0;
                particleFxIndex < _visibilityList.Count;
                particleFxIndex++)
            {
                if (!string.IsNullOrEmpty(_visibilityList[particleFxIndex].ParticleFx))
                {
                    _visibilityList[particleFxIndex].ParticleFx = _visibilityList[particleFxIndex].ParticleFx.Trim();

                    // The prefab may arrive later. Until the callback adds it to the particles
                    // controller, PlayParticles for that name has nothing loaded to play.
                    GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(
                        (string prefabName, object data) =>
                        {
                            //download and prefab creation is completed or is cached
                            PrefabInfo prefabInfo = GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(prefabName);
                            // Nothing is added if the prefab name is not in the level library or
                            // the bundle's main asset is not a GameObject.
                            if(prefabInfo != null)
                            {
                                AssetBundleDownload assetBundleDownload = GameFlow.SceneData.AssetBundleObjects[prefabInfo.Name];
                                GameObject particlePrefab = (GameObject)assetBundleDownload.GetMainAsset();
                                
                                if(particlePrefab != null)
                                {
                                    _particlesController.AddFx(particlePrefab);
                                }
                            }
                        }, 
                    null, _visibilityList[particleFxIndex].ParticleFx, false);
                }
            }
		}
	}
	
	void Update()
	{
		
		// Refreshes every frame, not only on events, so that a change dropped by the
		// UpdateEnableFlags timer is applied once the timer runs out.
		if(!_isLoadingScreenOpened)
		{
			_updateVisibilityTimer -= Time.deltaTime;
			RefreshVisibility();
			
			// Finishes a deferred hide. Clearing _currentStateAnim first means a throttled call
			// here is retried by the next refresh's UpdateEnableFlags with the stage values.
			if(_currentAnimIsNotFinished && _animationController != null && !_animationController.IsPlaying(_currentStateAnim))
			{
				_currentAnimIsNotFinished = false;
				_currentStateAnim = null;
				UpdateEnableFlags(false, false);
			}
		}
	}
	
	private void UpdateEnableFlags(bool enableVisibility, bool enableCollider)
	{
		// A call made while the timer is still running is dropped, not queued. The per-frame
		// refresh in Update is what re-applies it.
		if(_updateVisibilityTimer > 0.0f)
		{
			return;
		}
		
		_updateVisibilityTimer = UPDATE_VISIBILITY_TIMER;
		
		bool diff = EnableVisibility(enableVisibility);
		// EnableCollider is called before the || so it runs even when visibility already changed.
		// The reverse order would skip it.
		diff = EnableCollider(enableCollider) || diff;
		
		// if there is a change, invoke the change
		// it makes other scripts do specific things based on the Visblity change!
		if(diff)
		{
			// Sent only when at least one renderer, Animation or collider actually changed state,
			// and sent to this GameObject's scripts only.
			SendMessage("ActivationController_OnVisibility", enableVisibility, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/// <summary>
	/// Handlers are created and first added in Start; re-enabling the component subscribes them
	/// again.
	/// </summary>
	void OnEnable()
	{
		// This null check skips the first OnEnable, which Unity runs before Start, so the handlers
		// are not added twice.
		if(_onItemAdded == null)
		{
			return;
		}
		if(GameFlow.InventoryManager != null)
		{
			GameFlow.InventoryManager.OnItemAddedNotifier += _onItemAdded;
		}
		if(GameFlow.QuestManager != null)
		{
			GameFlow.QuestManager.OnQuestCompleted += _onQuestCompleted;
			GameFlow.QuestManager.OnQuestAddedNotify += _onQuestAdded;
			GameFlow.QuestManager.OnQuestObjectiveCompleted += _onQuestObjectiveComplete;
		}
		UILoading.OnLoadingScreenFade += _onLoadingScreenFace;
	}
	
	/// <summary>
	/// Removal is harmless if a handler was never added, so disabling before Start is fine.
	/// </summary>
	void OnDisable()
	{
		if(GameFlow.InventoryManager != null)
		{
			GameFlow.InventoryManager.OnItemAddedNotifier -= _onItemAdded;
		}
		if(GameFlow.QuestManager != null)
		{
			GameFlow.QuestManager.OnQuestCompleted -= _onQuestCompleted;
			GameFlow.QuestManager.OnQuestAddedNotify -= _onQuestAdded;
			GameFlow.QuestManager.OnQuestObjectiveCompleted -= _onQuestObjectiveComplete;
		}
		UILoading.OnLoadingScreenFade -= _onLoadingScreenFace;
	}
	
	private void RefreshVisibility()
	{
		if(ShouldEnable())
		{
			Activate();
			if(OverrideVisibility)
			{
				_currentlyVisible = OverrideVisibilityValue;
			}
			
			// A hidden stage that has an appearing clip keeps the object shown until the clip
			// ends. Update then hides it and also turns the colliders off.
			if(!_currentlyVisible && !string.IsNullOrEmpty(_currentStateAnim))
			{
				_currentAnimIsNotFinished = true;
			}
			else
			{
				UpdateEnableFlags(_currentlyVisible, _currentlyEnabled);
			}
		}
	}
	
	private bool ShouldEnable()
	{
		// Parsed as (manager exists && QuestId > 0 && CheckOnLoadOnly) ? loading-open : true. For
		// example, QuestId 3 with CheckOnLoadOnly set refreshes only while the loading screen is
		// open, and every other case refreshes always.
		return (GameFlow.QuestManager != null && QuestId > 0 && CheckOnLoadOnly ? _isLoadingScreenOpened == true : true);
	}
	
	public bool IsEnabled()
	{
		return _currentlyEnabled;
	}
	
	private bool IsObjectiveCompleted(int questId, int objectiveId)
	{
		// A completed and validated quest counts every one of its objectives as done.
		if (GameFlow.QuestManager.IsQuestCompletedAndValidated(questId))
		{
			return true;
		}
		
		if (GameFlow.QuestManager.IsQuestAccepted(questId) == false)
		{
			return false;
		}

		QuestDescription questDescriptor = GameFlow.QuestCatalog.GetQuestData(questId);
		if (questDescriptor == null)
		{
			return false;
		}
		
		// The out call replaces this list. If objective IDs repeat, any completed match is enough.
		List<QuestObjective> objectiveDescriptor = new List<QuestObjective>();
		GameFlow.QuestManager.GetObjectiveDescription(questDescriptor, out objectiveDescriptor);
		
		foreach(var objective in objectiveDescriptor)
		{
			if(objective.Id == objectiveId)
			{
				if(objective.Status.Completed)
				{
					return true;
				}
			}
		}
		return false;
	}

	private void Activate()
	{
		// A nonzero QuestCompletedId lets a different quest trigger the final stage. For example,
		// QuestId 12 and QuestCompletedId 7 reach QuestCompleted once quest 7 is done, even if
		// quest 12 was never accepted.
		if (GameFlow.QuestManager.IsQuestCompletedAndValidated(QuestCompletedId != 0 ? QuestCompletedId : QuestId))
		{
			LogFacade.debug(LogFacade.Context.Visibility, "ActivationController.Activate QuestCompleted on " + this.gameObject.name, this.gameObject);
			ChangeVisibilityTo(VisibilityTimingIndex.QuestCompleted);
		}
		else if(GameFlow.QuestManager.IsQuestAccepted(QuestId) || GameFlow.QuestManager.IsQuestCompletedAndValidated(QuestId))
		{
			//quest accepted!
			if(ObjectiveId != 0)
			{
				// An objective of 0 skips the objective check, so the stage goes straight to
				// interacted or acquired.
				if(IsObjectiveCompleted(QuestId, ObjectiveId))
				{
					LogFacade.debug(LogFacade.Context.Visibility, "ActivationController.Activate ObjectiveCompleted on " + this.gameObject.name, this.gameObject);
					ChangeVisibilityTo(VisibilityTimingIndex.ObjectiveCompleted);
					return;
				}
			}
			
			
			// This check comes after the objective test, so a completed objective outranks an
			// interaction.
			if(ObjectHasBeenInteractedWith)
			{
				LogFacade.debug(LogFacade.Context.Visibility, "ActivationController.Activate ObjectInteractedWith on " + this.gameObject.name, this.gameObject);
				ChangeVisibilityTo(VisibilityTimingIndex.ObjectInteractedWith);
				return;
			}
			else
			{
				LogFacade.debug(LogFacade.Context.Visibility, "ActivationController.Activate QuestAcquired on " + this.gameObject.name, this.gameObject);
				ChangeVisibilityTo(VisibilityTimingIndex.QuestAcquired);
				return;
			}
		}
		else
		{
			// Reached when QuestId is neither accepted nor completed, including when QuestId is 0.
			LogFacade.debug(LogFacade.Context.Visibility, "ActivationController.Activate BeforeQuest on " + this.gameObject.name, this.gameObject);
			ChangeVisibilityTo(VisibilityTimingIndex.BeforeQuest);
		}
	}
	
	private bool EnableVisibility(bool enable)
	{
		bool isDiff = false;
		// Each component found is a Renderer. Its renderer and animation properties reach the
		// Renderer and the legacy Animation on that same GameObject.
		Component[] items = GetComponentsInChildren(typeof(Renderer));
		foreach(var renderer in items)
		{
			if(renderer.renderer != null)
			{
				if(renderer.renderer.enabled != enable)
				{
					isDiff = true;
					renderer.renderer.enabled = enable;
				}
				
				// The Animation on a renderer's GameObject is switched together with the renderer,
				// so hidden objects do not keep animating.
				if(renderer.animation != null &&
					renderer.animation.enabled != enable)
				{
					isDiff = true;
					renderer.animation.enabled = enable;
				}
			}
		}
		
		return isDiff;
	}
	
	private bool EnableCollider(bool enable)
	{
		bool diff = false;
		// Returns true if at least one child collider changed, which lets UpdateEnableFlags decide
		// whether to notify.
		Component[] colliders = GetComponentsInChildren(typeof(Collider));
		foreach(var collider in colliders)
		{
			if(collider.collider.enabled != enable)
			{
				diff = true;
				collider.collider.enabled = enable;
			}
		}
		
		return diff;
	}
	
	/**
	 * call upon Interaction with an object 
	 */
	private void OnInteract()
	{
		// Refreshes at once, so the ObjectInteractedWith stage can apply without waiting for the
		// next frame, subject to the UpdateEnableFlags timer.
		ObjectHasBeenInteractedWith = true;
		RefreshVisibility();
	}
	
	public void ChangeVisibilityOverrideTo(bool useOverride, bool visible)
	{
		// Only the cached visible state changes here. Renderers follow at the next refresh that
		// passes the timer.
		OverrideVisibility = useOverride;
		OverrideVisibilityValue = visible;
		// if Use override, Force Visible
		if(useOverride)
		{
			_currentlyVisible = visible;
		}
		else
		{
			// _currentVisibilityIndex is NONE (5) until the first stage change, which is past the
			// five list entries, so the stage value is only read once a stage has been applied.
			if(_currentVisibilityIndex != VisibilityTimingIndex.NONE)
			{
				VisibilityController data = _visibilityList[(int)_currentVisibilityIndex];
				_currentlyVisible = data.Visible;
			}
		}
	}
	
	private void ChangeVisibilityTo(VisibilityTimingIndex visibilityIndex)
	{
		// Effects play only when the stage changes. Staying in the same stage only restarts a
		// looping clip.
		if(_currentVisibilityIndex != visibilityIndex)
		{
			_currentVisibilityIndex = visibilityIndex;
			
			VisibilityController visibilityObj = _visibilityList[(int)visibilityIndex];
			
			// A clip already current is not restarted. For example, a change to a stage whose clip
			// name equals _currentStateAnim keeps that clip playing.
			if(visibilityObj.AppearingAnim != null && "Activation" + (int)visibilityIndex != _currentStateAnim)
			{
				string defaultAnim = "Activation" + (int)visibilityIndex;
				_currentStateAnim = "Activation" + (int)visibilityIndex;
				if(_animationController != null)
				{
					_animationController.CrossFade("Activation" + (int)visibilityIndex, 0.2f);
					// For Once and Clamp clips, the same clip is also queued to play again after
					// the cross-fade.
					if(visibilityObj.AnimWrapMode == WrapMode.Once || visibilityObj.AnimWrapMode == WrapMode.Clamp)
					{
						_animationController.PlayQueued(defaultAnim);
					}
				}
			}
			else if(visibilityObj.AppearingAnim == null)
			{
				// With no clip to wait for, the hide for this stage is applied directly and not
				// deferred.
				_currentStateAnim = null;
				_currentAnimIsNotFinished = false;
			}
			
			// The effect is played at this object's position and given this transform.
			if(_particlesController != null && !string.IsNullOrEmpty(visibilityObj.ParticleFx))
			{
				//If it's linked to me w/ PFX flag, it will get its transform
				_particlesController.PlayParticles(visibilityObj.ParticleFx, transform, -1, transform.position);
			}
			
			//Play the sound
			if(_soundController != null && !string.IsNullOrEmpty(visibilityObj.AppearingSound))
			{
				// The sound plays only when a SoundController is present and the stage has a sound name.
				_soundController.PlaySound(visibilityObj.AppearingSound, transform, -1, false, 1.0f);
			}
			
			// Both cached values are read by RefreshVisibility right after Activate, so they must
			// be set on every stage change.
			if(OverrideVisibility)
			{
				_currentlyVisible = OverrideVisibilityValue;
			}
			else
			{
				_currentlyVisible = visibilityObj.Visible;
			}
			_currentlyEnabled = visibilityObj.Enabled;
		}
		else
		{
			VisibilityController visibilityObj = _visibilityList[(int)visibilityIndex];
			// A looping clip is restarted only when it has stopped and the clip now playing does
			// not have "emot" in its name, in any case, so other clips are not cut off.
			if(_animationController != null && visibilityObj.AppearingAnim != null && !_animationController.IsPlaying("Activation" + (int)visibilityIndex) && !_animationController.CurrentlyPlayingAnimationName.ToLower().Contains("emot") && visibilityObj.AnimWrapMode == WrapMode.Loop)
			{
				_animationController.CrossFade("Activation" + (int)visibilityIndex, 0.2f);
			}
		}
	}
}
