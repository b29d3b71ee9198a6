/*
 * Drives a synchronized avatar's transform from network sync events. Each frame it picks one mode:
 * a climb-up blend, following a moving platform, hanging from a swing, or the general position
 * interpolator. The event handlers store targets and reset the shared blend factor _interp and its
 * start point _fromInterpPos. UpdateInterpolation, called from outside, reads them and writes
 * transform.position, then blends yaw separately. A charge attack overrides position through
 * SetPosition once the clock passes its start time. At the end of each update the interpolator's
 * InterPos is set to the drawn position.
 */
using UnityEngine;

public class AvatarInterpolator : MonoBehaviour {
  private AnimationController _animationController;
  private AvatarController _avatarController;

  private SwingController _swingController;
  private PlatformController _movingPlatform;

  private Collider _climbOnPlatform;

  /// <summary>
  /// Offset from the platform anchor, sprung each frame toward _targetedPlatformOffset so offset
  /// changes arrive smoothed rather than snapped.
  /// </summary>
  private Vector3 _interpPlatformOffset;
  private Vector3 _targetedPlatformOffset;

  private Vector3 _climbOnColliderOffset;

  /// <summary>
  /// Shared 0..1 blend factor from _fromInterpPos to the current attachment target; reset to 0
  /// whenever a platform, swing or climb begins.
  /// </summary>
  private float _interp;
  /// <summary>
  /// World position captured when an attachment starts; the blend leaves from here.
  /// </summary>
  private Vector3 _fromInterpPos;

  /// <summary>
  /// Set only by OnPlayerSlaveInit; makes the platform spring much stiffer and the blend-in faster.
  /// </summary>
  private bool _isPlayerSlave = false;

  private bool _init;

  private float _targetRotationInterp;
  private float _targetRotationFromY;
  private float _targetRotationToY;
  private bool _targetRotation;

  /// <summary>
  /// Holds TargetedPos, the position the avatar should reach, and InterPos, the position it was
  /// last drawn at.
  /// </summary>
  private AvatarPositionInterpolator _interpolator = new AvatarPositionInterpolator();

  private AvatarInterpolatorDefines.ChargeAttackInterpolation _chargeInfos;

  /// <summary>
  /// Reused output buffer filled by the interpolator and spring calls, then copied back into Unity
  /// vectors.
  /// </summary>
  private vector3 _outPos = new vector3(0.0f, 0.0f, 0.0f);

  private void Start() {
    GameFlow.Manager.ValidateKinematicRigidbody(this.gameObject);
    // Init may already have run if UpdateInterpolation was called before Start.
    if (!_init) {
      Init();
    }
  }

  private void Init() {
    _init = true;

    _avatarController = GetComponent<AvatarController>();
    _animationController = GetComponent<AnimationController>();
  }

  public void UpdateInterpolation() {
    if (!_init) {
      Init();
    }

    // Remove reference if climbing animation is finished
    if (_climbOnPlatform != null && _animationController.CurrentlyPlayingAnimationName != "climbup") {
      _climbOnPlatform = null;
    }

    // If avatar is charging, handle position interpolation
    if (_chargeInfos.Charging && Clock.time > _chargeInfos.StartTime) {
      // Zone charge: a time-based blend from StartPos to MaxPos lasting FixedZoneTime, which
      // SetChargeAction computed.
      if (_chargeInfos.ZoneCharge) {
        // Interpolate position along time until we reach the next zone
        float interp = (Clock.time - _chargeInfos.StartTime) / _chargeInfos.FixedZoneTime;
        interp = Mathf.Clamp(interp, 0.0f, 1.0f);
        // Example: 0.5 s after StartTime with FixedZoneTime 2, interp is 0.25, giving three
        // quarters StartPos plus one quarter MaxPos.
        Vector2 targetOutPos = (1.0f - interp) * _chargeInfos.StartPos + interp * _chargeInfos.MaxPos;
        // Z is kept from the current target because a charge moves only in x and y; instant=true
        // also moves InterPos onto the charge path.
        SetPosition(new Vector3(targetOutPos.x, targetOutPos.y, _interpolator.TargetedPos.z), true);
      } else {
        // Interpolate position along time
        Vector2 targetOutPos = _chargeInfos.StartPos + (Clock.time - _chargeInfos.StartTime) * _chargeInfos.Velocity;
        // Free charge: the position is extrapolated at constant velocity, and ClampPosition stops
        // each axis at MaxPos in the direction of travel.
        targetOutPos = ClampPosition(targetOutPos, _chargeInfos.MaxPos, _chargeInfos.Velocity);
        SetPosition(new Vector3(targetOutPos.x, targetOutPos.y, _interpolator.TargetedPos.z), true);
      }
    }

    // Control the character if he's climbing on a platform
    if (_climbOnPlatform != null && _animationController.CurrentlyPlayingAnimationName == "climbup") {
      // Absolute position of the collider
      Vector3 interpAnimToPos = _climbOnPlatform.transform.position + _climbOnColliderOffset;

      // The climb blend follows the clip's own progress (time over length, clamped to 0..1), so
      // the avatar reaches the collider as climbup completes.
      _interp = _animationController.GetTime("climbup") / _animationController.GetLength("climbup");
      _interp = Mathf.Clamp(_interp, 0.0f, 1.0f);
      // For a clip played in reverse the factor is inverted.
      if (_animationController.GetSpeed("climbup") < 0.0f) {
        _interp = 1.0f - _interp;
      }

      transform.position = _interp * interpAnimToPos + (1.0f - _interp) * _fromInterpPos;
      // TargetedPos is kept on the forced position so the normal interpolator resumes from here
      // when the attachment ends.
      _interpolator.TargetedPos.x = transform.position.x;
      _interpolator.TargetedPos.y = transform.position.y;
      _interpolator.TargetedPos.z = transform.position.z;
    } else if (_movingPlatform != null) {
      // Control the character if he's on a moving platform
      float targetedSpring;
      float springSpeed;

      // Player slave uses a spring of 1000 and a blend speed of 10. Otherwise the spring is
      // 100..250, depending on distance, and the speed is 5.
      if (_isPlayerSlave) {
        targetedSpring = 1000.0f;
        springSpeed = 10.0f;
      } else {
        targetedSpring = GetPlatfromSpring();
        springSpeed = 5.0f;
      }

      // Seed the buffer with the current offset; the spring call writes its result back into
      // _outPos.
      _outPos.x = _interpPlatformOffset.x;
      _outPos.y = _interpPlatformOffset.y;
      _outPos.z = _interpPlatformOffset.z;
      // Moves the offset toward _targetedPlatformOffset for this frame's deltaTime at the chosen
      // spring strength.
      AvatarPositionInterpolator.CriticallyDampedSpring(
        _outPos,
        targetedSpring,
        new vector3(_interpPlatformOffset.x, _interpPlatformOffset.y, _interpPlatformOffset.z),
        new vector3(_targetedPlatformOffset.x, _targetedPlatformOffset.y, _targetedPlatformOffset.z),
        Time.deltaTime
      );

      _interpPlatformOffset.x = _outPos.x;
      _interpPlatformOffset.y = _outPos.y;
      _interpPlatformOffset.z = _outPos.z;

      // The target is the platform's visual position, plus the collider centre rotated by the
      // platform's local rotation, plus the smoothed offset.
      Vector3 anchorPosition = _movingPlatform.VisualPosition;
      Vector3 interpAnimToPos = anchorPosition + _movingPlatform.transform.localRotation * _movingPlatform.BoxCollider.center + _interpPlatformOffset;
      // Blend-in from the start position at springSpeed per second: at 5 the avatar is fully
      // attached after 0.2 s, at 10 after 0.1 s.
      _interp += springSpeed * Time.deltaTime;
      _interp = Mathf.Clamp(_interp, 0.0f, 1.0f);

      transform.position = _interp * interpAnimToPos + (1.0f - _interp) * _fromInterpPos;
      _interpolator.TargetedPos.x = transform.position.x;
      _interpolator.TargetedPos.y = transform.position.y;
      _interpolator.TargetedPos.z = transform.position.z;
    } else if (_swingController != null) {
      // Control the character if he's on a swing
      _interp += 5f * Time.deltaTime;
      _interp = Mathf.Clamp(_interp, 0.0f, 1.0f);

      Vector3 interpAnimToPos = _swingController.GetBone(_swingController.AttachBoneIndex).position;
      interpAnimToPos += _swingController.AttachOffset;

      transform.position = _interp * interpAnimToPos + (1.0f - _interp) * _fromInterpPos;
      _interpolator.TargetedPos.x = transform.position.x;
      _interpolator.TargetedPos.y = transform.position.y;
      _interpolator.TargetedPos.z = transform.position.z;
    } else {
      // Normal position interpolation
      _interpolator.UpdateInterpolation(_outPos, _avatarController.AvatarPhys, Time.deltaTime);
      transform.position = new Vector3(_outPos.x, _outPos.y, _outPos.z);
    }

    // Control the target angle of rotation
    if (_targetRotation) {
      // Yaw blends at 3 per second, about a third of a second in all. Past 1 it clamps to 1 and
      // clears the flag, so the last frame lands exactly on the target angle.
      _targetRotationInterp += 3f * Time.deltaTime;
      if (_targetRotationInterp > 1f) {
        _targetRotation = false;
        _targetRotationInterp = 1f;
      }

      // Plain linear blend of the Euler y angle; the only wrap-around handling is the one case in
      // GetRotationSyncEvent.
      float targetOuty = (1f - _targetRotationInterp) * _targetRotationFromY + _targetRotationInterp * _targetRotationToY;
      Quaternion targetOutRotation = Quaternion.Euler(new Vector3(0f, targetOuty, 0f));
      transform.localRotation = targetOutRotation;
    }


    // Whichever branch moved the avatar, InterPos now matches the drawn position.
    _interpolator.InterPos.x = transform.position.x;
    _interpolator.InterPos.y = transform.position.y;
    _interpolator.InterPos.z = transform.position.z;
  }
  /// <summary>
  /// Return targeted critic spring damped in function of the distance between the current platform pos and the targeted one
  /// </summary>
  private float GetPlatfromSpring() {
    float targetedSpring;

    float minSpring = 100.0f;
    float maxSpring = 250.0f;

    float minDist = 0.25f;
    float maxDist = 2.0f;

    // Only x and y count. Keeping the distance squared means a square root is needed only in the
    // middle band.
    float fromToDistSqr = (_interpPlatformOffset.x - _targetedPlatformOffset.x)*(_interpPlatformOffset.x - _targetedPlatformOffset.x)
      + (_interpPlatformOffset.y - _targetedPlatformOffset.y)*(_interpPlatformOffset.y - _targetedPlatformOffset.y);

    if (fromToDistSqr < minDist*minDist) {
      targetedSpring = minSpring;
    } else if (fromToDistSqr < maxDist*maxDist) {
      // Example: a gap of 1.125 gives lerp 0.5 and a spring of 175. Gaps under 0.25 use 100, and
      // gaps of 2 or more use 250.
      float lerp = (Mathf.Sqrt(fromToDistSqr) - minDist) / (maxDist - minDist);
      targetedSpring = (1.0f - lerp) * minSpring + lerp*maxSpring;
    } else {
      targetedSpring = maxSpring;
    }

    return targetedSpring;
  }

  /// <summary>
  /// Starts a yaw blend from the current local y angle to the synced angle; UpdateInterpolation
  /// advances it.
  /// </summary>
  public void GetRotationSyncEvent(Rotation_SyncEvent syncEvent) {
    _targetRotation = true;
    _targetRotationFromY = transform.localRotation.eulerAngles.y;
    _targetRotationToY = syncEvent.Angle;
    _targetRotationInterp = 0f;

    // Special case for rotation interpolation over 0
    if (_targetRotationFromY > 260f && _targetRotationToY == 0f) {
      // Example: 350 to 0 becomes -10 to 0, a 10 degree turn instead of 350 degrees the long way
      // round.
      _targetRotationFromY -= 360f;
    }
  }

  /// <summary>
  /// Velocity and ground state are written into AvatarPhys before it is passed along with the new
  /// target position.
  /// </summary>
  public void GetPhysicBasicSyncEvent(PhysicBasic_SyncEvent syncEvent) {
    _avatarController.AvatarPhys.VelocityX = syncEvent.VelocityX;
    _avatarController.AvatarPhys.VelocityY = syncEvent.VelocityY;
    _avatarController.AvatarPhys.VelocityZ = syncEvent.VelocityZ;
    _avatarController.AvatarPhys.IsOnGround = syncEvent.OnGround;

    _interpolator.SetTargetedPosition(syncEvent.PositionX, syncEvent.PositionY, syncEvent.PositionZ, _avatarController.AvatarPhys);
  }

  /// <summary>
  /// A teleport always snaps instantly; the back plane puts z at 20, otherwise z is 0.
  /// </summary>
  public void GetPhysicTeleportSyncEvent(PhysicTeleport_SyncEvent syncEvent) {
    float targetZ = 0.0f;

    if (syncEvent.OnBackPlane) {
      targetZ = 20.0f;
    }

    SetPosition(new Vector3(syncEvent.PositionX, syncEvent.PositionY, targetZ), true);
  }

  /// <summary>
  /// Called when "physic status" event is received (= var change on Physic)
  /// </summary>
  public void GetPhysicStatusSyncEvent(PhysicStatus_SyncEvent syncEvent) {
    _avatarController.AvatarPhys.IsGravityEnabled = syncEvent.GravityEnabled;
    _avatarController.AvatarPhys.ApplyGroundFriction = syncEvent.ApplyGroundFriction;
    _avatarController.AvatarPhys.ApplyAirFriction = syncEvent.ApplyAirFriction;
    _avatarController.AvatarPhys.AirFrictionBonus = syncEvent.AirFrictionBonus;
    _avatarController.AvatarPhys.ForceMaxFallSpeed = syncEvent.ForceMaxFallSpeed;
    _avatarController.AvatarPhys.GravityFactor = syncEvent.GravityFactor;
    _avatarController.AvatarPhys.SpeedFactor = syncEvent.SpeedFactor;

    // Record last performance if available
    if (syncEvent.EventDataList.Count > 8) {
      _avatarController.LastPerformance = syncEvent.LastPerformance;
      // Update performance tools if performance available changed
      if (GameFlow.PerformanceToolsManager.MonitorSetting > 0) {
        GameFlow.RoomManager.UpdateNameTagDebug(_avatarController.CharacterName);
      }
    }
  }

  /// <summary>
  /// Call when 'platform' event is received (character is on a moving platform)
  /// </summary>
  public void GetPlatformSyncEvent(Platform_SyncEvent syncEvent) {
    // The literal string "null" means off any platform; an ID with no matching scene object also
    // drops the platform.
    if (syncEvent.PlatformObjectID != "null") {
      // On a platform
      GameObject platform = GameFlow.GetSceneObject(syncEvent.PlatformObjectID);
      if (platform != null) {
        PlatformController newController = platform.GetComponent<PlatformController>();
        // Only a change of platform restarts the blend from the current position; repeat events
        // for the same platform just refresh the target offset below.
        if (newController != _movingPlatform) {
          // First time on this platform
          _movingPlatform = newController;
          _fromInterpPos = transform.position;
          // The smoothed offset starts equal to the target set below, so the spring begins at
          // rest.
          _interpPlatformOffset = new Vector3(syncEvent.OffsetX, syncEvent.OffsetY, 0.0f);
          _interp = 0.0f;
        }
      } else {
        // Not local platform
        _movingPlatform = null;
      }
    } else {
      // Not on a platform anymore
      _movingPlatform = null;
    }

    // While on a platform, every event refreshes the target that the spring in UpdateInterpolation
    // moves toward.
    if (_movingPlatform != null) {
      _targetedPlatformOffset = new Vector3(syncEvent.OffsetX, syncEvent.OffsetY, 0.0f);
    }
  }

  /// <summary>
  /// Called when "interaction id" event is received (character is on hand surf or swing)
  /// </summary>
  public void GetInteractionIDSyncEvent(InteractionID_SyncEvent syncEvent) {
    // Only swinging vines are handled; other interaction types leave the swing state as it is.
    if (syncEvent.InteractionObjectType == ObjectSynchronization.InteractionObjectType.SwingingVine) {
      // On swing

      _swingController = null;

      // The swing was cleared first, so "null" or an object that is not found leaves the avatar
      // detached.
      if (syncEvent.InteractionObjectID != "null") {
        GameObject interactionObject = GameFlow.GetSceneObject(syncEvent.InteractionObjectID);
        if (interactionObject != null) {
          _swingController = interactionObject.GetComponent<SwingController>();
        }
        // The blend restarts for any non-"null" ID, even if the object was not found.
        _fromInterpPos = transform.position;
        _interp = 0.0f;
      }
    }
  }
  /// <summary>
  /// Called when "climbOnPlatform" event is received
  /// </summary>
  public void GetClimbOnPlatformSyncEvent(ClimbOnPlatform_SyncEvent syncEvent) {
    if (syncEvent.InteractionObjectID != "null") {
      GameObject interactionObject = GameFlow.GetSceneObject(syncEvent.InteractionObjectID);
      if (interactionObject != null) {
        // Climb state lasts only while climbup plays; UpdateInterpolation drops this reference
        // once another animation is current.
        _climbOnPlatform = interactionObject.GetComponent<Collider>();
        // The offset is relative to the collider's transform position, with z fixed at 0.
        _climbOnColliderOffset.x = syncEvent.ToColliderOffsetX;
        _climbOnColliderOffset.y = syncEvent.ToColliderOffsetY;
        _climbOnColliderOffset.z = 0.0f;
        _fromInterpPos = transform.position;
        _interp = 0.0f;
      }
    }
  }

  /// <summary>
  /// Set action for diving interpolation - for sync only
  /// </summary>
  public void SetChargeAction(ChargeAttackStart_SyncEvent syncEvent) {
    _chargeInfos.Charging = true;
    _chargeInfos.StartTime = syncEvent.TriggerTime;
    _chargeInfos.MaxPos = new Vector2(syncEvent.MaxPosX, syncEvent.MaxPosY);
    _chargeInfos.Velocity = new Vector2(syncEvent.VelocityX, syncEvent.VelocityY);
    // StartPos is the currently drawn position, so the charge starts where the avatar appears.
    _chargeInfos.StartPos = new Vector2(_interpolator.InterPos.x, _interpolator.InterPos.y);
    // A ZoneId of -1 means a free velocity charge; any other value uses the fixed-duration zone
    // blend.
    _chargeInfos.ZoneCharge = syncEvent.ZoneId != -1;

    // Travel time to MaxPos on each axis, taking the slower one; an axis with zero speed counts as
    // 0. Example: 4 units at 8/s in x and 3 units at 3/s in y gives max(0.5, 1) = 1 s.
    float timeX = syncEvent.VelocityX != 0.0f ? Mathf.Abs((syncEvent.MaxPosX - _interpolator.InterPos.x) / syncEvent.VelocityX) : 0.0f;
    float timeY = syncEvent.VelocityY != 0.0f ? Mathf.Abs((syncEvent.MaxPosY - _interpolator.InterPos.y) / syncEvent.VelocityY) : 0.0f;
    _chargeInfos.FixedZoneTime = Mathf.Max(timeX, timeY);
  }

  /// <summary>
  /// Stop diving charge, synchronize position accordingly
  /// </summary>
  public void StopCharge(float clockTime, float posX, float posY) {
    _chargeInfos.Charging = false;

    // Recomputes where a free charge would be at clockTime, using the same extrapolate-then-clamp
    // rule as UpdateInterpolation.
    Vector2 targetOutPos = _chargeInfos.StartPos + (clockTime - _chargeInfos.StartTime) * _chargeInfos.Velocity;
    targetOutPos = ClampPosition(targetOutPos, _chargeInfos.MaxPos, _chargeInfos.Velocity);
    // With instant false, InterPos keeps its value while the target and the transform move.
    SetPosition(new Vector3(targetOutPos.x, targetOutPos.y, _interpolator.TargetedPos.z), false);
  }


  //==============================================================================
  // Private

  private void OnPlayerSlaveInit() {
    // The only place _isPlayerSlave is set; once set it stays set.
    _isPlayerSlave = true;
  }

  /// <summary>
  /// Returm a clamped position from position to targetPosition depending on velocity direction
  /// </summary>
  private Vector3 ClampPosition(Vector3 position, Vector3 targetPosition, Vector3 velocity) {
    // Per axis, positive velocity caps at the target, while zero or negative velocity floors at
    // it. Example: velocity x 2, position 7, target 5 gives 5.
    if (velocity.x > 0.0f) {
      position.x = Mathf.Min(position.x, targetPosition.x);
    } else {
      position.x = Mathf.Max(position.x, targetPosition.x);
    }

    if (velocity.y > 0.0f) {
      position.y = Mathf.Min(position.y, targetPosition.y);
    } else {
      position.y = Mathf.Max(position.y, targetPosition.y);
    }
    return position;
  }

  /// <summary>
  /// Set entity position either instantly or by interpolating next time
  /// </summary>
  private void SetPosition(Vector3 position, bool instant) {
    // Velocity is cleared on every call, instant or not.
    _avatarController.AvatarPhys.VelocityX = 0.0f;
    _avatarController.AvatarPhys.VelocityY = 0.0f;
    _avatarController.AvatarPhys.VelocityZ = 0.0f;

    if (instant) {
      // Stop interpolation
      _interpolator.InterPos.x = position.x;
      _interpolator.InterPos.y = position.y;
      _interpolator.InterPos.z = position.z;
    }

    // Note: position interpolation can only occure from InterPos - not from TargetedPos
    // Because we use "CriticallyDampedSpring" method, we can only use it with TargetedPos as the "fromPosition"
    _interpolator.TargetedPos.x = position.x;
    _interpolator.TargetedPos.y = position.y;
    _interpolator.TargetedPos.z = position.z;

    // The transform moves at once in both modes; instant only decides whether InterPos follows.
    transform.position = position;
  }
}
