/*
 * Holds a level's XML asset and the names of the prefabs it uses, and replaces that list only when
 * a new one differs from it.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelXMLBundle : MonoBehaviour 
{
	private const string _levels_path_in_OOB = @"Z:/DraraRexOOB/Assets/Levels/Levels";
	private const string _levels_path_in_OOB_fallback = @"Z:/DraraRexOOB/Main/Assets/Levels/Levels";

	public static string LevelSourcePathInOOB
	{
		get
		{
			return _levels_path_in_OOB;
		}
	}

	public TextAsset XML;
	public List<string> UsedPrefabs;

	public void Awake()
	{
		Debug.Log("=== LevelXMLBundle awake === ");
	}

	/// <summary>
	/// Compares ignoring order: a different count, or a name in one list missing from the other,
	/// replaces UsedPrefabs with a copy and returns true; otherwise nothing changes and false is
	/// returned. Example: [a, a, b] against [a, b, b] has equal counts and each name appears in
	/// both, so it returns false. UsedPrefabs must be non-null.
	/// </summary>
	public bool SetUsedPrefabsIfDifferent(List<string> prefabNames)
	{
		if(UsedPrefabs.Count != prefabNames.Count)
		{
			UsedPrefabs = new List<string>(prefabNames.ToArray());
			return true;
		}
		foreach(string name in prefabNames)
		{
			if(!UsedPrefabs.Contains(name))
			{
				UsedPrefabs = new List<string>(prefabNames.ToArray());
				return true;
			}
		}
		foreach(string name in UsedPrefabs)
		{
			if(!prefabNames.Contains(name))
			{
				UsedPrefabs = new List<string>(prefabNames.ToArray());
				return true;
			}
		}
		return false;
	}
}
