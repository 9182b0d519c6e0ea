using System;
using System.Drawing;
using System.IO;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.BackendCore
{
    [Collection("Backend")]
    public class CircleTests
    {
        // J41: the circle wizard draws into a new polygon layer, one circle per location and radius.
        [Fact]
        public void CirclesGoIntoAPolygonLayer()
        {
            Circles(new Point(8500000, 50000000), new[] { 2.0, 1.0 }, circles => Assert.Equal(2, circles.ObjectCount));
        }

        // J41: a circle of 1000 km around a point on the equator reaches 1000 / 6378.137 rad = 8.983152 degrees
        // east, its radius along the great circle (the longitude took the angle for its sine: 9.0194 degrees).
        [Fact]
        public void ACircleReachesItsRadiusEastOfItsCentre()
        {
            Circles(new Point(0, 0), new[] { 1000.0 }, circles => Assert.InRange(circles.GetGeoObjectBox(0).East, 8983152 - 2, 8983152 + 2));
        }

        // the circles of the radii in km around a shop at the point, in a new project's polygon layer
        static void Circles(Point at, double[] radii, Action<ILayer> check)
        {
            string dir = Path.Combine(Path.GetTempPath(), "ci016-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            IBackend backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(dir, "templates"), null, false);
            IProject project = null;
            try
            {
                project = backend.CreateProject(Path.Combine(dir, "c.rgx"));
                IProjectFolder folder = project.GetProjectFolderTree(ProjectResourceType.Layer).Folder;
                ILayer shops = project.CreateLayer("Shops", LayerType.Point, folder);
                shops.OpenOnce();
                shops.StartTransaction("TA_Test");
                UnboundGeoObject point = new UnboundGeoObject(new[] { new[] { at } }, at);
                point.Repair(shops.Type);
                shops.InsertGeoObject(point);
                shops.CommitTransaction();
                ILayer circles = project.CreateLayer("Circles", LayerType.Polygon, folder);
                circles.OpenOnce();
                circles.CreateCircles(shops, false, radii, GeoLengthUnit.Kilometer, default(int), default(int), default(int));
                check(circles);
            }
            finally
            {
                if (project != null)
                    project.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                backend.Dispose();
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }
    }
}
