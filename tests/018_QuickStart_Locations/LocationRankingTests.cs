using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.QuickStart;
using SymeLor.GeoMarketing.Shared;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.QuickStart
{
    /// <summary>
    /// The quick-start report "location ranking" as its ribbon tool starts it (the tool is licensed:
    /// the test begins behind the check, at QuickStartManager.ExecTask_LocationRanking), its dialogs
    /// driven as the user drives them, over a road with its routing index in a background map.
    /// </summary>
    [Collection("Started program")]
    public class LocationRankingTests : IDisposable
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        const int Km = BackgroundTown.Km;
        static readonly Assembly Module = typeof(QuickStartApi).Assembly;

        readonly StartedProgram _started;
        readonly Project _project;
        readonly BackgroundTown _town;

        public LocationRankingTests(StartedProgram started)
        {
            _started = started;
            _town = new BackgroundTown(started);
            _project = started.App.NewProject(Path.Combine(started.Dir, Guid.NewGuid().ToString("N") + ".rgx"));
        }

        public void Dispose()
        {
            _town.Dispose();
            _started.NewProject();
        }

        static Point At(double km) { return BackgroundTown.At(km); }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, Any).GetValue(o);
        }

        // J65: 2 km zones around four shops on the road, ranked by the revenue of the areas they
        // cover; the column picker lists each data layer once, and the report is written. The
        // zones cover the road they follow: every point of it lies in a zone. The progress panel
        // shows its steps clear of the progress.
        [Fact]
        public void LocationRanking_RanksTheZonesOfTheLocations_AndWritesTheReport()
        {
            Layer shops = _project.NewLayer("Shops", LayerType.Point, null);
            _project.LoadResource(shops);
            shops.BeginSetValues(new[] { shops.IdColumn });
            for (int i = 0; i < 4; i++)
                shops.SetValue(shops.AddGeoObject(new[] { At(1 + 2.5 * i) }), shops.IdColumnIndex, "S" + i);
            shops.EndSetValues();
            Layer areas = _project.NewLayer("Areas", LayerType.Polygon, null);
            _project.LoadResource(areas);
            Column revenue = areas.InsertColumn("Revenue", LayerColumnType.FloatingPoint, -1, 0);
            areas.BeginSetValues(new[] { revenue });
            for (int i = 0; i < 6; i++)
            {
                Point a = At(2 * i), b = At(2 * i + 2);
                areas.SetValue(areas.AddGeoObject(new[] { new Point(a.X - Km, a.Y), new Point(a.X + Km, a.Y), new Point(a.X + Km, b.Y), new Point(a.X - Km, b.Y), new Point(a.X - Km, a.Y) }), revenue.Index, 1.5 * (i + 1));
            }
            areas.EndSetValues();

            // 2 km, the routing provider ticked in the zone parameters, OK; any other dialog is unexpected
            int pickerEntries = 0;
            List<string> unexpected = new List<string>();
            List<string> covered = null;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null || (form.GetType().Name == "frmTask" && pickerEntries > 0))
                    return;
                if (form.GetType().Name == "frmTask")
                {
                    pickerEntries = Field<ComboBox>(Field<object>(form, "layerColumnSelector1"), "cmbColumns").Items.Count;
                    Field<RadioButton>(form, "rbDistance").Checked = true;
                    Field<TextBox>(form, "txtDistanceOrTime").Text = "2";
                    form.BeginInvoke(new Action(() =>
                    {
                        Field<Button>(form, "btnExtendedZoneParameters").PerformClick();
                        Field<Button>(form, "btnOK").PerformClick();
                        // the progress panel's steps and its progress lie apart
                        Control steps = (Control)Field<object>(form, "_panelManager").GetType().GetProperty("LocationRankingProgressControl").GetValue(Field<object>(form, "_panelManager"), null);
                        covered = steps.Controls.OfType<Label>().Where(l => l.Bounds.IntersectsWith(Field<Control>(steps, "progressControl1").Bounds)).Select(l => l.Text).ToList();
                        // a run that fails goes back to the parameters: the dialog is closed
                        if (form.DialogResult == DialogResult.None)
                            form.DialogResult = DialogResult.Cancel;
                    }));
                }
                else if (form.GetType().Name == "frmZoneParams")
                {
                    CheckedListBox providers = Field<CheckedListBox>(Field<object>(form, "zoneParamsControl1"), "chklbRoutingProviders");
                    providers.SetItemChecked(0, true);
                    form.DialogResult = DialogResult.OK;
                }
                else
                {
                    // the question on closing the report (save it?) is answered No
                    if (form.GetType().Name != "MessageBoxForm")
                        unexpected.Add(form.GetType().Name);
                    form.DialogResult = DialogResult.No;
                }
            };
            timer.Start();
            Type task = Module.GetType("SymeLor.GeoMarketing.QuickStart.TaskLocationRanking.Task");
            List<double> uncovered = new List<double>();
            try
            {
                Module.GetType("SymeLor.GeoMarketing.QuickStart.QuickStartManager").GetMethod("ExecTask_LocationRanking").Invoke(null, null);
                Layer zones = _project.Layers.Cast<Layer>().Single(l => l != shops && l != areas);
                Assert.Equal(4, zones.ObjectCount);
                for (double km = 0.25; km < 10; km += 0.25)
                    if (zones.GetPolygonKeyAt(At(km)) < 0)
                        uncovered.Add(km);
                MemoryStream report = (MemoryStream)task.GetField("_pdfReportStream", Any).GetValue(task.GetField("_instance", Any).GetValue(null));
                Assert.True(report.Length > 0);
                Assert.True((bool)task.GetMethod("CloseReportPresenter").Invoke(null, null));
            }
            finally
            {
                timer.Dispose();
            }
            Assert.Empty(unexpected);
            Assert.Empty(covered);
            // the Areas layer's heading and its Revenue column
            Assert.Equal(2, pickerEntries);
            // the kilometres of the road that lie in no zone
            Assert.Empty(uncovered);
        }

        // J65: the market data of each zone is the share of each area's revenue that the zone
        // covers (by area): 1 km zones around a shop inside an area of revenue 100 and one inside
        // an area of revenue 10, so the zones hold 100 and 10 times their area's share.
        [Fact]
        public void LocationRanking_ZonesHoldTheAreaShareOfTheRevenueTheyCover()
        {
            Layer shops = _project.NewLayer("Shops", LayerType.Point, null);
            _project.LoadResource(shops);
            shops.BeginSetValues(new[] { shops.IdColumn });
            shops.SetValue(shops.AddGeoObject(new[] { At(2) }), shops.IdColumnIndex, "S1");
            shops.SetValue(shops.AddGeoObject(new[] { At(8) }), shops.IdColumnIndex, "S2");
            shops.EndSetValues();
            Layer areas = _project.NewLayer("Areas", LayerType.Polygon, null);
            _project.LoadResource(areas);
            Column revenue = areas.InsertColumn("Revenue", LayerColumnType.FloatingPoint, -1, 0);
            areas.BeginSetValues(new[] { revenue });
            foreach (double[] area in new[] { new[] { -1, 5, 100.0 }, new[] { 5, 11, 10.0 } })
            {
                Point a = At(area[0]), b = At(area[1]);
                areas.SetValue(areas.AddGeoObject(new[] { new Point(a.X - 2 * Km, a.Y), new Point(a.X + 2 * Km, a.Y), new Point(a.X + 2 * Km, b.Y), new Point(a.X - 2 * Km, b.Y), new Point(a.X - 2 * Km, a.Y) }), revenue.Index, area[2]);
            }
            areas.EndSetValues();

            Type task = Module.GetType("SymeLor.GeoMarketing.QuickStart.TaskLocationRanking.Task");
            Dictionary<string, double> held = new Dictionary<string, double>(), expected = new Dictionary<string, double>();
            ModalDialogs.Answer(() =>
            {
                Module.GetType("SymeLor.GeoMarketing.QuickStart.QuickStartManager").GetMethod("ExecTask_LocationRanking").Invoke(null, null);
                object instance = task.GetField("_instance", Any).GetValue(null);
                Layer zones = Field<Layer>(instance, "_zoneLayer");
                Column data = Field<Column>(instance, "_zoneMarketDataColumn"), location = Field<Column>(instance, "_zoneLocationColumn");
                for (int i = 0; i < zones.ObjectCount; i++)
                {
                    string shop = zones.GetFormattedValue(i, location.Index);
                    held[shop] = Convert.ToDouble(zones.GetValue(i, data.Index));
                    expected[shop] = (shop == "S1" ? 100 : 10) * zones.GetGeoArea(i) / areas.GetGeoArea(shop == "S1" ? 0 : 1);
                }
                Assert.True((bool)task.GetMethod("CloseReportPresenter").Invoke(null, null));
            }, ZonesOf1Km());
            Assert.Equal(new[] { "S1", "S2" }, held.Keys.OrderBy(k => k));
            foreach (string shop in held.Keys)
                Assert.InRange(held[shop], expected[shop] * 0.99, expected[shop] * 1.01);
        }

        // J65 (issue 96): over a background map whose layout has its LayoutKey (the report's map
        // then shows the road as a background map), each zone page's map picture in the report's
        // PDF shows its zone: the zone's colour, not a white frame.
        [Fact]
        public void LocationRanking_ZoneMapsOfTheReport_ShowTheirZones_OverABackgroundMapWithItsLayoutKey()
        {
            string folder = Path.Combine(_started.Dir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            IProject town = _started.App.InternalApplication.CreateProject(Path.Combine(folder, "town.symelor"));
            ILayer roads = town.CreateLayer("Roads", SymeLor.GeoMarketing.Shared.LayerType.Line, town.GetProjectFolderTree(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layer).Folder);
            IColumn speed = roads.AddColumn(0, "km/h", ColumnType.Integer, 0);
            for (int i = 0; i < 4; i++)
                speed[roads.InsertGeoObject(new UnboundGeoObject(new[] { new[] { At(i), At(i + 1) } }, At(i)))] = 60;
            town.CreateRoutingIndex("Net", new[] { roads }, 100);
            town.CreateLayout("Town", new Size(1000, 1000), town.GetProjectFolderTree(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layout).Folder, 0, 0).AddMap(new RECTANGLE(0, 0, 1000, 1000), new[] { roads }).Layout.Metadata["LayoutKey"] = "Town";
            town.Save();
            town.Close();
            _started.App.Settings.BackgroundMapsPath = folder;
            _started.App.BackgroundProjectTree.Refresh();
            Layer shops = _project.NewLayer("Shops", LayerType.Point, null);
            _project.LoadResource(shops);
            shops.BeginSetValues(new[] { shops.IdColumn });
            for (int i = 0; i < 3; i++)
                shops.SetValue(shops.AddGeoObject(new[] { At(1 + i) }), shops.IdColumnIndex, "S" + (i + 1));
            shops.EndSetValues();
            Layer areas = _project.NewLayer("Areas", LayerType.Polygon, null);
            _project.LoadResource(areas);
            Column pop = areas.InsertColumn("Pop", LayerColumnType.FloatingPoint, -1, 0);
            areas.BeginSetValues(new[] { pop });
            for (int i = 0; i < 4; i++)
            {
                Point a = At(i), b = At(i + 1);
                areas.SetValue(areas.AddGeoObject(new[] { new Point(a.X - Km, a.Y), new Point(a.X + Km, a.Y), new Point(a.X + Km, b.Y), new Point(a.X - Km, b.Y), new Point(a.X - Km, a.Y) }), pop.Index, 1000.0 * (i + 1));
            }
            areas.EndSetValues();

            // zones of 1 km by the road, OK; the question on closing the report (save it?) is answered No
            Type task = Module.GetType("SymeLor.GeoMarketing.QuickStart.TaskLocationRanking.Task");
            List<int> zonePixels = new List<int>();
            ModalDialogs.Answer(() =>
            {
                Module.GetType("SymeLor.GeoMarketing.QuickStart.QuickStartManager").GetMethod("ExecTask_LocationRanking").Invoke(null, null);
                MemoryStream report = (MemoryStream)task.GetField("_pdfReportStream", Any).GetValue(task.GetField("_instance", Any).GetValue(null));
                using (PdfDocument pdf = PdfReader.Open(new MemoryStream(report.ToArray()), PdfDocumentOpenMode.Import))
                    foreach (PdfPage page in pdf.Pages)
                    {
                        PdfDictionary pictures = page.Resources.Elements.GetDictionary("/XObject");
                        foreach (PdfItem item in pictures == null ? new PdfItem[0] : pictures.Elements.Values)
                        {
                            byte[] rgb = ((PdfDictionary)((PdfReference)item).Value).Stream.UnfilteredValue;
                            // pixels of a colour (a white, grey or black pixel has equal channels)
                            zonePixels.Add(Enumerable.Range(0, rgb.Length / 3).Count(p => rgb[3 * p] != rgb[3 * p + 2]));
                        }
                    }
                Assert.True((bool)task.GetMethod("CloseReportPresenter").Invoke(null, null));
            }, ZonesOf1Km());
            // one map picture on each of the three zone pages
            Assert.Equal(3, zonePixels.Count);
            Assert.All(zonePixels, n => Assert.True(n > 10000, n + " pixels of a colour"));
        }

        // J65: a provider ticked in the zone parameters with the space bar (its check changes,
        // its selection does not) brings the "all providers" box in line
        [Fact]
        public void ZoneParameters_AProviderTickedWithTheSpaceBar_UpdatesTheAllProvidersBox()
        {
            using (Control zone = (Control)Activator.CreateInstance(Module.GetType("SymeLor.GeoMarketing.QuickStart.TaskLocationRanking.ZoneParamsControl"), true))
            {
                IntPtr handle = zone.Handle;
                CheckedListBox providers = Field<CheckedListBox>(zone, "chklbRoutingProviders");
                providers.Items.AddRange(new object[] { "A", "B" });
                providers.SetItemChecked(0, true);
                Application.DoEvents();
                Assert.Equal(CheckState.Indeterminate, Field<CheckBox>(zone, "chkAllRoutingProviders").CheckState);
            }
        }

        // the task's answers: zones of 1 km by distance, the routing provider ticked in the zone
        // parameters, OK; the question on closing the report (save it?) answered No
        static Dictionary<string, Action<Form>> ZonesOf1Km()
        {
            return new Dictionary<string, Action<Form>> {
                { "frmTask", form =>
                    {
                        Field<RadioButton>(form, "rbDistance").Checked = true;
                        Field<TextBox>(form, "txtDistanceOrTime").Text = "1";
                        form.BeginInvoke(new Action(() =>
                        {
                            Field<Button>(form, "btnExtendedZoneParameters").PerformClick();
                            Field<Button>(form, "btnOK").PerformClick();
                        }));
                    } },
                { "frmZoneParams", form =>
                    {
                        Field<CheckedListBox>(Field<object>(form, "zoneParamsControl1"), "chklbRoutingProviders").SetItemChecked(0, true);
                        form.DialogResult = DialogResult.OK;
                    } },
                { "MessageBoxForm", form => form.DialogResult = DialogResult.No },
            };
        }
    }
}
