/*
 * Orders achievement value objects by SortOrder, highest first. This is the same descending order
 * the category comparers use for their own records.
 */
using System.Collections.Generic;

namespace Achievement.Sorter
{
    class SortValueObjectByCategorySortOrder : IComparer<AchievementValueObject>
    {
        private static SortValueObjectByCategorySortOrder _instance;

        public int Compare(AchievementValueObject a, AchievementValueObject b)
        {
            // Comparing a SortOrder of 7 against 3 gives a negative result, which places 7 first.
            var result = b.SortOrder.CompareTo(a.SortOrder);
            return result;
        }

        public static SortValueObjectByCategorySortOrder GetInstance()
        {
            if (_instance == null)
            {
                _instance = new SortValueObjectByCategorySortOrder();
            }
            return _instance;
        }
    }
}
