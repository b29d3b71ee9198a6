/*
 * Holds a waypoint type string and draws an editor gizmo: a red ray along local forward and a unit
 * circle in the local XZ plane.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/WayPointController")]
public class WayPointController : DataComponentAccessor
{
    [MQ]
    public string WayPointType;

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        float size = 1.0f;
        Vector3 to = 1.5f * size * transform.TransformDirection(Vector3.forward);
        Gizmos.DrawRay(transform.position, to);
        Vector3 lastPt = new Vector3(0, 0, 0);
        Vector3 pt = new Vector3(0, 0, 0);
        // Steps 0 to 360 inclusive by 10, giving 37 points. Index 0 only seeds lastPt, and the 360
        // point closes the circle.
        for (int ii = 0; ii <= 360; ii += 10) 
        {
            float aa = ii * Mathf.Deg2Rad;
            pt.x = size * Mathf.Cos(aa);
            pt.y = 0;
            pt.z = size * Mathf.Sin(aa);
            if (ii > 0) 
            {
                Gizmos.DrawLine(transform.TransformPoint(lastPt), transform.TransformPoint(pt));
            }
            lastPt = pt;
        }
    }
}
