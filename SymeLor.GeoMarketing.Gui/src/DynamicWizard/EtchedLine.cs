/*
 * Draws a two-pixel etched separator: a grey line along the top or left edge with a white line
 * beside it, giving a sunken look. Vertical picks the orientation and repaints immediately, and
 * the Width setter that hides the base one pins the height to 2.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace SymeLor.GeoMarketing.Gui.DynamicWizard
{
	internal class EtchedLine : Control
	{
		private bool _Vertical;

		[Browsable(true),
		Category("Appearance"),
		Description("Determines whether the line should appear vertically or horizontally")]
		public bool Vertical
		{
			get{return _Vertical;}
			set{_Vertical = value; Refresh();}
		}

		public EtchedLine()
		{
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			if (this._Vertical)
			{
				Graphics g = pe.Graphics;
				using (Pen p = new Pen (Color.FromArgb(128, 128, 128)))
				{
					// The grey line is drawn at x=0 and the white one at x=1, so a vertical line
					// needs the control to be at least two pixels wide to show both.
					g.DrawLine(p, new Point (0, 0), new Point(0, this.Height));
				}
				g.DrawLine(Pens.White, new Point (1, 0), new Point(1, this.Height));
			}
			else
			{
				Graphics g = pe.Graphics;
				using (Pen p = new Pen (Color.FromArgb(128, 128, 128)))
				{
					g.DrawLine(p, new Point (0, 0), new Point(this.Width, 0));
				}
				g.DrawLine(Pens.White, new Point (0, 1), new Point(this.Width, 1));
			}
			base.OnPaint (pe);
		}

		protected override Size DefaultSize
		{
			get
			{
				return new Size (75, 2);
			}
		}

		[Browsable(true),
		Category("Layout"),
		Description("Gets/Sets the width of the line")]
		public new int Width
		{
			get{return this.Size.Width;}
			// Setting Width also resets the height to 2, which fits the horizontal form; a
			// vertical line takes its length from Height instead.
			set{this.Size = new Size (value, 2);}
		}
	}
}
