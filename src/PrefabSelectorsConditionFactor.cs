/*
 * Turns a target string into a condition object, passing type and value through. The comparison is
 * exact and case-sensitive, "minigame limiter" and "trail" both yield a trail condition, and an
 * unknown target throws ArgumentException.
 */
using System;
using UnityEngine;

public class PrefabSelectorsConditionFactor
{
	public static IPrefabSelectorsCondition GetCondition(string target, string type, string value)
	{
		if (target == "hud")
		{
			return new PrefabSelectorsConditionHud(type, value);
		}
		else if (target == "item")
		{
			return new PrefabSelectorsConditionItem(type, value);
		}
		else if (target == "minigame limiter")
		{
			return new PrefabSelectorsConditionTrail(type, value);
		}
		else if (target == "quest")
		{
			return new PrefabSelectorsConditionQuest(type, value);
		}
		else if (target == "trail")
		{
			return new PrefabSelectorsConditionTrail(type, value);
		}
		else
		{
			throw new System.ArgumentException(string.Format("PrefabSelectorSelector target '{0}' has no known conditions; received condition type '{1}', value '{2}'", target, type, value));
		}
	}
}
