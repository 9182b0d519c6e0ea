using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.QuickStart;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.QuickStart
{
    /// <summary>
    /// The quick-start task "visualize locations" as its panel button starts it
    /// (QuickStartManager.ExecTask_VisualizeLocations), driven as the user drives its dialogs.
    /// </summary>
    [Collection("Started program")]
    public class VisualizeLocationsTests : IDisposable
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        static readonly Assembly Module = typeof(QuickStartApi).Assembly;

        readonly StartedProgram _started;
        readonly Project _project;

        public VisualizeLocationsTests(StartedProgram started)
        {
            _started = started;
            _project = started.App.NewProject(Path.Combine(started.Dir, Guid.NewGuid().ToString("N") + ".rgx"));
        }

        public void Dispose()
        {
            _started.NewProject();
        }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, Any).GetValue(o);
        }

        static void Click(Form form, string button)
        {
            form.BeginInvoke(new Action(Field<Button>(form, button).PerformClick));
        }

        // J64: a list of points with coordinates (chosen as the data source, its coordinate columns
        // as the position) becomes a point layer of the project, shown in a map.
        [Fact]
        public void VisualizeLocations_ImportsThePointsOfAFileAsALayerShownInAMap()
        {
            string file = Path.Combine(_started.Dir, "shops.csv");
            File.WriteAllText(file, "Name;Longitude;Latitude\nFirst;8.5;50.1\nSecond;9.25;50.5\nThird;10;51\n");

            string step = "source";
            List<string> unworkable = null;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null)
                    return;
                if (form.GetType().Name == "frmPositionParameters" && step == "position")
                {
                    step = "import";
                    Field<RadioButton>(form, "rbCoordinateMode").Checked = true;
                    Field<ComboBox>(form, "cmbLong").SelectedIndex = 1;
                    Field<ComboBox>(form, "cmbLat").SelectedIndex = 2;
                    Click(form, "btnAccept");
                }
                else if (form.GetType().Name == "frmTaskVisualizeLocations" && step == "source")
                {
                    step = "position";
                    // the file the data source button's file dialog hands on
                    object selector = Field<object>(form, "dataSourceSelector1");
                    selector.GetType().GetMethod("InitFrom", new[] { typeof(string) }).Invoke(selector, new object[] { file });
                    unworkable = Workable.Problems(form);
                    Click(form, "btnChangePositionParameters");
                }
                else if (form.GetType().Name == "frmTaskVisualizeLocations" && step == "import")
                {
                    step = "result";
                    Click(form, "btnOK");
                }
                else if (form.GetType().Name == "frmTaskVisualizeLocations" && step == "result" && Field<Control>(form, "btnClose").Visible)
                {
                    step = "closed";
                    Click(form, "btnClose");
                }
            };
            // the default map's window is closed by its close box, so the task makes a new map; what the
            // program's windows throw on the way (such as the page preview reading the closed layout) is kept
            GuiComponentAccessor.Instance.CreateDefaultMap();
            GuiComponentAccessor.Instance.MdiParent.MdiChildren.Single().Close();
            List<Exception> thrown = new List<Exception>();
            System.Threading.ThreadExceptionEventHandler keep = (s, e) => thrown.Add(e.Exception);
            Application.ThreadException += keep;
            timer.Start();
            try
            {
                Module.GetType("SymeLor.GeoMarketing.QuickStart.QuickStartManager").GetMethod("ExecTask_VisualizeLocations").Invoke(null, null);
            }
            finally
            {
                timer.Dispose();
                Application.ThreadException -= keep;
            }

            Assert.Empty(thrown);
            Assert.Equal("closed", step);
            Assert.Empty(unworkable);
            Layer layer = _project.Layers.Cast<Layer>().Single(l => l.Name == "shops");
            Assert.Equal(SymeLor.GeoMarketing.Api.LayerType.Point, layer.Type);
            Assert.Equal(3, layer.ObjectCount);
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            Assert.Contains("shops", map.MapLayers.Cast<MapLayer>().Select(l => l.Layer.Name));
            // the map shows the points: each lies in the map's rectangle (1 mm leeway)
            RECTANGLE shown = map.Rectangle;
            foreach (Point at in new[] { new Point(8500000, 50100000), new Point(9250000, 50500000), new Point(10000000, 51000000) }.Select(map.GeoToLayout))
            {
                Assert.InRange(at.X, shown.Left - 100, shown.Right + 100);
                Assert.InRange(at.Y, shown.Bottom - 100, shown.Top + 100);
            }

            // the import is recorded in the layer as the update task reads it back
            object recorded = Activator.CreateInstance(Module.GetType("SymeLor.GeoMarketing.QuickStart.RecordedImportData"), Any, null, new object[] { layer }, null);
            Assert.True((bool)recorded.GetType().GetProperty("HasRecordedImport").GetValue(recorded));
            Assert.Equal("Coordinates", recorded.GetType().GetProperty("PositioningMode").GetValue(recorded).ToString());
            Assert.Equal("Latitude", recorded.GetType().GetProperty("SourceColNameCoordinateLat").GetValue(recorded));
            Assert.Equal(file, recorded.GetType().GetProperty("SourceFilename").GetValue(recorded));
        }

        // A background map of squares (centre, half side) made in a folder set as the background maps' one, its
        // layout with its LayoutKey and its labels if asked, and the default map over it made as the task makes
        // it: the test gets the map, its page and a display context drawing the page into 420 x 594 pixels.
        void OverBackgroundMap(Point[] centres, int half, bool labels, Action<Map, Page, SymeLor.GeoMarketing.Shared.LayoutDisplayContext> test)
        {
            string folder = Path.Combine(_started.Dir, Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(folder);
            SymeLor.GeoMarketing.Interfaces.IProject land = _started.App.InternalApplication.CreateProject(Path.Combine(folder, "land.symelor"));
            SymeLor.GeoMarketing.Interfaces.ILayer areas = land.CreateLayer("Areas", SymeLor.GeoMarketing.Shared.LayerType.Polygon, land.GetProjectFolderTree(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layer).Folder);
            areas.StartTransaction("TA_Test");
            SymeLor.GeoMarketing.Interfaces.IColumn name = areas.AddColumn(areas.ColumnCount, "Name", SymeLor.GeoMarketing.Shared.ColumnType.String, 20);
            foreach (Point c in centres)
                areas[areas.ColumnCount - 1, areas.InsertGeoObject(new SymeLor.GeoMarketing.Interfaces.UnboundGeoObject(new[] { new[] { new Point(c.X - half, c.Y - half), new Point(c.X + half, c.Y - half), new Point(c.X + half, c.Y + half), new Point(c.X - half, c.Y + half), new Point(c.X - half, c.Y - half) } }, c))] = "Area";
            areas.CommitTransaction();
            SymeLor.GeoMarketing.Interfaces.IMap landMap = land.CreateLayout("Land", new Size(1000, 1000), land.GetProjectFolderTree(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layout).Folder, 0, 0).AddMap(new RECTANGLE(0, 0, 1000, 1000), new[] { areas });
            if (labels)
            {
                landMap.Layout.StartTransaction("TA_MapLayer_LabelColumns");
                ((SymeLor.GeoMarketing.Interfaces.IMapLayer)landMap.MapLayers[0]).LabelRenderer.SetParameter("COLUMNS", new[] { name.ColumnID });
                landMap.Layout.CommitTransaction();
            }
            landMap.Layout.Metadata["LayoutKey"] = "Land";
            land.Save();
            land.Close();
            string backgroundMaps = _started.App.Settings.BackgroundMapsPath;
            _started.App.Settings.BackgroundMapsPath = folder;
            _started.App.BackgroundProjectTree.Refresh();
            try
            {
                Module.GetType("SymeLor.GeoMarketing.QuickStart.QuickStartManager").GetMethod("ExecTask_CreateDefaultMap").Invoke(null, null);
                Map map = GuiComponentAccessor.Instance.ActivatedMap;
                Page page = map.Layout.GetFirstPage();
                SymeLor.GeoMarketing.Shared.LayoutDisplayContext dc = new SymeLor.GeoMarketing.Shared.LayoutDisplayContext();
                dc.Init(new RECTANGLE(0, page.Section.Height, page.Section.Width, 0), new RECTANGLE(0, 0, 420, 594), 1f);
                test(map, page, dc);
            }
            finally
            {
                _started.App.Settings.BackgroundMapsPath = backgroundMaps;
                _started.App.BackgroundProjectTree.Refresh();
            }
        }

        // The page drawn as the layout window draws it (through the draw cache's tiles), or directly as a report does.
        static Bitmap Drawn(Page page, SymeLor.GeoMarketing.Shared.LayoutDisplayContext dc, bool direct)
        {
            Bitmap image = new Bitmap(420, 594);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.White);
                page.InternalPage.Draw(g, new[] { dc.PixelRectangle }, dc, TimeSpan.Zero, null, new SymeLor.GeoMarketing.Interfaces.IMapLayer[0], false, image, direct);
            }
            return image;
        }

        // The dark pixels of a vertical line from top to bottom (3 pixels wide), in the page drawn through the tiles, again
        // till the tiles drawn in the background are in.
        static int DarkLine(Page page, SymeLor.GeoMarketing.Shared.LayoutDisplayContext dc, Point top, Point bottom, int tries)
        {
            int dark = 0;
            for (int i = 0; i < tries && dark < bottom.Y - top.Y; i++)
            {
                using (Bitmap image = Drawn(page, dc, false))
                    dark = Enumerable.Range(top.Y, bottom.Y - top.Y).Count(y => Enumerable.Range(top.X - 1, 3).Any(x => image.GetPixel(x, y).GetBrightness() < 0.8f));
                System.Threading.Thread.Sleep(200);
            }
            return dark;
        }

        // J64: the default map over a background map (two areas that meet along 8.5° E, its layout with its LayoutKey),
        // a point layer shown in it and changed, as the task's import changes it: the changed layer draws
        // on a level of its own, and the page drawn through the draw cache's tiles keeps the areas' border under it
        // (the mixin's layers were on no level: once the point layer changed, the background map was gone).
        [Fact]
        public void DefaultMap_WithAPointLayerChanged_StillShowsTheBackgroundMap()
        {
            OverBackgroundMap(new[] { new Point(8250000, 50500000), new Point(8750000, 50500000) }, 250000, false, (map, page, dc) =>
            {
                Layer shops = _project.NewLayer("Shops", SymeLor.GeoMarketing.Api.LayerType.Point, null);
                _project.LoadResource(shops);
                map.Layout.StartTransaction("TA_Map_AddLayer");
                map.ElementRoot.InsertLayer(shops, -1);
                map.Layout.CommitTransaction();
                shops.AddGeoObject(new[] { new Point(8200000, 50500000) });

                Point top = dc.ToPixel(map.GeoToLayout(new Point(8500000, 50700000))), bottom = dc.ToPixel(map.GeoToLayout(new Point(8500000, 50300000)));
                Assert.Equal(bottom.Y - top.Y, DarkLine(page, dc, top, bottom, 50));
            });
        }

        // J64: a layer inserted into the default map over a background map (an area from 8° to 9° E), its view
        // unchanged (the districts of the district wizard): the page drawn through the draw cache's tiles shows
        // it (the tiles drawn before were kept: nothing invalidated them on an insert, and the cache's
        // invalidation of the whole plane removed no tile).
        [Fact]
        public void DefaultMap_ALayerInsertedWithoutAChangeOfTheView_IsDrawn()
        {
            OverBackgroundMap(new[] { new Point(8500000, 50500000) }, 500000, false, (map, page, dc) =>
            {
                // the left edge of the area inserted, 8.25° E, before and after the insert
                Point top = dc.ToPixel(map.GeoToLayout(new Point(8250000, 50750000))), bottom = dc.ToPixel(map.GeoToLayout(new Point(8250000, 50250000)));
                DarkLine(page, dc, top, bottom, 10);
                Layer inserted = _project.NewLayer("Inserted", SymeLor.GeoMarketing.Api.LayerType.Polygon, null);
                _project.LoadResource(inserted);
                inserted.AddGeoObject(new[] { new Point(8250000, 50250000), new Point(8750000, 50250000), new Point(8750000, 50750000), new Point(8250000, 50750000), new Point(8250000, 50250000) });
                map.Layout.StartTransaction("TA_Map_AddLayer");
                map.ElementRoot.InsertLayer(inserted, -1);
                map.Layout.CommitTransaction();
                Assert.Equal(bottom.Y - top.Y, DarkLine(page, dc, top, bottom, 50));
            });
        }

        // J64: the default map over a background map whose 16 areas are labelled: the page drawn through the draw
        // cache's tiles, as the layout window draws it, shows each area's label as a report's direct drawing does
        // (the tiles were drawn without the map's clip, and the label renderer drew only labels on its empty clip).
        [Fact]
        public void DefaultMap_TheBackgroundMapsLabels_AreDrawnInTheTiles()
        {
            Point[] centres = Enumerable.Range(0, 16).Select(i => new Point(8125000 + 250000 * (i % 4), 50125000 + 250000 * (i / 4))).ToArray();
            OverBackgroundMap(centres, 125000, true, (map, page, dc) =>
            {
                // the areas with text at their centre
                Func<bool, int> labelled = direct =>
                {
                    using (Bitmap image = Drawn(page, dc, direct))
                        return centres.Select(c => dc.ToPixel(map.GeoToLayout(c))).Count(c => Enumerable.Range(c.X - 10, 21).Any(x => Enumerable.Range(c.Y - 3, 7).Any(y => image.GetPixel(x, y).GetBrightness() < 0.5f)));
                };
                Assert.Equal(16, labelled(true));
                int shown = 0;
                for (int i = 0; i < 50 && shown < 16; i++)
                {
                    shown = labelled(false);
                    System.Threading.Thread.Sleep(200);
                }
                Assert.Equal(16, shown);
            });
        }

        // J64 from an address file, with the streets of a made-up town and its geocoder as background map: the
        // addresses found are placed; the one not found is listed in the error details, whose address lists
        // offer the town's streets, and the street picked there places it too.
        [Fact]
        public void VisualizeLocations_PlacesAnAddressNotFoundByTheStreetPickedInTheErrorDetails()
        {
            string file = Path.Combine(_started.Dir, "customers.csv");
            File.WriteAllText(file, "Name;Postcode;City;Street\nFirst;12345;Musterstadt;Hauptstraße 5\nSecond;12345;Musterstadt;Bahnhofstraße 2\nThird;12345;Musterstadt;Lindenweg 3\nFourth;12345;Musterstadt;Gartenweg 7\n");

            // the countries of the task are those of the background maps it first meets: as at a start with this one
            FieldInfo countries = Module.GetType("SymeLor.GeoMarketing.QuickStart.QuickStartManager").GetField("_countryInfos", Any);
            object manager = Module.GetType("SymeLor.GeoMarketing.QuickStart.QuickStartManager").GetField("_instance", Any).GetValue(null);
            string step = "source", position = null, found = null;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null || form.GetType().Name != "frmTaskVisualizeLocations")
                    return;
                if (step == "source")
                {
                    step = "import";
                    object selector = Field<object>(form, "dataSourceSelector1");
                    selector.GetType().GetMethod("InitFrom", new[] { typeof(string) }).Invoke(selector, new object[] { file });
                    position = Field<Label>(form, "lblPositionParameters").Text;
                    Click(form, "btnOK");
                }
                else if (step == "import" && Field<Control>(form, "btnClose").Visible)
                {
                    step = "fixing";
                    object handler = Field<object>(form, "_dataHandler");
                    found = handler.GetType().GetProperty("MatchedRowCount").GetValue(handler) + " found, " + handler.GetType().GetProperty("NotFoundRowCount").GetValue(handler) + " not";
                    // the result panel's "error details"
                    form.GetType().GetMethod("Handle_ResultDisplayControl_ShowErrorDetailsClicked", Any).Invoke(form, new object[] { form, EventArgs.Empty });
                }
                else if (step == "fixing")
                {
                    step = "closed";
                    ListView list = (ListView)form.Controls.Find("lvStreets", true).Single();
                    list.SelectedIndices.Add(Enumerable.Range(0, list.VirtualListSize).Single(i => list.Items[i].Text.StartsWith("Lindenweg")));
                    ((Button)form.Controls.Find("btnGeocodeLocation", true).Single()).PerformClick();
                    Click(form, "btnClose");
                }
            };
            AddressTown town = new AddressTown(_started);
            try
            {
                countries.SetValue(manager, null);
                timer.Start();
                Module.GetType("SymeLor.GeoMarketing.QuickStart.QuickStartManager").GetMethod("ExecTask_VisualizeLocations").Invoke(null, null);
            }
            finally
            {
                timer.Dispose();
                town.Dispose();
                countries.SetValue(manager, null);
            }

            Assert.Equal("closed", step);
            Assert.Equal("Position parameters description address DE Postcode City Street", position);
            Assert.Equal("3 found, 1 not", found);
            Layer layer = _project.Layers.Cast<Layer>().Single(l => l.Name == "customers");
            Assert.Equal(4, layer.ObjectCount);
        }
    }
}
