// The start: the level editor's map screen scene, LEMap (the objects it holds, with their inspector values).
using System.Collections.Generic;
using UnityEngine;

static partial class Host
{
	static void AddEditorScenes(Dictionary<string, Obj[]> scenes)
	{
		scenes.Add("LEMap", new[]
		{
			O("MapGUI", C("DraraRexMapGUI", "LevelSelectGUI", "@MapGUI/LevelSelect"), C("LevelEditorGUIBuilder", "MapGUI", "@MapGUI")),
			O("MapGUI/Palette", UI("UIContainer", 0, 50, 190, 550)),
			O("MapGUI/Palette/Terrain", UI("UILevelEditorSelectionGrid", 0, 0, 190, 150, "XCount", 1, "MessageOnClick", "OnSelectBrush"), C("BrushTabInfo", "ToolTab", "Terrain")),
			O("MapGUI/Palette/Gameplay", UI("UILevelEditorSelectionGrid", 0, 160, 190, 300, "XCount", 1, "MessageOnClick", "OnSelectBrush"), C("BrushTabInfo", "ToolTab", "BasicGamePlay")),
			O("MapGUI/Palette/Themes", UI("UILevelEditorSelectionGrid", 0, 470, 190, 80, "XCount", 1, "MessageOnClick", "OnSelectTheme"), C("BrushTabInfo", "ToolTab", "Themes")),
			O("MapGUI/LevelSelect", UI("UIContainer", 250, 150, 300, 300), C("MQLevelSelectGUI")),
			O("MapGUI/LevelSelect/Name", UI("UITextField", 10, 10, 280, 30)),
			O("MapGUI/LevelSelect/Levels", UI("UILevelEditorSelectionGrid", 10, 50, 280, 190, "XCount", 1, "MessageOnClick", "OnClickLevelInList")),
			O("MapGUI/LevelSelect/OK", UI("UIButton", 10, 250, 130, 40, "MessageOnClick", "OnSelectUGCLevel", "MessageDataOnClick", "OK", "Content", new GUIContent("OK"))),
			O("MapGUI/LevelSelect/Cancel", UI("UIButton", 160, 250, 130, 40, "MessageOnClick", "OnSelectUGCLevel", "MessageDataOnClick", "Cancel", "Content", new GUIContent("Cancel"))),
		});
	}
}
