/*
 * Handles a character falling through the air, with an optional glide that caps fall speed while
 * jump is held. Each Execute turns the glide on or off from the jump input and a glide timer, and
 * keeps the fall or glide animation running. It reuses StateJump's aerial physics for movement,
 * then checks a list of exits with landing first. EnableGlide applies and removes the glide's
 * fall-speed cap, jump velocity limits and gadget broadcast, and does nothing unless the glide
 * ability is unlocked. The glide timer persists across falls until ResetGlideTimer is called,
 * while FromJump and ChargeFall are set elsewhere and cleared by Out.
 */
using System;
using UnityEngine;

/// <summary>
/// State "Fall"
/// </summary>
[AddComponentMenu("Characters/States/Core/Fall")]
[RequireComponent(typeof(StateMachine))]
public class StateFall : State
{
    private const string GLIDER_PREFAB_NAME = "ABIL_Glider01";
    private const string NON_MEMBER_GLIDER_PREFAB_NAME = "ABIL_Glider02";

	public string AnimationFall;
	public string AnimationUnderwaterFall;
	public string AnimationGlide;
	
	[NonSerialized]
	public bool GlideActivated;
	[NonSerialized]
	public bool FromJump;
	[NonSerialized]
	public bool ChargeFall;
	
	InputController _inputController;
	AvatarController _avatarController;
	AnimationController _animationController;
	
	float _lastPressedJumpTime = 0.0f;
	
	String _gadgetPrefabName;
	AvatarSyncEventGenerator _avatarSyncEventGenerator = null;
	
	/// <summary>
	/// Fall-speed cap given to the physics while gliding; the disable path and Out set it back to
	/// zero.
	/// </summary>
	float _glideMaxFallSpeed = 2.0f;
	float _gliderTimer = 0.0f;
	/// <summary>
	/// Total glide seconds allowed between resets; holding jump from a zero timer ends the glide
	/// after 3 seconds.
	/// </summary>
	float _gliderTimeLimit = 3.0f;
		
	/// <summary>
	/// Seconds after leaving water before a stomp may start.
	/// </summary>
	float _outOfWaterCooldown = 0.5f;
	public void Start()
	{
		_inputController = GetComponent<InputController>();
		_avatarController = GetComponent<AvatarController>();
		_animationController = GetComponent<AnimationController>();
		_avatarSyncEventGenerator = GetComponent<AvatarSyncEventGenerator>();

		AddAnims();
		// Starts with the non-glide limits in place and, when the ability is unlocked, a
		// gadget-off broadcast.
		EnableGlide(false);
	}
	
	public override void In()
	{
		GlideActivated = false; //always begin fall with no Glide mode
		// Walking off a ledge from idle with less than 2 units of horizontal speed gets a push of
		// 2 in the facing direction; a ForceDirectionX of -1 gives a velocity of -2.
		if (Mathf.Abs(_avatarController.AvatarPhys.VelocityX) < 2.0f && GetSM().GetLastState().GetType() == typeof(StateIdle)) 
		{	
			_avatarController.AvatarPhys.VelocityX = _avatarController.ForceDirectionX * 2.0f;	
		}
		
		if (!_avatarController.IsUnderwater())
		{
			_animationController.CrossFade("fall", 0.3f);
		}
	}
	
	public override void Execute()
	{
		// When EnableGlide(true) fails because the ability or gadget is missing, GlideActivated
		// stays false and the attempt repeats next frame.
		if (_gliderTimer < _gliderTimeLimit && (_inputController.IsPressed("Jump") || _inputController.HasBeenPressed("Jump")))
		{
			if (!GlideActivated && !_avatarController.IsUnderwater() && !ChargeFall) // do not take control of underwater's Jump
			{
				EnableGlide(true);
			}
		}
		else 
		{
			if (GlideActivated)
			{
				EnableGlide(false);
				_gliderTimer = _gliderTimeLimit;	//if we release the jump key, the timer is no longer used until fall completed
			}
		}
		
		if(GlideActivated)
		{
			_gliderTimer += Time.deltaTime;
			
			if (!_animationController.IsPlaying("glide"))
			{
				_animationController.Play("glide");
			}

		}
		
		// Stored so that landing within 0.05 seconds of a press forces a jump in the land state;
		// pressed at 10.00 and grounded at 10.03 qualifies.
		if (_inputController.HasBeenPressed("Jump"))
		{
			_lastPressedJumpTime = Time.time;
		}
		
		if (!_avatarController.IsUnderwater())
		{
			
			if(_animationController.IsPlaying("fall") == false
			&& _animationController.IsPlaying("AirThrow") == false
			&& _animationController.IsPlaying("glide") == false)
				_animationController.CrossFade("fall", 0.2f);
		}
		
		// Horizontal acceleration is reset to the jump defaults each frame before the shared
		// aerial physics runs.
		GameFlow.PlayerController.StateJump.SetDefaultJumpHorizontalAccel();
		GameFlow.PlayerController.StateJump.UpdateAerialPhysic();

		// Landing is checked first, but every later check still runs and may call ChangeState on
		// the same frame.
		FallToLand_Trans();
		FallToSwim_Trans();
		FallToGrapplingHook_Trans();
		FallToClimb_Trans();
		FallToShimmy_Trans();
		FallToHang_Trans();
		FallToSwing_Trans();
		FallToZipDown_Trans();
		FallToThrow_Trans();
		FallToChargeAttack_Trans();
		FallToHurt_Trans();
		FallToBounce_Trans();
		FallToKnockBack_Trans();
		FallToStomp_Trans();
	}
	
	public override void Out()
	{
		_avatarController.AvatarPhys.ForceMaxFallSpeed = 0.0f;
		_avatarController.ForceRotationSpeed = 0.0f;
		EnableGlide(false);
		FromJump = false;
		ChargeFall = false;			
	}
	
	/// <summary>
	/// Glider gadget lookup, limits and broadcast all depend on the SEADRAGON ability; without it
	/// neither enabling nor disabling changes anything.
	/// </summary>
	private void EnableGlide(bool enable)
	{
		bool glideActivationPossible = PlayerAbilityAccessTracker.DoesPlayHaveAbilityAccess(PlayerAbilityAccessTracker.Abilities.SEADRAGON_ABILITY);
		if (glideActivationPossible)
		{	
			GameObject gadget;
			if (GameFlow.Subscribe)
			{
				gadget = GameFlow.InventoryManager.GetItemFromInventory(GLIDER_PREFAB_NAME);
			}
			else
			{
				gadget = GameFlow.InventoryManager.GetItemFromInventory(NON_MEMBER_GLIDER_PREFAB_NAME);
			}

			if (enable && gadget != null)
			{			
				GlideActivated = true;
				
				// The broadcast name is the prefab looked up in the inventory. Remote clients
				// receive this name.
				if (GameFlow.Subscribe)
				{
					_gadgetPrefabName = GLIDER_PREFAB_NAME;
				}
				else
				{
					_gadgetPrefabName = NON_MEMBER_GLIDER_PREFAB_NAME;
				}
				
				_avatarController.AvatarPhys.ForceMaxFallSpeed = _glideMaxFallSpeed;
				if (!_animationController.IsCurrentlyPlayingName("glide"))
				{
					_animationController.CrossFade("glide", 0.2f);
				}

				if (GameFlow.PlayerController != null)
				{
					// Raises the horizontal cap to at least the current speed: gliding at 9
					// against a default of 6 gives a cap of 9, while stick input alone can only
					// reach 3.
					GameFlow.PlayerController.StateJump.MaxJumpHorizontalVelocity = Mathf.Max(GameFlow.PlayerController.StateJump.GetDefaultHorizontalJumpVelocity(), Mathf.Abs(_avatarController.AvatarPhys.VelocityX));                        
					GameFlow.PlayerController.StateJump.MaxHorizontalInputVelocity = 3.0f;
                                     
				}
			}
			else
			{				
				GlideActivated = false;
				_avatarController.AvatarPhys.ForceMaxFallSpeed = 0.0f;
				bool isFallAnimPlaying = _animationController.IsCurrentlyPlayingName("fall");
				if (_avatarController.IsUnderwater() == false && !isFallAnimPlaying)
				{
					_animationController.CrossFade("fall", 0.2f);
				}
				if (GameFlow.PlayerController != null) 
				{
					GameFlow.PlayerController.StateJump.MaxJumpHorizontalVelocity = Mathf.Max(GameFlow.PlayerController.StateJump.GetDefaultHorizontalJumpVelocity(), Mathf.Abs(_avatarController.AvatarPhys.VelocityX));
					// Input speed goes back to the default, while the overall cap still stays at
					// or above the current speed.
					GameFlow.PlayerController.StateJump.MaxHorizontalInputVelocity = GameFlow.PlayerController.StateJump.GetDefaultHorizontalJumpVelocity();                   
				}
			}			
			
			// On disable, the broadcast reuses the name stored by the most recent enable.
			_avatarSyncEventGenerator.GenerateUseGadgetEvent(_gadgetPrefabName, GlideActivated, "none");
		}
	}
	
	void FallToKnockBack_Trans()
	{
		if ((GameFlow.PlayerController.StateKnockBack) && (GameFlow.PlayerController.StateKnockBack.ToKnockBack_Trans()))
			GetSM().ChangeState(typeof(StateKnockBack));
	}
	
	void FallToThrow_Trans()
	{
		if (GameFlow.PlayerStatus != null)
		{
			if ((GameFlow.PlayerStatus.IsHotkeyPressed(false) || GameFlow.PlayerStatus.IsItemUsedNotByHotkey()) 
				&& (GameFlow.PlayerStatus.IsUsingAValidThrowableItem() || GameFlow.PlayerStatus.IsUsingAValidDamageZoneItem()))
			{			
				EnableGlide(false);
				GetSM().ChangeState(typeof(StateUse));			
			}
		}
	}
	
	void FallToChargeAttack_Trans()
	{
		if (GameFlow.PlayerController.StateChargeAttack.ToChargeAttack_Trans(FromJump))
		{
			EnableGlide(false);
			GetSM().ChangeState(typeof(StateChargeAttack));
		}
	}
	
	void FallToBounce_Trans()
	{
		if ((GameFlow.PlayerController.StateBounce) && (GameFlow.PlayerController.StateBounce.ToBounce_Trans()))
			GetSM().ChangeState(typeof(StateBounce));
	}

	void FallToStomp_Trans()
	{
		// Stomp only follows a jump and is blocked for _outOfWaterCooldown after leaving water:
		// after exiting at 5.0, a stomp is rejected until Time.time passes 5.5.
		if (FromJump && GameFlow.PlayerController.StateChargeAttack && GameFlow.PlayerController.StateChargeAttack.ToStomp_Trans() && _avatarController.LastUnderWaterExitTime < (Time.time - _outOfWaterCooldown))
		{				
			GetSM().ChangeState(typeof(StateChargeAttack));
		}
	}
	
	void FallToHurt_Trans()
	{
		if ((GameFlow.PlayerController.StateHurt != null) && (GameFlow.PlayerController.StateHurt.ToHurt_Trans()))
			GetSM().ChangeState(typeof(StateHurt));
	}
	
	void FallToLand_Trans()
	{
		if (_avatarController.AvatarPhys.IsOnGround)
		{
			// Reaching ground underwater goes straight to idle, skipping the land state.
			if (_avatarController.IsUnderwater())
			{
				GetSM().ChangeState(typeof(StateIdle));
			}
			else
			{
				bool forceJump = false;
				if (Time.time - _lastPressedJumpTime < 0.05f)
				{
					forceJump = true;
				}
				GameFlow.PlayerController.StateLand.ForceJump = forceJump;
				GameFlow.PlayerController.StateLand.LandAnimation = "land";
				GetSM().ChangeState(typeof(StateLand));
			}
		}
	}
	
	void FallToSwim_Trans()
	{
		if (_avatarController.IsUnderwater())
		{			
			GetSM().ChangeState(typeof(StateSwim));
		}
	}
	
	void FallToGrapplingHook_Trans()
	{
		if ((_inputController) && (!_avatarController.IsUnderwater()) &&
            (GameFlow.PlayerController.StateGrapplingHook.CanGrapplingHook()) &&
		    (GameFlow.PlayerController.StateGrapplingHook.IsGrapplingHookUsed()))
		{
			GetSM().ChangeState(typeof(StateGrapplingHook));
		}
	}
	
	void FallToClimb_Trans()
	{
		if ((GameFlow.PlayerController.StateClimb) && (GameFlow.PlayerController.StateClimb.ToClimb_Trans()))
			GetSM().ChangeState(typeof(StateClimb));
	}
	
	void FallToShimmy_Trans()
	{
		if ((GameFlow.PlayerController.StateShimmy) && (GameFlow.PlayerController.StateShimmy.ToShimmy_Trans()))
			GetSM().ChangeState(typeof(StateShimmy));
	}
	
	void FallToHang_Trans()
	{
		if ((GameFlow.PlayerController.StateHold) && (GameFlow.PlayerController.StateHold.ToHang_Trans()))
			GetSM().ChangeState(typeof(StateHold));
	}
	
	void FallToSwing_Trans()
	{
		if ((GameFlow.PlayerController.StateSwing) && (GameFlow.PlayerController.StateSwing.ToSwing_Trans()))
			GetSM().ChangeState(typeof(StateSwing));
	}
	void FallToZipDown_Trans()
   {
       if ((GameFlow.PlayerController.StateZipDown) && (GameFlow.PlayerController.StateZipDown.ToZipDown_Trans()))
           GetSM().ChangeState(typeof(StateZipDown));
   }
	
	void AddAnims()
	{
		_animationController.AddAnim(AnimationFall, "fall", WrapMode.Loop);
		_animationController.AddAnim(AnimationUnderwaterFall, "underwaterFall", WrapMode.Loop);
		_animationController.AddAnim(AnimationGlide, "glide", WrapMode.Loop);
	}
	
	/// <summary>
	/// After a mid-glide release, the timer reads the full limit.
	/// </summary>
	public float GetGlideTimer()
	{
		return _gliderTimer;
	}
	
	/// <summary>
	/// Out does not reset the timer, so gliding stays unavailable on later falls until this is
	/// called.
	/// </summary>
	public void ResetGlideTimer()
	{
		_gliderTimer = 0.0f;		
	}

}
