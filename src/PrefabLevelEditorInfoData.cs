/*
 * Plain data copy of a PrefabLevelEditorInfo component's level-editor settings; Tribe is not
 * carried over.
 */
using UnityEngine;

public class PrefabLevelEditorInfoData
{
	//LevelEditor
	public int SortingOrder;
	public string Name;
	public Texture2D TextureLevelEditorMap;
	public Texture2D TextureLevelEditorBrush;
	public bool UseInLevelEditor = true;
	public BrushTabInfo.LevelEditorToolTab ToolTab = BrushTabInfo.LevelEditorToolTab.BasicGamePlay;

	public PrefabLevelEditorInfoData()
	{
	}

	/// <summary>
	/// Copies field by field; the textures are copied as references, so both objects share the same
	/// Texture2D instances, and a null info throws.
	/// </summary>
	public PrefabLevelEditorInfoData(PrefabLevelEditorInfo info)
	{
		UseInLevelEditor = info.UseInLevelEditor;
		ToolTab = info.ToolTab;

		SortingOrder = info.SortingOrder;
		Name = info.Name;
		TextureLevelEditorMap = info.TextureLevelEditorMap;
		TextureLevelEditorBrush = info.TextureLevelEditorBrush;
	}
}
