using System.Collections.Generic;
using Achievement.PackagedData;

namespace Achievement.StaticData
{
	// One achievement as the static JSON describes it; field names are the JSON keys.
	public class AchievementStaticData
	{
		public int id;
		public string title = string.Empty;
		public string description = string.Empty;
		public string icon = string.Empty;
		public int points;
		public int categoryId;
		public int sortOrder;
		public int totalForCompletion = 1;
		public List<ConditionData> conditions = new List<ConditionData>();
		public Rewards rewards = new Rewards();
	}

	public class ConditionData
	{
		public int id;
		public string title = string.Empty;
	}
}
