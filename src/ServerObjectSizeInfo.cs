/*
 * A size-info component drawn in magenta that can take its size and offset from the first
 * BoxCollider on its game object.
 */
using UnityEngine;

[AddComponentMenu("PrefabInfos/ServerObjectSizeInfo")]
public class ServerObjectSizeInfo : ObjectSizeInfo, IBoundingBox
{

	// Constructor
	private ServerObjectSizeInfo()
	{
	}

	public override Color GetColor()
	{
		return new Color(1.0f, 0.0f, 1.0f); 
	}
	
    public void SetSizeSameAsBoxCollider()
    {
        Component[] bcList = gameObject.GetComponents(typeof(BoxCollider));
        ObjectSizeInfo sizeInfo = ObjectSizeInfo.GetComponent(gameObject);
        if (bcList.Length > 0 && (sizeInfo != null))
        {
            BoxCollider bc = (BoxCollider)bcList[0];
            // Subtracting half the collider height makes the offset relative to the collider's
            // bottom face rather than its center.
            Vector3 centerOffset = new Vector3(bc.center.x, bc.center.y - bc.size.y / 2, bc.center.z);
            Offset = Vector3.Scale(sizeInfo.NormalizedOffset, bc.size) + centerOffset;
            Size = bc.size;
        }
    }
}
