/*
 * Lets the user set up a grid of up to four by four cells, each holding a brush, a pen and a
 * symbol, together with the class break values along both axes. Fourteen text boxes show seven
 * break values per axis, kept in _AllXValues and _AllYValues; XValues and YValues expose the
 * subset chosen by ColumnCount and RowCount, and loadValues writes both arrays back into the
 * boxes. panel1 paints one preview per visible cell according to LayerType, with the object count
 * from SetObjectCount. Left clicks open a picker for a cell, and right clicks open color-ramp
 * menus that restyle a whole row, column or diagonal, with ValueChanged or AttributeChanged raised
 * afterwards. Internally row 0 is the top row, while the public array properties and
 * SetObjectCount treat row 0 as the bottom row and flip rows on every copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    using LayerType = SymeLor.GeoMarketing.Api.LayerType;
    /// <summary>
    /// A user control showing a portfolio grid for setting the appearance of e.g. a bubble layer.
    /// </summary>
    internal class PortfolioControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Base colors for all available portfolio brushes/symbols/pens.
        /// </summary>
        private Color[,] _BaseColors = 
            new Color[4,4] { { Color.FromArgb(  0, 120,   0), Color.FromArgb(120, 120,   0), Color.FromArgb(120,  60,   0), Color.FromArgb(120,   0,   0)}, 
                             { Color.FromArgb(  0, 180,   0), Color.FromArgb(180, 180,   0), Color.FromArgb(180,  90,   0), Color.FromArgb(180,   0,   0)}, 
                             { Color.FromArgb(  0, 255,   0), Color.FromArgb(255, 255,   0), Color.FromArgb(255, 127,   0), Color.FromArgb(255,   0,   0)},
                             { Color.FromArgb(150, 255, 150), Color.FromArgb(255, 255, 150), Color.FromArgb(255, 200, 150), Color.FromArgb(255, 150, 150)} };

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Grid surface. panel1_Paint draws on it and panel1_MouseDown handles clicks on it; its
        /// width and height set the cell size and the layout of the break boxes.
        /// </summary>
        private System.Windows.Forms.Panel panel1;

        /// <summary>
        /// The seven Y boxes map to _AllYValues indices 0 to 6 in the order Lower, LowerFourth,
        /// LowerThird, Center, UpperThird, UpperFourth, Upper; tb_TextChanged, loadValues and
        /// setRowVisibility all depend on this mapping.
        /// </summary>
        private System.Windows.Forms.TextBox tbUpperY;
        private System.Windows.Forms.TextBox tbLowerY;
        private System.Windows.Forms.TextBox tbCenterY;
        private System.Windows.Forms.TextBox tbUpperThirdY;
        private System.Windows.Forms.TextBox tbLowerThirdY;
        private System.Windows.Forms.TextBox tbLowerFourthY;
        private System.Windows.Forms.TextBox tbUpperFourthY;
        /// <summary>
        /// Narrow strip to the left of the grid, where panel2_Paint draws _YAxisColName rotated.
        /// </summary>
        private System.Windows.Forms.Panel panel2;
        /// <summary>
        /// The seven X boxes map to _AllXValues indices 0 to 6 in the same order as the Y boxes;
        /// the two fourth boxes sit on a second row below the others.
        /// </summary>
        private System.Windows.Forms.TextBox tbLowerX;
        private System.Windows.Forms.TextBox tbUpperX;
        private System.Windows.Forms.TextBox tbCenterX;
        private System.Windows.Forms.TextBox tbLowerThirdX;
        private System.Windows.Forms.TextBox tbUpperThirdX;
        private System.Windows.Forms.TextBox tbLowerFourthX;
        private System.Windows.Forms.TextBox tbUpperFourthX;
        private System.Windows.Forms.ToolTip toolTip1;
        /// <summary>
        /// Strip below the X boxes where panel3_Paint draws _XAxisColName; setColumnVisibility
        /// moves it lower when the second row of X boxes is shown.
        /// </summary>
        private System.Windows.Forms.Panel panel3;

        /// <summary>
        /// Hosts the right-click popup menu and delivers its clicks to
        /// ultraToolbarsManager1_ToolClick.
        /// </summary>
        private UltraToolbarsManager ultraToolbarsManager1;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _PortfolioControl_Toolbars_Dock_Area_Left;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _PortfolioControl_Toolbars_Dock_Area_Right;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _PortfolioControl_Toolbars_Dock_Area_Top;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _PortfolioControl_Toolbars_Dock_Area_Bottom;

        /// <summary>
        /// Cell under the last mouse-down, in internal coordinates where Y 0 is the top row; the
        /// ramp tools read it to decide which row, column or diagonal to fill.
        /// </summary>
        private Point _Clicked = new Point(-1, -1);
        /// <summary>
        /// Visible grid size. Only 2, 3 and 4 have text box layouts and break mappings, and the
        /// cell arrays have room for at most 4.
        /// </summary>
        private int _Rows = 2;
        private int _Columns = 2;
        /// <summary>
        /// Object count per visible cell, in internal coordinates; it is reallocated to zeros
        /// whenever RowCount or ColumnCount is set.
        /// </summary>
        private int[,] _RangeCount = new int[2, 2];

        /// <summary>
        /// Cell styles are kept for a full 4x4 grid, and only the top-left ColumnCount x RowCount
        /// block is shown. The other cells keep their settings, so shrinking the grid and growing
        /// it again brings the earlier styles back.
        /// </summary>
        [NonSerialized]
        private RgBrush[,] _Brushes = new RgBrush[4, 4];
        [NonSerialized]
        private RgPen[,] _Pens = new RgPen[4, 4];
        [NonSerialized]
        private RgSymbol[,] _Symbols = new RgSymbol[4, 4];

        /// <summary>
        /// Popup menu holding the Horizontal, Vertikal and Diagonal ramp tools, built in the
        /// constructor.
        /// </summary>
        private PopupMenuTool _ContextMenu;
        /// <summary>
        /// Color-ramp dialog created by init; the ramp tools set its ColorCount and location before
        /// each use.
        /// </summary>
        private frmColorRampSelect _FormColorRampSelect;
        /// <summary>
        /// Decides which of the three cell arrays panel1 paints and which picker or ramp branch
        /// applies.
        /// </summary>
        private LayerType _LayerType;
        private string _XAxisColName = "";
        private string _YAxisColName = "";

        /// <summary>
        /// Seven break values per axis, indexed 0 (lower) to 6 (upper). Slots that the current row
        /// or column count does not use are still kept and shown in hidden boxes.
        /// </summary>
        private decimal[] _AllXValues = new decimal[7];
        private decimal[] _AllYValues = new decimal[7];
        /// <summary>
        /// Number of decimal places used by loadValues for the N format of each axis.
        /// </summary>
        private int _XDecimals = 2;
        private int _YDecimals = 2;

        /// <summary>
        /// While true, neither event is raised and tb_TextChanged ignores edits; loadValues sets it
        /// for its own duration.
        /// </summary>
        private bool _SettingValues = false;
        /// <summary>
        /// Set when a pen or symbol picked in panel1_MouseDown has a different size than before;
        /// GetSizeChangedFlag reads it and can clear it.
        /// </summary>
        private bool _sizeChanged = false;

        /// <summary>
        /// ValueChanged covers the break values and the row or column count, while AttributeChanged
        /// covers the cell brushes, pens and symbols.
        /// </summary>
        public event EventHandler ValueChanged;
        public event EventHandler AttributeChanged;

        #region Events

        /// <summary>
        /// Gets the value of the flag indicating, that the size was changed for at least one portfolio element since the last reset.
        /// </summary>
        /// <param name="resetFlag">wether or not to reset the falg value as well</param>
        /// <returns>false for no changes, true for changes</returns>
        public bool GetSizeChangedFlag(bool resetFlag)
        {
            bool temp = _sizeChanged;
            if(resetFlag)
                _sizeChanged = false;
            return temp;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Changing the decimals reformats all boxes at once and raises no event.
        /// </summary>
        [Browsable(false)]
        public int XDecimals {
            set {
                _XDecimals = value;

                loadValues();
            }
            get {
                return _XDecimals;
            }
        }

        [Browsable(false)]
        public int YDecimals {
            set {
                _YDecimals = value;

                loadValues();
            }
            get {
                return _YDecimals;
            }
        }

        /// <summary>
        /// Callers can set this to true around a batch of property assignments so that ValueChanged
        /// and AttributeChanged stay quiet until they reset it.
        /// </summary>
        public bool SettingValues {
            get {
                return _SettingValues;
            }
            set {
                _SettingValues = value;
            }
        }

        /// <summary>
        /// The getter copies the visible cells with rows flipped, so external row 0 is the bottom
        /// row on screen and internal row 0 is the top row; each cell is a Clone() of the stored
        /// brush.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public RgBrush[,] Brushes {
            get {
                RgBrush[,] temp = new RgBrush[_Columns, _Rows];
                for (int y = 0; y < _Rows; y++)
                {
                    for (int x = 0; x < _Columns; x++)
                    {
                       // With 3 rows, internal rows 0, 1 and 2 land at external rows 2, 1 and 0.
                       temp[x, _Rows - y - 1] = (RgBrush)_Brushes[x, y].Clone();
                    }
                }
                return temp;
            }
            // The setter copies Clone() results in the same flipped order. Entries outside the
            // current grid are skipped, and a smaller array leaves the remaining cells as they
            // were. This setter only repaints and raises no AttributeChanged.
            set {
                for (int y = 0; y < value.GetLength(1); y++)
                {
                    for (int x = 0; x < value.GetLength(0); x++)
                    {
                        if(x < _Columns && y < _Rows)
                            _Brushes[x, _Rows - y - 1] = (RgBrush)value[x, y].Clone();
                    }
                }

                panel1.Refresh();

            }
        }

        /// <summary>
        /// Uses the same flipped, cloned mapping as Brushes; the setter also raises
        /// AttributeChanged unless SettingValues is true.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public RgPen[,] Pens {
            get {
				RgPen[,] temp = new RgPen[_Columns, _Rows];
                for (int y = 0; y < _Rows; y++)
                {
                    for (int x = 0; x < _Columns; x++)
                    {
                        temp[x, _Rows - y - 1] = (RgPen)_Pens[x, y].Clone();
                    }
                }
                return temp;
            }
            set {
                for (int y = 0; y < value.GetLength(1); y++)
                {
                    for (int x = 0; x < value.GetLength(0); x++)
                    {
                        if (x < _Columns && y < _Rows)
                            _Pens[x, _Rows - y - 1] = (RgPen)value[x, y].Clone();
                    }
                }

                panel1.Refresh();
                fireAttributeChanged();
            }
        }

        /// <summary>
        /// Uses the same flipped, cloned mapping as Brushes; the setter also raises
        /// AttributeChanged unless SettingValues is true.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public RgSymbol[,] Symbols {
            get {
                RgSymbol[,] temp = new RgSymbol[_Columns, _Rows];
                for (int y = 0; y < _Rows; y++)
                {
                    for (int x = 0; x < _Columns; x++)
                    {
                        temp[x, _Rows - y - 1] = (RgSymbol)_Symbols[x, y].Clone();
                    }
                }
                return temp;
            }
            set {
                for (int y = 0; y < value.GetLength(1); y++)
                {
                    for (int x = 0; x < value.GetLength(0); x++)
                    {
                        if (x < _Columns && y < _Rows)
                            _Symbols[x, _Rows - y - 1] = (RgSymbol)value[x, y].Clone();
                    }
                }

                panel1.Refresh();
                fireAttributeChanged();
            }
        }

        /// <summary>
        /// Only the label strip below the grid is repainted; the grid itself does not change.
        /// </summary>
        public string XAxisColName {
            get {
                return _XAxisColName;
            }
            set {
                _XAxisColName = value;
                panel3.Refresh();
            }
        }

        public string YAxisColName {
            get {
                return _YAxisColName;
            }
            set {
                _YAxisColName = value;
                panel2.Refresh();
            }
        }

        /// <summary>
        /// Stores the counts with the same bottom-row-first flip as Brushes, into _RangeCount sized
        /// by the current grid. The input must not be larger than ColumnCount x RowCount, otherwise
        /// the indexing throws. Call it after setting RowCount and ColumnCount, because those
        /// setters clear the counts.
        /// </summary>
        public void SetObjectCount(int[,] values) {
            for (int y = 0; y < values.GetLength(1); y++) {
                for (int x = 0; x < values.GetLength(0); x++) {
                    _RangeCount[x, _Rows - y - 1] = values[x, y];
                }
            }

            panel1.Refresh();
        }

        /// <summary>
        /// Returns ColumnCount + 1 breaks taken from the seven stored slots: 2 columns use slots 0,
        /// 3 and 6; 3 columns use 0, 2, 4 and 6; 4 columns use 0, 1, 3, 5 and 6. For any other
        /// column count the array stays all zeros.
        /// </summary>
        [Browsable(false)]
        public decimal[] XValues {
            get {
                decimal[] temp = new decimal[_Columns + 1];
                if (_Columns == 2)
                {
                    temp[0] = _AllXValues[0];
                    temp[1] = _AllXValues[3];
                    temp[2] = _AllXValues[6];
                }
                else if (_Columns == 3)
                {
                    temp[0] = _AllXValues[0];
                    temp[1] = _AllXValues[2];
                    temp[2] = _AllXValues[4];
                    temp[3] = _AllXValues[6];
                }
                else if (_Columns == 4)
                {
                    temp[0] = _AllXValues[0];
                    temp[1] = _AllXValues[1];
                    temp[2] = _AllXValues[3];
                    temp[3] = _AllXValues[5];
                    temp[4] = _AllXValues[6];
                }

                return temp;
            }
            // Accepts 3, 4 or 5 breaks, stores them in the slots the getter reads for 2, 3 or 4
            // columns, and fills the remaining slots by interpolation. Other lengths store nothing
            // but still raise ValueChanged and reload the boxes.
            set {
                if (value.Length == 3)
                {
                    _AllXValues[0] = value[0];
                    _AllXValues[3] = value[1];
                    _AllXValues[6] = value[2];
                    // With [0, 100, 200] the filled slots become 1 = 50, 2 = 66, 4 = 133 and 5 =
                    // 150.
                    _AllXValues[1] = value[0] + (value[1] - value[0]) * 0.5M;
                    _AllXValues[2] = value[0] + (value[1] - value[0]) * 0.66M;
                    _AllXValues[4] = value[1] + (value[2] - value[1]) * 0.33M;
                    _AllXValues[5] = value[1] + (value[2] - value[1]) * 0.5M;
                }
                else if (value.Length == 4)
                {
                    // With [0, 30, 60, 90] the filled slots become 1 = 22.5, 3 = 45 and 5 = 67.5;
                    // slots 1 and 5 are fractions of the whole range, not of their neighbouring
                    // breaks.
                    _AllXValues[0] = value[0];
                    _AllXValues[2] = value[1];
                    _AllXValues[4] = value[2];
                    _AllXValues[6] = value[3];
                    _AllXValues[1] = value[0] + (value[3] - value[0]) * 0.25M;
                    _AllXValues[3] = value[1] + (value[2] - value[1]) * 0.5M;
                    _AllXValues[5] = value[0] + (value[3] - value[0]) * 0.75M;
                }
                else if (value.Length == 5)
                {
                    // With [0, 10, 50, 90, 100] the filled slots become 2 = 33 and 4 = 66.5.
                    _AllXValues[0] = value[0];
                    _AllXValues[1] = value[1];
                    _AllXValues[3] = value[2];
                    _AllXValues[5] = value[3];
                    _AllXValues[6] = value[4];
                    _AllXValues[2] = value[0] + (value[2] - value[0]) * 0.66M;
                    _AllXValues[4] = value[2] + (value[4] - value[2]) * 0.33M;
                }

                // The event is raised before the boxes are rewritten; loadValues then shows every
                // slot, including the interpolated ones.
                fireValueChanged();
                loadValues();
            }
        }

        /// <summary>
        /// Same slot mapping and interpolation as XValues, driven by RowCount and applied to
        /// _AllYValues.
        /// </summary>
        [Browsable(false)]
        public decimal[] YValues {
            get {
                decimal[] temp = new decimal[_Rows + 1];
                if (_Rows == 2)
                {
                    temp[0] = _AllYValues[0];
                    temp[1] = _AllYValues[3];
                    temp[2] = _AllYValues[6];
                }
                else if (_Rows == 3)
                {
                    temp[0] = _AllYValues[0];
                    temp[1] = _AllYValues[2];
                    temp[2] = _AllYValues[4];
                    temp[3] = _AllYValues[6];
                }
                else if (_Rows == 4)
                {
                    temp[0] = _AllYValues[0];
                    temp[1] = _AllYValues[1];
                    temp[2] = _AllYValues[3];
                    temp[3] = _AllYValues[5];
                    temp[4] = _AllYValues[6];
                }

                return temp;
            }
            set {
                if (value.Length == 3)
                {
                    _AllYValues[0] = value[0];
                    _AllYValues[3] = value[1];
                    _AllYValues[6] = value[2];
                    _AllYValues[1] = value[0] + (value[1] - value[0]) * 0.50M;
                    _AllYValues[2] = value[0] + (value[1] - value[0]) * 0.66M;
                    _AllYValues[4] = value[1] + (value[2] - value[1]) * 0.33M;
                    _AllYValues[5] = value[1] + (value[2] - value[1]) * 0.50M;
                }
                else if (value.Length == 4)
                {
                    _AllYValues[0] = value[0];
                    _AllYValues[2] = value[1];
                    _AllYValues[4] = value[2];
                    _AllYValues[6] = value[3];
                    _AllYValues[1] = value[0] + (value[3] - value[0]) * 0.25M;
                    _AllYValues[3] = value[1] + (value[2] - value[1]) * 0.5M;
                    _AllYValues[5] = value[0] + (value[3] - value[0]) * 0.75M;
                }
                else if (value.Length == 5)
                {
                    _AllYValues[0] = value[0];
                    _AllYValues[1] = value[1];
                    _AllYValues[3] = value[2];
                    _AllYValues[5] = value[3];
                    _AllYValues[6] = value[4];
                    _AllYValues[2] = value[0] + (value[2] - value[0]) * 0.66M;
                    _AllYValues[4] = value[2] + (value[4] - value[2]) * 0.33M;
                }

                fireValueChanged();
                loadValues();
            }
        }

        /// <summary>
        /// Parses through double with NumberStyles.Any in the current culture, so group separators,
        /// currency symbols and exponents are accepted. On failure it returns decimal.MinValue,
        /// which tb_TextChanged checks. A parsed value outside the range of decimal makes the cast
        /// throw OverflowException.
        /// </summary>
        private decimal getDecValue(string decString) {
            double decNum = 0;
            if(Double.TryParse(decString, NumberStyles.Any, NumberFormatInfo.CurrentInfo, out decNum))
                return (decimal)decNum;

            return decimal.MinValue;
        }

        /// <summary>
        /// Setting it repaints the grid with the matching array; the stored brushes, pens and
        /// symbols are all kept whatever the type.
        /// </summary>
        public LayerType LayerType {
            set {
                _LayerType = value;
                panel1.Refresh();
            }

            get {
                return _LayerType;
            }
        }

        /// <summary>
        /// The setter reallocates _RangeCount even when the value is unchanged, so counts from
        /// SetObjectCount are cleared until they are set again. It shows the matching Y boxes, and
        /// raises ValueChanged only when the count actually changed.
        /// </summary>
        public int RowCount {
            set {
                bool changeFlag = !(_Rows == value);
                _Rows = value;
                _RangeCount = new int[_Columns, _Rows];
                setRowVisibility(value);

                panel1.Refresh();

                if (changeFlag)
                    fireValueChanged();
            }

            get {
                return _Rows;
            }
        }

        /// <summary>
        /// Same behaviour as RowCount, for the X boxes and the column count.
        /// </summary>
        public int ColumnCount {
            set {
                bool changeFlag = !(_Columns == value);
                _Columns = value;
                _RangeCount = new int[_Columns, _Rows];
                setColumnVisibility(value);

                panel1.Refresh();

                if (changeFlag)
                    fireValueChanged();
            }

            get {
                return _Columns;
            }
        }

        /// <summary>
        /// Shows the Y boxes whose slots YValues reads for this row count: 2 shows the center box,
        /// 3 the thirds, 4 the fourths and the center. tbUpperY and tbLowerY are never hidden here,
        /// and any other count leaves visibility as it was.
        /// </summary>
        private void setRowVisibility(int rowCount)
        {
            if (rowCount == 2)
            {
                tbUpperFourthY.Visible = false;
                tbUpperThirdY.Visible = false;
                tbCenterY.Visible = true;
                tbLowerThirdY.Visible = false;
                tbLowerFourthY.Visible = false;
            }
            else if (rowCount == 3)
            {
                tbUpperFourthY.Visible = false;
                tbUpperThirdY.Visible = true;
                tbCenterY.Visible = false;
                tbLowerThirdY.Visible = true;
                tbLowerFourthY.Visible = false;
            }
            else if (rowCount == 4)
            {
                tbUpperFourthY.Visible = true;
                tbUpperThirdY.Visible = false;
                tbCenterY.Visible = true;
                tbLowerThirdY.Visible = false;
                tbLowerFourthY.Visible = true;
            }
        }

        /// <summary>
        /// Shows the X boxes whose slots XValues reads for this column count, using the same
        /// pattern as setRowVisibility, and positions the X label strip.
        /// </summary>
        private void setColumnVisibility(int colCount)
        {
            if (colCount == 2)
            {
                panel3.Location = new Point(tbLowerX.Location.X, tbLowerX.Location.Y + tbLowerX.Height + 2);

                tbUpperFourthX.Visible = false;
                tbUpperThirdX.Visible = false;
                tbCenterX.Visible = true;
                tbLowerThirdX.Visible = false;
                tbLowerFourthX.Visible = false;
            }
            else if (colCount == 3)
            {
                panel3.Location = new Point(tbLowerX.Location.X, tbLowerX.Location.Y + tbLowerX.Height + 2);

                tbUpperFourthX.Visible = false;
                tbUpperThirdX.Visible = true;
                tbCenterX.Visible = false;
                tbLowerThirdX.Visible = true;
                tbLowerFourthX.Visible = false;
            }
            else if (colCount == 4)
            {
                // The fourth boxes sit on a second row (design Y 248 against 226 for the others),
                // so with four columns the label strip moves below that row instead of below
                // tbLowerX.
                panel3.Location = new Point(tbLowerX.Location.X, tbLowerFourthX.Location.Y + tbLowerFourthX.Height + 2);

                tbUpperFourthX.Visible = true;
                tbUpperThirdX.Visible = false;
                tbCenterX.Visible = true;
                tbLowerThirdX.Visible = false;
                tbLowerFourthX.Visible = true;
            }
        }

        /// <summary>
        /// Creates the color-ramp dialog. The right-click branch of panel1_MouseDown and
        /// ultraToolbarsManager1_ToolClick use _FormColorRampSelect without a null check, so this
        /// must run before the grid is first right-clicked; otherwise the error goes to
        /// GuiTools.HandleUnexpectedException.
        /// </summary>
        public void init()
        {
            //init the colorramp select form
            _FormColorRampSelect = new frmColorRampSelect(2);
        }
        #endregion


        public PortfolioControl()
        {
            InitializeComponent();

            // Replaces the OfficeXP style set in InitializeComponent with the application-wide
            // context menu style.
            ultraToolbarsManager1.Style = GuiConstants.ContextMenuStyle;

            // Hooked after InitializeComponent, so the sizing done by the designer code does not
            // run the layout handler; the boxes are placed on the first later resize.
            this.SizeChanged += new EventHandler(handle_PortfolioControl_SizeChanged);

            // All 16 cells are filled, hidden ones included, so a later increase of RowCount or
            // ColumnCount shows cells that are already styled. _BaseColors[x, y] takes the column
            // from its first index, so each inner row of its initializer is one grid column from
            // top to bottom.
            for (int y = 0; y < 4; y++)
            {
                for (int x = 0; x < 4; x++)
                {
                    _Brushes[x, y] = new RgBrush();
                    _Brushes[x, y].Type = RegioBrushType.Solid;
                    _Brushes[x, y].ForeColor = _BaseColors[x, y];

                    _Pens[x, y] = new RgPen();
                    _Pens[x, y].Size = 0.6f;
                    // RgPen is indexed, and element 0 carries the color; the ramp tools and
                    // SetEqualPens use the same element.
                    _Pens[x, y][0].ForeColor = _BaseColors[x, y];

                    _Symbols[x, y] = new RgSymbol();
                    _Symbols[x, y].UsesOriginalColor = false;
                    _Symbols[x, y].UsesVariableColor = true;
                    _Symbols[x, y].Size = 3f;
                    _Symbols[x, y].Color = _BaseColors[x, y];
                }
            }

            #region contextmenu
            // The field is always null at this point, so the menu is built once per instance.
            // AddTool refers by key to the Horizontal, Vertikal and Diagonal tools registered in
            // InitializeComponent, and ToolClick switches on the same keys.
            if (_ContextMenu == null)
            {
                _ContextMenu = new PopupMenuTool("ContextMenu");
                ultraToolbarsManager1.Tools.Add(_ContextMenu);
                _ContextMenu.Tools.AddTool("Horizontal");
                _ContextMenu.Tools.AddTool("Vertikal");
                _ContextMenu.Tools.AddTool("Diagonal");

                // Replaces the captions set by the designer with localized strings from
                // GuiManager.StringTable.
                _ContextMenu.Tools["Horizontal"].SharedProps.Caption = GuiManager.StringTable.Get("PortfolioColorGradientHorizontal");
                _ContextMenu.Tools["Vertikal"].SharedProps.Caption = GuiManager.StringTable.Get("PortfolioColorGradientVertical");
                _ContextMenu.Tools["Diagonal"].SharedProps.Caption = GuiManager.StringTable.Get("PortfolioColorGradientDiagonal");
            }
            #endregion

            // X and Y boxes in the same position share one string-table key, so both axes show the
            // same tooltip for the same slot.
            toolTip1.SetToolTip(tbLowerX, GuiManager.StringTable.Get("Lower"));
            toolTip1.SetToolTip(tbLowerFourthX, GuiManager.StringTable.Get("LowerFourth"));
            toolTip1.SetToolTip(tbLowerThirdX, GuiManager.StringTable.Get("LowerThird"));
            toolTip1.SetToolTip(tbCenterX, GuiManager.StringTable.Get("Center"));
            toolTip1.SetToolTip(tbUpperThirdX, GuiManager.StringTable.Get("UpperThird"));
            toolTip1.SetToolTip(tbUpperFourthX, GuiManager.StringTable.Get("UpperFourth"));
            toolTip1.SetToolTip(tbUpperX, GuiManager.StringTable.Get("Upper"));
            toolTip1.SetToolTip(tbLowerY, GuiManager.StringTable.Get("Lower"));
            toolTip1.SetToolTip(tbLowerFourthY, GuiManager.StringTable.Get("LowerFourth"));
            toolTip1.SetToolTip(tbLowerThirdY, GuiManager.StringTable.Get("LowerThird"));
            toolTip1.SetToolTip(tbCenterY, GuiManager.StringTable.Get("Center"));
            toolTip1.SetToolTip(tbUpperThirdY, GuiManager.StringTable.Get("UpperThird"));
            toolTip1.SetToolTip(tbUpperFourthY, GuiManager.StringTable.Get("UpperFourth"));
            toolTip1.SetToolTip(tbUpperY, GuiManager.StringTable.Get("Upper"));
        }

        /// <summary>
        /// True while any of the 14 break boxes has focus, hidden ones included. Edits are only
        /// stored on Leave, so a focused box may hold text that is not yet in _AllXValues or
        /// _AllYValues.
        /// </summary>
        public bool HasAnyTextboxFocus() {
            return tbUpperY.Focused || tbUpperFourthY.Focused || tbUpperThirdY.Focused || tbCenterY.Focused || tbLowerThirdY.Focused || tbLowerFourthY.Focused || tbLowerY.Focused
                || tbLowerX.Focused || tbLowerFourthX.Focused || tbLowerThirdX.Focused || tbCenterX.Focused || tbUpperThirdX.Focused || tbUpperFourthX.Focused || tbUpperX.Focused;
        }

        /// <summary>
        /// Places the Y boxes on panel1's vertical center and quarter lines and the X boxes on its
        /// horizontal ones, then repaints all three panels.
        /// </summary>
        private void handle_PortfolioControl_SizeChanged(object sender, EventArgs e)
        {
            // With panel1 Top 0 and Height 225: y = 112, the quarter lines are at 56 and 168, and
            // a 20-pixel tbCenterY gets its top at 102.
            int y = (panel1.Top + panel1.Bottom) / 2;
            int yUpperQuarter = y - (panel1.Height / 4);
            int yLowerQuarter = y + (panel1.Height / 4);
            int x = (panel1.Left + panel1.Right) / 2;
            int xLeftQuarter = x - (panel1.Width / 4);
            int xRightQuarter = x + (panel1.Width / 4);

            tbCenterY.Location = new Point(tbCenterY.Location.X, y - tbCenterY.Height / 2);
            // The upper fourth box ends on the upper quarter line and the upper third box starts
            // on it, so the two never overlap; the lower pair does the same around the lower
            // quarter line.
            tbUpperFourthY.Location = new Point(tbUpperFourthY.Location.X, yUpperQuarter - tbUpperFourthY.Height);
            tbUpperThirdY.Location = new Point(tbUpperThirdY.Location.X, yUpperQuarter);
            tbLowerThirdY.Location = new Point(tbLowerThirdY.Location.X, yLowerQuarter - tbLowerThirdY.Height);
            tbLowerFourthY.Location = new Point(tbLowerFourthY.Location.X, yLowerQuarter);

            tbCenterX.Location = new Point(x - (tbCenterX.Width / 2), tbCenterX.Location.Y);
            // Each third box is centered in the gap between tbLowerX's right edge and tbCenterX's
            // left edge (or tbCenterX and tbUpperX on the right side). It uses tbCenterX's new
            // position, so the line before must run first.
            tbLowerThirdX.Location = new Point((tbLowerX.Left + tbLowerX.Width + tbCenterX.Left) / 2 - (tbLowerThirdX.Width / 2), tbLowerThirdX.Location.Y);
            tbUpperThirdX.Location = new Point((tbCenterX.Left + tbCenterX.Width + tbUpperX.Left) / 2 - (tbUpperThirdX.Width / 2), tbUpperThirdX.Location.Y);
            tbLowerFourthX.Location = new Point(xLeftQuarter - (tbLowerFourthX.Width / 2), tbLowerFourthX.Location.Y);
            // Uses tbLowerFourthX's Y, so both fourth boxes stay on the same row.
            tbUpperFourthX.Location = new Point(xRightQuarter - (tbUpperFourthX.Width / 2), tbLowerFourthX.Location.Y);

            panel1.Invalidate();
            panel2.Invalidate();
            panel3.Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Paints each visible cell: a white tile, the style preview for the current LayerType
        /// clipped to a centered square, and the object count on a translucent white box. Any
        /// exception goes to GuiTools.HandleUnexpectedException instead of breaking the paint loop.
        /// </summary>
        private void panel1_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                // Integer division: at 225 pixels, 4 columns give 56-pixel cells and leave 1 pixel
                // unused at the right edge. The preview size is fixed at a third of the panel,
                // whatever the cell count.
                int parts_x = panel1.Width / _Columns;
                int parts_y = panel1.Height / _Rows;
                int ellipseDia_x = panel1.Width / 3;
                int ellipseDia_y = panel1.Height / 3;

                FontFamily fontFamily = new FontFamily("MS Shell Dlg");
                Font font = new Font(fontFamily, 8.25f);
                Pen whitePen = new Pen(System.Drawing.Brushes.White, 2);
                StringFormat stringFormat = StringFormat.GenericTypographic;
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.LineAlignment = StringAlignment.Center;

                Graphics gr = e.Graphics;
                {
                    using (SolidBrush backBrush = new SolidBrush(panel1.BackColor))
                        gr.FillRectangle(backBrush, panel1.ClientRectangle);

                    RectangleF rect;
                    for (int x = 0; x < _Columns; x++)
                    {
                        for (int y = 0; y < _Rows; y++)
                        {
                            gr.FillRectangle(System.Drawing.Brushes.White, (x * parts_x) + 1, (y * parts_y) + 1, parts_x - 2, parts_y - 2);

                            // The preview square is min(cell, third of panel) minus 2 and is
                            // centered in the cell. With 2 columns: cell 112, preview 73 wide at
                            // offset (112 - 75) / 2 = 18; with 4 columns: preview 54 wide at
                            // offset 0.
                            rect = new RectangleF(((x * parts_x) + 1) + Math.Max((parts_x - ellipseDia_x) / 2, 0), ((y * parts_y) + 1) + Math.Max((parts_y - ellipseDia_y) / 2, 0), Math.Min(parts_x, ellipseDia_x) - 2, Math.Min(parts_y, ellipseDia_y) - 2);
                            gr.SetClip(rect);

                            // Layer types other than these three get no preview, only the tile and
                            // the count.
                            if (_LayerType == LayerType.LAYERTYPE_CHOROPLETH)
                            {
                                _Brushes[x, y].DrawTo(gr, PreviewBackground.None);
                            }
                            else if (_LayerType == LayerType.LAYERTYPE_BOXPLOT)
                            {
                                _Pens[x, y].DrawTo(gr, PreviewBackground.None);
                            }
                            else if (_LayerType == LayerType.LAYERTYPE_BUBBLECHART)
                            {
                                _Symbols[x, y].DrawTo(gr, false, PreviewBackground.None, false);
                            }

                            // The measured text is enlarged by 10 percent to pad the backing box,
                            // and the alpha of 200 leaves the preview partly visible behind the
                            // number.
                            SizeF tSize = gr.MeasureString(_RangeCount[x, y].ToString(), font);
                            tSize = new SizeF((tSize.Width * 1.1f), (tSize.Height * 1.1f));
                            RectangleF rectangle = new RectangleF((x * parts_x) + 1, (y * parts_y) + 1, parts_x - 2, parts_y - 2);

                            Brush brush = new SolidBrush(Color.FromArgb(200, Color.White));
                            gr.FillRectangle(brush, rectangle.Left + ((rectangle.Width - tSize.Width) / 2), rectangle.Top + ((rectangle.Height - tSize.Height) / 2), tSize.Width, tSize.Height);
                            brush.Dispose();
                            gr.DrawString(_RangeCount[x, y].ToString(),
                                            font,
                                            System.Drawing.Brushes.Black,
                                            new RectangleF((x * parts_x) + 1, (y * parts_y) + 1, parts_x - 2, parts_y - 2),
                                            stringFormat);
                            // Clears the clip set for this cell, so the next cell's tile is not
                            // clipped to this cell's square.
                            gr.ResetClip();


                        }
                    }
                }

                whitePen.Dispose();
                font.Dispose();
                fontFamily.Dispose();
                stringFormat.Dispose();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// The right button opens the ramp menu for the clicked cell. The left button opens the
        /// picker that matches LayerType and stores the returned object directly in the cell.
        /// </summary>
        private void panel1_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // Integer division maps pixels to cells: a 225-pixel panel with 3 columns gives
                // 75-pixel cells, so X = 160 gives column 2; with 2 rows, Y = 40 divided by 112
                // gives row 0, the top row.
                _Clicked = new Point((e.X / (panel1.Width / _Columns)), (e.Y / (panel1.Height / _Rows)));

                if (e.Button == MouseButtons.Right)
                {

                    // The ramp tools overwrite this location with getLocation before each dialog
                    // is shown.
                    _FormColorRampSelect.Location = this.PointToScreen(new Point(e.X, e.Y));
                    if (_Columns == _Rows)
                    {
                        // Diagonal is enabled only on square grids and only for the four corner
                        // cells. On a 3x3 grid that means (0,0), (2,2), (0,2) and (2,0); the
                        // center (1,1) stays disabled although it lies on both diagonals.
                        if (((_Clicked.X == _Clicked.Y) && ((_Clicked.X == 0) || (_Clicked.X == _Columns - 1))) ||
                            ((_Clicked.X == 0 && _Clicked.Y == _Rows - 1) || (_Clicked.X == _Columns - 1 && _Clicked.Y == 0)))
                        {
                            ultraToolbarsManager1.Tools["Diagonal"].SharedProps.Enabled = true;
                        }
                        else
                        {
                            ultraToolbarsManager1.Tools["Diagonal"].SharedProps.Enabled = false;
                        }
                    }
                    else
                    {
                        ultraToolbarsManager1.Tools["Diagonal"].SharedProps.Enabled = false;
                    }

                    _ContextMenu.ShowPopup();
                }
                else if (e.Button == MouseButtons.Left)
                {
                    switch (_LayerType)
                    {
                        case LayerType.LAYERTYPE_CHOROPLETH:
                            // A null result leaves the cell, the size flag and the events
                            // untouched.
                            RgBrush resultBrush = Dialogs.PickBrush(this.ParentForm, panel1, _Brushes[_Clicked.X, _Clicked.Y]);
                            if (resultBrush != null)
                            {
                                _Brushes[_Clicked.X, _Clicked.Y] = resultBrush;
                                panel1.Refresh();
                                fireAttributeChanged();
                            }
                            break;
                        case LayerType.LAYERTYPE_BOXPLOT:
                            RgPen resultPen = Dialogs.PickPen(this.ParentForm, (Control)sender, _Pens[_Clicked.X, _Clicked.Y]);
                            if (resultPen != null)
                            {
                                // Records whether this pick changed the size, using
                                // Tools.NumbersEqual with a tolerance argument of 1e-1; the old
                                // pen is read before it is replaced.
                                _sizeChanged = !Tools.NumbersEqual((double)(_Pens[_Clicked.X, _Clicked.Y].Size), (double)resultPen.Size, 1e-1);

                                _Pens[_Clicked.X, _Clicked.Y] = resultPen;
                                panel1.Refresh();
                                fireAttributeChanged();
                            }
                            break;
                        case LayerType.LAYERTYPE_BUBBLECHART:
                            RgSymbol resultSymbol = Dialogs.PickSymbol(this.ParentForm, (Control)sender, _Symbols[_Clicked.X, _Clicked.Y], true);
                            if (resultSymbol != null)
                            {
                                // Same size check as for pens, comparing the old and new symbol
                                // size before the cell is replaced.
                                _sizeChanged = !Tools.NumbersEqual((double)(_Symbols[_Clicked.X, _Clicked.Y].Size), (double)resultSymbol.Size, 1e-1);

                                _Symbols[_Clicked.X, _Clicked.Y] = resultSymbol;
                                panel1.Refresh();
                                fireAttributeChanged();
                            }
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Runs the selected ramp dialog and applies its colors to the row, column or diagonal of
        /// _Clicked. Brushes may be replaced whole, pens only get element 0's color, and symbols
        /// are switched to variable color.
        /// </summary>
        private void ultraToolbarsManager1_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            try
            {
                RgBrush[] brushes = null;

                switch (e.Tool.Key)
                {
                    case "Horizontal":
                        // A horizontal ramp needs one color per column; the dialog shows at the
                        // mouse position, kept on screen by getLocation.
                        _FormColorRampSelect.ColorCount = _Columns;
                        _FormColorRampSelect.Location = this.getLocation(_FormColorRampSelect);
                        _FormColorRampSelect.Init();
                        if (_FormColorRampSelect.ShowDialog(this) == DialogResult.OK)
                        {
                            brushes = _FormColorRampSelect.GetBrushes();
                            switch (_LayerType)
                            {
                                case LayerType.LAYERTYPE_CHOROPLETH:
                                    for (int x = 0; x < _Columns; x++)
                                    {
                                        // Colors go left to right along the clicked row, with
                                        // brushes[0] in column 0.
                                        _Brushes[x, _Clicked.Y] = brushes[x];
                                    }
                                    break;
                                case LayerType.LAYERTYPE_BOXPLOT:
                                    for (int x = 0; x < _Columns; x++)
                                    {
                                        // Only the color of element 0 changes, so each pen keeps
                                        // its width and other settings.
                                        _Pens[x, _Clicked.Y][0].ForeColor = brushes[x].ForeColor;
                                    }
                                    break;
                                case LayerType.LAYERTYPE_BUBBLECHART:
                                    for (int x = 0; x < _Columns; x++)
                                    {
                                        // Turning off the original color and turning on the
                                        // variable color makes the symbol draw with the assigned
                                        // Color.
                                        _Symbols[x, _Clicked.Y].UsesOriginalColor = false;
                                        _Symbols[x, _Clicked.Y].UsesVariableColor = true;
                                        _Symbols[x, _Clicked.Y].Color = brushes[x].ForeColor;
                                    }
                                    break;
                            }
                        }
                        break;
                    case "Vertikal":
                        // A vertical ramp needs one color per row; the colors then go down the
                        // clicked column, with brushes[0] in the top row (internal row 0).
                        _FormColorRampSelect.ColorCount = _Rows;
                        _FormColorRampSelect.Location = this.getLocation(_FormColorRampSelect);
                        _FormColorRampSelect.Init();
                        if (_FormColorRampSelect.ShowDialog(this) == DialogResult.OK)
                        {
                            brushes = _FormColorRampSelect.GetBrushes();
                            switch (_LayerType)
                            {
                                case LayerType.LAYERTYPE_CHOROPLETH:
                                    for (int y = 0; y < _Rows; y++)
                                    {
                                        _Brushes[_Clicked.X, y] = brushes[y];
                                    }
                                    break;
                                case LayerType.LAYERTYPE_BOXPLOT:
                                    for (int y = 0; y < _Rows; y++)
                                    {
                                        _Pens[_Clicked.X, y][0].ForeColor = brushes[y].ForeColor;
                                    }
                                    break;
                                case LayerType.LAYERTYPE_BUBBLECHART:
                                    for (int y = 0; y < _Rows; y++)
                                    {
                                        _Symbols[_Clicked.X, y].UsesOriginalColor = false;
                                        _Symbols[_Clicked.X, y].UsesVariableColor = true;
                                        _Symbols[_Clicked.X, y].Color = brushes[y].ForeColor;
                                    }
                                    break;
                            }
                        }
                        break;
                    case "Diagonal":
                        // ColumnCount is enough because Diagonal is enabled only when the grid is
                        // square.
                        _FormColorRampSelect.ColorCount = _Columns;
                        _FormColorRampSelect.Location = this.getLocation(_FormColorRampSelect);
                        _FormColorRampSelect.Init();
                        if (_FormColorRampSelect.ShowDialog(this) == DialogResult.OK)
                        {
                            brushes = _FormColorRampSelect.GetBrushes();
                            // A click on the top-left or bottom-right corner selects the main
                            // diagonal; the ramp always starts at the top-left cell, whichever end
                            // was clicked.
                            if (_Clicked.X == _Clicked.Y)
                            {
                                switch (_LayerType)
                                {
                                    case LayerType.LAYERTYPE_CHOROPLETH:
                                        for (int ix = 0; ix < _Columns; ix++)
                                        {
                                            _Brushes[ix, ix] = brushes[ix];
                                        }
                                        break;
                                    case LayerType.LAYERTYPE_BOXPLOT:
                                        for (int ix = 0; ix < _Columns; ix++)
                                        {
                                            _Pens[ix, ix][0].ForeColor = brushes[ix].ForeColor;
                                        }
                                        break;
                                    case LayerType.LAYERTYPE_BUBBLECHART:
                                        for (int ix = 0; ix < _Columns; ix++)
                                        {
                                            _Symbols[ix, ix].UsesOriginalColor = false;
                                            _Symbols[ix, ix].UsesVariableColor = true;
                                            _Symbols[ix, ix].Color = brushes[ix].ForeColor;
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                switch (_LayerType)
                                {
                                    case LayerType.LAYERTYPE_BUBBLECHART:
                                        for (int ix = 0; ix < _Columns; ix++)
                                        {
                                            // The anti-diagonal runs from bottom-left to
                                            // top-right: on a 3x3 grid ix 0, 1 and 2 address cells
                                            // (0,2), (1,1) and (2,0), so the first ramp color
                                            // lands in the bottom-left cell.
                                            _Symbols[ix, _Columns - ix - 1].UsesOriginalColor = false;
                                            _Symbols[ix, _Columns - ix - 1].UsesVariableColor = true;
                                            _Symbols[ix, _Columns - ix - 1].Color = brushes[ix].ForeColor;
                                        }
                                        break;
                                    case LayerType.LAYERTYPE_CHOROPLETH:
                                        for (int ix = 0; ix < _Columns; ix++)
                                        {
                                            // Here only each brush's ForeColor is set and the rest
                                            // of the brush stays, while the main-diagonal branch
                                            // replaces brushes whole.
                                            _Brushes[ix, _Columns - ix - 1].ForeColor = brushes[ix].ForeColor;
                                        }
                                        break;
                                    case LayerType.LAYERTYPE_BOXPLOT:
                                        for (int ix = 0; ix < _Columns; ix++)
                                        {
                                            _Pens[ix, _Columns - ix - 1][0].ForeColor = brushes[ix].ForeColor;
                                        }
                                        break;
                                }
                            }
                        }
                        break;
                }

                // Runs for every tool click, including a cancelled dialog, so AttributeChanged is
                // raised even when nothing changed, unless SettingValues is true.
                panel1.Refresh();
                fireAttributeChanged();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Copies the symbol of the bottom-left cell (internal [0, _Rows - 1], external [0, 0])
        /// into all 16 cells, hidden ones included. Each cell keeps its own color, so every other
        /// setting comes from that cell.
        /// </summary>
        public void SetEqualSymbols()
        {
            RgSymbol firstSymbol = (RgSymbol)_Symbols[0, _Rows - 1].Clone();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    Color oldColor = _Symbols[i, j].Color;
                    _Symbols[i, j] = (RgSymbol)firstSymbol.Clone();
                    _Symbols[i, j].Color = oldColor;
                }
            }
            panel1.Refresh();
            fireAttributeChanged();
        }

        /// <summary>
        /// Same as SetEqualSymbols, for pens: every cell gets a clone of the bottom-left pen with
        /// its own element 0 color put back.
        /// </summary>
        public void SetEqualPens()
        {
            RgPen firstPen = (RgPen)_Pens[0, _Rows - 1].Clone();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    Color oldColor = _Pens[i, j][0].ForeColor;
                    _Pens[i, j] = (RgPen)firstPen.Clone();
                    _Pens[i, j][0].ForeColor = oldColor;
                }
            }
            panel1.Refresh();
            fireAttributeChanged();
        }

        /// <summary>
        /// Draws the Y axis column name centered in the strip to the left of the grid.
        /// </summary>
        private void panel2_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                StringFormat stringFormat = new System.Drawing.StringFormat();
                stringFormat.Alignment = System.Drawing.StringAlignment.Center;
                stringFormat.LineAlignment = System.Drawing.StringAlignment.Center;

                // Moves the origin to the strip's center and rotates by 270 degrees, so the text
                // centered at (0,0) runs bottom to top along the narrow strip.
                e.Graphics.TranslateTransform(panel2.Width / 2f, panel2.Height / 2f);
                e.Graphics.RotateTransform(270f);

                using (Font font = new Font("MS Shell Dlg", 8.25f))
                    e.Graphics.DrawString(_YAxisColName, font, System.Drawing.Brushes.Black, 0, 0, stringFormat);

                stringFormat.Dispose();


            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Draws the X axis column name centered in the strip below the grid, without rotation.
        /// </summary>
        private void panel3_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                StringFormat stringFormat = new System.Drawing.StringFormat();
                stringFormat.Alignment = System.Drawing.StringAlignment.Center;
                stringFormat.LineAlignment = System.Drawing.StringAlignment.Center;

                e.Graphics.TranslateTransform(panel3.Width / 2f, panel3.Height / 2f);

                using (Font font = new Font("MS Shell Dlg", 8.25f))
                    e.Graphics.DrawString(_XAxisColName, font, System.Drawing.Brushes.Black, 0, 0, stringFormat);

                stringFormat.Dispose();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Starts at the mouse position. If the dialog would pass Bounds.Right or Bounds.Bottom of
        /// the screen, it is pulled back by its own size plus 50 or 75 pixels.
        /// </summary>
        private Point getLocation(Control c)
        {
            // For example, with a screen right edge at 1920, a dialog 300 wide and the mouse at X
            // = 1800: 1800 + 300 exceeds 1920, so X becomes 1920 - 350 = 1570. The mouse position
            // is read when the tool is clicked, not at the earlier right-click.
            Point mouseP = Control.MousePosition;
            if (mouseP.X + c.Width > Screen.FromControl(this).Bounds.Right)
            {
                mouseP.X = Screen.FromControl(this).Bounds.Right - (c.Width + 50);
            }

            if (mouseP.Y + c.Height > Screen.FromControl(this).Bounds.Bottom)
            {
                mouseP.Y = Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);
            }

            return mouseP;
        }

        /// <summary>
        /// Handlers receive null EventArgs; nothing is raised while SettingValues is true.
        /// </summary>
        private void fireValueChanged() {
            if (!_SettingValues && ValueChanged != null)
                ValueChanged(this, null);
        }

        /// <summary>
        /// Handlers receive null EventArgs; nothing is raised while SettingValues is true.
        /// </summary>
        private void fireAttributeChanged()
        {
            if (!_SettingValues && AttributeChanged != null)
                AttributeChanged(this, null);
        }

        #region Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Horizontal");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Vertikal");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool3 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Diagonal");
            this.panel1 = new System.Windows.Forms.Panel();
            this._PortfolioControl_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._PortfolioControl_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._PortfolioControl_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._PortfolioControl_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this.tbUpperY = new System.Windows.Forms.TextBox();
            this.tbLowerY = new System.Windows.Forms.TextBox();
            this.tbCenterY = new System.Windows.Forms.TextBox();
            this.tbUpperThirdY = new System.Windows.Forms.TextBox();
            this.tbLowerThirdY = new System.Windows.Forms.TextBox();
            this.tbLowerFourthY = new System.Windows.Forms.TextBox();
            this.tbUpperFourthY = new System.Windows.Forms.TextBox();
            this.tbLowerX = new System.Windows.Forms.TextBox();
            this.tbUpperX = new System.Windows.Forms.TextBox();
            this.tbCenterX = new System.Windows.Forms.TextBox();
            this.tbLowerThirdX = new System.Windows.Forms.TextBox();
            this.tbUpperThirdX = new System.Windows.Forms.TextBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.tbLowerFourthX = new System.Windows.Forms.TextBox();
            this.tbUpperFourthX = new System.Windows.Forms.TextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel3 = new System.Windows.Forms.Panel();
            this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.panel1.Location = new System.Drawing.Point(72, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(225, 225);
            this.panel1.TabIndex = 16;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            this.panel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseDown);
            // 
            // _PortfolioControl_Toolbars_Dock_Area_Left
            // 
            this._PortfolioControl_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._PortfolioControl_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(158)))), ((int)(((byte)(190)))), ((int)(((byte)(245)))));
            this._PortfolioControl_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
            this._PortfolioControl_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
            this._PortfolioControl_Toolbars_Dock_Area_Left.Location = new System.Drawing.Point(0, 0);
            this._PortfolioControl_Toolbars_Dock_Area_Left.Name = "_PortfolioControl_Toolbars_Dock_Area_Left";
            this._PortfolioControl_Toolbars_Dock_Area_Left.Size = new System.Drawing.Size(0, 284);
            this._PortfolioControl_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _PortfolioControl_Toolbars_Dock_Area_Right
            // 
            this._PortfolioControl_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._PortfolioControl_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(158)))), ((int)(((byte)(190)))), ((int)(((byte)(245)))));
            this._PortfolioControl_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
            this._PortfolioControl_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
            this._PortfolioControl_Toolbars_Dock_Area_Right.Location = new System.Drawing.Point(300, 0);
            this._PortfolioControl_Toolbars_Dock_Area_Right.Name = "_PortfolioControl_Toolbars_Dock_Area_Right";
            this._PortfolioControl_Toolbars_Dock_Area_Right.Size = new System.Drawing.Size(0, 284);
            this._PortfolioControl_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _PortfolioControl_Toolbars_Dock_Area_Top
            // 
            this._PortfolioControl_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._PortfolioControl_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(158)))), ((int)(((byte)(190)))), ((int)(((byte)(245)))));
            this._PortfolioControl_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
            this._PortfolioControl_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
            this._PortfolioControl_Toolbars_Dock_Area_Top.Location = new System.Drawing.Point(0, 0);
            this._PortfolioControl_Toolbars_Dock_Area_Top.Name = "_PortfolioControl_Toolbars_Dock_Area_Top";
            this._PortfolioControl_Toolbars_Dock_Area_Top.Size = new System.Drawing.Size(300, 0);
            this._PortfolioControl_Toolbars_Dock_Area_Top.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _PortfolioControl_Toolbars_Dock_Area_Bottom
            // 
            this._PortfolioControl_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._PortfolioControl_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(158)))), ((int)(((byte)(190)))), ((int)(((byte)(245)))));
            this._PortfolioControl_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            this._PortfolioControl_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
            this._PortfolioControl_Toolbars_Dock_Area_Bottom.Location = new System.Drawing.Point(0, 284);
            this._PortfolioControl_Toolbars_Dock_Area_Bottom.Name = "_PortfolioControl_Toolbars_Dock_Area_Bottom";
            this._PortfolioControl_Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(300, 0);
            this._PortfolioControl_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // tbUpperY
            // 
            this.tbUpperY.Location = new System.Drawing.Point(18, 2);
            this.tbUpperY.Name = "tbUpperY";
            this.tbUpperY.Size = new System.Drawing.Size(52, 20);
            this.tbUpperY.TabIndex = 0;
            this.tbUpperY.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbUpperY.Leave += new System.EventHandler(this.tb_TextChanged);
            // 
            // tbLowerY
            // 
            this.tbLowerY.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.tbLowerY.Location = new System.Drawing.Point(18, 202);
            this.tbLowerY.Name = "tbLowerY";
            this.tbLowerY.Size = new System.Drawing.Size(52, 20);
            this.tbLowerY.TabIndex = 6;
            this.tbLowerY.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbLowerY.Leave += new System.EventHandler(this.tb_TextChanged);
            // 
            // tbCenterY
            // 
            this.tbCenterY.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.tbCenterY.Location = new System.Drawing.Point(18, 102);
            this.tbCenterY.Name = "tbCenterY";
            this.tbCenterY.Size = new System.Drawing.Size(52, 20);
            this.tbCenterY.TabIndex = 3;
            this.tbCenterY.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbCenterY.Leave += new System.EventHandler(this.tb_TextChanged);
            // 
            // tbUpperThirdY
            // 
            this.tbUpperThirdY.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.tbUpperThirdY.Location = new System.Drawing.Point(18, 66);
            this.tbUpperThirdY.Name = "tbUpperThirdY";
            this.tbUpperThirdY.Size = new System.Drawing.Size(52, 20);
            this.tbUpperThirdY.TabIndex = 2;
            this.tbUpperThirdY.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbUpperThirdY.Leave += new System.EventHandler(this.tb_TextChanged);
            // 
            // tbLowerThirdY
            // 
            this.tbLowerThirdY.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.tbLowerThirdY.Location = new System.Drawing.Point(18, 140);
            this.tbLowerThirdY.Name = "tbLowerThirdY";
            this.tbLowerThirdY.Size = new System.Drawing.Size(52, 20);
            this.tbLowerThirdY.TabIndex = 4;
            this.tbLowerThirdY.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbLowerThirdY.Leave += new System.EventHandler(this.tb_TextChanged);
            // 
            // tbLowerFourthY
            // 
            this.tbLowerFourthY.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.tbLowerFourthY.Location = new System.Drawing.Point(18, 158);
            this.tbLowerFourthY.Name = "tbLowerFourthY";
            this.tbLowerFourthY.Size = new System.Drawing.Size(52, 20);
            this.tbLowerFourthY.TabIndex = 5;
            this.tbLowerFourthY.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbLowerFourthY.Leave += new System.EventHandler(this.tb_TextChanged);
            // 
            // tbUpperFourthY
            // 
            this.tbUpperFourthY.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.tbUpperFourthY.Location = new System.Drawing.Point(18, 46);
            this.tbUpperFourthY.Name = "tbUpperFourthY";
            this.tbUpperFourthY.Size = new System.Drawing.Size(52, 20);
            this.tbUpperFourthY.TabIndex = 1;
            this.tbUpperFourthY.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbUpperFourthY.Leave += new System.EventHandler(this.tb_TextChanged);
            // 
            // tbLowerX
            // 
            this.tbLowerX.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.tbLowerX.Location = new System.Drawing.Point(70, 226);
            this.tbLowerX.Name = "tbLowerX";
            this.tbLowerX.Size = new System.Drawing.Size(52, 20);
            this.tbLowerX.TabIndex = 7;
            this.tbLowerX.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbLowerX.Leave += new System.EventHandler(this.tb_TextChanged);
            // 
            // tbUpperX
            // 
            this.tbUpperX.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.tbUpperX.Location = new System.Drawing.Point(246, 226);
            this.tbUpperX.Name = "tbUpperX";
            this.tbUpperX.Size = new System.Drawing.Size(51, 20);
            this.tbUpperX.TabIndex = 13;
            this.tbUpperX.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbUpperX.Leave += new System.EventHandler(this.tb_TextChanged);
            // 
            // tbCenterX
            // 
            this.tbCenterX.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.tbCenterX.Location = new System.Drawing.Point(158, 226);
            this.tbCenterX.Name = "tbCenterX";
            this.tbCenterX.Size = new System.Drawing.Size(52, 20);
            this.tbCenterX.TabIndex = 10;
            this.tbCenterX.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbCenterX.Leave += new System.EventHandler(this.tb_TextChanged);
            // 
            // tbLowerThirdX
            // 
            this.tbLowerThirdX.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.tbLowerThirdX.Location = new System.Drawing.Point(122, 226);
            this.tbLowerThirdX.Name = "tbLowerThirdX";
            this.tbLowerThirdX.Size = new System.Drawing.Size(52, 20);
            this.tbLowerThirdX.TabIndex = 9;
            this.tbLowerThirdX.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbLowerThirdX.Leave += new System.EventHandler(this.tb_TextChanged);
            // 
            // tbUpperThirdX
            // 
            this.tbUpperThirdX.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.tbUpperThirdX.Location = new System.Drawing.Point(194, 226);
            this.tbUpperThirdX.Name = "tbUpperThirdX";
            this.tbUpperThirdX.Size = new System.Drawing.Size(52, 20);
            this.tbUpperThirdX.TabIndex = 11;
            this.tbUpperThirdX.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbUpperThirdX.Leave += new System.EventHandler(this.tb_TextChanged);
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.panel2.Location = new System.Drawing.Point(0, 2);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(18, 220);
            this.panel2.TabIndex = 14;
            this.panel2.Paint += new System.Windows.Forms.PaintEventHandler(this.panel2_Paint);
            // 
            // tbLowerFourthX
            // 
            this.tbLowerFourthX.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.tbLowerFourthX.Location = new System.Drawing.Point(102, 248);
            this.tbLowerFourthX.Name = "tbLowerFourthX";
            this.tbLowerFourthX.Size = new System.Drawing.Size(52, 20);
            this.tbLowerFourthX.TabIndex = 8;
            this.tbLowerFourthX.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbLowerFourthX.Leave += new System.EventHandler(this.tb_TextChanged);
            // 
            // tbUpperFourthX
            // 
            this.tbUpperFourthX.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.tbUpperFourthX.Location = new System.Drawing.Point(214, 248);
            this.tbUpperFourthX.Name = "tbUpperFourthX";
            this.tbUpperFourthX.Size = new System.Drawing.Size(52, 20);
            this.tbUpperFourthX.TabIndex = 12;
            this.tbUpperFourthX.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbUpperFourthX.Leave += new System.EventHandler(this.tb_TextChanged);
            // 
            // panel3
            // 
            this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel3.Location = new System.Drawing.Point(70, 266);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(230, 18);
            this.panel3.TabIndex = 15;
            this.panel3.Paint += new System.Windows.Forms.PaintEventHandler(this.panel3_Paint);
            // 
            // ultraToolbarsManager1
            // 
            this.ultraToolbarsManager1.DesignerFlags = 1;
            this.ultraToolbarsManager1.DockWithinContainer = this;
            this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
            this.ultraToolbarsManager1.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.OfficeXP;
            buttonTool1.SharedPropsInternal.Caption = "Horizontaler Farbverlauf";
            buttonTool2.SharedPropsInternal.Caption = "Vertikaler Farbverlauf";
            buttonTool3.SharedPropsInternal.Caption = "Diagonaler Farbverlauf";
            this.ultraToolbarsManager1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool1,
            buttonTool2,
            buttonTool3});
            this.ultraToolbarsManager1.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.ultraToolbarsManager1_ToolClick);
            // 
            // PortfolioControl
            // 
            this.Controls.Add(this.tbLowerFourthX);
            this.Controls.Add(this.tbUpperFourthX);
            this.Controls.Add(this.tbCenterX);
            this.Controls.Add(this.tbLowerX);
            this.Controls.Add(this.tbUpperX);
            this.Controls.Add(this.tbLowerFourthY);
            this.Controls.Add(this.tbUpperFourthY);
            this.Controls.Add(this.tbLowerY);
            this.Controls.Add(this.tbUpperY);
            this.Controls.Add(this.tbLowerThirdY);
            this.Controls.Add(this.tbUpperThirdY);
            this.Controls.Add(this.tbCenterY);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.tbLowerThirdX);
            this.Controls.Add(this.tbUpperThirdX);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this._PortfolioControl_Toolbars_Dock_Area_Left);
            this.Controls.Add(this._PortfolioControl_Toolbars_Dock_Area_Right);
            this.Controls.Add(this._PortfolioControl_Toolbars_Dock_Area_Top);
            this.Controls.Add(this._PortfolioControl_Toolbars_Dock_Area_Bottom);
            this.MinimumSize = new System.Drawing.Size(300, 284);
            this.Name = "PortfolioControl";
            this.Size = new System.Drawing.Size(300, 284);
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion


        /// <summary>
        /// Wired to the Leave event of every break box, so a value is committed when focus leaves
        /// the box. The parsed value replaces its slot, and neighbouring slots that fall outside
        /// the range now bounding them are reset to a midpoint or fraction of that range, in a
        /// fixed order. Afterwards loadValues rewrites all boxes.
        /// </summary>
        private void tb_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // While SettingValues is true the edit is dropped and the box keeps the typed text
                // until the next loadValues.
                if (!_SettingValues)
                {
                    // Unparsable text yields the sentinel, so no slot changes and no event fires;
                    // loadValues below then puts the stored value back into the box.
                    decimal actualVal = getDecValue(((TextBox)sender).Text);
                    if (actualVal != decimal.MinValue)
                    {
                        if (sender == tbLowerX)
                        {
                            // Starting from [0, 25, 33, 50, 66, 75, 100] and typing 80: the center
                            // becomes 90, then slot 1 = 85, slot 5 = 95, slot 2 = 86.67 and slot 4
                            // = 93.33, giving [80, 85, 86.67, 90, 93.33, 95, 100]. Each later
                            // check uses values fixed by the earlier ones, so the order of these
                            // lines matters.
                            _AllXValues[0] = actualVal;
                            if (_AllXValues[6] < _AllXValues[0]) _AllXValues[6] = _AllXValues[0];
                            if (_AllXValues[3] < _AllXValues[0] || _AllXValues[3] > _AllXValues[6]) _AllXValues[3] = _AllXValues[0] + (_AllXValues[6] - _AllXValues[0]) / 2;
                            if (_AllXValues[1] < _AllXValues[0] || _AllXValues[1] > _AllXValues[3]) _AllXValues[1] = _AllXValues[0] + (_AllXValues[3] - _AllXValues[0]) / 2;
                            if (_AllXValues[5] < _AllXValues[3] || _AllXValues[5] > _AllXValues[6]) _AllXValues[5] = _AllXValues[3] + (_AllXValues[6] - _AllXValues[3]) / 2;
                            if (_AllXValues[2] < _AllXValues[0] || _AllXValues[2] > _AllXValues[6]) _AllXValues[2] = _AllXValues[0] + (_AllXValues[6] - _AllXValues[0]) / 3;
                            if (_AllXValues[4] < _AllXValues[2] || _AllXValues[4] > _AllXValues[6]) _AllXValues[4] = _AllXValues[2] + (_AllXValues[6] - _AllXValues[2]) / 2;
                        }
                        else if (sender == tbLowerFourthX)
                        {
                            // A new lower fourth widens lower and upper if needed and resets an
                            // out-of-range center to one third of the way from the lower fourth to
                            // the upper break; the third slots are not checked here.
                            _AllXValues[1] = actualVal;
                            if (_AllXValues[0] > _AllXValues[1]) _AllXValues[0] = _AllXValues[1];
                            if (_AllXValues[6] < _AllXValues[1]) _AllXValues[6] = _AllXValues[1];
                            if (_AllXValues[3] < _AllXValues[1] || _AllXValues[3] > _AllXValues[6]) _AllXValues[3] = _AllXValues[1] + (_AllXValues[6] - _AllXValues[1]) / 3;
                            if (_AllXValues[5] < _AllXValues[3] || _AllXValues[5] > _AllXValues[6]) _AllXValues[5] = _AllXValues[3] + (_AllXValues[6] - _AllXValues[3]) / 2;
                        }
                        else if (sender == tbLowerThirdX)
                        {
                            // A new lower third widens lower and upper if needed and repairs only
                            // the upper third; the center and fourth slots are not checked.
                            _AllXValues[2] = actualVal;
                            if (_AllXValues[0] > _AllXValues[2]) _AllXValues[0] = _AllXValues[2];
                            if (_AllXValues[6] < _AllXValues[2]) _AllXValues[6] = _AllXValues[2];
                            if (_AllXValues[4] < _AllXValues[2] || _AllXValues[4] > _AllXValues[6]) _AllXValues[4] = _AllXValues[2] + (_AllXValues[6] - _AllXValues[2]) / 2;
                        }
                        else if (sender == tbCenterX)
                        {
                            // A new center widens lower and upper if needed, then puts an
                            // out-of-range lower or upper fourth at the midpoint of its half.
                            _AllXValues[3] = actualVal;
                            if (_AllXValues[0] > _AllXValues[3]) _AllXValues[0] = _AllXValues[3];
                            if (_AllXValues[6] < _AllXValues[3]) _AllXValues[6] = _AllXValues[3];
                            if (_AllXValues[1] < _AllXValues[0] || _AllXValues[1] > _AllXValues[3]) _AllXValues[1] = _AllXValues[0] + (_AllXValues[3] - _AllXValues[0]) / 2;
                            if (_AllXValues[5] < _AllXValues[3] || _AllXValues[5] > _AllXValues[6]) _AllXValues[5] = _AllXValues[3] + (_AllXValues[6] - _AllXValues[3]) / 2;
                        }
                        else if (sender == tbUpperThirdX)
                        {
                            // A new upper third widens lower and upper if needed and repairs only
                            // the lower third, putting it at the midpoint between lower and the
                            // new value.
                            _AllXValues[4] = actualVal;
                            if (_AllXValues[0] > _AllXValues[4]) _AllXValues[0] = _AllXValues[4];
                            if (_AllXValues[6] < _AllXValues[4]) _AllXValues[6] = _AllXValues[4];
                            if (_AllXValues[2] < _AllXValues[0] || _AllXValues[2] > _AllXValues[4]) _AllXValues[2] = _AllXValues[0] + (_AllXValues[4] - _AllXValues[0]) / 2;
                        }
                        else if (sender == tbUpperFourthX)
                        {
                            // The center is placed two thirds of the way from lower to the new
                            // upper fourth. From [0, 25, 33, 50, 66, 75, 100], typing 30 gives
                            // center 20 and lower fourth 10, while slots 2 and 4 stay at 33 and
                            // 66.
                            _AllXValues[5] = actualVal;
                            if (_AllXValues[0] > _AllXValues[5]) _AllXValues[0] = _AllXValues[5];
                            if (_AllXValues[6] < _AllXValues[5]) _AllXValues[6] = _AllXValues[5];
                            if (_AllXValues[3] > _AllXValues[5] || _AllXValues[3] < _AllXValues[0]) _AllXValues[3] = _AllXValues[0] + 2 * (_AllXValues[5] - _AllXValues[0]) / 3;
                            if (_AllXValues[1] > _AllXValues[3] || _AllXValues[1] < _AllXValues[0]) _AllXValues[1] = _AllXValues[0] + (_AllXValues[3] - _AllXValues[0]) / 2;
                        }
                        else if (sender == tbUpperX)
                        {
                            // Mirrors the lower branch: a new upper break pulls lower down if
                            // needed, then center, fourths and thirds are checked in the same
                            // order as there.
                            _AllXValues[6] = actualVal;
                            if (_AllXValues[0] > _AllXValues[6]) _AllXValues[0] = _AllXValues[6];
                            if (_AllXValues[3] > _AllXValues[6] || _AllXValues[3] < _AllXValues[0]) _AllXValues[3] = _AllXValues[0] + (_AllXValues[6] - _AllXValues[0]) / 2;
                            if (_AllXValues[1] > _AllXValues[3] || _AllXValues[1] < _AllXValues[0]) _AllXValues[1] = _AllXValues[0] + (_AllXValues[3] - _AllXValues[0]) / 2;
                            if (_AllXValues[5] > _AllXValues[6] || _AllXValues[5] < _AllXValues[3]) _AllXValues[5] = _AllXValues[3] + (_AllXValues[6] - _AllXValues[3]) / 2;
                            if (_AllXValues[2] > _AllXValues[6] || _AllXValues[2] < _AllXValues[0]) _AllXValues[2] = _AllXValues[0] + (_AllXValues[6] - _AllXValues[0]) / 3;
                            if (_AllXValues[4] > _AllXValues[6] || _AllXValues[4] < _AllXValues[2]) _AllXValues[4] = _AllXValues[2] + (_AllXValues[6] - _AllXValues[2]) / 2;
                        }
                        else if (sender == tbLowerY)
                        {
                            // The Y branches apply the same rules and the same order as the X
                            // branches, to _AllYValues.
                            _AllYValues[0] = actualVal;
                            if (_AllYValues[6] < _AllYValues[0]) _AllYValues[6] = _AllYValues[0];
                            if (_AllYValues[3] < _AllYValues[0] || _AllYValues[3] > _AllYValues[6]) _AllYValues[3] = _AllYValues[0] + (_AllYValues[6] - _AllYValues[0]) / 2;
                            if (_AllYValues[1] < _AllYValues[0] || _AllYValues[1] > _AllYValues[3]) _AllYValues[1] = _AllYValues[0] + (_AllYValues[3] - _AllYValues[0]) / 2;
                            if (_AllYValues[5] < _AllYValues[3] || _AllYValues[5] > _AllYValues[6]) _AllYValues[5] = _AllYValues[3] + (_AllYValues[6] - _AllYValues[3]) / 2;
                            if (_AllYValues[2] < _AllYValues[0] || _AllYValues[2] > _AllYValues[6]) _AllYValues[2] = _AllYValues[0] + (_AllYValues[6] - _AllYValues[0]) / 3;
                            if (_AllYValues[4] < _AllYValues[2] || _AllYValues[4] > _AllYValues[6]) _AllYValues[4] = _AllYValues[2] + (_AllYValues[6] - _AllYValues[2]) / 2;
                        }
                        else if (sender == tbLowerFourthY)
                        {
                            _AllYValues[1] = actualVal;
                            if (_AllYValues[0] > _AllYValues[1]) _AllYValues[0] = _AllYValues[1];
                            if (_AllYValues[6] < _AllYValues[1]) _AllYValues[6] = _AllYValues[1];
                            if (_AllYValues[3] < _AllYValues[1] || _AllYValues[3] > _AllYValues[6]) _AllYValues[3] = _AllYValues[1] + (_AllYValues[6] - _AllYValues[1]) / 3;
                            if (_AllYValues[5] < _AllYValues[3] || _AllYValues[5] > _AllYValues[6]) _AllYValues[5] = _AllYValues[3] + (_AllYValues[6] - _AllYValues[3]) / 2;
                        }
                        else if (sender == tbLowerThirdY)
                        {
                            _AllYValues[2] = actualVal;
                            if (_AllYValues[0] > _AllYValues[2]) _AllYValues[0] = _AllYValues[2];
                            if (_AllYValues[6] < _AllYValues[2]) _AllYValues[6] = _AllYValues[2];
                            if (_AllYValues[4] < _AllYValues[2] || _AllYValues[4] > _AllYValues[6]) _AllYValues[4] = _AllYValues[2] + (_AllYValues[6] - _AllYValues[2]) / 2;
                        }
                        else if (sender == tbCenterY)
                        {
                            _AllYValues[3] = actualVal;
                            if (_AllYValues[0] > _AllYValues[3]) _AllYValues[0] = _AllYValues[3];
                            if (_AllYValues[6] < _AllYValues[3]) _AllYValues[6] = _AllYValues[3];
                            if (_AllYValues[1] < _AllYValues[0] || _AllYValues[1] > _AllYValues[3]) _AllYValues[1] = _AllYValues[0] + (_AllYValues[3] - _AllYValues[0]) / 2;
                            if (_AllYValues[5] < _AllYValues[3] || _AllYValues[5] > _AllYValues[6]) _AllYValues[5] = _AllYValues[3] + (_AllYValues[6] - _AllYValues[3]) / 2;
                        }
                        else if (sender == tbUpperThirdY)
                        {
                            _AllYValues[4] = actualVal;
                            if (_AllYValues[0] > _AllYValues[4]) _AllYValues[0] = _AllYValues[4];
                            if (_AllYValues[6] < _AllYValues[4]) _AllYValues[6] = _AllYValues[4];
                            if (_AllYValues[2] < _AllYValues[0] || _AllYValues[2] > _AllYValues[4]) _AllYValues[2] = _AllYValues[0] + (_AllYValues[4] - _AllYValues[0]) / 2;
                        }
                        else if (sender == tbUpperFourthY)
                        {
                            _AllYValues[5] = actualVal;
                            if (_AllYValues[0] > _AllYValues[5]) _AllYValues[0] = _AllYValues[5];
                            if (_AllYValues[6] < _AllYValues[5]) _AllYValues[6] = _AllYValues[5];
                            if (_AllYValues[3] > _AllYValues[5] || _AllYValues[3] < _AllYValues[0]) _AllYValues[3] = _AllYValues[0] + 2 * (_AllYValues[5] - _AllYValues[0]) / 3;
                            if (_AllYValues[1] > _AllYValues[3] || _AllYValues[1] < _AllYValues[0]) _AllYValues[1] = _AllYValues[0] + (_AllYValues[3] - _AllYValues[0]) / 2;
                        }
                        else if (sender == tbUpperY)
                        {
                            _AllYValues[6] = actualVal;
                            if (_AllYValues[0] > _AllYValues[6]) _AllYValues[0] = _AllYValues[6];
                            if (_AllYValues[3] > _AllYValues[6] || _AllYValues[3] < _AllYValues[0]) _AllYValues[3] = _AllYValues[0] + (_AllYValues[6] - _AllYValues[0]) / 2;
                            if (_AllYValues[1] > _AllYValues[3] || _AllYValues[1] < _AllYValues[0]) _AllYValues[1] = _AllYValues[0] + (_AllYValues[3] - _AllYValues[0]) / 2;
                            if (_AllYValues[5] > _AllYValues[6] || _AllYValues[5] < _AllYValues[3]) _AllYValues[5] = _AllYValues[3] + (_AllYValues[6] - _AllYValues[3]) / 2;
                            if (_AllYValues[2] > _AllYValues[6] || _AllYValues[2] < _AllYValues[0]) _AllYValues[2] = _AllYValues[0] + (_AllYValues[6] - _AllYValues[0]) / 3;
                            if (_AllYValues[4] > _AllYValues[6] || _AllYValues[4] < _AllYValues[2]) _AllYValues[4] = _AllYValues[2] + (_AllYValues[6] - _AllYValues[2]) / 2;
                        }
                        // Raised only after a value parsed successfully; the repairs above are
                        // part of the same change.
                        fireValueChanged();
                    }
                    // Runs for valid and invalid input alike, reformatting a valid entry to the N
                    // format and restoring the stored value after invalid text.
                    loadValues();
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Writes all 14 boxes from the two value arrays, hidden boxes included, using the current
        /// culture.
        /// </summary>
        private void loadValues()
        {
            // The caller's SettingValues state is restored afterwards rather than cleared, so a
            // caller that set SettingValues stays in that mode after the reload.
            bool tempSettingValues = _SettingValues;
            _SettingValues = true;

            // With _XDecimals = 2 and an en-US culture, 1234.5 shows as "1,234.50"; getDecValue
            // accepts the group separator, so the text parses back to the same value.
            String formatString = "N" + _XDecimals;
            tbLowerX.Text = _AllXValues[0].ToString(formatString, NumberFormatInfo.CurrentInfo);
            tbLowerFourthX.Text = _AllXValues[1].ToString(formatString, NumberFormatInfo.CurrentInfo);
            tbLowerThirdX.Text = _AllXValues[2].ToString(formatString, NumberFormatInfo.CurrentInfo);
            tbCenterX.Text = _AllXValues[3].ToString(formatString, NumberFormatInfo.CurrentInfo);
            tbUpperThirdX.Text = _AllXValues[4].ToString(formatString, NumberFormatInfo.CurrentInfo);
            tbUpperFourthX.Text = _AllXValues[5].ToString(formatString, NumberFormatInfo.CurrentInfo);
            tbUpperX.Text = _AllXValues[6].ToString(formatString, NumberFormatInfo.CurrentInfo);

            formatString = "N" + _YDecimals;
            tbLowerY.Text = _AllYValues[0].ToString(formatString, NumberFormatInfo.CurrentInfo);
            tbLowerFourthY.Text = _AllYValues[1].ToString(formatString, NumberFormatInfo.CurrentInfo);
            tbLowerThirdY.Text = _AllYValues[2].ToString(formatString, NumberFormatInfo.CurrentInfo);
            tbCenterY.Text = _AllYValues[3].ToString(formatString, NumberFormatInfo.CurrentInfo);
            tbUpperThirdY.Text = _AllYValues[4].ToString(formatString, NumberFormatInfo.CurrentInfo);
            tbUpperFourthY.Text = _AllYValues[5].ToString(formatString, NumberFormatInfo.CurrentInfo);
            tbUpperY.Text = _AllYValues[6].ToString(formatString, NumberFormatInfo.CurrentInfo);

            _SettingValues = tempSettingValues;
        }
    }
}
