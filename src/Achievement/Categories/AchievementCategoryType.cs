namespace Achievement.Categories
{
	// One achievement category of the static JSON; field names are the JSON keys.
	public class AchievementCategoryType
	{
		public int id;
		public string title = string.Empty;
		public string iconName = string.Empty;
		public int sortOrder;
	}
}
