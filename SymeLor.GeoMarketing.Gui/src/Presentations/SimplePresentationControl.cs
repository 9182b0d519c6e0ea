/*
 * Edits the Simple presentation of one map layer: the user picks a numeric column, a class count
 * and a calculation mode, and the control keeps a SimplePresentationDescription whose ranges are
 * rebuilt from the map layer and listed with per-range object counts. Init or init must run before
 * the handlers do anything, because _initializing starts true and the handlers return early while
 * it is set. While refreshing controls in code, the control raises _initializing so that setting
 * combo and spinner values does not rebuild the ranges. Every user edit goes through
 * descriptionChanged, which notifies listeners and the DirtyChecker.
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
	/// Data page of the Simple presentation (areas and lines by classes of a numeric column):
	/// the column, the number of classes and the calculation mode; the ranges are calculated by the
	/// map layer and listed with their object counts.
	/// </summary>
	internal class SimplePresentationControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Sentinel compared in setColumn with the ColumnKey of the description returned by
		/// DialogManager; a match means no description is cached for that column.
		/// </summary>
		private const string NullColumnKey = "-2147483648";

		public delegate void PositionAwareEventHandler(int position);

		/// <summary>
		/// Fired whenever the description changed; the position is the index of the changed range or -1.
		/// </summary>
		public event PositionAwareEventHandler SimplePresentationDescriptionChanged;

		private System.Windows.Forms.Label lblColumn;
		private System.Windows.Forms.ComboBox cbColumns;
		private System.Windows.Forms.Label lblClasses;
		private System.Windows.Forms.NumericUpDown nudClasses;
		private System.Windows.Forms.ComboBox cbCalcMode;
		private System.Windows.Forms.ListView lvRanges;

		private MapLayer _mapLayer;
		private PresentationToolbar _toolbar;
		private SimplePresentationDescription _presentationDescription = SimplePresentationDescription.CreateDefault();
		private AttributeSizingInfo _sizingInfo = new AttributeSizingInfo();
		private int[] _rangeStats = new int[0];
		private ArrayList _columnKeys = new ArrayList();
		private bool _initializing = true;
		private string _initializationErrorMessage = "";

		/// <summary>
		/// The order matters: the combo items are added in this order, so a combo index maps
		/// directly to a mode here.
		/// </summary>
		private static readonly RangeCalcMode[] CalcModes = new RangeCalcMode[]
			{ RangeCalcMode.Natural, RangeCalcMode.EqualDistance, RangeCalcMode.EqualNumber };

		public SimplePresentationControl()
		{
			InitializeComponent();

			if (GuiManager.Instance != null)
			{
				_toolbar.ButtonVisible_RangeCount = false;
				_toolbar.ButtonVisible_RangeBounds = false;
				_toolbar.ButtonVisible_Distribution = false;
				_toolbar.ButtonVisible_LoadSaveRanges = false;
				_toolbar.ButtonVisible_LegendSettings = true;
			}

			// The handlers are attached only after SelectedIndex is set, so filling the combo
			// raises no range rebuild.
			foreach (RangeCalcMode mode in CalcModes)
				cbCalcMode.Items.Add(mode.ToString());
			cbCalcMode.SelectedIndex = 0;

			cbColumns.SelectedIndexChanged += new EventHandler(handle_cbColumns_SelectedIndexChanged);
			nudClasses.ValueChanged += new EventHandler(handle_classesOrMode_Changed);
			cbCalcMode.SelectedIndexChanged += new EventHandler(handle_classesOrMode_Changed);
		}

		#region properties

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public MapLayer MapLayer
		{
			get { return _mapLayer; }
			set { _mapLayer = value; }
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
		public SimplePresentationDescription SimplePresentationDescription
		{
			get { return _presentationDescription; }
			// Ranges are redrawn only when a layer is set and init has finished; otherwise the
			// value is stored for later.
			set
			{
				_presentationDescription = value;
				if (_mapLayer != null && !_initializing)
					showRanges();
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SimplePresentationDescription PresentationDescription
		{
			get { return _presentationDescription; }
		}

		public AttributeSizingInfo SizingInfo
		{
			get { return _sizingInfo; }
		}

		/// <summary>
		/// Object count of each range.
		/// </summary>
		public int[] RangeStats
		{
			get { return _rangeStats; }
		}

		#endregion

		#region initialization

		public bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			_mapLayer = mapLayer;
			return init(showErrorMessage);
		}

		public bool init()
		{
			return init(true);
		}

		/// <summary>
		/// Reads the presentation of the map layer; a layer without a numeric column cannot get one.
		/// </summary>
		public bool init(bool showErrorMessage)
		{
			// The DirtyChecker is switched off while the description is loaded. It is reactivated
			// and given the loaded state as its baseline only on success.
			DirtyChecker.IsActive = false;
			_initializing = true;
			_initializationErrorMessage = "";

			_presentationDescription = _mapLayer.Presentations.Simple.GetDescription(out _sizingInfo);
			initColumns();

			// The stored description is replaced when its column is gone, not numeric, or has no
			// ranges. The replacement uses the first numeric column, or init fails if there is
			// none.
			if (!_mapLayer.Layer.Columns.Exist(_presentationDescription.ColumnKey)
				|| !_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].IsNumeric
				|| _presentationDescription.Ranges == null || _presentationDescription.Ranges.Length == 0)
			{
				if (_columnKeys.Count == 0)
				{
					_initializationErrorMessage = GuiManager.StringTable.Get("NoNumericColumnFound", _mapLayer.Layer.Name);
					if (showErrorMessage)
						MessageBox.Show(this, _initializationErrorMessage, GuiManager.StringTable.Get("NoNumericColumnFoundHeader"));
					_initializing = false;
					return false;
				}
				setColumn((string)_columnKeys[0]);
			}

			// This runs under _initializing, so the selection and spinner handlers return early
			// instead of recalculating. The count is clamped to the spinner range: 150 ranges show
			// as 100, 3 show as 3.
			cbColumns.SelectedIndex = _columnKeys.IndexOf(_presentationDescription.ColumnKey);
			nudClasses.Value = Math.Max(nudClasses.Minimum, Math.Min(nudClasses.Maximum, _presentationDescription.Ranges.Length));
			showRanges();
			_initializing = false;

			DirtyChecker.IsActive = true;
			DirtyChecker.SetInitialData_Simple(_mapLayer, _presentationDescription, _sizingInfo);
			return true;
		}

		/// <summary>
		/// _columnKeys and the combo items are filled in step, so a combo index is also an index
		/// into _columnKeys.
		/// </summary>
		private void initColumns()
		{
			_columnKeys.Clear();
			cbColumns.Items.Clear();
			for (int i = 0; i < _mapLayer.Layer.Columns.Count; ++i)
			{
				if (_mapLayer.Layer.Columns[i].IsNumeric)
				{
					_columnKeys.Add(_mapLayer.Layer.Columns[i].Key);
					cbColumns.Items.Add(_mapLayer.Layer.Columns[i].ToString());
				}
			}
		}

		/// <summary>
		/// Takes a stored description of the column, else calculates new ranges for it.
		/// </summary>
		private void setColumn(string columnKey)
		{
			// A cached description for this layer and column wins over new ranges. Otherwise the
			// current description object is changed in place.
			SimplePresentationDescription stored = DialogManager.Instance.GetSimplePresentationDescription(_mapLayer.Layer.Key, columnKey);
			if (stored.ColumnKey != NullColumnKey)
			{
				_presentationDescription = stored;
				return;
			}
			// The column key must be set before createRanges, which reads it from the description.
			_presentationDescription.ColumnKey = columnKey;
			_presentationDescription.RangeBoundsMode = RangeBoundsMode.GreaterEqualA_SmallerB;
			_presentationDescription.Ranges = createRanges(GuiTools.GetPresentationClassCount(_mapLayer.Layer.ObjectCount));
		}

		/// <summary>
		/// New ranges of the current column: colours of the default ramp, bounds by the calculation mode.
		/// </summary>
		private Range[] createRanges(int count)
		{
			Range[] ranges = CreateDefaultRanges(count);
			// A selected index of -1 falls back to the first mode. The map layer fills the bounds
			// into the array created above.
			_mapLayer.CreateRanges(_presentationDescription.ColumnKey, CalcModes[Math.Max(0, cbCalcMode.SelectedIndex)],
				_presentationDescription.RangeBoundsMode, ranges);
			return ranges;
		}

		/// <summary>
		/// Ranges coloured by the default colour ramp (brush, pen and symbol), bounds still unset.
		/// </summary>
		internal static Range[] CreateDefaultRanges(int count)
		{
			// A count of 0 gives an empty array. Each range's brush, pen and symbol share one
			// colour from the ramp.
			Range[] ranges = new Range[count];
			Color[] colors = ColorCombinationPalette.GetDefaultColorRampColors(count, ColorRampType.CalcThreeColors);
			for (int i = 0; i < count; ++i)
			{
				RgBrush brush = new RgBrush();
				brush.Type = RegioBrushType.Solid;
				brush.ForeColor = colors[i];

				RgSymbol symbol = new RgSymbol();
				symbol.UsesOriginalColor = false;
				symbol.Color = colors[i];
				symbol.Size = 3.0f;

				RgPen pen = new RgPen();
				pen.Size = 0.6f;
				pen.Color = colors[i];

				ranges[i] = new Range();
				ranges[i].Brush = brush;
				ranges[i].Pen = pen;
				ranges[i].Symbol = symbol;
			}
			return ranges;
		}

		private void showRanges()
		{
			// A null range array is treated as empty, so the list is cleared and no counts are
			// requested for ranges.
			Range[] ranges = _presentationDescription.Ranges ?? new Range[0];
			_rangeStats = _mapLayer.CountObjectsInRanges(_presentationDescription.ColumnKey, ranges, _presentationDescription.RangeBoundsMode);

			lvRanges.BeginUpdate();
			lvRanges.Items.Clear();
			for (int i = 0; i < ranges.Length; ++i)
			{
				ListViewItem item = new ListViewItem(ranges[i].LowValue.ToString());
				item.SubItems.Add(ranges[i].HighValue.ToString());
				// If the layer returns fewer counts than ranges, the missing cells stay blank
				// instead of throwing.
				item.SubItems.Add(i < _rangeStats.Length ? _rangeStats[i].ToString() : "");
				item.BackColor = ranges[i].Brush.ForeColor;
				lvRanges.Items.Add(item);
			}
			lvRanges.EndUpdate();
		}

		#endregion

		#region updates

		public void UpdateDirtyState()
		{
			DirtyChecker.DataChanged_Simple(_mapLayer, _presentationDescription);
		}

		public bool HasAnyTextboxFocus()
		{
			// Only the class spinner counts as a text box here.
			return nudClasses.Focused;
		}

		public bool UpdateAfterColumnsChanged(Layer layer)
		{
			// Changes to another layer need no work and report success.
			if (!_mapLayer.Layer.Equals(layer))
				return true;

			// If the selected column vanished or stopped being numeric, a full silent re-init
			// picks a new column.
			if (!_mapLayer.Layer.Columns.Exist(_presentationDescription.ColumnKey) ||
				!_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].IsNumeric)
				return init(false);

			// Otherwise only the column list is rebuilt. _initializing keeps the reselection from
			// replacing the current description.
			_initializing = true;
			initColumns();
			cbColumns.SelectedIndex = _columnKeys.IndexOf(_presentationDescription.ColumnKey);
			_initializing = false;
			return true;
		}

		public bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
		{
			if (mapLayer == null || _mapLayer == null || !_mapLayer.Equals(mapLayer))
				return true;
			return updateRangeObjectCounts();
		}

		public bool UpdateAfterLayerObjectCountChanged(Layer layer)
		{
			if (layer == null || _mapLayer == null || !_mapLayer.Layer.Equals(layer))
				return true;
			return updateRangeObjectCounts();
		}

		private bool updateRangeObjectCounts()
		{
			// Any failure while counting or listing is reported as false rather than thrown.
			try
			{
				showRanges();
				return true;
			}
			catch (Exception) { return false; }
		}

		internal int GetControlHeight(LayerType layerType)
		{
			// The height does not depend on the layer type; it is the toolbar's bottom edge plus a
			// 4-pixel margin.
			return _toolbar.Bottom + 4;
		}

		private void descriptionChanged(int position)
		{
			// -1 marks a change to the whole description rather than to one range.
			if (SimplePresentationDescriptionChanged != null)
				SimplePresentationDescriptionChanged(position);
			if (DirtyChecker.IsActive)
				UpdateDirtyState();
		}

		#endregion

		#region event handling

		private void handle_cbColumns_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_initializing || cbColumns.SelectedIndex < 0)
				return;
			try
			{
				// setColumn may swap in a cached description. The spinner is then synced under
				// _initializing, so its ValueChanged does not recreate that description's ranges.
				setColumn((string)_columnKeys[cbColumns.SelectedIndex]);
				_initializing = true;
				nudClasses.Value = Math.Max(nudClasses.Minimum, Math.Min(nudClasses.Maximum, _presentationDescription.Ranges.Length));
				_initializing = false;
				showRanges();
				descriptionChanged(-1);
			}
			catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void handle_classesOrMode_Changed(object sender, EventArgs e)
		{
			if (_initializing || _mapLayer == null)
				return;
			try
			{
				// Rebuilding replaces all ranges, so earlier bounds and colours are discarded,
				// including those of a cached description.
				_presentationDescription.Ranges = createRanges((int)nudClasses.Value);
				showRanges();
				descriptionChanged(-1);
			}
			catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		#endregion

		#region designer code

		/// <summary>
		/// The toolbar is docked at the bottom and added first; GetControlHeight measures from its
		/// bottom edge.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblColumn = new System.Windows.Forms.Label();
			this.cbColumns = new System.Windows.Forms.ComboBox();
			this.lblClasses = new System.Windows.Forms.Label();
			this.nudClasses = new System.Windows.Forms.NumericUpDown();
			this.cbCalcMode = new System.Windows.Forms.ComboBox();
			this.lvRanges = new System.Windows.Forms.ListView();
			((System.ComponentModel.ISupportInitialize)(this.nudClasses)).BeginInit();
			this.SuspendLayout();
			this.Size = new System.Drawing.Size(265, 228);
			this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
			this._toolbar.Dock = DockStyle.Bottom;
			this._toolbar.Size = new System.Drawing.Size(265, 28);
			this._toolbar.Name = "_toolbar";
			this.Controls.Add(this._toolbar);
			this.lblColumn.Location = new System.Drawing.Point(4, 8);
			this.lblColumn.Size = new System.Drawing.Size(70, 16);
			this.lblColumn.Text = "Column:";
			this.cbColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbColumns.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.cbColumns.Location = new System.Drawing.Point(78, 4);
			this.cbColumns.Size = new System.Drawing.Size(180, 21);
			this.cbColumns.Name = "cbColumns";
			this.lblClasses.Location = new System.Drawing.Point(4, 36);
			this.lblClasses.Size = new System.Drawing.Size(70, 16);
			this.lblClasses.Text = "Classes:";
			this.nudClasses.Location = new System.Drawing.Point(78, 32);
			this.nudClasses.Size = new System.Drawing.Size(60, 20);
			this.nudClasses.Minimum = 1;
			this.nudClasses.Maximum = 100;
			this.nudClasses.Value = 5;
			this.nudClasses.Name = "nudClasses";
			this.cbCalcMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbCalcMode.Location = new System.Drawing.Point(144, 32);
			this.cbCalcMode.Size = new System.Drawing.Size(114, 21);
			this.cbCalcMode.Name = "cbCalcMode";
			this.lvRanges.View = View.Details;
			this.lvRanges.FullRowSelect = true;
			this.lvRanges.Columns.Add("From", 80);
			this.lvRanges.Columns.Add("To", 80);
			this.lvRanges.Columns.Add("Count", 60);
			this.lvRanges.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lvRanges.Location = new System.Drawing.Point(4, 60);
			this.lvRanges.Size = new System.Drawing.Size(254, 136);
			this.lvRanges.Name = "lvRanges";
			this.Controls.Add(this.lblColumn);
			this.Controls.Add(this.cbColumns);
			this.Controls.Add(this.lblClasses);
			this.Controls.Add(this.nudClasses);
			this.Controls.Add(this.cbCalcMode);
			this.Controls.Add(this.lvRanges);
			this.MinimumSize = new System.Drawing.Size(265, 200);
			this.Size = new System.Drawing.Size(265, 228);
			this.Name = "SimplePresentationControl";
			((System.ComponentModel.ISupportInitialize)(this.nudClasses)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
