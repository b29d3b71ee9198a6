/*
 * Builds a per-player view of one achievement by copying the static definition's fields, with null
 * texts replaced by empty strings. Each condition's title is paired with whether its id is among
 * the player's completed conditions. GetStatus then compares the stored progress against the
 * completion total.
 */
using System.Collections.Generic;
using Achievement.PackagedData;
using Achievement.StaticData;

// An achievement as one player sees it: the static description merged with that player's progress.
public class AchievementValueObject
{
	// Cast to int to index per-status textures, so the order is fixed.
	public enum AchievementCompletionStatus
	{
		NOT_STARTED = 0,
		STARTED = 1,
		COMPLETED = 2
	}

	public int Id;
	public int CategoryId;
	public string Title = string.Empty;
	public string Description = string.Empty;
	public string Icon = string.Empty;
	public int Points;
	public int SortOrder;
	public int TotalProgress;
	public int TotalForCompletion = 1;
	public List<Condition> Conditions = new List<Condition>();
	public Rewards Rewards = new Rewards();

	public AchievementValueObject(AchievementStaticData staticData, int totalProgress, ICollection<int> completedConditions)
	{
		Id = staticData.id;
		CategoryId = staticData.categoryId;
		Title = staticData.title ?? string.Empty;
		Description = staticData.description ?? string.Empty;
		Icon = staticData.icon ?? string.Empty;
		Points = staticData.points;
		SortOrder = staticData.sortOrder;
		// A total of zero or less becomes 1, so GetStatus always has a positive threshold: with
		// totalForCompletion 0, progress 1 completes and progress 0 stays not started.
		TotalForCompletion = staticData.totalForCompletion > 0 ? staticData.totalForCompletion : 1;
		TotalProgress = totalProgress;
		if (staticData.rewards != null)
		{
			Rewards = staticData.rewards;
		}
		if (staticData.conditions != null)
		{
			foreach (ConditionData condition in staticData.conditions)
			{
				// A null collection of completed conditions leaves every condition incomplete; the
				// conditions keep their static order.
				Conditions.Add(new Condition(condition.title, completedConditions != null && completedConditions.Contains(condition.id)));
			}
		}
	}

	public AchievementCompletionStatus GetStatus()
	{
		// Example with TotalForCompletion 5: progress 0 or below gives NOT_STARTED, 1 to 4 gives
		// STARTED, and 5 or more gives COMPLETED.
		if (TotalProgress >= TotalForCompletion)
		{
			return AchievementCompletionStatus.COMPLETED;
		}
		return TotalProgress > 0 ? AchievementCompletionStatus.STARTED : AchievementCompletionStatus.NOT_STARTED;
	}
}
