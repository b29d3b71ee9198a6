/*
 * Pairs a prefab name with its downloaded asset bundle and, on request, produces a scene instance
 * of the bundle's main asset plus its meshes and copyable components grouped by material. Callers
 * pass one dictionary to InstatiateBundleMainAsset, so every pairing with the same prefab name
 * shares one instantiated object; until that call the instance, mesh and component properties stay
 * null and GetTransformOrigin yields identity. StringFilter is a separate helper that matches text
 * against space-separated terms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using A2m.Server;

public class SceneBuilderPrefabInstance : System.ICloneable
{
	public string PrefabName;
	public AssetBundleDownload AssetBundleDownload;

	GameObject _instanceBundleMainAsset;
	MeshesByMaterials _instanceBundleMeshesByMaterials;
	Dictionary<string, List<DataComponentAccessor>> _componentsByMaterial;
	
	public SceneBuilderPrefabInstance(string prefabName, AssetBundleDownload assetBundleDownload) 
	{
		PrefabName = prefabName;
		AssetBundleDownload = assetBundleDownload;
		_instanceBundleMainAsset = null;
		_instanceBundleMeshesByMaterials = null;
		_componentsByMaterial = null;
	}
	
	/// <summary>
	/// The copy keeps the name and bundle but none of the instantiated state, so it needs its own
	/// InstatiateBundleMainAsset call.
	/// </summary>
	public object Clone()
	{
		return new SceneBuilderPrefabInstance(PrefabName, AssetBundleDownload);
	}

	public GameObject InstanceBundleMainAsset { get { return _instanceBundleMainAsset;} }
	public MeshesByMaterials InstanceBundleMeshesByMaterials { get { return _instanceBundleMeshesByMaterials;} }
	public Dictionary<string, List<DataComponentAccessor>> ComponentsByMaterial { get { return _componentsByMaterial;} }

	public PrefabInfo Prefab
	{
		get {
			PrefabInfo prefab;
			// Resolves the name against the current level's prefab libraries on every read; a
			// missing name is logged and yields null.
			if (GameFlow.SceneData.LevelData.PrefabLibs.Prefabs.TryGetValue(PrefabName, out prefab)) {
				return prefab;
			} else {
				GameFlow.LogError("SceneBuilderPrefabInstance.Prefab: Prefab does not exist:" + PrefabName);
				return null;	// Should not happen
			}
		}
	}
	
	public void InstatiateBundleMainAsset(Dictionary<string, GameObject> instancesFromBundle)
	{
		// Cleared first so a missing bundle asset leaves null rather than an earlier instance.
		_instanceBundleMainAsset = null;
		
		// Needed as more than one instance can come from a given bundle
		// Here we instantiate mesh info. No material yet
		if (instancesFromBundle.ContainsKey(Prefab.Name)) {
			_instanceBundleMainAsset = instancesFromBundle[Prefab.Name];
		} else {
			GameObject objFromBundle = (GameObject)AssetBundleDownload.GetMainAsset();
			if (objFromBundle != null) {
				_instanceBundleMainAsset = (GameObject)GameObject.Instantiate(objFromBundle);
				instancesFromBundle[Prefab.Name] = _instanceBundleMainAsset;
			} else {
				Debug.LogError("InstatiateBundleMainAsset: objFromBundle == null");
			}
		}
		
		if (_instanceBundleMainAsset != null) {
			// Both groupings are rebuilt from the instance even when it came from the shared
			// dictionary.
			_instanceBundleMeshesByMaterials = MeshesByMaterials.FromOneInstance(_instanceBundleMainAsset, false);
			_componentsByMaterial = MeshesByMaterials.GetComponentsToCopyByMaterial(_instanceBundleMainAsset, Prefab);
		} else {
			Debug.LogError("InstatiateBundleMainAsset: _instanceBundleMainAsset == null");
		}
	}

	public Matrix4x4 GetTransformOrigin()
	{
		if (_instanceBundleMainAsset != null) {
			// Maps world coordinates into the instance's local space.
			return _instanceBundleMainAsset.transform.worldToLocalMatrix;
		}
		
		return Matrix4x4.identity;
	}
}

// Useful for indexing content
class StringFilter
{
	List<string> _orFilters = new List<string>();
	bool _caseSensitive = false;
	
	public StringFilter(string filterStr) 
	{ 
		_caseSensitive = false;
		SetFilter(filterStr); 
	}

	public StringFilter(string filterStr, bool caseSensitive) 
	{ 
		_caseSensitive = caseSensitive;
		SetFilter(filterStr); 
	}
	
	/// <summary>
	/// Splits on single spaces and drops empty tokens, so "red  car" yields the terms red and car;
	/// terms are lowered unless the filter is case-sensitive.
	/// </summary>
	public void SetFilter(string filterStr)
	{
		_orFilters = new List<string>();
	
		if (filterStr.Length > 0) {
			string[] orFiltersStr = filterStr.Split(" ".ToCharArray());
			
			for (int index = 0; index < orFiltersStr.Length; index++) {
				string aFilter = orFiltersStr[index];
				if (!_caseSensitive) {
					aFilter = aFilter.ToLower();
				}
				if (aFilter.Length > 0 && aFilter[0] != ' ') {
					_orFilters.Add(aFilter);
				}
			}
		}
	}
	
	/// <summary>
	/// Any term found as a substring passes, and an empty term list passes everything; with terms
	/// red and car, "Scarlet Car" lowers to "scarlet car" and matches car.
	/// </summary>
	public bool Evaluate(string text)
	{
		if (_orFilters.Count == 0) {
			return true;
		}
	
		string textToCheck = text;
		if (!_caseSensitive) {
			textToCheck = textToCheck.ToLower();
		}
		
		foreach (string aFilter in _orFilters) {
			if (textToCheck.Contains(aFilter)) {
				return true;
			}
		}
		
		return false;
	}

	// This evaluates one or another string
	public bool Evaluate2(string text1, string text2)
	{
		if (Evaluate(text1) || Evaluate(text2)) {
			return true;
		}

		return false;
	}
}
