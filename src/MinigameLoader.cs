/*
 * On Start, downloads the asset bundle named in the inspector and deactivates the follow camera
 * object. When the download completes, it looks up the prefab info by name, takes the main asset
 * from the scene's bundle table and instantiates it.
 */
using UnityEngine;

public class MinigameLoader : MonoBehaviour
{
    [MQ, SerializeField] private string _minigameBundleName;
    void Start()
    {
        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle (OnMinigameDownloadComplete, _minigameBundleName, _minigameBundleName, true);

        GameFlow.FollowCamObject.active = false;
    }

    void OnMinigameDownloadComplete (string prefabName, object data)
    {
        PrefabInfo responseObject = GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(prefabName);
        // If no prefab matches the name, nothing is instantiated.
        if(responseObject != null)
        {
            AssetBundleDownload bundle = GameFlow.SceneData.AssetBundleObjects[responseObject.Name];
            GameObject minigamePrefab = (GameObject)bundle.GetMainAsset();
            GameObject.Instantiate(minigamePrefab);
            Debug.Log("-----> " + responseObject.PrefabType);
        }
    }
}
