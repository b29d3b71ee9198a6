/*
 * Adds to the moving-object base a platform centre: the box collider's centre rotated by the local
 * rotation and added to the position, with no scale applied.
 */
using UnityEngine;

public abstract class PlatformController : MovingObjectController {
	
#region Rectangular Platform handling
	// Calculate platform center position
	public Vector3 GetPlatformCenter()
	{
		return transform.position + transform.localRotation * _boxCollider.center;
	}
#endregion
}
