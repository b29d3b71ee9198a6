using UnityEngine;
using System;

[RequireComponent(typeof(StateMachine))]
[AddComponentMenu("Characters/States/Core/Walk")]
//this is the character state for the player / avatar which lets the avatar walk
//it is intended to be attached to a player (character controller)
//and is controlled (mostly via trigger events) by the state machine
//(StateMachine) component

public class StateWalk : State {
	public string AnimationWalk;
	public string AnimationRun;
	public string AnimationRunSlide;
	public string AnimationWindWalk;
	public float TimeWalk;	//seconds to transition from walk to run

	private InputController _inputController;
	private AvatarController _avatarController;
	private PlayerController _playerController;
	private AnimationController _animationController;
	private StateCrossBridge _stateCrossBridge;//make sure we have this so we can properly give slope bridges a chance to script this state

	bool _firstFrame = false;
	float _walkSpeed = 6;
	float _walkAccel = 30;
	float _currentWalkSpeed = 0;
	float _lastPosX = 0;
	float _blockedDuration = 0;
	float _timeCount = 0;
	float _lastWindWalk = 0;

	bool _startFalling = false;
	float _startFallingTimed = 0;
	float _startFallingWalkDirection = 0;
	Vector3 _startFallingPos = new Vector3(0, 0, 0);
	int _startFallingRecoveryStatus = 0;
	Vector3 _startRecoveryPos = new Vector3(0, 0, 0);
	
	public float _iceWalkAccel = 3.0f;
	public float _iceWalkDecel = 6.0f;
	
	bool _onIce = false;
	public bool OnIce
	{
		get { return _onIce; }
	}

	float _lastVelocityX = 0;
	public float LastVelocityX
	{
		get { return _lastVelocityX; }
	}

	public void Start () {
		_avatarController = GetComponent<AvatarController> ();
		_playerController = GetComponent<PlayerController>();
		_animationController = GetComponent<AnimationController>();
		_inputController = GetComponent<InputController>();
		_stateCrossBridge = GetComponent<StateCrossBridge>();
		AddAnims ();
	}
	
	public override void In ()
	{
		_firstFrame = true;
		_currentWalkSpeed = 0;
		_lastPosX = 0;
		_blockedDuration = 0;
		// _timeCount is an absolute deadline: while Time.time is below it the walk clip plays,
		// after it the run clip takes over, so TimeWalk seconds of continuous walking switch to
		// run.
		_timeCount = Time.time + TimeWalk;
		if(_avatarController.IsUnderwater())
		{
			_animationController.SetSpeed("walk", _avatarController.GetUnderwaterLayer().GetAnimSpeedFactor);
			_animationController.CrossFade ( "walk", 0.15f );
		}
		else
		{
			_animationController.SetSpeed("walk", 1.0f);
			_animationController.CrossFade ("walk", 0.15f);
		}
	}	

	public override void Execute()
	{
		//poll some stuff for our hit check and behaviors
		_onIce = _avatarController.AvatarPhys.IsOnIce;

		float axis = _inputController.GetDPad().x;
		
		//update speed and position
		_avatarController.AvatarPhys.ApplyGroundFriction = true;

		if ( axis != 0.0 )
		{
			_avatarController.ForceDirectionX = (int) Mathf.Sign ( axis );
			// if rotated properly walk.
			if ( IsAligned () )
			{
				if(!_avatarController.AvatarPhys.IsOnIce )
				{
					_avatarController.AvatarPhys.ApplyGroundFriction = false;

					// Entering walk from any state other than idle starts at full speed in the
					// pressed direction instead of accelerating from zero, so carrying momentum
					// from a landing or dash does not stall.
					if(_firstFrame && this.GetSM().GetLastState() != GameFlow.PlayerController.StateIdle)
					{
						_currentWalkSpeed = axis * _walkSpeed;
					}
					_currentWalkSpeed += axis * _walkAccel * Time.deltaTime;
					// With _walkAccel 30 and _walkSpeed 6, reaching full speed from rest takes 0.2
					// seconds of held input.
					_currentWalkSpeed = Mathf.Clamp ( _currentWalkSpeed, -_walkSpeed, _walkSpeed );
				}
				else /*handle ice movement*/
				{
					// On ice the speed is read back from physics each frame so sliding momentum is
					// kept and input only nudges it by _iceWalkAccel per second.
					_currentWalkSpeed = _avatarController.AvatarPhys.VelocityX;
					_avatarController.AvatarPhys.ApplyGroundFriction = false;
					_currentWalkSpeed += axis * Time.deltaTime * _iceWalkAccel;
					_currentWalkSpeed = Mathf.Clamp ( _currentWalkSpeed, -_walkSpeed, _walkSpeed );
				}
				float speed = _currentWalkSpeed;

				if(_avatarController.IsUnderwater())
				{
					speed *= _avatarController.GetUnderwaterLayer().GetGroundMoveSpeedFactor;	
				}
				_avatarController.AvatarPhys.VelocityX = speed;
			} 
			else
			{
				// Pressing against the facing direction while not yet turned stops walking on
				// normal ground; on ice the velocity is pushed toward the input by _iceWalkDecel
				// per second, so turning on ice brakes gradually.
				if(!_avatarController.AvatarPhys.IsOnIce)
				{
					_currentWalkSpeed = 0;
				}
				else /*handle ice braking*/
				{
					_currentWalkSpeed = _avatarController.AvatarPhys.VelocityX;
					_currentWalkSpeed += axis * Time.deltaTime * _iceWalkDecel;
					_avatarController.AvatarPhys.VelocityX = _currentWalkSpeed;
				}



			}
		} 
		
		float deltaX = transform.position.x - _lastPosX;
		_lastPosX = transform.position.x;
		// Counts as blocked only when barely moving, with no input and no air flow; after 0.1
		// seconds of this the idle clip fades in.
		if ( Mathf.Abs ( deltaX ) < 0.01f && axis == 0 && !_avatarController.AvatarPhys.IsAirFlow)
		{
			_blockedDuration += Time.deltaTime;
			if ( _blockedDuration > 0.1f )
			{
				//crossfade to idle
				if(!_animationController.IsPlaying ( "idle01" ))
				{
					_animationController.CrossFade ( "idle01", 0.3f);	
				}
			}

			// if we are in idle01 state, then make sure, we're not sliding because of friction
			// This is usually the case when we go into Idle01 but aren't completely stopped
			if(_animationController.IsPlaying ( "idle01" ))
			{
				// Friction is restored once idle is showing so a nearly stopped avatar does not
				// keep sliding during the idle clip.
				_avatarController.AvatarPhys.ApplyGroundFriction = true;
			}
		}
		else
		{
			_blockedDuration = 0;
			// On ice, below half the walk speed (3 with the defaults) the slide clip plays instead
			// of walk or run.
			if(_avatarController.AvatarPhys.IsOnIce && Mathf.Abs (_currentWalkSpeed) < (_walkSpeed / 2.0f))
			{
				if(!_animationController.IsPlaying ( "runslide" ))
				{
					_animationController.CrossFade ( "runslide", 0.1f);
				}
			}
			else
			{
				// Wind walk needs air flow pushing against the walking direction and either
				// near-zero progress this frame or such progress within the last half second, so
				// the clip does not flicker while speed jitters.
				if(_avatarController.AvatarPhys.IsAirFlow && _avatarController.AvatarPhys.AirFlowForceX != 0 && 
				   (Mathf.Abs (deltaX) < 0.040f || (Time.time - _lastWindWalk < 0.5f))
				   && Math.Sign (_avatarController.AvatarPhys.AirFlowForceX) != (Math.Sign (_currentWalkSpeed)) )
				{
					if(Mathf.Abs (deltaX) < 0.040f)
					{
						_lastWindWalk = Time.time;
					}

					if(!_animationController.IsPlaying ( "windwalk" ))
					{
						_animationController.CrossFade ( "windwalk", 0.1f);
					}
				}
				else if(_timeCount > Time.time )
				{
					if(!_animationController.IsPlaying("walk"))
					{
						_animationController.CrossFade ( "walk", 0.1f );
					}
				}
				else if(_timeCount < Time.time )
				{
					if(!_animationController.IsPlaying ( "run" ))
					{
						_animationController.CrossFade ( "run", 0.5f );
					}
				}
			}
		}
		
		// Cleared after the speed code so the full-speed start applies on the first Execute only.
		_firstFrame = false;

		//State Start falling & Recovery code
		if(_avatarController.AvatarPhys.IsOnGround)
		{
			_startFalling = false;
			_startFallingRecoveryStatus = 0;
		}
		
		// if character enters fall state, record time and position of the "start of fall"
		if(_startFalling == false && _avatarController.AvatarPhys.IsOnGround == false)
		{
			_startFalling = true;
			_startFallingTimed = Clock.time;
			_startFallingPos = transform.position;
			_startFallingWalkDirection = _inputController.GetDPad().x;
			_startFallingRecoveryStatus = 0;
		}
		
		// handle direction recovery part 1
		if(_startFalling == true && ((Clock.time - _startFallingTimed) < GameGlobals.Tolerance))
		{
			Vector3 currentWalkVector = new Vector3(_inputController.GetDPad().x, 0, 0);
			Vector3 startFallWalkVector = new Vector3(_startFallingWalkDirection, 0, 0);
			
			// recovery state 0 - player is jumping and not marked a direction reversal
			if(_startFallingRecoveryStatus == 0)
			{
				// did player reverse direction within walk time
				if(Vector3.Dot(currentWalkVector, startFallWalkVector) < 0)
				{
					// Move to direction reversal status
					_startRecoveryPos = transform.position;
					_startFallingRecoveryStatus = _startFallingRecoveryStatus + 1;
				}
			}
			// Recovery state 1 - player has changed directions but hasn't recovered
			// the height lost from the majors to the minors.  In this mode we need to iterpolate
			// a path back and move the player along that path toward the target pos until
			// we change back.
			else if(_startFallingRecoveryStatus == 1)
			{
				// if in recovery mode, then walk function will move the player in
				// two axis setup, until the direction change back is detected
				// get slope
				float slope = (_startFallingPos.y - _startRecoveryPos.y) / (_startFallingPos.x - _startRecoveryPos.x);
				
				// expected position		
				float yvalue = (slope * (transform.position.x - _startRecoveryPos.x)) + _startRecoveryPos.y;
				
				// The avatar is pinned to that line at its current x, so walking back toward the
				// ledge raises it along the path instead of letting it keep falling.
				_playerController.SetForceMoveToPosition( new Vector3(transform.position.x, yvalue, transform.position.z));
				
				
				// need to cancel gravity so we can adjust the character height at will.
				_playerController.CancelFrameGravity();
				
				// are we back in the right direction?
				if(Vector3.Dot(currentWalkVector, startFallWalkVector) >= 0)
				{
					// Status 2 ends the path following; it stays there until the avatar is on the
					// ground again.
					_startFallingRecoveryStatus = _startFallingRecoveryStatus + 1;
				}
			}
		}
		
		// Transitions are tried in this order each frame; one that changes state does not stop
		// later ones from running, so a later ChangeState in the same frame can override an
		// earlier one.
		WalkToSwim_Trans();
		WalkToDash_Trans ();
		WalkToIdle_Trans ();
		WalkToCrouch_Trans ();
		WalkToUse_Trans();
		WalkToChargetAttack_Trans ();
		WalkToGrapplingHook_Trans();
		WalkToJump_Trans ();
		WalkToFall_Trans ();
		WalkToHurt_Trans();
		WalkToBounce_Trans();
		WalkToKnockBack_Trans();
		WalkToZipDown_Trans();
		WalkToBridge_Trans();
	}

	public override void Out ()
	{
		// Kept so the next state can carry on the horizontal speed that walking had.
		_lastVelocityX = _avatarController.AvatarPhys.VelocityX;

		// Friction may have been switched off this frame, so it is always restored on exit.
		_avatarController.AvatarPhys.ApplyGroundFriction = true;
	}

	void WalkToChargetAttack_Trans()
	{
		if ( GameFlow.PlayerController.StateChargeAttack.ToChargeAttack_Trans(true) )
		{
			GetSM().ChangeState ( typeof(StateChargeAttack) );
			return;
		}
	}
	void WalkToUse_Trans()
	{
		if(GameFlow.PlayerStatus != null)
		{
			if(GameFlow.PlayerStatus.IsHotkeyPressed(false) || GameFlow.PlayerStatus.IsItemUsedNotByHotkey())
			{
				GetSM().ChangeState( typeof(StateUse) );
			}
		}
	}
	void WalkToCrouch_Trans ()
	{
	    if (_inputController)
		{
			if(_inputController.GetDPad().y < 0)
			{
				if(GameFlow.PlayerController.StateCrawl.ToCrawl_Trans())
				{
					GetSM().ChangeState ( typeof(StateCrawl) );
					return;
				}

			}
		}

		return;
	}

	void WalkToGrapplingHook_Trans ()
	{
		if(_inputController)
		{
			if(GameFlow.PlayerController.StateGrapplingHook.CanGrapplingHook())
			{
				if(GameFlow.PlayerController.StateGrapplingHook.IsGrapplingHookUsed())
				{
					GetSM().ChangeState ( typeof(StateGrapplingHook) );
				}
			}
		}
	}

	void WalkToFall_Trans ()
	{
		if(_startFalling == true && 
			_avatarController.AvatarPhys.IsOnGround == false && 
			(Clock.time - _startFallingTimed) > GameGlobals.Tolerance )
		{
			GetSM().ChangeState ( typeof(StateFall) );
		}
	}

	void WalkToIdle_Trans ()
	{
		if (_inputController)
		{
			if (_inputController.GetDPad().x == 0)
			{
				// if we are in the middle of a control charge trans, don't do it.
				if(_startFalling == true && ((Clock.time - _startFallingTimed) < GameGlobals.Tolerance))
				{
					return;
				}

				GetSM().ChangeState ( typeof(StateIdle) );
				return;
			}
		}
		return;
	}

	void WalkToJump_Trans ()
	{
		if (_inputController)
		{
			if (_inputController.HasBeenPressed ( "Jump" ) )
			{
				GetSM().ChangeState ( typeof(StateJump) );
				return;
			}
		}
		return;
	}

	void WalkToDash_Trans ()
	{
		if ( _playerController.StateDash.ToDash_Trans () )
		{
			GetSM().ChangeState ( typeof ( StateDash ) );
			return;
		}
	}

	void WalkToSwim_Trans()
	{
		if(_avatarController.IsUnderwater())
		{
			GetSM().ChangeState ( typeof ( StateSwim ) );	
			return;
		}
	}

	void WalkToHurt_Trans()
	{		
		if(GameFlow.PlayerController.StateHurt)
		{
			if( GameFlow.PlayerController.StateHurt.ToHurt_Trans() )
			{
				GetSM ().ChangeState ( typeof ( StateHurt ) );
				return;
			}
		}
	}
	void WalkToKnockBack_Trans()
	{		
		if(GameFlow.PlayerController.StateKnockBack)
		{
			if( GameFlow.PlayerController.StateKnockBack.ToKnockBack_Trans() )
			{
				GetSM ().ChangeState ( typeof ( StateKnockBack ) );
				return;
			}
		}
	}
	void WalkToZipDown_Trans()
	{
		if(GameFlow.PlayerController.StateZipDown)
		{
			if( GameFlow.PlayerController.StateZipDown.ToZipDown_Trans() )
			{
				GetSM ().ChangeState ( typeof ( StateZipDown ) );
				return;
			}
		}
	}
	void WalkToBridge_Trans()
	{
		//don't proceed unless we have good pointers, and of course there has to actually
		//be a slope surface intersecting the center of the player
		if((_stateCrossBridge!=null) && _stateCrossBridge.ToBridge_Trans() )
		{
			//only proceed if we're capable of actually going to walk to bridge
			//check to see if we did a charge attack or not, if so check the time to see
			//if we can proceed (some delay after charge attack)
			if(Time.time >= GameFlow.PlayerController.StateChargeAttackOutTime + GameFlow.PlayerController.CHARGE_ATTACK_TO_BRIDGE_DELAY)
			{
				GetSM().ChangeState ( typeof(StateCrossBridge) );
				return;
			}
		}
	}
	void WalkToBounce_Trans()
	{		
		if(GameFlow.PlayerController.StateBounce)
		{
			if( GameFlow.PlayerController.StateBounce.ToBounce_Trans() )
			{
				GetSM ().ChangeState ( typeof ( StateBounce ) );
				return;
			}
		}
	}

	
	bool IsAligned ()
	{
		// Mathf.Sign returns 1 for zero, so a facing of exactly zero counts as aligned with
		// positive input.
		if(Mathf.Sign(transform.forward.x) == Mathf.Sign((float)_avatarController.ForceDirectionX))
		{
			return true;
		}
		return false;
	}
	
	void AddAnims ()
	{

		_animationController.AddAnim ( AnimationWalk, "walk", WrapMode.Loop );
		_animationController.AddAnim ( AnimationRun, "run", WrapMode.Loop );
		_animationController.AddAnim ( AnimationRunSlide, "runslide", WrapMode.Loop );
		_animationController.AddAnim ( AnimationWindWalk, "windwalk", WrapMode.Loop );
	}
}
