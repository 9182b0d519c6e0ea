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
                UnboundGeoObject point = new UnboundGeoObject(new[] { new[] { new Point(8500000, 50000000) } }, new Point(8500000, 50000000));
                point.Repair(shops.Type);
                shops.InsertGeoObject(point);
                shops.CommitTransaction();
                ILayer circles = project.CreateLayer("Circles", LayerType.Polygon, folder);
                circles.OpenOnce();
                circles.CreateCircles(shops, false, new[] { 2.0, 1.0 }, GeoLengthUnit.Kilometer, default(int), default(int), default(int));
                Assert.Equal(2, circles.ObjectCount);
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
