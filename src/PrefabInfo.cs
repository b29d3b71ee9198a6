using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;

/// <summary>
/// This class add information no unity prefabs for previews and szes in level editor.
/// It has two types of constructosr. One for BundleDataExtarctor.cs and one for LevelEditorMapLoader.
/// </summary>
public class PrefabInfo : IDisposable
{
    public const string SpawnPointName = "Spawn point";
    /// <summary>
    /// Static, so switching it changes OffsetInstantiation for every instance at once.
    /// </summary>
    public static bool EnableFloorHandling = true;

    public enum TypePrefab
    {
        Standard,           //Standrad prefab
        Character,          //MonkeyAvatar
        MultipleBlocks,     //Must have comtaining component
        Bridge,             //Must have Bridge component to determinte if it's a bridge.
        MainCamera,
        SpawnPoint,        //Level spawn point
        SpawnController,    //Spawn controller. This is a gameobject that contains many spawnCamp prefabs as child objects. 
        Light,
        Paralax,            //Paralax object has script Paralax attached to serialize. 
        FreeCam,
        MonkeyAvatarTest,
        Enemy,
        Font,
        House,
        Texture,            //This prefabs are created in TextureMesher.  It has PrefabTexture component attached.
        Unknown,
        Background,
        LeverChain,
        Dynamic
    }

    
    /// <summary>
    /// Check if asset bundle is loaded.   
    /// In unity Editor, will always return trye.
    /// Other vaialbes should not be called.. GameFlow._sceneData assetbundles are not set before
    /// Application is runing in game mode!
    /// </summary>
    public bool IsLoaded
    {
        // Outside play mode this is always true; in play mode a name missing from the scene's
        // bundle list counts as not loaded.
        get
        {
            if (Application.isPlaying)
            {
                AssetBundleDownload assetBundleDownload;
                if (GameFlow.SceneData.AssetBundleObjects.TryGetValue(_name, out assetBundleDownload))
                    return assetBundleDownload.IsLoaded;
                return false;
            }
            else
                return true;
        }
    }

    private MeshCombinePrefab.MeshcombineType _meshCombineType;
    private bool _destroyGameObjectAfterMeshCombine;

    #region Variables
    private PrefabInfo.TypePrefab _prefabType;

    public string _name;                    //prefab name. name can be added to library
    private BrushTabInfo.LevelEditorToolTab _toolTab;    //toolbar tab to add preview to
    private int _sortingOrder;              //order in tool bar
    private string _pathForUnityEditor;     //prefab source path for unity editor loading, string is used because full path will change in AP
    private string _objectRootName;         //Some multiple block level data has level prefabs added in root as child objects, but until
                                            //last moment it is not clear do they make part of object or not (depending what part of map
                                            //is used) So we can add empty game object tagged with ObjectType and all objects (junk) selected
                                            //will be added to that section in root.
    private MultipleBlocksGroupingTypes.GroupingTypes _mutipleBlocksGroupingType;
    private bool _solidObject;
    private Vector3 _offsetInstantiation;   //If initial object bounding collider will be != as terrain collider size
    private bool _haveServerCollision;
    private Vector3 _serverOffset;
    private Vector3 _serverSize;            //Bounding box size that server will use.
    private int _bundleFileSizeKb;          //Asset bundle size in kb. we can check size using Unity editor and BundlerMapper tool. Ex in 
                                            //AP_BundleMapper.txt file we have:
                                            //"LevelTiles/LEObject_164_1.unity3d": 40kb
    private Vector3 _prefabInitialRotation;
    private Vector3 _prefabInitialScale;
    private Vector3 _objectSize;             //Bounding box size
    private float _objectFloorHeight;
    private string _componentsXml;
    private List<Vector3> _objectBodyPositions;
    public string Tag;
    private string _guiName;
    private Texture2D _textureLevelEditorMap;
    private Texture2D _textureLevelEditorBrush;
    private PrefabHouseBuilder.BuilderType _houseBuilderType;
    private bool _isBridge;
    private Vector3 _bridgeDetectorOffset; //Used for bridges. Detects if bridge height and angle are acceptable
    
    /// <summary>
    /// Set to false if you can't use full tilemesh reuse because texture or something else does not match. Ex. play star texture
    /// Can be added but can't be used to top object generation.
    /// </summary>
    private bool _useInLevelEditor = true;

    #endregion

    #region Decleration of initialization functions
    public PrefabInfo(string name, PrefabInfo.TypePrefab prefabType, PrefabLevelEditorInfoData bundleLevelEditorInfo,
            PrefabMultipleBlocksInfoData multipleBlocksInfo, Texture2D textureLevelEditorMap, string houseBuilderType,
            BridgeInfo bridgeInfo, string prefabPath, Vector3 objectInitialRotation, Vector3 objectInitialScale,
            Vector3 objectSize, Vector3 objectOffset, float objectFloor, int bundleFileSizeKb,
            bool haveServerCollision, Vector3 ServerCollisionSize, Vector3 ServerCollisionOffset,
            MeshCombinePrefab.MeshcombineType meshCombineType, bool destroyAfterMeshCombine)
    {
        _pathForUnityEditor = prefabPath;

        Init(name, prefabType, bundleLevelEditorInfo, multipleBlocksInfo, textureLevelEditorMap, houseBuilderType,
             bridgeInfo, objectInitialRotation, objectInitialScale, objectSize, objectOffset, objectFloor, bundleFileSizeKb, 
             haveServerCollision, ServerCollisionSize, ServerCollisionOffset, meshCombineType, destroyAfterMeshCombine);
    }

    public PrefabInfo(string name)
    {
        Init(name);
    }

    /// <summary>
    /// If obj is not a GameObject this only logs, so _prefabType keeps its default, Standard (the
    /// first enum member), not Unknown, and the guarded getters will not throw on this empty
    /// instance.
    /// </summary>
    public PrefabInfo(UnityEngine.Object obj)
    {
        if (obj is GameObject)
            Init(obj); //gameObj is actually prefab, not inited gameobject
        else
            GameFlow.LogError("Trying to initialize prefab info from non GameObject");
    }

    public PrefabInfo(UnityEngine.Object obj, string name)
    {
        if (obj is GameObject)
        {
            // Init runs first and may copy the stripped object name into _guiName when there is no
            // PrefabLevelEditorInfo, so GuiName keeps that name while Name returns the one passed
            // here.
            Init(obj); //gameObj is actually prefab, not inited gameobject
            _name = name;
        }
        else
            GameFlow.LogError("Trying to initialize prefab info from non GameObject");
    }

    /// <summary>
    /// Since the prefab list now obtained from remote AB file,
    /// you must only access properties of a PrefabInfo *AFTER* the corresponding PrefabLibrary instance has loaded.
    /// If you try to access a property of a PrefabInfo at an inappropriate time, this function will let you know.
    /// </summary>
    public void ThrowIfUnknown(string tag)
    {
        // Only instances made by Init(string) are Unknown, so every guarded getter throws on them
        // until a full Init replaces the type.
        if (_prefabType == TypePrefab.Unknown)
        {
            string s = "PrefabInfo " + _name + " " + tag + ": _prefabType == TypePrefab.Unknown. PrefabLibrary does not exist anymore, you must wait for bundle to be downloaded before reffering to PrefabInfos.";
            GameFlow.LogError(s);
            // The tag names the property that was read, so the message shows which access came too
            // early.
            throw new Exception("PrefabInfo " + _name + " " + tag + ": TypePrefab.Unknown. PrefabLibrary does not exist anymore, you must wait for bundle to be downloaded before reffering to PrefabInfos.");
        }
    }

    #endregion


    #region Properties
    /// <summary>
    /// Mesh combine type to obtimise texture loading.
    /// In actual game if prefab have same atlas on all mesh parts.
    /// Set it to None so nothing will happend. If it have alot of different textures if we groop UV cordinates we can obtimise 
    /// main loading time and reduce game lags. This how we can select meshcombine option ingame.
    /// None - Don't try to optimize combine :)
    /// ByObjectType - Try to combine multiple blocks and others but dont combine tiles(bricks/stars)
    /// ByLoadUnit - Combine meshes into load unit
    /// EditorOnly - Combine objects in editor only. Ex for toads in level editor we plce then one by one to spawn there froum 0.5 seconds 
    ///              to 3 minutes. this way is uot of options before game start. Editor don't spawn them again. 
    ///</summary>
    public MeshCombinePrefab.MeshcombineType MeshCombineType
    {
        get
        {
            ThrowIfUnknown("MeshCombineType");
            return _meshCombineType;
        }
    }

    /// <summary>
    /// When object combined destroy it?
    /// Set this up to false in prefabs that can have script interaction. Like pipes. It must be true for House and Paralax types.
    /// </summary>
    public bool DestroyGameObjectAfterMeshCombine
    {
        get
        {
            ThrowIfUnknown("DestroyGameObjectAfterMeshCombine");
            return _destroyGameObjectAfterMeshCombine;
        }
    }

    /// <summary>
    /// For road network it is the position on  road in level editor.
    /// 
    /// x - horizontal for network planning
    /// y - width of the road
    /// z - length of the road
    /// 
    /// </summary>
    public Vector3 PivotRelativeToBBox
    {
        get
        {
            ThrowIfUnknown("PivotRelativeToBBox");
            // The raw offset is taken here and the floor is added once below: offset.y 0.5 and
            // floor 0.3 give 0.8 in the result.
            Vector3 offsetInstantiationWithoutFloorHeight = OffsetInstantiationWithoutFloorHeight;

            return new Vector3(offsetInstantiationWithoutFloorHeight.x,
                      offsetInstantiationWithoutFloorHeight.y + ObjectFloorHeight,
                                         offsetInstantiationWithoutFloorHeight.z);
        }
    }

    public Vector3 NormalizedPivotRelativeToBBox
    {
        get
        {
            ThrowIfUnknown("NormalizedPivotRelativeToBBox");
            Vector3 pivotRelativeToBBox = PivotRelativeToBBox;

            // Pivot as a fraction of the box: size (2,1,1) and pivot (1,0.5,0) give (0.5,0.5,0).
            return new Vector3(pivotRelativeToBBox.x / ObjectSize.x,
                               pivotRelativeToBBox.y / ObjectSize.y,
                               pivotRelativeToBBox.z / ObjectSize.z);
        }
    }

    /// <summary>
    /// Finds center of object collider
    /// Needed for bridges and network planner Templates
    /// </summary>
    public Vector3 CenterPointLocal
    {
        get
        {
            ThrowIfUnknown("CenterPointLocal");
            // The half-depth computed here is not used; z below is only the negated offset.
            Vector3 centerPointLocal = new Vector3(ObjectSize.x / 2f, ObjectSize.y / 2f, ObjectSize.z / 2f);
            // Size (2,2,1), offset (0.5,0,0), floor 0 with floor handling off gives (0.5,1,0).
            Vector3 localPosition = new Vector3(centerPointLocal.x - OffsetInstantiation.x, 
                                                centerPointLocal.y - OffsetInstantiationWithoutFloorHeight.y - ObjectFloorHeight, 
                                                - OffsetInstantiation.z);
            return localPosition;
        }
    }

    /// <summary>
    /// Some objects should not be saved into schedule because 
    /// this object are handled by server object
    /// </summary>
    public bool SkipSaveBecauseOfPrefabType
    {
        get
        {
            ThrowIfUnknown("SkipSaveBecauseOfPrefabType");
            // These types are excluded from saving; every other type, Unknown included, is saved.
            if (PrefabType == TypePrefab.SpawnController ||
                PrefabType == TypePrefab.Character ||
                PrefabType == TypePrefab.MainCamera ||
                PrefabType == TypePrefab.MonkeyAvatarTest ||
                PrefabType == TypePrefab.FreeCam)
            {
                return true;
            }

            return false;
        }
    }

    public TypePrefab PrefabType
    {
        // Not guarded by ThrowIfUnknown, so it can be read before the bundle has loaded.
        get { return _prefabType; }
    }

    /// <summary>
    /// Should not be used
    /// Use PrefabName
    /// </summary>
    public string Name
    {
        get { return _name; }
    }

    public BrushTabInfo.LevelEditorToolTab ToolTab
    {
        get
        {
            ThrowIfUnknown("ToolTab");
            return _toolTab;
        }
    }

    public int SortingOrder
    {
        get
        {
            ThrowIfUnknown("SortingOrder");
            return _sortingOrder;
        }
    }

    public string PathForUnityEditor
    {
        get
        {
            ThrowIfUnknown("PathForUnityEditor");
            return _pathForUnityEditor;
        }

        set { _pathForUnityEditor = value; }
    }

    public string ObjectRootName
    {
        get
        {
            ThrowIfUnknown("ObjectRootName");

            return _objectRootName;
        }
    }

    public MultipleBlocksGroupingTypes.GroupingTypes MutipleBlocksGroupingType
    {
        get
        {
            ThrowIfUnknown("MutipleBlocksGroupingType");

            return _mutipleBlocksGroupingType;
        }
    }

    public bool SolidObject
    {
        get
        {
            ThrowIfUnknown("SolidObject");
            return _solidObject;
        }

        set { _solidObject = value; }
    }

    /// <summary>
    /// This function gets offsetWithFloorHeight normally, but it can be
    /// disabled. used because old objects does not have exact offset,
    /// but now they have, so we can add this option to check or not to take it
    /// into account. Disable it in level editor in prefabInfo because if enabled
    /// editor will show double floors (initiated offset and floor height)
    /// </summary>
    public Vector3 OffsetInstantiation
    {
        get
        {
            ThrowIfUnknown("OffsetInstantiation");
            // With floor handling on, offset (0,0.5,0) and floor 0.3 give (0,0.8,0); with it off
            // the raw offset is returned.
            if (EnableFloorHandling)
                return OffsetInstantiationWithFloorHeight;
            else
                return _offsetInstantiation;
        }
    }
        
    public bool HaveServerCollision
    {
        get
        {
            ThrowIfUnknown("HaveServerCollision");
            return _haveServerCollision;
        }
    }
    
    public Vector3 ServerOffset
    {
        get
        {
            ThrowIfUnknown("ServerOffset");
            return _serverOffset;
        }
    }
    
    public Vector3 ServerSize
    {
        get
        {
            ThrowIfUnknown("ServerSize");
            return _serverSize;
        }
    }

    /// <summary>
    /// Initial prefab object file size in KB.
    /// Actually this value from say 100 kb can be even 15-200kb when included into map using texture atlases, 
    /// but we are looking to what size downloaded this object and how much lags it will generate.
    /// </summary>
    public int BundleFileSizeKb
    {
        get
        {
            ThrowIfUnknown("BundleFileSizeKb");
            return _bundleFileSizeKb;
        }
    }

    public Vector3 PrefabInitialRotation
    {
        get
        {
            ThrowIfUnknown("PrefabInitialRotation");
            return _prefabInitialRotation;
        }
    }

    public Vector3 PrefabInitialScale
    {
        get
        {
            ThrowIfUnknown("PrefabInitialScale");
            return _prefabInitialScale;
        }
    }

    public Vector3 ObjectSize
    {
        get
        {
            ThrowIfUnknown("ObjectSize");
            return _objectSize;
        }
    }

    public float ObjectFloorHeight
    {
        get
        {
            ThrowIfUnknown("ObjectFloorHeight");
            return _objectFloorHeight;
        }
    }

    public string ComponentsXml
    {
        get
        {
            ThrowIfUnknown("ComponentsXml");
            return _componentsXml;
        }
    }

    public Vector3 OffsetInstantiationWithFloorHeight
    {
        get
        {
            ThrowIfUnknown("OffsetInstantiationWithFloorHeight");
            return new Vector3(_offsetInstantiation.x, _offsetInstantiation.y + _objectFloorHeight, _offsetInstantiation.z);
        }
    }

    public Vector3 OffsetInstantiationWithoutFloorHeight
    {
        get
        {
            ThrowIfUnknown("OffsetInstantiationWithoutFloorHeight");
            // Always the raw offset, whatever EnableFloorHandling is set to.
            return new Vector3(_offsetInstantiation.x, _offsetInstantiation.y, _offsetInstantiation.z);
        }

    }

    /// <summary>
    /// Every object can have floor (BBOX) pivot in midle (terrain) so will use these offsets to center elements.
    /// Ex 0.4 0.9 etc
    /// </summary>
    public float YOffsetToSnapFloor
    {
        get
        {
            ThrowIfUnknown("YOffsetToSnapFloor");
            // Math.Round rounds halves to the even number: floor 0.4 gives -0.4, 0.9 gives 0.1,
            // and 2.5 rounds to 2, giving -0.5.
            float floorSnappedToUpperScreenEdge = (float)Math.Round(_objectFloorHeight);
            float yOffsetToSnapFloor = floorSnappedToUpperScreenEdge - _objectFloorHeight;

            return yOffsetToSnapFloor;
        }
    }

    public List<Vector3> ObjectBodyPositions
    {
        get
        {
            ThrowIfUnknown("ObjectBodyPositions");
            return _objectBodyPositions;
        }
    }

    public bool UseInLevelEditor
    {
        get
        {
            ThrowIfUnknown("UseInLevelEditor");
            return _useInLevelEditor;
        }
    }

    /// <summary>
    /// Returns null in _name if prefab is not for level editor
    /// </summary>
    public string GuiName
    {
        get
        {
            // Not guarded, and only null falls back to the prefab name; an empty GUI name is
            // returned as is.
            return (_guiName != null) ? _guiName : _name;
        }
    }

    public Texture2D TextureLevelEditorMap
    {
        get
        {
            ThrowIfUnknown("TextureLevelEditorMap");
            return _textureLevelEditorMap;
        }
    }

    public Texture2D TextureLevelEditorBrush
    {
        get
        {
            ThrowIfUnknown("TextureLevelEditorBrush");
            return _textureLevelEditorBrush;
        }
    }

    public PrefabHouseBuilder.BuilderType HouseBuilderType
    {
        get
        {
            ThrowIfUnknown("HouseBuilderType");
            return _houseBuilderType;
        }
    }

    public bool IsBridge
    {
        get
        {
            ThrowIfUnknown("IsBridge");
            return _isBridge;
        }
    }

    public Vector3 BridgeDetectorOffset
    {
        get
        {
            ThrowIfUnknown("BridgeDetectorOffset");
            return _bridgeDetectorOffset;
        }
    }

    #endregion

    /// <summary>
    /// Used as dummy data for terrain creation when path can be included
    /// </summary>
    public static PrefabInfo GetMixedTerrainCubesPrefabInfo(string key, MultipleBlocksGroupingTypes.GroupingTypes groupingType)
    {
        // Name is key plus grouping, so key "A" with NoGrouping gives "A_NoGrouping".
        return new PrefabInfo(key + "_" + groupingType.ToString(),
                    PrefabInfo.TypePrefab.MultipleBlocks,
                    new PrefabLevelEditorInfoData(),
                    new PrefabMultipleBlocksInfoData(groupingType.ToString(), "GE_CRS_", true, string.Empty),
                    null,
                    string.Empty,
                    null,
                    string.Empty,                     //path is set from dictionary!
                    new Vector3(0, 180, 0),    //Rotate thiiring to  view from the front,
                    new Vector3(1, 1, 1),      //No scaling
                    new Vector3(1, 1, 1),      //Dummy size
                    new Vector3(0, 0, 0),      //No offset on instantiate 
                    0,                         //Floor height 
                    1,                         //file size not known. It will also be overrided on mixed tiles

                    true,                      //Has server collision
                    new Vector3(1, 1, 1),      //Dummy size on server collision
                    new Vector3(0, 0, 0),      //Offset of server collision

                    MeshCombinePrefab.MeshcombineType.ByLoadUnit,
                    true);                  //Destroy after combine
                 }

    /// <summary>
    /// Function to initialize prefab by name for GUI without mouse positioning (e.g. eyedropper)
    /// </summary>
    public void Init(string name)
    {
        // Leaves every other field at its default and marks the type Unknown, so only Name,
        // GuiName, PrefabType and IsLoaded may be read.
        _name = name;
        _prefabType = PrefabInfo.TypePrefab.Unknown;
    }

    /// <summary>
    /// The object must be a GameObject: obj2 is used without a null check, so only the constructors
    /// filter out other types.
    /// </summary>
    public void Init(UnityEngine.Object obj)
    {
        GameObject prefabGameObject = obj as GameObject;
        // The "_FFFF" suffix is removed everywhere in the name, so "Rock_FFFF" becomes "Rock" and
        // that stripped name is the key IsLoaded looks up.
        _name = obj.name.Replace("_FFFF", string.Empty);

        PrefabLevelEditorInfo prefabLevelEditorInfoComponent = prefabGameObject.GetComponent<PrefabLevelEditorInfo>();
        PrefabMultipleBlocksInfo multipleBlocksInfoComponent = prefabGameObject.GetComponent<PrefabMultipleBlocksInfo>();
        BridgeInfo bridgeInfo                                = prefabGameObject.GetComponent<BridgeInfo>();
        ObjectSizeInfo objectSizeInfo                        = ObjectSizeInfo.GetComponent(prefabGameObject);
        PrefabHouseBuilder houseBuilder                      = prefabGameObject.GetComponent<PrefabHouseBuilder>();
        ServerObjectSizeInfo serverObjectSizeInfo            = prefabGameObject.GetComponent<ServerObjectSizeInfo>();
        MeshCombinePrefab meshCombine                        = prefabGameObject.GetComponent<MeshCombinePrefab>();

        // The type comes from the component checks in GetPrefabTypeFromGameObject, so a prefab
        // with a paralax controller is Paralax even if it also has PrefabMultipleBlocksInfo.
        _prefabType = GetPrefabTypeFromGameObject(prefabGameObject);

        #region Fill components from scene component list
        // fill component info
        if (multipleBlocksInfoComponent != null)
        {
            _mutipleBlocksGroupingType = multipleBlocksInfoComponent.GroupingType;
            _objectRootName            = multipleBlocksInfoComponent.BlocksRootName;
            _solidObject               = multipleBlocksInfoComponent.SolidObject;
            Component[] components     = prefabGameObject.GetComponents(typeof(DataComponentAccessor));

            bool haveAdditionalComponents = (components.Length > 0);

            // if block has only ObjectSizeInfo we ignore it
            //  since object size is setup here
            if (components.Length == 1 &&
                LEData.IsObjectSizeInfoOrServerObjectSizeInfo(components[0].GetType()))
            {
                haveAdditionalComponents = false;
            }

            // When no XML is built here, _componentsXml is left as it was, which is null on a
            // fresh instance, not an empty string.
            if (haveAdditionalComponents)
            {
                XmlDocument xmlDoc         = new XmlDocument();
                XmlElement root            = xmlDoc.CreateElement("Components");
                xmlDoc.AppendChild(root);
                foreach (DataComponentAccessor component in components)
                {
                    // ignore if it's ObjectSizeInfo or ServerObjectSizeInfo componet
                    if (!LEData.IsObjectSizeInfoOrServerObjectSizeInfo(component.GetType()))
                    {
                        root.AppendChild(DataComponentAccessor.ComponentXmlNode(xmlDoc, component.GetType().ToString(), component.Attributes));
                    }
                }

                // FirstChild is the Components root, so InnerXml holds only the child component
                // nodes without the wrapper; if every component was filtered out this is an empty
                // string.
                _componentsXml = xmlDoc.FirstChild.InnerXml;
            }
        }
        else
        {
            _mutipleBlocksGroupingType = MultipleBlocksGroupingTypes.GroupingTypes.NoGrouping;
            _objectRootName = string.Empty;
            _solidObject = true;
            _componentsXml = string.Empty;
        }

        if (bridgeInfo != null)
        {
            _isBridge               = true;
            _bridgeDetectorOffset   = bridgeInfo.BridgeDetectorOffset;
        }
        else
        {
            _isBridge               = false;
            _bridgeDetectorOffset   = new Vector3();
        }

        // Rotation is stored as Euler angles in degrees, taken from the prefab's own local
        // transform.
        _prefabInitialRotation = prefabGameObject.transform.localRotation.eulerAngles;
        _prefabInitialScale = prefabGameObject.transform.localScale;
        #endregion

        // size values
        if (objectSizeInfo != null)
        {
            _objectSize                 = objectSizeInfo.Size;
            _offsetInstantiation        = objectSizeInfo.Offset;
            _objectFloorHeight          = objectSizeInfo.FloorHeight;
        }
        else
        {
            _objectSize                 = new Vector3(1, 1, 1);
            _offsetInstantiation        = new Vector3(0, 0, 0);
            _objectFloorHeight          = 0;
        }
        
        // Each prefab can have custem server collision set
        if (serverObjectSizeInfo != null)
        {
            _haveServerCollision        = true;
            _serverSize                 = serverObjectSizeInfo.Size;
            _serverOffset               = serverObjectSizeInfo.Offset;
        }
        else
        {
            // Without its own server box the server uses the editor box, and the offset copied is
            // the raw one without floor height.
            _haveServerCollision        = false;
            _serverSize                 = _objectSize;
            _serverOffset               = _offsetInstantiation;

            
        }

        #region fill in array for editor
        if (prefabLevelEditorInfoComponent != null)
        {
            _useInLevelEditor           = prefabLevelEditorInfoComponent.UseInLevelEditor;
            _toolTab                    = prefabLevelEditorInfoComponent.ToolTab;
            _sortingOrder               = prefabLevelEditorInfoComponent.SortingOrder;
            _guiName                    = prefabLevelEditorInfoComponent.Name;
            _textureLevelEditorBrush    = prefabLevelEditorInfoComponent.TextureLevelEditorBrush;
            _textureLevelEditorMap      = prefabLevelEditorInfoComponent.TextureLevelEditorMap;
        }
        else
        {
            // Prefabs without PrefabLevelEditorInfo are kept out of the editor and fall back to
            // the BasicGamePlay tab and their own name.
            _useInLevelEditor = false;
            _toolTab = BrushTabInfo.LevelEditorToolTab.BasicGamePlay;
            _sortingOrder = 0;
            _guiName = _name;
            _textureLevelEditorBrush = null;
            _textureLevelEditorMap = null;
        }
        #endregion

        #region House builder specific component initilization
        // This runs after the level editor info on purpose: a house builder's map texture replaces
        // the one from PrefabLevelEditorInfo.
        if (houseBuilder != null)
        {
            _textureLevelEditorMap = houseBuilder.TextureLevelEditorMap;
            _houseBuilderType = houseBuilder.Type;
        }
        #endregion

        #region Mesh combine
        if (meshCombine != null)
        {
            _meshCombineType = meshCombine.CombineType;
            _destroyGameObjectAfterMeshCombine = meshCombine.DestroyGameObjectAfterCombine;
        }
        else
        {
            _meshCombineType = MeshCombinePrefab.MeshcombineType.None;
            _destroyGameObjectAfterMeshCombine = false;
        }
        #endregion

        // add object body positions unless it is a sky or big background element
        _objectBodyPositions = new List<Vector3>();
        // Body cells are only listed for non-paralax objects smaller than twice the level screen
        // in both x and y; otherwise the list stays empty.
        if ((_prefabType != PrefabInfo.TypePrefab.Paralax) && (_objectSize.x < (LEData.LevelScreenSizeX * 2) && _objectSize.y < (LEData.LevelScreenSizeY * 2)))
        {
            // Cells step by 1 from 0 while below the size, so a size of 2.5 x 1 gives x = 0, 1, 2
            // and y = 0, three cells, all on layer z = 0.
            for (float i = 0; i < _objectSize.x; ++i)
            {
                for (float j = 0; j < _objectSize.y; ++j)
                {
                    _objectBodyPositions.Add(new Vector3(i, j, 0));
                }
            }
        }
    }

    /// <summary>
    /// Works with terrain objects from map bundle!
    /// Important: THIS FUNCTIONS lacks the "_useInLevelEditor" properly. if prefab has this _useInLevelEditor = false 
    /// and errors will shows because of not null imagee in load project data for MultipleBlocks tiles. so one can set it in 
    /// constructor argument list.
    /// </summary>
    private void Init(string name, PrefabInfo.TypePrefab prefabType, PrefabLevelEditorInfoData bundleLevelEditorInfo, PrefabMultipleBlocksInfoData multipleBlocksInfo, 
            Texture2D textureLevelEditorMap, string houseBuilderType, BridgeInfo bridgeInfo, Vector3 objectInitialRotation, 
            Vector3 objectInitialScale, Vector3 objectSize, Vector3 objectOffset, float objectFloor, int bundleFileSizeKb, 
            bool haveServerCollision, Vector3 ServerCollisionSize, Vector3 ServerCollisionOffset, MeshCombinePrefab.MeshcombineType meshCombineType,
            bool destroyAfterMeshCombine)
    {
        _name = name;
        _bundleFileSizeKb = bundleFileSizeKb;
        _prefabInitialRotation = objectInitialRotation;
        // A zero size from bundle data becomes a unit cube whose offset is pulled back half its
        // depth: size (1,1,1), offset (0,0,-0.5).
        if (objectSize.sqrMagnitude == 0)
        {
            _objectSize = new Vector3(1, 1, 1);
            _offsetInstantiation = new Vector3(0, 0, -_objectSize.z / 2);
        }
        else
        {
            _objectSize = objectSize;
            _offsetInstantiation = objectOffset;
        }
        _objectFloorHeight = objectFloor;
        _prefabInitialScale = objectInitialScale;
        _prefabType = prefabType;
        _haveServerCollision = haveServerCollision;
        _serverSize = ServerCollisionSize;
        _serverOffset = ServerCollisionOffset;

        if (bundleLevelEditorInfo != null)
        {
            _toolTab = bundleLevelEditorInfo.ToolTab;
            _sortingOrder = bundleLevelEditorInfo.SortingOrder;
            _useInLevelEditor = bundleLevelEditorInfo.UseInLevelEditor;
            _textureLevelEditorBrush = bundleLevelEditorInfo.TextureLevelEditorBrush;
            _textureLevelEditorMap = bundleLevelEditorInfo.TextureLevelEditorMap;
            _guiName = bundleLevelEditorInfo.Name;
        }
        else
        {
            // Here the fallback GUI name is an empty string, and GuiName only falls back to _name
            // on null, so such prefabs show an empty name; _toolTab and _sortingOrder keep their
            // defaults.
            _useInLevelEditor = false;
            _guiName = string.Empty;
        }

        // This must follow the size assignment because the spawn point pivot is computed from
        // _objectSize, and it replaces the offset set just above.
        SetGameSettingPrefabs();
        #region fill in bundle extractor
        _objectRootName = string.Empty; //MaterialPrefabs have child objects in root, and until the last moment i don't know if they will b used as single object 
                                        //or i need to combine them if structure will be preserved. so we need a way to know which material prefabs will
                                        //be combined! We need tags!
        _mutipleBlocksGroupingType = MultipleBlocksGroupingTypes.GroupingTypes.NoGrouping;
       
        _solidObject = true;

        // Without multiple-block info _componentsXml is not assigned at all by this initializer.
        if (multipleBlocksInfo != null)
        {
            _mutipleBlocksGroupingType = multipleBlocksInfo.GroupingType;
            _objectRootName = multipleBlocksInfo.BlocksRootName;
            _solidObject = multipleBlocksInfo.SolidObject;
            _componentsXml = multipleBlocksInfo.ComponentsXml;
        }

        if (bridgeInfo != null)
        {
            _isBridge = true;
            _bridgeDetectorOffset = bridgeInfo.BridgeDetectorOffset;
        }
        else
        {
            _isBridge = false;
            _bridgeDetectorOffset = new Vector3();
        }
        #endregion

        _objectBodyPositions = new List<Vector3>();

        if ((_prefabType != PrefabInfo.TypePrefab.Paralax) && (_objectSize.x < (LEData.LevelScreenSizeX * 2) && _objectSize.y < (LEData.LevelScreenSizeY * 2)))
        {
            for (float i = 0; i < _objectSize.x; ++i)
            {
                for (float j = 0; j < _objectSize.y; ++j)
                {
                    //Set on 0 layer
                    _objectBodyPositions.Add(new Vector3(i, j, 0));
                }
            }
        }

        _meshCombineType = meshCombineType;
        _destroyGameObjectAfterMeshCombine = destroyAfterMeshCombine;

        // Only House prefabs take the map texture and builder type from the arguments; the texture
        // replaces any one from bundleLevelEditorInfo.
        if (_prefabType == TypePrefab.House)
        {
            _textureLevelEditorMap = textureLevelEditorMap;
            // Enum.Parse is case-sensitive here and throws if the string is null or not a
            // BuilderType member name.
            _houseBuilderType = (PrefabHouseBuilder.BuilderType)Enum.Parse(typeof(PrefabHouseBuilder.BuilderType), houseBuilderType);
        }
    }

    /// <summary>
    /// Call after initialization: it replaces whatever combine settings came from the component or
    /// bundle, and only for MultipleBlocks.
    /// </summary>
    public void ApplyOverrideRulesToOptimizeWithMeshCombine()
    {
        if (_prefabType == TypePrefab.MultipleBlocks)
        {
            _meshCombineType = MeshCombinePrefab.MeshcombineType.ByLoadUnit;
            _destroyGameObjectAfterMeshCombine = true;
        }
    }

    /// <summary>
    /// Some prefabs may have nicer pivot point from unity prefabs.
    /// </summary>
    private void SetGameSettingPrefabs()
    {
        // Names must match exactly; this is only applied by the bundle initializer, not when built
        // from a GameObject.
        switch (_name)
        {
            // Places the pivot in the middle of the front face: size (2,3,1) gives offset
            // (1,1.5,0).
            case SpawnPointName: _offsetInstantiation = new Vector3(_objectSize.x / 2, _objectSize.y / 2, 0); break;
            case "MonkeyAvatar": _offsetInstantiation = new Vector3(0, 0, 0); break;
            case "SpawnController": _offsetInstantiation = new Vector3(0, 0, 0); break;
        }

        if (_name == "Lights")
            _offsetInstantiation = new Vector3(18, 0, -25);
    }

    /// <summary>
    /// Checks run in priority order and the first match wins: paralax or sky plane, multiple
    /// blocks, bridge, enemy, house, texture, font, then exact names.
    /// </summary>
    public static TypePrefab GetPrefabTypeFromGameObject(GameObject gobj)
    {
        ParalaxController paralaxControllerComponent = gobj.GetComponent<ParalaxController>();
        if (paralaxControllerComponent != null)
        {
            return TypePrefab.Paralax;
        }
        else
        {
            SkyPlaneController skyPlaneControllerComponent = gobj.GetComponent<SkyPlaneController>();

            if (skyPlaneControllerComponent != null)
            {
                return TypePrefab.Paralax;
            }
        }

        PrefabMultipleBlocksInfo multipleBlocksInfoComponent = gobj.GetComponent<PrefabMultipleBlocksInfo>();
        if (multipleBlocksInfoComponent != null)
            return TypePrefab.MultipleBlocks;

        BridgeInfo bridgeInfo = gobj.GetComponent<BridgeInfo>();
        if (bridgeInfo != null)
            return TypePrefab.Bridge;

        EnemyController enemyController = gobj.GetComponent<EnemyController>();
        if (enemyController != null)
            return TypePrefab.Enemy;

        PrefabHouseBuilder houseBuilder = gobj.GetComponent<PrefabHouseBuilder>();
        if (houseBuilder != null)
            return TypePrefab.House;

        PrefabTexture prefabTexture = gobj.GetComponent<PrefabTexture>();
        if (prefabTexture != null)
        {
            return TypePrefab.Texture;
        }

        // A font needs "Font" somewhere in its name, a GUIText, and exactly one MonoBehaviour on
        // the object; anything else falls through to the name switch.
        if (gobj.name.Contains("Font"))
        {
            GUIText guiTextComponent = gobj.GetComponent<GUIText>();

            // this counts component "Transform"
            Component[] monoAndElementInfo = gobj.GetComponents(typeof(MonoBehaviour));
            if (guiTextComponent != null && monoAndElementInfo.Length == 1)
            {
                return TypePrefab.Font;
            }
        }
            
        // Exact, case-sensitive names; any other object, including one with "Font" in its name
        // that failed the checks above, is Standard.
        switch (gobj.name)
        {
            case "Main camera":                          
                return TypePrefab.MainCamera;            
            case "FreeCam":
                return TypePrefab.FreeCam;            
            case "MonkeyAvatarTest":
                return TypePrefab.MonkeyAvatarTest;            
            case PrefabInfo.SpawnPointName:               
                return TypePrefab.SpawnPoint;            
            case "MonkeyAvatar":         
                return TypePrefab.Character;            
            case "SpawnController":                    
                return TypePrefab.SpawnController;            
            default:           
                return TypePrefab.Standard;    
        }
    }

    #region IDisposable implementation

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private bool _disposed = false;
    /// <summary>
    /// Dropping the references does not destroy the Texture2D objects; the finalizer passes false
    /// so nothing is touched there, and _disposed makes repeat calls do nothing.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _textureLevelEditorMap = null;
                _textureLevelEditorBrush = null;
            } 
            _disposed = true;

        }
    }

    ~PrefabInfo()
    {
        Dispose(false);
    }

    #endregion
}
