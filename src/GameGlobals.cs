/*
 * Holds client-wide settings, weapon and slot lookup tables, and the shared network services in
 * one static class. The first read of Connection builds a GameClient and every handler bound to
 * it. ConnectionManager and ExtLevelEditor read Connection, so they trigger that build too.
 * ConnectionReset drops the client so the next read builds a fresh set. The class also keeps
 * shared inspector and tooltip state, an offset that turns server time into a settable clock, and
 * a small spring helper used for smoothing values.
 */
using A2m;
using A2m.Diagnostics;
using A2m.Server;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public static class GameGlobals
{
    /// <summary>
    /// IsDevUser compares a name against this value with both sides lowercased, so the match
    /// ignores case.
    /// </summary>
    public static string DevUser = string.Empty;
    public static string UserSystem = string.Empty;

    public static bool NewCompassMode = false;
    public static float InputDelay = 0.066f;
    public static float Tolerance = 0.1f;

    public const int PLAYER_MAXIMUM_XP_LEVEL = 65;
    public const int PLAYER_MINIMUM_XP_LEVEL = 1;

    /// <summary>
    /// GUI space is fixed at 800x600, while the REQUESTED_SCREEN_* fields below hold the actual
    /// requested resolution; ConvertMousePositionToGUISpace scales from the latter to the former.
    /// </summary>
    public const float DEFAULT_SCREEN_WIDTH = 800.0f;
    public const float DEFAULT_SCREEN_HEIGHT = 600.0f;
    public static int REQUESTED_SCREEN_WIDTH = 800;
    public static int REQUESTED_SCREEN_HEIGHT = 600;

    public static int MonkeyBlastTest = 0;
    public static float MonkeyBlastTest_CannonAngle = 45;

    public static float MonkeyBlastTest_CannonBoostTime = 2f;
    public static float MonkeyBlastTest_CannonBoostTimer = 2f;

    public const float SMOOTH_FPS_VALUE = 0.01666667f;

    /// <summary>
    /// Although named as a rate, this is used as a duration in seconds: CriticallyDampedSpring1D
    /// raises any shorter Time.deltaTime to this value, which caps each step at about 60 steps per
    /// second.
    /// </summary>
    private const float MINIMUM_FRAME_RATE = 0.0166f;

    /// <summary>
    /// Ten sub-categories map to distinct slot indexes 0 through 9; reading a sub-category that is
    /// not listed with the indexer throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<ItemSubCategory, int> SubCategoryToSlotId = new Dictionary<ItemSubCategory, int>() { { ItemSubCategory.Monkey, 0 }, { ItemSubCategory.Face, 1 },
                                                                                                                                { ItemSubCategory.Hair, 2 }, { ItemSubCategory.Head, 3 }, { ItemSubCategory.Neck, 4 }, 
                                                                                                                                { ItemSubCategory.Shoulder, 5 }, { ItemSubCategory.Pants, 6 }, { ItemSubCategory.Hands, 7 }, 
                                                                                                                                { ItemSubCategory.Rear, 8 }, { ItemSubCategory.Feet, 9 } };

    public static List<string> PreloadWeaponPrefabs = new List<string>()
    {
        "WPN_SOC_ChickenZapper01",
        "WPN_PRJ_SpongeBob02",
        "WPN_PRJ_SpongeBobPartyGun01"
    };

    /// <summary>
    /// These are integer ids held in a HashSet, so membership checks are constant time; every id in
    /// NonTrailWeapons and TargetWeapons below also appears in this set.
    /// </summary>
    public static HashSet<int> SocialWeapons = new HashSet<int>()
    {
        888131108,//hornOfPlenty
        304422821,//chickenZapper1
        1893857102,//spamWall01
        449307064,//LordTopHat01
        1024029072,//monkeyBlast01
        1747259468,//jokeEdible01
        1255517857,//WPN_SOC_DagobertFart01
        872384031,//WPN_PRJ_HeartInflator01
        1203863177,//WPN_SOC_CopbotPie01
        2100049546,//WPN_SOC_PieFountain01
        66348599//WPN_SOC_CopbotPie02
    };

    public static HashSet<int> NonTrailWeapons = new HashSet<int>()
    {
        1024029072, // monkeyBlast01
        66348599 // WPN_SOC_CopbotPie02
    };

    public static HashSet<int> TargetWeapons = new HashSet<int>()
    {
        1024029072//monkeyBlast01
    };

    public static HashSet<int> NewbieAllowedEventPopups = new HashSet<int>()
    {
        42 //kangaTamingGame
    };

    public static bool WeaponsAvailableInSocialAreas = true;

    public static string JBossHostUrl;
    public static string LeaderBoardsHostUrl;

    /// <summary>
    /// Field initializers run before this body, and both run before any static member of
    /// GameGlobals is first used, so A2m diagnostic lines go to the plugin log from the start.
    /// </summary>
    static GameGlobals()
    {
        A2m.Diagnostics.Debug.LineWriter = LogFacade.pluginLog;
    }

    /// <summary>
    /// Holds the input name used for interaction; InteractionInput can replace it at run time.
    /// </summary>
    static string _interactionInput = "Interaction";

    // Handlers
    private static AchievementsHandler _achievementsHandler = null;
    /// <summary>
    /// Every handler field stays null until the Connection getter first runs. ConnectionReset does
    /// not clear them; they are only replaced when Connection builds a new client.
    /// </summary>
    private static CashShopHandler _cashShopHandler = null;
    private static CharacterInfoHandler _characterHandler = null;
    private static CharacterInfosManager _characterInfos = null;
    private static ChatHandler _chatHandler = null;
    private static ConnectionManager _manager = null;
    private static DebugHandler _debugHandler = null;
    private static DescriptionHandler _descriptionHandler = null;
    private static EmailHandler _emailHandler = null;
    private static ExtLevelEditor _extLevEd = null;
    private static FriendsHandler _friendsHandler = null;
    private static GameClient _client = null;
    private static GameCommandHandler _gameCommandHandler = null;
    private static GroupHandler _groupHandler = null;
    private static GuildHandler _guildHandler = null;
    private static HotbarHandler _hotbarHandler = null;
    private static InventoryHandler _inventoryHandler = null;
    private static ItemHandler _itemHandler = null;
    private static LocalizationHandler _localizationHandler = null;
    private static LootHandler _lootHandler = null;
    private static NpcHandler _npcHandler = null;
    private static MinigameHandler _minigameHandler = null;
    private static MigrationsHandler _migrationsHandler = null;
    private static ReportMessageHandler _reportMessageHandler = null;
    private static TradeHandler _tradeHandler = null;
    private static WarningMessageHandler _warningMessageHandler = null;
    private static ZoneControlHandler _zoneControlHandler = null;
    private static SupergiveHandler _supergiveHandler = null;
    private static HousingHandler _housingHandler = null;
    private static PingHandler _pingHandler = null;
    private static PetHandler _petHandler = null;
    private static MessageCenterHandler _messageCenterHandler = null;
    private static RoomHandler _roomHandler = null;
    private static PetBattleHandler _petBattleHandler = null;
    private static PetBattleArena _petBattleArena;

    /// <summary>
    /// None of these getters creates anything: read before Connection has run, each returns null.
    /// </summary>
    public static LootHandler LootHandler
    {
        get { return _lootHandler; }
    }

    public static GroupHandler GroupHandler
    {
        get { return _groupHandler; }
    }

    public static GameCommandHandler CommandHandler
    {
        get { return _gameCommandHandler; }
    }

    public static HotbarHandler HotbarHandler
    {
        get { return _hotbarHandler; }
    }

    public static FriendsHandler FriendsHandler
    {
        get { return _friendsHandler; }
    }

    public static CharacterInfoHandler CharacterHandler
    {
        get { return _characterHandler; }
    }

    public static NpcHandler NpcHandler
    {
        get { return _npcHandler; }
    }

    public static MinigameHandler MinigameHandler
    {
        get { return _minigameHandler; }
    }

    public static InventoryHandler InventoryHandlerInfo
    {
        get { return _inventoryHandler; }
    }

    public static CharacterInfosManager CharacterInfos
    {
        get { return _characterInfos; }
    }

    public static GuildHandler GuildHandlerInfo
    {
        get { return _guildHandler; }
    }

    public static DescriptionHandler DescriptionHandlerInfo
    {
        get { return _descriptionHandler; }
    }

    public static LocalizationHandler LocalizationHandler
    {
        get { return _localizationHandler; }
    }

    public static ZoneControlHandler ZoneControlHandler
    {
        get { return _zoneControlHandler; }
    }

    public static WarningMessageHandler WarningMessageHandler
    {
        get { return _warningMessageHandler; }
    }

    public static ReportMessageHandler ReportMessageHandler
    {
        get { return _reportMessageHandler; }
    }

    public static SupergiveHandler SupergiveHandler
    {
        get { return _supergiveHandler; }
    }

    public static HousingHandler HousingHandler
    {
        get { return _housingHandler; }
    }

    public static TradeHandler TradeHandler
    {
        get { return _tradeHandler; }
    }

    public static CashShopHandler CashShopHandler
    {
        get { return _cashShopHandler; }
    }

    public static AchievementsHandler AchievementsHandler
    {
        get { return _achievementsHandler; }
    }

    public static MigrationsHandler MigrationsHandler
    {
        get { return _migrationsHandler; }
    }

    public static DebugHandler DebugHandler
    {
        get { return _debugHandler; }
    }

    public static ItemHandler ItemHandler
    {
        get { return _itemHandler; }
    }

    public static EmailHandler EmailHandler
    {
        get { return _emailHandler; }
    }

    public static ChatHandler ChatHandler
    {
        get { return _chatHandler; }
    }

    public static PingHandler PingHandler
    {
        get { return _pingHandler; }
    }

    public static PetHandler PetHandler
    {
        get { return _petHandler; }
    }

    public static MessageCenterHandler MessageCenterHandler
    {
        get { return _messageCenterHandler; }
    }

    public static RoomHandler RoomHandler
    {
        get { return _roomHandler; }
    }

    /// <summary>
    /// Returns the one shared instance that SetInspectedObject and ResetInspector mutate in place,
    /// so holders of the reference always see the current inspection.
    /// </summary>
    public static InspectorDefines.InspectedObjectInfos InspectorData
    {
        get { return _inspectorData; }
    }

    public static PetBattleHandler PetBattleHandler
    {
        get { return _petBattleHandler;}
    }

    public static PetBattleArena PetBattleArena
    {
        get { return _petBattleArena; }
    }

    public static string InteractionInput
    {
        get { return _interactionInput; }
        set { _interactionInput = value; }
    }

    /// <summary>
    /// These are the mouse and player positions recorded at the last accepted mouse movement;
    /// SetInspectedObject compares against them to decide whether an inspection is allowed.
    /// </summary>
    static Vector2 _lastInspectMousePosition = Vector2.zero;
    static Vector3 _lastInspectPlayerPosition = Vector3.zero;

    /// <summary>
    /// While locked, SetInspectedObject leaves the inspector data unchanged; ResetInspector still
    /// clears it.
    /// </summary>
    public static void LockInspector(bool lockInspector)
    {
        _lockInspector = lockInspector;
    }

    /// <summary>
    /// This is the Time.time at which a non-null tooltip was last set; SetToolTip measures its
    /// grace period from here.
    /// </summary>
    private static float _toolTipSetTime;
    private static GameObject _toolTip;
    static InspectorDefines.InspectedObjectInfos _inspectorData = new InspectorDefines.InspectedObjectInfos();

    static bool _lockInspector = false;
    static int _mainCharacterID = 0;

    static bool _isCustomizationDone = false;

    public static bool RoomManagerCharacterIsInit
    {
        get { return GameGlobals._roomManagerCharacterIsInit; }
        set { GameGlobals._roomManagerCharacterIsInit = value; }
    }

    public static int PlayerMaxHealth
    {
        get { return _playerMaxHealth; }
        set { _playerMaxHealth = value; }
    }

    public static int PlayerHealth
    {
        get { return _playerHealth; }
        set { _playerHealth = value; }
    }

    static string _loginHostPort = null;
    static string _lastLoginError = null;
    static GameObject _focusTextField = null;
    static bool _roomManagerCharacterIsInit = false;
    static int _playerMaxHealth = 1;
    static int _playerHealth = 1;

    /// <summary>
    /// The setter swaps in a whole new dictionary, so references taken earlier keep the old
    /// contents.
    /// </summary>
    static Dictionary<CharacterInfoHandler.ExternalProperties, string> _ssoInfo = new Dictionary<CharacterInfoHandler.ExternalProperties, string>();

    public static Dictionary<CharacterInfoHandler.ExternalProperties, string> SSOInfo
    {
        get { return _ssoInfo; }
        set { _ssoInfo = value; }
    }

    public static string LoginHostPort
    {
        get { return _loginHostPort; }
        set { _loginHostPort = value; }
    }

    public static string LastLoginError
    {
        get { return _lastLoginError; }
        set { _lastLoginError = value; }
    }

    public static int MainCharacterID
    {
        get { return _mainCharacterID; }
        set { _mainCharacterID = value; }
    }

    public static GameObject FocusTextField
    {
        get { return _focusTextField; }
        set { _focusTextField = value; }
    }

    private static Notifier _Notifier;

    public static GameObject GetToolTip()
    {
        return _toolTip;
    }

    /// <summary>
    /// Always returns true whatever the address; it is passed as the prefetch callback to
    /// GameClient in web player or editor builds, and to JabberHandler.
    /// </summary>
    public static bool PrefetchSocketPolicy(string ip, int port)
    {
        return true;
    }

    /// <summary>
    /// On first read, creates the client and then every handler around it. Order matters:
    /// LocalizationHandler and ItemHandler are built before the handlers that take them, and
    /// PetBattleHandler before PetBattleArena.
    /// </summary>
    public static GameClient Connection
    {
        get
        {
            if (_client == null)
            {
                // If we run in WebPlayer mode and require socket policy prefetch, we need to call back to this class.
                // Otherwise we just send NULL to configure it.
                if (UnityEngine.Application.isWebPlayer || UnityEngine.Application.isEditor)
                { _client = new GameClient(PrefetchSocketPolicy); }
                else
                { _client = new GameClient(null); }

                _petHandler = new PetHandler(_client);
                _messageCenterHandler = new MessageCenterHandler(_client);
                _localizationHandler = new LocalizationHandler(_client);
                _itemHandler = new ItemHandler(_client);
                _inventoryHandler = new InventoryHandler(_client, _itemHandler);
                _descriptionHandler = new DescriptionHandler(_client, _localizationHandler, _itemHandler);
                _characterHandler = new CharacterInfoHandler(_client, _localizationHandler, _itemHandler);
                _groupHandler = new GroupHandler(_client);
                _npcHandler = new NpcHandler(_client, _localizationHandler, _itemHandler);
                _minigameHandler = new MinigameHandler(_client);
                _roomHandler = new RoomHandler(_client);
                _hotbarHandler = new HotbarHandler(_client, _itemHandler);
                _gameCommandHandler = new GameCommandHandler(_client);
                _friendsHandler = new FriendsHandler(_client);
                _lootHandler = new LootHandler(_client, _itemHandler);
                _characterInfos = new CharacterInfosManager();
                _guildHandler = new GuildHandler(_client);
                _chatHandler = new ChatHandler(_client, _itemHandler);
                _zoneControlHandler = new ZoneControlHandler(_client);
                _tradeHandler = new TradeHandler(_client, _itemHandler);
                _emailHandler = new EmailHandler(_client, _itemHandler);
                _warningMessageHandler = new WarningMessageHandler(_client);
                _reportMessageHandler = new ReportMessageHandler(_client);
                _supergiveHandler = new SupergiveHandler(_client, _itemHandler, _localizationHandler);
                _housingHandler = new HousingHandler(_client);
                _debugHandler = new DebugHandler(_client);
                _cashShopHandler = new CashShopHandler(_client, _itemHandler);
                _pingHandler = new PingHandler(_client);
                _achievementsHandler = new AchievementsHandler(_client);
                _migrationsHandler = new MigrationsHandler(_client);
                _petBattleHandler = new PetBattleHandler(_client);
                _petBattleArena = new PetBattleArena(_petBattleHandler);

                // Callback registration happens only when a flow manager already exists at build
                // time; if it is null, this client build never registers it.
                if (GameFlow.Manager != null)
                {
                    GameFlow.Manager.RegisterCallBack();
                }
            }
            return _client;
        }
    }

    /// <summary>
    /// Reading Connection here builds the client and its handlers if they do not exist yet, so the
    /// manager is always bound to the current client.
    /// </summary>
    public static ConnectionManager ConnectionManager
    {
        get
        {
            if (_manager == null)
            {
                _manager = new ConnectionManager(Connection);
            }
            return _manager;
        }
    }

    /// <summary>
    /// Created lazily, and independent of the connection; ConnectionReset does not drop it.
    /// </summary>
    public static Notifier Notifier
    {
        get
        {
            if (_Notifier == null)
            {
                _Notifier = new Notifier();
            }
            return _Notifier;
        }
    }

    public static ExtLevelEditor ExtLevelEditor
    {
        get
        {
            if (_extLevEd == null)
            { _extLevEd = new ExtLevelEditor(Connection); }

            return _extLevEd;
        }
    }

    /// <summary>
    /// The flag can go from false to true but not back. Setting false after it is true only logs an
    /// error and keeps true; any other assignment is stored.
    /// </summary>
    public static bool IsCustomizationDone
    {
        get
        {
            return _isCustomizationDone;
        }
        set
        {
            if (_isCustomizationDone && !value)
            {
                GameFlow.LogError("Customization is a one way street.  Once its done it cannot be done again");
            }
            else
            {
                _isCustomizationDone = value;
            }
        }
    }

    private static TimeSpan _nowOffset = new TimeSpan(0);
    /// <summary>
    /// Reading adds the stored offset to the server base time. Setting stores the difference from
    /// the base, so the clock then keeps running. Example: with the base at T, setting Now to
    /// T+300s stores 300s, and a read when the base reaches T+10s returns T+310s.
    /// </summary>
    public static DateTime Now
    {
        get { return GetBaseServerDateTime().Add(_nowOffset); }
        set { _nowOffset = value - GetBaseServerDateTime(); }
    }

    /// <summary>
    /// A raycast hit replaces the inspected object only when nothing is inspected, when it is the
    /// same object, or when the current inspection came from a key press. This keeps a
    /// mouse-triggered inspection of another object from being overridden.
    /// </summary>
    public static void SetInspectedObjectFromRayCast(GameObject inspected)
    {
        if (_inspectorData.InspectedObject == null ||
            _inspectorData.InspectedObject == inspected ||
            _inspectorData.Technique == InspectorDefines.TriggeredTechnique.KeyPressed)
        {
            SetInspectedObject(inspected, InspectorDefines.PositioningStrategy.ObjectPosition, InspectorDefines.TriggeredTechnique.MousePosition);
        }
    }

    /// <summary>
    /// This overload positions the inspector at the mouse pointer.
    /// </summary>
    public static void SetInspectedObject(GameObject inspected)
    {
        SetInspectedObject(inspected, InspectorDefines.PositioningStrategy.MousePointer, InspectorDefines.TriggeredTechnique.MousePosition);
    }

    /// <summary>
    /// Accepts or denies an inspection based on movement since the last recorded positions, then on
    /// the lock and tutorial state. If accepted, it clears the shared data and fills in the new
    /// object.
    /// </summary>
    public static void SetInspectedObject(GameObject inspected, InspectorDefines.PositioningStrategy positioning, InspectorDefines.TriggeredTechnique technique)
    {
        bool allowInspection = true;

        Vector2 mousePosition = Input.mousePosition;
        Vector3 playerPosition = GameFlow.Player != null ? GameFlow.Player.transform.position : Vector3.zero;

        // A mouse move of more than 5 pixels records fresh mouse and player positions and allows
        // inspection, whatever the player has done.
        if (Vector2.Distance(mousePosition, _lastInspectMousePosition) > 5.0f) // Pixel distance every inspect update.
        {
            _lastInspectMousePosition = mousePosition;
            _lastInspectPlayerPosition = playerPosition;
        }
        else if (Vector3.Distance(playerPosition, _lastInspectPlayerPosition) > 1.0f && technique != InspectorDefines.TriggeredTechnique.KeyPressed)
        {
            // The player seems to be at another location, so deny any interaction!
            allowInspection = false;
            // With the stored position at float.MaxValue, the distance on later calls overflows to
            // infinity. Every following inspection without a 5-pixel mouse move is therefore
            // denied too, unless it is key-pressed.
            _lastInspectPlayerPosition = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue); // So that one object moves the player at a time.
        }

        if (allowInspection && !_lockInspector && !TutorialData.IsTutorialInProgress())
        {
            // The HUD's inspector frame counter is reset along with the data, so the inspector
            // treats the new object as just updated.
            GameFlow.HUDWindow.Inspector.FrameSinceLastInspectUpdated = 0;

            _inspectorData.Clear();
            _inspectorData.Positioning = positioning;
            _inspectorData.Technique = technique;
            _inspectorData.InspectedObject = inspected;
        }
    }

    /// <summary>
    /// Clears the inspection unconditionally, bypassing the lock, tutorial and movement checks of
    /// SetInspectedObject.
    /// </summary>
    public static void ResetInspector()
    {
        GameFlow.HUDWindow.Inspector.FrameSinceLastInspectUpdated = 0;
        _inspectorData.Clear();
    }

    /// <summary>
    /// who must not be null, since ToLower is called on it.
    /// </summary>
    public static bool IsDevUser(string who)
    {
        return DevUser.ToLower().Equals(who.ToLower());
    }

    /// <summary>
    /// A non-null tooltip is stored at once with its time. A null one clears it only after more
    /// than two frames' worth of the current deltaTime. Example: with deltaTime 0.016, a tooltip
    /// set at 10.00 survives a null at 10.02 (0.02 &lt; 0.032) but is cleared by a null at 10.05.
    /// </summary>
    public static void SetToolTip(GameObject tooltip)
    {
        if (tooltip == null)
        {
            if (_toolTip != null && (Time.time - _toolTipSetTime) > (Time.deltaTime * 2))
            {
                _toolTip = null;
            }
        }
        else
        {
            _toolTip = tooltip;
            _toolTipSetTime = Time.time;
        }
    }

    /// <summary>
    /// The leave-group request goes out through the current GroupHandler first, so Connection must
    /// have run before this. Nulling the client, manager, editor and GameFlow.Manager makes the
    /// next Connection read build a new client and handler set.
    /// </summary>
    public static void ConnectionReset()
    {
        GroupHandler.SendLeaveGroupRequest();
        _manager = null;
        _client = null;
        _extLevEd = null;
        GameFlow.Manager = null;
    }

    /// <summary>
    /// Takes one explicit Euler step from rest toward toPos. Velocity starts at zero on each call,
    /// so the result is inPos + springK*(toPos-inPos)*dt². Any overshoot snaps to toPos.
    /// </summary>
    public static float CriticallyDampedSpring1D(float springK, float inPos, float toPos)
    {
        float timerslice;
        float currentDiff;
        float currentVelocity = 0;
        float currentPosition = 0;
        float f, w0, k;
        float originalPosition;

        timerslice = Time.deltaTime;

        // enforse a framecap
        if (timerslice < MINIMUM_FRAME_RATE)
        {
            timerslice = MINIMUM_FRAME_RATE;
        }

        // A zero stiffness jumps straight to the target instead of moving.
        if (springK == 0)
        {
            return toPos;
        }

        originalPosition = inPos;
        currentDiff = inPos - toPos; // difference in current and destination location
        w0 = Mathf.Sqrt(springK); // angular frequency of spring
        k = 2.0f * w0;

        // Example with springK 100, inPos 10, toPos 0, dt 0.0166: the force is -1000, velocity
        // -16.6, and the new position is 10 - 0.2756 = 9.7244.
        currentDiff *= -springK;
        f = currentDiff + currentVelocity * -k; // current magnitude of force from spring displacement and damping
        currentVelocity += f * timerslice; // recalculated velocity from force
        currentPosition = inPos + currentVelocity * timerslice; // recalculated position from velocity, timerslice, and current currentPosition

        float distFromOriginalPosition = originalPosition - toPos;
        float distFromNewPosition = currentPosition - toPos;

        // If the step crosses the target, it lands on toPos. For instance springK 10000 from 10
        // would reach -17.56, so 0 is returned. Mathf.Sign returns 1 for zero, so starting exactly
        // on the target returns inPos.
        if (Mathf.Sign(distFromOriginalPosition) != Mathf.Sign(distFromNewPosition))
        {
            currentVelocity = 0;
            currentPosition = toPos;
        }

        return currentPosition;
    }

    // Any process required to get the BaseServerDateTime from our server.
    static DateTime GetBaseServerDateTime()
    {
        // Outside a room (login, avatar screen, the level editor's map) no synchronizer keeps the
        // room clock: the machine's UTC time stands for the server's until one does.
        if (Clock.Synchronizer == null)
            return DateTime.UtcNow;
        // The synchronizer's clock is updated before converting, so the returned room time
        // reflects this call.
        SyncClock baseSyncClock = Clock.Synchronizer.Clock;
        baseSyncClock.UpdateClock();
        return baseSyncClock.RoomTimeToDateTime();
    }

    /// <summary>
    /// Scales each axis by GUI size over requested size and leaves z as is. Example: with a
    /// requested 1600x1200, mouse (400, 300) becomes (200, 150).
    /// </summary>
    public static Vector3 ConvertMousePositionToGUISpace(Vector3 mousePosition)
    {
        float scaleHorizontal = mousePosition.x / (float)REQUESTED_SCREEN_WIDTH;
        float scaleVertical = mousePosition.y / (float)REQUESTED_SCREEN_HEIGHT;
        return new Vector3(scaleHorizontal * DEFAULT_SCREEN_WIDTH, scaleVertical * DEFAULT_SCREEN_HEIGHT, mousePosition.z);
    }

    /// <summary>
    /// Sums ItemNumber over every trophy-category item in the inventory; with no trophies the
    /// result is 0.
    /// </summary>
    public static int GetTotalBattlePointsOwnedByPlayer()
    {
        List<ItemDescription> trophies = GameFlow.InventoryManager.GetItemsWithCategory(ItemCategory.Trophy);
        int curTotalBattlePointCount = 0;
        for (int i = 0; i < trophies.Count; ++i)
        {
            ItemDescription trophy = trophies[i];
            curTotalBattlePointCount += trophy.ItemNumber;
        }
        return curTotalBattlePointCount;
    }
}
