/*
 * Lets the user edit a map layer's Delaunay presentation: the numeric column it uses, a list of
 * value ranges with their brush, pen and symbol, a maximum distance, and the color ramp. Init
 * loads the layer's stored description, or builds twenty default ranges for the first numeric
 * column. It then fills the column list and toolbar, hands the description to the histogram and
 * turns on the dirty checker. Toolbar, grid, color combo, column combo and histogram events all
 * change the shared _presentationDescription together with the grid's ranges. Each then calls
 * descriptionChanged, which refreshes legend texts, the histogram and the dirty state.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19;
using SymeLor.GeoMarketing.Gui.ColorCombinations;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// Keeps two copies of the range list in step: rangeGridControl1.Ranges is what the user sees,
	/// and _presentationDescription.Ranges is what is handed out. Most handlers update the grid
	/// first, then assign the grid's array back to the description.
	/// </summary>
	internal class DelaunayPresentationControl : System.Windows.Forms.UserControl
	{
		private RangeGridControl		rangeGridControl1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbColumns;
        private System.ComponentModel.IContainer components;

		/// <summary>
		/// Starts true so the column combo and grid handlers do nothing while Init fills the
		/// controls. changeRangeCount and rangeGridControl1_RangesLoaded set it again while they
		/// rewrite the grid, so any RangeChanged or PropertyChanged raised meanwhile is ignored.
		/// </summary>
		private bool _initializing = true;
        /// <summary>
        /// Held in the user's display distance unit, not kilometers; PresentationDescription
        /// converts it to kilometers on every read.
        /// </summary>
        private float _maxDistance = 150.0f;
        /// <summary>
        /// Passed to _mapLayer.CreateRanges whenever bounds are recalculated. It stays at the
        /// enum's default value until the toolbar reports a distribution change.
        /// </summary>
        private RangeCalcMode _distMode;
        /// <summary>
        /// Keys of the numeric columns, in the same order as cbColumns.Items, so a combo index maps
        /// directly to a column key.
        /// </summary>
        private ArrayList _columnKeys = new ArrayList();
        private string _initializationErrorMessage = "";
        private MapLayer _mapLayer;
        /// <summary>
        /// Set only while the MaxDistance setter writes the text box, so tbMaxDistance_TextChanged
        /// skips its own parse for that write.
        /// </summary>
        private bool _initMaxDistance;

        private PresentationToolbar _toolbar;
        private System.Windows.Forms.TextBox tbMaxDistance;
        private System.Windows.Forms.Label lbUnit;
        private System.Windows.Forms.Label label3;

        /// <summary>
        /// Replaced wholesale by initRanges, cbColumns_SelectedIndexChanged and descriptionChanged.
        /// Code that cached an earlier reference may therefore hold a stale object.
        /// </summary>
        private DelaunayPresentationDescription _presentationDescription = DelaunayPresentationDescription.CreateDefault();

        private ColorCombinationComboBox cbColorCombinations;

        public string InitializationErrorMessage
        {
            get
            {
                return _initializationErrorMessage;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Api.DelaunayPresentationDescription PresentationDescription
        {
            // Converts on each read, so the returned description always carries the text box's
            // latest value in kilometers. Other fields are returned as last set by the handlers.
            get
            {
                _presentationDescription.MaxDistanceInKm = (float)SymeLor.GeoMarketing.Api.ApiTools.ConvertDistanceUnits(MaxDistance, GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits, SymeLor.GeoMarketing.Api.GeoLengthUnit.Kilometer);
                return _presentationDescription;
            }
        }

        [Browsable(false)]
        public float MaxDistance
        {
            get
            {
                return _maxDistance;
            }
            set
            {
                // Writing Text raises TextChanged; the flag around it keeps that handler from
                // parsing the freshly formatted value back into _maxDistance.
                _maxDistance = value;
                _initMaxDistance = true;
                tbMaxDistance.Text = _maxDistance.ToString("f3");
                _initMaxDistance = false;
            }
        }

        public Api.MapLayer MapLayer
        {
            get
            {
                return _mapLayer;
            }
        }

		/// <summary>
		/// The toolbar settings below override values set in InitializeComponent, for example
		/// turning the data distribution and legend settings buttons back on after the designer
		/// switched them off.
		/// </summary>
		public DelaunayPresentationControl()
		{
			InitializeComponent();
			
			_toolbar.ButtonVisible_ShowDataDistribution = true;
            _toolbar.ButtonVisible_LegendSettings = true;
            _toolbar.ButtonVisible_ShowHideLayerObjects = true;
			_toolbar.LoadClicked += new System.EventHandler(handle_toolbar_LoadRangesClicked);
			_toolbar.SaveClicked += new System.EventHandler(handle_toolbar_SaveRangesClicked);
			_toolbar.DistributionChanged += new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar.DistModeEventHandler(handle_toolbar_DistributionChanged);
			_toolbar.ClassCountChanged += new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar.ValueEventHandler(handle_toolbar_ClassCountChanged);
			_toolbar.RangeBoundsModeChanged += new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar.BoundsEventHandler(handle_toolbar_RangeBoundsModeChanged);
            _toolbar.ShowHideLayerObjectsClicked += new EventHandler(handle_toolbar_ShowHideLayerObjectsClicked);
            _toolbar.ShowDataDistributionClicked += new EventHandler(handle_toolbar_ShowDataDistributionClicked);

            cbColorCombinations.SelectionChangeCommitted += new EventHandler(handle_cbColorCombinations_SelectionChangeCommitted);
            cbColorCombinations.SelectedColorsReverted += new EventHandler(handle_cbColorCombinations_SelectedColorsReverted);
            cbColorCombinations.TransparencyChanged += new EventHandler(handle_cbColorCombinations_TransparencyChanged);

            _toolbar.SetLoadSaveMode(SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar.LoadSaveMode.Ranges);

            histogramControl.LocationChanged += new EventHandler(handle_histogramControl_LocationChanged);
            // Histogram visibility is a static setting on PresentationsControl_v13, so it follows
            // the last choice made in any control that shares it.
            histogramControl.Visible = PresentationsControl_v13.HistogramVisible;
		}

        private void InitializeStrings()
        {
            lbUnit.Text = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
        }

        public PresentationToolbar Toolbar
        {
            get
            {
                return _toolbar;
            }
        }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
            // cbColorCombinations is added to Controls, but it is disposed here explicitly as
            // well, when disposing is true.
            if (disposing) cbColorCombinations.Dispose();
            base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DelaunayPresentationControl));
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label2 = new System.Windows.Forms.Label();
            this.cbColumns = new System.Windows.Forms.ComboBox();
            this.tbMaxDistance = new System.Windows.Forms.TextBox();
            this.lbUnit = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
            this.rangeGridControl1 = new RangeGridControl();
            this.cbColorCombinations = new ColorCombinationComboBox();
            this.histogramControl = new CommonControls.v19.HistogramControl();
            this.SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // cbColumns
            // 
            resources.ApplyResources(this.cbColumns, "cbColumns");
            this.cbColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbColumns.Name = "cbColumns";
            this.cbColumns.SelectedIndexChanged += new System.EventHandler(this.cbColumns_SelectedIndexChanged);
            // 
            // tbMaxDistance
            // 
            resources.ApplyResources(this.tbMaxDistance, "tbMaxDistance");
            this.tbMaxDistance.Name = "tbMaxDistance";
            this.tbMaxDistance.TextChanged += new System.EventHandler(this.tbMaxDistance_TextChanged);
            // 
            // lbUnit
            // 
            resources.ApplyResources(this.lbUnit, "lbUnit");
            this.lbUnit.Name = "lbUnit";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // _toolbar
            // 
            resources.ApplyResources(this._toolbar, "_toolbar");
            this._toolbar.BackColor = System.Drawing.Color.White;
            this._toolbar.ButtonTooltip_Settings = "";
            this._toolbar.ButtonVisible_DefineSizes = false;
            this._toolbar.ButtonVisible_Distribution = true;
            this._toolbar.ButtonVisible_EqualAttributes = false;
            this._toolbar.ButtonVisible_LegendSettings = false;
            this._toolbar.ButtonVisible_LoadSaveRanges = true;
            this._toolbar.ButtonVisible_OpenLayerCalculations = false;
            this._toolbar.ButtonVisible_RangeBounds = true;
            this._toolbar.ButtonVisible_RangeCount = true;
            this._toolbar.ButtonVisible_Settings = false;
            this._toolbar.ButtonVisible_ShowDataDistribution = false;
            this._toolbar.ButtonVisible_ShowHideLayerObjects = true;
            this._toolbar.Name = "_toolbar";
            // 
            // rangeGridControl1
            // 
            resources.ApplyResources(this.rangeGridControl1, "rangeGridControl1");
            this.rangeGridControl1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rangeGridControl1.DecimalPlaces = -1;
            this.rangeGridControl1.LayerMode = "RgBrush";
            this.rangeGridControl1.Name = "rangeGridControl1";
            this.rangeGridControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.OneObjectWithin;
            this.rangeGridControl1.Ranges = new SymeLor.GeoMarketing.Api.Range[0];
            this.rangeGridControl1.RangeStats = new int[0];
            this.rangeGridControl1.ShowContextMenu = false;
            this.rangeGridControl1.UnitString = "";
            this.rangeGridControl1.RangeChanged += new System.EventHandler(this.rangeGridControl1_RangeChanged);
            this.rangeGridControl1.PropertyChanged += new System.EventHandler(this.rangeGridControl1_PropertyChanged);
            this.rangeGridControl1.RangesLoaded += new RangeGridControl.RangesLoadedHandler(this.rangeGridControl1_RangesLoaded);
            this.rangeGridControl1.ToggleColorRampDirection += new System.EventHandler(this.rangeGridControl1_ToggleColorRampDirection);
            // 
            // cbColorCombinations
            // 
            this.cbColorCombinations.AddToPaletteEntryAvailable = true;
            resources.ApplyResources(this.cbColorCombinations, "cbColorCombinations");
            this.cbColorCombinations.DisplayColorCount = 0;
            this.cbColorCombinations.DisplayMode = ColorCombinationComboBox.ListMode.All;
            this.cbColorCombinations.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cbColorCombinations.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbColorCombinations.FormattingEnabled = true;
            this.cbColorCombinations.Name = "cbColorCombinations";
            this.cbColorCombinations.SelectedItem = null;
            this.cbColorCombinations.SelectedObject = null;
            // 
            // histogramControl
            // 
            resources.ApplyResources(this.histogramControl, "histogramControl");
            this.histogramControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.histogramControl.Name = "histogramControl";
            // 
            // DelaunayPresentationControl
            // 
            this.Controls.Add(this.histogramControl);
            this.Controls.Add(this.cbColorCombinations);
            this.Controls.Add(this.tbMaxDistance);
            this.Controls.Add(this.lbUnit);
            this.Controls.Add(this._toolbar);
            this.Controls.Add(this.cbColumns);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.rangeGridControl1);
            this.Controls.Add(this.label3);
            this.MinimumSize = new System.Drawing.Size(250, 175);
            this.Name = "DelaunayPresentationControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        /// <summary>
        /// Returns false, leaving _initializing and the dirty checker untouched, when the layer has
        /// no numeric column. In that case _initializationErrorMessage holds the reason, and a
        /// message box is shown only if showErrorMessage is set.
        /// </summary>
        public bool Init(Api.MapLayer mapLayer, bool showErrorMessage)
        {
            // Switched off first, so the many description changes made while loading do not count
            // as user edits.
            DirtyChecker.IsActive = false;
            _histogramInitialized = false;
            _initializationErrorMessage = "";
            _mapLayer = mapLayer;
            rangeGridControl1.LayerMode = "RgBrush";
			
            InitializeStrings();
            rangeGridControl1.UnitString = "";

            if (!initRanges(showErrorMessage))
            {
                return false;
            }
            initColumns();
            initGui();
            // Cleared only after initGui has set cbColumns.SelectedIndex, so selecting the stored
            // column does not run cbColumns_SelectedIndexChanged and save or rebuild ranges.
            _initializing = false;
            rangeGridControl1.InitRanges();

            updateControlPositions();
            histogramControl.Visible = PresentationsControl_v13.HistogramVisible;
            // ExternalRangesChange is passed as the callback through which the histogram pushes
            // edited ranges back into this control.
            histogramControl.Init(this.MapLayer, _presentationDescription, ExternalRangesChange);
            _histogramInitialized = true;

            // wait until histogramControl is initialized, since
            // a change in its settings might cause a change
            // in our description object
            DirtyChecker.IsActive = true;
            // The snapshot is taken after histogramControl.Init, so any description change the
            // histogram makes while initializing becomes part of the baseline instead of marking
            // the presentation dirty.
            DirtyChecker.SetInitialData(_mapLayer, _presentationDescription);

            return true;
        }

        public void UpdateDirtyState()
        {
            DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
        }

        public bool HasAnyTextboxFocus()
        {
            // Lets callers know whether the user is typing in the distance box or editing a grid
            // cell.
            return tbMaxDistance.Focused || rangeGridControl1.IsInEditMode;
        }

        /// <summary>
        /// Chooses one of two sources for the ranges. A valid stored column key makes the grid
        /// receive clones of the stored ranges. Otherwise the first numeric column is picked, and
        /// its ranges come from the DialogManager cache or are built as twenty defaults. Either way
        /// the method ends by setting decimal places, max distance, object counts, toolbar and
        /// color combo state.
        /// </summary>
        private bool initRanges(bool showErrorMessage)
        {
            _presentationDescription = _mapLayer.Presentations.Delaunay.GetDescription();
            if (!_mapLayer.Layer.Columns.Exist(_presentationDescription.ColumnKey)
                || !_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].IsNumeric)
            {
                // A stored key whose column is gone or not numeric is replaced with the sentinel
                // key, so the branch below treats it like a new description.
                _presentationDescription.ColumnKey = "-2147483648";
            }
            if (_presentationDescription.ColumnKey == "-2147483648")	// new presentation description
            {
                rangeGridControl1.RangeBoundsMode = RangeBoundsMode.IndividualValue;
                _presentationDescription.RangeBoundsMode = RangeBoundsMode.IndividualValue;

                // Only Int32 and Double columns are taken, the same rule initColumns uses for the
                // combo list.
                for (int i = 0; i < _mapLayer.Layer.Columns.Count; i++)		// select first numeric column
                {
                    if (_mapLayer.Layer.Columns[i].Type == LayerColumnType.Int32 ||
                        _mapLayer.Layer.Columns[i].Type == LayerColumnType.Double)
                    {
                        _presentationDescription.ColumnKey = _mapLayer.Layer.Columns[i].Key;
                        break;
                    }
                }
                if (_presentationDescription.ColumnKey == "-2147483648")	// no numeric column 
                {
                    _initializationErrorMessage = GuiManager.StringTable.Get("NoNumericColumnFound", _mapLayer.Layer.Name);
                    if (showErrorMessage)
                    {
                        MessageBox.Show(this, _initializationErrorMessage, GuiManager.StringTable.Get("NoNumericColumnFoundHeader"), MessageBoxButtons.OK);
                    }
                    return false;
                }

                // DialogManager holds descriptions per layer key and column key, filled by
                // saveRanges. A result carrying the sentinel key means nothing was cached for this
                // column.
                DelaunayPresentationDescription pd = DialogManager.Instance.GetDelaunayPresentationDescription(_mapLayer.Layer.Key, _presentationDescription.ColumnKey);
                if (pd.ColumnKey != "-2147483648")
                {
                    _presentationDescription = pd;
                    rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
                    rangeGridControl1.Ranges = _presentationDescription.Ranges;
                }
                else
                {
                    // Default styling: twenty ranges colored along the CalcRgb default ramp, each
                    // with a solid brush, a symbol of size 3 and a pen of size 0.6 in the same
                    // color. CreateRanges then fills in the bounds from the column's values.
                    rangeGridControl1.Ranges = new Api.Range[20];
                    Color[] colors = ColorCombinationPalette.GetDefaultColorRampColors(rangeGridControl1.Ranges.Length, ColorRampType.CalcRgb);
                    for (int i = 0; i < rangeGridControl1.Ranges.Length; ++i)
                    {
                        RgBrush b = new RgBrush();
                        b.Type = RegioBrushType.Solid;
                        b.ForeColor = colors[i];

                        RgSymbol s = new RgSymbol();
                        s.UsesOriginalColor = false;
                        s.Color = colors[i];
                        s.Size = 3.0f;

                        RgPen p = new RgPen();
                        p.Color = colors[i];
                        p.Size = 0.6f;

                        rangeGridControl1.Ranges[i] = new Api.Range();
                        rangeGridControl1.Ranges[i].Brush = b;
                        rangeGridControl1.Ranges[i].Pen = p;
                        rangeGridControl1.Ranges[i].Symbol = s;
                    }
                    _mapLayer.CreateRanges(_presentationDescription.ColumnKey, _distMode, rangeGridControl1.RangeBoundsMode, rangeGridControl1.Ranges);
                    _presentationDescription.RangeBoundsMode = rangeGridControl1.RangeBoundsMode;
                    _presentationDescription.Ranges = rangeGridControl1.Ranges;
                    // Default distance from the layer's extent and object count: sqrt((width /
                    // 10000) * (height / 10000) / objectCount), rounded to a whole number, at
                    // least 0.5. For example, 2,000,000 by 1,000,000 with 50 objects gives
                    // sqrt(200 * 100 / 50) = sqrt(400) = 20.
                    _presentationDescription.MaxDistanceInKm = (float)Math.Max(0.5, Math.Round(Math.Sqrt(_mapLayer.Layer.InternalLayer.BoundingBox.Width / 10000.0 * (_mapLayer.Layer.InternalLayer.BoundingBox.Height / 10000.0) / _mapLayer.Layer.ObjectCount), 0));
                }
            }
            else			// get ranges from description
            {
                // The grid receives clones, so edits in the grid do not reach the stored ranges
                // until a handler assigns the grid's array back to the description.
                rangeGridControl1.Ranges = new Api.Range[_presentationDescription.Ranges.Length];
                for (int i = 0; i < rangeGridControl1.Ranges.Length; ++i)
                {
                    rangeGridControl1.Ranges[i] = (Api.Range)_presentationDescription.Ranges[i].Clone();
                }
                rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
            }

            // Integer columns show bounds with no decimals; other numeric columns use the column's
            // own decimal places.
            if (_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].Type == LayerColumnType.Int32)
            {
                rangeGridControl1.DecimalPlaces = 0;
            }
            else
            {
                rangeGridControl1.DecimalPlaces = _mapLayer.Layer.Columns[_presentationDescription.ColumnKey].DecimalPlaces;
            }
            // The description stores kilometers; the text box shows the user's display unit.
            MaxDistance = (float)SymeLor.GeoMarketing.Api.ApiTools.ConvertDistanceUnits(_presentationDescription.MaxDistanceInKm, SymeLor.GeoMarketing.Api.GeoLengthUnit.Kilometer, GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
            // Object counts per range depend on the column, the bounds and the bounds mode, so
            // they are recomputed here and after every change to any of these.
            rangeGridControl1.RangeStats = _mapLayer.CountObjectsInRanges(_presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
            rangeGridControl1.InitRanges();
            _toolbar.InitShowHideLayerObjects(_presentationDescription.DrawObjects);
            cbColorCombinations.DisplayColorCount = rangeGridControl1.Ranges.Length;
            // Selects the combo entry matching the brushes now in the grid, so the ramp shown
            // agrees with the range colors.
            cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();
            descriptionChanged();
            return true;
        }

        /// <summary>
        /// Rebuilds both lists together so index i in cbColumns always corresponds to
        /// _columnKeys[i]. Clearing the items can drop the combo's selection, which the caller
        /// restores afterwards.
        /// </summary>
        private void initColumns()
        {
            _columnKeys.Clear();
            cbColumns.Items.Clear();
            for (int i = 0; i < _mapLayer.Layer.Columns.Count; ++i)
            {
                if (_mapLayer.Layer.Columns[i].Type == LayerColumnType.Int32 ||
                    _mapLayer.Layer.Columns[i].Type == LayerColumnType.Double)
                {
                    _columnKeys.Add(_mapLayer.Layer.Columns[i].Key);
                    cbColumns.Items.Add(_mapLayer.Layer.Columns[i].ToString());
                }
            }
        }
		/// <summary>
		/// Pushes the range count and bounds mode into the toolbar, then selects the combo entry
		/// whose key equals the description's column. If no key matches, nothing is selected.
		/// </summary>
		private void initGui()
		{
            _toolbar.SetClasses(rangeGridControl1.Ranges.Length);
            _toolbar.SetRangeBoundsMode(rangeGridControl1.RangeBoundsMode);
            for (int i = 0; i < _columnKeys.Count; ++i)
            {
                if ((string)_columnKeys[i] == _presentationDescription.ColumnKey)
                {
                    cbColumns.SelectedIndex = i;
                }
            }
		}
        /// <summary>
        /// Stretches the grid down to 4 pixels above the histogram when it is shown, or above the
        /// color combo otherwise. Anchoring is removed during the resize and restored afterwards.
        /// That way WinForms records the new distances to the parent's edges, and later resizes
        /// keep the gap.
        /// </summary>
        private void updateControlPositions()
        {
            rangeGridControl1.Anchor = AnchorStyles.None;
            if (PresentationsControl_v13.HistogramVisible)
            {
                rangeGridControl1.Size = new Size(rangeGridControl1.Width, histogramControl.Top - rangeGridControl1.Top - 4);
            }
            else
            {
                rangeGridControl1.Size = new Size(rangeGridControl1.Width, cbColorCombinations.Top - rangeGridControl1.Top - 4);
            }
            rangeGridControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        }
	
		/// <summary>
		/// Starts at the mouse position and shifts left or up when c would pass the right or bottom
		/// edge of this control's screen, leaving 50 pixels on the right and 75 at the bottom.
		/// </summary>
		private Point getLocation(Control c)
		{
			Point pt = Control.MousePosition;
			if (pt.X + c.Width > Screen.FromControl(this).Bounds.Right)
			{
				pt.X = Screen.FromControl(this).Bounds.Right - (c.Width + 50);
			}
			if (pt.Y + c.Height > Screen.FromControl(this).Bounds.Bottom)
			{
				pt.Y = Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);
			}
			return pt;
		}

		/// <summary>
		/// Recalculates bounds for the current column, distribution mode and bounds mode while
		/// keeping each range's styling, because the clones carry the existing brush, pen and
		/// symbol. The parent is disabled with a wait cursor during the work.
		/// </summary>
		private void createRanges()
		{
			if (Parent != null)
			{
				Parent.Enabled = false;
				Parent.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			}
			Api.Range[] tmp = new SymeLor.GeoMarketing.Api.Range[rangeGridControl1.Ranges.Length];
			for (int i = 0; i < rangeGridControl1.Ranges.Length; i++)
			{
				tmp[i] = (Api.Range)rangeGridControl1.Ranges[i].Clone();
			}

            // CreateRanges fills the bounds of the cloned array in place; the grid's current array
            // stays untouched until the clones are assigned below.
            _mapLayer.CreateRanges(_presentationDescription.ColumnKey, _distMode, rangeGridControl1.RangeBoundsMode, tmp);

            _presentationDescription.Ranges = tmp;
			rangeGridControl1.Ranges = tmp;
            rangeGridControl1.RangeStats = _mapLayer.CountObjectsInRanges(_presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
			rangeGridControl1.InitRanges();

			if (Parent != null)
			{
				Parent.Enabled = true;
				Parent.Cursor = System.Windows.Forms.Cursors.Default;
			}
		}

        /// <summary>
        /// Saves the current description under the old column key before switching. Returning to
        /// that column later then restores its ranges from DialogManager instead of recalculating
        /// them. Reselecting the same column only triggers the save.
        /// </summary>
        private void cbColumns_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                if (!_initializing && cbColumns.SelectedItem != null)
                {
                    saveRanges();
                    if (_presentationDescription.ColumnKey != (string)_columnKeys[cbColumns.SelectedIndex])
                    {
                        _presentationDescription.ColumnKey = (string)_columnKeys[cbColumns.SelectedIndex];
                        if (_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].Type == LayerColumnType.Int32)
                        {
                            rangeGridControl1.DecimalPlaces = 0;
                        }
                        else
                        {
                            rangeGridControl1.DecimalPlaces = _mapLayer.Layer.Columns[_presentationDescription.ColumnKey].DecimalPlaces;
                        }

                        DelaunayPresentationDescription pd = DialogManager.Instance.GetDelaunayPresentationDescription(_mapLayer.Layer.Key, _presentationDescription.ColumnKey);
                        if (pd.ColumnKey != "-2147483648")
                        {
                            // The cached description replaces the current one as a whole,
                            // including its legend texts, DrawObjects and max distance field.
                            _presentationDescription = pd;
                            rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
                            _toolbar.SetRangeBoundsMode(rangeGridControl1.RangeBoundsMode);
                            rangeGridControl1.Ranges = _presentationDescription.Ranges;
                        }
                        else
                        {
                            // With nothing cached, the new column gets bounds recalculated from
                            // the current styling and distribution mode.
                            createRanges();
                        }
                        rangeGridControl1.RangeStats = _mapLayer.CountObjectsInRanges(_presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
                        rangeGridControl1.InitRanges();
                        _toolbar.InitShowHideLayerObjects(_presentationDescription.DrawObjects);
                        cbColorCombinations.DisplayColorCount = rangeGridControl1.Ranges.Length;
                        cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();
                        _toolbar.SetClasses(rangeGridControl1.Ranges.Length);
                        descriptionChanged();
                    }
                }
            }
            catch (Exception ex)
			{
                GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Stores the description object itself, not a copy, under the layer key and its current
		/// column key.
		/// </summary>
		private void saveRanges()
		{
            DialogManager.Instance.AddDelaunayPresentationDescription(_mapLayer.Layer.Key, _presentationDescription.ColumnKey, _presentationDescription);
		}

		/// <summary>
		/// Inserts or removes ranges at the grid's current row, keeping the legend strings aligned.
		/// Growing from 3 ranges [0,10], [10,20], [20,30] to 5 at row 0 gives diff 2 and increment
		/// (20 - 10) / 3 ≈ 3.33. New ranges [10, 13.33] and [13.33, 16.67] copy row 0's style, old
		/// range 1 becomes [16.67, 20] at index 3, and old range 2 moves to index 4.
		/// </summary>
		private void changeRangeCount(int newRangeCount)
		{
			if (!_initializing)
			{
				int diff = newRangeCount - rangeGridControl1.Ranges.Length;
				Api.Range[] tmpRanges = new SymeLor.GeoMarketing.Api.Range[newRangeCount];
				string[] tmp_RangeStrings = new string[newRangeCount];
                
                int row = rangeGridControl1.CurrentRow;
				// If the current row is past the new end, the row is clamped to the last remaining
				// index.
				if (row > newRangeCount - 1)
				{
					row = newRangeCount - 1;
				}
                
                if (diff > 0)	// neue range(s) einfügen
				{
					decimal increment;
					for (int i = 0; i <= row; ++i)
					{
						tmpRanges[i] = rangeGridControl1.Ranges[i];
						tmp_RangeStrings[i] = _presentationDescription.LegendRangeStrings[i];
					}
					// Inserting after the last row has no following bound to split, so the new
					// ranges all get zero width at the last row's high value.
					if (row == rangeGridControl1.Ranges.Length - 1)
					{
						increment = 0;
					}
					else
					{
						increment = (rangeGridControl1.Ranges[row + 1].HighValue - rangeGridControl1.Ranges[row].HighValue) / (diff + 1);
					}
					for (int i = row + 1; i <= row + diff; ++i)			// neue ranges werden zwischen selected und current row eingefügt
					{
						Api.Range range = new SymeLor.GeoMarketing.Api.Range(rangeGridControl1.Ranges[row].HighValue + (i - 1 - row) * increment,
													rangeGridControl1.Ranges[row].HighValue + (i - row) * increment);
						range.Brush = new RgBrush(rangeGridControl1.Ranges[row].Brush);
						range.Symbol = (RgSymbol)rangeGridControl1.Ranges[row].Symbol.Clone();
						range.Pen = new RgPen(rangeGridControl1.Ranges[row].Pen);
						tmpRanges[i] = range;
						tmp_RangeStrings[i] = "";
					}
					// The range that used to follow the current row shifts down by diff, and its
					// low bound moves up to the end of the last inserted range.
					if (row + diff + 1 < newRangeCount)	// passe untere grenze der nächsten Range an
					{
						Api.Range range = rangeGridControl1.Ranges[row + 1];
						range.LowValue = rangeGridControl1.Ranges[row].HighValue + (row + diff - row) * increment;
						tmpRanges[row + diff + 1] = range;
                        tmp_RangeStrings[row + diff + 1] = _presentationDescription.LegendRangeStrings[row + 1];
					}
					for (int i = row + diff + 2; i < newRangeCount; ++i)		// restliche Ranges
					{
						tmpRanges[i] = rangeGridControl1.Ranges[i - diff];
                        tmp_RangeStrings[i] = _presentationDescription.LegendRangeStrings[i - diff];
					}
				}
				else if (diff < 0)	// range(s) loeschen
				{
					// Deletion removes diff rows starting at the current row. Example with 5
					// ranges, row 2 and new count 3: rows 0 and 1 are copied, i becomes 4, and old
					// range 4 moves to index 2 with its low bound set to old range 1's high value.
					decimal lowValue = rangeGridControl1.Ranges[0].LowValue;
					int i = 0;
					for (; i < row; ++i)
					{
						tmpRanges[i] = rangeGridControl1.Ranges[i];
                        tmp_RangeStrings[i] = _presentationDescription.LegendRangeStrings[i];
					}
					i -= diff;	// i zeigt jetzt auf die akt. zeile, die aktualisiert werden soll
					if (i < rangeGridControl1.Ranges.Length)
					{
						// When deletion starts at row 0, the surviving range takes over the
						// original first low value, so the overall lower bound is preserved.
						if (i + diff == 0)	// die erste Range wird geloescht
						{
							tmpRanges[i + diff] = rangeGridControl1.Ranges[i];
							tmpRanges[i + diff].LowValue = lowValue;
						}
						else
						{
							tmpRanges[i + diff] = rangeGridControl1.Ranges[i];
							tmpRanges[i + diff].LowValue = rangeGridControl1.Ranges[i + diff - 1].HighValue;
						}
                        tmp_RangeStrings[i + diff] = _presentationDescription.LegendRangeStrings[i];
						++i;
						for (;i < rangeGridControl1.Ranges.Length; ++i)
						{
							tmpRanges[i + diff] = rangeGridControl1.Ranges[i];
                            tmp_RangeStrings[i + diff] = _presentationDescription.LegendRangeStrings[i];
						}
					}
				}
				// Guards the grid updates below, so grid events raised by them do not run the grid
				// handlers while the ranges and legend strings are still being swapped.
				_initializing = true;
                cbColorCombinations.DisplayColorCount = tmpRanges.Length;
                // DisplayColorCount is set first so the combo returns one brush per new range, and
                // inserted ranges are then recolored along the selected ramp.
                setSelectedColorCombinationToRanges(tmpRanges);
				
                rangeGridControl1.Ranges = tmpRanges;
                rangeGridControl1.RangeStats = _mapLayer.CountObjectsInRanges(_presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
                rangeGridControl1.InitRanges();
                _presentationDescription.LegendRangeStrings = tmp_RangeStrings;
				_initializing = false;
            }
        }

        /// <summary>
        /// The user edited a bound in the grid. Only the counts are refreshed (InitRangeStats), not
        /// the whole grid, before the ranges are copied into the description.
        /// </summary>
        private void rangeGridControl1_RangeChanged(object sender, System.EventArgs e)
        {
        	try
        	{
                if (!_initializing)
                {
					rangeGridControl1.RangeStats = _mapLayer.CountObjectsInRanges(_presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
					rangeGridControl1.InitRangeStats();
                    _presentationDescription.Ranges = rangeGridControl1.Ranges;
                    descriptionChanged();
                }
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

        /// <summary>
        /// Toggles the shared static visibility flag and the histogram together, then resizes the
        /// grid into the freed or taken space.
        /// </summary>
        private void handle_toolbar_ShowDataDistributionClicked(object sender, EventArgs e)
        {
            if (PresentationsControl_v13.HistogramVisible)
            {
                PresentationsControl_v13.HistogramVisible = false;
                histogramControl.Visible = false;
            }
            else
            {
                PresentationsControl_v13.HistogramVisible = true;
                histogramControl.Visible = true;
            }
            updateControlPositions();
        }

		private void handle_toolbar_ShowHideLayerObjectsClicked(object sender, EventArgs e)
		{
			// This goes straight to the dirty checker and skips descriptionChanged, because
			// DrawObjects has no effect on legend texts or the histogram.
			_presentationDescription.DrawObjects = _toolbar.ShowLayerObjects;
			DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
		}
		
        /// <summary>
        /// The description takes the grid's new array only after changeRangeCount has replaced it.
        /// descriptionChanged then regenerates legend texts if their count no longer matches.
        /// </summary>
        private void handle_toolbar_ClassCountChanged(int pos)
		{
			try
			{
				changeRangeCount(pos);
				_presentationDescription.Ranges = rangeGridControl1.Ranges;
				descriptionChanged();
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		
        private void handle_toolbar_RangeBoundsModeChanged(RangeBoundsMode rbm)
		{
			try
			{
				// The same bounds can hold different numbers of objects under another bounds mode,
				// so the counts are recomputed before the mode is stored in the description.
				rangeGridControl1.RangeBoundsMode = rbm;
				rangeGridControl1.RangeStats = _mapLayer.CountObjectsInRanges(_presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
				rangeGridControl1.InitRanges();
                _presentationDescription.RangeBoundsMode = rangeGridControl1.RangeBoundsMode;
                descriptionChanged();
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		
        private void handle_toolbar_DistributionChanged(RangeCalcMode rcm)
		{
			try
			{
				// Stored first because createRanges reads _distMode when recalculating the bounds.
				_distMode = rcm;
				createRanges();
                descriptionChanged();
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		
        /// <summary>
        /// After the grid has written its ranges to the stream it returns, the legend settings are
        /// appended in a fixed order: columns, range strings, and subtitle and title each preceded
        /// by a placeholder font. Then come the default-text flag and two false flags. The load
        /// handler reads them back in exactly this order.
        /// </summary>
        private void handle_toolbar_SaveRangesClicked(object sender, System.EventArgs e)
		{
			try
			{
                // A null stream means nothing was saved, and no legend data is written.
                System.IO.FileStream fs = rangeGridControl1.SaveRangesToFile();
                if (fs != null)
                {
                    try
                    {
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter b = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        // save legend properties
                        b.Serialize(fs, _presentationDescription.LegendColumns);
                        b.Serialize(fs, _presentationDescription.LegendRangeStrings);
                        b.Serialize(fs, new RgFont());
                        b.Serialize(fs, _presentationDescription.LegendSubtitle);
                        b.Serialize(fs, new RgFont());
                        b.Serialize(fs, _presentationDescription.LegendTitle);
                        b.Serialize(fs, new RgFont());
                        b.Serialize(fs, _presentationDescription.UseDefaultLegendText);
                        b.Serialize(fs, false);
                        b.Serialize(fs, false);
                    }
                    finally
                    {
                        if (fs != null)
                        {
                            try
                            {
                                fs.Close();
                            }
                            catch { }
                            fs = null;
                        }
                    }
                }
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		
        /// <summary>
        /// Reads the legend values in the same order the save handler writes them. The font entries
        /// and the two trailing flags are read but not applied. Any failure while reading is
        /// swallowed, but the stream is still closed and descriptionChanged still runs.
        /// </summary>
        private void handle_toolbar_LoadRangesClicked(object sender, System.EventArgs e)
		{
			try
			{
				System.IO.FileStream fs = rangeGridControl1.LoadRangesFromFile();
				if (fs != null)
				{
					try
                    {
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter b = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        // The binder from StarDistControl is installed before any Deserialize
                        // call, so it is used for every object read from this stream.
                        b.Binder = new StarDistControl.LegendSettingsBinder();
                        _presentationDescription.LegendColumns = (int)b.Deserialize(fs);
                        _presentationDescription.LegendRangeStrings = (string[])b.Deserialize(fs);
                        b.Deserialize(fs);
                        _presentationDescription.LegendSubtitle = (string)b.Deserialize(fs);
                        b.Deserialize(fs);
                        _presentationDescription.LegendTitle = (string)b.Deserialize(fs);
                        b.Deserialize(fs);
                        _presentationDescription.UseDefaultLegendText = (bool)b.Deserialize(fs);
                        bool showFooter = (bool)b.Deserialize(fs);
                        bool showFooterColor = (bool)b.Deserialize(fs);
                    }
					catch { }
                    finally
                    {
                        if (fs != null)
                        {
                            try
                            {
                                fs.Close();
                            }
                            catch { }
                            fs = null;
                        }
                    }
				}
                descriptionChanged();
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

        /// <summary>
        /// Central update after any edit. Legend texts are regenerated if defaults are wanted or if
        /// their count differs from the range count. The histogram is updated once it has been
        /// initialized, and the dirty checker is then compared against the baseline.
        /// </summary>
        private void descriptionChanged()
        {
            if (_presentationDescription.UseDefaultLegendText)
            {
                _presentationDescription = _mapLayer.Presentations.Delaunay.GetDefaultLegendTexts(_presentationDescription);
            }
            // Keeps the invariant changeRangeCount relies on: one legend string per range. For
            // example, loading 8 legend strings while the grid holds 10 ranges triggers
            // regeneration here.
            if (_presentationDescription.LegendRangeStrings.Length != _presentationDescription.Ranges.Length)
            {
                _presentationDescription = _mapLayer.Presentations.Delaunay.GetDefaultLegendTexts(_presentationDescription);
            }
            
            // Before Init finishes, the histogram has not yet received a description, so it is
            // skipped.
            if (_histogramInitialized)
            {
                histogramControl.DescriptionChanged(_presentationDescription);
            }

            DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
        }

        /// <summary>
        /// Shared by the three color combo events. It recolors the grid's ranges from the selected
        /// ramp, redraws the grid and copies the ranges into the description.
        /// </summary>
        private void colorCombinationChanged()
        {
            setSelectedColorCombinationToRanges(rangeGridControl1.Ranges);
            rangeGridControl1.InitRanges();
            rangeGridControl1.Refresh();
            _presentationDescription.Ranges = rangeGridControl1.Ranges;
            descriptionChanged();
        }

        /// <summary>
        /// The user changed a range's style in the grid. The combo only gets the grid's brushes to
        /// display; the ranges themselves are not recolored from the combo here.
        /// </summary>
        private void rangeGridControl1_PropertyChanged(object sender, System.EventArgs e)
        {
            try
            {
                if (!_initializing)
                {
                    _presentationDescription.Ranges = rangeGridControl1.Ranges;
                    // set brushes in the combobox only
                    cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();
                    descriptionChanged();
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Raised when the grid loads ranges from a file. The flag is set while the grid, toolbar
        /// and combo are updated, and cleared before the description takes the new ranges.
        /// </summary>
        private void rangeGridControl1_RangesLoaded(RangeBoundsMode rbm, Api.Range[] ranges)
        {
            try
            {
                _initializing = true;
                _presentationDescription.RangeBoundsMode = rbm;
                rangeGridControl1.RangeBoundsMode = rbm;
                _toolbar.SetClasses(ranges.Length);
                rangeGridControl1.Ranges = ranges;
                rangeGridControl1.RangeStats = _mapLayer.CountObjectsInRanges(_presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
                rangeGridControl1.InitRanges();
                cbColorCombinations.DisplayColorCount = ranges.Length;
                cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();
                _initializing = false;
                _presentationDescription.Ranges = rangeGridControl1.Ranges;
                descriptionChanged();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// A text that does not parse in the current culture is replaced by the last valid value,
        /// for example "abc" becomes 150.000. That write raises this handler again, and it then
        /// parses cleanly.
        /// </summary>
        private void tbMaxDistance_TextChanged(object sender, System.EventArgs e)
        {
            try
            {
                if (_initMaxDistance)
                {
                    return;
                }
                float val = 0;
                if (float.TryParse(tbMaxDistance.Text, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.CurrentInfo, out val))
                {
                    // Only the field is updated; the description gets the converted value the next
                    // time PresentationDescription is read.
                    _maxDistance = val;
                }
                else
                {
                    tbMaxDistance.Text = _maxDistance.ToString("f3");
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void handle_cbColorCombinations_SelectionChangeCommitted(object sender, EventArgs e)
        {
            colorCombinationChanged();
        }

        private void handle_cbColorCombinations_SelectedColorsReverted(object sender, EventArgs e)
        {
            colorCombinationChanged();
        }

        private void handle_cbColorCombinations_TransparencyChanged(object sender, EventArgs e)
        {
            colorCombinationChanged();
        }

        /// <summary>
        /// Assigns the combo's selected brushes to the ranges by index. Each range's symbol and pen
        /// are read, recolored to the brush's fore color and assigned back. The loop runs over the
        /// brush count, so callers set DisplayColorCount to the range count first.
        /// </summary>
        private void setSelectedColorCombinationToRanges(Api.Range[] ranges)
        {
            RgBrush[] oldBrushes = cbColorCombinations.GetSelectedBrushes();
            for (int i = 0; i < oldBrushes.Length; i++)
            {
                ranges[i].Brush = oldBrushes[i];
                RgSymbol s = ranges[i].Symbol;
                // Turning off UsesOriginalColor makes the symbol use the ramp color set next.
                s.UsesOriginalColor = false;                
                s.Color = oldBrushes[i].ForeColor;
                ranges[i].Symbol = s;
                RgPen p = ranges[i].Pen;
                p.Color = oldBrushes[i].ForeColor;
                ranges[i].Pen = p;
            }
        }

        private void rangeGridControl1_ToggleColorRampDirection(object sender, EventArgs e)
        {
            // The combo reverses its own selection; any following color event from the combo is
            // what recolors the ranges.
            cbColorCombinations.ReverseSelection();
        }

        /// <summary>
        /// Set only once histogramControl.Init has run in Init; descriptionChanged uses it to avoid
        /// calling the histogram before that.
        /// </summary>
        private bool _histogramInitialized = false;
        private CommonControls.v19.HistogramControl histogramControl;

        // returns false in case of error
        internal bool UpdateAfterColumnsChanged(Layer layer)
        {
            // Changes to other layers are ignored and reported as success.
            if (!_mapLayer.Layer.Equals(layer))
            {
                return true;
            }
            if (!_mapLayer.Layer.Columns.Exist(_presentationDescription.ColumnKey)
                || !_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].IsNumeric)
            {
                // The current column was removed or is no longer numeric, so the whole control is
                // reinitialized without a message box. The result tells the caller whether a
                // numeric column is left.
                return this.Init(_mapLayer, false);
            }
            initColumns();
            // Reselecting the current column after the rebuild runs
            // cbColumns_SelectedIndexChanged. Because the key is unchanged, that handler only
            // saves the description to the cache.
            for (int i = 0; i < _columnKeys.Count; ++i)
            {
                if ((string)_columnKeys[i] == _presentationDescription.ColumnKey)
                {
                    cbColumns.SelectedIndex = i;
                }
            }
            return true;
        }

        /// <summary>
        /// The grid's height depends on where the histogram sits, so it is recalculated whenever
        /// the histogram moves.
        /// </summary>
        private void handle_histogramControl_LocationChanged(object sender, EventArgs e)
        {
            updateControlPositions();
        }

        /// <summary>
        /// Callback given to the histogram. It makes the histogram's ranges current everywhere:
        /// description, combo color count, toolbar class count and grid. Before that, the ranges
        /// are recolored from the selected ramp.
        /// </summary>
        public void ExternalRangesChange(Api.Range[] changedRanges)
        {
            _presentationDescription.Ranges = changedRanges;
            cbColorCombinations.DisplayColorCount = changedRanges.Length;
            // The array is recolored in place, so the histogram's own array also gets the ramp
            // colors.
            setSelectedColorCombinationToRanges(changedRanges);
            _toolbar.SetClasses(changedRanges.Length);

            rangeGridControl1.Ranges = changedRanges;
            rangeGridControl1.RangeStats = _mapLayer.CountObjectsInRanges(_presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
            rangeGridControl1.InitRanges();
            descriptionChanged();
        }

    }
}
