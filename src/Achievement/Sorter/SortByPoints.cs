/*
 * Orders achievement value objects by Points, lowest first. GetInstance creates the one comparer
 * on its first call and reuses it afterwards.
 */
using System.Collections.Generic;
namespace Achievement.Sorter
{
	class SortByPoints : IComparer<AchievementValueObject>
	{
		private static SortByPoints _instance;

		public int Compare(AchievementValueObject a, AchievementValueObject b)
		{
			var result = a.Points.CompareTo(b.Points);
			return result;
		}

		public static SortByPoints GetInstance()
		{
			if (_instance == null)
			{
				_instance = new SortByPoints();
			}
			return _instance;
		}
	}
}
