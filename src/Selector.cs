/*
 * Editor helper that moves a list of selected objects by an offset or reparents them under a named
 * plane object. It also sorts objects into categories by their components for filtering. A
 * decoration is any object that matches none of the other categories.
 */
using UnityEngine;
using System.Collections.Generic;

public class Selector : MonoBehaviour
{
	public enum ePlane
	{
		Plane0=0,
		Plane1,
		Unity,
		Decor0,
		Decor1,
		Decor2
	}

	// list of selected objects
	public List<GameObject> SelectedObjects;

	// Behavior
	public ePlane PlaneToMove;
	public Vector3 MoveOffset= new Vector3(0,0,0);


	/// <summary>
	/// The selector itself moves along with the selection, so its gizmo box stays with the objects.
	/// </summary>
	public void MoveSelectedObjectsXYZ()
	{
		gameObject.transform.position += MoveOffset;
		foreach (GameObject go in SelectedObjects) 
		{
			go.transform.position += MoveOffset;
		} 
	}

	/// <summary>
	/// Finds the plane by the enum member's name; for example Decor0 looks up an object named
	/// "Decor0". If no such object exists, nothing is reparented.
	/// </summary>
	public void MoveSelectedObjectsToPlane()
	{
		GameObject go = GameObject.Find( PlaneToMove.ToString() );
		if (go == null)
		{
			Debug.LogError("MoveToPlane(): Plane "+PlaneToMove.ToString()+" does not exist! aborting operation");
			return;
		}
		foreach (GameObject g in SelectedObjects) 
		{
			g.transform.parent = go.transform; 
		} 
	}

	public bool FilterCollectibles = true;
	public bool FilterTerrain = true;
	public bool FilterGamePlay = true;
	public bool FilterEnemies = true;
	public bool FilterDecorations = true;
	
	void OnDrawGizmos() 
	{
		Gizmos.color = new Color (1, 1, 1, 1);
		// Uses localScale as the box size, so the box does not include any parent scale.
		Gizmos.DrawWireCube(gameObject.transform.position, gameObject.transform.localScale);
	}

	bool IsCollectible(GameObject gobj)
	{
		GenericCollectible gc = gobj.GetComponent<GenericCollectible>();
		if (gc != null)  return true;
		return false;
	}
	bool IsEnemy(GameObject gobj)
	{
		EnemyController c = gobj.GetComponent<EnemyController>();
		if (c != null)  return true;
		return false;
	}
	bool IsTerrain(GameObject gobj)
	{
		// Names containing "_FFFF" count as terrain even without the component.
		if (gobj.name.Contains("_FFFF")) return true;
		PrefabMultipleBlocksInfo pmbi = gobj.GetComponent<PrefabMultipleBlocksInfo>();
		if (pmbi != null)  return true;
		return false;
	}
	
	bool IsGamePlay(GameObject gobj)
	{
		// Any DataComponentAccessor or Collider on the object or its children counts as gameplay,
		// which also excludes the object from decorations.
		DataComponentAccessor dca = gobj.GetComponentInChildren<DataComponentAccessor>();
		if (dca != null)  return true;
		
		Collider col = gobj.GetComponentInChildren<Collider>();
		if (col != null) return true;
		
		return false;
	}
	bool IsDecoration(GameObject gobj)
	{
		if (IsGamePlay(gobj))
			return false;
		if (IsCollectible(gobj) )
			return false;
		if (IsTerrain(gobj))
			return false;
		if (IsEnemy(gobj))
			return false;
		return true;
	}
	
	/// <summary>
	/// With every filter on, all objects pass without checks; otherwise an object passes if it
	/// belongs to at least one enabled category.
	/// </summary>
	public bool FilterGameObject(GameObject gobj)
	{
		if (FilterCollectibles && FilterTerrain && FilterGamePlay && FilterEnemies && FilterDecorations)
			return true;
		
		if (FilterCollectibles && IsCollectible(gobj))
		{ 
			return true;
		}
		
		if (FilterEnemies && IsEnemy(gobj))
		{ 
			return true;
		}
		
		
		if (FilterTerrain && IsTerrain(gobj))
		{ 
			return true;
		}
		if (FilterGamePlay && IsGamePlay(gobj))
		{ 
			return true;
		}
		
		if (FilterDecorations && IsDecoration(gobj))
		{ 
			return true;
		}	
		
		return false;
	}
}
