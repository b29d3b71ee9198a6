/*
 * Moves the player along z between the front plane and the back plane. The trigger callbacks track
 * whether the avatar is inside a BridgeDetector and which camera mode it asks for. Update sets
 * _bridgeColliderInteraction when the D-pad points toward the other plane, and other states read
 * that through ToBridge_Trans. Execute moves z at 12 units per second toward 20 or 0, turns the
 * avatar to face the direction of travel and asks for StateIdle once it arrives. Out flips the
 * plane flag, updates the HUD and the colliders, fires the plane-change event and restores physics
 * and the camera.
 */
using UnityEngine;


using A2m.Server;

[AddComponentMenu("Characters/States/Core/CrossBridge")]
[RequireComponent(typeof(StateMachine))]
public class StateCrossBridge : State
{
    private static bool _debugging = false;

    AnimationController _animationController;
    AvatarController _avatarController;

    /// <summary>
    /// Facing saved in In and restored in Out; it is forced to 0 while crossing.
    /// </summary>
    int _prevDirectionX;
    float _targetRotationY;
	bool _bridgeColliderInteraction;
	bool _inBridgeDetector;
	/// <summary>
	/// Last time a detector trigger reported contact. Update treats more than five frame durations
	/// without contact as having left.
	/// </summary>
	float _lastBridgeCollisionTime = -1;
    FollowCamDefines.FollowCamModes _followCamMode = FollowCamDefines.FollowCamModes.CrossBridge;

    public float TargetRotationY
    {
        get { return _targetRotationY; }
    }

	public bool InBridgeDetector
	{
		get { return _inBridgeDetector; /* Collider StayEvent handler */ }
	}

    public void Start()
    {
        _animationController = GetComponent<AnimationController>();
        _avatarController    = GetComponent<AvatarController>();
    }

    private void Update()
    {
		// Five frame durations is about 0.083 s at 60 fps. Without a refresh from OnTriggerStay in
		// that time, both flags clear.
		if(_inBridgeDetector && (Time.time - _lastBridgeCollisionTime > 5 * Time.deltaTime))
		{
			_inBridgeDetector = false;
			_bridgeColliderInteraction = false;
		}

        if (_inBridgeDetector && GameFlow.InputController && GameFlow.PlayerStatus )
        {
            // Requests the crossing for down on the back plane or up on the front plane, meaning a
            // press toward the other plane. There is a 0.1 dead zone.
            if ( ( GameFlow.InputController.GetDPad().y < -0.1f &&  GameFlow.PlayerStatus.IsOnBackPlane()) 
                || (GameFlow.InputController.GetDPad().y > 0.1f  && ! GameFlow.PlayerStatus.IsOnBackPlane()))
            {
                _bridgeColliderInteraction = true;
            }
        }

    }

    public override void In()
    {
        // The argument is the negation of the current plane, so the colliders of the destination
        // plane are the ones activated.
        GameFlow.SceneBuilder.OnChangePlaneActivateColliders(! GameFlow.PlayerStatus.OnBackPlane);

        _prevDirectionX = _avatarController.ForceDirectionX;
        _avatarController.ForceDirectionX = 0;
        _avatarController.AvatarPhys.IsGravityEnabled = false;
        _avatarController.AvatarPhys.IsAirFlowEnabled = false;

        _animationController.CrossFade("walk", 0.15f);

        if (GameFlow.CameraManager)
        {
            // The camera setting is keyed by this component, and Out removes it by the same key.
            GameFlow.CameraManager.GetFollowCam().SetCamSetting(_followCamMode, FollowCamDefines.FollowCamPriority.Lowest, transform, 0.5f, this);
        }

        if (_debugging)
        {
            GameFlow.LogWarning("======> CrossBridge IN: _prevDirectionX=" + _prevDirectionX + ", anim=" 
                                + _animationController.CurrentAnimationDebug + ", is on back?" + GameFlow.PlayerStatus.IsOnBackPlane());
        }

		GameFlow.PlayerStatus.CrossingBridge = true;
    }

    public override void Execute()
    {
        float speedPositionZ = 10.0f;
        float verticalSpeed = 12.0f;
        float targetZ = 0.0f;
        Vector3 currentPosition = transform.position;
        float direction = 1.0f;

        // From the front plane the target z is 20 with positive motion; from the back plane the
        // target is 0 with negative motion.
        if (!GameFlow.PlayerStatus.IsOnBackPlane()) 
        {
            targetZ = 20.0f;
            direction = 1.0f;

            if(_debugging)
            {
                GameFlow.Log("targetZ = 20.0f");
            }
        }
        else
        {
            direction = -1.0f;

            if(_debugging)
            {
                GameFlow.Log("targetZ = 0.0f");
            }
        }

        // At 12 units per second, crossing from 0 to 20 takes about 1.67 s.
        currentPosition.z += direction * verticalSpeed * Time.deltaTime;

        // On overshoot, z is clamped to the target and StateIdle is requested, but the clamped
        // position is still written below this frame.
        if (currentPosition.z > targetZ && direction > 0.0f || currentPosition.z < targetZ && direction < 0.0f)
        {
            currentPosition.z = targetZ;
            GetSM().ChangeState(typeof(StateIdle));
        }

        _avatarController.AvatarPhys.StopVelocity();
        transform.position = currentPosition;

        if (! GameFlow.PlayerStatus.IsOnBackPlane())
        {
            _targetRotationY = 0.0f;
            // The slerp factor of deltaTime × 10 eases the rotation toward 0 or 180 degrees, and
            // _targetRotationY exposes the goal.
            transform.localRotation = Quaternion.Slerp(transform.localRotation, Quaternion.Euler(new Vector3(0, 0, 0)), Time.deltaTime * speedPositionZ);
        }
        else
        {
            _targetRotationY = 180.0f;
            transform.localRotation = Quaternion.Slerp(transform.localRotation, Quaternion.Euler(new Vector3(0, 180, 0)), Time.deltaTime * speedPositionZ); 
        }

        if (_debugging)
        {
            GameFlow.LogWarning(" <=====> CrossBridge Execute: _prevDirectionX=" + _prevDirectionX + ", anim=" 
                                + _animationController.CurrentAnimationDebug + ", is on back?" + GameFlow.PlayerStatus.IsOnBackPlane() 
                                + "player z=" + currentPosition.z);
        }
    }

    public override void Out()
    {
        _inBridgeDetector = false;
        _bridgeColliderInteraction = false;

        GameFlow.PlayerStatus.CrossingBridge = false;
        // OnBackPlane flips only here, after the crossing. FireChangePlane then receives 1 for the
        // back plane and 0 for the front.
        GameFlow.PlayerStatus.OnBackPlane = ! GameFlow.PlayerStatus.OnBackPlane;

        GameFlow.HUDWindow.InGameUIPlane1.SetDisplay(GameFlow.PlayerStatus.OnBackPlane);
        GameFlow.HUDWindow.InGameUIPlane0.SetDisplay(!GameFlow.PlayerStatus.OnBackPlane);
        
        GameFlow.FireChangePlane(GameFlow.PlayerStatus.OnBackPlane ? 1 : 0 );

        _avatarController.AvatarPhys.IsGravityEnabled = true;
        _avatarController.AvatarPhys.IsAirFlowEnabled = true;
        _avatarController.ForceDirectionX = _prevDirectionX;

        if (GameFlow.CameraManager)
        {
            GameFlow.CameraManager.RemoveFollowCamInfo(this);
        }

        if (_debugging)
        {
            GameFlow.LogWarning(" <====== CrossBridge OUT: _prevDirectionX=" + _prevDirectionX + ", anim=" 
                                + _animationController.CurrentAnimationDebug + ", is on back?" + GameFlow.PlayerStatus.IsOnBackPlane());
        }

    }

    #region Transitions
	
	public bool ToBridge_Trans()
    {
		return _bridgeColliderInteraction;
    }

    #endregion

    void OnTriggerEnter(Collider hit)
    {
        BridgeDetector bridgeDetector = hit.GetComponent<BridgeDetector>();
        if (bridgeDetector)
        {
			// The bridge is found by its ID string. Its BridgeInfo supplies the camera mode;
			// otherwise the previous mode stays.
			GameObject bridge = GameFlow.GetSceneObject(bridgeDetector.AssociatedBridgeObjectID.ToString());
			if(bridge != null)
			{
				_followCamMode = bridge.GetComponent<BridgeInfo>().FollowCamMode;
			}

			_inBridgeDetector = true;
			_lastBridgeCollisionTime = Time.time;
        }
    }

	void OnTriggerStay(Collider hit)
	{
		// Stay reuses the enter logic so the contact timestamp is refreshed on every step inside
		// the detector.
		OnTriggerEnter(hit);
	}

	void OnTriggerExit(Collider hit)
	{
		BridgeDetector bridgeDetector = hit.GetComponent<BridgeDetector>();
		if(bridgeDetector)
        {
            // Leaving the detector resets the camera mode to the default CrossBridge and clears
            // both flags.
            _followCamMode = FollowCamDefines.FollowCamModes.CrossBridge;
			_inBridgeDetector = false;
			_bridgeColliderInteraction = false;

        }
	}
}
