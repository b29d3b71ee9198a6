using UnityEngine;
using System;

[AddComponentMenu("PrefabInfos/ObjectSizeInfo")]
public class ObjectSizeInfo : DataComponentAccessor, IBoundingBox 
{
	// scene instance attributes and asset data accessed through MQ members
	// they will be exported to xml serializer - must be public
	[MQConstant]
	public Vector3 Offset; // offset that algins the white "house" with the pivot of the pink box
	[MQConstant]
	public float FloorHeight; // display height of floor relative to below the pink box - default is 0
	[MQ]
	public bool DisableServerCollisionsForInstance;	
	[MQ]
	public bool DisableUnityCollisionsForInstance;	
	
	// non saved attributes - will not be serialized for the xml client
	public bool IgnoreExportedBoundingBox;
	
	[MQConstant]
	// size is the unscaled size - the size saved to data folder. the scale is multiplied by it.
	// to get the scaled size, multiply with gameobject's transform scale.
	public Vector3 Size=new Vector3(1,1,1);
	private Vector3 _originalRotation=new Vector3(0, 180, 0);

	/// <summary>
	/// Offset as a fraction of size per axis; a zero size component gives infinity or NaN.
	/// </summary>
	public Vector3 NormalizedOffset
	{
		get { return new Vector3(Offset.x/Size.x, Offset.y/Size.y, Offset.z/Size.z); }
	}

	public virtual Color GetColor()
	{
		return new Color(1, 1, 1);// these colors will be mixed with the object's texture
	}

	public Vector3 OriginalRotation // <-returns a single scenery prefab's rotation when its imported into mq. it will be stored into mq objects.
	{
		get { return _originalRotation; }
		set { _originalRotation = value; }
	}

	/// <summary>
	/// Layers 0, 8 and 11 are left alone; on any other layer the first child renderer is moved onto
	/// this object's layer.
	/// </summary>
	private void Awake () 
	{
		if (gameObject.layer!= 0 && 
		    gameObject.layer!= 8 && 
		    gameObject.layer!= 11)
		{
			var rdr = GetComponentInChildren<Renderer>();
			// Skips a renderer on this same object, whose layer already matches.
			if ( rdr!=null && rdr.gameObject!=gameObject)
			{
				rdr.gameObject.layer=gameObject.layer;
			}
		}
	}
	
	/// <summary>
	/// Deactivates every object holding a collider, this one and children included, not just the
	/// collider component, so its renderers and scripts stop too.
	/// </summary>
	public void OnMQAttributesApplied()
	{
		try 
		{
			if (DisableUnityCollisionsForInstance)
			{
				var Colliders=gameObject.GetComponents<Collider>();
				foreach (var ObjectCollider in Colliders)
				{
					ObjectCollider.gameObject.active=false;
				}

				// GetComponentsInChildren also returns this object's own colliders, so those are
				// visited twice.
				Colliders=gameObject.GetComponentsInChildren<Collider>();
				foreach (var ObjectCollider in Colliders)
				{
					ObjectCollider.gameObject.active=false;
				}
			}
		}
		catch(Exception e)
		{
			// Errors are logged against this object instead of aborting the caller.
			GameFlow.LogError(e.Message, gameObject);
		}
	}
	
	public static void UpdateBoxIfDifferent(Vector3 vsize, Vector3 voffset, float ffloor, GameObject goTo)
	{
		UpdateBoxIfDifferent(vsize, voffset, ffloor, goTo, false);
	}
	
	public static void UpdateBoxIfDifferent(Vector3 vsize, Vector3 voffset, float ffloor, GameObject goTo, bool forceUpdate)
	{
		// Adds the component if missing; the exact-type lookup skips subclasses, so one of those
		// alone counts as missing.
		var osi = ObjectSizeInfo.GetComponent(goTo);
		if (osi==null)
		{
			goTo.AddComponent(typeof(ObjectSizeInfo));
			// Re-fetched with the exact-type lookup so a subclass already on the object is not the
			// one updated.
			osi=ObjectSizeInfo.GetComponent(goTo);
		}
		
		// forceUpdate overrides IgnoreExportedBoundingBox; without it an ignoring instance keeps
		// its own box.
		if (!osi.IgnoreExportedBoundingBox || forceUpdate)
		{
			var vDifSize = osi.Size - vsize;
			var vDifOffset = osi.Offset - voffset;
			var fDiffFloor = Math.Abs(osi.FloorHeight - ffloor);
			var fDifSize = vDifSize.magnitude;
			var fDifOffset = vDifOffset.magnitude;
			// Only writes when some value moved by more than 0.001, so float noise from a round
			// trip leaves the component untouched. Example: size (1,1,1) against (1,1,1.0005)
			// differs by 0.0005 and is kept.
			if (fDifSize > 0.001f || fDifOffset>0.001f || fDiffFloor>0.001f)
			{
				osi.Size = vsize;
				osi.Offset = voffset;
				osi.FloorHeight = ffloor;
			}
		}
	}

	public string GetInfoStr()
	{
		return "size=("+Size.x.ToString()+" , "+Size.y.ToString()+" , "+Size.z.ToString()+") offset= "+Offset.x.ToString()+" , "+Offset.y.ToString()+" , "+Offset.z.ToString()+")";
	}

	/// <summary>
	/// Box runs from x=0 to the scaled width and is centred in z; floorHeight lowers it so y=0 is
	/// the floor. Example: height 2, floorHeight 0.5 spans y from -0.5 to 1.5 before the offset.
	/// </summary>
	public static void GetBoxVertices(ref Vector3[] vertices, Vector3 size, Vector3 scale, Vector3 offset, float floorHeight)
	{
			// the vertices are layed out like this:
			//     2      3
			//     6      7
			// 0      1
			// 4      5
			vertices = new Vector3[8];
			// Offset and size are stored unscaled, so both are multiplied by scale per axis.
			// Example: size (2,1,4) at scale (1,2,0.5) spans 2 by 2 by 2.
			var voffset = new Vector3(offset.x * scale.x, offset.y * scale.y, offset.z * scale.z);
			var vsize = new Vector3(size.x *scale.x, size.y * scale.y, size.z * scale.z);
			// left depth bottom
			vertices[0] = new Vector3(0,  -floorHeight,  -0.5f * vsize.z) - voffset;
			// left depth top
			vertices[1] = new Vector3(0,  -floorHeight , 0.5f * vsize.z) - voffset;
			// left bottom top
			vertices[2] = new Vector3(0,  -floorHeight + 1 * vsize.y,  -0.5f * vsize.z) - voffset;
			// left top top
			vertices[3] = new Vector3(0,  -floorHeight + 1 * vsize.y,  0.5f * vsize.z) - voffset;
			// right depth bottom
			vertices[4] = new Vector3(1 * vsize.x,  -floorHeight,  -0.5f * vsize.z) - voffset;
			// right depth top
			vertices[5] = new Vector3(1 * vsize.x,  -floorHeight , 0.5f * vsize.z) - voffset;
			// right bottom top
			vertices[6] = new Vector3(1 * vsize.x,  -floorHeight + 1 * vsize.y,  -0.5f * vsize.z) - voffset;
			// right top top
			vertices[7] = new Vector3(1 * vsize.x,  -floorHeight + 1 * vsize.y,  0.5f * vsize.z) - voffset;
	}

	public static void GetFloorVertices(ref Vector3[] floorVertices, Vector3 size, Vector3 scale, Vector3 offset)
	{
		var vsize = new Vector3(size.x*scale.x, size.y*scale.y, size.z*scale.z);
		var voffset = new Vector3(offset.x * scale.x, offset.y * scale.y, offset.z * scale.z);
		// the vertices are layed out like this:
		//     3     
		// 0		1
		//     2
		floorVertices = new Vector3[4];
		// left to right, down to up
		floorVertices[0] = new Vector3(0, 0, -0.5f * vsize.z) - voffset;
		floorVertices[1] = new Vector3(0, 0, 0.5f * vsize.z) - voffset;
		floorVertices[2] = new Vector3(1 * vsize.x, 0, -0.5f * vsize.z) - voffset;
		floorVertices[3] = new Vector3(1 * vsize.x, 0, 0.5f * vsize.z) - voffset;
	}

	public static void RotateBoxVertices(ref Vector3[] vertices, Quaternion q)
	{
		for (var i=0;i<vertices.Length;i++)
		{
			vertices[i] = q * vertices[i];
		}
	}

	public static void TranslateBoxVertices(ref Vector3[] vertices, Vector3 vtx)
	{
		for (var i=0;i<vertices.Length;i++)
		{
			vertices[i] = vertices[i] + vtx;
		}
	}

	/// <summary>
	/// Midpoint of vertices 0 and 1, the two bottom corners on the x=0 side, so it expects the box
	/// layout, not the floor layout.
	/// </summary>
	public static Vector3 GetLowerLeftPointOfBox(ref Vector3[] vertices)
	{
		return (vertices[0]+vertices[1])/2;
	}

	/// <summary>
	/// Size, offset, floorHeight and scale are not used here; the vertices already carry them.
	/// </summary>
	static void TransformVertices(ref Vector3[] vertices, Vector3 Size, Vector3 offset, float floorHeight, Vector3 position, Quaternion rotation, Vector3 originalRotation, Vector3 scale)
	{
		var qOrig = Quaternion.Euler(originalRotation.x, originalRotation.y, originalRotation.z);
		var qOrigInv = Quaternion.Inverse(qOrig); // <-original rotation by prefab's importer
		// Undoes the rotation the importer baked in before applying the instance rotation; with
		// the default (0,180,0) the box is first turned back 180 degrees about y.
		var qcombined = rotation * qOrigInv;
		RotateBoxVertices(ref vertices, qcombined);
		// Translation must follow rotation so the box turns about the pivot, not about the world
		// origin.
		var vtranslate = position;
		TranslateBoxVertices(ref vertices, vtranslate);
	}

	public static Vector3[] GetTransformedBox(Vector3 Size, Vector3 offset, float floorHeight, Vector3 position, Quaternion rotation, Vector3 originalRotation, Vector3 scale)
	{
		var vertices = new Vector3[8];
		GetBoxVertices(ref vertices, Size, scale, offset, floorHeight);
		TransformVertices(ref vertices, Size, offset, floorHeight, position, rotation, originalRotation, scale);
		return vertices;
	}

	public static Vector3[] GetTransformedFloor(Vector3 Size, Vector3 offset, float floorHeight, Vector3 position, Quaternion rotation, Vector3 originalRotation, Vector3 scale)
	{
		// Allocates 8 slots, but GetFloorVertices replaces the array with one of 4.
		var floorVerts = new Vector3[8];
		GetFloorVertices(ref floorVerts, Size, scale, offset);
		TransformVertices(ref floorVerts, Size, offset, floorHeight, position, rotation, originalRotation, scale);
		return floorVerts;
	}

	public static void DrawBBox(Color drawingColor, Vector3 Size, Vector3 offset, float floorHeight, Vector3 position, Quaternion rotation, Vector3 originalRotation, Vector3 scale)
	{
		var vertices = GetTransformedBox(Size, offset, floorHeight, position, rotation, originalRotation, scale);
		var floorVerts = GetTransformedFloor(Size, offset, floorHeight, position, rotation, originalRotation, scale);
		// big pivot box:
		Gizmos.color = drawingColor;
		Gizmos.DrawLine(vertices[0], vertices[1]);
		Gizmos.DrawLine(vertices[1], vertices[3]);
		Gizmos.DrawLine(vertices[2], vertices[3]);
		Gizmos.DrawLine(vertices[2], vertices[0]);

		Gizmos.DrawLine(vertices[4], vertices[5]);
		Gizmos.DrawLine(vertices[5], vertices[7]);
		Gizmos.DrawLine(vertices[6], vertices[7]);
		Gizmos.DrawLine(vertices[6], vertices[4]);

		Gizmos.DrawLine(vertices[0], vertices[4]);
		Gizmos.DrawLine(vertices[1], vertices[5]);
		Gizmos.DrawLine(vertices[2], vertices[6]);
		Gizmos.DrawLine(vertices[3], vertices[7]);

		// floor height
		Gizmos.color = new Color(1, 0, 0);
		Gizmos.DrawLine(floorVerts[0], floorVerts[2]);
		Gizmos.DrawLine(floorVerts[1], floorVerts[3]);
		Gizmos.DrawLine(floorVerts[2], floorVerts[3]);
		Gizmos.DrawLine(floorVerts[0], floorVerts[1]);

		// object position
		Gizmos.color = new Color(1, 0, 0);
		// Sphere radii come from unscaled Size.z, so they ignore the object's scale.
		Gizmos.DrawSphere(position, Size.z / 24);

		var lowerLeftPos = GetLowerLeftPointOfBox(ref vertices);
		Gizmos.color = new Color(1, 1, 1);
		Gizmos.DrawSphere(lowerLeftPos, Size.z / 42);

	}

	public static ObjectSizeInfo GetComponent(GameObject gobj)
	{
		var components = gobj.GetComponents<ObjectSizeInfo>();
		foreach(var comp in components)
		{
			// Exact type match skips subclasses of ObjectSizeInfo on the same object; returns null
			// when only subclasses exist.
			if (comp.GetType()==typeof(ObjectSizeInfo))
			{
				return ((ObjectSizeInfo)comp);
			}
		}
		return null; // not found
	}
}
