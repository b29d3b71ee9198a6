/// <summary>
/// Links a level scene to the game server. It joins the level, spawns the local and remote avatars,
/// and keeps lookup tables between user ids, character ids and names. It also relays
/// synchronization events both ways, hands init data to scene components and decides when the
/// loading screen may close. Start creates the Synchronizer, subscribes to server handlers and asks
/// for the level; OnPlayLevel then sets the room instance that WaitForRoomInstance polls. Each
/// frame, Update delivers pending init data, flushes outgoing events on a fixed tick and retries
/// releasing the loading screen. Static helpers find or create folder objects that group spawned
/// objects.
/// </summary>
public class RoomManager : UnityEngine.MonoBehaviour
{
    public string serverRoom;

    /// <summary>
    /// Instantiated only for the local player's master avatar, which gets the "MA#" name prefix;
    /// the slave prefab is used for every player, including the local one.
    /// </summary>
    public UnityEngine.GameObject monkeyAvatarPrefab;

    public UnityEngine.GameObject slaveAvatarPrefab;

    /// <summary>
    /// Passed to CharactersHelper whenever a name-tag mesh is built.
    /// </summary>
    public UnityEngine.Material NameTagMaterial;

    /// <summary>
    /// Created in Start and disposed and nulled in OnDisable. ClockTime, HasTime and the send tick
    /// dereference it, so they only work in between.
    /// </summary>
    private A2m.Server.Synchronizer _synchronizer;

    /// <summary>
    /// User id → slave avatar. It is filled together with _players in OnSyncCharacterData, emptied
    /// together on player leave, and replaced by a new dictionary in Start.
    /// </summary>
    private System.Collections.Generic.Dictionary<int, UnityEngine.GameObject> _avatars = new System.Collections.Generic.Dictionary<int, UnityEngine.GameObject>();

    /// <summary>
    /// User id → character data, with the same keys as _avatars. The name-tag code indexes it
    /// directly after checking _avatars.
    /// </summary>
    private System.Collections.Generic.Dictionary<int, A2m.Server.CharacterLightData> _players = new System.Collections.Generic.Dictionary<int, A2m.Server.CharacterLightData>();

    /// <summary>
    /// True after OnJoinRoom and false after OnError. Incoming sync states are dropped while it is
    /// false.
    /// </summary>
    private bool _isRoomJoined;

    /// <summary>
    /// Inbound event queue read by PullEvent. Decoded server states and locally pushed events are
    /// both added to it.
    /// </summary>
    private SyncQueue _eventQueues;

    /// <summary>
    /// Character id → user id. As with the two maps below, an entry is added only when its key is
    /// absent, so the first mapping wins; all three lose their entries when a player leaves.
    /// </summary>
    private System.Collections.Generic.Dictionary<int, int> _characterIDToUserID = new System.Collections.Generic.Dictionary<int, int>();

    private System.Collections.Generic.Dictionary<int, string> _characterIDToName = new System.Collections.Generic.Dictionary<int, string>();

    /// <summary>
    /// Name → character id. The lookups below return −1 when a name or id is missing.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, int> _characterNameToID = new System.Collections.Generic.Dictionary<string, int>();

    /// <summary>
    /// Length of one send tick in seconds, about 30 ticks per second.
    /// </summary>
    private float _sendingInterval = 0.033f;

    /// <summary>
    /// Index of the last tick at which the queued string was flushed.
    /// </summary>
    private int _lastSentEvents = 0;

    /// <summary>
    /// Outgoing state text, sent and cleared at the next tick whenever it is non-empty.
    /// </summary>
    private string _strQueuedEvents = string.Empty;

    /// <summary>
    /// Stays −1 until WaitForRoomInstance copies the connection's user id.
    /// </summary>
    private int _userID = -1;

    /// <summary>
    /// Stays empty until OnPlayLevel; WaitForRoomInstance waits on it.
    /// </summary>
    private string _roomInstance = string.Empty;

    private UILabel _uiLoginInfo;

    private UIParty _uiParty;

    /// <summary>
    /// Time of the next loading-screen check; −1 means no check is pending.
    /// </summary>
    private float _timerDisableLoadingScreen = -1.0f;

    /// <summary>
    /// Together with the next flag, this must be true before DisableLoadingScreenWhenReady goes on.
    /// The batch callbacks registered in ProcessSlaveAvatarDependencies set both.
    /// </summary>
    private bool _monkeySoundsReady = false;

    private bool _monkeyParticlesReady = false;

    /// <summary>
    /// Init data from OnLevelInit, keyed by object id and then by component name.
    /// ProcessObjectInitialization removes entries as they are applied.
    /// </summary>
    private A2m.Server.ExtLevelEditor.GameObjectsStore _pendingInitEvent = new A2m.Server.ExtLevelEditor.GameObjectsStore();

    /// <summary>
    /// Static folders made with DontDestroyOnLoad, shared by every instance and kept across scene
    /// loads.
    /// </summary>
    private static UnityEngine.GameObject m_XMLFolder;

    private static UnityEngine.GameObject m_BankFolder;

    private static UnityEngine.GameObject m_ManagerFolder;

    private static UnityEngine.GameObject m_UIFolder = null;

    public float ClockTime
    {
        get
        {
            // The synchronizer's clock time narrowed to float.
            return (float)this._synchronizer.Clock.GetTime();
        }
    }

    public bool HasTime
    {
        get
        {
            return this._synchronizer.Clock.IsSynchronized;
        }
    }

    public bool IsRoomJoined
    {
        get
        {
            return this._isRoomJoined;
        }
    }

    public int UserID
    {
        get
        {
            return this._userID;
        }
    }

    public System.Collections.Generic.Dictionary<int, UnityEngine.GameObject> Avatars
    {
        get
        {
            return this._avatars;
        }
    }

    public System.Collections.Generic.Dictionary<int, A2m.Server.CharacterLightData> Players
    {
        get
        {
            return this._players;
        }
    }

    public System.Collections.Generic.Dictionary<string, int>.KeyCollection CharacterNames
    {
        get
        {
            // A live view of the keys, so it changes as players join and leave.
            return this._characterNameToID.Keys;
        }
    }

    public A2m.Server.Synchronizer Synchronizer
    {
        get
        {
            return this._synchronizer;
        }
    }

    /// <summary>
    /// Objects the server asked to create, grouped by prefab name while that bundle downloads. A
    /// prefab's list is removed when its download callback runs.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<RoomManager.CreateGameObjectInfo>> _createGameObjectInfos = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<RoomManager.CreateGameObjectInfo>>();

    /// <summary>
    /// Find-or-create by name. These folders are not kept across loads, so each new scene gets its
    /// own. GameObject.Find only sees active objects, so an inactive folder leads to a second one.
    /// </summary>
    public static UnityEngine.GameObject GetInstancedFolder()
    {
        UnityEngine.GameObject folder = UnityEngine.GameObject.Find("_InstancedObjects");
        if (folder == null)
        {
            folder = new UnityEngine.GameObject("_InstancedObjects");
        }
        return folder;
    }

    public static UnityEngine.GameObject GetLevelFolder()
    {
        UnityEngine.GameObject folder = UnityEngine.GameObject.Find("_LevelObjects");
        if (folder == null)
        {
            folder = new UnityEngine.GameObject("_LevelObjects");
        }
        return folder;
    }

    public static UnityEngine.GameObject GetSpawnPointsFolder()
    {
        UnityEngine.GameObject folder = UnityEngine.GameObject.Find("_SpawnPoints");
        if (folder == null)
        {
            folder = new UnityEngine.GameObject("_SpawnPoints");
        }
        return folder;
    }

    public static UnityEngine.GameObject GetMonkeysFolder()
    {
        UnityEngine.GameObject folder = UnityEngine.GameObject.Find("_Monkeys");
        if (folder == null)
        {
            folder = new UnityEngine.GameObject("_Monkeys");
        }
        return folder;
    }

    public static UnityEngine.GameObject GetPaperdollFolder()
    {
        UnityEngine.GameObject folder = UnityEngine.GameObject.Find("_Paperdoll");
        if (folder == null)
        {
            folder = new UnityEngine.GameObject("_Paperdoll");
        }
        return folder;
    }

    /// <summary>
    /// Cached in a static field. Unity's null check is true for a destroyed object, so a destroyed
    /// folder is made again.
    /// </summary>
    public static UnityEngine.GameObject GetPermanentUIFolder()
    {
        if (RoomManager.m_UIFolder == null)
        {
            RoomManager.m_UIFolder = new UnityEngine.GameObject("__UIs");
            UnityEngine.Object.DontDestroyOnLoad(RoomManager.m_UIFolder);
        }
        return RoomManager.m_UIFolder;
    }

    public static UnityEngine.GameObject GetPermanentXMLFolder()
    {
        if (RoomManager.m_XMLFolder == null)
        {
            RoomManager.m_XMLFolder = new UnityEngine.GameObject("__XMLs");
            UnityEngine.Object.DontDestroyOnLoad(RoomManager.m_XMLFolder);
        }
        return RoomManager.m_XMLFolder;
    }

    public static UnityEngine.GameObject GetPermanentBankFolder()
    {
        if (RoomManager.m_BankFolder == null)
        {
            RoomManager.m_BankFolder = new UnityEngine.GameObject("__Banks");
            UnityEngine.Object.DontDestroyOnLoad(RoomManager.m_BankFolder);
        }
        return RoomManager.m_BankFolder;
    }

    public static UnityEngine.GameObject GetPermanentManagerFolder()
    {
        if (RoomManager.m_ManagerFolder == null)
        {
            RoomManager.m_ManagerFolder = new UnityEngine.GameObject("__Managers");
            UnityEngine.Object.DontDestroyOnLoad(RoomManager.m_ManagerFolder);
        }
        return RoomManager.m_ManagerFolder;
    }

    private void Awake()
    {
        // Awake, OnEnable and Start all register this instance in GameFlow.
        GameFlow.RoomManager = this;
    }

    /// <summary>
    /// Records the position for goid under its prefab and starts the bundle download. A goid
    /// already pending for that prefab is logged and ignored.
    /// </summary>
    public void OnCreateGameObject(int roomId,
                                   int plane,
                                   string prefabName,
                                   string goid,
                                   float x,
                                   float y,
                                   float z)
    {
        if (!this._createGameObjectInfos.ContainsKey(prefabName))
        {
            this._createGameObjectInfos.Add(prefabName, new System.Collections.Generic.List<RoomManager.CreateGameObjectInfo>());
        }
        System.Collections.Generic.List<RoomManager.CreateGameObjectInfo> createInfos = this._createGameObjectInfos[prefabName];
        foreach (RoomManager.CreateGameObjectInfo createInfo in createInfos)
        {
            if (createInfo.goid == goid)
            {
                UnityEngine.Debug.LogError("Why is there a second game object trying to get added to this list?");
                return;
            }
        }
        createInfos.Add(new RoomManager.CreateGameObjectInfo(goid, x, y, z));
        System.Collections.Generic.List<string> bundleNames = new System.Collections.Generic.List<string>();
        bundleNames.Add(prefabName);
        // Each call asks for the download. Whichever callback arrives first creates every object
        // pending for that prefab; later callbacks find no list.
        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(new AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate(this.OnPrefabReadyToInstantiate), null, bundleNames, false);
    }

    /// <summary>
    /// Instantiates every pending goid of this prefab at its position under _InstancedObjects. Each
    /// one is named after its goid, registered in SceneObjects in place of any stale entry, and
    /// given an ObjectUniqueId. A goid already present in the scene is logged and skipped.
    /// </summary>
    public void OnPrefabReadyToInstantiate(string prefabName, object data)
    {
        UnityEngine.GameObject prefab = (UnityEngine.GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(prefabName);
        if (prefab != null && this._createGameObjectInfos.ContainsKey(prefabName))
        {
            System.Collections.Generic.List<RoomManager.CreateGameObjectInfo> createInfos = this._createGameObjectInfos[prefabName];
            foreach (RoomManager.CreateGameObjectInfo createInfo in createInfos)
            {
                UnityEngine.GameObject existingObject = GameFlow.GetSceneObject(createInfo.goid);
                if (existingObject != null)
                {
                    UnityEngine.Debug.LogError("Why is there a second game object trying to get added to this list?");
                }
                else
                {
                    UnityEngine.GameObject instance = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(prefab, createInfo.position, UnityEngine.Quaternion.identity);
                    instance.transform.parent = RoomManager.GetInstancedFolder().transform;
                    instance.name = createInfo.goid;
                    if (GameFlow.SceneObjects.ContainsKey(createInfo.goid))
                    {
                        GameFlow.SceneObjects.Remove(createInfo.goid);
                    }
                    GameFlow.SceneObjects.Add(createInfo.goid, instance);
                    ObjectUniqueId objectUniqueId = (ObjectUniqueId)instance.AddComponent(typeof(ObjectUniqueId));
                    objectUniqueId.ObjectId = createInfo.goid;
                }
            }
        }
        // Runs even when the prefab is null, so those pending requests are dropped.
        this._createGameObjectInfos.Remove(prefabName);
    }

    private void OnEnable()
    {
        GameFlow.RoomManager = this;
        // Removing before adding keeps one subscription, since Start does the same.
        GameGlobals.RoomHandler.OnCreateGameObject -= new A2m.Server.RoomHandler.OnCreateGameObjectDelegate(OnCreateGameObject);
        GameGlobals.RoomHandler.OnCreateGameObject += new A2m.Server.RoomHandler.OnCreateGameObjectDelegate(OnCreateGameObject);
    }

    /// <summary>
    /// For every IPrefabDependencies on the slave prefab, particle and sound dependency names, with
    /// empty ones filtered out, are registered as a named batch and downloaded. Completing a batch
    /// sets the matching ready flag, and other dependency types are ignored.
    /// </summary>
    private void ProcessSlaveAvatarDependencies()
    {
        System.Collections.Generic.List<IPrefabDependencies> dependencyHolders = AssetBundleDownloadManager.GetIPrefabDependencies(this.slaveAvatarPrefab);
        System.Collections.Generic.Dictionary<IPrefabDependenciesDefines.PrefabDependencyType, System.Collections.Generic.List<string>> dependenciesByType;
        foreach (IPrefabDependencies dependencyHolder in dependencyHolders)
        {
            dependenciesByType = dependencyHolder.GetPrefabDependencies();
            foreach (System.Collections.Generic.KeyValuePair<IPrefabDependenciesDefines.PrefabDependencyType, System.Collections.Generic.List<string>> dependency in dependenciesByType)
            {
                System.Collections.Generic.List<string> prefabNames = AssetBundleDownloadManager.FilterOutEmptyStrings(dependency.Value);
                switch (dependency.Key)
                {
                    case IPrefabDependenciesDefines.PrefabDependencyType.Particle:
                        // The batch key is the prefab name plus "_particles"; for a prefab named
                        // Slave that is "Slave_particles".
                        GameFlow.SceneData.AssetBundleDownloadManager.RegisterForBatchOfDownloadsFinished(this.slaveAvatarPrefab.name + "_particles", new AssetBundleDownloadManager.OnBatchOfPrefabsReadyToInstantiateDelegate(this.OnBatchOfParticlesDependencies), prefabNames);
                        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(null, null, prefabNames, false);
                        break;
                    case IPrefabDependenciesDefines.PrefabDependencyType.Sound:
                        GameFlow.SceneData.AssetBundleDownloadManager.RegisterForBatchOfDownloadsFinished(this.slaveAvatarPrefab.name + "_sounds", new AssetBundleDownloadManager.OnBatchOfPrefabsReadyToInstantiateDelegate(this.OnBatchOfSoundDependencies), prefabNames);
                        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(null, null, prefabNames, false);
                        break;
                }
            }
        }
    }

    public void OnBatchOfSoundDependencies(System.Collections.Generic.List<string> prefabNames, object data)
    {
        // Adds the downloaded sounds to the sound bank before flagging them ready.
        GameFlow.SoundBank.AddSound(prefabNames, false);
        this._monkeySoundsReady = true;
    }

    public void OnBatchOfParticlesDependencies(System.Collections.Generic.List<string> prefabNames, object data)
    {
        this._monkeyParticlesReady = true;
    }

    /// <summary>
    /// Order matters: the synchronizer and queues must exist before the handlers that use them are
    /// subscribed and before the level is requested.
    /// </summary>
    private void Start()
    {
        base.transform.parent = RoomManager.GetLevelFolder().transform;
        this.ProcessSlaveAvatarDependencies();
        GameFlow.RoomManager = this;
        string strLevelEditorLevelFilename = string.Empty;
        this._uiParty = GameFlow.PartyManager;
        this._eventQueues = new SyncQueue();
        // Fresh dictionaries replace the ones from the field initialisers.
        this._avatars = new System.Collections.Generic.Dictionary<int, UnityEngine.GameObject>();
        this._players = new System.Collections.Generic.Dictionary<int, A2m.Server.CharacterLightData>();
        this._synchronizer = new A2m.Server.Synchronizer(GameGlobals.Connection);
        this._synchronizer.Clock.OnSynchronized += new A2m.Server.SyncClock.OnSynchronizedDelegate(this.OnClockSynchronized);
        this._synchronizer.OnPlayerLeave += new A2m.Server.Synchronizer.OnPlayerLeaveDelegate(this.OnSyncPlayerLeave);
        this._synchronizer.OnSyncState += new A2m.Server.Synchronizer.OnSyncStateDelegate(this.OnSyncState);
        GameGlobals.CharacterHandler.OnCharacterData += new A2m.Server.CharacterInfoHandler.OnCharacterDataDelegate(this.OnSyncCharacterData);
        GameGlobals.FriendsHandler.OnInteractionStatusChanged += new A2m.Server.FriendsHandler.OnInteractionStatusChangedDelegate(this.OnInteractionStatusChanged);
        GameGlobals.CharacterHandler.OnChangeAllegiance += new A2m.Server.CharacterInfoHandler.OnChangeAllegianceDelegate(this.OnChangeAllegiance);
        GameGlobals.CharacterHandler.OnLevelUp += new A2m.Server.CharacterInfoHandler.OnLevelUpDelegate(this.OnLevelUp);
        // The static Clock reads its time from this synchronizer until OnDisable clears it.
        Clock.Synchronizer = this._synchronizer;
        GameGlobals.ConnectionManager.OnJoinRoom += new A2m.Server.ConnectionManager.OnJoinRoomDelegate(this.OnJoinRoom);
        GameGlobals.ConnectionManager.OnError += new A2m.Server.ConnectionManager.OnErrorDelegate(this.OnError);
        GameGlobals.ExtLevelEditor.OnPlayLevel += new A2m.Server.ExtLevelEditor.OnPlayLevelDelegate(this.OnPlayLevel);
        GameGlobals.ExtLevelEditor.OnUserPlayLevel += new A2m.Server.ExtLevelEditor.OnUserPlayLevelDelegate(this.OnUserPlayLevel);
        GameGlobals.ExtLevelEditor.OnLevelInit += new A2m.Server.ExtLevelEditor.OnLevelUpdateDelegate(this.OnLevelInit);
        GameGlobals.GroupHandler.OnJoinGroup += new A2m.Server.GroupHandler.OnJoinGroupDelegate(this.OnJoinGroup);
        GameGlobals.FriendsHandler.OnAddFriend += new A2m.Server.FriendsHandler.OnAddFriendDelegate(this.OnAddFriend);
        GameGlobals.FriendsHandler.OnAcceptInvite += new A2m.Server.FriendsHandler.OnAcceptInviteDelegate(this.OnAcceptInvite);
        GameGlobals.FriendsHandler.OnDeleteFriend += new A2m.Server.FriendsHandler.OnDeleteFriendDelegate(this.OnDeleteFriend);
        GameGlobals.FriendsHandler.OnBlockCharacter += new A2m.Server.FriendsHandler.OnBlockCharacterDelegate(this.OnBlockCharacter);


        GameGlobals.RoomHandler.OnCreateGameObject -= new A2m.Server.RoomHandler.OnCreateGameObjectDelegate(OnCreateGameObject);
        GameGlobals.RoomHandler.OnCreateGameObject += new A2m.Server.RoomHandler.OnCreateGameObjectDelegate(OnCreateGameObject);

        UnityEngine.GameObject sceneDataObject = GameFlow.SceneData.gameObject;
        SceneData sceneData = null;
        if (sceneDataObject != null)
        {
            sceneData = sceneDataObject.GetComponent<SceneData>();
            strLevelEditorLevelFilename = sceneData.LevelNameInLevelEditor;
        }
        // The user-level flag is cleared on the shared level data, so a later Start takes the
        // StartPlayLevel path. A fixed room name is used unless the level is a house, which keeps
        // its editor name, and the serialised level data is sent along.
        if (sceneData.LevelData.IsUserLevel)
        {
            sceneData.LevelData.IsUserLevel = false;
            strLevelEditorLevelFilename = "test_leveled_room";
            if (sceneData.LevelData.House)
            {
                strLevelEditorLevelFilename = sceneData.LevelNameInLevelEditor;
            }
            GameGlobals.ExtLevelEditor.PlayUserLevel(strLevelEditorLevelFilename, sceneData.LevelData.Serialize());
        }
        else
        {
            GameGlobals.ExtLevelEditor.StartPlayLevel();
        }
        // With no SceneBuilder object in the scene, waiting for the room instance starts at once;
        // otherwise OnSceneBuilt must be called from outside.
        UnityEngine.GameObject sceneBuilder = UnityEngine.GameObject.Find("SceneBuilder");
        if (sceneBuilder == null)
        {
            this.OnSceneBuilt();
        }
    }

    private void OnInteractionStatusChanged(string characterName, int interactionStatus)
    {
        // Goes name → character id → user id; an unknown name yields −1 and is ignored.
        int userIDFromCharacterName = this.GetUserIDFromCharacterName(characterName);
        if (userIDFromCharacterName != -1)
        {
            // Indexed directly; an entry is present whenever the id maps are, because
            // OnSyncCharacterData fills both together.
            this._players[userIDFromCharacterName].SetInteractionStatus(interactionStatus);
            this.UpdateNameTag(userIDFromCharacterName);
        }
    }

    private void OnChangeAllegiance(A2m.Server.TribeType newAllegiance, int userID)
    {
        if (this._players.ContainsKey(userID))
        {
            this._players[userID].Allegiance = newAllegiance;
            this.UpdateNameTag(userID);
        }
    }

    public void OnLevelUp(A2m.Server.LevelUpData levelUpData, int userID)
    {
        // The stored player entry takes the level-up; the local player's also goes to the global
        // character data, and its max health from the stored entry to the slave and the global value.
        bool isPlayer = userID == GameGlobals.CharacterInfos.PlayerInfos.User.GetId();
        if (this._players.ContainsKey(userID))
        {
            this._players[userID].ApplyLevelUpData(levelUpData);
        }
        if (isPlayer)
        {
            GameGlobals.CharacterInfos.PlayerInfos.Character.ApplyLevelUpData(levelUpData);
            if (this.Avatars.ContainsKey(userID))
            {
                SlaveController slaveController = this.Avatars[userID].GetComponent<SlaveController>();
                // MaxLife comes from the stored entry, which exists whenever the avatar does,
                // because the two are added together.
                slaveController.MaxHealth = this._players[userID].MaxLife;
                GameGlobals.PlayerMaxHealth = slaveController.MaxHealth;
            }
        }
        // Runs for any user; UpdateNameTag returns at once when there is no avatar.
        this.UpdateNameTag(userID);
        GameFlow.FireLevelUpUpdated(isPlayer, levelUpData);
    }

    private void Update()
    {
        // Each frame: apply init data, flush the outgoing tick, then retry the loading-screen
        // release.
        this.ProcessObjectInitialization();
        this.ProcessEventToSynchronizer();
        this.CheckLoadingScreenStatusUpdate();
    }

    /// <summary>
    /// While a check is pending, it runs at most every 0.5 s. When every condition holds it starts
    /// the release coroutine once and clears the timer; otherwise it reschedules.
    /// OnCustomizationDone arms the timer.
    /// </summary>
    private void CheckLoadingScreenStatusUpdate()
    {
        if (this._timerDisableLoadingScreen != -1.0f && this._timerDisableLoadingScreen < UnityEngine.Time.time)
        {
            if (GameFlow.ServerRoomReady == true &&
                GameFlow.IsLoadingScreenEnable() &&
                GameFlow.SpawnDone == true &&
                GameFlow.SceneData != null &&
                GameFlow.SceneData.UnloadingBundles == false)
            {
                base.StartCoroutine(this.DisableLoadingScreenWhenReady());
                this._timerDisableLoadingScreen = -1f;
            }
            else
            {
                this._timerDisableLoadingScreen = UnityEngine.Time.time + 0.5f;
            }
        }
    }

    /// <summary>
    /// The tick is floor(Clock.time / 0.033). Example: Clock.time 1.0 gives tick 30; if the last
    /// tick was 29, queued text is sent and the last tick becomes 30, and later frames in the same
    /// tick do nothing.
    /// </summary>
    private void ProcessEventToSynchronizer()
    {
        if ((int)(Clock.time / this._sendingInterval) > this._lastSentEvents)
        {
            if (this._strQueuedEvents != string.Empty)
            {
                this._synchronizer.SendState(this._strQueuedEvents);
                this._strQueuedEvents = string.Empty;
            }
            this._lastSentEvents = (int)(Clock.time / this._sendingInterval);
        }
        // If the clock jumps backwards, the last tick is lowered so sending resumes without
        // waiting for the old tick again.
        if ((int)(Clock.time / this._sendingInterval) < this._lastSentEvents)
        {
            this._lastSentEvents = (int)(Clock.time / this._sendingInterval);
        }
    }

    /// <summary>
    /// Only objects already in the scene are processed; the others wait for later frames. Once an
    /// object has no component data left, it gets OnInitDataCompleted and leaves the pending store.
    /// </summary>
    private void ProcessObjectInitialization()
    {
        if (this._pendingInitEvent.Count > 0)
        {
            System.Collections.Generic.List<string> completedObjectIds = new System.Collections.Generic.List<string>();
            foreach (System.Collections.Generic.KeyValuePair<string, A2m.Server.ExtLevelEditor.GameObjectComponents> pendingEntry in this._pendingInitEvent)
            {
                UnityEngine.GameObject sceneObject = GameFlow.GetSceneObject(pendingEntry.Key);
                if (sceneObject != null)
                {
                    A2m.Server.ExtLevelEditor.GameObjectComponents objectComponents = pendingEntry.Value;
                    System.Collections.Generic.List<string> handledComponents = new System.Collections.Generic.List<string>();
                    foreach (System.Collections.Generic.KeyValuePair<string, A2m.Server.ExtLevelEditor.ComponentSettings> componentEntry in objectComponents)
                    {
                        try
                        {
                            UnityEngine.Component component = sceneObject.GetComponent(componentEntry.Key);
                            // ChestController data falls back to a HarvestController component.
                            if (component == null && componentEntry.Key == "ChestController")
                            {
                                component = sceneObject.GetComponent("HarvestController");
                            }
                            if (component != null)
                            {
                                System.Reflection.MethodInfo delayInitMethod = component.GetType().GetMethod("DelayInitData");
                                if (delayInitMethod != null)
                                {
                                    object delayResult = delayInitMethod.Invoke(component, null);
                                    // Only a boxed true postpones. The continue skips adding the
                                    // component to handledComponents, so its data stays and is
                                    // retried next frame.
                                    if (delayResult != null && delayResult.GetType() == typeof(bool) && (bool)delayResult)
                                    {
                                        continue;
                                    }
                                }
                                // Needs the exact OnInitData(List<string>) signature; the stored
                                // settings value is passed as that list.
                                System.Reflection.MethodInfo initMethod = component.GetType().GetMethod("OnInitData", new System.Type[] {typeof(System.Collections.Generic.List<string>)});
                                if (initMethod != null)
                                {
                                    initMethod.Invoke(component, new object[] {componentEntry.Value});
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // Any exception, including one thrown inside the invoked method, is
                            // logged here, and the component still counts as handled, so it is not
                            // retried.
                            LogFacade.warn(LogFacade.Context.RoomManager, "Could not parse init data of game object " + pendingEntry.Key + " of its component " + componentEntry.Key, sceneObject);
                            // Reflection wraps exceptions from the invoked method in
                            // TargetInvocationException, so the inner exception is logged when
                            // there is one.
                            System.Exception inner = ex.InnerException ?? ex;
                            LogFacade.warn(inner.Message + "\n" + inner.StackTrace + "\n\n");
                        }
                        handledComponents.Add(componentEntry.Key);
                    }
                    // Removal happens after the loop because a dictionary cannot change while it
                    // is being enumerated; the same goes for the completed objects below.
                    foreach (string componentName in handledComponents)
                    {
                        objectComponents.Remove(componentName);
                    }
                    if (objectComponents.Count == 0)
                    {
                        sceneObject.SendMessage("OnInitDataCompleted", UnityEngine.SendMessageOptions.DontRequireReceiver);
                        completedObjectIds.Add(pendingEntry.Key);
                    }
                }
            }
            foreach (string objectId in completedObjectIds)
            {
                this._pendingInitEvent.Remove(objectId);
            }
        }
    }

    public void OnSceneBuilt()
    {
        base.StartCoroutine(this.WaitForRoomInstance());
    }

    /// <summary>
    /// Polls every frame until OnPlayLevel sets the room instance. It then marks the scene built,
    /// stores the user id, requests the level state and switches to the in-game state.
    /// </summary>
    public System.Collections.IEnumerator WaitForRoomInstance()
    {
        while (this._roomInstance == string.Empty)
        {
            yield return null;
        }
        GameFlow.SceneBuilt();
        this._userID = GameGlobals.Connection.myUserId;
        GameGlobals.ExtLevelEditor.RequestLevelState();
        GameFlow.ErrorState = GameFlow.GameState.InGame;
    }

    private void OnApplicationQuit()
    {
        GameFlow.Log("OnApplicationQuit Cleaning up the RoomManager");
    }

    private void OnDisable()
    {
        // The three name and id maps are not cleared here.
        this._avatars.Clear();
        this._players.Clear();
        GameFlow.ResetLevelParameters();
        GameFlow.RoomManager = null;
        Clock.Synchronizer = null;
        this._synchronizer.Dispose();
        // Removing with a new delegate for the same target and method unsubscribes the earlier
        // handler.
        this._synchronizer.Clock.OnSynchronized -= new A2m.Server.SyncClock.OnSynchronizedDelegate(this.OnClockSynchronized);
        this._synchronizer.OnPlayerLeave -= new A2m.Server.Synchronizer.OnPlayerLeaveDelegate(this.OnSyncPlayerLeave);
        this._synchronizer.OnSyncState -= new A2m.Server.Synchronizer.OnSyncStateDelegate(this.OnSyncState);
        this._synchronizer = null;
        GameGlobals.ConnectionManager.OnJoinRoom -= new A2m.Server.ConnectionManager.OnJoinRoomDelegate(this.OnJoinRoom);
        GameGlobals.ConnectionManager.OnError -= new A2m.Server.ConnectionManager.OnErrorDelegate(this.OnError);
        GameGlobals.ExtLevelEditor.OnLevelInit -= new A2m.Server.ExtLevelEditor.OnLevelUpdateDelegate(this.OnLevelInit);
        GameGlobals.ExtLevelEditor.OnPlayLevel -= new A2m.Server.ExtLevelEditor.OnPlayLevelDelegate(this.OnPlayLevel);
        GameGlobals.ExtLevelEditor.OnUserPlayLevel -= new A2m.Server.ExtLevelEditor.OnUserPlayLevelDelegate(this.OnUserPlayLevel);
        GameGlobals.GroupHandler.OnJoinGroup -= new A2m.Server.GroupHandler.OnJoinGroupDelegate(this.OnJoinGroup);
        GameGlobals.CharacterHandler.OnCharacterData -= new A2m.Server.CharacterInfoHandler.OnCharacterDataDelegate(this.OnSyncCharacterData);
        GameGlobals.CharacterHandler.OnChangeAllegiance -= new A2m.Server.CharacterInfoHandler.OnChangeAllegianceDelegate(this.OnChangeAllegiance);
        GameGlobals.CharacterHandler.OnLevelUp -= new A2m.Server.CharacterInfoHandler.OnLevelUpDelegate(this.OnLevelUp);
        GameGlobals.FriendsHandler.OnInteractionStatusChanged -= new A2m.Server.FriendsHandler.OnInteractionStatusChangedDelegate(this.OnInteractionStatusChanged);
        GameGlobals.FriendsHandler.OnAddFriend -= new A2m.Server.FriendsHandler.OnAddFriendDelegate(this.OnAddFriend);
        GameGlobals.FriendsHandler.OnAcceptInvite -= new A2m.Server.FriendsHandler.OnAcceptInviteDelegate(this.OnAcceptInvite);
        GameGlobals.FriendsHandler.OnDeleteFriend -= new A2m.Server.FriendsHandler.OnDeleteFriendDelegate(this.OnDeleteFriend);
        GameGlobals.FriendsHandler.OnBlockCharacter -= new A2m.Server.FriendsHandler.OnBlockCharacterDelegate(this.OnBlockCharacter);
        GameGlobals.RoomHandler.OnCreateGameObject -= new A2m.Server.RoomHandler.OnCreateGameObjectDelegate(OnCreateGameObject);
        this._eventQueues = null;
    }

    /// <summary>
    /// Sends the event to the server with its delay and also enqueues it locally, so PullEvent sees
    /// it without waiting for the server.
    /// </summary>
    public void PushEvent(SyncEvent syncEvent)
    {
        this.QueueEvent(syncEvent);
        this._eventQueues.Enqueue(syncEvent);
    }

    /// <summary>
    /// Routing: HUD prefab mode 0 always goes to the server. Equipped goes to the server only in
    /// mode 1 and otherwise to the local queue. Inventory is dropped, and everything else goes to
    /// the server.
    /// </summary>
    public void PushEventInQueue(SyncEvent syncEvent, HUDWindow.PrefabLoadMode mode)
    {
        if (GameFlow.HUDWindow.PrefabMode == 0)
        {
            this.PushEventInServerQueue(syncEvent);
            return;
        }
        switch (mode)
        {
            case HUDWindow.PrefabLoadMode.Equipped:
                if (GameFlow.HUDWindow.PrefabMode == 1)
                {
                    this.PushEventInServerQueue(syncEvent);
                }
                else
                {
                    this.PushEventInLocalQueue(syncEvent);
                }
                break;
            case HUDWindow.PrefabLoadMode.SetEquipped:
                this.PushEventInServerQueue(syncEvent);
                break;
            case HUDWindow.PrefabLoadMode.Inventory:
                break;
            default:
                this.PushEventInServerQueue(syncEvent);
                break;
        }
    }

    public void PushEventInLocalQueue(SyncEvent syncEvent)
    {
        this._eventQueues.Enqueue(syncEvent);
    }

    public void PushEventInServerQueue(SyncEvent syncEvent)
    {
        this.QueueEvent(syncEvent);
    }

    /// <summary>
    /// Returns null while the queue is empty or the server room is not ready; events stay queued
    /// until then.
    /// </summary>
    public SyncEvent PullEvent()
    {
        if (this._eventQueues.Count == 0 || !GameFlow.ServerRoomReady)
        {
            return null;
        }
        return this._eventQueues.Dequeue();
    }

    /// <summary>
    /// Works on a copy, so the caller's event keeps its time. The trigger time is pushed 0.150 s
    /// later and sent at once, not batched.
    /// </summary>
    private void QueueEvent(SyncEvent syncEvent)
    {
        SyncEvent delayedEvent = new SyncEvent(syncEvent);
        delayedEvent.TriggerTime += 0.150f;
        string srtQueuedEvent = this.EncodeEvent(delayedEvent);
        this._synchronizer.SendState(srtQueuedEvent);
    }

    private string EncodeEvent(SyncEvent ev)
    {
       return ev.EncodeData();
    }

    /// <summary>
    /// Fields: [0] id, [1] integer event type, [2] trigger time, parsed with the invariant culture
    /// so '.' is the decimal mark. Header parse errors reach the caller; DecodeData errors are
    /// logged and the partly decoded event is still returned.
    /// </summary>
    private SyncEvent DecodeEvent(string[] fields)
    {
        string crypticId = fields[0];
        SyncEvent.EventType eType = (SyncEvent.EventType)int.Parse(fields[1], System.Globalization.CultureInfo.InvariantCulture);
        float triggerTime = float.Parse(fields[2], System.Globalization.CultureInfo.InvariantCulture);
        SyncEvent syncEvent = new SyncEvent(crypticId, eType, triggerTime);
        try
        {
            syncEvent.DecodeData(fields);
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogError("Error decoding sync event " + ex);
        }
        return syncEvent;
    }

    /// <summary>
    /// Events are separated by '!' and fields by '&amp;', and empty segments are skipped. Example:
    /// "a&amp;3&amp;1.5!b&amp;1&amp;2!" yields two events.
    /// </summary>
    private void ReceiveEvent(string encodedEvent)
    {
        SyncEvent syncEvent = null;
        string[] encodedEvents = encodedEvent.Split(new char[] {'!'});
        for (int i = 0; i < encodedEvents.Length; i++)
        {
            string text = encodedEvents[i];
            if (!(text == string.Empty))
            {
                string[] fields = text.Split(new char[] {'&'});
                syncEvent = this.DecodeEvent(fields);
                this._eventQueues.Enqueue(syncEvent);
            }
        }
    }

    private void OnJoinRoom()
    {
        this._isRoomJoined = true;
        this.UpdateTeamNameTags();
    }

    private void OnError(A2m.Server.Error error)
    {
        GameFlow.Log("Error joining room: " + error);
        this._isRoomJoined = false;
    }

    private void OnPlayLevel(string errorMessage,
                             int roomId,
                             string roomName)
    {
        // Keeps the part before "_guest" when it occurs after the first character. Example:
        // "castle_guest2" becomes "castle"; a name that starts with "_guest" is kept whole.
        int guestIndex = roomName.IndexOf("_guest", 0);
        if (guestIndex > 0)
        {
            this._roomInstance = roomName.Substring(0, guestIndex);
            return;
        }
        this._roomInstance = roomName;
    }

    private void OnUserPlayLevel(string error)
    {
    }

    private void OnLevelInit(A2m.Server.ExtLevelEditor.GameObjectsStore gameObjectStore)
    {
        // Marks the server room ready, which also lets PullEvent return events.
        GameFlow.ServerRoomReady = true;
        foreach (System.Collections.Generic.KeyValuePair<string, A2m.Server.ExtLevelEditor.GameObjectComponents> objectEntry in gameObjectStore)
        {
            // Replaces any pending entry for the same object, so the newest data wins.
            this._pendingInitEvent.Remove(objectEntry.Key);
            this._pendingInitEvent.Add(objectEntry.Key, objectEntry.Value);
        }
    }

    /// <summary>
    /// Users already present are ignored. A non-null player is the local one: its master avatar is
    /// spawned and teleported to the spawn point, then its slave is stored. Otherwise only a slave
    /// is spawned, and only when the level name matches the current level. Both paths end with
    /// customisation, party updates, the name tag and a forced re-sync of the local player.
    /// </summary>
    private void OnSyncCharacterData(int userId,
                                     A2m.Server.SyncedPlayer player,
                                     A2m.Server.CharacterLightData characterLightData,
                                     string levelName)
    {
        if (this._avatars.ContainsKey(userId))
        {
            return;
        }
        UnityEngine.GameObject avatar = null;
        SlaveController slaveController = null;
        if (player != null)
        {
            UnityEngine.Debug.Log("RoomManager.OnSyncCharacterData: " + levelName);
            A2m.Server.CharacterData character = player.Character;
            avatar = this.InstantiateAvatar(this.monkeyAvatarPrefab, character.GoId, true);
            GameGlobals.MainCharacterID = userId;
            AvatarController masterAvatarController = avatar.GetComponent<AvatarController>();
            masterAvatarController.SetCharacterName(characterLightData.Name);
            AvatarSyncEventGenerator avatarSyncEventGenerator = avatar.GetComponent<AvatarSyncEventGenerator>();
            avatarSyncEventGenerator.TeleportToPosition(character.SpawnPositionX, character.SpawnPositionY, character.SpawnOnBackPlane, true);
            // avatar now refers to the slave. The master stays in the scene and in SceneObjects
            // under its "MA#" name but is not kept here.
            avatar = this.InstantiateAvatar(this.slaveAvatarPrefab, character.GoId, false);
            this._avatars.Add(userId, avatar);
            this._players.Add(userId, character);
            avatar.BroadcastMessage("OnPlayerSlaveInit", UnityEngine.SendMessageOptions.DontRequireReceiver);
            GameFlow.Slave = avatar;
            if (!this._characterNameToID.ContainsKey(character.Name))
            {
                this._characterNameToID.Add(character.Name, character.CharacterId);
            }
            if (!this._characterIDToUserID.ContainsKey(character.CharacterId))
            {
                this._characterIDToUserID.Add(character.CharacterId, userId);
            }
            if (!this._characterIDToName.ContainsKey(character.CharacterId))
            {
                this._characterIDToName.Add(character.CharacterId, character.Name);
            }
            slaveController = avatar.GetComponent<SlaveController>();
            // The first local spawn takes health from server data and stores it globally; later
            // local spawns reuse those global values.
            if (!GameGlobals.RoomManagerCharacterIsInit)
            {
                GameGlobals.RoomManagerCharacterIsInit = true;
                slaveController.MaxHealth = characterLightData.MaxLife;
                GameGlobals.PlayerMaxHealth = characterLightData.MaxLife;
                slaveController.Health = characterLightData.CurrentLife;
                GameGlobals.PlayerHealth = characterLightData.CurrentLife;
            }
            else
            {
                slaveController.MaxHealth = GameGlobals.PlayerMaxHealth;
                slaveController.Health = GameGlobals.PlayerHealth;
            }
            slaveController.isDoNotMorph = characterLightData.IsInteractionActive(A2m.Server.CharacterLightData.InteractionStatus.DO_NO_MORPH);
        }
        else
        {
            if (!levelName.Equals(GameFlow.LevelName))
            {
                UnityEngine.Debug.LogError(string.Format("The SyncCharactereData received ({0}) doesn't come from the actual level {1}", characterLightData.Name, GameFlow.DisplayLevelName));
                return;
            }
            avatar = this.InstantiateAvatar(this.slaveAvatarPrefab, characterLightData.GoId, false);
            this._avatars.Add(userId, avatar);
            this._players.Add(userId, characterLightData);
            if (!this._characterNameToID.ContainsKey(characterLightData.Name))
            {
                this._characterNameToID.Add(characterLightData.Name, characterLightData.CharacterId);
            }
            if (!this._characterIDToUserID.ContainsKey(characterLightData.CharacterId))
            {
                this._characterIDToUserID.Add(characterLightData.CharacterId, userId);
            }
            if (!this._characterIDToName.ContainsKey(characterLightData.CharacterId))
            {
                this._characterIDToName.Add(characterLightData.CharacterId, characterLightData.Name);
            }
            slaveController = avatar.GetComponent<SlaveController>();
            slaveController.MaxHealth = characterLightData.MaxLife;
            slaveController.Health = characterLightData.CurrentLife;
        }
        AvatarController avatarController = avatar.GetComponent<AvatarController>();
        avatarController.SetCharacterName(characterLightData.Name);
        avatarController.GetVisual().GetComponent<CustomAvatarController>().SetCustomizationWithCB(characterLightData, true, base.gameObject);
        if (player != null)
        {
            UnityEngine.GameObject playerZone = GameFlow.HUDWindow.GroupParty.transform.FindChild("PlayerZone_1").gameObject;
            if (playerZone != null)
            {
                UIPartyMember partyMember = playerZone.GetComponent<UIPartyMember>();
                partyMember.SetName(characterLightData.Name);
                partyMember.SetInRoomStatus(true);
                partyMember.SetUserId(userId);
                partyMember.SetZenveLin();
                this._uiParty.SetGroup(((A2m.Server.CharacterData)characterLightData).Group);
            }
        }
        else
        {
            // For a remote player in the local player's group, records the user id and announces
            // that the member joined the level.
            A2m.Server.CharacterData playerCharacter = GameGlobals.CharacterInfos.PlayerInfos.Character;
            if (playerCharacter.Group != null)
            {
                A2m.Server.GroupMember groupMemberByCharName = playerCharacter.Group.GetGroupMemberByCharName(characterLightData.Name);
                if (groupMemberByCharName != null)
                {
                    groupMemberByCharName.UserId = userId;
                    GameGlobals.GroupHandler.DispatchOnGroupMemberJoinLevel(groupMemberByCharName.UserId, characterLightData.Name);
                }
            }
        }
        this.UpdateNameTag(userId);
        // The slave is placed at the origin once setup is done.
        avatar.transform.position = UnityEngine.Vector3.zero;
        if (GameFlow.Player != null)
        {
            AvatarSyncEventGenerator playerSyncEventGenerator = GameFlow.Player.GetComponent<AvatarSyncEventGenerator>();
            // Forces the local player to send its state again so the newcomer gets it.
            playerSyncEventGenerator.ForceSyncEvents();
        }
    }

    private void OnAddFriend(A2m.Server.SyncedPlayer player, A2m.Server.FriendData friendData, bool responseCode)
    {
        this.RefreshNameTag(friendData);
    }

    private void OnBlockCharacter(A2m.Server.SyncedPlayer player, A2m.Server.FriendData friendData)
    {
        this.RefreshNameTag(friendData);
    }

    private void OnAcceptInvite(string senderCharacName, A2m.Server.FriendData friendData)
    {
        this.RefreshNameTag(friendData);
    }

    /// <summary>
    /// Refreshes the friend's tag by user id; an unknown id of −1 is ignored by UpdateNameTag.
    /// </summary>
    private void RefreshNameTag(A2m.Server.FriendData friendData)
    {
        this.UpdateNameTag(this.GetUserIDFromCharacterID(friendData.GetCharId()));
    }

    public void OnDeleteFriend(A2m.Server.SyncedPlayer player, string friendCharacName, bool responseCode)
    {
        this.UpdateNameTag(this.GetUserIDFromCharacterName(friendCharacName));
    }

    /// <summary>
    /// Gives a user id to each group member who is in the level but still has −1, and announces
    /// that they joined.
    /// </summary>
    public void OnJoinGroup(string joiningMember)
    {
        A2m.Server.CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
        foreach (System.Collections.Generic.KeyValuePair<int, A2m.Server.CharacterLightData> playerEntry in this._players)
        {
            int userId = playerEntry.Key;
            A2m.Server.CharacterLightData characterLightData = playerEntry.Value;
            A2m.Server.GroupMember groupMemberByCharName = character.Group.GetGroupMemberByCharName(characterLightData.Name);
            if (groupMemberByCharName != null && groupMemberByCharName.UserId == -1)
            {
                groupMemberByCharName.UserId = userId;
                GameGlobals.GroupHandler.DispatchOnGroupMemberJoinLevel(groupMemberByCharName.UserId, characterLightData.Name);
            }
        }
    }

    /// <summary>
    /// Name, global level in brackets, then the suffix. Example: name N, level 12 and an empty
    /// suffix give "N(12)".
    /// </summary>
    private string GetTagText(A2m.Server.CharacterLightData characterLightData, string lastperf)
    {
        return string.Format("{0}({1}){2}", characterLightData.Name, characterLightData.GlobalLevel, lastperf);
    }

    public void DestroyNameTag(SlaveController sc)
    {
        // Removes the tag from the controller's own object, while UpdateNameTag attaches tags to
        // the visual's object.
        CharactersHelper.DestroyNameTag(sc.gameObject);
    }

    public void UpdateNameTag(SlaveController sc)
    {
        this.UpdateNameTag(this.GetUserIDFromCharacterName(sc.CharacterName), sc);
    }

    public void UpdateNameTagDebug(string CharacterName)
    {
        this.UpdateNameTagDebug(this.GetUserIDFromCharacterName(CharacterName));
    }

    public void UpdateNameTagDebug(int userId)
    {
        this.UpdateNameTagDebug(userId, null);
    }

    /// <summary>
    /// Works like UpdateNameTag but skips the level checks, appends the last performance to the
    /// text and resets the slave's tag.
    /// </summary>
    public void UpdateNameTagDebug(int userId, SlaveController sc)
    {
        if (this._avatars.ContainsKey(userId))
        {
            AvatarController avatarController = this._avatars[userId].GetComponent<AvatarController>();
            SlaveController slaveController = this._avatars[userId].GetComponent<SlaveController>();
            if (sc != null)
            {
                sc = slaveController;
            }
            if (avatarController != null && slaveController != null)
            {
                CustomAvatarController customAvatarController = slaveController.GetVisual().GetComponent<CustomAvatarController>();
                A2m.Server.CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
                if (customAvatarController != null && character != null)
                {
                    UnityEngine.Color tagColor = UnityEngine.Color.white;
                    if (avatarController.CharacterName == character.Name)
                    {
                        tagColor = UnityEngine.Color.yellow;
                    }
                    bool showLeaderIcon = false;
                    if (character.Group != null && character.Group.GetGroupMemberByCharName(avatarController.CharacterName) != null)
                    {
                        UIPartyMember partyMember = null;
                        for (int i = 0; i < GameFlow.HUDWindow.GroupParty.PartyMembers.Length; i++)
                        {
                            UIPartyMember candidate = GameFlow.HUDWindow.GroupParty.PartyMembers[i];
                            if (candidate.Name == avatarController.CharacterName)
                            {
                                partyMember = candidate;
                                break;
                            }
                        }
                        tagColor = GameFlow.HUDWindow.GroupColor[partyMember.MemberNumber - 1];
                        showLeaderIcon = partyMember.Name.Equals(character.Group.GetLeaderCharName());
                    }
                    else
                    {
                        if (character.FriendList.IsFriend(avatarController.CharacterName))
                        {
                            tagColor = GameFlow.HUDWindow.FriendColor;
                        }
                    }
                    UnityEngine.Texture2D statusIcon = null;
                    slaveController.isDoNotDisturb = false;
                    if (this._players[userId].IsInteractionActive(A2m.Server.CharacterLightData.InteractionStatus.DO_NO_MORPH))
                    {
                        slaveController.isDoNotMorph = true;
                    }
                    else
                    {
                        slaveController.isDoNotMorph = false;
                    }
                    if (showLeaderIcon)
                    {
                        statusIcon = GameFlow.IconBankManager.GetItemIcon("STATUS_Leader");
                    }
                    else
                    {
                        if (this._players[userId].IsInteractionActive(A2m.Server.CharacterLightData.InteractionStatus.DO_NOT_DISTURB))
                        {
                            statusIcon = GameFlow.IconBankManager.GetItemIcon("STATUS_DoNotDisturb");
                            slaveController.isDoNotDisturb = true;
                        }
                        else
                        {
                            if (this._players[userId].IsInteractionActive(A2m.Server.CharacterLightData.InteractionStatus.LOG))
                            {
                                statusIcon = GameFlow.IconBankManager.GetItemIcon("STATUS_LookingForGroup");
                            }
                        }
                    }
                    UnityEngine.Texture2D premiumIcon = null;
                    if (this._players[userId].IsInteractionActive(A2m.Server.CharacterLightData.InteractionStatus.PREMIUM_ACTIVE))
                    {
                        premiumIcon = GameFlow.IconBankManager.GetItemIcon("STATUS_PremiumMember");
                    }
                    UnityEngine.Texture2D tribeIcon = null;
                    if (this._players[userId].Allegiance != 0)
                    {
                        tribeIcon = GameFlow.IconBankManager.GetItemIcon("STATUS_Tribe_" + this._players[userId].Allegiance);
                    }
                    CharactersHelper.AddNameTagMeshDebug(customAvatarController.gameObject, this.NameTagMaterial, this.GetTagText(this._players[userId], avatarController.LastPerformance), tagColor, 1, CharactersHelper.DefaultNameTagOffset, premiumIcon, statusIcon, tribeIcon);
                    slaveController.ResetNameTag(false);
                }
                return;
            }
        }
    }

    public void UpdateNameTag(string CharacterName)
    {
        this.UpdateNameTag(this.GetUserIDFromCharacterName(CharacterName));
    }

    public void UpdateNameTag(int userId)
    {
        this.UpdateNameTag(userId, null);
    }

    /// <summary>
    /// Returns early with no avatar, no level info, or a MonkeyBlast level. The color is white by
    /// default and yellow for the local player. Group members get their slot color; anyone else who
    /// is a friend gets the friend color. The status icon goes to leader first, then
    /// do-not-disturb, then looking-for-group. The premium and tribe icons are independent, and the
    /// slave's morph and disturb flags are refreshed too.
    /// </summary>
    public void UpdateNameTag(int userId, SlaveController sc)
    {
        if (!this._avatars.ContainsKey(userId) || GameFlow.InfoLevel == null || GameFlow.InfoLevel.IsMonkeyBlast())
        {
            return;
        }
        AvatarController avatarController = this._avatars[userId].GetComponent<AvatarController>();
        SlaveController slaveController = this._avatars[userId].GetComponent<SlaveController>();
        if (sc != null)
        {
            sc = slaveController;
        }
        if (avatarController != null && slaveController != null)
        {
            CustomAvatarController customAvatarController = slaveController.GetVisual().GetComponent<CustomAvatarController>();
            A2m.Server.CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
            if (customAvatarController != null && character != null)
            {
                UnityEngine.Color tagColor = UnityEngine.Color.white;
                if (avatarController.CharacterName == character.Name)
                {
                    tagColor = UnityEngine.Color.yellow;
                }
                bool showLeaderIcon = false;
                if (character.Group != null && character.Group.GetGroupMemberByCharName(avatarController.CharacterName) != null)
                {
                    UIPartyMember partyMember = null;
                    for (int i = 0; i < GameFlow.HUDWindow.GroupParty.PartyMembers.Length; i++)
                    {
                        UIPartyMember candidate = GameFlow.HUDWindow.GroupParty.PartyMembers[i];
                        if (candidate.Name == avatarController.CharacterName)
                        {
                            partyMember = candidate;
                                break;
                        }
                    }
                    // MemberNumber counts from 1, so slot 1 uses GroupColor[0].
                    tagColor = GameFlow.HUDWindow.GroupColor[partyMember.MemberNumber - 1];
                    showLeaderIcon = partyMember.Name.Equals(character.Group.GetLeaderCharName());
                }
                else
                {
                    if (character.FriendList.IsFriend(avatarController.CharacterName))
                    {
                        tagColor = GameFlow.HUDWindow.FriendColor;
                    }
                }
                UnityEngine.Texture2D statusIcon = null;
                slaveController.isDoNotDisturb = false;
                if (this._players[userId].IsInteractionActive(A2m.Server.CharacterLightData.InteractionStatus.DO_NO_MORPH))
                {
                    slaveController.isDoNotMorph = true;
                }
                else
                {
                    slaveController.isDoNotMorph = false;
                }
                if (showLeaderIcon)
                {
                    statusIcon = GameFlow.IconBankManager.GetItemIcon("STATUS_Leader");
                }
                else
                {
                    if (this._players[userId].IsInteractionActive(A2m.Server.CharacterLightData.InteractionStatus.DO_NOT_DISTURB))
                    {
                        statusIcon = GameFlow.IconBankManager.GetItemIcon("STATUS_DoNotDisturb");
                        slaveController.isDoNotDisturb = true;
                    }
                    else
                    {
                        if (this._players[userId].IsInteractionActive(A2m.Server.CharacterLightData.InteractionStatus.LOG))
                        {
                            statusIcon = GameFlow.IconBankManager.GetItemIcon("STATUS_LookingForGroup");
                        }
                    }
                }
                UnityEngine.Texture2D premiumIcon = null;
                if (this._players[userId].IsInteractionActive(A2m.Server.CharacterLightData.InteractionStatus.PREMIUM_ACTIVE))
                {
                    premiumIcon = GameFlow.IconBankManager.GetItemIcon("STATUS_PremiumMember");
                }
                UnityEngine.Texture2D tribeIcon = null;
                // Allegiance 0 means no tribe; otherwise the enum value's text is appended to
                // "STATUS_Tribe_".
                if (this._players[userId].Allegiance != 0)
                {
                    tribeIcon = GameFlow.IconBankManager.GetItemIcon("STATUS_Tribe_" + this._players[userId].Allegiance);
                }
                CharactersHelper.AddNameTagMeshDebug(customAvatarController.gameObject, this.NameTagMaterial, this.GetTagText(this._players[userId], string.Empty), tagColor, 1, CharactersHelper.DefaultNameTagOffset, premiumIcon, statusIcon, tribeIcon);
            }
        }
    }

    /// <summary>
    /// Refreshes the tags of every party member except the local user; this runs when the room is
    /// joined.
    /// </summary>
    public void UpdateTeamNameTags()
    {
        foreach (UIPartyMember partyMember in GameFlow.HUDWindow.GroupParty.PartyMembers)
        {
            if (partyMember.UserId != GameGlobals.CharacterInfos.PlayerInfos.User.GetId())
            {
                this.UpdateNameTag(partyMember.UserId);
            }
        }
    }

    /// <summary>
    /// Removes the name tags from the avatars of the party members present in the room.
    /// </summary>
    public void DestroyTeamNameTags()
    {
        foreach (UIPartyMember partyMember in GameFlow.HUDWindow.GroupParty.PartyMembers)
        {
            if (this._avatars.ContainsKey(partyMember.UserId))
            {
                SlaveController slaveController = this._avatars[partyMember.UserId].GetComponent<SlaveController>();
                if (slaveController != null)
                {
                    CustomAvatarController customAvatarController = slaveController.GetVisual().GetComponent<CustomAvatarController>();
                    if (customAvatarController != null)
                    {
                        CharactersHelper.DestroyNameTag(customAvatarController.gameObject);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The same refresh for one member, still skipping the local user.
    /// </summary>
    public void UpdateTeamNameTags(int userId)
    {
        foreach (UIPartyMember partyMember in GameFlow.HUDWindow.GroupParty.PartyMembers)
        {
            if (partyMember.UserId != GameGlobals.CharacterInfos.PlayerInfos.User.GetId() && partyMember.UserId == userId)
            {
                this.UpdateNameTag(partyMember.UserId);
            }
        }
    }

    /// <summary>
    /// Waits until prefab dependencies are loaded and both monkey flags are set. The analytics call
    /// is wrapped so its exception cannot stop the release, and then loading finishes and the
    /// loading screen is hidden.
    /// </summary>
    public System.Collections.IEnumerator DisableLoadingScreenWhenReady()
    {
        while (GameFlow.SceneBuilder.IsPrefabDependenciesLoading() || !this._monkeyParticlesReady || !this._monkeySoundsReady)
        {
            yield return null;
        }
        try
        {
            Omniture.OnLevelLoaded();
        }
        catch (System.Exception ex)
        {
            System.Exception ex2 = ex;
            UnityEngine.Debug.Log("OnLevelLoaded exception " + ex2);
        }
        GameFlow.LoadLevelFinished();
        GameFlow.EnableLoadingScreen(false, true);
        GameGlobals.Notifier.When = GameError.TNNWCode.When.Play;
    }

    /// <summary>
    /// If ready now (spawn done, or any MonkeyBlast level), the release starts at once. Otherwise
    /// the 0.5 s retry takes over, and it requires SpawnDone with no MonkeyBlast exception.
    /// </summary>
    private void OnCustomizationDone()
    {
        UnityEngine.Debug.Log("---> GameFlow.ServerRoomReady : " + GameFlow.ServerRoomReady + " GameFlow.IsLoadingScreenEnable() : " + GameFlow.IsLoadingScreenEnable() + " GameFlow.SpawnDone : " + GameFlow.SpawnDone);
        if (GameFlow.ServerRoomReady && GameFlow.IsLoadingScreenEnable() && (GameFlow.SpawnDone || GameFlow.InfoLevel.IsMonkeyBlast()))
        {
            base.StartCoroutine(this.DisableLoadingScreenWhenReady());
            return;
        }
        this._timerDisableLoadingScreen = UnityEngine.Time.time + 0.5f;
    }

    private void OnClockSynchronized()
    {
    }

    /// <summary>
    /// Cleans up after a departing user: scene registration, avatar, the id and name maps, both
    /// tables, and group state.
    /// </summary>
    private void OnSyncPlayerLeave(int userId)
    {
        if (this._avatars.ContainsKey(userId))
        {
            UnityEngine.GameObject avatar = this._avatars[userId];
            if (GameFlow.SceneObjects.ContainsKey(avatar.name))
            {
                GameFlow.SceneObjects.Remove(avatar.name);
            }
            avatar.SendMessage("OnDisable");
            // Destroy takes effect at the end of the frame, so reading the character name from the
            // avatar below still works.
            UnityEngine.Object.Destroy(avatar.gameObject);
            int characterIDFromGameObject = this.GetCharacterIDFromGameObject(avatar);
            string characterNameFromCharacterID = this.GetCharacterNameFromCharacterID(characterIDFromGameObject);
            this._characterNameToID.Remove(characterNameFromCharacterID);
            this._characterIDToUserID.Remove(characterIDFromGameObject);
            this._characterIDToName.Remove(characterIDFromGameObject);
            this._avatars.Remove(userId);
            A2m.Server.CharacterLightData characterLightData = this._players[userId];
            this._players.Remove(userId);
            A2m.Server.CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
            if (character.Group != null)
            {
                A2m.Server.GroupMember groupMemberByCharName = character.Group.GetGroupMemberByCharName(characterLightData.Name);
                if (groupMemberByCharName != null)
                {
                    // Resets the member's user id to −1 so OnJoinGroup or a later spawn can assign
                    // it again.
                    groupMemberByCharName.UserId = -1;
                    GameGlobals.GroupHandler.DispatchOnGroupMemberLeaveLevel(characterLightData.Name);
                }
            }
        }
    }

    /// <summary>
    /// Drops incoming states until the room is joined.
    /// </summary>
    private void OnSyncState(string receivedEvent)
    {
        if (this._isRoomJoined)
        {
            this.ReceiveEvent(receivedEvent);
        }
    }

    /// <summary>
    /// Parents the avatar under _Monkeys and names the master "MA#" plus the name; registration in
    /// SceneObjects happens only when the name is free. It also updates the login info label if
    /// found and registers the avatar for dependency loading.
    /// </summary>
    private UnityEngine.GameObject InstantiateAvatar(UnityEngine.GameObject avatarPrefab,
                                                     string name,
                                                     bool isMaster)
    {
        UnityEngine.GameObject avatar = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(avatarPrefab);
        avatar.transform.parent = RoomManager.GetMonkeysFolder().transform;
        if (isMaster)
        {
            avatar.name = "MA#" + name;
        }
        else
        {
            avatar.name = name;
        }
        if (!GameFlow.SceneObjects.ContainsKey(avatar.name))
        {
            GameFlow.SceneObjects.Add(avatar.name, avatar);
        }
        UnityEngine.Transform loginInfoTransform = GameFlow.HUDWindow.transform.FindChild("9_loginInfoTemp");
        UnityEngine.GameObject loginInfo = loginInfoTransform != null ? loginInfoTransform.gameObject : null;
        if (loginInfo != null && GameGlobals.Connection.ClientState.Player != null)
        {
            this._uiLoginInfo = loginInfo.GetComponent<UILabel>();
            this._uiLoginInfo.SetText("User \"" + GameGlobals.Connection.ClientState.Player.Character.Name
                                     + "\" in \"" + this._roomInstance
                                     + "\" on server \"" + GameGlobals.LoginHostPort + "\"");
        }
        else
        {
            GameFlow.LogWarning("Could not find GameObject '9_loginInfoTemp'");
        }
        GameFlow.SceneBuilder.AddPrefabDependenciesLoading(avatar);
        return avatar;
    }

    public bool UserIsInRoom(string CharacterName)
    {
        // An unknown name resolves to −1, so the result is false unless some avatar is stored
        // under −1.
        return this._avatars.ContainsKey(this.GetUserIDFromCharacterName(CharacterName));
    }

    public bool UserIsInRoom(int CharacterID)
    {
        return this._avatars.ContainsKey(this.GetUserIDFromCharacterID(CharacterID));
    }

    /// <summary>
    /// Prefers PlayerController over SlaveController; returns null for a null object or when
    /// neither is present.
    /// </summary>
    public string GetCharacterNameFromGameObject(UnityEngine.GameObject obj)
    {
        if (obj != null)
        {
            PlayerController playerController = obj.GetComponent<PlayerController>();
            if (playerController != null)
            {
                return playerController.CharacterName;
            }
            SlaveController slaveController = obj.GetComponent<SlaveController>();
            if (slaveController != null)
            {
                return slaveController.CharacterName;
            }
        }
        return null;
    }

    public int GetCharacterIDFromGameObject(UnityEngine.GameObject obj)
    {
        return this.GetCharacterIDFromCharacterName(this.GetCharacterNameFromGameObject(obj));
    }

    public int GetUserIDFromGameObject(UnityEngine.GameObject obj)
    {
        return this.GetUserIDFromCharacterID(this.GetCharacterIDFromCharacterName(this.GetCharacterNameFromGameObject(obj)));
    }

    public int GetUserIDFromCharacterName(string CharacterName)
    {
        return this.GetUserIDFromCharacterID(this.GetCharacterIDFromCharacterName(CharacterName));
    }

    public int GetUserIDFromCharacterID(int CharacterID)
    {
        if (this._characterIDToUserID.ContainsKey(CharacterID))
        {
            return this._characterIDToUserID[CharacterID];
        }
        return -1;
    }

    public int GetCharacterIDFromCharacterName(string CharacterName)
    {
        if (this._characterNameToID.ContainsKey(CharacterName))
        {
            return this._characterNameToID[CharacterName];
        }
        return -1;
    }

    public string GetCharacterNameFromCharacterID(int CharacterID)
    {
        if (this._characterIDToName.ContainsKey(CharacterID))
        {
            return this._characterIDToName[CharacterID];
        }
        return null;
    }

    public SlaveController GetSlaveControllerFromCharacterID(int CharacterID)
    {
        return this.GetSlaveControllerFromCharacterName(this.GetCharacterNameFromCharacterID(CharacterID));
    }

    /// <summary>
    /// Resolves through the party UI, so only players shown as party members are found, not every
    /// avatar in _avatars.
    /// </summary>
    public SlaveController GetSlaveControllerFromCharacterName(string CharacterName)
    {
        UIPartyMember uIPartyMember = GameFlow.PartyManager.GetUIPartyMember(CharacterName);
        if (uIPartyMember != null)
        {
            return uIPartyMember.GetSlaveController();
        }
        return null;
    }

    public UnityEngine.GameObject GetGameObjectFromCharacterID(int CharacterID)
    {
        return this.GetGameObjectFromCharacterName(this.GetCharacterNameFromCharacterID(CharacterID));
    }

    public UnityEngine.GameObject GetGameObjectFromCharacterName(string CharacterName)
    {
        SlaveController slaveControllerFromCharacterName = this.GetSlaveControllerFromCharacterName(CharacterName);
        if (slaveControllerFromCharacterName != null)
        {
            return slaveControllerFromCharacterName.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Pending creation request: the object id and the position to spawn it at.
    /// </summary>
    private struct CreateGameObjectInfo
    {
        public string goid;
        public UnityEngine.Vector3 position;

        public CreateGameObjectInfo(string goid, float x, float y, float z)
        {
            this.goid = goid;
            this.position = new UnityEngine.Vector3(x, y, z);
        }
    }

    public struct EventQueueElement
    {
        public System.Type type;

        public float time;

        public SyncEvent sEvent;
    }
}
