/*
 * A Windows Forms user control that lists categories in a spread grid, one row per category:
 * column 0 shows a style (brush, symbol, pen or numeric size), column 1 the category value as
 * text, and an optional column 2 a count. The list _Characteristics is the model, and its indices
 * match row indices. initCharacteristics rebuilds every row from that list, while InitContent,
 * SetAttributesToVisibleCategories and UpdateAttributes write both the list and the rows they
 * touch directly. ControlMode chooses which style kind column 0 renders. Clicks in column 0 open a
 * picker, write the result to both the cell and the list, and then raise CharacteristicsChanged.
 * Hidden categories are marked by row back colour, and several queries return only the leading run
 * of visible categories.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;

namespace SymeLor.GeoMarketing.Gui {
    internal class CharacteristicsControl : UserControl {
        #region variables
        /// <summary>
        /// CharacteristicRemoved is raised by RemoveCurrent with the removed wrapper, after the
        /// list entry is gone and the grid has been rebuilt.
        /// </summary>
        public delegate void CharacteristicRemovedEventHandler(CharacteristicWrapper wrapper);
        public event CharacteristicRemovedEventHandler CharacteristicRemoved;
        /// <summary>
        /// CharacteristicsChanged is raised after a picker dialog in column 0 returns a new style;
        /// the sender is this control and the event args are null.
        /// </summary>
        public event EventHandler CharacteristicsChanged;
        /// <summary>
        /// These two events only relay clicks on the sort picture boxes, with null args; the
        /// control does not reorder anything itself.
        /// </summary>
        public event EventHandler SortValuesClicked;
        public event EventHandler SortFrequencyClicked;

        private FpSpread fpSpread1;
        private SheetView fpSpread1_Sheet1;
        private IContainer components;
        private ToolTip toolTip1;
        private PictureBox pbSortFrequency;
        private PictureBox pbSortValues;

        /// <summary>
        /// These are the values for ControlMode, which select what column 0 renders and how a click
        /// edits it. SOLIDBRUSH renders like BRUSH, but a click opens a plain colour picker instead
        /// of the brush picker.
        /// </summary>
        public const int BRUSH = 0;
        public const int SYMBOL = 1;
        public const int PEN = 2;
        public const int SIZE = 3;
        public const int SOLIDBRUSH = 4;
        /// <summary>
        /// The current mode stays 0, which is BRUSH, until ControlMode is set.
        /// </summary>
        private int _Mode;
        /// <summary>
        /// isRowEnabled compares a row's back colour with ROW_COLOR_ENABLED, so these two colours
        /// decide which rows react to clicks and the hand cursor. If they were equal, every row
        /// would count as enabled.
        /// </summary>
        private Color ROW_COLOR_ENABLED = SystemColors.Window;
        private Color ROW_COLOR_DISABLED = Color.LightGray;
        /// <summary>
        /// This flag is read only when a BRUSH-mode click chooses between the two PickBrush
        /// overloads.
        /// </summary>
        private bool _ShowAdvancedFillOptions = true;
        /// <summary>
        /// Column 0's header label is a single space. HDRVALUE is fetched from the string table by
        /// a field initializer, so the fetch runs before the constructor body, including its
        /// GuiManager.Instance check.
        /// </summary>
        private String HDRSTYLE = " ";
        private String HDRVALUE = GuiManager.StringTable.Get("CategoryControlCategoryName");
        /// <summary>
        /// This is the model behind the grid: entry i belongs to row i. Every index-based method
        /// relies on the list count and the sheet's RowCount agreeing.
        /// </summary>
        private List<CharacteristicWrapper> _Characteristics = new List<CharacteristicWrapper>();
        /// <summary>
        /// The symbol and pen pickers set this flag when the new size differs from the old one by
        /// more than the 0.1 tolerance. GetSizeChangedFlag reads it and can clear it.
        /// </summary>
        private bool _sizeChangedFlag;
        /// <summary>
        /// initCharacteristics uses this number to format float and double values. InitContent
        /// takes its own argument instead and does not store it here.
        /// </summary>
        private int _numberOfDecimalPlaces;
        /// <summary>
        /// This field is false until SortButtonsVisible is set. The constructor, the property
        /// setter and ResizeMe all copy it to the buttons' visibility.
        /// </summary>
        private bool _sortButtonsVisible;
        #endregion variables

        #region construction
        /// <summary>
        /// Initializes a new instance of the CharacteristicsControl class.
        /// </summary>
        public CharacteristicsControl() {
            // This call is required by the Windows Form Designer.
            InitializeComponent();
            // The skin is applied before the instance check below, so it is set even when the rest
            // of the setup is skipped.
            GuiComponentAccessor.SetDefaultSkin(fpSpread1, fpSpread1_Sheet1);
            // Without a GuiManager instance the constructor stops here: there are no header labels
            // and no handlers for visibility, mouse move or the sort buttons, and no tooltips. The
            // handlers wired in InitializeComponent for cell click, text tips, cell change and
            // resize stay active.
            if (SymeLor.GeoMarketing.Gui.GuiManager.Instance == null) return;

            initGrid();
            // Column widths are recomputed each time the control's visibility changes, as they are
            // on Resize.
            this.VisibleChanged += new EventHandler(handle_CharacteristicsControl_VisibleChanged);
            this.fpSpread1.MouseMove += new MouseEventHandler(handle_fpSpread1_MouseMove);
            pbSortValues.Click += new EventHandler(handle_pbSortValues_Click);
            pbSortFrequency.Click += new EventHandler(handle_pbSortFrequency_Click);
            toolTip1.SetToolTip(pbSortValues, SymeLor.GeoMarketing.Gui.GuiStrings.CategoryControl_Tooltip_Sort_Categories);
            toolTip1.SetToolTip(pbSortFrequency, SymeLor.GeoMarketing.Gui.GuiStrings.CategoryControl_Tooltip_Sort_Frequency);
            // _sortButtonsVisible is still false at this point, so both buttons start hidden until
            // SortButtonsVisible turns them on.
            pbSortValues.Visible = _sortButtonsVisible;
            pbSortFrequency.Visible = _sortButtonsVisible;
        }

        #endregion construction
        #region methods
        /// <summary>
        /// InitContent loads parallel arrays, one entry per category. It returns without any change
        /// when an array is null or the lengths differ. New wrappers get default brush, symbol and
        /// pen objects, size 0 and the index as text. Unlike initCharacteristics, the style cell is
        /// chosen by each attribute's runtime type, not by ControlMode. A row whose attribute is
        /// null or of another type keeps whatever column 0 held before.
        /// </summary>
        public void InitContent(object[] values, object[] attributes, int[] frequencies, bool[] visibilities, int numberOfDecimalPlaces) {
            if (values == null || attributes == null || frequencies == null || visibilities == null)
                return;
            if (values.Length != attributes.Length || values.Length != frequencies.Length || values.Length != visibilities.Length)
                return;

            //Sizes the value column so that decimal category values fit
            int value_length = 255;
            TextCellType valueCell = new TextCellType();
            // The "N" format with the decimal count uses the current culture's separators. For
            // example, numberOfDecimalPlaces 2 turns 3.14159 into "3.14".
            string fmtNormal = "N" + numberOfDecimalPlaces.ToString();
            for (int i = 0; i < values.Length; i++) {
                // Only float and double get fixed decimals; int, decimal and other types go
                // through ToString. A null value throws here.
                if (values[i] is float)
                    value_length = Math.Max(value_length, ((float)values[i]).ToString(fmtNormal).Length);
                else if (values[i] is Double)
                    value_length = Math.Max(value_length, ((Double)values[i]).ToString(fmtNormal).Length);
                else
                    value_length = Math.Max(value_length, values[i].ToString().Length);
            }

            valueCell.MaxLength = value_length;
            fpSpread1_Sheet1.Columns[1].CellType = valueCell;
            // RowCount is set before the list is refilled, so rows beyond the new count are
            // dropped and every index g below is a valid row.
            this.fpSpread1_Sheet1.RowCount = values.Length;
            this._Characteristics.Clear();

            for (int g = 0; g < values.Length; g++) {
                this._Characteristics.Add(new CharacteristicWrapper(values[g], new RgBrush(), new RgSymbol(), new RgPen(), 0, g.ToString(), frequencies[g], visibilities[g]));

                //Formats decimal values with the set number of decimal places
                if (values[g] is float)
                    this.fpSpread1_Sheet1.Cells[g, 1].Value = ((float)values[g]).ToString(fmtNormal);
                else if (values[g] is Double)
                    this.fpSpread1_Sheet1.Cells[g, 1].Value = ((Double)values[g]).ToString(fmtNormal);
                else
                    this.fpSpread1_Sheet1.Cells[g, 1].Value = values[g].ToString();


                // The attribute types are checked in the order brush, pen, symbol. The
                // three-argument setters also store the visibility as the wrapper's Enabled flag.
                if ((attributes[g] != null) && (attributes[g] is RgBrush)) {
                    _Characteristics[g].Brush = (RgBrush)attributes[g];
                    setRowBrush(g, (RgBrush)attributes[g], visibilities[g]);
                } else if ((attributes[g] != null) && (attributes[g] is RgPen)) {
                    _Characteristics[g].Pen = (RgPen)attributes[g];
                    setRowPen(g, (RgPen)attributes[g], visibilities[g]);
                } else if ((attributes[g] != null) && (attributes[g] is RgSymbol)) {
                    _Characteristics[g].Symbol = (RgSymbol)attributes[g];
                    setRowSymbol(g, (RgSymbol)attributes[g], visibilities[g]);
                }
                // Counts are written only after AddCounterColumn has added column 2.
                if (fpSpread1_Sheet1.ColumnCount > 2)
                    fpSpread1_Sheet1.Cells[g, 2].Value = frequencies[g];

                // isRowEnabled reads this back colour later to decide whether the row accepts
                // clicks.
                fpSpread1_Sheet1.Rows[g].BackColor = visibilities[g] ? this.ROW_COLOR_ENABLED : this.ROW_COLOR_DISABLED;
            }
            fpSpread1.Refresh();
        }

        /// <summary>
        /// Attributes are applied by position to the leading run of visible categories. The loop
        /// returns at the first hidden category or when the index passes the row or list count. For
        /// example, with visibility [true, true, false, true] and four attributes, rows 0 and 1 are
        /// updated and row 3 is left unchanged. The two-argument setters leave each cell's Enabled
        /// flag as it was. A null array throws.
        /// </summary>
        public void SetAttributesToVisibleCategories(object[] attributes) {
            for (int i = 0; i < attributes.Length; i++) {
                if (i >= fpSpread1_Sheet1.Rows.Count || i >= _Characteristics.Count)
                    return;
                if (!(this._Characteristics[i].IsVisible))
                    return;

                // Null entries and unknown types match no branch and leave the category unchanged.
                if (attributes[i] is RgBrush) {
                    _Characteristics[i].Brush = (RgBrush)attributes[i];
                    setRowBrush(i, (RgBrush)attributes[i]);
                } else if (attributes[i] is RgPen) {
                    _Characteristics[i].Pen = (RgPen)attributes[i];
                    setRowPen(i, (RgPen)attributes[i]);
                } else if (attributes[i] is RgSymbol) {
                    _Characteristics[i].Symbol = (RgSymbol)attributes[i];
                    setRowSymbol(i, (RgSymbol)attributes[i]);
                }
            }
            fpSpread1.Refresh();
        }

        /// <summary>
        /// Attributes are matched to categories by value text, not by position. Each pair is
        /// compared with every category, so all categories with the same text receive the
        /// attribute, and hidden categories are updated too. For example, values {1.5} reaches a
        /// category holding 1.5f as well as one holding 1.5 as a double, since both print "1.5". A
        /// null array or a length mismatch returns without change.
        /// </summary>
        public void UpdateAttributes(object[] values, object[] attributes) {
            if (values == null || attributes == null)
                return;
            if (values.Length != attributes.Length)
                return;

            for (int i = 0; i < values.Length; i++) {
                for (int j = 0; j < this._Characteristics.Count; j++) {
                    CharacteristicWrapper wrapper = this._Characteristics[j];
                    // Both sides are compared as text, so numeric category values match too. A
                    // null values[i] throws before the comparison.
                    if (values[i].ToString().CompareTo(wrapper.Value.ToString()) == 0) {
                        if (attributes[i] is RgBrush) {
                            wrapper.Brush = (RgBrush)attributes[i];
                            setRowBrush(j, (RgBrush)attributes[i]);
                        } else if (attributes[i] is RgPen) {
                            wrapper.Pen = (RgPen)attributes[i];
                            setRowPen(j, (RgPen)attributes[i]);
                        } else if (attributes[i] is RgSymbol) {
                            wrapper.Symbol = (RgSymbol)attributes[i];
                            setRowSymbol(j, (RgSymbol)attributes[i]);
                        }
                    }
                }
            }
            fpSpread1.Refresh();
        }

        /// <summary>
        /// The method returns whether the latest symbol or pen pick changed the size, and passing
        /// true clears the flag. Each pick overwrites the flag, so a later pick with an unchanged
        /// size sets it back to false.
        /// </summary>
        public bool GetSizeChangedFlag(bool resetFlag) {
            bool result = _sizeChangedFlag;
            if (resetFlag) _sizeChangedFlag = false;
            return result;
        }
        #endregion methods
        #region properties

        /// <summary>
        /// The setter only stores the number. It takes effect at the next initCharacteristics,
        /// which runs through ControlMode, the array setters, Add, RemoveCurrent or SetColors, so
        /// set it before those.
        /// </summary>
        public int NumberOfDecimalPlaces {
            get { return this._numberOfDecimalPlaces; }
            set { this._numberOfDecimalPlaces = value; }
        }

        /// <summary>
        /// The setter shows both buttons, but the next ResizeMe hides the frequency button again
        /// while the grid has no third column.
        /// </summary>
        public bool SortButtonsVisible {
            get { return _sortButtonsVisible; }
            set {
                _sortButtonsVisible = value;
                pbSortFrequency.Visible = value;
                pbSortValues.Visible = value;
            }
        }
        /// <summary>
        /// In every mode except SIZE, column 0 gets the custom renderer and is locked, so styles
        /// change only through the click dialogs. In SIZE mode it becomes a number cell with one
        /// decimal place that the user can edit, and CellChanged writes the edits back. The grid is
        /// then rebuilt for the new mode.
        /// </summary>
        public int ControlMode {
            get { return _Mode; }
            set {
                _Mode = value;
                //Symbol size can only be changed by the user!
                if (_Mode != CharacteristicsControl.SIZE) {
                    this.fpSpread1_Sheet1.Columns[0].Renderer = new RgCellRenderer();
                    this.fpSpread1_Sheet1.Columns[0].Locked = true;
                } else if (_Mode == CharacteristicsControl.SIZE) {
                    NumberCellType test = new NumberCellType();
                    test.DecimalPlaces = 1;
                    this.fpSpread1_Sheet1.Columns[0].CellType = test;
                    this.fpSpread1_Sheet1.Columns[0].Locked = false;
                }
                initCharacteristics();
            }
        }

        /// <summary>
        /// The getter copies the symbol references into a new array. The setter assigns by index
        /// into the existing entries: a longer array throws, a shorter one leaves the remaining
        /// entries unchanged, and the list count never changes. The grid is then rebuilt.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RgSymbol[] Symbols {
            get {
                RgSymbol[] arr = new RgSymbol[_Characteristics.Count];
                for (int i = 0; i < arr.Length; i++)
                    arr[i] = _Characteristics[i].Symbol;

                return arr;
            }
            set {
                for (int i = 0; i < value.Length; i++) {
                    _Characteristics[i].Symbol = value[i];
                }
                initCharacteristics();
            }
        }

        /// <summary>
        /// Brushes works like Symbols, for the brush of each category.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RgBrush[] Brushes {
            get {
                RgBrush[] arr = new RgBrush[_Characteristics.Count];
                for (int i = 0; i < arr.Length; i++)
                    arr[i] = _Characteristics[i].Brush;

                return arr;
            }
            set {
                for (int i = 0; i < value.Length; i++) {
                    _Characteristics[i].Brush = value[i];
                }
                initCharacteristics();
            }
        }

        /// <summary>
        /// Pens works like Symbols, for the pen of each category.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RgPen[] Pens {
            get {
                RgPen[] arr = new RgPen[_Characteristics.Count];
                for (int i = 0; i < arr.Length; i++)
                    arr[i] = _Characteristics[i].Pen;

                return arr;
            }
            set {
                for (int i = 0; i < value.Length; i++) {
                    _Characteristics[i].Pen = value[i];
                }
                initCharacteristics();
            }
        }

        /// <summary>
        /// Sizes works like Symbols, but column 0 shows the sizes only in SIZE mode. Unlike the
        /// other arrays, this property carries no designer attributes.
        /// </summary>
        public float[] Sizes {
            get {
                float[] arr = new float[_Characteristics.Count];
                for (int i = 0; i < arr.Length; i++)
                    arr[i] = _Characteristics[i].Size;

                return arr;
            }
            set {
                for (int i = 0; i < value.Length; i++) {
                    _Characteristics[i].Size = value[i];
                }
                initCharacteristics();
            }
        }

        /// <summary>
        /// The setter replaces the whole list with new wrappers that have default brush, symbol and
        /// pen objects and size 0. Any earlier styles are lost, so set the style arrays after this.
        /// </summary>
        [Browsable(false)]
        public object[] Values {
            get {
                object[] arr = new object[_Characteristics.Count];
                for (int i = 0; i < arr.Length; i++)
                    arr[i] = _Characteristics[i].Value;

                return arr;
            }
            set {
                this._Characteristics.Clear();
                for (int i = 0; i < value.Length; i++) {
                    this._Characteristics.Add(new CharacteristicWrapper(value[i], new RgBrush(), new RgSymbol(), new RgPen(), 0, i.ToString()));
                }
                initCharacteristics();
            }
        }

        /// <summary>
        /// This returns only the leading run of visible categories, stopping at the first hidden
        /// one. For visibility [true, false, true], it returns one value and one brush. Both
        /// outputs are non-null arrays on return, and they are empty when the list is empty or its
        /// first category is hidden.
        /// </summary>
        public void GetVisibleCategories(out object[] visibleValues, out RgBrush[] visibleBrushes) {
            visibleValues = null;
            visibleBrushes = null;
            List<object> l_VisibleValues = new List<object>();
            List<RgBrush> l_VisibleBrushes = new List<RgBrush>();
            for (int i = 0; i < this._Characteristics.Count; i++) {
                if (this._Characteristics[i].IsVisible) {
                    l_VisibleValues.Add(this._Characteristics[i].Value);
                    l_VisibleBrushes.Add(this._Characteristics[i].Brush);
                } else {
                    visibleValues = l_VisibleValues.ToArray();
                    visibleBrushes = l_VisibleBrushes.ToArray();
                    return;
                }
            }
            visibleValues = l_VisibleValues.ToArray();
            visibleBrushes = l_VisibleBrushes.ToArray();
        }

        /// <summary>
        /// This overload works like the brush overload, but collects symbols.
        /// </summary>
        public void GetVisibleCategories(out object[] visibleValues, out RgSymbol[] visibleSymbols) {
            visibleValues = null;
            visibleSymbols = null;
            List<object> l_VisibleValues = new List<object>();
            List<RgSymbol> l_VisibleSymbols = new List<RgSymbol>();
            for (int i = 0; i < this._Characteristics.Count; i++) {
                if (this._Characteristics[i].IsVisible) {
                    l_VisibleValues.Add(this._Characteristics[i].Value);
                    l_VisibleSymbols.Add(this._Characteristics[i].Symbol);
                } else {
                    visibleValues = l_VisibleValues.ToArray();
                    visibleSymbols = l_VisibleSymbols.ToArray();
                    return;
                }
            }
            visibleValues = l_VisibleValues.ToArray();
            visibleSymbols = l_VisibleSymbols.ToArray();
        }

        /// <summary>
        /// This overload works like the brush overload, but collects pens.
        /// </summary>
        public void GetVisibleCategories(out object[] visibleValues, out RgPen[] visiblePens) {
            visibleValues = null;
            visiblePens = null;
            List<object> l_VisibleValues = new List<object>();
            List<RgPen> l_VisiblePens = new List<RgPen>();
            for (int i = 0; i < this._Characteristics.Count; i++) {
                if (this._Characteristics[i].IsVisible) {
                    l_VisibleValues.Add(this._Characteristics[i].Value);
                    l_VisiblePens.Add(this._Characteristics[i].Pen);
                } else {
                    visibleValues = l_VisibleValues.ToArray();
                    visiblePens = l_VisiblePens.ToArray();
                    return;
                }
            }
            visibleValues = l_VisibleValues.ToArray();
            visiblePens = l_VisiblePens.ToArray();
        }

        /// <summary>
        /// The result is the index of the first hidden category, which equals the length of the
        /// Visible* arrays. For example, [true, true, false, true] gives 2, and a list with every
        /// category visible gives Count.
        /// </summary>
        public int GetVisibleValueCount() {
            int i = 0;
            for (; i < this._Characteristics.Count; i++) {
                if (!this._Characteristics[i].IsVisible)
                    return i;
            }
            return i;
        }

        /// <summary>
        /// VisibleValues and the three properties below use the same leading-run rule as
        /// GetVisibleCategories.
        /// </summary>
        public object[] VisibleValues {
            get {
                List<object> l = new List<object>();
                for (int i = 0; i < _Characteristics.Count; i++) {
                    if (_Characteristics[i].IsVisible) {
                        l.Add(_Characteristics[i].Value);
                    } else {
                        return l.ToArray();
                    }
                }
                return l.ToArray();
            }
        }

        public RgBrush[] VisibleBrushes {
            get {
                List<RgBrush> l = new List<RgBrush>();
                for (int i = 0; i < _Characteristics.Count; i++) {
                    if (_Characteristics[i].IsVisible) {
                        l.Add(_Characteristics[i].Brush);
                    } else {
                        return l.ToArray();
                    }
                }
                return l.ToArray();
            }
        }

        public RgSymbol[] VisibleSymbols {
            get {
                List<RgSymbol> l = new List<RgSymbol>();
                for (int i = 0; i < _Characteristics.Count; i++) {
                    if (_Characteristics[i].IsVisible) {
                        l.Add(_Characteristics[i].Symbol);
                    } else {
                        return l.ToArray();
                    }
                }
                return l.ToArray();
            }
        }

        public RgPen[] VisiblePens {
            get {
                List<RgPen> l = new List<RgPen>();
                for (int i = 0; i < _Characteristics.Count; i++) {
                    if (_Characteristics[i].IsVisible) {
                        l.Add(_Characteristics[i].Pen);
                    } else {
                        return l.ToArray();
                    }
                }
                return l.ToArray();
            }
        }
        #endregion properties
        #region methods
        /// <summary>
        /// The method only stores the flag, which is read at the next BRUSH-mode click.
        /// </summary>
        public void ShowAdvancedFillOptions(bool show) {
            _ShowAdvancedFillOptions = show;
        }

        /// <summary>
        /// The colours are applied by index and only when their count equals the category count;
        /// otherwise the method does nothing. The existing brush, pen and symbol objects are
        /// changed in place, so references returned earlier by Brushes, Pens or Symbols also show
        /// the new colours.
        /// </summary>
        public void SetColors(Color[] colors) {
            if (colors.Length != this._Characteristics.Count)
                return;
            for (int i = 0; i < colors.Length; i++) {
                //SetColors the colors of the characteristic (already existing),
                //because only their attributes (i.e. SPSS colorrange etc) should change
                _Characteristics[i].Brush.ForeColor = colors[i];
                _Characteristics[i].Pen.Color = colors[i];
                // Only a symbol that uses a variable colour takes the new colour, and its original
                // colour is switched off; any other symbol keeps its colour.
                if (_Characteristics[i].Symbol.UsesVariableColor) {
                    _Characteristics[i].Symbol.UsesOriginalColor = false;
                    _Characteristics[i].Symbol.Color = colors[i];
                }
            }
            initCharacteristics();
            fpSpread1.Refresh();
        }
        /// <summary>
        /// The grid is rebuilt from the list for the current mode: RowCount is set to the list
        /// count, column 1 is sized and filled, column 0 is drawn per mode together with its
        /// Enabled flag, and back colours are set. Column 2 is not touched, so counts stay on their
        /// row indices even after a removal shifts the categories.
        /// </summary>
        private void initCharacteristics() {
            //Sizes the value column so that decimal category values fit
            int value_length = 255;
            TextCellType valueCell = new TextCellType();
            // RowCount is set before both loops so that every list index is a valid row.
            this.fpSpread1_Sheet1.RowCount = _Characteristics.Count;
            string strValue = "";
            //Formats decimal values with the set number of decimal places
            string fmtNormal = "N" + this._numberOfDecimalPlaces.ToString();
            for (int i = 0; i < this._Characteristics.Count; i++) {
                object val = _Characteristics[i].Value;
                if (val is float)
                    strValue = ((float)val).ToString(fmtNormal);
                else if (val is Double)
                    strValue = ((Double)val).ToString(fmtNormal);
                else
                    strValue = val.ToString();

                if (strValue.Length > value_length)
                    value_length = strValue.Length;
            }

            valueCell.MaxLength = value_length;
            this.fpSpread1_Sheet1.Columns[1].CellType = valueCell;

            for (int i = 0; i < this._Characteristics.Count; i++) {
                // A mode value outside 0 to 4 leaves column 0 unchanged. In SIZE mode the float is
                // stored directly in the number cell.
                if (_Mode == CharacteristicsControl.BRUSH || _Mode == CharacteristicsControl.SOLIDBRUSH) {
                    this.setRowBrush(i, _Characteristics[i].Brush, _Characteristics[i].IsVisible);
                } else if (_Mode == CharacteristicsControl.SYMBOL) {
                    this.setRowSymbol(i, _Characteristics[i].Symbol, _Characteristics[i].IsVisible);
                } else if (_Mode == CharacteristicsControl.PEN) {
                    this.setRowPen(i, _Characteristics[i].Pen, _Characteristics[i].IsVisible);
                } else if (_Mode == CharacteristicsControl.SIZE) {
                    this.fpSpread1_Sheet1.Cells[i, 0].Value = _Characteristics[i].Size;
                }

                //Formats decimal values with the set number of decimal places
                object val2 = _Characteristics[i].Value;
                if (val2 is float)
                    strValue = ((float)val2).ToString(fmtNormal);
                else if (val2 is Double)
                    strValue = ((Double)val2).ToString(fmtNormal);
                else
                    strValue = val2.ToString();

                fpSpread1_Sheet1.Cells[i, 1].Value = strValue;
                // As in InitContent, hidden categories keep the disabled colour and ignore clicks.
                fpSpread1_Sheet1.Rows[i].BackColor = _Characteristics[i].IsVisible ? this.ROW_COLOR_ENABLED : this.ROW_COLOR_DISABLED;
            }
            this.fpSpread1.Refresh();
        }

        /// <summary>
        /// Add appends the category and rebuilds the whole grid. CharacteristicsChanged is not
        /// raised.
        /// </summary>
        public void Add(CharacteristicWrapper category) {
            _Characteristics.Add(category);
            initCharacteristics();
        }

        /// <summary>
        /// The active cell's row is used as the list index, which relies on rows and entries
        /// sharing indices. The event fires after the rebuild, so handlers already see the updated
        /// grid.
        /// </summary>
        public void RemoveCurrent() {
            if (this.fpSpread1_Sheet1.ActiveCell == null)
                return;
            CharacteristicWrapper category = _Characteristics[this.fpSpread1_Sheet1.ActiveCell.Row.Index];
            _Characteristics.RemoveAt(this.fpSpread1_Sheet1.ActiveCell.Row.Index);
            initCharacteristics();
            if (CharacteristicRemoved != null) CharacteristicRemoved(category);
        }

        /// <summary>
        /// Default cursors are set here, and the MouseMove handler switches them to a hand over
        /// clickable parts.
        /// </summary>
        private void initGrid() {
            ResizeMe();
            this.fpSpread1_Sheet1.Columns[0].Label = this.HDRSTYLE;
            this.fpSpread1_Sheet1.Columns[1].Label = this.HDRVALUE;
            this.fpSpread1.SetCursor(CursorType.Normal, Cursors.Default);
            this.fpSpread1.SetCursor(CursorType.RowHeader, Cursors.Default);
            this.fpSpread1.SetCursor(CursorType.ColumnHeader, Cursors.Default);
        }

        /// <summary>
        /// Both sort handlers only raise their event, with null args.
        /// </summary>
        private void handle_pbSortFrequency_Click(object sender, EventArgs e) {
            if (SortFrequencyClicked != null)
                SortFrequencyClicked(this, null);
        }

        private void handle_pbSortValues_Click(object sender, EventArgs e) {
            if (SortValuesClicked != null)
                SortValuesClicked(this, null);
        }

        private void handle_CharacteristicsControl_VisibleChanged(object sender, EventArgs e) {
            ResizeMe();
        }

        /// <summary>
        /// A result of (-1, -1) means the pointer is not over a column header. Over a body cell,
        /// the hand cursor shows in column 0 on enabled rows only. Over the header, it shows on
        /// column 0, where a click toggles the colour ramp direction.
        /// </summary>
        private void handle_fpSpread1_MouseMove(object sender, MouseEventArgs e) {
            CellRange cell = fpSpread1.GetRootWorkbook().GetColumnHeaderCellFromPixel(e.X, e.Y);
            if (cell.Row == -1 && cell.Column == -1) {
                CellRange c = fpSpread1.GetCellFromPixel(0, 0, e.X, e.Y);
                if (c.Column == 0) {
                    if (isRowEnabled(c.Row))
                        fpSpread1.SetCursor(CursorType.RowHeader, Cursors.Hand);
                    else
                        fpSpread1.SetCursor(CursorType.RowHeader, Cursors.Default);
                } else {
                    fpSpread1.SetCursor(CursorType.RowHeader, Cursors.Default);
                }
            } else {
                if (cell.Column == 0) {
                    fpSpread1.SetCursor(CursorType.ColumnHeader, Cursors.Hand);
                } else {
                    fpSpread1.SetCursor(CursorType.ColumnHeader, Cursors.Default);
                }
            }
        }

        /// <summary>
        /// The cast expects column 0 to hold an RgExtSymbol, as it does after a rebuild in SYMBOL
        /// mode. An empty cell returns null.
        /// </summary>
        private RgSymbol getRowSymbol(int rowIndex) {
            RgExtSymbol extSymb = (RgExtSymbol)fpSpread1_Sheet1.Cells[rowIndex, 0].Value;
            if (extSymb == null)
                return null;
            return extSymb.Symbol;
        }

        /// <summary>
        /// A cell holding another wrapper type is cleared first so the cast below succeeds. An
        /// existing wrapper is reused and only its symbol is swapped, which keeps its Enabled flag.
        /// This overload is used after picks and by the attribute updates.
        /// </summary>
        private void setRowSymbol(int rowIndex, RgSymbol symbol) {
            if (fpSpread1_Sheet1.Cells[rowIndex, 0].Value != null && !(fpSpread1_Sheet1.Cells[rowIndex, 0].Value is RgExtSymbol))
                fpSpread1_Sheet1.Cells[rowIndex, 0].Value = null;

            RgExtSymbol extSymb = (RgExtSymbol)fpSpread1_Sheet1.Cells[rowIndex, 0].Value;

            if (extSymb == null) {
                extSymb = new RgExtSymbol(symbol);
                fpSpread1_Sheet1.Cells[rowIndex, 0].Value = extSymb;
            }
            extSymb.Symbol = symbol;
        }

        /// <summary>
        /// This overload also stores the visibility as Enabled. InitContent and initCharacteristics
        /// use it.
        /// </summary>
        private void setRowSymbol(int rowIndex, RgSymbol symbol, bool enabled) {
            if (fpSpread1_Sheet1.Cells[rowIndex, 0].Value != null && !(fpSpread1_Sheet1.Cells[rowIndex, 0].Value is RgExtSymbol))
                fpSpread1_Sheet1.Cells[rowIndex, 0].Value = null;

            RgExtSymbol extSymb = (RgExtSymbol)fpSpread1_Sheet1.Cells[rowIndex, 0].Value;

            if (extSymb == null) {
                extSymb = new RgExtSymbol(symbol);
                fpSpread1_Sheet1.Cells[rowIndex, 0].Value = extSymb;
            }
            extSymb.Symbol = symbol;
            extSymb.Enabled = enabled;
        }

        /// <summary>
        /// getRowBrush works like getRowSymbol, expecting an RgExtBrush in column 0.
        /// </summary>
        private RgBrush getRowBrush(int rowIndex) {
            RgExtBrush extBrush = (RgExtBrush)fpSpread1_Sheet1.Cells[rowIndex, 0].Value;
            if (extBrush == null)
                return null;
            return extBrush.Brush;
        }

        /// <summary>
        /// setRowBrush works like the two-argument setRowSymbol: it clears a cell holding another
        /// type, then reuses the wrapper and keeps its Enabled flag.
        /// </summary>
        private void setRowBrush(int rowIndex, RgBrush brush) {
            if (fpSpread1_Sheet1.Cells[rowIndex, 0].Value != null && !(fpSpread1_Sheet1.Cells[rowIndex, 0].Value is RgExtBrush))
                fpSpread1_Sheet1.Cells[rowIndex, 0].Value = null;

            RgExtBrush extBrush = (RgExtBrush)fpSpread1_Sheet1.Cells[rowIndex, 0].Value;

            if (extBrush == null) {
                extBrush = new RgExtBrush(brush);
                fpSpread1_Sheet1.Cells[rowIndex, 0].Value = extBrush;
            }
            extBrush.Brush = brush;
        }

        /// <summary>
        /// This overload also stores the visibility as Enabled, like the three-argument
        /// setRowSymbol.
        /// </summary>
        private void setRowBrush(int rowIndex, RgBrush brush, bool enabled) {
            if (fpSpread1_Sheet1.Cells[rowIndex, 0].Value != null && !(fpSpread1_Sheet1.Cells[rowIndex, 0].Value is RgExtBrush))
                fpSpread1_Sheet1.Cells[rowIndex, 0].Value = null;

            RgExtBrush extBrush = (RgExtBrush)fpSpread1_Sheet1.Cells[rowIndex, 0].Value;

            if (extBrush == null) {
                extBrush = new RgExtBrush(brush);
                fpSpread1_Sheet1.Cells[rowIndex, 0].Value = extBrush;
            }
            extBrush.Brush = brush;
            extBrush.Enabled = enabled;
        }

        /// <summary>
        /// getRowPen works like getRowSymbol, expecting an RgExtPen in column 0.
        /// </summary>
        private RgPen getRowPen(int rowIndex) {
            RgExtPen extPen = (RgExtPen)fpSpread1_Sheet1.Cells[rowIndex, 0].Value;
            if (extPen == null)
                return null;
            return extPen.Pen;
        }

        /// <summary>
        /// setRowPen works like the two-argument setRowSymbol, for pens.
        /// </summary>
        private void setRowPen(int rowIndex, RgPen pen) {
            if (fpSpread1_Sheet1.Cells[rowIndex, 0].Value != null && !(fpSpread1_Sheet1.Cells[rowIndex, 0].Value is RgExtPen))
                fpSpread1_Sheet1.Cells[rowIndex, 0].Value = null;

            RgExtPen extPen = (RgExtPen)fpSpread1_Sheet1.Cells[rowIndex, 0].Value;

            if (extPen == null) {
                extPen = new RgExtPen(pen);
                fpSpread1_Sheet1.Cells[rowIndex, 0].Value = extPen;
            }
            extPen.Pen = pen;
        }
        /// <summary>
        /// This overload also stores the visibility as Enabled, for pens.
        /// </summary>
        private void setRowPen(int rowIndex, RgPen pen, bool enabled) {
            if (fpSpread1_Sheet1.Cells[rowIndex, 0].Value != null && !(fpSpread1_Sheet1.Cells[rowIndex, 0].Value is RgExtPen))
                fpSpread1_Sheet1.Cells[rowIndex, 0].Value = null;

            RgExtPen extPen = (RgExtPen)fpSpread1_Sheet1.Cells[rowIndex, 0].Value;

            if (extPen == null) {
                extPen = new RgExtPen(pen);
                fpSpread1_Sheet1.Cells[rowIndex, 0].Value = extPen;
            }
            extPen.Pen = pen;
            extPen.Enabled = enabled;
        }

        /// <summary>
        /// The enabled state comes from the row's back colour, not from IsVisible. The two agree
        /// because InitContent and initCharacteristics set the colour from IsVisible. Color
        /// equality compares more than the ARGB value, so a colour built with the same ARGB as the
        /// system window colour would not count as enabled.
        /// </summary>
        private bool isRowEnabled(int rowIndex) {
            return (this.fpSpread1_Sheet1.Rows[rowIndex].BackColor == this.ROW_COLOR_ENABLED);
        }

        /// <summary>
        /// The scale comes from the horizontal DPI and is never below 1. For example, 144 DPI gives
        /// 1.5, which makes column 0 60 wide and column 2 120 wide.
        /// </summary>
        private void ResizeMe() {
            float scale = 1.0f;
            Graphics graphics = this.CreateGraphics();
            if (graphics.DpiX > 96) {
                scale = graphics.DpiX / 96;
            }
            graphics.Dispose();

            this.fpSpread1_Sheet1.Columns[0].Width = 40 * scale;
            if (fpSpread1_Sheet1.ColumnCount > 2)
                this.fpSpread1_Sheet1.Columns[2].Width = 80 * scale;

            // Column 1 takes the remaining width: the grid width minus 120 × scale (40 for column
            // 0 plus 80 for column 2) or minus 40 × scale without column 2, minus the scrollbar
            // width when it shows and two 3D borders, with a floor of 0. For example, width 300 at
            // scale 1 with a counter column, a 17-pixel scrollbar and 2-pixel borders gives 300 −
            // 120 − 17 − 4 = 159.
            int vsbw = GuiTools.IsVerticalScrollbarVisible(this.fpSpread1) ? System.Windows.Forms.SystemInformation.VerticalScrollBarWidth : 0;
            if (fpSpread1_Sheet1.ColumnCount > 2)
                this.fpSpread1_Sheet1.Columns[1].Width = Math.Max(0, (this.fpSpread1.Width - 120 * scale - vsbw - (2 * System.Windows.Forms.SystemInformation.Border3DSize.Width)));
            else
                this.fpSpread1_Sheet1.Columns[1].Width = Math.Max(0, (this.fpSpread1.Width - 40 * scale - vsbw - (2 * System.Windows.Forms.SystemInformation.Border3DSize.Width)));

            // Each sort button sits 2 pixels inside the right edge of its header column. With
            // widths 40 and 159 and a 16-pixel button, x = 40 + 159 − 16 − 2 = 181 and y = 2.
            float width = this.fpSpread1_Sheet1.ColumnHeader.Columns[0].Width + this.fpSpread1_Sheet1.ColumnHeader.Columns[1].Width - pbSortValues.Width;
            pbSortValues.Visible = _sortButtonsVisible;
            pbSortValues.Location = new System.Drawing.Point((int)width - 2, 2);
            if (fpSpread1_Sheet1.ColumnCount > 2) {
                float width2 = this.fpSpread1_Sheet1.ColumnHeader.Columns[0].Width + this.fpSpread1_Sheet1.ColumnHeader.Columns[1].Width + this.fpSpread1_Sheet1.ColumnHeader.Columns[2].Width - pbSortValues.Width;
                pbSortFrequency.Visible = _sortButtonsVisible;
                pbSortFrequency.Location = new System.Drawing.Point((int)width2 - 2, 2);
            } else {
                pbSortFrequency.Visible = false;
            }
        }
        /// <summary>
        /// This grows the sheet to three columns and adds a locked, grey count column that cannot
        /// be resized, then re-lays out the control so column 1 shrinks and the frequency sort
        /// button can appear.
        /// </summary>
        public void AddCounterColumn() {
            fpSpread1_Sheet1.ColumnCount = 3;
            fpSpread1_Sheet1.ColumnHeader.Cells[0, 2].Text = SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("RangeGridHeaderCount");
            fpSpread1_Sheet1.Columns[2].Locked = true;
            fpSpread1_Sheet1.Columns[2].ForeColor = Color.Gray;
            fpSpread1_Sheet1.Columns[2].VerticalAlignment = CellVerticalAlignment.Center;
            fpSpread1_Sheet1.Columns[2].Resizable = false;
            ResizeMe();
        }

        /// <summary>
        /// Column 2 is blanked first, then filled up to the smaller of the row count and the array
        /// length. For example, 5 rows and 3 counts leave rows 3 and 4 empty. Without column 2 the
        /// method does nothing.
        /// </summary>
        public void SetCounts(int[] counts) {
            if (fpSpread1_Sheet1.ColumnCount > 2) {
                for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++) {
                    fpSpread1_Sheet1.Cells[i, 2].Value = "";
                }
                for (int i = 0; i < Math.Min(fpSpread1_Sheet1.RowCount, counts.Length); i++) {
                    fpSpread1_Sheet1.Cells[i, 2].Value = counts[i];
                }
            }
        }
        #endregion methods
        #region designer

        /// <summary>
        /// components holds the tooltip created in InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The sheet starts with two columns and five rows, and the literal header text is replaced
        /// by HDRVALUE in initGrid. The handlers wired here stay active even when the constructor
        /// returns early.
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            TipAppearance tipAppearance = new TipAppearance();
            this.fpSpread1 = new FpSpread();
            this.fpSpread1_Sheet1 = new SheetView();
            this.toolTip1 = new ToolTip(this.components);
            this.pbSortFrequency = new PictureBox();
            this.pbSortValues = new PictureBox();
            ((ISupportInitialize)(this.fpSpread1)).BeginInit();
            ((ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
            ((ISupportInitialize)(this.pbSortFrequency)).BeginInit();
            ((ISupportInitialize)(this.pbSortValues)).BeginInit();
            this.SuspendLayout();
            // 
            // fpSpread1
            // 
            this.fpSpread1.About = "2.0.7.0";
            this.fpSpread1.AccessibleDescription = "fpSpread1";
            this.fpSpread1.AutoClipboard = false;
            this.fpSpread1.BackColor = SystemColors.Window;
            this.fpSpread1.ColumnSplitBoxPolicy = SplitBoxPolicy.Never;
            this.fpSpread1.Dock = DockStyle.Fill;
            this.fpSpread1.EditModeReplace = true;
            this.fpSpread1.HorizontalScrollBarPolicy = ScrollBarPolicy.Never;
            this.fpSpread1.Location = new System.Drawing.Point(0, 0);
            this.fpSpread1.Name = "fpSpread1";
            this.fpSpread1.RowSplitBoxPolicy = SplitBoxPolicy.Never;
            this.fpSpread1.SelectionBlockOptions = SelectionBlockOptions.Cells;
            this.fpSpread1.Sheets.AddRange(new SheetView[] { this.fpSpread1_Sheet1 });
            this.fpSpread1.Size = new Size(120, 140);
            this.fpSpread1.TabIndex = 0;
            tipAppearance.BackColor = SystemColors.Info;
            tipAppearance.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            tipAppearance.ForeColor = SystemColors.InfoText;
            this.fpSpread1.TextTipAppearance = tipAppearance;
            this.fpSpread1.TextTipPolicy = TextTipPolicy.Floating;
            this.fpSpread1.VerticalScrollBarPolicy = ScrollBarPolicy.AsNeeded;
            this.fpSpread1.TextTipFetch += new TextTipFetchEventHandler(this.handle_fpSpread1_TextTipFetch);
            this.fpSpread1.CellClick += new CellClickEventHandler(this.handle_fpSpread1_CellClick);
            // 
            // fpSpread1_Sheet1
            // 
            this.fpSpread1_Sheet1.Reset();
            this.fpSpread1_Sheet1.SheetName = "Sheet1";
            this.fpSpread1_Sheet1.ReferenceStyle = ReferenceStyle.R1C1;
            this.fpSpread1_Sheet1.ColumnCount = 2;
            this.fpSpread1_Sheet1.RowCount = 5;
            this.fpSpread1_Sheet1.RowHeader.ColumnCount = 0;
            this.fpSpread1_Sheet1.AlternatingRows.Get(1).BackColor = Color.White;
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = "Wert";
            this.fpSpread1_Sheet1.Columns.Get(0).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(0).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(0).VerticalAlignment = CellVerticalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(0).Width = 40F;
            this.fpSpread1_Sheet1.Columns.Get(1).Label = "Wert";
            this.fpSpread1_Sheet1.Columns.Get(1).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(1).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(1).VerticalAlignment = CellVerticalAlignment.Center;
            this.fpSpread1_Sheet1.GrayAreaBackColor = SystemColors.Window;
            this.fpSpread1_Sheet1.HorizontalGridLine = new GridLine(GridLineType.None);
            this.fpSpread1_Sheet1.RowHeader.Columns.Default.Resizable = false;
            this.fpSpread1_Sheet1.SelectionPolicy = SelectionPolicy.MultiRange;
            this.fpSpread1_Sheet1.VerticalGridLine = new GridLine(GridLineType.None);
            this.fpSpread1_Sheet1.CellChanged += new SheetViewEventHandler(this.handle_fpSpread1_Sheet1_CellChanged);
            this.fpSpread1_Sheet1.ReferenceStyle = ReferenceStyle.A1;
            // 
            // pbSortFrequency
            // 
            this.pbSortFrequency.BackgroundImage = IconResources.sort_az_descending_16;
            this.pbSortFrequency.BackgroundImageLayout = ImageLayout.Center;
            this.pbSortFrequency.Cursor = Cursors.Hand;
            this.pbSortFrequency.ImeMode = ImeMode.NoControl;
            this.pbSortFrequency.Location = new System.Drawing.Point(84, 77);
            this.pbSortFrequency.Name = "pbSortFrequency";
            this.pbSortFrequency.Size = new Size(16, 16);
            this.pbSortFrequency.TabIndex = 45;
            this.pbSortFrequency.TabStop = false;
            this.pbSortFrequency.Visible = false;
            // 
            // pbSortValues
            // 
            this.pbSortValues.BackgroundImage = IconResources.sort_az_descending_16;
            this.pbSortValues.BackgroundImageLayout = ImageLayout.Center;
            this.pbSortValues.Cursor = Cursors.Hand;
            this.pbSortValues.ImeMode = ImeMode.NoControl;
            this.pbSortValues.Location = new System.Drawing.Point(52, 62);
            this.pbSortValues.Name = "pbSortValues";
            this.pbSortValues.Size = new Size(16, 16);
            this.pbSortValues.TabIndex = 46;
            this.pbSortValues.TabStop = false;
            this.pbSortValues.Visible = false;
            // 
            // CharacteristicsControl
            // 
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this.pbSortValues);
            this.Controls.Add(this.pbSortFrequency);
            this.Controls.Add(this.fpSpread1);
            this.Name = "CharacteristicsControl";
            this.Size = new Size(120, 140);
            this.Resize += new EventHandler(this.CategoryControl_Resize);
            ((ISupportInitialize)(this.fpSpread1)).EndInit();
            ((ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
            ((ISupportInitialize)(this.pbSortFrequency)).EndInit();
            ((ISupportInitialize)(this.pbSortValues)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion designer
        #region events

        /// <summary>
        /// This event is raised by a click on column 0's header in any mode, with null args; the
        /// control does nothing else with that click.
        /// </summary>
        public event EventHandler ToggleColorRampDirection;
        void FireToggleColorRampDirection() { if (ToggleColorRampDirection != null) ToggleColorRampDirection(this, null); }

        private void fireCharacteristicsChanged() {
            if (CharacteristicsChanged != null) CharacteristicsChanged(this, null);
        }

        /// <summary>
        /// The mouse position is moved so that control c fits on this control's screen, with a
        /// margin of 50 to the right and 75 below. For example, with the right edge at 1920, a
        /// width of 300 and the mouse at x 1800, x becomes 1920 − 350 = 1570.
        /// </summary>
        private Point getLocation(Control c) {
            Point mLoc = System.Windows.Forms.Control.MousePosition;
            if (mLoc.X + c.Width > Screen.FromControl(this).Bounds.Right) {
                mLoc.X = Screen.FromControl(this).Bounds.Right - (c.Width + 50);
            }
            if (mLoc.Y + c.Height > Screen.FromControl(this).Bounds.Bottom) {
                mLoc.Y = Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);
            }
            return mLoc;
        }

        private void CategoryControl_Resize(object sender, EventArgs e) {
            ResizeMe();
        }

        /// <summary>
        /// Floating text tips are shown only for column 1, the value text.
        /// </summary>
        private void handle_fpSpread1_TextTipFetch(object sender, TextTipFetchEventArgs e) {
            if (e.Column == 1) {
                e.ShowTip = true;
            } else {
                e.ShowTip = false;
            }
        }

        /// <summary>
        /// Only column 0 reacts to clicks. Rows marked disabled by back colour are ignored, and
        /// SIZE mode does nothing here because sizes are edited in place. Any exception, including
        /// one from a dialog, goes to GuiTools.HandleUnexpectedException instead of leaving the
        /// handler.
        /// </summary>
        private void handle_fpSpread1_CellClick(object sender, CellClickEventArgs e) {
            try {
                if (e.Column == 0) {
                    if (e.ColumnHeader == true) {
                        FireToggleColorRampDirection();
                    } else {
                        if (this.isRowEnabled(e.Row) == false) {
                            return;
                        }
                        if (_Mode == CharacteristicsControl.BRUSH) {
                            RgBrush oldBrush = this.getRowBrush(e.Row);
                            RgBrush newBrush = null;
                            if (_ShowAdvancedFillOptions)
                                newBrush = Dialogs.PickBrush((Form)this.ParentForm, this, oldBrush);
                            else
                                newBrush = Dialogs.PickBrush((Form)this.ParentForm, this, oldBrush, false);
                            if (newBrush != null) {
                                this.setRowBrush(e.Row, newBrush);
                                this._Characteristics[e.Row].Brush = newBrush;
                                fireCharacteristicsChanged();
                            }
                        } else if (_Mode == CharacteristicsControl.SOLIDBRUSH) {
                            // After OK, the colour is written into the category's existing brush
                            // object in place, so references to that brush handed out earlier
                            // change too.
                            Color c = this._Characteristics[e.Row].Brush.ForeColor;
                            if (Dialogs.PickSolidColor(this.ParentForm, this, ref c) == DialogResult.OK) {
                                RgBrush newBrush = this._Characteristics[e.Row].Brush;
                                newBrush.ForeColor = c;
                                this.setRowBrush(e.Row, newBrush);
                                this._Characteristics[e.Row].Brush = newBrush;
                                fireCharacteristicsChanged();
                            }
                        } else if (_Mode == CharacteristicsControl.SYMBOL) {
                            RgSymbol oldSymbol = this.getRowSymbol(e.Row);
                            RgSymbol newSymbol = Dialogs.PickSymbol(this.ParentForm, this, oldSymbol, true);
                            if (newSymbol != null) {
                                // The size flag records whether the new size differs from the old
                                // one beyond the 0.1 tolerance. The cell, the list and the event
                                // then follow, in that order.
                                _sizeChangedFlag = !Tools.NumbersEqual(oldSymbol.Size, newSymbol.Size, 0.1f);
                                this.setRowSymbol(e.Row, newSymbol);
                                this._Characteristics[e.Row].Symbol = newSymbol;
                                fireCharacteristicsChanged();
                            }
                        } else if (_Mode == CharacteristicsControl.PEN) {
                            RgPen oldPen = this.getRowPen(e.Row);
                            RgPen newPen = Dialogs.PickPen((Form)this.ParentForm, this, oldPen);
                            if (newPen != null) {
                                _sizeChangedFlag = !Tools.NumbersEqual(oldPen.Size, newPen.Size, 0.1f);
                                this.setRowPen(e.Row, newPen);
                                this._Characteristics[e.Row].Pen = newPen;
                                fireCharacteristicsChanged();
                            }
                        }
                        // The grid is refreshed after every row click, even when the dialog was
                        // cancelled.
                        this.fpSpread1.Refresh();
                    }
                }
            } catch (Exception ue) {
                GuiTools.HandleUnexpectedException(this, ue);
            }
        }

        private void handle_fpSpread1_Sheet1_CellChanged(object sender, SheetViewEventArgs e) {
            // Only size edits are written back, read under the current culture. A cell cleared or
            // left without a number gets the category's size back.
            float size;
            // 3 is the value of SIZE; in the other modes column 0 is locked and holds style
            // wrappers rather than numbers.
            if (e.Column == 0 && _Mode == 3) {
                if (float.TryParse(fpSpread1_Sheet1.Cells[e.Row, 0].Text, out size))
                    _Characteristics[e.Row].Size = size;
                else
                    fpSpread1_Sheet1.Cells[e.Row, 0].Value = _Characteristics[e.Row].Size;
            }
        }

        #endregion events
    }
}
