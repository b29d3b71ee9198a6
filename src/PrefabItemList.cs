using System.Collections.Generic;

// The prefabs a level-editor user may place, by prefab name.
public class PrefabItemList
{
	private Dictionary<string, PrefabInfo> _prefabs = new Dictionary<string, PrefabInfo>();

	public PrefabItemList(IEnumerable<PrefabInfo> prefabs)
	{
		foreach (PrefabInfo prefab in prefabs)
		{
			_prefabs[prefab.Name] = prefab;
		}
	}

	// Null when the prefab is not in the list.
	public PrefabInfo Get(string prefabName)
	{
		PrefabInfo prefab;
		return prefabName != null && _prefabs.TryGetValue(prefabName, out prefab) ? prefab : null;
	}
}
