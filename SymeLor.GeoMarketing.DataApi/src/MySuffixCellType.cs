using System.Drawing;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

namespace SymeLor.GeoMarketing.DataApi
{
	/// <summary>
	/// Erweiterung des NumberCellType von Spread
	/// Dient dazu, dass man ein Suffix frei bestimmen kann
	/// </summary>
	class MySuffixCellType : NumberCellType
	{
		/// <summary>
		/// One StringFormat serves every instance of this cell type. It is built on the first paint
		/// and then reused: text is right-aligned and vertically centred.
		/// </summary>
		private static StringFormat StringFormat;

		/// <summary>
		/// The suffix is appended as given. With the default " %", 12.5 at two decimal places
		/// paints as "12.50 %".
		/// </summary>
		public string Suffix = " %";

		/// <summary>
		/// Überschreibt den Standard-Zellinhalt
		/// </summary>
		public override void PaintCell(Graphics g, Rectangle r, Appearance appearance, object value, bool isSelected, bool isLocked, float zoomFactor)
		{
			if (StringFormat == null)
			{
				StringFormat = new StringFormat();

				StringFormat.Alignment = StringAlignment.Far;
				StringFormat.LineAlignment = StringAlignment.Center;
			}

			// Background färben, denn Spread macht das bei dieser Zelle nicht...
			SolidBrush bkBrush = new SolidBrush(appearance.BackColor);
			SolidBrush fBrush = new SolidBrush(appearance.ForeColor);

			RectangleF rr = new RectangleF(r.X, r.Y, r.Width, r.Height);
			// The background is filled for every value. Only double values also get text drawn
			// over it.
			g.FillRectangle(bkBrush, r);

			// Wert ausgeben
			if (value is double)
			{
				// "N" plus DecimalPlaces adds culture-specific group separators. For example,
				// 1234.5 with 1 decimal paints as "1,234.5 %".
				string s = ((double)value).ToString("N" + DecimalPlaces) + Suffix;

				g.DrawString(s, appearance.Font, fBrush, rr, StringFormat);
			}

			bkBrush.Dispose();
			fBrush.Dispose();
		}
	}
}
