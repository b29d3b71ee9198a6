/// <summary>
/// Matches a QuestDescription by tribe or by quest ID against an integer parsed in the constructor.
/// The tribe test casts that integer to TribeType, other type strings never match, and a non-quest
/// object throws on the cast.
/// </summary>
public class PrefabSelectorsConditionQuest : PrefabSelectorsConditionAbstract
{
	private const string TYPE_TRIBE = "tribe";
	private const string TYPE_QUEST = "quest";
	
	public PrefabSelectorsConditionQuest(string type, string value)
	{	
		this._type = type;
		this._value = int.Parse(value);
	}

	public override bool Matches(object obj)
	{
		QuestDescription quest = (QuestDescription) obj;
		switch(this._type)
		{
			case TYPE_TRIBE: return this.MatchesTribe(quest);
			case TYPE_QUEST: return this.MatchesQuest(quest);
			default: return false;
		}
	}
	
	private bool MatchesTribe(QuestDescription quest)
	{
		return TribeUtils.getQuestTribe(quest) == (A2m.Server.TribeType) this._value;
	}
	
	private bool MatchesQuest(QuestDescription quest)
	{
		return quest.Id == (int) this._value;
	}
}
