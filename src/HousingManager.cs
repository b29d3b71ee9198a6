/*
 * Runs a room-by-room housing editor in Unity. It keeps a table of rooms with origins and sizes,
 * and for the current room it builds a grid of cloned block objects, laid out per column as floor,
 * back wall, ceiling and front wall bands. The selected furnishing follows the mouse over those
 * blocks, which are tinted green, yellow or red. Placed items are recorded in dictionaries keyed
 * by block name plus a stack index, so several items can stack in one cell and be picked back off.
 * Start builds the rooms, enters room 1, loads saved items and switches to play mode, and
 * SetHousingMode toggles the cursor, HUD and editor and saves on leaving edit. Furnishings are
 * fetched from asset bundles by prefab name, and placements are saved per user and character as
 * delimited text.
 */
using System;
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

/*
 * This HousingManager class will init and manage the housing edit and gameplay system.
 * Room grid and dynamic object management at run-time
 */

public class HousingManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; PlacedItem's download callback reaches the manager only through this field, so
    /// items restored from a save depend on it being assigned.
    /// </summary>
    public static HousingManager Instance = null;

    private const int DEFAULT_ROOM_SIZE_X = 15;
    private const int DEFAULT_ROOM_SIZE_Y = 9;
    private const int DEFAULT_ROOM_SIZE_Z = 12;

    private const int DEFAULT_GRID_SIZE_X = 5;
    private const int DEFAULT_GRID_SIZE_Y = 3;
    private const int DEFAULT_GRID_SIZE_Z = 4;

    private const int DEFAULT_CUBE_SIZE_X = 1;
    private const int DEFAULT_CUBE_SIZE_Y = 1;
    private const int DEFAULT_CUBE_SIZE_Z = 1;

    private const float DEFAULT_CURSOR_SIZE_WIDTH = 3.0f;
    private const float DEFAULT_CURSOR_SIZE_HEIGHT = 3.0f;
    private const float DEFAULT_CURSOR_SIZE_DEPTH = 0.1f;

    /// <summary>
    /// Names passed to GameObject.Find by HideWalls; each object found is deactivated whenever
    /// ChangeRoom enters a room.
    /// </summary>
    private string[] hideList = new string[]
    {
        "AE_OUT_House_DayLight01", "F01","F02","F03","F06","C21","C22","C23","C24","W05","W06","W07","W08","W13","W14","W29","W30","R04",
        "polySurface911","polySurface912","polySurface913","polySurface923","polySurface1662","polySurface1663","polySurface1939","polySurface1940",
        "polySurface1941","polySurface1942","polySurface1943","polySurface2208","polySurface2210","polySurface2211"
    };

    #region options

    public bool HideHud;                                            // if TRUE hud is hidden
    public Vector3 gridOrigin;                                      // starting location of the grid
    private GameObject _cursorObject;

    #endregion

    #region internal variables

    /// <summary>
    /// Edit and Hybrid show the grid cursor and enable the editor in SetHousingMode, and every
    /// other mode takes the play branch; Hybrid also lets Update move the grid to whichever room
    /// the player walks into.
    /// </summary>
    public enum HousingEditModes
    {
        Mode_Play = 0,
        Mode_Edit = 1,
        Mode_Hybrid = 2,
        Mode_Object = 3,
        Mode_Camera = 4
    }

    public enum CubeSelectionModes
    {
        Keyboard_Only,
        Mouse_Only,
        Keyboard_Mouse
    }

    public enum CursorModes
    {
        Cursor_Full,
        Cursor_Back,
        Cursor_Bottom
    }

    // The room piece a key selects: its value is the index into BasicComponents.
    public enum CubeFaceDirection
    {
        Front,
        Back,
        Left,
        Right,
        Top,
        Bottom,
        Lower_Left,
        Lower_Right,
        Rear_Lower_Right
    }

    #endregion

    /// <summary>
    /// Overwritten by ChangeRoom with the entered room's size; CreateGridLayer reads x as the
    /// column count, y as the back wall height in blocks and z as the floor depth in blocks, and
    /// the validity checks use the same numbers as index band limits.
    /// </summary>
    public Vector3 roomSize = new Vector3(DEFAULT_ROOM_SIZE_X, DEFAULT_ROOM_SIZE_Y, DEFAULT_ROOM_SIZE_Z);
    /// <summary>
    /// Recomputed by ChangeRoom as room size divided by cube size, truncated per axis; room 1 with
    /// unit cubes gives (17, 9, 9). MoveCursor clamps the keyboard cell to this range.
    /// </summary>
    public Vector3 gridSize = new Vector3(DEFAULT_GRID_SIZE_X, DEFAULT_GRID_SIZE_Y, DEFAULT_GRID_SIZE_Z);
    /// <summary>
    /// Size of one grid cell in world units; block spacing, cursor scale and cursor offset are
    /// multiples of it, so a change through ChangeCubeSize only shows at the next grid rebuild or
    /// cursor reset.
    /// </summary>
    public Vector3 cubeSize = new Vector3(DEFAULT_CUBE_SIZE_X, DEFAULT_CUBE_SIZE_Y,DEFAULT_CUBE_SIZE_Z);
    /// <summary>
    /// The keyboard cell: MoveCursor adds moves and clamps each axis to 0..gridSize-1, ResetCursor
    /// zeroes it, and PlaceItem and PickupItem build a fallback key "x.y.z_" from it.
    /// </summary>
    private Vector3 cubeSelected = new Vector3(0, 0, 0);
    public CubeSelectionModes CubeSelectionMode = CubeSelectionModes.Mouse_Only;
    public Vector3 cursorOffset = new Vector3(.5f, .5f, 0f);
    public CursorModes CursorMode = CursorModes.Cursor_Bottom;
    public Vector3 cursorSize = new Vector3(DEFAULT_CURSOR_SIZE_WIDTH, DEFAULT_CURSOR_SIZE_HEIGHT, DEFAULT_CURSOR_SIZE_DEPTH);
    public bool IsMoving;                                           // if TRUE load new room and move cursor
    /// <summary>
    /// Number of the room the grid is built for; block names beginning "RM" and the "Room_N" key
    /// both derive from it.
    /// </summary>
    public int CurrentRoomID;                                       // index to the currently selected room
    public string CurrentRoomName;                                  // key to the currently selected room
    public HouseRoom CurrentRoom;                                   // the room object itself
    public GameObject Monkey;                                       // monkey!
    public GameObject Cursor;                                       // selection box
    public GameObject[] BasicComponents;                            // starting room components 
    public GameObject[] BasicFurnishings;                           // starting items 
    public GameObject[] CustomFurnishings;                          // player item slots
    public GameObject SelectedBlock;                                // strafe grid cell block selected
    public GameObject SelectedItem;                                 // item selected
    public GameObject HilitedObject;                                // hilited item
    public GameObject HilitedBlock;                                 // hilited grid cell block
    /// <summary>
    /// Appended as "_N" to every instantiated item's name so clones of one prefab get distinct
    /// names; MakeBlob strips from the first '(' onward when saving.
    /// </summary>
    public int itemsPlaced;                                         // global item counter
    private bool standalone;                                        // used while building without server access
    public float musicVolume = 2.0f;                                // set the volume
    public bool IsPhysicsEnabled;                                   // if TRUE furushings will be active in the world an passivley positioned in the grid
    public Camera FollowCam;                                        // the playable camera controller
    public bool useGrid = true;                                     // if TRUE item stages to a cell, otherwise the item will position on any horizontal or vertical surface
    /// <summary>
    /// Keys have the form "Room_N": ChangeRoom and SetupRoom build them from the room number and
    /// FindRoom parses the number back out after the underscore.
    /// </summary>
    public Dictionary<string, LogicalRoom> Rooms = new Dictionary<string, LogicalRoom>();           // complete noted of rooms
    /// <summary>
    /// Keyed by the full block name "RM&lt;room&gt;_&lt;column&gt;.&lt;index&gt;", while
    /// GridCursors holds the same objects keyed by "&lt;column&gt;.&lt;index&gt;" alone; both are
    /// filled together in CreateGridBlock and emptied together in ClearGridLayer.
    /// </summary>
    public Dictionary<string, LogicalGridBlock> GridBlocks = new Dictionary<string, LogicalGridBlock>(); // all grid blocks in a room
    public Dictionary<string, GameObject> GridCursors = new Dictionary<string, GameObject>();       // all grid cells in a room
    private List<GameObject> _houseFurnishings = new List<GameObject>();                            // all current furnishing components 
    private List<GameObject> _houseComponents = new List<GameObject>();                             // all current structural components 
    private List<GameObject> _neighborList = new List<GameObject>();
    private List<GameObject> _hiddenWalls = new List<GameObject>();                                 // the walls HideWalls deactivated, which Find no longer returns
    public Vector3 SelectedItemSize = new Vector3(1f, 0.1f, 1.0f);                                  // the size of the currently selected object
    /// <summary>
    /// Position in the combined list of BasicFurnishings followed by CustomFurnishings; -1 until
    /// the first selection.
    /// </summary>
    private int SelectedItemIndex = -1;                                                             // current index to the main furnishings buttons
    private int SelectedRomComponentIndex = -1;                                                     // current index to the main structure mod buttons
    private string savePath = string.Empty;                                                         // write path for saving data
    public HousingEditModes HousingMode = HousingEditModes.Mode_Edit;                               // the current housing mode
    public List<PersistedItemData> PersistedData = new List<PersistedItemData>();                   // list of persisted item data
    private bool _init;                                                                             // if TRUE manager is inited 
    // PLACED ITEMS ARE POSITONED IN THE ORDER PLACED; THE LAST ITEM IS THE TOP ITEM ON THE STACK
    public Dictionary<string, PlacedItem> PersistedItems = new Dictionary<string, PlacedItem>();    // records placed item data, NOT IN USE YET
    /// <summary>
    /// Keys are a block name, "_" and a stack index, for example "RM1_3.2_1". Ground items use
    /// index 0 only; other items stack from 1 upward without gaps, which the lookup loops rely on
    /// when they scan up to the first missing index.
    /// </summary>
    public Dictionary<string, PlacedItem> PlacedItems = new Dictionary<string, PlacedItem>();       // records locations of all placed items by grid
    /// <summary>
    /// Entries are added under the same keys as PlacedItems, in AddItemToRoom and in the restore
    /// callback, and RemovePlacedItem removes the same keys it removes there.
    /// </summary>
    public Dictionary<string, PlacedItem> PlacedItemFootprints = new Dictionary<string, PlacedItem>(); // records the footprint of placed items by grid

    /// <summary>
    /// Awake runs before any Start in the scene, so other components' Start methods can already use
    /// HousingManager.Instance.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        SetupHousingGameConfiguration();
    }

    /// <summary>
    /// Order matters: the cursor must be found before InitRoom, because ChangeRoom moves it and
    /// CreateGridBlock clones _cursorObject for every block, and the save path must be set before
    /// LoadPlacedItems reads the file. The final switch to Mode_Play hides the cursor that the room
    /// setup activated.
    /// </summary>
    void Start()
    {
        _cursorObject = GameObject.Find("HousingCursor2");		    // the allways present cursor box model that each grid cell copies
        InitCamera();
        InitCursor();                                               // position the cursor in front of the house
        CreateTestRooms();                                          // a starting collection of rooms
        InitRoom(1);                                                // select a default room
        SetSavePath();                                              // where to write to and read from
        LoadPlacedItems();                                          // get local data
        if (Monkey == null)
        {
            Debug.Log("MONKEY IS NULL");
        }
        SetupHousingGameConfiguration();                            // setup the House
        HousingMode = HousingEditModes.Mode_Play;                   // set play mode
        SetHousingMode(HousingMode);                                // set play mode
        HilitedObject = null;                                       // no active object
        HilitedBlock = null;                                        // no active grid cell block
        itemsPlaced = 0;                                            // reset global item counter
    }

    /// <summary>
    /// Cuts Application.dataPath at its last "Assets", so files go beside the project's Assets
    /// folder rather than inside it; when "Assets" is absent or at position 0 the data path is kept
    /// whole.
    /// </summary>
    private void SetSavePath()
    {
        savePath = Application.dataPath;
        int s = savePath.LastIndexOf("Assets");
        if (s > 0)
        {
            savePath = savePath.Remove(s);
        }
    }

    /// <summary>
    /// Applies the HideHud option to the game HUD and shows the HUD when it is not hidden; nothing
    /// happens when no HUD window exists.
    /// </summary>
    public void SetupHousingHud()
    {
        if (GameFlow.HUDWindow != null)
        {
            GameFlow.HUDWindow.HideAllHud = HideHud;
            if (HideHud == false)
            {
                GameFlow.HUDWindow.ShowHUD(true);
            }
        }
    }

    private void InitRoom(int room)
    {
        CurrentRoomID = room;
        ChangeRoom(null, room);
    }

    /// <summary>
    /// index is a position in CustomFurnishings, not in the combined inventory. A null result, from
    /// a missing HouseObject or a missing icon, is what the inventory selectors treat as an empty
    /// slot.
    /// </summary>
    public Texture2D GetItemIcon(int index)
    {
        GameObject go = CustomFurnishings[index];
        HouseObject hi = go.GetComponent<HouseObject>();
        if (hi != null)
        {
            return hi.Icon;
        }
        return null;
    }

    public void ClearRoom()
    {
    }

    private void InitCamera()
    {
    }

    public void ChangeCubeSize(Vector3 newsize)
    {
        cubeSize = newsize;
    }

    /// <summary>
    /// Only Play and Edit have explicit successors (Play goes to Camera, Edit to Play); Hybrid,
    /// Object and Camera fall back to the initial Mode_Edit, so toggling from Camera returns to
    /// editing.
    /// </summary>
    public void ToggleMode()
    {
        HousingEditModes mode = HousingEditModes.Mode_Edit;
        switch (HousingMode)
        {
            case HousingEditModes.Mode_Play:
                {
                    mode = HousingEditModes.Mode_Camera;
                }
                break;

            case HousingEditModes.Mode_Edit:
                {
                    mode = HousingEditModes.Mode_Play;
                }
                break;
        }
        SetHousingMode(mode);
    }

    public void ChangeMode(HousingEditModes mode)
    {
        SetHousingMode(mode);
    }

    /// <summary>
    /// Entering Edit or Hybrid re-picks the room from the player's position through ChangeRoom(-1),
    /// which rebuilds the grid. Leaving them hides the cursor, clears the selected block's tint and
    /// saves placed items when there are any. Open menus close whenever the HUD reports blocked
    /// input, and the camera switch comes last in both branches.
    /// </summary>
    public void SetHousingMode(HousingEditModes mode)
    {
        HousingMode = mode;
        if (mode == HousingEditModes.Mode_Edit || mode == HousingEditModes.Mode_Hybrid)
        {
            useGrid = true;
            GameFlow.HUDWindow.HideAllHud = true;
            if (GameFlow.HousingEditor != null)
            {
                GameFlow.HousingEditor.enableEditor(true);
            }
            Cursor.active = true;
            Cursor.renderer.enabled = true;
            Cursor.SetActiveRecursively(true);
            ChangeRoom(-1);
            SetupHousingHud();
            UpdateCursor();
        }
        else
        {
            useGrid = false;
            HideCursor();
            Cursor.active = false;
            Cursor.renderer.enabled = false;
            Cursor.SetActiveRecursively(false);
            GameFlow.HUDWindow.HideAllHud = HideHud;
            if (HideHud == false)
            {
                GameFlow.HUDWindow.ShowHUD(true);
            }
            if (GameFlow.HousingEditor != null)
            {
                GameFlow.HousingEditor.enableEditor(false);
            }
            if (PlacedItems.Count>0)
            {
                SavePlacedItems();
            }
        }
        if (GameFlow.HUDWindow.IsInputBlocked())
        {
            GameFlow.HUDWindow.CloseAllMenus();
        }
        HousingFollowCam.Instance.ChangeCamera(mode);
    }

    /// <summary>
    /// Hands audio back to the other listeners and the music controller before asking the external
    /// level editor to jump to the named object; without a level editor only the audio change
    /// happens.
    /// </summary>
    public void QuitToGame(string exitTo)
    {
        SetHousingAudioListener(false);
        if (GameGlobals.ExtLevelEditor != null)
        {
            GameGlobals.ExtLevelEditor.GoToGameObjectInLevel(exitTo);
        }
    }

    private void SetupHousingGameConfiguration()
    {
        if (standalone)
        {
            return;
        }
    }

    /// <summary>
    /// With isEnabled true, every AudioListenerController and its AudioListener is switched off,
    /// the follow camera's listener is switched on and background music stops; false reverses the
    /// listener states and lets the music controller adjust volume again. FollowCam must carry an
    /// AudioListener.
    /// </summary>
    private void SetHousingAudioListener(bool isEnabled)
    {
        AudioListenerController[] alist = (AudioListenerController[])FindObjectsOfType(typeof(AudioListenerController));
        AudioListener a;
        foreach (AudioListenerController al in alist)
        {
            Debug.Log("listener on " + al.gameObject.name);
            al.enabled = !isEnabled;
            a = al.GetComponent<AudioListener>();
            if (a != null)
            {
                a.enabled = !isEnabled;
            }
        }
        if (GameFlow.MusicController != null)
        {
            GameFlow.MusicController.autoAdjustMusicVolume = !isEnabled;
        }
        a = FollowCam.GetComponent<AudioListener>();
        a.enabled = isEnabled;
        if (isEnabled)
        {
            StopMusic();
        }
    }

    public void LoadFurniture()
    {
    }

    /// <summary>
    /// A room's placement in the manager's space: roomOrigin is its minimum corner and roomSize its
    /// extent, which FindRoom tests as an inclusive box and ChangeRoom uses as the grid origin and
    /// cell counts.
    /// </summary>
    public struct LogicalRoom
    {
        public string roomName;
        public Vector3 roomOrigin;
        public Vector3 roomSize;

        public LogicalRoom(string name, Vector3 origin, Vector3 size)
        {
            roomName = name;
            roomOrigin = origin;
            roomSize = size;
        }
        /// <summary>
        /// Only the origin's x and y are written, for example "-9,0" for Room_1.
        /// </summary>
        public override string ToString()
        {
            string blob = roomOrigin.x.ToString() + "," + roomOrigin.y.ToString();
            return blob;
        }
    }
    
    /// <summary>
    /// Record kept per grid block: the cloned object, its band type and the x rotation
    /// CreateGridBlock gave it (0 for floor, 90 for walls, 180 for ceiling).
    /// </summary>
    public struct LogicalGridBlock
    {
        public string blockName;
        public GameObject block;
        public float rotAngle;
        public BlockType blockType;
        public LogicalGridBlock(string name, GameObject obj, BlockType type, float rot)
        {
            blockName = name;
            block = obj;
            rotAngle = rot;
            blockType = type;
        }
        public enum BlockType
        {
            BlockType_Floor,
            BlockType_Right,
            BlockType_LeftWall,
            BlockType_BackWall,
            BlockType_FrontWall,
            BlockType_Ceiling
        };

    }
    
    /// <summary>
    /// One saved placement. MakeBlob joins the fields with commas and ends the record with a
    /// semicolon, and LoadPlacedItems splits on the same two characters, so no string field may
    /// contain either.
    /// </summary>
    public struct PersistedItemData
    {
        public const string HOUSING_ITEM_BLOB_HEADER = "";
        public const string HOUSING_ITEM_BLOB_DELIMITER = ",";
        public const string HOUSING_ITEM_BLOB_TERMINATOR = ";";

        public string roomName;
        public string itemName;
        public string gridCell;
        public float offset;
        public float rotAngle;
        public string blob;

        public PersistedItemData(string room, string item, string cell, float off, float angle)
        {
            roomName = room;
            itemName = item;
            gridCell = cell;
            offset = off;
            rotAngle = angle;
            blob = string.Empty;

            MakeBlob();
        }

        /// <summary>
        /// Anything from the first '(' on is dropped from itemName, so an instance named
        /// "Lamp(Clone)_4" is saved as "Lamp", the prefab name needed to download it again. Offset
        /// and angle are truncated: room "Room_1", cell "RM1_3.2_1", offset 1.7 and angle 90.0 give
        /// "Room_1,Lamp,RM1_3.2_1,1,90;".
        /// </summary>
        public string MakeBlob()
        {
            string[] names = itemName.Split('(');
            if (names.Length > 1)
            {
                itemName = names[0];
            }
            blob = string.Empty;
            blob += roomName + HOUSING_ITEM_BLOB_DELIMITER;
            blob += itemName + HOUSING_ITEM_BLOB_DELIMITER;
            blob += gridCell + HOUSING_ITEM_BLOB_DELIMITER;
            blob += ((int)offset).ToString() + HOUSING_ITEM_BLOB_DELIMITER;
            blob += ((int)rotAngle).ToString() + HOUSING_ITEM_BLOB_TERMINATOR;
            return blob;
        }
    }

    /// <summary>
    /// One entry in a cell's stack. With a live object it records that object, its name and its
    /// current rotation; with null it starts a download of the prefab name and finishes registering
    /// in the callback.
    /// </summary>
    public struct PlacedItem
    {
        public string roomName;
        public string itemName;
        public string gridSlot;
        public float offset;
        public float rotAngle;
        public PersistedItemData data;
        public GameObject gameobject;
        public List<GameObject> neighbors;
        private Vector3 angles;

        public PlacedItem(string room, GameObject obj, string prefabname, string slot, float off, float rot)
        {
            roomName = room;
            itemName = prefabname;
            gridSlot = slot;
            offset = off;
            rotAngle = rot;
            angles = Vector3.zero;
            neighbors = new List<GameObject>();
            gameobject = null;

            // data is built before the object-specific branch below, so it holds the passed-in
            // name and angle; UpdateBlob refreshes it from the fields at save time.
            data = new PersistedItemData(room, prefabname, slot, off, rotAngle);

            if (obj != null)
            {
                gameobject = obj;
                itemName = obj.name;
                // eulerAngles reports 0 to 360 degrees, so a turn of -90 is recorded as 270.
                rotAngle = GetRotation(obj);
            }
            else
            {
                rotAngle = rot;
                // Items restored from a save have no object yet; StageItem and both dictionaries
                // receive them only when OnPlacedItemDownloaded runs.
                DownloadPlacedItem(itemName);
            }
        }

        /// <summary>
        /// Copies the current fields into data and rebuilds its blob. Called on a dictionary value,
        /// which is a copy of this struct, so callers must use the returned string rather than
        /// expect the stored entry to change.
        /// </summary>
        public string UpdateBlob()
        {
            data.roomName = roomName;
            data.itemName = itemName;
            data.gridCell = gridSlot;
            data.offset = offset;
            data.rotAngle = rotAngle;
            data.MakeBlob();

            return data.blob;
        }

        private void SetCellOffset(float off)
        {
            offset = off;
        }

        private float GetCellOffset()
        {
            return offset;
        }

        private void DownloadPlacedItem(string objname)
        {
            GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(
                        new AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate(OnPlacedItemDownloaded), null, objname, false);
        }

        /// <summary>
        /// The delegate created in DownloadPlacedItem targets a boxed copy of this struct, so the
        /// object, name and registration set here live in that copy and reach the dictionaries only
        /// through the "this" added at the end; the caller's own PlacedItem variable never sees
        /// them.
        /// </summary>
        private void OnPlacedItemDownloaded(string name, object data)
        {
            GameObject prefab_housing = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name);
            if (prefab_housing == null)
            {
                return;
            }

            GameObject item = (GameObject)Instantiate(prefab_housing, Vector3.zero, prefab_housing.transform.rotation);
            if (item != null)
            {
                // The suffix comes from the shared counter, so restored instances get names
                // distinct from each other and from newly downloaded items.
                item.name = item.name + "_" + HousingManager.Instance.itemsPlaced++;
            }
            gameobject = item;
            HousingManager.Instance.StageItem(gameobject, gridSlot, offset, rotAngle);
            itemName = item.name;
            // Dictionary.Add throws when the slot is already taken, for example when a save lists
            // the same cell twice.
            HousingManager.Instance.PlacedItems.Add(gridSlot, this);
            HousingManager.Instance.PlacedItemFootprints.Add(gridSlot, this);
        }

        /// <summary>
        /// Reads the angle about the axis that matches the item's location type; obj must carry a
        /// HouseObject.
        /// </summary>
        private float GetRotation(GameObject obj)
        {
            HouseObject ho = obj.GetComponent<HouseObject>();
            Quaternion quat = obj.transform.localRotation;
            float ang = 0;
            angles = quat.eulerAngles;
            switch (ho.LocationType)
            {
                case HouseObject.HouseObjectLocationType.InteractiveZone:
                case HouseObject.HouseObjectLocationType.BackWall:
                    {
                        ang = angles.z;
                    }
                    break;
                case HouseObject.HouseObjectLocationType.Floor:
                case HouseObject.HouseObjectLocationType.Ceiling:
                    {
                        ang = angles.y;
                    }
                    break;
                default:
                    {
                        ang = angles.z;
                    }
                    break;
            }
            return ang;
        }
    }

    /// <summary>
    /// Origins and sizes are in the manager's local space, since FindRoom receives the player
    /// position minus the manager's position. Rooms 0 to 2 adjoin along x at floor height, room 3
    /// follows after a two-unit gap, room 4 sits 9 units up over part of room 2, and room 5 lies
    /// further along x.
    /// </summary>
    private void CreateTestRooms()
    {
        // adding starting rooms
        Rooms.Add("Room_0", new LogicalRoom("0", new Vector3(-16f, 0f, -6f), new Vector3(7f, 9f, 6f)));
        Rooms.Add("Room_1", new LogicalRoom("1", new Vector3(-9f, 0f, -6f), new Vector3(17f, 9f, 9f)));
        Rooms.Add("Room_2", new LogicalRoom("2", new Vector3(8f, 0f, -6f), new Vector3(15f, 9f, 9f)));
        Rooms.Add("Room_3", new LogicalRoom("3", new Vector3(25f, 0f, -9f), new Vector3(6f, 9f, 9f)));
        Rooms.Add("Room_4", new LogicalRoom("4", new Vector3(12f, 9f, -9f), new Vector3(9f, 9f, 9f)));
        Rooms.Add("Room_5", new LogicalRoom("5", new Vector3(44f, 0f, -5f), new Vector3(18f, 9f, 9f)));
    }

    /// <summary>
    /// A negative number picks the room the player is standing in.
    /// </summary>
    public void ChangeRoom(int item)
    {
        ChangeRoom(null, item);
    }

    /// <summary>
    /// A negative item is resolved from the player's position; with no player, or no room
    /// containing it, the current room stays. Otherwise the room's origin and size become
    /// gridOrigin, roomSize and gridSize, the camera moves to the room's preset spot, and the grid
    /// is rebuilt before the cursor reset and wall hiding. A number without a "Room_N" entry throws
    /// at the dictionary lookup.
    /// </summary>
    public void ChangeRoom(HouseRoom room, int item)
    {
        if (item < 0)
        {
            if (GameFlow.Player == null)
            {
                return;
            }
            item = FindRoom(GameFlow.Player.transform.position - gameObject.transform.position);
            if (item < 0)
            {
                return;
            }
        }
        // Set before CreateGridLayer because every block name it produces starts with "RM" and
        // this number.
        CurrentRoomID = item;
        CurrentRoomName = "Room_" + CurrentRoomID;
        LogicalRoom lr = Rooms[CurrentRoomName];
        Vector3 o = lr.roomOrigin;
        Vector3 s = lr.roomSize;
        Vector3 camloc = FollowCam.transform.position;
        Vector3 grid = Vector3.zero;
        Vector3 sized = Vector3.zero;
        Vector3 size = cubeSize;
        // Each room has a fixed camera spot; room 1 uses the follow camera's starting position.
        switch (item)
        {
            case 0:
                {
                    camloc = new Vector3(-12.0f, 4.0f, -13.0f);
                    roomSize = new Vector3(7f, 9f, 6f);
                }
                break;
            case 1:
                {
                    camloc = HousingFollowCam.Instance.InitialCameraPosition;
                    roomSize = new Vector3(17f, 9f, 9f);
                }
                break;
            case 2:
                {
                    camloc = new Vector3(16.0f, 4.0f, -14.0f);
                    roomSize = new Vector3(15f, 9f, 9f);
                }
                break;
            case 3:
                {
                    camloc = new Vector3(29.0f, 4.0f, -14.0f);
                    roomSize = new Vector3(6f, 9f, 9f);
                }
                break;
            case 4:
                {
                    camloc = new Vector3(15.0f, 10.8f, -11.0f);
                    roomSize = new Vector3(9f, 9f, 9f);
                }
                break;
            case 5:
                {
                    camloc = new Vector3(53.0f, 2.8f, -10.0f);
                    roomSize = new Vector3(18f, 9f, 9f);
                }
                break;
        }
        roomSize = s;
        // Truncating division: a 17-unit room with 2-unit cubes gives 8 cells.
        sized.x = (int)(roomSize.x / size.x);
        sized.y = (int)(roomSize.y / size.y);
        sized.z = (int)(roomSize.z / size.z);
        SetCursor(o);
        gridOrigin = o;
        gridSize = sized;
        FollowCam.transform.localPosition = camloc;
        // Rotation is reset to identity and then pitched 5 degrees about x, so the angle does not
        // build up over repeated room changes.
        FollowCam.transform.localRotation = Quaternion.identity;
        Quaternion quat = Quaternion.identity;
        Vector3 angs = FollowCam.transform.localRotation.eulerAngles;
        angs.x += 5.0f;
        quat.eulerAngles = angs;
        FollowCam.transform.localRotation = quat;
        CreateGridLayer();
        ResetCursor();
        HideWalls();
    }

    /// <summary>
    /// Does the grid part of ChangeRoom without changing CurrentRoomID or CurrentRoomName, so the
    /// rebuilt blocks are named after the room number already current; it also leaves the camera
    /// unpitched and skips the cursor reset and wall hiding.
    /// </summary>
    public void SetupRoom(HouseRoom room, int item)
    {
        if (item < 0)
        {
            if (GameFlow.Player == null)
            {
                return;
            }
            item = FindRoom(GameFlow.Player.transform.position - gameObject.transform.position);
            if (item < 0)
            {
                return;
            }
        }
        LogicalRoom lr = Rooms["Room_" + item];
        Vector3 o = lr.roomOrigin;
        Vector3 s = lr.roomSize;
        Vector3 camloc = FollowCam.transform.position;
        Vector3 grid = Vector3.zero;
        Vector3 sized = Vector3.zero;
        Vector3 size = cubeSize;
        switch (item)
        {
            case 0:
                {
                    camloc = new Vector3(-12.0f, 4.0f, -13.0f);
                    roomSize = new Vector3(7f, 9f, 6f);
                }
                break;
            case 1:
                {
                    camloc = HousingFollowCam.Instance.InitialCameraPosition;
                    roomSize = new Vector3(17f, 9f, 9f);
                }
                break;
            case 2:
                {
                    camloc = new Vector3(16.0f, 4.0f, -14.0f);
                    roomSize = new Vector3(15f, 9f, 9f);
                }
                break;
            case 3:
                {
                    camloc = new Vector3(29.0f, 4.0f, -14.0f);
                    roomSize = new Vector3(6f, 9f, 9f);
                }
                break;
            case 4:
                {
                    camloc = new Vector3(15.0f, 10.8f, -11.0f);
                    roomSize = new Vector3(9f, 9f, 9f);
                }
                break;
            case 5:
                {
                    camloc = new Vector3(53.0f, 2.8f, -10.0f);
                    roomSize = new Vector3(18f, 9f, 9f);
                }
                break;
        }
        roomSize = s;
        sized.x = (int)(roomSize.x / size.x);
        sized.y = (int)(roomSize.y / size.y);
        sized.z = (int)(roomSize.z / size.z);
        SetCursor(o);
        gridOrigin = o;
        gridSize = sized;
        FollowCam.transform.localPosition = camloc;
        FollowCam.transform.localRotation = Quaternion.identity;
        CreateGridLayer();
    }

    /// <summary>
    /// Runs only when an object named "HS_PRO_House01" exists. GameObject.Find does not return
    /// inactive objects, so a second call does not add the same walls to _hiddenWalls again.
    /// </summary>
    public void HideWalls()
    {
        GameObject room = GameObject.Find("HS_PRO_House01");
        if (room != null)
        {
            for (int cnt = 0; cnt < hideList.Length; cnt++)
            {
                GameObject go = GameObject.Find(hideList[cnt]);
                if (go != null)
                {
                    go.gameObject.active = false;
                    _hiddenWalls.Add(go);
                }
            }
        }
    }

    /// <summary>
    /// Runs only when "HS_OUT_House01" exists; reactivates every remembered wall and empties the
    /// list so the next HideWalls starts fresh.
    /// </summary>
    public void ShowWalls()
    {
        GameObject room = GameObject.Find("HS_OUT_House01");
        if (room != null)
        {
            for (int cnt = 0; cnt < _hiddenWalls.Count; cnt++)
            {
                GameObject go = _hiddenWalls[cnt];
                if (go != null)
                {
                    go.gameObject.active = true;
                }
            }
            _hiddenWalls.Clear();
        }
    }

    /// <summary>
    /// Returns the number from the key of the room whose box contains pos, edges included, or -1
    /// when none does. Where boxes touch, as Room_0 and Room_1 do at x = -9, the room whose point c
    /// is nearer wins; c is (origin + size) / 2 with z set to the origin's z. Example: pos (0, 2,
    /// -3) lies only in Room_1 (x -9..8, y 0..9, z -6..3), giving 1.
    /// </summary>
    public int FindRoom(Vector3 pos)
    {
        int room = -1;
        string t = string.Empty;
        // Starting distance: a containing room whose point c is 1000 or more away is not picked.
        float d = 1000;
        foreach (string key in Rooms.Keys)
        {
            LogicalRoom lr = Rooms[key];
            Vector3 o = lr.roomOrigin;
            Vector3 s = lr.roomSize;
            Vector3 c = (o + s) / 2;
            c.z = o.z;
            if ((pos.x < o.x) || (pos.x > (o.x + s.x)))
            {
                continue;
            }
            if ((pos.y < o.y) || (pos.y > (o.y + s.y)))
            {
                continue;
            }
            if ((pos.z < o.z) || (pos.z > (o.z + s.z)))
            {
                continue;
            }
            float e = Vector3.Distance(pos, c);
            if (e < d)
            {
                d = e;
                t = key;
                string[] parts = t.Split('_');
                if (parts.Length>1)
                {
                    room = int.Parse(parts[1]);
                }
            }
         }
        return room;
    }

    /// <summary>
    /// rotateAngle is a multiplier of the item's RotationIncrement: -1 with an increment of 90
    /// turns it back 90 degrees. The selected item must carry a HouseObject.
    /// </summary>
    public void RotateObject(float rotateAngle)
    {
        if (SelectedItem == null)
        {
            return;
        }
        HouseObject ho = SelectedItem.GetComponent<HouseObject>();
        Quaternion quat = SelectedItem.transform.localRotation;
        Vector3 angs = quat.eulerAngles;
        switch (ho.LocationType)
        {
            default:
                {
                    angs.z += rotateAngle * ho.RotationIncrement;
                }
                break;
            case HouseObject.HouseObjectLocationType.Floor:
            case HouseObject.HouseObjectLocationType.Ceiling:
                {
                    angs.y += rotateAngle * ho.RotationIncrement;
                }
                break;
        }
        quat.eulerAngles = angs;
        SelectedItem.transform.localRotation = quat;
    }

    /// <summary>
    /// Puts an item at a saved cell. The slot "RM1_3.2_1" yields the GridCursors key "3.2", the
    /// item goes to that block's position raised by offset, and its angle is set to rot outright
    /// rather than added. An unknown cell leaves the item where it is.
    /// </summary>
    public void StageItem(GameObject item, string slot, float offset, float rot)
    {
        if (item == null)
        {
            Debug.Log("CELL FOUND NULL ITEM");
            return; 
        }
        string key = slot;
        string[] parent = slot.Split('_');
        if (parent.Length>1)
        {
            key = parent[1];
        }
        if (GridCursors.ContainsKey(key) == false)
        {
            return;
        }
        GameObject cell = GridCursors[key];
        if (cell == null)
        {
            return;
        }
        Vector3 pos = cell.transform.position;
        pos.y += offset;

        // Floor and ceiling items turn about y, while wall, interactive and other items turn about
        // z. GetRotation and RotateObject use the same axes.
        Quaternion qt = item.transform.localRotation;
        Vector3 angs = qt.eulerAngles;
        HouseObject ho = item.GetComponent<HouseObject>();
        if (ho != null)
        {
            switch (ho.LocationType)
            {
                case HouseObject.HouseObjectLocationType.InteractiveZone:
                case HouseObject.HouseObjectLocationType.BackWall:
                    {
                        angs.z = rot;
                    }
                    break;
                case HouseObject.HouseObjectLocationType.Floor:
                case HouseObject.HouseObjectLocationType.Ceiling:
                    {
                        angs.y = rot;
                    }
                    break;
                default:
                    {
                        angs.z = rot;
                    }
                    break;
            }
        }
        qt.eulerAngles = angs;
        item.transform.localRotation = qt;
        // SetItemPhysics also sets the position, so placement and rigidbody flags are applied
        // together.
        SetItemPhysics(item, pos, IsPhysicsEnabled);
    }

    public void PlaceItem()
    {
        PlaceItem(SelectedItem);
    }

    /// <summary>
    /// With nothing in hand this picks an item up instead. Otherwise the drop is refused unless
    /// IsLocationValid passes, which also requires a selected block, so SelectedBlock is non-null
    /// past that check. The item is raised to the higher of its own stack top and the highest
    /// neighbour stack, then recorded at the next free index with its height above the block as
    /// offset.
    /// </summary>
    public void PlaceItem(GameObject item)
    {
        if (item == null)
        {
            PickupItem();
            return;
        }
        // This is the fallback key built from the keyboard cube position. It is replaced by the
        // block name whenever a block is under the cursor; with none, the location is invalid and
        // nothing is placed.
        string key = cubeSelected.x + "." + cubeSelected.y + "." + cubeSelected.z + "_";
        // Receives the highest stack top among the footprint cells, in world y.
        float offset = 0;

        bool valid = IsLocationValid(item, SelectedItemSize, out offset, false);
        if (!valid)
        {
            return;     
        }
        if (SelectedBlock != null)
        {
            key = SelectedBlock.name;
        }

        Vector3 pos = GetTopOfStackPosition(SelectedBlock, key);
        if (offset > pos.y)
        {
            pos.y = offset;
        }
        SetItemPhysics(SelectedItem, pos,IsPhysicsEnabled);
        // Ground items always get index 0; RemovePlacedItem then frees that index, so Add does not
        // throw when a ground item already sits there.
        int next = GetNextStackPosition(item,key);
        RemovePlacedItem(key, next);
        // Offset is stored relative to the block: an item set at y 1.3 on a block at y 0.3 records
        // 1.0.
        AddItemToRoom(CurrentRoomName, item, key + "_" + next.ToString(),next,pos.y - SelectedBlock.transform.position.y,0);
        DeSelectItem();
    }

    /// <summary>
    /// Both dictionaries receive the same struct value; Add throws if the cell key is already
    /// present.
    /// </summary>
    private void AddItemToRoom(string room, GameObject item, string cell, int stack, float off, float rot)
    {
        PlacedItem data = new PlacedItem(room, item, item.name, cell, off, rot);
        PlacedItems.Add(cell, data);
        PlacedItemFootprints.Add(cell, data);
    }

    private void RemoveItemToRoom(GameObject item, string cell, int stack, float off, float rot)
    {
    }
    //////////////
    // GRID POSITIONING BLOCK
    /////////////

    private GameObject GetTopStackPosition(GameObject item, string slot)
    {
        // Returns the object on top of a cell's stack: the index-0 entry for a Ground item,
        // otherwise the last entry found counting up from 1, or null for an empty stack.
        int ss = GetItemStartingStackSlot(item);
        if (ss == 0)
        {
            if (PlacedItems.ContainsKey(slot + "_" + ss.ToString()))
            {
                return PlacedItems[slot + "_" + ss.ToString()].gameobject;
            }
            return null;
        }
        GameObject go = null;
        while (PlacedItems.ContainsKey(slot + "_" + ss.ToString()))
        {
            go = PlacedItems[slot + "_" + ss.ToString()].gameobject;
            ss++;
        }
        return go;
    }

    /// <summary>
    /// For non-Ground items this is the first missing index from 1 up: with "_1" and "_2" present
    /// the answer is 3.
    /// </summary>
    private int GetNextStackPosition(GameObject item, string slot)
    {
        int ss = GetItemStartingStackSlot(item);
        if (ss == 0)
        {
            return ss;
        }
        while (PlacedItems.ContainsKey(slot + "_" + ss.ToString()) == true)
        {
            ss++;
        }
        return ss;
    }

    /// <summary>
    /// Starts from the passed object's own position and, for a non-Ground object over a non-empty
    /// stack, adds the top entry's offset to y. Called with a block, this gives the drop height:
    /// block y 0.3 and top offset 1.0 give 1.3. Ground objects get the position unchanged.
    /// </summary>
    private Vector3 GetTopOfStackPosition(GameObject item, string slot)
    {
        Vector3 pos = item.transform.position;
        float off = pos.y;
        int ss = GetItemStartingStackSlot(item);
        if (ss == 0)
        {
            return pos;
        }
        int next = ss;
        while (PlacedItems.ContainsKey(slot + "_" + next.ToString()) == true)
        {
            next++;
        }
        // next now points at the last occupied index, or at ss - 1 for an empty stack, which the
        // check below excludes.
        next--;
        if (next >= ss)
        {
            PlacedItem loc = PlacedItems[slot + "_" + next.ToString()];
            off += loc.offset;
        }
        pos.y = off;
        return pos;
    }

    /// <summary>
    /// Only objects whose HouseObject says Ground start at index 0; the object passed decides, so
    /// callers that pass a grid block get the block's answer, not the held item's.
    /// </summary>
    private int GetItemStartingStackSlot(GameObject item)
    {
        // starting position based on item location type 
        int ss = 1;
        HouseObject ho = item.GetComponent<HouseObject>();
        if (ho != null && ho.LocationType == HouseObject.HouseObjectLocationType.Ground)
        {
            ss = 0;
        }
        return ss;
    }

    /// <summary>
    /// The size is the BoxCollider's world-space bounds, or zero without a collider, in which case
    /// ObjectSelection never matches the object.
    /// </summary>
    private Vector3 GetItemFootprint(GameObject item)
    {
        Vector3 po = item.transform.position;
        Vector3 s = Vector3.zero;
        MeshRenderer mr = null;
        Vector3 ms = Vector3.one;
        if (mr == null)
        {
            BoxCollider bc = item.transform.GetComponent<BoxCollider>();
            if (bc != null)
            {
                s = bc.bounds.size;
            }
        }
        else
        {
            s = mr.bounds.size;
        }
        return s;
    }

    /// <summary>
    /// Destroys the instance and clears the selection without touching the dictionaries, which
    /// suits items removed from PlacedItems when picked up or never placed.
    /// </summary>
    public void RemoveSelectedItem()
    {
        if (SelectedItem == null)
        {
            return;
        }
        GameObject.Destroy(SelectedItem);
        DeSelectItem();
    }

    private void DeSelectItem()
    {
        SelectedItem = null;
        SelectedItemSize = Vector3.one;
    }

    /// <summary>
    /// SelectedItemSize becomes the collider's world bounds rounded to whole cells: 1.4 gives 1,
    /// 1.6 gives 2, and 0.3 gives 0, which makes IsLocationValid check no footprint cells. With
    /// extend, the collider is first resized to the first child renderer's bounds, centred at half
    /// that size. The object must have a BoxCollider.
    /// </summary>
    public void SelectItem(GameObject obj, bool extend)
    {
        SelectedItem = obj;
        if (SelectedItem != null)
        {
            Vector3 adjust = Vector3.zero;
            BoxCollider bc = SelectedItem.transform.GetComponent<BoxCollider>();
            if (extend)
            {
                // defaine the collider by object dimensions;
                MeshRenderer mr = obj.GetComponentInChildren<MeshRenderer>();
                Vector3 ms = Vector3.one;
                if (mr != null)
                {
                    ms = mr.bounds.size;
                    Vector3 obc = bc.size;
                    Vector3 obcl = bc.center;
                    adjust = ms / 2;
                    bc.size = ms;
                    bc.center = adjust;
                }
            }
            SelectedItemSize.x = (int)(bc.bounds.size.x + 0.5f);
            SelectedItemSize.y = (int)(bc.bounds.size.y + 0.5f);
            SelectedItemSize.z = (int)(bc.bounds.size.z + 0.5f);
        }
    }

    /// <summary>
    /// Finds the PlacedItems entry holding higo and maps its key to a block: "RM1_3.2_1" splits
    /// into three parts and the middle "3.2" is the GridCursors key. Keys with fewer than three
    /// parts, and items not placed, give null.
    /// </summary>
    private GameObject GetGridFromItem(GameObject higo)
    {
        foreach (KeyValuePair<string, PlacedItem> kp in PlacedItems)
        {
            PlacedItem loc = kp.Value;
            if (loc.gameobject == higo)
            {
                string[] parent;
                string rt = kp.Key;
                string key = kp.Key;
                parent = rt.Split('_');
                if (parent.Length <= 2)
                {
                    return null;
                }
                rt = parent[1];
                key = parent[0] + "_" + parent[1];
                if (GridCursors.ContainsKey(rt) == false)
                {
                    return null;
                }
                GameObject xgs = GridCursors[rt];
                if (xgs != null)
                {
                    return xgs;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Takes one item off a stack into the hand. The hovered object, if any, decides the block; the
    /// loop then walks the stack and stops one past the hovered object, so after next-- it names
    /// that object's index, or the top index when the object is not in this stack. Example: indexes
    /// 1, 2, 3 with the hovered item at 2 select 2, and with no match select 3. Entries above shift
    /// down and MoveCursor re-places the item.
    /// </summary>
    public void PickupItem()
    {
        string key = cubeSelected.x + "." + cubeSelected.y + "." + cubeSelected.z + "_";
        if (HilitedObject != null)
        {
            GameObject xgs = null;
            xgs = GetGridFromItem(HilitedObject);
            SelectedBlock = xgs;
        }
        if (SelectedBlock != null)
        {
            LogicalGridBlock s = GridBlocks[SelectedBlock.name];
            key = SelectedBlock.name;
        }
        int next = 0;
        // Index 0 is tried first for a Ground stack, then 1; neither present means the cell holds
        // nothing.
        if (PlacedItems.ContainsKey(key + "_" + next.ToString()) == false)
        {
            next++;
            if (PlacedItems.ContainsKey(key + "_" + next.ToString()) == false)
            {
                string blockname = string.Empty;
                if (HilitedObject != null)
                {
                    Vector2 objblock = Vector2.zero;
                    if (GetObjectBlock(HilitedObject, out objblock))
                    {
                        blockname = HilitedObject.name;
                        key = string.Empty + (int)objblock.x;
                        next = (int)objblock.y;
                    }
                }
            }
        }
        while (PlacedItems.ContainsKey(key + "_" + next.ToString()))
        {
            if (PlacedItems[key + "_" + next.ToString()].gameobject == HilitedObject)
            {
                next++;
                break;
            }
            next++;
        }
        next--;
        if (PlacedItems.ContainsKey(key + "_" + next.ToString()))
        {
            SelectItem(PlacedItems[key + "_" + next.ToString()].gameobject, false);
            RemovePlacedItem(key, next);
            MoveCursor(Vector3.zero);
        }
    }

    /// <summary>
    /// Deletes one index from a cell and closes the gap: each higher entry moves down one index but
    /// keeps the gridSlot of the key it moves into, and the highest index is removed. Example:
    /// removing 1 from 1, 2, 3 leaves the old 2 at 1 and the old 3 at 2. A missing index changes
    /// nothing.
    /// </summary>
    private void RemovePlacedItem(string grid, int stack)
    {
        string key = grid + "_" + stack;
        int next = stack;
        while (PlacedItems.ContainsKey(grid + "_" + next.ToString()))
        {
            next++;
        }
        next--;
        if (PlacedItems.ContainsKey(key))
        {
            if (stack == next)
            {
                PlacedItems.Remove(key);
                PlacedItemFootprints.Remove(key);
            }
            else
            {
                while (stack < next)
                {
                    string cs = grid + "_" + stack;
                    string cn = grid + "_" + (stack + 1);
                    string tmp = PlacedItems[cs].gridSlot;
                    PlacedItems[cs] = PlacedItems[cn];
                    PlacedItem p = PlacedItems[cs];
                    p.gridSlot = tmp;
                    PlacedItems[cs] = p;
                    stack++;
                }
                PlacedItems.Remove(grid + "_" + next);
                PlacedItemFootprints.Remove(grid + "_" + next);
            }
        }
    }

    /// <summary>
    /// The item is handled in OnItemDownloaded once the download manager has the prefab.
    /// </summary>
    private void DownloadItem(string objname)
    {
        Debug.Log("Downloading Housing Item " + objname);
        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(new AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate(OnItemDownloaded), null, objname, false);
    }

    /// <summary>
    /// Replaces whatever is in hand with a fresh instance of the downloaded prefab, tints the
    /// selected block green or red by whether the new item fits there, and re-places cursor and
    /// item. A missing asset logs and returns before anything is destroyed.
    /// </summary>
    protected void OnItemDownloaded(string name, object data)
    {
        GameObject prefab_housing = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name);
        if (prefab_housing == null)
        {
            Debug.Log("Item Downloaded FAIL");
            return;
        }
        GameFlow.SlashCommands.CheckDebugLoad(name);
        GameObject item = (GameObject)Instantiate(prefab_housing, Vector3.zero, prefab_housing.transform.rotation);
        if (item != null)
        {
            item.name = item.name + "_" + itemsPlaced++;
            // SelectedItem is still the previous object here, so this destroys the old selection
            // and not the new instance.
            RemoveSelectedItem();

            SelectItem(item, false);
            float offset;
            if (IsLocationValid(SelectedItem, SelectedItemSize, out offset,true))
            {
                SetTintColor(SelectedBlock, new Color(0f, 0.7f, 0f, 0.75f));
            }
            else
            {
                SetTintColor(SelectedBlock, new Color(0.7f, 0f, 0f, 0.75f));
            }
        }
        MoveCursor(Vector3.zero);
        UpdateCursor();
    }

    private bool GetObjectBlock(GameObject obj, out Vector2 objvec)
    {
        bool found = false;
        objvec = Vector2.zero;

        return found;
    }

    /// <summary>
    /// Cycles through the combined inventory, basic items first: with 4 basic and 10 custom items,
    /// stepping back from 0 lands on 13 and stepping forward from 13 wraps to 0.
    /// </summary>
    public void NextItem(int item)
    {
        SelectedItemIndex += item;
        if (SelectedItemIndex < 0)
        {
            SelectedItemIndex = CustomFurnishings.Length + BasicFurnishings.Length - 1;
        }
        else if (SelectedItemIndex >= (BasicFurnishings.Length + CustomFurnishings.Length))
        {
            SelectedItemIndex = 0;
        }
        SelectItemFromInventory(null, SelectedItemIndex);
    }

    /// <summary>
    /// item indexes the combined list: below BasicFurnishings.Length it picks a basic item,
    /// otherwise custom slot item minus that length, which must have an icon. Out-of-range and
    /// empty slots download nothing, and a non-null itemName skips the lookup and is downloaded
    /// directly.
    /// </summary>
    public void SelectItemFromInventory(string itemName, int item)
    {
        GameObject e = HilitedObject;
        if (itemName == null)
        {
            if (BasicFurnishings.Length > item)
            {
                SelectedItemIndex = item;
                itemName = BasicFurnishings[item].name;
            }
        }
        if (itemName == null)
        {
            // As for a click (SelectItemFromCustomInventory), a custom slot without an icon is empty.
            if ((BasicFurnishings.Length + CustomFurnishings.Length) > item && GetItemIcon(item - BasicFurnishings.Length) != null)
            {
                SelectedItemIndex = item;
                itemName = CustomFurnishings[item - BasicFurnishings.Length].name;
            }
        }
        if (itemName != null)
        {
            DownloadItem(itemName);
            return;
        }
    }

    /// <summary>
    /// Slots above 9 are ignored. The current selection is destroyed before the lookup, so even an
    /// empty slot leaves the hand empty.
    /// </summary>
    public void SelectItemFromCustomInventory(string itemName, int item)
    {
        GameObject e = HilitedObject;
        if (item > 9)
        {
            return;
        }
        RemoveSelectedItem();
        if (itemName == null)
        {
            // A slot without an icon is empty, as the item bar shows it (HousingEditor.StartEditMode).
            if (CustomFurnishings.Length > item && GetItemIcon(item) != null)
            {
                SelectedItemIndex = item;
                itemName = CustomFurnishings[item].name;
            }
        }
        if (itemName != null)
        {
            DownloadItem(itemName);
            return;
        }
    }
    /// <summary>
    /// Wraps around BasicComponents the same way NextItem wraps the furnishings.
    /// </summary>
    public void NextRoomComponent(int item)
    {
        SelectedRomComponentIndex += item;
        if (SelectedRomComponentIndex < 0)
        {
            SelectedRomComponentIndex = BasicComponents.Length - 1;
        }
        else if (SelectedRomComponentIndex >= BasicComponents.Length)
        {
            SelectedRomComponentIndex = 0;
        }
        SelectRoomComponent(null, SelectedRomComponentIndex);
    }

    /// <summary>
    /// Looks up the component's name by index in BasicComponents and downloads it like a
    /// furnishing.
    /// </summary>
    public void SelectRoomComponent(string itemName, int item)
    {
        GameObject e = HilitedObject;
        if (itemName == null)
        {
            if (BasicComponents.Length > item)
            {
                itemName = BasicComponents[item].name;
            }
        }
        if (itemName != string.Empty)
        {
            DownloadItem(itemName);
            return;
        }
    }

    /// <summary>
    /// With a block under the cursor, the given position is replaced by the stack-top result
    /// computed for the selected item itself under that block's key; with none, pos is used as
    /// given.
    /// </summary>
    public void MoveItem(Vector3 pos)
    {
        if (SelectedItem == null)
        {
            return;
        }
        string key = string.Empty;
        if (SelectedBlock != null)
        {
            if (SelectedItem != null)
            {
                pos = GetTopOfStackPosition(SelectedItem, SelectedBlock.name);
            }
        }
        SetItemPhysics(SelectedItem, pos, IsPhysicsEnabled);
    }

    /// <summary>
    /// Moves the item, then configures its rigidbody if it has one: enabled means gravity on,
    /// kinematic and mass 10, while disabled means gravity off, rotation frozen and mass 0.001. All
    /// constraints are frozen in both cases, and objects without a rigidbody are only moved.
    /// </summary>
    private void SetItemPhysics(GameObject item, Vector3 pos, bool enabled)
    {
        Transform t = item.transform;
        t.position = pos;
        if (t.rigidbody == null)
        {
            return;
        }
        t.rigidbody.useGravity = false;
        t.rigidbody.useGravity = enabled;
        t.rigidbody.isKinematic = enabled;
        t.rigidbody.freezeRotation = !enabled;
        if (enabled)
        {
            t.rigidbody.mass = 10f;
        }
        else
        {
            t.rigidbody.mass = .001f;
        }
        t.rigidbody.constraints = RigidbodyConstraints.FreezeAll;
    }

    public void PlayMonkeyAnimation(string animationClipName)
    {
        Monkey.GetComponent<Animation>().Play(animationClipName);
    }

    private void FixedUpdate()
    {
    }

    /// <summary>
    /// In Hybrid mode, a pending move switches rooms when the player is now in another one and ends
    /// the frame there, skipping highlight and cursor work. A -1 from FindRoom also differs from
    /// CurrentRoomID, and ChangeRoom then looks the room up again and returns without changing
    /// anything.
    /// </summary>
    void Update()
    {
        if (HousingMode == HousingEditModes.Mode_Hybrid)
        {
            if (IsMoving)
            {
                int r = FindRoom(GameFlow.Player.transform.position - gameObject.transform.position);
                if (CurrentRoomID != r)
                {
                    ChangeRoom(null, r);
                }
                IsMoving = false;
                return;
            }
        }
        UpdateObjectSelection();
        UpdateCursor();
        if (_init == false)
        {
            _init = true;
        }
    }

    /// <summary>
    /// Reports level 1 when no character data is loaded.
    /// </summary>
    private static int getPlayerLevel()
    {
        if (GameGlobals.CharacterInfos == null)
        {
            return 1;
        }
        CharacterData cd = GameGlobals.CharacterInfos.PlayerInfos.Character;
        return cd.GlobalLevel;
    }
   
    private void ItemDownloadCompleted(string prefabName, object data)
    {
        GameObject prefab_object = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(prefabName);
        HousingFurniture o = prefab_object.GetComponent<HousingFurniture>();
        Texture2D largeIcon = o.Icon;
    }

    /// <summary>
    /// Callers here pass a point already flipped to a top-left origin, and flipping again restores
    /// Unity's bottom-left screen coordinates. For each tagged object, a camera ray through the
    /// near-plane point is extended to the object's z plane. "HousingObjects" match when that point
    /// lies within half their footprint in x and y; other tags match within half a unit in x and
    /// less than one unit below the centre. A positive layer restricts the search to that layer, a
    /// negative one skips layer 16, where CreateGridBlock puts front wall blocks, and the first
    /// match wins.
    /// </summary>
    public Transform ObjectSelection(Vector2 mousePosition, string tagtype, int layer)
    {
        Transform selobj = null;
        mousePosition.y = Screen.height - mousePosition.y;
        GameObject[] objs = GameObject.FindGameObjectsWithTag(tagtype);
        foreach (GameObject go in objs)
        {
            if (layer > 0 && layer != go.layer)
            {
                continue;
            }
            if (layer < 0 && go.layer == 16)
            {
                continue;
            }
            Vector3 np = FollowCam.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, FollowCam.nearClipPlane)); 
            Vector3 d = np - FollowCam.transform.position;
            d.Normalize();
            // p = np + t·d with t = (object z − np.z) / d.z, the ray point at the object's depth;
            // a ray parallel to that plane (d.z = 0) gives non-finite coordinates, which match
            // nothing.
            Vector3 p = np + (-np.z + go.transform.position.z) / d.z * d;
            if (tagtype.Equals("HousingObjects"))
            {
                Vector3 foot = GetItemFootprint(go);
                if (Mathf.Abs(go.transform.position.x - p.x) < (foot.x / 2))
                {
                    if (Mathf.Abs(go.transform.position.y - p.y) < (foot.y / 2))
                    {
                        selobj = go.transform;
                        break;
                    }
                }
                continue;
            }
            if (Mathf.Abs(go.transform.position.x - p.x) < 1)
            {
                if ((go.transform.position.x - p.x) > -0.5f)
                {
                    if ((go.transform.position.x - p.x) < 0.5f)
                    {
                        if ((go.transform.position.y - p.y) > 0)
                        {
                            if ((go.transform.position.y - p.y) < 1)
                            {
                                selobj = go.transform;
                                break;
                            }
                        }
                    }
                }
            }
        }
        return selobj;
    }

    /// <summary>
    /// Same ray test over the current grid's blocks, with the x window (-0.5, 0.5] so a boundary
    /// between two blocks belongs to one of them. InteractiveZone items consider only blocks on the
    /// "Interactive" layer, and all other items skip that layer. The matched block is then
    /// redirected by location type to a fixed block, when that block exists; Floor and unlisted
    /// types keep the block under the mouse. gobj must carry a HouseObject.
    /// </summary>
    public Transform GridSelection(GameObject gobj, Vector2 mousePosition, string tagtype)
    {
        Transform selobj = null;
        LogicalGridBlock block = new LogicalGridBlock();
        int lt = -1;
        int layer = UnityEngine.LayerMask.NameToLayer("Interactive");
        HouseObject ho = gobj.GetComponent<HouseObject>();
        if (ho.LocationType == HouseObject.HouseObjectLocationType.InteractiveZone)
        {
            lt = layer;
        }
        mousePosition.y = Screen.height - mousePosition.y;
        GameObject[] objs = GameObject.FindGameObjectsWithTag(tagtype);
        foreach (LogicalGridBlock lb in GridBlocks.Values)
        {
            GameObject go = lb.block;
            if (lt > 0 && lt != go.layer)
            {
                continue;
            }
            if (lt < 0 && go.layer == layer)
            {
                continue;
            }
            Vector3 np = FollowCam.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, FollowCam.nearClipPlane)); 
            Vector3 d = np - FollowCam.transform.position;
            d.Normalize();
            Vector3 p = np + (-np.z + go.transform.position.z) / d.z * d;
            if (Mathf.Abs(go.transform.position.x - p.x) < 1)
            {
                if ((go.transform.position.x - p.x) > -0.5f)
                {
                    if ((go.transform.position.x - p.x) <= 0.5f)
                    {
                        if ((go.transform.position.y - p.y) > 0)
                        {
                            if ((go.transform.position.y - p.y) < 1)
                            {
                                selobj = go.transform;
                                block = lb;
                                break;
                            }
                        }
                    }
                }
            }
        }
        GameObject noncurse = null;
        if (selobj != null)
        {
            // Indexes in a column run floor 0..z−1, back wall z..z+y−1, ceiling z+y..2z+y−1 from
            // the back row forward, then the front wall. For a 17×9×9 room, SideWall goes to index
            // 8, the back floor row of the hovered column; LeftWall and RightWall go to that row
            // in column 0 or 16; Ground goes to the centre block "8.4"; and Ceiling goes to index
            // 22, the middle ceiling row of column 8.
            Vector2 origin = ParseGridBlockCoordinates(block.blockName);
            switch (ho.LocationType)
            {
                case HouseObject.HouseObjectLocationType.SideWall:
                    origin.y = roomSize.z - 1;
                    noncurse = GetGridBlockAtLocation(origin);
                    break;
                case HouseObject.HouseObjectLocationType.LeftWall:
                    origin.y = roomSize.z - 1;
                    origin.x = 0;
                    noncurse = GetGridBlockAtLocation(origin);
                    break;
                case HouseObject.HouseObjectLocationType.RightWall:
                    origin.y = roomSize.z - 1;
                    origin.x = roomSize.x - 1;
                    noncurse = GetGridBlockAtLocation(origin);
                    break;
                case HouseObject.HouseObjectLocationType.Ground:
                    origin.x = roomSize.x / 2;
                    origin.y = roomSize.z / 2;
                    noncurse = GetGridBlockAtLocation(origin);
                    break;
                case HouseObject.HouseObjectLocationType.Floor:
                    break;
                case HouseObject.HouseObjectLocationType.Ceiling:
                    origin.x = roomSize.x / 2;
                    origin.y = roomSize.z + roomSize.y + (roomSize.z /2);
                    noncurse = GetGridBlockAtLocation(origin);
                    break;
                default:
                    break;
            }
        }
        if (noncurse != null)
        {
            selobj = noncurse.transform;
        }
        return selobj;

    }

    /// <summary>
    /// "RM1_3.12" gives (3, 12); names without an underscore or a dot give (0, 0), and float.Parse
    /// throws on non-numeric parts.
    /// </summary>
    private Vector2 ParseGridBlockCoordinates(string blockname)
    {
        Vector2 v = new Vector2();
        string[] tmp = blockname.Split('_');
        if (tmp.Length > 1)
        {
            string[] coord = tmp[1].Split('.');
            if (coord.Length >= 2)
            {
                v.x = float.Parse(coord[0]);
                v.y = float.Parse(coord[1]);
            }
        }
        return v;
    }

    /// <summary>
    /// Truncates both coordinates, so (8.5, 4.5) looks up "8.4"; returns null when no such block
    /// exists.
    /// </summary>
    private GameObject GetGridBlockAtLocation(Vector2 vec)
    {
        GameObject blk = null;
        string key = string.Empty + (int)vec.x + "." + (int)vec.y;
        if (GridCursors.ContainsKey(key))
        {
            blk = GridCursors[key];
        }
        return blk;
    }

    /// <summary>
    /// Always selects Cursor_Bottom, which lays the cursor flat: with unit cubes it is scaled (1,
    /// 0.1, 1) and placed at gridOrigin + (0.5, 0.3, 0.5) in world space, level with the floor
    /// blocks that CreateGridLayer raises by 0.3. Logs and stops if no "HousingCursor2" object
    /// exists.
    /// </summary>
    public void InitCursor()
    {
	    GameObject cube = GameObject.Find("HousingCursor2");
        Cursor = cube;
        CursorMode = CursorModes.Cursor_Bottom;
        if (Cursor == null)
        {
            Debug.Log("CURSOR IS NULL");
            return;
        }
        switch (CursorMode)
        {
            case CursorModes.Cursor_Back:
                {
                    cursorOffset.x = cubeSize.x / 2;
                    cursorOffset.y = cubeSize.y / 2;
                    cursorOffset.z = 0;
                    cursorSize.x = cubeSize.x;
                    cursorSize.y = -cubeSize.y;
                    cursorSize.z = DEFAULT_CURSOR_SIZE_DEPTH;
                }
                break;
            case CursorModes.Cursor_Bottom:
                {
                    cursorOffset.x = cubeSize.x / 2;
                    cursorOffset.y = .3f;
                    cursorOffset.z = cubeSize.z / 2;
                    cursorSize.x = cubeSize.x;
                    cursorSize.y = DEFAULT_CURSOR_SIZE_DEPTH;
                    cursorSize.z = cubeSize.z;
                }
                break;
        }
        Transform t = Cursor.transform;
        t.localScale = cursorSize;
        t.position = gridOrigin + cursorOffset;
    }

    /// <summary>
    /// Sizes the cursor like InitCursor for the current CursorMode, but sets its position in local
    /// space; the keyboard cell goes back to (0, 0, 0) even when there is no cursor.
    /// </summary>
    public void ResetCursor()
    {
        if (Cursor == null)
        {
            Debug.Log("CURSOR IS NULL");
        }
        else
        {
            switch (CursorMode)
            {
                case CursorModes.Cursor_Back:
                    {
                        cursorOffset.x = cubeSize.x / 2;
                        cursorOffset.y = cubeSize.y / 2;
                        cursorOffset.z = 0;
                        cursorSize.x = cubeSize.x;
                        cursorSize.y = -cubeSize.y;
                        cursorSize.z = DEFAULT_CURSOR_SIZE_DEPTH;
                    }
                    break;
                case CursorModes.Cursor_Bottom:
                    {
                        cursorOffset.x = cubeSize.x / 2;
                        cursorOffset.y = .3f;
                        cursorOffset.z = cubeSize.z / 2;
                        cursorSize.x = cubeSize.x;
                        cursorSize.y = DEFAULT_CURSOR_SIZE_DEPTH;
                        cursorSize.z = cubeSize.z;
                    }
                    break;
            }
            Transform t = Cursor.transform;
            t.localScale = cursorSize;
            t.localPosition = gridOrigin + cursorOffset;
        }
        cubeSelected = Vector3.zero;
    }

    /// <summary>
    /// Clears the selected block's tint and forgets both the hovered and the selected block; the
    /// highlighted object is left alone.
    /// </summary>
    public void HideCursor()
    {
        HilitedBlock = null;
        if (SelectedBlock != null)
        {
            SetTintColor(SelectedBlock, new Color(0f, 0f, 0f, 0f));
            SelectedBlock = null;
        }

    }
    /// <summary>
    /// Acts only in Edit and Hybrid, and only with an item in hand. It finds the block under the
    /// mouse and retints it when the hovered block changes, red for an invalid spot and green for a
    /// valid one. The hovered block becomes the selected one, and the item moves to the top of that
    /// block's stack, raised to the highest neighbour stack. With no block under the mouse, the old
    /// tint is cleared and the item stays put.
    /// </summary>
    public void UpdateCursor()
    {
        // test for no mouse or edit mode inactive
        if (HousingMode != HousingEditModes.Mode_Edit && HousingMode != HousingEditModes.Mode_Hybrid)
        {
            return;
        }
        if (SelectedItem == null)
        {
            HideCursor();
            return;
        }
        //hide for these location types
        HouseObject ho = SelectedItem.GetComponent<HouseObject>();
        if (ho.LocationType == HouseObject.HouseObjectLocationType.Ground || ho.LocationType == HouseObject.HouseObjectLocationType.Ceiling)
        {
            HideCursor();
        }
        // update offset - how high the item will raise over a stack position
        float off = 0;
        // Mouse movment vector on screen in 2d
        Vector2 point = Input.mousePosition;
        point.y = Screen.height - point.y;
        // Select the grid block that the mouse is hovering over and rebuild the cursor
        Transform trans = GridSelection(SelectedItem, point, "GridCursor");
        if (trans != null)
        {
            GameObject go = trans.gameObject;
            if (go != null)
            {
                bool valid = IsLocationValid(go, SelectedItemSize, out off, true);
                if (go != HilitedBlock)
                {
                    if (HilitedBlock != null)
                    {
                        SetTintColor(HilitedBlock, new Color(0f, 0f, 0f, 0f));
                    }
                    HilitedBlock = go;

                    if (IsLocationValid(go, SelectedItemSize, out off, true))
                    {
                        SetTintColor(go, new Color(0f, 0.7f, 0f, 0.75f));
                    }
                    else
                    {
                        SetTintColor(go, new Color(0.7f, 0f, 0f, 0.75f));
                    }
                }
            }
        }
        else
        {   
            if (HilitedBlock != null)
            {
                SetTintColor(HilitedBlock, new Color(0f, 0f, 0f, 0f));
                HilitedBlock = null;
            }
        }
        SelectedBlock = HilitedBlock;
        // set offset by the highest object floor
        if (SelectedItem != null && SelectedBlock != null)
        {
            Vector3 pos = GetTopOfStackPosition(SelectedBlock, SelectedBlock.name);
            if (off > pos.y)
            {
                pos.y = off;
            }
            SetItemPhysics(SelectedItem, pos, IsPhysicsEnabled);
        }
    }

    /// <summary>
    /// Decides whether the selected item may drop on go and how high. The block's name, or the
    /// hovered block's when one is set, gives a column and an index; the index must suit the item's
    /// location type, and every footprint block must exist and have a free stack. offset returns
    /// the highest neighbour stack top in world y. With color set, go turns green or red and each
    /// footprint block green or yellow. Returns false without a selected block.
    /// </summary>
    private bool IsLocationValid(GameObject go, Vector3 size, out float offset, bool color)
    {
        bool valid = true;
        offset = 0;
        if (SelectedBlock == null)
        {
            return false;
        }
        if (SelectedItem != null)
        {
            HouseObject ho = SelectedItem.GetComponent<HouseObject>();
            if (ho == null)
            {
                return false;
            }
            string m = go.name;
            if (HilitedBlock != null)
            {
                m = HilitedBlock.name;
            }
            string[] parts = m.Split('_');     // parent to the child gridcellcube
            string v = parts[1];
            parts = v.Split('.');
            // "RM1_3.12" gives column 3 and index 12; the index is the last dot-separated part.
            int nrow = int.Parse(parts[0]);
            int drow = int.Parse(parts[parts.Length - 1]);
            valid = IsLocationValidByType(ho, go, drow);
            if (color)
            {
                if (valid)
                {
                    SetTintColor(go, new Color(0f, 0.7f, 0f, 0.75f));
                }
                else
                {
                    SetTintColor(go, new Color(0.7f, 0f, 0f, 0.75f));
                }
            }
            foreach (GameObject z in _neighborList)
            {
                SetTintColor(z, new Color(0f, 0f, 0f, 0f));
            }
            _neighborList.Clear();
            // The footprint is centred on the block: width 3 at column 3 covers 2..4 (sf = 3 − 1),
            // width 2 covers 3..4, and width 1 covers only 3. Depth spans indexes the same way and
            // can cross bands, for example floor index 8 into back wall index 9 in a 9-deep room.
            int sf = nrow - (int)((size.x - 0.5f) / 2);
            int ef = sf + (int)(size.x);
            int sd = drow - (int)((size.z - 0.5f) / 2);
            int ed = sd + (int)(size.z);
            for (int cnt = sf; cnt < ef; cnt++)
            {
                for (int jnt = sd; jnt < ed; jnt++)
                {
                    string o = cnt + "." + jnt;
                    bool cellAvailable = true;
                    m = "RM" + CurrentRoomID + "_" + o;
                    // No block exists with that name when the footprint reaches past the room edge
                    // or past either end of the column's bands, so the location is invalid.
                    LogicalGridBlock no;
                    if (!GridBlocks.TryGetValue(m, out no))
                    {
                        valid = false;
                        continue;
                    }
                    GameObject neighbor = no.block;
                    _neighborList.Add(neighbor);
                    float fset = 0;
                    if (!IsNeighborLocationAvailable(ho, neighbor, m, out fset))
                    {
                        cellAvailable = false;
                        valid = false;
                    }
                    else
                    {
                        if (offset < fset)
                        {
                            offset = fset;
                        }
                    }
                    if (color)
                    {
                        if (cellAvailable)
                        {
                            SetTintColor(neighbor, new Color(0f, 0.7f, 0f, 0.5f));
                        }
                        else
                        {
                            SetTintColor(neighbor, new Color(0.7f, .7f, .0f, 0.5f));
                        }
                    }
                }
            }
        }
        return valid;
    }

    /// <summary>
    /// An empty stack is free at offset 0. A stack is refused when the item in hand is a stack base
    /// or the top object is not stackable; otherwise offset is the stack-top height from
    /// GetTopOfStackPosition.
    /// </summary>
    private bool IsNeighborLocationAvailable(HouseObject ho, GameObject block, string blockname, out float offset)
    {
        bool free = true;
        offset = 0;
        int next = GetNextStackPosition(block, blockname);
        GameObject top = GetTopStackPosition(block, blockname);
        if (top == null)
        {
            return free;
        }
        HouseObject to = top.GetComponent<HouseObject>();
        if (ho.IsStackBase || !to.IsStackable)
        {
            free = false;
        }
        else
        {
            free = true;
            Vector3 p = GetTopOfStackPosition(block, blockname);
            if (p.y > offset)
            {
                offset = p.y;
            }
        }
        return free;
    }

    /// <summary>
    /// Checks the index against the column's bands using roomSize z (depth) and y (height): with 9
    /// and 9, BackWall accepts 9..18, Ceiling accepts 18 and up, Floor accepts up to 9, and Walkway
    /// accepts 9 and up with the block near world z 0. InteractiveZone only needs the block within
    /// 0.5 of world z 0, and other types pass.
    /// </summary>
    private bool IsLocationValidByType(HouseObject ho, GameObject go, int row)
    {
        bool valid = true;
        switch (ho.LocationType)
        {
            case HouseObject.HouseObjectLocationType.All:
                valid = true;
                break;
            case HouseObject.HouseObjectLocationType.BackWall:
                if (row < roomSize.z || row > (roomSize.z + roomSize.y))
                {
                    valid = false;
                }
                break;
            case HouseObject.HouseObjectLocationType.Ceiling:
                if (row < (roomSize.z + roomSize.y))
                {
                    valid = false;
                }
                break;
            case HouseObject.HouseObjectLocationType.Floor:
                if (row > roomSize.z)
                {
                    valid = false;
                }
                break;
            case HouseObject.HouseObjectLocationType.InteractiveZone:
                if (Mathf.Abs(go.transform.position.z) > .5f)
                {
                    valid = false;
                }
                break;
            case HouseObject.HouseObjectLocationType.Walkway:
                if (Mathf.Abs(go.transform.position.z) > .5f || row < roomSize.z)
                {
                    valid = false;
                }
                break;
        }
        return valid;
    }

    /// <summary>
    /// Red for an item in hand without a HouseObject, blue for one with it; with nothing in hand,
    /// dark green near world z 0 and translucent white elsewhere.
    /// </summary>
    private Color GetCursorColor(GameObject go)
    {
        Color c = Color.red;
        if (SelectedItem != null)
        {
            HouseObject ho = SelectedItem.GetComponent<HouseObject>();
            if (ho == null)
            {
                return c;
            }
            return Color.blue;
        }
        if (Mathf.Abs(go.transform.position.z) < 1.5)
        {
            c = new Color(0.0f, 0.3f, 0.0f, .5f);
        }
        else
        {
            c = new Color(1.0f, 1.0f, 1.0f, .5f);
        }
        return c;
    }

    /// <summary>
    /// Hover is tracked only while the hand is empty. The pick tries a 20-unit physics ray on the
    /// Interactive layer, then on HousingObjects, then the projection test in ObjectSelection. The
    /// previous highlight is reset to white when the target changes, and a miss clears
    /// HilitedObject, which PickupItem reads.
    /// </summary>
    public void UpdateObjectSelection()
    {
        // only in edit mode, or in hybrid mode while not moving
        if (HousingMode != HousingEditModes.Mode_Edit)
        {
            if (HousingMode != HousingEditModes.Mode_Hybrid || IsMoving)
            {
                return;
            }
        }
        // if no item is currently selected
        if (SelectedItem != null)
        {
            return;
        }
        // cast a ray at the screen cordindates under the mouse
        Vector2 point = Input.mousePosition;
        point.y = Screen.height - point.y;
        Transform trans = null;
        
        RaycastHit hit;
        hit = new RaycastHit();
        int interactiveLayerMask = 1 << UnityEngine.LayerMask.NameToLayer("Interactive");
        int housingLayerMask = 1 << UnityEngine.LayerMask.NameToLayer("HousingObjects");
        bool hitFlag = Physics.Raycast(FollowCam.ScreenPointToRay(Input.mousePosition), out hit, 20, interactiveLayerMask);
        if (hitFlag == true)
        {
            trans = hit.transform;
        }
        else
        {
            hitFlag = Physics.Raycast(FollowCam.ScreenPointToRay(Input.mousePosition), out hit, 20, housingLayerMask);
            if (hitFlag == true)
            {
                trans = hit.transform;
            }
        }
        if (trans == null)
        {
            trans = ObjectSelection(point, "HousingObjects", -1);
        }

        if (trans != null)
        {
            GameObject higo = trans.gameObject;
            if (higo != null)
            {
                // go back a couple of levels to the main component - kind of hacked
                HouseObject ho = higo.GetComponent<HouseObject>();
                if (ho == null)
                {
                    // Assumes the hit has a parent; the loop climbs to the topmost transform,
                    // which becomes higo even if it carries no HouseObject.
                    GameObject par = higo.transform.parent.gameObject;
                    bool movedToAncestor = false;
                    while (par.transform.parent != null)
                    {
                        par = par.transform.parent.gameObject;
                        movedToAncestor = true;
                    }
                    if (par != null)
                    {
                        ho = par.GetComponent<HouseObject>();
                        higo = par;
                    }
                }
            }
            if (higo != null && higo != HilitedObject)
            {
                HilightObject(HilitedObject, new Color(1f, 1f, 1f, 1f));    
            }
            // HilightObject forces alpha to 0.25, so only the RGB values of these colours matter.
            HilightObject(higo, new Color(1.2f, 1.2f, 1.2f, 0.025f));
            HilitedObject = higo;
        }
        else
        {
            if ((HilitedObject != null))
            {
                HilightObject(HilitedObject, new Color(1f, 1f, 1f, 1f)); 
                HilitedObject = null;
            }
        }
    }

    /// <summary>
    /// Sets "_TintColor" on every material of the first MeshRenderer found in go or its children.
    /// Reading Renderer.materials gives the object its own material instances, so tinting one grid
    /// block leaves blocks sharing the material unchanged.
    /// </summary>
    public void SetTintColor(GameObject go, Color color)
    {
        if (go == null)
        {
            return;
        }
        MeshRenderer mr = go.GetComponentInChildren<MeshRenderer>();
        if (mr == null)
        {
            return;
        }
        for (int cnt = 0; cnt < mr.materials.Length; cnt++)
        {
            Color oc = mr.materials[cnt].GetColor("_TintColor");
            mr.materials[cnt].SetColor("_TintColor", color);
        }
    }

    /// <summary>
    /// Colours every material of every child MeshRenderer except those whose shader name contains
    /// "Transparent".
    /// </summary>
    public void HilightObject(GameObject go, Color color)
    {
        if (go == null)
        {
            return;
        }
        color.a = 0.25f;
        MeshRenderer[] meshRendererComponents = go.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer mr in meshRendererComponents)
        {
            if (mr != null)
            {
                for (int cnt = 0; cnt < mr.materials.Length; cnt++)
                {
                    string stn = mr.materials[cnt].shader.name;
                    if (stn.Contains("Transparent") == false)
                    {
                        mr.materials[cnt].color = color;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Destroys each block and empties both tables, so CreateGridBlock can add the same keys again
    /// without Add throwing.
    /// </summary>
    public void ClearGridLayer()
    {
        foreach (GameObject go in GridCursors.Values)
        {
            GameObject.Destroy(go);
        }
        GridCursors.Clear();
        foreach (LogicalGridBlock lg in GridBlocks.Values)
        {
            GameObject.Destroy(lg.block);
        }
        GridBlocks.Clear();
    }

    /// <summary>
    /// Builds one column of blocks per unit of roomSize.x, with a single running index through four
    /// bands: z floor blocks 0.3 above the origin, y back wall blocks at depth z, z ceiling blocks
    /// 0.8 below the room top from back to front, and z front wall blocks, highest first, at 1.5
    /// past the origin's z. A 17×9×9 room gets 36 blocks per column, 612 in all.
    /// </summary>
    public void CreateGridLayer()
    {
        ClearGridLayer();
        Vector3 pos = gridOrigin;
        for (int cnt = 0; cnt < roomSize.x; cnt++) {

	        // floor
            int comnt = 0;
            for (int dnt = 0; dnt < roomSize.z; dnt++) {
                pos = gridOrigin;
                pos.x += (cnt * cubeSize.x) + (cubeSize.x / 2);
                pos.z += (dnt * cubeSize.z) + (cubeSize.z / 2);
                pos.y += 0.3f;
                // comnt keeps counting across all four bands, so a block's index alone tells which
                // band it belongs to.
                CreateGridBlock(cnt, pos, LogicalGridBlock.BlockType.BlockType_Floor, comnt++);
            }

            // back wall
            for (int ent = 0; ent < roomSize.y; ent++) {
                pos = gridOrigin;
                pos.x += (cnt * cubeSize.x) + (cubeSize.x / 2);
                pos.y += (ent * cubeSize.y) + (cubeSize.y / 2);
				pos.z += roomSize.z * cubeSize.z;
                CreateGridBlock(cnt, pos, LogicalGridBlock.BlockType.BlockType_BackWall, comnt++);
            }

            //  CEILING
            for (int fnt = (int)roomSize.z - 1; fnt >= 0; fnt--) {
                pos = gridOrigin;
                pos.x += (cnt * cubeSize.x) + (cubeSize.x / 2);
                pos.y += (roomSize.y * cubeSize.y) - .8f;
                pos.z += (fnt * cubeSize.z) + (cubeSize.z / 2);
                CreateGridBlock(cnt, pos, LogicalGridBlock.BlockType.BlockType_Ceiling, comnt++);
            }
            // front wall
            for (int gnt = (int)roomSize.z - 1; gnt >= 0; gnt--) {
                pos = gridOrigin;
                pos.x += (cnt * cubeSize.x) + (cubeSize.x / 2);
                pos.y += (gnt * cubeSize.y) + (cubeSize.y / 2);
                pos.z = gridOrigin.z + 1.5f;
                CreateGridBlock(cnt, pos, LogicalGridBlock.BlockType.BlockType_FrontWall, comnt++);
            }
        }
    }

    /// <summary>
    /// Each block is a clone of the HousingCursor2 model, named
    /// "RM&lt;room&gt;_&lt;column&gt;.&lt;index&gt;" and parented under the manager at local
    /// position org. Walls are turned 90 degrees about x and the ceiling 180, and front wall blocks
    /// go on layer 16, which ObjectSelection's negative-layer filter skips. Blocks near world z 0
    /// get a faint green tint and the rest a near-black one, both with zero alpha.
    /// </summary>
    private void CreateGridBlock(int column, Vector3 org, LogicalGridBlock.BlockType type, int index)
    {
	    GameObject dupicateGridCens = (GameObject) Instantiate(_cursorObject,Vector3.zero,Quaternion.identity) ;
	    string key = column + "." + index ;
        dupicateGridCens.name = "RM" + CurrentRoomID + "_" + key;
        Transform t = dupicateGridCens.transform;
        t.parent = gameObject.transform;
        t.localPosition = org;
        Vector3 o1 = gameObject.transform.position;
        float rot = 0;
	    Quaternion quat = t.localRotation;
	    Vector3 angs = quat.eulerAngles;
        switch(type)
        {
            case LogicalGridBlock.BlockType.BlockType_Floor:
                break;
		    case LogicalGridBlock.BlockType.BlockType_FrontWall:
                dupicateGridCens.layer = 16;
                rot = 90;
                break;
            case LogicalGridBlock.BlockType.BlockType_BackWall:
			    rot = 90;
                break;
            case LogicalGridBlock.BlockType.BlockType_Ceiling:
                rot = 180;
                break;
        }
	    angs.x = rot;
	    quat.eulerAngles = angs;
	    t.localRotation = quat;

        // org.z + o1.z equals the block's world z only while the manager is neither rotated nor
        // scaled.
        if (Mathf.Abs(org.z + o1.z) < .5f)
        {
            SetTintColor(dupicateGridCens, new Color(0f, 0.3f, 0f, 0));
        }
        else
        {
            SetTintColor(dupicateGridCens, new Color(0f, 0f, 0.01f, 0f));
        }

        GridCursors.Add(key, dupicateGridCens);
        LogicalGridBlock blk = new LogicalGridBlock(dupicateGridCens.name, dupicateGridCens, type, rot);
        GridBlocks.Add(dupicateGridCens.name, blk);
    }

    /// <summary>
    /// Places the cursor at a local position, activates it with all its children, and reapplies the
    /// HUD setting.
    /// </summary>
    public void SetCursor(Vector3 move)
    {
        Transform t = Cursor.transform;
        Vector3 ps = t.localPosition;
        t.localPosition = move;
        Cursor.transform.localPosition = move;
        Cursor.active = true;
        Cursor.renderer.enabled = true;
        Cursor.SetActiveRecursively(true);
        SetupHousingHud();
    }

    /// <summary>
    /// Moves the keyboard cell by move, clamped to the grid: in a 17×9×9 grid, x 16 plus 1 stays
    /// 16. The cursor goes to that cell's corner plus cursorOffset, and the item in hand follows
    /// through MoveItem; passing Vector3.zero just re-places both.
    /// </summary>
    public void MoveCursor(Vector3 move)
    {
        Transform go = Cursor.transform;
        Vector3 pos = go.localPosition;
        cubeSelected += move;
        cubeSelected.x = (int)Mathf.Clamp(cubeSelected.x, 0, gridSize.x - 1); // room bounds
        cubeSelected.y = (int)Mathf.Clamp(cubeSelected.y, 0, gridSize.y - 1);
        cubeSelected.z = (int)Mathf.Clamp(cubeSelected.z, 0, gridSize.z - 1);
        pos.x = gridOrigin.x + (cubeSelected.x * cubeSize.x);
        pos.y = gridOrigin.y + (cubeSelected.y * cubeSize.y);
        pos.z = gridOrigin.z + (cubeSelected.z * cubeSize.z);
        Cursor.transform.localPosition = pos + cursorOffset;
        Cursor.active = true;
        Cursor.renderer.enabled = true;
        Cursor.SetActiveRecursively(true);
        MoveItem(Cursor.transform.position);
    }

    /// <summary>
    /// Does nothing in standalone builds; otherwise plays the music controller's theme.
    /// </summary>
    public void PlayMusic()
    {
        if (standalone)
        {
            return;
        }
        PlayMusic(GameFlow.MusicController.MusicTheme);
    }

    /// <summary>
    /// Loops the clip on the background channel at the highest priority, using musicVolume.
    /// </summary>
    public void PlayMusic(AudioClip audioClip)
    {
        if (standalone)
        {
           return;
        }
        if (GameFlow.MusicController != null)
        {
            GameFlow.MusicController.PlayMusic(audioClip, MusicDefines.MusicPlayMode.Loop, MusicDefines.MusicChannelType.Background, MusicDefines.PlayingPriority.Highest, musicVolume);
        }
    }

    public void StopMusic()
    {
        if (GameFlow.MusicController != null)
        {
            GameFlow.MusicController.StopMusic(MusicDefines.MusicChannelType.Background);
        }
    }

    /// <summary>
    /// Reads the per-character file "House_&lt;user&gt;_&lt;character&gt;.txt" under UserData,
    /// splits it into ';'-terminated records, and starts one download per record through the
    /// PlacedItem constructor; each item is staged and registered later, when its download
    /// completes. Records with fewer than three fields, such as the empty text after the final ';',
    /// are skipped.
    /// </summary>
    public int LoadPlacedItems()
    {
        string userName = GameGlobals.CharacterInfos.PlayerInfos.User.GetName();
        userName = GameGlobals.CharacterInfos.PlayerInfos.User.GetName() + "_" + GameGlobals.CharacterInfos.PlayerInfos.Character.Name;
        PersistedData.Clear();
        string read = GameFlow.NGGDebugManager.LoadData(savePath + "\\UserData", "House_" + userName + ".txt");
        string[] items = read.Split(PersistedItemData.HOUSING_ITEM_BLOB_TERMINATOR.ToCharArray());
        foreach (string s in items)
        {
            string[] parts = s.Split(PersistedItemData.HOUSING_ITEM_BLOB_DELIMITER.ToCharArray());
            if (parts.Length < 3)
            {
                continue;
            }
            string rn = parts[0];
            string n = parts[1];
            string c = parts[2];
            float off = float.Parse(parts[3]);
            float ang = float.Parse(parts[4]);
            // This local copy is discarded; the copy held by the download callback is the one that
            // ends up in PlacedItems.
            PlacedItem data = new PlacedItem(rn, null, n, c, off, ang);
        }


        return 0;     
    }

    /// <summary>
    /// Returns before touching the file when nothing is placed. Otherwise it writes empty text to
    /// the character's file, then calls SaveItem once per placed item with its blob, in dictionary
    /// order.
    /// </summary>
    public void SavePlacedItems()
    {
        if (PlacedItems.Count == 0)
        {
            return;
        }
        string userName = GameGlobals.CharacterInfos.PlayerInfos.User.GetName();
        userName = GameGlobals.CharacterInfos.PlayerInfos.User.GetName() + "_" + GameGlobals.CharacterInfos.PlayerInfos.Character.Name;
        PersistedData.Clear();
        GameFlow.NGGDebugManager.SaveData(savePath + "\\UserData", "House_" + userName + ".txt", string.Empty);
        foreach (KeyValuePair<string, PlacedItem> gb in PlacedItems)
        {
            // d is copied out before UpdateBlob runs on a second copy, so the fresh blob is
            // written into d by hand before d is kept in PersistedData.
            PersistedItemData d = gb.Value.data;
            string b = gb.Value.UpdateBlob();
            d.blob = b;
            PersistedData.Add(d);
            GameFlow.NGGDebugManager.SaveItem(savePath + "\\UserData", "House_" + userName + ".txt", b);
        }
    }
}
