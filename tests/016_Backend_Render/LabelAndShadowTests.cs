/*
 * Tests of the label renderer a new map layer gets: each test builds a polygon layer of squares in
 * a fresh project, commits it, puts it into a map on the first page of a new A4 layout, and then
 * either draws the page into a bitmap and inspects pixels or reads label parameters back. Layer
 * edits are committed before the map is added, and label changes are made inside a layout
 * transaction. Each test gets its own temporary directory, backend and project, which Dispose
 * tears down.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.BackendRender
{
    /// <summary>
    /// J19: a new map layer keeps the label renderer every layer gets, whose overlap data is
    /// measured on several worker threads while the page draws.
    /// </summary>
    [Collection("Backend")]
    public class LabelAndShadowTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix gives each test instance its own directory, because xUnit constructs the
        /// class anew for every test.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "bl016-" + Guid.NewGuid().ToString("N"));
        readonly IBackend _backend;
        readonly IProject _project;

        public LabelAndShadowTests()
        {
            Directory.CreateDirectory(_dir);
            _backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(_dir, "templates"), null, false);
            _project = _backend.CreateProject(Path.Combine(_dir, "p.rgx"));
        }

        public void Dispose()
        {
            // Close runs in a try so that, even if it throws, the finally still frees the backend
            // and removes the directory.
            try { _project.Close(); }
            finally
            {
                // Collecting and waiting for finalizers lets objects left over from the test
                // finish before the backend is disposed and its files are deleted.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                _backend.Dispose();
                // An IOException from a file still held open is swallowed so cleanup never fails a
                // test that passed.
                try { Directory.Delete(_dir, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void MapLayerWithItsDefaultLabels_DrawsRepeatedly_AndLeavesTheMapBoxWhite()
        {
            ILayer layer = _project.CreateLayer("Towns", LayerType.Polygon, _project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            layer.OpenOnce();
            layer.StartTransaction("TA_Test");
            layer.AddColumn(layer.ColumnCount, "Name", ColumnType.String, 20);
            // A row of small squares along the map's bottom edge; the area above them stays empty.
            for (int i = 0; i < 40; i++)
            {
                // Squares are 8000 units wide and start every 10000, leaving a 2000-unit gap; the
                // 40 of them span x 8000000 to 8398000.
                int x = 8000000 + 10000 * i, y = 50000000;
                Point[] ring = { new Point(x, y), new Point(x + 8000, y), new Point(x + 8000, y + 8000), new Point(x, y + 8000), new Point(x, y) };
                UnboundGeoObject square = new UnboundGeoObject(new[] { ring }, new Point(x + 4000, y + 4000));
                square.Repair(layer.Type);
                layer[layer.ColumnCount - 1, layer.InsertGeoObject(square)] = "Town " + i;
            }
            layer.CommitTransaction();
            ILayout layout = _project.CreateLayout("Map", new Size(21000, 29700), _project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            layout.OpenOnce();
            IPage page = layout.GetSections()[0].GetPages()[0];
            layout.StartTransaction("TA_Map_AddLayer");
            // The box is left, top, right, bottom with the top larger than the bottom, so it
            // covers layout y 10000 to 28700.
            IMapLayer mapLayer = page.AddMap(new RECTANGLE(1000, 28700, 20000, 10000), new[] { layer })[0];
            layout.CommitTransaction();
            // No label renderer is added here, so this checks that AddMap supplies one by itself.
            Assert.NotNull(mapLayer.LabelRenderer);

            // Drawing three times into fresh bitmaps repeats the label measuring on the worker
            // threads each pass.
            for (int n = 0; n < 3; n++)
                using (Bitmap bitmap = new Bitmap(210, 297, PixelFormat.Format32bppArgb))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.Clear(Color.White);
                        LayoutDisplayContext dc = new LayoutDisplayContext();
                        RECTANGLE source = new RECTANGLE(0, 29700, 21000, 0);
                        // The whole page (21000 by 29700 layout units) maps onto 210 by 297
                        // pixels, so one pixel is 100 units.
                        dc.Init(source, new RECTANGLE(0, 0, 209, 296), 1f);
                        // The clip is the full page in pixels, and each draw is given 500 ms.
                        page.Draw(g, new[] { dc.ToPixel(source) }, dc, TimeSpan.FromMilliseconds(500), null, null, true, null, true);
                    }
                    // Inside the map's box, well above the squares, the page stays white.
                    Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(100, 40).ToArgb());
                }
        }

        // J20: label columns chosen after the map was drawn are drawn (the label placement the
        // first drawing cached is dropped when the labels change).
        [Fact]
        public void LabelColumnsSetAfterTheMapWasDrawn_AreDrawn()
        {
            ILayer layer = _project.CreateLayer("Towns", LayerType.Polygon, _project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            layer.OpenOnce();
            layer.StartTransaction("TA_Test");
            IColumn name = layer.AddColumn(layer.ColumnCount, "Name", ColumnType.String, 20);
            for (int i = 0; i < 2; i++)
            {
                // Each square is 400000 wide and the next starts 400000 further right, so the two
                // squares touch.
                int x = 8000000 + 400000 * i, y = 50000000;
                UnboundGeoObject square = new UnboundGeoObject(new[] { new[] { new Point(x, y), new Point(x + 400000, y), new Point(x + 400000, y + 400000), new Point(x, y + 400000), new Point(x, y) } }, new Point(x + 200000, y + 200000));
                square.Repair(layer.Type);
                layer[layer.ColumnCount - 1, layer.InsertGeoObject(square)] = "Town " + i;
            }
            layer.CommitTransaction();
            ILayout layout = _project.CreateLayout("Map", new Size(21000, 29700), _project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            layout.OpenOnce();
            IPage page = layout.GetSections()[0].GetPages()[0];
            layout.StartTransaction("TA_Map_AddLayer");
            IMapLayer mapLayer = page.AddMap(new RECTANGLE(1000, 28700, 20000, 1000), new[] { layer })[0];
            layout.CommitTransaction();

            // the layer's ID column, which labels it, is empty: no text inside the squares
            int before = DarkPixels(page);
            layout.StartTransaction("TA_MapLayer_LabelColumns");
            mapLayer.LabelRenderer.SetParameter("COLUMNS", new[] { name.ColumnID });
            layout.CommitTransaction();
            // At least 21 more dark pixels are required, enough to show drawn text rather than
            // noise.
            Assert.True(DarkPixels(page) > before + 20);
        }

        /// <summary>
        /// Draws the whole page at 420 by 594 pixels (two pixels per 100 units) with a 5-second
        /// time budget, then counts pixels whose brightness is below 0.5.
        /// </summary>
        static int DarkPixels(IPage page)
        {
            using (Bitmap bitmap = new Bitmap(420, 594, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    LayoutDisplayContext dc = new LayoutDisplayContext();
                    RECTANGLE source = new RECTANGLE(0, 29700, 21000, 0);
                    dc.Init(source, new RECTANGLE(0, 0, 419, 593), 1f);
                    page.Draw(g, new[] { dc.ToPixel(source) }, dc, TimeSpan.FromSeconds(5), null, null, true, null, true);
                }
                int dark = 0;
                for (int x = 0; x < bitmap.Width; x++)
                    for (int y = 0; y < bitmap.Height; y++)
                        if (bitmap.GetPixel(x, y).GetBrightness() < 0.5f)
                            dark++;
                return dark;
            }
        }

        [Fact]
        public void LabelVisibilitySetPerObject_ReadsBackByKeyAndByIndex()
        {
            ILayer layer = _project.CreateLayer("Towns", LayerType.Polygon, _project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            layer.OpenOnce();
            layer.StartTransaction("TA_Test");
            // No column is added, so each object is known only by the key InsertGeoObject returns.
            int[] keys = new int[2];
            for (int i = 0; i < 2; i++)
            {
                int x = 8000000 + 10000 * i, y = 50000000;
                UnboundGeoObject square = new UnboundGeoObject(new[] { new[] { new Point(x, y), new Point(x + 8000, y), new Point(x + 8000, y + 8000), new Point(x, y + 8000), new Point(x, y) } }, new Point(x + 4000, y + 4000));
                square.Repair(layer.Type);
                keys[i] = layer.InsertGeoObject(square);
            }
            layer.CommitTransaction();
            int first = keys[0], key = keys[1];
            ILayout layout = _project.CreateLayout("Map", new Size(21000, 29700), _project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            layout.OpenOnce();
            IPage page = layout.GetSections()[0].GetPages()[0];
            layout.StartTransaction("TA_Map_AddLayer");
            ILayerRenderer labels = page.AddMap(new RECTANGLE(1000, 28700, 20000, 10000), new[] { layer })[0].LabelRenderer;
            layout.CommitTransaction();

            // The second object is made invisible by its key, and the first is checked as
            // unchanged, which shows the setting is kept per object rather than for the whole
            // layer.
            labels.SetParameter("VISIBILITY", key, LabelVisibility.Invisible);
            Assert.Equal(LabelVisibility.Invisible, (LabelVisibility)labels.GetParameter("VISIBILITY", key));
            Assert.NotEqual(LabelVisibility.Invisible, (LabelVisibility)labels.GetParameter("VISIBILITY", first));
            // The "VISIBILITY_I" parameter addresses an object by its row index, here 0, so it
            // reaches the first object without its key.
            labels.SetParameter("VISIBILITY_I", 0, LabelVisibility.OverlapControl);
            Assert.Equal(LabelVisibility.OverlapControl, (LabelVisibility)labels.GetParameter("VISIBILITY_I", 0));
        }
    }
}
