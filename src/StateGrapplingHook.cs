/*
 * Drives the player's grappling-hook state. On entry it picks a fire animation and deploy mode
 * from where the chosen hook point sits relative to the player. Once that animation stops playing,
 * it deploys the rope through GrapplingHookUtility, which owns the swing status and motion. The
 * trigger callbacks keep _hook pointing at a usable hook, and In copies it to _usingHook for the
 * whole stay in the state. Execute scrubs the swing animations to the utility's move ratio and
 * checks the exits, while OnLateUpdate pins the rope to the left hand, deploys it, feeds d-pad
 * input to the utility and tracks swing direction. Out retracts the rope and restores gravity; the
 * rope visual is hidden there if it never fired, otherwise later, once the utility reports
 * inactive.
 */
using FollowCamDefines;
using UnityEngine;

//
// Represents the state where the player is shooting a grappling hook.
//
[AddComponentMenu("Characters/States/Core/GrapplingHook")]
[RequireComponent(typeof(StateMachine))]
// Requires that the StateMachine component exists.
public class StateGrapplingHook : State
{
	// Animations.
	public string AnimationIdle;
	public string AnimationSmallSwing;
	public string AnimationFullSwing;
	public string AnimationGroundFireAngle;
	public string AnimationGroundFireTop;
	public string AnimationGroundFireFront;
	public string AnimationAirFireAngle;
	public string AnimationAirFireTop;

	// Prefabs.
	public GameObject GrapplingHookPrefab;

	// Grappling hook objects & settings.
	private GrapplingHookUtility _grapplingHookUtility;
	/// <summary>
	/// Key of the fire animation chosen in In; OnLateUpdate deploys the rope once this animation is
	/// no longer playing.
	/// </summary>
	private string _fireAnim;
	/// <summary>
	/// Set once the rope has been deployed for this entry and cleared by In; it decides whether Out
	/// or OnLateUpdate hides the rope visual.
	/// </summary>
	private bool _fired = false;
	/// <summary>
	/// Seconds that observed horizontal movement has disagreed with DirSign; past 0.25 the sign
	/// flips and this goes back to zero.
	/// </summary>
	private float _dirSignShiftDelay = 0.0f;
	/// <summary>
	/// Swing direction as a sign, seeded from the avatar's facing on entry and when the swing goes
	/// idle, otherwise following actual horizontal movement after the delay above.
	/// </summary>
	[System.NonSerialized]
	public float DirSign = 1.0f;
    private AvatarController _avatarController;
    /// <summary>
    /// Passed to the utility on deploy: -1 when entering from climb-up, 1 when the hook point is
    /// almost straight above or below the body, 0 otherwise.
    /// </summary>
    private int _deployMode = 0;
	/// <summary>
	/// True while the rope object is shown; while set, OnLateUpdate and OnVisualUpdate keep the
	/// rope on the left hand.
	/// </summary>
	[System.NonSerialized]
	public bool GrapplingHookEnabled = false;

	/// <summary>
	/// Horizontal speed for a jump off the rope, set by Execute from swing strength: 2 when nearly
	/// still, 3 for a small swing, 5 for a full swing; the private copy below is the value restored
	/// on entry.
	/// </summary>
	[System.NonSerialized]
	public float GrapplingHookJumpHorizontalVelocity = 5.0f;
	private float _grapplingHookJumpHorizontalVelocity = 5.0f;

	/// <summary>
	/// Lets GrabWithGrapplingHook notify a co-op trigger only once per entry; cleared on that hit
	/// and set again in In.
	/// </summary>
	private bool _canGrabWithGrapplingHook = true;

	/// <summary>
	/// Name of the grappling-hook inventory object, cached when the rope is enabled so later
	/// disable and resend events reuse it.
	/// </summary>
	private string _gadgetPrefabName = null;

	// Component links.
	private AnimationController _animationController;
	private InputController _inputController;
	private CustomAvatarController _customAvatarController;
	private AvatarSyncEventGenerator _avatarSyncEventGenerator;

	private GameObject _grapplingHookObj;

	/// <summary>
	/// _hook is the candidate chosen by trigger contact and can change at any time; _usingHook is
	/// fixed for the current entry and cleared in Out.
	/// </summary>
	private Hook _hook;
	private Hook _usingHook;

	/// <summary>
	/// True while touching a hook child named Hook, which gates climbing up and down.
	/// </summary>
	private bool _contactWithClimbUpCollider = false;

    public void Start()
    {
		_inputController = GetComponent<InputController>();
		_animationController = GetComponent<AnimationController>();
        _avatarController = GetComponent<AvatarController>();
        _customAvatarController = _avatarController.GetVisual().GetComponent<CustomAvatarController>();
		
		_grapplingHookUtility = new GrapplingHookUtility();

		_avatarSyncEventGenerator = GetComponent<AvatarSyncEventGenerator>();

		// One rope object is made per component and reused for every entry; it starts at the
		// origin until OnLateUpdate moves it to the hand.
		_grapplingHookObj = (GameObject)Instantiate(GrapplingHookPrefab, Vector3.zero, Quaternion.identity);

		AddAnims();
    }

    public override void In()
    {
        Vector2 dPad = _inputController.GetDPad();
		
		// _hook must be set on entry, since the hook point is read straight away.
		_usingHook = _hook;
		PlayerController playerController = GetComponent<PlayerController>();
		// Turns the player toward the hook point horizontally; a hook point 3 units to the left
		// gives -1, and one directly above gives 1, because Mathf.Sign of zero is 1.
		playerController.ForceDirectionX = (int)Mathf.Sign(_usingHook.HookPoint.position.x - playerController.transform.position.x);

        _canGrabWithGrapplingHook = true;

        _deployMode = 0;
		_fired = false;
		_dirSignShiftDelay = 0.0f;
		DirSign = _avatarController.ForceDirectionX;
		GrapplingHookJumpHorizontalVelocity = _grapplingHookJumpHorizontalVelocity;

        EnableGrapplingHook(true);

		// Coming from climb-up, the top fire animation is used with deploy mode -1 and is jumped
		// to its last frame below.
		if (GetSM().GetLastState() == GameFlow.PlayerController.StateClimbUp)
		{
			_deployMode= -1;
			_fireAnim = "ghgroundfiretop";
		}
		else
		{
            if (_avatarController.AvatarPhys.IsOnGround == true)
			{
                // Direction from the hook point to a body point 0.9 above the origin; its dot with
                // straight down is 1 when the hook is directly overhead. 1 - |dot| under 0.075
                // means within about 22 degrees of vertical, so overhead picks top fire, while a
                // 45 degree hook gives about 0.29 and does not.
                Vector3 playerToHookPoint = (transform.position + new Vector3(0.0f, 0.9f, 0.0f)) - _usingHook.HookPoint.position;
				playerToHookPoint.Normalize();

				float dot = Vector3.Dot(playerToHookPoint, new Vector3(0.0f, -1.0f, 0.0f));

				// Make it top fire?
				if (1.0f - Mathf.Abs(dot) < 0.075f)
				{
                    _deployMode = 1;
					_fireAnim = "ghgroundfiretop";
				}
                else
                {
                    // Front fire needs the d-pad pushed horizontally toward the facing side; no
                    // horizontal input, or input away from the facing, falls back to the angled
                    // throw.
                    if (dPad.x != 0.0f && Mathf.Sign(dPad.x) == Mathf.Sign(_avatarController.ForceDirectionX))
                    {
                        _fireAnim = "ghgroundfirefront";
                    }
                    else
                    {
                        _fireAnim = "ghgroundfireangle";
                    }
                }
			}
			else
			{
                // Same vertical test as on the ground, but in the air there is no front variant.
                Vector3 playerToHookPoint = (transform.position + new Vector3(0.0f, 0.9f, 0.0f))- _usingHook.HookPoint.position;
				playerToHookPoint.Normalize();

				float dot = Vector3.Dot(playerToHookPoint, new Vector3(0.0f, -1.0f, 0.0f));
				
				// Make it top fire?
				if (1.0f - Mathf.Abs(dot) < 0.075f)
				{
                    _deployMode = 1;
					_fireAnim = "ghairfiretop";
				}
				else
				{
					_fireAnim = "ghairfireangle";
				}
			}
		}

		_animationController.CrossFade(_fireAnim, 0.2f);

		// Setting the time to the clip length puts it at its last frame right away.
		if (_deployMode == -1)
			_animationController.SetTime(_fireAnim, _animationController.GetLength(_fireAnim));
    }

    public override void Execute()
    {
		// Only the swing status drives animation here; before deploy, the fire animation started
		// in In keeps playing.
		if (_grapplingHookUtility.CurrentStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_SWING)
		{
			// Angular acceleration under 1 counts as hanging still: the idle loop plays, the
			// jump-off speed drops to 2 and DirSign snaps back to the facing.
			if (_grapplingHookUtility.GetAngularAcceleration() < 1.0f)
			{
				if (_animationController.IsPlaying("ghidle") == false)
				{
					_animationController.CrossFade("ghidle", 0.2f);

					GrapplingHookJumpHorizontalVelocity = 2.0f;
					DirSign = _avatarController.ForceDirectionX;
				}
			}
			else
			{
				// Swing clips are scrubbed by hand so the pose follows the rope; for example, a 2
				// second clip with move ratio 0.25 is set to 0.5 seconds.
				float ratio = _grapplingHookUtility.GetMoveRatio();
				string anim = "ghfullswing";

				GrapplingHookJumpHorizontalVelocity = _grapplingHookJumpHorizontalVelocity;
				// Below 6 the swing counts as small, with the small-swing clip and a jump speed of
				// 3; from 6 up it is a full swing with 5.
				if (_grapplingHookUtility.GetAngularAcceleration() < 6.0f)
				{
					anim = "ghsmallswing";
					GrapplingHookJumpHorizontalVelocity = 3.0f;
				}
                else
                {
                    GrapplingHookJumpHorizontalVelocity = 5.0f;
                }
				
				// Speed is zeroed when the clip is started, so only SetTime moves it.
				if (_animationController.IsPlaying(anim) == false)
				{
					_animationController.CrossFade(anim, 0.2f);
                    _animationController.SetSpeed(anim, 0.0f);
				}

				float length = _animationController.GetLength(anim);
				float time = length*ratio;
				
				_animationController.SetTime(anim, time);
			}
		}

		// Jump is checked before climb-up, so a Jump press during a swing is tested against the
		// jump exit first.
		GrapplingHookToJump_Trans();
        GrapplingHookToClimbUp_Trans();
        GrapplingHookToIdle_Trans();
		GrapplingHookToFall_Trans();
        GrapplingHookToHurt_Trans();
        GrapplingHookToKnockBack_Trans();
    }

    /// <summary>
    /// Runs each frame, and returns early if Start has not yet created the utility.
    /// </summary>
    private void OnLateUpdate()
	{
		if (_grapplingHookUtility == null)
			return;

		if (GrapplingHookEnabled == true)
		{
			Vector3 pos = _customAvatarController.LeftHandJoint.position;
			pos.z = transform.position.z;
			_grapplingHookObj.transform.position = pos;
			_grapplingHookObj.transform.rotation = _customAvatarController.LeftHandJoint.rotation;
		}

		// Until deploy, the rope end stays at the hand, so the rope has no length during the fire
		// animation.
		if(GetSM().GetCurrentState() == this && _fired == false)
		{
			GrapplingHookController ghController = _grapplingHookObj.GetComponent<GrapplingHookController>();
			
			ghController.EndTransform.position = _customAvatarController.LeftHandJoint.position;

			if(_animationController.IsPlaying(_fireAnim) == false)
			{
                PlayerController playerController = GetComponent<PlayerController>();
                playerController.ForceDirectionX = (int)Mathf.Sign(_usingHook.HookPoint.position.x - playerController.transform.position.x);

				_fired = true;

				// For the Deploy call only, the start transform is shifted in x and y by the
				// offset between the visual and physical positions, then shifted back, so the rope
				// launches from where the body is drawn.
				Vector3 visualDelta = playerController.GetVisualPosition() - transform.position;
				visualDelta.z = 0.0f;
				ghController.StartTransform.position += visualDelta;
                _grapplingHookUtility.Deploy(base.gameObject, _grapplingHookObj, 
                        ghController.StartTransform, ghController.EndTransform, _avatarController.AvatarPhys.IsOnGround, _deployMode, transform.position.z, _usingHook.HookPoint.position);
				ghController.StartTransform.position -= visualDelta;
			}
		}
		
		// During a swing the utility's Update moves the player, as the position check below
		// measures, so body velocity is zeroed and gravity is off every frame; Out turns gravity
		// back on.
		if (GetSM().GetCurrentState() == this && _grapplingHookUtility.CurrentStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_SWING)
		{
            _usingHook.PlayAnimationHook(true);
			_avatarController.AvatarPhys.StopVelocity();
			_avatarController.AvatarPhys.IsGravityEnabled = false;
		}

		if (_grapplingHookUtility.CurrentStatus != GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_INACTIVE)
		{
			Vector3 oldPos = transform.position;
			float dPadX = _inputController.GetDPad().x;
			float dPadY = _inputController.GetDPad().y;
			_grapplingHookUtility.Update(dPadX, dPadY);

			if (_animationController.IsPlaying("ghidle") == false)
			{
				// Moves of 0.01 or less are ignored; a different sign must add up to more than
				// 0.25 seconds over the frames where it differs before DirSign flips.
				if (Mathf.Abs(transform.position.x - oldPos.x) > 0.01f)
				{
					float newDirSign = Mathf.Sign(transform.position.x - oldPos.x);
					if (newDirSign != DirSign)
					{
						// Delay before I change the direction of the swing.
						_dirSignShiftDelay += Time.deltaTime;
						if (_dirSignShiftDelay > 0.25f)
						{
							_dirSignShiftDelay = 0.0f;
							DirSign = newDirSign;
						}
					}
				}
			}
		}

		// After Out, this hides a rope that had fired, once the utility reports it fully inactive.
		if (GrapplingHookEnabled == true && _fired == true && _grapplingHookUtility.CurrentStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_INACTIVE)
		{
			EnableGrapplingHook(false);
		}
	}

	/// <summary>
	/// While shown, keeps the rope on the hand and its end on the hook point; with no hook in use,
	/// the end stays where it was.
	/// </summary>
	private void OnVisualUpdate()
	{
		if (GrapplingHookEnabled == true)
		{
			GrapplingHookController ghController = _grapplingHookObj.GetComponent<GrapplingHookController>();

			Vector3 endPos = ghController.EndTransform.position;

            if(_usingHook != null)
            endPos = _usingHook.HookPoint.position;

			Vector3 pos = _customAvatarController.LeftHandJoint.position;
			pos.z = transform.position.z;
			_grapplingHookObj.transform.position = pos;
			_grapplingHookObj.transform.rotation = _customAvatarController.LeftHandJoint.rotation;

			ghController.EndTransform.position = endPos;
		}
	}

    /// <summary>
    /// A rope that has fired is retracted unless it is already retracting or inactive, and it stays
    /// visible until OnLateUpdate sees it inactive.
    /// </summary>
    public override void Out()
    {
        if (_fired == false)
            EnableGrapplingHook(false);

        if (_grapplingHookUtility.CurrentStatus != GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_INACTIVE
                && _grapplingHookUtility.CurrentStatus != GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_RETRACT)
            _grapplingHookUtility.Retract();

		_avatarController.AvatarPhys.IsGravityEnabled = true;
        // Stops the hook's animation and releases the hook for this entry; _hook is left to the
        // trigger callbacks.
        _usingHook.PlayAnimationHook(false);
		_usingHook = null;
    }

	//
	// Transitions.
	//
	public bool CanGrapplingHook()
	{
        // Tests from a body point 0.9 above the origin: allowed only with the rope inactive and a
        // candidate hook that accepts that point with the false flag.
        Vector3 playerBody = transform.position;
        playerBody.y += 0.9f;
        if (_grapplingHookUtility.CurrentStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_INACTIVE && _hook != null && _hook.CanHookOn(playerBody, false) == true)
		{
			return true;
		}
		
		return false;
	}

	private void GrapplingHookToIdle_Trans()
	{
        // Reaching ground while the rope retracts ends in idle; the same status in the air goes to
        // fall.
        if (_avatarController.AvatarPhys.IsOnGround == true
                && _grapplingHookUtility.CurrentStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_RETRACT)
        {
			GetSM().ChangeState(typeof(StateIdle));
		}
	}
	private void GrapplingHookToJump_Trans()
	{
		if (_inputController.HasBeenPressed("Jump") == true
                && _grapplingHookUtility.CurrentStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_SWING)
		{
			// Holding down while pressing Jump drops into fall instead of jumping.
			if (_inputController.GetDPad().y < 0.0f)
			{
				GetSM().ChangeState(typeof(StateFall));
			}
			else
			{
				GetSM().ChangeState(typeof(StateJump));
			}
		}
	}
	
	private void GrapplingHookToClimbUp_Trans()
	{
        // Either Jump or the interaction input can climb up, but only during a swing when the
        // utility reports IsAtTop and CanClimbUp passes.
        if (_inputController.HasBeenPressed("Jump") == true || IsGrapplingHookUsed())
        {
            if (_grapplingHookUtility.CurrentStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_SWING
                    && _grapplingHookUtility.IsAtTop() == true
                    && CanClimbUp() == true)
            {
                GetSM().ChangeState(typeof(StateClimbUp));
            }
        }
    }

	private void GrapplingHookToFall_Trans()
	{
		if (_avatarController.AvatarPhys.IsOnGround == false
                && _grapplingHookUtility.CurrentStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_RETRACT)
		{
			GetSM().ChangeState(typeof(StateFall));
		}
	}

	private void GrapplingHookToHurt_Trans()
    {
        if (GameFlow.PlayerController.StateHurt != null && GameFlow.PlayerController.StateHurt.ToHurt_Trans() )
        {
            GetSM().ChangeState(typeof(StateHurt));
        }
    }

    private void GrapplingHookToKnockBack_Trans()
    {
        if ( GameFlow.PlayerController.StateKnockBack != null && GameFlow.PlayerController.StateKnockBack.ToKnockBack_Trans() )
        {
            GetSM().ChangeState(typeof(StateKnockBack));
        }
    }

    /// <summary>
    /// Enabling looks up the grappling-hook item and caches its name, while disabling reuses the
    /// cached name; either way the use-gadget event is sent and the flag is set.
    /// </summary>
    private void EnableGrapplingHook(bool enable)
    {
        if (enable)
        {
            GameObject gadgetObj = GameFlow.InventoryManager.GetItemFromInventory("ABIL_GrapplingHook01");
            _gadgetPrefabName = gadgetObj.name;
        }

        _avatarSyncEventGenerator.GenerateUseGadgetEvent(_gadgetPrefabName, enable, "none");
        GrapplingHookEnabled = enable;
    }
	
	private void OnContactIn()
	{
		// Collisions count only during a swing while this state is active.
		if (GetSM().GetCurrentState() == this && _grapplingHookUtility.CurrentStatus == GrapplingHook.GrapplingHookStatus.GRAPPLING_STATUS_SWING)
		{
			_grapplingHookUtility.SignalCollision();
		}
	}
	
    private bool CanClimbUp()
    {
        // Casts 5 units straight up from the player origin against layers 0 and 11. On a box
        // collider hit, with climb-up contact and a climbable hook that accepts the body point, it
        // sets the climb-up destination from the hook collider and negated UpMove before returning
        // true, so a passing check has that side effect.
        Vector3 playerBody = transform.position;
        playerBody.y += 0.9f;
        RaycastHit hit;
        Ray ray = new Ray();

        int layerMask = (1 << 0) | (1 << 11);
            
        // go up            
        ray.direction = new Vector3(0.0f, 1.0f, 0.0f);
        ray.origin = transform.position;
           
        if (Physics.Raycast(ray, out hit, 5.0f, layerMask)) 
        {
            BoxCollider raycastBoxCollider = hit.collider.GetComponent<BoxCollider>();
            if (raycastBoxCollider != null && _contactWithClimbUpCollider == true
                    && _usingHook != null && _usingHook.CanClimbUp && _usingHook.CanHookOn(playerBody, false) == true)
            {                
				GameFlow.PlayerController.StateClimbUp.SetDestination(_usingHook.HookCollider, 1, -1.0f*_usingHook.UpMove);
                return true;
            }
        }
        return false;
    }

	/// <summary>
	/// Casts nothing: it needs climb-up contact, a climbable hook, the interaction input pressed
	/// this frame with the item owned, and CanHookOn with the true flag.
	/// </summary>
	public bool CanClimbDown(Hook hook)
	{
        Vector3 playerBody = transform.position;
        playerBody.y += 0.9f;
        if (_contactWithClimbUpCollider == true && hook != null && hook.CanClimbUp 
                && IsGrapplingHookUsed() && hook.CanHookOn(playerBody, true) == true)
        {
            return true;
        }
		
		return false;
	}

    /// <summary>
    /// Casts from the left hand toward the rope end at the player's z, with the rope's x-y length
    /// as range, against layers 0, 9, 10 and 11. A collectible hit is handed the player's collider
    /// as if it had entered its trigger; a co-op trigger hit is notified once per entry.
    /// </summary>
    private void GrabWithGrapplingHook()
    {
        if (_canGrabWithGrapplingHook == false)
            return;

        GrapplingHookController ghController = _grapplingHookObj.GetComponent<GrapplingHookController>();

        RaycastHit hit;
        Ray ray = new Ray();

        int layerMask = (1 << 0) 
                | (1 << 9)
                | (1 << 10) 
                | (1 << 11);

        Vector3 origin = _customAvatarController.LeftHandJoint.position;
        origin.z = transform.position.z;
        ray.origin = origin;
        Vector3 delta = ghController.EndTransform.position - _customAvatarController.LeftHandJoint.position;
        delta.z = 0.0f;
        float rayDist = delta.magnitude;
        ray.direction = delta;
        ray.direction.Normalize();
        if (Physics.Raycast(ray, out hit, rayDist, layerMask))
        {
            CollectibleController collectible = hit.collider.GetComponent<CollectibleController>();
            TriggerCoopController coop = hit.collider.GetComponent<TriggerCoopController>();

            if (collectible)
            {
                Collider collider = GetComponent<Collider>();
                collectible.OnTriggerEnter(collider);
            }
            else if (coop != null)
            {
                _canGrabWithGrapplingHook = false;
                coop.OnGrapplingHookHit();
            }
        }
    }

    public GrapplingHookUtility GetGrapplingHookUtility()
	{
		return _grapplingHookUtility;
	}

    /// <summary>
    /// True only on the frame the interaction input is pressed while the player holds the
    /// grappling-hook item.
    /// </summary>
    public bool IsGrapplingHookUsed()
    {
        GameObject grapplingHookItem = GameFlow.InventoryManager.GetItemFromInventory("ABIL_GrapplingHook01");
        if (GameFlow.InputController.HasBeenPressed(GameGlobals.InteractionInput) && grapplingHookItem != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Resends the current enabled event, only when the rope is shown and a name has been cached.
    /// </summary>
    public void ForceGadgetUpdate()
    {
        if (_gadgetPrefabName != null && GrapplingHookEnabled)
        {
            _avatarSyncEventGenerator.GenerateUseGadgetEvent(_gadgetPrefabName, GrapplingHookEnabled, "none");
        }
    }

    /// <summary>
    /// Stay rather than enter, so the candidate hook is re-evaluated on every physics step while
    /// overlapping.
    /// </summary>
    private void OnTriggerStay(Collider hit)
    {
		ContactWithHook(hit.gameObject, true);
    }

    private void OnTriggerExit(Collider hit)
    {
		ContactWithHook(hit.gameObject, false);
    }

	/// <summary>
	/// Looks for the Hook component on the collider's parent and ignores GameFlow.Slave. A child
	/// named Hook is the climb-up zone: it only toggles the contact flag and interaction key, then
	/// returns. Any other hook child becomes the candidate on stay, and is dropped on exit if it
	/// was the candidate.
	/// </summary>
	private void ContactWithHook(GameObject obj, bool addHook)
	{
		Hook currentHook = null;
		if (obj.transform.parent != null)
		{
			currentHook = obj.transform.parent.gameObject.GetComponent<Hook>();
		}

		if (currentHook != null && obj != GameFlow.Slave)
		{
			if (obj.name == "Hook")
			{
				_contactWithClimbUpCollider = addHook;
				GameFlow.HUDWindow.InteractionKey.DisplayKey(_contactWithClimbUpCollider, this, GameFlow.Player.transform);
				return;
			}
				
			else if (addHook == true)
			{
				// With a candidate already set, a new hook replaces it only if it is not behind
				// the facing; facing right (+1) with the new hook to the left gives a negative dot
				// and keeps the old one.
				if (_hook != null)
				{
					Vector3 towardsHook = currentHook.transform.position - gameObject.transform.position;
					towardsHook.Normalize();
					Vector3 forceDirection = new Vector3(_avatarController.ForceDirectionX, 0.0f, 0.0f);
					float dot = Vector3.Dot(towardsHook, forceDirection);
					if (dot >= 0.0f)
					{
						_hook = currentHook;
						_hook.DisplayInteractiveKey(true, GameFlow.Slave.transform);
					}
				}
				else
				{
					_hook = currentHook;
					_hook.DisplayInteractiveKey(true, GameFlow.Slave.transform);
				}
			}
			else
			{
				currentHook.DisplayInteractiveKey(false, GameFlow.Slave.transform);
				if (_hook == currentHook)
				{
					_hook = null;
				}
			}
		}
		
		// Outside idle, jump, fall and walk, and without climb-up contact, the candidate's key is
		// hidden again.
		if (_hook != null && _contactWithClimbUpCollider == false
				&& GetSM().GetCurrentState().GetType() != typeof(StateIdle)
				&& GetSM().GetCurrentState().GetType() != typeof(StateJump)
				&& GetSM().GetCurrentState().GetType() != typeof(StateFall)
				&& GetSM().GetCurrentState().GetType() != typeof(StateWalk))
		{
			_hook.DisplayInteractiveKey(false, GameFlow.Slave.transform);
		}
	}
	

	//
	// Initializations.
	//
	private void AddAnims()
    {
        // Idle and swing clips loop; fire clips clamp on their last frame.
        _animationController.AddAnim(AnimationIdle, "ghidle", WrapMode.Loop);
        _animationController.AddAnim(AnimationFullSwing, "ghfullswing", WrapMode.Loop);
        _animationController.AddAnim(AnimationSmallSwing, "ghsmallswing", WrapMode.Loop);
        _animationController.AddAnim(AnimationGroundFireAngle, "ghgroundfireangle", WrapMode.ClampForever);
        _animationController.AddAnim(AnimationGroundFireTop, "ghgroundfiretop", WrapMode.ClampForever);
        _animationController.AddAnim(AnimationGroundFireFront, "ghgroundfirefront", WrapMode.ClampForever);
        _animationController.AddAnim(AnimationAirFireAngle, "ghairfireangle", WrapMode.ClampForever);
        _animationController.AddAnim(AnimationAirFireTop, "ghairfiretop", WrapMode.ClampForever);
    }
}
