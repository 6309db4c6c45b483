using Calritia.Sim;
using Xunit;

namespace Calritia.Tests
{
    public class GeoTests
    {
        [Theory]
        [InlineData(0, 0, 2, 2, 0, 2, 2, 0, true)]    // an X
        [InlineData(2, 2, 0, 0, 2, 0, 0, 2, true)]    // the same X drawn the other way
        [InlineData(0, 0, 2, 0, 0, 1, 2, 1, false)]   // parallel
        [InlineData(0, 0, 1, 1, 3, 0, 0, 3, false)]   // would cross only if extended
        [InlineData(0, 0, 2, 0, 0, 0, 0, 2, false)]   // sharing an end
        [InlineData(0, 0, 2, 0, 1, 0, 3, 0, false)]   // overlapping on one line
        [InlineData(1, 1, 1, 0, 0, 0, 2, 0, false)]   // an end touching the other's middle, from above
        [InlineData(1, -1, 1, 0, 0, 0, 2, 0, false)]  // and from below
        public void SegmentsCrossOnlyInsideBoth(float ax, float ay, float bx, float by,
            float cx, float cy, float dx, float dy, bool cross) =>
            Assert.Equal(cross, Geo.SegmentsCross(new P2(ax, ay), new P2(bx, by), new P2(cx, cy), new P2(dx, dy)));

        [Theory]
        [InlineData(3, 1, false, true, 2, 0)]        // axis first, then the diagonal
        [InlineData(3, 1, true, true, 1, 1)]         // diagonal first, then the axis
        [InlineData(-3, -1, true, true, -1, -1)]
        [InlineData(3, 0.1f, false, false, 0, 0)]    // too near an axis
        [InlineData(3, 3.05f, true, false, 0, 0)]    // too near the diagonal
        public void ElbowBendsOnceOrNotAtAll(float bx, float by, bool diagonalFirst, bool bends, float mx, float my)
        {
            Assert.Equal(bends, Geo.Elbow(new P2(0, 0), new P2(bx, by), diagonalFirst, out var bend));
            Assert.Equal((mx, my), (bend.X, bend.Y));
        }

        [Theory]
        [InlineData(3, 1, 3.4142f)]   // 2 along the axis + one diagonal
        [InlineData(3, 0.1f, 3.0017f)] // straight
        public void RouteLengthFollowsTheBentTrack(float bx, float by, float length) =>
            Assert.Equal(length, Geo.RouteLength(new P2(0, 0), new P2(bx, by)), 3);

        [Fact]
        public void BendsContinueTheArrivingDirection()
        {
            var stops = new[] { new P2(0, 0), new P2(3, 1), new P2(5, 4) };
            Assert.Equal(new[] { false, true }, Geo.Bends(stops, false));
            Assert.Equal(new[] { false, true, false }, Geo.Bends(stops, true));
            Assert.Empty(Geo.Bends(new[] { new P2(0, 0) }, true));
        }
    }
}
