/*
 * Drives navigation in the started program from outside, reaching private members of the GUI
 * manager, the main form and the layout control by reflection through Field. Each test then
 * triggers a tool dispatch, raises a control's protected event handler, sets a slider or posts
 * window messages. It pumps the message loop where drawing must settle, and checks the active
 * map's centre, scale and angles, or the overview's centre. Each test gets a fresh project from
 * the constructor; the two overview tests first copy the world map file and open one more project
 * so it shows.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.RegioControls;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J25 navigation as the main window joins it: the ribbon's zoom combo, a wheel step over the
    /// map with zoom back, and the perspective popup's scroll bars.
    /// </summary>
    [Collection("Started program")]
    public class NavigationTests
    {
        /// <summary>
        /// All four flags are combined so that private and static members are found as well as
        /// public ones.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// The GUI manager singleton is looked up by type name, and the lookup throws if the type
        /// is absent; this initializer runs before the constructor body and so before NewProject.
        /// </summary>
        readonly object _gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);

        readonly StartedProgram _started;

        public NavigationTests(StartedProgram started)
        {
            _started = started;
            started.NewProject();
        }

        /// <summary>
        /// Looks for a field of that name first and falls back to a property, so callers need not
        /// know which one a member is.
        /// </summary>
        object Field(object o, string name)
        {
            FieldInfo f = o.GetType().GetField(name, Any);
            return f != null ? f.GetValue(o) : o.GetType().GetProperty(name, Any).GetValue(o);
        }

        [Fact]
        public void ZoomCombo_TypedValueConfirmed_SetsThePageZoom()
        {
            // The toolbars manager sits two private members deep, inside the GUI manager's toolbar
            // object.
            UltraToolbarsManager manager = (UltraToolbarsManager)Field(Field(_gui, "_Toolbar"), "_ToolbarsMngr");
            ComboBoxTool zoom = (ComboBoxTool)manager.Tools["ViewZoom"];
            zoom.Text = "150";

            // Enter in the combo confirms the text as a click on the tool.
            typeof(ToolBase).GetMethod("PerformClick", Any).Invoke(zoom, null);

            // The typed text "150" must reach the layout control as zoom 150, and the combo then
            // shows it again as "150%".
            Assert.Equal(150f, GuiComponentAccessor.Instance.ActivatedLayoutControl.Zoom);
            Assert.Equal("150%", zoom.Text);
        }

        [Fact]
        public void WheelStepOverTheMap_ZoomsInAtThePointer_AndZoomBackReturns()
        {
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Map map = lc.ActiveMap;
            Point centre = map.CentralPoint;
            float scale = map.Scale;
            Control pict = (Control)Field(lc, "pictLayout");
            // A pixel a third of the way in from the top left differs from the centre, so a centre
            // that moves there shows the zoom went to the pointer.
            Point pixel = new Point(pict.Width / 3, pict.Height / 3);
            // The geo point under the pointer is taken before the wheel step, while the old scale
            // still applies.
            Point geo = map.LayoutToGeo(lc.DisplayContext.ToLayout(pixel));

            // A delta of 120 is one wheel notch; the test expects it to halve the scale and centre
            // the map on the point under the pointer.
            typeof(Control).GetMethod("OnMouseWheel", Any).Invoke(pict, new object[] { new MouseEventArgs(MouseButtons.None, 0, pixel.X, pixel.Y, 120) });

            Assert.Equal(geo, map.CentralPoint);
            Assert.Equal(scale / 2, map.Scale);
            // Zoom back, dispatched like a toolbar click, must restore the centre and scale from
            // before the wheel step exactly.
            _gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(_gui, new object[] { "MapSectionZoomBack", new object[0] });
            Assert.Equal(centre, map.CentralPoint);
            Assert.Equal(scale, map.Scale);
        }

        [Fact]
        public void PerspectiveScrollBars_TurnAndTiltTheActiveMap()
        {
            Control perspective = (Control)Field(Field(_gui, "_mainForm"), "MapPerspectiveControl");
            Map map = GuiComponentAccessor.Instance.ActivatedMap;

            // The tests expect rotation 120 to pass through unchanged, while tilt 30 is checked
            // against a map tilt of 60.
            Scroll(perspective, "scrollBarRotation", 120);
            Scroll(perspective, "scrollBarTilt", 30);

            Assert.Equal(120f, map.RotationAngle);
            Assert.Equal(60f, map.TiltAngle);
        }

        // the background scale popup's slider sets the active map's background scale factor (slider 150 is 3)
        [Fact]
        public void BackgroundScaleSlider_SetsTheActiveMapsBackgroundScaleFactor()
        {
            Control detail = (Control)Field(Field(_gui, "_mainForm"), "MapDetailControl");
            ((TrackBar)Field(detail, "tbMapDetail")).Value = 150;

            Assert.Equal(3f, GuiComponentAccessor.Instance.ActivatedMap.BackgroundScaleFactor);
        }

        [Fact]
        public void StatusBarNavigationInLayoutMode_ShowsThePageBoxAndThePageZoomWithinItsWidth()
        {
            Control nav = (Control)Field(Field(_gui, "_Toolbar"), "StatusbarNavigation");
            ((Button)Field(nav, "btnLayoutMode")).PerformClick();

            // The bar's client area in screen coordinates; every listed tool must be visible and
            // lie wholly inside it.
            Rectangle shown = nav.RectangleToScreen(nav.ClientRectangle);
            foreach (string name in new[] { "tbPage", "cbPageZoom", "btnRotatePage" })
            {
                Control tool = (Control)Field(nav, name);
                Assert.True(tool.Visible && shown.Contains(tool.RectangleToScreen(tool.ClientRectangle)), name + " " + tool.Bounds);
            }
            // the page box's window lies in the window of the panel that holds it, not outside the status bar
            Control page = (Control)Field(nav, "tbPage");
            // The (IntPtr, bool) overload of the toolkit's internal XplatUI.GetParent returns the
            // native parent window, which the test compares with the managed parent's handle.
            MethodInfo parent = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("GetParent", Any, null, new[] { typeof(IntPtr), typeof(bool) }, null);
            Assert.Equal(page.Parent.Handle, (IntPtr)parent.Invoke(null, new object[] { page.Handle, false }));
        }

        // J25 overview: a click in the overview beyond the world's edge (north of the pole) leaves
        // the map where it is (it sent the map to 0 degrees, 0 degrees, the geo point of no place).
        [Fact]
        public void ClickInTheOverviewBeyondThePole_LeavesTheMapWhereItIs()
        {
            // the world map the start copies to the user folder from beside the program, shown from the next project on
            string world = System.IO.Path.Combine(RegioApplication.UserDirectory, "world.zgfk");
            // The copy runs only when the file is absent, because File.Copy without overwrite
            // throws on an existing target.
            if (!System.IO.File.Exists(world))
                System.IO.File.Copy(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(RegioApplication).Assembly.Location), "world.zgfk"), world);
            // A second NewProject follows so that the copied world map is shown.
            _started.NewProject();
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            // Puts the map's centre far north, so that the overview shows the world's top edge.
            map.UpdateView(new Point(-76000000, 80000000), 20000000);
            // Single throws unless exactly one MapOverview sits anywhere in the main form's
            // control tree.
            Control overview = All(GuiComponentAccessor.Instance.MdiParent).Single(c => c.GetType().Name == "MapOverview");
            LayoutControl olc = (LayoutControl)Field(overview, "_layoutControl");
            Control pict = (Control)Field(olc, "pictLayout");
            // About 400 ms of message pumping lets the overview lay out and draw before its pixels
            // are mapped back to geo points.
            for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
            // Two pixels below the top edge, horizontally centred; the assertion below confirms
            // this pixel maps to no valid geo point.
            Point beyond = new Point(pict.Width / 2, 2);
            bool valid;
            olc.MaximizedMap.LayoutToGeo(olc.DisplayContext.ToLayout(beyond), out valid);
            Assert.False(valid);
            Point centre = map.CentralPoint;

            // The messages are posted rather than called, so they pass through the message loop as
            // a real click would.
            PostedInput.Post(pict, 0x0201, beyond, 1); // WM_LBUTTONDOWN
            PostedInput.Post(pict, 0x0202, beyond);    // WM_LBUTTONUP
            for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }

            Assert.Equal(centre, map.CentralPoint);
        }

        // J25 overview, J27: after a map region is pasted into a new map, the overview shows the
        // region that map now shows (it stayed at the new map's first place, 0 degrees 0 degrees,
        // till the next zoom).
        [Fact]
        public void PasteMapRegion_TheOverviewFollowsTheMapToTheRegion()
        {
            string world = System.IO.Path.Combine(RegioApplication.UserDirectory, "world.zgfk");
            if (!System.IO.File.Exists(world))
                System.IO.File.Copy(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(RegioApplication).Assembly.Location), "world.zgfk"), world);
            _started.NewProject();
            Map source = GuiComponentAccessor.Instance.ActivatedMap;
            Layer layer = source.Layout.Project.NewLayer("Squares", LayerType.Polygon, null);
            source.Layout.Project.LoadResource(layer);
            layer.AddGeoObject(new[] { new Point(8000000, 50000000), new Point(8100000, 50000000), new Point(8100000, 50100000), new Point(8000000, 50100000), new Point(8000000, 50000000) });
            source.Layout.StartTransaction("TA_Map_AddLayer");
            source.WorkLayer = source.ElementRoot.InsertLayer(layer, -1);
            source.Layout.CommitTransaction();
            layer.SelectObject(0, true);
            // The same dispatch the ribbon uses, wrapped so each step reads as one tool key.
            Action<string> tool = key => _gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(_gui, new object[] { key, new object[0] });
            tool("MapCopyArea");
            // A new default map becomes the activated map, so the paste below lands in a map other
            // than the source.
            tool("FileNewDefaultMap");
            for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
            Map target = GuiComponentAccessor.Instance.ActivatedMap;
            Assert.NotEqual(source, target);

            tool("MapPasteArea");
            for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }

            Control overview = All(GuiComponentAccessor.Instance.MdiParent).Single(c => c.GetType().Name == "MapOverview");
            Point shown = ((LayoutControl)Field(overview, "_layoutControl")).MaximizedMap.CentralPoint;
            // The square spans 8000000 to 8100000 and 50000000 to 50100000, so its centre is
            // 8050000, 50050000; a difference of up to 1000 units on each axis is accepted.
            Assert.True(Math.Abs(shown.X - 8050000) < 1000 && Math.Abs(shown.Y - 50050000) < 1000, "the overview shows " + shown);
        }

        /// <summary>
        /// Walks the tree depth-first, yielding each control before its children, lazily through
        /// nested iterators.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Control> All(Control root)
        {
            foreach (Control c in root.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                    yield return d;
            }
        }

        // The user drags a bar's thumb and lets go.
        void Scroll(Control perspective, string bar, int value)
        {
            // Each perspective bar field wraps a plain ScrollBar held in its member Inner.
            ScrollBar inner = (ScrollBar)Field(Field(perspective, bar), "Inner");
            inner.Value = value;
            // EndScroll with the final value stands for the user letting go of the thumb, after
            // the value was set.
            typeof(ScrollBar).GetMethod("OnScroll", Any).Invoke(inner, new object[] { new ScrollEventArgs(ScrollEventType.EndScroll, value) });
        }
    }
}
