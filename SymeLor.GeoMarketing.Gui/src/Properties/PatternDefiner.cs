using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Properties
{
	/// <summary>
	/// Edits the 8 by 8 bit pattern of a pattern brush: every bit is shown as a square of
	/// PixelSize pixels in the brush's fore- or background colour; a click flips it. Row i is
	/// byte i of the pattern, its highest bit the leftmost pixel, as the fill draws it.
	/// </summary>
	internal class PatternDefiner : UserControl
	{
		private const int PATTERN_SIZE = 8;

		private DoubleBufferedPanel pnlPattern;
		private RgBrush _SelectedBrush = new RgBrush();
		private int _pixelSize = 16;

		public PatternDefiner()
		{
			pnlPattern = new DoubleBufferedPanel();
			pnlPattern.Location = new Point(0, 0);
			pnlPattern.Paint += new PaintEventHandler(handle_pnlPattern_Paint);
			pnlPattern.MouseUp += new MouseEventHandler(handle_pnlPattern_MouseUp);
			Controls.Add(pnlPattern);
			_SelectedBrush.Type = RegioBrushType.Pattern;
			updateSize();
		}

		/// <summary>
		/// The side of one pattern bit on the screen, in pixels.
		/// </summary>
		public int PixelSize
		{
			get { return _pixelSize; }
			set
			{
				_pixelSize = Math.Max(1, value);
				updateSize();
			}
		}

		/// <summary>
		/// A copy of the brush given; null keeps the current one.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public RgBrush SelectedBrush
		{
			get { return _SelectedBrush; }
			set
			{
				if (value == null) return;
				_SelectedBrush = value.DeepClone();
				pnlPattern.Refresh();
			}
		}

		private void updateSize()
		{
			pnlPattern.Size = new Size(PATTERN_SIZE * _pixelSize + 1, PATTERN_SIZE * _pixelSize + 1);
			pnlPattern.Invalidate();
		}

		private void handle_pnlPattern_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				byte[] pattern = _SelectedBrush.BitPattern;
				using (SolidBrush fore = new SolidBrush(_SelectedBrush.ForeColor))
				using (SolidBrush back = new SolidBrush(_SelectedBrush.BackColor))
				{
					for (int row = 0; row < PATTERN_SIZE; row++)
					{
						for (int col = 0; col < PATTERN_SIZE; col++)
						{
							bool set = ((pattern[row] >> (PATTERN_SIZE - 1 - col)) & 1) != 0;
							Rectangle r = new Rectangle(col * _pixelSize, row * _pixelSize, _pixelSize, _pixelSize);
							e.Graphics.FillRectangle(set ? fore : back, r);
							e.Graphics.DrawRectangle(Pens.Gray, r);
						}
					}
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_pnlPattern_MouseUp(object sender, MouseEventArgs e)
		{
			try
			{
				int col = e.X / _pixelSize;
				int row = e.Y / _pixelSize;
				if (col < 0 || row < 0 || col >= PATTERN_SIZE || row >= PATTERN_SIZE) return;

				byte[] pattern = _SelectedBrush.BitPattern;
				pattern[row] ^= (byte)(1 << (PATTERN_SIZE - 1 - col));
				_SelectedBrush.BitPattern = pattern;
				pnlPattern.Refresh();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
