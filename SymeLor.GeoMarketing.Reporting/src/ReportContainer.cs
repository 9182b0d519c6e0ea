/*
 * Builds a PDF report on the Infragistics report model and writes it to a file or stream. A caller
 * starts a section with CreateNewSection, which every later call that uses _CurrentSection needs,
 * and may then add a header and footer once per section. Each element method places its content in
 * the innermost open container: an open flow first, then an open group, otherwise the section
 * itself. AddTable makes a grid current for AddTableRow and AddEmptyRow until CloseTable. Sizes
 * come in as millimetres and are converted to points before they reach the report model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Data;

using Infragistics.Documents.Report;
using Infragistics.Documents.Report.Flow;
using Infragistics.Documents.Report.Grid;
using Infragistics.Documents.Report.Text;
using Infragistics.Documents.Graphics;
using Infragistics.Documents.Utils;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using Infragistics.Documents.Report.Section;

namespace SymeLor.GeoMarketing.Reporting
{
	/// <summary>
	/// Created only by ReportManager.CreateReport, which runs ReportFormat.Initialize before
	/// calling the internal constructor, so the ReportFormat styles are set up before any element
	/// here is formatted.
	/// </summary>
	public class ReportContainer : IDisposable
	{
		#region Members

		/// <summary>
		/// Owns every section added here; RenderReport publishes it and Dispose sets it to null.
		/// </summary>
		private Report _Report;

		/// <summary>
		/// Null until CreateNewSection runs; each later CreateNewSection replaces it, and elements
		/// already added stay in their own section.
		/// </summary>
		private ISection _CurrentSection;
		/// <summary>
		/// Kept so that AddSymeLorHeader can put the logo into the header that AddHeader has just
		/// created.
		/// </summary>
		private ISectionHeader _CurrentHeader;
		/// <summary>
		/// When set, the element methods add into this flow ahead of any group or the section; only
		/// CloseFlow and Dispose clear it.
		/// </summary>
		private IFlow _CurrentFlow;
		/// <summary>
		/// Set by AddHeader and reset by CreateNewSection, so each section gets at most one header.
		/// </summary>
		private bool _HeaderAdded;
		private IGroup _CurrentGroup;
		private bool _FooterAdded;

		/// <summary>
		/// Target of AddTableRow and AddEmptyRow; set by AddTable and cleared by CloseTable.
		/// </summary>
		private IGrid _CurrentGrid;
		/// <summary>
		/// Holds the caller's numeric array itself; its length decides how many cells AddTableRow
		/// writes per row.
		/// </summary>
		private bool[] _ColumnNumeric;

		#endregion      

		internal ReportContainer()
		{
			_Report = new Report();
		}

		/// <summary>
		/// Get width of writable area of current section.
		/// </summary>
		/// <returns></returns>
		public float GetSectionWidth()
		{
			// The page width in points minus the left and right margins and paddings. For example,
			// 595 points less margins of 20 + 20 and paddings of 10 + 10 leaves 535 points, which
			// is then converted to millimetres.
			float horizontalMargins = _CurrentSection.PageMargins.Left + _CurrentSection.PageMargins.Right + _CurrentSection.PagePaddings.Left + _CurrentSection.PagePaddings.Right;
			return (float)UnitConverter.PointToMm(_CurrentSection.PageSize.Width - horizontalMargins);
		}

		/// <summary>
		/// Create new section in the report.
		/// </summary>
		/// <param name="width">Width in mm.</param>
		/// <param name="height">Height in mm.</param>
		public void CreateNewSection(float width, float height)
		{
			// The new section is appended after any earlier ones, and its page size is converted
			// from millimetres to points.
			_CurrentSection = _Report.AddSection();
			_CurrentSection.PageSize = new PageSize((float)UnitConverter.MmToPoint(width), (float)UnitConverter.MmToPoint(height));
			// format section
			ReportFormat.FormatSection(_CurrentSection);

			// Only the header and footer flags are reset here; an open flow, group or grid still
			// refers to the previous section.
			_HeaderAdded = false;
			_FooterAdded = false;
		}

		public void SetSectionMargins(float[] margins)
		{
			// Each of the four millimetre values is converted to points and passed in the order
			// the Margins constructor takes them. The array needs at least four entries, or an
			// IndexOutOfRangeException is thrown.
			_CurrentSection.PageMargins = new Margins((float)UnitConverter.MmToPoint(margins[0]), (float)UnitConverter.MmToPoint(margins[1]), (float)UnitConverter.MmToPoint(margins[2]), (float)UnitConverter.MmToPoint(margins[3]));
		}

		public void SetSectionPaddings(float[] paddings)
		{
			_CurrentSection.PagePaddings = new Paddings((float)UnitConverter.MmToPoint(paddings[0]), (float)UnitConverter.MmToPoint(paddings[1]), (float)UnitConverter.MmToPoint(paddings[2]), (float)UnitConverter.MmToPoint(paddings[3]));
		}

		/// <summary>
		/// Add header to current section.
		/// </summary>
		/// <param name="headerText"></param>
		public void AddHeader(string headerText)
		{
			// A second call on the same section returns silently, so its text is ignored.
			if (_HeaderAdded) { return; } // header already set for this page

			// The header is 20 mm high and holds one line of text that is 10 mm high, spans the
			// full width and is aligned left and vertically centred.
			ISectionHeader header = _CurrentHeader = _CurrentSection.AddHeader();
			header.Height = (float)UnitConverter.MmToPoint(20);
			header.Repeat = true;

			IText grosshandel = header.AddText(0, 0);
			grosshandel.Alignment = new TextAlignment(Alignment.Left, Alignment.Middle);
			ReportFormat.FormatHeading1(grosshandel);
			grosshandel.Height = new FixedHeight((float)UnitConverter.MmToPoint(10));
			grosshandel.Width = new RelativeWidth(100f);
			grosshandel.AddContent(headerText);

			_HeaderAdded = true;
		}

		/// <summary>
		/// Add the program's header to current section: the header text of AddHeader, with the
		/// logo, when given, 10 mm high at the right end of the header.
		/// </summary>
		/// <param name="headerText"></param>
		/// <param name="logo">Logo image or null for none.</param>
		public void AddSymeLorHeader(string headerText, System.Drawing.Image logo)
		{
			// The check must come before AddHeader; otherwise a second call would skip the text
			// but still put another logo into the existing header.
			if (_HeaderAdded) { return; } // header already set for this page

			AddHeader(headerText);
			if (logo != null)
			{
				Infragistics.Documents.Graphics.Image infraImage = new Infragistics.Documents.Graphics.Image(logo);
				infraImage.Preferences.Compressor = ImageCompressors.Flate;
				float logoHeight = (float)UnitConverter.MmToPoint(10);
				// Keeps the logo's aspect ratio at the fixed height. A 300 × 100 pixel logo, for
				// example, gets three times the 10 mm height as its width.
				float logoWidth = logoHeight * logo.Width / logo.Height;
				// The logo's x position is the writable width, converted back to points, minus the
				// logo width, so its right edge meets the right end of the writable area.
				IImage headerImage = _CurrentHeader.AddImage(infraImage, (float)UnitConverter.MmToPoint(GetSectionWidth()) - logoWidth, 0);
				headerImage.KeepRatio = true;
				headerImage.Height = new FixedHeight(logoHeight);
				headerImage.Width = new FixedWidth(logoWidth);
			}
		}

		/// <summary>
		/// Add footer to current section.
		/// </summary>
		public void AddFooter()
		{
			// Like the header, only one footer is added per section until CreateNewSection resets
			// the flag.
			if (_FooterAdded) { return; } // footer already added

			ISectionFooter footer = _CurrentSection.AddFooter();
			footer.Height = (float)UnitConverter.MmToPoint(9);
			footer.Repeat = true;

			IText text = footer.AddText(0, 0);
			text.Alignment = new TextAlignment(Alignment.Left, Alignment.Bottom);
			ReportFormat.FormatFooter(text);
			text.Height = new FixedHeight((float)UnitConverter.MmToPoint(20));
			text.Width = new RelativeWidth(100f);
			// The localized footer text gets three format arguments: the Windows user name, the
			// current short date and the current short time at the moment the footer is built.
			text.AddContent(ReportManager.StringTable.Get("ReportFooterText", SystemInformation.UserName, DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString()));

			PageNumbering pageNumbering = new PageNumbering();
			// The page number uses the footer text's style, is aligned right and is shifted by
			// fixed millimetre offsets; it is attached to the section, so each section that gets a
			// footer sets its own numbering.
			pageNumbering.Style = text.Style;
			pageNumbering.Template = ReportManager.StringTable.Get("ReportPageNumberTemplate");
			pageNumbering.Alignment = PageNumberAlignment.Right;
			pageNumbering.Continue = true;
			pageNumbering.SkipFirst = false;
			pageNumbering.OffsetX = (float)UnitConverter.MmToPoint(-6.0);
			pageNumbering.OffsetY = (float)UnitConverter.MmToPoint(-10.25);
			_CurrentSection.PageNumbering = pageNumbering;

			_FooterAdded = true;
		}

		#region Element creating methods
		public void AddGap(float height)
		{
			// The gap height is given in millimetres and goes to the open flow, then the open
			// group, then the section.
			IGap gap;
			if (_CurrentFlow != null)
			{
				gap = _CurrentFlow.AddGap();
			}
			else if (_CurrentGroup != null)
			{
				gap = _CurrentGroup.AddGap();
			}
			else
			{
				gap = _CurrentSection.AddGap();
			}
			gap.Height = new FixedHeight((float)UnitConverter.MmToPoint(height));
		}

		/// <summary>
		/// Add heading style 1 to current section.
		/// </summary>
		/// <param name="headingtext"></param>
		public void AddHeading1(string headingtext)
		{
			// TOCLevel 1 lists this heading at the top level of any table of contents added by
			// AddTOC; AddHeading2 to AddHeading5 differ only in style and level.
			IText text;
			if (_CurrentFlow != null)
			{
				text = _CurrentFlow.AddText();
			}
			else if (_CurrentGroup != null)
			{
				text = _CurrentGroup.AddText();
			}
			else
			{
				text = _CurrentSection.AddText();
			}
			ReportFormat.FormatHeading1(text);
			text.TOCLevel = 1;
			text.AddContent(headingtext);
		}

		/// <summary>
		/// Add heading style 2 to current section.
		/// </summary>
		/// <param name="headingtext"></param>
		public void AddHeading2(string headingtext)
		{
			IText text;
			if (_CurrentFlow != null)
			{
				text = _CurrentFlow.AddText();
			}
			else if (_CurrentGroup != null)
			{
				text = _CurrentGroup.AddText();
			}
			else
			{
				text = _CurrentSection.AddText();
			}
			ReportFormat.FormatHeading2(text);
			text.TOCLevel = 2;
			text.AddContent(headingtext);
		}

		/// <summary>
		/// Add heading style 3 to current section.
		/// </summary>
		/// <param name="headingtext"></param>
		public void AddHeading3(string headingtext)
		{
			IText text;
			if (_CurrentFlow != null)
			{
				text = _CurrentFlow.AddText();
			}
			else if (_CurrentGroup != null)
			{
				text = _CurrentGroup.AddText();
			}
			else
			{
				text = _CurrentSection.AddText();
			}
			ReportFormat.FormatHeading3(text);
			text.TOCLevel = 3;
			text.AddContent(headingtext);
		}

		/// <summary>
		/// Add heading style 4 to current section.
		/// </summary>
		/// <param name="headingtext"></param>
		public void AddHeading4(string headingtext)
		{
			IText text;
			if (_CurrentFlow != null)
			{
				text = _CurrentFlow.AddText();
			}
			else if (_CurrentGroup != null)
			{
				text = _CurrentGroup.AddText();
			}
			else
			{
				text = _CurrentSection.AddText();
			}
			ReportFormat.FormatHeading4(text);
			text.TOCLevel = 4;
			text.AddContent(headingtext);
		}

		/// <summary>
		/// Add heading style 5 to current section.
		/// </summary>
		/// <param name="headingtext"></param>
		public void AddHeading5(string headingtext)
		{
			IText text;
			if (_CurrentFlow != null)
			{
				text = _CurrentFlow.AddText();
			}
			else if (_CurrentGroup != null)
			{
				text = _CurrentGroup.AddText();
			}
			else
			{
				text = _CurrentSection.AddText();
			}
			ReportFormat.FormatHeading5(text);
			text.TOCLevel = 5;
			text.AddContent(headingtext);
		}

		/// <summary>
		/// Add default text.
		/// </summary>
		/// <param name="defaulttext"></param>
		public void AddText(string defaulttext)
		{
			// Plain text carries no TOCLevel, so it never appears in the table of contents;
			// AddCaption behaves the same way.
			IText text;
			if (_CurrentFlow != null)
			{
				text = _CurrentFlow.AddText();
			}
			else if (_CurrentGroup != null)
			{
				text = _CurrentGroup.AddText();
			}
			else
			{
				text = _CurrentSection.AddText();
			}
			ReportFormat.FormatDefault(text);
			text.AddContent(defaulttext);
		}

		/// <summary>
		/// Add caption text.
		/// </summary>
		/// <param name="defaulttext"></param>
		public void AddCaption(string defaulttext)
		{
			IText text;
			if (_CurrentFlow != null)
			{
				text = _CurrentFlow.AddText();
			}
			else if (_CurrentGroup != null)
			{
				text = _CurrentGroup.AddText();
			}
			else
			{
				text = _CurrentSection.AddText();
			}
			ReportFormat.FormatCaption(text);
			text.AddContent(defaulttext);
		}

		/// <summary>
		/// Add a table of contents to current section: the headings (AddHeading1 to AddHeading5)
		/// of the whole report with their page numbers.
		/// </summary>
		public void AddTOC()
		{
			// Always added at section level, even while a flow or group is open.
			_CurrentSection.AddTOC();
		}

		/// <summary>
		/// Add pagebreak at end of current section.
		/// </summary>
		public void AddPageBreak()
		{
			// Page breaks are added only at section level, so any open flow or group must be
			// closed first; otherwise an exception is thrown.
			if (_CurrentFlow == null && _CurrentGroup == null)
			{
				_CurrentSection.AddPageBreak();
			}
			else
			{
				throw new Exception("Flow of Group is active, call CloseFlow() or CloseGroup() first.");
			}
		}

		/// <summary>
		/// Add full page image.
		/// </summary>
		/// <param name="image"></param>
		public void AddFullPageImage(System.Drawing.Image image)
		{
			// Always added directly to the section and sized to the whole page, margins included,
			// while an open flow or group is ignored.
			Infragistics.Documents.Graphics.Image infraImage = new Infragistics.Documents.Graphics.Image(image);
			infraImage.Preferences.Compressor = ImageCompressors.Flate;

			IImage reportImage = _CurrentSection.AddImage(infraImage);
			reportImage.KeepRatio = true;
			reportImage.Height = new FixedHeight(_CurrentSection.PageSize.Height);
			reportImage.Width = new FixedWidth(_CurrentSection.PageSize.Width);
		}

		/// <summary>
		/// Add image with source dpi.
		/// </summary>
		/// <param name="bitmap"></param>
		/// <param name="dpi"></param>
		/// <param name="caption"></param>
		public void AddBitmap(System.Drawing.Bitmap bitmap, int dpi, string caption)
		{
			Infragistics.Documents.Graphics.Image infraImage = new Infragistics.Documents.Graphics.Image(bitmap);
			infraImage.Preferences.Compressor = ImageCompressors.Flate;

			// The image and its caption go into their own group, and KeepSolid holds that group
			// together as one block.
			IGroup imageGroup;
			if (_CurrentFlow != null)
			{
				imageGroup = _CurrentFlow.AddGroup();
			}
			else if (_CurrentGroup != null)
			{
				imageGroup = _CurrentGroup.AddGroup();
				// Inside an open group, the nested group takes over that group's alignment; the
				// path-based overload does not copy it.
				imageGroup.Alignment = _CurrentGroup.Alignment;
			}
			else
			{
				imageGroup = _CurrentSection.AddGroup();
			}

			imageGroup.KeepSolid = true;

			IImage reportImage = imageGroup.AddImage(infraImage);
			// The printed size follows from the pixel count and dpi, so the same bitmap at twice
			// the dpi prints at half the width and height.
			double MMWidth = UnitConverter.PixelToMm(bitmap.Width, dpi);
			double MMHeight = UnitConverter.PixelToMm(bitmap.Height, dpi);
			reportImage.Width = new FixedWidth((float)UnitConverter.MmToPoint(MMWidth));
			reportImage.Height = new FixedHeight((float)UnitConverter.MmToPoint(MMHeight));

			// A null or empty caption adds no caption text.
			if (caption != null && caption != "" && caption != string.Empty)
			{
				IText text = imageGroup.AddText();
				ReportFormat.FormatCaption(text);
				text.AddContent(caption);
			}
		}

		/// <summary>
		/// Add image from path with source dpi.
		/// </summary>
		/// <param name="bitmapPath">Path to bitmap represented by image</param>
		/// <param name="pixelSize">Width and height of image in pixels</param>
		/// <param name="dpi"></param>
		/// <param name="caption"></param>
		public void AddBitmap(string bitmapPath, System.Drawing.Size pixelSize, int dpi, string caption)
		{
			// Loads the image from a file path; pixelSize must give the image's pixel dimensions,
			// because the printed size is computed from them and not from the file.
			Infragistics.Documents.Graphics.Image infraImage = new Infragistics.Documents.Graphics.Image(bitmapPath);
			infraImage.Preferences.Compressor = ImageCompressors.Flate;
			
			IGroup imageGroup;
			if (_CurrentFlow != null)
			{
				imageGroup = _CurrentFlow.AddGroup();
			}
			else if (_CurrentGroup != null)
			{
				imageGroup = _CurrentGroup.AddGroup();
			}
			else
			{
				imageGroup = _CurrentSection.AddGroup();
			}

			imageGroup.KeepSolid = true;

			IImage reportImage = imageGroup.AddImage(infraImage);
			double MMWidth = UnitConverter.PixelToMm(pixelSize.Width, dpi);
			double MMHeight = UnitConverter.PixelToMm(pixelSize.Height, dpi);
			reportImage.Width = new FixedWidth((float)UnitConverter.MmToPoint(MMWidth));
			reportImage.Height = new FixedHeight((float)UnitConverter.MmToPoint(MMHeight));

			// Unlike the bitmap overload, an empty string still adds a caption line, and it uses
			// the default format instead of the caption format.
			if (caption != null)
			{
				IText text = imageGroup.AddText();
				ReportFormat.FormatDefault(text);
				text.AddContent(caption);
			}
		}

		/// <summary>
		/// Add a table.
		/// </summary>
		/// <param name="columns"></param>
		/// <param name="numeric"></param>
		/// <param name="colors"></param>
		/// <param name="width"></param>
		public void AddTable(string[] columns, bool[] numeric, System.Drawing.Color[] colors, float width)
		{
			// Fills every column width with -1, which InsertColumns turns into an automatic width.
			float[] columnWidths = new float[columns.Length];
			for (int i = 0; i < columnWidths.Length; i++)
			{
				columnWidths[i] = -1f;
			}
			AddTable(columns, numeric, colors, width, columnWidths);
		}

		/// <summary>
		/// Add a table.
		/// </summary>
		/// <param name="columns"></param>
		/// <param name="numeric"></param>
		/// <param name="colors"></param>
		/// <param name="width"></param>
		public void AddTable(string[] columns, bool[] numeric, System.Drawing.Color[] colors, float width, float[] columnWidths)
		{
			AddTable(columns, numeric, colors, width, columnWidths, false);
		}

		/// <summary>
		/// Add a table.
		/// </summary>
		/// <param name="columns"></param>
		/// <param name="numeric"></param>
		/// <param name="colors"></param>
		/// <param name="width"></param>
		public void AddTable(string[] columns, bool[] numeric, System.Drawing.Color[] colors, float width, float[] columnWidths, bool keepSolid)
		{
			// numeric, and colors when given, need at least columns.Length entries, because the
			// header loop indexes them per column.
			_ColumnNumeric = numeric;
			if (_CurrentFlow != null)
			{
				_CurrentGrid = _CurrentFlow.AddGrid();
			}
			else if (_CurrentGroup != null)
			{
				_CurrentGrid = _CurrentGroup.AddGrid();
			}
			else
			{
				_CurrentGrid = _CurrentSection.AddGrid();
			}

			ReportFormat.FormatGrid(_CurrentGrid);
			// A width of -1 lets the grid size itself; any other value is a relative width, where
			// 100 is the full width as in the header text.
			if (width == -1)
			{
				_CurrentGrid.Width = AutoWidth.Instance;
			}
			else
			{
				_CurrentGrid.Width = new RelativeWidth(width);
			}

			// Insert the columns to the grid
			InsertColumns(columns, columnWidths);

			_CurrentGrid.KeepSolid = keepSolid;
			_CurrentGrid.Stretch = false;
			IGridHeader gridHeader = _CurrentGrid.Header;
			// Sets the header row to repeat.
			gridHeader.Repeat = true;

			IGridCell headerCell;
			IText text;
			for (int i = 0; i < columns.Length; i++)
			{
				headerCell = gridHeader.AddCell();
				ReportFormat.FormatGridCell(headerCell, true, numeric[i]);
				if (colors != null)
				{
					headerCell.Background = new Background(new Infragistics.Documents.Graphics.Color(colors[i]));
				}
				text = headerCell.AddText();
				ReportFormat.FormatGridHeader(text, numeric[i]);
				text.AddContent(columns[i]);
			}
		}

		/// <summary>
		/// Add a table.
		/// </summary>
		/// <param name="columnNames"></param>
		/// <param name="data"></param>
		/// <param name="fixedColumns"></param>
		/// <param name="firstColumnIsHeader"></param>
		/// <param name="numeric"></param>
		/// <param name="colors"></param>
		/// <param name="width"></param>
		public void AddTable(string[] columnNames, DataTable data, int fixedColumns, bool firstColumnIsHeader, bool[] numeric, System.Drawing.Color[] colors, float width, bool keepSolid)
		{
			// isn't working in flows, sorry.
			if (_CurrentFlow != null)
			{
				return;
			}

			ReportSettings settings = ReportManager.Instance.RegioApplication.Settings.GetReportSettings();

			float sectionwidth = GetSectionWidth();
			// The section width in millimetres becomes points and is scaled by width as a
			// percentage. For example, 180 mm at width 50 gives the point value of 90 mm.
			float tablewidth = Converter.MillimetersToPoints(sectionwidth);
			tablewidth = tablewidth * (width / 100.0f);

			float[] splitColumnWidths = null;
			float[] columnWidths = MeasureColumns(columnNames, data, firstColumnIsHeader, out splitColumnWidths);

			float[] widthLeftList = new float[columnWidths.Length];
			for (int i = 0; i < columnWidths.Length; i++)
			{
				widthLeftList[i] = columnWidths[i] - splitColumnWidths[i];
			}

			// -1 marks the first pass. Each pass builds one container that starts with the fixed
			// columns and takes further columns while AddColumn accepts them. With six columns and
			// fixedColumns 1, for example, the parts might hold columns 0,1,2 and then 0,3,4,5.
			int splitStart = -1;
			List<TableContainer> tableContainerList = new List<TableContainer>();
			// Add container until no more columns left
			while (splitStart < columnWidths.Length)
			{
				// new container
				TableContainer currentContainer = new TableContainer(tablewidth);
				// fixed columns
				bool success = true;
				for (int column = 0; column < fixedColumns; column++)
				{
					success &= currentContainer.AddColumn(column, numeric[column], columnWidths[column], splitColumnWidths[column]);
				}
				// If the fixed columns alone do not fit, no part of the table is added.
				if (!success) { return; }

				if (splitStart == -1)
				{
					splitStart = fixedColumns;
				}
				while (splitStart < columnWidths.Length && currentContainer.AddColumn(splitStart, numeric[splitStart], columnWidths[splitStart], splitColumnWidths[splitStart]))
				{
					splitStart++;
				}

				tableContainerList.Add(currentContainer);
			}

			for (int i = 0; i < tableContainerList.Count; i++)
			{
				TableContainer tableContainer = tableContainerList[i];
				// Each part gets this container and the full names and data; a 5 mm gap separates
				// neighbouring parts, with none after the last.
				tableContainer.Create(this, columnNames, data, colors, width, firstColumnIsHeader);
				if (i < tableContainerList.Count - 1)
				{
					AddGap(5f);
				}
			}
		}

		/// <summary>
		/// Calculates the required widths of the given columns and returns them.
		/// </summary>
		/// <param name="columnNames"></param>
		/// <param name="data"></param>
		/// <param name="firstColumnIsHeader"></param>
		/// <returns></returns>
		private float[] MeasureColumns(string[] columnNames, DataTable data, bool firstColumnIsHeader, out float[] splitColumnWidths)
		{
			// All arrays are sized by the data's column count, so columnNames may not have more
			// entries than the data has columns.
			float[] columnwidths = new float[data.Columns.Count];
			float[] secondToMaxWidths = new float[data.Columns.Count];
			float[] oldWidths = new float[data.Columns.Count];
			splitColumnWidths = new float[data.Columns.Count];

			for (int i = 0; i < secondToMaxWidths.Length; i++)
			{
				columnwidths[i] = 0f;
				secondToMaxWidths[i] = 0f;
				oldWidths[i] = 0f;
				splitColumnWidths[i] = 0f;
			}

			ReportSettings settings = ReportManager.Instance.RegioApplication.Settings.GetReportSettings();

			// Two grid cell padding values are summed, converted to points and doubled, then added
			// to every measured string width.
			float paddings = (float)UnitConverter.MmToPoint(settings.GridCellPaddings[0] + settings.GridCellPaddings[1]) * 2;

			// A throwaway report exists only so that its canvas can measure string widths in the
			// report fonts; nothing from it is published.
			Report report = new Report();
			ICanvas canvas = report.AddSection().AddCanvas();
			canvas.Font = new Infragistics.Documents.Graphics.Font(settings.GridHeader.ToFont());
			for (int i = 0; i < columnNames.Length; i++)
			{
				// Each column starts at the width of its header text in the grid header font.
				columnwidths[i] = canvas.GetStringWidth(columnNames[i]) + paddings;
				oldWidths[i] = columnwidths[i];
			}

			for (int i = 0; i < data.Columns.Count; i++)
			{
				
				// The first column is measured in the header font when it serves as row headers,
				// and every other column in the grid cell font.
				if (firstColumnIsHeader && i == 0)
				{
					canvas.Font = new Infragistics.Documents.Graphics.Font(settings.GridHeader.ToFont());
				}
				else
				{
					canvas.Font = new Infragistics.Documents.Graphics.Font(settings.GridCell.ToFont());
				}

				for (int j = 0; j < data.Rows.Count; j++)
				{
					float stringwidth = canvas.GetStringWidth(data.Rows[j][i].ToString()) + paddings;
					// Tracks the widest and second-widest width per column. With a header of 50
					// and cells of 40, 70 and 55, the second-widest goes from 40 to 50 and then to
					// 55, and the widest ends at 70.
					if (stringwidth > columnwidths[i])
					{
						secondToMaxWidths[i] = columnwidths[i];
						columnwidths[i] = stringwidth;
					}
					else if (stringwidth > secondToMaxWidths[i])
					{
						secondToMaxWidths[i] = stringwidth;
					}
				}
			}
			report = null;

			for (int i = 0; i < oldWidths.Length; i++)
			{
				if (firstColumnIsHeader && i == 0)
				{
					canvas.Font = new Infragistics.Documents.Graphics.Font(settings.GridHeader.ToFont());
				}
				else
				{
					canvas.Font = new Infragistics.Documents.Graphics.Font(settings.GridCell.ToFont());
				}

				// When no cell is wider than the header, secondToMaxWidths holds the widest cell,
				// and the code tries to narrow the column by wrapping the header at one space. If
				// a cell is wider, the split width equals the full width.
				if (oldWidths[i] == columnwidths[i])
				{
					splitColumnWidths[i] = columnwidths[i];
					// If header and widest cell are equal, no split is tried and the split width
					// stays the full width.
					if (oldWidths[i] > secondToMaxWidths[i])
					{
						splitColumnWidths[i] = oldWidths[i];
						string headtext = columnNames[i];
						int space = 1;
						while (space > 0)
						{
							// Each pass finds the next space after the last one, with the search
							// starting at index 2. For "Total sales value", the halves tried are
							// "Total" / "sales value" and "Total sales" / "value".
							space = space + 1 < headtext.Length ? headtext.IndexOf(' ', space+1) : -1;
							if (space > 0)
							{
								string firsthalf = "";
								string secondhalf = "";
								firsthalf = headtext.Substring(0, space);
								if (space + 1 < headtext.Length)
								{
									secondhalf = headtext.Substring(space + 1);
								}
								float firstwidth = canvas.GetStringWidth(firsthalf) + paddings;
								float secondwidth = canvas.GetStringWidth(secondhalf) + paddings;
								float halfwidth = Math.Max(firstwidth, secondwidth);
								// The narrowest larger half is kept, but never below the widest
								// cell, so wrapping the header never squeezes the data.
								if (halfwidth < splitColumnWidths[i])
								{
									splitColumnWidths[i] = Math.Max(secondToMaxWidths[i], halfwidth);
								}
							}
						}
					}
				}
				else
				{
					splitColumnWidths[i] = columnwidths[i];
				}
 
			}

      // The full widths are returned, while splitColumnWidths carries the narrower widths
      // reachable by wrapping the header.
      return columnwidths;
		}

		public void AddTableRow(string[] values, System.Drawing.Color[] colors, bool firstColumnIsHeader)
		{
			// Needs a grid from AddTable; values, and colors when given, need at least as many
			// entries as the grid has columns, and null values become empty text.
			IGridRow row = _CurrentGrid.AddRow();
			row.Margins = new VerticalMargins(1, 0);
			IGridCell cell;
			IText text;

			for (int i = 0; i < _ColumnNumeric.Length; i++)
			{
				cell = row.AddCell();
				ReportFormat.FormatGridCell(cell, false, _ColumnNumeric[i]);
				text = cell.AddText();
				// Numeric columns are aligned right and all others left, for both the cell and its
				// text format.
				if (_ColumnNumeric[i])
				{
					cell.Alignment = Infragistics.Documents.Report.ContentAlignment.Right;
				}
				else
				{
					cell.Alignment = Infragistics.Documents.Report.ContentAlignment.Left;
				}
				// When firstColumnIsHeader is set, the first cell of every row uses the header
				// text style.
				if (i == 0 && firstColumnIsHeader == true)
				{
					ReportFormat.FormatGridHeader(text, _ColumnNumeric[i]);
				}
				else
				{
					ReportFormat.FormatGridCell(text, _ColumnNumeric[i]);
				}
				if (colors != null)
				{
					cell.Background = new Background(new Infragistics.Documents.Graphics.Color(colors[i]));
				}
				if (values[i] == null)
				{
					text.AddContent("");
				}
				else
				{
					text.AddContent(values[i]);
				}
			}
		}

		public void AddEmptyRow(int colspan)
		{
			IGridRow row = _CurrentGrid.AddRow();
			IGridCell cell = row.AddCell();
			// A single cell spanning colspan columns and 1 mm high, holding only spaces.
			cell.ColSpan = colspan;
			cell.Height = new FixedHeight((float)UnitConverter.MmToPoint(1));
			IText text = cell.AddText();
			text.AddContent("   ");
		}

		public void CloseTable()
		{
			// The grid stays in the report; only the references are cleared, so later rows cannot
			// be added to it.
			_ColumnNumeric = null;
			_CurrentGrid = null;
		}

		/// <summary>
		/// Create a flow with the given column widths.
		/// </summary>
		/// <param name="widths">column widths (5, 25, 25, 10, 10, 25)</param>
		public void CreateFlow(float[] widths)
		{
			// The flow goes into the open group, or else into the section. A second CreateFlow
			// replaces _CurrentFlow instead of nesting, so flows cannot nest.
			if (_CurrentGroup != null)
			{
				_CurrentFlow = _CurrentGroup.AddFlow();
			}
			else
			{
				_CurrentFlow = _CurrentSection.AddFlow();
			}

			IFlowColumn column;
			for (int i = 0; i < widths.Length; i++)
			{
				column = _CurrentFlow.AddColumn();
				column.Width = new RelativeWidth(widths[i]);
				// Each inner column edge gets a 10-point margin, given in points and not
				// millimetres. Two columns of 50 and 50, for example, end up 20 points apart.
				if(i < widths.Length-1)
				{
					column.Margins.Right = 10f;
				}
				if(i > 0)
				{
					column.Margins.Left = 10f;
				}
			}
		}

		public void AddFlowBreak()
		{
			// Continues the flow in its next column; needs an open flow.
			_CurrentFlow.AddColumnBreak();
		}

		/// <summary>
		/// Close latest created flow.
		/// </summary>
		public void CloseFlow()
		{
			// The flow stays in the report, and later elements go to the open group or the section
			// again.
			_CurrentFlow = null;
		}
		#endregion

		#region Group

		public void CreateGroup()
		{
			CreateGroup(System.Windows.Forms.HorizontalAlignment.Left);
		}

		public void CreateGroup(System.Windows.Forms.HorizontalAlignment alignment)
		{
			CreateGroup(alignment, true);
		}

		public void CreateGroup(System.Windows.Forms.HorizontalAlignment alignment, bool solid)
		{
			// Groups are always added to the section, so they never nest; opening another group
			// replaces _CurrentGroup.
			if (_CurrentFlow != null)
			{
				throw new Exception("Flow active. Close Flow first!");
			}

			_CurrentGroup = _CurrentSection.AddGroup();
			
			// Any alignment other than Right or Center becomes Left; the shorter overloads default
			// to Left and a solid group.
			if(alignment == System.Windows.Forms.HorizontalAlignment.Right)
			{
				_CurrentGroup.Alignment = Infragistics.Documents.Report.ContentAlignment.Right;
			}
			else if(alignment == System.Windows.Forms.HorizontalAlignment.Center)
			{
				_CurrentGroup.Alignment = Infragistics.Documents.Report.ContentAlignment.Center;
			}
			else
			{
				_CurrentGroup.Alignment = Infragistics.Documents.Report.ContentAlignment.Left;
			}

			_CurrentGroup.KeepSolid = solid;
		}

		public void CloseGroup()
		{
			_CurrentGroup = null;
		}

		#endregion

		#region Report processing methods
		/// <summary>
		/// Finishes the report and writes it to the specified stream.
		/// </summary>
		public void RenderReport(System.IO.Stream stream)
		{
			// The report is written as PDF; the caller keeps ownership of the stream.
			_Report.Publish(stream, FileFormat.PDF);
		}

		/// <summary>
		/// Finishes the report and writes it to the specified file.
		/// </summary>
		public void RenderReport(string fileName)
		{
			_Report.Publish(fileName, FileFormat.PDF);
		}
		#endregion

		/// <summary>
		/// Releases the report and the elements still open on it; the container is not used
		/// afterwards.
		/// </summary>
		public void Dispose()
		{
			// Only drops references; every later call that needs the section or the report then
			// fails.
			CloseTable();
			CloseFlow();
			CloseGroup();
			_CurrentHeader = null;
			_CurrentSection = null;
			_Report = null;
		}

		private void InsertColumns(string[] columns, float[] columnWidths)
		{
			// A width of -1 gives an automatic column width and any other value a relative width;
			// columnWidths needs at least columns.Length entries.
			for (int i = 0; i < columns.Length; i++)
			{
				IGridColumn column = _CurrentGrid.AddColumn();
				if (columnWidths[i] == -1)
				{
					column.Width = AutoWidth.Instance;
				}
				else
				{
					column.Width = new RelativeWidth(columnWidths[i]);
				}
			}
		}
	}
}
