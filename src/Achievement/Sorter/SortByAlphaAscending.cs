/*
 * Orders achievement value objects by Title in ascending order, for any sort call that takes an
 * IComparer. GetInstance hands out one shared comparer instead of creating new ones.
 */
using System.Collections.Generic;

namespace Achievement.Sorter
{
    class SortByAlphaAscending : IComparer<AchievementValueObject>
    {
        private static SortByAlphaAscending _instance;

        public int Compare(AchievementValueObject a, AchievementValueObject b)
        {
            var result = a.Title.CompareTo(b.Title);
            return result;
        }

        public static SortByAlphaAscending GetInstance()
        {
            if (_instance == null)
            {
                _instance = new SortByAlphaAscending();
            }
            return _instance;
        }
        
    }
}
