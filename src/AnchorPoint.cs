/*
 * Snap point for housing objects. When a detected object enters, it is checked for category and
 * size and, if the anchor is free, attached and pinned to the anchor's position and rotation every
 * frame. An attached object and a separate reference count both mark the anchor as occupied, and
 * leaving detaches only the object currently held. The attached item can be turned in 90-degree
 * steps around Y.
 */
using UnityEngine;

[RequireComponent(typeof(HousingNodeBridge))]
public class AnchorPoint : HousingDetector
{
    public HousingObjectDefines.HousingObjectCategory Category;
    [MQ]
	public float AttachedItemOrientationY;
    [MQ]
    public bool AttachedItemCanRotate = true;
    [MQ]
    public bool TestObjectSize = true;
    [MQ]
    public bool TestObjectType = true;
    public HousingObject AttachedObject;
    /// <summary>
    /// Counts holders of this anchor. AttachObject adds one and DetachObject removes one, and any
    /// nonzero count keeps IsFree false even with no object attached.
    /// </summary>
    public int _refCount;

    public bool IsFree()
    {
        return AttachedObject == null && _refCount == 0;
    }

    public virtual bool AcceptsObject(HousingObject housingObject)
    {
        if(!housingObject)
        {
            return false;
        }
            
        if(housingObject.ObjectCategory != Category)
        {
            return false;
        }

	    BoxCollider collider = housingObject.gameObject.GetComponent<BoxCollider>();
	    if(!collider)
        {
            return false;
        }
            
        // Sizes are compared axis by axis in local collider space against the box built by
        // UpdateVisual, so an object that would only fit when turned is rejected.
        if(TestObjectSize)
        {
            // excluding rotation
            if(collider.size.x > _boxCollider.size.x || 
                collider.size.y > _boxCollider.size.y || 
                collider.size.z > _boxCollider.size.z)
            {
                return false;
            }
        }
        
		return true;
    }

    public void IncRef()
    {
        _refCount++;
    }

    public void DecRef()
    {
        if(_refCount == 0)
        {
            Debug.Log(string.Format("Anchor {0}'s ref count is already 0, can't decrement ref count.", this.gameObject.name), this.gameObject);
            return;
        }

        _refCount--;
    }


    public void AttachObject(HousingObject housingObject)
    {
        if(!housingObject)
        {
            return;
        }
            
        if(!AcceptsObject(housingObject))
        {
            return;
        }
            
        if(!IsFree())
        {
            return;
        }

        IncRef();

        AttachedObject = housingObject;
        housingObject.SetAnchor(this);

        UpdateAttachedObject();
   }

    public void DetachObject()
    {
        if(!AttachedObject)
        {
            return;
        }

        AttachedObject.SetAnchor(null);
        AttachedObject = null;
        DecRef();
    }

    public void Update()
    {
        UpdateAttachedObject();
        UpdateVisual();
    }

    private void UpdateAttachedObject()
    {        
        if (AttachedObject)
        {
            AttachedObject.transform.position = transform.position;
			// The anchor's rotation is followed by a local yaw, so an orientation of 90 turns the
			// object a quarter turn about the anchor's up axis.
			AttachedObject.transform.rotation = transform.rotation * Quaternion.Euler(
				new Vector3(0, AttachedItemOrientationY, 0));	
        }
    }

    public override void UpdateVisual()
    {
        if(_boxCollider)
        {
            // Doubles the width and depth and lifts the center by half the height so the box rests
            // on the anchor origin; Size (1, 2, 1) gives a box of (2, 2, 2) centered at (0, 1, 0).
            _boxCollider.size = new Vector3(Size.x * 2, Size.y, Size.z * 2);
            _boxCollider.center = new Vector3(0.0f, Size.y * 0.5f, 0.0f);
        }
    }

	public void RotateAttachedItem(bool rotateLeft)
    {
        if(AttachedItemCanRotate && AttachedObject)
        {
            AttachedItemOrientationY += rotateLeft ? -90 : 90;
            // C# remainder keeps the sign of the left operand, so turning left from 0 gives -90
            // and values stay within -270..270; 270 plus 90 wraps to 0.
            AttachedItemOrientationY = AttachedItemOrientationY % 360;
        }
    }

    public bool AttachedObjectIsAligned()
    {
        return Mathf.Approximately(AttachedItemOrientationY, 0.0f);
    }

    public override void OnObjectEnter(HousingObject housingObject)
    {
        base.OnObjectEnter(housingObject);

        AttachObject(housingObject);
    }

    public override void OnObjectLeave(HousingObject housingObject)
    {
        // don't detach someone else's item
        if (housingObject != AttachedObject)
        {
            return;
        }

        // Objects other than the attached one skip the base handler as well.
        base.OnObjectLeave(housingObject);

        DetachObject();
    }
}
