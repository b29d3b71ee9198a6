using UnityEngine;
using A2m.Server;

/// <summary>
/// Barrier ability whose animation part matches the defence ability: one AbilityIn and then idle.
/// The shield look follows the remaining hits. `HandleFx` with AbilityOnTarget starts the first
/// entry of `_fxNames` at the followed object's particle joint, or stops the current one.
/// `UpdateEffect` replaces it with another entry as `ticks` changes, and `Update` keeps the active
/// shield on the joint. `_shieldFx` holds the name now playing, or an empty string when none is
/// playing.
/// </summary>
public class PetStateAbilityDefensiveBarrier : PetState {
    private enum states { InitialState, PlayingAnimOUT }
    private states _currentState;
    /// <summary>
    /// Index 0 is shown when the barrier starts; `UpdateEffect` picks indices 2 and 1 from `ticks`.
    /// </summary>
    private string[] _fxNames = new string[] {"AbilityOT03", "AbilityOT02", "AbilityOT01"};
    private string _shieldFx = string.Empty;

    public PetStateAbilityDefensiveBarrier() {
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
        // Looks up the particles by the current shield name, which is empty when no shield is
        // active.
        ParticleScript particles = _particlesController.GetPlayingFx(_particlesController.TranslateFxName(_shieldFx));
        if (particles != null) {
            ParticlesController activePetParticlesController = _petInformation.SlaveToFollow.GetComponent<ParticlesController>();
            particles.transform.position = activePetParticlesController.DefaultParticlesJoints.position;
        }
    }

    public override void Out() {
        _petInformation.OverrideRotation = false;
    }

    public override void Destroy() {
        HandleFx(_shieldFx, false);
    }

    public override void UpdateEffect(EffectDefines.AppliedStatusEffect effect) {
        // Ticks of 0 or of 3 or more are ignored; with 3 entries, ticks 1 gives index 2 and ticks 2 gives
        // index 1.
        if (effect.ticks > 0 && effect.ticks < _fxNames.Length) {
            ParticlesController activePetParticlesController = _petInformation.SlaveToFollow.GetComponent<ParticlesController>();
            // The old shield stops before the name is replaced, so only one variant plays at a
            // time.
            _particlesController.StopParticles(_shieldFx, null, -1);
            _shieldFx = _fxNames[_fxNames.Length - effect.ticks];
            _particlesController.PlayParticles(_shieldFx, null, -1, activePetParticlesController.DefaultParticlesJoints.position);
        }
    }

    public override void StopFx() {
        if (_particlesController != null) {
            // Cleared so that `Update` stops looking for a shield that was stopped.
            _shieldFx = string.Empty;
            _particlesController.StopAllParticles();
        }
    }

    public override bool HandleFx(string fxName, bool play) {
        if (_petInformation != null && fxName == VFXInfo.VFXType.AbilityOnTarget.ToString()) {
            if (_particlesController != null) {
                if (_petInformation.SlaveToFollow != null) {
                    ParticlesController slaveParticleController = _petInformation.SlaveToFollow.GetComponent<ParticlesController>();
                    if (play) {
                        // Play always restarts from the first entry, however many ticks remain.
                        _shieldFx = _fxNames[0];
                        _particlesController.PlayParticles(_shieldFx, null, -1, slaveParticleController.DefaultParticlesJoints.position);
                    } else {
                        _particlesController.StopParticles(_shieldFx, null, -1);
                        _shieldFx = string.Empty;
                    }
                }
            }
            return true;
        }
        return false;
    }
}
