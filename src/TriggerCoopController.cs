/*
 * Implements a trigger whose active state is decided by sync events rather than directly. Collider
 * enter/exit, grappling-hook hits and Activate calls queue a Trigger_SyncEvent for the server, and
 * only the event that comes back through ProcessSyncEvent flips _active and runs the activation or
 * deactivation work. A TriggerHandler built in Awake forwards collider callbacks to the enter,
 * stay and exit callbacks, and Update pumps sync events, advances that handler and drives the
 * animations. Clips are registered by name in Awake and switched between Activate, Looping,
 * LoopingRed/LoopingOff and Reset. An optional countdown based on ActiveDuration plays a ticking
 * sound and blinks the loop, with ticks getting closer together until deactivation stops it.
 */
using System;
using UnityEngine;

/// <summary>
/// Handles a trigger that can be used in co-op play. Multiple interactions are required
/// to trigger this object.
/// </summary>
[AddComponentMenu("GameObjects/Trigger/TriggerCoopController")]
[RequireComponent(typeof(SoundController))]
public class TriggerCoopController:EventController
{

    /// <summary>
    /// Each clip is registered in Awake under a fixed name ("Activate", "Looping", "LoopingRed",
    /// "LoopingOff", "Reset"), and the rest of the class refers to it only by that name.
    /// </summary>
    public AnimationClip	AnimationLoopOff; // Same animation as "AnimationLoop" but backwards. Should, in theory, match seamlessly.
    public AnimationClip AnimationActivate;
    public AnimationClip AnimationLoop;     // Os On Poignee
    public AnimationClip AnimationLoopRed; //on Poignee
    public AnimationClip AnimationReset;

    /// <summary>How many interactions will be needed for the trigger to fire.</summary>
    [MQ]
    public int	NbInteractionsNeeded = 1;
    [MQ]
    public bool	DisabledAfterActivation = false;
    [MQ]
    public bool    NbInteractionsMatchesNbPlayers = false;

    /// <summary>
    /// CanBeActivatedByPets treats a nonzero TargetLevelEditorID or TargetToDeactivateLevelEditorID
    /// as meaning the trigger has a target.
    /// </summary>
    [MQ] public int        TargetLevelEditorID=0;
    [MQ] public int        Target02LevelEditorID=0;
    [MQ] public int        Target03LevelEditorID=0;
    [MQ] public int        Target04LevelEditorID=0;
    [MQ] public int        Target05LevelEditorID=0;
    [MQ]
    public int        Target06LevelEditorID=0;
    [MQ]
    public int        Target07LevelEditorID=0;
    [MQ]
    public int        Target08LevelEditorID=0;

    [MQ] public int TargetToDeactivateLevelEditorID=0;
    [MQ] public int Target02ToDeactivateLevelEditorID=0;
    [MQ] public int Target03ToDeactivateLevelEditorID=0;
    [MQ] public int Target04ToDeactivateLevelEditorID=0;

	[MQ] public int Target01ToEnableLevelEditorID = 0;
	[MQ] public int Target02ToEnableLevelEditorID = 0;
	[MQ] public int Target03ToEnableLevelEditorID = 0;
	[MQ] public int Target04ToEnableLevelEditorID = 0;
	[MQ] public int Target05ToEnableLevelEditorID = 0;

	[MQ] public int Target01ToDisableLevelEditorID = 0;
	[MQ] public int Target02ToDisableLevelEditorID = 0;
	[MQ] public int Target03ToDisableLevelEditorID = 0;
	[MQ] public int Target04ToDisableLevelEditorID = 0;
	[MQ] public int Target05ToDisableLevelEditorID = 0;

    [MQ] public string ActiveMessage = string.Empty;
    [MQ] public string DeactiveMessage = string.Empty;
    /// <summary>
    /// Length of the ticking countdown in seconds; 0 turns the countdown off, because
    /// ActivateSoundTimer then does nothing.
    /// </summary>
    [MQ] public float  ActiveDuration = 0f;

   /// <summary>
   /// TriggerOnPressed, or a nonempty TriggeredByItemInInventory, makes collider enter request
   /// activation and collider exit request deactivation.
   /// </summary>
   [MQ] public bool TriggerOnPressed = false;
   [MQ] public bool TriggerOnFireDamage = false;
   [MQ] public bool TriggerOnEarthDamage = false;
   [MQ] public bool TriggerOnAirDamage = false;
   [MQ] public bool TriggerOnIceDamage = false;
   [MQ] public bool TriggerOnLightningDamage = false;
   [MQ] public bool TriggerOnNormalDamage = false;
   [MQ] public bool StayTriggeredOnUnpressed = false;
   [MQ] public bool StayTriggeredOnReceiverActivated = false;
    [MQ] public string TriggeredByItemInInventory = string.Empty;
   [MQ] public bool TriggerOnGrapplingHook = false;
   /// <summary>
   /// When set, Update resets the local rotation to identity every frame.
   /// </summary>
   [MQ] public bool Flip = false;
   /// <summary>
   /// When nonzero, OnActivation sends ActiveMessage to the scene object with this ID instead of to
   /// this object.
   /// </summary>
   [MQ] public int  SendActiveMessageToObjectID = 0;

   [MQ] public string QuestCompletedRequired = string.Empty;
   [MQ] public string QuestInProgressRequired = string.Empty;
   [MQ] public float TriggerRepeatDelay = 0;

    /// <summary>
    /// Only PetChain and PetSwitch let CanBeActivatedByPets return true.
    /// </summary>
    [MQ] public InteractionType InteractType = InteractionType.None;

    //TimerSound
    [MQ]
    public bool isEnable = true;
    /// <summary>
    /// An empty string turns off the tick sound; an empty TimerEndSound likewise turns off the end
    /// sound played in OnDeactivation.
    /// </summary>
    [MQ] public string TimerSound = "PF_FX_Timer"; // Sound to PLAY
    [MQ] public string TimerEndSound = "PF_FX_Timer_End"; // Sound when Animation is finishied
    public string ActivationSound;
    public string ActivatedFX;
    [MQ] public float	ActivationTimeAfterFirstInteraction = 0f;

    protected string _triggeredByID = string.Empty; // The user that activated the trigger.

	// internal data
	protected AnimationController _animationController;
	protected SoundController     _soundController;
	protected ParticlesController _particlesController;
    protected bool _active = false;                 // Activation state...
    protected bool _success = false;                // Success should always follow an activation (the server uses this information)
    /// <summary>
    /// Countdown tick intervals in seconds: ticks start 0.8 s apart and shrink toward 0.3 s.
    /// _timeNextLap is the current interval, _timeBetweenLap the Time.time of the last tick, and
    /// _diminutionLap how much each tick shortens the interval.
    /// </summary>
    protected float _timerStartedLaps = 0.8f;
    protected float _timerEndedLaps = 0.3f;
    protected float _timeNextLap = 0f;
    protected float _diminutionLap = 0f;
    protected float _timeBetweenLap = 0f;
    /// <summary>
    /// True while the countdown runs; set by ActivateSoundTimer and cleared only by OnDeactivation.
    /// </summary>
    protected bool _timerStarted = false;
    protected CameraScript  _cameraScript;
    protected TriggerHandler _triggerHandler;
    protected bool _deactivationAnimOverride = false;

    #region Public (Read-Only) Properties

    public enum InteractionType
    {
        None,
        PetSwitch,
        PetChain
    }

    /// <summary>Read-only reference to the active state of the object. Makes this object not eligible for activation if true.</summary>
    public bool Active
    {
        get { return _active; }
    }

    /// <summary>Read-only references to the success state of the object.</summary>
    public bool Success
    {
        get { return _success; }
    }

    /// <summary>Reference to the camera script for this trigger, if any.</summary>
    public CameraScript CameraScript
    {
        get { return _cameraScript; }
    }

    /// <summary>Who, if anybody, has activated this trigger.</summary>
    public string TriggeredByID
    {
        get { return _triggeredByID; }
    }
    #endregion

    #region Public (Write-Only) Properties

    /// <summary>
    /// When set to true, the Deactive animation will not be played when Deactivated.
    /// Used when the animation must be handled elsewhere.
    /// </summary>
    public bool DeactivationAnimOverride
    {
        set { _deactivationAnimOverride = value; }
    }
    #endregion


    #region MonoBehaviour Methods
    public override void Awake()
    {
        base.Awake();
        // The handler calls back into TriggerEnterCB, TriggerStayCB and TriggerExitCB, and the
        // collider messages below reach it only while this component is enabled.
        _triggerHandler = new TriggerHandler(TriggerEnterCB, TriggerStayCB, TriggerExitCB);

        _animationController = GetComponent<AnimationController>();
        _soundController     = GetComponent<SoundController>();
        _particlesController = GetComponent<ParticlesController>();

        // Update and ProcessSyncEvent play and compare against the names given here. Activate and
        // Reset hold their last frame; the three loops repeat.
        if (_animationController != null)
        {
            _animationController.RegisterAnimation(gameObject.animation);
            _animationController.AddAnim(AnimationActivate, "Activate", WrapMode.ClampForever);
            _animationController.AddAnim(AnimationLoopRed, "LoopingRed", WrapMode.Loop);
            _animationController.AddAnim(AnimationLoopOff, "LoopingOff", WrapMode.Loop);
            _animationController.AddAnim(AnimationLoop, "Looping", WrapMode.Loop);
            _animationController.AddAnim(AnimationReset, "Reset", WrapMode.ClampForever);
        }
    }

    /// <summary>
    /// Called on the first frame. Caches the camera script, if any.
    /// </summary>
    public override void Start()
    {
      base.Start();
      _cameraScript = GetComponent<CameraScript>();
    }

    void OnTriggerEnter(Collider hit)
    {
        if (enabled)
            _triggerHandler.OnTriggerEnter(hit);
    }

    void OnTriggerStay(Collider hit)
    {
        if (enabled)
            _triggerHandler.OnTriggerStay(hit);
    }

    void OnTriggerExit(Collider hit)
    {
        if (enabled)
            _triggerHandler.OnTriggerExit(hit);
    }
    #endregion

    #region Monobehaviour methods

    protected virtual void Update()
	{
        // Process new events from input controller
        GenerateSyncEvents();
        ProcessSyncEvents();

        _triggerHandler.Update();

        if (Flip)
            transform.localRotation=Quaternion.Euler(0,0,0);

        // Once the one-shot Activate clip has finished, this switches to the looping clip and
        // starts the ActivatedFX particles. Without a Looping clip, the Activate clip stays
        // clamped on its last frame.
        if (AnimationLoop != null && _animationController.CurrentlyPlayingAnimationName == "Activate")
        {
            if (!_animationController.IsPlaying("Activate"))
            {
                _animationController.Play("Looping");
                _animationController.wrapMode = WrapMode.Loop;
                if (_particlesController && !string.IsNullOrEmpty(ActivatedFX))
                {
                    _particlesController.PlayParticles(ActivatedFX, transform, -1, transform.position);
                }
            }
        }

        // A countdown tick fires when the current interval has passed since the last tick. Example
        // with ActiveDuration 10 and no Reset clip: _diminutionLap is 0.5/10 = 0.05, so ticks come
        // after 0.8, 0.75, 0.7… seconds until the interval is no longer above 0.3.
        if (_timerStarted && (Time.time - _timeBetweenLap) >= _timeNextLap)
        {
            if (_timeNextLap > _timerEndedLaps)
            {
                _timeNextLap -= _diminutionLap;
            }

            _timeBetweenLap = Time.time;

            if (TimerSound != string.Empty)
            {
                _soundController.PlaySound(TimerSound, transform, -1, true, 1f);
            }

            // Each tick toggles between Looping and LoopingRed (or LoopingOff when there is no red
            // clip), so the loop blinks faster as the intervals shrink.
            if (AnimationLoop != null && (AnimationLoopOff != null || AnimationLoopRed != null))
            {
                if (_animationController.CurrentlyPlayingAnimationName == "Looping")
                {
                    if (AnimationLoopRed != null)
                    {
                        _animationController.Play("LoopingRed");
                    }
                    else
                    {
                        _animationController.Play("LoopingOff");
                    }
                }
                else
                {
                    _animationController.Play("Looping");
                }
            }
        }
	}
    #endregion

    /// <summary>
    /// Requests activation with source ID "now" only when TriggerOnGrapplingHook is set; a hit
    /// never deactivates.
    /// </summary>
    public void OnGrapplingHookHit()
    {
        if (TriggerOnGrapplingHook)
            Activate(true, "now");
    }

    #region Protected/public Methods

    /// <summary>
    /// Activates or deactivates the trigger.
    /// </summary>
    /// <param name="activate">Whether to activate(true) or deactivate(false) the trigger.</param>
    public virtual void Activate(bool activate, string sourceID)
    {
        LogFacade.debug(LogFacade.Context.Trigger, "TriggerCoopController.Activate ActivateMessage " + ActiveMessage,this.gameObject);

        // The timer starts locally as soon as an activation is requested. OnActivation restarts it when
        // the server confirms.
        if (activate)
            ActivateSoundTimer();

        // Nothing changes _active here. The request is queued for the server and takes effect only
        // when the resulting event reaches ProcessSyncEvent.
        Trigger_SyncEvent activeStateChangeEvent = new Trigger_SyncEvent(_objectID, Clock.time, false, sourceID, activate);
        AddSyncEventInServerQueue(activeStateChangeEvent);
    }

    private void ActivateSoundTimer()
    {
        // With ActiveDuration 0 no countdown runs. Otherwise the interval resets to 0.8 s and the
        // 0.5 s of shrinkage is spread over ActiveDuration plus the Reset clip length; for
        // example, 10 s plus a 2 s Reset gives 0.5/12 ≈ 0.042 per tick.
        if (ActiveDuration != 0)
        {
            _timeNextLap = _timerStartedLaps;
            _timeBetweenLap = Time.time;
            _diminutionLap = _timerStartedLaps - _timerEndedLaps;
            if (AnimationReset != null)
            {
                _diminutionLap = _diminutionLap / (ActiveDuration + _animationController.GetLength("Reset"));
            }
            else
            {
                _diminutionLap = _diminutionLap / ActiveDuration;
            }

            // Calling this while the countdown is already running restarts it from the starting
            // interval.
            _timerStarted = true;
            if (TimerSound != string.Empty)
            {
                _soundController.PlaySound(TimerSound, transform, -1, true, 1f);
            }
        }
    }

    protected virtual void TriggerEnterCB(Collider hit)
    {
        // Pet-driven switches also notify the player object with SwitchEnter, passing this
        // trigger.
        if (CanBeActivatedByPets())
            GameFlow.Player.SendMessage("SwitchEnter",this);

        // Press-style triggers request activation on every enter, with source ID "-1";
        // ProcessSyncEvent ignores the request if the trigger is already active.
        if (TriggerOnPressed || !String.IsNullOrEmpty(TriggeredByItemInInventory)) // if this is press-off
            Activate(true, "-1");
    }

    protected virtual void TriggerStayCB(Collider hit)
    {
    }

    protected virtual void TriggerExitCB(Collider hit)
    {
        if (CanBeActivatedByPets())
            GameFlow.Player.SendMessage("SwitchExit",this);
    
        // Leaving the collider requests deactivation, so a press-style trigger stays active only
        // while something is inside it.
        if (TriggerOnPressed || !String.IsNullOrEmpty(TriggeredByItemInInventory)) // if this is press-off
            Activate(false, "-1");
    }

    /// <summary>
    /// Applies the server-confirmed state. _success is copied from every trigger event, even one
    /// that changes nothing else.
    /// </summary>
    protected override void ProcessSyncEvent(SyncEvent receivedEvent) 
    {
        if (receivedEvent.Type == SyncEvent.EventType.Trigger)
        {
            Trigger_SyncEvent e = new Trigger_SyncEvent(receivedEvent);
            _success = e.Success;
            if (e.Activate)
            {
                // Trigger off activated
                if (!_active)
                {
                    // A second activation while already active is ignored, so the first
                    // TriggeredByID is kept.
                    _active = true;
                    _triggeredByID = e.TriggeredByID;
                    if (_animationController != null)
                    {
                        // The Activate clip is skipped when the loop is already playing, so
                        // reactivating mid-loop does not restart the one-shot animation.
                        if (AnimationLoop == null || _animationController.CurrentlyPlayingAnimationName != "Looping")
                        {
                            if (AnimationActivate != null)
                            {
                                _animationController.CrossFade("Activate", 0.1f);
                                _animationController.wrapMode = WrapMode.ClampForever;
                            }
                        }
                    }
                    // Only an object whose exact type is TriggerArena skips starting the camera
                    // script here; other types, subclasses included, start it.
                    if( _cameraScript != null && GetType() != typeof(TriggerArena) )
                       _cameraScript.StartCameraScript();

                    // OnActivation receives the time stamped on the event, not the local time.
                    OnActivation( e.TriggerTime );

                    if (_soundController && !String.IsNullOrEmpty(ActivationSound))
                    {
                        _soundController.PlaySound(ActivationSound, transform);
                    }
                    // Destroying the BoxCollider stops further collider callbacks, so the trigger
                    // cannot be pressed again, and nothing in this class restores it.
                    if (DisabledAfterActivation && gameObject.GetComponent<BoxCollider>() != null)
                    {
                        GameObject.Destroy(gameObject.GetComponent<BoxCollider>());
                    }
                }
            }
            else if (! e.Activate && _active)
            {
                // Trigger off deactivated
                    _active             = false;
                    // Deactivation is handled only for an active trigger, so a repeated deactivate
                    // event does nothing.
                    _triggeredByID      = string.Empty;
                // DeactivationAnimOverride suppresses only the Reset clip; the particles still
                // stop and OnDeactivation still runs.
                if (_animationController != null && !_deactivationAnimOverride)
                {
                    // A Reset clip shorter than 0.1 s is played at once instead of through a 0.1 s
                    // crossfade.
                    if (_animationController.GetLength("Reset") < 0.1f)
                    {
                        _animationController.Play("Reset");
                        _animationController.wrapMode = WrapMode.ClampForever;
                    }
                    else
                    {
                        _animationController.CrossFade("Reset", 0.1f);
                        _animationController.wrapMode = WrapMode.ClampForever;
                    }
                }
                if (_particlesController && !string.IsNullOrEmpty(ActivatedFX))
                {
                    _particlesController.StopParticles(ActivatedFX, transform, -1);
                }

                OnDeactivation();
            }
        }
    }

    public void ForceDeactivation()
    {
        // Only the client whose Slave name matches the user that activated the trigger sends this
        // deactivation, and it goes through AddSyncEvent rather than the server queue that
        // Activate uses.
        if (_active && !String.IsNullOrEmpty(_triggeredByID) && _triggeredByID == GameFlow.Slave.name)
        {
            Trigger_SyncEvent activeStateChangeEvent = new Trigger_SyncEvent(_objectID, Clock.time, false, _triggeredByID, false);
            AddSyncEvent(activeStateChangeEvent);
        }
    }

    protected virtual void OnActivation(float activationTime)
    {
        ActivateSoundTimer();
        // ActiveMessage, if set, goes either to the object with SendActiveMessageToObjectID or to
        // this object; a missing receiver or target object is ignored without error.
        if (!String.IsNullOrEmpty(ActiveMessage))
        {
            if (SendActiveMessageToObjectID != 0)
            {
                GameObject targetObject = GameFlow.GetSceneObject(SendActiveMessageToObjectID.ToString());
                if (targetObject != null)
                    targetObject.SendMessage(ActiveMessage, null, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                SendMessage(ActiveMessage, null, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    protected virtual void OnDeactivation()
    {
        // The end sound plays only if a countdown was running, and clearing _timerStarted stops
        // the ticks in Update.
        if (_timerStarted)
        {
            if (TimerEndSound != string.Empty)
            {
                _soundController.PlaySound(TimerEndSound, transform, -1, true, 1f);
            }
            _timerStarted = false;
        }
        // DeactiveMessage always goes to this object, even when ActiveMessage is redirected to
        // another one.
        if (!String.IsNullOrEmpty(DeactiveMessage))
            SendMessage(DeactiveMessage, null, SendMessageOptions.DontRequireReceiver);
    }

    protected bool CanBeActivatedByPets()
    {
        // Example: TriggerOnPressed with TargetLevelEditorID 12 and PetSwitch returns true; the
        // same settings with InteractType None return false.
        return TriggerOnPressed&&((TargetLevelEditorID != 0)||(TargetToDeactivateLevelEditorID != 0))&&(InteractType==InteractionType.PetChain || InteractType == InteractionType.PetSwitch);
    }
    #endregion

}
