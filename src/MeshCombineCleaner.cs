using UnityEngine;

/// <summary>
/// When we use mesh combine, we create new mesh using meshfilters. At the end of the level, we need 
/// to destroy some meshfilters components in order to keep the memory clean
/// </summary>
public class MeshCombineCleaner : MonoBehaviour {

    public void Awake()
    {
         // Being parented under the level folder ties the cleanup to the end of the level.
         gameObject.transform.parent = RoomManager.GetLevelFolder().transform;
    }

	
	
	public void OnDisable () 
	{
        GameFlow.Log("MeshCombineCleaner OnDisable()" + this.gameObject.name);
		// The mesh filters are destroyed first, and then the children themselves. Destroy is
		// deferred to the end of the frame.
		foreach (Transform t in transform)
        {
          GameObject child = t.gameObject;

          MeshFilter[] meshFilters = child.GetComponentsInChildren<MeshFilter>();
     
          foreach (MeshFilter meshFilter in meshFilters)
          {
              Destroy(meshFilter);
          }
        }     

        foreach (Transform t in transform)
        {
          Destroy(t.gameObject);
          
        }     

   		
		// This releases the meshes left unreferenced by the destroyed filters.
		Resources.UnloadUnusedAssets();
	}

}
