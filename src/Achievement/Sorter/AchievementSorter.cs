/*
 * Sorts achievement lists in place by passing a shared comparer instance to List.Sort. SortList
 * picks the comparer from a SortTypes value. The other three methods each apply one fixed category
 * or designer ordering. List.Sort is not stable, so items the comparer treats as equal may change
 * their relative order.
 */
using System.Collections.Generic;
using Achievement.Categories;
using Achievement.StaticData;


namespace Achievement.Sorter
{
	public class AchievementSorter
	{
		public static void SortList(ref List<AchievementValueObject> valueObjects, SortTypes sortType)
		{
			// A SortTypes value with no matching case falls through the switch and leaves the list
			// in its existing order.
			switch (sortType)
			{
				case SortTypes.PROGRESS:
				{
					valueObjects.Sort(SortByProgress.GetInstance());
					break;
				}
				case SortTypes.ALPHA_ASC:
				{
					valueObjects.Sort(SortByAlphaAscending.GetInstance());
					break;
				}
				case SortTypes.ALPHA_DESC:
				{
					valueObjects.Sort(SortByAlphaDescending.GetInstance());
					break;
				}
				case SortTypes.POINTS:
				{
					valueObjects.Sort(SortByPoints.GetInstance());
					break;
				}
				case SortTypes.COMPLETED:
				{
					valueObjects.Sort(SortByCompleted.GetInstance());
					break;
				}
				case SortTypes.CUSTOM_SORT_ORDER:
				{
					valueObjects.Sort(SortBySortOrder.GetInstance());
					break;
				}
			}
		}

		public static void SortCategoryList(ref List<AchievementCategoryType> categoryType)
		{
			categoryType.Sort(SortByCategorySortOrder.GetInstance());
		}

		public static void SortAchievementStaticDataByDesignerSort(ref List<AchievementStaticData> staticData)
		{
			staticData.Sort(SortStaticDataByCategorySortOrder.GetInstance());
		}

		public static void SortAchievementByDesignerSort(ref List<AchievementValueObject> valueObjects)
		{
			valueObjects.Sort(SortValueObjectByCategorySortOrder.GetInstance());
		}
	}
}
