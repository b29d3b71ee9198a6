/*
 * Drives a character's snowboard dash. Update watches horizontal button presses and, through
 * DirectionTap, turns a same-direction double tap into a dash request. ToDash_Trans reports
 * whether that request is still fresh. Once the state machine enters this state, In launches the
 * dash at DashSpeed. Execute then sets ground friction from the stick, allows a repeat push and
 * checks every exit. Out restores normal friction. The request fields are shared by the input side
 * and the state side, and In, Execute and Out clear them once used.
 */
using System;

using UnityEngine;

/// <summary>
/// State "Dash" is called at an horizontal double tap
/// </summary>
[RequireComponent(typeof(StateMachine))]
[AddComponentMenu("Characters/States/Core/Dash")]
public class StateDash : State
{
	/// <summary>
	/// Window after a double tap during which ToDash_Trans still accepts the request; a request
	/// made at 4.0 is honoured until 4.5.
	/// </summary>
	const float _dashElapseTime = 0.5f;
	/// <summary>
	/// Execute keeps the dash going only while the absolute X velocity exceeds this value, so a
	/// dash at 10 slows under friction until it reaches 6 or less, and only then can the idle or
	/// walk exits fire.
	/// </summary>
	const float _walkSpeed = 6.0f;
	
	const string TEASER_TRAIL_SNOWBOARD_PREFAB_NAME = "ABIL_SnowBoard01";
	const string REAL_SNOWBOARD_ABILITY_PREFAB_NAME = "ABIL_SnowBoard02";
	const string ICE_RAIDERS_TEASER_TRAIL_NAME = "LV_WLD_Teaser01";
	
	public float DashSpeed = 10.0f;
	
	public float DoubleTapTime = 0.3f; // Required to appreciate a double tap (left or right)
	public float StayInDashFallingTime = 0.5f; // Time to keep dashing before the fall transition
	public float DelayBetweenReDash = 0.5f; // keep dashing after dash fall transition
	public float GroundFrictionFactorIceFaster = 0.5f; // Ground friction when dash in the same direction if on ice (less is more slippery)
	public float GroundFrictionFactorIceNormal = 0.75f; // Normal ground friction if on ice (less is more slippery)
	public float GroundFrictionFactorIceSlower = 1.5f; // Ground friction when dash in the opposite direction if on ice (less is more slippery)
	public float GroundFrictionFactorGroundFaster = 0.115f; // Ground friction when dash in the same direction if on ground (less is more slippery)
	public float GroundFrictionFactorGroundNormal = 0.175f; // Normal ground friction if on ground (less is more slippery)
	public float GroundFrictionFactorGroundSlower = 0.35f; // Ground friction when dash in the opposite direction if on ground (less is more slippery)
	
	public string AnimationDash;
	public string AnimationDashPush;
	
	InputController _inputController;
	AnimationController _animationController;
	AvatarController _avatarController;
	AvatarSyncEventGenerator _avatarSyncEventGenerator;
	
	bool _dashRequested = false;
	/// <summary>
	/// Starts far in the past so the very first tap can never complete a double tap.
	/// </summary>
	float _lastTapTime = -float.MaxValue;
	int _tapCount = 0;
	KeyCode _lastKeyCode; // KeyCode.RightArrow || KeyCode.LeftArrow
	float _dashRequestedTime = -float.MaxValue;
	/// <summary>
	/// Direction sign, +1 for right and -1 for left, set by DirectionTap and applied in In and on
	/// each repeat push.
	/// </summary>
	float _dashSide = 1;
	
	bool _keepGoing = false;
	float _fallKeepTime = 0.0f;
	
	private float _lastDashTime = 0.0f;
	
	StateCrawl.CrawlColliderManager _colliderManager = null;
	
	string _snowboardTypeUsed = string.Empty; 
	
	public void Start()
	{
		_inputController = GetComponent<InputController>();
		_avatarController = GetComponent<AvatarController>();
		_animationController = GetComponent<AnimationController>();
		_avatarSyncEventGenerator = GetComponent<AvatarSyncEventGenerator>();
		_colliderManager = new StateCrawl.CrawlColliderManager(GetComponent<CharacterController>(), GetComponent<BoxCollider>());
		AddAnims();
	}
	
	public override void In()
	{
		_dashRequested = false;
		// float.MinValue makes the elapsed time in ToDash_Trans enormous, so the consumed request
		// cannot trigger a second push.
		_dashRequestedTime = float.MinValue;
		_keepGoing = true;
		_fallKeepTime = 0.0f;
		_lastDashTime = Clock.time;
		_colliderManager.In();
		
		// Execute overwrites the friction every frame, so this value only holds until the first
		// Execute.
		_avatarController.AvatarPhys.GroundFrictionFactor = 0.25f;
		_avatarController.AvatarPhys.ApplyAirFriction = false;
		
		_avatarController.ForceDirectionX = (int)Mathf.Sign(_dashSide);
		_avatarController.AvatarPhys.VelocityX = _dashSide * DashSpeed; // Avoid brake at dash beginning
		
		_animationController.CrossFade("dash", 0.3f);
		
		// Broadcasts the snowboard gadget as in use, under the name stored by the last
		// IsSnowboardDashPossible call made from DirectionTap.
		SnowboardGadgetEventGenerator(true);
	}
	
	public override void Execute()
	{
		_keepGoing = Mathf.Abs(_avatarController.AvatarPhys.VelocityX) > _walkSpeed;
		
		float dPad = _inputController.GetDPad().x;
		// Friction follows the stick relative to the motion: pushing along the velocity lowers it,
		// pushing against it raises it, and anything else uses the normal factor. Moving right at
		// 8 on ice with the stick left gives -Math.Sign(-1) equal to Math.Sign(8), so the 1.5
		// factor applies. With the stick centred and a non-zero velocity, neither sign test
		// matches and the normal factor applies.
		if (Math.Sign(dPad) == Math.Sign(_avatarController.AvatarPhys.VelocityX))
		{
			_avatarController.AvatarPhys.GroundFrictionFactor = _avatarController.AvatarPhys.IsOnIce ? GroundFrictionFactorIceFaster : GroundFrictionFactorGroundFaster;
		}
		else if (-Math.Sign(dPad) == Math.Sign(_avatarController.AvatarPhys.VelocityX))
		{
			_avatarController.AvatarPhys.GroundFrictionFactor = _avatarController.AvatarPhys.IsOnIce ? GroundFrictionFactorIceSlower : GroundFrictionFactorGroundSlower;
		}
		else
		{
			_avatarController.AvatarPhys.GroundFrictionFactor = _avatarController.AvatarPhys.IsOnIce ? GroundFrictionFactorIceNormal : GroundFrictionFactorGroundNormal;
		}
		
        // A repeat push needs both the DelayBetweenReDash cooldown and a fresh double-tap request.
        // It resets velocity to full DashSpeed on the requested side and consumes the request just
        // as In does.
        if (Clock.time - _lastDashTime > DelayBetweenReDash && ToDash_Trans())
        {
            _avatarController.ForceDirectionX = (int)Mathf.Sign(_dashSide);
            _avatarController.AvatarPhys.VelocityX = _dashSide * DashSpeed;
            _dashRequested = false;
            _dashRequestedTime = float.MinValue;
            _keepGoing = true;
            _lastDashTime = Clock.time;
            _animationController.CrossFade("dashpush", 0.01f);
        }
		
		// Returns to the looping dash clip once the one-shot push clip has finished.
		if (!_animationController.IsPlaying("dashpush") && !_animationController.IsPlaying("dash"))
		{
			_animationController.CrossFade("dash", 0.1f);
		}
		
		// Every exit check runs each frame in this order, and each one calls ChangeState on its
		// own condition.
		DashToIdle_Trans();
		DashToWalk_Trans();
		DashToFall_Trans();
		DashToJump_Trans();
		DashToSwim_Trans();
		DashToHurt_Trans();
		DashToBounce_Trans();
		DashToZipDown_Trans();
	}
	
	public override void Out()
	{
		_colliderManager.Out();
		
		_avatarController.AvatarPhys.GroundFrictionFactor = 1.0f;
		
		_avatarController.AvatarPhys.ApplyAirFriction = true;
		
		_dashRequestedTime = float.MinValue;
		_dashRequested = false;
		
		SnowboardGadgetEventGenerator(false);
	}
	
	public void Update()
	{
		// While input is blocked, any pending request is dropped, so a tap made before the block
		// cannot fire a dash afterwards.
		if (_inputController.IsInputBlocked())
		{
			_dashRequested = false;
			_dashRequestedTime = float.MinValue;
			return;
		}
		
		if (Input.GetButtonDown("Horizontal"))
        {
			float hAxis = Input.GetAxis("Horizontal");
			// The axis sign picks the side; a press that leaves the axis at exactly zero is
			// ignored.
			if (hAxis != 0f)
			{
            	DirectionTap(hAxis > 0 ? KeyCode.RightArrow : KeyCode.LeftArrow);	
			}
        }
	}
	
	public void DirectionTap(KeyCode keyCode)
	{
		// Taps made in the air or without snowboard access are ignored and leave the tap history
		// unchanged.
		if (!_avatarController.AvatarPhys.IsOnGround || !IsSnowboardDashPossible())
		{
			return;
		}
		
		// The second tap must match the previous key, follow a single recorded tap and come within
		// DoubleTapTime. With 0.3, right taps at 2.0 and 2.25 request a right dash. Resetting the
		// count to zero makes a third quick tap start a new pair instead of requesting again.
		if (keyCode == _lastKeyCode && _tapCount == 1 && Time.time - _lastTapTime <= DoubleTapTime) 
		{
			_tapCount = 0;
			_dashSide = keyCode == KeyCode.RightArrow ? 1.0f : -1.0f;
			_dashRequested = true;
			_dashRequestedTime = Time.time;
		}
		else
			_tapCount = 1;
		
		_lastTapTime = Time.time;
		_lastKeyCode = keyCode;			
		
	}

	private void SnowboardGadgetEventGenerator(bool enable)
	{
		_avatarSyncEventGenerator.GenerateUseGadgetEvent(_snowboardTypeUsed, enable, "none");
	}
	
	/// <summary>
	/// Grants the dash through the unlocked ability or, on the teaser level only, through the
	/// teaser snowboard item in inventory. When granted, it stores the gadget name to broadcast:
	/// the real snowboard when GameFlow.Subscribe is set, otherwise the teaser one, whichever route
	/// granted access.
	/// </summary>
	private bool IsSnowboardDashPossible()
	{
		bool isPossible = false;
		
		if (PlayerAbilityAccessTracker.DoesPlayHaveAbilityAccess(
				PlayerAbilityAccessTracker.Abilities.ICERAIDERS_ABILITY))
		{
			isPossible = true;
		}
		else if (GameFlow.InventoryManager.IsItemInInventory(TEASER_TRAIL_SNOWBOARD_PREFAB_NAME) && GameFlow.LevelName.Equals(ICE_RAIDERS_TEASER_TRAIL_NAME))
		{
			isPossible = true;
		}
		
		if (isPossible)
		{
			if (GameFlow.Subscribe)
			{
				_snowboardTypeUsed = REAL_SNOWBOARD_ABILITY_PREFAB_NAME;
			}
			else
			{
				_snowboardTypeUsed = TEASER_TRAIL_SNOWBOARD_PREFAB_NAME;
			}
		}
		
		return isPossible;
	}
	
	/// <summary>
	/// Leaves only once the dash has slowed to walking speed and the stick is centred; with no head
	/// room the character crawls instead of standing.
	/// </summary>
	void DashToIdle_Trans()
	{
		if (_keepGoing)
			return;
		
		if (_inputController.GetDPad().x != 0)
		{
			return;
		}
		
		if (_avatarController.IsTopClear())
		{
			GetSM().ChangeState(typeof(StateIdle));
		}
		else
		{
			GetSM().ChangeState(typeof(StateCrawl));
		}
	}
	
	/// <summary>
	/// Same as the idle exit but for a held stick, again falling back to crawl under a low ceiling.
	/// </summary>
	void DashToWalk_Trans()
	{
		if (_keepGoing)
		{
			return;
		}
		
		if (_inputController.GetDPad().x == 0)
		{
			return;
		}
		
		if (_avatarController.IsTopClear())
		{
			GetSM().ChangeState(typeof(StateWalk));
		}
		else
		{
			GetSM().ChangeState(typeof(StateCrawl));
		}
	}
	
	/// <summary>
	/// Airborne time accumulates per frame and resets on touching ground, so short hops keep the
	/// dash. With StayInDashFallingTime at 0.5 and 60 frames per second, about 31 airborne frames
	/// switch to falling.
	/// </summary>
	void DashToFall_Trans()
	{
		if (_avatarController.AvatarPhys.IsOnGround)
		{
			_fallKeepTime = 0.0f;
		}
		else
		{
			_fallKeepTime += Time.deltaTime;
			if (_fallKeepTime > StayInDashFallingTime)
				GetSM().ChangeState(typeof(StateFall));
		}
	}
	
	void DashToJump_Trans()
	{
		if ((_inputController) && (_inputController.HasBeenPressed("Jump")) && (_avatarController.AvatarPhys.IsOnGround))
		{
			if (_avatarController.IsTopClear())
				GetSM().ChangeState(typeof(StateJump));
			else
				GetSM().ChangeState(typeof(StateCrawl));
		}
	}
	
	void DashToSwim_Trans()
	{
		if (_avatarController.IsUnderwater())
		{
			GetSM().ChangeState(typeof(StateSwim));
		}
	}
	
	void DashToHurt_Trans()
	{
		if ((GameFlow.PlayerController.StateHurt) && (GameFlow.PlayerController.StateHurt.ToHurt_Trans()))
			GetSM().ChangeState(typeof(StateHurt));
	}
	void DashToBounce_Trans()
	{
		if ((GameFlow.PlayerController.StateBounce) && (GameFlow.PlayerController.StateBounce.ToBounce_Trans()))
			GetSM().ChangeState(typeof(StateBounce));
	}
	void DashToZipDown_Trans()
	{
		if ((GameFlow.PlayerController.StateZipDown) && (GameFlow.PlayerController.StateZipDown.ToZipDown_Trans()))
			GetSM().ChangeState(typeof(StateZipDown));
	}
	
	/// <summary>
	/// A request is never honoured underwater and expires _dashElapseTime after the double tap.
	/// </summary>
	public bool ToDash_Trans()
	{
		return ((!_avatarController.IsUnderwater()) && (_dashRequested) && (Time.time - _dashRequestedTime <= _dashElapseTime));
	}
	
	/// <summary>
	/// The push clip uses the default wrap mode, so it ends and lets Execute return to the looping
	/// dash clip.
	/// </summary>
	void AddAnims()
	{
		_animationController.AddAnim(AnimationDash, "dash", WrapMode.Loop);
		_animationController.AddAnim(AnimationDashPush, "dashpush", WrapMode.Default);
	}

}
