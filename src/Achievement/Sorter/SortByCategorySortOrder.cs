/*
 * Orders achievement category types by their sortOrder field, highest first. GetInstance returns a
 * single comparer that it creates on first use.
 */
using System.Collections.Generic;
using Achievement.Categories;

namespace Achievement.Sorter
{
    class SortByCategorySortOrder : IComparer<AchievementCategoryType>
    {
        private static SortByCategorySortOrder _instance;

        public int Compare(AchievementCategoryType a, AchievementCategoryType b)
        {
            // Comparing b to a reverses the usual order, so a category with sortOrder 5 sorts
            // ahead of one with 2.
            var result = b.sortOrder.CompareTo(a.sortOrder);
            return result;
        }

        public static SortByCategorySortOrder GetInstance()
        {
            if (_instance == null)
            {
                _instance = new SortByCategorySortOrder();
            }
            return _instance;
        }
    }
}
