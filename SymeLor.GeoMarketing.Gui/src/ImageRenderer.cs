using System.Drawing;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// This is used to show image in a spread cell.
    /// </summary>
    internal class ImageRenderer : IRenderer
    {
        /// <summary>
        /// Will the row height be increased for the cell when it's needed?
        /// </summary>
        public bool CanBeOverflown()
        {
            // Icons are fixed at 16x16, so the row never has to grow.
            return false;
        }

        /// <summary>
        /// Paint the cell.
        /// </summary>
        public void PaintCell(Graphics g, Rectangle r, 
                              Appearance appearance, object value, bool isSelected, 
                              bool isLocked, float zoomFactor)
        {
            // Values that are not a Bitmap, null included, leave the cell unpainted.
            if (value != null && value is Bitmap)
            {
                // Centers a 16x16 icon in the cell. A 40x20 cell gives an offset of (12, 2). In a
                // cell smaller than 16 pixels the offset is negative and the icon is clipped.
                int x = (r.Width - 16) / 2;
                int y = (r.Height - 16) / 2;
                g.DrawImage((Bitmap)value, r.X + x, r.Y + y, 16, 16);
            }
        }

        /// <summary>
        /// Will the cell overflow to the next cell?
        /// </summary>
        public bool CanOverflow()
        {
            return false;
        }

        /// <summary>
        /// This is used to calculate the preferred size of the cell.
        /// </summary>
        public Size GetPreferredSize(Graphics g, Size size, 
                                     Appearance appearance, object value, 
                                     float zoomFactor)
        {
            // An empty size means the cell asks for no space of its own.
            return new Size();
        }
    }
}
