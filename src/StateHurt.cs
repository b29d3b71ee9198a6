/*
 * Handles a character being hit. GoToHurt records the hit time, effect type and source object name
 * as pending values and fires a hurt event right away. ToHurt_Trans then reports true for 0.3
 * seconds so another state can switch here. In promotes the pending values, looks up the source
 * object and picks a reaction: a stomp that pins the character until the stomper's scale ratio
 * reaches 1, a knock-back request, or a generic hurt animation. Execute polls the exit transitions
 * each frame, and Out clears the hit flags and re-enables the 2D collision that a stomp turned
 * off.
 */
using UnityEngine;

[AddComponentMenu("Characters/States/Core/Hurt")]
[RequireComponent(typeof(StateMachine))]
public class StateHurt : State
{
	private AnimationController _animationController = null;
	private AvatarSyncEventGenerator _avatarSyncEventGenerator = null;
	private InterObjStatus _avatarStatus = null;
	private AvatarController _avatarController = null;
	private PlayerController _playerController = null;

	// Calculated properties
	private A2m.Server.ItemEffectType _pendingHurtType = A2m.Server.ItemEffectType.NONE;
	private A2m.Server.ItemEffectType _currentHurtType = A2m.Server.ItemEffectType.NONE;
	private string _prefabFrom = string.Empty;
	private string _pendingPrefabFrom = string.Empty;
	/// <summary>
	/// While true, the idle exit is blocked even after the hurt animation ends. A stomp sets it and
	/// UpdateStomperDamage clears it.
	/// </summary>
	private bool _stayInHurt = false;
	/// <summary>
	/// The idle, dead and zip-down exits wait on this clip. Only the generic paths set it to
	/// "genericHurt"; the stomp and knock-back paths leave it unchanged.
	/// </summary>
	private string _hurtAnim = string.Empty;
	private float _timeHurting = 0.0f;
	/// <summary>
	/// The knock-back damage paths in In set this flag. HurtToKnockBack consumes it on the next
	/// Execute, so the state change comes from Execute rather than from inside In.
	/// </summary>
	private bool _toKnockBack = false;

	/// <summary>
	/// Seconds added to the current time in each re-grab check against the entry time.
	/// </summary>
	private float _timeBeforeReGrab = 0.25f;

	Stomper_Movement _stomperMovement = null;

	/// <summary>
	/// -1 means no recent hit. ToHurt_Trans requires a positive value, so resetting it in In and
	/// Out keeps a stale hit from re-entering this state.
	/// </summary>
	private float _lastHitTime = -1f;

	// Inspector Exposed Properties
	public string AnimationFireHurt;
	public string AnimationGenericHurt;
	public string AnimationStomped;
	public string AnimationStun;

	public bool StayInHurt
	{
		get { return _stayInHurt; }
		set { _stayInHurt = value; }
	}

	public A2m.Server.ItemEffectType CurrentHurtType
	{
		get { return _currentHurtType; }
	}

	/// <summary>
	/// The sibling components are cached before AddAnims runs, because AddAnims needs the animation
	/// controller.
	/// </summary>
	public void Start()
	{
		_avatarStatus = GetComponent<InterObjStatus>();
		_avatarController = GetComponent<AvatarController>();
		_animationController = GetComponent<AnimationController>();
		_avatarSyncEventGenerator = GetComponent<AvatarSyncEventGenerator>();
		_playerController = GetComponent<PlayerController> ();

		AddAnims();
	}

	public override void In()
	{
		_timeHurting = Time.time;
		_lastHitTime = -1f;
		_stayInHurt = false;
		
		// The pending values are promoted and then reset, so the next GoToHurt starts from empty.
		_currentHurtType = _pendingHurtType;

		_prefabFrom = _pendingPrefabFrom;
		_pendingHurtType = A2m.Server.ItemEffectType.NONE;
		_pendingPrefabFrom = string.Empty;

		_stomperMovement = null;

		// The full source name is looked up here, while processHurtEvent cuts it at the first
		// underscore. A missing object falls through to the generic hurt animation.
		GameObject go = GameFlow.GetSceneObject (_prefabFrom);
		if (go != null)
		{
			// A STOMP effect type takes the stomp path even when the source has no
			// StomperController; StomperDamage then receives null and uses a fake stomper
			// movement.
			if (_currentHurtType == A2m.Server.ItemEffectType.STOMP || go.GetComponent<StomperController>() != null)
			{
				StomperDamage(go.GetComponent<StomperController>());
			}
			else if (go.GetComponent<EnemyController>() != null || go.GetComponent<LinearPlatform>() != null)
			{
				DynamicHazardDamage(go);
			}
			else if (go.GetComponent<HazardController>() != null)
			{
				StaticHazardDamage();
			}
			else
			{
				_hurtAnim = "genericHurt";
				_animationController.CrossFade (_hurtAnim, 0.15f);
			}
		}
		else
		{
			_hurtAnim = "genericHurt";
			_animationController.CrossFade (_hurtAnim, 0.15f);
		}

	}

	/// <summary>
	/// The stomp timer updates before the transitions, so a finished stomp releases _stayInHurt in
	/// the same frame. The knock-back request is checked last.
	/// </summary>
	public override void Execute()
	{			
		UpdateStomperDamage ();
		HurtToIdle_Trans();
		HurtToSpawn_Trans();
		HurtToHang_Trans();
		HurtToClimb_Trans();
		HurtToShimmy_Trans();
		HurtToSwing_Trans();
		HurtToZipDown_Trans ();
		HurtToKnockBack();
	}

	/// <summary>
	/// StomperDamage may have disabled collision, so it is re-enabled here. Clearing the hit flags
	/// keeps ToHurt_Trans false until a new GoToHurt.
	/// </summary>
	public override void Out()
	{
		_toKnockBack = false;
		_stayInHurt = false;
		_lastHitTime = -1f;
		_currentHurtType = A2m.Server.ItemEffectType.NONE;
		_playerController.Enable2DPhysicCollision = true;
	}

	private void UpdateStomperDamage()
	{
		if (_stomperMovement != null) 
		{
			// Once the stomper's scale ratio reaches 1 the pin ends, which lets HurtToIdle_Trans
			// fire when _hurtAnim is no longer playing.
			float stompRatio = _stomperMovement.GetStompScaleRatio(Clock.time);
			if (stompRatio >= 1f) 
			{
				_stayInHurt = false;
				_stomperMovement = null;
			}
		}
	}

	private void HurtToKnockBack()
	{
		if(_toKnockBack)
		{
			_toKnockBack = false;
			GetSM().ChangeState(typeof(StateKnockBack));		
		}
	}
	
	private void HurtToIdle_Trans()
	{
		// Leaves only when _hurtAnim has stopped and no stomp holds the character.
		if(!_animationController.IsPlaying(_hurtAnim) && !_stayInHurt)
		{
			GetSM().ChangeState(typeof(StateIdle));
		}
	}
	
	private void HurtToClimb_Trans()
	{
		// Each re-grab exit asks the target state whether it can be entered, together with the
		// entry-time check.
		if( GameFlow.PlayerController.StateClimb &&
		    _timeHurting < Time.time + _timeBeforeReGrab &&
		    GameFlow.PlayerController.StateClimb.ToClimb_Trans() )
		{
			GetSM().ChangeState(typeof(StateClimb));			
		}
	}
	
	private void HurtToSwing_Trans()
	{
		if( GameFlow.PlayerController.StateSwing &&
		    _timeHurting < Time.time + _timeBeforeReGrab && 
		    GameFlow.PlayerController.StateSwing.ToSwing_Trans() )
		{
			GetSM().ChangeState(typeof(StateSwing));			
		}
	}
	
	private void HurtToShimmy_Trans()
	{
		if( GameFlow.PlayerController.StateShimmy &&
		    _timeHurting < Time.time + _timeBeforeReGrab &&
		    GameFlow.PlayerController.StateShimmy.ToShimmy_Trans() )
		{
			GetSM().ChangeState(typeof(StateShimmy));			
		}
	}
	
	private void HurtToHang_Trans()
	{
		if( GameFlow.PlayerController.StateHold &&
			_timeHurting < Time.time + _timeBeforeReGrab &&
			GameFlow.PlayerController.StateHold.ToHang_Trans() )
		{
			GetSM().ChangeState(typeof(StateHold));			
		}
	}
	
	private void HurtToSpawn_Trans()
	{
		// A dead character moves to StateDead once the hurt animation stops.
		if(!_animationController.IsPlaying(_hurtAnim) && _avatarStatus.Dead())
		{
			
			GetSM().ChangeState(typeof(StateDead));	
		}
	}
	
	private void HurtToZipDown_Trans()
	{
		if(!_animationController.IsPlaying(_hurtAnim) &&
		   GameFlow.PlayerController.StateZipDown &&
		   GameFlow.PlayerController.StateZipDown.ToZipDown_Trans() )
		{
			GetSM().ChangeState(typeof(StateZipDown));
		}
	}
	
	/// <summary>
	/// True only within 0.3 s of the last GoToHurt, while alive and not pinned. A hit at t=10.0
	/// gives true at t=10.2 and false at t=10.3. The positive check excludes the -1 reset value.
	/// </summary>
	public bool ToHurt_Trans()
	{
		return (!_avatarStatus.Dead() && !_stayInHurt && (Time.time - _lastHitTime) < 0.3f && _lastHitTime > 0f);			
	}
	
	/// <summary>
	/// Entry point for a hit. It stores the values In will read and fires the hurt event
	/// immediately, before any state change.
	/// </summary>
	public void GoToHurt(string prefabFrom, A2m.Server.ItemEffectType effectType)
	{
		_lastHitTime = Time.time;
		_pendingHurtType = effectType;
		_pendingPrefabFrom = prefabFrom;
		processHurtEvent (prefabFrom);
	}
	
	private void processHurtEvent (string prefabFrom)
	{
		// Only the text before the first underscore is used as the scene object name, so
		// "Spider_3" looks up "Spider". The event flag is true only when that object has an
		// EnemyController.
		string prefabName = prefabFrom;
		if (prefabName.Contains("_"))
			prefabName = prefabName.Split ('_')[0];
		
		GameObject objFrom = GameFlow.GetSceneObject (prefabName); 
		if (objFrom != null)
		{
			EnemyController enemyController = objFrom.GetComponent<EnemyController>();
			GameFlow.PlayerController.FireHurtEvent(enemyController != null ? true : false);
		}
	}
	
	private void AddAnims()
	{
		// The fixed keys used by CrossFade map to the inspector clips. stun loops; the others
		// clamp on their last frame.
		_animationController.AddAnim (AnimationFireHurt, "fireHurt", WrapMode.ClampForever);
		_animationController.AddAnim (AnimationGenericHurt, "genericHurt", WrapMode.ClampForever);
		_animationController.AddAnim (AnimationStomped, "stomped", WrapMode.ClampForever);
		_animationController.AddAnim (AnimationStun, "stun", WrapMode.Loop);
	}
	
	private void StaticHazardDamage()
	{
		// FIRE and BOULDER request knock-back with the fire-hurt clip, and FIRE also emits an
		// on-fire effect event at the character's position. Any other type plays the generic hurt
		// clip.
		if (_currentHurtType == A2m.Server.ItemEffectType.FIRE || _currentHurtType == A2m.Server.ItemEffectType.BOULDER)
		{
			_toKnockBack = true;
			GameFlow.PlayerController.StateKnockBack.OnKnockBack("fireHurt", 1.25f);
		
			if (_currentHurtType == A2m.Server.ItemEffectType.FIRE)
			{
				_avatarSyncEventGenerator.GenerateFXEvent("FX_OnFire", transform.position.x, transform.position.y, true);
			}
		}
		else
		{
			_hurtAnim = "genericHurt";
			_animationController.CrossFade(_hurtAnim, 0.15f); 
		}
		
	}
	
	private void StomperDamage(StomperController stomperController)
	{
		// "stomped" plays in every case. With valid parameters, the real stomper movement drives
		// the pin. With invalid parameters there is only the animation and no pin. With a null
		// controller, a fake movement starts at the current clock time.
		_animationController.CrossFade("stomped", 0.15f);

		if(stomperController != null) 
		{
			if(((Stomper_Movement)stomperController.Movement).ValidParameters)
			{
				_stomperMovement = (Stomper_Movement)stomperController.Movement;
				_stayInHurt = true;
				_avatarController.AvatarPhys.StopVelocity();
				_playerController.Enable2DPhysicCollision = false;
			}
		}
		else
		{
			_stomperMovement = new StomperMovementFake(Clock.time);
			_stayInHurt = true;
			_avatarController.AvatarPhys.StopVelocity();
			_playerController.Enable2DPhysicCollision = false;
		}
	}

	private void DynamicHazardDamage(GameObject prefabFrom)
	{	
		// Knock-back is configured now; the flag makes HurtToKnockBack switch state on the next
		// Execute.
		GameFlow.PlayerController.StateKnockBack.OnKnockBack(prefabFrom, true, 1f);
		_toKnockBack = true;
	}
}
