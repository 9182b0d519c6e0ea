using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// A change on the layout asks the layout window for a repaint of its area when the change is
    /// committed, without a manual refresh; such a part of the page is drawn where the whole page
    /// draws it.
    /// </summary>
    [Collection("Started program")]
    public class LayoutRepaintTests
    {
        private readonly StartedProgram _started;

        public LayoutRepaintTests(StartedProgram started)
        {
            _started = started;
        }

        [Fact]
        public void ResizedMap_RequestsARepaintOfItsArea()
        {
            _started.NewProject();
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Map map = (Map)lc.ActivePage.Element(0);
            List<RECTANGLE> requested = new List<RECTANGLE>();
            PageRefreshRequiredHandler record = (page, rects) => { if (page.Key.Equals(lc.ActivePage.Key)) requested.AddRange(rects); };
            _started.App.PageRefreshRequired += record;
            try
            {
                map.Rectangle = new RECTANGLE(500, 29200, 20500, 16000);
            }
            finally
            {
                _started.App.PageRefreshRequired -= record;
            }
            Assert.Contains(requested, r => r.Left <= 500 && r.Top >= 29200 && r.Right >= 20500 && r.Bottom <= 16000);
        }

        // Pages of different layouts may have the same key: a repaint asked for by another
        // layout's page is not drawn in the window (it redrew its own page there and dropped the
        // areas its own page had collected).
        [Fact]
        public void RepaintOfAnotherLayoutsPage_IsNotDrawnInTheWindow()
        {
            _started.NewProject();
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Layout other = _started.App.Project.NewLayout("Other", null, new Size(21000, 29700), false);
            _started.App.Project.LoadResource(other);
            Page page = other.GetFirstPage();
            Assert.Equal(lc.ActivePage.Key, page.Key);
            Bitmap image = (Bitmap)typeof(LayoutControl).GetField("_cachedImage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lc);
            image.SetPixel(image.Width / 2, image.Height / 2, Color.Red);

            other.StartTransaction("TA_Map_AddLayer");
            page.AddMap(new RECTANGLE(0, page.Section.Height, page.Section.Width, 0), null);
            other.CommitTransaction();

            Assert.Equal(Color.Red.ToArgb(), image.GetPixel(image.Width / 2, image.Height / 2).ToArgb());
        }

        // A repaint of a part away from the picture's corner (here the middle of the window, with
        // the map's frame in it) gives the pixels the whole page gives there.
        [Fact]
        public void PartOfThePage_IsDrawnAsTheWholePageDrawsIt()
        {
            _started.NewProject();
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            SymeLor.GeoMarketing.Api.LayoutDisplayContext dc = lc.DisplayContext;
            int w = dc.ScreenClipBox.AbsWidth, h = dc.ScreenClipBox.AbsHeight;
            Point middle = dc.FromClipBoxPixelToLayout(new Point(w / 2, h / 2));
            // The map stands as an element of the page, not in the window's map-only mode.
            lc.ActivePage.Section.Layout.InternalLayout.MapOnlyMap = null;
            lc.ActivePage.Element(0).Rectangle = new RECTANGLE(middle.X - 3000, middle.Y + 2000, middle.X + 3000, middle.Y - 2000);
            RECTANGLE part = new RECTANGLE(w / 4, h / 4, w * 3 / 4, h * 3 / 4);
            using (Bitmap whole = new Bitmap(w, h))
            using (Bitmap partial = new Bitmap(w, h))
            {
                using (Graphics g = Graphics.FromImage(whole))
                    lc.ActivePage.Draw(g, new[] { new RECTANGLE(0, 0, w, h) }, dc, TimeSpan.Zero, null, false, whole);
                using (Graphics g = Graphics.FromImage(partial))
                    lc.ActivePage.Draw(g, new[] { part }, dc, TimeSpan.Zero, null, false, partial);
                int differing = 0, drawn = 0;
                for (int x = part.Left + 4; x < part.Right - 4; x++)
                    for (int y = part.Top + 4; y < part.Bottom - 4; y++)
                    {
                        Color c = whole.GetPixel(x, y);
                        if (c.ToArgb() != Color.White.ToArgb())
                            drawn++;
                        if (c != partial.GetPixel(x, y))
                            differing++;
                    }
                Assert.True(drawn > 0);
                Assert.Equal(0, differing);
            }
        }

        // J31 a picture of the palette's symbol put on the page is drawn in the window by the
        // repaint of its area.
        [Fact]
        public void PictureAddedToThePage_IsDrawnInTheWindow()
        {
            _started.NewProject();
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            gm.GetType().GetMethod("Handle_Toolbar_Click", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(gm, new object[] { "ViewLayout", new object[0] });
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            lc.ActivePage.Element(0).Rectangle = new RECTANGLE(500, 29200, 20500, 16000);
            lc.ActivePage.AddImage(new RECTANGLE(4000, 12000, 8000, 8000), RgSymbol.CreateDefault().RawImage);
            Point centre = lc.DisplayContext.FromLayoutToClipBoxPixel(new Point(6000, 10000));
            // A page drawn longer than the draw feedback time (a busy machine) finishes its cached
            // image later, on the window's events.
            Func<int> drawn = () => ((Bitmap)typeof(LayoutControl).GetField("_cachedImage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lc)).GetPixel(centre.X, centre.Y).ToArgb();
            for (int i = 0; i < 100 && drawn() == Color.White.ToArgb(); i++)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            Assert.NotEqual(Color.White.ToArgb(), drawn());
        }
    }
}
