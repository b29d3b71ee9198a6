/*
 * Orders achievement value objects by SortOrder, largest first, because b is compared to a.
 * GetInstance returns one shared comparer that it creates lazily.
 */
using System.Collections.Generic;

namespace Achievement.Sorter
{
	class SortBySortOrder : IComparer<AchievementValueObject>
	{
		private static SortBySortOrder _instance;

		public int Compare(AchievementValueObject a, AchievementValueObject b)
		{
			var result = b.SortOrder.CompareTo(a.SortOrder);
			return result;
		}

		public static SortBySortOrder GetInstance()
		{
			if (_instance == null)
			{
				_instance = new SortBySortOrder();
			}
			return _instance;
		}
	}
}
