using System.Collections.Generic;
using UnityEngine;

// The local player's avatar: holds its State components, moves its CharacterController by AvatarPhys
// every frame and keeps the visual on it.
[RequireComponent(typeof(StateMachine))]
public class PlayerController : AvatarController
{
	public delegate void HurtEventHandler(bool fromEnemy);
	public event HurtEventHandler OnHurtEvent;

	// Seconds after a charge attack ends before a bridge may be crossed.
	public readonly float CHARGE_ATTACK_TO_BRIDGE_DELAY = 0.5f;

	[System.NonSerialized] public float StateChargeAttackOutTime = float.MinValue;
	[System.NonSerialized] public float StartBounceTime;
	[System.NonSerialized] public int DetectionLevel;
	// Closeness (0..1) of each local ambient sound source, written by the sources every frame.
	public Dictionary<LocalAmbientController, float> LocalAmbientCloseScales = new Dictionary<LocalAmbientController, float>();

	public StateIdle StateIdle { get; private set; }
	public StateWalk StateWalk { get; private set; }
	public StateJump StateJump { get; private set; }
	public StateFall StateFall { get; private set; }
	public StateLand StateLand { get; private set; }
	public StateHurt StateHurt { get; private set; }
	public StateKnockBack StateKnockBack { get; private set; }
	public StateBounce StateBounce { get; private set; }
	public StateBouncer StateBouncer { get; private set; }
	public StateActEmote StateActEmote { get; private set; }
	public StateGrapplingHook StateGrapplingHook { get; private set; }
	public StateZipDown StateZipDown { get; private set; }
	public StateChargeAttack StateChargeAttack { get; private set; }
	public StateInLauncher StateInLauncher { get; private set; }
	public StateSwing StateSwing { get; private set; }
	public StateShimmy StateShimmy { get; private set; }
	public StateHold StateHold { get; private set; }
	public StateClimb StateClimb { get; private set; }
	public StateClimbUp StateClimbUp { get; private set; }
	public StateCrawl StateCrawl { get; private set; }
	public StateUse StateUse { get; private set; }
	public StateDash StateDash { get; private set; }

	private StateMachine _sm;
	private PlayerStatus _playerStatus;
	private AvatarSyncEventGenerator _avatarSyncEventGenerator;
	private MovingPlatformClient _movingPlatformClient;
	private CharacterController _characterController;
	private readonly List<TriggerCoopController> _switches = new List<TriggerCoopController>();
	private bool _enable2DPhysicCollision = true;
	private bool _enableTriggerCollision = true;
	private bool _hasForceMove;
	private Vector3 _forceMovePosition;
	private bool _cancelFrameGravity;

	public PlayerStatus PlayerStatus { get { return _playerStatus; } }
	public AvatarSyncEventGenerator AvatarSyncEventGenerator { get { return _avatarSyncEventGenerator; } }
	public bool IsOnSwitch { get { return _switches.Count > 0; } }

	// Off, other bodies do not collide with the avatar (e.g. while flattened by a stomper, or dead); it still stands on the ground.
	public bool Enable2DPhysicCollision
	{
		get { return _enable2DPhysicCollision; }
		set
		{
			_enable2DPhysicCollision = value;
			if (_characterController != null)
				_characterController.detectCollisions = value;
		}
	}

	// Off, the avatar's trigger colliders are disabled, so no trigger reacts to it (e.g. while dead).
	public bool EnableTriggerCollision
	{
		get { return _enableTriggerCollision; }
		set
		{
			_enableTriggerCollision = value;
			foreach (Collider c in GetComponentsInChildren<Collider>())
			{
				if (c.isTrigger)
					c.enabled = value;
			}
		}
	}

	public StateMachine GetSM()
	{
		if (_sm == null)
			_sm = GetComponent<StateMachine>();
		return _sm;
	}

	// The local player's avatar is the game's player object from the moment it is made, its input the game's input.
	protected override void Construct()
	{
		GameFlow.Player = gameObject;
		GameFlow.InputController = GetComponent<InputController>();
	}

	protected override void Init()
	{
		_characterController = GetComponent<CharacterController>();
		_playerStatus = GetComponent<PlayerStatus>();
		_avatarSyncEventGenerator = GetComponent<AvatarSyncEventGenerator>();
		_movingPlatformClient = GetComponent<MovingPlatformClient>();

		StateIdle = GetComponent<StateIdle>();
		StateWalk = GetComponent<StateWalk>();
		StateJump = GetComponent<StateJump>();
		StateFall = GetComponent<StateFall>();
		StateLand = GetComponent<StateLand>();
		StateHurt = GetComponent<StateHurt>();
		StateKnockBack = GetComponent<StateKnockBack>();
		StateBounce = GetComponent<StateBounce>();
		StateBouncer = GetComponent<StateBouncer>();
		StateActEmote = GetComponent<StateActEmote>();
		StateGrapplingHook = GetComponent<StateGrapplingHook>();
		StateZipDown = GetComponent<StateZipDown>();
		StateChargeAttack = GetComponent<StateChargeAttack>();
		StateInLauncher = GetComponent<StateInLauncher>();
		StateSwing = GetComponent<StateSwing>();
		StateShimmy = GetComponent<StateShimmy>();
		StateHold = GetComponent<StateHold>();
		StateClimb = GetComponent<StateClimb>();
		StateClimbUp = GetComponent<StateClimbUp>();
		StateCrawl = GetComponent<StateCrawl>();
		StateUse = GetComponent<StateUse>();
		StateDash = GetComponent<StateDash>();

		ForceDirectionX = 1;
		_matchScaleWithDirectionInX = true;

		GetSM().ChangeState(typeof(StateSpawn));
	}

	// A forced position is reached this frame; velocity still moves the avatar on from there.
	public void SetForceMoveToPosition(Vector3 position)
	{
		_forceMovePosition = position;
		_hasForceMove = true;
	}

	// The vertical velocity is dropped for this frame only.
	public void CancelFrameGravity()
	{
		_cancelFrameGravity = true;
	}

	protected override void HandleMovement(float deltaTime)
	{
		if (_cancelFrameGravity)
		{
			AvatarPhys.VelocityY = 0f;
			_cancelFrameGravity = false;
		}

		vector3 airFlow = AvatarPhys.GetAirFlowVector();
		Vector3 delta = new Vector3((AvatarPhys.VelocityX + airFlow.x) * deltaTime,
		                            (AvatarPhys.VelocityY + airFlow.y) * deltaTime,
		                            AvatarPhys.VelocityZ * deltaTime);
		// On a moving platform the avatar is carried by the platform's own move since the last frame.
		if (_movingPlatformClient != null)
			delta += _movingPlatformClient.GetOnPlatformMovement();
		if (_hasForceMove)
		{
			delta += _forceMovePosition - transform.position;
			_hasForceMove = false;
		}

		if (_characterController == null)
		{
			transform.position += delta;
			return;
		}

		CollisionFlags flags = _characterController.Move(delta);
		AvatarPhys.SetGroundStatus((flags & CollisionFlags.Below) != 0);
		if ((flags & CollisionFlags.Above) != 0 && AvatarPhys.VelocityY > 0f)
			AvatarPhys.VelocityY = 0f;
		// the offset on the platform is taken again from where the avatar got to (or it leaves the platform)
		if (_movingPlatformClient != null)
			_movingPlatformClient.ValidatePlatform();
	}

	// The avatar's moves go out as sync events after each frame's movement, as an enemy's do.
	protected override void UpdateAvatar()
	{
		if (_avatarSyncEventGenerator != null)
			_avatarSyncEventGenerator.GenerateSyncEvents();
	}

	// Ground under the feet decides the friction: ice slides.
	void OnControllerColliderHit(ControllerColliderHit hit)
	{
		if (hit.normal.y > 0.5f && hit.collider != null)
			AvatarPhys.GroundFriction = hit.collider.tag == AvatarPhysic.ICE_COLLISION_TAG ? AvatarPhys.ICE_FRICTION : AvatarPhysic.GROUND_FRICTION;
	}

	protected override void LateUpdateAvatar()
	{
		if (_visual == null || _visual == gameObject)
			return;

		_visual.transform.position = transform.position + _visualOffset;
		if (_monkeyREFMonkey1Node != null)
		{
			_monkeyREFMonkey1Node.transform.localRotation = transform.localRotation;
			_monkeyREFMonkey1Node.transform.localScale = transform.localScale;
		}

		SendMessage("OnVisualUpdate", null, SendMessageOptions.DontRequireReceiver);
	}

	public Vector3 GetVisualPosition()
	{
		return _visual != null ? _visual.transform.position : transform.position;
	}

	public void SetSpawnPoint(int index)
	{
		foreach (SpawnPoint sp in (SpawnPoint[])FindObjectsOfType(typeof(SpawnPoint)))
		{
			if (sp.Index == index)
			{
				CurrentSpawnPoint = sp;
				return;
			}
		}
	}

	public void FireHurtEvent(bool fromEnemy)
	{
		if (OnHurtEvent != null)
			OnHurtEvent(fromEnemy);
	}

	// Sent by co-op switches the player steps on or off.
	void SwitchEnter(TriggerCoopController trigger)
	{
		if (!_switches.Contains(trigger))
			_switches.Add(trigger);
	}

	void SwitchExit(TriggerCoopController trigger)
	{
		_switches.Remove(trigger);
	}
}
