/*
 * Makes a pet follow a character object (the slave) and drives its movement, facing and state
 * changes. Start needs ItemId and SlaveToFollow set beforehand; it reads ability data, places the
 * pet beside the slave and hands PetAssetsDownloadedCB to a PetBuilder. That callback adds the
 * StateMachine and the pet states, and LateUpdate does nothing until the StateMachine exists.
 * After that, each LateUpdate applies any pending server init, checks whether the slave moved,
 * wanders the pet inside a rectangle that springs after the slave, turns it toward a target angle
 * and updates the state machine. Sync and Event turn network events into state activations and
 * effects.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class PetInformation : MonoBehaviour, IParticleCallbackHandler
{
	/// <summary>
	/// InitPetPosition sets this to the opposite of the slave's facing, so the next
	/// SetSquarePosition call sees a change and builds the rectangle.
	/// </summary>
	private bool _petOnLeftSide = true;
    /// <summary>
    /// While true, UpdatePetPosition moves the pet toward _targetPosition instead of wandering in
    /// the rectangle.
    /// </summary>
    private bool _overridePositioning;
    private bool _overrideRotation;
    private bool _slaveInMovementX;
    private bool _slaveInMovementY;
    private bool _slaveInMovementZ;
    private bool _targetReached = true;

    private float _currentSpeed;
    /// <summary>
    /// Keeps the inspector value of MinDistanceToReachPoint from Start, so the OverridePositioning
    /// setter can restore it after lowering it to 0.01.
    /// </summary>
    private float _minDistanceToReachPoint = 0.1f;
    private float _lastSlaveAngle;
    private float _lookingBackwardAngle;
    private float _lookingForwardAngle;
    private float _lookingLeftAngle;
    private float _lookingRightAngle;
    private float _targetedYRotation;
    private float _defaultSpringStiffness = 250f;
    /// <summary>
    /// The angle asked for before the +90 mirror offset in SetLookingAtAngle; SetXScale reads it to
    /// decide whether to mirror.
    /// </summary>
    private float _lastDemandedAngle;
    /// <summary>
    /// These three carry CalculateRotationValue's state between frames: the current turn's target,
    /// its start angle and the speed last used.
    /// </summary>
    private float _lastTargetedRotValue;
    private float _lastCurrentRotValue;
    private float _lastRotationSpeedValue;
    /// <summary>
    /// Time of the last rectangle switch; SetSquarePosition allows one switch per 0.5 seconds.
    /// </summary>
    private float _lastSquareSwitch;

    /// <summary>
    /// Empty until the download callback, so GetAnimListWithType returns null before then.
    /// </summary>
    private Dictionary<PetAnimInfo.AnimType, List<PetAnimInfo>> _animInfoByName = new Dictionary<PetAnimInfo.AnimType, List<PetAnimInfo>>();
    private GameObject _slaveToFollow;
    private PetStateIdle _petStateIdle;
    /// <summary>
    /// Must be set before Start runs, because Start looks up the ability data with it.
    /// </summary>
    private int _itemId = -1;
    private Rect _squareRectangle = new Rect();
    private SquarePosition _squarePosition;
    private StateMachine _stateMachine;
    /// <summary>
    /// Destination as an offset from _currentSquarePos, not a world position.
    /// </summary>
    private Vector3 _petDestinationInSquare = Vector3.zero;
    private Vector3 _lastSlavePos = Vector3.zero;
    private Vector3 _targetPosition = Vector3.zero;
    /// <summary>
    /// The spring-smoothed follow point; UpdatePetPosition passes it as the first argument to
    /// CriticallyDampedSpring and then reads it as the new point.
    /// </summary>
    private vector3 _currentSquarePos = new vector3(0.0f, 0.0f, 0.0f);
    private PetAbility _petAbility;
    private PetState _abilityState;
    /// <summary>
    /// Server args joined with "!" by OnInitData; held until the next LateUpdate after the
    /// StateMachine exists.
    /// </summary>
    private string _initState;
    private ParticlesController _particlesController;

    public PetAnimationBankInfo.PetPersonality PersonalityType = PetAnimationBankInfo.PetPersonality.Serious;
    public string AnimBankNameGlobal = string.Empty;
    public string AnimBankNameSpecific = string.Empty;
    public string AnimBankNameAbility = string.Empty;
    public string SkinMeshBankName = string.Empty;
    public string SkinMeshName = string.Empty;
    public string VFXBankNameGlobal = string.Empty;
    public string VFXBankNameSpecific = string.Empty;
    public string VFXBankNameAbility = string.Empty;
    public string SFXBankNameGlobal = string.Empty;
    public string SFXBankNameSpecific = string.Empty;
    public string SFXBankNameAbility = string.Empty;
    /// <summary>
    /// Offset rectangle used as is when the slave faces right; otherwise it is mirrored on x. For
    /// (-2, 1, 1.5, 1.5), x spans -2 to -0.5, and the mirrored rectangle spans 0.5 to 2.
    /// </summary>
    public Rect SquareRectangle = new Rect(-2.0f, 1.0f, 1.5f, 1.5f);
    public Rect SquareCrouchRectangle = new Rect(-1.0f, 0.5f, 0.7f, 0.7f);
    /// <summary>
    /// The x value is negated when the slave faces left, so the default -1 puts the pet at -1
    /// facing right and at +1 facing left.
    /// </summary>
    public Vector2 SpawnPos = new Vector2(-1.0f, 1.0f);
    public Vector3 BoxColliderSize = new Vector3(0.75f, 0.75f, 0.75f);
    public float MinSpeed = 0.1f;
    public float MaxSpeed = 1f;
    /// <summary>
    /// Per-second factor: speed is multiplied by SpeedAttenuation^dt, so at 0.9 speed drops by 10%
    /// per second of travel.
    /// </summary>
    public float SpeedAttenuation = 0.9f;
    public float MinDistanceToReachPoint = 0.1f;
    public float MinDistanceForNewDestinationPoint = 0.5f;
    public float SpringStiffness = 100f;
    public float ZOffsetFromMonkey = -1f;
    /// <summary>
    /// Degrees per second; CalculateRotationValue never turns slower than MinRotationRatio times
    /// this, 160 with the defaults.
    /// </summary>
    public float MaxRotationSpeed = 400f;
    public float MinRotationRatio = 0.4f;
    /// <summary>
    /// Tilt added to the side angles while the slave moves on x: right becomes 90 - 45 = 45 and
    /// left becomes 180 + 45 = 225.
    /// </summary>
    public float MovementRotationAngle = 45f;
    public float DistanceForTeleporting = 10f;
    public float MinTimeOfLoopingStandAnim = 5f;
    public float MaxTimeOfLoopingStandAnim = 10f;
    public float AttackFromAboveHeight = 3f;
    /// <summary>
    /// When true, InitPetPosition and UpdatePetRotation return early.
    /// </summary>
    private bool petBattleControlled = false;

    public delegate void OnPetEventHandler(string eventName);
    public event OnPetEventHandler OnPetEvent;

    /// <summary>
    /// Logs the event, then raises OnPetEvent if anything has subscribed.
    /// </summary>
    public void FirePetEvent(string eventName)
	{
        GameFlow.Log("Pet event " + eventName + " of " + name);
        if (OnPetEvent != null)
		{
			OnPetEvent.Invoke(eventName);
		}
    }

    public StateMachine StateMachine { get { return _stateMachine; } }

    public PetAbility PetAbility { get { return _petAbility; } }

    public PetState AbilityState { get { return _abilityState; } }

    public ParticlesController ParticlesController { get { return _particlesController; } }

    /// <summary>
    /// True when the slave moved more than 0.01 on any axis between the last two LateUpdate calls.
    /// </summary>
    public bool SlaveInMovement { get { return _slaveInMovementX || _slaveInMovementY || _slaveInMovementZ; } }

    public bool TargetReached { get { return _targetReached; } }

    public int ItemId { get { return _itemId; } set { _itemId = value; } }

    public GameObject SlaveToFollow { get { return _slaveToFollow; } set { _slaveToFollow = value; } }

    public void SetLookingRight()
    {
        SetLookingAtAngle(_lookingRightAngle);
    }

    public void SetLookingFoward()
    {
        SetLookingAtAngle(_lookingForwardAngle);
    }

    public bool OverrideRotation { set { _overrideRotation = value; } }
    public bool PetBattleControlled { set { petBattleControlled = value; } }

    public enum SquarePosition
    {
        Normal,
        Crouch
    }

    public enum StateSyncType
    {
        Deactivate,
        PetStateCoopSwitch,
        PetStateCoopJump,
        PetStateVanish,
        Ability,
        Unknown
    }

    public enum SyncEventType
    {
        DailyBoost,
        Activation,
        Unknown
    }

    /// <summary>
    /// While overriding, the arrival distance drops to 0.01 so the pet settles close to the target.
    /// </summary>
    public bool OverridePositioning
    {
        set
        {
            _overridePositioning = value;
            MinDistanceToReachPoint = value ? 0.01f : _minDistanceToReachPoint;
        }
    }

    /// <summary>
    /// Vector3.zero means "no target": it clears the override and marks the target reached. Any
    /// other value turns the override on and marks the target not reached.
    /// </summary>
    public Vector3 TargetPosition
    {
        set
        {
            OverridePositioning = value != Vector3.zero;
            _targetReached = value == Vector3.zero;
            _targetPosition = value;
        }
    }

    /// <summary>
    /// Right is 90 and left is 180, so forward is (90 + 180) / 2 = 135 and backward is 180 + 135 =
    /// 315. Expects a PetAbility component on the same object.
    /// </summary>
    private void Start()
    {
        _minDistanceToReachPoint = MinDistanceToReachPoint;

        _lookingRightAngle = 90.0f;
        _lookingLeftAngle = 180.0f;

        _lookingForwardAngle = (_lookingRightAngle + _lookingLeftAngle) / 2f;
        _lookingBackwardAngle = 180.0f + _lookingForwardAngle;
        _petAbility = GetComponent<PetAbility>();
        var abilityProps = GameFlow.PetAbilitiesXML.GetAbilityData(_itemId);
        _petAbility.AbilityParams = abilityProps;
        NotifyHotkey(false);
        InitPetPosition();
        new PetBuilder(gameObject, this, PetAssetsDownloadedCB);
    }

    /// <summary>
    /// On success it adds the StateMachine and the fixed set of pet states, then adds an ability
    /// state whose type name is "PetStateAbility" plus the ability type. If no type has that name,
    /// there is no ability state. It then starts in PetStateSpawn, adds a trigger BoxCollider and
    /// tells the hotkey the download is done. On failure, or in a pet masters arena, the object is
    /// destroyed at once.
    /// </summary>
    private void PetAssetsDownloadedCB(bool success, Dictionary<PetAnimInfo.AnimType, List<PetAnimInfo>> animInfoByName)
    {
        if (success)
        {
            _particlesController = GetComponent<ParticlesController>();
            _stateMachine = gameObject.AddComponent<StateMachine>();
            gameObject.AddComponent<PetStateSpawn>();
            gameObject.AddComponent<PetStateVanish>();
            _petStateIdle = gameObject.AddComponent<PetStateIdle>();
            gameObject.AddComponent<PetStateCoopJump>();
            gameObject.AddComponent<PetStateCoopSwitch>();
            gameObject.AddComponent<PetStateReturnToOwner>();

            if (_petAbility != null)
            {
                var type = Type.GetType("PetStateAbility" + _petAbility.AbilityParams.AbilityType);
                if (type != null)
                {
                    _abilityState = (PetState)gameObject.AddComponent(type);
                }
            }

            _animInfoByName = animInfoByName;
            _stateMachine.ChangeState(typeof(PetStateSpawn));
            // A slave already playing a sleep animation makes the pet start asleep too.
            if (_slaveToFollow != null)
            {
                var ac = _slaveToFollow.GetComponent<AnimationController>();
                if (ac != null && ac.CurrentlyPlayingAnimationName.ToLower().Contains("sleep"))
                {
                    PlayPetSpecialAction("sleep");
                }
            }
            var boxCollider = gameObject.AddComponent<BoxCollider>();
            if (boxCollider != null)
            {
                boxCollider.size = BoxColliderSize;
                boxCollider.isTrigger = true;
            }
            // Only the local player's SlaveController is told to refresh its pet mode.
            if (_slaveToFollow != null && _slaveToFollow.GetComponent<SlaveController>() == GameFlow.SlaveController)
            {
                GameFlow.SlaveController.UpdatePetMode();
            }
            NotifyHotkey(true);

            if (GameFlow.InfoLevel.IsPetMastersArena())
            {
                DestroyImmediate(gameObject);
            }
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }

    /// <summary>
    /// Only acts for the local player's slave, whose pet hotkey sits in HUD slot 4.
    /// </summary>
    private void NotifyHotkey(bool downloadDone)
    {
        if (_slaveToFollow != null && GameFlow.Slave == _slaveToFollow)
        {
            UIPetHotkey uiPetHotkey = GameFlow.HUDWindow.GetUIHotKey(4) as UIPetHotkey;
            if (uiPetHotkey != null)
            {
                uiPetHotkey.PetUpdateDownload(downloadDone);
            }
        }
    }

    /// <summary>
    /// Places the pet at the slave's position plus SpawnPos, facing right at full speed.
    /// SlaveToFollow must be set unless battle control is on.
    /// </summary>
    private void InitPetPosition()
    {
        if(petBattleControlled)
        {
            return;
        }
        _currentSquarePos = new vector3(_slaveToFollow.transform.position.x, _slaveToFollow.transform.position.y, _slaveToFollow.transform.position.z);
        bool lookingRight = _slaveToFollow.transform.localScale.x > 0f;

        var pos = new Vector3(lookingRight ? SpawnPos.x : -SpawnPos.x, SpawnPos.y, ZOffsetFromMonkey);
        _petOnLeftSide = !lookingRight;
        _petDestinationInSquare = pos;
        transform.position = new Vector3(_currentSquarePos.x + pos.x, _currentSquarePos.y + pos.y, _currentSquarePos.z + pos.z);
        _targetedYRotation = _lookingRightAngle;
        _lastDemandedAngle = _lookingRightAngle;
        transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, _lookingRightAngle, transform.localEulerAngles.z);
        _currentSpeed = MaxSpeed;
        SetSquarePosition(_squarePosition);
    }

    /// <summary>
    /// Acts only when at least 0.5 seconds have passed and either the slave's facing or the square
    /// mode has changed. It then rebuilds the rectangle, mirroring it by -xMax, and picks a new
    /// destination.
    /// </summary>
    private void SetSquarePosition(SquarePosition squarePosition)
    {
        if (_slaveToFollow == null)
        {
            return;
        }

        bool lookingRight = _slaveToFollow.transform.localScale.x > 0f;
        if (_lastSquareSwitch + 0.5f < Time.time)
        {
            if (_petOnLeftSide != lookingRight || _squarePosition != squarePosition)
            {
                _lastSquareSwitch = Time.time;
                _petOnLeftSide = lookingRight;
                _squarePosition = squarePosition;
                var rect = _squarePosition == SquarePosition.Crouch ? SquareCrouchRectangle : SquareRectangle;
                _squareRectangle = _petOnLeftSide ? rect : new Rect(-rect.xMax, rect.yMin, rect.width, rect.height);

                SetNewRandomDestination();
            }
        }
    }

    /// <summary>
    /// Frame time is capped at 0.05 seconds, so a long frame moves and turns the pet as if only 50
    /// ms had passed. Pending init runs first, then movement flags, position, rotation and the
    /// state machine, in that order.
    /// </summary>
    private void LateUpdate()
    {
        if (!GameFlow.IsLoadingScreenEnable() && _stateMachine != null)
        {
            if (_initState != null)
            {
                InitFromServer();
                _initState = null;
            }
            float smoothedDeltaTime = Mathf.Min(Time.deltaTime, 0.05f);
            if (_slaveToFollow != null)
            {
                _slaveInMovementX = Mathf.Abs(_slaveToFollow.transform.position.x - _lastSlavePos.x) > 0.01f;
                _slaveInMovementY = Mathf.Abs(_slaveToFollow.transform.position.y - _lastSlavePos.y) > 0.01f;
                _slaveInMovementZ = Mathf.Abs(_slaveToFollow.transform.position.z - _lastSlavePos.z) > 0.01f;
                _lastSlavePos = _slaveToFollow.transform.position;
            }

            UpdatePetPosition(smoothedDeltaTime);
            UpdatePetRotation(smoothedDeltaTime);

            _stateMachine.UpdateSM(true);
            GameGlobals.CharacterInfos.UpdatePetEnergyRegain();
        }
    }

    private void UpdatePetRotation(float smoothedDeltaTime)
    {
        if (petBattleControlled)
        {
            return;
        }
        float newYRotation = transform.localEulerAngles.y;

        // With rotation overridden, the pet keeps turning toward the last target angle but stops
        // following the slave's facing.
        if (!_overrideRotation)
        {
            RotateWhereSlaveIsLooking();
        }

        if (Mathf.Abs(_targetedYRotation - transform.localEulerAngles.y) > 0.01f)
        {
            newYRotation = CalculateRotationValue(_targetedYRotation, transform.localEulerAngles.y, smoothedDeltaTime);
        }

        transform.localEulerAngles = new Vector3(
            transform.localEulerAngles.x,
            newYRotation,
            transform.localEulerAngles.z
        );
    }

    /// <summary>
    /// Turns one step from currentRotValue toward targetedRotValue along the shorter way round.
    /// When the target changes, the start angle is recorded. The speed is (1 - |half - remaining| /
    /// half) * MaxRotationSpeed * total / 180, clamped to [0.4 * max, max], so it peaks halfway
    /// through the turn. For a 90 to 180 turn with defaults, total is 90: at the start the formula
    /// gives 0, clamped to 160; at the midpoint it gives 400 * 90 / 180 = 200.
    /// </summary>
    private float CalculateRotationValue(float targetedRotValue, float currentRotValue, float smoothedDeltaTime)
    {
        float newRotValue = currentRotValue;
        bool forward = targetedRotValue > newRotValue;
        bool forwardedBack = false;

        // On the frame the target changes, the speed may not fall below the last speed. On later
        // frames the stored speed is reset first, so the formula alone decides.
        if (targetedRotValue != _lastTargetedRotValue)
        {
            _lastTargetedRotValue = targetedRotValue;
            _lastCurrentRotValue = currentRotValue;
        }
        else
        {
            _lastRotationSpeedValue = 0f;
        }

        float distFromTargeted = Mathf.Abs(_lastCurrentRotValue - _lastTargetedRotValue);
        // A distance over 180 is measured the other way round, for example 340 becomes 20.
        distFromTargeted = distFromTargeted > 180f ? Mathf.Abs(distFromTargeted - 360f) : distFromTargeted;
        float actRotDist = Mathf.Abs(currentRotValue - _lastTargetedRotValue);
        actRotDist = actRotDist > 180f ? Mathf.Abs(actRotDist - 360f) : actRotDist;
        float newRotationSpeed = (1f - Mathf.Abs(distFromTargeted / 2f - actRotDist) / (distFromTargeted / 2f)) * (MaxRotationSpeed * distFromTargeted / 180f);
        newRotationSpeed = Mathf.Clamp(newRotationSpeed, MinRotationRatio * MaxRotationSpeed, MaxRotationSpeed);

        if (newRotationSpeed < _lastRotationSpeedValue)
        {
            newRotationSpeed = _lastRotationSpeedValue;
        }
        else
        {
            _lastRotationSpeedValue = newRotationSpeed;
        }

        // The direct difference is over 180, so the turn goes the other way through 0/360 and the
        // overshoot tests flip. From 350 to 10 the angle rises 350, 358, 366 (wrapped to 6), then
        // stops at 10.
        if (Mathf.Abs(targetedRotValue - newRotValue) > 180f)
        {
            forward = !forward;
            forwardedBack = true;
        }

        if (forward)
        {
            newRotValue += newRotationSpeed * smoothedDeltaTime;
            if ((newRotValue > targetedRotValue && !forwardedBack) || (newRotValue < targetedRotValue && forwardedBack))
            {
                newRotValue = targetedRotValue;
            }
        }
        else
        {
            newRotValue -= newRotationSpeed * smoothedDeltaTime;
            if ((newRotValue < targetedRotValue && !forwardedBack) || (newRotValue > targetedRotValue && forwardedBack))
            {
                newRotValue = targetedRotValue;
            }
        }

        // Wraps once into 0..360; one step never exceeds 400 * 0.05 = 20 degrees.
        if (newRotValue < 0)
        {
            newRotValue += 360;
        }
        else if (newRotValue > 360)
        {
            newRotValue -= 360;
        }

        return newRotValue;
    }

    /// <summary>
    /// A mirrored pet (x scale at or below 0) gets 90 added, so left 180 becomes 270. The result is
    /// then wrapped into 0..360.
    /// </summary>
    private void SetLookingAtAngle(float angle)
    {
        _lastDemandedAngle = angle;
        if (transform.localScale.x <= 0f)
        {
            angle += 90f;
        }

        if (angle < 0f)
        {
            angle += 360;
        }
        else if (angle > 360)
        {
            angle -= 360;
        }

        _targetedYRotation = angle;
    }

    /// <summary>
    /// Mirrors the pet when the demanded angle is at least 180 and un-mirrors it when it is below
    /// 180. Each flip also turns the y angle by 90 to match the offset in SetLookingAtAngle, and
    /// the target angle is then worked out again for the new scale.
    /// </summary>
    public void SetXScale()
    {
        bool changeScale = _lastDemandedAngle >= 180f;
        if (changeScale && transform.localScale.x >= 0f)
        {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y + 90f, transform.localEulerAngles.z);
        }
        else if (!changeScale && transform.localScale.x <= 0f)
        {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y - 90f, transform.localEulerAngles.z);
        }
        SetLookingAtAngle(_lastDemandedAngle);
    }

    /// <summary>
    /// Acts only when the slave's yaw changed by less than 0.5 degrees since the last frame, so the
    /// pet ignores the slave while it is mid-turn. Yaw from 45 to 135 maps to right, up to 225 to
    /// forward, up to 315 to left, and anything else to backward.
    /// </summary>
    private void RotateWhereSlaveIsLooking()
    {
        if (_slaveToFollow == null)
        {
            return;
        }

        float slaveAngle = _slaveToFollow.transform.localEulerAngles.y;
        if (Mathf.Abs(slaveAngle - _lastSlaveAngle) < 0.5f)
        {
            if (slaveAngle > 45f && slaveAngle < 315f)
            {
                if (slaveAngle <= 135f)
                {
                    SetLookingAtAngle(_lookingRightAngle + (_slaveInMovementX ? -MovementRotationAngle : 0f));
                }
                else if (slaveAngle <= 225f)
                {
                    SetLookingAtAngle(_lookingForwardAngle);
                }
                else
                {
                    SetLookingAtAngle(_lookingLeftAngle + (_slaveInMovementX ? MovementRotationAngle : 0f));
                }
            }
            else
            {
                SetLookingAtAngle(_lookingBackwardAngle);
            }
        }

        _lastSlaveAngle = slaveAngle;
    }

    /// <summary>
    /// Without an override, the follow point springs toward the slave and the pet keeps its offset
    /// from that point while closing a fraction of the gap to its destination. With an override,
    /// the pet itself springs toward the target with stiffness 250.
    /// </summary>
    private void UpdatePetPosition(float smoothedDeltaTime)
    {
        if (_slaveToFollow == null)
        {
            return;
        }

        if (!_overridePositioning)
        {
            SetSquarePosition(_squarePosition);
            Vector3 previousSquarePos = new Vector3(_currentSquarePos.x, _currentSquarePos.y, _currentSquarePos.z);
            AvatarPositionInterpolator.CriticallyDampedSpring(
                _currentSquarePos,
                SpringStiffness,
                new vector3(_currentSquarePos.x, _currentSquarePos.y, _currentSquarePos.z),
                new vector3(_slaveToFollow.transform.position.x, _slaveToFollow.transform.position.y, _slaveToFollow.transform.position.z),
                smoothedDeltaTime
            );

            // The offset is taken from the previous follow point so the spring's movement does not
            // count as the pet's own travel.
            Vector3 petLocalPos = new Vector3(transform.position.x - previousSquarePos.x, transform.position.y - previousSquarePos.y, transform.position.z - previousSquarePos.z);
            if (Vector3.Distance(petLocalPos, _petDestinationInSquare) <= MinDistanceToReachPoint)
            {
                SetNewRandomDestination();
            }
            else
            {
                float newX = (_petDestinationInSquare.x - petLocalPos.x);
                float newY = (_petDestinationInSquare.y - petLocalPos.y);
                float newZ = (_petDestinationInSquare.z - petLocalPos.z);

                // Moves a share of the remaining gap each frame: a gap of 1.0 at speed 1 with dt
                // 0.02 moves 0.02. Speed then decays toward MinSpeed and is clamped to [MinSpeed,
                // MaxSpeed].
                newX *= _currentSpeed * smoothedDeltaTime;
                newY *= _currentSpeed * smoothedDeltaTime;
                newZ *= _currentSpeed * smoothedDeltaTime;

                _currentSpeed *= Mathf.Pow(SpeedAttenuation, smoothedDeltaTime);
                _currentSpeed = Mathf.Clamp(_currentSpeed, MinSpeed, MaxSpeed);

                petLocalPos = new Vector3(petLocalPos.x + newX, petLocalPos.y + newY, petLocalPos.z + newZ);
            }

            transform.position = new Vector3(_currentSquarePos.x + petLocalPos.x, _currentSquarePos.y + petLocalPos.y, _currentSquarePos.z + petLocalPos.z);
        }
        else if (!_targetReached)
        {
            // The follow point is sprung from the pet's own position, so after the override ends
            // the square starts from where the pet stands.
            AvatarPositionInterpolator.CriticallyDampedSpring(_currentSquarePos,
                _defaultSpringStiffness,
                new vector3(transform.position.x, transform.position.y, transform.position.z),
                new vector3(_targetPosition.x, _targetPosition.y, _targetPosition.z),
                smoothedDeltaTime);
            transform.position = new Vector3(_currentSquarePos.x, _currentSquarePos.y, _currentSquarePos.z);
            // The Vector2 conversion drops z, so arrival ignores depth.
            if (Vector2.Distance(transform.position, _targetPosition) <= MinDistanceToReachPoint)
            {
                _targetReached = true;
            }
        }
    }

    private void UnSnapFromMonkey()
    {
        // Turning the override off also restores MinDistanceToReachPoint through the setter.
        OverridePositioning = false;
    }

    /// <summary>
    /// Sets the target directly, not through TargetPosition, so the override flag is left as it is;
    /// the move only happens while positioning is already overridden.
    /// </summary>
    public void SetToCenterPosition()
    {
        if (_slaveToFollow == null)
        {
            return;
        }
        _targetReached = false;
        _targetPosition = _slaveToFollow.transform.position;
        _currentSpeed = MaxSpeed;
    }

    /// <summary>
    /// Makes up to 10 tries to find a point at least MinDistanceForNewDestinationPoint from the old
    /// one. If all 10 fail, the last try is kept. Speed goes back to MaxSpeed either way.
    /// </summary>
    private void SetNewRandomDestination()
    {
        Vector3 pos = new Vector3(_petDestinationInSquare.x, _petDestinationInSquare.y, _petDestinationInSquare.z);
        for (int i = 10; Vector3.Distance(pos, _petDestinationInSquare) < MinDistanceForNewDestinationPoint && i > 0; i--)
        {
            _petDestinationInSquare = new Vector3(
                UnityEngine.Random.Range(_squareRectangle.xMin, _squareRectangle.xMax),
                UnityEngine.Random.Range(_squareRectangle.yMin, _squareRectangle.yMax),
                ZOffsetFromMonkey);
        }
        _currentSpeed = MaxSpeed;
    }

    public List<PetAnimInfo> GetAnimListWithType(PetAnimInfo.AnimType animType)
    {
        return _animInfoByName.ContainsKey(animType) ? _animInfoByName[animType] : null;
    }

    /// <summary>
    /// Each argument is followed by "!", so ["2", "x"] becomes "2!x!". LateUpdate applies it later.
    /// </summary>
    public void OnInitData(List<string> args)
    {
        _initState = string.Empty;
        foreach (string arg in args)
        {
            _initState += arg;
            _initState += "!";
        }
    }

    /// <summary>
    /// Each "!!" pair, as an empty argument would produce, becomes "|" before the split on "!".
    /// With "2!x!" the fields are "2", "x" and "", giving type 2 (PetStateCoopJump) with "x" as its
    /// parameter.
    /// </summary>
    public void InitFromServer()
    {
        _initState = _initState.Replace("!!", "|");
        string[] tmpSplit = _initState.Split('!');
        if (tmpSplit.Length >= 2)
        {
            // A first field that is not a number is ignored.
            int type;
            if (int.TryParse(tmpSplit[0], out type) && type < (int)StateSyncType.Unknown)
            {
                Sync(new PetState_SyncEvent(string.Empty, Clock.time, (StateSyncType)type, tmpSplit[1]));
            }
        }
    }

    /// <summary>
    /// Deactivate ends the current state. Any other type activates the component named like the
    /// enum value, or the ability state for Ability. Parameters are passed only when the event
    /// carries more than 3 data entries. For the local pet, an ability activation also starts the
    /// hotkey cooldown.
    /// </summary>
    public void Sync(PetState_SyncEvent syncEvent)
    {
        var syncType = syncEvent.SyncType;

        if (_stateMachine != null && syncType == StateSyncType.Deactivate)
        {
            var curState = _stateMachine.GetCurrentState() as PetState;
            if (curState != null)
            {
                curState.Deactivate();
            }
        }
        else
        {
            string parameters = syncEvent.EventDataList.Count > 3 ? syncEvent.SyncParams : null;
            PetState state = syncType == StateSyncType.Ability ? _abilityState : GetComponent(syncType.ToString()) as PetState;
            if (state != null)
            {
                state.Activate(parameters);
                if (syncType == StateSyncType.Ability && this == GameFlow.Pet && GameFlow.PlayerStatus != null)
                {
                    (GameFlow.HUDWindow.GetUIHotKey(4) as UIPetHotkey).UsePetAbility(PetAbility.AbilityParams.CooldownTime);
                }
            }
        }
    }

    /// <summary>
    /// Only DailyBoost is handled: an emote, a delayed tutorial check and event, and a download of
    /// the orb bundle whose id is parsed from SyncParams.
    /// </summary>
    public void Event(Pet_SyncEvent syncEvent)
    {
        if (syncEvent.SyncType == SyncEventType.DailyBoost)
        {
            this.StartCoroutine(DailyBoostDone());
            PlayEmote(PetStateIdle.Emotes.MonkeyLevelUp);
            GameFlow.SceneData.AssetBundleDownloadManager.
                StartDownloadOfThisBundle(OnSpawnOrbDownloaded, int.Parse(syncEvent.SyncParams), GameFlow.HUDWindow.TribeOrb, false);
        }
    }

    /// <summary>
    /// Uses the first transform whose name contains "Pelvis", the pet's own included. If none is
    /// found, null is passed as the anchor.
    /// </summary>
    public void PetMode(bool activated)
    {
        if (_particlesController != null)
        {
            Transform[] transfs = GetComponentsInChildren<Transform>();
            Transform pelvis = null;
            foreach (var transf in transfs)
            {
                if (transf.name.Contains("Pelvis"))
                {
                    pelvis = transf;
                    break;
                }
            }
            if (activated)
            {
                _particlesController.PlayParticles(VFXInfo.VFXType.Activated.ToString(), pelvis, -1, Vector3.zero);
            }
            else
            {
                _particlesController.StopParticles(VFXInfo.VFXType.Activated.ToString(), pelvis, -1);
            }
        }
    }

    private IEnumerator DailyBoostDone()
    {
        yield return new WaitForSeconds(3f);
        GameFlow.TutorialTriggerController.CheckAutoTriggeredTutorial(TutorialTriggerController.TutorialTriggerType.OnDailyXPBoost);
        FirePetEvent("DailyBoost");
    }

    /// <summary>
    /// The download data is read as the int amount for the reputation orb.
    /// </summary>
    private void OnSpawnOrbDownloaded(string name, object data)
    {
        if (data != null)
        {
            GameObject orbInstance = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name);
            if (GameFlow.Player != null && orbInstance != null)
            {
                OrbController.StartReputationOrb(GameFlow.Player, transform.position, (int)data);
            }
        }
    }

    /// <summary>
    /// Sets all three axes to one value, so a positive scale also undoes the negative-x mirroring
    /// from SetXScale.
    /// </summary>
    public void AdjustScale(float scale)
    {
        transform.localScale = new Vector3(scale, scale, scale);
    }

    /// <summary>
    /// With a StateMachine, removal goes through PetStateVanish; otherwise the object is destroyed
    /// directly.
    /// </summary>
    public void DestroyPet()
    {
        StopParticles();
        if (_abilityState != null)
        {
            _abilityState.Destroy();
        }
        if (_stateMachine != null)
        {
            _stateMachine.ChangeState(typeof(PetStateVanish));
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void SetPetPosOnPlayer()
    {
        InitPetPosition();
    }

    /// <summary>
    /// Returns 0 when there is no slave to follow.
    /// </summary>
    public float GetDistanceFromPlayer()
    {
        return _slaveToFollow == null ? 0f : Mathf.Abs(Vector3.Distance(_slaveToFollow.transform.position, transform.position));
    }

    private void PlayEmote(PetStateIdle.Emotes emote)
    {
        if (_petStateIdle != null)
        {
            _petStateIdle.PlayEmote(emote);
        }
    }

    private void AdjustSquarePosition(SquarePosition squarePosition)
    {
        SetSquarePosition(squarePosition);
    }

    /// <summary>
    /// Matching is case-insensitive and the first match in order wins. "stomped" counts as hurt
    /// before the stomp test, and "stomp" with "land" is skipped. "Crouch_Attack" selects the
    /// crouch rectangle and the attack emote.
    /// </summary>
    public void PlayPetSpecialAction(string animName)
    {
        var name = animName.ToLower();
        AdjustSquarePosition(name.Contains("crouch") ? SquarePosition.Crouch : SquarePosition.Normal);
        if (name.Contains("sleep"))
        {
            PlayEmote(PetStateIdle.Emotes.MonkeySleep);
        }
        else if (name.Contains("hurt") || name.Contains("death") || name.Contains("stomped") || name.Contains("knockback"))
        {
            PlayEmote(PetStateIdle.Emotes.MonkeyHurt);
        }
        else if (name.Contains("stomp") && !name.Contains("land"))
        {
            PlayEmote(PetStateIdle.Emotes.MonkeySuperStomp);
        }
        else if (name.Contains("shot") || name.Contains("attack") || name.Contains("throw") || name.Contains("snakestaff") || name.Contains("zotanfist") || name.Contains("spitball"))
        {
            PlayEmote(PetStateIdle.Emotes.MonkeyAttack);
        }
        else if (name.Contains("levelup"))
        {
            PlayEmote(PetStateIdle.Emotes.MonkeyLevelUp);
        }
        else if (name.Contains("victory"))
        {
            PlayEmote(PetStateIdle.Emotes.DraraRexCompleted);
        }
        else if (name.Contains("petfeeding"))
        {
            PlayEmote(PetStateIdle.Emotes.PetFeeding);
        }
        else if (name.Contains("outofenergy"))
        {
            PlayEmote(PetStateIdle.Emotes.PetLowEnergy);
        }
        else
        {
            PlayEmote(PetStateIdle.Emotes.NONE);
        }
    }

    public void StopParticles()
    {
        if (_abilityState != null)
        {
            _abilityState.StopFx();
        }
    }

    /// <summary>
    /// Returns false when there is no ability state to handle the effect.
    /// </summary>
    public bool HandleParticleCallback(string fxName, bool play)
    {
        var handled = false;

        if (_abilityState != null)
        {
            handled = _abilityState.HandleFx(fxName, play);
        }

        return handled;
    }
}
