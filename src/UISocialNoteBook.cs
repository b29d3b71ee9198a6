/*
 * Drives a social window with three tabs (contacts, party, and players in the current room): it
 * builds a list of characters for the active tab, filters and sorts it, and draws one row object
 * per entry. Selecting a row records the name, and DisplayButtons then shows only the actions that
 * fit that character and the player's own group, friend and block state. Action buttons send
 * requests through the friends, group and trade handlers, usually after a confirmation window
 * whose answer comes back to OnConfirmation. Handler events and server search results rebuild the
 * list through RefreshTab or OnSearchOnlineUsers. The player's own status toggles are kept in step
 * with the character's interaction flags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using A2m.Server;
using UnityEngine;

public class UISocialNoteBook: TutorialElement, IInspectable
{
    public static bool USE_VERSION_2 = false;
    
    /// <summary>
    /// Icon shown in the do-not-disturb button's inspector when that flag is on; the Disabled
    /// variant below is used when it is off.
    /// </summary>
    public Texture2D DoNotDisturbTexture;
    public Texture2D DoNotMorphTexture;

    /// <summary>
    /// Prefab cloned once per list row by DrawMonkeys; it must carry UIContainer and
    /// UISocialMonkeyItem components, both read right after Instantiate.
    /// </summary>
    public GameObject SocialMonkeyItem;
    public GameObject SocialMonkeyScrollView;

    public Texture2D DisabledDoNotDisturbTexture;
    public Texture2D DisabledDoNotMorphTexture;
    public UIButton ChatButton;
    public UIButton InspectButton;
    public UIButton GroupInviteButton;
    public UIButton GroupRemoveButton;
    public UIButton TradeButton;
    public UIButton FriendInviteButton;
    public UIButton FriendRemoveButton;
    public UIButton TravelButton;
    public UIButton BlockButton;
    public UIButton UnblockButton;
    public UIButton ReportButton;
    public UIButton PromoteButton;
    public UIButton LeaveButton;
    public UIButton TabContacts;
    public UIButton TabGroup;
    public UIButton TabZone;
    public UIButton ShowOfflineButton;
    public UILabel ShowOfflineLabel;
    public UILabel SortNameArrow;
    public UILabel SortLevelArrow;
    public UILabel BackgroundLabel;
    /// <summary>
    /// Indexed by tab in TabSelected: 0 for contacts, 1 for group, 2 for the nearby tab, so at
    /// least three entries are needed.
    /// </summary>
    public Texture2D[] Backgrounds;
    /// <summary>
    /// Sort arrows: 0 marks ascending order and 1 descending, placed on the name or level header by
    /// SortMonkeyList.
    /// </summary>
    public Texture2D[] ArrowsSort;
    public UIContainer ContactsContainer;
    public UIContainer PartyOptionContainer;
    public UIContainer SearchContainer;
    public UIButton HideChatBubbleButton;
    public UIButton DoNotDisturbButton;
    public UIButton DoNotMorphButton;
    public UIButton LookingForGroupButton;
    public UIButton PremiumDisplayButton;
    public UIButton SearchButton;
    public UITextField SearchField;

    /// <summary>
    /// Three textures per travel style: 0 is the normal background and inspector icon, 1 the click
    /// flash and 2 the hover image, as applied by UpdateTravelButton.
    /// </summary>
    public Texture2D[] FriendTravelButtonTexture = new Texture2D[3];
    public string FriendTravelButtonInspect;
    public Texture2D[] LeaderTravelButtonTexture = new Texture2D[3];
    public string LeaderTravelButtonInspect;

    /// <summary>
    /// Entries actually drawn, a filtered subset of _fullMonkeyList (online-only, prefix search or
    /// server search results), sorted in place by SortMonkeyList.
    /// </summary>
    private List<CharacterInfo> _shownMonkeyList = new List<CharacterInfo>();
    /// <summary>
    /// Every entry gathered for the current tab, kept so that clearing or shortening the search
    /// text can restore the list without asking the server again.
    /// </summary>
    private List<CharacterInfo> _fullMonkeyList = new List<CharacterInfo>();
    /// <summary>
    /// Row objects currently parented to the scroll view, one per drawn entry; DrawMonkeys refuses
    /// to draw while this list is non-empty, so CloseMenu must empty it first.
    /// </summary>
    private List<GameObject> _gameObjectsMonkeyList = new List<GameObject>();
    /// <summary>
    /// Staging list filled by CloseMenu so rows are detached from the scroll view before any of
    /// them is destroyed; it is cleared once destruction is done.
    /// </summary>
    private List<GameObject> _gameObjectsMonkeyListToDelete = new List<GameObject>();
    /// <summary>
    /// Name of the selected row; DisplayButtons and every action handler act on this name.
    /// </summary>
    private string _currentMonkeySelected = string.Empty;
    private UIButton _scrollButtonUp;
    private UIButton _scrollButtonDown;
    private UIScrollbar _scrollBar;
    /// <summary>
    /// Starts as Friends, so the first OpenMenu, which selects the "Zone" tab, counts as a tab
    /// change and triggers a full refresh.
    /// </summary>
    private SocialTabs _currentTab = SocialTabs.Friends;
    private bool _showOfflineFilter = false;
    private UIScrollViewContainer _socialMonkeyScrollView;
    /// <summary>
    /// These text fields start as localization keys and are overwritten with the translated text by
    /// Localization(); several are later used as string.Format patterns with the character name as
    /// the only argument.
    /// </summary>
    private string _noMonkey = "NOMONKEY";
    private string _noFriend = "NOFRIEND";
    private string _noGroup = "NOGROUP";
    /// <summary>
    /// Set by SetSlaveClicked so the next DrawMonkeys re-selects _currentMonkeySelected instead of
    /// clearing the selection; DrawMonkeys resets it after one use.
    /// </summary>
    private bool _openThroughSlave;
    /// <summary>
    /// Length of the text last sent to the server search; while above zero, emptying the field
    /// restores the full list in Update.
    /// </summary>
    private int _lastSearchCharCount = 0;
    /// <summary>
    /// Text length at which the local prefix filter last ran; Update reruns the filter only when
    /// the field's length differs from this.
    /// </summary>
    private int _lastIntelliSearchCharCount = 0;
    /// <summary>
    /// Set by FromInventory; while true, DisplayButtons hides chat, group invite and remove, and
    /// returns before any friend, block or travel button is shown.
    /// </summary>
    private bool _lockForTrade = false;
    /// <summary>
    /// Name and blocked flag captured when a block or unblock confirmation opens, read back by
    /// OnConfirmation when the answer arrives.
    /// </summary>
    private string _blockTarget = string.Empty;
    private bool _blockTargetIsBlocked = false;

    /// <summary>
    /// Key plus a second slot; Localization fills both elements through the two-ref GetUIText
    /// overload.
    /// </summary>
    private string[] _blockInspectZone = new string[2] {"SHOWBLOCKZONE", string.Empty};
    private string[] _blockInspectContact = new string[2] {"SHOWBLOCKCONTTACT", string.Empty};
    /// <summary>
    /// Tab that OpenMenu selects; it changes to "Contacts" once the nearby tab has been shown, and
    /// SetSlaveClicked sets it back to "Zone".
    /// </summary>
    private string _defaultTab = "Zone";
    private string _zoneTitle = "SOCIALWINDOW";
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
    /// <summary>
    /// Inspector labels for the status buttons; unlike the fields above they are not passed through
    /// Localization(), so the inspector receives these keys as they stand.
    /// </summary>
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
    
    private UITitle _title = null;
    private bool _localized = false;
    private UIInspector _doNotDisturbInspect;
    private UIInspector _doNotMorphInspect;
    private UIInspector _lookingForGroupInspect;
    private UIInspector _premiumDisplayInspect;
    private UIInspector _hideChatBubbleInspect;
    /// <summary>
    /// Only one of the two sort orders is active at a time: SortByName and SortByLevel each set the
    /// other to none. Initially the list is ordered by level, highest first.
    /// </summary>
    private SortOrderType _nameSortOrder = SortOrderType.none;
    private SortOrderType _levelSortOrder = SortOrderType.reversed;
    /// <summary>
    /// Warning shown instead of _leaveGroupWarning when the leader leaves a party of two or fewer
    /// members (see OnLeave).
    /// </summary>
    private string _disbandWarning = "SOC_LEADERLEAVEWARNING";
    private string _isDoNotDisturbMsg = "SOC_DISTURB";
    private string _isDNDFriendMsg = "DO_NOT_DISTURB";
    private string _theGroupIscomplete = "ErrorGroup505";
    private string _chameleonName = "Chameleon";
    /// <summary>
    /// Set by TutorialEntrySetting after drawing a fake list; while true RefreshTab does nothing so
    /// real data does not replace the fake rows. OpenMenu clears it.
    /// </summary>
    private bool _inTurorial = false;
    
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
    /// Caches the scroll view component, the two scroll buttons and the scrollbar; the child paths
    /// must match the prefab hierarchy or FindChild returns null and the GetComponent call fails.
    /// </summary>
    private void Awake()
    {
        _socialMonkeyScrollView = SocialMonkeyScrollView.GetComponent<UIScrollViewContainer>();
        _scrollButtonUp = transform.FindChild("5_BarScrollView/SB_ScrollUp").GetComponent<UIButton>();
        _scrollButtonDown = transform.FindChild("5_BarScrollView/SB_ScrollDown").GetComponent<UIButton>();
        _scrollBar = transform.FindChild("5_BarScrollView/VerticalSB").GetComponent<UIScrollbar>();
    }

    /// <summary>
    /// Subscribes to handler events (undone in OnDisable), focuses the search field unless a
    /// tutorial is running, caches the status buttons' inspectors and localizes the texts.
    /// </summary>
    protected void Start()
    {
        AddDelegateListener();
        if (!TutorialData.IsTutorialInProgress())
        {
            SearchField.ForceFocus(true);
        }
        _hideChatBubbleInspect = HideChatBubbleButton.GetComponent<UIInspector>();
        _doNotDisturbInspect = DoNotDisturbButton.GetComponent<UIInspector>();
        _doNotMorphInspect = DoNotMorphButton.GetComponent<UIInspector>();
        _lookingForGroupInspect = LookingForGroupButton.GetComponent<UIInspector>();
        _premiumDisplayInspect = PremiumDisplayButton.GetComponent<UIInspector>();
        // Must run after the inspector lookups above only for the title; the inspectors themselves
        // are refreshed again in OpenMenu.
        Localization();
    }

    /// <summary>
    /// Replaces each key field with its translated text and looks up the title component. The
    /// _localized flag makes later calls a no-op, which matters because after the first run the
    /// fields hold translated text, and looking that up as a key would lose it.
    /// </summary>
    private void Localization()
    {
        if (!_localized)
        {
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
            // Fills both slots of each array from one key: the first element is overwritten with
            // the text and the second receives the extra value from the overload.
            GameGlobals.LocalizationHandler.GetUIText(_blockInspectZone[0], ref _blockInspectZone[0], ref _blockInspectZone[1]);
            GameGlobals.LocalizationHandler.GetUIText(_blockInspectContact[0], ref _blockInspectContact[0], ref _blockInspectContact[1]);

            // The title starts with the zone caption, matching the "Zone" tab that the first
            // OpenMenu selects.
            _title = transform.FindChild("Title").GetComponent<UITitle>();
            _title.SetText(_zoneTitle);

            _localized = true;
        }
    }

    /// <summary>
    /// Reacts only when the message names this window. It re-fetches the status inspectors, asks
    /// for the room instance list, refreshes the buttons and selects _defaultTab; the tab refresh
    /// happens only if that tab differs from the current one.
    /// </summary>
    public void OpenMenu(string msg)
    {
        Localization();

        if (msg == GameFlow.HUDWindow.SocialNoteBook.MenuName)
        {
            // Leaving tutorial mode here lets RefreshTab rebuild real data again after a tutorial
            // fake list.
            _inTurorial = false;
            _hideChatBubbleInspect = HideChatBubbleButton.GetComponent<UIInspector>();
            _doNotDisturbInspect = DoNotDisturbButton.GetComponent<UIInspector>();
            _doNotMorphInspect = DoNotMorphButton.GetComponent<UIInspector>();
            _lookingForGroupInspect = LookingForGroupButton.GetComponent<UIInspector>();
            _premiumDisplayInspect = PremiumDisplayButton.GetComponent<UIInspector>();
            
            GameGlobals.ExtLevelEditor.GameGetRoomInstanceList();

			DisplayButtons();            
            TabSelected(_defaultTab);
        }
    }

    /// <summary>
    /// Maps a tab name to SocialTabs, with any unknown name falling back to Friends. Everything
    /// after the switch runs only on an actual change: it clears the search state and the
    /// show-offline filter, shows the buttons of the two other tabs, swaps containers and
    /// background, and finally refreshes the list.
    /// </summary>
    private void TabSelected(string tabName)
    {
        SocialTabs previousTab = _currentTab;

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
        if (previousTab != _currentTab)
        {
            // Resetting these here keeps Update from treating the cleared field as a new search:
            // both counters go to 0 so neither the restore branch nor the filter branch fires on
            // the next frame.
            ShowOfflineButton.ButtonSelection(false);
            _showOfflineFilter = false;
            SearchField.Text = string.Empty;

            _lastIntelliSearchCharCount = 0;
            _lastSearchCharCount = 0;
            switch (_currentTab)
            {
                case SocialTabs.Group:
                    // Party tab: no search box, no contacts container and none of the player's
                    // status toggles; the party option container is shown instead.
                    BackgroundLabel.Style.normal.background = Backgrounds[1];
                    TabContacts.SetDisplay(true);
                    TabGroup.SetDisplay(false);
                    TabZone.SetDisplay(true);
                    ContactsContainer.SetDisplay(false);
                    PartyOptionContainer.SetDisplay(true);
                    SearchContainer.SetDisplay(false);

                    HideChatBubbleButton.SetDisplay(false);
                    DoNotDisturbButton.SetDisplay(false);
                    DoNotMorphButton.SetDisplay(false);
                    LookingForGroupButton.SetDisplay(false);
                    PremiumDisplayButton.SetDisplay(false);

                    _title.SetText(_groupTitle);
                    break;
                case SocialTabs.NearBy:
                    // Nearby tab: the five status toggles are shown, the premium one only when
                    // GameFlow.Subscribe is set, and later openings of the window default to the
                    // contacts tab.
                    BackgroundLabel.Style.normal.background = Backgrounds[2];
                    TabContacts.SetDisplay(true);
                    TabGroup.SetDisplay(true);
                    TabZone.SetDisplay(false);
                    PartyOptionContainer.SetDisplay(false);
                    ContactsContainer.SetDisplay(false);
                    SearchContainer.SetDisplay(true);

                    HideChatBubbleButton.SetDisplay(true);
                    DoNotDisturbButton.SetDisplay(true);
                    DoNotMorphButton.SetDisplay(true);
                    LookingForGroupButton.SetDisplay(true);
                    PremiumDisplayButton.SetDisplay(GameFlow.Subscribe);

                    _defaultTab = "Contacts";
                    _title.SetText(_zoneTitle);
                    break;
                case SocialTabs.Friends:
                default:
                    // Contacts tab: the show-offline toggle and its label appear here; no branch
                    // in this switch hides them again.
                    BackgroundLabel.Style.normal.background = Backgrounds[0];
                    TabContacts.SetDisplay(false);
                    TabGroup.SetDisplay(true);
                    TabZone.SetDisplay(true);
                    ContactsContainer.SetDisplay(true);
                    SearchContainer.SetDisplay(true);
                    PartyOptionContainer.SetDisplay(false);

                    ShowOfflineButton.SetDisplay(true);
                    ShowOfflineLabel.SetDisplay(true);

                    HideChatBubbleButton.SetDisplay(false);
                    DoNotDisturbButton.SetDisplay(false);
                    DoNotMorphButton.SetDisplay(false);
                    LookingForGroupButton.SetDisplay(false);
                    PremiumDisplayButton.SetDisplay(false);

                    _title.SetText(_friendTitle);
                    break;
            }

            // Swaps the travel button's look before the refresh so DisplayButtons, which may show
            // it, works on the right style. TutorialContextChange receives the enum name ("Group",
            // "NearBy" or "Friends").
            UpdateTravelButton(_currentTab);
            TutorialContextChange(_currentTab.ToString());
            RefreshTab();
        }
    }

    /// <summary>
    /// Rebuilds both lists from the player's own data for the active tab, then redraws rows and
    /// buttons. Skipped while a tutorial fake list is shown.
    /// </summary>
    private void RefreshTab()
    {
        if (_inTurorial)
        {
            return;
        }
        
        // Existing rows are removed first because DrawMonkeys returns early while any row object
        // still exists.
        CloseMenu();
        _shownMonkeyList.Clear();
        _fullMonkeyList.Clear();
        
        CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;

        switch (_currentTab)
        {
            case SocialTabs.Friends:
                // Every friend goes into the full list; only online ones are shown unless the
                // show-offline filter is on. Example: friends A (online) and B (offline) with the
                // filter off give full = A, B and shown = A.
                foreach (KeyValuePair<string, FriendData> pair in character.FriendList.List)
                {
                    CharacterInfo c = new CharacterInfo(pair.Value.GetCharacName(), pair.Value.GetLevel(), pair.Value.IsOnline(), pair.Value.IsBlocked(), true, pair.Value.GetInteractionStatus());
                    _fullMonkeyList.Add( c );
                    if (_showOfflineFilter || pair.Value.IsOnline())
                    {
                        _shownMonkeyList.Add(c);
                    }
                }
                break;
            case SocialTabs.Group:
                // Party members are all treated as online with interaction status 0; blocked and
                // friend flags come from the player's own lists. A null group leaves both lists
                // empty, which DrawMonkeys turns into the no-group placeholder row.
                Group group = character.Group;
                if (group != null)
                {
                    Dictionary<string, GroupMember> groupMembers = group.GetGroupMembers();
                    
                    foreach (KeyValuePair<string, GroupMember> pair in groupMembers)
                    {
                        CharacterInfo c = new CharacterInfo(pair.Value.CharacterName, pair.Value.Level, true, character.BlockList.List.ContainsKey(pair.Value.CharacterName), character.FriendList.List.ContainsKey(pair.Value.CharacterName), 0);
                        _fullMonkeyList.Add(c);
                        _shownMonkeyList.Add(c);
                    }
                }
                break;
            case SocialTabs.NearBy:
                // Every player the room manager knows, except the player's own character, matched
                // by name.
                foreach (CharacterLightData data in GameFlow.RoomManager.Players.Values)
                {
                    if (data.Name != character.Name)
                    {
                        CharacterInfo c = new CharacterInfo(data.Name, data.GlobalLevel, true, character.BlockList.List.ContainsKey(data.Name), character.FriendList.List.ContainsKey(data.Name), data.GetInteractionStatus());
                        _fullMonkeyList.Add(c);
                        _shownMonkeyList.Add(c);
                    }
                }
                break;
                default:
                break;
        }

        // DrawMonkeys resets the selection (through MonkeySelected) and then DisplayButtons runs
        // again on the final state.
        DrawMonkeys();
        DisplayButtons();
    }

    /// <summary>
    /// Runs every frame: strips line feeds from the search field, turns Enter into a search click,
    /// enables the search button at three or more characters, and keeps the local prefix filter in
    /// step with the field on the contacts and nearby tabs.
    /// </summary>
    protected void Update()
    {
        // Removes the line-feed character (code 10) that pressing Enter can leave in the field, so
        // the search text and the length checks below see only the typed name.
        SearchField.Text = SearchField.Text.Replace(Convert.ToChar(10).ToString(), string.Empty);

        if (SearchField != null && GameGlobals.FocusTextField == SearchField.gameObject && GameFlow.HUDWindow.InputController.HasBeenPressed("Enter"))
        {
            // Enter only sends the search when the field holds at least three characters, the same
            // threshold that enables the search button below.
            if (!string.IsNullOrEmpty(SearchField.Text) && SearchField.Text.Length >= 3)
            {
                // Goes through the button's OnClick message rather than calling OnSearch directly,
                // so the search starts the same way a mouse click would.
                SearchButton.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
            }
        }

        if (_currentTab == SocialTabs.Friends || _currentTab == SocialTabs.NearBy)
        {
            if (SearchField.Text.Length >= 3)
            {
                if (!SearchButton.IsGUIEnabled())
                {
                    SearchButton.SetEnableUI(true);
                }
            }
            else
            {
                if (SearchButton.IsGUIEnabled())
                {
                    SearchButton.SetEnableUI(false);
                }
            }

            // After a server search, clearing the field copies the whole _fullMonkeyList back into
            // the shown list, which then also includes offline entries and any entries merged in
            // from the search results.
            if (_lastSearchCharCount > 0)
            {
                if (SearchField.Text.Length == 0)
                {
                    CloseMenu();
                    _shownMonkeyList.Clear();
                    _lastSearchCharCount = 0;
                    foreach (var character in _fullMonkeyList)
                    {
                        _shownMonkeyList.Add(character);
                    }
                    DrawMonkeys();
                }
            }

            // Local filter: whenever the length changes, the shown list becomes every full-list
            // entry whose name starts with the text, ignoring case. Example: full list Alba, alex,
            // Bob and text "al" shows Alba and alex; deleting back to an empty field calls
            // RefreshTab instead to rebuild from the source data.
            if (SearchField.Text.Length != _lastIntelliSearchCharCount)
            {
                if (SearchField.Text.Length == 0)
                {
                    _lastIntelliSearchCharCount = SearchField.Text.Length;
                    RefreshTab();
                }
                else
                {
                    CloseMenu();
                    _shownMonkeyList.Clear();

                    _lastIntelliSearchCharCount = SearchField.Text.Length;

                    foreach (var character in _fullMonkeyList)
                    {
                        if (character.Name.StartsWith(SearchField.Text, true, CultureInfo.InvariantCulture))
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
    /// Detaches every row from the scroll view and destroys it. Walking the list from the end keeps
    /// the remaining indices valid while items are removed; objects are destroyed only after all
    /// are detached.
    /// </summary>
    public void CloseMenu()
    {
        //Delete all Monkey items
        for (int i = _gameObjectsMonkeyList.Count - 1; i >= 0; i--)
        {

            _gameObjectsMonkeyListToDelete.Add(_gameObjectsMonkeyList[i]);
            UIBaseComponent baseComponent = _gameObjectsMonkeyList[i].GetComponent<UIBaseComponent>();
            _socialMonkeyScrollView.RemoveChild(baseComponent);
            _gameObjectsMonkeyList.Remove(_gameObjectsMonkeyList[i]);
        }

        //Destroy MonkeyItem GameObject
        if (_gameObjectsMonkeyListToDelete.Count != 0)
        {
            for (int i = 0; i < _gameObjectsMonkeyListToDelete.Count; i++)
            {
                // DestroyImmediate removes the objects at once, so a DrawMonkeys call later in the
                // same frame does not coexist with the old rows.
                DestroyImmediate(_gameObjectsMonkeyListToDelete[i]);
            }
            _gameObjectsMonkeyListToDelete.Clear();
        }

    }

    /// <summary>
    /// Sorts the shown list, then creates one row per entry, stacking them vertically, colouring
    /// them and setting status icons. When the shown list is empty a single placeholder entry with
    /// level -1 is added for the current tab. Afterwards the selection is reset and the scroll
    /// controls are sized to the content.
    /// </summary>
    private void DrawMonkeys()
    {
        float position = 0;
        float maxHeight = 0;

        // Sorting happens before the guard below, so the shown list is reordered even when drawing
        // is refused.
        SortMonkeyList();

        //Monkey list not empty? Don't draw.
        if (_gameObjectsMonkeyList.Count != 0)
        {
            return;
        }

        if (_shownMonkeyList.Count == 0)
        {
            if (_currentTab == SocialTabs.Friends)
            {
                // Placeholder rows use level -1, which the drawing loop recognises to blank the
                // level and hide the row's button so it cannot be selected.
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

        int count = 0;
        foreach (CharacterInfo characterInfo in _shownMonkeyList)
        {
            count++;
            GameObject socialMonkeyObject = (GameObject) Instantiate(SocialMonkeyItem);
            // Row names combine a 1-based counter and the character name, e.g. the second entry
            // "Bob" becomes "Monkey_2Bob".
            socialMonkeyObject.name = "Monkey_" + count + characterInfo.Name;

            socialMonkeyObject.transform.parent = _socialMonkeyScrollView.gameObject.transform;

            UIContainer socialMonkeyContainer = socialMonkeyObject.GetComponent<UIContainer>();
            // Each row is parented before UpdateChilds so the scroll view registers it. Rows are
            // stacked by accumulated height: three rows of height 30 get y = 0, 30, 60 and
            // maxHeight ends at 90.
            _socialMonkeyScrollView.UpdateChilds();
            socialMonkeyContainer.RenderWindow.WindowParams.y = position;
            position += socialMonkeyContainer.RenderWindow.WindowParams.height;
            maxHeight += socialMonkeyContainer.RenderWindow.WindowParams.height;

            UISocialMonkeyItem socialMonkeyComponent = socialMonkeyObject.GetComponent<UISocialMonkeyItem>();
            socialMonkeyComponent.SetName(characterInfo.Name);
            socialMonkeyComponent.SetLevel(characterInfo.Level.ToString());
            // Clicking the row sends the "MonkeySelected" message with the character name as data,
            // which lands on MonkeySelected below; renaming that method would break row selection.
            socialMonkeyComponent.MonkeyItemButton.MessageOnClick = "MonkeySelected";
            socialMonkeyComponent.MonkeyItemButton.MessageDataOnClick = characterInfo.Name;
            socialMonkeyComponent.MonkeyItemButton.transform.name += characterInfo.Name;
            socialMonkeyComponent.MonkeyItemButton.SetDisplay(true);

            // Handle user message when group is empty, friends is empty ..
            if (characterInfo.Level == -1)
            {
                socialMonkeyComponent.SetLevel(string.Empty);
                socialMonkeyComponent.MonkeyItemButton.SetDisplay(false);
            }

            // Colour priority: blocked is red, then offline is gray, then friends get the HUD
            // friend colour, everyone else white. The status icon is shown only for online entries
            // and is 0 otherwise.
            if (characterInfo.IsBlocked)
            {
                socialMonkeyComponent.SetInfoColor(Color.red);
            }
            else if (!characterInfo.IsOnline)
            {
                socialMonkeyComponent.SetInfoColor(Color.gray);
            }
            else if (characterInfo.IsFriend)
            {
                socialMonkeyComponent.SetInfoColor(GameFlow.HUDWindow.FriendColor);
            }
            else
            {
                socialMonkeyComponent.SetInfoColor(Color.white);
            }
            socialMonkeyComponent.SetStatusIcon(characterInfo.IsOnline ? characterInfo.InteractionStatus : 0);

            // Special case if InteractionStatus changed for member of party
            // update color & icon
            CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
            // When the player is in a group, rows of party members take that member's party colour
            // by slot index, overriding the colour chosen above. With a group but a party size of
            // 1 or less, an error is logged for each row instead.
            if (character.Group != null)
            {
                int partySize = GameFlow.HUDWindow.GroupParty.GetNbPartyMembers();
                if (partySize > 1)
                {
                    for (int i = 0; i < partySize; i++)
                    {
                        if (characterInfo.Name == GameFlow.HUDWindow.GroupParty.GetPlayerName(i))
                        {
                            socialMonkeyComponent.SetInfoColor(GameFlow.HUDWindow.GroupColor[i]);
                            break;
                        }
                    }
                }
                else
                {
                    GameFlow.LogError(characterInfo.Name + " is bugged...");
                }
                
                // The group leader's row gets the leader icon, replacing whatever status icon was
                // set above.
                if (character.Group.GetLeaderCharName().Equals(characterInfo.Name))
                {
                    socialMonkeyComponent.SetStatusIcon(StatusIconType.GroupLeader);
                }
            }
            _gameObjectsMonkeyList.Add(socialMonkeyObject);
        }

        // The content width is fixed at 190 and the content height is the summed row height; the
        // scroll buttons are hidden when that height fits in the visible window.
        _socialMonkeyScrollView.ViewWindow.width = 190;
        // Drawing clears the selection unless the window was opened through SetSlaveClicked, in
        // which case the remembered name is selected once.
        MonkeySelected(_openThroughSlave ? _currentMonkeySelected : string.Empty);
        _openThroughSlave = false;
        _socialMonkeyScrollView.ViewWindow.height = maxHeight;

        if (_socialMonkeyScrollView.ViewWindow.height <= _socialMonkeyScrollView.RenderWindow.WindowParams.height)
        {
            _scrollButtonDown.SetDisplay(false);
            _scrollButtonUp.SetDisplay(false);
            _scrollBar.MaxValue = 0;
            _scrollBar.MinValue = 0;
        }
        else
        {
            _scrollButtonDown.SetDisplay(true);
            _scrollButtonUp.SetDisplay(true);
            _scrollBar.MaxValue = 0;
            _scrollBar.MinValue = 100;
        }
    }

    /// <summary>
    /// Handles server search results: the shown list is replaced with the results, each result
    /// replaces any earlier full-list entry with the same name, and offline results are shown only
    /// with the show-offline filter on. OnSearch empties the rows before sending the request, which
    /// lets DrawMonkeys draw here.
    /// </summary>
    public void OnSearchOnlineUsers(SyncedPlayer player, List<SearchOnlineUserData> characters)
    {
        _shownMonkeyList.Clear();
        foreach (SearchOnlineUserData character in characters)
        {
            CharacterInfo c = new CharacterInfo(character.GetCharacName(), character.GetLevel(), character.IsOnline(), character.IsBlocked(), character.IsFriend(), character.GetInteractionStatus());
            // Removes every older entry with this name; the index advances only when nothing was
            // removed, so consecutive duplicates are all caught.
            int i = 0;
            while (i < _fullMonkeyList.Count)
            {
                if (_fullMonkeyList[i].Name == c.Name)
                {
                    _fullMonkeyList.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }
            _fullMonkeyList.Add(c);
           
            if (_showOfflineFilter || character.IsOnline())
            {
                _shownMonkeyList.Add(c);
            }
        }

        DrawMonkeys();
    }

    /// <summary>
    /// Looks up the selected name in the shown list only; returns null when the entry is filtered
    /// out, missing or a placeholder name that differs.
    /// </summary>
    private CharacterInfo GetCharacterInfoByName(string monkeyName)
    {
        foreach (CharacterInfo characterInfo in _shownMonkeyList)
        {
            if (characterInfo.Name == monkeyName)
            {
                return characterInfo;
            }
        }
        return null;
    }

    /// <summary>
    /// Prepares the window to open on the contacts-independent "Zone" tab with a given character
    /// preselected. Setting _currentTab to Friends guarantees TabSelected("Zone") sees a change and
    /// redraws, and the redraw then selects the stored name.
    /// </summary>
    public void SetSlaveClicked(string name)
    {
        _openThroughSlave = true;
        _currentTab = SocialTabs.Friends;
        _defaultTab = "Zone";
        _currentMonkeySelected = name;
    }

    /// <summary>
    /// Hides every action button, then re-shows only those that apply to the selected entry, the
    /// player's group role and the active tab. Also syncs the five status toggles and their
    /// inspector texts with the player's interaction flags.
    /// </summary>
    private void DisplayButtons()
    {
        ChatButton.SetDisplay(false);
        InspectButton.SetDisplay(false);
        GroupInviteButton.SetDisplay(false);
        GroupInviteButton.TriggerInspectorOnDisable = true;
        GroupRemoveButton.SetDisplay(false);
        GroupRemoveButton.TriggerInspectorOnDisable = false;
        TradeButton.SetDisplay(false);
        FriendInviteButton.SetDisplay(false);
        FriendInviteButton.TriggerInspectorOnDisable = true;
        FriendRemoveButton.SetDisplay(false);
        FriendRemoveButton.TriggerInspectorOnDisable = false;
        TravelButton.SetDisplay(false);
        BlockButton.SetDisplay(false);
        BlockButton.TriggerInspectorOnDisable = true;
        UnblockButton.SetDisplay(false);
        UnblockButton.TriggerInspectorOnDisable = false;
        // Report is shown whenever the selection is not the player's own name, which includes the
        // case where nothing is selected.
        ReportButton.SetDisplay((_currentMonkeySelected != GameGlobals.CharacterInfos.PlayerInfos.Character.Name));
        PromoteButton.SetDisplay(false);
        LeaveButton.SetDisplay(false);

        CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
        HideChatBubbleButton.ButtonSelection(((CharacterLightData)character).IsInteractionActive(CharacterLightData.InteractionStatus.HIDE_CHAT_BUBBLE));
        DoNotDisturbButton.ButtonSelection(((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.DO_NOT_DISTURB));
        DoNotMorphButton.ButtonSelection(((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.BLOCK_SPELLS));
        LookingForGroupButton.ButtonSelection(((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.LOOKING_FOR_GROUP));
        PremiumDisplayButton.ButtonSelection(((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.TYPE_INTERACTION_00));

        // When a flag is off, the button's normal background is switched to the disabled texture;
        // nothing here switches it back when the flag is on.
        if (!((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.DO_NOT_DISTURB))
        {
            DoNotDisturbButton.ChangeNormalBackground(DisabledDoNotDisturbTexture);
        }

        if (!((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.BLOCK_SPELLS))
        {
            DoNotMorphButton.ChangeNormalBackground(DisabledDoNotMorphTexture);
        }
        
        SetDoNotDisturbInspect(((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.DO_NOT_DISTURB));
        SetDoNotMorphInspect(((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.BLOCK_SPELLS));
        SetLookingForGroupInspect(((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.LOOKING_FOR_GROUP));
        SetPremiumDisplayInspect(((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.TYPE_INTERACTION_00));
        SetHideChatBubbleDisplayInspect(((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.HIDE_CHAT_BUBBLE));

        Group group = character.Group;

        if (group != null && _currentTab == SocialTabs.Group)
        {
            LeaveButton.SetDisplay(true);
        }

        // Per-target buttons are considered only when a name is selected, it is not the player's
        // own, and it is found in the shown list.
        if (_currentMonkeySelected != null && _currentMonkeySelected != string.Empty && _currentMonkeySelected != GameGlobals.CharacterInfos.PlayerInfos.Character.Name)
        {
            CharacterInfo monkeyCharInfo = GetCharacterInfoByName(_currentMonkeySelected);
            if (monkeyCharInfo != null)
            {
                // As group leader (and not trade-locked): a selected party member can be removed,
                // and promoted when on the party tab; an online, unblocked outsider can be
                // invited.
                if (!_lockForTrade && group != null && group.GetLeaderCharName().Equals(GameGlobals.CharacterInfos.PlayerInfos.Character.Name))
                {
                    bool isInGroup = false;
                    
                    foreach (GroupMember member in group.GetGroupMembers().Values)
                    {
                        if (monkeyCharInfo.Name == member.CharacterName)
                        {
                            isInGroup = true;
                        }
                    }

                    if (isInGroup)
                    {
                        GroupRemoveButton.SetDisplay(true);
                        GroupInviteButton.TriggerInspectorOnDisable = false;
                        GroupRemoveButton.TriggerInspectorOnDisable = true;
                        if (_currentTab == SocialTabs.Group)
                        {
                            PromoteButton.SetDisplay(true);
                        }
                    }
                    else if (monkeyCharInfo.IsOnline && !monkeyCharInfo.IsBlocked)
                    {
                        GroupInviteButton.SetDisplay(true);
                    }
                }
                if (monkeyCharInfo.IsOnline)
                {
                    // On the nearby tab Inspect appears only if the name is still among the room's
                    // players; Travel is hidden there.
                    if (_currentTab == SocialTabs.NearBy)
                    {
                        foreach (CharacterLightData player in GameFlow.RoomManager.Players.Values)
                        {
                            if (player.Name == monkeyCharInfo.Name)
                            {
                                InspectButton.SetDisplay(true);
                                break;
                            }
                        }
                        TravelButton.SetDisplay(false);
                    }

                    // A player not in any group can invite any online, unblocked target, even
                    // outside the leader branch above.
                    if (group == null && !monkeyCharInfo.IsBlocked)
                    {
                        GroupInviteButton.SetDisplay(true);
                        GroupInviteButton.TriggerInspectorOnDisable = true;
                    }

                    if (!monkeyCharInfo.IsBlocked)
                    {
                        // Chat needs free chat enabled and no trade lock; Trade itself only needs
                        // the target to be online and unblocked.
                        if (!_lockForTrade && GameFlow.ChatManager.FreeChatActive)
                        {
                            ChatButton.SetDisplay(true);
                        }
                        TradeButton.SetDisplay(true);
                    }
                }
                // With the trade lock set, the friend, travel and block buttons stay hidden, and
                // the party travel check at the end is skipped too.
                if (_lockForTrade)
                {
                    return;
                }
                
                // Friendship is taken from the player's current friend list rather than the
                // entry's IsFriend flag, so a friend added after the list was built is still
                // recognised.
                bool isFriend = false;
                
                foreach (var pair in character.FriendList.List)
                {
                    if (pair.Key == monkeyCharInfo.Name)
                    {
                        isFriend = true;
                    }
                }

                // A blocked target shows neither friend button. Friends get Remove; online
                // non-friends get Invite.
                if (!monkeyCharInfo.IsBlocked)
                {
                    if (isFriend)
                    {
                        FriendRemoveButton.SetDisplay(true);
                        FriendRemoveButton.TriggerInspectorOnDisable = true;
                        FriendInviteButton.TriggerInspectorOnDisable = false;
                    }
                    else if (monkeyCharInfo.IsOnline)
                    {
                        FriendInviteButton.SetDisplay(true);
                        FriendInviteButton.TriggerInspectorOnDisable = true;
                    }
                }
                if (monkeyCharInfo.IsOnline && _currentTab == SocialTabs.Friends)
                {
                    TravelButton.SetDisplay(true);
                }
                // Exactly one of Block and Unblock is shown, chosen by the entry's blocked flag.
                if (monkeyCharInfo.IsBlocked)
                {
                    BlockButton.TriggerInspectorOnDisable = false;
                    UnblockButton.SetDisplay(true);
                    UnblockButton.TriggerInspectorOnDisable = true;
                }
                else
                {
                    UnblockButton.TriggerInspectorOnDisable = false;
                    BlockButton.SetDisplay(true);
                    BlockButton.TriggerInspectorOnDisable = true;
                }
            }
        }

        // Only display travel to the party if the player is not the leader
        if (GameGlobals.CharacterInfos.PlayerInfos.Character.Group != null)
        {
            string leaderName = GameGlobals.CharacterInfos.PlayerInfos.Character.Group.GetLeaderCharName();
            if (_currentTab == SocialTabs.Group && !string.IsNullOrEmpty(leaderName) && (leaderName != GameGlobals.CharacterInfos.PlayerInfos.Character.Name))
            {
                if (string.IsNullOrEmpty(_currentMonkeySelected) || (leaderName == _currentMonkeySelected))
                {
                    TravelButton.SetDisplay(true);
                }
            }
        }
    }

    /// <summary>
    /// Applies the leader or friend texture set to the travel button and its inspector; other tabs
    /// leave the last applied style in place.
    /// </summary>
    private void UpdateTravelButton(SocialTabs tab)
    {
        switch (tab)
        {
            case SocialTabs.Group:
                TravelButton.ChangeNormalBackground(LeaderTravelButtonTexture[0]);
                TravelButton.FlashOnClick = LeaderTravelButtonTexture[1];
                TravelButton.HoverFX = LeaderTravelButtonTexture[2];
                TravelButton.ChangeHoverBackground(LeaderTravelButtonTexture[2]);
                TravelButton.GetComponent<UIInspector>().InspectName = LeaderTravelButtonInspect;
                TravelButton.GetComponent<UIInspector>().InspectIcon = LeaderTravelButtonTexture[0];
                break;
            case SocialTabs.Friends:
                TravelButton.ChangeNormalBackground(FriendTravelButtonTexture[0]);
                TravelButton.FlashOnClick = FriendTravelButtonTexture[1];
                TravelButton.HoverFX = FriendTravelButtonTexture[2];
                TravelButton.ChangeHoverBackground(FriendTravelButtonTexture[2]);
                TravelButton.GetComponent<UIInspector>().InspectName = FriendTravelButtonInspect;
                TravelButton.GetComponent<UIInspector>().InspectIcon = FriendTravelButtonTexture[0];
                break;
        }
    }

    /// <summary>
    /// Called by row clicks and by DrawMonkeys. When a chat window exists, its whisper target
    /// follows the selection unless the name is the player's own; a redraw passes an empty name
    /// here too. The name is then broadcast to child rows and the buttons are recomputed.
    /// </summary>
    private void MonkeySelected(string monkeyName)
    {
        if (GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.Chat) || GameFlow.HUDWindow.Chat.Menu != null)
        {
            if (!monkeyName.Equals(GameGlobals.CharacterInfos.PlayerInfos.Character.Name))
            {
                 GameFlow.HUDWindow.Chat.Menu.GetComponent<UIChatLog>().ChangeWhisperMonkey(monkeyName);
            }
        }

        _currentMonkeySelected = monkeyName;
        BroadcastMessage("MonkeySelectedItem", monkeyName, SendMessageOptions.DontRequireReceiver);
        DisplayButtons();
    }

    public string GetMonkeySelected()
    {
        return _currentMonkeySelected;
    }

    /// <summary>
    /// Sorts the shown list in place by whichever order is active, level taking precedence over
    /// name, and moves the arrow to that column's header. Lists with fewer than two entries are
    /// left untouched, arrows included.
    /// </summary>
    private void SortMonkeyList()
    {
        if (_shownMonkeyList.Count < 2)
        {
            // pas besoin de sorter moins de 2 elements
            return;
        }

        if (_levelSortOrder == SortOrderType.ordered)
        {
            SortNameArrow.Style.normal.background = null;
            SortLevelArrow.Style.normal.background = ArrowsSort[0];

            // Level ascending uses arrow 0; the reversed branch below uses arrow 1 with the
            // comparison swapped, giving highest level first.
            _shownMonkeyList.Sort(
                delegate(CharacterInfo c1, CharacterInfo c2) { return c1.Level.CompareTo(c2.Level); });
        }
        else if (_levelSortOrder == SortOrderType.reversed)
        {
            SortNameArrow.Style.normal.background = null;
            SortLevelArrow.Style.normal.background = ArrowsSort[1];

            _shownMonkeyList.Sort(
                delegate(CharacterInfo c1, CharacterInfo c2) { return c2.Level.CompareTo(c1.Level); });
        }
        else if (_nameSortOrder == SortOrderType.ordered)
        {
            SortLevelArrow.Style.normal.background = null;
            SortNameArrow.Style.normal.background = ArrowsSort[0];

            // Name comparison uses string.CompareTo, which is culture-sensitive, unlike the
            // invariant-culture prefix match in the search filter.
            _shownMonkeyList.Sort(
                delegate(CharacterInfo c1, CharacterInfo c2) { return c1.Name.CompareTo(c2.Name); });
        }
        else if (_nameSortOrder == SortOrderType.reversed)
        {
            SortLevelArrow.Style.normal.background = null;
            SortNameArrow.Style.normal.background = ArrowsSort[1];

            _shownMonkeyList.Sort(
                delegate(CharacterInfo c1, CharacterInfo c2) { return c2.Name.CompareTo(c1.Name); });
        }
    }

    /// <summary>
    /// Cycles the name order none → ordered → reversed → ordered, clears the level order and
    /// redraws from the current shown list without rebuilding it.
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
        CloseMenu();
        DrawMonkeys();
    }

    /// <summary>
    /// Same cycle as SortByName but for level; the name order is cleared so SortMonkeyList uses the
    /// level branch.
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
    /// Clears the drawn rows and sends the field text to the server search; results arrive through
    /// OnSearchOnlineUsers. The stored length lets Update restore the full list once the field is
    /// emptied.
    /// </summary>
    private void OnSearch()
    {
        CloseMenu();
        if (!string.IsNullOrEmpty(SearchField.Text))
        {
            GameGlobals.FriendsHandler.SendSearchOnlineUsers(SearchField.Text);
            _lastSearchCharCount = SearchField.Text.Length;
        }
    }

    /// <summary>
    /// Flips the show-offline filter and its button, then rebuilds the tab so offline friends are
    /// added or dropped.
    /// </summary>
    private void ShowOffline()
    {
        ShowOfflineButton.ButtonSelection(!_showOfflineFilter);
        _showOfflineFilter = !_showOfflineFilter;
        RefreshTab();
    }

    private void ShowBlocked()
    {
    }

    /// <summary>
    /// Checks the target's do-not-disturb flag from its shown-list entry first, then whether a
    /// request is already pending for this name. A new invitation is recorded locally, announced in
    /// a toaster and sent to the server.
    /// </summary>
    private void OnFriendInviteButton()
    {
        if (CharacterLightData.IsInteractionActive(CharacterLightData.InteractionStatus.DO_NOT_DISTURB, GetCharacterInfoByName(_currentMonkeySelected).InteractionStatus))
        {
            GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(string.Format(_isDNDFriendMsg, _currentMonkeySelected), ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
        }
        else if (!GameFlow.HUDWindow.GroupParty.requestAlreadySendTo(_currentMonkeySelected))
        {
            GameFlow.HUDWindow.GroupParty.addSocialRequest(_currentMonkeySelected);
            GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(string.Format(_inviteFriendPopup, _currentMonkeySelected), ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
            GameGlobals.FriendsHandler.SendFriendInvitation(_currentMonkeySelected);
        }
        else
        {
            GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(string.Format(_isBusyMsg, _currentMonkeySelected), ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
        }
    }

    private void OnFriendRemoveButton()
    {
        // Opens the removal confirmation only when no confirmation window exists or is open; the
        // actual delete request is sent from OnConfirmation.
        if (GameFlow.HUDWindow.ConfirmationMsg.Menu == null && !GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.ConfirmationMsg))
        {
            GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.RemoveFriend, gameObject, string.Format(_deleteFriendConf, _currentMonkeySelected));
        }
    }

    /// <summary>
    /// Like the friend invite, with an extra check: a party of four or more members gets the
    /// group-full popup instead of an invitation.
    /// </summary>
    private void OnPartyInviteButton()
    {
        if (CharacterLightData.IsInteractionActive(CharacterLightData.InteractionStatus.DO_NOT_DISTURB, GetCharacterInfoByName(_currentMonkeySelected).InteractionStatus))
        {
             GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(string.Format(_isDoNotDisturbMsg, _currentMonkeySelected), ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
        }
        else if (GameFlow.HUDWindow.GroupParty.GetNbPartyMembers() >= 4)
        {
            GameFlow.HUDWindow.PopupMessage(_theGroupIscomplete);
        }
        else if (!GameFlow.HUDWindow.GroupParty.requestAlreadySendTo(_currentMonkeySelected))
        {
            GameFlow.HUDWindow.GroupParty.addSocialRequest(_currentMonkeySelected);
            GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(string.Format(_inviteGroupPopup, _currentMonkeySelected), ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
            GameGlobals.GroupHandler.SendInvitePlayerRequest(_currentMonkeySelected);
        }
        else
        {
            GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(string.Format(_isBusyMsg, _currentMonkeySelected), ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
        }
    }

    /// <summary>
    /// Asks for confirmation only when InstanceReloadOnRemove reports that the kick affects a
    /// shared trail room; otherwise the kick request is sent at once.
    /// </summary>
    private void OnPartyRemoveButton()
    {
        CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;

        if (InstanceReloadOnRemove(_currentMonkeySelected, character.Group))
        {
            GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.RemovePartyMember, gameObject, _partyRemoveWarning);
        }
        else
        {
            GameGlobals.GroupHandler.SendKickPlayerRequest(_currentMonkeySelected);
        }
    }

    /// <summary>
    /// Returns true when the member's level is a trail level and some other member with a party UI
    /// entry is in the same room as that member. Expects a non-null group that contains playerName,
    /// since the member's level and room are read directly.
    /// </summary>
    public static bool InstanceReloadOnRemove(string playerName, Group group)
    {
        GroupMember groupMember = group.GetGroupMemberByCharName(playerName);

        WorldGraphDefines.LevelInfo levelInfo = GameFlow.WorldGraph.GetInfoLevel(groupMember.LevelName);
        if (levelInfo.IsATrailLevel())
        {
            Dictionary<string, GroupMember> members = group.GetGroupMembers();
            foreach (KeyValuePair<string, GroupMember> pair in members)
            {
                UIPartyMember uiPartyMember = GameFlow.HUDWindow.GroupParty.GetUIPartyMember(pair.Value.CharacterName);
                
                if (uiPartyMember != null && pair.Value.CharacterName != groupMember.CharacterName && groupMember.RoomName == pair.Value.RoomName)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private void OnBlockButton()
    {
        // The target and its state are captured now so OnConfirmation acts on this name even if
        // the selection changes while the window is open.
        _blockTarget = _currentMonkeySelected;
        _blockTargetIsBlocked = false;
        GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.Block, gameObject, string.Format(_blockConfirmation, _currentMonkeySelected));
        
    }

    private void OnUnblockButton()
    {
        // Unblock uses the Block confirmation type too. OnConfirmation picks block or unblock from
        // the player's blocked flag stored when the window opened.
        _blockTarget = _currentMonkeySelected;
        _blockTargetIsBlocked = true;
        GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.Block, gameObject, string.Format(_unblockConfirmation, _currentMonkeySelected));
    }

    /// <summary>
    /// Subscribes before opening so the callback sees the menu's creation; the callback removes
    /// itself and hands the selected name to the abuse report.
    /// </summary>
    private void OnReportButton()
    {
        GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuAbuseReportDownloaded;
        GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.AbuseReport);
    }

    /// <summary>
    /// Travels to the selected friend on the contacts tab, or to the group on the party tab; the
    /// nearby tab does nothing.
    /// </summary>
    private void OnTravelButton()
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
    /// Trading closed by the HUD triggers a notification. Otherwise, with no confirmation window
    /// present and no pending request to this name, a trade invite is sent, the trader recorded on
    /// the HUD and a waiting window opened, whose answer goes to OnTradingConfirmation.
    /// </summary>
    private void OnTradeButton()
    {
        if (!GameFlow.HUDWindow.GetTradeAvailable)
        {
            GameGlobals.Notifier.Notify(GameError.Code.ADMIN_LIVETOOLS_CLOSETRADE);
        }
        else if (GameFlow.HUDWindow.ConfirmationMsg.Menu == null && !GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.ConfirmationMsg))
        {
            if (!GameFlow.HUDWindow.GroupParty.requestAlreadySendTo(_currentMonkeySelected))
            {
                GameGlobals.TradeHandler.InviteToTrade(_currentMonkeySelected);
                GameFlow.HUDWindow.Trader = _currentMonkeySelected;
                GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.Trading, gameObject, _tradeWaitResponse);
            }
            else
            {
                GameFlow.HUDWindow.PopupMessage(string.Format(_isBusyMsg, _currentMonkeySelected));
            }
        }
    }

    /// <summary>
    /// Opens the inspect menu only for a name that has avatar info and when no confirmation window
    /// is up; the selected name is passed on once the menu is instantiated.
    /// </summary>
    private void OnInspectButton()
    {
        if (!string.IsNullOrEmpty(_currentMonkeySelected) && GameGlobals.CharacterInfos.AvatarsInfos.ContainsKey(_currentMonkeySelected))
        {
            if (GameFlow.HUDWindow.ConfirmationMsg.Menu == null && !GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.ConfirmationMsg))
            {
                GameFlow.HUDWindow.MenuInstantiateDone += OnInspectMenuLoaded;
                GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.InspectMenu);
            }
        }
    }
    
    /// <summary>
    /// MenuInstantiateDone fires for any menu, so the name check keeps this from acting on other
    /// windows.
    /// </summary>
    private void OnInspectMenuLoaded(string menuToOpen, object data)
    {
        if (menuToOpen == GameFlow.HUDWindow.InspectMenu.MenuName)
        {
            UIInspectMenu inspectMenu = GameFlow.HUDWindow.InspectMenu.Menu.GetComponent<UIInspectMenu>();
            inspectMenu.SetInspectPlayer(_currentMonkeySelected);
        }
    }
    
    /// <summary>
    /// Unsubscribes first so later menu loads do not rerun it, then points the new chat window at
    /// the whisper channel for the selected name.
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
    /// If the chat window is not open it is opened and configured in OpenMenuChatDownloaded once
    /// created; if it is open it is configured right away the same way.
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
    /// Leaving confirms only when InstanceReloadOnRemove is true for the player; a leader in a
    /// party of two or fewer gets the disband text, others the plain leave warning.
    /// </summary>
    private void OnLeave()
    {
        CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;

        if (InstanceReloadOnRemove(character.Name, character.Group))
        {
            if (character.Group != null && character.Group.GetLeaderCharName() != null && (character.Group.GetLeaderCharName() == character.Name) && GameFlow.HUDWindow.GroupParty.GetNbPartyMembers() <= 2)
            {
                GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.LeaveGroup, gameObject, _disbandWarning);
            }
            else
            {
                GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.LeaveGroup, gameObject, _leaveGroupWarning);
            }
        }
        else
        {
            GameGlobals.GroupHandler.SendLeaveGroupRequest();
        }
    }

    /// <summary>
    /// Scrolling is forwarded as a message to the scroll view; RequireReceiver means some component
    /// under it must handle ScrollButton.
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
    /// Routes a confirmation answer by type: trades go to the HUD, accepted answers send the
    /// matching request or toggle the player's status. Every handled type, and OptionNotAvailable,
    /// then closes its window; an unhandled type only logs a warning and leaves the window open.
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
                // The target and its blocked flag were stored when the window opened, so a
                // redraw in between does not change them.
                if (_blockTargetIsBlocked)
                {
                    GameGlobals.FriendsHandler.SendUnblockPlayerRequest(_blockTarget);
                }
                else
                {
                    GameGlobals.FriendsHandler.SendBlockPlayerRequest(_blockTarget);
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
            UnityEngine.Debug.LogWarning("OnConfirmation for type " + answer.ConfirmationType + " is not handled.");
            return;
        }
        GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
    }

    /// <summary>
    /// The handlers below rebuild the current tab after any friend, block or group change,
    /// whichever tab is shown.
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

    /// <summary>
    /// The block and unblock popups format their localized text with the character name before the
    /// list is rebuilt.
    /// </summary>
    private void OnBlockCharacter(SyncedPlayer player, FriendData blockData)
    {
        GameFlow.HUDWindow.PopupMessage(string.Format(_blockPopUp, blockData.GetCharacName()));
        RefreshTab();
    }

    private void OnUnblockCharacter(SyncedPlayer player, string characName)
    {
        GameFlow.HUDWindow.PopupMessage(string.Format(_unblockPopUp, characName));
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
    /// Unsubscribes every handler event that Start subscribed, so a disabled window no longer
    /// rebuilds on server events.
    /// </summary>
    private void OnDisable()
    {
        RemoveDelegateListener();
    }

    /// <summary>
    /// Each handler subscribed here must have a matching removal in RemoveDelegateListener.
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
    /// Flips the hide-chat-bubble flag on the server and mirrors the new state on the button and
    /// its inspector without waiting for a reply. Unlike the other toggles it passes false as the
    /// last argument.
    /// </summary>
    private void ToggleHideChatBubble()
    {
        CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
        bool isActive = ((CharacterLightData)character).IsInteractionActive(CharacterLightData.InteractionStatus.HIDE_CHAT_BUBBLE);
        GameGlobals.FriendsHandler.SetInteractionStatus(CharacterLightData.InteractionStatus.HIDE_CHAT_BUBBLE, !isActive, false);
        HideChatBubbleButton.ButtonSelection(!isActive);
        SetHideChatBubbleDisplayInspect(!isActive);
    }

    /// <summary>
    /// Flips block-spells, copies the new value to the slave controller and updates the button; the
    /// new state is derived from the flag read before the request.
    /// </summary>
    private void ToggleDoNotMorph()
    {
        CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
        bool isActive = ((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.BLOCK_SPELLS);
        GameGlobals.FriendsHandler.SetInteractionStatus(CharacterLightData.InteractionStatus.BLOCK_SPELLS, !isActive, true);
        GameFlow.SlaveController.isDoNotMorph = !isActive;
        UpdateDoNotMorphButton(!isActive);
    }

    private void UpdateDoNotMorphButton(bool active)
    {
        if (active)
        {
            DoNotMorphButton.ChangeNormalBackground(DisabledDoNotMorphTexture);
        }
        DoNotMorphButton.ButtonSelection(active);
        SetDoNotMorphInspect(active);
    }

    /// <summary>
    /// Turning do-not-disturb on or off also shows the looking-for-group button as off;
    /// ToggleLookingForGroup does the reverse, so the two toggles are displayed as mutually
    /// exclusive.
    /// </summary>
    private void ToggleDoNotDisturb()
    {
        CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
        bool isActive = ((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.DO_NOT_DISTURB);
        GameGlobals.FriendsHandler.SetInteractionStatus(CharacterLightData.InteractionStatus.DO_NOT_DISTURB, !isActive, true);
        UpdateDoNotDisturbButton(!isActive);
        UpdateLookingForGroupButton(false);

    }

    /// <summary>
    /// Switches to the disabled background only when the flag becomes active, the same pattern as
    /// UpdateDoNotMorphButton.
    /// </summary>
    private void UpdateDoNotDisturbButton(bool active)
    {
        if (active)
        {
            DoNotDisturbButton.ChangeNormalBackground(DisabledDoNotDisturbTexture);
        }
        DoNotDisturbButton.ButtonSelection(active);
        SetDoNotDisturbInspect(active);
    }

    private void ToggleLookingForGroup()
    {
        CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
        bool isActive = ((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.LOOKING_FOR_GROUP);
        GameGlobals.FriendsHandler.SetInteractionStatus(CharacterLightData.InteractionStatus.LOOKING_FOR_GROUP, !isActive, true);
        UpdateLookingForGroupButton(!isActive);
        UpdateDoNotDisturbButton(false);
    }

    private void UpdateLookingForGroupButton(bool active)
    {
        LookingForGroupButton.ButtonSelection(active);
        SetLookingForGroupInspect(active);
    }

    /// <summary>
    /// The inspector text is the opposite state: an active flag shows the "not" key, an inactive
    /// one the plain key.
    /// </summary>
    private void SetLookingForGroupInspect(bool active)
    {
        if (_lookingForGroupInspect != null)
        {
            _lookingForGroupInspect.InspectName = (active) ? _isNotLFG : _isLFG;
        }
    }

    /// <summary>
    /// Enabling premium display happens at once; disabling it asks for confirmation, provided no
    /// confirmation window is already present, and the answer returns through OnConfirmation.
    /// </summary>
    private void PremiumDisplay()
    {
        CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
        bool isActive = ((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.TYPE_INTERACTION_00);

        if (!isActive)
        {
            TogglePremiumDisplay();
        }
        else if (GameFlow.HUDWindow.ConfirmationMsg.Menu == null && !GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.ConfirmationMsg))
        {
            GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.PremiumDisplay, gameObject, _confirmNoPremiumDisplay);
        }
    }

    private void TogglePremiumDisplay()
    {
        CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
        bool isActive = ((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.TYPE_INTERACTION_00);
        GameGlobals.FriendsHandler.SetInteractionStatus(CharacterLightData.InteractionStatus.TYPE_INTERACTION_00, !isActive, true);

        PremiumDisplayButton.ButtonSelection(!isActive);
        SetPremiumDisplayInspect(!isActive);
    }

    /// <summary>
    /// Active shows the normal icon with the "not" label; inactive shows the disabled icon with the
    /// plain label. Skipped while the inspector has not been cached yet.
    /// </summary>
    private void SetDoNotMorphInspect(bool isDnd)
    {
        if (_doNotMorphInspect != null)
        {
            if (isDnd)
            {
                _doNotMorphInspect.InspectIcon = DoNotMorphTexture;
                _doNotMorphInspect.InspectName = _isNotDoNotMorph;
            }
            else
            {
                _doNotMorphInspect.InspectIcon = DisabledDoNotMorphTexture;
                _doNotMorphInspect.InspectName = _isDoNotMorph;
            }
        }
    }

    private void SetDoNotDisturbInspect(bool isDnd)
    {
        if (_doNotDisturbInspect != null)
        {
            if (isDnd)
            {
                _doNotDisturbInspect.InspectIcon = DoNotDisturbTexture;
                _doNotDisturbInspect.InspectName = _isNotDoNotDisturb;
            }
            else
            {
                _doNotDisturbInspect.InspectIcon = DisabledDoNotDisturbTexture;
                _doNotDisturbInspect.InspectName = _isDoNotDisturb;
            }
        }
    }

    private void SetHideChatBubbleDisplayInspect(bool isHidden)
    {
        if (_hideChatBubbleInspect != null)
        {
            _hideChatBubbleInspect.InspectName = isHidden ? _isNotHideChatBubble : _isHideChatBubble;
        }
    }

    private void SetPremiumDisplayInspect(bool isPremiumDisplay)
    {
        if (_premiumDisplayInspect != null)
        {
            _premiumDisplayInspect.InspectName = (isPremiumDisplay) ? _isNotMemberDisplay : _isMemberDisplay;
        }
    }

    /// <summary>
    /// Turning a status off happens immediately, while turning it on opens a confirmation first.
    /// Looking-for-group cannot be enabled inside a group: a Yes-only OptionNotAvailable window is
    /// shown instead, and OnConfirmation just closes it.
    /// </summary>
    private void InteractionStatusBtnCB(string msg)
    {
        CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
        switch (msg)
        {
            case "LookingForGroup":
                if (character.Group != null)
                {
                    GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.OptionNotAvailable, gameObject, _cannotActivateLFGOrDND, null, ConfirmationDefines.ConfirmationButton.Yes);
                }
                else if (((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.LOOKING_FOR_GROUP))
                {
                    ToggleLookingForGroup();
                }
                else
                {
                    GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.LookingForGroup, gameObject, _confirmLookingForGroup);
                }
                break;
            case "DoNotDisturb":
                if (((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.DO_NOT_DISTURB))
                {
                    ToggleDoNotDisturb();
                }
                else
                {
                    GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.DoNotDisturb, gameObject, _confirmDoNotDisturb);
                }
                break;
            case "DoNotMorph":
                if (((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.BLOCK_SPELLS))
                {
                    ToggleDoNotMorph();
                }
                else
                {
                    GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.DoNotMorph, gameObject, _confirmDoNotMorph);
                }
                break;
            case "HideChatBubble":
                if (((CharacterLightData) character).IsInteractionActive(CharacterLightData.InteractionStatus.HIDE_CHAT_BUBBLE))
                {
                    ToggleHideChatBubble();
                }
                else
                {
                    GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.HideChatBubble, gameObject, _confirmHideChatBubble);
                }
                break;
                default:
                break;
        }
    }

    /// <summary>
    /// Closes the inventory and sets the trade lock, which limits the visible buttons; no code in
    /// this class clears it again.
    /// </summary>
    public void FromInventory()
    {
        GameFlow.HUDWindow.QuitMenu (GameFlow.HUDWindow.Inventory);
        _lockForTrade = true;
    }

    #region Tutorial handling

    /// <summary>
    /// On "FakeList" draws a fixed demo list: one level-1 entry with the localized chameleon name,
    /// marked as a friend in the "Friend" context, plus the player's own character in the "Group"
    /// context. It then blocks RefreshTab until OpenMenu runs again. Returns true for any setting.
    /// </summary>
    public override bool TutorialEntrySetting(string setting, string context)
    {
        CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
        if (setting == "FakeList")
        {
            _shownMonkeyList.Clear();
            CharacterInfo c = new CharacterInfo(_chameleonName, 1, true, false, false, 0);
            if (context == "Friend")
            {
                c.IsFriend = true;
            }
            _shownMonkeyList.Add(c);
            if (context == "Group")
            {
                CharacterInfo p = new CharacterInfo(character.Name, character.GlobalLevel, true, false, false, 0);
                _shownMonkeyList.Add(p);
            }

            // Forces highest-level-first order before drawing, so the demo rows always appear in
            // the same order.
            _levelSortOrder = SortOrderType.reversed;
            CloseMenu();
            DrawMonkeys();
            if (context == "Group")
            {
                // In the group demo the player's row gets the leader icon and party colour 0, the
                // other row colour 1, overriding the colours set during drawing.
                foreach (GameObject go in _gameObjectsMonkeyList)
                {
                    UISocialMonkeyItem s = go.GetComponent<UISocialMonkeyItem>();
                    if (s.MonkeyItemName.GetText() == character.Name)
                    {
                        s.SetStatusIcon(StatusIconType.GroupLeader);
                        s.SetInfoColor(GameFlow.HUDWindow.GroupColor[0]);
                    }
                    else
                    {
                        s.SetInfoColor(GameFlow.HUDWindow.GroupColor[1]);
                    }
                    
                }
            }
            
            _inTurorial = true;
        }
        return true;
    }
    #endregion

    #region private classes

    /// <summary>
    /// Snapshot of one list row: name, level (-1 marks a placeholder), online, blocked and friend
    /// flags, and the raw interaction status bits shown as an icon.
    /// </summary>
    private class CharacterInfo
    {
        public string Name;
        public int Level;
        public bool IsOnline;
        public bool IsBlocked;
        public bool IsFriend;
        public int InteractionStatus;

        public CharacterInfo(string name, int level, bool isOnline, bool isBlocked, bool isFriend,
            int interactionStatus)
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
    /// none means the column is not used for sorting; ordered is ascending and reversed descending.
    /// </summary>
    private enum SortOrderType
    {
        none,
        ordered,
        reversed
    }

    #endregion

    #region Listeners
    /// <summary>
    /// Shows the premium button only for subscribers and resets its state and inspector to off
    /// whenever the subscription status changes.
    /// </summary>
    private void SubscribeStatusUpdated(bool subscribed)
    {
        PremiumDisplayButton.SetDisplay(subscribed);
        PremiumDisplayButton.ButtonSelection(false);
        SetPremiumDisplayInspect(false);
    }

    /// <summary>
    /// Any character's status change rebuilds the whole list so colours and icons match the new
    /// flags.
    /// </summary>
    private void OnInteractionStatusChanged(string characterName, int interactionStatus)
    {
        RefreshTab();
    }

    private void LevelUpUpdated(bool mainPlayer, LevelUpData levelUpData)
    {
        RefreshTab();
    }

    private void OnFriendOnlineChanged()
    {
        RefreshTab();
    }
    #endregion
}
