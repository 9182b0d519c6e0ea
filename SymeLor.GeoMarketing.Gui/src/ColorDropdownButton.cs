/*
 * Shows a colour on a button and lets the user change it. A click passes a copy of SelectedColor
 * to Dialogs.PickSolidColor. The picked colour is stored and ColorSelected raised only when that
 * call returns OK, so setting SelectedColor in code never raises the event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Button that shows its colour as a swatch beside its text. A click opens the small colour
    /// palette below the button; picking a colour there sets SelectedColor and raises
    /// ColorSelected.
    /// </summary>
    internal class ColorDropdownButton : Button
    {
        /// <summary>
        /// White until a caller sets another colour.
        /// </summary>
        private Color _selectedColor = Color.White;
        private string _displayText = string.Empty;

        public event EventHandler ColorSelected;

        /// <summary>
        /// Only repaints; there is no other setup.
        /// </summary>
        public void Init()
        {
            Invalidate();
        }

        public Color SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                _selectedColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Text drawn right of the colour swatch.
        /// </summary>
        public string DisplayText
        {
            get { return _displayText; }
            set
            {
                _displayText = value;
                Invalidate();
            }
        }

        protected override void OnClick(EventArgs e)
        {
            // Click subscribers run before the picker opens.
            base.OnClick(e);
            Color color = _selectedColor;
            if (Dialogs.PickSolidColor(FindForm(), this, ref color) == DialogResult.OK)
            {
                SelectedColor = color;
                if (ColorSelected != null)
                {
                    ColorSelected(this, EventArgs.Empty);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);
            // The swatch is a square inset 4 pixels, with a side of Height - 9 that is never
            // negative. A button 23 pixels high gets a 14 by 14 swatch ending at x = 18.
            Rectangle swatch = new Rectangle(4, 4, Math.Max(0, Height - 9), Math.Max(0, Height - 9));
            using (SolidBrush brush = new SolidBrush(_selectedColor))
            {
                pevent.Graphics.FillRectangle(brush, swatch);
            }
            pevent.Graphics.DrawRectangle(SystemPens.ControlDark, swatch);
            if (!string.IsNullOrEmpty(_displayText))
            {
                // The text starts 4 pixels right of the swatch and keeps 4 pixels from the right
                // edge. A width of 100 with a swatch ending at 18 gives x 22 and width 74, with an
                // ellipsis when the text does not fit.
                Rectangle textRect = new Rectangle(swatch.Right + 4, 0, Math.Max(0, Width - swatch.Right - 8), Height);
                TextRenderer.DrawText(pevent.Graphics, _displayText, Font, textRect, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
            }
        }
    }
}
