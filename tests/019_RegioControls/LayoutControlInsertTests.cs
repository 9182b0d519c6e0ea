using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.RegioControls
{
    /// <summary>
    /// J31: the insert tools of the layout control track the rectangle the user drags on the page
    /// and insert the element there.
    /// </summary>
    [Collection("Started program")]
    public class LayoutControlInsertTests
    {
        readonly StartedProgram _started;

        public LayoutControlInsertTests(StartedProgram started)
        {
            _started = started;
        }

        /// <summary>Reaches the control's own mouse-down handler, as a click on the page does.</summary>
        private class ClickableLayoutControl : LayoutControl
        {
            public void Press(Point pixel)
            {
                Handle_pictLayout_MouseDown(DisplayControl, new MouseEventArgs(MouseButtons.Left, 1, pixel.X, pixel.Y, 0));
            }
        }

        private static LayoutElement Drag(ClickableLayoutControl lc, LayoutClickType tool, Point from, Point to)
        {
            int before = lc.ActivePage.ElementCount;
            lc.ClickType = tool;
            PostedInput.Post(lc.DisplayControl, Win.WM_MOUSEMOVE, to);
            PostedInput.Post(lc.DisplayControl, Win.WM_LBUTTONUP, to);
            lc.Press(from);
            Assert.Equal(before + 1, lc.ActivePage.ElementCount);
            Point centre = new Point((from.X + to.X) / 2, (from.Y + to.Y) / 2);
            return lc.ActivePage.GetElementAt(lc.DisplayContext.ToLayout(centre));
        }

        /// <summary>
        /// Runs test on the layout of a new project, attached to a clickable layout control in a
        /// shown form, and closes the project after it.
        /// </summary>
        private void OnNewLayout(Action<Project, Layout, ClickableLayoutControl> test)
        {
            RegioApplication app = _started.App;
            try
            {
                Project project = app.NewProject(Path.Combine(_started.Dir, Guid.NewGuid().ToString("N") + ".rgx"));
                Layout layout = project.NewLayout("Layout", null);
                project.LoadResource(layout);
                using (Form form = new Form { ClientSize = new Size(800, 900) })
                {
                    ClickableLayoutControl lc = new ClickableLayoutControl { Dock = DockStyle.Fill };
                    form.Controls.Add(lc);
                    form.Show();
                    lc.AttachLayout(layout);
                    Application.DoEvents();
                    test(project, layout, lc);
                    lc.DetachLayout();
                }
            }
            finally
            {
                app.CloseProject();
            }
        }

        [Fact]
        public void InsertMapAndText_StandOnThePageAtTheDrawnRectangle()
        {
            OnNewLayout((project, layout, lc) =>
            {
                LayoutElement map = Drag(lc, LayoutClickType.InsertMap, new Point(100, 100), new Point(400, 300));
                Assert.IsType<Map>(map);
                AssertStandsAt(lc, map, new Point(100, 100), new Point(400, 300));

                lc.ActiveMap = null;
                LayoutElement text = Drag(lc, LayoutClickType.InsertText, new Point(100, 500), new Point(400, 560));
                Assert.IsType<TextElement>(text);
                AssertStandsAt(lc, text, new Point(100, 500), new Point(400, 560));
            });
        }

        /// <summary>
        /// J31/J32: a 200 x 40 px rectangle dragged on a map at a city scale (a few km in projected
        /// units) goes into the map's object layer.
        /// </summary>
        [Fact]
        public void InsertRectOnAMapAtACityScale_AddsItToTheWorkLayer()
        {
            OnNewLayout((project, layout, lc) =>
            {
                Layer objects = project.NewLayer("Objects", SymeLor.GeoMarketing.Api.LayerType.Object, null);
                project.LoadResource(objects);
                Map map = (Map)Drag(lc, LayoutClickType.InsertMap, new Point(100, 100), new Point(500, 500));
                layout.StartTransaction("TA_Map_AddLayer");
                map.WorkLayer = map.ElementRoot.InsertLayer(objects, -1);
                layout.CommitTransaction();
                map.Scale = 37148;
                lc.ActiveMap = map;

                lc.ClickType = LayoutClickType.InsertRect;
                PostedInput.Post(lc.DisplayControl, Win.WM_MOUSEMOVE, new Point(400, 340));
                PostedInput.Post(lc.DisplayControl, Win.WM_LBUTTONUP, new Point(400, 340));
                lc.Press(new Point(200, 300));
                Assert.Equal(1, objects.ObjectCount);
            });
        }

        /// <summary>
        /// J31/J32: a click on another element selects it, and the handles of the element selected
        /// before leave the screen (its drag square above the top side is gray).
        /// </summary>
        [Fact]
        public void ClickOnAnotherElement_TakesTheOldHandlesOffTheScreen()
        {
            OnNewLayout((project, layout, lc) =>
            {
                LayoutElement first = Drag(lc, LayoutClickType.InsertRect, new Point(100, 100), new Point(250, 200));
                LayoutElement second = Drag(lc, LayoutClickType.InsertRect, new Point(350, 100), new Point(500, 200));
                Assert.Equal(new[] { second.Key }, lc.SelectedObjectKeys);

                lc.ClickType = LayoutClickType.Select;
                PostedInput.Post(lc.DisplayControl, Win.WM_LBUTTONUP, new Point(175, 150));
                lc.Press(new Point(175, 150));
                for (int i = 0; i < 10; i++) Application.DoEvents();
                Assert.Equal(new[] { first.Key }, lc.SelectedObjectKeys);

                Assert.NotEqual(0, GrayOnScreen(lc, first.Rectangle));
                Assert.Equal(0, GrayOnScreen(lc, second.Rectangle));
            });
        }

        /// <summary>
        /// J31: once a circle is drawn, the next click on another element selects it, as after a
        /// rectangle.
        /// </summary>
        [Fact]
        public void AfterACircle_ANextClickSelectsAnotherElement()
        {
            OnNewLayout((project, layout, lc) =>
            {
                LayoutElement rect = Drag(lc, LayoutClickType.InsertRect, new Point(100, 100), new Point(250, 200));
                Drag(lc, LayoutClickType.InsertCircle, new Point(350, 100), new Point(500, 200));

                PostedInput.Post(lc.DisplayControl, Win.WM_LBUTTONUP, new Point(175, 150));
                lc.Press(new Point(175, 150));
                Assert.Equal(new[] { rect.Key }, lc.SelectedObjectKeys);
            });
        }

        /// <summary>
        /// J31/J32: a click elsewhere on the active map takes the handles of its north arrow (the
        /// map's own, selected by a click on it) off the screen again.
        /// </summary>
        [Fact]
        public void ClickBesideTheMapsNorthArrow_TakesItsHandlesOffTheScreen()
        {
            OnNewLayout((project, layout, lc) =>
            {
                Map map = (Map)Drag(lc, LayoutClickType.InsertMap, new Point(100, 100), new Point(400, 300));
                lc.ActiveMap = null;
                Point a = lc.DisplayContext.ToLayout(new Point(200, 150)), b = lc.DisplayContext.ToLayout(new Point(260, 210));
                NorthArrowDescription d = NorthArrowDescription.CreateDefault();
                d.Visible = true;
                RECTANGLE arrow = new RECTANGLE(a.X, a.Y, b.X, b.Y);
                lc.ActivePage.AddNorthArrow(arrow, map, d);
                // The map stands over its arrow, as an element over the map would take the clicks.
                layout.StartTransaction("TA_Layout_ChangeDrawOrder");
                lc.ActivePage.SetElementPosition(lc.ActivePage.GetElementIndex(map.Key), lc.ActivePage.ElementCount - 1);
                layout.CommitTransaction();
                lc.ActiveMap = map;
                lc.ClickType = LayoutClickType.Select;

                lc.Press(new Point(230, 180));
                Assert.True(lc.IsNorthArrowSelected);
                lc.Press(new Point(330, 250));
                for (int i = 0; i < 10; i++) Application.DoEvents();
                Assert.False(lc.IsNorthArrowSelected);
                Assert.Equal(0, GrayOnScreen(lc, arrow));
            });
        }

        /// <summary>
        /// J32/J68: a page text copied with Edit > Copy and pasted into the active map, whose work
        /// layer is an object layer, is added to that layer as its picture.
        /// </summary>
        [Fact]
        public void CopiedPageText_PastedIntoAMapsObjectLayer_IsAddedAsItsPicture()
        {
            OnNewLayout((project, layout, lc) =>
            {
                Map map = (Map)Drag(lc, LayoutClickType.InsertMap, new Point(100, 100), new Point(400, 300));
                lc.ActiveMap = null;
                Drag(lc, LayoutClickType.InsertText, new Point(100, 500), new Point(400, 560));
                lc.ClipboardCopy();

                layout.StartTransaction("TA_AddMapLayer");
                MapLayer objects = map.ElementRoot.InsertLayer(project.NewLayer("Objects", SymeLor.GeoMarketing.Api.LayerType.Object, null), -1);
                objects.IsWorkLayer = true;
                layout.CommitTransaction();
                lc.ActiveMap = map;

                lc.ClipboardPaste();
                Assert.Equal(1, objects.Layer.ObjectCount);
                Assert.IsType<ImageElement>(objects.Layer.GetObjectLayerElement(0));
            });
        }

        /// <summary>
        /// J68: tab-separated text whose lines end with bare line feeds is pasted as a table with
        /// one row per line.
        /// </summary>
        [Fact]
        public void PastedTabTextWithLineFeeds_BecomesATableWithARowPerLine()
        {
            OnNewLayout((project, layout, lc) =>
            {
                Clipboard.SetText("a\tb\nc\td\ne\tf");
                lc.ClipboardPaste();
                TableElement table = Assert.IsType<TableElement>(lc.ActivePage.Element(lc.ActivePage.ElementCount - 1));
                Assert.Equal(3, table.GetRowCount());
                Assert.Equal("d", table.GetText(1, 1));
            });
        }

        /// <summary>
        /// J31: grouping a shape with a table alone groups nothing, and both stay selected.
        /// </summary>
        [Fact]
        public void GroupingAShapeWithATable_KeepsBothSelected()
        {
            OnNewLayout((project, layout, lc) =>
            {
                Drag(lc, LayoutClickType.InsertRect, new Point(100, 500), new Point(250, 600));
                Clipboard.SetText("a\tb\r\nc\td");
                lc.ClipboardPaste();
                lc.SelectAllElements(true);
                lc.GroupSelectedObjects();
                Assert.Equal(2, lc.SelectedObjectKeys.Count);
                Assert.Equal(2, lc.ActivePage.ElementCount);
            });
        }

        /// <summary>
        /// Issue 184, find 52: a layout selection on the active map ends the selection, so the
        /// cleared selection is reported and later changes are too (they stayed silenced).
        /// </summary>
        [Fact]
        public void LayoutSelectionOnTheActiveMap_ReportsTheClearedSelection()
        {
            OnNewLayout((project, layout, lc) =>
            {
                Map map = (Map)Drag(lc, LayoutClickType.InsertMap, new Point(100, 100), new Point(400, 300));
                lc.ActiveMap = map;
                int changes = 0;
                lc.LayoutSelectionChanged += delegate { changes++; };
                typeof(LayoutControl).GetMethod("DoLayoutSelection", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(lc, new object[] { lc.DisplayContext.ToLayout(new Point(250, 200)), false });
                Assert.Empty(lc.SelectedObjectKeys);
                Assert.Equal(1, changes);
            });
        }

        /// <summary>The gray pixels shown in the drag square of the handles around r (layout).</summary>
        private static int GrayOnScreen(LayoutControl lc, RECTANGLE layoutRect)
        {
            RECTANGLE r = Tools.GetDragRectangle(lc.DisplayContext.ToPixel(layoutRect));
            Point at = lc.DisplayControl.PointToScreen(new Point(Math.Min(r.Left, r.Right), Math.Min(r.Top, r.Bottom)));
            Size size = new Size(Math.Abs(r.Right - r.Left), Math.Abs(r.Bottom - r.Top));
            int gray = 0;
            using (Bitmap b = new Bitmap(size.Width, size.Height))
            {
                using (Graphics g = Graphics.FromImage(b))
                    g.CopyFromScreen(at, Point.Empty, size);
                for (int x = 0; x < size.Width; x++)
                    for (int y = 0; y < size.Height; y++)
                        if (b.GetPixel(x, y).ToArgb() == Color.Gray.ToArgb())
                            gray++;
            }
            return gray;
        }

        private static void AssertStandsAt(LayoutControl lc, LayoutElement e, Point from, Point to)
        {
            Point a = lc.DisplayContext.ToLayout(from), b = lc.DisplayContext.ToLayout(to);
            RECTANGLE r = e.Rectangle;
            Assert.InRange(Math.Abs(Math.Min(r.Left, r.Right) - Math.Min(a.X, b.X)), 0, 2);
            Assert.InRange(Math.Abs(Math.Max(r.Left, r.Right) - Math.Max(a.X, b.X)), 0, 2);
            Assert.InRange(Math.Abs(Math.Max(r.Top, r.Bottom) - Math.Max(a.Y, b.Y)), 0, 2);
            Assert.InRange(Math.Abs(Math.Min(r.Top, r.Bottom) - Math.Min(a.Y, b.Y)), 0, 2);
        }
    }
}
