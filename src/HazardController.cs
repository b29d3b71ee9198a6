/*
 * Manages a damage hazard that moves between Idle, Warning and Hit as avatars enter and leave its
 * area. Avatars are reported through collision notifications that name them by scene ID. Start
 * sets up the animations at random start offsets and, when a LinearPlatform is present, a
 * plane-change visibility handler. Update can cycle the hazard active and inactive on a timed
 * schedule that init data anchors, switching the hit particles and sound. In HitOnlyVisible mode
 * Update also rechecks each colliding avatar's invisibility to choose between Warning and Idle. In
 * this class, Hit is entered only from TriggerReceiver events in HitOnlyVisible mode.
 */
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;


[AddComponentMenu("GameObjects/Hazards/HazardController")]
public class HazardController : DataComponentAccessor
{
    public enum HazardState
    {
        Idle = 0,
        Warning,
        Hit,
        Count
    }

    [MQ]
    public string HurtEffect = "StandardDamage";
    [MQConstant]
    public string NullifyingEffect = string.Empty;
    [MQ]
    public float HurtLenght = 0;
    [MQ]
    public float InitialDamageDelay = 0;
    [MQ]
    public float DamageDelay = 0;
    [MQ]
    public bool DeathPlane = false;
    [MQAttributeSerializePrefabValue]
    public bool HitOnlyVisible = false;
    
    [MQ]
    public float InitialProgressRatio = 0.0f;
    [MQ]
    public float ActiveDuration = 0;
    [MQ]
    public float DeactivationDuration = 0;
    [MQ]
    public float HealthRatioDamage = 0.1f;
    [MQConstant] 
    public int HurtSelfOnDamage = 0;

    public AnimationClip AnimationIdle;
    public AnimationClip AnimationWarning;
    public AnimationClip AnimationHit;
    public bool FadeHitFX = false;

    public string PrefabCloseFX = string.Empty;
    public string PrefabFarFX = string.Empty;
    public string PrefabHitFX = string.Empty;
    public string PrefabHitSFX = string.Empty;
    public string DamageSound = string.Empty;


    protected AnimationController _animationController;
    protected HazardState _currentState = HazardState.Idle;    

    /// <summary>
    /// Avatars currently inside the area, each listed at most once.
    /// </summary>
    protected List<AvatarController> _listCollidingID = new List<AvatarController>();
    protected List<AvatarController> _listCollidingHitID = new List<AvatarController>();
    /// <summary>
    /// Colliding avatars that are not invisible, kept only in HitOnlyVisible mode. Warning holds
    /// while this list is non-empty.
    /// </summary>
    protected List<AvatarController> _listWarningID = new List<AvatarController>();

    protected bool _changeToWarningState = false;
    protected float _changeToWarningStateTime = 0;

    protected bool _init = true;
    
    protected ParticlesController _particlesController;
    protected SoundController _soundcontroller;
    protected float _startTime;

    /// <summary>
    /// Clock time that anchors the active/inactive cycle. -1 means no schedule was given, which
    /// turns the cycle off.
    /// </summary>
    protected float _activationStartTime = -1.0f;
    /// <summary>
    /// Starts active, so entries count until the first ActiveDuration has elapsed.
    /// </summary>
    protected bool _isActive = true;

    protected PlaneChangeVisibilityHandler _planeChangeVisibilityHandler;

    #region MonoBehaviour methods

    void Awake()
    {
    }

    public virtual void Start()
    {

        _animationController = GetComponent<AnimationController>();
        _particlesController = GetComponent<ParticlesController>();
        _soundcontroller = GetComponent<SoundController>();

        if (gameObject.animation != null &&
            _animationController != null)
        {
            _animationController.RegisterAnimation(gameObject.animation);

            // A looping default clip that plays automatically is taken over and started at a
            // random point in its length.
            if (gameObject.animation.clip != null &&
                gameObject.animation.wrapMode == UnityEngine.WrapMode.Loop &&
                gameObject.animation.playAutomatically)
            {
                _animationController.AddAnim(gameObject.animation.clip, "Default", UnityEngine.WrapMode.Loop);

                float time = UnityEngine.Random.Range(0.0f, gameObject.animation.clip.length);
                _animationController.Play("Default");
                _animationController.SetTime("Default", time);
            }


            // Idle starts at a random time only when AddAnim reports that the clip was added.
            bool initialized = _animationController.AddAnim(AnimationIdle, "idle", WrapMode.Loop);
            if (initialized)
            {
                float time = UnityEngine.Random.Range(0.0f, AnimationIdle.length);
                _animationController.Play("idle");
                _animationController.SetTime("idle", time);
            }


            _animationController.AddAnim(AnimationHit, "hit", WrapMode.Loop);
            _animationController.AddAnim(AnimationWarning, "warning", WrapMode.Loop);

        }

        _startTime = Time.time;

        if (GetComponent<LinearPlatform>() != null)
        {
            // Created only for objects with a LinearPlatform. The handler is updated in Update and
            // is told about OnDisable.
            _planeChangeVisibilityHandler = new PlaneChangeVisibilityHandler(this.gameObject, GameFlow.GameQualitySettings.Medium, GameFlow.GameQualitySettings.High, false);
            if (_planeChangeVisibilityHandler != null)
            {
                StartCoroutine(_planeChangeVisibilityHandler.PreparePlaneChangeHandler());
            }
        }
    }

    /// <summary>
    /// Returns early when the state is unchanged. Each state's effects run only if its clip is
    /// assigned; otherwise the state changes with no animation or particle change.
    /// </summary>
    public virtual void ChangeState(HazardState state)
    {
        if (_currentState == state) {
            return;
        }

        _currentState = state;
        
        if (_currentState == HazardState.Warning &&
            AnimationWarning != null) {

            _animationController.CrossFade("warning", 0.1f);

            ResetParticles();
            _particlesController.PlayParticles(PrefabCloseFX, transform, -1, transform.position);
        }
        else if (_currentState == HazardState.Hit &&
            AnimationHit != null ) {

            // Hit is not crossfaded again while it is already playing.
            if (_animationController.CurrentlyPlayingAnimationName != "hit")
            {
                _animationController.CrossFade("hit", 0.2f);
            }
        }
        else if (_currentState == HazardState.Idle &&
                AnimationIdle != null ) {


            _animationController.CrossFade("idle",0.2f);
            ResetParticles();
            _particlesController.PlayParticles(PrefabFarFX, transform, -1, transform.position);
        }
    }

    public void OnDisable()
    {
        if(_planeChangeVisibilityHandler != null)
        {
            _planeChangeVisibilityHandler.OnDisable();
        }
    }

    protected virtual void Update()
    {
        // The timed cycle runs only when both durations are non-zero and init data supplied a
        // start time.
        if (ActiveDuration != 0.0f && DeactivationDuration != 0.0f && _activationStartTime != -1.0f) {

            float currentTime = Clock.time;

            if (_isActive && currentTime - _activationStartTime > ActiveDuration) {

                
                // The anchor advances by exactly the duration, not to the current time, so the
                // cycle keeps its phase. Example: with a start of 10 and ActiveDuration 3, the
                // first frame past 13 sets the anchor to 13 and deactivates the hazard.
                _activationStartTime = _activationStartTime + ActiveDuration;
                _isActive = false;
                

                if (FadeHitFX) {
                    _particlesController.FadeParticles(PrefabHitFX);
                } else {
                    _particlesController.StopParticles(PrefabHitFX, transform, -1);
                }

                if (_soundcontroller != null && !string.IsNullOrEmpty(PrefabHitSFX)) {
                    _soundcontroller.StopSoundByName(PrefabHitSFX);
                }

            } else if (!_isActive && currentTime - _activationStartTime > DeactivationDuration) {

                _activationStartTime = _activationStartTime + DeactivationDuration;
                _isActive = true;

                _particlesController.PlayParticles(PrefabHitFX, transform, -1, transform.position);

                if (_soundcontroller != null && !string.IsNullOrEmpty(PrefabHitSFX)) {
                    _soundcontroller.PlaySound(PrefabHitSFX, transform, -1, false, 1.0f);
                }
            }
            
        }

        // Visibility is rechecked for every colliding avatar each frame, because invisibility can
        // start or end while the avatar is inside.
        if (HitOnlyVisible) {
            for (int i = 0; i < _listCollidingID.Count; i++) {
                CheckVisibility(_listCollidingID[i]);
            }
        }

        if(_planeChangeVisibilityHandler != null)
        {
            _planeChangeVisibilityHandler.Update();
        }

    }

    protected void SetCollisionIn(AvatarController playerHitten)
    {
        if (!_listCollidingID.Contains(playerHitten)) {

            _listCollidingID.Add(playerHitten);

            // In HitOnlyVisible mode an entry alone does not warn; CheckVisibility decides on the
            // next Update.
            if (!HitOnlyVisible && _currentState != HazardState.Warning) {
                ChangeState(HazardState.Warning);
            }
        }
    }

    protected void SetCollisionOut(AvatarController playerHitten)
    {
        if (_listCollidingID.Contains(playerHitten)) {

            _listCollidingID.Remove(playerHitten);
            _listWarningID.Remove(playerHitten);

            // Returns to Idle only when the last avatar has left.
            if (_listCollidingID.Count <= 0 && _currentState != HazardState.Idle) {
                ChangeState(HazardState.Idle);
            }
        }
    }
    #endregion

    #region MQ methods
    public void OnInitData(List<string> args)
    {
        if (args.Count > 0) {
            // float.Parse throws on malformed input.
            _activationStartTime = float.Parse(args[0], CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Keeps _listWarningID in step with the avatar's invisibility. It then sets Warning while any
    /// listed avatar is visible, without leaving Hit, or sets Idle when none is, which does leave
    /// Hit. It runs once per colliding avatar, so the last call decides the state.
    /// </summary>
    void CheckVisibility(AvatarController playerHitten)
    {
        if (_listWarningID.Contains(playerHitten) &&
            playerHitten.StatusEffectsManager.IsEffectRunning(A2m.Server.ItemEffectType.Invisibility)) {

            _listWarningID.Remove(playerHitten);

        } else if (!_listWarningID.Contains(playerHitten) &&
            !playerHitten.StatusEffectsManager.IsEffectRunning(A2m.Server.ItemEffectType.Invisibility)) {

            _listWarningID.Add(playerHitten);
        }


        if (_listWarningID.Count > 0) {
            if (_currentState != HazardState.Hit) {
                ChangeState(HazardState.Warning);
            }
        } else {
            ChangeState(HazardState.Idle);
        }
    }

    public virtual void OnSyncEvent(SyncEvent receivedEvent)
    {

        // Only HitOnlyVisible hazards respond. An activating trigger sets Hit, and a deactivating
        // one falls back to Warning.
        if (receivedEvent.Type == SyncEvent.EventType.TriggerReceiver && HitOnlyVisible) {

            TriggerReceiver_SyncEvent trig = new TriggerReceiver_SyncEvent(receivedEvent);


            if (trig.Activate) {
                ChangeState(HazardState.Hit);
            } else {
                ChangeState(HazardState.Warning);
            }

        }
    }

    public virtual void NotifyCollisionIn(NotifyCollision_SyncEvent syncEvent)
    {
        GameObject theOtherGO = GameFlow.GetSceneObject(syncEvent.TargetID);

        // While the hazard is inactive, entries are ignored.
        if (_isActive &&
            theOtherGO != null) {

            AvatarController avController = theOtherGO.GetComponent<AvatarController>();
            if (avController != null) {
                SetCollisionIn(avController);
            }
        }
    }

    public virtual void NotifyCollisionOut(NotifyCollision_SyncEvent syncEvent)
    {

        GameObject theOtherGO = GameFlow.GetSceneObject(syncEvent.TargetID);

        if (theOtherGO != null) {

            AvatarController avController = theOtherGO.GetComponent<AvatarController>();

            if (avController != null) {
                SetCollisionOut(avController);
            }
        }
    }
    #endregion

    public void OnHitPlayer()
    {
        if (DamageSound != string.Empty) {
            _soundcontroller.PlaySound(DamageSound, transform, -1, true, 1.0f);
        }
    }

    /// <summary>
    /// Stops every named particle prefab, so the next state's effect starts alone.
    /// </summary>
    protected void ResetParticles()
    {
        if (!string.IsNullOrEmpty(PrefabFarFX)) {
            _particlesController.StopParticles(PrefabFarFX, transform, -1);
        }

        if (!string.IsNullOrEmpty(PrefabHitFX)) {
            _particlesController.StopParticles(PrefabHitFX, transform, -1);
        }

        if (!string.IsNullOrEmpty(PrefabCloseFX)) {
            _particlesController.StopParticles(PrefabCloseFX, transform, -1);
        }
    }
}
