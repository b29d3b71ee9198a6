using UnityEngine;

public class PrefabSelectorsConditionTrail : PrefabSelectorsConditionAbstract
{
	private const string TYPE_TRIBE = "tribe";
	private const string TYPE_TRAIL = "trail";
	
	public PrefabSelectorsConditionTrail(string type, string value)
	{
		this._type = type;
		this._value = int.Parse(value);
	}


	/** Determine if the provided object is one of the following:
	 * - WorldGraphDefines.LevelInfo;
	 * - A2m.Server.PortalInfos
	 * For the first, the tribe and trail will be used; for the second they will be looked up in the world graph.
	 */
	public override bool Matches(object obj)
	{
		// A null level, from an object that cannot be resolved, makes every type fail to match.
		WorldGraphDefines.LevelInfo level = this.GetLevelInfo(obj);
		if (level == null)
		{
			return false;
		}

		switch (this._type)
		{
			case TYPE_TRIBE: return this.MatchesTribe(level);
			case TYPE_TRAIL: return this.MatchesTrail(level);
			default: return false;
		}
	}

	private bool MatchesTribe(WorldGraphDefines.LevelInfo level)
	{
		Debug.Log(string.Format("MatchesTribe: {0} ?= {1}", TribeUtils.getLevelTribe(level), (A2m.Server.TribeType)this._value));
		return TribeUtils.getLevelTribe(level) == (A2m.Server.TribeType) this._value;
	}

}
