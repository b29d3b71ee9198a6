using System;
using UnityEngine;
using A2m.Server;

/// <summary>
/// A class to inherit from to make objects easily paintable by painting objects. The class handles paint collissions by looking for HousingPaint objects
/// on HousingDetectors that inherit from the HousingDetector class and use the HousingDetectorType.HouingPaintManager ResponseKey.
/// HousingPaint objects carry a PaintType in their HousingPaintObject class, and PaintableObjects have a PaintType as well, leaving the PaintType the deciding
/// factor for exactly which objects will be painted by a given paint can and which will not. 
/// 
/// The process for painting is:
/// 
/// 1. Drag a paint can into the room.
/// 2. Move the paint can around, passing and stopping on top of various objects
/// 2a. When a HousingPaint object with a different PaintType than a given PaintableObject moves over the PaintableObject, nothing happens
/// 2b. When a HousingPaint object with the same PaintType as a given PaintableObject moves over the PaintableObject, the PaintableObject is painted with its texture
/// 3. When the user decides on paint that they want, they should drag it off the screen.
/// 3a. When a user drags a HousingPaint object off the screen without dropping it, any PaintableObject that the HousingPaint object was touching gets returned
///     to its unpainted state.
/// 4. When the HousingPaint object passed over or came to a rest on a painted Paintable Object, a call to Paint() with the isPermanent flag set to true is triggered.
/// 5. Any subsequent calls to Paint() with the same HousingPaint will set the PaintedObject's material to the newly-provided HousingPaint.Texture, changing apperance.
/// </summary>
[RequireComponent(typeof(HousingNodeBridge))]
public class PaintableObject : HousingDetector
{
	[MQ]
	public string PaintedObjectName;
	[MQ]
	public HousingPaintDefines.PaintType PaintType;
	public GameObject PaintedObject;

	Material _originalMaterial;

	/// <summary>
	/// Finds the painted object by its global name, so the first scene object with that name is
	/// used.
	/// </summary>
	void BindObject()
	{
		if (String.IsNullOrEmpty(PaintedObjectName))
		{
			Debug.LogError(string.Format("PaintableObject({0}) referenced object is null!", PaintedObjectName), this.gameObject);
			return;
		}

		GameObject go = GameObject.Find(PaintedObjectName);
		if (!go)
		{
			Debug.LogError(string.Format("Referenced PaintableObject({0}) couldn't be found in scene.", PaintedObjectName), this.gameObject);
			return;
		}

		MeshRenderer mr = go.GetComponent<MeshRenderer>();

		if (!mr)
		{
			Debug.LogError(string.Format("Couldn't find a meshRenderer on PaintableObject({0}).", PaintedObjectName), this.gameObject);
			return;
		}
			
		if (mr.materials.Length > 1)
			Debug.LogWarning(String.Format("PaintableObject({0}) has more that 1 material.", PaintedObjectName), this.gameObject);

		PaintedObject = go;
		// Saved so a hover preview can be reverted; mr.material gives a per-renderer instance.
		_originalMaterial = mr.material;
	}

	public void Paint(HousingPaint paint, bool isPermanent)
	{
		// Paint of a different type is ignored, which leaves hovering over unrelated surfaces with
		// no effect.
		if (paint.PaintType != PaintType)
			return;

		if (!PaintedObject)
			BindObject();

		if (PaintedObject)
		{
			// A new material each time means previews never touch the original one; a permanent
			// paint replaces the base that Restore returns to.
			Material mat = new Material(_originalMaterial);
			mat.name = "User_Custom";
			mat.mainTexture = paint.Texture;
			PaintedObject.renderer.material = mat;
			if (isPermanent)
				_originalMaterial = mat;
		}
	}

	public void Restore()
	{
		if (PaintedObject)
		{
			PaintedObject.renderer.material = _originalMaterial;
		}
	}

	public override void OnPlaceObject(HousingObject housingObject)
	{
		base.OnPlaceObject(housingObject);
		HousingPaint paint = housingObject.GetComponent<HousingPaint>();
		if (!paint)
			return;

		Paint(paint, true); // true = final
	}

	public override void OnObjectEnter(HousingObject housingObject)
	{
		base.OnObjectEnter(housingObject);
		HousingPaint paint = housingObject.GetComponent<HousingPaint>();
		if (!paint)
			return;

		Paint(paint, false); // false = hover
	}

	public override void OnObjectLeave(HousingObject housingObject)
	{
		base.OnObjectLeave(housingObject);
		HousingPaint paint = housingObject.GetComponent<HousingPaint>();
		if (!paint)
			return;

		// Leaving reverts to the last permanent paint, not always to the unpainted look.
		Restore();
	}
}
