/*
 * Holds one theme's settings (terrain cube names, lighting and skybox names, a level editor
 * texture, fog color and distances), set field by field or copied from a PrefabThemeDefinition.
 * Disposing only clears the texture reference and does not destroy the texture.
 */
using System;
using UnityEngine;

public class PrefabThemeInfo : IDisposable
{
    public string[] TerrainCubes;

    public string Lighting;
    public string Skybox;

    public Texture2D TextureLevelEditor;

    public Color FogColor;
    public float FogNearDistance;
    public float FogFarDistance;

    private bool _disposed = false;

    public PrefabThemeInfo(string[] terrainCubes, string lighting, string skybox, Texture2D textureLevelEditor,
        Color fogColor, float fogNearDistance, float fogFarDistance)
    {
        TerrainCubes = terrainCubes;
        Lighting = lighting;
        Skybox = skybox;
        TextureLevelEditor = textureLevelEditor;
        FogColor = fogColor;
        FogNearDistance = fogNearDistance;
        FogFarDistance = fogFarDistance;
    }

    /// <summary>
    /// Copies references, so TerrainCubes is the same array the definition holds.
    /// </summary>
    public PrefabThemeInfo(PrefabThemeDefinition themedef)
    {
        TerrainCubes = themedef.TerrainCubeNames;
        Lighting = themedef.Lighting;
        Skybox = themedef.SkyBoxName;
        TextureLevelEditor = themedef.ThemeTextureLevelEditor;
        FogColor = themedef.ThemeFogColor;
        FogNearDistance = themedef.ThemeFogNearDistance;
        FogFarDistance = themedef.ThemeFogFarDistance;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The _disposed flag makes repeat calls do nothing. The texture reference is dropped only on
    /// an explicit Dispose, not from the finalizer.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                TextureLevelEditor = null;
            }
            _disposed = true;
        }
    }

    ~PrefabThemeInfo()
    {
        Dispose(false);
    }
}
