using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.QuickStart;
using SymeLor.GeoMarketing.Shared;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.QuickStart
{
    /// <summary>
    /// The quick-start module as the Gui loads it (QuickStart.Load) and its ribbon tools hand on to it.
    /// Its tools are licensed and layer templates are read by licensed filters, so the jobs are
    /// tried behind those checks: the tool is clicked as the ribbon would, and the work the dialogs
    /// start is called with what the dialogs hand it.
    /// </summary>
    [Collection("Started program")]
    public class QuickStartTests : IDisposable
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        static readonly Assembly Module = typeof(QuickStartApi).Assembly;

        readonly StartedProgram _started;
        readonly Project _project;

        public QuickStartTests(StartedProgram started)
        {
            _started = started;
            // The start loaded the module named by the configuration key QuickStartAssembly.
            FieldInfo api = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.QuickStart").GetField("_quickStartApi", Any);
            Assert.IsType<QuickStartApi>(api.GetValue(null));
            _project = started.App.NewProject(Path.Combine(started.Dir, Guid.NewGuid().ToString("N") + ".rgx"));
        }

        public void Dispose()
        {
            ModalDialogs.Answer(() => _started.App.CloseProject(), new Dictionary<string, Action<Form>>());
        }

        static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, Any).Invoke(o, args);
        }

        // Squares of 10 km side in a row, their ids "A", "B", ...
        Layer Areas(string name, int count)
        {
            Layer layer = _project.NewLayer(name, LayerType.Polygon, null);
            _project.LoadResource(layer);
            layer.BeginSetValues(new[] { layer.IdColumn });
            for (int i = 0; i < count; i++)
            {
                int x = 8000000 + 10000 * i, y = 50000000;
                int index = layer.AddGeoObject(new[] { new Point(x, y), new Point(x + 10000, y), new Point(x + 10000, y + 10000), new Point(x, y + 10000), new Point(x, y) });
                layer.SetValue(index, layer.IdColumnIndex, ((char)('A' + i)).ToString());
            }
            layer.EndSetValues();
            return layer;
        }

        // Areas (see Areas) aggregated into districts, the i-th area into the district owners[i].
        Layer Districts(string name, params string[] owners)
        {
            Layer areas = Areas(name + " areas", owners.Length);
            areas.OwnerColumn.CreateOwnerLayer();
            foreach (string owner in owners.Distinct())
            {
                areas.SelectAll(false);
                for (int i = 0; i < owners.Length; i++)
                    areas.SelectObject(i, owners[i] == owner);
                areas.AggregateSelectedObjects(owner);
            }
            return areas.OwnerLayer;
        }

        Map MapOf(Layer layer)
        {
            Layout layout = _project.NewLayout("Map " + layer.Name, null, new Size(21000, 29700), false);
            _project.LoadResource(layout);
            Page page = layout.GetFirstPage();
            layout.StartTransaction("TA_Map_AddLayer");
            Map map = page.AddMap(new RECTANGLE(500, page.Section.Height - 500, page.Section.Width - 500, 500), null);
            map.WorkLayer = map.ElementRoot.InsertLayer(layer, -1);
            layout.CommitTransaction();
            return map;
        }

        // J12/J65: the ribbon tools reach the module; each opens its dialog (closed again here) on a
        // project with a map layer and a point layer.
        [Theory]
        [InlineData("FileReplaceLayer", "frmTaskReplaceProjectLayer")]
        [InlineData("ReportCompositionList", "frmCompositionList")]
        [InlineData("ReportGrowthOptions", "frmGetParameters")]
        public void RibbonTool_OpensTheDialogOfTheModule(string tool, string dialog)
        {
            Areas("Zones", 2);
            _project.NewLayer("Shops", LayerType.Point, null);
            string opened = null;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null)
                    return;
                timer.Dispose();
                opened = form.GetType().Name;
                form.Close();
            };
            timer.Start();
            GuiComponentAccessor.Instance.ToolClick(tool);
            Assert.Equal(dialog, opened);
        }

        // The data source's preview, opened from the task dialog at the top of the screen, lies whole
        // on the screen's working area, so its rows can be read.
        [Fact]
        public void DataSourcePreview_FromADialogAtTheTopOfTheScreen_LiesOnTheScreen()
        {
            string file = Path.Combine(_started.Dir, "preview.csv");
            File.WriteAllText(file, "Name;Longitude;Latitude\nFirst;8.5;50.1\n");
            string step = "source";
            Rectangle shown = Rectangle.Empty;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null)
                    return;
                if (form.GetType().Name == "frmPreview")
                {
                    step = "previewed";
                    shown = form.Bounds;
                    form.Close();
                }
                else if (step == "source")
                {
                    step = "preview";
                    form.Top = Screen.GetWorkingArea(form).Top;
                    Control selector = form.Controls.Find("dataSourceSelector1", true)[0];
                    selector.GetType().GetMethod("InitFrom", new[] { typeof(string) }).Invoke(selector, new object[] { file });
                    form.BeginInvoke(new Action(((Button)selector.Controls.Find("btnPreview", true)[0]).PerformClick));
                }
                else if (step == "previewed")
                    form.Close();
            };
            timer.Start();
            try
            {
                Module.GetType("SymeLor.GeoMarketing.QuickStart.QuickStartManager").GetMethod("ExecTask_VisualizeLocations").Invoke(null, null);
            }
            finally
            {
                timer.Dispose();
            }
            Assert.Equal("previewed", step);
            Assert.True(Screen.GetWorkingArea(shown).Contains(shown), "the preview at " + shown);
        }

        // J12/J64: replacing a layer puts the new layer in place of the old one in every map that
        // shows it (the layer the template import made, handed on as updateLayer hands it).
        [Fact]
        public void ReplaceLayer_PutsTheNewLayerInPlaceOfTheOldOneInTheMaps()
        {
            Layer oldLayer = Areas("Old", 2);
            Layer newLayer = Areas("New", 3);
            Map map = MapOf(oldLayer);
            Layout layout = map.Layout;
            using (Form form = (Form)Activator.CreateInstance(Module.GetType("SymeLor.GeoMarketing.QuickStart.frmTaskReplaceProjectLayer"), true))
            {
                UpdateSettings settings = new UpdateSettings(new[] { oldLayer }, new[] { newLayer }, new[] { new Dictionary<string, string>() },
                    new string[1][], new Layer[1][], new string[1][], new ColumnCalculationMode[1][], new string[1][], new string[1][], new string[1][], new ColumnCalculationMode[1][]);
                Call(form, "updateLayouts", new[] { layout }, settings);
            }
            string[] shown = layout.AllMaps13.SelectMany(m => m.MapLayers.Cast<MapLayer>()).Select(l => l.Layer.Name).ToArray();
            Assert.Contains("New", shown);
            Assert.DoesNotContain("Old", shown);
        }

        // J12/J64: the replace dialog's backup lies in the project's folder, named by the prefix and
        // the project's file name.
        [Fact]
        public void ReplaceLayer_OffersTheBackupInTheProjectsFolder()
        {
            Areas("Zones", 2);
            using (Form form = (Form)Activator.CreateInstance(Module.GetType("SymeLor.GeoMarketing.QuickStart.frmTaskReplaceProjectLayer"), true))
                Assert.Equal(Path.Combine(Path.GetDirectoryName(_project.FileName), "Task update project layer backup filename prefix" + Path.GetFileName(_project.FileName)),
                    form.Controls.Find("txtBackupFile", true)[0].Text);
        }

        // The native layer filter behind its licence checks: each call goes to the code they guard.
        class NativeFilterBehindTheChecks : SymeLor.GeoMarketing.Interfaces.IImportFilter
        {
            readonly SymeLor.GeoMarketing.Filters.NativeImportFilter _filter = new SymeLor.GeoMarketing.Filters.NativeImportFilter();
            object Licensed(string name, params object[] args)
            {
                try { return _filter.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_filter, args); }
                catch (TargetInvocationException e) { throw e.InnerException; }
            }
            public string Name { get { return _filter.Name; } }
            public string FileFilter { get { return _filter.FileFilter; } }
            public bool SupportsStreams { get { return true; } }
            public bool CanImport(string filename) { using (Stream s = File.OpenRead(filename)) return filename.EndsWith(".lay") && CanImport(s); }
            public bool CanImport(Stream stream) { return (bool)Licensed("CanImportLicensed", stream); }
            public SymeLor.GeoMarketing.Shared.LayerType PreviewType(string filename) { return (SymeLor.GeoMarketing.Shared.LayerType)Licensed("PreviewTypeLicensed", filename); }
            public bool PreviewSegmented(string filename) { return _filter.PreviewSegmented(filename); }
            public string GetName(string filename) { return _filter.GetName(filename); }
            public IDictionary<string, string> GetMetadataPreview(string filename) { return (IDictionary<string, string>)Licensed("GetMetadataPreviewLicensed", filename); }
            public bool IsIncomplete(string filename) { return _filter.IsIncomplete(filename); }
            public SymeLor.GeoMarketing.Interfaces.BoundingBox GetBoundingBox(string filename) { return _filter.GetBoundingBox(filename); }
            public SymeLor.GeoMarketing.Interfaces.ILayer[] Import(SymeLor.GeoMarketing.Interfaces.IBackend backend, SymeLor.GeoMarketing.Interfaces.IProject project, string filename, Progress progress, SymeLor.GeoMarketing.Interfaces.IProjectFolder folder)
            {
                using (Stream s = File.OpenRead(filename)) return Import(backend, project, s, progress, folder);
            }
            public SymeLor.GeoMarketing.Interfaces.ILayer[] Import(SymeLor.GeoMarketing.Interfaces.IBackend backend, SymeLor.GeoMarketing.Interfaces.IProject project, Stream stream, Progress progress, SymeLor.GeoMarketing.Interfaces.IProjectFolder folder)
            {
                return (SymeLor.GeoMarketing.Interfaces.ILayer[])Licensed("ImportLicensed", backend, project, stream, progress, folder);
            }
            public string[] GetTouchedFiles(string filename) { return _filter.GetTouchedFiles(filename); }
        }

        // The native layer export behind its licence check, for the export of a project layer.
        class NativeExportBehindTheCheck : SymeLor.GeoMarketing.Interfaces.IExportFilter
        {
            readonly SymeLor.GeoMarketing.Filters.NativeExportFilter _filter = new SymeLor.GeoMarketing.Filters.NativeExportFilter();
            public string Name { get { return _filter.Name; } }
            public string FileFilter { get { return _filter.FileFilter; } }
            public bool CanExport(SymeLor.GeoMarketing.Interfaces.IMapLayer mapLayer) { return true; }
            public bool CanExport(SymeLor.GeoMarketing.Interfaces.ILayer layer) { return true; }
            public bool SupportsHierarchies { get { return _filter.SupportsHierarchies; } }
            public bool IsDefault { get { return _filter.IsDefault; } }
            public bool SupportsStreams { get { return _filter.SupportsStreams; } }
            public bool SupportsLogicalNames { get { return _filter.SupportsLogicalNames; } }
            public void Export(SymeLor.GeoMarketing.Interfaces.IMapLayer mapLayer, string filename, SymeLor.GeoMarketing.Interfaces.IBackend backend, SymeLor.GeoMarketing.Interfaces.IProject project, Progress progress, string logicalName) { throw new NotSupportedException(); }
            public void Export(SymeLor.GeoMarketing.Interfaces.IMapLayer mapLayer, Stream stream, SymeLor.GeoMarketing.Interfaces.IBackend backend, SymeLor.GeoMarketing.Interfaces.IProject project, Progress progress, string logicalName) { throw new NotSupportedException(); }
            public void Export(SymeLor.GeoMarketing.Interfaces.ILayer layer, string filename, SymeLor.GeoMarketing.Interfaces.IBackend backend, SymeLor.GeoMarketing.Interfaces.IProject project, Progress progress, bool withOwners, string logicalName)
            {
                using (FileStream fs = File.Create(filename)) Export(layer, fs, backend, project, progress, withOwners, logicalName);
            }
            public void Export(SymeLor.GeoMarketing.Interfaces.ILayer layer, Stream stream, SymeLor.GeoMarketing.Interfaces.IBackend backend, SymeLor.GeoMarketing.Interfaces.IProject project, Progress progress, bool withOwners, string logicalName)
            {
                Call(_filter, "ExportLicensed", layer, stream, backend, project, progress, withOwners, logicalName);
            }
        }

        // J10/J12: replacing a project layer by a newer template of it (a native layer file with its
        // metadata, umlauts included, written by the project explorer's export of the layer),
        // behind the filters' licence checks: the dialog finds the template by the metadata the
        // file's header holds, and OK runs to the result, whose choices name the layer each lists;
        // the map then shows the template's objects.
        [Fact]
        public void ReplaceLayer_ReplacesTheLayerByANewerTemplateOfIt()
        {
            Layer zones = Areas("Zones", 2), newer = Areas("Zones", 3);
            foreach (Layer layer in new[] { zones, newer })
            {
                layer.Metadata["LayerKey"] = "Zonen Süd";
                layer.Metadata["LayerLanguage"] = "EN";
                layer.Metadata["LayerVersion"] = layer == zones ? "1" : "2";
            }
            Map map = MapOf(zones);
            string folder = Path.Combine(_started.Dir, Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(folder);
            FieldInfo importFilters = typeof(SymeLor.GeoMarketing.Filters.Directory).GetField("_importFilters", Any);
            FieldInfo exportFilters = typeof(SymeLor.GeoMarketing.Filters.Directory).GetField("_exportFilters", Any);
            object licensedImport = importFilters.GetValue(null), licensedExport = exportFilters.GetValue(null);
            importFilters.SetValue(null, new SymeLor.GeoMarketing.Interfaces.IImportFilter[] { new NativeFilterBehindTheChecks() });
            exportFilters.SetValue(null, new SymeLor.GeoMarketing.Interfaces.IExportFilter[] { new NativeExportBehindTheCheck() });
            try
            {
                object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager").GetProperty("Instance", Any).GetValue(null);
                Assert.Equal(1, ModalDialogs.Answer(() => Call(gui, "Handle_ProjectExplorer_ExportResource", new object[] { new object[] { newer.Key } }),
                    new Dictionary<string, Action<Form>> { { "frmExportLayerAsTemplate", form =>
                    {
                        form.Controls.Find("txtFilename", true)[0].Text = Path.Combine(folder, "zones.lay");
                        ((Button)form.Controls.Find("btnOK", true)[0]).PerformClick();
                    } } }));
                _started.App.InternalApplication.SetTemplateRootDir(folder);
                _project.CloseResource(newer);
                _project.DeleteResource(newer);
                using (Form form = (Form)Activator.CreateInstance(Module.GetType("SymeLor.GeoMarketing.QuickStart.frmTaskReplaceProjectLayer"), true))
                {
                    form.Show();
                    Workable.Assert(form);
                    Assert.Equal("Zones", Assert.Single(((ListBox)form.Controls.Find("lbTemplates", true)[0]).Items.Cast<string>()));
                    ((RadioButton)form.Controls.Find("rbNoBackup", true)[0]).Checked = true;
                    Assert.Equal(0, ModalDialogs.Close("frmUnexpectedException", ((Button)form.Controls.Find("btnOK", true)[0]).PerformClick));
                    Assert.True(form.Controls.Find("btnClose", true)[0].Visible);
                    // the result's choices that name the new layer list the area only it has
                    List<string> listed = new List<string>();
                    foreach (RadioButton choice in new[] { "rbUnmatchingSourceObjects", "rbEmptyTargetObjects", "rbEqualIdsInSource" }.Select(n => (RadioButton)form.Controls.Find(n, true)[0]).Where(r => r.Text.Contains("new layer")))
                    {
                        choice.Checked = true;
                        ListView list = form.Controls.Find("pnlListView", true)[0].Controls.OfType<ListView>().Single(l => l.Visible);
                        listed.AddRange(Enumerable.Range(0, list.Items.Count).Select(i => list.Items[i].Text));
                    }
                    Assert.Equal(new[] { "C" }, listed);
                }
            }
            finally
            {
                importFilters.SetValue(null, licensedImport);
                exportFilters.SetValue(null, licensedExport);
                _started.App.InternalApplication.SetTemplateRootDir(_started.App.Settings.TemplatePath);
            }
            Layer shown = map.MapLayers.Cast<MapLayer>().Single().Layer;
            Assert.Equal("2", shown.Metadata["LayerVersion"]);
            Assert.Equal("Zonen Süd", shown.Metadata["LayerKey"]);
            Assert.Equal(3, shown.ObjectCount);
        }

        // J65: the composition list lists for each zone the base objects in it and is written as
        // a spreadsheet (the parameters the dialog hands to its OkClicked handler).
        [Fact]
        public void CompositionList_WritesTheBaseObjectsOfEachZone()
        {
            Layer zones = Areas("Zones", 2);
            Layer shops = _project.NewLayer("Shops", LayerType.Point, null);
            _project.LoadResource(shops);
            Column name = shops.InsertColumn("Name", LayerColumnType.String, -1, 20);
            shops.BeginSetValues(new[] { name });
            string[] names = { "First", "Second", "Third" };
            for (int i = 0; i < 3; i++)
                shops.SetValue(shops.AddGeoObject(new[] { new Point(8002000 + 6000 * i, 50005000) }), name.Index, names[i]);
            shops.EndSetValues();
            string file = Path.Combine(_started.Dir, "composition.xml");

            Type task = Module.GetType("SymeLor.GeoMarketing.QuickStart.TaskCompositionList.Task");
            object parameters = Activator.CreateInstance(Module.GetType("SymeLor.GeoMarketing.QuickStart.TaskCompositionList.TaskParams"));
            foreach (KeyValuePair<string, object> p in new Dictionary<string, object> {
                { "ProgressControl", Activator.CreateInstance(typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.CompositionListProgressControl"), true) }, { "ZonesLayer", zones }, { "BaseLayer", shops },
                { "BaseLayerColumnsInReport", new[] { name.Key } }, { "ExcelPath", file } })
                parameters.GetType().GetField(p.Key).SetValue(parameters, p.Value);
            Assert.True((bool)Call(Activator.CreateInstance(task, true), "go", parameters));

            string written = File.ReadAllText(file);
            int a = written.IndexOf(">A<"), b = written.IndexOf(">B<");
            Assert.True(a >= 0 && b > a);
            // First and Second lie in zone A, Third in zone B.
            Assert.InRange(written.IndexOf("First"), a, b);
            Assert.InRange(written.IndexOf("Second"), a, b);
            Assert.True(written.IndexOf("Third") > b);
        }

        // J65: in the composition list's dialog with Excel ticked and no file named yet, the "..."
        // button opens the file dialog (an empty path has no folder to start in).
        [Fact]
        public void CompositionList_ExcelPathButtonWithNoPathYet_OpensTheFileDialog()
        {
            Areas("Zones", 2);
            _project.NewLayer("Shops", LayerType.Point, null);
            Exception thrown = null;
            bool fileDialog = false;
            ModalDialogs.Answer(() => Module.GetType("SymeLor.GeoMarketing.QuickStart.QuickStartManager").GetMethod("ExecTask_CompositionList").Invoke(null, null),
                new Dictionary<string, Action<Form>> {
                    { "frmCompositionList", form =>
                        {
                            ((CheckBox)form.Controls.Find("cbExcel", true)[0]).Checked = true;
                            form.Controls.Find("textBox2", true)[0].Text = "";
                            form.BeginInvoke(new Action(() =>
                            {
                                try { ((Button)form.Controls.Find("bExcelPath", true)[0]).PerformClick(); }
                                catch (Exception e) { thrown = e; }
                                form.Close();
                            }));
                        } },
                    { "DialogForm", form =>
                        {
                            fileDialog = true;
                            form.Close();
                        } } });
            Assert.Null(thrown);
            Assert.True(fileDialog);
        }

        // J65: the ribbon's ReportCompositionList is enabled by a zones (area) layer and a second
        // layer (it asked for a table layer, which the composition list cannot use)
        [Fact]
        public void ReportCompositionList_IsEnabledWithAZonesLayer()
        {
            Areas("Zones", 2);
            _project.NewLayer("Shops", LayerType.Point, null);
            object manager = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            manager.GetType().GetMethod("UpdateToolbarState", Any).Invoke(manager, null);
            Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ribbon = (Infragistics.Win.UltraWinToolbars.UltraToolbarsManager)_started.App.Gui.MdiParent.GetType().GetProperty("UltraToolbar", Any).GetValue(_started.App.Gui.MdiParent);
            Assert.True(ribbon.Tools["ReportCompositionList"].SharedProps.Enabled);
        }

        // J65: comparing two district layers (the districts of nine areas each, in geographic
        // coordinates), started as the report panel's button starts it, with the layers the dialog
        // offers: the report has a page for each district both layers have, then one for the
        // district only the second has; the labels draw at the 11 pt the task sets, and the
        // locations (a point layer chosen for both) at the size of the layer's default symbol.
        [Fact]
        public void CompareDistricts_ReportsTheSharedDistrictsAndTheOnesOnlyOneLayerHas()
        {
            Districts("First", "North", "North", "North", "North", "South", "South", "South", "South", "South");
            Districts("Second", "North", "North", "North", "South", "South", "South", "South", "West", "West");
            Layer shops = _project.NewLayer("Shops", LayerType.Point, null);
            _project.LoadResource(shops);
            shops.AddGeoObject(new[] { new Point(8005000, 50005000) });

            // OK on the dialog with what it offers; the question on closing the report (save it?)
            // is answered No.
            Type task = Module.GetType("SymeLor.GeoMarketing.QuickStart.TaskCompareDistricts.Task");
            StringBuilder text = new StringBuilder("|");
            bool closed = false;
            ModalDialogs.Answer(() =>
            {
                Module.GetType("SymeLor.GeoMarketing.QuickStart.QuickStartManager").GetMethod("ExecTask_CompareDistricts").Invoke(null, null);
                try
                {
                    object instance = task.GetField("_instance", Any).GetValue(null);
                    MemoryStream report = (MemoryStream)task.GetField("_pdfReportStream", Any).GetValue(instance);
                    using (PdfDocument pdf = PdfReader.Open(new MemoryStream(report.ToArray()), PdfDocumentOpenMode.Import))
                        foreach (PdfPage page in pdf.Pages)
                            Collect(ContentReader.ReadContent(page), text);
                    Map map = ((Layout[])task.GetField("_testLayouts", Any).GetValue(instance))[0].AllMaps[0];
                    // the labels draw at the size the task set (a size that follows the map is kept in map units)
                    MapLayer districts = map.MapLayers[0];
                    FontDescription font = (FontDescription)districts.InternalMapLayer.LabelRenderer.GetParameter("FONT", districts.Layer.GetObjectKey(0));
                    double size = font.Fixation == SizeFixationType.Geo ? map.ProjectedToLayout(font.Size) : font.Size;
                    Assert.InRange(size, UnitConverter.PointToLayoutUnits(11) - 1, UnitConverter.PointToLayoutUnits(11) + 1);
                    foreach (MapLayer locations in map.MapLayers.Cast<MapLayer>().Where(l => l.Layer.Type == LayerType.Point))
                        Assert.Equal(SymbolDescription.CreateDefault().Size, ((SymbolDescription)locations.InternalMapLayer.ActiveRenderer.GetParameter("SYMBOL", shops.GetObjectKey(0))).Size);
                    // the report window shows the report's pages where a user can work them and its Close button closes it
                    Form window = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmReportPresenter");
                    Workable.Assert(window);
                    Control view = window.Controls.Find("pdfPageView1", true)[0];
                    object document = view.GetType().GetProperty("Document").GetValue(view);
                    Assert.True((int)document.GetType().GetProperty("PageCount").GetValue(document) > 0);
                    ((Button)window.Controls.Find("btnClose", true)[0]).PerformClick();
                    Assert.False(window.Visible);
                }
                finally
                {
                    closed = (bool)task.GetMethod("CloseReportPresenter").Invoke(null, null);
                }
            }, new Dictionary<string, Action<Form>> {
                { "frmGetCompareParameters", form =>
                    {
                        // the last entry of each location list is the Shops layer
                        foreach (string locations in new[] { "cbLocation1", "cbLocation2" })
                        {
                            ComboBox list = (ComboBox)form.GetType().GetField(locations, Any).GetValue(form);
                            list.SelectedIndex = list.Items.Count - 1;
                        }
                        form.BeginInvoke(new Action(((Button)form.GetType().GetField("btnOK", Any).GetValue(form)).PerformClick));
                    } },
                { "MessageBoxForm", form => form.DialogResult = DialogResult.No } });
            Assert.True(closed);
            string written = text.ToString();
            // the overview table: 2 districts in the first layer, 3 in the second
            Assert.Contains("|2|3|", written);
            // a page for each shared district (both layers and the deviation), then West alone
            int north = written.IndexOf("|North|North|"), south = written.IndexOf("|South|South|"), west = written.IndexOf("|West|");
            Assert.True(north > 0 && south > north && west > south);
            Assert.DoesNotContain("Deviation", written.Substring(west));
        }

        // J65: comparing two district layers that share a number column: the report is written with
        // the chart of each district's deviation from the average in that column
        [Fact]
        public void CompareDistricts_WithASharedNumberColumn_WritesTheReport()
        {
            foreach (Layer districts in new[] { Districts("First", "North", "North", "South"), Districts("Second", "North", "South", "South") })
            {
                Column pop = districts.InsertColumn("Pop", LayerColumnType.Integer, -1, 0);
                for (int i = 0; i < districts.ObjectCount; i++)
                    districts.SetValue(i, pop.Index, 100 * (i + 1));
            }
            Type task = Module.GetType("SymeLor.GeoMarketing.QuickStart.TaskCompareDistricts.Task");
            long written = 0;
            ModalDialogs.Answer(() =>
            {
                Module.GetType("SymeLor.GeoMarketing.QuickStart.QuickStartManager").GetMethod("ExecTask_CompareDistricts").Invoke(null, null);
                MemoryStream report = (MemoryStream)task.GetField("_pdfReportStream", Any).GetValue(task.GetField("_instance", Any).GetValue(null));
                written = report == null ? 0 : report.Length;
                task.GetMethod("CloseReportPresenter").Invoke(null, null);
            }, new Dictionary<string, Action<Form>> {
                { "frmGetCompareParameters", form => form.BeginInvoke(new Action(((Button)form.GetType().GetField("btnOK", Any).GetValue(form)).PerformClick)) },
                { "MessageBoxForm", form => form.DialogResult = DialogResult.No } });
            Assert.True(written > 0);
        }

        // J65: districts numbered past 9 are matched by name as the others are: D10, which both
        // layers have, gets one page among the compared districts (it got a page in each layer's
        // part, after D2 and after D3: the merge stepped by ordinal order through names sorted
        // naturally)
        [Fact]
        public void CompareDistricts_MatchesADistrictNumberedPastNine()
        {
            Districts("First", "D1", "D2", "D10");
            Districts("Second", "D1", "D3", "D10");
            string written = CompareReport();
            int d10 = written.IndexOf("|D10|D10|");
            Assert.True(d10 > 0 && d10 == written.LastIndexOf("|D10|D10|") && d10 < written.IndexOf("|D2|D2|"), written);
        }

        // J65: the overview table of the comparison has its variance rows (they were computed
        // but never added to the table)
        [Fact]
        public void CompareDistricts_OverviewTableHasTheVarianceRows()
        {
            Districts("First", "North", "North", "South");
            Districts("Second", "North", "South", "South");
            Assert.Contains("|Variance**:|", CompareReport());
        }

        // the comparison of the two district layers, OK in its dialog, No to saving the report:
        // the report's text, each piece between bars
        static string CompareReport()
        {
            Type task = Module.GetType("SymeLor.GeoMarketing.QuickStart.TaskCompareDistricts.Task");
            StringBuilder text = new StringBuilder("|");
            ModalDialogs.Answer(() =>
            {
                Module.GetType("SymeLor.GeoMarketing.QuickStart.QuickStartManager").GetMethod("ExecTask_CompareDistricts").Invoke(null, null);
                MemoryStream report = (MemoryStream)task.GetField("_pdfReportStream", Any).GetValue(task.GetField("_instance", Any).GetValue(null));
                using (PdfDocument pdf = PdfReader.Open(new MemoryStream(report.ToArray()), PdfDocumentOpenMode.Import))
                    foreach (PdfPage page in pdf.Pages)
                        Collect(ContentReader.ReadContent(page), text);
                task.GetMethod("CloseReportPresenter").Invoke(null, null);
            }, new Dictionary<string, Action<Form>> {
                { "frmGetCompareParameters", form => form.BeginInvoke(new Action(((Button)form.GetType().GetField("btnOK", Any).GetValue(form)).PerformClick)) },
                { "MessageBoxForm", form => form.DialogResult = DialogResult.No } });
            return text.ToString();
        }

        // J65: the growth options on a layer of four areas (one without revenue), growth 10, OK on
        // the dialog: the report is written, its map with a legend that shows the remax ranges.
        // Behind the renderer's licence check: the map layer the task inserts gets the simple
        // renderer that MapLayer.AddRenderer adds after its check.
        [Fact]
        public void GrowthOptions_WritesTheReportWithTheRemaxMapAndItsLegend()
        {
            Layer areas = Areas("Areas", 4);
            Column revenue = areas.InsertColumn("Revenue", LayerColumnType.Double, -1, 0), potential = areas.InsertColumn("Potential", LayerColumnType.Double, -1, 0);
            object[] revenues = { 30.0, 20.0, 50.0, null }, potentials = { 20.0, 100.0, 60.0, 20.0 };
            for (int i = 0; i < 4; i++)
            {
                areas.SetValue(i, revenue.Index, revenues[i]);
                areas.SetValue(i, potential.Index, potentials[i]);
            }
            Type task = Module.GetType("SymeLor.GeoMarketing.QuickStart.TaskCalcGrowthOptions.Task");
            long written = 0;
            bool legendShowsTheAreas = false;
            BehindTheRendererCheck(() =>
            {
                ModalDialogs.Answer(() =>
                {
                    Module.GetType("SymeLor.GeoMarketing.QuickStart.QuickStartManager").GetMethod("ExecTask_CalcGrowthOptions").Invoke(null, null);
                    object instance = task.GetField("_instance", Any).GetValue(null);
                    written = ((MemoryStream)task.GetField("_pdfReportStream", Any).GetValue(instance)).Length;
                    Page page = ((Layout[])task.GetField("_reportLayout", Any).GetValue(instance))[0].GetFirstPage();
                    for (int i = 0; i < page.ElementCount; i++)
                        if (page.Element(i) is MapLegendElement)
                            legendShowsTheAreas = ((MapLegendElement)page.Element(i)).IsMapItemShown(page.GetFirstMap().MapLayers[0]);
                    Assert.True((bool)task.GetMethod("CloseReportPresenter").Invoke(null, null));
                }, new Dictionary<string, Action<Form>> {
                    { "frmGetParameters", form =>
                        {
                            ((CheckBox)form.Controls.Find("chkEnableGrowth", true)[0]).Checked = true;
                            form.Controls.Find("txtGrowth", true)[0].Text = "10";
                            form.BeginInvoke(new Action(((Button)form.Controls.Find("btnOK", true)[0]).PerformClick));
                        } },
                    { "MessageBoxForm", form => form.DialogResult = DialogResult.No } });
            });
            Assert.True(written > 0);
            Assert.True(legendShowsTheAreas);
        }

        // The growth options with growth off and its number box emptied: OK writes the report (the
        // number is not needed then).
        [Fact]
        public void GrowthOptions_GrowthOffWithItsNumberEmptied_WritesTheReport()
        {
            Layer areas = Areas("Areas", 4);
            Column revenue = areas.InsertColumn("Revenue", LayerColumnType.Double, -1, 0), potential = areas.InsertColumn("Potential", LayerColumnType.Double, -1, 0);
            for (int i = 0; i < 4; i++)
            {
                areas.SetValue(i, revenue.Index, 10.0 * (i + 1));
                areas.SetValue(i, potential.Index, 50.0);
            }
            Type task = Module.GetType("SymeLor.GeoMarketing.QuickStart.TaskCalcGrowthOptions.Task");
            long written = 0;
            BehindTheRendererCheck(() => ModalDialogs.Answer(() =>
            {
                Module.GetType("SymeLor.GeoMarketing.QuickStart.QuickStartManager").GetMethod("ExecTask_CalcGrowthOptions").Invoke(null, null);
                written = ((MemoryStream)task.GetField("_pdfReportStream", Any).GetValue(task.GetField("_instance", Any).GetValue(null))).Length;
                Assert.True((bool)task.GetMethod("CloseReportPresenter").Invoke(null, null));
            }, new Dictionary<string, Action<Form>> {
                { "frmGetParameters", form =>
                    {
                        ((CheckBox)form.Controls.Find("chkEnableGrowth", true)[0]).Checked = false;
                        form.Controls.Find("txtGrowth", true)[0].Text = "";
                        form.BeginInvoke(new Action(((Button)form.Controls.Find("btnOK", true)[0]).PerformClick));
                    } },
                { "MessageBoxForm", form => form.DialogResult = DialogResult.No } }));
            Assert.True(written > 0);
        }

        // Runs the call behind the renderer's licence check: each map layer inserted gets the
        // simple renderer that MapLayer.AddRenderer adds after its check.
        void BehindTheRendererCheck(Action call)
        {
            SymeLor.GeoMarketing.Backend.EventHub.Listener simple = (ta, sender, type, post, args) =>
            {
                SymeLor.GeoMarketing.Interfaces.IMap map = (SymeLor.GeoMarketing.Interfaces.IMap)sender;
                if (!post || map.MapLayerCount == 0 || map[map.MapLayerCount - 1].Key != (int)args[0])
                    return;
                SymeLor.GeoMarketing.Interfaces.IMapLayer inserted = map[map.MapLayerCount - 1];
                object renderer = _project.InternalProject.GetType().GetMethod("CreateLayerRenderer", new[] { typeof(ushort), typeof(SymeLor.GeoMarketing.Interfaces.IMapLayer) }).Invoke(_project.InternalProject, new object[] { (ushort)3, inserted });
                ((System.Collections.IList)inserted.GetType().GetField("_renderers", Any).GetValue(inserted)).Add(renderer);
                renderer.GetType().GetMethod("InitDependencies").Invoke(renderer, null);
            };
            SymeLor.GeoMarketing.Backend.EventHub.Register(simple, SymeLor.GeoMarketing.Backend.EventHub.EventType.MapLayersChanged);
            try
            {
                call();
            }
            finally
            {
                SymeLor.GeoMarketing.Backend.EventHub.Deregister(simple, SymeLor.GeoMarketing.Backend.EventHub.EventType.MapLayersChanged);
            }
        }

        // J65: the growth options first on a polygon layer with no objects (its message answered),
        // then on four areas, the report closed: the close takes the remax and growth columns away.
        [Fact]
        public void GrowthOptions_AfterTheNoObjectsMessage_CloseTakesTheColumnsAway()
        {
            Layer empty = _project.NewLayer("Empty", LayerType.Polygon, null);
            _project.LoadResource(empty);
            empty.InsertColumn("Revenue", LayerColumnType.Double, -1, 0);
            empty.InsertColumn("Potential", LayerColumnType.Double, -1, 0);
            Layer areas = Areas("Areas", 4);
            Column revenue = areas.InsertColumn("Revenue", LayerColumnType.Double, -1, 0), potential = areas.InsertColumn("Potential", LayerColumnType.Double, -1, 0);
            for (int i = 0; i < 4; i++)
            {
                areas.SetValue(i, revenue.Index, 10.0 * (i + 1));
                areas.SetValue(i, potential.Index, 50.0);
            }
            string[] columns = areas.Columns.Cast<Column>().Select(c => c.Name).ToArray();
            Type task = Module.GetType("SymeLor.GeoMarketing.QuickStart.TaskCalcGrowthOptions.Task");
            BehindTheRendererCheck(() =>
            {
                foreach (Layer layer in new[] { empty, areas })
                    ModalDialogs.Answer(() =>
                    {
                        Module.GetType("SymeLor.GeoMarketing.QuickStart.QuickStartManager").GetMethod("ExecTask_CalcGrowthOptions").Invoke(null, null);
                        Assert.True((bool)task.GetMethod("CloseReportPresenter").Invoke(null, null));
                    }, new Dictionary<string, Action<Form>> {
                        { "frmGetParameters", form =>
                            {
                                ComboBox layers = (ComboBox)form.Controls.Find("cmbLayers", true)[0];
                                layers.SelectedItem = layers.Items.Cast<Layer>().Single(l => l.Name == layer.Name);
                                ((CheckBox)form.Controls.Find("chkEnableGrowth", true)[0]).Checked = true;
                                form.Controls.Find("txtGrowth", true)[0].Text = "10";
                                form.BeginInvoke(new Action(((Button)form.Controls.Find("btnOK", true)[0]).PerformClick));
                            } },
                        { "MessageBoxForm", form => form.DialogResult = DialogResult.No } });
            });
            Assert.Equal(columns, areas.Columns.Cast<Column>().Select(c => c.Name).ToArray());
        }

        static void Collect(CObject item, StringBuilder text)
        {
            if (item is CString) text.Append(((CString)item).Value).Append('|');
            else if (item is COperator) Collect(((COperator)item).Operands, text);
            else if (item is CSequence) foreach (CObject child in (CSequence)item) Collect(child, text);
        }
    }
}
