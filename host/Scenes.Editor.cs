// The start: the level editor's map screen scene, LEMap (the objects it holds, with their inspector values),
// and the prefabs of the editor's placeholder library, which the bundle files of the server stand-in's
// www/Bundles name by these resource paths.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	static void AddEditorScenes(Dictionary<string, Obj[]> scenes)
	{
		AddEditorLibrary();
		scenes.Add("LEMap", new[]
		{
			O("MapGUI", C("DraraRexMapGUI", "LevelSelectGUI", "@MapGUI/LevelSelect", "GUIBuilder", "@MapGUI", "AttributesEditor", "@MapGUI/AttributesEditor"), C("LevelEditorGUIBuilder", "MapGUI", "@MapGUI")),
			// the selected object's attributes panel (hidden until the toolbar's Attributes opens it); its OK and Cancel strip goes below it, and it tells the map screen as it closes
			O("MapGUI/AttributesEditor", C("ObjectAttributesEditor", "visible", false, "position", new Vector2(250, 100), "size", new Vector2(400, 300), "MessageTarget", "@MapGUI",
				"MainFGColor", Color.white, "OddComponentFGColor1", Color.white, "OddComponentFGColor2", Color.white, "EvenComponentFGColor1", Color.white, "EvenComponentFGColor2", Color.white)),
			// the palette (x 0 to 150 of the 800 by 600 screen) stays left of the map (DraraRexMapGUI.MapArea from x 160)
			O("MapGUI/Palette", W("UIContainer", 0, 50, 150, 550)),
			O("MapGUI/Palette/Terrain", W("UILevelEditorSelectionGrid", 0, 0, 150, 150, "XCount", 1, "Content", new GUIContent[0], "MessageOnClick", "OnSelectBrush"), C("BrushTabInfo", "ToolTab", "Terrain")),
			O("MapGUI/Palette/Gameplay", W("UILevelEditorSelectionGrid", 0, 160, 150, 300, "XCount", 1, "Content", new GUIContent[0], "MessageOnClick", "OnSelectBrush"), C("BrushTabInfo", "ToolTab", "BasicGamePlay")),
			O("MapGUI/Palette/Themes", W("UILevelEditorSelectionGrid", 0, 470, 150, 80, "XCount", 1, "Content", new GUIContent[0], "MessageOnClick", "OnSelectTheme"), C("BrushTabInfo", "ToolTab", "Themes")),
			O("MapGUI/LevelSelect", W("UIContainer", 250, 150, 300, 300), C("MQLevelSelectGUI")),
			O("MapGUI/LevelSelect/Name", W("UITextField", 10, 10, 280, 30)),
			O("MapGUI/LevelSelect/Levels", W("UILevelEditorSelectionGrid", 10, 50, 280, 190, "XCount", 1, "Content", new GUIContent[0], "MessageOnClick", "OnClickLevelInList")),
			O("MapGUI/LevelSelect/OK", W("UIButton", 10, 250, 130, 40, "MessageOnClick", "OnSelectUGCLevel", "MessageDataOnClick", "OK", "Content", new GUIContent("OK"))),
			O("MapGUI/LevelSelect/Cancel", W("UIButton", 160, 250, 130, 40, "MessageOnClick", "OnSelectUGCLevel", "MessageDataOnClick", "Cancel", "Content", new GUIContent("Cancel"))),
		});
	}

	// The theme library (one default theme, no sound themes), a spawn point and one solid terrain block.
	static void AddEditorLibrary()
	{
		GameObject theme = Player.CreatePrefab("THM_BG_Default", go =>
		{
			PrefabThemeDefinition t = go.AddComponent<PrefabThemeDefinition>();
			t.ThemeName = "Default";
			t.TerrainCubeNames = new[] { "TerrainCubeGrass" };
			t.SkyBoxName = t.Lighting = "";   // no parallax background, no light theme
		});
		Player.AddResource("LevelEditor/ThemeLibrary", Player.CreatePrefab("ThemeLibrary", go =>
		{
			ThemeLibrary lib = go.AddComponent<ThemeLibrary>();
			lib.GameObjectList = new List<GameObject> { theme };
			// a level's sound theme: each of its sounds is the silent placeholder clip www/Audio/MUS_Default
			SoundThemeData sound = new SoundThemeData { ThemeName = "Default", MusicAmbient = new string[0] };
			sound.AmbientSound = sound.UnderwaterAmbientSound = sound.MusicTheme = sound.MusicBattle = sound.MusicBattleEndVictory = sound.MusicBattleEndLose = "MUS_Default";
			lib.SoundThemes = new List<SoundThemeData> { sound };
		}));
		Player.AddResource("LevelEditor/Spawn point", Player.CreatePrefab("Spawn point", go =>
		{
			go.AddComponent<SpawnPoint>();
			PrefabLevelEditorInfo info = go.AddComponent<PrefabLevelEditorInfo>();
			info.Name = "Spawn point";
			info.Tribe = TribeFilters.TribeType.General;
		}));
		Player.AddResource("LevelEditor/TerrainCubeGrass", Player.CreatePrefab("TerrainCubeGrass", go =>
		{
			PrefabMultipleBlocksInfo blocks = go.AddComponent<PrefabMultipleBlocksInfo>();
			// its block drawings, one a neighbour code, named as ValidateConsistence expects them (blank placeholders)
			foreach (string code in new MultipleBlocksGroupingTypes().GetBlockCodes(blocks.GroupingType)) new GameObject(blocks.BlocksRootName + code).transform.parent = go.transform;
			PrefabLevelEditorInfo info = go.AddComponent<PrefabLevelEditorInfo>();
			info.Name = "Grass";
			info.ToolTab = BrushTabInfo.LevelEditorToolTab.Terrain;
			info.Tribe = TribeFilters.TribeType.General;
		}));
	}
}
