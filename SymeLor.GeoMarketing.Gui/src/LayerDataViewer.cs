/*
 * Shows a layer's items in a grid that holds only a sliding window of rows. _GridRowCount grid
 * rows (200 by default) are filled from the sorted layer view starting at item
 * _FirstVirtualRowInGrid, and every item index (a "virtual row") maps to a grid row by subtracting
 * that offset. The grid's own vertical scrollbar is off; a separate VScrollBar spans all items.
 * It, the wheel, key and top-change handlers all lead to SetTopRow, which reloads the window
 * through ReloadData when the rows to show are not loaded. Active cell and selection are kept in
 * virtual rows and projected back onto the grid after each reload.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Column = SymeLor.GeoMarketing.Api.Column;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Grid control that displays the data of a layer.
	/// </summary>
	internal class LayerDataViewer : UserControl
	{
		/// <summary>
		/// Designer container; Dispose releases it only when called with disposing set.
		/// </summary>
		protected System.ComponentModel.Container components;
		
		private VScrollBar _vScrollBar1;

		/// <summary>
		/// Set at the end of Dispose so a second Dispose call returns at once.
		/// </summary>
		private bool _Disposed;

		/// <summary>
		/// Size of the loaded window. A layer with more items gets this many grid rows plus one
		/// hidden row; a smaller layer gets exactly its item count.
		/// </summary>
		private const int DEF_GRID_ROW_COUNT = 200;

		/// <summary>
		/// Raised from the sheet's ActiveCell property change; the row argument is a virtual row,
		/// the column a grid column index.
		/// </summary>
		public delegate void ActiveCellChangedHandler(int ActiveRow, int ActiveCol);
		public event ActiveCellChangedHandler ActiveCellChanged;

		/// <summary>
		/// Reset to the default by SetRowCount and lowered to the item count when there are fewer
		/// items; it is also the first dimension of _ReloadBuffer.
		/// </summary>
		private int _GridRowCount = DEF_GRID_ROW_COUNT;   // Number of rows that can be displayed
		private int _VirtualRowCount;       // Number of items
		/// <summary>
		/// -1 means no window is loaded; CanDisplayData then returns false, so the next SetTopRow
		/// reloads.
		/// </summary>
		private int _FirstVirtualRowInGrid = -1; // First item loaded in the limited grid
		/// <summary>
		/// Set while this class moves the viewport itself, so Handle_MyFpSpread_TopChange does not
		/// re-enter SetTopRow for that move.
		/// </summary>
		private bool _TopChangeEventDisabled;
		/// <summary>
		/// Cleared by NavigateOnKeyDown so that SetActiveCell, through UpdateActiveCell, does not
		/// redraw the selection until the key handling has finished.
		/// </summary>
		private bool _UpdateGridSelectionEnabled = true;

		/// <summary>
		/// Active cell as a virtual row and a column, clamped by SetActiveCell and refreshed by the
		/// sheet's ActiveCell change handler.
		/// </summary>
		private int _ActiveRow = -1;
		private int _ActiveCol = -1;
		private int _SavedTopRow = -1;
		private int _SavedLeftColumn = -1;
		/// <summary>
		/// While false, SetActiveCell ignores every call.
		/// </summary>
		private bool _SetActiveCellEnabled = true;
		private bool _ActiveCellChangedEventEnabled = true;
		/// <summary>
		/// Cleared by the scrollbar handler so SetTopRow does not write a value back into the
		/// scrollbar that raised the event.
		/// </summary>
		private bool _SetScrollbarValueWhenSetTopRow = true;

		/// <summary>
		/// Selection in virtual rows, so it survives window reloads; DetachLayer sets it to null
		/// and AttachLayer recreates it.
		/// </summary>
		private SelectedRange _SelectedRange;

		/// <summary>
		/// Drag state of header selection: the anchor column or row, and the last one reached
		/// during the drag. -1 means no drag is active. The row pair holds virtual rows.
		/// </summary>
		int _ColumnSelection_StartCol = -1;
		int _ColumnSelection_SelectingCol = -1;
		int _RowSelection_StartRow = -1;
		int _RowSelection_SelectingRow = -1;

		/// <summary>
		/// Whole-column selections captured before a reload or an active-cell change;
		/// RestoreSelectedColumnIndices reapplies them, because the sheet's selection does not
		/// carry across a reload.
		/// </summary>
		private int[] _SavedSelectedColumnIndices;

		protected Layer _Layer;

		protected MyFpSpread _MyFpSpread;
		private SheetView _MyFpSpread_Sheet1;
		/// <summary>
		/// Spreadsheet-style header letters per column index, captured once per layer by
		/// CreateColumnLetters and appended to each column label.
		/// </summary>
		private string[] _ColumnLetters;
		/// <summary>
		/// Indexed [grid row, column]; ReloadData fills all of it and writes it to the sheet in one
		/// SetArray call.
		/// </summary>
		private object[,] _ReloadBuffer;
		private Font _HeaderLabelFont;

		//--------------------------------------------------------------------------------
		//
		//--------------------------------------------------------------------------------
		private enum ColumnSortType
		{
			None,
			Up,
			Down,
		}

		/// <summary>
		/// Sort state per column key; UpdateColumnSortInfo creates one entry per key with None.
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

		/// <summary>
		/// Looked up by column key with a linear search in GetColumnSortInfo.
		/// </summary>
		private Collection<ColumnSortInfo> _ColumnSortInfo;
		/// <summary>
		/// Source of every displayed cell value. AttachLayer creates it with no sort columns; a
		/// column-header double-click replaces it with a view sorted on that column.
		/// </summary>
		private SortedLayerView _SortedLayerView;
		//--------------------------------------------------------------------------------

		public LayerDataViewer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Multi-range selection lets whole-column ranges, added one column at a time by the
			// header handlers, coexist in the sheet.
			_MyFpSpread.ActiveSheet.OperationMode = OperationMode.Normal;
			_MyFpSpread.ActiveSheet.SelectionPolicy = SelectionPolicy.MultiRange;
			_MyFpSpread.EditModeReplace = true; //Supply an new edit value to cell instead of adding to original one

			_MyFpSpread.VisualStyles = FarPoint.Win.VisualStyles.Auto;

			// Remove F2 and Key down from InputMap_Editing
			// In Key down we have to handle the active Cell ourself because layer core
			// does not support random access to item.
			FarPoint.Win.Spread.InputMap inputMap1 = _MyFpSpread.GetInputMap(InputMapMode.WhenAncestorOfFocused);
			// Up is removed for the same reason as Down, and Delete so the grid's own Delete
			// action does not run; NavigateOnKeyDown handles the arrow keys on virtual rows.
			Keystroke keystroke1 = new Keystroke(Keys.F2, Keys.None, false);
			Keystroke keystroke2 = new Keystroke(Keys.Down, Keys.None, false);
			Keystroke keystroke3 = new Keystroke(Keys.Up, Keys.None, false);
			Keystroke keystroke4 = new Keystroke(Keys.Delete, Keys.None, false);
			inputMap1.Put(keystroke1, SpreadActions.None);
			inputMap1.Put(keystroke2, SpreadActions.None);
			inputMap1.Put(keystroke3, SpreadActions.None);
			inputMap1.Put(keystroke4, SpreadActions.None);

			_Disposed = false;
			_VirtualRowCount = 0;
			_FirstVirtualRowInGrid = -1;
			_UpdateGridSelectionEnabled = true;
			_ActiveRow = -1;
			_ActiveCol = -1;

			// Sets the default window size before Init sizes the sheet and the reload buffer.
			SetDefGridRowCount();
			_HeaderLabelFont = new Font("MS Sans Serif", 8F);

			// The grid's Normal cursor is set to the plain arrow.
			_MyFpSpread.GetRootWorkbook().SetCursor(CursorType.Normal, Cursors.Arrow);
			_MyFpSpread.RowSplitBoxPolicy = SplitBoxPolicy.Always;
			_MyFpSpread.ColumnSplitBoxPolicy = SplitBoxPolicy.AsNeeded;

			_SelectedRange = new SelectedRange();

			InitListeners();
			// Starts with an empty grid; InitRowHeaderRenderer does nothing until a layer is
			// attached.
			Init(0, 0);
		}

		/// <summary>
		/// The order matters: the resource is loaded before any data is read,
		/// _FirstVirtualRowInGrid is reset so the first SetTopRow forces a reload, letters are
		/// created before InitColumn builds labels from them, and OptimizeRowHeight runs after
		/// InitColumn has set the column fonts it reads. Attaching a layer with the same key as the
		/// current one does not detach it first.
		/// </summary>
		public void AttachLayer(Layer layer)
		{
			// When LayerDataViewer is used for subLayer, we have
			// to detach it before attach. Otherwise we get into
			// multi-thread conflict.
			if (_Layer != null && _Layer.Key != layer.Key)
			{
				DetachLayer();
			}

			if (_SelectedRange == null)
			{
				_SelectedRange = new SelectedRange();
			}

			layer.Project.LoadResource(layer);
			_Layer = layer;

			_FirstVirtualRowInGrid = -1;
			// A null sort-column argument gives the unsorted view.
			_SortedLayerView = _Layer.GetSortedView(null);
			
			Init(_Layer.ObjectCount, _Layer.Columns.Count);
			CreateColumnLetters();
			UpdateColumnSortInfo();

			for (int i = 0; i < _Layer.Columns.Count; i++)
			{
				InitColumn(i);
			}

			// SetTopRow(0) loads the first window, and the active cell then goes to the first cell
			// of the first item.
			OptimizeRowHeight();

			if (_MyFpSpread.ActiveSheet.RowCount > 0)
			{
				SetTopRow(0);
				if (_MyFpSpread.ActiveSheet.ColumnCount > 0)
				{
					SetActiveCell(0, 0);
				}
			}
		}

		/// <summary>
		/// Closes the layer's resource and clears the selection state; the selection handlers need
		/// a new AttachLayer before they can run again.
		/// </summary>
		public void DetachLayer()
		{
			if (_Layer != null)
			{
				_Layer.Project.CloseResource(_Layer);
				_SelectedRange = null;
				_Layer = null;			
			}
		}

		public Layer Layer
		{
			get 
			{ 
				return _Layer; 
			}
		}

		/// <summary>
		/// Virtual index of the first visible row: with _FirstVirtualRowInGrid 400 and viewport top
		/// grid row 100 it returns 500.
		/// </summary>
		public int GetTopRow()
		{
			return _FirstVirtualRowInGrid + _MyFpSpread.GetViewportTopRow(0);
		}

		/// <summary>
		/// Clamps the row to [0, item count - 1]. When the window does not cover a full screen from
		/// that row, it reloads around it, then rewrites the row labels, refits the header width,
		/// reprojects the selection and the active cell onto the new window without raising
		/// ActiveCellChanged, and finally scrolls the viewport with TopChange suppressed.
		/// </summary>
		public void SetTopRow(int row)
		{
			if (row >= _VirtualRowCount)
			{
				row = _VirtualRowCount - 1;
			}

			// With zero items the first clamp gives -1, which this step raises to 0.
			if (row < 0)
			{
				row = 0;
			}

			if (!CanDisplayData(row))
			{
				// Column selections are captured before the reload, so UpdateGridSelection can
				// restore them afterwards.
				SaveSelectedColumnIndices();
				ReloadData(row);
				UpdateGridRowNumbers();
				OptimizeRowHeaderWidth();
				UpdateGridSelection();
				UpdateActiveCell(false);
			}

			int gridRow = GridRowFromVirtualRow(row);

			_TopChangeEventDisabled = true;
			_MyFpSpread.SetViewportTopRow(0, gridRow);
			_TopChangeEventDisabled = false;

			if (_SetScrollbarValueWhenSetTopRow)
			{
				// The scrollbar takes the top row the grid actually shows, converted back to a
				// virtual row, rather than the requested row.
				int gridRowIndex = _MyFpSpread.GetViewportTopRow(0);
				_vScrollBar1.Value = VirtualRowFromGridRow(gridRowIndex);
			}
		}

		/// <summary>
		/// Scrolls only when the row is outside the visible range, so a visible row keeps the
		/// current viewport.
		/// </summary>
		public void BringIntoView(int row)
		{
			if (IsVirtualRowVisible(row))
			{
				return;
			}

			SetTopRow(row);
		}

		public void ActivateCell(int row, int column)
		{
			BringIntoView(row);
			SetActiveCell(row, column);
		}

		/// <summary>
		/// The row is returned as a virtual row; the column is the grid column index, which matches
		/// the layer column index.
		/// </summary>
		public void GetActiveCell(out int row, out int column)
		{
			row = VirtualRowFromGridRow(_MyFpSpread.ActiveSheet.ActiveRowIndex);
			column = _MyFpSpread.ActiveSheet.ActiveColumnIndex;
		}

		/// <summary>
		/// Only whole-column ranges (Row == -1) count; cell and row ranges are skipped. An index
		/// appears once for each range that contains it.
		/// </summary>
		public int[] GetSelectedColumnIndices()
		{
			ArrayList colIdx = new ArrayList();
			for (int i = 0; i < _MyFpSpread.ActiveSheet.SelectionCount; i++)
			{
				CellRange selectedCell = _MyFpSpread.ActiveSheet.GetSelection(i);
				if (selectedCell.Row == -1 && selectedCell.Column != -1)
				{
					for (int j = selectedCell.Column; j < selectedCell.Column + selectedCell.ColumnCount; j++)
					{
						colIdx.Add(j);
					}
				}
			}
			return (int[])colIdx.ToArray(typeof(int));
		}

		/// <summary>
		/// Rebuilds the grid from the current sorted view and keeps the same top row index.
		/// </summary>
		public void RefreshAll()
		{
			ReInitialize();
		}

		public SortedLayerView SortedLayerView
		{
			get 
			{
				return _SortedLayerView; 
			}
		}

		#region InitListeners
		/// <summary>
		/// Wires every grid, sheet, scrollbar and layout event to this class; the constructor runs
		/// it once.
		/// </summary>
		private void InitListeners()
		{
			Layout += new LayoutEventHandler(Handle_Layout);
			_vScrollBar1.Scroll += new ScrollEventHandler(Handle_VScrollbar_Scroll);

			_MyFpSpread.ColumnWidthChanged += new FarPoint.Win.Spread.ColumnWidthChangedEventHandler(Handle_MyFpSpread_ColumnWidthChange);
			_MyFpSpread.RowHeightChanged += new RowHeightChangedEventHandler(Handle_MyFpSpread_RowHeightChange);
			_MyFpSpread.KeyDown += new KeyEventHandler(Handle_MyFpSpread_KeyDown);
			_MyFpSpread.MouseWheeled += new MyFpSpread.MouseWheelHandler(Handle_MyFpSpread_MouseWheeled);
			_MyFpSpread.SelectionChanging += new SelectionChangingEventHandler(Handle_MyFpSpread_SelectionChanging);
			_MyFpSpread.TopChange += new TopChangeEventHandler(Handle_MyFpSpread_TopChange);
			_MyFpSpread.CellClicked += new CellClickEventHandler(Handle_MyFpSpread_CellClicked);
			_MyFpSpread.ColumnDoubleClicked += new MyFpSpread.RowColumnDoubleClickedHandler(Handle_MyFpSpread_ColumnDoubleClicked);
			_MyFpSpread.DialogKeyDown += new MyFpSpread.DialogKeyDownHandler(Handle_MyFpSpread_DialogKeyDown);
			_MyFpSpread_Sheet1.PropertyChanged += new SheetViewPropertyChangeEventHandler(Handle_MyFpSpread_Sheet1_PropertyChanged);
            
			_MyFpSpread.ColumnsSelected += new MyFpSpread.SelectionHandler(Handle_MyFpSpread_ColumnsSelected);
			_MyFpSpread.ColumnSelecting += new MyFpSpread.SelectionHandler(Handle_MyFpSpread_ColumnSelecting);
			_MyFpSpread.AfterColumnsSelecting += new MyFpSpread.SelectionHandler(Handle_MyFpSpread_AfterColumnsSelecting);
			_MyFpSpread.RowsSelected += new MyFpSpread.SelectionHandler(Handle_MyFpSpread_RowsSelected);
			_MyFpSpread.RowSelecting += new MyFpSpread.SelectionHandler(Handle_MyFpSpread_RowSelecting);
			_MyFpSpread.QuerySelectionScroll += new MyFpSpread.SelectionScrollHandler(Handle_MyFpSpread_QuerySelectionScroll);
		}

		/// <summary>
		/// Runs while a header-selection drag goes past the edge of the grid. Horizontally it
		/// scrolls 1, 2 or 3 columns; vertically 1, 10 or 40 rows. Each column or row passed is
		/// then fed to the selecting handlers so the drag selection grows with the scroll.
		/// </summary>
		private void Handle_MyFpSpread_QuerySelectionScroll(MyFpSpread.ScrollDirectionType st,MyFpSpread.ScrollDelta sd) 
		{
			int scrollVal = 0;
			//HANDLE HORIZONTAL SCROLL
			if ((st == MyFpSpread.ScrollDirectionType.Left)||(st == MyFpSpread.ScrollDirectionType.Right)) 
			{
				int newLeftColumnIndex = 0;
				switch(sd) 
				{
					case MyFpSpread.ScrollDelta.Small:
						scrollVal = 1;break;
					case MyFpSpread.ScrollDelta.Medium:
						scrollVal = 2;break;
					case MyFpSpread.ScrollDelta.Large:
						scrollVal = 3;break;
				}

				if (st == MyFpSpread.ScrollDirectionType.Left)
				{
					newLeftColumnIndex = (_MyFpSpread.GetViewportLeftColumn(0) - scrollVal) > 0?(_MyFpSpread.GetViewportLeftColumn(0) - scrollVal):0;
					_MyFpSpread.SetViewportLeftColumn(0, newLeftColumnIndex);
					// Walks left from one column before the last one reached, down to the new left
					// column, adding each.
					int startColumn = Math.Max(0,this._ColumnSelection_SelectingCol - 1);
					for (int i=startColumn;i>=newLeftColumnIndex;i--) 
					{
						Handle_MyFpSpread_ColumnSelecting(i, null);
					}
				}
				else if (st == MyFpSpread.ScrollDirectionType.Right)
				{
					// Scrolls right by scrollVal only while the viewport's right edge stays inside
					// the column count; otherwise the right-most visible column becomes the left
					// one.
					if ((this._MyFpSpread.GetViewportRightColumn(0) + scrollVal) < this._MyFpSpread.ActiveSheet.Columns.Count)
						newLeftColumnIndex = (_MyFpSpread.GetViewportLeftColumn(0) + scrollVal);
					else
						newLeftColumnIndex = _MyFpSpread.GetViewportRightColumn(0);

					this._MyFpSpread.SetViewportLeftColumn(0, newLeftColumnIndex);
					// Both ends are clamped to the last column index: with selecting column 5,
					// Medium (2) and 20 columns it adds columns 6 and 7.
					int startColumn = Math.Min(this._ColumnSelection_SelectingCol + 1, this._MyFpSpread.ActiveSheet.Columns.Count - 1); 
					int endColumn = Math.Min(this._ColumnSelection_SelectingCol + scrollVal, this._MyFpSpread.ActiveSheet.Columns.Count-1);
					for (int i=startColumn;i<=endColumn;i++) 
					{
						this.Handle_MyFpSpread_ColumnSelecting(i, null);
					}
				}
			}

			//HANDLE VERTICAL SCROLL
			if ((st == MyFpSpread.ScrollDirectionType.Up) || (st == MyFpSpread.ScrollDirectionType.Down)) 
			{
				int newTopRowIndex = 0;
				// Scroll steps for rows are counted in virtual rows, from the item now shown at
				// the top.
				int currentVirtualTopRowIndex = VirtualRowFromGridRow(_MyFpSpread.GetViewportTopRow(0));
				// SCROLL HANDLER vals
				switch(sd) 
				{
					case MyFpSpread.ScrollDelta.Small:
						scrollVal = 1;break;
					case MyFpSpread.ScrollDelta.Medium:
						scrollVal = 10;break;
					case MyFpSpread.ScrollDelta.Large:
						scrollVal = 40;break;
				}

				if (st == MyFpSpread.ScrollDirectionType.Up)
				{
					newTopRowIndex = (currentVirtualTopRowIndex - scrollVal) > 0?(currentVirtualTopRowIndex - scrollVal):0;	
					this.SetTopRow(newTopRowIndex);
					int selectingRow = this._RowSelection_SelectingRow - 1;
					int endRow =  this._RowSelection_SelectingRow - scrollVal;
					for (int i = selectingRow; i >= endRow && i >= 0; i--) 
					{
						this.Handle_MyFpSpread_RowSelecting(this.GridRowFromVirtualRow(i), null);
					}
				}
				else if (st == MyFpSpread.ScrollDirectionType.Down)
				{
					// SetTopRow clamps this to the last item, so the upper bound here can be the
					// item count itself.
					newTopRowIndex = Math.Min( (currentVirtualTopRowIndex + scrollVal), this._VirtualRowCount);
					this.SetTopRow(newTopRowIndex);
					int selectingRow = this._RowSelection_SelectingRow + 1;
					int endRow =  Math.Min(this._RowSelection_SelectingRow + scrollVal, this._VirtualRowCount - 1);
					for (int i = selectingRow; i <= endRow; i++) 
					{
						if (i > this._VirtualRowCount) 
						{
							break;
						}

						// Passes virtual rows directly, so rows outside the loaded window still
						// extend the selection.
						this.Handle_MyFpSpread_vRowSelecting(i ,null);
					}
				}
			}
		}

		/// <summary>
		/// Converts a grid row from a row-header drag into a virtual row before extending the
		/// selection.
		/// </summary>
		private void Handle_MyFpSpread_RowSelecting(int RowOrColumn, System.Windows.Forms.MouseEventArgs e) 
		{
			int virtualRow = this.VirtualRowFromGridRow(RowOrColumn);
			this.Handle_MyFpSpread_vRowSelecting(virtualRow, e);
		}

		/// <summary>
		/// Selects the run between the anchor row and the given virtual row: anchor 10 and row 7
		/// gives 4 rows, 7..10; row 14 gives 5 rows, 10..14. Only the part inside the loaded window
		/// is selected in the grid; if none of it is loaded, both grid ends are -1 and nothing is
		/// added.
		/// </summary>
		private void Handle_MyFpSpread_vRowSelecting(int vRowOrColumn, System.Windows.Forms.MouseEventArgs e) 
		{
			// Don't update selection if selecting row was not initialized
			if (_RowSelection_StartRow == -1 || vRowOrColumn == this._RowSelection_SelectingRow) 
			{
				return;
			}

			int numOfSelectedRows = 0;
			int tmpActiveVRow = -1;
			if (vRowOrColumn <= _RowSelection_StartRow)
			{
				numOfSelectedRows = _RowSelection_StartRow - vRowOrColumn + 1;
				tmpActiveVRow = vRowOrColumn;
			} 
			else 
			{
				numOfSelectedRows = vRowOrColumn - _RowSelection_StartRow + 1;
				tmpActiveVRow = _RowSelection_StartRow;
			}

			// Save selecting row for next usage
			_RowSelection_SelectingRow = vRowOrColumn;

			int startGridRow = -1;
			int endGridRow = -1;

			GridRangeFromVirtualRange(tmpActiveVRow, tmpActiveVRow + numOfSelectedRows - 1, out startGridRow, out endGridRow);

			// Should use AddSelection in a loop instead of only one call to AddSelection,
			// because in some cases couldn't display full number range if calling AddSelection only
			// one time
			_MyFpSpread.ActiveSheet.ClearSelection();
			for (int i = startGridRow; i <= endGridRow; i++)
			{
				_MyFpSpread.ActiveSheet.AddSelection(i, -1, 1, 0);
			}

			// Passes the step from the range's moving row to the new row, so _SelectedRange also
			// covers rows that are not loaded.
			_SelectedRange.PutRows(vRowOrColumn - _SelectedRange.VariableRow);
		}

		/// <summary>
		/// Mouse-down on a row header: a right click keeps the current selection. A left click
		/// clears everything, anchors the drag at that row, selects it, and sets _SelectedRange to
		/// that row across all columns.
		/// </summary>
		private void Handle_MyFpSpread_RowsSelected(int RowOrColumn, System.Windows.Forms.MouseEventArgs e) 
		{
			int virtualRow = this.VirtualRowFromGridRow(RowOrColumn);

			if (e.Button == MouseButtons.Right)
				return;

			this._SelectedRange.Clear();
			this._MyFpSpread.ActiveSheet.ClearSelection();

			this._RowSelection_StartRow = virtualRow;
			this._MyFpSpread.ActiveSheet.AddSelection(RowOrColumn, -1, 1, 0);

			this._SelectedRange.Initialize(virtualRow, 0, this._VirtualRowCount, this._MyFpSpread.ActiveSheet.ColumnCount);
			this._SelectedRange.PutCols(this._MyFpSpread.ActiveSheet.ColumnCount);
		}

		/// <summary>
		/// Clearing the last selecting column keeps the next drag's first column from being skipped
		/// by the equality check in Handle_MyFpSpread_ColumnSelecting.
		/// </summary>
		private void Handle_MyFpSpread_AfterColumnsSelecting(int column, System.Windows.Forms.MouseEventArgs e) 
		{
			// Reset selection value
			_ColumnSelection_SelectingCol = -1;
		}

		/// <summary>
		/// Extends a header drag to the given column. Without Ctrl, earlier ranges are cleared;
		/// hidden columns are never added.
		/// </summary>
		private void Handle_MyFpSpread_ColumnSelecting(int column, System.Windows.Forms.MouseEventArgs e) 
		{
			// Don't update selection if selecting column was not initialized
			if (_ColumnSelection_StartCol == -1 || column == this._ColumnSelection_SelectingCol) 
			{
				return;
			}

			if ( !Tools.IsControlKeyDown() ) 
			{
				this._MyFpSpread.ActiveSheet.ClearSelection();
			}

			int numOfSelectedCols = 0;
			int tmpActiveCol = -1;
			if (column <= _ColumnSelection_StartCol) 
			{
				numOfSelectedCols = _ColumnSelection_StartCol - column + 1;
				tmpActiveCol = column;
			} 
			else 
			{
				numOfSelectedCols = column - _ColumnSelection_StartCol + 1;
				tmpActiveCol = _ColumnSelection_StartCol;
			}

			// Save selecting column for next usage
			_ColumnSelection_SelectingCol = column;

			// Should use AddSelection in a loop instead of only one call to AddSelection,
			// because in some cases couldn't display full number range if calling AddSelection only
			// one time            
			for (int i = tmpActiveCol; i < tmpActiveCol + numOfSelectedCols; i++)
			{
				if ( this._MyFpSpread.ActiveSheet.Columns[i].Visible )
				{
					this._MyFpSpread.ActiveSheet.AddSelection(-1, i , 0, 1);
				}
			}
		}

		/// <summary>
		/// Mouse-down on a column header. With Shift it selects from the drag anchor, or from the
		/// active column when no anchor is set; with neither, nothing is added. Without Shift the
		/// clicked column becomes the new anchor.
		/// </summary>
		private void Handle_MyFpSpread_ColumnsSelected(int column, System.Windows.Forms.MouseEventArgs e) 
		{
			if ( !Tools.IsControlKeyDown() ) 
			{
				this._SelectedRange.Clear();
				this._MyFpSpread.ActiveSheet.ClearSelection();
			}

			// Move activeCell onto columnheader to see column selection
			if (this._MyFpSpread.ActiveSheet.RowCount > 0) 
			{
				// Moving the active cell to the first item scrolls the grid up to it.
				this.ActivateCell(0, column);
			}

			int numOfSelectedCols = 0;
			int tmpActiveCol = -1;
			if (Tools.IsShiftKeyDown()) 
			{
				if ( _ColumnSelection_StartCol != -1 ) 
				{
					if (column <= _ColumnSelection_StartCol) 
					{
						numOfSelectedCols = _ColumnSelection_StartCol - column + 1;
						tmpActiveCol = column;
					} 
					else
					{
						numOfSelectedCols = column - _ColumnSelection_StartCol + 1;
						tmpActiveCol = _ColumnSelection_StartCol;
					}
				} 
				else if ( _ActiveCol != -1 ) 
				{
					if (column <= _ActiveCol) 
					{
						numOfSelectedCols = _ActiveCol - column + 1;
						tmpActiveCol = column;
					} 
					else
					{
						numOfSelectedCols = column - _ActiveCol + 1;
						tmpActiveCol = _ActiveCol;
					}
				}
			} 
			else 
			{
				numOfSelectedCols = 1;
				tmpActiveCol = column;

				_ColumnSelection_StartCol = column;
			}

			// Should use AddSelection in a loop instead of only one call to AddSelection,
			// because in some cases couldn't display full number range if calling AddSelection only
			// one time
			for (int i = tmpActiveCol; i < tmpActiveCol + numOfSelectedCols; i++) 
			{
				if ( this._MyFpSpread.ActiveSheet.Columns[i].Visible ) 
				{
					this._MyFpSpread.ActiveSheet.AddSelection(-1, i , 0, 1);
				}
			}
		}

		/// <summary>
		/// Both key paths end in NavigateOnKeyDown, which handles the navigation keys removed from
		/// the grid's input map in the constructor.
		/// </summary>
		private void Handle_MyFpSpread_KeyDown(object sender, KeyEventArgs e)
		{
			if (_Layer == null)
			{
				return;
			}

			NavigateOnKeyDown(e);
		}

		private void Handle_MyFpSpread_DialogKeyDown(Keys keyData)
		{
			if (_Layer == null)
			{
				return;
			}

			// The key data is wrapped in KeyEventArgs so dialog keys go through the same
			// navigation logic.
			NavigateOnKeyDown(new KeyEventArgs(keyData));
		}

		/// <summary>
		/// Moves exactly one row per notification, whatever the delta's size: a positive delta
		/// moves up, any other value moves down. SetTopRow clamps at both ends.
		/// </summary>
		private void Handle_MyFpSpread_MouseWheeled(int delta)
		{
			if (_Layer == null)
			{
				return;
			}

			int virtTopRow = VirtualRowFromGridRow(_MyFpSpread.GetViewportTopRow(0));

			if (delta > 0)
			{
				virtTopRow--;
			}
			else
			{
				virtTopRow++;				
			}

			SetTopRow(virtTopRow);
		}

		/// <summary>
		/// The grid moved its viewport by itself; SetTopRow maps the new top to a virtual row and
		/// reloads if needed.
		/// </summary>
		private void Handle_MyFpSpread_TopChange(object sender, TopChangeEventArgs e)
		{
			if (_TopChangeEventDisabled)
			{
				return;
			}

			// In some cases , we need to prepare new data
			SetTopRow(VirtualRowFromGridRow(e.NewTop));

			// The reason we have to do this is, when the top view is scrolled
			// to the 0 point, the view will be refresh again, but won't call
			// Handle_MyFpSpread_TopChange anymore and 
			// _FirstVirtualRowInGrid will also not be changed.
			// So we have to check again 0 point when Handle_MyFpSpread_TopChange
			// is called.

			if (e.NewTop == 0 && VirtualRowFromGridRow(e.NewTop) > 0)
			{
				SetTopRow(VirtualRowFromGridRow(e.NewTop) - 1);
			}
		}

		/// <summary>
		/// A right click outside the current selection clears it, then activates the clicked cell,
		/// or the first item's cell when a column header is clicked. A left click on a cell starts
		/// a new range anchored there. A left click always resets the column-drag anchor, so a
		/// later Shift header click extends from the active column.
		/// </summary>
		private void Handle_MyFpSpread_CellClicked(object sender, CellClickEventArgs e)
		{
			if (_Layer == null)
			{
				return;
			}

			// -------------------------------------
			// handle mouse right click
			// -------------------------------------
			if (e.Button == MouseButtons.Right)
			{
				bool inSelectedRange = IsInSelectedRange(e.Row, e.Column);
				if (!inSelectedRange)
				{
					ClearAllSelections();
				}

				//--- handle right click on cell ---
				if (!e.RowHeader && !e.ColumnHeader)
				{
					SetActiveCell(VirtualRowFromGridRow(e.Row), e.Column);
				}

				//--- handle right click in column header ---
				else if (e.ColumnHeader && _Layer.ObjectCount > 0)
				{
					SetActiveCell(0, e.Column);					
				}
			}

			// -------------------------------------
			// handle mouse left click
			// -------------------------------------
			if (e.Button != MouseButtons.Left)
			{
				return;
			}

			//--- handle left click on cell ---
			if (!e.ColumnHeader && !e.RowHeader)
			{
				ClearAllSelections();
				int virtRow = VirtualRowFromGridRow(e.Row);
				_SelectedRange.Initialize(virtRow, e.Column, _VirtualRowCount, _MyFpSpread.ActiveSheet.ColumnCount);
				SetActiveCell(virtRow, e.Column);
			}

			// Reset colum select start point
			_ColumnSelection_StartCol = -1;
		}

		/// <summary>
		/// Sorts on the double-clicked column alone. RefreshAll keeps the same top row index, so a
		/// different item may appear there after sorting.
		/// </summary>
		private void Handle_MyFpSpread_ColumnDoubleClicked(int Column, MouseEventArgs e)
		{
			Column[] sortColumns = new Column[1];
			sortColumns[0] = _Layer.Columns[Column];

			// Get a new sortedview
			_SortedLayerView = _Layer.GetSortedView(sortColumns);
			// Redisplay the layer data by using a new sortedview
			RefreshAll();
		}

		/// <summary>
		/// Converts the grid's current cell into row and column steps from the range's moving
		/// corner and applies them to _SelectedRange.
		/// </summary>
		private void Handle_MyFpSpread_SelectionChanging(object sender, SelectionChangingEventArgs e)
		{
			if (e == null || e.Range == null)
			{
				return;
			}

			_SelectedRange.PutRows(VirtualRowFromGridRow(e.CurrentRow) - _SelectedRange.VariableRow);
			_SelectedRange.PutCols(e.CurrentColumn - _SelectedRange.VariableCol);
		}

		/// <summary>
		/// Column widths and row heights change how many rows and columns fit, so scrollbar size
		/// and visibility are recomputed.
		/// </summary>
		private void Handle_MyFpSpread_ColumnWidthChange(object sender, FarPoint.Win.Spread.ColumnWidthChangedEventArgs e)
		{
			InitScrollbars();
		}

		private void Handle_MyFpSpread_RowHeightChange(object sender, RowHeightChangedEventArgs e)
		{
			InitScrollbars();
		}

		/// <summary>
		/// Reacts only to the ActiveCell property and only while events are enabled;
		/// UpdateActiveCell(false) suppresses this during reloads. The stored row is converted to a
		/// virtual row.
		/// </summary>
		private void Handle_MyFpSpread_Sheet1_PropertyChanged(object sender, SheetViewPropertyChangeEventArgs e)
		{
			if (e.PropertyName.Equals("ActiveCell") && _ActiveCellChangedEventEnabled)
			{	
				_ActiveRow = VirtualRowFromGridRow(_MyFpSpread.ActiveSheet.ActiveRowIndex);
				_ActiveCol = _MyFpSpread.ActiveSheet.ActiveColumnIndex;

				if (ActiveCellChanged != null)
				{
					ActiveCellChanged(_ActiveRow, _ActiveCol);
				}
			}
		}

		/// <summary>
		/// Keeps the grid at the control's top-left and at its full height. When the last item was
		/// visible and the control grew, it moves the top row up by one so the extra space is not
		/// left empty below the last row.
		/// </summary>
		private void Handle_Layout(object sender, LayoutEventArgs e)
		{
			this.SuspendLayout();

			// Keep tableData control on left-top side of data viewer
			_MyFpSpread.Location = new System.Drawing.Point(0, 0);

			int savedTopRow = _MyFpSpread.GetViewportTopRow(0);
			int savedHeight = _MyFpSpread.Height;
			_MyFpSpread.Height = this.Height;

			// If last virtual row is displayed and
			// The control is re-sized to a higher size (height)
			// Adjust top row to display the maximum records
			// Otherwise empty row will blocked at the bottom
			if (_VirtualRowCount > 0 && LastVirtualRowVisible() && (savedHeight < _MyFpSpread.Height))
			{
				// savedTopRow - 1 is the grid row above the old top, converted to a virtual row.
				int virtualTopRow = VirtualRowFromGridRow(savedTopRow - 1);
				
				if (virtualTopRow != -1)
				{
					SetTopRow(virtualTopRow);
				}
			}

			InitScrollbars();
			UpdateGridRowNumbers();
			
			this.ResumeLayout();
		}

		/// <summary>
		/// The scrollbar spans 0..item count, so NewValue is already a virtual row. ThumbTrack is
		/// ignored, so a drag moves the grid only when its final position arrives; EndScroll is
		/// ignored as well.
		/// </summary>
		private void Handle_VScrollbar_Scroll(object sender, ScrollEventArgs e)
		{
			// Don't consider MouseDraging(ThumbTrack) while moving the scrollbar.
			// Dragging will cost too many times to refresh data when scrollbar has 
			// been dragging to the end.
			// Especially TopChange event might be never called before new TopRow has been set.
			if (e.Type == ScrollEventType.ThumbTrack)
			{
				return;
			}

			if  (e.Type != ScrollEventType.EndScroll)
            {
				_SetScrollbarValueWhenSetTopRow = false;
				SetTopRow(e.NewValue);
				_SetScrollbarValueWhenSetTopRow = true;
			}
		}

		/// <summary>
		/// Lets backspace (key code 8), '-', '+', digits and any character of the current culture's
		/// decimal separator through. Every other key is marked handled, so it is not entered.
		/// </summary>
		private void Handle_EditingControl_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == 8 || (e.KeyChar =='-') || (e.KeyChar =='+'))
			{ //Back button or the '-' or the '+' is pressed
				e.Handled = false;
				return;
			}			
			bool numberCondition = Char.IsDigit(e.KeyChar); 
			string decimalCharacter = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            bool decimalPointCondition = ((decimalCharacter.IndexOf(e.KeyChar)==-1)?false:true); 
			if (!numberCondition && !decimalPointCondition)
				e.Handled = true;        
		}

		#endregion

		/// <summary>
		/// Rebuilds the whole grid for the current layer and sorted view, then restores the
		/// previous top item index. If that index is no longer below the item count, for example
		/// after items were removed, it goes to the first item.
		/// </summary>
		private void ReInitialize()
		{
			// Save first visible top row
			int savedTopRow = _MyFpSpread.GetViewportTopRow(0);
			int virtTopRow = VirtualRowFromGridRow(savedTopRow);

			try
			{
				_TopChangeEventDisabled = true;

				//--------------------------------------------------
				// Clear all data and reload again
				//--------------------------------------------------
				_FirstVirtualRowInGrid = -1;

				Init(_Layer.ObjectCount, _Layer.Columns.Count);
				CreateColumnLetters();

				for (int i = 0; i < _Layer.Columns.Count; i++)
				{
					InitColumn(i);
				}
				
				OptimizeRowHeight();
				//--------------------------------------------------

				_TopChangeEventDisabled = false;

				if (_Layer.ObjectCount > 0)
				{
					//--- restore visible range ---
					if (virtTopRow >= 0 && virtTopRow < _Layer.ObjectCount)
					{
						SetTopRow(virtTopRow);														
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
				// On failure the error is reported and top-change events are enabled again, so
				// scrolling keeps working.
				_TopChangeEventDisabled = false; // enable again
			}			
		}

		/// <summary>
		/// Sizes the sheet and the reload buffer for the item and column counts. The buffer size
		/// matches the first dimension that ReloadData writes, which is the window of _GridRowCount
		/// rows.
		/// </summary>
		private void Init(int rows, int columns)
		{
			SetRowCount(rows);
			SetColumnCount(columns);
			InitReloadBuffer(_GridRowCount, columns);
			InitScrollbars();
			InitRowHeaderRenderer();

			if (rows > 0 && columns > 0)
			{
				SetActiveCell(0, 0);
			}
		}

		/// <summary>
		/// Installs the row header renderer for the attached layer; without a layer the existing
		/// renderer is left.
		/// </summary>
		protected virtual void InitRowHeaderRenderer()
		{
			if (_Layer != null)
			{
				_MyFpSpread.ActiveSheet.RowHeader.Columns[0].Renderer = new RowHeaderRenderer(_Layer, _HeaderLabelFont);
			}
		}

		/// <summary>
		/// Allocated in Init after SetRowCount, so the row dimension follows the window size just
		/// set.
		/// </summary>
		private void InitReloadBuffer(int RowCount, int ColumnCount)
		{
			_ReloadBuffer = new object[RowCount, ColumnCount]; 
		}

		/// <summary>
		/// Sets up one grid column from the layer column: the cell type and alignment by data type,
		/// then header label, width, colours, font and Locked. Colours are applied to every grid
		/// row, which covers every window because rows are reused. Other data types keep the
		/// default cell type.
		/// </summary>
		protected virtual void InitColumn(int index)
		{
			if (_MyFpSpread.ActiveSheet.RowCount > 0)
			{
				int bottom = _MyFpSpread.ActiveSheet.RowCount - 1;
				
				switch (_Layer.Columns[index].Type)
				{
					case LayerColumnType.Text:						
						TextCellType cellType = new TextCellType();
						_MyFpSpread.ActiveSheet.Columns[index].CellType = cellType;
						_MyFpSpread.ActiveSheet.Columns[index].HorizontalAlignment = CellHorizontalAlignment.Left;
						cellType.Multiline = _Layer.Columns[index].MultiLine;
						cellType.MaxLength = _Layer.Columns[index].Length;
						break;
					case LayerColumnType.Integer:
						MyNumericCellType intNumericCellType = new MyNumericCellType(_Layer, index, false, _Layer.Columns[index].DisplayStyleShowsText);
						_MyFpSpread.ActiveSheet.Columns[index].CellType = intNumericCellType;
						_MyFpSpread.ActiveSheet.Columns[index].HorizontalAlignment = CellHorizontalAlignment.Right;
						break;
					case LayerColumnType.FloatingPoint:
						MyNumericCellType doubleNumericCellType = new MyNumericCellType(_Layer, index, true, _Layer.Columns[index].DisplayStyleShowsText);
						_MyFpSpread.ActiveSheet.Columns[index].CellType = doubleNumericCellType;
						_MyFpSpread.ActiveSheet.Columns[index].HorizontalAlignment = CellHorizontalAlignment.Right;
						break;
				}

				_MyFpSpread.ActiveSheet.Columns[index].VerticalAlignment = CellVerticalAlignment.Center;
			}

			// Display the default text cell type in Column Header
			_MyFpSpread.ActiveSheet.ColumnHeader.Cells[0, index].CellType = new TextCellType();

			// Label is the layer column name followed by its header letter in parentheses.
			_MyFpSpread.ActiveSheet.Columns[index].Label = _Layer.Columns[index].Name + 
				" (" + ColumnLetterFromPosition(index) + ")";

			// DisplayWidth divided by 100 is passed as the millimetre argument of MmToPixel at the
			// grid's DPI; a result of zero falls back to 20 pixels.
			float newWidth = (float)UnitConverter.MmToPixel(_Layer.Columns[index].DisplayWidth / 100, GridDpi);
			_MyFpSpread.ActiveSheet.Columns[index].Width = newWidth == 0 ? 20 : newWidth;

			int rowCount = _MyFpSpread.ActiveSheet.RowCount;
			if (_MyFpSpread.ActiveSheet.RowCount > 0)
			{
				_MyFpSpread.ActiveSheet.Cells[0, index, rowCount - 1, index].ForeColor = _Layer.Columns[index].Textcolor;
				_MyFpSpread.ActiveSheet.Cells[0, index, rowCount - 1, index].BackColor = _Layer.Columns[index].Backcolor;
			}

			_MyFpSpread.ActiveSheet.Columns[index].Font = _Layer.Columns[index].TableFont;
			_MyFpSpread.ActiveSheet.Columns[index].Locked = true;
		}

		// For accessing from templates
		internal MyFpSpread GridControl
		{
			get
			{
				return _MyFpSpread;
			}
		}

		// Optimize the row height base on the
		// biggest font size.
		private void OptimizeRowHeight()
		{
			float fontSize = 0F;
			for (int i = 0; i < _MyFpSpread.ActiveSheet.Columns.Count; i++)
			{
				if (_MyFpSpread.ActiveSheet.Columns[i].Font.Size > fontSize)
				{
					fontSize = _MyFpSpread.ActiveSheet.Columns[i].Font.Size;
				}
			}
			
			// Convert to mm first
			fontSize = (float)UnitConverter.PointToMm(fontSize);

			fontSize = (float)UnitConverter.MmToPixel(fontSize, GridDpi);

			// Make spacing 6//
			_MyFpSpread.ActiveSheet.SetRowHeight(-1, (int)fontSize + 6);
		}

		/// <summary>
		/// Fits a column to its widest text, the layer's longest string or the label, whichever has
		/// more characters, measured with the column font. A null longest string leaves the width
		/// unchanged. The Graphics object is disposed on both paths.
		/// </summary>
		protected void OptimizeColumnWidth(int columnIndex)
		{
			Graphics g = _MyFpSpread.CreateGraphics();

			string str = _Layer.Columns[columnIndex].GetLongestString();

			if (str == null)
			{
				g.Dispose();
				return;
			}
			
			if (str.Length < _MyFpSpread.ActiveSheet.Columns[columnIndex].Label.Length)
			{
				str = _MyFpSpread.ActiveSheet.Columns[columnIndex].Label;
			}

			_MyFpSpread.ActiveSheet.Columns[columnIndex].Width = 
				g.MeasureString(str, _MyFpSpread.ActiveSheet.Columns[columnIndex].Font).Width;

			g.Dispose();
		}

		/// <summary>
		/// Called after the row labels change in SetTopRow, so a header column wide enough for "99"
		/// widens for "1000".
		/// </summary>
		private void OptimizeRowHeaderWidth()
		{
			FarPoint.Win.Spread.Column column = _MyFpSpread.ActiveSheet.RowHeader.Columns[0];
			column.Width = column.GetPreferredWidth(); 
		}

		//--------------------------------------------------------------------------------
		//
		//--------------------------------------------------------------------------------
		private void UpdateColumnSortInfo()
		{
			if (_ColumnSortInfo == null)
			{
				_ColumnSortInfo = new Collection<ColumnSortInfo>();
			}

			for (int i = 0; i < _Layer.Columns.Count; i++)
			{
				if (GetColumnSortInfo(_Layer.Columns[i].Key) == null)
				{
					_ColumnSortInfo.Add(new ColumnSortInfo(_Layer.Columns[i].Key, ColumnSortType.None));
				}
			}
		}

		private ColumnSortInfo GetColumnSortInfo(string ColumnKey)
		{
			foreach (ColumnSortInfo info in _ColumnSortInfo)
			{
				if (info.ColumnKey == ColumnKey)
				{
					return info;
				}
			}

			return null;
		}
		//--------------------------------------------------------------------------------

		private void InitScrollbars()
		{
			if (VScrollbarVisible())
			{
				_MyFpSpread.Width = this.Width - _vScrollBar1.Width;
				_vScrollBar1.Visible = true;		
			}
			else
			{
				_MyFpSpread.Width = this.Width;
				_vScrollBar1.Visible = false;			
			}

			_MyFpSpread.HorizontalScrollBarHeight = 15;
	
			_vScrollBar1.Left = _MyFpSpread.Width;
			_vScrollBar1.Top = 0;

			if (HScrollbarVisible())
			{
				_vScrollBar1.Height = _MyFpSpread.Height - _MyFpSpread.HorizontalScrollBarHeight;
			}
			else
			{
				_vScrollBar1.Height = _MyFpSpread.Height; 
			}
			
			_vScrollBar1.Width = _MyFpSpread.HorizontalScrollBarHeight;

			// LargeChange is one less than the visible rows, so paging keeps one row of overlap:
			// 25 visible rows give 24. It is never below 1.
			int numberOfVisibleRows = VisibleRows();
			if (numberOfVisibleRows > 1)
			{
				_vScrollBar1.LargeChange = numberOfVisibleRows - 1;
			}
			else
			{
				_vScrollBar1.LargeChange = 1;
			}
		}

		/// <summary>
		/// Negative counts are ignored. For 1000 items the sheet gets 201 rows with row 200 hidden;
		/// UpdateActiveCell parks the active cell on that row when the active item is not loaded.
		/// For 50 items the sheet gets 50 rows and the window becomes 50. The scrollbar spans 0..n.
		/// </summary>
		private void SetRowCount(int n)
		{
			if (n < 0)
			{
				return;
			}

			SetDefGridRowCount();

			if (n > _GridRowCount)
			{
				_MyFpSpread.ActiveSheet.RowCount = _GridRowCount + 1;
				_MyFpSpread.ActiveSheet.SetRowVisible(_GridRowCount, false);
			}
			else
			{
				_MyFpSpread.ActiveSheet.RowCount = n;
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
				_MyFpSpread.ActiveSheet.ColumnCount = n;
			}
		}

		private void SetDefGridRowCount()
		{
			_GridRowCount = DEF_GRID_ROW_COUNT;
		}

		/// <summary>
		/// True when a window is loaded and both the top row and the last row of a full screen from
		/// it (bounded by the last item) are inside it. Window 400..599 with 30 visible rows: top
		/// 580 needs 609, which is not loaded, so the caller reloads.
		/// </summary>
		private bool CanDisplayData(int topRow)
		{
			if (_FirstVirtualRowInGrid == -1)
			{
				return false;
			}   
	
			int numOfVisibleRows = VisibleRows();
			int gridTopRow = GridRowFromVirtualRow(topRow);
			int lastGridRow = _GridRowCount - 1;

			int numberOfRowsToRead = System.Math.Min(numOfVisibleRows, _VirtualRowCount - topRow);
			int gridBottomRow = GridRowFromVirtualRow(topRow+numberOfRowsToRead-1);
			
			return gridTopRow != -1 && gridBottomRow != -1;
		}

		/// <summary>
		/// Chooses a window centred on the requested top row, clamped to the item range, then reads
		/// every cell of it from the sorted view inside a layer transaction. With 1000 items and a
		/// 200-row window, top 50 gives 0 (A1), top 950 gives 800 (A2), top 500 gives 400 (A3).
		/// </summary>
		protected virtual void ReloadData(int virtTopRow)
		{
			//-----------------------------------------
			// Calculate First Virtual Row in Grid
			//-----------------------------------------
			// it is assumed that numOfVisibleRows < _GridRowCount

			// A1
			if (virtTopRow - (_GridRowCount / 2) < 0)
			{
				_FirstVirtualRowInGrid = 0;
			}

				// A2
			else if (virtTopRow + (_GridRowCount / 2) >= _VirtualRowCount)
			{
				_FirstVirtualRowInGrid = _VirtualRowCount - _GridRowCount;
			}

				// A3
			else
			{
				_FirstVirtualRowInGrid = virtTopRow - (_GridRowCount / 2);
			}

			//------------------------------------------------------------

			_Layer.StartTransaction(null);
			try 
			{
				// Add cache hint to improve performance in Layer
				_Layer.CacheHint(_FirstVirtualRowInGrid, _GridRowCount);

				//Loop through slice of layer, so that in the following loop access to layer
				//is directed to the cache of the layer
				for (int j = 0; j < _Layer.Columns.Count; j++)
				{
					Column col = _Layer.Columns[j];
					for (int i = _FirstVirtualRowInGrid; i < _FirstVirtualRowInGrid + _GridRowCount; i++)
					{
						// GridRowFromVirtualRow(i) is i - _FirstVirtualRowInGrid here, because i
						// stays inside the window just set.
						_ReloadBuffer[GridRowFromVirtualRow(i), j] = _SortedLayerView.GetFormattedValue(i, j);
					}
				}
				_MyFpSpread.ActiveSheet.SetArray(0, 0, _ReloadBuffer);
				
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			} 
			finally 
			{
				// The transaction is committed in finally, so it is closed even when reading fails
				// and the error has been reported.
				_Layer.CommitTransaction();
			}  
		}

		/// <summary>
		/// Inclusive count of viewport rows: top 10 and bottom 39 give 30.
		/// </summary>
		private int VisibleRows()
		{
			return _MyFpSpread.GetViewportBottomRow(0) - _MyFpSpread.GetViewportTopRow(0) + 1; 
		}

		/// <summary>
		/// True for virtual rows from the visible top up to, but not including, top plus the
		/// visible count.
		/// </summary>
		private bool IsVirtualRowVisible(int virtRow)
		{
			int virtTopRow = VirtualRowFromGridRow(_MyFpSpread.GetViewportTopRow(0));
			return virtRow >= virtTopRow && virtRow < virtTopRow + VisibleRows();
		}

		/// <summary>
		/// False when the last item is not loaded, even if the grid shows its last loaded row.
		/// </summary>
		private bool LastVirtualRowVisible()
		{
			int gridRow = GridRowFromVirtualRow(_VirtualRowCount - 1);
			if (gridRow == -1)
			{
				return false;
			}

			int gridTopRow = _MyFpSpread.GetViewportTopRow(0);
			int gridBottomRow = _MyFpSpread.GetViewportBottomRow(0);

			return gridRow >= gridTopRow && gridRow <= gridBottomRow;
		}

		// Converts a grid row into a virtual row
		private int VirtualRowFromGridRow(int gridRow)
		{
			return gridRow + _FirstVirtualRowInGrid;
		}

		// Converts a virtual row into a grid row
		// Returns -1 if this virtual row is not loaded into grid
		private int GridRowFromVirtualRow(int virtRow)
		{
			if (virtRow < _FirstVirtualRowInGrid || 
				virtRow >= _FirstVirtualRowInGrid + _GridRowCount)
			{
				return -1;
			}

			return virtRow - _FirstVirtualRowInGrid;
		}

		/// <summary>
		/// Clips the virtual range [vRow0, vRow1] to the loaded window and returns its grid rows; a
		/// reversed or fully outside range gives -1 for both. Window 400..599 and range 350..450
		/// gives grid rows 0..50.
		/// </summary>
		private void GridRangeFromVirtualRange(int vRow0, int vRow1, out int grRow0, out int grRow1)
		{
			grRow0 = -1;
			grRow1 = -1;

			// Is virtual range in right order?
			if (vRow0 <= vRow1)
			{
				//--- first and last virtual row outside grid rows ---
				if (vRow0 < _FirstVirtualRowInGrid && 
					vRow1 < _FirstVirtualRowInGrid)
				{
					return;
				}
				
				//--- first and last virtual row outside grid rows ---
				if (vRow0 > LastVirtualRowInGrid() && 
					vRow1 > LastVirtualRowInGrid())
				{
					return;
				}

				//--- first_vR < first_gR and  last_vR > last_gR ---
				if (vRow0 < _FirstVirtualRowInGrid && 
					vRow1 > LastVirtualRowInGrid())
				{
					grRow0 = GridRowFromVirtualRow(_FirstVirtualRowInGrid);
					grRow1 = GridRowFromVirtualRow(LastVirtualRowInGrid());
					return;
				}

				//--- first_vR >= first_gR and  last_vR <= last_gR ---
				if (vRow0 >= _FirstVirtualRowInGrid && 
					vRow1 <= LastVirtualRowInGrid())
				{
					grRow0 = GridRowFromVirtualRow(vRow0);
					grRow1 = GridRowFromVirtualRow(vRow1);
					return;
				}

				//--- first_vR outside grid rows and last_vR inside grid rows ---
				if (vRow0 < _FirstVirtualRowInGrid && 
					vRow1 >= _FirstVirtualRowInGrid && vRow1 <= LastVirtualRowInGrid())
				{
					grRow0 = GridRowFromVirtualRow(_FirstVirtualRowInGrid);
					grRow1 = GridRowFromVirtualRow(vRow1);
					return;
				}

				// first_vR inside grid rows and last_vR outside grid rows ---
				if (vRow0 >= _FirstVirtualRowInGrid && vRow0 <= LastVirtualRowInGrid() && 
					vRow1 > LastVirtualRowInGrid())
				{
					grRow0 = GridRowFromVirtualRow(vRow0);
					grRow1 = GridRowFromVirtualRow(LastVirtualRowInGrid());
					return;
				}
			}
		}

		// Returns the first virtual row that is in grid	
		private int FirstVirtualRowInGrid()
		{
			return _FirstVirtualRowInGrid;
		}

		// Returns the last virtual row that is in grid	
		private int LastVirtualRowInGrid()
		{
			return System.Math.Min(_FirstVirtualRowInGrid + _GridRowCount - 1, _VirtualRowCount - 1);
		}

		// Determines if the virtual row is in grid
		private bool IsDataLoaded(int virtRow)
		{
			return (virtRow >= FirstVirtualRowInGrid() && virtRow <= LastVirtualRowInGrid());
		}

		/// <summary>
		/// Labels every loaded grid row with its 1-based item number, so grid row 0 of window 400
		/// shows "401".
		/// </summary>
		private void UpdateGridRowNumbers()
		{
			int first = _MyFpSpread.GetViewportTopRow(0);
			int last = _MyFpSpread.GetViewportBottomRow(0);
			
			// Set the row labels of all loaded rows
			for (int i = _FirstVirtualRowInGrid; i < _FirstVirtualRowInGrid + _GridRowCount; i++)
			{
				int gridRow = GridRowFromVirtualRow(i);
				_MyFpSpread.ActiveSheet.SetRowLabel(gridRow, 0, (i + 1).ToString());
			}
		}

		/// <summary>
		/// Saved column selections take precedence and end the method. Otherwise, when the range is
		/// set and updates are enabled, it intersects _SelectedRange with the loaded window and
		/// adds one range. Window 400..599 with range rows 380..420 and columns 1..3 gives grid
		/// rows 0..20, 21 rows by 3 columns.
		/// </summary>
		private void UpdateGridSelection()
		{
			// Restore selection mode is enough
			if (RestoreSelectedColumnIndices())
			{
				return;
			}

			// ----- Skip this, if selection is not initialized or disabled -----
			if (!_SelectedRange.Initialized || !_UpdateGridSelectionEnabled)
			{
				return;
			}

			_MyFpSpread.ActiveSheet.ClearSelection();

			int startRow, endRow;
			int firstVirtRow = VirtualRowFromGridRow(0);
			int lastVirtRow = VirtualRowFromGridRow(_GridRowCount - 1);

			if (lastVirtRow < _SelectedRange.FirstRow || 
				firstVirtRow > _SelectedRange.LastRow)
			{
				return;
			}
			
			if (firstVirtRow < _SelectedRange.FirstRow)
			{
				startRow = GridRowFromVirtualRow(_SelectedRange.FirstRow);
			}
			else 
			{
				startRow = 0;
			}

			if (lastVirtRow > _SelectedRange.LastRow)
			{
				endRow = GridRowFromVirtualRow(_SelectedRange.LastRow);
			}
			else 
			{
				endRow = _GridRowCount - 1;
			}

			_MyFpSpread.ActiveSheet.AddSelection(startRow, 
				_SelectedRange.FirstCol, endRow - startRow + 1, 
				_SelectedRange.LastCol - _SelectedRange.FirstCol + 1);
		}

		/// <summary>
		/// Moves the active cell or extends the range for navigation keys, on virtual rows so
		/// movement continues past the loaded window. A bare Shift or Ctrl press returns at once
		/// and does not clear the selection. Without Shift the selection is cleared; with Shift and
		/// no range yet, a range is started at the active cell. The viewport is nudged when the
		/// target sits at an edge.
		/// </summary>
		private void NavigateOnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.ShiftKey && e.Shift)
			{
				return;
			}

			if (e.KeyCode == Keys.ControlKey && e.Control)
			{
				return;
			}

			int gridTopRow = _MyFpSpread.GetViewportTopRow(0);
			int gridBottomRow = _MyFpSpread.GetViewportBottomRow(0);
			int gridLeftColumn = _MyFpSpread.GetViewportLeftColumn(0);
			int gridRightColumn = _MyFpSpread.GetViewportRightColumn(0);
			int gridActiveRow = _MyFpSpread.ActiveSheet.ActiveRowIndex;
			int gridActiveCol = _MyFpSpread.ActiveSheet.ActiveColumnIndex;
			int columns = _MyFpSpread.ActiveSheet.ColumnCount;

			int visibleRows = VisibleRows();
			
			int virtTopRow = VirtualRowFromGridRow(gridTopRow);
			int virtActiveRow = VirtualRowFromGridRow(gridActiveRow);
			int virtBottomRow = VirtualRowFromGridRow(gridBottomRow);
	
			//--- while the selection is updated in this function,
			//--- UpdateGridSelection must not update the grid selection
			_UpdateGridSelectionEnabled = false;

			//--- update selection ---
			if (!e.Shift)
			{
				_SelectedRange.Clear();
				_MyFpSpread.ActiveSheet.ClearSelection();
			}
			else if (!_SelectedRange.Initialized)
			{
				_SelectedRange.Initialize(virtActiveRow, gridActiveCol, _VirtualRowCount, columns);
			}
			
			// Tab moves right and wraps from the last column to the first column of the next item;
			// Shift+Tab moves left and wraps to the last column of the previous item. At the very
			// first or last cell nothing moves.
			if (e.KeyCode == Keys.Tab)
			{
				int newActiveCol = -1;
				int newActiveVirtRow = -1;

				if (e.Shift)
				{
					if (gridActiveCol > 0)
					{
						newActiveCol = gridActiveCol - 1;
						newActiveVirtRow = virtActiveRow;
					}
					else if (gridActiveCol == 0 && virtActiveRow > 0)
					{
						newActiveCol = columns - 1;
						newActiveVirtRow = virtActiveRow - 1;											
					}

					if (newActiveCol != -1 && newActiveVirtRow != -1)
					{ 
						//--- left viewport ---
						if (newActiveCol > 0 && newActiveCol == gridLeftColumn)
						{
							_MyFpSpread.SetViewportLeftColumn(0, gridLeftColumn - 1);
						}

						//--- top viewport ---
						if (newActiveVirtRow > 0 && newActiveVirtRow < virtTopRow)
						{
							SetTopRow(virtTopRow - 1);
						}

						SetActiveCell(newActiveVirtRow, newActiveCol);
					}
				}
				else
				{
					if (gridActiveCol < (columns - 1))
					{
						newActiveCol = gridActiveCol + 1;
						newActiveVirtRow = virtActiveRow;
					}
					else if (gridActiveCol == (columns - 1) && virtActiveRow < _VirtualRowCount - 1)
					{
						newActiveCol = 0;
						newActiveVirtRow = virtActiveRow + 1;					
					}

					if (newActiveCol != -1 && newActiveVirtRow != -1)
					{ 
						//--- right viewport ---
						if (newActiveCol < columns && newActiveCol == gridRightColumn)
						{
							_MyFpSpread.SetViewportLeftColumn(0, gridLeftColumn + 1);
						}

						//--- bottom viewport ---
						if (newActiveVirtRow < _VirtualRowCount - 1 && newActiveVirtRow >= virtBottomRow)
						{
							SetTopRow(virtTopRow + 1);
						}

						SetActiveCell(newActiveVirtRow, newActiveCol);
					}
				}
			}

			else if (e.KeyCode == Keys.Down)
			{
				if (!e.Shift)
				{
					// Scrolls one row when the active cell is on the last or second-to-last
					// visible row, so the new active row stays in view; SetActiveCell clamps at
					// the last item.
					if (virtActiveRow < _VirtualRowCount)
					{
						if (gridActiveRow == gridBottomRow || gridActiveRow == (gridBottomRow - 1))
						{
							SetTopRow(virtTopRow + 1);
						}
					}			
					SetActiveCell(virtActiveRow + 1, gridActiveCol);
				}
				else
				{
					// Shift+Down grows the range by one row, scrolling first when its moving row
					// is one above the last visible row.
					if ((virtBottomRow - 1) == _SelectedRange.VariableRow)
					{
						SetTopRow(virtTopRow + 1);
					}
					_SelectedRange.PutRows(1);
				}
			}

			else if (e.KeyCode == Keys.Up)
			{
				if (!e.Shift)
				{
					if (virtActiveRow > 0 && gridActiveRow == gridTopRow)
					{
						SetTopRow(virtTopRow - 1);
					}
					SetActiveCell(virtActiveRow - 1, gridActiveCol);
				}
				else
				{
					if (virtTopRow == _SelectedRange.VariableRow)
					{
						SetTopRow(virtTopRow - 1);
					}
					_SelectedRange.PutRows(-1);
				}
			}

			else if (e.KeyCode == Keys.Left)
			{
				if (!e.Shift)
				{
					if (gridActiveCol > 0)
					{
						if (gridActiveCol == gridLeftColumn || gridActiveCol == (gridLeftColumn + 1))
						{	
							_MyFpSpread.SetViewportLeftColumn(0, gridActiveCol - 1);
						}
					}
					SetActiveCell(virtActiveRow, gridActiveCol - 1);
				}
				else
				{
					if ((gridLeftColumn + 1) == _SelectedRange.VariableCol)
					{
						_MyFpSpread.SetViewportLeftColumn(0, gridLeftColumn - 1);
					}
					_SelectedRange.PutCols(-1);
				}
			}

			else if (e.KeyCode == Keys.Right)
			{
				if (!e.Shift)
				{
					if (gridActiveCol < columns)
					{
						if (gridActiveCol == gridRightColumn || gridActiveCol == (gridRightColumn - 1))
						{	
							_MyFpSpread.SetViewportLeftColumn(0, gridLeftColumn + 1);
						}
					}
					SetActiveCell(virtActiveRow, gridActiveCol + 1);
				}
				else
				{
					if ((gridRightColumn - 1) == _SelectedRange.VariableCol)
					{
						_MyFpSpread.SetViewportLeftColumn(0, gridLeftColumn + 1);
					}
					_SelectedRange.PutCols(1);
				}
			}

			else if (e.KeyCode == Keys.PageUp)
			{
				// Pages by the visible row count; SetTopRow clamps at the first item, and the
				// range is moved by the same count.
				SetTopRow(virtTopRow - visibleRows);
				if (!e.Shift)
				{
					SetActiveCell(virtActiveRow - visibleRows, gridActiveCol);	
				}
				_SelectedRange.PutRows(-1 * visibleRows);
			}

			else if (e.KeyCode == Keys.PageDown)
			{
				// The row after the last visible one becomes the new top, so a page shows the next
				// rows with no overlap.
				SetTopRow(virtBottomRow + 1);
				if (!e.Shift)
				{
					SetActiveCell(virtActiveRow + visibleRows, gridActiveCol);
				}
				_SelectedRange.PutRows(visibleRows);
			}

			else if (e.KeyCode == Keys.Home && e.Control)
			{
				SetTopRow(0);
				if (!e.Shift)
				{
					SetActiveCell(0, 0);
				}
				else
				{
					_SelectedRange.PutCols(-1 * _MyFpSpread.ActiveSheet.ColumnCount);
					_SelectedRange.PutRows(-1 * _VirtualRowCount);
				}
			}

			else if (e.KeyCode == Keys.End && e.Control)
			{
				SetTopRow(_VirtualRowCount - 1);
				if (!e.Shift)
				{
					SetActiveCell(_VirtualRowCount - 1, _MyFpSpread.ActiveSheet.ColumnCount - 1);
				}
				else
				{
					_SelectedRange.PutCols(_MyFpSpread.ActiveSheet.ColumnCount);
					_SelectedRange.PutRows(_VirtualRowCount);
				}
			}

			else if (e.KeyCode == Keys.Home && !e.Control)
			{
				_MyFpSpread.SetViewportLeftColumn(0, 0);
				SetActiveCell(virtActiveRow, 0);
			}

			// Selection updates are enabled again before the Shift case reprojects the range onto
			// the grid in one step.
			_UpdateGridSelectionEnabled = true;

			if (e.Shift)
			{
                UpdateGridSelection();
			}

			// Need to scroll to the left place
			bool foundColumn = true;

			// Scrolls one column at a time until the active column lies between the left and right
			// viewport columns.
			while (foundColumn)
			{
				gridLeftColumn = _MyFpSpread.GetViewportLeftColumn(0);
				gridRightColumn = _MyFpSpread.GetViewportRightColumn(0);
				gridActiveRow = _MyFpSpread.ActiveSheet.ActiveRowIndex;
				gridActiveCol = _MyFpSpread.ActiveSheet.ActiveColumnIndex;

				if (gridRightColumn < gridActiveCol)
				{
					_MyFpSpread.SetViewportLeftColumn(0, gridLeftColumn + 1);
				}
				else if (gridLeftColumn > gridActiveCol)
				{
					_MyFpSpread.SetViewportLeftColumn(0, gridLeftColumn - 1);
				}
				else
				{
					foundColumn = false;
				}
			}
		}

		// Sets active cell virtRow, col and displays it within the grid
		private void SetActiveCell(int VirtRow, int Col)
		{
			if (!_SetActiveCellEnabled)
			{
				return;
			}

			_ActiveRow = System.Math.Max(VirtRow, 0);
			_ActiveRow = System.Math.Min(_ActiveRow, _VirtualRowCount - 1);

			_ActiveCol = System.Math.Max(Col, 0);
			_ActiveCol = System.Math.Min(_ActiveCol, _MyFpSpread.ActiveSheet.ColumnCount - 1);

			UpdateActiveCell();
		}

		/// <summary>
		/// Applies _ActiveRow and _ActiveCol to the sheet, first saving column selections so
		/// UpdateGridSelection can restore them. An item outside the window is parked on grid row
		/// _GridRowCount, the row beyond the window. The previous TopChange flag is restored rather
		/// than cleared, because callers such as ReInitialize may already have set it.
		/// </summary>
		private void UpdateActiveCell()
		{
			// Save column selection index
			SaveSelectedColumnIndices();

			bool old = _TopChangeEventDisabled;
			_TopChangeEventDisabled = true;

			int gridRow = GridRowFromVirtualRow(_ActiveRow);
			if (gridRow != -1)
			{
				_MyFpSpread.ActiveSheet.SetActiveCell(gridRow, _ActiveCol);
			}
			else
			{
				_MyFpSpread.ActiveSheet.SetActiveCell(_GridRowCount, _ActiveCol);
			}

			_TopChangeEventDisabled = old;

			UpdateGridSelection();
		}

		// Updates the active cell; the ActiveCellChanged event is temporarily enabled or disabled.
		private void UpdateActiveCell(bool HandleChangedEvent)
		{
			bool old = _ActiveCellChangedEventEnabled;
			_ActiveCellChangedEventEnabled = HandleChangedEvent;
			UpdateActiveCell();
			_ActiveCellChangedEventEnabled = old;
		}

		/// <summary>
		/// Any exception from the sheet's IsSelected counts as not selected.
		/// </summary>
		private bool IsInSelectedRange(int row, int column)
		{
			try
			{
				return _MyFpSpread.ActiveSheet.IsSelected(row, column);
			}
			catch
			{
				return false;
			}
		}

		private void ClearAllSelections()
		{
			_SelectedRange.Clear();
			_MyFpSpread.ActiveSheet.ClearSelection();
		}

		private float CalcTableWidth()
		{
			float width = 0F;
			for (int i = 0; i < _MyFpSpread.ActiveSheet.ColumnCount; i++)
			{
				width += _MyFpSpread.ActiveSheet.Columns[i].Width;
			}

			return width;
		}

		/// <summary>
		/// Same rules as GetSelectedColumnIndices, but returns the layer's Column objects for those
		/// indices.
		/// </summary>
		private Column[] GetSelectedColumns()
		{
			ArrayList cols = new ArrayList();
			
			for (int i = 0; i < _MyFpSpread.ActiveSheet.SelectionCount; i++)
			{
				CellRange selectedCell = _MyFpSpread.ActiveSheet.GetSelection(i);
				if (selectedCell.Row == -1 && selectedCell.Column != -1)
				{
					for (int j = selectedCell.Column; j < selectedCell.Column + selectedCell.ColumnCount; j++)
					{
						cols.Add(_Layer.Columns[j]);
					}
				}
			}
			return (Column[])cols.ToArray(typeof(Column));
		}

		private void SaveSelectedColumnIndices()
		{
			_SavedSelectedColumnIndices = GetSelectedColumnIndices();
		}

		/// <summary>
		/// Returns true when saved column indices exist, which tells UpdateGridSelection to skip
		/// its range projection. The saved list is not cleared here, so it stays in effect until
		/// the next save.
		/// </summary>
		private bool RestoreSelectedColumnIndices()
		{
			if (_SavedSelectedColumnIndices == null || _SavedSelectedColumnIndices.Length == 0)
			{
				return false;
			}

            _MyFpSpread.ActiveSheet.ClearSelection();

            int rowCount = _MyFpSpread.ActiveSheet.RowCount;
			if (_SavedSelectedColumnIndices != null && rowCount > 0)
			{ 
				//--- restore column selection ---
				for (int i = 0; i < _SavedSelectedColumnIndices.Length; i++)
				{
					// A row count of -1 makes each range a whole column.
					_MyFpSpread.ActiveSheet.AddSelection(-1, _SavedSelectedColumnIndices[i], -1, 1);
				}
			}

			return true;
		}

		private void SelectAllColumns()
		{
			for (int i = 0; i < _MyFpSpread.ActiveSheet.ColumnCount; i++)
			{
				_MyFpSpread.ActiveSheet.AddSelection(-1, i, -1, 1);
			}
		}

		/// <summary>
		/// Visible when the viewport does not start at grid row 0 or its bottom row index is below
		/// the sheet's row count.
		/// </summary>
		private bool VScrollbarVisible()
		{
			int topRow = _MyFpSpread.GetViewportTopRow(0);
			int bottomRow = _MyFpSpread.GetViewportBottomRow(0);
			return (topRow != 0 || bottomRow < _MyFpSpread.ActiveSheet.RowCount);
		}

		private bool HScrollbarVisible()
		{
			int leftCol = _MyFpSpread.GetViewportLeftColumn(0);
			int rightCol = _MyFpSpread.GetViewportRightColumn(0);
			return (leftCol != 0 || rightCol < _MyFpSpread.ActiveSheet.ColumnCount);
		}

		/// <summary>
		/// Stores the top as a virtual row; RestoreTopLeftCell converts it back and gets -1 when
		/// that item is no longer loaded.
		/// </summary>
		private void SaveTopLeftCell()
		{
			_SavedLeftColumn = _MyFpSpread.GetViewportLeftColumn(0);
			_SavedTopRow = VirtualRowFromGridRow(_MyFpSpread.GetViewportTopRow(0));
		}

		private void RestoreTopLeftCell()
		{
			_MyFpSpread.SetViewportLeftColumn(0, _SavedLeftColumn);
			_MyFpSpread.SetViewportTopRow(0, GridRowFromVirtualRow(_SavedTopRow));
		}

		/// <summary>
		/// Average of the horizontal and vertical DPI, read from a new Graphics object that is
		/// disposed on every access.
		/// </summary>
		private float GridDpi
		{
			get
			{
				Graphics gr = _MyFpSpread.CreateGraphics();
				float dpi = (gr.DpiX + gr.DpiY) / 2;
				gr.Dispose();

				return dpi;
			}
		}

		/// <summary>
		/// Switches the header to Letters only long enough to read the grid's auto text for each
		/// index, then back to Blank so the headers show only the labels InitColumn sets.
		/// </summary>
		private void CreateColumnLetters()
		{
			_ColumnLetters = new string[_Layer.Columns.Count];
			_MyFpSpread.ActiveSheet.ColumnHeaderAutoText = HeaderAutoText.Letters;

			for (int i = 0; i < _Layer.Columns.Count; i++)
			{
				_ColumnLetters[i] = _MyFpSpread.ActiveSheet.GetColumnAutoText(i);
			}

			_MyFpSpread.ActiveSheet.ColumnHeaderAutoText = HeaderAutoText.Blank;
		}

		/// <summary>
		/// Indices outside the captured letters give an empty string.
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
		/// Reverse lookup of a header letter; -1 when no column has it.
		/// </summary>
		private int ColumnPositionFromLetter(string letter)
		{
			for (int i = 0; i < _ColumnLetters.Length; i++)
			{
				if (_ColumnLetters[i] == letter)
				{ 
					return i;
				}
			}
			return -1;
		}

		private bool IsValidColumn(int ColumnIndex)
		{
			return (ColumnIndex >= 0 && ColumnIndex < _MyFpSpread.ActiveSheet.ColumnCount); 
		}

		/// <summary>
		/// Checks grid rows of the sheet, not virtual item indices.
		/// </summary>
		private bool IsValidRow(int RowIndex)
		{
			return (RowIndex >= 0 && RowIndex < _MyFpSpread.ActiveSheet.RowCount); 
		}

		protected void RedrawGrid()
		{
			_MyFpSpread.Refresh();
		}

		/// <summary>
		/// Runs once: it releases the header font and the grid, closes the attached layer's
		/// resource through DetachLayer, then calls the base Dispose.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (_Disposed)
			{
				return;
			}
			
			if (disposing && components != null)
			{
				components.Dispose();
			}

			_HeaderLabelFont.Dispose();
			_MyFpSpread.Dispose();

			DetachLayer();

			base.Dispose (disposing);
			GC.SuppressFinalize(this);

			_Disposed = true;

		}

		/// <summary>
		/// Designer setup. The grid's vertical scrollbar policy is Never because the separate
		/// VScrollBar scrolls over all items; sizes set here are replaced by Handle_Layout and
		/// InitScrollbars.
		/// </summary>
		private void InitializeComponent()
		{
			this._MyFpSpread = new MyFpSpread();
			this._MyFpSpread_Sheet1 = new FarPoint.Win.Spread.SheetView();
			this._vScrollBar1 = new System.Windows.Forms.VScrollBar();
			((System.ComponentModel.ISupportInitialize)(this._MyFpSpread)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._MyFpSpread_Sheet1)).BeginInit();
			this.SuspendLayout();
			// 
			// _MyFpSpread
			// 
			this._MyFpSpread.AutoClipboard = true;
			this._MyFpSpread.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
			this._MyFpSpread.Location = new System.Drawing.Point(0, 0);
			this._MyFpSpread.Name = "Grid1";
			this._MyFpSpread.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
																					 this._MyFpSpread_Sheet1});
			this._MyFpSpread.Size = new System.Drawing.Size(136, 136);
			this._MyFpSpread.TabIndex = 0;
			this._MyFpSpread.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
			// 
			// _MyFpSpread_Sheet1
			// 
			this._MyFpSpread_Sheet1.Reset();
			this._MyFpSpread_Sheet1.RowHeader.Columns.Default.Resizable = false;
			this._MyFpSpread_Sheet1.SheetName = "Sheet1";
			// 
			// _vScrollBar1
			// 
			this._vScrollBar1.Location = new System.Drawing.Point(152, 16);
			this._vScrollBar1.Name = "_vScrollBar1";
			this._vScrollBar1.Size = new System.Drawing.Size(16, 72);
			this._vScrollBar1.TabIndex = 1;
			// 
			// LayerDataViewer
			// 
			this.Controls.Add(this._vScrollBar1);
			this.Controls.Add(this._MyFpSpread);
			this.Name = "GridControl";
			this.Size = new System.Drawing.Size(176, 160);
			((System.ComponentModel.ISupportInitialize)(this._MyFpSpread)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._MyFpSpread_Sheet1)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
