/*
 * Runs a player-operated launcher. AvatarLaunchCallback seats an object, and Update turns its Jump
 * hold into a 0..1 charge and its D-pad into an angle. Releasing Jump pushes a trigger event to
 * the server and blocks input until InteractionAnswer accepts a trigger event; that plays the
 * launch and empties the launcher. LauncherEventController turns CurrentAnimName, CurrentAnimSpeed
 * and CurrentAngle into sync events, and the velocity getters combine the stored power ratio with
 * the angle.
 */
using UnityEngine;

[RequireComponent (typeof(SoundController))]
[AddComponentMenu("GameObjects/Launchers/LauncherController")]
public class LauncherController : DataComponentAccessor {
    [MQ] public float RotationSpeed = 50.0f;
    public float AngleLimit = 45.0f;
    [MQ] public float MaxLaunchVelocity = 20.0f;
    [MQ] public float MinLaunchVelocity = 12.0f;
    public string AimingSound = string.Empty;
    public string ChargeSound = string.Empty;
    public AnimationClip AnimationLauncherCharging = null;
    public AnimationClip AnimationLauncherLaunching = null;
    public AnimationClip AnimationLauncherGetIn = null;
    public Transform LauncherTip = null;
    public Transform LauncherRotator = null;
    private string _currentAnimName = string.Empty;
    /// <summary>
    /// While charging, this also holds the 0..1 charge level that becomes the launch power ratio.
    /// </summary>
    private float _currentAnimSpeed = 1.0f;

    public float MaxChargeTime = 1.5f;
    public float MaxHorizontalInputVelocity = 3.0f;  // Max control speed
    public float DisableChargeTime = 5.0f;

    private float _chargeTime = 0.0f;
    private Transform _objInLauncher;
    private float _currentAngle = 0.0f;
    private InputController _inputController;
    private float _backRotationSpeed = 100.0f;
    private bool _enableMovement;
    private AnimationController _animationController;
    private float _launchPowerRatio = 0.0f;
    private LauncherEventController _eventController;
    private SoundController _soundController;
    /// <summary>
    /// True between pushing the trigger event and receiving InteractionAnswer; while it is set,
    /// Update ignores Jump.
    /// </summary>
    private bool _waitingForAnswer = false;
    private bool _isSlaveInLauncher = false;
	private UILauncher _uiLauncher = null;

	/// <summary>
	/// True once Jump was held while seated, and required for a release to launch.
	/// </summary>
	bool spacebarPressedDown = false;
	float launchTime;
	
	public string CurrentAnimName
	{
		get { return _currentAnimName; }	
	}

	public float CurrentAnimSpeed
	{
		get { return _currentAnimSpeed; }	
	}
	
    public bool EnableMovement
    {
        get
        {
            return _enableMovement;
        }
        set
        {
            _enableMovement = value;
        }
    }

    public float CurrentAngle
    {
		get
		{
			return _currentAngle;
		}
    }

    public SoundController SoundController
    {
        get
        {
            return this._soundController;
        }
    }

    public AnimationController AnimationController
    {
        get
        {
            return this._animationController;
        }
    }

    public float EnergyLevel
    {
        get
        {
            return this._launchPowerRatio;
        }
    }

    public bool IsSlaveInLauncher
    {
        get
        {
            return this._isSlaveInLauncher;
        }
    }

    public UILauncher UILauncher
    {
        get
        {
            return this._uiLauncher;
        }
    }

    public bool IsPlayerInLauncher
    {
        get
        {
			return _objInLauncher != null;
        }
    }

    // Use this for initialization
    public void Start () {        
        _animationController = GetComponent<AnimationController>();
       // Clips are added to the Animation found in the children; the names launching, charging and
       // getin are the ones later sent in animation events.
       _animationController.RegisterAnimation(GetComponentInChildren<Animation>());
		_soundController = GetComponent<SoundController>();
        _eventController = GetComponent<LauncherEventController>();

        if (_soundController != null)
        {
            _soundController.AddSoundBank (ChargeSound);
            _soundController.AddSoundBank (AimingSound);
        }

        _animationController.AddAnim(this.AnimationLauncherLaunching, "launching", WrapMode.ClampForever); 
        _animationController.AddAnim(this.AnimationLauncherCharging, "charging", WrapMode.Loop); 
        _animationController.AddAnim(this.AnimationLauncherGetIn, "getin", WrapMode.Once);

        _enableMovement = false;
        spacebarPressedDown = false;
    }

    // Update is called once per frame
    public void Update()
    {
        // Incoming events are applied before this frame's changes are generated, so a trigger
        // answer processed now has already cleared the occupant before input is read below.
        _eventController.ProcessSyncEvents();
        _eventController.GenerateSyncEvents();

        RotateLauncher();

        // Charging and release are handled only while an object is seated, movement is enabled and
        // no trigger answer is pending.
        if(_objInLauncher != null && _enableMovement && !_waitingForAnswer)
        {
            if(_inputController.HasBeenPressed("Jump") || _inputController.IsPressed("Jump"))
            {				
				spacebarPressedDown = true;
				
                _launchPowerRatio = _currentAnimSpeed;
		        
                if(_chargeTime == 0.0f && AnimationLauncherCharging != null)
                {
                    _currentAnimName = "charging";
                    if (ChargeSound != null)
                    {
                        _soundController.PlaySound(ChargeSound, this.transform, -1, true, 1.0f);
                    }
                }

                _chargeTime += Time.deltaTime;

                // Example with MaxChargeTime 1.5 and DisableChargeTime 5: holding 0.75 s gives
                // 0.5, and from 1.5 s the clamp keeps 1.0. After 5 s the level falls by 2/1.5 per
                // second and reaches 0 at 5.75 s.
                if (_chargeTime < DisableChargeTime)
                {
                    _currentAnimSpeed = _chargeTime / MaxChargeTime;
                }
                else
                {
                    _currentAnimSpeed = 1.0f - 2.0f * (_chargeTime - DisableChargeTime) / MaxChargeTime;
                }
                
                if (_currentAnimSpeed > 1.0f)
                {
                    _currentAnimSpeed = 1.0f;
                }
                else if (_currentAnimSpeed < 0.0f)
                {
                    _currentAnimSpeed = 0.0f;
                }
                
                if (_animationController)
                {
                    _currentAnimName = "charging";
                }
            }
            else
            {
                // Any frame without Jump restarts the charge time from zero, but the level keeps
                // its last value for the release test below.
                _chargeTime = 0.0f;
            }

            // A release at level 0, as after holding past the over-charge window, does not launch.
            if (_inputController.HasBeenReleased("Jump") && _currentAnimSpeed != 0 && spacebarPressedDown)
            {
                _launchPowerRatio = _currentAnimSpeed;
                // From here _currentAnimSpeed is an animation speed again (1), and the charge
                // level lives only in _launchPowerRatio.
                _currentAnimSpeed = 1.0f;
                _waitingForAnswer = true;
                // Nothing fires here; the launch happens in InteractionAnswer when a trigger event
                // is processed.
                Trigger_SyncEvent triggerEvent = new Trigger_SyncEvent(_eventController.ObjectID, Clock.time, false, GameFlow.Slave.name, false);
                GameFlow.RoomManager.PushEventInServerQueue(triggerEvent);
            }

        }

        // Once the one-shot getin clip has finished, the name switches to chargingslave at speed
        // 0.7. The event controller strips slave from it and sends charging to the server only.
        if(_animationController.CurrentlyPlayingAnimationName == "getin" && !_animationController.IsPlaying("getin") && _currentAnimName == "getin")
        {
           _currentAnimName = "chargingslave";
           _currentAnimSpeed = 0.7f;
        }
    }
    
    /// <summary>
    /// Callback for MenuInstantiateDone, subscribed in AvatarLaunchCallback when the launcher menu
    /// is not yet loaded. It unsubscribes itself first, then binds the menu's UILauncher to the
    /// occupant's input.
    /// </summary>
    public void OpenMenuLoadedLauncher(string menuToOpen, object data)
	{
		GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedLauncher;
	
		if (menuToOpen == GameFlow.HUDWindow.Launcher.MenuName)
		{
			_inputController = _objInLauncher.GetComponent<InputController>();
			_uiLauncher = GameFlow.HUDWindow.Launcher.Menu.GetComponent<UILauncher>();
			_uiLauncher.SetParameters(_inputController);
			_uiLauncher.ShowCannonUI(true, this.transform);
		}
	}
	
	public void RotateLauncher()
    {
        // Aiming needs a seated object and EnableMovement; otherwise the angle swings back toward
        // zero at _backRotationSpeed degrees per second.
        if (_objInLauncher != null && _enableMovement)
        {
            float rotInput = _inputController.GetDPad().x;
            if (rotInput != 0)
            {
                float angleDelta = -rotInput * RotationSpeed * Time.deltaTime;

                // Example with AngleLimit 45, angle 44 and step +2: 46 exceeds the limit, so the
                // step becomes 45 - 44 = 1 and the angle stops at 45.
                if (Mathf.Abs(angleDelta + _currentAngle) > AngleLimit)
                {
                    angleDelta = Mathf.Sign(angleDelta) * AngleLimit - _currentAngle;
                }
                _currentAngle += angleDelta;
            }
        }
        else
        {
            // the launcher angle is not reset for other players otherwise
            if (_currentAngle != 0)
            {
                float currentSign = Mathf.Sign(-_currentAngle);
                float angleDelta = currentSign * _backRotationSpeed * Time.deltaTime;
                // Example: an angle of 1 at 100 degrees per second with deltaTime 0.016 gives a
                // step of -1.6. The sum -0.6 passes zero, so the step becomes -1 and the angle
                // lands exactly on 0.
                if ((angleDelta + _currentAngle < 0 && currentSign < 0) || (angleDelta + _currentAngle > 0 && currentSign > 0))
                {
                    angleDelta = -_currentAngle;
                }
                _currentAngle += angleDelta;
            }
        }
    }

    public Vector3 GetLauncherTip()
    {
        return LauncherTip.position;
    }

    /// <summary>
    /// Seats objInLauncher: takes its InputController, hides the interaction key and opens the
    /// launcher menu if it is not loaded yet. When a get-in clip exists, it also starts that clip
    /// and records launchTime.
    /// </summary>
    public void AvatarLaunchCallback(Transform objInLauncher)
    {
        _objInLauncher = objInLauncher;
        _inputController = _objInLauncher.GetComponent<InputController>();
        // Reset so that only a Jump pressed after seating counts toward a release.
        spacebarPressedDown = false;
        InteractionKeyTrigger trigger = transform.GetComponentInChildren<InteractionKeyTrigger>() as InteractionKeyTrigger;
        if (trigger != null)
        {
            trigger.PlayerIn = false;
        }
        GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
        if (GameFlow.HUDWindow.Launcher.Menu == null)
        {
            GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuLoadedLauncher;
            GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.Launcher);
        }


        if (AnimationLauncherGetIn != null)
        {
            this._currentAnimName = "getin";
			launchTime = Clock.time;
        }
        
    }

    public float GetLaunchPowerRatio()
    {
        return _launchPowerRatio;
    }

    /// <summary>
    /// Speed is interpolated between MinLaunchVelocity and MaxLaunchVelocity by the power ratio,
    /// then split by the angle. With ratio 0.5, 12 and 20 give 16; at 30 degrees the vertical part
    /// is 16·cos30 ≈ 13.9 and the horizontal part is 16·sin30 = 8.
    /// </summary>
    public float GetVerticalLauncherVelocity()
    {
        float moduleVelocity = _launchPowerRatio * MaxLaunchVelocity + (1.0f - _launchPowerRatio) * MinLaunchVelocity;
        return (Mathf.Cos(Mathf.Abs(_currentAngle) * Mathf.Deg2Rad) * moduleVelocity);
    }

    public float GetHorizontalLauncherVelocity()
    {
        float moduleVelocity = _launchPowerRatio * MaxLaunchVelocity + (1.0f - _launchPowerRatio) * MinLaunchVelocity;
        return (Mathf.Sin(Mathf.Abs(_currentAngle) * Mathf.Deg2Rad) * moduleVelocity);
    }

    /// <summary>
    /// Direction for the horizontal velocity: the opposite of the angle's sign, or 0 when the angle
    /// is within 0.01 degrees of zero.
    /// </summary>
    public float GetHorizontalSign()
    {
        if(Mathf.Abs(_currentAngle) > 0.01f)
        {
            return Mathf.Sign(-_currentAngle);
        }
        else
        {
            return 0.0f;
        }
    }

    public void ResetLauncher()
    {
        _chargeTime = 0.0f;
        _launchPowerRatio = 0.0f;
    }


    public bool IsLaunching()
    {
        if(_objInLauncher == null)
        {
            return true;
        }

        return false;
    }

    //Called by LauncherEvent
    public void InteractionAnswer(Trigger_SyncEvent syncEvent)
    {
        // Accepts the answer it is waiting for, or a deactivating trigger from the local Slave
        // while the launcher is occupied; anything else is ignored.
        if (_waitingForAnswer || (!syncEvent.Activate && syncEvent.TriggeredByID == GameFlow.Slave.name && _objInLauncher != null))
        {
			// Elapsed time since launchTime is logged twice: as whole seconds in the label and in
			// milliseconds as the value.
			int seconds = (int)(Clock.time - launchTime);
			GoogleAnalytics.LogGoogleAnalytics( "MQ","CannonTrigger", "waitingForAnswer=" + _waitingForAnswer + ";spacebarPressedDown=" + spacebarPressedDown + ";seconds=" + seconds, (1000 * (Clock.time - launchTime)).ToString());
            _waitingForAnswer = false;
            if (AnimationLauncherLaunching != null)
            {
                _currentAnimName = "launching";

                if (ChargeSound != null)
                {
                    _soundController.StopSoundByName (ChargeSound);
                }

                if (!string.IsNullOrEmpty(AimingSound))
                {
                    _soundController.StopSoundByName (AimingSound);
                }

            }

            // Emptying the launcher stops input handling and lets RotateLauncher swing the angle
            // back to zero.
            _objInLauncher = null;
        }
    }

	void OnApplicationQuit()
	{
		RemoveDelegateListener();
	}

	private void RemoveDelegateListener()
	{
		if(GameFlow.HUDWindow != null)
			GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedLauncher;
	}
	
	void OnDisable()
	{
		RemoveDelegateListener();
	}

	void OnTriggerEnter( Collider hit )
	{
		if(hit.gameObject.tag == "Player")
		{
			GameFlow.HUDWindow.InteractionKey.DisplayKey(true, this, this.transform);
		}
	}

	void OnTriggerExit( Collider hit )
	{
		if(hit.gameObject.tag == "Player")
		{
			GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
		}
	}
}
