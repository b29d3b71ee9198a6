/*
 * Drives an avatar from incoming sync events rather than local input, and keeps its separate
 * visual model, sounds, particles, gadgets and pet in step with that state. Init gathers sibling
 * components, preloads a sound bank, equips any pet already recorded for the character and
 * subscribes to character-data and equipment events; OnDisable undoes those subscriptions and
 * destroys the visual, pet and grappling hook. Each frame LateUpdateAvatar processes queued sync
 * events, interpolates, then updates stomp, charge, vine, bouncer, grappling-hook and zipline
 * behaviour before placing the visual. The public Get...SyncEvent and Process...Event methods
 * apply individual events, often through asynchronous bundle downloads whose callbacks create
 * weapons, projectiles, gadgets or pets. When the avatar's name matches the local player's,
 * _connectedToMainPlayer is set and health, charge attacks, pet events and tutorials also act on
 * the local player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using A2m.Monkey;


/// <summary>
/// Component for an avatar whose state arrives as sync events; when its stripped name matches the
/// local player's, it also becomes GameFlow.Slave and reports health back to the local player.
/// </summary>
[AddComponentMenu("Characters/Controllers/SlaveController")]
public class SlaveController : AvatarController, IFlashableObject
{
     
    #region Variables
    private AnimationController         _animationController;
    private AvatarSyncEventReceiver     _avatarSyncEventReceiver;
    private AvatarInterpolator          _avatarInterpolator;
    private GameObject                  _grapplingHookObj;
    private SwingController             _swingController;
    private GrapplingHookUtility        _grapplingHookUtility;
    /// <summary>
    /// Gadget instances keyed by prefab name, filled by AddGadgetToDictionary; an entry may hold
    /// null, and UseDownloadedGadgetItem then creates a new instance for it.
    /// </summary>
    private Dictionary<string,GadgetController> _gadgetsDictionnary = new Dictionary<string,GadgetController>();
    /// <summary>
    /// Set by ProcessCustomizationEvent and cleared by the next OnSyncCharacterData once it has
    /// reapplied customization.
    /// </summary>
    private bool                        _customDataRequest          = false;
    /// <summary>
    /// Set only through the OnPlayerSlaveInit message; Init reads it to pick the visibility handler
    /// thresholds, and grappling-hook deploys pass it on.
    /// </summary>
    private bool                        _isPlayerSlave              = false;

    /// <summary>
    /// Starts at 8 and is overwritten by each health sync event; there is no clamping to
    /// _maxHealth.
    /// </summary>
    private int                         _health = 8;
    private int                         _maxHealth = 8;

    /// <summary>
    /// While true, SetColor paints every material white instead of the requested color.
    /// </summary>
    private bool                        _snapShotInProgress = false;

    /// <summary>
    /// Set in LateUpdateAvatar when this avatar's name matches the local player's; once set it is
    /// not cleared here, and non-null routes health, charge and pet events to the local player.
    /// </summary>
    private GameObject                  _connectedToMainPlayer      = null;

    // for underwater visual
    private bool                        wasUnderwater               = false;

    private bool                        _doNotDisturb               = false;
    /// <summary>
    /// Recomputed from character data: true while the character is falling or dead.
    /// </summary>
    private bool                        _doNotMorph                 = false;
    /// <summary>
    /// Counts morph events dropped while the inventory menu was open; a nonzero count makes
    /// RemoveMorphs notify even when the caller did not ask.
    /// </summary>
    private int                         _morphAttempts              = 0;

    /// <summary>
    /// Stores the target passed to LaunchTargetedWeapon.
    /// </summary>
    public string TargetName = string.Empty;
    /// <summary>
    /// The name tag follows the pelvis joint each frame; both are looked up together in Init and
    /// ResetNameTag.
    /// </summary>
    private Transform                   _nameTagTrf                 = null;
    private Transform                   _pelvisTrf                  = null;

    private TutorialElement _tutorialHandler   = null;


    /// <summary>
    /// True from the first frame Stomp03 plays until an animation other than Stomp03 or Stomp01
    /// plays.
    /// </summary>
    private bool _superStomping = false;
    /// <summary>
    /// Keeps the latest projectile hit even if its projectile is not yet registered, so
    /// OnProjectileDownloaded can apply it after the projectile bundle arrives.
    /// </summary>
    private ProjectileHit_SyncEvent _lastHitProjectileSyncEvent = null;

    /// <summary>
    /// Added and removed by bouncer sync events; _checkAnimTime records the removal time and opens
    /// a 5 second window for HandleStandAsBouncerAnim.
    /// </summary>
    private BouncerController _bouncerController = null;
    private float _checkAnimTime = 0.0f;

    /// <summary>
    /// Becomes true on the first character-data event carrying a player; later events with a player
    /// return early in OnSyncCharacterData.
    /// </summary>
    private bool _characterDataReceived = false;
    private Projector _shadow = null;

    /// <summary>
    /// Pet feeding bookkeeping; the constructor starts the remaining energy gain at the full total
    /// and the last tick at the start time.
    /// </summary>
    private class PetFoodInfo
    {
        public PetFoodInfo(float durationTotal, int energyGainTotal, float timeStarted)
        {
            DurationTotal = durationTotal;
            EnergyGainTotal = energyGainTotal;
            TimeStarted = timeStarted;
            EnergyGainRemaining = energyGainTotal;
            LastTickTime = timeStarted;
        }

        public float DurationTotal = 0.0f;
        public int EnergyGainTotal = 0;
        public int EnergyGainRemaining = 0;
        public float TimeStarted = 0.0f;
        public float LastTickTime = 0.0f;
    };

    /// <summary>
    /// Called with the health change (negative when hurt) and the origin; status-effect bounces
    /// call it with a change of 0.
    /// </summary>
    public Action<int, string> OnHurt = null;

    #endregion

	/// <summary>
	/// Cleared by a hide event; while false, LateUpdateAvatar hides the model again on every frame.
	/// </summary>
	private bool _displayVisual = true;

    /// <summary>
    /// Plain access to _health with no range check; IsDead treats zero or below as dead.
    /// </summary>
    public int Health
    {
        get 
        {
            return _health;
        }
        set 
        {
            _health = value;
        }
    }

    public bool isDoNotDisturb
    {
        get
        {
            return _doNotDisturb;
        }
        set
        {
            _doNotDisturb = value;
        }
    }

    public bool isDoNotMorph
    {
        get
        {
            return _doNotMorph;
        }
        set
        {
            _doNotMorph = value;
        }
    }

    public int MaxHealth
    {
        get
        {
            return _maxHealth;
        }
        set
        {
            _maxHealth = value;
        }
    }
    /// <summary>
    /// Starting a snapshot paints the main material white; ending one does not restore a color,
    /// which stays white until the next SetColor call.
    /// </summary>
    public void SetSnapShotInProgress (bool inProgress)
    {
        _snapShotInProgress = inProgress;
        if (inProgress)
        {
            _skinnedMeshRenderer.material.color = Color.white;
        }
    }

    public bool IsSnapShotInProgress()
    {
        return _snapShotInProgress;
    }

    #region IFlashableObject implementation
    /// <summary>
    /// The invincibility duration is a fixed 2 seconds held in _invincibilityDuration.
    /// </summary>
    public float GetInvincibilityDuration() { return _invincibilityDuration; }
    public void StopFlashing() { _flashableObject.Stop(); }

    #endregion

    #region GET_SET

    /// <summary>
    /// Flashing is advanced in OnVisualUpdate with the frame's delta time, so it only progresses on
    /// frames where OnVisualUpdate is received.
    /// </summary>
    FlashableObject _flashableObject = new FlashableObject();
    float _invincibilityDuration = 2.0f;

    /// <summary>
    /// Set when a pet bundle finishes downloading and cleared when the pet is unequipped or the
    /// component is disabled.
    /// </summary>
    PetInformation _petInformation = null;
    public PetInformation PetInformation
    {
        get
        {
            return _petInformation;
        }
    }

    #endregion

    /// <summary>
    /// Reads the hook utility's status, which GetGrapplingHookSyncEvent drives through ForceDeploy.
    /// </summary>
    public bool IsGrapplingHookSwinging()
    {
        return (_grapplingHookUtility.CurrentStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_SWING);
    }

    public bool IsSuperStomping()
    {
        return _superStomping;
    }

    #region IFlashableObject implementation

    /// <summary>
    /// Passes this avatar as the flash target; colors are applied as _flashableObject.Update runs.
    /// </summary>
    public void StartFlashing(int cycleNeeded, Color colorA, Color colorB, float speed, bool keepEndColor = false)
    {
        _flashableObject.Start(cycleNeeded, colorA, colorB, speed, this, keepEndColor);
    }

    #endregion

    /// <summary>
    /// Sets up the avatar in a fixed order: queued events are requested first, components are
    /// gathered, the pet and subscriptions are established, and the visibility handler is started
    /// last.
    /// </summary>
    protected override void Init()
    {
		if (GameFlow.SyncManager) 
		{
			// Asks the sync manager for events queued under this object's name, so events that
			// arrived before the avatar existed can still be replayed.
			GameFlow.SyncManager.RequestQueuedSyncEvents(name);
		}

        _grapplingHookUtility = new GrapplingHookUtility();

        _animationController = GetComponent(typeof(AnimationController)) as AnimationController;
        _avatarSyncEventReceiver = GetComponent(typeof(AvatarSyncEventReceiver)) as AvatarSyncEventReceiver;
        _avatarInterpolator = GetComponent(typeof(AvatarInterpolator)) as AvatarInterpolator;
        _tutorialHandler = GetComponent(typeof(TutorialElement)) as TutorialElement;

        

        // Starts facing positive x; direction sync events overwrite this later.
        ForceDirectionX = 1;
        RotationSpeed = 8.0f;
        _matchScaleWithDirectionInX = true;

        // Either lookup can return null when the visual lacks that child; ResetNameTag repeats
        // both lookups after the visual changes.
        _nameTagTrf = _visual.transform.FindChild(CharactersHelper.GetNameTagObjectName());
        _pelvisTrf  = _visual.transform.FindChild("Monkey_REF:Monkey1/Monkey_REF:joint_Char/Monkey_REF:joint_Pelvis");


        // These sounds are preloaded into the bank because the handlers below play them by name.
        List<string> sounds = new List<string>();
        sounds.Add("PF_FX_Swing");
        sounds.Add("PF_FX_Hook_Loop");
        sounds.Add("PF_FX_Zipline_Slide");
        sounds.Add("PF_FX_Water_Dive");
        sounds.Add("PF_FX_Water_Surface");
        sounds.Add("PF_FX_Spin");
        sounds.Add("PF_SFX_Hit_Generic");
        sounds.Add("PF_FX_Stomp");
        sounds.Add("PF_VO_Squeezed");
        sounds.Add("PF_FX_Wpn_Relic_Attack");


        _soundController.AddSoundBank(sounds);

        // If pet is already reated
        if(CharacterName != null && GameGlobals.CharacterInfos.AvatarsInfos.ContainsKey(CharacterName))
        {
            // A PetItemId of -1 means no pet; otherwise the pet is equipped as if an equip event
            // had arrived, but only when the character id resolves to a user id other than -1.
            A2m.Server.CharacterLightData slaveCharacterData = GameGlobals.CharacterInfos.AvatarsInfos[CharacterName];
            if(slaveCharacterData != null && slaveCharacterData.PetItemId != -1)
            {
                int userId = GameFlow.RoomManager.GetUserIDFromCharacterID(slaveCharacterData.CharacterId);
                if(userId != -1)
                {
                    OnEquipedPet(userId, slaveCharacterData.PetItemId, true);
                }
            }
        }

        // Both handlers are removed again in OnDisable; they fire for every character, so each
        // handler checks the name against CharacterName.
        GameGlobals.CharacterHandler.OnCharacterData       += OnSyncCharacterData;
        GameGlobals.InventoryHandlerInfo.OnEquipedItems    += OnEquipedItems;

        // The projector is registered with GameFlow only when a child Projector exists.
        _shadow = gameObject.GetComponentInChildren<Projector>();
        if (_shadow != null)
        {
            GameFlow.RegisterProjector(gameObject);
        }

        // The player's own mirror gets Medium as the second quality setting and every other avatar
        // gets High; the rest of the arguments are the same.
        if (_isPlayerSlave)
        {
            _planeChangeVisibilityHandler = new PlaneChangeVisibilityHandler(gameObject, GameFlow.GameQualitySettings.Low, GameFlow.GameQualitySettings.Medium, true);
        }
        else
        {
            _planeChangeVisibilityHandler = new PlaneChangeVisibilityHandler(gameObject, GameFlow.GameQualitySettings.Low, GameFlow.GameQualitySettings.High, true);
        }

        if (_planeChangeVisibilityHandler != null)
        {
            StartCoroutine(_planeChangeVisibilityHandler.PreparePlaneChangeHandler());
        }
    }
    private PlaneChangeVisibilityHandler _planeChangeVisibilityHandler = null;
    
    /// <summary>
    /// Applies the color to every material of the skinned mesh, or white while a snapshot is in
    /// progress; without a renderer it does nothing.
    /// </summary>
    public void SetColor (Color color)
    {
        if (_skinnedMeshRenderer == null)
        {
            return;
        }
        for (int i = 0; i < _skinnedMeshRenderer.materials.Length; i++)
        {
            _skinnedMeshRenderer.materials[i].color = _snapShotInProgress ? Color.white : color;
        }
    }

    /// <summary>
    /// Destroys the visual model at once, since it is a separate object that would otherwise
    /// outlive this component.
    /// </summary>
    public void OnDestroy()
    {
        if( _visual != null )
        {
            DestroyImmediate( _visual.gameObject );
            _visual = null;
        }
    }

    /// <summary>
    /// Tears down everything Init and later events created: morph form, visual, debug UI,
    /// visibility handler, gadgets, pet, event subscriptions and grappling hook.
    /// </summary>
    void OnDisable()
    {
        if (_visual != null)
        {
            if (AvatarMorphForm != null)
            {
                AvatarMorphForm = null;
            }
            // Sends OnDestroy to the visual's components right away, because Destroy itself only
            // takes effect at the end of the frame.
            _visual.SendMessage("OnDestroy", null, SendMessageOptions.DontRequireReceiver);
            Destroy(_visual.gameObject);
        }

        RemoveDebugUI();

        if (_planeChangeVisibilityHandler != null)
        {
            _planeChangeVisibilityHandler.OnDisable();
        }

        // Clearing drops the gadget references only; of the gadget instances, only the grappling
        // hook object is destroyed below.
        _gadgetsDictionnary.Clear();
        // The pet is destroyed only while the character data still lists a pet item and its user
        // id resolves; otherwise _petInformation is left as it is.
        if (_petInformation != null && GameGlobals.CharacterInfos.AvatarsInfos.ContainsKey(CharacterName))
        {
            A2m.Server.CharacterLightData slaveCharacterData = GameGlobals.CharacterInfos.AvatarsInfos[CharacterName];
            if (slaveCharacterData != null && slaveCharacterData.PetItemId != -1)
            {
                int userId = GameFlow.RoomManager.GetUserIDFromCharacterID(slaveCharacterData.CharacterId);
                if(userId != -1)
                {
                    _petInformation.StopParticles();
                    DestroyImmediate(_petInformation.gameObject);
                    _petInformation = null;
                }
            }
        }

        GameGlobals.CharacterHandler.OnCharacterData       -= OnSyncCharacterData;
        GameGlobals.InventoryHandlerInfo.OnEquipedItems -= OnEquipedItems;

        if (_grapplingHookObj != null)
        {
            Destroy(_grapplingHookObj);
        }

        // Clears the global mirror only when it refers to this object by name, so disabling
        // another avatar leaves it untouched.
        if (GameFlow.Slave != null && name == GameFlow.Slave.name)
        {
            GameFlow.Slave = null;
        }
    }

    /// <summary>
    /// Runs the base update, hands at most one queued pet event to the pet, then ticks the
    /// visibility handler.
    /// </summary>
    public override void Update()
    {
        base.Update();

        ProcessPendingPetEvent();

        if (_planeChangeVisibilityHandler != null)
        {
            _planeChangeVisibilityHandler.Update();
        }
    }

    #region LateUpdate

    /// <summary>
    /// Skips all work, including sync event processing, while no local player exists; queued events
    /// wait until one does.
    /// </summary>
    protected override void LateUpdateAvatar()
    {
        if (GameFlow.Player != null)
        {
            // Prefixes are stripped so the two names can match, for example "SA#X" and "MA#X" both
            // become "X", which links this avatar to the local player.
            string slaveName = gameObject.name;
            string playerName = GameFlow.Player.name;

            //Remove Some prefixes
            slaveName = slaveName.Replace("SA#", string.Empty);
            playerName = playerName.Replace("MA#", string.Empty);


            if (slaveName == playerName)
            {
                _connectedToMainPlayer = GameFlow.Player;

                GameFlow.Slave = gameObject;
            }
            
            // Events are processed before interpolation so it uses the newest data, and the
            // animation, hook and zipline updates then read the resulting animation state.
            _avatarSyncEventReceiver.ProcessSyncEvents();
            _avatarInterpolator.UpdateInterpolation();
            
            UpdateSyncAnimation();
            UpdateGrapplingHook();
            UpdateZipLine();

            // The visual is a separate object: it gets this transform's position plus an offset,
            // and the monkey node copies rotation and scale, so a negative x scale mirrors the
            // model.
            _visual.transform.position = transform.position + _visualOffset;
            _monkeyREFMonkey1Node.transform.localRotation = transform.localRotation;
            _monkeyREFMonkey1Node.transform.localScale = transform.localScale;

            if (_nameTagTrf != null)
            {
                // Keeps the name tag at a fixed offset from the pelvis joint every frame.
                _nameTagTrf.position = _pelvisTrf.position + CharactersHelper.DefaultNameTagOffset;
            }

            // In that level mode the customization display is turned off again on every frame.
            if (GameFlow.InfoLevel != null && GameFlow.InfoLevel.IsMonkeyBlast())
            {
                _customAvatarController.SetDisplay(false);
            }

            // Hiding is reapplied every frame so the model stays hidden until a hide event with
            // Hide false arrives.
            if (!_displayVisual)
            {
            	DisplayModel(_displayVisual); 
            }
            	

            // For particle system position
            SendMessage("OnVisualUpdate", null, SendMessageOptions.DontRequireReceiver);
        }
    }

#endregion


    #region Update
    /// <summary>
    /// Runs the per-frame animation checks in order: stomp squash, charge-attack sounds, vine swing
    /// timing, then the bouncer idle fallback.
    /// </summary>
    void UpdateSyncAnimation()
    {
        HandleStompedAnim();

        HandleChargeAttackAnim();

        HandleSwingVineAnim();

        HandleStandAsBouncerAnim();
    }


    /// <summary>
    /// For 5 seconds after a bouncer is removed, an avatar still in a bouncer animation crossfades
    /// to idle01 over 0.2 s; for example, removal at time 100 is checked until time 105.
    /// </summary>
    void HandleStandAsBouncerAnim()
    {
        if ((!_bouncerController) && (Time.time - _checkAnimTime < 5.0f))
        {
            if (_animationController.CurrentlyPlayingAnimationName == "ActivateBouncing" || _animationController.CurrentlyPlayingAnimationName == "StandBouncer")
            {
                if (!_animationController.IsAnimationAdded(SyncEvent.AnimType.idle01.ToString()))
                {
                    // The idle01 clip is borrowed from the local player's AnimationController,
                    // which exists because LateUpdateAvatar only calls this while GameFlow.Player
                    // is set.
                    AnimationController playerAnimController = GameFlow.Player.GetComponent<AnimationController>();
                    AnimationClip playerIdleAnimClip = playerAnimController.GetClip(SyncEvent.AnimType.idle01.ToString());
                    playerIdleAnimClip.name = SyncEvent.AnimType.idle01.ToString();
                    _animationController.AddClip(playerIdleAnimClip, SyncEvent.AnimType.idle01.ToString());
                    _animationController.SetWrapMode(SyncEvent.AnimType.idle01.ToString(), playerAnimController.GetWrapMode(SyncEvent.AnimType.idle01.ToString()));
                }

                _animationController.CrossFade(SyncEvent.AnimType.idle01.ToString(), 0.2f);
            }
        }   
        
    }

    /// <summary>
    /// Acts on the local player, not this avatar: it selects the emote and emits an emote event
    /// from the player's generator.
    /// </summary>
    public void HandleTrickAnim(string anim)
    {
        GameFlow.StateActEmote.SetEmoteChosen(anim, -1.0f);

        AvatarSyncEventGenerator avatarSEG = GameFlow.Player.GetComponent<AvatarSyncEventGenerator>();
        avatarSEG.GenerateEmoteEvent(anim);                
    }

    /// <summary>
    /// Drives this avatar's swing animation from the vine's own animation clock so both stay in
    /// phase.
    /// </summary>
    void HandleSwingVineAnim()
    {
        if (_swingController && _animationController.IsPlaying("swing"))
        {
            Animation _animation = _swingController.animation;
            string clipName = _animation.clip.name;
            float time = _animation[clipName].time;
            float length = _animation[clipName].length;
            
            // The swing sound may start in the first 5% of the vine cycle or between 55% and 65%;
            // for a 2.0 s clip that is before 0.1 s or between 1.1 s and 1.3 s.
            if (time < length*0.05f || ((time > length*0.55f) && (time < length*0.65f)))
            {
                if (_soundController.IsSoundPlaying("PF_FX_Swing") == false)
                {
                    _soundController.PlaySound("PF_FX_Swing", transform, -1, true, 1f);
                }
            }

            // When facing negative x the time is shifted by half a cycle, so 0.4 s of a 2.0 s clip
            // becomes 1.4 s.
            if (ForceDirectionX < 0)
            {
                time += 0.5f * length;
            }
            _animationController.SetTime("swing", time);
        }
    }

    /// <summary>
    /// Tracks a super stomp from the Stomp03 animation to the first frame on any other animation
    /// than Stomp03 or Stomp01.
    /// </summary>
    void HandleChargeAttackAnim ()
    {
        if (!_superStomping)
        {
            if (_animationController.CurrentlyPlayingAnimationName == "Stomp03")
            {
                _superStomping = true;
                _soundController.PlaySound("PF_FX_Spin", transform, -1, true, 1f);
            }
        }

        // Since the flag clears on the first frame outside Stomp03 and Stomp01, the angleBounce
        // and stompLand sounds can play at most once per stomp, on that frame.
        if (_superStomping)
        {
            ShockwaveFX FxShockwave = GameFlow.FollowCamObject.GetComponent<ShockwaveFX>();

            if ((FxShockwave != null) && (FxShockwave.isActivated()) 
                && (_animationController.CurrentlyPlayingAnimationName == "angleBounce"))
            {
                _soundController.PlaySound("PF_FX_Stomp", transform, -1, true, 1f);
            }
            else
            {
                if (_animationController.CurrentlyPlayingAnimationName == "stompLand")
                {
					_soundController.PlaySound("PF_SFX_Hit_Generic", transform, -1, true, 1f);
                }
            }

            if ((_animationController.CurrentlyPlayingAnimationName != "Stomp03") 
                && (_animationController.CurrentlyPlayingAnimationName != "Stomp01"))
            {
                _superStomping = false;
            }
        }
    }
    /// <summary>
    /// Effect and sound names used by ProcessHealthEvent when health drops underwater.
    /// </summary>
    public string UnderWaterHurtFXName;
    public string UnderWaterHurtSoundName;

    /// <summary>
    /// The stomper currently squashing this avatar; HandleStompedAnim reads its scale ratio until
    /// it reaches 1.
    /// </summary>
    private Stomper_Movement _lastStomperHit = null;
    /// <summary>
    /// Starts a squash only for valid parameters, a stomper other than the current one, and a ratio
    /// not yet 1; any other hit, including the same stomper again, stops tracking and restores a y
    /// scale of 1.
    /// </summary>
    private void InitiateStomp(Stomper_Movement stomperMovement)
    {
        if (stomperMovement.ValidParameters && stomperMovement != _lastStomperHit && stomperMovement.GetStompScaleRatio(Clock.time) != 1.0f)
        {
            _lastStomperHit = stomperMovement;
            _soundController.PlaySound("PF_VO_Squeezed", transform, -1, true, 1f);
        } 
        else
        {
            _lastStomperHit = null;
            transform.localScale = new Vector3(transform.localScale.x, 1.0f, transform.localScale.z);
        }
    }
    
    /// <summary>
    /// Applies the stomper's ratio to the y scale each frame, for example 0.3 flattens the avatar
    /// to 30% height, and stops tracking once the ratio reaches 1 or more.
    /// </summary>
    void HandleStompedAnim ()
    {
        if (_lastStomperHit != null)
        {
            float ratio = _lastStomperHit.GetStompScaleRatio(Clock.time);

            transform.localScale = new Vector3(transform.localScale.x, ratio, transform.localScale.z);
            if (ratio >= 1.0f)
            {
                _lastStomperHit = null;
            }
        }
    }

#endregion

    /// <summary>
    /// Received after the visual is placed each frame; it moves the hook to the left hand while
    /// keeping the rope end fixed in the world, then advances flashing.
    /// </summary>
    void OnVisualUpdate()
    {
        if (_grapplingHookObj != null)
        {
            GrapplingHookController ghController = _grapplingHookObj.GetComponent<GrapplingHookController>();
            if (ghController.IsEnabled())
            {
                // The end position is saved before the hook root moves and restored afterwards,
                // because moving the root would otherwise drag the rope end with it.
                Vector3 endPos = ghController.EndTransform.position;
                Vector3 hookPos = _customAvatarController.LeftHandJoint.position;
                // The hand's z is replaced by the avatar's, so the hook stays on the avatar's
                // plane.
                hookPos.z = transform.position.z;
                _grapplingHookObj.transform.position = hookPos;
                _grapplingHookObj.transform.rotation = _customAvatarController.LeftHandJoint.rotation;
                ghController.EndTransform.position = endPos;
            }
        }
        _flashableObject.Update(Time.deltaTime);
    }

    /// <summary>
    /// Keeps the hook at the left hand, advances the hook utility while it is active, and derives
    /// sounds and animation time from the current hook animation.
    /// </summary>
    void UpdateGrapplingHook ()
    {
        if (_grapplingHookObj == null)
        {
            return;
        }

        GrapplingHookController ghController = _grapplingHookObj.GetComponent<GrapplingHookController>();

        _grapplingHookObj.transform.position = _customAvatarController.LeftHandJoint.position;
        _grapplingHookObj.transform.localRotation = _customAvatarController.LeftHandJoint.rotation;

        if (_grapplingHookUtility.CurrentStatus != GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_INACTIVE)
        {
            _grapplingHookUtility.Update(0.0f, 0.0f);
        }

        if (_animationController.IsCurrentlyPlayingName("ghgroundfireangle") ||
            _animationController.IsCurrentlyPlayingName("ghgroundfiretop") ||
            _animationController.IsCurrentlyPlayingName("ghgroundfirefront") ||
            _animationController.IsCurrentlyPlayingName("ghairfireangle") ||
            _animationController.IsCurrentlyPlayingName("ghairfiretop"))
        {

            // During fire animations the rope end stays at the hand until the hook is deploying or
            // swinging.
            if (_grapplingHookUtility.CurrentStatus != GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_DEPLOY &&
                _grapplingHookUtility.CurrentStatus != GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_SWING)
            {
                ghController.EndTransform.position = _customAvatarController.LeftHandJoint.position;
            }
        }
        else if (_animationController.IsCurrentlyPlayingName("ghidle") ||
                 _animationController.IsCurrentlyPlayingName("ghfullswing") ||
                 _animationController.IsCurrentlyPlayingName("ghsmallswing"))
        {
            // The hook loop sound runs only while the rope is moving up or down.
            if (_grapplingHookUtility.MovingUpDown)
            {
                if (_soundController.IsSoundPlaying("PF_FX_Hook_Loop") == false)
                {
                    _soundController.PlaySound("PF_FX_Hook_Loop", transform, -1, true, 1f);
                }
            }
            else
            {
                if (_soundController.IsSoundPlaying("PF_FX_Hook_Loop") == true)
                {
                    _soundController.StopSoundByName("PF_FX_Hook_Loop");
                }
            }

            if (!_animationController.IsCurrentlyPlayingName("ghidle"))
            {
                // Swing animations are scrubbed rather than played: time = length × move ratio, so
                // a 1.2 s clip at ratio 0.25 is set to 0.3 s.
                float moveRatio = _grapplingHookUtility.GetMoveRatio();
                float totalLength = _animationController.GetLength(_animationController.CurrentlyPlayingAnimationName);
                float animTime = totalLength * moveRatio;
                _animationController.SetTime(_animationController.CurrentlyPlayingAnimationName, animTime);
            }
        }
        else
        {
            // Outside every hook animation the loop sound is stopped if the hook is inactive;
            // otherwise the hook is retracted, unless it is already retracting.
            if (_grapplingHookUtility.CurrentStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_INACTIVE)
            {
                _soundController.StopSoundByName("PF_FX_Hook_Loop");
            }
            else if (_grapplingHookUtility.CurrentStatus != GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_RETRACT)
            {
                _grapplingHookUtility.Retract();
            }
        }
    }

    public void RequestMorph (string[] partlist)
    {
        A2m.Server.CharacterLightData characterData = GameGlobals.CharacterInfos.AvatarsInfos[CharacterName]; 
    }

    public void RequestUpdateSnapShot ()
    {
        if( _customAvatarController != null )
            _customAvatarController.UpdateSnapShot();
    }

    /// <summary>
    /// The slide sound loops while any listed zipline or climb-down animation plays and stops as
    /// soon as none does.
    /// </summary>
    void UpdateZipLine()
    {
        if (_animationController.IsPlaying("ZiplineDown") ||
            _animationController.IsPlaying("ZiplineUp") ||
            _animationController.IsPlaying("ZiplineIn") ||
            _animationController.IsPlaying("ZiplineDownToUp") ||
            _animationController.IsPlaying("climbDown") ||
            _animationController.IsPlaying("ZiplineUpToDown"))
        {
            if (_soundController.IsSoundPlaying("PF_FX_Zipline_Slide") == false)
            {
                _soundController.PlaySound("PF_FX_Zipline_Slide", transform, -1, true, 1f);
            }
        }
        else
        {
            if (_soundController.IsSoundPlaying("PF_FX_Zipline_Slide") == true)
            {
                _soundController.StopSoundByName("PF_FX_Zipline_Slide");
            }
        }
    }

    /// <summary>
    /// Starts a bundle download; OnCreateFromPrefabDownloaded creates the object once it arrives.
    /// </summary>
    public void GetCreateFromPrefabSyncEvent(CreateFromPrefab_SyncEvent syncEvent)
    {
        CreateFromPrefab(syncEvent.PrefabName,syncEvent.ItemOffset);
    }

    /// <summary>
    /// Plays, stops or fades the named particles at the event's x and y, using this avatar's z.
    /// </summary>
    public void GetFXSyncEvent (FX_SyncEvent syncEvent)
    {
        Vector3 position = new Vector3(syncEvent.InitiatePositionX, syncEvent.InitiatePositionY, transform.position.z);

        Transform trf = transform;
        
        // A water splash that arrives just as the avatar enters water is played with no transform
        // rather than this avatar's.
        if (syncEvent.PrefabName == "FX_WaterSplash")
        {
            if (AvatarPhys.IsUnderwater && wasUnderwater == false)
            {
                trf = null;
            }
        }

        switch (syncEvent.State)
        {
            case FX_SyncEvent.FXState.Play:
                _particlesController.PlayParticles(syncEvent.PrefabName, trf, -1, position);
                break;
            case FX_SyncEvent.FXState.Stop:
                _particlesController.StopParticles(syncEvent.PrefabName, trf, -1);
                break;
			case FX_SyncEvent.FXState.Fade:
				_particlesController.FadeParticles(syncEvent.PrefabName);
				break;            
        }
    }



    /// <summary>
    /// Instantiates the downloaded prefab at the world origin with no rotation, or logs an error
    /// when the bundle has no main object.
    /// </summary>
    public void OnCreateFromPrefabDownloaded(string prefabName, object data)
    {
        GameObject instanceGameObject = GameFlow.SceneData.AssetBundleDownloadManager.GetMainAssetGO(prefabName);
        
        if (instanceGameObject != null)
        {
            Quaternion rotation = Quaternion.Euler( Vector3.zero );

            GameObject.Instantiate(instanceGameObject, Vector3.zero, rotation);
        }
        else
        {
            GameFlow.LogError ("Trying to create a prefab that doesn't exist");
        }
    }


    public void CreateFromPrefab(String prefabName,float ItemOffset)
    {
        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnCreateFromPrefabDownloaded, ItemOffset, prefabName, false);
    }

    /// <summary>
    /// Needs the hook gadget to exist already, which happens when a grappling hook gadget event
    /// creates it through AddGadgetToDictionary.
    /// </summary>
    public void GetGrapplingHookSyncEvent(GrapplingHook_SyncEvent syncEvent)
    {
        if (_grapplingHookObj == null)
        {
            return;
        }
        
        GrapplingHookController ghController = _grapplingHookObj.GetComponent<GrapplingHookController>();

        Collider       platformCollider = null;
        Vector3        anchorPos = Vector3.zero;        
        Vector3        anchorOffset = Vector3.zero;

        anchorPos.x = syncEvent.AnchorPosX;
        anchorPos.y = syncEvent.AnchorPosY;
        anchorPos.z = syncEvent.AnchorPosZ;
        anchorOffset.x = syncEvent.AnchorOffsetX;
        // The anchor offset's z stays 0; only x and y come from the event.
        anchorOffset.y = syncEvent.AnchorOffsetY;

        // The literal string "null" means no interaction object; a collider is passed only when
        // the object has a PlatformController.
        if (syncEvent.InteractionObjectID != "null")
        {
            GameObject obj = GameFlow.GetSceneObject(syncEvent.InteractionObjectID);
        
            if (obj != null)
            {
                PlatformController platformController = obj.GetComponent<PlatformController>();
        
                if (platformController != null)
                {
                    platformCollider = obj.GetComponent<Collider>();
                }
            }
        }

        _grapplingHookUtility.ForceDeploy(gameObject, _grapplingHookObj, ghController.StartTransform, ghController.EndTransform,
            AvatarPhys.IsOnGround, syncEvent.DeployMode, syncEvent.ValidHit, anchorPos, anchorOffset, platformCollider, _isPlayerSlave);
    }

    /// <summary>
    /// Swing values are applied only while swinging; in any other status the event is ignored.
    /// </summary>
    public void GetGrapplingHookPositionSyncEvent(GrapplingHookPosition_SyncEvent syncEvent)
    {
        // Needed for display
        if (_grapplingHookUtility.CurrentStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_SWING)
        {
            _grapplingHookUtility.InterpolateToSwingValues(syncEvent.AngularVelocity, syncEvent.AngularAccel, syncEvent.RopeLength, syncEvent.AngularAccelDir, syncEvent.RopeAngle);
        }
    }

    /// <summary>
    /// Plays a synced animation, borrowing the clip from the local player when this avatar lacks it
    /// and giving up when the player lacks it too.
    /// </summary>
    public void GetAnimSyncEvent(Animation_SyncEvent syncEvent)
    {
        if (GameFlow.Player != null)
        {
            string animName = syncEvent.AnimName;
            // An "ALT_" prefix is removed, so "ALT_jump" is played as "jump".
            animName = animName.Replace("ALT_", string.Empty);

            if (_animationController.IsAnimationAdded(animName) == false)
            {
                AnimationController playerAnimController = GameFlow.Player.GetComponent<AnimationController>();
                AnimationClip animClip = playerAnimController.GetClip(animName);
                if (animClip != null)
                {
                    animClip.name = animName;
                    _animationController.AddAnim(animClip, animName, playerAnimController.GetWrapMode(animName));
                }
                else
                {
                    return;
                }
            }
            
            // The crossfade is skipped when the animation already plays, so repeated events do not
            // restart the fade.
            if (_animationController.CurrentlyPlayingAnimationName != animName)
            {
                _animationController.CrossFade(animName, syncEvent.AnimFadeTime);
            }

            if(_petInformation != null)
            {
                _petInformation.PlayPetSpecialAction(animName);
            }

            // Speed and time are applied to the animation reported as current after the crossfade,
            // aligning it with the sender.
            _animationController.SetSpeed(_animationController.CurrentlyPlayingAnimationName, syncEvent.AnimSpeed);
            _animationController.SetTime(_animationController.CurrentlyPlayingAnimationName, syncEvent.AnimTime);
        }
    }

    public void GetDirectionSyncEvent(Direction_SyncEvent syncEvent)
    {
        ForceDirectionX = syncEvent.Direction;
    }
    
    /// <summary>
    /// Teleports the local player through its event generator; this avatar is not moved here.
    /// </summary>
    public void GetPhysicTeleportSyncEvent(PhysicTeleport_SyncEvent syncEvent)
    {
        if (GameFlow.Player != null)
        {
            AvatarSyncEventGenerator avatarSEG = GameFlow.Player.GetComponent<AvatarSyncEventGenerator>();
            avatarSEG.TeleportToPosition(syncEvent.PositionX, syncEvent.PositionY, syncEvent.OnBackPlane, true);
        }
    }
    
    /// <summary>
    /// Makes the local player bounce off the named enemy, and adds a stomp effect above it when the
    /// enemy reports a top hit.
    /// </summary>
    public void GetBounceSyncEvent(Bounce_SyncEvent syncEvent)
    {
        if (GameFlow.Player != null)
        {            
            AvatarSyncEventGenerator avatarSEG = GameFlow.Player.GetComponent<AvatarSyncEventGenerator>();
            
            GameObject enemy = GameFlow.GetSceneObject(syncEvent.ObjectId);
            if (enemy != null)
            {
                EnemyController enemyController = enemy.GetComponent<EnemyController>();
                InterObjStatus enemyStatus = enemy.GetComponent<InterObjStatus>();
                if (enemyController != null)
                {
                    avatarSEG.ForcedBounce(enemyController.transform.position);
                    
                    if (enemyController.TopBounceHit())
                    {
                        avatarSEG.GenerateFXEvent("FX_Stomp", enemy.transform.position.x, enemy.transform.position.y + enemyStatus.StatusEffectUpOffset, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds a BouncerController configured from the local player's bouncer state, or removes it and
    /// records the time for the idle fallback.
    /// </summary>
    public void GetBouncerSyncEvent(Bouncer_SyncEvent syncEvent)
    {
        if (syncEvent.AsBouncer)
        {
            if (!_bouncerController)
            {
                _bouncerController = gameObject.AddComponent(typeof(BouncerController)) as BouncerController;
                _bouncerController.Bounce360            = false;
                _bouncerController.BounceVerticalVelocity =  GameFlow.PlayerController.StateBouncer.BounceVelocity;
                _bouncerController.AnimationStand         = GameFlow.AnimationBankManager.GetBankObject(GameFlow.PlayerController.StateBouncer.AnimationBouncer);
                _bouncerController.AnimationBouncing      = GameFlow.AnimationBankManager.GetBankObject(GameFlow.PlayerController.StateBouncer.AnimationActiveBouncer );
                _bouncerController.BouncingSound          = GameFlow.PlayerController.StateBouncer.bounceSoundFX;
            }
        }
        else
        {
            if (_bouncerController)
            {
                DestroyImmediate(_bouncerController);
                _checkAnimTime = Time.time;
            }
        }
    }

    /// <summary>
    /// Copies the underwater physics values and plays dive or surface effects only when the
    /// underwater state changes.
    /// </summary>
    public void GetUnderwaterSyncEvent(Underwater_SyncEvent syncEvent)
    {
        wasUnderwater = AvatarPhys.IsUnderwater;

        AvatarPhys.IsUnderwater = syncEvent.IsUnderwater;
        AvatarPhys.UnderwaterMaxFallSpeed = syncEvent.MaxFallSpeed;
        AvatarPhys.UnderwaterGravity = syncEvent.Gravity;
        AvatarPhys.UnderwaterAirFriction = syncEvent.AirFriction;
        AvatarPhys.UnderwaterGroundFriction = syncEvent.GroundFriction;

        // Entering water plays the dive sound and starts bubbles; leaving plays the surface sound
        // and stops them; an unchanged state plays nothing.
        if (AvatarPhys.IsUnderwater && !wasUnderwater)
        {
            _soundController.PlaySound("PF_FX_Water_Dive", transform, -1, true, 1f);
            _particlesController.PlayParticles("FX_SwimBubble", transform, -1, transform.position);
        }
        else if (!AvatarPhys.IsUnderwater && wasUnderwater)
        {
            _soundController.PlaySound("PF_FX_Water_Surface", transform, -1, true, 1f);
            _particlesController.StopParticles("FX_SwimBubble", transform, -1);
        }
    }

    /// <summary>
    /// Forwards the collision to the target as NotifyCollisionIn or NotifyCollisionOut with the
    /// event attached.
    /// </summary>
    public void GetNotifyCollisionSyncEvent(NotifyCollision_SyncEvent syncEvent)
    {
        GameObject obj = GameFlow.GetSceneObject(syncEvent.CollisionTarget);
        if (obj != null)
        {
            obj.SendMessage((syncEvent.Colliding ? "NotifyCollisionIn" : "NotifyCollisionOut"), syncEvent, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void GetAirFlowSyncEvent(AirFlow_SyncEvent syncEvent)
    {
        AvatarPhys.IsAirFlow = syncEvent.IsAirFlow;
        AvatarPhys.AirFlowForceX = syncEvent.AirFlowForceX;
        AvatarPhys.AirFlowForceY = syncEvent.AirFlowForceY;
        AvatarPhys.AirFlowAcceleration = syncEvent.AirFlowAcceleration;
    }

    /// <summary>
    /// Only swinging vines are handled; the controller is cleared first, so "null" or an unknown
    /// object leaves no vine for HandleSwingVineAnim.
    /// </summary>
    public void GetInteractionIDSyncEvent(InteractionID_SyncEvent syncEvent)
    {
        switch (syncEvent.InteractionObjectType)
        {
            case ObjectSynchronization.InteractionObjectType.SwingingVine:
                _swingController = null;
                if (syncEvent.InteractionObjectID != "null")
                {
                    GameObject obj = GameFlow.GetSceneObject(syncEvent.InteractionObjectID);
                    if (obj != null)
                    {
                        _swingController = obj.GetComponent("SwingController") as SwingController;
                    }
                }
                
                break;
        }
    }

    /// <summary>
    /// The event travels as download data so OnWeaponDownloaded can read positions and times.
    /// </summary>
    public void GetLaunchItemSyncEvent(LaunchItem_SyncEvent syncEvent)
    {
        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnWeaponDownloaded, syncEvent, syncEvent.weaponPrefabName, false);
    }

    /// <summary>
    /// A weapon leads to a second download for its projectile prefab; an explodable is instantiated
    /// directly at the event position and launched.
    /// </summary>
    private void OnWeaponDownloaded(string name, object data)
    {
        LaunchItem_SyncEvent syncEvent = data as LaunchItem_SyncEvent;

        GameObject instance = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name);
        WeaponController weaponController = instance.GetComponent<WeaponController>();
        ExplodableController ec = instance.GetComponent<ExplodableController>();
        
        if (weaponController != null)
        {
            int projectileType = GetProjectileType(name, weaponController);
            
            // A GameFlow.EffectLevel other than -1 replaces the computed projectile type.
            if(GameFlow.EffectLevel != -1)
            {
                projectileType = GameFlow.EffectLevel;
            }

            if (weaponController.ProjectilePrefab.Length > 0)
            {
                // Clamps the index to the last prefab; with two prefabs a type of 2 becomes 1.
                projectileType = Mathf.Min(projectileType, weaponController.ProjectilePrefab.Length - 1);
                GameObject prefab = weaponController.ProjectilePrefab[projectileType];
                GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnProjectileDownloaded, syncEvent, prefab.name, false);
            }
        }
        else if(ec != null)
        {
            GameObject obj = (GameObject)GameObject.Instantiate(instance, new Vector3(syncEvent.PosX, syncEvent.PosY, syncEvent.PosZ), Quaternion.identity);
            ExplodableController newExpCtrl = obj.GetComponent<ExplodableController>();
            newExpCtrl.EnableRenderer();
            newExpCtrl.Launch(syncEvent.TriggerTime, syncEvent.LifeTime);
        }
    }

	/// <summary>
	/// Works on the HUD and the local player: it marks the target acquired, logs the item use when
	/// the item is known, sends a morph event for the target, and switches the player to StateUse.
	/// </summary>
	public void LaunchTargetedWeapon ( string targetname, string formName, float duration )
	{
		AvatarSyncEventGenerator avatarSEG = GameFlow.Player.GetComponent<AvatarSyncEventGenerator>();
        GameFlow.HUDWindow.TargetTracking = false;
		GameFlow.HUDWindow.TargetAcquired = true;
		TargetName = targetname;

        A2m.Server.ItemDescription itemdesc = GameGlobals.ItemHandler.GetItemFromPrefabName("WPN_SOC_ChickenZapper01");
        if (itemdesc != null)
        {
            int itemId = itemdesc.ItemId;
            Omniture.LogOmniture("MQStats.useSocialItem", itemId, GameFlow.InfoLevel.Tribe.ToString() , GameFlow.DisplayLevelName.Replace(" ", string.Empty));
        }

		avatarSEG.GenerateMorphingEvent(duration, formName, targetname);
		GameFlow.Player.GetComponent<StateMachine>().ChangeState(typeof(StateUse));
        if (GameFlow.HUDWindow.Targetee != null)
        {
            GameFlow.HUDWindow.Targetee.SetColor( new Color( 1f , 1f , 1f ) );
        }

	}

    /// <summary>
    /// Resets the attempt count before removing, so dropped morph attempts do not force a
    /// notification.
    /// </summary>
    public bool ClearMorphs(bool notify, bool forceNotify)
    {
        _morphAttempts = 0;
        return RemoveMorphs(notify, forceNotify);
    }

    /// <summary>
    /// Returns true when an active morph was removed; otherwise it may send an empty morph event,
    /// duration 0 and no form, for this character, and returns false.
    /// </summary>
    public bool RemoveMorphs(bool notify, bool forceNotify)
    {
        MorphingStatusEffect morphEffect = GameFlow.MorphingManager.GetCurrentMorph(gameObject, false);
        if (morphEffect != null)
        {
            // Removal notifies when asked or when morph attempts were dropped while the inventory
            // was open.
            morphEffect.RemoveCurrentMorph(this, notify || _morphAttempts > 0);
            _morphAttempts = 0;
            return true;
        }
        else if(_morphAttempts > 0 || forceNotify)
        {
            AvatarSyncEventGenerator avatarSEG = GameFlow.Player.GetComponent<AvatarSyncEventGenerator>();
            avatarSEG.GenerateMorphingEvent(0,string.Empty, CharacterName);
        }
        // The attempt count is zeroed on every path.
        _morphAttempts = 0;
            return false;
    }

    /// <summary>
    /// Creates the projectile at the event position and launches it; a launched projectile with an
    /// id is registered so later hit events can find it.
    /// </summary>
    private void OnProjectileDownloaded(string name, object data)
    {
        LaunchItem_SyncEvent syncEvent = data as LaunchItem_SyncEvent;

        GameObject instance = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name);

        GameObject obj = (GameObject)GameObject.Instantiate(instance, Vector3.zero, transform.rotation);
        ProjectileController projectileController = obj.GetComponent<ProjectileController>();
        Vector3 pos = new Vector3(syncEvent.PosX, syncEvent.PosY, syncEvent.PosZ);
        obj.transform.position = pos;
        // Mirrors the projectile with the avatar: an avatar with negative x scale negates the
        // projectile's x scale.
        obj.transform.localScale = new Vector3(obj.transform.localScale.x * Mathf.Sign(transform.localScale.x), obj.transform.localScale.y, obj.transform.localScale.z);
        
        if (projectileController != null)
        {
            A2m.Server.ItemDescription itemDesc = GameGlobals.ItemHandler.GetItemFromPrefabName(syncEvent.weaponPrefabName);

            bool launchedInPoach = false;
            
            // Projectiles from items of the PoachAndWeapon action type are launched with the poach
            // flag.
            if(itemDesc != null && itemDesc.ItemActionType == A2m.Server.ItemActionType.PoachAndWeapon)
            {
                launchedInPoach = true;
            }

            projectileController.Launch(syncEvent.TriggerTime, syncEvent.SpeedX, syncEvent.SpeedY, this, syncEvent.ProjectileId, syncEvent.LifeTime, launchedInPoach);
            
            if (syncEvent.ProjectileId != -1)
            {
                AddLaunchedProjectile(projectileController, syncEvent.ProjectileId);
            }
        }

        //Process Projectile hit on resource available
        if (_lastHitProjectileSyncEvent != null && (syncEvent.ProjectileId != -1) && (_lastHitProjectileSyncEvent.ProjectileId == syncEvent.ProjectileId))
        {
            // A hit event may arrive before the projectile bundle finishes downloading;
            // GetProjectileHitSyncEvent keeps it, and it is applied here once a projectile with
            // the same id is registered.
            ProjectileController lastLaunchedProjectile = GetLaunchedProjectile(_lastHitProjectileSyncEvent.ProjectileId);
            
            if (lastLaunchedProjectile != null)
            {
                lastLaunchedProjectile.ProjectileHit(_lastHitProjectileSyncEvent);
            }
        }



    }

    /// <summary>
    /// Returns Default unless the weapon is a Throwable item in the local inventory; then the
    /// ground or air context, possibly changed by a melee weapon, picks the Alt or Air type.
    /// </summary>
    public int GetProjectileType(string weaponPrefab, WeaponController weaponController)
    {
        int projectileType = (int)AvatarSyncEventGenerator.eExtraContext.Default;

        A2m.Server.ItemDescription itemInfoFromInventory = GameFlow.InventoryManager.GetItemInfoFromInventory(weaponPrefab);

        if (itemInfoFromInventory != null && itemInfoFromInventory.ItemActionType == A2m.Server.ItemActionType.Throwable)
        {
            string context = (AvatarPhys.IsOnGround ? "Use" : "AirUse");
            MeleeWeaponController meleeController = weaponController as MeleeWeaponController;
            
            if (meleeController != null)
            {
                context = meleeController.GetContext(context, true);
            }
        
            if (context == "AltUse")
            {
                projectileType = (int)AvatarSyncEventGenerator.eExtraContext.MeleeWeaponAlt;
            }
            else if (context == "AirUse")
            {
                projectileType = (int)AvatarSyncEventGenerator.eExtraContext.MeleeWeaponAir;
            }
        }

        return projectileType;
    }

    /// <summary>
    /// The hit is remembered even when no projectile with that id is registered yet, so
    /// OnProjectileDownloaded can apply it later.
    /// </summary>
    public void GetProjectileHitSyncEvent(ProjectileHit_SyncEvent syncEvent)
    {
        ProjectileController projectileController = GetLaunchedProjectile(syncEvent.ProjectileId);
        _lastHitProjectileSyncEvent = syncEvent;

        if (projectileController != null)
        {
            projectileController.ProjectileHit(syncEvent);

            // Slave hit something :)
            GameObject obj = GameFlow.GetSceneObject(syncEvent.HitGoId);
            if (obj != null)
            {
                obj.SendMessage("ProjectileHitEvent", syncEvent, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public void ProcessDamageEvent(Damage_SyncEvent damageEvent)
    {
    }

    /// <summary>
    /// Feedback such as overhead numbers, hurt effects and revive handling is skipped for
    /// equip-originated changes; the new values are stored in every case.
    /// </summary>
    public void ProcessHealthEvent(Health_SyncEvent healthEvent)
    {
        if (String.Compare(healthEvent.Origin, "Equip") != 0)
        {
            // The overhead number shows the change, for example 8 to 5 shows -3; nothing shows
            // while current health is 0.
            if (healthEvent.Health != _health && _health != 0)
            {
                float heightOffset = 0.0f;

                if (GameFlow.PlayerController != null)
                {
                    heightOffset = GameFlow.PlayerController.PlayerStatus.StatusEffectUpOffset;
                }

                GameFlow.HUDWindow.UseOverheadStats(transform, OverheadStatsDefines.OverheadStatsTypes.OverheadStats_Health, healthEvent.Health - _health, heightOffset);
            }
            
            if (_health > healthEvent.Health)
            {
                if (OnHurt != null)
                    OnHurt (healthEvent.Health - _health, healthEvent.Origin);
                
                if (IsUnderwater())
                {
                    _particlesController.PlayParticles(UnderWaterHurtFXName, transform, -1, transform.position);
                    _soundController.PlaySound(UnderWaterHurtSoundName, transform, -1, true, 1f);
                }
            }
            
            // A revive is a change from 0 to more than 0 on the local player's mirror; it notifies
            // the HUD and returns the player to StateIdle.
            if ( (_health == 0) && (_health < healthEvent.Health) && (_connectedToMainPlayer != null) )
            {
                GameFlow.HUDWindow.PlayerWasHealed();
                GameFlow.PlayerController.GetSM().ChangeState(typeof(StateIdle));
            }
        }

        _health = healthEvent.Health;
        _maxHealth = healthEvent.MaxHealth;
        // The difference is taken against the global health before it is overwritten: a global of
        // 3 and an event health of 0 give 3.
        int diffHealth = Mathf.Abs(healthEvent.Health - GameGlobals.PlayerHealth);
        if (_connectedToMainPlayer != null)
        {
            GameGlobals.PlayerHealth = healthEvent.Health;
            GameGlobals.PlayerMaxHealth = healthEvent.MaxHealth;
        }
        
        if(healthEvent.Health == 0)
        {
            // Death removes every status effect and announces the death; only the local player's
            // mirror also logs analytics and updates the HUD.
            _statusEffectsManager.RemoveAllStatusEffects(false); //remove all! not only effect with receptions

            GameFlow.FireAvatarDeath(CharacterName);
            
            if (_connectedToMainPlayer != null)
            {
                Omniture.LogOmniture("MQStats.monkeyDeath");
                Analytics.Avatar.OnPlayerDeath(healthEvent, diffHealth);

                GameFlow.HUDWindow.PlayerDeath();
            }
        }
        
        if (_connectedToMainPlayer != null)
        {
            // The local player's PlayerStatus mirrors the synced health, and a value of 0 puts the
            // player into StateDead.
            PlayerStatus connectedPlayerStatus = (PlayerStatus)_connectedToMainPlayer.GetComponent(typeof(PlayerStatus));
            connectedPlayerStatus.Health = healthEvent.Health;
            
            if (connectedPlayerStatus.Health == 0)
            {
                GameFlow.PlayerController.GetSM().ChangeState(typeof(StateDead));
            }
        }
        
    }

    

    #region API

    public bool IsDead()
    {
        return (Health <= 0);
    }

    #endregion

    

    #region Equipment

    

    /// <summary>
    /// Only marks the request; customization is reapplied on the next character-data event.
    /// </summary>
    public void ProcessCustomizationEvent(Customization_SyncEvent customizationEvent)
    {
        _customDataRequest = true;
    }


    /// <summary>
    /// Starts the bundle download with no callback.
    /// </summary>
    public void ProcessDownloadPrefabEvent (DownloadPrefab_SyncEvent downloadEvent)
    {
        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(null, null, downloadEvent.PrefabToDownload, false);
    }

    /// <summary>
    /// Receives data for every character; the morph flag changes only for this avatar's name, and
    /// customization is reapplied only after a customization event requested it.
    /// </summary>
    private void OnSyncCharacterData(int userId, A2m.Server.SyncedPlayer player, A2m.Server.CharacterLightData characterLightData, string levelName)
    {
        if (CharacterName.Equals(characterLightData.Name))
        {
            // No Morph if fallen
            isDoNotMorph = characterLightData.IsInteractionActive(A2m.Server.CharacterLightData.InteractionStatus.Fall) || IsDead();
        }

        // Data carrying a player passes this gate once; afterwards such events return before any
        // customization is applied.
        if (player != null)
        {
            if (_characterDataReceived)
            { 
                return;
            }
            else
            {
                _characterDataReceived = true;
            }
        }

        if (_customDataRequest)
        {
            _customAvatarController.SetCustomization(characterLightData, true); //Remove cache
            _customDataRequest = false;
        }
    }

    /// <summary>
    /// Stores the new equipment on the room's data for this character and rebuilds the
    /// customization, dropping its cache.
    /// </summary>
    private void OnEquipedItems(int userId, A2m.Server.Equipment equipment)
    {
        A2m.Server.CharacterLightData characterData = GameFlow.RoomManager.Players[userId];
        if (CharacterName.Equals(characterData.Name))
        {
            characterData.Equipment = equipment;
            _customAvatarController.SetCustomization(characterData, true); //Remove cache
        }
    }

    #endregion

    /// <summary>
    /// Shows or hides both the name tag and the model; LateUpdateAvatar keeps a hidden model
    /// hidden.
    /// </summary>
    public void GetHideSyncEvent(Hide_SyncEvent syncEvent)
    {
        _displayVisual = !syncEvent.Hide;
        ShowNameTag (_displayVisual);
        DisplayModel(_displayVisual);
    }

    /// <summary>
    /// Looks the name tag up again, without destroying anything, when it has not been found yet.
    /// </summary>
    public void ShowNameTag (bool Visible)
    {
        if (_nameTagTrf == null)
        {
            ResetNameTag(false);
        }

        if (_nameTagTrf != null)
        {
            MeshRenderer nametage = _nameTagTrf.GetComponent<MeshRenderer>();
            if (nametage != null)
            {
                nametage.enabled = Visible;
            }
        }
    }
    
    /// <summary>
    /// Some starting effects get special handling first; then the source object is told and the
    /// effect manager applies the event, and stop events take this path directly.
    /// </summary>
    public void GetStatusEffectSyncEvent(StatusEffect_SyncEvent syncEvent)
    {

        if (syncEvent.Start)
        {
            switch (syncEvent.EffectType)
            {
                case A2m.Server.ItemEffectType.IncreaseMaxHealth:
                    // Sets current health to the maximum plus the effect value, so a maximum of 8
                    // and a value of 2 give 10.
                    _health = _maxHealth + syncEvent.EffectValue;
                    break;
                case A2m.Server.ItemEffectType.Flatten:
                {
                    GameObject obj = GameFlow.GetSceneObject(syncEvent.PrefabFrom);
                    
                    if (obj != null)
                    {
                        obj.SendMessage("OnHitPlayer", null, SendMessageOptions.DontRequireReceiver);
                        StomperController stomperController = obj.GetComponent("StomperController") as StomperController;
                        
                        if (stomperController != null)
                        {
                            InitiateStomp((Stomper_Movement)stomperController.Movement);
                        }
                        else
                        {
                            InitiateStomp(new StomperMovementFake(Clock.time));
                        }
                    }
                }
                    break;
                case A2m.Server.ItemEffectType.Bounce:
                case A2m.Server.ItemEffectType.BounceTop:
                    if (OnHurt != null)
                        OnHurt(0, syncEvent.PrefabFrom);
                    break;
                case A2m.Server.ItemEffectType.Morphing:
                {
                    // While the inventory menu is open a morph is not applied; qualifying attempts
                    // are counted and the method returns before the effect manager sees the event.
                    if (GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.Inventory) == true)
                    {
                        if (syncEvent.Duration > 0 && syncEvent.PrefabFrom.Length > 5)
                        {
                            _morphAttempts++;
                        }

                        return;
                    }
                }
                break;
            }
        }

        GameObject sourceObject = GameFlow.GetSceneObject(syncEvent.PrefabFrom);
        if (sourceObject != null)
        {
            sourceObject.SendMessage("OnAffectedSlaveWithStatusEffect", syncEvent, SendMessageOptions.DontRequireReceiver);
        }
        _statusEffectsManager.ApplyStatusEffect(syncEvent);
    }

    /// <summary>
    /// Init reads the flag set here when choosing visibility thresholds, so it only affects that
    /// choice when received before Init.
    /// </summary>
    void OnPlayerSlaveInit()
    {
        _isPlayerSlave = true;
    }

    /// <summary>
    /// Optionally destroys the current name tag, then looks up the name tag and pelvis again on the
    /// current visual.
    /// </summary>
    public void ResetNameTag (bool destroy)
    {
        if (destroy && (_customAvatarController != null))
        {
            CharactersHelper.DestroyNameTag(_customAvatarController.gameObject);
        }
        if (_visual != null)
        {
            _nameTagTrf = _visual.transform.FindChild(CharactersHelper.GetNameTagObjectName());
            _pelvisTrf = _visual.transform.FindChild("Monkey_REF:Monkey1/Monkey_REF:joint_Char/Monkey_REF:joint_Pelvis");
        }
    }
    /// <summary>
    /// The event is passed as download data and handled by UseDownloadedGadgetItem.
    /// </summary>
    public void GetUseGadgetSyncEvent(UseGadget_SyncEvent syncEvent)
    {
        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(UseDownloadedGadgetItem, syncEvent, syncEvent.GadgetPrefabName, false);
    }

    /// <summary>
    /// The relic attack sound plays when the event names an item or a zone.
    /// </summary>
    public void GetChargeStartSyncEvent (ChargeAttackStart_SyncEvent syncEvent)
    {
        if (syncEvent.ItemId != -1 || syncEvent.ZoneId != -1)
        {
            _soundController.PlaySound("PF_FX_Wpn_Relic_Attack", transform, -1, true, 1f);
        }

        // For the local player's mirror the charge is applied only while the player's state
        // machine is in StateChargeAttack; other avatars always hand it to the interpolator.
        if (GameFlow.Slave != null && gameObject == GameFlow.Slave)
        {
            if (GameFlow.PlayerController.GetSM().GetCurrentState().GetType() == typeof(StateChargeAttack))
            {
                _avatarInterpolator.SetChargeAction (syncEvent);
                GameFlow.PlayerController.StateChargeAttack.StartChargeAttack(syncEvent.TriggerTime);
            }
        }
        else
        {
            _avatarInterpolator.SetChargeAction (syncEvent);
        }
    }

    /// <summary>
    /// The local player stops charging only for its own mirror and only when no zone is given; the
    /// interpolator stops in every case.
    /// </summary>
    public void GetChargeStopSyncEvent (ChargeAttackStop_SyncEvent syncEvent)
    {
        if (GameFlow.Slave != null && gameObject == GameFlow.Slave)
        {
            if (syncEvent.ZoneId == -1)
            {
                GameFlow.PlayerController.StateChargeAttack.StopCharging(syncEvent.TriggerTime, syncEvent.HitId, syncEvent.PosX, syncEvent.PosY);
                
            }
        }

        _avatarInterpolator.StopCharge (syncEvent.TriggerTime, syncEvent.PosX, syncEvent.PosY);
	}

    /// <summary>
    /// Maps the gadget's snap setting to a joint on this avatar; any setting not listed falls back
    /// to the right hand.
    /// </summary>
    Transform GetGadgetJoint (GadgetDefines.SnapOnTransformType snapOnTransform)
    {
        Transform jointToSnap = null;

        if (snapOnTransform == GadgetDefines.SnapOnTransformType.Root_Transform)
        {
            jointToSnap = transform;
        }
        else if (snapOnTransform == GadgetDefines.SnapOnTransformType.LeftHand_Transform)
        {
            jointToSnap = _customAvatarController.LeftHandJoint;
        }
        else if (snapOnTransform == GadgetDefines.SnapOnTransformType.RightThumb_Transform)
        {
            jointToSnap = _customAvatarController.RightThumbJoint;
        }
        else if (snapOnTransform == GadgetDefines.SnapOnTransformType.LeftThumb_Transform)
		{
			jointToSnap = _customAvatarController.LeftThumbJoint;
		}
		else if (snapOnTransform == GadgetDefines.SnapOnTransformType.LeftCapitate_Transform) //this is the projectile hand
		{
			jointToSnap = _customAvatarController.ProjectileHandJoint;
		}
		else
        {
            jointToSnap = _customAvatarController.RightHandJoint;
        }

        return jointToSnap;
    }

    /// <summary>
    /// Adds the gadget's clip if needed, makes sure an instance exists for the prefab, then enables
    /// it on the chosen joint and forwards the status message.
    /// </summary>
    private void UseDownloadedGadgetItem(string prefabName, object data)
    {
        UseGadget_SyncEvent syncEvent = data as UseGadget_SyncEvent;

        if (syncEvent != null)
        {
            GameObject prefab = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(prefabName);
            GadgetController gadgetCtrl = prefab.GetComponent<GadgetController>();

            AnimationClip clip = gadgetCtrl.GetClip(syncEvent.StatusMsg);
            
            if (clip != null)
            {
                if (_animationController.IsAnimationAdded(clip.name) == false)
                {
                    // Gadget clips use ClampForever, so they hold their last frame when done.
                    _animationController.AddAnim(clip, clip.name, WrapMode.ClampForever);
                }
            }

            if (_gadgetsDictionnary.ContainsKey(prefabName) == false || _gadgetsDictionnary[prefabName] == null)
            {
                AddGadgetToDictionary(prefab);
            }

            GadgetController gc = _gadgetsDictionnary[prefabName];

            if (gc == null || _customAvatarController == null)
            {
                return;
            }
            
            Transform jointToSnap = GetGadgetJoint(gc.SnapOnTransform);

            // The grappling hook is enabled with no joint because UpdateGrapplingHook and
            // OnVisualUpdate position it each frame.
            if (gc.gameObject == _grapplingHookObj)
            {
                jointToSnap = null;
            }

            gc.Enable(syncEvent.Enable, jointToSnap);

            // The message "none" means no OnUse call is made.
            if (syncEvent.StatusMsg != "none")
            {
                gc.SendMessage("OnUse", syncEvent.StatusMsg, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// Removes the first key containing "Zapper" only; the break stops the loop right after the
    /// removal, since a Dictionary throws if enumeration continues after it changes.
    /// </summary>
    public void ResetGadgetDictionary()
    {
        if (_gadgetsDictionnary.Count > 0)
        {
            foreach (string key in _gadgetsDictionnary.Keys)
            {
                if (key.Contains("Zapper"))
                {
                    _gadgetsDictionnary.Remove(key);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Creates a new instance and replaces any existing entry for the name, destroying the old
    /// instance first.
    /// </summary>
    private void AddGadgetToDictionary(GameObject gadgetPrefab)
    {
        GameObject currInstantiatedGadget = (GameObject)GameObject.Instantiate(gadgetPrefab, Vector3.zero, Quaternion.identity);
        GadgetController gc = currInstantiatedGadget.GetComponent<GadgetController>();


        if (_gadgetsDictionnary.ContainsKey(gadgetPrefab.name))
        {
            if (_gadgetsDictionnary[gadgetPrefab.name] != null)
            {
                DestroyImmediate(_gadgetsDictionnary[gadgetPrefab.name].gameObject);
            }
            _gadgetsDictionnary.Remove(gadgetPrefab.name);
        }
        _gadgetsDictionnary.Add(gadgetPrefab.name, gc);


        // An instance with a GrapplingHookController becomes the avatar's hook object, replacing
        // any earlier reference.
        GrapplingHookController grapCtrl = currInstantiatedGadget.GetComponent<GrapplingHookController>();
        if (grapCtrl != null)
        {
            _grapplingHookObj = currInstantiatedGadget;
        }
    }

#region SunBlock

	/// <summary>
	/// Re-sends the active status effects to this character's party UI zone.
	/// </summary>
	public void RefreshStatusEffectZoneUI ()
	{
		_statusEffectsManager.ReapplyEffectsToUI(_uiParty.GetUIStatusEffectZone(CharacterName));
	}

#endregion

    public void ForceHideShadow(bool newValue)
    {
        if (_planeChangeVisibilityHandler != null)
        {
            _planeChangeVisibilityHandler.ForceHideShadow(newValue);
        }
    }

    public void ISetColor(Color color)
    {
        SetColor(color);
    }

    /// <summary>
    /// Refreshes the pet-mode hotkey's flag on the HUD.
    /// </summary>
    public void UpdatePetMode()
    {
        (GameFlow.HUDWindow.GetUIHotKey((int)eHotKey.ePetMode) as UIPetHotkey).UpdateHotkeyFlag();
    }

    /// <summary>
    /// Replaces the current pet when none exists, the item differs or equip is false; equipping the
    /// item that is already shown does nothing.
    /// </summary>
    public void OnEquipedPet(int userId, int petItemId, bool equip)
    {
        if (GameFlow.InfoLevel != null && GameFlow.InfoLevel.IsMonkeyBlast())
        {
            return;
        }

        UIInventory inventoryComponent = null;

        bool isPlayerPet = false;
        // Only the local player's mirror updates the inventory paper doll, the pet energy meter
        // and the tutorial context.
        if (GameFlow.Slave == gameObject)
        {
            isPlayerPet = true;
            if (GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.Inventory.MenuName) == true)
            {
                inventoryComponent = GameFlow.HUDWindow.Inventory.Menu.GetComponent<UIInventory>();
            }
            _tutorialHandler.TutorialContextChange("PET_EQUIP");
        }

        A2m.Server.ItemDescription petInfo = GameGlobals.ItemHandler.GetItemFromId (petItemId);
        if (petInfo != null)
        {
            if (_petInformation == null || _petInformation.ItemId != petItemId || !equip)
            {
                if (_petInformation != null)
                {
                    if (inventoryComponent != null)
                    {
                        inventoryComponent.PaperDollPetUpdate(false, string.Empty);
                    }

                    if (isPlayerPet)
                    {
                        GameFlow.PartyManager.PartyMembers[0].DisplayPetEnergyMeter(false,null,-1);
                    }

                    _petInformation.DestroyPet();

                    // Scene object keys are the user id, an underscore and the item id, for
                    // example 42 and 1005 give "42_1005", the same name OnPetBundleDownloadedCB
                    // gives the pet.
                    string key = userId + "_" + _petInformation.ItemId;
                    if (GameFlow.SceneObjects.ContainsKey(key))
                    {
                        GameFlow.SceneObjects.Remove(key);
                    }

                    _petInformation = null;


                }

                if (equip)
                {
                    if (inventoryComponent != null)
                    {
                        inventoryComponent.PaperDollPetUpdate(true, petInfo.PrefabName);
                    }

                    // The pet item id is passed as download data and read back in
                    // OnPetBundleDownloadedCB.
                    GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnPetBundleDownloadedCB, petItemId, petInfo.PrefabName, false);
                }
            }
        }

    }

    public void OnPetOutOfEnergy(int userID)
    {
        if(_petInformation != null)
        {
            _petInformation.PlayPetSpecialAction("outofenergy");
        }
    }

    /// <summary>
    /// Instantiates the pet, names it from the user and item ids, registers it once in the scene
    /// objects and makes it follow this avatar.
    /// </summary>
    public void OnPetBundleDownloadedCB(string assetName, object data)
    {
        PrefabInfo prefabInfo = GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName (assetName);
        AssetBundleDownload assetBundleDownload = GameFlow.SceneData.AssetBundleObjects[prefabInfo.Name];
        GameObject instance = (GameObject) assetBundleDownload.GetMainAsset();
        instance = (GameObject) GameObject.Instantiate (instance);
        PetInformation newPetInfo = instance.GetComponent<PetInformation>();
        newPetInfo.ItemId = (int)data;
        int userId = GameFlow.RoomManager.GetUserIDFromCharacterName (CharacterName);
        // An unresolved user id still names the instance, as in "-1_1005".
        if (userId == -1)
            Debug.LogWarning ("Slave user Id is null");
        instance.name = userId + "_" + newPetInfo.ItemId;


        if (!GameFlow.SceneObjects.ContainsKey (instance.name))
        {
            GameFlow.SceneObjects.Add (instance.name, instance);
        }

        _petInformation = newPetInfo;
        _petInformation.SlaveToFollow = gameObject;

        if (GameFlow.Slave == gameObject)
        {
            GameFlow.PartyManager.PartyMembers[0].DisplayPetEnergyMeter(true,instance, newPetInfo.ItemId); 
        }
    }

    /// <summary>
    /// Forwards pet state to the pet; only the local player's mirror also updates the tutorial
    /// context.
    /// </summary>
    public void GetPetSyncStateEvent(PetState_SyncEvent syncEvent)
    {
        if(_petInformation != null)
        {
            if (_connectedToMainPlayer)
            {
                _tutorialHandler.TutorialContextChange("PET_" + syncEvent.SyncType);
            }

            _petInformation.Sync(syncEvent);
        }
    }

    // Pet event should not overide pet event already with dialog box. Pile them and process them one by one
    List<Pet_SyncEvent> _pendingPetEvent = new List<Pet_SyncEvent>();
    /// <summary>
    /// Events are queued only for the local player's mirror; for other avatars they are dropped.
    /// </summary>
    public void GetPetSyncEvent(Pet_SyncEvent syncEvent)
    {
        if (_connectedToMainPlayer)
        {
            _pendingPetEvent.Add(syncEvent);
        }
    }


    /// <summary>
    /// Hands out queued events first in, first out, one per frame, and only while input is
    /// unblocked and the pet is idle; three queued events need at least three frames.
    /// </summary>
    public void ProcessPendingPetEvent()
    {
        if (_pendingPetEvent.Count > 0 && _connectedToMainPlayer && GameFlow.InputController.IsInputBlocked() == false && 
            _petInformation != null && _petInformation.StateMachine != null && _petInformation.StateMachine.GetCurrentState().GetType() == typeof(PetStateIdle))
        {
            _petInformation.Event(_pendingPetEvent[0]);
            _pendingPetEvent.RemoveAt(0);
        }
    }


    public CustomAvatarController CustomAvatarController { get { return _customAvatarController; } }
}
