/*
 * Applies the report-wide look held in the static Format field to text, sections, grids and grid
 * cells of the Infragistics document model. Initialize must run first: it fills Format from
 * ReportFormatContainer.Create, and each method then reads one TextFormat, or one group of colors
 * and millimetre arrays, from it. The text methods share one pattern: set the style from the
 * matching TextFormat, anchor the text to the top, choose left or right alignment, size it
 * automatically, and add padding only when the resolved font is italic. The section and grid-cell
 * methods convert millimetre values to points before building margins and paddings.
 */
using System.Drawing;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Documents.Report;
using Infragistics.Documents.Report.Document;
using Infragistics.Documents.Report.Grid;
using Infragistics.Documents.Report.Section;
using Infragistics.Documents.Report.Text;
using Infragistics.Documents.Graphics;

namespace SymeLor.GeoMarketing.Reporting
{
    class ReportFormat
    {
        /// <summary>
        /// Every method below reads its values from here. Because ReportFormatContainer is a
        /// struct, this holds a default value with null arrays and empty TextFormat fields until
        /// Initialize assigns it, so FormatSection and the grid-cell overload would throw when they
        /// index those arrays.
        /// </summary>
        public static ReportFormatContainer Format;
        
        /// <summary>
        /// Styles a first-level heading; the other heading levels and the default, caption and
        /// footer methods repeat these steps with their own TextFormat. Auto width and height let
        /// the text size itself to its content. Padding is set only for italic fonts, so non-italic
        /// text keeps whatever padding it had before the call.
        /// </summary>
        public static void FormatHeading1(IText text)
        {
            text.Style = Format.Heading1.GetStyle();
            text.Alignment = new TextAlignment(Infragistics.Documents.Report.Alignment.Left, Infragistics.Documents.Report.Alignment.Top);
            text.Height = Infragistics.Documents.Report.AutoHeight.Instance;
            text.Width = Infragistics.Documents.Report.AutoWidth.Instance;
            // The check reads the style assigned just above, so italic comes from the Heading1
            // settings and not from any earlier style on the text.
            if(text.Style.Font.Italic)
                text.Paddings = new Infragistics.Documents.Report.Paddings(0, 2, 0, 0);
        }

        /// <summary>
        /// Same steps as FormatHeading1, using the Heading2 settings.
        /// </summary>
        public static void FormatHeading2(IText text)
        {
            text.Style = Format.Heading2.GetStyle();
            text.Alignment = new TextAlignment(Infragistics.Documents.Report.Alignment.Left, Infragistics.Documents.Report.Alignment.Top);
            text.Height = Infragistics.Documents.Report.AutoHeight.Instance;
            text.Width = Infragistics.Documents.Report.AutoWidth.Instance;
            if (text.Style.Font.Italic)
                text.Paddings = new Infragistics.Documents.Report.Paddings(0, 2, 0, 0);
        }

        public static void FormatHeading3(IText text)
        {
            text.Style = Format.Heading3.GetStyle();
            text.Alignment = new TextAlignment(Infragistics.Documents.Report.Alignment.Left, Infragistics.Documents.Report.Alignment.Top);
            text.Height = Infragistics.Documents.Report.AutoHeight.Instance;
            text.Width = Infragistics.Documents.Report.AutoWidth.Instance;
            if (text.Style.Font.Italic)
                text.Paddings = new Infragistics.Documents.Report.Paddings(0, 2, 0, 0);
        }

        public static void FormatHeading4(IText text)
        {
            text.Style = Format.Heading4.GetStyle();
            text.Alignment = new TextAlignment(Infragistics.Documents.Report.Alignment.Left, Infragistics.Documents.Report.Alignment.Top);
            text.Height = Infragistics.Documents.Report.AutoHeight.Instance;
            text.Width = Infragistics.Documents.Report.AutoWidth.Instance;
            if (text.Style.Font.Italic)
                text.Paddings = new Infragistics.Documents.Report.Paddings(0, 2, 0, 0);
        }

        /// <summary>
        /// Heading5 is the deepest level handled here; no method in this class uses the Chart1 or
        /// Chart2 formats.
        /// </summary>
        public static void FormatHeading5(IText text)
        {
            text.Style = Format.Heading5.GetStyle();
            text.Alignment = new TextAlignment(Infragistics.Documents.Report.Alignment.Left, Infragistics.Documents.Report.Alignment.Top);
            text.Height = Infragistics.Documents.Report.AutoHeight.Instance;
            text.Width = Infragistics.Documents.Report.AutoWidth.Instance;
            if (text.Style.Font.Italic)
                text.Paddings = new Infragistics.Documents.Report.Paddings(0, 2, 0, 0);
        }

        

        /// <summary>
        /// Styles grid header text. The right flag only chooses the horizontal anchor; the vertical
        /// anchor stays at the top in both cases.
        /// </summary>
        public static void FormatGridHeader(IText text, bool right)
        {
            text.Style = Format.GridHeader.GetStyle();
            if (right)
                text.Alignment = new TextAlignment(Infragistics.Documents.Report.Alignment.Right, Infragistics.Documents.Report.Alignment.Top);
            else
                text.Alignment = new TextAlignment(Infragistics.Documents.Report.Alignment.Left, Infragistics.Documents.Report.Alignment.Top);
            text.Height = Infragistics.Documents.Report.AutoHeight.Instance;
            text.Width = Infragistics.Documents.Report.AutoWidth.Instance;
            if (text.Style.Font.Italic)
                text.Paddings = new Infragistics.Documents.Report.Paddings(0, 2, 0, 0);
        }

        /// <summary>
        /// Text overload for cell content. It differs from FormatGridHeader only in its TextFormat
        /// and in the italic padding, which sets the first value to 2 as well as the second.
        /// </summary>
        public static void FormatGridCell(IText text, bool right)
        {
            text.Style = Format.GridCell.GetStyle();
            if (right)
                text.Alignment = new TextAlignment(Infragistics.Documents.Report.Alignment.Right, Infragistics.Documents.Report.Alignment.Top);
            else
                text.Alignment = new TextAlignment(Infragistics.Documents.Report.Alignment.Left, Infragistics.Documents.Report.Alignment.Top);
            text.Height = Infragistics.Documents.Report.AutoHeight.Instance;
            text.Width = Infragistics.Documents.Report.AutoWidth.Instance;
            if (text.Style.Font.Italic)
                text.Paddings = new Infragistics.Documents.Report.Paddings(2, 2, 0, 0);
        }

        /// <summary>
        /// Uses Format.Text, which Create fills from the settings' Default font.
        /// </summary>
        public static void FormatDefault(IText text)
        {
            text.Style = Format.Text.GetStyle();
            text.Alignment = new TextAlignment(Infragistics.Documents.Report.Alignment.Left, Infragistics.Documents.Report.Alignment.Top);
            text.Height = Infragistics.Documents.Report.AutoHeight.Instance;
            text.Width = Infragistics.Documents.Report.AutoWidth.Instance;
            if (text.Style.Font.Italic)
                text.Paddings = new Infragistics.Documents.Report.Paddings(0, 2, 0, 0);
        }

        /// <summary>
        /// Caption text gets the same left, top and auto-size treatment as body text, with the
        /// Caption format.
        /// </summary>
        public static void FormatCaption(IText text)
        {
            text.Style = Format.Caption.GetStyle();
            text.Alignment = new TextAlignment(Infragistics.Documents.Report.Alignment.Left, Infragistics.Documents.Report.Alignment.Top);
            text.Height = Infragistics.Documents.Report.AutoHeight.Instance;
            text.Width = Infragistics.Documents.Report.AutoWidth.Instance;
            if (text.Style.Font.Italic)
                text.Paddings = new Infragistics.Documents.Report.Paddings(0, 2, 0, 0);
        }

        /// <summary>
        /// Footer text goes through the same steps, using the Footer format.
        /// </summary>
        public static void FormatFooter(IText text)
        {
            text.Style = Format.Footer.GetStyle();
            text.Alignment = new TextAlignment(Infragistics.Documents.Report.Alignment.Left, Infragistics.Documents.Report.Alignment.Top);
            text.Height = Infragistics.Documents.Report.AutoHeight.Instance;
            text.Width = Infragistics.Documents.Report.AutoWidth.Instance;
            if (text.Style.Font.Italic)
                text.Paddings = new Infragistics.Documents.Report.Paddings(0, 2, 0, 0);
        }

        /// <summary>
        /// Converts the four PageMargins and PagePaddings values from millimetres to points and
        /// passes them to the section in array order, cast to float for the Infragistics
        /// constructors. Each array needs at least four entries, and any entries after the fourth
        /// are ignored.
        /// </summary>
        public static void FormatSection(ISection section)
        {
            section.PageMargins = new Infragistics.Documents.Report.Margins(
                (float)UnitConverter.MmToPoint(Format.PageMargins[0]),
                (float)UnitConverter.MmToPoint(Format.PageMargins[1]),
                (float)UnitConverter.MmToPoint(Format.PageMargins[2]),
                (float)UnitConverter.MmToPoint(Format.PageMargins[3])
            );
            section.PagePaddings = new Infragistics.Documents.Report.Paddings(
                (float)UnitConverter.MmToPoint(Format.PagePaddings[0]),
                (float)UnitConverter.MmToPoint(Format.PagePaddings[1]),
                (float)UnitConverter.MmToPoint(Format.PagePaddings[2]),
                (float)UnitConverter.MmToPoint(Format.PagePaddings[3])
            );
        }

        /// <summary>
        /// Overload for the grid cell itself, as opposed to the text inside it. Cell padding comes
        /// from GridCellPaddings and is converted from millimetres to points in the same way as the
        /// page values.
        /// </summary>
        public static void FormatGridCell(IGridCell cell, bool isHeaderCell, bool isNumeric)
        {
            cell.Paddings = new Infragistics.Documents.Report.Paddings(
                (float)UnitConverter.MmToPoint(Format.GridCellPaddings[0]),
                (float)UnitConverter.MmToPoint(Format.GridCellPaddings[1]),
                (float)UnitConverter.MmToPoint(Format.GridCellPaddings[2]),
                (float)UnitConverter.MmToPoint(Format.GridCellPaddings[3])
            );
            // Header cells get a new Borders with only the bottom edge set, drawn in
            // GridHeaderLineColor, over the header background. Body cells get a Borders built from
            // one pen in GridLineColor, plus the cell background. A new Borders is created each
            // time, so any borders the cell already had are replaced.
            if (isHeaderCell)
            {
                cell.Borders = new Infragistics.Documents.Report.Borders();
                cell.Borders.Bottom = new Infragistics.Documents.Report.Border(
                    new Infragistics.Documents.Graphics.Pen(
                        new Infragistics.Documents.Graphics.Color(Format.GridHeaderLineColor)));
                cell.Background = new Infragistics.Documents.Report.Background(
                    new Infragistics.Documents.Graphics.Color(Format.GridHeaderBackground));
            }
            else
            {
                cell.Borders = new Infragistics.Documents.Report.Borders(
                    new Infragistics.Documents.Graphics.Pen(
                        new Infragistics.Documents.Graphics.Color(Format.GridLineColor)));
                cell.Background = new Infragistics.Documents.Report.Background(
                    new Infragistics.Documents.Graphics.Color(Format.GridCellBackground));
            }
            // isNumeric sets the cell's content alignment and is separate from the right flag of
            // the text overloads, so a caller sets the two independently.
            if (isNumeric)
                cell.Alignment = Infragistics.Documents.Report.ContentAlignment.Right;
            else
                cell.Alignment = Infragistics.Documents.Report.ContentAlignment.Left;
        }

        /// <summary>
        /// Sets the outer grid border from GridBorderColor; the inner lines come from the borders
        /// that FormatGridCell sets on each cell.
        /// </summary>
        public static void FormatGrid(IGrid grid)
        {
            grid.Borders = new Infragistics.Documents.Report.Borders(
                new Infragistics.Documents.Graphics.Pen(
                    new Infragistics.Documents.Graphics.Color(Format.GridBorderColor)));
        }

        /// <summary>
        /// Must run before any Format method. Calling it again rereads the settings and replaces
        /// Format as a whole.
        /// </summary>
        internal static void Initialize()
        {
            Format = ReportFormatContainer.Create();
        }
    }
}
