/*
 * Drives a networked enemy avatar: health, death, stomp reactions, name tag, looping sound and
 * status-effect visuals. Init caches sibling components and registers for SFX toggles.
 * SetHealth(AiHealth_SyncEvent) detects death and arms a timed kill. UpdateAvatar then runs that
 * kill (FX, vertical shrink, notifications, hide/destroy) or the stomp squeeze, and steps the AI
 * between processing incoming and generating outgoing sync events. LateUpdateAvatar delays the
 * rendered mesh position behind the real transform by GameGlobals.InputDelay, exposed as
 * VisualPosition.
 */
using UnityEngine;
using System.Collections.Generic;

using A2m.Server;

[AddComponentMenu("Characters/Controllers/EnemyController")]
public class EnemyController : AvatarController
{
    /// <summary>
    /// Snapshot of the transform position stamped with Clock.time, queued by LateUpdateAvatar to
    /// build a delayed visual position.
    /// </summary>
    private struct TimedPosition
    {
        public Vector3 pos;
        public float time;
    }

    /// <summary>
    /// Desired loop-sound state from ActivateLoopSound, kept so SFXOffChanged can re-apply it when
    /// the global SFX switch flips.
    /// </summary>
    private bool _loopSoundIsActive;

    [MQ]
    public string OnKillMessageReceiver = string.Empty;
    [MQ]
    public int OnKillRepPoints;
    [MQ]
    public string EnemyDisplayName = string.Empty;
    [MQ]
    public int EnemyDisplayNameSize = 4;
    [MQ]
    public Vector3 EnemyDisplayNamePosition = Vector3.zero;
    [MQ]
    public Color EnemyDisplayNameColor = new Color(0.75f, 0.75f, 0.75f);
    [MQ]
    public bool TopBounceImmune;
    [MQConstant]
    public ItemEffectType EnemyEffectType = ItemEffectType.WALKTHROUGH;
    [MQ]
    public bool CanAutoScale = true;
    [MQ]
    public bool CanAutoScaleResistance = true;
    [MQ]
    public bool CanAutoScaleDamage = true;
    [MQ]
    public int EnemyLevelOffset = 0;
    [MQ]
    public string OnDeathTargetID;
    [MQ]
    public EnemyScalingType EnemyScalingType;

    /// <summary>
    /// AudioSource for enemy constant looping sound. It can be null if enemy produces no looping sound.
    /// This source should have Loop enabled
    /// and MaxDistance which corresponds to hearing range of the monster.
    /// Additionally, all sound data should be loaded and ready to play before level start up.
    /// </summary>
    public AudioSource LoopSound;

    public float SqueezeAmplitude = 0.5f;
    public float SqueezeFrequency = 10.0f;
    public float SqueezeRestoreAmplitude = 0.03f;

    public Transform CollectionJoint;

    public string OnKillRepOrbPrefabName;

    public EnemyStatusEffect[] StatusEffects;

    public string onBounceDamageSound;
    public GameObject OnKillFXPrefab;
    public GameObject LastHitFXPrefab;

    public bool ScaleDownOnDeath = true;
    public float DelayBeforeKill = 0.0f;

    public int Level;
    public bool HasLifeBar = false;

    private GameObject _nameTagObject;
    private InterObjStatus _avatarStatus;
    private AIEventController _eventController;
    /// <summary>
    /// Position history ordered oldest first; entries leave from index 0 once older than
    /// GameGlobals.InputDelay.
    /// </summary>
    private List<TimedPosition> _lastPositions = new List<TimedPosition>();
    private GameObject _spawner;
    private Vector3 _visualPosition;
    private AIController _aiController;
    private bool _justStomped;
    /// <summary>
    /// Latched by the death branch of SetHealth(AiHealth_SyncEvent) so death handling runs once;
    /// cleared only by a revive from zero health.
    /// </summary>
    private bool _isDead;
    private float _defaultVolume = 1.0f;

    /// <summary>
    /// Current Y scale during the death shrink; starts at the spawn Y scale and is clamped to 0..1
    /// as it shrinks.
    /// </summary>
    private float _deadScale = 1.0f;
    /// <summary>
    /// Time at which the death sequence may start; -1 means none pending, and UpdateAvatar treats
    /// -1 with a dead status as finished.
    /// </summary>
    private float _timeBeforeKill = -1;
    /// <summary>
    /// Y scale restored after squeeze and death shrink; ApplyModifiers updates it.
    /// </summary>
    private float _defaultHeight;
    private float _defaultAmplitude;
    /// <summary>
    /// False for suicide deaths so UpdateAvatar skips OnKillFXPrefab.
    /// </summary>
    private bool _renderKillFX;

    private PlaneChangeVisibilityHandler _planeChangeVisibilityHandler;

    protected bool _usePlaneChangeVisibility = true;

    /// <summary>
    /// Holds the spawned kill FX instance, not a prefab; being non-null stops a second spawn.
    /// </summary>
    private GameObject _killFXPrefab;

    protected Transform _pincerTransform;

    private Projector _shadow;

    public Vector3 VisualPosition
    {
        get { return _visualPosition; }
    }

    public bool IsDead
    {
        get { return _isDead; }
    }

    protected override void Init()
    {
        GameFlow.SFXOffChanged += SFXOffChanged;
        _avatarStatus = this.GetComponent<InterObjStatus>();
        _eventController = this.GetComponent<AIEventController>();
        // Seeds the delayed position so it is valid before LateUpdateAvatar has a full history.
        _visualPosition = transform.position;
        _aiController = this.GetComponent<AIController>();
        
        if (null != _soundController)
        {
            _soundController.AddSoundBank(onBounceDamageSound);
        }

        if (null != LoopSound)
        {
            _defaultVolume = LoopSound.volume;
        }

        // Both shrink start and restore height come from the Y scale at init, before any
        // ApplyModifiers call.
        _deadScale = transform.localScale.y;

        _defaultHeight = transform.localScale.y;
        // Stored because the squeeze decays SqueezeAmplitude itself; it is reset to this value
        // when the squeeze ends.
        _defaultAmplitude = SqueezeAmplitude;

        _matchScaleWithDirectionInX = true;

        if (transform.FindChild("Spite_Pincer_Rock_REF:Char") != null)
        {
            _pincerTransform = transform.FindChild("Spite_Pincer_Rock_REF:Char");
        }

        if (_statusEffectsManager == null)
        {
            // Created only when the base class has not already set one up.
            _statusEffectsManager = new StatusEffectsManager(this);
        }

        _shadow = this.gameObject.GetComponentInChildren<Projector>();
        if (_shadow != null)
        {
            // Registration happens only when a child Projector exists; ShowObject later adds and
            // removes this object from GameFlow.Projectors.
            GameFlow.RegisterProjector(this.gameObject);
        }

        if (_usePlaneChangeVisibility)
        {
            _planeChangeVisibilityHandler = new PlaneChangeVisibilityHandler(this.gameObject, GameFlow.GameQualitySettings.Medium, GameFlow.GameQualitySettings.High, false);
            if (_planeChangeVisibilityHandler != null)
            {
                // Runs the handler's setup as a coroutine, so it completes over later frames after
                // Init returns.
                StartCoroutine(_planeChangeVisibilityHandler.PreparePlaneChangeHandler());
            }
        }
    }

    public void OnDisable()
    {
        if (_planeChangeVisibilityHandler != null)
        {
            _planeChangeVisibilityHandler.OnDisable();
        }

        // Pairs with the subscriptions in Init and OnEnable so a disabled enemy stops reacting to
        // SFX toggles.
        GameFlow.SFXOffChanged -= SFXOffChanged;
    }

    public virtual void SetHealth(int health)
    {
        _avatarStatus.Health = health;
    }

    public virtual void SetMaxHealth(int maxHealth)
    {
        _avatarStatus.MaxHealth = maxHealth;
    }

    /// <summary>
    /// Applies a server health update. A value above the current health counts as a heal or
    /// respawn: it suppresses the death branch for this event and, if health was 0, re-shows the
    /// object and clears _isDead. Otherwise, when the status reports dead and _isDead is not yet
    /// set, it arms the kill timer, chooses kill FX (none for suicide), disables collisions and may
    /// log analytics.
    /// </summary>
    public virtual void SetHealth(AiHealth_SyncEvent syncEvent)
    {
        bool alive = true;
        if (syncEvent.Health > _avatarStatus.Health)
        {
            alive = false;

            if (_avatarStatus.Health == 0)
            {
                ShowObject(true);
                _isDead = false;
            }
        }

        // Stats are written before the Dead() check so that check sees the new health.
        SetHealth(syncEvent.Health);
        _avatarStatus.Damage = syncEvent.Damage;
        _avatarStatus.ShowNumbers = syncEvent.ShowNumbers;
        _avatarStatus.Resistance = syncEvent.Resistance;
        _avatarStatus.Resisted = syncEvent.Resisted;

        if (alive && _avatarStatus.Dead() && _isDead == false)
        {
            _isDead = true;

            // With DelayBeforeKill 0 the death sequence starts on the next UpdateAvatar pass; with
            // 0.5 it starts half a second later.
            _timeBeforeKill = Time.time + DelayBeforeKill;
            if (syncEvent.Suicide)
            {
                _renderKillFX = false;
            }
            else
            {
                _renderKillFX = true;
                if (LastHitFXPrefab != null)
                {
                    GameObject fx = (GameObject)Instantiate(LastHitFXPrefab, transform.position, Quaternion.identity);
                    fx.transform.parent = RoomManager.GetInstancedFolder().transform;
                }
            }

            // Stops the corpse colliding during the delay and shrink.
            if (this.rigidbody)
            {
                this.rigidbody.detectCollisions = false;
            }

            // Analytics fire only when the event originates from the local slave and SSO data
            // holds a public ID.
            if (GameFlow.Slave != null &&
                syncEvent.Origin == GameFlow.Slave.name &&
                GameGlobals.SSOInfo.ContainsKey(CharacterInfoHandler.ExternalProperties.PUBLIC_ID))
            {
                Omniture.LogOmniture("MQStats.monsterDefeated",
                    new object[]{
                        GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.TRIBE_NAME],
                        GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.PUBLIC_ID],
                        GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.TRIBE_NUMBER],
                        GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.USER_LEVEL],
                        GameFlow.InfoLevel.Tribe.ToString(),
                        GameFlow.DisplayLevelName.Replace(" ", string.Empty),
                        this.GetComponent<ObjectUniqueId>().ObjectId
                    });
            }
        }
    }

    /// <summary>
    /// Returns true when the stomp is accepted: the enemy is not immune and no squeeze is already
    /// running. Setting _justStomped starts the squeeze in UpdateAvatar and blocks repeated stomps
    /// until it ends.
    /// </summary>
    public bool TopBounceHit()
    {
        bool isEnemyKilled = false;

        if (!TopBounceImmune && _justStomped == false)
        {
            // Squeeze animation
            _soundController.PlaySound(onBounceDamageSound, transform);
            _justStomped = true;
            isEnemyKilled = true;
        }

        return isEnemyKilled;
    }

    public void SetSpawner(GameObject spawner)
    {
        _spawner = spawner;
    }

    /// <summary>
    /// Creates the name tag lazily on the first call with a non-empty EnemyDisplayName, then each
    /// frame keeps its X-scale sign matching the enemy's and sets its local Y rotation from the
    /// enemy's world Y rotation.
    /// </summary>
    private void UpdateNameTag()
    {
        if (!string.IsNullOrEmpty(EnemyDisplayName))
        {
            if (_nameTagObject == null)
            {
                Vector3 position = EnemyDisplayNamePosition;

                BoxCollider collider = ((Component)transform).GetComponent<BoxCollider>();
                if (collider != null)
                {
                    // Lifts the tag above the box collider: a collider 2 units tall raises it by
                    // 3.
                    position.y += collider.size.y + 1;
                }

                _nameTagObject = CharactersHelper.AddNameTagMesh(this.gameObject, GameFlow.RoomManager.NameTagMaterial, EnemyDisplayName, EnemyDisplayNameColor, EnemyDisplayNameSize, position, null, null, null);

                if (_nameTagObject != null)
                {
                    if (transform.localScale.y < 0)
                    {
                        _nameTagObject.transform.localScale = new Vector3(-_nameTagObject.transform.localScale.x, _nameTagObject.transform.localScale.y, _nameTagObject.transform.localScale.z);
                    }

                    _nameTagObject.SetActiveRecursively(true);
                }
            }

            if (_nameTagObject != null)
            {
                if (Mathf.Sign(transform.localScale.x) != Mathf.Sign(_nameTagObject.transform.localScale.x))
                {
                    _nameTagObject.transform.localScale = new Vector3(Mathf.Sign(transform.localScale.x) * Mathf.Abs(_nameTagObject.transform.localScale.x), _nameTagObject.transform.localScale.y, _nameTagObject.transform.localScale.z);
                }
                _nameTagObject.transform.localEulerAngles = new Vector3(0, Mathf.Sign(-transform.localScale.x) * this.gameObject.transform.eulerAngles.y, 0);
            }
        }
    }

    /// <summary>
    /// Per-frame avatar logic, in order: name tag, pincer scale, AI step, timed death sequence,
    /// hide/destroy of a finished death or the stomp squeeze, then plane-change visibility.
    /// </summary>
    protected override void UpdateAvatar()
    {
        UpdateNameTag();

        if (_pincerTransform != null)
        {
            // Applied every frame while the pincer child's X scale is exactly 1, so anything
            // resetting it to 1 is overridden.
            if (_pincerTransform.localScale.x == 1)
            {
                _pincerTransform.localScale = new Vector3(2.5f, 2.5f, 2.5f);
            }
        }

        if (_eventController != null && _aiController != null)
        {
            // Incoming events are applied before the AI runs so it decides on current server
            // state; outgoing events are generated after from its result.
            _eventController.ProcessSyncEvents();
            _aiController.UpdateAI();
            _eventController.GenerateSyncEvents();
        }

        // Runs only after SetHealth armed the timer and its time has passed.
        if (_avatarStatus != null && _avatarStatus.Dead() && _timeBeforeKill != -1 && Time.time >= _timeBeforeKill)
        {
            // Death/Squish anim
            //
            if (OnKillFXPrefab != null && _killFXPrefab == null && _renderKillFX == true)
            {
                _killFXPrefab = (GameObject)Instantiate(OnKillFXPrefab, transform.position, Quaternion.identity);
                _killFXPrefab.transform.parent = RoomManager.GetInstancedFolder().transform;
            }
            if (ScaleDownOnDeath)
            {
                // Shrinks by 9 units per second: at 60 fps each frame removes about 0.15, so a Y
                // scale of 1 reaches 0 in about 7 frames.
                _deadScale -= 9 * Time.deltaTime;
                _deadScale = Mathf.Clamp(_deadScale, 0.0f, 1.0f);
                Vector3 scale = transform.localScale;
                scale.y = _deadScale;
                transform.localScale = scale;

                // At zero the spawner and own components are notified, the timer is cleared so the
                // next block hides the object, and height is restored in case it is reused.
                if (_deadScale == 0)
                {
                    if (_spawner != null)
                    {
                        _spawner.SendMessage("SpawnedObjectKilled", this.gameObject, SendMessageOptions.DontRequireReceiver);
                    }
                    SendMessage("OnEnemyDead", SendMessageOptions.DontRequireReceiver);

                    _timeBeforeKill = -1;

                    scale.y = _defaultHeight;
                    transform.localScale = scale;
                }
            }
            else
            {
                if (_spawner != null)
                {
                    _spawner.SendMessage("SpawnedObjectKilled", this.gameObject, SendMessageOptions.DontRequireReceiver);
                }
                SendMessage("OnEnemyDead", SendMessageOptions.DontRequireReceiver);
                _timeBeforeKill = -1;
            }
        }

        // Also true with a dead status when no kill was ever armed, since the timer starts at -1.
        if (_avatarStatus != null && _avatarStatus.Dead() && _timeBeforeKill == -1)
        {
            ShowObject(false);
        
            if (_spawner != null)
            {
                // Spawned enemies, and enemies under the instanced folder, are destroyed; others
                // stay hidden so a later health rise can re-show them.
                Destroy(this.gameObject);
            }

            if (this.transform.parent == RoomManager.GetInstancedFolder().transform)
            {
                Destroy(this.gameObject);
            }
        }
        else if (_justStomped)
        {
            // Damped sine: with SqueezeFrequency 10 the period is 2π/(π/2·10) = 0.4 s, and the
            // height is _defaultHeight·(1−|func|).
            float func = SqueezeAmplitude * Mathf.Sin( Mathf.PI/2 * SqueezeFrequency * Time.time );
            // Decays per frame, not per second: 0.5 minus 0.03 per frame reaches 0 after 17
            // frames, whatever the frame rate.
            SqueezeAmplitude -= SqueezeRestoreAmplitude;

            float restorationAmplitude = _defaultHeight * ( 1 - Mathf.Abs(func) );
            var squish = new Vector3(transform.localScale.x, restorationAmplitude, transform.localScale.z);
            transform.localScale = squish;

            if (SqueezeAmplitude <= 0)
            {
                _justStomped = false;
                SqueezeAmplitude = _defaultAmplitude;
            }
        }

        if (_planeChangeVisibilityHandler != null)
        {
            _planeChangeVisibilityHandler.Update();
        }
    }

    /// <summary>
    /// Shows or hides the model, name tag and projector registration together, and records
    /// visibility with the plane-change handler.
    /// </summary>
    private void ShowObject(bool show)
    {
        if ( show )
            GameFlow.Projectors.Add(this.gameObject);
        else
            GameFlow.Projectors.Remove(this.gameObject);

        if (_planeChangeVisibilityHandler != null)
        {
            _planeChangeVisibilityHandler.SetVisibilityBackup(show);
        }

        this.DeactivateVisualRendering = !show;

        DisplayModel(show);

        if (_nameTagObject != null)
        {
            _nameTagObject.SetActiveRecursively(show);
        }
    }

    protected override void HandleDirection()
    {
        base.HandleDirection();

        // With no forced X direction but a forced orientation, eases the enemy towards facing -Z
        // at RotationSpeed times the physics speed factor.
        if (ForceDirectionX == 0 && ForceOrientation != Vector3.zero)
        {
            float speed = RotationSpeed * AvatarPhys.SpeedFactor;
            transform.localRotation = Quaternion.Slerp(transform.localRotation, Quaternion.LookRotation(new Vector3(0f, 0f, -1f)), Time.deltaTime * speed);
        }
    }

    /// <summary>
    /// Keeps the skinned mesh GameGlobals.InputDelay behind the real transform. Example with delay
    /// 0.12 and entries at 0.00, 0.05, 0.10, 0.15: at 0.15 the 0.00 entry is 0.15 old and is
    /// popped, becoming the visual position; the 0.05 entry is 0.10 old, so popping stops.
    /// </summary>
    protected override void LateUpdateAvatar()
    {
        // promote the current _mesh position to be a visual position
        // if it's old enough
        TimedPosition curPos;
        curPos.time = Clock.time;
        curPos.pos = transform.position;
        _lastPositions.Add(curPos);
        while (true)
        {
            if (_lastPositions.Count == 0)
            {
                break;
            }
            TimedPosition oldPos = _lastPositions[0];
            float delta = Clock.time - oldPos.time;
            if (delta < 0)
            {
                // should never get here, but sometimes we do right after game start
                _lastPositions.Clear();
            }
            if ((Clock.time - oldPos.time) < GameGlobals.InputDelay)
            {
                break;
            }
            // The last entry popped this frame becomes the visual position; if none is old enough
            // it stays unchanged.
            _visualPosition = oldPos.pos;
            _lastPositions.RemoveAt(0);
        }
        // force _skinnedMesh to visual position
        if (_skinnedMeshRenderer)
        {
            _skinnedMeshRenderer.transform.position = _visualPosition;
        }
    }

    //- Generic deflect & spite 
    //
    public void OnDeflectFXDownloaded(string prefabName, object data)
    {
        GameObject deflectFx_AB = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(prefabName);
        if (deflectFx_AB != null)
        {
            GameObject particles = (GameObject)Instantiate(deflectFx_AB, transform.position, Quaternion.identity);
            particles.transform.parent = transform;
        }
    }

    //- Generic deflect & spite 
    //
    public void PlayDeflectFX()
    {
        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnDeflectFXDownloaded, null, "FX_ShieldResist", false);
    }


    //- Status Effect FX 
    //
    public void ApplyStatusFX(ItemEffectType statusEffectType, bool apply)
    {
        foreach (EnemyStatusEffect effect in StatusEffects)
        {
            if (effect.Type == statusEffectType)
            {
                if (apply == true)
                {
                    if (_particlesController != null)
                    {
                        _particlesController.PlayParticles(effect.FXName, transform, -1, transform.position);
                    }               
                    if (_soundController != null)
                    {
                        _soundController.PlaySound(effect.SFXName, transform);
                    }
                }
                else
                {
                    if (_particlesController != null)
                    {
                        _particlesController.StopParticles(effect.FXName, transform);
                    }               
                    if (_soundController != null)
                    {
                        _soundController.StopSoundByName(effect.SFXName);
                    }
                }
                break;
            }
        }
    }

    public void GetProjectileHitSyncEvent(ProjectileHit_SyncEvent syncEvent)
    {
        // Forwards the hit to the projectile this enemy launched with that ID; nothing happens if
        // none is found.
        ProjectileController p = GetLaunchedProjectile(syncEvent.ProjectileId);

        if (p != null)
        {
            p.ProjectileHit(syncEvent);
        }
    }

    /// <summary>
    /// Scales the whole transform and re-bases _defaultHeight so squeeze and post-death restore
    /// keep the modified height.
    /// </summary>
    public void ApplyModifiers(float scaleModifier)
    {
        transform.localScale *= scaleModifier;

        _defaultHeight = transform.localScale.y;
    }

    /// <summary>
    /// Sums per-level defense: level 1 gives 1, each level i ≥ 2 gives (i−1)/8 + 2.5, then
    /// truncates. Level 3: 1 + 2.625 + 2.75 = 6.375 → 6. Level 0 or below gives 0.
    /// </summary>
    public int GetDefenceValue()
    {
        float defense = 0;
        for (int i = 1; i <= Level; ++i)
        {
            if (i == 1)
            {
                defense += 1;
            }
            else
            {
                defense += ((i - 1) / 8f) + 2.5f;
            }
        }
        return (int)defense;
    }

    /// <summary>
    /// Same pattern for resistance: level 1 gives 2, each level i ≥ 2 gives (i−1)/10 + 2. Level 3:
    /// 2 + 2.1 + 2.2 = 6.3 → 6.
    /// </summary>
    public int GetResistancesValue()
    {
        float resistance = 0;
        for (int i = 1; i <= Level; ++i)
        {
            if (i == 1)
            {
                resistance += 2;
            }
            else
            {
                resistance += ((i - 1) / 10f) + 2;
            }
        }
        return (int)resistance;
    }

	public void OnSyncEvent(SyncEvent syncEvent)
	{
		SyncEvent.EventType eventType = syncEvent.Type;

		// Only ObjectScaled events are handled; other types are ignored.
		switch (eventType)
		{
		case SyncEvent.EventType.ObjectScaled:
			ProcessAIObjectScaledEvent(new AIObjectScaled_SyncEvent(syncEvent));
			break;
		}
	}
	
	public void ProcessAIObjectScaledEvent(AIObjectScaled_SyncEvent syncEvent)
    {
	    // Uses the plain int overload, so rescaling neither triggers the death/revive logic nor
	    // arms a kill.
	    SetHealth(syncEvent.Health);
        SetMaxHealth(syncEvent.MaxHealth);
        Level = syncEvent.Level;

        _avatarStatus.UpdateLevel(Level);
        _avatarStatus.UpdateLifeBar(Level);
    }

    public void CameraShake(int a)
    {
        // Starts a camera shake with fixed parameters on each call.
        GameFlow.CameraManager.SetCamShake(1.0f, 4.0f, 30f);
    }

    public void ActivateLoopSound(bool activate)
    {
        _loopSoundIsActive = activate;
        // Sound plays only when activated and the global SFX switch is not off.
        LoopSound.enabled = activate && !GameFlow.SFXOff;
    }

    private void OnEnable()
    {
        // Removing before adding keeps repeated enable cycles from stacking the same handler.
        GameFlow.SFXOffChanged -= SFXOffChanged;
        GameFlow.SFXOffChanged += SFXOffChanged;
    }

    private void SFXOffChanged()
    {
        if (LoopSound != null)
        {
            LoopSound.enabled = _loopSoundIsActive && !GameFlow.SFXOff;
        }
    }

    public override void Update()
    {
        base.Update();

        if (LoopSound != null)
        {
            // Scales from the volume captured in Init each frame, so changes to the adjustment
            // apply without compounding.
            LoopSound.volume = _defaultVolume * GameFlow.VOVolumeAdjustment;
        }
    }
}
