using System;
using System.Globalization;
using UnityEngine;
using A2m.Server;

/// <summary>
/// Set of functions needed to update the live party members who are
/// displayed on the party hud.
/// </summary>

#region Required Components
[AddComponentMenu("UI/HUD/UIPartyMember")]
#endregion
public class UIPartyMember : MonoBehaviour
{
/*-*************************************
		Local Variables.
	***************************************/
/// <summary>
	/// Unique user id.
	/// </summary>
	private int _userId = -1;

	/// <summary>
	/// this member's number.
	/// </summary>
	private int _memberNumber;
	
	/// <summary>
	/// If false, means that the character is currently not in the room.
	/// </summary>
	private bool _isInRoom;
	private bool _isSelected;
	private bool _isWaterMeterShown = false;
	private bool _childObjectsActive = true;
	private const string LOW_HEALTH_SOUND = "OnLowHealth";
	private const string ULTRA_LOW_HEALTH_SOUND = "OnUltraLowHealth";

	/// <summary>
	/// indicates if player shouldn't be allowed to bring up menus because invalid (i.e. a trader wants to trade a unavailable item)
	/// </summary>
	private bool _isSelectable = true;
	private float _underwaterTimerDuration = 30.0f;
	private float _maxSelectionDistance = 30.0f;
	private float _underwaterTimer;
	private float _oxigenLevel = 1.0f;	
	
	/// <summary>
	/// The name of the party member.
	/// </summary>
	private string _name = string.Empty;

    private string _tradeWaitResponse = "SOC_TRADEWAITRESPONSE";
	private bool _canTrade = true;

    /// <summary>
    /// our slave controller
    /// </summary>
    private SlaveController _slaveController;	

	private int _currentHealth;
	private int _currentMaxHealth;
	public Color DamageColor = new Color(1.0f, 0.33f, 0.33f);

    /// <summary>
    /// Rate at which the meter increase or decrease
    /// </summary>
    private float _increaseSpeed = 40f;
    private float _lowHealthRatio = 0.25f;
    private float _ultraLowHealthRatio = 0.1f;
	private float _initialeRatio;
	private float _finalRatio;
	private float _initMeterOffWidth;

    private bool _isPlayerInUltraLowHealthState = false;
    private bool _isPlayerInLowHealthState = false;

    /// <summary>
    /// our face edge icon.
    /// </summary>
    private UIButton _faceEdgeIcon;
	private UITexture _uiSnapshot;
	private UITexture _uiPlayerStatus;
	private UILabel _uiStatusIcon;
	private UIContainer _uiMainContainer;
	private UILabel _healthPointsLabel;
	private UILabel _zenveLinCounterLabel;
	private UILabel _uiBucket;
	private UIContainer _uiStatusEffectZoneContainer;
	private UIStatusEffectZone _uiStatusEffectZone;
	private UILabel _uiPlayerName;
	private UILabel _healthMeterOffLabel;
    private UILabel _healthHeart;	
	private FriendInformation _chatBubble;
	private UIPartyMemberInspect _uiPartyMemberInspect;

	private UITransitionHandler _meterTransitionHandler;
	private UIPetEnergyMeter _petEnergyMeter;

	public Texture[] PartyMemberStatusTextures;
	public Texture Background;

    public Texture2D GroupLeaderIcon;
    public Texture2D DoNotDisturbIcon;
    public Texture2D LookingForGroupIcon;

    public Vector2 HealthPointsLabelDefaultPos;
    public Vector2 HealthPointsLabelWithPetPos;
	
	/*-*************************************
		Properties.
	***************************************/
	public bool IsInRoom
	{
		get{return _isInRoom; }
	}
	
	public bool IsSelected
	{
		get{return _isSelected;}
	}
	
	public bool IsSelectable
	{
		get{return _isSelectable;}
	}
	
	public int UserId
	{
		get{return _userId;}
	}
	
	public int MemberNumber
	{
		get{return _memberNumber;}
	}
	
	public string Name
	{
		get{return _name;}
	}
	
    public UIButton FaceEdgeIcon
    {
        get{return _faceEdgeIcon;}
    }
	
	public UITexture UISnapshot
	{
		get{return _uiSnapshot;}
	}
	
	public float OxygenLevel
	{
		get{return _oxigenLevel;}
	}
	
	public bool CanTrade
	{
		get { return _canTrade; }
		set { _canTrade = value; }
	}
	
	public void SetSnapShotInProgress(bool inProgress)
	{
		if(_slaveController != null)
		{
			_slaveController.SetSnapShotInProgress(inProgress);
		}
	}
	
	/// <summary>
	/// Sets the user unique ID.
	/// </summary>
	public void SetUserId(Int32 userId)
	{
		_userId = userId;
	}
	
	/// <summary>
	/// Causes the party member frame to be displayed.
	/// </summary>
	public void DisplayFrame(bool display)
	{
		_uiMainContainer.SetDisplay(display);
	}
	
	public bool IsDisplayed()
	{
		return _uiMainContainer.GetDisplay();
	}	
	
	public UIStatusEffectZone GetUIStatusEffectZone()
	{
		return _uiStatusEffectZone;
	}	
	
	public SlaveController GetSlaveController()
	{
		return _slaveController;
	}

    /// <summary>
    /// Resets the player's underwater timer
    /// </summary>
    public void ResetWaterTimer()
    {
        _underwaterTimer = 0;
        _oxigenLevel = 1;
    }
	
	public void RefreshHealth()
	{
		// no need to update the health text. This will be done in the next frame.
		_currentHealth = 0;
		_currentMaxHealth = 0;
	}

	#region MonoBehaviour Functions
	/// <summary>
	///	Start this instance.
	/// Retrieves our script components.
	/// Initialize our name and set our inactive texture for our
	/// face edge icon.
	/// </summary>
	public void Start()
	{
		// The member number is the last character of this GameObject's name, so the name must end
		// in one digit. "PartyMember3" gives 3, and a name ending in a letter makes int.Parse
		// throw. Member 1 is treated as the local player throughout this class.
		_memberNumber = int.Parse( gameObject.name.Substring(gameObject.name.Length - 1),CultureInfo.InvariantCulture);
		
		_faceEdgeIcon = (transform.FindChild("1_FaceEdgeIcon" + _memberNumber) as Transform).GetComponent<UIButton>();
		_uiSnapshot = (transform.FindChild("6_PlayerIconSnapShot") as Transform).GetComponent<UITexture>();		
		_healthMeterOffLabel = (transform.FindChild("5_HealthMeterOff") as Transform).GetComponent<UILabel>();
		_healthPointsLabel = (transform.FindChild("4_HealthPoints") as Transform).GetComponent<UILabel>();
		_uiStatusEffectZoneContainer = (transform.FindChild("7_StatusEffectZone") as Transform).GetComponent<UIContainer>();
		_uiStatusIcon = (transform.FindChild("2_StatusIcon") as Transform).GetComponent<UILabel>();
        _uiBucket = (transform.FindChild("0_Bucket") as Transform).GetComponent<UILabel>();
		_uiStatusEffectZone = (transform.FindChild("7_StatusEffectZone") as Transform).GetComponent<UIStatusEffectZone>();		
		_uiPlayerName = (transform.FindChild("3_PlayerName") as Transform).GetComponent<UILabel>();
		_meterTransitionHandler = (transform.FindChild("5_HealthMeterOff") as Transform).GetComponent<UITransitionHandler>();
		_uiPlayerStatus = (transform.FindChild("8_PlayerStatus") as Transform).GetComponent<UITexture>();
		
		if(transform.FindChild("11_ZenveLinCount") != null)
        {
		 	_zenveLinCounterLabel = (transform.FindChild ("11_ZenveLinCount") as Transform).GetComponent<UILabel> ();
        }
		
		_uiMainContainer = GetComponent<UIContainer>();
		
		// Initialize the width of the meters to 0.
		_initMeterOffWidth = _healthMeterOffLabel.RenderWindow.WindowParams.width;
		_healthMeterOffLabel.RenderWindow.WindowParams.width = 0f;
		
		// Retrieve the UI script attached to the energy meter prefab attached to this gameobject
		Transform uiTransform = transform.FindChild("PetEnergy");
		if(uiTransform != null)
		{
			_petEnergyMeter = (uiTransform as Transform).GetComponent<UIPetEnergyMeter>();
		}

        // get the heart GameObject
        Transform heartTransform = transform.FindChild("10_Heart") as Transform;
        if (heartTransform != null)
        {
            _healthHeart = heartTransform.GetComponent<UILabel>();
        }
        // The absolute value is used so a negative width still yields a positive base for the
        // transition duration.
        _initMeterOffWidth = Mathf.Abs(_initMeterOffWidth);

		
		Transform zoneInspectTrans = transform.FindChild("10_Inspect");
		if(zoneInspectTrans != null)
		{
			_uiPartyMemberInspect = (zoneInspectTrans as Transform).GetComponent<UIPartyMemberInspect>();
		}
		
		// The localization key is overwritten in place by its text. This only works once, which
		// holds because Start runs once.
		GameGlobals.LocalizationHandler.GetUIText(_tradeWaitResponse, out _tradeWaitResponse);
	}

    /// <summary>
    /// Set a reference on the friend's info GameObject in the 3D scene, in order to be able to change the icon
    /// </summary>
    /// <param name="friendInformation">Friend's info</param>
    public void SetChatBubbleInstance(FriendInformation friendInformation)
    {
        _chatBubble = friendInformation;
    }
	
	
	
	private void SetChildGameObjectsActive(bool abActive)
	{
		_faceEdgeIcon.gameObject.active = abActive; 
		_uiSnapshot.gameObject.active = abActive;
		_healthMeterOffLabel.gameObject.active = abActive;
		_healthPointsLabel.gameObject.active = abActive;
		_uiStatusEffectZoneContainer.gameObject.active = abActive;
		_uiStatusIcon.gameObject.active = abActive;
		_uiBucket.gameObject.active = abActive;
		_uiPlayerName.gameObject.active = abActive;
		
		_childObjectsActive = abActive;
	}
	
	/// <summary>
	/// Update this instance does all the face edge icon
	/// state updates and also updates the character health text
	/// and the status display areas.
	/// </summary>
	private void Update()
	{
		// A hidden frame deactivates its children once and returns early, so no selection, health
		// or water logic runs while it is hidden.
		if (!_uiMainContainer.GetDisplay())
        {
			if (_childObjectsActive)
			{
				SetChildGameObjectsActive(false);
			}
            return;
        }
		else if (!_childObjectsActive)
		{
			SetChildGameObjectsActive(true);
		}
		
		// A member counts as loading when out of the room, when it has no avatar yet, or while its
		// snapshot is in progress.
		bool isLoading = (!_isInRoom  ||  _slaveController == null || _slaveController.IsSnapShotInProgress());
		
		// Member 1 is skipped here, so the local player's frame is never dimmed and never loses
		// selectability.
		if ((_memberNumber != 1) && (_slaveController != null) && !isLoading && GameFlow.Player != null)
        {
			float deltaX = GameFlow.Player.transform.position.x - _slaveController.transform.position.x;
	        float deltaY = GameFlow.Player.transform.position.y - _slaveController.transform.position.y;
	        float deltaZ = GameFlow.Player.transform.position.z - _slaveController.transform.position.z;
			
        	// Compares squared XY distance against the squared limit, so no square root is needed.
        	// With a limit of 30, a member 18 across and 24 up is exactly 30 away and is not
        	// selectable. The depth gap must also stay under 2.5.
        	_isSelectable = (deltaX*deltaX + deltaY*deltaY < _maxSelectionDistance*_maxSelectionDistance ) && Mathf.Abs(deltaZ) < 2.5f;
			// Members out of range are dimmed to 0.6 alpha. The alpha is only written when it
			// differs from the current value.
			float targetAlpha = _isSelectable ? 1.0f : 0.6f;
			
			if (_uiMainContainer.GetAlpha() != targetAlpha)
				_uiMainContainer.SetAlpha(targetAlpha);
        }

        // Loading wins over death, so a member with no avatar shows as Disconnected. Dead needs a
        // bound avatar with health at or below 0.
        PartyMemberDefines.PartyMemberStatus currentCharacterStatus = isLoading ? PartyMemberDefines.PartyMemberStatus.Disconnected :
            _slaveController != null && _slaveController.Health <= 0 ? PartyMemberDefines.PartyMemberStatus.Dead : PartyMemberDefines.PartyMemberStatus.Normal;

	    switch (currentCharacterStatus)
	    {
        case PartyMemberDefines.PartyMemberStatus.Dead:
		case PartyMemberDefines.PartyMemberStatus.Disconnected:
	            // The hide steps are gated on the snapshot being visible, so they run once on the
	            // switch rather than every frame.
	            if (_uiSnapshot.GetDisplay())
	            {
                    _faceEdgeIcon.SetDisplay(currentCharacterStatus == PartyMemberDefines.PartyMemberStatus.Dead);
		        	_healthPointsLabel.SetDisplay(false);
					_healthMeterOffLabel.SetDisplay(false);
			        _uiSnapshot.SetDisplay(false);
                    if (_healthHeart != null)
                    {
                        _healthHeart.SetDisplay(false);
                        _healthHeart.StopScaling();
                    }

                    _uiBucket.StopFlashing();
                    if (_slaveController != null)
                    {
                        _slaveController.StopFlashing();
                    }
        	    }
        		
				// The status textures are indexed by the enum's integer value, so the array needs
				// entries at the Dead and Disconnected positions.
				_uiPlayerStatus.SetTexture(PartyMemberStatusTextures[(int)currentCharacterStatus]);
        	    _uiPlayerStatus.SetDisplay(true);
				
	            break;
	        case PartyMemberDefines.PartyMemberStatus.Normal:
        	    // The show steps run only on the switch back from Dead or Disconnected, when the
        	    // snapshot is still hidden.
        	    if (!_uiSnapshot.GetDisplay())
        	    {
                    _faceEdgeIcon.SetDisplay(true);
        		    _healthPointsLabel.SetDisplay(true);
					_healthMeterOffLabel.SetDisplay(true);
        		    _uiSnapshot.SetDisplay(true);
                    if (_healthHeart != null)
                    {
                        _healthHeart.SetDisplay(true);
                    }                    
	            }
				
				_uiPlayerStatus.SetDisplay(false);
	            break;
        	
	        default:
	            Debug.LogWarning("WARNING : UIPartyMember.cs : Update() : No specific steps specified for the current player state : " + currentCharacterStatus);
	            break;
	    }

        UpdateHealth(currentCharacterStatus);
        UpdateWaterMeter();
	}
	#endregion

	public void SetName(string name)
	{
		_name = name;
		
		if(_uiPartyMemberInspect != null)
		{
			_uiPartyMemberInspect.SetPlayerName(name);
		}
		
		if(_uiPlayerName != null)
		{
			_uiPlayerName.SetText(name);
		}
	}
	
	public void SetZenveLin()
	{
		if(_zenveLinCounterLabel != null)
		{
			_zenveLinCounterLabel.SetText(GameFlow.GetFormattedCount(GameGlobals.CharacterInfos.PlayerInfos.Character.ZenveLin));
		}
	}
		
	/// <summary>
	/// Causes the set slave controller to be called or clears the slave controller to 
	/// be nothing.
	/// </summary>
	/// <param name='inRoom'>
	/// In room.
	/// </param>
	public void SetInRoomStatus(bool inRoom)
	{
		_isInRoom = inRoom;	

		if (!inRoom)
		{	
			_slaveController = null;
			
			_uiStatusEffectZoneContainer.SetDisplay(false);
		}
		else if (inRoom)
		{
			_uiStatusEffectZoneContainer.SetDisplay(true);
			
			if (_slaveController == null)
			{
				SetSlaveController();
			}
		}
	}

	public bool SetSelectStatus(bool selected)
	{	
		// Selection is refused unless the member is in the room, has an avatar and is selectable.
		// The icon is updated even when the result is false.
		_isSelected = false;

		if ( selected && _isInRoom && _slaveController != null && _isSelectable)
			_isSelected =  selected; 
			
		_faceEdgeIcon.ButtonSelection(_isSelected);
		
		return _isSelected;
	}
	
	public void SetStatusIcon(bool isLeader, int interactionStatus)
	{
		if (isLeader)
		{
			_uiStatusIcon.ChangeNormalBackground(GroupLeaderIcon);
		}
		else if (CharacterLightData.IsInteractionActive(CharacterLightData.InteractionStatus.DoNotDisturb, interactionStatus))
		{
			_uiStatusIcon.ChangeNormalBackground(DoNotDisturbIcon);
		}
		else if ( CharacterLightData.IsInteractionActive(CharacterLightData.InteractionStatus.LookingForGroup, interactionStatus) )
		{
			_uiStatusIcon.ChangeNormalBackground(LookingForGroupIcon);
		}
		else
		{
			_uiStatusIcon.ChangeNormalBackground(null);
		}
		
		// only show it if character is registered
		_uiStatusIcon.SetDisplay(GameGlobals.CharacterInfos.PlayerInfos.Character.Registered && _uiStatusIcon.GetNormalBackground() != null);
	}
		
	/// <summary>
	/// Closes this instance.
	/// </summary>
	public void Close()
	{
		_isInRoom = false;
		
		_uiStatusEffectZone.Clear();
		_slaveController = null;
		
		DisplayFrame(false);
	}
	
	///<summary>
	///How is the player represented in the 3D environment? care of this class.
	///</summary>
	public void SetSlaveController()
	{
		// If no avatar exists for this user id, the controller stays null and the frame shows as
		// Disconnected until this is called again.
		if (GameFlow.RoomManager.Avatars.ContainsKey(_userId))
		{
			_slaveController = GameFlow.RoomManager.Avatars[_userId].GetComponent<SlaveController>();
			_slaveController.RefreshStatusEffectZoneUI();
			
			// Forced so the low-health state is computed as soon as the avatar is bound, even with
			// no damage yet.
			ComputeHealthState(true);
		}	
	}
	
	/// <summary>
	/// Displays a picture in the user's bubble.
	/// </summary>
	/// <param name='texture'>
	/// the texture to display.
	/// </param>
	public void DisplayQuickChatMsg(Texture texture, int indexSound)
	{
		if (GetSlaveController() == null   ||  GameFlow.Player == null  || !IsInRoom)
			return;		

		Vector3 sourceVector = GetSlaveController().gameObject.transform.position;
		Vector3 screenPos = GameFlow.SceneCamera.WorldToScreenPoint(sourceVector);
		
		//Adapt resolution
		screenPos.x = screenPos.x*(800/(float)Screen.width);
		screenPos.y = screenPos.y*(600/(float)Screen.height);
		
		//Reverse if not on screen
		if(sourceVector.z - GameFlow.Player.transform.position.z < -10f)
		{
			screenPos.x = 800 - screenPos.x;
		}
		else
		{
			screenPos.y = 600 - screenPos.y; //Force flip
		}
		
		if(screenPos.x > 0 && screenPos.x < Screen.width && screenPos.y >0 && screenPos.y < Screen.height )
		{//On screen
			// Bubbles are named after the member, so each member keeps at most one. The old bubble
			// is destroyed immediately so the new one replaces it in the same frame.
			Transform alreadyExist = GameFlow.ChatManager.transform.FindChild(Name);
			
			if(alreadyExist != null)
			{
				UnityEngine.Object.DestroyImmediate(alreadyExist.gameObject); //Destroy prev one
			}
			
			GameObject go = (GameObject)UnityEngine.Object.Instantiate(GameFlow.ChatManager.BubbleChat3D);
			
			go.AddComponent(typeof(ObjectTimer));
			go.transform.position =  GetSlaveController().GetVisual().transform.position + new Vector3(0, 2.2f, -1);
			ObjectTimer objT = go.GetComponent<ObjectTimer>();
			// The bubble removes itself after 3.5 seconds and follows the avatar at the same
			// offset it was placed with.
			objT.TimeBeforeKilling = 3.5f;
			
			SkinnedMeshRenderer skin = go.GetComponentInChildren<SkinnedMeshRenderer>();
			
			skin.materials[0].mainTexture = texture;
			
			objT.ObjToFollow = GetSlaveController().GetVisual().transform;
			objT.Offset = new Vector3(0, 2.2f, -1);
			
			go.transform.parent = GameFlow.ChatManager.transform;
			go.name = Name;
			
			// Sound names are 1-based, so index 0 plays "PF_FX_CanChat_1".
			GetSlaveController().GetComponent<SoundController>().PlaySound("PF_FX_CanChat_" +(indexSound+1) ,GetSlaveController().transform);
		}
		else
		{//Not on screen
			GetSlaveController().GetComponent<SoundController>().PlaySound("PF_FX_CanChat_" +(indexSound+1) ,GetSlaveController().transform);
			
			// Off screen, the icon goes on the friend's info instead. This needs
			// SetChatBubbleInstance to have been called first.
			_chatBubble.SetChatBubbleIcon(texture);
		}
	}
	
	private void Trade()
	{
		if (!_canTrade)
        {
			return;
        }
		
		// Only one invite can go out at a time. A confirmation message must not already exist or
		// be open.
		if (GameFlow.HUDWindow.ConfirmationMsg.Menu == null && 
			!GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.ConfirmationMsg) && 
			IsInRoom)
		{
			GameGlobals.TradeHandler.InviteToTrade(Name);
			GameFlow.HUDWindow.Trader = Name;
			
			// This gameObject is passed as the owner so the answer comes back to OnConfirmation.
			GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.Trading, gameObject, _tradeWaitResponse);
		}
	}
	
	/// <summary>
	/// Handles trade confirmation events.
	/// </summary>
	private void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer)
	{
		if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.Trading)
		{
			GameFlow.HUDWindow.OnTradingConfirmation(answer);
		}
		else
		{
			Debug.LogWarning("OnConfirmation for type " + answer.ConfirmationType + " is not handled.");
			// Unhandled types return early and leave the confirmation window open.
			return;
		}
		
		GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
	}
	
	public void UpdateHealth(PartyMemberDefines.PartyMemberStatus status)
	{
		if (status == PartyMemberDefines.PartyMemberStatus.Disconnected ||
			status == PartyMemberDefines.PartyMemberStatus.Dead)
        {
			// No updating needs to occur.
            return;
        }
		
		 // See if anything has changed so we dont do all these calculations every single frame!
        if (_slaveController != null)
        {
			bool isLocalPlayer = (_memberNumber == 1);
			
			// The text and meter are only rebuilt when health or max health changes. The cache is
			// updated after ComputeHealthState because that method compares against the old cached
			// values.
			if ( _currentHealth != _slaveController.Health || _currentMaxHealth != _slaveController.MaxHealth)
		 	{
				//Update the text only if state or health changed
		        _healthPointsLabel.SetText(String.Format("{0} / {1}", _slaveController.Health, _slaveController.MaxHealth));
		        
		        // Set player health state for alerts
		        bool hasHealthChanged = ComputeHealthState(false);
		        
		        if (hasHealthChanged)
		        {
		            // set flashing blink to indicate player has been damaged
                    float flashTime = 0.1f;
		            int numFlashes = 2; // default
		            if (isLocalPlayer)
					{
						_uiMainContainer.StartShaking(0.3f, 3f, 0.01f, 0.25f, false);
						
						// do not flashing the invincibility when the player has low health 
						// It conflict with the low health alert logic
						if (!_isPlayerInLowHealthState)
						{
			                _uiBucket.StartFlashing(numFlashes, Color.white, DamageColor, flashTime, false, false);
			
			                // The avatar flashes for the whole invincibility time. With 1.0 s of
			                // invincibility at 0.1 s per flash, that is 10 flashes.
			                numFlashes = (int)(_slaveController.GetInvincibilityDuration() / flashTime);
			                _slaveController.StartFlashing(numFlashes, Color.white, DamageColor, flashTime, false);
						}
                    }
		            else
		            {
                        //Only flash bucket
		                _uiBucket.StartFlashing(numFlashes, Color.white, DamageColor, flashTime, false, false);
		            }
		        }
		
		        _currentHealth = _slaveController.Health;
		        _currentMaxHealth = _slaveController.MaxHealth;
		
		        // Duration is the change in width divided by speed. At width 200 going from ratio
		        // 1 to 0.5, it takes 100 / 40 = 2.5 s.
		        _meterTransitionHandler.Duration = Mathf.Abs((_initMeterOffWidth * _finalRatio - _initMeterOffWidth * _initialeRatio) / _increaseSpeed);
		        _meterTransitionHandler.SetScaleXTransition(_initMeterOffWidth, _initialeRatio, _finalRatio);
			}
            // play a warning sound if the player's health is too low
            WorldGraphDefines.LevelInfo info = GameFlow.WorldGraph.GetInfoLevel(GameFlow.LevelName);
            if (info != null && !info.IsAMiniGame() && _isPlayerInLowHealthState)
            {
                float period = 0.494f;
                // Ultra-low health flickers twice as fast: 0.247 s per flicker instead of 0.494 s.
                float flickeringAnimationDuration = _isPlayerInUltraLowHealthState ? period * 0.5f : period;
                int numberOfFlickers = (int) (2.0f);
                _uiBucket.StartFlashing(numberOfFlickers, Color.white, DamageColor, flickeringAnimationDuration);
                _slaveController.StartFlashing(numberOfFlickers, Color.white, DamageColor, flickeringAnimationDuration, false);

                float scaleIncrease = _isPlayerInUltraLowHealthState ? 1.4f : 1.3f;
                // Using same timing as bucket/player flashing at low health
                if (_healthHeart != null)
                {
                    _healthHeart.StartScaling(numberOfFlickers, 1f, scaleIncrease, flickeringAnimationDuration);
                }

                // Ensure that the player has not a new UI warning sound playing
                if (!GameFlow.HUDWindow.IsSoundPlaying(LOW_HEALTH_SOUND) &&
					!GameFlow.HUDWindow.IsSoundPlaying(ULTRA_LOW_HEALTH_SOUND) &&  isLocalPlayer)
                {
                    // Play a sound
                    GameFlow.HUDWindow.PlayUISound(_isPlayerInUltraLowHealthState ? ULTRA_LOW_HEALTH_SOUND : LOW_HEALTH_SOUND);
                }
            }
        }
		
	}

    /// <summary>
    /// Computes the player's health state.
    /// </summary>
    private bool ComputeHealthState(bool forceCompute)
    {
        // With a max health of 0 the ratios keep their previous values, which avoids a division by
        // zero.
        if (_slaveController.MaxHealth != 0) // if man is dead max health can be 0
        {
            // compute current and final health state
            _initialeRatio = Mathf.Clamp(_currentHealth / (float)_slaveController.MaxHealth, 0f, 1f);
            _finalRatio = Mathf.Clamp(_slaveController.Health / (float)_slaveController.MaxHealth, 0f, 1f);
        }

        // Set player health state for alerts
        bool hasPlayerHealthChanged = _slaveController.Health < _currentHealth &&
            _currentHealth - _slaveController.Health != (_currentMaxHealth - _slaveController.MaxHealth);

        // The states are also recomputed while already low, so healing can clear them without any
        // new damage.
        if ((forceCompute || hasPlayerHealthChanged) || _isPlayerInLowHealthState)
        {
            _isPlayerInUltraLowHealthState = _finalRatio <= _ultraLowHealthRatio && _finalRatio > 0.0f;

            _isPlayerInLowHealthState = _isPlayerInUltraLowHealthState ||
                                        (_finalRatio <= _lowHealthRatio && _finalRatio > 0.0f);
        }

        return hasPlayerHealthChanged;
    }

	private void UpdateWaterMeter()
	{
        // Oxygen is tracked only on the local player's frame.
        bool isLocalPlayer = (_memberNumber == 1);
        
	    // Update oxygen meter logic if player is underwater. (And only the owner of this UI)
        if (isLocalPlayer && _slaveController != null)
        {
            // Uses the cached health, so the timer stops once the displayed health reaches 0.
            if (_slaveController.AvatarPhys.IsUnderwater && _currentHealth > 0)
            {
                if (!_isWaterMeterShown)
                {
                    GameFlow.HUDWindow.ShowWaterMeter(true);
                    _isWaterMeterShown = true;
                }

                bool hasWaterBreath = _slaveController.StatusEffectsManager.IsEffectRunning(ItemEffectType.WaterBreath);
                if (!hasWaterBreath && !_slaveController.WaterSafeZone)
                {
                    _underwaterTimer += Time.deltaTime;
                    // Oxygen is the fraction of time left. After 12 s of 30 it is 0.6, and it
                    // clamps at 0 from 30 s on.
                    _oxigenLevel = Mathf.Clamp((_underwaterTimerDuration - _underwaterTimer) / _underwaterTimerDuration, 0f, 1.0f);
                }
                else
                {
                    // reset timer if player receives a waterbreath buff or is near a refueling water zone
                    ResetWaterTimer();
                }
            }
            else
            {
                if (_isWaterMeterShown)
                {
                    _isWaterMeterShown = false;
                    GameFlow.HUDWindow.ShowWaterMeter(false);
                }

                // reset timer if player get back to the surface
                if (_underwaterTimer > 0f)
                {
                    ResetWaterTimer();
                }
            }
        }
	}

    /// <summary>
    /// Hide the face edge icon in newb zone.
    /// </summary>
    public void SetNewbZoneDisplay()
    {
        _faceEdgeIcon.SetDisplay(!GameFlow.HUDWindow.PlayerInNewbZone);
    }
	
	/// <summary>
	/// Show the Pet's energy meter
	/// </summary>
	public void DisplayPetEnergyMeter(bool display, GameObject petGO, int itemID)
	{
		if (_petEnergyMeter != null)
		{
			_petEnergyMeter.DisplayMeter(display, petGO, itemID);
		}
	}
}
