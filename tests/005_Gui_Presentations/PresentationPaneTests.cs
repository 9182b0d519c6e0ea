using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J19 through the presentations pane of the main window: the pane shows the presentation
    /// dialog of the work layer and its apply writes the presentation to the layer's renderer.
    /// </summary>
    [Collection("Started program")]
    public class PresentationPaneTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        readonly StartedProgram _started;

        public PresentationPaneTests(StartedProgram started)
        {
            _started = started;
        }

        static object Call(object o, string name, params object[] args) { return o.GetType().GetMethod(name, Any).Invoke(o, args); }

        static object Manager() { return typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null); }

        // The presentations pane of the main window.
        static Control PresentationsPane()
        {
            Form main = GuiComponentAccessor.Instance.MdiParent;
            return (Control)main.GetType().GetProperty("PresentationsControl", Any).GetValue(main);
        }

        // The pane of the main window, with a new project whose map shows a work layer of three
        // shops with their sales.
        object Pane(out MapLayer mapLayer)
        {
            if (_started.App.Project != null)
                Assert.True(_started.App.CloseProject());
            object gm = Manager();
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "FileNewProject", new object[0] });
            Project project = _started.App.Project;
            Layer layer = project.NewLayer("Shops", LayerType.Point, null);
            project.LoadResource(layer);
            Column sales = layer.InsertColumn("Sales", LayerColumnType.Integer, -1, 0);
            layer.BeginSetValues(new[] { sales });
            for (int i = 0; i < 3; i++)
                layer.SetValue(layer.AddGeoObject(new[] { new Point(8500000 + 100000 * i, 50000000 + 50000 * i) }), sales.Index, 80 + 60 * i);
            layer.EndSetValues();
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            mapLayer = map.WorkLayer = map.InsertSorted(layer);
            return PresentationsPane();
        }

        // Behind the licence check: the simple renderer the Backend adds after it.
        void AddSimpleRenderer(MapLayer mapLayer)
        {
            AddRenderer(mapLayer, 3);
        }

        void AddRenderer(MapLayer mapLayer, ushort type)
        {
            object project = _started.App.Project.InternalProject;
            object renderer = project.GetType().GetMethod("CreateLayerRenderer", new[] { typeof(ushort), typeof(SymeLor.GeoMarketing.Interfaces.IMapLayer) }).Invoke(project, new object[] { type, mapLayer.BackendMapLayer });
            ((IList)mapLayer.BackendMapLayer.GetType().GetField("_renderers", Any).GetValue(mapLayer.BackendMapLayer)).Add(renderer);
            renderer.GetType().GetMethod("InitDependencies").Invoke(renderer, null);
        }

        // J19: the simple presentation (value classes) set through the pane's dialog becomes the
        // layer's presentation and its renderer.
        [Fact]
        public void Pane_AppliesTheDialogsPresentationToTheWorkLayer()
        {
            MapLayer mapLayer;
            object pane = Pane(out mapLayer);
            AddSimpleRenderer(mapLayer);

            // an individually formatted layer has no presentation dialog: the pane shows the format tab only
            Call(pane, "UpdateSettings");
            Assert.Null(pane.GetType().GetProperty("PresentationControl").GetValue(pane));

            // the type chosen in the map's property editor reaches the pane
            object mapControl = GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("MapControl", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            Call(mapControl, "Raise_LayerPresentationChangeRequest", mapLayer, LayerPresentationType.Simple, false);
            Assert.NotNull(pane.GetType().GetProperty("PresentationControl").GetValue(pane));
            Call(pane, "ApplyPresentation");
            Assert.Same(mapLayer.Presentations.Simple, mapLayer.Presentations.ActivePresentation);
            Assert.Equal((ushort)3, mapLayer.BackendMapLayer.ActiveRenderer.Type);
        }

        // J19: the pane marks its format tab while a presentation is not applied; the Accept
        // button applies it and the mark goes.
        [Fact]
        public void Accept_ClearsTheNotAppliedMarkOfThePane()
        {
            MapLayer mapLayer;
            Control pane = (Control)Pane(out mapLayer);
            AddSimpleRenderer(mapLayer);
            object mapControl = GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("MapControl", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            Call(mapControl, "Raise_LayerPresentationChangeRequest", mapLayer, LayerPresentationType.Simple, false);
            TabPage format = (TabPage)pane.GetType().GetField("tpFormat", Any).GetValue(pane);
            Assert.EndsWith(" *", format.Text);
            Call(pane, "handle_btnApply_Click", pane.GetType().GetField("btnApply", Any).GetValue(pane), EventArgs.Empty);
            Assert.Same(mapLayer.Presentations.Simple, mapLayer.Presentations.ActivePresentation);
            Assert.False(format.Text.EndsWith("*"), format.Text);
        }

        // J32: the format pane of the default map shows the fill settings' colour tabs whole, below
        // the preview, the transparency label, its slider and its box.
        [Fact]
        public void FormatPane_ShowsTheFillSettingsApart()
        {
            _started.NewProject();
            Form main = GuiComponentAccessor.Instance.MdiParent;
            Call(main, "SetDockableComponentVisible", DockableComponent.FormatAndAnalyze, true);
            Application.DoEvents();
            Control fill = PresentationsPane().Controls.Find("fillControl1", true).Single(c => c.Visible);
            Control tabs = fill.Controls["ultraTabControl2"];
            Assert.True(fill.ClientRectangle.Contains(tabs.Bounds), tabs.Bounds + " outside " + fill.ClientSize);
            Assert.DoesNotContain(fill.Controls.Cast<Control>(), c => c != tabs && c.Visible && c.Bounds.IntersectsWith(tabs.Bounds));
        }

        // J31: a table of contents inserted in the layout (and so selected) shows its own settings
        // in the pane, and the pane's apply writes them to it.
        [Fact]
        public void InsertedToc_ShowsItsSettings_AndApplyWritesThemToIt()
        {
            _started.NewProject();
            Call(Manager(), "AddNewToc", new SymeLor.GeoMarketing.Shared.RECTANGLE(1000, 8000, 9000, 3000));
            SymeLor.GeoMarketing.RegioControls.LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            TOCElement element = (TOCElement)lc.ActivePage.SearchElement(Assert.Single(lc.SelectedObjectKeys));
            object pane = PresentationsPane();

            Control control = (Control)pane.GetType().GetProperty("PresentationControl").GetValue(pane);
            Assert.Equal("TocControl", control?.GetType().Name);
            bool numbered = element.TocFormat.AutoNumerate;
            ((CheckBox)control.Controls["ckbAutoNumerate"]).Checked = !numbered;
            Call(pane, "ApplyPresentation");
            Assert.Equal(!numbered, element.TocFormat.AutoNumerate);
        }

        // A rectangle added to the page of the layout view, the only element selected, with no map active.
        private RectangleElement SelectedRectangle()
        {
            Shading("ViewLayout");
            SymeLor.GeoMarketing.RegioControls.LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            RectangleElement box = lc.ActivePage.AddRectangle(new SymeLor.GeoMarketing.Shared.RECTANGLE(12000, 10000, 16000, 6000));
            lc.ActiveMap = null;
            lc.SelectAllElements(false);
            lc.SelectElement(box.Key, true);
            return box;
        }

        // J32, J28: the shipped palette, loaded as the palette load tool does, offers gradients and
        // patterns in the format pane's fill; a rectangle selected in the layout takes the first
        // gradient, then the first pattern, picked in the fill the Fill tool opens.
        [Fact]
        public void FormatPaneFill_APickFillsTheSelectedRectangle()
        {
            _started.NewProject();
            Assert.True(PaletteManager.GetManager().LoadPalette(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(RegioApplication).Assembly.Location), "palettes", "palette.pal")));
            Call(Manager(), "ReinitPalette");
            RectangleElement box = SelectedRectangle();
            Shading("FormatFill");
            Control fill = PresentationsPane().Controls.Find("fillControl1", true).First();

            foreach (var palette in new[] { Tuple.Create("gradientControl1", RegioBrushType.Gradient), Tuple.Create("patternControl1", RegioBrushType.Pattern) })
            {
                Control entries = (Control)fill.GetType().GetField(palette.Item1, Any).GetValue(fill);
                Assert.NotEmpty((IList)entries.GetType().GetProperty("Palette", Any).GetValue(entries));
                Call(entries.GetType().BaseType.GetField("pnlEntries", Any).GetValue(entries), "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Assert.Equal(palette.Item2, box.Brush.Type);
                Assert.True(((RgBrush)fill.GetType().GetProperty("SelectedBrush").GetValue(fill)).MembersEqual(box.Brush));
            }
        }

        // J32: a rectangle selected in the layout takes the pen picked in the pen tab of the
        // format pane the Line tool opens.
        [Fact]
        public void FormatPanePen_APickDrawsTheSelectedRectangle()
        {
            _started.NewProject();
            RectangleElement box = SelectedRectangle();
            RgPen before = box.Pen;
            Shading("FormatLine");
            Control pen = PresentationsPane().Controls.Find("penControl1", true).First();

            Call(pen.GetType().BaseType.GetField("pnlEntries", Any).GetValue(pen), "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            Assert.False(before.MembersEqual(box.Pen));
            Assert.True(((RgPen)pen.GetType().GetProperty("SelectedPen").GetValue(pen)).MembersEqual(box.Pen));
        }

        // J32: the format pane and the format tools follow a selection in the layout: the shadow
        // tab shows the shadow of the rectangle selected, the Bold tool the style of the text.
        [Fact]
        public void FormatPane_FollowsTheLayoutSelection()
        {
            _started.NewProject();
            RectangleElement box = SelectedRectangle();
            SymeLor.GeoMarketing.RegioControls.LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            RgShadow shadow = box.Shadow;
            shadow.Offset = new PointF(300, 300);
            box.Shadow = shadow;
            RgFont bold = new RgFont();
            bold.Style = FontStyle.Bold;
            TextElement text = lc.ActivePage.AddText(new SymeLor.GeoMarketing.Shared.RECTANGLE(2000, 10000, 8000, 6000), "Bold", bold, 0);
            Shading("FormatShadow");
            object format = PresentationsPane().GetType().GetProperty("IndividualFormatControl").GetValue(PresentationsPane());
            Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ribbon = (Infragistics.Win.UltraWinToolbars.UltraToolbarsManager)GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("UltraToolbar", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);

            lc.SelectElement(box.Key, false);
            lc.SelectElement(box.Key, true);
            Assert.Equal(new PointF(300, 300), ((RgShadow)format.GetType().GetProperty("SelectedShadow").GetValue(format)).Offset);
            lc.SelectElement(box.Key, false);
            lc.SelectElement(text.Key, true);
            Assert.True(((Infragistics.Win.UltraWinToolbars.StateButtonTool)ribbon.Tools["FastFormatFontBold"]).Checked);
        }

        // J26: a click on a layer in the map's layer list shows that layer's format tabs in the
        // format pane, also on the layer that already is the work layer (made so by the program).
        [Fact]
        public void FormatPane_FollowsTheLayerListSelection()
        {
            MapLayer shops;
            object pane = Pane(out shops);
            Project project = _started.App.Project;
            Layer layer = project.NewLayer("Areas", LayerType.Polygon, null);
            project.LoadResource(layer);
            layer.AddGeoObject(new[] { new Point(8500000, 50000000), new Point(8590000, 50000000), new Point(8590000, 50090000), new Point(8500000, 50000000) });
            MapLayer areas = shops.Map.InsertSorted(layer);
            object mapControl = GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("MapControl", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            Infragistics.Win.UltraWinTree.UltraTree list = (Infragistics.Win.UltraWinTree.UltraTree)mapControl.GetType().GetProperty("TreeControl").GetValue(mapControl);
            object format = pane.GetType().GetProperty("IndividualFormatControl").GetValue(pane);
            Infragistics.Win.UltraWinTabControl.UltraTabControl tabs = (Infragistics.Win.UltraWinTabControl.UltraTabControl)format.GetType().GetField("utcProperties", Any).GetValue(format);

            list.ActiveNode = list.GetNodeByKey(shops.Key);
            shops.Map.WorkLayer = areas;
            Assert.True(tabs.Tabs["Symbol"].Visible);
            list.ActiveNode = list.GetNodeByKey(areas.Key);
            Assert.True(tabs.Tabs["Fill"].Visible);
            Assert.False(tabs.Tabs["Symbol"].Visible);
        }

        // J32: loading the fill of the selected rectangle into the format pane applies nothing,
        // though it moves the pane's transparency slider.
        [Fact]
        public void FormatPane_LoadingTheSelectionAppliesNothing()
        {
            _started.NewProject();
            Shading("ViewLayout");
            object gm = Manager();
            SymeLor.GeoMarketing.RegioControls.LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            lc.ActiveMap = null;
            RectangleElement[] boxes = new RectangleElement[2];
            for (int i = 0; i < 2; i++)
            {
                boxes[i] = lc.ActivePage.AddRectangle(new SymeLor.GeoMarketing.Shared.RECTANGLE(2000 + 8000 * i, 10000, 8000 + 8000 * i, 6000));
                RgBrush brush = new RgBrush();
                brush.ForeColor = i == 0 ? Color.FromArgb(100, Color.Red) : Color.Green;
                boxes[i].Brush = brush;
                lc.SelectAllElements(false);
                lc.SelectElement(boxes[i].Key, true);
                Call(gm, "CurrentStateChanged");
            }
            Assert.Equal(Color.FromArgb(100, Color.Red).ToArgb(), boxes[0].Brush.ForeColor.ToArgb());
            Assert.Equal(Color.Green.ToArgb(), boxes[1].Brush.ForeColor.ToArgb());
        }

        // J19: the Shading gallery's dot density tool, behind its check, opens the dot density
        // dialog for the work layer of areas, and its apply makes it the layer's presentation; on
        // the work layer of points, which the Api offers no dot density, it opens nothing.
        [Fact]
        public void DotDensityTool_OpensAndAppliesTheDotDensityOfTheAreaLayer()
        {
            MapLayer shops;
            object pane = Pane(out shops);
            Call(pane, "UpdateSettings");
            object gm = Manager();
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "ShadingDotDensity", new object[0] });
            Assert.Null(pane.GetType().GetProperty("PresentationControl").GetValue(pane));

            Project project = _started.App.Project;
            Layer areas = project.NewLayer("Areas", LayerType.Polygon, null);
            project.LoadResource(areas);
            Column pop = areas.InsertColumn("Pop", LayerColumnType.Integer, -1, 0);
            areas.BeginSetValues(new[] { pop });
            for (int i = 0; i < 2; i++)
            {
                int x = 8500000 + 200000 * i;
                areas.SetValue(areas.AddGeoObject(new[] { new Point(x, 50000000), new Point(x + 200000, 50000000), new Point(x + 200000, 50200000), new Point(x, 50200000), new Point(x, 50000000) }), pop.Index, 500 * (i + 1));
            }
            areas.EndSetValues();
            Map map = shops.Map;
            MapLayer mapLayer = map.WorkLayer = map.InsertSorted(areas);
            AddRenderer(mapLayer, 8);

            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "ShadingDotDensity", new object[0] });
            Assert.Equal("DotDensityPresentationControl_v13", pane.GetType().GetProperty("PresentationControl").GetValue(pane).GetType().Name);
            Call(pane, "ApplyPresentation");
            Assert.Same(mapLayer.Presentations.DotDensity, mapLayer.Presentations.ActivePresentation);
            Assert.Equal((ushort)8, mapLayer.BackendMapLayer.ActiveRenderer.Type);
        }

        // J19: each Shading tool opens the pane on its data tab (Mono shows no page the selected
        // index names after the tab was taken out and put back), filled by the presentation's
        // dialog, until the project closes.
        [Fact]
        public void ShadingTools_OpenThePaneOnTheDataTabEachTime()
        {
            MapLayer mapLayer;
            object pane = Pane(out mapLayer);
            AddSimpleRenderer(mapLayer);
            TabPage data = (TabPage)pane.GetType().GetField("tpData", Any).GetValue(pane);
            for (int i = 0; i < 2; i++)
            {
                Shading("ShadingSimple");
                Assert.True(data.Visible);
            }
            Control host = (Control)pane.GetType().GetProperty("PresentationControl").GetValue(pane);
            Assert.Equal(host.ClientSize, ((Control)host.GetType().GetField("ultraTabControl1", Any).GetValue(host)).Size);
            // a closed project's dialog leaves the pane (shown, it drew the closed layers)
            _started.NewProject();
            Assert.Null(pane.GetType().GetProperty("PresentationControl").GetValue(pane));
        }

        // J19: the star characteristics open in the pane (the dialog narrows its spreadsheet's
        // columns down to none), and the Shading tool after them opens its dialog.
        [Fact]
        public void StarCharacteristics_OpenAndTheNextShadingToolStillOpens()
        {
            MapLayer shops;
            object pane = Pane(out shops);
            Project project = _started.App.Project;
            Layer areas = project.NewLayer("Areas", LayerType.Polygon, null);
            project.LoadResource(areas);
            Column pop = areas.InsertColumn("Pop", LayerColumnType.Integer, -1, 0);
            areas.BeginSetValues(new[] { pop });
            areas.SetValue(areas.AddGeoObject(new[] { new Point(8500000, 50000000), new Point(8700000, 50000000), new Point(8700000, 50200000), new Point(8500000, 50200000), new Point(8500000, 50000000) }), pop.Index, 500);
            areas.EndSetValues();
            MapLayer mapLayer = shops.Map.WorkLayer = shops.Map.InsertSorted(areas);
            AddRenderer(mapLayer, 10);
            AddRenderer(mapLayer, 15);
            // the star renderer of the characteristics (by value)
            SymeLor.GeoMarketing.Interfaces.ILayerRenderer star = mapLayer.BackendMapLayer.Renderers[2];
            SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData starData = (SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData)star.GetParameter("DATA");
            starData.FormatByValue = true;
            star.SetParameter("DATA", starData);

            Shading("ShadingStarChar");
            Assert.Equal("StarCategoriesPresentationControl_v13", pane.GetType().GetProperty("PresentationControl").GetValue(pane).GetType().Name);
            Shading("ShadingPrism");
            Assert.Equal("PrismPresentationControl_v13", pane.GetType().GetProperty("PresentationControl").GetValue(pane).GetType().Name);
        }

        // J19: the flow dialog in the pane lays out its controls (from its resources): the stream
        // column's combo shows clear of the others.
        [Fact]
        public void Flow_ShowsTheStreamColumnClearOfTheOtherControls()
        {
            MapLayer shops;
            object pane = Pane(out shops);
            Project project = _started.App.Project;
            Layer areas = project.NewLayer("Areas", LayerType.Polygon, null);
            project.LoadResource(areas);
            areas.InsertColumn("Pop", LayerColumnType.Integer, -1, 0);
            areas.AddGeoObject(new[] { new Point(8500000, 50000000), new Point(8700000, 50000000), new Point(8700000, 50200000), new Point(8500000, 50000000) });
            MapLayer mapLayer = shops.Map.WorkLayer = shops.Map.InsertSorted(areas);
            AddRenderer(mapLayer, 20);

            Shading("ShadingStream");
            object host = pane.GetType().GetProperty("PresentationControl").GetValue(pane);
            Control flow = (Control)host.GetType().GetField("StreamPresentationControl1", Any).GetValue(host);
            Control columns = flow.Controls["cbColumns"];
            Assert.True(columns.Visible);
            Assert.Empty(flow.Controls.Cast<Control>().Where(c => c != columns && c.Visible && c.Bounds.IntersectsWith(columns.Bounds)));
        }

        // J19, J20, J31, J28: the panes the Shading tools and the inserted layout elements
        // open, and the colour-combination and label column dialogs, lay out their fields from their resources:
        // inside their parents, apart and with their texts whole.
        [Fact]
        public void PanesAndColourDialog_ShowTheirFieldsApartAndWhole()
        {
            MapLayer shops;
            object pane = Pane(out shops);
            AddRenderer(shops, 18);
            Shading("ShadingSymbol3DPortfolio");
            Workable.Assert(Field(pane.GetType().GetProperty("PresentationControl").GetValue(pane), "dataControl"));

            Layer areas = _started.App.Project.NewLayer("Areas", LayerType.Polygon, null);
            _started.App.Project.LoadResource(areas);
            areas.InsertColumn("Pop", LayerColumnType.Integer, -1, 0);
            areas.AddGeoObject(new[] { new Point(8500000, 50000000), new Point(8700000, 50000000), new Point(8700000, 50200000), new Point(8500000, 50000000) });
            AddRenderer(shops.Map.WorkLayer = shops.Map.InsertSorted(areas), 15);
            Shading("ShadingStarDist");
            Control star = Field(pane.GetType().GetProperty("PresentationControl").GetValue(pane), "starDistControl1");
            Workable.Assert(Field(star, "locationMatchDisplayControl1"));
            Workable.Assert(Field(star, "_toolbar"));
            // its "..." opens the location match dialog: layer, work layer and both lists in view
            Button change = (Button)Field(Field(star, "locationMatchDisplayControl1"), "btnChangeMatching");
            Assert.Equal(1, ModalDialogs.Answer(change.PerformClick,
                new System.Collections.Generic.Dictionary<string, Action<Form>> { { "frmLocationMatch", form => { Workable.Assert(form); form.Close(); } } }));
            // the prism's histogram keeps its value and zoom labels apart
            AddRenderer(shops.Map.WorkLayer, 10);
            Shading("ShadingPrism");
            Control histogram = Field(Field(pane.GetType().GetProperty("PresentationControl").GetValue(pane), "prismPresentationControl1"), "histogramControl");
            Assert.Empty(Workable.Problems(histogram).Where(p => p.Contains(" covers ")));

            // the layout elements as the layout control inserts them
            shops.Map.WorkLayer = shops;
            object gm = Manager();
            SymeLor.GeoMarketing.Shared.RECTANGLE box = new SymeLor.GeoMarketing.Shared.RECTANGLE(1000, 9000, 9000, 3000);
            Call(gm, "AddNewLegend", box);
            Workable.Assert(Field(pane.GetType().GetProperty("PresentationControl").GetValue(pane), "layoutLegendContentControl1"));
            object layoutControl = gm.GetType().GetMethod("GetActiveLayoutControl", Any, null, Type.EmptyTypes, null).Invoke(gm, null);
            layoutControl.GetType().GetMethod("AddTable", Any, null, new[] { typeof(SymeLor.GeoMarketing.Shared.RECTANGLE), typeof(string[,]), typeof(bool) }, null)
                .Invoke(layoutControl, new object[] { box, new string[2, 2] { { "A", "B" }, { " ", " " } }, false });
            Workable.Assert(Field(pane.GetType().GetProperty("PresentationControl").GetValue(pane), "layoutTableContentControl1"));
            Call(gm, "AddNewLayoutChart", box);
            Control chart = Field(pane.GetType().GetProperty("PresentationControl").GetValue(pane), "chartControl1");
            foreach (string part in new[] { "dataSeriesDefinerControl1", "chartParamsControl1", "chartLabelsControl1" })
                Workable.Assert(Field(chart, part));

            // J28: the Palette tool's colour-combination dialog
            Assert.Equal(1, ModalDialogs.Answer(() => Call(gm, "Handle_Toolbar_Click", "FormatPaletteColorRamp", new object[0]),
                new System.Collections.Generic.Dictionary<string, Action<Form>> { { "frmManageColorCombinations", form =>
                {
                    Workable.Assert(form.Controls.Find("adjustColorRampControl1", true).Single());
                    Assert.True(form.ClientRectangle.Contains(form.Controls["btnCancel"].Bounds));
                    form.Close();
                } } }));
            // J20: the label tool's column dialog for the work layer
            Assert.Equal(1, ModalDialogs.Answer(() => Call(gm, "Handle_Toolbar_Click", "MapCaptionConfig", new object[0]),
                new System.Collections.Generic.Dictionary<string, Action<Form>> { { "frmLabelColumns", form => { Workable.Assert(form); form.Close(); } } }));
        }

        // J19: each pane with a histogram shows its bars: the picture box between the value labels
        // and the scrollbar keeps its room.
        [Fact]
        public void HistogramPanes_ShowTheBars()
        {
            MapLayer shops;
            object pane = Pane(out shops);
            Layer areas = _started.App.Project.NewLayer("Areas", LayerType.Polygon, null);
            _started.App.Project.LoadResource(areas);
            Column pop = areas.InsertColumn("Pop", LayerColumnType.Integer, -1, 0);
            areas.BeginSetValues(new[] { pop });
            for (int i = 0; i < 2; i++)
                areas.SetValue(areas.AddGeoObject(new[] { new Point(8500000 + 200000 * i, 50000000), new Point(8700000 + 200000 * i, 50000000), new Point(8600000 + 200000 * i, 50200000), new Point(8500000 + 200000 * i, 50000000) }), pop.Index, 100 + 400 * i);
            areas.EndSetValues();
            MapLayer areaLayer = shops.Map.InsertSorted(areas);
            foreach (Tuple<string, ushort, MapLayer> pick in new[] { Tuple.Create("ShadingRegABC", (ushort)12, areaLayer), Tuple.Create("ShadingRubiniDist", (ushort)16, areaLayer),
                Tuple.Create("ShadingStarDist", (ushort)15, areaLayer), Tuple.Create("ShadingPrism", (ushort)10, areaLayer), Tuple.Create("ShadingRadial", (ushort)14, areaLayer),
                Tuple.Create("ShadingDelaunay", (ushort)19, shops), Tuple.Create("ShadingSymbol", (ushort)6, shops) })
            {
                shops.Map.WorkLayer = pick.Item3;
                AddRenderer(pick.Item3, pick.Item2);
                if (pick.Item2 == 12)
                {
                    // the limited ABC: grouped by a column
                    SymeLor.GeoMarketing.Interfaces.ILayerRenderer abc = pick.Item3.BackendMapLayer.Renderers.Last();
                    SymeLor.GeoMarketing.Interfaces.AbcRendererData data = (SymeLor.GeoMarketing.Interfaces.AbcRendererData)abc.GetParameter("DATA");
                    data.GroupByColumnID = ((SymeLor.GeoMarketing.Interfaces.IColumn)pop.GetType().GetProperty("BackendColumn", Any).GetValue(pop)).ColumnID;
                    abc.SetParameter("DATA", data);
                }
                Shading(pick.Item1);
                Control histogram = Inside((Control)pane.GetType().GetProperty("PresentationControl").GetValue(pane)).First(c => c.GetType().Name == "HistogramControl");
                Control picture = histogram.Controls["pictureBox"];
                Assert.True(picture.Height >= 40 && picture.Width > histogram.Width / 2, pick.Item1 + ": bars " + picture.Bounds + " in " + histogram.Bounds);
            }
        }

        static System.Collections.Generic.IEnumerable<Control> Inside(Control c) { return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Inside(x))); }

        static Control Field(object o, string name) { return (Control)o.GetType().GetField(name, Any).GetValue(o); }

        void Shading(string tool)
        {
            object gm = Manager();
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { tool, new object[0] });
            Application.DoEvents();
        }

        // The grid presentation chosen in the pane for a point layer: its presentation control
        object GridOfPoints()
        {
            MapLayer mapLayer;
            object pane = Pane(out mapLayer);
            AddRenderer(mapLayer, 9);
            Shading("ShadingGrid");
            object grid = pane.GetType().GetProperty("PresentationControl").GetValue(pane);
            object control = grid.GetType().GetField("gridPresentationControl1", Any).GetValue(grid);
            return control;
        }

        // J19: the grid of a point layer classes the sums its cells take (the calculation mode it
        // applies for points), not the values the renderer's default mode (value at centre) gives
        // points: none, so the classes were [0, 0) and the map's cells drew no value.
        [Fact]
        public void Grid_OfPoints_ClassesTheSalesItsCellsTake()
        {
            object control = GridOfPoints();
            GridPresentationDescription description = (GridPresentationDescription)control.GetType().GetProperty("PresentationDescription").GetValue(control);
            Assert.Equal(GridCalcMode.ProportionalSum, description.CalcMode);
            Assert.Equal("200", Field(control, "lblMaxValue").Text);
            Assert.True(description.Ranges.Last().HighValue >= 200, string.Join(" ", description.Ranges.Select(r => r.LowValue + "-" + r.HighValue)));
        }

        // J19: a class count of 0 typed into the toolbar is refused like other invalid text: the
        // classes stay and the box shows its count again.
        [Fact]
        public void Grid_ClassCountZero_KeepsTheClasses()
        {
            object control = GridOfPoints();
            PropertyInfo description = control.GetType().GetProperty("PresentationDescription");
            int classes = ((GridPresentationDescription)description.GetValue(control)).Ranges.Length;
            Control toolbar = Field(control, "_toolbar");
            Infragistics.Win.UltraWinToolbars.ComboBoxTool count = (Infragistics.Win.UltraWinToolbars.ComboBoxTool)toolbar.GetType().GetField("cbRangeCount", Any).GetValue(toolbar);
            string shown = (string)count.Value;

            Assert.Equal(0, ModalDialogs.Close("frmUnexpectedException", () => count.Value = "0"));
            Assert.Equal(classes, ((GridPresentationDescription)description.GetValue(control)).Ranges.Length);
            Assert.Equal(shown, count.Value);
        }

        // J19: fewer classes, with a middle row selected: the classes below close the gap the
        // deleted ones leave, so each class still begins where the one before ends.
        [Fact]
        public void Grid_FewerClassesFromAMiddleRow_LeavesNoGap()
        {
            object control = GridOfPoints();
            Control toolbar = Field(control, "_toolbar");
            Infragistics.Win.UltraWinToolbars.ComboBoxTool count = (Infragistics.Win.UltraWinToolbars.ComboBoxTool)toolbar.GetType().GetField("cbRangeCount", Any).GetValue(toolbar);
            count.Value = "5";
            control.GetType().GetMethod("createRanges", Any).Invoke(control, null);
            object grid = control.GetType().GetField("rangeGridControl1", Any).GetValue(control);
            object sheet = grid.GetType().GetField("fpSpread1_Sheet1", Any).GetValue(grid);
            sheet.GetType().GetMethod("SetActiveCell", new[] { typeof(int), typeof(int) }).Invoke(sheet, new object[] { 2, 0 });
            Range[] before = ((GridPresentationDescription)control.GetType().GetProperty("PresentationDescription").GetValue(control)).Ranges;

            count.Value = (before.Length - 1).ToString();
            Range[] after = ((GridPresentationDescription)control.GetType().GetProperty("PresentationDescription").GetValue(control)).Ranges;
            Assert.Equal(before.Length - 1, after.Length);
            Assert.Equal(before[1].HighValue, after[2].LowValue);
        }

        // Classes [a, b) are applied without gaps: each class ends where the next one begins.
        [Fact]
        public void Apply_ClosesTheGapsBetweenClasses()
        {
            MapLayer mapLayer;
            object pane = Pane(out mapLayer);
            AddSimpleRenderer(mapLayer);
            Assert.True((bool)Call(pane, "ShowPresentation", mapLayer, LayerPresentationType.Simple));
            object host = pane.GetType().GetProperty("PresentationControl").GetValue(pane);
            object inner = host.GetType().GetField("simplePresentationControl1", Any).GetValue(host);
            SimplePresentationDescription edited = (SimplePresentationDescription)inner.GetType().GetProperty("PresentationDescription").GetValue(inner);
            Assert.Equal(RangeBoundsMode.GreaterEqualA_SmallerB, edited.RangeBoundsMode);
            Range low = (Range)edited.Ranges[0].Clone(), high = (Range)edited.Ranges[0].Clone();
            low.LowValue = 80; low.HighValue = 100;
            high.LowValue = 140; high.HighValue = 201;
            edited.Ranges = new[] { low, high };
            inner.GetType().GetProperty("SimplePresentationDescription").SetValue(inner, edited);

            Call(pane, "ApplyPresentation");
            Range[] applied = mapLayer.Presentations.Simple.GetDescription().Ranges;
            Assert.Equal(140m, applied[0].HighValue);
        }

        // J19: one class fewer with a middle class selected: the class above takes the removed
        // one's values, so the classes still meet (no value falls between them).
        [Fact]
        public void Symbol_OneClassFewer_LeavesNoGap()
        {
            MapLayer mapLayer;
            object pane = Pane(out mapLayer);
            Column sales = mapLayer.Layer.Columns.GetFirstColumnWithName("Sales");
            mapLayer.Layer.BeginSetValues(new[] { sales });
            for (int i = 0; i < 6; i++) // nine shops: three classes
                mapLayer.Layer.SetValue(mapLayer.Layer.AddGeoObject(new[] { new Point(8600000, 50000000 + 10000 * i) }), sales.Index, 300 + 50 * i);
            mapLayer.Layer.EndSetValues();
            AddRenderer(mapLayer, 6);
            Shading("ShadingSymbol");
            Control symbol = Field(pane.GetType().GetProperty("PresentationControl").GetValue(pane), "symbolPresentationControl1");
            Control grid = Field(symbol, "rangeGridControl1");
            PropertyInfo ranges = grid.GetType().GetProperty("Ranges");
            Range[] before = (Range[])ranges.GetValue(grid);
            Assert.Equal(3, before.Length);
            decimal top = before[0].HighValue;
            object sheet = grid.GetType().GetField("fpSpread1_Sheet1", Any).GetValue(grid);
            sheet.GetType().GetMethod("SetActiveCell", new[] { typeof(int), typeof(int) }).Invoke(sheet, new object[] { 1, 0 });
            Call(symbol, "changeRangeCount", before.Length - 1);
            Assert.Equal(top, ((Range[])ranges.GetValue(grid))[1].LowValue);
        }

        // J19: behind its check, the cluster presentation chosen for a work layer of 20 points in
        // two groups draws one cluster symbol per group, and its renderer record reads back as it
        // was written (the map layer stores it so; loading a project then drops it by the licence).
        [Fact]
        public void ClusterPresentation_DrawsOneSymbolPerGroupAndReadsBack()
        {
            MapLayer shops;
            object pane = Pane(out shops);
            Project project = _started.App.Project;
            Layer stores = project.NewLayer("Stores", LayerType.Point, null);
            project.LoadResource(stores);
            for (int i = 0; i < 20; i++)
                stores.AddGeoObject(new[] { new Point(10500000 + 1500000 * (i / 10) + 2000 * (i % 10), 52000000 + 1000000 * (i / 10) + 1500 * (i % 5)) });
            Map map = shops.Map;
            MapLayer mapLayer = map.WorkLayer = map.InsertSorted(stores);
            map.FitInMapLayers(mapLayer.Key);
            map.Scale = map.Scale * 1.5f;
            AddRenderer(mapLayer, 21);

            object mapControl = GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("MapControl", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            Call(mapControl, "Raise_LayerPresentationChangeRequest", mapLayer, LayerPresentationType.Cluster, false);
            Call(pane, "ApplyPresentation");
            Assert.Same(mapLayer.Presentations.Cluster, mapLayer.Presentations.ActivePresentation);
            Assert.Equal("Stores", mapLayer.Presentations.Cluster.GetData().LegendSubTitle);

            Bitmap page;
            using (System.IO.MemoryStream png = new System.IO.MemoryStream())
            {
                map.Page.SaveToPng(png, 400, 565, 48, 48, false);
                page = new Bitmap(png);
            }
            Assert.Equal(2, RedBlobs(page));

            object renderer = mapLayer.BackendMapLayer.ActiveRenderer;
            System.IO.MemoryStream record = new System.IO.MemoryStream();
            renderer.GetType().GetMethod("SaveTo").Invoke(renderer, new object[] { new System.IO.BinaryWriter(record), false, null });
            record.Position = 0;
            Type factory = renderer.GetType().Assembly.GetType("SymeLor.GeoMarketing.Backend.Renderers.RendererFactory", true);
            object read = factory.GetMethod("LoadRenderer", new[] { mapLayer.BackendMapLayer.GetType(), typeof(System.IO.BinaryReader), typeof(long) })
                .Invoke(null, new object[] { mapLayer.BackendMapLayer, new System.IO.BinaryReader(record), 0L });
            SymeLor.GeoMarketing.Interfaces.ClusterRendererData data = (SymeLor.GeoMarketing.Interfaces.ClusterRendererData)((SymeLor.GeoMarketing.Interfaces.ILayerRenderer)read).GetParameter("DATA");
            Assert.Equal("Stores", data.LegendSubtitle);
            Assert.Equal(new[] { 0.2f, 0.4f, 0.6f, 0.8f, 1f }, data.ScaleLimits);
        }

        // J19: fewer cluster classes chosen while the second class is the current row keep the
        // bounds contiguous: the class after the kept one starts where the kept one ends (it kept
        // its own lower bound, leaving a gap).
        [Fact]
        public void ClusterPresentation_FewerClassesFromTheSecondRow_KeepsTheBoundsContiguous()
        {
            MapLayer shops;
            Control pane = (Control)Pane(out shops);
            AddRenderer(shops, 21);
            object mapControl = GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("MapControl", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            Call(mapControl, "Raise_LayerPresentationChangeRequest", shops, LayerPresentationType.Cluster, false);
            Control cluster = Inside(pane).First(c => c.GetType().Name == "ClusterControl");
            Control grid = Field(cluster, "rangeGridControl1");
            object sheet = grid.GetType().GetField("fpSpread1_Sheet1", Any).GetValue(grid);
            sheet.GetType().GetMethod("SetActiveCell", new[] { typeof(int), typeof(int) }).Invoke(sheet, new object[] { 1, 0 });

            Call(cluster, "handle_toolbar_ClassCountChanged", 3);
            Range[] ranges = (Range[])grid.GetType().GetProperty("Ranges").GetValue(grid);
            Assert.Equal(3, ranges.Length);
            Assert.Equal(ranges[0].HighValue, ranges[1].LowValue);
        }

        // J19: the star of values with the wizard's height of 50 (percent) bows each line by a
        // quarter of its length (the arc's peak), not by many lengths off the map.
        [Fact]
        public void StarValues_BowEachLineByItsHeightShareOfItsLength()
        {
            MapLayer shops;
            Pane(out shops);
            shops.Layer.SetValue(0, shops.Layer.IdColumnIndex, "S1");
            Project project = _started.App.Project;
            Layer areas = project.NewLayer("Areas", LayerType.Polygon, null);
            project.LoadResource(areas);
            Column link = areas.InsertColumn("Shop", LayerColumnType.String, -1, 10);
            areas.BeginSetValues(new[] { link });
            areas.SetValue(areas.AddGeoObject(new[] { new Point(8750000, 49950000), new Point(8850000, 49950000), new Point(8850000, 50050000), new Point(8750000, 50050000), new Point(8750000, 49950000) }), link.Index, "S1");
            areas.EndSetValues();
            Map map = shops.Map;
            MapLayer mapLayer = map.WorkLayer = map.InsertSorted(areas);
            map.FitInMapLayers(shops.Key, mapLayer.Key);
            map.Scale = map.Scale * 2;
            AddRenderer(mapLayer, 15);
            // the star renderer of values, as the Backend adds it behind the licence check
            SymeLor.GeoMarketing.Interfaces.ILayerRenderer renderer = mapLayer.BackendMapLayer.Renderers[1];
            SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData data = (SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData)renderer.GetParameter("DATA");
            data.FormatByValue = true;
            renderer.SetParameter("DATA", data);
            StarCharacteristicsPresentationDescription star = StarCharacteristicsPresentationDescription.CreateDefault();
            star.LocationLayerKey = shops.Layer.Key;
            star.LocationGroupColumnKey = shops.Layer.IdColumn.Key;
            star.GroupColumnKey = link.Key;
            star.Values = new object[] { "S1" };
            star.Pens = new[] { new RgPen { Size = 0.6f, Color = Color.Magenta } };
            star.Height3D = 50;
            mapLayer.Presentations.StarCharacteristics.Initialize(star);
            mapLayer.Presentations.StarCharacteristics.Activate();

            Bitmap page;
            using (System.IO.MemoryStream png = new System.IO.MemoryStream())
            {
                map.Page.SaveToPng(png, 400, 565, 48, 48, false);
                page = new Bitmap(png);
            }
            // the line's pixels: from the shop to the area's centre, and up to the arc's peak
            Rectangle line = Rectangle.Empty;
            for (int y = 0; y < page.Height; y++)
                for (int x = 0; x < page.Width; x++)
                {
                    Color c = page.GetPixel(x, y);
                    if (c.R > 200 && c.B > 200 && c.G < 80)
                        line = line.IsEmpty ? new Rectangle(x, y, 1, 1) : Rectangle.Union(line, new Rectangle(x, y, 1, 1));
                }
            Assert.True(line.Width > 20, "line " + line);
            Assert.InRange(line.Height, line.Width / 8, line.Width / 2);
        }

        // Connected areas of strong red, the colour the default cluster symbol is drawn in, larger
        // than the red left inside a digit of its label (the 0 of 10).
        static int RedBlobs(Bitmap b)
        {
            bool[,] seen = new bool[b.Width, b.Height];
            Func<int, int, bool> red = (x, y) => { Color c = b.GetPixel(x, y); return c.R > 200 && c.G < 80 && c.B < 80; };
            int blobs = 0;
            for (int x = 0; x < b.Width; x++)
                for (int y = 0; y < b.Height; y++)
                {
                    if (seen[x, y] || !red(x, y))
                        continue;
                    int size = 0;
                    System.Collections.Generic.Stack<Point> todo = new System.Collections.Generic.Stack<Point>();
                    todo.Push(new Point(x, y));
                    seen[x, y] = true;
                    while (todo.Count > 0)
                    {
                        Point p = todo.Pop();
                        size++;
                        foreach (Point q in new[] { new Point(p.X + 1, p.Y), new Point(p.X - 1, p.Y), new Point(p.X, p.Y + 1), new Point(p.X, p.Y - 1) })
                            if (q.X >= 0 && q.Y >= 0 && q.X < b.Width && q.Y < b.Height && !seen[q.X, q.Y] && red(q.X, q.Y))
                            {
                                seen[q.X, q.Y] = true;
                                todo.Push(q);
                            }
                    }
                    if (size >= 20)
                        blobs++;
                }
            return blobs;
        }

        // J28: the colour-combination list still shows its entries once one is changed (Mono painted
        // the list while it measured the rows again, without them, and the list stayed empty).
        [Fact]
        public void ColourCombinations_TheListShowsTheChangedEntry()
        {
            _started.NewProject();
            int green = -1;
            Assert.Equal(1, ModalDialogs.Answer(() => Call(Manager(), "Handle_Toolbar_Click", "FormatPaletteColorRamp", new object[0]),
                new System.Collections.Generic.Dictionary<string, Action<Form>> { { "frmManageColorCombinations", form =>
                {
                    ListBox list = (ListBox)form.Controls.Find("lbColorCombinations", true).Single();
                    Action shown = () => { for (int i = 0; i < 25; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); } };
                    ((Button)form.Controls.Find("btnAdd", true).Single()).PerformClick();
                    shown();
                    ((ComboBox)form.Controls.Find("cbType", true).Single()).SelectedIndex = 2;   // two colours, green to yellow
                    shown();
                    Rectangle row = list.RectangleToScreen(list.GetItemRectangle(list.SelectedIndex));
                    using (Bitmap screen = new Bitmap(row.Width, row.Height))
                    {
                        using (Graphics g = Graphics.FromImage(screen))
                            g.CopyFromScreen(row.Location, Point.Empty, row.Size);
                        green = Enumerable.Range(0, row.Width * row.Height).Select(i => screen.GetPixel(i % row.Width, i / row.Width)).Count(c => c.G > 100 && c.B < 80);
                    }
                    form.Close();
                } } }));
            Assert.True(green > 200, green + " green or yellow pixels in the changed entry's row");
        }
    }
}
