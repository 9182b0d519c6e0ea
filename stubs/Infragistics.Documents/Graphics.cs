// Stand-in for the Infragistics.Documents report library (not served by any registry), written
// from the program's calls. This file: namespace Infragistics.Documents.Graphics (colours, fonts,
// brushes, pens and images of the report object model), handed on to PDFsharp.
using System;
using PdfSharp.Drawing;

namespace Infragistics.Documents.Graphics
{
	[Flags]
	public enum FontStyle { Normal = 0, Regular = 0, Bold = 1, Italic = 2, Underline = 4, Strikethrough = 8 }

	public class Color
	{
		internal readonly System.Drawing.Color Value;
		public Color(System.Drawing.Color color) { Value = color; }
		internal XColor ToXColor() { return PdfSupport.ToXColor(Value); }
	}

	public class Font
	{
		public string Name { get; private set; }
		public float Size { get; private set; }
		public FontStyle Style { get; private set; }
		public bool Bold { get { return (Style & FontStyle.Bold) != 0; } }
		public bool Italic { get { return (Style & FontStyle.Italic) != 0; } }
		private XFont _xfont;

		public Font(string name, float size, FontStyle style) { Name = name; Size = size; Style = style; }

		public Font(System.Drawing.Font font)
			: this(font.FontFamily.Name, font.SizeInPoints,
				(font.Bold ? FontStyle.Bold : 0) | (font.Italic ? FontStyle.Italic : 0) | (font.Underline ? FontStyle.Underline : 0) | (font.Strikeout ? FontStyle.Strikethrough : 0))
		{
		}

		internal XFont ToXFont()
		{
			return _xfont ?? (_xfont = PdfSupport.CreateFont(Name, Size, Bold, Italic, (Style & FontStyle.Underline) != 0, (Style & FontStyle.Strikethrough) != 0));
		}
	}

	public abstract class Brush
	{
		internal abstract XBrush ToXBrush();
	}

	public class SolidColorBrush : Brush
	{
		public Color Color { get; set; }
		public SolidColorBrush(Color color) { Color = color; }
		internal override XBrush ToXBrush() { return new XSolidBrush(Color.ToXColor()); }
	}

	public enum DashStyle { Solid, Dash, Dot, DashDot, DashDotDot }

	public class Pen
	{
		public Color Color { get; set; }
		public float Width { get; set; }
		public DashStyle Style { get; set; }
		public Pen(Color color) : this(color, 1f, DashStyle.Solid) { }
		public Pen(Color color, float width, DashStyle style) { Color = color; Width = width; Style = style; }

		internal XPen ToXPen()
		{
			XPen pen = new XPen(Color.ToXColor(), Width);
			pen.DashStyle = (XDashStyle)(int)Style; // same order: Solid, Dash, Dot, DashDot, DashDotDot
			return pen;
		}
	}

	public enum ImageCompressors { Flate }

	public class ImagePreferences
	{
		/// <summary>
		/// The chosen compressor is stored but never read when the image is drawn in this stub,
		/// whereas Infragistics uses it to pick how the image data is compressed; PDFsharp gets the
		/// image here as PNG bytes.
		/// </summary>
		public ImageCompressors Compressor { get; set; }
	}

	/// <summary>A raster image for the report, kept as PNG bytes.</summary>
	public class Image
	{
		internal readonly byte[] Png;
		internal readonly int PixelWidth, PixelHeight;
		public ImagePreferences Preferences { get; private set; }

		public Image(System.Drawing.Image image)
		{
			Png = PdfSupport.ToPng(image);
			PixelWidth = image.Width;
			PixelHeight = image.Height;
			Preferences = new ImagePreferences();
		}

		public Image(string fileName)
		{
			using (System.Drawing.Image image = System.Drawing.Image.FromFile(fileName))
			{
				Png = PdfSupport.ToPng(image);
				PixelWidth = image.Width;
				PixelHeight = image.Height;
			}
			Preferences = new ImagePreferences();
		}
	}
}

namespace Infragistics.Documents.Utils
{
	public static class Converter
	{
		public static float MillimetersToPoints(float millimeters) { return millimeters * 72f / 25.4f; }
	}
}
