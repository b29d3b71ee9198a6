/*
 * Two callbacks: one per prefab name ready to instantiate, one when the prefab download completes.
 */
using UnityEngine;

public interface IPrefabDownloader
{
    void OnPrefabReadyToInstanciate(string prefabName);
    void OnPrefabsDownloadComplete();
}
