/*
 * Drives the character while rising from a jump. It derives default launch speeds from a
 * horizontal reach and a peak height under the avatar's gravity, and on entry sets the launch
 * velocity according to the state the state machine just left. Each update it steers horizontal
 * speed from the D-pad, then hands control to another state once a transition test passes. In()
 * fills the per-jump fields (horizontal acceleration, air friction bonus and the two horizontal
 * speed caps) that UpdateAerialPhysic reads every Execute. Start must run before In, since In
 * copies the components and default velocities that Start caches.
 */
using UnityEngine;

// Jump state

[RequireComponent(typeof (StateMachine))]
[AddComponentMenu("Characters/States/Core/Jump")]
public class StateJump : State
{
    /// <summary>
    /// Horizontal steering acceleration used unless In picks a faster one; at full stick and a 0.02
    /// s frame, 20 adds 0.4 to VelocityX.
    /// </summary>
    private const float DEFAULT_JUMP_HORIZONTAL_ACCEL = 20.0f;

    /// <summary>
    /// Cap on the speed gained by pushing the stick toward its own side; In sets it for each jump
    /// and UpdateAerialPhysic reads it.
    /// </summary>
    private float _maxHorizontalInputVelocity = 0.0f;

    private AvatarController _avatarController;
    private PlayerController _playerController;
    private InputController _inputController;
    private AnimationController _animationController;

	/// <summary>
	/// Reach and peak height that the default jump is built from; Start turns them into
	/// _defaultVelocityX and _defaultVelocityY.
	/// </summary>
	private float _maxHorizontalDistance = 6.0f;
	private float _maxVerticalDistance = 3.25f;
    public string AnimationJump = null;
    public string AnimationQuitState = null;

    /// <summary>
    /// Time of the last In; JumpToFall_Trans compares it with Time.time so the jump cannot turn
    /// into a fall on the frame it starts.
    /// </summary>
    private float _lastJumpTime = 0.0f;
    /// <summary>
    /// Extra air friction for this jump, copied from _defaultAirFrictionBonus in In and zeroed for
    /// launches that keep their horizontal momentum (swing, launcher, bounce, grappling hook, ice).
    /// </summary>
    private float _airFrictionBonus = 0.0f;
    private float _defaultAirFrictionBonus = 20.0f;
    /// <summary>
    /// Absolute horizontal speed limit for the whole jump; a value of zero or less makes
    /// UpdateAerialPhysic fall back to GetDefaultHorizontalJumpVelocity.
    /// </summary>
    private float _maxJumpHorizontalVelocity = 0.0f;
    private float _defaultVelocityX = 0.0f;
    private float _defaultVelocityY = 0.0f;
    private float _jumpHorizontalAccel = 0.0f;

    public float MaxHorizontalInputVelocity
    {
        set { _maxHorizontalInputVelocity = value; }
    }
    public float MaxJumpHorizontalVelocity
    {
        get { return _maxJumpHorizontalVelocity; }
        set { _maxJumpHorizontalVelocity = value; }
    }

    // Default velocity
    public float GetDefaultHorizontalJumpVelocity()
    {
        // StateKnockBack scales this speed to size its horizontal push.
        return GetHorizontalJumpVelocity(_maxHorizontalDistance, _maxVerticalDistance);
    }

    public void SetDefaultJumpHorizontalAccel()
    {
        _jumpHorizontalAccel = DEFAULT_JUMP_HORIZONTAL_ACCEL;
    }

    // Jump time
    private float GetJumpTime(float maxDistance)
    {
        // Time to cover maxDistance from rest under the avatar's gravity, t = sqrt(d / (g/2));
        // with a gravity of 20 and d = 3.25 this is sqrt(0.325), about 0.57 s.
        return Mathf.Sqrt(maxDistance / (0.5f * _avatarController.AvatarPhys.GetGravity()));    // D = 1/2 * a * t^2   
    }

    /// <summary>
    /// Launch speed that peaks at maxVerticalDistance: with t from GetJumpTime, 1/2*g*t^2 equals
    /// the distance, so the result is 2d/t. With g = 20 and d = 3.25 that is 6.5 / 0.57, about
    /// 11.4. Heights under 0.01 return 0 without calling GetJumpTime.
    /// </summary>
    private float GetVerticalJumpVelocity(float maxVerticalDistance)
    {
        float jumpTime = 0.0f;
        float result = 0.0f;
        if (maxVerticalDistance >= 0.01f)
        {
            jumpTime = GetJumpTime(maxVerticalDistance);
            result = (maxVerticalDistance + 0.5f * _avatarController.AvatarPhys.GetGravity() * jumpTime * jumpTime) / jumpTime;    // v = (x+1/2*a*t^2)/t
        }
        return result;
    }

    // Jump velocity
    private float GetHorizontalJumpVelocity(float maxHorizontalDistance, float maxVerticalDistance)
    {
        float jumpHalfTime = 0.0f;
        float result = 0.0f;
        if (maxHorizontalDistance >= 0.01f)
        {
            jumpHalfTime = 2.0f * GetJumpTime(maxVerticalDistance);
            result = maxHorizontalDistance / jumpHalfTime;              // v = x / t 
        }
        return result;
    }

	/// <summary>
	/// Caches sibling components and the default launch speeds; In reads both, so Start has to have
	/// run first.
	/// </summary>
	public void Start( )
	{
        _avatarController = GetComponent<AvatarController>();
        _playerController = GetComponent<PlayerController>();
        _inputController  = GetComponent<InputController>();
        _animationController = GetComponent<AnimationController>();
        
        _defaultVelocityY = GetVerticalJumpVelocity(_maxVerticalDistance);
        _defaultVelocityX = GetHorizontalJumpVelocity(_maxHorizontalDistance, _maxVerticalDistance);

        AddAnims();
	}

	/// <summary>
	/// Builds the launch from the previous state. velocityX becomes the horizontal cap,
	/// forceVelocityX is the horizontal speed actually applied, and velocityY is the upward speed.
	/// Every branch sets _maxHorizontalInputVelocity; branches that leave _jumpHorizontalAccel
	/// alone keep the 20 from SetDefaultJumpHorizontalAccel.
	/// </summary>
	public override void In( )
	{
        float velocityX = _defaultVelocityX;
        float velocityY = _defaultVelocityY;
        float forceVelocityX = 0.0f;
        float transitionTime = 0.1f;

        // This stamp is the start time that JumpToStomp_Trans waits 0.2 s past.
        _playerController.StartBounceTime = Time.time;
        SetDefaultJumpHorizontalAccel();

        _lastJumpTime = Time.time;
         
        string animationName = "jump";
        _airFrictionBonus = _defaultAirFrictionBonus;

        // The swing launch uses fixed speeds, pushes along the swing direction and drops the air
        // friction bonus.
        if (GetSM().GetLastState() == GameFlow.PlayerController.StateSwing)
        {
            velocityX = 8.0f;
            velocityY = 11.0f;
            forceVelocityX = GameFlow.PlayerController.StateSwing.SwingJumpHorizontalVelocity * GameFlow.PlayerController.StateSwing.DirSign;
            _airFrictionBonus = 0.0f;
            _maxHorizontalInputVelocity = Mathf.Abs(velocityX);
        }
        else if (GetSM().GetLastState() == GameFlow.PlayerController.StateShimmy)
        {
            animationName = "launchjump";
            _jumpHorizontalAccel = 100.0f;
            _maxHorizontalInputVelocity = Mathf.Abs(velocityX);
        }
        else if (GetSM( ).GetLastState() == GameFlow.PlayerController.StateHold)
        {
            animationName = "launchjump";
            _jumpHorizontalAccel = 100.0f;
            _maxHorizontalInputVelocity = Mathf.Abs(velocityX);
        }
        else if (GetSM().GetLastState() == GameFlow.PlayerController.StateInLauncher)
        {
            // Launcher and bounce take their speeds from the source state; the cap is the larger
            // of its max and input speeds, so neither is clipped by the clamp below.
            velocityY = GameFlow.PlayerController.StateInLauncher.JumpVerticalVelocity;
            forceVelocityX = GameFlow.PlayerController.StateInLauncher.JumpHorizontalVelocity;

            velocityX = Mathf.Max(GameFlow.PlayerController.StateInLauncher.JumpMaxHorizontalVelocity, GameFlow.PlayerController.StateInLauncher.JumpHorizontalInputVelocity);
            animationName = "launchjump";
            _airFrictionBonus = 0.0f;
            _maxHorizontalInputVelocity = GameFlow.PlayerController.StateInLauncher.JumpHorizontalInputVelocity;
        }
        else if (GetSM().GetLastState() == GameFlow.PlayerController.StateBounce)
        {
            velocityY = GameFlow.PlayerController.StateBounce.JumpVerticalVelocity;
            forceVelocityX = GameFlow.PlayerController.StateBounce.JumpHorizontalVelocity * GameFlow.PlayerController.StateBounce.JumpAutoJumpSign;

            velocityX = Mathf.Max(GameFlow.PlayerController.StateBounce.JumpMaxHorizontalVelocity, GameFlow.PlayerController.StateBounce.JumpHorizontalInputVelocity);
            animationName = GameFlow.PlayerController.StateBounce.JumpBounceAnim;
            _airFrictionBonus = 0.0f;
            _maxHorizontalInputVelocity = GameFlow.PlayerController.StateBounce.JumpHorizontalInputVelocity;
        }
        else if (GetSM().GetLastState() == GameFlow.PlayerController.StateWalk || GetSM().GetLastState() == GameFlow.PlayerController.StateIdle)
        {
            // From walk or idle the current horizontal speed carries over, limited by the default
            // cap below; on ice the friction bonus is dropped so momentum is kept.
            if (GameFlow.PlayerController.AvatarPhys.IsOnIce)
                _airFrictionBonus = 0.0f;

            forceVelocityX = GameFlow.PlayerController.AvatarPhys.VelocityX;

            _jumpHorizontalAccel = 100.0f;
            _maxHorizontalInputVelocity = Mathf.Abs(velocityX);
        }
        else if (GetSM().GetLastState() == GameFlow.PlayerController.StateDash)
        {
            // Dash uses its own speed as the cap, never less than the default, so the dash speed
            // survives the clamp below.
            if (GameFlow.PlayerController.AvatarPhys.IsOnIce)
                _airFrictionBonus = 0.0f;

            forceVelocityX = GameFlow.PlayerController.AvatarPhys.VelocityX;

            velocityX = forceVelocityX;
            animationName = "launchjump";
            _jumpHorizontalAccel = 100.0f;
            _maxHorizontalInputVelocity = Mathf.Max(Mathf.Abs(velocityX), _defaultVelocityX);
        }
        else if (GetSM().GetLastState() == GameFlow.PlayerController.StateZipDown)
        {
            if (Mathf.Abs(forceVelocityX) > 0.0f)
                _airFrictionBonus = 0.0f;

            forceVelocityX = GameFlow.PlayerController.AvatarPhys.VelocityX;
            animationName = "launchjump";
            _jumpHorizontalAccel = 100.0f;
            _maxHorizontalInputVelocity = Mathf.Max(Mathf.Abs(forceVelocityX), _defaultVelocityX);
        }
        else if (GetSM().GetLastState() == GameFlow.PlayerController.StateGrapplingHook)
        {
            // The grappling hook cap is 2 above the hook's launch speed.
            velocityX = GameFlow.PlayerController.StateGrapplingHook.GrapplingHookJumpHorizontalVelocity + 2.0f;
            forceVelocityX = GameFlow.PlayerController.StateGrapplingHook.GrapplingHookJumpHorizontalVelocity * GameFlow.PlayerController.StateGrapplingHook.DirSign;
            _airFrictionBonus = 0.0f;
            _maxHorizontalInputVelocity = Mathf.Abs(velocityX);

        }
        else if (GetSM().GetLastState() == GetComponent<StateSwim>())
        {
            velocityY = 13.7f;
            _jumpHorizontalAccel = 100.0f;
            _maxHorizontalInputVelocity = Mathf.Abs(velocityX);
        }
        else if (GetSM().GetLastState() == GameFlow.PlayerController.StateClimb ||
                GetSM().GetLastState() == GameFlow.PlayerController.StateCrawl ||
                GetSM().GetLastState() == GameFlow.PlayerController.StateLand ||
                GetSM().GetLastState() == GameFlow.PlayerController.StateUse)
        {
            _jumpHorizontalAccel = 100.0f;
            _maxHorizontalInputVelocity = Mathf.Abs(velocityX);
        }
        else
        {
            _maxHorizontalInputVelocity = Mathf.Abs(velocityX);
        }

        // Example: a walk launch at VelocityX 8 with a default of 5.26 is clamped to 5.26 below,
        // while a dash at 8 keeps 8.
        _maxJumpHorizontalVelocity = Mathf.Abs(velocityX);

        // Faces the avatar toward the push; with no push the facing stays as it was.
        if (Mathf.Abs(forceVelocityX) > 0.0f)
        {
            _avatarController.ForceDirectionX = (int)Mathf.Sign(forceVelocityX);
        }

        // When velocityX is 0, as in a dash from rest, the clamp range is zero and VelocityX
        // becomes 0 until UpdateAerialPhysic swaps in the default cap.
        _avatarController.AvatarPhys.VelocityX = Mathf.Clamp(forceVelocityX, -_maxJumpHorizontalVelocity, _maxJumpHorizontalVelocity);
        // Adds half of one frame of gravity to the launch speed.
        _avatarController.AvatarPhys.VelocityY = velocityY + 0.5f * _avatarController.AvatarPhys.GetGravity() * Time.deltaTime;
        _animationController.CrossFade(animationName, transitionTime);
        _avatarController.GetComponent<AvatarSyncEventGenerator>().ForcePhysicSync();

	}
	
	/// <summary>
	/// Steering is applied first, then every transition test is called in this order; later tests
	/// still run after an earlier one has called ChangeState.
	/// </summary>
	public override void Execute( )
	{
        UpdateAerialPhysic();

        JumpToSwim_Trans();
        JumpToFall_Trans();
	    JumpToGrapplingHook_Trans();
        JumpToClimb_Trans();
        JumpToHang_Trans();
        JumpToShimmy_Trans();
        JumpToSwing_Trans();
        JumpToThrow_Trans();
        JumpToChargeAttack_Trans();
        JumpToHurt_Trans();
        JumpToBounce_Trans();
        JumpToKnockBack_Trans();
        JumpToStomp_Trans();
	}

    public override void Out()
    {
        _avatarController.ForceRotationSpeed = 0.0f;
    }

    /// <summary>
    /// Called every Execute. Input accelerates VelocityX toward the pressed side, capped at
    /// _maxHorizontalInputVelocity on that side and at _maxJumpHorizontalVelocity on the other,
    /// then clamped to _maxJumpHorizontalVelocity overall. AirFrictionBonus is reset to 0 on each
    /// call and set only when the stick opposes the motion or is released.
    /// </summary>
    public void UpdateAerialPhysic()
    {
        float axisX = _inputController.GetDPad().x;
        float airFrictionBonus = _airFrictionBonus;
        // Jumps entered with a zero cap get the default one here.
        if (_maxJumpHorizontalVelocity <= 0.0f)
            _maxJumpHorizontalVelocity = GetDefaultHorizontalJumpVelocity();
        
        _avatarController.AvatarPhys.ApplyAirFriction = true;
        _avatarController.AvatarPhys.AirFrictionBonus = 0.0f;
        // Gliding adds 10 to the friction bonus for this update only; the _airFrictionBonus field
        // is left unchanged.
        if (GameFlow.PlayerController.StateFall.GlideActivated)
            airFrictionBonus += 10.0f;

        _avatarController.ForceRotationSpeed = 0.0f;
        if (axisX != 0.0f)
        {
            _avatarController.ForceDirectionX = (int)Mathf.Sign(axisX);
            // Example: with accel 100, full left stick, a 0.02 s frame, VelocityX 2 and both caps
            // 5, the new speed is 2 - 2 = 0. Speed already past the input cap on the pressed side
            // is not pushed further.
            if (axisX < 0.0f && _avatarController.AvatarPhys.VelocityX > -_maxHorizontalInputVelocity)
                _avatarController.AvatarPhys.VelocityX = Mathf.Clamp(_avatarController.AvatarPhys.VelocityX + axisX * _jumpHorizontalAccel * Time.deltaTime,
                                                                    -_maxHorizontalInputVelocity, _maxJumpHorizontalVelocity);
            else if (axisX > 0.0f && _avatarController.AvatarPhys.VelocityX < _maxHorizontalInputVelocity)
                _avatarController.AvatarPhys.VelocityX = Mathf.Clamp(_avatarController.AvatarPhys.VelocityX + axisX * _jumpHorizontalAccel * Time.deltaTime,
                                                                    -_maxJumpHorizontalVelocity, _maxHorizontalInputVelocity);

            _avatarController.AvatarPhys.VelocityX = Mathf.Clamp(_avatarController.AvatarPhys.VelocityX, -_maxJumpHorizontalVelocity, _maxJumpHorizontalVelocity);

            // Pressing against the current motion applies the friction bonus, so reversing slows
            // the avatar faster.
            if (Mathf.Sign(axisX) != Mathf.Sign(_avatarController.AvatarPhys.VelocityX))
                _avatarController.AvatarPhys.AirFrictionBonus = airFrictionBonus;
        }
        else if (_airFrictionBonus > 0.0f && !_avatarController.IsUnderwater())
        {
            _avatarController.AvatarPhys.AirFrictionBonus = airFrictionBonus;
        }
    }

    private void JumpToShimmy_Trans()
    {
        if (GameFlow.PlayerController.StateShimmy && GameFlow.PlayerController.StateShimmy.ToShimmy_Trans())
            GetSM().ChangeState(typeof(StateShimmy));
    }

    private void JumpToHang_Trans()
    {
        if (GameFlow.PlayerController.StateHold && GameFlow.PlayerController.StateHold.ToHang_Trans())
            GetSM().ChangeState(typeof(StateHold));
    }

    private void JumpToKnockBack_Trans()
    {
        if (GameFlow.PlayerController.StateKnockBack && GameFlow.PlayerController.StateKnockBack.ToKnockBack_Trans())
            GetSM().ChangeState(typeof(StateKnockBack));
    }

    private void JumpToBounce_Trans()
    {
        if (GameFlow.PlayerController.StateBounce && GameFlow.PlayerController.StateBounce.ToBounce_Trans())
            GetSM().ChangeState(typeof(StateBounce));
    }

    private void JumpToStomp_Trans()
    {
        // Waits 0.2 s after the jump start stored in StartBounceTime.
        if (GameFlow.PlayerController.StateChargeAttack && GameFlow.PlayerController.StateChargeAttack.ToStomp_Trans() && Time.time > (_playerController.StartBounceTime + 0.2f))
            GetSM().ChangeState(typeof(StateChargeAttack));
    }

    private void JumpToThrow_Trans()
    {
        if (GameFlow.PlayerStatus != null)
        {
            if (GameFlow.PlayerStatus.IsHotkeyPressed(false) || GameFlow.PlayerStatus.IsItemUsedNotByHotkey())
            {
                if (GameFlow.PlayerStatus.IsUsingAValidThrowableItem() || GameFlow.PlayerStatus.IsUsingAValidDamageZoneItem())
                    GetSM().ChangeState(typeof(StateUse));
            }
        }
    }

    private void JumpToChargeAttack_Trans()
    {
        if (GameFlow.PlayerController.StateChargeAttack.ToChargeAttack_Trans(true))
            GetSM().ChangeState(typeof(StateChargeAttack));
    }

    private void JumpToFall_Trans()
    {
        // Fires once the rise ends (VelocityY no longer positive), but not on the frame In ran;
        // FromJump tells the fall state where it came from.
        if (_avatarController.AvatarPhys.VelocityY <= 0.0f && _lastJumpTime != Time.time)
        {
            GameFlow.PlayerController.StateFall.FromJump = true;
            GetSM().ChangeState(typeof(StateFall));
        }
    }

    private void JumpToClimb_Trans()
    {
        if (GameFlow.PlayerController.StateClimb && GameFlow.PlayerController.StateClimb.ToClimb_Trans())
            GetSM().ChangeState(typeof(StateClimb));
    }

    private void JumpToGrapplingHook_Trans()
    {
        if (_inputController && !_avatarController.IsUnderwater() && 
            GameFlow.PlayerController.StateGrapplingHook.CanGrapplingHook() && GameFlow.PlayerController.StateGrapplingHook.IsGrapplingHookUsed())
        {
            GetSM().ChangeState(typeof(StateGrapplingHook));
        }
    }

    private void JumpToSwing_Trans()
    {
        if (GameFlow.PlayerController.StateSwing && GameFlow.PlayerController.StateSwing.ToSwing_Trans())
            GetSM().ChangeState(typeof(StateSwing));
    }

    private void JumpToHurt_Trans()
    {
        if (GameFlow.PlayerController.StateHurt && GameFlow.PlayerController.StateHurt.ToHurt_Trans())
            GetSM().ChangeState(typeof(StateHurt));
    }

    private void JumpToSwim_Trans()
    {
        // Looks up the swim state on this object directly and leaves for it as soon as the avatar
        // is underwater.
        StateSwim stateSwim = GetComponent<StateSwim> ();
        if (stateSwim && (_avatarController.IsUnderwater()))
            GetSM ().ChangeState (typeof(StateSwim));

    }

    private void AddAnims()
    {
        // Registers the inspector animations under the names that In cross-fades to.
        _animationController.AddAnim (AnimationJump,       "jump",        WrapMode.ClampForever);
        _animationController.AddAnim (AnimationQuitState,  "launchjump",  WrapMode.ClampForever);
    }
}
