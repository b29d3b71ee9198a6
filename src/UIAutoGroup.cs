using System;

/// <summary>
/// Keeps track of minigame auto-group queue state and routes play requests either to solo fast
/// travel or to a group search.
/// </summary>
public class UIAutoGroup
{
    public enum AutoGroupState
    {
        None = 0,
        Leave,
        Queued,
        Ready,
    }

    public bool active;             // if we are auto grouping
    public string leaderName;
    public int estimatedTime;

    private UIParty _uiParty = null;
    private UIAutoGroupGamesHudIcon _autoGroupGamesHudIcon = null;
    private UIAutoGroupGamesMenu _autoGroupGamesMenu = null;
    private TimeSpan _waitingTime;
    private DateTime _beginTime;
    private DateTime _targetTime;
    private string _gameName = null;
    private AutoGroupState _curAutoGroupState;
    private int _secondsleft;

    public UIAutoGroup(UIParty party)
    {
        if( party != null )
        {
            _uiParty = party;
        }
        else
        {
            // With no party given, the global party manager is used.
            _uiParty = GameFlow.PartyManager;
        }
        
        InitAutoGroup();
    }
    
    public string GameName
    {
        get { return _gameName; }
    }

    public AutoGroupState CurrentAutoGroupState
    {
        get { return _curAutoGroupState; }
    }

    /// <summary>
    /// Initializes the autogroup.
    /// </summary>
    private void InitAutoGroup()
    {
        active = false;
        _curAutoGroupState = AutoGroupState.None;

        // setup the delegates
        GameGlobals.GroupHandler.OnQueueGroupByGameName += OnQueueGroupByGameName;
        GameGlobals.GroupHandler.OnFoundGroupByGameName += OnFoundGroupByGameName;
        GameGlobals.GroupHandler.OnJoinGameAsGroup += OnJoinGameAsGroup;        
    }

    public void UpdateAutoGroup()
    {
        if (active)
        {
            UpdateEstimatedTime();
            RefreshAutoGroup();
        }
    }

    /// <summary>
    /// Sets the state of the auto-group queuing.
    /// </summary>
    /// <param name="state">
    /// The state.
    /// </param>
    public void SetAutoGroupStatus(AutoGroupState state)
    {
        _curAutoGroupState = state;
        
        // find the game hud icon
        if (_autoGroupGamesHudIcon == null)
        {
            UnityEngine.GameObject autoIcon =
                ((UnityEngine.Transform)GameFlow.HUDWindow.GroupParty.transform.FindChild("AutoGroupGames")).gameObject;
            _autoGroupGamesHudIcon = autoIcon.GetComponent<UIAutoGroupGamesHudIcon>();
            if(_autoGroupGamesHudIcon == null)
            {
                return;
            }
        }
       
        // now based on this display the necessary information
        active = true;
        bool show = false;
        switch (state)
        {
            case AutoGroupState.Queued:
                show = true;                
                break;
            case AutoGroupState.Ready:
                show = true;                                
                break;
            case AutoGroupState.Leave:
            default:
                show = false;     
                break;
        }   
        _autoGroupGamesHudIcon.ShowIcon(show, string.Empty);
    }
    
    private void RefreshAutoGroup()
    {

    }

    /// <summary>
    /// Sets the estimated time.
    /// </summary>
    /// <param name="msecs">
    /// The msecs.
    /// </param>
    public void SetEstimatedTime(int msecs)
    {
        if( msecs >= 0 )
        {
            _beginTime = System.DateTime.Now;
            _targetTime = _beginTime.AddMilliseconds(msecs);
        }

        UpdateEstimatedTime();
    }

    /// <summary>
    /// Updates the estimated time.
    /// </summary>
    public void UpdateEstimatedTime()
    {
        System.DateTime curTime = DateTime.Now;

        TimeSpan dif = curTime - _beginTime;
        // Compares the remaining seconds with the elapsed seconds, so the remaining time is
        // recomputed only when the two differ.
        if(_secondsleft == (int)(dif.TotalMilliseconds / 1000) )
        {
            // no update necessary
            return;
        }

        _waitingTime = _targetTime - curTime;
        _secondsleft = (int)(_waitingTime.TotalMilliseconds / 1000);
    }

    /// <summary>
    /// Prints at least two digits for both minutes and seconds; for 65 s this gives "01:05". A
    /// negative remainder yields text such as "0-1".
    /// </summary>
    public string GetEstimatedTimeRemainingText()
    {
        string minText = (_secondsleft / 60 ).ToString();
        if (minText.Length < 2)
        {
            minText = "0" + minText;
        }
        string secText = (_secondsleft % 60 ).ToString();
        if (secText.Length < 2)
        {
            secText = "0" + secText;
        }

        return minText + ":" + secText;
    }

    /// <summary>
    /// Sets the name of the game that we are auto grouping for.
    /// </summary>
    /// <param name="gameName">
    /// The game name.
    /// </param>
    public void SetGameName(string gameName)
    {
        _gameName = gameName;
    }

    /// <summary>
    /// Matches both the spaced and the unspaced spelling of each game name; any other name gives
    /// -1, which means no fast travel.
    /// </summary>
    public int GetGameID(string gameType, string gameName)
    {
        if(_uiParty == null)
        {
            _uiParty = GameFlow.PartyManager;
        }
        UIParty.GroupState state =  _uiParty.GetGroupState();

        int gameID = -1;
        switch (gameName)
        {
            case "TorchFrenzy":
            case "Torch Frenzy":
                 gameID = 102018;
                break;
            case "TempleRun":
            case "Temple Run":
            case "WarriorRun":
            case "Warrior Run":
                gameID = 102021;
                break;
            default:
                gameID = -1;
                break;
        }
        return gameID;
    }

    /// <summary>
    /// Plays the game, or searches for other players
    /// </summary>
    /// <param name="gameType">
    /// The game type.
    /// </param>
    /// <param name="gameName">
    /// The game name.
    /// </param>
    public void PlayGame(string gameType, string gameName)
    {
        if (GameFlow.HUDWindow.AutoGroupGamesMenu != null && null == _autoGroupGamesMenu)
        {
            _autoGroupGamesMenu = GameFlow.HUDWindow.AutoGroupGamesMenu.Menu.GetComponent<UIAutoGroupGamesMenu>();
        }
		
		// "PARENT_MENU" keeps the previously set game name.
		if (gameName != "PARENT_MENU")
		{
        	SetGameName(gameName);
		}
        int gameID = GetGameID(gameType, GameName);
        int miniHubID = GameFlow.WorldGraph.LevelIDFromName("LV_CRS_MiniHub");
        
        bool groupLeader = false;
        if(_uiParty.GetGroupState() == UIParty.GroupState.GroupLeader)
        {
            groupLeader = true;
        }
               
        UIParty.GroupState state = _uiParty.GetGroupState();

        if (gameType.Equals("Alone"))
        {
            switch (state)
            {
                case UIParty.GroupState.Alone:
                    // Fast travel happens only for a known game, but the menu closes either way.
                    if(gameID > 0)
                    {
                        GameGlobals.ExtLevelEditor.FastTravelFromAutogrouping(GameName, miniHubID, gameID, true, groupLeader);
                    }               
					GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.AutoGroupGamesMenu);
                    break;
                // A grouped member who is not leader must leave the group first, so the menu stays
                // open.
                case UIParty.GroupState.Grouped:                    
                    _autoGroupGamesMenu.ShowLeaveGroupPlay();
                    return;                    
                case UIParty.GroupState.GroupLeader:
                    if(gameID > 0)
                    {
                        GameGlobals.ExtLevelEditor.FastTravelFromAutogrouping(GameName, miniHubID, gameID, true, groupLeader);
                    }                  
					GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.AutoGroupGamesMenu);
                    break;
                default:
                    if(gameID > 0)
                    {
                        GameGlobals.ExtLevelEditor.FastTravelFromAutogrouping(GameName, miniHubID, gameID, true, groupLeader);
                    }
                    GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.AutoGroupGamesMenu);
                    break;
            }

            
        }
        else
        {
            // Only a leader or a player who is not grouped may start a group search.
            if(!groupLeader && state == UIParty.GroupState.Grouped)
            {
                _autoGroupGamesMenu.ShowLeaveGroupFindPlayers();
                return;
            }

            // play as a group
            if (UnityEngine.Debug.isDebugBuild)
            {
                UnityEngine.Debug.Log("Entering games as group " + gameType + " game selected = " + GameName);
            }
            GameGlobals.GroupHandler.SendFindGroupByGameNameRequest(GameName, true);
			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.AutoGroupGamesMenu);
        }        
    }

    /// <summary>
    /// Leaves the auto group queue and plays game.
    /// </summary>
    /// <param name="gameType">
    /// Type of the game.
    /// </param>
    /// <param name="gameName">
    /// Name of the game.
    /// </param>
    public void LeaveAutoGroupQueueAndPlayGame(string gameType, string gameName)
    {
        // Forcing the state to Alone lets PlayGame take the solo path although the leave request
        // is still pending.
        _uiParty.SetGroupStateOverride(UIParty.GroupState.Alone);
        SetGameName (gameName);
        LeaveAutoGroupQueue(gameType);
        PlayGame(gameType, gameName);       
    }

    /// <summary>
    /// Leaves the auto group queue.
    /// </summary>
    /// <param name="GameType">
    /// Type of the game.
    /// </param>
    public void LeaveAutoGroupQueue(string GameType)
    {
        GameGlobals.GroupHandler.SendLeaveGroupRequest();
    }

    /// <summary>
    /// Sends a requeue for auto grouping request to the new server and sends a leave
    /// to the old group server.
    /// </summary>
    /// <param name="GameType">
    /// Type of the game.
    /// </param>
    public void RequeueAutoGroup(string GameType)
    {
        // send out the requeue
        GameGlobals.GroupHandler.SendLeaveGroupRequest();
        // The leave request goes out before the new find request for the same game name.
        GameGlobals.GroupHandler.SendFindGroupByGameNameRequest(GameName, true);
        GameGlobals.ExtLevelEditor.LeaveAutogroupingQueue(GameName);
       
    }

    /// <summary>
    /// the callback for when we succesfully queue for a group based on the game name
    /// </summary>
    /// <param name="gameName">
    /// The game name.
    /// </param>
    /// <param name="timeleft">
    /// Timeleft.
    /// </param>
    public void OnQueueGroupByGameName(string gameName, int timeleft, bool joinAsGroup)
    {
        SetGameName(gameName);       
        SetAutoGroupStatus(AutoGroupState.Queued);
        if (_autoGroupGamesHudIcon != null)
        {
            _autoGroupGamesHudIcon.ShowWaitingMenu(timeleft, gameName);
        }
        if (GameFlow.HUDWindow.AutoGroupGamesMenu.Menu != null)
        {
            if (_autoGroupGamesMenu == null)
            {
                _autoGroupGamesMenu = GameFlow.HUDWindow.AutoGroupGamesMenu.Menu.GetComponent<UIAutoGroupGamesMenu>();
            }
            if (_autoGroupGamesMenu)
            {
                _autoGroupGamesMenu.HideAllMenus();
            }
        }
    }

    /// <summary>
    /// the callback for when we succesfully find a group based on the game name
    /// </summary>
    /// <param name="gameName">
    /// The game name.
    /// </param>
    /// <param name="timeleft">
    /// Timeleft.
    /// </param>
    /// <param name="joinAsGroup">
    /// Join as group.
    /// </param>
    private void OnFoundGroupByGameName(string gameName, int timeleft, bool joinAsGroup)
    {
        SetGameName(gameName);        
        SetAutoGroupStatus(AutoGroupState.Ready);
        if (_autoGroupGamesHudIcon != null)
        {
            _autoGroupGamesHudIcon.ShowMatchFoundMenu();
        }
        if (GameFlow.HUDWindow.AutoGroupGamesMenu.Menu != null)
        {
            if (UnityEngine.Debug.isDebugBuild)
            {
                UnityEngine.Debug.Log("Got Group! " + gameName + " joinAsGroup " + joinAsGroup);
            }
            if (_autoGroupGamesMenu == null)
            {
                _autoGroupGamesMenu = GameFlow.HUDWindow.AutoGroupGamesMenu.Menu.GetComponent<UIAutoGroupGamesMenu>();
            }
            if (_autoGroupGamesMenu)
            {
                _autoGroupGamesMenu.ShowMatchFoundMenu();
            }
        }
    }

    private void OnJoinGameAsGroup(string gameName)
    {
        SetGameName(gameName);
        GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.AutoGroupGamesMenu);
        if (_autoGroupGamesMenu == null)
        {
            _autoGroupGamesMenu = GameFlow.HUDWindow.AutoGroupGamesMenu.Menu.GetComponent<UIAutoGroupGamesMenu>();
        }       
        _autoGroupGamesMenu.ShowJoinGroupPlay();
    }
}
