/*
 * Keeps the sky plane at a fixed Offset from the follow camera every frame.
 */
using UnityEngine;

public class SkyPlaneController : PlaneController
{
    public Vector3 Offset;

    public void Update()
    {
        var followCamera = GameFlow.FollowCamObject;
        gameObject.transform.position = followCamera.transform.position + Offset;
    }
}
