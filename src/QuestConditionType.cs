// The kind of condition that unlocks a quest, as the quest catalogue numbers it.
public enum QuestConditionType
{
	PlayerLevel = 1,
	ConditionUnknown = 6
}
