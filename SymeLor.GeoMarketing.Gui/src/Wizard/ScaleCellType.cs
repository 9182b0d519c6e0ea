/*
 * Shows a numeric spreadsheet cell as a scale ratio. It fills the cell rectangle with the
 * appearance back colour and, when the value is a float, draws the number after " 1 : " in the
 * fore colour, formatted with the current culture.
 */
using System.Drawing;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
namespace SymeLor.GeoMarketing.Gui.Wizard
{
    class ScaleCellType : NumberCellType
    {
        public override void PaintCell(Graphics g,
                                System.Drawing.Rectangle r,
                                Appearance appearance,
                                object value,
                                bool isSelected,
                                bool isLocked,
                                float zoomFactor)
        {
            SolidBrush b = new SolidBrush(appearance.BackColor);
            SolidBrush c = new SolidBrush(appearance.ForeColor);
            RectangleF rect = new RectangleF(r.X, r.Y, r.Width, r.Height);
            g.FillRectangle(b, rect);
            // Only a boxed float is drawn, so a double, an int or null leaves just the fill. For
            // example, 2500f shows as " 1 : 2500".
            if (value is float)
            {                
                g.DrawString(" 1 : " + ((float)value).ToString(System.Globalization.CultureInfo.CurrentCulture), appearance.Font, c, rect);                
            }
            b.Dispose();
            c.Dispose();
        }

    }
}
