/*
 * Orders achievement value objects by Title from last to first by swapping the arguments to
 * CompareTo. GetInstance creates one comparer lazily and returns it on every later call.
 */
using System.Collections.Generic;

namespace Achievement.Sorter
{
    class SortByAlphaDescending : IComparer<AchievementValueObject>
    {
        private static SortByAlphaDescending _instance;

        public int Compare(AchievementValueObject a, AchievementValueObject b)
        {
            var result = b.Title.CompareTo(a.Title);
            return result;
        }

        public static SortByAlphaDescending GetInstance()
        {
            if (_instance == null)
            {
                _instance = new SortByAlphaDescending();
            }
            return _instance;
        }
        
    }
}
