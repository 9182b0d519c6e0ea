// Stand-in for the spreadsheet library (FarPoint Spread), written from the program's calls:
// the focus indicator renderer, which paints the frame around the active cell. The flags tell
// which sides of the frame to draw (a cell range's frame is drawn cell by cell).
using System.Drawing;

namespace FarPoint.Win.Spread
{
    public interface IFocusIndicatorRenderer
    {
        void Paint(Graphics g, int x, int y, int width, int height, bool left, bool top, bool right, bool bottom);
    }

    public class DefaultFocusIndicatorRenderer : IFocusIndicatorRenderer
    {
        public void Paint(Graphics g, int x, int y, int width, int height, bool left, bool top, bool right, bool bottom)
        {
            // A two pixel black frame lying inside the cell on each side asked for.
            using (Brush brush = new SolidBrush(Color.Black))
            {
                if (left) g.FillRectangle(brush, x, y, 2, height);
                if (top) g.FillRectangle(brush, x, y, width, 2);
                if (right) g.FillRectangle(brush, x + width - 2, y, 2, height);
                if (bottom) g.FillRectangle(brush, x, y + height - 2, width, 2);
            }
        }
    }
}
