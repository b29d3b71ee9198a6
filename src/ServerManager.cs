/*
 * Connects the game's startup login, shard host changes and level loading to the server client's
 * events. Awake caches the global connection objects, and Start subscribes to their events, then
 * runs DoStart. DoStart either auto-logs in or moves on to the next scene. The avatar editor loads
 * only after both login completion and the character list have arrived. A host change runs through
 * the nested ChangeHostFSM: log out, wait for the disconnect, call ShardLogin, then wait for the
 * login event. A level start goes from OnStartLevel through StartLoadPlayLevel and LoadPlayLevel
 * to OnLevelDownloaded, which opens the scene. Server events are queued and are dispatched only
 * from FixedUpdate.
 */
#region using
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using A2m.Server;
using A2m.Tunnel;
using System.Reflection;
using System.Globalization;
using System.Linq;
using UnityEngine;

using Hashtable = SmartFoxClientAPI.Data.Hashtable;
#endregion

public class ServerManager : MonoBehaviour
{
    public const string ADS_PREFAB_NAME = "Event_Ads";

    /// <summary>
    /// Chooses how LoadPlayLevel frees bundles before downloading the next level. ONE_DEPT_LOADING
    /// calls SceneData.newUnloadUnusedBundles and continues at once. CLEAN_SLATE waits for the
    /// UnloadUnusedBundles coroutine to finish.
    /// </summary>
    public enum AssetCleanUpStrategy
    {
        CLEAN_SLATE,
        ONE_DEPT_LOADING
    }

    /// <summary>
    /// Can be replaced by ChangeAssetCleanUpStrategy. LoadPlayLevel also overwrites it with
    /// CLEAN_SLATE whenever the bundle-memory-cache property is set, and it stays CLEAN_SLATE for
    /// every later load.
    /// </summary>
    private AssetCleanUpStrategy _assetCleanUpStategy = AssetCleanUpStrategy.ONE_DEPT_LOADING;

    // "/sfslog <Debug|Info|Warning|Error>": the lowest severity the client API logs.
    public void SetLogLevel(string[] args)
    {
        // args[0] is the command itself. The level name in args[1] is matched case-insensitively.
        // A missing or unknown name leaves the current level unchanged, with no message.
        SmartFoxClientAPI.SmartFoxClient.Severity level;
        if (args.Length > 1 && Enum.TryParse(args[1], true, out level))
        {
            _client.LogSeverityLevel = level;
        }
    }
    /// <summary>
    /// The int is cast without a range check: 0 gives CLEAN_SLATE and 1 gives ONE_DEPT_LOADING. Any
    /// other value matches neither case of the switch in LoadPlayLevel, so no bundles are unloaded.
    /// </summary>
    public void ChangeAssetCleanUpStrategy(int newValue)
    {
        _assetCleanUpStategy = (AssetCleanUpStrategy) newValue;
    }
	#region Private Members

	private GameClient _client;
	private ConnectionManager _connManager;
	private ExtLevelEditor _levelManager;
    private ChangeHostFSM _changeHostFSM;
    /// <summary>
    /// This flag and _characterListReceived form a join. Whichever handler sets the second flag
    /// starts the post-login wait. A repeat of either event after its own flag is set goes straight
    /// to the Play level instead.
    /// </summary>
    private bool _loginComplete = false;
    private bool _characterListReceived = false;
    /// <summary>
    /// Set by OnChangeHost only when Omniture is active. OnStartLevel reads and clears it after a
    /// successful start, so each host change is logged once.
    /// </summary>
    private bool _changedHost = false;
    /// <summary>
    /// Holds "action|forwardLevel|message|countdown". OpenMenuLoaded splits it back by position, so
    /// a field that contains '|' would shift the later fields.
    /// </summary>
    private string _zoneControlMessage = string.Empty;
    /// <summary>
    /// True only for the first LoadPlayLevel pass. It is passed to the bundle-unload call, then
    /// cleared.
    /// </summary>
    private bool _firstLevelLoading = true;

    /// <summary>
    /// _prevHost, _currHost and _prevLevel feed only the host-change analytics record in
    /// OnStartLevel.
    /// </summary>
    private string _prevHost = string.Empty;
    private string _currHost = string.Empty;
    private string _prevLevel = string.Empty;

	#endregion

	#region Monobehaviours and register

	/// <summary>
	/// Caches the shared connection objects, turns on client tracing and logs only Error severity
	/// until /sfslog changes it. Then it registers this instance as GameFlow.ServerManager.
	/// </summary>
	private void Awake()
	{
		LogFacade.debug(LogFacade.Context.ServerManager, "ServerManager.Awake");

        _client = GameGlobals.Connection;
		_client.Trace(true);
		_client.LogSeverityLevel = SmartFoxClientAPI.SmartFoxClient.Severity.Error;

		_connManager = GameGlobals.ConnectionManager;

        // Must follow the _connManager assignment: the FSM constructor copies
        // _serverManager._connManager, so building it earlier would store null.
        _changeHostFSM = new ChangeHostFSM(this);

		// Move this script under the Folder_ServerManagers
		gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;
        GameFlow.ServerManager = this;
	}

	/// <summary>
	/// Queue mode keeps server callbacks waiting until ProcessEventQueue runs in FixedUpdate. Every
	/// handler subscribed below therefore runs on the main thread during FixedUpdate.
	/// </summary>
	private IEnumerator Start()
	{
		GameGlobals.Connection.runInQueueMode = true;
		_client.onAdminMessage += OnAdminMessage;
		_client.onModeratorMessage += OnModeratorMessage;
		_connManager.OnLogin += OnShardLogin;
		_connManager.OnDisconnect += OnDisconnect;
		_connManager.OnError += OnConnectionError;
        GameGlobals.ZoneControlHandler.OnNotification += OnZoneControlNotification;
        GameGlobals.ZoneControlHandler.OnTradeServiceStatus += OnTradeServiceStatus;
        _levelManager = GameGlobals.ExtLevelEditor;
		_levelManager.OnChangeHost += OnChangeHost;
		_levelManager.OnStartLevel += OnStartLevel;

		yield return StartCoroutine(DoStart());
	}

	/// <summary>
	/// Handle auto-login.
	/// </summary>
	/// <returns></returns>
	private IEnumerator DoStart()
	{
        yield return new WaitForSeconds(0.03f);

        // The character-list subscription is made here, after the short wait, and not in Start
        // with the other subscriptions.
        GameGlobals.CharacterHandler.OnCharacterList += OnCharacterList;

        // Command-line arguments are read only in standalone builds. The result is true when any
        // '+' argument contains "user".
        bool isUserPassed = false;
        if (Configuration.IsStandalone)
            isUserPassed = ParseCommandLine("user");

        // Auto-login covers standalone, auto-login and sharder configurations. Every other
        // configuration simply advances the game flow without logging in.
        if (Configuration.IsStandalone || Configuration.IsLoginAuto || Configuration.IsSharder)
		{
            LogFacade.debug(LogFacade.Context.ServerManager, "ServerManager::DoStart() - Autologin");

			// The Login component must sit on this same GameObject. GetComponent returns null
			// otherwise, and the subscriptions below would throw.
			Login login = gameObject.GetComponent<Login>();
			login.OnLoginComplete += OnLoginComplete;
			login.OnErrorDelegate += OnAutologinError;

            //Check the login validity
            bool loginValid = true;

            // DLC validation runs only when a user was passed on the command line. Without one,
            // the login counts as valid.
            if (isUserPassed)
                loginValid = login.ValidateDLCLogin(
                    Configuration.LoginHost, Configuration.LoginUser, Configuration.LoginPasskey);

            //Start login only if the login info is valid. Quit otherwise.
            if (loginValid)
                login.StartLogin();
            else
            {
                LogFacade.debug(LogFacade.Context.ServerManager, "ServerManager::DoStart() - Invalid login Quit Application");
                // Application.Quit has no effect in the Unity editor, so there DoStart just ends
                // without logging in.
                Application.Quit();
            }
        }
        else
        {
			GameFlow.LoadNextLevel();
        }
	}

    public void OnLoginComplete(string monkeyName)
    {
        if (!_loginComplete)
        {
            _loginComplete = true;
            // _loginComplete is already true here, so this only checks whether the character list
            // arrived first.
            if (_loginComplete && _characterListReceived)
            {
                OnLoginCompleteAndCharacterListReceived();
            }
        }
        else
        {
            LogFacade.debug(LogFacade.Context.ServerManager, "OnLoginComplete GameFlow.LoadLevel(GameFlow.LevelType.Play);");

            GameFlow.LoadLevel(GameFlow.LevelType.Play);
        }
    }

    /// <summary>
    /// Scans the process arguments, keeping only those that start with '+'. Each one is split at
    /// '=' into pair[0] and pair[1]. Matches are collected as configuration properties and passed
    /// to Configuration.UpdateProperties, and the screen resolution is applied. Returns true if any
    /// '+' argument contains findarg. Every matched argument must carry "=value", because pair[1]
    /// is read. A value with its own '=' keeps only the text before the next '='.
    /// </summary>
    public bool ParseCommandLine(string findarg)
    {
        SortedDictionary<string, string> argdict = new SortedDictionary<string, string>();

        string[] args = System.Environment.GetCommandLineArgs();

        bool found = false;
        bool hostFound = false;
        bool fullscreen = false;
        // These 800x600 windowed defaults apply whenever no screen-width, screen-height or
        // fullscreen argument is given.
        int width = 800;
        int height = 600;

         // When only the executable path is present, the method returns before any resolution or
         // configuration change.
         if (args.Length <= 1 )
            return false;

        for (int i = 0; i < args.Length; i++ 	)
		{
			string str = args[i];

			if (string.IsNullOrEmpty(str) || str[0] != '+')
				continue;

            string[] pair = str.Split(new char[] { '=' });


            // Every test below matches substrings, not exact keys, so one argument can hit several
            // branches. "+sid" and "+user" both set "login.user", and the "+user" value is kept.
            if (str.Contains(findarg))
			{
				found = true;
			}

            if (str.Contains("fullscreen"))
            {
                Debug.Log("fullscreen found");
                fullscreen=true;
                // Dictionary.Add throws ArgumentException on a repeated key, so each Add-based
                // option may appear once. Only login.user is written with the indexer and can be
                // overwritten.
                argdict.Add("login.fullscreen", "true");
            }

            if (str.Contains("autologin"))
            {
                Debug.Log("autologin found");
                argdict.Add("login.auto", "true");
            }

            // Example: "+user=abc" splits to ["+user", "abc"], so login.user becomes "abc".
            if (str.Contains("user"))
			{
                argdict["login.user"] = pair[1];
            }

            if (str.Contains("puid"))
            {
                Configuration.Username = pair[1];
                Debug.Log("puid found " + pair[1]);
            }

            if (args[i].Contains("host"))
			{
                Debug.Log("host '"+args[i]+"' found");  
                argdict.Add("login.host", pair[1]);
                hostFound = true;
			}

			if (args[i].Contains("char"))
            {
                argdict.Add("login.character", pair[1]);
            }

            if (args[i].Contains("dev"))
            {
                argdict.Add("login.devuser", pair[1]);
            }

            if (args[i].Contains("quality"))
            {
                argdict.Add("setting.quality", pair[1]);
            }
            if (args[i].Contains("pw"))
            {
                argdict.Add("login.pw", pair[1]);
            }

            if (args[i].Contains("pk"))
            {
                argdict.Add("login.pk", pair[1]);
            }

            if ( args[i].Contains( "sid" ) )
            {
                Debug.Log("sid found");  
                argdict.Add("login.sid", pair[1]);
                if (!argdict.ContainsKey("login.user"))
                    argdict.Add("login.user", ".");
            }

            if (args[i].Contains("screen-width"))
            {
                Debug.Log("screenwidth '" + pair[1] + "' found");
                // int.Parse throws FormatException when the value is not an integer.
                width = int.Parse(pair[1]);
            }

            if (args[i].Contains("screen-height"))
            {
                Debug.Log("screenheight '" + pair[1] + "' found");
                height = int.Parse(pair[1]);
            }

            if (args[i].Contains("analytics.sessionId"))
            {
                Debug.Log("analytics.sessionId '" + pair[1] + "' found");
                argdict.Add("analytics.sessionId", pair[1]);
            }
            
            if (args[i].Contains("analytics.accountCreated")) 
            {
                Debug.Log("analytics.accountCreated '" + pair[1] + "' found");
                argdict.Add("analytics.accountCreated", pair[1]);
            }

            if (str.Contains("ongameclosepopup"))
            {
                Debug.Log("ongameclosepopup found with " + pair[1]);
                argdict.Add("ongameclosepopup", pair[1]);
            }

            // This key and analytics.firsttimelogin are matched after ToLower, so any letter case
            // works. The value "null", in any case, is skipped.
            if (args[i].ToLower().Contains("analytics.trackingshortid"))
            {
                Debug.Log("analytics.trackingshortid '" + pair[1] + "' found");
                if (pair[1].ToLower() != "null")
                {
                    argdict.Add("analytics.trackingshortid", pair[1]);
                }
            }
            if (args[i].ToLower().Contains("analytics.firsttimelogin"))
            {
                Debug.Log("analytics.firsttimelogin '" + pair[1] + "' found");
                argdict.Add("analytics.firsttimelogin", pair[1]);
            }
        }

        // Runs on every call that gets past the early return. Example: "+screen-width=1024" alone
        // gives 1024x600 windowed.
        Screen.SetResolution(width, height, fullscreen);
        GameGlobals.REQUESTED_SCREEN_WIDTH = width;
        GameGlobals.REQUESTED_SCREEN_HEIGHT = height;

        Screen.fullScreen = fullscreen;

        Configuration.UpdateProperties(false, argdict);

        return found;
    }

	public void OnCharacterList(string proto, List<CharacterLightData> list)
	{
        if (!_characterListReceived)
        {
            _characterListReceived = true;
            if (_loginComplete && _characterListReceived)
            {
                OnLoginCompleteAndCharacterListReceived();
            }
		}
        else
        {
            LogFacade.debug(LogFacade.Context.ServerManager, "OnCharacterList GameFlow.LoadLevel(GameFlow.LevelType.Play);");

            GameFlow.LoadLevel(GameFlow.LevelType.Play);
        }
	}


    /// <summary>
    /// Polls every 0.25 seconds until scene data, XML bundles and error messages are all ready.
    /// There is no timeout.
    /// </summary>
    private IEnumerator WaitForDownloadInitializedAndLoadPlayLevel()
    {
        while (!GameFlow.SceneData.SceneDataReady ||
                    !GameFlow.XMLBundleManager.ProcessingCompleted() ||
                    !GameFlow.ErrorMessages.ErrorMessageDownloaded)
        {
            yield return new WaitForSeconds(0.25f);
        }


        if (!Application.isEditor)
        {
            // PlayerPrefs returns 1 when no cache version has been saved yet.
            int lastCacheVersion = PlayerPrefs.GetInt("game.cacheversion", 1);
            LogFacade.debug(LogFacade.Context.ServerManager, "Unity Cache: Last Cache Version = " + lastCacheVersion);
            if (Configuration.UnityCacheVersion != lastCacheVersion)
            {
                LogFacade.debug(LogFacade.Context.ServerManager, "Unity Cache: Need to clear cache "
                    + "game.cacheversion=" + Configuration.UnityCacheVersion + ", last=" + lastCacheVersion);
            }
            // Stores the current version, so the next run compares against it.
            PlayerPrefs.SetInt("game.cacheversion", Configuration.UnityCacheVersion);
        }

		// After login the flow goes to the avatar editor, not to the Play level; the downloader's
		// flow has no avatar editor and stays on its one scene.
		if (GameFlow.GameFlowScenes.ContainsKey(GameFlow.LevelType.AvatarEditor))
		{
			GameFlow.LoadLevel(GameFlow.LevelType.AvatarEditor);
		}
    }

    /// <summary>
    /// Reached once, from whichever of the two handlers completes the join.
    /// </summary>
    private void OnLoginCompleteAndCharacterListReceived()
    {
        StartCoroutine(WaitForDownloadInitializedAndLoadPlayLevel());
    }

    /// <summary>
    /// Without a loading screen, the error is only written to the debug log.
    /// </summary>
    private void OnAutologinError(string error)
    {
        LogFacade.debug(LogFacade.Context.ServerManager, "ServerManager::OnAutologinError(\"" + error + "\")");
        if (GameFlow.LoadingScreen != null)
            GameFlow.LoadingScreen.DisplayLoginErrorMsg(error);
    }

	/// <summary>
	/// Removes every subscription made in Start and DoStart. It then disposes the ping handler,
	/// logs out before disposing the connection manager, and finally disposes the connection.
	/// </summary>
	private void OnApplicationQuit()
	{
    	A2m.Diagnostics.Debug.Log(LogFacade.Context.ServerManager, "ServerManager.OnApplicationQuit cleaning up");
		_levelManager.OnChangeHost -= OnChangeHost;
		_levelManager.OnStartLevel -= OnStartLevel;
		_client.onAdminMessage -= OnAdminMessage;
		_client.onModeratorMessage -= OnModeratorMessage;
        GameGlobals.ZoneControlHandler.OnNotification -= OnZoneControlNotification;
        GameGlobals.ZoneControlHandler.OnTradeServiceStatus -= OnTradeServiceStatus;
        GameGlobals.CharacterHandler.OnCharacterList -= OnCharacterList;
		Login login = gameObject.GetComponent<Login>();
		login.OnLoginComplete -= OnLoginComplete;
		login.OnErrorDelegate -= OnAutologinError;

        GameGlobals.PingHandler.Dispose();
		GameGlobals.ConnectionManager.Logout();
		GameGlobals.ConnectionManager.Dispose();
	    GameGlobals.Connection.Dispose();
		_connManager.OnLogin -= OnShardLogin;
		_connManager.OnDisconnect -= OnDisconnect;
		_connManager.OnError -= OnConnectionError;
    }

	/// <summary>
	/// Pumps the queued server events, so every connection callback in this class runs from here. A
	/// thrown exception is logged, and pumping resumes on the next FixedUpdate.
	/// </summary>
	void FixedUpdate()
	{
		try
		{
			GameGlobals.Connection.ProcessEventQueue();
		}
		catch (Exception e)
		{
            GameFlow.LogError("Exception while processing server event queue: " + e);
		}
	}

	#endregion

	#region Private Core Methods

	/// <summary>
	/// The FSM is advanced first; from START or CONNECTING it moves to CONNECTED. Play restarts
	/// only once character customization is done.
	/// </summary>
	private void OnShardLogin()
	{
        _changeHostFSM.LoginEvent();
        if (GameGlobals.IsCustomizationDone)
            GameGlobals.ExtLevelEditor.StartPlay();
	}

	/// <summary>
	/// Handle connection errors when already logged in.
	/// </summary>
	/// <param name="error">The error</param>
	private void OnConnectionError(Error error)
	{
        // The error code becomes part of the analytics event name, as "ConnectionError." followed
        // by the code.
        GameFlow.SendAnalytics(
            "MQStats.sfsConnection", "ConnectionError." + error.ErrorCode, true);
    
        Debug.LogError("Server error: " + error);

		GameGlobals.Notifier.Notify(error);
	}

	/// <summary>
	/// Handle disconnection.
	/// </summary>
	private void OnDisconnect()
	{
		// The FSM decides whether this disconnect was expected. During DISCONNECTING it triggers
		// the next shard login. In any other state it sets the error flag checked below.
		LogFacade.debug(LogFacade.Context.ServerManager, "ServerManger.OnDisconnect()");
        _changeHostFSM.DisconnectEvent();
        if (_changeHostFSM.IsDisconnectError)
        {
            string error = "Unexpected disconnection";
            // LastLoginError, filled by ShardLogin, OnAdminMessage or OnModeratorMessage, replaces
            // the generic text when it is non-empty.
            if (!string.IsNullOrEmpty(GameGlobals.LastLoginError))
                error = GameGlobals.LastLoginError;
            // The null check is separate because the check above only chose the text. A
            // duplicate-name login maps to the already-connected notice, not a fatal error.
            if (GameGlobals.LastLoginError != null && GameGlobals.LastLoginError.Contains("This user name is already taken."))
            {
                GameGlobals.Notifier.Notify(Notifier.PLAYER_ALREADY_CONNECTED_ERROR);
            }
            else
            {
                Debug.LogError(error);
                GameGlobals.Notifier.Notify(new Error(Error.Severity.FATAL, Error.Code.DATA_BAD, error));
            }
        }
    }

	/// <summary>
	/// Called by ExtLevelEditor.
	/// </summary>
	/// <param name="loginHost"></param>
	private void OnChangeHost(string loginHost, string loginSid)
	{               
	    // Tags later notifier errors as ChangeHost errors, records analytics hosts, then hands the
	    // request to the FSM.
	    LogFacade.debug(LogFacade.Context.ServerManager, "!!!!!!!! Change host " + loginHost + " !!!!!!!!!");

        GameGlobals.Notifier.When = GameError.TNNWCode.When.ChangeHost;

        if (Omniture.Active)
        {
            _changedHost = true;
            // The first change has an empty _currHost, so the configured login host becomes the
            // previous one. Example: moving to "b:9339", then "c:9339", gives the pairs
            // (LoginHost, b:9339) and (b:9339, c:9339).
            _prevHost = _currHost == string.Empty ? Configuration.LoginHost : _currHost;
            _currHost = loginHost;
        }

        _changeHostFSM.ChangeHostEvent(loginHost, loginSid);
	}

	/// <summary>
	/// Called only by ChangeHostFSM.DisconnectEvent. It parses "host[:port]", resolves the host and
	/// logs in over a direct socket.
	/// </summary>
	private void ShardLogin(string loginHost, string loginSid)
	{
        // Clearing this keeps a stale message out of OnDisconnect's report for the new connection.
        GameGlobals.LastLoginError = null;
		LogFacade.debug(LogFacade.Context.ServerManager, "Shard login to " + loginHost);

		try
		{
			//Setup Server
			//Host and Port
			GameGlobals.LoginHostPort = loginHost;

			String[] hostport = loginHost.Split(':');
			// Example: "name:9339" sets port 9339. Plain "name" keeps whatever port was set
			// before.
			if (hostport.Length == 2)
			{
				try
				{
					// A port that fails to parse is logged as a warning, and the previous port
					// stays in place.
					_connManager.socketPort = Int32.Parse(hostport[1], CultureInfo.InvariantCulture);
				}
				catch (Exception e)
				{
					GameFlow.LogWarning("bad port number: " + loginHost + ": " + e.Message);
				}
			}

			if (hostport.Length >= 1)
			{
				// Only the first DNS address is used. A failed lookup is handled by the
				// SocketException catch below.
				IPHostEntry ipHE = Dns.GetHostEntry(hostport[0]);
				IPAddress ipAdd = (IPAddress)ipHE.AddressList[0];
				_connManager.socketHost = ipAdd.ToString();
			}

			// Three or more parts, as with several colons, set no port and resolve only the first
			// part. The error is logged, but the login below still runs.
			if (hostport.Length != 1 && hostport.Length != 2)
			{
				GameFlow.LogError("bad host name: " + loginHost);
			}

			// Shard logins always use a direct socket, never the HTTP tunnel.
			_connManager.useHttpTunnel = false;

			//Login
            _connManager.Login("MonkeyQ", ".", loginSid, ConnectionManager.AuthType.UnSecure);
		}
		catch (ConnectionManagerError e)
		{
			GameFlow.LogError("ConnectionManager: " + e.Message);
		}
		catch (SocketException e)
		{
			GameFlow.LogError("host lookup failed: " + loginHost + ": " + e.Message);
			GameGlobals.Notifier.Notify(new Error(Error.Severity.FATAL, Error.Code.DATA_BAD, "Host lookup failed: " + loginHost));
		}
	}

	/// <summary>
	/// Handles the server's reply to a start-level request. It reports the level being left, resets
	/// per-level flags, then records the new level or shows the refusal.
	/// </summary>
	private void OnStartLevel(string errorMessage, string levelName, List<string> surroundingLevels)
	{
        // check current level play time (via banana pickups) vs if it was a trail banana end level.
        bool isATrailLevel = GameFlow.WorldGraph.GetInfoLevel(GameFlow.LevelName).IsATrailLevel();
        // Read before LevelName and BananasLevelStart are overwritten below, so both values still
        // describe the old level. Example: Cash 150 and start 120 give 30 bananas reported.
        int currLevelTotalBananasCount = GameGlobals.CharacterInfos.PlayerInfos.Character.Cash - GameFlow.BananasLevelStart;
        if (isATrailLevel && currLevelTotalBananasCount > 0)
        {
            Analytics.Acquisitions.OnTrailLeave(GameFlow.DisplayLevelName, currLevelTotalBananasCount);
        }

        GameFlow.LoadingScreen.SetDownloadInfos(0, 0);

		GameFlow.Log("Starting level " + levelName);

        // Both readiness flags are cleared for the incoming level, whether or not the start
        // succeeded.
        GameFlow.ServerRoomReady = false;
        GameFlow.SpawnDone = false;

        if (GameFlow.SceneData != null && string.IsNullOrEmpty(errorMessage))
		{
			// _prevLevel is updated only here, so it holds the level entered at the last host
			// change, not the last level played.
			if (_changedHost)
        {
		        Omniture.LogOmniture("MQStats.applicationChangeHost", new object[] { _prevHost, _currHost, _prevLevel, levelName });
                _prevLevel = levelName;
                _changedHost = false;
            }

            // A level missing from the world graph keeps the previous DisplayLevelName.
            var currLevel = GameFlow.WorldGraph.GetInfoLevel(levelName);
            if (currLevel != null)
            {
                // Usual return "House01 pg 03", which should instead display as "Treehouse"
                if (levelName.Contains("House01")) 
                {
                    GameFlow.DisplayLevelName = "Treehouse";
                }
                else
                {
                    GameFlow.DisplayLevelName = currLevel.InGameName;
                }
            }
			GameFlow.LevelName = levelName;
			GameFlow.SceneData.LevelNameInLevelEditor = levelName;
            // Important: Set the bananas before starting a level, but after the server refuse the request to change the level.
            GameFlow.BananasLevelStart = GameGlobals.CharacterInfos.PlayerInfos.Character.Cash;

            GameFlow.EnableLoadingScreen(true, true);

            foreach (string levelname in surroundingLevels)
			{
				GameFlow.Log("Level around:" + levelName + "=" + levelname);
			}
			// Clearing first makes AddRange replace the list, not append to it.
			GameFlow.SceneData.SurroundingLevelNames.Clear();
			GameFlow.SceneData.SurroundingLevelNames.AddRange(surroundingLevels);
        }
        else
        {
			GameFlow.EnableLoadingScreen(true, false);
			GameFlow.LogWarning("Cannot start level " + levelName + ": " + errorMessage);
		}
	}

    /// <summary>
    /// PlayUserLevelDirectly is a one-shot flag: it is reset here, and nothing is downloaded. With
    /// no LevelName, nothing happens.
    /// </summary>
    public void StartLoadPlayLevel()
    {
        // a user level (the level editor's play) is played from the scene data: no level is downloaded over it
        if (GameFlow.SceneData.PlayUserLevelDirectly)
            GameFlow.SceneData.PlayUserLevelDirectly = false;
        else if (!string.IsNullOrEmpty(GameFlow.LevelName))
        {
            StartCoroutine(LoadPlayLevel(GameFlow.LevelName));
        }
    }

    /// <summary>
    /// Tears down the current level and then downloads the next one. The order is: remove the local
    /// player and the slave, wait for the main animation bank, destroy level instances and close
    /// menus, unload bundles, then start the download. The download's completion callback is
    /// OnLevelDownloaded.
    /// </summary>
    public IEnumerator LoadPlayLevel(string levelName)
    {
        yield return new WaitForEndOfFrame();

        GameFlow.HUDWindow.StartedLevel = false;

        if (GameFlow.Player != null)
        {
            DestroyImmediate(GameFlow.Player);
            GameFlow.Player = null;
        }

        // The hide and pet-vanish events are queued before the slave is destroyed, because they
        // use its name.
        if (GameFlow.Slave != null)
        {
            // Remove the client slave from all other clients
            var syncEvent = new Hide_SyncEvent(GameFlow.Slave.name, Clock.time, true);
            GameFlow.RoomManager.PushEventInServerQueue(syncEvent);

            PetState_SyncEvent petSyncEvent = new PetState_SyncEvent(GameFlow.Slave.name, Clock.time, 
                PetInformation.StateSyncType.PetStateVanish, string.Empty);
            GameFlow.RoomManager.PushEventInServerQueue(petSyncEvent);

            foreach (GameObject ava in GameFlow.RoomManager.Avatars.Values)
            {
                DestroyImmediate(ava);
            }

            DestroyImmediate(GameFlow.Slave);
            GameFlow.Slave = null;
        }

        // Checks once per frame and logs a warning on each check until the bank is loaded.
        while (!GameFlow.AnimationBankManager.IsBankLoaded("AnimationBank_Main"))
        {
            GameFlow.LogWarning("Waiting the main Animation Bank to start the game");
            yield return new WaitForEndOfFrame();
        }

        GameFlow.FireLoadLevel(levelName);

        if (GameFlow.SceneBuilder != null)
        {
            GameFlow.SceneBuilder.DestroyGameObjectInstancesFromLevel();
        }

		if (GameFlow.HUDWindow != null)
		{
			GameFlow.HUDWindow.CloseAllMenus();
		}

        if (GameFlow.PartyManager != null)
        {
            GameFlow.PartyManager.ResetStatusEffectZone();
        }

        // Any non-null value, even "false", switches to CLEAN_SLATE, and the field keeps that
        // value for every later load.
        string disableBundleMemCache = Configuration.GetProperty("drararex.unity.bundlememcache.disable");
        if (disableBundleMemCache != null)
        {
            _assetCleanUpStategy = AssetCleanUpStrategy.CLEAN_SLATE;
        }

        switch (_assetCleanUpStategy)
        {
            case AssetCleanUpStrategy.ONE_DEPT_LOADING:
                GameFlow.SceneData.newUnloadUnusedBundles(_firstLevelLoading);
                break;
            case AssetCleanUpStrategy.CLEAN_SLATE:
                // Only this strategy makes the coroutine wait; ONE_DEPT_LOADING returns at once.
                yield return StartCoroutine(GameFlow.SceneData.UnloadUnusedBundles(_firstLevelLoading));
                break;
        }

        if (_firstLevelLoading)
        {
            _firstLevelLoading = false;
        }

        GameFlow.PoolManager.OnLoadingNextLevel();
        // StartedLevel stays false from the start of this coroutine until every teardown and
        // unload step has finished.
        GameFlow.HUDWindow.StartedLevel = true;

        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnLevelDownloaded,
            null, levelName, false);
    }
	public void OnLevelDownloaded(string levelName, object data)
	{
        string version = string.Empty;
        try
        {
            // The version is read only for the log line. A missing AssetObjects entry throws, is
            // logged as a warning, and leaves the version empty.
            AssetInfo assetInfo = GameFlow.SceneData.PrefabLibrary.AssetObjects[levelName];
            version = assetInfo.Version;
        }
        catch (Exception e)
        {
            Debug.LogWarning(e.Message);
        }

        LogFacade.debug(LogFacade.Context.ServerManager, " ============== OnLevelDownloaded(" + levelName + " version=" + version + ") ==================== ");

        AssetBundleDownload abd;
        if (GameFlow.SceneData.AssetBundleObjects.TryGetValue(levelName, out abd))
        {
            // The bundle's main asset must be a GameObject that carries LevelXMLBundle. Its XML
            // bytes become the level data before the scene changes.
            GameObject go = (GameObject)(abd.GetMainAsset());
            LevelXMLBundle lxmlb = go.GetComponent<LevelXMLBundle>();

            GameFlow.SceneData.LevelData.Load(lxmlb.XML.bytes);
            // In the level editor's flow the level chosen from the avatar editor opens in the map screen, the scene that follows it.
            bool toMap = GameFlow.Manager.UsedGameflow == GameFlow.GameFlowType.LevelEditor && GameFlow.Manager.CurrentLevel == GameFlow.LevelType.AvatarEditor;
            // Example: in the level-editor flow, from the avatar editor, this loads the scene
            // after AvatarEditor. Every other case loads Play.
            GameFlow.LoadLevel(toMap ? GameFlow.GetNextLevel(GameFlow.LevelType.AvatarEditor) : GameFlow.LevelType.Play);
        }
        else
        {
            Debug.LogError("The level: " + levelName + " is not in the AssetInfoDictionary! you need to rebuild the level bundle or the Levels folder.");
            GameGlobals.Notifier.Notify(Notifier.PUBLISH_CONFIGURATION_ERROR);
        }
	}

	/// <summary>
	/// Example: "1203 maintenance soon" passes only "1203" to OnWarningMessage, and the words after
	/// it are dropped. Text without a leading number is stored as LastLoginError, so a later
	/// unexpected disconnect shows it.
	/// </summary>
	private void OnAdminMessage(string message)
	{
        message = message.Trim();
        int code;
        string[] messages = message.Split(' ');

        // Messages with code
        if (int.TryParse(messages[0], out code))
        {
            GameGlobals.Notifier.OnWarningMessage(messages[0]);
        }
        // Messages without code
        else
        {
            GameGlobals.LastLoginError = "Administrator message: " + message;
            GameFlow.LogWarning(GameGlobals.LastLoginError);
        }
    }

	private void OnModeratorMessage(string message, SmartFoxClientAPI.Data.User sender)
	{
        // Stored as LastLoginError, so OnDisconnect reports it when the connection drops
        // unexpectedly.
        GameGlobals.LastLoginError = "Moderator message from " + sender.GetName() + ": " + message;
        GameFlow.LogWarning(GameGlobals.LastLoginError);
	}

    /// <summary>
    /// Handle Live-ops message originating from the zone control handler.
    /// </summary>
    /// <param name="action"></param>
    /// <param name="forwardLevelName"></param>
    /// <param name="keepLevel"></param>
    /// <param name="message"></param>
    /// <param name="countdown"></param>
    private void OnZoneControlNotification(string action, string forwardLevelName, bool keepLevel, 
        string message, string countdown)
    {        
        // Set up the message to open the menu
        _zoneControlMessage = action + "|" + forwardLevelName + "|" + message + "|" + countdown;
        LogFacade.debug(LogFacade.Context.ServerManager, "OnZoneControlNotification: " + _zoneControlMessage);

        // Time to display the notification directly when close to a closing action
        if (!GameGlobals.Notifier.ZoneControlNotify(action, message))
        {
            // Subscribes before opening the menu so the instantiation callback is caught.
            // OpenMenuLoaded removes this subscription when the ZoneControl menu arrives.
            GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuLoaded;
            GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.ZoneControl);
        }
    }

    /// <summary>
    /// Receive trade service status from the server broadcast.
    /// </summary>
    /// <param name="tradeServiceStatus"></param>
    private void OnTradeServiceStatus(int tradeServiceStatus)
    {
        LogFacade.debug(LogFacade.Context.ServerManager, "OnTradeServiceStatus: status = " + tradeServiceStatus);

        // Only the value 1 means open; every other value sends the close-trade notice.
        if (tradeServiceStatus != 1)//this is close.
        {
            GameGlobals.Notifier.Notify(GameError.Code.ADMIN_LIVETOOLS_CLOSETRADE);
        }
    }

    /// <summary>
    /// The event fires for every menu, so other menu names are ignored. Child labels are found by
    /// name: Action, ForwardToLevel, Message and Countdown.
    /// </summary>
    public void OpenMenuLoaded(string menuToOpen, object data)
    {
        if (menuToOpen == GameFlow.HUDWindow.ZoneControl.MenuName)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoaded;
            UILabel actionLabel = GameFlow.HUDWindow.ZoneControl.Menu.transform.FindChild("Action").GetComponent<UILabel>();
            UILabel forwardLevelNameLabel = GameFlow.HUDWindow.ZoneControl.Menu.transform.FindChild("ForwardToLevel").GetComponent<UILabel>();
            UILabel messageLabel = GameFlow.HUDWindow.ZoneControl.Menu.transform.FindChild("Message").GetComponent<UILabel>();
            UILabel countdownLabel = GameFlow.HUDWindow.ZoneControl.Menu.transform.FindChild("Countdown").GetComponent<UILabel>();

            if (!string.IsNullOrEmpty(_zoneControlMessage))
            {
                // Indexes follow the build order in OnZoneControlNotification. Example:
                // "Close|Lobby|Restart|5" shows "Performing : Close" and "In 5 minutes".
                string[] zoneControlData = _zoneControlMessage.Split('|');
                actionLabel.SetText("Performing : " + zoneControlData[0]);
                countdownLabel.SetText("In " + zoneControlData[3] + " minutes");
                forwardLevelNameLabel.SetText("Fowarding to : " + zoneControlData[1]);
                messageLabel.SetText(zoneControlData[2]);
            }
            else
            {
                GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.ZoneControl);
            }
        }
    }


	#endregion

    // ========== HELPER CLASSES =========
    private class ChangeHostFSM
    {
        /// <summary>
        /// Transitions: START or CONNECTED go to DISCONNECTING on a host change. DISCONNECTING goes
        /// to CONNECTING on disconnect, which runs ShardLogin. START or CONNECTING go to CONNECTED
        /// on login. Any other disconnect leads to ERROR, and no event moves the machine out of
        /// ERROR.
        /// </summary>
        private enum State
        {
            START,
            DISCONNECTING,
            CONNECTING,
            CONNECTED,
            ERROR
        }

        /// <summary>
        /// Starts at START, the enum's zero value.
        /// </summary>
        private State _state;

        /// <summary>
        /// Written only by LoginEvent and read only by ToString, for log output.
        /// </summary>
        private string _loginHostCurrent;
        private string _loginHostPending;
        private string _loginSidPending;
        /// <summary>
        /// Never reset once set, so IsDisconnectError stays true for the rest of the session.
        /// </summary>
        private bool _disconnectError;
        private readonly ConnectionManager _connManager;
        private readonly ServerManager _serverManager;

        internal ChangeHostFSM(ServerManager serverManager)
        {
            _serverManager = serverManager;
            _connManager = _serverManager._connManager;
        }

        internal bool IsDisconnectError
        {
            get { return _disconnectError; }
        }

        internal void ChangeHostEvent(string loginHost, string loginSid)
        {
            LogEvent("ChangeHostEvent", "loginHost=" + loginHost);

            switch (_state)
            {
                case State.START:
                case State.CONNECTED:
                    if (_state == State.START)
                    {
                        LogStateError("ChangeHostEvent", "missing initial login: logging in anyway");
                    }

                    // When connected, the relogin waits for the disconnect event to arrive through
                    // OnDisconnect. When not connected, DisconnectEvent is called directly, which
                    // runs ShardLogin at once.
                    if (_connManager.server.IsConnected())
                    {
                        _connManager.Logout();
                        _state = State.DISCONNECTING;
                        _loginHostPending = loginHost;
                        _loginSidPending = loginSid;
                        GameFlow.MarkUserEvent("HostDisconnecting");
                    }
                    else
                    {
                        LogStateError("ChangeHostEvent", "not connected: logging in anyway");
                        _state = State.DISCONNECTING;
                        _loginHostPending = loginHost;
                        _loginSidPending = loginSid;
                        DisconnectEvent();
                    }
                    break;

                // A newer request replaces the pending one, so the last host requested during a
                // disconnect wins.
                case State.DISCONNECTING:
                    LogStateError("ChangeHostEvent", "disconnect in progress");
                    _loginHostPending = loginHost;
                    _loginSidPending = loginSid;
                    break;

                // While a login is in progress, the new request is dropped, not queued.
                case State.CONNECTING:
                    LogStateError("ChangeHostEvent",
                        "already logging in to " + _loginHostPending + ". Ignoring request for " + loginHost);
                    break;

                default:
                    LogStateError("ChangeHostEvent", "unexpected state");
                    break;
            }
        }

        internal void DisconnectEvent()
        {
            LogEvent("DisconnectEvent", string.Empty);

            switch (_state)
            {
                case State.DISCONNECTING:
                    // Only DISCONNECTING starts a shard login, using the host and sid saved by
                    // ChangeHostEvent.
                    _serverManager.ShardLogin(_loginHostPending, _loginSidPending);
                    _state = State.CONNECTING;
                    GameFlow.MarkUserEvent("HostDisconnect");
                    break;
                default:
                    LogStateError("DisconnectEvent", "unexpected disconnection");
                    _disconnectError = true;
                    _state = State.ERROR;
                    break;
            }
        }

        internal void LoginEvent()
        {
            // The analytics name holds the state before the transition. A first login sends
            // "ShardLogin.START." followed by the socket host.
            GameFlow.SendAnalytics("MQStats.sfsConnection",
                "ShardLogin." + _state + "." + _connManager.socketHost, true);
            LogEvent("LoginEvent", string.Empty);

            switch (_state)
            {
                case State.START:
                    _state = State.CONNECTED;
                    // The first login records the host and port currently set on the connection
                    // manager. A later login promotes the pending host and clears the pending
                    // pair.
                    _loginHostCurrent = _connManager.socketHost + ":" + _connManager.socketPort;
                    break;
                case State.CONNECTING:
                    _state = State.CONNECTED;
                    _loginHostCurrent = _loginHostPending;
                    _loginHostPending = null;
                    _loginSidPending = null;
                    break;
                default:
                    LogStateError("LoginEvent", "unexpected login");
                    break;
            }
        }

        private void LogEvent(string eventName, string message)
        {
            LogFacade.debug(LogFacade.Context.ServerManager,
                string.Format("{0}: {1} {2}", this, eventName, message));
        }

        private void LogStateError(string eventName, string message)
        {
            Debug.LogError(
                string.Format("{0}: {1} {2}", this, eventName, message));
        }

        /// <summary>
        /// LogEvent and LogStateError print this string first in every message, so each log line
        /// shows the state, the current host, the pending host and the error flag.
        /// </summary>
        public override string ToString()
        {
            return string.Format("ServerManager.ChangeHostFSM({0},{1},{2},{3})",
                _state, _loginHostCurrent, _loginHostPending, _disconnectError);
        }
    }
}
