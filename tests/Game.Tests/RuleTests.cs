using System;
using Xunit;

namespace Game.Tests
{
    // Small rules that jobs rest on: the launcher's and options' quality names, the countdown texts.
    public class RuleTests
    {
        [Theory]
        [InlineData("Fastest", 0)]
        [InlineData("BEAUTIFUL", 4)]
        [InlineData("Auto", 3)]   // unknown names (the launcher's "Auto") fall back to the default, Good
        public void QualityNameGivesItsLevel(string name, int level)
        {
            Assert.Equal(level, GameFlow.GetQualityLevel(name));
        }

        [Theory]
        [InlineData(5, "Fantastic")]
        [InlineData(7, "Good")]
        public void QualityLevelGivesItsName(int level, string name)
        {
            Assert.Equal(name, GameFlow.GetQualityLevel(level));
        }

        [Fact]
        public void SecondsToHoursFormatDoesNotWrapHours()
        {
            Assert.Equal("26:02:05", TimeUtils.ToHoursFormat(93725));
        }

        [Fact]
        public void TimeSpanToHoursFormatDropsDaysAndNegatives()
        {
            Assert.Equal("02:03:04", TimeUtils.ToHoursFormat(new TimeSpan(1, 2, 3, 4)));
            Assert.Equal("00:00:00", TimeUtils.ToHoursFormat(TimeSpan.FromMinutes(-5)));
        }
    }
}
