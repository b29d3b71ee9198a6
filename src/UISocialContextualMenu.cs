/*
 * Drives a social context menu shown when another player's avatar is clicked. SetSlaveClicked
 * reads the clicked character's server data into a CharacterInfo and picks one of five interaction
 * states. OpenMenu then looks up the child objects, shows the one action container matching that
 * state and requests an avatar snapshot. Each state has its own texture array, indexed by
 * MenuUIStates: the first entry is the normal background and the second the grayed one. Each
 * frame, Update restores the normal look while the menu is hovered, grays it after half the
 * auto-close time without hover, and closes it after the full time or on a click outside.
 */
using UnityEngine;

public class UISocialContextualMenu : MonoBehaviour {
	
	/// <summary>
	/// Names the friend and group actions the menu offers. GetCharacterInteractionState derives it
	/// from the friend and group flags, with DoNotDisturb taking priority.
	/// </summary>
	public enum CharacterInteractionStates {
		AddFriend_AddGroup,
		RemoveFriend_AddGroup,
		AddFriend_RemoveGroup,
		RemoveFriend_RemoveGroup,
		DoNotDisturb,
	}
	
	/// <summary>
	/// These values index the current texture array: OnRollOver (0) selects the normal background
	/// and OnRollOff (1) the grayed one, so each texture array needs at least two entries.
	/// </summary>
	private enum MenuUIStates {
		OnRollOver,
		OnRollOff,
	}

	/// <summary>
	/// Seconds without hover before the menu closes; after half of this time (2.5 s at the default)
	/// the menu is grayed first.
	/// </summary>
	public float AutoCloseMenuInSeconds = 5.0f;
	public Texture2D[] AddFriendAddGroupTexture;
	public Texture2D[] AddFriendRemoveGroupTexture;
	public Texture2D[] RemoveFriendAddGroupTexture;
	public Texture2D[] RemoveFriendRemoveGroupTexture;
	public Texture2D[] DoNotDisturbActionsTexture;
	public CharacterInteractionStates DummyCharacterInteractionStates;
	/// <summary>
	/// Snapshot of the clicked player's relationship to the local player, filled in
	/// SetSlaveClicked, where IsOnline is passed as true.
	/// </summary>
	public class CharacterInfo {
		public string Name;
		public int Level;
		public bool IsOnline;
		public bool IsBlocked;
		public bool IsFriend;
		public int InteractionStatus;
		public bool InOurGroup;
		
		public CharacterInfo(string name, int level, bool isOnline, bool isBlocked, bool isFriend, int interactionStatus, bool inOurGroup) {
			Name = name;
			Level = level;
			IsOnline = isOnline;
			IsBlocked = isBlocked;
			IsFriend = isFriend;
			InteractionStatus = interactionStatus;
			InOurGroup = inOurGroup;
		}
	}
	/// <summary>
	/// Texture array of the state chosen by SetCurrentTextureAndSetDisplay; Update and
	/// ChangeBackgroundContainerTexture index it by MenuUIStates.
	/// </summary>
	private Texture2D[] _currentTextureLibrary;
	private UIContainer _backgroundContainer;
	private UIContainer _addFriendAddGroupContainer;
	private UIContainer _addFriendRemoveGroupContainer;
	private UIContainer _removeFriendAddGroupContainer;
	private UIContainer _removeFriendRemoveGroupContainer;
	private UIContainer _doNotDisturbActionsContainer;
	/// <summary>
	/// The single action container shown for the current state. Update tests it for null, so Update
	/// does nothing until Init has set it.
	/// </summary>
	private UIContainer _currentVisibleUIContainer;
	private UITexture _playerIconSnapShot;
	private UILabel _playerNameLabel;
	private UILabel _playerLevelLabel;
	private UIButton _blockPlayerButton;
	private UIButton _unblockPlayerButton;
	private string _currentMonkeySelected = string.Empty;
	private CharacterInteractionStates _currentInteractionState;
	private UIParty _uiParty;
	private SlaveController _currentSlaveController;
	private CharacterInfo _characterInfo;
	/// <summary>
	/// Clock time of opening or of the last hover; the gray-out and auto-close timers count from
	/// it.
	/// </summary>
	private float _menuOpenTime;
	
	public static bool USE_VERSION_2  = false;
	
	/// <summary>
	/// Determines how close to the clicked slave the menu should spawn. A positive offset moves the menu further left, 
	/// </summary>
	private const int WINDOW_X_OFFSET = 80;
	
	public void Update() {
		if (_currentVisibleUIContainer != null) {
			bool insideUI = false;
			// Input.mousePosition has its origin at the bottom-left, while the window rect uses
			// the GUI top-left origin, so y is flipped before the hit test.
			Vector2 mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			insideUI = _backgroundContainer.MouseInsideUI || _backgroundContainer.RenderWindow.WindowParams.Contains(mousePosition);
		
			//If we clicked outside the menu we must close it
			if (Input.GetMouseButtonDown(0) && !insideUI) {
				GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.SocialContextualMenu);
			} else if (insideUI) {
				ChangeBackgroundContainerTexture(MenuUIStates.OnRollOver);
				// Hovering restarts the idle timer, so the gray-out and close delays count from
				// the last moment the mouse was over the menu.
				_menuOpenTime = Clock.time;
			} else {
				//If this is the first time we have graying out the menu, let it stay longer
				if (_currentVisibleUIContainer.GetNormalBackground() == _currentTextureLibrary[(int)MenuUIStates.OnRollOff]) {
					// The timer is not reset when the menu grays, so at the default 5 s the menu
					// grays at 2.5 s and closes 5 s after the last hover, not 2.5 s after graying.
					if (Clock.time - _menuOpenTime >= AutoCloseMenuInSeconds) {
						GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.SocialContextualMenu);
					}
				} else {
					if (Clock.time - _menuOpenTime >= AutoCloseMenuInSeconds/2f) {
						ChangeBackgroundContainerTexture(MenuUIStates.OnRollOff);
					}
				}
			}
		} 
	}
	/// <summary>
	/// Must run before OpenMenu, because Init reads _characterInfo and _currentSlaveController.
	/// When the name is missing from AvatarsInfos, _characterInfo and the interaction state keep
	/// their previous values.
	/// </summary>
	public void SetSlaveClicked(SlaveController clickedSlaveController) {
		_currentSlaveController = clickedSlaveController;
		_currentMonkeySelected = _currentSlaveController.CharacterName;
		if (GameGlobals.CharacterInfos.AvatarsInfos.ContainsKey(_currentMonkeySelected)) {
			A2m.Server.CharacterLightData remotePlayerCharacterLightData = GameGlobals.CharacterInfos.AvatarsInfos[_currentMonkeySelected];
			A2m.Server.CharacterData playerCharacterData = GameGlobals.CharacterInfos.PlayerInfos.Character;
			bool remotePlayerInGroup = IsRemotePlayerInGroup(playerCharacterData, remotePlayerCharacterLightData);
			// The blocked and friend flags come from the local player's block and friend lists,
			// looked up by the remote player's name.
			_characterInfo = new CharacterInfo(remotePlayerCharacterLightData.Name, remotePlayerCharacterLightData.GlobalLevel, true, playerCharacterData.BlockList.List.ContainsKey(remotePlayerCharacterLightData.Name), playerCharacterData.FriendList.List.ContainsKey(remotePlayerCharacterLightData.Name), remotePlayerCharacterLightData.GetInteractionStatus(), remotePlayerInGroup);
			_currentInteractionState = GetCharacterInteractionState(_characterInfo);
		}
	}
	
	/// <summary>
	/// The message argument is not read; all menu content comes from the state set by
	/// SetSlaveClicked.
	/// </summary>
	public void OpenMenu(string message) {
		Init();
	}

    public void RequestCustomMonkeySnapShot()
    {
        Vector3 cameraOffset = new Vector3(-1.5f, 2.3f, 7.0f); // Render texture info is draw offset to the right of the monkey
        
        // offset for our values didn't work, Windows had to be adjusted 
        if( Application.platform == RuntimePlatform.WindowsWebPlayer ||
            Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.WindowsPlayer )
        {
            // Windows platforms use a lower, slightly farther camera offset; every other platform
            // keeps the default above.
            cameraOffset = new Vector3(-1.5f, -0.7f, 7.2f); 
        }
		_uiParty = GameFlow.PartyManager;
		_uiParty.CustomAddSnapShotRequest(_currentMonkeySelected, _currentSlaveController.CustomAvatarController.gameObject, cameraOffset);
	}
	
	/// <summary>
	/// Looks up child components by path, so the menu object must contain children with exactly
	/// these names.
	/// </summary>
	private void Init() {
		_menuOpenTime = Clock.time;
		_addFriendAddGroupContainer = transform.FindChild("AddFriend_AddGroup").GetComponent<UIContainer>();
		_addFriendRemoveGroupContainer = transform.FindChild("AddFriend_RemoveGroup").GetComponent<UIContainer>();
		_removeFriendAddGroupContainer = transform.FindChild("RemoveFriend_AddGroup").GetComponent<UIContainer>();
		_removeFriendRemoveGroupContainer = transform.FindChild("RemoveFriend_RemoveGroup").GetComponent<UIContainer>();
		_doNotDisturbActionsContainer = transform.FindChild("DoNotDisturbActions").GetComponent<UIContainer>();
		_playerIconSnapShot = transform.FindChild("7_PlayerIconSnapShot").GetComponent<UITexture>();
		_playerNameLabel = transform.FindChild("8_PlayerName").GetComponent<UILabel>();
		_playerLevelLabel = transform.FindChild("13_PlayerLevel").GetComponent<UILabel>();
		_blockPlayerButton = transform.FindChild("ReportAndBlock/12_Block").GetComponent<UIButton>();
		_unblockPlayerButton = transform.FindChild("ReportAndBlock/12_Unblock").GetComponent<UIButton>();
		// Order matters: SetCurrentTextureAndSetDisplay chooses _currentTextureLibrary and
		// _currentVisibleUIContainer, and SetBackgroundPositionAndTexture then reads both to size
		// and paint the background.
		SetCurrentTextureAndSetDisplay();
		RequestCustomMonkeySnapShot();
		SetBackgroundPositionAndTexture();
		_playerNameLabel.SetText(_currentMonkeySelected);
		_playerLevelLabel.SetText(_characterInfo.Level.ToString());
	}
	
	/// <summary>
	/// Hides all five action containers, then shows only the one matching the state, so switching
	/// states leaves no earlier container visible.
	/// </summary>
	private void SetCurrentTextureAndSetDisplay() {
		_addFriendAddGroupContainer.SetDisplay(false);
		_addFriendRemoveGroupContainer.SetDisplay(false);
		_removeFriendAddGroupContainer.SetDisplay(false);
		_removeFriendRemoveGroupContainer.SetDisplay(false);
		_doNotDisturbActionsContainer.SetDisplay(false);
		UILabel blockUnblockLabel = transform.FindChild("ReportAndBlock/10_BlockUnblockLabel").GetComponent<UILabel>();
		UILabel playerBlockedLabel = transform.FindChild("ReportAndBlock/14_PlayerBlockedIcon").GetComponent<UILabel>();
		// Blocking overrides the interaction state: a blocked friend who is in our group still
		// gets the DoNotDisturb container and textures.
		if (_characterInfo.IsBlocked) {
			_blockPlayerButton.SetDisplay(false);
			_unblockPlayerButton.SetDisplay(true);
			blockUnblockLabel.SetText("Unblock");
			playerBlockedLabel.SetDisplay(true);
			//If we are blocking someone we should never show the other options
			_currentTextureLibrary = DoNotDisturbActionsTexture;
			_currentVisibleUIContainer = _doNotDisturbActionsContainer;
			_doNotDisturbActionsContainer.SetDisplay(true);
		} else {
			_blockPlayerButton.SetDisplay(true);
			_unblockPlayerButton.SetDisplay(false);
			blockUnblockLabel.SetText("Block");
			playerBlockedLabel.SetDisplay(false);
			switch(_currentInteractionState) { 
				case CharacterInteractionStates.AddFriend_AddGroup:      
					_currentTextureLibrary = AddFriendAddGroupTexture;
					_currentVisibleUIContainer = _addFriendAddGroupContainer;
					_addFriendAddGroupContainer.SetDisplay(true);
					break;
				case CharacterInteractionStates.AddFriend_RemoveGroup:
					_currentTextureLibrary = AddFriendRemoveGroupTexture;
					_currentVisibleUIContainer = _addFriendRemoveGroupContainer;
					_addFriendRemoveGroupContainer.SetDisplay(true);
					break;
				case CharacterInteractionStates.RemoveFriend_AddGroup:   
					_currentTextureLibrary = RemoveFriendAddGroupTexture;
					_currentVisibleUIContainer = _removeFriendAddGroupContainer;
					_removeFriendAddGroupContainer.SetDisplay(true);
					break;
				case CharacterInteractionStates.RemoveFriend_RemoveGroup:
					_currentTextureLibrary = RemoveFriendRemoveGroupTexture;
					_currentVisibleUIContainer = _removeFriendRemoveGroupContainer;
					_removeFriendRemoveGroupContainer.SetDisplay(true);
					break;
				case CharacterInteractionStates.DoNotDisturb:     
					_currentTextureLibrary = DoNotDisturbActionsTexture;
					_currentVisibleUIContainer = _doNotDisturbActionsContainer;
					_doNotDisturbActionsContainer.SetDisplay(true);
					break;
			}
		}
	}
	
	private void SetBackgroundPositionAndTexture() {
		// This is Unity's object test, true when the reference is null or the component has been
		// destroyed, so the lookup runs once and the result is reused.
		if (!_backgroundContainer) {
			_backgroundContainer = gameObject.GetComponent<UIContainer>();
		}
		// The window takes the size of the normal background texture, so the rect that Update
		// hit-tests matches the drawn image.
		_backgroundContainer.RenderWindow.WindowParams.width = _currentTextureLibrary[(int)MenuUIStates.OnRollOver].width;
		_backgroundContainer.RenderWindow.WindowParams.height = _currentTextureLibrary[(int)MenuUIStates.OnRollOver].height; 
		
		ChangeBackgroundContainerTexture(MenuUIStates.OnRollOver);
	}
	
	/// <summary>
	/// Changes the background container texture.
	/// </summary>
	/// <param name='menuUIStates'>
	/// OnRollOver uses the default texture, OnRollOff uses the grayed out texture
	/// </param>
	private void ChangeBackgroundContainerTexture(MenuUIStates menuUIStates) {
		// The texture swap and the level label alpha are applied only when the requested texture
		// differs from the current one, so repeated calls while hovering leave the menu unchanged.
		if (_currentVisibleUIContainer.GetNormalBackground() != _currentTextureLibrary[(int)menuUIStates]) {
			_currentVisibleUIContainer.ChangeNormalBackground(_currentTextureLibrary[(int)menuUIStates]);
			//Gray out the level as well
			if (menuUIStates == MenuUIStates.OnRollOff) {
				_playerLevelLabel.SetAlpha(0.3f);
			} else {
				_playerLevelLabel.SetAlpha(1f);
			}
		}
	}
	
	private CharacterInteractionStates GetCharacterInteractionState(CharacterInfo characterInfo) {
		CharacterInteractionStates characterInteractionStates = CharacterInteractionStates.AddFriend_AddGroup;
		// Do-not-disturb is tested first and wins over every friend and group combination. The
		// four later branches cover each pairing of IsFriend and InOurGroup, so the initial value
		// is always replaced. For example, a friend who is not in our group gives
		// RemoveFriend_AddGroup.
		if (_currentSlaveController.isDoNotDisturb) {
			characterInteractionStates = CharacterInteractionStates.DoNotDisturb;
		} else if (!characterInfo.IsFriend && !characterInfo.InOurGroup) {
			characterInteractionStates = CharacterInteractionStates.AddFriend_AddGroup;
		} else if (characterInfo.IsFriend && !characterInfo.InOurGroup) {
			characterInteractionStates = CharacterInteractionStates.RemoveFriend_AddGroup;
		} else if (characterInfo.IsFriend && characterInfo.InOurGroup) {
			characterInteractionStates = CharacterInteractionStates.RemoveFriend_RemoveGroup;
		} else if (!characterInfo.IsFriend && characterInfo.InOurGroup) {
			characterInteractionStates = CharacterInteractionStates.AddFriend_RemoveGroup;
		}
		return characterInteractionStates;
	}
	
	/// <summary>
	/// Compares the remote player's name with every member of the local player's group; returns
	/// false when the player has no group.
	/// </summary>
	private bool IsRemotePlayerInGroup(A2m.Server.CharacterData characterData, A2m.Server.CharacterLightData remotePlayerCharacterLightData) {
		A2m.Server.Group playerGroup = characterData.Group;
		bool inOurGroup = false;
		if (playerGroup != null) {
			foreach (A2m.Server.GroupMember groupMember in playerGroup.GetGroupMembers().Values) {
				if (remotePlayerCharacterLightData.Name == groupMember.CharacterName) {
					inOurGroup = true;
				}
			}
		}
		return inOurGroup;
	}
	
	private Vector2 ScreenToGUI(Vector2 ScreenPoint) {
		Vector2 newPosition = GUIUtility.ScreenToGUIPoint(ScreenPoint);
		newPosition.y = GameGlobals.REQUESTED_SCREEN_HEIGHT - newPosition.y;
		newPosition.x = GameGlobals.REQUESTED_SCREEN_WIDTH - newPosition.x;
		return newPosition;
	}
	
	/// <summary>
	/// Read-only accessors for the selected name, the snapshot texture and the character info built
	/// in SetSlaveClicked.
	/// </summary>
	public string CurrentMonkeySelected {
		get { return _currentMonkeySelected;}
	}
	public UITexture PlayerIconSnapShot {
		get { return _playerIconSnapShot;}
	}
	public CharacterInfo GetCharacterInfo {
		get { return _characterInfo;}
	}
}
