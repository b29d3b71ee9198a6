using System.Collections.Generic;
using UnityEngine;

public class HousingThemePack : MonoBehaviour
{
	/// <summary>
	/// The PackItemNames are populated from the data files
	/// </summary>
	public List<string> PackItemNames;
	public Dictionary<string, GameObject> PackPrefabs = new Dictionary<string, GameObject>();
	public HousingThemePackDefines.HousingThemePackType PackType;

	void Start()
	{
		Debug.Log("HousingThemePack.Start()");
	}

	/// <summary>
	/// when a bundle of this pack has been downloaded, its prefab is registered in PackPrefabs
	/// </summary>
	/// <param name="prefabName"></param>
	/// <param name="data"></param>
	private void OnPrefabDownloadComplete(string prefabName, object data)
	{
		PrefabInfo prefabInfo = GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(prefabName);
		if (prefabInfo != null)
		{
			var abd = GameFlow.SceneData.AssetBundleObjects[prefabInfo.Name];
			GameObject prefab = (GameObject)abd.GetMainAsset();
			// A prefab without a HousingObject component is logged and left out of PackPrefabs.
			var housingObject = prefab.GetComponent<HousingObject>();
			if (!housingObject)
			{
				Debug.LogError(string.Format("Couldn't find HousingObject component on GameObject {0}.", prefab.name));
				return;
			}
			housingObject.PrefabName = prefabInfo.Name;
			// Dictionary.Add throws if the same prefab finishes downloading twice.
			PackPrefabs.Add(prefabInfo.Name, prefab);
		}
	}

	public void LoadPack()
	{
		Debug.Log("HousingThemePack.LoadPack()");
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(OnPrefabDownloadComplete, null, PackItemNames, false);
	}
}
