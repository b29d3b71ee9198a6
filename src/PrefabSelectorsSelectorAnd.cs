using System.Collections.Generic;

/**
 * A prefab will be returned if the condition and statements here are met.
 */
public class PrefabSelectorsSelectorAnd : PrefabSelectorsSelectorAbstract
{
	public PrefabSelectorsSelectorAnd(string prefabName): base(prefabName)
	{}

	/**
	 * Check whether the object matches all of the conditions.
	 */
	public override bool Matches(object obj)
	{
		// Groups combine with AND and members within a group with OR; a selector with no
		// conditions matches everything.
		foreach (List<IPrefabSelectorsCondition> conditionsInType in this._conditions.Values)
		{
			if (!EvaluateConditionTypeSet(obj, conditionsInType))
			{
				return false;
			}
		}
		return true;
	}
}
