/*
 * Simulates a 2D grappling hook in the XY plane as a per-frame state machine: Update(x, y) runs
 * the deploy, retract, pending-deploy or swing step for CurrentStatus, then places the end
 * transform at the computed rope end. Deploy or ForceDeploy must be called first; they store the
 * swinger, gun and start and end transforms, fix the anchor and set the status to deploy. The
 * deploy step flies the rope end toward the anchor and then hands over either to InitSwing on a
 * valid hit or to retract. While swinging, the rope angle, angular velocity and acceleration, rope
 * length and a simulated start position are shared state that analog input advances each frame.
 * Raycasts can shorten the rope or force a retract. ForceDeploy switches to synchronized use,
 * where InterpolateToSwingValues feeds target values that a slave copies and the other side steps
 * toward.
 */
using UnityEngine;
using System;

public class GrapplingHookUtility {

	/// <summary>
	/// Angular values are used as radians per second for velocity and friction and radians per
	/// second squared for acceleration; at swing start the initial angular velocity is a scaled
	/// fraction of this momentum value.
	/// </summary>
	private static float GRAPPLINGHOOK_ANGULAR_MOMEMTUMVEL			= 5.0f;

	private static float GRAPPLINGHOOK_ANGULAR_MAXVEL				= 5.0f;
	private static float GRAPPLINGHOOK_ANGULAR_FRICTION				= 3.0f;
	private static float GRAPPLINGHOOK_ANGULAR_MAXACCEL				= 10.0f;
	/// <summary>
	/// Rope lengths are world units measured in the XY plane; swing length is clamped between MIN
	/// and MAX, and a fresh swing eases toward INIT.
	/// </summary>
	private static float GRAPPLINGHOOK_MAX_ROPE_LENGTH				= 8.0f;
	private static float GRAPPLINGHOOK_MIN_ROPE_LENGTH				= 0.5f;
	private static float GRAPPLINGHOOK_INIT_ROPE_LENGTH				= 3.25f;
	/// <summary>
	/// Deploy and retract move the rope end at these speeds per second, e.g. 30 * 0.02 s = 0.6
	/// units in one 50 fps frame.
	/// </summary>
	private static float GRAPPLINGHOOK_DEPLOY_SPEED					= 30.0f;
	private static float GRAPPLINGHOOK_RETRACT_SPEED				= 30.0f;
	/// <summary>
	/// A 75 degree swing limit stored in radians (about 1.309) so it compares directly with
	/// _ropeAngle.
	/// </summary>
	private static float GRAPPLINGHOOK_ANGULAR_MAXANGLE				= 75.0f * Mathf.Deg2Rad;

	/// <summary>
	/// SPEEDUP scales input that pushes along the current swing, SPEEDDOWN scales input that brakes
	/// it, and SWINGINPUT_MAXVEL caps how much angular velocity input may add per swing.
	/// </summary>
	private static float GRAPPLINGHOOK_ANGULAR_SPEEDUP_ANALOGX		= 8.0f;
	private static float GRAPPLINGHOOK_ANGULAR_SPEEDDOWN_ANALOGX	= 2.0f;
	private static float GRAPPLINGHOOK_SWINGINPUT_MAXVEL			= 1.5f;
	/// <summary>
	/// Units per second for climbing with y input and for stepping toward a synchronized target
	/// length.
	/// </summary>
	private static float GRAPPLINGHOOK_MOVE_UPDOWN_SPEED			= 4f;

	public GrapplingHook.GrapplingHookStatus CurrentStatus 			= GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_INACTIVE;
	public GrapplingHook.GrapplingHookStatus LastStatus 			= GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_INACTIVE;
	public float ColliderSizeY										= 0f;
	public Collider AnchorCollider									= null;
	public GrapplingHook.HookHitStatus HookHitStatus;
	/// <summary>
	/// Set during a synchronized swing while the rope length is changing toward its target; cleared
	/// at the start of each swing step.
	/// </summary>
	public bool MovingUpDown										= false;

	private float _angularVelocity									= 0f;
	private float _angularAccel										= 0f;
	/// <summary>
	/// Unsigned angle between the rope and straight down, in radians; GetRopeAngle adds the sign.
	/// </summary>
	private float _ropeAngle										= 0f;
	private float _prevAngularVelocity								= 0f;
	/// <summary>
	/// How much angular speed input has added since the last InvertSwing, capped at
	/// SWINGINPUT_MAXVEL.
	/// </summary>
	private float _swingInputVelocity								= 0f;
	private float _lastCollisionTime								= 0f;
	private float _swingMaxRopeLength;
	/// <summary>
	/// _currentRopeLength is the live length; _toRopeLength is a target that synchronized swinging
	/// follows, and _fromRopeLength is the swing-start length the initial ease blends from.
	/// </summary>
	private float _currentRopeLength								= 0f;
	private float _toRopeLength										= 0f;
	private float _toRopeAngle										= 0f;
	private float _prevAnalogX										= 0f;
	private float _fromRopeLength									= 0f;
	/// <summary>
	/// Runs from 0 to 1 over the initial length ease; a floor hit in DetectRopeCollision sets it to
	/// 1, which ends the ease.
	/// </summary>
	private float _interpRatio;
	/// <summary>
	/// Swing phase from 0 to 1, exposed through GetMoveRatio.
	/// </summary>
	private float _moveRatio										= 0.0f;

	/// <summary>
	/// A +1 or -1 multiplier on _angularAccel, flipped when the swinger changes side and reset by
	/// InvertSwing.
	/// </summary>
	private int _angularAccelDir;
	private bool _swingForwardSide;
	/// <summary>
	/// Allows input to feed angular velocity; set at swing start and on an input sign change, and
	/// cleared once the input cap is reached.
	/// </summary>
	private bool _newSwing											= false;
	private bool _swingFirstUpdate									= false;
	private bool _prevSwingForwardSide;
	private bool _deployOnFloor										= false;
	/// <summary>
	/// Values -1 and 1 take special paths at swing start; -1 also eases the rope to the minimum
	/// length.
	/// </summary>
	private int _deployMode											= 0;
	/// <summary>
	/// Set only by ForceDeploy; it turns off the hazard and short-rope retracts and swinger
	/// movement, and makes length and angle follow targets.
	/// </summary>
	private bool _synchronizedUse									= false;

	/// <summary>
	/// Hook point the rope hangs from; its z is pinned to _fixedPosZ in Deploy and
	/// UpdateMovingAnchor.
	/// </summary>
	private Vector3 _anchorPosition									= Vector3.zero;
	private Vector3 _deployDir										= Vector3.zero;
	private Vector3 _endRopePosition								= Vector3.zero;
	private Transform _startTransform								= null;
	private Transform _endTransform									= null;
	private GameObject _swingerObj									= null;
	private GameObject _gunObj										= null;
	/// <summary>
	/// Offset from the anchor collider's transform to the anchor, so the anchor can follow a moving
	/// collider.
	/// </summary>
	private Vector3 _anchorColliderOffset							= Vector3.zero;
	private CharacterController _characterController				= null;
	private Vector3 _ropeDir										= Vector3.zero;
	/// <summary>
	/// Simulated rope start during a swing: it is read from the start transform only in InitSwing,
	/// and afterwards the swing step and anchor motion advance it.
	/// </summary>
	private Vector3 _startPosition									= Vector3.zero;
	/// <summary>
	/// The anchor's displacement in the last UpdateMovingAnchor call, applied to the gun when not
	/// synchronized.
	/// </summary>
	private Vector3 _anchorMove										= Vector3.zero;
	/// <summary>
	/// Cycles -1, 0, 1 across swing frames to offset the floor probe by -0.6, 0 or +0.6 units in x.
	/// </summary>
	private int _detectFloorRayIndex;
	private float _fixedPosZ;
	private bool _isPlayerSlave										= false;
	private Vector3 _hookPosition									= Vector3.zero;


	/// <summary>
	/// True when angular velocity and the signed acceleration _angularAccelDir * _angularAccel
	/// share a sign; zero velocity gives false.
	/// </summary>
	private bool IsSwingAccelerating()
	{
		// we're pulling the swinger up or to the side (left or right)
		if ( ( _angularVelocity > 0f && _angularAccelDir * _angularAccel > 0f )
			|| ( _angularVelocity < 0f && _angularAccelDir * _angularAccel < 0f ) )
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Measures the angle between straight down and the anchor-to-start vector flattened to XY,
	/// with y forced negative so a start above the anchor is mirrored below; e.g. a start 3 right
	/// and 3 below the anchor gives 45 degrees, stored as about 0.785 rad.
	/// </summary>
	private void CalculateRopeAngle()
	{
		// get rope angle vector
		Vector3 ropeVectorDown = new Vector3( 0f, -1f, 0f );
		Vector3 ropeVector = _startPosition - _anchorPosition;
		
		
		ropeVector.y = -1f * Mathf.Abs( ropeVector.y );
		ropeVector.z = 0;
		ropeVector.Normalize();
		
		// get angle between rope and downwards vector
		_ropeAngle = Vector3.Angle( ropeVector, ropeVectorDown ) * Mathf.Deg2Rad;
	}
	
	/// <summary>
	/// Acceleration is MAXACCEL * sin(angle); when that drops under 0.25 (angle below roughly 1.4
	/// degrees) the swing is zeroed and the rope hangs straight down, so tiny oscillations die out.
	/// </summary>
	private void SetSwingAcceleration()
	{
		// set swinger angular acceleration based on angle s->d to avoid weird angle values
		_angularAccel = GRAPPLINGHOOK_ANGULAR_MAXACCEL * Mathf.Sin( _ropeAngle );
		
		// if we're close to the bottom, just clear values
		if ( Mathf.Abs( _angularAccel ) < 0.25f )
		{
			_angularAccel = 0f;
			_angularVelocity = 0f;
			_prevAngularVelocity = 0f;
			_ropeAngle = 0f;
			_swingInputVelocity = 0f;
			_ropeDir = new Vector3( 0f, -1f, 0f );
			_angularAccelDir = 1;
		}
	}
	
	/// <summary>
	/// Sets _swingForwardSide from the dot of the anchor-to-start vector with the swinger's
	/// forward. A zero vector leaves the previous value, and a dot of exactly 0 counts as forward.
	/// </summary>
	private void DetectSwingSide()
	{
		Vector3 normRopeDir = ( _startPosition - _anchorPosition );
		
		if ( normRopeDir.sqrMagnitude > 0f )
		{
			Vector3 dirForward = _swingerObj.transform.forward;
			
			float dot = 0f;
			
			dirForward.Normalize();
			
			dot = Vector3.Dot( normRopeDir, dirForward );
			
			if ( dot >= 0f )
			{
				_swingForwardSide = true;
			}
			else
			{
				_swingForwardSide = false;
			}
		}		
	}
	
	/// <summary>
	/// Starts a swing from the start transform's current position: it resets motion, primes full
	/// acceleration in direction +1, and syncs _prevSwingForwardSide so the first UpdateSwing sees
	/// no side change.
	/// </summary>
	private void InitSwing()
	{
		_lastCollisionTime = 0f;
		_newSwing = true;
		
		_angularAccelDir = 1;
		_angularAccel = GRAPPLINGHOOK_ANGULAR_MAXACCEL;
		_swingFirstUpdate = true;
		_angularVelocity = 0f;
		_ropeAngle = 0f;
		_swingInputVelocity = 0f;
		
		_swingMaxRopeLength = GRAPPLINGHOOK_MAX_ROPE_LENGTH;
		
		_moveRatio = 0f;
		
		_startPosition = _startTransform.position;
		
		_detectFloorRayIndex = -1;
		CalculateRopeAngle(); 
		DetectSwingSide();
		_prevSwingForwardSide = _swingForwardSide;
	}
	
	/// <summary>
	/// Facing depends only on the sign of forward.x; 0 counts as backward.
	/// </summary>
	private bool IsDeployingForward()
	{
		if ( _swingerObj.transform.forward.x > 0 )
		{
			return true;
		}
		return false;
	}
	
	private void UpdateDeploy()
	{
		Vector3 ropeVec;
		Vector3 thruDir;
		
		// Advances the rope end along the XY deploy direction by DEPLOY_SPEED * deltaTime.
		Vector3 thrustVec = _deployDir * GRAPPLINGHOOK_DEPLOY_SPEED * Time.deltaTime;
		
		ropeVec = _anchorPosition - _endRopePosition;
		ropeVec.z = 0f;
		
		_endRopePosition += thrustVec;
		
		thruDir = _anchorPosition - _endRopePosition;
		thruDir.z = 0f;
		thruDir.Normalize();
		
		// A negative dot means this step carried the end past the anchor, so the end snaps onto
		// the anchor and the hit status picks swing or retract.
		if( ( Vector3.Dot( _deployDir, thruDir ) < 0f) )
		{		
			_endRopePosition = _anchorPosition;
			
			if( HookHitStatus == GrapplingHook.HookHitStatus.HOOK_HIT_VALID )
			{	
				CurrentStatus = GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_SWING;
				InitSwing(); 
			} 
			else if( HookHitStatus == GrapplingHook.HookHitStatus.HOOK_HIT_INVALID ) 
			{
				CurrentStatus = GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_RETRACT; 
			}
			else 
			{
				CurrentStatus = GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_RETRACT;
			}
		}
		
		ropeVec = _endRopePosition - _startTransform.position;
		ropeVec.z = 0f;
		
		_currentRopeLength = ropeVec.magnitude;

		//detach if too long and hit not valid
		if ( _currentRopeLength > GRAPPLINGHOOK_MAX_ROPE_LENGTH && 					//too long
		     CurrentStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_DEPLOY  //deploy mode	
		)	
		{	
			if(!_synchronizedUse || HookHitStatus != GrapplingHook.HookHitStatus.HOOK_HIT_VALID)
			{
				_currentRopeLength = GRAPPLINGHOOK_MAX_ROPE_LENGTH; 
				CurrentStatus = GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_RETRACT;
			}
		}
		
		// The target tracks the live length, so a synchronized swing with no new target keeps its
		// current length.
		_toRopeLength = _currentRopeLength;
	}
	
	private void UpdateRetract()
	{
		// Shrinks the rope at RETRACT_SPEED; e.g. 3 units at 30 per second and 0.05 s per frame
		// becomes 1.5. Reaching 0 sets the status to inactive.
		_currentRopeLength -= GRAPPLINGHOOK_RETRACT_SPEED * Time.deltaTime;
		
		if ( _currentRopeLength <= 0f )
		{
			_currentRopeLength = 0f;
			_endRopePosition = _startTransform.position;			
			CurrentStatus = GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_INACTIVE;
		}
		else
		{
			// While shrinking, the end lies on the XY line from the start transform toward the
			// anchor at the current length, so it follows the start as it moves.
			Vector3 ropeVec = _anchorPosition - _startTransform.position;
		
			ropeVec.z = 0f;
			ropeVec.Normalize();
			ropeVec *= _currentRopeLength;
			
			_endRopePosition = _startTransform.position + ropeVec;	
		}		

		_toRopeLength = _currentRopeLength;
	}
	
	/// <summary>
	/// Intersects the rope segment from _startPosition to _anchorPosition with a 20-unit horizontal
	/// segment centred on p, returning the rope point at p's height. On a miss, or for a horizontal
	/// rope (fTop is then zero), it falls back to _startPosition. E.g. start (0,0), anchor (0,4), p
	/// (1,1) gives fTop -80, sVal 0.25 and rVal 0.45, so (0,1). The Vector2 result becomes a
	/// Vector3 with z 0.
	/// </summary>
	private Vector3 GetClosetPointOnLine( Vector3 p )
	{
		Vector2 A;
		Vector2 B;
		Vector2 Ax;
		Vector2 Bx;
		Vector2 ClosetPoint;
		
		ClosetPoint.x = _startPosition.x;
		ClosetPoint.y = _startPosition.y;
		
		Ax.x = p.x - 10.0f;
		Ax.y = p.y;
		
		Bx.x = p.x + 10.0f;
		Bx.y = p.y;
		
		A.x = _startPosition.x;
		A.y = _startPosition.y;
		
		B.x = _anchorPosition.x;
		B.y = _anchorPosition.y;
		
		
		float fTop = ((Bx.y - Ax.y) * (B.x - A.x)) - ((Bx.x - Ax.x) * (B.y - A.y));
		float sTop = ((Bx.x - Ax.x) * (A.y - Ax.y)) - ((Bx.y - Ax.y) * (A.x - Ax.x));
		float rBot = ((B.x - A.x) * (A.y - Ax.y)) - ((B.y - A.y) * (A.x - Ax.x));
		
		if( fTop != 0.0f )
		{
			float sVal = sTop/fTop;
			float rVal = rBot/fTop;
			
			// sVal is the fraction along start-to-anchor and rVal the fraction along the
			// horizontal segment; both must lie in 0..1 for a real crossing.
			if( sVal >= 0.0f && sVal <= 1.0f && rVal >= 0.0f && rVal <= 1.0f )
			{
				ClosetPoint.x = A.x + (sVal) * (B.x - A.x);
				ClosetPoint.y = A.y + (sVal) * (B.y - A.y);
			}
		}
		
		return ClosetPoint;
	}
	
	/// <summary>
	/// Returns true only when it has switched the hook to retract, which makes UpdateSwing stop for
	/// the frame; a floor hit can shorten the rope without returning true.
	/// </summary>
	private bool DetectRopeCollision()
	{
		RaycastHit h;
		Ray r = new Ray();
		float rLength = 0;
		_swingMaxRopeLength = GRAPPLINGHOOK_MAX_ROPE_LENGTH;
		
		// Both raycasts consider only layers 0 and 18.
		int layerMask = ( 1 << 0 ) |
						( 1 << 18 );
		
		r.direction = _ropeDir;
		r.origin = _anchorPosition;
		
		rLength = _currentRopeLength;
			
		// Hazard check, skipped in synchronized use. A ray from the anchor along the rope that
		// hits an object on layer 10, or a parented object carrying a HazardController, starts a
		// retract.
		if( !_synchronizedUse )
		{
			if( Physics.Raycast( r, out h, rLength, layerMask ) )
			{
				HazardController hazard = null;
				if(h.transform.parent != null)
				{
					hazard = h.transform.gameObject.GetComponent<HazardController>();
				}
				
				if( hazard != null ||
					h.transform.gameObject.layer == 10 )
				{
					CurrentStatus = GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_RETRACT;
					return true;
				}
			}
		}

		//alter raycast-endpoint to be as far from collider (on our right) as our rope is long
		Vector3 testPos = _anchorPosition + _ropeDir * _currentRopeLength;
		
		// The probe keeps the rope end's height but takes its x from the swinger plus a cycling
		// offset, so three columns are tested over three frames.
		testPos.x = _swingerObj.transform.position.x + (float)_detectFloorRayIndex * 0.6f;
		
		//fire ray downwards
		r.direction = new Vector3( 0f, -1f, 0f );
		r.origin = testPos;
		
		// The ray spans from the rope end's height down to the swinger's height, plus 0.1.
		rLength = Mathf.Abs( testPos.y - _swingerObj.transform.position.y ) + 0.1f;
		
		_detectFloorRayIndex++;
		
		if( _detectFloorRayIndex >= 2 )
		{
			_detectFloorRayIndex = -1;
		}
		
		if( Physics.Raycast( r, out h, rLength, layerMask ) )
		{
			//see how far we can go to t down the line
			Vector3 trueHitPoint = h.point;
			trueHitPoint.y += rLength;
			
			// On a floor hit, the rope is cut to where its line crosses rLength above the hit
			// point, and any remaining initial ease stops.
			Vector3 cp = GetClosetPointOnLine(trueHitPoint);
			
			Vector3 cRVec;
			float cR;
			
			cRVec = _anchorPosition - cp;
			cRVec.z = 0f;
			cR = cRVec.magnitude;
			
			_currentRopeLength = cR;
			_toRopeLength = _currentRopeLength;
			
			_interpRatio = 1f;
			
			if(!_synchronizedUse)
			{
				// Outside synchronized use, a rope shortened below MIN_ROPE_LENGTH retracts.
				if( _currentRopeLength < GRAPPLINGHOOK_MIN_ROPE_LENGTH )
				{
					CurrentStatus = GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_RETRACT;
					return true;
				}
			}
		}		
		
		return false;
	}
	
	/// <summary>
	/// Runs when angular velocity changes sign or the angle limit is hit. It clears the per-swing
	/// input budget, points the acceleration opposite to the swinger's side, then recomputes its
	/// size from the current angle.
	/// </summary>
	private void InvertSwing()
	{		
		//reset swinging input velocity limit
		_swingInputVelocity = 0f;

		if( _swingForwardSide )
		{
			_angularAccelDir = -1;
		}
		else
		{
			_angularAccelDir = 1;
		}
		
		SetSwingAcceleration();
	}
	
	public float GetMoveRatio()
	{
		return _moveRatio;
	}
	
	public Vector3 GetAnchorPosition()
	{
		return _anchorPosition;
	}
	
	public Vector3 GetAnchorOffset()
	{
		return _anchorColliderOffset;
	}
	
	public int GetDeployMode()
	{
		return _deployMode;
	}
	
	/// <summary>
	/// Re-issues Deploy with the stored arguments, so the next Update runs a normal deploy step.
	/// </summary>
	private void UpdateDeployPending()
	{
		Deploy( _swingerObj, _gunObj, _startTransform, _endTransform, _deployOnFloor, _deployMode, _fixedPosZ, _hookPosition);
	}
	
	/// <summary>
	/// Accepts swing state from outside for synchronized use. Velocity and acceleration apply at
	/// once, and velocity also goes into _prevAngularVelocity so no sign flip is seen; length and
	/// angle become targets that UpdateSwing uses.
	/// </summary>
	public void InterpolateToSwingValues(float angularVelocity, float angularAccel, float ropeLength, int angularAccelDir, float ropeAngle)
	{
		_angularVelocity = angularVelocity;
		_prevAngularVelocity = angularVelocity;
		_angularAccel = angularAccel;
		_angularAccelDir = angularAccelDir;
		_toRopeLength = ropeLength;
		_toRopeAngle = ropeAngle;
	}
	
	/// <summary>
	/// One swing frame: x steers and y changes rope length. Length is resolved and collision tested
	/// before the angle is recomputed; then velocity is integrated, the rope rotates by velocity *
	/// deltaTime radians, and the swinger moves to anchor + rope direction * length.
	/// </summary>
	private void UpdateSwing( float x, float y )
	{
		Vector3 swingPos;
		Vector3 arcVec;
		float savedRopeAngle		= 0f;
		float swingDir				= 1f;
		float dot					= -1f;
		float tAngVel				= 0f;		//temp angluar velocity
		float maxRopeAngle			= GRAPPLINGHOOK_ANGULAR_MAXANGLE;
		float maxAngVel				= GRAPPLINGHOOK_ANGULAR_MAXVEL;
		float ropeLengthDelta		= 0f;
		
		// fakeMove makes arcVec below equal swingPos minus the start transform position sampled
		// here, so the swinger shifts by the gap between its rope start and the new swing point.
		Vector3 fakeMove = _swingerObj.transform.position - _startTransform.position;
		
		float prevRopeAngle			= _ropeAngle;
		
		_endRopePosition = _anchorPosition;
		
		//get rope pos vec
		_ropeDir = ( _startPosition - _anchorPosition );
		
		// Same flattening as CalculateRopeAngle: the rope direction always points below the anchor
		// in XY.
		_ropeDir.y = -1f * Mathf.Abs(_ropeDir.y);
		_ropeDir.z = 0f;
		
		_ropeDir.Normalize();	
		
		//reset analogX if just got hit, can't swing right away
		if( ( Time.time - _lastCollisionTime ) < .25f )
		{
			x = 0f;
			_prevAnalogX = 0f;
		}		

		//detect change in swing direction (right->left, left->right) for speed adjustment
		if( ( x < 0f && _prevAnalogX >= 0f ) ||
			( x > 0f && _prevAnalogX <= 0f ) )
		{
			_newSwing = true;
		}
			
		if( _swingFirstUpdate )
		{
			_swingFirstUpdate = false;
			
			_fromRopeLength = _currentRopeLength;
			_interpRatio	= 0f;
			
			//started swing while deploying either to hook up, or end point		
			if( ( _deployDir.y > 0.98f && _deployOnFloor ) || _deployMode == -1 )
			{	
				_angularVelocity = 0f;
				_angularAccel = 0f;
				_ropeAngle = 0f;
				
				_ropeDir = new Vector3(0f, -1f, 0f);
			}
			else if( !_deployOnFloor )
			{
				//auto ladder
				if( _deployMode == 1 && x == 0f )
				{
					_angularAccel = 0f;
					_angularVelocity = 0f;
					_ropeAngle = 0f;
					
					_ropeDir = new Vector3(0f, -1f, 0f);
				}
				else
				{
					// Momentum scales with rope length: accelVal = (length + 4) / 8, clamped to 1,
					// so a 2-unit rope gives 0.75, acceleration 7.5 and velocity 3.75.
					float accelVal = ( _currentRopeLength + 0.5f*GRAPPLINGHOOK_MAX_ROPE_LENGTH )/GRAPPLINGHOOK_MAX_ROPE_LENGTH;
					accelVal = Mathf.Clamp( accelVal, 0f, 1f );
					
					// When the anchor lies against the swinger's facing, the scale is capped by 1
					// - angle/max angle; at 45 degrees that is 1 - 45/75 = 0.4.
					if( Mathf.Sign( _anchorPosition.x - _swingerObj.transform.position.x ) != 
						Mathf.Sign( _swingerObj.transform.forward.x ) )
						
					{
						float angleFactor = ( 1f - _ropeAngle/GRAPPLINGHOOK_ANGULAR_MAXANGLE );
						if( angleFactor < accelVal )
						{
							accelVal = angleFactor;
						}					
					}

					
					_angularAccel = accelVal * GRAPPLINGHOOK_ANGULAR_MAXACCEL;
					_angularVelocity = accelVal * GRAPPLINGHOOK_ANGULAR_MOMEMTUMVEL;	
				}
				
			}
			
		}
		
		MovingUpDown = false;
		
		//vertical swing control
		if(_synchronizedUse)
		{
			//slave
			if( _isPlayerSlave )
			{	
				if(_currentRopeLength != _toRopeLength)
				{
					MovingUpDown = true;
				}
				
				_currentRopeLength = _toRopeLength;
			} 
			else //swinging--match to slave
			{
				if(_currentRopeLength != _toRopeLength)
				{
					// The other side steps toward the target at MOVE_UPDOWN_SPEED and snaps on
					// overshoot; from 2 toward 3 with 0.1 s frames it goes 2.4, 2.8, then 3.
					float dir = Mathf.Sign(_toRopeLength - _currentRopeLength);
					_currentRopeLength += dir * GRAPPLINGHOOK_MOVE_UPDOWN_SPEED * Time.deltaTime;
						
					MovingUpDown = true;
					
					if( (_currentRopeLength > _toRopeLength && dir > 0.0f) || 
						(_currentRopeLength < _toRopeLength && dir < 0.0f) )
					{
						_currentRopeLength = _toRopeLength;
						MovingUpDown = false;
					}
				}
			}
		}
		else
		{
			// The first frames ease from the swing-start length to INIT_ROPE_LENGTH (MIN for mode
			// -1) over about 0.25 s; e.g. from 6 at ratio 0.5 the length is 0.5*3.25 + 0.5*6 =
			// 4.625. After that, positive y shortens the rope at 4 units per second.
			if( _interpRatio < 1.0f )
			{
				float destLength = GRAPPLINGHOOK_INIT_ROPE_LENGTH;
				float destSpeed = 4f;
				
				if(_deployMode == -1)
				{
					destLength = GRAPPLINGHOOK_MIN_ROPE_LENGTH;
				}
				
				_interpRatio += destSpeed * Time.deltaTime;
				_interpRatio = Mathf.Clamp( _interpRatio, 0f, 1f );
				
				_currentRopeLength = _interpRatio * destLength + ( 1f - _interpRatio ) * _fromRopeLength;
			}
			else
			{	
				ropeLengthDelta = -y * GRAPPLINGHOOK_MOVE_UPDOWN_SPEED * Time.deltaTime;
			}
		}
		

		
		// Shortening is applied only while the start's vertical distance below the anchor plus the
		// change stays above MIN; lengthening always applies, and the clamp below bounds the
		// result either way.
		if( Mathf.Abs( _anchorPosition.y - _startPosition.y ) + ropeLengthDelta > GRAPPLINGHOOK_MIN_ROPE_LENGTH ||
			ropeLengthDelta > 0.0f )
		{
			_currentRopeLength += ropeLengthDelta;			
		}
		
		//clamp
		if( _currentRopeLength > _swingMaxRopeLength )
		{
			_currentRopeLength = _swingMaxRopeLength;
		}
		else if( _currentRopeLength < GRAPPLINGHOOK_MIN_ROPE_LENGTH )
		{
			_currentRopeLength = GRAPPLINGHOOK_MIN_ROPE_LENGTH;
		}
				
		// True means the hook is now retracting, so the rest of the swing step is skipped.
		if(DetectRopeCollision())
		{
			return;
		}
		
		//save for smoothing out collision response
		savedRopeAngle									= _ropeAngle;
		
		CalculateRopeAngle();
		
		//record and recalculate current rope angle from down vector for angular accel
		prevRopeAngle 									= _ropeAngle;

		DetectSwingSide();
		
		// A side change flips the acceleration sign so it follows the side the start is on.
		if( _swingForwardSide != _prevSwingForwardSide )
		{
			_angularAccelDir = -_angularAccelDir;
		}
		
		//check for swing reversals	
		int deploySwingDirection				= 1;
		
		dot 								= 0f;
		
		//check for reversals--left or right
		if( Mathf.Abs(_angularVelocity) > 0f )
		{
			// dot is the current swing direction as +1 or -1, or 0 when velocity is zero.
			dot = Mathf.Sign( _angularVelocity );
		}
		else if( _newSwing && 
			Mathf.Abs(_angularAccel) < 0f )
		{
			//swinging forward
			if( (x > 0f && IsDeployingForward()) ||
				(x < 0f && !IsDeployingForward()) )
			{
				dot = 1f;
			}
			//swinging backward
			else if( Mathf.Abs(x) > 0f )
			{
				dot = -1f;
			}
		}

		// -1 when facing left, turning x into input relative to facing.
		if( !IsDeployingForward() )
		{
			deploySwingDirection = -1;
		}
		
		//swing back and forth reversals
		if( _newSwing )
		{			
			//direction forward
			//swinging forward
			if( (  x > 0f && IsDeployingForward() && dot >= 0f ) ||
				(  x < 0f && IsDeployingForward() && dot <= 0f ) ||
				(  x < 0f && !IsDeployingForward() && dot >= 0f ) ||
				(  x > 0f && !IsDeployingForward() && dot <= 0f ) )
			{
				float swingInputDelta = (float)deploySwingDirection * GRAPPLINGHOOK_ANGULAR_SPEEDUP_ANALOGX * x * Time.deltaTime;
				if( _swingInputVelocity + Mathf.Abs( swingInputDelta ) > GRAPPLINGHOOK_SWINGINPUT_MAXVEL )
				{
					swingInputDelta = dot * ( GRAPPLINGHOOK_SWINGINPUT_MAXVEL - _swingInputVelocity );
					_newSwing = false;
				}
				_swingInputVelocity += Mathf.Abs(swingInputDelta);
				_angularVelocity += swingInputDelta;
			}		
			//direction backward
			else if( Mathf.Abs(x) > 0f )
			{
				//cos makes the angular velocity acceleration more subtle as we
				//approach max angle, so we can easily come back and forth at max angle
				_angularVelocity += (float)deploySwingDirection * GRAPPLINGHOOK_ANGULAR_SPEEDDOWN_ANALOGX * x * Time.deltaTime * Mathf.Cos(_ropeAngle);
				
				if( _angularVelocity < 0f && dot > 0f ||
					_angularVelocity > 0f && dot < 0f )
				{
					_angularVelocity = 0f;
				}
			}
		}

		
		//from fixed accel -> comng back
		_angularVelocity += _angularAccelDir * _angularAccel * Time.deltaTime;

		if( Mathf.Abs(_angularVelocity) > maxAngVel )
		{
			_angularVelocity = dot * maxAngVel;
		}
								
		//to fixed accel -> going away
		if( !IsSwingAccelerating() )
		{
			if( _angularVelocity > 0f )
			{
				_angularVelocity -= GRAPPLINGHOOK_ANGULAR_FRICTION * Time.deltaTime;
				
				if( _angularVelocity < 0f )
				{
					_angularVelocity = 0f;
				}
			}
			else
			{
				_angularVelocity += GRAPPLINGHOOK_ANGULAR_FRICTION * Time.deltaTime;
				
				if( _angularVelocity > 0f )
				{
					_angularVelocity = 0f;
				}
			}
		}
		
		// Update refreshes _prevAngularVelocity each frame, so a sign change here marks a
		// turnaround and InvertSwing rearms input and flips acceleration.
		if( ( _prevAngularVelocity > 0f && _angularVelocity <= 0f ) ||
			( _prevAngularVelocity < 0f && _angularVelocity >= 0f ) )
		{
			InvertSwing();
		}

		// This frame's rotation in radians.
		tAngVel = ( _angularVelocity ) * Time.deltaTime;
	
		swingDir = Mathf.Sign( tAngVel );
		
		// Reaching the 75 degree limit pins the angle there, stops the swing and inverts it.
		if( ( _ropeAngle + Mathf.Abs( tAngVel ) ) >= maxRopeAngle && savedRopeAngle < maxRopeAngle )
		{
			_ropeAngle = maxRopeAngle;
			tAngVel = 0f;
			_prevAngularVelocity = 0f;
			_angularVelocity = 0f;

			InvertSwing();
		}
		

		// A slave rebuilds its rope direction from the target angle, rotating straight down toward
		// -x for positive angles and toward +x for negative ones, which matches the sign
		// GetRopeAngle applies.
		if( _synchronizedUse && _isPlayerSlave)
		{
			prevRopeAngle *= Mathf.Sign( _anchorPosition.x - _swingerObj.transform.position.x );
			_ropeAngle = _toRopeAngle;
			
			Vector3 ropeRef = new Vector3(0f, -1f, 0f);
			Vector3 ropeTo = new Vector3( 1.0f * Mathf.Sign( -_ropeAngle ), 0f, 0f );
			
			_ropeDir = Vector3.RotateTowards(ropeRef, ropeTo, Mathf.Abs(_ropeAngle), 1f );
			_ropeDir.z = 0f;
		}
		else if( Mathf.Abs( tAngVel ) > 0.0f )
		{
			swingDir = Mathf.Sign( tAngVel );
			
			Vector3 fwdVec = _swingerObj.transform.forward;
			
			// Otherwise the rope rotates toward +x or -x by |tAngVel| radians, with the side given
			// by swing direction times facing.
			Vector3 swingTo = new Vector3( 1.0f * swingDir * Mathf.Sign(fwdVec.x), 0f, 0f );

			_ropeDir = Vector3.RotateTowards(_ropeDir, swingTo, Mathf.Abs(tAngVel), 1f);
			_ropeDir.z = 0f;
		}
		
		//move
		swingPos = _ropeDir*_currentRopeLength;
		swingPos += _anchorPosition;
					
		// The new swing point becomes _startPosition, from which the next frame's rope direction
		// and angle are derived.
		_startPosition = swingPos;
		
		
		if(!_synchronizedUse)
		{
			//move swinger
			arcVec = swingPos + fakeMove - _swingerObj.transform.position;
			
			if( arcVec.sqrMagnitude > 0f )
			{
				// CharacterController.Move, when present, moves the swinger through its collision
				// handling; otherwise the transform is shifted directly.
				if(_characterController != null)
				{
					_characterController.Move(arcVec);
				}
				else
				{
					_swingerObj.transform.position += arcVec;
				}
			}
			
			//move gun if its attached to platform
			_gunObj.transform.position += _anchorMove;
		}
		
		// Maps swing phase onto 0..1 in quarters: positive velocity speeding up 0-0.25, positive
		// slowing 0.25-0.5, negative speeding up 0.5-0.75, negative slowing 0.75-1. E.g. velocity
		// 2.5 while accelerating gives 0.25 * 2.5/5 = 0.125.
		float targetMoveRatio = _moveRatio;
		
		if( _angularVelocity > 0f && IsSwingAccelerating() )
		{
			float v = Mathf.Abs(_angularVelocity) / GRAPPLINGHOOK_ANGULAR_MAXVEL;
			v = 0.25f * v;
			
			targetMoveRatio = v;
		}
		else if( _angularVelocity > 0f && !IsSwingAccelerating() )
		{
			float v = 1.0f - Mathf.Abs(_angularVelocity) / GRAPPLINGHOOK_ANGULAR_MAXVEL;
			v = 0.25f + ( 0.25f * v );
			
			targetMoveRatio = v;
		}
		else if( _angularVelocity < 0f && IsSwingAccelerating() )
		{
			float v = Mathf.Abs(_angularVelocity) / GRAPPLINGHOOK_ANGULAR_MAXVEL;
			v = 0.5f + ( 0.25f * v );
			
			targetMoveRatio = v;
		}
		else if( _angularVelocity < 0f && !IsSwingAccelerating() )
		{
			float v = 1.0f - Mathf.Abs(_angularVelocity) / GRAPPLINGHOOK_ANGULAR_MAXVEL;
			v = 0.75f + ( 0.25f * v );
			
			targetMoveRatio = v;
		}			
		
		// Blending in degrees with LerpAngle takes the short way round the cycle, so from 0.95
		// toward 0.05 the value climbs past 1.0 rather than sweeping back down.
		_moveRatio = Mathf.LerpAngle( 360f*_moveRatio, 360f*targetMoveRatio, ( 5f * Time.deltaTime ) );	
		
		_moveRatio = _moveRatio/360;
		
		// Saved for next frame's side-change and input-sign checks.
		_prevSwingForwardSide = _swingForwardSide;
		_prevAnalogX = x;	
	}	
	
	/// <summary>
	/// Starts a normal deploy toward HookPosition. It stores the objects and transforms used by
	/// every later step, aims _deployDir in XY, and sets the anchor at HookPosition with z pinned
	/// to fixedPosZ and y 0.02 lower. The hit is always marked valid, so the deploy ends in a swing
	/// unless the rope first passes MAX_ROPE_LENGTH.
	/// </summary>
	public void Deploy(GameObject swingerObj, GameObject gunObj, Transform startTransform, Transform endTransform, bool onFloor, int deployMode, float fixedPosZ, Vector3 HookPosition)
	{
		_currentRopeLength = 0;
		
		_startTransform = startTransform;
		_endTransform = endTransform;
		
		_swingerObj = swingerObj;
		_gunObj = gunObj;
		_endRopePosition = _startTransform.position;
		
		_deployOnFloor = onFloor;
		_deployMode = deployMode;
		
		_characterController = swingerObj.GetComponent<CharacterController>();
		
		_fixedPosZ = fixedPosZ;
		
		MovingUpDown = false;
		
		_hookPosition = HookPosition;
		
		CurrentStatus = GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_DEPLOY;
		
		_deployDir = _hookPosition - _startTransform.position;
		
		_deployDir.z = 0f;
		_deployDir.Normalize();
	
		//get desired collision point
		_anchorPosition = _hookPosition;
				
		_anchorPosition = _hookPosition;
		_anchorPosition.z = _fixedPosZ;
		_anchorPosition = _hookPosition;
		_anchorPosition.z = _fixedPosZ;
		_anchorPosition.y -= 0.02f;

		AnchorCollider = endTransform.gameObject.collider;
		// Anchor offset from the end transform, later added to the anchor collider's position in
		// UpdateMovingAnchor.
		_anchorColliderOffset = _anchorPosition - endTransform.position;
		
		HookHitStatus = GrapplingHook.HookHitStatus.HOOK_HIT_VALID;
		GameFlow.Log("Hit Valid");
	}
	
	/// <summary>
	/// Starts a synchronized deploy with anchor, offset and collider supplied by the caller.
	/// isPlayerSlave chooses between copying targets and stepping toward them, and validHit decides
	/// swing or retract on arrival. No CharacterController is stored, since synchronized swings do
	/// not move the swinger here.
	/// </summary>
	public void ForceDeploy(GameObject swingerObj, GameObject gunObj, Transform startTransform, Transform endTransform, bool onFloor, int deployMode, 
		bool validHit, 
		Vector3 forcedAnchorPos, Vector3 forcedAnchorOffset, Collider forcedAnchorCollider, bool isPlayerSlave)
	{
		_currentRopeLength = 0;
		
		_startTransform = startTransform;
		_endTransform = endTransform;
		
		_swingerObj = swingerObj;
		_gunObj = gunObj;
		_endRopePosition = _startTransform.position;
		
		_deployOnFloor = onFloor;
		_deployMode = deployMode;
		
		_characterController = null;

		_synchronizedUse = true;
		_isPlayerSlave = isPlayerSlave;
		
		CurrentStatus = GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_DEPLOY;

		//get desired collision point
		_anchorPosition = forcedAnchorPos;
		AnchorCollider = forcedAnchorCollider;
		_anchorColliderOffset = forcedAnchorOffset;
		
		_deployDir = _anchorPosition - _startTransform.position;
		
		_deployDir.z = 0f;
		_deployDir.Normalize();
		
		if(validHit)
		{
			HookHitStatus = GrapplingHook.HookHitStatus.HOOK_HIT_VALID;
		}
		else
		{
			HookHitStatus = GrapplingHook.HookHitStatus.HOOK_HIT_INVALID;
		}
	
	}
	
	/// <summary>
	/// True when the rope is 1.0 units or shorter, i.e. within 0.5 of the minimum.
	/// </summary>
	public bool IsAtTop()
	{
		if( _currentRopeLength - 0.5f <= GRAPPLINGHOOK_MIN_ROPE_LENGTH )
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Only changes status; the next Update runs the retract step.
	/// </summary>
	public void Retract()
	{
		CurrentStatus = GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_RETRACT;	
	}
	
	public float GetAngularAcceleration()
	{
		return _angularAccel;
	}
	
	public float GetAngularVelocity()
	{
		return _angularVelocity;
	}
	
	public float GetRopeLength()
	{
		return _currentRopeLength;
	}
	
	public int GetAngularAccelDirection()
	{
		return _angularAccelDir;
	}
	
	/// <summary>
	/// Signs the angle by the anchor's side: positive when the anchor has the greater x than the
	/// swinger.
	/// </summary>
	public float GetRopeAngle()
	{
		return _ropeAngle * Mathf.Sign( _anchorPosition.x - _swingerObj.transform.position.x );
	}
	
	/// <summary>
	/// Per-frame entry point; in the swing state the anchor follows its collider before the swing
	/// is simulated. For any status but inactive, the end transform is then placed at
	/// _endRopePosition, and _prevAngularVelocity keeps this frame's velocity for the next
	/// turnaround check.
	/// </summary>
	public void Update( float x, float y )
	{		
		LastStatus = CurrentStatus;
		
		switch( CurrentStatus )
		{
		case GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_DEPLOY: 			
			UpdateDeploy(); 	
			break;
		case GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_RETRACT: 	
			UpdateRetract(); 	
			break;
		case GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_DEPLOY_PENDING:
			UpdateDeployPending();
			break;
		case GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_SWING: 			
			UpdateMovingAnchor();
			UpdateSwing(x, y);			
			break;
		default: break;
		}
		
		if( CurrentStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_INACTIVE )
		{
			return;
		}		
				
		_endTransform.position = _endRopePosition;	
		
		_prevAngularVelocity = _angularVelocity;
	}
	
	/// <summary>
	/// Moves the anchor with its collider, using PlatformController.VisualPosition when present,
	/// and shifts _startPosition by the same amount so the rope keeps its shape under a moving
	/// anchor.
	/// </summary>
	public void UpdateMovingAnchor()
	{
		if( AnchorCollider != null )
		{
			PlatformController platform = AnchorCollider.GetComponent<PlatformController>();

			Vector3 prevPos		= _anchorPosition;		
			Vector3 platformPos	= AnchorCollider.transform.position;
				
			if( platform != null )
			{
				//we can only tell the client's version
				platformPos 		= platform.VisualPosition;
			}
			
			_anchorPosition = platformPos + _anchorColliderOffset;
			_anchorPosition.z = _fixedPosZ;
			
			_anchorMove = _anchorPosition - prevPos;
			_startPosition += _anchorMove;
		}
	}
		
	public void SignalCollision()
	{
	}
	
	#region SWING SMOOTHING
	
	/// <summary>
	/// One spring step from inPos toward toPos. Velocity starts at 0 on each call, so damping has
	/// no effect and the result is inPos - springK * (inPos - toPos) * dt^2, with dt at least
	/// 0.0166; e.g. k 100 from 1 toward 0 gives about 0.972. A step that would cross toPos returns
	/// toPos.
	/// </summary>
	private float CriticallyDampedSpring1D( float springK, float inPos, float toPos )
	{
		float accel, dampingForce, dampingCoef, signA;
        float deltaTime = Time.deltaTime, velocity = 0, actPos = 0;
		
		if( deltaTime < 0.0166f ) 
			deltaTime = 0.0166f;
		
		if (springK == 0)
			return toPos; // If 'k' equals 0 means interpolation will not be compute so return 'toPos'
		
		signA = inPos;
		//Calculates the distance difference from 'a' to 'inPos'
		accel = inPos - toPos; 
		//Damp coefficient is calculated  with the mathematical function of  'Critically Damped Spring'
		dampingCoef = 2.0f * Mathf.Sqrt(springK); 
		//Gets the value of the Spring acceleration
		accel *= -springK; 
		//Calculates the dumping force of the spring
		dampingForce = accel + velocity * -dampingCoef; 
		//Calculates the velocity of the Spring
		velocity += dampingForce * deltaTime; 
		//Calculates the actual position of the Spring interpolation
		actPos = inPos + velocity * deltaTime;

		float val1 = signA - toPos;
		float val2 = actPos - toPos;
		
		// check if oscillation has passed destination
		if( Mathf.Sign( val1 ) != Mathf.Sign( val2 ) )
		{
			velocity = 0f;
			actPos = toPos;
		}

		//Return the interpolation 
		return actPos;
	}	
	
	#endregion   
}
