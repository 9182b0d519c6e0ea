using System;
using System.Linq;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.RegioControls;
using RECTANGLE = SymeLor.GeoMarketing.Shared.RECTANGLE;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// Drawing with a selection and the layout clipboard under libgdiplus: J25 fit to the
    /// selection, J27 copy a map region, J68 copy and paste a layout element. The layout control
    /// draws a selection through an overlay bitmap and copies elements through a bitmap drawn at
    /// their resolution; a drawing fault shows the unexpected-error dialog.
    /// </summary>
    [Collection("Started program")]
    public class MapSelectionClipboardTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        readonly object _gui;

        public MapSelectionClipboardTests(StartedProgram started)
        {
            started.NewProject();
            _gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
        }

        // Clicks the tools in turn, lets the layout draw, and returns how many error dialogs showed.
        int Click(params string[] keys)
        {
            return ModalDialogs.Close("frmUnexpectedException", () =>
            {
                foreach (string key in keys)
                {
                    _gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(_gui, new object[] { key, new object[0] });
                    for (int i = 0; i < 20; i++) { Application.DoEvents(); Thread.Sleep(20); }
                }
            });
        }

        // Four squares in a row on the activated map, the first and third selected.
        static Layer SelectedSquares()
        {
            Project project = GuiComponentAccessor.Instance.ActivatedMap.Layout.Project;
            Layer layer = project.NewLayer("Squares", LayerType.Polygon, null);
            project.LoadResource(layer);
            for (int i = 0; i < 4; i++)
            {
                int x = 8000000 + 10000 * i, y = 50000000;
                layer.AddGeoObject(new[] { new Point(x, y), new Point(x + 10000, y), new Point(x + 10000, y + 10000), new Point(x, y + 10000), new Point(x, y) });
            }
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            map.Layout.StartTransaction("TA_Map_AddLayer");
            map.WorkLayer = map.ElementRoot.InsertLayer(layer, -1);
            map.Layout.CommitTransaction();
            layer.SelectObject(0, true);
            layer.SelectObject(2, true);
            return layer;
        }

        // J25/J27: the map's context menu, opened a second time, lists the map's layers again in its
        // "show table" and "copy layer" menus (the menu takes its layers' entries out of the toolbars
        // manager before it adds them anew; that took the program's whole time). The openings run off
        // the UI thread so that a menu which never comes back fails the test.
        [Fact]
        public void MapContextMenu_OpenedAgain_ListsTheMapLayers()
        {
            SelectedSquares();
            object menus = _gui.GetType().GetProperty("ContextMenus", Any).GetValue(_gui);
            Type t = menus.GetType();
            t.GetField("_LayoutControl", Any).SetValue(menus, GuiComponentAccessor.Instance.ActivatedLayoutControl);
            MethodInfo beforePopup = t.GetMethod("Handle_CtxMap_BeforePopup", Any);
            Thread opening = new Thread(() => { for (int i = 0; i < 2; i++) beforePopup.Invoke(menus, new object[] { null, null }); }) { IsBackground = true };
            opening.Start();
            Assert.True(opening.Join(10000), "the second opening did not come back");
            var map = (Infragistics.Win.UltraWinToolbars.PopupMenuTool)t.GetField("_CtxLayoutControl_Map", Any).GetValue(menus);
            foreach (string key in new[] { "ShowTable", "CopyMapLayer" })
                Assert.Equal(new[] { "Squares" }, ((Infragistics.Win.UltraWinToolbars.PopupMenuTool)map.Tools[key]).Tools.Cast<Infragistics.Win.UltraWinToolbars.ToolBase>().Select(x => x.SharedProps.Caption).ToArray());
        }

        [Fact]
        public void FitToSelection_WithTwoSelectedObjects_ZoomsInAndDraws()
        {
            SelectedSquares();
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            Assert.Equal(0, Click("MapSectionFitAll"));
            double all = map.Scale;
            Assert.Equal(0, Click("MapSectionFitSelected"));
            Assert.True(map.Scale < all);
        }

        [Fact]
        public void PageDraw_WithTwoSelectedObjects_MarksOnlyTheSelectedOnes()
        {
            // The map draws its work layers' selection into the page's selection overlay.
            SelectedSquares();
            Assert.Equal(0, Click("MapSectionFitAll"));
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            LayoutDisplayContext ldc = ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).DisplayContext;
            RECTANGLE pixels = ldc.PixelRectangle;
            using (Bitmap target = new Bitmap(pixels.AbsWidth, pixels.AbsHeight))
            using (Graphics g = Graphics.FromImage(target))
            {
                map.Page.Draw(g, new[] { new RECTANGLE(0, 0, target.Width, target.Height) }, ldc, TimeSpan.FromSeconds(1), null, false, target);
                // The selection is a hatch, so the brightness is averaged over 10 x 10 pixels about each centre.
                Func<int, float> centre = i => { Point p = ldc.FromLayoutToClipBoxPixel(map.GeoToLayout(new Point(8005000 + 10000 * i, 50005000))); return Enumerable.Range(0, 100).Average(k => target.GetPixel(p.X - 5 + k % 10, p.Y - 5 + k / 10).GetBrightness()); };
                Assert.Equal(centre(1), centre(3));
                Assert.True(centre(0) < centre(1) - 0.2f);
                Assert.True(centre(2) < centre(3) - 0.2f);
            }
        }

        [Fact]
        public void CopyArea_WithTwoSelectedObjects_PastesTheRegionIntoAnotherMap()
        {
            SelectedSquares();
            Map source = GuiComponentAccessor.Instance.ActivatedMap;
            Assert.Equal(0, Click("MapCopyArea"));
            Page page = source.Page;
            source.Layout.StartTransaction("TA_Map_Add");
            Map target = page.AddMap(new RECTANGLE(1000, 9000, 9000, 1000), null);
            source.Layout.CommitTransaction();
            GuiComponentAccessor.Instance.ActivatedMap = target;
            Assert.Equal(0, Click("MapPasteArea"));
            Assert.NotEmpty(target.ElementRoot.GetChildMapLayers());
        }

        // J68: the copy of the work layer's selected objects goes on the clipboard without their
        // picture (libgdiplus records no metafile; drawing into one ended the process), is
        // pasted into another work layer, and the paste is undone.
        [Fact]
        public void EditCopy_OfTwoSelectedObjects_IsPastedIntoAnotherLayerAndUndone()
        {
            SelectedSquares();
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            Assert.Equal(0, Click("EditCopy"));
            Layer other = map.Layout.Project.NewLayer("Other squares", LayerType.Polygon, null);
            map.Layout.StartTransaction("TA_Map_AddLayer");
            map.WorkLayer = map.ElementRoot.InsertLayer(other, -1);
            map.Layout.CommitTransaction();
            Assert.Equal(0, Click("EditPaste"));
            Assert.Equal(2, other.ObjectCount);
            // Undo: the map's formatting of the pasted objects, then their insertion into the layer, which restores the
            // layer's own label renderer (no map layer: its RestoreState registered map layer events, NullReferenceException)
            Assert.Equal(0, Click("EditUndo", "EditUndo"));
            Assert.Equal(0, other.ObjectCount);
        }

        [Fact]
        public void EditCopy_OfALayoutElement_IsPastedBackAsASecondElement()
        {
            LayoutControl control = (LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            Page page = map.Page;
            int before = page.ElementCount;
            control.ActiveMap = null;
            control.SelectElement(map.Key, true);
            Assert.Equal(0, Click("EditCopy", "EditPaste"));
            Assert.Equal(before + 1, page.ElementCount);
        }
    }
}
