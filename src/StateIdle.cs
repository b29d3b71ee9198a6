/*
 * Runs the character's standing state. In picks a random delay before the next alternative idle
 * clip and plays the landing clip ahead of idle01 when coming from StateLand. Each Execute handles
 * emotes first. It then plays a slip clip on ice or air flow, swaps in idle02 or idle03 after the
 * delay, and after TimeBeforeSleep seconds switches to the sleep clips and an idle camera setting.
 * While sleeping it logs one input-timeout event. Its exit transitions are checked in a fixed
 * order afterwards. In resumes background asset bundle downloads and Out pauses them, so downloads
 * run only while standing idle.
 */
using UnityEngine;

[AddComponentMenu("Characters/States/Core/Idle")]
[RequireComponent(typeof(StateMachine))]
public class StateIdle : State
{
	/// <summary>
	/// Seconds without an emote or open menu before sleep begins.
	/// </summary>
	public float TimeBeforeSleep = 30f;
	/// <summary>
	/// Bounds in seconds for the random delay before an alternative idle clip. With 5 and 10, the
	/// delay falls anywhere between 5 and 10.
	/// </summary>
	public float TimeIdleChangeMin = 5f;
	public float TimeIdleChangeMax = 10f;
	/// <summary>
	/// Seconds from entry or the last reset before the timeout event is logged. It is checked only
	/// while sleeping.
	/// </summary>
	public float TimeBeforeIdleEventReport = 60f;
	/// <summary>
	/// Chance of idle02 over idle03. With 0.7, about seven in ten alternative idles are idle02.
	/// </summary>
	public float ProbabilityIdle02 = 0.7f;
	public string AnimationIdle01;
	public string AnimationIdle02;
	public string AnimationIdle03;
	public string AnimationIdleSleep;
	public string AnimationIdleSleepLoop;
	public string AnimationSlip;

	private InputController _inputController = null;
	private AvatarController _avatarController = null;
	private PlayerController _playerController = null;
	private AnimationController _animationController = null;
	private StateCrossBridge _stateCrossBridge = null;

	/// <summary>
	/// Start of the sleep countdown. It resets on entry, while a menu is open and while an emote
	/// plays.
	/// </summary>
	private float _referenceTimer = 0.0f;
	private float _idleEventTimer = 0.0f;
	private bool _isSleeping = false;
	private bool _isIdle = false;
	private float _lastAlternativeIdle = 0.0f;
	/// <summary>
	/// A random delay in seconds, not an absolute time. It is compared with the time elapsed since
	/// _lastAlternativeIdle.
	/// </summary>
	private float _nextAlternativeIdle = 0.0f;
	/// <summary>
	/// Horizontal position from the previous frame. The difference with the current position gives
	/// per-frame movement for slip detection.
	/// </summary>
	private float _lastPosX = 0.0f;
	/// <summary>
	/// Time of the last frame that moved more than 0.04. It keeps the slip clip for 0.2 s after the
	/// character slows.
	/// </summary>
	private float _lastSlip = 0.0f;

	public void Start()
	{
		_inputController = GetComponent<InputController>();
		_avatarController = GetComponent<AvatarController>();
		_playerController = GetComponent<PlayerController> ();
		_animationController = GetComponent<AnimationController>();
		_stateCrossBridge = GetComponent<StateCrossBridge>();

		AddAnims();
	}

	public override void In()
	{
		_referenceTimer = Time.time;
		_isSleeping = false;
		_idleEventTimer = Time.time;
		_isIdle = false;
		_lastAlternativeIdle = Time.time;
		// Random.value lies in [0,1], so with the defaults a value of 0.5 gives 0.5*5+5 = 7.5
		// seconds.
		_nextAlternativeIdle = Random.value * (TimeIdleChangeMax - TimeIdleChangeMin) + TimeIdleChangeMin;

		// Underwater, the idle clip speed follows the water layer's factor; otherwise it is set
		// back to 1.
		if (_avatarController.IsUnderwater ()) {
			_animationController.SetSpeed ("idle01", _avatarController.GetUnderwaterLayer ().GetAnimSpeedFactor);
		} else {
			_animationController.SetSpeed ("idle01", 1f);
		}

		//land to idle
		if (GetSM().GetLastState() == GameFlow.PlayerController.StateLand)
		{
			_animationController.CrossFade (GameFlow.PlayerController.StateLand.LandAnimation, 0.1f);
			_animationController.CrossFadeQueued ("idle01", 0.1f);
		}
		else
		{
			_animationController.CrossFade("idle01", 0.15f);
		}

		GameFlow.SceneData.BackgroundAssetBundleDownloadManager.Paused = false;
	}

	public override void Execute()
	{
		// Position change since the last frame, not divided by time, so it is distance per frame.
		float charVelocity = transform.position.x - _lastPosX;
		// An open HUD menu holds off sleep and the timeout event by restarting both timers every
		// frame.
		if(GameFlow.HUDWindow != null && GameFlow.HUDWindow.IsMenuOpen())
		{
			_referenceTimer = Time.time;
			_idleEventTimer = Time.time;
		} 
	
		// UpdateEmote may start or end an emote before the check below reads EmotePlaying.
		UpdateEmote();

		if(!string.IsNullOrEmpty(GameFlow.PlayerController.StateActEmote.EmotePlaying)) //logic for emote playing
		{
			_referenceTimer = Time.time;
			_isSleeping = false;
			_idleEventTimer = Time.time;
			_isIdle = false; 
		}
		else if(!_isSleeping)
		{
			// Slipping applies on ice or air flow when the character moved this frame and either
			// moved more than 0.04 or slipped within the last 0.2 s. For example, 0.02 of movement
			// one frame after a 0.05 frame keeps the slip, while zero movement ends it.
			if (( _avatarController.AvatarPhys.IsOnIce || _avatarController.AvatarPhys.IsAirFlow) &&
			    (charVelocity != 0f && (Mathf.Abs (charVelocity) > 0.04f || Time.time - _lastSlip < 0.2f))) 
			{
				if (Mathf.Abs (charVelocity) > 0.04f) 
				{
					_lastSlip = Time.time;
				}
				
				if (!_animationController.IsPlaying("slip")) 
				{
					_animationController.CrossFade ("slip", 0.1f);
				}
			} 
			else 
			{
				// When not slipping, a playing slip clip is replaced by idle01.
				if (_animationController.IsPlaying("slip")) 
				{
					_animationController.CrossFade ("idle01", 0.1f);
				}
				
				// Alternative idles start only from idle01 after the random delay, and idle01 is
				// queued to resume afterwards.
				if (_animationController.CurrentlyPlayingAnimationName == "idle01" && (Time.time - _lastAlternativeIdle) > _nextAlternativeIdle)
				{
					if (Random.value < ProbabilityIdle02) 
					{
						_animationController.CrossFade ("idle02", 0.1f);	
					}
					else
					{
						_animationController.CrossFade ("idle03", 0.1f);
					}

					_animationController.CrossFadeQueued ("idle01", 0.1f);
				}
				
				// While any other clip plays, the alternative-idle timer keeps restarting, so the
				// delay counts from when idle01 resumes.
				if (_animationController.CurrentlyPlayingAnimationName != "idle01") 
				{
					_lastAlternativeIdle = Time.time;
					_nextAlternativeIdle = Random.value * (TimeIdleChangeMax - TimeIdleChangeMin) + TimeIdleChangeMin;
				}
				
				//start Sleeping after staying idle for a while
				if (Time.time - _referenceTimer > TimeBeforeSleep)
				{	
					if (GameFlow.CameraManager) 
					{
						GameFlow.CameraManager.GetFollowCam().SetCamSetting(FollowCamDefines.FollowCamModes.Idle
						                                                    , FollowCamDefines.FollowCamPriority.Lowest
						                                                    , transform
						                                                    , 0.5f
						                                                    , this);
					}
					
					_animationController.CrossFade("idleSleep", 0.1f);
					_animationController.CrossFadeQueued("idleSleepLoop", 0.1f);
					
					_isSleeping = true;
				}
			}
		} 
		else if(_isSleeping) 
		{
			// Interaction input during sleep plays idle01, but _isSleeping is not changed here, so
			// this branch keeps running until the state is left.
			if(_inputController.HasBeenPressed(GameGlobals.InteractionInput))
			{
				_animationController.CrossFade("idle01", 0.1f);	
			}
			
			//Idle event if user does not move for a while.
			if (!_isIdle && Time.time - _idleEventTimer > TimeBeforeIdleEventReport)
			{
				_isIdle = true;
				Omniture.LogOmniture("inputTimeOut", GameFlow.InputController.IsInputBlocked(), GameFlow.LevelName);
			}
		}

		// Stored after the slip logic, so next frame's difference covers exactly one frame.
		_lastPosX = transform.position.x;

		// Transitions are checked after the animation logic, in this order, every frame.
		IdleToBouncer_Trans();
		IdleToDash_Trans();
		IdleToWalk_Trans();
		IdleToCrouch_Trans();
		IdleToSwim_Trans();
		IdleToClimbUp_Trans();
		IdleToJump_Trans();
		IdleToFall_Trans();
		IdleToHurt_Trans();
		IdleToKnockBack_Trans();
		IdleToBounce_Trans();
		IdleToZipDown_Trans();
		IdleToGrapplingHook_Trans();
		IdleToInLauncher_Trans();
		IdleToBridge_Trans();
		IdleToAction_Trans();
		IdleToChargetAttack_Trans ();
	}

	/// <summary>
	/// A chosen emote is played and the choice cleared. A playing emote ends when it is marked
	/// "StopEmote", or when neither its clip nor its "Loop" variant is playing or queued; idle01
	/// then fades back in.
	/// </summary>
	private void UpdateEmote ()
	{
		if (GameFlow.PlayerController == null || GameFlow.PlayerController.StateActEmote == null)
			return;
		
		if(!string.IsNullOrEmpty(GameFlow.PlayerController.StateActEmote.EmoteChosen)) //logic for emote playing
		{
			GameFlow.PlayerController.StateActEmote.PlayEmote();
			GameFlow.PlayerController.StateActEmote.SetEmoteChosen( string.Empty, -1f );
		}
		else if( GameFlow.PlayerController.StateActEmote.EmotePlaying == "StopEmote" || 
			(
				!string.IsNullOrEmpty( GameFlow.PlayerController.StateActEmote.EmotePlaying ) && 
			 	!_animationController.IsPlaying( GameFlow.PlayerController.StateActEmote.EmotePlaying ) &&
			 	!_animationController.IsPlaying( GameFlow.PlayerController.StateActEmote.EmotePlaying + "Loop" ) &&
			 	!_animationController.IsQueued( GameFlow.PlayerController.StateActEmote.EmotePlaying + "Loop" )
			) )
		{
			_animationController.CrossFade("idle01", 0.25f);
			GameFlow.PlayerController.StateActEmote.EmotePlaying = string.Empty;
		}
	}

	private void IdleToClimbUp_Trans() 
	{
		if(GameFlow.PlayerController.StateClimbUp.CanClimbDown())
		{
			GetSM().ChangeState(typeof(StateClimbUp));
		}
	}

	private void IdleToInLauncher_Trans()
	{
		if(GameFlow.PlayerController.StateInLauncher && GameFlow.PlayerController.StateInLauncher.ToInLauncher_Trans())
		{
			GetSM ().ChangeState (typeof(StateInLauncher));
		}
	}

	private void IdleToFall_Trans() 
	{
		if(!_avatarController.AvatarPhys.IsOnGround)
		{
			GetSM().ChangeState(typeof(StateFall));
		}
	}
	
	private void IdleToBouncer_Trans() 
	{
		if(_inputController && _inputController.HasBeenPressed("Vertical"))
		{
			if( (_inputController.GetDPad().y > 0.1f) && 
				GameFlow.PlayerController.StateBouncer.ToBouncer_Trans() )
			{
				GetSM().ChangeState(typeof(StateBouncer));
			}
		}
	}
		
	private void IdleToDash_Trans() 
	{
		if(_playerController.StateDash.ToDash_Trans())
		{
			GetSM().ChangeState(typeof(StateDash));
		}
	}
	
	private void IdleToWalk_Trans()
	{
		if(_inputController)
		{
			if(_inputController.GetDPad().x != 0)
			{
				GetSM().ChangeState(typeof(StateWalk));
			}
		}
	}
	
	private void IdleToCrouch_Trans()
	{
		if(_inputController && _inputController.HasBeenPressed("Vertical"))
		{
			if(_inputController.GetDPad().y < -0f && 
			   GameFlow.PlayerController.StateCrawl.ToCrawl_Trans() )
			{
				// Crawling is skipped when ToInLauncher_Trans is true, leaving that input to
				// IdleToInLauncher_Trans later in Execute.
				if(!GameFlow.PlayerController.StateInLauncher || 
				   !GameFlow.PlayerController.StateInLauncher.ToInLauncher_Trans())
				{
					GetSM().ChangeState(typeof(StateCrawl));
				}
			}
		}
	}
	
	private void IdleToJump_Trans() 
	{
		if(_inputController != null && _inputController.HasBeenPressed("Jump"))
		{
			GetSM().ChangeState(typeof(StateJump));
		}
	}
	
	private void IdleToSwim_Trans()
	{
		// Swim is entered underwater unless jump was pressed this frame, in which case
		// IdleToJump_Trans takes the press.
		if(_inputController != null && !_inputController.HasBeenPressed("Jump") && _avatarController.IsUnderwater()) 
		{
			GetSM().ChangeState(typeof(StateSwim));
		}
	}
	
	private void IdleToGrapplingHook_Trans()
	{
		// The grappling hook state is fetched on every call rather than cached in Start.
		StateGrapplingHook stateGrapplingHook = GetComponent<StateGrapplingHook>();
		
		if(_inputController && stateGrapplingHook.CanGrapplingHook() && stateGrapplingHook.IsGrapplingHookUsed())
		{
			GetSM().ChangeState(typeof(StateGrapplingHook));
		}
	}
	
	private void IdleToHurt_Trans()
	{
		if(GameFlow.PlayerController.StateHurt && GameFlow.PlayerController.StateHurt.ToHurt_Trans() )
		{
			GetSM ().ChangeState(typeof(StateHurt));
		}
	}

	void IdleToChargetAttack_Trans()
	{
		if(GameFlow.PlayerController.StateChargeAttack.ToChargeAttack_Trans (true))
		{
			GetSM().ChangeState(typeof(StateChargeAttack));
		}
	}
	
	private void IdleToAction_Trans()
	{
		// While target tracking, item use waits for a target to be acquired, and both flags are
		// cleared once it is. Without tracking, a hotkey press or a non-hotkey item use goes
		// straight to StateUse.
		if(GameFlow.HUDWindow.TargetTracking)
		{
			if( GameFlow.HUDWindow.TargetAcquired)
			{
				GameFlow.HUDWindow.TargetAcquired = false;
				GameFlow.HUDWindow.TargetTracking = false;
				
				if(GameFlow.PlayerStatus != null)
				{
					if(GameFlow.PlayerStatus.IsHotkeyPressed(false) || GameFlow.PlayerStatus.IsItemUsedNotByHotkey())
					{
						GetSM().ChangeState(typeof(StateUse));
					}
				}
			}
		}
		else if(GameFlow.PlayerStatus != null)
		{
			if(GameFlow.PlayerStatus.IsHotkeyPressed(false) || GameFlow.PlayerStatus.IsItemUsedNotByHotkey())
			{
				GetSM().ChangeState(typeof(StateUse));
			}
		}
	}
	
	private void IdleToBridge_Trans()
	{
		// Bridge crossing also waits until CHARGE_ATTACK_TO_BRIDGE_DELAY has passed since the
		// charge attack ended.
		if( _stateCrossBridge != null && _stateCrossBridge.ToBridge_Trans () && 
		    Time.time >= _playerController.StateChargeAttackOutTime + _playerController.CHARGE_ATTACK_TO_BRIDGE_DELAY)
		{
			GetSM ().ChangeState (typeof(StateCrossBridge));
		}
	}
	private void IdleToZipDown_Trans()
	{
		if(GameFlow.PlayerController.StateZipDown && GameFlow.PlayerController.StateZipDown.ToZipDown_Trans())
		{
			GetSM().ChangeState(typeof(StateZipDown));
		}
	}
	
	private void IdleToBounce_Trans()
	{
		if(GameFlow.PlayerController.StateBounce && GameFlow.PlayerController.StateBounce.ToBounce_Trans())
		{
			GetSM().ChangeState(typeof(StateBounce));
		}
	}
	
	private void IdleToKnockBack_Trans()
	{
		if(GameFlow.PlayerController.StateKnockBack && GameFlow.PlayerController.StateKnockBack.ToKnockBack_Trans())
		{
			GetSM().ChangeState(typeof(StateKnockBack));		
		}
	}
	
	/// <summary>
	/// Leaving clears emote selection and playback, drops this state's camera setting and pauses
	/// the downloads that In resumed.
	/// </summary>
	public override void Out()
	{
		GameFlow.PlayerController.StateActEmote.SetEmoteChosen( string.Empty, -1f );
		GameFlow.PlayerController.StateActEmote.EmotePlaying = string.Empty;

		if (GameFlow.CameraManager) 
		{
			GameFlow.CameraManager.RemoveFollowCamInfo(this);
		}

		GameFlow.SceneData.BackgroundAssetBundleDownloadManager.Paused = true;
	}
	
	private void AddAnims()
	{
		// These keys are the clip names used by CrossFade above. idle01, idleSleepLoop and slip
		// loop; the others clamp on their last frame.
		_animationController.AddAnim (AnimationIdle01, "idle01", WrapMode.Loop);
		_animationController.AddAnim (AnimationIdle02, "idle02", WrapMode.ClampForever);
		_animationController.AddAnim (AnimationIdle03, "idle03", WrapMode.ClampForever);
		_animationController.AddAnim (AnimationIdleSleep, "idleSleep", WrapMode.ClampForever);
		_animationController.AddAnim (AnimationIdleSleepLoop, "idleSleepLoop", WrapMode.Loop);
		_animationController.AddAnim (AnimationSlip, "slip", WrapMode.Loop);
	}
}
