/*
 * Runs a charge attack or a stomp as one state of the character's state machine. A public
 * transition check (ToStomp_Trans, ToChargeAttack_Trans or ToChargeAttackFromZone_Trans) first
 * calls SetChargeAttack, which raycasts along the charge direction and fills _chargeAttackInfos
 * with start, speed and a clamped target. In then switches off gravity and emits a
 * ChargeAttack_SyncEvent. Nothing moves until StartChargeAttack gives a start time; after that,
 * Execute forces the position along the line each frame until a stop time from StopCharging or a
 * landed stomp ends it in knockback, landing or falling. Out restores gravity and emits stop and
 * physics sync events.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof (StateMachine))]
[AddComponentMenu("Characters/States/Core/ChargeAttack")]
public class StateChargeAttack : State
{
	/// <summary>
	/// Sibling components are cached in Start, and the other methods use them without null checks,
	/// so Start must run before the state is used.
	/// </summary>
	AnimationController _animationController;
	CharacterController _characterController;
	AvatarController _avatarController;
	PlayerController _playerController;
	AvatarSyncEventGenerator _avatarSyncEventGenerator;
	InputController _inputController;
	MovingPlatformClient _movingPlatformClient;
	
	/// <summary>
	/// Set by StartChargeAttack and cleared in In and Out; no movement or stop handling happens
	/// while it is false.
	/// </summary>
	bool 		 _started = false;
	/// <summary>
	/// Time.time at which StompToLand_Trans saw the stomp land, or -1 while it has not.
	/// </summary>
	float 		 _clientSideStopped = -1;
	/// <summary>
	/// Time.time when the state was entered; Execute uses it for the request timeout.
	/// </summary>
	float		 _inStateTime;
	/// <summary>
	/// Clock time at which the charge ends, or -1 until StopCharging or the stomp landing delay
	/// sets it.
	/// </summary>
	float		 _stopTime = -1;
	/// <summary>
	/// Clock time given to StartChargeAttack; positions are computed against Clock.time, while the
	/// timeouts use Time.time.
	/// </summary>
	float        _startTime;
	bool         _animationTransitionDone = false;
	/// <summary>
	/// True once StopCharging has been accepted; Out then skips sending its own stop event for free
	/// charges.
	/// </summary>
	bool         _serverOut = false;
	/// <summary>
	/// True only when the current infos came from ToStomp_Trans; it enables the stomp-only
	/// transitions.
	/// </summary>
	bool         _stomping=false;
	ChargeAttackZone _chargeAttackZone=null;
	/// <summary>
	/// "-1" means nothing was hit.
	/// </summary>
	string 		 _hitId = "-1";
	/// <summary>
	/// Seconds of Time.time between a stomp landing and the forced stop.
	/// </summary>
	const float  FORCE_STOP_DELAY = 0.5f;
	/// <summary>
	/// Extra wait beyond ChargeTimeDelay for StartChargeAttack; with a delay of 0.5 the state gives
	/// up after 2.5 s.
	/// </summary>
	const float  CHARGE_REQUEST_TIMEOUT = 2f;
	/// <summary>
	/// Caps each axis of the velocity kept after a zone charge, so a speed of 20 leaves at 12.
	/// </summary>
	const float MAX_CHARGE_RESIDUAL_SPEED=12f;
	
	/// <summary>
	/// Each name is registered in Start with its "CHARGE_" prefix removed.
	/// </summary>
	public List<string> Animations = new List<string>();
	/// <summary>
	/// Replaced wholesale by SetChargeAttack each time a transition check succeeds.
	/// </summary>
	ChargeAttackDefines.ChargeAttackInfos _chargeAttackInfos = new ChargeAttackDefines.ChargeAttackInfos();


	public ChargeAttackDefines.ChargeAttackInfos ChargeAttackInfos
	{
		get { return _chargeAttackInfos; }
	}

	public void Start()
	{
		_avatarController 		= GetComponent<AvatarController>();
		_playerController 		= GetComponent<PlayerController>();
		_characterController 	= GetComponent<CharacterController>();
		_animationController 	= GetComponent<AnimationController>();
		_inputController 		= GetComponent<InputController>();
		_avatarSyncEventGenerator = GetComponent<AvatarSyncEventGenerator>();
		_movingPlatformClient	= GetComponent<MovingPlatformClient>();
		// Must run after _animationController is fetched.
		AddAnims();		
	}

	/// <summary>
	/// Resets only the per-attempt timing fields; _chargeAttackInfos and _stomping are kept from
	/// the transition check that selected this state.
	/// </summary>
	public override void	In()
	{
		_serverOut = false;
		_stopTime = -1;
		_hitId = "-1";
		_started = false;
		_clientSideStopped = -1;
		_inStateTime = 	Time.time;
		_animationTransitionDone = false;
		// ItemId is set only by the item path of ToChargeAttack_Trans; stomps and zone charges
		// carry -1.
		if (_chargeAttackInfos.ItemId != -1)
		{
		        GameFlow.PlayerStatus.UseHotbarItem(_playerController.AvatarPhys.IsOnGround);
		}
		if (_chargeAttackInfos.ChargeInFXs.Count > 0)
		{
			// The second charge-in effect is used when charging left and one exists; otherwise the
			// first is used.
			if (_chargeAttackInfos.ChargingSpeed.x < 0 && _chargeAttackInfos.ChargeInFXs.Count > 1)
				_avatarSyncEventGenerator.GenerateFXEvent(_chargeAttackInfos.ChargeInFXs[1], transform.position.x, transform.position.y, true);
			else
				_avatarSyncEventGenerator.GenerateFXEvent(_chargeAttackInfos.ChargeInFXs[0], transform.position.x, transform.position.y, true);
		}
		if (_chargeAttackInfos.AnimationChargeIn != null)
		{
			_animationController.CrossFade(_chargeAttackInfos.AnimationChargeIn, 0.15f);
		}
		
		// Gravity and air flow are turned off and momentum is cleared so physics does not pull the
		// avatar off the forced path.
		_avatarController.AvatarPhys.IsAirFlowEnabled = false;
		_avatarController.AvatarPhys.IsGravityEnabled = false;
		_avatarController.AvatarPhys.StopVelocity();
		
		// Sends the changed physics flags and the zeroed velocity so the sync events match the
		// local state.
		SetServerPhysic();
		
		// The start event carries both the current position and the full charge parameters.
		ChargeAttack_SyncEvent syncEvent = new ChargeAttack_SyncEvent(GameFlow.Slave.name, Clock.time, true, transform.position.x, transform.position.y, _chargeAttackInfos.ChargeTimeDelay, 
			_chargeAttackInfos.ChargingSpeed.x, _chargeAttackInfos.ChargingSpeed.y, _chargeAttackInfos.ChargePositionTarget.x, _chargeAttackInfos.ChargePositionTarget.y, 
			_chargeAttackInfos.ItemId, _chargeAttackInfos.ZoneId);
		_avatarSyncEventGenerator.AddSyncEvent(syncEvent);
	}
	
	public override void Execute()
	{
		// If no start time arrives in time, the state leaves through Land_Trans.
		if (!_started && (Time.time - _inStateTime) > _chargeAttackInfos.ChargeTimeDelay + CHARGE_REQUEST_TIMEOUT)
		{
			Land_Trans();
		}
		// Movement runs only after the start time has passed, and only until a landed stomp is
		// detected.
		if (_clientSideStopped == -1 && _started && (Clock.time > _startTime))
		{	
			if (_chargeAttackInfos.ZoneId == -1)
			{
				// Free charge, moving linearly: start (0,5), speed (10,0) and 0.3 s after the
				// start give (3,5), which is then clamped so it never passes the raycast target.
				Vector2 pos = _chargeAttackInfos.ChargingStartPosition + (float)(Clock.time - _startTime) * _chargeAttackInfos.ChargingSpeed;
				pos = ClampPosition(pos);
				_playerController.SetForceMoveToPosition(new Vector3(pos.x, pos.y, transform.position.z));
			}
			else
			{
				// Zone charge, interpolating from start to target over FixedZoneTime: with 2 s,
				// 0.5 s in gives ratio 0.25. With a FixedZoneTime of 0 the ratio is infinite,
				// clamps to 1, and the state lands at once.
				float ratio = (float)(Clock.time - _startTime) / _chargeAttackInfos.FixedZoneTime;
				ratio = Mathf.Clamp(ratio, 0, 1);
				Vector2 pos = (1 - ratio) * _chargeAttackInfos.ChargingStartPosition + ratio * _chargeAttackInfos.ChargePositionTarget;
				_playerController.SetForceMoveToPosition(new Vector3(pos.x, pos.y, transform.position.z));
				if (ratio == 1)
					Land_Trans();
			}
		}
        // A stomp that landed more than FORCE_STOP_DELAY ago sets the stop time to now, so the
        // block below ends the charge in this same frame.
        if ((_clientSideStopped != -1) && (Time.time - _clientSideStopped) > FORCE_STOP_DELAY)
        {
            _stopTime = Clock.time;
        }

        // The > 0 test excludes the -1 sentinel.
        if (_started && (_stopTime > 0) && (Clock.time >= _stopTime))
        {
			// The avatar snaps to where the line reaches at the stop time, clamped to the target.
			Vector2 pos = _chargeAttackInfos.ChargingStartPosition + (float)(_stopTime - _startTime) * _chargeAttackInfos.ChargingSpeed;
			pos = ClampPosition(pos);
			_playerController.SetForceMoveToPosition(new Vector3(pos.x, pos.y, transform.position.z));
            // A hit or a predicted wall ends in knockback with end effects; otherwise the avatar
            // lands, falls or swims.
            if ((_hitId != "-1") || _chargeAttackInfos.WallCollision)
            {
				foreach (string fx in _chargeAttackInfos.ChargeEndFXs)
				{
					_avatarSyncEventGenerator.GenerateFXEvent(fx, transform.position.x, transform.position.y, true);
				}
				if (_hitId != "-1")
				{
					// A charge with horizontal speed knocks back opposite to its direction; a
					// purely vertical one passes the hit scene object instead.
					if (Mathf.Abs(_chargeAttackInfos.ChargingSpeed.x) > 0)
						GameFlow.PlayerController.StateKnockBack.OnKnockBack((int)(Mathf.Sign(-1 * _chargeAttackInfos.ChargingSpeed.x)), false, 1f);
					else
						GameFlow.PlayerController.StateKnockBack.OnKnockBack(GameFlow.GetSceneObject(_hitId), false, 1f);
				}
				else
				{
					// A wall collision without a hit uses a factor of 0.5 instead of 1.
					GameFlow.PlayerController.StateKnockBack.OnKnockBack((int)(Mathf.Sign(-1 * _chargeAttackInfos.ChargingSpeed.x)), false, 0.5f);
				}
                GetSM().ChangeState(typeof(StateKnockBack));
            }
            else
            {
			    Land_Trans();
            }
        }
        // Once the charge-in clip stops playing, the state switches once to the looping charge
        // clip.
        if (_chargeAttackInfos.AnimationChargeLoop != null && !_animationTransitionDone && !_animationController.IsPlaying(_chargeAttackInfos.AnimationChargeIn))
        {
            _animationTransitionDone = true;
			_animationController.SetWrapMode(_chargeAttackInfos.AnimationChargeLoop, WrapMode.Loop);
			_animationController.CrossFade(_chargeAttackInfos.AnimationChargeLoop,0.1f);
        }
		// The transition checks run every frame, after movement, in this fixed order.
		ChargeAttackToHurt_Trans();
		ChargeAttackToBounce_Trans();
		ChargeAttackToSwim_Trans();
		ChargeAttackToZipDown_Trans();
		ChargeAttackToPlatform_Trans();
		ChargeAttackToChargeAttack_Trans();
		StompToLand_Trans();
	}
	
	public override void Out()
	{
		// Clearing this makes any later StopCharging call a no-op.
		_started = false;
		_playerController.StateChargeAttackOutTime = Time.time;
		// Every charge-in and loop effect is stopped (false), whether or not it was started.
		foreach (string fx in _chargeAttackInfos.ChargeInFXs)
		{
			_avatarSyncEventGenerator.GenerateFXEvent(fx, transform.position.x, transform.position.y, false);
		}
		foreach (string fx in _chargeAttackInfos.ChargeLoopFXs)
		{
			_avatarSyncEventGenerator.GenerateFXEvent(fx, transform.position.x, transform.position.y, false);
		}
		_avatarController.AvatarPhys.IsAirFlowEnabled = true;
		_avatarController.AvatarPhys.IsGravityEnabled = true;
		
		if (_chargeAttackInfos.ZoneId == -1)
		{
			// If no stop was accepted through StopCharging, the state stops the avatar itself and
			// reports its current position with no hit.
			if (!_serverOut)
			{
				_avatarController.AvatarPhys.StopVelocity();
				ChargeAttackStop_SyncEvent syncEvent = new ChargeAttackStop_SyncEvent(GameFlow.Slave.name, Clock.time, transform.position.x, transform.position.y, _chargeAttackInfos.ItemId, _chargeAttackInfos.ZoneId, "-1");
				_avatarSyncEventGenerator.AddSyncEvent(syncEvent);
				SetServerPhysic();
			}
		}
		else
		{
			// A zone charge reports the zone target as its end position rather than the current
			// one.
			ChargeAttackStop_SyncEvent syncEvent = new ChargeAttackStop_SyncEvent(GameFlow.Slave.name, Clock.time, _chargeAttackInfos.ChargePositionTarget.x, _chargeAttackInfos.ChargePositionTarget.y, _chargeAttackInfos.ItemId, _chargeAttackInfos.ZoneId, "-1");
			_avatarSyncEventGenerator.AddSyncEvent(syncEvent);
			
			// The avatar keeps the charge velocity, clamped per axis: a speed of (20,-5) leaves as
			// (12,-5).
			_avatarController.AvatarPhys.VelocityX = Mathf.Clamp(_chargeAttackInfos.ChargingSpeed.x, -MAX_CHARGE_RESIDUAL_SPEED, MAX_CHARGE_RESIDUAL_SPEED);
			_avatarController.AvatarPhys.VelocityY = Mathf.Clamp(_chargeAttackInfos.ChargingSpeed.y, -MAX_CHARGE_RESIDUAL_SPEED, MAX_CHARGE_RESIDUAL_SPEED);
			
			PhysicStatus_SyncEvent syncEvent2 = new PhysicStatus_SyncEvent(GameFlow.Slave.name,
						Clock.time, false,
						_avatarController.AvatarPhys.IsGravityEnabled,
						_avatarController.AvatarPhys.ApplyGroundFriction,
						_avatarController.AvatarPhys.ApplyAirFriction,
						_avatarController.AvatarPhys.AirFrictionBonus,
						_avatarController.AvatarPhys.ForceMaxFallSpeed,
						_avatarController.AvatarPhys.SpeedFactor,
						_avatarController.AvatarPhys.GravityFactor);
			_avatarSyncEventGenerator.AddSyncEvent(syncEvent2);
	
			// The physics sync places the avatar at the zone target together with the kept
			// velocity.
			PhysicBasic_SyncEvent syncEvent3 = new PhysicBasic_SyncEvent(GameFlow.Slave.name,
						Clock.time, false,
						_chargeAttackInfos.ChargePositionTarget.x, _chargeAttackInfos.ChargePositionTarget.y, transform.position.z,
						_avatarController.AvatarPhys.VelocityX, _avatarController.AvatarPhys.VelocityY, 0,
						_avatarController.AvatarPhys.IsOnGround);
			_avatarSyncEventGenerator.AddSyncEvent(syncEvent3);
		}
	}
	
	/// <summary>
	/// A stomp counts as landed 0.3 s of Clock time after its start, once it is grounded or its
	/// vertical velocity is above -1. Execute then forces the stop after FORCE_STOP_DELAY.
	/// </summary>
	void StompToLand_Trans()
	{
		if (_stomping && _started && (_clientSideStopped == -1) && (Clock.time > (_startTime+0.3f)))
		{
			if (_characterController.isGrounded || _characterController.velocity.y > -1)
			{
				_clientSideStopped = Time.time;
			}
		}		
	}
	
	/// <summary>
	/// The order is underwater first, then grounded (land with the stomp landing animation), else
	/// fall with ChargeFall set.
	/// </summary>
	void Land_Trans()
	{
        if (_avatarController.IsUnderwater())
        {
            GetSM().ChangeState(typeof(StateSwim));
        }
        else
        {
            if (_characterController.isGrounded)
            {
                GameFlow.PlayerController.StateLand.LandAnimation = "stompLand";
                GetSM().ChangeState(typeof(StateLand));
            }
            else
            {
                GameFlow.PlayerController.StateFall.ChargeFall = true;
                GetSM().ChangeState(typeof(StateFall));
            }
        }
	}
	
	void ChargeAttackToHurt_Trans()
	{
        // A state field is only used if the player controller has it.
        if (GameFlow.PlayerController.StateHurt && GameFlow.PlayerController.StateHurt.ToHurt_Trans())
        {				
	        GetSM().ChangeState(typeof(StateHurt));
        }
	}
	
	void ChargeAttackToBounce_Trans()
	{
        if (GameFlow.PlayerController.StateBounce != null && GameFlow.PlayerController.StateBounce.ToBounce_Trans())
        {
	        // Marks the bounce as coming from a stomp before switching.
	        GameFlow.PlayerController.StateBounce.Stomped = true;
	        GetSM().ChangeState(typeof(StateBounce));
        }
	}
	
	/// <summary>
	/// This and the platform transition apply only to stomps.
	/// </summary>
	void ChargeAttackToSwim_Trans()
	{
		if (_stomping && _avatarController.IsUnderwater())
		{
			GetSM().ChangeState(typeof(StateSwim));
		}
	}
	
	/// <summary>
	/// Only during a zone charge: entering a different zone re-enters this state with that zone's
	/// charge, which chains zones.
	/// </summary>
	void ChargeAttackToChargeAttack_Trans()
	{
		if (_chargeAttackZone != null && _chargeAttackInfos.ZoneId != -1 && _chargeAttackZone.ObjectId != _chargeAttackInfos.ZoneId && ToChargeAttackFromZone_Trans())
		{
			GetSM().ChangeState(typeof(StateChargeAttack));
		}
	}
	
	void ChargeAttackToPlatform_Trans()
	{
		if (_stomping && _movingPlatformClient.MovingPlatform != null)
		{
			GetSM().ChangeState(typeof(StateLand));
		}
	}
	
	void ChargeAttackToZipDown_Trans()
	{
		// A stomp enters the zip-down state; a horizontal charge is knocked back opposite to its
		// direction instead.
		if (GameFlow.PlayerController.StateZipDown && GameFlow.PlayerController.StateZipDown.ToZipDownUpOnly_Trans())
		{
			if (_stomping)
			{
				GetSM().ChangeState(typeof(StateZipDown));
			}
			else
			{
				GameFlow.PlayerController.StateKnockBack.OnKnockBack((int)(Mathf.Sign(-1 * _chargeAttackInfos.ChargingSpeed.x)), false, 1f);
				GetSM().ChangeState(typeof(StateKnockBack));
			}
		}
	}
	
	/// <summary>
	/// Requires a fresh down press on the D-pad without Jump, and is skipped in levels whose
	/// lower-cased name contains the given substring. _stomping changes only on success.
	/// </summary>
	public bool ToStomp_Trans()
	{
		bool res = false;
		if (_inputController)
		{
			{
				if (_inputController.GetDPad().y == -1 && _inputController.HasBeenPressed("Vertical") &&
					!_inputController.HasBeenPressed("Jump"))
				{
					if (GameFlow.InfoLevel == null || GameFlow.InfoLevel.Name.ToLower().Contains("newbzone01") == false)
					{
						// Stomps use no item and no zone, and the stomp flag selects the two-ray
						// downward probe.
						if (SetChargeAttack(ChargeAttackDefines.StompCharge.Infos, -1, true, -1))
						{
							res = true;
							_stomping = res;
						}
					}
				}
			}
		}
		return res;
	}
	
	/// <summary>
	/// On success, FixedZoneTime is the larger per-axis travel time |distance / speed|. For start
	/// (0,0), target (6,2) and speed (3,4), that is max(2, 0.5) = 2 s. An axis with zero speed
	/// contributes 0.
	/// </summary>
	public bool ToChargeAttackFromZone_Trans()
	{
		bool res = false;
		if (_chargeAttackZone != null)
		{
			int id = _chargeAttackZone.ObjectId;
			if (SetChargeAttack(_chargeAttackZone.ChargeAttackData, -1, false, id))
			{
				res = true;
				_stomping = false;
				float fixedTimeFromSpeedX = (_chargeAttackInfos.ChargingSpeed.x != 0) ? Mathf.Abs((_chargeAttackInfos.ChargePositionTarget.x -
					_chargeAttackInfos.ChargingStartPosition.x) / _chargeAttackInfos.ChargingSpeed.x) : 0;
				float fixedTimeFromSpeedY = (_chargeAttackInfos.ChargingSpeed.y != 0) ? Mathf.Abs((_chargeAttackInfos.ChargePositionTarget.y -
					_chargeAttackInfos.ChargingStartPosition.y) / _chargeAttackInfos.ChargingSpeed.y) : 0;
				_chargeAttackInfos.FixedZoneTime = Mathf.Max(fixedTimeFromSpeedX, fixedTimeFromSpeedY);
			}
		}
		return res;
	}
	
	
	/// <summary>
	/// The item path needs the hotkey, a jump and a valid charge item; it reads the charge data
	/// from the item prefab's ChargeAttackItemInfos. If it fails, the zone path is tried.
	/// </summary>
	public bool ToChargeAttack_Trans(bool fromJump)
	{
		bool res = false;
		if (GameFlow.PlayerStatus.IsHotkeyPressed(false) && fromJump && GameFlow.PlayerStatus.IsUsingAValidChargeAttackItem())
		{
			A2m.Server.ItemDescription itemInfo = GameFlow.PlayerStatus.GetItemInfoFromInventory();
			GameObject prefab = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(itemInfo.PrefabName);
			ChargeAttackItemInfos chargeAttackItemInfos = prefab.GetComponent<ChargeAttackItemInfos>();
			if (SetChargeAttack(chargeAttackItemInfos.ChargeAttackData, itemInfo.ItemId, false, -1))
			{
				res = true;
				_stomping = false;
			}
		}
		if (!res)
		{
			res = ToChargeAttackFromZone_Trans();
		}
		return res;
	}
	
	/// <summary>
	/// Builds the charge without touching _chargeAttackInfos unless it is accepted; the result is
	/// true only when it is.
	/// </summary>
	bool SetChargeAttack(ChargeAttackItemData chargeAttackItemInfos, int itemId, bool stomp, int zoneId)
	{
		Vector2 start = (Vector2)transform.position;
		bool res = false;
		Vector2 speed = new Vector2(chargeAttackItemInfos.ChargingSpeed.x, chargeAttackItemInfos.ChargingSpeed.y);
		Vector2 maxDistance = new Vector2(chargeAttackItemInfos.ChargingMaxDistance.x, chargeAttackItemInfos.ChargingMaxDistance.y);
		// Item charges mirror the x speed and the x distance by the avatar's facing sign.
		if (itemId != -1)
		{
			speed.x = speed.x * Mathf.Sign(transform.localScale.x);
			maxDistance.x = chargeAttackItemInfos.ChargingMaxDistance.x * Mathf.Sign(transform.localScale.x);
		}
		// Zone charges start from the centre of the zone object's BoxCollider instead of the
		// avatar.
		if (zoneId != -1 && GameFlow.GetSceneObject(zoneId.ToString()) != null)
		{
			start = (Vector2)GameFlow.GetSceneObject(zoneId.ToString()).GetComponent<BoxCollider>().bounds.center;
		}
		Vector2 maxPositions = start + maxDistance;
		// Rays can only shorten the target, and hit points are measured from the avatar's
		// position.
		maxPositions = GetMaxPos(speed, maxDistance.magnitude, maxPositions, chargeAttackItemInfos.RayMask, stomp);
		Vector2 vMaxDist = new Vector2(maxPositions.x - start.x, maxPositions.y - start.y);
		// The charge is rejected when the reachable distance is shorter than RayMinDist; a zero
		// RayMinDist disables this check.
		if ((chargeAttackItemInfos.RayMinDist==Vector2.zero)||(Vector2.SqrMagnitude(vMaxDist) >= Vector2.SqrMagnitude(chargeAttackItemInfos.RayMinDist)))
		{		
			res = true;
			_chargeAttackInfos.Reset();
			_chargeAttackInfos = (ChargeAttackDefines.ChargeAttackInfos)chargeAttackItemInfos;
			// These adjusted values override those taken from the data.
			_chargeAttackInfos.ChargingSpeed = speed;
			_chargeAttackInfos.ChargingStartPosition = start;
			_chargeAttackInfos.ChargingMaxDistance = maxDistance;
			_chargeAttackInfos.ChargePositionTarget = maxPositions;
			_chargeAttackInfos.ItemId = itemId;
			_chargeAttackInfos.ZoneId = zoneId;
			
			Vector2 v2EndDist = maxPositions - (Vector2)transform.position;
			// True when a ray hit left the target nearer than the full distance, and never for
			// stomps. With maxDistance (8,0) and a hit at 5, 25 < 64 gives true.
			_chargeAttackInfos.WallCollision = ((v2EndDist.sqrMagnitude < maxDistance.sqrMagnitude) && !stomp);
	
		}
		return res;
	}
	
	/// <summary>
	/// Execute moves the avatar only once Clock.time passes startTime.
	/// </summary>
	public void StartChargeAttack(float startTime)
	{
		_started = true;
		_startTime = startTime;
		// For free charges the start is reset to where the avatar actually is when the server starts
		// the charge. Zone starts and the ray-checked target are kept.
		if (_chargeAttackInfos.ZoneId == -1)
			_chargeAttackInfos.ChargingStartPosition = (Vector2)transform.position;
		// Loop effects are turned on here and turned off in Out.
		foreach (string fx in _chargeAttackInfos.ChargeLoopFXs)
		{
			_avatarSyncEventGenerator.GenerateFXEvent(fx, transform.position.x, transform.position.y, true);
		}
	}
	
	/// <summary>
	/// Ignored unless the charge has started and stopTime is not before the start.
	/// </summary>
	public void StopCharging(float stopTime, string hitId, float endPosX, float endPosY)
	{
		if (_started && (stopTime >= _startTime))
		{
			_serverOut = true;
			_stopTime = stopTime;
			_hitId = hitId;
			_chargeAttackInfos.ChargingServerEndPosition = new Vector2();
			_chargeAttackInfos.ChargingServerEndPosition.x = endPosX;
			_chargeAttackInfos.ChargingServerEndPosition.y = endPosY;
		}
	}
	
	/// <summary>
	/// The ray direction is the normalized speed, and its length is the magnitude of the max
	/// distance.
	/// </summary>
	Vector2 GetMaxPos(Vector2 speed, float maxDistance, Vector2 maxPostitions, int chargeLayerMask, bool isStomping)
	{
		float closestDistance = maxDistance;
		Vector2 maxPos = maxPostitions;
		int layerMask = chargeLayerMask;
		float height = maxDistance;
		Ray ray = new Ray();
	
		speed.Normalize();
		ray.direction = speed;
		
		if (isStomping)
		{
			getMaxPosForStomp(ref closestDistance, ref maxPos, layerMask, height, ref ray);
		}
		else
		{
			// Non-stomp rays start one unit to the side of the charge direction: (1,0) gives an
			// offset of (0,1), and (-1,0) also gives (0,1), so a horizontal charge is probed from
			// one unit above the avatar.
			if(ray.direction.x >= 0f)
			{
				ray.origin = new Vector3(this.transform.position.x,this.transform.position.y,this.transform.position.z)+ new Vector3(ray.direction.y*-1,ray.direction.x*1,0);
				maxPos = GetMaxPos(ray, height, layerMask, maxPos, closestDistance,out closestDistance);
			}
			else if (ray.direction.x < 0f)
			{
				ray.origin = new Vector3(this.transform.position.x,this.transform.position.y,this.transform.position.z)+ new Vector3(ray.direction.y*1,ray.direction.x*-1,0);
				maxPos = GetMaxPos(ray, height, layerMask, maxPos, closestDistance,out closestDistance);
			}
		}
		
		return maxPos;
	}
	
	/// <summary>
	/// Casts two rays half a unit to each side of the direction; for (0,-1) the offsets are
	/// (-0.5,0) and (0.5,0). Because the closest distance carries over, the second ray only changes
	/// its result with a nearer hit, and the result with the higher y is kept.
	/// </summary>
	void getMaxPosForStomp(ref float closestDistance, ref Vector2 maxPos, int layerMask, float height, ref Ray ray)
	{
		ray.origin = new Vector3(this.transform.position.x,this.transform.position.y,this.transform.position.z)+ new Vector3(ray.direction.y*0.5f,ray.direction.x*-0.5f,0);
		Vector2 maxPos1 = GetMaxPos(ray, height, layerMask, maxPos, closestDistance,out closestDistance);
		
		ray.origin = new Vector3(this.transform.position.x,this.transform.position.y,this.transform.position.z)+ new Vector3(ray.direction.y*-0.5f,ray.direction.x*0.5f,0);
		Vector2 maxPos2 = GetMaxPos(ray, height, layerMask, maxPos, closestDistance,out closestDistance);
		
		if(maxPos1.y > maxPos2.y)
			maxPos = maxPos1;
		else 
			maxPos = maxPos2;
	}
	
	/// <summary>
	/// RaycastAll returns hits in no set order, so each hit is scanned. The nearest non-trigger hit
	/// closer than closestDistanceIn wins; its point is measured from the avatar, not the offset
	/// origin. With no such hit, maxPos and the distance come back unchanged.
	/// </summary>
	Vector2 GetMaxPos(Ray ray, float height, int layerMask, Vector2 maxPos, float closestDistanceIn, out float closestDistanceOut) 
	{
		RaycastHit[] hits = Physics.RaycastAll(ray, height, layerMask);
		foreach (RaycastHit hit in hits)
		{
			if (!hit.collider.isTrigger)
			{
				Vector2 testMaxPos = (Vector2)(transform.position + (hit.distance * ray.direction));
				if (closestDistanceIn > hit.distance) 
				{
					closestDistanceIn = hit.distance;
					maxPos = testMaxPos;
				}
			}
		}
		closestDistanceOut = closestDistanceIn;
		return maxPos;
	}
	
	/// <summary>
	/// Emits the current physics flags, then the current position and velocity, as two sync events;
	/// it is called after In and Out change them.
	/// </summary>
	void SetServerPhysic()
	{
		PhysicStatus_SyncEvent syncEvent = new PhysicStatus_SyncEvent(GameFlow.Slave.name,
					Clock.time, false,
					_avatarController.AvatarPhys.IsGravityEnabled,
					_avatarController.AvatarPhys.ApplyGroundFriction,
					_avatarController.AvatarPhys.ApplyAirFriction,
					_avatarController.AvatarPhys.AirFrictionBonus,
					_avatarController.AvatarPhys.ForceMaxFallSpeed,
					_avatarController.AvatarPhys.SpeedFactor,
					_avatarController.AvatarPhys.GravityFactor);
		_avatarSyncEventGenerator.AddSyncEvent(syncEvent);

		PhysicBasic_SyncEvent syncEvent2 = new PhysicBasic_SyncEvent(GameFlow.Slave.name,
					Clock.time, false,
					transform.position.x, transform.position.y, transform.position.z,
					_avatarController.AvatarPhys.VelocityX, _avatarController.AvatarPhys.VelocityY, 0,
					_avatarController.AvatarPhys.IsOnGround);
		_avatarSyncEventGenerator.AddSyncEvent(syncEvent2);
	}
	
	/// <summary>
	/// Keeps each axis from passing the target in the direction of travel: with speed.x 10, target
	/// x 8 and x 9, the result is 8. Zero speed is treated as negative.
	/// </summary>
	Vector3 ClampPosition(Vector3 position) 
	{
		float xpos = position.x;
		float ypos = position.y;
		if (_chargeAttackInfos.ChargingSpeed.x > 0)
			xpos = Mathf.Min(xpos, _chargeAttackInfos.ChargePositionTarget.x);
		else
			xpos = Mathf.Max(xpos, _chargeAttackInfos.ChargePositionTarget.x);
		if (_chargeAttackInfos.ChargingSpeed.y > 0)
			ypos = Mathf.Min(ypos, _chargeAttackInfos.ChargePositionTarget.y);
		else
			ypos = Mathf.Max(ypos, _chargeAttackInfos.ChargePositionTarget.y);
		position.x = xpos;
		position.y = ypos;
		return position;
	}
	
	void AddAnims()
	{
		foreach (string anim in Animations)
		{
			// The prefix-stripped name is passed as both arguments, with ClampForever wrap mode.
			_animationController.AddAnim(anim.Replace("CHARGE_", string.Empty), anim.Replace("CHARGE_", string.Empty),
			                             WrapMode.ClampForever);
		}
	}
	
	/// <summary>
	/// There is a single slot, so a newly entered zone replaces the previous one.
	/// </summary>
	public void AddChargeAttackZone(ChargeAttackZone chargeAttackZone)
	{
		_chargeAttackZone = chargeAttackZone;
	}
	
	public void RemoveChargeAttackZone(ChargeAttackZone chargeAttackZone)
	{
		// Only clears the slot when it holds this same zone, so leaving an old zone after entering
		// a new one keeps the new one.
		if (_chargeAttackZone == chargeAttackZone)
		{
			_chargeAttackZone=null;
		}
	}
}
