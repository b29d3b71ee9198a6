/*
 * Component holding one theme's settings; PrefabThemeDefinitions.FillPrefabThemeDefinition fills
 * it from one index of its arrays.
 */
using UnityEngine;

public class PrefabThemeDefinition : MonoBehaviour 
{
    public string ThemeName;
    public string[] TerrainCubeNames;
    public string Lighting;
    public string SkyBoxName;
    public Texture2D ThemeTextureLevelEditor;
    public Color ThemeFogColor;
    public float ThemeFogNearDistance;
    public float ThemeFogFarDistance;
}
