/*
 * Runs a falling hazard through Stand, Fall, Fallen and Break states that arrive from init data or
 * Drop sync events rather than being decided locally. ChangeState plays entry effects, and each
 * caller assigns _currentState right after calling it, so the comparison inside sees the previous
 * state. Update then drives the time-based parts. In Fall the object shakes during the warning
 * period and afterwards drops under constant gravity from its init position. In Fallen it breaks
 * once TimeOnGround has passed. _stateStartTime, in Clock time, anchors both.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;


[AddComponentMenu("GameObjects/Hazards/DropController")]
public class DropController : DataComponentAccessor, IShakeableObject
{
    public enum DropState
    {
        Stand = 0,
        Fall,
        Fallen,
        Break,
        Unknown
    }

    [MQ] public float TimeOnGround;
    [MQ] public float WarningTime;
    [MQConstant] public float InitialVelocity;
    [MQ] public float RespawnTime;
    [MQ] public bool StartActivated;

    public AnimationClip StandAnim;
    public AnimationClip BreakAnim;

    public string WarningFX;
    public string FallFX;
    public string HitFX;
    public string BreakFX;

    public string WarningSFX;
    public string FallSFX;
    public string HitSFX;
    public string BreakSFX;

    AnimationController _animationController;
    ParticlesController _particlesController;
    SoundController _soundController;
    Collider _collider;

    /// <summary>
    /// Unknown as the starting value makes the first ChangeState into any state run its entry
    /// effects.
    /// </summary>
    DropState _currentState = DropState.Unknown;
    Vector3 _initialPosition = Vector3.zero;
    Vector3 _currentPosition = Vector3.zero;
    /// <summary>
    /// Clock time at which the current state began. It is set from init data or from a sync event's
    /// TriggerTime.
    /// </summary>
    float _stateStartTime = float.MinValue;
    bool _broken = false;
    /// <summary>
    /// Shakes this object through the IShakeableObject members below, which move only X and Y and
    /// keep Z.
    /// </summary>
    ShakeableObject2 _shakeableObject = new ShakeableObject2();
    float Gravity = -15.0f;

    #region IShakeableObject Members

    void IShakeableObject.ISetPosition(Vector2 position)
    {
        transform.position = new Vector3(position.x, position.y, transform.position.z);
    }

    Vector2 IShakeableObject.IGetPosition()
    {
        return (Vector2)transform.position;
    }

    #endregion

    #region public methods

    public DropState State
    {
        get { return _currentState; }
    }

    #endregion

    #region unity methods
    void Awake()
    {
        _animationController = GetComponent<AnimationController>();
        _particlesController = GetComponent<ParticlesController>();
        _soundController = GetComponent<SoundController>();
        _collider = GetComponent<Collider>();
    }

    void Start()
    {        
        _animationController.RegisterAnimation(animation);
        _animationController.AddAnim(BreakAnim, "Break", WrapMode.ClampForever);
        _animationController.AddAnim(StandAnim, "Stand", WrapMode.ClampForever);
    }

    void Update()
    {
        // The shaker advances every frame in every state, so a shake keeps running until it is
        // stopped explicitly.
        _shakeableObject.Update(Time.deltaTime);

        switch (_currentState) {
            case DropState.Stand:
                UpdateStandState();
                break;
            case DropState.Fall:
                UpdateFallState();
                break;
            case DropState.Fallen:
                UpdateFallenState();
                break;
        }
    }
    #endregion

    #region MQ methods

    public void OnInitData(List<string> args)
    {
        // The position at init is the fall origin used by UpdateFallState.
        _initialPosition = transform.position;
        _currentPosition = _initialPosition;

        // Init data with exactly two entries holds the state as its integer value and the state's
        // start time. Any other count leaves the drop in Unknown, where Update does nothing.
        if (args.Count == 2) {
            DropState state = (DropState)(int.Parse(args[0], CultureInfo.InvariantCulture));
            // If parsing fails, TryParse sets _stateStartTime to 0.
            float.TryParse(args[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _stateStartTime);

            ChangeState(state);
            _currentState = state;
        }
    }

    private void OnSyncEvent(SyncEvent receivedEvent)
    {
        if (receivedEvent.Type == SyncEvent.EventType.Drop) {
            Drop_SyncEvent dropEvent = new Drop_SyncEvent(receivedEvent);

            // Events for the state already held are ignored, so repeated events do not reset the
            // timer or the position.
            if (_currentState != dropEvent.State) {
                _stateStartTime = receivedEvent.TriggerTime;
                transform.position = new Vector3(dropEvent.PositionX, dropEvent.PositionY, transform.position.z);

                ChangeState(dropEvent.State);
                _currentState = dropEvent.State;

                // Break is requested here as well, which covers the case where ChangeState skips
                // it because _broken was already set.
                if (_currentState == DropState.Break) {
                    _animationController.Play("Break");
                }
            }
        }
    }

    #endregion

    #region private methods

    /// <summary>
    /// Applies entry effects for the target state, comparing against _currentState before the
    /// caller updates it. Break is guarded by _broken instead, and it always turns the collider
    /// into a trigger.
    /// </summary>
    void ChangeState(DropState state)
    {
        switch (state) {
            case DropState.Stand:
                if (_currentState != DropState.Stand) {
                    _animationController.Play("Stand");
                    // Restores solid collision and clears _broken, so a drop that returns to Stand
                    // can break again.
                    _collider.isTrigger = false;
                    _broken = false;
                }
                break;
            case DropState.Fall:
                if (_currentState != DropState.Fall) {
                    _particlesController.PlayParticles(FallFX, transform, -1, transform.position);
                    _soundController.PlaySound(FallSFX, transform, -1, true, 1.0f);
                }
                break; 
            case DropState.Fallen:
                if (_currentState != DropState.Fallen) {
                    _particlesController.StopParticles(FallFX, transform, -1);
                    _particlesController.PlayParticles(HitFX, transform, -1, transform.position);
                    _soundController.PlaySound(HitSFX, transform, -1, true, 1.0f);
                }
                break;
            case DropState.Break:
                if (!_broken) {
                    _broken = true;
                    _animationController.Play("Break");
                }
                _collider.isTrigger = true;
                break;
        }
    }

    void UpdateStandState()
    {
    }

    void UpdateFallState()
    {
        //extra time due shake
        float currentTime = Mathf.Max(Clock.time - _stateStartTime - WarningTime - 0.2f, 0.0f);

        // During the clamped period the object shakes in place. The shake is started once and is
        // not restarted while it runs.
        if (currentTime == 0.0f) {
            if (!_shakeableObject.IsShaking) {
                _shakeableObject.Start(10.0f, 0.1f, 0.1f, 0.05f, true, this);
            }

        } else {
            if (_shakeableObject.IsShaking) {
                _shakeableObject.Stop();
            }

            // Constant-acceleration fall from the init height: y = y0 + v0 t + 0.5 g t². With
            // InitialVelocity 0 and t = 0.3, y drops by 0.5 * 15 * 0.09 = 0.675. X and Z come from
            // the init position, so a shake offset or a synced X is replaced.
            _currentPosition.y = _initialPosition.y + InitialVelocity * currentTime + 0.5f * Gravity * Mathf.Pow(currentTime, 2);
            transform.position = _currentPosition;
        }
    }

    void UpdateFallenState()
    {
        // Breaks once TimeOnGround has passed since Fallen began, and _broken keeps it from
        // repeating.
        if (Clock.time - _stateStartTime > TimeOnGround && !_broken) {
            _broken = true;
            _animationController.Play("Break");

            _particlesController.PlayParticles(BreakFX, transform, -1, transform.position);
            _soundController.PlaySound(BreakSFX, transform, -1, true, 1.0f);
        }
    }

    #endregion
}
