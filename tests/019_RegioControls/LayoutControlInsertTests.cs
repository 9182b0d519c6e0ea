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

        [Fact]
        public void InsertMapAndText_StandOnThePageAtTheDrawnRectangle()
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

                    LayoutElement map = Drag(lc, LayoutClickType.InsertMap, new Point(100, 100), new Point(400, 300));
                    Assert.IsType<Map>(map);
                    AssertStandsAt(lc, map, new Point(100, 100), new Point(400, 300));

                    lc.ActiveMap = null;
                    LayoutElement text = Drag(lc, LayoutClickType.InsertText, new Point(100, 500), new Point(400, 560));
                    Assert.IsType<TextElement>(text);
                    AssertStandsAt(lc, text, new Point(100, 500), new Point(400, 560));
                    lc.DetachLayout();
                }
            }
            finally
            {
                app.CloseProject();
            }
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
