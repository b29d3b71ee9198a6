using System.Collections.Generic;

public abstract class PrefabSelectorsSelectorAbstract : IPrefabSelectorsSelector
{
	protected string _prefabName = string.Empty;
	/// <summary>
	/// Conditions are grouped by type; a group matches if any of its members does.
	/// </summary>
	protected Dictionary<string, List<IPrefabSelectorsCondition>> _conditions = new Dictionary<string, List<IPrefabSelectorsCondition>>();
	
	protected PrefabSelectorsSelectorAbstract() {}	
	protected PrefabSelectorsSelectorAbstract(string prefabName)
	{
		this._prefabName = prefabName;
	}
	
	public void AddCondition(IPrefabSelectorsCondition condition)
	{
		// Conditions of the same type join one OR group instead of replacing each other.
		string type = condition.GetType();
		if (!this._conditions.ContainsKey(type))
		{
			this._conditions.Add(type, new List<IPrefabSelectorsCondition>());
		}
		this._conditions[type].Add(condition);
	}
	
	public abstract bool Matches(object obj);
	
	public string GetPrefabName()
	{
		return this._prefabName;
	}

	/** Determine if any of the conditions are true for the specified object. Multiple conditions will be evaluated as
	 * "or; e.g.  if the object matches any of the conditions then the set will return true.
	 */
	protected static bool EvaluateConditionTypeSet(object obj, List<IPrefabSelectorsCondition> conditions)
	{
		// An empty list returns false.
		foreach (IPrefabSelectorsCondition condition in conditions)
		{
			if (condition.Matches(obj))
			{
				return true;
			}
		}

		return false;
	}
	
}
