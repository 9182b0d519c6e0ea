using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Projections;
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
    }
}
