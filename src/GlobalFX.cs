using UnityEngine;

public class GlobalFX : MonoBehaviour 
{
    public GameObject FX;
    private GameObject _fx;
	
    // Use this for initialization
	void Start () 
    {
        if(FX != null )
        {
            // The prefab is loaded by its asset bundle name and instantiated only in the callback.
            GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnGlobalFxDownloaded, null, FX.name, false);
        }
	}

    // Callback routine to intantiate objects after they have been downloaded
    // prefabName - the prefab object
    // data - any data that the caller wishes to pass
    public void OnGlobalFxDownloaded(string prefabName, object data)
    {
        // Prefab successfully downloaded
        if( string.IsNullOrEmpty( prefabName ) == false )
        {
            GameObject prefab = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(prefabName);
            if (prefab != null)
            {
                _fx = (GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity);
                _fx.transform.parent = GameFlow.FollowCamObject.transform;
                _fx.transform.localPosition = Vector3.zero;
                // Quaternion (0,180,0,0) is not normalized; Unity treats it as a 180 degree turn
                // about y.
                _fx.transform.localRotation = new Quaternion(0, 180, 0, 0);
            }
        }
    }
	
    // Invoked when the script instance is disabled.
    private void OnDisable()
    {
        // The effect is destroyed whenever this component is disabled and is not made again on
        // enable.
        if (this._fx != null)
            DestroyImmediate(_fx);
        _fx = null;
    }


    private void OnApplicationQuit()
    {
        if (_fx != null)
            DestroyImmediate(_fx);
        _fx = null;
    }
}
