/*
 * Drives a social notebook window that lists friends, group members or players in the current room
 * as scrollable rows, and lets the player act on a selected row. Tab changes and server events
 * from the friends and group handlers call RefreshTab, which rebuilds a full list and a shown list
 * of CharacterInfo snapshots and passes them to DrawMonkeys. DrawMonkeys sorts the shown list and
 * instantiates one row object per entry, but only after CloseMenu has destroyed the previous rows.
 * Update narrows the shown list by name prefix as the user types, and a server search replaces it
 * with search results. Clicking a row goes through MonkeySelected, which opens either a contextual
 * menu for an avatar present in the room or a small built-in card that fades and closes by itself.
 * Action buttons then send requests, often behind a confirmation window whose answer comes back
 * through OnConfirmation.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using A2m.Server;



/// <summary>
/// Inherits the tutorial hooks, so TutorialEntrySetting can swap the real list for a fake one and
/// freeze it against refreshes until OpenMenu runs again.
/// </summary>
public class UISocialNoteBookVersion2 : TutorialElement, IInspectable
{			
	/// <summary>
	/// Prefab cloned once per shown entry by DrawMonkeys. It must carry UIContainer and
	/// UISocialMonkeyItem components, because both are fetched and used without null checks.
	/// </summary>
	public GameObject SocialMonkeyItem;
	
	// BUTTONS
	public UIButton TabContacts, TabGroup, TabZone;
	
	/// <summary>
	/// Object holding the UIScrollViewContainer that Awake caches; every row is parented under it
	/// and removed from it by CloseMenu.
	/// </summary>
	public GameObject SocialMonkeyScrollView;
	/// <summary>
	/// Outer list container. On the Group tab its y and height shift by ScrollListGroupOffset, and
	/// every tab change first restores them from the values saved in Awake.
	/// </summary>
	public UIContainer SocialMonkeyScrollContainer;
	public UILabel ScrollBackground;
	
	/// <summary>
	/// Shown together with ShowOfflineButton, and only on the Friends tab.
	/// </summary>
	public UILabel ShowOfflineBG;
	public UIButton ShowOfflineButton;
	public UIButton SearchButton;
	public UITextField SearchField;
	
	public UIButton SeekingGroupButton;	
	
	/// <summary>
	/// Extra row above the list that holds the group leader on the Group tab. RefreshTab fills this
	/// row instead of adding the leader to the scroll list.
	/// </summary>
	public UIContainer GroupLeader;
	
    public UIButton PrivacyButton;
    public UIButton LeaveGroupButton;
    public UIButton MakeLeaderButton;
    
    public UIButton PrivacyChatButton;
    public UIButton PrivacyDNDButton;
    public UIButton PrivacyEveryoneCheck;
    public UIButton PrivacyFriendsCheck;
    public UIButton PrivacyHouseButton;
    public UIButton PrivacyMemberButton;
    public UIButton PrivacyPartyButton;
    public UIButton PrivacyBackButton;

    /// <summary>
    /// Small card opened by MonkeySelected for an entry that has no clickable avatar in the room.
    /// Update fades it and closes it after a delay or on an outside click.
    /// </summary>
    public UIContainer OfflineContextMenu;
    public UILabel OfflineMonkeyLevel;
    public UILabel OfflineMonkeyName;
    public UIButton OfflineAddFriendButton;
    public UIButton OfflineBlockButton;
    public UIButton OfflineReportButton;
    public UIButton OfflineVisitHomeButton;
    public UIContainer ColumnHeaders;
    public UIButton SortNameArrow;
    public UIButton SortLevelArrow;
    public UILabel BackgroundLabel;
    /// <summary>
    /// Index 0 is used for the Friends and NearBy tabs, 1 for the Group tab and 2 for the privacy
    /// page.
    /// </summary>
    public Texture2D[] Backgrounds;
    /// <summary>
    /// Index 0 is set when the card opens or while the pointer is over it, and index 1 after half
    /// the auto-close delay. Update compares the current background with index 1 to find out which
    /// stage the card is in.
    /// </summary>
    public Texture2D[] OfflineTextures;
    /// <summary>
    /// Eight textures read as normal/hover pairs: 0/1 and 2/3 go to the name arrow, 4/5 and 6/7 to
    /// the level arrow, as chosen in SortMonkeyList.
    /// </summary>
    public Texture2D[] ArrowsSort;
    
    /// <summary>
    /// Clock time when the offline card was last opened or hovered. Update measures both the
    /// texture swap and the auto-close from this value.
    /// </summary>
    private float _menuOpenTime;

	/// <summary>
	/// With the default 5, an idle card switches to OfflineTextures[1] once 2.5 Clock.time units
	/// pass without hover, and closes at 5.
	/// </summary>
	public float AutoCloseMenuInSeconds = 5f;
	
	// PRIVATE DECLARATIONS
	private UIScrollbar _scrollBar;

	/// <summary>
	/// Subset that is actually drawn, after the offline filter, the prefix filter or search results
	/// are applied. DrawMonkeys sorts it in place and may append a placeholder entry when it is
	/// empty.
	/// </summary>
	private List<CharacterInfo> _shownMonkeyList = new List<CharacterInfo>(); // NAMES AND LEVELS OF THE MONKEYS IN THE SHOWN TAB
	/// <summary>
	/// Every entry gathered for the current tab, regardless of the filters. Prefix filtering and
	/// clearing a search rebuild the shown list from here, and search results are merged into it by
	/// name.
	/// </summary>
	private List<CharacterInfo> _fullMonkeyList = new List<CharacterInfo>(); // NAMES AND LEVELS OF THE MONKEYS IN THE SHOWN TAB
	/// <summary>
	/// Row objects currently parented under the scroll view. DrawMonkeys draws nothing while this
	/// list is non-empty, so CloseMenu has to empty it first.
	/// </summary>
	private List<GameObject> _gameObjectsMonkeyList = new List<GameObject>();
	/// <summary>
	/// Staging list that CloseMenu fills while detaching rows and then destroys from. It is empty
	/// between calls.
	/// </summary>
	private List<GameObject> _gameObjectsMonkeyListToDelete = new List<GameObject>();
	/// <summary>
	/// Starts as Friends, so the first TabSelected("Zone") from Start resolves to NearBy, sees a
	/// change, and builds the layout.
	/// </summary>
	private SocialTabs _currentTab = SocialTabs.Friends; // CURRRENTLY SHOWN TAB
	/// <summary>
	/// Name of the last clicked row, or empty. Every action button and several confirmation answers
	/// read it when they run.
	/// </summary>
	private string _currentMonkeySelected = string.Empty;
	/// <summary>
	/// Name captured when a block or unblock confirmation opens. The answer acts on this name even
	/// if the selection changes while the window is open.
	/// </summary>
	private string _blockConfirmationTarget = string.Empty;

	/// <summary>
	/// When true, offline friends and offline search results stay in the shown list. Every tab
	/// change resets it to false.
	/// </summary>
	private bool _showOfflineFilter = false;
	private UIScrollViewContainer _socialMonkeyScrollView;

	// VARIABLES
	private string _noMonkey = "NOMONKEY";
	private string _noFriend = "NOFRIEND";
	private string _noGroup = "NOGROUP";
	/// <summary>
	/// Slot 0 holds a key; Localization passes both slots by reference to be filled.
	/// </summary>
	private string[] _blockInspectZone = new string[]{"SHOWBLOCKZONE", String.Empty};
	private string[] _blockInspectContact = new string[] { "SHOWBLOCKCONTTACT", String.Empty};

	/// <summary>
	/// Tab name handed to TabSelected in Start. It must be one of "Group", "Zone" or "Contacts",
	/// and any other value resolves to Friends.
	/// </summary>
	private string _defaultTab = "Zone";
	/// <summary>
	/// Set by SetSlaveClicked and consumed by the next DrawMonkeys, which then reselects
	/// _currentMonkeySelected instead of clearing the selection.
	/// </summary>
	private bool _openThroughSlave = false;
	
	// Message keys
	private string _zoneTitle = "SOCIALWINDOW";
	/// <summary>
	/// Each key here is replaced in place by its localized text on the first Localization call.
	/// Until then the field holds the key itself, and String.Format later inserts a name into
	/// several of these texts.
	/// </summary>
	private string _friendTitle = "SOCIALWINDOWFRIEND";
	private string _groupTitle = "SOCIALWINDOWGROUP";
	private string _isBusyMsg = "T_BUSY";
	private string _unblockPopUp = "SOC_UNBLOCKPOPUP";
	private string _blockPopUp = "SOC_BLOCKPOPUP";
	private string _blockConfirmation = "SOC_BLOCKCONFIRMATION";
	private string _unblockConfirmation = "SOC_UNBLOCKCONFIRMATION";
	private string _deleteFriendConf = "SOC_DELETEFRIEND";
	private string _inviteGroupPopup = "SOC_INVITEGROUPPOPUP";
	private string _inviteFriendPopup = "SOC_INVITEFRIENDPOPUP";
	private string _leaveGroupWarning = "SOC_LEAVEGROUPWARNING";
	private string _partyRemoveWarning = "SOC_PARTYREMOVE";

	private string _confirmDoNotDisturb = "SOC_CONFIRMDONOTDISTURB";
	private string _confirmDoNotMorph = "SOC_CONFIRMDONOTSPELL";
	private string _confirmHideChatBubble = "SOC_CONFIRMHIDECHATBUBBLE";
	private string _confirmLookingForGroup = "SOC_CONFIRMLOOKINGFORGROUP";
	private string _confirmNoPremiumDisplay = "SOC_CONFIRMNOPREMIUMDISPLAY";
	private string _cannotActivateLFGOrDND = "SOC_CANNOTACTIVATELFGORDND";
	private string _tradeWaitResponse = "SOC_TRADEWAITRESPONSE";
	private string _isNotDoNotDisturb = "INSP_NOT_DND";
	private string _isDoNotDisturb = "INSP_DND";
	private string _isNotDoNotMorph = "INSP_NOT_BLOCK_SPELLS";
	private string _isDoNotMorph = "INSP_BLOCK_SPELLS";
	private string _isNotLFG = "INSP_NOT_LFG";
	private string _isLFG = "INSP_LFG";
	private string _isNotMemberDisplay = "INSP_NOT_MEMBER_DISPLAY";
	private string _isMemberDisplay = "INSP_MEMBER_DISPLAY";
	private string _isNotHideChatBubble = "INSP_NOT_HIDE_CHAT_BUBBLE";
	private string _isHideChatBubble = "INSP_HIDE_CHAT_BUBBLE";
	private string _disbandWarning = "SOC_LEADERLEAVEWARNING";
	private string _isDoNotDisturbMsg = "SOC_DISTURB";
	private string _isDNDFriendMsg = "DO_NOT_DISTURB";
	private string _theGroupIscomplete = "ErrorGroup505";
	private string _chameleonName = "Chameleon";
	private UIInspector _doNotDisturbInspect;
	private UIInspector _doNotMorphInspect;
	private UIInspector _lookingForGroupInspect;
	private UIInspector _premiumDisplayInspect;
	private UIInspector _hideChatBubbleInspect;
	
	/// <summary>
	/// Guards Localization so that each key is translated only once.
	/// </summary>
	private bool _localized = false;
	private bool _lockForTrade = false;

	/// <summary>
	/// Baseline layout values captured in Awake, before any tab has moved the list. TabSelected
	/// restores them first on every tab change.
	/// </summary>
	private float nonGroupY;
	private float nonGroupHeight;
	private float nonGroupScrollHeight;
	private float nonGroupScrollBGHeight;
	private float nonGroupScrollBarHeight;
	/// <summary>
	/// On the Group tab the list moves down and shrinks by this amount to make room for the
	/// GroupLeader row.
	/// </summary>
	private static float ScrollListGroupOffset = 30;
	/// <summary>
	/// The level order takes precedence in SortMonkeyList. Starting as reversed puts the highest
	/// level first, and the name order stays none until SortByName is used.
	/// </summary>
	private SortOrderType _levelSortOrder = SortOrderType.reversed;
	private SortOrderType _nameSortOrder = SortOrderType.none;

	/// <summary>
	/// While true, RefreshTab returns at once, so friend and group events cannot overwrite the fake
	/// tutorial list. OpenMenu clears it when this window opens.
	/// </summary>
	private bool _inTurorial = false;

	/// <summary>
	/// Avatar controller found for the last selection, or null when the name has no avatar in the
	/// room. It is handed to the contextual menu in SetSlaveClickedInMenuV2.
	/// </summary>
	private SlaveController _clickedSlaveController = null;
	
	void IInspectable.PreProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
		
	}
	
	
	void IInspectable.UpdateInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
	
	}
	
	
	void IInspectable.PostProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
	}
	
	/// <summary>
	/// Caches components and snapshots the baseline geometry. This must run before any TabSelected
	/// call, because the Group tab offsets are computed from these snapshots.
	/// </summary>
	void Awake()
	{
		_socialMonkeyScrollView = SocialMonkeyScrollView.GetComponent<UIScrollViewContainer>();
		// Looked up by a fixed child path. Renaming or moving that child makes GetComponent run on
		// null and throw here.
		_scrollBar = transform.FindChild("5_BarScrollView/VerticalSB").GetComponent<UIScrollbar>();

		nonGroupY = SocialMonkeyScrollContainer.RenderWindow.WindowParams.y;
		nonGroupHeight = SocialMonkeyScrollContainer.RenderWindow.WindowParams.height;
		nonGroupScrollHeight = _socialMonkeyScrollView.RenderWindow.WindowParams.height;
		nonGroupScrollBGHeight = ScrollBackground.RenderWindow.WindowParams.height;
		nonGroupScrollBarHeight = _scrollBar.RenderWindow.WindowParams.height;
	}
	
	/// <summary>
	/// Order matters: controls are hidden first, listeners are attached, texts are localized, and
	/// only then is the default tab built and filled.
	/// </summary>
	protected void Start()
	{
		// Starts the offline card timer from the moment the window opens.
		_menuOpenTime = Clock.time;
		// Hides everything so that TabSelected can show only the controls of the chosen tab.
		DisableAllButtons();
		// Subscribes before the first refresh so no friend or group event is missed. OnDisable
		// removes the same set, and the two lists have to stay in step or a handler would run
		// twice or stay attached.
		AddDelegateListener();

		// Focus goes to the search box only outside a tutorial, so typing does not interfere with
		// tutorial steps.
		if(!TutorialData.IsTutorialInProgress())
        {
		    this.SearchField.ForceFocus(true);
		}

		// Must come before TabSelected, because DrawMonkeys shows _noFriend, _noMonkey or _noGroup
		// as placeholder names and they need to be translated by then.
		Localization();
		TabSelected(_defaultTab);
	}
	
	// Localization needs to happen later in the initialization so that it can use the GameGlobals.LocalizationHandler,
	// so let's do it when opening the menu
	private void Localization()
	{
		// A second pass would look up the already translated texts as if they were keys, so the
		// flag makes this run only once per instance.
		if (!_localized)
		{			
			// Each call reads the field as a key and writes the localized text back into the same
			// field through the out parameter.
			GameGlobals.LocalizationHandler.GetUIText(_isDNDFriendMsg, out _isDNDFriendMsg);
			GameGlobals.LocalizationHandler.GetUIText(_isDoNotDisturbMsg, out _isDoNotDisturbMsg);
			GameGlobals.LocalizationHandler.GetUIText(_isBusyMsg, out _isBusyMsg);
		
			GameGlobals.LocalizationHandler.GetUIText(_noMonkey, out _noMonkey);
			GameGlobals.LocalizationHandler.GetUIText(_noFriend, out _noFriend);
			GameGlobals.LocalizationHandler.GetUIText(_noGroup, out _noGroup);
			
			GameGlobals.LocalizationHandler.GetUIText(_zoneTitle, out _zoneTitle);
			GameGlobals.LocalizationHandler.GetUIText(_friendTitle, out _friendTitle);
			GameGlobals.LocalizationHandler.GetUIText(_groupTitle, out _groupTitle);
			
			GameGlobals.LocalizationHandler.GetUIText(_leaveGroupWarning, out _leaveGroupWarning);
			GameGlobals.LocalizationHandler.GetUIText(_partyRemoveWarning, out _partyRemoveWarning);
				
			{
				GameGlobals.LocalizationHandler.GetUIText(_inviteFriendPopup, out _inviteFriendPopup);
				GameGlobals.LocalizationHandler.GetUIText(_inviteGroupPopup, out _inviteGroupPopup);
			
				GameGlobals.LocalizationHandler.GetUIText(_deleteFriendConf, out _deleteFriendConf);
				GameGlobals.LocalizationHandler.GetUIText(_unblockConfirmation, out _unblockConfirmation);
				GameGlobals.LocalizationHandler.GetUIText(_blockConfirmation, out _blockConfirmation);	
				GameGlobals.LocalizationHandler.GetUIText(_blockPopUp, out _blockPopUp);
				GameGlobals.LocalizationHandler.GetUIText(_unblockPopUp, out _unblockPopUp);
				
				GameGlobals.LocalizationHandler.GetUIText(_confirmDoNotMorph, out _confirmDoNotMorph);
				GameGlobals.LocalizationHandler.GetUIText(_confirmDoNotDisturb, out _confirmDoNotDisturb);
				GameGlobals.LocalizationHandler.GetUIText(_confirmHideChatBubble, out _confirmHideChatBubble);
				GameGlobals.LocalizationHandler.GetUIText(_confirmLookingForGroup, out _confirmLookingForGroup);
				GameGlobals.LocalizationHandler.GetUIText(_confirmNoPremiumDisplay, out _confirmNoPremiumDisplay);
				GameGlobals.LocalizationHandler.GetUIText(_cannotActivateLFGOrDND, out _cannotActivateLFGOrDND);		
				GameGlobals.LocalizationHandler.GetUIText(_tradeWaitResponse, out _tradeWaitResponse);
				GameGlobals.LocalizationHandler.GetUIText(_disbandWarning, out _disbandWarning);
				
				GameGlobals.LocalizationHandler.GetUIText(_theGroupIscomplete, out _theGroupIscomplete);
	
				GameGlobals.LocalizationHandler.GetUIText(_chameleonName, out _chameleonName);
				
				// Passes slot 0 as the key and both array slots by reference, so one lookup fills
				// the pair.
				GameGlobals.LocalizationHandler.GetUIText(_blockInspectZone[0], ref _blockInspectZone[0], ref _blockInspectZone[1]);
				GameGlobals.LocalizationHandler.GetUIText(_blockInspectContact[0], ref _blockInspectContact[0], ref _blockInspectContact[1]);
			}
			
			_localized = true;
		}
	}
			
	
	/// <summary>
	/// Localizes in case Start has not run yet. When the opened menu is this one, it leaves
	/// tutorial mode and requests the room instance list.
	/// </summary>
	public void OpenMenu(string msg)
	{
		Localization();
		// Reacts only when the message names this window's own menu.
		if (msg == GameFlow.HUDWindow.SocialNoteBookV2.MenuName)
		{
			_inTurorial = false;
			GameGlobals.ExtLevelEditor.GameGetRoomInstanceList();
		}
	}
	
	/// <summary>
	/// Maps a button's tab name to a SocialTabs value and rebuilds the layout and list only when
	/// the resolved tab differs from the current one. Selecting the current tab again does nothing.
	/// </summary>
	private void TabSelected(string tabName)
	{
		SocialTabs oldTab = _currentTab;
		
		// "Contacts" and any unknown name both fall through to Friends. For example, "Friends",
		// which OnPrivacyBack can pass, also lands here.
		switch (tabName)
		{
		    case "Group":
		        _currentTab = SocialTabs.Group;
		        break;
			case "Zone":
				_currentTab = SocialTabs.NearBy;
				break;
			case "Contacts":
			default:
				_currentTab = SocialTabs.Friends;
				break;
		}

		// Skipped when the tab is unchanged. OnPrivacyBack depends on this check by setting
		// _currentTab to a different value just before calling.
		if (oldTab != _currentTab)
		{
			// Clears the offline filter and the search state so a new tab starts unfiltered.
			ShowOfflineButton.SetSelected(false);
			_showOfflineFilter = false;
			SearchField.Text = string.Empty;
			// Both counters go back to 0 along with the text, so Update does not see a length
			// change and refilter the new tab.
			_lastIntelliSearchCharCount = 0;
			_lastSearchCharCount = 0;
			
			// Sets the layout shared by all tabs; the per-tab switch below then turns on only what
			// that tab needs.
			ShowOfflineButton.SetDisplay(false);
			ShowOfflineBG.SetDisplay(false);
			PrivacyButton.SetDisplay(true);
			TabContacts.SetDisplay(true);
			TabGroup.SetDisplay(true);
			TabZone.SetDisplay(true);
			SeekingGroupButton.SetDisplay(false);
			SocialMonkeyScrollContainer.SetDisplay(true);
			PrivacyChatButton.SetDisplay(false);
			OfflineContextMenu.SetDisplay(false);
			PrivacyDNDButton.SetDisplay(false);
			PrivacyEveryoneCheck.SetDisplay(false);
			PrivacyFriendsCheck.SetDisplay(false);
			PrivacyHouseButton.SetDisplay(false);
			PrivacyMemberButton.SetDisplay(false);
			PrivacyPartyButton.SetDisplay(false);
			PrivacyBackButton.SetDisplay(false);
			GroupLeader.SetDisplay(false);
			
			// Restores the baseline geometry before the per-tab switch, so the Group offset is
			// never applied twice. Without this, leaving Group would keep the list shifted.
			SocialMonkeyScrollContainer.RenderWindow.WindowParams.y = nonGroupY;
			SocialMonkeyScrollContainer.RenderWindow.WindowParams.height = nonGroupHeight;
			_socialMonkeyScrollView.RenderWindow.WindowParams.height = nonGroupScrollHeight;
			ScrollBackground.RenderWindow.WindowParams.height = nonGroupScrollBGHeight;
			_scrollBar.RenderWindow.WindowParams.height = nonGroupScrollBarHeight;
           
			switch (_currentTab)
			{
			case SocialTabs.Group:
				
				// Group tab: no search, column headers hidden, leader row and group actions shown.
				this.TabGroup.SetSelected(true);
				this.TabZone.SetSelected(false);
				this.TabContacts.SetSelected(false);    
			
				BackgroundLabel.Style.normal.background = Backgrounds[1];
			
				SearchButton.SetDisplay(false);
				SearchField.SetDisplay(false);
				LeaveGroupButton.SetDisplay(true);
				MakeLeaderButton.SetDisplay(true);
				ColumnHeaders.SetDisplay(false);
				SeekingGroupButton.SetDisplay(true);
				GroupLeader.SetDisplay(true);

				// For example, with a baseline y of 100 and height of 300, the Group tab places
				// the list at y 130 with height 270, leaving 30 for GroupLeader.
				SocialMonkeyScrollContainer.RenderWindow.WindowParams.y = nonGroupY + ScrollListGroupOffset;
				SocialMonkeyScrollContainer.RenderWindow.WindowParams.height = nonGroupHeight - ScrollListGroupOffset;
				_socialMonkeyScrollView.RenderWindow.WindowParams.height = nonGroupScrollHeight - ScrollListGroupOffset;
				ScrollBackground.RenderWindow.WindowParams.height = nonGroupScrollBGHeight - ScrollListGroupOffset;
				_scrollBar.RenderWindow.WindowParams.height = nonGroupScrollBarHeight - ScrollListGroupOffset;
					
				break;
				
			// NearBy tab: search and column headers, without the offline toggle or group actions.
			case SocialTabs.NearBy:
			
				this.TabGroup.SetSelected(false);
				this.TabZone.SetSelected(true);
				this.TabContacts.SetSelected(false);    
				
				BackgroundLabel.Style.normal.background = Backgrounds[0];
				
				SearchButton.SetDisplay(true);
				SearchField.SetDisplay(true);
				LeaveGroupButton.SetDisplay(false);
				MakeLeaderButton.SetDisplay(false);
				ColumnHeaders.SetDisplay(true);

				break;
			
			// Friends tab: like NearBy, plus the offline toggle and its background.
			case SocialTabs.Friends:
			default:
				this.TabGroup.SetSelected(false);
				this.TabZone.SetSelected(false);
				this.TabContacts.SetSelected(true);   
				
				BackgroundLabel.Style.normal.background = Backgrounds[0];
				
				ShowOfflineButton.SetDisplay(true);
				ShowOfflineBG.SetDisplay(true);
				SearchButton.SetDisplay(true);
				SearchField.SetDisplay(true);
				LeaveGroupButton.SetDisplay(false);
				MakeLeaderButton.SetDisplay(false);
				ColumnHeaders.SetDisplay(true);

				break;
			}

			// Reports the new tab by its enum name ("Group", "NearBy" or "Friends") to the
			// tutorial system before the list is refilled.
			TutorialContextChange(this._currentTab.ToString());
			RefreshTab();
		}
	}
	
	private void RefreshTab()
	{
		// In tutorial mode the fake list set by TutorialEntrySetting must survive, so no rebuild
		// happens.
		if (_inTurorial)
		{
			return;
		}
		
		// kill old nodes
		CloseMenu();
		
		// emptier tab's lists
		_shownMonkeyList.Clear();
		// CloseMenu above has to run first, because DrawMonkeys refuses to draw while old row
		// objects remain. Both lists are then rebuilt from scratch for the current tab.
		_fullMonkeyList.Clear();
		
		// Live character data of the local player. Friend, block and group state are all read from
		// it on each refresh.
		CharacterData playerInfo = GameGlobals.CharacterInfos.PlayerInfos.Character;
		
		switch (_currentTab)
		{
		case SocialTabs.Friends:
			
			// Every friend goes into the full list. Only online friends go into the shown list,
			// unless the offline filter is on.
			foreach (KeyValuePair<string, FriendData> playerFriend in playerInfo.FriendList.List)
			{
				CharacterInfo friend = new CharacterInfo(playerFriend.Value.GetCharacName(), playerFriend.Value.GetLevel(), playerFriend.Value.IsOnline(), playerFriend.Value.IsBlocked(), true, playerFriend.Value.GetInteractionStatus());
				
				_fullMonkeyList.Add(friend);
				if (_showOfflineFilter || playerFriend.Value.IsOnline())
				{
					_shownMonkeyList.Add(friend);
				}
			}
			
			break;
		case SocialTabs.Group:

			// Without a group both lists stay empty, and DrawMonkeys shows the _noGroup
			// placeholder.
			if (playerInfo.Group != null)
			{
				// Iterate over each monkey in the group and add it to the list
				foreach (KeyValuePair<string, GroupMember> groupMember in playerInfo.Group.GetGroupMembers())
				{
					// The leader is drawn in the separate GroupLeader row and is not added to the
					// scroll list. Every other member becomes a list entry.
					if(playerInfo.Group.GetLeaderCharName().Equals(groupMember.Value.CharacterName))
					{
						UISocialMonkeyItem monkeyItem = GroupLeader.GetComponent<UISocialMonkeyItem>();
						monkeyItem.SetName(groupMember.Value.CharacterName);
						monkeyItem.SetLevel(groupMember.Value.Level.ToString());
						
						// The leader row sends the same "MonkeySelected" message as list rows, so
						// clicking it goes through MonkeySelected with the leader's name.
						monkeyItem.MonkeyItemButton.MessageOnClick = "MonkeySelected";
						monkeyItem.MonkeyItemButton.MessageDataOnClick = groupMember.Value.CharacterName;
						
						monkeyItem.MonkeyItemButton.transform.name += groupMember.Value.CharacterName;
						monkeyItem.MonkeyItemButton.SetDisplay(true);
						
						// A level of -1 blanks the level text and hides the row button, as for
						// placeholder entries.
						if (groupMember.Value.Level == -1)
						{
							monkeyItem.SetLevel(String.Empty);
							monkeyItem.MonkeyItemButton.SetDisplay(false);
						}
						
						// Color precedence for the leader row: blocked is red, then friend is
						// FriendColor, otherwise black.
						if (playerInfo.BlockList.List.ContainsKey(groupMember.Value.CharacterName))
						{
							monkeyItem.SetInfoColor(Color.red);
						}
						else if (playerInfo.FriendList.List.ContainsKey(groupMember.Value.CharacterName))
						{
							monkeyItem.SetInfoColor(GameFlow.HUDWindow.FriendColor);
						}
						else
						{
							monkeyItem.SetInfoColor(Color.black);
						}

						monkeyItem.SetStatusIcon(0);
					}
					else
					{
						// Group members are always treated as online with interaction status 0,
						// while blocked and friend flags are looked up by name.
						CharacterInfo member = new CharacterInfo(groupMember.Value.CharacterName, groupMember.Value.Level, true, playerInfo.BlockList.List.ContainsKey(groupMember.Value.CharacterName), playerInfo.FriendList.List.ContainsKey(groupMember.Value.CharacterName), 0);

						
						_fullMonkeyList.Add(member);
						_shownMonkeyList.Add(member);
					}
				}
			}

			break;
		case SocialTabs.NearBy:
		
			// Lists every player the room manager knows, using their global level and live
			// interaction status.
			foreach (CharacterLightData playerContact in GameFlow.RoomManager.Players.Values)
			{
				// Skips the local player by comparing names.
				if (playerContact.Name != ((CharacterLightData)playerInfo).Name)
				{
					CharacterInfo friend = new CharacterInfo(playerContact.Name, playerContact.GlobalLevel, true, playerInfo.BlockList.List.ContainsKey(playerContact.Name), playerInfo.FriendList.List.ContainsKey(playerContact.Name),playerContact.GetInteractionStatus());
					
					_fullMonkeyList.Add(friend);
					_shownMonkeyList.Add(friend);
				}
			}
			
			break;
		default:
			break;
		}

		// Display monkeys
		DrawMonkeys();
	}

	/// <summary>
	/// Length of the text sent in the last server search, or 0. When it is positive and the field
	/// becomes empty, Update restores the full list.
	/// </summary>
	private int _lastSearchCharCount = 0;
	/// <summary>
	/// Text length at the last local prefix filter. Update refilters whenever the current length
	/// differs from it.
	/// </summary>
	private int _lastIntelliSearchCharCount = 0;
	
	/// <summary>
	/// Each frame, runs the offline card's fade and close logic, then keeps the search button state
	/// and the prefix filter in step with the search text.
	/// </summary>
	protected void Update ()
	{
		if (OfflineContextMenu.GetDisplay())
		{
			bool mouseInside = false;
			// Input.mousePosition counts y from the bottom of the screen, while the GUI rect
			// counts from the top, so y is flipped before the Contains test.
			Vector2 mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			mouseInside = OfflineContextMenu.MouseInsideUI || OfflineContextMenu.RenderWindow.WindowParams.Contains(mousePosition);
			
			// Remove Context Menu
			if (Input.GetMouseButtonDown(0) && !mouseInside && Clock.time - _menuOpenTime > 0.1f)
			{
				// A click outside the card closes it, but only after a 0.1 grace period, so the
				// click that opened it does not close it in the same moment.
				OfflineContextMenu.SetDisplay(false);
			}
			else if (mouseInside)
			{
				// Hovering restores the first texture and restarts the timer, so the card stays
				// open as long as the pointer is over it.
				OfflineContextMenu.ChangeNormalBackground(OfflineTextures[0]);
				_menuOpenTime = Clock.time;
			}
			else
			{
				bool gradientToWhite = false;		
				// The current background shows which stage the card is in: OfflineTextures[1]
				// means it has already passed the halfway point.
				if (OfflineContextMenu.GetNormalBackground() == OfflineTextures[1])
				{
					gradientToWhite = true;
				}
			
				if (gradientToWhite)
				{
					// Second stage: close once the full delay has passed, for example at 5 with
					// the default value.
					if (Clock.time - _menuOpenTime >= AutoCloseMenuInSeconds)
					{
						OfflineContextMenu.SetDisplay(false);
					}
				}
				else
				{
					// First stage: switch to the second texture at half the delay, for example at
					// 2.5 with the default value.
					if (Clock.time - _menuOpenTime >= AutoCloseMenuInSeconds/2)
					{
						OfflineContextMenu.ChangeNormalBackground(OfflineTextures[1]);
					}
				}
			}
		}

		// Clean the search field of newLines (a small bug when pressing enter)
		SearchField.Text = SearchField.Text.Replace(Char.ConvertFromUtf32(10), String.Empty);
		
		if (SearchField != null)
		{
			// Enter in the focused search field with at least 3 characters works like pressing the
			// search button.
			if (
				GameGlobals.FocusTextField == SearchField.gameObject &&
				GameFlow.HUDWindow.InputController.HasBeenPressed("Enter") &&
				!String.IsNullOrEmpty(SearchField.Text) &&
				SearchField.Text.Length >= 3
			)
			{
				// Simulates a click on the search button, with no error if nothing on it handles
				// the message.
				SearchButton.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			}
		}
		
		// Search exists only on the Friends and NearBy tabs, so the Group tab skips all filtering.
		if (_currentTab == SocialTabs.Friends || _currentTab == SocialTabs.NearBy)
		{
		    // Keeps the search button enabled only while the text has 3 or more characters, and
		    // toggles it only on a state change.
		    if (SearchField.Text.Length >= 3 && !SearchButton.IsGUIEnabled())
		    {
		        SearchButton.SetEnableUI(true);
		    }
		    else if (SearchField.Text.Length < 3 && SearchButton.IsGUIEnabled())
		    {
		        SearchButton.SetEnableUI(false);
		    }
 		
			// After a server search has replaced the list, emptying the field restores every entry
			// gathered before and during that search.
			if (_lastSearchCharCount > 0 && SearchField.Text.Length == 0)
			{
				CloseMenu();
			
				_shownMonkeyList.Clear();
				_lastSearchCharCount = 0;
			
				foreach (CharacterInfo character in _fullMonkeyList)
				{
					_shownMonkeyList.Add(character);
				}
			
				DrawMonkeys();
			}
		
			// Prefix filter that runs when the text length changes. Typing or deleting any
			// character refilters from the full list.
			if (SearchField.Text.Length != _lastIntelliSearchCharCount)
			{
				if (SearchField.Text.Length == 0)
				{
					_lastIntelliSearchCharCount = SearchField.Text.Length;
					// With empty text the tab is rebuilt from its source data, which also removes
					// search results merged into the full list.
					RefreshTab();
				}
				else
				{
					CloseMenu();
				
					_shownMonkeyList.Clear();
					_lastIntelliSearchCharCount = SearchField.Text.Length;
				
					foreach (CharacterInfo character in _fullMonkeyList)
					{
						// Case-insensitive prefix match with the invariant culture; for example,
						// "mo" matches both "Mojo" and "MOON" but not "Emo".
						if (character.Name.StartsWith(SearchField.Text, true, System.Globalization.CultureInfo.InvariantCulture))
						{
							_shownMonkeyList.Add(character);
						}
					}
				
					DrawMonkeys();
				}
			}
	    }
	}
	
	/// <summary>
	/// Detaches and destroys every row object, leaving both row lists empty. Every path that
	/// redraws has to call this first.
	/// </summary>
	public void CloseMenu()
	{
		// Walks backwards so that removing the element at i does not shift the entries still to be
		// visited.
		for (int i = _gameObjectsMonkeyList.Count-1; i >= 0; i--)
		{	
			_gameObjectsMonkeyListToDelete.Add(_gameObjectsMonkeyList[i]);
			UIBaseComponent monkeyItem = _gameObjectsMonkeyList[i].GetComponent<UIBaseComponent>();
			// The row leaves the scroll view's children before its object is destroyed.
			_socialMonkeyScrollView.RemoveChild(monkeyItem);
			_gameObjectsMonkeyList.Remove(_gameObjectsMonkeyList[i]);
		}

		if (_gameObjectsMonkeyListToDelete.Count != 0)
		{	
			for (int i = 0; i < _gameObjectsMonkeyListToDelete.Count; i++)
			{
				// DestroyImmediate removes each row at once rather than at the end of the frame,
				// so callers can redraw in the same frame.
				UnityEngine.Object.DestroyImmediate(_gameObjectsMonkeyListToDelete[i]);
			}
			
			_gameObjectsMonkeyListToDelete.Clear();
		}
    }
    
    /// <summary>
    /// Sorts the shown list, then instantiates one row per entry, stacking them downward, coloring
    /// them, and sizing the scroll area to fit.
    /// </summary>
    private void DrawMonkeys()
    {
        float nextY = 0;
        float contextHeight = 0;
		
		// Sorting runs even when the early return below skips drawing.
		SortMonkeyList();
		
		// Returns without drawing if old rows still exist, so callers must call CloseMenu first or
		// the list stays as it is.
		if (_gameObjectsMonkeyList.Count != 0)
		{
			return;
		}
		
		// An empty list gets one placeholder entry with level -1, which hides its level and
		// button. Its text depends on the tab.
		if (_shownMonkeyList.Count == 0)
		{
			if (_currentTab == SocialTabs.Friends)
			{
				_shownMonkeyList.Add(new CharacterInfo(_noFriend, -1, false, false, false, 0));
			}
			else if (_currentTab == SocialTabs.NearBy)
			{
				_shownMonkeyList.Add(new CharacterInfo(_noMonkey, -1, false, false, false, 0));
			}
			else if (_currentTab == SocialTabs.Group)
			{
				_shownMonkeyList.Add(new CharacterInfo(_noGroup, -1, false, false, false, 0));
			}
		}
		
		// One-based counter that only makes row object names unique, for example "Monkey_1"
		// followed by the entry's name.
		int i = 0;
		foreach (CharacterInfo monkey in _shownMonkeyList)
		{
			i++;
			GameObject itemGO = (GameObject) UnityEngine.Object.Instantiate(SocialMonkeyItem);
			
			itemGO.name = "Monkey_"+ i + monkey.Name;
			itemGO.transform.parent = _socialMonkeyScrollView.gameObject.transform;
			UIContainer itemContainer = itemGO.GetComponent<UIContainer>();
			
			_socialMonkeyScrollView.UpdateChilds();

			itemContainer.RenderWindow.WindowParams.x = 0;
			// Rows are stacked at the running y. For example, three rows of height 20 land at 0,
			// 20 and 40, and the content height becomes 60.
			itemContainer.RenderWindow.WindowParams.y = nextY;
				
			nextY += itemContainer.RenderWindow.WindowParams.height;
			contextHeight += itemContainer.RenderWindow.WindowParams.height;
			
			UISocialMonkeyItem monkeyItem = itemGO.GetComponent<UISocialMonkeyItem>();
			monkeyItem.SetName(monkey.Name);
			monkeyItem.SetLevel(monkey.Level.ToString());
			
			monkeyItem.MonkeyItemButton.MessageOnClick = "MonkeySelected";
			monkeyItem.MonkeyItemButton.MessageDataOnClick = monkey.Name;
			
			monkeyItem.MonkeyItemButton.transform.name += monkey.Name;
			monkeyItem.MonkeyItemButton.SetDisplay(true);

			if (monkey.Level == -1)
			{
				monkeyItem.SetLevel(String.Empty);
				monkeyItem.MonkeyItemButton.SetDisplay(false);
			}
			// Color precedence: blocked is red, then offline is gray, then friend is FriendColor,
			// otherwise black. Group coloring below can override it.
			if (monkey.IsBlocked)
			{
				monkeyItem.SetInfoColor(Color.red);
			}
			else if (!monkey.IsOnline)
			{
				monkeyItem.SetInfoColor(Color.gray);
			}
			else if (monkey.IsFriend)
			{
				monkeyItem.SetInfoColor(GameFlow.HUDWindow.FriendColor);
			}
			else
			{
				monkeyItem.SetInfoColor(Color.black);
			}
			
			// Offline entries always show status icon 0, whatever their stored status.
			if (monkey.IsOnline)
			{
				monkeyItem.SetStatusIcon(monkey.InteractionStatus);
			}
			else
			{
				monkeyItem.SetStatusIcon(0);
			}
			
			
			CharacterData playerInfo = GameGlobals.CharacterInfos.PlayerInfos.Character;
			
			
			// While the player is in a group, any row whose name matches a party slot takes that
			// slot's color from GroupColor at the same index.
			if(playerInfo.Group != null)
			{
				int nbrGroupMember = GameFlow.HUDWindow.GroupParty.GetNbPartyMembers();
				if(nbrGroupMember > 1)
				{
					for(int u = 0;u<nbrGroupMember;u++)
					{
						if(monkey.Name == GameFlow.HUDWindow.GroupParty.GetPlayerName(u))
						{   
							monkeyItem.SetInfoColor(GameFlow.HUDWindow.GroupColor[u]);
							break;
						}
					}
				}
				else
				{
					// Logs an error naming the entry when the party reports one member or fewer
					// while a group exists.
					GameFlow.LogError(monkey.Name + " is bugged...");
				}
				
				// The leader's row gets the leader icon, replacing the icon set above.
				if(playerInfo.Group.GetLeaderCharName().Equals(monkey.Name))
				{
					monkeyItem.SetStatusIcon(StatusIconType.GroupLeader);
				}
			}	
			this._gameObjectsMonkeyList.Add(itemGO);
		}	
		
		// Put the required values in the socialMonkeyScrollView	
		_socialMonkeyScrollView.ViewWindow.width = 190;

		// Reselects the name given to SetSlaveClicked on the first draw after it. Otherwise it
		// passes an empty name, which clears the previous selection.
		MonkeySelected(_openThroughSlave ? this._currentMonkeySelected : String.Empty);
		// The slave selection is used once only, so later redraws clear the selection.
		_openThroughSlave = false;

		// Content height is the sum of the row heights computed above.
		_socialMonkeyScrollView.ViewWindow.height = contextHeight;
		
		// When the content fits the visible area, both scrollbar bounds are 0, so there is no
		// scroll range. Otherwise the range spans 0 to 100.
		if (_socialMonkeyScrollView.ViewWindow.height <= _socialMonkeyScrollView.RenderWindow.WindowParams.height){
			_scrollBar.MaxValue = 0;
			_scrollBar.MinValue = 0;
		} else {
			_scrollBar.MaxValue = 0;
			_scrollBar.MinValue = 100;
		}
		// The scroll background appears only with more than 5 shown entries.
		ScrollBackground.SetDisplay(_shownMonkeyList.Count > 5 ? true : false);
	}
	
	/// <summary>
	/// Handles server search results by replacing the shown list with them. It expects OnSearch to
	/// have called CloseMenu before the request, since DrawMonkeys skips drawing while rows remain.
	/// </summary>
	public void OnSearchOnlineUsers(SyncedPlayer player, List<SearchOnlineUserData> characters)
	{
		this._shownMonkeyList.Clear();
		foreach (SearchOnlineUserData playerFriend in characters)
		{
			CharacterInfo friend = new CharacterInfo(playerFriend.GetCharacName(), playerFriend.GetLevel(), playerFriend.IsOnline(), playerFriend.IsBlocked(), playerFriend.IsFriend(), playerFriend.GetInteractionStatus());

			// Replace any previous entry of the same monkey
			int index = 0;
			// Removes every earlier entry with the same name before appending. The index is not
			// advanced after RemoveAt, because the next element shifts into that slot. For
			// example, [A, B, A] with result A becomes [B, A].
			while (index < _fullMonkeyList.Count)
			{
				if (_fullMonkeyList[index].Name == friend.Name)
				{
					_fullMonkeyList.RemoveAt(index);
				}
				else
				{
					index++;
				}
			}

			_fullMonkeyList.Add(friend);
			// Shown only if online, unless the offline filter is on.
			if (_showOfflineFilter || friend.IsOnline)
			{
				_shownMonkeyList.Add(friend);
			}
		}

		DrawMonkeys();
	}
	
	/// <summary>
	/// Searches the shown list only, so it returns null for names that are filtered out or not in
	/// the current tab. Callers that dereference the result need the selection to be visible.
	/// </summary>
	private CharacterInfo GetCharacterInfoByName(string monkeyName)
	{
		foreach (CharacterInfo character in _shownMonkeyList)
		{
			if (character.Name == monkeyName)
			{
				return character;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Prepares the window to open on a given player. When this runs before Start, the Friends
	/// value and the "Zone" default make Start's TabSelected see a change and rebuild, and the
	/// first DrawMonkeys then selects this name.
	/// </summary>
	public void SetSlaveClicked(string name)
	{
		_openThroughSlave = true;
		_currentTab = SocialTabs.Friends;
		_defaultTab = "Zone";
		_currentMonkeySelected = name;
	}
	
	private void DisplayButtons()
	{
	}
	
	private void UpdateTravelButton(SocialTabs tab)
	{
	}
	
	/// <summary>
	/// Records the selection, lets the rows highlight it, and opens either the contextual menu for
	/// a player with an avatar in the room or the offline card.
	/// </summary>
	private void MonkeySelected(string monkeyName)
	{
		_currentMonkeySelected = monkeyName;
		// Children that handle "MonkeySelectedItem" can highlight the matching row. No error is
		// raised if none handles it.
		BroadcastMessage("MonkeySelectedItem", monkeyName, SendMessageOptions.DontRequireReceiver);
		
		int userId = GameFlow.RoomManager.GetUserIDFromCharacterName(monkeyName);
		_clickedSlaveController = null;
		// A user id of 0 is treated as not found. Only a live avatar in the room provides a
		// controller.
		if (userId != 0 && GameFlow.RoomManager != null && GameFlow.RoomManager.Avatars.ContainsKey(userId))
		{
			_clickedSlaveController = GameFlow.RoomManager.Avatars[userId].GetComponent<SlaveController>();
		}
		
		CharacterInfo monkey = GetCharacterInfoByName(monkeyName);
		// The contextual menu opens only for an online entry with an avatar here. An online friend
		// elsewhere has no controller and gets the offline card instead.
		if (monkey != null && monkey.IsOnline && _clickedSlaveController != null)
		{
			UISocialContextualMenu.USE_VERSION_2 = true;
			// The menu loads asynchronously, so the controller is handed over in the load
			// callback.
			GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuLoadedSocialContextualMenuV2;
			GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.SocialContextualMenuV2);
		}
		else if (monkey != null)
		{
			// Restarts the card timer and the first texture, so Update's fade begins from this
			// moment.
			_menuOpenTime = Clock.time;
			OfflineMonkeyLevel.SetText(monkey.Level.ToString());
			OfflineMonkeyName.SetText(monkey.Name);
			OfflineContextMenu.ChangeNormalBackground(OfflineTextures[0]);
			OfflineContextMenu.SetDisplay(true);
		}
	}
	
	private void OpenMenuLoadedSocialContextualMenuV2(string menuToOpen, object data)
	{
		// Unsubscribes before checking the name, so the handler runs at most once per open, even
		// if a different menu finished loading.
		GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedSocialContextualMenuV2;
		if (menuToOpen == GameFlow.HUDWindow.SocialContextualMenuV2.MenuName)
		{
			SetSlaveClickedInMenuV2();
		}
	}
	
	/// <summary>
	/// Decides whether travel is offered and passes the controller, the travel flag and this window
	/// to the contextual menu.
	/// </summary>
	private void SetSlaveClickedInMenuV2()
	{
		UISocialContextualMenuVersion2 contextualMenu = GameFlow.HUDWindow.SocialContextualMenuV2.Menu.GetComponent<UISocialContextualMenuVersion2>();
		if (contextualMenu != null)
		{
			bool canTravel = false;
			CharacterInfo monkey = GetCharacterInfoByName(_currentMonkeySelected);
			CharacterData playerInfo = GameGlobals.CharacterInfos.PlayerInfos.Character;
			
			if (playerInfo.Group != null)
			{
				string leaderName = playerInfo.Group.GetLeaderCharName();
				// Group travel is offered when the player is in a group but is not its leader, the
				// Group tab is open, and the selection is empty or is the leader.
				if (_currentTab == SocialTabs.Group && !String.IsNullOrEmpty(leaderName) && leaderName != ((CharacterLightData)playerInfo).Name)
				{
					if (String.IsNullOrEmpty(_currentMonkeySelected) || leaderName == _currentMonkeySelected)
					{
						canTravel = true;
					}
				}
			}
			
			// On the Friends tab, travel to an online selected friend is offered. For example, an
			// offline friend or any NearBy entry gets no travel.
			if (monkey != null && monkey.IsOnline && _currentTab == SocialTabs.Friends)
			{
				canTravel = true;
			}
			
			contextualMenu.SetSlaveClicked(_clickedSlaveController, canTravel, this);
		}
	}
	
	public string GetMonkeySelected()
	{
		return _currentMonkeySelected;
	}
	
	/// <summary>
	/// Sorts the shown list in place and updates the arrow textures to match the active order. With
	/// fewer than 2 entries, nothing changes, including the arrows.
	/// </summary>
	private void SortMonkeyList()
	{
		if (_shownMonkeyList.Count < 2)
		{
			return;
		}
		
		// The level order is checked first. SortByName and SortByLevel each reset the other order
		// to none, so only one is ever active when set through them.
		if (_levelSortOrder == SortOrderType.ordered)
		{
			SortNameArrow.ChangeNormalBackground(ArrowsSort[0]);
			SortNameArrow.ChangeHoverBackground(ArrowsSort[1]);
			SortLevelArrow.ChangeNormalBackground(ArrowsSort[4]);
			SortLevelArrow.ChangeHoverBackground(ArrowsSort[5]);
			// Ascending level; for example, levels 7, 2 and 5 become 2, 5, 7. List.Sort is
			// unstable, so entries with equal levels can swap places between draws.
			_shownMonkeyList.Sort((c1, c2) => c1.Level.CompareTo(c2.Level));
		}
		else if (_levelSortOrder == SortOrderType.reversed)
		{
			SortNameArrow.ChangeNormalBackground(ArrowsSort[0]);
			SortNameArrow.ChangeHoverBackground(ArrowsSort[1]);
			SortLevelArrow.ChangeNormalBackground(ArrowsSort[6]);
			SortLevelArrow.ChangeHoverBackground(ArrowsSort[7]);
			_shownMonkeyList.Sort((c1, c2) => c2.Level.CompareTo(c1.Level));
		}
		else if (_nameSortOrder == SortOrderType.ordered)
		{
			SortNameArrow.ChangeNormalBackground(ArrowsSort[0]);
			SortNameArrow.ChangeHoverBackground(ArrowsSort[1]);
			SortLevelArrow.ChangeNormalBackground(ArrowsSort[4]);
			SortLevelArrow.ChangeHoverBackground(ArrowsSort[5]);
			// Names are compared with string.CompareTo, which uses the current culture.
			_shownMonkeyList.Sort((c1, c2) => c1.Name.CompareTo(c2.Name));
		}
		else if (_nameSortOrder == SortOrderType.reversed)
		{
			SortNameArrow.ChangeNormalBackground(ArrowsSort[2]);
			SortNameArrow.ChangeHoverBackground(ArrowsSort[3]);
			SortLevelArrow.ChangeNormalBackground(ArrowsSort[4]);
			SortLevelArrow.ChangeHoverBackground(ArrowsSort[5]);
			_shownMonkeyList.Sort((c1, c2) => c2.Name.CompareTo(c1.Name));
		}
	}
	
	/// <summary>
	/// Cycles the name order none, ordered, reversed, ordered, and so on. It clears the level order
	/// and redraws.
	/// </summary>
	private void SortByName()
	{
		if (_nameSortOrder == SortOrderType.none)
		{
			_nameSortOrder = SortOrderType.ordered;
		}
		else if (_nameSortOrder == SortOrderType.ordered)
		{
			_nameSortOrder = SortOrderType.reversed;
		}
		else
		{
			_nameSortOrder = SortOrderType.ordered;
		}
		
		_levelSortOrder = SortOrderType.none;
		// The rows are destroyed before redrawing; otherwise DrawMonkeys would return early and
		// the new order would not show.
		CloseMenu();
		DrawMonkeys();
	}
	
	/// <summary>
	/// Cycles the level order in the same way as SortByName and clears the name order.
	/// </summary>
	private void SortByLevel()
	{
		if (_levelSortOrder == SortOrderType.none)
		{
			_levelSortOrder = SortOrderType.ordered;
		}
		else if (_levelSortOrder == SortOrderType.ordered)
		{
			_levelSortOrder = SortOrderType.reversed;
		}
		else
		{
			_levelSortOrder = SortOrderType.ordered;
		}
		
		_nameSortOrder = SortOrderType.none;
		CloseMenu();
		DrawMonkeys();
	}
	
	/// <summary>
	/// Clears the rows and asks the server for matching online users. The reply arrives through
	/// OnSearchOnlineUsers.
	/// </summary>
	private void OnSearch()
	{
		CloseMenu();
		if (!String.IsNullOrEmpty(SearchField.Text))
		{
			GameGlobals.FriendsHandler.SendSearchOnlineUsers(SearchField.Text);
			// Remembers the searched length, so Update can restore the full list when the field is
			// emptied.
			_lastSearchCharCount = SearchField.Text.Length;
		}
	}
	
	/// <summary>
	/// Flips the offline filter and rebuilds. Only the Friends branch of RefreshTab reads the
	/// filter.
	/// </summary>
	private void OnShowOfflineClicked(string data)
	{
		// The button is set to the new value before the flag flips, so both end up showing the
		// same state.
		ShowOfflineButton.SetSelected(!_showOfflineFilter);
		_showOfflineFilter = !_showOfflineFilter;
		RefreshTab();
	}
	
	private void ShowBlocked()
	{
	}
	
	private void OnVisitHomeButton()
	{
	}
	
	/// <summary>
	/// Sends a friend invitation unless the target has Do Not Disturb on or a request to them is
	/// already pending. Each outcome shows a toaster message with the name inserted.
	/// </summary>
	private void OnFriendInviteButton()
	{
		// Dereferences the lookup directly, so the selected name must be in the shown list when
		// this runs.
		if (CharacterLightData.IsInteractionActive(CharacterLightData.InteractionStatus.DoNotDisturb, GetCharacterInfoByName(_currentMonkeySelected).InteractionStatus))
		{
			GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(String.Format(_isDNDFriendMsg, _currentMonkeySelected), ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
		}
		else if (!GameFlow.HUDWindow.GroupParty.requestAlreadySendTo(_currentMonkeySelected))
		{
			// The request is recorded before sending, so a second click shows the busy message
			// instead of sending again.
			GameFlow.HUDWindow.GroupParty.addSocialRequest(_currentMonkeySelected);
			GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(String.Format(_inviteFriendPopup, _currentMonkeySelected), ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
			GameGlobals.FriendsHandler.SendFriendInvitation(_currentMonkeySelected);
		}
		else
		{
			GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(String.Format(_isBusyMsg, _currentMonkeySelected), ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
		}
	}
	
	/// <summary>
	/// Opens the remove-friend confirmation only when no confirmation window is loaded or open.
	/// OnConfirmation then deletes whichever name is selected when the answer arrives.
	/// </summary>
	private void OnFriendRemoveButton()
	{
		if (GameFlow.HUDWindow.ConfirmationMsg.Menu == null && !GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.ConfirmationMsg))
		{
			GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(
				ConfirmationDefines.ConfirmationTypes.RemoveFriend,
				this.gameObject,
				String.Format(_deleteFriendConf, _currentMonkeySelected));
		}
	}
	
	/// <summary>
	/// Same flow as the friend invite, with an extra check that blocks invites once the party has 4
	/// or more members.
	/// </summary>
	private void OnPartyInviteButton()
	{
		if (CharacterLightData.IsInteractionActive(CharacterLightData.InteractionStatus.DoNotDisturb, GetCharacterInfoByName(_currentMonkeySelected).InteractionStatus))
		{
			GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(String.Format(_isDoNotDisturbMsg, _currentMonkeySelected), ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
		}
		else if (GameFlow.HUDWindow.GroupParty.GetNbPartyMembers() >= 4)
		{
			// A full party shows a popup instead of a toaster message.
			GameFlow.HUDWindow.PopupMessage(_theGroupIscomplete);
		}
		else if (!GameFlow.HUDWindow.GroupParty.requestAlreadySendTo(_currentMonkeySelected))
		{
			GameFlow.HUDWindow.GroupParty.addSocialRequest(_currentMonkeySelected);
			GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(String.Format(_inviteGroupPopup, _currentMonkeySelected), ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
			GameGlobals.GroupHandler.SendInvitePlayerRequest(_currentMonkeySelected);
		}
		else
		{
			GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(String.Format(_isBusyMsg, _currentMonkeySelected), ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
		}
	}
	
	/// <summary>
	/// Kicks the selected member at once, unless removing them would reload a trail instance for
	/// others. In that case a confirmation comes first, and OnConfirmation sends the kick.
	/// </summary>
	private void OnPartyRemoveButton()
	{
		CharacterData playerInfo = GameGlobals.CharacterInfos.PlayerInfos.Character;
		if (InstanceReloadOnRemove(_currentMonkeySelected, playerInfo.Group))
		{
			GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(
				ConfirmationDefines.ConfirmationTypes.RemovePartyMember,
				this.gameObject,
				_partyRemoveWarning);
		}
		else
		{
			GameGlobals.GroupHandler.SendKickPlayerRequest(_currentMonkeySelected);
		}
	}
	
	/// <summary>
	/// Returns true when the removed member is in a trail level and at least one other member shown
	/// in the party UI is in the same room. The group must be non-null and contain the name,
	/// because both are dereferenced.
	/// </summary>
	public static bool InstanceReloadOnRemove(string playerName, Group group)
	{
		GroupMember removedMember = group.GetGroupMemberByCharName(playerName);
		WorldGraphDefines.LevelInfo levelInfo = GameFlow.WorldGraph.GetInfoLevel(removedMember.LevelName);
		
		// Outside a trail level, removal never needs a warning.
		if (levelInfo.IsATrailLevel())
		{
			Dictionary<string, GroupMember> groupMembers = group.GetGroupMembers();
			foreach (KeyValuePair<string, GroupMember> groupMember in groupMembers)
			{
				UIPartyMember partyMember = GameFlow.HUDWindow.GroupParty.GetUIPartyMember(groupMember.Value.CharacterName);
				// For example, with A removed from trail room R, the result is true if B, also in
				// R, has a party UI entry, and false if B is in another room.
				if (partyMember != null && groupMember.Value.CharacterName != removedMember.CharacterName && removedMember.RoomName == groupMember.Value.RoomName)
				{
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Stores the target and asks for confirmation. OnConfirmation decides between block and
	/// unblock when the answer comes back.
	/// </summary>
	private void OnBlockButton()
	{
		_blockConfirmationTarget = _currentMonkeySelected;
		GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(
			ConfirmationDefines.ConfirmationTypes.Block,
			this.gameObject,
			String.Format(_blockConfirmation, _currentMonkeySelected));
	}
	
	private void OnUnblockButton()
	{
		// Unblock reuses the Block confirmation type. OnConfirmation decides between block and
		// unblock from the player's current block list at the moment the answer arrives.
		_blockConfirmationTarget = _currentMonkeySelected;
		GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(
			ConfirmationDefines.ConfirmationTypes.Block,
			this.gameObject,
			String.Format(_unblockConfirmation, _currentMonkeySelected));
	}
	
	/// <summary>
	/// The report menu loads asynchronously, and its callback fills in the selected name.
	/// </summary>
	private void OnReportButton()
	{
		GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuAbuseReportDownloaded;
		GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.AbuseReport);
	}
	
	/// <summary>
	/// Travels to the selected friend on the Friends tab, or to the group on the Group tab. On
	/// NearBy it does nothing.
	/// </summary>
	public void OnTravelButton()
	{
		if (_currentTab == SocialTabs.Friends)
		{
			GameGlobals.ExtLevelEditor.TravelToFriend(_currentMonkeySelected);
		}
		else if (_currentTab == SocialTabs.Group)
		{
			GameGlobals.ExtLevelEditor.TravelToGroup();
		}
	}
	
	/// <summary>
	/// Starts a trade invitation when trading is available, no confirmation window is loaded or
	/// open, and no request to the target is pending.
	/// </summary>
	private void OnTradeButton()
	{
		// With trading unavailable, it only raises a notification and sends nothing.
		if (!GameFlow.HUDWindow.GetTradeAvailable)
		{
			GameGlobals.Notifier.Notify(GameError.Code.ADMIN_LIVETOOLS_CLOSETRADE);
		}
		else if (GameFlow.HUDWindow.ConfirmationMsg.Menu == null && !GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.ConfirmationMsg))
		{
			// The pending-request check reuses the party request tracker.
			if (!GameFlow.HUDWindow.GroupParty.requestAlreadySendTo(_currentMonkeySelected))
			{
				GameGlobals.TradeHandler.InviteToTrade(_currentMonkeySelected);
				// Records the trade partner, and opens a Trading confirmation whose answer
				// OnConfirmation forwards to the HUD window.
				GameFlow.HUDWindow.Trader = _currentMonkeySelected;
				GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(
					ConfirmationDefines.ConfirmationTypes.Trading,
					this.gameObject,
					_tradeWaitResponse);
			}
			else
			{
				GameFlow.HUDWindow.PopupMessage(String.Format(_isBusyMsg, _currentMonkeySelected));
			}
		}
	}
	
	/// <summary>
	/// Opens the inspect menu only for a non-empty selection whose avatar info is known, and only
	/// when no confirmation window is loaded or open.
	/// </summary>
	private void OnInspectButton()
	{
		if (!String.IsNullOrEmpty(_currentMonkeySelected) &&
			GameGlobals.CharacterInfos.AvatarsInfos.ContainsKey(_currentMonkeySelected) &&
			GameFlow.HUDWindow.ConfirmationMsg.Menu == null &&
			!GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.ConfirmationMsg))
		{
			GameFlow.HUDWindow.MenuInstantiateDone += OnInspectMenuLoaded;
			GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.InspectMenu);
		}
	}
	
	/// <summary>
	/// Unlike the other load callbacks, this one stays subscribed until the inspect menu itself
	/// finishes loading.
	/// </summary>
	private void OnInspectMenuLoaded(string menuToOpen, object data)
	{
		if (menuToOpen == GameFlow.HUDWindow.InspectMenu.MenuName)
		{
			GameFlow.HUDWindow.MenuInstantiateDone -= OnInspectMenuLoaded;
			UIInspectMenu inspectMenu = GameFlow.HUDWindow.InspectMenu.Menu.GetComponent<UIInspectMenu>();
			inspectMenu.SetInspectPlayer(_currentMonkeySelected);
		}
	}
	
	/// <summary>
	/// After the chat menu loads, it switches the chat to the same channel and whisper target as
	/// the already-open path in OnChatButton.
	/// </summary>
	private void OpenMenuChatDownloaded(string menuToOpen, object data)
	{
		GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuChatDownloaded;
		if (menuToOpen == GameFlow.HUDWindow.Chat.MenuName)
		{
			UIChatLog chatLog = GameFlow.HUDWindow.Chat.Menu.GetComponent<UIChatLog>();
			chatLog.ChangeChannel("3");
			chatLog.ChangeWhisperMonkey(_currentMonkeySelected);
		}
	}
	
	/// <summary>
	/// If the chat is closed, it is opened and configured in the load callback. If it is open, it
	/// is configured directly.
	/// </summary>
	private void OnChatButton()
	{
		if (!GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.Chat))
		{
			GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuChatDownloaded;
			GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.Chat);
		}
		else
		{
			UIChatLog chatLog = GameFlow.HUDWindow.Chat.Menu.GetComponent<UIChatLog>();
			chatLog.ChangeChannel("3");
			chatLog.ChangeWhisperMonkey(_currentMonkeySelected);
		}
	}
	
	private void OnPromote()
	{
		GameGlobals.GroupHandler.SendPromotePlayerRequest(_currentMonkeySelected);
	}
	
	/// <summary>
	/// Leaves at once, unless leaving would reload a trail instance for others. In that case a
	/// confirmation with one of two warnings comes first.
	/// </summary>
	private void OnLeave()
	{
		CharacterData playerInfo = GameGlobals.CharacterInfos.PlayerInfos.Character;
		if (InstanceReloadOnRemove(((CharacterLightData)playerInfo).Name, playerInfo.Group))
		{
			// A leader leaving a party of 2 or fewer sees the disband warning. Every other case
			// sees the plain leave warning.
			if (playerInfo.Group != null &&
				playerInfo.Group.GetLeaderCharName() != null &&
				playerInfo.Group.GetLeaderCharName() == ((CharacterLightData)playerInfo).Name &&
				GameFlow.HUDWindow.GroupParty.GetNbPartyMembers() <= 2)
			{
				GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(
					ConfirmationDefines.ConfirmationTypes.LeaveGroup,
					this.gameObject,
					_disbandWarning);
			}
			else
			{
				GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(
					ConfirmationDefines.ConfirmationTypes.LeaveGroup,
					this.gameObject,
					_leaveGroupWarning);
			}
		}
		else
		{
			GameGlobals.GroupHandler.SendLeaveGroupRequest();
		}
	}
	
	/// <summary>
	/// Hides every control, including the privacy page and the offline card. Start calls it so that
	/// TabSelected can show only what the chosen tab needs.
	/// </summary>
	public void DisableAllButtons()
	{
		ShowOfflineButton.SetDisplay(false);
		ShowOfflineBG.SetDisplay(false);
		PrivacyButton.SetDisplay(false);
		TabContacts.SetDisplay(false);
		TabGroup.SetDisplay(false);
		TabZone.SetDisplay(false);
		SeekingGroupButton.SetDisplay(false);
		SocialMonkeyScrollContainer.SetDisplay(false);
		ColumnHeaders.SetDisplay(false);
		LeaveGroupButton.SetDisplay(false);
		SearchButton.SetDisplay(false);
		SearchField.SetDisplay(false);
		MakeLeaderButton.SetDisplay(false);
		PrivacyChatButton.SetDisplay(false);
		PrivacyDNDButton.SetDisplay(false);
		PrivacyEveryoneCheck.SetDisplay(false);
		PrivacyFriendsCheck.SetDisplay(false);
		PrivacyHouseButton.SetDisplay(false);
		PrivacyMemberButton.SetDisplay(false);
		PrivacyPartyButton.SetDisplay(false);
		PrivacyBackButton.SetDisplay(false);
		GroupLeader.SetDisplay(false);
		OfflineContextMenu.SetDisplay(false);
	}
	
	/// <summary>
	/// Switches to the privacy page: hides the list and tab controls, shows the privacy buttons,
	/// and uses background 2.
	/// </summary>
	public void OnPrivacy()
	{
		BackgroundLabel.Style.normal.background = Backgrounds[2];
		
		ShowOfflineButton.SetDisplay(false);
		ShowOfflineBG.SetDisplay(false);
		PrivacyButton.SetDisplay(false);
		TabContacts.SetDisplay(false);
		TabGroup.SetDisplay(false);
		TabZone.SetDisplay(false);
		SeekingGroupButton.SetDisplay(false);
		SocialMonkeyScrollContainer.SetDisplay(false);
		ColumnHeaders.SetDisplay(false);
		LeaveGroupButton.SetDisplay(false);
		SearchButton.SetDisplay(false);
		SearchField.SetDisplay(false);
		MakeLeaderButton.SetDisplay(false);
		GroupLeader.SetDisplay(false);
		OfflineContextMenu.SetDisplay(false);
		
		PrivacyChatButton.SetDisplay(true);
		PrivacyDNDButton.SetDisplay(true);
		PrivacyEveryoneCheck.SetDisplay(true);
		PrivacyFriendsCheck.SetDisplay(true);
		PrivacyHouseButton.SetDisplay(true);
		PrivacyMemberButton.SetDisplay(true);
		PrivacyPartyButton.SetDisplay(true);
		PrivacyBackButton.SetDisplay(true);
	}
	
	/// <summary>
	/// Returns from the privacy page to the tab that was open before it.
	/// </summary>
	public void OnPrivacyBack()
	{
		// NearBy has to be passed as "Zone", the name TabSelected expects. "Friends" falls through
		// to the Friends default, and "Group" matches directly.
		string previousTab = _currentTab == SocialTabs.NearBy ? "Zone" : _currentTab.ToString();
		
		// Force a tab change so the previous tab gets redrawn
		if (_currentTab != SocialTabs.Group)
		{
			_currentTab = SocialTabs.Group;
		}
		else
		{
			_currentTab = SocialTabs.Friends;
		}
		
		// Because _currentTab was just set to a different value, TabSelected sees a change and
		// rebuilds the layout and list.
		TabSelected(previousTab);
	}
	
	/// <summary>
	/// Only toggles the checkbox's selected look; no setting is sent from here.
	/// </summary>
	public void OnPrivacyEveryone()
	{
		PrivacyEveryoneCheck.SetSelected(!PrivacyEveryoneCheck.IsSelected());
	}
	
	public void OnPrivacyFriend()
	{
		PrivacyFriendsCheck.SetSelected(!PrivacyFriendsCheck.IsSelected());
	}
	
	/// <summary>
	/// Asks the scroll view's children to scroll; an error is raised if none handles
	/// "ScrollButton".
	/// </summary>
	public void ScrollUp()
	{
		_socialMonkeyScrollView.BroadcastMessage("ScrollButton", "Up", SendMessageOptions.RequireReceiver);
	}
	
	private void ScrollDown()
	{
		_socialMonkeyScrollView.BroadcastMessage("ScrollButton", "Down", SendMessageOptions.RequireReceiver);
	}
	
	private void OpenMenuAbuseReportDownloaded(string menuToOpen, object data)
	{
		GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuAbuseReportDownloaded;
		if (menuToOpen == GameFlow.HUDWindow.AbuseReport.MenuName)
		{
			GameFlow.HUDWindow.AbuseReport.Menu.GetComponent<UIAbuseReport>().SetMonkey(_currentMonkeySelected);
		}
	}
	
	/// <summary>
	/// Routes a confirmation answer by type. Declined answers do nothing, and every handled type
	/// closes its window afterwards.
	/// </summary>
	private void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer)
	{
		if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.Trading)
		{
			GameFlow.HUDWindow.OnTradingConfirmation(answer);
		}
		else if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.RemoveFriend)
		{
			if (answer.IsAccepted)
			{
				GameGlobals.FriendsHandler.SendDeleteFriendRequest(_currentMonkeySelected);
			}
		}
		else if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.Block)
		{
			if (answer.IsAccepted)
			{
				// The block list at answer time decides the direction: a listed target is
				// unblocked, any other target is blocked.
				if (GameGlobals.CharacterInfos.PlayerInfos.Character.BlockList.List.ContainsKey(_blockConfirmationTarget))
				{
					GameGlobals.FriendsHandler.SendUnblockPlayerRequest(_blockConfirmationTarget);
				}
				else
				{
					GameGlobals.FriendsHandler.SendBlockPlayerRequest(_blockConfirmationTarget);
				}
			}
		}
		else if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.LeaveGroup)
		{
			if (answer.IsAccepted)
			{
				GameGlobals.GroupHandler.SendLeaveGroupRequest();
			}
		}
		else if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.RemovePartyMember)
		{
			if (answer.IsAccepted)
			{
				// Kicks whichever name is selected when the answer arrives.
				GameGlobals.GroupHandler.SendKickPlayerRequest(_currentMonkeySelected);
			}
		}
		else if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.DoNotDisturb)
		{
			if (answer.IsAccepted)
			{
				ToggleDoNotDisturb();
			}
		}
		else if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.DoNotMorph)
		{
			if (answer.IsAccepted)
			{
				ToggleDoNotMorph();
			}
		}
		else if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.HideChatBubble)
		{
			if (answer.IsAccepted)
			{
				ToggleHideChatBubble();
			}
		}
		else if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.LookingForGroup)
		{
			if (answer.IsAccepted)
			{
				ToggleLookingForGroup();
			}
		}
		else if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.PremiumDisplay)
		{
			if (answer.IsAccepted)
			{
				TogglePremiumDisplay();
			}
		}
		else if (answer.ConfirmationType != ConfirmationDefines.ConfirmationTypes.OptionNotAvailable)
		{
			// Types not handled here log a warning and return without closing their window.
			// OptionNotAvailable is skipped here so that it only closes.
			Debug.LogWarning("OnConfirmation for type " + answer.ConfirmationType + " is not handled.");
			return;
		}
		
		GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
	}
	
	/// <summary>
	/// Each friend and group event below just rebuilds the current tab, which RefreshTab skips
	/// while in tutorial mode.
	/// </summary>
	private void OnAddFriend(SyncedPlayer player, FriendData friendData, bool responseCode)
	{
		RefreshTab();
	}
	
	private void OnAcceptInvite(string senderCharacName, FriendData friendData)
	{
		RefreshTab();
	}
	
	private void OnDeleteFriend(SyncedPlayer player, string friendCharacName, bool responseCode)
	{
		RefreshTab();
	}
	
	private void OnBlockCharacter(SyncedPlayer player, FriendData blockData)
	{
		// Shows the localized block message with the blocked name inserted, then rebuilds so the
		// row turns red.
		GameFlow.HUDWindow.PopupMessage(String.Format(_blockPopUp, blockData.GetCharacName()));
		RefreshTab();
	}
	
	private void OnUnblockCharacter(SyncedPlayer player, string characName)
	{
		GameFlow.HUDWindow.PopupMessage(String.Format(_unblockPopUp, characName));
		RefreshTab();
	}
	
	private void OnLeaveGroup()
	{
		RefreshTab();
	}
	
	private void OnPromotePlayer()
	{
		RefreshTab();
	}
	
	private void OnPromoteGroupMember(string promotedPlayerName)
	{
		RefreshTab();
	}
	
	private void OnDisbandGroup(Group oldGroup)
	{
		RefreshTab();
	}
	
	private void OnJoinGroup(string joiningMember)
	{
		RefreshTab();
	}
	
	private void OnKickGroupMember(string removedGroupMember)
	{
		RefreshTab();
	}
	
	private void OnLeaveGroupMember(string removedGroupMember)
	{
		RefreshTab();
	}
	
	private void OnKickPlayer(Group oldGroup)
	{
		RefreshTab();
	}
	
	/// <summary>
	/// Detaches every handler added in Start, so a disabled window no longer rebuilds on friend,
	/// group, level or subscription events.
	/// </summary>
	private void OnDisable()
	{
		RemoveDelegateListener();
	}
	
	/// <summary>
	/// Subscribes to the friend, group, level-up and subscription events handled in this class.
	/// </summary>
	private void AddDelegateListener()
	{
		GameGlobals.FriendsHandler.OnAddFriend += OnAddFriend;
		GameGlobals.FriendsHandler.OnAcceptInvite += OnAcceptInvite;
		GameGlobals.FriendsHandler.OnDeleteFriend += OnDeleteFriend;
		GameGlobals.FriendsHandler.OnBlockCharacter += OnBlockCharacter;
		GameGlobals.FriendsHandler.OnUnblockCharacter += OnUnblockCharacter;
		GameGlobals.FriendsHandler.OnSearchOnlineUsers += OnSearchOnlineUsers;
		GameGlobals.FriendsHandler.OnInteractionStatusChanged += OnInteractionStatusChanged;
		GameGlobals.FriendsHandler.OnFriendOnlineChanged += OnFriendOnlineChanged;
		
		GameGlobals.GroupHandler.OnLeaveGroup += OnLeaveGroup;
		GameGlobals.GroupHandler.OnPromotePlayer += OnPromotePlayer;
		GameGlobals.GroupHandler.OnPromoteGroupMember += OnPromoteGroupMember;
		GameGlobals.GroupHandler.OnDisbandGroup += OnDisbandGroup;
		GameGlobals.GroupHandler.OnKickGroupMember += OnKickGroupMember;
		GameGlobals.GroupHandler.OnLeaveGroupMember += OnLeaveGroupMember;
		GameGlobals.GroupHandler.OnKickPlayer += OnKickPlayer;
		GameGlobals.GroupHandler.OnJoinGroup += OnJoinGroup;
		
		GameFlow.LevelUpUpdated += LevelUpUpdated;
		GameFlow.SubscribeStatusUpdated += SubscribeStatusUpdated;
	}
	
	private void RemoveDelegateListener()
	{
		GameGlobals.FriendsHandler.OnAddFriend -= OnAddFriend;
		GameGlobals.FriendsHandler.OnAcceptInvite -= OnAcceptInvite;
		GameGlobals.FriendsHandler.OnDeleteFriend -= OnDeleteFriend;
		GameGlobals.FriendsHandler.OnBlockCharacter -= OnBlockCharacter;
		GameGlobals.FriendsHandler.OnUnblockCharacter -= OnUnblockCharacter;
		GameGlobals.FriendsHandler.OnSearchOnlineUsers -= OnSearchOnlineUsers;
		GameGlobals.FriendsHandler.OnInteractionStatusChanged -= OnInteractionStatusChanged;
		GameGlobals.FriendsHandler.OnFriendOnlineChanged -= OnFriendOnlineChanged;
		
		GameGlobals.GroupHandler.OnLeaveGroup -= OnLeaveGroup;
		GameGlobals.GroupHandler.OnPromotePlayer -= OnPromotePlayer;
		GameGlobals.GroupHandler.OnPromoteGroupMember -= OnPromoteGroupMember;
		GameGlobals.GroupHandler.OnDisbandGroup -= OnDisbandGroup;
		GameGlobals.GroupHandler.OnKickGroupMember -= OnKickGroupMember;
		GameGlobals.GroupHandler.OnLeaveGroupMember -= OnLeaveGroupMember;
		GameGlobals.GroupHandler.OnKickPlayer -= OnKickPlayer;
		GameGlobals.GroupHandler.OnJoinGroup -= OnJoinGroup;
		
		GameFlow.LevelUpUpdated -= LevelUpUpdated;
		GameFlow.SubscribeStatusUpdated -= SubscribeStatusUpdated;
	}
	
	/// <summary>
	/// Each Toggle method reads the current flag, sends the inverse to the server through the
	/// friends handler, and sets the matching button to the new value.
	/// </summary>
	private void ToggleHideChatBubble()
	{
		CharacterData playerInfo = GameGlobals.CharacterInfos.PlayerInfos.Character;
		bool isToggled = playerInfo.IsInteractionActive(CharacterLightData.InteractionStatus.HideChatBubble);
		GameGlobals.FriendsHandler.SetInteractionStatus(CharacterLightData.InteractionStatus.HideChatBubble, !isToggled, false);
		
		// Update button
		PrivacyChatButton.SetSelected(!isToggled);
		
		// Update Inspect window
		SetHideChatBubbleDisplayInspect(!isToggled);
	}
	
	private void ToggleDoNotMorph()
	{
		CharacterData playerInfo = GameGlobals.CharacterInfos.PlayerInfos.Character;
		bool isToggled = playerInfo.IsInteractionActive(CharacterLightData.InteractionStatus.DoNotMorph);
		GameGlobals.FriendsHandler.SetInteractionStatus(CharacterLightData.InteractionStatus.DoNotMorph, !isToggled, true);
		// Also updates the local SlaveController, so the new value applies locally without waiting
		// for a server reply.
		GameFlow.SlaveController.isDoNotMorph = !isToggled;
		
		// Update button
		PrivacyPartyButton.SetSelected(!isToggled);
	}
	
	private void ToggleDoNotDisturb()
	{
		CharacterData playerInfo = GameGlobals.CharacterInfos.PlayerInfos.Character;
		bool isToggled = playerInfo.IsInteractionActive(CharacterLightData.InteractionStatus.DoNotDisturb);
		GameGlobals.FriendsHandler.SetInteractionStatus(CharacterLightData.InteractionStatus.DoNotDisturb, !isToggled, true);
		
		// Update button
		PrivacyDNDButton.SetSelected(!isToggled);
	}
	
	private void ToggleLookingForGroup()
	{
		CharacterData playerInfo = GameGlobals.CharacterInfos.PlayerInfos.Character;
		bool isToggled = playerInfo.IsInteractionActive(CharacterLightData.InteractionStatus.LookingForGroup);
		GameGlobals.FriendsHandler.SetInteractionStatus(CharacterLightData.InteractionStatus.LookingForGroup, !isToggled, true);
		
		// Update button
		SeekingGroupButton.SetSelected(!isToggled);
	}
	
	private void SetLookingForGroupInspect(bool active)
	{
		
	}
	
	/// <summary>
	/// Turning premium display on applies at once. Turning it off needs a confirmation, which opens
	/// only when no confirmation window is loaded or open.
	/// </summary>
	private void PremiumDisplay()
	{
		CharacterData playerInfo = GameGlobals.CharacterInfos.PlayerInfos.Character;
		// If toggling on, just do it. Only show popup when toggling off
		if (!playerInfo.IsInteractionActive(CharacterLightData.InteractionStatus.PremiumDisplay))
		{
			TogglePremiumDisplay();
		}
		else if (GameFlow.HUDWindow.ConfirmationMsg.Menu == null && !GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.ConfirmationMsg))
		{
			GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(
				ConfirmationDefines.ConfirmationTypes.PremiumDisplay,
				this.gameObject,
				_confirmNoPremiumDisplay);
		}
	}
	
	private void TogglePremiumDisplay()
	{
		CharacterData playerInfo = GameGlobals.CharacterInfos.PlayerInfos.Character;
		bool isToggled = playerInfo.IsInteractionActive(CharacterLightData.InteractionStatus.PremiumDisplay);
		GameGlobals.FriendsHandler.SetInteractionStatus(CharacterLightData.InteractionStatus.PremiumDisplay,!isToggled, true);
		
		// Update button
		PrivacyMemberButton.SetSelected(!isToggled);
		
		// Update Inspect window
		SetPremiumDisplayInspect(!isToggled);
	}
	
	private void OnHouseButtonToggle()
	{
        // Button does nothing, just lights in white when selected
        PrivacyHouseButton.SetSelected(!PrivacyHouseButton.IsSelected());
	}
	
	
	
	#region Inspect Window Methods
	
	private void SetDoNotMorphInspect(bool isDnd)
	{
	}
	
	
	private void SetDoNotDisturbInspect(bool isDnd)
	{
	}

	private void SetHideChatBubbleDisplayInspect(bool isHidden)
	{
	}
	
	private void SetPremiumDisplayInspect(bool isPremiumDisplay)
	{
	}
	
	
	/// <summary>
	/// Handles privacy button messages. Turning a status off applies at once, while turning it on
	/// first asks for confirmation, and OnConfirmation calls the matching Toggle method.
	/// </summary>
	private void InteractionStatusBtnCB(string msg)
	{
		CharacterData playerInfo = GameGlobals.CharacterInfos.PlayerInfos.Character;
		
		switch (msg)
		{
			case "LookingForGroup":

			// Looking-for-group cannot be turned on while in a group. Instead, a one-button
			// OptionNotAvailable notice opens, and its answer only closes it.
			if (playerInfo.Group != null)
			{
				GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(
					ConfirmationDefines.ConfirmationTypes.OptionNotAvailable, 
					gameObject, 
					_cannotActivateLFGOrDND,
					null, 
					ConfirmationDefines.ConfirmationButton.Yes);
			}

			else if (playerInfo.IsInteractionActive(CharacterLightData.InteractionStatus.LookingForGroup))
			{
				// Already active, so it is switched off without confirmation.
				ToggleLookingForGroup();
			}
			else
			{
			    GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(
			        ConfirmationDefines.ConfirmationTypes.LookingForGroup,
			        this.gameObject,
					_confirmLookingForGroup);
			}
				break;
			case "DoNotDisturb":
				if (playerInfo.IsInteractionActive(CharacterLightData.InteractionStatus.DoNotDisturb))
				{
					ToggleDoNotDisturb();
				}
				else
				{
					GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(
						ConfirmationDefines.ConfirmationTypes.DoNotDisturb,
						this.gameObject,
						_confirmDoNotDisturb);
				}
				break;
			case "DoNotMorph":
				if (playerInfo.IsInteractionActive(CharacterLightData.InteractionStatus.DoNotMorph))
				{
					ToggleDoNotMorph();
				}
				else
				{
					GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(
						ConfirmationDefines.ConfirmationTypes.DoNotMorph,
						this.gameObject,
						_confirmDoNotMorph);
				}
				break;
			case "HideChatBubble":
				if (playerInfo.IsInteractionActive(CharacterLightData.InteractionStatus.HideChatBubble))
				{
					ToggleHideChatBubble();
				}
				else
				{
					GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(
						ConfirmationDefines.ConfirmationTypes.HideChatBubble,
						this.gameObject,
						_confirmHideChatBubble);
				}
				break;
			default:
				break;
		}
	}
	
	/// <summary>
	/// Closes the inventory menu and sets the trade lock flag.
	/// </summary>
	public void FromInventory()
	{
		GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Inventory);
		_lockForTrade = true;
	}
	
	
	#endregion

	/// <summary>
	/// Handles the "FakeList" tutorial setting by drawing a fixed fake list and freezing it. It
	/// returns true for any setting.
	/// </summary>
	public override bool TutorialEntrySetting(string setting, string context)
	{
		CharacterData playerInfo = GameGlobals.CharacterInfos.PlayerInfos.Character;
		
		if (setting == "FakeList")
		{
			// The fake list replaces only the shown list; the full list keeps its entries.
			_shownMonkeyList.Clear();
			
			// The fake entry uses the localized chameleon name at level 1, online and not blocked.
			// With the "Friend" context it is also marked as a friend.
			CharacterInfo fakeMonkey = new CharacterInfo(_chameleonName, 1, true, false, false, 0);
			if (context == "Friend")
			{
				fakeMonkey.IsFriend = true;
			}
			_shownMonkeyList.Add(fakeMonkey);
			
			// With the "Group" context the local player is added, so the list shows two members.
			if (context == "Group")
			{
				CharacterInfo self = new CharacterInfo(((CharacterLightData)playerInfo).Name, ((CharacterLightData)playerInfo).GlobalLevel, true, false, false, 0);
				_shownMonkeyList.Add(self);
			}
			
			// Forces the highest level first, whatever the user chose before.
			_levelSortOrder = SortOrderType.reversed;
			CloseMenu();
			DrawMonkeys();
			
			// Colors the rows like a group: the local player gets the leader icon and
			// GroupColor[0], and the fake entry gets GroupColor[1].
			if (context == "Group")
			{
				foreach (GameObject itemGO in _gameObjectsMonkeyList)
				{
					UISocialMonkeyItem monkeyItem = itemGO.GetComponent<UISocialMonkeyItem>();
					if (monkeyItem.MonkeyItemName.GetText() == ((CharacterLightData)playerInfo).Name)
					{
						monkeyItem.SetStatusIcon(StatusIconType.GroupLeader);
						monkeyItem.SetInfoColor(GameFlow.HUDWindow.GroupColor[0]);
					}
					else
					{
						monkeyItem.SetInfoColor(GameFlow.HUDWindow.GroupColor[1]);
					}
				}
			}
			
			// Set last, so the redraw above still runs. From now on RefreshTab leaves this list
			// alone until OpenMenu clears the flag.
			_inTurorial = true;
		}
		
		return true;
	}

	/// <summary>
	/// A subscription change only calls SetPremiumDisplayInspect with false.
	/// </summary>
	private void SubscribeStatusUpdated(bool subscribed)
	{
		SetPremiumDisplayInspect(false);
	}

	private void OnInteractionStatusChanged(string characterName, int interactionStatus)
	{
		// on this menu don't do nothing, only refresh the list
		this.RefreshTab();
	}

	private void LevelUpUpdated(bool mainPlayer, LevelUpData levelUpData)
	{
		// Refresh the monkeys list when anyone levels up so the info about their levels gets updated
		this.RefreshTab();		
	}

	private void OnFriendOnlineChanged()
	{
		// Refresh social menu when any of our friends logs in or out of the game
		this.RefreshTab();			
	}	
	
	/// <summary>
	/// Snapshot of one row's data, copied from friend, group, room or search sources at refresh
	/// time. A level of -1 marks a placeholder whose level and button are hidden.
	/// </summary>
	private class CharacterInfo
	{
		public string Name;
		public int Level;
		public bool IsOnline;
		public bool IsBlocked;
		public bool IsFriend;
		public int InteractionStatus;
		
		public CharacterInfo(string name, int level, bool isOnline, bool isBlocked, bool isFriend, int interactionStatus)
		{
			Name = name;
			Level = level;
			IsOnline = isOnline;
			IsBlocked = isBlocked;
			IsFriend = isFriend;
			InteractionStatus = interactionStatus;
		}
	}
	
	/// <summary>
	/// Sort direction for one column. none means that column is not the active sort key.
	/// </summary>
	private enum SortOrderType
	{
		none = 0,
		ordered = 1,
		reversed = 2,
	}
}
