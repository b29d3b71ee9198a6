using UnityEngine;
using System;
using A2m.Server;

/// <summary>
/// Heal ability in which the pet hovers one unit above the followed object, plays AbilityIn once,
/// and returns to `PetStateIdle` when that animation is done. `HandleFx` parents the
/// AbilityOnTarget particles to the followed object.
/// </summary>
public class PetStateAbilityHeal : PetState {
    private enum states { InitialState, PlayingAnimIN, PlayingAnimOUT }
    private states _currentState;

    public PetStateAbilityHeal() {
    }

    public static ItemEffectType GetEffectIconType() {
        return ItemEffectType.Heal;
    }

    public static ItemEffectType GetEffectValueType() {
        return ItemEffectType.HealPower;
    }

    public override void Activate(string activationData) {
        base.Activate(activationData);
    }

    public override void In() {
        base.In();
        _petInformation.OverrideRotation = true;
        _petInformation.SetLookingRight();
        _currentState = states.InitialState;
    }

    public override void LateExecute() {
        // Recomputed each frame so the pet follows `SlaveToFollow`, which must not be null here.
        _petInformation.TargetPosition = new Vector3(_petInformation.SlaveToFollow.transform.position.x, _petInformation.SlaveToFollow.transform.position.y + 1f, _petInformation.SlaveToFollow.transform.position.z);
        switch (this._currentState) {
            case states.InitialState:
                PetStateHelper.PlayAnimIfValid(PetAnimInfo.AnimType.AbilityIn, ref _lastAnimChangeTime, ref _nextAnimationChangeDelay, _petInformation, _animationController, true);
                this._currentState = states.PlayingAnimIN;
                break;
            case states.PlayingAnimIN:
                // Goes to idle as soon as the timing stored by the In animation reports it done.
                if (PetStateHelper.PreviousAnimDone(_lastAnimChangeTime, _nextAnimationChangeDelay)) {
                    GetSM().ChangeState(typeof(PetStateIdle));
                }
                break;
        }
    }

    public override void Out() {
        _petInformation.OverrideRotation = false;
    }

    public override bool HandleFx(string fxName, bool play) {
        // `IsDefined` guards `Parse` against names that are not in `VFXInfo.VFXType`.
        if (Enum.IsDefined(typeof(VFXInfo.VFXType), fxName) && (VFXInfo.VFXType)Enum.Parse(typeof(VFXInfo.VFXType), fxName) == VFXInfo.VFXType.AbilityOnTarget) {
            if (_particlesController != null) { //Everytime we play, we need to reset it to the base pos
                _particlesController.PlayParticles(fxName, _petInformation.SlaveToFollow.transform, -1, Vector3.zero);
            }
            return true;
        }
        return false;
    }
}
