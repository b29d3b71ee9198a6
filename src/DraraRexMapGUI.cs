/*
 * Update waits for the scene data, builds the palette once the theme library is in and fetches its
 * prefabs, then reads keys and the mouse unless the level-select or attributes panel is open. Each
 * frame the mouse is turned into a tile, and press, drag and release go to the current tool. The
 * tool wraps every change to the level in a Command run through the scene, which also holds UnDo
 * and ReDo. The view's grid offset and zoom live in the scene's persistent editor data. The
 * clipboard is shared by copy, cut, paste and the moving of a selection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// The level editor's map screen (scene LEMap, object "MapGUI"): draws the grid and the objects of one plane,
// turns the mouse and the palette's brush into editor commands, and saves and loads levels.
public class DraraRexMapGUI : MonoBehaviour
{
	/// <summary>
	/// Solid and Transparent are what objects are, taken from the prefab's SolidObject flag;
	/// SolidAndTransparent is only an edit mode that covers both. CameraTriggers is editable only
	/// when it is chosen exactly, and CycleObjectLayer never lands on it.
	/// </summary>
	public enum ObjectLayer
	{
		Solid,
		Transparent,
		SolidAndTransparent,
		CameraTriggers
	}

	public enum LoadSave
	{
		Save,
		Load
	}

	public enum EditTool
	{
		Brush,
		Select,
		Paste
	}

	/// <summary>
	/// In screen GUI coordinates; the toolbar and status line sit above it, in the band of height
	/// MapArea.y.
	/// </summary>
	public Rect MapArea = new Rect(160, 50, 640, 550);
	public float TileSize = 16f;
	public float ToolbarButtonWidth = 45f;
	public float ToolbarHeight = 24f;
	public string BackgroundBrushName = "Background";
	public Texture2D GridLineTexture;
	public Texture2D SelectionTexture;
	public Texture2D ClipboardTexture;
	public Texture2D CursorTexture;
	public LevelEditorGUIBuilder GUIBuilder;
	public MQLevelSelectGUI LevelSelectGUI;
	public ObjectAttributesEditor AttributesEditor;

	ObjectLayer _objectLayerToEdit = ObjectLayer.SolidAndTransparent;
	EditTool _tool = EditTool.Brush;
	/// <summary>
	/// Null while the erase brush is chosen or the chosen prefab is unknown.
	/// </summary>
	PrefabInfo _brush;
	bool _eraseBrush;
	bool _brushIsLinearPlatform;
	/// <summary>
	/// Collects the press and release tiles of one drag, which place a linear platform and the end
	/// of its path.
	/// </summary>
	readonly BrushToolModeDataList _platformSteps = new BrushToolModeDataList();
	LEClipboard _clipboard = new LEClipboard();
	Texture2D[] _drawingTextures = new Texture2D[0];
	readonly Dictionary<string, int> _drawingTextureIndex = new Dictionary<string, int>();
	readonly MQLevelEditorGUIMouseStatus _mouse = new MQLevelEditorGUIMouseStatus();
	/// <summary>
	/// True only while a press that began on the map is held, so drags and releases that started
	/// elsewhere are ignored.
	/// </summary>
	bool _pressOnMap;
	/// <summary>
	/// The tool at press time, so a release is handled for the tool the drag began with.
	/// </summary>
	EditTool _pressTool;
	/// <summary>
	/// (-1, -1) means no tile. _lastTile keeps the last tile inside the map, so a drag released off
	/// the map ends there.
	/// </summary>
	ScenePosition _pressTile = new ScenePosition(-1, -1);
	ScenePosition _lastTile = new ScenePosition(-1, -1);
	bool _movingSelection;
	bool _levelSelectOpen;
	bool _attributesOpen;
	bool _paletteBuilt;
	string _status = string.Empty;

	public ObjectLayer ObjectLayerToEdit
	{
		get { return _objectLayerToEdit; }
		set { _objectLayerToEdit = value; }
	}

	static SceneData Scene { get { return GameFlow.SceneData; } }
	static LEData Data { get { return Scene != null ? Scene.LevelData : null; } }
	int Plane { get { return Scene.PlaneIDLevelEditorGUI; } }
	DraraRexMapGuiPersistentData View { get { return Scene.LevelEditorData; } }
	/// <summary>
	/// Pixel size of one tile: for example, TileSize 16 at zoom 2 gives 32.
	/// </summary>
	float Tile { get { return TileSize * View.ZoomFactor; } }

	#region static helpers of the commands

	static PrefabInfo FindPrefab(string prefabName)
	{
		return Data != null ? Data.PrefabLibs.GetPrefabByName(prefabName) : null;
	}

	/// <summary>
	/// Unknown or not yet loaded prefabs count as not solid, so GetObjectLayer files them as
	/// Transparent.
	/// </summary>
	public static bool IsSolidObject(string prefabName)
	{
		PrefabInfo prefab = FindPrefab(prefabName);
		return prefab != null && prefab.IsLoaded && prefab.SolidObject;
	}

	public static ObjectLayer GetObjectLayer(string prefabName)
	{
		return IsSolidObject(prefabName) ? ObjectLayer.Solid : ObjectLayer.Transparent;
	}

	/// <summary>
	/// Example: in mode SolidAndTransparent, Solid and Transparent objects are editable but
	/// CameraTriggers are not; in mode CameraTriggers, only CameraTriggers are.
	/// </summary>
	static bool IsEditable(ObjectLayer layer, ObjectLayer editMode)
	{
		return layer == editMode || (editMode == ObjectLayer.SolidAndTransparent && layer != ObjectLayer.CameraTriggers);
	}

	// an object already on a tile gives way only to an object of its own layer, and only while that layer is edited
	public static bool DoOverwriteObjectPolicy(ObjectLayer objectOnTile, ObjectLayer objectAdded, ObjectLayer editMode)
	{
		// Example: Solid on the tile, Solid added, mode Solid or SolidAndTransparent gives true;
		// Solid on the tile with Transparent added gives false in any mode.
		return objectOnTile == objectAdded && IsEditable(objectAdded, editMode);
	}

	// keeps the longer of the two components (x on a tie), rounded to whole tiles
	public static ScenePosition GetDirAlignedToMainAxis(Vector3 dir)
	{
		// Example: (2.4, -3.1) gives (0, -3); (2, 2) gives (2, 0).
		if (Mathf.Abs(dir.x) >= Mathf.Abs(dir.y))
			return new ScenePosition(Mathf.RoundToInt(dir.x), 0);
		return new ScenePosition(0, Mathf.RoundToInt(dir.y));
	}

	/// <summary>
	/// Writes x and y into the DistanceX and DistanceY entries of the object's LinearPlatform
	/// attributes; a missing entry is skipped silently, while a missing LinearPlatform set is
	/// logged.
	/// </summary>
	public static void SetLinearPlatformDistance(ObjectInfo obj, Vector3 distance)
	{
		Dictionary<string, IComponentAttribute> attributes;
		if (!obj.Attributes.TryGetValue(typeof(LinearPlatform), out attributes))
		{
			GameFlow.LogError("SetLinearPlatformDistance: object " + obj.ObjectId + " has no LinearPlatform attributes");
			return;
		}
		IComponentAttribute attribute;
		if (attributes.TryGetValue("DistanceX", out attribute))
			attribute.Data = distance.x;
		if (attributes.TryGetValue("DistanceY", out attribute))
			attribute.Data = distance.y;
	}

	#endregion

	#region textures set by LevelEditorGUIBuilder

	/// <summary>
	/// Must come before SetDrawingTextureForPrefab, with count above the highest index to be set;
	/// clearing the name map stops old palette names from resolving.
	/// </summary>
	public void ClearDrawingTextures(int count)
	{
		_drawingTextures = new Texture2D[count];
		_drawingTextureIndex.Clear();
	}

	/// <summary>
	/// A prefab name set twice points to the later index.
	/// </summary>
	public void SetDrawingTextureForPrefab(int index, string prefabName, Texture2D texture)
	{
		_drawingTextures[index] = texture;
		_drawingTextureIndex[prefabName] = index;
	}

	#endregion

	/// <summary>
	/// Looks up the builder and level-select GUI when the inspector left them empty. The level
	/// select starts hidden, and blank 1×1 textures are created for any texture that was not
	/// assigned.
	/// </summary>
	void Start()
	{
		if (GUIBuilder == null)
			GUIBuilder = FindObjectOfType<LevelEditorGUIBuilder>();
		if (LevelSelectGUI == null)
			LevelSelectGUI = GetComponentInChildren<MQLevelSelectGUI>();
		if (LevelSelectGUI != null)
			LevelSelectGUI.SetDisplay(false);
		if (SelectionTexture == null)
			SelectionTexture = NewTexture("Selection");
		if (ClipboardTexture == null)
			ClipboardTexture = NewTexture("Clipboard");
		if (CursorTexture == null)
			CursorTexture = NewTexture("Cursor");
		if (GridLineTexture == null)
			GridLineTexture = NewTexture("GridLine");
	}

	static Texture2D NewTexture(string textureName)
	{
		Texture2D texture = new Texture2D(1, 1);
		texture.name = textureName;
		return texture;
	}

	void Update()
	{
		// Nothing runs until the level data exists and the scene reports it ready.
		if (Data == null || !Scene.SceneDataReady)
			return;
		// _paletteBuilt makes this happen once, and only after the theme library has arrived.
		if (!_paletteBuilt && Scene.ThemeLibraryDownloaded && GUIBuilder != null)
		{
			GUIBuilder.BuildGUI();
			_paletteBuilt = true;
			DownloadPalettePrefabs();
			// the map is ready: down goes the loading screen that the level change put up
			GameFlow.EnableLoadingScreen(false, false);
		}
		// An open panel is modal: no keys, no mouse reading and no map edits until OnSaveUGCLevel,
		// OnLoadUGCLevel or OnClose clears the flag.
		if (_levelSelectOpen || _attributesOpen)
			return;
		HandleKeys();
		ReadMouse();
		HandleMouse();
	}

	// the palette lists loaded prefabs only: the library's prefabs are fetched, and the palette is built again as each arrives
	void DownloadPalettePrefabs()
	{
		List<string> names = new List<string>();
		foreach (KeyValuePair<string, AssetInfo> asset in Data.PrefabLibs.AssetObjects)
		{
			// Only prefab entries that are not loaded yet are requested; OnPalettePrefabLoaded
			// runs once per bundle that arrives.
			if (asset.Value.AssetType == AssetInfo.TypeAsset.Prefab && !Scene.AssetBundleDownloadManager.IsLoaded(asset.Key))
				names.Add(asset.Key);
		}
		if (names.Count > 0)
			Scene.AssetBundleDownloadManager.StartDownloadOfTheseBundles(OnPalettePrefabLoaded, null, names);
	}

	// bundles of other assets (the XML texts) are let go again: the palette's builder reads every loaded bundle as a prefab
	void OnPalettePrefabLoaded(string prefabName, object data)
	{
		if (!(Scene.AssetBundleDownloadManager.GetMainAsset(prefabName) is GameObject))
			Scene.UnloadBundle(prefabName);
		else
			GUIBuilder.BuildGUI();
	}

	#region grid and mouse

	/// <summary>
	/// The level spans whole load units, each LevelScreenSizeX tiles wide (LevelScreenSizeY tall
	/// for LevelTilesY).
	/// </summary>
	int LevelTilesX { get { return Data.NumberOfLoadUnitsX * LEData.LevelScreenSizeX; } }
	int LevelTilesY { get { return Data.NumberOfLoadUnitsY * LEData.LevelScreenSizeY; } }

	bool IsInLevel(ScenePosition tile)
	{
		// Half-open range: MinX is inside, MinX + LevelTilesX is not.
		return tile.X >= Data.MinX && tile.X < Data.MinX + LevelTilesX && tile.Y >= Data.MinY && tile.Y < Data.MinY + LevelTilesY;
	}

	// a block of tiles whose lower-left tile is (x, y), in the map's GUI group (top-left origin)
	Rect TileRect(float x, float y, float width, float height)
	{
		// Flips y, because tile rows grow upward while GUI rows grow downward. Example: offset
		// (0,0), Tile 16, map height 550, tile (2,3) of size 1×1 gives x 32, y 550 − 4·16 = 486,
		// 16×16. Zero width or height is allowed for grid lines.
		return new Rect((x - View.GridOffset.X) * Tile, MapArea.height - (y - View.GridOffset.Y + height) * Tile, width * Tile, height * Tile);
	}

	bool InView(Rect rect)
	{
		return rect.Overlaps(new Rect(0, 0, MapArea.width, MapArea.height));
	}

	/// <summary>
	/// Returns (-1, -1) off the map area or outside the level, and callers take X &lt; 0 as no
	/// tile. Example: MapArea (160,50,640,550), Tile 16, offset (0,0), point (200,580): x =
	/// floor(40/16) = 2, y = floor((600−580)/16) = 1.
	/// </summary>
	ScenePosition TileAtScreen(Vector2 guiPoint)
	{
		if (!MapArea.Contains(guiPoint))
			return new ScenePosition(-1, -1);
		ScenePosition tile = new ScenePosition(Mathf.FloorToInt((guiPoint.x - MapArea.x) / Tile) + View.GridOffset.X,
		                                       Mathf.FloorToInt((MapArea.yMax - guiPoint.y) / Tile) + View.GridOffset.Y);
		return IsInLevel(tile) ? tile : new ScenePosition(-1, -1);
	}

	void ReadMouse()
	{
		// Input.mousePosition has its origin at the bottom left and GUI points at the top left, so
		// y is flipped.
		Vector2 guiPoint = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		ScenePosition tile = TileAtScreen(guiPoint);
		_mouse.TileX = tile.X;
		_mouse.TileY = tile.Y;
		_mouse.MouseButton0Down = Input.GetMouseButton(0);
		_mouse.MouseButton0Pressed = Input.GetMouseButtonDown(0);
		_mouse.MouseButton0Released = Input.GetMouseButtonUp(0);
	}

	void HandleMouse()
	{
		ScenePosition tile = new ScenePosition(_mouse.TileX, _mouse.TileY);
		bool onMap = tile.X >= 0;
		// While pasting, the clipboard's lowest corner follows the mouse tile.
		if (_tool == EditTool.Paste && onMap)
			_clipboard.MoveOffset = new Vector2(tile.X - ClipboardAnchor().X, tile.Y - ClipboardAnchor().Y);
		// A drag acts only when the tile changes, so holding still on one tile paints it once.
		if (_mouse.MouseButton0Pressed)
		{
			_pressOnMap = onMap;
			if (onMap)
				OnMapPressed(tile);
		}
		else if (_pressOnMap && _mouse.MouseButton0Down && onMap && tile != _lastTile)
		{
			OnMapDragged(tile);
		}
		// Updated after the drag test, so that test compares against the previous frame's tile.
		if (onMap)
			_lastTile = tile;
		// The platform steps read this frame's press and release before OnMapReleased runs below;
		// once both are seen, the platform goes on the press tile and its path ends at the release
		// tile.
		if (_pressOnMap && _tool == EditTool.Brush && _brushIsLinearPlatform)
		{
			_platformSteps.UpdateWithMouseStatus(_mouse);
			BrushToolModeData step = _platformSteps.GetStep(0);
			if (step != null && step.MouseWasDown && step.MouseWasUp)
			{
				AddLinearPlatform(step.MouseDownPos, step.MouseUpPos);
				_platformSteps.Reset();
			}
		}
		if (_mouse.MouseButton0Released && _pressOnMap)
		{
			_pressOnMap = false;
			OnMapReleased();
		}
	}

	/// <summary>
	/// With Select, a press on a selected object cuts the selection into the clipboard to move it.
	/// Any other press starts a selection rectangle that OnMapReleased completes.
	/// </summary>
	void OnMapPressed(ScenePosition tile)
	{
		_pressTile = tile;
		_pressTool = _tool;
		switch (_tool)
		{
			case EditTool.Brush:
				if (_eraseBrush)
					EraseAt(tile);
				else if (_brushIsLinearPlatform)
					_platformSteps.Reset();
				else if (_brush != null)
					AddObjectAt(tile);
				break;
			case EditTool.Select:
				_movingSelection = Data.IsOverSelected(tile);
				if (_movingSelection)
					_clipboard.Cut(Data.GetSelected());
				break;
			case EditTool.Paste:
				Paste();
				break;
		}
	}

	// brushes of one tile paint every tile the mouse passes over
	void OnMapDragged(ScenePosition tile)
	{
		if (_tool == EditTool.Brush)
		{
			if (_eraseBrush)
				EraseAt(tile);
			else if (_brush != null && !_brushIsLinearPlatform && _brush.ObjectBodyPositions.Count <= 1)
				AddObjectAt(tile);
		}
		else if (_tool == EditTool.Select && _movingSelection)
		{
			_clipboard.MoveOffset = new Vector2(tile.X - _pressTile.X, tile.Y - _pressTile.Y);
		}
	}

	/// <summary>
	/// A move released on its start tile has a zero offset and is dropped without a paste. A
	/// rectangle from press tile to last tile is ordered by min and max, so dragging in any
	/// direction selects the same box. Shift adds and Ctrl removes, and Shift wins when both are
	/// held.
	/// </summary>
	void OnMapReleased()
	{
		if (_pressTool != EditTool.Select)
			return;
		if (_movingSelection)
		{
			_movingSelection = false;
			if (_clipboard.MoveOffset != Vector2.zero)
				Paste();
			else
				_clipboard.Clear();
			return;
		}
		CommandSelectObjects.SelectionMode mode = CommandSelectObjects.SelectionMode.Replace;
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			mode = CommandSelectObjects.SelectionMode.Add;
		else if (Ctrl)
			mode = CommandSelectObjects.SelectionMode.Remove;
		Execute(new CommandSelectObjects(Data, Plane, Mathf.Min(_pressTile.X, _lastTile.X), Mathf.Min(_pressTile.Y, _lastTile.Y),
		                                 Mathf.Max(_pressTile.X, _lastTile.X), Mathf.Max(_pressTile.Y, _lastTile.Y), mode, _objectLayerToEdit));
	}

	static bool Ctrl { get { return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl); } }

	void HandleKeys()
	{
		if (Ctrl)
		{
			if (Input.GetKeyDown(KeyCode.Z)) UnDo();
			if (Input.GetKeyDown(KeyCode.Y)) ReDo();
			if (Input.GetKeyDown(KeyCode.C)) Copy();
			if (Input.GetKeyDown(KeyCode.X)) Cut();
			if (Input.GetKeyDown(KeyCode.V)) StartPaste();
		}
		if (Input.GetKeyDown(KeyCode.Delete)) DeleteSelected();
		if (Input.GetKeyDown(KeyCode.Escape)) SetTool(EditTool.Select);
		// A quarter of the visible columns, at least 1, is used for both axes: a width of 640 at
		// Tile 16 gives 40 columns, so a step of 10 tiles. Zoom doubles or halves within 0.25 to
		// 4.
		int step = Mathf.Max(1, Mathf.RoundToInt(MapArea.width / Tile / 4));
		if (Input.GetKeyDown(KeyCode.LeftArrow)) View.GridOffset.X -= step;
		if (Input.GetKeyDown(KeyCode.RightArrow)) View.GridOffset.X += step;
		if (Input.GetKeyDown(KeyCode.DownArrow)) View.GridOffset.Y -= step;
		if (Input.GetKeyDown(KeyCode.UpArrow)) View.GridOffset.Y += step;
		if (Input.GetKeyDown(KeyCode.KeypadPlus) || Input.GetKeyDown(KeyCode.Equals)) View.ZoomFactor = Mathf.Min(4f, View.ZoomFactor * 2f);
		if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus)) View.ZoomFactor = Mathf.Max(0.25f, View.ZoomFactor / 2f);
	}

	#endregion

	#region editing

	bool Execute(Command cmd)
	{
		// A true result means the command changed nothing, so Execute returns its negation and the
		// status line shows the command's class name with the outcome.
		bool notDone = Scene.ExecuteCommand(cmd);
		_status = cmd.GetType().Name + (notDone ? " changed nothing" : " done");
		return !notDone;
	}

	/// <summary>
	/// Leaving Paste hides the clipboard, and every tool change resets the platform steps, so a
	/// half-made platform drag is dropped.
	/// </summary>
	void SetTool(EditTool tool)
	{
		if (_tool == EditTool.Paste && tool != EditTool.Paste)
			_clipboard.Visible = false;
		_tool = tool;
		_platformSteps.Reset();
	}

	// message of the palette's selection grids: the prefab name, or the background brush, which erases
	public void OnSelectBrush(string prefabName)
	{
		_eraseBrush = prefabName == BackgroundBrushName;
		_brush = _eraseBrush ? null : FindPrefab(prefabName);
		_brushIsLinearPlatform = false;
		if (_brush != null)
		{
			GameObject asset = Scene.AssetBundleDownloadManager.GetMainAssetGO(_brush.Name);
			// Linear platforms are recognised by the loaded asset carrying a LinearPlatform
			// component; a brush whose asset is not loaded counts as an ordinary one.
			_brushIsLinearPlatform = asset != null && asset.GetComponent<LinearPlatform>() != null;
		}
		SetTool(EditTool.Brush);
		_status = "Brush: " + (_eraseBrush ? BackgroundBrushName : _brush != null ? _brush.Name : "none");
	}

	// message of the palette's theme grid
	public void OnSelectTheme(string themeName)
	{
		// An unknown theme name is ignored.
		if (!Data.PrefabLibs.Themes.ContainsKey(themeName))
			return;
		Data.ThemeName = themeName;
		GUIBuilder.BuildTerrainBrushesGUI();
		GUIBuilder.SetTerrainBrushTitleForTheme();
	}

	// message of TribeFilters: tribe name, filter on or off
	public void OnTribeFilters(object[] msg)
	{
		// msg[0] must name a TribeType member, since Enum.Parse throws otherwise; msg[1] must be a
		// bool.
		TribeFilters.TribeType tribe = (TribeFilters.TribeType)Enum.Parse(typeof(TribeFilters.TribeType), (string)msg[0]);
		GUIBuilder.SetTribeFilter(tribe, (bool)msg[1]);
		GUIBuilder.BuildGUI();
	}

	ObjectInfo NewObject(PrefabInfo prefab, ScenePosition tile)
	{
		ObjectInfo obj = new ObjectInfo(prefab);
		GameObject asset = Scene.AssetBundleDownloadManager.GetMainAssetGO(prefab.Name);
		if (asset != null)
		{
			// the attributes are the asset's own dictionaries: the clone gives the object copies of them
			obj.SetAttributesFromObject(asset);
			obj = (ObjectInfo)obj.Clone();
		}
		// Set after the clone, so the position lands on the object that is returned.
		obj.PositionInGrid = tile;
		return obj;
	}

	int PlaneFor(PrefabInfo prefab)
	{
		// Bridges always go to plane 0, whatever plane is being edited.
		return prefab.PrefabType == PrefabInfo.TypePrefab.Bridge ? LEData.Plane0Id : Plane;
	}

	/// <summary>
	/// The house tiles and non-editable positions are gathered anew on every call.
	/// </summary>
	bool AddObjectAt(ScenePosition tile)
	{
		return Execute(new CommandAddObject(Data, _brush, NonEditablePositions(), HouseTiles(), PlaneFor(_brush), NewObject(_brush, tile), _objectLayerToEdit));
	}

	bool AddLinearPlatform(ScenePosition platformTile, ScenePosition pathEnd)
	{
		return Execute(new CommandAddLinearPlatformAndPath(Data, _brush, NonEditablePositions(), HouseTiles(), PlaneFor(_brush), NewObject(_brush, platformTile), _objectLayerToEdit, pathEnd));
	}

	// removes the topmost object of the edited layer on the tile
	bool EraseAt(ScenePosition tile)
	{
		List<SelectedObject> objects = Data.GetLEObjectsContainingThisTile(new Vector3(tile.X, tile.Y, 0), Plane);
		// Walks the list from its end, removes at most one object, and returns false when the list
		// is null or holds nothing editable.
		for (int i = objects == null ? -1 : objects.Count - 1; i >= 0; i--)
		{
			if (IsEditable(GetObjectLayer(objects[i].Name), _objectLayerToEdit))
				return Execute(new CommandRemoveObject(Data, objects[i]));
		}
		return false;
	}

	void UnDo()
	{
		Scene.UnDo();
		_status = "Undo";
	}

	void ReDo()
	{
		Scene.ReDo();
		_status = "Redo";
	}

	void Copy()
	{
		_clipboard.Copy(Data.GetSelected());
		_clipboard.Visible = false;
		_status = "Copied " + _clipboard.CopiedObjects.Count;
	}

	void Cut()
	{
		_clipboard.Cut(Data.GetSelected());
		_clipboard.Visible = false;
		_status = "Cut " + _clipboard.CopiedObjects.Count;
	}

	// the clipboard follows the mouse until a click on the map drops it
	void StartPaste()
	{
		if (_clipboard.IsEmpty())
			return;
		if (!_clipboard.Cutting)
		{
			// every paste puts fresh copies in the level
			List<SelectedObject> copies = new List<SelectedObject>(_clipboard.CopiedObjects);
			_clipboard.Copy(copies);
		}
		SetTool(EditTool.Paste);
		_clipboard.Visible = true;
	}

	void Paste()
	{
		Execute(new CommandPasteSelectedObjects(Data, _clipboard, NonEditablePositions(), HouseTiles(), Plane, _objectLayerToEdit));
		// Clearing Cutting makes the next StartPaste copy the clipboard again. The tool goes back
		// to Select only after a paste from the Paste tool; dropping a moved selection leaves
		// Select in place.
		_clipboard.Cutting = false;
		_clipboard.MoveOffset = Vector2.zero;
		if (_tool == EditTool.Paste)
			SetTool(EditTool.Select);
	}

	void DeleteSelected()
	{
		Execute(new CommandDeleteSelectedObjects(Data));
	}

	// the attributes panel edits the one selected object; the map waits until it closes
	void EditAttributes()
	{
		List<SelectedObject> selected = Data.GetSelected();
		// The panel needs exactly one selected object.
		if (AttributesEditor == null || selected.Count != 1)
		{
			_status = "Select one object to edit its attributes";
			return;
		}
		_attributesOpen = true;
		AttributesEditor.EditObjectAfterCountFrames(selected[0], selected[0].Prefab, 3);
		_status = "Attributes of " + selected[0].Name;
	}

	// the edited level is played: the play scene's RoomManager sends a user level's data to the server
	void PlayLevel()
	{
		// Both flags are set before the scene change, so the play scene finds them.
		Data.IsUserLevel = true;
		Scene.PlayUserLevelDirectly = true;
		GameFlow.LoadLevel(GameFlow.LevelType.Play);
	}

	// message of ObjectAttributesEditor as it closes (OK or Cancel)
	public void OnClose(GameObject editor)
	{
		_attributesOpen = false;
		// Takes keyboard focus away from the panel's text fields, so key presses reach the map
		// again.
		GUIUtility.keyboardControl = 0;
	}

	/// <summary>
	/// Lowest x and lowest y among the copied objects, which may come from different objects; an
	/// empty clipboard gives (int.MaxValue, int.MaxValue). Example: objects at (4,7) and (6,5) give
	/// (4,5), so a mouse at (10,10) means an offset of (6,5).
	/// </summary>
	ScenePosition ClipboardAnchor()
	{
		ScenePosition anchor = new ScenePosition(int.MaxValue, int.MaxValue);
		foreach (SelectedObject obj in _clipboard.CopiedObjects)
		{
			anchor.X = Mathf.Min(anchor.X, obj.Obj.PositionInGrid.X);
			anchor.Y = Mathf.Min(anchor.Y, obj.Obj.PositionInGrid.Y);
		}
		return anchor;
	}

	void CycleObjectLayer()
	{
		// Order: Solid, Transparent, SolidAndTransparent, then back to Solid.
		_objectLayerToEdit = _objectLayerToEdit == ObjectLayer.Solid ? ObjectLayer.Transparent
			: _objectLayerToEdit == ObjectLayer.Transparent ? ObjectLayer.SolidAndTransparent : ObjectLayer.Solid;
	}

	void CyclePlane()
	{
		int plane = Plane;
		// Steps to the next plane with wrap-around, skipping the Unity and template planes.
		do
			plane = (plane + 1) % LEData.NumberOfPlanes;
		while (plane == LEData.UnityPlaneId || plane == LEData.TemplatePlaneId);
		Scene.PlaneIDLevelEditorGUI = plane;
	}

	// the tiles of a house's walls (inside houses only): nothing may be placed on them
	List<ScenePosition> HouseTiles()
	{
		return TilesOf(PrefabHouseBuilder.BuilderType.Building);
	}

	// the house builder's drawing tiles (inside houses only) are its own to place
	List<ScenePosition> NonEditablePositions()
	{
		return TilesOf(PrefabHouseBuilder.BuilderType.DrawingTile);
	}

	List<ScenePosition> TilesOf(PrefabHouseBuilder.BuilderType builderType)
	{
		List<ScenePosition> tiles = new List<ScenePosition>();
		// Empty outside houses or when the flow is the level editor; otherwise only loaded house
		// prefabs of the given builder type on plane 0 count, each body offset rounded and added
		// to the house's grid position.
		if (!Data.House || GameFlow.Manager.UsedGameflow == GameFlow.GameFlowType.LevelEditor)
			return tiles;
		foreach (SelectedObject house in Data.GetAllObjectsOfPrefabTypeOnPlane(PrefabInfo.TypePrefab.House, LEData.Plane0Id))
		{
			if (!house.Prefab.IsLoaded || house.Prefab.HouseBuilderType != builderType)
				continue;
			foreach (Vector3 body in house.Obj.GetObjectBodyPositions(house.Prefab.ObjectBodyPositions))
				tiles.Add(new ScenePosition(house.Obj.PositionInGrid.X + Mathf.RoundToInt(body.x), house.Obj.PositionInGrid.Y + Mathf.RoundToInt(body.y)));
		}
		return tiles;
	}

	#endregion

	#region save and load

	static string LevelsFolder { get { return Path.Combine(Application.persistentDataPath, "Levels"); } }

	static string LevelPath(string levelName)
	{
		// Path.GetFileName drops any folder parts from the name, so "a/b" becomes "b.xml" in the
		// Levels folder.
		return Path.Combine(LevelsFolder, Path.GetFileName(levelName) + ".xml");
	}

	void OpenLevelSelect(LoadSave mode)
	{
		if (LevelSelectGUI == null)
			return;
		List<string> names = new List<string>();
		if (Directory.Exists(LevelsFolder))
		{
			foreach (string file in Directory.GetFiles(LevelsFolder, "*.xml"))
				names.Add(Path.GetFileNameWithoutExtension(file));
		}
		// Names without extension, sorted without regard to case; the current level name is filled
		// in as the default.
		names.Sort(StringComparer.OrdinalIgnoreCase);
		LevelSelectGUI.SaveLoadMode = mode;
		LevelSelectGUI.BuildLevelList(names.ToArray());
		LevelSelectGUI.SetLevelName(Scene.LevelNameInLevelEditor);
		LevelSelectGUI.SetDisplay(true);
		_levelSelectOpen = true;
	}

	void CloseLevelSelect()
	{
		LevelSelectGUI.SetDisplay(false);
		_levelSelectOpen = false;
		GUIUtility.keyboardControl = 0;
	}

	// message of MQLevelSelectGUI's buttons
	public void OnSaveUGCLevel(string cancelOrOK)
	{
		if (IsOK(cancelOrOK))
			SaveLevel(LevelSelectGUI.GetLevelName());
		CloseLevelSelect();
	}

	public void OnLoadUGCLevel(string cancelOrOK)
	{
		if (IsOK(cancelOrOK))
			LoadLevel(LevelSelectGUI.GetLevelName());
		CloseLevelSelect();
	}

	/// <summary>
	/// Case-insensitive "OK"; any other text, null included, means cancel.
	/// </summary>
	static bool IsOK(string cancelOrOK)
	{
		return string.Equals(cancelOrOK, "OK", StringComparison.OrdinalIgnoreCase);
	}

	bool SaveLevel(string levelName)
	{
		if (string.IsNullOrEmpty(levelName))
		{
			_status = "No level name to save under";
			return false;
		}
		Directory.CreateDirectory(LevelsFolder);
		// SaveXml returns an error message, empty on success; the level name is remembered only
		// after a save succeeds.
		string error = Data.SaveXml(LevelPath(levelName));
		if (error.Length > 0)
		{
			_status = error;
			return false;
		}
		Scene.LevelNameInLevelEditor = levelName;
		_status = "Saved " + levelName;
		return true;
	}

	bool LoadLevel(string levelName)
	{
		if (string.IsNullOrEmpty(levelName) || !File.Exists(LevelPath(levelName)))
		{
			_status = "No level " + levelName;
			return false;
		}
		Data.Load(LevelPath(levelName));
		// The undo history is reset, so commands from the previous level cannot be undone onto
		// this one.
		Scene.ResetCommandList();
		_clipboard.Clear();
		SetTool(EditTool.Select);
		Scene.LevelNameInLevelEditor = levelName;
		_status = "Loaded " + levelName;
		if (GUIBuilder != null)
			GUIBuilder.BuildGUI();
		return true;
	}

	#endregion

	#region drawing

	void OnGUI()
	{
		if (Data == null || !Scene.SceneDataReady)
			return;
		// in front of the flow manager's GUI, which uses up every event it is given
		GUI.depth = -1;
		DrawToolbar();
		GUI.Label(new Rect(MapArea.x, ToolbarHeight + 2, MapArea.width, MapArea.y - ToolbarHeight - 4), StatusLine());
		GUI.Box(MapArea, string.Empty);
		// Inside the group, the grid and objects use map-local coordinates and are clipped to the
		// map area.
		GUI.BeginGroup(MapArea);
		DrawGrid();
		DrawObjects();
		GUI.EndGroup();
		// Drawn last, so the panel sits on top of the map.
		if (_attributesOpen && AttributesEditor.IsVisible())
			AttributesEditor.Draw();
	}

	string StatusLine()
	{
		return "Tile (" + _mouse.TileX + "," + _mouse.TileY + ")  " + LEData.PlaneNames[Plane] + "  " + _objectLayerToEdit + "  " + _tool
			+ "  Level: " + Scene.LevelNameInLevelEditor + "  " + _status;
	}

	void DrawToolbar()
	{
		// Each label's index is its case in the switch below, so a new button needs both at the
		// same position; labels 10 and 11 show the current layer and plane.
		string[] labels = { "Brush", "Select", "Undo", "Redo", "Copy", "Cut", "Paste", "Delete", "Save", "Load", _objectLayerToEdit.ToString(), LEData.PlaneNames[Plane], "Attributes", "Play" };
		for (int i = 0; i < labels.Length; i++)
		{
			// Clicks are ignored while a panel is open.
			if (!GUI.Button(new Rect(MapArea.x + i * ToolbarButtonWidth, 0, ToolbarButtonWidth, ToolbarHeight), labels[i]) || _levelSelectOpen || _attributesOpen)
				continue;
			switch (i)
			{
				case 0: SetTool(EditTool.Brush); break;
				case 1: SetTool(EditTool.Select); break;
				case 2: UnDo(); break;
				case 3: ReDo(); break;
				case 4: Copy(); break;
				case 5: Cut(); break;
				case 6: StartPaste(); break;
				case 7: DeleteSelected(); break;
				case 8: OpenLevelSelect(LoadSave.Save); break;
				case 9: OpenLevelSelect(LoadSave.Load); break;
				case 10: CycleObjectLayer(); break;
				case 11: CyclePlane(); break;
				case 12: EditAttributes(); break;
				case 13: PlayLevel(); break;
			}
		}
	}

	// level border and the borders of the load units (one screen of the level each)
	void DrawGrid()
	{
		float minX = Data.MinX, minY = Data.MinY;
		// N load units give N + 1 lines, because of the <=; DrawLine widens the zero-sized
		// rectangles to 1 pixel.
		for (int i = 0; i <= Data.NumberOfLoadUnitsX; i++)
			DrawLine(TileRect(minX + i * LEData.LevelScreenSizeX, minY, 0, LevelTilesY), true);
		for (int j = 0; j <= Data.NumberOfLoadUnitsY; j++)
			DrawLine(TileRect(minX, minY + j * LEData.LevelScreenSizeY, LevelTilesX, 0), false);
		if (_mouse.TileX >= 0)
			GUI.DrawTexture(TileRect(_mouse.TileX, _mouse.TileY, 1, 1), CursorTexture);
		// The +1 includes both end tiles: a press at (2,3) and a last tile at (5,1) give a box
		// from (2,1), 4 by 3.
		if (_tool == EditTool.Select && _pressOnMap && !_movingSelection)
		{
			int x0 = Mathf.Min(_pressTile.X, _lastTile.X), y0 = Mathf.Min(_pressTile.Y, _lastTile.Y);
			GUI.Box(TileRect(x0, y0, Mathf.Abs(_lastTile.X - _pressTile.X) + 1, Mathf.Abs(_lastTile.Y - _pressTile.Y) + 1), string.Empty);
		}
	}

	void DrawLine(Rect line, bool vertical)
	{
		if (vertical)
			line.width = 1;
		else
			line.height = 1;
		// Lines outside the map area are skipped.
		if (InView(line))
			GUI.DrawTexture(line, GridLineTexture);
	}

	void DrawObjects()
	{
		float columns = MapArea.width / Tile, rows = MapArea.height / Tile;
		// Only the load units in view are walked, with one extra unit on each side, clamped to the
		// level.
		int lux0 = Mathf.Clamp(Mathf.FloorToInt((View.GridOffset.X - Data.MinX) / LEData.LevelScreenSizeX) - 1, 0, Data.NumberOfLoadUnitsX);
		int lux1 = Mathf.Clamp(Mathf.CeilToInt((View.GridOffset.X + columns - Data.MinX) / LEData.LevelScreenSizeX) + 1, 0, Data.NumberOfLoadUnitsX);
		int luy0 = Mathf.Clamp(Mathf.FloorToInt((View.GridOffset.Y - Data.MinY) / LEData.LevelScreenSizeY) - 1, 0, Data.NumberOfLoadUnitsY);
		int luy1 = Mathf.Clamp(Mathf.CeilToInt((View.GridOffset.Y + rows - Data.MinY) / LEData.LevelScreenSizeY) + 1, 0, Data.NumberOfLoadUnitsY);

		// The false walker draws first, then the true walker draws normally and again with the
		// flat SelectionTexture, so selected objects end up under an overlay.
		DrawObjectInfo unselected = new DrawObjectInfo(this, false);
		unselected.SetDrawNormal();
		Data.WalkLoadUnitRangeForPlane(Plane, lux0, lux1, luy0, luy1, unselected);
		DrawObjectInfo selected = new DrawObjectInfo(this, true);
		selected.SetDrawNormal();
		Data.WalkLoadUnitRangeForPlane(Plane, lux0, lux1, luy0, luy1, selected);
		selected.SetDrawFlatTexture(SelectionTexture);
		Data.WalkLoadUnitRangeForPlane(Plane, lux0, lux1, luy0, luy1, selected);
		GUI.enabled = true;

		// The clipboard is drawn shifted by MoveOffset while pasting or while moving a selection.
		if (_clipboard.Visible || _movingSelection)
		{
			Vector3 offset = new Vector3(_clipboard.MoveOffset.x, _clipboard.MoveOffset.y, 0);
			foreach (SelectedObject obj in _clipboard.CopiedObjects)
				DrawObjectAsBox(obj.Obj.Position + offset, obj.Obj, obj.Prefab, ClipboardTexture);
		}
	}

	// the prefab's map picture over its size in tiles, or a box with its name
	public void DrawObject(Vector3 gridPosition, ObjectInfo obj, PrefabInfo prefab)
	{
		Vector3 size = prefab.ObjectSize;
		// Size rounded to whole tiles, at least 1 each way; objects out of view are skipped.
		Rect rect = TileRect(gridPosition.x, gridPosition.y, Mathf.Max(1, Mathf.RoundToInt(size.x)), Mathf.Max(1, Mathf.RoundToInt(size.y)));
		if (!InView(rect))
			return;
		int index;
		// Textures come from the builder's table by prefab name; without one the prefab name is
		// shown in a box.
		Texture2D texture = _drawingTextureIndex.TryGetValue(prefab.Name, out index) ? _drawingTextures[index] : null;
		if (texture != null)
			GUI.DrawTexture(rect, texture);
		else
			GUI.Box(rect, prefab.Name);
	}

	// every tile of the object's body covered by the texture; position is the object's raw position
	public void DrawObjectAsBox(Vector3 position, ObjectInfo obj, PrefabInfo prefab, Texture2D texture)
	{
		if (prefab == null || !prefab.IsLoaded)
			return;
		// OffsetInstantiation is taken off to get the grid position, and each body tile is rounded
		// to a whole tile.
		Vector3 grid = position - prefab.OffsetInstantiation;
		foreach (Vector3 body in obj.GetObjectBodyPositions(prefab.ObjectBodyPositions))
		{
			Rect rect = TileRect(Mathf.Round(grid.x + body.x), Mathf.Round(grid.y + body.y), 1, 1);
			if (InView(rect))
				GUI.DrawTexture(rect, texture);
		}
	}

	#endregion
}
