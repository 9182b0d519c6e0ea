/*
 * Lets the user edit the data series of a chart description in a tree, with a colour combination
 * box below it and buttons and a context menu for adding and removing series and choosing columns.
 * Init builds the tree from the chart description and the source layer's columns. From then on
 * every edit changes both the tree and the chart description's DataSeries array and then raises
 * DataChanged; edits include adding or removing a series, picking columns in the dialog, dragging
 * a node, picking a colour combination, brush or symbol, and renaming. Column nodes show a small
 * bitmap of their brush or symbol, which the control creates, redraws in place and disposes when
 * the node goes. The colour box follows the selection and shows the brushes of the selected
 * series, and Init has to run before anything that reads the chart description.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinTree;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.ColorCombinations;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15
{
    using ToolTip = System.Windows.Forms.ToolTip;
    #region DataSeriesDefinerControl class

    /// <summary>
    /// The tree has two shapes, tracked by _displayMode. With one series (OnlyColumns) the root
    /// nodes are that series' columns. With more (DataSeriesAndColumns) root node i stands for
    /// DataSeries[i] and its child j for column j of that series. Most methods turn a node index
    /// straight into an array index, so any change to the tree order has to be matched in
    /// _chartData, as nodePositionChanged and removeDataSeries do.
    /// </summary>
    internal class DataSeriesDefinerControl : UserControl
    {
        #region constants...

        /// <summary>
        /// Keys of the two cells every node shows: the image cell holds a Bitmap drawn by the image
        /// renderer, the text cell holds the column or series name.
        /// </summary>
        private const string IMAGE_COLUMN_KEY = "ImageColumn";
        private const string TEXT_COLUMN_KEY = "TextColumn";
        /// <summary>
        /// The image cell is 24 by 24 pixels with 5-pixel insets on either side; resizeTextColumns
        /// measures the drawn cell and gives the text column the rest of the tree width.
        /// </summary>
        private const int IMAGE_COLUMN_WIDTH = 24;
        private const int IMAGE_COLUMN_HEIGHT = 24;
        /// <summary>
        /// Side length of the column attribute bitmaps, and of the clip rectangle used when a brush
        /// or symbol is drawn into them.
        /// </summary>
        private const int ATTRIBUTE_BITMAP_SIZE = 16;
        /// <summary>
        /// Keys of the context menu tools; handle_ctxMenu_BeforeToolDropdown looks the remove and
        /// rename tools up again by these keys to show or hide them.
        /// </summary>
        private const string CTX_KEY_MANAGE_COLUMNS = "ManageColumns";
        private const string CTX_KEY_NEW_DATASERIES = "NewDataSeries";
        private const string CTX_KEY_REMOVE_DATASERIES = "RemoveDataSeries";
        private const string CTX_KEY_RENAME_DATASERIES = "RenameDataSeries";
        private const string CTX_KEY_SETTINGS = "Settings";

        #endregion


        #region events ...

        /// <summary>
        /// Receives the index of the series about to be removed, or -1 when KeepOnlyFirstDataSeries
        /// removes every series after the first in one batch.
        /// </summary>
        public delegate void BeforeRemoveDataSeriesHandler(int dataSeriesIndex);

        /// <summary>
        /// Not raised for the single removals made inside KeepOnlyFirstDataSeries, which raises
        /// these two events once around the whole batch instead.
        /// </summary>
        public event BeforeRemoveDataSeriesHandler BeforeRemoveDataSeries;
        public event EventHandler AfterRemoveDataSeries;

        /// <summary>
        /// Raised with a null EventArgs after each edit that changes the chart description.
        /// </summary>
        public event EventHandler DataChanged;

        #endregion

        #region Attributs...

        /// <summary>
        /// Chart description being edited; its DataSeries array is replaced when a series is added
        /// or removed and rearranged when one is dragged.
        /// </summary>
        private ChartPresentationDescription15 _chartData = null;
        private Layer _sourceLayer = null;
        /// <summary>
        /// Columns of the source layer looked up by column key, used to name column nodes and to
        /// fill the column dialog. Init leaves it as it was when it gets a null layer.
        /// </summary>
        private UnloadedColumnCollection _unloadedColumnsOfSourceLayer = null;
        private ChartTypeSelectorControl _chartTypeSelectorControl = null;
        /// <summary>
        /// Editor of the image column, drawing the Bitmap value of each image cell.
        /// </summary>
        private EmbeddableImageRenderer _embeddableImageRenderer = null;
        /// <summary>
        /// One column set shared by every node. resizeTextColumns changes its text column width, so
        /// the change applies to all nodes at once.
        /// </summary>
        private UltraTreeColumnSet _defaultColumnSet = null;
        /// <summary>
        /// Node whose image cell is under the mouse pointer, kept by the mouse move handler so that
        /// a press on that cell opens the brush, symbol or series settings dialog; null when the
        /// pointer is elsewhere.
        /// </summary>
        private UltraTreeNode _nodeWithCurorAtImageColumn = null;
        /// <summary>
        /// Drop target worked out during DragOver: the node collection to insert into and the index
        /// in it, where Count means after the last node. Null and -1 mean there is no valid target.
        /// </summary>
        private TreeNodesCollection _dragInsertNodes = null;
        private int _dragInsertPosition = -1;
        /// <summary>
        /// Y position of the drop arrow last drawn, so it can be erased; -1 when no arrow is shown.
        /// </summary>
        private int _lastDropPositionY = -1;
        /// <summary>
        /// Holds the 16 by 16 pixels of the tree surface under the drop arrow. They are copied
        /// before the arrow is drawn and painted back to erase it.
        /// </summary>
        private Bitmap _bmpDragDropRestore = new Bitmap(16, 16);
        private Image _imgDragDropArrow = null;
        /// <summary>
        /// Counter behind createTreeNodeKey; it starts at -1 so the first key is "0".
        /// </summary>
        private int _nextKeyNodeKey = -1;
        private TreeDisplayMode _displayMode;
        private UltraToolbarsManager _utManager = null;
        private PopupMenuTool _ctxMenu = null;
        /// <summary>
        /// Set once the column bitmaps have been disposed, so disposeColumnAttributeBitmaps does
        /// not dispose them a second time.
        /// </summary>
        private bool _columnAttributeBitmapsDisposed = false;
        /// <summary>
        /// False until the first paint of the tree, when cell UI elements exist and
        /// resizeTextColumns can measure them.
        /// </summary>
        private bool _cellUIElementCreated = false;
        /// <summary>
        /// Position and size of the column dialog when it was last closed, reused the next time it
        /// opens; (-1, -1) and a zero size mean it has not been shown yet.
        /// </summary>
        private Point _locationOfManageColumnsDialog = new Point(-1, -1);
        private Size _sizeOfManageColumnsDialog = new Size(0, 0);

        /// <summary>
        /// Single red brush shown in the colour box when the series has no columns, so the box
        /// always has at least one colour.
        /// </summary>
        private RgBrush[] _defColorCombinationsBrushs = new RgBrush[] { new RgBrush(Color.Red)};

        /// <summary>
        /// Cleared while KeepOnlyFirstDataSeries removes series, so that removeDataSeries raises
        /// neither removal event for each one.
        /// </summary>
        private bool _removeDataSeriesEventEnabled = true;
        #endregion

        #region Construction

        /// <summary>
        /// Wires the handlers, sets up the shared two-cell column set and builds the context menu.
        /// </summary>
        public DataSeriesDefinerControl()
        {
            InitializeComponent();

            // Without a GUI manager instance the control keeps only the children built by
            // InitializeComponent: no handlers, no column set and no context menu are set up.
            if (GuiManager.Instance == null)
                return;
           
            SizeChanged += new EventHandler(handle_DataSeriesDefinerControl_SizeChanged);

            ultraTree1.SizeChanged += new EventHandler(handle_ultraTree1_SizeChanged);
            ultraTree1.MouseMove += new MouseEventHandler(handle_ultraTree1_MouseMove);
            ultraTree1.MouseDown += new MouseEventHandler(handle_ultraTree1_MouseDown);
            ultraTree1.AfterExpand += new AfterNodeChangedEventHandler(handle_ultraTree1_AfterExpand);
            ultraTree1.SelectionDragStart += new EventHandler(handle_ultraTree1_SelectionDragStart);
            ultraTree1.DragOver += new DragEventHandler(handle_ultraTree1_DragOver);
            ultraTree1.DragLeave += new EventHandler(handle_ultraTree1_DragLeave);
            ultraTree1.DragDrop += new DragEventHandler(handle_ultraTree1_DragDrop);
            ultraTree1.AfterSelect += new AfterNodeSelectEventHandler(handle_ultraTree1_AfterSelect);
            ultraTree1.Paint += new PaintEventHandler(handle_ultraTree1_Paint);
            ultraTree1.AfterCellExitEditMode += new AfterCellExitEditModeEventHandler(handle_ultraTree1_AfterCellExitEditMode);
            ultraTree1.MouseDoubleClick += new MouseEventHandler(handle_ultraTree1_MouseDoubleClick);
            ultraTree1.KeyDown += new KeyEventHandler(handle_ultraTree1_KeyDown);

            btnManageColumns.Click += new EventHandler(handle_btnManageColumns_Click);
            btnAddSataSeries.Click += new EventHandler(handle_btnAddSataSeries_Click);
            btnRemoveDataSeries.Click += new EventHandler(handle_btnRemoveDataSeries_Click);

            cbColorCombinations.SelectionChangeCommitted += new EventHandler(handle_cbColorCombinations_SelectionChangeCommitted);
            cbColorCombinations.SelectedColorsReverted += new EventHandler(handle_cbColorCombinations_SelectedColorsReverted);
            cbColorCombinations.TransparencyChanged += new EventHandler(handle_cbColorCombinations_TransparencyChanged);

            ultraTree1.ViewStyle = ViewStyle.FreeForm;
            ultraTree1.ShowLines = false;
            // Extended selection lets several nodes be selected, but most code acts on
            // SelectedNodes[0] only and a drag starts only when exactly one node is selected.
            ultraTree1.Override.SelectionType = SelectType.Extended;
            // Needed for the node drag and drop handled by the DragOver and DragDrop handlers.
            ultraTree1.AllowDrop = true;

            _embeddableImageRenderer = new EmbeddableImageRenderer();
            _embeddableImageRenderer.DrawBorderShadow = false;

            // No labels and transparent cell borders; the image cell border only becomes visible
            // when highLightImageCell colours it.
            _defaultColumnSet = new UltraTreeColumnSet();
            _defaultColumnSet.LabelPosition = NodeLayoutLabelPosition.None;
            _defaultColumnSet.CellAppearance.BorderColor = Color.Transparent;

            _defaultColumnSet.Columns.Add(IMAGE_COLUMN_KEY);
            _defaultColumnSet.Columns.Add(TEXT_COLUMN_KEY);
            // A Bitmap data type with the image renderer as editor makes the cell draw its Bitmap
            // value, centred in a 24 by 24 cell.
            _defaultColumnSet.Columns[IMAGE_COLUMN_KEY].DataType = typeof(Bitmap);
            _defaultColumnSet.Columns[IMAGE_COLUMN_KEY].LayoutInfo.PreferredCellSize = new Size(IMAGE_COLUMN_WIDTH, IMAGE_COLUMN_HEIGHT);
            _defaultColumnSet.Columns[IMAGE_COLUMN_KEY].LayoutInfo.CellInsets.Left = 5;
            _defaultColumnSet.Columns[IMAGE_COLUMN_KEY].LayoutInfo.CellInsets.Right = 5;
            _defaultColumnSet.Columns[IMAGE_COLUMN_KEY].Editor = _embeddableImageRenderer;
            _defaultColumnSet.Columns[IMAGE_COLUMN_KEY].CellAppearance.ImageHAlign = HAlign.Center;

            // Arrow drawn on the tree surface to mark where a dragged node will land.
            _imgDragDropArrow = IconResources.arrow_right_16;
            createContextMenu();

            toolTip1.SetToolTip(btnManageColumns, GuiStrings.ChartControl_ManageColumns);
            toolTip1.SetToolTip(btnAddSataSeries, GuiStrings.ChartControl_AddDataSeries);
            toolTip1.SetToolTip(btnRemoveDataSeries, GuiStrings.ChartControl_RemoveDataSeries);
        }
        #endregion

        #region Methods...

        /// <summary>
        /// Rebuilds the tree from the chart description, flat for one series and two-level for
        /// more. It then selects the first node, loads the colour box and sizes the text column.
        /// </summary>
        public void Init(Layer sourceLayer, ChartPresentationDescription15 chartData)
        {
            _chartData = chartData;
            _sourceLayer = sourceLayer;
            // With no column lookup at all, no column node is created.
            if (_sourceLayer != null)
                _unloadedColumnsOfSourceLayer = _sourceLayer.GetUnloadedColumns();
            
            ultraTree1.Nodes.Clear();
            // With no series the tree stays empty and _displayMode keeps its previous value.
            if (_chartData.DataSeries.Length == 0)
                return;

            ultraTree1.Nodes.Override.ColumnSet = _defaultColumnSet; 
            if (_chartData.DataSeries.Length == 1)
            {
                for (int i = 0; i < _chartData.DataSeries[0].ColumnKeys.Length; i++)
                {
                    if (_unloadedColumnsOfSourceLayer != null)
                    {
                        UnloadedColumn uc = _unloadedColumnsOfSourceLayer[_chartData.DataSeries[0].ColumnKeys[i]];
                        // A key that the layer has no column for gets no node.
                        if (uc != null)
                        {
                            UltraTreeNode newNode = new UltraTreeNode(createTreeNodeKey());
                            ultraTree1.Nodes.Add(newNode);
                            newNode.Override.ColumnSet = _defaultColumnSet;
                            newNode.Cells[TEXT_COLUMN_KEY].Value = uc.ToString();
                            // Index i is the key's position in ColumnKeys, so the bitmap shows
                            // that column's brush or symbol.
                            newNode.Cells[IMAGE_COLUMN_KEY].Value = createColumnAttributeBitmap(0, i);
                            newNode.Tag = new NodeTagData(TreeNodeType.ColumnNode, uc.Key);
                        }
                    }
                }
                _displayMode = TreeDisplayMode.OnlyColumns;
            }
            else
            {
                for (int i = 0; i < _chartData.DataSeries.Length; i++)
                {
                    UltraTreeNode newDsNode = new UltraTreeNode(createTreeNodeKey());
                    ultraTree1.Nodes.Add(newDsNode);
                    newDsNode.Override.ColumnSet = _defaultColumnSet;
                    newDsNode.Nodes.Override.ColumnSet = _defaultColumnSet;
                    newDsNode.Cells[TEXT_COLUMN_KEY].Value = getDataSeriesName(_chartData.DataSeries[i]);
                    // Series nodes show the chart icon from resources rather than a drawn bitmap.
                    newDsNode.Cells[IMAGE_COLUMN_KEY].Value = Properties.Resources.PresentationChart;
                    // Series node tags carry no column key.
                    newDsNode.Tag = new NodeTagData(TreeNodeType.DataSeriesNode);

                    for (int j = 0; j < _chartData.DataSeries[i].ColumnKeys.Length; j++)
                    {
                        if (_unloadedColumnsOfSourceLayer != null)
                        {
                            UnloadedColumn uc = _unloadedColumnsOfSourceLayer[_chartData.DataSeries[i].ColumnKeys[j]];
                            if (uc != null)
                            {
                                UltraTreeNode newColNode = new UltraTreeNode(createTreeNodeKey());
                                newDsNode.Nodes.Add(newColNode);
                                newColNode.Cells[TEXT_COLUMN_KEY].Value = uc.ToString();
                                newColNode.Cells[IMAGE_COLUMN_KEY].Value = createColumnAttributeBitmap(i, j);
                                newColNode.Tag = new NodeTagData(TreeNodeType.ColumnNode, uc.Key);
                            }
                        }
                    }
                    // Expanded so the series' column nodes are shown straight away.
                    newDsNode.Expanded = true;
                }
                _displayMode = TreeDisplayMode.DataSeriesAndColumns;
            }

            // Selecting raises AfterSelect, which fills the colour box and sets the buttons for
            // the new selection.
            if (ultraTree1.Nodes.Count > 0)
                ultraTree1.Nodes[0].Selected = true;
            initColorCombinations();
            resizeTextColumns();
        }

        /// <summary>
        /// Must be set before the settings dialog is opened, since showSettingsDialog calls it to
        /// show the dialog.
        /// </summary>
        public ChartTypeSelectorControl ChartTypeSelectorControl
        {
            get { return _chartTypeSelectorControl; }
            set { _chartTypeSelectorControl = value; }
        }

        /// <summary>
        /// Adds a new series to the tree and to the chart description, fills it with columns from
        /// GetColumnsForNewDataSeries and selects it. A flat tree is first turned into the
        /// two-level form.
        /// </summary>
        public void AddDataSeries(bool insertAfterSelected)
        {
            int newInx = -1;
            UltraTreeNode newDsNode = null;
            UltraTreeNode newColNode = null;
           
            if (_displayMode == TreeDisplayMode.OnlyColumns)
            {
                // In a flat tree the node inserted at 0 becomes the node of the existing first
                // series, and every former root node, each one a column, moves under it. With
                // three column roots there are four roots after the insert; the loop moves roots 1
                // to 3 under node 0 and one root is left. The new series then goes to index 1.
                newColNode = ultraTree1.Nodes.Insert(0, createTreeNodeKey());
                while (ultraTree1.Nodes.Count > 1)
                {
                    UltraTreeNode tn = ultraTree1.Nodes[1];
                    ultraTree1.Nodes.RemoveAt(1);
                    newColNode.Nodes.Add(tn);
                }
                newInx = 1;
                newDsNode = ultraTree1.Nodes.Insert(newInx, createTreeNodeKey());

                _displayMode = TreeDisplayMode.DataSeriesAndColumns;
            }
            else if (_displayMode == TreeDisplayMode.DataSeriesAndColumns)
            {
                // The new series goes after the selected series, or at the end when nothing is
                // selected. With three series and series 0 selected newInx is 1; with none
                // selected it is 3.
                if (insertAfterSelected)
                {
                    int inxSelectedDS = getSelectedChartDataSeriesIndex();
                    if (inxSelectedDS == -1)
                        inxSelectedDS = ultraTree1.Nodes.Count - 1;
                    newInx = inxSelectedDS + 1;
                }
                else
                {
                    // Without insertAfterSelected the new series goes before the last one: with
                    // three series newInx is 2.
                    newInx = ultraTree1.Nodes.Count - 1;
                }
                newDsNode = ultraTree1.Nodes.Insert(newInx, createTreeNodeKey());
            }

            newDsNode.Override.ColumnSet = _defaultColumnSet;
            newDsNode.Nodes.Override.ColumnSet = _defaultColumnSet;
            newDsNode.Cells[TEXT_COLUMN_KEY].Value = ChartDataSeries.DefaultName;
            newDsNode.Cells[IMAGE_COLUMN_KEY].Value = Properties.Resources.PresentationChart;
            newDsNode.Tag = new NodeTagData(TreeNodeType.DataSeriesNode);

            // newColNode is set only when the tree was flat. It is the node of the former only
            // series, named from DataSeries[0], which at this point is still that series.
            if (newColNode != null)
            {
                newColNode.Override.ColumnSet = _defaultColumnSet;
                newColNode.Nodes.Override.ColumnSet = _defaultColumnSet;
                newColNode.Cells[TEXT_COLUMN_KEY].Value = getDataSeriesName(_chartData.DataSeries[0]);
                newColNode.Cells[IMAGE_COLUMN_KEY].Value = Properties.Resources.PresentationChart;
                newColNode.Tag = new NodeTagData(TreeNodeType.DataSeriesNode);
                newColNode.Expanded = true;
            }

            // Copies the array with the new series at newInx: [A, B, C] with newInx 1 gives [A,
            // New, B, C]. Tree and array get the same index, keeping node i tied to series i.
            ChartDataSeries[] newDataSeries = new ChartDataSeries[_chartData.DataSeries.Length + 1];
            for (int i = 0; i < newDataSeries.Length; i++)
            {
                if (i < newInx)
                    newDataSeries[i] = _chartData.DataSeries[i];
                else if (i == newInx)
                    newDataSeries[i] = _chartData.CreateDataSeries(_chartData.IsDocumentChart);
                else
                    newDataSeries[i] = _chartData.DataSeries[i - 1];
            }
            _chartData.DataSeries = newDataSeries;
            setChartTypeForNewDataSeries(newInx);

            Column[] availableCols = _chartData.GetColumnsForNewDataSeries(_sourceLayer, 2);
            string[] newColKeys = new string[availableCols.Length];
            for (int i = 0; i < availableCols.Length; i++)
                newColKeys[i] = availableCols[i].Key;

            // The new node's Index equals newInx. The series gets its columns through
            // setDataSeriesColumns, which sets brushes and symbols before building the child
            // nodes.
            setDataSeriesColumns(newDsNode.Index, newColKeys);
            newDsNode.Expanded = true;
            newDsNode.Selected = true;
            chartDataChanged();
        }

        /// <summary>
        /// Selects the node of the given series. A flat tree has only one series, so its first node
        /// is selected whatever the index; an index outside the root nodes is ignored.
        /// </summary>
        public void SelectDataSeries(int dataSeriesIndex)
        {
            if (_displayMode == TreeDisplayMode.OnlyColumns)
            {
                if (ultraTree1.Nodes.Count > 0)
                    ultraTree1.Nodes[0].Selected = true;
            }
            else if (_displayMode == TreeDisplayMode.DataSeriesAndColumns)
            {
                if (dataSeriesIndex >= 0 && dataSeriesIndex < ultraTree1.Nodes.Count)
                    ultraTree1.Nodes[dataSeriesIndex].Selected = true;
            }
        }

        public void ShowColumnSelectionDialog()
        {
            manageColumns();
        }

        /// <summary>
        /// Reduces the chart to its first series, holding the first count column keys taken across
        /// all series in order. With series [a, b] and [c, d] and count 3, series 0 ends up with
        /// [a, b, c]. Count 0 leaves it with no columns, and a negative count changes nothing.
        /// </summary>
        public void KeepOnlyFirstColumns(int count)
        {
            if (count < 0)
                return;
            List<string> keys2keep = new List<string>();
            for (int inxDs = 0; inxDs < _chartData.DataSeries.Length; inxDs++)
            {
                for (int inxCols = 0; inxCols < _chartData.DataSeries[inxDs].ColumnKeys.Length; inxCols++)
                {
                    // This break only leaves the inner loop; once count is reached, each further
                    // series breaks out at once.
                    if (keys2keep.Count == count)
                        break;
                    keys2keep.Add(_chartData.DataSeries[inxDs].ColumnKeys[inxCols]);
                }
            }

            // Removes series 1 repeatedly until one is left; each removal raises the removal
            // events unless they are disabled.
            while (_chartData.DataSeries.Length > 1)
                removeDataSeries(1);
            setDataSeriesColumns(0, keys2keep.ToArray());
        }

        /// <summary>
        /// Removes every series after the first. BeforeRemoveDataSeries is raised with -1 once
        /// before and AfterRemoveDataSeries once after, instead of once per series.
        /// </summary>
        public void KeepOnlyFirstDataSeries()
        {
            if (_chartData.DataSeries.Length == 1)
                return;

            if (BeforeRemoveDataSeries != null)
                BeforeRemoveDataSeries(-1);
            _removeDataSeriesEventEnabled = false;

            // An exception from a removal ends the loop and is discarded. The finally block
            // re-enables the removal events either way, and AfterRemoveDataSeries is still raised.
            try
            {
                while (_chartData.DataSeries.Length > 1)
                    removeDataSeries(1);
            }
            catch
            {
            }
            finally
            {
                _removeDataSeriesEventEnabled = true;
            }

            if (AfterRemoveDataSeries != null)
                AfterRemoveDataSeries(this, null);
        }

        /// <summary>
        /// Redraws every column bitmap from the series' current brushes or symbols after the chart
        /// type was changed elsewhere.
        /// </summary>
        public void ChartTypeChanged()
        {
            updateColumnAttributeBitmaps();          
        }

        /// <summary>
        /// Gives every column of the selected series a deep copy of the first column's symbol while
        /// each column keeps its own ActiveColor. With three columns, symbols 1 and 2 become clones
        /// of symbol 0 with their old colours. Only the column nodes of that series are redrawn,
        /// and the colour box is reloaded.
        /// </summary>
        public void SetEqualSymbols()
        {
            ChartDataSeries dataSeries = getSelectedChartDataSeries();
            if (dataSeries == null) return;

            for (int i = 1; i < dataSeries.ColumnKeys.Length; i++)
            {
                Color activeColor = dataSeries.Symbols[i].ActiveColor;
                dataSeries.Symbols[i] = dataSeries.Symbols[0].DeepClone();
                dataSeries.Symbols[i].ActiveColor = activeColor;
            }

            TreeNodesCollection activeColumnNodes = getActiveColumnNodes();
            updateColumnAttributeBitmaps(activeColumnNodes, dataSeries);

            cbColorCombinations.SelectedObject = dataSeries.GetBrushes();
            chartDataChanged();
        }

        #endregion  //Methods


        #region private/protected methods
        /// <summary>
        /// Disposes designer components and the colour box only when disposing, and the
        /// drop-restore bitmap and column bitmaps in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }

            if (_bmpDragDropRestore != null)
            {
                _bmpDragDropRestore.Dispose();
                _bmpDragDropRestore = null;
            }

            if (disposing) cbColorCombinations.Dispose();
            disposeColumnAttributeBitmaps();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Disposes the bitmaps in the image cells of column nodes: the root nodes in a flat tree,
        /// the children of each root otherwise. Series node images come from resources and are not
        /// touched here.
        /// </summary>
        private void disposeColumnAttributeBitmaps()
        {
            if (_columnAttributeBitmapsDisposed)
                return;

            List<Bitmap> removedBitmaps = new List<Bitmap>();
            if (_displayMode == TreeDisplayMode.OnlyColumns)
            {
                for (int i = 0; i < ultraTree1.Nodes.Count; i++)
                {
                    Bitmap bmp = (Bitmap)ultraTree1.Nodes[i].Cells[IMAGE_COLUMN_KEY].Value;
                    removedBitmaps.Add(bmp);
                }
            }
            else if (_displayMode == TreeDisplayMode.DataSeriesAndColumns)
            {
                for (int i = 0; i < ultraTree1.Nodes.Count; i++)
                {
                    for (int j = 0; j < ultraTree1.Nodes[i].Nodes.Count; j++)
                    {
                        Bitmap bmp = (Bitmap)ultraTree1.Nodes[i].Nodes[j].Cells[IMAGE_COLUMN_KEY].Value;
                        removedBitmaps.Add(bmp);
                    }
                }
            }

            for (int i = 0; i < removedBitmaps.Count; i++)
                removedBitmaps[i].Dispose();
            _columnAttributeBitmapsDisposed = true;
        }

        private void chartDataChanged()
        {
            if (DataChanged != null)
                DataChanged(this, null);
        }

        /// <summary>
        /// Loads the colour box from the brushes of the selected series; nothing happens when no
        /// series is selected.
        /// </summary>
        private void initColorCombinations()
        {
            ChartDataSeries dataSeries = getSelectedChartDataSeries();
            if (dataSeries == null)
                return;
            updateColorCombinations(dataSeries.ColumnKeys.Length, dataSeries.GetBrushes());
        }

        /// <summary>
        /// Order matters. The chart description gets its keys, brushes and symbols first, because
        /// the tree update draws new column bitmaps from that data. The colour box is loaded last,
        /// from the new brushes.
        /// </summary>
        private void setDataSeriesColumns(int dataSeriesIndex, string[] columnKeys)
        {
            updateChartData_ColumnsChanged(dataSeriesIndex, columnKeys);
            updateTree_ColumnsChanged(dataSeriesIndex, columnKeys);
            updateColorCombinations(_chartData.DataSeries[dataSeriesIndex].ColumnKeys.Length, 
                                    _chartData.DataSeries[dataSeriesIndex].GetBrushes());
        }

        /// <summary>
        /// Widens the text column to fill the tree to the right of the image cell: width = tree
        /// width - image cell left - image cell width - 8. With a tree 200 wide and an image cell
        /// at left 5 and 24 wide, the text column is 163 wide and as high as the image cell.
        /// </summary>
        private void resizeTextColumns()
        {
            for (int i = 0; i < ultraTree1.Nodes.Count; i++)
            {
                // Returns from the whole method, leaving later nodes unchanged, as soon as a node
                // has no UI element yet, no column set of its own or a zero-sized image cell.
                // Before the first paint this is the usual case, hence the call from the Paint
                // handler.
                if (ultraTree1.Nodes[i].Cells[IMAGE_COLUMN_KEY].UIElement == null)
                    return;
                if (ultraTree1.Nodes[i].Override.ColumnSet == null)
                    return;
                Rectangle rect = ultraTree1.Nodes[i].Cells[IMAGE_COLUMN_KEY].UIElement.ClipRect;
                if (rect.Width == 0 || rect.Height == 0)
                    return;
                int prefWidth = ultraTree1.Width - rect.Left - rect.Width - 8;
                ultraTree1.Nodes[i].Override.ColumnSet.Columns[TEXT_COLUMN_KEY].LayoutInfo.PreferredCellSize = new Size(prefWidth, rect.Height);

                // Child nodes sit further right, so their width is measured on the first child.
                // Since roots and children share _defaultColumnSet, this value replaces the one
                // just set for the root.
                if (ultraTree1.Nodes[i].Nodes.Count > 0 && ultraTree1.Nodes[i].Nodes[0].Cells[IMAGE_COLUMN_KEY].UIElement != null)
                {
                    rect = ultraTree1.Nodes[i].Nodes[0].Cells[IMAGE_COLUMN_KEY].UIElement.ClipRect;
                    if (rect.Width == 0 || rect.Height == 0)
                        return;
                    prefWidth = ultraTree1.Width - rect.Left - rect.Width - 8;
                    ultraTree1.Nodes[i].Nodes.Override.ColumnSet.Columns[TEXT_COLUMN_KEY].LayoutInfo.PreferredCellSize = new Size(prefWidth, rect.Height);
                }
            }
        }

        /// <summary>
        /// Returns "0", "1", "2" and so on, so each node created in this control gets a key not
        /// used before.
        /// </summary>
        private string createTreeNodeKey()
        {
            _nextKeyNodeKey++;
            return _nextKeyNodeKey.ToString();
        }

        /// <summary>
        /// Returns the series name, or ChartDataSeries.DefaultName when the name is null or empty.
        /// </summary>
        private object getDataSeriesName(ChartDataSeries chartDataSeries)
        {
            if (chartDataSeries.Name == null || chartDataSeries.Name == "")
                return ChartDataSeries.DefaultName;
            return chartDataSeries.Name;
        }

        /// <summary>
        /// Creates a new 16 by 16 bitmap showing column inxColumn of series inxDataSeries: its
        /// brush when the series has brushes, otherwise its symbol. Out-of-range indices give a
        /// bitmap with a transparent brush drawn, and a series with neither brushes nor symbols
        /// leaves it blank. The caller owns the bitmap; the tree cell keeps it until a removal
        /// disposes it.
        /// </summary>
        private Bitmap createColumnAttributeBitmap(int inxDataSeries, int inxColumn)
        {
            RgBrush br = new RgBrush(Color.Transparent);
            Bitmap bm = new Bitmap(ATTRIBUTE_BITMAP_SIZE, ATTRIBUTE_BITMAP_SIZE);
            Graphics g = Graphics.FromImage(bm);
            g.SetClip(new Rectangle(0, 0, ATTRIBUTE_BITMAP_SIZE, ATTRIBUTE_BITMAP_SIZE));

            if (inxDataSeries < 0 || inxDataSeries >= _chartData.DataSeries.Length)
                br.DrawTo(g, PreviewBackground.None);
            else if (inxColumn < 0 || inxColumn >= _chartData.DataSeries[inxDataSeries].ColumnKeys.Length)
                br.DrawTo(g, PreviewBackground.None);
            else if (_chartData.DataSeries[inxDataSeries].HasBrushes)
            {
                RgBrush column = _chartData.DataSeries[inxDataSeries].Brushes[inxColumn];
                column.DrawTo(g, PreviewBackground.ControlColor);
            }
            else if (_chartData.DataSeries[inxDataSeries].HasSymbols)
            {
                RgSymbol column = _chartData.DataSeries[inxDataSeries].Symbols[inxColumn];
                column.DrawTo(g, false, PreviewBackground.None, true);
            }
            g.ResetClip();
            g.Dispose();
            return bm;
        }

        /// <summary>
        /// Redraws the column bitmaps of every series: a flat tree's roots from DataSeries[0],
        /// otherwise the children of root i from DataSeries[i].
        /// </summary>
        private void updateColumnAttributeBitmaps()
        {
            if (_displayMode == TreeDisplayMode.OnlyColumns)
                updateColumnAttributeBitmaps(ultraTree1.Nodes, _chartData.DataSeries[0]);
            else if (_displayMode == TreeDisplayMode.DataSeriesAndColumns)
            {
                for (int i = 0; i < ultraTree1.Nodes.Count; i++)
                    updateColumnAttributeBitmaps(ultraTree1.Nodes[i].Nodes, _chartData.DataSeries[i]);
            }
        }

        /// <summary>
        /// Node i is drawn from Brushes[i] or Symbols[i], so the brush or symbol array must be at
        /// least as long as the node collection.
        /// </summary>
        private void updateColumnAttributeBitmaps(TreeNodesCollection treeNodes, ChartDataSeries dataSeries)
        {
            for (int i = 0; i < treeNodes.Count; i++)
            {
                if (dataSeries.HasBrushes)
                    updateColumnAttributeBitmap(treeNodes[i], dataSeries.Brushes[i]);
                else if (dataSeries.HasSymbols)
                    updateColumnAttributeBitmap(treeNodes[i], dataSeries.Symbols[i]);
            }
        }

        /// <summary>
        /// Redraws a column node's bitmap in place, so the cell keeps the same Bitmap. It clears
        /// the bitmap to the tree's back colour, draws the brush or symbol, then refreshes the
        /// whole tree. Series nodes are skipped, as their image is a resource icon.
        /// </summary>
        private void updateColumnAttributeBitmap(UltraTreeNode node, object newAttribute)
        {
            if (getTag(node).NodeType != TreeNodeType.ColumnNode)
                return;

            Bitmap theBitmap = (Bitmap)node.Cells[IMAGE_COLUMN_KEY].Value;
            Graphics g = Graphics.FromImage(theBitmap);
            g.SetClip(new Rectangle(0, 0, ATTRIBUTE_BITMAP_SIZE, ATTRIBUTE_BITMAP_SIZE));
            g.Clear(ultraTree1.Appearance.BackColor);

            if (newAttribute is RgBrush)
                ((RgBrush)newAttribute).DrawTo(g, PreviewBackground.ControlColor);
            else if (newAttribute is RgSymbol)
                ((RgSymbol)newAttribute).DrawTo(g, false, PreviewBackground.None, true);

            g.ResetClip();
            g.Dispose();

            ultraTree1.Refresh();
        }

        /// <summary>
        /// Shows or hides the image cell border used as a hover marker; any exception while setting
        /// it is discarded.
        /// </summary>
        private void highLightImageCell(UltraTreeNode node, bool highlight)
        {
            try
            {
                Color borderColor = highlight ? SystemColors.ActiveBorder : Color.Transparent;
                node.Cells[IMAGE_COLUMN_KEY].Appearance.BorderColor = borderColor;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Works out where a dragged node would land from the node under the mouse Y position, and
        /// redraws the drop arrow when that target changes.
        /// </summary>
        private void setDragDropDestination(UltraTreeNode draggedNode, Point mousePosition)
        {
            UltraTreeNode nodeAtMousePos = getNodeFromYPosition(mousePosition.Y);

            int oldDragInsertPosition = _dragInsertPosition;
            TreeNodesCollection oldDragInsertNodes = _dragInsertNodes;

            _dragInsertNodes = null;
            _dragInsertPosition = -1;

            // A series node can only move among the root nodes. Below the last node it goes to the
            // end. Over a series node it goes before it in the upper half and after it in the
            // lower half, and over a column node it goes after that column's series.
            if ((getTag(draggedNode).NodeType == TreeNodeType.DataSeriesNode))
            {
                if (nodeAtMousePos == null)
                {
                    nodeAtMousePos = getLastNodeInView();
                    if (nodeAtMousePos == null)
                    {
                        // An empty tree gives no target, so _dragInsertNodes stays null and the
                        // drop is rejected.
                        return;
                    }
                    _dragInsertPosition = ultraTree1.Nodes.Count;
                    _dragInsertNodes = ultraTree1.Nodes;
                }
                else
                {
                    if (getTag(nodeAtMousePos).NodeType == TreeNodeType.DataSeriesNode)
                    {
                        // Upper or lower half: a node with Top 40 and Height 20 splits at 50, so Y
                        // 45 gives its index and Y 55 its index + 1.
                        if (mousePosition.Y <= nodeAtMousePos.Bounds.Top + nodeAtMousePos.Bounds.Height / 2)
                            _dragInsertPosition = nodeAtMousePos.Index;
                        else
                            _dragInsertPosition = nodeAtMousePos.Index + 1;
                    }
                    else if (getTag(nodeAtMousePos).NodeType == TreeNodeType.ColumnNode)
                    {
                        UltraTreeNode parentNode = nodeAtMousePos.Parent;
                        _dragInsertPosition = parentNode.Index + 1;
                    }
                    _dragInsertNodes = ultraTree1.Nodes;
                }
            }
            else if ((getTag(draggedNode).NodeType == TreeNodeType.ColumnNode))
            {
                // A column node stays within its own series' children. Above the first child it
                // goes to 0, below the top of the last child to Count, and otherwise before or
                // after the node under the mouse by the same half rule.
                if (_displayMode == TreeDisplayMode.DataSeriesAndColumns)
                {
                    UltraTreeNode dropNodeParent = draggedNode.Parent;
                    if (nodeAtMousePos == null)
                    {
                        // No node under the mouse sets a position but leaves _dragInsertNodes
                        // null, so no drop is possible there.
                        _dragInsertPosition = dropNodeParent.Nodes.Count;
                    }
                    else
                    {
                        int inxFirst = 0;
                        int inxLast = dropNodeParent.Nodes.Count - 1;
                        if (mousePosition.Y < dropNodeParent.Nodes[inxFirst].Bounds.Top)
                            _dragInsertPosition = 0;
                        else if (mousePosition.Y > dropNodeParent.Nodes[inxLast].Bounds.Top)
                            _dragInsertPosition = dropNodeParent.Nodes.Count;
                        else if (mousePosition.Y <= nodeAtMousePos.Bounds.Top + nodeAtMousePos.Bounds.Height / 2)
                            _dragInsertPosition = nodeAtMousePos.Index;
                        else
                            _dragInsertPosition = nodeAtMousePos.Index + 1;
                        _dragInsertNodes = dropNodeParent.Nodes;
                    }
                }
                else if (_displayMode == TreeDisplayMode.OnlyColumns)
                {
                    // In a flat tree the columns are the root nodes and the same half rule
                    // applies; below the last node means the end.
                    if (nodeAtMousePos == null)
                    { 
                        _dragInsertPosition = ultraTree1.Nodes.Count; 
                    }
                    else if (mousePosition.Y <= nodeAtMousePos.Bounds.Top + nodeAtMousePos.Bounds.Height / 2)
                        _dragInsertPosition = nodeAtMousePos.Index;
                    else
                        _dragInsertPosition = nodeAtMousePos.Index + 1;
                    _dragInsertNodes = ultraTree1.Nodes;
                }
            }

            // The arrow is redrawn only when the target collection or the index changed, so
            // repeated DragOver calls with the same target leave it alone.
            bool redrawDropFeedback = false;
            if (_dragInsertNodes == null && oldDragInsertNodes != null)
                redrawDropFeedback = true;
            else if (_dragInsertNodes != null && oldDragInsertNodes == null)
                redrawDropFeedback = true;
            else if (_dragInsertNodes != null && !_dragInsertNodes.Equals(oldDragInsertNodes))
                redrawDropFeedback = true;

            if (!redrawDropFeedback && _dragInsertPosition != oldDragInsertPosition)
                redrawDropFeedback = true;

            if (redrawDropFeedback)
            {
                // Erase first, then draw: drawing the arrow at the new place also captures the
                // pixels behind it again.
                drawDropFeedback(true);
                drawDropFeedback(false);
            }
        }

        /// <summary>
        /// Draws the drop arrow straight onto the tree surface, or erases it by painting back the
        /// saved pixels. Drawing needs a target, and erasing needs a last position.
        /// </summary>
        private void drawDropFeedback(bool erase)
        { 
            if (!erase && (_dragInsertPosition == -1 || _dragInsertNodes == null))
                return;
            if (erase && _lastDropPositionY == -1)
                return;

            int yPos = -1;
            if (erase)
                yPos = _lastDropPositionY;
            else
            {
                // The arrow marks the top of the node at the insert index, or the bottom of the
                // last node when the index is Count.
                if (_dragInsertPosition <= _dragInsertNodes.Count - 1)
                    yPos = _dragInsertNodes[_dragInsertPosition].Bounds.Top;
                else
                    yPos = _dragInsertNodes[_dragInsertNodes.Count - 1].Bounds.Bottom;
            }

            Graphics gfx = ultraTree1.CreateGraphics();

            // The 16 by 16 arrow is centred vertically on yPos, with its left edge 10 pixels short
            // of the width of the tree's left image area.
            int x = ultraTree1.LeftImagesSize.Width - 10;
            int y = yPos - 8;
            int w = 16;
            int h = 16;
            Rectangle rect = new Rectangle(x, y, w, h);
            if (erase)
            {
                gfx.DrawImage(_bmpDragDropRestore, rect);
            }
            else
            {
                // Saves the pixels under the arrow before drawing it, so the next erase restores
                // them. An erase does not reset _lastDropPositionY; DragDrop and DragLeave reset
                // it.
                GeoMarketing.Shared.Tools.CaptureImage(gfx, rect, _bmpDragDropRestore);
                gfx.DrawImage(_imgDragDropArrow, rect);
                _lastDropPositionY = yPos;
            }
            gfx.Dispose();
        }

        /// <summary>
        /// Every node created here carries a NodeTagData tag; the cast fails for any other tag.
        /// </summary>
        private NodeTagData getTag(UltraTreeNode node)
        {
            return (NodeTagData)node.Tag;
        }

        /// <summary>
        /// Walks the visible nodes from the top node and returns the first whose vertical bounds
        /// contain yPos. The X position plays no part, and null means the point is below the last
        /// node.
        /// </summary>
        private UltraTreeNode getNodeFromYPosition(int yPos)
        {
            UltraTreeNode node = getFirstNodeInView();
            while (node != null)
            {
                if (node.Bounds.Top <= yPos)
                {
                    if (node.Bounds.Bottom >= yPos)
                    {
                        return node;
                    }
                }
                node = node.NextVisibleNode;
            }
            return null;
        }

        private UltraTreeNode getFirstNodeInView()
        {
            return ultraTree1.TopNode;
        }

        /// <summary>
        /// Follows NextVisibleNode from the top node to the end; null when the tree has no nodes.
        /// </summary>
        private UltraTreeNode getLastNodeInView()
        {
            UltraTreeNode node = getFirstNodeInView();
            while (node != null && node.NextVisibleNode != null)
            {
                node = node.NextVisibleNode;
            }
            return node;
        }

        /// <summary>
        /// Builds a popup menu on a toolbars manager of its own; the five tools are registered on
        /// the manager and then placed in the menu. The BeforeToolDropdown handler hides the remove
        /// and rename entries when they do not apply.
        /// </summary>
        private void createContextMenu()
        {
            _utManager = new UltraToolbarsManager(null);
            _utManager.Style = GuiConstants.ContextMenuStyle;
            _utManager.DockWithinContainer = new Control();

            ButtonTool btnManageColumns = new ButtonTool(CTX_KEY_MANAGE_COLUMNS);
            ButtonTool btnNewDataSeries = new ButtonTool(CTX_KEY_NEW_DATASERIES);
            ButtonTool btnRemoveDataSeries = new ButtonTool(CTX_KEY_REMOVE_DATASERIES);
            ButtonTool btnRenameDataSeries = new ButtonTool(CTX_KEY_RENAME_DATASERIES);
            ButtonTool btnSettings = new ButtonTool(CTX_KEY_SETTINGS);

            _ctxMenu = new PopupMenuTool("ContextMenu");
            ((ISupportInitialize)_utManager).BeginInit();
            _utManager.ShowFullMenusDelay = 500;
            _utManager.Tools.AddRange(new ToolBase[] { _ctxMenu, btnManageColumns, btnNewDataSeries, btnRemoveDataSeries, btnRenameDataSeries, btnSettings });
            _ctxMenu.Tools.AddRange(new ToolBase[] { btnManageColumns, btnNewDataSeries, btnRemoveDataSeries, btnRenameDataSeries, btnSettings });

            _ctxMenu.BeforeToolDropdown += new BeforeToolDropdownEventHandler(handle_ctxMenu_BeforeToolDropdown);

            btnManageColumns.SharedProps.Caption = GuiStrings.ChartControl_ManageColumns;
            btnManageColumns.ToolClick += new ToolClickEventHandler(handle_ctxManageColumns_ToolClick);

            btnNewDataSeries.SharedProps.Caption = GuiStrings.ChartControl_AddDataSeries;
            btnNewDataSeries.ToolClick += new ToolClickEventHandler(handle_ctxNewDataSeries_ToolClick);

            btnRemoveDataSeries.SharedProps.Caption = GuiStrings.ChartControl_RemoveDataSeries;
            btnRemoveDataSeries.ToolClick += new ToolClickEventHandler(handle_ctxRemoveDataSeries_ToolClick);

            btnRenameDataSeries.SharedProps.Caption = GuiStrings.ChartControl_RenameDataSeries;
            btnRenameDataSeries.ToolClick += new ToolClickEventHandler(handle_ctxRenameDataSeries_ToolClick);

            btnSettings.SharedProps.Caption = GuiStrings.ChartControl_Settings;
            btnSettings.ToolClick += new ToolClickEventHandler(handle_ctx_Settings_ToolClick);
            ((ISupportInitialize)_utManager).EndInit();
        }

        private void showContextMenu()
        {
            _ctxMenu.ShowPopup();
        }

        /// <summary>
        /// A right click selects the node under the mouse first, so the menu acts on it; over empty
        /// space the current selection stays.
        /// </summary>
        private void selectNodeAt(Point location)
        {
            UltraTreeNode node = ultraTree1.GetNodeFromPoint(location);
            if (node == null)
                return;
            node.Selected = true;
        }
      
        private ChartDataSeries getSelectedChartDataSeries()
        {
            int selectedInx = getSelectedChartDataSeriesIndex();
            if (selectedInx != -1)
                return _chartData.DataSeries[selectedInx];
            return null;
        }

        /// <summary>
        /// Maps the first selected node to a series index. A series node gives its own index, a
        /// column node its parent's index, or 0 in a flat tree; -1 when nothing is selected.
        /// </summary>
        private int getSelectedChartDataSeriesIndex()
        {
            if (ultraTree1.SelectedNodes.Count == 0)
                return -1;

            if (getTag(ultraTree1.SelectedNodes[0]).NodeType == TreeNodeType.DataSeriesNode)
            {
                return ultraTree1.SelectedNodes[0].Index;
            }
            else if (getTag(ultraTree1.SelectedNodes[0]).NodeType == TreeNodeType.ColumnNode)
            {
                if (_displayMode == TreeDisplayMode.DataSeriesAndColumns)
                {
                    return ultraTree1.SelectedNodes[0].Parent.Index;
                }
                else if (_displayMode == TreeDisplayMode.OnlyColumns)
                {
                    return 0;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same mapping as getSelectedChartDataSeriesIndex for any node, returning the series
        /// itself; null for a null node.
        /// </summary>
        private ChartDataSeries getChartDataSeriesOfNode(UltraTreeNode node)
        {
            if (node == null)
                return null;
            if (getTag(node).NodeType == TreeNodeType.DataSeriesNode)
            {
                return _chartData.DataSeries[node.Index];
            }
            else if (getTag(node).NodeType == TreeNodeType.ColumnNode)
            {
                if (_displayMode == TreeDisplayMode.DataSeriesAndColumns)
                {
                    return _chartData.DataSeries[node.Parent.Index];
                }
                else if (_displayMode == TreeDisplayMode.OnlyColumns)
                {
                    return _chartData.DataSeries[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the node collection that holds the columns of the selected series: the root
        /// nodes in a flat tree, otherwise the children of the selected series node or of the
        /// selected column's parent. Null when nothing is selected in the two-level tree.
        /// </summary>
        private TreeNodesCollection getActiveColumnNodes()
        {
            if (_displayMode == TreeDisplayMode.OnlyColumns)
                return ultraTree1.Nodes;
            if (ultraTree1.SelectedNodes.Count == 0)
                return null;

            if (getTag(ultraTree1.SelectedNodes[0]).NodeType == TreeNodeType.DataSeriesNode)
            {
                return ultraTree1.SelectedNodes[0].Nodes;
            }
            else if (getTag(ultraTree1.SelectedNodes[0]).NodeType == TreeNodeType.ColumnNode)
            {
                if (_displayMode == TreeDisplayMode.DataSeriesAndColumns)
                {
                    return ultraTree1.SelectedNodes[0].Parent.Nodes;
                }
                else if (_displayMode == TreeDisplayMode.OnlyColumns)
                {
                    return ultraTree1.Nodes;
                }
            }
            return null;
        }

        /// <summary>
        /// A column's index in ColumnKeys equals its node index among its siblings; -1 for a null
        /// node or a series node.
        /// </summary>
        private int getColumnIndexOfNode(UltraTreeNode node)
        {
            if (node == null || getTag(node).NodeType != TreeNodeType.ColumnNode)
                return -1;
            return node.Index;
        }

        /// <summary>
        /// Called after the tree has already moved a node from oldPos to newPos. It moves the
        /// matching series, or the matching column key, brush and symbol, the same way.
        /// </summary>
        private void nodePositionChanged(UltraTreeNode node, int oldPos, int newPos)
        {
            if (getTag(node).NodeType == TreeNodeType.DataSeriesNode)
            {
                ChartDataSeries currentDs = _chartData.DataSeries[oldPos];
                // Moving forward shifts the entries between oldPos + 1 and newPos one place back
                // and puts the moved entry at newPos: [A, B, C, D] moved from 0 to 2 gives [B, C,
                // A, D].
                if (oldPos < newPos)
                {
                    for (int i = 0; i <= newPos; i++)
                    {
                        if (i >= oldPos)
                        {
                            if (i < newPos)
                            {
                                _chartData.DataSeries[i] = _chartData.DataSeries[i + 1];
                            }
                            else if (i == newPos)
                            {
                                _chartData.DataSeries[i] = currentDs;
                            }
                        }
                    }
                }
                else if (oldPos > newPos)
                {
                    for (int i = _chartData.DataSeries.Length-1; i >= newPos; i--)
                    {
                        if (i <= oldPos)
                        {
                            if (i > newPos)
                            {
                                _chartData.DataSeries[i] = _chartData.DataSeries[i - 1];
                            }
                            else if (i == newPos)
                            {
                                _chartData.DataSeries[i] = currentDs;
                            }
                        }
                    }
                }
            }
            else if (getTag(node).NodeType == TreeNodeType.ColumnNode)
            {
                // Moves the column key and its brush and symbol together so the parallel arrays
                // keep the same index for the same column (a series carries both arrays).
                string[] colKeys = null;
                RgBrush[] brushes = null;
                RgSymbol[] symbols = null;
                ChartDataSeries dsRef = null;

                if (_displayMode == TreeDisplayMode.OnlyColumns)
                {
                    dsRef = _chartData.DataSeries[0];
                    colKeys = dsRef.ColumnKeys;
                    if (dsRef.HasBrushes)
                        brushes = dsRef.Brushes;
                    if (dsRef.HasSymbols)
                        symbols = dsRef.Symbols;
                }
                else if (_displayMode == TreeDisplayMode.DataSeriesAndColumns)
                {
                    dsRef = _chartData.DataSeries[node.Parent.Index];
                    colKeys = dsRef.ColumnKeys;
                    if (dsRef.HasBrushes)
                        brushes = dsRef.Brushes;
                    if (dsRef.HasSymbols)
                        symbols = dsRef.Symbols;
                }

                // The moved column's key, brush and symbol are saved first, because the shift
                // overwrites slot oldPos.
                string currentColKey = colKeys[oldPos];
                RgBrush currentBrush = dsRef.HasBrushes ? brushes[oldPos] : null;
                RgSymbol currentSymbol = dsRef.HasSymbols ? symbols[oldPos] : null;
               
                if (oldPos < newPos)
                {
                    for (int i = 0; i <= newPos; i++)
                    {
                        if (i >= oldPos)
                        {
                            if (i < newPos)
                            {
                                colKeys[i] = colKeys[i + 1];
                                if (dsRef.HasBrushes)
                                    brushes[i] = brushes[i + 1];
                                if (dsRef.HasSymbols)
                                    symbols[i] = symbols[i + 1];
                            }
                            else if (i == newPos)
                            {
                                colKeys[i] = currentColKey;
                                if (dsRef.HasBrushes)
                                    brushes[i] = currentBrush;
                                if (dsRef.HasSymbols)
                                    symbols[i] = currentSymbol;
                            }
                        }
                    }
                }
                else if (oldPos > newPos)
                {
                    for (int i = colKeys.Length - 1; i >= newPos; i--)
                    {
                        if (i <= oldPos)
                        {
                            if (i > newPos)
                            {
                                colKeys[i] = colKeys[i - 1];
                                if (dsRef.HasBrushes)
                                    brushes[i] = brushes[i - 1];
                                if (dsRef.HasSymbols)
                                    symbols[i] = symbols[i - 1];
                            }
                            else if (i == newPos)
                            {
                                colKeys[i] = currentColKey;
                                if (dsRef.HasBrushes)
                                    brushes[i] = currentBrush;
                                if (dsRef.HasSymbols)
                                    symbols[i] = currentSymbol;
                            }
                        }
                    }
                }
                // The colour box shows the brushes in their new order.
                cbColorCombinations.SelectedObject = dsRef.GetBrushes();
            }
        }

        /// <summary>
        /// After a drag, keeps the pie-style type of the global chart type on the first series
        /// only. If series i has it, series 0 takes it and series i gets the matching bar type, the
        /// same pairs setChartTypeForNewDataSeries uses. With a Pie chart and series [Bar3D, Pie],
        /// the result is [Pie, Bar3D].
        /// </summary>
        private void validatePiePosition()
        {
            if (_chartData.DataSeries.Length < 2)
                return;
            for (int i = 1; i < _chartData.DataSeries.Length; i++)
            {
                if (_chartData.GlobalType == GlobalChartType.Pie && _chartData.DataSeries[i].Type == ChartType.Pie)
                {
                    _chartData.DataSeries[0].Type = ChartType.Pie;
                    _chartData.DataSeries[i].Type = ChartType.Bar3D;
                }
                else if (_chartData.GlobalType == GlobalChartType.Hierarchical_Pies && _chartData.DataSeries[i].Type == ChartType.Hierarchical_Pies)
                {
                    _chartData.DataSeries[0].Type = ChartType.Hierarchical_Pies;
                    _chartData.DataSeries[i].Type = ChartType.Hierarchical_Bar;
                }
                else if (_chartData.GlobalType == GlobalChartType.Relative_Size_Pie && _chartData.DataSeries[i].Type == ChartType.Relative_Size_Pie)
                {
                    _chartData.DataSeries[0].Type = ChartType.Relative_Size_Pie;
                    _chartData.DataSeries[i].Type = ChartType.Polar_Size_Bar;
                }
                else if (_chartData.GlobalType == GlobalChartType.Time_Path_Chart && _chartData.DataSeries[i].Type == ChartType.Time_Path_Pie)
                {
                    _chartData.DataSeries[0].Type = ChartType.Time_Path_Pie;
                    _chartData.DataSeries[i].Type = ChartType.WindRose_Radar_3D;
                }
                else if (_chartData.GlobalType == GlobalChartType.Circular_Pie && _chartData.DataSeries[i].Type == ChartType.Circular_Pie)
                {
                    _chartData.DataSeries[0].Type = ChartType.Circular_Pie;
                    _chartData.DataSeries[i].Type = ChartType.Circular_Bar;
                }
                else if (_chartData.GlobalType == GlobalChartType.Growth_Speed_Chart && _chartData.DataSeries[i].Type == ChartType.Growth_Speed_Pie)
                {
                    _chartData.DataSeries[0].Type = ChartType.Growth_Speed_Pie;
                    _chartData.DataSeries[i].Type = ChartType.Growth_Speed_Bar;
                }
            }
        }

        /// <summary>
        /// Gives a series new column keys, with fresh default brushes for all of them. Symbols of
        /// columns kept by key are reused; new columns get a clone of the last old symbol, or a new
        /// symbol when there were no columns. Each symbol then takes its brush's fore colour.
        /// </summary>
        private void updateChartData_ColumnsChanged(int dataSeriesIndex, string[] newColumnKeys)
        {
            ChartDataSeries dataSeries = _chartData.DataSeries[dataSeriesIndex];

            RgBrush[] newBrushes = _chartData.GetDefaultColumnBrushes(GuiManager.RegioApplication, dataSeriesIndex, newColumnKeys);
            dataSeries.Brushes = newBrushes;

            // With old keys [a, b] and symbols [Sa, Sb], new keys [b, c] give [Sb, clone of Sb].
            RgSymbol baseSymbol = (dataSeries.ColumnKeys.Length == 0) ? new RgSymbol() : dataSeries.Symbols[dataSeries.Symbols.Length - 1];
            RgSymbol[] newSymbols = new RgSymbol[newColumnKeys.Length];
            for (int i = 0; i < newColumnKeys.Length; i++)
            {
                bool symbolFound = false;
                int oldInx = -1;
                for (int j = 0; j < dataSeries.ColumnKeys.Length; j++)
                {
                    if (newColumnKeys[i] == dataSeries.ColumnKeys[j])
                    {
                        symbolFound = true;
                        oldInx = j;
                        break;
                    }
                }

                if (symbolFound)
                    newSymbols[i] = dataSeries.Symbols[oldInx];
                else
                    newSymbols[i] = baseSymbol.DeepClone();

                newSymbols[i].UsesOriginalColor = false;
                newSymbols[i].Color = newBrushes[i].ForeColor;
            }

            dataSeries.Symbols = newSymbols;
            // ColumnKeys is replaced last because the symbol lookup above compares against the old
            // keys.
            dataSeries.ColumnKeys = newColumnKeys;
        }

        /// <summary>
        /// Rebuilds the column nodes of a series in the order of newColumnKeys, keeping nodes whose
        /// key stays and creating nodes for new keys. With nodes [a, b, c] and keys [c, d], c is
        /// kept and d is created. Then a and b are removed and their bitmaps disposed, leaving [c,
        /// d].
        /// </summary>
        private void updateTree_ColumnsChanged(int dataSeriesIndex, string[] newColumnKeys)
        {
            List<UltraTreeNode> keptNodes = new List<UltraTreeNode>();
            TreeNodesCollection nodes = (_displayMode == TreeDisplayMode.OnlyColumns) ?
                                        ultraTree1.Nodes : ultraTree1.Nodes[dataSeriesIndex].Nodes;

            for (int i = 0; i < newColumnKeys.Length; i++)
            {
                // Check if new column exists in current nodes:
                bool nodeFound = false;
                for (int j = 0; j < nodes.Count; j++)
                {
                    if (getTag(nodes[j]).ColumnKey == newColumnKeys[i])
                    {
                        keptNodes.Add(nodes[j]);
                        // Detaching the kept node means a key repeated in newColumnKeys does not
                        // find the same node again and gets a new one.
                        nodes.Remove(nodes[j]);
                        nodeFound = true;
                        break;
                    }
                }
                if (!nodeFound)
                {
                    UltraTreeNode newNode = new UltraTreeNode(createTreeNodeKey());
                    nodes.Add(newNode);
                    // A new key must exist in the source layer's columns. Its bitmap is drawn from
                    // the chart data, which setDataSeriesColumns has already updated.
                    newNode.Cells[TEXT_COLUMN_KEY].Value = _unloadedColumnsOfSourceLayer[newColumnKeys[i]].ToString();
                    newNode.Cells[IMAGE_COLUMN_KEY].Value = createColumnAttributeBitmap(dataSeriesIndex, i);
                    newNode.Tag = new NodeTagData(TreeNodeType.ColumnNode, newColumnKeys[i]);
                    keptNodes.Add(newNode);
                    // Added only while its cells are filled, then detached like a kept node so
                    // that the final order can be rebuilt.
                    nodes.Remove(newNode);
                }
            }

            // Bitmaps of the dropped nodes are collected before the nodes are removed and disposed
            // after, so no bitmap is disposed while its node is still in the tree.
            List<Bitmap> removedBitmaps = new List<Bitmap>();
            for (int i = 0; i < nodes.Count; i++)
            {
                Bitmap bmp = (Bitmap)nodes[i].Cells[IMAGE_COLUMN_KEY].Value;
                removedBitmaps.Add(bmp);
            }

            while (nodes.Count > 0)
                nodes.RemoveAt(0);
            for (int i = 0; i < removedBitmaps.Count; i++)
                removedBitmaps[i].Dispose();
            // Re-adding in list order gives the tree the same order as newColumnKeys, so node
            // index again equals column index.
            for (int i = 0; i < keptNodes.Count; i++)
                nodes.Add(keptNodes[i]);

            updateColumnAttributeBitmaps(nodes, _chartData.DataSeries[dataSeriesIndex]);

            // Reselecting raises AfterSelect, so the colour box and buttons follow the changed
            // series.
            if (_displayMode == TreeDisplayMode.OnlyColumns)
            {
                if (ultraTree1.Nodes.Count > 0)
                    ultraTree1.Nodes[0].Selected = true;
            }
            else
            {
                if (dataSeriesIndex >= 0 && dataSeriesIndex < ultraTree1.Nodes.Count)
                    ultraTree1.Nodes[dataSeriesIndex].Selected = true;
            }
        }

        /// <summary>
        /// Applies the colour box's brushes to the selected series, one per column in order; a flat
        /// tree always uses DataSeries[0]. A series with brushes gets deep copies of them, and each
        /// symbol gets the ActiveColor. A series with only symbols gets their Color set. Brushes
        /// beyond the series' arrays are ignored.
        /// </summary>
        private void selectedColorCombinationChanged()
        {
            ChartDataSeries dataSeries = null;
            if (_displayMode == TreeDisplayMode.DataSeriesAndColumns)
            {
                if (ultraTree1.SelectedNodes.Count == 0)
                    return;
                dataSeries = getChartDataSeriesOfNode(ultraTree1.SelectedNodes[0]);
            }
            else if (_displayMode == TreeDisplayMode.OnlyColumns)
                dataSeries = _chartData.DataSeries[0];

            RgBrush[] newBrushes = cbColorCombinations.GetSelectedBrushes();
            if (dataSeries == null)
                return; 

            for (int i = 0; i < newBrushes.Length; i++)
            {
                if (dataSeries.HasBrushes && i < dataSeries.Brushes.Length)
                {
                    dataSeries.Brushes[i] = newBrushes[i].DeepClone();
                    if (dataSeries.Symbols != null && i >= 0 && i < dataSeries.Symbols.Length)
                        dataSeries.Symbols[i].ActiveColor = newBrushes[i].ForeColor;
                }
                else if (dataSeries.HasSymbols && i < dataSeries.Symbols.Length)
                {
                    RgSymbol symbol = dataSeries.Symbols[i];
                    symbol.UsesOriginalColor = false;
                    symbol.Color = newBrushes[i].ForeColor;
                }
            }

            TreeNodesCollection activeColumnNodes = getActiveColumnNodes();
            if (activeColumnNodes == null)
                return;
            updateColumnAttributeBitmaps(activeColumnNodes, dataSeries);
            
            ultraTree1.Refresh();

            chartDataChanged();
        }

        /// <summary>
        /// True for the nine global chart types listed, false for any other.
        /// </summary>
        private bool canAddDataSeries()
        {
            switch (_chartData.GlobalType)
            {
                case GlobalChartType.Pie:
                    return true;
                case GlobalChartType.Hierarchical_Pies:
                    return true;
                case GlobalChartType.Relative_Size_Pie:
                    return true;
                case GlobalChartType.Time_Path_Chart:
                    return true;
                case GlobalChartType.Circular_Pie:
                    return true;
                case GlobalChartType.Growth_Speed_Chart:
                    return true;
                case GlobalChartType.Bar:
                    return true;
                case GlobalChartType.Bar3D:
                    return true;
                case GlobalChartType.Hierarchical_Bar_3D:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Removal needs more than one series, a selection, and a count above the minimum for the
        /// global chart type. With a minimum of 2 and two series it is refused.
        /// </summary>
        private bool canRemoveDataSeries()
        {
            if (_chartData.DataSeries.Length == 1)
                return false;
            int selectedInx = getSelectedChartDataSeriesIndex();
            if (selectedInx == -1)
                return false;

            if (_chartData.DataSeries.Length <= ChartPresentationDescription15.GetMinDataSeriesCount(_chartData.GlobalType))
                return false;

            return true;
        }

        /// <summary>
        /// Only a single selected series node can be renamed.
        /// </summary>
        private bool canRenameDataSeries()
        {
            if (ultraTree1.SelectedNodes.Count != 1)
                return false;
            return isDataSeriesNode(ultraTree1.SelectedNodes[0]);
        }

        /// <summary>
        /// Gives a new series the type paired with the global chart type. Bar gives Area, and types
        /// not listed copy the type of the first series.
        /// </summary>
        private void setChartTypeForNewDataSeries(int inxNew)
        {
            switch (_chartData.GlobalType)
            {
                case GlobalChartType.Pie:
                    _chartData.DataSeries[inxNew].Type = ChartType.Bar3D;
                    break;
                case GlobalChartType.Hierarchical_Pies:
                    _chartData.DataSeries[inxNew].Type = ChartType.Hierarchical_Bar;
                    break;
                case GlobalChartType.Relative_Size_Pie:
                    _chartData.DataSeries[inxNew].Type = ChartType.Polar_Size_Bar;
                    break;
                case GlobalChartType.Time_Path_Chart:
                    _chartData.DataSeries[inxNew].Type = ChartType.WindRose_Radar_3D;
                    break;
                case GlobalChartType.Circular_Pie:
                    _chartData.DataSeries[inxNew].Type = ChartType.Circular_Bar;
                    break;
                case GlobalChartType.Growth_Speed_Chart:
                    _chartData.DataSeries[inxNew].Type = ChartType.Growth_Speed_Bar;
                    break;
                case GlobalChartType.Bar:
                    _chartData.DataSeries[inxNew].Type = ChartType.Area;
                    break;
                default:
                    _chartData.DataSeries[inxNew].Type = _chartData.DataSeries[0].Type;
                    break;
            }
        }
 
        /// <summary>
        /// Loads the colour box from the selected series, or shows three colours and the first
        /// entry when no series is selected.
        /// </summary>
        private void updateColorCombinations()
        {
            int inxDs = getSelectedChartDataSeriesIndex();
            if (inxDs >= 0 && inxDs < _chartData.DataSeries.Length)
            {
                RgBrush[] brushes = _chartData.DataSeries[inxDs].GetBrushes();
                updateColorCombinations(brushes.Length, brushes);
            }
            else
            {
                cbColorCombinations.DisplayColorCount = 3;
                cbColorCombinations.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Always shows at least one colour. With count 0 the box shows one colour and the default
        /// red brush; otherwise it shows count colours and the given brushes.
        /// </summary>
        private void updateColorCombinations(int count, RgBrush[] brushes)
        {
            cbColorCombinations.DisplayColorCount = (int)Math.Max((double)count, 1);
            cbColorCombinations.SelectedObject = (count > 0) ? brushes : _defColorCombinationsBrushs;
        }

        /// <summary>
        /// Adding stays enabled in every case; removing depends on canRemoveDataSeries.
        /// </summary>
        private void updateEnabledStateOfButtons()
        {
            if (ultraTree1.SelectedNodes.Count == 0)
            {
                btnAddSataSeries.Enabled = true;
                btnRemoveDataSeries.Enabled = false;
            }
            else
            {
                btnAddSataSeries.Enabled = true;
                btnRemoveDataSeries.Enabled = canRemoveDataSeries();
            }
        }

        /// <summary>
        /// Opens the column dialog for the selected series, or for series 0 when the tree is empty,
        /// and applies the chosen keys. Without a selection in a non-empty tree nothing happens.
        /// </summary>
        private void manageColumns()
        {
            string[] currentColKeys = null;
            ChartDataSeries dataSeries = null;
            int inxDataSeries = -1;

            if (ultraTree1.Nodes.Count > 0)
            {
                if (ultraTree1.SelectedNodes.Count == 0)
                    return;

                UltraTreeNode selectedNode = ultraTree1.SelectedNodes[0];
                if (getTag(selectedNode).NodeType == TreeNodeType.DataSeriesNode)
                {
                    dataSeries = _chartData.DataSeries[selectedNode.Index];
                    inxDataSeries = selectedNode.Index;
                }
                else if (getTag(selectedNode).NodeType == TreeNodeType.ColumnNode)
                {
                    if (_displayMode == TreeDisplayMode.OnlyColumns)
                    {
                        dataSeries = _chartData.DataSeries[0];
                        inxDataSeries = 0;
                    }
                    else if (_displayMode == TreeDisplayMode.DataSeriesAndColumns)
                    {
                        dataSeries = _chartData.DataSeries[selectedNode.Parent.Index];
                        inxDataSeries = selectedNode.Parent.Index;
                    }
                }
            }
            else
            {
                dataSeries = _chartData.DataSeries[0];
                inxDataSeries = 0;
            }
            currentColKeys = dataSeries.ColumnKeys;

            // Only integer and floating-point columns of the layer are offered.
            List<UnloadedColumn> numericColumns = new List<UnloadedColumn>();
            for (int i = 0; i < _unloadedColumnsOfSourceLayer.Count; i++)
            {
                if (_unloadedColumnsOfSourceLayer[i].Type == LayerColumnType.Integer || _unloadedColumnsOfSourceLayer[i].Type == LayerColumnType.FloatingPoint)
                    numericColumns.Add(_unloadedColumnsOfSourceLayer[i]);
            }

            frmChooseChartColumns dlg = new frmChooseChartColumns();
            dlg.SortLayer = _sourceLayer;
            dlg.StartPosition = FormStartPosition.Manual;
            // The first opening places the dialog with GuiTools.GetDialogLocation. Later openings
            // reuse the last position, and the last size once one is known.
            if ((_locationOfManageColumnsDialog.X == -1) && (_locationOfManageColumnsDialog.Y == -1))
                dlg.Location = GuiTools.GetDialogLocation(this, dlg.Size);
	        else 
                dlg.Location = _locationOfManageColumnsDialog;
	        if ((_sizeOfManageColumnsDialog.Width != 0) && (_sizeOfManageColumnsDialog.Height != 0))
		        dlg.Size = _sizeOfManageColumnsDialog;

            dlg.AvailableColumns = numericColumns.ToArray();
            dlg.ChartColumnKeys = currentColKeys;

            // The modal dialog is bracketed by the GUI manager calls before and after it.
            GuiManager.Instance.BeforeShowModalDialog();
            DialogResult dlgRes = dlg.ShowDialog(GuiManager.Instance.MainForm);
            GuiManager.Instance.AfterShowModalDialog();

            // Cancel keeps the columns but still remembers where the dialog was and how large it
            // was.
            if (dlgRes == DialogResult.Cancel)
            {
                _locationOfManageColumnsDialog = dlg.Location;
                _sizeOfManageColumnsDialog = dlg.Size;
                return;
            }

            // Sets the chart data and the tree, then raises DataChanged.
            setDataSeriesColumns(inxDataSeries, dlg.ChartColumnKeys);

            _locationOfManageColumnsDialog = dlg.Location;
            _sizeOfManageColumnsDialog = dlg.Size;

            chartDataChanged();
        }

        /// <summary>
        /// Removes a series by index, or the selected series when dataSeriesIndex is -1. Does
        /// nothing when dataSeriesIndex is -1 and nothing is selected, or only one root node is left.
        /// </summary>
        private void removeDataSeries(int dataSeriesIndex)
        {
            if (dataSeriesIndex == -1 && ultraTree1.SelectedNodes.Count == 0)
                return;
            if (ultraTree1.Nodes.Count == 1)
                return;

            int inxSelectedDS = (dataSeriesIndex == -1) ? getSelectedChartDataSeriesIndex() : dataSeriesIndex;
            if (inxSelectedDS == -1)
                return;

            UltraTreeNode nodeSelectedDs = ultraTree1.Nodes[inxSelectedDS];

            if (_removeDataSeriesEventEnabled && BeforeRemoveDataSeries != null)
                BeforeRemoveDataSeries(inxSelectedDS);

            // The removed node's image is disposed once the node is out of the tree.
            Bitmap removedBitmap = (Bitmap)nodeSelectedDs.Cells[IMAGE_COLUMN_KEY].Value;
            ultraTree1.Nodes.Remove(nodeSelectedDs);
            removedBitmap.Dispose();

            // When one series node is left, the tree goes flat: its column nodes become root
            // nodes, and the series node is removed and its image disposed. With two series,
            // removing series 0 leaves series 1's three columns as three root nodes.
            if (ultraTree1.Nodes.Count == 1)
            {
                while (ultraTree1.Nodes[0].Nodes.Count > 0)
                {
                    UltraTreeNode tn = ultraTree1.Nodes[0].Nodes[0];
                    ultraTree1.Nodes[0].Nodes.RemoveAt(0);
                    ultraTree1.Nodes.Add(tn);
                }
                removedBitmap = (Bitmap)ultraTree1.Nodes[0].Cells[IMAGE_COLUMN_KEY].Value;
                ultraTree1.Nodes.RemoveAt(0);
                removedBitmap.Dispose();
                _displayMode = TreeDisplayMode.OnlyColumns;
            }

            // Copies the array without the removed series: [A, B, C] minus index 1 gives [A, C].
            ChartDataSeries[] newDataSeries = new ChartDataSeries[_chartData.DataSeries.Length - 1];
            for (int i = 0; i < newDataSeries.Length; i++)
            {
                if (i < inxSelectedDS)
                    newDataSeries[i] = _chartData.DataSeries[i];
                else
                    newDataSeries[i] = _chartData.DataSeries[i + 1];
            }
            _chartData.DataSeries = newDataSeries;

            // Selecting a node raises AfterSelect, which updates the colour box. A single series
            // with no columns has no node to select, so the box is updated directly.
            if (_chartData.DataSeries.Length == 1)
            {
                if (_chartData.DataSeries[0].ColumnKeys.Length != 0)
                    ultraTree1.Nodes[0].Selected = true;
                else
                    updateColorCombinations();
            }
            else if (_chartData.DataSeries.Length > 1)
            {
                ultraTree1.Nodes[0].Selected = true;
            }
            
            if (_removeDataSeriesEventEnabled && AfterRemoveDataSeries != null)
                AfterRemoveDataSeries(this, null);

            chartDataChanged();
        }

        /// <summary>
        /// Shows the series settings dialog through the chart type selector control, with the types
        /// allowed for this series. OK sets the type and the common area brush and redraws every
        /// column bitmap.
        /// </summary>
        private void showSettingsDialog(int dataSeriesIndex)
        {
            ChartDataSeries dataSeries = _chartData.DataSeries[dataSeriesIndex];
            ChartType[] availableTypes = _chartData.GetAvailableTypes(dataSeriesIndex);

            DsParamsResult dialogResult = _chartTypeSelectorControl.ShowDataSeriesParamsDialog(_chartData.GlobalType, availableTypes, dataSeries.Type, dataSeries.CommonAreaBrush);
            if (dialogResult.DialogResult == DialogResult.OK)
            {
                dataSeries.Type = dialogResult.ChartType;
                dataSeries.CommonAreaBrush = dialogResult.LineAreaColor;
                updateColumnAttributeBitmaps();
                chartDataChanged();
            }
        }

        /// <summary>
        /// Enables editing on the selected series' text cell and starts the edit; the exit-edit
        /// handler stores the text and resets AllowEdit.
        /// </summary>
        private void setSelectedDataSeriesNodeInEditMode()
        {
            int dsInx = getSelectedChartDataSeriesIndex();
            if (dsInx == -1)
                return;
            UltraTreeNode node = ultraTree1.Nodes[dsInx];
            UltraTreeNodeColumn col = node.DataColumnSetResolved.Columns[TEXT_COLUMN_KEY];
            node.Cells[TEXT_COLUMN_KEY].AllowEdit = DefaultableBoolean.True;
            node.ActivateCell(col);
            node.BeginCellEdit(col);
        }

        private bool isDataSeriesNode(UltraTreeNode node)
        {
            return ((NodeTagData)node.Tag).NodeType == TreeNodeType.DataSeriesNode;
        }

        private bool isColumnNode(UltraTreeNode node)
        {
            return ((NodeTagData)node.Tag).NodeType == TreeNodeType.ColumnNode;
        }

        #endregion

        #region EventHandler ...
        /// <summary>
        /// Lays out the children. The tree takes the full width and the height left after the
        /// colour box, a button and 12 pixels, and the colour box sits 4 pixels below the tree.
        /// With client height 300, box height 21 and button height 23, the tree is 244 high; with
        /// the tree at Top 0, the box starts at 248.
        /// </summary>
        private void handle_DataSeriesDefinerControl_SizeChanged(object sender, EventArgs e)
        {
            ultraTree1.Size = new Size(ClientSize.Width, ClientSize.Height - cbColorCombinations.Height - btnManageColumns.Height - 12);
            cbColorCombinations.Location = new Point(cbColorCombinations.Left, ultraTree1.Bottom + 4);
            cbColorCombinations.Size = new Size(ClientSize.Width, cbColorCombinations.Height);
        }

        private void handle_ultraTree1_SizeChanged(object sender, EventArgs e)
        {
            resizeTextColumns();
        }

        /// <summary>
        /// Expanding shows child cells whose text width still has to be set.
        /// </summary>
        private void handle_ultraTree1_AfterExpand(object sender, NodeEventArgs e)
        {
            resizeTextColumns();
        }

        /// <summary>
        /// Every selection change reloads the colour box and resets the buttons.
        /// </summary>
        private void handle_ultraTree1_AfterSelect(object sender, SelectEventArgs e)
        {
            updateColorCombinations();
            updateEnabledStateOfButtons();
        }

        /// <summary>
        /// The first paint is the earliest point at which cell UI elements exist for
        /// resizeTextColumns to measure.
        /// </summary>
        private void handle_ultraTree1_Paint(object sender, PaintEventArgs e)
        {
            if (!_cellUIElementCreated)
            {
                resizeTextColumns();
                _cellUIElementCreated = true;
            }
        }

        /// <summary>
        /// Stores the edited text as the series name, raises DataChanged and resets the AllowEdit
        /// set by setSelectedDataSeriesNodeInEditMode; edits of column nodes are ignored.
        /// </summary>
        private void handle_ultraTree1_AfterCellExitEditMode(object sender, AfterCellExitEditModeEventArgs e)
        {
            if (((NodeTagData)e.Node.Tag).NodeType != TreeNodeType.DataSeriesNode)
                return;
            int inx = e.Node.Index;
            _chartData.DataSeries[inx].Name = (string)e.Node.Cells[TEXT_COLUMN_KEY].Value;
            chartDataChanged();
            ultraTree1.Nodes[inx].Cells[TEXT_COLUMN_KEY].AllowEdit = DefaultableBoolean.Default;
        }

        /// <summary>
        /// Double-clicking a column node opens the column dialog.
        /// </summary>
        private void handle_ultraTree1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            UltraTreeNode node = ultraTree1.GetNodeFromPoint(e.Location);
            if (node != null && ((NodeTagData)node.Tag).NodeType == TreeNodeType.ColumnNode)
                manageColumns();
        }

        /// <summary>
        /// Keys apply only with one selected series node. Enter ends an edit and keeps the text,
        /// Escape ends it and discards the text, and F2 starts one; in each case the key is marked
        /// handled.
        /// </summary>
        private void handle_ultraTree1_KeyDown(object sender, KeyEventArgs e)
        {
            if (ultraTree1.SelectedNodes.Count != 1)
                return;
            if (!isDataSeriesNode(ultraTree1.SelectedNodes[0]))
                return;
            bool cellAlreadyInEditMode = ultraTree1.SelectedNodes[0].Cells[TEXT_COLUMN_KEY].IsInEditMode;

            if (e.KeyCode == Keys.Return && cellAlreadyInEditMode)
            {
                ultraTree1.SelectedNodes[0].Cells[TEXT_COLUMN_KEY].EndEdit(false);
                ultraTree1.SelectedNodes[0].Cells[TEXT_COLUMN_KEY].Activate();
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Escape && cellAlreadyInEditMode)
            {
                ultraTree1.SelectedNodes[0].Cells[TEXT_COLUMN_KEY].EndEdit(true);
                ultraTree1.SelectedNodes[0].Cells[TEXT_COLUMN_KEY].Activate();
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.F2 && !cellAlreadyInEditMode)
            {
                setSelectedDataSeriesNodeInEditMode();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Acts only with no button pressed. It tracks whether the pointer is inside a node's image
        /// cell, and if so highlights that cell and shows a hand cursor. Leaving the cell removes
        /// the highlight of the node last marked.
        /// </summary>
        private void handle_ultraTree1_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.None)
                return;
            UltraTreeNode node = ultraTree1.GetNodeFromPoint(e.Location);
            if (node == null)
            {
                if (_nodeWithCurorAtImageColumn != null)
                    highLightImageCell(_nodeWithCurorAtImageColumn, false);
                _nodeWithCurorAtImageColumn = null;
                return;
            }
            UltraTreeNodeCellUIElement cellUI = null;
            if (node.Cells.Exists(IMAGE_COLUMN_KEY))
                cellUI = node.Cells[IMAGE_COLUMN_KEY].UIElement;
            if (cellUI == null)
            {
                if (_nodeWithCurorAtImageColumn != null)
                    highLightImageCell(_nodeWithCurorAtImageColumn, false);
                _nodeWithCurorAtImageColumn = null;
                this.Cursor = Cursors.Default;
                return;
            }

            // Inclusive test of the pointer position against the image cell's clip rectangle.
            if (e.Location.X >= cellUI.ClipRect.Left)
            {
                if (e.Location.X <= cellUI.ClipRect.Right)
                {
                    if (e.Location.Y >= cellUI.ClipRect.Top)
                    {
                        if (e.Location.Y <= cellUI.ClipRect.Bottom)
                        {
                            if (_nodeWithCurorAtImageColumn != null && !_nodeWithCurorAtImageColumn.Equals(node))
                                highLightImageCell(_nodeWithCurorAtImageColumn, false);
                            highLightImageCell(node, true);
                            _nodeWithCurorAtImageColumn = node;
                            this.Cursor = Cursors.Hand;
                            return;
                        }
                    }
                }
            }
            if (_nodeWithCurorAtImageColumn != null)
                highLightImageCell(_nodeWithCurorAtImageColumn, false);
            _nodeWithCurorAtImageColumn = null;
            this.Cursor = Cursors.Default;
            return;
        }

        /// <summary>
        /// A right click selects the node under the mouse and opens the menu. Any other press acts
        /// only when the pointer is over an image cell. A series node then opens the settings
        /// dialog; a column node opens the brush picker, or the symbol picker for a series without
        /// brushes.
        /// </summary>
        private void handle_ultraTree1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                selectNodeAt(e.Location);
                showContextMenu();
                return;
            }

            if (_nodeWithCurorAtImageColumn == null)
                return;

            if (getTag(_nodeWithCurorAtImageColumn).NodeType == TreeNodeType.DataSeriesNode)
            {
                int inx = _nodeWithCurorAtImageColumn.Index;
                showSettingsDialog(inx);
            }
            else if (getTag(_nodeWithCurorAtImageColumn).NodeType == TreeNodeType.ColumnNode)
            {
                ChartDataSeries dataSeries = getChartDataSeriesOfNode(_nodeWithCurorAtImageColumn);
                int columnInx = getColumnIndexOfNode(_nodeWithCurorAtImageColumn);
                if (dataSeries == null || columnInx == -1)
                        return;
                if (dataSeries.HasBrushes)
                {
                    RgBrush newBrush = Dialogs.PickBrush(ParentForm, this, dataSeries.Brushes[columnInx]);
                    if (newBrush != null)
                    {
                        // For bubble types the symbol of the same column also takes the new fore
                        // colour.
                        if (dataSeries.Type == ChartType.Bubble || dataSeries.Type == ChartType.Bubble3D)
                        {
                            if (dataSeries.Symbols != null && columnInx >= 0 && columnInx < dataSeries.Symbols.Length)
                                dataSeries.Symbols[columnInx].ActiveColor = newBrush.ForeColor;
                        }
                        // The picked brush replaces the old one and the node's bitmap is redrawn
                        // in place; the colour box is reloaded so it shows the changed brush.
                        dataSeries.Brushes[columnInx] = newBrush;
                        updateColumnAttributeBitmap(_nodeWithCurorAtImageColumn, newBrush);
                        cbColorCombinations.SelectedObject = dataSeries.GetBrushes();

                        chartDataChanged();
                    }
                }
                else if (dataSeries.HasSymbols)
                {
                    RgSymbol newSymbol = Dialogs.PickSymbol(ParentForm, this, dataSeries.Symbols[columnInx], false);
                    if (newSymbol != null)
                    {
                        dataSeries.Symbols[columnInx] = newSymbol;
                        updateColumnAttributeBitmap(_nodeWithCurorAtImageColumn, newSymbol);
                        cbColorCombinations.SelectedObject = dataSeries.GetBrushes();

                        chartDataChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Starts a move drag only when exactly one node is selected, with the node itself as the
        /// drag data.
        /// </summary>
        private void handle_ultraTree1_SelectionDragStart(object sender, EventArgs e)
        {
            if (ultraTree1.SelectedNodes.Count != 1)
                return;
            ultraTree1.DoDragDrop(ultraTree1.SelectedNodes[0], DragDropEffects.Move);
        }

        /// <summary>
        /// Accepts only a tree node with a NodeTagData tag. The screen position in the event is
        /// turned into tree coordinates before the target is worked out.
        /// </summary>
        private void handle_ultraTree1_DragOver(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(UltraTreeNode)))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            UltraTreeNode dropNode = (UltraTreeNode)e.Data.GetData(typeof(UltraTreeNode));
            if (dropNode.Tag == null || !(dropNode.Tag is NodeTagData))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            e.Effect = DragDropEffects.Move;

            Point pos = ultraTree1.PointToClient(new Point(e.X, e.Y));
            setDragDropDestination(dropNode, pos);
        }
        /// <summary>
        /// Erases the arrow, then moves the node to the target worked out during DragOver and
        /// brings the chart data into the same order.
        /// </summary>
        private void handle_ultraTree1_DragDrop(object sender, DragEventArgs e)
        {
            drawDropFeedback(true);
            _lastDropPositionY = -1;
            if (_dragInsertNodes == null || _dragInsertPosition == -1)
                return;
            if (!e.Data.GetDataPresent(typeof(UltraTreeNode)))
                return;
            UltraTreeNode dropNode = (UltraTreeNode)e.Data.GetData(typeof(UltraTreeNode));
            if (dropNode.Tag == null || !(dropNode.Tag is NodeTagData))
                return; 
            // Inserting just before or just after itself leaves the node where it is: a node at 2
            // with a target of 2 or 3 does not move.
            if (dropNode.Index == _dragInsertPosition || dropNode.Index == _dragInsertPosition - 1)
                return;

            int oldPos = dropNode.Index;
            int newPos = -1;

            _dragInsertNodes.Remove(dropNode);

            // The target index counts the node while it is still in place, so a target after it is
            // one less once the node is removed: moving from 1 to target 4 gives newPos 3.
            if (_dragInsertPosition < oldPos)
                newPos = _dragInsertPosition;
            else if (_dragInsertPosition > oldPos)
                newPos = _dragInsertPosition - 1;

            _dragInsertNodes.Insert(newPos, dropNode);
            dropNode.Selected = true;

            ultraTree1.Refresh();

            // The tree has already been reordered; the chart data is now brought into the same
            // order, and the colour box, filled when the node was selected, shows its colours.
            nodePositionChanged(dropNode, oldPos, newPos);
            updateColorCombinations();

            // A dragged series can carry the pie-style type away from the first position;
            // validatePiePosition moves it back to series 0.
            validatePiePosition();
            chartDataChanged();
        }
        private void handle_ultraTree1_DragLeave(object sender, EventArgs e)
        {
            // Erases the arrow and resets _lastDropPositionY when the drag leaves the tree.
            drawDropFeedback(true);
            _lastDropPositionY = -1;
        }

        /// <summary>
        /// Shows the remove and rename entries only when they apply to the current selection.
        /// </summary>
        private void handle_ctxMenu_BeforeToolDropdown(object sender, BeforeToolDropdownEventArgs e)
        {
            if (canRemoveDataSeries())
                _ctxMenu.Tools[CTX_KEY_REMOVE_DATASERIES].SharedProps.Visible = true;
            else
                _ctxMenu.Tools[CTX_KEY_REMOVE_DATASERIES].SharedProps.Visible = false;
            if (canRenameDataSeries())
                _ctxMenu.Tools[CTX_KEY_RENAME_DATASERIES].SharedProps.Visible = true;
            else
                _ctxMenu.Tools[CTX_KEY_RENAME_DATASERIES].SharedProps.Visible = false;
        }

        private void handle_ctxManageColumns_ToolClick(object sender, ToolClickEventArgs e)
        {
            manageColumns();
        }

        private void handle_ctxNewDataSeries_ToolClick(object sender, ToolClickEventArgs e)
        {
            // The menu entry and the add button both insert the new series after the selected one.
            AddDataSeries(true);
        }

        private void handle_ctxRemoveDataSeries_ToolClick(object sender, ToolClickEventArgs e)
        {
            // -1 makes removeDataSeries remove the selected series.
            removeDataSeries(-1);
        }

        private void handle_ctxRenameDataSeries_ToolClick(object sender, ToolClickEventArgs e)
        {
            setSelectedDataSeriesNodeInEditMode();
        }

        private void handle_ctx_Settings_ToolClick(object sender, ToolClickEventArgs e)
        {
            // Does nothing unless the selection maps to an existing series.
            int selectedInx = getSelectedChartDataSeriesIndex();
            if (selectedInx < 0 || selectedInx >= _chartData.DataSeries.Length)
                return;
            showSettingsDialog(selectedInx);
        }

        private void handle_btnManageColumns_Click(object sender, EventArgs e)
        {
            manageColumns();
        }

        private void handle_btnAddSataSeries_Click(object sender, EventArgs e)
        {
            AddDataSeries(true);
        }

        private void handle_btnRemoveDataSeries_Click(object sender, EventArgs e)
        {
            removeDataSeries(-1);
        }

        /// <summary>
        /// Choosing a combination, reverting colours and changing transparency in the colour box
        /// all apply its brushes to the selected series.
        /// </summary>
        private void handle_cbColorCombinations_SelectionChangeCommitted(object sender, EventArgs e)
        {
            selectedColorCombinationChanged();
        }

        private void handle_cbColorCombinations_SelectedColorsReverted(object sender, EventArgs e)
        {
            selectedColorCombinationChanged();
        }

        private void handle_cbColorCombinations_TransparencyChanged(object sender, EventArgs e)
        {
            selectedColorCombinationChanged();
        }
        #endregion  // event handler

        #region Component Designer generated code

        /// <summary>
        /// Child controls and the tooltip container, created in InitializeComponent.
        /// </summary>
        private IContainer components = null;
        private UltraTree ultraTree1;
        private ColorCombinationComboBox cbColorCombinations;
        private ToolTip toolTip1;
        private Button btnRemoveDataSeries;
        private Button btnAddSataSeries;
        private Button btnManageColumns;

        /// <summary>
        /// Positions, sizes and texts of the child controls come from the control's resources
        /// through ApplyResources.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DataSeriesDefinerControl));
            this.ultraTree1 = new UltraTree();
            this.cbColorCombinations = new ColorCombinationComboBox();
            this.toolTip1 = new ToolTip(this.components);
            this.btnRemoveDataSeries = new Button();
            this.btnAddSataSeries = new Button();
            this.btnManageColumns = new Button();
            ((ISupportInitialize)(this.ultraTree1)).BeginInit();
            this.SuspendLayout();
            // 
            // ultraTree1
            // 
            this.ultraTree1.DrawsFocusRect = DefaultableBoolean.False;
            this.ultraTree1.HideSelection = false;
            resources.ApplyResources(this.ultraTree1, "ultraTree1");
            this.ultraTree1.Name = "ultraTree1";
            // 
            // cbColorCombinations
            // 
            this.cbColorCombinations.AddToPaletteEntryAvailable = true;
            this.cbColorCombinations.DisplayColorCount = 0;
            this.cbColorCombinations.DisplayMode = ColorCombinationComboBox.ListMode.All;
            this.cbColorCombinations.DrawMode = DrawMode.OwnerDrawVariable;
            this.cbColorCombinations.FormattingEnabled = true;
            resources.ApplyResources(this.cbColorCombinations, "cbColorCombinations");
            this.cbColorCombinations.Name = "cbColorCombinations";
            this.cbColorCombinations.SelectedItem = null;
            this.cbColorCombinations.SelectedObject = null;
            // 
            // btnRemoveDataSeries
            // 
            this.btnRemoveDataSeries.Cursor = Cursors.Hand;
            resources.ApplyResources(this.btnRemoveDataSeries, "btnRemoveDataSeries");
            this.btnRemoveDataSeries.ForeColor = SystemColors.Control;
            this.btnRemoveDataSeries.Image = IconResources.data_delete_16;
            this.btnRemoveDataSeries.Name = "btnRemoveDataSeries";
            // 
            // btnAddSataSeries
            // 
            this.btnAddSataSeries.Cursor = Cursors.Hand;
            resources.ApplyResources(this.btnAddSataSeries, "btnAddSataSeries");
            this.btnAddSataSeries.ForeColor = SystemColors.Control;
            this.btnAddSataSeries.Image = IconResources.data_add_16;
            this.btnAddSataSeries.Name = "btnAddSataSeries";
            // 
            // btnManageColumns
            // 
            this.btnManageColumns.Cursor = Cursors.Hand;
            this.btnManageColumns.ForeColor = SystemColors.ControlText;
            resources.ApplyResources(this.btnManageColumns, "btnManageColumns");
            this.btnManageColumns.Name = "btnManageColumns";
            // 
            // DataSeriesDefinerControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            this.Controls.Add(this.btnRemoveDataSeries);
            this.Controls.Add(this.btnAddSataSeries);
            this.Controls.Add(this.btnManageColumns);
            this.Controls.Add(this.cbColorCombinations);
            this.Controls.Add(this.ultraTree1);
            this.Name = "DataSeriesDefinerControl";
            ((ISupportInitialize)(this.ultraTree1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

    }
    #endregion
}
