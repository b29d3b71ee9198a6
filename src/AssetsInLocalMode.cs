/*
 * Keeps a list of objects registered by name and asset type so they can be looked up by name.
 * Awake stores the component in a static field, which lets IsInAllLocalMode answer without a
 * reference, and Start moves it under the permanent manager folder. Add refuses a second entry
 * with the same name and type. GetEntry returns the first entry matching the name alone, after
 * first asking GetLocalEntryFromAllPrefabs when UseAllLocalAssets is set, which here always yields
 * null.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class AssetsInLocalMode : MonoBehaviour 
{
	[System.Serializable]
    public class AssetEntry
    {
		public string Name;
		public AssetInfo.TypeAsset AssetType;
		public Object Obj;
		// for accesing file system locally
		public string Path;
		/// returns asset path to be overriden
		public string OverrideUrl;
		
		public AssetEntry( string name, AssetInfo.TypeAsset assetType, Object obj, string path )
		{
			Name = name;
			AssetType = assetType;
			Obj = obj;
			Path = path;
			
			OverrideUrl = string.Empty;
		}
		
		public AssetInfo GetAssetInfo()
		{
			// Local entries carry no bundle data, so size is 0, the locale mask is 1, the version
			// is "0" and the asset is not usable in the level editor.
			AssetInfo ai = new AssetInfo( Name, AssetType, 0, 
						1u, "0", false, 
						AssetInfo.SourceAsset.DraraRexGame); 
			
			return ai;
		}
	}
	
	public bool UseAllLocalAssets = false;

	public List<AssetEntry> AssetEntries;
	
	Dictionary<string, FileInfo> _allPrefabs = null;
	Dictionary<string, FileInfo> _allAudios = null;
	Dictionary<string, AssetEntry> _allEntries = new Dictionary<string, AssetEntry>();
	
	private static AssetsInLocalMode _instance = null;
	public static bool IsInAllLocalMode()
	{
		// False until some instance has run Awake; if several exist, the last one to wake decides.
		return _instance != null && _instance.UseAllLocalAssets;
	}
	public void Awake()
	{
		_instance = this;
	}
	
	public void Start()
	{
		gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;	
	}

	public void Clear()
	{
		Debug.Log( "Clear AssetsInLocalMode" );
		// A new list replaces the old one, so anyone still holding the previous list keeps seeing
		// its entries.
		AssetEntries = new List<AssetEntry>();
		_allPrefabs = null;
		_allAudios = null;
		_allEntries.Clear ();
	}

	public void Add( Object obj, AssetInfo.TypeAsset assetType, string path )
	{
		string name = obj.name;
		
		foreach( AssetEntry entry in AssetEntries )
		{
			// The same name with a different type is accepted as a new entry, yet GetEntry matches
			// on name only and returns whichever was added first.
			if( ( entry.Name == name ) && ( entry.AssetType == assetType ) )
			{
				Debug.LogWarning( "Object " + name + " is already added to AssetsInLocalMode" );
				return;
			}
		}

		AssetEntries.Add( new AssetEntry( name, assetType, obj, path ) );
	}

	public string GetLocalAssetsString()
	{
		string localAssetsString = string.Empty;
		foreach( AssetEntry ae in AssetEntries )
		{
			// Each name is followed by a space, so entries "a" and "b" give "a b " and an empty
			// list gives an empty string.
			localAssetsString += ae.Name + " ";
		}
		return localAssetsString;
	}


	public static AssetsInLocalMode GetFromScene()
	{
		Object[] aims = GameObject.FindObjectsOfType( typeof(AssetsInLocalMode) );
		foreach( Object aim in aims )
		{
			AssetsInLocalMode assetLocalMode = (AssetsInLocalMode)aim;
			if( assetLocalMode != null )
			{				
				return assetLocalMode;
			}
		}

		return null;
	}
	
	public Object GetObject( string name )
	{
		AssetEntry entry = GetEntry( name );
		if( entry != null ) return entry.Obj;
		
		return null;
	}
	
	public AssetEntry GetEntry( string name )
	{
		if( UseAllLocalAssets )
		{
			AssetEntry localAE = GetLocalEntryFromAllPrefabs( name );
			if( localAE != null ) return localAE;			
		}
			
		foreach( AssetEntry entry in AssetEntries )
		{
			if( entry.Name == name )
			{
				return entry;
			}				
		}
		
		return null;
	}		
	
	AssetEntry GetLocalEntryFromAllPrefabs( string name )
	{
        return null;
    }
}
