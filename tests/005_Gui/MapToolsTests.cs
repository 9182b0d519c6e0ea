using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Gui;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// The map tools of the ribbon as the tool dispatch runs them on the active map: new layers
    /// (J26), hiding and showing objects (J21), the map projection (J23) and the map grid (J24).
    /// </summary>
    [Collection("Started program")]
    public class MapToolsTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        readonly StartedProgram _started;

        public MapToolsTests(StartedProgram started)
        {
            _started = started;
        }

        static void Tool(string key)
        {
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { key, new object[0] });
        }

        // A new project whose map shows a work layer of three squares.
        MapLayer Squares()
        {
            _started.NewProject();
            Project project = _started.App.Project;
            Layer layer = project.NewLayer("Squares", LayerType.Polygon, null);
            project.LoadResource(layer);
            for (int i = 0; i < 3; i++)
            {
                int x = 8000000 + 200000 * i;
                layer.AddGeoObject(new[] { new Point(x, 50000000), new Point(x + 200000, 50000000), new Point(x + 200000, 50200000), new Point(x, 50200000), new Point(x, 50000000) });
            }
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            return map.WorkLayer = map.InsertSorted(layer);
        }

        // J26: the ribbon's new area layer tool adds an empty area layer to the map.
        [Fact]
        public void InsertAreaLayer_AddsAnEmptyAreaLayerToTheMap()
        {
            Map map = Squares().Map;
            Tool("InsertAreaLayer");
            MapLayer added = map.MapLayers.Cast<MapLayer>().Single(ml => ml.Layer.Name != "Squares");
            Assert.Equal(LayerType.Polygon, added.Layer.Type);
            Assert.Equal(0, added.Layer.ObjectCount);
        }

        // Each new layer becomes the work layer, also when the layer list is rebuilt around a
        // selected layer (removing its node selects no other layer).
        [Fact]
        public void InsertObjectLayer_AfterANewAreaLayer_MakesTheObjectLayerTheWorkLayer()
        {
            Map map = Squares().Map;
            Tool("InsertAreaLayer");
            Tool("InsertObjectLayer");
            Assert.Equal(LayerType.Object, map.WorkLayer.Layer.Type);
        }

        // J21: the two selected objects are hidden, and shown again once selected.
        [Fact]
        public void HideObjects_HidesTheSelectedOnes_ShowObjectsShowsThemAgain()
        {
            MapLayer squares = Squares();
            Layer layer = squares.Layer;
            layer.SelectObject(0, true);
            layer.SelectObject(2, true);
            Tool("MapHideObjects");
            Assert.Equal(new[] { false, true, false }, Enumerable.Range(0, 3).Select(i => squares.IsObjectVisible(layer.GetObjectKey(i))));
            layer.SelectObject(0, true);
            Tool("MapShowObjects");
            Assert.Equal(new[] { true, true, false }, Enumerable.Range(0, 3).Select(i => squares.IsObjectVisible(layer.GetObjectKey(i))));
        }

        static int Opaque(Map map)
        {
            int count = 0;
            using (Bitmap image = map.Layout.GetFirstPage().DrawElementsToBitmap(new[] { map.Key }, 60, 400))
                for (int y = 0; y < image.Height; y++)
                    for (int x = 0; x < image.Width; x++)
                        if (image.GetPixel(x, y).A != 0)
                            count++;
            return count;
        }

        // J24: the grid dialog shows the grid at the typed spacing of 5 mm, and the map draws it.
        [Fact]
        public void MapGrid_TakesTheTypedSpacingAndIsDrawn()
        {
            Map map = Squares().Map;
            int plain = Opaque(map);
            Timer answer = new Timer { Interval = 100 };
            answer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.GetType().Name == "frmMapGrid");
                if (dialog == null)
                    return;
                answer.Stop();
                ((CheckBox)dialog.Controls.Find("chkVisible", true)[0]).Checked = true;
                ((NumericUpDown)dialog.Controls.Find("numSpacing", true)[0]).Value = 5;
                dialog.Controls.OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick();
            };
            answer.Start();
            try { Tool("MapGrid"); } finally { answer.Dispose(); }
            Assert.True(map.MapGrid.Visible);
            Assert.Equal(500, map.MapGrid.Spacing);
            Assert.True(Opaque(map) > plain + 1000);
        }

        // J26: the layer list's context menu copies the work layer (then offers to paste it),
        // pastes it into the map and opens the dialogs of the layer defaults.
        [Fact]
        public void LayerListMenu_CopiesAndPastesTheLayerAndOpensItsDefaults()
        {
            Map map = Squares().Map;
            object mapControl = GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("MapControl", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            UltraToolbarsManager menu = (UltraToolbarsManager)mapControl.GetType().GetField("ultraToolbarsManager1", Any).GetValue(mapControl);
            Action<string> click = key => mapControl.GetType().GetMethod("Handle_ultraToolbarsManager1_ToolClick", Any).Invoke(mapControl, new object[] { menu, new ToolClickEventArgs(menu.Tools[key], null) });
            mapControl.GetType().GetMethod("SelectWorkLayer", Any).Invoke(mapControl, null);

            click("CopyLayer");
            mapControl.GetType().GetMethod("Handle_ultraToolbarsManager1_BeforeToolDropdown", Any).Invoke(mapControl, new object[] { menu, new BeforeToolDropdownEventArgs(menu.Tools["ContextMenu"]) });
            Assert.True(menu.Tools["PasteLayer"].SharedProps.Enabled);
            click("PasteLayer");
            Assert.Equal(2, map.MapLayers.Count);
            Assert.Equal(1, ModalDialogs.Close("frmLoadSaveDefaultSettings", () => click("SaveDefaults")));
            Assert.Equal(1, ModalDialogs.Close("frmLoadSaveDefaultSettings", () => click("LoadDefaults")));
        }

        // J26: Export in the layer list's context menu goes to the layer export of the ribbon's
        // ExportLayer tool (its dialog offers the export formats the licence allows: none here).
        [Fact]
        public void LayerListMenu_ExportGoesToTheLayerExport()
        {
            object mapControl = GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("MapControl", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            Delegate export = (Delegate)mapControl.GetType().GetField("ExportLayerClicked", Any).GetValue(mapControl);
            Assert.Equal("mcMapExportLayer", Assert.Single(export.GetInvocationList()).Method.Name);
        }

        // J26: the layer defaults loaded from the ribbon (all parts) give the layer its saved look
        // in the window.
        [Fact]
        public void LoadLayerDefaults_ShowsTheSavedLookInTheWindow()
        {
            MapLayer squares = Squares();
            Fill(squares, Color.Green);
            squares.SaveDefaultSettings(MapLayerSettingsSaveLoadFlags.All);
            Fill(squares, Color.Yellow);
            Assert.Equal(Color.Yellow.ToArgb(), WindowMiddle());
            Timer answer = new Timer { Interval = 100 };
            answer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.GetType().Name == "frmLoadSaveDefaultSettings");
                if (dialog == null)
                    return;
                answer.Stop();
                ((Button)dialog.AcceptButton).PerformClick();
            };
            answer.Start();
            try { Tool("MapLoadLayerDefaultSettings"); } finally { answer.Dispose(); }
            Assert.Equal(Color.Green.ToArgb(), WindowMiddle());
        }

        static void Fill(MapLayer mapLayer, Color color)
        {
            SymeLor.GeoMarketing.Shared.BrushDescription brush = SymeLor.GeoMarketing.Shared.BrushDescription.CreateDefault();
            brush.Foreground = color;
            mapLayer.Map.Layout.StartTransaction("TA_FormatObject");
            mapLayer.BackendMapLayer.ActiveRenderer.SetParameter("BRUSH", -3, brush);
            mapLayer.Map.Layout.CommitTransaction();
        }

        // The colour in the middle of the map window, as the window shows it (no refresh).
        static int WindowMiddle()
        {
            SymeLor.GeoMarketing.RegioControls.LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Application.DoEvents();
            Bitmap image = (Bitmap)lc.GetType().GetField("_cachedImage", Any).GetValue(lc);
            return image.GetPixel(image.Width / 2, image.Height / 2).ToArgb();
        }

        // J23: the projection chosen in the dialog is the map's projection, read back under its
        // own name and type.
        [Fact]
        public void MapProjection_StoresTheChosenProjection()
        {
            Map map = Squares().Map;
            Timer answer = new Timer { Interval = 100 };
            answer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.GetType().Name == "frmProjectionProperties");
                if (dialog == null)
                    return;
                answer.Stop();
                ComboBox projections = (ComboBox)dialog.Controls.Find("cbProjections", true)[0];
                projections.SelectedIndex = projections.Items.Cast<object>().ToList().FindIndex(o => o.ToString().Contains("Transverse"));
                ((Button)dialog.Controls.Find("btnOk", true)[0]).PerformClick();
            };
            answer.Start();
            try { Tool("MapProjection"); } finally { answer.Dispose(); }
            Assert.Equal(ProjectionType.TransverseMercator, map.Projection.ProjectionType);
            Assert.Equal("Projection_TransverseMercator", map.Projection.Name);
        }
    }
}
