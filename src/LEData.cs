using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using StreamWriter = System.IO.StreamWriter;
using FileStream = System.IO.FileStream;
using FileMode = System.IO.FileMode;
using FileAccess = System.IO.FileAccess;
using FileShare = System.IO.FileShare;
using Encoding = System.Text.Encoding;
using UTF8Encoding = System.Text.UTF8Encoding;
using System.Globalization;


public class LEData
{
    /// <summary>
    /// This is the most colliders a level can hold. SaveXml refuses to write a level above it.
    /// </summary>
    public const int LevelNumColliderLimit = 2048;
    public bool IsUserLevel;
#region private attributes
	/// <summary>
	/// These are the supported file versions, with the newest last. LatestXmlVersion reads the last
	/// entry, and a file with any version not listed here is not loaded.
	/// </summary>
	private static string[] XmlVersions = new string[] {"1.02"};
    private bool _activateLogLoadSave = false;
    private string _readXmlVersion = XmlVersions[0];
    private float _minX = 0;
    private float _minY = 0;
#endregion
	
	private static bool debugDrawBox3d = false;
	private static bool _debugging = false;
    /// <summary>
    /// An object counts as lying on a plane when its z is within this distance of the plane's
    /// offset, as used by SortAllObjectsOfTypeInAllPlanes.
    /// </summary>
    public static float PlaneTolerance = 2.1f;
    private int _numberOfLoadUnitsX = 16; //number of load units X direction
    private int _numberOfLoadUnitsY = 16; //number of load units Y direction
    public ulong NextObjectId = 1;

	/// <summary>
	/// This is the size of one load unit in world units. A position becomes a unit index by
	/// dividing the position minus the origin by these values.
	/// </summary>
	public static int LevelScreenSizeX = 20;
	public static int LevelScreenSizeY = 14;
	
	private static string _groupedTerrainCubesColliderNodeName = "MultipleBlocks";
	
    //planes index in LoadUnitData[,,index]
	private static int _numberOfPlanes = 7;
	/// <summary>
	/// These indices must agree with the names built in SetPlanesInfo: index 1 is "Plane0", 3 is
	/// "Plane1", 5 is "Unity" and 6 is "TemplatePlane".
	/// </summary>
	private static int _plane0Id = 1;
	private static int _plane1Id = 3;
	private static int _unityPlaneId = 5;
	private static int _templatePlaneID = 6;


	public static string LatestXmlVersion
	{
    	get {
            return XmlVersions[XmlVersions.Length-1];
		}
	}
	
	public string ReadXmlVersion
	{
    	get {
    		return _readXmlVersion;
		}
	}
	
	
	public float MinX
	{
    	get {
    		return _minX;
		}
	}
	// as for minX but for Y
	public float MinY
	{	get {
    		return _minY;
		}
	}
	
	public void DebugLogTerrainColliderGroupsByPlane()
	{
		for (int iPlane = 0; iPlane < NumberOfPlanes; iPlane++)
		{           
			if (!IsPlayingPlane(iPlane)) {
				//no colliders for this type of plane
				continue;
			}
			LogFacade.debug(LogFacade.Context.LEData, "=== CollidersByMultipleBlockByPlane["+iPlane+"] ===");
			foreach (KeyValuePair<string, List<Collider2D>> pair in CollidersByMultipleBlockByPlane[iPlane])
			{
            	LogFacade.debug(LogFacade.Context.LEData, pair.Key + ": " + pair.Value.Count + " Colliders");
			}
			LogFacade.debug(LogFacade.Context.LEData, "=== TerrainCubeCollidersByGroupingNameByPlane["+iPlane+"] ===");
			foreach (KeyValuePair<string, List<Collider2D>> p in TerrainCubeCollidersByGroupingNameByPlane[iPlane])
			{
            	LogFacade.debug(LogFacade.Context.LEData, p.Key + ": " + p.Value.Count + " Colliders");
			}
		}
	}
    //planes
    public static int NumberOfPlanes
    {
        get {
            return _numberOfPlanes;
        }
    }
    public static int Plane0Id
    {
        get {
            return _plane0Id;
        }
    }
    public static int Plane1Id
    {
        get {
            return _plane1Id;
        }
    }
    public static int UnityPlaneId
    {
        get {
            return _unityPlaneId;
        }
    }
    public static int TemplatePlaneId
    {
        get {
            return _templatePlaneID;
        }
    }
    public static float[] _planeOffsets = null;
    public static string[] _planeNames = null;
    //return the position offset along the forward vector on planes
    public static float[] PlaneOffsets
    {
        get{
            // Both arrays are filled lazily on first use and are shared by all instances.
            if (_planeOffsets == null || _planeNames == null){
                SetPlanesInfo();
            }
            return _planeOffsets;
        }
    }
    //return the plane names 
    public static string[] PlaneNames
    {
        get{
            if (_planeOffsets == null || _planeNames == null){
                SetPlanesInfo();
            }
            return _planeNames;
        }
    }
	// the parent GameObject names of the planed. used to instantiate into the original scene
    public static GameObject[] ParentPlaneGobjsInScene
    {
        get {
            GameObject[] res = new GameObject[NumberOfPlanes];
            for (int p=0;p<NumberOfPlanes;p++){
                // A plane without a matching scene object gives a null entry.
                res[p] = GameObject.Find(PlaneNames[p]);
            }
            return res;
        }
    }

    //test if a plane if not the unity plane or the template plane
    public bool IsPlayingPlane(int planeIndex)
    {
        // Only Plane0 and Plane1 get colliders and saved neighbour codes. Decor, Unity and
        // Template planes are all non-playing.
        return planeIndex == _plane0Id || planeIndex == _plane1Id;
    }
    //Load Unit
#region defaults used with reference to scene loading
    public int NumberOfLoadUnitsX{       get { return _numberOfLoadUnitsX; }   } //number of load units X direction
    public int NumberOfLoadUnitsY{        get { return _numberOfLoadUnitsY; }    }//number of load units Y direction

#endregion
    //the list of planes such that the bridge is displayed on
    public List<int> PlanesIDBridgeAffects()
    {
        List<int> res = new List<int>();
        //for a bridge, draw it on planes 0 and 1
        for (int p = _plane0Id; p <= _plane1Id; p++) {
            res.Add(p);
        }
        return res;
    }
    public PrefabLibrary PrefabLibs
    {
        get { return _prefabLib; }
    }
#region Reference to the Prefab Library (Resource) on the device
	PrefabLibrary _prefabLib;

	private Dictionary<string, GameObject> _editorPrefabs;
	public Dictionary<string, GameObject> EditorPrefabs {
		set {
			_editorPrefabs  = value;
		}
	}
	
	private bool _optimizedSaveMode;
	public bool OptimizedSaveMode {
		get {
			return _optimizedSaveMode;
		}
		set {
			_optimizedSaveMode  = value;
		}
	}
#endregion	
	
    /// <summary>
    /// At play time the prefab comes from the asset bundle table, and in the editor from the
    /// dictionary passed in. A missing name throws in both cases.
    /// </summary>
    public GameObject GetPrefabGameObject(string prefabName) {
    	if(Application.isPlaying) {
			return (GameObject)GameFlow.SceneData.AssetBundleObjects[prefabName].GetMainAsset();
		} else {
			return _editorPrefabs[prefabName];
		}
	}
    /// <summary>
    /// Define constant plane offsets and names
    /// 
    /// The 2 properties helper can be use all the time by all the class directly, on the fly
    /// </summary>
    public static void SetPlanesInfo()
    {
        _planeNames = new string[NumberOfPlanes];
        _planeOffsets = new float[NumberOfPlanes];
		for (int i = 0; i < NumberOfPlanes; i++)
		{
			// Planes sit half a plane distance apart, starting one half step in front. For
			// example, with distance D the offsets are −D/2, 0, D/2, D, 3D/2. Even indices are
			// named Decor0, Decor1 and so on, and odd ones Plane0, Plane1 and so on. The Unity and
			// Template entries are overwritten below with offset 0.
			_planeOffsets[i] = (i - 1) * PrefabLibrary.DistanceBetweenPlanes/2.0f;
			_planeNames[i] = ((i % 2) == 0 ? "Decor" : "Plane") + (i / 2).ToString(NumberFormatInfo.InvariantInfo);
		}
        _planeOffsets[UnityPlaneId] = 0.0f;
        _planeNames[UnityPlaneId] = "Unity";
        _planeOffsets[TemplatePlaneId] = 0.0f;
        _planeNames[TemplatePlaneId] = "TemplatePlane";
    }
    /// <summary>
    /// set the number of load units
    /// </summary>
    /// <param name="numberOfLoadUnitsX"></param>
    /// <param name="numberOfLoadUnitsY"></param>
    public void SetLevelDataSize(int numberOfLoadUnitsX, int numberOfLoadUnitsY, float minX, float minY)
    {
		GameFlow.Log("Resize : " + numberOfLoadUnitsX + " " + numberOfLoadUnitsY );
        int oldNumX = _numberOfLoadUnitsX;
        int oldNumY = _numberOfLoadUnitsY;
        
        // In optimized save mode the size and origin stay as they are. Resize then just moves
        // every object into the same grid again.
        if (!OptimizedSaveMode){
            _numberOfLoadUnitsX = numberOfLoadUnitsX;
            _numberOfLoadUnitsY = numberOfLoadUnitsY;
            _minX = minX;
            _minY = minY;
        }
        
        Resize(oldNumX, oldNumY);
    }
#region clears data on refresh / before opening a new level
	//reset the LoadUnitData empty dictionaries
    public void Clear()
    {
		// The collider tables are left null here. They only become usable after
		// ClearAllocateColliders, which is called by the collider rebuild and by the loader.
		CollidersByMultipleBlockByPlane = null;
		TerrainCubeCollidersByGroupingNameByPlane = null;
		HouseDrawableTiles = new List<ObjectInfo>();
        // LoadUnitData is reallocated with the current load unit counts, so any size change must
        // be made before Clear.
        LoadUnitData = InitializeNewDictionary();
        //default value for the theme (see PrefabThemelibrary sources)
        ThemeName = _prefabLib.DefaultThemeName;
        ThemeSoundName = _prefabLib.DefaultThemeSoundName;
        
    }
    public void UpdateListHouseDrawableTiles(){
	    int planeId = Plane0Id;
        List<SelectedObject> objList = GetAllObjectsOfPrefabTypeOnPlane(PrefabInfo.TypePrefab.House, planeId);
    	foreach (var o in objList) {
			if (o.Obj.Prefab.IsLoaded && o.Obj.Prefab.HouseBuilderType == PrefabHouseBuilder.BuilderType.DrawingTile) {
				// This only adds tiles, never removes them. Contains stops the same object from
				// being listed twice across calls.
				if (!HouseDrawableTiles.Contains(o.Obj)) {
					HouseDrawableTiles.Add(o.Obj);
				}
			}
		}
    }
#endregion
    //adjust the number of load unit for hte editor
    //increases the size = addings others load units
    //decreases it is more complicated
    public void Resize(int oldnumberOfLoadUnitsX, int oldnumberOfLoadUnitsY)
    {
        Dictionary<string, List<ObjectInfo>>[, ,] newLd = InitializeNewDictionary();

        // The loops run over the old dimensions, which still describe the current LoadUnitData.
        // newLd was sized from the new counts, which SetLevelDataSize stored before this call.
        for (int i = 0; i < oldnumberOfLoadUnitsX; i++) {
            for (int j = 0; j < oldnumberOfLoadUnitsY; j++) {
                for (int k = 0; k < NumberOfPlanes; k++) {
                    foreach (string s in LoadUnitData[i, j, k].Keys) {
                        foreach (ObjectInfo info in LoadUnitData[i, j, k][s]) {
                            // Objects are placed again by world position over the new origin and
                            // unit size. For example, with minX = -10 an object at x = 45 goes to
                            // unit (int)(55/20) = 2.
                            int newXIndex = (int) ((info.Position.x - _minX) / LevelScreenSizeX);
                            int newYIndex = (int) ((info.Position.y - _minY) / LevelScreenSizeY);

                            //stop the index from overflowing on the last block.
                            newXIndex = Mathf.Clamp(newXIndex, 0, NumberOfLoadUnitsX - 1);
                            newYIndex = Mathf.Clamp(newYIndex, 0, NumberOfLoadUnitsY - 1);
							
                            // Lists are created only when they are needed, so empty prefab keys
                            // are not carried across.
                            if (!newLd[newXIndex, newYIndex, k].ContainsKey(s))
                                newLd[newXIndex, newYIndex, k].Add(s, new List<ObjectInfo>());

                            newLd[newXIndex, newYIndex, k][s].Add(info);
                        }
                    }
                }
            }
        }

        LoadUnitData = newLd;

    }

	// create a new (empty) load unit data
	public Dictionary<string, List<ObjectInfo>>[,,] InitializeNewDictionary()
    {
        // Every cell gets its own empty dictionary, so lookups never have to test for null cells.
        var res = new Dictionary<string, List<ObjectInfo>>[NumberOfLoadUnitsX, NumberOfLoadUnitsY, NumberOfPlanes];
        for (int i = 0; i < NumberOfLoadUnitsX; i++) {
            for (int j = 0; j < NumberOfLoadUnitsY; j++) {
                for (int k = 0; k < NumberOfPlanes; k++) {
                    res[i, j, k] = new Dictionary<string, List<ObjectInfo>>();
                }
            }
        }
        return res;
    }
    //
    public Dictionary<string, int> GetObjectByNameCountOverAllPlanes()
    {
        Dictionary<string, int> res = null;
        res = new Dictionary<string, int>();
        //test each prefab from the library
        foreach (KeyValuePair<string, PrefabInfo> kv in PrefabLibs.Prefabs) {
            PrefabInfo prefab = kv.Value;
            int objCount = 0;
            
            // This enumerates every cell of the 3D array, template plane included.
            foreach(var loadUnitColl in LoadUnitData)
            {
                if (loadUnitColl.ContainsKey(prefab.Name))
                    objCount += loadUnitColl[prefab.Name].Count;
            }
            if (res.ContainsKey(prefab.Name))
            {
                res[prefab.Name] += objCount;
            }
            else
            {
                res.Add(prefab.Name, objCount);
            }
        }

        return res;
    }
    // test if a specific tile is occupied by another object
    // //position is on a non-assigned plane , can has 0 or a non integer z (hence always between Plane0 and Plane 1)
    bool IsTilePositionOccupiedByUnityPlane(Vector3 position, int planeID)
	{
        //search any load unit for an unity plane object
		for (int i = 0; i < NumberOfLoadUnitsX; i++) {
            for (int j = 0; j < NumberOfLoadUnitsY; j++) {
                //any type of object in the unity plane
                foreach (var kv in LoadUnitData[i, j, LEData.UnityPlaneId]) {
                    if (kv.Value == null || kv.Value.Count <= 0) {
                        continue;
                    }

                    PrefabInfo prefab = kv.Value[0].Prefab;

                	//search within that LU for an object containing our tile
                    foreach (var obj in kv.Value) {
            			//to be on our plane must be within 0.05 or the plane offset absolute value                     		
            			float z = obj.Position.z - prefab.OffsetInstantiation.z - LEData.PlaneOffsets[planeID];
            			// The first prefab of the list is taken for the whole list, since all
            			// objects under one key share a prefab.
            			if (z > 0.5f || (z + prefab.ObjectSize.z) < -0.5f){
                            continue;
                        }
            			
            			//check if our position is actually in the body of the tile (in case our object is a multiple block)
            			foreach (Vector3 bodyPos in prefab.ObjectBodyPositions) {
                            ScenePosition pos = new ScenePosition((int) (obj.Position.x + bodyPos.x),
                                                                  (int) (obj.Position.y + bodyPos.y)); 

							//compare to position of the reference tile                                      
                            if ((int) position.x == pos.X) {
                                if ((int) position.y == pos.Y)                                
                                	return true;
                            }											
											
                            //compare to position of the 3 tiles neighbors
                            ScenePosition testPos;
							
                            // Each body tile is also tested against its right, upper and
                            // upper-right neighbour cells, but only when the fractional position
                            // lies past that cell.
                            testPos = new ScenePosition(pos.X + 1, pos.Y); //same line				
                            if (obj.Position.x + bodyPos.x > testPos.X  || obj.Position.y + bodyPos.y  >testPos.Y) {
                                if ((int) position.x == testPos.X)
                                    if ((int) position.y == testPos.Y)                                
                                    	return true;
                            }
							
                            testPos = new ScenePosition(pos.X, pos.Y + 1); //upper line
                            if (obj.Position.x + bodyPos.x > testPos.X  || obj.Position.y + bodyPos.y  >testPos.Y) {
                                if ((int) position.x == testPos.X)
                                    if ((int) position.y == testPos.Y)                                
                                    	return true;
                            }
							
                            testPos = new ScenePosition(pos.X + 1, pos.Y + 1); //upper line + 1
                            if (obj.Position.x + bodyPos.x > testPos.X  || obj.Position.y + bodyPos.y  >testPos.Y) {
                                if ((int) position.x == testPos.X)
                                    if ((int) position.y == testPos.Y)                                
                                    	return true;
                            }
            			}
            		}
                }
            }
        }

        return false;
    }
	//return all objects of that type on all planes, objects grouping (big island/patchs) , TEMPLATE not included
    public List<SelectedObject> GetAllObjectsOfPrefabNameInAllPlanes(string prefabName)
	{
    	List<SelectedObject> result = new List<SelectedObject>();
    	for (int plane=0; plane < NumberOfPlanes; plane ++) {
            // The template plane is left out, since its objects have no prefab.
            if (plane == TemplatePlaneId) {
                continue;
            }
            var objList = GetAllObjectsOfTypeOnPlane(prefabName, plane);
            foreach (var o in objList) {
                result.Add(new SelectedObject(o, prefabName, plane));
            }
        }
        
        return result;
    }
    //return all objects of that type on all planes, objects grouping (big island/patchs) , TEMPLATE not included
    public Dictionary<ulong, SelectedObject> GetDictionnaryOfObjectsOfPrefabNameInAllPlanesByID(string prefabName)
	{
    	Dictionary<ulong, SelectedObject> result = new Dictionary<ulong, SelectedObject>();
    	for (int plane=0; plane < NumberOfPlanes; plane ++) {
            if (plane == TemplatePlaneId) {
                continue;
            }
            var objList = GetAllObjectsOfTypeOnPlane(prefabName, plane);
            foreach (var o in objList) {
                // Ids are unique keys. An id found on several planes keeps the entry from the
                // highest plane index.
                result[o.ObjectId] = new SelectedObject(o, prefabName, plane);
            }
        }
        
        return result;
    }
    
    //return all objects of that type on all planes, objects grouping (big island/patchs) , TEMPLATE not included
    public List<SelectedObject> GetAllObjectsOfPrefabTypeInAllPlanes(PrefabInfo.TypePrefab prefabType)
	{
    	List<SelectedObject> result = new List<SelectedObject>();
    	for (int plane=0; plane < NumberOfPlanes; plane ++) {
            if (plane == TemplatePlaneId) {
                continue;
            }
            var objList = GetAllObjectsOfPrefabTypeOnPlane(prefabType, plane);
            result.AddRange(objList);
        }
        
        return result;
    }
    
    public static bool IsInLevelEditorStage()
    {
    	GameObject sceneDataObj = GameObject.Find("SceneData");
    	GameObject mapGuiObj = GameObject.Find("MapGUI");
    	if (Application.isPlaying && sceneDataObj != null && mapGuiObj != null){
            return true;
    	}
    	return false;
	}
    private class GroupingRunHelper
    {
        public string Name;
        public ObjectInfo Obj;
        public int LoadUnitX;
        public int LoadUnitY;
        public int PlaneID;
        public GroupingRunHelper(string name, ObjectInfo obj, int lux, int luy, int planeID) {
            Name = name;
            Obj = obj;
            LoadUnitX = lux;
            LoadUnitY = luy;
            PlaneID = planeID;
        }
    }
    //sort key of an object instance node : by object id when both have one, otherwise by position
    public class ObjectInstanceXmlNodeSort
    {
        public ulong ObjectID;
        public Vector3 Position = default(Vector3);

        public ObjectInstanceXmlNodeSort(Vector3 Position)
        {
            this.Position = Position;
        }

        /// <summary>
        /// When both nodes have a nonzero id the order is by id. Otherwise the nodes are ordered by
        /// x, then y, then z. Multiple blocks never get an id, because ObjectID is only set for
        /// other types, so they always sort by position. The ordering keeps the saved files stable
        /// from one save to the next.
        /// </summary>
        public int CompareTo(ObjectInstanceXmlNodeSort Other)
        {
            if (ObjectID != 0 && Other.ObjectID != 0) {
                return ObjectID.CompareTo(Other.ObjectID);
            }
            if (Position.x != Other.Position.x) {
                return Position.x.CompareTo(Other.Position.x);
            }
            if (Position.y != Other.Position.y) {
                return Position.y.CompareTo(Other.Position.y);
            }
            return Position.z.CompareTo(Other.Position.z);
        }
    }
    public ValidationSpawnPointError ValidateSpawnPoints()
    {
        List<SelectedObject> spawnPoints = GetAllObjectsOfPrefabNameInAllPlanes("Spawn point");
        // Spawn points are found by the exact prefab name "Spawn point".
        if (spawnPoints.Count == 0) {
            return ValidationSpawnPointError.SpawnPointMissing;
        }
        
        List<int> indexes = new List<int>(); //list used to find always the same colored SpawnPoint
        foreach (SelectedObject selObj in spawnPoints) {
            var objAttributes = selObj.Obj.Attributes;
            if (objAttributes == null || !objAttributes.ContainsKey(typeof(SpawnPoint)) ||
                !objAttributes[typeof(SpawnPoint)].ContainsKey("Index")) {
                return ValidationSpawnPointError.SpawnPointWithoutIndex;
            }
            // The index attribute is cast straight to int, so its stored data has to be a boxed
            // int.
            int i = (int) objAttributes[typeof(SpawnPoint)]["Index"].Data;
            // Checking stops at the first duplicate index, so only one duplicate is reported.
            if (!indexes.Contains(i)) {
                indexes.Add(i);
            } else {
                Debug.Log("Spawn point already found for " + i + " object id is '" + selObj.Obj.ObjectId);
                return ValidationSpawnPointError.SpawnPointsWithSameIndex;
            }
        }
        return ValidationSpawnPointError.NoError;
    }

    public enum ValidationSpawnPointError
    {
        NoError,
        SpawnPointMissing,
        SpawnPointWithoutIndex,
        SpawnPointsWithSameIndex
    }
    public SelectedObject GetSpawnPointWithIndex(int index)
    {
        List<SelectedObject> spawnPoints = GetAllObjectsOfPrefabNameInAllPlanes("Spawn point");
        foreach (SelectedObject selObj in spawnPoints)
        {
            var objAttributes = selObj.Obj.Attributes;
            if (objAttributes != null && objAttributes.ContainsKey(typeof(SpawnPoint)) && objAttributes[typeof(SpawnPoint)].ContainsKey("Index"))
            {
                if (index == (int) objAttributes[typeof(SpawnPoint)]["Index"].Data)
                {
                    return selObj;
                }
            }
        }
        // Returns null when no spawn point has this index. When several do, the first one in plane
        // and load unit order is returned.
        return null;
    }
    public List<ObjectInfo> GetAllObjectsOfTypeOnPlane(string prefabName, int planeID)
    {
        List<ObjectInfo> res = new List<ObjectInfo>();
        //search each load unit
        for (int i = 0; i < NumberOfLoadUnitsX; i++) {
            for (int j = 0; j < NumberOfLoadUnitsY; j++) {
				if (LoadUnitData[i,j, planeID].ContainsKey(prefabName)) {				
					foreach (var obj in LoadUnitData[i, j, planeID][prefabName]) {
						res.Add(obj);
					}
				}
            }
        }
        
        return res;		
	}
	
	public List<SelectedObject> GetAllObjectsWithComponentInAllPlanes(Type componentType, bool includeTemplatePlane)
	{
		GetObjectsWithComponentFromLEData getObjectsWithComponentFromLeData = new GetObjectsWithComponentFromLEData(componentType);
		for (int plane=0; plane<NumberOfPlanes; plane++)
		{
			if (!includeTemplatePlane && plane == TemplatePlaneId){
				continue;
			}
			// Every load unit of each plane is walked, and the walker collects the objects that
			// have the component.
			WalkLoadUnitRangeForPlane(plane, 0, NumberOfLoadUnitsX, 0, NumberOfLoadUnitsY, (ISelectedObjectWalker)getObjectsWithComponentFromLeData);
		}
		return getObjectsWithComponentFromLeData.ObjectsFound;
	}
		
	public string ValidateSpawners(List<string> allEnemyPrefabNames)
	{		
  	    string validationErrors = string.Empty;
		List<string> templatePlaneNamesToSpawn = new List<string>();
		List<string> prefabNamesToSpawn = new List<string>();

		//validate spawners 
		List<SelectedObject> spawners = GetAllObjectsWithComponentInAllPlanes(typeof(BaseSpawnerController), false);
		LogFacade.debug(LogFacade.Context.LEData, "Validating " + spawners.Count +" BaseSpawnerControllers ");
		foreach (SelectedObject spawner in spawners) {
			ObjectInfo spawnerObject = spawner.Obj;
			foreach (KeyValuePair<string, IComponentAttribute> attr in spawnerObject.Attributes[typeof(BaseSpawnerController)]) {
				if (attr.Value.Data.GetType() == typeof(string)) {
					// The template key is tested first because "templateprefabnametospawn" also
					// contains "prefabnametospawn". Swapping the two tests would file template
					// names as prefab names.
					if (attr.Key.ToLower().Contains("templateprefabnametospawn")) {
						// collect names
						string templateName = attr.Value.Data.ToString();
						if (!templatePlaneNamesToSpawn.Contains(templateName) && !string.IsNullOrEmpty(templateName)) {
							templatePlaneNamesToSpawn.Add(templateName);
						}
					} else if (attr.Key.ToLower().Contains("prefabnametospawn")){
						// collect names
						string prefabName = attr.Value.Data.ToString();
						if (!prefabNamesToSpawn.Contains(prefabName) && !string.IsNullOrEmpty(prefabName)) {
							prefabNamesToSpawn.Add(prefabName);
						}					
					}
				}
			}			
		}
		
		//validate templatePlane
		List<SelectedObject> allObjectsInTemplatePlane = GetAllObjectsInPlane(LEData.TemplatePlaneId);
		
		List<string> namesFound = new List<string>();
        foreach (string nameToFind in templatePlaneNamesToSpawn) {
            foreach (SelectedObject selObj in allObjectsInTemplatePlane) {
				if (selObj.Name == nameToFind) {
					namesFound.Add(selObj.Name);
				}
			}
		}
		
		foreach (string nameAttribute in templatePlaneNamesToSpawn) {
            if (!namesFound.Contains(nameAttribute)) {
			    // The heading is added only once, followed by each name that is missing from the
			    // template plane.
			    if (string.IsNullOrEmpty(validationErrors)) {
			    	validationErrors += "Enemies missing from TemplatePlane: ";
			    }
			    validationErrors += "'" + nameAttribute + "' ";
			}
		}
		
        //validate that they are existing enemy prefabs
        //validate prefabNamesToSpawn		
        if (allEnemyPrefabNames != null) {//can be null when called by object attributes manager
    		// A null list turns off the check of prefab names. When it is on, any number of
    		// unknown names give the same single message.
    		foreach (string stringToCheck in prefabNamesToSpawn) {
                if (!allEnemyPrefabNames.Contains(stringToCheck)) {
    			    if (string.IsNullOrEmpty(validationErrors)) {
    			    	validationErrors += "Wrong prefab name in 'Prefab Names To Spawn'";
    			    }
    			}
    		}
        }
		return validationErrors;
	}
	
	public List<SelectedObject> GetAllObjectsOfPrefabTypeOnPlane(PrefabInfo.TypePrefab prefabType, int planeID)
    {
        List<SelectedObject> result = new List<SelectedObject>();
        //search each load unit
        for (int i = 0; i < NumberOfLoadUnitsX; i++) {
            for (int j = 0; j < NumberOfLoadUnitsY; j++) {
                //for all the type of prefabs
                foreach (var kv in LoadUnitData[i, j, planeID]) {
                    if (kv.Value == null || kv.Value.Count <= 0) {
                        continue;
                    }

                    PrefabInfo prefab = kv.Value[0].Prefab;
                    if (prefab.PrefabType != prefabType) {
                        continue;
                    }

                	foreach (var obj in kv.Value) {
                        result.Add(new SelectedObject(obj, prefab.Name, planeID));
                    }
                }
            }
		}
        
        return result;
    }

    /// <summary>
    /// get selected objects in this LEData
    /// </summary>
    /// <returns></returns>
    public List<SelectedObject> GetSelected()
    {
        List<SelectedObject> result = new List<SelectedObject>();
        for (int i = 0; i < NumberOfLoadUnitsX; i++) {
            for (int j = 0; j < NumberOfLoadUnitsY; j++) {
                for (int k = 0; k < NumberOfPlanes; k++) {
                    if (k == TemplatePlaneId) {
                        continue;
                    }

                    foreach (var pair in LoadUnitData[i, j, k]) {
                        foreach (var obj in pair.Value) {
                            if (obj.Selected) {
                                result.Add(new SelectedObject(obj, pair.Key, k));
                            }
                        }
                    }
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Hit test : 
    /// return true if the associated gameObject of this ObjectInfo in this LEData covers the location
    /// </summary>
    /// <param name="scPos"></param>
    /// <returns></returns>
    public bool IsOverSelected(ScenePosition scPos)
    {
        return IsOverOneOf(scPos, GetSelected());
    }
    public bool IsOverOneOf(ScenePosition scPos, List<SelectedObject> selectedObjects)
    {
        foreach (SelectedObject selObj in selectedObjects) {
            PrefabInfo go = selObj.Prefab;
            List<Vector3> listPos = selObj.Obj.GetObjectBodyPositions(go.ObjectBodyPositions);

            foreach (Vector3 pos in listPos) {
                int px = (int) Math.Round(selObj.Obj.PositionInGrid.X + pos.x);
                int py = (int) Math.Round(selObj.Obj.PositionInGrid.Y + pos.y);
                if (px == scPos.X && py == scPos.Y) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Delete all the selected objects in this LEData
    /// </summary>
    public void DeleteSelected()
    {
        List<SelectedObject> objks = GetSelected();
        //every selected game object
        foreach (SelectedObject obj in objks) {
        	Remove(obj);
		}
        
        //all selected are not selected anymore
        UnselectAll();
    }

    /// <summary>
    /// unselect all the tiles in this LEData
    /// </summary>
        public void UnselectAll()
        {
            foreach (var pair2 in LoadUnitData)
            {
                foreach (var pair in pair2)
                {
                    foreach (var obj in pair.Value)
                    {
                        obj.Selected = false;
                    }
                }
            }
        }
        /// <summary>
        /// convert a GameObject from template plane to an ObjectInfo in the LEData
        /// </summary>
        /// <param name="gobj"></param>
        public void AddGameObjectToTemplatePlane(GameObject gobj)
        {
            ObjectInfo obj = new ObjectInfo(null);
            obj.SetAttributesFromObject(gobj);
            obj.Position = gobj.transform.position;
            obj.Rotation = gobj.transform.rotation.eulerAngles;
            obj.Scale = gobj.transform.localScale;

            SelectedObject selectedObject = new SelectedObject(obj, gobj.name, TemplatePlaneId);
            Add(selectedObject);
        }

		// add a new object to the correct load unit range
	    public void Add(SelectedObject obj)
	    {
	        if (obj == null)
	            return;
	
			int planeNum = obj.PlaneID;
	        // A null object or a plane index outside 0..NumberOfPlanes−1 is ignored without a
	        // message.
	        if (planeNum < 0 || planeNum >= NumberOfPlanes) {
	            return;
	        }
	
			ScenePosition scPos = GetLoadUnitNumberForObjectPosition(obj.Obj.Position);
			// Objects are filed by world position, and the clamp inside the lookup keeps
			// out-of-range positions in the edge units.
			if (!LoadUnitData[scPos.X, scPos.Y, planeNum].ContainsKey(obj.Name)) {
				LoadUnitData[scPos.X, scPos.Y, planeNum].Add(obj.Name, new List<ObjectInfo>());
			}
			LoadUnitData[scPos.X, scPos.Y, planeNum][obj.Name].Add(obj.Obj);
		}
	
        // remove an object from all the load unit range
	    public void Remove(SelectedObject obj)
	    {
	        if (obj == null)
	            return;
			
			int planeNum = obj.PlaneID;
	        if (planeNum < 0 || planeNum >= NumberOfPlanes) {
	            return;
	        }
	        
	        // This index is found the same way Add finds it, from the world position over the
	        // minX/minY origin.
	        ScenePosition luPos = GetLoadUnitNumberForObjectPosition(obj.Obj.Position);
	        int xIndex = luPos.X;
	        int yIndex = luPos.Y;
	        
	        //stop the index from overflowing on the last block.
	        xIndex = Mathf.Clamp(xIndex, 0, NumberOfLoadUnitsX - 1);
			yIndex = Mathf.Clamp(yIndex, 0, NumberOfLoadUnitsY - 1);
			
		    if (LoadUnitData[xIndex, yIndex, planeNum].ContainsKey(obj.Name)) {
	            if (LoadUnitData[xIndex, yIndex, planeNum][obj.Name].Contains(obj.Obj)) {
	                LoadUnitData[xIndex, yIndex, planeNum][obj.Name].Remove(obj.Obj);
	            }
	
	            // Once the list is empty its key is taken out of the load unit entirely. Other
	            // removal paths clear the list but keep the key.
	            if (LoadUnitData[xIndex, yIndex, planeNum][obj.Name].Count <= 0) {
	            	LogFacade.debug(LogFacade.Context.LEData, "No " + obj.Prefab.Name + " left in the Level.");
	                LoadUnitData[xIndex, yIndex, planeNum].Remove(obj.Name);
	            }
	        }
        }
	

	// destroy all instances of that prefab in all planes
	    public void RemoveAllInstancesOfPrefab(string prefabName)
	    {
	        for (int x = 0; x < NumberOfLoadUnitsX; x++) {
	            for (int y = 0; y < NumberOfLoadUnitsY; y++) {
	                for (int p = 0; p < NumberOfPlanes; p++) {
	                    // The lists are emptied but their keys stay, so the names still appear in
	                    // the used-prefab queries.
	                    if (LoadUnitData[x, y, p].ContainsKey(prefabName))
	                        LoadUnitData[x, y, p][prefabName].Clear();
	                }
	            }
	        }
	    }
	// destroy all instances of that prefab in all planes as above,
	// but replace them by another object	
	// in all plane
	public bool ReplaceAllInstancesOfPrefab(string ToReplace, string ToReplaceWith)
	{		
		PrefabInfo prefabFrom = null;
		PrefabInfo prefabTo = null;
		// Both names are looked up over the whole library. When a name appears more than once, the
		// last match wins.
		foreach (KeyValuePair<string, PrefabInfo> kv in PrefabLibs.Prefabs) {
			PrefabInfo prefab = kv.Value;
			if (prefab.Name == ToReplace) 
				prefabFrom = prefab;
			if (prefab.Name == ToReplaceWith) 
				prefabTo = prefab;
		}

		//exit if prefab from not found
		if (prefabFrom == null) {
			GameFlow.LogError("The prefab to replace was not found.");
			return false;
		}
		//exit if prefab to not found
		if (prefabTo == null) {
			GameFlow.LogError("The prefab to replace with was not found.");
			return false;
		}
		//exit if prefab id the same - so we can "override" the component system..
		if (prefabFrom == prefabTo) {
			return true;			
		}
		
		//for each load unit
		for (int x = 0; x < NumberOfLoadUnitsX; x++) {
			for (int y = 0; y < NumberOfLoadUnitsY; y++) {
				for (int plane = 0; plane < NumberOfPlanes; plane++) {
					if (plane == TemplatePlaneId) { //don't touch template plane
						continue;
					}
					//retrieve the list of objects which are the destroyed prefab
					if (LoadUnitData[x, y, plane].ContainsKey(prefabFrom.Name)) {
						// The list is copied first, because the target list may be the same key's
						// list. The copy also means the foreach does not see the objects it adds.
						List<ObjectInfo> itemListFrom = new List<ObjectInfo>();
						itemListFrom.AddRange(LoadUnitData[x, y, plane][prefabFrom.Name]);
						//replaces all
						foreach(ObjectInfo item in itemListFrom) {		
							//clones			
							ObjectInfo newItem = (ObjectInfo)item.Clone();
							// The clones start with no neighbour code, index 0 and no grouping
							// flag. The rebuild below then assigns fresh codes and colliders.
							newItem.NeighborHexCode = string.Empty;
							newItem.Prefab = prefabTo;
							newItem.NeighborDiagonalMissing = false;
							newItem.NeighborGroupingIndex = 0;
							newItem.SkipBecauseNeighborGrouping = false;
							//and injected as new objects
							if (!LoadUnitData[x, y, plane].ContainsKey(prefabTo.Name)) {
								LoadUnitData[x, y, plane][prefabTo.Name] = new List<ObjectInfo>();
							}
							LoadUnitData[x, y, plane][prefabTo.Name].Add(newItem);	
						}
						//finally clear the my objects list
						LoadUnitData[x, y, plane][prefabFrom.Name].Clear();
					}
				}
			}
		}
        //fix this LEData neighbor grouping right away
		UpdateMultipleBlocksNeighboringAndColliders();
		
		//nicely done, all good.
		return true;
	}

	public SelectedObject GetLEObjectContainingThisTile(Vector3 position, int planeID){
		// Returns null for planes out of range and for the template plane. Otherwise it returns
		// the first object whose body covers the rounded tile, and bridges are reported as being
		// on Plane0.
		if (planeID < 0 || planeID >= NumberOfPlanes || planeID == LEData._templatePlaneID) {
			if (_debugging)
				GameFlow.Log("planeID invalid:" + planeID);
	        return null;
	    }
        //search any load unit
        for (int i = 0; i < NumberOfLoadUnitsX; i++) {
            for (int j = 0; j < NumberOfLoadUnitsY; j++) {
                //for all the type of prefabs
                foreach (var kv in LoadUnitData[i, j, planeID]) {
                    if (kv.Value == null || kv.Value.Count <= 0) {
                        continue;
                    }

                    PrefabInfo prefab = kv.Value[0].Prefab;
					
					//attributes dictionaries are only inited for usable prefabs
					if (!prefab.UseInLevelEditor) {
						continue;
					}
					
					int currentplane = (prefab.PrefabType == PrefabInfo.TypePrefab.Bridge ) ? LEData.Plane0Id : planeID;
                	//search within that LU for an object containing our tile
                    foreach (var obj in kv.Value) {
                        Vector3 pos = obj.PositionInGridAsVector3;
                        List<Vector3> listBody = obj.GetObjectBodyPositions(prefab.ObjectBodyPositions);
                        //test if our point is in the body of the object
                        //or if it  eq our reference position in position grid
                        foreach (Vector2 posBody in listBody) {
							if (System.Math.Round(pos.x + posBody.x) == System.Math.Round(position.x)) {
								if (System.Math.Round(pos.y + posBody.y) == System.Math.Round(position.y)) {
									return new SelectedObject(obj, prefab.Name, currentplane);									
								}
							}
						}
                    }
                }
            }
        }

        return null;
    }
	
	/// <summary>
	/// This returns null, not an empty list, for an invalid plane. For a valid plane it returns
	/// every covering object.
	/// </summary>
	public List<SelectedObject> GetLEObjectsContainingThisTile(Vector3 position, int planeID){
		var res = new List<SelectedObject>();
		if (planeID < 0 || planeID >= NumberOfPlanes || planeID == LEData._templatePlaneID) {
			if (_debugging)
				GameFlow.Log("planeID invalid:" + planeID);
	        return null;
	    }
        //search any load unit
        for (int i = 0; i < NumberOfLoadUnitsX; i++) {
            for (int j = 0; j < NumberOfLoadUnitsY; j++) {
                //for all the type of prefabs
                foreach (var kv in LoadUnitData[i, j, planeID]) {
                    if (kv.Value == null || kv.Value.Count <= 0) {
                        continue;
                    }

                    PrefabInfo prefab = kv.Value[0].Prefab;
					
					//attributes dictionaries are only inited for usable prefabs
					if (!prefab.UseInLevelEditor) {
						continue;
					}
					
					int currentplane = (prefab.PrefabType == PrefabInfo.TypePrefab.Bridge ) ? LEData.Plane0Id : planeID;
                	//search within that LU for an object containing our tile
                    foreach (var obj in kv.Value) {
                        Vector3 pos = obj.PositionInGridAsVector3;
                        List<Vector3> listBody = obj.GetObjectBodyPositions(prefab.ObjectBodyPositions);
                        //test if our point is in the body of the object
                        //or if it  eq our reference position in position grid
                        foreach (Vector2 posBody in listBody) {
							if (System.Math.Round(pos.x + posBody.x) == System.Math.Round(position.x)) {
								if (System.Math.Round(pos.y + posBody.y) == System.Math.Round(position.y)) {
									res.Add(new SelectedObject(obj, prefab.Name, currentplane));									
								}
							}
						}
                    }
                }
            }
        }

        return res;	
    }
    
    //replace names of the prefabs being deprecated
    public void ReplaceOutdatedPrefabs()
    {
        // The replacement table is empty, so this does nothing until entries are added.
        var xs = new Dictionary<string, string>();
        foreach (KeyValuePair<string, string> kv in xs) {
            ReplaceAllInstancesOfPrefab(kv.Key, kv.Value);
        }
    }

    /// <summary>
    /// remove from LEData all the objects whose prefab is not valid anymore, or is not valid in c# yet and clear its attribute
    /// </summary>
    public void RemoveAllInvalidPrefabs()
    {
        List<string> delList = new List<string>();

        for (int i = 0; i < NumberOfLoadUnitsX; i++) {
            for (int j = 0; j < NumberOfLoadUnitsY; j++) {
                for (int k = 0; k < NumberOfPlanes; k++) {
                    foreach (KeyValuePair<string, List<ObjectInfo>> pair in LoadUnitData[i, j, k]) {
                        // Template objects with no attributes at all are removed. On other planes,
                        // a name with no asset info is removed.
                        if (k == _templatePlaneID) {
                            foreach (ObjectInfo objInfo in pair.Value) {
                                if (objInfo.Attributes.Count == 0 && !delList.Contains(pair.Key)) {
                                    delList.Add(pair.Key);
                                }
                            }
                        }
						else {
							AssetInfo assetInfo;
	                        if (!PrefabLibs.AssetObjects.TryGetValue(pair.Key, out assetInfo) &&  pair.Value != null && pair.Value.Count > 0 && !delList.Contains(pair.Key))
	                        {
								if (_debugging){
									GameFlow.LogWarning("Removing all objects of type [" + pair.Key + "] because the prefab is no longer available");
								}
								//Attributes are not inited for this object (because prefab is no longer valid) so we can't delete the assets
								//because we don't know if these assets are not used elsewhere
								if (!delList.Contains(pair.Key)) {
									delList.Add(pair.Key);
								}
	                        }
                        }
                    }
                }
            }
        }

        // Names are removed only after enumeration has finished, since removing inside the loop
        // would change dictionaries that are being enumerated.
        foreach (string s in delList) {
            RemoveAllInstancesOfPrefab(s);
        }
    }
    /// <summary>
    /// Loads the LEData form a byte array (on the device).
    /// </summary>
    /// <param name="bytes"></param>
    public void Load(byte[] bytes)
    {
        // The bytes are decoded as UTF-8, which matches Serialize.
        UTF8Encoding encoding = new UTF8Encoding();
        string xml = encoding.GetString(bytes);
        LoadXml(xml);
    }
    /// <summary>
    /// On the desktop, load the level data editor value
    /// </summary>
    /// <param name="fname"></param>
	public void Load(string fname)
	{
        if (_debugging)
            GameFlow.Log("LEData.Loadstring fname!");
		try {
			XmlDocument xmlDoc = new XmlDocument();
			// External entities and DTDs are not resolved while parsing.
			xmlDoc.XmlResolver = null;
		    xmlDoc.Load(fname);	    
		    LoadXmlDocument(xmlDoc);				        
		}catch (Exception e){
			UnityEngine.Debug.LogError( "LEData.Load() Error: " + e.Message + " " + e.StackTrace);	
			Clear();			
		}
	}


	public void LoadXml(string stringXml)
	{
		try{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(stringXml);
			LoadXmlDocument(doc);
		}catch (Exception e){
			GameFlow.LogError("Error: " + e.Message);
			Clear();
		}
	}

	private bool IsSupportedVersion(string vstr) {
		for (int i = 0; i < XmlVersions.Length; i++) {
			if ( XmlVersions[i] == vstr) {
				return true;
			}
		}
		return false;
	}
	/// <summary>
    /// Loads the level data from an XMl-format document.
    /// set everything according to that XML
    /// </summary>
    /// <param name="doc"></param>
	private void LoadXmlDocument(XmlDocument doc)
    {
		House = false;
		// The root element is taken as the sibling right after the first node. This expects the
		// document to start with an XML declaration, as CreateXmlDocument writes it.
		XmlNode	tilemapNode = (doc.FirstChild).NextSibling;
		
        var versionAttribute = tilemapNode.Attributes.GetNamedItem("version");
        if (versionAttribute != null)
            _readXmlVersion = versionAttribute.Value;
        else
            _readXmlVersion = XmlVersions[0];
        
        // A version that is not in XmlVersions makes this method reset to an empty level and
        // return without reading anything.
        if (!IsSupportedVersion(_readXmlVersion)) {
			if (Application.isEditor) {
 				//if the level you want to load has a file format above your current version, you cannot edit it	
				Debug.LogError("The level you are trying to load, is made with a version of LEData newer than your current running version. Please update DraraRexGame from SVN.");
			}
			NewScene();
			return;
		}
        XmlNodeList nodes = tilemapNode.ChildNodes;
		
		if (_activateLogLoadSave) {
			GameFlow.Log("--------------------LoadXmlDocument LEDAta version " + _readXmlVersion + " -------------------");
		}
		//maps X = number of screens on X axis
		//maps Y = numver of sceens on Y axis
		foreach (XmlNode item in nodes)
        {
            if (item.Name == "item")
            {
                string val = item.Attributes.GetNamedItem("name").Value;
                switch (val)
                {
                   case "Map Num Screens":
                        int numX = Convert.ToInt32(item.Attributes.GetNamedItem("x").Value);
                        int numY = Convert.ToInt32(item.Attributes.GetNamedItem("y").Value);
                        // Both counts must be positive. The product with the plane count is worked
                        // out in long so that a huge value is rejected instead of overflowing int
                        // when the array is allocated. For example, 16 × 16 × 7 = 1792 cells.
                        if (numX <= 0 || numY <= 0 || (long) numX * numY * NumberOfPlanes > int.MaxValue) {
                            throw new FormatException("Invalid number of load units: " + numX + " " + numY);
                        }
                        _numberOfLoadUnitsX = numX;
                        _numberOfLoadUnitsY = numY;
						// If minx or miny is missing or unreadable, the origin falls back to 0,0
						// and the load still goes on.
						try { // new fields in version 1.01
							_minX = Convert.ToSingle(item.Attributes.GetNamedItem("minx").Value, NumberFormatInfo.InvariantInfo);
							_minY = Convert.ToSingle(item.Attributes.GetNamedItem("miny").Value, NumberFormatInfo.InvariantInfo);
						} catch (Exception e) {
							GameFlow.Log("Node Attribute error " + e.Message);
							_minX = 0;
							_minY = 0;
						}
                        break;
                   case "Next ObjectID":
                        NextObjectId = Convert.ToUInt64(item.InnerText);
                        break;
                }
            }
        }
        // Clear has to run after the size is read and before any objects are added. It rebuilds
        // the array with the new size and resets the theme to its defaults, and the second pass
        // then overrides those defaults.
        Clear();

        //foreach LOAD UNIT read GameObject Data
		nodes = tilemapNode.ChildNodes;
        foreach (XmlNode item in nodes)
        {
            if (item.Name == "LoadUnit") {
                //retrieve load unit x and y to inject the objects in the right load units
                int LoadUnitXNum = Convert.ToInt32(item.Attributes.GetNamedItem("x").Value);
                int LoadUnitYNum = Convert.ToInt32(item.Attributes.GetNamedItem("y").Value);
                // A load unit index outside the declared grid aborts the whole load. The exception
                // is caught by the caller, which then clears the level.
                if (LoadUnitXNum < 0 || LoadUnitXNum >= NumberOfLoadUnitsX ||
                    LoadUnitYNum < 0 || LoadUnitYNum >= NumberOfLoadUnitsY) {
                    throw new FormatException("Load unit index out of range: " + LoadUnitXNum + " " + LoadUnitYNum);
                }

                //foreach plane
                XmlNodeList planes = item.ChildNodes;
                foreach (XmlNode plane in planes) {
                    if (plane.Name == "Plane") {
                        //retrieve the plane info
                        string pName = plane.Attributes.GetNamedItem("name").Value;
                        // A plane name that matches none of PlaneNames is loaded into Plane0.
                        int planeNum = Plane0Id;
                        for (int p = 0; p < NumberOfPlanes; p++) {
                            if (_activateLogLoadSave) {
                                GameFlow.Log(PlaneNames[p] + "_" + pName);
                            }
                            if (PlaneNames[p] == pName) {
                                planeNum = p;
                                break;
                            }
                        }
                        //read the plane gameobjects data
                        ReadGameObjectsInPlaneXml(LoadUnitXNum, LoadUnitYNum, planeNum, plane.OuterXml);
                    }
                }
            }
            else if (item.Name == "item")
            {
                string val = item.Attributes.GetNamedItem("name").Value;
                if (val == "Map Num Screens") {
                    // MapNumScreens is read with invariant culture here, while the first pass used
                    // the current culture for the same attributes.
                    MapNumScreens.x = Convert.ToSingle(item.Attributes.GetNamedItem("x").Value, NumberFormatInfo.InvariantInfo);
                    MapNumScreens.y = Convert.ToSingle(item.Attributes.GetNamedItem("y").Value, NumberFormatInfo.InvariantInfo);
                } else if (val == "Theme Name") {
                    if (item.FirstChild != null) {
                        ThemeName = item.FirstChild.Value.ToString(NumberFormatInfo.InvariantInfo);
                    }
                    else {
                        //No theme name ! set the default name
                        ThemeName = _prefabLib.DefaultThemeName;
                    }
                } else if (val == "Theme Sound Name") {
                    if (item.FirstChild != null) {
                        ThemeSoundName = item.FirstChild.Value.ToString(NumberFormatInfo.InvariantInfo);
                    }
                    else {
                        //No theme name ! set the default name
                        ThemeSoundName = _prefabLib.DefaultThemeSoundName;
                    }
                } else if (val == "House") {
					string houseBackgroundImageName = string.Empty;
                    if (item.FirstChild != null) {
                        houseBackgroundImageName = item.FirstChild.Value.ToString(NumberFormatInfo.InvariantInfo);
                    }
                    // House is set only when the background image name is not empty. It was reset
                    // to false at the start of this method, and ReadGameObject can also set it.
                    if (houseBackgroundImageName != string.Empty) {
						House = true;
						HouseBackgroundImageName = houseBackgroundImageName;
					}	
                }
            }
            else if (item.Name == "Collider")
            {
				// The collider arrays are reallocated for each Collider node, so only the last
				// Collider node in a file remains.
				ClearAllocateColliders();
                XmlNodeList planes = item.ChildNodes;
                foreach (XmlNode plane in planes) {
                    if (plane.Name == "Plane") {
                        //retrieve the plane info
                        string pName = plane.Attributes.GetNamedItem("name").Value;
                        int planeNum = Plane0Id;
                        for (int p = 0; p < NumberOfPlanes; p++) {
							// The template plane is skipped when matching names, so colliders can
							// never be assigned to it. Unknown names fall back to Plane0.
							if (p == _templatePlaneID) {
								//colliders in template plane are considered impossible
								continue; 
							}
                            if (_activateLogLoadSave) {
                                GameFlow.Log(PlaneNames[p] + "_" + pName);
                            }
                            if (PlaneNames[p] == pName) {
                                planeNum = p;
                                break;
                            }
                        }
                        //read the plane gameobjects data
                        ReadCollidersInPlaneXml(planeNum, plane.OuterXml);
                    }
                }
            }
		}


        // The version conversion and the removal of prefabs that are no longer available run last,
        // once every object has been read.
        ConvertXmlToLatestVersion();
        RemoveAllInvalidPrefabs();
    }//end load XML Doc	
	
	private void ConvertXmlToLatestVersion()
	{
		// Only files marked "1.00" get an object conversion. Any other older version is just
		// relabelled as the latest.
		if (ReadXmlVersion != LatestXmlVersion) {
			GameFlow.LogWarning("Converting Level from version: " + ReadXmlVersion + " to version " + LatestXmlVersion);
			if (ReadXmlVersion == "1.00") {
				WalkAllObjectsInAllPlanes(new ConvertLEDataV1());
			}

			 _readXmlVersion = LatestXmlVersion;
		}
	}
	
	private void ReadGameObjectsInPlaneXml(int LoadUnitXNum, int LoadUnitYNum, int planeNum, string outerXml)
	{
		if (_activateLogLoadSave) {
			GameFlow.Log("ReadGameObjectsInPlaneXml(" + outerXml + ")");
		}
        XmlDocument xmlDoc = new XmlDocument();
       	xmlDoc.LoadXml(outerXml);
       
        //read the prefab objects in the plane
       	XmlNodeList listOfObjects = xmlDoc.FirstChild.ChildNodes;
        foreach (XmlNode item in listOfObjects){
            string nodeName = item.Attributes.GetNamedItem("name").Value;
            //use the event prefab resolution (for backward compatibility with previous
            //prefabs names
            string prefabName = GameFlow.ResolveEventPrefab(nodeName);
            if (item.Name == "GameObject") {
                //read the single objects of this type of prefab in the plane
                XmlNodeList gameObjectNodes = item.ChildNodes;
                foreach (XmlNode goNode in gameObjectNodes) {
					ObjectInfo obj = null;
					// Template plane objects are read without a prefab, since their names are
					// scene object names, not library prefabs.
					if(planeNum == _templatePlaneID) {
						obj = ReadGameObject(goNode.OuterXml, prefabName, true);
					} else {
						obj = ReadGameObject(goNode.OuterXml, prefabName, false);
					}
									
                    if (!LoadUnitData[LoadUnitXNum, LoadUnitYNum, planeNum].ContainsKey(prefabName)) {
                        LoadUnitData[LoadUnitXNum, LoadUnitYNum, planeNum][prefabName] = new List<ObjectInfo>();
                    }
					LoadUnitData[LoadUnitXNum, LoadUnitYNum, planeNum][prefabName].Add(obj);
					// Objects that carry a neighbour code are expanded into their grouping right
					// away, in the same load unit and plane.
					if (obj.NeighborHexCode != string.Empty) {
						SetupTerrainCubeObjectGrouping(prefabName, obj, LoadUnitXNum, LoadUnitYNum, planeNum);
					}
			    }
            }
        }//next LEData object in plane
	}

	// invoked after level load
	// This method expands all the terrain cubes from one that is flagged in this level, 
	// into a number of terrain cubes to provide a continuous grouping (as in a single entity to the player)
	public bool SetupTerrainCubeObjectGroupings()
	{
        // Matching blocks are first collected into a separate list. Expanding them adds clones to
        // the same lists that are being enumerated, and doing that inside the foreach would make
        // the enumeration throw.
        var groupingPrefabList = new List<GroupingRunHelper>();
        bool res = true;
		for (int i = 0; i < NumberOfLoadUnitsX; i++) {
            for (int j = 0; j < NumberOfLoadUnitsY; j++) {
                for (int k = 0; k < NumberOfPlanes; k++) {
                    foreach (var kv in LoadUnitData[i, j, k]) {
                        if (kv.Value == null || kv.Value.Count <= 0) {
                            continue;
                        }
                        //retrieve a prefab of that type
                        PrefabInfo prefab; 
                        // Keys that are not in the library, and prefabs that are not loaded, are
                        // skipped here instead of failing.
                        if (PrefabLibs.Prefabs.TryGetValue(kv.Key, out prefab)){
							if (!prefab.IsLoaded){
								//this happens for instance when two script folders are built. One for an In game only debug mode
								continue;
							}
							if (prefab.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks) {
    
                                //run on all prefabs of that type      
                                foreach (var obj in kv.Value) {
                                    groupingPrefabList.Add(new GroupingRunHelper(prefab.Name, obj, i,j,k)); 
                                }
                            }
                        }
                    }
                }
            }
        }
        foreach (GroupingRunHelper prefabObj in groupingPrefabList)
        {
            SetupTerrainCubeObjectGrouping(prefabObj.Name, prefabObj.Obj, prefabObj.LoadUnitX, prefabObj.LoadUnitY, prefabObj.PlaneID);
        }
       return res;
	}
	
	/// <summary>
	/// This expands one flagged block into a GroupingX by GroupingY rectangle of clones that grow
	/// along +x and +y. For example, a 2×2 grouping adds 3 clones at (+1,0), (0,+1) and (+1,+1);
	/// cell (0,0) is the original. Clones go into the original's load unit list even if their
	/// position lies past the unit edge. They are marked to be skipped, so they are never saved,
	/// and the next load rebuilds them.
	/// </summary>
	public bool SetupTerrainCubeObjectGrouping(string strGameObjectName, ObjectInfo obj, int LoadUnitXNum, int LoadUnitYNum, int planeNum)
	{
		bool haveNeighborChangedChildrenAndShouldInjectColliders = false;
        if (!obj.Prefab.IsLoaded) {
			//this happens for instance when two script folders are built. One for an In game only debug mode
			return false;
		}
		//retrieve the terrain cube grouping setup we want to apply (island, group of islands)
		MultipleBlocksGroupingTypes.GroupingTypes groupingType = PrefabLibs.MultBlocksGroupingTypeByPrefabName[strGameObjectName]; 
		
		// Returns false when the prefab is not loaded, the code is unknown for this grouping type,
		// or the index is out of range. It returns true only when at least one clone was added.
		if (PrefabLibs.MultBlocksGroupingTypes.MultipleBlocksGrouping.ContainsKey(groupingType)) {
		    //do we have that island in the defined type
		    if (PrefabLibs.MultBlocksGroupingTypes.MultipleBlocksGrouping[groupingType].ContainsKey(obj.NeighborHexCode)) {			
		        var infoList = PrefabLibs.MultBlocksGroupingTypes.MultipleBlocksGrouping[groupingType][obj.NeighborHexCode];
		        // A grouping index outside the list of variants for this code adds nothing and
		        // gives no error.
		        if (obj.NeighborGroupingIndex >=0 && obj.NeighborGroupingIndex < infoList.Count) {
		            var info = infoList[obj.NeighborGroupingIndex];
		            //add to our tilemap information new tiles
						for (int iMacroInUbiTile = 0; iMacroInUbiTile < info.GroupingX; iMacroInUbiTile++)
		            {
		                for (int jMacroInUbiTile = 0; jMacroInUbiTile < info.GroupingY; jMacroInUbiTile++) {
		                    // no own tile
							if (iMacroInUbiTile == 0 && jMacroInUbiTile == 0)
		                        continue;
		
		                    //create a neighboring tile that is spanned by a grouping
		    				ObjectInfo pos = (ObjectInfo)obj.Clone();
		    				pos.AddToPosition(new Vector3(iMacroInUbiTile,jMacroInUbiTile,0));
							pos.SkipBecauseNeighborGrouping = true;
		                    //update our tilemap information with grouped neighbor
		    				LoadUnitData[LoadUnitXNum, LoadUnitYNum, planeNum][strGameObjectName].Add(pos);	
							haveNeighborChangedChildrenAndShouldInjectColliders = true;
		                }
		            }
		        }
		   	}	
		}
		else {
			UnityEngine.Debug.LogError("Grouping type " + groupingType.ToString() + " not found! ");
		}

		return haveNeighborChangedChildrenAndShouldInjectColliders;
	}
	
	private ObjectInfo ReadGameObject(string outerXml, string prefabName, bool isTemplate)
	{
        XmlDocument xmlDoc = new XmlDocument();
       	xmlDoc.LoadXml(outerXml);

       	Vector3 position = new Vector3(0, 0, 0);
        position.x = Convert.ToSingle(xmlDoc.FirstChild.Attributes.GetNamedItem("x").Value, NumberFormatInfo.InvariantInfo);
        position.y = Convert.ToSingle(xmlDoc.FirstChild.Attributes.GetNamedItem("y").Value, NumberFormatInfo.InvariantInfo);
        position.z = Convert.ToSingle(xmlDoc.FirstChild.Attributes.GetNamedItem("z").Value, NumberFormatInfo.InvariantInfo);

        PrefabInfo prefab = null;
        // Template objects keep a null prefab. Every other object is looked up in the library by
        // its resolved name.
        if (!isTemplate) {
            prefab = PrefabLibs.GetPrefabByName(prefabName);
        }
            
        ObjectInfo obj = new ObjectInfo(prefab);
        obj.Position = position;
        
        var nodeHexCode = xmlDoc.FirstChild.Attributes.GetNamedItem("code");
		if (nodeHexCode != null)
		{
			string s  = nodeHexCode.Value;
            // A neighbour code is exactly three characters: one hex digit for the side mask and
            // two hex digits for the grouping index. For example, "F0A" gives code "F" and index
            // 10. Any other length leaves the defaults untouched.
            if (s.Length == 3) {
			    obj.NeighborHexCode = s.Substring(0, 1);
			    obj.NeighborGroupingIndex = int.Parse(s.Substring(1, 2), NumberStyles.HexNumber);
				obj.SkipBecauseNeighborGrouping = false;
            }
		}
		
        //rotation
        XmlNode rotationX = xmlDoc.FirstChild.Attributes.GetNamedItem("rx");
        if (rotationX != null) {
            obj.Rotation.x = Convert.ToSingle(rotationX.Value, NumberFormatInfo.InvariantInfo);
        }
        XmlNode rotationY = xmlDoc.FirstChild.Attributes.GetNamedItem("ry");
        if (rotationY != null) {
            obj.Rotation.y = Convert.ToSingle(rotationY.Value, NumberFormatInfo.InvariantInfo);
        }
        XmlNode rotationZ = xmlDoc.FirstChild.Attributes.GetNamedItem("rz");
        if (rotationZ != null) {
            obj.Rotation.z = Convert.ToSingle(rotationZ.Value, NumberFormatInfo.InvariantInfo);
        }
        //scale
        XmlNode scaleX = xmlDoc.FirstChild.Attributes.GetNamedItem("sx");
        if (scaleX != null) {
            obj.Scale.x = Convert.ToSingle(scaleX.Value, NumberFormatInfo.InvariantInfo);
        }
        XmlNode scaleY = xmlDoc.FirstChild.Attributes.GetNamedItem("sy");
        if (scaleY != null) {
            obj.Scale.y = Convert.ToSingle(scaleY.Value, NumberFormatInfo.InvariantInfo);
        }
        XmlNode scaleZ = xmlDoc.FirstChild.Attributes.GetNamedItem("sz");
        if (scaleZ != null) {
            obj.Scale.z = Convert.ToSingle(scaleZ.Value, NumberFormatInfo.InvariantInfo);
        }

		//unique ID
        XmlNode idAttribute = xmlDoc.FirstChild.Attributes.GetNamedItem("id");
        if (idAttribute != null) {
            obj.ObjectId = Convert.ToUInt64(idAttribute.Value, NumberFormatInfo.InvariantInfo);
        }
		// Loading any House prefab marks the whole level as a house.
		if (prefab != null && prefab.PrefabType == PrefabInfo.TypePrefab.House) {
			House = true;
		}
		
		// A single component whose type cannot be resolved, or whose attributes fail to parse,
		// drops every component attribute of this object. The level then has to be played once
		// before it can be saved again.
		bool setEmptyComp = true;
        if (xmlDoc.FirstChild.HasChildNodes) {
            foreach (XmlNode child in xmlDoc.FirstChild.ChildNodes) {
                if (child.Name == "component") {
                    string strType = child.Attributes.GetNamedItem("name").Value.ToString(NumberFormatInfo.InvariantInfo);
                    // The component type is found by name through Type.GetType. A name that cannot
                    // be resolved gives null and is not an exception.
                    Type t = Type.GetType(strType);
                    if (t == null) {
   						setEmptyComp = false;
						UnityEngine.Debug.LogWarning("could not find type for component:"+ strType + " on object id " + obj.ObjectId);
   					} else {					
						try {
	                        Dictionary<string, IComponentAttribute> res = ReadComponentAttributes(child.OuterXml);
							obj.Attributes[t] = res;
                        }catch (Exception e) {
							setEmptyComp = false;
                            UnityEngine.Debug.LogError(e.ToString());
                        }
                   }
                }
            }
        }
		if (!setEmptyComp ){
			UnityEngine.Debug.LogWarning("Clearing all Attributes for object " + obj.ObjectId + "  you have to PLAY the Level once then you can Save it.");
			obj.Attributes.Clear();
		}
        return obj;
	}

	private void ReadCollidersInPlaneXml(int planeNum, string outerXml)
	{
		if (_activateLogLoadSave) {
			GameFlow.Log("ReadCollidersInPlaneXml(" + outerXml + ")");
		}
        XmlDocument xmlDoc = new XmlDocument();
       	xmlDoc.LoadXml(outerXml);
       
       	XmlNodeList listOfObjects = xmlDoc.FirstChild.ChildNodes;
        foreach (XmlNode item in listOfObjects) {
            string nodeName = item.Attributes.GetNamedItem("name").Value;
            if (item.Name == "GameObject") {
                //read the single objects of this type of prefab in the plane
                XmlNodeList gameObjectNodes = item.ChildNodes;
                foreach (XmlNode goNode in gameObjectNodes) {
                    var collider = new Collider2D();
                    // Colliders whose XML cannot be read are dropped without any message.
                    if (collider.ReadXml(goNode.OuterXml)) {
                        if (!CollidersByMultipleBlockByPlane[planeNum].ContainsKey(nodeName)) {
                            CollidersByMultipleBlockByPlane[planeNum][nodeName] = new List<Collider2D>();
                        }

                        CollidersByMultipleBlockByPlane[planeNum][nodeName].Add(collider);
                    }
                }
            }
            // Nodes named MultipleBlocks hold the colliders of a collider grouping and are kept by
            // grouping name. GameObject nodes hold per-prefab colliders. A node with both names is
            // not possible, so each node goes to at most one table.
            if (item.Name == _groupedTerrainCubesColliderNodeName) {
                //read the single objects of this type of prefab in the plane
                XmlNodeList gameObjectNodes = item.ChildNodes;
                foreach (XmlNode goNode in gameObjectNodes) {
                    var collider = new Collider2D();
                    if (collider.ReadXml(goNode.OuterXml)) {
                        if (!TerrainCubeCollidersByGroupingNameByPlane[planeNum].ContainsKey(nodeName)) {
                            TerrainCubeCollidersByGroupingNameByPlane[planeNum][nodeName] = new List<Collider2D>();
                        }

                        TerrainCubeCollidersByGroupingNameByPlane[planeNum][nodeName].Add(collider);
                    }
                }
            }

		}
	}

	Dictionary<string, IComponentAttribute> ReadComponentAttributes(string outerXml)
    {
		var res = new Dictionary<string, IComponentAttribute>();		
		if (_activateLogLoadSave) {				
			GameFlow.Log("ReadComponentAttributes(" + outerXml + ")");
		}
		
        XmlDocument xmlDoc = new XmlDocument();
       	xmlDoc.LoadXml(outerXml);
       
       	string strType = xmlDoc.FirstChild.Attributes.GetNamedItem("name").Value;
        if (_activateLogLoadSave) {
        	GameFlow.Log("component " + strType);
		}
       	XmlNodeList listOfObjects = xmlDoc.FirstChild.ChildNodes;       	
        foreach (XmlNode item in listOfObjects)
        {
			string attribName = item.Attributes.GetNamedItem("name").Value;
            string attributeType = item.Attributes.GetNamedItem("type").Value;
            
            Type t = Type.GetType(attributeType);
            
			// Each attribute is built from its declared type name, and then it reads its own value
			// from the node. A later attribute with the same name replaces the earlier one.
			IComponentAttribute compAtt = AttributeFactory.CreateAttribute(attribName, t);
			compAtt.FromXmlNode(item);
		    res[attribName] = compAtt;
        }
        return res;
	}
	
#region Tilemap Serialization to XML
/////TILEMAP SERIALIZATION///
// Save and Load functionality for the TileMap.
	/// <summary>
    /// Serialize LEData in a byte array
    /// </summary>
    /// <returns></returns>
	public byte[] Serialize() 
	{
		try {
			XmlDocument doc = CreateXmlDocument();

			UTF8Encoding encoding = new UTF8Encoding();
        	byte[] bytes = encoding.GetBytes(doc.InnerXml);
        	return bytes;
        	
		} catch (Exception exp) {
			// Returns null on failure, not an empty array.
			GameFlow.LogError("Error LEData.Serialize(): " + exp.Message);
			return null;
		}
	}

	private void ComputeLevelLoadUnitRange()
	{
        // The minimum starts at 0, so the origin is never positive. Only multiple blocks can push
        // it into negative values, while every object can raise the maximum.
        float minX = 0;
        float minY = 0;
		
		float maxX = 0;
		float maxY = 0;
        for (int i = 0; i < NumberOfLoadUnitsX; i++) {
            for (int j = 0; j < NumberOfLoadUnitsY; j++) {
                for (int k = 0; k < NumberOfPlanes; k++) {
					if (k == TemplatePlaneId) {
						continue;
					}
                    foreach (var pair in LoadUnitData[i, j, k]) {
                        foreach (var obj in LoadUnitData[i, j, k][pair.Key]) {
                            if (obj.Prefab.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks)
                            {
                                if (obj.Position.x < minX) minX = obj.Position.x;
                                if (obj.Position.y < minY) minY = obj.Position.y;
                            }
                            if (obj.Position.x > maxX) 
                            	maxX = obj.Position.x;
                            if (obj.Position.y > maxY) 
                            	maxY = obj.Position.y;
                        }
                    }
                }
            }
        }

		//and set
		int sizeX = (int)((maxX - minX) / LevelScreenSizeX) + 1;
		int sizeY = (int)((maxY - minY) / LevelScreenSizeY) + 1;
		SetLevelDataSize(sizeX, sizeY, minX, minY);		
	}
	/// <summary>
	/// 
	/// </summary>
	/// <returns></returns>
    private XmlDocument CreateXmlDocument()
    {

		// The counter is reset before building. NodeColliderRegions counts every collider it
		// writes, and SaveXml compares the result with LevelNumColliderLimit.
		_colliderCountAtSaveTime = 0;
		// The range is computed first so that the load units and their origin match the current
		// objects. The neighbour codes and colliders are then rebuilt on that layout before
		// anything is written.
		ComputeLevelLoadUnitRange();
        UpdateMultipleBlocksNeighboringAndColliders();
        XmlDocument doc = new XmlDocument();
        try
        {
            XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", null, null);
            doc.AppendChild(dec);

            XmlElement mainLEData = doc.CreateElement("LEdata");
			mainLEData.SetAttribute("version", LatestXmlVersion);
            doc.AppendChild(mainLEData);
            mainLEData.AppendChild(MapNumScreensXmlNode(doc));
            mainLEData.AppendChild(ThemeNameXmlNode(doc, "Theme Name", ThemeName));
            mainLEData.AppendChild(ThemeNameXmlNode(doc, "Theme Sound Name", ThemeSoundName));
            mainLEData.AppendChild(NextObjectIDXmlNode(doc, NextObjectId));
            if (House) {
                mainLEData.AppendChild(ThemeNameXmlNode(doc, "House", HouseBackgroundImageName));
            }
            for (int i = 0; i < NumberOfLoadUnitsX; i++) {
                for (int j = 0; j < NumberOfLoadUnitsY; j++) {
                    XmlElement loadUnitNode = doc.CreateElement("LoadUnit");
                    loadUnitNode.SetAttribute("name", "Unit");
                    loadUnitNode.SetAttribute("x", i.ToString(NumberFormatInfo.InvariantInfo));
                    loadUnitNode.SetAttribute("y", j.ToString(NumberFormatInfo.InvariantInfo));

                    for (int p = 0; p < NumberOfPlanes; p++) {
                        XmlElement planeNode = doc.CreateElement("Plane");
                        planeNode.SetAttribute("name", PlaneNames[p]);
                        //array of object Strings
                        if (p == _templatePlaneID) {
                            //for template plane we do not have prefabs,
                            //we assume objects names are real and valid
                            foreach (var pair in LoadUnitData[i, j, p]) {
                                XmlElement prefNode = doc.CreateElement("GameObject");
                                prefNode.SetAttribute("name", pair.Key);
                            var arObjectInstances = new List<KeyValuePair<ObjectInstanceXmlNodeSort, XmlElement>>();
                                foreach (ObjectInfo obj in LoadUnitData[i, j, p][pair.Key]) {
                                    try {
                                        // Template objects that are grouping clones are not saved
                                        // either. Each template object is wrapped separately, so
                                        // one bad object is only logged and the rest are still
                                        // saved.
                                        if (!obj.SkipBecauseNeighborGrouping) {
                                            SelectedObject selObj = new SelectedObject(obj, pair.Key, p);
                                            ObjectInstanceXmlNodeSort sort;
                                            XmlElement nodeObjectInstance = NodeObjectInstance(doc, selObj, out sort);
                                            arObjectInstances.Add(new KeyValuePair<ObjectInstanceXmlNodeSort, XmlElement>(sort, nodeObjectInstance));                                        
                                        }
                                    } catch (Exception exp) {
                                        UnityEngine.Debug.LogError("Template plane object " + pair.Key + ", id=" + obj.ObjectId + " could not be saved." +  exp.StackTrace);
                                    }

                                }  
			                    //Add object instance nodes to the prefab node
                                arObjectInstances.Sort((KeyValuePair<ObjectInstanceXmlNodeSort, XmlElement> first, KeyValuePair<ObjectInstanceXmlNodeSort, XmlElement> second) => { return first.Key.CompareTo(second.Key); });
                                foreach (KeyValuePair<ObjectInstanceXmlNodeSort, XmlElement> objDesc in arObjectInstances) {
                                    prefNode.AppendChild(objDesc.Value);
                                }
                                planeNode.AppendChild(prefNode); //PREFAB HERE
                            }
                        } else {
                            //save only prefabs that exist
                            foreach (var prefabPair in UsedPrefabsDictionary) {
                                var prefab = prefabPair.Value;
                                if (!DoSavePrefabInXML(prefab)){
                                    //some objects are not supposed to render in the game.
                                    continue;
                                }

                                string strObjectName = prefab.Name;
                            
                                if (LoadUnitData[i, j, p].ContainsKey(prefab.Name)) {
                                    XmlElement prefNode = doc.CreateElement("GameObject");
                                    prefNode.SetAttribute("name", strObjectName);

                                    //get all the objects of this type (invalid type are deleted)
                            		var arObjectInstances = new List<KeyValuePair<ObjectInstanceXmlNodeSort, XmlElement>>();
                                    foreach (ObjectInfo obj in LoadUnitData[i, j, p][prefab.Name]) {
                                        try {                                        
                                            //ignore all the tiles (fragments) that are spanned on neighbors and
                                            //will restore themselves at load time by then the tile recieve the builder
                                            if (prefab.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks) {
                                                if (obj.SkipBecauseNeighborGrouping) {
                                                   continue;
                                                }
                                            }
                                        									
                                    	    SelectedObject selObj = new SelectedObject(obj, prefab.Name, p);
                                    		ObjectInstanceXmlNodeSort sort;
                                            XmlElement nodeObjectInstance = NodeObjectInstance(doc, selObj, out sort);
                                            arObjectInstances.Add(new KeyValuePair<ObjectInstanceXmlNodeSort, XmlElement>(sort, nodeObjectInstance));                                            
                                        } catch (Exception exp) {
                                            UnityEngine.Debug.LogError(PlaneNames[p] + " object " + prefab.Name + ", id=" + obj.ObjectId + " could not be saved." + exp.StackTrace);
                                        }

                                    }
			                    	//Add object instance nodes to the prefab node								
                                    arObjectInstances.Sort((KeyValuePair<ObjectInstanceXmlNodeSort, XmlElement> first, KeyValuePair<ObjectInstanceXmlNodeSort, XmlElement> second) => { return first.Key.CompareTo(second.Key); });
                                    foreach (KeyValuePair<ObjectInstanceXmlNodeSort, XmlElement> objDesc in arObjectInstances) {
                                        prefNode.AppendChild(objDesc.Value);
                                    }
                                    planeNode.AppendChild(prefNode); //PREFAB HERE
                                }
                            }
                        }
                        
                        loadUnitNode.AppendChild(planeNode);
                    }

                    mainLEData.AppendChild(loadUnitNode);
                }
            }

                    // The collider section goes after all load units, so the loader has every
                    // object in place before it reads colliders.
                    mainLEData.AppendChild(NodeColliderRegions(doc));

        }
        catch (Exception exp) {
            UnityEngine.Debug.LogError(("Error: " + exp.Message + exp.StackTrace));
            throw;
        }
        
        return doc;
    }
	public bool DoSavePrefabInXML(PrefabInfo prefab)
	{
		// Paralax prefabs are never saved. Multiple blocks are left out only in optimized save
		// mode, which also freezes the level size in SetLevelDataSize.
		if (prefab.PrefabType == PrefabInfo.TypePrefab.Paralax) {
			return false;
		}
		if (_optimizedSaveMode && (prefab.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks)) {
			return false;
		}
		return true;
	}

	public string SaveXml(string fname)
	{
		return SaveXml(fname, true);
	}
	
	/// <summary>
	/// Returns an empty string on success and otherwise an error text. Spawn point errors replace
	/// one another, but spawner errors are appended to them.
	/// </summary>
	public string SaveXml(string fname, bool validate)
	{
        string result = string.Empty;
        String levelName = Path.GetFileNameWithoutExtension(fname);
		
		try {

			string errors = string.Empty;			
			if (validate){

				//validate spawn points
				ValidationSpawnPointError validationSpawnPointError = ValidateSpawnPoints();
				switch (validationSpawnPointError) {
					case ValidationSpawnPointError.SpawnPointMissing:
						errors = "Error Save: at least one Spawn Point has to be added to the level";
						break;
					case ValidationSpawnPointError.SpawnPointWithoutIndex:
						errors = "Error Save: at least one Spawn Point has no index";
						break;
					case ValidationSpawnPointError.SpawnPointsWithSameIndex:
						errors = "Error Save: at least two Spawn Points have the same index";
						break;
				}
				
				//validate spawners
				string validationError = ValidateSpawners(null);
				if (validationError.Length > 0) {
					errors += validationError;
				}
			}
			if (string.IsNullOrEmpty(errors)) {
	        	XmlDocument doc = CreateXmlDocument();
				//show something in output console
                UnityEngine.Debug.Log("Collider count=" + _colliderCountAtSaveTime);
                // A level above the collider limit is not written to disk. The XML is still built,
                // so the neighbour codes and colliders have already been changed in memory.
                if (_colliderCountAtSaveTime > LevelNumColliderLimit) {
                	result = ("Error save: The level contains too many colliders:" + _colliderCountAtSaveTime + " the maximum is " + LevelNumColliderLimit);
					UnityEngine.Debug.LogError(result);
                } else {      
                    doc.Save(fname);
				}
				

			} else {
				result = "Error Save '" + levelName + "': "+errors;				
				UnityEngine.Debug.LogError(result);
			}
		} catch (Exception exp) {
			result = "Error Save'" + levelName + "': " + exp.Message;
			UnityEngine.Debug.LogError(result);
		}
		return result;
	}

	public void NewScene()
	{
		// A new scene restarts the object ids at 0.
		NextObjectId = 0;
	    Clear();
	}

    //Maps Screens Number node at the start of the xml
    private XmlElement MapNumScreensXmlNode(XmlDocument doc)
    {
        XmlElement map = doc.CreateElement("item");

        XmlAttribute atName = doc.CreateAttribute("name");
        atName.Value = "Map Num Screens";
        map.Attributes.Append(atName);

        XmlAttribute atX = doc.CreateAttribute("x");
        atX.Value = _numberOfLoadUnitsX.ToString(NumberFormatInfo.InvariantInfo);
        map.Attributes.Append(atX);

        XmlAttribute atY = doc.CreateAttribute("y");
        atY.Value = _numberOfLoadUnitsY.ToString(NumberFormatInfo.InvariantInfo);
        map.Attributes.Append(atY);

        XmlAttribute atMinX = doc.CreateAttribute("minx");
        atMinX.Value = _minX.ToString(NumberFormatInfo.InvariantInfo);
        map.Attributes.Append(atMinX);

        XmlAttribute atMinY = doc.CreateAttribute("miny");
        atMinY.Value = _minY.ToString(NumberFormatInfo.InvariantInfo);
        map.Attributes.Append(atMinY);

        return map;
    }
    
    private XmlElement ThemeNameXmlNode(XmlDocument doc, string nameXmlEntry, string themeName)
    {
    	XmlElement theme = doc.CreateElement("item");
        theme.SetAttribute("name", nameXmlEntry);
        // An empty or null name still produces an element. The loader then sees no child text and
        // falls back to the default theme names.
        theme.InnerText = themeName;//creates a empty element here
        return theme;
    }


    /// <summary>
    /// The type attribute records the .NET type name of the id. The loader ignores it and parses
    /// only the inner text as UInt64.
    /// </summary>
    private XmlElement NextObjectIDXmlNode(XmlDocument doc, ulong id)
    {
        XmlElement nextObjID = doc.CreateElement("item");

        XmlAttribute a_name = doc.CreateAttribute("name");
        a_name.Value = "Next ObjectID";
        nextObjID.Attributes.Append(a_name);

        XmlAttribute a_type = doc.CreateAttribute("type");
        a_type.Value = id.GetType().ToString();
        nextObjID.Attributes.Append(a_type);

        nextObjID.InnerText = id.ToString();

        return nextObjID;
    }
	// XML representation of an object
    private XmlElement ObjectInstanceXmlNode(XmlDocument doc, ObjectInfo objectInfo, string prefabName, PrefabInfo.TypePrefab prefabType, int iPlane, out ObjectInstanceXmlNodeSort Sort)
	{		
        XmlElement prefObject = doc.CreateElement("item");
        Vector3 pos = objectInfo.Position;
        Vector3 rot = objectInfo.Rotation;
        
        //MultipleBlocks need no rotation, it helps compress the binary file
        
        if (prefabType == PrefabInfo.TypePrefab.MultipleBlocks && prefabName != "StoneCubes" && prefabName != "TerrainCubes") {
            rot.x = 0;
            rot.y = 0;
            rot.z = 0;
        }
        
        // The sort key is created here with id 0. The id is added further down only for types that
        // write one.
        Sort = new ObjectInstanceXmlNodeSort(objectInfo.Position);
        
        XmlAttribute a_name = doc.CreateAttribute("name");
        // Multiple blocks carry no name attribute and no id. They are identified by their parent
        // GameObject node and by position, which keeps large terrain files smaller.
        if (prefabType != PrefabInfo.TypePrefab.MultipleBlocks) {
			a_name.Value = prefabName;
			prefObject.Attributes.Append(a_name);
        }

        if (prefabType == PrefabInfo.TypePrefab.MultipleBlocks && IsPlayingPlane(iPlane) ) {
			XmlAttribute a_code = doc.CreateAttribute("code");
			// The code is written as the neighbour digit plus the grouping index as two uppercase
			// hex digits, for example "9" and 3 give "903". The reader only accepts a
			// three-character code, so an index above 255 would not survive a reload.
			a_code.Value = objectInfo.NeighborHexCode + objectInfo.NeighborGroupingIndex.ToString("X2");
			prefObject.Attributes.Append(a_code);
        }
        XmlAttribute a_x = doc.CreateAttribute("x");
        a_x.Value = pos.x.ToString(NumberFormatInfo.InvariantInfo);
        prefObject.Attributes.Append(a_x);

        XmlAttribute a_y = doc.CreateAttribute("y");
        a_y.Value = pos.y.ToString(NumberFormatInfo.InvariantInfo);
        prefObject.Attributes.Append(a_y);

        XmlAttribute a_z = doc.CreateAttribute("z");
        a_z.Value = pos.z.ToString(NumberFormatInfo.InvariantInfo);
        prefObject.Attributes.Append(a_z);

        XmlAttribute a_rX = doc.CreateAttribute("rx");
        a_rX.Value = rot.x.ToString(NumberFormatInfo.InvariantInfo);
        prefObject.Attributes.Append(a_rX);

        XmlAttribute a_rY = doc.CreateAttribute("ry");
        a_rY.Value = rot.y.ToString(NumberFormatInfo.InvariantInfo);
        prefObject.Attributes.Append(a_rY);

        XmlAttribute a_rZ = doc.CreateAttribute("rz");
        a_rZ.Value = rot.z.ToString(NumberFormatInfo.InvariantInfo);
        prefObject.Attributes.Append(a_rZ);

        XmlAttribute a_sX = doc.CreateAttribute("sx");
        a_sX.Value = objectInfo.Scale.x.ToString(NumberFormatInfo.InvariantInfo);
        prefObject.Attributes.Append(a_sX);

        XmlAttribute a_sY = doc.CreateAttribute("sy");
        a_sY.Value = objectInfo.Scale.y.ToString(NumberFormatInfo.InvariantInfo);
        prefObject.Attributes.Append(a_sY);

        XmlAttribute a_sZ = doc.CreateAttribute("sz");
        a_sZ.Value = objectInfo.Scale.z.ToString(NumberFormatInfo.InvariantInfo);
        prefObject.Attributes.Append(a_sZ);

		//ignore unique index 
        if (prefabType != PrefabInfo.TypePrefab.MultipleBlocks) {
			XmlAttribute a_id = doc.CreateAttribute("id");
			a_id.Value = objectInfo.ObjectId.ToString(NumberFormatInfo.InvariantInfo);
			prefObject.Attributes.Append(a_id);
            Sort.ObjectID = objectInfo.ObjectId;
        }
        
        return prefObject;
	}
	
	public static bool IsObjectSizeInfoOrServerObjectSizeInfo(Type t)
	{
		return t.ToString().Contains(typeof(ObjectSizeInfo).ToString()) || t.ToString().Contains(typeof(ServerObjectSizeInfo).ToString());
	}
	//level instance of the object containing the properties and the location
    private XmlElement NodeObjectInstance(XmlDocument doc, SelectedObject selObj, out ObjectInstanceXmlNodeSort Sort)
	{	
		PrefabInfo.TypePrefab prefabType = PrefabInfo.TypePrefab.Standard;
		string prefabName = selObj.Name;
		if (selObj.Prefab != null) {
            prefabType = selObj.Prefab.PrefabType;
        } else {  //this should ne be happening, prefab != null for plane template
            if (selObj.PlaneID != TemplatePlaneId) {
                Debug.LogError("NodeObjectInstance selObj.Prefab != null, name=" + prefabName + ", id=" + selObj.Obj.ObjectId +
                               ", plane id = " + selObj.PlaneID);
            }
        }
		XmlElement prefObject = ObjectInstanceXmlNode(doc, selObj.Obj, prefabName, prefabType, selObj.PlaneID, out Sort);

        if (prefabType != PrefabInfo.TypePrefab.MultipleBlocks) {
			//save component attributes for the object instance
			//setting can be of any primitive type and have any name for the associated key
			
			foreach (var attributeObj in selObj.Obj.Attributes)
			{
                try {
                    //save a component node
                    XmlElement componentObject = doc.CreateElement("component");
                    string componentName = attributeObj.Key.ToString();
                    componentObject.SetAttribute("name", componentName);
                    //gather the attributes for this component
                    bool addEmptyComponent = true;
                    foreach (var item in selObj.Obj.Attributes[attributeObj.Key]) {
                        try {                            
                            // For attributes that serialize a prefab value, the matching component
                            // on the prefab GameObject is set as the accessor before writing. This
                            // throws if the prefab is missing, and the catch below logs it for
                            // each attribute.
                            if (selObj.PlaneID != TemplatePlaneId && item.Value.AttributeType == typeof(MQAttributeSerializePrefabValue))
                            {
                                //get the prefab to edit
                                GameObject gobj = GetPrefabGameObject(prefabName);
                                //which indexed component is used in the component node
                                DataComponentAccessor prefabComponent = (DataComponentAccessor)gobj.GetComponent(attributeObj.Key);
                                //set the component as the accessor : an access point to the iterated value
                                item.Value.DataComponentAccessor =  prefabComponent;
                            }
                            // Size-info components are written only when at least one of their
                            // bool attributes is true. All other components are always written,
                            // even when they are empty.
                            if (IsObjectSizeInfoOrServerObjectSizeInfo(attributeObj.Key) && item.Value.Data is bool  && (bool) item.Value.Data) {
                                addEmptyComponent = false;
                            }
                            componentObject.AppendChild(item.Value.ToXmlNode(doc, componentObject)); //COMPONENT HERE
                        } catch (Exception e) {
                            UnityEngine.Debug.LogError("Attribute  " + item.Key + " cannot be saved" + e.Message + " " + e.StackTrace);
                        }
                    }
                    if ((IsObjectSizeInfoOrServerObjectSizeInfo(attributeObj.Key) && !addEmptyComponent) || !IsObjectSizeInfoOrServerObjectSizeInfo(attributeObj.Key)) {
                        //add the component to the level instance only if its not "empty" (if all the Attributes are on their default values)
                        prefObject.AppendChild(componentObject); //COMPONENT HERE
                    }
                } catch (Exception e) {
                    UnityEngine.Debug.LogError("Component  " + attributeObj.Key + " cannot be saved" + e.Message + " " + e.StackTrace);
                }
			}
		}

		
		return prefObject;
    }
    //Create the Node for the collider at these positions on the grid using the appropriate configuration shape
    //returns the node to add to the xml of the next level unit
    private XmlElement NodeColliderRegions(XmlDocument doc)
    {
        //for each plane
        Dictionary<string, PrefabInfo> prefabs = UsedPrefabsDictionary;
        XmlElement loadUnitNode = doc.CreateElement("Collider");

        for (int iPlane = 0; iPlane < NumberOfPlanes; iPlane++) {
            if (iPlane == _templatePlaneID){
                continue;    
            }
			if (!IsPlayingPlane(iPlane)) {
				//no colliders for this type of plane
				continue;
			}           
            XmlElement planeNode = doc.CreateElement("Plane");
            planeNode.SetAttribute("name", PlaneNames[iPlane]);
            
            foreach (var prefabPair in prefabs) {
                PrefabInfo prefab = prefabPair.Value;
                if (!prefab.IsLoaded) {
					UnityEngine.Debug.LogError("NodeColliderRegions, Prefab:" + prefab.Name + " not loaded!");
					continue;
                }
                
                //don't generate collider for haouse drawable tiles, they are not installed as static tiles
                if (prefab.HouseBuilderType == PrefabHouseBuilder.BuilderType.DrawingTile ||  //for instance, roofs will not show
                    (prefab.PrefabType == PrefabInfo.TypePrefab.House && prefab.HouseBuilderType == PrefabHouseBuilder.BuilderType.None))
				{
					continue;
				}

                // compute the colliders for the multiple block grouped objects, then add a node for each grouping
                if (prefab.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks) {
                    if (CollidersByMultipleBlockByPlane[iPlane].ContainsKey(prefab.Name) ) {
                        List<Collider2D> colliderGroupList = CollidersByMultipleBlockByPlane[iPlane][prefab.Name];
                        if (colliderGroupList.Count > 0) {
                            XmlElement objectNode = doc.CreateElement("GameObject");
                            objectNode.SetAttribute("name", prefab.Name);
                            // is this grouping by Ids
                            if (!string.IsNullOrEmpty(prefab.ComponentsXml)) {
                            	XmlElement componentsNode = doc.CreateElement("Components");
                            	componentsNode.InnerXml = prefab.ComponentsXml;
                            	objectNode.AppendChild(componentsNode); // fixes missing component script class attribute (only in edit)
                            }

                            foreach (var collider in colliderGroupList) {
                                objectNode.AppendChild(collider.CreateXmlNode(doc)); //grouping of object instances like "patchs"
                            }

                            planeNode.AppendChild(objectNode);
                        }
                    }
                }
                else {
                    //the collider could not be generated yet
                    //we generate the collider object when adequate
                    //        LEData was loaded and the object was withdrawin from UnityPlane to cull
                    //OR  LEData was loaded and the object is moved / rotated / resized, the associated LEData has changed,
                    //                 and we set it selected just before saving LEData 
                    List<ObjectInfo> objList = GetAllObjectsOfTypeOnPlane(prefab.Name, iPlane);

                    if (objList.Count > 0) {
                        float planeOffset = LEData.PlaneOffsets[iPlane];
                        Dictionary<ulong, Collider2D> dicCollider = new Dictionary<ulong, Collider2D>();
                        foreach (var objInfo in objList) {
                            //dont save colliders for object that are disabled in the level
                            Dictionary<string, IComponentAttribute> objSizeInfoDictionary = null;
                            // If an object has both size-info components, the server one wins,
                            // because it is read second. A true DisableServerCollisionsForInstance
                            // leaves the object without a collider.
                            if (objInfo.Attributes.ContainsKey(typeof(ObjectSizeInfo)))
                                objSizeInfoDictionary = objInfo.Attributes[typeof(ObjectSizeInfo)];
                            if (objInfo.Attributes.ContainsKey(typeof(ServerObjectSizeInfo)))
                                objSizeInfoDictionary = objInfo.Attributes[typeof(ServerObjectSizeInfo)];
                            if (objSizeInfoDictionary != null)
                            {
                                if (objSizeInfoDictionary.ContainsKey("DisableServerCollisionsForInstance"))
                                {
                                    IComponentAttribute objInfoIsDisabled = objSizeInfoDictionary["DisableServerCollisionsForInstance"];
                                    bool isDisabled = (bool)objInfoIsDisabled.Data;
                                    if (isDisabled)
                                        continue;
                                }
                            }

                            // The plane offset goes in twice: once into the box position and once
                            // as the cutting depth z. The box and the cut are therefore both
                            // measured on the same shifted axis.
                            GameObjectPolygon2D intersection = IntersectionPlaneWithBox3d(objInfo, iPlane, PlaneOffsets[iPlane], prefab, planeOffset);
                            if (intersection.PointsRelativeToPivot.Count > 0)
                                dicCollider[objInfo.ObjectId] = new Collider2D(intersection.PointsRelativeToPivot, intersection.Pivot);
                        }
                        if (dicCollider.Count == 0) {
                            if (_debugging) {
                                GameFlow.LogWarning("\t" + prefab.Name + " did not generate polygons on plane " + iPlane);
                            }
                            continue;
                        }

                        XmlElement objectNode = doc.CreateElement("GameObject");
                        objectNode.SetAttribute("name", prefab.Name);
						var colliderList = new List<KeyValuePair<ulong, XmlElement>>();		
					foreach (var colliderPair in dicCollider) {
							_colliderCountAtSaveTime++;	
					        colliderList.Add(new KeyValuePair<ulong, XmlElement>(colliderPair.Key, colliderPair.Value.CreateXmlNode(doc, colliderPair.Key)));
                        }
				   		
				   		// Colliders are written in ascending object id order so the output is
				   		// stable. The dictionary above keeps only one collider per object id.
				   		colliderList.Sort((KeyValuePair<ulong, XmlElement> first, KeyValuePair<ulong, XmlElement> second) => { return first.Key.CompareTo(second.Key); });
				   		foreach( KeyValuePair<ulong, XmlElement> objDesc in colliderList){
							objectNode.AppendChild(objDesc.Value);
				   		}
		                planeNode.AppendChild(objectNode);
					}                    
                }
            }


			// Grouping colliders are written after the per-prefab colliders of the same plane, and
			// each one counts toward the limit.
			foreach (var groupIdColliderCollectionPair in TerrainCubeCollidersByGroupingNameByPlane[iPlane])
			{
				if (groupIdColliderCollectionPair.Value.Count > 0)	{                   
					XmlElement objectNode = doc.CreateElement(_groupedTerrainCubesColliderNodeName);
					objectNode.SetAttribute("name", groupIdColliderCollectionPair.Key);
                    foreach (var collider in groupIdColliderCollectionPair.Value) {
						_colliderCountAtSaveTime++;
                        //islands and island groups
                        objectNode.AppendChild(collider.CreateXmlNode(doc));
                    }

                    planeNode.AppendChild(objectNode);
				} 

			}			        
            
            loadUnitNode.AppendChild(planeNode);
        }

        return loadUnitNode;
    }

	private int _colliderCountAtSaveTime;

    #region Functions moved from the EditorStage to gather collider information
    //use the box 3d prefab information to anticipate where the polygon is
    static GameObjectBoxCollision GetGameObjectBoxCollision(ObjectInfo objInfo, int planeID, float planeOffset, PrefabInfo prefab, float z)
    {
        //start Position
        Vector3 pos = new Vector3(objInfo.Position.x, objInfo.Position.y, objInfo.Position.z + planeOffset);

        //get the  8 points of the 3d box
        Vector3[] boxPoints;
        if (prefab.HaveServerCollision) {
            UnityEngine.Debug.LogWarning(objInfo.Prefab.Name + " Have Server collisions.");
            boxPoints = ObjectSizeInfo.GetTransformedBox(prefab.ServerSize, prefab.ServerOffset, 0, pos, Quaternion.Euler(new Vector3(0f,0f,0f)), prefab.PrefabInitialRotation, objInfo.Scale);
        }
        else {
            boxPoints = ObjectSizeInfo.GetTransformedBox(prefab.ObjectSize, prefab.OffsetInstantiationWithoutFloorHeight, prefab.ObjectFloorHeight, pos, Quaternion.Euler(new Vector3(0f,0f,0f)), prefab.PrefabInitialRotation, objInfo.Scale);
        }

        if (debugDrawBox3d) {
            foreach (Vector3 p in boxPoints) {
                GameObject debugPoint;
                debugPoint = GameObject.CreatePrimitive(PrimitiveType.Cube);
                debugPoint.name = "Box3D (new)";
                debugPoint.transform.position = p;
                float s = 0.15f;
                debugPoint.transform.localScale = new Vector3(s, s, s);
            }
        }

		return new GameObjectBoxCollision(objInfo.Position, boxPoints);
    }

    //the polygon generation algorithm
	//PREMISSE : TILES ARE LINED UP WITH THE GRID.
	//BECAREFUL NEGATIVE SCALE ON ONE AXIS ROTATION WILL SCREW THIS 
    static GameObjectPolygon2D IntersectionPlaneWithBox3d(ObjectInfo objInfo, int planeID, float planeOffset, PrefabInfo prefab, float z)
    {
        //start Position
        Vector3 pos = new Vector3(objInfo.Position.x, objInfo.Position.y, objInfo.Position.z + planeOffset);

        //get the  8 points of the 3d box
        Vector3[] boxPoints;
        // A server box, when the prefab has one, wins over the visual object size. It uses a floor
        // height of 0, while the visual box passes ObjectFloorHeight.
        if (prefab.HaveServerCollision) {
            Quaternion rotation = Quaternion.Euler(objInfo.Rotation);
            // Enemy prefabs with server collision always use a fixed 90° turn about y in place of
            // the instance rotation, so their server box is placed the same way whatever rotation
            // the object was saved with.
            if (objInfo.Prefab.PrefabType ==  PrefabInfo.TypePrefab.Enemy){
                //During import, the old PrefabSpawnEnemy didn't have its physical box rotated. Now it does. So, all Enemy Prefabs have a new server size rotated.
                rotation = Quaternion.Euler(new Vector3(0.0f,90.0f,0.0f)); //so we just simulated this import by rotating for collisions.
            }
           boxPoints = ObjectSizeInfo.GetTransformedBox(prefab.ServerSize, prefab.ServerOffset, 0, pos, rotation, prefab.PrefabInitialRotation, objInfo.Scale);
        }
        else {
            boxPoints = ObjectSizeInfo.GetTransformedBox(prefab.ObjectSize, prefab.OffsetInstantiationWithoutFloorHeight, prefab.ObjectFloorHeight, pos, Quaternion.Euler(objInfo.Rotation), prefab.PrefabInitialRotation, objInfo.Scale);
        }

        if (debugDrawBox3d) {
            foreach (Vector3 p in boxPoints) {
                GameObject debugPoint;
                debugPoint = GameObject.CreatePrimitive(PrimitiveType.Cube);
                debugPoint.name = "Debug point (plane " + planeID.ToString() + ") ";
                debugPoint.transform.position = p;
                float s = 0.15f;
                debugPoint.transform.localScale = new Vector3(s, s, s);
            }
            GameObject debugPoint2;
            debugPoint2 = GameObject.CreatePrimitive(PrimitiveType.Cube);
            debugPoint2.name = "Debug pivot (plane " + planeID.ToString() + ") ";
            debugPoint2.transform.position = pos;
            float s2 = 0.15f;
            debugPoint2.transform.localScale = new Vector3(s2, s2, s2);
        }
        //points to analyze in boxPoints
        //Closed-list of LinkPoint2d
        ScenePosition[] closedListLinks = new [] {new ScenePosition(0,1),
            new ScenePosition(1,5),new ScenePosition(5,4),new ScenePosition(4,0), //default order of int in the list
            new ScenePosition(2,6),new ScenePosition(6,7),new ScenePosition(7,3),new ScenePosition(3,2),
            //these 4 in case the order change
            new ScenePosition(4,6),new ScenePosition(2,0),new ScenePosition(1,3),new ScenePosition(7,5)};

		
        List<Vector2> res = new List<Vector2>();
        //the average point is used when creating the polygon.(the collider has a local position since tiles are rigidbodies)
        Vector2 averagePoint = new Vector2();
        //run for all lines
        foreach(ScenePosition ilp in closedListLinks)
        {
            Vector3 ptA =  boxPoints[ilp.X], ptB = boxPoints[ilp.Y];
            // Each box edge is cut by the horizontal plane at depth z by linear interpolation
            // along its z span. For example, with ptA.z = 0, ptB.z = 2 and z = 0.5, relative is
            // 0.25, and the cut point lies a quarter of the way from A to B in x and y.
            float dist = ptB.z - ptA.z;//run on z for height
            float distFromA = z - ptA.z;//the cut val = posA + distFromA
            // When an edge has no z span it is either wholly in the cutting plane, and both ends
            // are added, or wholly outside it, and nothing is added. This branch also keeps the
            // division above from ever having a zero divisor.
            if (dist != 0) {
                float relative = distFromA/dist;
            
                // Only cuts that fall between the two end points count. A relative value outside
                // 0..1 lies on the infinite line beyond the edge.
                if (relative >= 0 && relative <= 1) {
                    Vector2 pt = new Vector2(ptA.x + (relative * (ptB.x - ptA.x)), ptA.y + (relative * (ptB.y - ptA.y)));
                    AddVertexToPolygon(pt, res, ref averagePoint);        
                }
            } else if (distFromA == 0) {
                AddVertexToPolygon(ptA, res, ref averagePoint);
                AddVertexToPolygon(ptB, res, ref averagePoint);
            }
        }
        // A polygon needs at least three distinct vertices. Two or fewer means the plane only
        // touches the box or misses it, and an empty polygon is returned; callers treat that as no
        // collider.
        if (res.Count <= 2) {            
            //nothing found
            return new GameObjectPolygon2D();
        }
        //compute the average point
        averagePoint = averagePoint / res.Count;
        //sort and clock the points in their respective order
        Dictionary<Double, Vector2> indexedPoints = new Dictionary<Double, Vector2>();
        List<Double> indexedPointIndex = new List<Double>();
        foreach (var vec2 in res) {
            // The angle of each vertex around the centroid is moved into 0..2π. Sorting on that
            // angle gives a counter-clockwise winding that starts from the positive x axis. The
            // premise is that the cut section is convex, which holds for a plane slicing a box.
            double angle = Math.Atan2(vec2.y - averagePoint.y, vec2.x - averagePoint.x);
            if (angle < 0) {
                angle += 2 * Math.PI;
            }

            // Vertices are keyed by angle, so two vertices at exactly the same angle would share
            // one dictionary entry.
            indexedPoints[angle] = vec2;
            indexedPointIndex.Add(angle);
        }

        indexedPointIndex.Sort();

        res.Clear();
        foreach (double key in indexedPointIndex) {
            res.Add(indexedPoints[key]);
        }

        // The pivot is the object position moved along z onto the plane, projected to 2D. The
        // polygon points are kept as given, and the collider works from PointsRelativeToPivot.
        return new GameObjectPolygon2D(res, new Vector2(pos.x,pos.y));
    }

    //add a vertex to the polygon if it is not already in it
    static void AddVertexToPolygon(Vector2 vertex, List<Vector2> polygon, ref Vector2 averageVertex)
    {       
        // Vector2 equality is approximate in Unity, so near-identical cut points, such as a shared
        // corner reached from two edges, are added and summed into the average only once.
        if (!polygon.Contains(vertex))
        {
            polygon.Add(vertex);
            averageVertex = averageVertex + vertex;
        }
    }
    //not used yet
    //move pt3 relative to pt1 in a left or right hand
    static bool IsRightTurn(Vector2 pt1, Vector2 pt2, Vector2 pt3)
    {
        // This is the sign of the 2D cross product of (pt2-pt1) and (pt3-pt1). A negative value
        // means pt3 lies to the right of the directed line pt1→pt2.
        return (pt2.x - pt1.x) * (pt3.y - pt1.y) - (pt2.y - pt1.y) * (pt3.x - pt1.x) < 0;
    }
    #endregion

#endregion
    public List<string> GetListOfUsedPrefabNames()
    {
        List<string> res = new List<string>();
        for (int i = 0; i < NumberOfLoadUnitsX; i++) {
            for (int j = 0; j < NumberOfLoadUnitsY; j++) {
                for (int k = 0; k < NumberOfPlanes; k++) {
                    if (k == TemplatePlaneId) {
                        continue;
                    }
                    foreach (var kv in LoadUnitData[i, j, k]) {
                        if (!res.Contains(kv.Key)) {
                            res.Add(kv.Key);
                        }
                    }
                }
            }
        }
        return res;
    }
    /// <summary>
    /// The template plane is skipped. Keys missing from the library are left out and each is logged
    /// once per call.
    /// </summary>
    public Dictionary<string, PrefabInfo> UsedPrefabsDictionary {
        get {
            var errors = new List<string>();
            Dictionary<string, PrefabInfo> res = new Dictionary<string, PrefabInfo>();
            for (int i = 0; i < NumberOfLoadUnitsX; i++) {
                for (int j = 0; j < NumberOfLoadUnitsY; j++) {
                    for (int k = 0; k < NumberOfPlanes; k++) {
                        if (k == TemplatePlaneId) {
                            continue;
                        }
                        foreach (var kv in LoadUnitData[i, j, k]) {
                            if (!res.ContainsKey(kv.Key)) {
                                if (PrefabLibs.Prefabs.ContainsKey(kv.Key)) {
                                    res[kv.Key] = PrefabLibs.Prefabs[kv.Key];
                                } else {
                                    string error = "Prefab lib has no key for:" + kv.Key;
                                    if (!errors.Contains(error))
                                        errors.Add(error);
                                }
                            }
                        }
                    }
                }
            }
            foreach (string s in errors) {
                GameFlow.LogError(s);
            }
            return res;
        }
    }
    
    //Prefab can be grouping or have a hex code(malformed flags or uses of hexcode with multiple blocks vs saving it) because of the combinative builder.    
    public Dictionary<string, PrefabInfo> UsedTerrainPrefabsDictionary {
        get {
            Dictionary<string, PrefabInfo> prefabDictionary = new Dictionary<string, PrefabInfo>(); //use unique prefab names / key for each plane that has objects that has unique prefab names also
            for (int i = 0; i < NumberOfLoadUnitsX; i++) {
                for (int j = 0; j < NumberOfLoadUnitsY; j++) {
                    for (int k = 0; k < NumberOfPlanes; k++) {
                        if (k == TemplatePlaneId) {
                            continue;
                        }
                        foreach (var kv in LoadUnitData[i, j, k]) {  //kv = key value dictionary. loaded here
                            PrefabInfo pi;
                            if (PrefabLibs.Prefabs.TryGetValue(kv.Key, out pi)) {//if prefab has a match
								// A prefab counts as terrain if it is a multiple block, or if any
								// of its instances carries a neighbour code.
								if (pi.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks || HaveNeighborHexCode(kv.Value)) { ///terrain cubes
                                	if (!prefabDictionary.ContainsKey(kv.Key)) {
                                	    prefabDictionary[kv.Key] = PrefabLibs.Prefabs[kv.Key];
                                    }
                                }
                                        
                            }
							else {
								GameFlow.LogError("No prefab for key:" + kv.Key);
							}
                        }
                    }
                }
            }

            return prefabDictionary;
        }
    }
    
    
    //check active search for loaded prefabs with hex codes, then add to the the prefab dictionary. 
    private bool HaveNeighborHexCode(List<ObjectInfo> objlist) 
    {
        foreach (ObjectInfo o in objlist) {
            if (o.NeighborHexCode != string.Empty) {
                return true; //there is a match
            }
        }
        return false; //there is no match = no hexcode in
    }

    public List<string> GetListOfUsedPrefabNamesInLoadUnitRange(List<ScenePosition> loadUnits)
    {
        List<string> res = new List<string>();
        foreach (ScenePosition loadUnitIndex in loadUnits) {
            int i = loadUnitIndex.X;
            int j = loadUnitIndex.Y;
            // Unit indices outside the grid are skipped without a message.
            if (i < 0 || i >= NumberOfLoadUnitsX || j < 0 || j >= NumberOfLoadUnitsY) {
                continue;
            }

            for (int k = 0; k < NumberOfPlanes; k++) {
                if (k == TemplatePlaneId) {
                    continue;
                }
                foreach (var kv in LoadUnitData[i, j, k]) {
                    if (!res.Contains(kv.Key)) {
                        res.Add(kv.Key);
                    }
                }
            }
        }
        return res;
    }
    public List<string> GetListOfUsedPrefabNamesInLoadUnit(ScenePosition loadUnit)
    {
        List<string> res = new List<string>();
            for (int k = 0; k < NumberOfPlanes; k++) {
                if (k == TemplatePlaneId) {
                    continue;
                }
                foreach (var kv in LoadUnitData[loadUnit.X, loadUnit.Y, k]) {
                    if (!res.Contains(kv.Key)) {
                        res.Add(kv.Key);
                    }
                }
            }
        
        return res;
    }
    public List<SelectedObject> GetAllObjectsOfPrefabTypeInLoadUnit(PrefabInfo prefab, ScenePosition loadUnit)
    {

        List<SelectedObject> res = new List<SelectedObject>();
        for (int k = 0; k < NumberOfPlanes; k++) {
            foreach (var kv in LoadUnitData[loadUnit.X, loadUnit.Y, k]) {
                // The template plane test runs inside the loop, so template entries are enumerated
                // and then skipped.
                if (k == TemplatePlaneId) {
                    continue;
                }
                if (kv.Key == prefab.Name) {                    
                    foreach (var info in kv.Value) {
                        res.Add(new SelectedObject(info, prefab.Name, k));
                    }
                }
            }
        }

        return res;
    }
    public List<ObjectInfo> GetAllObjInfosOfPrefabTypeInLoadUnit(PrefabInfo prefab, ScenePosition loadUnit)
    {

        List<ObjectInfo> res = new List<ObjectInfo>();
        for (int k = 0; k < NumberOfPlanes; k++) {
            float planeOffset = PlaneOffsets[k];
			foreach (var kv in LoadUnitData[loadUnit.X, loadUnit.Y, k]) {
                if (k == TemplatePlaneId) {
                	continue;
                }
                if (kv.Key == prefab.Name) {                    
                    foreach (var info in kv.Value) {
                        // This has a side effect: each returned object's instantiate position is
                        // set to its position moved onto its plane.
                        info.PositionInstantiate = info.Position;
                        info.PositionInstantiate.z += planeOffset;
                        res.Add(info);
                    }
                }
            }
        }

        return res;
    }    
    
    public void RemoveAllObjectsOfPrefabTypeInLoadUnit(PrefabInfo prefab, ScenePosition loadUnit)
    {

    	for (int k = 0; k < NumberOfPlanes; k++) {
            foreach (var kv in LoadUnitData[loadUnit.X, loadUnit.Y, k]) {
                if (k == TemplatePlaneId) {
                    continue;
                }
                if (kv.Key == prefab.Name) {                    
                	kv.Value.Clear();
                }
            }
        }

        
    }
    /// <summary>
    /// Smartly update all LEData from a collection of prefab names
    /// this method requires that the prefab name is still used in the data (the else clause tells so)
    /// And copy all new components.  //component and Attribute to add
    /// 
    /// </summary>
    /// <param name="prefabGameObjectsUsed"></param>
    /// <param name="allPrefabGameObjectsByPrefabName"></param>
    public void SmartUpdateComponents(List<string> prefabGameObjectsUsed, Dictionary<string, GameObject> allPrefabGameObjectsByPrefabName)
    {
        foreach (string prefabName in prefabGameObjectsUsed) {
            if (allPrefabGameObjectsByPrefabName.ContainsKey(prefabName)) {
                var prefabGameObject = allPrefabGameObjectsByPrefabName[prefabName];
                if (prefabGameObject != null) {
                    //search each load unit
                    for (int i = 0; i < NumberOfLoadUnitsX; i++) {
                        for (int j = 0; j < NumberOfLoadUnitsY; j++) {
                            for (int k = 0; k < NumberOfPlanes; k++) {
                                if (k == TemplatePlaneId) {
                                    continue;
                                }
                                if (LoadUnitData[i, j, k].ContainsKey(prefabName)) {
                                    foreach (var objInfo in LoadUnitData[i, j, k][prefabName]) {
                                        objInfo.SmartUpdateComponentsAndAttributes(prefabGameObject);
                                    }
                                }
                            }
                        }
                    }
                } else {
                    GameFlow.LogWarning("All objects of type [" + prefabName + "] will be deleted: prefab GameObject is null!.");
                }
            } else {
                GameFlow.LogWarning("All objects of type [" + prefabName + "] will be deleted: No Corresponding prefab.");
            }
        }
    }

    /// <summary>
    /// Both tables get a fresh empty dictionary for every plane, which replaces anything held
    /// before.
    /// </summary>
    private void ClearAllocateColliders()
    {
        CollidersByMultipleBlockByPlane = new Dictionary<string, List<Collider2D>>[NumberOfPlanes];
        TerrainCubeCollidersByGroupingNameByPlane = new Dictionary<string, List<Collider2D>>[NumberOfPlanes];
        for (int p = 0; p < NumberOfPlanes; p++) {
            CollidersByMultipleBlockByPlane[p] = new Dictionary<string, List<Collider2D>>();
            TerrainCubeCollidersByGroupingNameByPlane[p] = new Dictionary<string, List<Collider2D>>();
        }
    }
    public Dictionary<string, List<Collider2D>>[] CollidersByMultipleBlockByPlane; //colliders by multiple block prefab name, for each plane
    public Dictionary<string, List<Collider2D>>[] TerrainCubeCollidersByGroupingNameByPlane; //colliders by grouping name, for each plane

    /// <summary>
    /// rebuild the neighboring codes of the multiple blocks and generate their colliders
    /// </summary>
    public void UpdateMultipleBlocksNeighboringAndColliders()
    {
		// An empty collider grouping table only logs a warning. Every block then gets a per-prefab
		// collider.
		if (_prefabLib.CollidersGrouping.Count == 0) {
			UnityEngine.Debug.LogWarning("_prefabLib.CollidersGrouping.Count == 0 ");
		}
		// The collider tables are rebuilt from nothing on each call, so colliders that were loaded
		// from file are replaced by generated ones.
		ClearAllocateColliders();
        var prefabs = UsedPrefabsDictionary;
        var prefabNames = new List<string>();
        foreach (PrefabInfo p in UsedPrefabsDictionary.Values) {
            if (p.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks)
                prefabNames.Add(p.Name);
        }
        
        for (int plane = 0; plane < NumberOfPlanes; plane++) {
			if (!IsPlayingPlane(plane)) {
				//no colliders for this type of plane
				continue;
			}
            //init multiple blocks colliders for colliders gouping specified in the prefab library
            //group : multipleBlockColliders
            Dictionary<string, MultipleBlockColliders> groupNameCollidersPair = new Dictionary<string, MultipleBlockColliders>();
            foreach (string ss in _prefabLib.CollidersGrouping.Keys) {
                groupNameCollidersPair[ss] = new MultipleBlockColliders();
            }
            
			foreach (var kv in prefabs) {
    			//rebuild the neighboring relationship
			    PrefabInfo prefab = kv.Value;
			    //prefabDictionary with unique entries 
			    if (prefab.PrefabType != PrefabInfo.TypePrefab.MultipleBlocks)
			        continue;
			
			    //retrieve the style chosen in the prefab library
			    var groupingType = prefab.MutipleBlocksGroupingType;
				var generatedCollidersByPlane = new MultipleBlockColliders(); //for one plane/per prefab type
				
			    //collect blocks at all load unit scale		
			    for (int i = 0; i < NumberOfLoadUnitsX; i++) {
			        for (int j = 0; j < NumberOfLoadUnitsY; j++) {
			            if (LoadUnitData[i, j, plane].ContainsKey(prefab.Name)) {
			
			                //set up each load unit to have a NeighborDictionary initialized
			                //with at least one entry for each entry of the grouping type
			                var NeighborGroup = new Dictionary<string, List<ObjectInfo>>();
			                if (PrefabLibs.MultBlocksGroupingTypes.MultipleBlocksGrouping.ContainsKey(groupingType)) {
			                    foreach (var pair in PrefabLibs.MultBlocksGroupingTypes.MultipleBlocksGrouping[groupingType]) {
			
			                        //only islands with variance have to be indexed
			                        if (pair.Value.Count > 1) {
			                            NeighborGroup[pair.Key] = new List<ObjectInfo>();
			                        }
			                    }
			                
			                } 
			                else {
			                    GameFlow.LogError("UpdateMultipleBlocksNeighboringAndColliders Unknown MultipleBlocksGrouping " + groupingType);
			                }
			
			                //for all the objects of this type
			                foreach (ObjectInfo o in LoadUnitData[i, j, plane][prefab.Name]) {
								
			                    // The grid position has to be refreshed before the neighbour code
			                    // is computed, because both the code and the collider blocks use
			                    // it.
			                    o.UpdatePositionInGrid();
			                    //set up the neighbor code
			                    //adjust to load units positions if necessary
			                    UpdateNeighborCode(o, o.PositionInGrid, i, j, plane, prefabNames);
			
			                    //fill in the list of object for each neigbor code => index in the grouping table
			                    if (NeighborGroup.ContainsKey(o.NeighborHexCode)) {
			                        NeighborGroup[o.NeighborHexCode].Add(o);
			                    }
			
			                    //collect colliders
			                    bool addedToGroups = false;
			                    // A block goes into every collider grouping that lists its prefab.
			                    // Only blocks in no grouping get the per-prefab collider.
			                    foreach (KeyValuePair<string, List<string>> pair in _prefabLib.CollidersGrouping) {
			                        if (pair.Value.Contains(prefab.Name)) {
			                            groupNameCollidersPair[pair.Key].AddBlock(o.PositionInGrid);
										addedToGroups = true;
			                        }
			                    }
			
			                    if (!addedToGroups) { // for this type
			                        generatedCollidersByPlane.AddBlock(o.PositionInGrid);
			                    }
								
			
			                }
			
			                //update 1 group at a time
			                foreach (var grouping in NeighborGroup) {
			                    string hexKey = grouping.Key;
								//we know this one is available because we filled in our neighbor groups according to types and
			                    //this grouping came from keys present keys in types
			                    var listOfGroupingInfo = PrefabLibs.MultBlocksGroupingTypes.MultipleBlocksGrouping[groupingType][hexKey];
			                    MultipleBlocks.UpdateBlockGrouping(hexKey, grouping.Value, listOfGroupingInfo);
			                }
			            }
			        }
			    }

				//after collecting all objects of a specific type, generate a collider at each location and find its boundaries
				//the resulting collider has not been rotated so it will only apply for 90 degrees tiles
				List<Collider2D> generatedColliders = generatedCollidersByPlane.GenerateColliders();
				
				// Prefabs that produce no collider get no entry, so callers need to test for the
				// key.
				if (generatedColliders.Count > 0) {
				//set the colliders to use for the prefab at the specified plane  
					CollidersByMultipleBlockByPlane[plane][prefab.Name] = generatedColliders;  
				}
			}//end foreach bloxel prefab
            //generate the colliders of each colliders grouping
			foreach (KeyValuePair<string, MultipleBlockColliders> blockColliders in groupNameCollidersPair) {
				LogFacade.debug(LogFacade.Context.LEData, "Colliders By GRouping name=" + blockColliders.Key);
				
				//contains all the colliders of that type
				var genColl = blockColliders.Value.GenerateColliders();
				
				if (genColl.Count > 0) {
					TerrainCubeCollidersByGroupingNameByPlane[plane][blockColliders.Key] = genColl;
				}
			}
        }
    }
    /// <summary>
    /// Update the neigbor code (bit map)
    /// Tiles like islands need to know how tiles they are connected to.
    /// North, East, South, West
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="indexPosition"></param>
    /// <param name="loadUnitsX"></param>
    /// <param name="loadUnitsY"></param>
    /// <param name="planeId"></param>
    /// <param name="prefabName"></param>
    public void UpdateNeighborCode(ObjectInfo obj, ScenePosition indexPosition, int loadUnitsX, int loadUnitsY, int planeId, string prefabName)
    {

        int n = Contains((indexPosition.X), (indexPosition.Y + 1), loadUnitsX, loadUnitsY, planeId, prefabName) ? 1 : 0;
        int e = Contains((indexPosition.X + 1), (indexPosition.Y), loadUnitsX, loadUnitsY, planeId, prefabName) ? 1 : 0;
        int s = Contains((indexPosition.X), (indexPosition.Y - 1), loadUnitsX, loadUnitsY, planeId, prefabName) ? 1 : 0;
        int w = Contains((indexPosition.X - 1), (indexPosition.Y), loadUnitsX, loadUnitsY, planeId, prefabName) ? 1 : 0;
    
		// The four orthogonal neighbours are packed as bits N=8, E=4, S=2, W=1 and written as one
		// uppercase hex digit. For example, neighbours to the north and west only give 8+1 = 9, or
		// "9", and a tile with no neighbours gets "0".
		obj.NeighborHexCode = ((n*8) + (e*4) + (s*2) + w).ToString("X");
        obj.NeighborDiagonalMissing = false;

 		// "F" means all four sides are filled. Only then are the diagonals checked, and
 		// NeighborDiagonalMissing is true when any one of the four corners is empty. For every
 		// other code it stays false.
 		if (obj.NeighborHexCode == "F") {
			//north east a
			obj.NeighborDiagonalMissing = !Contains((indexPosition.X + 1), (indexPosition.Y + 1), loadUnitsX, loadUnitsY, planeId, prefabName)
			//south east
			|| !Contains((indexPosition.X + 1), (indexPosition.Y - 1), loadUnitsX, loadUnitsY, planeId, prefabName)
			//south west
			|| !Contains((indexPosition.X - 1), (indexPosition.Y - 1), loadUnitsX, loadUnitsY, planeId, prefabName)
			//north west
			|| !Contains((indexPosition.X - 1), (indexPosition.Y + 1), loadUnitsX, loadUnitsY, planeId, prefabName);
		}
	}
	//same as above for a list of prefab names
    public void UpdateNeighborCode(ObjectInfo obj, ScenePosition indexPosition, int loadUnitsX, int loadUnitsY, int planeId, List<string> prefabNames)
    {
        int n = Contains((indexPosition.X), (indexPosition.Y + 1), loadUnitsX, loadUnitsY, planeId, prefabNames) ? 1 : 0;
        int e = Contains((indexPosition.X + 1), (indexPosition.Y), loadUnitsX, loadUnitsY, planeId, prefabNames) ? 1 : 0;
        int s = Contains((indexPosition.X), (indexPosition.Y - 1), loadUnitsX, loadUnitsY, planeId, prefabNames) ? 1 : 0;
        int w = Contains((indexPosition.X - 1), (indexPosition.Y), loadUnitsX, loadUnitsY, planeId, prefabNames) ? 1 : 0;
    
		// This is the same N=8, E=4, S=2, W=1 packing as the single-name overload. Here a
		// neighbour counts if any of the listed prefabs sits there, so different block prefabs
		// join up with each other.
		obj.NeighborHexCode = ((n*8) + (e*4) + (s*2) + w).ToString("X");
        obj.NeighborDiagonalMissing = false;

 		if (obj.NeighborHexCode == "F") {
			//north east a
			obj.NeighborDiagonalMissing = !Contains((indexPosition.X + 1), (indexPosition.Y + 1), loadUnitsX, loadUnitsY, planeId, prefabNames)
			//south east
			|| !Contains((indexPosition.X + 1), (indexPosition.Y - 1), loadUnitsX, loadUnitsY, planeId, prefabNames)
			//south west
			|| !Contains((indexPosition.X - 1), (indexPosition.Y - 1), loadUnitsX, loadUnitsY, planeId, prefabNames)
			//north west
			|| !Contains((indexPosition.X - 1), (indexPosition.Y + 1), loadUnitsX, loadUnitsY, planeId, prefabNames);
		}
	}

    bool Contains(int posX, int posY, int loadUnitsX, int loadUnitsY, int planeId, string prefabName)
    {
        //if there is an object at the position in the current LoadUnitData we return true
        if (ContainsPosition(posX, posY, loadUnitsX, loadUnitsY, planeId, prefabName)) {
            return true;
        }
        
        //if coordinates do not make us overflow we check the higher and lower load unit range for an object
        //this is to handle borders between load units
        if (loadUnitsX > 0) {
            if (ContainsPosition(posX, posY, loadUnitsX - 1, loadUnitsY, planeId, prefabName)) {
                return true;
            }
        }
        // The upper bound uses the backing field, which is the same value as NumberOfLoadUnitsX.
        // It keeps the +1 index inside the array on the last column.
        if (loadUnitsX < _numberOfLoadUnitsX - 1) {
            if (ContainsPosition(posX, posY, loadUnitsX + 1, loadUnitsY, planeId, prefabName)) {
                return true;
            }
        }
        if (loadUnitsY > 0) {
            if (ContainsPosition(posX, posY, loadUnitsX, loadUnitsY - 1, planeId, prefabName)) {
                return true;
            }
        }
        if (loadUnitsY < _numberOfLoadUnitsY - 1) {
            if (ContainsPosition(posX, posY, loadUnitsX, loadUnitsY + 1, planeId, prefabName)) {
                return true;
            }
        }
        return false;
    }
    //same as above for a list of prefab names
    bool Contains(int posX, int posY, int loadUnitsX, int loadUnitsY, int planeId, List<string> prefabNames)
    {
        //if there is an object at the position in the current LoadUnitData we return true
        if (ContainsPosition(posX, posY, loadUnitsX, loadUnitsY, planeId, prefabNames)) {
            return true;
        }
        
        //if coordinates do not make us overflow we check the higher and lower load unit range for an object
        //this is to handle borders between load units
        if (loadUnitsX > 0) {
            if (ContainsPosition(posX, posY, loadUnitsX - 1, loadUnitsY, planeId, prefabNames)) {
                return true;
            }
        }
        if (loadUnitsX < _numberOfLoadUnitsX - 1) {
            if (ContainsPosition(posX, posY, loadUnitsX + 1, loadUnitsY, planeId, prefabNames)) {
                return true;
            }
        }
        if (loadUnitsY > 0) {
            if (ContainsPosition(posX, posY, loadUnitsX, loadUnitsY - 1, planeId, prefabNames)) {
                return true;
            }
        }
        if (loadUnitsY < _numberOfLoadUnitsY - 1) {
            if (ContainsPosition(posX, posY, loadUnitsX, loadUnitsY + 1, planeId, prefabNames)) {
                return true;
            }
        }
        return false;
    }
    bool ContainsPosition(int posX, int posY, int loadUnitsX, int loadUnitsY, int planeId, string prefabName)
    {
        if (LoadUnitData[loadUnitsX, loadUnitsY, planeId].ContainsKey(prefabName)) {
            foreach (var data in LoadUnitData[loadUnitsX, loadUnitsY, planeId][prefabName]) {
                // Positions are rounded to whole tiles before they are compared. A block at x =
                // 3.4 matches posX 3, and one at 3.6 matches 4.
                if (Math.Round(data.Position.x) == posX) {
                    if (Math.Round(data.Position.y) == posY) {
                        return true;
                    }
                }
            }
        }
        return false;
    }
    bool ContainsPosition(int posX, int posY, int loadUnitsX, int loadUnitsY, int planeId, List<string> prefabNames)
    {
        foreach (string prefabName in prefabNames) {
            if (ContainsPosition(posX, posY, loadUnitsX, loadUnitsY, planeId, prefabName)) {
                return true;
            }
        }
        return false;
    }
    
    //convert a position in world coordinates to grid position in loadunits X,Y
    public ScenePosition GetLoadUnitNumberForObjectPosition(Vector3 Position)
    {
        //determine in wich load unit it should be added.
        int xInd = (int) ((Position.x - _minX)/LevelScreenSizeX);
        int yInd = (int) ((Position.y - _minY)/LevelScreenSizeY);

        //stop the index from overflowing on the last block.
        xInd = Mathf.Clamp(xInd, 0, NumberOfLoadUnitsX - 1);
        yInd = Mathf.Clamp(yInd, 0, NumberOfLoadUnitsY - 1);
        
        return new ScenePosition(xInd, yInd);
    }

    public List<SelectedObject> GetObjectsOfTypePrefab(PrefabInfo.TypePrefab ptype)
    {
        List<SelectedObject> objectsFound = new List<SelectedObject>();
        //test each type of object
        foreach (var kv in UsedPrefabsDictionary) {
            PrefabInfo prefab = kv.Value;
            if (prefab.PrefabType != ptype) {   
                continue;
            }
            //if it is the right type we search in each load unit
            for (int k = 0; k < NumberOfPlanes; k++) {
                objectsFound.AddRange(GetObjectsOfTypePrefabInPlane(ptype, k));
            }
            break;
        }

        return objectsFound;
    }
    public List<SelectedObject> GetObjectsOfTypePrefabInPlane(PrefabInfo.TypePrefab ptype, int planeId)
    {
        List<SelectedObject> objectsFound = new List<SelectedObject>();
        //test each type of object
        foreach (var kv in UsedPrefabsDictionary) {
            PrefabInfo prefab = kv.Value;
            if (prefab.PrefabType != ptype) {
                continue;
            }

            for (int i = 0; i < NumberOfLoadUnitsX; i++) {
                for (int j = 0; j < NumberOfLoadUnitsY; j++) {
                    if (LoadUnitData[i, j, planeId].ContainsKey(prefab.Name)) {
                        foreach (var obj in LoadUnitData[i, j, planeId][prefab.Name]) {
                            objectsFound.Add(new SelectedObject(obj, prefab.Name, planeId));
                        }
                    }
                }
            }
        }
        return objectsFound;
    }
    
    //move all selected objects by the offset
    public void MoveSelectedObjects(Vector3 offset)
    {
        for (int k = 0; k < NumberOfPlanes; k++) {
            foreach (var kv in UsedPrefabsDictionary) {
                PrefabInfo prefab = kv.Value;
                
                for (int i = 0; i < NumberOfLoadUnitsX; i++) {
                    for (int j = 0; j < NumberOfLoadUnitsY; j++) {
                        if (LoadUnitData[i, j, k].ContainsKey(prefab.Name)) {
                            foreach (var obj in LoadUnitData[i, j, k][prefab.Name]) {
                                if (obj.Selected) {
                                    obj.Position += offset;
                                }
                            }
                        }
                    }
                }           
               
            }
        }
    }

#region Functions used to extract property from the level data such as night lighting or background

#region properties for PrefabInfo that exist, represent a parallax prefab or provide light themes 
    public PrefabInfo GetPrefabToInstantiateForParalaxInTheme()
    {
        //from the theme name, retrieve from the library it's Theme info element
        if (PrefabLibs.Themes.ContainsKey(ThemeName)) {
            PrefabThemeInfo themeInfo = PrefabLibs.Themes[ThemeName];

            // An empty skybox name means the theme has no paralax.
            if (themeInfo.Skybox.Length == 0)
                return null; 
            PrefabInfo prefabInfo = PrefabLibs.GetPrefabByName(themeInfo.Skybox);
            if (prefabInfo == null) {
            	//"None" prefab always in your prefab library, replaced by null reference 
                if (ThemeName.ToLower() != "none") {
                    UnityEngine.Debug.LogError("Paralax not found " + themeInfo.Skybox);
                }
                return null;
            }

            return prefabInfo;
        } else {
            return null;
        }

    }
    /// <summary>
    /// return the lighting prefab of the current theme, null if there is none
    /// </summary>
    /// <returns></returns>
    public PrefabInfo GetPrefabToInstantiateForLightInTheme()
    {
        //from the theme name, retrieve from the library it's Theme info element
        if (PrefabLibs.Themes.ContainsKey(ThemeName)) { 
            PrefabThemeInfo themeInfo = PrefabLibs.Themes[ThemeName];// themeInfo = the value of the theme name
            
            // A missing or "none" lighting name means the theme has no light prefab, and it gives
            // a warning.
            if (string.IsNullOrEmpty(themeInfo.Lighting) ||  //skip these checks in light theme
            	themeInfo.Lighting.ToLower() == "none") {
                UnityEngine.Debug.LogWarning("No light theme for theme: " + ThemeName + "!!!"); //none theme (fog no light)
                return null;
            }
            PrefabInfo prefabInfo = PrefabLibs.GetPrefabByName(themeInfo.Lighting);
	            if (prefabInfo == null) {
	            	//"None" prefab always in your prefab library, replaced by null reference 
	                if (ThemeName.ToLower() != "none") {
	                    UnityEngine.Debug.LogError("Lighting theme not found '" + themeInfo.Lighting+ "'");
	                }
	                return null;
	            }
	            return prefabInfo;
        }else {
            return null;
        }
    }
    #endregion
	

#endregion

#region Functions used to iterate thought the level

	public void WalkLoadUnitRangeForPlane(int planeID, int LU_X0, int LU_X1, int LU_Y0, int LU_Y1, IObjectInfoWalker w)
	{
        //search each load unit
        for (int i = LU_X0; i < LU_X1; i++) {
            for (int j = LU_Y0; j < LU_Y1; j++) {
                foreach (var kv in LoadUnitData[i, j, planeID]) {
                    if (kv.Value == null || kv.Value.Count <= 0) {
                        continue; //skip this type of object
                    }

                	PrefabInfo prefab = kv.Value[0].Prefab;
                	w.SetupFromPrefab(prefab); //tell the walker to get ready for a new prefab type to operate in
        			// The loop runs by index and the element is written back, so a walker may
        			// replace the object through its ref parameter.
        			for (int iObject = 0; iObject < kv.Value.Count; iObject++) {
        				ObjectInfo obj = kv.Value[iObject];
        				w.Walk(prefab, ref obj);
        				kv.Value[iObject] = obj;
        			}

                }
            }
		}
	}
	
	public void WalkAllObjectsInAllPlanes(IObjectInfoWalker w)
	{
        for (int p = 0; p < NumberOfPlanes; p++) {
			WalkLoadUnitRangeForPlane(p, 0,  NumberOfLoadUnitsX, 0,  NumberOfLoadUnitsY, w);
        }		
	}
	public void WalkLoadUnitRangeForPlane(int planeID, int LU_X0, int LU_X1, int LU_Y0, int LU_Y1, ISelectedObjectWalker w)
	{
        //search each load unit
        for (int i = LU_X0; i < LU_X1; i++) {
            for (int j = LU_Y0; j < LU_Y1; j++) {
                foreach (var kv in LoadUnitData[i, j, planeID]) {
                    if (kv.Value == null || kv.Value.Count <= 0) {
                        continue; //skip this type of object
                    }

                	PrefabInfo prefab = kv.Value[0].Prefab;
                	w.SetupFromPrefab(prefab); //tell the walker to get ready for a new prefab type to operate in
        			for (int iObject = 0; iObject < kv.Value.Count; iObject++) {
        				ObjectInfo o = kv.Value[iObject];
        				SelectedObject select = new SelectedObject(o, kv.Key, planeID);
        				w.Walk(prefab, ref select);
        				// The original object is written back. Changes the walker makes to the
        				// SelectedObject's object reference are not stored.
        				kv.Value[iObject] = o;
        			}

                }
            }
		}
	}
	
	public void WalkAllObjectsInAllPlanes(ISelectedObjectWalker w)
	{
        for (int p = 0; p < NumberOfPlanes; p++) {
			WalkLoadUnitRangeForPlane(p, 0,  NumberOfLoadUnitsX, 0,  NumberOfLoadUnitsY, w);
        }		
	}  

    /// <summary>
    /// Updates the fog color in render settings (the scene) for the current theme
    /// </summary>
    public void SetFogForTheme()
    {
		GameFlow.Log("LEData SetFogColorForTheme(" + ThemeName + ")");
        if (!PrefabLibs.Themes.ContainsKey(ThemeName)) {
            GameFlow.LogError("SetFogColorForTheme(): PrefabLibs.Themes.ContainsKey(themeName) == false");
            return;
        }
        
		// The fog is always applied in linear mode, using the theme's near and far distances.
		SetFog.Apply(PrefabLibs.Themes[ThemeName].FogColor,
					 PrefabLibs.Themes[ThemeName].FogNearDistance,
					 PrefabLibs.Themes[ThemeName].FogFarDistance,
					 FogMode.Linear);
	}
	public Color GetFogColorForTheme()
	{
		Color fogColor = RenderSettings.fogColor;
		if (!PrefabLibs.Themes.ContainsKey(ThemeName)) {
            GameFlow.LogError("SetFogColorForTheme(): PrefabLibs.Themes.ContainsKey(themeName) == false");
            return fogColor;
        }
        try {
			fogColor = PrefabLibs.Themes[ThemeName].FogColor;
        }catch (Exception e) {
            GameFlow.LogError(e.Message);
        }
        return fogColor;
	}
#endregion

#region functions used to move objects on their valid plane
    //objects of that type are moved on the plane matching their z position
    public void SortAllObjectsOfTypeInAllPlanes(PrefabInfo prefab)
    {
        for (int i = 0; i < NumberOfLoadUnitsX; i++) {
            for (int j = 0; j < NumberOfLoadUnitsY; j++) {
                ScenePosition index = new ScenePosition(i, j);
                List<SelectedObject> objs = GetAllObjectsOfPrefabTypeInLoadUnit(prefab, index);
                // Every instance in the unit is taken out and added again by z. An object within
                // tolerance of a plane has that plane's offset removed from its z. An object that
                // matches no plane goes to the Unity plane.
                RemoveAllObjectsOfPrefabTypeInLoadUnit(prefab, index);
                foreach (SelectedObject o in objs) {
                    bool found = false;
                    for (int p = 0; p < NumberOfPlanes; p++) {
                        if (p == TemplatePlaneId) {
                            continue;
                        }

                        float pz = o.Obj.Position.z;
                        float prefabplaneoffset = PlaneOffsets[p];
                        //difference between the object z and the current plane is under the tolerance
                        if (Math.Abs(pz - prefabplaneoffset) < PlaneTolerance) {
                            o.PlaneID = p;
                            o.Obj.AddToPosition(new Vector3(0f, 0f, -prefabplaneoffset));
                            found = true;
                            Add(o);
                            break;
                        }
                    }
                    if (!found) {
                        o.PlaneID = UnityPlaneId;
                        Add(o);
                    }
                }

            }
        }
    }
    //run on all user prefabs to find a suitable position
    public void SortAllObjectsInAllPlanes()
    {
        foreach (var kv in UsedPrefabsDictionary) {
            SortAllObjectsOfTypeInAllPlanes(kv.Value); // ignored for template plane.
        }
    }

#endregion	
	
#region Query the Level dat for what objects it has

    public List<SelectedObject> GetAllObjectsInPlane(int planeID)
    {
        List<SelectedObject> res = new List<SelectedObject>();
        //test each load unit
        for (int i = 0; i < NumberOfLoadUnitsX; i++) {
            for (int j = 0; j < NumberOfLoadUnitsY; j++) {
                foreach (var pair in LoadUnitData[i, j, planeID]) {
                    foreach (var obj in pair.Value) {
                        res.Add(new SelectedObject(obj, pair.Key, planeID));                        
                    }
                }
            }
        }
        return res;
    }
    //return a dictionary by prefab names of ALL the objects in a given plane.
    public Dictionary<string, SelectedObject> GetAllObjectsInPlaneDictionary(int planeID)
    {
        var res = new Dictionary<string, SelectedObject>();
        //test each load unit
        for (int i = 0; i < NumberOfLoadUnitsX; i++) {
            for (int j = 0; j < NumberOfLoadUnitsY; j++) {
                foreach (var pair in LoadUnitData[i, j, planeID]) {
                    foreach (ObjectInfo obj in pair.Value) {
                        // One entry per prefab name. When there are several objects of a name, the
                        // last one visited wins.
                        res[pair.Key] = new SelectedObject(obj, pair.Key, planeID);                        
                    }
                }
            }
        }
        return res;
    }
    /// <summary>
    /// Get a list of object prefab names within the LEData that are member of a DraraRex DLC
    /// </summary>
    /// <returns></returns>
    public List<string> GetListPrefabNamesDownloadedByComponents()
    {
        var w = new GatherPrefabDownloadedByComponentsWalker();
        //collect all used prefabs
        WalkAllObjectsInAllPlanes(w);
        return w.GetListPrefabDownloadedByComponents(UsedPrefabsDictionary);
    }
    /// <summary>
    /// Merging this LEData object with another LEData without affecting this existing LEData.
    /// Will add objects by their unique ids, so you can load a "big world" design along with a
    /// "collapsing" world design, and still have all the objects without
    /// messing up collision layouts of "merged" objects.
    /// The master must have collision layouts ready because:
    /// MultipleBlockColliders will be coalesced, but the original map could contain collapsing colliders 
    /// disposed across the new map.
    /// </summary>
    /// <param name="leData2"></param>
    public void Merge(LEData leData2)
    {
        GameFlow.Log("Merge LEData");
        var prefabNames = leData2.GetListOfUsedPrefabNames();
        foreach (var s in prefabNames) {
            GameFlow.Log("Merge LEData for prefab:" +s);
            var objInfos = leData2.GetDictionnaryOfObjectsOfPrefabNameInAllPlanesByID(s);
            SelectedObject myObjInfos;
            var thisObjInfos = GetDictionnaryOfObjectsOfPrefabNameInAllPlanesByID(s);
            foreach (var kv in objInfos) {
                // Only ids that are not yet present for this prefab are added. Objects that
                // already exist are left unchanged.
                if (thisObjInfos.TryGetValue(kv.Key, out myObjInfos)) {                    
                } else {
                    Add(kv.Value);
                    GameFlow.Log("A new " + s + "with id=" + kv.Key+ " was added!");
                }
            }
        }
    }
    /// <summary>
    /// Check if gameObject is a parent of the gobj gameobject
    /// </summary>
    /// <param name="potentialParentGo"></param>
    /// <param name="gobj"></param>
    /// <returns></returns>
    public bool IsGameObjectParent(GameObject potentialParentGo, GameObject gobj)
    {
        if (gobj.transform.parent == null) {
            return false;
        }
        // Only proper ancestors count, so an object is never its own parent.
        for (var tparent = gobj.transform.parent; tparent != null; tparent = tparent.transform.parent) {
            if (tparent.gameObject.GetInstanceID() == potentialParentGo.GetInstanceID())
                return true;
        }
        return false;
    }
#endregion
#region level data bug fixing
    public void FixOverlappingTerrainCubes()
    {
        var terrainPrefabs = UsedTerrainPrefabsDictionary;
        var terrainCubeInfo = new List<SelectedObject>();
        var fenceMeshInfo = new List<SelectedObject>();

        foreach (var kv in terrainPrefabs) {
          if (kv.Value.SolidObject) {
                terrainCubeInfo.AddRange(GetAllObjectsOfPrefabNameInAllPlanes(kv.Key));
          } else {
                fenceMeshInfo.AddRange(GetAllObjectsOfPrefabNameInAllPlanes(kv.Key));
            }
        }

        var occupiedTiles = new Dictionary<ScenePosition, int>();
        var fenceMeshes = new Dictionary<ScenePosition, int>();
        var removalList = new List<SelectedObject>();
        // Solid terrain is counted first. A non-solid tile is then removed when its grid cell
        // already holds any terrain, or another non-solid tile that came earlier.
        foreach (var it in terrainCubeInfo) {
            var position = it.Obj.PositionInGrid;

            if (!occupiedTiles.ContainsKey(position)) {
                occupiedTiles[position] = 1;
            } else {
                ++occupiedTiles[position];
            }
        }

        foreach (var terrain in fenceMeshInfo) {
            var position = terrain.Obj.PositionInGrid;
            bool overlapsOtherTerrain = false;

            if (!occupiedTiles.ContainsKey(position)) {
                occupiedTiles[position] = 1;
            } else {
                overlapsOtherTerrain = true;
                ++occupiedTiles[position];
            }

            if (!fenceMeshes.ContainsKey(position)) {
                fenceMeshes[position] = 1;
            } else {
                overlapsOtherTerrain = true;
                ++fenceMeshes[position];
            }

            if (overlapsOtherTerrain) {
                removalList.Add(terrain);
            }
        }

        foreach (var terrain in removalList) {
            Debug.LogWarning("Removing " + terrain.Obj.Prefab.Name + " at pos " + terrain.Obj.PositionInGrid.X + ", " + terrain.Obj.PositionInGrid.Y);
            Remove(terrain);
        }
    }
#endregion    //LEDATA Members
	public Dictionary<string, List<ObjectInfo>>[,,] LoadUnitData;

	public bool House;
	public Vector2 MapNumScreens = new Vector2(1, 1);
	public string ThemeName = "";
	public string ThemeSoundName = "";
	public string HouseBackgroundImageName = "";
	public List<ObjectInfo> HouseDrawableTiles = new List<ObjectInfo>();
	
	/// <summary>
	/// The library must be set before Clear, which reads its default theme names.
	/// </summary>
	public LEData(PrefabLibrary prefabLib)
	{
		
		_readXmlVersion = LatestXmlVersion;
		_prefabLib = prefabLib;
		SetPlanesInfo();
		Clear();
	}
	public LEData()
	{
		_readXmlVersion = LatestXmlVersion;
		// Without a library argument, an empty default library is used.
		_prefabLib = new PrefabLibrary();
		SetPlanesInfo();
		Clear();
	}
}
