/*
 * Lets the user choose another point layer of the same map as locations, a length unit and a class
 * count, and lists the distance ranges that result with the number of objects in each. Init reads
 * the layer's current description. If its location layer is not in the map or it has no ranges,
 * init falls back to the first other point layer, and it fails when there is none. Control events
 * rebuild ranges through the map layer's presentation API (createRanges), redisplay them
 * (showRanges), then raise the change event and refresh the dirty state. The _initializing flag
 * stops those handlers while code itself sets the controls, and showRanges saves and restores the
 * flag so it works from either state.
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
	/// Data page of the Distance to next location presentation: the objects fall into classes by
	/// their distance to the next object of a location layer of the same map.
	/// </summary>
	internal class DistanceToLocationControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Carries the index of the changed range; every call in this control passes -1.
		/// </summary>
		public delegate void PositionAwareEventHandler(int position);

		/// <summary>
		/// Fired whenever the description changed; the position is the index of the changed range or -1.
		/// </summary>
		public event PositionAwareEventHandler DistanceToNextLocationPresentationDescriptionChanged;

		private System.Windows.Forms.Label lblLocationLayer;
		private System.Windows.Forms.ComboBox cbLocationLayers;
		private System.Windows.Forms.ComboBox cbLengthUnits;
		private System.Windows.Forms.NumericUpDown nudClasses;
		private System.Windows.Forms.ListView lvRanges;
		private System.Windows.Forms.CheckBox chkSameSize;
		private System.Windows.Forms.NumericUpDown nudSymbolSize;

		private MapLayer _mapLayer;
		private PresentationToolbar _toolbar;
		private Control _owner;
		private string _layerMode = "RgBrush";
		private DistanceToNextLocationPresentationDescription _presentationDescription = DistanceToNextLocationPresentationDescription.CreateDefault();
		private AttributeSizingInfo _sizingInfo = new AttributeSizingInfo();
		/// <summary>
		/// Object count per range from the last showRanges call; empty until then.
		/// </summary>
		private int[] _rangeStats = new int[0];
		/// <summary>
		/// Kept parallel to cbLocationLayers.Items, so a combo index is also an index into this
		/// list.
		/// </summary>
		private ArrayList _locationLayerKeys = new ArrayList();
		/// <summary>
		/// Starts true so control values set before init finishes fire no handler work.
		/// </summary>
		private bool _initializing = true;
		private string _initializationErrorMessage = "";

		/// <summary>
		/// cbLengthUnits gets its items in this same order, so a combo index maps straight back to
		/// a unit and Array.IndexOf maps a unit to its index.
		/// </summary>
		private static readonly GeoLengthUnit[] LengthUnits = (GeoLengthUnit[])Enum.GetValues(typeof(GeoLengthUnit));

		public DistanceToLocationControl()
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

			foreach (GeoLengthUnit unit in LengthUnits)
				cbLengthUnits.Items.Add(unit.ToString());

			// Unit and class-count changes both rebuild the ranges, while the size controls only
			// report a change.
			cbLocationLayers.SelectedIndexChanged += new EventHandler(handle_cbLocationLayers_SelectedIndexChanged);
			cbLengthUnits.SelectedIndexChanged += new EventHandler(handle_ranges_Changed);
			nudClasses.ValueChanged += new EventHandler(handle_ranges_Changed);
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
		public DistanceToNextLocationPresentationDescription DistanceToNextLocationPresentationDescription
		{
			get { return _presentationDescription; }
			set
			{
				_presentationDescription = value;
				if (_mapLayer != null && !_initializing)
					showRanges();
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public DistanceToNextLocationPresentationDescription PresentationDescription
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
			// Clamped to the spinner's 0.1 to 100 range, so 250 becomes 100 instead of making
			// NumericUpDown throw.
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
		/// Reads the presentation of the map layer; it needs another point layer in the map as locations.
		/// </summary>
		public bool init(MapLayer mapLayer, Control owner, bool showErrorMessage)
		{
			// Dirty tracking is off while loading, then switched on with the loaded state as its
			// baseline at the end.
			DirtyChecker.IsActive = false;
			_initializing = true;
			_initializationErrorMessage = "";
			_mapLayer = mapLayer;
			_owner = owner;

			// Also fills _sizingInfo through the out parameter.
			_presentationDescription = _mapLayer.Presentations.DistanceToNextLocation.GetDescription(out _sizingInfo);
			initLocationLayers();

			// Recovery path: the stored location layer is no longer a candidate, or there are no
			// ranges to show.
			if (!_locationLayerKeys.Contains(_presentationDescription.LocationLayerKey)
				|| _presentationDescription.Ranges == null || _presentationDescription.Ranges.Length == 0)
			{
				if (_locationLayerKeys.Count == 0)
				{
					_initializationErrorMessage = GuiManager.StringTable.Get("NoPointLayerFound", _mapLayer.Layer.Name);
					if (showErrorMessage)
						MessageBox.Show(_owner, _initializationErrorMessage, GuiManager.StringTable.Get("NoPointLayerFound"));
					_initializing = false;
					// Returns with _initializing cleared but DirtyChecker still inactive.
					return false;
				}
				// The first candidate in map layer order.
				setLocationLayer((string)_locationLayerKeys[0]);
			}

			// The size controls apply only to point layers.
			bool points = _mapLayer.Layer.Type == LayerType.Point;
			chkSameSize.Visible = points;
			nudSymbolSize.Visible = points;
			showRanges();
			_initializing = false;

			DirtyChecker.IsActive = true;
			DirtyChecker.SetInitialData(_mapLayer, _presentationDescription, _sizingInfo);
			return true;
		}

		/// <summary>
		/// The point layers of the map other than the presented one.
		/// </summary>
		private void initLocationLayers()
		{
			_locationLayerKeys.Clear();
			cbLocationLayers.Items.Clear();
			foreach (MapLayer ml in _mapLayer.Map.MapLayers)
			{
				// Skips non-point layers, the presented layer itself, and any layer key already
				// listed.
				if (ml.Layer.Type != LayerType.Point || ml.Layer.Equals(_mapLayer.Layer) || _locationLayerKeys.Contains(ml.Layer.Key))
					continue;
				_locationLayerKeys.Add(ml.Layer.Key);
				cbLocationLayers.Items.Add(ml.Layer.Name);
			}
		}

		/// <summary>
		/// Takes a stored description of the location layer, else calculates new ranges.
		/// </summary>
		private void setLocationLayer(string locationLayerKey)
		{
			DistanceToNextLocationPresentationDescription stored =
				DialogManager.Instance.GetDistanceToNextLocationPresentationDescription(_mapLayer.Layer.Key, locationLayerKey);
			// A description stored for this location layer replaces the current one; otherwise the
			// current one is changed in place with the new key, a reset bounds mode and freshly
			// calculated ranges.
			if (stored.LocationLayerKey == locationLayerKey)
			{
				_presentationDescription = stored;
				return;
			}
			_presentationDescription.LocationLayerKey = locationLayerKey;
			_presentationDescription.RangeBoundsMode = RangeBoundsMode.GreaterEqualA_SmallerB;
			// Class count derived from the layer's object count by GuiTools.
			createRanges(GuiTools.GetPresentationClassCount(_mapLayer.Layer.ObjectCount));
		}

		private void createRanges(int count)
		{
			CreateRangesResult result = _mapLayer.Presentations.DistanceToNextLocation.CreateRanges(_presentationDescription.LocationLayerKey,
				_presentationDescription.LengthUnits, RangeCalcMode.Natural, _presentationDescription.RangeBoundsMode, count);
			// Uses the shorter of the two arrays, and 0 when LowValues is null; 5 lows and 4 highs
			// give 4 ranges.
			int length = result.LowValues == null ? 0 : Math.Min(result.LowValues.Length, result.HighValues.Length);
			// Default ranges supply the styles, and only the bounds are overwritten below.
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
			// Setting SelectedIndex and Value below would otherwise run the handlers and
			// recalculate the ranges.
			bool initializing = _initializing;
			_initializing = true;
			// IndexOf gives -1 when the key is not listed, which clears the selection.
			cbLocationLayers.SelectedIndex = _locationLayerKeys.IndexOf(_presentationDescription.LocationLayerKey);
			cbLengthUnits.SelectedIndex = Array.IndexOf(LengthUnits, _presentationDescription.LengthUnits);
			Range[] ranges = _presentationDescription.Ranges ?? new Range[0];
			// Clamped to 1..100, so an empty range list shows 1 and 120 ranges show 100.
			nudClasses.Value = Math.Max(nudClasses.Minimum, Math.Min(nudClasses.Maximum, ranges.Length));
			if (ranges.Length > 0 && _mapLayer.Layer.Type == LayerType.Point)
				SymbolSize = ranges[0].Symbol.Size;

			// Counts are recalculated on every display, which is how filter and object-count
			// updates refresh them.
			_rangeStats = _mapLayer.Presentations.DistanceToNextLocation.CountObjectsInRanges(_presentationDescription.LocationLayerKey,
				_presentationDescription.LengthUnits, ranges, _presentationDescription.RangeBoundsMode);
			lvRanges.BeginUpdate();
			lvRanges.Items.Clear();
			for (int i = 0; i < ranges.Length; ++i)
			{
				ListViewItem item = new ListViewItem(ranges[i].LowValue.ToString());
				item.SubItems.Add(ranges[i].HighValue.ToString());
				// Blank count when the statistics are null or shorter than the range list.
				item.SubItems.Add(_rangeStats != null && i < _rangeStats.Length ? _rangeStats[i].ToString() : "");
				item.BackColor = ranges[i].Brush.ForeColor;
				lvRanges.Items.Add(item);
			}
			lvRanges.EndUpdate();
			_initializing = initializing;
		}

		#endregion

		#region updates

		public void UpdateDirtyState()
		{
			DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
		}

		public bool HasAnyTextboxFocus()
		{
			return nudClasses.Focused || nudSymbolSize.Focused;
		}

		/// <summary>
		/// The location layer may have left the project; then the control is initialized anew.
		/// </summary>
		public bool UpdateAfterProjectContentChanged()
		{
			// Nothing loaded yet, so there is nothing to update and it reports success.
			if (_mapLayer == null)
				return true;
			return updateLocationLayers();
		}

		public bool UpdateAfterMapContentChanged(Map map)
		{
			if (_mapLayer == null || map == null || !_mapLayer.Map.Equals(map))
				return true;
			return updateLocationLayers();
		}

		private bool updateLocationLayers()
		{
			_initializing = true;
			initLocationLayers();
			_initializing = false;
			// When the location layer has left the map, a full init runs without a message box and
			// its result is returned.
			if (!_locationLayerKeys.Contains(_presentationDescription.LocationLayerKey))
				return init(_mapLayer, _owner, false);
			showRanges();
			return true;
		}

		public bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
		{
			// Changes to other map layers are ignored and reported as success.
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
			try
			{
				// A failure while redisplaying is reported as false instead of thrown.
				showRanges();
				return true;
			}
			catch (Exception) { return false; }
		}

		internal int GetControlHeight(LayerType layerType)
		{
			// The layer type is not used; the height ends 4 pixels below the bottom-docked
			// toolbar.
			return _toolbar.Bottom + 4;
		}

		private void descriptionChanged(int position)
		{
			if (DistanceToNextLocationPresentationDescriptionChanged != null)
				DistanceToNextLocationPresentationDescriptionChanged(position);
			// Listeners are notified first, and the dirty state is refreshed only once init has
			// activated DirtyChecker.
			if (DirtyChecker.IsActive)
				UpdateDirtyState();
		}

		#endregion

		#region event handling

		private void handle_cbLocationLayers_SelectedIndexChanged(object sender, EventArgs e)
		{
			// SelectedIndex is -1 after the combo is cleared or the key is missing.
			if (_initializing || cbLocationLayers.SelectedIndex < 0)
				return;
			try
			{
				setLocationLayer((string)_locationLayerKeys[cbLocationLayers.SelectedIndex]);
				showRanges();
				descriptionChanged(-1);
			}
			catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void handle_ranges_Changed(object sender, EventArgs e)
		{
			if (_initializing || _mapLayer == null || cbLengthUnits.SelectedIndex < 0)
				return;
			try
			{
				// Any unit or class-count change recalculates all ranges, which replaces the
				// current bounds.
				_presentationDescription.LengthUnits = LengthUnits[cbLengthUnits.SelectedIndex];
				createRanges((int)nudClasses.Value);
				showRanges();
				descriptionChanged(-1);
			}
			catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void handle_size_Changed(object sender, EventArgs e)
		{
			if (_initializing || _mapLayer == null)
				return;
			// Size changes keep the ranges; listeners read UseSameSize and SymbolSize.
			descriptionChanged(-1);
		}

		#endregion

		#region designer code

		/// <summary>
		/// The toolbar is docked at the bottom, which GetControlHeight relies on.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblLocationLayer = new System.Windows.Forms.Label();
			this.cbLocationLayers = new System.Windows.Forms.ComboBox();
			this.cbLengthUnits = new System.Windows.Forms.ComboBox();
			this.nudClasses = new System.Windows.Forms.NumericUpDown();
			this.lvRanges = new System.Windows.Forms.ListView();
			this.chkSameSize = new System.Windows.Forms.CheckBox();
			this.nudSymbolSize = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.nudClasses)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudSymbolSize)).BeginInit();
			this.SuspendLayout();
			this.Size = new System.Drawing.Size(256, 226);
			this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
			this._toolbar.Dock = DockStyle.Bottom;
			this._toolbar.Size = new System.Drawing.Size(256, 28);
			this._toolbar.Name = "_toolbar";
			this.Controls.Add(this._toolbar);
			this.lblLocationLayer.Location = new System.Drawing.Point(4, 8);
			this.lblLocationLayer.Size = new System.Drawing.Size(70, 16);
			this.lblLocationLayer.Text = "Locations:";
			this.cbLocationLayers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLocationLayers.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.cbLocationLayers.Location = new System.Drawing.Point(78, 4);
			this.cbLocationLayers.Size = new System.Drawing.Size(172, 21);
			this.cbLocationLayers.Name = "cbLocationLayers";
			this.cbLengthUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLengthUnits.Location = new System.Drawing.Point(4, 32);
			this.cbLengthUnits.Size = new System.Drawing.Size(100, 21);
			this.cbLengthUnits.Name = "cbLengthUnits";
			this.nudClasses.Minimum = 1;
			this.nudClasses.Maximum = 100;
			this.nudClasses.Value = 5;
			this.nudClasses.Location = new System.Drawing.Point(110, 32);
			this.nudClasses.Size = new System.Drawing.Size(60, 20);
			this.nudClasses.Name = "nudClasses";
			this.lvRanges.View = View.Details;
			this.lvRanges.FullRowSelect = true;
			this.lvRanges.Columns.Add("From", 80);
			this.lvRanges.Columns.Add("To", 80);
			this.lvRanges.Columns.Add("Count", 60);
			this.lvRanges.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lvRanges.Location = new System.Drawing.Point(4, 60);
			this.lvRanges.Size = new System.Drawing.Size(246, 106);
			this.lvRanges.Name = "lvRanges";
			this.chkSameSize.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.chkSameSize.Location = new System.Drawing.Point(4, 172);
			this.chkSameSize.Size = new System.Drawing.Size(140, 20);
			this.chkSameSize.Text = "Same size";
			this.chkSameSize.Name = "chkSameSize";
			this.nudSymbolSize.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.nudSymbolSize.DecimalPlaces = 1;
			this.nudSymbolSize.Minimum = 0.1m;
			this.nudSymbolSize.Maximum = 100;
			this.nudSymbolSize.Value = 5;
			this.nudSymbolSize.Location = new System.Drawing.Point(150, 172);
			this.nudSymbolSize.Size = new System.Drawing.Size(70, 20);
			this.nudSymbolSize.Name = "nudSymbolSize";
			this.Controls.Add(this.lblLocationLayer);
			this.Controls.Add(this.cbLocationLayers);
			this.Controls.Add(this.cbLengthUnits);
			this.Controls.Add(this.nudClasses);
			this.Controls.Add(this.lvRanges);
			this.Controls.Add(this.chkSameSize);
			this.Controls.Add(this.nudSymbolSize);
			this.MinimumSize = new System.Drawing.Size(256, 198);
			this.Size = new System.Drawing.Size(256, 226);
			this.Name = "DistanceToLocationControl";
			((System.ComponentModel.ISupportInitialize)(this.nudClasses)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudSymbolSize)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
