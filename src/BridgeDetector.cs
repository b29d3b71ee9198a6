using UnityEngine;

[AddComponentMenu("GameObjects/Bridges/BridgeDetector")]
public class BridgeDetector : MonoBehaviour
{		
    // Keep track of associated bridge object
    public ulong AssociatedBridgeObjectID;

    void Start()
    {
    }
}
