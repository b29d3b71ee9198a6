/*
 * Stores per-theme settings as parallel arrays, where one index selects a theme's name, terrain
 * cubes, lighting, skybox, editor texture and fog values. SetFogForThemeInUnity finds a theme by
 * name and applies its fog. FillPrefabThemeDefinition copies one index into a
 * PrefabThemeDefinition component. Any index used must be valid in every array, so all the arrays
 * must keep the same length and order.
 */
using UnityEngine;

public class PrefabThemeDefinitions : MonoBehaviour 
{       
    /// <summary>
    /// Sizes the texture and fog arrays; each of the four initialised string arrays also holds this
    /// many entries.
    /// </summary>
    private const int _themeCount = 8;
    /// <summary>
    /// Index into the arrays; index 0 is the "Default" entry in ThemeNames.
    /// </summary>
    public int DefaultThemeNumber = 0;
    public string[] ThemeNames = new string[] {	
                "Default",
                "City boss",                
                "Wild Day",
                "Wild Fire",
                "Outlaw",
                "Shadow",
				"Shadow boss",
				"None"};    
	
	/// <summary>
	/// Each entry is a comma-separated list of cube names for the theme at the same index; the last
	/// entry combines all four pairs.
	/// </summary>
	public string[] TerrainCubes = new string[] {"GE_CRS_TerrainCubeA,GE_CRS_TerrainCubeB",
                "GE_CRS_TerrainCubeA,GE_CRS_TerrainCubeB",
                "GE_WIL_TerrainCubeA,GE_WIL_TerrainCubeB",
                "GE_WIL_TerrainCubeA,GE_WIL_TerrainCubeB",	
                "GE_OUT_TerrainCubeA,GE_OUT_TerrainCubeB",	                
                "GE_SHD_TerrainCubeA,GE_SHD_TerrainCubeB",	
                "GE_SHD_TerrainCubeA,GE_SHD_TerrainCubeB",
				"GE_SHD_TerrainCubeA,GE_SHD_TerrainCubeB,GE_OUT_TerrainCubeA,GE_OUT_TerrainCubeB,GE_WIL_TerrainCubeA,GE_WIL_TerrainCubeB,GE_CRS_TerrainCubeA,GE_CRS_TerrainCubeB"};
	
				
	public string[] Lightings = new string[] {	"Lights",               
                "AE_WIL_DayLight01",
                "AE_WIL_DayLight01",
                "AE_WIL_FireLight01",
                "AE_WIL_FireLight01",
                "AE_WIL_FireLight01",                               
                "AE_WIL_FireLight01",
                "AE_WIL_FireLight01"};
	
	public string[] Skybox = new string[] {	"PAR_CDR_Forest01",
                "PAR_CDR_Forest01", 
                "PAR_CDR_Forest01",
                "PAR_CDR_Forest01",
                "PAR_CDR_Forest01",
                "PAR_SHD_Boss01",
                "PAR_SHD_Boss01",
                "None"};

    public Texture2D[] ThemeTextureLevelEditor = new Texture2D[_themeCount];

    //Fog properties
    public Color[] ThemeFogColor = new Color[_themeCount];
    public float[] ThemeFogNearDistances = new float[_themeCount];
    public float[] ThemeFogFarDistances = new float[_themeCount];
    
	public void SetFogForThemeInUnity( string themeName )
    {
        int index = 0;
        // Linear search on the exact, case-sensitive name; the first match wins and its fog is
        // applied in linear mode.
        for(index = 0; index < ThemeNames.Length; index++ )
        {
            if (ThemeNames[index] == themeName)
            {
                SetFog.Apply(ThemeFogColor[index], ThemeFogNearDistances[index], ThemeFogFarDistances[index], FogMode.Linear);
                return;
            }
        }
        //Not found, let's warn
        Debug.LogWarning("SetFogForThemeInUnity: Theme not found:" + themeName);
    }

    public void FillPrefabThemeDefinition( ref PrefabThemeDefinition thcomp, int i )
    {
        // An out-of-range index returns without touching thcomp, so the component keeps its
        // previous values.
        if( i < 0 || i >= ThemeNames.Length )
            return;
        
        thcomp.ThemeName = ThemeNames[i];
        thcomp.SkyBoxName = Skybox[i];
        thcomp.Lighting = Lightings[i];

        thcomp.ThemeFogColor = ThemeFogColor[i];
        thcomp.ThemeFogNearDistance = ThemeFogNearDistances[i];
        thcomp.ThemeFogFarDistance = ThemeFogFarDistances[i];
        
        //Names are saved as string with ',' separator
        string terrainNames = TerrainCubes[i];
        // Example: "GE_CRS_TerrainCubeA,GE_CRS_TerrainCubeB" becomes two names, while the last
        // theme's entry becomes eight. Empty segments are kept as empty strings.
        string[] names = terrainNames.Split(",".ToCharArray());
        thcomp.TerrainCubeNames = new string[names.Length];
        for( int j=0; j < names.Length; j++)
        {
            thcomp.TerrainCubeNames[j] = names[j];
        }

        thcomp.ThemeTextureLevelEditor = ThemeTextureLevelEditor[i];
    }    
}
