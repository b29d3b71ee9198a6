/*
 * Asks the asset bundle download manager for a bundle named after each entry in FurnitureItems,
 * with ItemDownloadCompleted as the callback. The callback loads a main asset as a GameObject and
 * reads the Icon of its HousingFurniture component.
 */
using UnityEngine;


public class HousingFurnitureSet : MonoBehaviour {
	public GameObject[] FurnitureItems;
	// Use this for initialization
	void Start () {
	}
	
	private void LoadItems() 
	{
		for (int i=0;i<FurnitureItems.Length;i++)
		{
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(ItemDownloadCompleted,null, FurnitureItems[i].name, true);
		}
	}

	private void ItemDownloadCompleted(string prefabName, object data)
	{
		GameObject prefab = (GameObject) GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(this.name);
		HousingFurniture furniture = prefab.GetComponent<HousingFurniture>();
		Texture2D Icon = furniture.Icon;
	}
};
