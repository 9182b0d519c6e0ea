using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.DistrictApi
{
    /// <summary>
    /// Districts are licensed: without the feature the Backend loads no district facade and the
    /// plug-in adds no district menu. These tests begin behind both checks: the facade is made as
    /// the Backend's TryLoadDistrict makes it, and the tools are clicked as the menu would.
    /// </summary>
    [Collection("Started program")]
    public partial class DistrictApiTests : IDisposable
    {
        static readonly Guid DistrictGuid = new Guid("5B0E3C4A-7D21-4F6B-9C8E-2A1D6F0B7E35");
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        readonly StartedProgram _started;
        readonly RegioApplication _app;
        readonly Project _project;

        public DistrictApiTests(StartedProgram started)
        {
            _started = started;
            _app = started.App;
            Assert.True(_app.IsPluginLoaded(DistrictGuid));
            Backend.Backend backend = (Backend.Backend)_app.InternalApplication;
            if (backend.DistrictFacade == null)
            {
                Type facade = Assembly.Load("SymeLor.GeoMarketing.District").GetExportedTypes()
                    .Single(t => t.IsClass && typeof(global::SymeLor.GeoMarketing.Interfaces.District.IDistrictFacade).IsAssignableFrom(t));
                typeof(Backend.Backend).GetField("_districtFacade", Any).SetValue(backend, facade.GetMethod("CreateInstance", new[] { typeof(Backend.Backend) }).Invoke(null, new object[] { backend }));
            }
            _project = _app.NewProject(Path.Combine(started.Dir, Guid.NewGuid().ToString("N") + ".rgx"));
        }

        public void Dispose()
        {
            _app.CloseProject();
        }

        static object Get(object target, string member)
        {
            PropertyInfo p = target.GetType().GetProperty(member, Any);
            return p != null ? p.GetValue(target) : target.GetType().GetField(member, Any).GetValue(target);
        }

        // A 4 x 4 (or side x side) grid of square areas with a number column "Pop" (10, 20, ...
        // 160), the work layer of the activated map of a shown layout.
        Layer Areas(int side = 4)
        {
            Layer layer = _project.NewLayer("Areas", LayerType.Polygon, null);
            _project.LoadResource(layer);
            Column pop = layer.InsertColumn("Pop", LayerColumnType.Integer, -1, 0);
            layer.BeginSetValues(new[] { pop });
            for (int i = 0; i < side * side; i++)
            {
                int x = 8000000 + 10000 * (i % side), y = 50000000 + 10000 * (i / side);
                int index = layer.AddGeoObject(new[] { new Point(x, y), new Point(x + 10000, y), new Point(x + 10000, y + 10000), new Point(x, y + 10000), new Point(x, y) });
                layer.SetValue(index, pop.Index, 10 * (i + 1));
            }
            layer.EndSetValues();
            Layout layout = _project.NewLayout("Map", null, new Size(21000, 29700), false);
            _project.LoadResource(layout);
            Page page = layout.GetFirstPage();
            layout.StartTransaction("TA_Map_AddLayer");
            Map map = page.AddMap(new RECTANGLE(500, page.Section.Height - 500, page.Section.Width - 500, 500), null);
            map.WorkLayer = map.ElementRoot.InsertLayer(layer, -1);
            layout.CommitTransaction();
            GuiComponentAccessor.Instance.SetResourceVisible(layout, true);
            GuiComponentAccessor.Instance.ActivatedMap = map;
            return layer;
        }

        // The Gui raises CustomToolClick when a tool of a plug-in's menu is clicked; the dialog the
        // tool opens is filled by fill and closed with its OK button (or the button named). A
        // dialog still open after that (a question or the refused dialog itself) is cancelled, so
        // the test ends.
        static void ClickTool(string key, string dialog, Action<Form> fill, string button = "btnOk")
        {
            bool pressed = false;
            Timer accept = new Timer { Interval = 100 };
            accept.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null)
                    return;
                if (pressed || form.GetType().Name != dialog)
                {
                    form.DialogResult = DialogResult.Cancel;
                    return;
                }
                pressed = true;
                fill(form);
                // Clicked after this tick, so the timer goes on ticking while OK runs.
                form.BeginInvoke(new Action(((Button)Get(form, button)).PerformClick));
            };
            accept.Start();
            try
            {
                typeof(GuiComponentAccessor).GetMethod("Raise_CustomToolClick", Any).Invoke(GuiComponentAccessor.Instance, new object[] { key });
            }
            finally
            {
                accept.Dispose();
            }
        }

        [Fact]
        public void GenerateTool_AssignsEveryAreaToOneOfTheAskedOwners_BalancedOnTheColumn()
        {
            Layer layer = Areas();
            System.Collections.Generic.List<string> unworkable = null;
            Form dialog = null;

            ClickTool("DistrictGenerate", "frmGenerate", form =>
            {
                dialog = form;
                // every field readable and reachable, the advanced part shown by its check box
                ((CheckBox)Get(form, "ckbAdvanced")).Checked = true;
                unworkable = Workable.Problems(form);
                ((NumericUpDown)Get(form, "nudLocationCount")).Value = 4;
                ((FarPoint.Win.Spread.SheetView)Get(form, "fpSpread1_Sheet1")).Cells[0, 0].Value = true;
            });

            Assert.Empty(unworkable);
            // disposed once used: left to the finalizer, Mono's Form.Dispose(false) lays out its
            // owner (the main window) and can throw on that thread
            Assert.True(dialog.IsDisposed);

            Layer owners = layer.OwnerLayer;
            Assert.NotNull(owners);
            Assert.Equal(4, owners.ObjectCount);
            // the map shows the owners made (the layer list lists the map's layers)
            Assert.True(GuiComponentAccessor.Instance.ActivatedMap.ContainsLayer(owners.Key));
            int pop = layer.Columns.GetFirstColumnWithName("Pop").Index;
            var values = Enumerable.Range(0, layer.ObjectCount).ToDictionary(i => layer.GetObjectKey(i), i => Convert.ToInt32(layer.GetValue(i, pop)));
            int[] sums = Enumerable.Range(0, 4).Select(o => owners.GetMemberKeys(owners.GetObjectKey(o)).Sum(k => values[k])).ToArray();
            // 1360 in all: every area in an owner, each owner near 340.
            Assert.Equal(1360, sums.Sum());
            Assert.All(sums, s => Assert.InRange(s, 340 * 0.7, 340 * 1.3));
        }

        // J55, the wizard: each Next moves one step on (base layer, action, options, second
        // level, execute), and Finish on the last step makes the owners asked for.
        [Fact]
        public void GenerateWizard_GoesOneStepPerNext_AndFinishMakesTheOwners()
        {
            Layer layer = Areas();
            // the wizard offers segmented areas only
            layer.SetSegmentation(true);
            var seen = new System.Collections.Generic.List<string>();
            var unworkable = new System.Collections.Generic.List<string>();
            int ticks = 0;
            Timer next = new Timer { Interval = 100 };
            next.Tick += (s, e) =>
            {
                Form wizard = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (wizard == null)
                    return;
                object step = Get(wizard, "CurrentStep");
                if (wizard.GetType().Name != "DistrictWizard" || ++ticks > 100)
                {
                    wizard.DialogResult = DialogResult.Cancel;
                    return;
                }
                if (seen.LastOrDefault() == step.GetType().Name)
                    return;
                seen.Add(step.GetType().Name);
                unworkable.AddRange(Workable.Problems((Control)step));
                if (step.GetType().Name == "ChooseGenerateNewOptions")
                    ((NumericUpDown)Get(step, "nudOwnerCount")).Value = 4;
                wizard.BeginInvoke(new Action(((Button)Get(wizard, "next")).PerformClick));
            };
            next.Start();
            try
            {
                typeof(GuiComponentAccessor).GetMethod("Raise_CustomToolClick", Any).Invoke(GuiComponentAccessor.Instance, new object[] { "DistrictGenerateWizard" });
            }
            finally
            {
                next.Dispose();
            }

            Assert.Equal(new[] { "ChooseBaseLayer", "ChooseAction", "ChooseGenerateNewOptions", "ChooseSecondLevel", "Execute" }, seen);
            Assert.Empty(unworkable);
            Assert.Equal(4, layer.OwnerLayer.ObjectCount);
        }

        // J55, the wizard twice on the same areas, 4 districts (object count) and a second level
        // of 2 regions: the second run makes them anew as the first, without an error window (the
        // districts layer then holds the first run's deleted owners when the regions' graph is built).
        [Fact]
        public void GenerateWizard_RunTwiceWithASecondLevel_MakesTheDistrictsAndRegionsAgain()
        {
            Layer layer = Areas();
            layer.SetSegmentation(true);
            int errors = 0;
            for (int run = 0; run < 2; run++)
            {
                string last = null;
                int ticks = 0;
                Timer next = new Timer { Interval = 100 };
                next.Tick += (s, e) =>
                {
                    Form wizard = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                    if (wizard == null || wizard.GetType().Name != "DistrictWizard")
                        return;
                    if (++ticks > 100)
                    {
                        wizard.DialogResult = DialogResult.Cancel;
                        return;
                    }
                    object step = Get(wizard, "CurrentStep");
                    if (last == step.GetType().Name)
                        return;
                    last = step.GetType().Name;
                    if (last == "ChooseBaseLayer")
                        ((ComboBox)Get(step, "cbBaseLayer")).SelectedItem = layer;
                    if (last == "ChooseGenerateNewOptions")
                        ((NumericUpDown)Get(step, "nudOwnerCount")).Value = 4;
                    if (last == "ChooseSecondLevel")
                    {
                        ((RadioButton)Get(step, "radioButton1")).Checked = true;
                        ((NumericUpDown)Get(step, "numericUpDown1")).Value = 2;
                    }
                    wizard.BeginInvoke(new Action(((Button)Get(wizard, "next")).PerformClick));
                };
                next.Start();
                try
                {
                    errors += ModalDialogs.Close("frmUnexpectedException", () => typeof(GuiComponentAccessor).GetMethod("Raise_CustomToolClick", Any)
                        .Invoke(GuiComponentAccessor.Instance, new object[] { "DistrictGenerateWizard" }));
                }
                finally
                {
                    next.Dispose();
                }
            }

            Assert.Equal(0, errors);
            int pop = layer.Columns.GetFirstColumnWithName("Pop").Index;
            Layer districts = layer.OwnerLayer, regions = districts.OwnerLayer;
            var districtSums = Enumerable.Range(0, districts.ObjectCount).ToDictionary(o => districts.GetObjectKey(o),
                o => districts.GetMemberKeys(districts.GetObjectKey(o)).Sum(k => Convert.ToInt32(layer.GetValue(layer.GetObjectIndex(k), pop))));
            Assert.Equal(new[] { 140, 220, 460, 540 }, districtSums.Values.OrderBy(v => v));
            Assert.Equal(new[] { 360, 1000 }, Enumerable.Range(0, regions.ObjectCount).Select(o => regions.GetMemberKeys(regions.GetObjectKey(o)).Sum(k => districtSums[k])).OrderBy(v => v));
        }

        // J55, generate with locations, as it runs after its dialog: the areas holding customers
        // go to the owner named by their column, the other areas to the nearest of those owners.
        [Fact]
        public void GenerateFromPoints_NamesTheOwnersAfterTheCustomers_AndAssignsEveryArea()
        {
            Layer layer = Areas();
            Layer customers = _project.NewLayer("Customers", LayerType.Point, null);
            _project.LoadResource(customers);
            Column rep = customers.InsertColumn("Rep", LayerColumnType.String, -1);
            customers.BeginSetValues(new[] { rep });
            // in the south-west area (Pop 10) and the north-east one (Pop 160)
            customers.SetValue(customers.AddGeoObject(new[] { new Point(8005000, 50005000) }), rep.Index, "West");
            customers.SetValue(customers.AddGeoObject(new[] { new Point(8035000, 50035000) }), rep.Index, "East");
            customers.EndSetValues();

            Type managerType = Assembly.Load("SymeLor.GeoMarketing.DistrictApi").GetType("SymeLor.GeoMarketing.DistrictApi.DistrictManager");
            managerType.GetMethod("GenerateFromPoints").Invoke(managerType.GetProperty("Instance").GetValue(null), new object[] { layer, customers, rep.Key, null, null, false });

            Layer owners = layer.OwnerLayer;
            int pop = layer.Columns.GetFirstColumnWithName("Pop").Index;
            var members = Enumerable.Range(0, owners.ObjectCount).ToDictionary(o => owners.GetFormattedValue(o, owners.IdColumn.Index),
                o => owners.GetMemberKeys(owners.GetObjectKey(o)).Select(k => Convert.ToInt32(layer.GetValue(layer.GetObjectIndex(k), pop))).ToArray());
            Assert.Equal(new[] { "East", "West" }, members.Keys.OrderBy(n => n));
            Assert.Equal(16, members.Values.Sum(m => m.Length));
            Assert.Contains(10, members["West"]);
            Assert.Contains(160, members["East"]);
        }

        // J58: the district report as the wizard's last step writes it, from the report manager
        // its steps fill, on owners made by the district manager's Generate.
        [Fact]
        public void RegionReport_WritesTheIndexPageWithEveryOwnerAndOnePagePerOwner()
        {
            Layer layer = Areas();
            string folder = Path.Combine(_started.Dir, "report");
            RegionReport(layer, folder, ("ShowLayout", false));

            string index = File.ReadAllText(Path.Combine(folder, "index.html"));
            Assert.All(new[] { "Region 1", "Region 2", "Region 3" }, name => Assert.Contains(name, index));
            for (int i = 0; i < layer.OwnerLayer.ObjectCount; i++)
                Assert.True(File.Exists(Path.Combine(folder, "region_" + layer.OwnerLayer.GetObjectKey(i), "index.html")));
        }

        // J58: the district report as PDF shows the map of the layout, an A4 page, in the report's map size,
        // on the first page below the statistics with its caption (not a picture larger than the page).
        [Fact]
        public void RegionReportAsPdf_ShowsTheMapOnTheFirstPageWithItsCaption()
        {
            string folder = Path.Combine(_started.Dir, "pdfreport");
            Type managerType = RegionReport(Areas(), folder, ("ExportPdf", true), ("ShowLayout", true));

            // the general report: the file named after the owner layer alone
            string general = Directory.GetFiles(folder, "*.pdf").OrderBy(f => f.Length).First();
            string caption = ((StringTable)managerType.GetProperty("StringTable").GetValue(null)).Get("ReportCaptionMap");
            using (PdfSharp.Pdf.PdfDocument pdf = PdfSharp.Pdf.IO.PdfReader.Open(general, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                Assert.Contains(caption, Texts(PdfSharp.Pdf.Content.ContentReader.ReadContent(pdf.Pages[0])));
        }

        // J58: the district report as PDF with the owners' locations: an owner's page gives the average
        // and largest distance of its members from its location, as the HTML page does (it gave the
        // location's ID, empty here, under the drive time caption and no distance).
        [Fact]
        public void RegionReportAsPdf_WithLocations_GivesTheOwnersDistancesFromItsLocation()
        {
            Layer layer = OwnersShown(), owners = layer.OwnerLayer, locations = Locations();
            int big = Enumerable.Range(0, 2).Single(i => owners.GetFormattedValue(i, owners.IdColumn.Index) == "Big");
            owners.BeginSetValues(new[] { owners.IdColumn });
            owners.SetValue(big, owners.IdColumn.Index, "West");
            owners.EndSetValues();
            string folder = Path.Combine(_started.Dir, "pdflocations");
            Assembly api = Assembly.Load("SymeLor.GeoMarketing.DistrictApi");
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            object report = Activator.CreateInstance(api.GetType("SymeLor.GeoMarketing.DistrictApi.ReportWizard.ReportManager"), _app);
            foreach (var set in new (string, object)[] { ("OwnerMapLayer", map.MapLayers.Cast<MapLayer>().Single(m => m.Layer.Key == owners.Key)), ("DistrictBackend", _app.InternalApplication.DistrictFacade),
                ("StartMap", map), ("StartLayout", map.Layout), ("ReportColumns", new[] { layer.Columns.GetFirstColumnWithName("Pop").Key }), ("ExportPdf", true), ("ShowLayout", false), ("ShowDiagramms", false),
                ("ShowOwnerDiagramms", false), ("ShowLocationInfo", true), ("LocationLayerKey", locations.Key), ("LocationColumnKey", locations.Columns.GetFirstColumnWithName("Rep").Key), ("OwnerLocationColumnKey", owners.IdColumn.Key) })
                report.GetType().GetProperty(set.Item1).SetValue(report, set.Item2);
            using (Form wizard = (Form)Activator.CreateInstance(api.GetType("SymeLor.GeoMarketing.DistrictApi.ReportWizard.DistrictReportWizard"), report))
                report.GetType().GetMethod("Execute").Invoke(report, new object[] { folder, wizard });

            StringTable strings = (StringTable)api.GetType("SymeLor.GeoMarketing.DistrictApi.DistrictManager").GetProperty("StringTable").GetValue(null);
            string page;
            using (PdfSharp.Pdf.PdfDocument pdf = PdfSharp.Pdf.IO.PdfReader.Open(Directory.GetFiles(folder, "*_" + owners.GetObjectKey(big) + ".pdf").Single(), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                page = Texts(PdfSharp.Pdf.Content.ContentReader.ReadContent(pdf.Pages[0]));
            Assert.Contains(strings.Get("ReportAvgDistance", "").Trim(), page);
            Assert.Contains(strings.Get("ReportMaxDistance", "").Trim(), page);
        }

        // Three regions made by the district manager's Generate, shown on the active map, and the district report
        // over them as the wizard's last step writes it, from the report manager its steps fill, into the folder.
        Type RegionReport(Layer layer, string folder, params (string, object)[] settings)
        {
            Assembly api = Assembly.Load("SymeLor.GeoMarketing.DistrictApi");
            Type managerType = api.GetType("SymeLor.GeoMarketing.DistrictApi.DistrictManager");
            string pop = layer.Columns.GetFirstColumnWithName("Pop").Key;
            managerType.GetMethod("Generate", new[] { typeof(Layer), typeof(Layer), typeof(double), typeof(int), typeof(string[]), typeof(double[]), typeof(double), typeof(string), typeof(bool), typeof(bool) })
                .Invoke(managerType.GetProperty("Instance").GetValue(null), new object[] { layer, null, 0.0, 3, new[] { pop }, new[] { 1.0 }, 10.0, "Region #", false, false });
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            map.Layout.StartTransaction("TA_Map_AddLayer");
            MapLayer owners = map.ElementRoot.InsertLayer(layer.OwnerLayer, -1);
            map.Layout.CommitTransaction();

            object report = Activator.CreateInstance(api.GetType("SymeLor.GeoMarketing.DistrictApi.ReportWizard.ReportManager"), _app);
            foreach (var set in new (string, object)[] { ("OwnerMapLayer", owners), ("DistrictBackend", _app.InternalApplication.DistrictFacade), ("StartMap", map),
                ("StartLayout", map.Layout), ("ReportColumns", new[] { pop }), ("ShowDiagramms", false), ("ShowOwnerDiagramms", false) }.Concat(settings))
                report.GetType().GetProperty(set.Item1).SetValue(report, set.Item2);
            using (Form wizard = (Form)Activator.CreateInstance(api.GetType("SymeLor.GeoMarketing.DistrictApi.ReportWizard.DistrictReportWizard"), report))
                report.GetType().GetMethod("Execute").Invoke(report, new object[] { folder, wizard });
            return managerType;
        }

        static string Texts(PdfSharp.Pdf.Content.Objects.CObject item)
        {
            if (item is PdfSharp.Pdf.Content.Objects.CString) return ((PdfSharp.Pdf.Content.Objects.CString)item).Value + "|";
            if (item is PdfSharp.Pdf.Content.Objects.COperator) return Texts(((PdfSharp.Pdf.Content.Objects.COperator)item).Operands);
            return item is PdfSharp.Pdf.Content.Objects.CSequence ? string.Concat(((PdfSharp.Pdf.Content.Objects.CSequence)item).Select(Texts)) : "";
        }

        // J58, the statistics report: one histogram per number column, one bar for each of the
        // 16 distinct values, all of the same (full) height.
        [Fact]
        public void StatisticReport_DrawsTheHistogramOfEveryNumberColumn()
        {
            Layer layer = Areas();
            string folder = Path.Combine(_started.Dir, "statistics");
            Assembly.Load("SymeLor.GeoMarketing.DistrictApi").GetType("SymeLor.GeoMarketing.DistrictApi.LayerReportGenerator")
                .GetMethod("CreateLayerReport", Any).Invoke(null, new object[] { layer, true, false, folder });

            using (Bitmap image = new Bitmap(Path.Combine(folder, "histogram" + layer.Columns.GetFirstColumnWithName("Pop").Index + ".png")))
            {
                // the plot is 300 x 200 pixels at (18, 18)
                int[] bars = Enumerable.Range(18, 300).Where(x => image.GetPixel(x, 217).ToArgb() != Color.White.ToArgb()).ToArray();
                Assert.Equal(16, bars.Length);
                Assert.All(bars, x => Assert.NotEqual(Color.White.ToArgb(), image.GetPixel(x, 18).ToArgb()));
            }
        }
    }
}
