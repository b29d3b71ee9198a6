/*
 * Handles the avatar climbing a vine. OnTriggerStay and OnTriggerExit keep _currentClimbLine
 * pointing at the vine being touched, and other states call ToClimb_Trans to decide whether to
 * enter. In switches off gravity and air flow. Each Execute first slides the avatar sideways onto
 * the vine's x over about 0.1 s and then attaches it to any platform the vine rides on. After
 * that, Execute turns vertical D-pad input into velocity and animation and checks the exit
 * transitions. Out restores physics, remembers the vine and starts a 0.5 s cooldown before the
 * same vine can be grabbed again.
 */
using A2m.Server;
using UnityEngine;

[AddComponentMenu("Characters/States/Core/Climb")]
[RequireComponent(typeof(StateMachine))]
public class StateClimb : State
{
    /// <summary>
    /// These hold clip names. AddAnims registers them under fixed keys such as "climbUp", and the
    /// rest of the class refers only to those keys.
    /// </summary>
    public string AnimationClimbUp;
    public string AnimationClimbUpToStand;
    public string AnimationToClimbDown;
    public string AnimationClimbDown;
    public string AnimationClimbDownToStand;

    public string AnimationClimbStand;

    /// <summary>
    /// Upward velocity per unit of D-pad y: a full push of 1.0 gives 6 units per second, and a half
    /// push gives 3.
    /// </summary>
    public float ClimbVerticalSpeed = 6.0f;
    /// <summary>
    /// This is a negative bound on the descent velocity. Execute clamps VelocityY with Min and then
    /// Max against this value, so with a non-negative acceleration the descent ends each frame at
    /// exactly this speed.
    /// </summary>
    public float ClimbDownVerticalSpeed = -6.0f;
    public float ClimbDownVerticalAccelerationSpeed;

    AvatarController _avatarController;
    InputController _inputController;
    AnimationController _animationController;

    /// <summary>
    /// The vine currently touched or climbed. OnTriggerStay sets it; OnTriggerExit, the bounds
    /// check in ToClimb_Trans and Out clear it. While it is null, Execute sends the avatar to
    /// StateFall.
    /// </summary>
    StaticVineController _currentClimbLine = null;
    /// <summary>
    /// The vine held at the last Out. Together with _cooldownTime it blocks regrabbing the same
    /// vine for 0.5 s. It also makes ToClimb_Trans refuse entry from StateJump while the avatar
    /// still touches that vine.
    /// </summary>
    StaticVineController _lastClimbLine = null;

    public StaticVineController LastClimbLine
    {
        get { return _lastClimbLine; }
        set { _lastClimbLine = value; }
    }

    public StaticVineController CurrentClimbLine
    {
        get { return _currentClimbLine; }
    }

    /// <summary>
    /// Blend factor from 0 to 1 for the horizontal slide from _fromPositionX to the vine's x. It
    /// grows by 10 per second, so the slide lasts about 0.1 s.
    /// </summary>
    float _interp;
    float _fromPositionX;

    private string _msgUseError = "V_USE_ERROR";

    public void Start()
    {
        _avatarController = GetComponent<AvatarController>();
        _animationController = GetComponent<AnimationController>();
        _inputController = GetComponent<InputController>();
        _movingPlatformClient = GetComponent<MovingPlatformClient>();

        _currentClimbLine = null;
        _lastClimbLine = null;

        AddAnims();

        // The localization key stored in _msgUseError is passed in, and the looked-up text is
        // written back into the same field.
        GameGlobals.LocalizationHandler.GetUIText(_msgUseError, out _msgUseError);
    }

    public override void In()
    {
        // Velocity is zeroed and gravity and air flow are turned off so the avatar hangs in place.
        // The current x is recorded as the starting point of the slide in Execute.
        _avatarController.AvatarPhys.StopVelocity();
        _avatarController.AvatarPhys.IsGravityEnabled = false;
        _avatarController.AvatarPhys.IsAirFlowEnabled = false;
        _interp = 0.0f;
        _fromPositionX = transform.position.x;
        _animationController.CrossFade("climbStand", 0.3f);
        _avatarController.AvatarPhys.StopVelocity();
    }

    float _cooldownTime;
    MovingPlatformClient _movingPlatformClient;

    public override void Execute()
    {
        // Positive values climb, negative values descend, and exactly zero holds still.
        float targetDPA = _inputController.GetDPad().y;
        // Horizontal velocity is cleared every frame, so only the slide below can move the avatar
        // sideways.
        _avatarController.AvatarPhys.StopVelocityX();

        if (_currentClimbLine != null && _interp < 1.0f)
        {
            // At 60 fps this adds 10 × 0.0167 ≈ 0.167 per frame, so _interp reaches 1 after about
            // 6 frames.
            _interp += 10.0f * Time.deltaTime;

            if (_interp >= 1.0f)
            {
                _interp = 1.0f;

                // setup the move platform info once the move finish
                if (_currentClimbLine != null && _currentClimbLine.GetAttachOnPlatform() != null)
                {
                    // Registration waits until the slide has finished, so the offset is measured
                    // from the vine's final x. The offset is vine x minus platform centre x; for
                    // example, a vine at 12 and a platform centre at 10 give (2, 0, 0).
                    PlatformController platformController = _currentClimbLine.GetAttachOnPlatform();
                    float diffX = _currentClimbLine.transform.position.x - platformController.GetPlatformCenter().x;
                    _movingPlatformClient.SetPlatform(platformController, MovingPlatformDefines.PlatformTypes.Vines, new Vector3(diffX, 0.0f, 0.0f));
                }
            }

            Vector3 newPos = transform.position;
            // Linear blend: with _interp 0.5, a starting x of 4 and a vine at 6, the new x is 5.
            newPos.x = _interp * _currentClimbLine.transform.position.x + (1.0f - _interp) * _fromPositionX;

            // The position change is converted into velocity (delta divided by deltaTime) so that
            // physics performs the move. The y delta is always zero here, and the input branch
            // below may overwrite VelocityY.
            Vector3 delta = (newPos - transform.position) / Time.deltaTime;
            _avatarController.AvatarPhys.VelocityX = delta.x;
            _avatarController.AvatarPhys.VelocityY = delta.y;
        }

        if (targetDPA != 0.0f)
        {
            if (targetDPA > 0.0f)
            {
                // Velocity scales with the stick. The animation speed is set only when the clip
                // starts, so later stick changes do not alter its playback rate.
                _avatarController.AvatarPhys.VelocityY = targetDPA * ClimbVerticalSpeed;
                if (!_animationController.IsPlaying("climbUp"))
                {
                    _animationController.CrossFade("climbUp", 0.15f);
                    _animationController.SetSpeed("climbUp", targetDPA);
                }
            }
            else if (targetDPA < 0.0f)
            {
                // Trace with a speed of -6 and VelocityY 0: Min gives -6, subtracting deltaTime ×
                // acceleration makes it more negative, and Max brings it back to -6.
                _avatarController.AvatarPhys.VelocityY = Mathf.Min(_avatarController.AvatarPhys.VelocityY, ClimbDownVerticalSpeed);
                _avatarController.AvatarPhys.VelocityY -= Time.deltaTime * ClimbDownVerticalAccelerationSpeed;
                _avatarController.AvatarPhys.VelocityY = Mathf.Max(_avatarController.AvatarPhys.VelocityY, ClimbDownVerticalSpeed);

                // These three checks stop the toClimbDown-then-climbDown sequence from restarting
                // while either clip is playing or queued.
                if (!_animationController.IsPlaying("climbDown")
                    && !_animationController.IsPlaying("toClimbDown")
                    && !_animationController.IsQueued("climbDown"))
                {
                    _animationController.CrossFade("toClimbDown", 0.1f);
                    _animationController.CrossFadeQueued("climbDown", 0.1f);
                    _animationController.SetSpeed("climbDown", targetDPA);
                }
            }
        }
        else
        {
            // Runs only when no stand clip or transition clip is active. It picks the transition
            // that matches the last movement (down clips lead to climbDownToStand, anything else
            // to climbUpToStand) and then queues the looping climbStand.
            if (!_animationController.IsPlaying("climbStand")
                && !_animationController.IsQueued("climbStand")
                && !_animationController.IsPlaying("climbDownToStand")
                && !_animationController.IsPlaying("climbUpToStand"))
            {
                if (_animationController.IsPlaying("toClimbDown")
                    || _animationController.IsPlaying("climbDown"))
                {
                    _animationController.CrossFade("climbDownToStand", 0.1f);
                }
                else
                {
                    _animationController.CrossFade("climbUpToStand", 0.1f);
                }

                _animationController.CrossFadeQueued("climbStand", 0.3f);
            }

            // Gravity is off, so zero vertical velocity holds the avatar at its height.
            _avatarController.AvatarPhys.VelocityY = 0.0f;
        }

        // transitions
        ClimbToFall_Trans();
        // These checks run after the fall check, one after another in this order, each able to
        // call ChangeState.
        ClimbToJump_Trans();

        ClimbToHurt_Trans();
        ClimbToKnockBack_Trans();

        ClimbToAction_Trans();
    }

    public override void Out()
    {
        // Undoes the physics changes made in In. The vine is moved to _lastClimbLine so the regrab
        // cooldown and the jump check in ToClimb_Trans can recognize it.
        _avatarController.AvatarPhys.IsGravityEnabled = true;
        _avatarController.AvatarPhys.IsAirFlowEnabled = true;

        _lastClimbLine = _currentClimbLine;
        _currentClimbLine = null;

        _movingPlatformClient.ResetOnPlatform();

        // Start of the 0.5 s regrab cooldown that OnTriggerStay tests.
        _cooldownTime = Time.time;
    }

    void ClimbToAction_Trans()
    {
        // A hotkey press while climbing leads to StateUse. When PlayerStatus is null, no
        // transition happens.
        if (GameFlow.PlayerStatus != null && GameFlow.PlayerStatus.IsHotkeyPressed(false))
        {
            GetSM().ChangeState(typeof(StateUse));
        }
    }
    #region Transitions

    void ClimbToFall_Trans()
    {
        // _currentClimbLine becomes null through OnTriggerExit or the bounds check in
        // ToClimb_Trans, so losing the vine by either route leads to a fall.
        if (_currentClimbLine == null)
            GetSM().ChangeState(typeof(StateFall));
    }

    void ClimbToHurt_Trans()
    {
        if (GameFlow.PlayerController.StateHurt.ToHurt_Trans())
            GetSM().ChangeState(typeof(StateHurt));
    }

    void ClimbToKnockBack_Trans()
    {
        if (GameFlow.PlayerController.StateKnockBack && GameFlow.PlayerController.StateKnockBack.ToKnockBack_Trans())
            GetSM().ChangeState(typeof(StateKnockBack));
    }

    void ClimbToJump_Trans()
    {
        if (_inputController.HasBeenPressed("Jump"))
            GetSM().ChangeState(typeof(StateJump));
    }

    void ClimbToGrapplingHook_Trans()
    {
        if (_inputController && GameFlow.PlayerController.StateGrapplingHook.CanGrapplingHook() && GameFlow.PlayerController.StateGrapplingHook.IsGrapplingHookUsed())
            GetSM().ChangeState(typeof(StateGrapplingHook));
    }

    public bool ToClimb_Trans()
    {
        // Refuses entry while jumping off the vine that was just left, as long as it is still the
        // vine being touched.
        if (_lastClimbLine && _lastClimbLine == _currentClimbLine && GetSM().GetCurrentState().GetType() == typeof(StateJump))
        {
            return false;
        }

        if (_currentClimbLine != null)
        {           
            BoxCollider collider = _currentClimbLine.GetComponent<BoxCollider>();
            CharacterController cc = GetComponent<CharacterController>();
            // The vine's transform y is treated as its top, and the box extends size.y below it.
            // Example: a vine at y 10 with size.y 4, cc.height 2, x 5, width 1 and radius 0.5
            // keeps the vine only for feet y from 4 to 10 and x from 4 to 6.
            if (transform.position.y + cc.height < _currentClimbLine.transform.position.y - collider.size.y ||
                transform.position.y > _currentClimbLine.transform.position.y ||
                transform.position.x + cc.radius < _currentClimbLine.transform.position.x - 0.5f * collider.size.x ||
                transform.position.x - cc.radius > _currentClimbLine.transform.position.x + 0.5f * collider.size.x)
            {
                _currentClimbLine = null; 
            }
        }
        return _currentClimbLine != null;
    }

    #endregion

    void OnTriggerStay(Collider hit)
    {
        StaticVineController vinesController = hit.GetComponent<StaticVineController>();
        // A new vine is picked up only when none is currently held.
        if (vinesController != null && _currentClimbLine == null)
        {
            // A different vine is taken at once. The vine just left is accepted again only 0.5 s
            // after Out set _cooldownTime.
            if (vinesController != _lastClimbLine || Time.time - _cooldownTime >= 0.5f)
            {
                _currentClimbLine = vinesController;
            }
        }
    }

    void OnTriggerExit(Collider hit)
    {
        StaticVineController vinesController = hit.GetComponent<StaticVineController>();
        // Leaving any other trigger leaves the held vine untouched. Leaving the held vine clears
        // it, which makes Execute fall.
        if (vinesController == _currentClimbLine)
        {
            _currentClimbLine = null;
        }
    }

    void AddAnims()
    {
        // Looping clips cover continuous motion. ClampForever is used for the one-shot transitions
        // so they hold their last frame until the next crossfade.
        _animationController.AddAnim(AnimationClimbUp, "climbUp", WrapMode.Loop);
        _animationController.AddAnim(AnimationToClimbDown, "toClimbDown", WrapMode.ClampForever);
        _animationController.AddAnim(AnimationClimbDown, "climbDown", WrapMode.Loop);
        _animationController.AddAnim(AnimationClimbStand, "climbStand", WrapMode.Loop);
        _animationController.AddAnim(AnimationClimbUpToStand, "climbUpToStand", WrapMode.ClampForever);
        _animationController.AddAnim(AnimationClimbDownToStand, "climbDownToStand", WrapMode.ClampForever);
    }
}
