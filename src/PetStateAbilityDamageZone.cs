/*
 * Pet ability that hovers one unit above the followed object (`SlaveToFollow`) for
 * `AbilityParams.Duration` seconds. It plays AbilityIn, then AbilityLoop, then AbilityOut, and
 * changes to `PetStateIdle`. `Deactivate` skips the remaining animations and changes to idle at
 * once. `HandleFx` plays or fades the AbilityOnTarget particles on the followed object, and
 * `Destroy` fades them through the same method.
 */
using UnityEngine;
using System;
using A2m.Server;

public class PetStateAbilityDamageZone : PetState {
    private enum states { InitialState, PlayingAnimIN, PlayingAnimLOOP, PlayingAnimOUT }
    private states _currentState;
    private float _endTime = float.MaxValue;

    public PetStateAbilityDamageZone() {
    }

    public static ItemEffectType GetEffectIconType() {
        return ItemEffectType.Hint;
    }

    public static ItemEffectType GetEffectValueType() {
        return ItemEffectType.AbilityDamage;
    }

    /// <summary>
    /// Changes state straight away, without the out animation.
    /// </summary>
    public override void Deactivate() {
        base.Deactivate();
        GetSM().ChangeState(typeof(PetStateIdle));
    }

    public override void In() {
        base.In();
        _petInformation.OverrideRotation = true;
        _petInformation.SetLookingRight();
        _currentState = states.InitialState;
        this._endTime = Clock.time + _petAbility.AbilityParams.Duration;
    }

    public override void LateExecute() {
        // Recomputed every frame so the pet keeps up with `SlaveToFollow`, which must be set while
        // this state runs.
        _petInformation.TargetPosition = new Vector3(_petInformation.SlaveToFollow.transform.position.x, _petInformation.SlaveToFollow.transform.position.y + 1f, _petInformation.SlaveToFollow.transform.position.z);
        switch (this._currentState) {
            case states.InitialState:
                PetStateHelper.PlayAnimIfValid(PetAnimInfo.AnimType.AbilityIn, ref _lastAnimChangeTime, ref _nextAnimationChangeDelay, _petInformation, _animationController, true);
                this._currentState = states.PlayingAnimIN;
                break;
            case states.PlayingAnimIN:
                if (PetStateHelper.PlayAnimIfValid(
                        PetAnimInfo.AnimType.AbilityLoop,
                        ref _lastAnimChangeTime,
                        ref _nextAnimationChangeDelay,
                        _petInformation,
                        _animationController,
                        false)) {
                    this._currentState = states.PlayingAnimLOOP;
                }
                break;
            case states.PlayingAnimLOOP:
                // Short-circuit `&&`: the out animation is not requested until `Clock.time` passes
                // `_endTime`.
                if (Clock.time > this._endTime && PetStateHelper.PlayAnimIfValid(
                        PetAnimInfo.AnimType.AbilityOut,
                        ref _lastAnimChangeTime,
                        ref _nextAnimationChangeDelay,
                        _petInformation,
                        _animationController,
                        true)) {
                    this._currentState = states.PlayingAnimOUT;
                }
                break;
            case states.PlayingAnimOUT:
                if (PetStateHelper.PreviousAnimDone(_lastAnimChangeTime, _nextAnimationChangeDelay)) {
                    GetSM().ChangeState(typeof(PetStateIdle));
                }
                break;
        }
    }

    public override void Out() {
        _petInformation.OverrideRotation = false;
        // Fades both the target and the own ability particles when the state is left by any path.
        _particlesController.FadeParticles(VFXInfo.VFXType.AbilityOnTarget.ToString());
        _particlesController.FadeParticles(VFXInfo.VFXType.Ability.ToString());
    }

    public override void Destroy() {
        HandleFx(VFXInfo.VFXType.AbilityOnTarget.ToString(), false);
    }

    public override bool HandleFx(string fxName, bool play) {
        if (_petInformation != null && Enum.IsDefined(typeof(VFXInfo.VFXType), fxName) && (VFXInfo.VFXType)Enum.Parse(typeof(VFXInfo.VFXType), fxName) == VFXInfo.VFXType.AbilityOnTarget) {
            if (_particlesController != null) { //Everytime we play, we need to reset the base again.
                // With `play` true the particles are parented to the followed object; with false
                // they are faded.
                if (play) {
                    _particlesController.PlayParticles(fxName, _petInformation.SlaveToFollow.transform, -1, Vector3.zero);
                } else {
                    _particlesController.FadeParticles(fxName);
                }
            }
            return true;
        }
        return false;
    }
}
