/*
 * Base state for a pet on a StateMachine. It finds sibling components on demand and keeps the ones
 * it finds. `In` runs a one-time setup and then clears per-entry values; `Out` clears them again.
 * `Activate` and `Deactivate` set a readiness flag that `ShouldTransit` reports. The effect hooks
 * do nothing by default, and subclasses override them.
 */
using UnityEngine;

[RequireComponent(typeof(StateMachine))]
public class PetState : State {
    private PetInformation _petInformationInstance;
    protected ParticlesController _particlesControllerInstance;
    protected PetAbility _petAbilityInstance;
    protected AnimationController _animationController;
    protected CameraShake _cameraShakeInstance;

    protected float _lastAnimChangeTime;
    protected float _nextAnimationChangeDelay;

    private bool _init;
    private bool _readyToActivate;

    public PetState() {
    }

    /// <summary>
    /// Each getter calls `GetComponent` while its cached field is null, so a component missing from
    /// the object is looked up again on every access.
    /// </summary>
    protected PetAbility _petAbility {
        get {
            if (this._petAbilityInstance == null) {
                this._petAbilityInstance = GetComponent<PetAbility>();
            }
            return this._petAbilityInstance;
        }
    }

    protected PetInformation _petInformation {
        get {
            if (this._petInformationInstance == null) {
                this._petInformationInstance = GetComponent<PetInformation>();
            }
            return this._petInformationInstance;
        }
    }

    protected ParticlesController _particlesController {
        get {
            if (this._particlesControllerInstance == null) {
                this._particlesControllerInstance = GetComponent<ParticlesController>();
            }
            return this._particlesControllerInstance;
        }
    }

    protected CameraShake _cameraShake {
        get {
            if (this._cameraShakeInstance == null) {
                this._cameraShakeInstance = GetComponent<CameraShake>();
            }
            return this._cameraShakeInstance;
        }
    }

    /// <summary>
    /// The flag set here lasts only until the next `In` or `Out`, because `ResetParams` clears it.
    /// </summary>
    public virtual void Activate(string activationData) {
        this._readyToActivate = true;
    }

    public virtual void Deactivate() {
        this._readyToActivate = false;
    }

    public virtual bool ShouldTransit() {
        return this._readyToActivate;
    }

    public virtual void Destroy() {
    }

    protected virtual void DoInit() {
    }

    /// <summary>
    /// Runs its body once per instance. `_animationController` is fetched before `DoInit` so that
    /// an override of `DoInit` can already use it.
    /// </summary>
    private void Init() {
        if (!this._init) {
            this._animationController = GetComponent<AnimationController>();

            this.DoInit();

            this._init = true;
        }
    }

    public override void In() {
        this.Init();
        this.ResetParams();
    }

    public override void Out() {
        this.ResetParams();
    }

    /// <summary>
    /// Zeroes the animation time pair that subclasses pass by ref to `PetStateHelper`, so a state
    /// never starts from the previous state's timing. It also releases any rotation or positioning
    /// override, but only if `PetInformation` exists.
    /// </summary>
    private void ResetParams() {
        this._readyToActivate = false;
        this._lastAnimChangeTime = 0;
        _nextAnimationChangeDelay = 0;
        if (_petInformation != null) {
            _petInformation.OverrideRotation = false;
            _petInformation.OverridePositioning = false;
        }
    }

    public virtual void StopFx() {
    }

    /// <summary>
    /// Returns false; the subclasses shown return true when `fxName` names the effect they own.
    /// </summary>
    public virtual bool HandleFx(string fxName, bool play) {
        return false;
    }

    public virtual void UpdateEffect(EffectDefines.AppliedStatusEffect effect) { }
}
