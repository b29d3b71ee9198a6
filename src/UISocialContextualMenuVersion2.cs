/*
 * Second layout of the social context menu: a fixed set of buttons assigned in the inspector, each
 * shown or hidden for the clicked player. SetSlaveClicked reads that player's server data into a
 * CharacterInfo and sets which buttons and background are visible and where the avatar elements
 * sit. OpenMenu then requests the avatar snapshot and applies the solid texture set. Every texture
 * lookup indexes solidTextures or alphaTextures by TextureNames, so both arrays must follow the
 * enum order. Update hit-tests whichever background is shown, grays all textures after half the
 * auto-close time without hover, and closes the menu after the full time or on an outside click.
 */
using UnityEngine;

public class UISocialContextualMenuVersion2 : MonoBehaviour {
	/// <summary>
	/// Slot order for both texture arrays. The code reads slots up to Texture_Travel, the last of
	/// the 28 values, so each array needs at least 28 entries.
	/// </summary>
	public enum TextureNames {
		Texture_AddFriend,
		Texture_AddFriendGray,
		Texture_Block,
		Texture_Chat,
		Texture_ChatGray,
		Texture_GroupInvite,
		Texture_GroupInviteGray,
		Texture_InviteHome,
		Texture_InviteHomeGray,
		Texture_Medals,
		Texture_MedalsGray,
		Texture_Menu,
		Texture_MenuDND,
		Texture_Pet,
		Texture_PetGray,
		Texture_RemoveFriend,
		Texture_RemoveFriendGray,
		Texture_Report,
		Texture_Trade,
		Texture_TradeGray,
		Texture_Unblock,
		Texture_Ungroup,
		Texture_UngroupGray,
		Texture_VisitHome,
		Texture_VisitHomeGray,
		Texture_BlockIcon,
		Texture_DNDIcon,
		Texture_Travel,
	}

	public UIContainer		SocialContextualMenuBG;
	public UIContainer		SocialContextualMenuDNDBG;
	public UIButton			AddFriendButton;
	public UIButton			RemoveFriendButton;
	public UIButton			GroupButton;
	public UIButton			UnGroupButton;
	public UIButton			ChatButton;
	public UIButton			TradeButton;
	public UIButton			BattlePetButton;
	public UIButton			MedalsButton;
	public UITexture		_playerIconSnapShot;
	public UILabel			_playerNameLabel;
	public UIButton			VisitHomeButton;
	public UIButton			InviteHomeButton;
	public UIButton			DNDReportButton;
	public UIButton			DNDBlockButton;
	public UIButton			DNDUnblockButton;
	public UIButton			ReportButton;
	public UIButton			BlockButton;
	public UIButton			GoToFriendButton;
	public UILabel			DNDBlockIcon;
	public UILabel			_playerLevelLabel;
	public UIButton			playerIconHighight;
	/// <summary>
	/// solidTextures holds the normal look and alphaTextures the grayed one; ChangeMenuTextures
	/// swaps between them slot for slot.
	/// </summary>
	public Texture2D[]		solidTextures;
	public Texture2D[]		alphaTextures;
	/// <summary>
	/// Each position array holds the x for the normal layout at index 0 and for the do-not-disturb
	/// layout at index 1.
	/// </summary>
	public float[]			_playerIconSnapShotPos;
	public float[]			_playerNameLabelPos;
	public float[]			_playerLevelLabelPos;
	public float[]			_playerIconHighlightPos;

    public float AutoCloseMenuInSeconds = 5.0f;

	UIParty					_uiParty;

	SlaveController			_currentSlaveController;

	CharacterInfo			_characterInfo;

	/// <summary>
	/// Set by SetSlaveClicked; it controls only GoToFriendButton, independently of the DND layout.
	/// </summary>
	bool					_showTravelButton = false;
	UISocialNoteBookVersion2 _showNotebookV2 = null;

	/// <summary>
	/// Clock time of opening or of the last hover; the close guard, the gray-out and the auto-close
	/// all measure from it.
	/// </summary>
	float					_menuOpenTime;


	private string _currentMonkeySelected = string.Empty;

	public string				CurrentMonkeySelected			{ get { return _currentMonkeySelected; } }
	public UITexture			PlayerIconSnapShot				{ get { return _playerIconSnapShot; } }
	public CharacterInfo		GetCharacterInfo				{ get { return _characterInfo; } }

	public class CharacterInfo {

		public string			Name;
		public int				Level;
		public bool				IsOnline;
		public bool				IsBlocked;
		public bool				IsFriend;
		public int				InteractionStatus;
		public bool				InOurGroup;
		
		public CharacterInfo(string name, int level, bool isOnline, bool isBlocked, bool isFriend, int interactionStatus, bool inOurGroup) {
			Name			= name;
			Level			= level;
			IsOnline		= isOnline;
			IsBlocked		= isBlocked;
			IsFriend		= isFriend;
			InteractionStatus = interactionStatus;
			InOurGroup		= inOurGroup;
		}
	}
	
	public void Update() {

		// Used to close the menu
		bool insideUI = false;
		Vector2 mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		
		// The background that is shown decides which rect is hit-tested.
		// SetCharacterInteractionState shows exactly one of the two backgrounds.
		if(SocialContextualMenuBG.GetDisplay()) {

			insideUI = SocialContextualMenuBG.MouseInsideUI || SocialContextualMenuBG.RenderWindow.WindowParams.Contains(mousePosition);

		} else {

			insideUI = SocialContextualMenuDNDBG.MouseInsideUI || SocialContextualMenuDNDBG.RenderWindow.WindowParams.Contains(mousePosition);
		}

		//If we clicked outside the menu we must close it
		if(Input.GetMouseButtonDown(0) && !insideUI && (Clock.time - _menuOpenTime) > 0.1f) {

			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.SocialContextualMenuV2);
		
		} else if(insideUI) {

			// While the menu is hovered, the solid textures are reapplied every frame and the idle
			// timer restarts.
			ChangeMenuTextures(false);
			_menuOpenTime = Clock.time;
		
		} else {

			//If this is the first time we have graying out the menu, let it stay longer
			bool inactive = false;

			// The grayed state is detected by comparing the displayed background with its alpha
			// texture, so no separate flag is kept.
			if(SocialContextualMenuBG.GetDisplay()) {

				if(SocialContextualMenuBG.GetNormalBackground() == alphaTextures[(int) TextureNames.Texture_Menu]) {

					inactive = true;
				}

			} else {

				if(SocialContextualMenuDNDBG.GetNormalBackground() == alphaTextures[(int) TextureNames.Texture_MenuDND]) {

					inactive = true;
				}

			}

			if(inactive) {

				if(Clock.time - _menuOpenTime >= AutoCloseMenuInSeconds) {

					GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.SocialContextualMenuV2);
				}

			} else {

				// At the default 5 s, the textures gray 2.5 s after the last hover and the menu
				// closes at 5 s, because graying does not reset the timer.
				if(Clock.time - _menuOpenTime >= AutoCloseMenuInSeconds/2f) {

					ChangeMenuTextures(true);
				}
			}
		}
	}

	/// <summary>
	/// Must run before OpenMenu, because Init reads _characterInfo and ChangeMenuTextures keeps the
	/// icon kind set here. When the name is missing from AvatarsInfos, only the controller, name,
	/// travel flag and notebook are updated.
	/// </summary>
	public void SetSlaveClicked(SlaveController clickedSlaveController, bool showTravelButton, UISocialNoteBookVersion2 showNotebookV2) {

		_currentSlaveController			= clickedSlaveController;
		_currentMonkeySelected			= _currentSlaveController.CharacterName;
		_showTravelButton				= showTravelButton;
		_showNotebookV2					= showNotebookV2;

		if(GameGlobals.CharacterInfos.AvatarsInfos.ContainsKey(_currentMonkeySelected)) {

			A2m.Server.CharacterLightData remotePlayerCharacterLightData	= GameGlobals.CharacterInfos.AvatarsInfos[_currentMonkeySelected];
			A2m.Server.CharacterData playerCharacterData					= GameGlobals.CharacterInfos.PlayerInfos.Character;

			bool remotePlayerInGroup = IsRemotePlayerInGroup(playerCharacterData, remotePlayerCharacterLightData);

			_characterInfo = new CharacterInfo(remotePlayerCharacterLightData.Name, 
												remotePlayerCharacterLightData.GlobalLevel, 
												true, 
												playerCharacterData.BlockList.List.ContainsKey(remotePlayerCharacterLightData.Name), 
												playerCharacterData.FriendList.List.ContainsKey(remotePlayerCharacterLightData.Name), 
												remotePlayerCharacterLightData.GetInteractionStatus(), 
												remotePlayerInGroup);
		
			SetCharacterInteractionState(_characterInfo);
		}
	}

	/// <summary>
	/// Forwards the travel action to the notebook passed to SetSlaveClicked; when none was passed,
	/// it does nothing.
	/// </summary>
	private void OnTravelButton() {
		if(_showNotebookV2 != null) {
			_showNotebookV2.OnTravelButton();
		}
	}
	
	/// <summary>
	/// The message argument is not read.
	/// </summary>
	public void OpenMenu(string message) {
		
		Init();
	}


    public void RequestCustomMonkeySnapShot()
    {
        // Render texture info is draw offset to the right of the monkey
        Vector3 cameraOffset = new Vector3(-1.5f, 2.3f, 7.0f);
        
        // offset for our values didn't work, Windows had to be adjusted 
        if( Application.platform == RuntimePlatform.WindowsWebPlayer ||
            Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.WindowsPlayer )
        {
            // Windows platforms use a lower, slightly farther camera offset than the default
            // above.
            cameraOffset = new Vector3(-1.5f, -0.7f, 7.2f); 
        }
		
		_uiParty = GameFlow.PartyManager;
		
		_uiParty.CustomAddSnapShotRequest(_currentMonkeySelected, _currentSlaveController.CustomAvatarController.gameObject, cameraOffset);
	}
	
	/// <summary>
	/// Starts the idle timer at opening and applies the solid texture set before filling in the
	/// name and level.
	/// </summary>
	private void Init() {

		_menuOpenTime				= Clock.time;

		RequestCustomMonkeySnapShot();

		ChangeMenuTextures(false);		

		_playerNameLabel.SetText(_currentMonkeySelected);
		_playerLevelLabel.SetText(_characterInfo.Level.ToString());
	}

	private void ChangeMenuTextures(bool grayed) {

		Texture2D[] menuActions;

		// Set the tectures
		if(grayed) {

			menuActions = alphaTextures;

			_playerLevelLabel.SetAlpha(0.3f);

		} else {

			menuActions = solidTextures;

			_playerLevelLabel.SetAlpha(1f);
		}

		SocialContextualMenuBG.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_Menu]);
		SocialContextualMenuDNDBG.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_MenuDND]);
		
		AddFriendButton.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_AddFriend]);
		RemoveFriendButton.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_RemoveFriend]);
		GroupButton.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_GroupInvite]);
		UnGroupButton.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_Ungroup]);
		
		ChatButton.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_Chat]);
		TradeButton.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_Trade]);

		BattlePetButton.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_Pet]);
		MedalsButton.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_Medals]);

		VisitHomeButton.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_VisitHome]);
		InviteHomeButton.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_InviteHome]);
		
		DNDReportButton.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_Report]);
		DNDBlockButton.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_Block]);
		DNDUnblockButton.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_Unblock]);

		ReportButton.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_Report]);
		BlockButton.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_Block]);

		GoToFriendButton.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_Travel]);

		// Keeps the icon kind already chosen. If the icon shows either DND texture, it gets the
		// DND texture of the new set; otherwise it gets that set's block icon. For example, a
		// solid DND icon becomes the alpha DND icon when the menu grays.
		if(DNDBlockIcon.GetNormalBackground() == solidTextures[(int) TextureNames.Texture_DNDIcon] || DNDBlockIcon.GetNormalBackground() == alphaTextures[(int) TextureNames.Texture_DNDIcon]) {

			DNDBlockIcon.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_DNDIcon]);

		} else {

			DNDBlockIcon.ChangeNormalBackground(menuActions[(int) TextureNames.Texture_BlockIcon]);
		}
	}

	private void SetCharacterInteractionState(CharacterInfo characterInfo) {

		// Blocked players share the do-not-disturb layout: DND background plus report and block
		// buttons, with unblock added only when the player is actually blocked.
		bool dnd = (_currentSlaveController.isDoNotDisturb || characterInfo.IsBlocked);

		SocialContextualMenuBG.SetDisplay(!dnd);
		SocialContextualMenuDNDBG.SetDisplay(dnd);

		AddFriendButton.SetDisplay(!dnd);
		RemoveFriendButton.SetDisplay(!dnd);
		GroupButton.SetDisplay(!dnd);
		UnGroupButton.SetDisplay(!dnd);

		ChatButton.SetDisplay(!dnd);
		TradeButton.SetDisplay(!dnd);

		BattlePetButton.SetDisplay(!dnd);
		MedalsButton.SetDisplay(!dnd);

		VisitHomeButton.SetDisplay(!dnd);
		InviteHomeButton.SetDisplay(!dnd);

		DNDReportButton.SetDisplay(dnd);
		DNDBlockButton.SetDisplay(dnd);
		DNDUnblockButton.SetDisplay(dnd && characterInfo.IsBlocked);

		ReportButton.SetDisplay(!dnd);
		BlockButton.SetDisplay(!dnd);

		GoToFriendButton.SetDisplay(_showTravelButton);

		// DND is tested first, so a blocked player in DND mode shows the DND icon, not the block
		// icon.
		if(_currentSlaveController.isDoNotDisturb) {

			DNDBlockIcon.SetDisplay(true);
			DNDBlockIcon.ChangeNormalBackground(solidTextures[(int) TextureNames.Texture_DNDIcon]);
		
		} else if(characterInfo.IsBlocked) {

			DNDBlockIcon.SetDisplay(true);
			DNDBlockIcon.ChangeNormalBackground(solidTextures[(int) TextureNames.Texture_BlockIcon]);

		} else {

			DNDBlockIcon.SetDisplay(false);
		}
		
		// Narrows the visibility set above, so exactly one of add/remove friend and one of
		// group/ungroup stays visible, chosen by IsFriend and InOurGroup.
		if(!dnd) {

			AddFriendButton.SetDisplay(!characterInfo.IsFriend);
			RemoveFriendButton.SetDisplay(characterInfo.IsFriend);
			GroupButton.SetDisplay(!characterInfo.InOurGroup);
			UnGroupButton.SetDisplay(characterInfo.InOurGroup);
		}

		// In case of DND we must change the offset of the avatar position

		int dndOffset = (_currentSlaveController.isDoNotDisturb) ? 1 : 0;

		// The offset follows only isDoNotDisturb, so a blocked player who is not in DND mode gets
		// the DND background with the index 0 positions.
		_playerIconSnapShot.RenderWindow.WindowParams.x	= _playerIconSnapShotPos[dndOffset];
		_playerNameLabel.RenderWindow.WindowParams.x	= _playerNameLabelPos[dndOffset];
		_playerLevelLabel.RenderWindow.WindowParams.x	= _playerLevelLabelPos[dndOffset];
		playerIconHighight.RenderWindow.WindowParams.x	= _playerIconHighlightPos[dndOffset];
	}

	/// <summary>
	/// Compares the remote player's name with each member of the local player's group; returns
	/// false when there is no group.
	/// </summary>
	private bool IsRemotePlayerInGroup(A2m.Server.CharacterData characterData, A2m.Server.CharacterLightData remotePlayerCharacterLightData) {

		A2m.Server.Group playerGroup = characterData.Group;

		bool inOurGroup = false;

		if(playerGroup != null) {

			foreach(A2m.Server.GroupMember groupMember in playerGroup.GetGroupMembers().Values) {

				if(remotePlayerCharacterLightData.Name == groupMember.CharacterName) {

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
		
}
