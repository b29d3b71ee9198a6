/*
 * Registers this object under its name in GameFlow.PortalObjects when it starts.
 */
using A2m.Server;
using UnityEngine;

public class InvisiblePortalController : MonoBehaviour
{
    void Start()
    {
        GameFlow.PortalObjects.Add(name, gameObject);
    }
}
