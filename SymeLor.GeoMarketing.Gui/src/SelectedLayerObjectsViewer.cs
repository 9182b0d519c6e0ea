/*
 * Shows a chosen subset of a layer's objects in a FarPoint Spread grid that holds only a window of
 * at most 200 rows at a time, while a separate vertical scrollbar spans the whole object list.
 * Each shown object is kept as a key plus a Selected flag in _LayerObjects; a virtual row is a
 * position in that list, and _firstVirtualRowInGrid maps it to a grid row, with ReloadData
 * refilling the window from the layer's formatted values whenever SetTopRow needs rows outside it.
 * Grid events for scrolling, keys, clicks, header drags and edits are turned into virtual-row
 * operations, and cell edits, fills and pastes go back to the layer through SetValue. Layer events
 * from the application refresh cells, columns or the object list. Two selections coexist: cell
 * ranges tracked in _SelectedRange, and object selection drawn as highlighted rows and reported by
 * SelectionChanged. AttachLayer must come before most other calls, since nearly every path reads
 * _layer.
 */
using System;
using System.Data;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Model;
using FarPoint.Win.Spread.CellType;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

using Column = SymeLor.GeoMarketing.Api.Column;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// The SelectedLayerObjectsViewer.
	/// </summary>
	internal class SelectedLayerObjectsViewer : LayerDataEditorBaseControl
	{ 
        /// <summary>
        /// Signature of DataReloaded, which ReloadData raises after every window refill, including
        /// one whose loading hit a caught exception.
        /// </summary>
        public delegate void DataReloadedHandler();
        /// <summary>
        /// ContentChanged fires when the object list gains or loses members; between BeginUpdate
        /// and EndUpdate it is held back and raised at most once, by EndUpdate.
        /// </summary>
        public delegate void ContentChangedHandler();        
        /// <summary>
        /// SelectionChanged reports changes to the objects' Selected flags, not to grid cell
        /// ranges; between BeginSelection and EndSelection it fires once, at EndSelection.
        /// </summary>
        public delegate void SelectionChangedHandler();
        /// <summary>
        /// columnIndex is the layer column index, and sortUp is the direction chosen by cycling the
        /// column's ColumnSortInfo: the first double click and every one after a Down sort give
        /// true, a double click after an Up sort gives false.
        /// </summary>
        public delegate void ColumnDoubleClickedHandler(int columnIndex, bool sortUp);

        /// <summary>
        /// Names handlers that can be flagged as locked or running through LockEventHandler,
        /// IsEventHandlerLocked and IsEventHandlerRunning; each member needs its own case in those
        /// switches and its own pair of bool fields.
        /// </summary>
        private enum LockableEventHandler
        {
            ColumnWidthChangedHandler
        }

        //////////////////////////////////////////////////////////////////////
        //
        // Events
        //
        //////////////////////////////////////////////////////////////////////
         
        public event SelectionChangedHandler SelectionChanged;
        
        public event ContentChangedHandler ContentChanged;

        public event DataReloadedHandler DataReloaded;

        // new event handlers for external use
        public event FarPoint.Win.Spread.ColumnWidthChangedEventHandler ColumnWidthChanged;  
        /// <summary>
        /// Passed through from the grid by handle_Grid_LeftChange and
        /// handle_Grid_ColumnWidthChanged, with this control as sender and the grid's own event
        /// args.
        /// </summary>
        public event FarPoint.Win.Spread.LeftChangeEventHandler LeftChanged;   
        /// <summary>
        /// Raised at the end of UpdateTableStructure, after sort info, visible columns and the
        /// sheet have been rebuilt.
        /// </summary>
        public event EventHandler StructureChanged;
        /// <summary>
        /// Forwarded from the grid in Handle_Grid1_MouseDownInRowOrColumnHeader, before focus is
        /// moved to the grid.
        /// </summary>
        public event EventHandler MouseDownInRowOrColumnHeader;
        /// <summary>
        /// A header double click does not reorder rows by itself; it only raises this event, and
        /// rows change order only through Sort.
        /// </summary>
        public event ColumnDoubleClickedHandler ColumnDoubleClicked;

        //////////////////////////////////////////////////////////////////////
        //
        // Members
        //
        //////////////////////////////////////////////////////////////////////

        private const int DEF_GRID_ROW_COUNT = 200;

        /// <summary>
        /// Disposed in Dispose only when disposing is true.
        /// </summary>
        protected System.ComponentModel.Container components;        
        /// <summary>
        /// Covers every virtual row (Minimum 0, Maximum _VirtualRowCount), unlike the grid, whose
        /// own vertical scrollbar is set to Never in InitializeComponent.
        /// </summary>
        private System.Windows.Forms.VScrollBar _vScrollBar1;
        /// <summary>
        /// Guards Dispose so a second call returns at once.
        /// </summary>
        private bool _Disposed;
        /// <summary>
        /// Size of the loaded window; SetRowCount resets it to DEF_GRID_ROW_COUNT and lowers it to
        /// the object count when fewer objects exist, e.g. 50 objects give 50 and 1000 objects give
        /// 200.
        /// </summary>
        private int   _GridRowCount=DEF_GRID_ROW_COUNT;        // maximum row count in the spreadsheet
        /// <summary>
        /// Virtual rows are numbered 0 to _VirtualRowCount - 1; the same value is the vertical
        /// scrollbar's Maximum.
        /// </summary>
        private int _VirtualRowCount;       // number of objects
        /// <summary>
        /// Cleared by NavigateOnKeyDown while it moves the active cell and the top row, so the
        /// intermediate UpdateGridSelection calls do nothing and the range is drawn once at the
        /// end.
        /// </summary>
        private bool _UpdateGridSelectionEnabled=true;
        /// <summary>
        /// Row of the last active cell. The index is valid even if
        /// the row is not loaded into the grid. The _ActiveRow is -1
        /// if no cell has been activated after loading the table.
        /// </summary>
        private int _ActiveRow=-1;
        /// <summary>
        /// Column of the last active cell (grid index = layer index)
        /// </summary>
        private int _ActiveCol = -1;
        /// <summary>
        /// Virtual top row and grid left column captured by SaveTopLeftCell and put back by
        /// RestoreTopLeftCell; -1 means nothing has been saved.
        /// </summary>
        private int _SavedTopRow=-1;
        private int _SavedLeftColumn=-1;
        /// <summary>
        /// Set while this control itself moves the grid's viewport (SetTopRow, ReInitialize,
        /// UpdateActiveCell), so handle_Grid_TopChange does not answer with another SetTopRow and
        /// reload.
        /// </summary>
        private bool _TopChangeEventDisabled= false;
        /// <summary>
        /// While false, SetActiveCell does nothing; UpdateTableStructure turns it off around the
        /// rebuild so Init does not move the active cell to 0,0.
        /// </summary>
        private bool _SetActiveCellEnabled = true;
        /// <summary>
        /// Turned off by the scrollbar's own Scroll handler, so SetTopRow does not write back into
        /// _vScrollBar1.Value while the scrollbar is reporting its change.
        /// </summary>
        private bool _SetScrollbarValueWhenSetTopRow = true;
        /// <summary>
        /// Lock and running flags for the column width handler, written and read only through
        /// LockEventHandler, IsEventHandlerLocked and IsEventHandlerRunning.
        /// </summary>
        private bool _ColumnWidthChangedHandlerLocked;
        private bool _ColumnWidthChangedHandlerRunning;
        /// <summary>
        /// Virtual row where a row-header drag started; -1 means no drag is active, and
        /// handle_Grid_vRowSelecting then ignores every call.
        /// </summary>
        private int _RowSelection_StartRow = -1;
        /// <summary>
        /// Virtual row most recently reached by the drag, reset to -1 when the drag ends in
        /// Handle_Grid1_AfterRowsSelecting; auto-scroll during selection extends the drag from
        /// here.
        /// </summary>
        private int _RowSelection_SelectingRow = -1;
        /// <summary>
        /// Grid column where a column-header selection started, set by a plain click in
        /// handle_Grid_ColumnsSelected and cleared by any cell click; -1 stops
        /// handle_Grid_ColumnSelecting.
        /// </summary>
        private int _ColumnSelection_StartCol = -1;
        /// <summary>
        /// Column last reached while dragging across column headers; used to skip repeated events
        /// for the same column and as the start for horizontal auto-scroll selection.
        /// </summary>
        private int _ColumnSelection_SelectingCol = -1;

        /// <summary>
        /// Objects shown in the table, in display order; the list position is the virtual row, and
        /// each entry holds the object's key and its Selected flag.
        /// </summary>
        private List<LayerObject>           _LayerObjects;
        /// <summary>
        /// Only its keys are read here, to reject duplicates in AddObjects; the stored index is the
        /// list position at the time of adding.
        /// </summary>
        private SortedList<int,int>         _LayerObjectKeys;    // <Key of layer object, Index of layer object>
        /// <summary>
        /// Set by a right click on a column header when objects exist; the int overloads of
        /// ClipboardCopy and ClipboardPaste then target that header's column, while the
        /// parameterless overloads clear it first.
        /// </summary>
        private bool                        _RightClickInColumnHeader;
        /// <summary>
        /// Set between BeginUpdate and EndUpdate; while set, changes to the object list only set
        /// _ContentChanged instead of raising ContentChanged and rebuilding the sheet.
        /// </summary>
        private bool                        _UpdatingObjects;
        private bool                        _ContentChanged;
        /// <summary>
        /// Cell range selection in virtual rows and grid columns, kept apart from the grid's own
        /// selection because the grid holds only the loaded window; UpdateGridSelection draws the
        /// loaded part from it.
        /// </summary>
        private SelectedRange               _SelectedRange;
        /// <summary>
        /// False during RefreshAll so InitColumn keeps the current column widths instead of
        /// resetting them from each column's DisplayWidth.
        /// </summary>
        private bool                        _UpdateColumnWidth=true;
        /// <summary>
        /// _ChangedColumns holds column keys and _ChangesOfChangedColumns the matching change
        /// arrays at the same positions; both are created when a layer column change begins and
        /// read when it ends.
        /// </summary>
        private ArrayList                   _ChangedColumns;
        private ArrayList                   _ChangesOfChangedColumns;
        /// <summary>
        /// True between BeginSelection and EndSelection; SelectLayerObject then skips raising
        /// SelectionChanged.
        /// </summary>
        private bool                        _IsSelecting;
		/// <summary>
		/// Two-dimensional buffer sized rows by columns in Init, filled by ReloadData and pushed to
		/// the sheet in one SetArray call.
		/// </summary>
		private object[,]                   _ReloadBuffer;
        /// <summary>
        /// One entry per column key remembering the last sort direction chosen by a header double
        /// click; entries are added for new columns and kept for known ones.
        /// </summary>
        private Collection<ColumnSortInfo>  _ColumnSortInfo; 
        /// <summary>
        /// Columns currently shown; the collection handed to AttachLayer or UpdateVisibleColumns is
        /// stored as is, so changes here are seen by the caller and the other way round.
        /// </summary>
        private Collection<Column>          _VisibleColumns;
        /// <summary>
        /// Supplies the context menu shown by PopupContextMenu; set through
        /// Init(InfoBrowserControl).
        /// </summary>
        private InfoBrowserControl _infoBrowserControl;

	    #region ColumnSortType
	    
	    /// <summary>
	    /// Last direction chosen for a column by double clicking its header; None means its header
	    /// has not been double clicked yet.
	    /// </summary>
	    private enum ColumnSortType
	    {
	        None,
	        Up,
	        Down
	    }
	    #endregion
	    #region ColumnSortInfo
	    /// <summary>
	    /// Pairs a column key with its last sort direction; entries are found by key through
	    /// GetColumnSortInfo.
	    /// </summary>
	    private class ColumnSortInfo
	    {
	        public string ColumnKey;
	        public ColumnSortType LastSortType;
	        
	        public ColumnSortInfo(string Key, ColumnSortType SortType)
	        {
	            this.ColumnKey = Key;
	            this.LastSortType = SortType;
	        }
	    }
	    #endregion
	    #region ColumnByIndexComparer
	    
	    /// <summary>
	    /// Orders Column objects by Index ascending, so copied columns follow grid order rather
	    /// than the order they were made visible; both arguments must be Column instances or the
	    /// casts throw.
	    /// </summary>
	    private class ColumnByIndexComparer : IComparer
	    {
	        public int Compare(object x, object y)
	        {
	            SymeLor.GeoMarketing.Api.Column  c1 = (Column)x;
	            SymeLor.GeoMarketing.Api.Column  c2 = (Column)y;
	            if (c1.Index == c2.Index)
	                return 0;
	            else if (c1.Index < c2.Index)
	                return -1;
	            else
	                return 1;
	        }
	    }
	    #endregion

		/// <summary>
		/// Constructor for SelectedLayerObjectsViewer.
		/// </summary>
		public SelectedLayerObjectsViewer()		
		{
			// Creates _grid1, _grid1Sheet1 and _vScrollBar1; every following step uses them.
			InitializeComponent();

            _grid1.VisualStyles = FarPoint.Win.VisualStyles.On;

            // change keyboard handling
            _grid1.ActiveSheet.OperationMode = FarPoint.Win.Spread.OperationMode.Normal;
            // MultiRange lets the sheet hold several selections at once, which Ctrl column-header
            // drags and the row-by-row selection in handle_Grid_vRowSelecting rely on.
            _grid1.ActiveSheet.SelectionPolicy = FarPoint.Win.Spread.Model.SelectionPolicy.MultiRange;
            FarPoint.Win.Spread.InputMap im = _grid1.GetInputMap(FarPoint.Win.Spread.InputMapMode.WhenAncestorOfFocused);
            // Down, Up and F2 are mapped to no action in the grid's key map, so vertical keyboard
            // movement goes only through NavigateOnKeyDown, which can reload the window, and F2 no
            // longer starts editing through the key map.
            im.Put(new FarPoint.Win.Spread.Keystroke(Keys.F2, Keys.None, false), FarPoint.Win.Spread.SpreadActions.None);
            im.Put(new FarPoint.Win.Spread.Keystroke(Keys.Down, Keys.None, false), FarPoint.Win.Spread.SpreadActions.None);
            im.Put(new FarPoint.Win.Spread.Keystroke(Keys.Up, Keys.None, false), FarPoint.Win.Spread.SpreadActions.None);                    
                 
            // alle werte initialisieren
            _Disposed = false;             
            _VirtualRowCount = 0;
            // -1 means no rows are loaded, which makes CanDisplayData false and forces the first
            // SetTopRow to call ReloadData.
            _firstVirtualRowInGrid = -1;
            _ActiveRow = -1;
            _ActiveCol = -1;
            
            // private members
            _LayerObjects = new List<LayerObject>();
            _LayerObjectKeys = new SortedList<int, int>();
            _SelectedRange = new SelectedRange();

            // The window starts at DEF_GRID_ROW_COUNT rows; SetRowCount resets it again and may
            // shrink it.
            SetDefGridRowCount();
            
            // make sure the grid has the standard cursor
            _grid1.GetRootWorkbook().SetCursor(CursorType.Normal, Cursors.Arrow);
                     
            // show Splitbox (error with splitbox: spread does not update the visible rows correctly)
            _grid1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Always;
            _grid1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.AsNeeded;

            // Only grid, sheet, scrollbar and resize handlers are attached here; layer listeners
            // are added in AttachLayer.
            InitListeners();

            // Starts with an empty sheet: no rows, no columns and no active cell.
            Init(0, 0);
		}		

        #region Initialization

        /// <summary>
        /// Must be called before any right click, since PopupContextMenu reads its menu from this
        /// control.
        /// </summary>
        public void Init(InfoBrowserControl infoBrowserControl)
        {
             this._infoBrowserControl = infoBrowserControl;
        }

        /// <summary>
        /// Gets or sets the width of the row header. This is a distance in mm.
        /// </summary>
        public float RowHeaderWidth
        {
             get
             {
                return _grid1Sheet1.RowHeader.Columns[0].Width;
             }

             set
             {
                  _grid1Sheet1.RowHeader.Columns[0].Width = value;
             }
        }
        #endregion
           

        #region "public"
        /// <summary>
        /// Attaching the layer already shown is a no-op; another layer is detached first so its
        /// application listeners are removed before new ones are added.
        /// </summary>
        public void AttachLayer(SymeLor.GeoMarketing.Api.Layer layer, Collection<SymeLor.GeoMarketing.Api.Column> visibleColumns)
        {           
            if (_layer != null && _layer.Key == layer.Key) 
                return; 
                       
            if (_layer != null)
                DetachLayer();

            _layer = layer;
            // The collection is kept by reference; InitColumn reads it for each column's
            // visibility.
            _VisibleColumns = visibleColumns;

            AttachLayerListeners();

            // -1 marks the window as unloaded so the next SetTopRow reloads from the new layer.
            _firstVirtualRowInGrid = -1;

            // With zero rows Init only creates the columns; rows appear once objects are added and
            // RefreshAll rebuilds the sheet from _LayerObjects.
            Init(0, _layer.Columns.Count);
            
            for (int i = 0; i < _layer.Columns.Count; i++)
                InitColumn(i);
                
            // Sort info must exist for every column before a header double click, otherwise that
            // handler finds no entry and returns.
            UpdateColumnSortInfo();
            OptimizeRowHeight();
            if (_grid1.ActiveSheet.RowCount > 0)
            {
                SetTopRow(0);
                if (_grid1.ActiveSheet.ColumnCount > 0)
                    SetActiveCell(0, 0);       
            }    
        }

        public void DetachLayer()
        {
            if (_layer != null)
            {
                // Clears the caller's collection too, since it is the same object passed to
                // AttachLayer.
                _VisibleColumns.Clear();
                // Listeners are removed while _layer is still set, because DetachLayerListeners
                // returns early when it is null.
                DetachLayerListeners();
                _layer = null;
                Init(0, 0);
            }
        }


        /// <summary>
        /// All calls to SelecteLayerObjectsViewer.AddObject(), SelectedLayerObjectsViewer.RemoveSelectedObjects(),
        /// SelectedLayerObjectsViewer.RemoveAllObjects() between SelectedLayerObjectsViewer.BeginUpdate() and
        /// SelectedLayerObjectsViewer.EndUpdate() do not raise SelectionChangedHandler or ContentChangedHandler
        /// events until SelecteLayerObjectsViewer.EndUpdate() is called. Use this method if you are going to
        /// add a lot of objects and want to avoid flickering.
        /// </summary>
        public void BeginUpdate()
        {
            // _ContentChanged is reset here so EndUpdate reports only changes made after this
            // call.
            this._UpdatingObjects = true;
            this._ContentChanged = false;
        }

        /// <summary>
        /// Raises ContentChanged at most once for everything done since BeginUpdate, then always
        /// clears selections and rebuilds the sheet, even when nothing changed.
        /// </summary>
        public void EndUpdate()
        {
            this._UpdatingObjects = false;
            if (_ContentChanged)
            {
                Raise_ContentChanged();
                _ContentChanged = false;
            }
            this.ClearAllSelections();
            RefreshAll();
        }

        /// <summary>
        /// Gets an object that represents all columns displayed in the table.
        /// </summary>
        public FarPoint.Win.Spread.Columns Columns
        {
            get
            {
                return _grid1Sheet1.Columns;
            }
        }

        /// <summary>
        /// Gets or sets the policy used by this spreadsheet control to determine if the
        /// spreadsheet application should show a horizontal scroll bar.
        /// </summary>
        public FarPoint.Win.Spread.ScrollBarPolicy HorizontalScrollBarPolicy
        {
            get
            {
                return _grid1.HorizontalScrollBarPolicy;
            }
            set
            {
                _grid1.HorizontalScrollBarPolicy = value;
            }
        }

        /// <summary>
        /// Sets the left column of the viewport.
        /// </summary>
        public void SetViewportLeftColumn(int sheetIndex, int width)
        {   
            _grid1.SetViewportLeftColumn(sheetIndex, width);     
        }


        /// <summary>
        /// Adds Layer Objects the that should be shown in the table.
        /// </summary>
        /// <param name="Keys">
        /// Keys of the Layer Objects to be loaded.
        /// </param>
        public void AddObjects(int[] Keys)
        {            
            // Keys already shown are skipped, as are repeats within Keys, so each object appears
            // once; new objects are appended unselected. Example: list {3} with Keys {5, 3, 5}
            // adds only 5.
            for (int i = 0; i < Keys.Length; i++)
            {                
                if (!_LayerObjectKeys.ContainsKey(Keys[i]))
                {
                    _LayerObjectKeys.Add(Keys[i], _LayerObjects.Count);                    
                    _LayerObjects.Add(new LayerObject(Keys[i], false));                    
                }
            }
           
            // Outside BeginUpdate every call raises the event, resets selections and rebuilds the
            // whole sheet; inside, only the pending flag is set.
            if (!_UpdatingObjects)
            {
                Raise_ContentChanged();
                ClearAllSelections();
                RefreshAll();
            }
            else
            {
                _ContentChanged = true;
            }
        }

        public void RemoveSelectedObjects()
        {            
            // Walks forward and steps i back after each RemoveAt, so the element that slid into
            // position i is checked too. Example: flags [T, T, F] remove index 0 twice and keep
            // the last object.
            for (int i = 0; i < _LayerObjects.Count; i++)
            {
                if (_LayerObjects[i].Selected)
                {
                    _LayerObjectKeys.Remove(_LayerObjects[i].Key);
                    _LayerObjects.RemoveAt(i);
                    i--;
                }
            }
            
            if (!_UpdatingObjects)
            {
                Raise_ContentChanged();
                ClearAllSelections();
                RefreshAll();
            }
            else
            {
                _ContentChanged = true;
            }
        }

        public void RemoveAllObjects()
        {                      
            // Both collections are emptied together so any key can be added again later.
            _LayerObjects.Clear();
            _LayerObjectKeys.Clear();

            if (!_UpdatingObjects)
            {
                Raise_ContentChanged();
                ClearAllSelections();
                RefreshAll();
            }
            else
            {
                _ContentChanged = true;
            }
        } 

        /// <summary>
        /// Gets the number of objects in the control.  
        /// </summary>        
        public int ObjectCount
        {
            get
            {
                return _LayerObjects.Count;
            }
        }

        public void Sort(int ColumnIndex, bool Up)
        {
            // No layer or an out-of-range column leaves the order unchanged.
            if (_layer == null || ColumnIndex < 0 || ColumnIndex >= _layer.Columns.Count)
                return; 
  
            // Sorting, clearing the selection and rebuilding the sheet run inside one layer
            // transaction, which is committed even if they throw.
            _layer.StartTransaction();
            try
            {
                _LayerObjects.Sort(new ColumnValueComparer(_layer, ColumnIndex, Up));
                // Cell ranges refer to virtual rows, which now hold other objects, so they are
                // cleared before the rebuild.
                ClearAllSelections();
                RefreshAll();
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }


        /// <summary>
        /// Executes the ClipboardCut method.
        /// This method is overriden because the desired Cut functionality is not working
        /// and also not needed.
        /// </summary>
        public override void ClipboardCut()
        {
            this.ClipboardCopy();            
        }
        /// <summary>
        /// Executes the ClipboardCopy method.
        /// Copies the formatted selected or shown data to clipboard.
        /// </summary>
        public override void ClipboardCopy()
        {            
            // Clears the column-header target so this overload copies from the selection or the
            // active cell, never from a header right-clicked earlier.
            _RightClickInColumnHeader = false;
            this.CopyDataToClipboard(-1);
        }

        public void ClipboardCopy(int columnIndex)
        {
            // Keeps _RightClickInColumnHeader as set, so when the last right click was on a column
            // header the whole of column columnIndex is copied unless objects, a cell range or
            // whole columns are selected.
            this.CopyDataToClipboard(columnIndex);
        }

        /// <summary>
        /// Exectues the ClipboardPaste method.
        /// Reads the content of the clipboard and tries to paste the information to the range or the 
        /// column where the current page is located or at the end of the grid. 
        /// If the information to paste is larger than that the area overwrite the maximum available 
        /// area is changed.
        /// </summary>
        public override void ClipboardPaste()
        {            
            // Clears the column-header target so this overload pastes into the range, selected
            // columns or active position, never into a header right-clicked earlier.
            _RightClickInColumnHeader = false;
            this.PasteDataFromClipboard(-1);
        }

        public void ClipboardPaste(int columnIndex)
        {
            // Keeps the header target, so after a right click on a column header the paste fills
            // column columnIndex for all objects when no range or columns are selected.
            this.PasteDataFromClipboard(columnIndex);
        }

        public override int[] ObjectKeysOfSubset 
        {
            get
            {
                // The subset is the whole list shown here, not only the selected objects.
                return GetAllObjectKeys();
            }
        }
        
        /// <summary>
        /// Stops at the first object whose Selected flag is set.
        /// </summary>
        public bool IsAnyLayerObjectSelected()
        {
            for (int i = 0; i < _LayerObjects.Count; i++)
            {
                if (IsLayerObjectSelected(i))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keys come back in display order.
        /// </summary>
        public int[] GetSelectedObjectKeys()
        {
            List<int> lstKeys = new List<int>();
            for (int i = 0; i < _LayerObjects.Count; i++)
            {
                if (_LayerObjects[i].Selected)
                {
                    lstKeys.Add(_LayerObjects[i].Key);
                }
            }
            return lstKeys.ToArray();
        }

        public int[] GetAllObjectKeys()
        {
            List<int> lstKeys = new List<int>();
            for (int i = 0; i < _LayerObjects.Count; i++)
            {
                lstKeys.Add(_LayerObjects[i].Key);                
            }
            return lstKeys.ToArray();
        }

        /// <summary>
        /// Gets the virtual top row of the table.
        /// (The row index can be used as an index for
        /// the Layer objects)
        /// </summary>
        /// <returns></returns>
        public int GetTopRow()
        {
            // The grid's viewport top is an index inside the loaded window, so the window start is
            // added. Example: window starting at virtual row 400 with viewport top 12 gives 412.
            return _firstVirtualRowInGrid + _grid1.GetViewportTopRow(0);            
        }
        /// <summary>
        /// Sets the virtual top row of the table.
        /// </summary>
        /// <param name="row">The index of the row to be set top.</param>
        public void SetTopRow(int row)
        {
            // Clamps to 0..count-1; with no objects the row becomes -1 and then 0. Example: 1200
            // with 1000 objects becomes 999.
            if (row >= _VirtualRowCount)
                row = _VirtualRowCount -1;
            if (row < 0)
                row = 0;
                        
            // When the requested row and the visible rows below it are not all loaded, the window
            // is refilled around the row, and row labels and the cell-range selection are redrawn
            // for the new window.
            if (!CanDisplayData(row))
            {                
                ReloadData(row);
                UpdateGridRowNumbers();                
                UpdateGridSelection();           
            }

            int gridRow = GridRowFromVirtualRow(row);
            // The viewport is moved with TopChange suppressed, otherwise handle_Grid_TopChange
            // would call SetTopRow again for the same move.
            _TopChangeEventDisabled = true;
            _grid1.SetViewportTopRow(0, gridRow);
            _TopChangeEventDisabled = false; 
            
            // The scrollbar value is read back from where the grid actually placed the top row
            // rather than taken from row.
            if (_SetScrollbarValueWhenSetTopRow)
            {
                int topRow = _grid1.GetViewportTopRow(0);                
                _vScrollBar1.Value = VirtualRowFromGridRow(topRow);                
            }
        }
        /// <summary>
        /// Sets the virtual top row of the table
        /// if the row is currently not visible.
        /// </summary>
        /// <param name="row"></param>
        public void BringIntoView(int row)
        {
            // A row already in view leaves the scroll position alone.
            if (IsVirtualRowVisible(row))
                return;
            SetTopRow(row);
        }
        /// <summary>
        /// Calls the BringIntoView() method and sets
        /// the cell cursor to the position <Row,Column>
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        public override void ActivateCell(int row, int column)
        {
            // Scrolls only when needed, then moves the active cell; SetActiveCell clamps the row
            // and column.
            BringIntoView(row);
            SetActiveCell(row, column);
        }
        
        public void RefreshAll()
        {
            // Widths are kept during the rebuild; ReInitialize catches its own exceptions, so the
            // flag is restored afterwards in any case.
            _UpdateColumnWidth = false;
            ReInitialize();
            _UpdateColumnWidth = true;
        }

        /// <summary>
        /// Sets the width of the row header in millimeters.
        /// </summary>
        /// <param name="width"></param>
        public void SetRowHeaderWidth(float width)
        {
            // sheetindex = -1 --> active sheet            
            FarPoint.Win.Spread.Column rowheader = _grid1.ActiveSheet.RowHeader.Columns[0];
            rowheader.Width = width;
            
        }
        /// <summary>
        /// Returns the preferred width of the row header in millimeters.
        /// </summary>
        public float GetPreferredRowHeaderWidth()
        {
            FarPoint.Win.Spread.Column rowheader = _grid1.ActiveSheet.RowHeader.Columns[0];
            return rowheader.GetPreferredWidth();
        }

        public void ColumnVisibilityChanged(Column column, bool visible)
        {
            // Keeps _VisibleColumns free of duplicates and applies visibility to the grid column
            // at column.Index, since grid columns follow layer column indices.
            if (visible && !_VisibleColumns.Contains(column))
                _VisibleColumns.Add(column);
            else if (!visible && _VisibleColumns.Contains(column))
                _VisibleColumns.Remove(column);
            
            _grid1.ActiveSheet.Columns[column.Index].Visible = visible;
        }

        public void UpdateVisibleColumns(Collection<Column> visibleColumns)
        {
            this._VisibleColumns = visibleColumns;
            // Requires an attached layer; grid column i is shown exactly when layer column i is in
            // the new collection.
            for (int i = 0; i < _grid1.ActiveSheet.Columns.Count; i++)
                _grid1.ActiveSheet.Columns[i].Visible = _VisibleColumns.Contains(_layer.Columns[i]);
        }

        public void UpdateTableStructure()
        {
            // Order matters: sort info for new columns, then stale visible columns pruned, then
            // the sheet rebuilt, so InitColumn sees the pruned list.
            UpdateColumnSortInfo();
            UpdateVisibleColumns();

            // SetActiveCell is disabled during the rebuild so Init does not move the active cell
            // to 0,0; the previous setting is restored afterwards, not forced to true.
            bool enableInfoControlsKeeper = _SetActiveCellEnabled;
            _SetActiveCellEnabled = false;

            _grid1.SuspendLayout();
            RefreshAll();
            _grid1.ActiveSheet.ClearSelection();
            _grid1.ResumeLayout();

            _SetActiveCellEnabled = enableInfoControlsKeeper;

            Raise_StructureChanged();
        }

        public Collection<Column> VisibleColumns
        {
            get
            {
                return _VisibleColumns;
            }
        }

        /// <summary>
        /// Copies the active cell's value into every writable cell of the target: a multi-cell
        /// range, otherwise the selected whole columns over all objects; with neither it returns
        /// without writing.
        /// </summary>
        public void FillUpSelectedRange()
        {
            object setValue = null;
            int[] DestColumnIndices = null;
            int FirstRow = -1;
            int LastRow = -1;

            ArrayList alCols = new ArrayList();
            SymeLor.GeoMarketing.Api.Column[] SelectedColumns = null;

            int gridRow, column;
            // The active cell supplies the single source value for every target cell.
            GetActiveCell(out gridRow, out column);
            int objIndex = GetLayerObjectIndex(gridRow);

            if (_SelectedRange.HasMultipleCells)
            {
                // One slot per range column; locked columns get -1 so they are skipped while
                // positions stay aligned. Example: range columns 2..4 with column 3 locked gives
                // [2, -1, 4].
                DestColumnIndices = new int[_SelectedRange.LastCol - _SelectedRange.FirstCol + 1];

                for (int col = _SelectedRange.FirstCol; col <= _SelectedRange.LastCol; col++)
                {
                    if (_layer.Columns[col].IsInputLocked)
                    {
                        DestColumnIndices[col - _SelectedRange.FirstCol] = -1;
                    }
                    else
                    {                        
                        DestColumnIndices[col - _SelectedRange.FirstCol] = _layer.Columns[col].Index;
                        alCols.Add(_layer.Columns[col]);
                    }
                }
                FirstRow = _SelectedRange.FirstRow;
                LastRow = _SelectedRange.LastRow;

                // DBNull is kept as is; any other value is taken in its formatted form, the same
                // text the grid shows.
                setValue = _layer.GetValue(objIndex, column);
                if (!(setValue is System.DBNull))
                    setValue = _layer.GetFormattedValue(objIndex, column);
            }
            else 
            {
                SelectedColumns = GetSelectedColumns();
                if (SelectedColumns.Length > 0)
                {
                    DestColumnIndices = new int[SelectedColumns.Length];
                    
                    for (int i = 0; i < SelectedColumns.Length; i++)
                    {
                        if (SelectedColumns[i].IsInputLocked)
                        {
                            DestColumnIndices[i] = -1;
                        }
                        else
                        {                            
                            DestColumnIndices[i] = SelectedColumns[i].Index;
                            alCols.Add(SelectedColumns[i]);
                        }
                    }                
                    FirstRow = 0;
                    // Whole selected columns span all objects, virtual rows 0 to count-1.
                    LastRow = _LayerObjectKeys.Count - 1;
                }
                else
                    return;
                setValue = _layer.GetValue(objIndex, column);
                if (!(setValue is System.DBNull))
                    setValue = _layer.GetFormattedValue(objIndex, column);
            }
                            
            // Only the unlocked destination columns are handed to BeginSetValues.
            SelectedColumns = (Column[]) alCols.ToArray(typeof(Column));

			Progress progress = null;
			// A progress display is started only above 100 rows. Example: rows 10..300 give a
			// range of 291.
			int range = LastRow - FirstRow + 1;
			if (range > 100)
            {
				progress = new Progress("Progress_SetValues", 1, range, 0);
				_layer.Application.Raise_ProgressStart(progress);
			}

            _layer.BeginSetValues(SelectedColumns);
			try
			{
                int progressSteps=0;
				for (int row = FirstRow; row <= LastRow; row++)
				{
					// Each virtual row is mapped to the layer's current object index before
					// writing.
					int objectIndex = GetLayerObjectIndex(row);                
					for (int j = 0; j < DestColumnIndices.Length; j++)
					{
						if (DestColumnIndices[j] != -1)
						{
                            // An ID column is left untouched when the layer has a member layer.
                            if (!_layer.Columns[DestColumnIndices[j]].IsIdColumn || _layer.MemberLayer == null)
                            {
                                if (GuiTools.CheckIfValueChangeIsAllowed(_layer, objectIndex, DestColumnIndices[j], setValue, false))
                                {
                                    object newValue;
                                    SymeLor.GeoMarketing.Api.Column destColumn = _layer.Columns[DestColumnIndices[j]];
                                    if (setValue is DBNull)
                                        newValue = setValue;
                                    else
                                    {
                                        // Numeric columns receive 0 when the text cannot be
                                        // converted, e.g. "abc" into an integer column.
                                        if (destColumn.IsNumeric && setValue is string && !destColumn.CanConvert((string)setValue))
                                            newValue = 0;
                                        else
                                            newValue = setValue;
                                    }
                                    _layer.SetValue(objectIndex, DestColumnIndices[j], newValue);
                                }
                            }
						}
					}
					// Progress counts rows from 0, and a cancel stops after the current row; rows
					// already written stay written.
					if (progress != null)
					{
						progress.Value = progressSteps++;
						_layer.Application.Raise_ProgressStep(progress);
						if (progress.Cancelled)
							break;
					}
				}
			}
			catch (Exception exc)
			{
				// An exception rolls back the layer transaction and is reported; EndSetValues and
				// the progress reset still run in finally.
				_layer.RollbackTransaction();
				GuiTools.HandleUnexpectedException(this, exc);
			}
			finally
			{
				_layer.EndSetValues();
				if (progress != null)
					_layer.Application.Raise_ProgressReset(progress);
			}
        }
        #endregion "public"

		#region "event handling"
        #region InitListeners
        
        /// <summary>
        /// Called once from the constructor. handle_Grid_ColumnWidthChange and
        /// handle_Grid_ColumnWidthChanged are both attached to ColumnWidthChanged: the first
        /// recalculates the scrollbars, the second forwards the event.
        /// </summary>
        private void InitListeners()
        {
            this.Resize += new EventHandler(handle_Resize);
            _vScrollBar1.Scroll += new ScrollEventHandler(handle_VScrollbar_Scroll);
            _grid1.Change += new ChangeEventHandler(handle_Grid_Change);
            _grid1.CellClicked += new CellClickEventHandler(handle_Grid_CellClicked);
            _grid1.ColumnSelecting += new MyFpSpread.SelectionHandler(handle_Grid_ColumnSelecting);
            _grid1.ColumnsSelected += new MyFpSpread.SelectionHandler(handle_Grid_ColumnsSelected);
            _grid1.ColumnWidthChanged += new FarPoint.Win.Spread.ColumnWidthChangedEventHandler(handle_Grid_ColumnWidthChange);
            _grid1.RowHeightChanged += new RowHeightChangedEventHandler(handle_Grid_RowHeightChange);
            _grid1.KeyDown += new System.Windows.Forms.KeyEventHandler(handle_Grid_KeyDown);
            _grid1.MouseWheeled += new MyFpSpread.MouseWheelHandler(handle_Grid_MouseWheeled);
            _grid1.SelectionChanging += new SelectionChangingEventHandler(handle_Grid_SelectionChanging);
            _grid1.QuerySelectionScroll += new MyFpSpread.SelectionScrollHandler(handle_Grid_QuerySelectionScroll);
            _grid1.TopChange += new TopChangeEventHandler(handle_Grid_TopChange);
            _grid1.DialogKeyDown += new MyFpSpread.DialogKeyDownHandler(this.handle_Grid_DialogKeyDown);
            _grid1.LeftChange += new LeftChangeEventHandler(handle_Grid_LeftChange);
            _grid1.ColumnWidthChanged += new FarPoint.Win.Spread.ColumnWidthChangedEventHandler(handle_Grid_ColumnWidthChanged);
            _grid1Sheet1.PropertyChanged += new SheetViewPropertyChangeEventHandler(this.Handle_Grid1_Sheet1_PropertyChanged);
            _grid1.RowColumnHeaderClicked += new MyFpSpread.DefaultClickHandler(this.Handle_Grid1_RowColumnHeaderClicked);
            _grid1.RowsSelected += new MyFpSpread.SelectionHandler(this.Handle_Grid1_RowsSelected);
            _grid1.RowSelecting += new MyFpSpread.SelectionHandler(this.handle_Grid_RowSelecting);
            _grid1.AfterRowsSelecting += new MyFpSpread.SelectionHandler(this.Handle_Grid1_AfterRowsSelecting);
            _grid1.ColumnDoubleClicked += new MyFpSpread.RowColumnDoubleClickedHandler(this.Handle_Grid1_ColumnDoubleClicked);
            _grid1.MouseDownInRowOrColumnHeader += new EventHandler(Handle_Grid1_MouseDownInRowOrColumnHeader);
            _grid1.ClipboardCopy += new EventHandler(handle_Grid_ClipboardCopy);
            _grid1.ClipboardPaste += new EventHandler(handle_Grid_ClipboardPaste);
            _grid1.EditModeOn += new EventHandler(Handle_grid1_EditModeOn);
        }
        #endregion                   
  
        private void Handle_grid1_EditModeOn(object sender, EventArgs e)
        {            
            // Editing is cancelled right after it starts for locked, linked-in, calculated and
            // aggregated-from-below columns, so these cells stay read-only even though InitColumn
            // locks the grid column only for IsLocked.
            int column = _grid1.ActiveSheet.ActiveCell.Column.Index;
            Column c = _layer.Columns[column];
            if (c.IsLocked || c.IsLinkedIn || c.CalculationMode == ColumnCalculationMode.Calculated || c.IsAggregatedFromBelow)
                _grid1.EditMode = false;
        }

        private void Handle_Grid1_MouseDownInRowOrColumnHeader(object sender, EventArgs e)
        {
            // External subscribers are told first; then the grid takes focus so keyboard handling
            // follows the click.
            if (MouseDownInRowOrColumnHeader != null)
                MouseDownInRowOrColumnHeader(this, new EventArgs());
            _grid1.Focus();
        }
        /// <summary>
        /// Same vertical auto-scroll as the vertical part of handle_Grid_QuerySelectionScroll, with
        /// exceptions reported through GuiTools; InitListeners registers
        /// handle_Grid_QuerySelectionScroll for the grid event.
        /// </summary>
        private void Handle_Grid1_QuerySelectionScroll(MyFpSpread.ScrollDirectionType st, MyFpSpread.ScrollDelta sd)
        {
            try
            {
                int nscroll = 0;
                if (st == MyFpSpread.ScrollDirectionType.Up || st == MyFpSpread.ScrollDirectionType.Down)
                {
                    int newtopgridrow = 0;
                    int topvrow = VirtualRowFromGridRow(_grid1.GetViewportTopRow(0));
                    switch (sd)
                    {
                        case MyFpSpread.ScrollDelta.Small:
                            {
                                nscroll = 1;
                                break;
                            }
                        case MyFpSpread.ScrollDelta.Medium:
                            {
                                nscroll = 10;
                                break;
                            }
                        case MyFpSpread.ScrollDelta.Large:
                            {
                                nscroll = 40;
                                break;
                            }
                    }
                    if (st == MyFpSpread.ScrollDirectionType.Up)
                    {
                        // Up: the top moves nscroll rows up, not below 0, and the row-header drag
                        // is extended one row at a time from the row above the last one reached.
                        // Example: last reached 50 with Medium gives rows 49 down to 40.
                        newtopgridrow = (topvrow - nscroll) > 0 ? (topvrow - nscroll) : 0;
                        this.SetTopRow(newtopgridrow);
                        for (int i = _RowSelection_SelectingRow - 1, n = _RowSelection_SelectingRow - nscroll; i >= n; i--)
                        {
                            if (i < 0)
                            {
                                break;
                            }
                            this.handle_Grid_RowSelecting(GridRowFromVirtualRow(i), null);
                        }
                    }
                    else if (st == MyFpSpread.ScrollDirectionType.Down)
                    {
                        // Down: the new top is capped at _VirtualRowCount, and SetTopRow clamps it
                        // further to the last row.
                        newtopgridrow = (topvrow + nscroll) < _VirtualRowCount ? (topvrow + nscroll) : _VirtualRowCount;
                        this.SetTopRow(newtopgridrow);

                        for (int i = _RowSelection_SelectingRow + 1, n = _RowSelection_SelectingRow + nscroll; i <= n; i++)
                        {
                            if (i >= _VirtualRowCount)
                            {
                                break;
                            }
                            // These rows are already virtual, so the virtual variant is called
                            // directly.
                            this.handle_Grid_vRowSelecting(i, null);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }
        private void Handle_Grid1_AfterRowsSelecting(int RowOrColumn, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // Ends the drag; the grid's highlight is cleared and the dragged range is turned
                // into object selection.
                _RowSelection_SelectingRow = -1;

                _grid1.ActiveSheet.ClearSelection();
                RowHeadersSelected();
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }
        private void handle_Grid_RowSelecting(int RowOrColumn, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // Grid rows from the event are converted to virtual rows before extending the
                // drag.
                int vRowOrColumn = VirtualRowFromGridRow(RowOrColumn);
                handle_Grid_vRowSelecting(vRowOrColumn, e);
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }
        private void handle_Grid_vRowSelecting(int vRowOrColumn, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // Ignored when no drag has started or the pointer is still on the row last
                // handled, which avoids rebuilding the selection on every move within one row.
                if (_RowSelection_StartRow == -1 || vRowOrColumn == _RowSelection_SelectingRow)
                {
                    return;
                }

                int nRows = 0;
                int firstRow = -1;                

                // The span runs from the smaller to the larger of anchor and current row. Example:
                // anchor 10 and current 4 give firstRow 4 and nRows 7; current 14 gives firstRow
                // 10 and nRows 5.
                if (vRowOrColumn <= _RowSelection_StartRow)
                {
                    nRows = _RowSelection_StartRow - vRowOrColumn + 1;
                    firstRow = vRowOrColumn;
                }
                else
                {
                    nRows = vRowOrColumn - _RowSelection_StartRow + 1;
                    firstRow = _RowSelection_StartRow;
                }
                
                _RowSelection_SelectingRow = vRowOrColumn;
               
                int grRow0;
                int grRow1;
                // Only the part of the span inside the loaded window can be highlighted; rows
                // outside it are skipped.
                GridRangeFromVirtualRange(firstRow, firstRow + nRows - 1, out grRow0, out grRow1);
                    
                _grid1.ActiveSheet.ClearSelection();
                for (int i = grRow0; i <= grRow1; i++)
                {
                    // Each row is added as its own selection with column -1, one row high.
                    _grid1.ActiveSheet.AddSelection(i, -1, 1, 0);                    
                }

                // _SelectedRange is updated relative to its variable row, which keeps the range in
                // virtual rows even for parts that are not loaded.
                _SelectedRange.PutRows(vRowOrColumn - _SelectedRange.VariableRow);                
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }
        private void Handle_Grid1_RowsSelected(int RowOrColumn, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                int vRowOrColumn = VirtualRowFromGridRow(RowOrColumn);
                
                // A right click on a row header leaves both selections as they are.
                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {                                
                    return;
                }

                _SelectedRange.Clear();
                _grid1.ActiveSheet.ClearSelection();

                // Starts a row-header drag at this row, highlights it and sets the cell range to
                // span all columns of this row.
                _RowSelection_StartRow = vRowOrColumn;                
                _grid1.ActiveSheet.AddSelection(RowOrColumn, -1, 1, 0);
                                
                _SelectedRange.Initialize(vRowOrColumn, 0, _VirtualRowCount, _grid1.ActiveSheet.ColumnCount);
                _SelectedRange.PutCols(_grid1.ActiveSheet.ColumnCount);                
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }
        private void Handle_Grid1_ColumnDoubleClicked(int Column, System.Windows.Forms.MouseEventArgs e)
        {
			Column[] columns = new Column[1];
			columns[0] = _layer.Columns[Column];
                   
			// Without sort info for the column key nothing happens; UpdateColumnSortInfo adds
			// entries when a layer is attached or the structure is updated.
			ColumnSortInfo colInfo = GetColumnSortInfo(columns[0].Key);
            if (colInfo == null)
                return;

            // After Down the cycle returns to Up, so None is never reached again for a column once
            // it has been double clicked.
            switch (colInfo.LastSortType)
            {
                case ColumnSortType.None:
                    Raise_ColumnDoubleClicked(Column, true);
                    colInfo.LastSortType = ColumnSortType.Up;
                    break;

                case ColumnSortType.Up:
                    Raise_ColumnDoubleClicked(Column, false);
                    colInfo.LastSortType = ColumnSortType.Down;
                    break;

                case ColumnSortType.Down:
                    Raise_ColumnDoubleClicked(Column, true);
                    colInfo.LastSortType = ColumnSortType.Up;
                    break;
            }
        }

        private void Handle_Grid1_RowColumnHeaderClicked(System.Windows.Forms.MouseEventArgs e)
        {
            try
            {         
                // Only a left click on the corner header toggles object selection.
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    RowColumnHeaderClicked();                   
                }                    
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }
        private void Handle_Grid1_Sheet1_PropertyChanged(object sender, SheetViewPropertyChangeEventArgs e)
        {
            try
            {
                // Active-cell changes made by the grid itself, such as clicks, are mirrored into
                // _ActiveRow and _ActiveCol and reported, with the row stored as a virtual row.
                if (e.PropertyName.Equals("ActiveCell"))
                {
                    _ActiveRow = VirtualRowFromGridRow(_grid1.ActiveSheet.ActiveRowIndex);
                    _ActiveCol = _grid1.ActiveSheet.ActiveColumnIndex;
                    RaiseActiveCellChanged(_ActiveRow, _ActiveCol);
                }
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }
        private void AttachLayerListeners()
        {
            try
            {
                // Subscriptions go to the layer's application, so the handlers receive events for
                // every layer and filter by key themselves.
                _layer.Application.LayerDataChanged += new LayerDataChangedHandler(handle_Application_LayerDataChanged);
                _layer.Application.LayerContentChanged += new LayerContentChangedHandler(handle_Application_LayerContentChanged);
                _layer.Application.BeforeLayerColumnsChange += new ColumnsChangeHandler(handle_Application_BeforeLayerColumnsChange);
                _layer.Application.AfterLayerColumnsChange += new ColumnsChangeHandler(handle_Application_AfterLayerColumnsChange);
                _layer.Application.ColumnChanged += new ColumnChangedHandler(handle_Application_ColumnChanged);
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }
        private void DetachLayerListeners()
        {
            try
            {
                if (_layer == null || _layer.Application == null)
                    return;
                // Removing works with new delegate instances because delegates to the same method
                // and target compare equal.
                _layer.Application.LayerDataChanged -= new LayerDataChangedHandler(handle_Application_LayerDataChanged);
                _layer.Application.LayerContentChanged -= new LayerContentChangedHandler(handle_Application_LayerContentChanged);
                _layer.Application.BeforeLayerColumnsChange -= new ColumnsChangeHandler(handle_Application_BeforeLayerColumnsChange);
                _layer.Application.AfterLayerColumnsChange -= new ColumnsChangeHandler(handle_Application_AfterLayerColumnsChange);
                _layer.Application.ColumnChanged -= new ColumnChangedHandler(handle_Application_ColumnChanged);
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        private void handle_Resize(object sender, System.EventArgs e)
        {
            try
			{
				_grid1.SuspendLayout();
                System.Drawing.Point newPoint = new Point(0, 0);
                _grid1.Location = newPoint;
                int topGridRow = _grid1.GetViewportTopRow(0);
                int prevHeight = _grid1.Height;
                // The grid is kept at the control's height; if the last object is in view and the
                // control grew, the top is moved one row up so the extra space shows an earlier
                // row.
                _grid1.Height = this.Height;
                if (_VirtualRowCount > 0 && LastVirtualRowVisible() && prevHeight < _grid1.Height)
                {
                    int newTopRow = VirtualRowFromGridRow(topGridRow - 1);
                    if (newTopRow != -1)
                        SetTopRow(newTopRow);
                }

                InitScrollbars();
                UpdateGridRowNumbers();
                _grid1.ResumeLayout();
			}
			catch (Exception exc)
			{	
				GuiTools.HandleUnexpectedException(this, exc);
			}
        }
        
        protected virtual void handle_VScrollbar_Scroll(object	sender, System.Windows.Forms.ScrollEventArgs e)
        {
			try
			{
				// Dragging the thumb is ignored, so the table moves when the thumb is released or
				// on arrow and page clicks; EndScroll only closes the sequence and is skipped too.
				if (e.Type == ScrollEventType.ThumbTrack)
					return;
				if (e.Type != ScrollEventType.EndScroll)
				{
                    _SetScrollbarValueWhenSetTopRow = false;
                    SetTopRow(e.NewValue);       
                    _SetScrollbarValueWhenSetTopRow = true;
				}
            }
			catch (Exception exc)
			{	
				GuiTools.HandleUnexpectedException(this, exc);
			}
        }

        protected virtual void handle_Grid_Change(object sender, ChangeEventArgs e)
        {
            // The event carries a grid row, which is mapped to a virtual row and then to the
            // layer's object index.
            int virtRow = VirtualRowFromGridRow(e.Row);
            int objIndex = GetLayerObjectIndex(virtRow);   
            int column = e.Column;            
            object setValue =  null;
            try
            {                
                bool hasSpaces = false;                
                if (setValue == null)
                    setValue = _grid1.ActiveSheet.GetValue(e.Row, e.Column);
                // Strings are trimmed before validation and saving; hasSpaces records that
                // trimming changed the text, e.g. " abc " is saved as "abc".
                if (setValue is string)
                {
                    if (((string)setValue).StartsWith(" ") || ((string)setValue).EndsWith(" "))
                        hasSpaces = true;
                    setValue = ((string)setValue).Trim();
                }
                if (!GuiTools.CheckIfValueChangeIsAllowed(_layer, objIndex, column, setValue, true))
                {
                    // A rejected value is replaced by the layer's current value, so the cell does
                    // not keep text the layer did not accept.
                    LayerValueToGrid(virtRow, column);
                    return;
                }
                _layer.SetValue(objIndex, column, setValue);
                // The cell is rewritten from the layer when the owner column changed or the text
                // was trimmed, so the grid shows the stored value.
                if (column == _layer.OwnerColumnIndex || hasSpaces)
                    LayerValueToGrid(virtRow, column);
                 
                // Only the edited row's height is recalculated.
                optimizeRowHeights(e.Row, 1);
            }
            catch (RegioApplicationException exc)
            {
                // On any failure the cell is first restored from the layer; a duplicate ID gets a
                // hint, other errors show their message.
                LayerValueToGrid(virtRow, column);
                if (exc.Reason == ExceptionReason.IdNotUnique)
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("Msg_IdExists"));
                }
            }
            catch (Exception exc)
            {
                LayerValueToGrid(virtRow, column);
                GuiMessages.ShowError(exc.Message);
            }
        }

        protected virtual void handle_Grid_CellClicked(object sender, CellClickEventArgs e)
        {
            if (_layer == null)
                return;

            if (e.Button == MouseButtons.Right)
            {
                _RightClickInColumnHeader = false;
                // A right click inside the current selection keeps it, so the context menu acts on
                // it; elsewhere all selections are cleared.
                bool RangeContainsCurrentCell = IsInSelectedRange(e.Row, e.Column);
                if (!RangeContainsCurrentCell)                
                    ClearAllSelections();

				if (!e.RowHeader && !e.ColumnHeader)
					SetActiveCell(VirtualRowFromGridRow(e.Row), e.Column);
				else if (e.ColumnHeader && this._layer.ObjectCount > 0)
				{
					// A right click on a column header activates row 0 of that column and marks
					// the header as the copy and paste target.
					SetActiveCell(0, e.Column);
					_RightClickInColumnHeader = true;
				}

				PopupContextMenu(VirtualRowFromGridRow(e.Row), e.Column, e.RowHeader, e.ColumnHeader);
            }
            if (e.Button != MouseButtons.Left)
                return;

            // A left click on a cell starts a new single-cell range at that cell; header clicks
            // are handled by their own events.
            if (!e.ColumnHeader && !e.RowHeader)
            {
                ClearAllSelections();
                int rowVirt = VirtualRowFromGridRow(e.Row);                
                _SelectedRange.Initialize(rowVirt, e.Column, _VirtualRowCount, _grid1.ActiveSheet.ColumnCount);                
                SetActiveCell(rowVirt, e.Column);             
            }
            
            // Any cell click ends a column-header selection anchor.
            _ColumnSelection_StartCol = -1;
        }
        
        protected virtual void handle_Grid_ColumnSelecting(int column, MouseEventArgs e)
        {
            if (_ColumnSelection_StartCol == -1 || column == _ColumnSelection_SelectingCol)
            {
                return;
            }
            
            // With Ctrl held, earlier selections stay and the dragged columns are added to them.
            if (!Tools.IsControlKeyDown())
                _grid1.ActiveSheet.ClearSelection();

            int nCol = 0;
            int firstCol = -1;

            // Same span logic as for rows. Example: anchor 5 and current column 2 select columns 2
            // to 5.
            if (column <= _ColumnSelection_StartCol)
            {
                nCol = _ColumnSelection_StartCol - column + 1;
                firstCol = column;
            }
            else
            {
                nCol = column - _ColumnSelection_StartCol + 1;
                firstCol = _ColumnSelection_StartCol;
            }
            
            _ColumnSelection_SelectingCol = column;
            
            for (int i = firstCol; i < (firstCol + nCol); i++)
            {
                // Hidden columns are never added to the selection.
                if (_grid1.ActiveSheet.Columns[i].Visible)
                    _grid1.ActiveSheet.AddSelection(-1, i, 0, 1);
            }
        }
        
        protected virtual void handle_Grid_ColumnsSelected(int column, MouseEventArgs e)
        {
            // Without Ctrl both the cell range and the grid selection are cleared.
            if (!Tools.IsControlKeyDown())
            {
                _SelectedRange.Clear();
                _grid1.ActiveSheet.ClearSelection();
            }

            // The clicked column's first row becomes the active cell, scrolling to it if needed.
            if (_grid1.ActiveSheet.RowCount > 0)            
                ActivateCell(0, column);

            int nCol = 0;
            int firstCol = -1;
                        
            // With Shift the selection runs from the anchor column, or from the active column when
            // no anchor exists. Example: anchor 2 and a click on column 5 select columns 2 to 5.
            if (Tools.IsShiftKeyDown())
            {
                if (_ColumnSelection_StartCol != -1)
                {
                    if (column <= _ColumnSelection_StartCol)
                    {
                        nCol = _ColumnSelection_StartCol - column + 1;
                        firstCol = column;
                    }
                    else
                    {
                        nCol = column - _ColumnSelection_StartCol + 1;
                        firstCol = _ColumnSelection_StartCol;
                    }
                }
                else if (_ActiveCol != -1)
                {
                    if (column <= _ActiveCol)
                    {
                        nCol = _ActiveCol - column + 1;
                        firstCol = column;
                    }
                    else
                    {
                        nCol = column - _ActiveCol + 1;
                        firstCol = _ActiveCol;
                    }
                }
            }
            else
            {
                // A plain click selects one column and makes it the anchor for later Shift clicks
                // and drags.
                nCol = 1;
                firstCol = column;
                _ColumnSelection_StartCol = column;
            }            
            for (int i = firstCol; i < (firstCol + nCol); i++)
            {
                if (_grid1.ActiveSheet.Columns[i].Visible)
                    _grid1.ActiveSheet.AddSelection(-1, i, 0, 1);
            }
            // A right click opens the context menu after the selection has been set.
            if (e.Button == MouseButtons.Right)
            {
                PopupContextMenu(-1, column, false, true);
                return;
            }
        }

        private void handle_Grid_ClipboardCopy(object sender, EventArgs e)
        {
            this.ClipboardCopy();
        }

        private void handle_Grid_ClipboardPaste(object sender, EventArgs e)
        {
            this.ClipboardPaste();
        }
          
        protected virtual void handle_Grid_QuerySelectionScroll(MyFpSpread.ScrollDirectionType st, MyFpSpread.ScrollDelta sd)
        {    
            int nscroll = 0;

            // Left and right auto-scroll move the viewport by 1, 2 or 3 columns for small, medium
            // and large steps while extending a column-header drag.
            if (st == MyFpSpread.ScrollDirectionType.Left || st == MyFpSpread.ScrollDirectionType.Right)
            {
                int newlgridcol = 0;                
                switch (sd)
                {
                    case MyFpSpread.ScrollDelta.Small:
                        {
                            nscroll = 1;
                            break;
                        }
                    case MyFpSpread.ScrollDelta.Medium:
                        {
                            nscroll = 2;
                            break;
                        }
                    case MyFpSpread.ScrollDelta.Large:
                        {
                            nscroll = 3;
                            break;
                        }
                }
                if (st == MyFpSpread.ScrollDirectionType.Left)
                {                    
                    // Left: the left column moves back, not below 0, and columns from the one
                    // before the last reached down to the new left column are added. Example: left
                    // 6, Small, last reached 6 gives left 5 and selects column 5.
                    newlgridcol = (_grid1.GetViewportLeftColumn(0) - nscroll) > 0 ? (_grid1.GetViewportLeftColumn(0) - nscroll) : 0;
                    _grid1.SetViewportLeftColumn(0, newlgridcol);

                    for (int i = Math.Max(0, _ColumnSelection_SelectingCol - 1), n = newlgridcol; i >= n; i--)
                    {
                        handle_Grid_ColumnSelecting(i, null);
                    }
                }
                else if (st == MyFpSpread.ScrollDirectionType.Right)
                {
                    // Right: the left column moves by nscroll while the right edge stays inside
                    // the sheet, otherwise it jumps to the current right column. Example: left 3,
                    // right 8, 20 columns, Large gives left 6.
                    if ((_grid1.GetViewportRightColumn(0) + nscroll) < _grid1.ActiveSheet.Columns.Count)
                        newlgridcol = (_grid1.GetViewportLeftColumn(0) + nscroll);
                    else
                        newlgridcol = _grid1.GetViewportRightColumn(0);
                    _grid1.SetViewportLeftColumn(0, newlgridcol);

                    // Columns after the last reached one, up to nscroll further, are added, capped
                    // at the last column.
                    for (int i = Math.Min(_ColumnSelection_SelectingCol + 1, _grid1.ActiveSheet.Columns.Count - 1), n = Math.Min(_ColumnSelection_SelectingCol + nscroll, _grid1.ActiveSheet.Columns.Count - 1); i <= n; i++)
                    {
                        handle_Grid_ColumnSelecting(i, null);
                    }
                }
            }

            // Vertical auto-scroll moves 1, 10 or 40 rows and extends a row-header drag the same
            // way as Handle_Grid1_QuerySelectionScroll.
            if (st == MyFpSpread.ScrollDirectionType.Up || st == MyFpSpread.ScrollDirectionType.Down)
            {
                int newtopgridrow = 0;
                int topvrow = VirtualRowFromGridRow(_grid1.GetViewportTopRow(0));
                switch (sd)
                {
                    case MyFpSpread.ScrollDelta.Small:
                        {
                            nscroll = 1;
                            break;
                        }
                    case MyFpSpread.ScrollDelta.Medium:
                        {
                            nscroll = 10;
                            break;
                        }
                    case MyFpSpread.ScrollDelta.Large:
                        {
                            nscroll = 40;
                            break;
                        }
                }
                if (st == MyFpSpread.ScrollDirectionType.Up)
                {
                    newtopgridrow = (topvrow - nscroll) > 0 ? (topvrow - nscroll) : 0;
                    this.SetTopRow(newtopgridrow);
                    for (int i = _RowSelection_SelectingRow - 1, n = _RowSelection_SelectingRow - nscroll; i >= n; i--)
                    {
                        if (i < 0)
                        {
                            break;
                        }
                        this.handle_Grid_RowSelecting(GridRowFromVirtualRow(i), null);
                    }
                }
                else if (st == MyFpSpread.ScrollDirectionType.Down)
                {
                    newtopgridrow = (topvrow + nscroll) < _VirtualRowCount ? (topvrow + nscroll) : _VirtualRowCount;                    
                    this.SetTopRow(newtopgridrow);

                    for (int i = _RowSelection_SelectingRow + 1, n = _RowSelection_SelectingRow + nscroll; i <= n; i++)
                    {
                        if (i >= _VirtualRowCount)
                        {
                            break;
                        }
                        this.handle_Grid_vRowSelecting(i, null);
                    }
                }
            }
        }

        protected virtual void handle_Grid_ColumnWidthChange(object sender, FarPoint.Win.Spread.ColumnWidthChangedEventArgs e)
        {
            try
            {
                // Column widths change what fits, so scrollbar visibility and size are
                // recalculated.
                InitScrollbars();                
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        protected virtual void handle_Grid_RowHeightChange(object sender, FarPoint.Win.Spread.RowHeightChangedEventArgs e)
        {
            try
            {
                InitScrollbars();
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        protected virtual void handle_Grid_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            try
            {      
                // Grid key presses go through NavigateOnKeyDown, which handles the keys the grid's
                // own key map was told to ignore.
                NavigateOnKeyDown(e);
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        protected virtual void handle_Grid_DialogKeyDown(System.Windows.Forms.Keys keyData)
        {
            try
            {                
                // Dialog keys arrive as bare Keys values and are wrapped in KeyEventArgs so the
                // same navigation applies.
                NavigateOnKeyDown(new KeyEventArgs(keyData));
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        protected virtual void handle_Grid_MouseWheeled(int delta)
        {
            try
            {
                // One wheel event moves one virtual row: positive delta up, anything else down;
                // SetTopRow clamps at both ends.
                int virtTopRow = VirtualRowFromGridRow(_grid1.GetViewportTopRow(0));
                if (delta > 0)
                    virtTopRow--;
                else
                    virtTopRow++;
                SetTopRow(virtTopRow);
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }
               
        protected virtual void handle_Grid_TopChange(object sender, TopChangeEventArgs e)
        {
            try
            {
                // Ignored while this control moves the viewport itself or when the sheet has no
                // rows.
                if (_TopChangeEventDisabled || _grid1.ActiveSheet.RowCount == 0)
                return;
                
                // Scrolling done by the grid is turned into a virtual SetTopRow so the window
                // reloads near its edges; when the grid reports row 0 as top while earlier virtual
                // rows exist, the top is moved one more row up.
                SetTopRow(VirtualRowFromGridRow(e.NewTop));
                if (e.NewTop == 0 && VirtualRowFromGridRow(e.NewTop) > 0)
                  SetTopRow(VirtualRowFromGridRow(e.NewTop) - 1);
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        protected virtual void handle_Grid_SelectionChanging(object sender, SelectionChangingEventArgs e)
        {
            try
            {
                // Drag selections in the grid are mirrored into _SelectedRange as offsets from its
                // variable row and column, with the row converted to virtual first.
                if (e == null || e.Range == null)
                    return;
                _SelectedRange.PutRows(VirtualRowFromGridRow(e.CurrentRow) - _SelectedRange.VariableRow);
                _SelectedRange.PutCols(e.CurrentColumn - _SelectedRange.VariableCol);
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }
        
        private void handle_Application_BeforeLayerColumnsChange(SymeLor.GeoMarketing.Api.Layer layer)
        {
            try
            {
                // Events for other layers, or arriving after disposal, are ignored.
                if (_layer == null || this.IsDisposed || layer.Key != this._layer.Key) 
                    return;
                
                // Fresh lists start collecting column changes; handle_Application_ColumnChanged
                // fills them until the after-event applies them.
                _ChangedColumns = new ArrayList();
                _ChangesOfChangedColumns = new ArrayList();
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        private void handle_Application_AfterLayerColumnsChange(SymeLor.GeoMarketing.Api.Layer layer)
        {
            try
            {
                if (_layer == null || this.IsDisposed || layer.Key != this._layer.Key)
                     return;
             
                 // Nothing is applied unless a before-event has created the lists.
                 if (_ChangedColumns != null && _ChangesOfChangedColumns != null)
                 {
                     _grid1.SuspendLayout();
                     for (int i = 0; i < _ChangedColumns.Count; i++)
                     {
                        string columnKey = (string) _ChangedColumns[i];
                        SymeLor.GeoMarketing.Api.Column column = _layer.Columns[columnKey];
                        // Columns removed during the change, or beyond the sheet's column count,
                        // are skipped.
                        if (column == null)
                            continue;
                        if (column.Index >= _grid1.ActiveSheet.Columns.Count)
                            continue;

                        ColumnChangeEventInfo[] changes = (ColumnChangeEventInfo[])_ChangesOfChangedColumns[i];
                         for (int j = 0; j < changes.Length; j++)
                         {
                             switch (changes[j])
                             {
                                 // Type, calculation mode, kind and ID changes need no grid update
                                 // here; each other case refreshes one column property.
                                 case ColumnChangeEventInfo.Columntype:
                                     break;
                                 case ColumnChangeEventInfo.Calcmode:
                                     break;             
                                 case ColumnChangeEventInfo.Kind:
                                     break;
                                 case ColumnChangeEventInfo.IdColumn:
                                     break;
                                 case ColumnChangeEventInfo.Name:
                                     RefreshColumnName(column);
                                     break;
                                 case ColumnChangeEventInfo.Multiline:
                                     RefreshColumnMultiLine(column);
                                     break;
                                 case ColumnChangeEventInfo.Decimals:
                                     RefreshColumnDecCount(column);
                                     break;
                                case ColumnChangeEventInfo.ShowSeparator:
                                     RefreshColumnShowSeparator(column);
                                     break;
                                case ColumnChangeEventInfo.Font:
                                     RefreshColumnFont(column);
                                     break;
                                 case ColumnChangeEventInfo.Textcolor:
                                     RefreshColumnTextcolor(column);
                                     break;
                                 case ColumnChangeEventInfo.Backcolor:
                                     RefreshColumnBackcolor(column);
                                     break;
                                 case ColumnChangeEventInfo.Length:
                                     RefreshColumnLength(column);
                                     break;
                             }
                         }
                     }
                     _grid1.ResumeLayout();
                     // The grid is repainted once after all collected changes are applied.
                     RedrawGrid();
                 }
             }
             catch (Exception exc)
             {
                 GuiTools.HandleUnexpectedException(this, exc);
             }
         }
         
         protected virtual void handle_Application_ColumnChanged(SymeLor.GeoMarketing.Api.Column column, SymeLor.GeoMarketing.Api.ColumnChangeEventInfo[] changes)
         {
             try
             {
                 if (_layer == null || this.IsDisposed )
                       return;
                
                 if (column.Layer.Key != this._layer.Key)
                     return;
                
                 // Changes are recorded only once a before-event has created the lists; earlier
                 // ones are dropped.
                 if (_ChangedColumns != null && _ChangesOfChangedColumns != null)
                 {
                     _ChangedColumns.Add(column.Key);
                     _ChangesOfChangedColumns.Add(changes);
                 }
             }
             catch (Exception exc)
             {
                 GuiTools.HandleUnexpectedException(this, exc);
             }
         }

        protected virtual void handle_Application_LayerDataChanged(SymeLor.GeoMarketing.Api.Layer layer, int startRow, int endRow)
        {
			try
			{
				if (_layer == null || this.IsDisposed)
					return;
				
                // startRow and endRow are layer object indices, passed on to RefreshRegion.
                if (layer.Key == this._layer.Key)
					RefreshRegion(startRow, endRow);
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
        }
        protected virtual void handle_Application_LayerContentChanged(SymeLor.GeoMarketing.Api.Layer layer, LayerContentChangeEventInfo ChangeInfo)
        {
            try
			{
				if (_layer == null || this.IsDisposed)
				    return;
			
                if (layer.Key == this._layer.Key)
                {
                    // An object count change removes vanished objects; any other content change
                    // rebuilds the table structure.
                    if ((ChangeInfo & LayerContentChangeEventInfo.ObjectCount) != 0) 
                    {
                        // There should only be objects deleted, because there the only change
                        // we are interested is if the object is deleted or not.
                        // Multiple layer content changes are raised if a group of objects is deleted.
                        // The Objects position in the collection of the layer changes after the first
                        // delete, therefore all objects of the layer must be checked if they exist
                        // instead of treating the deleted objects individually.                    
                        bool ObjectDeleted = false;
					    // Each shown key is looked up in the layer, where -1 means the object is
					    // gone; stepping i back after RemoveAt rechecks the element that moved
					    // into its place.
					    for(int i = 0; i < _LayerObjects.Count; i++)
                        {
						    if (_layer.GetObjectIndex(_LayerObjects[i].Key) == -1)
                            {
							    _LayerObjectKeys.Remove(_LayerObjects[i].Key);
							    _LayerObjects.RemoveAt(i);
							    i--;
							    ObjectDeleted = true;
						    }
					    }
					    // Events and the rebuild happen only when something was actually removed.
					    if (ObjectDeleted)
                        {												
						    Raise_ContentChanged();
						    ClearAllSelections();
						    RefreshAll();
                        }
                    }
                    else
                    {
                        this.UpdateTableStructure();
                    }
                }
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        private void handle_Grid_LeftChange(object sender, FarPoint.Win.Spread.LeftChangeEventArgs e)
        {
            try
            {
                if (LeftChanged != null)
                    LeftChanged(this, e);
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        private void handle_Grid_ColumnWidthChanged(object sender, FarPoint.Win.Spread.ColumnWidthChangedEventArgs e)
        {
            try
            {
                if (ColumnWidthChanged != null)
                    ColumnWidthChanged(this, e);
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }
		#endregion

        #region "private"       
        #region Init
        private void ReInitialize()
        {                                 
            // The top row is remembered as a virtual row before the sheet is rebuilt, so the view
            // can return to the same list position.
            int topGridRow = _grid1.GetViewportTopRow(0);
            int topVRow = VirtualRowFromGridRow(topGridRow);

            try
            {
                _TopChangeEventDisabled = true;               
                // Marking the window unloaded makes the SetTopRow below reload it.
                _firstVirtualRowInGrid = -1;

                // The sheet is resized to the current object count and every column is rebuilt.
                Init(_LayerObjects.Count, _layer.Columns.Count);
                
                for (int i = 0; i < _layer.Columns.Count; i++)
                    InitColumn(i);
                    
                OptimizeRowHeight();
                _TopChangeEventDisabled = false;
	            
                if (_LayerObjects.Count > 0)
                {
                    // A remembered top row beyond the new count falls back to row 0. Example: top
                    // 950 after shrinking to 500 objects shows row 0.
                    if (topVRow >= 0 && topVRow < _LayerObjects.Count)                
                        SetTopRow(topVRow);
                    else
                        SetTopRow(0);
                }
            }
            catch (Exception exc)
            {                
                GuiTools.HandleUnexpectedException(this, exc, "");
                // The TopChange suppression is lifted even after a failure so grid scrolling keeps
                // working.
                _TopChangeEventDisabled = false;            
            }        
        }              
        private void Init(int rows, int columns)
        {
            // Row count first: it sets _GridRowCount, the sheet's row count and the scrollbar
            // range, which the later steps read.
            SetRowCount(rows);
            SetColumnCount(columns);
            InitReloadBuffer(rows, columns);
            InitScrollbars();
            // The active cell is set to 0,0 only when the sheet has both rows and columns.
            if (rows > 0 && columns > 0)
                SetActiveCell(0, 0);
        }
        
        private void InitReloadBuffer(int RowCount, int ColumnCount)
        {
            // Reallocated on every Init, so its size follows the rows and columns given there.
            _ReloadBuffer = new object[RowCount, ColumnCount];                
        }

        protected virtual void InitColumn(int index)
        {          
            // Cell types are set only when the sheet has rows; with zero rows only the header,
            // width, visibility, font and lock state are set.
            if (_grid1.ActiveSheet.RowCount > 0)
            {
                int lastrow = _grid1.ActiveSheet.RowCount - 1;
                LayerColumnType colType = _layer.Columns[index].Type;
                switch (colType)
                {
                    case LayerColumnType.Text:
                        {
                            TextCellType textcell1 = new TextCellType();
                            _grid1.ActiveSheet.Columns[index].CellType = textcell1;
                            _grid1.ActiveSheet.Columns[index].HorizontalAlignment = CellHorizontalAlignment.Left;  
                            // Text cells follow the column's multiline flag and maximum length.
                            textcell1.Multiline = _layer.Columns[index].MultiLine;
                            textcell1.MaxLength = _layer.Columns[index].Length;
                            break;
                        }
                    case LayerColumnType.Integer:
                        {
                            // Integer and Real columns both use MyNumericCellType; the third
                            // argument is true only for Real.
                            MyNumericCellType numbercell1 = new MyNumericCellType(_layer, index, false, _layer.Columns[index].DisplayStyleShowsText);
                            _grid1.ActiveSheet.Columns[index].CellType = numbercell1;
                            _grid1.ActiveSheet.Columns[index].HorizontalAlignment = CellHorizontalAlignment.Right;
                            break;
                        }
                    case LayerColumnType.Real:
                        {
                            MyNumericCellType numbercell1 = new MyNumericCellType(_layer, index, true, _layer.Columns[index].DisplayStyleShowsText);
                            _grid1.ActiveSheet.Columns[index].CellType = numbercell1;
                            _grid1.ActiveSheet.Columns[index].HorizontalAlignment = CellHorizontalAlignment.Right;
                            break;
                        }
                }
                _grid1.ActiveSheet.Columns[index].VerticalAlignment = CellVerticalAlignment.Center;
            }
          
            // The header cell gets a plain text type, and the label comes from the layer column's
            // ToString.
            _grid1.ActiveSheet.ColumnHeader.Cells[0, index].CellType = new TextCellType();           
            _grid1.ActiveSheet.Columns[index].Label = _layer.Columns[index].ToString();
                
            if (_UpdateColumnWidth)
            {                
                // DisplayWidth is divided by 100 to get millimetres, then converted to pixels at
                // the grid's DPI. Example: 2500 gives 25 mm, about 94.5 pixels at 96 DPI; a result
                // of 0 falls back to 20.
                float wi = (float)UnitConverter.MmToPixel((double)(_layer.Columns[index].DisplayWidth / 100), GridDpi);
                _grid1.ActiveSheet.Columns[index].Width = (wi == 0) ? 20 : wi;
            }
            int rowCount = _grid1.ActiveSheet.RowCount;
            if (_grid1.ActiveSheet.RowCount > 0)
            {
                // Text and back colours are applied per cell over all sheet rows;
                // ApplySelectionAppearance later overrides them for selected objects.
                _grid1.ActiveSheet.Cells[0, index, rowCount - 1, index].ForeColor = _layer.Columns[index].Textcolor;                
                _grid1.ActiveSheet.Cells[0, index, rowCount - 1, index].BackColor = _layer.Columns[index].Backcolor;
            }         
            // A column is visible only if the layer column object is in _VisibleColumns;
            // UpdateVisibleColumns keeps those references current.
            _grid1.ActiveSheet.Columns[index].Visible = _VisibleColumns.Contains(_layer.Columns[index]);
            _grid1.ActiveSheet.Columns[index].Font = _layer.Columns[index].TableFont;
            _grid1.ActiveSheet.Columns[index].Locked = _layer.Columns[index].IsLocked;
        }

        private void OptimizeRowHeight()
        {
            float fontSize = 0f;
            // The row height follows the largest font among all columns.
            for (int i = 0; i < _grid1.ActiveSheet.Columns.Count; i++)
            {
                if (_grid1.ActiveSheet.Columns[i].Font.Size > fontSize)
                    fontSize = _grid1.ActiveSheet.Columns[i].Font.Size;
            }
            // convert the font size to pixel
            fontSize = (float)UnitConverter.PointToMm(fontSize);
            // Points become millimetres, then pixels, plus 6. Example: 10 pt is about 3.53 mm,
            // about 13.3 pixels at 96 DPI, giving a height of 19.
            fontSize = (float)UnitConverter.MmToPixel(fontSize, GridDpi);
            _grid1.ActiveSheet.SetRowHeight(-1, (int) fontSize + 6);
        }
        protected void OptimizeColumnWidth(int columnIndex)
        {
            System.Drawing.Graphics g = _grid1.CreateGraphics();
            string t = "";
            // The width is that of a run of 'a' characters as long as the longer of the column's
            // length and its label. Example: length 10 with label "Name" measures ten 'a's.
            int count = Math.Max(_layer.Columns[columnIndex].Length, _grid1.ActiveSheet.Columns[columnIndex].Label.Length);
            for (int i = 0; i < count; i++)
            {
                t += "a";
            }
            _grid1.ActiveSheet.Columns[columnIndex].Width = g.MeasureString(t, _grid1.ActiveSheet.Columns[columnIndex].Font).Width;
            g.Dispose();
        }

        private void InitScrollbars()
        {
            // The grid narrows by the scrollbar width when the scrollbar is needed and otherwise
            // takes the full width.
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

            // The vertical scrollbar sits right of the grid, stops above the horizontal bar when
            // that is shown, and is as wide as the horizontal bar is high, 15 pixels.
            _grid1.HorizontalScrollBarHeight = 15;
            
            _vScrollBar1.Left = _grid1.Width;
            _vScrollBar1.Top = 0;
            if (HScrollbarVisible())
                _vScrollBar1.Height = _grid1.Height - _grid1.HorizontalScrollBarHeight;
            else
                _vScrollBar1.Height = _grid1.Height;
            
            _vScrollBar1.Width = _grid1.HorizontalScrollBarHeight;

            // calculated only one time
            int VRows = VisibleRows();
            // A page step is one row less than fits, so one row stays in view. Example: 25 visible
            // rows give 24; one or fewer give 1.
            if (VRows > 1)
                _vScrollBar1.LargeChange = VRows - 1;
            else
                _vScrollBar1.LargeChange = 1;
        }
        
        private void SetRowCount(int n)
        {
			// A negative count leaves the sheet unchanged.
			if (n < 0)
				return; 

            SetDefGridRowCount();        
            // Above the window size the sheet gets one extra hidden row, which UpdateActiveCell
            // uses as the active cell when the active object is not loaded. Example: 1000 objects
            // give 201 sheet rows with row 200 hidden.
            if (n > _GridRowCount)
            {
                _grid1.ActiveSheet.RowCount = _GridRowCount + 1;

                // the floating row in the table creates wrong results of VisbleRows...
                _grid1.ActiveSheet.SetRowVisible(_GridRowCount, false);                
            }
            else
            {
                // Up to the window size the sheet holds every object and the window shrinks to
                // match. Example: 50 objects give 50 rows and _GridRowCount 50.
                _grid1.ActiveSheet.RowCount = n;
                _GridRowCount = n;
            }

            _VirtualRowCount = n;
            _vScrollBar1.Minimum = 0;
            // The scrollbar ranges over all virtual rows.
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
            _GridRowCount = DEF_GRID_ROW_COUNT;           
        }
        
        private bool CanDisplayData(int topRow)
        {
            // Nothing loaded yet means nothing can be shown.
            if (_firstVirtualRowInGrid == -1)
                return false;

            int vrows = VisibleRows();
            int grtop = GridRowFromVirtualRow(topRow);
            int grbottom = _GridRowCount - 1;

            // Both the requested top and the last row that would be visible below it must lie in
            // the window. Example: window 400..599, 30 visible rows, top 580: the last needed row
            // is 609, outside, so false.
            int numlastrow = Math.Min(vrows, _VirtualRowCount - topRow);
            int grlastrow = GridRowFromVirtualRow(topRow + numlastrow - 1);
            return ((grtop != -1) && (grlastrow != -1));
        }
        
        private void ReloadData(int virtTopRow)
        {            
            // The window is centred on the requested top and clamped to the start and end of the
            // list. With 200 rows and 1000 objects: top 50 gives 0, top 500 gives 400, top 950
            // gives 800.
            if (virtTopRow - _GridRowCount / 2 < 0)
            {
                _firstVirtualRowInGrid = 0;
            }
            else if (virtTopRow + _GridRowCount / 2 >= _VirtualRowCount)
            {
                _firstVirtualRowInGrid = _VirtualRowCount - _GridRowCount;
            }
            else
            {
                _firstVirtualRowInGrid = virtTopRow - _GridRowCount / 2;
            }
			// All layer reads for the refill run inside one transaction, committed in finally.
			_layer.StartTransaction();
			try
			{
			    for (int i = 0; i < _layer.Columns.Count; i++)
				{
					Column column = _layer.Columns[i];
					for (int j = _firstVirtualRowInGrid; j < _firstVirtualRowInGrid + _GridRowCount; j++)
					{
                        // Each loaded row's formatted values are written into the buffer at the
                        // row's grid position.
                        _ReloadBuffer[GridRowFromVirtualRow(j), i] = _layer.GetFormattedValue(GetLayerObjectIndex(j), i);
					}
                }
                // The whole buffer goes to the sheet in one call, then row heights are recomputed.
                _grid1.ActiveSheet.SetArray(0, 0, _ReloadBuffer);                
                optimizeRowHeights();
                // restore selection
                for (int i = _firstVirtualRowInGrid; i < _firstVirtualRowInGrid + _GridRowCount; i++)
                {                
                    // Object selection is drawn as cell colours, so it is reapplied for every row
                    // of the new window.
                    ApplySelectionAppearance(GridRowFromVirtualRow(i), IsLayerObjectSelected(i));                    
                }
			}
			catch (Exception exc)
			{
                // Failures are traced with the two counts that define the window before being
                // reported.
                Trace.WriteLine("ReloadData Exception:");
                Trace.WriteLine("    VirtualRowCount         : " + _VirtualRowCount.ToString());
                Trace.WriteLine("    FirstVirtualRowInGrid   : " + _firstVirtualRowInGrid.ToString());
                
                GuiTools.HandleUnexpectedException(this, exc);
			}
			finally
            {
                _layer.CommitTransaction();
            }            
            // DataReloaded is raised after every reload attempt, including one that hit a caught
            // exception.
            Raise_DataReloaded();
        }
        #endregion Init

        protected virtual void PopupContextMenu(int Row, int Column, bool RowHeader, bool ColumnHeader)
        {
            // The FillUp tool is enabled before the menu is shown.
            _infoBrowserControl.TableContextMenu.Tools["FillUp"].SharedProps.Enabled = true;
            _infoBrowserControl.TableContextMenu.ShowPopup();

        }
        
        /// <summary>
        /// Maps each clipboard column to a destination layer column, or -1 where it is skipped.
        /// Priority: multi-cell range, then selected whole columns, then a right-clicked header
        /// (first clipboard column only), else columns rightwards from the active column.
        /// </summary>
        private int[] GetPasteDestColumns(int SrcColumnCount, int DestColInx)
        {
            int index = 0;
            int[] paste_columns = new int[SrcColumnCount];                
            if (_SelectedRange.HasMultipleCells)
            {                    
                // Example: range columns 2..4, five clipboard columns and column 3 locked give [2,
                // -1, 4, -1, -1].
                for (int i = _SelectedRange.FirstCol; i <= _SelectedRange.LastCol; i++)
                {
                    if (index >= SrcColumnCount)
                        break;
                    if (_layer.Columns[i].IsInputLocked)
                        paste_columns[index] = -1;
                    else
                        paste_columns[index] = i;
                    index++;
                }
                for (int i = index; i < SrcColumnCount; i++)
                    paste_columns[i] = -1;
            }
            else
            {
                Column[] columns = GetSelectedColumns();
                if (columns.Length > 0)
                {
                    for (int i = 0; i < columns.Length; i++)
                    {
                        if (index >= SrcColumnCount)
                            break;
                        paste_columns[index] = (columns[i].IsInputLocked) ? -1 : columns[i].Index;                            
                        index++;
                    }
                    for (int i = index; i < SrcColumnCount; i++)
                        paste_columns[i] = -1;
                }
                else 
                {
                    if (_RightClickInColumnHeader && IsValidColumn(DestColInx))
                    {
                        paste_columns[0] = (_layer.Columns[DestColInx].IsInputLocked) ? -1 : DestColInx;
                        for (int i = 1; i < SrcColumnCount; i++)
                        {
                            paste_columns[i] = -1;
                        }
                    }
                    else
                    {
                        for (int i = _grid1.ActiveSheet.ActiveColumnIndex; i < _grid1.ActiveSheet.ColumnCount; i++)                    
                        {
                            if (index >= SrcColumnCount)
                                break;
                            paste_columns[index] = (_layer.Columns[i].IsInputLocked) ? -1 : _layer.Columns[i].Index;
                            index++;
                        }
                        for (int i = index; i < SrcColumnCount; i++)                    
                            paste_columns[i] = -1;                    
                    }
                }
            }
            return paste_columns;
        }

        internal int GetLayerObjectIndex(int row)
        {
            // A virtual row is turned into the layer's current object index through its key, so
            // the position follows the object even when layer indices shift.
            return _layer.GetObjectIndex(_LayerObjects[row].Key);            
        }
        
        private void VirtualRowToGrid(int vrow)
        {
            // Rewrites every column of one loaded row from the layer.
            for (int i = 0; i < _layer.Columns.Count; i++)
                LayerValueToGrid(vrow, i);
        }

        private void LayerValueToGrid(int virtualrow, int columnindex)
        {            
            // A single cell is written with a 1x1 array; the virtual row is expected to be loaded.
            object value = _layer.GetFormattedValue(GetLayerObjectIndex(virtualrow), columnindex);
            _grid1.ActiveSheet.SetArray(GridRowFromVirtualRow(virtualrow), columnindex, new object[,] { { value } });            
        }
        
        private void UpdateColumnSortInfo()
        {
            // Created on first use; existing entries keep their last sort direction.
            if (_ColumnSortInfo == null)
                _ColumnSortInfo = new Collection<ColumnSortInfo>();
            for (int i = 0; i < _layer.Columns.Count; i++)
            {
                if (GetColumnSortInfo(_layer.Columns[i].Key) == null)
                {
                    _ColumnSortInfo.Add(new ColumnSortInfo(_layer.Columns[i].Key, ColumnSortType.None));
                }
            }
        }

        private ColumnSortInfo GetColumnSortInfo(string ColumnKey)
        {
            // Linear search by key; returns null when the column is unknown.
            foreach (ColumnSortInfo info in _ColumnSortInfo)
            {
                if (info.ColumnKey == ColumnKey)
                    return info;
            }
            return null;
        }

        private void UpdateVisibleColumns()
        {
            for (int i = 0; i < _VisibleColumns.Count; i++)
            {                
                // Disposed columns and columns no longer in the layer are dropped, stepping i back
                // after each removal.
                if (_VisibleColumns[i].IsDisposed || !_layer.Columns.Exist(_VisibleColumns[i].Key))
                {
                    _VisibleColumns.RemoveAt(i);
                    i--;
                }
                else
                {
                    // Surviving entries are replaced by the layer's current Column instance with
                    // the same key, so later Contains checks against _layer.Columns match.
                    int layerIndex = _layer.Columns.GetIndexOf(_VisibleColumns[i].Key);
                    _VisibleColumns[i] = _layer.Columns[layerIndex];                   
                }
            }
        }
        #region "Virtual Row/GridRow Functions"
        
        /// <summary>
        /// Checks if the virtual last row is visible.
        /// </summary>
        /// <returns>True if virtual last row is visible, false if not.</returns>
        private bool LastVirtualRowVisible()
        {
            // False when the last object is not in the loaded window; otherwise true if its grid
            // row lies between the viewport's top and bottom rows.
            int gridLastRow = GridRowFromVirtualRow(_VirtualRowCount - 1);
            if (gridLastRow == -1)
                return false;
            int topGridRow = _grid1.GetViewportTopRow(0);
            int bottomGridRow = _grid1.GetViewportBottomRow(0);
            return (gridLastRow >= topGridRow && gridLastRow <= bottomGridRow);
        }

        private int GridRowFromVirtualRow(int virtRow)
        {
            // Example: a window starting at 400 with 200 rows maps 450 to 50, and 399 or 600 to
            // -1.
            if (virtRow < _firstVirtualRowInGrid || virtRow >= _firstVirtualRowInGrid + _GridRowCount)
                return -1; // the virtual row is not loaded into the grid
            return virtRow - _firstVirtualRowInGrid;
        }

        /// <summary>
        /// Retrieves the range of GridRows which are loaded into the grid control
        /// and which lay in the specified virtual rows.
        /// </summary>
        /// <param name="grRow0">Returns the grid row which is equal to vRow0 if vRow0 lays in the loaded range,
        /// or the first grid row loaded after vRow0 if vRow0 does not lay in the loaded range,
        /// or -1 if no grid range of at least one grid row could be retrieved.</param>
        /// <param name="grRow1">Returns the grid row which is equal to vRow1 if vRow1 lays in the loaded range,
        /// or the last grid row loaded before vRow1 if vRow1 does not lay in the loaded range,
        /// or -1 if no grid range of at least one grid row could be retrieved.</param>
        private void GridRangeFromVirtualRange(int vRow0, int vRow1, out int grRow0, out int grRow1)
        {
            // Both outputs stay -1 for an empty or entirely unloaded range.
            grRow0 = -1;
            grRow1 = -1;
            if (vRow0 > vRow1)
                return;

            // not loaded
            if (vRow0 < _firstVirtualRowInGrid && vRow1 < _firstVirtualRowInGrid)
                return;
            if (vRow0 > LastVirtualRowInGrid() && vRow1 > LastVirtualRowInGrid())
                return;

            // all loaded
            if (vRow0 < _firstVirtualRowInGrid && vRow1 > LastVirtualRowInGrid())
            {
                // A range covering the whole window yields all loaded rows. Example: window
                // 400..599 with range 300..700 gives 0..199.
                grRow0 = GridRowFromVirtualRow(_firstVirtualRowInGrid);
                grRow1 = GridRowFromVirtualRow(LastVirtualRowInGrid());
                return;
            }

            // all of range loaded
            if (vRow0 >= _firstVirtualRowInGrid && vRow1 <= LastVirtualRowInGrid())
            {
                // A range fully inside the window maps row by row. Example: window starting at
                // 400, range 410..420 gives 10..20.
                grRow0 = GridRowFromVirtualRow(vRow0);
                grRow1 = GridRowFromVirtualRow(vRow1);
                return;
            }

            // beginning of range not loaded but ending is loaded
            if (vRow0 < _firstVirtualRowInGrid && vRow1 >= _firstVirtualRowInGrid && vRow1 <= LastVirtualRowInGrid())
            {
                // A range starting before the window is clipped to the first loaded row. Example:
                // window 400..599, range 350..450 gives 0..50.
                grRow0 = GridRowFromVirtualRow(_firstVirtualRowInGrid);
                grRow1 = GridRowFromVirtualRow(vRow1);
                return;
            }

            // beginning of range loaded and ending not loaded
            if (vRow0 >= _firstVirtualRowInGrid && vRow0 <= LastVirtualRowInGrid() && vRow1 > LastVirtualRowInGrid())
            {
                // A range ending after the window is clipped to the last loaded row.
                grRow0 = GridRowFromVirtualRow(vRow0);
                grRow1 = GridRowFromVirtualRow(LastVirtualRowInGrid());
                return;
            }
        }
        private int FirstVirtualRowInGrid()
        {
            return _firstVirtualRowInGrid;            
        }
        private int LastVirtualRowInGrid()
        {
            // Capped at the last object. Example: window start 800, 200 rows and 1000 objects give
            // 999.
            return Math.Min(_firstVirtualRowInGrid + _GridRowCount - 1, _VirtualRowCount - 1);            
        }
        private bool IsDataLoaded(int virtRow)
        {
            return (virtRow >= FirstVirtualRowInGrid() && virtRow <= LastVirtualRowInGrid());
        }
        #endregion

        private void UpdateGridRowNumbers()
        {
            int topGridRow = _grid1.GetViewportTopRow(0);
            int bottomGridRow = _grid1.GetViewportBottomRow(0);
            // Row headers show 1-based virtual numbers. Example: a window starting at 400 labels
            // grid row 0 as 401.
            for (int i = _firstVirtualRowInGrid; i < _firstVirtualRowInGrid + _GridRowCount; i++)
            {
                int gridRow = GridRowFromVirtualRow(i);
                _grid1.ActiveSheet.SetRowLabel(gridRow, 0, (i + 1).ToString());                                  
            }             
        }

        private void UpdateGridSelection()
        {
            // Does nothing without a range or while NavigateOnKeyDown is moving the cell.
            if (!_SelectedRange.Initialized || !_UpdateGridSelectionEnabled)
                return;

            _grid1.ActiveSheet.ClearSelection();

            int grRow0, grRow1;

            // The loaded window's virtual bounds are intersected with the range and the overlap
            // becomes one grid selection. Example: window 400..599, range rows 350..450 and
            // columns 1..3 select grid rows 0..50 and columns 1..3.
            int vtRow0 = VirtualRowFromGridRow(0);
            int vtRow1 = VirtualRowFromGridRow(_GridRowCount - 1);

            // not loaded
            if (vtRow1 < _SelectedRange.FirstRow || vtRow0 > _SelectedRange.LastRow)
                return;

            if (vtRow0 < _SelectedRange.FirstRow)
                grRow0 = GridRowFromVirtualRow(_SelectedRange.FirstRow);
            else
                grRow0 = 0;
            if (vtRow1 > _SelectedRange.LastRow)
                grRow1 = GridRowFromVirtualRow(_SelectedRange.LastRow);
            else
                grRow1 = _GridRowCount - 1;
            
            int rowIndex = grRow0;
            int columnIndex = _SelectedRange.FirstCol;                
            int rowCount = grRow1 - grRow0 + 1;
            int columnCount = _SelectedRange.LastCol - _SelectedRange.FirstCol + 1;
            _grid1.ActiveSheet.AddSelection(grRow0, _SelectedRange.FirstCol, grRow1 - grRow0 + 1, _SelectedRange.LastCol - _SelectedRange.FirstCol + 1);
        }
        
        private void optimizeRowHeights()
        {            
            // Every sheet row gets its preferred height plus 5 pixels of padding.
            for (int i = 0; i < _grid1Sheet1.Rows.Count; i++)
            {
                _grid1Sheet1.Rows[i].Height = _grid1Sheet1.Rows[i].GetPreferredHeight() + 5;
            }
        }
        private void optimizeRowHeights(int firstRow, int rowCount)
        {
            // Rows outside the sheet are skipped, so callers may pass a range that runs past the
            // end.
            for (int i = firstRow; i < firstRow + rowCount; i++)
            {
                if (i >= 0 && i < _grid1Sheet1.Rows.Count)
                    _grid1Sheet1.Rows[i].Height = _grid1Sheet1.Rows[i].GetPreferredHeight() + 5;
            }
        }
        
        private void NavigateOnKeyDown(KeyEventArgs e)
        {
            // Pressing Shift or Ctrl alone does nothing.
            if (e.KeyCode == Keys.ShiftKey && e.Shift)
                return;
            if (e.KeyCode == Keys.ControlKey && e.Control)
                return;

            // All positions are captured before any movement, in grid and virtual form.
            int gridTopRow = _grid1.GetViewportTopRow(0);
            int gridBottomRow = _grid1.GetViewportBottomRow(0);
            int gridLeftColumn = _grid1.GetViewportLeftColumn(0);
            int gridRightColumn = _grid1.GetViewportRightColumn(0);
            int gridActiveRow = _grid1.ActiveSheet.ActiveRowIndex;
            int gridActiveColumn = _grid1.ActiveSheet.ActiveColumnIndex;
            int gridColumnCount = _grid1.ActiveSheet.ColumnCount;
            int visibleRows = VisibleRows();

            int virtTopRow = VirtualRowFromGridRow(gridTopRow);
            int virtActiveRow = VirtualRowFromGridRow(gridActiveRow);
            int virtBottomRow = VirtualRowFromGridRow(gridBottomRow);

            _UpdateGridSelectionEnabled = false;
            // Without Shift the cell range is dropped; with Shift it is anchored at the active
            // cell if none exists yet.
            if (!e.Shift)
            {
                _SelectedRange.Clear();
                _grid1.ActiveSheet.ClearSelection();
            }
            else if (!_SelectedRange.Initialized)
            {
                _SelectedRange.Initialize(virtActiveRow, gridActiveColumn, _VirtualRowCount, gridColumnCount);
            }

            if (e.KeyCode == Keys.Down)
            {
                if (virtActiveRow < _VirtualRowCount)
                {
                    // Down scrolls one row when the active cell is on or one above the bottom
                    // visible row, so the new active row is visible; SetActiveCell clamps at the
                    // last row.
                    if (gridActiveRow == gridBottomRow || gridActiveRow == gridBottomRow -1)
                    {
                        SetTopRow(virtTopRow +1);
                    }
                }                
                SetActiveCell(virtActiveRow + 1, gridActiveColumn);                
            }
            else if (e.KeyCode == Keys.Up)
            {
                if (virtActiveRow > 0)
                {
                    // Up scrolls only when the active cell is on the top visible row.
                    if (gridActiveRow == gridTopRow)
                    {
                        SetTopRow(virtTopRow - 1);
                    }
                }                                
                SetActiveCell(virtActiveRow - 1, gridActiveColumn);                
            }
            else if (e.KeyCode == Keys.Left)
            {
                if (gridActiveColumn > 0)
                {
                    // Left and Right shift the viewport by one column when the active cell is on
                    // or next to the edge.
                    if (gridActiveColumn == gridLeftColumn || gridActiveColumn == gridLeftColumn + 1)
                    {
                        _grid1.SetViewportLeftColumn(0, gridActiveColumn - 1);
                    }
                }                
                SetActiveCell(virtActiveRow, gridActiveColumn - 1);                
            }
            else if (e.KeyCode == Keys.Right)
            {
                if (gridActiveColumn < gridColumnCount)
                {
                    if (gridActiveColumn == gridRightColumn || gridActiveColumn == gridRightColumn - 1)
                    {
                        _grid1.SetViewportLeftColumn(0, gridLeftColumn + 1);
                    }                    
                }
                SetActiveCell(virtActiveRow, gridActiveColumn + 1);                
            }
            else if (e.KeyCode == Keys.PageUp)
            {
                // Page Up moves the top and active row up by the visible row count; Page Down
                // makes the row after the last visible one the new top.
                SetTopRow(virtTopRow - visibleRows);
                SetActiveCell(virtActiveRow - visibleRows, gridActiveColumn);         
            }
            else if (e.KeyCode == Keys.PageDown)
            {
                SetTopRow(virtBottomRow + 1);
                SetActiveCell(virtActiveRow + visibleRows, gridActiveColumn);	
            }
            else if (e.KeyCode == Keys.Home && e.Control)
            {
                // Ctrl+Home and Ctrl+End go to the first and the last cell of the whole list.
                SetTopRow(0);
                SetActiveCell(0, 0);
            }
            else if (e.KeyCode == Keys.End && e.Control)
            {
                SetTopRow(_VirtualRowCount - 1);
                SetActiveCell(_VirtualRowCount - 1, _grid1.ActiveSheet.ColumnCount - 1);
            }            

            _UpdateGridSelectionEnabled = true;
            // With Shift the range is drawn once, after all moves.
            if (e.Shift)
            {                
                UpdateGridSelection();            
            }

            {
                // Finally the viewport steps one column at a time until the active column lies
                // between its left and right column.
                bool querying = true;
                while (querying)
                {
                    gridLeftColumn = _grid1.GetViewportLeftColumn(0);
                    gridRightColumn = _grid1.GetViewportRightColumn(0);
                    gridActiveRow = _grid1.ActiveSheet.ActiveRowIndex;
                    gridActiveColumn = _grid1.ActiveSheet.ActiveColumnIndex;
      
                    if (gridRightColumn < gridActiveColumn)
                    {
                        _grid1.SetViewportLeftColumn(0, gridLeftColumn + 1);
                    }
                    else if (gridLeftColumn > gridActiveColumn)
                    {
                        _grid1.SetViewportLeftColumn(0, gridLeftColumn - 1);
                    }
                    else
                    {
                        querying = false;
                    }
                }
            }            
        }        
        
        private void SetActiveCell(int VirtRow, int Col)
        {
            // Row and column are clamped to the sheet: the row to 0..count-1, which gives -1 when
            // there are no objects, and the column to 0..columns-1.
            if (!_SetActiveCellEnabled)
                return;
            _ActiveRow = Math.Max(VirtRow, 0);
            _ActiveRow = Math.Min(_ActiveRow, _VirtualRowCount - 1);
            _ActiveCol = Math.Max(Col, 0);
            _ActiveCol = Math.Min(_ActiveCol, _grid1.ActiveSheet.ColumnCount - 1);
            UpdateActiveCell();                               
        }       
        
        private void UpdateActiveCell()
        {            
            // The TopChange suppression is saved and restored rather than reset, so calls made
            // while it is already on leave it on.
            bool TmpDis = _TopChangeEventDisabled;
            _TopChangeEventDisabled = true;
            int gridRow = GridRowFromVirtualRow(_ActiveRow);
            // If the active object is not loaded, the active cell is put on grid row
            // _GridRowCount, the hidden extra row, so no loaded row looks active.
            if (gridRow != -1)            
                _grid1.ActiveSheet.SetActiveCell(gridRow, _ActiveCol, false);            
            else            
                _grid1.ActiveSheet.SetActiveCell(_GridRowCount, _ActiveCol, false);
            _TopChangeEventDisabled = TmpDis;
            UpdateGridSelection();
        }

        private bool IsInSelectedRange(int row, int column)
        {
            try
            {
                // Any exception from the grid counts as not selected.
                return _grid1.ActiveSheet.IsSelected(row, column);                
            }
            catch
            {
                return false;
            }
        }

        private void ClearAllSelections()
        {
            // The virtual range and the grid's own selection are cleared together.
            _SelectedRange.Clear();
            _grid1.ActiveSheet.ClearSelection();
        }
        
        public Column[] GetSelectedColumns()
        {
            ArrayList alCols = new ArrayList();            
            for (int i = 0; i < _grid1.ActiveSheet.SelectionCount; i++)
            {
                CellRange Sel = _grid1.ActiveSheet.GetSelection(i);
                // Only whole-column selections count (row -1); each layer column appears once even
                // if selections overlap.
                if (Sel.Row == -1 && Sel.Column != -1)
                {                    
                    for (int j = Sel.Column; j < Sel.Column + Sel.ColumnCount; j++)
                    {
                        if (!alCols.Contains(_layer.Columns[j]))
                            alCols.Add(_layer.Columns[j]);
                    }
                }
            }
            return (Column[])alCols.ToArray(typeof(Column));
        }

        public override int[] GetSelectedColumnIndices()
        {
            ArrayList alCols = new ArrayList();
            for (int i = 0; i < _grid1.ActiveSheet.SelectionCount; i++)
            {
                CellRange Sel = _grid1.ActiveSheet.GetSelection(i);
                if (Sel.Row == -1 && Sel.Column != -1)
                {
                    for (int j = Sel.Column; j < Sel.Column + Sel.ColumnCount; j++)
                    {
                        // Indices are collected per selection without removing duplicates.
                        alCols.Add(j);
                    }
                }
            }
            return (int[])alCols.ToArray(typeof(int));
        }
        
        protected virtual void ApplySelectionAppearance(int gridrow, bool select)
        {
            for (int i = 0; i < _layer.Columns.Count; i++)
            {
                if (select)
                {
                    // Selected objects get a semi-transparent highlight (alpha 120 over the system
                    // highlight colour) with highlight text; unselected rows go back to the column
                    // colours.
                    _grid1.ActiveSheet.Cells[gridrow, i].BackColor = Color.FromArgb(120, SystemColors.Highlight);
                    _grid1.ActiveSheet.Cells[gridrow, i].ForeColor = SystemColors.HighlightText;
                }
                else
                {
                    _grid1.ActiveSheet.Cells[gridrow, i].BackColor = _layer.Columns[i].Backcolor;
                    _grid1.ActiveSheet.Cells[gridrow, i].ForeColor = _layer.Columns[i].Textcolor;
                }
            }
        }

        private float CalcTableWidth()
        {
            // Sums the widths of all sheet columns, hidden ones included.
            float width = 0f;
            for (int i = 0; i < _grid1.ActiveSheet.ColumnCount; i++)
            {               
                width += _grid1.ActiveSheet.Columns[i].Width;
            }
            return width;
        }
        
        private bool VScrollbarVisible()
        {
            int firstRow = _grid1.GetViewportTopRow(0);
            int lastRow = _grid1.GetViewportBottomRow(0);

            // True when the viewport does not start at row 0 or its bottom row index is below the
            // sheet's row count.
            return (firstRow != 0 || lastRow < _grid1.ActiveSheet.RowCount);
        }
        
        private bool HScrollbarVisible()
        {
            int firstCol = _grid1.GetViewportLeftColumn(0);
            int lastCol = _grid1.GetViewportRightColumn(0);

            // Same test for columns, deciding whether the vertical scrollbar must stop above the
            // horizontal one.
            return (firstCol != 0 || lastCol < _grid1.ActiveSheet.ColumnCount);
        }
        
        private void SaveTopLeftCell()
        {
            _SavedLeftColumn = _grid1.GetViewportLeftColumn(0);
            // The top row is saved as a virtual row so it does not depend on which window is
            // loaded.
            _SavedTopRow = VirtualRowFromGridRow(_grid1.GetViewportTopRow(0));
        }
        
        private void RestoreTopLeftCell()
        {            
            _grid1.SetViewportLeftColumn(0, _SavedLeftColumn);
            _grid1.SetViewportTopRow(0, GridRowFromVirtualRow(_SavedTopRow));
        }

        private float GridDpi
        {
            get
            {
                System.Drawing.Graphics g = _grid1.CreateGraphics();
                // Average of horizontal and vertical DPI, read from a fresh Graphics on every
                // access. Example: 96 and 96 give 96.
                float dpi = (g.DpiX + g.DpiY) / 2.0F;
                g.Dispose();
                return dpi;
            }
        }
        
        private void LockEventHandler(LockableEventHandler eh, bool LockTheHandler)
        {
            switch (eh)
            {
                case LockableEventHandler.ColumnWidthChangedHandler:
                    this._ColumnWidthChangedHandlerLocked = LockTheHandler;
                    break;                
            }
        }
        
        private bool IsEventHandlerLocked(LockableEventHandler eh)
        {
            switch (eh)
            {
                case LockableEventHandler.ColumnWidthChangedHandler:
                    return this._ColumnWidthChangedHandlerLocked;                                     
            }
            return false;
        }
        
        private bool IsEventHandlerRunning(LockableEventHandler eh)
        {
            switch (eh)
            {
                case LockableEventHandler.ColumnWidthChangedHandler:
                    return this._ColumnWidthChangedHandlerRunning;                                     
            }
            return false;
        }
        
        private bool IsValidColumn(int ColumnIndex)
        {
            return (ColumnIndex >= 0 && ColumnIndex < _grid1.ActiveSheet.ColumnCount);
        }
        
        private bool IsValidRow(int RowIndex)
        {
            return (RowIndex >= 0 && RowIndex < _grid1.ActiveSheet.RowCount);
        }        
        
        protected virtual void RowColumnHeaderClicked()
        {
            // A corner click selects all objects when none is selected and deselects all
            // otherwise.
            _layer.StartTransaction();            
            SelectLayerObject(-1, !IsAnyLayerObjectSelected());
            _layer.CommitTransaction();
        }
        
        protected virtual void RowHeadersSelected()
        {
            _layer.StartTransaction();
            // A single dragged row toggles that object's selection; a longer drag selects every
            // row in it, raising SelectionChanged once through BeginSelection and EndSelection.
            if (_SelectedRange.FirstRow == _SelectedRange.LastRow)
            {
                bool HadBeenSelected = IsLayerObjectSelected(_SelectedRange.FirstRow);
                SelectLayerObject(_SelectedRange.FirstRow, !HadBeenSelected);
            }
            else
            {
                BeginSelection();
                for (int i = _SelectedRange.FirstRow; i <= _SelectedRange.LastRow; i++)
                {                    
                    SelectLayerObject(i, true);
                }
                EndSelection();
            }
            _layer.CommitTransaction();
        }
        
        private void CopyDataToClipboard(int columnIndex)
        {
            // With objects selected, their rows are copied in the visible columns, ordered by
            // column index, and placed on the clipboard as a single string.
            if (this.IsAnyLayerObjectSelected())
            {
                int[] objectKeys = GetSelectedObjectKeys();
                Column[] columns = new Column[_VisibleColumns.Count];
                for (int i = 0; i < _VisibleColumns.Count; i++)
                {
                    columns[i] = _VisibleColumns[i];
                }
                Array.Sort(columns, new ColumnByIndexComparer());                
                string content = _layer.GetClipboardString(objectKeys, columns, !Tools.IsShiftKeyDown(), false, this._grid1.HorizontalScrollBarPolicy == FarPoint.Win.Spread.ScrollBarPolicy.Never);
                if (content != "")
                    Clipboard.SetDataObject(content);
                return;
            }

            string textContent = "";
            string rgContent = "";
            int[] allObjectKeys = GetAllObjectKeys();
            int[] selectedObjectKeys = null;
            string[] columnKeys = null;

            _layer.StartTransaction();
            try
            {
                // Otherwise the source is, in order: the cell range, selected whole columns, a
                // right-clicked header column, or the active cell; each path fills two text forms
                // plus the keys of the copied objects and columns.
                if (_SelectedRange.Initialized)
                {
                    int firstRow = _SelectedRange.FirstRow;
                    int rowCount = _SelectedRange.LastRow - _SelectedRange.FirstRow + 1;
                    int firstColumn = _SelectedRange.FirstCol;
                    int columnCount = _SelectedRange.LastCol - _SelectedRange.FirstCol + 1;
                    textContent = _layer.GetClipboardString(allObjectKeys, firstRow, firstColumn, rowCount, columnCount, true, false);
                    rgContent = _layer.GetClipboardString(allObjectKeys, firstRow, firstColumn, rowCount, columnCount, true, true, this._grid1.HorizontalScrollBarPolicy == FarPoint.Win.Spread.ScrollBarPolicy.Never);
                    columnKeys = new string[columnCount];
                    for (int i = firstColumn; i < firstColumn + columnCount; i++)
                        columnKeys[i - firstColumn] = this.Layer.Columns[i].Key;
                    // These rows are taken through this control's row order.
                    selectedObjectKeys = new int[rowCount];
                    // Example: range rows 5..7 copies the keys at list positions 5, 6 and 7.
                    for (int i = firstRow; i < firstRow + rowCount; i++)
                    {
                        selectedObjectKeys[i - firstRow] = allObjectKeys[i];
                    }                    
                }
                else
                {
                    Column[] columns = GetSelectedColumns();
                    if (columns.Length > 0)
                    {
                        Array.Sort(columns, new ColumnIndexComparer());
                        textContent = _layer.GetClipboardString(allObjectKeys, columns, false, true);
                        rgContent = _layer.GetClipboardString(allObjectKeys, columns, true, true, this._grid1.HorizontalScrollBarPolicy == FarPoint.Win.Spread.ScrollBarPolicy.Never);
                        
                        columnKeys = new string[columns.Length];
                        for (int i = 0; i < columns.Length; i++)
                            columnKeys[i] = columns[i].Key;
                        
                        selectedObjectKeys = allObjectKeys;
                    }
                    else if (_RightClickInColumnHeader && IsValidColumn(columnIndex))
                    {
                        textContent = _layer.GetClipboardString(allObjectKeys, new SymeLor.GeoMarketing.Api.Column[] { _layer.Columns[columnIndex] }, false, true);
                        rgContent = _layer.GetClipboardString(allObjectKeys, new SymeLor.GeoMarketing.Api.Column[] { _layer.Columns[columnIndex] }, true, true, this._grid1.HorizontalScrollBarPolicy == FarPoint.Win.Spread.ScrollBarPolicy.Never);
                        columnKeys = new string[1];
                        columnKeys[0] = _layer.Columns[columnIndex].Key;
                        selectedObjectKeys = allObjectKeys;
                    }
                    else
                    {
                        // The active grid row is converted to a virtual row, which indexes the key
                        // list.
                        int rowIndex = VirtualRowFromGridRow(_grid1.ActiveSheet.ActiveRowIndex);
                        int columnIndx = _grid1.ActiveSheet.ActiveColumnIndex;
                        textContent = _layer.GetClipboardString(allObjectKeys, rowIndex, columnIndx, 1, 1, true, false);
                        rgContent = _layer.GetClipboardString(allObjectKeys, rowIndex, columnIndx, 1, 1, true, true);
                        columnKeys = new string[1];
                        columnKeys[0] = this.Layer.Columns[columnIndx].Key;
                        selectedObjectKeys = new int[1];
                        selectedObjectKeys[0] = allObjectKeys[rowIndex];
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

            // Empty text means nothing was found to copy, and the clipboard is left as it was.
            if (textContent == "")
                return;
            
            try
            {
                CopiedLayerData cLayerData = new CopiedLayerData();
                
                cLayerData.LayerKey = this._layer.Key;
                cLayerData.ObjectKeys = selectedObjectKeys;
                cLayerData.ColumnKeys = columnKeys;
                
                // The data object carries standard text plus two named formats: the content string
                // and the layer, object and column keys of the copy.
                DataObject dataObj = new DataObject();
                dataObj.SetText(rgContent);
                dataObj.SetData("RgClipboardContent", new ClipboardContent(textContent));
                dataObj.SetData("RgCopiedLayerData", cLayerData);
                Clipboard.SetDataObject(dataObj);
            }
            catch
            {
                GuiMessages.ShowError(GuiStrings.ErrMsg_CopyToClipboardFailed);
            }
        }
        
        private void PasteDataFromClipboard(int columnIndex)
        {                
            IDataObject data = Clipboard.GetDataObject();            
            if (data == null)
                return;            
            // Needs standard text or the named content format, and an active cell.
            if (!data.GetDataPresent(DataFormats.Text) && !data.GetDataPresent("RgClipboardContent"))
                return;            
            
            if (this._grid1.ActiveSheet.ActiveCell == null)
                return;            

            int firstRow = -1;
            int lastRow = -1;          
                  
            // Target rows: the cell range; else all objects for selected columns or a
            // right-clicked header; else from the active row to the end of the list.
            if (_SelectedRange.HasMultipleCells)
            {
                firstRow = _SelectedRange.FirstRow;
                lastRow = _SelectedRange.LastRow;
            }
            else
            {
                Column[] selectedColumns = GetSelectedColumns();
                if (selectedColumns.Length > 0)
                {
                    firstRow = 0;
                    lastRow = _LayerObjects.Count - 1;
                }
                else if (_RightClickInColumnHeader && IsValidColumn(columnIndex))
                {
                    firstRow = 0;
                    lastRow = _LayerObjects.Count - 1;
                    // The header target is used once and cleared here.
                    _RightClickInColumnHeader = false;
                }
                else
                {
                    firstRow = VirtualRowFromGridRow(_grid1.ActiveSheet.ActiveRowIndex);
                    lastRow = _LayerObjects.Count - 1;
                }
            }

            if (firstRow == -1 || lastRow == -1)            
                return;
            string paste_string = null;

            // The named format written by this control's own copies takes precedence over plain
            // Unicode text.
            if (data.GetDataPresent("RgClipboardContent"))
            {
                paste_string = ((ClipboardContent) data.GetData("RgClipboardContent")).Content;
            }
            else // get standard text from clipboard
            {
                paste_string = (string)data.GetData(DataFormats.UnicodeText);
            }

            if (paste_string == null || paste_string.Length == 0)
                return;                        
            
            // analyse paste_string                        
            ClipboardStringProcessor sp = new ClipboardStringProcessor(paste_string);

            string line = null;
            int srcColumnCount = 0;
            int srcRowCount = 0;
            // A first pass counts lines and the widest line, then rewinds. Example: lines with 2,
            // 4 and 3 cells give 3 rows and 4 columns.
            line = sp.ReadLine();
            while (line != null)
            {
                srcRowCount++;
                string[] cells = sp.GetColumnsOfLine(line);
                srcColumnCount = Math.Max(srcColumnCount, cells.Length);
                line = sp.ReadLine();
            }
            sp.StartFromBeginning();                        
            // srcRowCount now holds the number of lines in the clipboard,
            // srcColumnCount the largest number of columns of a line
            
            if (srcColumnCount == 0 || srcRowCount == 0)            
                return;            

            // Since srcColumnCount is the widest line, pasteColumns has a slot for every cell of
            // every line.
            int[] pasteColumns = GetPasteDestColumns(srcColumnCount, columnIndex);

            ArrayList alCols = new ArrayList();
            for (int i = 0; i < pasteColumns.Length; i++)
            {
                if (pasteColumns[i] != -1)
                    alCols.Add(_layer.Columns[pasteColumns[i]]);
            }
            Column[] columns = (Column[])alCols.ToArray(typeof(Column));


            int row = firstRow;
            
            object newValue = null;                                                            
            System.ComponentModel.CancelEventArgs myEventArgs = new System.ComponentModel.CancelEventArgs(false);

            Progress progress = null;
			// Progress is shown only above 100 clipboard lines.
			int range = srcRowCount;
			if (range > 100)
            {
				progress = new Progress("Progress_SetValues", 1, range, 0);
				_layer.Application.Raise_ProgressStart(progress);
			}
            int rowsSet = 0;
            _layer.BeginSetValues(null);
            
            try
            {
                int progressSteps = 0;
                line = sp.ReadLine();                                
                while (line != null)
                {                    
                    // Pasting stops at the last target row even if lines remain.
                    if (row > lastRow)
                        break;
                    progressSteps++;
                    string[] cells = sp.GetColumnsOfLine(line);                                        
                    for (int i = 0; i < cells.Length; i++)
                    {                       
                        if (pasteColumns[i] != -1)
                        {                           
                            // row is a virtual row here, so it is converted with
                            // GetLayerObjectIndex before the check.
                            if (!GuiTools.CheckIfValueChangeIsAllowed(_layer, GetLayerObjectIndex(row), pasteColumns[i], cells[i], false))
                                continue;
                            Column column = _layer.Columns[pasteColumns[i]];
                            // Numeric columns get 0 for non-empty text that cannot be converted;
                            // empty text is passed on unchanged.
                            if (column.IsNumeric && (!column.CanConvert(cells[i])) && (cells[i]!=""))
                            {
                                newValue = 0;
                            }
                            else
                            {
                                newValue = cells[i];
                            }                            
                            myEventArgs.Cancel = false;                            
                            if (!myEventArgs.Cancel)
                            {                                
                                try
                                {
                                    // Each cell is written separately; an exception from one
                                    // SetValue is swallowed and the remaining cells continue.
                                    int layerRow = GetLayerObjectIndex(row);
                                    _layer.SetValue(layerRow, pasteColumns[i], newValue);
                                }                                
                                catch
                                {
                                }
                            }
                        }
                    }                   
                    row++;
                    rowsSet++;
                    line = sp.ReadLine();
                    

					// Progress is stepped per line, and a cancel stops before the next line.
					if (progress != null)
					{
					    progress.Value = progressSteps;
						_layer.Application.Raise_ProgressStep(progress);
						if (progress.Cancelled)
							break;
					}
				}
			}
            catch (Exception exc)
            {
                _layer.RollbackTransaction();
                GuiTools.HandleUnexpectedException(this, exc);
            }            
			finally
			{
                // EndSetValues and the progress reset always run; row heights are then
                // recalculated from the active grid row for as many rows as were pasted.
                _layer.EndSetValues();
				if (progress != null)
					_layer.Application.Raise_ProgressReset(progress);
                // set row heights
                optimizeRowHeights(this._grid1Sheet1.ActiveRowIndex, rowsSet);
            }
        }

        protected void RedrawGrid()
        {
            _grid1.Refresh();
        }        

        private void RefreshRegion(int firstLayerRow, int lastLayerRow)
        {
            // -1 for both bounds stands for all layer objects.
            if (firstLayerRow == -1 && lastLayerRow == -1)
            {
                firstLayerRow = 0;
                lastLayerRow = _layer.ObjectCount - 1;
            }

            int firstVisRow = FirstVirtualRowInGrid();
            int lastVisRow = LastVirtualRowInGrid();
            // Only loaded rows are checked; a row is rewritten when its object's layer index falls
            // in the range. Example: range 10..20 rewrites a loaded row whose object has index 15.
            for (int i = firstVisRow; i <= lastVisRow; i++)
            {
                int layerIndex = GetLayerObjectIndex(i);
                if (layerIndex >= firstLayerRow && layerIndex <= lastLayerRow)
                {
                    VirtualRowToGrid(i);
                }
            }        
            optimizeRowHeights();                
        }

        private void UpdateSelection(int[] ObjectIndices)
        {
            // Null repaints the whole window from the Selected flags; otherwise only the given
            // virtual rows that are loaded are repainted.
            if (ObjectIndices == null)
            {
                for (int i = FirstVirtualRowInGrid(); i <= LastVirtualRowInGrid(); i++)
                {
                    ApplySelectionAppearance(GridRowFromVirtualRow(i), IsLayerObjectSelected(i));
                }
            }
            else
            {
                for (int i = 0; i < ObjectIndices.Length; i++)
                {
                    if (IsDataLoaded(ObjectIndices[i]))
                    {
                        ApplySelectionAppearance(GridRowFromVirtualRow(ObjectIndices[i]), IsLayerObjectSelected(ObjectIndices[i]));
                    }
                }
            }
        }
        
        protected void RefreshColumnName(Column column)
        {
            _grid1.ActiveSheet.Columns[column.Index].Label = column.Name;
            _grid1.ActiveSheet.Columns[column.Index].Label = column.Name;
        }
        
        protected void RefreshColumnDecCount(Column column)
        {
            FarPoint.Win.Spread.Column col = _grid1.ActiveSheet.Columns[column.Index];
            // Decimal places are applied only when the column's cell type is a NumberCellType.
            if (col.CellType is FarPoint.Win.Spread.CellType.NumberCellType)
            {
                ((FarPoint.Win.Spread.CellType.NumberCellType)col.CellType).DecimalPlaces = column.DecimalPlaces;
            }
        }
        
        protected void RefreshColumnLength(Column column)
        {
            // Length is applied only to columns inside the sheet with a text cell type.
            if (column.Index < _grid1.ActiveSheet.Columns.Count)
            {
                FarPoint.Win.Spread.CellType.TextCellType textcell = _grid1.ActiveSheet.Columns[column.Index].CellType as FarPoint.Win.Spread.CellType.TextCellType;
                if (textcell != null)
                {
                    textcell.MaxLength = column.Length;
                }
            }
        }

        protected void RefreshColumnShowSeparator(Column column)
        {
            FarPoint.Win.Spread.Column col = _grid1.ActiveSheet.Columns[column.Index];
            // The separator setting is applied only when the column's cell type is a
            // NumberCellType.
            if (col.CellType is FarPoint.Win.Spread.CellType.NumberCellType)
            {
                ((FarPoint.Win.Spread.CellType.NumberCellType)col.CellType).ShowSeparator = column.ShowSeparator;
            }
        }
        
        protected void RefreshColumnMultiLine(Column column)
        {
            FarPoint.Win.Spread.Column col = _grid1.ActiveSheet.Columns[column.Index];            
            if (col.CellType is FarPoint.Win.Spread.CellType.TextCellType)
            {
                ((FarPoint.Win.Spread.CellType.TextCellType)col.CellType).Multiline = column.MultiLine;
            }
        }
        
        protected void RefreshColumnTextcolor(Column column)
        {
            int rowCount = _grid1.ActiveSheet.RowCount;
            if (rowCount > 0)
            {
                _grid1.ActiveSheet.Cells[0, column.Index, rowCount - 1, column.Index].ForeColor = column.Textcolor;                
            }              
        }
        
        protected void RefreshColumnBackcolor(Column column)
        {
            int rowCount = _grid1.ActiveSheet.RowCount;
            if (rowCount > 0)
            {
                _grid1.ActiveSheet.Cells[0, column.Index, rowCount - 1, column.Index].BackColor = column.Backcolor;                
            }              
        }
        
        protected void RefreshColumnFont(Column column)
        {
            // A font change can alter the row height, so heights are recomputed and the column's
            // colours reapplied over its cells.
            _grid1.ActiveSheet.Columns[column.Index].Font = column.TableFont;
            OptimizeRowHeight();
            RefreshColumnTextcolor(column);
            RefreshColumnBackcolor(column);       
        }
        #region Selected Layer Objects

        private bool IsLayerObjectSelected(int index)
        {
            // index is a virtual row, that is a position in _LayerObjects.
            return _LayerObjects[index].Selected;
        }

        #endregion
        #region "BeginSelection/EndSelection"
        /// <summary>
        /// Begins updating the table. 
        /// SelectionChangedHandler events will be cancelled until EndSelection is called.
        /// </summary>
        private void BeginSelection()
        {
            if (_IsSelecting)
                return;            
            _IsSelecting = true;            
        }

        /// <summary>
        /// Cancels the update of the table and calls all pending SelectionChangedHandler events.
        /// <seealso cref="BeginSelection"/>
        /// </summary>
        private void EndSelection()
        {
            if (!_IsSelecting)
                return;                       
            _IsSelecting = false;            
            Raise_SelectionChanged();
        }

        #endregion
        private void SelectLayerObject(int index, bool select)
        {
            // -1 sets every object's flag and repaints the whole window; any other index sets one
            // object and repaints its row if loaded.
            if (index == -1)
            {
                for (int i = 0; i < _LayerObjects.Count; i++)
                {
                    _LayerObjects[i].Selected = select;
                }
                UpdateSelection(null);
            }
            else
            {
                _LayerObjects[index].Selected = select;
                UpdateSelection(new int[] { index });
            }

            // Inside BeginSelection the event waits for EndSelection.
            if (!_IsSelecting)
                Raise_SelectionChanged();
        }
        
        private void Raise_SelectionChanged()
        {
            if (SelectionChanged != null)
                SelectionChanged();
        }
        
        private void Raise_ContentChanged()
        {
            if (ContentChanged != null)
                ContentChanged();
        }

        private void Raise_StructureChanged()
        {
            if (StructureChanged != null)
                StructureChanged(this, new EventArgs());
        }
        
        private void Raise_DataReloaded()
        {
            if (DataReloaded != null)
                DataReloaded();
        }
        
        private void Raise_ColumnDoubleClicked(int columnIndex, bool sortUp)
        {
            if (ColumnDoubleClicked != null)
                ColumnDoubleClicked(columnIndex, sortUp);
        }
        #endregion
        


        protected override void Dispose(bool disposing)
        {     
            // A second call returns at once.
            if (_Disposed)
                return;

            _SelectedRange = null;

            // Application listeners are removed before the base dispose, so layer events no longer
            // reach this control.
            DetachLayerListeners();

			if (disposing && this.components != null)
			{
                this.components.Dispose();
            }
            
            base.Dispose(disposing);
            
            _Disposed = true;
		}

        /// <summary>
        /// Builds the grid, its single sheet and the scrollbar; the grid's own vertical scrollbar
        /// is disabled and its automatic clipboard handling turned off, leaving copy and paste to
        /// ClipboardCopy and ClipboardPaste.
        /// </summary>
        private void InitializeComponent()
        {
            FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
            _grid1 = new MyFpSpread();
            _grid1Sheet1 = new FarPoint.Win.Spread.SheetView();
            _vScrollBar1 = new System.Windows.Forms.VScrollBar();
            ((System.ComponentModel.ISupportInitialize)(_grid1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(_grid1Sheet1)).BeginInit();
            this.SuspendLayout();
            // 
            // Grid1
            // 
            _grid1.About = "2.0.7.0";
            _grid1.AccessibleDescription = "";
            _grid1.AutoClipboard = false;
            _grid1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
            _grid1.Location = new System.Drawing.Point(0, 0);
            _grid1.Name = "Grid1";
            _grid1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            _grid1Sheet1});
            _grid1.Size = new System.Drawing.Size(272, 224);
            _grid1.TabIndex = 0;
            tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
            tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
            _grid1.TextTipAppearance = tipAppearance1;
            _grid1.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
            // 
            // Sheet1
            // 
            _grid1Sheet1.Reset();
            _grid1Sheet1.SheetName = "Sheet1";
            _grid1Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
            _grid1Sheet1.RowHeader.Columns.Default.Resizable = false;
            _grid1Sheet1.RowHeader.Columns.Get(0).Width = 39F;
            _grid1Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
            // 
            // vScrollBar1
            // 
            _vScrollBar1.Location = new System.Drawing.Point(184, 80);
            _vScrollBar1.Name = "_vScrollBar1";
            _vScrollBar1.Size = new System.Drawing.Size(16, 72);
            _vScrollBar1.TabIndex = 1;
            // 
            // SelectedLayerObjectsViewer
            // 
            this.Controls.Add(_vScrollBar1);
            this.Controls.Add(_grid1);
            this.Name = "SelectedLayerObjectsViewer";
            this.Size = new System.Drawing.Size(272, 224);
            ((System.ComponentModel.ISupportInitialize)(_grid1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(_grid1Sheet1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
