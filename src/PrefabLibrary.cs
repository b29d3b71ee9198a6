using System;
using System.Xml;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// contains a library of available prefabs and their associated
// icon and material information.
public class PrefabLibrary
{
	/// <summary>
	/// Keyed by asset name; an entry is created on registration and filled in later once the prefab
	/// GameObject is loaded.
	/// </summary>
	public Dictionary<string, PrefabInfo> Prefabs;
	public Dictionary<string, AssetInfo> AssetObjects;
    public MultipleBlocksGroupingTypes MultBlocksGroupingTypes;
    /// Explanation: the blocks groupings are defined for the prefab, but the Unity collider/renderer must be combined at run time
    ///                 because we must take in account that blocks can be selectivly destroyed(thru kicking or hitting from below).
	/// Mapping prefab name and their multiple block grouping types
    public Dictionary<string, MultipleBlocksGroupingTypes.GroupingTypes> MultBlocksGroupingTypeByPrefabName;
	public Dictionary<string, PrefabThemeInfo> Themes = new Dictionary<string, PrefabThemeInfo>() ;
	public Dictionary<string, SoundTheme> ThemesSound = new Dictionary<string, SoundTheme>() ;
	public string DefaultThemeName = string.Empty ;
	public string DefaultThemeSoundName = string.Empty ;
	/// key: InstantiationGroups.PrefabGroups, value: the list of prefab names
	public Dictionary<string, List<string>> CollidersGrouping = new Dictionary<string, List<string>>() ; 		

	static bool _debugging = false ;
	public PrefabLibrary()
	{
		Prefabs = new Dictionary<string, PrefabInfo>();
		AssetObjects = new Dictionary<string, AssetInfo>();
		MultBlocksGroupingTypes = new MultipleBlocksGroupingTypes();
	    MultBlocksGroupingTypeByPrefabName = new Dictionary<string, MultipleBlocksGroupingTypes.GroupingTypes>();
		CollidersGrouping = new Dictionary<string, List<string>>() ;
	}

    public static float DistanceBetweenPlanes = 20.0f;

	/// <summary>
	/// Re-registering a name replaces its AssetInfo and re-initialises the existing PrefabInfo in
	/// place, so references to that PrefabInfo stay valid.
	/// </summary>
	public void RegisterAsset(AssetInfo newainfo)
	{
		if (_debugging)
			LogFacade.debug(LogFacade.Context.PrefabLibrary, "REGISTER ASSET: "+newainfo.Name+" "+newainfo.AssetType+" "+newainfo.AssetSource) ;
		// A null asset is logged and skipped instead of added.
		if(newainfo != null)
		{
			AssetObjects[newainfo.Name] = newainfo;
			if (newainfo.AssetType == AssetInfo.TypeAsset.Prefab)
			{
				PrefabInfo pinfo ;
				if(Prefabs.TryGetValue(newainfo.Name, out pinfo))
				{
					pinfo.Init(newainfo.Name) ;
				}
				else
				{
					Prefabs[newainfo.Name] = new PrefabInfo(newainfo.Name);
				}
			}
		}
		else
		{
			Debug.LogError("ainfo == null Skipping");
		}
	}

	public void SetThemeLibrary(ThemeLibrary themelib)
	{
		if(themelib == null)
		{
			Debug.LogError("SetThemeLibrary null theme lib!") ;
			return ;
		}
		DefaultThemeName = themelib.DefaultThemeName ;
		// The sound default is taken from the background default name, so both defaults always
		// carry the same name.
		DefaultThemeSoundName = themelib.DefaultThemeName ;
		Themes = themelib.BackgroundThemesDictionary ;
		ThemesSound = themelib.SoundThemesDictionary ;
	}

	/// <summary>
	/// After loading an prefab gameobject we update its complementary dats such as multiple block grouping info.
	/// </summary>
	public void UpdateWithGameObject(AssetInfo ainfo, GameObject gobj)
	{
        // Updates the existing PrefabInfo rather than replacing it, so holders of the old
        // reference see the loaded data.
        PrefabInfo pinfo ;
		if(Prefabs.TryGetValue(ainfo.Name, out pinfo))
		{
			Prefabs[ainfo.Name].Init(gobj) ;
		}
		else
		{
			Prefabs[ainfo.Name] = new PrefabInfo(gobj);
		}
		PrefabInfo pi = Prefabs[ainfo.Name];
		if (pi.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks)
		{
			ProcessMultipleBlockGroupings(pi);
		}
	}
	/// Load all relations between this prefab with the other prefabs with whom this forms multiple blocks
	public void ProcessMultipleBlockGroupings(PrefabInfo prefab)
	{
		// Only multiple-block prefabs get grouping entries; other types return with no change.
		if (prefab.PrefabType != PrefabInfo.TypePrefab.MultipleBlocks)
			return ;
		MultBlocksGroupingTypeByPrefabName[prefab.Name] = prefab.MutipleBlocksGroupingType;
		LogFacade.debug(LogFacade.Context.PrefabLibrary, "MultBlocksGroupingTypeByPrefabName["+prefab.Name+"] = "+prefab.MutipleBlocksGroupingType);
		if (prefab.SolidObject)
		{
			List<string> l ;
			// Solid multiple-block prefabs fall into one of two collider groups, ice cubes or
			// terrain cubes, matched by a case-insensitive name test.
			if(prefab.Name.ToLower().Contains("terraincubeice"))
			{
				if(!CollidersGrouping.TryGetValue("IceCubes", out l))
				{
					l = new List<string>() ;
					CollidersGrouping["IceCubes"] = l ;
				}
			}
			else
			{
				if(!CollidersGrouping.TryGetValue("TerrainCubes", out l))
				{
					l = new List<string>() ;
					CollidersGrouping["TerrainCubes"] = l ;
				}
			}
			// Calling this twice for the same prefab adds its name to the group list twice.
			l.Add(prefab.Name) ;
		}
	}

	// DEBUG utility
	public void ValidatePrefabs()
	{
		List<string> lst = new List<string>();
		// Dictionary keys are unique, so this check never finds a duplicate here.
		foreach( var c in Prefabs )
		{
			if(lst.Contains(c.Key))
			{
				Debug.LogError("Prefab name: "+c.Key+" found more than once!");
			}
			else
			{
				lst.Add(c.Key);
			}
		}
	}

	/// Updates the all info about the prefab from the main asset gameobject
	public void UpdatePrefabInfo(AssetInfo ainfo, UnityEngine.Object obj)
	{
		if (obj != null && ainfo != null)
		{
			switch (ainfo.AssetType)
			{
			case AssetInfo.TypeAsset.Prefab:
				if (obj is GameObject)
				{
					UpdateWithGameObject(ainfo, (GameObject)obj) ;
					if (_debugging)
					{
						GameFlow.Log("UpdatePrefabInfo: "+ainfo.Name);
					}
				}
				else
				{
					GameFlow.LogError("UpdatePrefabInfo prefab is not a GameObject: "+ainfo.Name+" "+obj.GetType().ToString());
				}
				break ;
			}
		}
		else
		{
			GameFlow.LogError("UpdatePrefabInfo main asset null for "+(ainfo != null ? ainfo.Name : "null"));
		}
	}
	
	public PrefabInfo GetPrefabByUnityPrefabName(string namePrefabUnityEditor)
	{
		// There might be more than one prefab that has this "original asset name" (this name the value of the key "prefab" in the prefab info file).
		// if this is the case you have to take in account the "prefabType" value as well to determine the prefab
		List<PrefabInfo> lst = new List<PrefabInfo>();
		foreach( var pair in Prefabs )
		{
			PrefabInfo prefabinfo = pair.Value;
			if (prefabinfo.PathForUnityEditor == namePrefabUnityEditor)
			{
				lst.Add(prefabinfo);
			}
		}
		// With zero matches, or with more than two, this returns null.
		if (lst.Count == 1)
		{
			return lst[0];
		}
		else if (lst.Count == 2)
		{
			// there are 2 prefabs named given prefab name, take the multiple block prefab for the moment
			if (lst[0].PrefabType == PrefabInfo.TypePrefab.MultipleBlocks)
			{
				return lst[0];
			}
			else
			{
				return lst[1];
			}
		}
		return null;		
	}
	
	public PrefabInfo GetPrefab(PrefabInfo.TypePrefab prefabType)
	{
		// Returns the first prefab of the type in dictionary enumeration order, which the code
		// does not fix.
		foreach( var pair in Prefabs )
		{
			PrefabInfo prefabinfo = pair.Value;
			if (prefabinfo.PrefabType == prefabType)
			{
				return prefabinfo;
			}
		}
		return null ;
	}
	
	public PrefabInfo GetPrefabByName(string name)
	{
		if (Prefabs.ContainsKey (name))
		{
			return Prefabs [name] ;
		}
		return null ;
	}

    public PrefabInfo FindPrefabAndIDFromGameObject(GameObject gobj, out ulong ID)
    {
		// The name and ID are parsed into the out values, but the returned PrefabInfo is built
		// from the GameObject alone.
		string gobjName = gobj.name ;
		bool isTerrainCube ;
		FindPrefabNameAndID(gobj.name, out gobjName, out ID, out isTerrainCube) ;
		try
		{
			PrefabInfo pinfo = new PrefabInfo(gobj) ;
			return pinfo ;
		}
		catch( Exception e )
		{
			Debug.LogError(e.Message) ;
		}
		return null ;
	}

	public static void FindPrefabNameAndID(string gobjName, out string prefabName, out ulong ID, out bool isTerrainCube)
	{
		ID = 0 ;
		prefabName = gobjName ;
		isTerrainCube = false ;
		// Names holding "_FFFF" count as terrain cubes with ID 0, and the returned prefab name
		// keeps the "_FFFF" text.
		if (gobjName.Contains("_FFFF"))
		{
			isTerrainCube = true ;
			gobjName = gobjName.Replace("_FFFF", string.Empty) ;
			ID = 0 ;
		}
		else
		{
			// The ID separator is a double underscore in the editor and a single underscore at
			// runtime.
			string strId = "__" ;
			if (Application.isPlaying)
			{
				strId = "_" ;
			}
			// The ID must be all digits at the end of the name, for example "Rock_42" at runtime
			// gives prefab "Rock" and ID 42.
			Match match = Regex.Match(gobjName, strId+"([0-9]+)$",
			                          RegexOptions.IgnoreCase) ;
			if (match.Success)
			{
				prefabName = gobjName.Substring(0,gobjName.Length-match.Value.Length) ;
				string strMatchValue = match.Value.Replace(strId,string.Empty);
				// A digit run too large for a ulong throws an overflow exception here.
				ID = ulong.Parse(strMatchValue) ;
			}
		}
	}

	/// <summary>
	/// Gets the blocks sub transforms infos.
	/// </summary>
	/// <remarks>
	/// returns null if this prefab is not in the MultBlocksTypes
	/// </remarks>
	public Dictionary<String, List<MultipleBlocksGroupingTypes.GroupingInfo>> GetGroupingInfos(string prefabName)
	{
        Dictionary<String, List<MultipleBlocksGroupingTypes.GroupingInfo>> ret = null ;
		try
		{
			if (MultBlocksGroupingTypeByPrefabName.ContainsKey(prefabName))
			{
                MultipleBlocksGroupingTypes.GroupingTypes gtype = MultBlocksGroupingTypeByPrefabName[prefabName];
				if (MultBlocksGroupingTypes.MultipleBlocksGrouping.ContainsKey(gtype))
				{
					ret = MultBlocksGroupingTypes.MultipleBlocksGrouping[gtype];
				}
			}
		}
		catch( Exception ex)
		{
			GameFlow.LogError("ERROR PrefabLibrary.GetGroupingInfos error:"+ex.Message+" for prefab "+prefabName);
		}
		return ret;
	}
	
	/// get all prefab data objects that can be used in the level editor
	public Dictionary<string,PrefabInfo> GetLevelEditorPrefabs(bool onlyHouseEditingPrefabs)
	{
		Dictionary<string, PrefabInfo> prefabs = new Dictionary<string, PrefabInfo>() ;
		foreach( var pair in Prefabs )
		{
			PrefabInfo prefabinfo = pair.Value;
			bool useInLE = false ;
			// House mode takes level-editor prefabs on the House tab, plus every House-type prefab
			// whatever its editor flag.
			if(onlyHouseEditingPrefabs)
			{
				useInLE = (prefabinfo.UseInLevelEditor
				           && (prefabinfo.ToolTab == BrushTabInfo.LevelEditorToolTab.House))
					||
						(prefabinfo.PrefabType == PrefabInfo.TypePrefab.House) ;
			}
			else // any editing
			{
				useInLE = true ;
			}
			if (useInLE)
			{
				prefabs[(prefabinfo.Name)] = prefabinfo ;
			}
		}
		return prefabs;
	}

	public void SetUnityAssetPaths(Dictionary<string, MultilingualAssetBuildInfo> assets)
	{
		foreach(var pair in assets)
		{
			PrefabInfo pinfo ;
			if(Prefabs.TryGetValue(pair.Key, out pinfo))
			{
				pinfo.PathForUnityEditor = pair.Value.EnglishAsset.UnityPath ;
			}
		}
	}

	/// <summary>
	/// Gets the size of all bundles (in kb)
	/// </summary>
	/// <returns>The size of all bundles (in kb)</returns>
	public int GetKBSizeOfAllBundles()
	{
		// Sums over every bundle known to the scene data, so a bundle missing from AssetObjects is
		// only logged and adds nothing.
		return GetKBSizeOfBundles(new List<string>(GameFlow.SceneData.AssetBundleObjects.Keys));
	}
	
	/// <summary>
	/// Gets the size of all downloaded bundles (in kb)
	/// </summary>
	/// <returns>The size of all bundles (in kb)</returns>
	public int GetKBDoneOfAllBundles()
	{
		return GetKBDownloadedOfBundles(new List<string>(GameFlow.SceneData.AssetBundleObjects.Keys));
	}

	/// <summary>
	/// Gets the size of all cached bundles (in kb)
	/// </summary>
	/// <returns>The size of all bundles (in kb)</returns>
	public int GetKBCachedOfAllBundles()
	{
		return GetKBCachedOfBundles(new List<string>(GameFlow.SceneData.AssetBundleObjects.Keys));
	}

	/// <summary>
	/// Gets the size of bundles (in kb)
	/// </summary>
	/// <returns>The size of bundles. accurate to 1 kb</returns>
	public int GetKBSizeOfBundles(List<string> bundleNames)
	{
		int sizeTotal = 0;
		// do the sum
		foreach (var bundleName in bundleNames)
		{
			AssetInfo ainfo ;
			if(AssetObjects.TryGetValue(bundleName, out ainfo))
			{
				// Non-positive sizes still go into the sum; they are only logged.
				sizeTotal += ainfo.BundleFileSizeKb ;
				if (ainfo.BundleFileSizeKb <= 0)
				{
					GameFlow.LogError("ainfo.BundleFileSizeKb <= 0 "+bundleName);
				}
			}
			else
			{
				GameFlow.LogError("AssetObjects dictionary has no key bundleName: "+bundleName);
			}
		}
		return sizeTotal;
	}

	public int GetKBDownloadedOfBundles(List<string> bundleNames)
	{
		int sizeTotal = 0;
		// do the sum
		foreach (var bundleName in bundleNames)
		{
			AssetInfo ainfo ;
			if(AssetObjects.TryGetValue(bundleName, out ainfo))
			{
				AssetBundleDownload abundle ;

				if(GameFlow.SceneData.AssetBundleObjects.TryGetValue(bundleName, out abundle))
				{
					if(abundle.IsLoaded)
					{
						sizeTotal += ainfo.BundleFileSizeKb ;
					}
				}
				else
				{
					GameFlow.LogError("SceneData.AssetBundleObjects dictionary has no key bundleName: "+bundleName);
				}
			}
			else
			{
				GameFlow.LogError("SceneData.AssetObjects dictionary has no key asset name: "+bundleName);
			}
		}
		return sizeTotal;
	}	
	/// <summary>
	/// Unlike the two sums above, unknown names are skipped here with no log, and cached bundles
	/// count as well as loaded ones.
	/// </summary>
	public int GetKBCachedOfBundles(List<string> bundleNames)
	{
		int sizeTotal = 0;
		// do the sum
		foreach (var bundleName in bundleNames)
		{
			AssetInfo ainfo ;
			AssetObjects.TryGetValue(bundleName, out ainfo);
			AssetBundleDownload abundle ;
			if(ainfo != null && GameFlow.SceneData.AssetBundleObjects.TryGetValue(bundleName, out abundle))
			{
				if(abundle.IsLoaded || abundle.IsCached)
				{
					sizeTotal += ainfo.BundleFileSizeKb ;
				}
			}
		}
		return sizeTotal;
	}
   
    public void AddPrefab(PrefabInfo prefab)
    {
        if (prefab == null)
        {
            UnityEngine.Debug.LogWarning("PrefabLibrary AddPrefab: cannot add null prefab!");
            return ;
        }
        Prefabs[prefab.Name] = prefab;
        if (prefab.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks)
            ProcessMultipleBlockGroupings(prefab);        
    }

	public AssetInfo GetAssetInfo(string name)
	{
		AssetInfo assetInfo = null ;
		AssetObjects.TryGetValue(name, out assetInfo);
		return assetInfo ;
	}

	public void ThrowIfAssetInfoDictionaryDocInvalid(XmlDocument document)
	{
		if (document.DocumentElement.Name != "assets")
		{
			throw new Exception("The AssetInfoDictionary file is of an invalid format.");
		}
		// Only the first child is checked for shape; the later entries are checked when they are
		// parsed.
		if (document.DocumentElement.ChildNodes.Count == 0 ||  !document.DocumentElement.HasChildNodes)
		{
			throw new Exception("The AssetInfoDictionary file contains 0 assets");
		}
		XmlNode firstNode = document.DocumentElement.ChildNodes[0];
		if (
			firstNode.Name != "asset" ||
			firstNode.Attributes["name"] == null ||
			firstNode.Attributes["type"] == null ||
			firstNode.Attributes["version"] == null ||
			firstNode.Attributes["language"] == null
		)
		{
			throw new Exception("The First entry in the AssetInfoDictionary file is of an invalid format");
		}
	}

	public IEnumerator LoadAssetInfoDictionary(string xmlFilePath, AssetInfo.SourceAsset assetSource)
	{
		GameError.TNNWCode errCode = Notifier.PUBLISH_CONFIGURATION_ERROR;
		XmlDocument document = new XmlDocument();
		// A null resolver stops the parser from fetching external resources that the document
		// references.
		document.XmlResolver = null;
		// Each attempt downloads and validates again; with zero retries configured errCode keeps
		// its starting error and a configuration error is reported.
		for (int i=0 ; i < Configuration.DownloadMaxNumRetries ; i++)
		{
			LogFacade.debug(LogFacade.Context.PrefabLibrary, "AssetInfoDictionary.Load("+xmlFilePath+", "+assetSource+"), retry "+i) ;
			WWW webLoader = new WWW(xmlFilePath) ;
			yield return webLoader ;
			if (webLoader.error != null)
			{
				errCode = AssetBundleDownload.GetDownloadErrorCode(webLoader.error) ;
			}
			else
			{
				try
				{
					document.LoadXml(webLoader.text);
					ThrowIfAssetInfoDictionaryDocInvalid (document);
					// Clearing the error code and breaking here skips the retry delay, and signals
					// success after the loop.
					errCode = null ; // great success!!!!
					break ; // break out of the loop. otherwise the loop will retry again and again
				}
				catch (Exception ex)
				{
					Debug.LogError(ex.Message);
					errCode = Notifier.PUBLISH_CONFIGURATION_ERROR;
				}
			}
			// Reached only after a failed attempt, including the last, so a total failure also
			// waits one delay before reporting.
			yield return new WaitForSeconds(Configuration.DownloadRetryDelay) ;
		}
		if (errCode == null)
		{
			int numPrefabs = 0;
			int numAudio = 0;
			int numLevels = 0 ;
			foreach(XmlNode node in document.DocumentElement.ChildNodes)
			{
				XmlElement assetElement = node as XmlElement;
				// An unknown type or language value throws here and ends the coroutine partway,
				// leaving the assets read so far registered.
				AssetInfo.TypeAsset assetType = (AssetInfo.TypeAsset)Enum.Parse(typeof(AssetInfo.TypeAsset),assetElement.GetAttribute("type"));
				switch (assetType)
				{
				case AssetInfo.TypeAsset.Audio:
					numAudio++;
					break;
				case AssetInfo.TypeAsset.Prefab:
					numPrefabs++;
					break;
				case AssetInfo.TypeAsset.Level:
					numLevels++;
					break ;
				}
				// Sizes are in kilobytes; an empty size attribute converts to 0 and is later
				// logged by the size sum.
				int size = string.IsNullOrEmpty(assetElement.GetAttribute ("size")) ? 0 : Convert.ToInt32 (assetElement.GetAttribute ("size"));
				// Language tags are mapped to enum names by swapping "-" for "_".
				RFC1766Locales.LanguageCodes locales = (RFC1766Locales.LanguageCodes) Enum.Parse(typeof(RFC1766Locales.LanguageCodes),assetElement.GetAttribute ("language").Replace ("-", "_"));
				AssetInfo ainfo = new AssetInfo(assetElement.GetAttribute ("name"),
				                                                assetType,
				                                                size, (uint)locales,
				                                                assetElement.GetAttribute ("version"),
				                                                false, assetSource) ;
				RegisterAsset(ainfo);
			}
			string assetDLog = string.Format("AssetInfoDictionary.Load({0}) num Audio={1}, num Prefab={2}, num Level={3} Exit",xmlFilePath,numAudio.ToString(),numPrefabs.ToString(),numLevels.ToString());
			LogFacade.debug(LogFacade.Context.PrefabLibrary,assetDLog) ;
			// A level-editor list must hold audio, prefabs and levels, and a virtual-goods list
			// needs prefabs; otherwise a configuration error is published even though the assets
			// were registered.
			if( ( ( assetSource == AssetInfo.SourceAsset.DraraRexGame) &&
			     ( (numAudio == 0) || (numPrefabs == 0) || (numLevels == 0) ) )
			   ||
			   ( (assetSource == AssetInfo.SourceAsset.VirtualGoods) && (numPrefabs == 0)))
			{
				GameGlobals.Notifier.Notify(Notifier.PUBLISH_CONFIGURATION_ERROR) ;
			}
		}
		else
		{
			GameGlobals.Notifier.Notify(Notifier.PUBLISH_CONFIGURATION_ERROR) ;
		}
	}
}
