using System.Collections.Generic;
using System.Linq;
using Achievement.Sorter;
using Achievement.StaticData;
using Xunit;

namespace Game.Tests
{
    // Achievements: the achievement window sorts the player's achievements by the chosen sort type.
    public class AchievementSorterTests
    {
        private static AchievementValueObject Make(string title, int points, int sortOrder, int total, int progress)
        {
            var data = new AchievementStaticData { title = title, points = points, sortOrder = sortOrder, totalForCompletion = total };
            return new AchievementValueObject(data, progress, null);
        }

        [Theory]
        [InlineData(SortTypes.PROGRESS, "D C B A")]          // not started, then started by higher percentage, then completed
        [InlineData(SortTypes.ALPHA_ASC, "A B C D")]
        [InlineData(SortTypes.ALPHA_DESC, "D C B A")]
        [InlineData(SortTypes.POINTS, "D B A C")]
        [InlineData(SortTypes.COMPLETED, "A B C D")]         // completed first, ties by title
        [InlineData(SortTypes.CUSTOM_SORT_ORDER, "D B C A")] // designer order, highest first
        public void SortListOrdersBySortType(SortTypes sortType, string expected)
        {
            var list = new List<AchievementValueObject>
            {
                Make("C", 20, 2, 4, 2),  // started, 50 %
                Make("A", 10, 1, 4, 4),  // completed
                Make("D", 1, 4, 2, 0),   // not started
                Make("B", 5, 3, 10, 3),  // started, 30 %
            };
            AchievementSorter.SortList(ref list, sortType);
            Assert.Equal(expected, string.Join(" ", list.Select(v => v.Title)));
        }
    }
}
