/*
 * Keeps the scene-wide asset state: after login it builds a prefab library from publish
 * configurations, owns one download entry per asset name with its callbacks, runs the level
 * editor's undo/redo history and unloads bundles under several policies. Start subscribes OnLogin,
 * and a login runs LoadPrefabLibraryAndInitLEData. That coroutine waits for the publish version
 * map, registers the publish configs into a new PrefabLibrary, builds LevelData from it, creates a
 * download entry for every library asset and then raises OnSceneDataReady. The unload paths share
 * _assetBundleDownloads and the name lists for UI, initial, level and GameFlow downloads, and
 * clear most of those lists as they go. PrintAssetLeak and PrintObjectCount write memory
 * diagnostics to the log.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections;
using A2m.Server;

public class SceneData : MonoBehaviour
{
    /// <summary>
    /// Seconds after which AskForPublishVersionAndWaitForIt starts sending the publish
    /// configuration error; the wait itself goes on until a version arrives.
    /// </summary>
    public const float GET_PUBLISH_VERSION_TIMEOUT = 30.0f;
    /// <summary>
    /// Start value of a bundle's countdown in _dictUnusedBundles; with 2, a bundle is unloaded on
    /// the second newUnloadUnusedBundles call after the last call that listed it.
    /// </summary>
    private const int _maxLoadingScreenCounter = 2;
    public string LevelNameInLevelEditor = string.Empty;

    /// <summary>
    /// Created only after the prefab library download finishes; InitializeBundle and DestroyBundle
    /// look assets up through its PrefabLibs, so they need it set.
    /// </summary>
    public LEData LevelData;
    public List<string> SurroundingLevelNames;
    bool _liveEditMode;

    public bool PlayUserLevelDirectly;

    // Downloading Asset Bundles
    public GameObject DownloadManager;
    public GameObject BackgroundDownloadManager;
    public bool BackgroundLoadingEnabled = false;

    /// <summary>
    /// Resolved once in Awake from DownloadManager and BackgroundDownloadManager; Start subscribes
    /// to both, and every download entry reports to both.
    /// </summary>
    AssetBundleDownloadManager _assetBundleDownloadManager;
    AssetBundleDownloadManager _backgroundAssetBundleDownloadManager;

    public GameObject DownloadFailureHandlerGameObject;

    public DraraRexMapGuiPersistentData LevelEditorData = new DraraRexMapGuiPersistentData();

    public bool LiveEditMode { get { return _liveEditMode; } set { _liveEditMode = value; } }

    public AssetBundleDownloadManager AssetBundleDownloadManager { get { return _assetBundleDownloadManager; } }
    public AssetBundleDownloadManager BackgroundAssetBundleDownloadManager { get { return _backgroundAssetBundleDownloadManager; } }

    /// <summary>
    /// Looks the component up on each access and gives null when the GameObject field is unassigned
    /// or lacks the component; callers then skip the failure wiring.
    /// </summary>
    public DownloadFailureHandler DownloadFailureHandler
    {
        get
        {
            if (DownloadFailureHandlerGameObject == null) return null;
            return DownloadFailureHandlerGameObject.GetComponent<DownloadFailureHandler>();
        }
    }


    PrefabLibrary _prefabLib;
    /// <summary>
    /// After DestroyBundle a key can stay with a null value, so lookups must check the value as
    /// well as the key.
    /// </summary>
    Dictionary<string, AssetBundleDownload> _assetBundleDownloads; // prefab name -> AssetBundleDownload //container for cached asset bundles
    public delegate void OnSceneDataReadyCB();
    /// <summary>
    /// Raised once per run of LoadPrefabLibraryAndInitLEData, right after _sceneDataReady is set.
    /// </summary>
    public event OnSceneDataReadyCB OnSceneDataReady;

    /// <summary>
    /// These names are unloaded only when newUnloadUnusedBundles or UnloadUnusedBundles gets
    /// unloadInitialBundles true; those calls then clear the list.
    /// </summary>
    List<string> _initialBundleLoaded = new List<string>();
    /// <summary>
    /// UnloadUnusedBundles unloads and clears these names; newUnloadUnusedBundles instead moves
    /// each name into the countdown dictionary and clears the list.
    /// </summary>
    List<string> _uiDownloads = new List<string>(); // Bundle UI

    /// <summary>
    /// Both getters hand out the live lists, so names added by callers are picked up by the unload
    /// passes.
    /// </summary>
    public List<string> InitialBundleLoaded { get { return _initialBundleLoaded; } }
    public List<string> UIDownloads { get { return _uiDownloads; } }


    /// <summary>
    /// Exposes the live dictionary; SetThemeLibrary reads the theme library bundle through it.
    /// </summary>
    public Dictionary<string, AssetBundleDownload> AssetBundleObjects { get { return _assetBundleDownloads; } }
    public PrefabLibrary PrefabLibrary { get { return _prefabLib; } }

    //Command pattern stuff
    List<Command> _commands;
    int _nextCommandID; //ID of the next command to be executed (==count if no redo available)

    public int PlaneIDLevelEditorGUI; //the plane which is choosen in the GUI in the Level Editor

    Command _lastCommand; //helper for getting created/removed objects of last command. Necessary because after undo/redo _commands[_nextCommandID] isn't the last command

    bool _sceneDataReady = false;
    public bool SceneDataReady { get { return _sceneDataReady; } } //true after Prefablibrary is initialized. true even if we have persistent-asset-error

    /// <summary>
    /// True when _lastCommand was last run by ExecuteCommand or ReDo, false after UnDo; the two
    /// query methods pass it on so the command reports the right direction.
    /// </summary>
    bool _lastCommandExecute = true;

    /// <summary>
    /// Set at the start and cleared at the end of both synchronous unload passes.
    /// </summary>
    bool _unloadingBundles = false;
    public bool UnloadingBundles { get { return _unloadingBundles; } }
    /// <summary>
    /// Maps a publish config key to the publish version to load; it is set to null before each
    /// request and filled by OnPublishVersion, which ends the wait.
    /// </summary>
    Dictionary<string, string> _assetActivationDict;

    /// <summary>
    /// Becomes true in SetThemeLibrary, which can happen after SceneDataReady is already true.
    /// </summary>
    bool _themeLibraryDownloaded = false;
    public bool ThemeLibraryDownloaded { get { return _themeLibraryDownloaded; } }

    /// <summary>
    /// Snapshot lists for PrintAssetLeak: distinct GameObject names in the scene and among all
    /// loaded objects, plus copies kept from the previous call for diffing.
    /// </summary>
    List<string> _realGameObjects = new List<string>();
    List<string> _assetGameObjects = new List<string>();
    List<string> _oldRealGameObjects = new List<string>();
    List<string> _oldAssetGameObjects = new List<string>();
    
    /// <summary>
    /// Needs DownloadManager and BackgroundDownloadManager assigned, each with an
    /// AssetBundleDownloadManager component; Start and the callback registration use both managers
    /// without checks.
    /// </summary>
    private void Awake()
    {
        _assetBundleDownloads = new Dictionary<string, AssetBundleDownload>();
        _prefabLib = null;
        
        _assetBundleDownloadManager = DownloadManager.GetComponent<AssetBundleDownloadManager>();
        _backgroundAssetBundleDownloadManager = BackgroundDownloadManager.GetComponent<AssetBundleDownloadManager>();


        // Global shader fog range set to start at 0 and end at 100000 for every shader that reads
        // these properties.
        Shader.SetGlobalFloat("_FogNear", 0.0f);
        Shader.SetGlobalFloat("_FogFar", 100000);

         gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;

        // Registered here and again in OnEnable; OnDisable clears it after cleanup.
        GameFlow.SceneData = this;
    }

    /// <summary>
    /// Removes itself from OnLogin first, so each subscription made in Start starts the prefab
    /// library load once even if login fires again.
    /// </summary>
    public void OnLogin()
    {
        GameGlobals.ConnectionManager.OnLogin -= OnLogin;
        LogFacade.debug(LogFacade.Context.SceneData, "=== SceneData.OnLogin()");
        // The cache is initialized before the coroutine below creates any download entry.
        AssetBundleDownload.InititalizeCache();
        StartCoroutine(LoadPrefabLibraryAndInitLEData());
    }

    /// <summary>
    /// Hooks both managers so a finished system prefab bundle updates the prefab library; that
    /// handler uses _prefabLib, which exists only after DownloadPrefabLibrary has created it.
    /// </summary>
    IEnumerator Start()
    {
        GameFlow.LogWarning("=-=-=-=-=-=-=-=-=-=-=-=-=- SceneData.Start =-=-=-=-=-=-=-=-=-=-=-=-=-", gameObject);

        _assetBundleDownloadManager.OnNotifySystemPrefabBundleDownloadComplete += OnSystemPrefabBundleDownloadComplete;
        _backgroundAssetBundleDownloadManager.OnNotifySystemPrefabBundleDownloadComplete += OnSystemPrefabBundleDownloadComplete;

        LogFacade.debug(LogFacade.Context.SceneData, "Bundles URL=" + Configuration.GetBundleUrl(AssetInfo.TypeAsset.Prefab));
        GameGlobals.ConnectionManager.OnLogin += OnLogin ;
        return null;
    }

    /// <summary>
    /// Requests four icon banks with no callback and does nothing when the icon bank manager is
    /// absent; LoadPrefabLibraryAndInitLEData calls it after every library asset has a download
    /// entry.
    /// </summary>
    void LaunchBackgroundDownloads()
    {
        if (GameFlow.IconBankManager != null)
        {
            GameFlow.IconBankManager.LoadBank("IconBank_Main",null);
            GameFlow.IconBankManager.LoadBank("IconBank_VGMT",null);
            GameFlow.IconBankManager.LoadBank("IconBank_Pets", null);
            GameFlow.IconBankManager.LoadBank("IconBank_Achievements", null);
        }
    }

    void OnEnable()
    {
        GameFlow.SceneData = this;
        GameFlow.Log("======================== SceneData.OnEnable =====================================", gameObject);
    }

    /// <summary>
    /// Compares distinct names of GameObjects among all loaded objects, assets included, with those
    /// in the scene, and both against the snapshot from the previous call. The first call has empty
    /// snapshots, so every name counts as new.
    /// </summary>
    public void PrintAssetLeak()
    {
        _assetGameObjects.Clear();

        UnityEngine.Object[] o = (Object[])FindObjectsOfTypeIncludingAssets(typeof(UnityEngine.Object));
        Debug.LogError("Raw stats +++++++++++++++++++++++++++++++++++++++++++++ " + o.Length);

        //build asset name list
        foreach ( Object e in o)
        {
            // Only names are kept, each once, so objects that share a name count as one.
            if ((e is GameObject) && (!_assetGameObjects.Contains(e.name)))
            {
                _assetGameObjects.Add(e.name);
            }
        }

        _realGameObjects.Clear();
        Object[] k = (Object[])FindSceneObjectsOfType(typeof(UnityEngine.Object));

        foreach (Object go in k)
        {
            if ((go is GameObject) && (!_realGameObjects.Contains(go.name)))
            {
                _realGameObjects.Add(go.name);
            }
        }

        Debug.LogError("Raw stats Counts +++++++++++++++++++++++++++++++++++++++++++++ " + _assetGameObjects.Count + "  " + _realGameObjects.Count);


        Debug.LogError("realObjects Objects +++++++++++++++++++++++++++++++++++++++++++++");
        Debug.LogError("Unused Objects +++++++++++++++++++++++++++++++++++++++++++++");
        // Asset names with no scene object of the same name; only their count is logged.
        List<string> uinusedObjects = new List<string>();
        foreach (string s3 in _assetGameObjects)
        {
            if (!_realGameObjects.Contains(s3))
            {
                uinusedObjects.Add(s3);

            }
        }

        Debug.LogError("New objects stats +++++++++++++++++++++++++++++++++++++++++++++ " + uinusedObjects.Count);




        // Names missing from the previous call's snapshot count as new.
        List<string> newAssetObject = new List<string>();
        foreach (string s3 in _assetGameObjects)
        {
            if (!_oldAssetGameObjects.Contains(s3))
            {
                newAssetObject.Add(s3);
                
            }
        }

        List<string> newRealObject  = new List<string>();
        foreach (string s3 in _realGameObjects)
        {
            if (!_oldRealGameObjects.Contains(s3))
            {
                newRealObject.Add(s3);
                
            }
        }
        Debug.LogError("New objects stats count +++++++++++++++++++++++++++++++++++++++++++++ " + newAssetObject.Count +" " + newRealObject.Count);


        Debug.LogError("realObjects Objects +++++++++++++++++++++++++++++++++++++++++++++");


        Debug.LogError("Leak Asset stats count +++++++++++++++++++++++++++++++++++++++++++++ " + newAssetObject.Count + " " + newRealObject.Count);

        // A leak candidate is an asset GameObject name that is new since the last call but did not
        // newly appear among scene names.
        List<string> newLeakAssetObject = new List<string>();

            foreach (string s1 in newAssetObject)
            {
                    if (!newRealObject.Contains(s1))
                {
                    newLeakAssetObject.Add(s1);
                }
            }


            foreach (string sr in newLeakAssetObject)
            {

                // Builds a label from the first loaded object with this name plus up to two parent
                // names; an object "Wheel" under "Car" under "Level" logs "Level_Car_Wheel".
                string path = string.Empty;
                foreach (Object go in o)
                {

                    if ((go is GameObject) && go.name == sr )
                    {
                        path = sr;
                        if (((GameObject)go).transform.parent != null)
                        {
                            path = ((GameObject)go).transform.parent.name + "_" + path;
                            if (((GameObject)go).transform.parent.transform.parent != null)
                            {
                                path = ((GameObject)go).transform.parent.transform.parent.name + "_" + path;
                            }
                            
                        }

                        break;
                    } 
                }

                LogFacade.debug(LogFacade.Context.SceneData, path);
            }

            Debug.LogError("newLeakAssetObject Objects stats +++++++++++++++++++++++++++++++++++++++++++++ " + newLeakAssetObject.Count);





        // This call's lists become the baseline for the next call.
        _oldAssetGameObjects.Clear();
        foreach (string s1 in  _assetGameObjects )
        {
            _oldAssetGameObjects.Add(s1);
        }


        _oldRealGameObjects.Clear();
        foreach (string s1 in _realGameObjects)
        {
            _oldRealGameObjects.Add(s1);
        }
    }

    /// <summary>
    /// Counts all loaded objects, assets included, by exact runtime type and logs one summary line.
    /// </summary>
    public void PrintObjectCount()
    {
        int countMesh = 0;
        int countMeshFilter = 0;
        int countMaterial = 0;
        int countAnimation = 0;
        int countAnimationClip = 0;
        int countTexture = 0;
        int countOther = 0;
        int countGameObject = 0;
        int countMonoBehaviour = 0;
        Dictionary<string, int> otherCounter = new Dictionary<string, int>();


        UnityEngine.Object[] o2 = (Object[])FindObjectsOfTypeIncludingAssets(typeof(UnityEngine.Object));
        GameFlow.Log("======================== FindObjectsOfTypeIncludingAssets ===================================== " + o2.Length);
        foreach (Object e in o2)
        {
            System.Type type = e.GetType();

            if (e is GameObject)
            {
                countGameObject += 1;
            }
            // This if stands apart from the else-if chain below, so a Mesh also runs through that
            // chain, fails every test and is counted again under Other; GameObjects reach the
            // final else the same way.
            if (type == typeof(Mesh)) countMesh++;
            // Comparisons use the exact type, so subclasses such as Texture2D do not count as
            // Texture and end up under Other; MonoBehaviour subclasses are caught by the is test
            // instead.
            if (type == typeof(MeshFilter)) countMeshFilter++;
            else if (type == typeof(Material)) countMaterial++;
            else if (type == typeof(Animation)) countAnimation++;
            else if (type == typeof(AnimationClip)) countAnimationClip++;
            else if (type == typeof(Texture)) countTexture++;
            else if (e is MonoBehaviour)
            {
                countMonoBehaviour += 1;

                // Logs only objects whose runtime type is MonoBehaviour itself, not a subclass.
                if (e.GetType().ToString() == "MonoBehaviour")
                {
                    LogFacade.debug(LogFacade.Context.SceneData, e.name + " " + e.GetType());
                }

            }
            else
            {
                // Keyed by type name; three Shader objects give the entry "UnityEngine.Shader"
                // with count 3.
                string t = type.ToString();
                if (!otherCounter.ContainsKey(t)) otherCounter[t] = 1;
                else otherCounter[t]++;

                countOther++;
            }
        }

        string msg = string.Empty;
        foreach (KeyValuePair<string, int> keyVal in otherCounter)
        {
            string aa = keyVal.Key;
            string bb = ":";
            int cc = keyVal.Value;
            string vv = aa + bb + cc.ToString() + ", ";
            msg += vv;
        }

        LogFacade.debug(LogFacade.Context.SceneData, "MEMORY " + o2.Length.ToString() + " Object, " + countGameObject.ToString() + " GameObject, " + countMesh.ToString() + " Mesh, " + countMeshFilter.ToString() + " MeshFilter, " + countMaterial.ToString() + " Material," + countAnimation.ToString() + " Animation," + countAnimationClip.ToString() + " AnimationClip," + countTexture.ToString() + " Texture," + countMonoBehaviour.ToString() + " Component," + countOther.ToString() + " Other.");


    }

    /// <summary>
    /// The scene builder's level cleanup runs first, then every entry in _assetBundleDownloads is
    /// unloaded.
    /// </summary>
    void CleanupMemory()
    {
        if (GameFlow.SceneBuilder != null)
        {
            // Cleanup all AssetBundles that are not needed anymore (Don't Unload *_bundle_ui)
            GameFlow.SceneBuilder.CleanupAfterLevel();
        }

        // Cleanup all asset bundles loaded for the level
        UnloadBundles();

    }


    void OnDisable()
    {
        // Cleanup runs before the GameFlow reference is cleared, because the recovery path in
        // UnloadBundles goes through GameFlow.SceneData.
        CleanupMemory();

        GameFlow.SceneData = null;
        LogFacade.debug(LogFacade.Context.SceneData, "======================== SceneData.OnDisable =====================================", gameObject);
    }

    /// <summary>
    /// Moves the cursor back one and reverts that command, and does nothing at 0. With three
    /// commands and the cursor at 3, UnDo reverts _commands[2] and leaves the cursor at 2, so ReDo
    /// can replay it.
    /// </summary>
    public void UnDo()
    {
        if (_nextCommandID > 0)
        {
            _nextCommandID--;
            _lastCommand = _commands[_nextCommandID];
            _lastCommandExecute = false;
            _lastCommand.Unexecute();
        }
    }

    /// <summary>
    /// Replays the command at the cursor and then advances; does nothing when the cursor is at the
    /// end, which is the case right after ExecuteCommand.
    /// </summary>
    public void ReDo()
    {
        if (_nextCommandID < _commands.Count)
        {
            _lastCommand = _commands[_nextCommandID];
            _lastCommandExecute = true;
            _lastCommand.Execute();
            _nextCommandID++;
        }
    }

    /// <summary>
    /// Executes a command and adds it to the command list if it succeeded. If there are commands that could be redone, they are removed.
    /// </summary>
    /// <param name="cmd"></param>
    public bool ExecuteCommand(Command cmd)
    {
        try
        {
            // An invalid command is aborted and reported as true without touching the history or
            // the redo tail.
            if (!cmd.IsValid())
            {
                cmd.Abort();
                return true;
            }

            // A new command discards the redo tail: with five commands and the cursor at 3,
            // RemoveRange(3, 2) drops the last two before executing.
            if (_nextCommandID < _commands.Count)
            {
                _commands.RemoveRange(_nextCommandID, _commands.Count - _nextCommandID);
            }

            var result = cmd.Execute();

            // Only a false result from Execute records the command, moves the cursor and makes it
            // the last command. A true result leaves it out of the history, but the redo tail has
            // already been removed at this point.
            if (!result)
            {
                _commands.Add(cmd);
                _nextCommandID++;
                _lastCommand = cmd;
                _lastCommandExecute = true;
            }
            
            return result;
        }
        catch (System.Exception e)
        {
            // An exception from IsValid, Abort, Execute or the list is logged and reported as
            // true.
            GameFlow.LogError("ExecuteCommand:" + e.Message);
            return true;
        }
    }

    /// <summary>
    /// Returns all objects which were created by the last command (if last command was Execute) or restored by the last command 
    /// (if last command was Unexecute i.e. LIFO)
    /// </summary>
    /// <returns></returns>
    public List<SelectedObject> GetObjectsCreatedByLastCommand()
    {
        // Needs a command run since the last ResetCommandList, because _lastCommand is null before
        // that.
        return _lastCommand.GetObjectsCreatedByCommand(_lastCommandExecute);
    }

    /// <summary>
    /// Returns all objects which were removed by the last command (if last command was Execute) or restored by the last command 
    /// (if last command was Unexecute i.e. LIFO)
    /// </summary>
    /// <returns></returns>
    public List<SelectedObject> GetObjectsRemovedByLastCommand()
    {
        // Same precondition as GetObjectsCreatedByLastCommand: _lastCommand must be set.
        return _lastCommand.GetObjectsRemovedByCommand(_lastCommandExecute);
    }

    /// <summary>
    /// Resets the list of executed commands to an empty list (and removes undo-ability)
    /// </summary>
    public void ResetCommandList()
    {
        // Also nulls _lastCommand, so the two query methods must not be called until another
        // command runs.
        _commands.Clear();
        _nextCommandID = 0;
        _lastCommand = null;
        _lastCommandExecute = true;
    }


    /// <summary>
    /// Countdown per bundle name used by newUnloadUnusedBundles; a name is added the first time it
    /// appears in a list passed to ResetListOfAssetBundleUsage and is never removed.
    /// </summary>
    Dictionary<string, int> _dictUnusedBundles = new Dictionary<string, int>();

    /// <summary>
    /// Restarts the countdown only for names already tracked; unknown names are ignored.
    /// </summary>
    public void ResetAssetBundleUsage(string name)
    {
        if (_dictUnusedBundles.ContainsKey(name))
        {
            _dictUnusedBundles[name] = _maxLoadingScreenCounter;
        }
    }

    /// <summary>
    /// Tracks or restarts every listed name at _maxLoadingScreenCounter and then empties the
    /// caller's list, so each list handed in is consumed; null or empty lists are left alone.
    /// </summary>
    public void ResetListOfAssetBundleUsage(List<string> bundleList)
    {
        if (bundleList != null && bundleList.Count > 0)
        {
            foreach (var name in bundleList)
            {
                if (!_dictUnusedBundles.ContainsKey(name))
                    _dictUnusedBundles.Add(name, _maxLoadingScreenCounter);
                _dictUnusedBundles[name] = _maxLoadingScreenCounter;
            }
            bundleList.Clear();
        }
    }

    /// <summary>
    /// Countdown-based unload. With _maxLoadingScreenCounter 2, a bundle listed in call N is set to
    /// 2 and decremented to 1 in that same pass, reaches 0 in call N+1 and is unloaded in call N+2
    /// unless listed again. Its counter then stays 0, so any later call unloads it again if it was
    /// reloaded.
    /// </summary>
    public void newUnloadUnusedBundles(bool unloadInitialBundles)
    {
        _unloadingBundles = true;

        // Initial bundles bypass the countdown and are unloaded at once when requested.
        if (unloadInitialBundles && _initialBundleLoaded.Count > 0)
        {
            foreach (var name in _initialBundleLoaded)
            {
                if (_assetBundleDownloads.ContainsKey(name) && _assetBundleDownloads[name].IsLoaded)
                {
                    _assetBundleDownloads[name].Unload();

                    if (GameFlow.PoolManager != null) GameFlow.PoolManager.CleanObject(name);
                }
            }

            _initialBundleLoaded.Clear();
        }

        // These calls consume GameFlow.Downloaded and the scene builder's level list as well as
        // _uiDownloads.
        ResetListOfAssetBundleUsage(_uiDownloads);
        ResetListOfAssetBundleUsage(GameFlow.Downloaded);

        if (GameFlow.SceneBuilder != null)
        {
            ResetListOfAssetBundleUsage(GameFlow.SceneBuilder.PrefabNamesDownloadedForLevel);
        }

        // Keys are copied so the loop can change counters without enumerating the dictionary it
        // changes.
        List<string> tmpList = new List<string>();
        tmpList.AddRange(_dictUnusedBundles.Keys);

        foreach (var name in tmpList)
        {
            if (_dictUnusedBundles[name] <= 0)
            {
                if (_assetBundleDownloads.ContainsKey(name) && _assetBundleDownloads[name].IsLoaded)
                {
                    _assetBundleDownloads[name].Unload();

                }
            }
            else
            {
                _dictUnusedBundles[name] = _dictUnusedBundles[name] - 1;
            }
            // Pool cleanup runs for every tracked name on every call, whether or not its bundle
            // was unloaded.
            if (GameFlow.PoolManager != null) GameFlow.PoolManager.CleanObject(name);
        }

        _unloadingBundles = false;
    }

    /// <summary>
    /// Counts generations started by GarbageCollectNotRecentlyUsedResourcesThread; it is static, so
    /// all instances share it, and it appears only in log lines.
    /// </summary>
    private static long GcGeneration = 0;

    // If a slow down is noticed, this is the garbage collector to blame. This Garbage collection
    // clears resources from memory that have not been used recently enough to free memory. The
    // current state where is debugged to the Console.
    private static void GcDebug(string message)
    {
        Debug.Log("GarbageCollectNotRecentlyUsedResourcesThread: " + GcGeneration + ' ' + Time.time + " -> " + message);
    }

    /// <summary>
    /// Endless coroutine that marks loaded bundles not accessed within maxUnusedLifetime seconds
    /// and sweeps them. A loading screen during marking abandons the generation: no sweep runs, the
    /// marks are cleared and the next generation starts after delayBetweenSweeps. The mark loop
    /// pauses for delayBetweenMarkCycles every maxIterations keys, so maxIterations must be
    /// non-zero.
    /// </summary>
    private IEnumerator GarbageCollectNotRecentlyUsedResourcesThread(
        float maxUnusedLifetime, 
        int maxIterations, 
        float delayBetweenMarkCycles, 
        float delayBetweenSweeps,
        bool sweepFromPoolManager = false,
        bool checkAccessTimeOnSweep = true,
        int maxMarkedAssets = int.MaxValue)
    {
        LinkedList<AssetBundleDownload> assetsToUnload = new LinkedList<AssetBundleDownload>();
        
        while(true)
        {
            GcGeneration++;
            GcDebug("Starting new generation");

            int iterations = 0;
            bool reset = false;

            //Debug code, monitors how much on list we actually sweep
            int totalConsidered = 0;
            int disqualified = 0;

            // Mark
            GcDebug("Starting Mark phase");
            foreach (string name in _assetBundleDownloads.Keys)
            {
                // Waits out the loading screen in steps of delayBetweenMarkCycles, then leaves the
                // mark loop.
                while (GameFlow.IsLoadingScreenEnable())
                {
                    // Check to make sure we haven't gone more than the maximum allowable
                    // time required to collect now that we are back.
                    reset = true;
                    GcDebug("Abandoning generation");
                    yield return new WaitForSeconds(delayBetweenMarkCycles);
                }

                if (reset)
                {
                    break;
                }

                // At Time.time 500 with maxUnusedLifetime 120 the expiry is 380, so a loaded
                // bundle last accessed at 300 is a candidate and one accessed at 400 is not.
                float expiry = Time.time - maxUnusedLifetime;
                AssetBundleDownload bundle = _assetBundleDownloads[name];
                if (bundle.IsLoaded && bundle.LastAccessed < expiry)
                {
                    totalConsidered++;

                    // Names containing "FX" or "PRJ" (case-sensitive) are never marked; they only
                    // add to the disqualified count logged below.
                    if (!name.Contains("FX") && !name.Contains("PRJ"))
                    {
                        GcDebug("Marking " + name + " for collection");
                        assetsToUnload.AddLast(bundle);
                    }
                    else
                    {
                        GcDebug("Ignoring " + name + " for collection");
                        disqualified++;
                    }
                }

                iterations++;
                // Reaching maxMarkedAssets triggers an early sweep. UnloadAssets leaves the list
                // as it is, so every further key then triggers another sweep and pause; entries
                // already unloaded are skipped by its IsLoaded check.
                var hasMaxMarkedAssets = assetsToUnload.Count >= maxMarkedAssets;

                if ((iterations % maxIterations) == 0 || hasMaxMarkedAssets)
                {
                    if (hasMaxMarkedAssets)
                    {
                        UnloadAssets(ref assetsToUnload, sweepFromPoolManager, checkAccessTimeOnSweep, maxUnusedLifetime);
                    }

                    yield return new WaitForSeconds(delayBetweenMarkCycles);
                }
            }

            GcDebug("Done sweeping, found " + assetsToUnload.Count + " entries -> " + disqualified + ' ' + totalConsidered);

            if (!reset)
            {
                UnloadAssets(ref assetsToUnload, sweepFromPoolManager, checkAccessTimeOnSweep, maxUnusedLifetime);
            }

            // Marks are dropped here after an abandoned generation too, so each generation marks
            // from scratch.
            assetsToUnload.Clear();

            GcDebug("done with generation");
            yield return new WaitForSeconds(delayBetweenSweeps);
        }
    }

    /// <summary>
    /// Skips bundles that are no longer loaded and, when checkAccessTime is set, any accessed after
    /// the expiry computed at sweep time. Each remaining bundle gets Unload(false), and pool
    /// objects with its name are cleaned only when sweepFromPoolManager is set. The list itself is
    /// not emptied.
    /// </summary>
    private void UnloadAssets(ref LinkedList<AssetBundleDownload> assetsToUnload, bool sweepFromPoolManager, bool checkAccessTime, float maxUnusedLifetime = 0.0f)
    {
        if (assetsToUnload == null || assetsToUnload.Count == 0)
        {
            return;
        }

        float expiry = Time.time - maxUnusedLifetime;
        // Both figures are only logged: total is systemMemorySize, which Unity reports in
        // megabytes, times 1000; used is the managed heap size read without forcing a collection.
        long totalMem = SystemInfo.systemMemorySize * 1000L;
        long usedMem = System.GC.GetTotalMemory(false);

        GcDebug("Starting sweep (" + usedMem + '/' + totalMem + ')');
        int numResourcesUnloaded = 0;

        foreach (var bundle in assetsToUnload)
        {
            if (!bundle.IsLoaded || (checkAccessTime && bundle.LastAccessed > expiry))
            {
                continue;
            }

            ++numResourcesUnloaded;
            bundle.Unload(false);

            if(sweepFromPoolManager && GameFlow.PoolManager != null)
            {
                GameFlow.PoolManager.CleanObject(bundle.name);
            }
        }

        totalMem = SystemInfo.systemMemorySize * 1000L;
        usedMem = System.GC.GetTotalMemory(false);

        GcDebug("Done with sweep. Freed " + numResourcesUnloaded + " resources (" + usedMem + '/' + totalMem + ')');
    }

    /// <summary>
    /// Unloads at once rather than by countdown: every UI download, every level prefab, the initial
    /// bundles when requested and everything in GameFlow.Downloaded, cleaning pool objects for each
    /// unloaded name. Nothing yields before yield break, so it all runs on the first MoveNext.
    /// </summary>
    public IEnumerator UnloadUnusedBundles(bool unloadInitialBundles)
    {
        _unloadingBundles = true;

        if (_uiDownloads.Count > 0)
        {
            foreach (var name in _uiDownloads)
            {
                if (_assetBundleDownloads.ContainsKey(name) && _assetBundleDownloads[name].IsLoaded)
                {
                    _assetBundleDownloads[name].Unload();

                    if (GameFlow.PoolManager != null) GameFlow.PoolManager.CleanObject(name);
                }
            }

            _uiDownloads.Clear();
        }

        if (GameFlow.SceneBuilder != null && _assetBundleDownloads != null)
        {
            // The scene builder's level list is unloaded here but not cleared.
            foreach (var name in GameFlow.SceneBuilder.PrefabNamesDownloadedForLevel)
            {
                if (_assetBundleDownloads.ContainsKey(name) && _assetBundleDownloads[name].IsLoaded)
                {
                    _assetBundleDownloads[name].Unload();

                    if (GameFlow.PoolManager != null) GameFlow.PoolManager.CleanObject(name);
                }
            }
        }

        if (unloadInitialBundles && _initialBundleLoaded.Count > 0)
        {
            foreach (var name in _initialBundleLoaded)
            {
                if (_assetBundleDownloads.ContainsKey(name) && _assetBundleDownloads[name].IsLoaded)
                {
                    _assetBundleDownloads[name].Unload();

                    if (GameFlow.PoolManager != null) GameFlow.PoolManager.CleanObject(name);
                }
            }

            _initialBundleLoaded.Clear();
        }

        if (GameFlow.Downloaded.Count > 0)
        {

            foreach (var name in GameFlow.Downloaded)
            {
                if (_assetBundleDownloads.ContainsKey(name) && _assetBundleDownloads[name].IsLoaded)
                {
                    _assetBundleDownloads[name].Unload();

                    if (GameFlow.PoolManager != null) GameFlow.PoolManager.CleanObject(name);
                }
            }

            // The shared GameFlow list is emptied after its bundles are unloaded.
            GameFlow.Downloaded.Clear();
        }

        _unloadingBundles = false;
        yield break;

    }

    /// <summary>
    /// Unloads every entry in _assetBundleDownloads and then asks Unity to free unreferenced
    /// assets; the entries stay in the dictionary.
    /// </summary>
    public void UnloadBundles()
    {
        string prefabName = string.Empty;

        bool oopsie = false;

        try
        {
            if (_assetBundleDownloads != null)
            {
                foreach (KeyValuePair<string, AssetBundleDownload> entry in _assetBundleDownloads)
                {

                    // Unload general bundles (bundle, icons)
                    if (entry.Value != null) entry.Value.Unload();

                    // prefabName is set after each entry's Unload, so if an Unload throws it still
                    // holds the previous entry's key, or stays empty when the first entry throws.
                    prefabName = entry.Key;
                }

                Resources.UnloadUnusedAssets();
            }
        }
        catch (System.Exception e)
        {
            oopsie = true;
            GameFlow.LogError("UnloadBundles Failed at bundle:" + prefabName + " " + e.Message);
        }
        // After a failure the recorded bundle is re-initialized through GameFlow.SceneData, which
        // must still point at this object; an empty name skips this step.
        if (oopsie && prefabName != string.Empty)
        {
            GameFlow.LogWarning("GameFlow.SceneData.InitializeBundle(" + prefabName + ");");
            GameFlow.SceneData.InitializeBundle(prefabName);
        }

    }

    /// <summary>
    /// Unloads one entry. A missing key, a missing dictionary or an exception is logged and
    /// flagged, and the flag only adds a warning; a key whose value is null is skipped without a
    /// log.
    /// </summary>
    public void UnloadBundle(string prefabName)
    {
        bool oopsie = false;
        try
        {
            if (_assetBundleDownloads != null)
            {
                AssetBundleDownload bundle;
                if (_assetBundleDownloads.TryGetValue(prefabName, out bundle))
                {
                    if (bundle != null)
                    {
                        bundle.Unload();
                    }
                }
                else
                {
                    GameFlow.LogError("_assetBundleDownloads.TryGetValue(prefabName, out bundle)");
                    oopsie = true;
                }
            }
            else
            {
                GameFlow.LogError("UnloadBundle(" + prefabName + "): _assetBundleDownloads is null! ");
                oopsie = true;
            }
        }
        catch (System.Exception e)
        {
            oopsie = true;
            GameFlow.LogError("UnloadBundle(" + prefabName + "):" + e.Message);
        }

        if (oopsie)
        {
            GameFlow.LogWarning("GameFlow.SceneData.UnloadBundle(" + prefabName + ");");
        }
    }

    public void OnApplicationQuit()
    {
        GameFlow.Log("SceneData.OnApplicationQuit cleaning up");
        // Quitting runs the same full unload as the OnDisable cleanup, without the scene builder
        // step.
        UnloadBundles();
    }


    /// <summary>
    /// Order matters: DownloadPrefabLibrary must finish before LEData is built from _prefabLib, and
    /// LevelData must exist before InitializeAllBundles, because InitializeBundle looks assets up
    /// through LevelData.PrefabLibs.
    /// </summary>
    private IEnumerator LoadPrefabLibraryAndInitLEData()
    {
        Debug.LogWarning("LoadPrefabLibraryAndInitLEData()");
        // Creating the list here resets the undo history on each run.
        _commands = new List<Command>();
        _nextCommandID = 0;

        yield return StartCoroutine(DownloadPrefabLibrary());

        LevelData = new LEData(_prefabLib);
        PlaneIDLevelEditorGUI = LEData.Plane0Id;
        
        InitializeAllBundles();
        LaunchBackgroundDownloads();

        LogFacade.debug(LogFacade.Context.SceneData, "Loading prefab Library...");

        // The theme library download is only started here. SceneDataReady is set and the event
        // raised before it arrives, so ThemeLibraryDownloaded can still be false for listeners.
        AssetBundleDownloadManager.StartDownloadOfThisBundle(OnThemeLibraryDownloaded, null, "ThemeLibrary", false);

        _sceneDataReady = true;
        GameFlow.SendEvent("SceneData ready");
        if (OnSceneDataReady != null) OnSceneDataReady();
        
        if (GameFlow.AnimationBankManager != null)
        {
            GameFlow.AnimationBankManager.LoadBank("AnimationBank_Main",null);
            GameFlow.AnimationBankManager.LoadBank("AnimationBank_Use",null);
            GameFlow.AnimationBankManager.LoadBank("AnimationBank_EmoteBase",null);
            GameFlow.AnimationBankManager.LoadBank("AnimationBank_Emote1",null);
            GameFlow.AnimationBankManager.LoadBank("AnimationBank_Emote_Chicken01",null);
        }

        LogFacade.debug(LogFacade.Context.SceneData, "LoadPrefabLibraryAndInitLEData DONE");
    }

    /// <summary>
    /// Reads the bundle stored under the ThemeLibrary type name, the same name requested in
    /// LoadPrefabLibraryAndInitLEData; the dictionary indexer throws when no entry is stored under
    /// that name.
    /// </summary>
    public void SetThemeLibrary()
    {
        GameObject go = (GameObject)AssetBundleObjects[typeof(ThemeLibrary).ToString()].GetMainAsset();
        _prefabLib.SetThemeLibrary(go.GetComponent<ThemeLibrary>());
        _themeLibraryDownloaded = true;
    }

    private void OnThemeLibraryDownloaded(string name, object data)
    {
        SetThemeLibrary();
    }

    /// <summary>
    /// Reply handler for the zone control request; storing a non-null dictionary ends the wait loop
    /// in AskForPublishVersionAndWaitForIt, and the loop below only builds key=value lines for the
    /// log.
    /// </summary>
    private void OnPublishVersion(Dictionary<string, string> version)
    {
        _assetActivationDict = version;

        string infos = string.Empty;
        foreach (KeyValuePair<string, string> entry in version)
        {
            infos += entry.Key + "=" + entry.Value + "\n";
        }

        LogFacade.debug(LogFacade.Context.SceneData, "=== SceneData Publish Version: " + infos);
    }

    /// <summary>
    /// Refreshes virtual goods at runtime: asks for a fresh publish version, registers the virtual
    /// goods publish config into the existing library and has the XML bundle manager reload them.
    /// </summary>
    public void SafeContentUpdate()
    {
        Debug.LogWarning(" ======================== Safe Content Update ========================");
        StartCoroutine(SafeContentUpdateCoroutine());
    }

    private IEnumerator SafeContentUpdateCoroutine()
    {
        yield return StartCoroutine(AskForPublishVersionAndWaitForIt(GET_PUBLISH_VERSION_TIMEOUT));
        yield return StartCoroutine(DownloadPublishConfig(Configuration.VirtualGoodsPublishConfigKey, AssetInfo.SourceAsset.VirtualGoods));
        yield return StartCoroutine(GameFlow.XMLBundleManager.ReloadVirtualGoods());
    }

    /// <summary>
    /// DownloadPrefabLibrary calls this in the editor; it stores the scene's local-mode component
    /// on GameFlow when one exists.
    /// </summary>
    public void InitLocalMode()
    {
        AssetsInLocalMode localModeComp = AssetsInLocalMode.GetFromScene();

        if (localModeComp != null)
        {
            LogFacade.debug(LogFacade.Context.SceneData, "Local Mode is Activated for these assets:" + localModeComp.GetLocalAssetsString());

            GameFlow.AssetsInLocalMode = localModeComp;

        }
        else
        {
            LogFacade.debug(LogFacade.Context.SceneData, "Local Mode is not Activated.");
        }
    }

    /// <summary>
    /// Requests the publish version map and polls once per frame until OnPublishVersion stores it.
    /// The map is cleared first, so an earlier reply cannot end the wait. Elapsed time is
    /// wall-clock DateTime compared against GET_PUBLISH_VERSION_TIMEOUT.
    /// </summary>
    private IEnumerator AskForPublishVersionAndWaitForIt(float timeout)
    {
        // === Get publish version dictionary ===
        // contains mapping between type and publishversion 
        _assetActivationDict = null;

        // Subscribes before sending the request, so the reply cannot arrive before the handler is
        // attached.
        GameGlobals.ZoneControlHandler.OnPublishVersion += OnPublishVersion;
        GameGlobals.ZoneControlHandler.GetPublishVersion();

        var timeBeforeWaitPublishVersion = System.DateTime.Now;

        while (_assetActivationDict == null)
        {
            var timeWait = System.DateTime.Now - timeBeforeWaitPublishVersion;

            // Once the timeout passes, the loop keeps waiting and sends the notification again
            // every frame.
            if (timeWait.TotalSeconds > GET_PUBLISH_VERSION_TIMEOUT)
            {
                GameGlobals.Notifier.Notify(Notifier.PUBLISH_CONFIGURATION_ERROR);
            }

            yield return null;
        }

    }

    /// <summary>
    /// The publish version map must arrive first, because DownloadPublishConfig indexes it by
    /// config key. The game config is registered before the virtual goods config, and in the editor
    /// local-mode assets are registered after both.
    /// </summary>
    private IEnumerator DownloadPrefabLibrary()
    {
        LogFacade.debug(LogFacade.Context.SceneData, "DownloadPrefabLibrary()");

        if (Application.isEditor)
        {
            InitLocalMode();
        }
        yield return StartCoroutine(AskForPublishVersionAndWaitForIt(GET_PUBLISH_VERSION_TIMEOUT));

        // === Download XMLs and put in prefab library ===
        _prefabLib = new PrefabLibrary();
        LogFacade.debug(LogFacade.Context.SceneData, "=========== DownloadPublishConfig " + Configuration.PublishConfigKey + " ============");
        yield return StartCoroutine(DownloadPublishConfig(Configuration.PublishConfigKey,AssetInfo.SourceAsset.DraraRexGame));

        LogFacade.debug(LogFacade.Context.SceneData, "=========== DownloadPublishConfig " + Configuration.VirtualGoodsPublishConfigKey + " ============");
        yield return StartCoroutine(DownloadPublishConfig(Configuration.VirtualGoodsPublishConfigKey,AssetInfo.SourceAsset.VirtualGoods));

        if(Application.isEditor)
        {

            AssetsInLocalMode locModeComp = AssetsInLocalMode.GetFromScene();

            if(locModeComp != null)
            {
                foreach(AssetsInLocalMode.AssetEntry entry in locModeComp.AssetEntries)
                {
                    AssetInfo ainfo = entry.GetAssetInfo();

                    // The name check is lower-cased, so any casing of "iconbank" triggers the
                    // warning; the asset is registered either way.
                    if(ainfo.Name.ToLower().Contains("iconbank"))
                    {
                        Debug.LogWarning("LOCAL MODE: will register icon bank with asset source=" + ainfo.AssetSource);
                    }

                    _prefabLib.RegisterAsset(ainfo);
                }

            }
        }

        LogFacade.debug(LogFacade.Context.SceneData, "====================== SceneData Initialized =======================");
        LogFacade.debug(LogFacade.Context.SceneData, Configuration.QueryStr);
    }

    /// <summary>
    /// Downloads a publish configuration of the specified kind and registers the asset infos to the prefab library
    /// </summary>
    /// <param name="key"></param>
    /// <param name="assetSource"></param>
    /// <returns></returns>
    private IEnumerator DownloadPublishConfig(string key, AssetInfo.SourceAsset assetSource)
    {
        // Xmls is emptied before and after the reload, so only this config's entries are
        // registered and none are left for the next call.
        Configuration.Xmls.Clear();
        // Throws KeyNotFoundException when the version map lacks this key, so the map must come
        // from AskForPublishVersionAndWaitForIt first.
        string publishVersionToLoad = _assetActivationDict[key];
        yield return StartCoroutine(Configuration.ReloadPublishConfig(publishVersionToLoad, true, true, assetSource));

        foreach (KeyValuePair<string, AssetInfo> kv in Configuration.Xmls)
        {

            LogFacade.debug(LogFacade.Context.SceneData, "PrefabLibrary.RegisterAsset '" + kv.Value.Name + "' " + kv.Value.AssetType.ToString() + " " +  kv.Value.AssetSource.ToString() + ", version=" + kv.Value.Version);
             // Every asset from this config has Locales set to 1 before it is registered.
             kv.Value.Locales = (uint)1;
             PrefabLibrary.RegisterAsset(kv.Value);
        }

        Configuration.Xmls.Clear();

        string assetDictionaryName = Configuration.GetProperty("publish.asset_dictionary");

        // A missing property is only reported; execution continues into the path combine below.
        if (assetDictionaryName == null)
        {
            Debug.LogError("Configuration.GetProperty(\"publish.asset_dictionary\") == null");
            GameGlobals.Notifier.Notify(Notifier.PUBLISH_CONFIGURATION_ERROR);
        }

        string dictionaryPath = Path.Combine(Configuration.GetBundlesPath(assetSource), assetDictionaryName);
        // Backslashes that Path.Combine inserts on Windows become forward slashes.
        dictionaryPath = dictionaryPath.Replace("\\", "/");

        yield return StartCoroutine(PrefabLibrary.LoadAssetInfoDictionary(dictionaryPath, assetSource));
    }

    /// <summary>
    /// Creates a download entry for every library asset. Each key is wrapped separately, so one
    /// failure is logged and the rest still initialize; nothing happens before the library exists.
    /// </summary>
    private void InitializeAllBundles()
    {
        if (_prefabLib != null)
        {
            // obtain a list  of prefabs. the ICollection provides an interface to 
            // obtain a list of  values and names (keys) from the asset objects hash list
            foreach (var key in _prefabLib.AssetObjects.Keys)
            {
                try
                {
                    InitializeBundle(key);
                }
                catch (System.Exception e)
                {
                    GameFlow.LogError("Error with asset: " + key + " " + e.ToString() + " you may still continue working in local.");
                }
            }
        }
    }

    /// <summary>
    /// Counterpart of InitializeAllBundles; needs _prefabLib set, and logs each failing key while
    /// the rest continue.
    /// </summary>
    public void DestroyAllBundles()
    {
        // obtain a list  of prefabs. the ICollection provides an interface to 
        // obtain a list of  values and names (keys) from the asset objects hash list
        foreach (var key in _prefabLib.AssetObjects.Keys)
        {
            try
            {
                DestroyBundle(key);
            }
            catch (System.Exception e)
            {
                GameFlow.LogError("Error with asset: " + key + " " + e.ToString() + " you may still continue working in local.");
            }
        }
    }

    /// <summary>
    /// Unloads and detaches one entry but keeps its key with a null value, which InitializeBundle
    /// later treats as missing and replaces; names not in LevelData's library are ignored.
    /// </summary>
    public void DestroyBundle(string bundleName)
    {
        AssetInfo ainfo = null;
        bool found = LevelData.PrefabLibs.AssetObjects.TryGetValue(bundleName, out ainfo);

        if (!found || ainfo == null)
        {
            return;
        }

        AssetBundleDownload bundle = null;
        if (_assetBundleDownloads.TryGetValue(bundleName, out bundle))
        {
            if (_assetBundleDownloads[bundleName] != null)
            {
                _assetBundleDownloads[bundleName].Unload();
            }

            UnRegisterAssetBundleDownloadCallbacks(_assetBundleDownloads[bundleName]);

            _assetBundleDownloads[bundleName] = null;
        }
    }

    /// <summary>
    /// Creates or reuses the download entry for a library asset and wires its callbacks; a name
    /// missing from LevelData's library is logged and raises the publish configuration error
    /// instead.
    /// </summary>
    public void InitializeBundle(string bundleName)
    {
        AssetInfo ainfo = null;
        bool found = LevelData.PrefabLibs.AssetObjects.TryGetValue(bundleName, out ainfo);

        if (!found || ainfo == null)
        {
            Debug.LogError("SceneData.InitializeBundle: No asset in library for :" + bundleName);
            GameGlobals.Notifier.Notify(Notifier.PUBLISH_CONFIGURATION_ERROR);
            return;
        }

        AssetBundleDownload bundle = null;
        if (_assetBundleDownloads.TryGetValue(bundleName, out bundle))
        {
            if (_assetBundleDownloads[bundleName] == null)
            {
                _assetBundleDownloads[bundleName] = new AssetBundleDownload();
            }
        }
        else
        {
            _assetBundleDownloads.Add(bundleName, new AssetBundleDownload());
        }

        bundle = _assetBundleDownloads[bundleName];
        // Handlers are added on every call, including when an existing entry is reused.
        RegisterAssetBundleDownloadCallbacks(bundle);
    }

    /// <summary>
    /// Each bundle reports completion, cache hits and failures to both the foreground and the
    /// background manager; failures also reach the failure handler when one is attached.
    /// </summary>
    public void RegisterAssetBundleDownloadCallbacks(AssetBundleDownload bundle)
    {
        // regular load
        bundle.OnAssetBundleDownloadComplete += _assetBundleDownloadManager.OnAssetBundleDownloadComplete;
        bundle.OnAssetBundleDownloadCached += _assetBundleDownloadManager.OnAssetBundleDownloadCached;
        bundle.OnAssetBundleDownloadFailed += _assetBundleDownloadManager.OnAssetBundleDownloadFailed;

        // background load (should be in background load only)
        bundle.OnAssetBundleDownloadComplete += _backgroundAssetBundleDownloadManager.OnAssetBundleDownloadComplete;
        bundle.OnAssetBundleDownloadCached += _backgroundAssetBundleDownloadManager.OnAssetBundleDownloadCached;
        bundle.OnAssetBundleDownloadFailed += _backgroundAssetBundleDownloadManager.OnAssetBundleDownloadFailed;

        // Error handling
        DownloadFailureHandler handler = DownloadFailureHandler;
        if (handler != null)
        {
            bundle.OnAssetBundleDownloadFailed += handler.OnAssetBundleDownloadFailed;
            bundle.OnAssetBundleDownloadFailedFatally += handler.OnAssetBundleDownloadFailedFatally;
        }
    }

    /// <summary>
    /// Removes the handlers RegisterAssetBundleDownloadCallbacks adds; the failure handler is
    /// looked up again, so it is detached only if the same component is still found.
    /// </summary>
    public void UnRegisterAssetBundleDownloadCallbacks(AssetBundleDownload bundle)
    {
        // regular load
        bundle.OnAssetBundleDownloadComplete -= _assetBundleDownloadManager.OnAssetBundleDownloadComplete;
        bundle.OnAssetBundleDownloadCached -= _assetBundleDownloadManager.OnAssetBundleDownloadCached;
        bundle.OnAssetBundleDownloadFailed -= _assetBundleDownloadManager.OnAssetBundleDownloadFailed;

        // background load (should be in background load only)
        bundle.OnAssetBundleDownloadComplete -= _backgroundAssetBundleDownloadManager.OnAssetBundleDownloadComplete;
        bundle.OnAssetBundleDownloadCached -= _backgroundAssetBundleDownloadManager.OnAssetBundleDownloadCached;
        bundle.OnAssetBundleDownloadFailed -= _backgroundAssetBundleDownloadManager.OnAssetBundleDownloadFailed;

        // Error handling
        DownloadFailureHandler handler = DownloadFailureHandler;
        if (handler != null)
        {
            bundle.OnAssetBundleDownloadFailed -= handler.OnAssetBundleDownloadFailed;
            bundle.OnAssetBundleDownloadFailedFatally -= handler.OnAssetBundleDownloadFailedFatally;
        }
    }

    /// <summary>
    /// Runs for system prefab bundles from either manager and passes the bundle's main asset into
    /// the library entry for that asset.
    /// </summary>
    public void OnSystemPrefabBundleDownloadComplete(AssetInfo ainfo, AssetBundleDownload bundle)
    {
        _prefabLib.UpdatePrefabInfo(ainfo, bundle.GetMainAsset());
    }

    /// <summary>
    /// Requests the bundles for the surrounding levels
    /// </summary>
    public void DownloadSurroundingPrefabsInBackground()
    {
        // Each surrounding level bundle that completes arrives in OnSurroundingLevelArrived, which
        // queues that level's prefabs on the background manager; OnBackgroundLoaded only logs.
        AssetBundleDownloadManager.StartDownloadOfTheseBundles(OnSurroundingLevelArrived, null, SurroundingLevelNames,false);
    }

    /// <summary>
    /// Called for each surrounding level: Loads bundles for all prefabs used by that level. 
    /// </summary>
    /// <param name="prefabName"></param>
    /// <param name="data"></param>
    public void OnSurroundingLevelArrived(string prefabName, object data)
    {
        GameFlow.Log("=== OnSurroundingLevelArrived " + prefabName);

        if (_assetBundleDownloads.ContainsKey(prefabName))
        {
            // The level bundle's main asset is cast to GameObject; its LevelXMLBundle component
            // lists the prefabs the level uses.
            GameObject go = (GameObject)_assetBundleDownloads[prefabName].GetMainAsset();
            LevelXMLBundle levelXMLBundle = go.GetComponent<LevelXMLBundle>();
            if (levelXMLBundle != null)
            {
                // Used prefab names go through the event prefab resolver before they are
                // downloaded.
                List<string> resolvedPrefabs = GameFlow.EventPrefabsXML.Resolve(levelXMLBundle.UsedPrefabs);

                BackgroundAssetBundleDownloadManager.StartDownloadOfTheseBundles(OnBackgroundLoaded, null, resolvedPrefabs, false);
            }
            else
            {
                GameFlow.LogError("Error: Level:" + prefabName + " does not have LevelXMLBundle component");
            }
        } else
        {
            GameFlow.LogError("!_assetBundleDownloads.ContainsKey(" + prefabName + ")");
        }
    }

    public void OnBackgroundLoaded(string prefabName, object data)
    {
        GameFlow.Log("  === OnBackgroundLoaded " + prefabName);
    }

    /// <summary>
    /// Finds the object by the name "SceneData" rather than through GameFlow.SceneData;
    /// GameObject.Find sees only active objects, and null comes back when no object or component is
    /// found.
    /// </summary>
    public static SceneData Get()
    {
        var sceneData = GameObject.Find("SceneData");
        if (sceneData == null) return null;

        return sceneData.GetComponent<SceneData>();
    }
    
    public void RemoveAllInvalidPrefabs()
    {
        // Needs LevelData, so login initialization must have finished.
        LevelData.RemoveAllInvalidPrefabs();
    }
}
