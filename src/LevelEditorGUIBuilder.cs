/*
 * Fills the level editor's brush palettes and the map's drawing textures from the loaded level's
 * prefab library, taken from SceneData.Get(). BuildGUI builds, in order, the terrain palette for
 * the current theme, each object brush tab, the theme tab, and finally the per-prefab map textures
 * handed to DraraRexMapGUI. Each palette is a UISelectionGrid found under this object through its
 * BrushTabInfo tab. A tab's content comes from prefabs that are loaded, marked for the editor, on
 * that tab, in the available list and allowed by the tribe filters, sorted by SortingOrder.
 * Name-filter messages rebuild a single tab.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using A2m.Server;

internal class PrefabBrushOrderSorter : IComparer<PrefabInfo>
{
	public PrefabBrushOrderSorter()
	{
		
	}

	#region IComparer[PrefabInfo] Members

	public int Compare(PrefabInfo a, PrefabInfo b)
	{
		PrefabInfo prefab1 = (PrefabInfo)a;
		PrefabInfo prefab2 = (PrefabInfo)b;

		// Orders ascending by SortingOrder; equal orders compare as 0.
		if (prefab1.SortingOrder > prefab2.SortingOrder)
		{
			return 1;
		}
		if (prefab1.SortingOrder < prefab2.SortingOrder)
		{
			return -1;
		}


		return 0;
	}
	
	public static System.Collections.IComparer sortPrefabBrushOrder()
	{
		return (System.Collections.IComparer) new PrefabBrushOrderSorter();
	}

	#endregion
}


public class LevelEditorGUIBuilder : MonoBehaviour {
	public bool UseThemes;
	public GameObject MapGUI;
	public Texture2D BackgroundBrushTexture;
	public int BrushImageInScrollViewHeight = 60;
	/// <summary>
	/// Per-tribe visibility flags read by TribeIsInFilters. They all start true, so every tribe
	/// shows until SetTribeFilter turns one off.
	/// </summary>
	private bool _CRSFilter = true;
	private bool _BONFilter = true;
	private bool _SHDFilter = true;
	private bool _OUTFilter = true;
	private bool _GRSFilter = true;
	private bool _WILFilter = true;
	private bool _GENFilter = true;
	private PrefabItemList _availablePrefabs;
	
	
	/// <summary>
	/// Write-only. Leaving it null makes every prefab count as available.
	/// </summary>
	public PrefabItemList AvailablePrefabsToUser
	{
		set { _availablePrefabs = value; }
	}
	
    /// <summary>
    /// Returns true when no available list is set, or when the name is in the available list.
    /// </summary>
    public bool PrefabIsAvailableToUser(string prefabName)
    {
        if (_availablePrefabs == null)
        {
            //assume available if not avalaible list is found
            return true;
        }
        else
        {
            if(_availablePrefabs.Get(prefabName) != null)
            {
                return true;   
            }
        }
        return false;
    }
    
    
	/// <summary>
	/// Only stores the flag; a tab reflects the change the next time it is rebuilt.
	/// </summary>
	public void SetTribeFilter(TribeFilters.TribeType tribe, bool state) {
		switch (tribe) {
		case TribeFilters.TribeType.Crossroads:
			_CRSFilter = state;
			break;
		case TribeFilters.TribeType.Outlaw:
			_OUTFilter = state;
			break;
		case TribeFilters.TribeType.Bone:
			_BONFilter = state;
			break;
		case TribeFilters.TribeType.Shadow:
			_SHDFilter = state;
			break;
		case TribeFilters.TribeType.Wild:
			_WILFilter = state;
			break;
		case TribeFilters.TribeType.Grease:
			_GRSFilter = state;
			break;
		case TribeFilters.TribeType.General:
			_GENFilter = state;
			break;
		default:
			break;
		}
	}
	public void BuildGUI()
	{
		// Returns before any tab is built when MapGUI is unassigned.
		if(MapGUI == null) {
			GameFlow.LogError("Fatal Error: no DraraRexMapGUI found");
			return;
		}

		//Build Terrain Cubes brushes
		BuildTerrainBrushesGUI();
				
		//Build an objects brushes
		BuildBrushTab(BrushTabInfo.LevelEditorToolTab.BasicGamePlay);

		//Build House objects brushes
		BuildBrushTab(BrushTabInfo.LevelEditorToolTab.House);
		
		//Build an objects brushes
		BuildBrushTab(BrushTabInfo.LevelEditorToolTab.Moving);

		//Build an objects brushes
		BuildBrushTab(BrushTabInfo.LevelEditorToolTab.Coop);
		
		//Build projectile items brushes
		BuildBrushTab(BrushTabInfo.LevelEditorToolTab.Item_Projectiles);

		//Build ingredients items brushes
		BuildBrushTab(BrushTabInfo.LevelEditorToolTab.Item_ingredients);
		
		//Build ennemies brushes
		BuildBrushTab(BrushTabInfo.LevelEditorToolTab.Enemies);
		
		//Build NPC brushes
		BuildBrushTab(BrushTabInfo.LevelEditorToolTab.NPC);
		
		//Build theme brushes
		BuildThemeTab();
		
		//Build the map
		if (MapGUI != null) {			
			BuildMapGUI();
		}
		else
		{			
			GameFlow.LogError("LevelEditorGUIBuilder.BuildGui(): MapGUI==NULL");
		}
	}
	
	/// <summary>
	/// Returns the GameObject of the first BrushTabInfo on from or its active children whose
	/// ToolTab matches, or null if there is none.
	/// </summary>
	static public GameObject FindBrushSelGrid(GameObject from, BrushTabInfo.LevelEditorToolTab brushType)
	{
		if (from == null) {
			return null;
		}
	
		Component[] bts = from.GetComponentsInChildren<BrushTabInfo>();
		foreach(Component bt in bts) {
			BrushTabInfo binfo = (BrushTabInfo) bt;
			if (binfo!=null && binfo.ToolTab == brushType) {
				return binfo.gameObject;
			}
		}
		return null;
	}
	
    private List<PrefabInfo> GetSortedPrefabsForBrushTab(BrushTabInfo.LevelEditorToolTab brushTab)
    {
        List<PrefabInfo> prefabList = new List<PrefabInfo>();
        SceneData sceneData = SceneData.Get();
        //First of all scan all objects
        if (sceneData.LevelData == null) {
                
            GameFlow.LogError("SceneData.LevelData is null");
            return prefabList;
        }
        // Keeps loaded editor prefabs of this tab that pass the availability and tribe checks,
        // then sorts them with PrefabBrushOrderSorter. List.Sort does not keep the enumeration
        // order of prefabs with equal SortingOrder.
        foreach (KeyValuePair<string, PrefabInfo> pair in sceneData.LevelData.PrefabLibs.Prefabs)
        {
            PrefabInfo aPrefab = pair.Value;
            if (aPrefab.IsLoaded == false)
                continue;
            if (aPrefab.UseInLevelEditor && aPrefab.ToolTab == brushTab)
            {
                if (PrefabIsAvailableToUser(aPrefab.Name))
                {
                    if(PrefabIsInFilters(aPrefab))
                    {
                        prefabList.Add(aPrefab);                    
                    }
                } 
            }
        }
        //Sort by prefab order
        prefabList.Sort(new PrefabBrushOrderSorter());
        return prefabList;        
    }
    
    public bool PrefabIsInFilters(PrefabInfo prefab)
    {
			// A prefab with no main asset, or with no PrefabLevelEditorInfo on that asset, counts
			// as filtered out and so never appears in a brush tab.
			GameObject main_asset = GameFlow.SceneData.AssetBundleDownloadManager.GetMainAssetGO(prefab.Name);
			
			if (main_asset != null) {
				PrefabLevelEditorInfo prefabinfo = main_asset.GetComponent<PrefabLevelEditorInfo>();
				if (prefabinfo!=null) {
					return TribeIsInFilters(prefabinfo.Tribe);	
				}
			}
		
			return false;
    }
    
    public bool TribeIsInFilters(TribeFilters.TribeType tribe)
    {
        switch (tribe) {
            case TribeFilters.TribeType.Crossroads:
                return _CRSFilter;
            case TribeFilters.TribeType.Outlaw:
                return _OUTFilter;
            case TribeFilters.TribeType.Bone:
                return _BONFilter;
            case TribeFilters.TribeType.Shadow:
                return _SHDFilter;
            case TribeFilters.TribeType.Wild:
                return _WILFilter;
            case TribeFilters.TribeType.Grease:
                return _GRSFilter;
            case TribeFilters.TribeType.General:
                return _GENFilter;
            default:
                // Tribe values without a flag of their own always pass.
                return true;
        }
    }
    
    
	private List<GUIContent> GetGuiContentsForThemesTab()
	{
		List<GUIContent> content = new List<GUIContent>();
		
		SceneData sceneData = SceneData.Get();
		//First of all scan all objects
		if (sceneData!=null) {
			// Adds one entry per theme in dictionary order. The entry shows the level-editor
			// texture when there is one, or the theme key as text otherwise, and the key is always
			// the tooltip.
			foreach (KeyValuePair<string, PrefabThemeInfo> pair in sceneData.LevelData.PrefabLibs.Themes) {
				if (pair.Value.TextureLevelEditor == null) {
					GameFlow.LogWarning("GetGuiContentsForThemesTab(): No icon texture for theme:"+pair.Key);
				}
				
				GUIContent guiContent = new GUIContent();
				if (pair.Value.TextureLevelEditor != null) {
					guiContent.image = pair.Value.TextureLevelEditor;
				}
				else {
					guiContent.text = pair.Key;					
				}
				guiContent.tooltip = pair.Key;
				content.Add(guiContent);			
			}
		}
		else
		{
			GameFlow.LogError("GetGuiContentsForThemesTab(): SceneData null");
		}
		return content;
	}
	
	private List<GUIContent> GetGuiContentsForBrushTab(BrushTabInfo.LevelEditorToolTab brushTab, string nameFilter)
	{
		SceneData sceneData = SceneData.Get();
		List<GUIContent> guiContents = new List<GUIContent>();
		StringFilter filter = new StringFilter(nameFilter);
		
        //First of all scan all objects
        if (sceneData.LevelData == null) {
			GameFlow.LogError("SceneData.LevelData is null");
            return guiContents;
        }
        foreach (PrefabInfo aPrefab in GetSortedPrefabsForBrushTab(brushTab))
        {
            // Keeps only prefabs whose Name or GuiName passes the StringFilter built from
            // nameFilter. Order comes from GetSortedPrefabsForBrushTab.
            if (filter.Evaluate2(aPrefab.Name, aPrefab.GuiName))
            {
                GUIContent guiContent = new GUIContent();
                guiContent.tooltip = aPrefab.Name;
                // The brush texture is shown when present; otherwise the prefab name stands in as
                // text.
                if (aPrefab.TextureLevelEditorBrush != null)
                {
                    guiContent.image = aPrefab.TextureLevelEditorBrush;
                }
                else
                {
                    guiContent.text = aPrefab.Name;
                }

                guiContents.Add(guiContent);            
            }
        }
		return guiContents;
	}
	
	private void BuildBrushTab(BrushTabInfo.LevelEditorToolTab brushTab)
	{
		// Builds the tab with an empty name filter.
		BuildBrushTab(brushTab, string.Empty);
	}

	public void BuildThemeTab()
	{				
	    GameObject selectionGridGO = FindBrushSelGrid(gameObject,BrushTabInfo.LevelEditorToolTab.Themes);
		if (selectionGridGO != null) {
			
			UISelectionGrid    selectionGrid    = selectionGridGO.GetComponent<UISelectionGrid>();

			if(selectionGrid == null)
			{
				GameFlow.LogError("LevelEditorGUIBuilder.BuildThemeTab(): no UISelectionSender component found on ObjBrushes");
				return;
			}
		
			List<GUIContent> themesContent = GetGuiContentsForThemesTab();
			
			// Content is replaced by a new array sized to the theme count, so old entries never
			// remain.
			selectionGrid.Content = new GUIContent[themesContent.Count];
			
			for(int index = 0; index < themesContent.Count; ++index)
			{
				selectionGrid.Content[index] = themesContent[index];	
			}
			
			//Update ScrollBar View
			int rows = (selectionGrid.Content.Length / selectionGrid.XCount) + 1;
			// The scroll view on the grid's parent gets (Length / XCount + 1) rows of
			// BrushImageInScrollViewHeight. For 10 themes with XCount 4 that is 10/4+1 = 3 rows,
			// or 60*3 = 180 pixels; an exact multiple such as 8 still adds a row.
			UIScrollBarsViewedContainer container = selectionGrid.gameObject.transform.parent.gameObject.GetComponent<UIScrollBarsViewedContainer>();
			
			if(container != null) {
				container.ViewWindow.height = BrushImageInScrollViewHeight * rows;
			}
			
			// Sent after Content is filled, so SetAllToolTips sees the new entries.
			selectionGridGO.SendMessage("SetAllToolTips");
		}
	}

	private void BuildBrushTab(BrushTabInfo.LevelEditorToolTab brushTab, string nameFilter)
	{						
	    GameObject selectionGridGO = FindBrushSelGrid(gameObject,brushTab);
		if (selectionGridGO != null) {
			
			UISelectionGrid    selectionGrid    = selectionGridGO.GetComponent<UISelectionGrid>();

			if(selectionGrid == null)
			{
				GameFlow.LogError("LevelEditorGUIBuilder.BuildBrushTab(): no UISelectionSender component found on ObjBrushes");
				return;
			}
		
			// Content is rebuilt from scratch each call, so a new nameFilter replaces the previous
			// one rather than narrowing it.
			List<GUIContent> contents = GetGuiContentsForBrushTab(brushTab, nameFilter);
			
			selectionGrid.Content = new GUIContent[contents.Count];
			
			for(int index = 0; index < contents.Count; ++index)
			{
				selectionGrid.Content[index] = contents[index];	
			}
			
			//Update ScrollBar View
			int rows = (selectionGrid.Content.Length / selectionGrid.XCount) + 1;
			// Same row and height calculation as BuildThemeTab.
			UIScrollBarsViewedContainer container = selectionGrid.gameObject.transform.parent.gameObject.GetComponent<UIScrollBarsViewedContainer>();
			
			if(container != null) {
				container.ViewWindow.height = BrushImageInScrollViewHeight * rows;
			}
			
			selectionGridGO.SendMessage("SetAllToolTips");
		}
	}
	/// <summary>
	/// Message handlers that rebuild one tab with the typed text as its name filter. Both
	/// navigation handlers rebuild BasicGamePlay.
	/// </summary>
	private void OnSetNavigationBrushFilter(string text)
	{
		BuildBrushTab(BrushTabInfo.LevelEditorToolTab.BasicGamePlay, text);
	}
	private void OnSetIngredientsBrushFilter(string text)
	{
		BuildBrushTab(BrushTabInfo.LevelEditorToolTab.Item_ingredients, text);
	}
	private void OnSetProjectileBrushFilter(string text)
	{
		BuildBrushTab(BrushTabInfo.LevelEditorToolTab.Item_Projectiles, text);
		
	}
	
	private void OnApplyNavigationFilter(string text)
	{
		BuildBrushTab(BrushTabInfo.LevelEditorToolTab.BasicGamePlay, text);
	}

	
	private void OnSetEnnemiesBrushFilter(string text)
	{	
		BuildBrushTab(BrushTabInfo.LevelEditorToolTab.Enemies, text);		
	}

	private void OnSetNPCBrushFilter(string text)
	{	
		BuildBrushTab(BrushTabInfo.LevelEditorToolTab.NPC, text);		
	}



	/// <summary>
	/// Unless LevelData is null, entry 0 is always the background brush; terrain prefab entries
	/// follow in dictionary order.
	/// </summary>
	private List<GUIContent> GetTerrainBrushesGUI(string[] themeCubeNames)
	{
		List<GUIContent> guiContents= new List<GUIContent>();
		
        //First of all scan all objects
        SceneData sceneData = SceneData.Get();
        if (sceneData.LevelData == null) {
			GameFlow.LogError("SceneData.LevelData is null");
            return guiContents;
        }

		//Add background texture
        GUIContent backgroundContent = new GUIContent();
        backgroundContent.tooltip = "Background";			
        backgroundContent.image = BackgroundBrushTexture;
        guiContents.Add(backgroundContent);
        
		
        foreach (KeyValuePair<string, PrefabInfo> pair in sceneData.LevelData.PrefabLibs.Prefabs) {
            PrefabInfo aPrefab = pair.Value;
            
			//Is cube index valid?
			bool isCubeValid = false;
			
			
			// Without themes every cube counts as part of the theme; with themes, only names
			// listed in themeCubeNames do.
			if(!UseThemes)
			{
				isCubeValid = true;
			}
			else 
			{
                foreach(string themeCubeName in themeCubeNames)
                {
				    if(themeCubeName == aPrefab.Name)
				    {
				        isCubeValid = true;
				        break;
				    }
				}
			}

            
            if (aPrefab != null && aPrefab.IsLoaded == true && aPrefab.UseInLevelEditor && aPrefab.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks)
			{
                // A loaded MultipleBlocks editor prefab is shown when it is in the theme and is
                // not one of the old cube names, or when it is non-solid, whatever its theme. With
                // UseThemes on, a solid cube missing from the theme list is dropped, while a
                // non-solid one is kept.
                if ((isCubeValid && !IsOldTerrainCubeName(aPrefab.Name)) || aPrefab.SolidObject == false) {
                    GUIContent guiContent = new GUIContent();
                    guiContent.tooltip = aPrefab.Name;
                    if (aPrefab.TextureLevelEditorBrush != null) {
                        guiContent.image = aPrefab.TextureLevelEditorBrush;
                    }
                    else {
                        guiContent.text = aPrefab.Name;
                    }
                    
                    guiContents.Add(guiContent);            
                }
            }
        }
        return guiContents;
	}
	
	private void BuildTerrainBrushesGUI(string[] themeCubeNames)
	{
        GameObject selectionGridGO = FindBrushSelGrid(gameObject,BrushTabInfo.LevelEditorToolTab.Terrain);
		if (selectionGridGO!=null) {
			
			UISelectionGrid selectionGrid    = selectionGridGO.GetComponent<UISelectionGrid>();

			if(selectionGrid == null)
			{
				GameFlow.LogError("LevelEditorGUIBuilder.BuildGui(): no UISelectionSender component found on ObjBrushes");
				return;
			}
		
			List<GUIContent> contents = GetTerrainBrushesGUI(themeCubeNames);
			
			// Content is replaced with a fresh array; terrain has no scroll height update, unlike
			// the other tabs.
			selectionGrid.Content = new GUIContent[contents.Count];
			for(int index = 0; index < contents.Count; ++index) {
				selectionGrid.Content[index] = contents[index];	
			}

	        selectionGridGO.SendMessage("SetAllToolTips");
		}
		else
		{
			GameFlow.LogError("LevelEditorGUIBuilder.BuildGui(): TerrainBrushes==NULL");
		}
	}

	/// <summary>
	/// Titles the terrain toggle after the selected theme entry's text, so an entry with text
	/// Desert gives "Desert Terrain". Index 0 or an out-of-range index gives plain "Terrain".
	/// </summary>
	public void SetTerrainBrushTitleForTheme()
	{
		UILevelEditorToggleDisplay toggle =  GetTerrainToggle();
		if(toggle != null)
		{			
			GameObject selectionGridGO = FindBrushSelGrid(gameObject,BrushTabInfo.LevelEditorToolTab.Themes);
			UISelectionGrid themeGrid    = selectionGridGO.GetComponent<UISelectionGrid>();
			
			if(themeGrid != null && themeGrid.Index > 0 && themeGrid.Index < themeGrid.Content.Length)
			{				
				toggle.Content.text =  themeGrid.Content[themeGrid.Index].text + " Terrain";
			}
			else
			{
				toggle.Content.text =  "Terrain";
			}
		}
	}
	
	
	public UILevelEditorToggleDisplay GetTerrainToggle()
	{
        // Searches only two levels down: direct children named Palette, then their direct children
        // with the exact toggle name. The first match wins.
        foreach(Transform trans in transform)
        {
            if(trans.name == "Palette")
            {
                foreach(Transform transChild in trans)
                {
                    if(transChild.name == "Palette001A_TerrainBrushToggle")
                    {
                        return transChild.gameObject.GetComponent<UILevelEditorToggleDisplay>();
                    }
                }
            }
        }				
        
        return null;
	}


	public void BuildTerrainBrushesGUI()
	{		
		//get theme info
		SceneData sceneData = SceneData.Get();
		if (sceneData.LevelData == null) {
			GameFlow.LogError("SceneData.LevelData is null");
			return;
		}

		string themeName = sceneData.LevelData.ThemeName;
		// When the level's theme name is not in the library, DefaultThemeName is used instead; if
		// that is empty, nothing is built.
		if(sceneData.LevelData.PrefabLibs.Themes.ContainsKey(themeName) == false)
		{
			//If not valid theme found
			if(sceneData.LevelData.PrefabLibs.DefaultThemeName != string.Empty)
			{
				themeName = sceneData.LevelData.PrefabLibs.DefaultThemeName;
			}
			else
			{
				GameFlow.LogError("Default theme is not defined. Please, verify probably there are no valid themes.");
				return;
			}
		}
				
		PrefabThemeInfo currentTheme = sceneData.LevelData.PrefabLibs.Themes[themeName];
			
		// The theme's TerrainCubes list decides which solid cubes BuildTerrainBrushesGUI shows.
		string[] themeCubeNames = currentTheme.TerrainCubes;
		
				
		BuildTerrainBrushesGUI(themeCubeNames);
	}

	private void BuildMapGUI()
	{	
		SceneData sceneData = SceneData.Get();
		if (sceneData.LevelData == null) {
			GameFlow.LogError("LevelEditorGUIBuilder.BuildMapGUI() SceneData.LevelData is null");
			return;
		}
		                            
		DraraRexMapGUI mapGUI = MapGUI.GetComponent<DraraRexMapGUI>();
		//assign textures    
		if (MapGUI != null) {
            // House prefabs are requested only when the level is a house and the current flow is
            // not the level editor itself.
            bool isHouse = (sceneData.LevelData.House && !(GameFlow.Manager.UsedGameflow == GameFlow.GameFlowType.LevelEditor));
            Dictionary<string, PrefabInfo> prefabToDraw = sceneData.LevelData.PrefabLibs.GetLevelEditorPrefabs(isHouse);
			// Slots are sized to the prefab count, and each prefab gets slot i in enumeration
			// order. Unloaded prefabs and prefabs with no map texture get null, so every slot
			// index still matches the dictionary order.
			mapGUI.ClearDrawingTextures(prefabToDraw.Count);
			int i =0;
			foreach (KeyValuePair<string, PrefabInfo> pair in prefabToDraw) {
				PrefabInfo aPrefab = pair.Value;
				if (aPrefab.IsLoaded && aPrefab.TextureLevelEditorMap != null) {
					mapGUI.SetDrawingTextureForPrefab(i, aPrefab.Name, aPrefab.TextureLevelEditorMap);
                }
                else {
					mapGUI.SetDrawingTextureForPrefab(i, aPrefab.Name, null);
                }
                ++i;
			}
		}
		else
		{
			GameFlow.LogError("LevelEditorGUIBuilder.BuildMapGUI(): DraraRexMapGUI is NULL");
		}
	}
	
	
	/// <summary>
	/// Names excluded from the themed terrain palette unless the prefab is non-solid.
	/// </summary>
	private bool IsOldTerrainCubeName(string name)
	{
        if (name == "TerrainCubes" || name == "StoneCubes")
            return true;
        return false;
	}
}
