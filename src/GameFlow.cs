/*
 * Acts as one static hub for client-wide state, shared by every scene. It holds the named services
 * and parsed data files that other code assigns and reads, static events with Fire helpers that
 * raise them only when someone listens, and a scene-flow table. SetGameFlow fills GameFlowScenes
 * with one LevelInfos per LevelType. LoadLevel, LoadNextLevel, LoadPreviousLevel and SendEvent set
 * conditions on those entries. CheckLevelReady loads a scene only once all of its conditions are
 * true, then clears every "Requested" flag. Around this sit quality-level mapping, loading-screen
 * toggling with input blocking, grouped number formatting, analytics timing, and a one-at-a-time
 * queue of minigame best-result requests.
 */
using System.Collections.Generic;
using UnityEngine;

using A2m.Common.CDN;

/// <summary>
/// Being static, its fields and event subscriptions outlive Unity scene loads; a subscriber stays
/// attached to these events until it removes itself.
/// </summary>
public static class GameFlow
{
    /// <summary>
    /// Each value maps to a bundle name in GameFlowCompilationName. SetGameFlow builds a scene
    /// table only for LevelEditor, Server, ServerPlusLoginScreen and Downloader, and leaves the
    /// table as it was for GamePlay.
    /// </summary>
    public enum GameFlowType
    {
        GamePlay,
        LevelEditor,
        Server,
        ServerPlusLoginScreen,
        Downloader
    }

    /// <summary>
    /// Keys of GameFlowScenes. The order in which a flow adds them, not the enum order, is what
    /// GetNextLevel and GetPreviousLevel walk.
    /// </summary>
    public enum LevelType
    {
        LoadWebConfig,
        Init,
        Login,
        AvatarEditor,
        LevelMenu,
        LevelEditorMap,
        Play,
        PromoScene,
        MonkeyBlaster,
    }

    /// <summary>
    /// Count is a sentinel, not a real level; the CurrentGameQualitySettings setter ignores it.
    /// </summary>
    public enum GameQualitySettings
    {
        Low,
        Medium,
        High,
        Count
    }

    /// <summary>
    /// Auto maps Low/Medium/High onto Unity quality levels 0–2 and Manual maps them onto 3–5; see
    /// the CurrentGameQualitySettings setter.
    /// </summary>
    public enum GameQualitySettingsMode
    {
        Auto,
        Manual,
        Count
    }

    public enum GameState
    {
        Login,     // Unity login screen
        InGame,    // Just game playing / not loading, game freeezed or transitions in progress.
        LoadingScreen, // Loading (logging in, creating connexion, loading maps, sending packets ...) -> one of server startInit scenes.
    }

    /// <summary>
    /// Count is a sentinel that closes the list, not a selectable mode.
    /// </summary>
    public enum GameModes
    {
        Normal,
        DebugError,
        DebugAnim,
        DebugBehavior,
        DebugPath,

        Count,
    }

    /// <summary>
    /// One scene in the flow. Conditions is a gate: CheckLevelReady loads SceneName only when no
    /// value in it is false. The "Requested" key is always present from construction, and it is the
    /// only key ResetConditions sets back to false.
    /// </summary>
    public class LevelInfos
    {
        public string SceneName;
        public Dictionary<string, bool> Conditions;

        /// <summary>
        /// Starts with "Requested" = false, so a freshly built entry is never ready until a Load
        /// call sets it.
        /// </summary>
        public LevelInfos(string name)
        {
            SceneName = name;
            Conditions = new Dictionary<string, bool>();
            Conditions.Add("Requested", false);
        }

        /// <summary>
        /// New conditions start false. Dictionary.Add throws ArgumentException on a duplicate name,
        /// including "Requested", so each name can be added once per entry.
        /// </summary>
        public void AddCondition(string conditionName)
        {
            Conditions.Add(conditionName, false);
        }
    };

    /// <summary>
    /// Every event below is static. Each has a Fire method that checks for null first, so firing
    /// with no subscribers is a no-op; PlayerInstantiated and OnLevelLoadedAndReady are raised from
    /// the Player setter and LoadLevelFinished instead.
    /// </summary>
    public delegate void AvatarDeathHandler(string characterName);
    public static event AvatarDeathHandler AvatarDeath;

    public delegate void OnLoadLevelHandler(string levelName);
    public static event OnLoadLevelHandler OnLoadLevel;

    public delegate void OnChangeLevelHandler();
    public static event OnChangeLevelHandler OnChangeLevel;

    public delegate void OnLevelLoadedAndReadyHandler(string levelName);
    public static event OnLevelLoadedAndReadyHandler OnLevelLoadedAndReady;

    public delegate void OnChangePlaneHandler(int planeDepth);
    public static event OnChangePlaneHandler OnChangePlane;

    public delegate void PlayerInstantiatedHandler(bool isIntantiated);
    public static event PlayerInstantiatedHandler PlayerInstantiated;

    public delegate void OnQualitySettingsChangeHandler();
    public static event OnQualitySettingsChangeHandler OnQualitySettingsChange;

    public delegate void MusicOffChangedHandler();
    public static event MusicOffChangedHandler MusicOffChanged;

    public delegate void SFXOffChangedHandler();
    public static event SFXOffChangedHandler SFXOffChanged;

    public delegate void VOOffChangedHandler();
    public static event VOOffChangedHandler VOOffChanged;

    /// <summary>
    /// FireSubscribeStatusUpdated takes no argument and passes the current value of the Subscribe
    /// field, so set Subscribe before firing.
    /// </summary>
    public delegate void SubscribeStatusUpdatedHandler(bool subscribed);
    public static event SubscribeStatusUpdatedHandler SubscribeStatusUpdated;

    public delegate void LevelUpUpdatedHandler(bool mainPlayer, A2m.Server.LevelUpData levelUpData);
    public static event LevelUpUpdatedHandler LevelUpUpdated;

    public delegate void RegisteredStatusUpdatedHandler(bool registered);
    public static event RegisteredStatusUpdatedHandler RegisteredStatusUpdated;

    public delegate void ArenaStartedHandler();
    public static event ArenaStartedHandler ArenaStarted;

    /// <summary>
    /// QUALITY SETTINGS
    /// </summary>
    #region QUALITY SETTINGS

    public static int GetQualityLevel(string qualityValue)
    {
        // The match ignores case because of ToLower, so "Good" and "GOOD" both give 3. The six
        // names map to Unity quality indexes 0–5, and any other name falls back to the default, 3.
        // A null string throws NullReferenceException at ToLower.
        switch (qualityValue.ToLower())
        {
            case "fastest": return 0;
            case "fast": return 1;
            case "simple": return 2;
            case "good": return 3;
            case "beautiful": return 4;
            case "fantastic": return 5;
            default: return GetDefaultQualityLevel();
        }
    }

    /// <summary>
    /// Inverse of the string overload for 0–5. Any other index returns "Good", so 7 or -1
    /// round-trip to 3, not to themselves.
    /// </summary>
    public static string GetQualityLevel(int qualityValue)
    {
        switch (qualityValue)
        {
            case 0: return "Fastest";
            case 1: return "Fast";
            case 2: return "Simple";
            case 3: return "Good";
            case 4: return "Beautiful";
            case 5: return "Fantastic";
            default: return "Good";
        }
    }

    /// <summary>
    /// Resolves through the string switch, giving 3 ("good").
    /// </summary>
    public static int GetDefaultQualityLevel()
    {
        return GetQualityLevel("good");
    }

    #endregion

    #region Scene Management

    /// <summary>
    /// Entry point for GameFlow individual applications
    /// </summary>
    static public string GameFlowCompilationName(GameFlowType gameFlow)
    {
        // The default branch is reached only by an integer cast outside the enum. It returns an
        // empty string, and its error is logged only when debug mode is on, because LogError is
        // gated.
        switch (gameFlow)
        {
            case GameFlowType.GamePlay:
                return "MQGame";

            case GameFlowType.LevelEditor:
                return "MQLevelEditor";

            case GameFlowType.Server:
                return "MQServer";

            case GameFlowType.ServerPlusLoginScreen:
                return "MQServerPlusLoginScreen";

            case GameFlowType.Downloader:
                return "MQDownloader";

            default:
                LogError("GameFlow.GameFlowCompilationName : wrong gameFlow type");
                return string.Empty;
        }
    }

    static public string GameFlowCompilationFullPath(GameFlowType gameFlow)
    {
        // The folder is a sibling of the Unity data folder. For GamePlay the result is
        // "<dataPath>/../GameFlow/MQGame.unity3d", and an unknown type yields
        // ".../GameFlow/.unity3d".
        string GameFlowPath = Application.dataPath + "/../GameFlow";
        string fullPath = string.Format("{0}/{1}.unity3d", GameFlowPath, GameFlowCompilationName(gameFlow));
        return fullPath;
    }

    /// <summary>
    /// Same pattern in every Fire method: raise the event only if it has at least one subscriber,
    /// which avoids a NullReferenceException on an empty event.
    /// </summary>
    public static void FireOnChangeLevel()
    {
        if (OnChangeLevel != null)
        {
            OnChangeLevel();
        }
    }

    public static void FireLoadLevel(string levelName)
    {
        if (OnLoadLevel != null)
        {
            OnLoadLevel(levelName);
        }
    }

    public static void FireAvatarDeath(string characterName)
    {
        if (AvatarDeath != null)
        {
            AvatarDeath(characterName);
        }
    }

    public static void FireChangePlane(int planeDepth)
    {
        if (OnChangePlane != null)
        {
            OnChangePlane(planeDepth);
        }
    }

    public static void FireQualitySettingsChange()
    {
        if (OnQualitySettingsChange != null)
        {
            OnQualitySettingsChange();
        }
    }

    public static void FireMusicOffChanged()
    {
        if (MusicOffChanged != null)
        {
            MusicOffChanged();
        }
    }

    public static void FireSFXOffChanged()
    {
        if (SFXOffChanged != null)
        {
            SFXOffChanged();
        }
    }

    public static void FireVOOffChanged()
    {
        if (VOOffChanged != null)
        {
            VOOffChanged();
        }
    }

    public static void FireSubscribeStatusUpdated()
    {
        if (SubscribeStatusUpdated != null)
        {
            SubscribeStatusUpdated(Subscribe);
        }
    }

    public static void FireRegisteredStatusUpdated(bool registered)
    {
        if (RegisteredStatusUpdated != null)
        {
            RegisteredStatusUpdated(registered);
        }
    }

    public static void FireArenaStarted()
    {
        if (ArenaStarted != null)
        {
            ArenaStarted();
        }
    }
    /// <summary>
    /// Forwards both arguments unchanged; mainPlayer tells listeners whether the data belongs to
    /// the local player or to another character.
    /// </summary>
    public static void FireLevelUpUpdated(bool mainPlayer, A2m.Server.LevelUpData levelUpData)
    {
        if (LevelUpUpdated != null)
        {
            LevelUpUpdated(mainPlayer, levelUpData);
        }
    }

    public static GameState ErrorState = GameState.Login;
    public static int MAX_VISUAL_BANANA_COUNT = 1999999;
    public static string MAX_VISUAL_BANANA_INDICATOR = "+";

    /// <summary>
    /// Filled by SetGameFlow. LoadLevel, LoadNextLevel, LoadPreviousLevel and CheckLevelReady read
    /// it with the indexer, so a LevelType missing from the current flow throws
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<LevelType, LevelInfos> GameFlowScenes = new Dictionary<LevelType, LevelInfos>();
    /// <summary>
    /// Looked up by GetSceneObject, which returns null for a missing or empty id instead of
    /// throwing.
    /// </summary>
    public static Dictionary<string, GameObject> SceneObjects = new Dictionary<string, GameObject>();
    public static Dictionary<string, GameObject> PortalObjects = new Dictionary<string, GameObject>();
    public static List<NPCController> NPCList = new List<NPCController>();
    /// <summary>
    /// Entries are added only through RegisterProjector here, which skips duplicates.
    /// </summary>
    public static List<GameObject> Projectors = new List<GameObject>();
    public static StatusEffects StatusEffects = new StatusEffects();
    public static List<ZipLineController> ZipLines = new List<ZipLineController>();
    public static Dictionary<string, List<string>> SpawnedObjects = new Dictionary<string, List<string>>();

    // Display is just for editor display purpose. World editor need more info than those stored in enum.
    public static string LevelName = string.Empty;
    public static string DisplayLevelName = string.Empty;
    public static GameModes GameMode = GameModes.Normal;
    /// <summary>
    /// Reset to zero together with IdolCollectedCount by ResetLevelParameters.
    /// </summary>
    public static int IdolTotalCount = 0;
    public static int IdolCollectedCount = 0;
    /// <summary>
    /// Holds idol names with their last "_" suffix removed, without duplicates; see AddIdolType.
    /// </summary>
    public static List<string> IdolPrefabTypes = new List<string>();

    public static int EffectLevel = -1;

    // game flow:
    public static bool ServerRoomReady = false;
    public static bool SpawnDone = false;

    /// <summary>
    /// Zero means "not set": LoadLevelFinished then reports a duration of 0 and resets this field
    /// and LoadStartLevel afterwards.
    /// </summary>
    public static float LoadStartTime = 0f;
    public static string LoadStartLevel = string.Empty;
    public static int FPSTest = 0;
    public static bool MonkeyBlastFixedUpdate = false;

    // Planes:
    public static GameObject Plane0;
    public static GameObject Plane1;

    // Scene rsources (object used in multiple places in code)
    public static WorldGraphDefines.LevelInfo InfoLevel = null;

    // User Infos
    public static A2m.Server.UserAccessRight AccessRights = A2m.Server.UserAccessRight.ALL;
    /// <summary>
    /// Read by FireSubscribeStatusUpdated and OnApplicationQuit, which pick a different exit URL
    /// for subscribers and non-subscribers.
    /// </summary>
    public static bool Subscribe = false;
    public static bool HasGuestPass = false;

    public static JabberManager JabberManager = null;
    private static CrispManager _crispManager = null;

    public static bool TraceInitialLoading = true;

    public static AcessibilityPointLogger AcessibilityPointLogger = null;

    public static int BananasLevelStart = 0;

    /// <summary>
    /// Exposed through Manager. LoadNextLevel, LoadPreviousLevel, SceneBuilt and LoadLevelFinished
    /// dereference it, so it must be assigned before those run.
    /// </summary>
    private static GameFlowManager _flowManager = null;

    private static GlobalHud _globalHud = null;

    private static SlaveController _slaveController = null;
    private static UITutorialManager _tutorialManager = null;
    private static TutorialTriggerController _tutorialTriggerController = null;

    private static HUDWindow _hudWindow = null;
    /// <summary>
    /// Created eagerly, unlike most services here, so ContextualPopup is non-null until something
    /// assigns null.
    /// </summary>
    private static ContextualPopup _contextualPopup = new ContextualPopup();
    private static QuestManager _questManager = null;
    private static VoiceOverController _voiceOverController = null;
    private static VideoController _videoController = null;
    private static InventoryManager _inventoryManager = null;

    private static Camera _sceneCamera = null;
    private static CameraManager _cameraManager = null;
    private static GameObject _player = null;
    private static CharacterController _characterController = null;
    private static PlayerController _playerController = null;
    private static GameObject _slave = null;
    private static InputController _inputController = null;

    private static DebugToolsManager _debugToolsManager = null;
    private static NGGManager.Debug.NGGDebugManager _nggManager = null;

    private static SceneData _sceneData = null;
    private static SceneBuilder _sceneBuilder = null;
    private static RoomManager _roomManager = null;
    private static SyncManager _syncManager = null;
    private static SoundBank _soundBank = null;
    private static MusicBank _musicBank = null;
    private static IconBankManager _iconBankManager = null;
    private static AnimationBankManager _animationBankManager = null;
    private static SkinMeshBankManager _skinMeshBankManager = null;
    private static VFXBankManager _VFXBankManager = null;
    private static SFXBankManager _SFXBankManager = null;
    private static PoolManager _poolManager = null;
    private static UIParty _partyManager = null;
    private static CoroutineManagerFactory _coroutineManagerSet = null;

    private static TextProcessor _textProcessor = null;
    private static WorldGraphXML _worldGraph = null;
    private static ErrorMessagesXML _errorMessages = null;
    private static LoadingHintsXML _hintsMessages = null;
    private static CompanionEventsXML _companionEvents = null;
    private static MinigameMedalRankingXML _minigameRanking = null;
    private static WearablePrefabsXML _wearablePrefabsXML = null;
    private static GiftCardMessagesXML _giftCardMessages = null;
    private static VendorCatalogsXML _vendorCatalogs = null;
    private static TutorialMessageXML _tutorialMessageXML = null;
    private static BadgeRewardsXML _badgeRewardsXML = null;
    private static PetAbilitiesXML _petAbilitiesXML = null;
    private static EventDisplayPopupXML _eventDisplayPopupXML = null;
    private static LootsInfoXML _lootsInfoXML = null;
    private static UseSubConditionInfoXML _useSubConditionInfoXML = null;
    private static PrefabXML _prefabXml = null;
    private static PrefabSelectorsXML _prefabSelectorsXml = null;
    private static CashShopXML _cashShopFilters = null;
    private static DialogXML _dialogXML = null;
    private static RarityFactorXML _rarityFactorXML = null;
    private static EquipmentSlotFactorXML _equipmentFactorXML = null;
    private static RatingFactorXML _ratingFactorXML = null;
    private static StatisticDataXML _statisticData = null;
    private static QuestCatalogXML _questCatalog = null;
    private static TutorialsXML _tutorialsXML = null;
    private static AchievementStaticJson _achievementStaticJson = null;
    private static AchievementCharacterJson _achievementCharacterJson = null;
    private static AchievementProxy _achievementProxy = null;
    private static NamegenSyllablesXML _namegenSyllablesXML = null;

    /// <summary>
    /// Also created eagerly, so LeaderBoardManager reads non-null by default.
    /// </summary>
    private static LeaderBoardManager _leaderBoardManager = new LeaderBoardManager();
    private static UILoading _loadingScreen = null;
    private static UIWarningMsg _warningMsg = null;
    /// <summary>
    /// The state EnableLoadingScreen last applied, tracked separately from the UILoading object. It
    /// stays unchanged while no loading screen is assigned, and it is what the InputController
    /// setter and IsLoadingScreenEnable consult.
    /// </summary>
    private static bool _loadingScreenOn = false;
    private static HousingEditor _housingEditor = null;

    private static bool _isInMinigame = false;
    private static bool _isInMiniGamePodiumState = false;

    private static MusicController _musicController = null;
    
	private static bool _musicOff = false;

    private static bool _newbZoneMusicOff = false;

    private static bool _SFXOff = false;
    private static bool _VOOff = false;

	private static float _VOVolumeAdjustement = 1.0f;

    private static SpawnerController _spawnerController = null;

    private static SetController _setController = null;

    private static StateActEmote _stateActEmote = null;

    private static PlayerStatus _playerStatus = null;

    private static ServerManager _serverManager = null;
    private static ChatManager _chatManager = null;
    private static HoopsManager _hoopsManager = null;
    private static ActivityQuestProxy _activityQuestProxy = null;
    private static InvisibilityManager _invisibilityManager = null;
    private static ColorTonicManager _colorTonicManager = null;
    private static MorphingManager _morphingManager = null;
    private static WeatherManager _weatherManager = null;
    private static StageManager _stageManager = null;
    private static LightThemeManager _lightManager = null;

    /// <summary>
    /// Kept sorted with UIDefines.UIBaseComponentSorter by AddUIWindow and RemoveUIWindow, except
    /// while a null entry sits in the list.
    /// </summary>
    private static List<UIBaseComponent> _uiMasters = new List<UIBaseComponent>();

    private static GameObject _followCamObject = null;

    private static Camera _paperdollCamObject = null;
    private static PaperDollCloner _paperdollCloner = null;

    private static GameObject _paperdollMonkey = null;


    /// <summary>
    /// Field initializers give each instance decorations on and object, animation and VFX levels of
    /// 3, the default quality index.
    /// </summary>
    public class QualityInfos
    {
        public bool decorationLevel = true;
        public int objectLevel = GetDefaultQualityLevel();
        public int animationLevel = GetDefaultQualityLevel();
        public int vfxLevel = GetDefaultQualityLevel();

        public QualityInfos()
        {

        }
    };

    /// <summary>
    /// A single shared instance; QualityInfosSetting returns this reference, so callers change its
    /// fields in place.
    /// </summary>
    private static QualityInfos _qualityInfos = new QualityInfos();

    private static EventPrefabsXML _eventPrefabsXML = null;
    private static PetBattlePetsXML _petBattlePetsXML;
    private static XMLBundleManager _xmlBundleManager = null;
    private static PerformanceToolsManager _performanceToolsManager = null;
    private static ProfilerManager _profilierManager = null;
    
    private static SlashCommands _slashCommands = null;

    /// <summary>
    /// FIFO of (level name, portal) pairs that wait while one best-result request is in flight;
    /// OnBestResultForLevel takes from index 0.
    /// </summary>
    private static List<KeyValuePair<string, PortalController> > _pendingMinigameInfoRequest = new List<KeyValuePair<string, PortalController> >();
	/// <summary>
	/// True from the moment a request is sent until OnBestResultForLevel finds the queue empty;
	/// while true, QueueBestTimeRequest only enqueues.
	/// </summary>
	private static bool _onDoingMinigameRequest = false;
    /// <summary>
    /// The portal waiting for the reply now in flight; it is handed the result and cleared before
    /// the next queued request is sent.
    /// </summary>
    private static PortalController _pendingPortalController = null;

    /// <summary>
    /// Goes through the lazily cached SlaveController, so it is null when no Slave object has been
    /// assigned.
    /// </summary>
    public static PetInformation Pet
    { 
        get
        {
            return SlaveController != null ? SlaveController.PetInformation : null;
        }
    }

    public static MusicController MusicController
    {
        get { return _musicController; }
        set { _musicController = value; }
    }

    public static bool MusicOff
    {
        get { return _musicOff; }
        set { _musicOff = value; }
    }

    public static bool SFXOff
    {
        get { return _SFXOff; }
        set { _SFXOff = value; }
    }

    public static bool VOOff
    {
        get { return _VOOff; }
        set { _VOOff = value; }
    }

	public static float VOVolumeAdjustment
	{
		get { return _VOVolumeAdjustement; }
		set { _VOVolumeAdjustement = value; }
	}

    public static bool IsInMiniGamePodiumState
    {
        get { return _isInMiniGamePodiumState; }
        set { _isInMiniGamePodiumState = value; }
    }

    public static bool IsInMinigame
    {
        get { return _isInMinigame; }
        set { _isInMinigame = value; }
    }

    public static bool NewbZoneMusicOff
    {
        get { return _newbZoneMusicOff; }
        set { _newbZoneMusicOff = value; }
    }

    public static GameFlowManager Manager
    {
        get { return _flowManager; }
        set { _flowManager = value; }
    }

    public static GlobalHud GlobalHud
    {
        get { return _globalHud; }
        set { _globalHud = value; }
    }


    public static TutorialTriggerController TutorialTriggerController
    {
        get { return _tutorialTriggerController; }
        set { _tutorialTriggerController = value; }
    }

    public static CrispManager CrispManager
    {
        get { return _crispManager; }
        set { _crispManager = value; }
    }

    public static HUDWindow HUDWindow
    {
        get { return _hudWindow; }
        set { _hudWindow = value; }
    }

    public static ContextualPopup ContextualPopup
    {
        get { return _contextualPopup; }
        set { _contextualPopup = value; }
    }

	public static ChatManager ChatManager
	{
		get { return _chatManager; }
		set { _chatManager = value; }
	}

	public static HoopsManager HoopsManager
	{
		get { return _hoopsManager; }
		set { _hoopsManager = value; }
	}

   public static ActivityQuestProxy ActivityQuestProxy
    {
        get { return _activityQuestProxy; }
        set { _activityQuestProxy = value; }
    }

    public static InvisibilityManager InvisibilityManager
    {
        get { return _invisibilityManager; }
        set { _invisibilityManager = value; }
    }

    public static ColorTonicManager ColorTonicManager
    {
        get { return _colorTonicManager; }
        set { _colorTonicManager = value; }
    }

    public static MorphingManager MorphingManager
    {
        get { return _morphingManager; }
        set { _morphingManager = value; }
    }

    public static WeatherManager WeatherManager
    {
        get { return _weatherManager; }
        set { _weatherManager = value; }
    }

    public static StageManager StageManager
    {
        get { return _stageManager; }
        set { _stageManager = value; }
    }

    public static LightThemeManager LightManager
    {
        get { return _lightManager; }
        set { _lightManager = value; }
    }

    public static QuestManager QuestManager
    {
        get { return _questManager; }
        set { _questManager = value; }
    }

    public static VoiceOverController VoiceOverController
    {
        get { return _voiceOverController; }
        set { _voiceOverController = value; }
    }

    public static VideoController VideoController
    {
        get { return _videoController; }
        set { _videoController = value; }
    }

    public static UITutorialManager TutorialManager
    {
        get { return _tutorialManager; }
        set { _tutorialManager = value; }
    }

    public static SoundBank SoundBank
    {
        get { return _soundBank; }
        set { _soundBank = value; }
    }

    public static MusicBank MusicBank
    {
        get { return _musicBank; }
        set { _musicBank = value; }
    }

    public static IconBankManager IconBankManager
    {
        get { return _iconBankManager; }
        set { _iconBankManager = value; }
    }

    public static AnimationBankManager AnimationBankManager
    {
        get { return _animationBankManager; }
        set { _animationBankManager = value; }
    }

    public static SkinMeshBankManager SkinMeshBankManager
    {
        get { return _skinMeshBankManager; }
        set { _skinMeshBankManager = value; }
    }

    public static VFXBankManager VFXBankManager
    {
        get { return _VFXBankManager; }
        set { _VFXBankManager = value; }
    }

    public static SFXBankManager SFXBankManager
    {
        get { return _SFXBankManager; }
        set { _SFXBankManager = value; }
    }

    public static PoolManager PoolManager
    {
        get { return _poolManager; }
        set { _poolManager = value; }
    }

    public static UIParty PartyManager
    {
        get { return _partyManager; }
        set { _partyManager = value; }
    }
    
    public static CoroutineManagerFactory CoroutineManagerFactory
    {
        get { return _coroutineManagerSet; }
        set { _coroutineManagerSet = value; }
    }

    public static CameraManager CameraManager
    {
        get { return _cameraManager; }
        set { _cameraManager = value; }
    }  

    /// <summary>
    /// Setting this also caches the Camera component of the object as the scene camera, which may
    /// be null if it has none. Setting null clears both fields.
    /// </summary>
    public static GameObject FollowCamObject
    {
        get 
        {
            return _followCamObject;
        }

        set
        {
            if (value != null)
            {
                _followCamObject = value;
                _sceneCamera = value.GetComponent<Camera>();
            }
            else
            {
                _followCamObject = null;
                _sceneCamera = null;
            }
        }
    }

    /// <summary>
    /// Precedence is the pet battle arena camera, then the cached camera, then a scene search for
    /// an object named "FollowCam". While nothing is found, every read repeats GameObject.Find,
    /// which scans the scene. The setter only replaces the cache, so the arena camera still wins
    /// when present.
    /// </summary>
    public static Camera SceneCamera
    {
        get
        {
            if (GameGlobals.PetBattleArena.PetArenaLevelCamera != null)
            {
                return GameGlobals.PetBattleArena.PetArenaLevelCamera;
            }
            if (_sceneCamera == null)
            {
                // Found lazily so the camera works even when FollowCamObject was never assigned.
                GameObject followCam = GameObject.Find("FollowCam");
                if (followCam != null)
                {
                    _sceneCamera = followCam.GetComponent<Camera>();
                }
            }
            return _sceneCamera;
        }

        set
        {
            _sceneCamera = value;
        }
    }

    public static GameObject Slave
    {
        get { return _slave; }
        set { _slave = value; }
    }

    /// <summary>
    /// The setter caches the CharacterController of a non-null player, then raises
    /// PlayerInstantiated with true for a player and false for null.
    /// </summary>
    public static GameObject Player
    {
        get
        {
            return _player;
        }

        set
        {
            _player = value;
            if (_player != null)
            {
                _characterController = _player.GetComponent<CharacterController>();
            }

            if (PlayerInstantiated != null)
            {
                PlayerInstantiated(_player != null);
            }
        }
    }

    public static CharacterController CharacterController
    {
        get { return _characterController; }
    }

    /// <summary>
    /// Resolved on first read after Slave is set and cached from then on; while Slave is null the
    /// result is null and the lookup is retried on the next read.
    /// </summary>
    public static SlaveController SlaveController
    {
        get
        {
            if (_slaveController == null)
            {
                _slaveController = Slave != null ? Slave.GetComponent<SlaveController>() : null;
            }

            return _slaveController;
        }
    }

    /// <summary>
    /// Same lazy lookup as SlaveController, against the Player object.
    /// </summary>
    public static PlayerController PlayerController
    {
        get
        {
            if (_playerController == null)
            {
                _playerController = _player != null ? _player.GetComponent<PlayerController>() : null;
            }

            return _playerController;
        }
    }

    public static TextProcessor TextProcessor
    {
        get { return _textProcessor; }
        set { _textProcessor = value; }
    }

    public static WorldGraphXML WorldGraph
    {
        get { return _worldGraph; }
        set { _worldGraph = value; }
    }

    public static ErrorMessagesXML ErrorMessages
    {
        get { return _errorMessages; }
        set { _errorMessages = value; }
    }

    public static LoadingHintsXML HintsMessages
    {
        get { return _hintsMessages; }
        set { _hintsMessages = value; }
    }

    public static CompanionEventsXML CompanionEvents
    {
        get { return _companionEvents; }
        set { _companionEvents = value; }
    }

    public static GiftCardMessagesXML GiftCardMessages
    {
        get { return _giftCardMessages; }
        set { _giftCardMessages = value; }
    }

    public static PrefabXML PrefabXML
    {
        get { return _prefabXml; }
        set { _prefabXml = value; }
    }

    public static PrefabSelectorsXML PrefabSelectorsXML
    {
        get { return _prefabSelectorsXml; }
        set { _prefabSelectorsXml = value; }
    }

    public static TutorialMessageXML TutorialMessageXML
    {
        get { return _tutorialMessageXML; }
        set { _tutorialMessageXML = value; }
    }

    public static BadgeRewardsXML BadgeRewardsXML
    {
        get { return _badgeRewardsXML; }
        set { _badgeRewardsXML = value; }
    }

    public static EventDisplayPopupXML EventDisplayPopupXML
    {
        get { return _eventDisplayPopupXML; }
        set { _eventDisplayPopupXML = value; }
    }

    public static LootsInfoXML LootsInfoXML
    {
        get { return _lootsInfoXML; }
        set { _lootsInfoXML = value; }
    }

    public static UseSubConditionInfoXML UseSubConditionInfoXML
    {
        get { return _useSubConditionInfoXML; }
        set { _useSubConditionInfoXML = value; }
    }
    public static VendorCatalogsXML VendorCatalogsXML
    {
        get { return _vendorCatalogs; }
        set { _vendorCatalogs = value; }
    }

    public static CashShopXML CashShopXML
    {
        get { return _cashShopFilters; }
        set { _cashShopFilters = value; }
    }

    public static XMLBundleManager XMLBundleManager
    {
        get { return _xmlBundleManager; }
        set { _xmlBundleManager = value; }
    }

    public static WearablePrefabsXML WearablePrefabsXML
    {
        get { return _wearablePrefabsXML; }
        set { _wearablePrefabsXML = value; }
    }

    /// <summary>
    /// Without the XML this logs a warning and returns a new empty list each call, so additions by
    /// a caller are lost.
    /// </summary>
    public static List<string> WearablePrefabNames
    {
        get
        {
            if (_wearablePrefabsXML != null)
            {
                return _wearablePrefabsXML.WearablePrefabNames;
            }

            Debug.LogWarning("GameFlow.WearablePrefabNames: GameFlow.WearablePrefabsXML == null");
            return new List<string>();
        }
    }

    public static DialogXML DialogXML
    {
        get { return _dialogXML; }
        set { _dialogXML = value; }
    }

    public static RatingFactorXML RatingFactorXML
    {
        get { return _ratingFactorXML; }
        set { _ratingFactorXML = value; }
    }

    public static MinigameMedalRankingXML MinigameRanking
    {
        get { return _minigameRanking; }
        set { _minigameRanking = value; }
    }

    public static RarityFactorXML RarityFactorXML
    {
        get { return _rarityFactorXML; }
        set { _rarityFactorXML = value; }
    }

    public static EquipmentSlotFactorXML EquipmentSlotFactorXML
    {
        get { return _equipmentFactorXML; }
        set { _equipmentFactorXML = value; }
    }

    public static StatisticDataXML StatisticData
    {
        get { return _statisticData; }
        set { _statisticData = value; }
    }

    public static QuestCatalogXML QuestCatalog
    {
        get { return _questCatalog; }
        set { _questCatalog = value; }
    }

    public static TutorialsXML TutorialsXML
    {
        get { return _tutorialsXML; }
        set { _tutorialsXML = value; }
    }

    public static LeaderBoardManager LeaderBoardManager
    {
        get { return _leaderBoardManager; }
        set { _leaderBoardManager = value; }
    }

    public static AchievementStaticJson AchievementStaticJson
    {
        get { return _achievementStaticJson; }
        set { _achievementStaticJson = value; }
    }

    public static AchievementCharacterJson AchievementCharacterJson
    {
        get { return _achievementCharacterJson; }
        set { _achievementCharacterJson = value; }
    }

    public static AchievementProxy AchievementProxy
    {
        get { return _achievementProxy; }
        set { _achievementProxy = value; }
    }

    /// <summary>
    /// Created on first read and never replaced, since there is no setter; every caller shares that
    /// one instance.
    /// </summary>
    public static PetAbilitiesXML PetAbilitiesXML
    {
        get
        {
            if (_petAbilitiesXML == null)
            {
                _petAbilitiesXML = new PetAbilitiesXML();
            }

            return _petAbilitiesXML;
        }
    }

    /// <summary>
    /// Same create-on-first-read pattern as PetAbilitiesXML.
    /// </summary>
    public static NamegenSyllablesXML NamegenSyllablesXML
    {
        get
        {
            if (_namegenSyllablesXML == null)
            {
                _namegenSyllablesXML = new NamegenSyllablesXML();
            }

            return _namegenSyllablesXML;
        }
    }

    public static DebugToolsManager DebugToolsManager
    {
        get { return _debugToolsManager; }
        set { _debugToolsManager = value; }
    }

    public static NGGManager.Debug.NGGDebugManager NGGDebugManager
    {
        get { return _nggManager; }
        set { _nggManager = value; }
    }

    public static GameObject PaperDollMonkey
    {
        get { return _paperdollMonkey; }
        set { _paperdollMonkey = value; }
    }

    public static Camera PaperDollCam
    {
        get { return _paperdollCamObject; }
        set { _paperdollCamObject = value; }
    }

    public static PaperDollCloner PaperdollCloner
    {
        get { return _paperdollCloner; }
        set { _paperdollCloner = value; }
    }

    public static InventoryManager InventoryManager
    {
        get { return _inventoryManager; }
        set { _inventoryManager = value; }
    }

    public static SyncManager SyncManager
    {
        get { return _syncManager; }
        set { _syncManager = value; }
    }

    public static RoomManager RoomManager
    {
        get
        {
            return _roomManager;
        }
        set
        {
            _roomManager = value;
        }
    }

    public static SceneData SceneData
    {
        get { return _sceneData; }
        set { _sceneData = value; }
    }

    public static SceneBuilder SceneBuilder
    {
        get { return _sceneBuilder; }
        set { _sceneBuilder = value; }
    }

    public static SpawnerController SpawnerController
    {
        get { return _spawnerController; }
        set { _spawnerController = value; }
    }

    public static SetController SetController
    {
        get { return _setController; }
        set { _setController = value; }
    }

    public static StateActEmote StateActEmote
    {
        get { return _stateActEmote; }
        set { _stateActEmote = value; }
    }

    public static PlayerStatus PlayerStatus
    {
        get { return _playerStatus; }
        set { _playerStatus = value; }
    }

    public static ServerManager ServerManager
    {
        get { return _serverManager; }
        set { _serverManager = value; }
    }

    public static InputController InputController
    {
        get { return _inputController; }
        // If a loading screen is already up, the new controller is blocked at once so input
        // matches the screen state. In that case the value must not be null, since BlockInput is
        // called on it.
        set
        {
            _inputController = value;

            if (IsLoadingScreenEnable())
            {
                _inputController.BlockInput(true, Manager);
            }
        }
    }

    public static HousingEditor HousingEditor
    {
        get { return _housingEditor; }
        set
        {
            _housingEditor = value;
        }
    }

    public static EventPrefabsXML EventPrefabsXML
    {
        get
        {
            return _eventPrefabsXML;
        }

        set
        {
            _eventPrefabsXML = value;
        }
    }

    public static PetBattlePetsXML PetBattlePetsXML
    {
        get
        {
            return _petBattlePetsXML;
        }
        set
        {
            _petBattlePetsXML = value;
        }
    }

    public static PerformanceToolsManager PerformanceToolsManager
    {
        get { return _performanceToolsManager; }
        set { _performanceToolsManager = value; }
    }

    public static ProfilerManager ProfilerManager
    {
        get { return _profilierManager; }
        set { _profilierManager = value; }
    }

    public static SlashCommands SlashCommands
    {
        get { return _slashCommands; }
        set { _slashCommands = value; }
    }

    public static List<UIBaseComponent> UIMasters
    {
        get { return _uiMasters; }
    }

    public static UILoading LoadingScreen
    {
        get { return _loadingScreen; }
        set { _loadingScreen = value; }
    }

    public static UIWarningMsg WarningMsg
    {
        get { return _warningMsg; }
        set { _warningMsg = value; }
    }

    public static AssetsInLocalMode _assetsInLocalMode;
    public static AssetsInLocalMode AssetsInLocalMode
    {
        get { return _assetsInLocalMode; }
        set { _assetsInLocalMode = value; }
    }

    private static void FindManager()
    {
        if (_flowManager == null)
        {
            GameObject managers = GameObject.Find("GameManagers");
            if (managers != null)
            {
                _flowManager = managers.GetComponent<GameFlowManager>();
            }
        }
    }

    /// <summary>
    /// Adds the window once, then re-sorts the whole list. Sorting is skipped while any entry is
    /// null, so the comparer never sees a null; the list stays unsorted until a later add or remove
    /// finds no nulls.
    /// </summary>
    public static void AddUIWindow(UIContainer uiItem)
    {
        if (_uiMasters.Contains(uiItem) == false)
        {
            _uiMasters.Add(uiItem);

            bool sort = true;

            foreach (UIContainer item in _uiMasters)
            {
                if (item == null)
                {
                    sort = false;
                    break;
                }
            }

            if (sort)
            {
                _uiMasters.Sort(new UIDefines.UIBaseComponentSorter());
            }
        }
    }

    /// <summary>
    /// Mirrors AddUIWindow: removes the window if present, then re-sorts unless a null entry
    /// remains.
    /// </summary>
    public static void RemoveUIWindow(UIContainer uiItem)
    {
        if (_uiMasters.Contains(uiItem))
        {
            _uiMasters.Remove(uiItem);

            bool sort = true;

            foreach (UIContainer item in _uiMasters)
            {
                if (item == null)
                {
                    sort = false;
                    break;
                }
            }

            if (sort)
            {
                _uiMasters.Sort(new UIDefines.UIBaseComponentSorter());
            }
        }
    }

    /// <summary>
    /// Turns the loading screen on or off and keeps input blocking and, optionally, the HUD in step
    /// with it. Calls that match the current state change nothing, and with no loading screen
    /// assigned nothing is recorded.
    /// </summary>
    public static void EnableLoadingScreen(bool enable, bool applyToHUD)
    {
        // Tracing runs only during the initial load, meaning before a loading screen exists or
        // before its init sequence is done; the log line includes the caller to show who toggled
        // it.
        if (TraceInitialLoading && (_loadingScreen == null || !_loadingScreen.InitSequenceDone))
        {
            string debugString = "LOAD_ELS: " + enable + " | " + applyToHUD + " /// " + _loadingScreenOn;

            if (_loadingScreen == null)
            {
                debugString += "| null";
            }

            debugString += " [" + GameHelpers.GetCallingMethod() + "]";

            LogFacade.debug(LogFacade.Context.GameFlow, debugString);
        }

        // The early compare makes repeated enable(true) calls cheap and keeps BlockInput calls
        // paired one-for-one with state changes.
        if (_loadingScreen && _loadingScreenOn != enable)
        {
            _loadingScreenOn = enable;

            if (InputController != null)
            {
                InputController.BlockInput(enable, Manager);
            }
            _loadingScreen.EnableLoading(enable);
            
            // The HUD is hidden while loading and shown again when loading ends, and only if the
            // caller asked for it; CheckLevelReady asks only for the Play level.
            if (applyToHUD && _hudWindow != null)
            {
                _hudWindow.EnabledHUD(!enable);
            }
        }
    }

    /// <summary>
    /// Need to be call once sequence is ended.
    /// If not, LoadingScreen is using a coroutine to hide himself !
    /// We should call function LoadingScreen.Hide() in Base Sequence to clean all probable
    /// pending request / information before loading a level and BEFORE calling Application.LoadLevel!!!
    /// Othewise, you may face strange behaviour and will waste precious time to find where things go wrong !!!
    /// </summary>
    public static void HideLoadingScreenImmediately()
    {
        // Clears the flag and hides the screen without the coroutine. Unlike
        // EnableLoadingScreen(false), it does not touch input blocking or the HUD.
        if (_loadingScreen && _loadingScreenOn)
        {
            _loadingScreenOn = false;
            _loadingScreen.HideImmediately();
        }
    }

    /// <summary>
    /// Reports the tracked flag, not the UILoading object's own state.
    /// </summary>
    public static bool IsLoadingScreenEnable()
    {
        return _loadingScreenOn;
    }

    /// <summary>
    /// Passes the name through unchanged unless event prefab data is loaded and reports an active
    /// event.
    /// </summary>
    public static string ResolveEventPrefab(string prefabName)
    {
        if (EventPrefabsXML != null && EventPrefabsXML.HasEvent)
        {
            return EventPrefabsXML.Resolve(prefabName);
        }

        return prefabName;
    }

	/// <summary>
	/// Unlike the other resolve methods, this overload skips the HasEvent check, because the event
	/// id is given explicitly.
	/// </summary>
	public static string ResolveEventPrefab(int eventId, string prefabName)
	{
		if (EventPrefabsXML != null)
		{
			return EventPrefabsXML.Resolve(prefabName, eventId);
		}

		return prefabName;
	}

    /// <summary>
    /// Same rule as the single-name overload, applied to a list. Without an event it returns the
    /// caller's own list, not a copy.
    /// </summary>
    public static List<string> ResolveEventPrefabs(List<string> prefabNames)
    {
        if (EventPrefabsXML != null && EventPrefabsXML.HasEvent)
        {
            return EventPrefabsXML.Resolve(prefabNames);
        }

        return prefabNames;
    }

    /// <summary>
    /// Maps an event prefab name back the other way; with no active event the name comes back as
    /// given.
    /// </summary>
    public static string InverseResolveEventPrefab(string prefabName)
    {
        if (EventPrefabsXML != null && EventPrefabsXML.HasEvent)
        {
            return EventPrefabsXML.InverseResolve(prefabName);
        }

        return prefabName;
    }

    /// <summary>
    /// Contains makes each registration a linear scan, and it keeps a projector from being listed
    /// twice.
    /// </summary>
    public static void RegisterProjector(GameObject projetor)
    {
        if(!Projectors.Contains(projetor))
            Projectors.Add( projetor );
    }
    public static void AddIdolType(GameObject idolObj)
    {
        // Drops everything from the last underscore, so "Idol_03" gives "Idol". A name with no
        // underscore makes LastIndexOf return -1, and Remove(-1) throws
        // ArgumentOutOfRangeException.
        string type = (idolObj.name.Remove(idolObj.name.LastIndexOf("_")));
        if( !IdolPrefabTypes.Contains(type) )
            IdolPrefabTypes.Add(type);
    }

    public static void ResetLevelParameters()
    {
        IdolCollectedCount = 0;
        IdolTotalCount = 0;
    }

    public static void LoadNextLevel()
    {
        // Needs Manager to be set. The next level comes from the current flow's insertion order,
        // and the current level is returned when nothing follows.
        LevelType nextLevel = GetNextLevel(Manager.CurrentLevel);
        // The flow's last scene has no next level to load.
        if (nextLevel == Manager.CurrentLevel)
            return;

        GameFlowScenes[nextLevel].Conditions["Requested"] = true;

        CheckLevelReady(nextLevel);
    }

    public static void LoadPreviousLevel()
    {
        // For the first scene of the flow GetPreviousLevel returns the current level, so this
        // requests the current scene again.
        LevelType previousLevel = GetPreviousLevel(Manager.CurrentLevel);

        GameFlowScenes[previousLevel].Conditions["Requested"] = true;

        CheckLevelReady(previousLevel);
    }

    public static void LoadLevel(LevelType LevelTypeToLoad)
    {
        // Throws KeyNotFoundException if the current flow has no entry for this type.
        GameFlowScenes[LevelTypeToLoad].Conditions["Requested"] = true;

        CheckLevelReady(LevelTypeToLoad);
    }

    /// <summary>
    /// Marks the named condition true on every scene that declares it, in table order, and stops at
    /// the first scene that becomes ready and loads. For example, if two scenes both declare "X"
    /// and the first one loads, the second never gets its "X" set.
    /// </summary>
    public static void SendEvent(string eventName)
    {
        foreach (KeyValuePair<LevelType, LevelInfos> flow in GameFlowScenes)
        {
            if (flow.Value.Conditions.ContainsKey(eventName))
            {
                flow.Value.Conditions[eventName] = true;

                if (CheckLevelReady(flow.Key))
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A scene is ready when no condition is false. For example, Play with {Requested: true, X:
    /// false} stays put until SendEvent("X") makes every value true. It then loads and returns
    /// true; otherwise it returns false.
    /// </summary>
    private static bool CheckLevelReady(LevelType levelType)
    {
        Debug.Log("levelType : " + levelType);

        if (!GameFlowScenes[levelType].Conditions.ContainsValue(false))
        {
            Debug.Log("GameFlowScenes[levelType].Conditions.ContainsValue(false)");

            bool isPlayLevel = (levelType == LevelType.Play);

            // For Play, InfoLevel is resolved from LevelName before the load, which needs
            // WorldGraph to be set, and OnChangeLevel fires so listeners react before the scene
            // switch.
            if (isPlayLevel)
            {
                InfoLevel = WorldGraph.GetInfoLevel(LevelName);
                FireOnChangeLevel();
            }

            // The HUD is tied to the loading screen only for Play; other scenes leave the HUD
            // alone.
            EnableLoadingScreen(true, isPlayLevel);

            Debug.Log(LogFacade.Context.GameFlow + "=============== CheckLevelReady Application.LoadLevel(" + GameFlowScenes[levelType].SceneName + ")");
            Application.LoadLevel(GameFlowScenes[levelType].SceneName);

            // Only the "Requested" flags are cleared, on every scene. Event conditions stay true,
            // so a later request for a scene whose events already fired loads immediately.
            ResetConditions();
            return true;
        }

        Debug.LogWarning("CheckLevelReady false");
        return false;
    }

    /// <summary>
    /// Marks the Manager as loading and stamps the start time; LoadLevelFinished clears the flag
    /// again.
    /// </summary>
    public static void SceneBuilt()
    {
        Manager.ProcessingLoadingLevel = true;
        Manager.LoadingLevelStartTime = Time.time;
    }

    public static void LoadLevelFinished()
    {
        // Seconds since LoadStartTime, truncated when cast to int. For example, 12.5 to 15.9 gives
        // 3.4, reported as 3; an unset start time reports 0.
        float loadingDuration = 0f;

        if (LoadStartTime != 0f)
        {
            loadingDuration = Time.time - LoadStartTime;
        }

        // Needs the player's character data to be loaded, since its GlobalLevel is cast to ushort
        // for the event.
        Analytics.Kontagent.TrackCustomEvent(LevelName, "Portal", "Arrival", LoadStartLevel, (int)loadingDuration, (ushort)GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel, null);

        // Cleared so the next arrival does not reuse this start time or origin level.
        LoadStartTime = 0f;
        LoadStartLevel = string.Empty;

        Manager.ProcessingLoadingLevel = false;

        GameFlowExternalInteraction.OnLevelLoad(LevelName);

        // In a standalone build the video curtain opens over 2 seconds, before
        // OnLevelLoadedAndReady listeners run.
        if (Configuration.IsStandalone && VideoController != null)
        {
            VideoController.CurtainUp(2f);
        }

        if (OnLevelLoadedAndReady != null)
        {
            OnLevelLoadedAndReady(LevelName);
        }

        DebugToolsManager.SetupDevUser(true);
    }

    /// <summary>
    /// Leaves every other condition as it is; see CheckLevelReady.
    /// </summary>
    public static void ResetConditions()
    {
        foreach (KeyValuePair<LevelType, LevelInfos> flow in GameFlowScenes)
        {
            flow.Value.Conditions["Requested"] = false;
        }
    }

    /// <summary>
    /// An empty, null or unknown id gives null; ContainsKey runs first, so no KeyNotFoundException
    /// is thrown.
    /// </summary>
    public static GameObject GetSceneObject(string objectId)
    {
        GameObject sceneObject = null;

        if (!string.IsNullOrEmpty(objectId))
        {
            sceneObject = SceneObjects.ContainsKey(objectId) ? SceneObjects[objectId] : null;
        }

        return sceneObject;
    }

    /// <summary>
    /// Walks the table in enumeration order and returns the key after currentLevel. For the server
    /// flow without login, Init gives AvatarEditor. A level that is last, or not in the table,
    /// comes back unchanged.
    /// </summary>
    public static LevelType GetNextLevel(LevelType currentLevel)
    {
        Dictionary<LevelType, LevelInfos>.Enumerator iterator = GameFlowScenes.GetEnumerator();

        LevelType result = currentLevel;

        while(iterator.MoveNext())
        {
            if (iterator.Current.Key == currentLevel)
            {
                // The last scene has no next and returns itself.
                if (iterator.MoveNext())
                    result = iterator.Current.Key;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Remembers the last key seen before the match. For the level editor flow, AvatarEditor gives
    /// Login, and the first scene returns itself. The loop calls MoveNext before testing the flag,
    /// so one extra step happens after the match but the result is not touched. If currentLevel is
    /// absent, the result ends as the last key in the table.
    /// </summary>
    public static LevelType GetPreviousLevel(LevelType currentLevel)
    {
        Dictionary<LevelType, LevelInfos>.Enumerator iterator = GameFlowScenes.GetEnumerator();

        LevelType result = currentLevel;

        bool nextIsResult = false;

        // MoveNext is evaluated before nextIsResult, so after the match the enumerator advances
        // once more and then the loop stops.
        while (iterator.MoveNext() && !nextIsResult)
        {
            if (iterator.Current.Key == currentLevel)
            {
                nextIsResult = true;
            }
            else
            {
                result = iterator.Current.Key;
            }
        }

        return result;
    }

    /// <summary>
    /// The flow order is Init, Login, AvatarEditor, LevelEditorMap, Play. LoadWebConfig, LevelMenu
    /// and MonkeyBlaster have no entry, so loading them by type throws.
    /// </summary>
    private static void SetLevelEditorFlow()
    {
        GameFlowScenes.Clear();
        GameFlowScenes.Add(LevelType.Init, new LevelInfos("LEInit"));
        GameFlowScenes.Add(LevelType.Login, new LevelInfos("MQGameLogin"));
        GameFlowScenes.Add(LevelType.AvatarEditor, new LevelInfos("MQGameAvatarEditor"));
        GameFlowScenes.Add(LevelType.LevelEditorMap, new LevelInfos("LEMap"));
        GameFlowScenes.Add(LevelType.Play, new LevelInfos("ServerPlay"));
    }

    /// <summary>
    /// Login sits between Init and AvatarEditor only when the Unity login screen is wanted; without
    /// it, the next level after Init is AvatarEditor. LevelMenu and MonkeyBlaster come after Play,
    /// so Play's next level is LevelMenu.
    /// </summary>
    private static void SetServerFlow(bool unityLoginScreen)
    {
        GameFlowScenes.Clear();
        GameFlowScenes.Add(LevelType.LoadWebConfig, new LevelInfos("ServerLoadWebConfig"));
        GameFlowScenes.Add(LevelType.Init, new LevelInfos("ServerInit"));

        if (unityLoginScreen)
        {
            GameFlowScenes.Add(LevelType.Login, new LevelInfos("MQGameLogin"));
        }

        GameFlowScenes.Add(LevelType.AvatarEditor, new LevelInfos("MQGameAvatarEditor"));
        GameFlowScenes.Add(LevelType.LevelEditorMap, new LevelInfos("LEMap"));
        GameFlowScenes.Add(LevelType.Play, new LevelInfos("ServerPlay"));
        GameFlowScenes.Add(LevelType.LevelMenu, new LevelInfos("MQGameSceneMenu"));
        GameFlowScenes.Add(LevelType.MonkeyBlaster, new LevelInfos("MonkeyBlaster"));
    }

    /// <summary>
    /// A single-scene flow, so next and previous of Init both return Init.
    /// </summary>
    private static void SetDownloaderFlow()
    {
        GameFlowScenes.Clear();
        GameFlowScenes.Add(LevelType.Init, new LevelInfos("Downloader"));
    }

    /// <summary>
    /// GamePlay reaches the default branch and does not clear the table, so any flow built earlier
    /// stays in place.
    /// </summary>
    public static void SetGameFlow(GameFlowType gameFlowType)
    {
        switch (gameFlowType)
        {
            case GameFlowType.LevelEditor:
            {
                SetLevelEditorFlow();
                break;
            }

            case GameFlowType.Server:
            {
                SetServerFlow(false);
                break;
            }

            case GameFlowType.ServerPlusLoginScreen:
            {
                SetServerFlow(true);
                break;
            }
            case GameFlowType.Downloader:
            {
                SetDownloaderFlow();
                break;
            }
            default:
                break;
        }
    }

    #endregion

    #region Loading Management

    private static bool _isQualitySettingsAppliedOnLevelStart = false;
    private static GameQualitySettingsMode _gameQualitySettingsMode = GameQualitySettingsMode.Auto;

    static public bool IsQualitySettingsAppliedOnLevelStart
    {
        get { return _isQualitySettingsAppliedOnLevelStart; }
        set { _isQualitySettingsAppliedOnLevelStart = value; }
    }

    static public GameQualitySettingsMode CurrentGameQualitySettingsMode
    {
        get { return _gameQualitySettingsMode; }
        set 
        {
            _gameQualitySettingsMode = value;
        }

    }

    /// <summary>
    /// Reading this can change the engine state: a configured maximum of 0 or 1 forces Unity to
    /// quality 0 or 1 and reports Low. Otherwise the six levels map in two bands, 0/1/2 to
    /// Low/Medium/High for Auto and 3/4/5 to Low/Medium/High for Manual. For example, level 4 reads
    /// as Medium, and an index outside 0–5 reads as Low.
    /// </summary>
    static public GameQualitySettings CurrentGameQualitySettings
    {
        get
        {
            if (Configuration.GetQualitySettingsMaximum() == 0)
            {
                if (QualitySettings.GetQualityLevel() != GetQualityLevel("fastest"))
                {
                    QualitySettings.SetQualityLevel(GetQualityLevel("fastest"));
                }
                return GameQualitySettings.Low;
            }

            if (Configuration.GetQualitySettingsMaximum() == 1)
            {
                if (QualitySettings.GetQualityLevel() != GetQualityLevel("fast"))
                {
                    QualitySettings.SetQualityLevel(GetQualityLevel("fast"));
                }
                return GameQualitySettings.Low;
            }

            if (QualitySettings.GetQualityLevel() == GetQualityLevel("fastest"))
			{
                return GameQualitySettings.Low;
			}

			if (QualitySettings.GetQualityLevel() == GetQualityLevel("fast"))
			{
                return GameQualitySettings.Medium;
			}

			if (QualitySettings.GetQualityLevel() == GetQualityLevel("simple"))
			{
                return GameQualitySettings.High;
			}

			if (QualitySettings.GetQualityLevel() == GetQualityLevel("good"))
			{
                return GameQualitySettings.Low;
			}

			if (QualitySettings.GetQualityLevel() == GetQualityLevel("beautiful"))
			{
                return GameQualitySettings.Medium;
			}

			if (QualitySettings.GetQualityLevel() == GetQualityLevel("fantastic"))
			{
                return GameQualitySettings.High;
			}

            return GameQualitySettings.Low;
        }

        // The configured cap wins and the value is ignored. Otherwise the mode picks the band: in
        // Auto, High sets level 2, and in Manual it sets level 5, which the getter reads back as
        // High. Count matches no case and changes nothing.
        set
        {
            if (Configuration.GetQualitySettingsMaximum() == 0)
            {
                QualitySettings.SetQualityLevel(GetQualityLevel("fastest"));
                return;
            }

            if (Configuration.GetQualitySettingsMaximum() == 1)
            {
                QualitySettings.SetQualityLevel(GetQualityLevel("fast"));
                return;
            }

            bool auto = (GameFlow.CurrentGameQualitySettingsMode == GameQualitySettingsMode.Auto);

            switch (value)
            {
                case GameQualitySettings.Low:
                    QualitySettings.SetQualityLevel(auto ? GetQualityLevel("fastest") : GetQualityLevel("good"));
                break;

                case GameQualitySettings.Medium:
                    QualitySettings.SetQualityLevel(auto ? GetQualityLevel("fast") : GetQualityLevel("beautiful"));
                break;

                case GameQualitySettings.High:
                    QualitySettings.SetQualityLevel(auto ? GetQualityLevel("simple") : GetQualityLevel("fantastic"));
                break;
            }
        }
    }


    /// <summary>
    /// No setter; callers change the shared instance's fields directly.
    /// </summary>
    static public QualityInfos QualityInfosSetting
    {
        get { return _qualityInfos; }
    }

    #endregion

    #region Log / Debug

    /// <summary>
    /// Every Log, LogWarning, LogError and DevLog here is dropped unless a DebugToolsManager exists
    /// and its DebugMode is on.
    /// </summary>
    static public void Log(string log)
    {
        if(DebugToolsManager && DebugToolsManager.DebugMode)
        Debug.Log(LogFacade.Context.GameFlow + log);
    }

    static public void Log(string log, UnityEngine.Object obj)
    {
        if (DebugToolsManager && DebugToolsManager.DebugMode)
        Debug.Log(LogFacade.Context.GameFlow + log + " " + obj);
    }

    static public void LogWarning(string log)
    {
        if(DebugToolsManager && DebugToolsManager.DebugMode)
        Debug.LogWarning(log);
    }

    static public void LogWarning(string log, UnityEngine.Object obj)
    {
        if(DebugToolsManager && DebugToolsManager.DebugMode)
        Debug.LogWarning(log, obj);
    }

    static public void LogError(string log)
    {
        if(DebugToolsManager && DebugToolsManager.DebugMode)
        Debug.LogError(log);
    }

    static public void LogError(string log, UnityEngine.Object obj)
    {
        if (DebugToolsManager && DebugToolsManager.DebugMode)
        Debug.LogError(log, obj);
    }

    /// <summary>
    /// Accepts a message and discards it.
    /// </summary>
    static public void LogX(string log)
    {
    }

    static public void DevLog(object obj, string filter, string log)
    {
        if(DebugToolsManager && DebugToolsManager.DebugMode)
        DebugToolsManager.DevLog(obj, filter, log);
    }

    #endregion

    /// <summary>
    /// Plain grouping with no cap, since -1 disables the max check.
    /// </summary>
    static public string GetFormattedCount(int number)
    {
        return GetFormattedCount(number, -1, null);
    }

    /// <summary>
    /// Groups digits in threes with spaces, counting from the right. If max is not -1 and number
    /// exceeds it, max is shown instead and suffixOnMax, when given, is appended. For example,
    /// 1234567 gives "1 234 567", and 2500000 with max 1999999 and "+" gives "1 999 999+".
    /// </summary>
    static public string GetFormattedCount(int number, int max, string suffixOnMax)
    {
        string result = number.ToString();

        if (max != -1 && number > max)
        {
            result = max.ToString();
        }

        int insertPosition = result.Length;

        // Steps left three characters at a time. The strict "> 0" test keeps a space from ever
        // being put in front, so "123456" becomes "123 456", not " 123 456".
        while (insertPosition > 0)
        {
            insertPosition -= 3;

            if (insertPosition > 0)
            {
                result = result.Insert(insertPosition, " ");
            }
        }

        // The suffix is added only when capping actually happened, so values at or below max get
        // no marker.
        if (max != -1 && number > max && suffixOnMax != null)
        {
            result += suffixOnMax;
        }

        return result;
    }

    /// <summary>
    /// Scans every equipment slot of the local player's character and skips empty slots; it returns
    /// true on the first match by item id.
    /// </summary>
    static public bool PlayerHasItemEquiped(int itemId)
    {
        A2m.Server.CharacterData playerCharacter = GameGlobals.CharacterInfos.PlayerInfos.Character;

        foreach (KeyValuePair<A2m.Server.ItemSubCategory, A2m.Server.ItemDescription> pair in playerCharacter.Equipment.EquipedItems)
        {
            A2m.Server.ItemDescription item = pair.Value;

            if (item != null)
            {
                if (item.ItemId == itemId)
                    return true;
            }
        }

        return false;
    }


    /// <summary>
    /// Event name mapped to the Clock.time at which MarkUserEvent last recorded it; read and
    /// optionally cleared by SendAnalytics.
    /// </summary>
    static public Dictionary<string, double> UserEventTiming = new Dictionary<string, double>();

    /// <summary>
    /// Records the current time for the given event.
    /// </summary>
    static public bool MarkUserEvent(string sEvent)
    {
        double timeNow = Clock.time;
        if (UserEventTiming.ContainsKey(sEvent))
        {
            UserEventTiming[sEvent] = timeNow;
        }
        else
        {
            UserEventTiming.Add(sEvent, timeNow);
        }

        return true;
    }

    /// <summary>
    /// Send analytics info on given event. Clears all timing records when bClear is set.
    /// </summary>
    static public void SendAnalytics(string mqstat, string sEvent, bool bClear)
    {
        double timeNow = Clock.time;

        foreach(KeyValuePair<string, double> userEvent in UserEventTiming)
        {
            double eventTime = userEvent.Value;
            double deltaElapsedTime = timeNow - eventTime;

            string subEvent = "/" + userEvent.Key;


            Omniture.LogOmniture(mqstat, new object[] { sEvent + subEvent, deltaElapsedTime, Configuration.LoginHost });
        }

        if (bClear)
        {
            UserEventTiming.Clear();
        }
    }

    /// <summary>
    /// Only one request is in flight at a time; the others wait in the queue and are sent in
    /// arrival order by OnBestResultForLevel. The level name must be known to WorldGraph, since its
    /// info is read without a null check.
    /// </summary>
    static public void QueueBestTimeRequest(string levelName, PortalController portalController)
    {
        if (_onDoingMinigameRequest)
        {
            _pendingMinigameInfoRequest.Add(new KeyValuePair<string, PortalController>(levelName, portalController));
        }
        else
        {
            _onDoingMinigameRequest = true;
            _pendingPortalController = portalController;

            WorldGraphDefines.LevelInfo level = GameFlow.WorldGraph.GetInfoLevel(levelName);
            // Monkey Blast levels ask for the furthest distance instead of a best result, through
            // a different handler event.
            if (level.IsMonkeyBlast() == true)
            {
                GameGlobals.MinigameHandler.OnMonkeyBlastFurthestDistanceReceived += OnFurthestDistanceMessage;
                GameGlobals.MinigameHandler.MonkeyBlastGetDistanceMsg();
            }
            else
            {
                GameGlobals.MinigameHandler.OnBestResultForLevel += OnBestResultForLevel;
                GameGlobals.MinigameHandler.SendGetBestResultForLevel(levelName);
            }
        }
    }

    /// <summary>
    /// Unsubscribes first so each distance reply is handled once, then feeds the distance into the
    /// shared result path as a float.
    /// </summary>
    static private void OnFurthestDistanceMessage(long distance)
    {
        GameGlobals.MinigameHandler.OnMonkeyBlastFurthestDistanceReceived -= OnFurthestDistanceMessage;
        OnBestResultForLevel(distance);
    }

    /// <summary>
    /// Hands the result to the waiting portal, then sends the next queued request if there is one.
    /// Each resubscribe removes the handler first, so it is never attached twice. With an empty
    /// queue the busy flag is cleared and the handler detached, which does nothing if it was not
    /// attached.
    /// </summary>
    static public void OnBestResultForLevel(float time)
    {
        if (_pendingPortalController != null)
        {
            _pendingPortalController.OnBestResultForLevel(time);
            _pendingPortalController = null;
        }

        if (_pendingMinigameInfoRequest.Count > 0)
        {
            // Taken from the front, so requests are answered in the order they were queued.
            KeyValuePair<string, PortalController> request = _pendingMinigameInfoRequest[0];
            _pendingMinigameInfoRequest.RemoveAt(0);
            _pendingPortalController = request.Value;
            string levelName = request.Key;

            WorldGraphDefines.LevelInfo level = GameFlow.WorldGraph.GetInfoLevel(levelName);
            if (level.IsMonkeyBlast() == true)
            {
                GameGlobals.MinigameHandler.OnMonkeyBlastFurthestDistanceReceived -= OnFurthestDistanceMessage;
                GameGlobals.MinigameHandler.OnMonkeyBlastFurthestDistanceReceived += OnFurthestDistanceMessage;
                GameGlobals.MinigameHandler.MonkeyBlastGetDistanceMsg();
            }
            else
            {
                // The best-result handler stays subscribed while the queue drains, and is added here
                // after a Monkey Blast request; it is removed only once the queue is empty.
                GameGlobals.MinigameHandler.OnBestResultForLevel -= OnBestResultForLevel;
                GameGlobals.MinigameHandler.OnBestResultForLevel += OnBestResultForLevel;
                GameGlobals.MinigameHandler.SendGetBestResultForLevel(levelName);
            }
        }
        else
        {
            _onDoingMinigameRequest = false;

            GameGlobals.MinigameHandler.OnBestResultForLevel -= OnBestResultForLevel;
        }
    }

    static public void OnApplicationQuit()
    {
        // Non-subscribers get the non-member exit page, opened with auto-login, in any built
        // player, and in the editor only when the close popup is configured. Subscribers get the
        // member exit URL only when that popup is configured.
        if (!Subscribe)
        {
            if ((!Application.isEditor) || Configuration.OnGameClosePopup)
            {
                NCPremiumBrowserInteraction.OpenNcHubUrlWithAutoLogin(Configuration.NonMemberExitUrl, false);
            }
        }
        else
        {
            if (Configuration.OnGameClosePopup)
            {
                Application.OpenURL(Configuration.MemberExitUrl);
            }
        }
    }

    public static List<string> Downloaded = new List<string>();
    public static List<string> Unloaded = new List<string>();
    public static NavMesh NavMesh = null;

} // end of class GameFlow
