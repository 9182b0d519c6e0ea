using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Projections
{
    /// <summary>
    /// Creates every projection of Directory.List the way the projection dialog does (the
    /// factory's default parameters) and reads its code back the way Backend does (the factory
    /// whose ProjectionType equals the first ushort of the code).
    /// </summary>
    public class ProjectionTests
    {
        static IProjection CreateWithDefaults(IProjectionFactory f)
        {
            int[] args = new int[f.ParamCount];
            for (int i = 0; i < args.Length; i++)
                args[i] = f.GetParamDefaultValue(i);
            return f.CreateProjection(args);
        }

        static unsafe IProjection CreateFromCode(byte[] code)
        {
            fixed (byte* p = code)
                foreach (IProjectionFactory f in Directory.List)
                    if (*(ushort*)p == f.ProjectionType)
                        return f.CreateProjection(p);
            return null;
        }

        [Fact]
        public void EveryFactory_CreatesAProjectionWhoseCodeReadsBackToTheSameProjection()
        {
            IProjectionFactory[] list = Directory.List;
            Assert.Equal(18, list.Length);
            foreach (IProjectionFactory f in list)
            {
                IProjection p = CreateWithDefaults(f);
                // The dialog clones a projection by handing its parameter values to the factory.
                int[] values = new int[f.ParamCount];
                for (int i = 0; i < values.Length; i++)
                    values[i] = p.GetParamValue(i);
                Assert.True(f.CreateProjection(values).Equals(p), f.Name);
                IProjection back = CreateFromCode(p.ProjectionCode);
                Assert.True(back != null && back.GetType() == p.GetType() && back.Equals(p), f.Name);
                Assert.Equal(f.ProjectionType, p.Factory.ProjectionType);
            }
        }

        [Fact]
        public void EveryProjection_UnprojectsItsProjectedPointToTheGeographicPoint()
        {
            // 10 degrees east, 20 degrees north lies inside the valid area of every default
            // projection (the gnomonic one is clipped 70 degrees from its centre).
            Point geo = new Point(10 * MicroDegree.C, 20 * MicroDegree.C);
            foreach (IProjectionFactory f in Directory.List)
            {
                IProjection p = CreateWithDefaults(f);
                Assert.True(p.CanProject(geo), f.Name);
                PointF logical = p.Project(geo);
                Assert.True(p.CanUnproject(logical), f.Name);
                Point back = p.Unproject(logical);
                Assert.True(Math.Abs(back.X - geo.X) < 1000 && Math.Abs(back.Y - geo.Y) < 1000, f.Name + ": " + back);
            }
        }

        [Fact]
        public void GetParamValue_ThrowsBeyondTheFactorysParamCount()
        {
            foreach (IProjectionFactory f in Directory.List)
            {
                IProjection p = CreateWithDefaults(f);
                Assert.Throws<IndexOutOfRangeException>(() => p.GetParamValue(f.ParamCount));
            }
        }

        [Fact]
        public void LambertConicConformal_WithMirroredParallels_IsStoredAndReadBackAsMercator()
        {
            IProjection lambert = new LambertConicConformalProjectionFactory().CreateProjection(new[] { 0, 30000000, -30000000 });
            Assert.IsType<MercatorProjection>(CreateFromCode(lambert.ProjectionCode));
        }

        [Fact]
        public void CorrectSingularity_MovesAPointBeyondTheLimitAlongItsOwnAzimuth()
        {
            // 3 degrees west and 2 degrees north of the antipode of the centre 0/0: every one of
            // these projections moves it, and the moved point stays on the great circle from the
            // centre through it.
            Point centre = new Point(0, 0);
            Point p = new Point(177 * MicroDegree.C, 2 * MicroDegree.C);
            IProjection[] projections = { new StereographicProjection(0, 0), new OrthographicProjection(0, 0),
                                          new GnomonicProjection(0, 0), new AzimuthalEquidistantProjection(0, 0) };
            foreach (IProjection projection in projections)
            {
                Point corrected = projection.CorrectSingularity(p);
                Assert.True(corrected != p && GeometryTools.GreatCircleDistance(centre, p, corrected) < 1, projection.Name + ": " + corrected);
            }
        }

        [Fact]
        public void FlatCones_ProjectABoxAcrossTheBackMeridianOverTheBackMeridiansPoints()
        {
            // Parallels 10 and 20 degrees give a cone constant of about 0.26; the box spans 90
            // degrees east across 180 to 90 degrees west.
            IProjection[] cones = { new LambertConicConformalProjection(0, 10 * MicroDegree.C, 20 * MicroDegree.C),
                                    new AlbersConicEqualareaProjection(0, 10 * MicroDegree.C, 20 * MicroDegree.C),
                                    new ConicEquidistantProjection(0, 10 * MicroDegree.C, 20 * MicroDegree.C) };
            BoundingBox bbox = new BoundingBox(90 * MicroDegree.C, 0, -90 * MicroDegree.C, 60 * MicroDegree.C);
            foreach (IProjection cone in cones)
            {
                RectF rect = cone.Project(bbox);
                PointF back = cone.Project(new Point(180 * MicroDegree.C, 30 * MicroDegree.C));
                Assert.True(rect.ContainsL(back) && rect.ContainsL(new PointF(-back.X, back.Y)), cone.Name);
            }
        }

        [Fact]
        public void ConicEquidistant_WithSouthernParallels_HasAPreviewBoxHoldingTheWholeMap()
        {
            // Parallels -30 and -60 degrees give a cone constant of about -0.7.
            IProjection cone = new ConicEquidistantProjection(0, -30 * MicroDegree.C, -60 * MicroDegree.C);
            RectF preview = cone.PreviewBox;
            for (int lon = -180; lon <= 180; lon += 30)
                for (int lat = -90; lat <= 90; lat += 30)
                    Assert.True(preview.ContainsL(cone.Project(new Point(lon * MicroDegree.C, lat * MicroDegree.C))), lon + "/" + lat);
        }

        [Fact]
        public void CylindricalEqualarea_UnprojectsThePointsAboveTheMapToTheNorthPole()
        {
            IProjection projection = new CylindricalEqualareaProjection(0, 37 * MicroDegree.C);
            Assert.Equal(90 * MicroDegree.C, projection.Unproject(new PointF(0, 100000)).Y);
        }
    }
}
