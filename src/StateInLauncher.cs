/*
 * Drives the character through a launcher. OnTriggerEnter remembers an unlocked launcher the
 * character touches, and ToInLauncher_Trans lets another state enter once interaction is pressed
 * near it. In sends a trigger event to the server and waits. InteractionAnswer acts only on the
 * local player's reply, either preparing the launch or returning to idle. Execute then blends the
 * character onto the launcher tip. Once the launcher reports launching, it copies the launch
 * velocities into public fields and switches to StateJump, and Out restores gravity, air flow, z =
 * 0 and the camera.
 */
using UnityEngine;

[RequireComponent(typeof(StateMachine))]
[AddComponentMenu("Characters/States/Core/InLauncher")]

public class StateInLauncher : State
{
	/// <summary>
	/// These are set just before the switch to StateJump. They are not serialized, so they hold
	/// only runtime values.
	/// </summary>
	[System.NonSerialized]
	public float JumpVerticalVelocity;
	[System.NonSerialized]
	public float JumpHorizontalVelocity;
	[System.NonSerialized]
	public float JumpMaxHorizontalVelocity;
	[System.NonSerialized]
	public float JumpHorizontalInputVelocity;
	[System.NonSerialized]
	public bool InLauncher;
	public string AnimationEnterLauncher;
	public string AnimationLaunch;

	/// <summary>
	/// The launcher in range. It is set on trigger enter, cleared on trigger exit only when outside
	/// this state, and cleared after launch.
	/// </summary>
	private LauncherController _currentLauncher;
	private AvatarController _avatarController;
	private AnimationController _animationController;
	private Vector3 _initialFromPos;
	private float _initialInterp;
	private float _finalInterp;
	private Vector3 _fromPosition;
	/// <summary>
	/// True from In until the server reply for this player arrives; Execute does nothing while it
	/// is set.
	/// </summary>
	private bool _waitingForAnswer;
	
	public void Start()
	{
		_avatarController = GetComponent<AvatarController> ();
		_animationController = GetComponent<AnimationController>();
		_currentLauncher = null;
		AddAnims();
	}
	
	/// <summary>
	/// With no current launcher, no event is sent.
	/// </summary>
	public override void In()
	{
		if(_currentLauncher != null)
		{
			ObjectUniqueId oId = _currentLauncher.GetComponent<ObjectUniqueId>();
			_waitingForAnswer = true;
			Trigger_SyncEvent trigSyncEvent = new Trigger_SyncEvent(oId.ObjectId,Clock.time,false,GameFlow.Slave.name,true);
			GameFlow.RoomManager.PushEventInServerQueue (trigSyncEvent);
		}
	}

	public void InteractionAnswer(Trigger_SyncEvent syncEvent)
	{
		string tiggeredByID = syncEvent.TriggeredByID;
		// A reply that arrives after this state was left is discarded; the local player only hears
		// an error sound.
		if (GetSM ().GetCurrentState ().GetType () != typeof(StateInLauncher))
		{
			if(tiggeredByID == GameFlow.Slave.name) 
			{
				GameFlow.HUDWindow.PlayUISound("OnBuyError");
			}
			return;
		}
		
		if(_waitingForAnswer && tiggeredByID == GameFlow.Slave.name)
		{
			_waitingForAnswer = false;
			// Replies triggered by another player are ignored, and this state keeps waiting.
			if (tiggeredByID == GameFlow.Slave.name 
			    && syncEvent.Activate) 
			{
				
				// Both blends restart from 0, and the current position becomes the start of the
				// first blend.
				_currentLauncher.ResetLauncher();
				_initialInterp = 0.0f;
				_finalInterp = 0.0f;
				_initialFromPos = transform.position;
				_avatarController.AvatarPhys.StopVelocity();
				_avatarController.AvatarPhys.IsGravityEnabled = false;
				_avatarController.AvatarPhys.IsAirFlowEnabled = false;
				_currentLauncher.AvatarLaunchCallback(transform);
				GameFlow.CameraManager.GetFollowCam().SetCamSetting(FollowCamDefines.FollowCamModes.InLauncher
				                                                          , FollowCamDefines.FollowCamPriority.Lowest
				                                                          , transform
				                                                          , 0.5f 
				                                                          , this) ;
				_animationController.CrossFade("EnterLauncher", 0.15f);
				_currentLauncher.EnableMovement = false;
			}
			else if(tiggeredByID == GameFlow.Slave.name &&
			        !syncEvent.Activate)
			{
				GameFlow.HUDWindow.PlayUISound("OnBuyError");
				GetSM().ChangeState(typeof(StateIdle));
			}
		}
	}
	
	public override void Execute()
	{
		if(!_waitingForAnswer)
		{
			// While EnterLauncher plays, the character blends from its entry position to the tip
			// at 3 per second, about 0.33 s. Afterwards it blends from the position at that moment
			// at 5 per second, about 0.2 s, then tracks the tip.
			if(!_animationController.IsPlaying("EnterLauncher"))
			{
				_currentLauncher.EnableMovement = true;
				if(_finalInterp == 0f)
				{
					// _finalInterp is 0 only on the first frame after the enter clip, so the start
					// position is captured once.
					_fromPosition = _avatarController.transform.position;
				}
				
				_finalInterp += 5.0f * Time.deltaTime;
				if (_finalInterp > 1.0f)
				{
					_finalInterp = 1.0f;
				}
				
				Vector3 position = new Vector3();
				
				// Linear blend: at 0.4 the character sits 40% of the way from _fromPosition to the
				// tip.
				position = _finalInterp * _currentLauncher.GetLauncherTip() + (1.0f - _finalInterp) * _fromPosition;
				
				_avatarController.transform.position = position;
				InLauncher = true;
			}
			else
			{				
				_initialInterp += 3.0f * Time.deltaTime;
				if(_initialInterp > 1.0f)
				{
					_initialInterp = 1.0f;
				}
				Vector3 intermediatePos = new Vector3();
				intermediatePos = (1.0f - _initialInterp) * _initialFromPos + _initialInterp * _currentLauncher.GetLauncherTip();
				
				_avatarController.transform.position = intermediatePos;
			}
			
			InLauncherToLaunch_Trans();
		}
	}
	
	public override void Out()
	{
		Vector3 position = new Vector3();
		position = _avatarController.transform.position;
		// Depth is flattened to 0 on exit.
		position.z = 0f;
		_avatarController.transform.position = position;
		if(GameFlow.HUDWindow.Launcher.Menu != null)
		{
			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Launcher);
		}
		
		if(_currentLauncher != null)
		{
			_currentLauncher.ResetLauncher();
		}
		InLauncher = false;
		
		GameFlow.CameraManager.RemoveFollowCamInfo(this);		
		_avatarController.AvatarPhys.IsGravityEnabled = true;
		_avatarController.AvatarPhys.IsAirFlowEnabled = true;
	}
	
	public void InLauncherToLaunch_Trans()
	{
		// Camera shake strength scales with launch power: a ratio of 0 gives 0.5, 0.5 gives 1.75,
		// and 1 gives 3.
		if(_currentLauncher.IsLaunching())
		{
			float grade = _currentLauncher.GetLaunchPowerRatio();
			const float lowValue = 0.5f;
			const float highValue = 3f;
			
			float finalValue = (1.0f - grade) * lowValue + grade * highValue;
			GameFlow.CameraManager.SetCamShake(1f, finalValue, 15);
			
			JumpVerticalVelocity = _currentLauncher.GetVerticalLauncherVelocity();
			// Horizontal velocity takes the launcher's direction sign.
			JumpHorizontalVelocity = _currentLauncher.GetHorizontalLauncherVelocity() * _currentLauncher.GetHorizontalSign();
			JumpMaxHorizontalVelocity = _currentLauncher.MaxLaunchVelocity;
			JumpHorizontalInputVelocity = _currentLauncher.MaxHorizontalInputVelocity;
			GetSM().ChangeState(typeof(StateJump));
			// Cleared after the state change, so ToInLauncher_Trans no longer sees this launcher.
			_currentLauncher = null;
		}
	}
	
	public bool ToInLauncher_Trans()
	{
		return (_currentLauncher != null && GameFlow.InputController.HasBeenPressed(GameGlobals.InteractionInput));
	}
	
	void OnTriggerEnter(Collider hit)
	{
		// Locked launchers are ignored, and the last unlocked launcher entered replaces any
		// earlier one.
		LauncherController launcherController = hit.GetComponent<LauncherController>();
		if(launcherController != null)
		{
			LauncherEventController launchEvt = launcherController.GetComponent<LauncherEventController>();
			if(!launchEvt.InteractionLocked)
			{	
				GameFlow.Log("Setting current launcher " + launcherController.name );
				_currentLauncher = launcherController;
			}
		}
	}
	
	void OnTriggerExit(Collider hit)
	{
		LauncherController launcherController = hit.GetComponent<LauncherController>();
		// While in this state, the launcher is kept even after the trigger is left, because
		// Execute and the launch still use it.
		if(launcherController != null && launcherController == _currentLauncher &&
		    GetSM().GetCurrentState() != this)
		{
			GameFlow.Log("Setting current launcher to Null " );
			_currentLauncher = null;
		}
	}
	
	public LauncherController GetCurrentLauncher()
	{
		return _currentLauncher;
	}
	
	public void SetCurrentLauncherToNull()
	{
		_currentLauncher = null;
	}
	
	private void AddAnims()
	{
		_animationController.AddAnim(AnimationEnterLauncher, "EnterLauncher", WrapMode.ClampForever);
		_animationController.AddAnim(AnimationLaunch, "launch", WrapMode.ClampForever);
	}
}
