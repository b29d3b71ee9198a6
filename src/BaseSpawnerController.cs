/*
 * Spawns networked enemies from up to five downloadable prefabs in response to sync events. Awake
 * and Start begin asset downloads for the spawn FX and for the prefabs to spawn. As each prefab
 * arrives it is appended to _prefabToSpawn with its template name, and any Spawn events queued
 * while nothing was loaded are then drained. A Spawn event plays the spawn animation and FX and
 * instantiates the next queued spawnee hidden. Later AIInit and AIDo events are applied to that
 * last spawnee in Update, which then shows its mesh. Spawnees are tracked in _spawneeList until
 * reported killed, and health events can notify an associated arena.
 */
using System.Collections.Generic;
using UnityEngine;
public class BaseSpawnerController : EventController
{
    /// <summary>
    /// Prefabs are stored in download-completion order, not slot order. _spawnTemplateNames is kept
    /// parallel to this list, with one entry added per prefab in the same step, so one index
    /// selects both.
    /// </summary>
    private List<GameObject> _prefabToSpawn = new List<GameObject>();
    private List<GameObject> _spawneeList = new List<GameObject>();    
    private List<string> _templatePrefabNames = new List<string>();
    private List<string> _spawnTemplateNames = new List<string>();
    /// <summary>
    /// Spawn events wait here for CreateSpawnedObject, oldest first; they build up while no prefab
    /// has finished downloading.
    /// </summary>
    private Queue<Spawn_SyncEvent> _spawnEvents = new Queue<Spawn_SyncEvent>();
    private const float TIME_BEFORE_SPAWN = 4;
    
    
    [MQ()]
    public float InitialSpawnDelay = 0;

    [MQ()]
    public int SpawnCycleCount = 1;

    [MQ()]
    public int MaxSimultanousSpawned = 1;

    [MQ()]
    public string PrefabNameToSpawn1 = string.Empty;
    [MQ()]
    public string PrefabNameToSpawn2 = string.Empty;
    [MQ()]
    public string PrefabNameToSpawn3 = string.Empty;
    [MQ()]
    public string PrefabNameToSpawn4 = string.Empty;
    [MQ()]
    public string PrefabNameToSpawn5 = string.Empty;

    [MQ()]
    public float MinSpawnInterval = 0;

    [MQ()]
    public float SpawningOffsetX = 0;

    [MQ()]
    public float SpawningOffsetY = 0;

    [MQ()]
    public string TemplatePrefabNameToSpawn1 = "";

    [MQ()]
    public string TemplatePrefabNameToSpawn2 = "";

    [MQ()]
    public string TemplatePrefabNameToSpawn3 = "";

    [MQ()]
    public string TemplatePrefabNameToSpawn4 = "";

    [MQ()]
    public string TemplatePrefabNameToSpawn5 = "";

    
    [MQ()]
    public int LevelOffset = 0;

    [MQ()]
    public bool SpawnFromStart = false;

    [MQ()]
    public bool SpawnOnDetection = false;

    [MQ()]
    public float DetectionRadius = 0;

    [MQ()]
    public Vector3 PatrolDistance = Vector3.zero;

    [MQ()]
    public bool CreateFXOnSpawn = true;

    [MQAttributeSerializePrefabValue()]
    public string PrefabDefInXML = "LV_ZooSpitesTest";

    public string PrefabFXOnSpawn = "FX_UniversalSpawner_Release";
    public string PrefabHomingFXOnSpawn = "FX_ArenaAltar01_Energy";

    [MQ()]
    public string OnDeathTargetID = string.Empty;

    public AnimationClip AnimationOnSpawn;

    [System.NonSerialized]
    public bool SpawnerEmpty = false;

    SceneData _sceneData;

    /// <summary>
    /// The most recent spawnee; Update applies buffered AIInit and AIDo data to this object only.
    /// </summary>
    GameObject _lastSpawnedObj = null;

    bool _initialized = false;

    AnimationController _animationController;

    /// <summary>
    /// Starts at 9999 and is changed only by AiHealth events.
    /// </summary>
    int _currentHealth = 9999;

    TriggerArena _associatedArena = null;

    GameObject _prefabFXOnSpawn = null;
    public GameObject _prefabHomingFXOnSpawn = null;

    /// <summary>
    /// An event for a spawnee that does not exist yet. CreateSpawnedObject delivers it only if its
    /// TargetID equals the next spawnee's name, and clears it either way.
    /// </summary>
    SyncEvent _pendingEvent = null;

    private AIInit_SyncEvent _aiInit = null;
    private AIDo_SyncEvent _aiDo = null;

    private System.Action _onSpawneeDeath;

    override public void Awake()
    {
        base.Awake();

        // The GetComponent result is used straight away, so the spawner needs an
        // AnimationController on the same object.
        _animationController = GetComponent<AnimationController>();
        _animationController.RegisterAnimation(gameObject.animation);

        List<string> list = new List<string>();
        // Both FX names go in one download request; OnPrefabDownloadComplete tells them apart by
        // comparing the downloaded name with each field.
        list.Add(PrefabFXOnSpawn);
        list.Add(PrefabHomingFXOnSpawn);
        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(OnPrefabDownloadComplete, null, list);
    }

	override public void Start ()
    {
        base.Start();

        // Stored before the download starts because OnPrefabReadyToInstanciate reads
        // _sceneData.AssetBundleObjects.
        _sceneData = GameFlow.SceneData;
        
        DownloadPrefabsToSpawn();

        // Registered with ClampForever so the spawn clip holds its last frame after playing,
        // unless ProcessSyncEvent queues the previous looping clip after it.
        _animationController.AddAnim(AnimationOnSpawn, "OnSpawn", WrapMode.ClampForever);
	}    

    /// <summary>
    /// Records this spawner's ObjectId under each filled prefab slot in GameFlow.SpawnedObjects and
    /// fills the five template slots. It then requests downloads of the non-empty prefab names,
    /// with OnPrefabReadyToInstanciate as the per-bundle callback.
    /// </summary>
    public void DownloadPrefabsToSpawn()
    {
        List<string> prefabNamesToLoad = new List<string>();
        prefabNamesToLoad.Add(PrefabNameToSpawn1);
        prefabNamesToLoad.Add(PrefabNameToSpawn2);
        prefabNamesToLoad.Add(PrefabNameToSpawn3);
        prefabNamesToLoad.Add(PrefabNameToSpawn4);
        prefabNamesToLoad.Add(PrefabNameToSpawn5);

        foreach (string s in prefabNamesToLoad)
        {
            if (!string.IsNullOrEmpty(s))
            {
                // The list for a prefab name is shared by every spawner using that prefab; a new
                // key gets a fresh list holding this spawner's ID.
                if (GameFlow.SpawnedObjects.ContainsKey(s))
                {
                    if (!GameFlow.SpawnedObjects[s].Contains((gameObject).name))
                    {
                        GameFlow.SpawnedObjects[s].Add(GetComponent<ObjectUniqueId>().ObjectId);
                    }
                }
                else
                {
                    GameFlow.SpawnedObjects.Add(s, new List<string>());
                    GameFlow.SpawnedObjects[s].Add(GetComponent<ObjectUniqueId>().ObjectId);
                }                
            }
        }
        // Kept in slot order so GetTemplateNameForPrefab can map PrefabNameToSpawn slot i to
        // template slot i.
        _templatePrefabNames.Add(TemplatePrefabNameToSpawn1);
        _templatePrefabNames.Add(TemplatePrefabNameToSpawn2);
        _templatePrefabNames.Add(TemplatePrefabNameToSpawn3);
        _templatePrefabNames.Add(TemplatePrefabNameToSpawn4);
        _templatePrefabNames.Add(TemplatePrefabNameToSpawn5);

        List<string> namesToDownload = new List<string>();

        for (int i = 0; i < prefabNamesToLoad.Count; i++)
        {
            string name = prefabNamesToLoad[i];
            if (name != string.Empty)
            {
                namesToDownload.Add(name);
            }
        }

        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(OnPrefabReadyToInstanciate, null, namesToDownload);
    }
   
    /// <summary>
    /// Incoming events are processed before outgoing ones are generated; after that, any buffered
    /// AI data is applied to the last spawnee.
    /// </summary>
    void Update()
    {
        ProcessSyncEvents();
        GenerateSyncEvents();

        if(_lastSpawnedObj != null)
        {
            // _aiInit stays buffered until a spawnee exists, so an AIInit received before the
            // spawn is still applied to it.
            if(_aiInit != null)
            {
                AIController aiController = _lastSpawnedObj.GetComponent<AIController>();
                if(aiController != null)
                {
                    aiController.SyncInitAIData(_aiInit);
                }                

                //Setup modifiers
                InterObjStatus interObjetStatus = _lastSpawnedObj.GetComponent<InterObjStatus>();
                if (interObjetStatus != null)
                {
                    interObjetStatus.ApplyModifiers(_aiInit);
                }
                EnemyController enemyController = _lastSpawnedObj.GetComponent<EnemyController>();
                if (enemyController != null)
                {
                    enemyController.ApplyModifiers(_aiInit.Sync_ScaleModifier);
                }                

                _aiInit = null;
                _initialized = true;
            }

            if (_aiDo != null)
            {
                AIController aiController = _lastSpawnedObj.GetComponent<AIController>();
                if (aiController != null)
                {
                    aiController.SyncAIData(_aiDo);
                }
                _aiDo = null;
                _initialized = true;
            }

            // The spawnee was hidden in CreateSpawnedObject. It becomes visible once AIInit or
            // AIDo has been applied to it, and stays hidden until then.
            if (_initialized)
            {
                SkinnedMeshRenderer meshRenderer = _lastSpawnedObj.GetComponentInChildren<SkinnedMeshRenderer>();
                if (meshRenderer != null)
                {
                    if (!meshRenderer.enabled)
                    {
                        meshRenderer.enabled = true;
                    }
                }
            }            
        }
    }

    /// <summary>
    /// Handles Spawn, AIInit, AIDo and AiHealth events; other types are ignored.
    /// </summary>
    override protected void ProcessSyncEvent(SyncEvent receivedSyncEvent)
    {
        if (receivedSyncEvent.Type == SyncEvent.EventType.Spawn)
        {
            Spawn_SyncEvent spawnInfo = new Spawn_SyncEvent(receivedSyncEvent);
            // A Spawn that arrives before any prefab has downloaded is logged and queued until a
            // prefab is ready.
            if (_prefabToSpawn.Count == 0)
            {
                GameFlow.Log("No prefab to spawn " + name + " " + PrefabNameToSpawn1);
                _spawnEvents.Enqueue(spawnInfo);
            }
            else
            {
                // Crossfades to the spawn clip. When nothing is queued yet and the clip that was
                // playing loops, that clip is queued back after the spawn clip.
                if (AnimationOnSpawn != null)
                {
                    string prevAnim = _animationController.CurrentlyPlayingAnimationName;
                    _animationController.CrossFade("OnSpawn", 0.1f);
                    
                    if(!_animationController.IsAnimQueued() && !string.IsNullOrEmpty(prevAnim) && _animationController.GetWrapMode(prevAnim) == WrapMode.Loop)
                    {
                        _animationController.CrossFadeQueued(prevAnim, 0.1f);
                    }
                }
                
				if (CreateFXOnSpawn)
				{
					if(_prefabFXOnSpawn != null)
						UnityEngine.Object.Instantiate(_prefabFXOnSpawn, transform.position, Quaternion.identity);

					//Orb fx for spawners
					if (_prefabHomingFXOnSpawn != null)
					{
						// The orb starts at the spawner and is launched toward the offset position
						// where CreateSpawnedObject will place the spawnee.
						Vector3 offset = new Vector3(SpawningOffsetX, SpawningOffsetY, 0);
						Vector3 spawnLocation = transform.position + offset;
					    GameObject orb = (GameObject)UnityEngine.Object.Instantiate(_prefabHomingFXOnSpawn, transform.position, Quaternion.identity);
                        OrbController prefabController = orb.GetComponent<OrbController>();
                        if (prefabController != null)
                        {
                            prefabController.LaunchItem(spawnLocation, 2.0f, 2.0f);
                        }
					}
				}

                // Enqueued, then dequeued at once by CreateSpawnedObject; the queue is FIFO, so
                // any older waiting event is created first.
                _spawnEvents.Enqueue(spawnInfo);												
				CreateSpawnedObject();
                
            }
        }
        else if (receivedSyncEvent.Type == SyncEvent.EventType.AIInit)
        {
            // Only stored here; Update applies it to the last spawnee.
            _aiInit = new AIInit_SyncEvent(receivedSyncEvent);            
        }
        else if (receivedSyncEvent.Type == SyncEvent.EventType.AIDo)
        {
            // AIDo also tries to create a spawnee, which only happens if a Spawn event is waiting,
            // as after ForceSpawn.
            _aiDo = new AIDo_SyncEvent(receivedSyncEvent);
            CreateSpawnedObject();
        }
        else if(receivedSyncEvent.Type == SyncEvent.EventType.AiHealth)
        {
            AiHealth_SyncEvent aiHealthEvent = new AiHealth_SyncEvent(receivedSyncEvent);
            _currentHealth = aiHealthEvent.Health;
            // The arena is told only once one has been set through SetArena, and each AiHealth
            // event at or below zero triggers it again.
            if (_currentHealth <= 0 && _associatedArena != null)
            {
                _associatedArena.TriggerDead(this, transform.position);
            } 
        }
    }

    /// <summary>
    /// Dequeues one Spawn event and instantiates a prefab at the offset position. It then applies
    /// the prefab's level template, names and registers the object globally, and hides its skinned
    /// mesh until Update applies AI data. Does nothing when no event is queued or no prefab is
    /// loaded.
    /// </summary>
    private void CreateSpawnedObject()
    {
		{
            if (_spawnEvents.Count > 0 && _prefabToSpawn.Count > 0)
            {
                Spawn_SyncEvent spawnInfo = _spawnEvents.Dequeue();
                // Cycles through the loaded prefabs by spawn count: with 3 prefabs, SpawnCount 1
                // picks index 0, 3 picks index 2, and 4 wraps to index 0.
                int prefabIndex = (spawnInfo.SpawnCount - 1) % _prefabToSpawn.Count;

                //Offset SpawnLocation
                Vector3 offset = new Vector3(SpawningOffsetX, SpawningOffsetY, 0);
                Vector3 spawnLocation = transform.position + offset;

                GameObject prefabObj = (GameObject)UnityEngine.Object.Instantiate(_prefabToSpawn[prefabIndex], spawnLocation, Quaternion.identity);

                SceneData sceneData = SceneData.Get();
                Dictionary<string, SelectedObject> templateObjects = sceneData.LevelData.GetAllObjectsInPlaneDictionary(LEData.TemplatePlaneId);
                // Attributes from the level's template plane are applied only when an object there
                // is keyed by this prefab's template name.
                if (templateObjects.ContainsKey(_spawnTemplateNames[prefabIndex]))
                {
                    SelectedObject template = templateObjects[_spawnTemplateNames[prefabIndex]];
                    template.Obj.ApplyAttributesToObject(ref prefabObj);
                }
            
                // The name is the spawner's object ID plus the spawn count; for example, ID "A"
                // and count 3 give "A_3". This name also becomes the spawnee's ObjectUniqueId and
                // its key in the global tables.
                prefabObj.name = _objectID + "_" + spawnInfo.SpawnCount.ToString();
                
                //Send pending Event
                if (_pendingEvent != null && _pendingEvent.TargetID == prefabObj.name)
                {
                    prefabObj.BroadcastMessage("OnSyncEvent", _pendingEvent, SendMessageOptions.DontRequireReceiver);
                }
                _pendingEvent = null;

                // Removing first lets a new spawnee replace an older entry with the same name.
                if (GameFlow.SceneObjects.ContainsKey(prefabObj.name))
                {
                    GameFlow.SceneObjects.Remove(prefabObj.name);
                }
                GameFlow.SceneObjects.Add(prefabObj.name, prefabObj);

                // Spawnee names are listed per prefab name, without duplicates, in the same table
                // where DownloadPrefabsToSpawn put spawner IDs.
                if (GameFlow.SpawnedObjects.ContainsKey(_prefabToSpawn[prefabIndex].name))
                {
                    if (!GameFlow.SpawnedObjects[_prefabToSpawn[prefabIndex].name].Contains(prefabObj.name))
                    {
                        GameFlow.SpawnedObjects[_prefabToSpawn[prefabIndex].name].Add(prefabObj.name);
                    }
                }
                else
                {
                    GameFlow.SpawnedObjects.Add(_prefabToSpawn[prefabIndex].name, new List<string>());
                    GameFlow.SpawnedObjects[_prefabToSpawn[prefabIndex].name].Add(prefabObj.name);
                }				
				
				GameFlow.HUDWindow.ObjectiveTracker.NewObjectInScene(_prefabToSpawn[prefabIndex].name,prefabObj);

                ObjectUniqueId uniqueIdComponent = (ObjectUniqueId)prefabObj.AddComponent(typeof(ObjectUniqueId));
                uniqueIdComponent.ObjectId = prefabObj.name;
                prefabObj.SendMessage("SetSpawner", gameObject, SendMessageOptions.DontRequireReceiver);
                _spawneeList.Add(prefabObj);
                _lastSpawnedObj = prefabObj;

                // Reset so Update keeps the new spawnee hidden until AI data arrives for it.
                _initialized = false;
                SkinnedMeshRenderer meshRenderer = _lastSpawnedObj.GetComponentInChildren<SkinnedMeshRenderer>();
                if (meshRenderer != null)
                {
                    meshRenderer.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Destroys every tracked spawnee and empties the list without calling the death callback.
    /// </summary>
    public void ForceKillAllSpawnees()
    {
        foreach (GameObject spawnee in _spawneeList)
        {
            Destroy(spawnee);
        }
        _spawneeList.Clear();
    }

    /// <summary>
    /// Ignores objects not spawned here. For a tracked one the callback runs before removal, so
    /// IsAllSpawnedObjectKilled still returns false inside it, even for the last spawnee.
    /// </summary>
    public void SpawnedObjectKilled(GameObject objectDestroyed)
    {
        if (_spawneeList.Contains(objectDestroyed))
        {
            if(_onSpawneeDeath != null)
            {
                _onSpawneeDeath.Invoke();
            }
            _spawneeList.Remove(objectDestroyed);
        }
    }

    public bool IsAllSpawnedObjectKilled()
    {
        return _spawneeList.Count == 0;
    }

    public void SetArena(TriggerArena arena)
    {
        _associatedArena = arena;
    }

    /// <summary>
    /// Replaces rather than adds: any earlier handler is dropped, so only one callback is kept.
    /// </summary>
    public void SetOnSpawneeDeath(System.Action osd)
    {
        _onSpawneeDeath = null;
        _onSpawneeDeath += osd;
    }

    /// <summary>
    /// Stored for the next spawnee only; see CreateSpawnedObject.
    /// </summary>
    public void NotifyEnemyIndexDeath(SyncEvent syncEvent)
    {
        _pendingEvent = syncEvent;
    }

    /// <summary>
    /// Download callback for one spawn prefab. It looks the prefab up in the scene's bundle table,
    /// adds it and its template name to the parallel lists, marks it as downloaded for the level,
    /// and drains all waiting Spawn events. While only some prefabs have arrived, the modulo in
    /// CreateSpawnedObject picks among those already loaded.
    /// </summary>
    void OnPrefabReadyToInstanciate(string prefabName, object data)
    {
        AssetBundleDownload assetBundleDownload = _sceneData.AssetBundleObjects[prefabName];
        GameObject prefabObject = (GameObject)assetBundleDownload.GetMainAsset();
        if (prefabObject != null)
        {
            _prefabToSpawn.Add(prefabObject);
            _spawnTemplateNames.Add(GetTemplateNameForPrefab(prefabName));
            if (!GameFlow.SceneBuilder.PrefabNamesDownloadedForLevel.Contains(prefabName))
            {
                GameFlow.SceneBuilder.PrefabNamesDownloadedForLevel.Add(prefabName);
            }
            while (_spawnEvents.Count > 0)
            {
                CreateSpawnedObject();
            }
        }
    }

    /// <summary>
    /// Returns the template of the first slot whose prefab name matches, or an empty string when
    /// none does. A prefab listed in two slots always gets the first slot's template.
    /// </summary>
    private string GetTemplateNameForPrefab(string prefabName)
    {
        string[] names = { PrefabNameToSpawn1, PrefabNameToSpawn2, PrefabNameToSpawn3, PrefabNameToSpawn4, PrefabNameToSpawn5 };
        for (int i = 0; i < names.Length && i < _templatePrefabNames.Count; i++)
        {
            if (names[i] == prefabName)
            {
                return _templatePrefabNames[i];
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Queues a Spawn event built from index and stores AIInit, then processes AIDo, which creates
    /// the spawnee; Update then applies both to it. If no prefab is loaded yet, the Spawn event
    /// stays queued until OnPrefabReadyToInstanciate drains it.
    /// </summary>
    public void ForceSpawn(int index, SyncEvent AIInit, SyncEvent AIDo)
    {
        _spawnEvents.Enqueue(new Spawn_SyncEvent(string.Empty,0.0f, index));
        ProcessSyncEvent(new AIInit_SyncEvent(AIInit));
        ProcessSyncEvent(new AIDo_SyncEvent(AIDo));
    }
    
    /// <summary>
    /// Assigns the downloaded FX prefab to whichever FX field names it; if both fields name the
    /// same bundle, only _prefabFXOnSpawn is set.
    /// </summary>
    private void OnPrefabDownloadComplete(string prefabName, object data)
    {
        AssetBundleDownload assetBundleDownload = GameFlow.SceneData.AssetBundleObjects[prefabName];
        GameObject prefabObject = (GameObject)assetBundleDownload.GetMainAsset();
        if (prefabObject != null)
        {
            if (prefabName == PrefabFXOnSpawn)
            {
                _prefabFXOnSpawn = prefabObject;
            }
            else if (prefabName == PrefabHomingFXOnSpawn)
            {
                _prefabHomingFXOnSpawn = prefabObject;
            }
        }
    }	
}
