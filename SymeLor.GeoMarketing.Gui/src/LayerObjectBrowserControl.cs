/*
 * Supports a table view of layer objects. LayerObject pairs an object key with a selection flag,
 * and ColumnValueComparer orders such objects by one layer column's values.
 * LayerObjectBrowserPrintDocument copies the formatted values of a SelectedLayerObjectsViewer's
 * objects into a hidden FarPoint spread grid and prints that grid page by page. The document must
 * be constructed and then Initialize called to measure margins and count pages before printing
 * starts; OnPrintPage then advances a shared page counter. MapDetailControl is a separate slider
 * control that maps a detail factor between 0.05 and 5 onto a 0 to 200 track bar and raises
 * MapDetailChanged when the user finishes a change.
 */
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;


namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Pairs a layer object key with whether it is selected; the key is turned into a row index
    /// through Layer.GetObjectIndex whenever a value is needed.
    /// </summary>
    internal class LayerObject
    {
        public int Key;
        public bool Selected;

        public LayerObject(int key, bool selected)
        {
            Key = key;
            Selected = selected;
        }
    }

    /// <summary>
    /// Orders LayerObjects by the value each holds in one column of a layer, either ascending or
    /// descending.
    /// </summary>
    internal class ColumnValueComparer : IComparer<LayerObject>
    {
        private Layer _Layer;
        private int _ColumnIndex;
        /// <summary>
        /// True sorts ascending; false negates every comparison result.
        /// </summary>
        private bool _SortUp;

        public ColumnValueComparer(Layer layer, int columnIndex, bool SortUp)
        {
            _Layer = layer;
            _ColumnIndex = columnIndex;
            _SortUp = SortUp;
        }

        public int Compare(LayerObject x, LayerObject y)
        {
            int res = 0;
            LayerObject loX = x;
            LayerObject loY = y;

            // Every comparison looks up both row indices from the keys and reads the raw column
            // value, so each key being sorted must still exist in the layer.
            object valueObjectX = _Layer.GetValue(_Layer.GetObjectIndex(loX.Key), _ColumnIndex);
            object valueObjectY = _Layer.GetValue(_Layer.GetObjectIndex(loY.Key), _ColumnIndex);

            // When ascending, DBNull ranks below any value: null against 5 gives -1, 5 against
            // null gives 1, and two nulls are equal; when descending the sign flips, so nulls move
            // to the end.
            if (valueObjectX is DBNull || valueObjectY is DBNull)
            {
                if (valueObjectX is DBNull && valueObjectY is DBNull)
                {
                    res = 0;
                }
                else if (valueObjectX is DBNull && !(valueObjectY is DBNull))
                {
                    res = -1;
                }
                else if (!(valueObjectX is DBNull) && valueObjectY is DBNull)
                {
                    res = 1;
                }
                if (_SortUp == false)
                {
                    return res * -1;
                }
                return res;
            }

            // String.Compare here is culture-sensitive, and the cast requires Text values to be
            // stored as strings.
            if (this._Layer.Columns[_ColumnIndex].Type == LayerColumnType.Text)
            {
                string valueX = (string)valueObjectX;
                string valueY = (string)valueObjectY;
                res = String.Compare(valueX, valueY);
                if (_SortUp == false)
                {
                    return res * -1;
                }
                return res;
            }
            else if (this._Layer.Columns[_ColumnIndex].Type == LayerColumnType.Real)
            {
                // Unboxing requires the stored value to be a boxed double exactly; any other boxed
                // numeric type throws InvalidCastException.
                double valueX = (double)valueObjectX;
                double valueY = (double)valueObjectY;
                if (valueX == valueY)
                {
                    res = 0;
                }
                else
                {
                    res = valueX < valueY ? -1 : 1;
                }
                if (_SortUp == false)
                {
                    return res * -1;
                }
                return res;
            }
            else
            {
                // Any column type other than Text and Real takes this branch, and its values are
                // unboxed as int.
                int valueX = (int)valueObjectX;
                int valueY = (int)valueObjectY;
                if (valueX == valueY)
                {
                    res = 0;
                }
                else
                {
                    res = valueX < valueY ? -1 : 1;
                }
                if (_SortUp == false)
                {
                    return res * -1;
                }
                return res;
            }
        }

    }

    /// <summary>
    /// Renders a layer object table for printing or preview through the spread grid's owner-print
    /// support, laying the grid out in hundredths of an inch inside the printer's hard margins.
    /// </summary>
    internal class LayerObjectBrowserPrintDocument : PrintDocument
    {
        #region Private constants
        /// <summary>
        /// Index values passed to the Win32 GetDeviceCaps call to read device sizes, resolutions
        /// and physical offsets.
        /// </summary>
        private const int HORZSIZE = 4;
        private const int VERTSIZE = 6;
        private const int HORZRES = 8;
        private const int VERTRES = 10;
        private const int PHYSICALWIDTH = 110;
        private const int PHYSICALHEIGHT = 111;
        private const int PHYSICALOFFSETX = 112;
        private const int PHYSICALOFFSETY = 113;
        #endregion

        #region Private variables
        private SelectedLayerObjectsViewer _LayerObjectBrowserControl;
        private FarPoint.Win.Spread.FpSpread _Grid;

        /// <summary>
        /// Header letter for each column, captured by CreateColumnLetters and appended to the
        /// column labels.
        /// </summary>
        private string[] _ColumnLetters;
        private float _LeftMargin;
        private float _TopMargin;
        private float _RightMargin;
        private float _BottomMargin;
        /// <summary>
        /// _RightMargin and _BottomMargin hold the right and bottom edge positions in device
        /// pixels, so the printable size is the difference between the opposite edges.
        /// </summary>
        private float _PrintableWidth;
        private float _PrintableHeight;
        private bool _OutputToPreview;
        /// <summary>
        /// Stays 0 until Initialize runs on a valid printer; with 0, OnPrintPage draws no grid.
        /// </summary>
        private int _PageCount = 0;
        /// <summary>
        /// One-based number of the next page to print; only Initialize resets it, so Initialize
        /// must run before each print run.
        /// </summary>
        private int _CurrentPage = 0;
        private System.Drawing.Printing.Margins _Margins;
        /// <summary>
        /// Page width and height in hundredths of an inch, the units of the page bounds they are
        /// taken from.
        /// </summary>
        private int _wPrinterInch;
        private int _hPrinterInch;
        #endregion

        #region Constructor
        /// <summary>
        /// Copies printer, page and controller settings from the given document and builds a grid
        /// with one row per object and one column per layer column. CreateColumnLetters must run
        /// before InitColumn because the column labels read the captured letters.
        /// </summary>
        internal LayerObjectBrowserPrintDocument(SelectedLayerObjectsViewer lobc, System.Drawing.Printing.PrintDocument printdoc)
        {
            _LayerObjectBrowserControl = lobc;
            this.PrinterSettings = printdoc.PrinterSettings;
            this.DefaultPageSettings = printdoc.DefaultPageSettings;
            this.OriginAtMargins = printdoc.OriginAtMargins;
            this.PrintController = printdoc.PrintController;
            this.DocumentName = _LayerObjectBrowserControl.Layer.Name;

            _Grid = new FarPoint.Win.Spread.FpSpread();
            _Grid.Sheets.Add(new FarPoint.Win.Spread.SheetView());
            _Grid.ActiveSheet.RowCount = _LayerObjectBrowserControl.ObjectCount;
            _Grid.ActiveSheet.ColumnCount = _LayerObjectBrowserControl.Layer.Columns.Count;

            CreateColumnLetters();

            for (int i = 0; i < _LayerObjectBrowserControl.Layer.Columns.Count; i++)
            {
                InitColumn(i);
            }

            LoadGrid();
        }
        #endregion


        #region Public methods
        internal int PageCount
        {
            get { return _PageCount; }
        }

        /// <summary>
        /// Measures the page and the hard margins, then asks the grid how many pages it needs. For
        /// example, an 850 by 1100 page with left and right margins of 17 and 34 gives a print
        /// rectangle that starts at x 17 and is 799 wide.
        /// </summary>
        internal void Initialize(bool OutputToPreview)
        {
            if (PrinterSettings.IsValid == false)
            {
                return;
            }
            _OutputToPreview = OutputToPreview;

            PageSettings pageSettings = this.DefaultPageSettings;
            _wPrinterInch = (int)pageSettings.Bounds.Width;
            _hPrinterInch = (int)pageSettings.Bounds.Height;

            _Margins = GetHardMargins(this.PrinterSettings, pageSettings.Landscape);
            Graphics g = this.PrinterSettings.CreateMeasurementGraphics();
            // The raw device context is needed for the GetDeviceCaps-based pixel conversions; it
            // is released before the graphics object is disposed.
            IntPtr hdc = g.GetHdc();

            // page size in pixels
            int pageWidthPixels = (int)Math.Round(this.InchToPixelX(hdc, _wPrinterInch / 100.0));
            // Bounds are in hundredths of an inch, so dividing by 100 gives inches before the
            // conversion to device pixels.
            int pageHeightPixels = (int)Math.Round(this.InchToPixelY(hdc, _hPrinterInch / 100.0));

            // page margins in pixels
            _LeftMargin = (int)Math.Round(this.InchToPixelX(hdc, _Margins.Left / 100.0));
            // Right edge position: the page width in pixels minus the right margin in pixels.
            _RightMargin = pageWidthPixels - (int)Math.Round(this.InchToPixelX(hdc, _Margins.Right / 100.0));

            _TopMargin = (int)Math.Round(this.InchToPixelY(hdc, _Margins.Top / 100.0));
            _BottomMargin = pageHeightPixels - (int)Math.Round(this.InchToPixelY(hdc, _Margins.Bottom / 100.0));

            _PrintableWidth = _RightMargin - _LeftMargin;
            _PrintableHeight = _BottomMargin - _TopMargin;

            _PageCount = _Grid.GetOwnerPrintPageCount(g, new System.Drawing.Rectangle(_Margins.Left, _Margins.Top, _wPrinterInch - _Margins.Left - _Margins.Right, _hPrinterInch - _Margins.Top - _Margins.Bottom), 0);
            _CurrentPage = 1;

            g.ReleaseHdc(hdc);
            g.Dispose();

        }
        #endregion

        #region Private methods
        /// <summary>
        /// Reads the printer's unprintable border from the device caps and converts each side to
        /// hundredths of an inch, rounding up. At 600 dpi, a physical offset of 100 gives
        /// ceil(100*100/600) = 17, and a physical width of 5100 with a printable width of 4800
        /// leaves 5100-4800-100 = 200 pixels on the right, which gives 34.
        /// </summary>
        private System.Drawing.Printing.Margins GetHardMargins(System.Drawing.Printing.PrinterSettings ps, bool isLandscape)
        {
            Margins hardMargins;

            Graphics g = ps.CreateMeasurementGraphics();
            float dpiX = g.DpiX;
            float dpiY = g.DpiY;

            int xPageSizeDevice, yPageSizeDevice;
            int xMarginDevice, yMarginDevice;
            int xPageDevice, yPageDevice;

            IntPtr hdc = g.GetHdc();

            xMarginDevice = Win.GetDeviceCaps(hdc, PHYSICALOFFSETX);        // Left printer margin.
            yMarginDevice = Win.GetDeviceCaps(hdc, PHYSICALOFFSETY);        // Top printer margin.
            xPageDevice = Win.GetDeviceCaps(hdc, HORZRES);                  // Printable page width.
            yPageDevice = Win.GetDeviceCaps(hdc, VERTRES);                  // Printable page height.
            xPageSizeDevice = Win.GetDeviceCaps(hdc, PHYSICALWIDTH);        // Total physical page width.
            yPageSizeDevice = Win.GetDeviceCaps(hdc, PHYSICALHEIGHT);       // Total physical page height.

            g.ReleaseHdc(hdc);
            g.Dispose();

            int lm = (int)Math.Ceiling((xMarginDevice * 100) / dpiX);
            int tm = (int)Math.Ceiling((yMarginDevice * 100) / dpiY);
            int rm = (int)Math.Ceiling(((xPageSizeDevice - xPageDevice - xMarginDevice) * 100) / dpiX);
            int bm = (int)Math.Ceiling(((yPageSizeDevice - yPageDevice - yMarginDevice) * 100) / dpiY);

            // Margins takes left, right, top and bottom. In landscape the measured sides are
            // reassigned by rotation angle: at 90 degrees left takes the bottom value, right the
            // top, top the left and bottom the right; at 270 the reverse rotation is used.
            if (isLandscape == true && ps.LandscapeAngle == 90)
            {
                hardMargins = new Margins(bm, tm, lm, rm);
            }
            else if (isLandscape == true && ps.LandscapeAngle == 270)
            {
                hardMargins = new Margins(tm, bm, rm, lm);
            }
            else
            {
                hardMargins = new Margins(lm, rm, tm, bm);
            }
            return hardMargins;
        }

        private double InchToPixelX(IntPtr hdc, double inch)
        {
            return inch * this.PixelPerInchX(hdc);
        }

        private double InchToPixelY(IntPtr hdc, double inch)
        {
            return inch * this.PixelPerInchY(hdc);
        }

        /// <summary>
        /// Pixels per inch across the page: the horizontal resolution in pixels divided by the
        /// physical width in millimetres converted to inches (divided by 25.4). For example, 4800
        /// pixels over 203.2 mm, which is 8 inches, gives 600.
        /// </summary>
        private double PixelPerInchX(IntPtr hdc)
        {
            double pixel = System.Convert.ToDouble(Win.GetDeviceCaps(hdc, HORZRES));
            double sizeMM = System.Convert.ToDouble(Win.GetDeviceCaps(hdc, HORZSIZE)) / 25.4;
            return pixel / sizeMM;
        }

        private double PixelPerInchY(IntPtr hdc)
        {
            double pixel = System.Convert.ToDouble(Win.GetDeviceCaps(hdc, VERTRES));
            double sizeMM = System.Convert.ToDouble(Win.GetDeviceCaps(hdc, VERTSIZE)) / 25.4;
            return pixel / sizeMM;
        }

        /// <summary>
        /// Configures one grid column from the layer column's definition. Cell type, alignment and
        /// colors are set only when the sheet has rows, because with zero rows the color range
        /// would end at row -1.
        /// </summary>
        private void InitColumn(int index)
        {
            if (_Grid.ActiveSheet.RowCount > 0)
            {
                switch (_LayerObjectBrowserControl.Layer.Columns[index].Type)
                {
                    case LayerColumnType.Text:
                        TextCellType ct = new TextCellType();
                        _Grid.ActiveSheet.Columns[index].CellType = ct;
                        _Grid.ActiveSheet.Columns[index].HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Left;
                        ct.Multiline = _LayerObjectBrowserControl.Layer.Columns[index].MultiLine;
                        ct.MaxLength = _LayerObjectBrowserControl.Layer.Columns[index].Length;
                        break;
                    case LayerColumnType.Integer:
                        MyNumericCellType n1 = new MyNumericCellType(_LayerObjectBrowserControl.Layer, index, false, _LayerObjectBrowserControl.Layer.Columns[index].DisplayStyleShowsText);
                        _Grid.ActiveSheet.Columns[index].CellType = n1;
                        _Grid.ActiveSheet.Columns[index].HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Right;
                        break;
                    case LayerColumnType.Real:
                        MyNumericCellType n2 = new MyNumericCellType(_LayerObjectBrowserControl.Layer, index, true, _LayerObjectBrowserControl.Layer.Columns[index].DisplayStyleShowsText);
                        _Grid.ActiveSheet.Columns[index].CellType = n2;
                        _Grid.ActiveSheet.Columns[index].HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Right;
                        break;
                }
                _Grid.ActiveSheet.Columns[index].VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
            }
            _Grid.ActiveSheet.ColumnHeader.Cells[0, index].CellType = new TextCellType();

            // Gives a label such as "Sales (C)", combining the column name with its captured
            // letter.
            _Grid.ActiveSheet.Columns[index].Label = _LayerObjectBrowserControl.Layer.Columns[index].Name + " (" + this.ColumnLetterFromPosition(index) + ")";
            Graphics g = this._Grid.CreateGraphics();
            // The average of the horizontal and vertical DPI of the grid's own graphics serves as
            // the dots-per-inch value for the millimetre-to-pixel conversion.
            float margin = (g.DpiX + g.DpiY) / 2;
            g.Dispose();
            // DisplayWidth is divided by 100 before it is treated as millimetres; a zero result
            // falls back to a width of 20.
            float fwidth = (float)UnitConverter.MmToPixel(_LayerObjectBrowserControl.Layer.Columns[index].DisplayWidth / 100, margin);
            _Grid.ActiveSheet.Columns[index].Width = (fwidth == 0) ? 20 : fwidth;

            int n = _Grid.ActiveSheet.RowCount;
            if (_Grid.ActiveSheet.RowCount > 0)
            {
                _Grid.ActiveSheet.Cells[0, index, n - 1, index].ForeColor = _LayerObjectBrowserControl.Layer.Columns[index].Textcolor;
                _Grid.ActiveSheet.Cells[0, index, n - 1, index].BackColor = _LayerObjectBrowserControl.Layer.Columns[index].Backcolor;
            }
            _Grid.ActiveSheet.Columns[index].Visible = _LayerObjectBrowserControl.Layer.Columns[index].IsVisible;

            _Grid.ActiveSheet.Columns[index].Font = _LayerObjectBrowserControl.Layer.Columns[index].TableFont;
        }

        /// <summary>
        /// Switches the header to letter mode just long enough to read each column's letter, then
        /// restores the default headers; the labels set later in InitColumn replace the header
        /// text.
        /// </summary>
        private void CreateColumnLetters()
        {
            _ColumnLetters = new string[_LayerObjectBrowserControl.Layer.Columns.Count];
            _Grid.ActiveSheet.ColumnHeaderAutoText = FarPoint.Win.Spread.HeaderAutoText.Letters;
            for (int i = 0; i < _LayerObjectBrowserControl.Layer.Columns.Count; i++)
            {
                _ColumnLetters[i] = _Grid.ActiveSheet.GetColumnAutoText(i);
            }
            _Grid.ActiveSheet.ColumnHeaderAutoText = FarPoint.Win.Spread.HeaderAutoText.Default;
        }

        /// <summary>
        /// Returns an empty string for out-of-range positions, so the label then ends in " ()".
        /// </summary>
        private string ColumnLetterFromPosition(int pos)
        {
            if (pos >= 0 && pos < _ColumnLetters.Length)
            {
                return _ColumnLetters[pos];
            }
            return "";
        }

        /// <summary>
        /// Fills the whole grid in one SetArray call. Row i takes the layer object that the viewer
        /// maps to position i, so the printed order follows the viewer rather than the layer.
        /// </summary>
        private void LoadGrid()
        {
            if (_LayerObjectBrowserControl.ObjectCount == 0)
            {
                // empty array can not set
                return;
            }
            object[,] data = new object[_LayerObjectBrowserControl.ObjectCount, _LayerObjectBrowserControl.Layer.Columns.Count];
            // The reads run inside a layer transaction. The finally block commits it even when a
            // read fails; that exception is reported, not rethrown.
            _LayerObjectBrowserControl.Layer.StartTransaction(null);
            try
            {
                for (int j = 0; j < _LayerObjectBrowserControl.Layer.Columns.Count; j++)
                {
                    for (int i = 0; i < _LayerObjectBrowserControl.ObjectCount; i++)
                    {
                        data[i, j] = _LayerObjectBrowserControl.Layer.GetFormattedValue(_LayerObjectBrowserControl.GetLayerObjectIndex(i), j);
                    }
                }
                _Grid.ActiveSheet.SetArray(0, 0, data);
            }
            catch (Exception e)
            {
                GuiTools.HandleUnexpectedException(this, e);
            }
            finally
            {
                _LayerObjectBrowserControl.Layer.CommitTransaction();
            }
        }

        #endregion

        #region Overrided methods
        /// <summary>
        /// Draws the current page into the same hundredths-of-an-inch rectangle that was used to
        /// count pages, and requests another page while pages remain.
        /// </summary>
        protected override void OnPrintPage(System.Drawing.Printing.PrintPageEventArgs e)
        {
            try
            {
                // Print routine

                if (_CurrentPage <= _PageCount)
                {
                    _Grid.OwnerPrintDraw(e.Graphics, new System.Drawing.Rectangle(_Margins.Left, _Margins.Top, _wPrinterInch - _Margins.Left - _Margins.Right, _hPrinterInch - _Margins.Top - _Margins.Bottom), 0, _CurrentPage);

                    e.HasMorePages = _CurrentPage < _PageCount;
                    _CurrentPage++;
                }

                // In preview, switches the page unit to pixels and outlines the printable area
                // with a dotted gray rectangle built from the pixel edges computed in Initialize.
                // The grid has already been drawn by then, so it is drawn in the page's default
                // unit.
                if (_OutputToPreview == true)
                {
                    e.Graphics.PageUnit = GraphicsUnit.Pixel;

                    Pen p = new Pen(Color.Gray);
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;

                    e.Graphics.DrawRectangle(p, (int)_LeftMargin, (int)_TopMargin, _PrintableWidth, _PrintableHeight);
                    p.Dispose();
                }

                base.OnPrintPage(e);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
        #endregion

    }

    #region MapDetail Control

    /// <summary>
    /// Description: changing the map detail mode
    /// </summary>
    public class MapDetailControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// True while SetMapDetail moves the slider, so the resulting ValueChanged does not raise
        /// MapDetailChanged back to the caller.
        /// </summary>
        private bool _Setting=false;


        private System.Windows.Forms.TrackBar tbMapDetail;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;

        /// <summary>
        /// NewValue is the detail factor, from 0.05 to 5, with 1 at the slider midpoint.
        /// </summary>
        public delegate void MapDetailChangedEventHandler(float NewValue);
        public event MapDetailChangedEventHandler MapDetailChanged;

        private System.Windows.Forms.Label label3;
        private System.ComponentModel.IContainer components;

        public MapDetailControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }


        #region public methods

        /// <summary>
        /// Positions the slider for a detail factor without raising MapDetailChanged; the tooltip
        /// is still updated.
        /// </summary>
        public void SetMapDetail(float d)
        {
            _Setting = true;
            this.tbMapDetail.Value = GetSliderValue(d);
            _Setting = false;
        }
        #endregion


        #region Privates

        /// <summary>
        /// Maps a detail factor to a slider position piecewise linearly, putting 0.05 to 1 on 0 to
        /// 100 and 1 to 5 on 100 to 200, then truncates and clamps to 0 to 200. For example, 0.5
        /// gives (0.45/0.95)*100 = 47.37, so 47; 3 gives 2/4*100+100 = 150; 10 gives 325, which is
        /// clamped to 200.
        /// </summary>
        private int GetSliderValue(float d)
        {
            int value = 100;
            if (d < 1)
            {
                value = (int)(((d - 0.05) / 0.95) * 100);
            }
            else
            {
                value = (int)(((d - 1) / 4) * 100 + 100);
            }

            if (value < 0)
            {
                value = 0;
            }
            if (value > 200)
            {
                value = 200;
            }
            return value;
        }


        /// <summary>
        /// Inverse of GetSliderValue: 47 gives 0.05+0.95*0.47 = 0.4965, and 150 gives 3. Because
        /// GetSliderValue truncates, a round trip may not return the exact factor.
        /// </summary>
        private double GetDetail(int value)
        {
            double d = 1;
            if (value < 100)
            {
                d = 0.05 + 0.95 * ((double)(value) / 100);
            }
            else
            {
                d = 1 + 4 * (((double)(value) - 100) / 100);
            }
            return d;

        }

        #endregion

        #region Control handlers


        /// <summary>
        /// The tooltip shows the detail as a percentage, so 150 shows 300.00. While a mouse button
        /// is held during a drag the event is withheld, and MouseCaptureChanged raises it when the
        /// drag ends; keyboard changes raise it at once.
        /// </summary>
        private void tbMapDetail_ValueChanged(object sender, System.EventArgs e)
        {
            string text = GuiManager.StringTable.Get("tbMapDetailLevel_ToolTip") + ": " + (GetDetail(this.tbMapDetail.Value) * 100).ToString("F2") + "%";
            this.toolTip1.SetToolTip(this.tbMapDetail, text);

            if(Control.MouseButtons==MouseButtons.None && !_Setting)
            {
                FireMapDetailChanged();
            }
        }

        private void FireMapDetailChanged()
        {
            if(this.MapDetailChanged!=null)
            {
                this.MapDetailChanged((float)(GetDetail(tbMapDetail.Value)));
            }
        }

        /// <summary>
        /// Runs whenever the track bar gains or loses mouse capture, even if the value did not
        /// change, so listeners can receive repeated values.
        /// </summary>
        private void tbMapDetail_MouseCaptureChanged(object sender, System.EventArgs e)
        {
            FireMapDetailChanged();
        }
        #endregion


        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MapDetailControl));
            this.tbMapDetail = new System.Windows.Forms.TrackBar();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.tbMapDetail)).BeginInit();
            this.SuspendLayout();
            // 
            // tbMapDetail
            // 
            this.tbMapDetail.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.tbMapDetail, "tbMapDetail");
            this.tbMapDetail.Maximum = 200;
            this.tbMapDetail.Name = "tbMapDetail";
            this.tbMapDetail.TickFrequency = 100;
            this.tbMapDetail.Value = 100;
            this.tbMapDetail.ValueChanged += new System.EventHandler(this.tbMapDetail_ValueChanged);
            this.tbMapDetail.MouseCaptureChanged += new System.EventHandler(this.tbMapDetail_MouseCaptureChanged);
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // MapDetailControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tbMapDetail);
            this.Name = "MapDetailControl";
            ((System.ComponentModel.ISupportInitialize)(this.tbMapDetail)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }

    #endregion
}
