using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Interfaces
{
    /// <summary>
    /// CreateExactBoundingBox bounds the great-circle path between two points: only points on
    /// opposite (antipodal) meridians are joined over a pole.
    /// </summary>
    public class BoundingBoxMeridianTests
    {
        // 30 degrees east and 30 degrees west at 45 degrees north: the path peaks at longitude 0,
        // atan(tan 45 / cos 30) = 49.1066 degrees north, not at the pole.
        [Fact]
        public void ExactBox_OfMirrorLongitudes_PeaksBelowThePole()
        {
            BoundingBox box = BoundingBox.CreateExactBoundingBox(new Point(30000000, 45000000), new Point(-30000000, 45000000));
            Assert.InRange(box.North, 49106000, 49107200);
            Assert.Equal(45000000, box.South);

            // the same south of the equator: the path dips to 49.1066 degrees south
            box = BoundingBox.CreateExactBoundingBox(new Point(30000000, -45000000), new Point(-30000000, -45000000));
            Assert.InRange(box.South, -49107200, -49106000);
            Assert.Equal(-45000000, box.North);

            // a path that climbs from one end to the other stays within its end latitudes
            box = BoundingBox.CreateExactBoundingBox(new Point(0, 0), new Point(10000000, 10000000));
            Assert.Equal(10000000, box.North);
            Assert.Equal(0, box.South);
        }

        // 30 degrees east and 150 degrees west lie on opposite meridians: the path at 45 degrees
        // north runs over the North Pole, and its south bound stays at 45 degrees.
        [Fact]
        public void ExactBox_OfAntipodalMeridians_RunsOverTheNearerPole()
        {
            BoundingBox box = BoundingBox.CreateExactBoundingBox(new Point(30000000, 45000000), new Point(-150000000, 45000000));
            Assert.Equal(90000000, box.North);
            Assert.Equal(45000000, box.South);

            box = BoundingBox.CreateExactBoundingBox(new Point(30000000, -45000000), new Point(-150000000, -40000000));
            Assert.Equal(-90000000, box.South);
            Assert.Equal(-40000000, box.North);
        }
    }
}
