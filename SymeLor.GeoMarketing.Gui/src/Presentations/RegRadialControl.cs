/*
 * Edits a matched radial presentation of one map layer: the user picks a point layer of the same
 * map as locations and a numeric column, and the control asks the layer's MatchedRadial
 * presentation API for range bounds and per-range object counts, then lists them. init must run
 * first; it loads the stored description, fills the location and column combo boxes from parallel
 * key lists, and falls back to the first valid choices and fresh ranges where the description
 * lacks them. Each control change writes into the shared description, rebuilds the ranges, redraws
 * the list and raises MatchedRadialPresentationDescriptionChanged. The _initializing flag keeps
 * the handlers silent while code itself sets control values.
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
	/// Data page of the Matched radial presentation: each object is joined to its location (the
	/// object of a point layer whose match column holds the same value) and classified by a numeric
	/// column, drawn as rays to the location.
	/// </summary>
	internal class RegRadialControl : System.Windows.Forms.UserControl
	{
		private const string NullColumnKey = "-2147483648";

		/// <summary>
		/// The position passed is -1 in every call made by this control.
		/// </summary>
		public delegate void PositionAwareEventHandler(int position);

		/// <summary>
		/// Fired whenever the description changed; the position is the index of the changed range or -1.
		/// </summary>
		public event PositionAwareEventHandler MatchedRadialPresentationDescriptionChanged;

		/// <summary>
		/// Fired when the user asks to choose the match columns; the host shows the matching and
		/// sets the chosen columns into the description.
		/// </summary>
		public event EventHandler AskForMatching;

		private System.Windows.Forms.Label lblLocationLayer;
		private System.Windows.Forms.ComboBox cbLocationLayers;
		private System.Windows.Forms.Button btnMatching;
		private System.Windows.Forms.Label lblColumn;
		private System.Windows.Forms.ComboBox cbColumns;
		private System.Windows.Forms.CheckBox chkAbsoluteValues;
		private System.Windows.Forms.NumericUpDown nudClasses;
		private System.Windows.Forms.ListView lvRanges;
		private System.Windows.Forms.CheckBox chkSameSize;
		private System.Windows.Forms.NumericUpDown nudSymbolSize;

		private MapLayer _mapLayer;
		private PresentationToolbar _toolbar;
		private Control _owner;
		private string _layerMode = "RgBrush";
		private MatchedRadialPresentationDescription _presentationDescription;
		private AttributeSizingInfo _sizingInfo = new AttributeSizingInfo();
		private int[] _rangeStats = new int[0];
		/// <summary>
		/// Keys of the candidate location layers, kept in the same order as cbLocationLayers.Items,
		/// so a combo index maps straight to a key.
		/// </summary>
		private ArrayList _locationLayerKeys = new ArrayList();
		/// <summary>
		/// Keys of the numeric columns, kept in the same order as cbColumns.Items.
		/// </summary>
		private ArrayList _columnKeys = new ArrayList();
		/// <summary>
		/// Starts true so that no handler acts on control values before init has loaded a
		/// description.
		/// </summary>
		private bool _initializing = true;
		private string _initializationErrorMessage = "";

		public RegRadialControl()
		{
			InitializeComponent();

			// Skipped when GuiManager.Instance is null, so the toolbar then keeps its default
			// buttons.
			if (GuiManager.Instance != null)
			{
				_toolbar.ButtonVisible_RangeCount = false;
				_toolbar.ButtonVisible_RangeBounds = false;
				_toolbar.ButtonVisible_Distribution = false;
				_toolbar.ButtonVisible_LoadSaveRanges = false;
				_toolbar.ButtonVisible_LegendSettings = true;
			}

			// Handlers are attached after InitializeComponent, so the designer's initial values
			// (such as nudClasses = 5) do not fire them.
			cbLocationLayers.SelectedIndexChanged += new EventHandler(handle_cbLocationLayers_SelectedIndexChanged);
			cbColumns.SelectedIndexChanged += new EventHandler(handle_ranges_Changed);
			chkAbsoluteValues.CheckedChanged += new EventHandler(handle_ranges_Changed);
			nudClasses.ValueChanged += new EventHandler(handle_ranges_Changed);
			btnMatching.Click += new EventHandler(handle_btnMatching_Click);
			chkSameSize.CheckedChanged += new EventHandler(handle_size_Changed);
			nudSymbolSize.ValueChanged += new EventHandler(handle_size_Changed);
		}

		#region properties

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public MapLayer MapLayer
		{
			get { return _mapLayer; }
			set { _mapLayer = value; }
		}

		/// <summary>
		/// The style the ranges stand for: "RgBrush", "RgPen" or "RgSymbol".
		/// </summary>
		public string LayerMode
		{
			get { return _layerMode; }
			set { _layerMode = value; }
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
		public MatchedRadialPresentationDescription MatchedRadialPresentationDescription
		{
			get { return _presentationDescription; }
			// Redraws only when a map layer is set, no initialization is running and ranges exist;
			// otherwise the new description is stored and Recalc has to be called to create and
			// show ranges.
			set
			{
				_presentationDescription = value;
				if (_mapLayer != null && !_initializing && _presentationDescription.Ranges != null && _presentationDescription.Ranges.Length > 0)
					showRanges();
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public MatchedRadialPresentationDescription PresentationDescription
		{
			get { return _presentationDescription; }
		}

		public AttributeSizingInfo SizingInfo
		{
			get { return _sizingInfo; }
		}

		public int[] RangeStats
		{
			get { return _rangeStats; }
		}

		public bool UseSameSize
		{
			get { return chkSameSize.Checked; }
			set { chkSameSize.Checked = value; }
		}

		public float SymbolSize
		{
			get { return (float)nudSymbolSize.Value; }
			// Clamps to the spinner's range of 0.1 to 100, for example 250 becomes 100 and 0
			// becomes 0.1.
			set { nudSymbolSize.Value = Math.Max(nudSymbolSize.Minimum, Math.Min(nudSymbolSize.Maximum, (decimal)value)); }
		}

		#endregion

		#region initialization

		public bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			return init(mapLayer, this, showErrorMessage);
		}

		public bool init(MapLayer mapLayer, Control owner)
		{
			return init(mapLayer, owner, true);
		}

		/// <summary>
		/// Reads the presentation of the map layer; it needs a numeric column and another point
		/// layer of the map as locations.
		/// </summary>
		public bool init(MapLayer mapLayer, Control owner, bool showErrorMessage)
		{
			// The dirty checker is switched off while the description is loaded, so handler calls
			// to descriptionChanged do not mark the layer as changed.
			DirtyChecker.IsActive = false;
			_initializing = true;
			_initializationErrorMessage = "";
			_mapLayer = mapLayer;
			_owner = owner;

			_presentationDescription = _mapLayer.Presentations.MatchedRadial.GetDescription(out _sizingInfo);
			initLocationLayers();
			initColumns();

			if (_locationLayerKeys.Count == 0 || _columnKeys.Count == 0)
			{
				// When both lists are empty, the missing numeric column is the message reported.
				_initializationErrorMessage = GuiManager.StringTable.Get(_columnKeys.Count == 0 ? "NoNumericColumnFound" : "NoPointLayerFound", _mapLayer.Layer.Name);
				if (showErrorMessage)
					MessageBox.Show(_owner, _initializationErrorMessage);
				_initializing = false;
				return false;
			}
			// A stored location layer that is not a candidate is replaced by the first one;
			// setLocationLayer also clears the ranges, so the check below creates new ones.
			if (!_locationLayerKeys.Contains(_presentationDescription.LocationLayerKey))
				setLocationLayer((string)_locationLayerKeys[0]);
			if (!_columnKeys.Contains(_presentationDescription.ColumnKey))
				_presentationDescription.ColumnKey = (string)_columnKeys[0];
			if (_presentationDescription.Ranges == null || _presentationDescription.Ranges.Length == 0)
				createRanges(GuiTools.GetPresentationClassCount(_mapLayer.Layer.ObjectCount));

			// The same-size and symbol-size controls apply to point layers only.
			bool points = _mapLayer.Layer.Type == LayerType.Point;
			chkSameSize.Visible = points;
			nudSymbolSize.Visible = points;
			showRanges();
			_initializing = false;

			DirtyChecker.IsActive = true;
			// The description as loaded becomes the clean state that later DataChanged calls
			// compare against.
			DirtyChecker.SetInitialData(_mapLayer, _presentationDescription, _sizingInfo);
			return true;
		}

		private void initLocationLayers()
		{
			_locationLayerKeys.Clear();
			cbLocationLayers.Items.Clear();
			foreach (MapLayer ml in _mapLayer.Map.MapLayers)
			{
				// Candidates are point layers other than the edited layer; a layer shown in
				// several map layers is listed once, by key.
				if (ml.Layer.Type != LayerType.Point || ml.Layer.Equals(_mapLayer.Layer) || _locationLayerKeys.Contains(ml.Layer.Key))
					continue;
				_locationLayerKeys.Add(ml.Layer.Key);
				cbLocationLayers.Items.Add(ml.Layer.Name);
			}
		}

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
		/// Sets the location layer; the match columns are the first pair of columns with the same
		/// name in both layers, else the first column of each.
		/// </summary>
		private void setLocationLayer(string locationLayerKey)
		{
			Layer locationLayer = _mapLayer.Map.Project.Layers[locationLayerKey];
			_presentationDescription.LocationLayerKey = locationLayerKey;
			// Both layers are read at Columns[0] before the search, so each needs at least one
			// column.
			_presentationDescription.MatchColumnKey = _mapLayer.Layer.Columns[0].Key;
			_presentationDescription.LocationMatchColumnKey = locationLayer.Columns[0].Key;
			// The search runs in the object layer's column order; for example object columns ID,
			// Name, Sales and location columns Code, Name give Name as the match pair.
			for (int i = 0; i < _mapLayer.Layer.Columns.Count; ++i)
			{
				Column match = locationLayer.Columns.GetFirstColumnWithName(_mapLayer.Layer.Columns[i].Name);
				if (match != null)
				{
					_presentationDescription.MatchColumnKey = _mapLayer.Layer.Columns[i].Key;
					_presentationDescription.LocationMatchColumnKey = match.Key;
					break;
				}
			}
			// Ranges from the previous location layer no longer fit the new join, so they are
			// cleared.
			_presentationDescription.Ranges = new Range[0];
		}

		private void createRanges(int count)
		{
			MatchedRadialPresentationDescription pd = _presentationDescription;
			// Bounds are always calculated in natural mode from the current location layer, match
			// columns, value column and absolute-value setting.
			CreateRangesResult result = _mapLayer.Presentations.MatchedRadial.CreateRanges(pd.LocationLayerKey, pd.MatchColumnKey,
				pd.LocationMatchColumnKey, pd.ColumnKey, pd.UseAbsoluteValues, RangeCalcMode.Natural, pd.RangeBoundsMode, count);
			// The number of ranges follows the result, not the requested count; a null LowValues
			// gives zero ranges.
			int length = result.LowValues == null ? 0 : Math.Min(result.LowValues.Length, result.HighValues.Length);
			// Default ranges supply the styles; only their bounds are replaced below.
			Range[] ranges = SimplePresentationControl.CreateDefaultRanges(length);
			for (int i = 0; i < length; ++i)
			{
				ranges[i].LowValue = result.LowValues[i];
				ranges[i].HighValue = result.HighValues[i];
			}
			_presentationDescription.Ranges = ranges;
		}

		private void showRanges()
		{
			// The flag is saved and restored so a call from init leaves it true, while setting the
			// combo boxes and spinners below cannot fire the change handlers.
			bool initializing = _initializing;
			_initializing = true;
			MatchedRadialPresentationDescription pd = _presentationDescription;
			cbLocationLayers.SelectedIndex = _locationLayerKeys.IndexOf(pd.LocationLayerKey);
			cbColumns.SelectedIndex = _columnKeys.IndexOf(pd.ColumnKey);
			chkAbsoluteValues.Checked = pd.UseAbsoluteValues;
			Range[] ranges = pd.Ranges ?? new Range[0];
			// The spinner holds 1 to 100, so an empty range list shows 1.
			nudClasses.Value = Math.Max(nudClasses.Minimum, Math.Min(nudClasses.Maximum, ranges.Length));
			if (ranges.Length > 0 && _mapLayer.Layer.Type == LayerType.Point)
				SymbolSize = ranges[0].Symbol.Size;

			// Object counts per range are read again on every redraw, which is how filter and
			// object-count changes update the Count column.
			_rangeStats = _mapLayer.Presentations.MatchedRadial.CountObjectsInRadialRanges(pd.LocationLayerKey, pd.MatchColumnKey,
				pd.LocationMatchColumnKey, pd.ColumnKey, ranges, pd.RangeBoundsMode, pd.UseAbsoluteValues);
			lvRanges.BeginUpdate();
			lvRanges.Items.Clear();
			for (int i = 0; i < ranges.Length; ++i)
			{
				ListViewItem item = new ListViewItem(ranges[i].LowValue.ToString());
				item.SubItems.Add(ranges[i].HighValue.ToString());
				// A range with no matching count entry shows an empty Count cell.
				item.SubItems.Add(_rangeStats != null && i < _rangeStats.Length ? _rangeStats[i].ToString() : "");
				// Each row is tinted with the fill color of its range.
				item.BackColor = ranges[i].Brush.ForeColor;
				lvRanges.Items.Add(item);
			}
			lvRanges.EndUpdate();
			_initializing = initializing;
		}

		#endregion

		#region updates

		/// <summary>
		/// Calculates the ranges anew when the description has none (after a new matching), and shows them.
		/// </summary>
		public void Recalc()
		{
			try
			{
				if (_presentationDescription.Ranges == null || _presentationDescription.Ranges.Length == 0)
					createRanges((int)nudClasses.Value);
				showRanges();
				// -1 tells listeners that the description as a whole changed.
				descriptionChanged(-1);
			}
			catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		public void UpdateDirtyState()
		{
			DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
		}

		public bool HasAnyTextboxFocus()
		{
			return nudClasses.Focused || nudSymbolSize.Focused;
		}

		public bool UpdateAfterColumnsChanged(Layer layer)
		{
			// Changes on layers unrelated to this presentation are ignored and reported as
			// handled.
			if (!_mapLayer.Layer.Equals(layer) && layer.Key != _presentationDescription.LocationLayerKey)
				return true;

			// If the value column or either match column is gone, the control re-initializes
			// without a message box and returns init's result.
			if (!_mapLayer.Layer.Columns.Exist(_presentationDescription.ColumnKey) ||
				!_mapLayer.Layer.Columns.Exist(_presentationDescription.MatchColumnKey) ||
				!_mapLayer.Map.Project.Layers[_presentationDescription.LocationLayerKey].Columns.Exist(_presentationDescription.LocationMatchColumnKey))
				return init(_mapLayer, _owner, false);

			// Only the column list is rebuilt; the flag keeps the reselection from recreating the
			// ranges.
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
			// Only a filter change on the edited map layer recounts the objects per range.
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
			try
			{
				showRanges();
				return true;
			}
			catch (Exception) { return false; }
		}

		internal int GetControlHeight(LayerType layerType)
		{
			// The height is the toolbar's bottom edge plus a 4-pixel margin, whatever the layer
			// type.
			return _toolbar.Bottom + 4;
		}

		private void descriptionChanged(int position)
		{
			if (MatchedRadialPresentationDescriptionChanged != null)
				MatchedRadialPresentationDescriptionChanged(position);
			// Dirty state is only updated once init has switched the checker on.
			if (DirtyChecker.IsActive)
				UpdateDirtyState();
		}

		#endregion

		#region event handling

		private void handle_cbLocationLayers_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_initializing || cbLocationLayers.SelectedIndex < 0)
				return;
			try
			{
				// The combo index is valid for _locationLayerKeys because both lists are filled
				// together.
				setLocationLayer((string)_locationLayerKeys[cbLocationLayers.SelectedIndex]);
				// New ranges are calculated with the current class count, so earlier bounds are
				// lost.
				createRanges((int)nudClasses.Value);
				showRanges();
				descriptionChanged(-1);
			}
			catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void handle_ranges_Changed(object sender, EventArgs e)
		{
			// Value column, absolute values and class count share this handler; any of them
			// rebuilds all ranges from scratch.
			if (_initializing || _mapLayer == null || cbColumns.SelectedIndex < 0)
				return;
			try
			{
				_presentationDescription.ColumnKey = (string)_columnKeys[cbColumns.SelectedIndex];
				_presentationDescription.UseAbsoluteValues = chkAbsoluteValues.Checked;
				createRanges((int)nudClasses.Value);
				showRanges();
				descriptionChanged(-1);
			}
			catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void handle_btnMatching_Click(object sender, EventArgs e)
		{
			// The control only raises the request; the host is expected to change the description
			// and call Recalc.
			if (AskForMatching != null)
				AskForMatching(this, EventArgs.Empty);
		}

		private void handle_size_Changed(object sender, EventArgs e)
		{
			// The size itself is not written into the description; it stays in the controls and is
			// read through UseSameSize and SymbolSize.
			if (_initializing || _mapLayer == null)
				return;
			descriptionChanged(-1);
		}

		#endregion

		#region designer code

		/// <summary>
		/// Lays out the controls; the toolbar is docked at the bottom, which GetControlHeight
		/// relies on.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblLocationLayer = new System.Windows.Forms.Label();
			this.cbLocationLayers = new System.Windows.Forms.ComboBox();
			this.btnMatching = new System.Windows.Forms.Button();
			this.lblColumn = new System.Windows.Forms.Label();
			this.cbColumns = new System.Windows.Forms.ComboBox();
			this.chkAbsoluteValues = new System.Windows.Forms.CheckBox();
			this.nudClasses = new System.Windows.Forms.NumericUpDown();
			this.lvRanges = new System.Windows.Forms.ListView();
			this.chkSameSize = new System.Windows.Forms.CheckBox();
			this.nudSymbolSize = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.nudClasses)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudSymbolSize)).BeginInit();
			this.SuspendLayout();
			this.Size = new System.Drawing.Size(260, 228);
			this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
			this._toolbar.Dock = DockStyle.Bottom;
			this._toolbar.Size = new System.Drawing.Size(260, 28);
			this._toolbar.Name = "_toolbar";
			this.Controls.Add(this._toolbar);
			this.lblLocationLayer.Location = new System.Drawing.Point(4, 8);
			this.lblLocationLayer.Size = new System.Drawing.Size(70, 16);
			this.lblLocationLayer.Text = "Locations:";
			this.cbLocationLayers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLocationLayers.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.cbLocationLayers.Location = new System.Drawing.Point(78, 4);
			this.cbLocationLayers.Size = new System.Drawing.Size(140, 21);
			this.cbLocationLayers.Name = "cbLocationLayers";
			this.btnMatching.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnMatching.Location = new System.Drawing.Point(224, 3);
			this.btnMatching.Size = new System.Drawing.Size(32, 23);
			this.btnMatching.Text = "...";
			this.btnMatching.Name = "btnMatching";
			this.lblColumn.Location = new System.Drawing.Point(4, 36);
			this.lblColumn.Size = new System.Drawing.Size(70, 16);
			this.lblColumn.Text = "Column:";
			this.cbColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbColumns.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.cbColumns.Location = new System.Drawing.Point(78, 32);
			this.cbColumns.Size = new System.Drawing.Size(178, 21);
			this.cbColumns.Name = "cbColumns";
			this.chkAbsoluteValues.Location = new System.Drawing.Point(4, 60);
			this.chkAbsoluteValues.Size = new System.Drawing.Size(140, 20);
			this.chkAbsoluteValues.Text = "Absolute values";
			this.chkAbsoluteValues.Name = "chkAbsoluteValues";
			this.nudClasses.Minimum = 1;
			this.nudClasses.Maximum = 100;
			this.nudClasses.Value = 5;
			this.nudClasses.Location = new System.Drawing.Point(150, 60);
			this.nudClasses.Size = new System.Drawing.Size(60, 20);
			this.nudClasses.Name = "nudClasses";
			this.lvRanges.View = View.Details;
			this.lvRanges.FullRowSelect = true;
			this.lvRanges.Columns.Add("From", 80);
			this.lvRanges.Columns.Add("To", 80);
			this.lvRanges.Columns.Add("Count", 60);
			this.lvRanges.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lvRanges.Location = new System.Drawing.Point(4, 86);
			this.lvRanges.Size = new System.Drawing.Size(252, 82);
			this.lvRanges.Name = "lvRanges";
			this.chkSameSize.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.chkSameSize.Location = new System.Drawing.Point(4, 174);
			this.chkSameSize.Size = new System.Drawing.Size(140, 20);
			this.chkSameSize.Text = "Same size";
			this.chkSameSize.Name = "chkSameSize";
			this.nudSymbolSize.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.nudSymbolSize.DecimalPlaces = 1;
			this.nudSymbolSize.Minimum = 0.1m;
			this.nudSymbolSize.Maximum = 100;
			this.nudSymbolSize.Value = 5;
			this.nudSymbolSize.Location = new System.Drawing.Point(150, 174);
			this.nudSymbolSize.Size = new System.Drawing.Size(70, 20);
			this.nudSymbolSize.Name = "nudSymbolSize";
			this.Controls.Add(this.lblLocationLayer);
			this.Controls.Add(this.cbLocationLayers);
			this.Controls.Add(this.btnMatching);
			this.Controls.Add(this.lblColumn);
			this.Controls.Add(this.cbColumns);
			this.Controls.Add(this.chkAbsoluteValues);
			this.Controls.Add(this.nudClasses);
			this.Controls.Add(this.lvRanges);
			this.Controls.Add(this.chkSameSize);
			this.Controls.Add(this.nudSymbolSize);
			this.MinimumSize = new System.Drawing.Size(260, 200);
			this.Size = new System.Drawing.Size(260, 228);
			this.Name = "RegRadialControl";
			((System.ComponentModel.ISupportInitialize)(this.nudClasses)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudSymbolSize)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
