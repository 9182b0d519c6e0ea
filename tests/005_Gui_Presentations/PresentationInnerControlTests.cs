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
    /// The rules of the data pages the presentation dialogs host: what they hand to the layer's
    /// presentation must be a description its renderer takes.
    /// </summary>
    [Collection("Started program")]
    public class PresentationInnerControlTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        readonly StartedProgram _started;

        public PresentationInnerControlTests(StartedProgram started)
        {
            _started = started;
        }

        static object Call(object o, string name, params object[] args) { return o.GetType().GetMethod(name, Any, null, Array.ConvertAll(args, a => a.GetType()), null).Invoke(o, args); }
        static T Field<T>(object o, string name) { return (T)o.GetType().GetField(name, Any).GetValue(o); }

        // A work layer of four shops with their sales and kind, in a new project, with the renderer
        // of the given type that the Backend adds after the licence check.
        internal MapLayer ShopsLayer(ushort rendererType)
        {
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            // the layers of the former test are not saved
            using (Timer noSave = new Timer { Interval = 100 })
            {
                noSave.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms)
                        if (form.Modal && (form.GetType().Name == "frmSaveDocuments" || form.GetType().Name == "MessageBoxForm"))
                        {
                            form.DialogResult = DialogResult.No;
                            break;
                        }
                };
                noSave.Start();
                gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "FileNewProject", new object[0] });
            }
            Project project = _started.App.Project;
            Layer layer = project.NewLayer("Shops", LayerType.Point, null);
            project.LoadResource(layer);
            Column sales = layer.InsertColumn("Sales", LayerColumnType.Integer, -1, 0);
            Column kind = layer.InsertColumn("Kind", LayerColumnType.String, -1, 10);
            layer.BeginSetValues(new[] { sales, kind });
            for (int i = 0; i < 4; i++)
            {
                int index = layer.AddGeoObject(new[] { new Point(8500000 + 100000 * i, 50000000 + 50000 * i) });
                layer.SetValue(index, sales.Index, 80 + 60 * i);
                layer.SetValue(index, kind.Index, i % 2 == 0 ? "Kiosk" : "Market");
            }
            layer.EndSetValues();
            MapLayer mapLayer = GuiComponentAccessor.Instance.ActivatedMap.InsertSorted(layer);
            object renderer = project.InternalProject.GetType().GetMethod("CreateLayerRenderer", new[] { typeof(ushort), typeof(SymeLor.GeoMarketing.Interfaces.IMapLayer) })
                .Invoke(project.InternalProject, new object[] { rendererType, mapLayer.BackendMapLayer });
            ((IList)mapLayer.BackendMapLayer.GetType().GetField("_renderers", Any).GetValue(mapLayer.BackendMapLayer)).Add(renderer);
            renderer.GetType().GetMethod("InitDependencies").Invoke(renderer, null);
            return mapLayer;
        }

        static object NewControl(string typeName, MapLayer mapLayer)
        {
            object control = Activator.CreateInstance(typeof(GuiComponentAccessor).Assembly.GetType(typeName, true), true);
            Assert.True((bool)Call(control, "Init", mapLayer, false));
            return control;
        }

        // The format tab the tool opens in the presentations pane, for a rectangle selected in the layout.
        Control FormatTab(string tool, string name, out RectangleElement box)
        {
            _started.NewProject();
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "ViewLayout", new object[0] });
            SymeLor.GeoMarketing.RegioControls.LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            box = lc.ActivePage.AddRectangle(new SymeLor.GeoMarketing.Shared.RECTANGLE(12000, 10000, 16000, 6000));
            lc.ActiveMap = null;
            lc.SelectAllElements(false);
            lc.SelectElement(box.Key, true);
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { tool, new object[0] });
            Application.DoEvents();
            Form main = GuiComponentAccessor.Instance.MdiParent;
            return ((Control)main.GetType().GetProperty("PresentationsControl", Any).GetValue(main)).Controls.Find(name, true)[0];
        }

        // The shadow tab's offsets are millimetres, as the pen width is: 1.5 mm is 150 layout units
        // of the rectangle's shadow, and its 250 and -100 show as 2.5 and -1.
        [Fact]
        public void FormatPaneShadow_OffsetsInMillimetres_AreTheElementsLayoutUnits()
        {
            RectangleElement box;
            Control shadow = FormatTab("FormatShadow", "shadowControl1", out box);
            ((NumericUpDown)shadow.Controls["nudOffsetX"]).Value = 1.5m;
            Assert.Equal(new PointF(150, 0), box.Shadow.Offset);

            Call(shadow, "Init", new RgShadow { Offset = new PointF(250, -100) });
            Assert.Equal(2.5m, ((NumericUpDown)shadow.Controls["nudOffsetX"]).Value);
            Assert.Equal(-1m, ((NumericUpDown)shadow.Controls["nudOffsetY"]).Value);
        }

        static System.Collections.Generic.IEnumerable<Control> Inside(Control c) { return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Inside(x))); }

        // The labels of the shadow, pen and symbol tabs end left of their boxes, so a click into a
        // box reaches it.
        [Fact]
        public void FormatPaneLabels_LeaveTheirBoxesFree()
        {
            RectangleElement box;
            foreach (string[] tab in new[] { new[] { "FormatShadow", "shadowControl1" }, new[] { "FormatLine", "penControl1" }, new[] { "FormatSymbol", "symbolControl1" } })
                foreach (Label label in Inside(FormatTab(tab[0], tab[1], out box)).OfType<Label>())
                    foreach (Control other in label.Parent.Controls)
                        Assert.False(other != label && other.Bounds.IntersectsWith(label.Bounds), label.Name + " " + label.Bounds + " over " + other.Name + " " + other.Bounds);
        }

        // A limit moved past the other one drags it along: the classes A, B and C stay in order and
        // without gaps, and the ABC renderer takes them as they are.
        [Fact]
        public void AbcLimits_KeepTheClassesContiguous_AndTheRendererTakesThem()
        {
            MapLayer mapLayer = ShopsLayer(12);
            object control = NewControl("SymeLor.GeoMarketing.Gui.Presentations.ABCPresentationControl", mapLayer);

            Field<NumericUpDown>(control, "nudLimitAB").Value = 70m;
            AbcPresentationDescription desc = (AbcPresentationDescription)control.GetType().GetProperty("AbcPresentationDescription").GetValue(control);
            Assert.Equal(new[] { 0m, 70m, 70m }, Array.ConvertAll(desc.Ranges, r => r.LowValue));
            Assert.Equal(new[] { 70m, 70m, 100m }, Array.ConvertAll(desc.Ranges, r => r.HighValue));

            mapLayer.Presentations.Abc.Initialize(desc);
            Assert.Equal(new[] { 70m, 70m, 100m }, Array.ConvertAll(mapLayer.Presentations.Abc.GetDescription().Ranges, r => r.HighValue));
        }

        // An unchecked value leaves the description together with its own style, so each value
        // the renderer gets keeps the colour it is listed with.
        [Fact]
        public void HiddenCategory_LeavesWithItsStyle()
        {
            MapLayer mapLayer = ShopsLayer(5);
            object control = NewControl("SymeLor.GeoMarketing.Gui.Presentations.CategoryPresentationControl", mapLayer);
            Field<ComboBox>(control, "cbColumns").SelectedIndex = Field<ArrayList>(control, "_columnKeys").IndexOf(mapLayer.Layer.Columns.GetFirstColumnWithName("Kind").Key);
            CharacteristicsPresentationDescription all = (CharacteristicsPresentationDescription)control.GetType().GetProperty("CharacteristicsPresentationDescription").GetValue(control);
            Assert.Equal(2, all.Values.Length);

            Field<ListView>(control, "lvValues").Items[0].Checked = false;
            CharacteristicsPresentationDescription visible = (CharacteristicsPresentationDescription)Call(control, "GetDescriptionWithVisibleCategories");
            Assert.Equal(new[] { all.Values[1] }, visible.Values);
            Assert.Equal(all.Brushes[1].ForeColor, visible.Brushes[0].ForeColor);

            mapLayer.Presentations.Characteristics.Initialize(visible);
            Assert.Equal(visible.Values, mapLayer.Presentations.Characteristics.GetDescription().Values);
        }

        // A value gone from the layer's list leaves with its pen: the values after it keep their
        // own pens (they took the pens of the values before them).
        [Fact]
        public void StarCharacteristics_AValueGoneFromTheLayer_LeavesWithItsPen()
        {
            MapLayer mapLayer = ShopsLayer(15);
            // the star renderer of the characteristics (by value)
            SymeLor.GeoMarketing.Interfaces.ILayerRenderer renderer = mapLayer.BackendMapLayer.Renderers.Last();
            SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData data = (SymeLor.GeoMarketing.Interfaces.StarRubiniRendererData)renderer.GetParameter("DATA");
            data.FormatByValue = true;
            renderer.SetParameter("DATA", data);
            object control = Activator.CreateInstance(typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.Presentations.StarCharPresentationControl", true), true);
            control.GetType().GetField("_mapLayer", Any).SetValue(control, mapLayer);
            StarCharacteristicsPresentationDescription star = StarCharacteristicsPresentationDescription.CreateDefault();
            star.LocationLayerKey = mapLayer.Layer.Key;
            star.LocationGroupColumnKey = star.GroupColumnKey = mapLayer.Layer.Columns.GetFirstColumnWithName("Kind").Key;
            star.Values = new object[] { "Kiosk", "Closed", "Market" };
            star.Pens = new[] { new RgPen { Color = Color.Red }, new RgPen { Color = Color.Green }, new RgPen { Color = Color.Blue } };

            star = (StarCharacteristicsPresentationDescription)Call(control, "updateValuesAndAttributes", star);
            Assert.Equal(new object[] { "Kiosk", "Market" }, star.Values);
            Assert.Equal(new[] { Color.Red.ToArgb(), Color.Blue.ToArgb() }, Array.ConvertAll(star.Pens, p => p.Color.ToArgb()));
        }

        // Issue 186, find 97: "equal attributes" with the layer's object filter on keeps each
        // value's own pen size in the description, as in the grid (the description's pens took
        // pen 0's size).
        [Fact]
        public void StarCharacteristicsEqualAttributes_WithTheFilterOn_KeepEachPensSize()
        {
            MapLayer mapLayer = ShopsLayer(15);
            mapLayer.ObjectFilterActive = true;
            object control = Activator.CreateInstance(typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.Presentations.StarCharPresentationControl", true), true);
            control.GetType().GetField("_mapLayer", Any).SetValue(control, mapLayer);
            StarCharacteristicsPresentationDescription star = StarCharacteristicsPresentationDescription.CreateDefault();
            star.LocationLayerKey = mapLayer.Layer.Key;
            star.LocationGroupColumnKey = star.GroupColumnKey = mapLayer.Layer.Columns.GetFirstColumnWithName("Kind").Key;
            star.Values = new object[] { "Kiosk", "Market" };
            star.Pens = new[] { new RgPen { Color = Color.Red, Size = 1 }, new RgPen { Color = Color.Blue, Size = 3 } };
            control.GetType().GetField("_presentationDescription", Any).SetValue(control, star);
            Call(control, "initCharacteristics");

            Assert.Equal(0, ModalDialogs.Close("frmUnexpectedException", () =>
                control.GetType().GetMethod("handle_toolbar_EqualAttributesClicked", Any).Invoke(control, new object[] { null, EventArgs.Empty })));
            star = (StarCharacteristicsPresentationDescription)control.GetType().GetField("_presentationDescription", Any).GetValue(control);
            Assert.Equal(new[] { 1f, 3f }, Array.ConvertAll(star.Pens, p => p.Size));
        }

        // The portfolio dialog's histogram, built for two columns, then given two other columns:
        // it counts the objects by the new ones (it kept the counts and bounds of the first).
        [Fact]
        public void PortfolioHistogram_OfOtherColumns_CountsByThem()
        {
            MapLayer mapLayer = ShopsLayer(4);
            Column sales = mapLayer.Layer.Columns.GetFirstColumnWithName("Sales");
            Column staff = mapLayer.Layer.InsertColumn("Staff", LayerColumnType.Integer, -1, 0);
            mapLayer.Layer.BeginSetValues(new[] { staff });
            for (int i = 0; i < 4; i++)
                mapLayer.Layer.SetValue(i, staff.Index, 1000 + i);
            mapLayer.Layer.EndSetValues();
            using (Form form = (Form)Activator.CreateInstance(typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.Presentations.frmPortfolioPresentation", true), true))
            {
                Call(form, "init", mapLayer);
                Control portfolio = Field<Control>(form, "portfolioPresentationControl1");
                ArrayList keys = Field<ArrayList>(portfolio, "_columnKeys");
                Field<ComboBox>(portfolio, "cbXColumn").SelectedIndex = keys.IndexOf(sales.Key);
                Field<ComboBox>(portfolio, "cbYColumn").SelectedIndex = keys.IndexOf(sales.Key);
                Field<ComboBox>(portfolio, "cbYColumn").SelectedIndex = keys.IndexOf(staff.Key);

                object histogram = Field<object>(form, "histogram2DControl1");
                Assert.Equal(1000m, (decimal)histogram.GetType().GetProperty("YMinimum").GetValue(histogram));
            }
        }

        // Issue 184, find 67: a histogram that cannot be built for the matching leaves the Rubini
        // dialog usable (it stayed disabled behind a wait cursor).
        [Fact]
        public void RubiniDialog_HistogramFailingForTheMatching_LeavesTheDialogEnabled()
        {
            MapLayer mapLayer = ShopsLayer(16);
            using (Form form = (Form)Activator.CreateInstance(typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.Presentations.frmRubiniDistPresentation", true), true))
            {
                object control = Field<object>(form, "rubiniDistControl1");
                RubiniDistancesPresentationDescription desc = RubiniDistancesPresentationDescription.CreateDefault();
                desc.GroupColumnKey = Column.InvalidColumnKey;
                control.GetType().GetField("_mapLayer", Any).SetValue(control, mapLayer);
                control.GetType().GetField("_presentationDescription", Any).SetValue(control, desc);
                Assert.Throws<TargetInvocationException>(() => Call(form, "initHistogram"));
                Assert.True(form.Enabled);
            }
        }

        static object NewGuiControl(string typeName) { return Activator.CreateInstance(typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.Properties." + typeName, true), true); }

        // The fill page loaded with another brush leaves the one it showed before as it was (that
        // one took the new brush's transparency).
        [Fact]
        public void FillPageInit_LeavesThePreviousBrushAsItWas()
        {
            using (Control fill = (Control)NewGuiControl("ExtendedFillControl"))
            {
                RgBrush first = new RgBrush(Color.Red);
                Call(fill, "Init", first);
                Call(fill, "Init", new RgBrush(Color.FromArgb(128, Color.Blue)));
                Assert.Equal(255, first.ForeColor.A);
            }
        }

        // Issue 184, find 69: a transparency typed into the fill page's box reports the changed
        // brush, as the slider does (its listeners kept the brush from before).
        [Fact]
        public void FillTransparencyTyped_ReportsTheChangedBrush()
        {
            using (Control fill = (Control)NewGuiControl("SimpleFillControl"))
            {
                Call(fill, "Init", new RgBrush(Color.Red));
                int changes = 0;
                fill.GetType().GetEvent("BrushChanged").AddEventHandler(fill, (EventHandler)delegate { changes++; });
                Field<TextBox>(fill, "tbTransparency").Text = "40";
                Assert.Equal(1, changes);
                Assert.Equal(153, ((RgBrush)fill.GetType().GetProperty("SelectedBrush").GetValue(fill)).ForeColor.A);
            }
        }

        // A size typed with a dot where the dot groups thousands (German) is not read ten times
        // larger ("1.5" gave 15).
        [Fact]
        public void FontSizeTypedWithADot_InGerman_IsNotTenTimesLarger()
        {
            System.Globalization.CultureInfo before = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                using (Control font = (Control)NewGuiControl("FontControl"))
                {
                    Call(font, "Init", new RgFont(new Font("Arial", 10)));
                    Field<ComboBox>(font, "cbFontSize").Text = "1.5";
                    Call(font, "handle_cbFontSize_KeyUp", font, new KeyEventArgs(Keys.D5));
                    Assert.NotEqual(15f, ((RgFont)font.GetType().GetProperty("SelectedFont").GetValue(font)).Size);
                }
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = before;
            }
        }
    }
}
