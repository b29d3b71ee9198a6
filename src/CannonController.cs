/*
 * Unity component whose Start and Update methods both have empty bodies.
 */
using UnityEngine;

public class CannonController : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
