// The start: what the house (LV_OUT_House01) places besides its ground and portal: the house's managers
// (HousingManager with its cursor model, item slots and camera, the keys' HousingInputController, the
// housing editor with its item bar) and its rooms (HousingSavableRoom, the root nodes that
// HousingEditor.InitializeRooms names by their level ids), and the furniture that the item bar offers and
// the room pieces that the [ ] - keys take, built as the level objects are in Prefabs.Level.cs: the
// components and inspector values their scripts read, no art.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	// The house's own prefabs, as its level data and level bundle's UsedPrefabs name them.
	static readonly string[] HousePrefabs = { "PF_HS_House", "PF_HS_Room" };

	// a room piece: one cell (its box), the place its face takes and the rotation step, no art
	static GameObject RoomPiece(string name, HouseObject.HouseObjectLocationType where)
	{
		GameObject piece = Tree(name, O(name, C("BoxCollider", "size", new Vector3(1f, 1f, 1f)), C("MeshRenderer"), C("HouseObject", "LocationType", where, "RotationIncrement", 90f)));
		Player.AddResource("Housing/" + name, piece);
		return piece;
	}

	static void AddHousingPrefabs()
	{
		// a chair: a floor item one cell wide (its box gives the cells it takes), the icon the item bar shows
		GameObject chair = Tree("PF_HS_Chair", O("PF_HS_Chair", C("BoxCollider", "size", new Vector3(1f, 1f, 1f)), C("MeshRenderer"),
			C("HouseObject", "ObjectCategory", HouseObject.HouseObjectCategory.Furniture, "LocationType", HouseObject.HouseObjectLocationType.Floor, "RotationIncrement", 90f,
				"Icon", new Texture2D(64, 64), "PrefabName", "PF_HS_Chair")));
		Player.AddResource("Housing/PF_HS_Chair", chair);
		// the room pieces that the [ ] - keys take (HousingManager.SelectRoomComponent: BasicComponents by CubeFaceDirection), one cell each as
		// the chair: a wall piece for each wall face (the lower left on the left wall, the lower and the rear lower right on the right wall, whose
		// rear lower cells GridSelection puts them on), the floor piece for the bottom; the housing code has no place for a front-wall piece (its
		// front-wall cells take interactive-zone items only, valid in none of these rooms), so the front piece goes on any cell (All); no key takes the top
		GameObject left = RoomPiece("PF_HS_WallLeft", HouseObject.HouseObjectLocationType.LeftWall), right = RoomPiece("PF_HS_WallRight", HouseObject.HouseObjectLocationType.RightWall);
		object[] pieces = { RoomPiece("PF_HS_WallFront", HouseObject.HouseObjectLocationType.All), RoomPiece("PF_HS_WallBack", HouseObject.HouseObjectLocationType.BackWall),
			left, right, null, RoomPiece("PF_HS_Floor", HouseObject.HouseObjectLocationType.Floor), left, right, right };
		// the item bar's eight slots (HousingEditorDefines.HOUSING_MAXITEMS): the chair, then slots with no item (no icon: the bar leaves them out)
		object[] slots = new object[] { chair }.Concat(Enumerable.Range(2, 7).Select(i => (object)Tree("EmptySlot" + i, O("EmptySlot" + i)))).ToArray();
		// the house's managers, at the house's origin: the grid of the rooms is laid out around it (HousingManager.CreateTestRooms), in cells
		// copied from the cursor model; the housing camera is the one the editor looks through (FollowCam), named so, as
		// GameFlow.SceneCamera finds the scene's camera by that name while the camera mode has turned the follow camera off; the editor's item bar lies
		// along the bottom of the screen, where HousingInputController takes a click as a slot's
		const string h = "PF_HS_House/", bar = h + "HousingEditor/InventoryUIBackground/MyItems/";
		Player.AddResource("Level/PF_HS_House", Tree("PF_HS_House", new[]
		{
			O(h + "FollowCam", C("Camera"), C("HousingFollowCam", "InitialCameraPosition", new Vector3(0f, 4f, -15f))),   // made before the manager that holds its camera
			O("PF_HS_House", C("HousingManager", "FollowCam", "@" + h + "FollowCam", "CustomFurnishings", slots, "BasicFurnishings", new GameObject[0], "BasicComponents", pieces),
				C("HousingInputController"), C("PrefabLevelEditorInfo", "Name", "House", "Tribe", TribeFilters.TribeType.General)),
			O(h + "HousingCursor2", C("MeshRenderer")),
			O(h + "HousingEditor", W("UIContainer", 0, 525, 800, 75, "Display", false), C("HousingEditor")),
			O(h + "HousingEditor/InventoryUIBackground", W("UIContainer", 0, 0, 800, 75)),
			O(bar.TrimEnd('/'), W("UIContainer", 0, 0, 800, 75)),
		}.Concat(Enumerable.Range(1, 8).SelectMany(i => new[]
		{
			O(bar + "MyItem" + i + "Button", W("UIButton", 28 + 68 * (i - 1), 12, 60, 60), C("UIMouseEventsHandler")),
			O(bar + "MyItem" + i, W("UILabel", 28 + 68 * (i - 1), 0, 60, 12)),
		})).ToArray()));
		// a room of the house that the server keeps as a node (its path is its level id): its geometry room is shown while it is active
		Player.AddResource("Level/PF_HS_Room", Tree("PF_HS_Room",
			O("PF_HS_Room/EnabledNode/Geometry", C("HousingRoom")),
			O("PF_HS_Room", C("HousingSavableRoom", "GeometryRoom", "@PF_HS_Room/EnabledNode/Geometry"), C("PrefabLevelEditorInfo", "Name", "House room", "Tribe", TribeFilters.TribeType.General))));
	}
}
