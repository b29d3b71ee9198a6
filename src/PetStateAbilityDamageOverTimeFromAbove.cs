/*
 * Pet ability that hovers above an enemy and plays the AbilityIn, AbilityLoop and AbilityOut
 * animations before going back to `PetStateIdle`. `Activate` takes the enemy from the scene object
 * named by its data. `In` starts a timer of `AbilityParams.Duration`. Each `LateExecute` first
 * re-aims the pet above the enemy and then moves one step through the four phases. The loop phase
 * ends on timeout or when the enemy is missing or dead, and a kill also shows AbilityOnTarget
 * particles at the enemy.
 */
using System;
using UnityEngine;
using A2m.Server;

public class PetStateAbilityDamageOverTimeFromAbove : PetState {
    private enum states { InitialState, PlayingAnimIN, PlayingAnimLOOP, PlayingAnimOUT }
    private EnemyController _enemyController;
    private states _currentState;
    /// <summary>
    /// Starts at `float.MaxValue`, so the loop cannot time out before `In` sets a real end time.
    /// </summary>
    private float _endTime = float.MaxValue;

    public PetStateAbilityDamageOverTimeFromAbove() {
    }

    public static ItemEffectType GetEffectIconType() {
        return ItemEffectType.Hint;
    }

    public static ItemEffectType GetEffectValueType() {
        return ItemEffectType.AbilityDamage;
    }

    public override void Activate(string activationData) {
        base.Activate(activationData);
        // Leaves `_enemyController` unchanged when no scene object has that name.
        GameObject go = GameFlow.GetSceneObject(activationData);
        if (go != null) {
            _enemyController = go.GetComponent<EnemyController>();
        }
    }

    public override void In() {
        base.In();
        _petInformation.OverrideRotation = true;
        _petInformation.SetLookingRight();
        _currentState = states.InitialState;
        // Example: `Clock.time` 100 and `Duration` 5 give 105, so the loop may end on the first
        // frame after time 105.
        _endTime = Clock.time + _petAbility.AbilityParams.Duration;
    }

    public override void LateExecute() {
        if (_enemyController != null) {
            // The enemy is tracked only while both its x and its y are non-zero; otherwise the pet
            // keeps its last target.
            if (_enemyController.transform.position.x != 0 && _enemyController.transform.position.y != 0) {
                // Aims at the enemy's x and z, raised by `AttackFromAboveHeight` on y.
                _petInformation.TargetPosition = new Vector3(_enemyController.transform.position.x, _enemyController.transform.position.y + _petInformation.AttackFromAboveHeight, _enemyController.transform.position.z);
            }
        }
        switch (_currentState) {
            case states.InitialState:
                // The In animation is asked for with `true`, and the phase advances whatever the
                // call returns.
                PetStateHelper.PlayAnimIfValid(PetAnimInfo.AnimType.AbilityIn, ref _lastAnimChangeTime, ref _nextAnimationChangeDelay, _petInformation, _animationController, true);
                _currentState = states.PlayingAnimIN;
                break;
            case states.PlayingAnimIN:
                // Stays in this phase, retrying every frame, until the helper returns true for the
                // loop animation.
                if (PetStateHelper.PlayAnimIfValid(
                        PetAnimInfo.AnimType.AbilityLoop,
                        ref _lastAnimChangeTime,
                        ref _nextAnimationChangeDelay,
                        _petInformation,
                        _animationController,
                        false)) {
                    _currentState = states.PlayingAnimLOOP;
                }
                break;
            case states.PlayingAnimLOOP:
                // Any one of three things ends the loop: time passed `_endTime`, the enemy is
                // gone, or the enemy is dead.
                if (Clock.time > this._endTime || _enemyController == null || _enemyController.IsDead) {
                    if (PetStateHelper.PlayAnimIfValid(
                            PetAnimInfo.AnimType.AbilityOut,
                            ref _lastAnimChangeTime,
                            ref _nextAnimationChangeDelay,
                            _petInformation,
                            _animationController,
                            false)) {
                        // The on-target burst is played only for a dead enemy, not on timeout.
                        if (_enemyController != null && _enemyController.IsDead) {
                            _particlesController.PlayParticles(VFXInfo.VFXType.AbilityOnTarget.ToString(), null, -1, _enemyController.transform.position);
                        }
                        _currentState = states.PlayingAnimOUT;
                    }
                }
                break;
            case states.PlayingAnimOUT:
                // Uses the time and delay stored by the last `PlayAnimIfValid` call to wait for
                // the out animation.
                if (PetStateHelper.PreviousAnimDone(_lastAnimChangeTime, _nextAnimationChangeDelay)) {
                    GetSM().ChangeState(typeof(PetStateIdle));
                }
                break;
        }
    }

    public override void Out() {
        _petInformation.OverrideRotation = false;
        _particlesController.FadeParticles(VFXInfo.VFXType.Ability.ToString());
        _particlesController.FadeParticles(VFXInfo.VFXType.AbilityOTHit.ToString());
    }

    public override bool HandleFx(string fxName, bool play) {
        // `Enum.IsDefined` runs before `Enum.Parse`, so an unknown name returns false instead of
        // throwing.
        if (_petInformation != null && Enum.IsDefined(typeof(VFXInfo.VFXType), fxName) && (VFXInfo.VFXType)Enum.Parse(typeof(VFXInfo.VFXType), fxName) == VFXInfo.VFXType.AbilityOnTarget) {
            if (_particlesController != null) {
                if (_enemyController != null) {
                    // The result is still true when there is no enemy and nothing was played.
                    _particlesController.PlayParticles(fxName, _enemyController.transform, -1, Vector3.zero);
                }
            }
            return true;
        }
        return false;
    }
}
