/*
 * Holds a prefab's level-editor settings as a Unity component: tribe, sort order, display name,
 * map and brush textures, tool tab and whether it appears in the editor. Validation can fill in a
 * missing display name from the prefab's own name.
 */
using UnityEngine;

[AddComponentMenu("PrefabInfos/PrefabLevelEditorInfo")]
public class PrefabLevelEditorInfo : MonoBehaviour
{
    public TribeFilters.TribeType Tribe;

    public int SortingOrder;
    public string Name;
    public Texture2D TextureLevelEditorMap;
    public Texture2D TextureLevelEditorBrush;
    public bool UseInLevelEditor = true;
    public BrushTabInfo.LevelEditorToolTab ToolTab = BrushTabInfo.LevelEditorToolTab.BasicGamePlay;

    PrefabLevelEditorInfo()
    {
        ToolTab = BrushTabInfo.LevelEditorToolTab.BasicGamePlay;
    }

    public Logs ValidateConsistence(string prefabName)
    {
        Logs logs = new Logs();

        if (UseInLevelEditor)
        {
            if (TextureLevelEditorMap == null)
            {
            }
            if (TextureLevelEditorBrush == null)
            {
            }
            // Only an exactly empty Name is replaced; a null Name stays null, and nothing changes
            // when UseInLevelEditor is false.
            if (Name == string.Empty)
            {
                Name = prefabName;
            }
        }
        return logs;
    }
}
