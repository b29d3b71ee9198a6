/*
 * Orders achievement static data records by their sortOrder field, highest first, because the
 * comparison runs from b to a.
 */
using System.Collections.Generic;
using Achievement.StaticData;

namespace Achievement.Sorter
{
    class SortStaticDataByCategorySortOrder : IComparer<AchievementStaticData>
    {
        private static SortStaticDataByCategorySortOrder _instance;

        public int Compare(AchievementStaticData a, AchievementStaticData b)
        {
            var result = b.sortOrder.CompareTo(a.sortOrder);
            return result;
        }

        public static SortStaticDataByCategorySortOrder GetInstance()
        {
            // The comparer is created on the first call, and the same instance is returned on each
            // later call.
            if (_instance == null)
            {
                _instance = new SortStaticDataByCategorySortOrder();
            }
            return _instance;
        }
    }
}
