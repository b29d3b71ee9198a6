/*
 * Drives the four-slot party HUD: slot 0 always shows the local player, and slots 1 to 3 show
 * other group members, rebuilt by RefreshGroupHUD after most group changes reported through the
 * handler events subscribed in Start. Portrait snapshots flow through three collections.
 * RequestSnapShot queues a pending entry, LateUpdate turns one pending entry per frame into a
 * cloned avatar held in _processingSnapShots, and AddSnapShotRequest queues clones that LateUpdate
 * renders through TakeSnapShot once they are at least 0.1 seconds old. TakeSnapShot borrows the
 * shared paper-doll camera and lights, moves them near y = -9000, renders, crops the image to a
 * circle and restores them. Localised toaster and popup texts are resolved once, and a per-name
 * timestamp table throttles repeated friend or group requests for 20 seconds.
 */
using System.Collections.Generic;
using A2m.Server;

[UnityEngine.AddComponentMenu("UI/HUD/UIParty")]
public class UIParty : UnityEngine.MonoBehaviour 
{
    /// <summary>
    /// Slot views found in Start by child name; index 0 is the local player's own frame and 1 to 3
    /// hold other members, so most loops over other members start at 1.
    /// </summary>
    private UIPartyMember[]             _partyMemberZone = new UIPartyMember[4];
    /// <summary>
    /// Clones waiting to be rendered; only the head is examined each LateUpdate, so requests render
    /// in the order added, at most one per frame.
    /// </summary>
    private List<SnapShotRequest>       _snapShotRequests = new List<SnapShotRequest>();
    /// <summary>
    /// Avatar clones built from pending requests, keyed by "Snapshot_" plus the character name;
    /// while a key is present, a pending request with the same name stays at the head of the
    /// pending list.
    /// </summary>
    private Dictionary<string, SnapShotRequest> _processingSnapShots = new Dictionary<string, SnapShotRequest>();
    /// <summary>
    /// Requests from RequestSnapShot that still need an avatar clone; LateUpdate consumes at most
    /// one per frame, and only while a player object exists.
    /// </summary>
    private List<SnapShotRequest>       _pendingSnapShot = new List<SnapShotRequest>();
    public UnityEngine.GameObject       AvatarVisualPrefab;
    public UnityEngine.GameObject       Background;

    /// <summary>
    /// Taken from GameFlow.PaperDollCam on first use in TakeSnapShot; its position and target
    /// texture are put back after each render.
    /// </summary>
    private UnityEngine.Camera          _customizationCamera;
    /// <summary>
    /// Looked up by name on the first snapshot; its position is saved and restored around each
    /// render.
    /// </summary>
    private UnityEngine.GameObject      _paperDollLights;

    private UIAutoGroup                 _autoGroup;
    /// <summary>
    /// Cached count refreshed by UpdateInRoomStatus; it is 1 when the player is solo or no level
    /// info exists.
    /// </summary>
    private int                         _partyMembersInRoom = 0;
    /// <summary>
    /// Fetched from the player object the first time a slot hotkey check runs with a player
    /// present.
    /// </summary>
    private InputController             _inputController = null;

    // Localisation
    private string _addFriendConfirm    = "SOC_ADDFRIENDCONFIRM";
    /// <summary>
    /// Each key field in this block starts as a lookup key and is overwritten in place with its
    /// localised text by Localization, so after the first call the fields hold display text, not
    /// keys.
    /// </summary>
    private string _isDNDFriendMsg      = "DO_NOT_DISTURB";
    private string _onMemberJoinGroup   = "GROUP_MEMBERJOINGROUP";
    private string _onJoinGroup         = "GROUP_JOINGROUP";
    private string _onDisbandGroup      = "GROUP_DISBANDGROUP";
    private string _onLeaveGroup        = "GROUP_LEAVEGROUP";
    private string _onLeftGroup         = "GROUP_LEFTGROUP";
    private string _onPromoteGroup      = "GROUP_PROMOTEGROUP";
    private string _onPromoteGroupYou   = "GROUP_PROMOTEGROUPYOU";
    private string _onKickedFromGroup   = "GROUP_KICKEDFROMGROUP";
    private string _onKickedOfGroup     = "GROUP_KICKEDOFGROUP";
    private string _isBusyMsg           = "T_BUSY";
    private string _hasDeclinedMsg      = "SOC_DECLINE_GROUP_INVITE";
    private string _isDoNotDisturbMsg   = "SOC_DISTURB";
    private string _groupInviteTitle    = "INVITATION";
    private string _declinerFriend      = "SOC_DECLINEFRIEND";
    /// <summary>
    /// Guards Localization so keys are resolved once; a second pass would look up
    /// already-translated text as keys and would Add the same error keys again, which
    /// Dictionary.Add rejects with an exception.
    /// </summary>
    private bool _localised = false;

    /// <summary>
    /// Filled by Localization with keys such as "ErrorGroup501" or "ErrorTravel201" mapped to empty
    /// strings, then resolved in one call; the error handlers treat an empty value like a missing
    /// key.
    /// </summary>
    private Dictionary<string,string> _localisationError = new Dictionary<string,string>();
    /// <summary>
    /// Codes appended to "ErrorGroup" to build keys; "504" also appears in the travel list, which
    /// does not clash because the prefixes differ.
    /// </summary>
    private string[]            _errorGrouping = 
    {
        "501", "502", "503", "504", "505", "506", "507", "508", "509", "510"
    };
    /// <summary>
    /// Codes appended to "ErrorTravel"; OnTravelError builds the same form of key from the code it
    /// receives.
    /// </summary>
    private string[]            _errorTravel = 
    {
        "201", "202", "203", "204", "205", "206", "208", "209", "210", "211", "504", "602"
    };

    // Group Member Fade
    private bool                        _fadePlayerZoneEdge = false;
    /// <summary>
    /// Length in seconds of the slot 0 edge fade started by SelectPlayer(0).
    /// </summary>
    private float                       _fadeTotalTime = 0.5f;
    /// <summary>
    /// Elapsed fade time, reset to zero each time a fade starts.
    /// </summary>
    private float                       _fadeTime = 0f;

    private string _groupInviteLeaderNameInvitation = string.Empty;
    /// <summary>
    /// Set to the sender's name when OnReceiveFriendInvitation opens the add-friend confirmation.
    /// </summary>
    private string _senderInvitName = string.Empty;

    /// <summary>
    /// Maps a character name to the Time.time at which a friend or group request was sent to them;
    /// entries are removed on a reply, a join, an error, or when requestAlreadySendTo finds them
    /// older than TIME_BETWEEN_REQUEST.
    /// </summary>
    private Dictionary<string,float>    _nameForSocialRequest = new Dictionary<string, float>();
    private const float TIME_BETWEEN_REQUEST = 20f; //When we send a friend or groupe request, we can't send again a request to this player for x sec

    //Custom Social Request, for object other than characters
    private UnityEngine.Vector3         _customSnapShotPosition = new UnityEngine.Vector3(-1.5f, 2.3f, 7.0f);

    /// <summary>
    /// Values returned by GetGroupState; the computed path never returns None, which instead marks
    /// "no override" in _groupState_Override.
    /// </summary>
    public enum GroupState
    {
        None = 0,
        Alone = 1,
        Grouped = 2,
        GroupLeader = 3
    }

    /// <summary>
    /// When not None, GetGroupState returns this value without consulting the group data.
    /// </summary>
    private GroupState _groupState_Override = GroupState.None;

    /// <summary>
    /// One portrait job; the same struct serves pending entries, processing clones and render-queue
    /// entries, with different fields filled in each case.
    /// </summary>
    struct SnapShotRequest
    {
        /// <summary>
        /// Pending and processing entries hold "Snapshot_" plus the character name here;
        /// render-queue entries hold the plain name.
        /// </summary>
        public string                   Name;
        /// <summary>
        /// Slot number plus one from GetZoneIndex (array slot 2 is stored as 3), or -1 for a custom
        /// request whose image goes to the HUD window instead of a slot.
        /// </summary>
        public int                      index;
        /// <summary>
        /// Time.time when the entry was queued; LateUpdate waits until 0.1 seconds have passed
        /// before rendering it.
        /// </summary>
        public float                    timeStamp;
        public UnityEngine.GameObject   clonedVisual;
        public CharacterLightData       characterLightData;
        /// <summary>
        /// True when the source object was named "CustomSnapshotRequest", the name LateUpdate gives
        /// the avatar clones it builds for pending requests.
        /// </summary>
        public bool                     isCustomRequest;
    }

    #region PROPERTIES

    /// <summary>
    /// Returns the live slot array itself, so callers share the same four views.
    /// </summary>
    public UIPartyMember[] PartyMembers
    {
        get { return _partyMemberZone; }
    }

    public int PartyMembersInRoom
    {
        get { return _partyMembersInRoom; }
    }

    public UIAutoGroup AutoGroup
    {
        get { return _autoGroup; }
    }

    public string GroupInviteLeaderNameInvitation
    {
        get { return _groupInviteLeaderNameInvitation; }
        set { _groupInviteLeaderNameInvitation = value; }
    }

    #endregion

    #region MAIN LOOP METHODS

    /// <summary>
    /// Registers this instance as the global party manager; OnEnable repeats the registration, so a
    /// re-enabled HUD claims the reference again.
    /// </summary>
    public void Awake()
    {
        GameFlow.PartyManager = this;
    }

    public void OnEnable()
    {
        GameFlow.PartyManager = this;
    }

    public void Start()
    {
        // Slots are found by the child names PlayerZone_1 to PlayerZone_4; most loops in this
        // class assume all four slots exist.
        AddDelegateListener();

        // Get Multiplayer zone
        _partyMemberZone[0] = transform.FindChild("PlayerZone_1").GetComponent<UIPartyMember>();
        _partyMemberZone[1] = transform.FindChild("PlayerZone_2").GetComponent<UIPartyMember>();
        _partyMemberZone[2] = transform.FindChild("PlayerZone_3").GetComponent<UIPartyMember>();
        _partyMemberZone[3] = transform.FindChild("PlayerZone_4").GetComponent<UIPartyMember>();

        Localization();
        // Created after localisation; UpdateAutoGroup, called at the end of every LateUpdate, uses
        // it.
        _autoGroup = new UIAutoGroup(this);
    }

    private void Localization()
    {
        if (_localised)
            return;

        // Localisation Message
        GameGlobals.LocalizationHandler.GetUIText(_addFriendConfirm, out _addFriendConfirm);
        GameGlobals.LocalizationHandler.GetUIText(_isDNDFriendMsg, out _isDNDFriendMsg);
        GameGlobals.LocalizationHandler.GetUIText(_onMemberJoinGroup, out _onMemberJoinGroup);
        GameGlobals.LocalizationHandler.GetUIText(_onJoinGroup, out _onJoinGroup);
        GameGlobals.LocalizationHandler.GetUIText(_onDisbandGroup, out _onDisbandGroup);
        GameGlobals.LocalizationHandler.GetUIText(_onLeaveGroup, out _onLeaveGroup);
        GameGlobals.LocalizationHandler.GetUIText(_onPromoteGroup, out _onPromoteGroup);
        GameGlobals.LocalizationHandler.GetUIText(_onPromoteGroupYou, out _onPromoteGroupYou);
        GameGlobals.LocalizationHandler.GetUIText(_declinerFriend, out _declinerFriend);
        GameGlobals.LocalizationHandler.GetUIText(_onKickedFromGroup, out _onKickedFromGroup);
        GameGlobals.LocalizationHandler.GetUIText(_onKickedOfGroup, out _onKickedOfGroup);
        GameGlobals.LocalizationHandler.GetUIText(_onLeftGroup, out _onLeftGroup);
        GameGlobals.LocalizationHandler.GetUIText(_isBusyMsg, out _isBusyMsg);
        GameGlobals.LocalizationHandler.GetUIText(_isDoNotDisturbMsg, out _isDoNotDisturbMsg);
        GameGlobals.LocalizationHandler.GetUIText(_hasDeclinedMsg, out _hasDeclinedMsg);
        GameGlobals.LocalizationHandler.GetUIText(_groupInviteTitle, out _groupInviteTitle);

        // Error keys are built as prefix plus code; for example, "ErrorGroup" plus "509" gives
        // "ErrorGroup509", the key OnKickPlayer looks for.
        foreach(string s in _errorGrouping)
            _localisationError.Add("ErrorGroup" + s, string.Empty);

        foreach(string s in _errorTravel)
            _localisationError.Add("ErrorTravel" + s, string.Empty);

        // Resolves every error key in one call, replacing the empty values in the dictionary.
        GameGlobals.LocalizationHandler.GetUIText(ref _localisationError);
        _localised = true;
    }

    void Update()
    {
        UpdateFade();
    }

    /// <summary>
    /// Fades slot 0's face edge from opaque to clear over _fadeTotalTime. With 0.5 s in total, at
    /// 0.25 s elapsed the progress is (0.5 - 0.25) / 0.5 = 0.5. Once elapsed time passes 0.5, the
    /// clamp gives exactly 0, which ends the fade, snaps the alpha back to 1 and deselects slot 0
    /// if it is still selected.
    /// </summary>
    private void UpdateFade()
    {
        // player zone edge
        if (_fadePlayerZoneEdge)
        {
            _fadeTime += UnityEngine.Time.deltaTime;
            float progress = (_fadeTotalTime - _fadeTime) / _fadeTotalTime;
            progress = UnityEngine.Mathf.Clamp(progress, 0f, 1f);
            _partyMemberZone[0].FaceEdgeIcon.SetAlpha(progress);
            // The exact comparison with zero works because Clamp turns any negative ratio into 0.
            if (progress == 0f)
            {
                _fadePlayerZoneEdge = false;
                _partyMemberZone[0].FaceEdgeIcon.SetAlpha(1f);
                if (_partyMemberZone[0].IsSelected)
                    _partyMemberZone[0].SetSelectStatus(false);
            }
        }
    }

	/// <summary>
	/// Runs four jobs in order each frame: slot hotkeys, turning one pending snapshot into an
	/// avatar clone, rendering one due snapshot, and the auto-group update. Hotkeys are read only
	/// when slot 0 reports a slave controller.
	/// </summary>
	void LateUpdate() 
    {
        // Check player zone input
        if(_partyMemberZone[0].GetSlaveController() != null)
        {
            // While no player exists, this early return also skips the snapshot and auto-group
            // work for that frame.
            if (_inputController == null)
            {
                if (GameFlow.Player == null)
                    return;

                _inputController = GameFlow.Player.GetComponent<InputController>();
            }

            // The first pressed button in list order wins; button i selects slot i, so
            // SelectPartyMember03 selects slot 2.
            string[] buttonsName = new string[] { "SelectPartyMember01", "SelectPartyMember02", "SelectPartyMember03", "SelectPartyMember04" };
            for (int i=0; i < buttonsName.Length; ++i)
            {
                if(_inputController.HasBeenPressed(buttonsName[i]))
                {
                    SelectPlayer(i);
                    break;
                }
            }
        }

        // Check Social Request
        if (GameFlow.Player != null && _pendingSnapShot.Count > 0 )
        {
            // Only the head is handled; if a clone with the same name is already processing, the
            // head stays and later entries wait behind it.
            SnapShotRequest request = _pendingSnapShot[0];

            if(!_processingSnapShots.ContainsKey(request.Name))
            {
                // The clone comes from the player controller's avatar prefab, not from the
                // member's scene object, and is then dressed with the member's character data.
                UnityEngine.GameObject clonedVisual = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(GameFlow.PlayerController.AvatarVisualPrefab, 
                    UnityEngine.Vector3.zero, 
                    UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(0, -90, 0)));

                // This name is what makes AddSnapShotRequest flag the clone as a custom request
                // when it is later queued for rendering.
                clonedVisual.name = "CustomSnapshotRequest";
                clonedVisual.GetComponent<CustomAvatarController>().SetCustomization(request.characterLightData, true);
                
                // The request is a struct copy, so the clone is stored on this local copy before
                // it goes into the dictionary, and the list entry is then discarded.
                request.clonedVisual = clonedVisual;
                _pendingSnapShot.RemoveAt(0);
                _processingSnapShots.Add(request.Name, request);
            }
        }

        // Renders the head request only once 0.1 seconds have passed; a request queued at 10.00
        // renders on the first frame after 10.10.
        if (_snapShotRequests.Count > 0 )
            if (UnityEngine.Time.time > _snapShotRequests[0].timeStamp + 0.1f)
            {
                string objectName = "Snapshot_" + _snapShotRequests[0].Name;
                // A custom render entry releases its matching processing clone; the key is rebuilt
                // as "Snapshot_" plus the entry's plain name, matching how RequestSnapShot named
                // the pending request.
                if (_snapShotRequests[0].isCustomRequest && _processingSnapShots.ContainsKey(objectName) ) 
                {
                    UnityEngine.Object.Destroy(_processingSnapShots[objectName].clonedVisual);
                    _processingSnapShots.Remove(objectName);
                }

                // The entry is removed after TakeSnapShot even when TakeSnapShot returns early, so
                // a bad entry cannot block the queue.
                TakeSnapShot(_snapShotRequests[0]);
                _snapShotRequests.RemoveAt(0);
            }

        UpdateAutoGroup();
	}

    #endregion


    #region GROUP/PARTY HANDLERS

    /// <summary>
    /// Rebuilds the slots from the player's current group. All icons and selections are reset and
    /// slots 1 to 3 are emptied. Then each other member takes the first slot that is not displayed,
    /// in the dictionary's enumeration order; with more than three other members, the extras get no
    /// slot. Ends by recounting the members in the room.
    /// </summary>
    public void RefreshGroupHUD()
    {
        for (int i=0; i < _partyMemberZone.Length; ++i)
        {
            _partyMemberZone[i].SetStatusIcon(false, 0);
            _partyMemberZone[i].SetSelectStatus(false);

            if(i>0)
            {
                _partyMemberZone[i].SetUserId(-1);
                _partyMemberZone[i].SetName(string.Empty);
                _partyMemberZone[i].Close();
            }
        }
        
        // Slot 0 receives the player's real interaction status; other members always receive 0
        // here.
        CharacterData playerCharacter = GameGlobals.CharacterInfos.PlayerInfos.Character;

        if(playerCharacter.Group != null)
        {
            Dictionary<string, GroupMember> groupMembers = playerCharacter.Group.GetGroupMembers();

            foreach(KeyValuePair<string, GroupMember> kvp in groupMembers)
            {
                GroupMember m = kvp.Value;
                bool isLeader = m.CharacterName.Equals(playerCharacter.Group.GetLeaderCharName());

                // The local player always maps to slot 0, whose user id and name are never cleared
                // above.
                if(m.CharacterName.Equals(GameGlobals.CharacterInfos.PlayerInfos.Character.Name))
                {
                    _partyMemberZone[0].SetStatusIcon(isLeader, playerCharacter.GetInteractionStatus());
                }
                else
                {
                    for(int i=1; i < _partyMemberZone.Length; ++i)
                    {
                        if (_partyMemberZone[i].IsDisplayed())
                            continue;

                        _partyMemberZone[i].SetUserId(m.UserId);
                        _partyMemberZone[i].SetName(m.CharacterName);
                        _partyMemberZone[i].SetStatusIcon(isLeader, 0);
                        _partyMemberZone[i].DisplayFrame(true);
                        _partyMemberZone[i].SetInRoomStatus(IsMemberInRoom(m));
                        break;
                    }
                }
            }
        }
        else
        {
            // Solo player: slot 0 shows no leader status but keeps the player's interaction
            // status.
            _partyMemberZone[0].SetStatusIcon(false, playerCharacter.GetInteractionStatus());
        }

        UpdateInRoomStatus();
    }

    private void UpdateInRoomStatus()
    {
        _partyMembersInRoom = GetNbPartyMembersInRoom();
    }

    /// <summary>
    /// Marks the named slot as waiting for a portrait. If the name belongs to a current group
    /// member whose scene avatar carries that character data, it queues a pending request named
    /// "Snapshot_" plus the name. Nothing happens when the player has no group.
    /// </summary>
    private void RequestSnapShot(string charName)
    {
        CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;

        if (character.Group == null)
            return;

        for(int i=0; i < _partyMemberZone.Length; ++i)
        {
            if(_partyMemberZone[i].Name == charName)
            {
                _partyMemberZone[i].SetSnapShotInProgress(true);
                break;
            }
        }

        Dictionary<string, GroupMember> groupMembers = character.Group.GetGroupMembers();
        foreach(KeyValuePair<string, GroupMember> kvp in groupMembers)
        {
            GroupMember gm = kvp.Value;

            if (gm.CharacterName.Equals(charName))
            {
                // Searches every CustomAvatarController in the scene and takes the first one whose
                // character data has this name.
                UnityEngine.Object[] objects = UnityEngine.Object.FindObjectsOfType(typeof(CustomAvatarController));

                foreach(CustomAvatarController go in objects)
                {
                    if(go.CharacterData != null && go.CharacterData.Name.Equals(charName))
                    {
                        SnapShotRequest newRequest = new SnapShotRequest();
                        newRequest.Name = "Snapshot_" + charName;
                        newRequest.characterLightData = go.CharacterData;

                        _pendingSnapShot.Add(newRequest);
                        break;
                    }
                }
                
                // Returns after the first matching member, whether or not an avatar was found.
                return;
            }
        }
    }

    /// <summary>
    /// The toast depends on the viewer: the leader gets _onKickedOfGroup and others get
    /// _onLeaveGroup, both formatted with the removed name. Portraits are requested for the names
    /// shown before the refresh. Then the slots and name tags are rebuilt, including the removed
    /// character's own tag.
    /// </summary>
    private void OnKickGroupMember(string removedCharacter)
    {
        CharacterData playerCharacter = GameGlobals.CharacterInfos.PlayerInfos.Character;
        // Reads the leader name, so the player's group must still be set when this event fires.
        string msg = playerCharacter.Name.Equals(playerCharacter.Group.GetLeaderCharName()) ? _onKickedOfGroup : _onLeaveGroup;
        GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(string.Format(msg, removedCharacter), ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
        
        for(int i=1; i < _partyMemberZone.Length; ++i)
        {
            if (_partyMemberZone[i].IsDisplayed())
                RequestSnapShot(_partyMemberZone[i].Name);
        }

        RefreshGroupHUD();
        GameFlow.RoomManager.UpdateTeamNameTags();
        GameFlow.RoomManager.UpdateNameTag(removedCharacter);
    }

    /// <summary>
    /// Cancels auto-grouping. It shows the ErrorGroup510 text when
    /// UISocialNoteBook.InstanceReloadOnRemove returns true, or the disband toast otherwise. Then
    /// name tags and slots are rebuilt and a leave-group tracking event is logged.
    /// </summary>
    private void OnDisbandGroup(Group oldGroup)
    {
        AutoGroup.SetAutoGroupStatus(UIAutoGroup.AutoGroupState.None);

        CharacterData playerCharacter = GameGlobals.CharacterInfos.PlayerInfos.Character;
        if(UISocialNoteBook.InstanceReloadOnRemove(playerCharacter.Name, oldGroup))
        {
            if (_localisationError.ContainsKey("ErrorGroup510"))
                GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(_localisationError["ErrorGroup510"], ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
        }
        else
        {
            GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(_onDisbandGroup, ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
        }

        GameFlow.RoomManager.UpdateTeamNameTags();
        RefreshGroupHUD();

        // OMNITURE tracking
        Omniture.LogOmniture("mq.user.leaveGroup", null);
    }

    /// <summary>
    /// Joining clears the busy status if either busy or invitable is active. The local player
    /// joining sees _onJoinGroup; when another member joins, their request cooldown is dropped and
    /// they are named in the toast. The tracking call records the member count and whether the
    /// player leads.
    /// </summary>
    private void OnJoinGroup(string joiningMember)
    {
        CharacterData playerCharacter = GameGlobals.CharacterInfos.PlayerInfos.Character;
        bool hasStatusBusy = playerCharacter.IsInteractionActive(CharacterLightData.InteractionStatus.STATUS_BUSY) ||
            playerCharacter.IsInteractionActive(CharacterLightData.InteractionStatus.ACTIVITY_INVITABLE);

        if (hasStatusBusy)
        {
            GameGlobals.FriendsHandler.SetInteractionStatus(CharacterLightData.InteractionStatus.STATUS_BUSY, false, true);
        }

        if (playerCharacter.Name.Equals(joiningMember))
        {
            GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(_onJoinGroup, ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
        }
        else
        {
            // Dropping the cooldown lets the player send this member a new request at once.
            _nameForSocialRequest.Remove(joiningMember);
            GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(string.Format(_onMemberJoinGroup, joiningMember), ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
        }

        RefreshGroupHUD();
        GameFlow.RoomManager.UpdateTeamNameTags();

        // OMNITURE tracking
        if (playerCharacter.Group != null)
            Omniture.LogOmniture("mq.user.joinGroup", new object[] { playerCharacter.Group.GetGroupMembers().Count, playerCharacter.Group.GetLeaderCharName() == playerCharacter.Name });
    }

    /// <summary>
    /// Refreshes name tags only when the player has a group, rebuilds the slots, and then requests
    /// portraits for each displayed slot 1 to 3. The rebuild comes first, so the requests use the
    /// new slot names.
    /// </summary>
    public void SetGroup(Group group)
    {
        CharacterData playerCharacter = GameGlobals.CharacterInfos.PlayerInfos.Character;

        if (playerCharacter.Group != null)
        {
            GameFlow.RoomManager.UpdateTeamNameTags();
        }

        RefreshGroupHUD();

        for (int i = 1; i < _partyMemberZone.Length; ++i)
        {
            if (_partyMemberZone[i].IsDisplayed())
                RequestSnapShot(_partyMemberZone[i].Name);
        }
    }
    
    /// <summary>
    /// The local player left: cancels auto-grouping, shows the left-group toast, rebuilds tags and
    /// slots, and logs a leave event.
    /// </summary>
    private void OnLeaveGroup()
    {
        AutoGroup.SetAutoGroupStatus(UIAutoGroup.AutoGroupState.None);

        GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(_onLeftGroup, ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);

        GameFlow.RoomManager.UpdateTeamNameTags();
        RefreshGroupHUD();

        // OMNITURE tracking
        Omniture.LogOmniture("mq.user.leaveGroup", null);
    }

    /// <summary>
    /// Another member left: the same steps as a kick, but it always uses _onLeaveGroup and also
    /// cancels auto-grouping.
    /// </summary>
    private void OnLeaveGroupMember(string removedGroupMember)
    {
        AutoGroup.SetAutoGroupStatus(UIAutoGroup.AutoGroupState.None);
        GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(string.Format(_onLeaveGroup, removedGroupMember), ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);

        for(int i=1; i<_partyMemberZone.Length; ++i)
        {
            if (_partyMemberZone[i].IsDisplayed())
                RequestSnapShot(_partyMemberZone[i].Name);
        }

        RefreshGroupHUD();
        GameFlow.RoomManager.UpdateTeamNameTags();
        GameFlow.RoomManager.UpdateNameTag(removedGroupMember);
    }

    /// <summary>
    /// The local player was kicked: mirrors OnDisbandGroup, but with the ErrorGroup509 text and the
    /// kicked toast.
    /// </summary>
    private void OnKickPlayer(Group oldGroup)
    {
        CharacterData playerCharacter = GameGlobals.CharacterInfos.PlayerInfos.Character;
        if(UISocialNoteBook.InstanceReloadOnRemove(playerCharacter.Name, oldGroup))
        {
            if (_localisationError.ContainsKey("ErrorGroup509"))
                GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(_localisationError["ErrorGroup509"], ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
        }
        else
        {
            GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(_onKickedFromGroup, ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
        }

        GameFlow.RoomManager.UpdateTeamNameTags();
        RefreshGroupHUD();

        // OMNITURE tracking
        Omniture.LogOmniture("mq.user.leaveGroup", null);
    }

    /// <summary>
    /// Marks as leader only the slot whose name matches the player and resets every slot's
    /// interaction status to 0; the slots are not rebuilt.
    /// </summary>
    private void OnPromotePlayer()
    {
        GameFlow.HUDWindow.PopupMessage(_onPromoteGroupYou);
        
        CharacterData playerCharacter = GameGlobals.CharacterInfos.PlayerInfos.Character;
        string playerName = playerCharacter.Name;

        for(int i=0; i < _partyMemberZone.Length; ++i)
        {
            _partyMemberZone[i].SetStatusIcon(_partyMemberZone[i].Name.Equals(playerName), 0);
        }

        GameFlow.RoomManager.UpdateTeamNameTags();
    }

    /// <summary>
    /// Leader status goes to the slot named promotedPlayerName; the local player's slot keeps its
    /// real interaction status, while the others get 0.
    /// </summary>
    private void OnPromoteGroupMember(string promotedPlayerName)
    {
        GameFlow.HUDWindow.PopupMessage(string.Format(_onPromoteGroup, promotedPlayerName));

        CharacterData playerCharacter = GameGlobals.CharacterInfos.PlayerInfos.Character;
        string characName = playerCharacter.Name;

        for(int i=0; i < _partyMemberZone.Length; ++i)
        {
            int interactionStatus = _partyMemberZone[i].Name.Equals(characName) ? playerCharacter.GetInteractionStatus() : 0;
            _partyMemberZone[i].SetStatusIcon(_partyMemberZone[i].Name.Equals(promotedPlayerName), interactionStatus);
        }

        GameFlow.RoomManager.UpdateTeamNameTags();
    }

    /// <summary>
    /// Clears the cooldown for the target so the request can be retried. It then shows the
    /// localised text for "ErrorGroup" plus the code, or the raw key when the text is missing or
    /// empty; for example, code 599 with no entry shows "ErrorGroup599".
    /// </summary>
    private void OnGroupRequestError(int errCode, string leaderName, string playerName)
    {
        string key = "ErrorGroup"+errCode;
        _nameForSocialRequest.Remove(playerName);

        if (_localisationError.ContainsKey(key) && _localisationError[key] != string.Empty)
            GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(_localisationError[key], ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
        else
            GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(key, ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
    }

    /// <summary>
    /// Same lookup as group errors but with the "ErrorTravel" prefix and a popup; code 202 shows
    /// the localised ErrorTravel202 text if it is not empty.
    /// </summary>
    public void OnTravelError(int errCode)
    {
        string key = "ErrorTravel"+errCode;

        if (_localisationError.ContainsKey(key) && _localisationError[key] != string.Empty)
            GameFlow.HUDWindow.PopupMessage(_localisationError[key]);
        else
            GameFlow.HUDWindow.PopupMessage(key);
    }

    /// <summary>
    /// Ignores the local player. For a member shown in slots 1 to 3, it requests a fresh portrait,
    /// refreshes health, records the user id and marks them as in the room. The name tags for that
    /// user and the in-room count are updated whether or not a slot matched.
    /// </summary>
    private void OnGroupMemberJoinLevel(int userId, string charName)
    {
        // Check player
        if (GameGlobals.CharacterInfos.PlayerInfos.Character.Name.Equals(charName))
            return;

        for(int i=1; i < _partyMemberZone.Length; ++i)
        {
            if (_partyMemberZone[i].Name.Equals(charName))
            {
                RequestSnapShot(charName);
                _partyMemberZone[i].RefreshHealth();
                _partyMemberZone[i].SetUserId(userId);
                _partyMemberZone[i].SetInRoomStatus(true);
                break;
            }
        }

        GameFlow.RoomManager.UpdateTeamNameTags(userId);
        UpdateInRoomStatus();
    }

    /// <summary>
    /// Marks the member's slot as out of the room and recounts; the search starts at slot 0, but
    /// the local player is filtered out above.
    /// </summary>
    private void OnGroupMemberLeaveLevel(string charName)
    {
        // Check player
        if (GameGlobals.CharacterInfos.PlayerInfos.Character.Name.Equals(charName))
            return;

        for(int i=0; i < _partyMemberZone.Length; ++i)
        {
            if (_partyMemberZone[i].Name.Equals(charName))
            {
                _partyMemberZone[i].SetInRoomStatus(false);
                break;
            }
        }

        UpdateInRoomStatus();
    }

#endregion


    #region SELECT PLAYER METHODS

    /// <summary>
    /// False only when a slot other than 0 is selected but not selectable; a selected slot 0 or no
    /// selection at all counts as valid.
    /// </summary>
    public bool IsPlayerSelectedValid()
    {
        for(int i=0; i < _partyMemberZone.Length; ++i)
        {
            if (_partyMemberZone[i].IsSelected && 
                !_partyMemberZone[i].IsSelectable && 
                i!=0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Maps "1" to "4" onto slots 0 to 3; any other text is ignored.
    /// </summary>
    private void SelectPlayer(string msg)
    {
        switch (msg)
        {
            case "1":
                SelectPlayer(0);

                break;
            case "2":
                SelectPlayer(1);
                break;
            case "3":
                SelectPlayer(2);
                break;
            case "4":
                SelectPlayer(3);
                break;
            default:
                return;
        }
    }

    /// <summary>
    /// Clicking an already selected other slot deselects it; otherwise all selections are cleared
    /// and this slot is selected. Selecting slot 0 always re-selects rather than toggles, restarts
    /// the edge fade and opens the inspect menu, whose load callback fills in the player's name. An
    /// index outside 0 to 3 makes the array access throw.
    /// </summary>
    private void SelectPlayer(int playerIndex)
    {
        // Restores the edge alpha in case an earlier fade is still partway through.
        _partyMemberZone[0].FaceEdgeIcon.SetAlpha(1f);

        // Toggle it
        if (_partyMemberZone[playerIndex].IsSelected && playerIndex != 0)
        {
            _partyMemberZone[playerIndex].SetSelectStatus(false);
            return;
        }

        // Unset everyone
        for (int i = 0; i < _partyMemberZone.Length; ++i)
        {
            _partyMemberZone[i].SetSelectStatus(false);
        }
        
        _partyMemberZone[playerIndex].SetSelectStatus(true);

        // player zone, fade the edge
        if (playerIndex == 0)
        {
            _fadePlayerZoneEdge = true;
            _fadeTime = 0f;
            GameFlow.HUDWindow.MenuInstantiateDone += OnInspectMenuLoaded;
            GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.InspectMenu);
        }
    }

    /// <summary>
    /// Reacts only to the inspect menu's name, ignoring other menus, and points the inspect menu at
    /// the local player.
    /// </summary>
    private void OnInspectMenuLoaded(string menuToOpen, object data)
    {
        if (menuToOpen == GameFlow.HUDWindow.InspectMenu.MenuName )
        {
            UIInspectMenu inspectMenu = GameFlow.HUDWindow.InspectMenu.Menu.GetComponent<UIInspectMenu>();
            inspectMenu.SetInspectPlayer(GameGlobals.CharacterInfos.PlayerInfos.Character.Name);
        }        
    }


    #endregion

    #region ON DISABLE/QUIT

    void OnDisable()
    {
    }

    /// <summary>
    /// On quit, it unsubscribes from every event, sends a leave-group request and clears the global
    /// reference; OnDisable does none of this.
    /// </summary>
    void OnApplicationQuit()
    {
        RemoveDelegateListener();
        GameGlobals.GroupHandler.SendLeaveGroupRequest();
        GameFlow.PartyManager = null;
    }

    #endregion

    #region PRIVATE METHODS

    /// <summary>
    /// Subscribes the handlers to group, friend, player-spawn and travel events;
    /// RemoveDelegateListener must list the same pairs, or handlers stay attached.
    /// </summary>
    void AddDelegateListener()
    {
        GameGlobals.GroupHandler.OnDisbandGroup += OnDisbandGroup;
        GameGlobals.GroupHandler.OnGroupRequestError += OnGroupRequestError;
        GameGlobals.GroupHandler.OnJoinGroup += OnJoinGroup;
        GameGlobals.GroupHandler.OnKickPlayer += OnKickPlayer;
        GameGlobals.GroupHandler.OnLeaveGroup += OnLeaveGroup;
        GameGlobals.GroupHandler.OnLeaveGroupMember += OnLeaveGroupMember;
        GameGlobals.GroupHandler.OnPromotePlayer += OnPromotePlayer;
        GameGlobals.GroupHandler.OnPromoteGroupMember += OnPromoteGroupMember;
        GameGlobals.GroupHandler.OnKickGroupMember += OnKickGroupMember;
        GameGlobals.GroupHandler.OnGroupMemberJoinLevel += OnGroupMemberJoinLevel;
        GameGlobals.GroupHandler.OnGroupMemberLeaveLevel += OnGroupMemberLeaveLevel;
        GameGlobals.GroupHandler.OnNotJoiningGroup += OnNotJoiningGroup;

        GameFlow.PlayerInstantiated += PlayerInstantiated;

        GameGlobals.FriendsHandler.OnDeclineInvite += OnDeclineInvite;
        GameGlobals.FriendsHandler.OnAcceptInvite += OnAcceptInvite;
        GameGlobals.FriendsHandler.OnInteractionStatusChanged += OnInteractionStatusChanged;

        GameGlobals.ExtLevelEditor.OnTravelError += OnTravelError;
    }

    /// <summary>
    /// Recounts the members in the room once the player object exists.
    /// </summary>
    private void PlayerInstantiated(bool isIntantiated)
    {
        if (isIntantiated)
            UpdateInRoomStatus();
    }

    void RemoveDelegateListener()
    {
        GameGlobals.GroupHandler.OnDisbandGroup -= OnDisbandGroup;
        GameGlobals.GroupHandler.OnGroupRequestError -= OnGroupRequestError;
        GameGlobals.GroupHandler.OnJoinGroup -= OnJoinGroup;
        GameGlobals.GroupHandler.OnKickPlayer -= OnKickPlayer;
        GameGlobals.GroupHandler.OnLeaveGroup -= OnLeaveGroup;
        GameGlobals.GroupHandler.OnLeaveGroupMember -= OnLeaveGroupMember;
        GameGlobals.GroupHandler.OnPromotePlayer -= OnPromotePlayer;
        GameGlobals.GroupHandler.OnPromoteGroupMember -= OnPromoteGroupMember;
        GameGlobals.GroupHandler.OnKickGroupMember -= OnKickGroupMember;
        GameGlobals.GroupHandler.OnGroupMemberJoinLevel -= OnGroupMemberJoinLevel;
        GameGlobals.GroupHandler.OnGroupMemberLeaveLevel -= OnGroupMemberLeaveLevel;
        GameGlobals.GroupHandler.OnNotJoiningGroup -= OnNotJoiningGroup;
        
        GameFlow.PlayerInstantiated -= PlayerInstantiated;

        GameGlobals.FriendsHandler.OnDeclineInvite -= OnDeclineInvite;
        GameGlobals.ExtLevelEditor.OnTravelError -= OnTravelError;
        GameGlobals.FriendsHandler.OnAcceptInvite -= OnAcceptInvite;
        GameGlobals.FriendsHandler.OnInteractionStatusChanged -= OnInteractionStatusChanged;
    }

    /// <summary>
    /// Returns the slot number plus one for a displayed slot with this name that is already marked
    /// as in the room; slot 1 gives 2. A result of 0 means no such slot, and AddSnapShotRequest
    /// then drops the request. Also recounts the in-room members.
    /// </summary>
    private int GetZoneIndex(string characterName)
    {
        int index = 0;

        for(int i=0; i < _partyMemberZone.Length; ++i)
        {
            if (_partyMemberZone[i].IsDisplayed() && _partyMemberZone[i].Name.Equals(characterName) && _partyMemberZone[i].IsInRoom)
            {
                _partyMemberZone[i].SetInRoomStatus(true);
                index = i + 1;
                break;
            }
        }

        UpdateInRoomStatus();

        return index;
    }
    
    //Specific method for tags that don't have a CharacterId to give at start (no strategy available so far)
    public void CustomAddSnapShotRequest(string characterName, UnityEngine.GameObject visualObj, UnityEngine.Vector3 customCameraPosition)
    {
        _customSnapShotPosition = customCameraPosition;
        AddSnapShotRequest(characterName, visualObj, true);
    }

    public void AddSnapShotRequest(string characterName, UnityEngine.GameObject visualObj)
    {
        AddSnapShotRequest(characterName, visualObj, false);
    }

    /// <summary>
    /// Custom requests skip the slot lookup and keep index -1; ordinary ones with no matching slot
    /// (index 0) are dropped before any clone is made. The visual is cloned facing -90 degrees
    /// about Y, moved with all its children to layer 19, timestamped and queued, and its animation
    /// starts playing at once.
    /// </summary>
    private void AddSnapShotRequest(string characterName, UnityEngine.GameObject visualObj, bool customAddSnapShot)
    {
        int index = -1;

        if(!customAddSnapShot)
            index = GetZoneIndex(characterName);

        SnapShotRequest newRequest = new SnapShotRequest();

        if (index == 0)
            return;

        newRequest.clonedVisual = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(visualObj, 
            UnityEngine.Vector3.zero, 
            UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(0, -90, 0)));

        newRequest.clonedVisual.name = "SnapShot_" + newRequest.clonedVisual.name;            

        foreach(UnityEngine.Transform child in newRequest.clonedVisual.GetComponentsInChildren<UnityEngine.Transform>())
        {
            child.gameObject.layer = 19;
        }

        newRequest.Name = characterName;
        newRequest.timeStamp = UnityEngine.Time.time;
        newRequest.index = index;
        //isCustomRequest allows to check whether we're adding a custom request or a default one
        newRequest.isCustomRequest = visualObj.name == "CustomSnapshotRequest";
        _snapShotRequests.Add(newRequest);
        newRequest.clonedVisual.animation.Play();
    }

    /// <summary>
    /// Renders one portrait. The clone is parked at y = -9000 - 10 x index, so index 3 gives -9030
    /// and a custom request (-1) gives -8990, and the camera and lights are placed relative to that
    /// spot. For slot requests, a background clone takes the slot's background texture. The image
    /// is read back, masked to a circle and handed to the slot or, for index -1, to the HUD window.
    /// Then the camera, lights and target texture are restored and both clones are destroyed.
    /// </summary>
    private void TakeSnapShot(SnapShotRequest snapShotRequest)
    {
        // Entries without a name or clone are skipped; LateUpdate still removes them from the
        // queue.
        if(snapShotRequest.Name == null || snapShotRequest.clonedVisual == null)
        {
            return;
        }

        float posOffset = -9000 - 10 * snapShotRequest.index;
        UnityEngine.Vector3 newPos = new UnityEngine.Vector3(0, posOffset, 0);
        snapShotRequest.clonedVisual.transform.position = newPos;
        // Rotation and scale are reset so that every portrait is framed the same way.
        snapShotRequest.clonedVisual.transform.localRotation = UnityEngine.Quaternion.Euler(0,180,0);
        snapShotRequest.clonedVisual.transform.localScale = new UnityEngine.Vector3(1, 1, 1);

        // Both child paths used here and below must exist in the visual's hierarchy for these
        // scale and rotation resets.
        snapShotRequest.clonedVisual.transform.FindChild("Monkey_REF:Monkey1/Monkey_REF:joint_Char").localScale = new UnityEngine.Vector3(1, 1, 1);

        UnityEngine.Transform characterModel = snapShotRequest.clonedVisual.transform.FindChild("Monkey_REF:Monkey1");
        characterModel.localRotation = UnityEngine.Quaternion.Euler(0, 90, 0);
        characterModel.localScale = new UnityEngine.Vector3(1, 1, 1);

        UnityEngine.GameObject clonedBackground = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(Background);

        if (snapShotRequest.index != -1)
        {
            clonedBackground.layer = 19;
            // Subtracting (-1, -0.85, 1) offsets the background by +1 in X, +0.85 in Y and -1 in Z
            // from the clone; index 2 gives (1, -9019.15, -1).
            clonedBackground.transform.position = newPos - new UnityEngine.Vector3(-1f, -0.85f, 1f);
            clonedBackground.transform.Rotate(0, 0, 0);
            clonedBackground.transform.localScale = new UnityEngine.Vector3(1, 1, 1);

            UnityEngine.MeshRenderer bgMesh = clonedBackground.GetComponentInChildren<UnityEngine.MeshRenderer>();
            // The stored slot number maps back to array position index - 1.
            bgMesh.materials[0].mainTexture = _partyMemberZone[snapShotRequest.index - 1].Background;
        }

        if (_customizationCamera == null)
        {
            _customizationCamera = GameFlow.PaperDollCam;
        }

        if (_paperDollLights == null)
        {
            _paperDollLights = UnityEngine.GameObject.Find("PaperDollLights");
        }

        // Everything changed below is saved first and restored at the end of this method, because
        // the camera and lights come from shared objects.
        UnityEngine.RenderTexture originRenderTexture = _customizationCamera.targetTexture;
        UnityEngine.Vector3 oldCameraPos = _customizationCamera.transform.position;
        UnityEngine.Vector3 oldlightsPos = _paperDollLights.transform.position;
        
        // Slots whose snapshot window is less than 50 high get the camera at z 3 instead of 2.1
        // and, later, a 26-pixel margin; custom requests use _customSnapShotPosition offset by the
        // parking height.
        if(snapShotRequest.index != -1 && _partyMemberZone[snapShotRequest.index-1].UISnapshot.RenderWindow.WindowParams.height < 50f)
            _customizationCamera.transform.position = new UnityEngine.Vector3(0, posOffset + 0.8f, 3f);
        else if (snapShotRequest.index == -1)
            _customizationCamera.transform.position = new UnityEngine.Vector3(_customSnapShotPosition.x, posOffset + _customSnapShotPosition.y, _customSnapShotPosition.z);
        else
            _customizationCamera.transform.position = new UnityEngine.Vector3(0, posOffset + 0.8f, 2.1f);

        _paperDollLights.transform.position = new UnityEngine.Vector3(0, posOffset + 5f, 4f);

        UnityEngine.Color oldBackgroundColor = _customizationCamera.backgroundColor;

        UnityEngine.RenderTexture renderTexture;
        // Custom requests render into the camera's existing target; slot requests render into the
        // slot's first status texture, which must be a RenderTexture for the cast to succeed.
        if (snapShotRequest.index == -1)
        {
            renderTexture = _customizationCamera.targetTexture;
        }
        else
        {
            renderTexture = (UnityEngine.RenderTexture)_partyMemberZone[snapShotRequest.index - 1].PartyMemberStatusTextures[0];
        }

        _customizationCamera.targetTexture = renderTexture;
        _customizationCamera.RenderDontRestore();
        _customizationCamera.backgroundColor = oldBackgroundColor;

        // Create screenshot
        int margin = 0;
        // With a margin of 26, the screenshot is 102 x 102 pixels and reading starts 13 pixels in
        // from the lower-left; otherwise it is 128 x 128, read from the corner.
        if (snapShotRequest.index != -1 && _partyMemberZone[snapShotRequest.index - 1].UISnapshot.RenderWindow.WindowParams.height < 50f)
            margin = 26;

        int size = 128;
        UnityEngine.Texture2D screenshot = new UnityEngine.Texture2D(size - margin, size - margin);
        float marginOffset = margin/2f;
        screenshot.ReadPixels(new UnityEngine.Rect(marginOffset, marginOffset, size - marginOffset, size - marginOffset), 0, 0);
        screenshot.Apply();

        // Pixels farther than half the width from the centre become transparent, and the rest are
        // made opaque. For a width of 128, the centre is (64, 64) and the radius 64: pixel (0, 0)
        // gives 64² + 64² = 8192 > 4096 and is cleared, while (64, 10) gives 54² = 2916 and is
        // kept.
        for (int i = 0; i < screenshot.height; i++)
        {
            for (int j = 0; j < screenshot.width; j++)
            {
                int x = j - screenshot.width / 2;
                int y = i - screenshot.height / 2;
                if (x * x + y * y > (screenshot.width / 2f) * (screenshot.width / 2f))
                {
                    screenshot.SetPixel(j, i, UnityEngine.Color.clear);
                }
                else
                {
                    UnityEngine.Color color = screenshot.GetPixel(j, i);
                    color.a = 1;
                    screenshot.SetPixel(j, i, color);
                }
            }
        }
        // This second Apply uploads the masked pixels; the first one uploaded the raw read.
        screenshot.Apply();

        if (snapShotRequest.index == -1)
        {
            GameFlow.HUDWindow.CustomMonkeySnapShotTexture(screenshot);
        }
        else
        {
            _partyMemberZone[snapShotRequest.index - 1].UISnapshot.SetTexture(screenshot);
        }

        _customizationCamera.transform.position = oldCameraPos;
        _customizationCamera.targetTexture = originRenderTexture;
        _paperDollLights.transform.position = oldlightsPos;

        // Clears the in-progress flag that RequestSnapShot set on this slot.
        if (snapShotRequest.index != -1)
        {
            _partyMemberZone[snapShotRequest.index - 1].SetSnapShotInProgress(false);
        }

        // The queued clone is destroyed here, so each clone is rendered once.
        UnityEngine.Object.Destroy(snapShotRequest.clonedVisual);
        UnityEngine.Object.Destroy(clonedBackground);
    }

    /// <summary>
    /// Returns the first selected slot's user id, falling back to slot 0, the local player, when
    /// nothing is selected.
    /// </summary>
    public int GetSelectedUserId()
    {
        for (int i=0; i < _partyMemberZone.Length; ++i)
        {
            if (_partyMemberZone[i].IsSelected)
                return _partyMemberZone[i].UserId;
        }

        return _partyMemberZone[0].UserId;
    }

    public void ResetSelectedPlayer()
    {
        for (int i=0; i < _partyMemberZone.Length; ++i)
        {
            _partyMemberZone[i].SetSelectStatus(false);
        }
    }

    /// <summary>
    /// The index must be 0 to 3, or the array access throws.
    /// </summary>
    public string GetPlayerName(int index)
    {
        return _partyMemberZone[index].Name;
    }

    /// <summary>
    /// Matches by name with == and skips null slots, so it also works before Start has filled the
    /// array; returns null when no slot matches.
    /// </summary>
    public UIPartyMember GetUIPartyMember(string playerName)
    {
        foreach (UIPartyMember zone in _partyMemberZone)
        {
            if (zone != null && zone.Name == playerName)
            {
                return zone;
            }
        }

        return null;
    }

    /// <summary>
    /// Resolves the id to a name through the room manager, then defers to GetUIPartyMember.
    /// </summary>
    public UIPartyMember GetUIPartyMemberFromCharacterID(int CharacterID)
    {
        return GetUIPartyMember(GameFlow.RoomManager.GetCharacterNameFromCharacterID(CharacterID));
    }
    
    /// <summary>
    /// Unlike GetUIPartyMember, this loop calls Name.Equals on every slot, so all four slots must
    /// be present.
    /// </summary>
    public UIStatusEffectZone GetUIStatusEffectZone(string charName)
    {
        for (int i=0; i < _partyMemberZone.Length; ++i)
        {
            if (_partyMemberZone[i].Name.Equals(charName))
            {
                return _partyMemberZone[i].GetUIStatusEffectZone();
            }
        }

        return null;
    }

    /// <summary>
    /// Stops every status effect in all four slots, including the local player's.
    /// </summary>
    public void ResetStatusEffectZone()
    {
        for (int i=0; i < _partyMemberZone.Length; ++i)
        {
            UIStatusEffectZone statusEffectZone = _partyMemberZone[i].GetUIStatusEffectZone();
            statusEffectZone.StopAllStatusEffect();
        }
    }

    /// <summary>
    /// Counts the whole group, including the player; returns 1 whenever the player info, the group
    /// or its member map is missing.
    /// </summary>
    public int GetNbPartyMembers()
    {
        if (GameGlobals.CharacterInfos.PlayerInfos == null)
            return 1;

        CharacterData characterData = GameGlobals.CharacterInfos.PlayerInfos.Character;

        if (characterData.Group == null || characterData.Group.GetGroupMembers() == null)
            return 1;

        return characterData.Group.GetGroupMembers().Count;
    }

    /// <summary>
    /// Returns 1 with no level info or a solo group, without checking rooms; otherwise counts the
    /// group members that pass IsMemberInRoom, so a group of 3 with one member elsewhere gives 2.
    /// </summary>
    private int GetNbPartyMembersInRoom()
    {
        if (GameFlow.InfoLevel == null || GetNbPartyMembers() == 1)
            return 1;

        int nbInRoom = 0;

        Dictionary<string, GroupMember> groupmembers = GameGlobals.CharacterInfos.PlayerInfos.Character.Group.GetGroupMembers();
        foreach (GroupMember member in groupmembers.Values)
        {
            if (IsMemberInRoom(member))
                nbInRoom++;
        }

        return nbInRoom;
    }

    /// <summary>
    /// Returns null when the room manager knows no name for the id; otherwise looks the name up in
    /// the player's group, which must exist.
    /// </summary>
    public GroupMember GetMember(int characterId)
    {
        GroupMember foundMember = null;

        string characName = GameFlow.RoomManager.GetCharacterNameFromCharacterID(characterId);
        if (characName != null)
            foundMember = GameGlobals.CharacterInfos.PlayerInfos.Character.Group.GetGroupMemberByCharName(characName);

        return foundMember;
    }

    /// <summary>
    /// Requires both presence in the room by name and a recorded level name equal to the current
    /// level's; GameFlow.InfoLevel must be set.
    /// </summary>
    private bool IsMemberInRoom(GroupMember member)
    {
        return GameFlow.RoomManager.UserIsInRoom(member.CharacterName) && member.LevelName == GameFlow.InfoLevel.Name;
    }

    /// <summary>
    /// Shows the message on every slot with this user id, not just the first; empty slots hold id
    /// -1 after RefreshGroupHUD.
    /// </summary>
    public void QuickChatMessage(int userId, UnityEngine.Texture texture, int indexSound)
    {
        for(int i=0; i < _partyMemberZone.Length; ++i)
        {
            if (_partyMemberZone[i].UserId == userId)
            {
                _partyMemberZone[i].DisplayQuickChatMsg(texture, indexSound);
            }
        }
    }

    public void OnNotJoiningGroup(string declinerName, int status )
    {
        // Dropping the decliner's cooldown lets a new invite be sent at once; statuses other than
        // 2 and 3 all fall through to the declined message.
        _nameForSocialRequest.Remove(declinerName);

        switch (status)
        {
            case 2:
                GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(string.Format(_isBusyMsg, declinerName), ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK); //Is busy message
                break;
            case 3:
                GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(string.Format(_isDoNotDisturbMsg, declinerName), ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK); //Has DO NOT DISTURB ON
                break;
            default:
                GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(string.Format(_hasDeclinedMsg, declinerName), ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);     //Has declined
                break;
        }
    }

    /// <summary>
    /// Auto-declines with status 2 when the HUD reports the player busy for social interaction, and
    /// with status 3 when the busy status is active and the sender is not in the player's group.
    /// These are the same numbers OnNotJoiningGroup maps to the busy and do-not-disturb texts.
    /// Otherwise it opens an add-friend confirmation, where sender level "12" appears as the name
    /// followed by " (Level 12)", and remembers the sender.
    /// </summary>
    private void OnReceiveFriendInvitation(string senderCharName, string senderLevel)
    {
        CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
        bool isMemberInGroup = (character.Group != null && character.Group.GetGroupMembers().ContainsKey(senderCharName));

        if(GameFlow.HUDWindow.IsPlayerBusyForSocialInteraction())
        {
            GameGlobals.FriendsHandler.SendFriendInvitationResponse(senderCharName, false, 2);
            return;
        }

        if (character.IsInteractionActive(CharacterLightData.InteractionStatus.STATUS_BUSY) && (!isMemberInGroup))
        {
            GameGlobals.FriendsHandler.SendFriendInvitationResponse(senderCharName, false, 3);
            return;
        }
        
        string characterNamelvl = senderCharName + " (Level " + senderLevel + ")";

        GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.AddFriend, gameObject,
            string.Format(_addFriendConfirm, characterNamelvl), null, null);
        _senderInvitName = senderCharName;
    }

    /// <summary>
    /// Ignores declines that the player sent; for other declines, clears the cooldown and lets the
    /// toaster choose the text from the status.
    /// </summary>
    private void OnDeclineInvite(string decliner, int status)
    {
        if (GameGlobals.CharacterInfos.PlayerInfos.Character.Name.Equals(decliner))
            return;

        _nameForSocialRequest.Remove(decliner);

        GameFlow.HUDWindow.ToasterEventsProxy.OnFriendRequestDeclined(decliner, status);
    }

    /// <summary>
    /// Dictionary.Add throws if the name is already present, so callers should first get false from
    /// requestAlreadySendTo, which removes expired entries.
    /// </summary>
    public void addSocialRequest(string characterName)
    {
        _nameForSocialRequest.Add(characterName, UnityEngine.Time.time);
    }

    /// <summary>
    /// True while fewer than TIME_BETWEEN_REQUEST seconds have passed: a request logged at 100 s
    /// blocks until 120 s, and at 121 s the entry is removed and false is returned.
    /// </summary>
    public bool requestAlreadySendTo(string characterName)
    {
        if (_nameForSocialRequest.ContainsKey(characterName))
        {
            if(UnityEngine.Time.time - _nameForSocialRequest[characterName] < TIME_BETWEEN_REQUEST)
                return true;

            //We can send new request as TIME_BETWEEN_REQUEST has been reached
            _nameForSocialRequest.Remove(characterName);
        }
        return false;
    }

    /// <summary>
    /// Clears the cooldown using the name taken from the friend data, not the sender argument.
    /// </summary>
    private void OnAcceptInvite(string senderCharacName, FriendData friendData)
    {
        _nameForSocialRequest.Remove(friendData.GetCharacName());
    }

    /// <summary>
    /// Only a change to the local player's status rebuilds the slots, because RefreshGroupHUD shows
    /// only the player's own status.
    /// </summary>
    private void OnInteractionStatusChanged(string characterName, int interactionStatus)
    {
        if(characterName == GameGlobals.CharacterInfos.PlayerInfos.Character.Name)
            RefreshGroupHUD();
    }

    /// <summary>
    /// Skips null slots, so it can be called before Start fills the array.
    /// </summary>
    public void SetNewbZoneDisplay()
    {
        foreach (UIPartyMember character in _partyMemberZone)
        {
            if(character != null)
            {
                character.SetNewbZoneDisplay();
            }
        }
    }

    /// <summary>
    /// Sets the flag on every slot without a null check, so it must run after Start.
    /// </summary>
    public void SetCanTrade(bool canTrade)
    {
        foreach(UIPartyMember member in PartyMembers)
        {
            member.CanTrade = canTrade;
        }
    }

    public void SetGroupStateOverride(GroupState gs)
    {
        _groupState_Override = gs;
    }

    /// <summary>
    /// Checks in order: the override, missing player info (Alone), a missing group or member map
    /// (Alone), the leader name equal to the player's (GroupLeader), and otherwise Grouped.
    /// </summary>
    public GroupState GetGroupState()
    {
        if (_groupState_Override != GroupState.None)
            return _groupState_Override;

        if(GameGlobals.CharacterInfos.PlayerInfos == null)
           return GroupState.Alone;

        CharacterData characterData = GameGlobals.CharacterInfos.PlayerInfos.Character;

        if (characterData.Group == null || characterData.Group.GetGroupMembers() == null)
            return GroupState.Alone;

        if(characterData.Group.GetLeaderCharName().Equals(GameGlobals.CharacterInfos.PlayerInfos.Character.Name))
            return GroupState.GroupLeader;

        return GroupState.Grouped;
    }


    #region AUTO GROUP

    /// <summary>
    /// Per-frame auto-group work runs only while the auto-group object is active; it is called at
    /// the end of LateUpdate.
    /// </summary>
    private void UpdateAutoGroup()
    {
        if(_autoGroup.active)
            _autoGroup.UpdateAutoGroup();
    }

    #endregion

    #endregion
}
