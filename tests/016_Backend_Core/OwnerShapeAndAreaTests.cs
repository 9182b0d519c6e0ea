using System;
using System.Drawing;
using System.IO;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.BackendCore
{
    // One backend at a time: the cache manager is shared by all of them.
    [Collection("Backend")]
    public class OwnerShapeAndAreaTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "oa016-" + Guid.NewGuid().ToString("N"));
        readonly IBackend _backend;

        public OwnerShapeAndAreaTests()
        {
            Directory.CreateDirectory(_dir);
            _backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(_dir, "templates"),
                new MarshalToMainThreadDelegate((method, parameters) => method.DynamicInvoke(parameters)), true);
        }

        public void Dispose()
        {
            _backend.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        // A 0.01° square (coordinates are microdegrees) at the equator, west edge at x.
        static void InsertCell(ILayer layer, int x)
        {
            Point[] ring = { new Point(x, 0), new Point(x + 10000, 0), new Point(x + 10000, 10000), new Point(x, 10000) };
            layer.InsertGeoObject(new UnboundGeoObject(new[] { ring }, new Point(x + 5000, 5000)));
        }

        [Fact]
        public void AreasAreSquareMetresAndTheOwnerOfPlainAreasGetsTheirJoinedShape()
        {
            IProject project = _backend.CreateProject(Path.Combine(_dir, "a.rgx"));
            ILayer layer = project.CreateLayer("Areas", LayerType.Polygon, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            layer.OpenOnce();
            layer.StartTransaction("TA_Test");
            InsertCell(layer, 0);
            InsertCell(layer, 10000);
            layer.CommitTransaction();
            // 0.01° of arc on a sphere of 6378.137 km is 1113.2 m, so the cell is about 1.239 km².
            Assert.Equal(1.2392e6, layer.GetGeoArea(0), 1000.0);

            layer.CreateOwnerLayer();
            layer.AggregateObjects(layer.GetAllObjectKeys(), "A");
            ILayer owners = layer.OwnerLayer;
            // One outline around both cells.
            Assert.Equal(1, owners.GetGeoObject(0).PartCount);
            Assert.Equal(layer.GetGeoArea(0) + layer.GetGeoArea(1), owners.GetGeoArea(0), 1.0);
            project.Close();
        }
    }
}
