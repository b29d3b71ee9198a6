/// <summary>
/// Matches a level, or a portal's destination level, whose LevelId equals the parsed value;
/// unresolvable objects are logged and fail.
/// </summary>
public class PrefabSelectorsConditionMinigameLimiter : PrefabSelectorsConditionAbstract
{
	public PrefabSelectorsConditionMinigameLimiter(string type, string value)	
	{
		this._type = type;
		this._value = int.Parse(value);
	}

	public override bool Matches(object obj)
	{
		WorldGraphDefines.LevelInfo level = this.GetLevelInfo(obj, true);
		if (level == null)
		{
			return false;
		}
		return this.MatchesTrail(level);
	}
}
