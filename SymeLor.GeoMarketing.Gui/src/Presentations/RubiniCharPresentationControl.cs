/*
 * A user control that edits a description linking a map layer's objects to another point layer
 * through a pair of group columns, and lists each group value with its object count and pen
 * colour. Init reads the stored description and collects the candidate point layers. It fills in a
 * default location layer and values where they are missing, shows the list and sets the dirty
 * checker's baseline. The _initializing flag silences the handlers while code fills the controls.
 * User changes rewrite the description in place, raise the changed event and refresh the dirty
 * state. The Update methods re-run Init only when the location layer or a group column has become
 * invalid; otherwise they just redraw the list.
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
	/// Data page of the Rubini characteristics presentation: each object is joined to its location
	/// (same value in the group columns of both layers) and the line to it gets a pen by the value
	/// of the group column.
	/// </summary>
	internal class RubiniCharPresentationControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// The greatest number of group values shown by characteristics.
		/// </summary>
		private const int MaxValueCount = 1000;

		/// <summary>
		/// Fired whenever the description changed.
		/// </summary>
		public event EventHandler RubiniCharacteristicsPresentationDescriptionChanged;

		/// <summary>
		/// Fired when the user asks to choose the group columns; the host shows the matching and
		/// sets the chosen columns into the description.
		/// </summary>
		public event EventHandler AskForMatching;

		private System.Windows.Forms.Label lblLocationLayer;
		private System.Windows.Forms.ComboBox cbLocationLayers;
		private System.Windows.Forms.Button btnMatching;
		private System.Windows.Forms.ListView lvValues;
		private System.Windows.Forms.CheckBox chkDrawObjectOutlines;

		private MapLayer _mapLayer;
		private PresentationToolbar _toolbar;
		private RubiniCharacteristicsPresentationDescription _presentationDescription;
		private AttributeSizingInfo _sizingInfo = new AttributeSizingInfo();
		/// <summary>
		/// Kept parallel to cbLocationLayers.Items: combo index i shows the layer whose key is at
		/// index i, and the selection handler relies on that.
		/// </summary>
		private ArrayList _locationLayerKeys = new ArrayList();
		/// <summary>
		/// Starts true so the handlers and the description setter do nothing until Init has
		/// finished once.
		/// </summary>
		private bool _initializing = true;
		private string _initializationErrorMessage = "";

		public RubiniCharPresentationControl()
		{
			InitializeComponent();

			// When GuiManager.Instance is null these are skipped and the toolbar keeps its own
			// button defaults.
			if (GuiManager.Instance != null)
			{
				_toolbar.ButtonVisible_RangeCount = false;
				_toolbar.ButtonVisible_RangeBounds = false;
				_toolbar.ButtonVisible_Distribution = false;
				_toolbar.ButtonVisible_LoadSaveRanges = false;
				_toolbar.ButtonVisible_LegendSettings = true;
			}

			cbLocationLayers.SelectedIndexChanged += new EventHandler(handle_cbLocationLayers_SelectedIndexChanged);
			btnMatching.Click += new EventHandler(handle_btnMatching_Click);
			chkDrawObjectOutlines.CheckedChanged += new EventHandler(handle_chkDrawObjectOutlines_CheckedChanged);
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
		public RubiniCharacteristicsPresentationDescription RubiniCharacteristicsPresentationDescription
		{
			get { return _presentationDescription; }
			set
			{
				_presentationDescription = value;
				// The list is redrawn only when a map layer is set, Init has finished and the
				// description already has values; a description without values is just stored
				// until RereadDescription fills it.
				if (_mapLayer != null && !_initializing && _presentationDescription.Values != null && _presentationDescription.Values.Length > 0)
					showValues();
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public RubiniCharacteristicsPresentationDescription PresentationDescription
		{
			get { return _presentationDescription; }
		}

		public AttributeSizingInfo SizingInfo
		{
			get { return _sizingInfo; }
		}

		#endregion

		#region initialization

		/// <summary>
		/// Lower-case alias that only forwards to Init.
		/// </summary>
		public bool init(MapLayer mapLayer, bool showErrorMessage)
		{
			return Init(mapLayer, showErrorMessage);
		}

		/// <summary>
		/// Reads the presentation of the map layer; it needs another point layer of the map as locations.
		/// </summary>
		public bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			// Switched off so the filling below is not recorded as a user change; on the early
			// failure return it stays off and no baseline is set.
			DirtyChecker.IsActive = false;
			_initializing = true;
			_initializationErrorMessage = "";
			_mapLayer = mapLayer;

			// The out argument replaces the _sizingInfo instance with the one read from the layer.
			_presentationDescription = _mapLayer.Presentations.RubiniCharacteristics.GetDescription(out _sizingInfo);
			initLocationLayers();

			// Fails when the map has no other point layer or the layer has no columns, because
			// setLocationLayer reads column 0.
			if (_locationLayerKeys.Count == 0 || _mapLayer.Layer.Columns.Count == 0)
			{
				_initializationErrorMessage = GuiManager.StringTable.Get("NoPointLayerFound", _mapLayer.Layer.Name);
				if (showErrorMessage)
					MessageBox.Show(this, _initializationErrorMessage);
				_initializing = false;
				return false;
			}
			// Falls back to the first candidate when the stored location layer is gone or any of
			// the three keys checked in hasValidGroupColumns no longer exists.
			if (!_locationLayerKeys.Contains(_presentationDescription.LocationLayerKey) || !hasValidGroupColumns())
				setLocationLayer((string)_locationLayerKeys[0]);
			// Only an empty value list is rebuilt, so stored values and their pens survive.
			if (_presentationDescription.Values == null || _presentationDescription.Values.Length == 0)
				setValues();

			showValues();
			_initializing = false;

			DirtyChecker.IsActive = true;
			DirtyChecker.SetInitialData(_mapLayer, _presentationDescription, _sizingInfo);
			return true;
		}

		private bool hasValidGroupColumns()
		{
			RubiniCharacteristicsPresentationDescription pd = _presentationDescription;
			return _mapLayer.Layer.Columns.Exist(pd.GroupColumnKey)
				&& _mapLayer.Map.Project.Layers.Exist(pd.LocationLayerKey)
				&& _mapLayer.Map.Project.Layers[pd.LocationLayerKey].Columns.Exist(pd.LocationGroupColumnKey);
		}

		private void initLocationLayers()
		{
			_locationLayerKeys.Clear();
			cbLocationLayers.Items.Clear();
			foreach (MapLayer ml in _mapLayer.Map.MapLayers)
			{
				// Skips non-point layers and the map layer's own layer; a layer shown by several
				// map layers is listed once.
				if (ml.Layer.Type != LayerType.Point || ml.Layer.Equals(_mapLayer.Layer) || _locationLayerKeys.Contains(ml.Layer.Key))
					continue;
				_locationLayerKeys.Add(ml.Layer.Key);
				cbLocationLayers.Items.Add(ml.Layer.Name);
			}
		}

		/// <summary>
		/// Sets the location layer; the group columns are the first pair of columns with the same
		/// name in both layers, else the first column of each. A stored description of these takes over.
		/// </summary>
		private void setLocationLayer(string locationLayerKey)
		{
			Layer locationLayer = _mapLayer.Map.Project.Layers[locationLayerKey];
			// The map layer's columns are tried in order, and the first one whose name also exists
			// in the location layer wins. Example: columns Id, Region and Name, Region give
			// Region/Region; with no shared name, column 0 of each is used.
			string groupColumnKey = _mapLayer.Layer.Columns[0].Key;
			string locationGroupColumnKey = locationLayer.Columns[0].Key;
			for (int i = 0; i < _mapLayer.Layer.Columns.Count; ++i)
			{
				Column match = locationLayer.Columns.GetFirstColumnWithName(_mapLayer.Layer.Columns[i].Name);
				if (match != null)
				{
					groupColumnKey = _mapLayer.Layer.Columns[i].Key;
					locationGroupColumnKey = match.Key;
					break;
				}
			}
			RubiniCharacteristicsPresentationDescription stored = DialogManager.Instance.GetRubiniCharacteristicsPresentationDescription(
				_mapLayer.Layer.Key, locationLayerKey, locationGroupColumnKey, groupColumnKey);
			// The stored description is used only if it names this location layer and has values.
			// Otherwise the current description is changed in place and its values are emptied,
			// which makes callers run setValues.
			if (stored.LocationLayerKey == locationLayerKey && stored.Values != null && stored.Values.Length > 0)
			{
				_presentationDescription = stored;
				return;
			}
			_presentationDescription.LocationLayerKey = locationLayerKey;
			_presentationDescription.GroupColumnKey = groupColumnKey;
			_presentationDescription.LocationGroupColumnKey = locationGroupColumnKey;
			_presentationDescription.Values = new object[0];
		}

		/// <summary>
		/// The values of the group column, each with a pen of the default colour ramp.
		/// </summary>
		private void setValues()
		{
			bool incomplete;
			object[] values = _mapLayer.Layer.GetCharacteristicValues(_presentationDescription.GroupColumnKey, MaxValueCount, _mapLayer.Layer.ObjectCount, false, out incomplete);
			// There is one default range per value, so pen i belongs to value i. Example: 3 values
			// give ranges 0 to 2 and Pens[0..2].
			Range[] styles = SimplePresentationControl.CreateDefaultRanges(values.Length);
			_presentationDescription.Values = values;
			_presentationDescription.Pens = new RgPen[values.Length];
			for (int i = 0; i < values.Length; ++i)
				_presentationDescription.Pens[i] = styles[i].Pen;
		}

		private void showValues()
		{
			// The caller's flag is saved and restored, so setting SelectedIndex and Checked here
			// does not run their handlers and does not end an outer initialization.
			bool initializing = _initializing;
			_initializing = true;
			// IndexOf returns -1 for an unlisted key, which leaves the combo without a selection.
			cbLocationLayers.SelectedIndex = _locationLayerKeys.IndexOf(_presentationDescription.LocationLayerKey);
			chkDrawObjectOutlines.Checked = _presentationDescription.DrawObjectOutlines;
			object[] values = _presentationDescription.Values ?? new object[0];
			// Counts are matched to values by index; a missing count shows an empty cell, and a
			// row without a pen keeps the default background.
			int[] counts = _mapLayer.CountObjectsWithValues(_presentationDescription.GroupColumnKey, values);
			lvValues.BeginUpdate();
			lvValues.Items.Clear();
			for (int i = 0; i < values.Length; ++i)
			{
				ListViewItem item = new ListViewItem(values[i] == null ? "" : values[i].ToString());
				item.SubItems.Add(counts != null && i < counts.Length ? counts[i].ToString() : "");
				if (_presentationDescription.Pens != null && i < _presentationDescription.Pens.Length)
					item.BackColor = _presentationDescription.Pens[i].Color;
				lvValues.Items.Add(item);
			}
			lvValues.EndUpdate();
			_initializing = initializing;
		}

		#endregion

		#region updates

		/// <summary>
		/// Takes over a description set from outside: a description without values (after a new
		/// matching) gets the values of its group column.
		/// </summary>
		public void RereadDescription()
		{
			// Errors are shown through HandleUnexpectedException and not rethrown to the host.
			try
			{
				if (_presentationDescription.Values == null || _presentationDescription.Values.Length == 0)
					setValues();
				showValues();
				descriptionChanged();
			}
			catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		public void UpdateDirtyState()
		{
			DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
		}

		public bool HasAnyTextboxFocus()
		{
			// Always false, since this page has no text box.
			return false;
		}

		public bool UpdateAfterColumnsChanged()
		{
			if (_mapLayer == null)
				return true;
			// A full re-init runs only when a group column or the location layer has gone; it
			// shows no message box, and a failure is reported through the return value and
			// InitializationErrorMessage.
			if (!hasValidGroupColumns())
				return Init(_mapLayer, false);
			return true;
		}

		public bool UpdateAfterMapContentChanged()
		{
			return updateLocationLayers();
		}

		public bool UpdateAfterProjectContentChanged()
		{
			return updateLocationLayers();
		}

		private bool updateLocationLayers()
		{
			if (_mapLayer == null)
				return true;
			// Set while the combo items are cleared and refilled, so the selection changes this
			// causes reach no handler.
			_initializing = true;
			initLocationLayers();
			_initializing = false;
			// If the current location layer is still listed and valid, only the list is redrawn
			// and the description stays as it is.
			if (!_locationLayerKeys.Contains(_presentationDescription.LocationLayerKey) || !hasValidGroupColumns())
				return Init(_mapLayer, false);
			showValues();
			return true;
		}

		public bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
		{
			// Changes to any other map layer are ignored and return true.
			if (mapLayer == null || _mapLayer == null || !_mapLayer.Equals(mapLayer))
				return true;
			return updateObjectCounts();
		}

		public bool UpdateAfterLayerObjectCountChanged(Layer layer)
		{
			if (layer == null || _mapLayer == null || !_mapLayer.Layer.Equals(layer))
				return true;
			return updateObjectCounts();
		}

		private bool updateObjectCounts()
		{
			// Any exception while recounting makes the method return false instead of throwing.
			try
			{
				showValues();
				return true;
			}
			catch (Exception) { return false; }
		}

		private void descriptionChanged()
		{
			// Listeners are told first; the dirty state is compared only while the checker is
			// active.
			if (RubiniCharacteristicsPresentationDescriptionChanged != null)
				RubiniCharacteristicsPresentationDescriptionChanged(this, EventArgs.Empty);
			if (DirtyChecker.IsActive)
				UpdateDirtyState();
		}

		#endregion

		#region event handling

		private void handle_cbLocationLayers_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Ignores changes made by code and the -1 index of a cleared combo.
			if (_initializing || cbLocationLayers.SelectedIndex < 0)
				return;
			try
			{
				setLocationLayer((string)_locationLayerKeys[cbLocationLayers.SelectedIndex]);
				if (_presentationDescription.Values == null || _presentationDescription.Values.Length == 0)
					setValues();
				showValues();
				descriptionChanged();
			}
			catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void handle_btnMatching_Click(object sender, EventArgs e)
		{
			// Only raises the event; the host chooses the columns, puts them into the description
			// and can then call RereadDescription.
			if (AskForMatching != null)
				AskForMatching(this, EventArgs.Empty);
		}

		private void handle_chkDrawObjectOutlines_CheckedChanged(object sender, EventArgs e)
		{
			if (_initializing)
				return;
			// The flag is written straight into the shared description object, which also changes
			// what the PresentationDescription getter returns.
			_presentationDescription.DrawObjectOutlines = chkDrawObjectOutlines.Checked;
			descriptionChanged();
		}

		#endregion

		#region designer code

		/// <summary>
		/// Fixed layout: the toolbar is docked at the bottom, the list stretches with the control,
		/// and the check box stays anchored to the bottom left.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblLocationLayer = new System.Windows.Forms.Label();
			this.cbLocationLayers = new System.Windows.Forms.ComboBox();
			this.btnMatching = new System.Windows.Forms.Button();
			this.lvValues = new System.Windows.Forms.ListView();
			this.chkDrawObjectOutlines = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			this.Size = new System.Drawing.Size(250, 183);
			this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
			this._toolbar.Dock = DockStyle.Bottom;
			this._toolbar.Size = new System.Drawing.Size(250, 28);
			this._toolbar.Name = "_toolbar";
			this.Controls.Add(this._toolbar);
			this.lblLocationLayer.Location = new System.Drawing.Point(4, 8);
			this.lblLocationLayer.Size = new System.Drawing.Size(70, 16);
			this.lblLocationLayer.Text = "Locations:";
			this.cbLocationLayers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLocationLayers.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.cbLocationLayers.Location = new System.Drawing.Point(78, 4);
			this.cbLocationLayers.Size = new System.Drawing.Size(130, 21);
			this.cbLocationLayers.Name = "cbLocationLayers";
			this.btnMatching.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnMatching.Location = new System.Drawing.Point(214, 3);
			this.btnMatching.Size = new System.Drawing.Size(32, 23);
			this.btnMatching.Text = "...";
			this.btnMatching.Name = "btnMatching";
			this.lvValues.View = View.Details;
			this.lvValues.FullRowSelect = true;
			this.lvValues.Columns.Add("Value", 150);
			this.lvValues.Columns.Add("Count", 60);
			this.lvValues.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lvValues.Location = new System.Drawing.Point(4, 32);
			this.lvValues.Size = new System.Drawing.Size(242, 94);
			this.lvValues.Name = "lvValues";
			this.chkDrawObjectOutlines.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.chkDrawObjectOutlines.Location = new System.Drawing.Point(4, 132);
			this.chkDrawObjectOutlines.Size = new System.Drawing.Size(200, 20);
			this.chkDrawObjectOutlines.Text = "Draw object outlines";
			this.chkDrawObjectOutlines.Name = "chkDrawObjectOutlines";
			this.Controls.Add(this.lblLocationLayer);
			this.Controls.Add(this.cbLocationLayers);
			this.Controls.Add(this.btnMatching);
			this.Controls.Add(this.lvValues);
			this.Controls.Add(this.chkDrawObjectOutlines);
			this.MinimumSize = new System.Drawing.Size(250, 155);
			this.Size = new System.Drawing.Size(250, 183);
			this.Name = "RubiniCharPresentationControl";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
