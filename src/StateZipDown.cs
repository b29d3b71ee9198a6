/*
 * Lets the avatar ride zip lines as one state of the state machine. Trigger callbacks store a
 * touched ZipLineController in _currentZipLine, which ToZipDown_Trans reports to other states. In
 * switches off gravity, friction and airflow, picks a starting speed and begins blending the
 * height onto the line. Execute rebuilds the velocity along the line every frame, swaps the
 * hanging animations and collider offsets, and looks for a neighbouring line once out of bounds; a
 * neighbour is put in _nextZipLine and re-enters this same state, where In adopts it. Out restores
 * physics only when the next state is a different one.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(StateMachine))]
[AddComponentMenu("Characters/States/Core/ZipLine")]
//this is the character state for the player / avatar which lets the avatar ride zip lines
//it is intended to be attached to a player (character controller)
//and is controlled (mostly via trigger events) by the state machine
//(StateMachine) component

public class StateZipDown : State {
	public string AnimationZiplineDownLoop;
	public string AnimationZiplineUpLoop;
	public string AnimationZiplineUpToDown;
	public string AnimationZiplineDownToUp;
	public string AnimationZiplineIn;
	public string AnimationZiplineClimb;

	AvatarController _avatarController;
	CharacterController _characterController;
	InputController _inputController;
	AnimationController _animationController;
	ZipLineController _nextZipLine;
	ZipLineController _currentZipLine;
	BoxCollider _boxCollider;

	float _maxZipDownVelocity = 10.0f;
	float _maxZipDownVelocityIce = 12.0f;
	float _maxZipClimbVelocity = 5.0f;
	float _zipDownAcceleration = 11.0f;
	float _currentZipDownVelocity = 0;
	float _cooldownTime = 0;
	/// <summary>
	/// Line direction kept in the x/y plane and flipped in In so its y is never positive; a
	/// positive _currentZipDownVelocity therefore moves down the line and a negative one climbs.
	/// </summary>
	Vector3 _zipeLineDir;
	/// <summary>
	/// Blend factor from _fromPos.y to _targetPos.y; it rises by 10 per second, so the snap onto
	/// the line takes about 0.1 s.
	/// </summary>
	float _interp = 0;
	Vector3 _fromPos;
	Vector3 _targetPos;
	/// <summary>
	/// Scales climbing speed on ice lines, e.g. 5 * 0.3 gives a climb of 1.5 units per second.
	/// </summary>
	float ICE_CLIMBING_SPEED_MODIFIER = 0.3f;

	/// <summary>
	/// Captured once in Start so MoveColliders can always restore them after mirroring.
	/// </summary>
	Vector3 _originalBCCenter;
	Vector3 _originalCCCenter;
	bool _isDown = false;
	bool _isOutOfBound = false;
	bool _isIce = false;

	public float ZipVelocity
	{
		get{ return _currentZipDownVelocity;}
	}

	public void Start () {
		_avatarController = GetComponent<AvatarController> ();
		_characterController = GetComponent<CharacterController>();
		_inputController = GetComponent<InputController>();
		_animationController = GetComponent<AnimationController>();
		_boxCollider = GetComponent<BoxCollider>();
		_nextZipLine = null;
		_currentZipLine = null;
		_cooldownTime = 0;
		_currentZipDownVelocity = 0;
		_originalCCCenter = _characterController.center;
		_originalBCCenter = _boxCollider.center;
		AddAnims ();
	}
	
	public override void In ()
	{
		_avatarController.AvatarPhys.IsGravityEnabled = false;
		_avatarController.AvatarPhys.ApplyAirFriction = false;
		_avatarController.AvatarPhys.ApplyGroundFriction = false;
		_avatarController.AvatarPhys.IsAirFlowEnabled = false;
		_avatarController.ForceRotationSpeed = 4.0f;
	
		if(_nextZipLine)
		{
			_currentZipLine = _nextZipLine;
			_nextZipLine = null;
		}
		
		// keep the zip line direction in the x/y plane
		_zipeLineDir = _currentZipLine.transform.right;
		_zipeLineDir.z = 0;
		_isIce = _currentZipLine.IsIce;
		_interp = 0;
		_fromPos = transform.position;
		_isOutOfBound = false;
		
		// Example: a right vector of (-0.8, 0.6, 0) becomes (0.8, -0.6, 0), so the direction
		// always points downhill.
		if(_zipeLineDir.y > 0)
		{
			_zipeLineDir.y = -_zipeLineDir.y;
			_zipeLineDir.x = -_zipeLineDir.x;
		}
		
		// Only the y of this point is used, as the height the blend in Execute moves toward.
		_targetPos = _currentZipLine.GetClosetPointOnZipLine(transform.position, true);

		// Running speed carries over when the avatar moves the same way in x as downhill;
		// otherwise the ride starts at 4. Unity's Mathf.Sign returns 1 for zero, so standing still
		// with a line whose downhill x is positive starts at speed 0.
		if((int)Mathf.Sign(_zipeLineDir.x) == Mathf.Sign(_avatarController.AvatarPhys.VelocityX))
		{
			_currentZipDownVelocity = Mathf.Abs(_avatarController.AvatarPhys.VelocityX);
		}
		else
		{
			_currentZipDownVelocity = 4.0f;
		}

		_avatarController.AvatarPhys.StopVelocity();
		_avatarController.ForceDirectionX = (int)Mathf.Sign(_zipeLineDir.x);
		GameFlow.CameraManager.GetFollowCam().SetCamSetting(FollowCamDefines.FollowCamModes.ZipDown, 
		                                                    FollowCamDefines.FollowCamPriority.Lowest, 
		                                                    transform, 
		                                                    1.0f,
		                                                    this);

		// Coming from this same state means a hand-over between neighbouring lines, so the current
		// posture and animation are kept.
		if(GetSM().GetLastState() != this)
		{
			if(_currentZipLine.DownOnly)
			{
				_isDown = true;	
				_animationController.CrossFade ( "ZiplineIn", 0.2f);
				MoveColliders(true);
			}
			else
			{
				_animationController.CrossFade ( "ZiplineUp", 0.2f);
				_isDown = false;	
			}
		}
	}
	
	public override void Execute()
	{
		// Velocity is cleared and then fully rebuilt below from _currentZipDownVelocity.
		_avatarController.AvatarPhys.StopVelocity();

		//this check makes sure that the character will not be shifted up when standing on the ground below a line you force climb/descend
		if(_avatarController.AvatarPhys.IsOnGround)
		{
			if(_targetPos.y < transform.position.y)
			{
				_targetPos = new Vector3(_targetPos.x, transform.position.y,_targetPos.z);
			}
		}

		//adjust vertical until we reach the zip line
		//has to be done manually because this character is kinematic
		if(_interp < 1.0f)
		{
			// At 60 frames per second this reaches 1 after about six frames.
			_interp += 10.0f * Time.deltaTime;
			if(_interp > 1.0f)
			{
				_interp = 1.0f;
			}
			transform.position = new Vector3(transform.position.x,
			                                 _interp*_targetPos.y + (1.0f - _interp)*_fromPos.y,
			                                 transform.position.z);
		}

		float acceleration;
		//set the acceleration
		bool climbing = false;
		float axis = _inputController != null ? _inputController.GetDPad().x : 0.0f;
		// No input, or input pointing downhill, accelerates downhill; input the other way sets a
		// fixed negative climbing speed with no acceleration.
		if(axis == 0 || Mathf.Sign(axis) == Mathf.Sign(_zipeLineDir.x))
		{
			acceleration = _zipDownAcceleration;
		}
		else
		{
			climbing = true;
			_isDown = false;
			float speedModifier = _isIce ? ICE_CLIMBING_SPEED_MODIFIER : 1;
			_currentZipDownVelocity = _maxZipClimbVelocity * -speedModifier;
			acceleration = 0;
		}

		// Leaving a climb resets speed to 4 instead of accelerating up from the negative value,
		// e.g. -5 becomes 4 and then gains 11 * deltaTime.
		if(_currentZipDownVelocity != 0 && acceleration != 0 && Mathf.Sign(_currentZipDownVelocity) != Mathf.Sign(acceleration))
		{
			_currentZipDownVelocity = 4.0f;
		}
		// Speed limit is 10, or 12 on ice, in both directions.
		float _maxSpeed = _isIce ? _maxZipDownVelocityIce : _maxZipDownVelocity;
		_currentZipDownVelocity += acceleration * Time.deltaTime;
		_currentZipDownVelocity = Mathf.Clamp(_currentZipDownVelocity, -_maxSpeed, _maxSpeed);
		Vector3 velocity = _currentZipDownVelocity * _zipeLineDir;
		_avatarController.AvatarPhys.VelocityX = velocity.x;
		_avatarController.AvatarPhys.VelocityY = velocity.y;

		if(velocity.x != 0)
		{
			_avatarController.ForceDirectionX = (int) Mathf.Sign (velocity.x);
		}
		else
		{
			// With no x movement the facing follows the input; System.Math.Sign yields 0 when
			// nothing is pressed.
			_avatarController.ForceDirectionX = System.Math.Sign(axis);
		}
		
		//adjust animations
		_fromPos += velocity * Time.deltaTime;
		_targetPos += velocity * Time.deltaTime;

		if(climbing)
		{
			if(!_animationController.IsPlaying("ZiplineClimb"))
			{
				if(AnimationZiplineClimb != null)
				{
					_animationController.CrossFade("ZiplineClimb", 0.25f);
				}
			}
		}
		else
		{
			// While hanging low, pressing up (or an up-only line) switches posture, but only once
			// the looping ZiplineDown animation plays, so the transition animation is not cut
			// short.
			if(_isDown)
			{
				//recheck this incase we went past the lowest point on the line
				if(((_inputController.GetDPad().y > 0 && !_currentZipLine.DownOnly) || _currentZipLine.UpOnly) && _animationController.IsPlaying("ZiplineDown"))
				{
					_isDown = false;	
					MoveColliders(false);
					_animationController.CrossFade ( "ZiplineDownToUp", 0.15f);
				}
				else if(!_animationController.IsPlaying("ZiplineUpToDown") && !_animationController.IsPlaying("ZiplineDown"))
				{
					_animationController.CrossFade ( "ZiplineDown", 0.1f );
				}
			}
			else
			{
				// Mirror of the branch above: down input or a down-only line lowers the avatar and
				// moves the colliders.
				if(((_inputController.GetDPad().y < 0 && !_currentZipLine.UpOnly) || _currentZipLine.DownOnly) && _animationController.IsPlaying("ZiplineUp"))
				{
					_isDown = true;
					MoveColliders(true);
					_animationController.CrossFade ( "ZiplineUpToDown", 0.15f);
				}
				else if(!_animationController.IsPlaying("ZiplineDownToUp") && !_animationController.IsPlaying("ZiplineUp"))
				{
					_animationController.CrossFade ( "ZiplineUp", 0.1f );
				}
			}
		}

		//check if we are out of the zipline bounds
		if(_interp >= 1.0f && IsOutOfCurrentZipLineBounds())
		{
			_isOutOfBound = true;
			ZipLineController[] neighbors = _currentZipLine.GetNeighbors().ToArray();
			foreach(ZipLineController zipLine in neighbors)
			{
				if(zipLine.IsNearLineBounds(transform.position))
				{
					// While climbing, a neighbour is taken only if the input points against its
					// downhill x, i.e. the player is climbing onto it.
					if(climbing)
					{
						Vector3 velocityNeighbor = zipLine.transform.right;
						if(velocityNeighbor.y > 0)
						{
							velocityNeighbor *= -1;
						}
						if(_inputController)
						{
							if(_inputController.GetDPad().x == 0 || Mathf.Sign(_inputController.GetDPad().x) == Mathf.Sign(velocityNeighbor.x))
							{
								continue;
							}
						}
					}
					else
					{
						// While descending, a neighbour whose lower bound is higher than the
						// current line's is skipped.
						float neighborLowerBound = zipLine.GetLowerBound();
						float currentLowerBound = _currentZipLine.GetLowerBound();
						if(neighborLowerBound > currentLowerBound)
						{
							continue;
						}
					}

					// Clearing _isOutOfBound keeps ZipDownToFall_Trans from firing while the
					// hand-over happens.
					_nextZipLine = zipLine;
					_isOutOfBound = false;
					break;
				}
			}
		}

		ZipDownToJump_Trans();
		ZipDownToZipDown_Trans();
		ZipDownToFall_Trans();
	}

	public override void Out ()
	{
		_currentZipLine = null;
		_avatarController.ForceRotationSpeed = 0;
		// Physics, colliders and camera are restored only when leaving zip lines altogether, not
		// on a line-to-line hand-over.
		if(GetSM().GetNextState() != this)
		{
			_avatarController.AvatarPhys.IsGravityEnabled = true;
			_avatarController.AvatarPhys.ApplyAirFriction = true;
			_avatarController.AvatarPhys.ApplyGroundFriction = true;
			_avatarController.AvatarPhys.IsAirFlowEnabled = true;
			_nextZipLine = null;
			MoveColliders(false);
			GameFlow.CameraManager.RemoveFollowCamInfo(this);
		}

		// Any exit other than a jump starts a 0.25 s window in which OnTriggerEnter will not grab
		// a line.
		if(GetSM().GetNextState().GetType() != typeof(StateJump))
		{
			_cooldownTime = Time.time;
		}
	}

	/// <summary>
	/// Mirrors the collider centres in y, e.g. a centre y of 1 becomes -1; false puts back the
	/// values stored in Start.
	/// </summary>
	void MoveColliders(bool down)
	{
		if(down)
		{
			Vector3 center;

			//move character controller center to match feet
			center = _originalCCCenter;
			center.y = -_originalCCCenter.y;
			_characterController.center = center;

			//move box collider to match feet
			center = _originalBCCenter;
			center.y = -_originalBCCenter.y;
			_boxCollider.center = center;
		}
		else
		{
			_characterController.center = _originalCCCenter;
			_boxCollider.center = _originalBCCenter;
		}
	}

	void OnTriggerEnter(Collider hit)
	{		
		var zipLine = hit.GetComponent<ZipLineController>();
		// A new line is only grabbed when none is held and the cooldown from Out has passed.
		if(zipLine != null && _currentZipLine == null && Time.time - _cooldownTime > 0.25f)
		{
			_currentZipLine = zipLine;
		}
		return;
	}
	
	void OnTriggerStay(Collider hit)
	{
		// if we failed the other trigger on entering and we walked in, we should see if we
		// can activate the trigger now that we're standing in it.
		if(_currentZipLine == null) { OnTriggerEnter(hit); }
		return;
	}

	void OnTriggerExit(Collider hit)
	{
		var zipLine = hit.GetComponent<ZipLineController>();
		// While riding, leaving the trigger does not drop the line; bounds are handled in Execute
		// instead.
		if(zipLine != null && GetSM().GetCurrentState()!=this && zipLine == _currentZipLine)
		{
			_currentZipLine = null;
		}
		return;
	}
	
	public bool ToZipDown_Trans ()
	{
		return _currentZipLine != null;
	}

	public bool ToZipDownUpOnly_Trans ()
	{
		return _currentZipLine != null && _currentZipLine.UpOnly;
	}

	void ZipDownToJump_Trans ()
	{
		if ( _inputController.HasBeenPressed ( "Jump" ) )
		{
			GetSM().ChangeState ( typeof(StateJump) );
			return;
		}
	}

	bool IsOutOfCurrentZipLineBounds()
	{
		return _currentZipLine.IsOutOfCurrentZipLineBounds(transform.position);
	}

	void ZipDownToFall_Trans ()
	{
		// Falls when no line is held, when down is pressed while hanging in ZiplineDown, or when
		// out of bounds with no neighbour found.
		if(_currentZipLine == null || ( (_inputController.GetDPad().y < 0 && _animationController.IsPlaying("ZiplineDown")) || (_isOutOfBound)))
		{
			GetSM().ChangeState ( typeof(StateFall) );
			return;
		}
	}

	void ZipDownToZipDown_Trans()
	{
		if(_nextZipLine != null)
		{
			GetSM().ChangeState ( typeof(StateZipDown) );
		}
	}
	
	void AddAnims ()
	{
		_animationController.AddAnim( AnimationZiplineClimb, "ZiplineClimb", WrapMode.Loop );
		// The one-shot clips use ClampForever so they hold their last frame until Execute
		// cross-fades to a loop.
		_animationController.AddAnim( AnimationZiplineIn, "ZiplineIn", WrapMode.ClampForever );
		_animationController.AddAnim( AnimationZiplineDownLoop, "ZiplineDown", WrapMode.Loop );
		_animationController.AddAnim( AnimationZiplineUpLoop, "ZiplineUp", WrapMode.Loop );
		_animationController.AddAnim( AnimationZiplineDownToUp, "ZiplineDownToUp", WrapMode.ClampForever );
		_animationController.AddAnim( AnimationZiplineUpToDown, "ZiplineUpToDown", WrapMode.ClampForever );
	}
}
