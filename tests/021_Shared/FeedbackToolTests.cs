using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Shared
{
    /// <summary>
    /// The layout's freehand polyline (FeedbackTool.GetPolyline), fed the mouse messages that a
    /// user's drag gives.
    /// </summary>
    public class FeedbackToolTests
    {
        [Fact]
        public void FreehandPolyline_DraggedOutOfTheLimitAndBack_GoesOnTakingPoints()
        {
            using (Form form = new Form { ClientSize = new Size(200, 200) })
            {
                form.Show();
                LayoutDisplayContext ldc = new LayoutDisplayContext();
                ldc.Init(new RectF(0, 200, 200, 0), new RECTANGLE(0, 0, 200, 200), 1f);
                Action<int, int, float, float> send = (message, keys, x, y) =>
                    PostedInput.Post(form, message, Point.Round(ldc.ToViewport(new PointF(x, y))), keys);
                // Held button: two moves in the limit, one out of it, one back in, then a double-click.
                foreach (float xy in new[] { 20f, 30f, 150f, 40f })
                    send(Win.WM_MOUSEMOVE, 1, xy, xy);
                send(Win.WM_LBUTTONDBLCLK, 1, 40, 40);
                send(Win.WM_KEYDOWN, Win.VK_ESCAPE, 0, 0);
                PointF[] points = new FeedbackTool(new RectF(0, 100, 100, 0), new RectF(0, 200, 200, 0), ldc).GetPolyline(new PointF(10, 10), form, 0);

                Assert.Equal(new[] { 10f, 20f, 30f, 40f }, Array.ConvertAll(points ?? new PointF[0], p => (float)Math.Round(p.X)));
            }
        }
    }
}
