using System.Drawing;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.LowLevelBackend
{
    /// <summary>
    /// The DrawManager as the renderers use it: pens and brushes set up from descriptions, an
    /// object collected in a buffer, then drawn into the pixel canvas.
    /// </summary>
    public class DrawingTests
    {
        [Fact]
        public unsafe void DrawManager_FillsAPolygonAndStrokesItsOutline()
        {
            // layout 0..1000 (Y up) onto 100 x 100 pixels: 10 layout units per pixel
            LayoutDisplayContext ldc = new LayoutDisplayContext();
            ldc.Init(new RECTANGLE(0, 1000, 1000, 0), new RECTANGLE(0, 0, 100, 100), 1f);
            using (CacheManager cm = new CacheManager())
            using (DrawManager dm = new DrawManager(ldc, 100, 100, 96f, cm, false))
            using (DrawManagerBuffer buffer = dm.CreateBuffer())
            {
                dm.LayerType = LayerType.Polygon;
                BrushDescription brush = BrushDescription.CreateDefault();
                brush.Type = BrushType.Solid;
                brush.Foreground = Color.Red;
                dm.InitBrushes(1);
                dm.SetupBrush(0, brush);
                PenDescription pen = PenDescription.CreateDefault();
                pen.Parts[0].Foreground = Color.Blue;
                pen.Size = 40; // 4 pixels
                dm.InitPens(1);
                dm.SetupPen(0, pen);

                Point[] square = { new Point(200, 800), new Point(800, 800), new Point(800, 200), new Point(200, 200) };
                dm.ClearObject(buffer);
                fixed (Point* p = square)
                    dm.AddLayoutPoints(p, square.Length, buffer);
                dm.EndPart(buffer);
                dm.DrawObject(0, -1, 0, buffer);

                using (Bitmap result = dm.Result)
                {
                    Assert.Equal(Color.Red.ToArgb(), result.GetPixel(50, 50).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), result.GetPixel(20, 50).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), result.GetPixel(50, 79).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), result.GetPixel(5, 5).ToArgb());
                }
            }
        }

        // Issue 130: a text whose lines end in CR LF is drawn as the same three lines as with LF
        // alone, not with an empty line after each (the last line's ink ends at the same row).
        [Fact]
        public void DrawManager_DrawsACrLfLineEndAsOneLineBreak()
        {
            LayoutDisplayContext ldc = new LayoutDisplayContext();
            ldc.Init(new RECTANGLE(0, 1000, 1000, 0), new RECTANGLE(0, 0, 100, 100), 1f);
            FontDescription font = FontDescription.CreateDefault();
            font.Size = 12;
            font.Fixation = SizeFixationType.Pixel;
            System.Func<string, int> lowestInk = text =>
            {
                using (CacheManager cm = new CacheManager())
                using (DrawManager dm = new DrawManager(ldc, 100, 100, 96f, cm, false))
                {
                    dm.InitFonts(1);
                    dm.SetupFont(0, font);
                    dm.DrawTextAtPixelPoint(new PointF(5, 5), new PointF(5, 5), 0, text, ContentAlignment.BottomRight, ContentAlignment.TopLeft, 0, -1);
                    using (Bitmap result = dm.Result)
                        for (int y = 99; y >= 0; y--)
                            for (int x = 0; x < 100; x++)
                                if (result.GetPixel(x, y).GetBrightness() < 0.5f)
                                    return y;
                    return -1;
                }
            };
            int lf = lowestInk("a\nb\nc");
            Assert.InRange(lf, 20, 60);
            Assert.InRange(lowestInk("a\r\nb\r\nc"), lf - 1, lf + 1);
        }

        // J44: the lines of a layout text are stepped by the measure that sized its box, so the
        // last of 12 lines ends inside the box (not one rounded pixel per line further down).
        [Fact]
        public void DrawManager_DrawsTheLastLineOfALayoutTextInsideItsMeasuredBox()
        {
            // layout 0..2000 (Y up) onto 200 x 200 pixels: a font of 120 units is 12 pixels
            LayoutDisplayContext ldc = new LayoutDisplayContext();
            ldc.Init(new RECTANGLE(0, 2000, 2000, 0), new RECTANGLE(0, 0, 200, 200), 1f);
            FontDescription font = FontDescription.CreateDefault();
            font.Size = 120;
            string text = "Line 1\nLine 2\nLine 3\nLine 4\nLine 5\nLine 6\nLine 7\nLine 8\nLine 9\nLine 10\nLine 11\nLine 12";
            float boxBottom = DrawManager.GetLayoutTextBoundingRect(new RECTANGLE(0, 0, 2000, -2000), text, font).AbsHeight / 10;
            int lowest = -1;
            using (CacheManager cm = new CacheManager())
            using (DrawManager dm = new DrawManager(ldc, 200, 200, 96f, cm, false))
            {
                dm.InitFonts(1);
                dm.SetupFont(0, font);
                dm.DrawTextAtLayoutPoint(new Point(0, 2000), 0, text, ContentAlignment.TopLeft, 0);
                using (Bitmap result = dm.Result)
                    for (int y = 0; y < 200; y++)
                        for (int x = 0; x < 200; x++)
                            if (result.GetPixel(x, y).GetBrightness() < 0.5f)
                                lowest = y;
            }
            Assert.InRange(lowest, boxBottom - 12, boxBottom + 1);
        }

        // Issue 133.3: a text on an object layer is drawn at its font's size in its box's top left
        // corner (TopLeft), not stretched to the box: a 12 px text in a box 60 px high is 12 px high.
        [Fact]
        public void DrawManager_DrawsATextInAParallelogramAtItsFontSize()
        {
            Rectangle ink = Ink(dm => dm.DrawTextInPixelParallelogram("Hx", ContentAlignment.TopLeft, 0, new[] { new PointF(10, 10), new PointF(90, 10), new PointF(10, 70) }, 0.75f));
            Assert.InRange(ink.Top, 10, 14);
            Assert.InRange(ink.Bottom, 18, 26);
        }

        // J31/J32: a map text's box smaller than its inset is turned inside out (corners in reverse
        // order both ways); the text is drawn from the box's top left the right way round, not
        // turned by 180 degrees to the left of and above its corner 0.
        [Fact]
        public void DrawManager_DrawsATextInAnInsideOutParallelogramTheRightWayRound()
        {
            Rectangle ink = Ink(dm => dm.DrawTextInPixelParallelogram("Hx", ContentAlignment.TopLeft, 0, new[] { new PointF(30, 14), new PointF(10, 14), new PointF(30, 10) }, 0.2f));
            Assert.InRange(ink.Left, 10, 13);
            Assert.InRange(ink.Top, 10, 14);
        }

        // Issue 133.4: a blank line inside a text takes one line's height: the last line of
        // "a", "", "b" ends a line lower than that of "a", "b".
        [Fact]
        public void DrawManager_DrawsABlankLineOfATextOneLineHigh()
        {
            int lower = Ink(dm => dm.DrawTextAtPixelPoint(new PointF(5, 5), new PointF(5, 5), 0, "a\n\nb", ContentAlignment.BottomRight, ContentAlignment.TopLeft, 0, -1)).Bottom;
            int upper = Ink(dm => dm.DrawTextAtPixelPoint(new PointF(5, 5), new PointF(5, 5), 0, "a\nb", ContentAlignment.BottomRight, ContentAlignment.TopLeft, 0, -1)).Bottom;
            Assert.InRange(lower - upper, 12, 15);
        }

        /// <summary> The dark pixels of what draw draws in a 12 px font on 100 x 100 pixels. </summary>
        private static Rectangle Ink(System.Action<DrawManager> draw)
        {
            LayoutDisplayContext ldc = new LayoutDisplayContext();
            ldc.Init(new RECTANGLE(0, 1000, 1000, 0), new RECTANGLE(0, 0, 100, 100), 1f);
            FontDescription font = FontDescription.CreateDefault();
            font.Size = 12;
            font.Fixation = SizeFixationType.Pixel;
            int left = 100, top = 100, right = -1, bottom = -1;
            using (CacheManager cm = new CacheManager())
            using (DrawManager dm = new DrawManager(ldc, 100, 100, 96f, cm, false))
            {
                dm.InitFonts(1);
                dm.SetupFont(0, font);
                draw(dm);
                using (Bitmap result = dm.Result)
                    for (int y = 0; y < 100; y++)
                        for (int x = 0; x < 100; x++)
                            if (result.GetPixel(x, y).GetBrightness() < 0.5f)
                            {
                                left = System.Math.Min(left, x);
                                top = System.Math.Min(top, y);
                                right = System.Math.Max(right, x);
                                bottom = System.Math.Max(bottom, y);
                            }
            }
            return Rectangle.FromLTRB(left, top, right, bottom);
        }
    }
}
