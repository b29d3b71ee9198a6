/*
 * Base for selector conditions: subclasses store a type string and a parsed value, and shared
 * helpers turn the tested object into level info and compare level IDs.
 */
using UnityEngine;

public abstract class PrefabSelectorsConditionAbstract : IPrefabSelectorsCondition
{
	protected string _type = string.Empty;
	protected object _value;
	
	protected PrefabSelectorsConditionAbstract()
	{}	

	public string GetType()
	{
		return this._type;
	}

	public abstract bool Matches(object obj);

	/// <summary>
	/// A LevelInfo is returned as is, and a PortalInfos is resolved through the world graph to its
	/// destination level; anything else gives null.
	/// </summary>
	protected WorldGraphDefines.LevelInfo GetLevelInfo(object obj, bool logError = true)
	{
		if (obj is WorldGraphDefines.LevelInfo)
		{
			return (WorldGraphDefines.LevelInfo) obj;
		}
		else if (obj is A2m.Server.PortalInfos)
		{
			return GameFlow.WorldGraph.GetDestinationInfoLevel((A2m.Server.PortalInfos) obj);
		}

		if (logError)
		{
			Debug.LogError("PrefabSelectorsCondition: could not get level info from unknown object instance: " + obj);
		}
		return null;
	}

	protected bool MatchesTrail(WorldGraphDefines.LevelInfo level)
	{
		Debug.Log(string.Format("MatchesTrail: ({1}) {0} ?= {2}", level.LevelId, level.Name, (int) _value));
		// Needs _value to hold a boxed int, or the cast throws.
		return level.LevelId == (int) _value;
	}
}
