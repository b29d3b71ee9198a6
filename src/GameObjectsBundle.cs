/*
 * Named list of game objects kept as a component; one object can carry several bundles, told apart
 * by GameObjectListName.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameObjectsBundle : MonoBehaviour 
{
	public string GameObjectListName;
	public List<GameObject> GameObjectList;

	/// <summary>
	/// Creates the list on first use, so a bundle with no list can still take objects.
	/// </summary>
	public void AddGameObject (GameObject go)
	{
		if(GameObjectList == null)
		{
			GameObjectList = new List<GameObject>();
		}
		GameObjectList.Add(go);
	}

	/// <summary>
	/// Returns the first bundle on gobj with this name, or null when none matches.
	/// </summary>
	public static GameObjectsBundle GetGameObjectsBundle(string name, GameObject gobj)
	{
		var ggbs = gobj.GetComponents<GameObjectsBundle>();
		foreach(var ggb in ggbs)
		{
			if(ggb.GameObjectListName == name)
				return ggb;
		}
		return null;
	}
}
