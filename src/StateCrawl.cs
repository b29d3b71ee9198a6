/*
 * Runs the crouch-crawl state. CrawlColliderManager records the collider sizes in Start, and then
 * shrinks them in In and restores them in Out. Execute moves the avatar sideways at CrawlSpeed
 * with a crouch animation and then checks a long list of transitions each frame. Transitions that
 * stand the avatar up need IsTopClear(1, 0, 0), so the avatar stays crouched under low ceilings.
 * Other states call ToCrawl_Trans, which blocks crawling inside a bridge detector.
 */
using UnityEngine;


using A2m.Server;

[RequireComponent(typeof(StateMachine))]
[AddComponentMenu("Characters/States/Core/Crawl")]
public class StateCrawl : State
{
    public string AnimationCrouchIdle;
    public string AnimationCrouchMove;

    InputController _inputController;

    AvatarController _avatarController;
    PlayerController _playerController;
    InterObjStatus _avatarStatus;
    StateCrossBridge _stateCrossBridge;
    AnimationController _animationController;

    public float CrawlSpeed = 2.0f;

    /// <summary>
    /// Time of entering the state; CrawlToFall_Trans waits 0.1 s after it before a fall can
    /// trigger.
    /// </summary>
    float _crouchTime;

    CrawlColliderManager _colliderManager;

    public void Start()
    {
        _avatarController = GetComponent<AvatarController>();
        _playerController = GetComponent<PlayerController>();
        _animationController = GetComponent<AnimationController>();
        _inputController = GetComponent<InputController>();
        _avatarStatus = GetComponent<InterObjStatus>();
        _stateCrossBridge = GetComponent<StateCrossBridge>();
        // Built in Start, so the original collider sizes are captured here; both a
        // CharacterController and a BoxCollider must exist.
        _colliderManager= new CrawlColliderManager(GetComponent<CharacterController>(),GetComponent<BoxCollider>());
        AddAnims();
    }

    public override void In()
    {
        _crouchTime = Time.time;
        _colliderManager.In();
        _avatarController.AvatarPhys.IsAirFlowEnabled = false;
    }

    public override void Execute()
    {
        float targetDPAx = _inputController.GetDPad().x;

        if (targetDPAx != 0)
        {
            // Example: a full stick of -1 gives -2 units per second, and ForceDirectionX becomes
            // -1, facing left.
            _avatarController.AvatarPhys.VelocityX = targetDPAx * CrawlSpeed;
            _avatarController.ForceDirectionX = (int)Mathf.Sign(targetDPAx);
            if (!_animationController.IsPlaying("crouchmove"))
            {
                _animationController.CrossFade("crouchmove", 0.3f);
            }
        }
        else
        {
            if (!_animationController.IsPlaying("crouchidle"))
            {
                _animationController.CrossFade("crouchidle", 0.3f);
            }
        }

        // All transitions are checked every frame in this order, each able to call ChangeState.
        CrawlToIdle_Trans();
        CrawlToJump_Trans();
        CrawlToDash_Trans();
        CrawlToEmote_Trans();
        CrawlToUse_Trans();
        CrawlToChargetAttack_Trans();
        CrawlToClimbUp_Trans();
        CrawlToFall_Trans();
        CrawlToSwim_Trans();
        CrawlToHurt_Trans();
        CrawlToSpawn_Trans();
        CrawlToKnockBack_Trans();
        CrawlToZipDown_Trans();
        CrawlToBounce_Trans();
        CrawlToCrossBridge_Trans();
    }

    public override void Out()
    {

        _colliderManager.Out();
        _avatarController.AvatarPhys.IsAirFlowEnabled = true;
    }

    #region Transitions

    void CrawlToIdle_Trans()
    {
        // Pressing up stands the avatar back to StateIdle only when there is room above.
        if (_inputController.GetDPad().y > 0 && _avatarController.IsTopClear(1, 0, 0))
            GetSM().ChangeState(typeof(StateIdle));
    }

    void CrawlToEmote_Trans()
    {
        // A chosen emote leads to StateIdle rather than straight to an emote state.
        if (!string.IsNullOrEmpty(GameFlow.StateActEmote.EmoteChosen)
            && _avatarController.IsTopClear(1,0,0)) // no upper space to stand, stay crouch.
            GetSM().ChangeState(typeof(StateIdle));
    }

    void CrawlToDash_Trans()
    {
        if (_playerController.StateDash.ToDash_Trans())
            GetSM().ChangeState(typeof(StateDash));
    }

    void CrawlToFall_Trans()
    {
        // The 0.1 s grace after entering avoids a fall before the ground check settles on the
        // shrunken collider.
        if ((Time.time - _crouchTime) > 0.1f
            && !_avatarController.AvatarPhys.IsOnGround)
            GetSM().ChangeState(typeof(StateFall));
    }

    void CrawlToZipDown_Trans()
    {
        if (GameFlow.PlayerController.StateZipDown && GameFlow.PlayerController.StateZipDown.ToZipDown_Trans())
            GetSM().ChangeState(typeof(StateZipDown));
    }

    void CrawlToCrossBridge_Trans()
    {
        // Besides the detector request, this waits until CHARGE_ATTACK_TO_BRIDGE_DELAY has passed
        // since the last charge attack ended.
        if (_stateCrossBridge != null && _stateCrossBridge.ToBridge_Trans() && Time.time >= _playerController.StateChargeAttackOutTime + _playerController.CHARGE_ATTACK_TO_BRIDGE_DELAY)
            GetSM().ChangeState(typeof(StateCrossBridge));
    }

    void CrawlToBounce_Trans()
    {
        if (GameFlow.PlayerController.StateBounce && GameFlow.PlayerController.StateBounce.ToBounce_Trans())
            GetSM().ChangeState(typeof(StateBounce));
    }

    void CrawlToUse_Trans()
    {
        if (GameFlow.PlayerStatus != null)
        {
            // Either a hotkey or an item used some other way leads to StateUse, but only when
            // there is headroom.
            if (GameFlow.PlayerStatus.IsHotkeyPressed(false) || GameFlow.PlayerStatus.IsItemUsedNotByHotkey())
            {
                if (_avatarController.IsTopClear(1, 0, 0))
                    GetSM().ChangeState(typeof(StateUse));
            }
        }
    }

    void CrawlToChargetAttack_Trans()
    {
        if (GameFlow.PlayerController.StateChargeAttack.ToChargeAttack_Trans(true) && _avatarController.IsTopClear(1, 0, 0))
            GetSM().ChangeState(typeof(StateChargeAttack));
    }

    void CrawlToJump_Trans()
    {
        if (_inputController.HasBeenPressed("Jump") && _avatarController.IsTopClear(1, 0, 0))
            GetSM().ChangeState(typeof(StateJump));
    }

    void CrawlToClimbUp_Trans()
    {
        // CanClimbDown works only on the interaction press with a suitable hook below; on success
        // it has already set StateClimbUp's downward destination.
        if (GameFlow.PlayerController.StateClimbUp.CanClimbDown())
            GetSM().ChangeState(typeof(StateClimbUp));
    }

    void CrawlToSwim_Trans()
    {
        if (_avatarController.IsUnderwater())
            GetSM().ChangeState(typeof(StateSwim));
    }

    void CrawlToHurt_Trans()
    {
        if (GameFlow.PlayerController.StateHurt && GameFlow.PlayerController.StateHurt.ToHurt_Trans())
        {
            // HurtInCrouch can be applied under a low ceiling, while any other hurt type needs
            // room to stand.
            if (GameFlow.PlayerController.StateHurt.CurrentHurtType == ItemEffectType.HurtInCrouch || _avatarController.IsTopClear(1, 0, 0))
                GetSM().ChangeState(typeof(StateHurt));
        }
    }

    void CrawlToKnockBack_Trans()
    {
        if (GameFlow.PlayerController.StateKnockBack && GameFlow.PlayerController.StateKnockBack.ToKnockBack_Trans())
            GetSM().ChangeState(typeof(StateKnockBack));
    }

    void CrawlToSpawn_Trans()
    {
        if (_avatarStatus.Dead())
        {
            GetSM().ChangeState(typeof(StateDead));
        }
    }

    #endregion

    #region Utils

    public bool ToCrawl_Trans()
    {
        // Crawling is refused while the avatar is inside a bridge detector trigger.
        return !_stateCrossBridge.InBridgeDetector;
    }

    #endregion

    #region Anim functions

    void AddAnims()
    {
        _animationController.AddAnim(AnimationCrouchIdle, "crouchidle", WrapMode.Loop);
        _animationController.AddAnim(AnimationCrouchMove, "crouchmove", WrapMode.Loop);
    }

    #endregion

    /// <summary>
    /// Swaps the avatar's CharacterController and BoxCollider to a low crawl shape and back.
    /// </summary>
    public class CrawlColliderManager
	{
        private CharacterController _characterController;
		private BoxCollider _boxCollider;

        private Vector3 _originalCCCenter;
        private float _originalCCHeight;
		private Vector3 _originalBCCenter;
		private Vector3 _originalBCSize;

		/// <summary>
		/// Takes a snapshot of the original centres and sizes so that Out can restore them exactly.
		/// </summary>
		public  CrawlColliderManager(CharacterController character, BoxCollider boxCollider)
		{
			_characterController = character;
			_boxCollider = boxCollider;
			
            _originalCCCenter = _characterController.center;
            _originalCCHeight = _characterController.height;
			_originalBCCenter = _boxCollider.center;
			_originalBCSize = _boxCollider.size;
        }
		public	void	In()
		{
			_characterController.height = 0.0f;
			
            Vector3 characterCenter = _originalCCCenter;
			// The centre is raised to radius + 0.075; with a radius of 0.4 the centre sits at
			// 0.475.
			characterCenter.y = _characterController.radius + 0.075f;
            _characterController.center = characterCenter;
			
            Vector3 boxSize = _boxCollider.size;
			// Box height is the diameter plus 0.2, and the centre is half of that minus 0.05. With
			// a radius of 0.4 this gives a height of 1.0 and a centre of 0.45, so the box spans
			// -0.05 to 0.95.
			boxSize.y = 2.0f * _characterController.radius + 0.2f;
			_boxCollider.size = boxSize;
			
            Vector3 boxCenter = _originalBCCenter;
			boxCenter.y = 0.5f * boxSize.y - 0.05f;
			_boxCollider.center = boxCenter;
        }
		public	void	Out()
		{
            // Restores every value captured in the constructor.
            _characterController.center = _originalCCCenter;
			_characterController.height = _originalCCHeight;
			_boxCollider.center = _originalBCCenter;
			_boxCollider.size = _originalBCSize;
		}
	};
};
