/*
 * Watches the local player's avatar and turns changes in its animation, facing, motion, physics
 * settings, platforms, grappling hook, vines, launchers, water and air flow into sync events
 * stamped with GameFlow.Slave's name and Clock.time. GenerateSyncEvent is the single entry point:
 * each call ticks two forced-resync timers and then runs the per-topic generators in a fixed order
 * before storing the position used for the next velocity estimate. Each generator compares live
 * state with the last value it recorded or sent, and uses AddSyncEvent when something meaningful
 * changed. Otherwise it uses AddSyncEventInLocalQueue or sends nothing. The _forceEvents and
 * _forcePhysic flags, set by ForceSyncEvents and ForcePhysicSync, are read by the generators
 * during one pass and cleared at its end. Public methods such as GenerateFXEvent,
 * GenerateEmoteEvent, GenerateHurtEvent and TeleportToPosition are called from outside to emit
 * one-off events or move the avatar.
 */
using System;
using UnityEngine;

/// <summary>
/// Builds on EventController, whose AddSyncEvent, AddSyncEventInLocalQueue and
/// AddSyncEventInServerQueue receive every event made here, and whose GenerateSyncEvent hook this
/// class overrides.
/// </summary>
public class AvatarSyncEventGenerator : EventController
{
    /// <summary>
    /// Per-axis velocity change below which a non-forced basic physics send counts as "nothing
    /// changed" and may be swallowed.
    /// </summary>
    private const float MIN_VELOCITY_THRESHOLD = 0.001f;
    /// <summary>
    /// Period in seconds of the forced animation and direction resend, counted down in
    /// GenerateSyncEvent.
    /// </summary>
    private const float MAX_DELAY_BEFORE_SYNC_EVENTS = 2.0f;
    /// <summary>
    /// Period in seconds of the forced basic physics and physics status resend, which also sets
    /// when the performance text is rebuilt.
    /// </summary>
    private const float MAX_DELAY_BEFORE_PHYSIC_SYNC_EVENTS = 3.0f;

    // The use context of a thrown weapon: its value is the index into WeaponController.ProjectilePrefab.
    public enum eExtraContext
    {
        Default,
        MeleeWeaponAlt,
        MeleeWeaponAir
    }

    private AnimationController _animationController;
    private AvatarController _avatarController;
    private string _currentAnimName;
    private int _currentDirectionX;
    private Vector3 _lastPosition;
    /// <summary>
    /// True while a Hide event with hidden=true has gone out and no matching unhide has been sent
    /// yet.
    /// </summary>
    private bool _slaveHidden;
    /// <summary>
    /// Raised by ForceSyncEvents and cleared at the end of the next GenerateSyncEvent pass that
    /// gets past its level check, so it lasts for exactly one pass of the generators.
    /// </summary>
    private bool _forceEvents;
    /// <summary>
    /// Raised by ForcePhysicSync and read only by GeneratePhysicBasicEvent, then cleared together
    /// with _forceEvents.
    /// </summary>
    private bool _forcePhysic;
    /// <summary>
    /// Countdown for drift-only position sends. It is reset to 0.5 or 0.25 after each triggered
    /// basic physics send.
    /// </summary>
    private float _positionUpdateDelay;
    /// <summary>
    /// Countdown for offset-only platform sends. It is set to 0 on a platform change and to 0.5
    /// after each platform send.
    /// </summary>
    private float _platformUpdateDelay;
    /// <summary>
    /// Countdown for reliable rope updates while swinging on the hook. It is zeroed when a hook
    /// event is sent, so the next rope update is sent at once.
    /// </summary>
    private float _grapplingHookUpdateDelay;
    private SwingController _currentSwingController;
    private PlatformController _currentMovingPlatform;
    private UnderwaterDetector _currentUnderwaterLayer;
    private AirFlowController _currentAirFlowLayer;
    private MovingPlatformClient _movingPlatformClient;
    private Collider _currentClimbOnPlatform;
    private StateMachine _stateMachine;
    private GrapplingHook.GrapplingHookStatus _lastGrapplingHookStatus;

    /// <summary>
    /// Last basic physics event passed to AddSyncEvent. Its position and velocity are the baseline
    /// for every trigger and swallow test, and it stays null until the first send.
    /// </summary>
    private PhysicBasic_SyncEvent _lastPhysicBasicSyncEvent;
    private PhysicStatus_SyncEvent _lastPhysicStatusSyncEvent;
    private Platform_SyncEvent _lastPlatformSyncEvent;

    private float _lastAnimSpeed = 1.0f;

    private float _forcedSyncUpdateDelay = MAX_DELAY_BEFORE_SYNC_EVENTS;
    private float _forcedPhysicSyncUpdateDelay = MAX_DELAY_BEFORE_PHYSIC_SYNC_EVENTS;
    private Vector3 _lastPlatformOffset = Vector3.zero;

    /// <summary>
    /// Sentinel far outside any real rotation, so the first frame in StateCrossBridge always
    /// differs and sends a Rotation event.
    /// </summary>
    private float _targetRotationY = -99999.0f;

    private CharacterController _characterController;
    private float _originalCharacterControllerCenterY;
    private float _originalCharacterControllerSizeY;
    private float _currentCharacterControllerCenterY;
    private float _currentCharacterControllerSizeY;

    /// <summary>
    /// Counts non-forced GeneratePhysicStatusEvent calls since the last forced one. It is the
    /// numerator of the sync-rate figure.
    /// </summary>
    private int _syncCount = 0;
    private float _lastSyncTime = 0f;
    /// <summary>
    /// Performance summary carried by every physics status event. It stays empty until the first
    /// forced physics pass builds it.
    /// </summary>
    private string _lastPerfText = string.Empty;

    public AvatarSyncEventGenerator()
        : base()
    {
    }

    /// <summary>
    /// Caches the sibling components every generator reads, so Start must run before the first
    /// GenerateSyncEvent pass.
    /// </summary>
    public override void Start()
    {
        base.Start();
        _avatarController = GetComponent<AvatarController>();
        _animationController = GetComponent<AnimationController>();
        _movingPlatformClient = GetComponent<MovingPlatformClient>();
        _stateMachine = GetComponent<StateMachine>();

        // Seeds the previous position so the first velocity estimate measures real movement rather
        // than distance from the origin.
        _lastPosition = transform.position;

        _characterController = GetComponent<CharacterController>();
        // The original center and height are the reference for GeneratePhysicPrimitiveEvent. The
        // center is sent as an offset from this value, so an unchanged collider sends 0.
        _originalCharacterControllerCenterY = _characterController.center.y;
        _currentCharacterControllerCenterY = _originalCharacterControllerCenterY;
        _originalCharacterControllerSizeY = _characterController.height;
        _currentCharacterControllerSizeY = _originalCharacterControllerSizeY;
    }

    protected override void GenerateSyncEvent()
    {
        // In Monkey Blast levels or when no level name is set, nothing is generated. Timers do not
        // tick and any pending force flags stay raised until a pass gets through.
        if (GameFlow.InfoLevel.IsMonkeyBlast() || string.IsNullOrEmpty(GameFlow.InfoLevel.Name))
        {
            return;
        }

        bool syncForced = false;
        bool syncPhysicForced = false;

        // Both timers count down by frame time. At 60 fps (about 0.0167 s per call) the 2 s timer
        // fires after about 120 calls and the 3 s timer after about 180, then each is refilled to
        // its full period.
        _forcedSyncUpdateDelay -= Time.deltaTime;
        _forcedPhysicSyncUpdateDelay -= Time.deltaTime;
        if (_forcedSyncUpdateDelay <= 0.0f)
        {
            syncForced = true;
            _forcedSyncUpdateDelay = MAX_DELAY_BEFORE_SYNC_EVENTS;
        }

        if (_forcedPhysicSyncUpdateDelay <= 0.0f)
        {
            syncPhysicForced = true;
            _forcedPhysicSyncUpdateDelay = MAX_DELAY_BEFORE_PHYSIC_SYNC_EVENTS;
        }

        // Order matters here. The basic physics generator runs before the grappling hook and
        // platform generators, so it sees the hook status and moving platform they recorded on the
        // previous pass. The hook position generator runs after GenerateGrapplingHookEvent, so it
        // sees this pass's status.
        GenerateAnimationEvent(syncForced);
        GenerateDirectionEvent(syncForced);
        GeneratePhysicBasicEvent(syncPhysicForced);
        GeneratePhysicStatusEvent(syncPhysicForced);
        GenerateGrapplingHookEvent();
        GenerateSwingingVineEvent();
        GeneratePlatformEvent();
        GenerateGrapplingHookPositionEvent();
        GenerateRotationEvent();
        GenerateLauncherEvent();
        GenerateClimbOnPlatformEvent();
        GenerateUnderwaterEvent();
        GenerateAirFlowEvent();
        GeneratePhysicPrimitiveEvent();

        // Stored only after every generator has run, so the velocity in GeneratePhysicBasicEvent
        // is the displacement over exactly one pass.
        _lastPosition = transform.position;

        syncForced = false;
        // Clearing the flags here makes a force request cover one complete pass of all generators
        // that check them.
        _forceEvents = false;
        _forcePhysic = false;
    }

    /// <summary>
    /// Sends nothing when GameFlow.Slave is null. The item is requested with a trailing value of
    /// zero.
    /// </summary>
    private void GenerateCreateItemEvent(string itemName)
    {
        if (GameFlow.Slave != null)
        {
            CreateFromPrefab_SyncEvent syncEvent = new CreateFromPrefab_SyncEvent(
                GameFlow.Slave.name,
                Clock.time,
                itemName,
                0.0f);

            AddSyncEvent(syncEvent);
        }
    }

    /// <summary>
    /// The bool form maps true to FXState.Play and false to FXState.Stop. The overload below takes
    /// any FXState directly.
    /// </summary>
    public void GenerateFXEvent(string prefabName, float instantiatePositionX, float instantiatePositionY, bool create)
    {
        FX_SyncEvent syncEvent = new FX_SyncEvent(
            GameFlow.Slave.name,
            Clock.time,
            prefabName,
            instantiatePositionX,
            instantiatePositionY,
            create ? FX_SyncEvent.FXState.Play : FX_SyncEvent.FXState.Stop);

        AddSyncEvent(syncEvent);
    }

    public void GenerateFXEvent(string prefabName, float instantiatePositionX, float instantiatePositionY, FX_SyncEvent.FXState state)
    {
        FX_SyncEvent syncEvent = new FX_SyncEvent(
            GameFlow.Slave.name,
            Clock.time,
            prefabName,
            instantiatePositionX,
            instantiatePositionY,
            state);

        AddSyncEvent(syncEvent);
    }

    public void GenerateNotifyCollisionEvent(string CollisionObjectId, bool colliding, string message)
    {
        NotifyCollision_SyncEvent syncEvent = new NotifyCollision_SyncEvent(
            GameFlow.Slave.name,
            Clock.time,
            CollisionObjectId,
            colliding,
            message);

        AddSyncEvent(syncEvent);
    }

    /// <summary>
    /// Same as the two-argument overload with ignoreEmoteInMedals set to false. Neither overload
    /// takes a clock time.
    /// </summary>
    public void GenerateEmoteEvent(string emoteName)
    {
        Emote_SyncEvent syncEvent = new Emote_SyncEvent(
            GameFlow.Slave.name,
            emoteName, false);

        AddSyncEvent(syncEvent);
    }

    public void GenerateEmoteEvent(string emoteName, bool ignoreEmoteInMedals)
    {
        Emote_SyncEvent syncEvent = new Emote_SyncEvent(
            GameFlow.Slave.name,
            emoteName, ignoreEmoteInMedals);

        AddSyncEvent(syncEvent);
    }

    private void GenerateGrapplingHookEvent()
    {
        GrapplingHookUtility grapplingHook = GameFlow.PlayerController.StateGrapplingHook.GetGrapplingHookUtility();

        // Because && binds tighter than ||, an event is sent either when the hook enters DEPLOY or
        // SWING from INACTIVE, RETRACT or DEPLOY_PENDING, or whenever _forceEvents is set,
        // whatever the status. Moving directly between DEPLOY and SWING sends nothing.
        if((grapplingHook.CurrentStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_DEPLOY ||
            grapplingHook.CurrentStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_SWING) &&
            (_lastGrapplingHookStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_INACTIVE ||
            _lastGrapplingHookStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_RETRACT ||
            _lastGrapplingHookStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_DEPLOY_PENDING) || _forceEvents)
        {
            if(_forceEvents)
            {
                // On a forced resend the gadget state is refreshed before its anchor data is read.
                GameFlow.PlayerController.StateGrapplingHook.ForceGadgetUpdate();
            }

            Vector3 anchorPosition = grapplingHook.GetAnchorPosition();
            Vector3 anchorOffset = grapplingHook.GetAnchorOffset();
            // The string "null" is the sentinel for an anchor that is not a platform. Platform
            // anchors are identified by the ObjectId of their ObjectUniqueId.
            string anchorId = "null";
            bool collideObject = false;

            // Zeroing this makes GenerateGrapplingHookPositionEvent, which runs later in the same
            // pass, count below zero and send a reliable rope update right after the hook event.
            _grapplingHookUpdateDelay = 0.0f;

            if (grapplingHook.HookHitStatus == GrapplingHook.HookHitStatus.HOOK_HIT_VALID)
            {
                collideObject = true;
            }

            if (grapplingHook.AnchorCollider != null)
            {
                PlatformController platform = grapplingHook.AnchorCollider.GetComponent<PlatformController>();
                if(platform != null)
                {
                    ObjectUniqueId uniqueId = platform.GetComponent<ObjectUniqueId>();
                    anchorId = uniqueId.ObjectId;
                }
            }

            GrapplingHook_SyncEvent syncEvent = new GrapplingHook_SyncEvent(
                GameFlow.Slave.name,
                Clock.time,
                anchorId,
                anchorPosition.x,
                anchorPosition.y,
                anchorPosition.z,
                anchorOffset.x,
                anchorOffset.y,
                collideObject,
                grapplingHook.GetDeployMode());

            AddSyncEvent(syncEvent);
        }

        // Recorded on every call, not only when sending, so the transition test compares against
        // last pass's status.
        _lastGrapplingHookStatus = grapplingHook.CurrentStatus;
    }

    protected void GenerateSwingingVineEvent()
    {
        // Sends when the vine changes, including grabbing, releasing or switching vines, or when
        // forced. Releasing sends the "null" id.
        if(_currentSwingController != GameFlow.PlayerController.StateSwing.GetCurrentSwingController() || _forceEvents)
        {
            string swingingVineId = "null";
            _currentSwingController = GameFlow.PlayerController.StateSwing.GetCurrentSwingController();
            if(_currentSwingController != null)
            {
                ObjectUniqueId uniqueId = _currentSwingController.GetComponent<ObjectUniqueId>();
                swingingVineId = uniqueId.ObjectId;
            }

            InteractionID_SyncEvent syncEvent = new InteractionID_SyncEvent(
                GameFlow.Slave.name,
                Clock.time,
                swingingVineId,
                ObjectSynchronization.InteractionObjectType.SwingingVine,
                true);

            AddSyncEvent(syncEvent);
        }
    }

    /// <summary>
    /// Fires only when the climb-on collider changes, and sends only if the new collider belongs to
    /// a PlatformController. Leaving a platform or climbing onto a non-platform updates the stored
    /// collider but sends nothing, and _forceEvents has no effect here.
    /// </summary>
    protected void GenerateClimbOnPlatformEvent()
    {
        Collider climbOnCollider = GameFlow.PlayerController.StateClimbUp.GetClimbOnCollider();
        if(_currentClimbOnPlatform != climbOnCollider)
        {
            string platformId = "null";
            _currentClimbOnPlatform = climbOnCollider;
            if(_currentClimbOnPlatform != null && _currentClimbOnPlatform.GetComponent<PlatformController>() != null)
            {
                Vector3 toColliderOffset = GameFlow.PlayerController.StateClimbUp.GetToColliderOffset();
                ObjectUniqueId id = _currentClimbOnPlatform.GetComponent<ObjectUniqueId>();
                platformId = id.ObjectId;
                ClimbOnPlatform_SyncEvent syncEvent = new ClimbOnPlatform_SyncEvent(
                    GameFlow.Slave.name,
                    Clock.time,
                    platformId,
                    toColliderOffset.x,
                    toColliderOffset.y);

                AddSyncEvent(syncEvent);
            }
        }
    }

    protected void GenerateAnimationEvent(bool forced)
    {
        // Sends on a clip change, a speed change of the stored clip, a forced resend or the
        // periodic timer. The speed test reads the speed of the previously stored clip name,
        // before it is replaced below.
        if(_currentAnimName != _animationController.CurrentlyPlayingAnimationName || _animationController.GetSpeed(_currentAnimName) != _lastAnimSpeed || _forceEvents || forced)
        {
            _currentAnimName = _animationController.CurrentlyPlayingAnimationName;
            _lastAnimSpeed = _animationController.GetSpeed(_currentAnimName);
            // The current playback time and fade time are included so the receiver can start the
            // clip at the same point.
            float time = _animationController.GetTime(_currentAnimName);
            float fadeTime = _animationController.AnimFadeTime;

            Animation_SyncEvent syncEvent = new Animation_SyncEvent(
                GameFlow.Slave.name,
                Clock.time,
                forced,
                _currentAnimName,
                _lastAnimSpeed,
                time,
                fadeTime);

            AddSyncEvent(syncEvent);
        }
    }

    protected void GenerateRotationEvent()
    {
        StateCrossBridge stateCrossBridge = GetComponent<StateCrossBridge>();
        // Rotation is synced only while the state machine is in StateCrossBridge. Outside it
        // _targetRotationY keeps its last value, so re-entering with the same target sends nothing
        // unless forced.
        if(_stateMachine.GetCurrentState().GetType() == typeof(StateCrossBridge))
        {
            if(stateCrossBridge.TargetRotationY != _targetRotationY || _forceEvents)
            {
                _targetRotationY = stateCrossBridge.TargetRotationY;
                Rotation_SyncEvent syncEvent = new Rotation_SyncEvent(
                    GameFlow.Slave.name,
                    Clock.time,
                    stateCrossBridge.TargetRotationY);

                AddSyncEvent(syncEvent);
            }
        }
    }

    protected void GenerateDirectionEvent(bool forced)
    {
        // ForceDirectionX is compared as an int. Any change, a forced resend or the 2 s timer
        // sends it.
        if(_currentDirectionX != _avatarController.ForceDirectionX || _forceEvents || forced)
        {
            _currentDirectionX = _avatarController.ForceDirectionX;
            Direction_SyncEvent syncEvent = new Direction_SyncEvent(
                GameFlow.Slave.name,
                Clock.time,
                forced,
                _currentDirectionX);

            AddSyncEvent(syncEvent);
        }
    }

    protected void GeneratePhysicBasicEvent(bool forced)
    {
        // The current state is read through a cast of _avatarController to PlayerController, so
        // this generator expects the avatar to be a player controller.
        State currentState = ((PlayerController)_avatarController).GetSM().GetCurrentState();

        // On a moving platform (as recorded by the previous pass's GeneratePlatformEvent), on a
        // vine or in a charge attack, no basic physics is produced at all. The drift timer does
        // not tick and the baseline event stays unchanged.
        if(_currentMovingPlatform != null ||
           GameFlow.PlayerController.StateSwing.GetCurrentSwingController() != null ||
           currentState.GetType() == typeof(StateChargeAttack))
        {
            return;
        }

        // Before the first send the baseline is the origin. That does not matter because a null
        // baseline always sends.
        Vector3 lastSynchronizedPosition = new Vector3(0.0f,0.0f,0.0f);
        if(_lastPhysicBasicSyncEvent != null)
        {
            lastSynchronizedPosition = new Vector3(
                _lastPhysicBasicSyncEvent.PositionX,
                _lastPhysicBasicSyncEvent.PositionY,
                _lastPhysicBasicSyncEvent.PositionZ);
        }

        // Velocity is the displacement since the previous pass divided by frame time. For example,
        // moving 0.1 units in 0.02 s gives 5 units/s on that axis.
        Vector3 velocity = (transform.position - _lastPosition) / Time.deltaTime;

        Vector3 positionDiffFromSynchronized =  transform.position - lastSynchronizedPosition;
        // This counts down every frame while basic physics is generated. Position drift alone
        // triggers a send once it drops below 0, which is 0.5 s after a 0.5 reset or 0.25 s
        // after a 0.25 reset.
        _positionUpdateDelay -= Time.deltaTime;

        PhysicBasic_SyncEvent syncEvent = new PhysicBasic_SyncEvent(
            GameFlow.Slave.name,
            Clock.time,
            forced,
            transform.position.x,
            transform.position.y,
            transform.position.z,
            velocity.x,
            velocity.y,
            velocity.z,
            _avatarController.AvatarPhys.IsOnGround);

        // A reliable send is triggered by any of these. The first event. Drift of more than 0.1
        // units from the last sent position (sqrMagnitude above 0.01) once the timer has run out.
        // A jump start, where vertical speed goes from at most 0.1 to above 1. A horizontal or
        // depth velocity change of more than 2. Any axis stopping (from above 0.1 to below 0.01).
        // A change of ground contact. Any force flag.
        if (_lastPhysicBasicSyncEvent == null ||
            (_positionUpdateDelay < 0.0f && positionDiffFromSynchronized.sqrMagnitude > 0.01f) ||
            (_lastPhysicBasicSyncEvent.VelocityY <= 0.1f && velocity.y > 1.0f) ||
            (Mathf.Abs(_lastPhysicBasicSyncEvent.VelocityX - velocity.x) > 2.0f) ||
            (Mathf.Abs(_lastPhysicBasicSyncEvent.VelocityZ - velocity.z) > 2.0f) ||
            ((Mathf.Abs(_lastPhysicBasicSyncEvent.VelocityX) > 0.1f) && (Mathf.Abs(velocity.x) < 0.01f)) ||
            ((Mathf.Abs(_lastPhysicBasicSyncEvent.VelocityY) > 0.1f) && (Mathf.Abs(velocity.y) < 0.01f)) ||
            ((Mathf.Abs(_lastPhysicBasicSyncEvent.VelocityZ) > 0.1f) && (Mathf.Abs(velocity.z) < 0.01f)) ||
            _lastPhysicBasicSyncEvent.OnGround != _avatarController.AvatarPhys.IsOnGround || _forceEvents || _forcePhysic || forced)
        {

            // During the spawn animation the position is sent with zero velocity, so the remote
            // copy does not extrapolate from the spawn movement.
            if (_animationController.CurrentlyPlayingAnimationName == "spawn")
            {
                PhysicBasic_SyncEvent syncEventtmp = new PhysicBasic_SyncEvent(
                  GameFlow.Slave.name,
                  Clock.time,
                  forced,
                  transform.position.x,
                  transform.position.y,
                  transform.position.z,
                  0,
                  0,
                  0,
                  _avatarController.AvatarPhys.IsOnGround);

                syncEvent = syncEventtmp;
            }

            // While swinging on the hook or a vine, drift sends may repeat every 0.25 s instead of
            // every 0.5 s. The timer is reset here even if the event is then swallowed.
            if (_lastGrapplingHookStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_SWING || _currentSwingController != null)
            {
                _positionUpdateDelay = 0.25f;
            }
            else
            {
                _positionUpdateDelay = 0.5f;
            }

            bool swallowSyncEvent = false;
            // Forced sends (the timer's and ForceSyncEvents'), and the very first send, are never swallowed.
            if (!forced && !_forceEvents && _lastPhysicBasicSyncEvent != null)
            {
                // The swallow test compares the event about to be sent, with zeroed velocity
                // during spawn, against the last one actually sent. A send triggered only by
                // ForcePhysicSync can still be swallowed.
                float diffVelX = Mathf.Abs(syncEvent.VelocityX - _lastPhysicBasicSyncEvent.VelocityX);
                float diffVelY = Mathf.Abs(syncEvent.VelocityY - _lastPhysicBasicSyncEvent.VelocityY);
                float diffVelZ = Mathf.Abs(syncEvent.VelocityZ - _lastPhysicBasicSyncEvent.VelocityZ);
                bool sameGroundStatus = syncEvent.OnGround == _lastPhysicBasicSyncEvent.OnGround;

                // Next state requires check at every physic update. We need to send data for correct remote prediction
                if (GameFlow.PlayerController.AvatarPhys.IsAirFlow ||
                    currentState.GetType() == typeof(StateCrawl) ||
                    currentState.GetType() == typeof(StateSwim) ||
                    currentState.GetType() == typeof(StateSpiderWeb) ||
                    currentState.GetType() == typeof(StateShimmy) ||
                    currentState.GetType() == typeof(StateFall) ||
                    (currentState.GetType() == typeof(StateWalk) && GameFlow.PlayerController.AvatarPhys.SpeedFactor < 1.0f))
                {

                    swallowSyncEvent = false;
                }
                else
                {
                    // If nothing has changed, and physics settings are the same there is no need to send this event
                    swallowSyncEvent = (sameGroundStatus && 
                                        diffVelX < MIN_VELOCITY_THRESHOLD &&
                                        diffVelY < MIN_VELOCITY_THRESHOLD &&
                                        diffVelZ < MIN_VELOCITY_THRESHOLD);
                    
                }
                

                if(!swallowSyncEvent)
                {
                    _lastPhysicBasicSyncEvent = syncEvent;
                    AddSyncEvent(syncEvent);
                }
                else
                {
                    GameFlow.PerformanceToolsManager.BenchmarkSyncEventsSwallowed++;
                }
            }
            else
            {
                _lastPhysicBasicSyncEvent = syncEvent;
                AddSyncEvent(syncEvent);
            }
        }
        else
        {
            // When nothing triggers a send, the event goes to the local queue and the baseline is
            // not replaced. Later trigger tests keep comparing against the last reliably sent
            // event.
            AddSyncEventInLocalQueue(syncEvent);
        }
    }


    protected void GeneratePhysicPrimitiveEvent()
    {
        // Any change to the character controller's center or height, or a forced resend, sends the
        // collider shape through the server queue.
        if (_characterController.center.y != _currentCharacterControllerCenterY ||
            _characterController.height != _currentCharacterControllerSizeY || _forceEvents)
        {
            _currentCharacterControllerCenterY = _characterController.center.y;
            _currentCharacterControllerSizeY = _characterController.height;

            // The reported height is clamped to the capsule's diameter. With radius 0.5 and height
            // 0.6, for example, 1.0 is sent, since a Unity CharacterController shorter than its
            // diameter behaves as a sphere.
            if (_currentCharacterControllerSizeY < 2.0f * _characterController.radius)
            {
                _currentCharacterControllerSizeY = 2.0f * _characterController.radius;
            }

            PhysicPrimitive_SyncEvent syncEvent = new PhysicPrimitive_SyncEvent(
                GameFlow.Slave.name,
                Clock.time,
                _currentCharacterControllerCenterY - _originalCharacterControllerCenterY,
                _currentCharacterControllerSizeY);

            AddSyncEventInServerQueue(syncEvent);
        }
    }

    protected void GeneratePhysicStatusEvent(bool forced)
    {
        // Only non-forced calls are counted. A forced call, about every 3 s, turns the count into
        // a rate and starts a new window.
        if (!forced)
        {
            _syncCount++;
        }
        else
        {
            float elapsedSeconds = Time.time - _lastSyncTime;
            // For example, 180 counted calls over 3.0 s gives 60, formatted as "60". On the first
            // forced call the window starts at time 0, because _lastSyncTime starts at 0.
            float syncsPerSecond = _syncCount / elapsedSeconds;

            // Sync Frequency
            string text = syncsPerSecond.ToString("##0");

            // Memory Usage
            string memoryValue = string.Empty;
            if (Configuration.IsStandalone || Configuration.IsFromEditor)
            {
                // Both byte counts are divided by 1,000,000 with integer division, so 52,400,000
                // bytes is reported as 52.
                memoryValue = (UnityEngine.Profiler.usedHeapSize / 1000000).ToString();
            }
            else
            {
                memoryValue = (GC.GetTotalMemory(false) / 1000000).ToString();
            }

            // The text joins the user system, sync rate, memory figure and HUD prefab mode with
            // "-", after a leading "*". It is rebuilt only here, and every later status event
            // carries it until the next forced call.
            _lastPerfText = "*" + GameGlobals.UserSystem + "-" + text + "-" + memoryValue + "-" + GameFlow.HUDWindow.PrefabMode;
            _lastSyncTime = Time.time;
            _syncCount = 0;
        }

        // Emmit physic information
        PhysicStatus_SyncEvent physicStatusSyncEvent = new PhysicStatus_SyncEvent(
            GameFlow.Slave.name,
            Clock.time,
            forced,
            _avatarController.AvatarPhys.IsGravityEnabled,
            _avatarController.AvatarPhys.ApplyGroundFriction,
            _avatarController.AvatarPhys.ApplyAirFriction,
            _avatarController.AvatarPhys.AirFrictionBonus,
            _avatarController.AvatarPhys.ForceMaxFallSpeed,
            _avatarController.AvatarPhys.SpeedFactor,
            _avatarController.AvatarPhys.GravityFactor,
            _lastPerfText);


        // Sent reliably on the first call, when any physics setting differs from the last sent
        // event, or when forced. The performance text alone never triggers a send.
        if (_lastPhysicStatusSyncEvent == null ||
            _lastPhysicStatusSyncEvent.GravityEnabled != _avatarController.AvatarPhys.IsGravityEnabled ||
            _lastPhysicStatusSyncEvent.ApplyGroundFriction != _avatarController.AvatarPhys.ApplyGroundFriction ||
            _lastPhysicStatusSyncEvent.ApplyAirFriction != _avatarController.AvatarPhys.ApplyAirFriction ||
            _lastPhysicStatusSyncEvent.AirFrictionBonus != _avatarController.AvatarPhys.AirFrictionBonus ||
            _lastPhysicStatusSyncEvent.ForceMaxFallSpeed != _avatarController.AvatarPhys.ForceMaxFallSpeed ||
            _lastPhysicStatusSyncEvent.SpeedFactor != _avatarController.AvatarPhys.SpeedFactor ||
            _lastPhysicStatusSyncEvent.GravityFactor != _avatarController.AvatarPhys.GravityFactor ||  _forceEvents || forced)
        {
            _lastPhysicStatusSyncEvent = physicStatusSyncEvent;
            AddSyncEvent(physicStatusSyncEvent);
        }
        else
        {
            AddSyncEventInLocalQueue(physicStatusSyncEvent);
        }
    }
 

    protected void GenerateGrapplingHookPositionEvent()
    {
        // Rope state is generated only while the hook status recorded this pass is SWING.
        // Otherwise nothing is produced and the timer does not tick.
        if(_lastGrapplingHookStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_SWING)
        {
            GrapplingHookUtility grapplingHook = GameFlow.PlayerController.StateGrapplingHook.GetGrapplingHookUtility();

            _grapplingHookUpdateDelay -= Time.deltaTime;

            GrapplingHookPosition_SyncEvent syncEvent = new GrapplingHookPosition_SyncEvent(
                GameFlow.Slave.name,
                Clock.time,
                grapplingHook.GetAngularVelocity(),
                grapplingHook.GetAngularAcceleration(),
                grapplingHook.GetRopeLength(),
                grapplingHook.GetAngularAccelDirection(),
                grapplingHook.GetRopeAngle());

            // A reliable rope update goes out at most every 0.5 s, or at once after
            // GenerateGrapplingHookEvent zeroes the timer. The updates in between go to the local
            // queue.
            if (_grapplingHookUpdateDelay < 0.0f || _forceEvents)
            {
                _grapplingHookUpdateDelay = 0.5f;
                AddSyncEvent(syncEvent);
            }
            else
            {
                // Add to unreliable data
                AddSyncEventInLocalQueue(syncEvent);
            }
        }
    }

    protected void GeneratePlatformEvent()
    {
        PlatformController currentMovingPlatform = _movingPlatformClient.MovingPlatform;
        string platformId = "null";
        Vector3 movingPlatformOffset = new Vector3(0.0f, 0.0f, 0.0f);
        Vector3 platformOffsetDiff = new Vector3(0.0f, 0.0f, 0.0f);

        // On a platform change the offset timer is reset to 0, so drift of more than 0.1 units on
        // the new platform can be sent right away.
        if(_currentMovingPlatform != currentMovingPlatform)
        {
            _platformUpdateDelay = 0.0f;
            // An AnimatedPlatform is recorded as no platform at all. Basic physics is therefore
            // not suppressed on it, and it is reported as "null".
            if(currentMovingPlatform != null && currentMovingPlatform.GetComponent<AnimatedPlatform>() != null)
            {
                currentMovingPlatform = null;
            }
            
            _currentMovingPlatform = currentMovingPlatform;
            if(_currentMovingPlatform != null)
            {
                ObjectUniqueId id = _currentMovingPlatform.GetComponent<ObjectUniqueId>();
                if(id != null)
                {
                    platformId = id.ObjectId;
                }
            }
        }
        else
        {
            // When the platform has not changed, the last sent id is reused, so the id comparison
            // below does not fire again. Before any send it stays "null".
            if(_lastPlatformSyncEvent != null)
            {
                platformId = _lastPlatformSyncEvent.PlatformObjectID;
            }
        }

        if(_currentMovingPlatform != null)
        {
            movingPlatformOffset = _movingPlatformClient.OnPlatformOffset;
            // The offset is compared with the offset at the last reliable send, not the previous
            // frame. Slow creep therefore builds up until it crosses a threshold.
            platformOffsetDiff = movingPlatformOffset - _lastPlatformOffset;
        }

        Platform_SyncEvent syncEvent = new Platform_SyncEvent(
            GameFlow.Slave.name,
            Clock.time,
            platformId,
            movingPlatformOffset.x,
            movingPlatformOffset.y,
            _movingPlatformClient.MovingPlatformType);

        // The timer ticks only while on a platform, so time spent off platforms does not count
        // toward the next drift send.
        if(syncEvent.PlatformObjectID != "null")
        {
            _platformUpdateDelay -= Time.deltaTime;
        }

        // Sends when there is no previous event, the platform id changed, the offset moved more
        // than 0.5 units (sqrMagnitude above 0.25), the timer expired with more than 0.1 units of
        // movement, or on a forced resend.
        if (_lastPlatformSyncEvent == null ||
            _lastPlatformSyncEvent.PlatformObjectID != platformId ||
            Vector3.SqrMagnitude(platformOffsetDiff) > 0.25f ||
            (_platformUpdateDelay < 0 && Vector3.SqrMagnitude(platformOffsetDiff) > 0.01f)|| _forceEvents)
        {
            _platformUpdateDelay = 0.5f;
            _lastPlatformSyncEvent = syncEvent;
            _lastPlatformOffset = movingPlatformOffset;
            AddSyncEvent(syncEvent);
        }
        else
        {
            // Off any platform, unsent events are dropped rather than queued locally.
            if(syncEvent.PlatformObjectID !="null")
            {
                AddSyncEventInLocalQueue(syncEvent);
            }
        }
    }

    public void GenerateHurtEvent(int damageType, int hitDamage)
    {
        Damage_SyncEvent syncEvent = new Damage_SyncEvent(
            GameFlow.Slave.name,
            Clock.time,
            damageType, 
            hitDamage);

        AddSyncEvent(syncEvent);
    }

    private void GenerateLauncherEvent()
    {
        // The state is compared by instance with the player's StateInLauncher. Hiding waits until
        // that state reports InLauncher, and each hide or unhide is sent once per transition
        // thanks to _slaveHidden.
        if(_stateMachine.GetCurrentState() == GameFlow.PlayerController.StateInLauncher)
        {
            if(GameFlow.PlayerController.StateInLauncher.InLauncher)
            {
                if(!_slaveHidden)
                {
                    _slaveHidden = true;

                    Hide_SyncEvent syncEvent = new Hide_SyncEvent(
                        GameFlow.Slave.name,
                        Clock.time,
                        true);

                    AddSyncEvent(syncEvent);
                }
            }
        }
        else
        {
            if (_stateMachine.GetCurrentState() != GameFlow.PlayerController.StateInLauncher)
            {
                if(_slaveHidden)
                {
                    _slaveHidden = false;

                    Hide_SyncEvent syncEvent = new Hide_SyncEvent(
                        GameFlow.Slave.name,
                        Clock.time,
                        false);

                    AddSyncEvent(syncEvent);
                }
            }
        }
    }

    public void GenerateUnderwaterEvent()
    {
        // Fires when the avatar enters, leaves or switches water layers, or when forced. The water
        // physics values go through the local queue.
        if(_currentUnderwaterLayer != _avatarController.GetUnderwaterLayer() || _forceEvents)
        {
            _currentUnderwaterLayer = _avatarController.GetUnderwaterLayer();
            
            if(_currentUnderwaterLayer != null)
            {
                Underwater_SyncEvent syncEvent = new Underwater_SyncEvent(
                    GameFlow.Slave.name,
                    Clock.time,
                    true,
                    _currentUnderwaterLayer.GetMaxFallSpeed,
                    _currentUnderwaterLayer.GetGravity,
                    _currentUnderwaterLayer.GetAirFriction,
                    _currentUnderwaterLayer.GetGroundFriction);

                AddSyncEventInLocalQueue(syncEvent);

                BoxCollider boxCollider = _currentUnderwaterLayer.GetComponent<BoxCollider>();
                float positionY = transform.position.y;
                if (boxCollider != null)
                {
                    // The splash height is the top face of the water's box: layer y plus box
                    // center y plus half the box height scaled by the layer's y scale. For
                    // example, a layer at y 2 with center 0, size 4 and scale 1 gives 4. Without a
                    // box collider, the splash uses the avatar's own height.
                    positionY = _currentUnderwaterLayer.transform.position.y + boxCollider.center.y + 0.5f * boxCollider.size.y * _currentUnderwaterLayer.transform.localScale.y;
                }

                // The splash FX is played only on entering or switching layers, not on leaving.
                GenerateFXEvent("FX_WaterSplash", transform.position.x, positionY, true);
            }
            else
            {
                // Leaving the water sends a disabled event with all physics values at zero.
                Underwater_SyncEvent syncEvent = new Underwater_SyncEvent(
                    GameFlow.Slave.name,
                    Clock.time,
                    false,
                    0.0f,
                    0.0f,
                    0.0f,
                    0.0f);

                AddSyncEventInLocalQueue(syncEvent);
            }
        }
    }

    public void GenerateAirFlowEvent()
    {
        // Same pattern as the underwater generator, without an FX. Entering or switching an
        // air-flow layer sends its flow, and leaving sends a disabled event with zeros, all
        // through the local queue.
        if(_currentAirFlowLayer != _avatarController.GetAirFlowLayer() || _forceEvents)
        {
            _currentAirFlowLayer = _avatarController.GetAirFlowLayer();

            if(_currentAirFlowLayer != null)
            {
                AirFlow_SyncEvent syncEvent = new AirFlow_SyncEvent(
                    GameFlow.Slave.name,
                    Clock.time,
                    true,
                    _currentAirFlowLayer.CurrentFlowX,
                    _currentAirFlowLayer.CurrentFlowY,
                    _currentAirFlowLayer.CurrentFlowAcceleration);

                AddSyncEventInLocalQueue(syncEvent);
            }
            else
            {
                AirFlow_SyncEvent syncEvent = new AirFlow_SyncEvent(
                    GameFlow.Slave.name,
                    Clock.time,
                    false,
                    0.0f,
                    0.0f,
                    0.0f);

                AddSyncEventInLocalQueue(syncEvent);
            }
        }
    }


    public void GenerateMorphingEvent(float morphTime, string morphName, string playerName)
    {
        Morph_SyncEvent syncEvent = new Morph_SyncEvent(
            GameFlow.Slave.name, 
            Clock.time,
            morphTime,
            morphName,
            playerName);

        AddSyncEvent(syncEvent);
    }

    public void ForceSyncEvents()
    {
        // Takes effect on the next GenerateSyncEvent pass that passes its level check, and is
        // cleared at the end of that pass.
        _forceEvents = true;
    }

    public void ResetPlayerData()
    {
        // Any value different from the bridge's target rotation makes the next frame in
        // StateCrossBridge send a Rotation event again.
        _targetRotationY = -9999.0f;
    }

    public void GenerateUseGadgetEvent(string gadgetPrefabName, bool enable, string statusMsg)
    {
        // A null or empty prefab name sends nothing.
        if (!string.IsNullOrEmpty(gadgetPrefabName))
        {
            UseGadget_SyncEvent syncEvent = new UseGadget_SyncEvent(
               GameFlow.Slave.name,
               Clock.time,
               gadgetPrefabName, enable, statusMsg);

            AddSyncEvent(syncEvent);
        }
    }

    public void TeleportToPosition(float posX, float posY, bool onBackPlane, bool spawn)
    {
        Debug.Log(string.Format("Teleport character to ({0}, {1}, {2}). Is spawn: {3}", posX, posY, onBackPlane ? 1 : 0, spawn ? "yes" : "no"));

        // Detaching from any moving platform first keeps platform tracking from applying the old
        // platform's movement to the new position.
        if(_movingPlatformClient != null)
        {
            _movingPlatformClient.ResetOnPlatform();
        }

        // The back plane is placed at z 20 and the front plane at z 0.
        Vector3 newPos = new Vector3(posX, posY, onBackPlane ? 20.0f : 0.0f);
        // Moving the velocity baseline together with the transform means the next pass does not
        // compute a huge velocity from the jump.
        _lastPosition = newPos;
        transform.position = newPos;

        InterObjStatus interObjStatus = GetComponent<InterObjStatus>();
        interObjStatus.OnBackPlane = onBackPlane;

        if (spawn)
        {
            PlayerController playerController = GetComponent<PlayerController>();
            // Avoid setting spawn on network
            playerController.CurrentSpawnPoint = null;
            // The spawn state starts the "spawn" animation path, during which
            // GeneratePhysicBasicEvent sends zero velocity.
            playerController.GetSM().ChangeState(typeof(StateSpawn));
        }
    }

    public void ForcedBounce(Vector3 enemyPosition)
    {
        // Passes the enemy position straight to the player's bounce state, which handles the
        // bounce itself. No sync event is made here.
        GameFlow.PlayerController.StateBounce.SignalEnemyBounce(enemyPosition);
    }

    public void ForcePhysicSync()
    {
        // Forces a basic physics send on the next pass. Unlike ForceSyncEvents, that send can
        // still be swallowed if nothing has changed.
        _forcePhysic = true;
    }
}
