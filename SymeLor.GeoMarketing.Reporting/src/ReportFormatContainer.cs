/*
 * Takes a snapshot of the report settings as a single value that ReportFormat stores and reads.
 * Create gets ReportSettings from the application through ReportManager and wraps each font in a
 * TextFormat, paired with a display name from the string table. It copies colors and sizes as they
 * are and stores the millimetre arrays. Because the container is a struct, each copy carries its
 * own TextFormat values, but the three float arrays are references, so copies of one container
 * share the same arrays.
 */
using System.Drawing;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Reporting
{
    struct ReportFormatContainer
    {
        public TextFormat Heading1;
        public TextFormat Heading2;
        public TextFormat Heading3;
        public TextFormat Heading4;
        public TextFormat Heading5;
        public TextFormat GridHeader;
        public TextFormat GridCell;
        public TextFormat Text;
        public TextFormat Footer;
        /// <summary>
        /// Create fills Chart1 and Chart2 like the other fonts, but ReportFormat never reads them.
        /// </summary>
        public TextFormat Chart1;
        public TextFormat Chart2;
        public TextFormat Caption;
        public Size ChartSize;
        public Size MapSize;
        public Color ChartLegendBackground;
        public Color ChartLegendBorder;

        /// <summary>
        /// These five colors are what ReportFormat.FormatGridCell and FormatGrid turn into
        /// backgrounds and border pens.
        /// </summary>
        public Color GridHeaderBackground;
		public Color GridCellBackground;
		public Color GridLineColor;
		public Color GridBorderColor;
        public Color GridHeaderLineColor;

        /// <summary>
        /// ReportFormat reads indices 0 to 3 of each array and converts them from millimetres to
        /// points, so each array needs at least four entries.
        /// </summary>
        public float[] PageMargins;
        public float[] PagePaddings;
        public float[] GridCellPaddings;
        
        /// <summary>
        /// Reads the settings once per call, so the container reflects the settings as they were
        /// when Create ran; picking up later changes needs a new Create. Each string-table key
        /// supplies the TextFormat Name, which ToString returns as the format's label.
        /// </summary>
        public static ReportFormatContainer Create()
        {
            ReportFormatContainer container = new ReportFormatContainer();
            ReportSettings settings = ReportManager.Instance.RegioApplication.Settings.GetReportSettings();
            container.Heading1 = new TextFormat(settings.Heading1, ReportManager.StringTable.Get("ReportFontStyleH1"));
            container.Heading2 = new TextFormat(settings.Heading2, ReportManager.StringTable.Get("ReportFontStyleH2"));
            container.Heading3 = new TextFormat(settings.Heading3, ReportManager.StringTable.Get("ReportFontStyleH3"));
            container.Heading4 = new TextFormat(settings.Heading4, ReportManager.StringTable.Get("ReportFontStyleH4"));
            container.Heading5 = new TextFormat(settings.Heading5, ReportManager.StringTable.Get("ReportFontStyleH5"));
            container.Text = new TextFormat(settings.Default, ReportManager.StringTable.Get("ReportFontStyleDefault"));
            container.GridHeader = new TextFormat(settings.GridHeader, ReportManager.StringTable.Get("ReportFontStyleGridHeader"));
            container.GridCell = new TextFormat(settings.GridCell, ReportManager.StringTable.Get("ReportFontStyleGridCell"));
            // Footer takes its display label from its own string entry, while the font comes
            // from the footer settings.
            container.Footer = new TextFormat(settings.Footer, ReportManager.StringTable.Get("ReportFontStyleFooter"));
            container.Chart1 = new TextFormat(settings.Chart1, ReportManager.StringTable.Get("ReportFontStyleChart1"));
            container.Chart2 = new TextFormat(settings.Chart2, ReportManager.StringTable.Get("ReportFontStyleChart2"));
            container.Caption = new TextFormat(settings.Caption, ReportManager.StringTable.Get("ReportFontStyleCaption"));
            container.ChartLegendBackground = settings.ChartLegendBackground;
            container.ChartLegendBorder = settings.ChartLegendBorder;

            container.ChartSize = settings.ChartSize;
            container.MapSize = settings.MapSize;

            // The container stores whatever arrays the settings return and does not copy their
            // elements.
            container.PageMargins = settings.PageMargins;
            container.PagePaddings = settings.PagePaddings;

            container.GridHeaderBackground = settings.GridHeaderBackground;
			container.GridCellBackground = settings.GridCellBackground;
			container.GridLineColor = settings.GridLineColor;
            container.GridHeaderLineColor = settings.GridHeaderLineColor;
			container.GridBorderColor = settings.GridBorderColor;
            container.GridCellPaddings = settings.GridCellPaddings;
            return container;
        }
    }
}
