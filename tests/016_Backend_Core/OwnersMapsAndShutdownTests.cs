using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.BackendCore
{
    // One backend at a time: the cache manager is shared by all of them.
    [Collection("Backend")]
    public class OwnersMapsAndShutdownTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "bo016-" + Guid.NewGuid().ToString("N"));
        readonly IBackend _backend;

        public OwnersMapsAndShutdownTests()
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

        static void InsertSquare(ILayer layer, int x, int value)
        {
            Point[] ring = { new Point(x, 0), new Point(x + 1000, 0), new Point(x + 1000, 1000), new Point(x, 1000), new Point(x, 0) };
            UnboundGeoObject area = new UnboundGeoObject(new[] { ring }, new Point(x + 500, 500));
            area.Repair(layer.Type);
            int index = layer.InsertGeoObject(area);
            layer[layer.ColumnCount - 1, index] = value;
        }

        /// <summary>An open layer Areas with a column Pop and two squares side by side (Pop 10 and 20).</summary>
        static ILayer TwoSquares(IProject project)
        {
            ILayer layer = project.CreateLayer("Areas", LayerType.Polygon, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            layer.OpenOnce();
            layer.StartTransaction("TA_Test");
            layer.AddColumn(layer.ColumnCount, "Pop", ColumnType.Integer, 0);
            InsertSquare(layer, 0, 10);
            InsertSquare(layer, 1000, 20);
            layer.CommitTransaction();
            return layer;
        }

        [Fact]
        public void AreasOfAnUnsegmentedLayerJoinAnOwnerAndNewAreasHaveNone()
        {
            IProject project = _backend.CreateProject(Path.Combine(_dir, "o.rgx"));
            ILayer layer = TwoSquares(project);
            layer.CreateOwnerLayer();
            layer.AggregateObjects(layer.GetAllObjectKeys(), "A");

            layer.StartTransaction("TA_Test");
            InsertSquare(layer, 2000, 40);
            layer.CommitTransaction();

            int owner = Enumerable.Range(0, layer.ColumnCount).Single(c => layer.GetColumn(c).IsOwnerColumn);
            Assert.Equal(new object[] { "A", "A", "" }, Enumerable.Range(0, 3).Select(i => layer[owner, i]).ToArray());
            // The owner sums its two members only.
            ILayer owners = layer.OwnerLayer;
            Assert.Equal(1, owners.ObjectCount);
            Assert.Equal(30, Convert.ToInt32(owners[owners.ColumnCount - 1, 0]));
            project.Close();
        }

        [Fact]
        public void MapCentreScaleLayersAndGridSurviveSaveAndReopen()
        {
            IProject project = _backend.CreateProject(Path.Combine(_dir, "m.rgx"));
            ILayer areas = project.CreateLayer("Areas", LayerType.Polygon, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            ILayout layout = project.CreateLayout("Page", new Size(2100, 2970), project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            IMap map = layout.GetFirstPage().AddMap(new RECTANGLE(100, 100, 1000, 1000), new[] { areas });
            map.CentralPoint = new Point(8500000, 50100000);
            map.Scale = 25000f;
            MapGridDescription grid = map.Grid;
            grid.Active = true;
            grid.ApproximateSpacing = 5000;
            map.Grid = grid;
            project.Save();
            project.Close();

            project = _backend.OpenProject(Path.Combine(_dir, "m.rgx"));
            layout = (ILayout)project.MemberByName("Page");
            layout.OpenOnce();
            IMap reopened = layout.GetFirstPage().Elements.OfType<IMap>().Single();
            Assert.Equal(new Point(8500000, 50100000), reopened.CentralPoint);
            Assert.Equal(25000f, reopened.Scale);
            Assert.Equal(1, reopened.MapLayerCount);
            Assert.True(reopened.Grid.Active);
            Assert.Equal(5000, reopened.Grid.ApproximateSpacing);
            project.Close();
        }

        // J38: an object hidden on a map (as the layout generator hides those outside the cut
        // object) stays hidden once its layout is saved, closed and opened again.
        [Fact]
        public void HiddenObjectStaysHiddenAfterTheLayoutIsSavedAndReopened()
        {
            IProject project = _backend.CreateProject(Path.Combine(_dir, "h.rgx"));
            ILayer areas = TwoSquares(project);
            ILayout layout = project.CreateLayout("Page", new Size(2100, 2970), project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            layout.OpenOnce();
            IMapLayer mapLayer = layout.GetFirstPage().AddMap(new RECTANGLE(100, 1000, 1000, 100), new[] { areas })[0];
            int[] keys = areas.GetAllObjectKeys();
            layout.StartTransaction("TA_Test");
            mapLayer.SetObjectVisible(keys[0], false);
            layout.CommitTransaction();
            layout.Save();
            layout.CloseOnce();

            layout.OpenOnce();
            IMapLayer reopened = layout.GetFirstPage().Elements.OfType<IMap>().Single().MapLayers.Cast<IMapLayer>().Single();
            Assert.Equal(new[] { false, true }, keys.Select(reopened.IsObjectVisible));
            project.Close();
        }

        // J38: the layout generator's cut by one area of the cut layer (CopyRegions) shows on the new map
        // only that area of the cut layer, fitted to it.
        [Fact]
        public void CopyRegionsByAnAreaShowsOnlyThatAreaOnTheNewMap()
        {
            IProject project = _backend.CreateProject(Path.Combine(_dir, "c.rgx"));
            ILayer areas = TwoSquares(project);
            ILayout source = project.CreateLayout("Source", new Size(2100, 2970), project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            source.OpenOnce();
            IMapLayer cut = source.GetFirstPage().AddMap(new RECTANGLE(100, 1000, 1000, 100), new[] { areas })[0];
            ILayout target = project.CreateLayout("Target", new Size(2100, 2970), project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            target.OpenOnce();
            IMap map = target.GetFirstPage().AddMap(new RECTANGLE(100, 1000, 1000, 100));
            int[] keys = areas.GetAllObjectKeys();
            cut.CopyRegions(keys[1], map);
            Assert.Equal(new[] { false, true }, keys.Select(map[0].IsObjectVisible));
            Assert.Equal(new Point(1500, 500), map.CentralPoint);
            project.Close();
        }

        // J25/J61: points put into a layer after it joined the map are shown by fit all, with room
        // for their symbols inside the map's frame, so the outermost are drawn whole.
        [Fact]
        public void FitInAllDrawsTheSymbolsOfTheOutermostPointsInsideTheMap()
        {
            IProject project = _backend.CreateProject(Path.Combine(_dir, "s.rgx"));
            ILayer points = project.CreateLayer("Points", LayerType.Point, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            ILayout layout = project.CreateLayout("Page", new Size(21000, 29700), project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            IMap map = layout.GetFirstPage().AddMap(new RECTANGLE(1000, 28700, 20000, 10000), new[] { points });
            Point[] geo = { new Point(8000000, 50000000), new Point(8003000, 50002000), new Point(8010000, 50029000) };
            points.StartTransaction("TA_Test");
            foreach (Point p in geo)
                points.InsertGeoObject(new UnboundGeoObject(new[] { new[] { p } }, p));
            points.CommitTransaction();
            map.FitInAll();
            RECTANGLE symbol = ((IMapLayer)map.MapLayers[0]).DrawBuffer(null);
            Assert.True(symbol.AbsHeight > 0);
            foreach (Point p in geo)
            {
                bool valid;
                Point at = map.GeoToLayout(p, out valid);
                Assert.True(map.Rectangle.IsRectInsideL(new RECTANGLE(at.X + symbol.Left, at.Y + symbol.Top, at.X + symbol.Right, at.Y + symbol.Bottom)));
            }
            project.Close();
        }

        // J25/J61: fit all gives the labels of the outermost points room too, so each label box, as
        // the label renderer measures it, lies inside the map.
        [Fact]
        public void FitInAllDrawsTheLabelsOfTheOutermostPointsInsideTheMap()
        {
            IProject project = _backend.CreateProject(Path.Combine(_dir, "l.rgx"));
            IColumn name;
            ILayer points = ThreePoints(project, out name);
            ILayout layout = project.CreateLayout("Page", new Size(21000, 29700), project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            IMap map = layout.GetFirstPage().AddMap(new RECTANGLE(1000, 28700, 20000, 10000), new[] { points });
            ILayerRenderer labels = ((IMapLayer)map.MapLayers[0]).LabelRenderer;
            labels.SetParameter("COLUMNS", new[] { name.ColumnID });
            map.FitInAll();
            AssertLabelsInside(labels);
            project.Close();
        }

        static ILayer ThreePoints(IProject project, out IColumn name)
        {
            ILayer points = project.CreateLayer("Points", LayerType.Point, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            points.StartTransaction("TA_Test");
            name = points.AddColumn(points.ColumnCount, "Name", ColumnType.String, 20);
            foreach (Point p in new[] { new Point(8000000, 50000000), new Point(7990000, 50002000), new Point(8010000, 50029000) })
                points[points.ColumnCount - 1, points.InsertGeoObject(new UnboundGeoObject(new[] { new[] { p } }, p))] = "Corner " + p.X;
            points.CommitTransaction();
            return points;
        }

        // Each of the three label boxes lies inside the map's rectangle 1000, 28700, 20000, 10000.
        static void AssertLabelsInside(ILayerRenderer labels)
        {
            for (int i = 0; i < 3; i++)
            {
                RectF box = (RectF)labels.GetParameter("LAYOUT_RECT_I", i, null);
                Assert.True(box.Left >= 1000 && box.Right <= 20000 && box.Top <= 28700 && box.Bottom >= 10000, "label " + i + ": " + box.Left + ", " + box.Top + ", " + box.Right + ", " + box.Bottom);
            }
        }

        // J18/J31/J64: a map's first layer, added to the empty map as the shading wizard adds it, is
        // fitted as fit all fits it, so the labels the layer brings of its outermost points lie inside the map.
        [Fact]
        public void AMapsFirstLayerShowsTheLabelsOfItsOutermostPointsInsideTheMap()
        {
            IProject project = _backend.CreateProject(Path.Combine(_dir, "first.rgx"));
            IColumn name;
            ILayer points = ThreePoints(project, out name);
            points.DefaultLabelRenderer.SetParameter("COLUMNS", new[] { name.ColumnID });
            ILayout layout = project.CreateLayout("Page", new Size(21000, 29700), project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            IMap map = layout.GetFirstPage().AddMap(new RECTANGLE(1000, 28700, 20000, 10000));
            AssertLabelsInside(map.RootGroup.AddLayer(points, 0).LabelRenderer);
            project.Close();
        }

        // J32 on an opened project: the fill a map layer read from the file is given asks its
        // page to be redrawn, as it does on a map layer just inserted.
        [Fact]
        public void ANewFillOfAMapLayerReadFromTheFileRedrawsItsPage()
        {
            IProject project = _backend.CreateProject(Path.Combine(_dir, "f.rgx"));
            ILayer areas = project.CreateLayer("Areas", LayerType.Polygon, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            areas.OpenOnce();
            areas.StartTransaction("TA_Test");
            Point[] ring = { new Point(8000000, 50000000), new Point(8100000, 50000000), new Point(8100000, 50100000), new Point(8000000, 50100000), new Point(8000000, 50000000) };
            UnboundGeoObject square = new UnboundGeoObject(new[] { ring }, new Point(8050000, 50050000));
            square.Repair(areas.Type);
            areas.InsertGeoObject(square);
            areas.CommitTransaction();
            ILayout layout = project.CreateLayout("Page", new Size(21000, 29700), project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            layout.GetFirstPage().AddMap(new RECTANGLE(1000, 28700, 20000, 10000), new[] { areas });
            areas.Save();
            areas.CloseOnce();
            project.Save();
            project.Close();

            project = _backend.OpenProject(Path.Combine(_dir, "f.rgx"));
            layout = (ILayout)project.MemberByName("Page");
            layout.OpenOnce();
            IPage page = layout.GetFirstPage();
            IMapLayer mapLayer = (IMapLayer)page.Elements.OfType<IMap>().Single().MapLayers[0];
            int redraws = 0;
            page.RedrawNeeded += rects => redraws++;
            layout.StartTransaction("TA_Layout_ChangeElementBrush");
            mapLayer.ActiveRenderer.SetParameter("BRUSH", -3, new BrushDescription { Type = BrushType.Solid, Foreground = Color.Yellow, Background = Color.Yellow });
            layout.CommitTransaction();

            Assert.Equal(1, redraws);
            project.Close();
        }

        [Fact]
        public void DisposingTheBackendClosesProjectsLeftOpen()
        {
            IProject project = _backend.CreateProject(Path.Combine(_dir, "d.rgx"));
            project.Save();
            // Opened twice: both references are let go.
            project = _backend.OpenProject(Path.Combine(_dir, "d.rgx"), true);
            _backend.Dispose();
            // Closed now, not later by its finalizer after the cache is gone.
            Assert.Throws<ObjectDisposedException>(() => project.Layers);
        }

        static ILayer Layer(IProject project, string name)
        {
            ILayer layer = project.CreateLayer(name, LayerType.Polygon, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            layer.OpenOnce();
            return layer;
        }

        // J26: a layer moved to a place in the map's layer list behind a group lands in its own
        // group at that place, not ahead of the group's layers: with the root holding a group of
        // L0 and L1, then L2 and L3, moving L0 past three layers puts it between L2 and L3 (the
        // count of layers at that level, 1, was taken as the list index, so it went before L2).
        [Fact]
        public void LayerMovedBehindAGroupLandsAtItsPlaceInTheList()
        {
            IProject project = _backend.CreateProject(Path.Combine(_dir, "g.rgx"));
            ILayer[] layers = Enumerable.Range(0, 4).Select(i => Layer(project, "L" + i)).ToArray();
            ILayout layout = project.CreateLayout("Page", new Size(2100, 2970), project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            layout.OpenOnce();
            IMap map = layout.GetFirstPage().AddMap(new RECTANGLE(100, 1000, 1000, 100), layers);
            IMapItemGroup root = map.RootGroup;
            IMapLayer moved = root.Items.OfType<IMapLayer>().Single(l => l.Layer.Name == "L0");
            root.CreateGroup("G", 0, 2);
            Assert.Equal(new[] { "G", "L2", "L3" }, Names(root));

            object[] args = { moved, 3 };
            root.GetType().GetMethod("MoveLayerRecursive", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(root, args);

            Assert.Equal(-1, (int)args[1]);
            Assert.Equal(new[] { "G", "L2", "L0", "L3" }, Names(root));
            project.Close();
        }

        static string[] Names(IMapItemGroup group)
        {
            return group.Items.Select(item => item is IMapLayer ? ((IMapLayer)item).Layer.Name : "G").ToArray();
        }
    }
}
