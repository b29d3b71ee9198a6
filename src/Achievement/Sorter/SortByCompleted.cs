/*
 * Orders achievement value objects by GetStatus in descending order and breaks ties by Title in
 * ascending order, through one shared comparer.
 */
using System.Collections.Generic;
namespace Achievement.Sorter
{
	class SortByCompleted : IComparer<AchievementValueObject>
	{
		private static SortByCompleted _instance;

		public int Compare(AchievementValueObject a, AchievementValueObject b)
		{
			var result = b.GetStatus().CompareTo(a.GetStatus());
			// When statuses are equal, the title decides, so tied items still get a fixed order.
			if (result == 0)
			{
				result = a.Title.CompareTo(b.Title);
			}
			return result;
		}

		public static SortByCompleted GetInstance()
		{
			if (_instance == null)
			{
				_instance = new SortByCompleted();
			}
			return _instance;
		}
	}
}
