/*
 * Builds a level scene from level data. Start, a coroutine, picks a spawn point, lists and
 * downloads the prefab bundles the level uses, and builds objects per load unit and plane.
 * OnPrefabReadyToInstanciate queues each finished bundle under a lock, and
 * ConsumerInstanciationCoroutine drains that queue one prefab per frame into
 * ProcessLoadUnitObjects. Each prefab either becomes real GameObjects under per-plane root
 * objects, or only adds mesh references to tables keyed by combine type and load-unit range; those
 * tables are merged into combined meshes at the end of Start. Collider lists, tracked instances
 * and a per-unit instantiated grid are shared with later calls such as CleanupAfterLevel.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using UnityEngine;

using A2m.Server;
public class SceneBuilder : MonoBehaviour
{

	/// <summary>
	/// Gates the extra log lines in the batch-complete callback, the theme sound step and plane
	/// switch creation.
	/// </summary>
	bool _debugging = true;



	public static bool NeedToApplyOptionSettings = false;

	/// <summary>
	/// Start sets this to true before objects are created. While it is true and the initial load
	/// units are no longer loading, Update follows the player's load unit instead of sending visit
	/// analytics. isEverythingLoaded is the only place shown that sets it back to false.
	/// </summary>
	bool _loadingLevel;
	/// <summary>
	/// Awake clears this in live edit mode. When it is false, ProcessLoadUnitObjects builds every
	/// prefab as real objects and Start never turns on _doMeshCombine.
	/// </summary>
	bool _enableMeshCombine = true;
	/// <summary>
	/// When true, Start waits for the theme library and creates the theme sound, and
	/// CleanupAfterLevel unloads it.
	/// </summary>
	bool _instantiateSound = true;
	
	/// <summary>
	/// Load unit that the load order is computed from. It is set from the initial spawn point, from
	/// the player's position in Update, or from ChangeSpawnPoint.
	/// </summary>
	ScenePosition _levelLoadedFromLU;
	/// <summary>
	/// Last load unit reported to analytics. Start ends by setting X to int.MaxValue, which no
	/// clamped unit matches, so the first unit the player stands in is always reported.
	/// </summary>
	ScenePosition _playerCurrentLU;
	/// <summary>
	/// Half-width of the square window that isAlreadyInitialized checks: 16 gives 16 * 2 + 1 = 33,
	/// a 33 by 33 window of load units.
	/// </summary>
	int _loadingSize = 16;
	/// <summary>
	/// Ring-ordered list of load units outside the first batch, filled by
	/// CalculateRemainingLoadUnitOrder.
	/// </summary>
	List<ScenePosition> _loadUnitOrder = new List<ScenePosition>();
	/// <summary>
	/// Load units whose objects are built during Start. CalculateLoadInitialUnits fills it with
	/// every unit of the grid.
	/// </summary>
	List<ScenePosition> _loadUnits1stOrder = new List<ScenePosition>();
	/// <summary>
	/// Ring distance that CalculateRemainingLoadUnitOrder has reached. A value of -1 restarts the
	/// ordering from _levelLoadedFromLU.
	/// </summary>
	int _loadUnitProcessingCount;
	/// <summary>
	/// One flag per load unit, sized NumberOfLoadUnitsX by NumberOfLoadUnitsY in Awake. A flag is
	/// set once a prefab has been processed for that unit.
	/// </summary>
	bool[,] _loadUnitInstantiated;

	/// <summary>
	/// Total size in kilobytes of the first-download bundles, shown as the target on the loading
	/// screen.
	/// </summary>
	int _levelkbToDownload = 0;
	int _levelkbDownloaded = 0;
	/// <summary>
	/// Load units already reported to analytics for this level, so each unit is reported at most
	/// once per level. Cleared at the end of Start.
	/// </summary>
	List<ScenePosition> _visitedLUList = new List<ScenePosition>();

	/// <summary>
	/// Names of the prefabs that Start downloads and builds before the level is ready. The consumer
	/// coroutine expects one queued item per name. Start sets the list to null when it finishes.
	/// </summary>
	List<string> _prefabNames1stDownload = new List<string>();
	/// <summary>
	/// Producer-consumer queue of SceneBuilderPrefabInstance items. The download callback fills it
	/// and ConsumerInstanciationCoroutine drains it; both sides lock on its SyncRoot.
	/// ResetDownloadFlags swaps in a new queue.
	/// </summary>
	Queue _prefabsToInstantiate = new Queue();
	int _countCallbacksReceived;
	/// <summary>
	/// Source instances used only as mesh sources, keyed by prefab name plus asset name for
	/// multiple blocks. CombineMeshGameObjectsCANbeDestroyed destroys them and sets this field to
	/// null.
	/// </summary>
	Dictionary<string,GameObject> _instancesFromBundle;

	/// <summary>
	/// True only in play mode with combining enabled. It gates registering kept instances for
	/// combining and the final combine step in Start.
	/// </summary>
	bool _doMeshCombine = false;

	/// <summary>
	/// Root GameObject of each plane, indexed by plane id. InitializePlanes creates them, and
	/// instances use them as parent and local space.
	/// </summary>
	GameObject[] _parentGOPlanes;
	/// <summary>
	/// Plane root that bridges are parented to; InitializePlanes sets it to Plane0Id.
	/// </summary>
	int _indexFrontPlane;
	/// <summary>
	/// Set in Awake only when a GameObject named SceneData exists; most methods here dereference it
	/// without a check.
	/// </summary>
	SceneData _sceneData;
	/// <summary>
	/// Captured in Start. A null value makes Start instantiate the avatar itself and skip the
	/// OnSceneBuilt message.
	/// </summary>
	RoomManager _roomManager;
	SelectedObject _initialSpawnPoint;

	/// <summary>
	/// Theme sound chosen by InstantiateThemeAndAmbientSounds, kept so CleanupAfterLevel can unload
	/// it.
	/// </summary>
	SoundTheme _themeSound = null;

	public float ButtonXSize = 60f;
	public float ButtonYSize = 20f;
	public float ButtonXOffset = 10f;
	public float ButtonYOffset = 10f;

	/// <summary>
	/// Maps an original prefab name to its replacement prefab name, built from objects that carry
	/// the ReplaceByOptimizedObject attribute.
	/// </summary>
	Dictionary<string,string> _noMeshObjectReplacementMap = new Dictionary<string,string>();
	/// <summary>
	/// Every prefab name downloaded for this level: the first-download list plus the lighting and
	/// background prefabs that Start adds later.
	/// </summary>
	List<string> _prefabNamesDownloadedForLevel = new List<string>();

	/// <summary>
	/// Returns the live list, not a copy, so additions made through it, as Start does for lighting,
	/// land in the field.
	/// </summary>
	public List<string> PrefabNamesDownloadedForLevel{
		get { return _prefabNamesDownloadedForLevel; }
	}

	/// <summary>
	/// Bundle names reported by OnFatalBundleDownloadError, each stored once. Cleared in Awake.
	/// </summary>
	public List<string> FatalDownloadFailureBundles = new List<string>();

	/// <summary>
	/// Rectangle of load units from LoadUnitMin to LoadUnitMax. It is the key that groups meshes
	/// into one combined mesh per area.
	/// </summary>
	struct LoadUnitRange
	{
		public ScenePosition LoadUnitMin;
		public ScenePosition LoadUnitMax;

		public LoadUnitRange(ScenePosition loadUnitMin, ScenePosition loadUnitMax) 
		{ 
			this.LoadUnitMin = loadUnitMin;this.LoadUnitMax = loadUnitMax;
		}
		/// <summary>
		/// Square range of size units on each side, starting at loadUnitMin. ScenePosition is a
		/// struct, so the caller's value is copied and a loop variable can be reused.
		/// </summary>
		public LoadUnitRange(ScenePosition loadUnitMin, int size) 
		{ 
			this.LoadUnitMin = loadUnitMin; 
			this.LoadUnitMax = new ScenePosition(loadUnitMin.X + size, loadUnitMin.Y + size);
		}
		/// <summary>
		/// Range from (0,0) to (sizeX,sizeY); InitMeshCombine uses it for the one global range
		/// covering the whole grid.
		/// </summary>
		public LoadUnitRange(int sizeX, int sizeY) 
		{ 
			this.LoadUnitMin = new ScenePosition(0,0); 
			this.LoadUnitMax = new ScenePosition(sizeX, sizeY);
		}

		/// <summary>
		/// Formats the range for combined-mesh names, showing the upper corner as max minus one. A
		/// range from (0,0) to (3,3) gives "0,0-2,2". A single-unit range from (4,5) to (5,6) gives
		/// just "4,5", because the suffix is added only when both min X and min Y differ from max
		/// minus one.
		/// </summary>
		public override string ToString()
		{
			string str =  LoadUnitMin.X.ToString() + "," + LoadUnitMin.Y.ToString();
			if (LoadUnitMin.X != LoadUnitMax.X -1	&&
			    LoadUnitMin.Y !=LoadUnitMax.Y -1)
			{
				str += "-" + (LoadUnitMax.X-1).ToString() + "," + (LoadUnitMax.Y-1).ToString();
			}
			return str;
		}
	} // struct

	// will contain all the MeshesByMaterials by loadUnitRange by combineType 
	class MeshesByMaterialsByCombineType : Dictionary<MeshCombinePrefab.MeshcombineType, Dictionary<LoadUnitRange, MeshesByMaterials>>
	{
	}
	/// <summary>
	/// Meshes from prefabs whose GameObjects are not kept after combining.
	/// CombineMeshGameObjectsCANbeDestroyed merges them and destroys their source instances.
	/// </summary>
	MeshesByMaterialsByCombineType _meshesByMaterialByCombineType = new MeshesByMaterialsByCombineType();
	/// <summary>
	/// Meshes from instances that stay in the scene. CombineMeshGameObjectsNOTDestroyed merges
	/// them, and Start clears the table right after.
	/// </summary>
	MeshesByMaterialsByCombineType _meshesByMaterialByCombineTypeNOTDestroy = new MeshesByMaterialsByCombineType();

	/// <summary>
	/// Sorts the direct children of go into the collider list of plane 0 or plane 1, so
	/// OnChangePlaneActivateColliders can switch each set together.
	/// </summary>
	public void RegisterPlaneColliders(GameObject go)
	{
		LogFacade.debug("RegisterPlaneColliders(" + go.name + ")", go);

		Transform t =go.transform;
		// Walks from go up through its parents. If any of them, go included, is named like plane
		// 1, the children go to the plane 1 list; otherwise they go to plane 0.
		List<GameObject> goColliders = _goCollidersPlane0;
		while (t!= null)
		{
			if (t.gameObject.name == LEData.PlaneNames[LEData.Plane1Id])
			{
				goColliders = _goCollidersPlane1;
				break;
			}
			t = t.transform.parent;
		}

		// Only direct children are added, not go itself or deeper descendants.
		foreach(Transform trans in go.transform)
		{
			goColliders.Add(trans.gameObject);
		}
	}

	List<GameObject> _goCollidersPlane0 = new List<GameObject>();
	List<GameObject> _goCollidersPlane1 = new List<GameObject>();

	/// <summary>
	/// Switches every GameObject in the list on or off through the legacy active property.
	/// </summary>
	static void SetGameObjectsActive(List<GameObject> goColliders, bool active)
	{
		foreach(GameObject go in goColliders)
		{
			go.active = active;	
		}
	}

	/// <summary>
	/// Builds a fresh table with one entry per combine type; each entry maps load-unit ranges to an
	/// empty MeshesByMaterials. The grid size comes from the static GameFlow scene data, so the
	/// level data must be loaded first.
	/// </summary>
	static void InitMeshCombine(out MeshesByMaterialsByCombineType meshesByMaterialByCombineType)
	{

		int  maxLoadUnitX = GameFlow.SceneData.LevelData.NumberOfLoadUnitsX;
		int  maxLoadUnitY = GameFlow.SceneData.LevelData.NumberOfLoadUnitsY;

		meshesByMaterialByCombineType = new MeshesByMaterialsByCombineType();

		foreach(MeshCombinePrefab.MeshcombineType combineType in Enum.GetValues(typeof(MeshCombinePrefab.MeshcombineType)))
		{
			meshesByMaterialByCombineType[combineType] = new Dictionary<LoadUnitRange, MeshesByMaterials>();
			// Reused as the loop position; each range constructor copies it, so later increments
			// do not change ranges already added.
			ScenePosition i = new ScenePosition();
			switch(combineType)
			{
			// No ranges are added for None, so a lookup for it in
			// GetMeshesByMaterialForMeshCombineTypeAndLoadUnit logs an error and returns null.
			case MeshCombinePrefab.MeshcombineType.None:
				break;
			case MeshCombinePrefab.MeshcombineType.Global:
				// One range from (0,0) to the grid size, so every load unit falls in it.
				meshesByMaterialByCombineType[combineType].Add(new LoadUnitRange(maxLoadUnitX, maxLoadUnitY),new MeshesByMaterials());
				break;
			case MeshCombinePrefab.MeshcombineType.ByLoadUnit:
				// One range per load unit: a 4 by 2 grid gives 8 ranges.
				for(i.X = 0; i.X < maxLoadUnitX; i.X++) {
					for(i.Y = 0; i.Y < maxLoadUnitY; i.Y++) {
						meshesByMaterialByCombineType[combineType].Add(new LoadUnitRange(i, 1),new MeshesByMaterials());
					}	
				}
				break;
			case MeshCombinePrefab.MeshcombineType.ByLoadUnit3x3:
				// Ranges step by 3 and span 3 units. With 7 units along X they start at 0, 3 and
				// 6, and the last one reaches past the grid edge.
				for(i.X = 0; i.X < maxLoadUnitX; i.X+=3) {
					for(i.Y = 0; i.Y < maxLoadUnitY; i.Y+=3) {
						meshesByMaterialByCombineType[combineType].Add(new LoadUnitRange(i, 3),new MeshesByMaterials());
					}	
				}
				break;
			// A combine type added to the enum without a case here gets an empty table and an
			// error log.
			default:
				
				GameFlow.LogError("InitMeshCombineByOneInstanciate() missing init for " + combineType.ToString());
				break;
			}

		}
	}

	/// <summary>
	/// Value written back to BackgroundAssetBundleDownloadManager.Paused at the end of Start. Start
	/// sets it to true before pausing background downloads.
	/// </summary>
	bool _bgDownloadWasPausedBeforeStart = true;

	//**********************
	void Awake()
	{
		// Runs before Start: resets the failure list, publishes this builder on GameFlow and
		// allocates the instantiated-unit grid from the level's load-unit counts. If no GameObject
		// named SceneData exists, _sceneData stays null and the grid is not allocated.
		FatalDownloadFailureBundles.Clear();
		GameFlow.LogWarning("SceneBuilder.Awake()");

		// In live edit mode every object stays its own instance, because ProcessLoadUnitObjects
		// takes the instantiation path whenever combining is off.
		if (GameFlow.SceneData.LiveEditMode)
			_enableMeshCombine = false;

		GameFlow.SceneBuilder = this;

		GameObject sceneDataGo = GameObject.Find("SceneData");
		if( null == sceneDataGo ) {
			_sceneData = null;
			return;
		}  

		_sceneData = GameFlow.SceneData;
		if (_sceneData != null) 
			_loadUnitInstantiated = new bool[_sceneData.LevelData.NumberOfLoadUnitsX,_sceneData.LevelData.NumberOfLoadUnitsY];
		else
			GameFlow.LogError("No SceneData in scene !");
	}

	/// <summary>
	/// Records a bundle that could not be downloaded; a name reported again is not stored twice.
	/// </summary>
	public void OnFatalBundleDownloadError(string bundleName)
	{
		if (!FatalDownloadFailureBundles.Contains(bundleName))
			FatalDownloadFailureBundles.Add (bundleName);
			
		string errMsg = "Fatal Error, cannot download: ";
		foreach(var fileName in FatalDownloadFailureBundles)
		{
			errMsg += " " + fileName;
		}
	}
	
	/// <summary>
	/// Enables the colliders of the plane the player is on and disables the other plane's. Passing
	/// true activates plane 1 and deactivates plane 0.
	/// </summary>
	public void OnChangePlaneActivateColliders(bool isOnBackPlane)
	{
		  SetGameObjectsActive(_goCollidersPlane0, !isOnBackPlane);
		  SetGameObjectsActive(_goCollidersPlane1, isOnBackPlane);
	}

	// List of all the GameObject instances from one Level (instantiated with Asset Bundles)
	public List<GameObject> GameObjectInstancesFromLevel = new List<GameObject>();
	/// <summary>
	/// Destroys every tracked instance at once with DestroyImmediate rather than at end of frame,
	/// then empties the list so later calls do not touch destroyed objects.
	/// </summary>
	public void DestroyGameObjectInstancesFromLevel()
	{
		foreach(GameObject gObj in GameObjectInstancesFromLevel)
		{
			GameObject.DestroyImmediate(gObj);
		}
		GameObjectInstancesFromLevel.Clear();
	}

	/// <summary>
	/// Returns true if any child MeshFilter that has both a renderer and a shared mesh has its
	/// renderer disabled. Filters missing either are ignored, and an object with no filters gives
	/// false.
	/// </summary>
	public bool HaveDisabledMesh(GameObject gobj)
	{
		bool disabledMesh = false;
		MeshFilter[] mfs = gobj.GetComponentsInChildren<MeshFilter>();
		foreach(MeshFilter currentMF in mfs)
		{
			Renderer r = currentMF.renderer;
			Mesh m  = currentMF.sharedMesh;
			
			if (r != null	&&	
			    m != null)
			{
				if (r.enabled == false)
					disabledMesh = true;
			}
		}
		
		return disabledMesh;
	}

	//***
	public void ValidateGameObjectInstancesFromLevel()
	{
		// Consistency check that compares the level data's objects with the instances actually
		// created. It logs level objects with no instance, instances near the origin, instances
		// more than 10 units from their saved XY position, and uncombined prefabs with disabled
		// renderers. It changes nothing in the scene.
		bool error = false;
		Dictionary<int, SelectedObject> allObjectsInLevel = new Dictionary<int, SelectedObject>();
		Dictionary<int, GameObject> allObjInstances = new Dictionary<int, GameObject>();

		// Gathers level objects from every plane except the template plane, keyed by object id; a
		// later object with the same id replaces an earlier one.
		for(int iPlane = 0; iPlane < LEData.NumberOfPlanes; iPlane++)
		{
			if (iPlane == LEData.TemplatePlaneId)
				continue;
				
			List<SelectedObject> selectedObjects = GameFlow.SceneData.LevelData.GetAllObjectsInPlane(iPlane);
			foreach (SelectedObject selectedObj in selectedObjects)
			{	
				allObjectsInLevel[(int)selectedObj.Obj.ObjectId] = selectedObj;
			}
		}
		
		// Maps each tracked instance back to its level object id through the prefab library.
		// Destroyed (null) entries, unknown prefabs and spawn points are left out.
		foreach (GameObject gObj in GameObjectInstancesFromLevel)
		{
			if (gObj == null)
				continue;
			
			ulong foundPlanId = 0;
			PrefabInfo prefabInfo = GameFlow.SceneData.LevelData.PrefabLibs.FindPrefabAndIDFromGameObject(gObj, out foundPlanId);
			
			if (prefabInfo == null)
				continue;
				
			if (prefabInfo.Name == "Spawn point")
				continue;
				
			allObjInstances[(int)foundPlanId] = gObj;
		}

		foreach (KeyValuePair<int, SelectedObject> kv in allObjectsInLevel)
		{
			// Broken level entries are logged and skipped rather than stopping the check.
			if (kv.Value == null)
			{
 				Debug.LogError("[Check Instances]kv.Value is null"); 
				continue;
			}
			if (kv.Value.Obj == null)
			{
				Debug.LogError("[Check Instances]kv.Value.Obj is null"); 
				continue;
			}
			if (kv.Value.Obj.Prefab == null)
			{
				Debug.LogError("[Check Instances] kv.Value.Obj.Prefab is null"); 
				continue;
			}

			if(kv.Value.Prefab.Name == "Spawn point")
				continue;

			// Only objects that exist as their own instance after building are checked. Multiple
			// blocks, and prefabs whose GameObjects are destroyed after combining, are skipped.
			bool isMultipleBlock =  kv.Value.Obj.Prefab.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks;
			bool isNotMeshCombined = kv.Value.Obj.Prefab.MeshCombineType == MeshCombinePrefab.MeshcombineType.None || kv.Value.Obj.Prefab.DestroyGameObjectAfterMeshCombine == false;
			if (isMultipleBlock || isNotMeshCombined == false )
				continue;			
			
			
			// Enemies are skipped as well.
			if (kv.Value.Obj.Prefab.PrefabType == PrefabInfo.TypePrefab.Enemy)
				continue;
				
			
			// Prefabs whose name contains this fixed substring are also left out of the check.
			if(kv.Value.Obj.Prefab.Name.Contains("Banan"))
				continue;
			
			
			GameObject foundGO = null;
			if (allObjInstances.TryGetValue(kv.Key, out foundGO) == false )
			{
				error = true;
				Debug.LogError("[Check Instances] The object id=" + kv.Key.ToString() + ", prefab=" + kv.Value.Obj.Prefab.Name.ToString() + " is not in the scene! The main asset is null: " + (GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(kv.Value.Obj.Prefab.Name.ToString()) == null).ToString()  );
			}
			else
			{

				// A magnitude under 0.01 counts as sitting at the origin; such an instance is
				// reported here and skips the distance check.
				if (foundGO.transform.position.magnitude < 0.01f)
				{
				    Debug.LogWarning("[Check Instances] The object id=" + kv.Key.ToString() + ", prefab=" + kv.Value.Obj.Prefab.Name.ToString() + " is at (0,0,0) "  );
				}
				else
				{
					Vector3 diffDistance =  kv.Value.Obj.Position - foundGO.transform.position;
					// Distance uses only X and Y, so a difference in plane depth alone never
					// triggers the warning. A saved position of (10,0) against an instance at
					// (20,5) gives about 11.2 and is reported.
					double distance = System.Math.Sqrt(diffDistance.x*diffDistance.x + diffDistance.y * diffDistance.y);
					
					if (distance > 10) 
					{
						Debug.LogWarning("[Check Instances] The object id=" + kv.Key.ToString() + ", prefab=" + kv.Value.Obj.Prefab.Name.ToString() + " is Not at the right position! " + foundGO.transform.position.ToString() + " should be: " + kv.Value.Obj.Position.ToString());
					}
				}

				if(kv.Value.Obj.Prefab.MeshCombineType == MeshCombinePrefab.MeshcombineType.None &&  HaveDisabledMesh(foundGO))
				{
					Debug.LogWarning("[Check Instances] The object id=" + kv.Key.ToString() + ", prefab=" + kv.Value.Obj.Prefab.Name.ToString() + " should not be Mesh Combined and have disabled mesh renderers. Enabling." );
				}
			}
			
		}

		// Reports how many level objects were matched to an instance, out of all level objects
		// gathered, and whether any was missing.
		LogFacade.debug(LogFacade.Context.SceneBuilder, "[Check Instances] ValidateGameObjectInstancesFromLevel() verified "  +allObjInstances.Count.ToString()+"/"+ allObjectsInLevel.Count.ToString() +" instances. error=" + error.ToString() );
		if (error == false)
			LogFacade.debug(LogFacade.Context.SceneBuilder, "[Check Instances] OK Scene is consistent");
	}

	//***
	public void CleanupAfterLevel()
	{
		// Tears down what Start built: instances, plane collider lists, pending queue items, both
		// mesh tables and the GameFlow registries. The theme sound is unloaded only when sound
		// instantiation is on and GameFlow still has scene data.
		DestroyGameObjectInstancesFromLevel();
		_goCollidersPlane0.Clear();
		_goCollidersPlane1.Clear();

		_prefabsToInstantiate.Clear();
		
		_meshesByMaterialByCombineType.Clear();
		_meshesByMaterialByCombineTypeNOTDestroy.Clear();

		ClearData();

		if (GameFlow.SceneData == null)
			return;
			
		if (_instantiateSound == true  && _themeSound != null)
		{
			_themeSound.Unload();
		}
	}

	void OnDisable()
	{
		GameFlow.LogWarning("=== SceneBuilder.OnDisable ===");
	}

	/// <summary>
	/// Completion callback for a whole batch; it only logs.
	/// </summary>
	void OnPrefabsDownloadComplete(List<string> prefabNames, object data)
	{
		if (_debugging)
			GameFlow.Log("OnPrefabsDownloadComplete()");
	}

	//****
	void OnPrefabReadyToInstanciate(string prefabName, object data)
	{
		// Called by the download manager once per finished bundle of the first-download request.
		// Because it may run outside the coroutine, it touches the queue only under its SyncRoot
		// lock.
		GameFlow.Log("OnPrefabReadyToInstanciate(" + prefabName + ")");

		// increment download size
		_countCallbacksReceived++;
		
		// Progress accounting runs for any known prefab, even one outside the first-download list.
		// The loading screen gets the downloaded size of the first-download bundles against the
		// total computed in Start.
		var prefabInfo =GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(prefabName);
		if (prefabInfo != null)
		{
		
			AssetInfo assetInfo = null;
			if (GameFlow.SceneData.LevelData.PrefabLibs.AssetObjects.TryGetValue(prefabName, out assetInfo))
			{
				_levelkbDownloaded += assetInfo.BundleFileSizeKb;
			}

			var totalPrefabDownloadSize = GameFlow.SceneData.LevelData.PrefabLibs.GetKBDownloadedOfBundles (_prefabNames1stDownload);
			GameFlow.LoadingScreen.SetDownloadInfos(totalPrefabDownloadSize, _levelkbToDownload);
		}

		// Bundles that arrive for other requests are counted but never queued, which keeps the
		// consumer's count of expected items matched to the list.
		if (_prefabNames1stDownload.Contains(prefabName) == false)
		{
			Debug.LogWarning("OnPrefabReadyToInstanciate(" + prefabName + "), but not in _prefabNames1stDownload.");
			return;
		}

		lock(_prefabsToInstantiate.SyncRoot)
		{

			AssetBundleDownload assetBundle = null;
			// Only bundles registered in AssetBundleObjects are queued; a name with no entry is
			// never handed to the consumer.
			if (GameFlow.SceneData.AssetBundleObjects.TryGetValue(prefabName, out assetBundle))
			{
				
				SceneBuilderPrefabInstance readyPrefabInstanciation = new SceneBuilderPrefabInstance(prefabName, assetBundle);

				_prefabsToInstantiate.Enqueue(readyPrefabInstanciation);
			}
		}
	}
	
	//****
	public IEnumerator ConsumerInstanciationCoroutine()
	{
		// Expects exactly one queued item per first-download name, and keeps looping until that
		// many items have been processed.
		int numprefabstoInstanciate = _prefabNames1stDownload.Count;

		LogFacade.debug(LogFacade.Context.SceneBuilder, "ConsumerInstanciationCoroutine started: prefab count=" + numprefabstoInstanciate);
		
		// for threadsafe access to ready to instanciate assetbundle
		Queue syncPrefabsToInstantiate = Queue.Synchronized(_prefabsToInstantiate);
		
		// instanciate assetbundles consumer
		while(numprefabstoInstanciate > 0)
		{
			// Get the next item queued for instantiation
			
			if(syncPrefabsToInstantiate.Count > 0)
			{
				// At most one prefab is processed per frame. The yield below runs whether or not
				// an item was available, so waiting for downloads never blocks a frame.
				SceneBuilderPrefabInstance prefabCurrentlyInstantiating = (SceneBuilderPrefabInstance)syncPrefabsToInstantiate.Dequeue();
				
				// Each prefab is built for every load unit of the first batch in one call.
				ProcessLoadUnitObjects(_loadUnits1stOrder,prefabCurrentlyInstantiating);
				numprefabstoInstanciate--;
			}
			yield return null;
		}

		// Items left after the count reaches zero, for example a name delivered twice, are only
		// reported.
		if (syncPrefabsToInstantiate.Count > 0)
			Debug.LogWarning("Level assets instanciation Queue is not empty: " + syncPrefabsToInstantiate.Count + " assets remaining.");

		LogFacade.debug(LogFacade.Context.SceneBuilder, "ConsumerInstanciationCoroutine finished");
	}
	
	//****
	private void ResetDownloadFlags()
	{
		// Must run before the downloads start in Start. Callbacks enqueue into whichever queue the
		// field holds, and the consumer wraps the field when it starts.
		_countCallbacksReceived = 0;
		_prefabsToInstantiate = new Queue();
	}
	
	//*****
	public Dictionary<string, string> GetNoMeshGameObjectsReplaceMap()
	{
        // Finds objects in all planes that carry ReplaceByOptimizedObject and records their prefab
        // name against the replacement name. It also switches each object to the replacement
        // prefab in the level data. Returns the name map for ResolveNoMeshGameObjectReplace.
        Dictionary<string, string> replaceMap = new Dictionary<string, string>();

		List<SelectedObject> objInfoLst = _sceneData.LevelData.GetAllObjectsWithComponentInAllPlanes(typeof(ReplaceByOptimizedObject), false);
		
		foreach(SelectedObject obj in objInfoLst)
		{			
			string replacementObject = string.Empty;
			
			try
			{			
				// The cast and lookups throw if the attribute, its Replacement entry or the
				// replacement prefab is absent; the catch logs the error and moves on to the next
				// object. If two objects of one prefab name different replacements, the later one
				// wins in the map.
				replacementObject = (string)obj.Obj.Attributes[typeof(ReplaceByOptimizedObject)]["Replacement"].Data; 

                // map doesn't have prefabInfo in it as we don't want to load prefabInfo (of textures) when not loaded yet
                replaceMap[obj.Obj.Prefab.Name] = replacementObject;


                // REplace the data with the new object type:
				_sceneData.LevelData.Remove(obj);
				
				// The object is removed while it still has its old prefab and added back after the
				// prefab changes. If this library lookup throws, the object has already been
				// removed from the level data while its map entry remains.
				obj.Obj.Prefab = _sceneData.PrefabLibrary.Prefabs[replacementObject];
				obj.Name = obj.Obj.Prefab.Name;  // update this for the UI
				
				_sceneData.LevelData.Add(obj); 
			}
			catch (System.Exception ex)
			{	
				Debug.LogError(ex.Message + " " + ex.StackTrace);
				Debug.LogError("obj.Obj.Prefab.Name='" + obj.Obj.Prefab.Name +"', replacementObject='" + replacementObject + "'");
			}
			
		}

		return replaceMap;
	}


    //*****
    public List<string> ResolveNoMeshGameObjectReplace(List<string> prefabNames)
    {
        // Maps each name through the single-name overload, keeping order and length; duplicates
        // stay duplicates.
        List<string> newPrefabNames = new List<string>();
        foreach (var prefab in prefabNames)
        {
            newPrefabNames.Add(ResolveNoMeshGameObjectReplace(prefab));
        }
        return newPrefabNames;
    }

    public string ResolveNoMeshGameObjectReplace(string prefabName)
    {
        // Returns the replacement when prefabName is a key of the map built in Start, otherwise
        // the name unchanged.
        string newPrefab = prefabName;
        
        if (_noMeshObjectReplacementMap.TryGetValue(prefabName, out newPrefab))
        {
            return newPrefab;
        }
        else
        {
            return prefabName;
        }

        
    }

    /// <summary>
    /// Unity runs this coroutine after Awake to build the whole level. Order matters: plane roots
    /// come before any instance, and shared dynamic assets, spawn point included, before spawn
    /// points. The first-download batch goes through the consumer before background and avatar, and
    /// mesh combining comes only after every instance has added its meshes. Each stage logs its
    /// time, and several send analytics with elapsed seconds and the stage time in milliseconds.
    /// </summary>
    IEnumerator Start()
	{
		// Parents the builder under the level folder.
		transform.parent = RoomManager.GetLevelFolder().transform;

		float lastProfilerTime = Time.time;
		float startProfilerTime = Time.time;
		LogFacade.debug(LogFacade.Context.SceneBuilder, "=== SceneBuilder Start() IN ===");
		// Background downloads are paused so they do not compete with the level's own bundles;
		// they are set back near the end of Start.
		_bgDownloadWasPausedBeforeStart = true;
		GameFlow.SceneData.BackgroundAssetBundleDownloadManager.Paused = true;

		Omniture.OnLevelStartLoading ();

			// we want to apply std settings to prefabs on default start, so that mesh combine produces the level with zero hits on config change
		if (GameFlow.IsQualitySettingsAppliedOnLevelStart == false)
		{
			UIOptionsWindow.ApplySettings();
			GameFlow.IsQualitySettingsAppliedOnLevelStart = true;
		}

		//**********
		List<SelectedObject> spawnPoints = _sceneData.LevelData.GetAllObjectsOfPrefabNameInAllPlanes("Spawn point");

		// Picks the starting spawn point: spawn index 0, then index 1, then the first object of
		// the spawn point prefab. With none of these, _initialSpawnPoint stays null.
		int idSpawnPointToStart = 0;
		_initialSpawnPoint = _sceneData.LevelData.GetSpawnPointWithIndex(idSpawnPointToStart);
		if (_initialSpawnPoint == null)
		{
			idSpawnPointToStart = 1;
			_initialSpawnPoint = _sceneData.LevelData.GetSpawnPointWithIndex(idSpawnPointToStart);
			if (_initialSpawnPoint == null)
			{
				if (spawnPoints.Count > 0)
				{
					_initialSpawnPoint = spawnPoints[0]; 
				}
				else
				{
					LogFacade.debug(LogFacade.Context.SceneBuilder, "Spawn point not found on prefab (Spawn point)");	
				}
			}
		}
		// With no spawn point the dereference throws. The catch only logs, so _levelLoadedFromLU
		// keeps its default, which for this struct is (0,0).
		try{
			_levelLoadedFromLU = ComputeLoadUnit(_initialSpawnPoint.Obj.Position);
		}catch(System.Exception e)
		{
			Debug.LogError(e.StackTrace);
		}
		//*** Init load unit download order
		_loadUnits1stOrder = CalculateLoadInitialUnits();
		


		// The replacement map is built, and level objects switched to their replacements, before
		// the download list is gathered.
		_noMeshObjectReplacementMap = GetNoMeshGameObjectsReplaceMap();

		// The first-download list is the prefab names used in the first-batch units, minus the
		// spawn point, which comes with the dynamic assets instead. Event prefabs and replacements
		// are then resolved.
		_prefabNames1stDownload = _sceneData.LevelData.GetListOfUsedPrefabNamesInLoadUnitRange(_loadUnits1stOrder);
		_prefabNames1stDownload.Remove("Spawn point");
		_prefabNames1stDownload = GameFlow.ResolveEventPrefabs(_prefabNames1stDownload);
		_prefabNames1stDownload = ResolveNoMeshGameObjectReplace(_prefabNames1stDownload);



		foreach (var prefabNameToDownload in _prefabNames1stDownload)
		{
			LogFacade.debug(LogFacade.Context.SceneBuilder, prefabNameToDownload);
		}
		
		// Tracks everything downloaded for this level; later stages append lighting and background
		// names.
		_prefabNamesDownloadedForLevel.Clear();
		_prefabNamesDownloadedForLevel.AddRange(_prefabNames1stDownload);
		
		_levelkbDownloaded = 0;
		// Total bundle size of the list, shown on the loading screen with nothing downloaded yet.
		_levelkbToDownload = GameFlow.SceneData.LevelData.PrefabLibs.GetKBSizeOfBundles(_prefabNames1stDownload);
		
		GameFlow.LoadingScreen.SetDownloadInfos(0, _levelkbToDownload);
		
		ResetDownloadFlags();
		
		if( null == _sceneData )
		{
			Debug.LogWarning("No SceneData found... Cannot create the scene!");
			yield break;
		} 
		
		//Get the terrain
		Dictionary<string,PrefabInfo> terrainDict = GameFlow.SceneData.LevelData.UsedTerrainPrefabsDictionary;
		foreach( var kv in terrainDict)
		{
			LogFacade.debug(LogFacade.Context.SceneBuilder, "Used terrain:" + kv.Key);
		}
		
		
		//*****************************
		LogFacade.debug(LogFacade.Context.SceneBuilder, "*************************************************   Preparing the Level Instantiation : "+ (Time.time - lastProfilerTime));
		lastProfilerTime = Time.time;
		
		LogFacade.debug(LogFacade.Context.SceneBuilder, "*************************************************   instantiate Main camera : "+ (Time.time - lastProfilerTime));
		lastProfilerTime = Time.time;
		
		//--------------------
		float percent = 0.0f;
		float elapsed = 0.0f;
		float interval = 0.0f;
		
		percent ++;  
		
		//*** Clear all objects from plane 
		LogFacade.debug(LogFacade.Context.SceneBuilder, "Clearing old GameFlow Objects");
		// Marks the level as loading; Update reads this together with LoadingInitialLoadUnits to
		// decide whether to follow the player's load unit.
		_loadingLevel = true;
		
		// GameFlow registries are emptied before new instances register themselves by id.
		GameFlow.SceneObjects.Clear();
		GameFlow.Projectors.Clear();
		GameFlow.SpawnedObjects.Clear();
		GameFlow.ZipLines.Clear();
		GameFlow.PortalObjects.Clear();
		GameFlow.NPCList.Clear();
		
		// Captured once here; both the avatar step and the OnSceneBuilt message depend on whether
		// it is null.
		_roomManager = GameFlow.RoomManager;
		
		
		
		// While this flag is set, Update does not move the load origin.
		GameFlow.Manager.LoadingInitialLoadUnits = true;
		LogFacade.debug(LogFacade.Context.SceneBuilder, "*************************************************   Flush Object : "+ (Time.time - lastProfilerTime));
		lastProfilerTime = Time.time;
		
		//************************
		LogFacade.debug(LogFacade.Context.SceneBuilder, "Instantiate theme");

		if( _instantiateSound )
		{
			// Polls every 0.25 seconds until the theme library is downloaded, since
			// InstantiateThemeAndAmbientSounds reads it.
			while (!GameFlow.SceneData.ThemeLibraryDownloaded)
			{
				yield return new WaitForSeconds(0.25f);
			}

			InstantiateThemeAndAmbientSounds();

			if( _debugging )
				GameFlow.LogWarning("=== Instantiate Sound Done === ");
		}
		
		LogFacade.debug(LogFacade.Context.SceneBuilder, "*************************************************   Instantiate theme : "+ (Time.time - lastProfilerTime));
		lastProfilerTime = Time.time;
		
		//********************
		//*** Create the parent objects of the planes
		InitializePlanes();
		// The plane roots created just above must exist before any instance, because instances are
		// parented to them and placed in their local space.
		LogFacade.debug(LogFacade.Context.SceneBuilder, "*************************************************   Instantiate plane : "+ (Time.time - lastProfilerTime));
		lastProfilerTime = Time.time;
		
		//***********************
		LogFacade.debug(LogFacade.Context.SceneBuilder, "Init mesh combine");
		
		
		// The source-instance cache and the destroy-after-combine table are rebuilt on every
		// Start. The kept-instance table is rebuilt only when combining will run, so it changes
		// together with _doMeshCombine.
		_instancesFromBundle = new Dictionary<string, GameObject>();
		InitMeshCombine(out _meshesByMaterialByCombineType);
		if (Application.isPlaying && _enableMeshCombine)
		{
			_doMeshCombine = true;
			InitMeshCombine(out _meshesByMaterialByCombineTypeNOTDestroy);
		}
		
		LogFacade.debug(LogFacade.Context.SceneBuilder, "*************************************************   Init mesh combine : "+ (Time.time - lastProfilerTime));
		lastProfilerTime = Time.time;
		
		//***********************
		string themeName = _sceneData.LevelData.ThemeName;
		Dictionary<string,PrefabThemeInfo> themes = _sceneData.LevelData.PrefabLibs.Themes;
		// An unknown theme falls back to the library's default, and the level data is updated so
		// later lookups, such as lighting, find it.
		if( !themes.ContainsKey(themeName) )
		{
			string newThemeName = _sceneData.LevelData.PrefabLibs.DefaultThemeName;
			GameFlow.LogWarning("WARNING: Theme [" + themeName + "] does not exist, the default theme [" + newThemeName + "] was used instead");
			themeName = newThemeName;
			_sceneData.LevelData.ThemeName = themeName;
		}
		
		LogFacade.debug(LogFacade.Context.SceneBuilder, "InstantiateDynamicAsset");

		// Terrain bundles are downloaded together with the fixed dynamic assets and waited on
		// before anything uses them.
		List<string> terrainNames  = new List<string>(terrainDict.Keys);
		yield return StartCoroutine(InstantiateDynamicAsset(terrainNames));

		LogFacade.debug(LogFacade.Context.SceneBuilder, "*************************************************   InstantiateDynamicAsset : "+ (Time.time - lastProfilerTime));
		// interval is this stage's time in milliseconds and elapsed is the seconds since Start
		// began; a stage taking 0.35 s gives 350.
		interval = 1000 * (Time.time - lastProfilerTime);
		lastProfilerTime = Time.time;
		elapsed = lastProfilerTime - startProfilerTime;
		
		GoogleAnalytics.LogGoogleAnalytics(new object[]
		                                   {"MQ", "SceneBuild", "InstantiateDynamicAsset:" + GameFlow.LevelName
			+ ";seconds=" + (int)(elapsed), interval.ToString()});
		
		// The loading screen's downloaded value becomes the terrain bundles' size.
		int terrainSize = GameFlow.SceneData.LevelData.PrefabLibs.GetKBSizeOfBundles(terrainNames); 
		GameFlow.LoadingScreen.SetDownloadInfos(terrainSize, _levelkbToDownload);

		// Terrain colliders are built only when the level uses terrain prefabs.
		if( terrainDict.Count > 0 )
		{
			LogFacade.debug(LogFacade.Context.SceneBuilder, "InstantiateMultipleBlocksColliders");
			InstantiateMultipleBlocksColliders(terrainDict);
		}
		
		LogFacade.debug(LogFacade.Context.SceneBuilder, "*************************************************   InstantiateMultipleBlocksColliders : "+ (Time.time - lastProfilerTime));
		lastProfilerTime = Time.time;
		
		//******* LIGHTING ************
		LogFacade.debug(LogFacade.Context.SceneBuilder, "instantiate light");
		// The theme's lighting prefab, if named and known, is downloaded and instantiated, and its
		// name is added to the downloaded list once.
		if( themes.ContainsKey(themeName) )
		{
			string lightingName = themes[themeName].Lighting;
			if( !string.IsNullOrEmpty(lightingName) )
			{
				PrefabInfo prefab = _sceneData.LevelData.PrefabLibs.GetPrefabByName(lightingName);
				if( prefab != null )
				{
					yield return StartCoroutine(InstantiateMainAsset(prefab));
					if (PrefabNamesDownloadedForLevel.Contains(prefab.Name) == false)
					{
						PrefabNamesDownloadedForLevel.Add(prefab.Name);
					}
				}
			}
		}
		
		LogFacade.debug(LogFacade.Context.SceneBuilder, "*************************************************   instantiate light : "+ (Time.time - lastProfilerTime));
		interval = 1000 * (Time.time - lastProfilerTime);
		lastProfilerTime = Time.time;
		elapsed = lastProfilerTime - startProfilerTime;
		
		GoogleAnalytics.LogGoogleAnalytics(new object[]
		                                   {"MQ", "SceneBuild", "InstantiateLight:" + GameFlow.LevelName
			+ ";seconds=" + (int)(elapsed), interval.ToString()});
		
		//******* SPAWN POINT ************
		LogFacade.debug(LogFacade.Context.SceneBuilder, "InstantiateSpawnPoints");
		// Runs after InstantiateDynamicAsset because InstantiateSpawnPoints needs the spawn point
		// bundle already loaded.
		InstantiateSpawnPoints(spawnPoints);
		LogFacade.debug(LogFacade.Context.SceneBuilder, "*************************************************   InstantiateSpawnPoints : "+ (Time.time - lastProfilerTime));
		lastProfilerTime = Time.time;
		
		
		//************************************** Downloads the other objects from the level:
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(OnPrefabReadyToInstanciate, null, _prefabNames1stDownload, false);
		
		// Downloads were just started with OnPrefabReadyToInstanciate as the per-bundle callback.
		// This waits until every first-download prefab has been queued and built.
		yield return StartCoroutine(ConsumerInstanciationCoroutine());
		
		LogFacade.debug(LogFacade.Context.SceneBuilder, "*************************************************   ConsumerInstanciationCoroutine : "+ (Time.time - lastProfilerTime));
		interval = 1000 * (Time.time - lastProfilerTime);
		lastProfilerTime = Time.time;
		elapsed = lastProfilerTime - startProfilerTime;
		
		GoogleAnalytics.LogGoogleAnalytics(new object[]
		                                   {"MQ", "SceneBuild", "ConsumerInstanciationCoroutine:" + GameFlow.LevelName
			+ ";seconds=" + (int)(elapsed), interval.ToString()});
		//***************************
		yield return StartCoroutine(GameFlow.IconBankManager.LoadBankBlocking("IconBank_Main"));
		// Icon banks load one after another, each finishing before the next starts.
		yield return StartCoroutine(GameFlow.IconBankManager.LoadBankBlocking("IconBank_VGMT"));
		yield return StartCoroutine(GameFlow.IconBankManager.LoadBankBlocking("IconBank_Pets"));
		LogFacade.debug(LogFacade.Context.SceneBuilder, "*************************************************   icon bank : "+ (Time.time - lastProfilerTime));

		interval = 1000 * (Time.time - lastProfilerTime);
		lastProfilerTime = Time.time;
		elapsed = lastProfilerTime - startProfilerTime;

		GoogleAnalytics.LogGoogleAnalytics(new object[]
		                                   {"MQ", "SceneBuild", "IconBank:" + GameFlow.LevelName
			+ ";seconds=" + (int)(elapsed), interval.ToString()});
		//***************************
		
		//*** Invoke end of processing
		LogFacade.debug(LogFacade.Context.SceneBuilder, "==> SceneBuilder:_instantiatingFinished=true");
		
		// The parallax background from the theme is added after the first batch is built.
		yield return StartCoroutine(InstanciateBackground());

		LogFacade.debug(LogFacade.Context.SceneBuilder, "*************************************************   InstanciateBackground : "+ (Time.time - lastProfilerTime));
		
		interval = 1000 * (Time.time - lastProfilerTime);
		lastProfilerTime = Time.time;
		elapsed = lastProfilerTime - startProfilerTime;
		
		GoogleAnalytics.LogGoogleAnalytics(new object[]
		                                   {"MQ", "SceneBuild", "InstanciateBackground:" + GameFlow.LevelName
			+ ";seconds=" + (int)(elapsed), interval.ToString()});
		
		
		
		SetFogColorForTheme();
		
		LogFacade.debug(LogFacade.Context.SceneBuilder, "Instancing Avatar");
		// The avatar prefab is instantiated here only when GameFlow has no room manager.
		if( _roomManager == null )
		{
			PrefabInfo prefabAvatar = _sceneData.LevelData.PrefabLibs.GetPrefab(PrefabInfo.TypePrefab.Character);
			
			yield return StartCoroutine(InstantiateMainAsset(prefabAvatar));
		}
		
		LogFacade.debug(LogFacade.Context.SceneBuilder, "*************************************************   Instancing Avatar : "+ (Time.time - lastProfilerTime));
		lastProfilerTime = Time.time;
		
		//*** Last thing to do, we store the template plane
		InstanciateTemplatePlane(_sceneData.LevelData);
		
		// The template plane is built last, as inactive copies under the TemplatePlane object.
		LogFacade.debug(LogFacade.Context.SceneBuilder, "*************************************************   InstanciateTemplatePlane : "+ (Time.time - lastProfilerTime));
		lastProfilerTime = Time.time;
		
		// Kept instances are combined first, spread over several frames, and their table is
		// cleared. Then the destroy-after-combine meshes are merged and their source instances
		// destroyed.
		if( _doMeshCombine)
		{
			yield return StartCoroutine(CombineMeshGameObjectsNOTDestroyed());
			_meshesByMaterialByCombineTypeNOTDestroy.Clear();
			CombineMeshGameObjectsCANbeDestroyed();
		}
		LogFacade.debug(LogFacade.Context.SceneBuilder, "*************************************************   _doMeshCombine : "+ (Time.time - lastProfilerTime));
		
		interval = 1000 * (Time.time - lastProfilerTime);
		lastProfilerTime = Time.time;
		elapsed = lastProfilerTime - startProfilerTime;
		
		GoogleAnalytics.LogGoogleAnalytics(new object[]
		                                   {"MQ", "SceneBuild", "DoMeshCombine:" + GameFlow.LevelName
			+ ";seconds=" + (int)(elapsed), interval.ToString()});
		
		if( _roomManager != null )
		{
			// SendMessage calls OnSceneBuilt on every component of the room manager's GameObject
			// that defines it.
			_roomManager.SendMessage("OnSceneBuilt");
		}
		
		// Background downloads resume or stay paused according to the saved value.
		GameFlow.SceneData.BackgroundAssetBundleDownloadManager.Paused = _bgDownloadWasPausedBeforeStart;

		// Surrounding prefabs are queued in the background only when the scene data enables it.
		if (GameFlow.SceneData.BackgroundLoadingEnabled)
		{
			GameFlow.SceneData.DownloadSurroundingPrefabsInBackground();
		}
        
        // Colliders of both planes end up active, whatever state was set while building.
        SetGameObjectsActive(_goCollidersPlane1, true);
		SetGameObjectsActive(_goCollidersPlane0, true);

		// Releases the first-download list and resets visit tracking for Update.
		_prefabNames1stDownload = null;
		_visitedLUList.Clear();

		_playerCurrentLU.X = int.MaxValue; 

		LogFacade.debug(LogFacade.Context.SceneBuilder, "=== SceneBuilder Start() OUT ===");
		LogFacade.debug(LogFacade.Context.SceneBuilder, "*************************************************   Total to Build Scene : "+ (Time.time - startProfilerTime));
		
		elapsed = Time.time - startProfilerTime;
		
		// Total build time, in seconds in the label and in milliseconds as the value.
		GoogleAnalytics.LogGoogleAnalytics(new object[]
		                                   {"MQ", "SceneBuild", "TotalSceneBuild:" + GameFlow.LevelName
			+ ";seconds=" + (int)(elapsed), (1000*elapsed).ToString()});
	}


	/// <summary>
	/// Merges the meshes of destroy-after-combine prefabs under a new CombinedMeshOneInstance
	/// object. It runs one pass per combine type and range, and names each result by type and
	/// range, such as "ByLoadUnit(2,3)". Then it destroys the source instances and drops the cache.
	/// </summary>
	void CombineMeshGameObjectsCANbeDestroyed()
	{

		GameObject parentGoMeshes = new GameObject("CombinedMeshOneInstance");
		parentGoMeshes.AddComponent(typeof(MeshCombineCleaner));
		
		foreach(KeyValuePair<MeshCombinePrefab.MeshcombineType, Dictionary<LoadUnitRange, MeshesByMaterials>> key1 in _meshesByMaterialByCombineType)
		{
			foreach(KeyValuePair<LoadUnitRange, MeshesByMaterials> kvMeshByLoadUnit in key1.Value)
			{
				
				string prefix = key1.Key.ToString() + "(" +kvMeshByLoadUnit.Key.ToString() + ")";
				kvMeshByLoadUnit.Value.OptimizeMesh(parentGoMeshes,true, false, false,prefix);
			}
		}
		
		foreach(GameObject go in _instancesFromBundle.Values)
		{
			GameObject.Destroy(go);
		}
		// After this the cache is null, so a new dictionary, as Start creates, must exist before
		// any later mesh-only processing.
		_instancesFromBundle.Clear();
		_instancesFromBundle = null;		
		
	}
	
	//*****
	IEnumerator CombineMeshGameObjectsNOTDestroyed()
	{
		
		// Same merge for meshes of instances that stay in the scene, under a CombinedMesh object.
		// It waits one fixed update after each combine type to spread the work over frames.
		GameObject parentGoMeshes = new GameObject("CombinedMesh");
		parentGoMeshes.AddComponent(typeof(MeshCombineCleaner));
		
		foreach(KeyValuePair<MeshCombinePrefab.MeshcombineType, Dictionary<LoadUnitRange, MeshesByMaterials>> kv in _meshesByMaterialByCombineTypeNOTDestroy)
		{
			foreach(KeyValuePair<LoadUnitRange, MeshesByMaterials> kvMeshByLoadUnit in kv.Value)
			{
				
				string prefix = kv.Key.ToString() + "(" +kvMeshByLoadUnit.Key.ToString() + ")";
				kvMeshByLoadUnit.Value.OptimizeMesh(parentGoMeshes,true, false, false,prefix);
			}
			yield return new WaitForFixedUpdate();
		}

	}
	
	void InstantiateThemeAndAmbientSounds()
	{
		// THEME NAME SOUND:
		String themeSoundName = _sceneData.LevelData.ThemeSoundName;
		// Picks the level's theme sound, or the library default when the name is unknown, and
		// initializes it. The default name must itself be in the dictionary, or the indexer below
		// throws.
		Dictionary<string,SoundTheme> themesSound = _sceneData.LevelData.PrefabLibs.ThemesSound;
		if( !themesSound.ContainsKey(themeSoundName) )
		{
			GameFlow.LogWarning("WARNING: ThemeSound with name '" + themeSoundName + "' does not exist,"
			     + " the default theme sound was used instead");
			themeSoundName = _sceneData.LevelData.PrefabLibs.DefaultThemeSoundName;
		}
		_themeSound = themesSound[themeSoundName];
		_themeSound.Init();
	}
	
	//**********************************
	IEnumerator WaitAllDownloadCompleted()
	{
		// Ends at once without yielding a frame.
		yield break;
	}
	//**********************************
	void Update()
	{
		
		// Does nothing until a player exists. While the level is loading and the initial units are
		// done, moving into a new load unit moves the load origin and restarts the ring order.
		// Otherwise each first visit to a load unit is reported to analytics.
		if (GameFlow.Player != null)
		{
			if (_loadingLevel && ! GameFlow.Manager.LoadingInitialLoadUnits)
			{
				ScenePosition newLU = ComputeLoadUnit(GameFlow.Player.transform.position);
				
				if (newLU != _levelLoadedFromLU) 
				{
					_levelLoadedFromLU = newLU;
					// Setting -1 makes the next CalculateRemainingLoadUnitOrder start again at
					// ring 0 around the new unit.
					_loadUnitProcessingCount = -1;
				}
			}
		
			else
			{
				ScenePosition currentPlayerLU = ComputeLoadUnit(GameFlow.Player.transform.position);
				// The visited list stops repeat reports when the player moves back and forth
				// between units.
				if (currentPlayerLU != _playerCurrentLU	&&
				    _visitedLUList.Contains(currentPlayerLU) == false)
				{
					_playerCurrentLU = currentPlayerLU;
					_visitedLUList.Add(currentPlayerLU);
					// Sends the level name without spaces, the unit as "X|Y", several values from
					// the session info and the login host.
					Omniture.LogOmniture("MQStats.trackLoadUnit", new object[] {GameFlow.DisplayLevelName.Replace(" ", string.Empty),
				string.Format("{0}|{1}", _playerCurrentLU.X, _playerCurrentLU.Y),
                                                                             GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.UserId],
                                                                             GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.CharacterName],
                                                                             GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.WorldId],
                                                                             GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.Affiliate],
                                                                             Configuration.LoginHost});
				}
             }
		}
	}

	/// <summary>
	/// Creates an inactive placeholder under the TemplatePlane object for each template-plane
	/// object, copying its name, transform and components. Does nothing if no such object is in the
	/// scene.
	/// </summary>
	public static void InstanciateTemplatePlane(LEData data)
	{
		
		GameObject templatePlaneGO = GameObject.Find("TemplatePlane");
		if( templatePlaneGO != null )
		{
			List<SelectedObject> selectedObjects = data.GetAllObjectsInPlane(LEData.TemplatePlaneId);
			foreach(SelectedObject selectedObj in selectedObjects)
			{
				GameObject preCompositorObject = new GameObject(selectedObj.Name);
				preCompositorObject.transform.position = selectedObj.Obj.Position;
				preCompositorObject.transform.rotation = Quaternion.Euler(selectedObj.Obj.Rotation);
				preCompositorObject.transform.localScale = selectedObj.Obj.Scale;
				// Assigning the parent keeps the world transform set above, so the saved values
				// stay in world space.
				preCompositorObject.transform.parent = templatePlaneGO.transform;

				selectedObj.Obj.CopyComponentsToObject(ref preCompositorObject);

				// Kept inactive so the placeholders do nothing in play.
				preCompositorObject.active = false;
			}
		}
		
	}
	
	//****
	void SetFogColorForTheme() 
	{
		if( _sceneData == null )
		{
			GameFlow.LogError("SceneBuilder.SetFogColorForTheme(): _sceneData == null");
			return;
		}
		_sceneData.LevelData.SetFogForTheme();
	}
	
	//****
	private void InstantiateMultipleBlocksColliders(Dictionary<string,PrefabInfo> terrainDict)
	{
		// Builds collider objects for the playing planes, first for mixed terrain cube groups and
		// then for each multiple-block terrain prefab, and adds them to the plane's collider list.
		if (_sceneData.LevelData.CollidersByMultipleBlockByPlane == null)
		{
			GameFlow.LogWarning("SceneBuilder.InstantiateMultipleBlocksColliders: UpdateMultipleBlocksNeighboringAndColliders has not done, calculating");
			// Computes the per-plane collider tables on demand when they are not ready.
			_sceneData.LevelData.UpdateMultipleBlocksNeighboringAndColliders();
		}
		
		for( int iPlane = 0; iPlane < LEData.NumberOfPlanes; iPlane++ )
		{
			// Decoration planes get no terrain colliders.
			if( !_sceneData.LevelData.IsPlayingPlane(iPlane) )
				continue;

			// MIXED TERRAIN
			foreach( var kv in _sceneData.LevelData.TerrainCubeCollidersByGroupingNameByPlane[iPlane] )
			{
				if( kv.Value.Count > 0 )
				{
					// Each kv.Key is a mix terrain for a plane, kv.Values are the List of its colliders
					PrefabInfo prefab = PrefabInfo.GetMixedTerrainCubesPrefabInfo(kv.Key, MultipleBlocksGroupingTypes.GroupingTypes.GroupingOUT_D);
					
					GameObject parentObject = MultipleBlocks.SetParentObjects(_parentGOPlanes[iPlane], "MultipleBlocks_" + kv.Key, "Colliders");
					
					// Plane 0 colliders go to the plane 0 list and every other playing plane's go
					// to plane 1.
					List<GameObject> goCollidersPlane = iPlane == LEData.Plane0Id ? _goCollidersPlane0 : _goCollidersPlane1;
					MultipleBlocks.InstantiateColliders(kv.Value, prefab, parentObject, goCollidersPlane);
				}
			}
			
			// MULTIPLE BLOCKS
			foreach( var kv in terrainDict )
			{
				PrefabInfo prefab = kv.Value;
				if( prefab.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks )
				{
					if( _sceneData.LevelData.CollidersByMultipleBlockByPlane[iPlane].ContainsKey(prefab.Name) )
					{
						List<Collider2D> lst = _sceneData.LevelData.CollidersByMultipleBlockByPlane[iPlane][prefab.Name];

						// Prefabs with no colliders on this plane get no parent object.
						if( lst.Count > 0 )
						{

							GameObject parentObject0 = MultipleBlocks.SetParentObjects(_parentGOPlanes[iPlane], prefab.Name, "Collider");

							List<GameObject> goCollidersPlane = iPlane == LEData.Plane0Id ? _goCollidersPlane0 : _goCollidersPlane1;
							MultipleBlocks.InstantiateColliders(lst, prefab, parentObject0, goCollidersPlane);
						}
					}
				}
			}
		}
	}
	
	//****
	public IEnumerator InstanciateBackground()
	{

		// Instantiates the theme's parallax prefab only when the level has no parallax object of
		// its own. It uses the bundle if already loaded, otherwise downloads it and waits.
		List<SelectedObject> sobj = _sceneData.LevelData.GetObjectsOfTypePrefab(PrefabInfo.TypePrefab.Paralax);
		if (sobj.Count == 0)
		{
			//The new way to instanciate a parallax prefab, by theme
			PrefabInfo prefab = _sceneData.LevelData.GetPrefabToInstantiateForParalaxInTheme();
			if (prefab != null)
			{
				GameObject objBckg = GameFlow.SceneData.AssetBundleDownloadManager.GetMainAssetGO(prefab.Name);
				if(objBckg == null)
				{
					yield return StartCoroutine(GameFlow.SceneData.AssetBundleDownloadManager.BlockingDownLoadOfThisBundle(prefab.Name, false));
					objBckg = GameFlow.SceneData.AssetBundleDownloadManager.GetMainAssetGO(prefab.Name);
				}
				if (objBckg != null)
				{
					// Placed at the prefab's instantiation offset with no rotation, and tracked
					// for cleanup.
					GameObject instance = (GameObject)GameObject.Instantiate(objBckg, prefab.OffsetInstantiation, Quaternion.identity);
					instance.name = prefab.Name;
					PrefabNamesDownloadedForLevel.Add(prefab.Name);
					GameObjectInstancesFromLevel.Add(instance);
				}
				else
				{
					Debug.LogError("Prefab not loaded : " + prefab.Name);
				}
			}
		}
		else
		{
			GameFlow.LogWarning("There is already a Paralax in the Scene.");
		}
	}
	
	//****
	public void InitializePlanes()
	{
		// Creates one empty root per plane. Names without "Plane", and names containing "Plane1",
		// are moved to their z offset; other names containing "Plane" stay at z 0. Rotation and
		// scale stay identity, so TransformPoint on these roots only adds the z offset.
		_indexFrontPlane = LEData.Plane0Id;
		_parentGOPlanes = new GameObject[LEData.NumberOfPlanes];
		for( int i = 0; i < LEData.NumberOfPlanes; i++ )
		{
		_parentGOPlanes[i] = new GameObject(LEData.PlaneNames[i]);
		
			if( LEData.PlaneNames[i].Contains("Plane") == false )
		{
			float zPosOffset = LEData.PlaneOffsets[i];
			_parentGOPlanes[i].transform.position = new Vector3(0.0f, 0.0f, zPosOffset);
		}
		else if( LEData.PlaneNames[i].Contains("Plane1") )
		{
				_parentGOPlanes[i].transform.position = new Vector3(0.0f, 0.0f, LEData.PlaneOffsets[i]);
			
		}
			
			// Publishes the roots of the two playing planes on GameFlow.
			if( LEData.PlaneNames[i].Contains("Plane1") )
			    GameFlow.Plane1 = _parentGOPlanes[i];
            if (LEData.PlaneNames[i].Contains("Plane0"))
                GameFlow.Plane0 = _parentGOPlanes[i];

		}
	}
	
	/// <summary>
	/// For each bridge name that has objects in plane 0 of this unit, creates one trigger per
	/// bridge object on each non-template plane whose name contains "Plane". A single bridge
	/// therefore gets a detector on each such plane.
	/// </summary>
	public void AddPlaneSwitchObjects(ScenePosition loadUnit, List<string> nameBridges)
	{
		foreach(string name in nameBridges)
		{
			for( int iPlane = 0; iPlane < LEData.NumberOfPlanes; iPlane++ )
			{
				// Template doesn't need any planeSwitchObjects
				if( iPlane == LEData.TemplatePlaneId )
					continue;
				
				PrefabInfo prefab = _sceneData.LevelData.PrefabLibs.GetPrefabByName(name);
				// Bridge positions are always read from plane 0 data, whichever plane the detector
				// is built for.
				if( _sceneData.LevelData.LoadUnitData[loadUnit.X, loadUnit.Y, LEData.Plane0Id].ContainsKey(name) && LEData.PlaneNames[iPlane].Contains("Plane"))
				{
					int count = 0;
					
					foreach(ObjectInfo objInfo in _sceneData.LevelData.LoadUnitData[loadUnit.X, loadUnit.Y, LEData.Plane0Id][name])
					{
						GameObject planeSwitchObj = new GameObject(typeof(BridgeDetector).ToString(),new Type[]{typeof(BridgeDetector)});
		
						planeSwitchObj.AddComponent(typeof(BoxCollider));
						planeSwitchObj.GetComponent<BoxCollider>().isTrigger = true;
						// The trigger zone comes from AddingInteractionKeyTrigger with no
						// InteractiveObject, marked as a bridge and tied to the bridge's object
						// id.
						AddingInteractionKeyTrigger(planeSwitchObj, null, Convert.ToInt32(objInfo.ObjectId), false, null, true, iPlane);
						
						
						if(_debugging)
							GameFlow.LogWarning("AddPlaneSwitchObjects() plane " +objInfo.ObjectId + " " +iPlane + " " + prefab.Name );
						
						Vector3 position = BridgeInfo.GetPositionForBridgeDetector(objInfo.Position, prefab);

						// The position is taken in the plane root's local space and converted to
						// world before parenting, as for other instances.
						planeSwitchObj.transform.position = _parentGOPlanes[iPlane].transform.TransformPoint(position);
						planeSwitchObj.transform.parent = _parentGOPlanes[iPlane].transform;
						// Links the detector to the bridge object it was built for.
						planeSwitchObj.GetComponent<BridgeDetector>().AssociatedBridgeObjectID = objInfo.ObjectId;
						
						count++;
					}
				}
			}
		}
	}
	
	//****
	public void ChangeSpawnPoint(SpawnPoint spawnPoint)
	{
		// Moves the load origin to the new spawn point and restarts the ring order. When the
		// window around it is not fully built, initial loading is flagged again.
		_levelLoadedFromLU = ComputeLoadUnit(spawnPoint.transform.position);
		
		_loadUnitProcessingCount = -1;
		
		if (! isAlreadyInitialized())
		{
			GameFlow.Manager.LoadingInitialLoadUnits = true;
		}
	}
	
	/// <summary>
	/// Appends load units ring by ring around _levelLoadedFromLU, skipping units already listed or
	/// in the first batch. It recurses until the list plus the first batch would cover the grid.
	/// Ring k visits, for index 0 to k, units k away on one axis and index away on the other, with
	/// all sign combinations; ring 1 gives the four neighbours, then the corners. Clamping repeats
	/// edge units, which are added once.
	/// </summary>
	void CalculateRemainingLoadUnitOrder(List<ScenePosition> _loadUnits1stOrder)
	{
		int reverse = 1;
		int horizontal = 1;
		
		for(int index = 0; index <= _loadUnitProcessingCount; index++)
		{
			for(int dirLine = 0; dirLine < 2; dirLine++) 
			{
				if (dirLine != 0)
				{
					horizontal *= -1;
				}
				for(int direction = 0; direction < 2; direction++) 
				{
					if (direction != 0)
					{
						reverse *= -1;
					}
					ScenePosition upDown;
					upDown.X = _levelLoadedFromLU.X + index * horizontal;
					upDown.Y = _levelLoadedFromLU.Y + _loadUnitProcessingCount * reverse;
					upDown.X = Mathf.Clamp (upDown.X, 0, _sceneData.LevelData.NumberOfLoadUnitsX-1); 
					upDown.Y = Mathf.Clamp (upDown.Y, 0, _sceneData.LevelData.NumberOfLoadUnitsY-1); 
					if (!_loadUnitOrder.Contains(upDown) && !_loadUnits1stOrder.Contains(upDown))
					{
						_loadUnitOrder.Add(upDown);
					}
					
					ScenePosition sideBySide;
					sideBySide.X = _levelLoadedFromLU.X + _loadUnitProcessingCount * reverse;
					sideBySide.Y = _levelLoadedFromLU.Y + index * horizontal;
					sideBySide.X = Mathf.Clamp (sideBySide.X, 0, _sceneData.LevelData.NumberOfLoadUnitsX-1); 
					sideBySide.Y = Mathf.Clamp (sideBySide.Y, 0, _sceneData.LevelData.NumberOfLoadUnitsY-1); 
					if (!_loadUnitOrder.Contains(sideBySide) && !_loadUnits1stOrder.Contains(sideBySide))
					{
						_loadUnitOrder.Add(sideBySide);
					}
				}
			}
		}
		
		// Moves on to the next ring before checking whether the grid is covered.
		_loadUnitProcessingCount++;
		
		if (_loadUnitOrder.Count < _sceneData.LevelData.NumberOfLoadUnitsX * _sceneData.LevelData.NumberOfLoadUnitsY - _loadUnits1stOrder.Count)
		{
			CalculateRemainingLoadUnitOrder(_loadUnits1stOrder);
		}
	}
	
	/// <summary>
	/// Lists every load unit of the grid column by column; a 2 by 2 grid gives (0,0), (0,1), (1,0),
	/// (1,1).
	/// </summary>
	List<ScenePosition> CalculateLoadInitialUnits()
	{
		List<ScenePosition> units = new List<ScenePosition>();
		
		int maxLoadUnitX = _sceneData.LevelData.NumberOfLoadUnitsX;
		int maxLoadUnitY = _sceneData.LevelData.NumberOfLoadUnitsY;
		
		ScenePosition lu;
		for(lu.X = 0; lu.X < maxLoadUnitX; lu.X++)
		{
			for(lu.Y = 0; lu.Y < maxLoadUnitY; lu.Y++)
			{
				units.Add(lu);
			}	
		}
		
		return units;
	}
	
	//****
	void ProcessLoadUnitObjects(List<ScenePosition> loadUnits, SceneBuilderPrefabInstance prefabCurrentlyInstantiating)
	{
		// Builds one downloaded prefab across the given load units, either as real instances or as
		// mesh contributions. Prefabs not in the level's used-prefab dictionary are only logged.
		GameFlow.Log ("ProcessLoadUnitObjects(" + prefabCurrentlyInstantiating.PrefabName + ") IN");
		
		PrefabInfo prefab;
		if (GameFlow.SceneData.LevelData.UsedPrefabsDictionary.TryGetValue(prefabCurrentlyInstantiating.PrefabName, out prefab)	)
		{
			AssetBundleDownload assetBundle = prefabCurrentlyInstantiating.AssetBundleDownload;
			
			// Objects stay as real instances when combining is off, when the prefab has no combine
			// type, when the prefab keeps its objects after combining, or for bridges (which need
			// plane switch triggers). All other objects only contribute meshes.
			if (!_enableMeshCombine || prefab.MeshCombineType == MeshCombinePrefab.MeshcombineType.None || !prefab.DestroyGameObjectAfterMeshCombine  || prefab.PrefabType == PrefabInfo.TypePrefab.Bridge)
			{
				foreach (ScenePosition loadUnit in loadUnits)
				{
					// The unit is marked before its objects are built.
					_loadUnitInstantiated[loadUnit.X, loadUnit.Y] = true;
					InstantiateLoadUnitObjects(loadUnit, prefab, assetBundle);
				}
			}
			else
			{
				ProcessLoadUnitMeshes(loadUnits, prefabCurrentlyInstantiating);
			}
		}
		else
		{
			GameFlow.LogError("ProcessLoadUnitObjects, Prefab does not exist: " + prefabCurrentlyInstantiating.PrefabName);
		}
		GameFlow.Log ("ProcessLoadUnitObjects(" + prefabCurrentlyInstantiating.PrefabName + ") OUT");
	}
	
	void InstantiateLoadUnitObjects(ScenePosition loadUnit, PrefabInfo prefab, AssetBundleDownload assetBundle)
	{
		// Builds the prefab's objects in one load unit on every plane except the template plane,
		// then adds plane switch triggers when the prefab is a bridge.
		List<string> nameBridges = new List<string>();
		
		for (int plane = 0; plane < LEData.NumberOfPlanes; plane++)
		{
			if (plane == LEData.TemplatePlaneId)
				continue;
			// Non-playing planes are skipped when the quality setting turns decoration off.
			if (!GameFlow.QualityInfosSetting.decorationLevel && !_sceneData.LevelData.IsPlayingPlane(plane))
			{
				Debug.LogWarning("Not instancing: "+prefab.Name+" because of quality settings");
				continue;
			}
			else if (_sceneData.LevelData.LoadUnitData[loadUnit.X, loadUnit.Y, plane].ContainsKey(prefab.Name))
			{
				List<ObjectInfo> objectsInPlane = _sceneData.LevelData.LoadUnitData[loadUnit.X, loadUnit.Y, plane][prefab.Name];
				
				InstantiatePrefab(prefab, objectsInPlane, loadUnit, plane, _sceneData.AssetBundleObjects[prefab.Name]);
				
				// Only plane 0 bridges are recorded, matching InstantiatePrefab, which builds
				// bridges only from plane 0.
				if (prefab.PrefabType == PrefabInfo.TypePrefab.Bridge && plane == LEData.Plane0Id)
				{
					nameBridges.Add(prefab.Name);	// for PlaneSwitch instanciation
				}
			}
		}
		if (prefab.PrefabType == PrefabInfo.TypePrefab.Bridge)
		{
			AddPlaneSwitchObjects(loadUnit, nameBridges);
		}
	}

	
	/// <summary>
	/// Scans the ranges of combineType's table in order and returns the MeshesByMaterials whose
	/// range contains loadUnit. It logs and returns null when the type has no table or no range
	/// contains the unit; callers then skip the unit.
	/// </summary>
	private static MeshesByMaterials GetMeshesByMaterialForMeshCombineTypeAndLoadUnit(MeshCombinePrefab.MeshcombineType combineType
	                                                                                  , ScenePosition loadUnit
	                                                                                  , MeshesByMaterialsByCombineType  meshesByMaterialByCombineType)
	{                                      
		
		if (meshesByMaterialByCombineType .ContainsKey (combineType) == false) {
			GameFlow.LogError ("GetMeshesByMaterialForMeshCombineTypeAndLoadUnit() not ContainsKey( " + combineType.ToString () + " )");
			return null;
		}
		
		foreach (KeyValuePair<LoadUnitRange, MeshesByMaterials> key2 in meshesByMaterialByCombineType[combineType]) {
			if (ScenePosition.IsInInterval (loadUnit, key2.Key.LoadUnitMin, key2.Key.LoadUnitMax)) {
				return key2.Value;
			}
		}
		
		GameFlow.LogError ("GetMeshesByMaterialForMeshCombineTypeAndLoadUnit() MeshesByMaterials not found!");
		return null;
	}
	
	/// <summary>
	/// Mesh-only path. Multiple blocks are grouped per asset name and added per load unit.
	/// Standard-like prefabs go through UpdateMeshesByMaterialForCombineType unless they are
	/// house-builder tiles, and other prefab types are ignored here.
	/// </summary>
	void ProcessLoadUnitMeshes(List<ScenePosition> loadUnits, SceneBuilderPrefabInstance prefabCurrentlyInstantiating)
	{
		PrefabInfo prefab;
		if (GameFlow.SceneData.LevelData.UsedPrefabsDictionary.TryGetValue(prefabCurrentlyInstantiating.PrefabName, out prefab)	)
		{
			switch (prefab.PrefabType)
			{
			case PrefabInfo.TypePrefab.MultipleBlocks:
				foreach (ScenePosition loadUnit in loadUnits)
				{
					_loadUnitInstantiated[loadUnit.X, loadUnit.Y] = true;
					
					Dictionary<string, List<ObjectInfo>> dict = GetDictionaryMultipleBlocksInLoadUnit(loadUnit, prefab, _sceneData.LevelData.PrefabLibs.GetGroupingInfos(prefab.Name));
					ProcessMeshMultipleBlocksInLoadUnit(dict, prefab, prefabCurrentlyInstantiating.AssetBundleDownload, loadUnit);
				}
				break;
				
			case PrefabInfo.TypePrefab.Light : 
			case PrefabInfo.TypePrefab.Paralax : 
			case PrefabInfo.TypePrefab.Enemy :
			case PrefabInfo.TypePrefab.House :
			case PrefabInfo.TypePrefab.Standard :
					if (prefab.HouseBuilderType != PrefabHouseBuilder.BuilderType.DrawingTile) //We don't want to processor any houses where we use the house builder, our combine fxn will deal with it
				{
					UpdateMeshesByMaterialForCombineType(prefabCurrentlyInstantiating, loadUnits);
				}
				break;
				
			//not used modules
			case PrefabInfo.TypePrefab.Character :
			case PrefabInfo.TypePrefab.Bridge :
			case PrefabInfo.TypePrefab.Background :
			case PrefabInfo.TypePrefab.SpawnPoint :
			case PrefabInfo.TypePrefab.LeverChain :
			case PrefabInfo.TypePrefab.Dynamic :
			default:
				break;
			}
		}
		else
		{
			GameFlow.LogError("ProcessLoadUnitMeshes, Prefab does not exist: " + prefabCurrentlyInstantiating.PrefabName);
		}
	}
	
	// It's not plain instantiation, it's before optimizmesh so it's not called 'GenericInstanciation'
	// we don't do it for multiple blocks which are treated by block
	void InstantiatePrefab(PrefabInfo prefab, List<ObjectInfo> objs, ScenePosition loadUnit, int plane, AssetBundleDownload assetBundle )
	{
		// Dispatches by prefab type to the matching builder; the types listed last produce
		// nothing.
		switch (prefab.PrefabType)
		{
		case PrefabInfo.TypePrefab.MultipleBlocks : 
			InstantiateMultipleBlocksInLoadUnit(loadUnit, plane, prefab, objs, assetBundle, _parentGOPlanes[plane], _sceneData.LevelData.PrefabLibs.GetGroupingInfos(prefab.Name));
			break;
		
		case PrefabInfo.TypePrefab.Bridge :
			// we want to force plane0 for bridges ONLY
			if (plane == LEData.Plane0Id)
			{
				// Plane 0 bridges are parented to the front plane root, which InitializePlanes
				// sets to plane 0.
				InstantiateMainAssetsForObjectsOfTypeInLoadUnit(loadUnit, plane,  prefab, objs, assetBundle, _parentGOPlanes[_indexFrontPlane]);
			}
			break;
		case PrefabInfo.TypePrefab.Standard : 
		case PrefabInfo.TypePrefab.Light : 
		case PrefabInfo.TypePrefab.Paralax : 
		case PrefabInfo.TypePrefab.Enemy :
		case PrefabInfo.TypePrefab.House :
			if (prefab.HouseBuilderType != PrefabHouseBuilder.BuilderType.DrawingTile) //We don't want to instantiate any houses where we use the house builder, our combine fxn will deal with it
			{
				InstantiateMainAssetsForObjectsOfTypeInLoadUnit(loadUnit, plane,  prefab, objs, assetBundle, _parentGOPlanes[plane]);
			}
			break;
			
		case PrefabInfo.TypePrefab.Background : 
		case PrefabInfo.TypePrefab.SpawnPoint :
		case PrefabInfo.TypePrefab.Dynamic : 
		case PrefabInfo.TypePrefab.LeverChain : 
		case PrefabInfo.TypePrefab.Character :
			//not used for instantiation modules
			break;
		}
	}
	
	/// <summary>
	/// Returns obj's component of type T, adding one first when there is none.
	/// </summary>
	UnityEngine.Component GetComponent<T>(GameObject obj)
	{
		Component component = obj.GetComponent (typeof(T));
		if (component == null) {
			obj.AddComponent (typeof(T));
			component = obj.GetComponent (typeof(T));
		}
		return component;
	}
	
	//****
	void InstantiateMainAssetsForObjectsOfTypeInLoadUnit(ScenePosition loadUnit, int iPlane,  PrefabInfo prefab,
		List<ObjectInfo> objectsInPlane, AssetBundleDownload assetBundle, GameObject parentGOPlane)
	{
		// Instantiates the bundle's main asset once per object. Each instance is registered, given
		// its attributes and placed in the plane root's space, then queued for combining or
		// dependency tracking as needed. If the prefab's quality level is above the current
		// setting, no object of the list is built.
		GameObject objectPrefab = (GameObject)assetBundle.GetMainAsset();
		if( objectPrefab != null )
		{
			// Check if the graphics settings allow them to properly view this accurately
			    PrefabQualitySetting qualitySetting = objectPrefab.GetComponent<PrefabQualitySetting>();
			    if( qualitySetting != null )
				    {
						if( GameFlow.QualityInfosSetting.objectLevel < qualitySetting.objectLevel ) 
						{
							return;
						}
					}
			
			foreach(ObjectInfo objInfo in objectsInPlane)
			{
				Vector3 pos = objInfo.Position;
				string name = prefab.Name + "_" + objInfo.ObjectId;

				// Created at the saved position first; that position is converted into the plane
				// root's space further down.
				GameObject instance = (GameObject)GameObject.Instantiate(objectPrefab, pos,
				                                                         Quaternion.Euler(objInfo.Rotation));

				GameObjectInstancesFromLevel.Add(instance);

				instance.transform.localScale = objInfo.Scale;
				AddingInstantiationObject(instance);
				
				// The first instance registered with an id wins; later ones with the same id are
				// only logged.
				if( !GameFlow.SceneObjects.ContainsKey(objInfo.ObjectId.ToString()) )
					GameFlow.SceneObjects.Add(objInfo.ObjectId.ToString(), instance);
				else
					GameFlow.Log("Two object with same ID " + objInfo.ObjectId.ToString()	+ " " + instance);
				// add this unique identifier to retrieve the object directly in the scene (WARNING: might be wrong here is the object moves)
				instance.name = name;
				AddComponentWithObjectUniqueId(instance, objInfo);
				// ii- Apply attributes
				objInfo.ApplyAttributesToObject(ref instance);
				
				if(parentGOPlane != null)
				{
					// The saved position counts as local to the plane root: with a root at z 5, a
					// saved (3,2,0) ends at world (3,2,5).
					instance.transform.position = parentGOPlane.transform.TransformPoint(instance.transform.position);
					instance.transform.parent = parentGOPlane.transform;
					
					// Kept instances of combining prefabs also add their meshes to the
					// kept-instance table when combining runs.
					if(prefab.MeshCombineType != MeshCombinePrefab.MeshcombineType.None &&
					   _doMeshCombine == true && 
					   prefab.DestroyGameObjectAfterMeshCombine == false)
					{
						UpdateMeshesByMaterialForCombineTypeNotDestroy( instance, prefab, loadUnit);
					}
				}
				
				// Dependencies still loading are tracked until they report done.
				AddPrefabDependenciesLoading(instance);
			} // object count
		}
		else
		{
			LogFacade.debug(LogFacade.Context.SceneBuilder, "Cannot instantiate " + prefab.Name + " Main Asset Not Loaded! ");
		}
	}
	
	//****
	public void AddingInstantiationObject(GameObject instance)
	{
		// Adds the helper colliders an instance's components call for. The InteractiveObject
		// component is destroyed at end of frame, after its values are copied into the trigger.
		if (instance.GetComponent<UnderwaterDetector>() != null)
		{
			AddingWaterFXCollider(instance);
		}
		
		InteractiveObject interactiveObject = instance.GetComponent<InteractiveObject>();
		if(interactiveObject != null)
		{
			AddingInteractionKeyTrigger(instance, interactiveObject, -1, interactiveObject.InspectorInteractive, interactiveObject.AttachTo, false, 0);
		}
		GameObject.Destroy(interactiveObject);
	}
	
	//****
	private static void AddingInteractionKeyTrigger(GameObject instance, InteractiveObject interactiveObject, int interactionWithId, bool inspectionTrigger, Transform attachTo, bool isBridge, int planeId)
	{
		// Works in one of two ways. With an InteractiveObject that uses its own collision, the
		// trigger component goes on the instance itself. Otherwise a child InteractionZone object
		// with its own box trigger is created. An interactionWithId of -1 leaves the trigger's id
		// unset.
		if (interactiveObject != null && interactiveObject.UseObjectCollision == true)
		{
			InteractionKeyTrigger keyInteract = (InteractionKeyTrigger)instance.AddComponent(typeof(InteractionKeyTrigger));
			keyInteract.InteractionTriggerInspector = inspectionTrigger;
			keyInteract.AttachTo = attachTo;
			keyInteract.UsingObjectCollision = true;
			keyInteract.KeyInteractionOffsetX = interactiveObject.KeyInteractionOffsetX;
			keyInteract.KeyInteractionOffsetY = interactiveObject.KeyInteractionOffsetY;
			keyInteract.LocalInteraction = interactiveObject.LocalInteraction;
			if (interactionWithId != -1)
				keyInteract.InteractionWithId = interactionWithId.ToString();
		}
		else
		{
			GameObject keyTriggerObj = new GameObject("InteractionZone_" + instance.name);
			
			// Layer 2 is Unity's built-in Ignore Raycast layer.
			keyTriggerObj.layer = 2;
			if (keyTriggerObj != null)
			{
				BoxCollider keyTriggerCollider = (BoxCollider)keyTriggerObj.AddComponent(typeof(BoxCollider));
				keyTriggerCollider.transform.parent = instance.transform;
				if (keyTriggerCollider != null)
				{
					keyTriggerCollider.isTrigger = true;
					keyTriggerCollider.transform.position = instance.transform.position;
					BoxCollider instBox = instance.GetComponent<BoxCollider>();
					if (instBox != null)
					{
						// Objects turned between 170 and 190 degrees around Y get the box center
						// mirrored on X.
						if (instance.transform.rotation.eulerAngles.y > 170 && instance.transform.rotation.eulerAngles.y < 190)
						{
							keyTriggerCollider.center = new Vector3(instBox.center.x * -1, instBox.center.y, keyTriggerCollider.center.z);
						}
						else
						{
							keyTriggerCollider.center = new Vector3(instBox.center.x, instBox.center.y, keyTriggerCollider.center.z);
						}
					}
					
					Vector3 size = Vector3.zero;
					if (interactiveObject != null)
					{
						// When either radius exceeds 1, both are raised to at least 1 and doubled,
						// so radii of 1.5 and 0.5 give a 3 by 2 trigger. Otherwise the instance's
						// box size is used, or zero without a box. Depth is always 5, and the
						// center moves 2 back on Z.
						if (interactiveObject.KeyInteractionTriggerRadiusX > 1.0f || interactiveObject.KeyInteractionTriggerRadiusY > 1.0f)
						{
							interactiveObject.KeyInteractionTriggerRadiusX = Mathf.Max(interactiveObject.KeyInteractionTriggerRadiusX, 1.0f);
							interactiveObject.KeyInteractionTriggerRadiusY = Mathf.Max(interactiveObject.KeyInteractionTriggerRadiusY, 1.0f);
							size.x = interactiveObject.KeyInteractionTriggerRadiusX*2f;
							size.y = interactiveObject.KeyInteractionTriggerRadiusY*2f;
						}
						else if (instBox != null)
						{
							size.x = instBox.size.x;
							size.y = instBox.size.y;
						}
					}
					else if (instBox != null)
					{
						size.x = instBox.size.x;
						size.y = instBox.size.y;
					}
					size.z = 5f;
					keyTriggerCollider.size = size;
					keyTriggerCollider.center = new Vector3(keyTriggerCollider.center.x, keyTriggerCollider.center.y, keyTriggerCollider.center.z - 2);
				}
				
				InteractionKeyTrigger keyInteract = (InteractionKeyTrigger)keyTriggerObj.AddComponent(typeof(InteractionKeyTrigger));
				// Bridge detectors flag the trigger as a bridge interaction.
				if (isBridge)
				{
					keyInteract.BridgeInteraction = isBridge;
				}
				if (interactiveObject != null)
				{
					keyInteract.KeyInteractionOffsetX = interactiveObject.KeyInteractionOffsetX;
					keyInteract.KeyInteractionOffsetY = interactiveObject.KeyInteractionOffsetY;
				}
				keyInteract.InteractionTriggerInspector = inspectionTrigger;
				keyInteract.AttachTo = attachTo;
				if (interactionWithId != -1)
					keyInteract.InteractionWithId = interactionWithId.ToString();
			}
		}
	}
	
	//****
	private static void AddingWaterFXCollider(GameObject instance)
	{
		// For an instance with a BoxCollider, adds a thin trigger child on layer 4, Unity's
		// built-in Water layer, along the box's top. A box centered at (0,0,0) with size (2,1,1)
		// gives a trigger centered at (2,0.6,0) with size (2,0.2,4).
		BoxCollider instBox = instance.GetComponent<BoxCollider>();
		if (instBox != null)
		{
			GameObject waterDetectorObj = new GameObject("ColliderFX_" + instance.name);
			if (waterDetectorObj != null)
			{
				BoxCollider waterDetectorCollider = (BoxCollider)waterDetectorObj.AddComponent(typeof(BoxCollider));
				waterDetectorObj.transform.parent = instance.transform;
				waterDetectorObj.transform.position = instance.transform.position;
				waterDetectorObj.layer = 4;
				if (waterDetectorCollider != null)
				{
					waterDetectorCollider.isTrigger = true;
					//Bump a littttle upward
					waterDetectorCollider.center = new Vector3(instBox.center.x + instBox.size.x, instBox.center.y + instBox.size.y/2.0f + 0.1f, instBox.center.z);
					waterDetectorCollider.size = new Vector3(instBox.size.x, 0.2f, 4f);
				}
			}
		}
	}
	
	//****
	private void InstantiateMultipleBlocksInLoadUnit(ScenePosition loadUnit, int iPlane, PrefabInfo prefab,
		List<ObjectInfo> blocksInPlane, AssetBundleDownload assetBundleDownload, 
		GameObject parentGOPlane, Dictionary<string, List<MultipleBlocksGroupingTypes.GroupingInfo>> groupingInfos)
	{
		// Creates one drawing object per block under a Drawing parent of the plane root, choosing
		// the asset variant from the block's neighbour code. Blocks on the plane named Unity
		// always use the root variant at their saved position, and each gets a unit box collider.
		if( blocksInPlane != null && blocksInPlane.Count > 0 )
		{
			GameObject drawingParent = MultipleBlocks.SetParentObjects(parentGOPlane, prefab.Name, "Drawing");  //MultipleBlocks

			GameObject instance = null;

			foreach(ObjectInfo block in blocksInPlane)
			{		
				if (parentGOPlane.name == "Unity")
				{
					// root hex code = 0xFFFF
					instance = InstantiateSingleBlockDrawing(prefab.ObjectRootName + "FFFF", block.Position, assetBundleDownload, drawingParent);
					
					// Only for the unity plane
					GameObject coll = new GameObject("Collider");
					if(coll!=null)
					{
						// The collider covers one cell: size 1 with center 0.5, so a block at
						// (4,2) gets a box from (4,2) to (5,3), shifted by the offset. Prefabs
						// that are not solid also get an UnderwaterDetector.
						BoxCollider collBox = (BoxCollider)coll.AddComponent(typeof(BoxCollider));
						if (!prefab.SolidObject)
							coll.AddComponent(typeof(UnderwaterDetector));
						Vector3 offset = prefab.OffsetInstantiation;
						offset.z = 0;
						coll.transform.parent = drawingParent.transform;
						coll.transform.position = drawingParent.transform.TransformPoint(coll.transform.position);
						// This world position replaces the one computed just above, and only the X
						// and Y of the prefab offset are used.
						coll.transform.position = block.Position + offset;
						coll.layer = MultipleBlocks.LayerCollider;
						if(collBox != null)
						{
							Vector3 size = new Vector3(1, 1, 1);
							collBox.center = size * 0.5f;
							collBox.size = size;
						}
					}
				} 
				else if( block.NeighborHexCode == string.Empty )
				{
					// root hex code = 0xFFFF
					block.UpdatePositionInGrid();
					// Blocks with no neighbour code use the root variant at their grid cell.
					instance = InstantiateSingleBlockDrawing(prefab.ObjectRootName + "FFFF", block.PositionInGrid.X, block.PositionInGrid.Y, assetBundleDownload, drawingParent);
				}
				else if( ! block.SkipBecauseNeighborGrouping )
				{
					//now get the PositionInGrid
					string prefabSuffix = string.Empty;
					// A missing grouping table or index leaves the suffix empty; the exception is
					// swallowed.
					try {
						if (groupingInfos != null && groupingInfos.ContainsKey(block.NeighborHexCode) )
						{
							prefabSuffix = groupingInfos[block.NeighborHexCode][block.NeighborGroupingIndex].PrefabSuffix;
						}
					}
					catch (Exception) {}

					// The asset name is the root name plus the converted neighbour code plus any
					// grouping suffix.
					string assetName = prefab.ObjectRootName + MultipleBlocksGroupingTypes.ConvertToFFFFcode(block.NeighborHexCode) + prefabSuffix;
					block.UpdatePositionInGrid();

					instance = InstantiateSingleBlockDrawing(assetName, block.PositionInGrid.X, block.PositionInGrid.Y, assetBundleDownload, drawingParent);
				}

				// Finally instantiate mesh
				if( _doMeshCombine && instance != null)
				{
					if(prefab.MeshCombineType != MeshCombinePrefab.MeshcombineType.None &&  prefab.DestroyGameObjectAfterMeshCombine == false)
					{
						UpdateMeshesByMaterialForCombineTypeNotDestroy( instance,  prefab, loadUnit);
					}
				}
			} // block assets
		}
	}
	
	//****
	private Dictionary<string, List<ObjectInfo>> GetDictionaryMultipleBlocksInLoadUnit(ScenePosition loadUnit,
		PrefabInfo prefab, Dictionary<string, List<MultipleBlocksGroupingTypes.GroupingInfo>> groupingInfos)
	{
		// Groups the prefab's blocks in one load unit, across all planes except the template, by
		// the asset name each block needs. It stores each block's display position in
		// PositionInstantiate: Unity plane blocks keep their saved position, and grid blocks use
		// their grid cell with the plane's z offset. Blocks skipped for neighbour grouping get no
		// name and are left out.
		Dictionary<string, List<ObjectInfo>> dict = new Dictionary<string, List<ObjectInfo>>();
		
		for(int iPlane = 0; iPlane < LEData.NumberOfPlanes; iPlane++)
		{
			float zoffset = LEData.PlaneOffsets[iPlane];
			
			if (iPlane == LEData.TemplatePlaneId)
				continue;
				
			if (_sceneData.LevelData.LoadUnitData[loadUnit.X, loadUnit.Y, iPlane].ContainsKey(prefab.Name))
			{
				List<ObjectInfo> blocksInPlane = _sceneData.LevelData.LoadUnitData[loadUnit.X, loadUnit.Y, iPlane][prefab.Name];
				foreach(ObjectInfo block in blocksInPlane)
				{
					string assetName = "";
					
					// ROOT Special case FFFF
					if (iPlane == LEData.UnityPlaneId)
					{
						assetName = prefab.ObjectRootName + "FFFF";
						block.PositionInstantiate = block.Position;
					}
					else if( block.NeighborHexCode == string.Empty )
					{
						assetName = prefab.ObjectRootName + "FFFF";
						block.UpdatePositionInGrid();
						block.PositionInstantiate = new Vector3(block.PositionInGrid.X, block.PositionInGrid.Y, zoffset);
					}
					else if( ! block.SkipBecauseNeighborGrouping )
					{
						string prefabSuffix = string.Empty;
						try {
							if (groupingInfos != null	&&
							    groupingInfos.ContainsKey(block.NeighborHexCode)				)
							{
								prefabSuffix = groupingInfos[block.NeighborHexCode][block.NeighborGroupingIndex].PrefabSuffix;
							}
						}
						catch (Exception) {}
						
						assetName = prefab.ObjectRootName + MultipleBlocksGroupingTypes.ConvertToFFFFcode(block.NeighborHexCode) + prefabSuffix;
						block.UpdatePositionInGrid();
						block.PositionInstantiate = new Vector3(block.PositionInGrid.X, block.PositionInGrid.Y, zoffset);
					}
					if (assetName != "")
					{
						
						if( ! dict.ContainsKey(assetName) )
						{
							dict[assetName] = new List<ObjectInfo>();
						}
						
						dict[assetName].Add(block);
					}
				} // block assets
			}
		}
		return dict;
	}
	
	/// <summary>
	/// Mesh-only path for a standard-like prefab. It makes a source instance into the shared cache,
	/// then for each load unit adds the unit's object positions to the table for the prefab's
	/// combine type and range. If the quality level excludes the prefab, it returns before any unit
	/// is marked instantiated. Any exception is logged and ends the work for this prefab.
	/// </summary>
	void UpdateMeshesByMaterialForCombineType(SceneBuilderPrefabInstance prefabCurrentlyInstantiating, List<ScenePosition> loadUnits)
	{
		try{
			
			
			// Names containing "spike", in any case, are logged as a warning.
			if (prefabCurrentlyInstantiating.PrefabName.ToLower().Contains("spike")) {
				GameFlow.LogWarning("UpdateMeshesByMaterialForCombineType" +prefabCurrentlyInstantiating.PrefabName);
				
			}
			
			
			GameObject objectPrefab = (GameObject)prefabCurrentlyInstantiating.AssetBundleDownload.GetMainAsset();
			if( objectPrefab != null ) {
				// Use quality settings to speed up performance
				PrefabQualitySetting qualitySetting = objectPrefab.GetComponent<PrefabQualitySetting>();
				if( qualitySetting != null )
				{
					if( GameFlow.QualityInfosSetting.objectLevel < qualitySetting.objectLevel )
					{
						return;
					}
					
				}
			}
			
			prefabCurrentlyInstantiating.InstatiateBundleMainAsset(_instancesFromBundle);
			   
			PrefabInfo prefab;
			if(GameFlow.SceneData.LevelData.UsedPrefabsDictionary.TryGetValue(prefabCurrentlyInstantiating.PrefabName, out prefab))
			{
				foreach(ScenePosition loadUnit in loadUnits)
				{
					
					_loadUnitInstantiated[loadUnit.X, loadUnit.Y] = true;
					
					List<ObjectInfo> objInfoLst = _sceneData.LevelData.GetAllObjInfosOfPrefabTypeInLoadUnit(prefab, loadUnit);
					
					// Units with no objects of this prefab add nothing.
					if(objInfoLst.Count>0)
					{
						MeshesByMaterials meshesByMaterial = GetMeshesByMaterialForMeshCombineTypeAndLoadUnit(prefab.MeshCombineType, loadUnit, _meshesByMaterialByCombineType);
						if(meshesByMaterial != null)
						{
							// A failure for one unit is logged, and the loop goes on with the next
							// unit.
							try{
							meshesByMaterial.AddForListObjectPositions (prefabCurrentlyInstantiating, objInfoLst);
							} catch (System.Exception ex) {
								Debug.LogError("UpdateMeshesByMaterialForCombineType(), error with prefab:" + prefabCurrentlyInstantiating.PrefabName);
								Debug.LogError(ex.StackTrace);
							}
						}
					}
				}
			}
			else
			{
				Debug.LogError("UpdateMeshesByMaterialForCombineType, prefab does not exist:" + prefabCurrentlyInstantiating.PrefabName);
			}
		}
		catch(System.Exception ex)
		{
			Debug.LogError("UpdateMeshesByMaterialForCombineType(), error with prefab:" + prefabCurrentlyInstantiating.PrefabName);
			Debug.LogError(ex.StackTrace);
		}
	}

	/// <summary>
	/// Adds the meshes of a kept instance to the kept-instance table for its combine type and load
	/// unit, with an identity matrix, so no extra transform is applied here.
	/// </summary>
	void UpdateMeshesByMaterialForCombineTypeNotDestroy(GameObject instance,
	                                                    PrefabInfo prefab,
	                                                    ScenePosition loadUnit)
	{
		if (instance != null)
		{
			MeshesByMaterials meshesByMaterial = null;
			
			meshesByMaterial = GetMeshesByMaterialForMeshCombineTypeAndLoadUnit(prefab.MeshCombineType, loadUnit, _meshesByMaterialByCombineTypeNOTDestroy);
			
			//*** Add formatted entries
			if (meshesByMaterial != null)
			{
				MeshesByMaterials meshes = MeshesByMaterials.FromOneInstance(instance, true);
				
				meshesByMaterial.Add(meshes, Matrix4x4.identity,null);
			}
		}
	}
	
	/// <summary>
	/// For each asset name, reuses or creates one source instance keyed by prefab name and asset
	/// name, shared across load units. It then adds a mesh reference for every block position in
	/// the list to the unit's table entry. A missing asset is logged and its blocks are skipped.
	/// </summary>
	void ProcessMeshMultipleBlocksInLoadUnit(Dictionary<string, List<ObjectInfo>> dict, PrefabInfo prefab, AssetBundleDownload assetBundleDownload, ScenePosition loadUnit )
	{
		foreach(KeyValuePair<string, List<ObjectInfo>> kv in dict)
		{
			string assetName = kv.Key;
			string keyInBundlesDict = prefab.Name + "_" + assetName;
			GameObject instance = null;
			if(_instancesFromBundle.ContainsKey(keyInBundlesDict))
			{
				instance = _instancesFromBundle[keyInBundlesDict];
			}
			else
			{
				// Instantiate mesh from AssetBundle or AssetBundleMesh
				
				GameObject blockAsset = (GameObject)assetBundleDownload.GetObject(assetName);
				if (blockAsset != null)
				{
					instance = (GameObject)GameObject.Instantiate(blockAsset);
					// Source instances are tracked for cleanup too;
					// CombineMeshGameObjectsCANbeDestroyed destroys them after combining.
					GameObjectInstancesFromLevel.Add(instance);
					
					_instancesFromBundle[keyInBundlesDict] = instance;
				}
				else
				{
					Debug.LogError("Cannot instantiate:" + assetName + " Main Asset null");
				}
			}
			if (instance != null)
			{
			MeshesByMaterials tmpMeshesFromBundle = MeshesByMaterials.FromOneInstance(instance, false);
			if( kv.Value.Count > 0 )
			{
				MeshesByMaterials meshesByMaterial = GetMeshesByMaterialForMeshCombineTypeAndLoadUnit(prefab.MeshCombineType
                                                                               , loadUnit, _meshesByMaterialByCombineType);
																		  
				// Step 2: store only mesh references corresponding to a normal prefab instantiation
				if (meshesByMaterial != null)
					meshesByMaterial.AddForListMultipleBlockPositions(instance, tmpMeshesFromBundle, prefab, kv.Value);
			}
			}
		}
	}
	
	//****
	GameObject InstantiateSingleBlockDrawing(string blockName, Vector3 pos, AssetBundleDownload assetBundleDownload)
	{
		// Instantiates the named block asset at pos in world space, with the asset's rotation and
		// unit scale. Names containing either of two fixed substrings move 0.5 back on Z, and all
		// others are turned 180 degrees around Y. Returns null after logging when the asset is
		// missing or an exception occurs.
		try
		{
			GameObject blockAssetSource = (GameObject)assetBundleDownload.GetObject(blockName);
			if(blockAssetSource != null)
			{
				Vector3 position = pos;
				GameObject blockObject = (GameObject)GameObject.Instantiate(blockAssetSource, position, 
				                                                            blockAssetSource.transform.rotation);
				GameObjectInstancesFromLevel.Add(blockObject);

				blockObject.transform.localScale = new Vector3(1f, 1f, 1f);
				if (blockName.Contains("MQLEStone") || blockName.Contains("MQLERocks"))
				{
						blockObject.transform.position = new Vector3(blockObject.transform.position.x, 
					         blockObject.transform.position.y, 
					         blockObject.transform.position.z - .5f);
				}
				else
				{
					blockObject.transform.rotation = Quaternion.Euler(new Vector3(0, 180, 0));
				}

				return blockObject;
			}
			else
			{
				Debug.LogError("InstantiateSingleBlockDrawing: assetBundleDownload.GetObject(" + blockName+") FAILED");
			}
			
		}
		catch( System.Exception e )
		{
			Debug.LogError("SceneBuilder.InstantiateSingleBlockDrawing: " + e.ToString() );
		}
		return null;
	} 
	
	//****
	GameObject InstantiateSingleBlockDrawing(string blockName, int indexPosX, int indexPosY, 
	                                         AssetBundleDownload assetBundleDownload, 
	                                         GameObject parentGO)
	{
		// Grid cells map to whole-unit X and Y at z 0 in the parent's space.
		return InstantiateSingleBlockDrawing(blockName, 
		                                     new Vector3(indexPosX, indexPosY, 0), 
		                                     assetBundleDownload, 
		                                     parentGO);
	}  
	
	//****
	GameObject InstantiateSingleBlockDrawing(string blockName, Vector3 pos, 
	                                         AssetBundleDownload assetBundleDownload, 
	                                         GameObject parentGO)
	{
		// Like the overload above, but pos counts as local to parentGO: the instance is parented
		// first, then its position is converted with TransformPoint.
		try
		{
			GameObject blockAssetSource = (GameObject)assetBundleDownload.GetObject(blockName);
			if(blockAssetSource != null)
			{
				Vector3 position = pos;
				GameObject blockObject = (GameObject)GameObject.Instantiate(blockAssetSource, position, 
				                                                            blockAssetSource.transform.rotation);
				GameObjectInstancesFromLevel.Add(blockObject);

				blockObject.transform.parent = parentGO.transform;
				blockObject.transform.position = parentGO.transform.TransformPoint(blockObject.transform.position);
				blockObject.transform.localScale = new Vector3(1f, 1f, 1f);
				if (blockName.Contains("MQLEStone") || blockName.Contains("MQLERocks"))
				{
					blockObject.transform.position = new Vector3(blockObject.transform.position.x, 
					                                             blockObject.transform.position.y, 
					                                             blockObject.transform.position.z - .5f);
				}
				else
				{
					blockObject.transform.rotation = Quaternion.Euler(new Vector3(0, 180, 0));
				}
				
				return blockObject;
			}
			else
			{
				Debug.LogError("InstantiateSingleBlockDrawing: assetBundleDownload.GetObject(" + blockName+") FAILED");
			}
			
		}
		catch( System.Exception e )
		{
			Debug.LogError("SceneBuilder.InstantiateSingleBlockDrawing: " + e.ToString() );
		}
		return null;
	}  

	/// <summary>
	/// Adds an ObjectUniqueId holding the level object id as a string, so the instance can be found
	/// by its level id.
	/// </summary>
	private void AddComponentWithObjectUniqueId( GameObject gobj, ObjectInfo objInfo)
	{
		ObjectUniqueId objUnqId = (ObjectUniqueId) gobj.AddComponent(typeof(ObjectUniqueId));
		objUnqId.ObjectId = objInfo.ObjectId.ToString();
	}

	//****
	IEnumerator InstantiateDynamicAsset(List<string> aditionnalAssets)
	{
		// Downloads the given bundles together with a fixed set of assets every level needs,
		// including the spawn point. It waits until the batch registered under this method's name
		// has finished, and instantiates nothing.
		List<string> objList = new List<string>();
		if (aditionnalAssets != null)
		{
			objList.AddRange (aditionnalAssets);
		}
		
		objList.Add("COL_PRJ_DamageProjectile");
		objList.Add("DamageSELV1");
		objList.Add("FrozenSELV1");
		objList.Add("ToxicSELV1");
		objList.Add("StunSELV1");
		objList.Add("SlowingSELV1");
		objList.Add("Spawn point");
		
		foreach (var dynamicAsset in objList)
		{
			LogFacade.debug(LogFacade.Context.SceneBuilder, ">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> Dynamic Asset : " + dynamicAsset);
		}
		
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(null, null, objList, false);

		// The wait below is tied to this registration key, so registration must happen before
		// waiting.
		GameFlow.SceneData.AssetBundleDownloadManager.RegisterForBatchOfDownloadsFinished("SceneBuilder.InstantiateDynamicAsset", null, objList);
		
		yield return StartCoroutine (GameFlow.SceneData.AssetBundleDownloadManager.WaitForDownloadToFinish("SceneBuilder.InstantiateDynamicAsset"));
	}
	
	//****
	IEnumerator InstantiateMainAsset(PrefabInfo prefab)
	{
		// Downloads one prefab's bundle, waits for it, and instantiates its main asset at the
		// prefab's offset with no rotation. Start runs these one at a time, so the shared wait key
		// never has two batches pending.
		List<string> prefabNames = new List<string>();
		prefabNames.Add(prefab.Name);
		
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(null, null, prefabNames, false);
		GameFlow.SceneData.AssetBundleDownloadManager.RegisterForBatchOfDownloadsFinished("SceneBuilder.InstantiateMainAsset", null, prefabNames);
		
		yield return StartCoroutine (GameFlow.SceneData.AssetBundleDownloadManager.WaitForDownloadToFinish("SceneBuilder.InstantiateMainAsset"));
		
		GameObject objectPrefab = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(prefab.Name);
		if( objectPrefab != null )
		{
			GameObject instance = (GameObject)GameObject.Instantiate(objectPrefab, prefab.OffsetInstantiation, Quaternion.identity);
			GameObjectInstancesFromLevel.Add(instance);
			instance.name = prefab.Name;
		}
		else
		{
			Debug.LogError("Cannot instantiate:" + prefab.Name + " Main Asset null");
		}
	}
	
	//****
	private void GenericInstantiationCB(GameObject aInstance, object aArgs)
	{
	}
	
	//****
	private void InstantiateSpawnPoints(List<SelectedObject> spawnPoints)
	{
		// Instantiates one spawn point per spawn object from the bundle loaded by
		// InstantiateDynamicAsset, with z forced to the offset of the object's plane. Each is
		// registered by id like other instances.
		PrefabInfo prefab = _sceneData.LevelData.PrefabLibs.GetPrefab(PrefabInfo.TypePrefab.SpawnPoint);
		
		GameObject objectPrefab = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(prefab.Name);
		if( objectPrefab != null )
		{
			foreach(SelectedObject spawnPoint in spawnPoints)
			{
				// Prefab instantiate
				GameObject instance = (GameObject)GameObject.Instantiate(objectPrefab, 
				                                                         spawnPoint.Obj.Position + prefab.OffsetInstantiation, 
				                                                         Quaternion.identity);
				GameObjectInstancesFromLevel.Add(instance);
				instance.transform.position = new Vector3(instance.transform.position.x, 
				                                          instance.transform.position.y, 
				                                          LEData.PlaneOffsets[spawnPoint.PlaneID]);
				// The name is the prefab name followed directly by the id, with no separator.
				instance.name = prefab.Name + spawnPoint.Obj.ObjectId;
				
				AddComponentWithObjectUniqueId(instance, spawnPoint.Obj);
				// ii- Apply attributes
				spawnPoint.Obj.ApplyAttributesToObject(ref instance);
				
				if( !GameFlow.SceneObjects.ContainsKey(spawnPoint.Obj.ObjectId.ToString()) )
					GameFlow.SceneObjects.Add(spawnPoint.Obj.ObjectId.ToString(), instance);
				else
					GameFlow.Log("Two object with same ID " + spawnPoint.Obj.ObjectId.ToString() 
					             + " " + instance);
			}
		}
		else
		{
			Debug.LogError("Spawn point prefab was not downloaded before call to InstantiateSpawnPoints! it should have been!");
		}
	}
	
	/// <summary>
	/// Maps a world position to a load unit one level screen wide, shifted by half a screen so the
	/// level minimum sits mid-unit 0. If a screen were 20 wide with MinX 0, x = 25 gives
	/// floor(35/20) = 1, while x = -30 gives -1, clamped to 0. Results are always clamped to the
	/// grid.
	/// </summary>
	ScenePosition ComputeLoadUnit(Vector3 position)
	{
		ScenePosition loadUnit;
		loadUnit.X = (int)Mathf.Floor((position.x - _sceneData.LevelData.MinX + LEData.LevelScreenSizeX/2f) / LEData.LevelScreenSizeX);
		loadUnit.Y = (int)Mathf.Floor((position.y - _sceneData.LevelData.MinY + LEData.LevelScreenSizeY/2f) / LEData.LevelScreenSizeY);
		
		loadUnit.X = Mathf.Clamp(loadUnit.X, 0, _sceneData.LevelData.NumberOfLoadUnitsX-1);
		loadUnit.Y = Mathf.Clamp(loadUnit.Y, 0, _sceneData.LevelData.NumberOfLoadUnitsY-1);
		
		return loadUnit;
	}
	
	/// <summary>
	/// Returns true only if every unit in a 33 by 33 block ending at _levelLoadedFromLU is marked
	/// instantiated. Offsets run from 0 to 32, downward and leftward only, and are clamped, so near
	/// the low edges many checks land on row or column 0.
	/// </summary>
	bool isAlreadyInitialized()
	{
		int size = _loadingSize * 2 + 1;
		
		for(int i = 0 ; i < size * size ; i++)
		{
			ScenePosition lu;
			lu.X = _levelLoadedFromLU.X - (i % size);
			lu.Y = _levelLoadedFromLU.Y - (i / size);
			
			lu.X = Mathf.Clamp (lu.X, 0, _sceneData.LevelData.NumberOfLoadUnitsX-1); 
			lu.Y = Mathf.Clamp (lu.Y, 0, _sceneData.LevelData.NumberOfLoadUnitsY-1); 
			
			if (! _loadUnitInstantiated[lu.X, lu.Y])
				return false;
		}
		return true;
	}
	
	/// <summary>
	/// Returns false at the first unit not yet instantiated. If all units are, it clears
	/// _loadingLevel, so Update stops moving the load origin, and returns true.
	/// </summary>
	bool isEverythingLoaded()
	{
		bool element;
		
		foreach(bool unit in _loadUnitInstantiated)
		{
			element = unit;
			if (!element)
			{
				return false;
			}
		}
		_loadingLevel = false;
		return true;
	}
	
	void OnApplicationQuit()
	{
		ClearData();
	}
	/// <summary>
	/// Empties the GameFlow registries of scene objects, spawned objects, projectors, zip lines,
	/// portals and NPCs; used at level cleanup and on quit.
	/// </summary>
	void ClearData()
	{
		
		GameFlow.SceneObjects.Clear();
		GameFlow.SpawnedObjects.Clear();
		GameFlow.Projectors.Clear();
		GameFlow.ZipLines.Clear();
		GameFlow.PortalObjects.Clear();
		GameFlow.NPCList.Clear();
	}
	/// <summary>
	/// Dependencies of instances that are still loading. An entry leaves when it raises
	/// OnDependenciesLoaded, or when IsPrefabDependenciesLoading finds it null or done.
	/// </summary>
	List<IPrefabDependencies> _prefabDependenciesLoading = new List<IPrefabDependencies>();
	public void AddPrefabDependenciesLoading(GameObject instance)
	{
		// Subscribes to each dependency's done event before tracking it.
		List<IPrefabDependencies> list = AssetBundleDownloadManager.GetIPrefabDependencies(instance);
		foreach (IPrefabDependencies dep in list)
		{
			dep.OnDependenciesLoaded += OnPrefabDependenciesLoaded;
			_prefabDependenciesLoading.Add(dep);
		}
	}
	public void OnPrefabDependenciesLoaded(IPrefabDependencies dependencies)
	{
		_prefabDependenciesLoading.Remove(dependencies);
	}
	/// <summary>
	/// Prunes null and no-longer-waiting entries in place, then returns whether any remain. After a
	/// removal the index is not advanced, because the next entry has moved into this slot.
	/// </summary>
	public bool IsPrefabDependenciesLoading()
	{
		if (_prefabDependenciesLoading.Count == 0)
			return false;
		
		int i = 0;
		while (i < _prefabDependenciesLoading.Count)
		{
			if (_prefabDependenciesLoading[i] == null ||
			    _prefabDependenciesLoading[i].IsWaiting() == false)
			{
				if (_prefabDependenciesLoading[i] == null)
				{
					Debug.LogWarning("_prefabDependenciesLoading[" + i + "] == null");
				}
				_prefabDependenciesLoading.RemoveAt(i);
				continue;
			}
			i++;
		}
		return(_prefabDependenciesLoading.Count != 0);
	}

}
