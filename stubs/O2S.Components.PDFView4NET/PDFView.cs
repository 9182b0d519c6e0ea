// Stand-in for O2S.Components.PDFView4NET (a PDF viewer component no registry serves), written from
// the program's calls. PDFDocument opens the file with PDFsharp's reader (page count and page
// sizes); PDFPageView shows one page at a time. No PDF renderer is served here: a page is drawn
// as an image by poppler's pdftoppm when the machine has it (Debian package poppler-utils),
// otherwise as a blank sheet of the page's proportions with its number.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using O2S.Components.PDFView4NET.Printing;
using PdfSharp.Pdf.IO;

namespace O2S.Components.PDFView4NET
{
	/// <summary>
	/// The PDF bytes are kept on load and page sizes are read through PDFsharp. Each page is
	/// rendered once by a separate process in a throwaway temp folder, and the result, null
	/// included, is cached by page index until the next Load. The view and Print both draw from
	/// that cache. The view jumps back to the first page whenever its document is set or reloaded,
	/// and in fit modes it recomputes the zoom from its client size on every layout.
	/// </summary>
	public enum PDFZoomMode { NoZoom, Percentage, FitWidth, FitHeight, FitVisible, FitPageToWidth, FitPageToHeight, FitPageToPage }
	public enum PDFPageLayout { SinglePage }
	public enum PDFPageMode { UseNone }
	public enum PDFPageDisplayLayout { OneColumn }
	public enum UserInteractiveWorkMode { None }

	/// <summary>One page of a loaded document: its size in points.</summary>
	public class PDFPage
	{
		public float Width { get; private set; }
		public float Height { get; private set; }
		internal PDFPage(float width, float height) { Width = width; Height = height; }
	}

	public class PDFPageCollection : List<PDFPage> { }

	public class PDFDocument : Component
	{
		private byte[] _data;
		private readonly Dictionary<int, Image> _rendered = new Dictionary<int, Image>();
		public PDFPageCollection Pages { get; private set; }
		public int PageCount { get { return Pages.Count; } }
		public PDFPageLayout PageLayout { get; set; }
		public PDFPageMode PageMode { get; set; }
		public string SerialNumber { get; set; }
		internal event EventHandler Loaded;

		public PDFDocument() { Pages = new PDFPageCollection(); }
		public PDFDocument(IContainer container) : this() { if (container != null) container.Add(this); }

		public void Load(Stream stream)
		{
			MemoryStream ms = new MemoryStream();
			stream.CopyTo(ms);
			_data = ms.ToArray();
			foreach (Image image in _rendered.Values) image.Dispose();
			_rendered.Clear();
			Pages.Clear();
			using (PdfSharp.Pdf.PdfDocument document = PdfReader.Open(new MemoryStream(_data), PdfDocumentOpenMode.Import))
				foreach (PdfSharp.Pdf.PdfPage page in document.Pages)
					Pages.Add(new PDFPage((float)page.Width.Point, (float)page.Height.Point));
			if (Loaded != null) Loaded(this, EventArgs.Empty);
		}

		public void Save(string fileName) { File.WriteAllBytes(fileName, _data ?? new byte[0]); }

		/// <summary>The page as an image at 96 dpi, or null where no renderer is at hand.</summary>
		internal Image RenderPage(int index)
		{
			Image image;
			if (_rendered.TryGetValue(index, out image)) return image;
			image = null;
			string dir = Path.Combine(Path.GetTempPath(), "pdfview-" + Guid.NewGuid().ToString("N"));
			try
			{
				Directory.CreateDirectory(dir);
				string pdf = Path.Combine(dir, "d.pdf");
				File.WriteAllBytes(pdf, _data);
				ProcessStartInfo info = new ProcessStartInfo("pdftoppm", string.Format("-r 96 -png -f {0} -l {0} -singlefile \"{1}\" \"{2}\"", index + 1, pdf, Path.Combine(dir, "p")))
					{ UseShellExecute = false, CreateNoWindow = true };
				using (Process process = Process.Start(info))
					process.WaitForExit(30000);
				string png = Path.Combine(dir, "p.png");
				if (File.Exists(png))
					image = new Bitmap(new MemoryStream(File.ReadAllBytes(png)));
			}
			catch (Exception)
			{
				image = null; // pdftoppm missing: the view draws a blank sheet
			}
			finally
			{
				try { Directory.Delete(dir, true); } catch (Exception) { }
			}
			_rendered[index] = image;
			return image;
		}

		/// <summary>Prints every page, at actual size or fitted to the paper.</summary>
		public void Print(PDFPrintSettings settings)
		{
			using (PrintDocument print = new PrintDocument())
			{
				if (settings != null && settings.PrinterSettings != null) print.PrinterSettings = settings.PrinterSettings;
				int page = 0;
				print.PrintPage += (s, e) =>
				{
					PDFPage p = Pages[page];
					RectangleF target = new RectangleF(e.MarginBounds.Left, e.MarginBounds.Top, p.Width * 100f / 72f, p.Height * 100f / 72f);
					if (settings == null || settings.PageScaling != PageScaling.ActualSize)
					{
						float scale = Math.Min(e.MarginBounds.Width / target.Width, e.MarginBounds.Height / target.Height);
						target.Width *= scale;
						target.Height *= scale;
					}
					Image image = RenderPage(page);
					// Where no image was rendered, the printed page is only an outline of the
					// page's size, whereas the PDFView4NET component prints the page's content.
					if (image != null) e.Graphics.DrawImage(image, target);
					else e.Graphics.DrawRectangle(Pens.Black, target.X, target.Y, target.Width, target.Height);
					page++;
					e.HasMorePages = page < Pages.Count;
				};
				if (Pages.Count > 0) print.Print();
			}
		}
	}

	/// <summary>Shows one page of a PDFDocument, zoomed, on a grey background.</summary>
	public class PDFPageView : ScrollableControl
	{
		private PDFDocument _document;
		private int _pageNumber;
		private double _zoom = 100;
		private PDFZoomMode _zoomMode = PDFZoomMode.FitWidth;

		public event EventHandler<EventArgs> PageNumberChanged;
		public PDFPageDisplayLayout PageDisplayLayout { get; set; }
		public SmoothingMode SmoothingMode { get; set; }
		public UserInteractiveWorkMode WorkMode { get; set; }

		public PDFPageView()
		{
			DoubleBuffered = true;
			AutoScroll = true;
			BackColor = Color.Gray;
			ResizeRedraw = true;
		}

		public PDFDocument Document
		{
			get { return _document; }
			set
			{
				if (_document != null) _document.Loaded -= DocumentLoaded;
				_document = value;
				if (_document != null) _document.Loaded += DocumentLoaded;
				DocumentLoaded(this, EventArgs.Empty);
			}
		}

		private void DocumentLoaded(object sender, EventArgs e)
		{
			_pageNumber = 0;
			UpdateLayout();
		}

		private int PageCount { get { return _document == null ? 0 : _document.Pages.Count; } }

		/// <summary>The page shown, counted from 0.</summary>
		public int PageNumber
		{
			get { return _pageNumber; }
			set
			{
				int page = Math.Max(0, Math.Min(value, PageCount - 1));
				if (page == _pageNumber) return;
				_pageNumber = page;
				UpdateLayout();
				if (PageNumberChanged != null) PageNumberChanged(this, EventArgs.Empty);
			}
		}

		public double Zoom
		{
			get { return _zoom; }
			set { _zoom = Math.Max(1, value); UpdateLayout(); }
		}

		public PDFZoomMode ZoomMode
		{
			get { return _zoomMode; }
			set { _zoomMode = value; UpdateLayout(); }
		}

		public void GoToFirstPage() { PageNumber = 0; }
		public void GoToPrevPage() { PageNumber = _pageNumber - 1; }
		public void GoToNextPage() { PageNumber = _pageNumber + 1; }
		public void GoToLastPage() { PageNumber = PageCount - 1; }

		/// <summary>Page size in pixels at the current zoom (fit modes compute the zoom).</summary>
		private SizeF PageSize()
		{
			if (PageCount == 0) return SizeF.Empty;
			PDFPage page = _document.Pages[_pageNumber];
			float w = page.Width * 96f / 72f, h = page.Height * 96f / 72f, margin = 20;
			float fitWidth = (ClientSize.Width - margin) / w, fitHeight = (ClientSize.Height - margin) / h;
			switch (_zoomMode)
			{
				case PDFZoomMode.FitWidth:
				case PDFZoomMode.FitPageToWidth: _zoom = fitWidth * 100; break;
				case PDFZoomMode.FitHeight:
				case PDFZoomMode.FitPageToHeight: _zoom = fitHeight * 100; break;
				case PDFZoomMode.FitVisible:
				case PDFZoomMode.FitPageToPage: _zoom = Math.Min(fitWidth, fitHeight) * 100; break;
			}
			_zoom = Math.Max(1, _zoom);
			return new SizeF(w * (float)_zoom / 100f, h * (float)_zoom / 100f);
		}

		private void UpdateLayout()
		{
			SizeF size = PageSize();
			AutoScrollMinSize = new Size((int)size.Width + 20, (int)size.Height + 20);
			Invalidate();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (_zoomMode != PDFZoomMode.NoZoom && _zoomMode != PDFZoomMode.Percentage) UpdateLayout();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (PageCount == 0) return;
			SizeF size = PageSize();
			RectangleF target = new RectangleF(Math.Max(10, (ClientSize.Width - size.Width) / 2) + AutoScrollPosition.X, 10 + AutoScrollPosition.Y, size.Width, size.Height);
			e.Graphics.SmoothingMode = SmoothingMode;
			e.Graphics.FillRectangle(Brushes.White, target);
			Image image = _document.RenderPage(_pageNumber);
			if (image != null)
				e.Graphics.DrawImage(image, target);
			else
				TextRenderer.DrawText(e.Graphics, (_pageNumber + 1) + " / " + PageCount, Font, Rectangle.Round(target), Color.DarkGray);
			e.Graphics.DrawRectangle(Pens.Black, target.X, target.Y, target.Width, target.Height);
		}
	}
}

namespace O2S.Components.PDFView4NET.Printing
{
	public enum PageScaling { ActualSize, FitToPrinterMargins }

	public class PDFPrintSettings
	{
		public PrinterSettings PrinterSettings { get; private set; }
		public PageScaling PageScaling { get; set; }
		public PDFPrintSettings(PrinterSettings printerSettings) { PrinterSettings = printerSettings; PageScaling = PageScaling.FitToPrinterMargins; }
	}
}

// Namespaces the program names in using directives only.
namespace O2S.Components.PDFView4NET.Annotations { internal static class NamespaceMarker { } }
namespace O2S.Components.PDFView4NET.Graphics { internal static class NamespaceMarker { } }
namespace O2S.Components.PDFView4NET.Exceptions { internal static class NamespaceMarker { } }
