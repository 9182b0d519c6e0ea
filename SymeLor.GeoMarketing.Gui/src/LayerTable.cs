/*
 * Supports cell editing and printing for a layer's attribute table. MyNumericCellType checks typed
 * text for numeric columns and shows the layer's formatted value in the editor.
 * LayerTablePrintDocument copies printer setup from an existing PrintDocument and builds an
 * offscreen spreadsheet grid with one row per layer object and one column per layer column. It
 * fills that grid in one array write inside a layer transaction. Initialize must run before
 * printing: it measures the hard margins, the printable area and the page count, and resets the
 * current page, which each OnPrintPage call then draws and advances.
 */
using FarPoint.Win.Spread.CellType;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    internal class MyNumericCellType : TextCellType
    {
        private Layer _Layer;
        private int _ColumnIndex;
        private bool _IsFloatingPoint;
        private bool _ShowsText;
        public MyNumericCellType(Layer Layer, int ColumnIndex, bool IsFloatingPoint, bool ShowsText = false)
        {
            _Layer = Layer;
            _ColumnIndex = ColumnIndex;
            _IsFloatingPoint = IsFloatingPoint;
            _ShowsText = ShowsText;
        }
        /// <summary>
        /// Strings are always accepted when the column shows text. Otherwise they must parse as a
        /// number under the current culture, where NumberStyles.Number allows sign, decimal point
        /// and thousands separators.
        /// </summary>
        public override bool IsValid(object value)
        {
            if (value is string)
            {
                if (_ShowsText) { return true; }

                double dbl;
                bool b = double.TryParse((string)value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture.NumberFormat, out dbl);
                if (!b) { return false; }

                if (_IsFloatingPoint) { return true; }

                // Integer columns accept only whole values within Int32 range. For example,
                // "3000000000" parses as a double but is rejected here. A fractional value such as
                // "2.5" passes the range test but is rejected by the whole-value test.
                return ((dbl >= int.MinValue) && (dbl <= int.MaxValue) && (dbl == Math.Floor(dbl)));
            }
            // A null value counts as valid, so clearing a cell passes. Any non-string object, such
            // as a boxed number, is rejected.
            if (value == null) { return true; }
            return false;
        }
        /// <summary>
        /// The editor starts with the layer's own formatting of the value for this column, not the
        /// raw value.
        /// </summary>
        public override void SetEditorValue(object value)
        {
            base.SetEditorValue(_Layer.FormatValue(value, _ColumnIndex));
        }
    }

    /// <summary>
    /// Orders Column objects by their Index. Arguments that are not Column objects make the cast
    /// throw.
    /// </summary>
    internal class ColumnIndexComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            return ((Column)x).Index.CompareTo(((Column)y).Index);
        }
    }

    /// <summary>
    /// Holds one string; the Serializable attribute lets instances go through serialization.
    /// </summary>
    [Serializable()]
    internal class ClipboardContent
    {
        private string _Content;
        public string Content
        {
            get { return _Content; }
            set { _Content = value; }
        }

        public ClipboardContent(string s)
        {
            _Content = s;
        }
    }

    internal class LayerTablePrintDocument : PrintDocument
    {
        private SymeLor.GeoMarketing.Api.Layer _Layer;
        private FarPoint.Win.Spread.FpSpread _Grid;
        private string[] _ColumnLetters;

        /// <summary>
        /// Margin fields are device pixels. _RightMargin and _BottomMargin hold the coordinates of
        /// the printable area's right and bottom edges, not margin widths.
        /// </summary>
        private float _LeftMargin;
        private float _TopMargin;
        private float _RightMargin;
        private float _BottomMargin;
        private float _PrintableWidth;
        private float _PrintableHeight;
        private bool _OutputToPreview;
        private int _PageCount;
        private int _CurrentPage;
        /// <summary>
        /// Hard margins in hundredths of an inch, already rotated for landscape by GetHardMargins.
        /// </summary>
        private Margins _Margins;

        /// <summary>
        /// Despite the names, these hold the page bounds in hundredths of an inch, as
        /// PageSettings.Bounds reports them.
        /// </summary>
        private int _wPrinterInch;
        private int _hPrinterInch;

        public Layer ApiLayer { get { return _Layer; } }

        /// <summary>
        /// Printer, page and controller settings come from the given document, so choices already
        /// made in print dialogs carry over. The grid is then sized and filled at construction
        /// time.
        /// </summary>
        internal LayerTablePrintDocument(Layer layer, PrintDocument printdoc)
        {
            _Layer = layer;
            PrinterSettings = printdoc.PrinterSettings;
            DefaultPageSettings = printdoc.DefaultPageSettings;
            OriginAtMargins = printdoc.OriginAtMargins;
            PrintController = printdoc.PrintController;
            DocumentName = _Layer.Name;

            _Grid = new FarPoint.Win.Spread.FpSpread();
            _Grid.Sheets.Add(new FarPoint.Win.Spread.SheetView());
            // RowCount is set before the columns are set up, because InitColumn skips cell types
            // and colours when there are no rows.
            _Grid.ActiveSheet.RowCount = _Layer.ObjectCount;
            _Grid.ActiveSheet.ColumnCount = _Layer.Columns.Count;

            CreateColumnLetters();
            for (int i = 0; i < _Layer.Columns.Count; i++)
            {
                InitColumn(i);
            }
            LoadGrid();
        }

        internal int PageCount { get { return _PageCount; } }

        internal void Initialize(bool OutputToPreview)
        {
            // With an invalid printer the method returns early, and the margins, page count and
            // current page keep their previous values.
            if (!PrinterSettings.IsValid)
            {
                return;
            }

            _OutputToPreview = OutputToPreview;

            PageSettings thePageSettings = DefaultPageSettings;
            _wPrinterInch = thePageSettings.Bounds.Width;
            _hPrinterInch = thePageSettings.Bounds.Height;

            _Margins = GetHardMargins(PrinterSettings, thePageSettings.Landscape);

            Graphics measurementGraphics = PrinterSettings.CreateMeasurementGraphics();
            IntPtr dC = measurementGraphics.GetHdc();

            // Hundredths of an inch are divided by 100 to give inches, then scaled by device
            // pixels per inch. For example, a width of 850 at 600 pixels per inch gives 8.5 × 600
            // = 5100 pixels.
            int pageBoundsWidth = Convert.ToInt32(Math.Round(InchToPixelX(dC, ((double)_wPrinterInch) / 100)));
            int pageBoundsHeight = Convert.ToInt32(Math.Round(InchToPixelY(dC, ((double)_hPrinterInch) / 100)));
            _LeftMargin = Convert.ToInt32(Math.Round(InchToPixelX(dC, ((double)_Margins.Left) / 100)));
            // The right edge of the printable area is the page width minus the right margin.
            // Example: 5100 − 60 = 5040.
            _RightMargin = pageBoundsWidth - Convert.ToInt32(Math.Round(InchToPixelX(dC, ((double)_Margins.Right) / 100)));
            _TopMargin = Convert.ToInt32(Math.Round(InchToPixelY(dC, ((double)_Margins.Top) / 100)));
            _BottomMargin = pageBoundsHeight - Convert.ToInt32(Math.Round(InchToPixelY(dC, ((double)_Margins.Bottom) / 100)));
            _PrintableWidth = _RightMargin - _LeftMargin;
            _PrintableHeight = _BottomMargin - _TopMargin;
            // The page count uses the same rectangle, in hundredths of an inch, that OnPrintPage
            // draws into. The two must stay identical or the page numbering drifts from the drawn
            // pages.
            _PageCount = _Grid.GetOwnerPrintPageCount(measurementGraphics, new Rectangle(_Margins.Left, _Margins.Top, _wPrinterInch - _Margins.Left - _Margins.Right, _hPrinterInch - _Margins.Top - _Margins.Bottom), 0);
            _CurrentPage = 1;
            // The device context is released before the Graphics is disposed, as GetHdc requires.
            measurementGraphics.ReleaseHdc(dC);
            measurementGraphics.Dispose();
        }

        /// <summary>
        /// Derives the unprintable border of the device in hundredths of an inch from GDI device
        /// caps. The right and bottom margins are what remains of the physical size after the
        /// offset and the printable resolution.
        /// </summary>
        private Margins GetHardMargins(PrinterSettings ps, bool isLandscape)
        {
            Margins margins2;

            Graphics meas = ps.CreateMeasurementGraphics();
            float xdpi = meas.DpiX;
            float ydpi = meas.DpiY;
            IntPtr hdc = meas.GetHdc();

            int PhysicalOffsetX = Win.GetDeviceCaps(hdc, Win.PHYSICALOFFSETX);
            int PhysicalOffsetY = Win.GetDeviceCaps(hdc, Win.PHYSICALOFFSETY);
            int xRes = Win.GetDeviceCaps(hdc, Win.HORZRES);
            int yRes = Win.GetDeviceCaps(hdc, Win.VERTRES);
            int PhysicalWidth = Win.GetDeviceCaps(hdc, Win.PHYSICALWIDTH);
            int PhysicalHeight = Win.GetDeviceCaps(hdc, Win.PHYSICALHEIGHT);

            meas.ReleaseHdc(hdc);
            meas.Dispose();

            // Rounding goes up so the margin never falls short of the hardware limit. For example,
            // an offset of 50 pixels at 600 dpi gives 50 × 100 / 600 = 8.33, which becomes 9.
            int left = (int)Math.Ceiling((double)(((float)PhysicalOffsetX) * 100f / xdpi));
            int top = (int)Math.Ceiling((double)(((float)PhysicalOffsetY) * 100f / ydpi));
            int right = (int)Math.Ceiling((double)(((float)((PhysicalWidth - PhysicalOffsetX) - xRes)) * 100f / xdpi));
            int bottom = (int)Math.Ceiling((double)(((float)((PhysicalHeight - PhysicalOffsetY) - yRes)) * 100f / ydpi));

            // Margins takes (left, right, top, bottom). For a 90° landscape rotation the measured
            // bottom becomes left, top becomes right, left becomes top and right becomes bottom.
            // The 270° case rotates the other way, and portrait keeps the measured sides.
            if (isLandscape && (ps.LandscapeAngle == 90))
            {
                margins2 = new Margins(bottom, top, left, right);
            }
            else if (isLandscape && (ps.LandscapeAngle == 270))
            {
                margins2 = new Margins(top, bottom, right, left);
            }
            else
            {
                margins2 = new Margins(left, right, top, bottom);
            }
            return margins2;
        }

        private double InchToPixelX(IntPtr hdc, double inch)
        {
            return inch * PixelPerInchX(hdc);
        }

        private double InchToPixelY(IntPtr hdc, double inch)
        {
            return inch * PixelPerInchY(hdc);
        }

        /// <summary>
        /// Pixels per inch come from the printable resolution divided by the physical size in
        /// millimetres converted to inches, not from the Graphics DPI. Example: 4800 pixels over
        /// 203.2 mm (8 in) gives 600.
        /// </summary>
        private double PixelPerInchX(IntPtr hdc)
        {
            double horizSize = Convert.ToDouble(Win.GetDeviceCaps(hdc, Win.HORZRES));
            double horizSizeMM = Convert.ToDouble(Win.GetDeviceCaps(hdc, Win.HORZSIZE));
            return horizSize / (1.0 * horizSizeMM / 25.4);
        }

        private double PixelPerInchY(IntPtr hdc)
        {
            double vertSize = Convert.ToDouble(Win.GetDeviceCaps(hdc, Win.VERTRES));
            double vertSizeMM = Convert.ToDouble(Win.GetDeviceCaps(hdc, Win.VERTSIZE));
            return vertSize / (1.0 * vertSizeMM / 25.4);
        }

        /// <summary>
        /// Sets up the grid column from the layer column's type, label, width, colours, visibility,
        /// font and lock state. Cell types and colours are only applied when the sheet has rows.
        /// </summary>
        private void InitColumn(int index)
        {
            if (_Grid.ActiveSheet.RowCount > 0)
            {
                LayerColumnType ct = _Layer.Columns[index].Type;
                switch (ct)
                {
                    case LayerColumnType.Text:
                        {
                            TextCellType ctt = new TextCellType();
                            _Grid.ActiveSheet.Columns[index].CellType = ctt;
                            _Grid.ActiveSheet.Columns[index].HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Left;
                            ctt.Multiline = _Layer.Columns[index].MultiLine;
                            ctt.MaxLength = _Layer.Columns[index].Length;
                            break;
                        }
                    case LayerColumnType.Int:
                        {
                            MyNumericCellType ctn = new MyNumericCellType(_Layer, index, false, _Layer.Columns[index].DisplayStyleShowsText);
                            _Grid.ActiveSheet.Columns[index].CellType = ctn;
                            _Grid.ActiveSheet.Columns[index].HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Right;
                            break;
                        }
                    case LayerColumnType.Float:
                        {
                            MyNumericCellType ctn = new MyNumericCellType(_Layer, index, true, _Layer.Columns[index].DisplayStyleShowsText);
                            _Grid.ActiveSheet.Columns[index].CellType = ctn;
                            _Grid.ActiveSheet.Columns[index].HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Right;
                            break;
                        }
                    default:
                        break;
                }
                _Grid.ActiveSheet.Columns[index].VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
            }
            // The header cell gets a plain text type so the label set below shows as text.
            _Grid.ActiveSheet.ColumnHeader.Cells[0, index].CellType = new TextCellType();
            // Labels combine the column name with its letter. This needs _ColumnLetters, so
            // CreateColumnLetters must run first.
            _Grid.ActiveSheet.Columns[index].Label = _Layer.Columns[index].Name + " (" + ColumnLetterFromPosition(index) + ")";
            Graphics g = _Grid.CreateGraphics();
            float pixdpi = (g.DpiX + g.DpiY) / 2;
            g.Dispose();
            // DisplayWidth / 100 is passed as millimetres and converted to pixels at the average
            // of the horizontal and vertical screen DPI.
            float pix = (float)UnitConverter.MmToPixel((double)(_Layer.Columns[index].DisplayWidth / 100), (double)pixdpi);
            // A width that converts to zero falls back to 20 pixels, so the column stays visible.
            _Grid.ActiveSheet.Columns[index].Width = pix == 0 ? 20 : pix; //in pixels
            int rows = _Grid.ActiveSheet.RowCount;
            // The guard matters because with zero rows the range end rows − 1 would be −1.
            if (_Grid.ActiveSheet.RowCount > 0)
            {
                _Grid.ActiveSheet.Cells[0, index, rows - 1, index].ForeColor = _Layer.Columns[index].Textcolor;
                _Grid.ActiveSheet.Cells[0, index, rows - 1, index].BackColor = _Layer.Columns[index].Backcolor;
            }
            _Grid.ActiveSheet.Columns[index].Visible = _Layer.Columns[index].IsVisible;
            _Grid.ActiveSheet.Columns[index].Font = _Layer.Columns[index].TableFont;

            // Only plain absolute, non-calculated columns keep their own lock flag. Every derived
            // or calculated column is always locked.
            if ((_Layer.Columns[index].DisplayStyle == ColumnDisplayStyle.Absolute) && (_Layer.Columns[index].CalculationMode == ColumnCalculationMode.None))
            {
                _Grid.ActiveSheet.Columns[index].Locked = _Layer.Columns[index].IsLocked;
            }
            else
            {
                _Grid.ActiveSheet.Columns[index].Locked = true;
            }

            // Bar styles run last and replace any cell type set above with a general cell plus a
            // BarColumnRenderer, which draws the BarColumnData loaded in LoadGrid.
            if (IsBarColumnDisplayStyle(_Layer.Columns[index].DisplayStyle))
            {
                FarPoint.Win.Spread.CellType.GeneralCellType ctGeneral = new FarPoint.Win.Spread.CellType.GeneralCellType();
                _Grid.ActiveSheet.Columns[index].CellType = ctGeneral;
                _Grid.ActiveSheet.Columns[index].Renderer = new BarColumnRenderer(_Layer, index);
            }
        }

        private bool IsBarColumnDisplayStyle(ColumnDisplayStyle cds)
        {
            return ((cds == ColumnDisplayStyle.BarAbsolute) || (cds == ColumnDisplayStyle.BarDistanceFromAverage) || (cds == ColumnDisplayStyle.BarLogarithmic));
        }

        /// <summary>
        /// Switches header auto text to letters just long enough to read the grid's letter name for
        /// each column. It then blanks the auto text, so headers show only the labels built in
        /// InitColumn.
        /// </summary>
        private void CreateColumnLetters()
        {
            _ColumnLetters = new string[_Layer.Columns.Count];
            _Grid.ActiveSheet.ColumnHeaderAutoText = FarPoint.Win.Spread.HeaderAutoText.Letters;
            for (int i = 0; i < _Layer.Columns.Count; i++)
            {
                _ColumnLetters[i] = _Grid.ActiveSheet.GetColumnAutoText(i);
            }
            _Grid.ActiveSheet.ColumnHeaderAutoText = FarPoint.Win.Spread.HeaderAutoText.Blank;
        }

        private string ColumnLetterFromPosition(int pos)
        {
            // Positions outside the letter table get an empty letter instead of an exception.
            if ((pos >= 0) && (pos < _ColumnLetters.Length))
            {
                return _ColumnLetters[pos];
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Builds the whole table as one object array and writes it with a single SetArray call,
        /// not cell by cell. An empty layer returns at once and leaves the sheet blank.
        /// </summary>
        private void LoadGrid()
        {
            if (_Layer.ObjectCount == 0)
            {
                return;
            }
            object[,] drar = new object[_Layer.ObjectCount, _Layer.Columns.Count];

            // The transaction and CacheHint cover every read of all rows. The finally block
            // commits even when a read fails.
            _Layer.StartTransaction((string)null);
            try
            {
                _Layer.CacheHint(0, _Layer.ObjectCount);
                for (int col = 0; col < _Layer.Columns.Count; col++)
                {
                    Column currentColumn = _Layer.Columns[col];
                    // Text columns use the plain formatted value, bar columns store BarColumnData
                    // for their renderer, and all other columns use the formatted display value.
                    if (currentColumn.Type == LayerColumnType.Text)
                    {
                        for (int row = 0; row < _Layer.ObjectCount; row++)
                        {
                            drar[row, col] = _Layer.GetFormattedValue(row, col);
                        }
                    }
                    else if (IsBarColumnDisplayStyle(currentColumn.DisplayStyle))
                    {
                        for (int row = 0; row < _Layer.ObjectCount; row++)
                        {
                            drar[row, col] = GetBarColumnData(row, col);
                        }
                    }
                    else
                    {
                        for (int row = 0; row < _Layer.ObjectCount; row++)
                        {
                            drar[row, col] = _Layer.GetFormattedDisplayValue(row, col);
                        }
                    }
                }
                _Grid.ActiveSheet.SetArray(0, 0, drar);
            }
            catch (Exception ex)
            {
                // Errors are reported, not rethrown, so construction finishes and the grid may be
                // left unfilled.
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _Layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Packs the display value with the range minimum and maximum that the layer returns, for
        /// the bar renderer to scale against.
        /// </summary>
        private LayerTableControl.BarColumnData GetBarColumnData(int row, int column)
        {
            decimal rmin;
            decimal rmax;
            decimal val = _Layer.GetDisplayValue(row, column, out rmin, out rmax);

            return new LayerTableControl.BarColumnData(val, rmin, rmax);
        }

        /// <summary>
        /// Draws the current page into the hard-margin rectangle and asks for more pages until the
        /// count is reached. For example, with 3 pages, three calls draw pages 1, 2 and 3 with
        /// HasMorePages set to true, true, false. If drawing throws before HasMorePages is set, it
        /// stays false and the job ends.
        /// </summary>
        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            try
            {
                if (_CurrentPage <= _PageCount)
                {
                    _Grid.OwnerPrintDraw(e.Graphics,
                                         new Rectangle(_Margins.Left,
                                                       _Margins.Top,
                                                       _wPrinterInch - _Margins.Left - _Margins.Right,
                                                       _hPrinterInch - _Margins.Top - _Margins.Bottom),
                                         0,
                                         _CurrentPage);
                    e.HasMorePages = _CurrentPage < _PageCount;
                    _CurrentPage++;
                }

                // In preview only, a dotted grey frame marks the printable area in device pixels.
                // PageUnit is switched to Pixel after the grid is drawn so the pixel margins line
                // up.
                if (_OutputToPreview)
                {
                    e.Graphics.PageUnit = GraphicsUnit.Pixel;
                    using (Pen pen = new Pen(Color.Gray))
                    {
                        pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                        e.Graphics.DrawRectangle(pen,
                            (int)_LeftMargin,
                            (int)_TopMargin,
                            _PrintableWidth,
                            _PrintableHeight);
                    }
                }
                // Raises the PrintPage event after this class has drawn, so any handlers draw on
                // top.
                base.OnPrintPage(e);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
    }
}
