/*
 * Tracks which GameObjects are currently inside this trigger so that other code can ask
 * IsObjectCollidingWith.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("GameObjects/Misc/CollisionZone")]
public class CollisionZone : MonoBehaviour 
{
	private List<GameObject> CollidingObjects = new List<GameObject>();
	
	void OnTriggerEnter( Collider hit )
	{
		// The Contains check keeps each object listed once, even if enter fires again before exit.
		if ( !CollidingObjects.Contains(hit.gameObject) )
		{
			CollidingObjects.Add(hit.gameObject);
		}
	}
	
	void OnTriggerExit( Collider hit )
	{
		if ( CollidingObjects.Contains(hit.gameObject) )
		{
			CollidingObjects.Remove(hit.gameObject);
		}
	}
	
	public bool IsObjectCollidingWith( GameObject CollidingObject )
	{
		return CollidingObjects.Contains(CollidingObject);
	}
}
