using System;
using System.Drawing;
using System.IO;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Reporting.Layout
{
	/// <summary>
	/// Builds a report as a layout of the project: headings, texts, tables, maps and bitmaps are
	/// placed one below the other on the pages, all sizes in layout units (1/100 mm). A flow splits
	/// the width into columns filled one after the other. FinishReport hands on the finished
	/// layout, CancelReport removes it again.
	/// </summary>
	public class LayoutReport
	{
		#region Members

		private RegioApplication _Application;
		private SymeLor.GeoMarketing.Api.Layout _Layout;
		private Section _Section;
		private Page _Page;
		private Margins _Margins;
		private int _Padding;
		private string _Title;
		private string _Author;

		// top of the free space on the current page
		private int _Y;

		// open flow: left and right edge of each column, the column written to, the top of the
		// flow and the lowest bottom of the columns filled so far
		private int[] _FlowLefts;
		private int[] _FlowRights;
		private int _FlowColumn;
		private int _FlowTop;
		private int _FlowBottom;

		#endregion

		internal LayoutReport(RegioApplication application, ProjectFolder folder, string title, string author, Size size, Margins margins, int padding, bool titlePage, bool tableOfContents)
		{
			_Application = application;
			_Margins = margins;
			_Padding = padding;
			_Title = title;
			_Author = author;

			_Layout = application.Project.NewLayout(title, folder, size, margins.Top, margins.Bottom);
			application.Project.LoadResource(_Layout);
			_Section = _Layout.GetSections()[0];
			_Page = _Section.GetPages()[0];
			_Y = _Margins.Top;

			if (titlePage)
			{
				AddTitlePage();
			}
			if (tableOfContents)
			{
				// The table of contents fills a page of its own and lists the headings added with
				// toc set.
				StartChange();
				try
				{
					_Page.AddTOC(Rect(_Margins.Left, _Y, _Section.Width - _Margins.Right, _Section.Height - _Margins.Bottom), TOCFormat.CreateDefault());
				}
				finally
				{
					EndChange();
				}
				AddPageBreak();
			}
		}

		/// <summary>
		/// Each step changes the layout in a transaction of its own, so the project stays free
		/// for the virtual maps the report is drawn from.
		/// </summary>
		private void StartChange()
		{
			_Layout.StartTransaction("TA_CreateLayoutReport");
		}

		private void EndChange()
		{
			_Layout.CommitTransaction();
		}

		private ReportSettings Settings
		{
			get { return _Application.Settings.GetReportSettings(); }
		}

		#region Space

		private int Bottom
		{
			get { return _Section.Height - _Margins.Bottom; }
		}

		private int Left
		{
			get { return _FlowLefts != null ? _FlowLefts[_FlowColumn] : _Margins.Left; }
		}

		private int Right
		{
			get { return _FlowLefts != null ? _FlowRights[_FlowColumn] : _Section.Width - _Margins.Right; }
		}

		/// <summary>
		/// Width between the margins, or of the current flow column.
		/// </summary>
		public int GetAvailableWidth()
		{
			return Right - Left;
		}

		/// <summary>
		/// Height left on the current page below the last element.
		/// </summary>
		public int GetAvailableHeight()
		{
			return Math.Max(0, Bottom - _Y);
		}

		/// <summary>
		/// The rectangle between the edges, top and bottom measured down from the top of the page;
		/// layout coordinates have y pointing upward.
		/// </summary>
		private RECTANGLE Rect(int left, int top, int right, int bottom)
		{
			return new RECTANGLE(left, _Section.Height - top, right, _Section.Height - bottom);
		}

		/// <summary>
		/// Returns the left edge of an element of the given width placed with the alignment.
		/// </summary>
		private int GetLeft(int width, ReportAlignment alignment)
		{
			int free = Math.Max(0, GetAvailableWidth() - width);
			switch (alignment)
			{
				case ReportAlignment.Center:
					return Left + free / 2;
				case ReportAlignment.Right:
					return Left + free;
				default:
					return Left;
			}
		}

		/// <summary>
		/// Makes room for an element of the given height: one that does not fit below the last
		/// element starts a new page, unless the page is still empty.
		/// </summary>
		private void Reserve(int height)
		{
			int top = _FlowLefts != null ? _FlowTop : _Margins.Top;
			if (_Y + height > Bottom && _Y > top)
			{
				AddPageBreak();
			}
		}

		/// <summary>
		/// Moves below an element of the given height.
		/// </summary>
		private void Advance(int height)
		{
			_Y += height + _Padding / 2;
			if (_FlowLefts != null)
			{
				_FlowBottom = Math.Max(_FlowBottom, _Y);
			}
		}

		#endregion

		#region Header, footer, title

		/// <summary>
		/// Puts the logo on the master page, as high as the top margin less the padding above
		/// and below it, at the given side.
		/// </summary>
		public void AddHeaderLogo(Bitmap logo, ReportAlignment alignment)
		{
			int height = Math.Max(1, _Margins.Top - 2 * _Padding);
			int width = logo.Width * height / Math.Max(1, logo.Height);
			int contentWidth = _Section.Width - _Margins.Left - _Margins.Right;
			if (width > contentWidth)
			{
				height = height * contentWidth / width;
				width = contentWidth;
			}
			int left = _Margins.Left;
			if (alignment == ReportAlignment.Center)
			{
				left += (contentWidth - width) / 2;
			}
			else if (alignment == ReportAlignment.Right)
			{
				left += contentWidth - width;
			}
			StartChange();
			try
			{
				_Section.MasterPage.AddImage(Rect(left, _Padding, left + width, _Padding + height), GetImageData(logo));
			}
			finally
			{
				EndChange();
			}
		}

		/// <summary>
		/// Puts the program's logo at the right of the header.
		/// </summary>
		public void AddSymeLorLogo()
		{
			using (Stream stream = typeof(LayoutReport).Assembly.GetManifestResourceStream("SymeLor.GeoMarketing.Reporting.SymeLorLogo.png"))
			using (Bitmap logo = new Bitmap(stream))
			{
				AddHeaderLogo(logo, ReportAlignment.Right);
			}
		}

		/// <summary>
		/// Puts the footer text (user, date and time of creation) on the master page, in the
		/// bottom margin.
		/// </summary>
		public void AddFooter()
		{
			RgFont font = Settings.Footer;
			string text = ReportManager.StringTable.Get("ReportFooterText", System.Windows.Forms.SystemInformation.UserName, DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString());
			int width = _Section.Width - _Margins.Left - _Margins.Right;
			Size size = _Page.GetLayoutTextSize(text, font, width, _Page);
			int top = Bottom + _Padding;
			StartChange();
			try
			{
				_Section.MasterPage.AddText(Rect(_Margins.Left, top, _Margins.Left + width, Math.Min(_Section.Height, top + Math.Max(1, size.Height))), text, font, -1);
			}
			finally
			{
				EndChange();
			}
		}

		/// <summary>
		/// A cover page: the title a third down the page, the author, when given, and the date.
		/// </summary>
		private void AddTitlePage()
		{
			_Y = _Margins.Top + (Bottom - _Margins.Top) / 3;
			AddTextElement(_Title, Settings.Heading1, ReportAlignment.Left, -1);
			if (!string.IsNullOrEmpty(_Author) && _Author.Trim() != "")
			{
				AddTextElement(ReportManager.StringTable.Get("LayoutReportAuthor", _Author), Settings.Heading2, ReportAlignment.Left, -1);
			}
			AddTextElement(ReportManager.StringTable.Get("LayoutReportCreationDate", DateTime.Now.ToLongDateString()), Settings.Heading2, ReportAlignment.Left, -1);
			AddPageBreak();
		}

		#endregion

		#region Texts

		private TextElement AddTextElement(string text, RgFont font, ReportAlignment alignment, int headingLevel)
		{
			if (text == null)
			{
				text = "";
			}
			Size size = _Page.GetLayoutTextSize(text, font, GetAvailableWidth(), _Page);
			size.Height = Math.Max(1, size.Height);
			int width = Math.Min(Math.Max(1, size.Width), GetAvailableWidth());
			Reserve(size.Height);
			int left = GetLeft(width, alignment);
			StartChange();
			try
			{
				TextElement element = _Page.AddText(Rect(left, _Y, left + width, _Y + size.Height), text, font, headingLevel);
				Advance(size.Height);
				return element;
			}
			finally
			{
				EndChange();
			}
		}

		/// <summary>
		/// Heading of a part of the report; toc lists it in the table of contents on the first
		/// level.
		/// </summary>
		public void AddHeading(string text, ReportAlignment alignment, bool toc)
		{
			AddTextElement(text, Settings.Heading1, alignment, toc ? 0 : -1);
		}

		public void AddHeading1(string text, ReportAlignment alignment, bool toc)
		{
			AddTextElement(text, Settings.Heading2, alignment, toc ? 1 : -1);
		}

		public void AddHeading2(string text, ReportAlignment alignment, bool toc)
		{
			AddTextElement(text, Settings.Heading3, alignment, toc ? 2 : -1);
		}

		public void AddText(string text)
		{
			AddText(text, ReportAlignment.Left);
		}

		public void AddText(string text, ReportAlignment alignment)
		{
			AddTextElement(text, Settings.Default, alignment, -1);
		}

		#endregion

		#region Elements

		/// <summary>
		/// Adds a table of the given width; row 0 of content holds the titles, widths are the
		/// relative column widths and rightAligned, when given, marks the columns whose cells are
		/// aligned right. A table longer than the page runs on over the following pages of the
		/// section.
		/// </summary>
		public TableElement AddTable(int width, ReportAlignment alignment, string[,] content, float[] widths, bool[] rightAligned, bool repeatTitle, bool multiLineText)
		{
			width = Math.Min(width, GetAvailableWidth());
			Reserve(_Padding);
			int left = GetLeft(width, alignment);
			StartChange();
			try
			{
				// no statistics rows: their four labels (average, sum, maximum, minimum) stay empty
				TableElement table = _Page.AddTable(content, Rect(left, _Y, left + width, Bottom), widths, new string[4], repeatTitle, multiLineText);
				if (rightAligned != null)
				{
					RgCellFormat format = RgCellFormat.CreateDefault();
					format.Alignment = ContentAlignment.MiddleRight;
					format.FormatValid = CellFormat.UpdateFlags.Alignment;
					format.PensSet = new bool[6];
					for (int i = 0; i < rightAligned.Length && i < table.ColumnCount; i++)
					{
						if (rightAligned[i])
						{
							table.ApplyColumnCellFormat(format, i, i);
						}
					}
				}
				Advance(Math.Min(table.GetMinimalTableHeight(), GetAvailableHeight()));
				return table;
			}
			finally
			{
				EndChange();
			}
		}

		/// <summary>
		/// Adds a map of the given size with the contents (layers, extent) of the template map.
		/// </summary>
		public Map AddMap(Size size, Map template, ReportAlignment alignment)
		{
			int width = Math.Min(size.Width, GetAvailableWidth());
			Reserve(size.Height);
			int left = GetLeft(width, alignment);
			StartChange();
			try
			{
				Map map = _Page.AddMap(Rect(left, _Y, left + width, _Y + size.Height), new string[0]);
				template.CopyContentsTo(map);
				Advance(size.Height);
				return map;
			}
			finally
			{
				EndChange();
			}
		}

		public void AddBitmap(Bitmap bitmap)
		{
			AddBitmap(bitmap, ReportAlignment.Left);
		}

		/// <summary>
		/// Adds the bitmap in the size its pixels take at the report's bitmap resolution, made
		/// smaller to fit the available width and page height.
		/// </summary>
		public void AddBitmap(Bitmap bitmap, ReportAlignment alignment)
		{
			int dpi = Math.Max(1, Settings.BitmapsResolution);
			double width = bitmap.Width * 2540.0 / dpi;
			double height = bitmap.Height * 2540.0 / dpi;
			double scale = Math.Min(1.0, Math.Min(GetAvailableWidth() / width, (Bottom - _Margins.Top) / height));
			int w = (int)(width * scale);
			int h = (int)(height * scale);
			Reserve(h);
			int left = GetLeft(w, alignment);
			StartChange();
			try
			{
				_Page.AddImage(Rect(left, _Y, left + w, _Y + h), GetImageData(bitmap));
			}
			finally
			{
				EndChange();
			}
			Advance(h);
		}

		private static byte[] GetImageData(Image image)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				return stream.ToArray();
			}
		}

		#endregion

		#region Flow

		/// <summary>
		/// Splits the width into columns; widths are fractions of the available width, gap the
		/// space between two columns.
		/// </summary>
		public void CreateFlow(float[] widths, int gap)
		{
			int left = _Margins.Left;
			int width = _Section.Width - _Margins.Left - _Margins.Right - gap * (widths.Length - 1);
			_FlowLefts = new int[widths.Length];
			_FlowRights = new int[widths.Length];
			for (int i = 0; i < widths.Length; i++)
			{
				_FlowLefts[i] = left;
				_FlowRights[i] = left + (int)(width * widths[i]);
				left = _FlowRights[i] + gap;
			}
			_FlowColumn = 0;
			_FlowTop = _Y;
			_FlowBottom = _Y;
		}

		/// <summary>
		/// Continues in the next column of the flow, at the top of the flow.
		/// </summary>
		public void AddFlowBreak()
		{
			if (_FlowColumn < _FlowLefts.Length - 1)
			{
				_FlowColumn++;
				_Y = _FlowTop;
			}
		}

		/// <summary>
		/// Ends the flow; what follows goes below its longest column.
		/// </summary>
		public void CloseFlow()
		{
			_Y = Math.Max(_Y, _FlowBottom);
			_FlowLefts = null;
			_FlowRights = null;
		}

		#endregion

		#region Breaks

		/// <summary>
		/// Continues on a new page at the end of the current section.
		/// </summary>
		public void AddPageBreak()
		{
			StartChange();
			try
			{
				_Page = _Section.InsertPage(_Section.PageCount);
			}
			finally
			{
				EndChange();
			}
			_Y = _Margins.Top;
			_FlowTop = _Y;
			_FlowBottom = _Y;
		}

		/// <summary>
		/// Ends a part of the report: what follows starts on a new page after the last page of
		/// the section, so after the pages a table of the part runs over.
		/// </summary>
		public void AddSectionBreak()
		{
			AddPageBreak();
		}

		#endregion

		#region Finish

		/// <summary>
		/// Drops pages left empty and returns the layout.
		/// </summary>
		public SymeLor.GeoMarketing.Api.Layout FinishReport()
		{
			StartChange();
			try
			{
				foreach (Section section in _Layout.GetSections())
				{
					section.RemoveEmptyPages();
					// The table of contents was filled when the last table was placed: arranging
					// the section fills in the headings after it, and a second time numbers the
					// pages anew should the longer table of contents have pushed them on.
					section.Update();
					section.Update();
				}
			}
			finally
			{
				EndChange();
			}
			return _Layout;
		}

		/// <summary>
		/// Removes the layout built so far from the project.
		/// </summary>
		public void CancelReport()
		{
			// Closing discards a layout that was never saved; only a saved one is left to delete.
			_Application.Project.CloseResource(_Layout);
			if (!_Layout.IsDisposed)
				_Application.Project.DeleteResource(_Layout);
		}

		#endregion
	}
}
