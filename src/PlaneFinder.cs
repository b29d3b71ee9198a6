/*
 * Keeps one root GameObject named after the PlaneFinder type, whose component holds one empty
 * GameObject per entry in LEData.PlaneNames, in the same order. CreatePlanes must run before
 * GetPlane or ActivatePlanes, which look up that root by name on every call.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlaneFinder : MonoBehaviour
{
	public List<string> PlaneNames;
	public List<GameObject> Planes;
	
	void CreateAndReferPlaneGameObjects()
	{
		PlaneNames = new List<string>();
		Planes = new List<GameObject>();
		
		foreach(string name in LEData.PlaneNames)
		{
			PlaneNames.Add(name);
			Planes.Add(new GameObject(name));
		}
	}
	
	public static void CreatePlanes()
	{
		// Without a leading slash, Find can also match a non-root object of this name, which skips
		// creation.
		GameObject finder = GameObject.Find(typeof(PlaneFinder).ToString());
		
		if(finder == null)
		{
			finder = new GameObject(typeof(PlaneFinder).ToString(), 
				new System.Type[]{ typeof(PlaneFinder) });
			
			PlaneFinder planeFinder = finder.GetComponent<PlaneFinder>();
			planeFinder.CreateAndReferPlaneGameObjects();
		}
		
	}
	
	public static GameObject GetPlane(int i)
	{
		// The leading slash limits the search to root objects.
		GameObject finder = GameObject.Find("/" + typeof(PlaneFinder).ToString());
		
		PlaneFinder planeFinder = finder.GetComponent<PlaneFinder>();
		
		return planeFinder.Planes[i];
	}
	
	/// <summary>
	/// Walks the hierarchy depth-first, activating each object that is inactive.
	/// </summary>
	public static void RecursiveActivate(GameObject gobjFrom)
	{
		if(gobjFrom.active == false)
			gobjFrom.active = true;
		
		foreach(Transform child_transform in gobjFrom.transform)
		{
			RecursiveActivate(child_transform.gameObject);
		}
	}
	
	public static void ActivatePlanes()
	{
		for(int i = 0; i < LEData.PlaneNames.Length; i++)
		{
			GameObject plane = GetPlane(i);
			
			// Only an inactive plane is walked; children of an active plane are left unchanged.
			if(plane != null && plane.active == false)
			{
				RecursiveActivate(plane);
			}
		}
	}
}
