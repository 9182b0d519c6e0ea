/*
 * Defines the option sets for a PDF report's layout (font family, alignment, line style, page
 * orientation and size, language) and a value type holding one complete style: page setup, section
 * footer, captions, table borders and cell text. CreateDefault fills every field with a starting
 * style, while a struct built with new leaves strings and fonts null and colors at Color.Empty.
 * Because the struct is copied on assignment but Font is a class, copies of one settings value
 * share the same Font objects.
 */
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.DistrictApi.ReportWizard
{
	internal enum ReportFontName
	{
		TimesNewRoman,
		Arial,
		MicrosoftSansSerif,
		Verdana
	};

	internal enum Alignment
	{
		Left,
		Center,
		Right
	}

	internal enum ReportLineStyle
	{
		DashStyle,
		SolidStyle
	}

	internal enum ReportPageOrientation
	{
		Portrait,
		Landscape
	}

	internal enum ReportPageSize
	{
		ISO_DIN_A4,
		ISO_DIN_A3
	}

	internal enum ReportLanguage
	{
		German,
		English
	}

	internal struct PdfExportSettings
	{
		// Style Name.
		public string StyleName;

		// Report Language.
		public ReportLanguage PageLanguage;

		// Format and Orientation.
		public ReportPageSize PageSize;
		public ReportPageOrientation PageOrientation;

		// Section Header.
		public bool SectionHeaderRepeat;

		// Section Footer.
		public Color SectionFooterBackgroundColor;
		public Color SectionFooterForegroundColor;
		public string SectionFooterText;
		public bool SectionFooterRepeat;
		public Font SectionFooterFont;

		// Page numbering.
		public bool PageNumbering;

		// Creation info.
		public bool CreationInfo;

		// Main Caption.
		public Font MainCaptionFont;
		public Color MainCaptionColor;
		public Alignment MainCaptionAlignment;

		// Segment caption.
		public Font SegmentCaptionFont;
		public Color SegmentCaptionColor;
		public Alignment SegmentCaptionAlignment;
		public bool SegmentHeaderRepeat;

		// Table colors.
		public Color CellBackgroundColor;
		public Color CellBorderColor;
		public Color TableBorderColor;

		// Table line styles.
		public ReportLineStyle TableBorderLineStyle;
		/// <summary>
		/// Border widths are plain integers, and CreateDefault sets both to 1.
		/// </summary>
		public int TableBorderWidth;
		public int CellBorderWidth;
		public ReportLineStyle CellBorderLineStyle;
		
		// Table header
		public Color TableHeaderTextColor;
		public Font TableHeaderFont;
		public Alignment TableHeaderAlignment;
		public bool TableHeaderRepeat;

		// Cell
		public Color CellTextColor;
		public Font CellFont;

		/// <summary>
		/// Returns only the style name, so two settings with different values but the same name
		/// print alike, and a struct made with new prints null.
		/// </summary>
		public override string ToString()
		{
			return StyleName;
		}

		/// <summary>
		/// Each call builds a fresh value and allocates five new Font objects, so the result shares
		/// no fonts with earlier defaults.
		/// </summary>
		public static PdfExportSettings CreateDefault()
		{
			// Set the default values.
			PdfExportSettings setting = new PdfExportSettings();
			setting.StyleName = "Default";
			setting.PageLanguage = ReportLanguage.German;
			setting.PageSize = ReportPageSize.ISO_DIN_A4;
			setting.PageOrientation = ReportPageOrientation.Portrait;

			// Section footer.
			setting.SectionFooterBackgroundColor = Color.White;

			// The footer text is German and carries the bracketed tokens [DATE] and [USER];
			// nothing in this method replaces them.
			setting.SectionFooterText = "Dieser Bericht wurde am [DATE] von [USER] erstellt.";
			setting.SectionFooterFont = new System.Drawing.Font("Verdana", 12, FontStyle.Regular);
			setting.SectionFooterBackgroundColor = Color.White;
			setting.SectionFooterForegroundColor = Color.Black;

			// Page numbering.
			setting.PageNumbering = true;

			// Creation info.
			setting.CreationInfo = true;

			// Main caption.
			setting.MainCaptionFont = new System.Drawing.Font("Verdana", 18, FontStyle.Bold);
			// Color.FromArgb with three arguments takes red, green and blue at full opacity; the
			// same 255, 153, 0 is reused for the segment caption and the table border.
			setting.MainCaptionColor = Color.FromArgb(255, 153, 0);
			setting.MainCaptionAlignment = Alignment.Center;

			// Segement caption.
			setting.SegmentCaptionFont = new System.Drawing.Font("Verdana", 16, FontStyle.Bold);
			setting.SegmentCaptionColor = Color.FromArgb(255, 153, 0);
			setting.SegmentCaptionAlignment = Alignment.Left;
			setting.SegmentHeaderRepeat = false;

			// Table colors.
			setting.CellBackgroundColor = Color.FromArgb(255, 243, 231);
			setting.CellBorderColor = Color.FromArgb(255, 255, 255);
			setting.CellBorderLineStyle = ReportLineStyle.DashStyle;
			setting.CellBorderWidth = 1;

			// Cell and header text are both Verdana at 6 points (the header bold), far smaller
			// than the 18- and 16-point captions, since this Font constructor measures size in
			// points.
			setting.CellFont = new Font("Verdana", 6, FontStyle.Regular);
			setting.CellTextColor = Color.Black;

			// Table header
			setting.TableHeaderFont = new Font("Verdana", 6, FontStyle.Bold);
			setting.TableHeaderTextColor = Color.Black;
			setting.TableHeaderAlignment = Alignment.Center;
			setting.TableHeaderRepeat = true;

			setting.TableBorderColor = Color.FromArgb(255, 153, 0);
			setting.TableBorderLineStyle = ReportLineStyle.SolidStyle;
			setting.TableBorderWidth = 1;

			// By default only the section footer and the table header repeat; the section and
			// segment headers do not.
			setting.SectionHeaderRepeat = false;
			setting.SectionFooterRepeat = true;

			return setting;
		}
	}
}
