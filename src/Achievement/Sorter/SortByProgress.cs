/*
 * Orders achievement value objects by a chain of keys, and each key is checked only when all
 * earlier keys tie: status ascending, then completion percentage descending, then points, then
 * sort order, then title.
 */
using System.Collections.Generic;
namespace Achievement.Sorter
{
	class SortByProgress : IComparer<AchievementValueObject>
	{
		private static SortByProgress _instance;

		public int Compare(AchievementValueObject a, AchievementValueObject b)
		{
			var result = a.GetStatus().CompareTo(b.GetStatus());
			if (result == 0)
			{
				// Progress is scaled to a percentage so items with different totals can be
				// compared. For example, 3 of 4 gives 75 and 30 of 50 gives 60, so the 75 item
				// sorts first.
				var aPercentage = a.TotalProgress * 100 / a.TotalForCompletion;
				var bPercentage = b.TotalProgress * 100 / b.TotalForCompletion;
				result = bPercentage.CompareTo(aPercentage);
			}
			if (result == 0)
			{
				result = a.Points.CompareTo(b.Points);
			}
			if (result == 0)
			{
				result = a.SortOrder.CompareTo(b.SortOrder);
			}
			if (result == 0)
			{
				result = a.Title.CompareTo(b.Title);
			}
			return result;
		}

		public static SortByProgress GetInstance()
		{
			if (_instance == null)
			{
				_instance = new SortByProgress();
			}
			return _instance;
		}
	}
}
