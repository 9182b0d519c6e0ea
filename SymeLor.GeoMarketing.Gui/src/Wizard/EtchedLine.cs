/*
 * Draws a two-pixel etched line: a gray pixel row or column and, next to it, a white one. It runs
 * horizontally along the top edge, or vertically along the left edge when Vertical is set. The
 * Width property keeps a horizontal line two pixels high, and changing Vertical repaints at once.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	/// <summary>
	/// Summary description for EtchedLine.
	/// </summary>
	internal class EtchedLine : System.Windows.Forms.Control
	{
        private bool _Vertical;

        public bool Vertical
        {
            get { return _Vertical; }
            set
            {
                _Vertical = value;
                // Refresh repaints immediately, so the orientation change shows without waiting
                // for another invalidation.
                this.Refresh();
            }
        }


        public EtchedLine()
        {
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            if (_Vertical)
            {
                Graphics g = pe.Graphics;
                using (Pen p1 = new Pen(Color.FromArgb(128, 128, 128)))
                {
                    // The gray line at x=0 and the white one at x=1 each span the full height,
                    // giving the sunken look.
                    g.DrawLine(p1, new Point(0, 0), new Point(0, this.Height));
                }
                g.DrawLine(Pens.White, new Point(1, 0), new Point(1, this.Height));
            }
            else
            {
                Graphics g = pe.Graphics;
                using (Pen p1 = new Pen(Color.FromArgb(128, 128, 128)))
                {
                    g.DrawLine(p1, new Point(0, 0), new Point(this.Width, 0));
                }
                g.DrawLine(Pens.White, new Point(0, 1), new Point(this.Width, 1));
            }

            // base.OnPaint runs after the line is drawn, so Paint subscribers draw on top of it.
            base.OnPaint(pe);
        }

        protected override Size DefaultSize
        {
            get
            {
                // 75x2 gives a new control a horizontal line with exactly the two pixel rows it
                // draws.
                return new Size(75, 2);
            }
        }

        /// <summary>
        /// Declared without override, so this hides Control.Width and is only used through an
        /// EtchedLine reference. Setting 200 on a horizontal line gives Size 200x2; a vertical line
        /// keeps its height.
        /// </summary>
        [
        Description("Gets/Sets the width of the line"),
        Category("Layout"),
        Browsable(true),
        ]
        public int Width
        {
            get
            {
                return this.Size.Width;
            }

            set
            {
                this.Size = new Size(value, _Vertical ? this.Size.Height : 2);
            }
        }
	}
}
