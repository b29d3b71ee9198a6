/*
 * Sends the pet to the co-op object named in the activation data and keeps it in an attention
 * animation until `PetStateReturnToOwner` is ready. An object counts as a switch (`_isOnSwitch`)
 * when it has no `StaticVineController` and its trigger is not `PetChain`; switches get the Hold
 * variants of the In, Loop and Out animations. The target is the object's position plus its box
 * collider's center. For switches, z is snapped to 20 or 0 and `ZOffsetFromMonkey` is added.
 * `LateExecute` refreshes the target every frame until the out phase starts.
 */
using UnityEngine;

public class PetStateCoopSwitch : PetState {
    private enum states { InitialState, PlayingAnimIN, PlayingAnimLOOP, PlayingAnimOUT }
    private PetStateReturnToOwner _petStateReturnToOwner;
    private bool _isOnSwitch;
    private GameObject _switchObject;
    private BoxCollider _switchBoxCollider;
    private states _currentState;
    private Vector3 _targetPosition = Vector3.zero;

    public PetStateCoopSwitch() {
    }

    public override void Activate(string activationData) {
        base.Activate(activationData);
        _switchObject = null;
        _targetPosition = Vector3.zero;
        _switchObject = GameFlow.GetSceneObject(activationData);
        // Only objects with a `BoxCollider` set a target.
        if (_switchObject != null && _switchObject.GetComponent<BoxCollider>() != null) {
            StaticVineController temp = _switchObject.GetComponent<StaticVineController>();
            TriggerCoopController tempTriggerCoop = _switchObject.GetComponent<TriggerCoopController>();
            // When there is no `StaticVineController`, the object must have a
            // `TriggerCoopController`, or this line throws.
            _isOnSwitch = (temp == null && tempTriggerCoop.InteractType != TriggerCoopController.InteractionType.PetChain);
            _switchBoxCollider = _switchObject.GetComponent<BoxCollider>();
            
            if (_isOnSwitch) {
                _targetPosition = _switchObject.transform.position + _switchBoxCollider.center;
                // Example: a switch at z 15 snaps to 20 and one at z 5 snaps to 0, before the
                // offset is added.
                _targetPosition.z = _switchObject.transform.position.z > 10 ? 20 : 0;
            }

            // For an object that is not a switch, x and y stay zero here, so the vector is
            // non-zero only through `ZOffsetFromMonkey`; `In` and `LateExecute` both skip a zero
            // vector.
            _targetPosition.z += GetComponent<PetInformation>().ZOffsetFromMonkey;
        }
    }

    public override void Deactivate() {
        base.Deactivate();
        // `_petStateReturnToOwner` comes from `DoInit`, so `In` must have run before this call.
        _petStateReturnToOwner.Activate(string.Empty);
    }

    protected override void DoInit() {
        _petStateReturnToOwner = GetComponent<PetStateReturnToOwner>();
    }

    public override void In() {
        base.In();
        _petInformation.OverrideRotation = true;
        _petInformation.SetLookingRight();
        if (_targetPosition != Vector3.zero) {
            _petInformation.TargetPosition = this._targetPosition;
        }
        this._currentState = states.InitialState;
    }

    public override void LateExecute() {
        // Tracking stops once the out animation begins so that the pet can leave the switch.
        if (this._targetPosition != Vector3.zero && this._currentState != states.PlayingAnimOUT) {
            this._targetPosition = _switchObject.transform.position + _switchBoxCollider.center;
            if (_isOnSwitch) {
                _targetPosition.z = _switchObject.transform.position.z > 10 ? 20 : 0;
                _targetPosition.z += GetComponent<PetInformation>().ZOffsetFromMonkey;
            }
            _petInformation.TargetPosition = this._targetPosition;
        }
        switch (this._currentState) {
            case states.InitialState:
                // The Hold variants are used on switches and the plain attention variants on other
                // objects.
                PetStateHelper.PlayAnimIfValid(
                    _isOnSwitch ? PetAnimInfo.AnimType.CoopAttentionHoldIn : PetAnimInfo.AnimType.CoopAttentionIn,
                    ref _lastAnimChangeTime,
                    ref _nextAnimationChangeDelay,
                    _petInformation,
                    _animationController,
                    true);
                this._currentState = states.PlayingAnimIN;
                break;
            case states.PlayingAnimIN:
                if (PetStateHelper.PlayAnimIfValid(
                    _isOnSwitch ? PetAnimInfo.AnimType.CoopAttentionHoldLoop : PetAnimInfo.AnimType.CoopAttentionLoop,
                    ref _lastAnimChangeTime,
                    ref _nextAnimationChangeDelay,
                    _petInformation,
                    _animationController,
                    false)) {
                    this._currentState = states.PlayingAnimLOOP;
                }
                break;
            case states.PlayingAnimLOOP:
                if (_petStateReturnToOwner.ShouldTransit()) {
                    // Rotation is released before the out animation plays, earlier than `Out`
                    // would release it.
                    _petInformation.OverrideRotation = false;
                    PetStateHelper.PlayAnimIfValid(
                        _isOnSwitch ? PetAnimInfo.AnimType.CoopAttentionHoldOut : PetAnimInfo.AnimType.CoopAttentionOut,
                        ref _lastAnimChangeTime,
                        ref _nextAnimationChangeDelay,
                        _petInformation,
                        _animationController,
                        true);
                    this._currentState = states.PlayingAnimOUT;
                }
                break;
            case states.PlayingAnimOUT:
                if (PetStateHelper.PreviousAnimDone(_lastAnimChangeTime, _nextAnimationChangeDelay)) {
                    GetSM().ChangeState(typeof(PetStateReturnToOwner));
                }
                break;
        }
    }
}
