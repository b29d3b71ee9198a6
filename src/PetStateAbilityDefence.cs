/*
 * Defence ability in which the pet plays AbilityIn once and then returns to idle. The shield
 * particles started by `HandleFx` outlive that sequence. `Update` keeps the shield on the followed
 * object's particle joint and, in the last `WARNING_TIME` seconds, pulses its alpha.
 * `OnHurtEvent`, subscribed to the player's hurt event while the shield plays, adds a hit effect
 * for enemy hits. `UpdateEffect` moves the end time to match the applied status effect, and
 * stopping the shield resets it to `float.MaxValue`, which disables the pulse.
 */
using UnityEngine;
using A2m.Server;

public class PetStateAbilityDefence : PetState {
    private enum states { InitialState, PlayingAnimOUT }
    /// <summary>
    /// Seconds before `_endTime` at which the shield starts to pulse.
    /// </summary>
    private const float WARNING_TIME = 10f;
    private states _currentState;
    /// <summary>
    /// `float.MaxValue` means no expiry is known, so the warning check in `Update` never passes.
    /// </summary>
    private float _endTime = float.MaxValue;

    public PetStateAbilityDefence() {
    }

    public static ItemEffectType GetEffectIconType() {
        return ItemEffectType.Defence;
    }

    public static ItemEffectType GetEffectValueType() {
        return ItemEffectType.Defence;
    }

    public override void In() {
        base.In();
        _petInformation.OverrideRotation = true;
        _petInformation.SetLookingRight();
        _currentState = states.InitialState;
        this._endTime = Clock.time + _petAbility.AbilityParams.Duration;
    }

    public override void LateExecute() {
        _petInformation.TargetPosition = new Vector3(_petInformation.SlaveToFollow.transform.position.x, _petInformation.SlaveToFollow.transform.position.y + 1f, _petInformation.SlaveToFollow.transform.position.z);
        switch (this._currentState) {
            case states.InitialState:
                PetStateHelper.PlayAnimIfValid(PetAnimInfo.AnimType.AbilityIn, ref _lastAnimChangeTime, ref _nextAnimationChangeDelay, _petInformation, _animationController, true);
                this._currentState = states.PlayingAnimOUT;
                break;
            case states.PlayingAnimOUT:
                if (PetStateHelper.PreviousAnimDone(_lastAnimChangeTime, _nextAnimationChangeDelay)) {
                    GetSM().ChangeState(typeof(PetStateIdle));
                }
                break;
        }
    }

    public void Update() {
        // Does nothing unless the shield particles are playing.
        ParticleScript particles = _particlesController.GetPlayingFx(_particlesController.TranslateFxName(VFXInfo.VFXType.AbilityOnTarget.ToString()));
        if (particles != null) {
            ParticlesController activePetParticlesController = _petInformation.SlaveToFollow.GetComponent<ParticlesController>();
            particles.transform.position = activePetParticlesController.DefaultParticlesJoints.position;

            // Example: `_endTime` 60 gives a pulse from time 50 on.
            if (Clock.time > this._endTime - WARNING_TIME) {
                Renderer[] renderers = particles.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in renderers) {
                    foreach (Material m in r.materials) {
                        float t0 = this._endTime - WARNING_TIME;
                        // `PingPong` over a length of 1 goes from 0 up to 1 and back in two
                        // seconds; scaled by 0.4, the alpha runs between 0.5 and 0.1. At 0.5 s
                        // into the warning, d = 0.2 and the alpha is 0.3.
                        float d = Mathf.PingPong(Clock.time - t0, 1);
                        d *= 0.4f;
                        // Keeps the existing RGB and changes only the alpha of `_TintColor`.
                        Color orig = m.GetColor("_TintColor");
                        m.SetColor("_TintColor", new Color(orig.r, orig.g, orig.b, 0.5f - d));
                    }
                }
            }
        }
    }

    public override void Out() {
        _petInformation.OverrideRotation = false;
    }

    public void OnHurtEvent(bool fromEnemy) {
        // Only hits from enemies count, and only while the shield is visible.
        if (fromEnemy) {
            ParticleScript particles = _particlesController.GetPlayingFx(_particlesController.TranslateFxName(VFXInfo.VFXType.AbilityOnTarget.ToString()));
            if (particles != null) {
                _particlesController.PlayParticles(VFXInfo.VFXType.AbilityOTHit.ToString(), _petInformation.SlaveToFollow.transform, -1, Vector3.zero);
            }
        }
    }

    public override void Destroy() {
        HandleFx(VFXInfo.VFXType.AbilityOnTarget.ToString(), false);
    }

    public override void StopFx() {
        if (_particlesController != null) {
            // Clearing the end time keeps a later `Update` from pulsing leftover particles.
            this._endTime = float.MaxValue;
            _particlesController.StopAllParticles();
        }
    }

    public override void UpdateEffect(EffectDefines.AppliedStatusEffect effect) {
        // A negative `TimeLeft` is ignored. Example: 30 left at time 100 gives an end at 130 and a
        // pulse from 120.
        if (effect.TimeLeft >= 0) {
            this._endTime = Clock.time + effect.TimeLeft;
        }
    }

    public override bool HandleFx(string fxName, bool play) {
        if (_petInformation != null && fxName == VFXInfo.VFXType.AbilityOnTarget.ToString()) {
            if (_particlesController != null) {
                if (_petInformation.SlaveToFollow != null) {
                    // The handler is removed first so that repeated play calls never subscribe it
                    // twice; removing a handler that is not attached does nothing.
                    GameFlow.PlayerController.OnHurtEvent -= OnHurtEvent;
                    if (play) {
                        ParticlesController slaveParticleController = _petInformation.SlaveToFollow.GetComponent<ParticlesController>();
                        GameFlow.PlayerController.OnHurtEvent += OnHurtEvent;
                        // Spawned at a world position with no parent; `Update` then moves it each
                        // frame.
                        _particlesController.PlayParticles(fxName, null, -1, slaveParticleController.DefaultParticlesJoints.position);
                    }else{
                        _endTime = float.MaxValue;
                        _particlesController.StopParticles(fxName, null, -1);
                    }
                }
            }
            return true;
        }
        return false;
    }
}
