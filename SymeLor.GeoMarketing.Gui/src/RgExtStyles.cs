using System.Drawing;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// A brush held in a table cell together with the Enabled flag of its row. A disabled
	/// (hidden) entry is drawn faded.
	/// </summary>
	internal class RgExtBrush
	{
		public RgExtBrush(RgBrush brush)
		{
			Brush = brush;
			Enabled = true;
		}

		public RgBrush Brush { get; set; }
		public bool Enabled { get; set; }

		public void DrawTo(Graphics g, PreviewBackground pb)
		{
			Brush.DrawTo(g, pb);
			if (!Enabled)
				RgExtSymbol.Fade(g);
		}
	}

	/// <summary>
	/// A pen held in a table cell together with the Enabled flag of its row.
	/// </summary>
	internal class RgExtPen
	{
		public RgExtPen(RgPen pen)
		{
			Pen = pen;
			Enabled = true;
		}

		public RgPen Pen { get; set; }
		public bool Enabled { get; set; }

		public void DrawTo(Graphics g, PreviewBackground pb)
		{
			Pen.DrawTo(g, pb);
			if (!Enabled)
				RgExtSymbol.Fade(g);
		}
	}

	/// <summary>
	/// A symbol held in a table cell together with the Enabled flag of its row.
	/// </summary>
	internal class RgExtSymbol
	{
		public RgExtSymbol(RgSymbol symbol)
		{
			Symbol = symbol;
			Enabled = true;
		}

		public RgSymbol Symbol { get; set; }
		public bool Enabled { get; set; }

		public void DrawTo(Graphics g, bool drawHotspot, PreviewBackground pb, bool antialias)
		{
			Symbol.DrawTo(g, drawHotspot, pb, antialias);
			if (!Enabled)
				Fade(g);
		}

		/// <summary>
		/// Covers the drawn preview with translucent white so a disabled entry looks greyed.
		/// </summary>
		internal static void Fade(Graphics g)
		{
			using (SolidBrush veil = new SolidBrush(Color.FromArgb(160, Color.White)))
			{
				g.FillRectangle(veil, g.ClipBounds);
			}
		}
	}
}
