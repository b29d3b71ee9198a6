using UnityEngine;

public class TerrainCubeColliderPrefab : MonoBehaviour
{

    // Use this for initialization
    public void Start()
    {
        GameFlow.SceneBuilder.RegisterPlaneColliders(this.gameObject);
    }
}
