/*
 * Shows one layer's objects as rows and its columns as columns in a spreadsheet grid that holds
 * only a window of at most 200 rows, while a separate vertical scrollbar spans every object of the
 * layer. Scrolling goes through SetTopRow: when the requested rows are not fully loaded,
 * ReloadData moves the window around them, and then the row labels, the selection and the active
 * cell are mapped onto the new grid rows. GridRowFromVirtualRow and VirtualRowFromGridRow
 * translate between layer rows and grid rows through _firstVirtualRowInGrid. Grid events such as
 * keys, clicks, edits, column drags and clipboard shortcuts become layer calls. Application-wide
 * layer events, filtered by layer key, flow back into the grid through InitColumn,
 * LayerColumnToGrid, RefreshRegion and the RefreshColumn methods, and several boolean flags keep
 * handlers from re-entering while the code moves the viewport or the active cell itself.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Data;
using System.ComponentModel;


using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Model;
using FarPoint.Win.Spread.CellType;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

using Column = SymeLor.GeoMarketing.Api.Column;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>Represents a control that holds one or more layer tables.</summary>
    internal class LayerTableControl : LayerDataEditorBaseControl
    {
        #region Declarations

        /// <summary>
        /// Largest number of layer rows held in the grid at once; a table with more rows is shown
        /// through a sliding window of this size.
        /// </summary>
        private const int DEF_GRID_ROW_COUNT = 200;

        protected System.ComponentModel.Container components;
        /// <summary>
        /// The control's own vertical scrollbar, covering every layer row; the grid's built-in
        /// vertical scrollbar is set to Never, so this bar is the only way to scroll to rows
        /// outside the loaded window.
        /// </summary>
        private System.Windows.Forms.VScrollBar _vScrollBar1;
        /// <summary>
        /// Shows the 1-based row number beside the scrollbar while the user scrolls.
        /// </summary>
        private System.Windows.Forms.ToolTip _ToolTip;

        /// <summary>
        /// Set at the end of Dispose, so a second Dispose call returns at once.
        /// </summary>
        bool _Disposed;

        // scrolling
        private int _VirtualRowCount;
        /// <summary>
        /// While true, handle_MyFpSpread_TopChange ignores viewport changes; it is set around each
        /// programmatic SetViewportTopRow so the handler does not call SetTopRow again for a move
        /// the code made itself.
        /// </summary>
        private bool _TopChangeEventDisabled;
        /// <summary>
        /// Number of rows in the loaded window: DEF_GRID_ROW_COUNT for tables larger than that,
        /// otherwise the table's own row count, as chosen by SetRowCount.
        /// </summary>
        private int _GridRowCount = DEF_GRID_ROW_COUNT;

        // selection
        private SelectedRange _SelectedRange;
        /// <summary>
        /// Cleared by NavigateOnKeyDown while it moves the cursor, so the reloads and active-cell
        /// updates it triggers do not redraw the selection half-way; UpdateGridSelection draws no
        /// cell range while this is false.
        /// </summary>
        private bool _UpdateGridSelectionEnabled = true;

        // cell pointer
        private int[] _SavedSelectedColumnIndices;
        /// <summary>
        /// Set by RefreshColumnWidth while it applies a width from the layer, so
        /// handle_MyFpSpread_ColumnWidthChanged does not store that width back into the layer as if
        /// the user had changed it.
        /// </summary>
        private bool _ColumnWidthChangedHandlerLocked = false;
        /// <summary>
        /// Set while handle_MyFpSpread_ColumnWidthChanged stores grid widths into the layer;
        /// RefreshColumnWidth returns early while it is true, which breaks the loop from grid to
        /// layer to grid.
        /// </summary>
        private bool _ColumnWidthChangedHandlerRunning = false;
        /// <summary>
        /// Active cell in layer coordinates, a virtual row and a column index, -1 before any cell
        /// is active; SetActiveCell clamps both to the table.
        /// </summary>
        private int _ActiveRow = -1;
        private int _ActiveCol = -1;
        /// <summary>
        /// Virtual top row and left column saved by SaveTopLeftCell before a structural change and
        /// applied again by RestoreTopLeftCell.
        /// </summary>
        private int _SavedTopRow = -1;
        private int _SavedLeftColumn = -1;
        /// <summary>
        /// When false, SetActiveCell returns at once; handle_Application_LayerContentChanged clears
        /// it during a full refresh so the SetActiveCell calls inside the rebuild do not move the
        /// stored active cell.
        /// </summary>
        private bool _SetActiveCellEnabled = true;
        /// <summary>
        /// Decides whether a change of the sheet's active cell updates _ActiveRow and _ActiveCol
        /// and raises the active-cell events; UpdateActiveCell(bool) switches it off for the move
        /// made right after a window reload.
        /// </summary>
        private bool _ActiveCellChangedEventEnabled = true;
        /// <summary>
        /// Cleared by the scrollbar handler while it calls SetTopRow, so SetTopRow does not write a
        /// value back into the scrollbar the user is moving.
        /// </summary>
        private bool _SetScrollbarValueWhenSetTopRow = true;
        /// <summary>
        /// True after a right click in a column header with rows present; copy and paste then act
        /// on that whole column instead of on the active cell.
        /// </summary>
        private bool _RightClickInColumnHeader;

        /// <summary>
        /// When true, numeric columns show their plain formatted values instead of display values
        /// or bars; ReloadData, InitColumn, CheckBarDisplayColumns and the LayerValue methods all
        /// check it.
        /// </summary>
        protected bool _DisplayAbsoluteValues;

        /// <summary>
        /// Anchor column of a column-header drag and the column the drag last reached; -1 when no
        /// such column is set.
        /// </summary>
        private int _ColumnSelection_StartCol = -1;
        private int _ColumnSelection_SelectingCol = -1;

        /// <summary>
        /// Anchor virtual row of a row-header drag and the virtual row the drag last reached; the
        /// selecting row goes back to -1 when the drag ends.
        /// </summary>
        private int _RowSelection_StartRow = -1;
        private int _RowSelection_SelectingRow = -1;

        /// <summary>
        /// When true, PopupContextMenu raises no ShowContextMenu event.
        /// </summary>
        protected bool _ContextMenuLocked = false;

        /// <summary>
        /// Header letter for each column position, read from the sheet by CreateColumnLetters and
        /// appended to each column label.
        /// </summary>
        private string[] _ColumnLetters;

        /// <summary>
        /// Names of the two private clipboard formats: one holds the raw text of copied cells, the
        /// other the CopiedLayerData with source layer key, object keys and column keys.
        /// </summary>
        private const string clipContent_RawData = "RgClipboardContent";
        private const string clipContent_LayerRefData = "RgCopiedLayerData";

        /// <summary>
        /// Editor of the numeric cell being edited, kept so the KeyPress filter attached in
        /// handle_MyFpSpread_EditModeOn can be removed again in handle_MyFpSpread_EditModeOff.
        /// </summary>
        private FarPoint.Win.Spread.CellType.GeneralEditor _EditingControl;

        /// <summary>
        /// Column keys and their change lists collected between BeforeLayerColumnsChange and
        /// AfterLayerColumnsChange; entry i of one list belongs to entry i of the other, and both
        /// stay null until the first batch starts.
        /// </summary>
        private ArrayList _ChangedColumns = null;
        private ArrayList _ChangesOfChangedColumns = null;

        /// <summary>
        /// Handlers that LockEventHandler can lock; the column-width handler is the only member.
        /// </summary>
        private enum LockableEventHandler
        {
            ColumnWidthChangedHandler,
        }

        /// <summary>
        /// Buffer of _GridRowCount rows by column count that ReloadData fills and then writes into
        /// the sheet with one SetArray call.
        /// </summary>
        private object[,] _ReloadBuffer;
        /// <summary>
        /// Font handed to each RowHeaderRenderer; Dispose releases it.
        /// </summary>
        private Font _HeaderLabelFont;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the grid, configures it for multi-range selection and replace-on-type editing,
        /// binds the scrollbar and grid events, and starts with an empty table through Init(0, 0)
        /// until AttachLayer supplies a layer.
        /// </summary>
        public LayerTableControl()
            : base()
        {
            InitializeComponent();

            // No delays and no animation, so the row-number tooltip follows the thumb immediately.
            _ToolTip = new System.Windows.Forms.ToolTip();
            _ToolTip.InitialDelay = 0;
            _ToolTip.ReshowDelay = 0;
            _ToolTip.ShowAlways = true;
            _ToolTip.UseAnimation = false;

            _Disposed = false;
            _VirtualRowCount = 0;
            // -1 marks that no window is loaded yet; this makes CanDisplayData return false and
            // forces the first SetTopRow to load data.
            _firstVirtualRowInGrid = -1;

            _UpdateGridSelectionEnabled = true;

            _ActiveRow = -1;
            _ActiveCol = -1;

            SetDefGridRowCount();

            _HeaderLabelFont = new Font("MS Sans Serif", 8f);

            // settings for the spreadsheet
            _grid1.ActiveSheet.OperationMode = OperationMode.Normal;
            // MultiRange lets row, column and cell selections exist side by side, which the
            // column-header handlers rely on when Ctrl adds columns to an existing selection.
            _grid1.ActiveSheet.SelectionPolicy = SelectionPolicy.MultiRange;
            _grid1.EditModeReplace = true;
            _grid1.VisualStyles = FarPoint.Win.VisualStyles.Auto;

            // redefined F2 behavior
            InputMap im = _grid1.GetInputMap(InputMapMode.WhenAncestorOfFocused);
            // F2, Up, Down and Delete are unbound from the grid's own actions:
            // handle_MyFpSpread_KeyDown turns F2 into edit mode, and NavigateOnKeyDown moves
            // through virtual rows, which the grid alone could not do beyond its loaded window.
            Keystroke KeyF2 = new Keystroke(Keys.F2, Keys.None, false);
            
            Keystroke KeyDown = new Keystroke(Keys.Down, Keys.None, false);
            Keystroke KeyUp = new Keystroke(Keys.Up, Keys.None, false);

            Keystroke KeyDelete = new Keystroke(Keys.Delete, Keys.None, false);

            im.Put(KeyF2, SpreadActions.None);
            im.Put(KeyDown, SpreadActions.None);
            im.Put(KeyUp, SpreadActions.None);

            // With Delete bound to no action, the grid does not clear cell contents when Delete is
            // pressed.
            im.Put(KeyDelete, SpreadActions.None);

            _grid1.SetCursor(CursorType.Normal, Cursors.Arrow);
            _grid1.RowSplitBoxPolicy = SplitBoxPolicy.Always;
            _grid1.ColumnSplitBoxPolicy = SplitBoxPolicy.AsNeeded;

            _SelectedRange = new SelectedRange();

            // Init(0, 0) sizes everything for an empty table; AttachLayer calls Init again with
            // the real counts.
            InitListeners();
            Init(0, 0);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Shows the given layer: a previously attached layer is detached first, the layer resource
        /// is opened (DetachLayer closes it again), the grid is sized to the objects and the
        /// non-disposed columns, each column is configured, and the view starts at row 0 with cell
        /// (0, 0) active when a row and a column exist.
        /// </summary>
        public void AttachLayer(Layer layer)
        {
            // detach the last layer if there was one

            if (_layer != null)
            {
                // a layer is attached, detach it first
                DetachLayer();
            }

            // open the layer resource
            layer.Project.LoadResource(layer);

            _layer = layer;

            // _layer must be assigned before this call, because the listeners are registered on
            // _layer.Application.
            attachLayerListeners();

            // Drops any window of the previous layer so the first SetTopRow below loads rows of
            // the new one.
            _firstVirtualRowInGrid = -1;

            // Disposed columns are not counted, so the grid gets one column per live layer column;
            // zonenLeichenGefunden records that at least one disposed column was met.
            int columns = 0;
            bool zonenLeichenGefunden = false;
            for (int iii = 0; iii < _layer.Columns.Count; iii++)
            {
                if (!(_layer.Columns[iii]).IsDisposed)
                {
                    columns++;
                }
                else
                {
                    zonenLeichenGefunden = true;
                }
            }

            if (zonenLeichenGefunden)
            {
                Debug.Print("WARNING: disposed columns detected in LayerTableControl/AttachLayer. This functionality has never been tested.");
            }


            // Init sizes the grid, the reload buffer and the scrollbars; it runs before InitColumn
            // so every grid column exists when it is configured.
            Init(_layer.ObjectCount, columns);

            // Letters must exist before InitColumn appends them to the labels, and every column
            // key gets a sort entry for the double-click sort toggle.
            CreateColumnLetters();
            UpdateColumnSortInfo();

            // init columns
            for (int iii = 0; iii < _layer.Columns.Count; iii++)
            {
                if (_layer.Columns[iii].IsDisposed) continue;
                InitColumn(iii);
            }

            // Row height follows the largest column font and the header row height follows its
            // content, so both run after every column has its font.
            OptimizeRowHeight();
            optimizeColumnHeaderHeight();

            // SetTopRow(0) performs the first window load; the active cell is set only when there
            // is at least one row and one column.
            if (_grid1.ActiveSheet.RowCount > 0)
            {
                SetTopRow(0);

                if (_grid1.ActiveSheet.ColumnCount > 0)
                {
                    SetActiveCell(0, 0);
                }
            }

            _SelectedRange.Layer = _layer;
        }


        /// <summary>
        /// Closes the layer resource opened in AttachLayer, drops the selection range and
        /// unsubscribes from application events; with no layer attached it does nothing.
        /// </summary>
        public void DetachLayer()
        {
            if (_layer != null)
            {
                _layer.Project.CloseResource(_layer);

                // A fresh range, so no selection of the old layer survives the detach.
                _SelectedRange = new SelectedRange();

                detachLayerListeners();
                _layer = null;
            }
        }

        #region scrolling

        /// <summary>
        /// Virtual row at the top of the viewport, the window start plus the grid's top row; a
        /// window starting at 850 with grid top row 30 gives 880.
        /// </summary>
        public int GetTopRow()
        {
            return _firstVirtualRowInGrid + _grid1.GetViewportTopRow(0);
        }

        /// <summary>
        /// Scrolls so the given virtual row is at the top. The row is first clamped to 0 ..
        /// _VirtualRowCount - 1, so an empty table gives 0. When the rows that would be shown are
        /// not all loaded, the window is reloaded around the row and everything tied to grid rows
        /// is rebuilt before the viewport moves.
        /// </summary>
        public void SetTopRow(int row)
        {
            if (row >= _VirtualRowCount)
                row = _VirtualRowCount - 1;

            if (row < 0)
                row = 0;


            if (!CanDisplayData(row))
            {
                // The order matters: whole-column selections are saved before ReloadData replaces
                // the grid contents, row labels and header width follow the new window, then
                // selection and active cell are mapped onto the new grid rows without raising an
                // active-cell change, and finally subclasses are told through DataReloaded.
                SaveSelectedColumnIndices();
                ReloadData(row);
                UpdateGridRowNumbers();
                OptimizeRowHeaderWidth();
                UpdateGridSelection();
                UpdateActiveCell(false);
                DataReloaded();

            }


            // Except for an empty table the row now lies inside the window, so gridrow is valid;
            // the flag keeps handle_MyFpSpread_TopChange from calling SetTopRow again for this
            // move.
            int gridrow = GridRowFromVirtualRow(row);
            _TopChangeEventDisabled = true;
            _grid1.SetViewportTopRow(0, gridrow);
            _TopChangeEventDisabled = false;

            // Shows the top row the grid actually displays, converted back to a virtual row,
            // instead of the requested one.
            if (_SetScrollbarValueWhenSetTopRow)
            {                
                // update scrollbar
                int gridtoprow = _grid1.GetViewportTopRow(0);
                _vScrollBar1.Value = VirtualRowFromGridRow(gridtoprow);
            }

            return;
        }

        /// <summary>
        /// Scrolls only when IsVirtualRowVisible reports the row hidden; the row then becomes the
        /// top row.
        /// </summary>
        public void BringIntoView(int row)
        {
            if (IsVirtualRowVisible(row)) return;

            SetTopRow(row);
        }

        #endregion

        /// <summary>
        /// The row is scrolled into view first, which loads it into the window when needed, before
        /// the active cell moves there.
        /// </summary>
        public override void ActivateCell(int row, int column)
        {
            BringIntoView(row);
            SetActiveCell(row, column);
        }


        /// <summary>
        /// Collects the column indices of whole-column selections, those ranges with Row -1; cell
        /// and row selections add nothing. A column covered by two ranges appears twice, whereas
        /// GetSelectedColumns lists each column once.
        /// </summary>
        public override int[] GetSelectedColumnIndices()
        {
            ArrayList indices = new ArrayList();

            for (int i = 0; i < _grid1.ActiveSheet.SelectionCount; i++)
            {
                CellRange range = _grid1.ActiveSheet.GetSelection(i);
                if (range.Row == -1 && range.Column != -1)
                {
                    // whole columns
                    for (int j = range.Column; j < range.Column + range.ColumnCount; j++)
                    {
                        indices.Add(j);
                    } // each column
                } // columns selected
            } // each selection
            return (int[])indices.ToArray(typeof(int));
        }

        #region clipboard methods

        /// <summary>
        /// Selects every object from the active row up to row 0 in the layer, batched between
        /// BeginSelection and EndSelection; nothing happens while no cell is active.
        /// </summary>
        public void SelectUpToFirst()
        {
            if (_grid1.ActiveSheet.ActiveRowIndex == -1) return;

            int actualGridRow = _grid1.ActiveSheet.ActiveRowIndex;
            int actualVirtualRow = VirtualRowFromGridRow(actualGridRow);

            _layer.BeginSelection();
            for (int i = actualVirtualRow; i >= 0; i--)
            {
                _layer.SelectObject(i, true);
            }
            _layer.EndSelection();
        }

        /// <summary>
        /// Selects every object from the active row to the last object, batched the same way;
        /// nothing happens while no cell is active.
        /// </summary>
        public void SelectDownToLast()
        {
            if (_grid1.ActiveSheet.ActiveRowIndex == -1) return;

            int actualGridRow = _grid1.ActiveSheet.ActiveRowIndex;
            int actualVirtualRow = VirtualRowFromGridRow(actualGridRow);

            int lastRow = _layer.ObjectCount;

            _layer.BeginSelection();
            for (int i = actualVirtualRow; i < _layer.ObjectCount; i++)
            {
                _layer.SelectObject(i, true);
            }
            _layer.EndSelection();
        }

        /// <summary>
        /// Cut goes through the copy path; no values are removed from the table.
        /// </summary>
        public override void ClipboardCut()
        {
            ClipboardCopy();
        }

        /// <summary>
        /// Clears the header flag so a keyboard copy uses the selection or the active cell rather
        /// than a column right-clicked earlier.
        /// </summary>
        public override void ClipboardCopy()
        {
            _RightClickInColumnHeader = false;

            CopyDataToClipboard(-1);
        }

        /// <summary>
        /// Same reset for pasting from the keyboard or the menu.
        /// </summary>
        public override void ClipboardPaste()
        {
            _RightClickInColumnHeader = false;

            PasteDataFromClipboard(-1);
        }
        
        /// <summary>Copies the selection, or the given column when it was right-clicked in its header.</summary>
        public void ClipboardCopy(int columnIndex)
        {
            // Leaves _RightClickInColumnHeader as the right click set it, so CopyDataToClipboard
            // can fall back to copying this whole column.
            CopyDataToClipboard(columnIndex);
        }

        /// <summary>Used for Ctrl+V.</summary>
        /// <param name="columnIndex">
        /// Pass -1 to ignore. Pass a valid column index to ignore the current selection or the values
        /// in the system clipboard. Used when the user pastes values into a column header.
        /// </param>
        public void ClipboardPaste(int columnIndex)
        {
            // Also leaves the header flag as set; PasteDataFromClipboard clears it once it has
            // used the column.
            PasteDataFromClipboard(columnIndex);
        }

        #endregion

        /// <summary>Copies the value of the active cell into the selected range or the selected columns.</summary>
        public void FillUpSelectedRange()
        {
            // The fill value is read once from the active cell: DBNull stays DBNull, any other
            // value is replaced by the layer's formatted form of it.
            object value = null;

            int[] columnIndices = null;
            int firstRowToFill = -1;
            int lastRowToFill = -1;
            ArrayList valueCols = new ArrayList();
            Column[] columns = null;

            // get the current cell
            int actualGridRow;
            int actualGridCol;
            // always use the active cell as a source value
            GetActiveCell(out actualGridRow, out actualGridCol);

            // Two sources of target cells: a multi-cell range fills its own rows and columns, and
            // selected whole columns fill every object. columnIndices keeps one slot per target
            // column with -1 for input-locked columns, while valueCols lists only the writable
            // columns for BeginSetValues.
            if (_SelectedRange.HasMultipleCells)
            {
                // multiple cells are selected.
                columnIndices = new int[_SelectedRange.LastCol - _SelectedRange.FirstCol + 1];
                // Example: a range over columns 2..4 with column 3 input-locked gives
                // columnIndices [2, -1, 4] and valueCols holding columns 2 and 4.
                for (int i = _SelectedRange.FirstCol; i <= _SelectedRange.LastCol; i++)
                {
                    if (_layer.Columns[i].IsInputLocked)
                    {
                        columnIndices[i - _SelectedRange.FirstCol] = -1;
                    }
                    else
                    {
                        columnIndices[i - _SelectedRange.FirstCol] = _layer.Columns[i].Index;
                        valueCols.Add(_layer.Columns[i]);
                    }
                }
                firstRowToFill = _SelectedRange.FirstRow;
                lastRowToFill = _SelectedRange.LastRow;

                value = _layer.GetValue(actualGridRow, actualGridCol);
                if (!(value is System.DBNull))
                {
                    value = _layer.GetFormattedValue(actualGridRow, actualGridCol);
                }
            }
            else
            {
                // check if columns are selected
                Column[] selectedColumns = GetSelectedColumns();
                if (selectedColumns.Length != 0)
                {
                    columnIndices = new int[selectedColumns.Length];
                    for (int i = 0; i < selectedColumns.Length; i++)
                    {
                        if (selectedColumns[i].IsInputLocked)
                        {
                            columnIndices[i] = -1;
                        }
                        else
                        {
                            columnIndices[i] = selectedColumns[i].Index;
                            valueCols.Add(selectedColumns[i]);
                        }
                    }
                    // Whole columns are filled over all objects, rows 0 to ObjectCount - 1; with
                    // no range and no selected column the method has returned above.
                    firstRowToFill = 0;
                    lastRowToFill = _layer.ObjectCount - 1;
                }
                else
                {
                    // nothing selected
                    return;
                }

                value = _layer.GetValue(actualGridRow, actualGridCol);
                if (! (value is System.DBNull) )
                {
                    value = _layer.GetFormattedValue(actualGridRow, actualGridCol);
                }
            }
            columns = (Column[])valueCols.ToArray(typeof(Column));

            Progress progress = null;
            // Progress is shown only above 100 rows; rows 10..309, for example, give progressMax
            // 300.
            int progressMax = (lastRowToFill - firstRowToFill) + 1;
            if (progressMax > 100)
            {
                progress = new Progress("Progress_SetValues", 1, progressMax, 0);
                _layer.Application.Raise_ProgressStart(progress);
            }


            // BeginSetValues announces the writable columns; EndSetValues in the finally block
            // closes the batch after success, an error or a cancel alike.
            _layer.BeginSetValues(columns);

            try
            {
                int iter = 0;
                for (int i = firstRowToFill; i <= lastRowToFill; i++)
                {
                    for (int j = 0; j < columnIndices.Length; j++)
                    {
                        if (columnIndices[j] != -1)
                        {
                            // ID columns are skipped when the layer has a member layer, the same
                            // restriction under which CreateIds does nothing.
                            if (_layer.Columns[columnIndices[j]].IsIdColumn && (_layer.MemberLayer != null))
                            {
                                // ids not supported in member table
                                continue;
                            }

                            // Each cell is checked on its own, so cells refused by
                            // CheckIfValueChangeIsAllowed keep their values while the others are
                            // written.
                            if (GuiTools.CheckIfValueChangeIsAllowed(_layer, i, columnIndices[j], value, false))
                            {
                                object val;

                                Column column = _layer.Columns[columnIndices[j]];

                                // DBNull is written as it is; a string that a numeric column
                                // cannot convert is written as 0 instead of being rejected.
                                if (value is System.DBNull)
                                {
                                    val = value;
                                }
                                else if (column.IsNumeric && value is string && (!column.CanConvert((string)value)))
                                {
                                    val = 0;
                                }
                                else
                                {
                                    val = value;
                                }

                                _layer.SetValue(i, columnIndices[j], val);
                            }
                        }
                    }
                    if (progress != null)
                    {
                        // iter starts at 0, so progress runs from 0 to progressMax - 1; a cancel
                        // stops after the current row and keeps the rows already written.
                        progress.Value = iter++;
                        _layer.Application.Raise_ProgressStep(progress);
                        if (progress.Cancelled) break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An error rolls back the layer transaction and is reported instead of propagated.
                _layer.RollbackTransaction();
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _layer.EndSetValues();

                if (progress != null)
                {
                    _layer.Application.Raise_ProgressReset(progress);
                }
            }

        }

        /// <summary>
        /// Numbers all objects 1, 2, 3 and so on in the ID column, after one confirmation question
        /// when any object already has a non-empty ID. Layers with a member layer are left
        /// unchanged.
        /// </summary>
        public void CreateIds()
        {
            if (_layer.MemberLayer != null)
            {
                // ids not possible on layer member tables
                return;
            }

            _layer.StartTransaction(null);
            try
            {
                // Scans for the first non-empty ID; a single warning is enough, so the loop ends
                // at the first hit, and answering No leaves the method before any ID is written.
                for (int i = 0; i < _layer.ObjectCount; i++)
                {
                    if (!string.IsNullOrEmpty(_layer.GetValue(i, _layer.IdColumnIndex).ToString()))
                    {
                        if (MessageBox.Show(GuiManager.StringTable.Get("Msg_PreOverwriteIds"), GuiManager.StringTable.Get("MsgTitle_Warning"), MessageBoxButtons.YesNo) == DialogResult.No)
                        {
                            return;
                        }
                        break;
                    }
                }
            }
            
            catch (Exception ex)
            {
                _layer.RollbackTransaction();
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _layer.CommitTransaction();
            }

            Progress progress = null;
            // Progress is shown above 100 objects; it starts at 0 because the loop reports i
            // directly.
            int progressMax = _layer.ObjectCount;
            if (progressMax > 100)
            {
                progress = new Progress("Progress_SetValues", 0, progressMax, 0);
                _layer.Application.Raise_ProgressStart(progress);
            }

            _layer.BeginSetValues(new Column[] { _layer.IdColumn });

            try
            {
                for (int i = 0; i < _layer.ObjectCount; i++)
                {
                    // Object i gets ID i + 1, so three objects receive IDs 1, 2 and 3 in the
                    // current row order.
                    _layer.SetValue(i, _layer.IdColumnIndex, i + 1);

                    if (progress != null)
                    {
                        progress.Value = i;
                        _layer.Application.Raise_ProgressStep(progress);
                        // A cancel keeps the IDs written so far.
                        if (progress.Cancelled) break;
                    }
                }
            }
            catch (Exception ex)
            {
                _layer.RollbackTransaction();
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _layer.EndSetValues();

                if (progress != null)
                {
                    _layer.Application.Raise_ProgressReset(progress);
                }
            }
        }

        /// <summary>
        /// Asks for a new column with a default title and floating-point type and inserts it right
        /// after the given index, so indexToInsertAfter 3 inserts at 4. The top-left cell is saved
        /// and restored so the view returns to the same place after the insert.
        /// </summary>
        public void InsertNewColumn(int indexToInsertAfter)
        {
            int InsertIndex = indexToInsertAfter + 1;

            frmGetNewColumn GetNewColumn = new frmGetNewColumn();
            GetNewColumn.SetParams(
                GuiManager.StringTable.Get("str_DefNewColumnTitle"),
                LayerColumnType.FloatingPoint,
                true,
                2,
                20);

            GetNewColumn.StartPosition = FormStartPosition.CenterScreen;

            if (GetNewColumn.ShowDialog(this.ParentForm) == DialogResult.OK)
            {
                SaveTopLeftCell();
                _layer.StartTransaction("TA_Layer_AddColumn");
                try
                {
                    Column c = _layer.InsertColumn(GetNewColumn.ColumnName, GetNewColumn.ColumnType, InsertIndex, GetNewColumn.Length);

                    if (c != null)
                    {
                        // DisplayWidth is in hundredths of a millimetre: InitColumn divides it by
                        // 100 before converting millimetres to pixels, so 2500 stands for 25 mm.
                        c.DisplayWidth = 2500; // 25 mm

                        // Separators apply to non-text columns, decimal places only to
                        // floating-point columns.
                        if (GetNewColumn.ColumnType != LayerColumnType.Text)
                        {
                            c.ShowSeparator = GetNewColumn.FormatValues;

                            if (GetNewColumn.ColumnType == LayerColumnType.FloatingPoint)
                            {
                                c.DecimalPlaces = GetNewColumn.DecCount;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _layer.RollbackTransaction();
                    GuiTools.HandleUnexpectedException(this, ex);
                }
                finally
                {
                    _layer.CommitTransaction();
                }
                RestoreTopLeftCell();
            }
            // The dialog is disposed whether or not it was confirmed.
            GetNewColumn.Dispose();
        }

        /// <summary>
        /// Inserts a column described in the full column-properties dialog and copies each property
        /// of the dialog result onto it, including formula, display style, colours, lock and index
        /// flags and an optional link to a column of another layer. A negative indexToInsertAfter
        /// passes -1 as insert position.
        /// </summary>
        public void InsertNewColumn12(int indexToInsertAfter)
        {
            int insertIndex = -1;

            if (indexToInsertAfter >= 0)
            {
                // insert after index: 0 -> insert at position 1
                insertIndex = indexToInsertAfter + 1;
            } // else: at the beginning, insertIndex = -1

            frmColumnProperties GetNewColumn = new frmColumnProperties(GuiManager.StringTable.Get("NewColumnDialogTitle"));

            LayerColumnDescription column = LayerColumnDescription.CreateDefault();
            column.Length = 20;

            GetNewColumn.Init(new LayerColumnDescription[] { column }, _layer.MemberLayer == null, _layer);

            if (GetNewColumn.ShowDialog(this.ParentForm) == DialogResult.OK)
            {
                SaveTopLeftCell();

                _layer.StartTransaction("TA_Layer_AddColumn");
                try
                {
                    ColumnPropertiesDialogResult res = GetNewColumn.GetResult() as ColumnPropertiesDialogResult;

                    Column c = _layer.InsertColumn(res.Title, res.ColumnType, insertIndex, res.Length);

                    if (c != null)
                    {
                        c.DisplayWidth = 2500; // 25 mm

                        // Numeric columns take separator and decimal settings, text columns take
                        // the multi-line flag instead.
                        if (res.ColumnType != LayerColumnType.Text)
                        {
                            c.ShowSeparator = res.ShowSeparator;

                            if (res.ColumnType == LayerColumnType.FloatingPoint)
                            {
                                c.DecimalPlaces = res.DecimalPlaces;
                            }
                        }
                        else
                            c.MultiLine = res.MultiLine;

                        c.Prefix = res.Prefix;
                        c.Suffix = res.Suffix;
                        c.Backcolor = res.Backcolor;
                        c.Textcolor = res.Textcolor;
                        c.TableFont = res.ColumnFont;

                        // The layer's hyperlink column changes only when the user touched that
                        // option and switched it on.
                        if (res.HyperLinkTouched && res.HyperLink)
                        {
                            c.Layer.HyperLinkColumn = c;
                        }

                        // The formula is set before the calculation mode, so the mode switches to
                        // User with its formula already in place.
                        if (res.CalculationMode == ColumnCalculationMode.User)
                        {
                            c.FormulaString = res.Formula;
                        }

                        c.CalculationMode = res.CalculationMode;
                        c.DisplayStyle = res.DisplayStyle;
                        c.NegativeBarColor = res.NegativeBarColor;
                        c.PositiveBarColor = res.PositiveBarColor;
                        c.Indexed = res.Indexed;
                        c.IsLocked = res.IsLocked;

                        // Any link mode other than Standard links the new column to a source
                        // column; a source layer not open locally is loaded for the link and
                        // closed again right after.
                        if (res.LinkColumnCalculationMode != ColumnCalculationMode.Standard)
                        {
                            Layer linkSourceLayer = res.LinkSourceLayer;
                            bool m_loadedTemporary = false;
                            if (!linkSourceLayer.IsLocalOpen)
                            {
                                m_loadedTemporary = true;
                                linkSourceLayer.Project.LoadResource(linkSourceLayer);
                            }

                            Column linkSource = linkSourceLayer.Columns[res.LinkSourceColumnKey];
                            // CumulativeUpwards works without a source column key, so a missing
                            // key falls back to the first column of the source layer.
                            if (linkSource == null
                                && res.LinkColumnCalculationMode == ColumnCalculationMode.CumulativeUpwards)
                            {
                                // special case: ObjectId is used in "CumulativeUpwards", so don't expect any columnKey!
                                linkSource = linkSourceLayer.Columns[0];
                            }

                            LinkColumn(res, c, linkSource);

                            if (m_loadedTemporary)
                            {
                                linkSourceLayer.Project.CloseResource(linkSourceLayer);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _layer.RollbackTransaction();
                    GuiTools.HandleUnexpectedException(this, ex);
                }
                finally
                {
                    _layer.CommitTransaction();
                }
                RestoreTopLeftCell();
            }
            if (GetNewColumn != null)
            {
                GetNewColumn.Dispose();
            }
        }

        /// <summary>
        /// A ColumnValues link uses a relation between the chosen match columns of both layers. Every
        /// other type uses a layer-to-layer relation of that type.
        /// </summary>
        void LinkColumn(ColumnPropertiesDialogResult result, Column targetColumn, Column sourceColumn)
        {
            // Only RelationType.N2MLocked takes the column-relation path between the match column
            // of this layer (LinkMatchColToKey) and that of the source layer
            // (LinkMatchColFromKey); every other value of LinkRelationType gets or creates a layer
            // relation of that type from the source layer to this layer.
            Relation runningN2Mrelation = null;

            bool relationWasLoaded;
            if (result.LinkRelationType == RelationType.N2MLocked)
            {
                // relation between the matching columns of both layers
                Column linkBridgeLayerN2MTargetColumn = result.LinkSourceLayer.Columns[result.LinkMatchColFromKey];
                runningN2Mrelation = _layer.Project.GetOrCreateColumnRelation(_layer.Columns[result.LinkMatchColToKey], sourceColumn.Layer.Columns[result.LinkMatchColFromKey], false, out relationWasLoaded);
            }
            else
            {
                // relation between the layers
                runningN2Mrelation = _layer.Project.GetOrCreateRelation(result.LinkSourceLayer, _layer, out relationWasLoaded, result.LinkRelationType);
            }
            // The relation, source column, calculation mode and pivot formula go to the target
            // column, which performs the link.
            targetColumn.LinkToSourceColumn(runningN2Mrelation, sourceColumn, result.LinkColumnCalculationMode, result.LinkPivotFormula);

        }


        /// <summary>
        /// Deletes the given columns in one layer call, then clears the selection because selected
        /// column indices would no longer match the remaining columns. An empty array deletes
        /// nothing but still clears the selection and restores the view.
        /// </summary>
        public void DeleteColumns(Column[] columns)
        {
            SaveTopLeftCell();

            if (columns.Length != 0)
            {
                _layer.DeleteColumns(columns);
            }
            ClearAllSelections();
            RestoreTopLeftCell();
        }

        /// <summary>
        /// Renames a column through a dialog; null is ignored and Cancel leaves the name as it was.
        /// </summary>
        public void SetColumnTitle(Column column)
        {
            if (column != null)
            {
                frmGetColumnTitle gct = new frmGetColumnTitle();
                gct.Title = column.Name;
                gct.StartPosition = FormStartPosition.CenterScreen;
                if (gct.ShowDialog(this.ParentForm) == DialogResult.OK)
                {
                    column.Name = gct.Title;
                }
                gct.Dispose();
            }
        }

        /// <summary>
        /// Shows a checklist of all layer columns and writes each checkbox back to IsVisible in one
        /// transaction; checkbox i belongs to column i because the dialog received the columns in
        /// layer order.
        /// </summary>
        public void ShowHideColumns()
        {
            frmShowHideColumns frm = new frmShowHideColumns();
            frm.Init(_layer.Columns.ToArray());

            frm.StartPosition = FormStartPosition.CenterParent;
            if (frm.ShowDialog(this.ParentForm) == DialogResult.OK)
            {
                _layer.StartTransaction("TA_Column_ShowHide");
                try
                {
                    // update columns
                    for (int i = 0; i < _layer.Columns.Count; i++)
                    {
                        _layer.Columns[i].IsVisible = frm.IsColumnChecked(i);
                    }
                }
                catch (Exception ex)
                {
                    _layer.RollbackTransaction();
                    GuiTools.HandleUnexpectedException(this, ex);
                }
                finally
                {
                    _layer.CommitTransaction();
                }

            }
            frm.Dispose();
        }

        /// <summary>
        /// Sorts the objects ascending by one column; -1, meaning no column, is ignored.
        /// </summary>
        public void SortTableUp(int columnIndex)
        {
            if (columnIndex != -1)
            {
                Column[] columns = new Column[] { _layer.Columns[columnIndex] };
                _layer.SortTable(columns, ColumnSortMode.Ascending);
            }
        }

        /// <summary>
        /// Sorts the objects descending by one column; -1 is ignored.
        /// </summary>
        public void SortTableDown(int columnIndex)
        {
            if (columnIndex != -1)
            {
                Column[] columns = new Column[] { _layer.Columns[columnIndex] };
                _layer.SortTable(columns, ColumnSortMode.Descending);
            }
        }

        /// <summary>
        /// Lets the user pick several sort columns with one direction each; the sort runs only when
        /// the dialog is confirmed.
        /// </summary>
        public void SortTableWithMultipleColumns()
        {
            Column[] columns;
            ColumnSortMode[] sortModes;
            bool validColumnsInUse;
            if (Dialogs.PickColumnSortParams(this.ParentForm, _layer.Columns.ToArray(), out columns,
                out sortModes, out validColumnsInUse))
            {
                _layer.SortTable(columns, sortModes, validColumnsInUse);
            }
        }

        /// <summary>
        /// Runs the layer's duplicate search on the given columns, naming one result column per
        /// source column from the DuplicateColumnName text with that column's name and making each
        /// name unique. Null or empty input does nothing, a cancelled transaction ends quietly, and
        /// any other error is reported.
        /// </summary>
        public void FindDuplicates(Column[] columns)
        {
            try
            {
                if (columns == null) return;
                if (columns.Length == 0) return;

                try
                {
                    // create new title for result columns
                    string[] newColumnNames = new string[columns.Length];
                    for (int i = 0; i < columns.Length; i++)
                    {
                        newColumnNames[i] = Layer.GetUniqueColumnName(GuiManager.StringTable.Get("DuplicateColumnName", columns[i].Name));
                    }

                    _layer.FindDuplicates(columns, newColumnNames);
                }
                catch (TransactionCancelledException)
                {
                }
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }



        /// <summary>
        /// Opens the count-columns dialog preset with the first given column, or with no column
        /// when the array is empty.
        /// </summary>
        internal void CreateCountCols(Column[] column)
        {
            using (frmCreateCountColumns dlg = new frmCreateCountColumns())
            {
                dlg.Initialize(Layer, column.Length > 0 ? column[0] : null);
                dlg.ShowDialog(this.ParentForm);
            }
        }

        /// <summary>
        /// Opens the column format dialog for the given columns, for the selected whole columns
        /// when null is passed, or for the column of the active cell when nothing is selected; only
        /// a confirmed dialog changes anything, through ApplyColumnProperties.
        /// </summary>
        public void ApplyProperties(Column[] columns)
        {
            if (columns == null)
            {
                columns = GetSelectedColumns();
            }

            ColumnPropertiesDialogResult dialogResult;
            if (columns.Length != 0)
            {
                if (Dialogs.PickColumnFormat(this.ParentForm, columns, _layer.IsBaseLayer, out dialogResult))
                {
                    ApplyColumnProperties(dialogResult, columns);
                }
            }
            else
            {
                // activeRowIndex receives the active column index, which is checked against the
                // layer's column count before use.
                int activeRowIndex = _grid1.ActiveSheet.ActiveColumnIndex;
                if (activeRowIndex >= 0 && activeRowIndex < _layer.Columns.Count)
                {
                    columns = new Column[] { _layer.Columns[activeRowIndex] };
                    if (Dialogs.PickColumnFormat(this.ParentForm, columns, _layer.IsBaseLayer, out dialogResult))
                    {
                        ApplyColumnProperties(dialogResult, columns);
                    }
                }
            }
        }

        /// <summary>
        /// Edits the whole column list in one dialog. The ID column key, and for base layers the
        /// owner column key too, are passed as locked keys. A confirmed result deletes removed
        /// columns, then inserts new ones and updates the rest, and finally puts the columns into
        /// the dialog's order, all within one transaction.
        /// </summary>
        public void ChangeTableStructure()
        {
            string[] lockedColumnKeys = null;

            if (_layer.IsBaseLayer)
            {
                lockedColumnKeys = new string[2];
                lockedColumnKeys[0] = _layer.IdColumn.Key;
                lockedColumnKeys[1] = _layer.OwnerColumn.Key;
            }
            else
            {
                lockedColumnKeys = new string[1];
                lockedColumnKeys[0] = _layer.IdColumn.Key;
            }

            LayerColumnDescription[] existingColumns = GuiTools.CreateLayerColumnDescription(_layer.Columns.ToArray());

            frmTableStructure frm = new frmTableStructure();
            frm.Init(existingColumns, lockedColumnKeys, _layer.IsBaseLayer);
            frm.StartPosition = FormStartPosition.CenterParent;
            if (frm.ShowDialog(this.ParentForm) == DialogResult.OK)
            {
                _layer.StartTransaction("TA_Layer_ChangeStructure");
                try
                {
                    // first delete removed columns
                    if (frm.DeletedColumnKeys.Length != 0)
                    {
                        // Removed columns are deleted before positions are assigned below, so the
                        // indices used there count only remaining columns.
                        Column[] tmpColumns = new Column[frm.DeletedColumnKeys.Length];
                        for (int i = 0; i < frm.DeletedColumnKeys.Length; i++)
                        {
                            tmpColumns[i] = _layer.Columns[frm.DeletedColumnKeys[i]];
                        }
                        _layer.DeleteColumns(tmpColumns);
                    }

                    // then add/update columns
                    LayerColumnDescription[] result = (LayerColumnDescription[])frm.GetResult();
                    for (int i = 0; i < result.Length; i++)
                    {
                        Column column = null;

                        // A description without a column is new and is inserted with length 50
                        // before its properties are copied; otherwise the existing column is
                        // updated.
                        if (result[i].Column == null)
                        {
                            // new column, insert at the end
                            column = _layer.InsertColumn(result[i].Name, result[i].Type, -1, 50);
                        }
                        else
                        {
                            // update existing column
                            column = result[i].Column;
                        }

                        if (column != null)
                        {
                            column.Name = result[i].Name;

                            // Multi-line applies to text columns, separators and display style to
                            // numeric columns, decimal places only to floating-point columns.
                            if (column.Type == LayerColumnType.Text)
                            {
                                column.MultiLine = result[i].MultiLine;
                            }

                            if (column.IsNumeric)
                            {
                                column.ShowSeparator = result[i].ShowSeparator;
                                column.DisplayStyle = result[i].DisplayStyle;

                                if (column.Type == LayerColumnType.FloatingPoint)
                                {
                                    column.DecimalPlaces = result[i].DecimalPlaces;
                                }
                            }
                            column.Textcolor = result[i].Textcolor;
                            column.Backcolor = result[i].Backcolor;
                            column.TableFont = result[i].TableFont;

                            // Moving each column to its dialog index i, in increasing order,
                            // leaves the layer's columns in the order the dialog shows.
                            _layer.SetColumnPosition(column, i);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _layer.RollbackTransaction();
                    GuiTools.HandleUnexpectedException(this, ex);
                }
                finally
                {
                    _layer.CommitTransaction();
                }
            }
            frm.Dispose();
        }

        /// <summary>
        /// Fits each given column's grid width to its longest value or label, inside one
        /// display-width transaction.
        /// </summary>
        public void AdjustColumnWidth(Column[] columns)
        {
            _layer.StartTransaction("TA_Column_ChangeDisplayWidth");
            try
            {
                for (int i = 0; i < columns.Length; i++)
                {
                    OptimizeColumnWidth(columns[i].Index);
                }
            }
            catch (Exception ex)
            {
                _layer.RollbackTransaction();
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Rebuilds the grid from the layer while keeping the top row where it still exists.
        /// </summary>
        public void RefreshAll()
        {
            ReInitialize();
        }

        /// <summary>
        /// Nullable and type changes both need a new cell type, so the column is configured again
        /// and its loaded values are rewritten.
        /// </summary>
        private void RefreshNullableChanged(Column column)
        {
            InitColumn(column.Index);
            LayerColumnToGrid(column.Index);
        }

        private void RefreshTypeChanged(Column column)
        {
            InitColumn(column.Index);
            LayerColumnToGrid(column.Index);
        }

        #endregion

        #region Properties

        public bool ContextMenuLocked
        {
            get { return _ContextMenuLocked; }
            set
            {
                _ContextMenuLocked = value;
            }
        }

        /// <summary>
        /// Set at the end of handle_MyFpSpread_EditModeOn once editing is allowed, cleared in
        /// handle_MyFpSpread_EditModeOff.
        /// </summary>
        bool _IsInEditMode;
        public bool IsInEditMode
        {
            get { return _IsInEditMode; }
        }

        /// <summary>
        /// Layer columns that are wholly selected, each listed once in selection order; grid column
        /// index j is taken as layer column index j.
        /// </summary>
        public Column[] GetSelectedColumns()
        {
            ArrayList columns = new ArrayList();

            for (int i = 0; i < _grid1.ActiveSheet.SelectionCount; i++)
            {
                CellRange range = _grid1.ActiveSheet.GetSelection(i);
                if (range.Row == -1 && range.Column != -1)
                {
                    // whole columns
                    for (int j = range.Column; j < range.Column + range.ColumnCount; j++)
                    {
                        if (!columns.Contains(_layer.Columns[j]))
                        {
                            columns.Add(_layer.Columns[j]);
                        }
                    }
                } // columns selected
            } // each selection
            return (Column[])columns.ToArray(typeof(Column));
        }

        /// <summary>
        /// Layer columns touched by any selection with a column part, cell ranges included;
        /// whole-row selections (Column -1) are skipped and one column can appear several times.
        /// </summary>
        public Column[] GetColumnsInSelection()
        {
            ArrayList columns = new ArrayList();

            for (int i = 0; i < _grid1.ActiveSheet.SelectionCount; i++)
            {
                CellRange range = _grid1.ActiveSheet.GetSelection(i);
                if (range.Column != -1)
                {
                    for (int j = range.Column; j < range.Column + range.ColumnCount; ++j)
                    {
                        columns.Add(_layer.Columns[j]);
                    }
                }
            }

            return (Column[])columns.ToArray(typeof(Column));
        }

        /// <summary>
        /// True for a grid column index inside the sheet; -1 is never valid.
        /// </summary>
        public bool IsValidColumn(int ColumnIndex)
        {
            return (ColumnIndex >= 0 && ColumnIndex < _grid1.ActiveSheet.ColumnCount);
        }

        public bool MultipleCellsSelected
        {
            get { return _SelectedRange.HasMultipleCells; }
        }

        /// <summary>
        /// Zoom is clamped to 0.1 .. 4, so 5 becomes 4 and 0 becomes 0.1.
        /// </summary>
        public float TableZoom
        {
            get
            {
                return _grid1.TableZoom;
            }
            set
            {
                _grid1.TableZoom = Math.Min(4f, Math.Max(0.1f, value));
            }
        }

        /// <summary>
        /// The sheet zoom factor uses the same 0.1 .. 4 clamp.
        /// </summary>
        public float ZoomFactor
        {
            get
            {
                return _grid1Sheet1.ZoomFactor;
            }
            set
            {
                _grid1Sheet1.ZoomFactor = Math.Min(4f, Math.Max(0.1f, value));
            }
        }

        #endregion

        #region D&D

        /// <summary>
        /// Subscribes to layout, scrollbar and grid events and enables file drops.
        /// ColumnWidthChanged gets two handlers: one fits the scrollbars again, the other stores
        /// the new width in the layer.
        /// </summary>
        private void InitListeners()
        {
            this.Layout += new LayoutEventHandler(handle_Layout);

            _vScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(handle_VScrollbar_Scroll);
            _grid1.ColumnWidthChanged += new FarPoint.Win.Spread.ColumnWidthChangedEventHandler(handle_MyFpSpread_ColumnWidthChange);
            _grid1.RowHeightChanged += new RowHeightChangedEventHandler(handle_MyFpSpread_RowHeightChange);
            _grid1.KeyDown += new KeyEventHandler(handle_MyFpSpread_KeyDown);
            _grid1.MouseWheeled += new MyFpSpread.MouseWheelHandler(handle_MyFpSpread_MouseWheeled);
            _grid1.SelectionChanging += new SelectionChangingEventHandler(handle_MyFpSpread_SelectionChanging);
            _grid1.TopChange += new TopChangeEventHandler(handle_MyFpSpread_TopChange);
            _grid1.CellClicked += new CellClickEventHandler(handle_MyFpSpread_CellClicked);
            _grid1.ColumnDoubleClicked += new MyFpSpread.RowColumnDoubleClickedHandler(handle_MyFpSpread_ColumnDoubleClicked);
            _grid1.DialogKeyDown += new MyFpSpread.DialogKeyDownHandler(handle_MyFpSpread_DialogKeyDown);
            _grid1.Change += new ChangeEventHandler(handle_MyFpSpread_Change);
            _grid1.ColumnWidthChanged += new FarPoint.Win.Spread.ColumnWidthChangedEventHandler(handle_MyFpSpread_ColumnWidthChanged);
            _grid1.EditModeOn += new EventHandler(handle_MyFpSpread_EditModeOn);
            _grid1.EditModeOff += new EventHandler(handle_MyFpSpread_EditModeOff);
            _grid1Sheet1.PropertyChanged += new SheetViewPropertyChangeEventHandler(handle_MyFpSpread_Sheet1_PropertyChanged);
            _grid1.ColumnsSelected += new MyFpSpread.SelectionHandler(handle_MyFpSpread_ColumnsSelected);
            _grid1.ColumnSelecting += new MyFpSpread.SelectionHandler(handle_MyFpSpread_ColumnSelecting);

            _grid1.AfterColumnsSelecting+=new MyFpSpread.SelectionHandler(handle_MyFpSpread_AfterColumnsSelecting);

            _grid1.RowColumnHeaderClicked += new MyFpSpread.DefaultClickHandler(handle_MyFpSpread_RowColumnHeaderClicked);

            _grid1.RowsSelected += new MyFpSpread.SelectionHandler(handle_MyFpSpread_RowsSelected);
            _grid1.RowSelecting += new MyFpSpread.SelectionHandler(handle_MyFpSpread_RowSelecting);

            _grid1.AfterRowsSelecting +=new MyFpSpread.SelectionHandler(handle_MyFpSpread_AfterRowsSelecting);


            _grid1.QuerySelectionScroll += new MyFpSpread.SelectionScrollHandler(handle_MyFpSpread_QuerySelectionScroll);
            _grid1.ClipboardCopy += new EventHandler(handle_MyFpSpread_ClipboardCopy);
            _grid1.ClipboardPaste += new EventHandler(handle_MyFpSpread_ClipboardPaste);
            _grid1.TableZoomChanged += new MyFpSpread.TableZoomChangedHandler(handle_MyFpSpread_TableZoomChanged);

            _grid1.DragDrop += new DragEventHandler(handle_MyFpSpread_DragDrop);
            _grid1.DragEnter += new DragEventHandler(Handle_MyFpSpread_DragEnter);

            // Files may be dropped on the grid; drag-fill of cells is switched off.
            _grid1.AllowDrop = true;
            _grid1.AllowDragFill = false;
            _grid1.AllowDragDrop = true;
        }

        /// <summary>
        /// Accepts a drag only when it carries files that GuiTools reports as importable; the
        /// effect stays None otherwise, also when reading the drag data throws.
        /// </summary>
        private void Handle_MyFpSpread_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;

            try
            {

                string tmpDir;
                string[] droppedFiles = Tools.GetDroppedFiles(e.Data, out tmpDir);
                if (droppedFiles == null || droppedFiles.Length == 0)
                {
                    return;
                }

                ArrayList filenames = new ArrayList(droppedFiles);
                string reason;
                if (GuiTools.CanDragDropImportAny(filenames, out reason))
                {
                    e.Effect = DragDropEffects.Copy;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Imports dropped files as a visible import; drops without files do nothing.
        /// </summary>
        private void handle_MyFpSpread_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string tmpDir;
                string[] fileNames = Tools.GetDroppedFiles(e.Data, out tmpDir);
                if (fileNames == null || fileNames.Length == 0)
                {
                    return;
                }
                ArrayList filenames = new ArrayList(fileNames);

                bool cancelled = false;
                GuiManager.Instance.TryImportDataFiles(filenames, Import.ImportUserAction.VisibleImport, out cancelled);
            }
        }

        #endregion

        /// <summary>
        /// Forwards zoom changes together with this control's layer.
        /// </summary>
        private void handle_MyFpSpread_TableZoomChanged(float zoom)
        {
            GuiComponentAccessor.Instance.TableZoomChanged(Layer, zoom);
        }


        /// <summary>
        /// The application raises these events for every layer, so each handler compares the layer
        /// key with _layer.Key before acting.
        /// </summary>
        private void attachLayerListeners()
        {
            _layer.Application.LayerDataChanged += new LayerDataChangedHandler(handle_Application_LayerDataChanged);
            _layer.Application.LayerContentChanged += new LayerContentChangedHandler(handle_Application_LayerContentChanged);
            _layer.Application.LayerSelectionChanged += new LayerSelectionChangedHandler(handle_Application_LayerSelectionChanged);
            _layer.Application.LayerDistrictingLockChanged += new LayerDistrictingLockChangedHandler(handle_Application_LayerDistrictingLockChanged);
            _layer.Application.BeforeLayerColumnsChange += new ColumnsChangeHandler(handle_Application_BeforeLayerColumnsChange);
            _layer.Application.AfterLayerColumnsChange += new ColumnsChangeHandler(handle_Application_AfterLayerColumnsChange);
            _layer.Application.ColumnChanged += new ColumnChangedHandler(handle_Application_ColumnChanged);
        }

        /// <summary>
        /// Unsubscribing with new delegate instances works because .NET matches delegates by target
        /// object and method.
        /// </summary>
        private void detachLayerListeners()
        {
            _layer.Application.LayerDataChanged -= new LayerDataChangedHandler(handle_Application_LayerDataChanged);
            _layer.Application.LayerContentChanged -= new LayerContentChangedHandler(handle_Application_LayerContentChanged);
            _layer.Application.LayerSelectionChanged -= new LayerSelectionChangedHandler(handle_Application_LayerSelectionChanged);
            _layer.Application.LayerDistrictingLockChanged -= new LayerDistrictingLockChangedHandler(handle_Application_LayerDistrictingLockChanged);
            _layer.Application.BeforeLayerColumnsChange -= new ColumnsChangeHandler(handle_Application_BeforeLayerColumnsChange);
            _layer.Application.AfterLayerColumnsChange -= new ColumnsChangeHandler(handle_Application_AfterLayerColumnsChange);
            _layer.Application.ColumnChanged -= new ColumnChangedHandler(handle_Application_ColumnChanged);
        }


        #region event handlers

        /// <summary>
        /// The grid's own clipboard shortcuts are routed to the layer-aware copy and paste.
        /// </summary>
        private void handle_MyFpSpread_ClipboardCopy(object sender, EventArgs e)
        {
            this.ClipboardCopy();
        }

        private void handle_MyFpSpread_ClipboardPaste(object sender, EventArgs e)
        {
            this.ClipboardPaste();
        }

        /// <summary>
        /// Called while a drag selection reaches the grid edge: scrolls sideways by 1, 2 or 3
        /// columns or vertically by 1, 10 or 40 rows depending on the delta, and extends the drag
        /// over every column or row scrolled past by calling the selecting handlers for each.
        /// </summary>
        protected virtual void handle_MyFpSpread_QuerySelectionScroll(MyFpSpread.ScrollDirectionType st, MyFpSpread.ScrollDelta sd)
        {
            int delta = 0;
            if (st == MyFpSpread.ScrollDirectionType.Left || st == MyFpSpread.ScrollDirectionType.Right)
            {
                int newLeftCol = 0;
                switch (sd)
                {
                    case MyFpSpread.ScrollDelta.Small:
                        delta = 1;
                        break;
                    case MyFpSpread.ScrollDelta.Medium:
                        delta = 2;
                        break;
                    case MyFpSpread.ScrollDelta.Large:
                        delta = 3;
                        break;
                }

                if (st == MyFpSpread.ScrollDirectionType.Left)
                {
                    // Left: the new left column is never below 0, and the loop feeds each column
                    // from just left of the drag column down to the new left edge. Left column 5,
                    // delta 2 and drag column 5 give left column 3 and columns 4 and 3 in turn.
                    newLeftCol = (_grid1.GetViewportLeftColumn(0) - delta > 0) ? _grid1.GetViewportLeftColumn(0) - delta : 0;
                    _grid1.SetViewportLeftColumn(0, newLeftCol);

                    int startCol = Math.Max(0, _ColumnSelection_SelectingCol - 1);
                    for (int col = startCol; col >= newLeftCol; col--)
                    {
                        handle_MyFpSpread_ColumnSelecting(col, null);
                    }
                }
                else if (st == MyFpSpread.ScrollDirectionType.Right)
                {
                    // Right: moves by delta while the right edge stays inside the sheet, otherwise
                    // makes the current right column the left one; up to delta columns after the
                    // drag column, capped at the last column, join the selection.
                    if (_grid1.GetViewportRightColumn(0) + delta < _grid1.ActiveSheet.Columns.Count)
                    {
                        newLeftCol = _grid1.GetViewportLeftColumn(0) + delta;
                    }
                    else
                    {
                        newLeftCol = _grid1.GetViewportRightColumn(0);
                    }
                    _grid1.SetViewportLeftColumn(0, newLeftCol);

                    int nextCol = Math.Min(_ColumnSelection_SelectingCol + 1, _grid1.ActiveSheet.Columns.Count - 1);
                    int lastCol = Math.Min(_ColumnSelection_SelectingCol + delta, _grid1.ActiveSheet.Columns.Count - 1);
                    for (int col = nextCol; col <= lastCol; col++)
                    {
                        handle_MyFpSpread_ColumnSelecting(col, null);
                    }
                }
            }

            if (st == MyFpSpread.ScrollDirectionType.Up || st == MyFpSpread.ScrollDirectionType.Down)
            {
                int newTopRow = 0;
                // Rows are counted in virtual rows so the drag can run past the loaded window;
                // SetTopRow reloads when needed.
                int topRow = VirtualRowFromGridRow(_grid1.GetViewportTopRow(0));
                switch (sd)
                {
                    case MyFpSpread.ScrollDelta.Small:
                        delta = 1;
                        break;
                    case MyFpSpread.ScrollDelta.Medium:
                        delta = 10;
                        break;
                    case MyFpSpread.ScrollDelta.Large:
                        delta = 40;
                        break;
                }

                if (st == MyFpSpread.ScrollDirectionType.Up)
                {
                    // Up: at most delta rows above the drag row, never below 0, are passed as grid
                    // rows to the row-selecting handler, which converts them back to virtual rows.
                    newTopRow = (topRow - delta > 0) ? topRow - delta : 0;
                    SetTopRow(newTopRow);

                    int lastRow = _RowSelection_SelectingRow - delta;
                    for (int row = _RowSelection_SelectingRow - 1; row >= lastRow && row >= 0; row--)
                    {
                        handle_MyFpSpread_RowSelecting(GridRowFromVirtualRow(row), null);
                    }
                }
                else if (st == MyFpSpread.ScrollDirectionType.Down)
                {
                    // Down: the requested top may equal _VirtualRowCount, which SetTopRow clamps
                    // to the last row; the rows that follow go straight to the virtual-row handler
                    // and stop at the last row.
                    newTopRow = (topRow + delta < _VirtualRowCount) ? topRow + delta : _VirtualRowCount;
                    SetTopRow(newTopRow);

                    int lastRow = _RowSelection_SelectingRow + delta;
                    for (int row = _RowSelection_SelectingRow + 1; row <= lastRow && row < _VirtualRowCount; row++)
                    {
                        handle_MyFpSpread_vRowSelecting(row, null);
                    }
                }
            }
        }

        /// <summary>
        /// Ends a row-header drag: the grid highlight is cleared and RowHeadersSelected turns the
        /// dragged range into layer object selection, which the LayerSelectionChanged handler then
        /// paints.
        /// </summary>
        protected virtual void handle_MyFpSpread_AfterRowsSelecting(int RowOrColumn, MouseEventArgs e)
        {
            _RowSelection_SelectingRow = -1;
            _grid1.ActiveSheet.ClearSelection();
            RowHeadersSelected();
        }

        /// <summary>
        /// Converts the grid row the grid reports into a virtual row before extending the drag.
        /// </summary>
        protected virtual void handle_MyFpSpread_RowSelecting(int RowOrColumn, MouseEventArgs e)
        {
            int virtualRow = VirtualRowFromGridRow(RowOrColumn);
            handle_MyFpSpread_vRowSelecting(virtualRow, e);
        }

        /// <summary>
        /// Extends a row-header drag from the anchor row to vRowOrColumn; nothing happens without
        /// an anchor or when the row is unchanged. Anchor 10 and row 7 give rows 7..10 (count 4);
        /// anchor 10 and row 14 give 10..14. Only the loaded part is highlighted, one full-row
        /// selection per grid row, and the range's moving end is shifted by the offset from its
        /// previous variable row.
        /// </summary>
        protected virtual void handle_MyFpSpread_vRowSelecting(int vRowOrColumn, MouseEventArgs e)
        {
            if (_RowSelection_StartRow == -1 || vRowOrColumn == _RowSelection_SelectingRow) return;

            int rowCount = 0;
            int firstRow = -1;
            if (vRowOrColumn <= _RowSelection_StartRow)
            {
                rowCount = _RowSelection_StartRow - vRowOrColumn + 1;
                firstRow = vRowOrColumn;
            }
            else
            {
                rowCount = vRowOrColumn - _RowSelection_StartRow + 1;
                firstRow = _RowSelection_StartRow;
            }
            _RowSelection_SelectingRow = vRowOrColumn;

            int gridRow0;
            int gridRow1;
            GridRangeFromVirtualRange(firstRow, firstRow + rowCount - 1, out gridRow0, out gridRow1);

            _grid1.ActiveSheet.ClearSelection();
            for (int i = gridRow0; i <= gridRow1; i++)
            {
                _grid1.ActiveSheet.AddSelection(i, -1, 1, 0);
            }
            _SelectedRange.PutRows(vRowOrColumn - _SelectedRange.VariableRow);
        }

        /// <summary>
        /// Starts a row-header selection on a left click: the clicked row becomes the anchor and
        /// the active row, the grid highlights that whole row, and the selection range starts there
        /// and spans all columns. Right clicks return before anything changes.
        /// </summary>
        protected virtual void handle_MyFpSpread_RowsSelected(int RowOrColumn, MouseEventArgs e)
        {
            int virtualRow = VirtualRowFromGridRow(RowOrColumn);
            if (e.Button == MouseButtons.Right) return;

            _SelectedRange.Clear();
            _grid1.ActiveSheet.ClearSelection();
            if (_grid1.ActiveSheet.ColumnCount > 0)
            {
                SetActiveCell(virtualRow, 0);
            }
            _RowSelection_StartRow = virtualRow;
            _grid1.ActiveSheet.AddSelection(RowOrColumn, -1, 1, 0);
            _SelectedRange.Initialize(virtualRow, 0, _VirtualRowCount, _grid1.ActiveSheet.ColumnCount);
            _SelectedRange.PutCols(_grid1.ActiveSheet.ColumnCount);
        }

        /// <summary>
        /// A right click in the corner header shows the context menu with no column; a left click
        /// toggles selection of all objects.
        /// </summary>
        protected virtual void handle_MyFpSpread_RowColumnHeaderClicked(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                PopupContextMenu(-1, -1, true, true);
                return;
            }
            RowColumnHeaderClicked();
        }

        /// <summary>
        /// Ends a column-header drag; the anchor column stays for later Shift clicks.
        /// </summary>
        protected virtual void handle_MyFpSpread_AfterColumnsSelecting(int column, MouseEventArgs e)
        {
            _ColumnSelection_SelectingCol = -1;
        }

        /// <summary>
        /// Extends a column-header drag from the anchor to column: Ctrl keeps earlier selections,
        /// otherwise the selection is rebuilt. Hidden columns are skipped so they are never
        /// selected. Anchor 2 and column 5 select columns 2..5.
        /// </summary>
        protected virtual void handle_MyFpSpread_ColumnSelecting(int column, MouseEventArgs e)
        {
            if (_ColumnSelection_StartCol == -1 || column == _ColumnSelection_SelectingCol) return;

            if (!Tools.IsControlKeyDown())
            {
                _grid1.ActiveSheet.ClearSelection();
            }

            int colCount = 0;
            int firstCol = -1;
            if (column <= _ColumnSelection_StartCol)
            {
                colCount = _ColumnSelection_StartCol - column + 1;
                firstCol = column;
            }
            else
            {
                colCount = column - _ColumnSelection_StartCol + 1;
                firstCol = _ColumnSelection_StartCol;
            }
            _ColumnSelection_SelectingCol = column;

            for (int i = firstCol; i < firstCol + colCount; i++)
            {
                if (_grid1.ActiveSheet.Columns[i].Visible)
                {
                    _grid1.ActiveSheet.AddSelection(-1, i, 0, 1);
                }
            }
            selectionStatistics_update();
        }

        /// <summary>
        /// Handles a click on a column header: without Ctrl the old selection is dropped; when rows
        /// exist the column's first row becomes the active cell; with Shift the columns from the
        /// anchor column, or from the active column when no anchor is set, to the clicked one are
        /// selected, otherwise only the clicked column, which becomes the new anchor. A right click
        /// then opens the context menu for that column.
        /// </summary>
        protected virtual void handle_MyFpSpread_ColumnsSelected(int column, MouseEventArgs e)
        {
            if (!Tools.IsControlKeyDown())
            {
                _SelectedRange.Clear();
                _grid1.ActiveSheet.ClearSelection();
            }

            if (_grid1.ActiveSheet.RowCount > 0)
            {
                ActivateCell(0, column);
            }

            int colCount = 0;
            int firstCol = -1;
            if (Tools.IsShiftKeyDown())
            {
                if (_ColumnSelection_StartCol != -1)
                {
                    if (column <= _ColumnSelection_StartCol)
                    {
                        colCount = _ColumnSelection_StartCol - column + 1;
                        firstCol = column;
                    }
                    else
                    {
                        colCount = column - _ColumnSelection_StartCol + 1;
                        firstCol = _ColumnSelection_StartCol;
                    }
                }
                else if (_ActiveCol != -1)
                {
                    if (column <= _ActiveCol)
                    {
                        colCount = _ActiveCol - column + 1;
                        firstCol = column;
                    }
                    else
                    {
                        colCount = column - _ActiveCol + 1;
                        firstCol = _ActiveCol;
                    }
                }
            }
            else
            {
                colCount = 1;
                firstCol = column;
                _ColumnSelection_StartCol = column;
            }

            for (int i = firstCol; i < firstCol + colCount; i++)
            {
                if (_grid1.ActiveSheet.Columns[i].Visible)
                {
                    _grid1.ActiveSheet.AddSelection(-1, i, 0, 1);
                }
            }
            selectionStatistics_update();

            if (e.Button == MouseButtons.Right)
            {
                PopupContextMenu(-1, column, false, true);
                return;
            }
        }

        #endregion

        #region DataLayer Events

        /// <summary>
        /// Opens a batch for this layer: column changes are collected until AfterLayerColumnsChange
        /// applies them.
        /// </summary>
        protected virtual void handle_Application_BeforeLayerColumnsChange(Layer layer)
        {
            if (_layer == null || this.IsDisposed || layer.Key != _layer.Key)
            {
                return;
            }

            _ChangedColumns = new ArrayList();
            _ChangesOfChangedColumns = new ArrayList();
        }

        protected virtual void handle_Application_AfterLayerColumnsChange(Layer layer)
        {
            if (_layer == null || this.IsDisposed || layer.Key != _layer.Key)
            {
                return;
            }

            // Replays the collected changes with grid layout suspended and redraws once at the
            // end. Columns are found again by their collected key; each kind of change runs only
            // its matching refresh, and font and colour changes also repaint selection highlights,
            // which override cell colours.
            if (_ChangedColumns != null && _ChangesOfChangedColumns != null)
            {
                _grid1.SuspendLayout();
                for (int subject = 0; subject < _ChangedColumns.Count; subject++)
                {
                    string colKey = (string)_ChangedColumns[subject];
                    Column column = _layer.Columns[colKey];
                    foreach (ColumnChangeEventInfo info in (ColumnChangeEventInfo[])_ChangesOfChangedColumns[subject])
                    {
                        switch (info)
                        {
                            case ColumnChangeEventInfo.Width:
                                RefreshColumnWidth(column);
                                break;

                            case ColumnChangeEventInfo.Name:
                                RefreshColumnName(column);
                                break;

                            case ColumnChangeEventInfo.Visible:
                                RefreshColumnVisible(column);
                                break;

                            case ColumnChangeEventInfo.Locked:
                                RefreshColumnLock(column);
                                break;

                            case ColumnChangeEventInfo.MultiLine:
                                RefreshColumnMultiLine(column);
                                break;

                            case ColumnChangeEventInfo.DecimalPlaces:
                                RefreshColumnDecCount(column);
                                break;

                            case ColumnChangeEventInfo.Length:
                                RefreshColumnLength(column);
                                break;

                            case ColumnChangeEventInfo.ShowSeparator:
                                RefreshColumnShowSeparator(column);
                                break;

                            case ColumnChangeEventInfo.Font:
                                RefreshColumnFont(column);
                                UpdateSelection(null);
                                break;

                            case ColumnChangeEventInfo.Textcolor:
                                RefreshColumnTextcolor(column);
                                UpdateSelection(null);
                                break;

                            case ColumnChangeEventInfo.Backcolor:
                                RefreshColumnBackcolor(column);
                                UpdateSelection(null);
                                break;

                            case ColumnChangeEventInfo.PositiveBarColor:
                                RefreshColumnBarColor(column);
                                break;

                            case ColumnChangeEventInfo.DisplayStyle:
                                RefreshColumnDisplayStyle(column);
                                break;

                            case ColumnChangeEventInfo.CalculationMode:
                                RefreshColumnCalculationMode(column);
                                break;

                            // The average follows the sum, so both are refreshed together.
                            case ColumnChangeEventInfo.AdditionChanged:
                                RefreshColumnAdditionChanged(column);
                                RefreshColumnAverageChanged(column);
                                break;

                            case ColumnChangeEventInfo.ExtremaChanged:
                                RefreshColumnExtremaChanged(column);
                                break;

                            case ColumnChangeEventInfo.Type:
                                RefreshTypeChanged(column);
                                break;

                            case ColumnChangeEventInfo.Nullable:
                                RefreshNullableChanged(column);
                                break;
                        }
                    }
                }
                _grid1.ResumeLayout();
                RedrawGrid();
            }
        }

        /// <summary>
        /// Records a change of this layer only while a batch is open. Changes arriving before the
        /// first BeforeLayerColumnsChange are dropped because the lists are still null, and those
        /// between two batches are discarded when the next batch creates new lists.
        /// </summary>
        protected virtual void handle_Application_ColumnChanged(Column column, ColumnChangeEventInfo[] changes)
        {
            if (_layer == null || this.IsDisposed)
            {
                return;
            }

            if (column.Layer.Key != _layer.Key)
            {
                return;
            }

            if (_ChangedColumns != null && _ChangesOfChangedColumns != null)
            {
                _ChangedColumns.Add(column.Key);
                _ChangesOfChangedColumns.Add(changes);
            }
        }

        /// <summary>
        /// Bar renderers are re-checked before the layer filter, so they are reassigned even when
        /// another layer's data changed; for this layer the affected rows, or all rows for -1/-1,
        /// are rewritten where loaded.
        /// </summary>
        protected virtual void handle_Application_LayerDataChanged(Layer layer, int startRow, int endRow)
        {
            if (_layer == null || this.IsDisposed)
            {
                return;
            }
            
            CheckBarDisplayColumns();

            if(layer.Key != _layer.Key)   
            {
                return;
            }
            RefreshRegion(startRow, endRow);
        }
        /// <summary>
        /// Any content change of this layer rebuilds the grid with active-cell moves blocked,
        /// clears all selections and restores the previous blocking state; a sort-order change also
        /// adds sort entries for new columns.
        /// </summary>
        protected virtual void handle_Application_LayerContentChanged(Layer layer, LayerContentChangeEventInfo ChangeInfo)
        {
            if (_layer == null || this.IsDisposed)
            {
                return;
            }
            
            if (layer.Key == _layer.Key)
            {
                bool old_SetActiveCellEnabled = _SetActiveCellEnabled;
                _SetActiveCellEnabled = false;
                _grid1.SuspendLayout();
                RefreshAll();
                _grid1.ActiveSheet.ClearSelection();
                _SelectedRange.Clear();
                _grid1.ResumeLayout();
                _SetActiveCellEnabled = old_SetActiveCellEnabled;

                if ((ChangeInfo & LayerContentChangeEventInfo.ObjectSortOrder) != 0)
                {
                    UpdateColumnSortInfo();
                }
            }
        }

        /// <summary>
        /// Repaints the highlight of the changed object rows in the loaded window and refreshes the
        /// status bar statistics.
        /// </summary>
        protected virtual void handle_Application_LayerSelectionChanged(Layer layer, int[] Indices)
        {
            if(_layer == null || this.IsDisposed)
            {
                return;
            }

            if (layer.Key == _layer.Key)
            {
                UpdateSelection(Indices);
                selectionStatistics_update();
            }
        }

        /// <summary>
        /// Districting lock changes only touch the row header, whose width and drawing are
        /// refreshed.
        /// </summary>
        protected virtual void handle_Application_LayerDistrictingLockChanged(Layer layer, int[] Indices)
        {
            if (_layer == null || this.IsDisposed)
            {
                return;
            }

            if (layer.Key == _layer.Key)
            {
                UpdateDistrictingLocks(Indices);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Rebuilds the grid for the current layer contents: the virtual top row is remembered, the
        /// window is dropped so the next SetTopRow reloads, columns and row height are set up
        /// again, and the old top row is restored when it still exists, otherwise row 0. Errors are
        /// reported and the top-change flag is cleared again.
        /// </summary>
        private void ReInitialize()
        {
            int top = _grid1.GetViewportTopRow(0);
            int vTop = VirtualRowFromGridRow(top);

            try
            {
                _TopChangeEventDisabled = true;

                _firstVirtualRowInGrid = -1;

                Init(_layer.ObjectCount, _layer.Columns.Count);

                CreateColumnLetters();
                for (int i = 0; i < _layer.Columns.Count; i++)
                {
                    InitColumn(i);
                }
                OptimizeRowHeight();

                _TopChangeEventDisabled = false;

                if (_layer.ObjectCount > 0)
                {
                    if (vTop >= 0 && vTop < _layer.ObjectCount)
                    {
                        SetTopRow(vTop);
                    }
                    else
                    {
                        SetTopRow(0);
                    }
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex, "");
                _TopChangeEventDisabled = false;
            }
        }

        /// <summary>
        /// Sizes the grid for the given counts. SetRowCount must come first because it fixes
        /// _GridRowCount, which InitReloadBuffer uses for the buffer height; the active cell goes
        /// to (0, 0) only when both counts are positive.
        /// </summary>
        private void Init(int rows, int columns)
        {
            SetRowCount(rows);
            SetColumnCount(columns);

            InitReloadBuffer(rows, columns);

            InitScrollbars();

            InitRowHeaderRenderer();

            if (rows > 0 && columns > 0)
            {
                SetActiveCell(0, 0);
            }
        }

        /// <summary>
        /// Row header cells are drawn by a RowHeaderRenderer for the attached layer; without a
        /// layer the renderer is left as it is.
        /// </summary>
        protected virtual void InitRowHeaderRenderer()
        {
            if (_layer != null)
            {
                _grid1.ActiveSheet.RowHeader.Columns[0].Renderer = new RowHeaderRenderer(_layer, _HeaderLabelFont);
            }
        }

        /// <summary>
        /// The buffer has _GridRowCount rows whatever RowCount is, matching the grid window; 5000
        /// objects and 12 columns give a 200 by 12 buffer.
        /// </summary>
        private void InitReloadBuffer(int RowCount, int ColumnCount)
        {
            _ReloadBuffer = new object[_GridRowCount, ColumnCount];
        }

        /// <summary>
        /// Configures grid column index from the layer column with the same index: cell type and
        /// alignment by column type (only when the grid has rows), the icon header cell, the label
        /// with the column letter, width, colours, visibility, font and lock state. Bar display
        /// styles get a bar renderer unless absolute values are shown.
        /// </summary>
        protected virtual void InitColumn(int index)
        {
            if (_grid1.ActiveSheet.RowCount > 0)
            {
                int rowCount = _grid1.ActiveSheet.RowCount - 1;

                Debug.Assert(index >=0 && index < _layer.Columns.Count, "column index out of range");
                LayerColumnType ColType = _layer.Columns[index].Type;
                switch (ColType)
                {
                    case LayerColumnType.Text:
                        TextCellType StrType = new TextCellType();
                        _grid1.ActiveSheet.Columns[index].CellType = StrType;
                        _grid1.ActiveSheet.Columns[index].HorizontalAlignment = CellHorizontalAlignment.Left;

                        StrType.Multiline = _layer.Columns[index].MultiLine;
                        StrType.MaxLength = _layer.Columns[index].Length;
                        break;

                    // Integer and floating-point columns share MyNumericCellType and differ in its
                    // third argument.
                    case LayerColumnType.Integer:
                        MyNumericCellType IntType = new MyNumericCellType(
                            _layer, index, false, _layer.Columns[index].DisplayStyleShowsText);

                        _grid1.ActiveSheet.Columns[index].CellType = IntType;
                        _grid1.ActiveSheet.Columns[index].HorizontalAlignment = CellHorizontalAlignment.Right;
                        break;

                    case LayerColumnType.FloatingPoint:
                        MyNumericCellType DblType = new MyNumericCellType(
                            _layer, index, true, _layer.Columns[index].DisplayStyleShowsText);

                        _grid1.ActiveSheet.Columns[index].CellType = DblType;
                        _grid1.ActiveSheet.Columns[index].HorizontalAlignment = CellHorizontalAlignment.Right;
                        break;
                }
                _grid1.ActiveSheet.Columns[index].VerticalAlignment = CellVerticalAlignment.Center;
            }

            // Set first row of column header to icon type
            _grid1.ActiveSheet.ColumnHeader.Cells[0, index].CellType = new IconColumnHeaderCellType(_layer.Columns[index]);

            // A column named Sales at position 2 gets the label "Sales (C)" with the usual A, B, C
            // header letters.
            _grid1.ActiveSheet.Columns[index].Label = _layer.Columns[index].Name + " (" + this.ColumnLetterFromPosition(index) + ")";

            // Calc Column width by Display Width
            float ValDisplayWidth = (float)UnitConverter.MmToPixel(_layer.Columns[index].DisplayWidth / 100, GridDpi);
            // DisplayWidth is divided by 100 in integers before the conversion, so 2550 becomes 25
            // mm; a zero pixel width falls back to 20.
            _grid1.ActiveSheet.Columns[index].Width = (ValDisplayWidth == 0f) ? 20f : ValDisplayWidth;

            int y = _grid1.ActiveSheet.RowCount;
            if (_grid1.ActiveSheet.RowCount > 0)
            {
                _grid1.ActiveSheet.Cells[0, index, y - 1, index].ForeColor = _layer.Columns[index].Textcolor;
                _grid1.ActiveSheet.Cells[0, index, y - 1, index].BackColor = _layer.Columns[index].Backcolor;
            }

            _grid1.ActiveSheet.Columns[index].Visible = _layer.Columns[index].IsVisible;
            _grid1.ActiveSheet.Columns[index].Font = _layer.Columns[index].TableFont;

            // Only plain columns, with Absolute display and Standard calculation, follow the
            // column's own lock; any other display style or calculation mode locks the grid
            // column.
            if ((_layer.Columns[index].DisplayStyle == ColumnDisplayStyle.Absolute &&
                _layer.Columns[index].CalculationMode == ColumnCalculationMode.Standard))
            {
                _grid1.ActiveSheet.Columns[index].Locked = _layer.Columns[index].IsLocked;
            }
            else
            {
                _grid1.ActiveSheet.Columns[index].Locked = true;
            }

            // The bar renderer replaces the numeric cell type chosen above, so bars are drawn
            // instead of numbers.
            if (!_DisplayAbsoluteValues && IsBarColumnDisplayStyle(_layer.Columns[index].DisplayStyle))
            {
                GeneralCellType GenType = new GeneralCellType();
                _grid1.ActiveSheet.Columns[index].CellType = GenType;
                _grid1.ActiveSheet.Columns[index].Renderer = 
                    new BarColumnRenderer(_layer, index);
            }
        }

        /// <summary>
        /// Builds the status bar text with average, count and sum of the selected numeric values,
        /// or returns an empty string when no numeric column is involved or the count is 0. A cell
        /// range uses the range's running sum and count; selected whole columns add each numeric
        /// column's Sum and one count per object. All three numbers use the largest decimal places
        /// among those numeric columns.
        /// </summary>
        internal string GetStatusbarText_Statistics()
        {
            if (!selectionStatistics_isNumberCellSelected())
            {
                return "";
            }

            decimal sum = new decimal(0);
            decimal cnt = new decimal(0);

            int decimals = 0;
            if (_SelectedRange.HasMultipleCells)
            {
                for (int column = _SelectedRange.FirstCol; column <= _SelectedRange.LastCol; column++)
                {
                    if (_layer.Columns[column].IsNumeric)
                    {
                        decimals = Math.Max(decimals, _layer.Columns[column].DecimalPlaces);
                    }
                }
                sum = _SelectedRange.ValueSum;
                cnt = new decimal(_SelectedRange.ValueCount);
            }
            else
            {
                Column[] columns = GetSelectedColumns();
                if (columns != null && columns.Length != 0)
                {
                    for (int i = 0; i < columns.Length; i++)
                    {
                        if (columns[i].IsNumeric)
                        {
                            decimals = Math.Max(decimals, columns[i].DecimalPlaces);
                            sum = sum + Convert.ToDecimal(columns[i].Sum);
                            cnt = cnt + new decimal(_layer.ObjectCount);
                        }
                    }
                }
                else
                {
                    return "";
                }
            }

            if (cnt == 0)
            {
                return "";
            }

            string format = "f" + decimals.ToString();
            decimal arithmeticmean = 0;

            // Example: sum 10.5, count 4 and 1 decimal place give 10.5 / 4 = 2.625, rounded to
            // 2.6, and the text shows 2.6, 4.0 and 10.5 after the localised labels.
            arithmeticmean = System.Math.Round(sum/cnt, decimals);

            string statistics = GuiStrings.StatusBarText_Avg + ": " + arithmeticmean.ToString(format) + "   " +
                GuiStrings.StatusBarText_Count + ": " + cnt.ToString(format) + "   " +
                GuiStrings.StatusBarText_Sum + ": " + sum.ToString(format);

            return statistics;
        }

        /// <summary>
        /// Same two cases as the statistics: a range qualifies when any of its columns is numeric,
        /// selected whole columns when any of them is numeric.
        /// </summary>
        private bool selectionStatistics_isNumberCellSelected()
        {
            if (_SelectedRange.HasMultipleCells)
            {
                for (int column = _SelectedRange.FirstCol; column <= _SelectedRange.LastCol; column++)
                {
                    if (_layer.Columns[column].IsNumeric)
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                Column[] columns = GetSelectedColumns();
                if (columns != null && columns.Length != 0)  
                {
                    for (int i = 0; i < columns.Length; i++)
                    {
                        if (_layer.Columns[columns[i].Index].IsNumeric)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                return false; // nothing selected
            }
        }

        

        /// <summary>
        /// Asks the GUI to show the layer status again in the status bar.
        /// </summary>
        private void selectionStatistics_update()
        {
            GuiManager.Instance.ShowLayerStatusInStatusbar();
        }

        internal MyFpSpread GridControl
        {
            get { return _grid1; }
        }

        /// <summary>
        /// The three bar display styles that InitColumn, ReloadData and the LayerValue methods
        /// render as bars.
        /// </summary>
        private bool IsBarColumnDisplayStyle(ColumnDisplayStyle cds)
        {
            return (cds == ColumnDisplayStyle.BarAbsolute ||
                cds == ColumnDisplayStyle.BarDistanceFromAverage ||
                cds == ColumnDisplayStyle.BarLogarithmic);
        }

        /// <summary>
        /// Sets every row to the height of the largest column font, converted from points to pixels
        /// at the grid's DPI, plus 6 pixels; ReloadData and RefreshRegion later set rows to their
        /// preferred height plus 5.
        /// </summary>
        private void OptimizeRowHeight()
        {
            //Max Size
            float ValMaxSize = 0;
            for (int i = 0; i < _grid1.ActiveSheet.Columns.Count; i++)
            {
                if (_grid1.ActiveSheet.Columns[i].Font.Size > ValMaxSize)
                    ValMaxSize = _grid1.ActiveSheet.Columns[i].Font.Size;
            }

            ValMaxSize = (float)UnitConverter.PointToMm(ValMaxSize);
            ValMaxSize = (float)UnitConverter.MmToPixel(ValMaxSize, GridDpi);

            _grid1.ActiveSheet.SetRowHeight(-1, (int)ValMaxSize + 6);
        }

        /// <summary>
        /// Sets the column width to the measured width of its longest value, or of its label when
        /// the label has more characters; a null longest string leaves the width unchanged. The
        /// choice counts characters, while the width is measured in the column's font.
        /// </summary>
        protected void OptimizeColumnWidth(int columnIndex)
        {
            System.Drawing.Graphics gr = _grid1.CreateGraphics();

            string bigStr = _layer.Columns[columnIndex].GetLongestString();
            if (bigStr == null)
            {
                gr.Dispose();
                return;
            }

            // Remember header text as well
            if (bigStr.Length < _grid1.ActiveSheet.Columns[columnIndex].Label.Length)
            {
                bigStr = _grid1.ActiveSheet.Columns[columnIndex].Label;
            }

            _grid1.ActiveSheet.Columns[columnIndex].Width = gr.MeasureString(bigStr,
                _grid1.ActiveSheet.Columns[columnIndex].Font).Width;
            gr.Dispose();
        }

        /// <summary>
        /// Header row 0 gets its preferred height plus 10 pixels.
        /// </summary>
        private void optimizeColumnHeaderHeight()
        {
            Row CHeaderRow = _grid1.ActiveSheet.ColumnHeader.Rows[0];
            CHeaderRow.Height = CHeaderRow.GetPreferredHeight() + 10;
        }

        /// <summary>
        /// Fits the row header column to its preferred width, which grows with the row numbers of
        /// the window.
        /// </summary>
        private void OptimizeRowHeaderWidth()
        {
            FarPoint.Win.Spread.Column rowHeaderColumn = _grid1.ActiveSheet.RowHeader.Columns[0];
            rowHeaderColumn.Width = rowHeaderColumn.GetPreferredWidth();
        }

        /// <summary>
        /// Adds a None sort entry for each column key not seen before; existing entries keep their
        /// last direction, and entries of deleted columns stay in the collection.
        /// </summary>
        private void UpdateColumnSortInfo()
        {
            if (_ColumnSortInfo == null)
            {
                _ColumnSortInfo = new Collection<ColumnSortInfo>();
            }
            for (int i = 0; i < _layer.Columns.Count; i++)
            {
                if (GetColumnSortInfo(_layer.Columns[i].Key) == null)
                {
                    _ColumnSortInfo.Add(new ColumnSortInfo(_layer.Columns[i].Key, ColumnSortType.None));
                }
            }
        }

        private Collection<ColumnSortInfo> _ColumnSortInfo;

        /// <summary>
        /// Remembers the last double-click sort direction for one column key.
        /// </summary>
        private class ColumnSortInfo
        {
            public string ColumnKey;
            public ColumnSortType LastSortType;

            public ColumnSortInfo(string Key, ColumnSortType SortType)
            {
                ColumnKey = Key;
                LastSortType = SortType;
            }
        }

        private enum ColumnSortType
        {
            None,
            Up,
            Down
        }

        /// <summary>
        /// Linear search by key; null when the column has no entry yet.
        /// </summary>
        private ColumnSortInfo GetColumnSortInfo(string ColumnKey)
        {
            foreach (ColumnSortInfo csi in _ColumnSortInfo)
            {
                if (csi.ColumnKey == ColumnKey)
                {
                    return csi;
                }
            }
            return null;
        }

        /// <summary>
        /// shows or hides vertical scrollbar
        /// sets global rowcount to actual rowcount
        /// </summary>
        private void InitScrollbars()
        {
            // A control without a top-level window (not yet or no longer on the main window) gets
            // no tooltip: Mono's ToolTip.Show throws for it.
            if (_vScrollBar1.TopLevelControl != null)
            {
                _ToolTip.Show("", _vScrollBar1);
                _ToolTip.Hide(_vScrollBar1);
            }

            // While the vertical bar is visible the grid is narrowed by the bar's width so the bar
            // sits to its right.
            if (VScrollbarVisible())
            {
                _grid1.Width = this.Width - _vScrollBar1.Width;
                _vScrollBar1.Visible = true;
            }
            else
            {
                _grid1.Width = this.Width;
                _vScrollBar1.Visible = false;
            }

            // the default size causes a strange UI, wrong size...
            _grid1.HorizontalScrollBarHeight = 15;

            // The bar sits at the grid's right edge, ends above the horizontal scrollbar when that
            // is shown, and takes the same 15-pixel thickness.
            _vScrollBar1.Left = _grid1.Width;
            _vScrollBar1.Top = 0;
            if (HScrollbarVisible())
            {
                _vScrollBar1.Height = _grid1.Height - _grid1.HorizontalScrollBarHeight;
            }
            else
            {
                _vScrollBar1.Height = _grid1.Height;
            }
            _vScrollBar1.Width = _grid1.HorizontalScrollBarHeight;

            // A page step keeps one row of overlap: 25 visible rows give LargeChange 24, one or
            // fewer give 1.
            int visrows = VisibleRows();
            if (visrows > 1)
            {
                _vScrollBar1.LargeChange = visrows - 1;
            }
            else
            {
                _vScrollBar1.LargeChange = 1;
            }
        }

        /// <summary>
        /// Sets grid and virtual row counts. Above DEF_GRID_ROW_COUNT the grid gets 201 rows with
        /// the last one hidden and _GridRowCount stays 200; otherwise the grid holds every row and
        /// _GridRowCount equals n. 5000 objects give 201 grid rows and a 200-row window, 50 objects
        /// give 50 rows. The scrollbar range spans all n rows; negative n changes nothing.
        /// </summary>
        private void SetRowCount(int n)
        {
            if (n < 0)
            {
                // this can happen when something (resizing of the workspace, D&D) makes actrowcount smaller than 0 
                return;
            }
            // The window size is reset first, so a table that grew past 200 rows gets the full
            // window again.
            SetDefGridRowCount();
            if (n > _GridRowCount)
            {
                _grid1.ActiveSheet.RowCount = _GridRowCount + 1;
                // The hidden extra row is where UpdateActiveCell parks the active cell when the
                // active row lies outside the window.
                _grid1.ActiveSheet.SetRowVisible(_GridRowCount, false);
            }
            else
            {
                _grid1.ActiveSheet.RowCount = n;
                _GridRowCount = n;
            }
            _VirtualRowCount = n;
            _vScrollBar1.Minimum = 0;
            _vScrollBar1.Maximum = _VirtualRowCount;
        }

        private void SetColumnCount(int n)
        {
            if (n >= 0)
            {
                _grid1.ActiveSheet.ColumnCount = n;
            }
        }

        private void SetDefGridRowCount()
        {
            // DefGridRowCount: Number of rows loaded into the grid
            _GridRowCount = DEF_GRID_ROW_COUNT;
        }

        /// <summary>
        /// True when the top row and the last row that would be visible from it both lie inside the
        /// loaded window. With window 0..199, 30 visible rows and top row 180 the last row is 209,
        /// outside, so SetTopRow reloads. Near the end of the table the last row is capped at the
        /// table's last row.
        /// </summary>
        private bool CanDisplayData(int topRow)
        {
            if (_firstVirtualRowInGrid == -1) return false;

            int visRows = VisibleRows();

            int gridTop = GridRowFromVirtualRow(topRow);
            int gridBottom = _GridRowCount - 1;

            // check if last row is visible
            int lastVirtualIndex = Math.Min(visRows, _VirtualRowCount - topRow);

            int gridLast = GridRowFromVirtualRow(topRow + lastVirtualIndex - 1);

            return (!(gridTop == -1) && !(gridLast == -1));
        }

        /// <summary>
        /// Chooses the window start so the top row sits in the middle where possible, clamped to
        /// the table. With a 200-row window in 5000 rows, top 1000 gives 900..1099, top 30 gives
        /// 0..199 and top 4950 gives 4800..4999. The buffer is then filled column by column,
        /// written to the sheet at once, row heights are fitted and each loaded row's selection
        /// highlight is applied.
        /// </summary>
        protected virtual void ReloadData(int virtTopRow)
        {
            if (virtTopRow - (_GridRowCount / 2) < 0)
            {
                _firstVirtualRowInGrid = 0;
            }
            else if (virtTopRow + (_GridRowCount / 2) >= _VirtualRowCount)
            {
                _firstVirtualRowInGrid = _VirtualRowCount - _GridRowCount;
            }
            else
            {
                _firstVirtualRowInGrid = virtTopRow - (_GridRowCount / 2);
            }

            // All reads run inside one layer transaction, and CacheHint tells the layer the window
            // range before any values are read.
            _layer.StartTransaction(null);
            try
            {
                _layer.CacheHint(_firstVirtualRowInGrid, _GridRowCount);

                int layerRows = _layer.ObjectCount;
                for (int j = 0; j < _layer.Columns.Count; j++)
                {
                    Column column = _layer.Columns[j];
                    // Three value sources: text columns and absolute mode use formatted values,
                    // bar styles use BarColumnData with value and limits for the renderer, other
                    // numeric columns use formatted display values.
                    if (column.Type == LayerColumnType.Text || this._DisplayAbsoluteValues)
                    {
                        for (int i = _firstVirtualRowInGrid; i < _firstVirtualRowInGrid + _GridRowCount; i++)
                        {
                            // Virtual rows at or beyond the object count are not read.
                            if (i >= 0 && i < layerRows)
                            {
                                _ReloadBuffer[GridRowFromVirtualRow(i), j] = _layer.GetFormattedValue(i, j);
                            }
                        }
                    }
                    else if (IsBarColumnDisplayStyle(column.DisplayStyle))
                    {
                        for (int i = _firstVirtualRowInGrid; i < _firstVirtualRowInGrid + _GridRowCount; i++)
                        {
                            if (i >= 0 && i < layerRows)
                            {
                                _ReloadBuffer[GridRowFromVirtualRow(i), j] = GetBarColumnData(i, j);
                            }
                        }
                    }
                    else
                    {
                        for (int i = _firstVirtualRowInGrid; i < _firstVirtualRowInGrid + _GridRowCount; i++)
                        {
                            if (i >= 0 && i < layerRows)
                            {
                                _ReloadBuffer[GridRowFromVirtualRow(i), j] = _layer.GetFormattedDisplayValue(i, j);
                            }
                        }
                    }
                }

                _grid1.ActiveSheet.SetArray(0, 0, _ReloadBuffer);

                optimizeRowHeights();

                // Selection appearance depends on each object's selected state in the layer and is
                // applied after the values are written.
                for (int i = _firstVirtualRowInGrid; i < _firstVirtualRowInGrid + _GridRowCount; i++)
                {
                    ApplySelectionAppearance(GridRowFromVirtualRow(i), _layer.IsSelected(i));
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Every grid row gets its preferred height plus 5 pixels.
        /// </summary>
        private void optimizeRowHeights()
        {
            for (int j = 0; j < _grid1Sheet1.Rows.Count; j++)
            {
                _grid1Sheet1.Rows[j].Height = _grid1Sheet1.Rows[j].GetPreferredHeight() + 5;
            }
        }

        /// <summary>
        /// Same for a range of grid rows; indices outside the sheet are skipped, so a negative
        /// start or a count past the end changes only the rows that exist.
        /// </summary>
        private void optimizeRowHeights(int firstRow, int rowCount)
        {
            for (int j = firstRow; j < firstRow+rowCount; j++)
            {
                if (j >= 0 && j < _grid1Sheet1.Rows.Count)
                {
                    _grid1Sheet1.Rows[j].Height = _grid1Sheet1.Rows[j].GetPreferredHeight() + 5;
                }
            }
        }

        /// <summary>
        /// Hook for subclasses, called by SetTopRow after a window reload and the updates that
        /// follow it.
        /// </summary>
        protected virtual void DataReloaded()
        {
        }

        /// <summary>
        /// Reassigns the bar cell type and renderer for every bar-style column unless absolute
        /// values are shown; grid column i is taken as layer column i.
        /// </summary>
        private void CheckBarDisplayColumns()
        {
            if (_layer != null)
            {
                for (int i = 0; i < _grid1.ActiveSheet.ColumnCount; i++)
                {
                    if (!_DisplayAbsoluteValues && IsBarColumnDisplayStyle(_layer.Columns[i].DisplayStyle))
                    {
                        GeneralCellType GenType = new GeneralCellType();
                        _grid1.ActiveSheet.Columns[i].CellType = GenType;
                        _grid1.ActiveSheet.Columns[i].Renderer = 
                            new BarColumnRenderer(_layer, i);
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites one loaded row cell by cell.
        /// </summary>
        private void LayerRowToGrid(int layerrow)
        {
            for (int i = 0; i < _layer.Columns.Count; i++)
            {
                LayerValueToGrid(layerrow, i);
            }
        }

        /// <summary>
        /// Rewrites a column over the whole loaded window, choosing values the same way as
        /// ReloadData.
        /// </summary>
        private void LayerColumnToGrid(int columnIndex)
        {
            if (_layer.Columns[columnIndex].Type == LayerColumnType.Text)
            {
                for (int i = _firstVirtualRowInGrid; i < _firstVirtualRowInGrid + _GridRowCount; i++)
                {
                    _grid1.ActiveSheet.SetValue(GridRowFromVirtualRow(i), columnIndex, _layer.GetFormattedValue(i, columnIndex));
                }
            }
            else if (IsBarColumnDisplayStyle(_layer.Columns[columnIndex].DisplayStyle))
            {
                for (int i = _firstVirtualRowInGrid; i < _firstVirtualRowInGrid + _GridRowCount; i++)
                {
                    if (!_DisplayAbsoluteValues)
                    {
                        _grid1.ActiveSheet.SetValue(GridRowFromVirtualRow(i), columnIndex, GetBarColumnData(i, columnIndex));
                    }
                    else
                    {
                        _grid1.ActiveSheet.SetValue(GridRowFromVirtualRow(i), columnIndex, _layer.GetFormattedValue(i, columnIndex));
                    }
                }
            }
            else
            {
                for (int i = _firstVirtualRowInGrid; i < _firstVirtualRowInGrid + _GridRowCount; i++)
                {
                    object result = _DisplayAbsoluteValues ? _layer.GetFormattedValue(i, columnIndex) :
                        _layer.GetFormattedDisplayValue(i, columnIndex);
                    _grid1.ActiveSheet.SetArray(GridRowFromVirtualRow(i), columnIndex, new object[,] { { result } });
                }
            }
        }

        /// <summary>
        /// Rewrites one cell from the layer; besides showing changes, it puts the layer's value
        /// back after a refused or failed edit.
        /// </summary>
        private void LayerValueToGrid(int layerrow, int columnIndex)
        {
            object result = null;
            if (_layer.Columns[columnIndex].Type == LayerColumnType.Text)
            {
                _grid1.ActiveSheet.SetValue(GridRowFromVirtualRow(layerrow), columnIndex, _layer.GetFormattedValue(layerrow, columnIndex));
                return;
            }
            else if (IsBarColumnDisplayStyle(_layer.Columns[columnIndex].DisplayStyle))
            {
                if (!_DisplayAbsoluteValues)
                {
                    _grid1.ActiveSheet.SetValue(GridRowFromVirtualRow(layerrow), columnIndex, GetBarColumnData(layerrow, columnIndex));
                    return;
                }
                else
                {
                    _grid1.ActiveSheet.SetValue(GridRowFromVirtualRow(layerrow), columnIndex, _layer.GetFormattedValue(layerrow, columnIndex));
                    return;
                }
            }
            else
            {
                result = (_DisplayAbsoluteValues) ? _layer.GetFormattedValue(layerrow, columnIndex) : _layer.GetFormattedDisplayValue(layerrow, columnIndex);
                _grid1.ActiveSheet.SetArray(GridRowFromVirtualRow(layerrow), columnIndex, new object[,] { { result } });
            }
        }

        #endregion

#region utility

        /// <summary>
        /// True when the last table row is loaded and lies between the viewport's top and bottom
        /// grid rows.
        /// </summary>
        private bool LastVirtualRowVisible()
        {
            int gridRow = GridRowFromVirtualRow(_VirtualRowCount - 1);
            if (gridRow == -1) return false;

            int gridTop = _grid1.GetViewportTopRow(0);
            int gridBottom = _grid1.GetViewportBottomRow(0);

            return (gridRow >= gridTop) &&
                   !(gridRow > gridBottom);
        }

        /// <summary>
        /// Maps a virtual row into the window: with window 850..1049, row 900 gives 50, while 849
        /// and 1050 give -1.
        /// </summary>
        private int GridRowFromVirtualRow(int virtRow)
        {
            if ((virtRow < _firstVirtualRowInGrid) || (virtRow >= _firstVirtualRowInGrid + _GridRowCount)) return -1;

            return virtRow - _firstVirtualRowInGrid;
        }

        /// <summary>
        /// Clips a virtual row range to the loaded window and returns grid rows, or -1/-1 when no
        /// part of it is loaded. With window 200..399, range 150..250 gives 0..50, 350..450 gives
        /// 150..199, 100..150 gives -1/-1 and a reversed range also gives -1/-1.
        /// </summary>
        private void GridRangeFromVirtualRange(int vRow0, int vRow1, out int grRow0, out int grRow1)
        {
            grRow0 = -1;
            grRow1 = -1;

            // (1) values that are clearly invalid
            if (vRow0 > vRow1)
            {
                return;
            }

            // (2) range where no corresponding grid range exists: range entirely "above" or "below" loaded data
            if (vRow0 < _firstVirtualRowInGrid && vRow1 < _firstVirtualRowInGrid)
            {
                return;
            }
            if (vRow0 > LastVirtualRowInGrid() && vRow1 > LastVirtualRowInGrid())
            {
                return;
            }

            // (3a) range includes _firstVirtualRowInGrid and/or LastVirtualRowInGrid.
            // cropping indices is necessary
            if (vRow0 < _firstVirtualRowInGrid && vRow1 > LastVirtualRowInGrid())
            {
                grRow0 = GridRowFromVirtualRow(_firstVirtualRowInGrid);
                grRow1 = GridRowFromVirtualRow(LastVirtualRowInGrid());
                return;
            }

            // (3b) range entirely loaded
            if (vRow0 >= _firstVirtualRowInGrid && vRow1 <= LastVirtualRowInGrid())
            {
                grRow0 = GridRowFromVirtualRow(vRow0);
                grRow1 = GridRowFromVirtualRow(vRow1);
                return;
            }

            // (4) parts of range outside loaded data
            if (vRow0 < _firstVirtualRowInGrid && vRow1 >= _firstVirtualRowInGrid && vRow1 <= LastVirtualRowInGrid())
            {
                grRow0 = GridRowFromVirtualRow(_firstVirtualRowInGrid);
                grRow1 = GridRowFromVirtualRow(vRow1);
                return;
            }
            if (vRow0 >= _firstVirtualRowInGrid && vRow0 <= LastVirtualRowInGrid() && vRow1 > LastVirtualRowInGrid())
            {
                grRow0 = GridRowFromVirtualRow(vRow0);
                grRow1 = GridRowFromVirtualRow(LastVirtualRowInGrid());
                return;
            }
        }

        private int FirstVirtualRowInGrid()
        {
            return _firstVirtualRowInGrid;
        }

        /// <summary>
        /// Last loaded virtual row, capped at the last table row.
        /// </summary>
        private int LastVirtualRowInGrid()
        {
            return Math.Min(_firstVirtualRowInGrid + _GridRowCount - 1, _VirtualRowCount - 1);
        }

        private bool IsDataLoaded(int virtRow)
        {
            return virtRow >= FirstVirtualRowInGrid() && !(virtRow > LastVirtualRowInGrid());
        }

        /// <summary>
        /// Row header labels show 1-based virtual numbers: with the window at 850, grid row 0 is
        /// labelled 851.
        /// </summary>
        private void UpdateGridRowNumbers()
        {
            int gridTop = _grid1.GetViewportTopRow(0);
            int gridBottom = _grid1.GetViewportBottomRow(0);
            for (int i = _firstVirtualRowInGrid; i < _firstVirtualRowInGrid + _GridRowCount; i++)
            {
                int grIndex = GridRowFromVirtualRow(i);
                _grid1.ActiveSheet.SetRowLabel(grIndex, 0, (i + 1).ToString());
            }
        }

        /// <summary>
        /// Redraws the grid selection. Saved whole-column selections take priority and are restored
        /// instead; otherwise the selection range is clipped to the loaded window and added as one
        /// block. Nothing is drawn while disabled, without an initialized range, or when the range
        /// lies outside the window.
        /// </summary>
        private void UpdateGridSelection()
        {
            if (RestoreSelectedColumnIndices()) return;

            if (!_SelectedRange.Initialized || !_UpdateGridSelectionEnabled) return;

            _grid1.ActiveSheet.ClearSelection();

            int gridRow0, gridRow1;

            // The virtual rows of the first and last grid rows bound the clipping below.
            int virtualRow0 = VirtualRowFromGridRow(0);
            int virtualRow1 = VirtualRowFromGridRow(_GridRowCount - 1);

            // no need to select something if selection is out of range
            if (virtualRow1 < _SelectedRange.FirstRow || virtualRow0 > _SelectedRange.LastRow) return;

            // range is at least partially in range

            // case: at least first row of selection is visible
            if (virtualRow0 < _SelectedRange.FirstRow)
            {
                gridRow0 = GridRowFromVirtualRow(_SelectedRange.FirstRow);
            }
            else
            {
                gridRow0 = 0;
            }

            // case: at least last row of selection is visible
            if (virtualRow1 > _SelectedRange.LastRow)
            {
                gridRow1 = GridRowFromVirtualRow(_SelectedRange.LastRow);
            }
            else
            {
                gridRow1 = _GridRowCount - 1;
            }

            _grid1.ActiveSheet.AddSelection(gridRow0, _SelectedRange.FirstCol,
                gridRow1 - gridRow0 + 1, _SelectedRange.LastCol - _SelectedRange.FirstCol + 1);
        }

        /// <summary>
        /// Moves the active cell or extends the selection for navigation keys, counting in virtual
        /// rows so moves can pass the loaded window. Without Shift the selection is dropped and the
        /// active cell moves; with Shift the range is started at the active cell if needed and only
        /// its moving end shifts through PutRows and PutCols. Ctrl with Up, Down, PageUp or
        /// PageDown also toggles layer selection of the current row or page.
        /// </summary>
        private void NavigateOnKeyDown(KeyEventArgs e)
        {
            // A lone Shift or Ctrl press returns here, so it does not clear the selection.
            if (e.KeyCode == Keys.ShiftKey && e.Shift) return;
            if (e.KeyCode == Keys.ControlKey && e.Control) return;

            int topRow = _grid1.GetViewportTopRow(0);
            int bottomRow = _grid1.GetViewportBottomRow(0);

            int leftCol = _grid1.GetViewportLeftColumn(0);
            int rightCol = _grid1.GetViewportRightColumn(0);

            int oldActiveGridRow = _grid1.ActiveSheet.ActiveRowIndex;
            int oldActiveCol = _grid1.ActiveSheet.ActiveColumnIndex;

            int colCount = _grid1.ActiveSheet.ColumnCount;
            int visibleRows = VisibleRows();

            int topVirtualRow = VirtualRowFromGridRow(topRow);
            int activeVirtualRow = VirtualRowFromGridRow(oldActiveGridRow);
            int bottomVirtualRow = VirtualRowFromGridRow(bottomRow);

            // Selection redraw is paused while SetTopRow and SetActiveCell run below; Shift moves
            // are redrawn once at the end.
            _UpdateGridSelectionEnabled = false;
            if (!e.Shift)
            {
                _SelectedRange.Clear();
                _grid1.ActiveSheet.ClearSelection();
            }
            else
            {
                if (!_SelectedRange.Initialized)
                {
                    _SelectedRange.Initialize(activeVirtualRow, oldActiveCol, _VirtualRowCount, colCount);
                }
            }

            // KeyCode tab
            if (e.KeyCode == Keys.Tab)
            {

                // Tab moves right and Shift+Tab left, wrapping to the next or previous row at the
                // row ends; -1 means no move, as at the first or last cell of the table.
                int newCol = -1;
                int newVirtRow = -1;
                if (e.Shift)
                {
                    // move one cell left
                    if (oldActiveCol > 0)
                    {
                        newCol = oldActiveCol - 1;
                        newVirtRow = activeVirtualRow;
                    }
                    else
                    {
                        if (oldActiveCol == 0 && activeVirtualRow > 0)
                        {
                            newCol = colCount - 1;
                            newVirtRow = activeVirtualRow - 1;
                        }
                    }


                    // When the target cell would leave the view, the viewport is moved by one
                    // column or one row first.
                    if (!(newCol == -1 || newVirtRow == -1))
                    {
                        // check if cell is outside visible area
                        if (newCol > 0 && newCol == leftCol)
                        {
                            _grid1.SetViewportLeftColumn(0, leftCol - 1);
                        }

                        if (newVirtRow > 0 && newVirtRow < topVirtualRow)
                        {
                            SetTopRow(topVirtualRow - 1);
                        }
                        SetActiveCell(newVirtRow, newCol);
                    }
                }
                else
                {
                    // move one cell right
                    if (oldActiveCol < colCount - 1)
                    {
                        newCol = oldActiveCol + 1;
                        newVirtRow = activeVirtualRow;
                    }
                    else
                    {
                        if (oldActiveCol == colCount - 1 && (activeVirtualRow < _VirtualRowCount - 1))
                        {
                            newCol = 0;
                            newVirtRow = activeVirtualRow + 1;
                        }
                    }
                    if (!(newCol == -1 || newVirtRow == -1))
                    {
                        // check if cell is outside visible area
                        if (newCol < colCount && newCol == rightCol)
                        {
                            _grid1.SetViewportLeftColumn(0, leftCol + 1);
                        }

                        if (newVirtRow < _VirtualRowCount - 1 && newVirtRow >= bottomVirtualRow)
                        {
                            SetTopRow(topVirtualRow + 1);
                        }

                        SetActiveCell(newVirtRow, newCol);
                    }
                }
            }

            // Down
            if (e.KeyCode == Keys.Down)
            {
                // Down scrolls one row when the active cell is on or next to the bottom visible
                // row, then moves down, with SetActiveCell clamping at the last row; with Shift
                // the moving end goes down one row, scrolling when it reaches the row above the
                // bottom.
                if (e.Control)
                {
                    ToggleSelections(activeVirtualRow, 1);
                }
                if (!e.Shift)
                {
                    // move one cell down
                    if (activeVirtualRow < _VirtualRowCount)
                    {
                        if (oldActiveGridRow == bottomRow || oldActiveGridRow == bottomRow - 1)
                        {
                            SetTopRow(topVirtualRow + 1);
                        }
                    }
                    SetActiveCell(activeVirtualRow + 1, oldActiveCol);
                }
                else
                {
                    if (bottomVirtualRow - 1 == _SelectedRange.VariableRow)
                    {
                        SetTopRow(topVirtualRow + 1);
                    }
                    _SelectedRange.PutRows(1);
                }
            }

            // Up
            else if (e.KeyCode == Keys.Up)
            {
                if (e.Control)
                {
                    ToggleSelections(activeVirtualRow, 1);
                }
                // Up scrolls one row when the active cell is at the top visible row and not on row
                // 0, then moves up; with Shift the moving end goes up one row, scrolling when it
                // reaches the top row.
                if (!e.Shift)
                {
                    // move one cell up
                    if ((activeVirtualRow > 0) && (oldActiveGridRow == topRow))
                    {
                        SetTopRow(topVirtualRow - 1);
                    }
                    SetActiveCell(activeVirtualRow - 1, oldActiveCol);
                }
                else
                {
                    if (topVirtualRow == _SelectedRange.VariableRow)
                    {
                        SetTopRow(topVirtualRow - 1);
                    }
                    _SelectedRange.PutRows(-1);
                }
            }

            // Left
            else if (e.KeyCode == Keys.Left)
            {
                // Left and Right scroll by one column when the active column is at or next to the
                // view's edge; with Shift the selection's moving column shifts instead.
                if (!e.Shift)
                {
                    // move one cell left
                    if (oldActiveCol > 0)
                    {
                        if (oldActiveCol == leftCol || oldActiveCol == leftCol + 1)
                        {
                            _grid1.SetViewportLeftColumn(0, oldActiveCol - 1);
                        }
                    }
                    SetActiveCell(activeVirtualRow, oldActiveCol - 1);
                }
                else
                {
                    if (leftCol + 1 == _SelectedRange.VariableCol)
                    {
                        _grid1.SetViewportLeftColumn(0, leftCol - 1);
                    }
                    _SelectedRange.PutCols(-1);
                }
            }

            // Right
            else if (e.KeyCode == Keys.Right)
            {
                if (!e.Shift)
                {
                    // move one cell right
                    if (oldActiveCol < colCount)
                    {
                        if (oldActiveCol == rightCol || oldActiveCol == rightCol - 1)
                        {
                            _grid1.SetViewportLeftColumn(0, leftCol + 1);
                        }
                    }
                    SetActiveCell(activeVirtualRow, oldActiveCol + 1);
                }
                else
                {
                    if (rightCol - 1 == _SelectedRange.VariableCol)
                    {
                        _grid1.SetViewportLeftColumn(0, leftCol + 1);
                    }
                    _SelectedRange.PutCols(1);
                }
            }

            // PageUp
            else if (e.KeyCode == Keys.Prior)
            {
                // PageUp and PageDown move the top row and the active row by one page of visible
                // rows, with SetTopRow and SetActiveCell clamping at the table ends, and shift the
                // selection range's end by the same page.
                if (e.Control)
                {
                    ToggleSelections(activeVirtualRow - visibleRows + 1, visibleRows);
                }
                SetTopRow(topVirtualRow - visibleRows);
                if (!e.Shift)
                {
                    SetActiveCell(activeVirtualRow - visibleRows, oldActiveCol);
                }
                _SelectedRange.PutRows(-visibleRows);
            }

            // PageDown
            else if (e.KeyCode == Keys.Next)
            {
                if (e.Control)
                {
                    ToggleSelections(activeVirtualRow, visibleRows);
                }
                // PageDown puts the row after the current bottom row at the top.
                SetTopRow(bottomVirtualRow + 1);
                if (!e.Shift)
                {
                    SetActiveCell(activeVirtualRow + visibleRows, oldActiveCol);
                }
                _SelectedRange.PutRows(visibleRows);
            }

            // Ctrl Home
            else if ((e.KeyCode == Keys.Home) && e.Control)
            {
                // Ctrl+Home goes to row 0 and column 0; with Shift the moving end is pushed back
                // by the full column and row counts instead.
                SetTopRow(0);
                if (!e.Shift)
                {
                    SetActiveCell(0, 0);
                }
                else
                {
                    _SelectedRange.PutCols(-1 * _grid1.ActiveSheet.ColumnCount);
                    _SelectedRange.PutRows(-1 * _VirtualRowCount);
                }
            }

            // Ctrl End
            else if ((e.KeyCode == System.Windows.Forms.Keys.End) && e.Control)
            {
                // Ctrl+End goes to the last row and column; with Shift the moving end is pushed
                // forward by the full column and row counts.
                SetTopRow(_VirtualRowCount - 1);
                if (!e.Shift)
                {
                    SetActiveCell(_VirtualRowCount - 1, _grid1.ActiveSheet.ColumnCount - 1);
                }
                else
                {
                    _SelectedRange.PutCols(_grid1.ActiveSheet.ColumnCount);
                    _SelectedRange.PutRows(_VirtualRowCount);
                }
            }

            // Home
            else if ((e.KeyCode == System.Windows.Forms.Keys.Home) && !e.Control)
            {
                // horizontal scroll to sheet left side
                _grid1.SetViewportLeftColumn(0, 0);
                // vertical position still is a row index!
                SetActiveCell(activeVirtualRow, 0);
            }

            // End
            else if (e.KeyCode == System.Windows.Forms.Keys.End)
            {
                // End scrolls the last column to the left edge of the view and makes it the active
                // column.
                _grid1.SetViewportLeftColumn(0, _grid1.ActiveSheet.ColumnCount - 1);
                SetActiveCell(activeVirtualRow, _grid1.ActiveSheet.ColumnCount - 1);
            }

            _UpdateGridSelectionEnabled = true;
            if (e.Shift)
            {
                UpdateGridSelection();
            }

            // scroll horizontally in order to ensure that the active cell is visible
            bool again = true;
            // Steps the viewport one column at a time until the active column lies between the
            // left and right visible columns.
            while (again)
            {
                leftCol = _grid1.GetViewportLeftColumn(0);
                rightCol = _grid1.GetViewportRightColumn(0);
                oldActiveGridRow = _grid1.ActiveSheet.ActiveRowIndex;
                oldActiveCol = _grid1.ActiveSheet.ActiveColumnIndex;
                if (rightCol < oldActiveCol)
                    _grid1.SetViewportLeftColumn(0, leftCol + 1);
                else if (leftCol > oldActiveCol)
                    _grid1.SetViewportLeftColumn(0, leftCol - 1);
                else
                    again = false;
            }
            selectionStatistics_update();
        }

        /// <summary>
        /// Clamps and stores the active cell in virtual coordinates and shows it in the grid; (-3,
        /// 99) in a 10-column table becomes (0, 9). Nothing happens while _SetActiveCellEnabled is
        /// false.
        /// </summary>
        private void SetActiveCell(int VirtRow, int Col)
        {
            if (!_SetActiveCellEnabled) return;

            _ActiveRow = Math.Max(VirtRow, 0);
            _ActiveRow = Math.Min(_ActiveRow, _VirtualRowCount - 1);

            _ActiveCol = Math.Max(Col, 0);
            _ActiveCol = Math.Min(_ActiveCol, _grid1.ActiveSheet.ColumnCount - 1);

            UpdateActiveCell();
        }

        /// <summary>
        /// Places the grid's active cell at _ActiveRow and _ActiveCol with top-change events
        /// suppressed, then redraws the selection; whole-column selections are saved first and
        /// restored by UpdateGridSelection.
        /// </summary>
        private void UpdateActiveCell()
        {
            SaveSelectedColumnIndices();

            bool old_TopChangeEventDisabled = _TopChangeEventDisabled;
            _TopChangeEventDisabled = true;

            int gridrow = GridRowFromVirtualRow(_ActiveRow);

            // would cause a recalculation of firstvirtualrow and reload of data if row < 0

            // workaround: makes cell invisible instead of selecting wrong row
            if (gridrow != -1)
            {
                _grid1.ActiveSheet.SetActiveCell(gridrow, _ActiveCol);
            }
            else
            {
                // Grid row _GridRowCount is the hidden extra row that SetRowCount adds for tables
                // larger than the window.
                _grid1.ActiveSheet.SetActiveCell(_GridRowCount, _ActiveCol);
            }
            _TopChangeEventDisabled = old_TopChangeEventDisabled;

            UpdateGridSelection();
        }

        /// <summary>
        /// Runs UpdateActiveCell with active-cell event handling set as given and restores the
        /// previous setting afterwards.
        /// </summary>
        private void UpdateActiveCell(bool HandleChangedEvent)
        {
            bool old_ActiveCellChangedEventEnabled = _ActiveCellChangedEventEnabled;
            _ActiveCellChangedEventEnabled = HandleChangedEvent;
            UpdateActiveCell();
            _ActiveCellChangedEventEnabled = old_ActiveCellChangedEventEnabled;
        }

        /// <summary>
        /// Only bar-style columns that carry a BarColumnRenderer take up the new colours.
        /// </summary>
        private void UpdateBarColumnRendererColors(int columnIndex)
        {
            if (IsBarColumnDisplayStyle(_layer.Columns[columnIndex].DisplayStyle))
            {
                BarColumnRenderer r = _grid1.ActiveSheet.Columns[columnIndex].Renderer as BarColumnRenderer;
                if (r != null)
                {
                    r.UpdateColors();
                }
            }
        }

        /// <summary>
        /// Any exception from the sheet lookup counts as not selected.
        /// </summary>
        private bool IsInSelectedRange(int row, int column)
        {
            try
            {
                return _grid1.ActiveSheet.IsSelected(row, column);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Clears both the selection range and the grid selection and refreshes the status bar
        /// statistics.
        /// </summary>
        private void ClearAllSelections()
        {
            _SelectedRange.Clear();
            _grid1.ActiveSheet.ClearSelection();
            selectionStatistics_update();
        }

        /// <summary>
        /// Sum of the widths of all grid columns.
        /// </summary>
        private float CalcTableWidth()
        {
            float width = 0;
            for (int i = 0; i < _grid1.ActiveSheet.ColumnCount; i++)
            {
                width += _grid1.ActiveSheet.Columns[i].Width;
            }
            return width;
        }
        /// <summary>
        /// Saves whole-column selection indices for RestoreSelectedColumnIndices.
        /// </summary>
        private void SaveSelectedColumnIndices()
        {
            _SavedSelectedColumnIndices = GetSelectedColumnIndices();
        }

        /// <summary>Reselects columns.</summary>
        /// <returns>true if at least one column was selected.</returns>
        private bool RestoreSelectedColumnIndices()
        {
            // A missing or empty save returns false, so UpdateGridSelection draws the cell range
            // instead. The saved indices are kept, so later redraws restore the same columns until
            // the next save.
            if (_SavedSelectedColumnIndices == null) return false;
            if (_SavedSelectedColumnIndices.Length == 0) return false;

            _grid1.ActiveSheet.ClearSelection();
            int rowCount = _grid1.ActiveSheet.RowCount;
            if (_SavedSelectedColumnIndices != null && rowCount > 0)
            {
                for (int i = 0; i < _SavedSelectedColumnIndices.Length; i++)
                {
                    // Each saved index becomes a whole-column selection again; a grid without rows
                    // gets none, yet true is still returned.
                    _grid1.ActiveSheet.AddSelection(-1, _SavedSelectedColumnIndices[i], -1, 1);
                }
            }
            return true;
        }

        /// <summary>
        /// Adds a whole-column selection for every grid column.
        /// </summary>
        private void SelectAllColumns()
        {
            for (int i = 0; i < _grid1.ActiveSheet.ColumnCount; ++i)
            {
                _grid1.ActiveSheet.AddSelection(-1, i, -1, 1);
            }

        }

        /// <summary>
        /// Selected objects are drawn pale yellow with black text across every column of the row;
        /// unselected rows get their columns' own colours back.
        /// </summary>
        protected virtual void ApplySelectionAppearance(int gridrow, bool select)
        {
			for (int column = 0; column < _layer.Columns.Count; column++)
            {
                if (select)
                {
                    _grid1.ActiveSheet.Cells[gridrow, column].BackColor = Color.FromArgb(250, 250, 150);
                    _grid1.ActiveSheet.Cells[gridrow, column].ForeColor = Color.Black;
                }
                else
                {
                    _grid1.ActiveSheet.Cells[gridrow, column].BackColor = _layer.Columns[column].Backcolor;
                    _grid1.ActiveSheet.Cells[gridrow, column].ForeColor = _layer.Columns[column].Textcolor;
                }
            }
        }  

        /// <summary>
        /// Inverts layer selection for RowCount rows from VirtualRow, batched; the start is clamped
        /// into the table and rows past the end are skipped, so row 98 with count 5 in 100 objects
        /// toggles rows 98 and 99.
        /// </summary>
        private void ToggleSelections(int VirtualRow, int RowCount)
        {
            VirtualRow = Math.Max(VirtualRow, 0);
            VirtualRow = Math.Min(VirtualRow, _VirtualRowCount - 1);

            _layer.BeginSelection();
            for (int i = VirtualRow; i < VirtualRow + RowCount; i++)
            {
                if (i >= 0 && i < _layer.ObjectCount)
                {
                    bool old = _layer.IsSelected(i);
                    _layer.SelectObject(i, !old);
                }
            }
            _layer.EndSelection();
        }

        /// <summary>
        /// Works on the grid rows of the loaded window, not on virtual rows.
        /// </summary>
        private bool VScrollbarVisible()
        {
            int gridtop = _grid1.GetViewportTopRow(0);
            int gridbottom = _grid1.GetViewportBottomRow(0);

            return (gridtop != 0 || gridbottom < _grid1.ActiveSheet.RowCount);
        }

        /// <summary>
        /// Works on grid columns, the same way as the vertical check.
        /// </summary>
        private bool HScrollbarVisible()
        {
            int gridleft = _grid1.GetViewportLeftColumn(0);
            int gridright = _grid1.GetViewportRightColumn(0);

            return (gridleft != 0 || gridright < _grid1.ActiveSheet.ColumnCount);
        }

        /// <summary>
        /// The top row is saved as a virtual row so the position survives a window change.
        /// </summary>
        private void SaveTopLeftCell()
        {
            _SavedLeftColumn = _grid1.GetViewportLeftColumn(0);
            _SavedTopRow = VirtualRowFromGridRow(_grid1.GetViewportTopRow(0));
        }

        /// <summary>
        /// Converts the saved virtual row back to a grid row of the current window.
        /// </summary>
        private void RestoreTopLeftCell()
        {
            _grid1.SetViewportLeftColumn(0, _SavedLeftColumn);
            _grid1.SetViewportTopRow(0, GridRowFromVirtualRow(_SavedTopRow));
        }

        #endregion

        /// <summary>
        /// Average of horizontal and vertical DPI from a Graphics created and disposed on each
        /// read.
        /// </summary>
        private float GridDpi
        {
            get
            {
                Graphics grfx = _grid1.CreateGraphics();
                float dpi = (grfx.DpiX + grfx.DpiY) / 2.0f;
                grfx.Dispose();
                return dpi;
            }
        }

        /// <summary>
        /// Reads the letter each column position gets from the sheet's Letters auto text, then
        /// switches auto text to Blank so the headers show only the labels InitColumn sets.
        /// </summary>
        private void CreateColumnLetters()
        {
            _ColumnLetters = new string[_layer.Columns.Count];
            _grid1.ActiveSheet.ColumnHeaderAutoText = HeaderAutoText.Letters;
            for (int i = 0; i < _layer.Columns.Count; i++)
            {
               _ColumnLetters[i] = _grid1.ActiveSheet.GetColumnAutoText(i);
            }
            _grid1.ActiveSheet.ColumnHeaderAutoText = HeaderAutoText.Blank;
        }

        /// <summary>
        /// Empty string for positions outside the letter table.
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
        /// Position of a letter, or -1 when no column has it.
        /// </summary>
        private int ColumnPositionFromLetter(string letter)
        {
            for (int i = 0; i < _ColumnLetters.Length; ++i)
            {
                if (_ColumnLetters[i] == letter)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Reads the display value together with its minimum and maximum for the bar renderer.
        /// </summary>
        private BarColumnData GetBarColumnData(int row, int column)
        {
            decimal min, max;
            decimal val = _layer.GetDisplayValue(row, column, out min, out max);

            return new BarColumnData(val, min, max);
        }

        /// <summary>
        /// Display value plus the minimum and maximum GetDisplayValue returns with it; stored as
        /// the cell value of bar columns.
        /// </summary>
        internal struct BarColumnData
        {
            public decimal Value;
            public decimal Minimum;
            public decimal Maximum;

            public BarColumnData(
                decimal v,
                decimal min,
                decimal max)
            {
                Value = v;
                Minimum = min;
                Maximum = max;
            }
        }


        #region locking mechanism

        /// <summary>
        /// Locks or unlocks a handler; only ColumnWidthChangedHandler has a flag, so other values
        /// change nothing.
        /// </summary>
        private void LockEventHandler(LockableEventHandler eh, bool LockTheHandler)
        {
            if (eh == LockableEventHandler.ColumnWidthChangedHandler)
            {
                _ColumnWidthChangedHandlerLocked = LockTheHandler;
            }
        }

        /// <summary>
        /// Reports the lock flag; false for handlers without one.
        /// </summary>
        private bool IsEventHandlerLocked(LockableEventHandler eh)
        {
            if (eh == LockableEventHandler.ColumnWidthChangedHandler)
            {
                return _ColumnWidthChangedHandlerLocked;
            }
            return false;
        }

        /// <summary>
        /// Reports whether the handler is running; false for handlers without a flag.
        /// </summary>
        private bool IsEventHandlerRunning(LockableEventHandler eh)
        {
            if (eh == LockableEventHandler.ColumnWidthChangedHandler)
            {
                return _ColumnWidthChangedHandlerRunning;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Checks a grid row index, not a virtual row.
        /// </summary>
        private bool IsValidRow(int RowIndex)
        {
            return RowIndex >= 0 && RowIndex < _grid1.ActiveSheet.RowCount;
        }

        /// <summary>
        /// Raises ShowContextMenu unless the menu is locked; a click in the row header passes -1 as
        /// column.
        /// </summary>
        protected virtual  void PopupContextMenu(int Row, int Column, bool RowHeader, bool ColumnHeader)
        {
            if (!_ContextMenuLocked)
            {
                int columnIndex = (RowHeader ? -1 : Column);
                raise_ShowContextMenu(columnIndex);
            }
        }

        /// <summary>
        /// ClearAllSelections runs first, so no old range stays visible whichever way the toggle
        /// goes.
        /// </summary>
        protected virtual void RowColumnHeaderClicked()
        {
            // left click into the corner header:
            // if any rows are selected, all are unselected, otherwise all are selected.
            ClearAllSelections();

            if (_layer.IsAnySelected())
            {
                _layer.SelectAll(false);
            }
            else
            {
                _layer.SelectAll(true);
                // Selecting all objects also marks every grid column as selected.
                SelectAllColumns();
            }
            selectionStatistics_update();
        }

        /// <summary>
        /// Pending messages are processed before the range is read; a single row is then toggled,
        /// while several rows are all selected in one batch.
        /// </summary>
        protected virtual void RowHeadersSelected()
        {
            // one or more row header cells were selected

            System.Windows.Forms.Application.DoEvents();

            if (_SelectedRange.FirstRow == _SelectedRange.LastRow)
            {
                bool old = _layer.IsSelected(_SelectedRange.FirstRow);
                _layer.SelectObject(_SelectedRange.FirstRow, !old);
            }
            else
            {
                _layer.BeginSelection();
                for (int i = _SelectedRange.FirstRow; i <= _SelectedRange.LastRow; i++)
                {
                    _layer.SelectObject(i, true);
                }
                _layer.EndSelection();
            }
        }

        protected void RedrawGrid()
        {
            _grid1.Refresh();
        }

        /// <summary>
        /// Rewrites the loaded rows between firstRow and lastRow, where -1/-1 means all objects; a
        /// range wholly outside the window returns at once. With window 200..399, a change of
        /// 350..450 rewrites rows 350..399. Errors roll back the transaction and are rethrown.
        /// </summary>
        private void RefreshRegion(int firstRow, int lastRow)
        {
            if (firstRow == -1 && lastRow == -1)
            {
                firstRow = 0;
                lastRow = _layer.ObjectCount - 1;
            }

            int virtFirstGridRow = this.FirstVirtualRowInGrid();
            int virtLastGridRow = this.LastVirtualRowInGrid();
            if ((lastRow < virtFirstGridRow) || (firstRow > virtLastGridRow))
            {
                // outside loaded data range. nothing has to be refreshed.
                return;
            }

            _layer.StartTransaction(null);
            try
            {
                for (int i = firstRow; i <= lastRow; i++)
                {
                    if (IsDataLoaded(i))
                    {
                        LayerRowToGrid(i);
                    }
                }
                optimizeRowHeights();
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Reapplies selection highlight: null means every loaded row, otherwise only those given
        /// object indices that are loaded. Cell editing is stopped first.
        /// </summary>
        private void UpdateSelection(int[] ObjectIndices)
        {
            _grid1.StopCellEditing();

            _layer.StartTransaction(null);

            if (ObjectIndices == null)
            {
                for (int j = FirstVirtualRowInGrid(); j <= LastVirtualRowInGrid(); j++)
                {
                    ApplySelectionAppearance(GridRowFromVirtualRow(j), _layer.IsSelected(j));
                }
            }
            else
            {
                for (int i = 0; i < ObjectIndices.Length; i++)
                {
                    if (IsDataLoaded(ObjectIndices[i]))
                    {
                        ApplySelectionAppearance(GridRowFromVirtualRow(ObjectIndices[i]), _layer.IsSelected(ObjectIndices[i]));
                    }
                }
            }

            _layer.CommitTransaction();
        }

        /// <summary>
        /// Refreshes the whole row header whichever objects changed.
        /// </summary>
        private void UpdateDistrictingLocks(int[] ObjectIndices)
        {
            OptimizeRowHeaderWidth();
            _grid1.ActiveSheet.RowHeader.Columns[0].Invalidate();
        }

        /// <summary>
        /// Applies the layer width to the grid column while the width handler is locked, so the
        /// change is not stored back; skipped while that handler is itself storing widths.
        /// </summary>
        protected void RefreshColumnWidth(Column column)
        {
            if (IsEventHandlerRunning(LockableEventHandler.ColumnWidthChangedHandler))
            {
                return;
            }

            LockEventHandler(LockableEventHandler.ColumnWidthChangedHandler, true);
            _grid1.ActiveSheet.Columns[column.Index].Width = (float)UnitConverter.MmToPixel(column.DisplayWidth / 100, GridDpi);
            optimizeColumnHeaderHeight();
            LockEventHandler(LockableEventHandler.ColumnWidthChangedHandler, false);
        }

        /// <summary>
        /// The label ends as the name plus the column letter, as in InitColumn, and the header
        /// height is fitted to the new text.
        /// </summary>
        protected void RefreshColumnName(Column column)
        {
            _grid1.ActiveSheet.Columns[column.Index].Label = column.Name;
            _grid1.ActiveSheet.Columns[column.Index].Label = column.Name + " (" + this.ColumnLetterFromPosition(column.Index) + ")";
            optimizeColumnHeaderHeight();
        }

        protected void RefreshColumnVisible(Column column)
        {
            _grid1.ActiveSheet.Columns[column.Index].Visible = column.IsVisible;
        }

        /// <summary>
        /// Same lock rule as InitColumn.
        /// </summary>
        protected void RefreshColumnLock(Column column)
        {
            if ((column.DisplayStyle == ColumnDisplayStyle.Absolute &&
                column.CalculationMode == ColumnCalculationMode.Standard))
            {
                _grid1.ActiveSheet.Columns[column.Index].Locked = column.IsLocked;
            }
            else
            {
                _grid1.ActiveSheet.Columns[column.Index].Locked = true;
            }
        }

        /// <summary>
        /// Decimal places change formatted text, so the column's loaded values are rewritten.
        /// </summary>
        protected void RefreshColumnDecCount(Column column)
        {
            LayerColumnToGrid(column.Index);
        }

        /// <summary>
        /// Updates the maximum input length of a text column's cell type.
        /// </summary>
        protected void RefreshColumnLength(Column column)
        {
            TextCellType colCellType = (TextCellType)_grid1.ActiveSheet.Columns[column.Index].CellType;
            if (colCellType != null)
            {
                colCellType.MaxLength = column.Length;
            }
        }

        /// <summary>
        /// Separators change formatted text, so the column's loaded values are rewritten.
        /// </summary>
        protected void RefreshColumnShowSeparator(Column column)
        {
            LayerColumnToGrid(column.Index);
        }

        /// <summary>
        /// Only text cell types carry the multi-line flag.
        /// </summary>
        protected void RefreshColumnMultiLine(Column column)
        {
            FarPoint.Win.Spread.Column sheetColumn = _grid1.ActiveSheet.Columns[column.Index];
            if (sheetColumn.CellType is FarPoint.Win.Spread.CellType.TextCellType)
            {
                ((FarPoint.Win.Spread.CellType.TextCellType)sheetColumn.CellType).Multiline = column.MultiLine;
            }
        }

        /// <summary>
        /// The colour is applied to every grid row of the column and passed to a bar renderer if
        /// there is one.
        /// </summary>
        protected void RefreshColumnTextcolor(Column column)
        {
            int rowCount = _grid1.ActiveSheet.RowCount;
            if (rowCount > 0)
            {
                _grid1.ActiveSheet.Cells[0, column.Index, rowCount-1, column.Index].ForeColor = column.Textcolor;
            }
            UpdateBarColumnRendererColors(column.Index);
        }

        protected void RefreshColumnBackcolor(Column column)
        {
            int rowCount =_grid1.ActiveSheet.RowCount;
            if (rowCount > 0)
            {
                _grid1.ActiveSheet.Cells[0, column.Index, rowCount-1, column.Index].BackColor = column.Backcolor;
            }
            UpdateBarColumnRendererColors(column.Index);
        }

        protected void RefreshColumnBarColor(Column column)
        {
            UpdateBarColumnRendererColors(column.Index);
        }

        /// <summary>
        /// A display style change can switch between numeric and bar rendering, so the column is
        /// configured again before its values are rewritten.
        /// </summary>
        protected void RefreshColumnDisplayStyle(Column column)
        {
            InitColumn(column.Index);
            LayerColumnToGrid(column.Index);
        }

        /// <summary>
        /// The calculation mode changes the values and whether the column may be edited.
        /// </summary>
        protected void RefreshColumnCalculationMode(Column column)
        {
            LayerColumnToGrid(column.Index);
            if ((column.DisplayStyle == ColumnDisplayStyle.Absolute &&
                column.CalculationMode == ColumnCalculationMode.Standard))
            {
                _grid1.ActiveSheet.Columns[column.Index].Locked = column.IsLocked;
            }
            else
            {
                _grid1.ActiveSheet.Columns[column.Index].Locked = true;
            }
        }

        /// <summary>
        /// A new font can change row height, and the colours are applied again afterwards.
        /// </summary>
        protected void RefreshColumnFont(Column column)
        {
            _grid1.ActiveSheet.Columns[column.Index].Font = column.TableFont;
            OptimizeRowHeight();
            RefreshColumnTextcolor(column);
            RefreshColumnBackcolor(column);
        }

        /// <summary>
        /// Absolute columns show raw values, so changed sums, averages and extrema are rewritten
        /// only for other display styles.
        /// </summary>
        protected void RefreshColumnAdditionChanged(Column column)
        {
            if (column.DisplayStyle != ColumnDisplayStyle.Absolute)
            {
                LayerColumnToGrid(column.Index);
            }
        }

        protected void RefreshColumnAverageChanged(Column column)
        {
            if (column.DisplayStyle != ColumnDisplayStyle.Absolute)
            {
                LayerColumnToGrid(column.Index);
            }
        }

        protected void RefreshColumnExtremaChanged(Column column)
        {
            if (column.DisplayStyle != ColumnDisplayStyle.Absolute)
            {
                LayerColumnToGrid(column.Index);
            }
        }

        /// <summary>
        /// Applies a format dialog result to one or more columns in one transaction. Only fields
        /// marked as touched are written, so editing several columns at once changes just what the
        /// user changed; hyperlink and link settings act on the first column only.
        /// </summary>
        private void ApplyColumnProperties(ColumnPropertiesDialogResult FmtRes, Column[] columns)
        {
            _layer.StartTransaction("TA_Column_ChangeProps");
            try
            {
                if (FmtRes.HyperLinkTouched)
                {
                    if (FmtRes.HyperLink)
                    {
                        columns[0].Layer.HyperLinkColumn = columns[0];
                    }
                    else
                    {
                        columns[0].Layer.HyperLinkColumn = null;
                    }
                }

                // The type changes first, so the text and numeric branches below test the new
                // type.
                if (FmtRes.ColumnTypeTouched)
                {
                    for (int i = 0; i < columns.Length; i++)
                    {
                        columns[i].Type = FmtRes.ColumnType;
                    }
                }

                for (int i = 0; i < columns.Length; i++)
                {
                    if (columns[i].Type == LayerColumnType.Text)
                    {
                        if (FmtRes.MultiLineTouched)
                        {
                            columns[i].MultiLine = FmtRes.MultiLine;
                        }
                        if (FmtRes.LengthTouched)
                        {
                            SetColumnLength(columns[i], FmtRes.Length);
                        }
                    }

                    if (columns[i].IsNumeric)
                    {
                        if (FmtRes.ShowSeparatorTouched)
                        {
                            columns[i].ShowSeparator = FmtRes.ShowSeparator;
                        }
                        if (FmtRes.DisplayStyleTouched)
                        {
                            columns[i].DisplayStyle = FmtRes.DisplayStyle;
                        }
                        if (FmtRes.DecimalPlacesTouched)
                        {
                            columns[i].DecimalPlaces = FmtRes.DecimalPlaces;
                        }
                    }

                    if (FmtRes.CalculationModeTouched)
                    {
                        // unlinking and formula must be set before changing the calculation mode
                        if (FmtRes.CalculationMode == ColumnCalculationMode.User)
                        {
                            if (columns[i].IsLinkedIn)
                            {
                                columns[i].Unlink();
                            }
                            if (columns[i].FormulaString != FmtRes.Formula)
                            {
                                columns[i].FormulaString = FmtRes.Formula;
                            }
                        } else
                        if (FmtRes.CalculationMode == ColumnCalculationMode.Addition
                            || FmtRes.CalculationMode == ColumnCalculationMode.CumulativeUpwards
                            || FmtRes.CalculationMode == ColumnCalculationMode.Average
                            || FmtRes.CalculationMode == ColumnCalculationMode.Extrema)
                        {
                            // Aggregating modes also drop an existing link before the mode
                            // changes.
                            if (columns[i].IsLinkedIn)
                            {
                                columns[i].Unlink();
                            }
                        }
                        columns[i].CalculationMode = FmtRes.CalculationMode;
                    }

                    if (FmtRes.ColumnFontTouched)
                    {
                        columns[i].TableFont = FmtRes.ColumnFont;
                    }

                    if (FmtRes.TextcolorTouched)
                    {
                        columns[i].Textcolor = FmtRes.Textcolor;
                    }

                    if (FmtRes.BackcolorTouched)
                    {
                        columns[i].Backcolor = FmtRes.Backcolor;
                    }

                    if (FmtRes.PositiveBarColorTouched)
                    {
                        columns[i].PositiveBarColor = FmtRes.PositiveBarColor;
                    }

                    if (FmtRes.NegativeBarColorTouched)
                    {
                        columns[i].NegativeBarColor = FmtRes.NegativeBarColor;
                    }

                    if (FmtRes.TitleTouched)
                    {
                        columns[i].Name = FmtRes.Title;
                    }

                    if (FmtRes.IsLockedTouched)
                    {
                        columns[i].IsLocked = FmtRes.IsLocked;
                    }

                    if (FmtRes.IndexedTouched)
                    {
                        columns[i].Indexed = FmtRes.Indexed;
                    }

                    if (FmtRes.PrefixTouched)
                    {
                        columns[i].Prefix = FmtRes.Prefix;
                    }

                    if (FmtRes.SuffixTouched)
                    {
                        columns[i].Suffix = FmtRes.Suffix;
                    }
                }

                if (FmtRes.LinkTouched)
                {
                    // Standard as link mode removes an existing link; any other mode links the
                    // first column to the chosen source column, loading the source layer for that
                    // time when it is not open locally.
                    if (FmtRes.LinkColumnCalculationMode == ColumnCalculationMode.Standard)
                    {
                        if (columns[0].IsLinkedIn)
                        {
                            columns[0].Unlink();
                        }
                    }
                    else
                    {
                        Layer linkSourceLayer = FmtRes.LinkSourceLayer;
                        bool m_loadedTemporary = false;
                        if (!linkSourceLayer.IsLocalOpen)
                        {
                            linkSourceLayer.Project.LoadResource(linkSourceLayer);
                            m_loadedTemporary = true;
                        }

                        Column linkSource = linkSourceLayer.Columns[FmtRes.LinkSourceColumnKey];
                        if (linkSource == null
                            && FmtRes.LinkColumnCalculationMode == ColumnCalculationMode.CumulativeUpwards)
                        {
                            // special case: ObjectId is used in "CumulativeUpwards", so don't expect any columnKey!
                            linkSource = linkSourceLayer.Columns[0];
                        }

                        LinkColumn(FmtRes, columns[0], linkSource);

                        if (m_loadedTemporary)
                        {
                            linkSourceLayer.Project.CloseResource(linkSourceLayer);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _layer.RollbackTransaction();
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// An AlreadyInUse failure shows a message; other application errors leave the length
        /// unchanged without one.
        /// </summary>
        private void SetColumnLength(Column column, int length)
        {
            try
            {
                column.Length = length;
            }
            catch (RegioApplicationException ex)
            {
                if (ex.Reason == ExceptionReason.AlreadyInUse)
                {
                    GuiMessages.ShowError(GuiManager.StringTable.Get("Msg_ErrSetIdColumnWidth"));
                }
            }
        }

        #region copy/paste

        // helper function to find destination columns for copy/paste
        // return vals: index of actual layer of destination column; gets values from either column SELECTION or active gridcell
        private int[] GetPasteDestColumns(int SrcColumnCount, int DestColInx)
        {
            // Returns one slot per clipboard column holding the target layer column, or -1 to skip
            // it. Targets come, in order of priority, from a multi-cell range, selected whole
            // columns, a right-clicked header (first clipboard column only) or the active column
            // rightwards. Three clipboard columns at active column 8 of 10 give [8, 9, -1]; with
            // column 9 input-locked they give [8, -1, -1].
            int count = 0;  // this is the counter of the loops
            int[] dest_Cols = new int[SrcColumnCount];

            if (_SelectedRange.HasMultipleCells)
            {
                //1. multiple cells in selected input range

                for (int j = _SelectedRange.FirstCol; j <= _SelectedRange.LastCol; j++)
                {
                    // Range columns beyond the clipboard width are not used.
                    if (count >= SrcColumnCount) // clipboard data too wide - clip data width and paste first n columns.

                        break;
                    if (_layer.Columns[j].IsInputLocked)
                    {
                        dest_Cols[count] = -1;
                    }
                    else
                    {
                        dest_Cols[count] = j;

                    }
                    count++;
                } // end for

                // Clipboard columns beyond the range width get -1 and are skipped.
                for (int i = count; i < SrcColumnCount; i++)  // clipboard data is wider than selected table range
                {
                    dest_Cols[i] = -1; // these values are skipped
                }
            }
            else
            {
                Column[] columns = GetSelectedColumns();
                if (columns.Length != 0)
                {
                    //2. columns selected
                    for (int j = 0; j < columns.Length; j++)
                    {
                        if (count >= SrcColumnCount)
                            break;

                        dest_Cols[count] = (columns[j].IsInputLocked) ? -1 : columns[j].Index;
                        count++;
                    }
                    for (int i = count; i < SrcColumnCount; i++)
                    {
                        dest_Cols[i] = -1;
                    }
                }
                else if (_RightClickInColumnHeader && IsValidColumn(DestColInx))
                {
                    // 3. No columns selected, the user pasted by right clicking into a column header:
                    // only the first column of the clipboard is pasted into the destination column.

                    dest_Cols[0] = (_layer.Columns[DestColInx].IsInputLocked) ? -1 : DestColInx;

                    for (int i = 1; i < SrcColumnCount; i++)
                    {
                        dest_Cols[i] = -1;
                    }
                }
                else
                {
                    // 4. No columns selected. I.e. the user made a single click into a cell. 
                    // Then I paste the complete clipboard, to the right in relation to the destination cell.

                    for (int i = _grid1.ActiveSheet.ActiveColumnIndex; i < _grid1.ActiveSheet.ColumnCount; i++)
                    {
                        if (count >= SrcColumnCount)
                            break;
                        dest_Cols[count] = (_layer.Columns[i].IsInputLocked) ? -1 : _layer.Columns[i].Index;
                        count++;
                    }
                    for (int i = count; i < SrcColumnCount; i++)
                    {
                        dest_Cols[i] = -1;
                    }
                }
            }

            return dest_Cols;
        }

        // Get the layer key and the copied rows and columns from current selection
        private void CopyDataToClipboard(int columnIndex)
        {
            // Chooses what to copy in priority order: an initialized selection range, selected
            // whole columns sorted by index so the clipboard follows table order, a right-clicked
            // column, otherwise the active cell. The layer builds two strings in each case: the
            // raw one goes into the private format, the other becomes plain text.
            string rawClipData = "";
            string showClipData = "";
            string[] copiedColKeys = null;
            int[] copiedObjKeys = null;

            _layer.StartTransaction(null);
            try
            {
                if (_SelectedRange.Initialized)
                {
                    // selected range
                    int startRow = _SelectedRange.FirstRow;
                    int rowCount = _SelectedRange.LastRow - _SelectedRange.FirstRow + 1;

                    int startCol = _SelectedRange.FirstCol;
                    int colCount = _SelectedRange.LastCol - _SelectedRange.FirstCol + 1;

                    rawClipData = _layer.GetClipboardString(startRow, startCol, rowCount, colCount, true, false);
                    showClipData = _layer.GetClipboardString(startRow, startCol, rowCount, colCount, true, true);
 
                    copiedColKeys = new string[colCount];
                    for (int i = startCol; i < startCol + colCount; i++)
                    {
                        copiedColKeys[i - startCol] = this._layer.Columns[i].Key;
                    }

                    // Object keys of the copied rows are recorded with the column keys, so the
                    // CopiedLayerData names the source cells.
                    copiedObjKeys = new int[rowCount];
                    for (int i = startRow; i < startRow + rowCount; i++)
                    {
                        copiedObjKeys[i - startRow] = this._layer.GetObjectKey(i);

                    }
                }
                else
                {
                    Column[] columnsToCopy = GetSelectedColumns();
                    if (columnsToCopy.Length != 0)
                    {
                        Array.Sort(columnsToCopy, new ColumnIndexComparer());

                        rawClipData = _layer.GetClipboardString(columnsToCopy, false, true);
                        showClipData = _layer.GetClipboardString(columnsToCopy, true, true);

                        copiedColKeys = new string[columnsToCopy.Length];
                        for (int i = 0; i < columnsToCopy.Length; i++)
                        {
                            copiedColKeys[i] = columnsToCopy[i].Key;
                        }

                        copiedObjKeys = _layer.GetAllObjectKeys();
                    }
                    else if (_RightClickInColumnHeader && IsValidColumn(columnIndex))
                    {
                        rawClipData = _layer.GetClipboardString(new Column[] { _layer.Columns[columnIndex] }, false, true);
                        showClipData = _layer.GetClipboardString(new Column[] { _layer.Columns[columnIndex] }, true, true);

                        copiedColKeys = new string[1];
                        copiedColKeys[0] = _layer.Columns[columnIndex].Key;

                        copiedObjKeys = Layer.GetAllObjectKeys();
                    }
                    else
                    {
                        int activeGridRow = VirtualRowFromGridRow(_grid1.ActiveSheet.ActiveRowIndex);
                        int activeCol = _grid1.ActiveSheet.ActiveColumnIndex;

                        rawClipData = _layer.GetClipboardString(activeGridRow, activeCol, 1, 1, true, false);
                        showClipData = _layer.GetClipboardString(activeGridRow, activeCol, 1, 1, true, true);

                        copiedColKeys = new string[1];
                        copiedColKeys[0] = Layer.Columns[activeCol].Key;

                        copiedObjKeys = new int[1];
                        copiedObjKeys[0] = Layer.GetObjectKey(activeGridRow);
                    }
                }
            }
            catch
            {
                _layer.RollbackTransaction();
            }
            finally
            {
                _layer.CommitTransaction();
            }

            // Nothing goes onto the clipboard when no data was gathered.
            if (rawClipData == "")
            {
                return;
            }
            try
            {
                CopiedLayerData copCont = new CopiedLayerData();
                copCont.LayerKey = _layer.Key;
                copCont.ObjectKeys = copiedObjKeys;
                copCont.ColumnKeys = copiedColKeys;

                DataObject dtObj = new DataObject();

                // Plain text and both private formats travel in one data object.
                dtObj.SetText(showClipData);

                dtObj.SetData(LayerTableControl.clipContent_RawData, new ClipboardContent(rawClipData));
                dtObj.SetData(LayerTableControl.clipContent_LayerRefData, copCont);

                Clipboard.SetDataObject(dtObj);
            }
            catch
            {
                GuiMessages.ShowError(GuiStrings.ErrMsg_CopyToClipboardFailed);
            }
        }

        // The column index is passed when a user pastes into a column header.
        private void PasteDataFromClipboard(int columnIndex)
        {
            // Pastes clipboard text into the layer line by line, with cells split by
            // ClipboardStringProcessor; the private raw format is preferred over plain text.
            // Target rows are a multi-cell range, all rows for selected columns or a right-clicked
            // header, or else the active row to the end. Pasting stops at the last target row, so
            // three lines pasted at active row 10 fill rows 10, 11 and 12.
            IDataObject dtObj = Clipboard.GetDataObject();
            if (dtObj == null)
                return;

            if (!(dtObj.GetDataPresent(DataFormats.Text) || dtObj.GetDataPresent(LayerTableControl.clipContent_RawData)))
            {
                return;
            }

            // A paste needs an active cell even when a selection decides the targets.
            if (_grid1.ActiveSheet.ActiveCell == null) return;

            int firstRow = -1;
            int lastRow = -1;

            if (_SelectedRange.HasMultipleCells)
            {
                firstRow = _SelectedRange.FirstRow;
                lastRow = _SelectedRange.LastRow;
            }
            else
            {
                Column[] selectedColumns = GetSelectedColumns();
                if (selectedColumns.Length != 0)
                {
                    firstRow = 0;
                    lastRow = _layer.ObjectCount - 1;
                }
                else if (_RightClickInColumnHeader && IsValidColumn(columnIndex))
                {
                    firstRow = 0;
                    lastRow = _layer.ObjectCount - 1;
                    // The header flag is used once and cleared here.
                    _RightClickInColumnHeader = false;
                }
                else
                {
                    firstRow = VirtualRowFromGridRow(_grid1.ActiveSheet.ActiveRowIndex);
                    lastRow = _layer.ObjectCount - 1;
                }
            }

            if (firstRow == -1 || lastRow == -1) return;

            string bufferText = null;
            if (dtObj.GetDataPresent(LayerTableControl.clipContent_RawData))
            {
                bufferText = ((ClipboardContent)dtObj.GetData(LayerTableControl.clipContent_RawData)).Content;
            }
            else
            {
                bufferText = (string)dtObj.GetData(DataFormats.UnicodeText);
            }
            if (bufferText == null || bufferText.Length == 0) return;

            ClipboardStringProcessor reader = new ClipboardStringProcessor(bufferText);

            string line;
            int maxColCount = 0;
            int srcRowCount = 0;

            // line by line
            line = reader.ReadLine();
            // A first pass counts the lines and the widest line, which sizes the destination list;
            // the reader is then rewound.
            while (line != null)
            {
                srcRowCount++;

                string[] firstCells = reader.GetColumnsOfLine(line);
                maxColCount = Math.Max(maxColCount, firstCells.Length);

                line = reader.ReadLine();

            } // end of while
            
            reader.StartFromBeginning();

            if (maxColCount == 0 || srcRowCount == 0)
                return;

            // One destination slot per clipboard column, -1 where the value is skipped.
            int[] destLayerColumns = GetPasteDestColumns(maxColCount, columnIndex);
            ArrayList al = new ArrayList();
            for (int i = 0; i < destLayerColumns.Length; i++)
            {
                if (destLayerColumns[i] != -1)
                {
                    al.Add(_layer.Columns[destLayerColumns[i]]);
                }
            }
            Column[] destColumns = (Column[])al.ToArray(typeof(Column));

            int rIndex = firstRow;
            object objwerte = null;
            CancelEventArgs csEvArgs = new CancelEventArgs(false);

            Progress progress = null;
            if (srcRowCount > 100)
            {
                 progress = new Progress("Progress_SetValues", 1, srcRowCount, 0);
                _layer.Application.Raise_ProgressStart(progress);
            }
            int writtenRows = 0;

            _layer.BeginSetValues(null);

            try
            {
                // line by line
                int colCount;
                string[] columns = null;
                int count = 0;
                line = reader.ReadLine();
                while (line != null)
                {
                    if (rIndex > lastRow)
                    {
                        break;
                    }

                    count++;

                    columns = reader.GetColumnsOfLine(line);
                    colCount = columns.Length;

                    for (int j = 0; j < columns.Length; j++)
                    {
                        if (destLayerColumns[j] != -1)
                        {
                            if (GuiTools.CheckIfValueChangeIsAllowed(_layer, rIndex, destLayerColumns[j], columns[j], false))
                            {

                                Column col = _layer.Columns[destLayerColumns[j]];
                                // Numeric targets turn non-empty text they cannot convert into 0;
                                // empty strings pass through unchanged.
                                if (col.IsNumeric && !col.CanConvert(columns[j]) && columns[j] != "")
                                {
                                    objwerte = 0;
                                }
                                else
                                {
                                    objwerte = columns[j];
                                }

                                csEvArgs.Cancel = false;
                                // Subscribers to BeforePasteValue can refuse single cells; the
                                // same event args are reset for each cell.
                                raise_BeforePasteValue(_layer, rIndex, destLayerColumns[j], csEvArgs);
                                if (!csEvArgs.Cancel)
                                {
                                    try
                                    {
                                        _layer.SetValue(rIndex, destLayerColumns[j], objwerte);
                                    }
                                    catch
                                    {
                                        // values that cannot be set are skipped
                                    }
                                }
                            }
                        }
                    }

                    // The target row advances even when every cell of the line was skipped.
                    rIndex++;
                    writtenRows++;

                    line = reader.ReadLine();
                    if (progress != null)
                    {
                        progress.Value = count;
                        _layer.Application.Raise_ProgressStep(progress);
                        if (progress.Cancelled) break;
                    }
                } // end of while
            }
            catch (Exception ex)
            {
                _layer.RollbackTransaction();
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _layer.EndSetValues();

                if (progress != null)
                {
                    _layer.Application.Raise_ProgressReset(progress);
                }
                // Row heights are fitted for the rows written, counted from the active grid row.
                optimizeRowHeights(_grid1Sheet1.ActiveRowIndex, writtenRows);
            }
        }

        #endregion

        #region form events

        /// <summary>
        /// Each raise method calls the public event only when it has subscribers.
        /// </summary>
        private void raise_BeginEditCell(Layer layer, int ObjectIndex, int ColumnIndex, CancelEventArgs e)
        {
            if (BeginEditCell != null)
            {
                BeginEditCell(layer, ObjectIndex, ColumnIndex, e);
            }
        }

        private void raise_BeforePasteValue(Layer layer, int ObjectIndex, int ColumnIndex, CancelEventArgs e)
        {
            if (BeforePasteValue != null)
            {
                BeforePasteValue(layer, ObjectIndex, ColumnIndex, e);
            }
        }

        private void raise_ShowContextMenu(int columnIndex)
        {
            if (ShowContextMenu != null)
            {
                ShowContextMenu(columnIndex, this);
            }
        }

        private void raise_ActiveCellChanged()
        {
        }

        public event GuiComponentAccessor.BeginEditCellHandler BeginEditCell;
        public event GuiComponentAccessor.BeforePasteValueHandler BeforePasteValue;
        /// <summary>
        /// Receives the column index, -1 for none, and the control asking for the menu.
        /// </summary>
        public delegate void ShowContextMenuHandler(int columnIndex, LayerTableControl sender);

        public event ShowContextMenuHandler ShowContextMenu;

        public event MyFpSpread.TableZoomChangedHandler TableZoomChanged;

        /// <summary>
        /// Refuses editing for locked, linked, formula and aggregated columns by leaving edit mode
        /// at once, then lets BeginEditCell subscribers cancel. A numeric editor gets a length
        /// limit of 16 characters plus the decimal places and one more, so 2 decimals allow 19, and
        /// a key filter.
        /// </summary>
        protected virtual void handle_MyFpSpread_EditModeOn(object sender, EventArgs e)
        {
            int selectedRow = VirtualRowFromGridRow(_grid1.ActiveSheet.ActiveCell.Row.Index);
            int selectedCol = _grid1.ActiveSheet.ActiveCell.Column.Index;

            Column col = _layer.Columns[selectedCol];

            if (col.IsLocked || col.IsLinkedIn || col.CalculationMode == ColumnCalculationMode.User || col.IsAggregatedFromBelow)
            {
                _grid1.EditMode = false;
                return;
            }

            CancelEventArgs cancelArgs = new CancelEventArgs(false);
            raise_BeginEditCell(_layer, selectedRow, selectedCol, cancelArgs);
            if (cancelArgs.Cancel)
            {
                _grid1.EditMode = false;
                return;
            }

            Control ctrl = _grid1.EditingControl;
            if (ctrl != null && _grid1.ActiveSheet.ActiveCell.Column.CellType is MyNumericCellType)
            {
                _EditingControl = (FarPoint.Win.Spread.CellType.GeneralEditor)ctrl;

                int decimalPlaces = this._layer.Columns[_grid1.ActiveSheet.ActiveCell.Column.Index].DecimalPlaces;
                int maxLength =  decimalPlaces>0 ? 16 + decimalPlaces + 1 : 16;
                _EditingControl.MaximumLength = maxLength ;
                
                _EditingControl.KeyPress += new KeyPressEventHandler(handle_EditingControl_KeyPress);
            }
            _IsInEditMode = true;
        }

        /// <summary>
        /// Detaches the key filter from the editor saved in handle_MyFpSpread_EditModeOn.
        /// </summary>
        protected virtual void handle_MyFpSpread_EditModeOff(object sender, EventArgs e)
        {
            if (_EditingControl != null)
            {
                _EditingControl.KeyPress -= new KeyPressEventHandler(handle_EditingControl_KeyPress);
                _EditingControl = null;
            }
            _IsInEditMode = false;
        }

        /// <summary>
        /// F2 enters edit mode, Ctrl+Z undoes the last layer change, and every other key goes to
        /// NavigateOnKeyDown; nothing happens without a layer.
        /// </summary>
        protected virtual void handle_MyFpSpread_KeyDown(object sender, KeyEventArgs e)
        {
            if (_layer == null) return;

            if (_grid1.ActiveSheet.ActiveCell != null && _IsInEditMode)
            {
                if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return)
                {
                    string text = _grid1.ActiveSheet.ActiveCell.Text;
                }
            }

            if (e.KeyCode == Keys.F2)
            {
                if (!_grid1.EditMode)
                {
                    _grid1.EditMode = true;
                }
                return;
            }
 

            if (e.Control && e.KeyCode == Keys.Z)
            {
                _layer.Undo();
                return;
            }
            NavigateOnKeyDown(e);
        }

        /// <summary>
        /// Dialog keys the grid reports on their own go through the same navigation.
        /// </summary>
        protected virtual void handle_MyFpSpread_DialogKeyDown(Keys keyData)
        {
            if (_layer == null)
                return;
            NavigateOnKeyDown(new KeyEventArgs(keyData));
        }

        /// <summary>
        /// Each wheel event scrolls exactly one row, up for a positive delta, whatever its size.
        /// </summary>
        protected virtual void handle_MyFpSpread_MouseWheeled(int delta)
        {
            if (_layer == null)
                return;
            int gridRow = VirtualRowFromGridRow(_grid1.GetViewportTopRow(0));
            if (delta > 0)
            {
                gridRow--;
            }
            else
            {
                gridRow++;
            }

            SetTopRow(gridRow);
        }

        /// <summary>
        /// Follows scrolling done by the grid itself by moving to the matching virtual row, which
        /// may reload the window; when the grid reaches its row 0 while earlier rows exist, one
        /// more row up is taken so scrolling continues past the window start.
        /// </summary>
        protected virtual void handle_MyFpSpread_TopChange(object sender, FarPoint.Win.Spread.TopChangeEventArgs e)
        {
            if (_TopChangeEventDisabled) return;

            SetTopRow(VirtualRowFromGridRow(e.NewTop));
            if (e.NewTop == 0 && VirtualRowFromGridRow(e.NewTop) > 0)
            {
                SetTopRow(VirtualRowFromGridRow(e.NewTop) - 1);
            }
            return;
        }

        /// <summary>
        /// Right click: keeps the selection when the click is inside it, moves the active cell (a
        /// header click goes to row 0 of that column and marks a header click for the clipboard),
        /// then opens the context menu. Left click on a cell starts a new selection range anchored
        /// at that cell and makes it active.
        /// </summary>
        protected virtual void handle_MyFpSpread_CellClicked(object sender, FarPoint.Win.Spread.CellClickEventArgs e)
        {
            if (_layer == null)
            {
                return;
            }
            if (e.Button == MouseButtons.Right)
            {
                _RightClickInColumnHeader = false;

                bool ac = IsInSelectedRange(e.Row, e.Column);

                if (!ac)
                {
                    ClearAllSelections();
                }

                if (!e.RowHeader && !e.ColumnHeader)
                {
                    SetActiveCell(VirtualRowFromGridRow(e.Row), e.Column);
                }
                else if (e.ColumnHeader && this._layer.ObjectCount>0)
                {
                    SetActiveCell(0, e.Column);
                    _RightClickInColumnHeader = true;
                }

                PopupContextMenu(VirtualRowFromGridRow(e.Row), e.Column, e.RowHeader, e.ColumnHeader);
            }

            if (e.Button != MouseButtons.Left) return;

            if (!e.ColumnHeader && !e.RowHeader)
            {
                ClearAllSelections();
                int virtRow = VirtualRowFromGridRow(e.Row);
                _SelectedRange.Initialize(virtRow, e.Column, _VirtualRowCount, _grid1.ActiveSheet.ColumnCount);

                SetActiveCell(virtRow, e.Column);
            }

            _ColumnSelection_StartCol = -1;
        }

        /// <summary>
        /// Each double click on a header sorts by that column: ascending first, then alternating
        /// descending and ascending.
        /// </summary>
        protected virtual void handle_MyFpSpread_ColumnDoubleClicked(int Column, MouseEventArgs e)
        {
            Column[] columns = new Column[] { _layer.Columns[Column] };

            ColumnSortInfo csi = GetColumnSortInfo(columns[0].Key);
            if (csi != null)
            {
                switch (csi.LastSortType)
                {
                    case ColumnSortType.None:
                        _layer.SortTable(columns, ColumnSortMode.Ascending);
                        csi.LastSortType = ColumnSortType.Up;
                        break;

                    case ColumnSortType.Up:
                        _layer.SortTable(columns, ColumnSortMode.Descending);
                        csi.LastSortType = ColumnSortType.Down;
                        break;

                    case ColumnSortType.Down:
                        _layer.SortTable(columns, ColumnSortMode.Ascending);
                        csi.LastSortType = ColumnSortType.Up;
                        break;
                }
            }
        }

        /// <summary>
        /// Writes a value edited in the grid into the layer. Strings are trimmed; refused changes
        /// and failures put the layer's value back into the cell. The owner column and trimmed
        /// values are written back too, so the cell shows what the layer holds.
        /// </summary>
        protected virtual void handle_MyFpSpread_Change(object sender, FarPoint.Win.Spread.ChangeEventArgs e)
        {
            int virtualRow = VirtualRowFromGridRow(e.Row);
            int column = e.Column;
            object value = null;

            try
            {
                bool garbage = false; // set when the value was trimmed

                if (value == null)
                {
                    value = _grid1.ActiveSheet.GetValue(e.Row, e.Column);
                }

                if (value is string)
                {
                    if (((string)value).StartsWith(" ") || ((string)value).EndsWith(" "))
                    {
                        garbage = true;
                    }
                    value = ((string)value).Trim();
                }

                if (!GuiTools.CheckIfValueChangeIsAllowed(_layer, virtualRow, column, value, true))
                {
                    LayerValueToGrid(virtualRow, column);
                    return;
                }

                _layer.SetValue(virtualRow, column, value);

                if (column == _layer.OwnerColumnIndex || garbage) // trimmed values have to be written back to the grid
                {
                    LayerValueToGrid(virtualRow, column);
                }
                optimizeRowHeights(e.Row, 1);
            }
            catch (RegioApplicationException ex)
            {
                // write back old value
                LayerValueToGrid(virtualRow, column);

                // AlreadyInUse is shown as a hint that the ID exists; other application errors
                // only restore the cell.
                if (ex.Reason == ExceptionReason.AlreadyInUse)
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("Msg_IdExists"));
                }

            }
            catch (Exception ex)
            {
                LayerValueToGrid(virtualRow, column);
                GuiMessages.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Moves the selection's moving corner to the cell the grid is selecting, with the row in
        /// virtual coordinates.
        /// </summary>
        protected virtual void handle_MyFpSpread_SelectionChanging(object sender, FarPoint.Win.Spread.SelectionChangingEventArgs e)
        {
            if (e == null || e.Range == null) return;
            _SelectedRange.PutRows(VirtualRowFromGridRow(e.CurrentRow) - _SelectedRange.VariableRow);
            _SelectedRange.PutCols(e.CurrentColumn - _SelectedRange.VariableCol);
            selectionStatistics_update();
        }

        /// <summary>
        /// Stores widths dragged in the grid as layer DisplayWidth in hundredths of a millimetre,
        /// so 25.37 mm becomes 2537. Skipped while RefreshColumnWidth writes; the running flag
        /// keeps RefreshColumnWidth out meanwhile. Only the first column of each changed extent is
        /// stored, and an error ends the loop quietly.
        /// </summary>
        protected virtual void handle_MyFpSpread_ColumnWidthChanged(object sender, FarPoint.Win.Spread.ColumnWidthChangedEventArgs e)
        {
            if (IsEventHandlerLocked(LockableEventHandler.ColumnWidthChangedHandler))
            {
                return;
            }
            _ColumnWidthChangedHandlerRunning = true;

            _layer.StartTransaction("TA_Column_ChangeDisplayWidth");
            try
            {
                foreach (ColumnWidthChangeExtents col in e.ColumnList)
                {
                    float ValDisplayWidth = (float)UnitConverter.PixelToMm(_grid1.ActiveSheet.Columns[col.FirstColumn].Width, GridDpi) * 100;
                    _layer.Columns[col.FirstColumn].DisplayWidth = (int)ValDisplayWidth;
                }
            }
            catch
            {
                // probably an invalid length value
                return;
            }

            finally
            {
                _ColumnWidthChangedHandlerRunning = false;
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Width and height changes alter what fits in view, so the scrollbars are fitted again.
        /// </summary>
        protected virtual void handle_MyFpSpread_ColumnWidthChange(object sender, FarPoint.Win.Spread.ColumnWidthChangedEventArgs e)
        {
            InitScrollbars();
        }

        protected virtual void handle_MyFpSpread_RowHeightChange(object sender, FarPoint.Win.Spread.RowHeightChangedEventArgs e)
        {
            InitScrollbars();
        }

        /// <summary>
        /// Keeps _ActiveRow and _ActiveCol in step with the sheet's active cell and raises the
        /// active-cell events, unless that handling is switched off.
        /// </summary>
        private void handle_MyFpSpread_Sheet1_PropertyChanged(object sender, FarPoint.Win.Spread.SheetViewPropertyChangeEventArgs e)
        {
            if (e.PropertyName.Equals("ActiveCell") && _ActiveCellChangedEventEnabled)
            {
                _ActiveRow = VirtualRowFromGridRow(_grid1.ActiveSheet.ActiveRowIndex);
                _ActiveCol = _grid1.ActiveSheet.ActiveColumnIndex;
                RaiseActiveCellChanged(_ActiveRow, _ActiveCol);

                GuiComponentAccessor.Instance.Raise_ActiveCellChanged(Layer);
            }
        }

        /// <summary>
        /// Stretches the grid to the control's height. When the control grows while the last row is
        /// visible, the view moves up one row so the extra space shows an earlier row; a -1 virtual
        /// row leaves the top unchanged. Scrollbars and row labels are refreshed afterwards.
        /// </summary>
        private void handle_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
        {
            this.SuspendLayout();
            _grid1.Location = new Point(0, 0);

            int oldTopRow = _grid1.GetViewportTopRow(0);
            int oldHeight = _grid1.Height;
            _grid1.Height = this.Height;

            if (_VirtualRowCount > 0 &&
                LastVirtualRowVisible() &&
                oldHeight < _grid1.Height)
            {
                int vIndex = VirtualRowFromGridRow(oldTopRow - 1);
                if (vIndex != -1)
                {
                    SetTopRow(vIndex);
                }
            }

            InitScrollbars();
            UpdateGridRowNumbers();
            this.ResumeLayout();
        }

        /// <summary>
        /// While scrolling, a tooltip shows the 1-based top row with group separators, so value
        /// 1233 shows as 1,234 in an English culture; EndScroll hides it. ThumbTrack moves no rows,
        /// so dragging the thumb loads nothing until it is released; other scroll events move the
        /// top row without writing the value back into the scrollbar.
        /// </summary>
        protected virtual void handle_VScrollbar_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
        {
            if (e.Type == ScrollEventType.EndScroll)
            {
                _ToolTip.Hide(_vScrollBar1);
            }
            else
            {
                string val = (e.NewValue + 1).ToString("N0");
                if (_ToolTip.GetToolTip(_vScrollBar1) != val)
                {
                    _ToolTip.Show(val, _vScrollBar1, 0, 0, 10000);
                }
            }

            if (e.Type == ScrollEventType.ThumbTrack) return;

            if (e.Type != ScrollEventType.EndScroll)
            {
                if (_IsInEditMode && _grid1.ActiveSheet.ActiveCell != null)
                {
                    int row = _grid1.ActiveSheet.ActiveCell.Row.Index;
                    int col = _grid1.ActiveSheet.ActiveCell.Column.Index;

                    _grid1.ActiveSheet.Cells[row, col].BackColor = _grid1.ActiveSheet.Cells[row, col].BackColor;
                }
                _SetScrollbarValueWhenSetTopRow = false;
                SetTopRow(e.NewValue);
                _SetScrollbarValueWhenSetTopRow = true;
            }
        }


        /// <summary>
        /// Filters typing in numeric editors: backspace, plus, minus, digits and the current
        /// culture's decimal separator pass, every other character is dropped.
        /// </summary>
        private void handle_EditingControl_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)System.Windows.Forms.Keys.Back || e.KeyChar == '-' || e.KeyChar == '+')
            {
                e.Handled = false;
                return;
            }

            bool flagDigit = char.IsDigit(e.KeyChar);
            string Decimalseperator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            bool flagDecimal = (Decimalseperator.IndexOf(e.KeyChar) != -1);

            // only digits and the decimal separator are allowed
            if (!flagDigit && !flagDecimal)
                e.Handled = true;
        }

        #endregion

        /// <summary>
        /// Runs once: releases designer components when disposing, then the header font and the
        /// grid, and detaches the layer, which closes its resource.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            if (_Disposed) return;


            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            _HeaderLabelFont.Dispose();

            _grid1.Dispose();
            DetachLayer();

            base.Dispose(disposing);
            GC.SuppressFinalize(this);
            _Disposed = true;
        }



        #region Component Designer generated code


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._grid1 = new MyFpSpread();
            this._grid1Sheet1 = new FarPoint.Win.Spread.SheetView();
            this._vScrollBar1 = new System.Windows.Forms.VScrollBar();
            ((System.ComponentModel.ISupportInitialize)(this._grid1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._grid1Sheet1)).BeginInit();
            this.SuspendLayout();
            // 
            // Grid1
            // 
            this._grid1.AutoClipboard = true;
            this._grid1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
            this._grid1.Location = new System.Drawing.Point(0, 0);
            this._grid1.Name = "Grid1";
            this._grid1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this._grid1Sheet1});
            this._grid1.Size = new System.Drawing.Size(136, 136);
            this._grid1.TabIndex = 0;
            this._grid1.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;

            // 
            // FpSpread1.Sheet1
            // 
            this._grid1Sheet1.Reset();
            this._grid1Sheet1.RowHeader.Columns.Default.Resizable = false;
            this._grid1Sheet1.SheetName = "Sheet1";
            // 
            // _vScrollBar1
            // 
            this._vScrollBar1.Location = new System.Drawing.Point(152, 16);
            this._vScrollBar1.Name = "_vScrollBar1";
            this._vScrollBar1.Size = new System.Drawing.Size(16, 72);
            this._vScrollBar1.TabIndex = 1;

            this.Controls.Add(this._vScrollBar1);
            this.Controls.Add(this._grid1);
            this.Name = "GridControl";
            this.Size = new System.Drawing.Size(176, 160);

            ((System.ComponentModel.ISupportInitialize)(this._grid1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._grid1Sheet1)).EndInit();

            this.ResumeLayout(false);
        }
        #endregion


        /// <summary>
        /// Requires the District feature and an owner layer, then creates an empty scenario at the
        /// given column.
        /// </summary>
        internal void NewAggregation(int destColumnIndex)
        {
            if (!FeatureManager.SupportsFeature("District"))
            {
                return;
            }

            if (_layer.OwnerLayer == null)
            {
                return;
            }

            _layer.CreateEmptyScenario(destColumnIndex);
        }

        /// <summary>
        /// Makes the first given column the layer's owner column when it is an alternative owner
        /// column; other input is ignored.
        /// </summary>
        internal void ActivateAggregation(Column[] columns)
        {
            if (!FeatureManager.SupportsFeature("District"))
            {
                return;
            }

            if (columns == null || columns.Length == 0)
            {
                return;
            }

            if (columns[0].IsAlternativeOwnerColumn)
            {
                _layer.OwnerColumn = columns[0];
            }
        }

        /// <summary>
        /// Requires the District feature, then calls CloneScenario on the owner layer with the
        /// destination column.
        /// </summary>
        internal void DuplicateActiveAggregation(int destColumnIndex)
        {
            if (!FeatureManager.SupportsFeature("District"))
            {
                return;
            }

            _layer.OwnerLayer.CloneScenario(null, destColumnIndex);
        }

        /// <summary>
        /// Layout is suspended while the territory is created and resumed even when creation
        /// throws.
        /// </summary>
        internal void CreateTerritoryFromColumn(int destColumnIndex)
        {
            if (!FeatureManager.SupportsFeature("District"))
            {
                return;
            }

            try
            {
                this.SuspendLayout();
                _layer.CreateTerritoryFromColumn(null, destColumnIndex);
            }
            finally
            {
                this.ResumeLayout();
            }
        }
    }
}
