/*
 * Runs the player's bar-hanging state. Trigger contact puts a bar into _currentHoldBar, which
 * ToHang_Trans reports. While hanging, gravity and air flow are off and the colliders are moved
 * up. The player is pulled onto a point beside the bar over 0.2 seconds by setting velocity, or
 * snapped there through MovingPlatformClient when the bar is a platform. Out restores physics and
 * collider centers, remembers the bar and starts a 0.5 second cooldown that stops the same bar
 * being grabbed again at once.
 */
using UnityEngine;
using FollowCamDefines;

//
// Represents the state where the player is hanging to a bar.
// 

//
// Anims Supported:
//
// HoldingIn : Initial anim the hanging state goes through.
// Holding : Idle anim for the holding state.
//

[AddComponentMenu("Characters/States/Core/Hold")]
[RequireComponent(typeof(StateMachine))]
// Requires that the StateMachine exists.
public class StateHold : State
{
    // Anims names.
    public string AnimationHolding;
    public string AnimationHoldingIn;

    // Pointers to the linked components.
    private InputController _inputController;
    private AnimationController _animationController;
    private AvatarController _avatarController;
    private MovingPlatformClient _movingPlatformClient;

    // Tweaks.
    private float _offsetX = -0.45f;
    /// <summary>
    /// Localization key; Start replaces it with the localized text.
    /// </summary>
    private string _msgUseError = "V_USE_ERROR";

    //
    // Private.
    //

    private HoldBarController _currentHoldBar;
    /// <summary>
    /// The bar left most recently; together with _cooldownTime it blocks grabbing that bar again
    /// for 0.5 seconds.
    /// </summary>
    private HoldBarController _lastHoldBar;

    private CharacterController _characterController;
    private BoxCollider _boxCollider;

    /// <summary>
    /// Time.time at the last Out.
    /// </summary>
    private float _cooldownTime;
    /// <summary>
    /// Blend from _fromPos to the bar target, from 0 to 1.
    /// </summary>
    private float _interp;
    private Vector3 _fromPos;

    /// <summary>
    /// Collider centers as authored, captured in Start so In can move them and Out can restore
    /// them.
    /// </summary>
    private Vector3 _originalCCCenter;
    private Vector3 _originalBCCenter;

    private bool _holdBarIsPlatform;

    //
    // MonoBehaviour functions.
    //

    // Called first time when this component starts up.
    public void Start()
    {
        _avatarController = GetComponent<AvatarController>();
        _animationController = GetComponent<AnimationController>();
        _inputController = GetComponent<InputController>();

        _characterController = GetComponent<CharacterController>();
        _boxCollider = GetComponent<BoxCollider>();

        _currentHoldBar = null;
        _lastHoldBar = null;

        _movingPlatformClient = GetComponent<MovingPlatformClient>();

        _originalCCCenter = _characterController.center;
        _originalBCCenter = _boxCollider.center;

        AddAnims();

        GameGlobals.LocalizationHandler.GetUIText(_msgUseError, out _msgUseError);
    }
	
    //
    // State implementation.
    //

    public override void In()
    {
        _interp = 0.0f;

        _fromPos = transform.position;

        _holdBarIsPlatform = false;

		GameFlow.CameraManager.GetFollowCam().SetCamSetting(FollowCamModes.Focused, 
				FollowCamPriority.Lowest, transform, 1.0f, this);
		
        _avatarController.AvatarPhys.StopVelocity();
        _avatarController.AvatarPhys.IsGravityEnabled = false;
		_avatarController.AvatarPhys.IsAirFlowEnabled = false;

        // Centers are mirrored in y and raised 0.25 while hanging; a center y of 0.9 becomes
        // -0.65.
        Vector3 center = _originalCCCenter;
        center.y = (-_originalCCCenter.y) + 0.25f;
        _characterController.center = center;

        center = _originalBCCenter;
        center.y = (-_originalBCCenter.y) + 0.25f;
        _boxCollider.center = center;

        // A bar with a PlatformController is followed by snapping onto it with the same
        // facing-based offset, and Execute then leaves movement to the platform client.
        if (_currentHoldBar != null)
        {
            PlatformController platform = _currentHoldBar.GetComponent<PlatformController>();
            if (platform != null)
            {
                _holdBarIsPlatform = true;
                // get localoffset
                Vector3 localOffset = new Vector3(_avatarController.ForceDirectionX * _offsetX, 0.0f, 0.0f);

                _movingPlatformClient.SetPlatform(platform, MovingPlatformDefines.PlatformTypes.SnapOn, localOffset);
            }
        }

        // HoldingIn clamps on its last frame, and Holding is queued to loop after it.
        _animationController.CrossFade("HoldingIn", 0.15f);
        _animationController.CrossFadeQueued("Holding", 0.1f);
    }

    public override void Execute()
    {
        if (_currentHoldBar != null)
        {
            // At 5 per second the blend reaches 1 after 0.2 seconds; with 0.02 second frames it
            // goes 0.1, 0.2 and so on.
            _interp += 5.0f*Time.deltaTime;
            if (_interp > 1.0f)
            {
                _interp = 1.0f;
            }

            if (_holdBarIsPlatform == false)
            {
                Vector3 pos = transform.position;
                Vector3 targetPos = _currentHoldBar.transform.position;
                targetPos.x += _avatarController.ForceDirectionX * _offsetX;
                pos = _interp*targetPos + (1.0f - _interp)*_fromPos;
                // Velocity is the distance to the blended point divided by the frame time, so one
                // frame of motion at that velocity lands on it.
                Vector3 vel = (pos-transform.position)/Time.deltaTime;

                _avatarController.AvatarPhys.VelocityX = vel.x;
                _avatarController.AvatarPhys.VelocityY = vel.y;
            }
        }

        HangToFall_Trans();
        HangToJump_Trans();
        HangToHurt_Trans();
        HangToKnockBack_Trans();
    }

    public override void Out()
    {
		GameFlow.CameraManager.RemoveFollowCamInfo(this);

        _avatarController.AvatarPhys.IsGravityEnabled = true;
		_avatarController.AvatarPhys.IsAirFlowEnabled = true;

        // The bar just left becomes _lastHoldBar, and the cooldown starts now.
        _lastHoldBar = _currentHoldBar;
        _currentHoldBar = null;

        _movingPlatformClient.ResetOnPlatform();

        _cooldownTime = Time.time;

        _characterController.center = _originalCCCenter;
        _boxCollider.center = _originalBCCenter;
    }

    //
    // Transition implementations.
    //
    private void HangToFall_Trans()
	{
        // Drops when there is no bar or the d-pad is pushed down.
        if (_currentHoldBar == null || _inputController.GetDPad().y < 0.0f)
		{
			GetSM().ChangeState(typeof(StateFall));
		}
	}

	private void HangToHurt_Trans()
	{
        if (GameFlow.PlayerController.StateHurt != null && GameFlow.PlayerController.StateHurt.ToHurt_Trans())
        {
            GetSM().ChangeState(typeof(StateHurt));
        }
    }

    private void HangToKnockBack_Trans()
    {
        if (GameFlow.PlayerController.StateKnockBack != null && GameFlow.PlayerController.StateKnockBack.ToKnockBack_Trans())
        {
            GetSM().ChangeState(typeof(StateKnockBack));
        }
    }
	
	private void HangToJump_Trans()
	{
		if (_inputController.HasBeenPressed("Jump"))
		{
			GetSM().ChangeState(typeof(StateJump));
		}
	}

    /// <summary>
    /// True while trigger contact has picked a bar.
    /// </summary>
    public bool ToHang_Trans()
    {
        return _currentHoldBar != null;
    }

    //
    // Interface.
    //
    private void OnTriggerStay(Collider hit)
    {
        HoldBarController holdBar = hit.GetComponent<HoldBarController>();
        if (holdBar != null && _currentHoldBar ==null)
        {
            // A bar is taken when none is held and it differs from the last one, or at least 0.5
            // seconds have passed since Out; leaving a bar at time 10 blocks it until 10.5.
            // Nothing is taken during a charge attack.
            if (holdBar != _lastHoldBar || (Time.time - _cooldownTime) >= 0.5f)
            {
                if (GetSM().GetCurrentState().GetType() != typeof(StateChargeAttack)) // We don't have cooldown.
                {
                    _currentHoldBar = holdBar;
                }
            }
        }
    }

    private void OnTriggerExit(Collider hit)
    {
        // Outside the hold state, any trigger exit clears the candidate, whichever collider it
        // was; leaving the last bar also clears _lastHoldBar, so that bar can be grabbed again
        // without the cooldown.
        if (_currentHoldBar != null && GetSM().GetCurrentState().GetType() != typeof(StateHold))
        {
            HoldBarController holdBar = hit.GetComponent<HoldBarController>();

            _currentHoldBar = null;
            if (holdBar && holdBar == _lastHoldBar)
            {
                _lastHoldBar = null;
            }
        }
    }

    //
    // Initialization functions.
    //
    private void AddAnims()
    {
        // Holding loops; HoldingIn clamps on its last frame.
        _animationController.AddAnim(AnimationHolding, "Holding", WrapMode.Loop);
        _animationController.AddAnim(AnimationHoldingIn, "HoldingIn", WrapMode.ClampForever);
    }
}
