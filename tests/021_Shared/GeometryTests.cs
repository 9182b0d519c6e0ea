/*
 * Tests the geometry of Shared: rectangles in layout orientation, where top is the larger y, and
 * in pixel orientation, where top is the smaller y. It also covers point-in-polygon and signed
 * areas with holes, and distances on the sphere from coordinates in millionths of a degree.
 * Further tests check a pair type used as a dictionary key, the round trip of a map transformation
 * and the mapping of layout to pixels. The last two tests check that Delaunay triangles index the
 * caller's points.
 */
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Shared
{
    /// <summary>
    /// The rectangle, polygon and distance rules that layout editing, redraw clipping, selection,
    /// areas, circles and zones rest on.
    /// </summary>
    public class GeometryTests
    {
        [Fact]
        public void LayoutRectangles_IntersectContainAndCombine_WithTopAboveBottom()
        {
            // The arguments are left, top, right and bottom; in the L methods top is the larger y.
            RECTANGLE a = new RECTANGLE(0, 100, 100, 0);
            RECTANGLE b = new RECTANGLE(50, 150, 150, 50);
            Assert.True(a.OverlapsL(b));
            Assert.Equal(new RECTANGLE(50, 100, 100, 50), a.IntersectL(b));
            // Left 101 lies past a's right edge at 100, so the two do not overlap.
            Assert.False(a.OverlapsL(new RECTANGLE(101, 100, 200, 0)));
            Assert.True(a.IsRectInsideL(new RECTANGLE(10, 90, 90, 10)));
            Assert.False(a.IsRectInsideL(b));
            // Edges count as inside: (100,0) is a's lower right corner.
            Assert.True(a.IsPointInsideL(new Point(100, 0)));

            // Callers start from an inverted box so that the first CombineL/AddL takes over.
            RECTANGLE box = new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);
            // Combining the inverted box with a gives (0,100,100,0); adding (-20,300) lowers left
            // to -20 and raises top to 300.
            box = box.CombineL(a).AddL(new Point(-20, 300));
            Assert.Equal(new RECTANGLE(-20, 300, 100, 0), box);
            Assert.True(box.IsValidLAndLargerThanZero());
            // Width is right minus left: 100 - (-20) = 120.
            Assert.Equal(120, box.AbsWidth);

            RectF f = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
            // A box built from infinities contains no point until one is added.
            Assert.False(f.ContainsL(new PointF(0, 0)));
            f = f.AddL(new PointF(1, 2)).AddL(new PointF(-3, 5));
            Assert.Equal(new RectF(-3f, 5f, 1f, 2f), f);
            Assert.True(f.ContainsL(new RectF(-2f, 4f, 0f, 3f)));
        }

        [Fact]
        public void PixelRectangles_GrowDownward()
        {
            // In pixel orientation top 0 is the smaller y, so y 40 lies inside by the P rules but
            // not by the L rules, which need top ≥ y ≥ bottom.
            RECTANGLE p = new RECTANGLE(0, 0, 99, 49);
            Assert.True(p.IsPointInsideP(new Point(10, 40)));
            Assert.False(p.IsPointInsideL(new Point(10, 40)));
            // CombineP takes the smaller left and top and the larger right and bottom: right
            // becomes 120 and bottom stays 49.
            Assert.Equal(new RECTANGLE(0, 0, 120, 49), p.CombineP(new RECTANGLE(20, 10, 120, 20)));
            p.StretchP(new Size(3, 3));
            // Stretching by 3 moves each side out, to (-3,-3,102,52), and as a Rectangle that is
            // 105 wide and 55 high.
            Assert.Equal(new Rectangle(-3, -3, 105, 55), p.RectangleP);
        }

        [Fact]
        public void PointInPolygon_CountsHolesAsOutside()
        {
            Point[] outer = { new Point(0, 0), new Point(100, 0), new Point(100, 100), new Point(0, 100) };
            Point[] hole = { new Point(40, 40), new Point(40, 60), new Point(60, 60), new Point(60, 40) };
            Assert.True(GeometryTools.PointInPolygon(new Point(10, 10), outer));
            Assert.False(GeometryTools.PointInPolygon(new Point(150, 10), outer));
            // (50,50) falls in the hole and counts as outside; (10,50) is in the outer ring clear
            // of the hole and counts as inside.
            Assert.False(GeometryTools.PointInPolygon(new Point(50, 50), new[] { outer, hole }));
            Assert.True(GeometryTools.PointInPolygon(new Point(10, 50), new[] { outer, hole }));
        }

        [Fact]
        public void PolygonArea_IsSignedByOrientation_AndSubtractsHoles()
        {
            Point[] ccw = { new Point(0, 0), new Point(10, 0), new Point(10, 10), new Point(0, 10) };
            Point[] cw = { new Point(0, 0), new Point(0, 10), new Point(10, 10), new Point(10, 0) };
            // With y upward, counterclockwise gives +100 and clockwise gives -100 for the same 10
            // by 10 square.
            Assert.Equal(100.0, GeometryTools.PolygonArea(ccw));
            Assert.Equal(-100.0, GeometryTools.PolygonArea(cw));
            Assert.True(GeometryTools.RunsClockwise(cw));
            Assert.Equal(new Point(5, 5), GeometryTools.PolygonCentroid(ccw));

            PointF[] outer = { new PointF(0, 0), new PointF(10, 0), new PointF(10, 10), new PointF(0, 10) };
            PointF[] hole = { new PointF(2, 2), new PointF(4, 2), new PointF(4, 4), new PointF(2, 4) };
            RectF[] boxes = { new RectF(0f, 10f, 10f, 0f), new RectF(2f, 4f, 4f, 2f) };
            bool[] holes;
            // The outer ring's 100 less the hole's 2 by 2 = 4 gives 96; the out array marks the
            // second ring as the hole.
            Assert.Equal(96.0, GeometryTools.PolygonArea(new[] { outer, hole }, boxes, out holes), 6);
            Assert.Equal(new[] { false, true }, holes);
        }

        [Fact]
        public void GeoDistance_MeasuresKilometresOnTheSphere()
        {
            // One degree of latitude on a sphere of radius 6378.137 km.
            Assert.Equal(111.32, GeometryTools.GeoDistance(new Point(8000000, 50000000), new Point(8000000, 51000000)), 2);
            // Berlin - Munich, about 504 km.
            float d = GeometryTools.GeoDistance(new Point(13404954, 52520008), new Point(11581981, 48135125));
            Assert.InRange(d, 500f, 510f);
            // Two equal points give exactly zero.
            Assert.Equal(0f, GeometryTools.GeoDistance(new Point(1, 2), new Point(1, 2)));
        }

        [Fact]
        public void PairOf_IsADictionaryKeyByValue()
        {
            var seen = new Dictionary<PairOf<int>, string>();
            seen[new PairOf<int>(3, 7)] = "edge";
            Assert.True(seen.ContainsKey(new PairOf<int>(3, 7)));
            // Order counts: (7,3) is a different key from (3,7).
            Assert.False(seen.ContainsKey(new PairOf<int>(7, 3)));
            PairOf<int> p = new PairOf<int>(1, 2);
            // Index 1 is the second element.
            p[1] = 5;
            Assert.Equal(5, p[1]);
        }

        [Fact]
        public void Transformation_BackwardUndoesForward_WithRotationAndTilt()
        {
            Transformation t = new Transformation(new PointF(-1000f, -2000f), 0.5, 0.5, 0.3, -0.4, 0.7, new PointF(500f, 400f), 2000);
            PointF geo = new PointF(1300f, 1700f);
            PointF view = t.ApplyForward(geo);
            PointF back = t.ApplyBackward(view);
            // The round trip must hold to one decimal place.
            Assert.Equal(geo.X, back.X, 1);
            Assert.Equal(geo.Y, back.Y, 1);

            // Without rotation and tilt only shift and scale remain.
            Transformation flat = new Transformation(new PointF(-100f, -100f), 2, 2, 0, 0, 0, new PointF(10f, 20f), 1);
            // Forward here is (x + shift) * scale + offset: (110 - 100) * 2 + 10 = 30 and (110 -
            // 100) * 2 + 20 = 40.
            Assert.Equal(new PointF(30f, 40f), flat.ApplyForward(new PointF(110f, 110f)));
            // The same rule applies side by side: left 100 becomes 10, top 110 becomes 40, right
            // 110 becomes 30 and bottom 100 becomes 20.
            Assert.Equal(new RectF(10f, 40f, 30f, 20f), flat.ApplyForward(new RectF(100f, 110f, 110f, 100f), true));
        }

        [Fact]
        public void LayoutDisplayContext_MapsLayoutRectanglesToPixelsAndBack()
        {
            // The example of LayoutDisplayContext.Init: layout 200x100 into pixels (0,0,400,400).
            LayoutDisplayContext ldc = new LayoutDisplayContext();
            ldc.Init(new RECTANGLE(0, 0, 400, 400), new Size(200, 100), 1f);
            // At scale 2 the layout fills 400 by 200 pixels and is centred in the 400 high area,
            // 100 above and 100 below; y flips, so layout y 0 lands on pixel y 300.
            Assert.Equal(new Point(0, 300), ldc.ToPixel(new Point(0, 0)));
            RECTANGLE pixel = ldc.ToPixel(new RECTANGLE(0, 100, 200, 0));
            Assert.Equal(new RECTANGLE(0, 100, 400, 300), pixel);
            // ToLayout undoes ToPixel exactly for this rectangle.
            Assert.Equal(new RECTANGLE(0, 100, 200, 0), ldc.ToLayout(pixel));
        }

        [Fact]
        public void DelaunayTriangulation_ReturnsTrianglesIndexingTheCallersPoints()
        {
            Point[] points = { new Point(0, 0), new Point(100, 0), new Point(100, 100), new Point(0, 100) };
            // A square splits into two triangles, and every corner index lies in 0 to 3 of the
            // caller's array.
            Triangle[] triangles = new DelaunayTriangulation().Triangulate(points);
            Assert.Equal(2, triangles.Length);
            foreach (Triangle t in triangles)
                foreach (int i in t.GetPoints())
                    Assert.InRange(i, 0, 3);
        }

        [Fact]
        public void DelaunayTriangulation_PointsAtMinusMaxAndMax_AreTriangulated()
        {
            // (100,-100) and (-100,100) lay on the edges of the enclosing start triangle
            Point[] points = { new Point(100, -100), new Point(50, 50), new Point(-100, 100), new Point(-50, -50) };
            Triangle[] triangles = new DelaunayTriangulation().Triangulate(points);
            // All four points are taken in, again giving two triangles.
            Assert.Equal(2, triangles.Length);
        }
    }
}
