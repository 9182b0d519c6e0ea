using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.Editor;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Editor
{
    // A split line from an area's outer ring to its hole joins both rings into one, running along
    // the split line there and back. Editor is licensed: as in EditorTests, the facade is loaded
    // as TryLoadEditor does after its licence check.
    public class SplitAcrossRingsTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "e011s-" + Guid.NewGuid().ToString("N"));
        readonly Backend.Backend _backend;
        readonly IProject _project;

        public SplitAcrossRingsTests()
        {
            Directory.CreateDirectory(_dir);
            _backend = new Backend.Backend(Path.Combine(_dir, "templates"),
                new MarshalToMainThreadDelegate((method, parameters) => method.DynamicInvoke(parameters)), true);
            _project = _backend.CreateProject(Path.Combine(_dir, "e.rgx"));
        }

        public void Dispose()
        {
            _project.Close();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            _backend.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        IEditorFacade LoadFacade()
        {
            AssemblyName backendName = typeof(Backend.Backend).Assembly.GetName();
            string token = string.Concat(backendName.GetPublicKeyToken().Select(b => b.ToString("x2")));
            Assembly editor = Assembly.Load("SymeLor.GeoMarketing.Editor, Version=" + backendName.Version
                + ", Culture=neutral, PublicKeyToken=" + token);
            Type facade = editor.GetExportedTypes().Single(t => t.IsClass && typeof(IEditorFacade).IsAssignableFrom(t));
            return (IEditorFacade)facade.GetMethod("CreateInstance", new[] { typeof(Backend.Backend) }).Invoke(null, new object[] { _backend });
        }

        static Point P(int x, int y) { return new Point(8000000 + 10000 * x, 50000000 + 10000 * y); }

        static Point[] Ring(params int[] xy) { return Enumerable.Range(0, xy.Length / 2).Select(i => P(xy[2 * i], xy[2 * i + 1])).ToArray(); }

        // One area of the given rings, in a layer with a text column "Name".
        ILayer CreateArea(params Point[][] rings)
        {
            ILayer layer = _project.CreateLayer("Areas", LayerType.Polygon, _project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            layer.OpenOnce();
            IProjectionFactory mercator = new SymeLor.GeoMarketing.Projections.MercatorProjectionFactory();
            layer.DefaultProjection = mercator.CreateProjection(Enumerable.Range(0, mercator.ParamCount).Select(mercator.GetParamDefaultValue).ToArray());
            layer.AddColumn(layer.ColumnCount, "Name", ColumnType.String, 20);
            layer.StartTransaction("TA_Test");
            UnboundGeoObject area = new UnboundGeoObject(rings, rings[0][0]);
            area.Repair(layer.Type);
            area.CalcCentroid(layer.Type);
            layer[layer.ColumnCount - 1, layer.InsertGeoObject(area)] = "N1";
            layer.CommitTransaction();
            return layer;
        }

        IEditorSession OpenSession(ILayer layer)
        {
            IMap map = _project.CreateLayout("L", new Size(1000, 1000), _project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0).AddMap(new RECTANGLE(0, 1000, 1000, 0));
            map.Projection = layer.DefaultProjection;
            map.WorkLayer = map.RootGroup.AddLayer(layer, 0);
            return LoadFacade().CreateEditorSession(map);
        }

        static bool HasEdge(Point[] ring, Point a, Point b)
        {
            for (int i = 0; i < ring.Length; i++)
            {
                Point p = ring[i], q = ring[(i + 1) % ring.Length];
                if ((p == a && q == b) || (p == b && q == a))
                    return true;
            }
            return false;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void JoinedRingRunsAlongTheSplitLineInItsOwnOrder(bool drawnFromTheHole)
        {
            // A 10 x 10 square with a vertex at (4, 0), and a 2 x 2 hole at (4, 4). The split line
            // runs from (4, 0) on the outer ring round a bend to the hole corner (4, 4).
            ILayer layer = CreateArea(Ring(0, 0, 4, 0, 10, 0, 10, 10, 0, 10, 0, 0), Ring(6, 6, 4, 6, 4, 4, 6, 4, 6, 6));
            Assert.Equal(2, layer.GetGeoObject(0).GetCoords().Length);
            IEditorSession session = OpenSession(layer);
            Point[] splitLine = new[] { P(4, 0), P(1, 1), P(1, 3), P(4, 4) };
            if (drawnFromTheHole)
                Array.Reverse(splitLine);

            Assert.True(session.CanSplitPolygonObject(0, splitLine[0], splitLine[splitLine.Length - 1]));
            session.SplitObject(0, splitLine);

            // One ring is left. It takes the drawn path both ways: (4, 0) - (1, 1) - (1, 3) -
            // (4, 4), and never the shortcut (4, 0) - (1, 3), which would cross (1, 1) - (4, 4).
            Assert.Equal(1, layer.ObjectCount);
            Point[] ring = Assert.Single(layer.GetGeoObject(0).GetCoords());
            for (int i = 0; i + 1 < splitLine.Length; i++)
                Assert.True(HasEdge(ring, splitLine[i], splitLine[i + 1]), "no edge " + splitLine[i] + " - " + splitLine[i + 1]);
            Assert.False(HasEdge(ring, P(4, 0), P(1, 3)));
            Assert.False(HasEdge(ring, P(1, 1), P(4, 4)));
            Assert.Equal((100 - 4) * 10000 * 10000.0, Math.Abs(GeometryTools.PolygonArea(ring)));
        }
    }
}
