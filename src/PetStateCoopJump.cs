/*
 * Co-op jump in which the pet flies to a point given as "x|y|z" and, once there, becomes a bouncer
 * for the player. The pet plays CoopJumpIn and then CoopJumpLoop. After `TargetReached` it adds a
 * `BouncerController` set up with the first stand and bounce clips. It waits until
 * `PetStateReturnToOwner` reports it should transit, which `Deactivate` triggers. Then it plays
 * CoopJumpOut, removes the bouncer and changes to `PetStateReturnToOwner`.
 */
using UnityEngine;

public class PetStateCoopJump : PetState {
    private enum states { InitialState, PlayingAnimIN, PlayingAnimLOOP, PlayingAnimOUT }
    private PetStateReturnToOwner _petStateReturnToOwner;
    private BouncerController _bouncerController;
    private Vector3 _targetPosition = Vector3.zero;
    private bool _bouncerAdded;
    private states _currentState;
    /// <summary>
    /// Copied into the bouncer's vertical velocity each time a bouncer is added.
    /// </summary>
    public float BounceVelocity = 17;

    public PetStateCoopJump() {
    }

    public override void Activate(string activationData) {
        base.Activate(activationData);
        // Reset first so that data without exactly three parts leaves no target.
        _targetPosition = Vector3.zero;
        string[] points = activationData.Split('|');
        if (points.Length == 3) {
            // `float.Parse` uses the current culture and throws on non-numeric parts. Example:
            // "1.5|2|0" gives (1.5, 2, 0).
            _targetPosition = new Vector3(float.Parse(points[0]), float.Parse(points[1]), float.Parse(points[2]));
        }
    }

    public override void Deactivate() {
        base.Deactivate();
        // Needs `DoInit` to have run, that is, at least one `In`, because `_petStateReturnToOwner`
        // is set there.
        _petStateReturnToOwner.Activate(string.Empty);
    }

    protected override void DoInit() {
        _petStateReturnToOwner = GetComponent<PetStateReturnToOwner>();
    }

    public override void In() {
        base.In();
        _petInformation.OverrideRotation = true;
        _petInformation.SetLookingRight();
        // A zero vector means no target, so the pet keeps its previous `TargetPosition`; a real
        // target at the origin is treated the same way.
        if (_targetPosition != Vector3.zero) {
            _bouncerAdded = false;
            _petInformation.TargetPosition = this._targetPosition;
        }
        this._currentState = states.InitialState;
    }

    public override void LateExecute() {
        switch (this._currentState) {
            case states.InitialState:
                PetStateHelper.PlayAnimIfValid(PetAnimInfo.AnimType.CoopJumpIn, ref _lastAnimChangeTime, ref _nextAnimationChangeDelay, _petInformation, _animationController, true);
                this._currentState = states.PlayingAnimIN;
                break;
            case states.PlayingAnimIN:
                if (PetStateHelper.PlayAnimIfValid(
                        PetAnimInfo.AnimType.CoopJumpLoop,
                        ref _lastAnimChangeTime,
                        ref _nextAnimationChangeDelay,
                        _petInformation,
                        _animationController,
                        false)) {
                    this._currentState = states.PlayingAnimLOOP;
                }
                break;
            case states.PlayingAnimLOOP:
                // `_bouncerAdded` makes sure only one bouncer is added per entry.
                if (!_bouncerAdded && _petInformation.TargetReached) {
                    var standList = _petInformation.GetAnimListWithType(PetAnimInfo.AnimType.CoopJumpLoop);
                    var animationList = _petInformation.GetAnimListWithType(PetAnimInfo.AnimType.CoopJumpBounce);
                    _bouncerAdded = true;
                    _bouncerController = this.gameObject.AddComponent<BouncerController>();
                    _bouncerController.Bounce360 = false;
                    // Uses the name of the first listed animation's type as the clip name; a
                    // missing or empty list passes null.
                    _bouncerController.AnimationStand = _animationController.GetClip((standList != null ? (standList.Count > 0 ? standList[0].Type.ToString() : null) : null));
                    _bouncerController.AnimationBouncing = _animationController.GetClip((animationList != null ? (animationList.Count > 0 ? animationList[0].Type.ToString() : null) : null));
                    _bouncerController.BounceVerticalVelocity = this.BounceVelocity;
                }
                if (_petStateReturnToOwner.ShouldTransit()) {
                    PetStateHelper.PlayAnimIfValid(
                        PetAnimInfo.AnimType.CoopJumpOut,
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
                    if (_bouncerController != null) {
                        // Removed at once, before the state change, so no bouncer outlives the
                        // jump.
                        Object.DestroyImmediate(this._bouncerController);
                    }
                    GetSM().ChangeState(typeof(PetStateReturnToOwner));
                }
                break;
        }
    }
}
