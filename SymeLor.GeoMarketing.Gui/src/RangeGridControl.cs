/*
 * Shows an editable table of value ranges, one row per range, with a lower bound, an upper bound,
 * a drawing attribute (brush, pen, symbol or size) and a read-only count for each row. The host
 * assigns Ranges, RangeStats, LayerMode, RangeBoundsMode and DecimalPlaces, then calls InitRanges,
 * which copies the array into the grid. User edits flow back through the sheet's CellChanged
 * handler into the same Range objects and raise RangeChanged for bounds or PropertyChanged for
 * attributes. Both events stay silent until the first InitRanges has finished, because
 * _Initializing starts true. A toolbar popup saves the bounds mode and ranges to a binary file;
 * loading hands the file's contents to RangesLoaded subscribers instead of applying them here.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinToolbars;
using FarPoint.Win.Spread.CellType;
using CheckBoxCellType = FarPoint.Win.Spread.CellType.CheckBoxCellType;
using SymeLor.GeoMarketing.Gui.Properties;
using FarPoint.Win.Spread.CellType;
using System.Resources;
using SymeLor.GeoMarketing.Gui.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	internal partial class RangeGridControl : System.Windows.Forms.UserControl
    {
        public enum AttributType
        {
            Brush,
            Pen,
            Symbol
        }

        /// <summary>
        /// RangeChanged is raised after a visible bound column was edited, and PropertyChanged
        /// after any change in the attribute column. Both are suppressed while _Initializing is
        /// true.
        /// </summary>
        public event System.EventHandler RangeChanged;
        public event System.EventHandler PropertyChanged;

        /// <summary>
        /// Set while a grid cell editor is open; maintained by handle_fpSpread1_EditModeOn/Off and
        /// read through IsInEditMode.
        /// </summary>
        private bool _isInEditMode = false;

        /// <summary>
        /// Set by fpSpread1_Sheet1_CellChanged when a pen or symbol replacement has a different
        /// size from the one it replaces. Each such change overwrites the flag, so a later
        /// same-size replacement clears it again.
        /// </summary>
        private bool _sizeChangedFlag = false;

        /// <summary>
        /// Prüft, ob sich die Größe eines gewählten Farbschless oder Symbols geändert hat. Zurücksetzen mit resetFlag == true
        /// </summary>
        /// <param name="resetFlag">zurücksetzen mit true</param>
        /// <returns></returns>
        public bool GetSizeChangedFlag(bool resetFlag)
        {
            // The value is read before the optional reset. With resetFlag true a pending change is
            // therefore reported once: the first call returns true, and the next returns false
            // until another size change arrives.
            var tmp = _sizeChangedFlag;
            if (resetFlag)
            {
                _sizeChangedFlag = false;
            }
            return tmp;
        }

        /// <summary>
        /// Carries the bounds mode and range array read from a file by LoadRangesFromFile; the
        /// control itself does not apply them to its grid.
        /// </summary>
        public delegate void RangesLoadedHandler(GeoMarketing.Api.RangeBoundsMode rbm, GeoMarketing.Api.Range[] ranges);
        public event RangesLoadedHandler RangesLoaded;

        /// <summary>
        /// Starts true, so RangeChanged and PropertyChanged are not raised until InitRanges has run
        /// once. InitRanges sets it again while it rewrites the cells.
        /// </summary>
        private bool _Initializing = true;

        /// <summary>
        /// Checked on right-click in fpSpread1_CellClick; when false, the save/load popup is never
        /// shown.
        /// </summary>
        private bool _ShowContextMenu;

        private Infragistics.Win.UltraWinToolbars.PopupMenuTool _RangeMenu;

        /// <summary>
        /// Editor of the bound cell currently being edited, kept so that fpSpread1_EditModeOff can
        /// detach the key filter it attached.
        /// </summary>
        private FarPoint.Win.Spread.CellType.GeneralEditor _EditingControl;

        /// <summary>
        /// Both start as empty arrays, so InitRanges, InitRangeStats and the getters loop zero
        /// times before the host assigns real data. Row i of the grid mirrors _Ranges[i] and
        /// _RangeStats[i].
        /// </summary>
        private SymeLor.GeoMarketing.Api.Range[] _Ranges = new SymeLor.GeoMarketing.Api.Range[0];
        private int[] _RangeStats = new int[0];
        /// <summary>
        /// Aliases of the Api bounds modes, exposed as constants of the control.
        /// </summary>
        public const SymeLor.GeoMarketing.Api.RangeBoundsMode GreaterA = SymeLor.GeoMarketing.Api.RangeBoundsMode.GreaterA;
        public const SymeLor.GeoMarketing.Api.RangeBoundsMode SmallerA = SymeLor.GeoMarketing.Api.RangeBoundsMode.SmallerA;
        public const SymeLor.GeoMarketing.Api.RangeBoundsMode GreaterEqualA = SymeLor.GeoMarketing.Api.RangeBoundsMode.GreaterEqualA;
        public const SymeLor.GeoMarketing.Api.RangeBoundsMode SmallerEqualA = SymeLor.GeoMarketing.Api.RangeBoundsMode.SmallerEqualA;
        public const SymeLor.GeoMarketing.Api.RangeBoundsMode IncAExcB = SymeLor.GeoMarketing.Api.RangeBoundsMode.IncAExcB;
        public const SymeLor.GeoMarketing.Api.RangeBoundsMode ExcAIncB = SymeLor.GeoMarketing.Api.RangeBoundsMode.ExcAIncB;

        /// <summary>
        /// LayerMode values. InitRanges compares _LayerMode against the same text written as
        /// literals, so these strings and those literals must stay equal.
        /// </summary>
        public const string BRUSH = "RgBrush";
        public const string PEN = "RgPen";
        public const string SYMBOL = "RgSymbol";
        public const string SIZE = "Size";
        public const string SOLIDBRUSH = "SolidBrush";

        public bool ShowContextMenu
        {
            get { return _ShowContextMenu; }
            set { _ShowContextMenu = value; }
        }

        /// <summary>
        /// Header captions are looked up from the string table in field initializers. These run
        /// before the constructor body, and therefore also when GuiManager.Instance is null.
        /// </summary>
        private string HDRANZAHL = GuiManager.StringTable.Get("RangeGridHeaderCount");
		private string HDRCOLOR = GuiManager.StringTable.Get("RangeGridHeaderColor");
		private string HDRSYMBOL = GuiManager.StringTable.Get("RangeGridHeaderSymbol");
		private string HDRSIZE = GuiManager.StringTable.Get("RangeGridHeaderSize");
		private string HDRPEN = GuiManager.StringTable.Get("RangeGridHeaderPen");

        public RangeGridControl()
        {
            // The designer part builds the grid and toolbar first. The skin and toolbar style are
            // applied before the GuiManager.Instance check, so they are set in every case.
            InitializeComponent();
            GuiComponentAccessor.SetDefaultSkin(fpSpread1, fpSpread1_Sheet1);
            ultraToolbarsManager1.Style = GuiConstants.ContextMenuStyle;
            // Without a GuiManager instance the constructor stops here: no size or mouse handlers,
            // no initGrid, no context menu and no F2/F3 mapping are set up.
            if (GuiManager.Instance == null) return;
            this.fpSpread1.SizeChanged += new EventHandler(
               handle_fpSpread1_SizeChanged);
            // Write a Mouse Move Event Handler for FpSpread control
            fpSpread1.MouseMove +=
               new MouseEventHandler(handle_fpSpread1_MouseMove);

            initGrid();
            // The popup reuses, by their keys, the SaveRanges and LoadRanges button tools defined
            // in InitializeComponent. The shared captions set here replace the designer captions
            // both in the popup and on the tools themselves.
            if (_RangeMenu == null)
            {
                // load the context menu
                _RangeMenu = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("RangeMenu");
                ultraToolbarsManager1.Tools.Add(_RangeMenu);
                _RangeMenu.Tools.AddTool("SaveRanges");

                _RangeMenu.Tools.AddTool("LoadRanges");
                ultraToolbarsManager1.Tools["SaveRanges"].SharedProps.Caption = GuiManager.StringTable.Get("BtnSaveRanges");
                ultraToolbarsManager1.Tools["LoadRanges"].SharedProps.Caption = GuiManager.StringTable.Get("BtnLoadRanges");
            }  
            //change keyboard specifications - F2 & F3
            var myInputMap = this.fpSpread1.GetInputMap(FarPoint.Win.Spread.InputMapMode.WhenAncestorOfFocused);                        
            
            // In the input map used while a child of the spread has focus, F2 starts cell editing
            // and F3 is bound to no action.
            var startEditingKeystoke = new FarPoint.Win.Spread.Keystroke(Keys.F2, Keys.None, false);
			var stopEditingKeystroke = new FarPoint.Win.Spread.Keystroke(Keys.F3, Keys.None, false);
            myInputMap.Put(startEditingKeystoke, FarPoint.Win.Spread.SpreadActions.StartEditing);
            myInputMap.Put(stopEditingKeystroke, FarPoint.Win.Spread.SpreadActions.None);

            // These handlers are added to the EditModeOn/EditModeOff handlers wired in
            // InitializeComponent. Both pairs run on each transition: one pair tracks
            // _isInEditMode and the other manages the key filter.
            this.fpSpread1.EditModeOn += new EventHandler(handle_fpSpread1_EditModeOn);
            this.fpSpread1.EditModeOff += new EventHandler(handle_fpSpread1_EditModeOff);
        }

        /// <summary>
        /// Shows a hand cursor over attribute column 2 and its header, where clicks open a picker
        /// or reverse the color ramp, and the default cursor everywhere else.
        /// </summary>
        void handle_fpSpread1_MouseMove(object sender, MouseEventArgs e)
        {
            FarPoint.Win.Spread.Model.CellRange cellrange;
            // Get the Root Workbook from the FpSpread control.
            FarPoint.Win.Spread.RootWorkbook root = this.fpSpread1.GetRootWorkbook();
            // Get the column header cell range from the mouse position.
            cellrange = root.GetColumnHeaderCellFromPixel(e.X, e.Y);
            // Check if the mouse is not over a column header.
            if (cellrange.Row == -1 && cellrange.Column == -1)
            {
                // A column-header lookup of -1/-1 means the pointer is not over a header, so the
                // data cell under it is looked up in viewport 0,0 instead.
                FarPoint.Win.Spread.Model.CellRange cellrange2;
                cellrange2 = this.fpSpread1.GetCellFromPixel(0, 0, e.X, e.Y);
                if (cellrange2.Column == 2)
                {
					fpSpread1.SetCursor(FarPoint.Win.Spread.CursorType.DataArea, System.Windows.Forms.Cursors.Hand);
                }
                else
                {
					fpSpread1.SetCursor(FarPoint.Win.Spread.CursorType.DataArea, System.Windows.Forms.Cursors.Default);
                }
            }
            //check if it is the header over column 2
            else
            {
                // The header cursor is set separately because the spread keeps distinct cursors
                // for the column header and the data area.
                if (cellrange.Column == 2)
                {
					fpSpread1.SetCursor(FarPoint.Win.Spread.CursorType.ColumnHeader, System.Windows.Forms.Cursors.Hand);
                }
                else
                {
					fpSpread1.SetCursor(FarPoint.Win.Spread.CursorType.ColumnHeader, System.Windows.Forms.Cursors.Default);
                }
            }
        }

        // Write an Event Handler for the EditModeOn and EditModeOff events
        private void handle_fpSpread1_EditModeOn(System.Object sender, System.EventArgs e)
        {
            _isInEditMode = true;
        }

        private void handle_fpSpread1_EditModeOff(System.Object sender, System.EventArgs e)
        {
            _isInEditMode = false;
        }

        public bool IsInEditMode
        {
            get { return _isInEditMode; }
        }

        /// <summary>
        /// Initialisiert das Control
        /// </summary>
        private void initGrid()
        {
            // Replaces the designer's fixed dialog filters and titles with string-table texts, and
            // sets the default extension that SaveRangesToFile also compares against.
            this.loadRangesDialog.Filter = GuiManager.StringTable.Get("DlgFilter_SavedRanges");
            this.saveRangesDialog.Filter = GuiManager.StringTable.Get("DlgFilter_SavedRanges");
            this.loadRangesDialog.Title = GuiManager.StringTable.Get("LoadRangesDialogTitle");
            this.saveRangesDialog.Title = GuiManager.StringTable.Get("SaveRangesDialogTitle");
            this.saveRangesDialog.DefaultExt = GuiManager.StringTable.Get("DlgExtension_Ranges");
			
            updateColumnWidths();

            // The initial labels use _UnitString, which is still empty during construction; the
            // UnitString setter later rebuilds the bound labels through RangeBoundsMode.
            fpSpread1_Sheet1.Columns[0].Label = "> a" + _UnitString;
            fpSpread1_Sheet1.Columns[1].Label = "/u2264 b" + _UnitString;
            fpSpread1_Sheet1.Columns[3].Label = HDRANZAHL;

            fpSpread1.SetCursor(FarPoint.Win.Spread.CursorType.PointingDevice, System.Windows.Forms.Cursors.Default);
            fpSpread1.SetCursor(FarPoint.Win.Spread.CursorType.DataArea, System.Windows.Forms.Cursors.Default);
            fpSpread1.SetCursor(FarPoint.Win.Spread.CursorType.ColumnHeader, System.Windows.Forms.Cursors.Default);
        }

        #region Public stuff

        /// <summary>
        /// Initialisiert die Ranges
        /// </summary>
        public void InitRanges()
        {
			// Sets _Initializing so that events stay silent while the cells are overwritten. It is
			// cleared only after the stats and column widths have been updated.
			this._Initializing = true;
			// The row count follows _Ranges, so the host must assign Ranges before calling this
			// method.
			this.fpSpread1_Sheet1.Rows.Count = this._Ranges.Length;

            for (int i = 0; i < _Ranges.Length; i++)
            {
                // Bounds are stored as text produced by format; for example 1234.5 with
                // DecimalPlaces 2 becomes "1,234.50" in an en-US culture. CellChanged therefore
                // parses strings back with the current culture.
                fpSpread1_Sheet1.Cells[i, 0].Value = format((double)_Ranges[i].LowValue);
                fpSpread1_Sheet1.Cells[i, 1].Value = format((double)_Ranges[i].HighValue);
                // Column 2 holds the attribute object itself, chosen by the current layer mode; a
                // mode matching none of the literals leaves the cell untouched. The renderer or
                // number cell type installed by LayerMode decides how it is drawn.
                if (_LayerMode == "RgPen")
                {
                    fpSpread1_Sheet1.Cells[i, 2].Value =  this._Ranges[i].Pen;
                }
                else if (_LayerMode == "RgSymbol")
                {
                    fpSpread1_Sheet1.Cells[i, 2].Value =  this._Ranges[i].Symbol;
                }
                else if (_LayerMode == "RgBrush" || _LayerMode == "SolidBrush")
                {
                    fpSpread1_Sheet1.Cells[i, 2].Value =  this._Ranges[i].Brush;
                }
                else if (_LayerMode == "Size")
                {
                    fpSpread1_Sheet1.Cells[i, 2].Value =  this._Ranges[i].Size;
                }
            }
            // Counts are written once the rows exist. Widths are then recomputed because the new
            // row count can change whether the vertical scrollbar counts in the width calculation.
            InitRangeStats();
            updateColumnWidths();
            _Initializing = false;
            fpSpread1.Refresh();
        }

        /// <summary>
        /// Schreibt die Statistiken der Ranges in die Anzahl-Spalte
        /// </summary>
        public void InitRangeStats()
        {
            // Writes _RangeStats[i] into column 3 of row i. Counts are matched to rows by index
            // only, so the array should have no more entries than there are ranges.
            for (int i = 0; i < _RangeStats.Length; i++)
            {
                fpSpread1_Sheet1.Cells[i, 3].Value = _RangeStats[i];
            }
        }

        private string _LayerMode = BRUSH;
        /// <summary>
        /// Der Gridmodus, mit dem die Ranges dargestellt werden
        /// </summary>
        [Browsable(false)]
        public string LayerMode
        {
            get { return _LayerMode; }
            set
            {
                // Non-size modes show the attribute through RgCellRenderer on an empty, locked
                // cell type, so it can only be changed with the pickers. Size mode makes column 2
                // an editable number with one decimal place, which CellChanged parses back.
                _LayerMode = value;

                if (_LayerMode != SIZE)
                {
                    this.fpSpread1_Sheet1.Columns[2].CellType = new FarPoint.Win.Spread.CellType.EmptyCellType();
                    this.fpSpread1_Sheet1.Columns[2].Renderer = new RgCellRenderer();
                    this.fpSpread1_Sheet1.Columns[2].Locked = true;
                }
                else
                {
                    FarPoint.Win.Spread.CellType.NumberCellType ct = new FarPoint.Win.Spread.CellType.NumberCellType();
                    ct.DecimalPlaces = 1;
                    this.fpSpread1_Sheet1.Columns[2].CellType = ct;
                    this.fpSpread1_Sheet1.Columns[2].Locked = false;
                }
                // Only the header caption depends on these branches; a mode string outside the
                // five constants keeps the previous caption.
                if (_LayerMode == SYMBOL)
                {
                    this.fpSpread1_Sheet1.Columns[2].Label = HDRSYMBOL;
                }
                else if (_LayerMode == SOLIDBRUSH || _LayerMode == BRUSH)
                {
                    this.fpSpread1_Sheet1.Columns[2].Label = HDRCOLOR;
                }
                else if (_LayerMode == PEN)
                {
                    this.fpSpread1_Sheet1.Columns[2].Label = HDRPEN;
                }
                else if (this._LayerMode == SIZE)
                {
                    this.fpSpread1_Sheet1.Columns[2].Label = HDRSIZE;
                }
            }
        }

        /// <summary>
        /// Gibt alle RgBrushessortiert nach Ranges in der RGCL zurück
        /// </summary>
        /// <returns></returns>
        public SymeLor.GeoMarketing.Api.RgBrush[] GetBrushes()
        {
            // In PEN and SYMBOL mode a brush is built from the pen's predominant color or the
            // symbol's active color. In SIZE mode or any other mode the entries remain null. The
            // result length always equals _Ranges.Length.
            SymeLor.GeoMarketing.Api.RgBrush[] brushes = new SymeLor.GeoMarketing.Api.RgBrush[this._Ranges.Length];
            for (int i = 0; i < this._Ranges.Length; i++)
            {
                if (this._LayerMode == BRUSH || this._LayerMode == SOLIDBRUSH)
                {
                    brushes[i] = (SymeLor.GeoMarketing.Api.RgBrush)this._Ranges[i].Brush;
                }
                else if (this._LayerMode == PEN)
                {
                    brushes[i] = new SymeLor.GeoMarketing.Api.RgBrush(this._Ranges[i].Pen.PredominantColor);
                }
                else if (this._LayerMode == SYMBOL)
                {
                    brushes[i] = new SymeLor.GeoMarketing.Api.RgBrush(this._Ranges[i].Symbol.ActiveColor);
                }
            }
            return brushes;
        }
        /// <summary>
        /// Gibt alle RgSymbole sortiert nach Ranges in der RGCL zurück
        /// </summary>
        /// <returns></returns>
        public SymeLor.GeoMarketing.Api.RgSymbol[] GetSymbols()
        {
            // Casts each range's symbol regardless of LayerMode, giving one entry per range in
            // range order.
            SymeLor.GeoMarketing.Api.RgSymbol[] symbols = new SymeLor.GeoMarketing.Api.RgSymbol[this._Ranges.Length];
            for (int i = 0; i < this._Ranges.Length; i++)
            {
                symbols[i] = (SymeLor.GeoMarketing.Api.RgSymbol)this._Ranges[i].Symbol;
            }
            return symbols;
        }
        /// <summary>
        /// Gibt alle SgPens sortiert nach Ranges in der RGCL zurück
        /// </summary>
        /// <returns></returns>
        public SymeLor.GeoMarketing.Api.RgPen[] GetPens()
        {
            // Like GetSymbols, this is independent of LayerMode.
            SymeLor.GeoMarketing.Api.RgPen[] pens = new SymeLor.GeoMarketing.Api.RgPen[this._Ranges.Length];
            for (int i = 0; i < this._Ranges.Length; i++)
            {
                pens[i] = (SymeLor.GeoMarketing.Api.RgPen)this._Ranges[i].Pen;
            }
            return pens;
        }

        /// <summary>
        /// Gibt alle Farben sortiert nach Ranges in der RGCL zurück
        /// </summary>
        /// <returns></returns>
        public System.Drawing.Color[] GetColors()
        {
            // Takes the color of the active attribute for the current mode. In SIZE mode or any
            // other mode, entries keep default(Color), which is Color.Empty.
            System.Drawing.Color[] colors = new System.Drawing.Color[this._Ranges.Length];
            for (int i = 0; i < this._Ranges.Length; i++)
            {
                if (this._LayerMode == BRUSH || this._LayerMode == SOLIDBRUSH)
                {
                    colors[i] = this._Ranges[i].Brush.ForeColor;
                }
                else if (this._LayerMode == PEN)
                {
                    colors[i] = this._Ranges[i].Pen.Color;
                }
                else if (this._LayerMode == SYMBOL)
                {
                    colors[i] = this._Ranges[i].Symbol.Color;
                }
            }
            return colors;
        }
        /// <summary>
        /// Holt oder setzt die Ranges
        /// </summary>
        [Browsable(false)]
        public SymeLor.GeoMarketing.Api.Range[] Ranges
        {
            // The setter stores the array reference only. The grid does not change until
            // InitRanges runs, and later grid edits modify the objects in this same array.
            get { return this._Ranges; }
            set { this._Ranges = value; }
        }

        private int _DecimalPlaces;
        /// <summary>
        /// Holt oder setzt die Anzahl Nachkommastellen
        /// </summary>
        [Browsable(false)]
        public int DecimalPlaces
        {
            get { return this._DecimalPlaces; }
            set
            {
                // The stored count is read by format for every bound written to the grid. Bound
                // columns 0 and 1 get RgLargeNumericCellType, which fpSpread1_EditModeOn checks
                // before attaching the key filter.
                _DecimalPlaces = value;
                this.fpSpread1_Sheet1.Columns[0, 1].CellType = new RgLargeNumericCellType(true); // Nachkommastellen
                this.fpSpread1_Sheet1.Columns[0, 1].HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Right;
            }
        }

        /// <summary>
        /// Gibt die Reihenzahl der aktuell aktiven Range zurück
        /// </summary>
        [Browsable(false)]
        public int CurrentRow
        {
            get
            {
                // With no active cell, the last range index is returned, which is -1 when _Ranges
                // is empty.
                if (this.fpSpread1_Sheet1.ActiveCell != null)
                {
                    return this.fpSpread1_Sheet1.ActiveCell.Row.Index;
                }
                else
                {
                    return _Ranges.Length - 1;
                }
            }
        }        

        /// <summary>
        /// Holt oder setzt die Statistiken der Ranges
        /// </summary>
        [Browsable(false)]
        public int[] RangeStats
        {
            // As with Ranges, assigning does not update the grid; InitRangeStats or InitRanges
            // writes the counts.
            get { return _RangeStats; }
            set { _RangeStats = value; }
        }
        
        private string _UnitString = "";
        /// <summary>
        /// Holt oder setzt den Einheiten-Index
        /// </summary>
        public string UnitString
        {
            get { return _UnitString; }
            set
            {
                // Re-assigning the current bounds mode rebuilds the bound column labels with the
                // new unit and recomputes the widths.
                _UnitString = value;
                RangeBoundsMode = _RangeBoundsMode;
            }
        }

        private SymeLor.GeoMarketing.Api.RangeBoundsMode _RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.GreaterA;

        /// <summary>
        /// Holt oder setzt den Grenzenmodus
        /// </summary>
        [Browsable(false)]
        public SymeLor.GeoMarketing.Api.RangeBoundsMode RangeBoundsMode
        {
            get { return _RangeBoundsMode; }
            set
            {
                // One-sided modes relabel only the column that stays visible, and
                // updateColumnWidths then hides the other one; two-sided modes label both. For
                // example, GreaterEqualA with unit " km" gives column 0 the label "≥ a km".
                _RangeBoundsMode = value;
                if (_RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.GreaterA)
                {
                    fpSpread1_Sheet1.Columns[0].Label = "> a" + _UnitString;                    
                }
                else if (_RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.GreaterEqualA)
                {
                    fpSpread1_Sheet1.Columns[0].Label = "\U00002265 a" + _UnitString;                    
                }
                else if (_RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.SmallerA)
                {
                    fpSpread1_Sheet1.Columns[1].Label = "< a" + _UnitString;                    
                }
                else if (_RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.SmallerEqualA)
                {
                    fpSpread1_Sheet1.Columns[1].Label = "\U00002264 a" + _UnitString;                    
                }
                else if (_RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.IncAExcB)
                {
                    fpSpread1_Sheet1.Columns[0].Label = "\U00002265 a" + _UnitString; //">="
                    fpSpread1_Sheet1.Columns[1].Label = "< b" + _UnitString;                    
                }
                else if (_RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.ExcAIncB)
                {
                    fpSpread1_Sheet1.Columns[0].Label = "> a" + _UnitString;
                    fpSpread1_Sheet1.Columns[1].Label = "\U00002264 b" + _UnitString; //"<="
                }
                updateColumnWidths();
            }
        }

        #endregion

        /// <summary>
        /// Wenn die Größe des fpSpread-Controls geändert wird, müssen auch die Spaltenbreiten angepasst werden
        /// </summary>
        private void handle_fpSpread1_SizeChanged(object sender, EventArgs e)
        {
            // Widths depend on the spread width, so every resize recomputes them.
            updateColumnWidths();
        }

        /// <summary>
        /// Passt die Spaltenbreiten so an, dass alle sichtbaren Spalten gleichmäßig ausgenutzt werden 
        /// und nicht sichtbare keinen Platz wegnehmen
        /// </summary>
        private void updateColumnWidths()
        {
            try
            {
                // w reserves the system scrollbar width when the grid's vertical scrollbar is
                // visible, and is 0 otherwise.
                int w = GuiTools.IsVerticalScrollbarVisible(fpSpread1) ? SystemInformation.VerticalScrollBarWidth : 0;

                // With the count column shown, two-sided modes divide the width into quarters and
                // one-sided modes into thirds.
                if (_CountColVisible)
                {
                    fpSpread1_Sheet1.Columns[3].Visible = true;
                    if (_RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.IncAExcB || _RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.ExcAIncB)
                    {
                        fpSpread1_Sheet1.Columns[0].Visible = true;
                        fpSpread1_Sheet1.Columns[1].Visible = true;
                        // Example: width 264 and w 17 give colwidth 247/4 = 61 by integer
                        // division. Columns 3 and 2 get 48.8 each, column 0 gets 68.625, and
                        // column 1 takes the remainder 264-17-166.225-1 = 79.775. The four widths
                        // add up to 246, one pixel less than the available 247.
                        int colwidth = (fpSpread1.Width - w) / 4;
                        fpSpread1_Sheet1.Columns[3].Width = colwidth * 0.8f;
                        fpSpread1_Sheet1.Columns[2].Width = colwidth * 0.8f;
                        fpSpread1_Sheet1.Columns[0].Width = colwidth * 1.125f;
                        fpSpread1_Sheet1.Columns[1].Width = fpSpread1.Width - w - colwidth * 2.725f - 1;
                    }
                    else if (_RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.GreaterA || _RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.GreaterEqualA)
                    {

                        fpSpread1_Sheet1.Columns[0].Visible = true;
                        fpSpread1_Sheet1.Columns[1].Visible = false;
                        // Example: width 264 and w 17 give colwidth 247/3 = 82. Columns 3 and 2
                        // get 57.4 each and column 0 gets the remaining 132.2, filling all 247
                        // pixels; column 1 is hidden and takes no space.
                        int colwidth = (fpSpread1.Width - w) / 3;
                        fpSpread1_Sheet1.Columns[3].Width = colwidth * 0.7f;
                        fpSpread1_Sheet1.Columns[2].Width = colwidth * 0.7f;
                        fpSpread1_Sheet1.Columns[0].Width = fpSpread1.Width - w - colwidth * 1.4f;
                    }
                    else if (_RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.SmallerA || _RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.SmallerEqualA)
                    {
                        fpSpread1_Sheet1.Columns[0].Visible = false;
                        fpSpread1_Sheet1.Columns[1].Visible = true;
                        // Mirror of the lower-bound case: column 1 stays visible and receives the
                        // remainder.
                        int colwidth = (fpSpread1.Width - w) / 3;

                        fpSpread1_Sheet1.Columns[3].Width = colwidth * 0.7f;
                        fpSpread1_Sheet1.Columns[2].Width = colwidth * 0.7f;
                        fpSpread1_Sheet1.Columns[1].Width = fpSpread1.Width - w - colwidth * 1.4f;
                    }
                }
                else
                {
                    // Without the count column, the available width also loses the 3D border on
                    // both sides, and the remaining columns share what is left.
                    fpSpread1_Sheet1.Columns[3].Visible = false;
                    if (_RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.IncAExcB || _RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.ExcAIncB)
                    {
                        fpSpread1_Sheet1.Columns[0].Visible = true;
                        fpSpread1_Sheet1.Columns[1].Visible = true;
                        // Example: width 264, w 17 and a border width of 2 leave 243 pixels, so
                        // colwidth is 81. Column 2 gets 56.7, column 0 gets 93.15 and column 1
                        // gets 243-149.85-1 = 92.15.
                        int colwidth = (fpSpread1.Width - w - 2 * SystemInformation.Border3DSize.Width) / 3;
                        fpSpread1_Sheet1.Columns[2].Width = colwidth * 0.7f;
                        fpSpread1_Sheet1.Columns[0].Width = colwidth * 1.15f;
                        fpSpread1_Sheet1.Columns[1].Width = (fpSpread1.Width - w - 2 * SystemInformation.Border3DSize.Width) - colwidth * 1.85f - 1; //um genau an den Rand ran zu kommen, darf das letze Spaltenbreite nicht ins negative rutschen, sonst wird eine Scrollleiste nötig, die vorher nicht da war;
					}
                    else if (_RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.GreaterA || _RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.GreaterEqualA)
                    {

                        fpSpread1_Sheet1.Columns[0].Visible = true;
                        fpSpread1_Sheet1.Columns[1].Visible = false;
                        // Example: with 243 pixels available, colwidth is 121. Column 2 gets 60.5
                        // and the visible bound column gets the rest, 182.5.
                        int colwidth = (fpSpread1.Width - w - 2 * SystemInformation.Border3DSize.Width) / 2;
                        fpSpread1_Sheet1.Columns[2].Width = colwidth * 0.5f;
                        fpSpread1_Sheet1.Columns[0].Width = (fpSpread1.Width - w - 2 * SystemInformation.Border3DSize.Width) - colwidth * 0.5f; //um genau an den Rand ran zu kommen, darf das letze Spaltenbreite nicht ins negative rutschen, sonst wird eine Scrollleiste nötig, die vorher nicht da war;
					}
                    else if (_RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.SmallerA || _RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.SmallerEqualA)
                    {
                        fpSpread1_Sheet1.Columns[0].Visible = false;
                        fpSpread1_Sheet1.Columns[1].Visible = true;
                        // Same split as the lower-bound case, applied to the upper-bound column.
                        int colwidth = (fpSpread1.Width - w - 2 * SystemInformation.Border3DSize.Width) / 2;
                        fpSpread1_Sheet1.Columns[2].Width = colwidth * 0.5f;
                        fpSpread1_Sheet1.Columns[1].Width = (fpSpread1.Width - w - 2 * SystemInformation.Border3DSize.Width) - colwidth * 0.5f; //um genau an den Rand ran zu kommen, darf das letze Spaltenbreite nicht ins negative rutschen, sonst wird eine Scrollleiste nötig, die vorher nicht da war;
					}
                }
            }
            catch (Exception ex)
            {
                // Layout errors are reported through the shared handler instead of propagating out
                // of a resize event or property setter.
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Wenn ein Wert in den Zellen geändert wird, wird der Wert im _Gridarray aktualisiert
        /// </summary>
        private void fpSpread1_Sheet1_CellChanged(System.Object sender, FarPoint.Win.Spread.SheetViewEventArgs e)
        {
            try
            {
                // Column 2: the type of the new cell value decides which Range member is replaced.
                // Any value that is not a brush, pen or symbol is treated as a size typed into the
                // number cell.
                if (e.Column == 2)
                {
                    if (fpSpread1_Sheet1.Cells[e.Row, e.Column].Value is SymeLor.GeoMarketing.Api.RgBrush)
                    {
                        _Ranges[e.Row].Brush = (SymeLor.GeoMarketing.Api.RgBrush)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value;
                    }
                    else if (fpSpread1_Sheet1.Cells[e.Row, e.Column].Value is SymeLor.GeoMarketing.Api.RgPen)
                    {
                        // The size comparison is made before the pen is replaced, so it compares
                        // against the pen still stored in the range.
                        _sizeChangedFlag = !Tools.NumbersEqual(_Ranges[e.Row].Pen.Size, ((SymeLor.GeoMarketing.Api.RgPen)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value).Size, 0.1f);
                        _Ranges[e.Row].Pen = (SymeLor.GeoMarketing.Api.RgPen)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value;
                    }
                    else if (fpSpread1_Sheet1.Cells[e.Row, e.Column].Value is SymeLor.GeoMarketing.Api.RgSymbol)
                    {
                        _sizeChangedFlag = !Tools.NumbersEqual(_Ranges[e.Row].Symbol.Size, ((SymeLor.GeoMarketing.Api.RgSymbol)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value).Size, 0.1f);
                        _Ranges[e.Row].Symbol = (SymeLor.GeoMarketing.Api.RgSymbol)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value;
                    }
                    else
                    {
                        float newSize;
                        // Text that does not parse puts the stored size back into the cell, so the
                        // range keeps its old value.
                        if (float.TryParse(fpSpread1_Sheet1.Cells[e.Row, e.Column].Text, out newSize))
                            _Ranges[e.Row].Size = newSize;
                        else
                            fpSpread1_Sheet1.Cells[e.Row, e.Column].Value = _Ranges[e.Row].Size;
                    }
                    // PropertyChanged is raised for every column-2 change, including a size that
                    // was put back.
                    firePropertyChanged();
                }
                else if (e.Column == 0)
                {
                    // Edits of a hidden bound column are ignored entirely.
                    if (fpSpread1_Sheet1.Columns[0].Visible)
                    {
                        // Starts at 0, which is kept when the value has any other type or the text
                        // does not parse.
                        decimal newLowValue = 0;

                        if (fpSpread1_Sheet1.Cells[e.Row, e.Column].Value is decimal)
                        {
                            newLowValue = (decimal)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value;
                        }
                        else if (fpSpread1_Sheet1.Cells[e.Row, e.Column].Value is double)
                        {
                            newLowValue = (decimal)((double)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value);
                        }
                        else if (fpSpread1_Sheet1.Cells[e.Row, e.Column].Value is string)
                        {
                            // Text comes from format, so it is parsed with the current culture's
                            // group and decimal separators; for example "1,234.50" gives 1234.5 in
                            // en-US.
                            double result;
                            if (Double.TryParse((string)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value, System.Globalization.NumberStyles.Number,
                                     System.Globalization.NumberFormatInfo.CurrentInfo, out result))
                            {
                                // Values above decimal.MaxValue cannot be converted to decimal, so
                                // they are clamped and the cell is rewritten with the clamped
                                // value.
                                if (result <= (double)Decimal.MaxValue)
                                {
                                    newLowValue = (decimal)result;
                                }
                                else
                                {
                                    newLowValue = Decimal.MaxValue;
                                    fpSpread1_Sheet1.Cells[e.Row, e.Column].Value = format((double)newLowValue);
                                }
                            }
                        }

                        // The Range object held in _Ranges, the same array the Ranges getter
                        // returns, is updated in place.
                        _Ranges[e.Row].LowValue = newLowValue;
                        // In one-sided lower-bound modes, where column 1 is hidden, the edited low
                        // value also becomes the previous range's high value. For example, setting
                        // row 2 to 50 sets row 1's high value to 50; row 0 has no predecessor.
                        if (!fpSpread1_Sheet1.Columns[1].Visible)
                        {
                            if (e.Row > 0)
                            {
                                _Ranges[e.Row - 1].HighValue = newLowValue;
                                // The neighbor's upper bound is also written to the hidden column
                                // 1, so the grid stays equal to _Ranges.
                                fpSpread1_Sheet1.Cells[e.Row - 1, 1].Value = format((double)newLowValue);
                            }
                        }

                        fireRangeChanged();
                    }
                }
                else if (e.Column == 1)
                {
                    if (fpSpread1_Sheet1.Columns[1].Visible)
                    {
                        // Mirror of the column-0 branch, for the upper bound.
                        decimal newHighValue = 0;

                        if (fpSpread1_Sheet1.Cells[e.Row, e.Column].Value is decimal)
                        {
                            newHighValue = (decimal)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value;
                        }
                        else if (fpSpread1_Sheet1.Cells[e.Row, e.Column].Value is double)
                        {
                            newHighValue = (decimal)((double)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value);
                        }
                        else if (fpSpread1_Sheet1.Cells[e.Row, e.Column].Value is string)
                        {
                            double result;
                            if (Double.TryParse((string)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value, System.Globalization.NumberStyles.Number,
                                     System.Globalization.NumberFormatInfo.CurrentInfo, out result))
                            {
                                if (result <= (double)Decimal.MaxValue)
                                {
                                    newHighValue = (decimal)result;
                                }
                                else
                                {
                                    newHighValue = Decimal.MaxValue;
                                    fpSpread1_Sheet1.Cells[e.Row, e.Column].Value = format((double)newHighValue);
                                }
                            }
                        }

                        _Ranges[e.Row].HighValue = newHighValue;
                        if (!fpSpread1_Sheet1.Columns[0].Visible)
                        {
                            // In one-sided upper-bound modes the next range's low value follows
                            // the edited high value; the last row has no successor.
                            if (e.Row < _Ranges.Length-1)
                            {
                                _Ranges[e.Row + 1].LowValue = newHighValue;
                                fpSpread1_Sheet1.Cells[e.Row + 1, 0].Value = format((double)newHighValue);
                            }
                        }

                        fireRangeChanged();
                    }
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Bei einem Linksklick auf die Attributspalte wird der passende Picker geöffnet, ein Klick auf deren Kopf kehrt die Farbrampe um.
        /// Ein Rechtsklick zeigt das Kontextmenü.
        /// </summary>
        private void fpSpread1_CellClick(System.Object sender, FarPoint.Win.Spread.CellClickEventArgs e)
        {
            try
            {
                // A left click in column 2 on the header asks subscribers to reverse the color
                // ramp. On a cell it activates that cell and opens the picker for the current
                // layer mode. SIZE mode has no picker; its cell is edited directly.
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    if (e.Column == 2)
                    {
                        if (e.ColumnHeader)
                        {
                            FireToggleColorRampDirection();
                        }
                        else
                        {
                            fpSpread1_Sheet1.ActiveColumnIndex = e.Column;
                            fpSpread1_Sheet1.ActiveRowIndex = e.Row;

                            if (!e.ColumnHeader)
                            {
                                // The picker receives a Clone of the cell's symbol, and a null
                                // result leaves the cell as it was. A returned symbol is written
                                // into the cell, and CellChanged then stores it in the range and
                                // raises PropertyChanged.
                                if (_LayerMode == SYMBOL)
                                {
                                    //das muss ein Clone sein sonst wird dasselbe Objekt im letzten Range verwendet aus dem das RgSymbol eigentlich nur kopiert wird (siehe Fehler 591)
                                    SymeLor.GeoMarketing.Api.RgSymbol rgs = Dialogs.PickSymbol(this.ParentForm, this, (SymeLor.GeoMarketing.Api.RgSymbol)((SymeLor.GeoMarketing.Api.RgSymbol)this.fpSpread1_Sheet1.Cells[e.Row, 2].Value).Clone(), true);
                                    if (rgs != null)
                                    {
                                        // A symbol set to use both its original color and a
                                        // variable color is switched to a fixed color, taking
                                        // VariableColor as its Color.
                                        if (rgs.UsesOriginalColor && rgs.UsesVariableColor)
                                        {
                                            rgs.UsesOriginalColor = false;
                                            rgs.Color = rgs.VariableColor;
                                        }
                                        this.fpSpread1_Sheet1.Cells[e.Row, 2].Value = rgs;
                                        fpSpread1.Refresh();
                                    }
                                }
                                else if (_LayerMode == PEN)
                                {
                                    //das muss ein Clone sein sonst wird dasselbe Objekt im letzten Range verwendet aus dem das RgPen eigentlich nur kopiert wird (siehe Fehler 591)
                                    SymeLor.GeoMarketing.Api.RgPen rgp = Dialogs.PickPen(this.ParentForm, this, (SymeLor.GeoMarketing.Api.RgPen)((SymeLor.GeoMarketing.Api.RgPen)this.fpSpread1_Sheet1.Cells[e.Row, 2].Value).Clone());
                                    if (rgp != null)
                                    {
                                        this.fpSpread1_Sheet1.Cells[e.Row, 2].Value = rgp;
                                        fpSpread1.Refresh();
                                    }
                                }
                                else if (_LayerMode == BRUSH)
                                {
                                    //das muss ein Clone sein sonst wird dasselbe Objekt im letzten Range verwendet aus dem das RgBrush eigentlich nur kopiert wird (siehe Fehler 591)
                                    SymeLor.GeoMarketing.Api.RgBrush rgb = Dialogs.PickBrush(this.ParentForm, this, (SymeLor.GeoMarketing.Api.RgBrush)((SymeLor.GeoMarketing.Api.RgBrush)this.fpSpread1_Sheet1.Cells[e.Row, 2].Value).Clone());
                                    if (rgb != null)
                                    {
                                        this.fpSpread1_Sheet1.Cells[e.Row, 2].Value = rgb;
                                        fpSpread1.Refresh();
                                    }
                                }
                                else if (_LayerMode == SOLIDBRUSH)
                                {
                                    // SOLIDBRUSH edits only the fore color. The color dialog works
                                    // on a local copy passed by ref, and the brush is cloned and
                                    // changed only when the dialog returns OK.
                                    System.Drawing.Color selectedColor = ((SymeLor.GeoMarketing.Api.RgBrush)this.fpSpread1_Sheet1.Cells[e.Row, 2].Value).ForeColor;
                                    var dr = Dialogs.PickSolidColor(this.ParentForm, this, ref selectedColor);
                                    if (dr == DialogResult.OK)
                                    {
                                        //das muss ein Clone sein sonst wird dasselbe Objekt im letzten Range verwendet aus dem das RgBrush eigentlich nur kopiert wird (siehe Fehler 591)
                                        SymeLor.GeoMarketing.Api.RgBrush rgb = ((SymeLor.GeoMarketing.Api.RgBrush)((SymeLor.GeoMarketing.Api.RgBrush)this.fpSpread1_Sheet1.Cells[e.Row, 2].Value).Clone());
                                        rgb.ForeColor = selectedColor;
                                        this.fpSpread1_Sheet1.Cells[e.Row, 2].Value = rgb;
                                        fpSpread1.Refresh();
                                    }
                                }
                            }
                        }
                    }
                }
                else if (e.Button == System.Windows.Forms.MouseButtons.Right && _ShowContextMenu && e.Column < 3)
                {
                    // A right click opens the save/load popup only when ShowContextMenu is set and
                    // the click is not on count column 3. The click point is converted to screen
                    // coordinates relative to this control.
                    _RangeMenu.ShowPopup(this.PointToScreen(new System.Drawing.Point(e.X, e.Y)), this.ParentForm);
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        public event System.EventHandler ToggleColorRampDirection;

        /// <summary>
        /// Raised with null EventArgs, so handlers must not use their e argument.
        /// </summary>
        private void FireToggleColorRampDirection()
        {
            if (ToggleColorRampDirection != null)
            {
                ToggleColorRampDirection(this, null);
            }
        }

        /// <summary>
        /// Berechnet die linke obere Position bei der ein Dialog/Menü im Moment anzeigt werden soll.
        /// Der Bildschirm wird bei der Positionsberechnung berücksichtigt
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private System.Drawing.Point getLocation(System.Windows.Forms.Control c)
        {
            // Starts at the mouse position and moves left or up when c would extend past the
            // screen of this control. Example: screen right 1920, mouse X 1800 and c.Width 300
            // give 2100 > 1920, so X becomes 1920 - 350 = 1570. The vertical correction uses a
            // margin of 75 instead of 50.
            System.Drawing.Point loc = System.Windows.Forms.Control.MousePosition;

            if (loc.X + c.Width > System.Windows.Forms.Screen.FromControl(this).Bounds.Right)
                loc.X = System.Windows.Forms.Screen.FromControl(this).Bounds.Right - (c.Width + 50);

            if (loc.Y + c.Height > System.Windows.Forms.Screen.FromControl(this).Bounds.Bottom)
                loc.Y = System.Windows.Forms.Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);

            return loc;
        }

        /// <summary>
        /// Speichert/Lädt die Klassen-Einstellungen in eine Datei
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ultraToolbarsManager1_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            // Dispatches on the tool key. Both file methods return their stream still open, or
            // null after a cancel or error, so closing it here ends the file access.
            try
            {
                System.IO.FileStream fs = null;
                if (e.Tool.Key == "LoadRanges")
                {
                    fs = LoadRangesFromFile();
                }
                else if (e.Tool.Key == "SaveRanges")
                {
                    fs = SaveRangesToFile();
                }                
                if (fs != null)
                    fs.Close();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Returns null when the dialog is cancelled or writing fails; otherwise the caller
        /// receives the still-open stream and must close it.
        /// </summary>
        public System.IO.FileStream SaveRangesToFile()
        {
            System.IO.FileStream fs = null;
            if (this.saveRangesDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    string fileName = this.saveRangesDialog.FileName;
					// The extension comparison ignores case. A name with a different extension
					// gets the configured extension appended rather than replaced, so "ranges.txt"
					// becomes "ranges.txt." followed by that extension.
					if (System.IO.Path.GetExtension(fileName).ToLower(System.Globalization.CultureInfo.InvariantCulture) != "." + GuiManager.StringTable.Get("DlgExtension_Ranges"))
					{
						fileName = fileName + "." + GuiManager.StringTable.Get("DlgExtension_Ranges");
					}
                    // FileMode.Create overwrites an existing file of that name.
                    fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create);
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    // Two objects are written in a fixed order, the bounds mode and then the
                    // prepared range array; LoadRangesFromFile reads them back in the same order.
                    bf.Serialize(fs, _RangeBoundsMode);
                    bf.Serialize(fs, prepareForSave(_Ranges));
                }
                catch (Exception ex) {
                    // The error is reported, the partial stream is closed with any close error
                    // swallowed, and null is returned.
                    GuiTools.HandleUnexpectedException(this, ex);
                    if (fs != null)
                    {
                        try
                        {
                            fs.Close();
                        }
                        catch
                        {
                        }
                        fs = null;
                    }
                }
            }
			return fs;
        }


        private SymeLor.GeoMarketing.Api.Range[] prepareForSave(SymeLor.GeoMarketing.Api.Range[] oldRanges)
        {
            // Builds the array to save from a Clone() of each range. In BRUSH, PEN and SYMBOL mode
            // the active attribute's color is copied into the other two attributes, so the saved
            // file carries the same color for all three attributes of each range. Other modes save
            // the clones unchanged.
            SymeLor.GeoMarketing.Api.Range[] newRanges = new SymeLor.GeoMarketing.Api.Range[oldRanges.Length];
            for (int i = 0; i < newRanges.Length; i++)
            {

                SymeLor.GeoMarketing.Api.Range r = (SymeLor.GeoMarketing.Api.Range)oldRanges[i].Clone();

                if (LayerMode == BRUSH)
                {
                    r.Symbol.Color = r.Brush.ForeColor;
                    r.Pen.Color = r.Brush.ForeColor;
                }
                else if (LayerMode == PEN)
                {
                    r.Symbol.Color = r.Pen.Color;
                    r.Brush.ForeColor = r.Pen.Color;
                }
                else if (LayerMode == SYMBOL)
                {
                    r.Brush.ForeColor = r.Symbol.Color;
                    r.Pen.Color = r.Symbol.Color;
                }

                newRanges[i] = r;
            }
            return newRanges;
        }

        /// <summary>
        /// Same stream ownership as SaveRangesToFile: null after a cancel or failure, otherwise an
        /// open stream that the caller closes.
        /// </summary>
        public System.IO.FileStream LoadRangesFromFile()
        {
            System.IO.FileStream fs = null;
            if (this.loadRangesDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // The file is opened read-only, and the binder from StarDistControl is set on
                    // the formatter before any object is read.
                    fs = new System.IO.FileStream(this.loadRangesDialog.FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    bf.Binder = new Presentations.StarDistControl.LegendSettingsBinder();
                    // Reads in the order SaveRangesToFile writes. A file with another layout fails
                    // the cast or the deserialization and ends in the catch block.
                    SymeLor.GeoMarketing.Api.RangeBoundsMode rbm = (SymeLor.GeoMarketing.Api.RangeBoundsMode)bf.Deserialize(fs);
                    SymeLor.GeoMarketing.Api.Range[] ranges = (SymeLor.GeoMarketing.Api.Range[])bf.Deserialize(fs);
                    // Loaded data is not put into _Ranges or the grid here; RangesLoaded
                    // subscribers decide what to do with it.
                    fireRangesLoaded(rbm, ranges);
                }
                catch (Exception ex) {
                    GuiTools.HandleUnexpectedException(this, ex);
					if (fs != null)
                    {
                        try
                        {
                            fs.Close();
                        }
                        catch
                        {
                        }
                        fs = null;
                    }
                }
            }
			return fs;
        }

        /// <summary>
        /// Feuert einen Event, welcher angibt, dass die Ranges geladen wurden.
        /// </summary>
        /// <param name="ranges"></param>
        private void fireRangesLoaded(SymeLor.GeoMarketing.Api.RangeBoundsMode rbm, SymeLor.GeoMarketing.Api.Range[] ranges)
        {
            // Does nothing without subscribers. Unlike the other fire methods, it ignores
            // _Initializing.
            if (RangesLoaded != null)
            {
                RangesLoaded(rbm, ranges);
            }
        }

        /// <summary>
        /// Feuert einen Event, welcher angibt, dass sich die Eigenschaften geändert haben
        /// </summary>
        private void firePropertyChanged()
        {
            // Silent while _Initializing is true, that is, before the first InitRanges has
            // finished and during each later InitRanges.
            if (!_Initializing)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new EventArgs());
            }
        }

        #region Private stuff

        private void fpSpread1_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter on a cell in column 2 opens the same pickers as a left click, but only for
                // SYMBOL, PEN and BRUSH; SOLIDBRUSH and SIZE do nothing here. A picked symbol is
                // stored as returned, without the color adjustment the click path makes.
                if (this.fpSpread1_Sheet1.ActiveCell != null && this.fpSpread1_Sheet1.ActiveCell.Column.Index == 2)
                {
                    if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
                    {
                        int rc = this.fpSpread1_Sheet1.ActiveCell.Row.Index;
                        if (_LayerMode == SYMBOL)
                        {
                            SymeLor.GeoMarketing.Api.RgSymbol rgs = Dialogs.PickSymbol(this.ParentForm, this, (SymeLor.GeoMarketing.Api.RgSymbol)((SymeLor.GeoMarketing.Api.RgSymbol)this.fpSpread1_Sheet1.Cells[rc, 2].Value).Clone(), true);
                            if (rgs != null)
                            {
                                this.fpSpread1_Sheet1.Cells[rc, 2].Value = rgs;
                                fpSpread1.Refresh();
                            }
                        }
                        else if (_LayerMode == PEN)
                        {
                            SymeLor.GeoMarketing.Api.RgPen rgp = Dialogs.PickPen(this.ParentForm, this, (SymeLor.GeoMarketing.Api.RgPen)((SymeLor.GeoMarketing.Api.RgPen)this.fpSpread1_Sheet1.Cells[rc, 2].Value).Clone());
                            if (rgp != null)
                            {
                                this.fpSpread1_Sheet1.Cells[rc, 2].Value = rgp;
                                fpSpread1.Refresh();
                            }
                        }
                        else if (_LayerMode == BRUSH)
                        {
                            SymeLor.GeoMarketing.Api.RgBrush rgb = Dialogs.PickBrush(this.ParentForm, this, (SymeLor.GeoMarketing.Api.RgBrush)((SymeLor.GeoMarketing.Api.RgBrush)this.fpSpread1_Sheet1.Cells[rc, 2].Value).Clone());
                            if (rgb != null)
                            {
                                this.fpSpread1_Sheet1.Cells[rc, 2].Value = rgb;
                                fpSpread1.Refresh();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
        private string format(double val)
        {
            // Builds a format such as "{0:n2}" from _DecimalPlaces and applies the current
            // culture, so 1234.5 becomes "1,234.50" in en-US and "1.234,50" in de-DE.
            return String.Format("{0:n"+_DecimalPlaces+"}", val);
        }
        private void fpSpread1_EditModeOn(object sender, EventArgs e)
        {
            try
            {
                Control c = fpSpread1.EditingControl;
                // The key filter is attached only for cells of type RgLargeNumericCellType, which
                // DecimalPlaces installs on the bound columns; other editors are left alone.
                if (c != null && fpSpread1.ActiveSheet.ActiveCell.Column.CellType is RgLargeNumericCellType)
                {
                    _EditingControl = (GeneralEditor)c;
                    _EditingControl.KeyPress += new KeyPressEventHandler(_EditingControl_KeyPress);
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void fpSpread1_EditModeOff(object sender, EventArgs e)
        {
            try
            {
                // Detaches the handler from the editor hooked in fpSpread1_EditModeOn, so a reused
                // editor does not collect duplicate handlers.
                if (_EditingControl != null)
                {
                    _EditingControl.KeyPress -= _EditingControl_KeyPress;
                    _EditingControl = null;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
        void _EditingControl_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // Backspace (char 8), '-' and '+' always pass through to the editor unchanged.
                if (e.KeyChar == 8 || (e.KeyChar == '-') || (e.KeyChar == '+')) //für das Sonderzeichen '+' wird nichts gemacht so wie schon im LargeNumericEditor, 
                {                              //allerdings ist das nichts besseres als der hier verwendete NumericEditor; bei keyPressEvent des
                    e.Handled = false;         //LargeNumericEditors wird der Wert mit dem '+' nur nicht korrekt weitervergabeitet, d.h. 
                    return;                    //beim Keypress Event bleibt der alt Wert erhalten -> hier nachgebildet, obwohl
                }                              //das '+' Zeichen nicht angezeigt wird.

                // A digit, or a character found in the current culture's decimal separator, is
                // accepted; for example ',' in de-DE or '.' in en-US. Anything else, including
                // group separators and letters, is swallowed by setting Handled.
                bool isNumber = Char.IsDigit(e.KeyChar);
                string swapChar = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                bool isNegSign = (swapChar.IndexOf(e.KeyChar) == -1) ? false : true;

                if (!isNumber && !isNegSign)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
        #endregion

        /// <summary>
        /// Feuert einen Event, welcher angibt, dass sich die Ranges geändert haben
        /// </summary>
        private void fireRangeChanged()
        {
            // Same suppression window as firePropertyChanged: nothing is raised while
            // _Initializing is true.
            if (!_Initializing)
            {
                if (RangeChanged != null)
                    RangeChanged(this, new EventArgs());
            }
        }
        bool _CountColVisible = true;
        /// <summary>
        /// Toggling the count column takes effect at once, because updateColumnWidths both shows or
        /// hides it and redistributes the width.
        /// </summary>
        public void SetCountColVisible(bool visible)
        {
            _CountColVisible = visible;
            updateColumnWidths();
        }
		private void fpSpread1_TextTipFetch(object sender, FarPoint.Win.Spread.TextTipFetchEventArgs e)
		{
			// The header of column 2 shows a tip about its click action. Tips are shown for bound
			// columns 0 and 1 and suppressed for columns 2 and 3.
			if (e.ColumnHeader && e.Column == 2)
			{
				e.ShowTip = true;
				e.TipText = GuiManager.StringTable.Get("ClickToReverseColors");
			}
			else
			{
				if (e.Column > 1)
				{
					// Spalten 'Anzahl', 'Symbol' und 'Größe', 'Pen' und 'Farbe'
					e.ShowTip = false;
				}
				else
				{
					// Spalten 'Min' und 'Max'
					e.ShowTip = true;
				}
			}
		}
    }
}
