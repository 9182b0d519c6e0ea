/*
 * A Windows Forms control for editing a map layer's AbcLimited presentation: a value column, a
 * limit column, value ranges that each carry a brush, pen and symbol, legend texts and sizing.
 * Init loads the layer's description, fills both column lists, sets up the ranges, then the
 * toolbar, the sizing manager and the histogram. Most later edits from the grid, toolbar, color
 * combo, column lists or histogram write into _presentationDescription, recount objects per range
 * through the layer's AbcLimited presentation, and end in descriptionChanged. While the shared
 * _initializing flag is true, the change handlers ignore events, so updates made in code do not
 * re-enter them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.ColorCombinations;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// REGABC Presentation Control
	/// </summary>
	class RegABCPresentationControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Only descriptionChanged raises the event that uses this delegate, and it always passes
        /// -1.
        /// </summary>
        public delegate void PositionAwareEventHandler(int position);

        /// <summary>
        /// Fired whenever the description changed; the position is the index of the changed range or -1.
        /// </summary>
        public event PositionAwareEventHandler AbcLimitedPresentationDescriptionChanged;

        #region Fields

        /// <summary>
        /// Sentinel ColumnKey meaning no value column is set. initRanges assigns it when the stored
        /// column is missing or not numeric, and descriptions from DialogManager that carry it
        /// count as "nothing stored for this column".
        /// </summary>
        private const string NullColumnKey = "-2147483648";

        /// <summary>
        /// Shows and edits the ranges. Its Ranges array is the working copy that the handlers copy
        /// back into _presentationDescription.Ranges.
        /// </summary>
        private RangeGridControl rangeGridControl1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Lists only Ganzzahl and Kommazahl columns. Its item index matches the index in
        /// _columnKeys.
        /// </summary>
        private System.Windows.Forms.ComboBox cbColumns;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Lists every column of the layer. Its item index matches the index in _limitColumnKeys.
        /// </summary>
        private System.Windows.Forms.ComboBox cbLimitColumn;
        private MapLayer _mapLayer;
        private ColorCombinationComboBox cbColorCombinations;
        private PresentationToolbar _toolbar;
        /// <summary>
        /// Placeholder from the layout: the constructor hands its location and size to the sizing
        /// manager for its controls, then hides it.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbDummy;
        /// <summary>
        /// Stays false until histogramControl.Init has run, so descriptionChanged does not push
        /// descriptions into an uninitialized histogram.
        /// </summary>
        private bool _histogramInitialized;
        private CommonControls.v19.HistogramControl histogramControl;

        /// <summary>
        /// Starts true, so combo box and grid events raised before the first successful Init are
        /// ignored by the handlers.
        /// </summary>
        private bool _initializing = true;
        /// <summary>
        /// Keys of the numeric columns, in the same order as the cbColumns items. A selected index
        /// is turned into a column key through this list.
        /// </summary>
        private ArrayList _columnKeys = new ArrayList();
        /// <summary>
        /// Keys of all columns, in the same order as the cbLimitColumn items. initRanges falls back
        /// to its first entry.
        /// </summary>
        private ArrayList _limitColumnKeys = new ArrayList();
        /// <summary>
        /// Gives the property getters a value before Init. Init replaces it with the layer's own
        /// description.
        /// </summary>
        private AbcLimitedPresentationDescription _presentationDescription = AbcLimitedPresentationDescription.CreateDefault();
        private SizingManager _sizingManager = new SizingManager();
        /// <summary>
        /// Stays empty unless initRanges finds no numeric column. Callers can read it through
        /// InitializationErrorMessage when Init was called with showErrorMessage false.
        /// </summary>
        private string _initializationErrorMessage = "";

        #endregion

        #region Constructors, Destructor

        /// <summary>
        /// Wires all child-control events to the handlers below. It does this only outside design
        /// mode, because the handlers depend on GuiManager and a bound map layer.
        /// </summary>
        public RegABCPresentationControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// If we're in design mode, don't perform any more initializations.
			if (GuiManager.Instance == null) return;

            // The designer already sets both flags. Setting them again here keeps them true
            // whatever the designer state is.
            _toolbar.ButtonVisible_ShowDataDistribution = true;
            _toolbar.ButtonVisible_LegendSettings = true;

            // add event handlers
            this.cbColumns.SelectedIndexChanged += new System.EventHandler(this.handle_cbColumns_SelectedIndexChanged);
            this.cbLimitColumn.SelectedIndexChanged += new System.EventHandler(this.handle_cbLimitColumn_SelectedIndexChanged);
            this.rangeGridControl1.RangeChanged += new System.EventHandler(this.handle_rangeGridControl1_RangeChanged);
            this.rangeGridControl1.PropertyChanged += new System.EventHandler(this.handle_rangeGridControl1_PropertyChanged);
            this.rangeGridControl1.RangesLoaded += new RangeGridControl.RangesLoadedHandler(this.handle_rangeGridControl1_RangesLoaded);
            this.rangeGridControl1.ToggleColorRampDirection += new EventHandler(handle_rangeGridControl1_ToggleColorRampDirection);

            this._toolbar.LoadClicked += new System.EventHandler(this.handle_toolbar_LoadRangesClicked);
            this._toolbar.SaveClicked += new System.EventHandler(this.handle_toolbar_SaveRangesClicked);
            this._toolbar.ClassCountChanged += new PresentationToolbar.ValueEventHandler(this.handle_toolbar_ClassCountChanged);
            this._toolbar.RangeBoundsModeChanged += new PresentationToolbar.BoundsEventHandler(this.handle_toolbar_RangeBoundsModeChanged);
            this._toolbar.EqualAttributesClicked += new System.EventHandler(this.handle_toolbar_EqualAttributesClicked);
            this._toolbar.ShowDataDistributionClicked +=new EventHandler(handle_toolbar_ShowDataDistributionClicked);

            this.cbColorCombinations.SelectionChangeCommitted += new EventHandler(handle_cbColorCombinations_SelectionChangeCommitted);
            cbColorCombinations.SelectedColorsReverted += new EventHandler(handle_cbColorCombinations_SelectedColorsReverted);
            cbColorCombinations.TransparencyChanged += new EventHandler(handle_cbColorCombinations_TransparencyChanged);

            // Puts the toolbar's load and save buttons into range mode. The buttons then go
            // through the grid's LoadRangesFromFile/SaveRangesToFile, and the legend handlers
            // below add to that stream.
            _toolbar.SetLoadSaveMode(PresentationToolbar.LoadSaveMode.Ranges);

            // The sizing manager calls back into this control: it asks for the live range array
            // before applying sizes, and afterwards reports size or mode changes so the grid and
            // DirtyChecker get updated.
            _sizingManager.BeforeSetSizesToRanges = new SizingManager.BeforeSetSizesToRangesDelegate(this.sizingManager_BeforeSetSizesToRanges);
            _sizingManager.AfterSetSizes = new SizingManager.AfterSetSizesDelegate(this.sizingManager_AfterSetSizes);
            _sizingManager.AfterSizingModeChanged = new SizingManager.AfterSizingModeChangedDelegate(this.sizingManager_AfterSizingModeChanged);

            // Places the sizing manager's controls where cmbDummy sits in the layout, which is why
            // the placeholder is hidden right after.
            _sizingManager.CreateControls(this, cmbDummy.Location, cmbDummy.Size);

            // HistogramVisible is a static flag on PresentationsControl_v13. The histogram's
            // visibility is therefore shared with other presentation controls that read it.
            histogramControl.Visible = PresentationsControl_v13.HistogramVisible;
            cmbDummy.Visible = false;
		}
		#endregion

		#region Initialization

		/// <summary>
		/// Initializes the control for the given map layer.
		/// </summary>
		public bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
            // DirtyChecker stays inactive during setup. The DataChanged calls made by
            // descriptionChanged while loading then fall into the inactive phase, and the baseline
            // is recorded only at the end through SetInitialData.
            DirtyChecker.IsActive = false;
            // Reset before descriptionChanged runs inside initRanges, so the histogram is not
            // updated until it is re-initialized below.
            _histogramInitialized = false;

			// Keeps the column combo box handlers from firing while initGui sets their
			// SelectedIndex.
			_initializing = true;
            _initializationErrorMessage = "";
			_mapLayer = mapLayer;

            AttributeSizingInfo sizingInfo;
            // sizingInfo is used twice later: to initialize the sizing manager and as part of the
            // DirtyChecker baseline.
            _presentationDescription = _mapLayer.Presentations.AbcLimited.GetDescription(out sizingInfo);

            // Unit label for the range values. It matches the default 0–100 ranges that initRanges
            // builds when no description is stored.
            rangeGridControl1.UnitString = " (%)";
			// Order matters. initColumns must fill _limitColumnKeys before initRanges can fall
			// back to its first key. initGui runs after initRanges because it selects the combo
			// box entries for the keys initRanges may have replaced.
			initControlForMapLayerType();
			initColumns();
			// On this early return _initializing stays true and DirtyChecker stays inactive, so
			// the handlers ignore input until a later Init succeeds.
			if (!initRanges(showErrorMessage)) return false;
			initGui();

			_initializing = false;

            // Rebuilds the grid once more now that _initializing is false.
            rangeGridControl1.InitRanges();

            // Sizing modes offered in the sizing manager. Equal is not in this list.
            AttributeSizingMode[] sizingModes = new AttributeSizingMode[] { AttributeSizingMode.Uniform, AttributeSizingMode.Quantitative, 
                                                                            AttributeSizingMode.Quality, AttributeSizingMode.Mixed };

            // Regions layers get no sizing manager initialization. initControlForMapLayerType also
            // hides it for them.
            if (_mapLayer.Layer.Type == LayerType.Symbols)
                _sizingManager.Init(rangeGridControl1.GetSymbols(), sizingModes, sizingInfo);
            else if (_mapLayer.Layer.Type == LayerType.Lines)
                _sizingManager.Init(rangeGridControl1.GetPens(), sizingModes, sizingInfo);

            histogramControl.Visible = PresentationsControl_v13.HistogramVisible;
            // ExternalRangesChange is handed over as a callback, so range edits made in the
            // histogram come back into this control.
            histogramControl.Init(this.MapLayer, _presentationDescription, new CommonControls.v19.HistogramControl.HistogramRangesChangedDelegate(ExternalRangesChange));
            _histogramInitialized = true;

            // The baseline is taken after everything is loaded, so later DataChanged calls compare
            // against the final initial state.
            DirtyChecker.IsActive = true;
            DirtyChecker.SetInitialData(mapLayer, _presentationDescription, sizingInfo);

            return true;
		}
		#endregion

        #region _initializationErrorMessage
        public string InitializationErrorMessage
        {
            get { return _initializationErrorMessage; }
        }
        #endregion
        #region SizingInfo
        public SymeLor.GeoMarketing.Api.AttributeSizingInfo SizingInfo
        {
            get
            {
                return _sizingManager.SizingInfo;
            }
        }
        #endregion
		#region PresentationDescription
		/// <summary>
		/// The setter always stores the value. It rebuilds the grid only when a layer is bound and
		/// Init is not running. During Init, initRanges does that work itself.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AbcLimitedPresentationDescription PresentationDescription
		{
			get { return _presentationDescription; }
			set
			{
				_presentationDescription = value;
				if (_mapLayer != null && !_initializing)
				{
					// The grid gets a Clone of each range rather than the description's own range
					// instances.
					this.rangeGridControl1.Ranges = new Range[_presentationDescription.Ranges.Length];
					for (int i = 0; i < this.rangeGridControl1.Ranges.Length; i++)
						this.rangeGridControl1.Ranges[i] = (Range)_presentationDescription.Ranges[i].Clone();
					this.rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
					// Object counts depend on both columns, the ranges and the bounds mode, so
					// they are recomputed whenever any of these is replaced.
					this.rangeGridControl1.RangeStats = _mapLayer.Presentations.AbcLimited.CountObjectsInAbcRanges(_presentationDescription.ColumnKey, _presentationDescription.LimitColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
					this.rangeGridControl1.InitRanges();
					this.sizingManager_SetAttributes();
					// Unlike descriptionChanged, this path does not fire
					// AbcLimitedPresentationDescriptionChanged and does not update the histogram.
					DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
				}
			}
		}

		/// <summary>
		/// Object count of each class.
		/// </summary>
		public int[] RangeStats
		{
			get { return this.rangeGridControl1.RangeStats; }
		}

		/// <summary>
		/// True when all symbols get the one SymbolSize (sizing mode Equal).
		/// </summary>
		public bool UseSameSize
		{
			get { return _sizingManager.SizingInfo.Mode == AttributeSizingMode.Equal; }
		}

		/// <summary>
		/// The equal size of the sizing manager.
		/// </summary>
		public float SymbolSize
		{
			get
			{
				float equalSize, fromScale, toScale;
				// Reads all three scaler values only to return the equal size.
				_sizingManager.GetScalerValues(out equalSize, out fromScale, out toScale);
				return equalSize;
			}
			set
			{
				float equalSize, fromScale, toScale;
				// Reads the current scale limits first, so the setter changes only the equal size
				// and passes fromScale and toScale back unchanged.
				_sizingManager.GetScalerValues(out equalSize, out fromScale, out toScale);
				_sizingManager.SetScalerValues(value, fromScale, toScale);
			}
		}
		#endregion
        #region MapLayer
        public MapLayer MapLayer { get { return _mapLayer; } }
        #endregion
        #region Toolbar
        public PresentationToolbar Toolbar { get { return _toolbar; } }
        #endregion

        #region updateDirtyState
        public void UpdateDirtyState()
        {
            DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
        }
        #endregion

        #region UpdateAfterColumnsChanged
        public bool UpdateAfterColumnsChanged(Layer layer)
        {
            // A change on another layer needs nothing here, and true reports success.
            if (!_mapLayer.Layer.Equals(layer))
                return true;

            // Full re-initialization without a message box: the columns may have been added,
            // removed or retyped, so both lists and the ranges are rebuilt.
            return this.Init(_mapLayer, false);
        }
        #endregion
        #region UpdateAfterMaplayerFilterChanged
        public bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
        {
            // Returns true without work when either layer is null or it is a different map layer.
            // Otherwise only the per-range object counts are refreshed.
            if (mapLayer == null || _mapLayer == null || !(_mapLayer.Equals(mapLayer)))
                return true;
            return updateRangeObjectCounts();
        }
        #endregion
        #region UpdateAfterLayerObjectCountChanged
        public bool UpdateAfterLayerObjectCountChanged(Layer layer)
        {
            if (layer == null || _mapLayer == null || !(_mapLayer.Layer.Equals(layer)))
                return true;
            return updateRangeObjectCounts();
        }
        #endregion

        #region ExternalRangesChange
        /// <summary>
        /// Callback from the histogram. It adopts the given array itself as both the description's
        /// and the grid's ranges. Because setSelectedColorCombinationToRanges writes into those
        /// same Range objects, the histogram's array is recolored too.
        /// </summary>
        public void ExternalRangesChange(Range[] changedRanges)
        {
            _presentationDescription.Ranges = changedRanges;
            // DisplayColorCount is set to the new class count before the combination is applied,
            // so the combo supplies colors for every range.
            this.cbColorCombinations.DisplayColorCount = changedRanges.Length;
            this.setSelectedColorCombinationToRanges(changedRanges);
            _toolbar.SetClasses(changedRanges.Length);
            rangeGridControl1.Ranges = changedRanges;
            rangeGridControl1.RangeStats = _mapLayer.Presentations.AbcLimited.CountObjectsInAbcRanges(_presentationDescription.ColumnKey, _presentationDescription.LimitColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
            rangeGridControl1.InitRanges();
            sizingManager_SetAttributes();

            // true regenerates the default legend texts, because the number or bounds of the
            // ranges may have changed.
            descriptionChanged(true);
        }
        #endregion

        #region HasAnyTextboxFocus()
        /// <summary>
        /// Lets callers detect an unfinished edit in a sizing text box or a grid cell.
        /// </summary>
        public bool HasAnyTextboxFocus()
        {
            return _sizingManager.HasAnyTextboxFocus() || rangeGridControl1.IsInEditMode;
        }
        #endregion

        #region InitControlForMapLayerType

        /// <summary>
        /// Lays out the control by layer type. Regions use brushes and no sizing, while Lines and
        /// Symbols show the sizing controls and set the toolbar's attribute type. The color combo
        /// then sits 4 px above the toolbar (Regions) or above the sizing controls. The grid fills
        /// the space down to 4 px above the histogram when it is visible, otherwise down to 4 px
        /// above the color combo.
        /// </summary>
        private void initControlForMapLayerType()
		{
            this.SuspendLayout();

			if (_mapLayer.Layer.Type == LayerType.Regions)
			{
                rangeGridControl1.LayerMode = "RgBrush";
                _toolbar.ButtonVisible_EqualAttributes = false;
                _sizingManager.Visible = false;

                // Anchor is cleared while the control is moved and then set again, so the new
                // position fixes the distances that the bottom/left/right anchoring keeps on later
                // resizes.
                cbColorCombinations.Anchor = AnchorStyles.None;
                cbColorCombinations.Location = new Point(cbColorCombinations.Left, _toolbar.Top - 4 - cbColorCombinations.Height);
                cbColorCombinations.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            }
			else if (_mapLayer.Layer.Type == LayerType.Lines)
			{
                rangeGridControl1.LayerMode = "RgPen";
                _toolbar.ButtonVisible_EqualAttributes = true;
                _toolbar.SetAttributeType(PresentationToolbar.AttributeType.Pen);
                _sizingManager.Visible = true;

                cbColorCombinations.Anchor = AnchorStyles.None;
                cbColorCombinations.Location = new Point(cbColorCombinations.Left, _sizingManager.Location.Y - 4 - cbColorCombinations.Height);
                cbColorCombinations.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            }
			else if (_mapLayer.Layer.Type == LayerType.Symbols)
			{
                rangeGridControl1.LayerMode = "RgSymbol";
                _toolbar.ButtonVisible_EqualAttributes = true;
                _toolbar.SetAttributeType(PresentationToolbar.AttributeType.Symbol);
                _sizingManager.Visible = true;

                cbColorCombinations.Anchor = AnchorStyles.None;
                cbColorCombinations.Location = new Point(cbColorCombinations.Left, _sizingManager.Location.Y - 4 - cbColorCombinations.Height);
                cbColorCombinations.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            }

            // Same detach-and-reanchor step for the grid, so its new height becomes the distance
            // kept to the bottom edge.
            this.rangeGridControl1.Anchor = AnchorStyles.None;
            if (PresentationsControl_v13.HistogramVisible)
                this.rangeGridControl1.Size = new Size(this.rangeGridControl1.Width, this.histogramControl.Top - this.rangeGridControl1.Top - 4);
            else
                this.rangeGridControl1.Size = new Size(this.rangeGridControl1.Width, this.cbColorCombinations.Top - this.rangeGridControl1.Top - 4);

            this.rangeGridControl1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;

            // Called again from handle_toolbar_ShowDataDistributionClicked, so the grid height
            // follows the histogram being shown or hidden.
            this.ResumeLayout();
        }

		#endregion

		#region Disposable Stuff

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                if (components != null)
				    components.Dispose();
			}

			// The color combination combo is disposed explicitly before the base class disposes
			// the remaining child controls.
			if (disposing) this.cbColorCombinations.Dispose();

			base.Dispose( disposing );
		}

		#endregion
        #region designer code
        /// <summary>
        /// Designer layout. Several grid settings here (DecimalPlaces -1, LayerMode, empty Ranges
        /// and RangeStats) are placeholders that initRanges and initControlForMapLayerType
        /// overwrite during Init.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegABCPresentationControl));
            this.rangeGridControl1 = new SymeLor.GeoMarketing.Gui.RangeGridControl();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label2 = new System.Windows.Forms.Label();
            this.cbColumns = new System.Windows.Forms.ComboBox();
            this.cbLimitColumn = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
            this.cbColorCombinations = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
            this.cmbDummy = new System.Windows.Forms.ComboBox();
            this.histogramControl = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19.HistogramControl();
            this.SuspendLayout();
            // 
            // rangeGridControl1
            // 
            resources.ApplyResources(this.rangeGridControl1, "rangeGridControl1");
            this.rangeGridControl1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rangeGridControl1.DecimalPlaces = -1;
            this.rangeGridControl1.LayerMode = "RgBrush";
            this.rangeGridControl1.Name = "rangeGridControl1";
            this.rangeGridControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.LowerExQ_UpperInQ;
            this.rangeGridControl1.Ranges = new SymeLor.GeoMarketing.Api.Range[0];
            this.rangeGridControl1.RangeStats = new int[0];
            this.rangeGridControl1.ShowContextMenu = false;
            this.rangeGridControl1.UnitString = "";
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
            // 
            // cbLimitColumn
            // 
            resources.ApplyResources(this.cbLimitColumn, "cbLimitColumn");
            this.cbLimitColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLimitColumn.Name = "cbLimitColumn";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _toolbar
            // 
            resources.ApplyResources(this._toolbar, "_toolbar");
            this._toolbar.BackColor = System.Drawing.Color.White;
            this._toolbar.ButtonTooltip_Settings = "";
            this._toolbar.ButtonVisible_DefineSizes = false;
            this._toolbar.ButtonVisible_Distribution = false;
            this._toolbar.ButtonVisible_EqualAttributes = true;
            this._toolbar.ButtonVisible_LegendSettings = true;
            this._toolbar.ButtonVisible_LoadSaveRanges = true;
            this._toolbar.ButtonVisible_RangeBounds = true;
            this._toolbar.ButtonVisible_RangeCount = true;
            this._toolbar.ButtonVisible_Settings = false;
            this._toolbar.ButtonVisible_ShowDataDistribution = true;
            this._toolbar.ButtonVisible_ShowHideLayerObjects = false;
            this._toolbar.Name = "_toolbar";
            // 
            // cbColorCombinations
            // 
            this.cbColorCombinations.AddToPaletteEntryAvailable = true;
            resources.ApplyResources(this.cbColorCombinations, "cbColorCombinations");
            this.cbColorCombinations.DisplayColorCount = 0;
            this.cbColorCombinations.DisplayMode = SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox.ListMode.All;
            this.cbColorCombinations.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cbColorCombinations.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbColorCombinations.FormattingEnabled = true;
            this.cbColorCombinations.Name = "cbColorCombinations";
            this.cbColorCombinations.SelectedItem = null;
            this.cbColorCombinations.SelectedObject = null;
            // 
            // cmbDummy
            // 
            resources.ApplyResources(this.cmbDummy, "cmbDummy");
            this.cmbDummy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDummy.FormattingEnabled = true;
            this.cmbDummy.Name = "cmbDummy";
            // 
            // histogramControl
            // 
            resources.ApplyResources(this.histogramControl, "histogramControl");
            this.histogramControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.histogramControl.Name = "histogramControl";
            // 
            // RegABCPresentationControl
            // 
            this.Controls.Add(this.histogramControl);
            this.Controls.Add(this.cmbDummy);
            this.Controls.Add(this.cbColorCombinations);
            this.Controls.Add(this._toolbar);
            this.Controls.Add(this.cbLimitColumn);
            this.Controls.Add(this.cbColumns);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.rangeGridControl1);
            this.Controls.Add(this.label1);
            this.MinimumSize = new System.Drawing.Size(257, 220);
            this.Name = "RegABCPresentationControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Makes the description's columns valid for the current layer, fills the grid with ranges
        /// and counts, and syncs the color combo. It returns false only when the layer has no
        /// Ganzzahl or Kommazahl column.
        /// </summary>
        private bool initRanges(bool showErrorMessage)
        {
            // A value column that no longer exists or is not numeric is replaced by the sentinel,
            // which sends the code into the fallback branch below.
            if (!_mapLayer.Layer.Columns.Exist(_presentationDescription.ColumnKey) || 
                !_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].IsNumeric)
                _presentationDescription.ColumnKey = NullColumnKey;
            // The limit column may be of any type. A missing one is replaced by the layer's first
            // column, which needs initColumns to have run.
            if (!_mapLayer.Layer.Columns.Exist(_presentationDescription.LimitColumnKey))
                _presentationDescription.LimitColumnKey = (string)_limitColumnKeys[0];

            if (_presentationDescription.ColumnKey == NullColumnKey)
            {
                // Fallback branch: bounds mode is reset, and the default ranges built below take
                // their mode from the grid.
                rangeGridControl1.RangeBoundsMode = RangeBoundsMode.LowerEx_UpperIn;
                _presentationDescription.RangeBoundsMode = RangeBoundsMode.LowerEx_UpperIn;

                // Picks the first column of type Ganzzahl or Kommazahl, the same filter
                // initColumns uses for cbColumns.
                for (int i = 0; i < _mapLayer.Layer.Columns.Count; i++)
                {
                    if (_mapLayer.Layer.Columns[i].Type == LayerColumnType.Ganzzahl ||
                        _mapLayer.Layer.Columns[i].Type == LayerColumnType.Kommazahl)
                    {
                        _presentationDescription.ColumnKey = _mapLayer.Layer.Columns[i].Key;
                        break;
                    }
                }
                if (_presentationDescription.ColumnKey == NullColumnKey)
                {
                    // The message is stored even when it is not shown, so callers can read it
                    // through InitializationErrorMessage.
                    _initializationErrorMessage = GuiManager.StringTable.Get("NoNumericColumnFound", _mapLayer.Layer.Name);
                    if (showErrorMessage)
                        MessageBox.Show(this, _initializationErrorMessage, GuiManager.StringTable.Get("NoNumericColumnFoundHeader"), MessageBoxButtons.OK);
                    return false;
                }

                // DialogManager caches one description per layer key and column key, and
                // saveRanges writes to it. A stored description for the chosen column replaces the
                // current one, ranges and bounds mode included.
                AbcLimitedPresentationDescription desc = DialogManager.Instance.GetAbcLimitedPresentationDescription(_mapLayer.Layer.Key, _presentationDescription.ColumnKey);
                if (desc.ColumnKey != NullColumnKey)
                {
                    _presentationDescription = desc;
                    this.rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
                    this.rangeGridControl1.Ranges = _presentationDescription.Ranges;
                }
                else
                {
                    // Nothing is stored, so three default classes are built. Each gets the same
                    // color for brush, symbol and pen, and the colors come from a three-color
                    // ExtremesToMiddle ramp.
                    Range[] ranges = new SymeLor.GeoMarketing.Api.Range[3];

                    Color[] colors = ColorCombinationPalette.GetDefaultColorRampColors(ranges.Length, ColorRampType.ExtremesToMiddle);
                    for (int i = 0; i < 3; i++)
                    {
                        RgBrush brush = new RgBrush();
                        brush.Type = RegioBrushType.Solid;
                        brush.ForeColor = colors[i];

                        RgSymbol symbol = new RgSymbol();
                        symbol.UsesOriginalColor = false;
                        symbol.Color = colors[i];
                        symbol.Size = 3;//Leave at 3 since symbol size 2 is always very small no matter what datapoint wise

                        RgPen pen = new RgPen();
                        pen.Size = 0.6f;
                        pen.Color = colors[i];

                        ranges[i] = new Range();
                        ranges[i].Brush = brush;
                        ranges[i].Pen = pen;
                        ranges[i].Symbol = symbol;
                    }

                    // Default bounds are 0–25, 25–50 and 50–100, matching the " (%)" unit set in
                    // Init.
                    ranges[0].LowValue = 0m;
                    ranges[0].HighValue = 25m;
                    ranges[1].LowValue = 25m;
                    ranges[1].HighValue = 50m;
                    ranges[2].LowValue = 50m;
                    ranges[2].HighValue = 100m;

                    this.rangeGridControl1.Ranges = ranges;
                    // The grid's mode is still LowerEx_UpperIn from the start of this branch, so
                    // the description receives that mode together with the new ranges.
                    _presentationDescription.RangeBoundsMode = this.rangeGridControl1.RangeBoundsMode;
                    _presentationDescription.Ranges = this.rangeGridControl1.Ranges;
                }
            }
            else
            {
                // Valid column: the grid works on clones of the description's ranges, so grid
                // edits only reach the description when a handler assigns rangeGridControl1.Ranges
                // back.
                this.rangeGridControl1.Ranges = new Range[_presentationDescription.Ranges.Length];
                for (int i = 0; i < this.rangeGridControl1.Ranges.Length; i++)
                    this.rangeGridControl1.Ranges[i] = (Range)_presentationDescription.Ranges[i].Clone();

                this.rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
            }

            // All paths show values with two decimals.
            this.rangeGridControl1.DecimalPlaces = 2;
            this.rangeGridControl1.RangeStats = _mapLayer.Presentations.AbcLimited.CountObjectsInAbcRanges(_presentationDescription.ColumnKey, _presentationDescription.LimitColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
            this.rangeGridControl1.InitRanges();

            this.cbColorCombinations.DisplayColorCount = this.rangeGridControl1.Ranges.Length;
            // Preselects the combo with the grid's current brushes, so it reflects the ranges' own
            // colors.
            this.cbColorCombinations.SelectedObject = this.rangeGridControl1.GetBrushes();

            // false keeps the loaded legend texts. descriptionChanged still regenerates them when
            // their count differs from the range count.
            this.descriptionChanged(false);

            return true;
        }


		/// <summary>
		/// Initializes the columns combobox.
		/// </summary>
		private void initColumns()
		{
			// The lists and combo boxes are cleared and refilled together, so indexes stay
			// parallel. Every column goes into the limit list; only Ganzzahl and Kommazahl columns
			// go into the value list.
			_columnKeys.Clear();
			_limitColumnKeys.Clear();
			this.cbColumns.Items.Clear();
			this.cbLimitColumn.Items.Clear();
			for (int i = 0; i < _mapLayer.Layer.Columns.Count; i++)
			{
				_limitColumnKeys.Add(_mapLayer.Layer.Columns[i].Key);
				this.cbLimitColumn.Items.Add(_mapLayer.Layer.Columns[i].ToString());
				if (_mapLayer.Layer.Columns[i].Type == LayerColumnType.Ganzzahl ||
					_mapLayer.Layer.Columns[i].Type == LayerColumnType.Kommazahl)
				{
					_columnKeys.Add(_mapLayer.Layer.Columns[i].Key);
					this.cbColumns.Items.Add(_mapLayer.Layer.Columns[i].ToString());
				}
			}
		}
		/// <summary>
		/// Initializes the GUIControls.
		/// </summary>
		private void initGui()
		{
			// When no key matches, a combo box keeps its previous selection. The handlers do not
			// react, because _initializing is still true.
			_toolbar.ButtonVisible_Distribution = false;
			_toolbar.SetClasses(this.rangeGridControl1.Ranges.Length);
			_toolbar.SetRangeBoundsMode(this.rangeGridControl1.RangeBoundsMode);

			for (int i = 0; i < _columnKeys.Count; i++)
			{
				if ((string)_columnKeys[i] == _presentationDescription.ColumnKey)
				{
					this.cbColumns.SelectedIndex = i;
					break;
				}
			}
			for (int i = 0; i < _limitColumnKeys.Count; i++)
			{
				if ((string)_limitColumnKeys[i] == _presentationDescription.LimitColumnKey)
				{
					this.cbLimitColumn.SelectedIndex = i;
					break;
				}
			}
		}

        /// <summary>
        /// Returns a point which is a few pixels above the mouse pointer
        /// and is then set back if the control does not fit on the screen.
        /// </summary>
        /// <returns></returns>
        private Point getLocation(Control c)
        {
            // Starts at the mouse position and pulls the point back when the control would leave
            // the screen. Example: screen right edge 1920, control width 300, mouse X 1800 gives
            // 2100 > 1920, so X becomes 1920 − 350 = 1570. The bottom edge uses a 75 px margin in
            // the same way.
            Point locP = Control.MousePosition;

            if (locP.X + c.Width > Screen.FromControl(this).Bounds.Right)
                locP.X = Screen.FromControl(this).Bounds.Right - (c.Width + 50);

            if (locP.Y + c.Height > Screen.FromControl(this).Bounds.Bottom)
                locP.Y = Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);

            return locP;
        }

		#endregion

		#region Event Handlers
    
        #region cbColumns_SelectedIndexChanged()
		/// <summary>
		/// This event is fired whenever the column selection changed.
		/// </summary>
		private void handle_cbColumns_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            try
            {
                // SelectedItem is null while the list is empty or nothing is chosen, which also
                // protects the index lookup into _columnKeys.
                if (!_initializing && this.cbColumns.SelectedItem != null)
                {
                    // Must run before ColumnKey changes: the current description is stored under
                    // the old column's key, so switching back later restores these ranges.
                    saveRanges();

                    if (_presentationDescription.ColumnKey != (string)_columnKeys[this.cbColumns.SelectedIndex])
                    {
                        _presentationDescription.ColumnKey = (string)_columnKeys[this.cbColumns.SelectedIndex];

                        this.rangeGridControl1.DecimalPlaces = 2;
                        // A description stored earlier for the new column replaces the current
                        // one, along with its bounds mode. Without one, the current ranges are
                        // kept and only the column changes.
                        AbcLimitedPresentationDescription desc = DialogManager.Instance.GetAbcLimitedPresentationDescription(_mapLayer.Layer.Key, _presentationDescription.ColumnKey);
                        if (desc.ColumnKey != NullColumnKey)
                        {
                            _presentationDescription = desc;
                            this.rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
                            this._toolbar.SetRangeBoundsMode(this.rangeGridControl1.RangeBoundsMode);
                            this.rangeGridControl1.Ranges = _presentationDescription.Ranges;
                        }
                        // Counts are recomputed in both cases, because the value column changed
                        // even when the ranges did not.
                        this.rangeGridControl1.RangeStats = _mapLayer.Presentations.AbcLimited.CountObjectsInAbcRanges(_presentationDescription.ColumnKey, _presentationDescription.LimitColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
                        this.rangeGridControl1.InitRanges();

                        this.cbColorCombinations.DisplayColorCount = this.rangeGridControl1.Ranges.Length;
                        this.cbColorCombinations.SelectedObject = this.rangeGridControl1.GetBrushes();

                        this._toolbar.SetClasses(this.rangeGridControl1.Ranges.Length);
                    }

                    // Runs even when the same column was reselected, regenerating the default
                    // legend texts.
                    descriptionChanged(true);
                }
            }
            catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}
        #endregion

        #region CbLimitColumn_SelectedIndexChanged

        /// <summary>
        /// This event is fired whenever the column selection changed.
        /// </summary>
        private void handle_cbLimitColumn_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            try
            {
                if (!_initializing && cbLimitColumn.SelectedItem != null)
                {
                    // Stores the description under its current value column before the limit
                    // column changes.
                    saveRanges();

                    if (_presentationDescription.LimitColumnKey != (string)_limitColumnKeys[cbLimitColumn.SelectedIndex])
                    {
                        _presentationDescription.LimitColumnKey = (string)_limitColumnKeys[cbLimitColumn.SelectedIndex];
                        // Ranges stay as they are, and only the per-range object counts for the
                        // new limit column are recomputed.
                        this.rangeGridControl1.RangeStats = _mapLayer.Presentations.AbcLimited.CountObjectsInAbcRanges(_presentationDescription.ColumnKey, _presentationDescription.LimitColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
                        this.rangeGridControl1.InitRanges();

                        this.cbColorCombinations.DisplayColorCount = this.rangeGridControl1.Ranges.Length;
                        this.cbColorCombinations.SelectedObject = this.rangeGridControl1.GetBrushes();
                    }

                    descriptionChanged(true);
                }
            }
            catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}
        #endregion

        /// <summary>
        /// Caches the description in DialogManager under layer key and current value column. Both
        /// column handlers later read this cache back.
        /// </summary>
        private void saveRanges()
        {
            DialogManager.Instance.AddAbcLimitedPresentationDescription(_mapLayer.Layer.Key, _presentationDescription.ColumnKey, _presentationDescription);
        }

        #region ChangeRangeCount

        /// <summary>
        /// Resizes the range list to newRangeCount around the grid's current row, and moves the
        /// legend labels with the ranges. It sets the grid with _initializing raised, so the
        /// handlers ignore grid events meanwhile. The caller copies the result into the
        /// description.
        /// </summary>
        private void changeRangeCount(int newRangeCount)
		{
            if (!_initializing)
            {
                int diff = newRangeCount - this.rangeGridControl1.Ranges.Length;

                Range[] newRanges = new Range[newRangeCount];
                string[] newLabels = new string[newRangeCount];

                // The current row is clamped to the last new index. When removing ranges, this
                // keeps pos + removed count within the old array.
                int pos = this.rangeGridControl1.CurrentRow;
                if (pos > newRangeCount - 1)
                    pos = newRangeCount - 1;

                // Adding: ranges up to pos are kept, and diff new ranges are inserted after pos by
                // splitting the range after pos. Example: 0–25, 25–50, 50–100, pos 0, count 3→4
                // gives step (50−25)/2 = 12.5, a new range 25–37.5, and the old 25–50 becomes
                // 37.5–50.
                if (diff > 0)
                {
                    // zuerst alle Ranges bis zur current Row übernehmen
                    int i = 0;
                    for (; i <= pos; i++)
                    {
                        newRanges[i] = this.rangeGridControl1.Ranges[i];
                        newLabels[i] = _presentationDescription.LegendRangeStrings[i];
                    }

                    // When pos is the last range there is no upper neighbour, so the step is 0 and
                    // the inserted ranges all sit at that range's high value with zero width.
                    decimal valueStep;

                    //wenn man die oberste Range aufteilt, ist der Wertebereich der locative Bereich
                	if (pos == this.rangeGridControl1.Ranges.Length - 1)
                        valueStep = 0;
                    else
                        valueStep = (this.rangeGridControl1.Ranges[pos + 1].HighValue - this.rangeGridControl1.Ranges[pos].HighValue) / (diff + 1);

                    // und neue ranges zwischenschalten
                    while (i <= pos + diff)
                    {
                        // Bounds follow from the offset after pos. The inserted range copies its
                        // brush, symbol and pen from range pos and gets an empty label.
                        Range newRange = new Range(this.rangeGridControl1.Ranges[pos].HighValue + (i - 1 - pos) * valueStep, this.rangeGridControl1.Ranges[pos].HighValue + (i - pos) * valueStep);
                        newRange.Brush = new RgBrush(this.rangeGridControl1.Ranges[pos].Brush);
                        newRange.Symbol = (RgSymbol)this.rangeGridControl1.Ranges[pos].Symbol.Clone();
                        newRange.Pen = new RgPen(this.rangeGridControl1.Ranges[pos].Pen);
                        newRanges[i] = newRange;
                        newLabels[i] = "";
                        i++;
                    }

                    // alle weiteren bis zum Schluss
                    if (i < newRangeCount)
                    {
                        // The first old range after the insertion (old pos+1) keeps its high
                        // value, and its low value moves up to the last inserted high value.
                        Range r = this.rangeGridControl1.Ranges[i - diff];
                        r.LowValue = this.rangeGridControl1.Ranges[pos].HighValue + (i - 1 - pos) * valueStep;
                        newRanges[i] = r;
                        newLabels[i] = _presentationDescription.LegendRangeStrings[i - diff];
                        i++;
                    }
                    while (i < newRangeCount)
                    {
                        newRanges[i] = this.rangeGridControl1.Ranges[i - diff];
                        newLabels[i] = _presentationDescription.LegendRangeStrings[i - diff];
                        i++;
                    }
                }
                else if (diff < 0) // soll wieder gelöscht werden
                {
                    // Removing: the ranges from pos up to pos+|diff|−1 are dropped, and the next
                    // range is stretched down to close the gap. Example: 0–25, 25–37.5, 37.5–50,
                    // 50–100, pos 1, count 4→3 gives 0–25, 25–50, 50–100.
                    decimal learstUntil = this.rangeGridControl1.Ranges[0].LowValue;

                    int i = 0;
                    for (; i < pos; i++)
                    {
                        newRanges[i] = this.rangeGridControl1.Ranges[i];
                        newLabels[i] = _presentationDescription.LegendRangeStrings[i];
                    }

                    // diff is negative, so this moves i forward by the number of removed ranges,
                    // to the first range that is kept after them.
                    i -= diff;  // Range, von der der neue Bereich kommt

                    if (i < this.rangeGridControl1.Ranges.Length)
                    {
                        // When pos is 0 the first remaining range starts at the old overall low
                        // value. Otherwise it starts at the high value of the range now before it.
                        if (i + diff == 0)
                        {
                            newRanges[i + diff] = this.rangeGridControl1.Ranges[i];
                            newRanges[i + diff].LowValue = learstUntil;
                        }
                        else
                        {
                            newRanges[i + diff] = this.rangeGridControl1.Ranges[i];
                            newRanges[i + diff].LowValue = this.rangeGridControl1.Ranges[i + diff - 1].HighValue;
                        }

                        newLabels[i + diff] = _presentationDescription.LegendRangeStrings[i];
                        i++;
                        while (i < this.rangeGridControl1.Ranges.Length)
                        {
                            newRanges[i + diff] = this.rangeGridControl1.Ranges[i];
                            newLabels[i + diff] = _presentationDescription.LegendRangeStrings[i];
                            i++;
                        }
                    }
                }

                // Raised while the new ranges go into the grid, so RangeChanged and
                // PropertyChanged handlers skip any event this causes.
                _initializing = true;

                // The color count is set first, so the combo supplies a color for each of the new
                // ranges.
                this.cbColorCombinations.DisplayColorCount = newRanges.Length;
                this.setSelectedColorCombinationToRanges(newRanges);

                this.rangeGridControl1.Ranges = newRanges;
                this.rangeGridControl1.RangeStats = _mapLayer.Presentations.AbcLimited.CountObjectsInAbcRanges(_presentationDescription.ColumnKey, _presentationDescription.LimitColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
                this.rangeGridControl1.InitRanges();
                // The labels are assigned after the grid is rebuilt. Any mismatch with the range
                // count is resolved later in descriptionChanged.
                _presentationDescription.LegendRangeStrings = newLabels;

                this.sizingManager_SetAttributes();
                _initializing = false;
            }
        }
        #endregion

        #region handle_rangeGridControl1_RangeChanged

        private void handle_rangeGridControl1_RangeChanged(object sender, System.EventArgs e)
		{
            try
            {
                // Recounts because edited bounds move objects between ranges. true then
                // regenerates legend texts to match the new bounds.
                if (!_initializing)
                {
                    this.rangeGridControl1.RangeStats = _mapLayer.Presentations.AbcLimited.CountObjectsInAbcRanges(_presentationDescription.ColumnKey, _presentationDescription.LimitColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
                    this.rangeGridControl1.InitRangeStats();
                    _presentationDescription.Ranges = rangeGridControl1.Ranges;
                    this.descriptionChanged(true);
                }
            }
            catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
        }
        #endregion

        #region descriptionChanged

        /// <summary>
        /// Common end of most edits. It refreshes legend texts when asked, or when the label count
        /// no longer matches the range count (for example 4 labels for 3 ranges). It then updates
        /// the histogram once it is initialized, reports the data to DirtyChecker and raises the
        /// change event. GetDefaultLegendTexts returns a description that replaces the field.
        /// </summary>
        private void descriptionChanged(bool setDefaultLegendText)
        {
            if (setDefaultLegendText)
                _presentationDescription = _mapLayer.Presentations.AbcLimited.GetDefaultLegendTexts(_presentationDescription);

            //Wenn die Länge der Legendenstrings und die der Ranges nicht übereinstimmt, werden die Defaults expliziert zugewiesen
            if (_presentationDescription.LegendRangeStrings.Length != _presentationDescription.Ranges.Length)
                _presentationDescription = _mapLayer.Presentations.AbcLimited.GetDefaultLegendTexts(_presentationDescription);

            if (_histogramInitialized)
                this.histogramControl.DescriptionChanged(_presentationDescription);
            
            DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
            if (AbcLimitedPresentationDescriptionChanged != null)
                AbcLimitedPresentationDescriptionChanged(-1);
		}

        /// <summary>
        /// Applies the combo's colors to the grid's ranges and stores them. false keeps the legend
        /// texts, because colors do not change range bounds.
        /// </summary>
        private void colorCombinationChanged()
        {
            this.setSelectedColorCombinationToRanges(this.rangeGridControl1.Ranges);
            this.rangeGridControl1.InitRanges();
            this.rangeGridControl1.Refresh();
            _presentationDescription.Ranges = this.rangeGridControl1.Ranges;
            this.sizingManager_SetAttributes();
            this.descriptionChanged(false);
        }

        #endregion

        #region handle_sizingManager_Attributes

        /// <summary>
        /// Pushes the grid's symbols or pens into the sizing manager. Regions layers have no
        /// sizing.
        /// </summary>
        private void sizingManager_SetAttributes()
        {
            if (_mapLayer.Layer.Type == LayerType.Symbols)
                _sizingManager.SetAttributes(this.rangeGridControl1.GetSymbols());
            else if (_mapLayer.Layer.Type == LayerType.Lines)
                _sizingManager.SetAttributes(this.rangeGridControl1.GetPens());
        }

        /// <summary>
        /// Like sizingManager_SetAttributes, but also reports whether a size was edited, so the
        /// sizing manager can respond to a size change.
        /// </summary>
        private void sizingManager_AttributesChanged(bool sizeChanged)
        {
            if (_mapLayer.Layer.Type == LayerType.Symbols)
                _sizingManager.AttributesChanged(this.rangeGridControl1.GetSymbols(), sizeChanged);
            else if (_mapLayer.Layer.Type == LayerType.Lines)
                _sizingManager.AttributesChanged(this.rangeGridControl1.GetPens(), sizeChanged);
        }

        /// <summary>
        /// Hands the sizing manager the grid's live array, so the sizes it sets land directly in
        /// the grid's ranges.
        /// </summary>
        private Range[] sizingManager_BeforeSetSizesToRanges()
        {
            return rangeGridControl1.Ranges;
        }

        /// <summary>
        /// After the sizing manager has changed sizes in place, the grid is redrawn and the
        /// description gets the array. Only DirtyChecker is told, not the histogram or the change
        /// event.
        /// </summary>
        private void sizingManager_AfterSetSizes()
        {
            this.rangeGridControl1.InitRanges();
            _presentationDescription.Ranges = this.rangeGridControl1.Ranges;
            DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
        }

        /// <summary>
        /// Only the sizing info changed, so DirtyChecker gets that alone.
        /// </summary>
        private void sizingManager_AfterSizingModeChanged()
        {
            DirtyChecker.SizingInfoChanged(_sizingManager.SizingInfo);
        }
        #endregion

        private void handle_rangeGridControl1_PropertyChanged(object sender, System.EventArgs e)
		{
             if (!_initializing)
             {
                 // Reads the grid's size-changed flag, which decides below whether the sizing
                 // manager treats the edit as a size change.
                 bool sizeChanged = rangeGridControl1.GetSizeChangedFlag(true);

                _presentationDescription.Ranges = this.rangeGridControl1.Ranges;

                 // Keeps the combo showing the ranges' current brushes after a color edit in the
                 // grid.
                 this.cbColorCombinations.SelectedObject = this.rangeGridControl1.GetBrushes();

                 sizingManager_AttributesChanged(sizeChanged);

                 descriptionChanged(false);
             }
        } // handle_rangeGridControl1_PropertyChanged

		private void handle_toolbar_LoadRangesClicked(object sender, System.EventArgs e)
		{
            try
            {
                // The grid's LoadRangesFromFile returns the stream after its own reading. The
                // legend settings follow in exactly the order handle_toolbar_SaveRangesClicked
                // writes them, so both lists must change together.
                System.IO.FileStream fileStream = this.rangeGridControl1.LoadRangesFromFile();

                if (fileStream != null)
                {
                    try
                    {
                        try
                        {
                            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                            formatter.Binder = new StarDistControl.LegendSettingsBinder();
                            // The binder governs which types the formatter may resolve while
                            // reading. A failed read stops the sequence silently, and fields read
                            // before it keep their new values.
                            _presentationDescription.LegendColumns = (int)formatter.Deserialize(fileStream);
                            _presentationDescription.LegendRangeStrings = (string[])formatter.Deserialize(fileStream);
                            _presentationDescription.LegendRangeStringsFont = (SymeLor.GeoMarketing.Api.RgFont)formatter.Deserialize(fileStream);
                            _presentationDescription.LegendSubtitle = (string)formatter.Deserialize(fileStream);
                            _presentationDescription.LegendSubtitleFont = (SymeLor.GeoMarketing.Api.RgFont)formatter.Deserialize(fileStream);
                            _presentationDescription.LegendTitle = (string)formatter.Deserialize(fileStream);
                            _presentationDescription.LegendTitleFont = (SymeLor.GeoMarketing.Api.RgFont)formatter.Deserialize(fileStream);
                            _presentationDescription.UseDefaultLegendText = (bool)formatter.Deserialize(fileStream);
                            _presentationDescription.ShowLegendObjectCounts = (bool)formatter.Deserialize(fileStream);
                            _presentationDescription.UseIndividualLineWidths = (bool)formatter.Deserialize(fileStream);
                        }
                        catch { }
                    }
                    finally
                    {
                        // The stream is closed on every path. A failure while closing is ignored.
                        try
                        {
                            if (fileStream != null) fileStream.Close();
                        }
                        catch { }
                        finally
                        {
                            fileStream = null;
                        }
                    }
                }
                // Runs even when no stream was returned. Default legend texts are regenerated only
                // when UseDefaultLegendText is set, so loaded custom texts survive.
                descriptionChanged(_presentationDescription.UseDefaultLegendText);
            }
            catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
        }

		private void handle_toolbar_SaveRangesClicked(object sender, System.EventArgs e)
		{
            try
            {
                System.IO.FileStream fileStream = this.rangeGridControl1.SaveRangesToFile();

                if (fileStream != null)
                {
                    try
                    {
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        // Write order must match the read order in
                        // handle_toolbar_LoadRangesClicked.
                        formatter.Serialize(fileStream, _presentationDescription.LegendColumns);
                        formatter.Serialize(fileStream, _presentationDescription.LegendRangeStrings);
                        formatter.Serialize(fileStream, _presentationDescription.LegendRangeStringsFont);
                        formatter.Serialize(fileStream, _presentationDescription.LegendSubtitle);
                        formatter.Serialize(fileStream, _presentationDescription.LegendSubtitleFont);
                        formatter.Serialize(fileStream, _presentationDescription.LegendTitle);
                        formatter.Serialize(fileStream, _presentationDescription.LegendTitleFont);
                        formatter.Serialize(fileStream, _presentationDescription.UseDefaultLegendText);
                        formatter.Serialize(fileStream, _presentationDescription.ShowLegendObjectCounts);
                        formatter.Serialize(fileStream, _presentationDescription.UseIndividualLineWidths);
                    }
                    finally
                    {
                        try
                        {
                            if (fileStream != null) fileStream.Close();
                        }
                        catch { }
                        finally
                        {
                            fileStream = null;
                        }
                    }
                }
            }
            catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
        }
		/// <summary>
		/// The toolbar passes the new class count, despite the parameter name. true regenerates
		/// legend texts for the new ranges.
		/// </summary>
		private void handle_toolbar_ClassCountChanged(int pos)
		{
            try
            {
                this.changeRangeCount(pos);
                _presentationDescription.Ranges = this.rangeGridControl1.Ranges;
                descriptionChanged(true);
            }
            catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
        }
		/// <summary>
		/// Recounts, because the bounds mode decides which range an object on a boundary value
		/// belongs to.
		/// </summary>
		private void handle_toolbar_RangeBoundsModeChanged(RangeBoundsMode rbm)
		{
            try
            {
                this.rangeGridControl1.RangeBoundsMode = rbm;
                this.rangeGridControl1.RangeStats = _mapLayer.Presentations.AbcLimited.CountObjectsInAbcRanges(_presentationDescription.ColumnKey, _presentationDescription.LimitColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
                this.rangeGridControl1.InitRanges();
                _presentationDescription.RangeBoundsMode = this.rangeGridControl1.RangeBoundsMode;
                this.descriptionChanged(true);
            }
            catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
        }

		private void handle_toolbar_EqualAttributesClicked(object sender, System.EventArgs e)
		{
			// Copies range 0's symbol (Symbols) or pen (Lines) to every other range. Each range
			// keeps its own size, because the size is saved before the clone and restored after.
			// The color combination is then reapplied, so colors stay per range and only the other
			// attributes become equal.
			try
			{
                float sizeOfRange0 = 0;

                // Regions layers fall through unchanged; initControlForMapLayerType hides this
                // button for them.
                if (_mapLayer.Layer.Type == LayerType.Symbols && this.rangeGridControl1.Ranges.Length != 0)
                {
                    _initializing = true;

                    for (int i = 1; i < this.rangeGridControl1.Ranges.Length; i++)
                    {
                        // Despite its name, sizeOfRange0 holds range i's own size here, which is
                        // what gets restored after cloning.
                        sizeOfRange0 = this.rangeGridControl1.Ranges[i].Symbol.Size;
                        this.rangeGridControl1.Ranges[i].Symbol = (RgSymbol)this.rangeGridControl1.Ranges[0].Symbol.Clone();
                        this.rangeGridControl1.Ranges[i].Symbol.Size = sizeOfRange0;
                    }
                    setSelectedColorCombinationToRanges(this.rangeGridControl1.Ranges);
                    this.rangeGridControl1.InitRanges();
                    _presentationDescription.Ranges = this.rangeGridControl1.Ranges;
                    // Cleared here before descriptionChanged and again in finally, so an exception
                    // cannot leave the handlers blocked.
                    _initializing = false;
                    descriptionChanged(false);
                }
                else if (_mapLayer.Layer.Type == LayerType.Lines && this.rangeGridControl1.Ranges.Length != 0)
                {
                    _initializing = true;

                    for (int i = 1; i < this.rangeGridControl1.Ranges.Length; i++)
                    {
                        sizeOfRange0 = this.rangeGridControl1.Ranges[i].Pen.Size;
                        this.rangeGridControl1.Ranges[i].Pen = (RgPen)this.rangeGridControl1.Ranges[0].Pen.Clone();
                        this.rangeGridControl1.Ranges[i].Pen.Size = sizeOfRange0;
                    }
                    setSelectedColorCombinationToRanges(this.rangeGridControl1.Ranges);
                    this.rangeGridControl1.InitRanges();
                    _presentationDescription.Ranges = this.rangeGridControl1.Ranges;
                    _initializing = false;
                    descriptionChanged(false);
                }
            }
            catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
            finally { _initializing = false; }
		}

        /// <summary>
        /// Toggles the shared static HistogramVisible flag together with this control's histogram,
        /// then re-runs the layout so the grid ends above the histogram or above the color combo.
        /// </summary>
        private void handle_toolbar_ShowDataDistributionClicked(object sender, EventArgs e)
        {
            if (!PresentationsControl_v13.HistogramVisible)
            {
                PresentationsControl_v13.HistogramVisible = true;
                histogramControl.Visible = true;
            }
            else
            {
                PresentationsControl_v13.HistogramVisible = false;
                histogramControl.Visible = false;
            }

            initControlForMapLayerType();
        }

        /// <summary>
        /// The grid loaded ranges and a bounds mode from a file. They are applied with
        /// _initializing raised, so grid events are ignored, and the flag is cleared before the
        /// description is updated.
        /// </summary>
        void handle_rangeGridControl1_RangesLoaded(RangeBoundsMode rbm, Range[] ranges)
        {
            try
            {
                _initializing = true;

                _presentationDescription.RangeBoundsMode = rbm;
                rangeGridControl1.RangeBoundsMode = rbm;

                _toolbar.SetClasses(ranges.Length);

                rangeGridControl1.Ranges = ranges;
                rangeGridControl1.RangeStats = _mapLayer.Presentations.AbcLimited.CountObjectsInAbcRanges(_presentationDescription.ColumnKey, _presentationDescription.LimitColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
                rangeGridControl1.InitRanges();

                cbColorCombinations.DisplayColorCount = ranges.Length;
                cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();

                // true because loaded ranges may carry different sizes.
                sizingManager_AttributesChanged(true);
                _initializing = false;

                _presentationDescription.Ranges = rangeGridControl1.Ranges;

                descriptionChanged(true);
            }
            catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
        }

        /// <summary>
        /// The required height is the toolbar's bottom plus a 4 px margin. The layer type does not
        /// affect the result.
        /// </summary>
        internal int GetControlHeight(GeoMarketing.Api.LayerType layerType)
        {
            return _toolbar.Bottom + 4;
        }

        #region handle_cbColorCombinations_SelectionChangeCommitted()

        /// <summary>
        /// Selecting, reversing or changing transparency in the combo all go through
        /// colorCombinationChanged, which recolors every range.
        /// </summary>
        private void handle_cbColorCombinations_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            colorCombinationChanged();
        }
        #endregion
        #region handle_cbColorCombinations_SelectedColorsReverted()

        private void handle_cbColorCombinations_SelectedColorsReverted(object sender, System.EventArgs e)
        {
            colorCombinationChanged();
        }
        #endregion
        #region handle_cbColorCombinations_TransparencyChanged()

        private void handle_cbColorCombinations_TransparencyChanged(object sender, System.EventArgs e)
        {
            colorCombinationChanged();
        }
        #endregion
        #region setSelectedColorCombinationToRanges()

        /// <summary>
        /// Assigns the i-th selected brush to range i, and sets the symbol color (turning off
        /// UsesOriginalColor) and the pen's PredominantColor to that brush's ForeColor. ranges must
        /// hold at least as many entries as the combo returns brushes, which is why callers set
        /// DisplayColorCount to the range count first.
        /// </summary>
        private void setSelectedColorCombinationToRanges(Range[] ranges)
        {
            RgBrush[] brushes = this.cbColorCombinations.GetSelectedBrushes();

            for (int i = 0; i < brushes.Length; i++)
            {
                ranges[i].Brush = brushes[i];
                // Symbol and pen are read, changed and assigned back through the properties, so
                // the change holds even if the getter hands out a copy.
                RgSymbol rgs = ranges[i].Symbol;
                rgs.UsesOriginalColor = false;
                rgs.Color = brushes[i].ForeColor;
                ranges[i].Symbol = rgs;
                RgPen rgp = ranges[i].Pen;
                rgp.PredominantColor = brushes[i].ForeColor;
                ranges[i].Pen = rgp;
            }
        }

        #endregion
        #region handle_rangeGridControl1_ToggleColorRampDirection()

        /// <summary>
        /// The direction toggle in the grid only reverses the combo's selection.
        /// </summary>
        private void handle_rangeGridControl1_ToggleColorRampDirection(object sender, EventArgs e)
        {
            cbColorCombinations.ReverseSelection();
        }
        #endregion

        /// <summary>
        /// Refreshes only the per-range object counts, with _initializing raised so grid events are
        /// ignored. It does not mark the description dirty or raise the change event. Any exception
        /// becomes a false result, and finally clears the flag on both paths.
        /// </summary>
        private bool updateRangeObjectCounts()
        {
            try
            {
                _initializing = true;
                rangeGridControl1.RangeStats = _mapLayer.Presentations.AbcLimited.CountObjectsInAbcRanges(_presentationDescription.ColumnKey, _presentationDescription.LimitColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
                rangeGridControl1.InitRanges();
                return true;
            }
            catch (Exception) { return false; }
            finally { _initializing = false; }
        }

		#endregion
    }
}
