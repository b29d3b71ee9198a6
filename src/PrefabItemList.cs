using System.Collections.Generic;

// The prefabs a user may place in the level editor, by prefab name.
public class PrefabItemList : Dictionary<string, PrefabInfo>
{
	public PrefabInfo Get(string prefabName)
	{
		PrefabInfo prefab;
		return TryGetValue(prefabName, out prefab) ? prefab : null;
	}
}
