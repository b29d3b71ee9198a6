/*
 * Checks that Clip moves a RangeFloat's value onto the nearer bound: -2 clipped to 0..1 becomes 0,
 * and 5 becomes 1.
 */
using Xunit;

namespace Game.Tests
{
    public class RangeFloatTests
    {
        [Fact]
        public void ClipBringsTheValueIntoRange()
        {
            var below = new RangeFloat(-2f, 0f, 1f);
            below.Clip();
            Assert.Equal(0f, below.Value);
            var above = new RangeFloat(5f, 0f, 1f);
            above.Clip();
            Assert.Equal(1f, above.Value);
        }
    }
}
