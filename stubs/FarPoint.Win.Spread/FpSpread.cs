// Stand-in for the spreadsheet library (FarPoint Spread), written from the program's calls:
// the FpSpread control and its events. It is a DataGridView in virtual mode that shows the
// active sheet: the cell types paint the cells, edits go back into the sheet and raise the
// events the program handles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;

namespace FarPoint.Win.Spread
{
    public class CellClickEventArgs : EventArgs
    {
        public CellClickEventArgs(SpreadView view, int row, int column, int x, int y, MouseButtons button, bool columnHeader, bool rowHeader)
        {
            View = view; Row = row; Column = column; X = x; Y = y; Button = button; ColumnHeader = columnHeader; RowHeader = rowHeader;
        }
        public SpreadView View { get; }
        public int Row { get; }
        public int Column { get; }
        public int X { get; }
        public int Y { get; }
        public MouseButtons Button { get; }
        public bool ColumnHeader { get; }
        public bool RowHeader { get; }
        public bool Cancel { get; set; }
    }
    public delegate void CellClickEventHandler(object sender, CellClickEventArgs e);

    public class SheetViewEventArgs : EventArgs
    {
        public SheetViewEventArgs(SheetView view, int row, int column) { View = view; Row = row; Column = column; }
        public SheetView View { get; }
        public int Row { get; }
        public int Column { get; }
    }
    public delegate void SheetViewEventHandler(object sender, SheetViewEventArgs e);

    public class ChangeEventArgs : EventArgs
    {
        public ChangeEventArgs(SpreadView view, int row, int column) { View = view; Row = row; Column = column; }
        public SpreadView View { get; }
        public int Row { get; }
        public int Column { get; }
    }
    public delegate void ChangeEventHandler(object sender, ChangeEventArgs e);

    public class EditorNotifyEventArgs : EventArgs
    {
        public EditorNotifyEventArgs(SpreadView view, Control editingControl, int row, int column)
        {
            View = view; EditingControl = editingControl; Row = row; Column = column;
        }
        public SpreadView View { get; }
        public Control EditingControl { get; }
        public int Row { get; }
        public int Column { get; }
    }
    public delegate void EditorNotifyEventHandler(object sender, EditorNotifyEventArgs e);

    public class ColumnWidthChangeExtents
    {
        public ColumnWidthChangeExtents(int firstColumn, int lastColumn) { FirstColumn = firstColumn; LastColumn = lastColumn; }
        public int FirstColumn { get; }
        public int LastColumn { get; }
    }
    public class ColumnWidthChangedEventArgs : EventArgs
    {
        public ColumnWidthChangedEventArgs(ColumnWidthChangeExtents[] columnList) { ColumnList = columnList; }
        public ColumnWidthChangeExtents[] ColumnList { get; }
    }
    public delegate void ColumnWidthChangedEventHandler(object sender, ColumnWidthChangedEventArgs e);

    public class RowHeightChangedEventArgs : EventArgs
    {
        public RowHeightChangedEventArgs(int row) { Row = row; }
        public int Row { get; }
    }
    public delegate void RowHeightChangedEventHandler(object sender, RowHeightChangedEventArgs e);

    public class TextTipFetchEventArgs : EventArgs
    {
        public TextTipFetchEventArgs(SpreadView view, int row, int column, bool columnHeader, bool rowHeader)
        {
            View = view; Row = row; Column = column; ColumnHeader = columnHeader; RowHeader = rowHeader;
        }
        public SpreadView View { get; }
        public int Row { get; }
        public int Column { get; }
        public bool ColumnHeader { get; }
        public bool RowHeader { get; }
        public bool ShowTip { get; set; }
        public string TipText { get; set; }
    }
    public delegate void TextTipFetchEventHandler(object sender, TextTipFetchEventArgs e);

    public class LeftChangeEventArgs : EventArgs
    {
        public LeftChangeEventArgs(int oldLeft, int newLeft) { OldLeft = oldLeft; NewLeft = newLeft; }
        public int OldLeft { get; }
        public int NewLeft { get; }
    }
    public delegate void LeftChangeEventHandler(object sender, LeftChangeEventArgs e);

    public class TopChangeEventArgs : EventArgs
    {
        public TopChangeEventArgs(int oldTop, int newTop) { OldTop = oldTop; NewTop = newTop; }
        public int OldTop { get; }
        public int NewTop { get; }
    }
    public delegate void TopChangeEventHandler(object sender, TopChangeEventArgs e);

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(SpreadView view, CellRange range) { View = view; Range = range; }
        public SpreadView View { get; }
        public CellRange Range { get; }
    }
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangingEventArgs : EventArgs
    {
        public SelectionChangingEventArgs(SpreadView view, CellRange range, int currentRow, int currentColumn)
        {
            View = view; Range = range; CurrentRow = currentRow; CurrentColumn = currentColumn;
        }
        public SpreadView View { get; }
        public CellRange Range { get; }
        public int CurrentRow { get; }
        public int CurrentColumn { get; }
    }
    public delegate void SelectionChangingEventHandler(object sender, SelectionChangingEventArgs e);

    public class EnterCellEventArgs : EventArgs
    {
        public EnterCellEventArgs(SpreadView view, int row, int column) { View = view; Row = row; Column = column; }
        public SpreadView View { get; }
        public int Row { get; }
        public int Column { get; }
    }
    public delegate void EnterCellEventHandler(object sender, EnterCellEventArgs e);

    public class LeaveCellEventArgs : EventArgs
    {
        public LeaveCellEventArgs(SpreadView view, int row, int column, int newRow, int newColumn)
        {
            View = view; Row = row; Column = column; NewRow = newRow; NewColumn = newColumn;
        }
        public SpreadView View { get; }
        public int Row { get; }
        public int Column { get; }
        public int NewRow { get; }
        public int NewColumn { get; }
        public bool Cancel { get; set; }
    }
    public delegate void LeaveCellEventHandler(object sender, LeaveCellEventArgs e);

    public class DragMoveCompletedEventArgs : EventArgs
    {
        public DragMoveCompletedEventArgs(int fromIndex, int toIndex) { FromIndex = fromIndex; ToIndex = toIndex; }
        public int FromIndex { get; }
        public int ToIndex { get; }
    }
    public delegate void DragMoveCompletedEventHandler(object sender, DragMoveCompletedEventArgs e);

    /// <summary>The sheets of a control.</summary>
    public class SheetViewCollection : IEnumerable
    {
        private readonly List<SheetView> _List = new List<SheetView>();
        private readonly FpSpread _Owner;
        internal SheetViewCollection(FpSpread owner) { _Owner = owner; }
        public int Count => _List.Count;
        public SheetView this[int index] => _List[index];
        public void Add(SheetView sheet) { sheet.Owner = _Owner; _List.Add(sheet); _Owner.SheetChanged(sheet, true); }
        public void AddRange(SheetView[] sheets) { foreach (var s in sheets) Add(s); }
        public void Clear() { foreach (var s in _List) s.Owner = null; _List.Clear(); _Owner.SheetChanged(null, true); }
        public IEnumerator GetEnumerator() => _List.GetEnumerator();
    }

    /// <summary>The view the events name: the control and its sheets.</summary>
    public class SpreadView
    {
        internal SpreadView(FpSpread owner) { Owner = owner; }
        internal FpSpread Owner { get; }
        public SheetViewCollection Sheets => Owner.Sheets;
        public CellRange GetColumnHeaderCellFromPixel(int x, int y) => Owner.HitHeader(x, y, true);
        public CellRange GetRowHeaderCellFromPixel(int x, int y) => Owner.HitHeader(x, y, false);
        public void SetCursor(CursorType type, Cursor cursor) => Owner.SetCursor(type, cursor);
        /// <summary>
        /// This stub ignores both positions. It only makes the sheet's active cell the grid's
        /// current cell, which scrolls the grid no further than needed to show it. Spread places
        /// the cell at the vertical and horizontal position asked for.
        /// </summary>
        public void ShowActiveCell(VerticalPosition vertical, HorizontalPosition horizontal) => Owner.ShowActiveSheetCell();
    }

    public class RootWorkbook : SpreadView
    {
        internal RootWorkbook(FpSpread owner) : base(owner) { }
    }

    /// <summary>The grid cell of a sheet cell: it is edited in a GeneralEditor.</summary>
    internal class SpreadTextCell : DataGridViewCell
    {
        public override Type EditType => typeof(SpreadEditingControl);
        public override Type ValueType => typeof(object);
        public override Type FormattedValueType => typeof(string);
        // A character typed on the selected cell starts an edit with it, as in a text box cell.
        public override bool KeyEntersEditMode(KeyEventArgs e)
        {
            return (DataGridView as FpSpread)?._KeyPressed != false && !e.Alt && !e.Control && (e.KeyCode == Keys.Space || e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.Z
                || e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.Divide || e.KeyCode >= Keys.OemSemicolon && e.KeyCode <= Keys.Oem102);
        }
        // The grid keeps its editing control after an edit ends or is cancelled; it is hidden until the next edit shows it,
        // and the focus it had goes back to the grid. Both end the edit mode (a cancel raises no CellEndEdit).
        public override void DetachEditingControl()
        {
            var box = DataGridView?.EditingControl;
            if (box == null) return;
            bool focused = box.Focused;
            box.Visible = false;
            if (focused) DataGridView.Focus();
            (DataGridView as FpSpread)?.EndEditMode();
        }
    }

    /// <summary>The GeneralEditor as the grid's editing control.</summary>
    internal class SpreadEditingControl : GeneralEditor, IDataGridViewEditingControl
    {
        public SpreadEditingControl()
        {
            BorderStyle = BorderStyle.None;
        }

        public DataGridView EditingControlDataGridView { get; set; }
        public object EditingControlFormattedValue { get { return Text; } set { Text = Convert.ToString(value, CultureInfo.CurrentCulture); } }
        public int EditingControlRowIndex { get; set; }
        public bool EditingControlValueChanged { get; set; }
        public Cursor EditingPanelCursor => Cursors.IBeam;
        public bool RepositionEditingControlOnValueChange => false;

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle style)
        {
            Font = style.Font;
            ForeColor = style.ForeColor;
            BackColor = style.BackColor;
        }

        public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left: case Keys.Right: case Keys.Home: case Keys.End: case Keys.Delete:
                    return true;
                case Keys.Enter:
                    return Multiline && (keyData & Keys.Shift) != 0;
                default:
                    return !dataGridViewWantsInputKey;
            }
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context) => Text;

        public void PrepareEditingControlForEdit(bool selectAll)
        {
            if (selectAll) SelectAll(); else SelectionStart = TextLength;
        }

        // Return and Escape reach the box itself only where no key pre-processing ran (a loop of DoEvents on Mono); they
        // go to the grid, which ends or cancels the edit on them as it does when it pre-processes them.
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Enter && !EditingControlWantsInputKey(e.KeyData, false))
                (EditingControlDataGridView as FpSpread)?.BoxKey(e);
            if (!e.Handled) base.OnKeyDown(e);
        }

        // Mono's grid hands every key on to its editing control, also to the hidden one it keeps after an edit: that one takes none.
        protected override void WndProc(ref Message m)
        {
            if (Visible || m.Msg < 0x100 || m.Msg > 0x108) base.WndProc(ref m);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            EditingControlValueChanged = true;
            EditingControlDataGridView?.NotifyCurrentCellDirty(true);
        }
    }

    /// <summary>The spreadsheet control.</summary>
    public class FpSpread : DataGridView
    {
        private readonly SheetViewCollection _Sheets;
        private readonly RootWorkbook _Root;
        private readonly Dictionary<InputMapMode, InputMap> _InputMaps = new Dictionary<InputMapMode, InputMap>();
        private readonly ToolTip _Tip = new ToolTip();
        private int _Syncing, _LastLeft, _LastTop;
        private Point _Anchor;
        private string _LastTip;
        private Point? _KeyCell;
        internal bool _KeyPressed;
        private bool _CtrlDown;

        public FpSpread()
        {
            _Sheets = new SheetViewCollection(this);
            _Root = new RootWorkbook(this);
            VirtualMode = true;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = true;
            RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            base.SelectionMode = DataGridViewSelectionMode.CellSelect;
            base.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
            ShowCellToolTips = false;
            base.CellValueNeeded += (s, e) => e.Value = ActiveSheet?.DataArea.TextAt(e.RowIndex, e.ColumnIndex);
            base.CellValuePushed += Handle_CellValuePushed;
            base.CellPainting += Handle_CellPainting;
            base.CellBeginEdit += Handle_CellBeginEdit;
            base.CellEndEdit += (s, e) => _EditingControlWired = null;
            base.EditingControlShowing += Handle_EditingControlShowing;
            base.CellMouseClick += Handle_CellMouseClick;
            // Mono's grid raises CellMouseClick for data cells only, a column header's click as ColumnHeaderMouseClick alone
            base.ColumnHeaderMouseClick += Handle_CellMouseClick;
            base.CellMouseDoubleClick += Handle_CellMouseDoubleClick;
            base.CellEnter += (s, e) => { if ((ModifierKeys & Keys.Shift) == 0) _Anchor = new Point(e.ColumnIndex, e.RowIndex); if (_Syncing == 0 && ActiveSheet != null) { ActiveSheet.ActiveRowIndex = e.RowIndex; ActiveSheet.ActiveColumnIndex = e.ColumnIndex; EnterCell?.Invoke(this, new EnterCellEventArgs(_Root, e.RowIndex, e.ColumnIndex)); } };
            // In this stub the new row and column of the LeaveCell arguments are those of the cell
            // being left, and setting Cancel does not stop the move; Spread passes the cell being
            // entered and keeps the active cell where it is when a handler cancels.
            base.CellLeave += (s, e) => { if (_Syncing == 0) LeaveCell?.Invoke(this, new LeaveCellEventArgs(_Root, e.RowIndex, e.ColumnIndex, e.RowIndex, e.ColumnIndex)); };
            base.ColumnWidthChanged += Handle_ColumnWidthChanged;
            base.RowHeightChanged += (s, e) => { if (_Syncing == 0 && ActiveSheet != null) { ActiveSheet.RowList[e.Row.Index].Size = e.Row.Height / ActiveSheet.ZoomFactor; RowHeightChanged?.Invoke(this, new RowHeightChangedEventArgs(e.Row.Index)); } };
            base.Scroll += Handle_Scroll;
            base.SelectionChanged += Handle_SelectionChanged;
            base.ColumnDisplayIndexChanged += (s, e) => { if (_Syncing == 0) ColumnDragMoveCompleted?.Invoke(this, new DragMoveCompletedEventArgs(e.Column.Index, e.Column.DisplayIndex)); };
            base.CellMouseMove += Handle_CellMouseMove;
        }

        // Events the program handles.
        public new event CellClickEventHandler CellClick;
        public new event CellClickEventHandler CellDoubleClick;
        public event ChangeEventHandler Change;
        public event EditorNotifyEventHandler EditChange;
        public event EditorNotifyEventHandler ButtonClicked;
        public event EditorNotifyEventHandler ComboSelChange;
        public event EditorNotifyEventHandler ComboCloseUp;
        public event EventHandler EditModeOn;
        public event EventHandler EditModeOff;
        public event EnterCellEventHandler EnterCell;
        public event LeaveCellEventHandler LeaveCell;
        public event LeftChangeEventHandler LeftChange;
        public event TopChangeEventHandler TopChange;
        public new event SelectionChangedEventHandler SelectionChanged;
        public event SelectionChangingEventHandler SelectionChanging;
        public new event ColumnWidthChangedEventHandler ColumnWidthChanged;
        public new event RowHeightChangedEventHandler RowHeightChanged;
        public event TextTipFetchEventHandler TextTipFetch;
        public event DragMoveCompletedEventHandler ColumnDragMoveCompleted;

        // Settings the program makes; those the grid has no counterpart for are kept as set.
        public string About { get; set; }
        public bool AllowUserZoom { get; set; } = true;
        public bool AutoClipboard { get; set; } = true;
        public bool AllowDragDrop { get; set; }
        public bool AllowDragFill { get; set; }
        public ButtonDrawModes ButtonDrawMode { get; set; }
        public bool CellNoteIndicatorVisible { get; set; }
        public SplitBoxPolicy ColumnSplitBoxPolicy { get; set; }
        public SplitBoxPolicy RowSplitBoxPolicy { get; set; }
        public bool EnableCrossSheetReference { get; set; }
        public bool EditModeReplace { get; set; }
        public SelectionBlockOptions SelectionBlockOptions { get; set; } = SelectionBlockOptions.Cells | SelectionBlockOptions.Rows | SelectionBlockOptions.Columns;
        public TipAppearance TextTipAppearance { get; set; } = new TipAppearance();
        public int TextTipDelay { get { return _Tip.InitialDelay; } set { _Tip.InitialDelay = Math.Max(0, value); } }
        public TextTipPolicy TextTipPolicy { get; set; }
        public VisualStyles VisualStyles { get; set; }
        public ScrollBarPolicy HorizontalScrollBarPolicy { get { return _HPolicy; } set { _HPolicy = value; ApplyScrollBars(); } }
        public ScrollBarPolicy VerticalScrollBarPolicy { get { return _VPolicy; } set { _VPolicy = value; ApplyScrollBars(); } }
        private ScrollBarPolicy _HPolicy, _VPolicy;
        /// <summary>
        /// Setting either scroll bar size does nothing in this stub, and reading it always gives
        /// the system's scroll bar size; Spread draws its scroll bars at the size set.
        /// </summary>
        public int VerticalScrollBarWidth { get { return SystemInformation.VerticalScrollBarWidth; } set { } }
        public int HorizontalScrollBarHeight { get { return SystemInformation.HorizontalScrollBarHeight; } set { } }

        public SheetViewCollection Sheets => _Sheets;

        public SheetView ActiveSheet
        {
            get { return _Sheets.Count == 0 ? null : _Sheets[Math.Min(_ActiveSheetIndex, _Sheets.Count - 1)]; }
            set
            {
                for (int i = 0; i < _Sheets.Count; i++) if (_Sheets[i] == value) _ActiveSheetIndex = i;
                SheetChanged(value, true);
            }
        }
        private int _ActiveSheetIndex;

        public float ZoomFactor
        {
            get { return ActiveSheet?.ZoomFactor ?? 1f; }
            set { if (ActiveSheet != null) ActiveSheet.ZoomFactor = value; }
        }

        /// <summary>Whether a cell is being edited; setting it starts or ends the edit of the active cell.</summary>
        public new bool EditMode
        {
            get { return IsCurrentCellInEditMode; }
            set
            {
                EnsureSynced();
                if (value && !IsCurrentCellInEditMode) BeginEdit(!EditModeReplace);
                else if (!value && IsCurrentCellInEditMode) EndEdit();
            }
        }

        public InputMap GetInputMap(InputMapMode mode)
        {
            InputMap map;
            if (!_InputMaps.TryGetValue(mode, out map)) _InputMaps[mode] = map = new InputMap();
            return map;
        }

        public RootWorkbook GetRootWorkbook() => _Root;

        public void StartCellEditing(EventArgs e, bool selectAll)
        {
            EnsureSynced();
            Focus();
            BeginEdit(selectAll);
        }

        public void StopCellEditing()
        {
            if (IsCurrentCellInEditMode) EndEdit();
        }

        /// <summary>
        /// This stub ignores the cursor type and sets the cursor for the whole control. Spread sets
        /// it only for the area the type names, such as the headers or the data area.
        /// </summary>
        public void SetCursor(CursorType type, Cursor cursor)
        {
            Cursor = cursor;
        }

        protected virtual void OnCellClick(CellClickEventArgs e)
        {
            CellClick?.Invoke(this, e);
        }

        // Viewport: the first and last rows and columns shown.
        public int GetViewportTopRow(int viewportIndex)
        {
            // This stub ignores every viewport index and treats the grid as one viewport. Spread
            // keeps separate row and column viewports when the sheet is split.
            EnsureSynced();
            return Math.Max(0, FirstDisplayedScrollingRowIndex);
        }
        public int GetViewportTopRow(int rowViewportIndex, int columnViewportIndex) => GetViewportTopRow(rowViewportIndex);
        public int GetViewportBottomRow(int rowViewportIndex, int columnViewportIndex) => GetViewportBottomRow(rowViewportIndex);
        public int GetViewportLeftColumn(int viewportIndex)
        {
            EnsureSynced();
            return Math.Max(0, FirstDisplayedScrollingColumnIndex);
        }
        public int GetViewportBottomRow(int viewportIndex) => Math.Max(0, GetViewportTopRow(0) + Math.Max(1, DisplayedRowCount(true)) - 1);
        public int GetViewportRightColumn(int viewportIndex) => Math.Max(0, GetViewportLeftColumn(0) + Math.Max(1, DisplayedColumnCount(true)) - 1);

        public void SetViewportTopRow(int viewportIndex, int row)
        {
            EnsureSynced();
            if (row >= 0 && row < RowCount && Rows[row].Visible)
            {
                try { FirstDisplayedScrollingRowIndex = row; } catch (InvalidOperationException) { }
            }
        }

        public void SetViewportLeftColumn(int viewportIndex, int column)
        {
            EnsureSynced();
            if (column >= 0 && column < ColumnCount && Columns[column].Visible)
            {
                try { FirstDisplayedScrollingColumnIndex = column; } catch (InvalidOperationException) { }
            }
        }

        public void ShowCell(int rowViewport, int columnViewport, int row, int column, VerticalPosition vertical, HorizontalPosition horizontal)
        {
            // This stub ignores the horizontal position: a column already in view does not scroll,
            // and any other column becomes the leftmost. For every vertical position but Center,
            // the row becomes the top row even when it is already shown. In Spread, Nearest
            // scrolls only as far as needed.
            SetViewportTopRow(0, vertical == VerticalPosition.Center ? Math.Max(0, row - DisplayedRowCount(false) / 2) : row);
            if (column < GetViewportLeftColumn(0) || column > GetViewportRightColumn(0)) SetViewportLeftColumn(0, column);
        }

        public void ShowRow(int rowViewport, int row, VerticalPosition vertical)
        {
            if (vertical == VerticalPosition.Nearest && row >= GetViewportTopRow(0) && row < GetViewportBottomRow(0)) return;
            SetViewportTopRow(0, vertical == VerticalPosition.Center ? Math.Max(0, row - DisplayedRowCount(false) / 2) : row);
        }

        /// <summary>The cell under a point of the data area, or -1/-1.</summary>
        public CellRange GetCellFromPixel(int rowViewport, int columnViewport, int x, int y)
        {
            EnsureSynced();
            var hit = HitTest(x, y);
            if (hit.Type != DataGridViewHitTestType.Cell) return new CellRange(-1, -1, 1, 1);
            return new CellRange(hit.RowIndex, hit.ColumnIndex, 1, 1);
        }

        internal CellRange HitHeader(int x, int y, bool columnHeader)
        {
            EnsureSynced();
            var hit = HitTest(x, y);
            if (columnHeader && hit.Type == DataGridViewHitTestType.ColumnHeader) return new CellRange(0, hit.ColumnIndex, 1, 1);
            if (!columnHeader && hit.Type == DataGridViewHitTestType.RowHeader) return new CellRange(hit.RowIndex, 0, 1, 1);
            return new CellRange(-1, -1, 1, 1);
        }

        /// <summary>Looks for text from a cell on, row by row; the found cell is given back in the out values.</summary>
        public SearchFoundFlags Search(int sheet, int endSheet, string searchString, bool matchCase, bool matchWord, bool useRegex, bool searchNotes,
            bool searchDataArea, bool searchRowHeaders, bool searchColumnHeaders, int startRow, int startColumn, int endRow, int endColumn,
            ref int sheetFound, ref int rowFound, ref int columnFound)
        {
            // This stub ignores endSheet, searchNotes and the two header flags. It searches only
            // the data area of the start sheet, so it gives either RowCellFound or None. Spread
            // also searches notes and headers when asked, and goes on across sheets up to
            // endSheet.
            rowFound = columnFound = -1;
            sheetFound = sheet;
            var s = _Sheets[sheet];
            var comparison = matchCase ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase;
            System.Text.RegularExpressions.Regex regex = null;
            if (useRegex) regex = new System.Text.RegularExpressions.Regex(searchString, matchCase ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!searchDataArea) return SearchFoundFlags.None;
            for (int r = Math.Max(0, startRow); r <= Math.Min(endRow, s.RowCount - 1); r++)
            {
                for (int c = r == startRow ? Math.Max(0, startColumn) : 0; c <= Math.Min(endColumn, s.ColumnCount - 1); c++)
                {
                    if (Matches(s.DataArea.TextAt(r, c), searchString, matchWord, regex, comparison))
                    {
                        rowFound = r; columnFound = c;
                        return SearchFoundFlags.RowCellFound;
                    }
                }
            }
            return SearchFoundFlags.None;
        }

        private static bool Matches(string text, string searchString, bool matchWord, System.Text.RegularExpressions.Regex regex, StringComparison comparison)
        {
            if (regex != null) return regex.IsMatch(text);
            return matchWord ? string.Equals(text.Trim(), searchString, comparison) : text.IndexOf(searchString, comparison) >= 0;
        }

        /// <summary>Writes the sheet as a tab separated table (the only spreadsheet format this stand-in writes).</summary>
        public bool SaveExcel(string fileName, FarPoint.Excel.ExcelSaveFlags flags)
        {
            // Spread writes an Excel workbook. This stub writes UTF-8 tab separated text whatever
            // the file name says: visible columns only, one line of captions taken from the last
            // column header row, and every flag but SaveAsFiltered ignored.
            var s = ActiveSheet;
            if (s == null) return false;
            using (var w = new StreamWriter(fileName, false, Encoding.UTF8))
            {
                var line = new List<string>();
                for (int c = 0; c < s.ColumnCount; c++) if (s.ColumnList[c].Visible) line.Add(s.ColumnHeader.Caption(s.ColumnHeader.RowCount - 1, c));
                w.WriteLine(string.Join("\t", line));
                for (int r = 0; r < s.RowCount; r++)
                {
                    if ((flags & FarPoint.Excel.ExcelSaveFlags.SaveAsFiltered) != 0 && !s.RowList[r].Visible) continue;
                    line.Clear();
                    for (int c = 0; c < s.ColumnCount; c++) if (s.ColumnList[c].Visible) line.Add(s.DataArea.TextAt(r, c));
                    w.WriteLine(string.Join("\t", line));
                }
            }
            return true;
        }

        // Printing: the sheet is laid out in pages of whole rows and columns.
        private List<Rectangle> Pages(SheetView s, Rectangle area)
        {
            var pages = new List<Rectangle>();
            var rowBreaks = Breaks(s.RowList, area.Height - (s.ColumnHeaderVisible ? (int)HeaderHeight(s) : 0));
            var colBreaks = Breaks(s.ColumnList, area.Width - (s.RowHeaderVisible ? (int)s.RowHeader.ColumnList[0].Size : 0));
            bool overThenDown = s.PrintInfo.PageOrder == PrintPageOrder.OverThenDown;
            if (overThenDown)
            {
                foreach (var rb in rowBreaks) foreach (var cb in colBreaks) pages.Add(new Rectangle(cb.X, rb.X, cb.Y, rb.Y));
            }
            else
            {
                foreach (var cb in colBreaks) foreach (var rb in rowBreaks) pages.Add(new Rectangle(cb.X, rb.X, cb.Y, rb.Y));
            }
            return pages;
        }

        private static List<Point> Breaks(List<LineData> lines, int space)
        {
            var list = new List<Point>();
            int start = 0; float used = 0;
            for (int i = 0; i < lines.Count; i++)
            {
                if (!lines[i].Visible) continue;
                if (used + lines[i].Size > space && i > start) { list.Add(new Point(start, i - start)); start = i; used = 0; }
                used += lines[i].Size;
            }
            list.Add(new Point(start, lines.Count - start));
            return list;
        }

        private static float HeaderHeight(SheetView s)
        {
            float h = 0;
            foreach (var r in s.ColumnHeader.RowList) h += r.Size;
            return h;
        }

        public int GetOwnerPrintPageCount(Graphics g, Rectangle rect, int sheet)
        {
            return Pages(_Sheets[sheet], rect).Count;
        }

        public void OwnerPrintDraw(Graphics g, Rectangle rect, int sheet, int page)
        {
            var s = _Sheets[sheet];
            var pages = Pages(s, rect);
            if (page < 1 || page > pages.Count) return;
            var p = pages[page - 1];
            float y = rect.Top;
            float x0 = rect.Left + (s.RowHeaderVisible ? s.RowHeader.ColumnList[0].Size : 0);
            if (s.ColumnHeaderVisible)
            {
                for (int hr = 0; hr < s.ColumnHeader.RowCount; hr++)
                {
                    float x = x0, h = s.ColumnHeader.RowList[hr].Size;
                    for (int c = p.X; c < p.X + p.Width; c++)
                    {
                        if (!s.ColumnList[c].Visible) continue;
                        var cell = new Rectangle((int)x, (int)y, (int)s.ColumnList[c].Size, (int)h);
                        var a = s.ColumnHeader.AppearanceAt(hr, c, s.ColumnHeader.DefaultStyle);
                        BaseCellType.DrawText(g, cell, a, s.ColumnHeader.Caption(hr, c));
                        g.DrawRectangle(Pens.Gray, cell);
                        x += s.ColumnList[c].Size;
                    }
                    y += h;
                }
            }
            for (int r = p.Y; r < p.Y + p.Height; r++)
            {
                if (!s.RowList[r].Visible) continue;
                float x = x0, h = s.RowList[r].Size;
                if (s.RowHeaderVisible)
                {
                    var hc = new Rectangle(rect.Left, (int)y, (int)s.RowHeader.ColumnList[0].Size, (int)h);
                    BaseCellType.DrawText(g, hc, s.RowHeader.AppearanceAt(r, 0, s.RowHeader.DefaultStyle), s.RowHeader.Caption(r, 0));
                }
                for (int c = p.X; c < p.X + p.Width; c++)
                {
                    if (!s.ColumnList[c].Visible) continue;
                    var cell = new Rectangle((int)x, (int)y, (int)s.ColumnList[c].Size, (int)h);
                    var a = s.DataArea.AppearanceAt(r, c, s.DefaultStyle);
                    a.BackColor = Color.White;
                    var renderer = s.DataArea.RendererAt(r, c) ?? new GeneralCellType();
                    renderer.PaintCell(g, cell, a, s.DataArea.ValueAt(r, c), false, false, 1f);
                    g.DrawRectangle(Pens.LightGray, cell);
                    x += s.ColumnList[c].Size;
                }
                y += h;
            }
        }

        /// <summary>Prints a sheet on the printer its PrintInfo names (the default printer when none).</summary>
        public void PrintSheet(int sheet)
        {
            PrintSheet(_Sheets[sheet]);
        }

        public void PrintSheet(SheetView sheet)
        {
            int index = 0;
            for (int i = 0; i < _Sheets.Count; i++) if (_Sheets[i] == sheet) index = i;
            using (var doc = new PrintDocument())
            {
                var info = sheet.PrintInfo;
                if (!string.IsNullOrEmpty(info.Printer)) doc.PrinterSettings.PrinterName = info.Printer;
                if (info.PaperSize != null) doc.DefaultPageSettings.PaperSize = info.PaperSize;
                if (info.PaperSource != null) doc.DefaultPageSettings.PaperSource = info.PaperSource;
                if (info.Orientation != PrintOrientation.Auto) doc.DefaultPageSettings.Landscape = info.Orientation == PrintOrientation.Landscape;
                if (info.JobName != null) doc.DocumentName = info.JobName;
                doc.DefaultPageSettings.Color = info.ShowColor;
                if (info.Margin != null && (info.Margin.Left | info.Margin.Top | info.Margin.Right | info.Margin.Bottom) != 0)
                    doc.DefaultPageSettings.Margins = new Margins(info.Margin.Left, info.Margin.Right, info.Margin.Top, info.Margin.Bottom);
                int page = 1;
                doc.PrintPage += (s, e) =>
                {
                    OwnerPrintDraw(e.Graphics, e.MarginBounds, index, page);
                    e.HasMorePages = ++page <= GetOwnerPrintPageCount(e.Graphics, e.MarginBounds, index);
                };
                doc.Print();
            }
        }

        // Keeping the grid in step with the active sheet.
        // Layout changes are gathered and applied once; a call that needs the grid applies them at once.
        private bool _LayoutPending, _SyncQueued;

        internal void SheetChanged(SheetView sheet, bool layout)
        {
            if (sheet != null && sheet != ActiveSheet) return;
            if (layout)
            {
                _LayoutPending = true;
                if (IsHandleCreated && !_SyncQueued)
                {
                    _SyncQueued = true;
                    BeginInvoke(new MethodInvoker(() => { _SyncQueued = false; EnsureSynced(); }));
                }
            }
            Invalidate();
        }

        private void EnsureSynced()
        {
            if (_LayoutPending) Sync();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            EnsureSynced();
        }

        internal void SelectionModelChanged(SheetView sheet)
        {
            if (sheet != ActiveSheet || _Syncing > 0) return;
            if (sheet.Models.Selection.Ranges.Count == 0)
            {
                _Syncing++;
                try { base.ClearSelection(); } finally { _Syncing--; }
            }
            Invalidate();
        }

        private void Sync()
        {
            _LayoutPending = false;
            var s = ActiveSheet;
            _Syncing++;
            try
            {
                if (IsCurrentCellInEditMode) CancelEdit();
                int columns = s?.ColumnCount ?? 0, rows = s?.RowCount ?? 0;
                if (rows == 0) RowCount = 0;
                if (columns == 0 && ColumnCount > 0) { RowCount = 0; Columns.Clear(); }
                while (ColumnCount > columns) Columns.RemoveAt(ColumnCount - 1);
                while (ColumnCount < columns) Columns.Add(new DataGridViewColumn(new SpreadTextCell()) { MinimumWidth = 2 });
                if (s == null) return;
                float zoom = s.ZoomFactor;
                RowTemplate.Height = Math.Max(2, (int)((s.DataArea.RowTemplate?.Size ?? s.DataArea.DefaultRowHeight) * zoom));
                if (RowCount != rows) RowCount = rows;
                bool rowMode = s.OperationMode == OperationMode.RowMode || s.OperationMode == OperationMode.SingleSelect
                    || s.OperationMode == OperationMode.MultiSelect || s.OperationMode == OperationMode.ExtendedSelect || s.SelectionUnit == SelectionUnit.Row;
                SelectionMode = rowMode ? DataGridViewSelectionMode.FullRowSelect : DataGridViewSelectionMode.CellSelect;
                MultiSelect = s.OperationMode != OperationMode.SingleSelect && s.SelectionPolicy != SelectionPolicy.Single;
                ReadOnly = !Editable(s);
                ColumnHeadersVisible = s.ColumnHeaderVisible && s.ColumnHeader.RowCount > 0;
                RowHeadersVisible = s.RowHeaderVisible && s.RowHeader.ColumnCount > 0;
                if (ColumnHeadersVisible) ColumnHeadersHeight = Math.Max(4, (int)(HeaderHeight(s) * zoom));
                if (RowHeadersVisible)
                {
                    float w = 0;
                    foreach (var c in s.RowHeader.ColumnList) w += c.Size;
                    RowHeadersWidth = Math.Max(4, (int)(w * zoom));
                }
                BackgroundColor = s.GrayAreaBackColor;
                GridColor = s.ActiveSkin != null && !s.ActiveSkin.GridLineColor.IsEmpty ? s.ActiveSkin.GridLineColor : SystemColors.ControlDark;
                for (int c = 0; c < columns; c++)
                {
                    var line = s.ColumnList[c];
                    var col = Columns[c];
                    col.SortMode = DataGridViewColumnSortMode.Programmatic;
                    col.HeaderText = s.ColumnHeader.Caption(s.ColumnHeader.RowCount - 1, c);
                    col.Width = Math.Max(2, (int)(line.Size * zoom));
                    col.Visible = line.Visible;
                    col.Resizable = line.Resizable ? DataGridViewTriState.True : DataGridViewTriState.False;
                    col.HeaderCell.SortGlyphDirection = line.SortIndicator == SortIndicator.Ascending ? SortOrder.Ascending
                        : line.SortIndicator == SortIndicator.Descending ? SortOrder.Descending : SortOrder.None;
                }
                for (int r = 0; r < rows; r++)
                {
                    var line = s.RowList[r];
                    int h = Math.Max(2, (int)(line.Size * zoom));
                    var row = Rows.SharedRow(r);
                    if (row.Index < 0 && h == RowTemplate.Height && line.Visible && r >= s.FrozenRowCount) continue;
                    row = Rows[r];
                    row.Height = h;
                    row.Visible = line.Visible;
                    row.Frozen = r < s.FrozenRowCount;
                }
                ApplyScrollBars();
                Invalidate();
            }
            finally
            {
                _Syncing--;
            }
        }

        internal void ShowActiveSheetCell()
        {
            var s = ActiveSheet;
            if (s == null || s.RowCount == 0 || s.ColumnCount == 0) return;
            // an edit ends with its value when the active cell moves on (the value the move commits is ignored below)
            if (IsCurrentCellInEditMode && (CurrentCell.RowIndex != s.ActiveRowIndex || CurrentCell.ColumnIndex != s.ActiveColumnIndex)) EndEdit();
            _Syncing++;
            try
            {
                if (_LayoutPending || RowCount != s.RowCount || ColumnCount != s.ColumnCount) Sync();
                if (Rows[s.ActiveRowIndex].Visible && Columns[s.ActiveColumnIndex].Visible)
                    CurrentCell = this[s.ActiveColumnIndex, s.ActiveRowIndex];
            }
            catch (InvalidOperationException) { }
            finally { _Syncing--; }
        }

        /// <summary>Whether the operation mode lets the user change cells.</summary>
        private static bool Editable(SheetView s)
        {
            return s.OperationMode == OperationMode.Normal || s.OperationMode == OperationMode.RowMode;
        }

        private void ApplyScrollBars()
        {
            bool h = _HPolicy != ScrollBarPolicy.Never, v = _VPolicy != ScrollBarPolicy.Never;
            ScrollBars = h && v ? ScrollBars.Both : h ? ScrollBars.Horizontal : v ? ScrollBars.Vertical : ScrollBars.None;
        }

        // Painting: every cell is painted by its cell type or renderer.
        private void Handle_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            var s = ActiveSheet;
            if (s == null) { e.Handled = true; return; }
            int r = e.RowIndex, c = e.ColumnIndex;
            if (r >= 0 && c >= 0)
            {
                if (r >= s.RowCount || c >= s.ColumnCount) { e.Handled = true; return; }
                // A cell under a span shows its part of the spanning cell.
                var span = SpanBounds(s.DataArea, r, c, e.CellBounds, out c);
                var a = s.DataArea.AppearanceAt(r, c, s.DefaultStyle);
                if (s.AlternatingRows.Used || s.ActiveSkin != null)
                {
                    var alt = r % 2 == 0 ? s.EvenRowBackColor : s.OddRowBackColor;
                    if (!alt.IsEmpty && s.DataArea.Get(r, c, false)?.BackColor.IsEmpty != false && s.RowList[r].BackColor.IsEmpty) a.BackColor = alt;
                }
                bool selected = (e.State & DataGridViewElementStates.Selected) != 0 || s.Models.Selection.IsSelected(r, c);
                if (selected) { a.BackColor = s.SelectionBackColor; a.ForeColor = s.SelectionForeColor; }
                a.Font = ZoomedFont(a.Font, s.ZoomFactor);
                bool locked = s.DataArea.LockedAt(r, c, s.DefaultStyle.Locked);
                var renderer = s.DataArea.RendererAt(r, c) ?? new GeneralCellType();
                e.Graphics.SetClip(e.CellBounds);
                renderer.PaintCell(e.Graphics, span, a, s.DataArea.ValueAt(r, c), selected, locked, s.ZoomFactor);
                PaintGridLines(e.Graphics, span, s.HorizontalGridLine, s.VerticalGridLine);
                e.Graphics.ResetClip();
                e.Handled = true;
            }
            else if (r < 0 && c >= 0 && c < s.ColumnCount)
            {
                PaintColumnHeader(e.Graphics, e.CellBounds, s, c);
                e.Handled = true;
            }
            else if (c < 0 && r >= 0 && r < s.RowCount)
            {
                var header = s.RowHeader;
                int x = e.CellBounds.X;
                for (int hc = 0; hc < header.ColumnCount; hc++)
                {
                    var cell = new Rectangle(x, e.CellBounds.Y, (int)(header.ColumnList[hc].Size * s.ZoomFactor), e.CellBounds.Height);
                    var a = header.AppearanceAt(r, hc, header.DefaultStyle);
                    a.Font = ZoomedFont(a.Font, s.ZoomFactor);
                    var renderer = header.RendererAt(r, hc);
                    object value = header.Caption(r, hc);
                    using (var b = new SolidBrush(a.BackColor)) e.Graphics.FillRectangle(b, cell);
                    if (renderer != null) renderer.PaintCell(e.Graphics, cell, a, value, false, true, s.ZoomFactor);
                    else { if (a.HorizontalAlignment == CellHorizontalAlignment.General) a.HorizontalAlignment = CellHorizontalAlignment.Center; BaseCellType.DrawText(e.Graphics, cell, a, (string)value); }
                    PaintGridLines(e.Graphics, cell, header.HorizontalGridLine, header.VerticalGridLine);
                    x += cell.Width;
                }
                e.Handled = true;
            }
            else
            {
                using (var b = new SolidBrush(s.SheetCornerStyle.BackColor.IsEmpty ? SystemColors.Control : s.SheetCornerStyle.BackColor))
                    e.Graphics.FillRectangle(b, e.CellBounds);
                PaintGridLines(e.Graphics, e.CellBounds, s.SheetCornerHorizontalGridLine, s.SheetCornerVerticalGridLine);
                e.Handled = true;
            }
        }

        private void PaintColumnHeader(Graphics g, Rectangle bounds, SheetView s, int column)
        {
            var header = s.ColumnHeader;
            int y = bounds.Y, shownColumn = column;
            g.SetClip(bounds);
            for (int hr = 0; hr < header.RowCount; hr++)
            {
                int h = (int)(header.RowList[hr].Size * s.ZoomFactor);
                var cell = SpanBounds(header, hr, shownColumn, new Rectangle(bounds.X, y, bounds.Width, h), out column);
                var a = header.AppearanceAt(hr, column, header.DefaultStyle);
                a.Font = ZoomedFont(a.Font, s.ZoomFactor);
                if (a.HorizontalAlignment == CellHorizontalAlignment.General) a.HorizontalAlignment = CellHorizontalAlignment.Center;
                var renderer = header.RendererAt(hr, column);
                string caption = header.Caption(hr, column);
                var line = s.ColumnList[column];
                if (line.SortIndicator != SortIndicator.None && hr == header.RowCount - 1) caption += line.SortIndicator == SortIndicator.Ascending ? " \u25B2" : " \u25BC";
                if (renderer != null) renderer.PaintCell(g, cell, a, caption, false, true, s.ZoomFactor);
                else
                {
                    using (var b = new SolidBrush(a.BackColor)) g.FillRectangle(b, cell);
                    BaseCellType.DrawText(g, cell, a, caption, true);
                }
                PaintGridLines(g, cell, header.HorizontalGridLine, header.VerticalGridLine);
                y += h;
            }
            g.ResetClip();
        }

        /// <summary>The bounds of the (spanning) cell that covers a grid cell, and its column.</summary>
        private Rectangle SpanBounds(CellGrid grid, int row, int column, Rectangle cellBounds, out int origin)
        {
            origin = column;
            for (int k = column - 1; k >= 0; k--)
            {
                var d = grid.Get(row, k, false);
                if (d != null && d.ColumnSpan > 1 && k + d.ColumnSpan > column) { origin = k; break; }
            }
            int span = grid.Get(row, origin, false)?.ColumnSpan ?? 1;
            if (span <= 1) return cellBounds;
            int x = cellBounds.X, width = 0;
            for (int k = origin; k < column; k++) if (Columns[k].Visible) x -= Columns[k].Width;
            for (int k = origin; k < origin + span && k < ColumnCount; k++) if (Columns[k].Visible) width += Columns[k].Width;
            return new Rectangle(x, cellBounds.Y, width, cellBounds.Height);
        }

        private static void PaintGridLines(Graphics g, Rectangle r, GridLine horizontal, GridLine vertical)
        {
            if (horizontal != null && horizontal.Type != GridLineType.None)
                using (var p = new Pen(horizontal.Color)) g.DrawLine(p, r.Left, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
            if (vertical != null && vertical.Type != GridLineType.None)
                using (var p = new Pen(vertical.Color)) g.DrawLine(p, r.Right - 1, r.Top, r.Right - 1, r.Bottom - 1);
        }

        private readonly Dictionary<Tuple<Font, float>, Font> _Zoomed = new Dictionary<Tuple<Font, float>, Font>();
        private Font ZoomedFont(Font font, float zoom)
        {
            if (font == null || Math.Abs(zoom - 1f) < 0.001f) return font;
            var key = Tuple.Create(font, zoom);
            Font f;
            if (!_Zoomed.TryGetValue(key, out f)) _Zoomed[key] = f = new Font(font.FontFamily, Math.Max(1f, font.Size * zoom), font.Style);
            return f;
        }

        // Editing.
        private void Handle_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            var s = ActiveSheet;
            var type = s?.DataArea.CellTypeAt(e.RowIndex, e.ColumnIndex);
            if (s == null || !Editable(s) || s.DataArea.LockedAt(e.RowIndex, e.ColumnIndex, s.DefaultStyle.Locked)
                || type is CheckBoxCellType || type is EmptyCellType)
            {
                e.Cancel = true;
                return;
            }
            if (type is ComboBoxCellType || type is SliderCellType)
            {
                e.Cancel = true;
                ShowDropEditor(e.RowIndex, e.ColumnIndex, type);
            }
        }

        private Control _EditingControlWired;
        private void Handle_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            var s = ActiveSheet;
            int r = CurrentCell.RowIndex, c = CurrentCell.ColumnIndex;
            var type = s.DataArea.CellTypeAt(r, c) ?? new GeneralCellType();
            if (e.Control is TextBox box)
            {
                box.Text = type.EditorText(s.DataArea.ValueAt(r, c));
                if (type is TextCellType t) { box.MaxLength = t.MaxLength > 0 ? t.MaxLength : 32767; box.Multiline = t.Multiline; }
                if (_EditingControlWired != box)
                {
                    _EditingControlWired = box;
                    box.TextChanged -= Handle_EditorTextChanged;
                    box.TextChanged += Handle_EditorTextChanged;
                }
            }
            EditModeOn?.Invoke(this, EventArgs.Empty);
        }

        public new Control EditingControl => _DropEditor ?? base.EditingControl;

        internal void EndEditMode() => EditModeOff?.Invoke(this, EventArgs.Empty);

        private void Handle_EditorTextChanged(object sender, EventArgs e)
        {
            if (IsCurrentCellInEditMode && _Syncing == 0)
                EditChange?.Invoke(this, new EditorNotifyEventArgs(_Root, (Control)sender, CurrentCell.RowIndex, CurrentCell.ColumnIndex));
        }

        private void Handle_CellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            var s = ActiveSheet;
            if (s == null || _Syncing > 0) return;
            var type = s.DataArea.CellTypeAt(e.RowIndex, e.ColumnIndex);
            string text = Convert.ToString(e.Value, CultureInfo.CurrentCulture);
            object value = type != null ? type.Parse(text) : (string.IsNullOrEmpty(text) ? null : text);
            if (type != null && !type.IsValid(text)) return;
            WriteCell(e.RowIndex, e.ColumnIndex, value);
        }

        private void WriteCell(int row, int column, object value)
        {
            var s = ActiveSheet;
            s.Cells[row, column].Value = value;
            Change?.Invoke(this, new ChangeEventArgs(_Root, row, column));
            InvalidateCell(column, row);
        }

        // Combo box and slider cells are edited in a control laid over the cell.
        private Control _DropEditor;
        private void ShowDropEditor(int row, int column, BaseCellType type)
        {
            CloseDropEditor();
            var s = ActiveSheet;
            var bounds = GetCellDisplayRectangle(column, row, false);
            object value = s.DataArea.ValueAt(row, column);
            if (type is ComboBoxCellType combo)
            {
                var box = new ComboBox { DropDownStyle = combo.Editable ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList, Bounds = bounds };
                box.Items.AddRange(combo.Items ?? new string[0]);
                int index = combo.IndexOf(value);
                if (index >= 0 && index < box.Items.Count) box.SelectedIndex = index; else if (combo.Editable) box.Text = combo.Format(value);
                box.SelectedIndexChanged += (o, e) =>
                {
                    if (box.SelectedIndex < 0) return;
                    WriteCell(row, column, combo.ValueAt(box.SelectedIndex));
                    ComboSelChange?.Invoke(this, new EditorNotifyEventArgs(_Root, box, row, column));
                };
                box.DropDownClosed += (o, e) => ComboCloseUp?.Invoke(this, new EditorNotifyEventArgs(_Root, box, row, column));
                box.Leave += (o, e) =>
                {
                    if (combo.Editable && box.SelectedIndex < 0) WriteCell(row, column, combo.Parse(box.Text));
                    BeginInvoke(new MethodInvoker(() => { if (_DropEditor == box) CloseDropEditor(); }));
                };
                _DropEditor = box;
            }
            else if (type is SliderCellType slider)
            {
                var bar = new FpSlider { Minimum = slider.Minimum, Maximum = slider.Maximum, TickFrequency = Math.Max(1, slider.TickSpacing), Bounds = bounds, AutoSize = false };
                bar.Value = slider.Clamp(value);
                bar.ValueChanged += (o, e) => WriteCell(row, column, bar.Value);
                bar.Leave += (o, e) => BeginInvoke(new MethodInvoker(() => { if (_DropEditor == bar) CloseDropEditor(); }));
                _DropEditor = bar;
            }
            if (_DropEditor == null) return;
            Controls.Add(_DropEditor);
            _DropEditor.Focus();
            EditModeOn?.Invoke(this, EventArgs.Empty);
        }

        private void CloseDropEditor()
        {
            if (_DropEditor == null) return;
            var editor = _DropEditor;
            _DropEditor = null;
            Controls.Remove(editor);
            editor.Dispose();
            EditModeOff?.Invoke(this, EventArgs.Empty);
        }

        // Clicks.
        private void Handle_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            var s = ActiveSheet;
            if (s == null) return;
            var args = new CellClickEventArgs(_Root, Math.Max(-1, e.RowIndex), Math.Max(-1, e.ColumnIndex), e.X, e.Y, e.Button, e.RowIndex < 0, e.ColumnIndex < 0);
            OnCellClick(args);
            if (args.Cancel || e.RowIndex < 0 || e.ColumnIndex < 0 || e.Button != MouseButtons.Left) return;
            var type = s.DataArea.CellTypeAt(e.RowIndex, e.ColumnIndex);
            if (type is CheckBoxCellType && !s.DataArea.LockedAt(e.RowIndex, e.ColumnIndex, s.DefaultStyle.Locked) && Editable(s))
            {
                bool value = !CheckBoxCellType.IsChecked(s.DataArea.ValueAt(e.RowIndex, e.ColumnIndex));
                WriteCell(e.RowIndex, e.ColumnIndex, value);
                ButtonClicked?.Invoke(this, new EditorNotifyEventArgs(_Root, this, e.RowIndex, e.ColumnIndex));
            }
            else if ((type is ComboBoxCellType || type is SliderCellType) && !s.DataArea.LockedAt(e.RowIndex, e.ColumnIndex, s.DefaultStyle.Locked) && Editable(s))
            {
                ShowDropEditor(e.RowIndex, e.ColumnIndex, type);
            }
        }

        private void Handle_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            CellDoubleClick?.Invoke(this, new CellClickEventArgs(_Root, Math.Max(-1, e.RowIndex), Math.Max(-1, e.ColumnIndex), e.X, e.Y, e.Button, e.RowIndex < 0, e.ColumnIndex < 0));
        }

        private void Handle_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            var s = ActiveSheet;
            if (_Syncing > 0 || s == null || e.Column.Index >= s.ColumnCount) return;
            s.ColumnList[e.Column.Index].Size = e.Column.Width / s.ZoomFactor;
            ColumnWidthChanged?.Invoke(this, new ColumnWidthChangedEventArgs(new[] { new ColumnWidthChangeExtents(e.Column.Index, e.Column.Index) }));
        }

        private void Handle_Scroll(object sender, ScrollEventArgs e)
        {
            int left = GetViewportLeftColumn(0), top = GetViewportTopRow(0);
            if (left != _LastLeft) { int old = _LastLeft; _LastLeft = left; LeftChange?.Invoke(this, new LeftChangeEventArgs(old, left)); }
            if (top != _LastTop) { int old = _LastTop; _LastTop = top; TopChange?.Invoke(this, new TopChangeEventArgs(old, top)); }
        }

        private void Handle_SelectionChanged(object sender, EventArgs e)
        {
            var s = ActiveSheet;
            if (_Syncing > 0 || s == null || CurrentCell == null) return;
            var range = new CellRange(CurrentCell.RowIndex, CurrentCell.ColumnIndex, 1, 1);
            var changing = new SelectionChangingEventArgs(_Root, range, CurrentCell.RowIndex, CurrentCell.ColumnIndex);
            SelectionChanging?.Invoke(this, changing);
            int row = CurrentCell.RowIndex, column = CurrentCell.ColumnIndex;
            s.Models.Selection.Ranges.Clear();
            if (SelectionMode == DataGridViewSelectionMode.FullRowSelect)
            {
                foreach (DataGridViewRow selected in SelectedRows) s.Models.Selection.Ranges.Add(new CellRange(selected.Index, -1, 1, -1));
                range = new CellRange(row, -1, 1, -1);
            }
            else if (MultiSelect && (ModifierKeys & Keys.Shift) != 0)
            {
                // Shift extends the block from the cell where it started to the current cell.
                s.Models.Selection.Ranges.Add(new CellRange(Math.Min(row, _Anchor.Y), Math.Min(column, _Anchor.X), Math.Abs(row - _Anchor.Y) + 1, Math.Abs(column - _Anchor.X) + 1));
            }
            else
            {
                foreach (DataGridViewCell selected in SelectedCells) s.Models.Selection.Ranges.Add(new CellRange(selected.RowIndex, selected.ColumnIndex, 1, 1));
            }
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(_Root, range));
            Invalidate();
        }

        private void Handle_CellMouseMove(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (TextTipPolicy == TextTipPolicy.Off || TextTipFetch == null) return;
            var args = new TextTipFetchEventArgs(_Root, e.RowIndex, e.ColumnIndex, e.RowIndex < 0, e.ColumnIndex < 0);
            TextTipFetch(this, args);
            string text = args.ShowTip ? args.TipText : null;
            if (text == _LastTip) return;
            _LastTip = text;
            _Tip.BackColor = TextTipAppearance.BackColor;
            _Tip.ForeColor = TextTipAppearance.ForeColor;
            _Tip.SetToolTip(this, text ?? "");
        }

        // A key mapped to no action is no command and the grid takes no action of its own on it; it goes on to the
        // program's key handlers. So do the clipboard and undo keys, which are the grid's own (Mono's strips would
        // otherwise take them as the shortcuts of any menu, a hidden context menu of another window too).
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Of the actions an input map can give a key, only None and StartEditing take effect
            // in this stub. Spread carries out whichever action a key is mapped to.
            foreach (var map in _InputMaps.Values)
            {
                SpreadActions action;
                if (!map.Map.TryGetValue(keyData, out action)) continue;
                if (action == SpreadActions.None && !IsCurrentCellInEditMode) return false;
                if (action == SpreadActions.StartEditing && !IsCurrentCellInEditMode) { BeginEdit(true); return true; }
            }
            if ((keyData == (Keys.Control | Keys.C) || keyData == (Keys.Control | Keys.V) || keyData == (Keys.Control | Keys.Z)) && !IsCurrentCellInEditMode)
                return false;
            return base.ProcessCmdKey(ref msg, keyData);
        }

        // The key handlers see a key first; then the grid copies on Ctrl+C, and moves on a key only where they left the
        // active cell where it was.
        protected override void OnKeyDown(KeyEventArgs e)
        {
            _KeyCell = CurrentCellAddress;
            try { base.OnKeyDown(e); } finally { _KeyCell = null; }
            if (AutoClipboard && e.KeyData == (Keys.Control | Keys.C) && !IsCurrentCellInEditMode && ActiveSheet != null)
                ActiveSheet.ClipboardCopy();
        }

        // Mono's grid asks the cell whether a key begins an edit on the key's release and character too, and Mono's modifier
        // keys are those of the last key read from the display, which may come after the key at hand: a Ctrl+C, V or Z
        // whose Ctrl release was read (reading the clipboard reads the display) went on as a plain letter, or its release began
        // an edit. As in Windows Forms only a key's press begins one, and the grid holds Ctrl as its own keys tell it.
        protected override bool ProcessKeyEventArgs(ref Message m)
        {
            Keys key = (Keys)(int)m.WParam;
            _KeyPressed = m.Msg == 0x100;
            if (key == Keys.ControlKey && (m.Msg == 0x100 || m.Msg == 0x101)) _CtrlDown = _KeyPressed;
            if (!_KeyPressed || !_CtrlDown || (ModifierKeys & Keys.Control) != 0 || IsCurrentCellInEditMode) return base.ProcessKeyEventArgs(ref m);
            var e = new KeyEventArgs(key | ModifierKeys | Keys.Control);
            OnKeyDown(e);
            return e.Handled;
        }

        protected override void OnLostFocus(EventArgs e)
        {
            _CtrlDown = false;
            base.OnLostFocus(e);
        }

        internal void BoxKey(KeyEventArgs e) => e.Handled = ProcessDataGridViewKey(e);

        protected override bool ProcessDataGridViewKey(KeyEventArgs e)
        {
            SpreadActions action;
            foreach (var map in _InputMaps.Values)
                if (map.Map.TryGetValue(e.KeyData, out action) && action == SpreadActions.None && !IsCurrentCellInEditMode) return false;
            if (_KeyCell != null && _KeyCell != CurrentCellAddress) return true;
            return base.ProcessDataGridViewKey(e);
        }

        // A click takes the focus, so that the keys reach the edit it may start (Mono's click gives none while the form's
        // active control is hidden).
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (!ContainsFocus) Focus();
            base.OnMouseDown(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (AllowUserZoom && (ModifierKeys & Keys.Control) != 0 && ActiveSheet != null)
            {
                ActiveSheet.ZoomFactor += e.Delta > 0 ? 0.1f : -0.1f;
                return;
            }
            base.OnMouseWheel(e);
        }

        protected override void OnDataError(bool displayErrorDialogIfNoHandler, DataGridViewDataErrorEventArgs e)
        {
            // Setting ThrowException to false and not calling the base method leaves a data error
            // silent here: the grid's default error dialog never shows, even with no handler.
            e.ThrowException = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CloseDropEditor();
                _Tip.Dispose();
                foreach (var f in _Zoomed.Values) f.Dispose();
                _Zoomed.Clear();
            }
            base.Dispose(disposing);
        }
    }
}
