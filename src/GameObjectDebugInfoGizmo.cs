/*
 * Shows named values as a GUIText label that follows its parent object on screen. Start takes the
 * parent as target and the main camera, adds the GUIText and renders the current fields; each
 * SetField, RemoveField or Clear rebuilds the whole text. Update moves this object each frame to
 * the target's viewport position plus a world-space offset.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameObjectDebugInfoGizmo : MonoBehaviour
{
	Vector3 offset = Vector3.up;
	Transform target = null;
	bool clampToScreen = false;
	float clampBorderSize = 0.05f;
	Camera cam = null;
	GameObject debugObject = null;
	Transform camTransform = null;
	Dictionary<string,string> fields = new Dictionary<string,string>();
	
	GUIText debugText = null;

	public void Start()
	{
		target = transform.parent;
		cam = Camera.main;
		camTransform = cam.transform;
		debugText = gameObject.AddComponent<GUIText>();
		UpdateOutput();
	}
	
	public void Destroy()
	{
        Destroy(debugText);
	}
	
	private void Update()
	{		
		if (clampToScreen)
		{
			Vector3 relativePos = camTransform.InverseTransformPoint(target.position);
			
			// Forcing camera-space depth to at least 1 keeps the point in front of the camera
			// before it is projected.
			relativePos.z = Mathf.Max(relativePos.z, 1.0f);
			
			transform.position = cam.WorldToViewportPoint (camTransform.TransformPoint(relativePos + offset));
			
			// With a border of 0.05 the label's x and y stay between 0.05 and 0.95 of the
			// viewport, so an x of 1.3 becomes 0.95.
			transform.position = new Vector3(Mathf.Clamp(transform.position.x, clampBorderSize, 1.0f-clampBorderSize),
			                                 Mathf.Clamp(transform.position.y, clampBorderSize, 1.0f-clampBorderSize),
			                                 transform.position.z);
		}
		else
		{
			transform.position = cam.WorldToViewportPoint (target.position + offset);
		}
	}
	
	public void SetField(string field, object value)
	{
		// A null value is stored as the text "null", and an existing key is overwritten.
		fields[field] = value != null ? value.ToString() : "null";
		UpdateOutput();
	}
	
	public void RemoveField(string field)
	{
		fields.Remove(field);
		UpdateOutput();
	}
	
	public void Clear()
	{
		fields.Clear();
		UpdateOutput();
	}
	
	void UpdateOutput()
    {
		// Fields set before Start adds the GUIText are kept and shown by the UpdateOutput call in
		// Start.
		if (debugText == null)
			return;
		debugText.text = GenerateOutputString(fields);
    }
    	
	string GenerateOutputString( Dictionary<string,string> fields )
    {
        // The first line is the target's name and world position, followed by one "key: value"
        // line per field in dictionary enumeration order.
        string output = target.name + " " + target.transform.position + "\n";
		
		foreach (KeyValuePair<string, string> field in fields) 
		{
			output += field.Key + ": " + field.Value + "\n";
		}
		
        return output;
    }
}
