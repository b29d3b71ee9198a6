/*
 * Stores the follow-camera mode and the bridge-detector offset for a bridge. It also computes the
 * detector position and draws it as editor gizmos. Both position helpers take Z from the offset
 * alone, ignoring the position's Z. Only the static helper adds 0.5 to Y.
 */
using UnityEngine;

[RequireComponent(typeof(ObjectSizeInfo))]
public class BridgeInfo : DataComponentAccessor
{
    [MQ]
    public	FollowCamDefines.FollowCamModes FollowCamMode = FollowCamDefines.FollowCamModes.CrossBridge;
    public	Vector3 BridgeDetectorOffset;
    /// <summary>
    /// For example, pos (10, 2, 5) with offset (1, 0, 3) gives (11, 2.5, 3).
    /// </summary>
    public static Vector3 GetPositionForBridgeDetector(Vector3 pos, PrefabInfo prefab)
    {
        return new Vector3(
                pos.x + prefab.BridgeDetectorOffset.x,
                pos.y + prefab.BridgeDetectorOffset.y + 0.5f,
                prefab.BridgeDetectorOffset.z);
    }

    private Vector3 GetPositionForBridgeDetector()
    {
        Vector3 pos = gameObject.transform.position;
        return new Vector3(
                pos.x + BridgeDetectorOffset.x,
                pos.y + BridgeDetectorOffset.y,
                BridgeDetectorOffset.z);
    }

    private void OnDrawGizmosSelected()
    {
        Vector3 bridge_pos = GetPositionForBridgeDetector();
        // Draws a rectangle 2 units wide in the XZ plane at detector height, running from Z 0 to Z
        // 20. Unit wire cubes, raised 0.5, go at the detector's Z and at Z 20.
        Vector3 arrow_bottom_left = new Vector3(bridge_pos.x - 1, bridge_pos.y, 0);
        Vector3 arrow_top_left = new Vector3(bridge_pos.x - 1, bridge_pos.y, 20);
        Vector3 arrow_bottom_right = new Vector3(bridge_pos.x + 1, bridge_pos.y, 0);
        Vector3 arrow_top_right = new Vector3(bridge_pos.x + 1, bridge_pos.y, 20);
        Gizmos.color = new Color(0.1f, 0, 1, 1.0f);
        Gizmos.DrawLine(arrow_bottom_left, arrow_top_left);
        Gizmos.DrawLine(arrow_bottom_right, arrow_top_right);
        Gizmos.DrawLine(arrow_bottom_left, arrow_bottom_right);
        Gizmos.DrawLine(arrow_top_left, arrow_top_right);

        Vector3 pos = new Vector3(bridge_pos.x, bridge_pos.y + 0.5f, bridge_pos.z);
        Gizmos.DrawWireCube(pos, new Vector3(1, 1, 1));
        Vector3 pos2 = new Vector3(bridge_pos.x, bridge_pos.y + 0.5f, arrow_top_left.z);
        Gizmos.DrawWireCube(pos2, new Vector3(1, 1, 1));
    }
}
