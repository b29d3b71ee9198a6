using System.Collections.Generic;
using Achievement.StaticData;

// Merges the static achievement list with a character's progress. The data of the character last
// fetched is what the achievement windows show; the local player's data is also kept apart for
// the progress notifications.
public class AchievementProxy
{
	private Dictionary<int, AchievementCharacterJson.CharacterAchievement> _shownData = new Dictionary<int, AchievementCharacterJson.CharacterAchievement>();
	private Dictionary<int, AchievementCharacterJson.CharacterAchievement> _localPlayerData = new Dictionary<int, AchievementCharacterJson.CharacterAchievement>();
	private List<AchievementValueObject> _allAchievements;

	public bool IsDataForLocalPlayer { get; set; }

	public int DeltaOfLocalPlayerCompletedAchs { get; set; }

	public void SetCharacterData(List<AchievementCharacterJson.CharacterAchievement> achievements, bool isLocalPlayer)
	{
		Dictionary<int, AchievementCharacterJson.CharacterAchievement> data = new Dictionary<int, AchievementCharacterJson.CharacterAchievement>();
		if (achievements != null)
		{
			foreach (AchievementCharacterJson.CharacterAchievement achievement in achievements)
			{
				data[achievement.id] = achievement;
			}
		}
		_shownData = data;
		if (isLocalPlayer)
		{
			_localPlayerData = data;
		}
		_allAchievements = null;
	}

	// Points of the completed achievements of the character shown.
	public int GetHeroScore()
	{
		int score = 0;
		foreach (AchievementValueObject achievement in BatchGetAllAchievementData(int.MaxValue, true))
		{
			if (achievement.GetStatus() == AchievementValueObject.AchievementCompletionStatus.COMPLETED)
			{
				score += achievement.Points;
			}
		}
		return score;
	}

	// With no character data given, the local player's progress is merged in.
	public AchievementValueObject MergeStaticDataWithCharacterData(AchievementStaticData staticData, AchievementCharacterJson.CharacterAchievement characterData = null)
	{
		if (characterData == null)
		{
			_localPlayerData.TryGetValue(staticData.id, out characterData);
		}
		return Merge(staticData, characterData);
	}

	// The first count achievements of the static list, merged with the shown character's data.
	// A reset rebuilds the list; otherwise the list built before is returned.
	public List<AchievementValueObject> BatchGetAllAchievementData(int count, bool reset)
	{
		if (reset || _allAchievements == null)
		{
			_allAchievements = new List<AchievementValueObject>();
			foreach (AchievementStaticData staticData in GameFlow.AchievementStaticJson.GetAllStaticData())
			{
				if (_allAchievements.Count >= count)
				{
					break;
				}
				_allAchievements.Add(MergeShown(staticData));
			}
		}
		return new List<AchievementValueObject>(_allAchievements);
	}

	public List<AchievementValueObject> GetAchivementDataForCategory(int categoryId)
	{
		List<AchievementValueObject> result = new List<AchievementValueObject>();
		foreach (AchievementStaticData staticData in GameFlow.AchievementStaticJson.GetAllStaticData())
		{
			if (staticData.categoryId == categoryId)
			{
				result.Add(MergeShown(staticData));
			}
		}
		return result;
	}

	private AchievementValueObject MergeShown(AchievementStaticData staticData)
	{
		AchievementCharacterJson.CharacterAchievement characterData;
		_shownData.TryGetValue(staticData.id, out characterData);
		return Merge(staticData, characterData);
	}

	private static AchievementValueObject Merge(AchievementStaticData staticData, AchievementCharacterJson.CharacterAchievement characterData)
	{
		return characterData == null
			? new AchievementValueObject(staticData, 0, null)
			: new AchievementValueObject(staticData, characterData.progress, characterData.completedConditions);
	}
}
