// Stand-in for the Infragistics.Documents report library (not served by any registry), written
// from the program's calls. This file: namespaces Infragistics.Documents.Reports.* (the drawing
// surface IGraphics of a PDF page, used by the layout's PDF export), handed on to PDFsharp's
// XGraphics. Coordinates are points from the page's top left corner.
using System;
using System.Collections.Generic;
using System.IO;
using Infragistics.Documents.Reports.Utils;
using PdfSharp.Drawing;

namespace Infragistics.Documents.Reports.Graphics
{
	[Flags]
	public enum FontStyle { Regular = 0, Bold = 1, Italic = 2, Underline = 4, StrikeOut = 8 }
	public enum DashStyle { Solid, Dash, Dot, DashDot, DashDotDot }
	public enum LineJoin { Miter, Round, Bevel }
	public enum LineCap { Flat, Round, Square }
	/// <summary>Stroke draws the outline, Fill/FillInterior/Paint fill it, FillStroke does both.</summary>
	public enum PaintMode { Stroke, Fill, FillStroke, FillInterior, Paint }

	public class Color
	{
		internal readonly System.Drawing.Color Value;
		public Color(System.Drawing.Color color) { Value = color; }
		internal XColor ToXColor() { return PdfSupport.ToXColor(Value); }
	}

	public static class Colors
	{
		public static Color White { get { return new Color(System.Drawing.Color.White); } }
	}

	public class Point
	{
		public float X { get; set; }
		public float Y { get; set; }
		public Point() { }
		public Point(float x, float y) { X = x; Y = y; }
		public Point Clone() { return new Point(X, Y); }
		internal XPoint ToXPoint() { return new XPoint(X, Y); }
	}

	public class FontPreferences
	{
		public bool Embed { get; set; }
		public bool Subset { get; set; }
	}

	public class Font
	{
		public string Name { get; private set; }
		public float Size { get; set; }
		public FontStyle Style { get; private set; }
		public FontPreferences Preferences { get; private set; }

		public Font(string name, float size, FontStyle style) { Name = name; Size = size; Style = style; Preferences = new FontPreferences(); }

		internal XFont ToXFont()
		{
			return PdfSupport.CreateFont(Name, Size, (Style & FontStyle.Bold) != 0, (Style & FontStyle.Italic) != 0, (Style & FontStyle.Underline) != 0, (Style & FontStyle.StrikeOut) != 0);
		}
	}

	public class Pen
	{
		public Color Color { get; set; }
		public float Width { get; set; }
		public LineJoin Join { get; set; }
		public LineCap Cap { get; set; }
		public DashStyle Style { get; set; }

		public Pen(Color color) { Color = color; Width = 1f; }

		internal XPen ToXPen()
		{
			XPen pen = new XPen(Color.ToXColor(), Width);
			pen.LineJoin = (XLineJoin)(int)Join;
			pen.LineCap = (XLineCap)(int)Cap;
			pen.DashStyle = (XDashStyle)(int)Style;
			return pen;
		}
	}

	public abstract class Brush
	{
		/// <summary>Fills the path; bounds is the box the brush spans.</summary>
		internal virtual void Fill(XGraphics g, XGraphicsPath path, XRect bounds) { g.DrawPath(ToXBrush(bounds), path); }
		internal abstract XBrush ToXBrush(XRect bounds);
	}

	public class SolidColorBrush : Brush
	{
		public Color Color { get; private set; }
		public SolidColorBrush(Color color) { Color = color; }
		internal override XBrush ToXBrush(XRect bounds) { return new XSolidBrush(Color.ToXColor()); }
	}

	public class ColorBlend
	{
		internal readonly List<KeyValuePair<float, Color>> Stops = new List<KeyValuePair<float, Color>>();
		public void Add(Color color, float position) { Stops.Add(new KeyValuePair<float, Color>(position, color)); }
	}

	/// <summary>A linear gradient at an angle in degrees; a colour blend is drawn in bands between its stops.</summary>
	public class LinearGradientBrush : Brush
	{
		private readonly ColorBlend _blend;
		private readonly float _angle;

		public LinearGradientBrush(Color start, Color end, float angle)
		{
			_blend = new ColorBlend();
			_blend.Add(start, 0f);
			_blend.Add(end, 1f);
			_angle = angle;
		}

		public LinearGradientBrush(ColorBlend blend, float angle) { _blend = blend; _angle = angle; }

		private void Axis(XRect bounds, out XPoint from, out XVector direction)
		{
			double radians = _angle * Math.PI / 180;
			XVector unit = new XVector(Math.Cos(radians), Math.Sin(radians));
			double half = Math.Abs(bounds.Width / 2 * unit.X) + Math.Abs(bounds.Height / 2 * unit.Y);
			XPoint center = new XPoint(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
			from = center - unit * half;
			direction = unit * (2 * half);
		}

		internal override XBrush ToXBrush(XRect bounds)
		{
			XPoint from;
			XVector direction;
			Axis(bounds, out from, out direction);
			Color first = _blend.Stops.Count > 0 ? _blend.Stops[0].Value : Colors.White;
			Color last = _blend.Stops.Count > 0 ? _blend.Stops[_blend.Stops.Count - 1].Value : Colors.White;
			return new XLinearGradientBrush(from, from + direction, first.ToXColor(), last.ToXColor());
		}

		internal override void Fill(XGraphics g, XGraphicsPath path, XRect bounds)
		{
			if (_blend.Stops.Count <= 2) { base.Fill(g, path, bounds); return; }
			XPoint from;
			XVector direction;
			Axis(bounds, out from, out direction);
			XGraphicsState state = g.Save();
			g.IntersectClip(path);
			XVector normal = new XVector(-direction.Y, direction.X);
			normal.Normalize();
			normal *= bounds.Width + bounds.Height;
			for (int i = 0; i + 1 < _blend.Stops.Count; i++)
			{
				XPoint a = from + direction * _blend.Stops[i].Key, b = from + direction * _blend.Stops[i + 1].Key;
				XGraphicsPath band = new XGraphicsPath();
				band.AddPolygon(new[] { a - normal, b - normal, b + normal, a + normal });
				XVector step = (b - a) * 0.001;
				g.DrawPath(new XLinearGradientBrush(a - step, b + step, _blend.Stops[i].Value.ToXColor(), _blend.Stops[i + 1].Value.ToXColor()), band);
			}
			g.Restore(state);
		}
	}

	/// <summary>Fills with the image repeated at its size (one pixel is 0.75 point).</summary>
	public class TextureBrush : Brush
	{
		private readonly Image _image;
		public TextureBrush(Image image) { _image = image; }

		internal override XBrush ToXBrush(XRect bounds) { return new XSolidBrush(XColors.Gray); }

		internal override void Fill(XGraphics g, XGraphicsPath path, XRect bounds)
		{
			double w = Math.Max(1, _image.PixelWidth * 0.75), h = Math.Max(1, _image.PixelHeight * 0.75);
			while ((bounds.Width / w) * (bounds.Height / h) > 20000) { w *= 2; h *= 2; }
			XImage tile = PdfSupport.ToXImage(_image.Png);
			XGraphicsState state = g.Save();
			g.IntersectClip(path);
			for (double y = bounds.Top; y < bounds.Bottom; y += h)
				for (double x = bounds.Left; x < bounds.Right; x += w)
					g.DrawImage(tile, x, y, w, h);
			g.Restore(state);
		}
	}

	public class FlateCompressor { }

	public class ImagePreferences
	{
		public FlateCompressor Compressor { get; set; }
		public bool Embed { get; set; }
	}

	/// <summary>A raster image for the page, kept as PNG bytes (with its alpha channel when asked).</summary>
	public class Image
	{
		internal readonly byte[] Png;
		internal readonly int PixelWidth, PixelHeight;
		private FileBuffer _buffer;
		public ImagePreferences Preferences { get; private set; }

		public Image(System.Drawing.Image image, bool perPixelAlpha)
		{
			Preferences = new ImagePreferences();
			PixelWidth = image.Width;
			PixelHeight = image.Height;
			if (perPixelAlpha)
				Png = PdfSupport.ToPng(image);
			else
				using (System.Drawing.Bitmap opaque = new System.Drawing.Bitmap(image.Width, image.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
				{
					using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(opaque))
					{
						g.Clear(System.Drawing.Color.White);
						g.DrawImage(image, 0, 0, image.Width, image.Height);
					}
					Png = PdfSupport.ToPng(opaque);
				}
		}

		public void Attach(FileBuffer buffer) { _buffer = buffer; }

		/// <summary>Ends the set-up of the image; nothing may change after it.</summary>
		public void Seal() { }
	}

	public interface IGraphics
	{
		bool AlternateFill { get; set; }
		Pen Pen { get; set; }
		Brush Brush { get; set; }
		Font Font { get; set; }
		void DrawRectangle(float x, float y, float width, float height, PaintMode mode);
		void DrawRoundedRect(float x, float y, float width, float height, float ellipseWidth, float ellipseHeight, PaintMode mode);
		void DrawEllipse(float x, float y, float width, float height, PaintMode mode);
		void DrawArc(float x, float y, float width, float height, float startAngle, float endAngle, PaintMode mode);
		void DrawPolygon(Point[] points, PaintMode mode);
		void DrawLines(Point[] points);
		void DrawLine(float x1, float y1, float x2, float y2);
		void DrawImage(Image image, float x, float y, float width, float height, float alpha);
		void DrawImage(Image image, float x, float y, float width, float height, Color transparentColor, float alpha);
		void DrawString(float x, float y, string text);
		float GetStringWidth(string text);
		void SaveState();
		void RestoreState();
		void SaveClip(float x, float y, float width, float height);
		void RestoreClip();
		void Flush();
	}

	internal sealed class PdfGraphics : IGraphics
	{
		private readonly XGraphics _g;
		private readonly Stack<object[]> _states = new Stack<object[]>();
		private readonly Stack<XGraphicsState> _clips = new Stack<XGraphicsState>();

		public bool AlternateFill { get; set; }
		public Pen Pen { get; set; }
		public Brush Brush { get; set; }
		public Font Font { get; set; }

		internal PdfGraphics(XGraphics g) { _g = g; Pen = new Pen(new Color(System.Drawing.Color.Black)); }

		private void Paint(XGraphicsPath path, XRect bounds, PaintMode mode)
		{
			path.FillMode = AlternateFill ? XFillMode.Alternate : XFillMode.Winding;
			if (mode != PaintMode.Stroke && Brush != null) Brush.Fill(_g, path, bounds);
			if ((mode == PaintMode.Stroke || mode == PaintMode.FillStroke) && Pen != null) _g.DrawPath(Pen.ToXPen(), path);
		}

		private static XRect Bounds(Point[] points)
		{
			double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
			foreach (Point p in points)
			{
				minX = Math.Min(minX, p.X); minY = Math.Min(minY, p.Y);
				maxX = Math.Max(maxX, p.X); maxY = Math.Max(maxY, p.Y);
			}
			return points.Length == 0 ? XRect.Empty : new XRect(minX, minY, maxX - minX, maxY - minY);
		}

		private static XPoint[] ToXPoints(Point[] points)
		{
			XPoint[] result = new XPoint[points.Length];
			for (int i = 0; i < points.Length; i++) result[i] = points[i].ToXPoint();
			return result;
		}

		public void DrawRectangle(float x, float y, float width, float height, PaintMode mode)
		{
			XGraphicsPath path = new XGraphicsPath();
			path.AddRectangle(x, y, width, height);
			Paint(path, new XRect(x, y, width, height), mode);
		}

		public void DrawRoundedRect(float x, float y, float width, float height, float ellipseWidth, float ellipseHeight, PaintMode mode)
		{
			XGraphicsPath path = new XGraphicsPath();
			path.AddRoundedRectangle(x, y, width, height, ellipseWidth, ellipseHeight);
			Paint(path, new XRect(x, y, width, height), mode);
		}

		public void DrawEllipse(float x, float y, float width, float height, PaintMode mode)
		{
			XGraphicsPath path = new XGraphicsPath();
			path.AddEllipse(x, y, width, height);
			Paint(path, new XRect(x, y, width, height), mode);
		}

		public void DrawArc(float x, float y, float width, float height, float startAngle, float endAngle, PaintMode mode)
		{
			XGraphicsPath path = new XGraphicsPath();
			path.AddArc(x, y, width, height, startAngle, endAngle - startAngle);
			Paint(path, new XRect(x, y, width, height), mode);
		}

		public void DrawPolygon(Point[] points, PaintMode mode)
		{
			if (points.Length < 2) return;
			XGraphicsPath path = new XGraphicsPath();
			path.AddPolygon(ToXPoints(points));
			Paint(path, Bounds(points), mode);
		}

		public void DrawLines(Point[] points)
		{
			if (points.Length >= 2 && Pen != null) _g.DrawLines(Pen.ToXPen(), ToXPoints(points));
		}

		public void DrawLine(float x1, float y1, float x2, float y2)
		{
			if (Pen != null) _g.DrawLine(Pen.ToXPen(), x1, y1, x2, y2);
		}

		public void DrawImage(Image image, float x, float y, float width, float height, float alpha)
		{
			DrawImage(image, x, y, width, height, null, alpha);
		}

		public void DrawImage(Image image, float x, float y, float width, float height, Color transparentColor, float alpha)
		{
			byte[] png = image.Png;
			if (transparentColor != null || (alpha > 0 && alpha < 1))
				using (System.Drawing.Bitmap source = new System.Drawing.Bitmap(new MemoryStream(png)))
				using (System.Drawing.Bitmap result = new System.Drawing.Bitmap(source.Width, source.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
				{
					if (transparentColor != null) source.MakeTransparent(transparentColor.Value);
					using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(result))
					using (System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes())
					{
						if (alpha > 0 && alpha < 1) attributes.SetColorMatrix(new System.Drawing.Imaging.ColorMatrix { Matrix33 = alpha });
						g.DrawImage(source, new System.Drawing.Rectangle(0, 0, source.Width, source.Height), 0, 0, source.Width, source.Height, System.Drawing.GraphicsUnit.Pixel, attributes);
					}
					png = PdfSupport.ToPng(result);
				}
			_g.DrawImage(PdfSupport.ToXImage(png), x, y, width, height);
		}

		public void DrawString(float x, float y, string text)
		{
			if (Font == null || Brush == null || string.IsNullOrEmpty(text)) return;
			XFont font = Font.ToXFont();
			double w = PdfSupport.MeasureWidth(text, font);
			_g.DrawString(text, font, Brush.ToXBrush(new XRect(x, y, w, font.GetHeight())), x, y, XStringFormats.TopLeft);
		}

		public float GetStringWidth(string text) { return Font == null ? 0 : (float)PdfSupport.MeasureWidth(text, Font.ToXFont()); }

		public void SaveState() { _states.Push(new object[] { _g.Save(), Pen, Brush, Font, AlternateFill }); }

		public void RestoreState()
		{
			if (_states.Count == 0) return;
			object[] s = _states.Pop();
			_g.Restore((XGraphicsState)s[0]);
			Pen = (Pen)s[1];
			Brush = (Brush)s[2];
			Font = (Font)s[3];
			AlternateFill = (bool)s[4];
		}

		public void SaveClip(float x, float y, float width, float height)
		{
			_clips.Push(_g.Save());
			_g.IntersectClip(new XRect(x, y, width, height));
		}

		public void RestoreClip() { if (_clips.Count > 0) _g.Restore(_clips.Pop()); }

		public void Flush() { }
	}
}

namespace Infragistics.Documents.Reports.Utils
{
	/// <summary>Holds the images of one export while the document is written.</summary>
	public class FileBuffer { }
}

namespace Infragistics.Documents.Reports.PDF
{
	using Infragistics.Documents.Reports.Graphics;

	public interface IPdfPage
	{
		float Width { get; }
		float Height { get; }
		IGraphics Graphics { get; }
	}

	/// <summary>A PDF document drawn page by page through IGraphics.</summary>
	public class PdfDocument
	{
		private readonly PdfSharp.Pdf.PdfDocument _document = new PdfSharp.Pdf.PdfDocument();
		private readonly List<XGraphics> _open = new List<XGraphics>();

		private sealed class Page : IPdfPage
		{
			public float Width { get; set; }
			public float Height { get; set; }
			public IGraphics Graphics { get; set; }
		}

		public IPdfPage AddPage(float width, float height)
		{
			PdfSupport.EnsureFonts();
			PdfSharp.Pdf.PdfPage page = _document.AddPage();
			page.Width = XUnit.FromPoint(width);
			page.Height = XUnit.FromPoint(height);
			XGraphics g = XGraphics.FromPdfPage(page);
			_open.Add(g);
			return new Page { Width = width, Height = height, Graphics = new PdfGraphics(g) };
		}

		public void Publish(Stream stream)
		{
			Close();
			_document.Save(stream, false);
		}

		public void Publish(string fileName)
		{
			Close();
			_document.Save(fileName);
		}

		private void Close()
		{
			foreach (XGraphics g in _open) g.Dispose();
			_open.Clear();
		}
	}
}

// Namespaces the program names in using directives only.
namespace Infragistics.Documents.Reports.Report { internal static class NamespaceMarker { } }
namespace Infragistics.Documents.Reports.Text { internal static class NamespaceMarker { } }
