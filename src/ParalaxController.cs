/*
 * Drives a parallax backdrop that follows the follow camera. Each frame it moves itself to the
 * camera position plus GlobalParalaxOffset, shifts some planes vertically and spins others in
 * proportion to camera movement since the last frame, and shows some planes only while the camera
 * is below SurfaceYValue. Start runs PlaneController's setup and then reparents under the level
 * folder. Foreground planes are pinned to YPlaneValue every frame, even when no camera or player
 * exists.
 */
using UnityEngine;

public class ParalaxController : PlaneController
{
    /// <summary>
    /// Indexed in step with RotateYBehaviorPlanes, as is RotateYSpeed, so both must be at least as
    /// long.
    /// </summary>
    public float[] RotateYDefaultSpeed;
    public Transform[] FixedToXYZPlane;
    public Transform[] FixedToYPlane;

    public float YPlaneValue;

    public Transform[] MakeVisibleUnderSurface;

    public float SurfaceYValue;

    public Vector3 GlobalParalaxOffset = Vector3.zero;

    public float MaxCamHeight;
    public float MinCamHeight;

    public Transform[] RotateYBehaviorPlanes;

    public float[] RotateYSpeed;

    public Transform[] TranslateYBehaviorPlanes;

    public float[] TranslateYSpeed;

    private Vector3 _lastCameraPosition = Vector3.zero;

    private bool _justInitialized = true;

    public override void Start()
    {
        base.Start();
        transform.parent = RoomManager.GetLevelFolder().transform;
    }

    // Update is called once per frame
    public void Update()
    {
        if (GameFlow.FollowCamObject != null && GameFlow.Player != null)
        {
            gameObject.transform.position = GameFlow.FollowCamObject.transform.position + GlobalParalaxOffset;

            var deltaX = GameFlow.FollowCamObject.transform.position.x -
                         _lastCameraPosition.x;
            var deltaY = GameFlow.FollowCamObject.transform.position.y -
                         _lastCameraPosition.y;

            foreach (var planeWithHiddenSurface in MakeVisibleUnderSurface)
            {
                if (planeWithHiddenSurface != null)
                {
                    planeWithHiddenSurface.gameObject.active =
                        GameFlow.FollowCamObject.transform.position.y < SurfaceYValue;
                }
            }

            // lateral movement
            if (_justInitialized)
            {
                // On the first frame _lastCameraPosition is still zero, so deltaY becomes the
                // camera height clamped to MinCamHeight..MaxCamHeight; camera y 50 with a maximum
                // of 20 moves the planes by 20. deltaX is not adjusted.
                deltaY = Mathf.Clamp(GameFlow.FollowCamObject.transform.position.y, MinCamHeight, MaxCamHeight) - _lastCameraPosition.y;
                _justInitialized = false;
            }

            for (var t = 0; t < TranslateYBehaviorPlanes.Length; t++)
            {
                if (TranslateYBehaviorPlanes[t] != null)
                {
                    // Speed is a percentage: 100 moves the plane 1:1 with the camera, 50 by half.
                    // TranslateYSpeed must be at least as long as TranslateYBehaviorPlanes.
                    TranslateYBehaviorPlanes[t].Translate(0, (deltaY*(TranslateYSpeed[t]*0.01f)), 0);
                }
            }

            // turntable rotation
            for (var r = 0; r < RotateYBehaviorPlanes.Length; r++)
            {
                if (RotateYBehaviorPlanes[r] != null)
                {
                    // A constant spin scaled by frame time, plus a turn proportional to horizontal
                    // camera movement.
                    RotateYBehaviorPlanes[r].RotateAroundLocal(Vector3.up, RotateYDefaultSpeed[r]*0.01f*Time.deltaTime);
                    RotateYBehaviorPlanes[r].RotateAroundLocal(Vector3.up, RotateYSpeed[r]*0.01f*deltaX);
                }
            }

            _lastCameraPosition = GameFlow.FollowCamObject.transform.position;
        }

        // moving foreground to fixed plane
        for (var yp = 0; yp < FixedToYPlane.Length; yp++)
        {
            if(FixedToYPlane[yp] != null && FixedToYPlane[yp].gameObject.active)
            {
                FixedToYPlane[yp].position = new Vector3(transform.position.x, YPlaneValue, transform.position.z);
            }
        }
        for(var p = 0; p < FixedToXYZPlane.Length; p++) {
            if(FixedToXYZPlane[p] != null && FixedToXYZPlane[p].gameObject.active) {
                FixedToXYZPlane[p].position = new Vector3(0, YPlaneValue, 0);
            }
        }
    }
}
