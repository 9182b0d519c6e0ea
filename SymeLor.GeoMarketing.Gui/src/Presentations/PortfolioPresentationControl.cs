/*
 * Lets the user pick two numeric columns of a map layer and a class count of 2 to 4 for each axis,
 * then lists every cell of the resulting class matrix with its object count and fill colour. Init
 * reads the description from the layer's Portfolio or SymbolPortfolio presentation. If that
 * description is unusable, Init falls back to the first two numeric columns. When the columns
 * change, a description stored for that column pair is used; otherwise classes with equal object
 * counts are computed. The _initializing flag makes the combo and spinner handlers ignore changes
 * made by code, so only user edits rebuild classes. Each user edit refreshes the list, raises
 * DescriptionChanged and, while DirtyChecker is active, reports the new description to it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// Data page of the Portfolio presentation (and, in symbol mode, of the symbol portfolio): two
	/// numeric columns, each divided into 2 to 4 classes; every cell of the class matrix gets a style.
	/// </summary>
	internal class PortfolioPresentationControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// setColumns treats a stored description whose x column key equals this value as absent
		/// and calculates classes instead.
		/// </summary>
		private const string NullColumnKey = "-2147483648";

		public delegate void ColumnsEventHandler(string xaxis, string yaxis);

		/// <summary>
		/// Fired whenever the description changed.
		/// </summary>
		public event EventHandler DescriptionChanged;

		/// <summary>
		/// Fired when the column of an axis changed, with the keys of both columns.
		/// </summary>
		public event ColumnsEventHandler AxisColumnsChanged;

		private System.Windows.Forms.Label lblX;
		private System.Windows.Forms.ComboBox cbXColumn;
		private System.Windows.Forms.NumericUpDown nudXClasses;
		private System.Windows.Forms.Label lblY;
		private System.Windows.Forms.ComboBox cbYColumn;
		private System.Windows.Forms.NumericUpDown nudYClasses;
		private System.Windows.Forms.ListView lvCells;

		/// <summary>
		/// Null until Init runs; the description setter and the class spinner handler check it
		/// before touching the layer.
		/// </summary>
		private MapLayer _mapLayer;
		private PresentationToolbar _toolbar;
		private bool _symbolMode;
		private PortfolioPresentationDescription _presentationDescription = PortfolioPresentationDescription.CreateDefault();
		private AttributeSizingInfo _sizingInfo = new AttributeSizingInfo();
		/// <summary>
		/// Keys of the numeric columns only, in the same order as the items of both combo boxes, so
		/// a combo index maps directly to a key here.
		/// </summary>
		private ArrayList _columnKeys = new ArrayList();
		/// <summary>
		/// Starts true so that control events raised before the first Init finish are ignored by
		/// the handlers.
		/// </summary>
		private bool _initializing = true;
		private string _initializationErrorMessage = "";

		public PortfolioPresentationControl()
		{
			InitializeComponent();

			// Toolbar buttons are configured only when GuiManager exists, but the handlers below
			// are subscribed in every case.
			if (GuiManager.Instance != null)
			{
				_toolbar.ButtonVisible_RangeCount = false;
				_toolbar.ButtonVisible_RangeBounds = false;
				_toolbar.ButtonVisible_Distribution = false;
				_toolbar.ButtonVisible_LoadSaveRanges = false;
				_toolbar.ButtonVisible_LegendSettings = true;
			}

			cbXColumn.SelectedIndexChanged += new EventHandler(handle_columns_SelectedIndexChanged);
			cbYColumn.SelectedIndexChanged += new EventHandler(handle_columns_SelectedIndexChanged);
			nudXClasses.ValueChanged += new EventHandler(handle_classes_ValueChanged);
			nudYClasses.ValueChanged += new EventHandler(handle_classes_ValueChanged);
		}

		#region properties

		[Browsable(false)]
		public MapLayer MapLayer
		{
			get { return _mapLayer; }
		}

		/// <summary>
		/// True for the symbol portfolio, whose description is read from the SymbolPortfolio presentation.
		/// </summary>
		public bool SymbolMode
		{
			get { return _symbolMode; }
			set { _symbolMode = value; }
		}

		public string InitializationErrorMessage
		{
			get { return _initializationErrorMessage; }
		}

		public PresentationToolbar Toolbar
		{
			get { return _toolbar; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PortfolioPresentationDescription PortfolioPresentationDescription
		{
			get { return _presentationDescription; }
			set
			{
				_presentationDescription = value;
				// Before Init finishes there may be no layer or class arrays to count against, so
				// the list is not rebuilt then.
				if (_mapLayer != null && !_initializing)
					showCells();
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PortfolioPresentationDescription PresentationDescription
		{
			get { return _presentationDescription; }
		}

		public AttributeSizingInfo SizingInfo
		{
			get { return _sizingInfo; }
		}

		#endregion

		#region initialization

		public bool init(MapLayer mapLayer)
		{
			// Reuses the current symbol mode and always shows an error message box on failure.
			return Init(mapLayer, _symbolMode, true);
		}

		public bool init(MapLayer mapLayer, bool symbolMode, bool showErrorMessage)
		{
			return Init(mapLayer, symbolMode, showErrorMessage);
		}

		/// <summary>
		/// Reads the presentation of the map layer; it needs two numeric columns.
		/// </summary>
		public bool Init(MapLayer mapLayer, bool symbolMode, bool showErrorMessage)
		{
			// DirtyChecker is switched off while the controls are filled, so the setup changes are
			// not seen as edits.
			DirtyChecker.IsActive = false;
			_initializing = true;
			_initializationErrorMessage = "";
			_mapLayer = mapLayer;
			_symbolMode = symbolMode;

			if (_symbolMode)
				_presentationDescription = _mapLayer.Presentations.SymbolPortfolio.GetDescription(out _sizingInfo);
			else
				_presentationDescription = _mapLayer.Presentations.Portfolio.GetDescription(out _sizingInfo);
			initColumns();

			// A description is usable only if both columns exist and are numeric and each axis has
			// at least two classes; otherwise the first two numeric columns are used.
			if (!isNumericColumn(_presentationDescription.xColumnKey) || !isNumericColumn(_presentationDescription.yColumnKey)
				|| _presentationDescription.xLowValues == null || _presentationDescription.xLowValues.Length < 2
				|| _presentationDescription.yLowValues == null || _presentationDescription.yLowValues.Length < 2)
			{
				if (_columnKeys.Count < 2)
				{
					_initializationErrorMessage = GuiManager.StringTable.Get("NoNumericColumnFound", _mapLayer.Layer.Name);
					// On this early return DirtyChecker is left inactive and the controls keep
					// their previous selection.
					if (showErrorMessage)
						MessageBox.Show(this, _initializationErrorMessage, GuiManager.StringTable.Get("NoNumericColumnFoundHeader"));
					_initializing = false;
					return false;
				}
				setColumns((string)_columnKeys[0], (string)_columnKeys[1]);
			}

			// Setting these raises the change events, which return at once because _initializing
			// is still true.
			cbXColumn.SelectedIndex = _columnKeys.IndexOf(_presentationDescription.xColumnKey);
			cbYColumn.SelectedIndex = _columnKeys.IndexOf(_presentationDescription.yColumnKey);
			// The spinners accept only 2 to 4 (see InitializeComponent), so the class counts of
			// the description must stay in that range.
			nudXClasses.Value = _presentationDescription.xLowValues.Length;
			nudYClasses.Value = _presentationDescription.yLowValues.Length;
			showCells();
			_initializing = false;

			DirtyChecker.IsActive = true;
			DirtyChecker.SetInitialData(_mapLayer, _presentationDescription, _sizingInfo);
			return true;
		}

		private bool isNumericColumn(string columnKey)
		{
			return _mapLayer.Layer.Columns.Exist(columnKey) && _mapLayer.Layer.Columns[columnKey].IsNumeric;
		}

		private void initColumns()
		{
			// Both combo boxes and _columnKeys are rebuilt together so that their indices stay
			// aligned.
			_columnKeys.Clear();
			cbXColumn.Items.Clear();
			cbYColumn.Items.Clear();
			for (int i = 0; i < _mapLayer.Layer.Columns.Count; ++i)
			{
				if (_mapLayer.Layer.Columns[i].IsNumeric)
				{
					_columnKeys.Add(_mapLayer.Layer.Columns[i].Key);
					cbXColumn.Items.Add(_mapLayer.Layer.Columns[i].ToString());
					cbYColumn.Items.Add(_mapLayer.Layer.Columns[i].ToString());
				}
			}
		}

		/// <summary>
		/// Takes a stored description of the two columns, else calculates classes of equal size.
		/// </summary>
		private void setColumns(string xColumnKey, string yColumnKey)
		{
			PortfolioPresentationDescription stored = _symbolMode
				? DialogManager.Instance.GetSymbolPortfolioPresentationDescription(_mapLayer.Layer.Key, xColumnKey, yColumnKey)
				: DialogManager.Instance.GetPortfolioPresentationDescription(_mapLayer.Layer.Key, xColumnKey, yColumnKey);
			if (stored.xColumnKey != NullColumnKey)
			{
				_presentationDescription = stored;
				return;
			}
			// The current class counts are kept when valid; for example, 3 x classes and a null y
			// array give xCount 3 and yCount 2.
			int xCount = _presentationDescription.xLowValues != null && _presentationDescription.xLowValues.Length >= 2 ? _presentationDescription.xLowValues.Length : 2;
			int yCount = _presentationDescription.yLowValues != null && _presentationDescription.yLowValues.Length >= 2 ? _presentationDescription.yLowValues.Length : 2;
			_presentationDescription.xColumnKey = xColumnKey;
			_presentationDescription.yColumnKey = yColumnKey;
			_presentationDescription.xRangeBoundsMode = RangeBoundsMode.GreaterEqualA_SmallerB;
			_presentationDescription.yRangeBoundsMode = RangeBoundsMode.GreaterEqualA_SmallerB;
			createClasses(xCount, yCount);
		}

		/// <summary>
		/// Class bounds of both axes by equal numbers of objects, and a style for every cell: the
		/// colour goes along the diagonal of the matrix.
		/// </summary>
		private void createClasses(int xCount, int yCount)
		{
			// Ranges are created empty and then filled by CreateRanges with bounds that give each
			// class about the same number of objects.
			Range[] xRanges = SimplePresentationControl.CreateDefaultRanges(xCount);
			Range[] yRanges = SimplePresentationControl.CreateDefaultRanges(yCount);
			_mapLayer.CreateRanges(_presentationDescription.xColumnKey, RangeCalcMode.EqualNumber, _presentationDescription.xRangeBoundsMode, xRanges);
			_mapLayer.CreateRanges(_presentationDescription.yColumnKey, RangeCalcMode.EqualNumber, _presentationDescription.yRangeBoundsMode, yRanges);

			_presentationDescription.xLowValues = new decimal[xCount];
			_presentationDescription.xHighValues = new decimal[xCount];
			for (int i = 0; i < xCount; ++i)
			{
				_presentationDescription.xLowValues[i] = xRanges[i].LowValue;
				_presentationDescription.xHighValues[i] = xRanges[i].HighValue;
			}
			_presentationDescription.yLowValues = new decimal[yCount];
			_presentationDescription.yHighValues = new decimal[yCount];
			for (int j = 0; j < yCount; ++j)
			{
				_presentationDescription.yLowValues[j] = yRanges[j].LowValue;
				_presentationDescription.yHighValues[j] = yRanges[j].HighValue;
			}

			// Cell (i, j) takes style i + j. With 3 x 2 classes there are 4 styles: cell (0,0)
			// gets style 0 and cell (2,1) gets style 3, and cells with equal i + j share a colour.
			// DeepClone gives each cell its own objects.
			Range[] styles = SimplePresentationControl.CreateDefaultRanges(xCount + yCount - 1);
			_presentationDescription.Brushes = new RgBrush[xCount, yCount];
			_presentationDescription.Pens = new RgPen[xCount, yCount];
			_presentationDescription.Symbols = new RgSymbol[xCount, yCount];
			for (int i = 0; i < xCount; ++i)
			{
				for (int j = 0; j < yCount; ++j)
				{
					_presentationDescription.Brushes[i, j] = styles[i + j].Brush.DeepClone();
					_presentationDescription.Pens[i, j] = styles[i + j].Pen.DeepClone();
					_presentationDescription.Symbols[i, j] = styles[i + j].Symbol.DeepClone();
				}
			}
		}

		/// <summary>
		/// Lists the cells of the matrix with their object counts.
		/// </summary>
		private void showCells()
		{
			// Assumes each high-value array has the same length as its low-value array.
			PortfolioPresentationDescription pd = _presentationDescription;
			int xCount = pd.xLowValues.Length;
			int yCount = pd.yLowValues.Length;
			Range[] xRanges = new Range[xCount];
			for (int i = 0; i < xCount; ++i)
				xRanges[i] = new Range(pd.xLowValues[i], pd.xHighValues[i]);
			Range[] yRanges = new Range[yCount];
			for (int j = 0; j < yCount; ++j)
				yRanges[j] = new Range(pd.yLowValues[j], pd.yHighValues[j]);

			// Counts come from the same presentation that Init read, depending on symbol mode.
			int[,] counts = _symbolMode
				? _mapLayer.Presentations.SymbolPortfolio.CountObjectsIn2DRanges(pd.xColumnKey, pd.yColumnKey, xRanges, yRanges, pd.xRangeBoundsMode, pd.yRangeBoundsMode)
				: _mapLayer.Presentations.Portfolio.CountObjectsIn2DRanges(pd.xColumnKey, pd.yColumnKey, xRanges, yRanges, pd.xRangeBoundsMode, pd.yRangeBoundsMode);

			// Rows run x-major: with 2 x 3 classes the list shows 6 rows, with all y classes of
			// the first x class first.
			lvCells.BeginUpdate();
			lvCells.Items.Clear();
			for (int i = 0; i < xCount; ++i)
			{
				for (int j = 0; j < yCount; ++j)
				{
					ListViewItem item = new ListViewItem(pd.xLowValues[i] + " - " + pd.xHighValues[i]);
					item.SubItems.Add(pd.yLowValues[j] + " - " + pd.yHighValues[j]);
					// A missing or smaller count matrix leaves the count cell empty instead of
					// failing.
					item.SubItems.Add(counts != null && i < counts.GetLength(0) && j < counts.GetLength(1) ? counts[i, j].ToString() : "");
					if (pd.Brushes != null && i < pd.Brushes.GetLength(0) && j < pd.Brushes.GetLength(1) && pd.Brushes[i, j] != null)
						item.BackColor = pd.Brushes[i, j].ForeColor;
					lvCells.Items.Add(item);
				}
			}
			lvCells.EndUpdate();
		}

		#endregion

		#region updates

		public void UpdateDirtyState()
		{
			DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
		}

		public bool HasAnyTextboxFocus()
		{
			return nudXClasses.Focused || nudYClasses.Focused;
		}

		public bool UpdateAfterColumnsChanged(Layer layer)
		{
			// Changes to other layers need no work and are reported as handled.
			if (!_mapLayer.Layer.Equals(layer))
				return true;

			// If a chosen column was removed or stopped being numeric, the page is fully
			// re-initialised without a message box.
			if (!isNumericColumn(_presentationDescription.xColumnKey) || !isNumericColumn(_presentationDescription.yColumnKey))
				return Init(_mapLayer, _symbolMode, false);

			// The combo lists are rebuilt and the same columns reselected; the flag stops the
			// selection from recomputing classes.
			_initializing = true;
			initColumns();
			cbXColumn.SelectedIndex = _columnKeys.IndexOf(_presentationDescription.xColumnKey);
			cbYColumn.SelectedIndex = _columnKeys.IndexOf(_presentationDescription.yColumnKey);
			_initializing = false;
			return true;
		}

		public bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
		{
			if (mapLayer == null || _mapLayer == null || !_mapLayer.Equals(mapLayer))
				return true;
			return updateCellObjectCounts();
		}

		public bool UpdateAfterLayerObjectCountChanged(Layer layer)
		{
			if (layer == null || _mapLayer == null || !_mapLayer.Layer.Equals(layer))
				return true;
			return updateCellObjectCounts();
		}

		private bool updateCellObjectCounts()
		{
			// Any failure while recounting is turned into a false result instead of an exception.
			try
			{
				showCells();
				return true;
			}
			catch (Exception) { return false; }
		}

		internal int GetControlHeight()
		{
			// Both overloads return the same value: the toolbar's bottom edge plus a 4-pixel
			// margin, whatever the layer type.
			return _toolbar.Bottom + 4;
		}

		internal int GetControlHeight(LayerType layerType)
		{
			return _toolbar.Bottom + 4;
		}

		private void descriptionChanged()
		{
			// Listeners are told first; the dirty state is updated only while DirtyChecker is
			// active, which it is not during Init.
			if (DescriptionChanged != null)
				DescriptionChanged(this, EventArgs.Empty);
			if (DirtyChecker.IsActive)
				UpdateDirtyState();
		}

		#endregion

		#region event handling

		private void handle_columns_SelectedIndexChanged(object sender, EventArgs e)
		{
			// An empty selection on either axis gives no column pair, so nothing is recomputed.
			if (_initializing || cbXColumn.SelectedIndex < 0 || cbYColumn.SelectedIndex < 0)
				return;
			try
			{
				setColumns((string)_columnKeys[cbXColumn.SelectedIndex], (string)_columnKeys[cbYColumn.SelectedIndex]);
				// Setting the spinners would otherwise run handle_classes_ValueChanged and replace
				// a stored description with freshly computed classes.
				_initializing = true;
				nudXClasses.Value = _presentationDescription.xLowValues.Length;
				nudYClasses.Value = _presentationDescription.yLowValues.Length;
				_initializing = false;
				showCells();
				if (AxisColumnsChanged != null)
					AxisColumnsChanged(_presentationDescription.xColumnKey, _presentationDescription.yColumnKey);
				descriptionChanged();
			}
			catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void handle_classes_ValueChanged(object sender, EventArgs e)
		{
			// The bounds and styles of all cells are recomputed from both spinner values, so
			// previous class bounds and cell styles are discarded.
			if (_initializing || _mapLayer == null)
				return;
			try
			{
				createClasses((int)nudXClasses.Value, (int)nudYClasses.Value);
				showCells();
				descriptionChanged();
			}
			catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		#endregion

		#region designer code

		private void InitializeComponent()
		{
			this.lblX = new System.Windows.Forms.Label();
			this.cbXColumn = new System.Windows.Forms.ComboBox();
			this.nudXClasses = new System.Windows.Forms.NumericUpDown();
			this.lblY = new System.Windows.Forms.Label();
			this.cbYColumn = new System.Windows.Forms.ComboBox();
			this.nudYClasses = new System.Windows.Forms.NumericUpDown();
			this.lvCells = new System.Windows.Forms.ListView();
			((System.ComponentModel.ISupportInitialize)(this.nudXClasses)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudYClasses)).BeginInit();
			this.SuspendLayout();
			this.Size = new System.Drawing.Size(265, 228);
			this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
			this._toolbar.Dock = DockStyle.Bottom;
			this._toolbar.Size = new System.Drawing.Size(265, 28);
			this._toolbar.Name = "_toolbar";
			this.Controls.Add(this._toolbar);
			this.lblX.Location = new System.Drawing.Point(4, 8);
			this.lblX.Size = new System.Drawing.Size(30, 16);
			this.lblX.Text = "X:";
			this.cbXColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbXColumn.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.cbXColumn.Location = new System.Drawing.Point(38, 4);
			this.cbXColumn.Size = new System.Drawing.Size(170, 21);
			this.cbXColumn.Name = "cbXColumn";
			this.nudXClasses.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.nudXClasses.Minimum = 2;
			this.nudXClasses.Maximum = 4;
			this.nudXClasses.Location = new System.Drawing.Point(214, 4);
			this.nudXClasses.Size = new System.Drawing.Size(44, 20);
			this.nudXClasses.Name = "nudXClasses";
			this.lblY.Location = new System.Drawing.Point(4, 36);
			this.lblY.Size = new System.Drawing.Size(30, 16);
			this.lblY.Text = "Y:";
			this.cbYColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbYColumn.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.cbYColumn.Location = new System.Drawing.Point(38, 32);
			this.cbYColumn.Size = new System.Drawing.Size(170, 21);
			this.cbYColumn.Name = "cbYColumn";
			this.nudYClasses.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.nudYClasses.Minimum = 2;
			this.nudYClasses.Maximum = 4;
			this.nudYClasses.Location = new System.Drawing.Point(214, 32);
			this.nudYClasses.Size = new System.Drawing.Size(44, 20);
			this.nudYClasses.Name = "nudYClasses";
			this.lvCells.View = View.Details;
			this.lvCells.FullRowSelect = true;
			this.lvCells.Columns.Add("X", 90);
			this.lvCells.Columns.Add("Y", 90);
			this.lvCells.Columns.Add("Count", 60);
			this.lvCells.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lvCells.Location = new System.Drawing.Point(4, 60);
			this.lvCells.Size = new System.Drawing.Size(254, 136);
			this.lvCells.Name = "lvCells";
			this.Controls.Add(this.lblX);
			this.Controls.Add(this.cbXColumn);
			this.Controls.Add(this.nudXClasses);
			this.Controls.Add(this.lblY);
			this.Controls.Add(this.cbYColumn);
			this.Controls.Add(this.nudYClasses);
			this.Controls.Add(this.lvCells);
			this.MinimumSize = new System.Drawing.Size(265, 200);
			this.Size = new System.Drawing.Size(265, 228);
			this.Name = "PortfolioPresentationControl";
			((System.ComponentModel.ISupportInitialize)(this.nudXClasses)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudYClasses)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
