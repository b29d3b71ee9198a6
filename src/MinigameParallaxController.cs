/*
 * Keeps a set of backdrop planes in step with a following camera to give a parallax effect. Each
 * frame the controller moves itself to the camera plus a fixed offset, shifts some planes
 * vertically by the camera's change in height, and turns others by a steady rate plus the camera's
 * horizontal movement. Planes under the surface show only while the camera is below a set height,
 * and active planes in two other groups are pinned to a fixed height. The camera position from the
 * previous frame is the only state carried between frames.
 */
using System;
using UnityEngine;
using Random = System.Random;

public class MinigameParallaxController : MinigamePlaneController
{
    #region Inspector Property

    [SerializeField] private GameObject FollowCamGameObject;
    [SerializeField] private GameObject PlayerGameObject;

    /// <summary>
    /// Parallel arrays: each TranslateYSpeed, RotateYDefaultSpeed and RotateYSpeed entry applies to
    /// the plane at the same index, so each speed array needs at least as many entries as its plane
    /// array.
    /// </summary>
    [SerializeField] private Transform[] TranslateYBehaviorPlanes;
    [SerializeField] private float MaxCamHeight;
    [SerializeField] private float MinCamHeight;
    [SerializeField] private float[] TranslateYSpeed;

    [SerializeField] private Transform[] RotateYBehaviorPlanes;
    [SerializeField] private float[] RotateYDefaultSpeed;
    [SerializeField] private float[] RotateYSpeed;

    [SerializeField] private Transform[] FixedToXYZPlane;
    [SerializeField] private Transform[] FixedToYPlane;
    [SerializeField] private float YPlaneValue;
    [SerializeField] private Transform[] MakeVisibleUnderSurface;
    [SerializeField] private float SurfaceYValue;
    [SerializeField] private Vector3 GlobalParalaxOffset = Vector3.zero;


    #endregion


    private Vector3 _lastCameraPosition = Vector3.zero;
    private bool _justInitialized = true;


    public override void Start()
    {
        base.Start();
    }

    public void Update()
    {
        if (FollowCamGameObject != null && PlayerGameObject != null)
        {
            gameObject.transform.position = FollowCamGameObject.transform.position + GlobalParalaxOffset;

            var xCamDelta = FollowCamGameObject.transform.position.x - _lastCameraPosition.x;
            var yCamDelta = FollowCamGameObject.transform.position.y - _lastCameraPosition.y;

            foreach (var Plane in MakeVisibleUnderSurface)
            {
                if (Plane != null)
                {
                    Plane.gameObject.active = (FollowCamGameObject.transform.position.y < SurfaceYValue);
                }
            }

            // On the first frame the last position is still zero, so the vertical delta becomes
            // the camera height clamped to the Min/Max range; a camera at y 5 with a range of 0 to
            // 3 and a speed of 50 moves a plane up 3 × 0.5 = 1.5.
            if (_justInitialized)
            {
                yCamDelta = Mathf.Clamp(FollowCamGameObject.transform.position.y, MinCamHeight, MaxCamHeight) - _lastCameraPosition.y;
                _justInitialized = false;
            }

            for (int i = 0; i < TranslateYBehaviorPlanes.Length; i++)
            {
                if (TranslateYBehaviorPlanes[i] != null)
                {
                    // Speeds are percentages: 100 moves the plane by the full camera delta, 50 by
                    // half of it.
                    TranslateYBehaviorPlanes[i].Translate(0f, yCamDelta * (TranslateYSpeed[i] * .01f), 0f);
                }
            }

            for (int i = 0; i < RotateYBehaviorPlanes.Length; i++)
            {
                if (RotateYBehaviorPlanes[i] != null)
                {
                    RotateYBehaviorPlanes[i].RotateAroundLocal(Vector3.up, RotateYDefaultSpeed[i] * .01f * Time.deltaTime);
                    RotateYBehaviorPlanes[i].RotateAroundLocal(Vector3.up, RotateYSpeed[i] * .01f * xCamDelta);
                }
            }

            _lastCameraPosition = FollowCamGameObject.transform.position;
        }
        // These run even without a camera or player; FixedToYPlane follows this object's x and z,
        // while FixedToXYZPlane sits at world x 0 and z 0.
        for (int i = 0; i < FixedToYPlane.Length; i++)
        {
            if (FixedToYPlane[i] != null && FixedToYPlane[i].gameObject.active)
            {
                FixedToYPlane[i].position = new Vector3(transform.position.x, YPlaneValue, transform.position.z);
            }
        }

        for (int i = 0; i < FixedToXYZPlane.Length; i++)
        {
            if (FixedToXYZPlane[i] != null && FixedToXYZPlane[i].gameObject.active)
            {
                FixedToXYZPlane[i].position = new Vector3(0, YPlaneValue, 0);
            }
        }
    }
}
