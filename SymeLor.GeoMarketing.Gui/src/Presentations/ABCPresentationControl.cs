/*
 * The page works on one map layer's ABC description. init reads the description, lists the layer's
 * numeric columns and makes sure there are exactly three ranges, then shows the two limits and the
 * object count of each class. Changes to the column, the limits or the size go through handlers
 * that do nothing while _initializing is set. The handlers edit the description, refresh the list
 * and report through AbcPresentationDescriptionChanged and DirtyChecker. Init or init must run
 * with a layer before any edit has an effect, because setting MapLayer alone loads nothing.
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
	/// Data page of the ABC presentation: the objects of a numeric column fall into the classes A, B
	/// and C by their cumulated share of the column total; the two limits between the classes are in
	/// percent.
	/// </summary>
	internal class ABCPresentationControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// A stored description whose ColumnKey equals this key is treated as having no column, and
		/// setColumn then builds default ranges instead.
		/// </summary>
		private const string NullColumnKey = "-2147483648";

		public delegate void PositionAwareEventHandler(int position);

		/// <summary>
		/// Fired whenever the description changed; the position is the index of the changed range or -1.
		/// </summary>
		public event PositionAwareEventHandler AbcPresentationDescriptionChanged;

		private System.Windows.Forms.Label lblColumn;
		private System.Windows.Forms.ComboBox cbColumns;
		private System.Windows.Forms.Label lblLimits;
		private System.Windows.Forms.NumericUpDown nudLimitAB;
		private System.Windows.Forms.NumericUpDown nudLimitBC;
		private System.Windows.Forms.ListView lvRanges;
		private System.Windows.Forms.CheckBox chkSameSize;
		private System.Windows.Forms.NumericUpDown nudSymbolSize;

		private MapLayer _mapLayer;
		private PresentationToolbar _toolbar;
		private AbcPresentationDescription _presentationDescription = AbcPresentationDescription.CreateDefault();
		private AttributeSizingInfo _sizingInfo = new AttributeSizingInfo();
		private int[] _rangeStats = new int[0];
		/// <summary>
		/// The keys run in parallel with cbColumns.Items, so the combo box index of a column is
		/// also its index here.
		/// </summary>
		private ArrayList _columnKeys = new ArrayList();
		/// <summary>
		/// The flag starts as true, so control events raised before init finishes change nothing.
		/// </summary>
		private bool _initializing = true;
		private string _initializationErrorMessage = "";

		public ABCPresentationControl()
		{
			InitializeComponent();

			// With no GuiManager instance, the toolbar keeps its default button visibility.
			if (GuiManager.Instance != null)
			{
				_toolbar.ButtonVisible_RangeCount = false;
				_toolbar.ButtonVisible_RangeBounds = false;
				_toolbar.ButtonVisible_Distribution = false;
				_toolbar.ButtonVisible_LoadSaveRanges = false;
				_toolbar.ButtonVisible_LegendSettings = true;
			}

			cbColumns.SelectedIndexChanged += new EventHandler(handle_cbColumns_SelectedIndexChanged);
			nudLimitAB.ValueChanged += new EventHandler(handle_limits_ValueChanged);
			nudLimitBC.ValueChanged += new EventHandler(handle_limits_ValueChanged);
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

		public string InitializationErrorMessage
		{
			get { return _initializationErrorMessage; }
		}

		public PresentationToolbar Toolbar
		{
			get { return _toolbar; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AbcPresentationDescription AbcPresentationDescription
		{
			get { return _presentationDescription; }
			// The new description is shown only when a layer is set and init has finished.
			// Otherwise it is only stored.
			set
			{
				_presentationDescription = value;
				if (_mapLayer != null && !_initializing)
					showRanges();
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AbcPresentationDescription PresentationDescription
		{
			get { return _presentationDescription; }
		}

		public AttributeSizingInfo SizingInfo
		{
			get { return _sizingInfo; }
		}

		/// <summary>
		/// Object count of each class.
		/// </summary>
		public int[] RangeStats
		{
			get { return _rangeStats; }
		}

		/// <summary>
		/// True when all symbols of a point layer get the one SymbolSize.
		/// </summary>
		public bool UseSameSize
		{
			get { return chkSameSize.Checked; }
			set { chkSameSize.Checked = value; }
		}

		public float SymbolSize
		{
			get { return (float)nudSymbolSize.Value; }
			// The value is clamped into the control's range of 0.1 to 100, because NumericUpDown
			// throws for values outside it. For example, 250 becomes 100.
			set { nudSymbolSize.Value = Math.Max(nudSymbolSize.Minimum, Math.Min(nudSymbolSize.Maximum, (decimal)value)); }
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
			// Dirty checking is off while the controls are filled and is switched back on with the
			// initial data once loading succeeds.
			DirtyChecker.IsActive = false;
			_initializing = true;
			_initializationErrorMessage = "";

			_presentationDescription = _mapLayer.Presentations.Abc.GetDescription(out _sizingInfo);
			initColumns();

			// The page falls back to another column when the stored column no longer exists, is
			// not numeric, or the ranges are not exactly three.
			if (!_mapLayer.Layer.Columns.Exist(_presentationDescription.ColumnKey)
				|| !_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].IsNumeric
				|| _presentationDescription.Ranges == null || _presentationDescription.Ranges.Length != 3)
			{
				if (_columnKeys.Count == 0)
				{
					_initializationErrorMessage = GuiManager.StringTable.Get("NoNumericColumnFound", _mapLayer.Layer.Name);
					if (showErrorMessage)
						MessageBox.Show(this, _initializationErrorMessage, GuiManager.StringTable.Get("NoNumericColumnFoundHeader"));
					_initializing = false;
					return false;
				}
				// The first numeric column in layer order is used.
				setColumn((string)_columnKeys[0]);
			}

			// IndexOf gives -1 for a key that is not listed, which leaves the combo box without a
			// selection. Because _initializing is set, this assignment does not run setColumn
			// again.
			cbColumns.SelectedIndex = _columnKeys.IndexOf(_presentationDescription.ColumnKey);
			bool points = _mapLayer.Layer.Type == LayerType.Point;
			chkSameSize.Visible = points;
			nudSymbolSize.Visible = points;
			// For point layers, the size shown is the symbol size of class A.
			if (points)
				SymbolSize = _presentationDescription.Ranges[0].Symbol.Size;
			showRanges();
			_initializing = false;

			DirtyChecker.IsActive = true;
			DirtyChecker.SetInitialData(_mapLayer, _presentationDescription, _sizingInfo);
			return true;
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
		/// Takes a stored description of the column, else the classes 0-25, 25-50 and 50-100 percent.
		/// </summary>
		private void setColumn(string columnKey)
		{
			// The stored description is looked up by layer key and column key.
			AbcPresentationDescription stored = DialogManager.Instance.GetAbcPresentationDescription(_mapLayer.Layer.Key, columnKey);
			if (stored.ColumnKey != NullColumnKey)
			{
				_presentationDescription = stored;
				return;
			}
			Range[] ranges = SimplePresentationControl.CreateDefaultRanges(3);
			ranges[0].LowValue = 0m;
			ranges[0].HighValue = 25m;
			ranges[1].LowValue = 25m;
			ranges[1].HighValue = 50m;
			ranges[2].LowValue = 50m;
			ranges[2].HighValue = 100m;
			// The default case edits the current description object in place instead of creating a
			// new one.
			_presentationDescription.ColumnKey = columnKey;
			_presentationDescription.RangeBoundsMode = RangeBoundsMode.GreaterEqualA_SmallerB;
			_presentationDescription.Ranges = ranges;
		}

		private void showRanges()
		{
			Range[] ranges = _presentationDescription.Ranges ?? new Range[0];
			// The counts are fetched from the layer again each time the ranges are shown.
			_rangeStats = _mapLayer.Presentations.Abc.CountObjectsInAbcRanges(_presentationDescription.ColumnKey, ranges, _presentationDescription.RangeBoundsMode);

			// The previous value of _initializing is saved and restored, not simply cleared.
			// Writing the limits then does not re-enter handle_limits_ValueChanged, and a call
			// from init stays in initializing mode afterwards.
			bool initializing = _initializing;
			_initializing = true;
			if (ranges.Length == 3)
			{
				// The limit of each pair is the high value of the lower class, clamped to the
				// range of 0 to 100.
				nudLimitAB.Value = Math.Max(nudLimitAB.Minimum, Math.Min(nudLimitAB.Maximum, ranges[0].HighValue));
				nudLimitBC.Value = Math.Max(nudLimitBC.Minimum, Math.Min(nudLimitBC.Maximum, ranges[1].HighValue));
			}
			lvRanges.BeginUpdate();
			lvRanges.Items.Clear();
			for (int i = 0; i < ranges.Length; ++i)
			{
				// The class letter comes from the index: 0 is A, 1 is B and 2 is C.
				ListViewItem item = new ListViewItem(((char)('A' + i)).ToString());
				item.SubItems.Add(ranges[i].LowValue.ToString() + " - " + ranges[i].HighValue.ToString() + " %");
				// The count cell stays empty when there are fewer counts than ranges.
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
			return nudLimitAB.Focused || nudLimitBC.Focused || nudSymbolSize.Focused;
		}

		public bool UpdateAfterColumnsChanged(Layer layer)
		{
			// A change to another layer does not concern this page, so it reports success.
			if (!_mapLayer.Layer.Equals(layer))
				return true;

			// When the current column has gone or is no longer numeric, the page loads again
			// without a message box. The result tells whether a presentation is still possible.
			if (!_mapLayer.Layer.Columns.Exist(_presentationDescription.ColumnKey) ||
				!_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].IsNumeric)
				return init(false);

			// Otherwise only the column list is rebuilt, and the selection is kept silently.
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

		/// <summary>
		/// Any exception while counting turns into false.
		/// </summary>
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
			// The height reaches to the bottom of the toolbar plus a margin of 4 pixels, and it is
			// the same for every layer type.
			return _toolbar.Bottom + 4;
		}

		private void descriptionChanged(int position)
		{
			if (AbcPresentationDescriptionChanged != null)
				AbcPresentationDescriptionChanged(position);
			if (DirtyChecker.IsActive)
				UpdateDirtyState();
		}

		#endregion

		#region event handling

		private void handle_cbColumns_SelectedIndexChanged(object sender, EventArgs e)
		{
			// An index of -1 means the selection was cleared, so there is no column to take.
			if (_initializing || cbColumns.SelectedIndex < 0)
				return;
			try
			{
				setColumn((string)_columnKeys[cbColumns.SelectedIndex]);
				showRanges();
				descriptionChanged(-1);
			}
			catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		/// <summary>
		/// The limit A/B is the high value of A and the low value of B; the limit B/C likewise; the
		/// first limit never passes the second.
		/// </summary>
		private void handle_limits_ValueChanged(object sender, EventArgs e)
		{
			if (_initializing || _mapLayer == null || _presentationDescription.Ranges.Length != 3)
				return;
			try
			{
				// For example, if A/B is raised to 60 while B/C is 50, then B/C follows to 60. If
				// B/C is lowered to 40 while A/B is 50, then A/B follows to 40. Setting the other
				// control runs this handler once more first, with equal values.
				if (nudLimitAB.Value > nudLimitBC.Value)
				{
					if (sender == nudLimitAB)
						nudLimitBC.Value = nudLimitAB.Value;
					else
						nudLimitAB.Value = nudLimitBC.Value;
				}
				// The limits are written straight into the description's range array, so each pair
				// of neighbouring bounds stays equal.
				Range[] ranges = _presentationDescription.Ranges;
				ranges[0].HighValue = nudLimitAB.Value;
				ranges[1].LowValue = nudLimitAB.Value;
				ranges[1].HighValue = nudLimitBC.Value;
				ranges[2].LowValue = nudLimitBC.Value;
				showRanges();
				// Position 0 reports the A/B limit and position 1 the B/C limit.
				descriptionChanged(sender == nudLimitAB ? 0 : 1);
			}
			catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void handle_size_Changed(object sender, EventArgs e)
		{
			if (_initializing || _mapLayer == null)
				return;
			// The size is not written into the description here; the change is only reported, with
			// position -1. Readers take it from UseSameSize and SymbolSize.
			descriptionChanged(-1);
		}

		#endregion

		#region designer code

		/// <summary>
		/// The toolbar is docked at the bottom, and GetControlHeight relies on that. The two limit
		/// controls allow 0 to 100 with two decimals.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblColumn = new System.Windows.Forms.Label();
			this.cbColumns = new System.Windows.Forms.ComboBox();
			this.lblLimits = new System.Windows.Forms.Label();
			this.nudLimitAB = new System.Windows.Forms.NumericUpDown();
			this.nudLimitBC = new System.Windows.Forms.NumericUpDown();
			this.lvRanges = new System.Windows.Forms.ListView();
			this.chkSameSize = new System.Windows.Forms.CheckBox();
			this.nudSymbolSize = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.nudLimitAB)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudLimitBC)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudSymbolSize)).BeginInit();
			this.SuspendLayout();
			this.Size = new System.Drawing.Size(264, 228);
			this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
			this._toolbar.Dock = DockStyle.Bottom;
			this._toolbar.Size = new System.Drawing.Size(264, 28);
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
			this.lblLimits.Location = new System.Drawing.Point(4, 36);
			this.lblLimits.Size = new System.Drawing.Size(70, 16);
			this.lblLimits.Text = "A/B, B/C %:";
			this.nudLimitAB.DecimalPlaces = 2;
			this.nudLimitAB.Maximum = 100;
			this.nudLimitAB.Location = new System.Drawing.Point(78, 32);
			this.nudLimitAB.Size = new System.Drawing.Size(70, 20);
			this.nudLimitAB.Name = "nudLimitAB";
			this.nudLimitBC.DecimalPlaces = 2;
			this.nudLimitBC.Maximum = 100;
			this.nudLimitBC.Location = new System.Drawing.Point(154, 32);
			this.nudLimitBC.Size = new System.Drawing.Size(70, 20);
			this.nudLimitBC.Name = "nudLimitBC";
			this.lvRanges.View = View.Details;
			this.lvRanges.FullRowSelect = true;
			this.lvRanges.Columns.Add("", 30);
			this.lvRanges.Columns.Add("%", 130);
			this.lvRanges.Columns.Add("Count", 60);
			this.lvRanges.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lvRanges.Location = new System.Drawing.Point(4, 60);
			this.lvRanges.Size = new System.Drawing.Size(254, 108);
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
			this.nudSymbolSize.Value = 3;
			this.nudSymbolSize.Location = new System.Drawing.Point(154, 174);
			this.nudSymbolSize.Size = new System.Drawing.Size(70, 20);
			this.nudSymbolSize.Name = "nudSymbolSize";
			this.Controls.Add(this.lblColumn);
			this.Controls.Add(this.cbColumns);
			this.Controls.Add(this.lblLimits);
			this.Controls.Add(this.nudLimitAB);
			this.Controls.Add(this.nudLimitBC);
			this.Controls.Add(this.lvRanges);
			this.Controls.Add(this.chkSameSize);
			this.Controls.Add(this.nudSymbolSize);
			this.MinimumSize = new System.Drawing.Size(264, 200);
			this.Size = new System.Drawing.Size(264, 228);
			this.Name = "ABCPresentationControl";
			((System.ComponentModel.ISupportInitialize)(this.nudLimitAB)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudLimitBC)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudSymbolSize)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
