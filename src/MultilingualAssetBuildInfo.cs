/*
 * Holds one asset build info per language code, with US English as the entry that EnglishAsset,
 * Obj, GetAsset() and the TypeAsset getter read. After the parameterless constructor these throw
 * KeyNotFoundException until an en_us asset is added.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Assets containers.
/// </summary>


public class MultilingualAssetBuildInfo
{
	public Dictionary<RFC1766Locales.LanguageCodes, AssetBuildInfo> _abinfosDict;

	public MultilingualAssetBuildInfo(AssetBuildInfo englishAsset)
	{
		_abinfosDict = new Dictionary<RFC1766Locales.LanguageCodes, AssetBuildInfo>();
		_abinfosDict[RFC1766Locales.LanguageCodes.en_us] = englishAsset;
	}
	
	public MultilingualAssetBuildInfo()
	{
		_abinfosDict = new Dictionary<RFC1766Locales.LanguageCodes, AssetBuildInfo>();
	}

	public void AddAsset(AssetBuildInfo asset)
	{
		// Adding a locale a second time replaces the earlier asset.
		_abinfosDict[asset.Locale] = asset;
	}
	
	public List<RFC1766Locales.LanguageCodes> Locales
	{
		get
		{
			List<RFC1766Locales.LanguageCodes> ret = new List<RFC1766Locales.LanguageCodes>(_abinfosDict.Keys);
			return ret;
		}
	}
	
	public uint LocalesBitFlags
	{
		get
		{
			uint ret = 0;
			foreach (KeyValuePair<RFC1766Locales.LanguageCodes, AssetBuildInfo> entry in _abinfosDict)
			{
				// The language codes are OR-ed together, so the result is only distinct when each
				// code is a separate bit. For example, codes 1 and 4 give 5.
				ret |= (uint)entry.Key;
			}
			return ret;
		}
	}
	
	public AssetBuildInfo EnglishAsset
	{
		get
		{
			return _abinfosDict[RFC1766Locales.LanguageCodes.en_us];
		}
	}
	
	public Object Obj
	{
		get 
		{
			return EnglishAsset.Obj;
		}
	}

	public AssetInfo.TypeAsset TypeAsset 
	{
		// The setter writes every locale's asset, but the getter reads only the English one.
		set 
		{
			foreach (KeyValuePair<RFC1766Locales.LanguageCodes, AssetBuildInfo> entry in _abinfosDict)
			{
				entry.Value.TypeAsset = value;
			}
		}
		get 
		{
			return EnglishAsset.TypeAsset;
		}
	}

	public AssetBuildInfo GetAsset(RFC1766Locales.LanguageCodes locale)
	{
		AssetBuildInfo ret = null;
		if (_abinfosDict.TryGetValue(locale, out ret))
		{
			return ret;
		}
		return null;
	}

	public AssetBuildInfo GetAsset()
	{
		return EnglishAsset;
	}

	public IEnumerable<AssetBuildInfo> Assets
	{
		get 
		{
			return _abinfosDict.Values;
		}
	}
}
