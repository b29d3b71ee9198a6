/*
 * Runs the minigame tally HUD: it keeps one score row per party member, shows the race chrono and
 * the player's best time, and plays centre-screen messages with fades. Start builds the rows,
 * subscribes to the minigame handler's time and podium events, shifts the party window left and
 * hides other HUD parts; OnDestroy undoes each of these. Every frame, Update syncs the rows with
 * the current group and room, closes gaps in row positions and advances the chrono. It then
 * applies queued reorders at most once per ChangeFrequence seconds and times message removal.
 * StartRace resets timing and requests group best times once; RequestBestTime handles the reply
 * and unsubscribes itself.
 */
using UnityEngine;
using A2m.Server;
using System.Collections.Generic;

[AddComponentMenu("UI/HUD/Windows/Others/UITallyScreen")]
class UITallyScreen : MonoBehaviour
{
    /// <summary>
    /// Values 0 to 8 index the localised strings in _TolocaliseText in the same order. Values from
    /// Reward (9) up use MinigameMessageTextures at value minus 9, so NewBestTime (12) uses texture
    /// 3. EnumLenght is the count (13), used to size the per-message arrays.
    /// </summary>
    public enum MinigameMessage
    {
        ThirtySecondsLeft,
        TwentySecondsLeft,
        TenSecondsLeft,
        FiveSecondsLeft,
        FourSecondsLeft,
        ThreeSecondsLeft,
        TwoSecondsLeft,
        OneSecondsLeft,
        GameInProgress,
        Reward,
        Finished,
        TimesUp,
        NewBestTime,
        EnumLenght
    }
    #region Members
    /// <summary>
    /// Equals the value of Reward, the first message drawn as a texture instead of text.
    /// </summary>
    private const int MINIGAME_MESSAGE_TYPE_SEPARATOR = 9;
    public GameObject ScoreRowPrefab;
    public UIContainer TimerZone;
    public UILabel Chrono;
    public UILabel BestTime;
    public float ChangeFrequence = 1.0f;

    public UILabel MiddleScreenText;
    public UITransitionHandler TextTransition;
    public float TimeToDisplayMessageOnScreen = 2.0f;
    public Texture2D[] MinigameMessageTextures;
    /// <summary>
    /// Fade-in, fade-out and Y-offset arrays are all indexed by the message's enum value.
    /// </summary>
    public float[] MinigameMessageTimeFadingIn = new float[(int)MinigameMessage.EnumLenght];
    public float[] MinigameMessageTimeFadingOut = new float[(int)MinigameMessage.EnumLenght];
    public float[] MinigameMessageYOffset = new float[(int)MinigameMessage.EnumLenght];
    Dictionary<string, UITallyRowElement> _instanciatedRow;
    UIContainer _container;
    UIContainer _PartyZoneContainer;
    float _startTime;
    float _bestTime;
    float _endTime;
    bool _mainPlayerHasEnded = true;

    const string _bestTimeText = "UI_YOUR_BEST_TIME";
    /// <summary>
    /// Stays empty until localisation succeeds; Update keeps retrying while it is empty.
    /// </summary>
    string _bestTimeLocalisedText = string.Empty;
    /// <summary>
    /// Starting at -1 lets the first queued reorder run as soon as Time.time exceeds
    /// ChangeFrequence - 1.
    /// </summary>
    float _lastChange = -1.0f;
    /// <summary>
    /// Zero means the chrono is not flashing; any other value is a running accumulator that Update
    /// advances by Time.deltaTime.
    /// </summary>
    float _flashingTimer;
    bool _needToChangePosition;
    /// <summary>
    /// The label's original rectangle, captured in Start; ShowText restores it and centres textures
    /// against it.
    /// </summary>
    Rect _textLabelSize;
    bool _needToDisplayBestTimeMessage;
    List<string> _TolocaliseText = new List<string>() {
        "Minigame_30secondsLeft",
        "Minigame_20secondsLeft",
        "Minigame_10secondsLeft",
        "Minigame_5secondsLeft",            
        "Minigame_4secondsLeft",
        "Minigame_3secondsLeft",
        "Minigame_2secondsLeft",
        "Minigame_1secondsLeft",
        "Minigame_gameInProgress"
    };
    string[] _localisedTextForMiddleScreen;
    /// <summary>
    /// Messages in this list are not removed automatically after TimeToDisplayMessageOnScreen.
    /// </summary>
    List<MinigameMessage> _persistantMessage = new List<MinigameMessage> { MinigameMessage.GameInProgress };
    MinigameMessage messageShown;
    /// <summary>
    /// With MaxValue, Clock.time minus this is negative, so Update removes nothing before the first
    /// ShowText.
    /// </summary>
    float _messageShowTime = float.MaxValue;
    bool _localisationDone = false;
    bool _initializationDone = false;

    public bool ShouldDisplayTimerZone
    {
        get{return _shouldDisplayTimerZone;}
        // Only hiding happens here; showing is left to Update, which waits until the countdown is
        // gone.
        set{
            _shouldDisplayTimerZone = value;
            if(!_shouldDisplayTimerZone)
                TimerZone.SetDisplay(false);
        }
    }
    bool _shouldDisplayTimerZone;

    public float BestTimeResult{get{return _bestTime;}}
    
    public void Awake()
    {
        // Keeps the middle label hidden until ShowText is first called.
        MiddleScreenText.SetDisplay(false);
    }
    /// <summary>
    /// Use this for initialization
    /// </summary>
    public void Start()
    {
        // Captured before any ShowText changes the rectangle.
        _textLabelSize = MiddleScreenText.RenderWindow.WindowParams;
        _container = GetComponent<UIContainer>();
        

        _instanciatedRow = new Dictionary<string, UITallyRowElement>();
        _PartyZoneContainer = GameFlow.HUDWindow.GroupParty.gameObject.GetComponent<UIContainer>();

        // The local player's row is created first, so it gets position 0.
        GroupMember member = new GroupMember(GameGlobals.CharacterInfos.PlayerInfos.Character.Name,
                                GameGlobals.CharacterInfos.PlayerInfos.Character.getReputation(),
                                string.Empty,
                                string.Empty);
        CreateRowFromGroupMember(member);

        CreateOtherMembersRows();

        // Both handlers are removed in OnDestroy.
        GameGlobals.MinigameHandler.OnTimeReceived += OnTimeReceived;
        GameGlobals.MinigameHandler.OnStartPodium += OnStartPodium;

        // Moves the party window left by its own width; OnDestroy adds the width back, so the two
        // must stay paired.
        _PartyZoneContainer.RenderWindow.WindowParams.x -= _PartyZoneContainer.RenderWindow.WindowParams.width;
        GameFlow.PartyManager.SetCanTrade(false);

        GameFlow.HUDWindow.QuestTracker.CanDisplayOnScreen = false;
        GameFlow.HUDWindow.ObjectiveTracker.CanDisplayOnScreen = false;
        GameFlow.HUDWindow.ShowHotkeys(false);
        GameFlow.HUDWindow.BananaZone.SetDisplay(false);
        GameFlow.HUDWindow.ShowEventPopupIcon(false);
        GameFlow.HUDWindow.ObjectiveTracker.HideTracking(true);
        GameFlow.HUDWindow.ShowBecomeMemberButton(false);
        TimerZone.SetDisplay(false);
        LocaliseText();
        _initializationDone = true;
    }
    /// <summary>
    /// Sets the flag first, then fills the best-time label text and the middle-screen strings in
    /// _TolocaliseText order.
    /// </summary>
    void LocaliseText()
    {
        _localisationDone = true;
        GameGlobals.LocalizationHandler.GetUIText(_bestTimeText, out _bestTimeLocalisedText);
        GameGlobals.LocalizationHandler.GetUIText(_TolocaliseText, out _localisedTextForMiddleScreen); 
    }
    /// <summary>
    /// At podium start, any row that started but has not finished is ended at the current
    /// Clock.time.
    /// </summary>
    public void OnStartPodium(string gameObjectId, string rewards)
    {
        foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
        {
            if (item.Value.HasStartedMiniGame() && !item.Value.HasEndedMiniGame())
                item.Value.EndRace(true, Clock.time);
        }
    }
    /// <summary>
    /// Adds rows for every group member except the local player, whose row Start creates
    /// separately, then refreshes the container layout.
    /// </summary>
    void CreateOtherMembersRows()
    {
        if(GameGlobals.CharacterInfos.PlayerInfos.Character.Group != null)
        {
            foreach (KeyValuePair<string, GroupMember> item in GameGlobals.CharacterInfos.PlayerInfos.Character.Group.GetGroupMembers())
            {
                if(item.Value.CharacterName != GameGlobals.CharacterInfos.PlayerInfos.Character.Name )
                {
                    CreateRowFromGroupMember(item.Value);
                }
            }
        }
        _container.UpdateChilds();
    }
    /// <summary>
    /// Seeding with 0.01 instead of 0 makes Update start accumulating; passing false stops the
    /// flashing.
    /// </summary>
    public void SetFlashingTimer(bool Flashing)
    {
        _flashingTimer = Flashing? 0.01f : 0.0f;
    }
    public void Update()
    {
        // Runs Start here if the initialisation flag is still unset.
        if(!_initializationDone)
            Start();

        if(string.IsNullOrEmpty(_bestTimeLocalisedText))
        {
            GameGlobals.LocalizationHandler.GetUIText(_bestTimeText, out _bestTimeLocalisedText);
            // Refreshes the label only when it is already visible, so the retried text replaces
            // the empty prefix.
            if(BestTime.GetDisplay())
                BestTime.Content.text = _bestTimeLocalisedText + "\n" +  UITallyRowElement.FormatTime(_bestTime);
        }
        // deal with known and unknown players
        if(!_instanciatedRow.ContainsKey(GameGlobals.CharacterInfos.PlayerInfos.Character.Name))
        {
            CreateOtherMembersRows();
        }

        if(GameGlobals.CharacterInfos.PlayerInfos.Character.Group != null)
        {
            // New group members get a row placed at the next free index, Count - 1 after the add.
            foreach (KeyValuePair<string, GroupMember> item in GameGlobals.CharacterInfos.PlayerInfos.Character.Group.GetGroupMembers())
            {
                if(!_instanciatedRow.ContainsKey(item.Key))
                {
                    GroupMember gm = item.Value;
                    GameObject go = (GameObject)Instantiate(ScoreRowPrefab);
                    go.transform.parent = this.transform;
                    _instanciatedRow.Add(gm.CharacterName, go.GetComponent<UITallyRowElement>());
                    _instanciatedRow[gm.CharacterName].InitializeWithPartyMemberIndex(gm, _instanciatedRow.Count - 1);
                    _container.UpdateChilds();
                }
            }
        }
            

        // Keys are gathered first and removed afterwards, because a Dictionary cannot be changed
        // while it is being enumerated.
        List<string> shouldRemove = new List<string>();
        // With no group or a group of one, every row except the local player's is removed.
        if(GameGlobals.CharacterInfos.PlayerInfos.Character.Group == null || GameGlobals.CharacterInfos.PlayerInfos.Character.Group.GetGroupMembers().Count == 1)
        {
            foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
            {
                if(item.Key != GameGlobals.CharacterInfos.PlayerInfos.Character.Name)
                {
                    shouldRemove.Add(item.Key);
                }
            }
        }
            

        // Rows whose name is no longer in the group are also removed, without listing a key twice.
        if(GameGlobals.CharacterInfos.PlayerInfos.Character.Group != null)
        {
            foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
            {
                if(GameGlobals.CharacterInfos.PlayerInfos.Character.Group.GetGroupMemberByCharName(item.Key) == null && !shouldRemove.Contains(item.Key))
                {
                    shouldRemove.Add(item.Key);
                }
            }
        }
        foreach (string s in shouldRemove)
        {
            _container.RemoveChild(_instanciatedRow[s].GetComponent<UIBaseComponent>());
            Destroy(_instanciatedRow[s].gameObject);
            _instanciatedRow.Remove(s);
        }

        // Rows for users not in the room get LeaveLevel on every frame while they remain absent.
        foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
        {
            if(!GameFlow.RoomManager.UserIsInRoom(item.Key))
                item.Value.LeaveLevel();
        }

        // Closes gaps in positions after removals. Each pass sorts the positions and stops at the
        // first missing index, numb, then moves every row above it down by one. For example,
        // {0,2,3} gives numb 1, so the rows at 2 and 3 move to 1 and 2, and the next pass finds
        // 0,1,2 contiguous and ends.
        if(shouldRemove.Count > 0 )
        {
            bool needAnother = false;
            do
            {

                needAnother = false;
                int numb = 0;

                List<int> indexes = new List<int>();
                foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
                {
                    indexes.Add(item.Value.Position);
                }
                indexes.Sort();
                foreach (int i in indexes)
                {
                    if(i != numb)
                    {
                        needAnother = true;
                        break;
                    }
                    numb++;
                }
                if(needAnother)
                {
                    foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
                    {
                        if(item.Value.Position > numb)
                        {
                            item.Value.UpdateToPosition(item.Value.Position - 1);
                            _needToChangePosition = true;
                        }
                    }
                }
            } while (needAnother);
        }
        if(ShouldDisplayTimerZone)
        {
            // While running, the chrono shows time elapsed since StartRace; after the player ends,
            // it shows the received end time.
            if(!_mainPlayerHasEnded)
            {
                Chrono.Content.text = UITallyRowElement.FormatTime(Clock.time - _startTime);
            }
            else{Chrono.Content.text = UITallyRowElement.FormatTime(_endTime);}
            if(!GameFlow.HUDWindow.Countdown.IsDisplayed())
                TimerZone.SetDisplay(true);
            // The chrono is hidden while the accumulator modulo 0.6 is below 0.25 and visible for
            // the rest of the cycle. For example, 0.1 is hidden and 0.4 is shown.
            if(_flashingTimer != 0)
            {
                _flashingTimer += Time.deltaTime;
                Chrono.SetDisplay(!(_flashingTimer%0.6f < 0.25f));
            }
            else if(!Chrono.GetDisplay())
                Chrono.SetDisplay(true);
        }
        // Reorders queued by UpdateToPosition are animated here, throttled to once per
        // ChangeFrequence seconds of Time.time.
        if(Time.time - _lastChange > ChangeFrequence && _needToChangePosition)
        {
            foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
            {
                item.Value.MoveToPosition();
            }
            _lastChange = Time.time;
            _needToChangePosition = false;
        }
        // Uses Clock.time because ShowText records _messageShowTime from Clock.time.
        if(MiddleScreenText.GetDisplay() && Clock.time - _messageShowTime > TimeToDisplayMessageOnScreen && !_persistantMessage.Contains(messageShown))
        {
            RemoveText();
        }
        // After the Finished message fades (hidden or alpha below 0.1), NewBestTime is shown.
        // Since ShowText then changes messageShown, this happens once.
        if(!MiddleScreenText.GetDisplay() || MiddleScreenText.GetAlpha() < 0.1f)
        {
            // has finished Fading Out
            if(messageShown == MinigameMessage.Finished && _needToDisplayBestTimeMessage)
            {
                ShowText(MinigameMessage.NewBestTime);
            }
        }
    }

    /// <summary>
    /// If the id is the local player's, every row receives EndRace with the flag true only for the
    /// local player's row, and the end time is recorded. Otherwise, only the row whose name maps to
    /// that id ends with the flag true.
    /// </summary>
    public void OnTimeReceived(string gameObjectId, int characterId, float time)
    {
        foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
        {
            if (GameGlobals.CharacterInfos.PlayerInfos.Character.CharacterId == characterId)
            {
                item.Value.EndRace(item.Key == GameGlobals.CharacterInfos.PlayerInfos.Character.Name, time);
                _mainPlayerHasEnded = true;
                _endTime = time;

                // A zero _bestTime means no previous best, so any finish counts as a new record.
                if (_endTime < _bestTime || _bestTime == 0)
                {
                    _needToDisplayBestTimeMessage = true;
                }
            }
            else if (GameFlow.RoomManager.GetCharacterIDFromCharacterName(item.Key) == characterId)
            {
                item.Value.EndRace(true, time);
            }
        }

        // Once the local player has ended, including through an earlier call, every row is
        // notified on each received time.
        if (_mainPlayerHasEnded == true)
        {
            foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
            {
                item.Value.MainPlayerHasEnded();
            }
        }
    }

    public void ShowBestTimes(float StarsWaitRatio)
    {
        foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
        {
            item.Value.ShowBestTimeAndStars(StarsWaitRatio);
        }
    }

    /// <summary>
    /// Callers must pass a name that is not already a key, since Dictionary.Add throws on
    /// duplicates. The new row's index is Count - 1 after adding, so the first row gets 0.
    /// </summary>
    void CreateRowFromGroupMember(GroupMember member)
    {
        GameObject go = (GameObject)Instantiate(ScoreRowPrefab);
        go.transform.parent = this.transform;
        _instanciatedRow.Add(member.CharacterName, go.GetComponent<UITallyRowElement>());
        _instanciatedRow[member.CharacterName].InitializeWithPartyMemberIndex(member, _instanciatedRow.Count - 1);
        _container.UpdateChilds();
    }
    public void OnDestroy()
    {
        GameGlobals.MinigameHandler.OnTimeReceived -= OnTimeReceived;
        GameGlobals.MinigameHandler.OnStartPodium -= OnStartPodium;
        _PartyZoneContainer.RenderWindow.WindowParams.x += _PartyZoneContainer.RenderWindow.WindowParams.width;

        // PartyManager and HUDWindow are checked for null here because they may already be gone
        // during teardown.
        if(GameFlow.PartyManager != null)
            GameFlow.PartyManager.SetCanTrade(true);
        if(GameFlow.HUDWindow != null)
        {
            GameFlow.HUDWindow.QuestTracker.CanDisplayOnScreen = true;
            GameFlow.HUDWindow.ObjectiveTracker.CanDisplayOnScreen = true;
            GameFlow.HUDWindow.ShowHotkeys(true);
            GameFlow.HUDWindow.BananaZone.SetDisplay(true);
            GameFlow.HUDWindow.ShowEventPopupIcon(true);
            GameFlow.HUDWindow.ObjectiveTracker.HideTracking(false);
            GameFlow.HUDWindow.ShowBecomeMemberButton(true);
        }
    }

    public void StartRace(float startTime, TriggerRace triggerRace)
    {
        foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
        {
            item.Value.StartRace(startTime, triggerRace);
        }
        // Setting _mainPlayerHasEnded to false makes Update show a running chrono. The best-time
        // label stays hidden until RequestBestTime reports a value above zero.
        ShouldDisplayTimerZone = true;
        _startTime = startTime;
        _bestTime = 0;
        BestTime.SetDisplay(false);
        // Subscribes before sending the request so the reply is not missed; RequestBestTime
        // unsubscribes on receipt, making it one-shot per race.
        GameGlobals.MinigameHandler.OnBestResultForGroup += RequestBestTime;
        GameGlobals.MinigameHandler.SendGetBestResultForGroup();
        _mainPlayerHasEnded = false;
        RemoveText();
    }
    void RequestBestTime(System.Collections.Generic.Dictionary<string, float> results)
    {
        // Results are keyed by the name of each character's room game object, so only players
        // present in the room can be matched.
        GameGlobals.MinigameHandler.OnBestResultForGroup -= RequestBestTime;
        foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
        {
            if(GameFlow.RoomManager.UserIsInRoom(item.Value.Player.CharacterName))
            {
                string go = GameFlow.RoomManager.GetGameObjectFromCharacterName(item.Value.Player.CharacterName).name;
                if(results.ContainsKey(go))
                {
                    item.Value.ReceivedBestTime = results[go];
                    if(item.Value.Player.CharacterName == GameGlobals.CharacterInfos.PlayerInfos.Character.Name)
                        _bestTime = results[go];
                }
            }
        }
        // Zero means no recorded best, and in that case the label stays hidden.
        BestTime.SetDisplay(_bestTime > 0);
        BestTime.Content.text = _bestTimeLocalisedText + "\n" + UITallyRowElement.FormatTime(_bestTime);
    }
    public void Restart()
    {
        _startTime = 0;
        _needToDisplayBestTimeMessage = false;
        // Throws if the local player has no row. The position is read before the loop so a row at
        // 0 can be swapped into it.
        int playerposition = _instanciatedRow[GameGlobals.CharacterInfos.PlayerInfos.Character.Name].Position;
        foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
        {
            item.Value.Reset();
            // Any other row at position 0 swaps with the local player, so the player always starts
            // at the top after a restart.
            if(item.Value.Position == 0 && item.Key != GameGlobals.CharacterInfos.PlayerInfos.Character.Name)
            {
                item.Value.UpdateToPosition(playerposition);
                _instanciatedRow[GameGlobals.CharacterInfos.PlayerInfos.Character.Name].UpdateToPosition(0);
                _instanciatedRow[GameGlobals.CharacterInfos.PlayerInfos.Character.Name].MoveToPosition();
            }
            item.Value.MoveToPosition();
        }
        RemoveText();
    }
    public void ShowProgress()
    {
        foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
        {
            item.Value.ShowProgression();
        }
    }
    /// <summary>
    /// Swaps positions: the row currently at the target takes the moving row's old position. For
    /// example, A at 0 and B at 2, with B sent to 0, gives A at 2 and B at 0. If no row holds the
    /// target, only the mover changes; if no row matches the id, nothing changes.
    /// </summary>
    public void SetPositionOfPlayer(int characterId, int position)
    {
        string gameObjectId = string.Empty;
        foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
        {
            if (item.Value.Position == position)
            {
                gameObjectId = item.Key;
                break;
            }
        }
        foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
        {
            if (GameFlow.RoomManager.GetCharacterIDFromCharacterName(item.Key) == characterId)
            {
                if (gameObjectId != string.Empty)
                {
                    _instanciatedRow[gameObjectId].UpdateToPosition(item.Value.Position);
                }
                item.Value.UpdateToPosition(position);
                _needToChangePosition = true;
                break;
            }
        }
    }
    /// <summary>
    /// Goes through the id-based overload, so an unknown name is simply ignored.
    /// </summary>
    public void SetPositionOfPlayer(string CharacterName, int position)
    {
        SetPositionOfPlayer(GameFlow.RoomManager.GetCharacterIDFromCharacterName(CharacterName), position);
    }
    public void SetProgressToCharacter(int characterId, string ProgressText)
    {
        foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
        {
            if (GameFlow.RoomManager.GetCharacterIDFromCharacterName(item.Key) == characterId)
            {
                item.Value.SetProgressionText(ProgressText);
                break;
            }
        }
    }
    /// <summary>
    /// Unlike the id overload, this throws if no row exists for the name.
    /// </summary>
    public void SetProgressToCharacter(string CharacterName, string ProgressText)
    {
        _instanciatedRow[CharacterName].SetProgressionText(ProgressText);
    }
    public void SetDebugTextForPlayer(int characterId, string DebugText)
    {
        foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
        {
            if (GameFlow.RoomManager.GetCharacterIDFromCharacterName(item.Key) == characterId)
            {
                item.Value.SetDebugText(DebugText);
                break;
            }
        }
    }
    public void SetDebugTextForPlayer(string CharacterName, string DebugText)
    {
        _instanciatedRow[CharacterName].SetDebugText(DebugText);
    }
    /// <summary>
    /// Every row receives the type; only TimeBattle also turns on progression display.
    /// </summary>
    public void SetMinigameType(MinigameType type)
    {
        foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
        {
            item.Value.MiniGameType = type;
        }
        switch (type)
        {
            case MinigameType.TimeBattle:
                {
                    ShowProgress();
                    break;
                }

        }
    }
    public void ShowText(MinigameMessage message)
    {        
        // Restores the original rectangle first, so texture sizes and offsets from earlier
        // messages do not accumulate.
        MiddleScreenText.RenderWindow.WindowParams = _textLabelSize;
        MiddleScreenText.RenderWindow.WindowParams.y -= MinigameMessageYOffset[(int)messageShown];

        // Strings are fetched lazily here if Start has not localised them yet.
        if(!_localisationDone)
            LocaliseText();
        
        _messageShowTime = Clock.time;
        TextTransition.Duration = MinigameMessageTimeFadingIn[(int)message];
        messageShown = message;
 
        // GameInProgress is shown as a five-second HUD popup instead of in the middle label.
        // RemoveText closes that popup.
        if (message == MinigameMessage.GameInProgress)
        {
            GameFlow.HUDWindow.PopupMessage(_localisedTextForMiddleScreen[(int)message], 5f, null);
        }
        // WARNING the order of the Ilocalised String List must be the same as the messageType enum Numbering.....
        else if (message < (MinigameMessage)MINIGAME_MESSAGE_TYPE_SEPARATOR)
        {
            MiddleScreenText.Content.text = _localisedTextForMiddleScreen[(int)message];
            MiddleScreenText.Style.normal.background = null;
        }            
        else
        {
            MiddleScreenText.Content.text = string.Empty;
            // Texture messages clear the text and size the label to the texture, then centre it in
            // the original rectangle. For example, x 100 and width 400 with a 200-wide texture
            // gives x = 100 + 200 - 100 = 200.
            MiddleScreenText.Style.normal.background = MinigameMessageTextures[(int)message - MINIGAME_MESSAGE_TYPE_SEPARATOR];
            MiddleScreenText.RenderWindow.WindowParams.height = MinigameMessageTextures[(int)message - MINIGAME_MESSAGE_TYPE_SEPARATOR].height;
            MiddleScreenText.RenderWindow.WindowParams.width = MinigameMessageTextures[(int)message - MINIGAME_MESSAGE_TYPE_SEPARATOR].width;
            MiddleScreenText.RenderWindow.WindowParams.x = _textLabelSize.x + _textLabelSize.width / 2f - (MiddleScreenText.RenderWindow.WindowParams.width / 2f);
            MiddleScreenText.RenderWindow.WindowParams.y = _textLabelSize.y + _textLabelSize.height / 2f - (MiddleScreenText.RenderWindow.WindowParams.height / 2f) + MinigameMessageYOffset[(int)messageShown];
        }
        TextTransition.SetTransition(true);
        MiddleScreenText.SetDisplay(true);
    }
    /// <summary>
    /// Starts a fade-out timed for the current message without hiding the label; Update treats
    /// alpha below 0.1 as faded out.
    /// </summary>
    public void RemoveText()
    {
        TextTransition.Duration = MinigameMessageTimeFadingOut[(int)messageShown];
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.PopupMsg);
        TextTransition.SetTransition(false);        
    }
    public void ShowMainPlayerAtTop()
    {
        if(_instanciatedRow != null)
        {
            if(Debug.isDebugBuild)
                Debug.Log("Setting mainplyaer at top !");

            UITallyRowElement LeadingRow = null;
            UITallyRowElement PlayerRow = null;
            foreach (KeyValuePair<string, UITallyRowElement> item in _instanciatedRow)
            {
                if(item.Value.Position == 0)
                    LeadingRow = item.Value;
                if(item.Value.Player.CharacterName == GameGlobals.CharacterInfos.PlayerInfos.Character.Name)
                    PlayerRow = item.Value;
            }
            // Swaps the row at 0 with the player's row only when both exist and the player is not
            // already first.
            if( PlayerRow != null 
               && LeadingRow != null 
               && PlayerRow.Position != 0
               && LeadingRow != PlayerRow)
            {
                LeadingRow.UpdateToPosition(PlayerRow.Position );
                PlayerRow.UpdateToPosition( 0 );
            }
        }
        // Set even when no rows exist; Update applies the move on its next throttled reorder.
        _needToChangePosition = true;
    }
    #endregion

}
