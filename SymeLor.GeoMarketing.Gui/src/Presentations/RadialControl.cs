using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Gui.ColorCombinations;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19;
using SymeLor.GeoMarketing.Gui.Properties;


namespace SymeLor.GeoMarketing.Gui.Presentations {
    using LayerType = SymeLor.GeoMarketing.Api.LayerType;
	internal class RadialControl : UserControl {
		/// <summary>
		/// Handler type for RadialPresentationDescriptionChanged; in this control the event is
		/// raised only from descriptionChanged, always with -1.
		/// </summary>
		public delegate void PositionAwareEventHandler(int position);

		/// <summary>
		/// Fired whenever the description changed; the position is the index of the changed range or -1.
		/// </summary>
		public event PositionAwareEventHandler RadialPresentationDescriptionChanged;

		/// <summary>
		/// Empty after a successful Init; initColumns or initLayers fill it with a hint when there
		/// is no usable column or no other symbol layer.
		/// </summary>
		public string InitializationErrorMessage {
			get { return _initializationErrorMessage; }
		}

		/// <summary>
		/// Per-range object counts as last computed by GetRangeStats and stored on the grid.
		/// </summary>
		public int[] RangeStats {
			get { return rangeGridControl1.RangeStats; }
		}

		public AttributeSizingInfo SizingInfo {
			get { return _sizingManager.SizingInfo; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public RadialPresentationDescription PresentationDescription {
			get { return _presentationDescription; }
			// The value is always stored, but it is pushed into the grid only once a map layer is
			// attached and Init has finished; the grid gets a new array of Clone() results instead
			// of the description's own array, then counts are recomputed and the dirty checker is
			// told.
			set {
				_presentationDescription = value;
				if (_mapLayer != null && !_initializing) {
					rangeGridControl1.Ranges = new Range[_presentationDescription.Ranges.Length];
					for (int i = 0; i < rangeGridControl1.Ranges.Length; ++i) {
						rangeGridControl1.Ranges[i] = (Range) _presentationDescription.Ranges[i].Clone();
					}
					rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
					rangeGridControl1.RangeStats = GetRangeStats(_presentationDescription.LocationLayerKey, _presentationDescription.ColumnKey, _presentationDescription.Ranges, _presentationDescription.RangeBoundsMode, _presentationDescription.UseAbsoluteValues);
					rangeGridControl1.InitRanges();
					DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
				}
			}
		}

		/// <summary>
		/// The style the ranges stand for: "RgBrush", "RgPen" or "RgSymbol".
		/// </summary>
		public string LayerMode {
			get { return rangeGridControl1.LayerMode; }
			set { rangeGridControl1.LayerMode = value; }
		}

		/// <summary>
		/// True when all symbols get the one SymbolSize (sizing mode Equal).
		/// </summary>
		public bool UseSameSize {
			get { return _sizingManager.SizingInfo.Mode == AttributeSizingMode.Equal; }
		}

		/// <summary>
		/// The equal size of the sizing manager.
		/// </summary>
		public float SymbolSize {
			get {
				float equalSize, fromScale, toScale;
				_sizingManager.GetScalerValues(out equalSize, out fromScale, out toScale);
				return equalSize;
			}
			// Reads the current scale values first so that only the equal size changes and the
			// from/to scale values are written back unchanged.
			set {
				float equalSize, fromScale, toScale;
				_sizingManager.GetScalerValues(out equalSize, out fromScale, out toScale);
				_sizingManager.SetScalerValues(value, fromScale, toScale);
			}
		}

		public MapLayer MapLayer {
			get { return _mapLayer; }
		}

		public PresentationToolbar Toolbar {
			get { return _toolbar; }
		}

		#region Fields
		/// <summary>
		/// Starts true so that events raised while the control is being built and filled (combobox
		/// selection, radio buttons, grid changes) are ignored by the handlers that check it.
		/// </summary>
		private	bool		_initializing								= true;
		/// <summary>
		/// Parallel to cbLayers.Items: the combobox index i selects the layer key at index i.
		/// </summary>
		private ArrayList	_layerKeys									= new ArrayList();
		/// <summary>
		/// Parallel to cbColumns.Items: the combobox index i selects the column key at index i.
		/// </summary>
		private ArrayList	_columnKeys									= new ArrayList();
		private MapLayer	_mapLayer									= null;
		private	ComboBox	cbLayers;
		private	ComboBox	cbColumns;
		private	RangeGridControl rangeGridControl1;
		private	Panel panel1;
		private	RadioButton rbPercent;
		private	RadioButton rbAbsolut;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label4;
		private SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox cbColorCombinations;
		private SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar _toolbar;

		/// <summary>
		/// Placeholder description until Init replaces it with the one read from the map layer.
		/// </summary>
		private RadialPresentationDescription	_presentationDescription							= RadialPresentationDescription.CreateDefault();
		/// <summary>
		/// Set only after histogramControl.Init has run, so descriptionChanged does not forward
		/// descriptions to an uninitialized histogram.
		/// </summary>
		private bool														_histogramInitialized					= false;
		private CommonControls.v19.HistogramControl            histogramControl;
		private SizingManager                   _sizingManager = new SizingManager();
		string                                  _initializationErrorMessage = "";
		/// <summary>
		/// Layout placeholder: its location and size are handed to the sizing manager for its own
		/// controls, and it is hidden afterwards.
		/// </summary>
		private System.Windows.Forms.ComboBox cmbDummy;
		#endregion

		#region Constructor
		public RadialControl() {
			InitializeComponent();

			// When GuiManager.Instance is null the control stays as InitializeComponent built it:
			// no toolbar, color combobox or sizing manager handlers are wired.
			if (GuiManager.Instance == null) {
				return;
			}

			_toolbar.ButtonVisible_ShowDataDistribution = true;
			_toolbar.ButtonVisible_LegendSettings				= true;
			_toolbar.LoadClicked												+= new EventHandler(handle_toolbar_LoadRangesClicked);
			_toolbar.SaveClicked												+= new EventHandler(handle_toolbar_SaveRangesClicked);
			_toolbar.DistributionChanged								+= new PresentationToolbar.DistModeEventHandler(handle_toolbar_DistributionChanged);
			_toolbar.ClassCountChanged									+= new PresentationToolbar.ValueEventHandler(handle_toolbar_ClassCountChanged);
			_toolbar.RangeBoundsModeChanged							+= new PresentationToolbar.BoundsEventHandler(handle_toolbar_RangeBoundsModeChanged);
			_toolbar.EqualAttributesClicked							+= new EventHandler(handle_toolbar_EqualAttributesClicked);
			_toolbar.ShowDataDistributionClicked				+= new EventHandler(handle_toolbar_ShowDataDistributionClicked);
            _toolbar.OpenCalculationsClicked                    += new EventHandler(Handle_toolbar_OpenCalculationsClicked);
			cbColorCombinations.SelectionChangeCommitted += new EventHandler(handle_cbColorCombinations_SelectionChangeCommitted);
			cbColorCombinations.SelectedColorsReverted	+= new EventHandler(handle_cbColorCombinations_SelectedColorsReverted);
			cbColorCombinations.TransparencyChanged += new EventHandler(handle_cbColorCombinations_TransparencyChanged);

			_toolbar.SetLoadSaveMode(PresentationToolbar.LoadSaveMode.Ranges);

			// The sizing manager reads the ranges from the grid before it sets sizes and calls
			// back afterwards, so size edits land on the grid's range objects and then in the
			// description.
			_sizingManager.BeforeSetSizesToRanges				= new SizingManager.BeforeSetSizesToRangesDelegate(sizingManager_BeforeSetSizesToRanges);
			_sizingManager.AfterSetSizes								= new SizingManager.AfterSetSizesDelegate(sizingManager_AfterSetSizes);
			_sizingManager.AfterSizingModeChanged				= new SizingManager.AfterSizingModeChangedDelegate(sizingManager_AfterSizingModeChanged);
			// The sizing controls are created where cmbDummy sits, which is why cmbDummy is hidden
			// at the end of the constructor.
			_sizingManager.CreateControls(this, cmbDummy.Location, cmbDummy.Size);

			histogramControl.Visible = Presentations.PresentationsControl_v13.HistogramVisible;
			cmbDummy.Visible = false;
		}
		#endregion

		#region Toolbar event handlers
        /// <summary>
        /// Builds radial calculation settings from the current selections; the location layer and
        /// value column are looked up through the combobox indexes, so both comboboxes need a
        /// selection when this runs.
        /// </summary>
        private void Handle_toolbar_OpenCalculationsClicked(object sender, EventArgs e)
        {
            CalculationSettings settings = new CalculationSettings();
            settings.CalculationType = CalculationType.Radial;
            settings.Parameters.Add("DestLayer", MapLayer.Layer);
            settings.Parameters.Add("LocationLayer", MapLayer.Layer.Project.Layers[(string)_layerKeys[cbLayers.SelectedIndex]]);
            settings.Parameters.Add("Percent", this.rbPercent.Checked);
            settings.Parameters.Add("ValueColumn", MapLayer.Layer.Columns[(string)_columnKeys[cbColumns.SelectedIndex]]);
            GuiComponentAccessor.Instance.ShowCalculationsDialog(settings);
        }
		#endregion

		#region Public interface
		/// <summary>
		/// Returns false without finishing when there is no numeric column or no other symbol layer
		/// on the map; InitializationErrorMessage then holds the hint, and it is also shown when
		/// showErrorMessage is true. Columns and layers are filled before initRanges because it
		/// falls back to the first entry of each list.
		/// </summary>
		public bool Init(MapLayer maplayer, bool showErrorMessage) {
			// Dirty checking is off while the control is filled, so setup changes are not counted
			// as edits; on an early false return it stays off.
			DirtyChecker.IsActive = false;
			_histogramInitialized = false;

			_initializationErrorMessage = "";

			_mapLayer							= maplayer;
			AttributeSizingInfo sizingInfo;
			_presentationDescription = _mapLayer.Presentations.Radial.GetDescription(out sizingInfo);

			initControlForMapLayerType();
			
			if (!initColumns(showErrorMessage)) {
				return false;
			}
			if (!initLayers(showErrorMessage)) {
				return false;
			}
			if (!initRanges()) {
				return false;
			}

			// initGui sets combobox indexes while _initializing is still true, so the selection
			// handlers do nothing during setup.
			initGui();
			_initializing = false;
			rangeGridControl1.InitRanges();
			
			// Only symbol layers use the sizing manager; it is offered four sizing modes and the
			// sizing info read together with the description.
			if (_mapLayer.Layer.Type == LayerType.Symbol) {
				AttributeSizingMode[] modes = new AttributeSizingMode[] {AttributeSizingMode.Equal, AttributeSizingMode.Scaled, AttributeSizingMode.RangeDefined, AttributeSizingMode.LayerDefined};
				_sizingManager.Init(rangeGridControl1.GetSymbols(), modes, sizingInfo);
			}

			histogramControl.Visible = Presentations.PresentationsControl_v13.HistogramVisible;
			// The histogram gets ExternalRangesChange as callback, so ranges edited in the
			// histogram flow back into grid and description.
			histogramControl.Init(this.MapLayer, _presentationDescription, new CommonControls.v19.HistogramControl.HistogramRangesChangedDelegate(this.ExternalRangesChange));
			_histogramInitialized = true;

			DirtyChecker.IsActive = true;
			// The initial snapshot is taken after all setup steps, so later DataChanged calls
			// compare against the fully initialized description.
			DirtyChecker.SetInitialData(_mapLayer, _presentationDescription, sizingInfo);

			return true;
		}

		public void UpdateDirtyState() {
			DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
		}


		/// <summary>
		/// If the project no longer has the stored location layer, a full Init runs (initRanges
		/// then falls back to the first listed symbol layer); otherwise only the layer list is
		/// rebuilt and reselected.
		/// </summary>
		public bool UpdateAfterProjectContentChanged() {
			if (!_mapLayer.Layer.Project.Layers.Exist(_presentationDescription.LocationLayerKey)) {
				return Init(_mapLayer, false);
			} else {
				return reinitLocationLayerSelection();
			}
		}

		/// <summary>
		/// Changes of other maps do not concern this control and report success.
		/// </summary>
		public bool UpdateAfterMapContentChanged(Map map) {
			if (!map.Equals(_mapLayer.Map)) {
				return true;
			} else {
				return reinitLocationLayerSelection();
			}
		}


		/// <summary>
		/// A missing or non-numeric selected column forces a full Init; otherwise the column list
		/// is rebuilt and the stored column is selected again.
		/// </summary>
		public bool UpdateAfterColumnsChanged(Layer layer) {
			if (!_mapLayer.Layer.Equals(layer)) {
				return true;
			}

			if (!_mapLayer.Layer.Columns.Exist(_presentationDescription.ColumnKey) || !_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].IsNumeric) {
				return Init(_mapLayer, false);
			} else {
				if (!initColumns(false)) {
					return false;
				}
				// Setting SelectedIndex raises cbColumns_SelectedIndexChanged, but that handler
				// does nothing here because the selected key equals ColumnKey.
				for (int i = 0; i < _columnKeys.Count; ++i) {
					if ((string) _columnKeys[i] == _presentationDescription.ColumnKey) {
						cbColumns.SelectedIndex = i;
					}
				}
				return true;
			}
		}


		/// <summary>
		/// Only the filter of this control's own map layer matters; anything else, including null,
		/// reports success.
		/// </summary>
		public bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer) {
			if (mapLayer == null  ||  _mapLayer == null  ||  !_mapLayer.Equals(mapLayer)) {
				return true;
			}
			return updateRangeObjectCounts();
		}

		/// <summary>
		/// Only this control's own layer matters; a changed object count just needs the per-range
		/// counts recomputed.
		/// </summary>
		public bool UpdateAfterLayerObjectCountChanged(Layer layer) {
			if (layer == null || _mapLayer == null || !_mapLayer.Layer.Equals(layer)) {
				return true;
			}
			return updateRangeObjectCounts();
		}
		#endregion

		#region Methods

		/// <summary>
		/// Callback from the histogram. The passed array is adopted as it is by both the
		/// description and the grid, so both share it; the selected color combination is applied to
		/// it before the grid sees it, and default legend texts are regenerated.
		/// </summary>
		public void ExternalRangesChange(Range[] changedRanges) {
			_presentationDescription.Ranges = changedRanges;
			cbColorCombinations.DisplayColorCount = changedRanges.Length;
			setSelectedColorCombinationToRanges(changedRanges);
			_toolbar.SetClasses(changedRanges.Length);
			rangeGridControl1.Ranges = changedRanges;
			rangeGridControl1.RangeStats = GetRangeStats(_presentationDescription.LocationLayerKey, _presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode, _presentationDescription.UseAbsoluteValues);
			rangeGridControl1.InitRanges();
			sizingManager_SetAttributes();
			descriptionChanged(true);
		}

		/// <summary>
		/// Used to tell whether the user is typing in a sizing textbox or editing a grid cell.
		/// </summary>
		public bool HasAnyTextboxFocus() {
			return _sizingManager.HasAnyTextboxFocus() || rangeGridControl1.IsInEditMode;
		}

		#endregion

		#region Dispose
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			// The color combobox is disposed explicitly in addition to the components container.
			if (disposing) cbColorCombinations.Dispose();
			base.Dispose(disposing);
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RadialControl));
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label2 = new System.Windows.Forms.Label();
            this.cbLayers = new System.Windows.Forms.ComboBox();
            this.cbColumns = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.rbPercent = new System.Windows.Forms.RadioButton();
            this.rbAbsolut = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
            this.rangeGridControl1 = new SymeLor.GeoMarketing.Gui.RangeGridControl();
            this.cbColorCombinations = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
            this.cmbDummy = new System.Windows.Forms.ComboBox();
            this.histogramControl = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19.HistogramControl();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // cbLayers
            // 
            resources.ApplyResources(this.cbLayers, "cbLayers");
            this.cbLayers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLayers.Name = "cbLayers";
            this.cbLayers.SelectedIndexChanged += new System.EventHandler(this.cbLayers_SelectedIndexChanged);
            // 
            // cbColumns
            // 
            resources.ApplyResources(this.cbColumns, "cbColumns");
            this.cbColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbColumns.Name = "cbColumns";
            this.cbColumns.SelectedIndexChanged += new System.EventHandler(this.cbColumns_SelectedIndexChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.rbPercent);
            this.panel1.Controls.Add(this.rbAbsolut);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // rbPercent
            // 
            resources.ApplyResources(this.rbPercent, "rbPercent");
            this.rbPercent.Name = "rbPercent";
            this.rbPercent.TabStop = true;
            this.rbPercent.UseVisualStyleBackColor = true;
            this.rbPercent.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbAbsolut
            // 
            resources.ApplyResources(this.rbAbsolut, "rbAbsolut");
            this.rbAbsolut.Name = "rbAbsolut";
            this.rbAbsolut.TabStop = true;
            this.rbAbsolut.UseVisualStyleBackColor = true;
            this.rbAbsolut.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // _toolbar
            // 
            resources.ApplyResources(this._toolbar, "_toolbar");
            this._toolbar.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            this._toolbar.ButtonTooltip_Settings = "";
            this._toolbar.ButtonVisible_DefineSizes = false;
            this._toolbar.ButtonVisible_Distribution = false;
            this._toolbar.ButtonVisible_EqualAttributes = true;
            this._toolbar.ButtonVisible_LegendSettings = true;
            this._toolbar.ButtonVisible_LoadSaveRanges = true;
            this._toolbar.ButtonVisible_OpenLayerCalculations = true;
            this._toolbar.ButtonVisible_RangeBounds = true;
            this._toolbar.ButtonVisible_RangeCount = true;
            this._toolbar.ButtonVisible_Settings = false;
            this._toolbar.ButtonVisible_ShowDataDistribution = true;
            this._toolbar.ButtonVisible_ShowHideLayerObjects = false;
            this._toolbar.Name = "_toolbar";
            // 
            // rangeGridControl1
            // 
            resources.ApplyResources(this.rangeGridControl1, "rangeGridControl1");
            this.rangeGridControl1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rangeGridControl1.DecimalPlaces = -1;
            this.rangeGridControl1.LayerMode = "RgBrush";
            this.rangeGridControl1.Name = "rangeGridControl1";
            this.rangeGridControl1.RangeBoundsMode = ((SymeLor.GeoMarketing.Api.RangeBoundsMode)(((SymeLor.GeoMarketing.Api.RangeBoundsMode.MinEqShortMaxLt | SymeLor.GeoMarketing.Api.RangeBoundsMode.MinLtShortMaxLt) 
            | SymeLor.GeoMarketing.Api.RangeBoundsMode.MinLtShortMaxEq)));
            this.rangeGridControl1.Ranges = new SymeLor.GeoMarketing.Api.Range[0];
            this.rangeGridControl1.RangeStats = new int[0];
            this.rangeGridControl1.ShowContextMenu = false;
            this.rangeGridControl1.UnitString = "";
            this.rangeGridControl1.RangeChanged += new System.EventHandler(this.rangeGridControl1_RangeChanged);
            this.rangeGridControl1.PropertyChanged += new System.EventHandler(this.rangeGridControl1_PropertyChanged);
            this.rangeGridControl1.RangesLoaded += new SymeLor.GeoMarketing.Gui.RangeGridControl.RangesLoadedHandler(this.rangeGridControl1_RangesLoaded);
            this.rangeGridControl1.ToggleColorRampDirection += new System.EventHandler(this.rangeGridControl1_ToggleColorRampDirection);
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
            // RadialControl
            // 
            this.Controls.Add(this.histogramControl);
            this.Controls.Add(this.cmbDummy);
            this.Controls.Add(this.cbColorCombinations);
            this.Controls.Add(this.label4);
            this.Controls.Add(this._toolbar);
            this.Controls.Add(this.cbColumns);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cbLayers);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.rangeGridControl1);
            this.Controls.Add(this.panel1);
            this.MinimumSize = new System.Drawing.Size(260, 230);
            this.Name = "RadialControl";
            resources.ApplyResources(this, "$this");
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Lays out the control for the layer type: region layers edit brushes and hide the sizing
		/// controls and the equal-attributes button; all other layer types edit symbols and show
		/// them.
		/// </summary>
		private void initControlForMapLayerType() {
			this.SuspendLayout();

			if (_mapLayer.Layer.Type == LayerType.Region) {
				rangeGridControl1.LayerMode = "RgBrush";
				_toolbar.ButtonVisible_EqualAttributes = false;
				_sizingManager.Visible = false;
				cbColorCombinations.Anchor = AnchorStyles.None;
				// The color combobox sits 4 pixels above the toolbar here, or above the sizing
				// controls in the symbol case; anchors are cleared for the move and restored to
				// bottom/left/right.
				cbColorCombinations.Location = new Point(cbColorCombinations.Left, _toolbar.Top - 4 - cbColorCombinations.Height);
				cbColorCombinations.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; 
			} else {
				rangeGridControl1.LayerMode = "RgSymbol";
				_toolbar.ButtonVisible_EqualAttributes = true;
				_toolbar.SetAttributeType(PresentationToolbar.AttributeType.Symbol);
				_sizingManager.Visible = true;
				cbColorCombinations.Anchor = AnchorStyles.None;
				cbColorCombinations.Location = new Point(cbColorCombinations.Left, _sizingManager.Location.Y - 4 - cbColorCombinations.Height);
				cbColorCombinations.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; 
			}

			rangeGridControl1.Anchor = AnchorStyles.None;

			// The grid is stretched down to 4 pixels above the histogram when it is shown, else
			// above the color combobox; e.g. grid Top 40 and histogram Top 200 give a height of
			// 156. Runs again whenever the histogram is toggled.
			if (PresentationsControl_v13.HistogramVisible) {
				rangeGridControl1.Size = new Size(rangeGridControl1.Width, histogramControl.Top - rangeGridControl1.Top - 4);
			} else {
				rangeGridControl1.Size = new Size(rangeGridControl1.Width, cbColorCombinations.Top - rangeGridControl1.Top - 4);
			}

			rangeGridControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; 

			this.ResumeLayout();
		}

		/// <summary>
		/// Always returns true. The legend fonts are read first so they can be written back on the
		/// default-ranges path.
		/// </summary>
		private bool initRanges() {
            SymeLor.GeoMarketing.Api.RgFont legendTitleFont = _presentationDescription.LegendTitleFont;
            SymeLor.GeoMarketing.Api.RgFont legendSubtitleFont = _presentationDescription.LegendSubtitleFont;
            SymeLor.GeoMarketing.Api.RgFont legendRangeStringsFont = _presentationDescription.LegendRangeStringsFont;

			// A missing location layer is marked by an empty key, a missing or non-numeric column
			// by int.MinValue as a string; either marker sends the code into the fallback branch
			// below.
			if (!_mapLayer.Layer.Project.Layers.Exist(_presentationDescription.LocationLayerKey)) {
				_presentationDescription.LocationLayerKey = "";
			}

			if (!_mapLayer.Layer.Columns.Exist(_presentationDescription.ColumnKey) || !_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].IsNumeric) {
				_presentationDescription.ColumnKey = int.MinValue.ToString();
			}

			// Fallback: bounds mode MinLeMaxLe, missing keys replaced by the first listed layer or
			// column (Init has already made sure both lists are non-empty), then DialogManager is
			// asked for a description stored for this layer/location/column; one with a non-empty
			// LocationLayerKey counts as found.
			if (_presentationDescription.LocationLayerKey == ""  ||  _presentationDescription.ColumnKey == int.MinValue.ToString()) {
				rangeGridControl1.RangeBoundsMode = RangeBoundsMode.MinLeMaxLe;
				_presentationDescription.RangeBoundsMode = RangeBoundsMode.MinLeMaxLe;

				if (_presentationDescription.LocationLayerKey == "" ) {
					_presentationDescription.LocationLayerKey = (string) _layerKeys[0];
				}

				if (_presentationDescription.ColumnKey == int.MinValue.ToString() ) {
					_presentationDescription.ColumnKey = (string) _columnKeys[0];
				}

				RadialPresentationDescription desc = DialogManager.Instance.GetRadialPresentationDescription(_mapLayer.Layer.Key, _presentationDescription.LocationLayerKey, _presentationDescription.ColumnKey);
				if (desc.LocationLayerKey != "") {
					_presentationDescription = desc;
					rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
					rangeGridControl1.Ranges = _presentationDescription.Ranges;
				} else {
					// Nothing stored: five percent ranges 0-20, 20-40, 40-60, 60-80 and 80-100,
					// each with a solid brush, a size 3 symbol and a 0.6 pen in one color of the
					// default color ramp.
					_presentationDescription.UseAbsoluteValues = false;
					Range[] ranges = new Range[5];

					// Create Colors
					Color[] colors = ColorCombinationPalette.GetDefaultColorRampColors(ranges.Length, ColorRampType.CalcRgb);
			
					// Set default ranges
					for (int i=0; i < ranges.Length; i++) {
						// Brush
						SymeLor.GeoMarketing.Api.RgBrush brush = new SymeLor.GeoMarketing.Api.RgBrush();
						brush.Type = RegioBrushType.Solid;
						brush.ForeColor = colors[i];

						// Symbol
						SymeLor.GeoMarketing.Api.RgSymbol symbol = new SymeLor.GeoMarketing.Api.RgSymbol();
						symbol.UsesOriginalColor = false;
						symbol.Color = colors[i];
						symbol.Size = 3;

						// Pen
						SymeLor.GeoMarketing.Api.RgPen pen = new SymeLor.GeoMarketing.Api.RgPen();
						pen.Size = 0.6f;
						pen.Color = colors[i];

						// Put it together
						ranges[i] = new Range();
						ranges[i].Brush = brush;
						ranges[i].Pen = pen;
						ranges[i].Symbol = symbol;
					}
					
					// Set Low-/HighValues
					ranges[0].LowValue = 0;		ranges[0].HighValue = 20;
					ranges[1].LowValue = 20;	ranges[1].HighValue = 40;
					ranges[2].LowValue = 40;	ranges[2].HighValue = 60;
					ranges[3].LowValue = 60;	ranges[3].HighValue = 80;
					ranges[4].LowValue = 80;	ranges[4].HighValue = 100;

					// Grid and description end up holding the same array on this path.
					rangeGridControl1.Ranges = ranges;
					_presentationDescription.RangeBoundsMode = rangeGridControl1.RangeBoundsMode;
					_presentationDescription.Ranges = rangeGridControl1.Ranges;
					_presentationDescription.LegendTitleFont = legendTitleFont;
					_presentationDescription.LegendSubtitleFont = legendSubtitleFont;
					_presentationDescription.LegendRangeStringsFont = legendRangeStringsFont;
				}
			} else { 
				// Normal path: the grid works on clones of the description's ranges.
				rangeGridControl1.Ranges			= new Range[_presentationDescription.Ranges.Length];
				for (int i = 0; i < rangeGridControl1.Ranges.Length; ++i) {
					rangeGridControl1.Ranges[i]	= (Range) _presentationDescription.Ranges[i].Clone();
				}
				rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
			}
			rangeGridControl1.DecimalPlaces			= 2;
			rangeGridControl1.RangeStats = GetRangeStats(_presentationDescription.LocationLayerKey, _presentationDescription.ColumnKey, _presentationDescription.Ranges, _presentationDescription.RangeBoundsMode, _presentationDescription.UseAbsoluteValues);
			rangeGridControl1.InitRanges();
			cbColorCombinations.DisplayColorCount	= rangeGridControl1.Ranges.Length;
			cbColorCombinations.SelectedObject			= rangeGridControl1.GetBrushes();

			// Setting Checked raises rb_CheckedChanged, which returns at once because
			// _initializing is still true during Init.
			if (_presentationDescription.UseAbsoluteValues) {
				rbAbsolut.Checked = true;
			} else {
				rbPercent.Checked = true;
			}

			// false: legend texts are regenerated only when their count does not match the range
			// count.
			descriptionChanged(false);
			
			return true;
		}

		/// <summary>
		/// Lists only Integer and Fix columns; keys and display strings are added in parallel so
		/// the combobox index maps to _columnKeys.
		/// </summary>
		private bool initColumns(bool showErrorMessage) {
			_columnKeys.Clear();
			cbColumns.Items.Clear();
			for (int i = 0; i < _mapLayer.Layer.Columns.Count; ++i) {
				if (_mapLayer.Layer.Columns[i].Type == LayerColumnType.Integer || _mapLayer.Layer.Columns[i].Type == LayerColumnType.Fix) {
					_columnKeys.Add(_mapLayer.Layer.Columns[i].Key);
					cbColumns.Items.Add(_mapLayer.Layer.Columns[i].ToString());
				}
			}
			if (_columnKeys.Count > 0) {
				return true;
			} else {
				_initializationErrorMessage = GuiManager.StringTable.Get("NoNumericColumnFound", _mapLayer.Layer.Name);
				if (showErrorMessage) {
					GuiMessages.ShowHint(_initializationErrorMessage);
				}
				return false;
			}
		}

		/// <summary>
		/// Walks the map layers from last to first, so the list is in reverse MapLayers order; only
		/// symbol layers other than this control's own layer are listed.
		/// </summary>
		private bool initLayers(bool showErrorMessage) {
			_layerKeys.Clear();
			cbLayers.Items.Clear();
			for (int i = _mapLayer.Map.MapLayers.Count-1; i >= 0; --i) {
				if (_mapLayer.Map.MapLayers[i].Layer.Type == LayerType.Symbol && _mapLayer.Map.MapLayers[i].Layer.Key != _mapLayer.Layer.Key) {
					_layerKeys.Add(_mapLayer.Map.MapLayers[i].Layer.Key);
					cbLayers.Items.Add(_mapLayer.Map.MapLayers[i].Layer.Name);
				}
			}
			if (_layerKeys.Count > 0) {
				return true;
			} else {
				_initializationErrorMessage = GuiManager.StringTable.Get("NoPointLayerPresent");
				if (showErrorMessage) {
					GuiMessages.ShowHint(_initializationErrorMessage);
				}
				return false;
			}
		}

		/// <summary>
		/// SwitchAbsolutPercent runs first: with the radio button already set from
		/// UseAbsoluteValues by initRanges it normally only adjusts the distribution button and
		/// unit string. The layer selection falls back to the first entry when the stored key is
		/// not listed; the column selection has no fallback.
		/// </summary>
		private void initGui() {
			SwitchAbsolutPercent();
			_toolbar.SetClasses(rangeGridControl1.Ranges.Length);
			_toolbar.SetRangeBoundsMode(rangeGridControl1.RangeBoundsMode);
			
			for (int i = 0; i < _layerKeys.Count; ++i) {
				if ((string) _layerKeys[i] == _presentationDescription.LocationLayerKey) {
					cbLayers.SelectedIndex = i;
				}
			}
			if (cbLayers.SelectedIndex == -1  &&  cbLayers.Items.Count > 0) {
				cbLayers.SelectedIndex = 0;
			}

			for (int i = 0; i < _columnKeys.Count; ++i) {
				if ((string) _columnKeys[i] == _presentationDescription.ColumnKey) {
					cbColumns.SelectedIndex = i;
				}
			}
		}

		// Hilfsmethoden
		//--------------
		private Point getLocation(Control c) {
			// Mouse position moved so c fits on this control's screen; e.g. screen right 1920, c
			// width 300, mouse X 1800: 1800 + 300 > 1920, so X = 1920 - 350 = 1570. The bottom
			// edge works the same with a 75-pixel margin.
			Point result = Control.MousePosition;
			if (result.X + c.Width > Screen.FromControl(this).Bounds.Right) {
				result.X = Screen.FromControl(this).Bounds.Right - (c.Width + 50);
			}
			if (result.Y + c.Height > Screen.FromControl(this).Bounds.Bottom) {
				result.Y = Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);
			}
			return result;
		}

		private void cbLayers_SelectedIndexChanged(object sender, System.EventArgs e) {
			try {
				if (!_initializing  &&  cbLayers.SelectedItem != null) {
					// The current description is stored in DialogManager under the old location
					// key before switching, so returning to that location later restores it.
					saveRanges();
					if (this.Parent.Parent != null) { 
						this.Parent.Parent.Enabled = false;
					}
					// If a description is stored for the new location it replaces the current one
					// wholesale; otherwise the current ranges stay and only the location key and
					// counts change.
					if (_presentationDescription.LocationLayerKey != (string) _layerKeys[cbLayers.SelectedIndex]) {
						_presentationDescription.LocationLayerKey = (string) _layerKeys[cbLayers.SelectedIndex];
						rangeGridControl1.DecimalPlaces = 2;
						RadialPresentationDescription desc = DialogManager.Instance.GetRadialPresentationDescription(_mapLayer.Layer.Key, _presentationDescription.LocationLayerKey, _presentationDescription.ColumnKey);
						if (desc.LocationLayerKey != "") {
							_presentationDescription = desc;
							rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
							_toolbar.SetRangeBoundsMode(rangeGridControl1.RangeBoundsMode);
							rangeGridControl1.Ranges = _presentationDescription.Ranges;
						}
						rangeGridControl1.RangeStats = GetRangeStats(_presentationDescription.LocationLayerKey, _presentationDescription.ColumnKey, _presentationDescription.Ranges, _presentationDescription.RangeBoundsMode, _presentationDescription.UseAbsoluteValues);
						rangeGridControl1.InitRanges();
						cbColorCombinations.DisplayColorCount = rangeGridControl1.Ranges.Length;
						cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();
						_toolbar.SetClasses(rangeGridControl1.Ranges.Length);
						descriptionChanged(true);
					}
					if (this.Parent.Parent != null) { 
						this.Parent.Parent.Enabled = true;
					}
				}
			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Stored per layer key, location layer key and column key.
		/// </summary>
		private void saveRanges() {
			DialogManager.Instance.AddRadialPresentationDescription(_mapLayer.Layer.Key, _presentationDescription.LocationLayerKey, _presentationDescription.ColumnKey, _presentationDescription);
		}

		/// <summary>
		/// Changes the range count, keeping the existing Range objects where it can; legend strings
		/// move with their ranges, which relies on descriptionChanged keeping LegendRangeStrings as
		/// long as Ranges. The current grid row is clamped to the new last index.
		/// </summary>
		private void changeRangeCount(int newRangeCount) {
			if (!_initializing) {
				int rangeCountDiff = newRangeCount - rangeGridControl1.Ranges.Length;
				Range[] ranges = new Range[newRangeCount];
				string[] legendTxts = new string[newRangeCount];
				int currentRow = rangeGridControl1.CurrentRow;
				if (currentRow > newRangeCount-1) {
					currentRow = newRangeCount-1;
				}

				// Growing inserts the new ranges right after the current row and splits the span
				// between its HighValue and the next row's HighValue into diff+1 parts. E.g.
				// 0-20/20-40/40-60/60-80/80-100, row 1, new count 7: step 20/3 = 6.67, new
				// 40-46.67 and 46.67-53.33, old 40-60 becomes 53.33-60, the rest shift by 2.
				if (rangeCountDiff > 0) {
					for (int i = 0; i <= currentRow; i++) {
						ranges[i] = rangeGridControl1.Ranges[i];
						legendTxts[i] = _presentationDescription.LegendRangeStrings[i];
					}
					
					decimal devValue;
					// On the last row the step is 0, so each new range starts and ends at the last
					// HighValue.
					if (currentRow == rangeGridControl1.Ranges.Length-1) {
						devValue = 0;
					} else {
						devValue = (rangeGridControl1.Ranges[currentRow+1].HighValue - rangeGridControl1.Ranges[currentRow].HighValue)/(rangeCountDiff+1);
					}
					
					for (int i = currentRow+1; i < currentRow+rangeCountDiff+1; i++) {
						ranges[i] = new Range((rangeGridControl1.Ranges[currentRow].HighValue+(i-1-currentRow)*devValue),(rangeGridControl1.Ranges[currentRow].HighValue+(i-currentRow)*devValue));
						ranges[i].Brush = new SymeLor.GeoMarketing.Api.RgBrush(rangeGridControl1.Ranges[currentRow].Brush);
						// New ranges copy brush, symbol and pen of the current row and get empty
						// legend texts.
						ranges[i].Symbol = (SymeLor.GeoMarketing.Api.RgSymbol) rangeGridControl1.Ranges[currentRow].Symbol.Clone();
						ranges[i].Pen = new SymeLor.GeoMarketing.Api.RgPen(rangeGridControl1.Ranges[currentRow].Pen);
						legendTxts[i] = "";
					}
					if (currentRow+rangeCountDiff+1 < newRangeCount) {
						ranges[currentRow+rangeCountDiff+1]	= rangeGridControl1.Ranges[currentRow+1];
						ranges[currentRow+rangeCountDiff+1].LowValue = rangeGridControl1.Ranges[currentRow].HighValue+rangeCountDiff*devValue;
						legendTxts[currentRow+rangeCountDiff+1] = _presentationDescription.LegendRangeStrings[currentRow+1];
						currentRow++;
						for (int i = currentRow+rangeCountDiff+1; i < newRangeCount; i++) {
							ranges[i] = rangeGridControl1.Ranges[i-rangeCountDiff];
							legendTxts[i] = _presentationDescription.LegendRangeStrings[i-rangeCountDiff];
						}
					}
				} else if (rangeCountDiff < 0) {
					decimal lowValue = rangeGridControl1.Ranges[0].LowValue;
					int i;
					for (i = 0; i < currentRow; i++) {
						ranges[i] = rangeGridControl1.Ranges[i];
						legendTxts[i] = _presentationDescription.LegendRangeStrings[i];
					}

					i -= rangeCountDiff;
					if (i < rangeGridControl1.Ranges.Length) {
						if (i+rangeCountDiff == 0) {
							ranges[i+rangeCountDiff] = rangeGridControl1.Ranges[i];
							ranges[i+rangeCountDiff].LowValue = lowValue;
						} else {								
							ranges[i+rangeCountDiff] = rangeGridControl1.Ranges[i];
							ranges[i+rangeCountDiff].LowValue = rangeGridControl1.Ranges[i+rangeCountDiff-1].HighValue;
						}
						legendTxts[i+rangeCountDiff] = _presentationDescription.LegendRangeStrings[i];
						for (i++; i < rangeGridControl1.Ranges.Length; i++) {
							ranges[i+rangeCountDiff] = rangeGridControl1.Ranges[i];
							legendTxts[i+rangeCountDiff] = _presentationDescription.LegendRangeStrings[i];
						}
					}
				}
				// The flag stays set while the grid is refilled, so the grid's change events are
				// ignored until the counts and legend strings are in place.
				_initializing = true;
				cbColorCombinations.DisplayColorCount = ranges.Length;
				setSelectedColorCombinationToRanges(ranges);
				rangeGridControl1.Ranges = ranges;
				rangeGridControl1.RangeStats = GetRangeStats(_presentationDescription.LocationLayerKey, _presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode, _presentationDescription.UseAbsoluteValues);
				rangeGridControl1.InitRanges();
				_presentationDescription.LegendRangeStrings = legendTxts;
				sizingManager_SetAttributes();
				_initializing = false;
			}
		}

		/// <summary>
		/// Bounds edited in the grid: counts are recomputed and the description takes the grid's
		/// array.
		/// </summary>
		private void rangeGridControl1_RangeChanged(object sender, System.EventArgs e) {
			try {
				if (!_initializing) {
					rangeGridControl1.RangeStats = GetRangeStats(_presentationDescription.LocationLayerKey, _presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode, _presentationDescription.UseAbsoluteValues);
					rangeGridControl1.InitRanges();
					_presentationDescription.Ranges = rangeGridControl1.Ranges;
					descriptionChanged(true);
				}
			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Central notification: when asked, or when the legend text count no longer matches the
		/// range count, the radial presentation returns a description with default legend texts
		/// that replaces the field; then histogram, dirty checker and listeners are updated.
		/// </summary>
		private void descriptionChanged(bool setDefaultLegendText) {
			if (setDefaultLegendText) {
				_presentationDescription = _mapLayer.Presentations.Radial.GetDefaultLegendTexts(_presentationDescription);
			}

			if (_presentationDescription.LegendRangeStrings.Length != _presentationDescription.Ranges.Length) {
				_presentationDescription = _mapLayer.Presentations.Radial.GetDefaultLegendTexts(_presentationDescription);
			}
			if (_histogramInitialized) {
				histogramControl.DescriptionChanged(_presentationDescription);
			}
			DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
			if (RadialPresentationDescriptionChanged != null)
				RadialPresentationDescriptionChanged(-1);
		}

		/// <summary>
		/// Applies the selected color combination to the grid's ranges and pushes the new symbol
		/// colors to the sizing manager; legend texts are kept.
		/// </summary>
		private void colorCombinationChanged() {
			setSelectedColorCombinationToRanges(rangeGridControl1.Ranges);
			rangeGridControl1.InitRanges();
			rangeGridControl1.Refresh();
			_presentationDescription.Ranges = rangeGridControl1.Ranges;
			sizingManager_SetAttributes();
			descriptionChanged(false);
		}


		/// <summary>
		/// Style edits in the grid: the color combobox is synced to the grid's brushes and the
		/// sizing manager learns whether a size changed.
		/// </summary>
		private void rangeGridControl1_PropertyChanged(object sender, System.EventArgs e) {
			try {
				if (!_initializing) {
					bool sizeChanged = rangeGridControl1.GetSizeChangedFlag(true);
					_presentationDescription.Ranges = rangeGridControl1.Ranges;
					cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();
					sizingManager_AttributesChanged(sizeChanged);
					descriptionChanged(false);
				}
			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Gives every range the first range's symbol but keeps each range's own size, then
		/// reapplies the selected colors so each range keeps its color; the flag is reset in
		/// finally even when something throws.
		/// </summary>
		private void handle_toolbar_EqualAttributesClicked(object sender, System.EventArgs e) {
			try {
				if (rangeGridControl1.Ranges.Length > 0) {
					_initializing = true;
					for (int i=1; i < rangeGridControl1.Ranges.Length; i++) {
						float size = rangeGridControl1.Ranges[i].Symbol.Size;
						rangeGridControl1.Ranges[i].Symbol = (SymeLor.GeoMarketing.Api.RgSymbol) rangeGridControl1.Ranges[0].Symbol.Clone();
						rangeGridControl1.Ranges[i].Symbol.Size = size;
					}
					setSelectedColorCombinationToRanges(rangeGridControl1.Ranges);
					rangeGridControl1.InitRanges();
					_presentationDescription.Ranges = rangeGridControl1.Ranges;
					_initializing = false;
					descriptionChanged(false);
				}
			}
			catch(System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			} finally {
				_initializing = false;
			}
		}

		/// <summary>
		/// The API recomputes the bounds for the chosen distribution, and default legend texts are
		/// regenerated.
		/// </summary>
		private void handle_toolbar_DistributionChanged(RangeCalcMode rcm) {
			SetNewRanges(rcm);
			descriptionChanged(true);
		}

		private void handle_toolbar_LoadRangesClicked(object sender, System.EventArgs e) {
			try {
				// The grid reads its ranges from the chosen file; the rest of the stream holds the
				// legend settings in the exact order handle_toolbar_SaveRangesClicked writes them.
				FileStream fileStream = rangeGridControl1.LoadRangesFromFile();
				if (fileStream != null) {
					try {
						BinaryFormatter formatter = new BinaryFormatter();
						formatter.Binder = new StarDistControl.LegendSettingsBinder();
						// If reading the legend part throws, the exception is caught here and the
						// fields read up to that point stay set; the stream is closed either way.
						_presentationDescription.LegendColumns					= (int) formatter.Deserialize(fileStream);
						_presentationDescription.LegendRangeStrings			= (string[]) formatter.Deserialize(fileStream);
						_presentationDescription.LegendRangeStringsFont	= (SymeLor.GeoMarketing.Api.RgFont) formatter.Deserialize(fileStream);
						_presentationDescription.LegendSubtitle					= (string) formatter.Deserialize(fileStream);
						_presentationDescription.LegendSubtitleFont			= (SymeLor.GeoMarketing.Api.RgFont) formatter.Deserialize(fileStream);
						_presentationDescription.LegendTitle						= (string) formatter.Deserialize(fileStream);
						_presentationDescription.LegendTitleFont				= (SymeLor.GeoMarketing.Api.RgFont) formatter.Deserialize(fileStream);
						_presentationDescription.UseDefaultLegendText		= (bool) formatter.Deserialize(fileStream);
						_presentationDescription.ShowLegendObjectCounts = (bool) formatter.Deserialize(fileStream);
					} catch {
					} finally {
                        if (fileStream != null) { try { fileStream.Close(); } catch { } fileStream = null; }
					}
				}
				// Default legend texts are regenerated only when the loaded UseDefaultLegendText
				// flag asks for it; this also runs when no file was chosen.
				descriptionChanged(_presentationDescription.UseDefaultLegendText);
			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_toolbar_SaveRangesClicked (object sender, System.EventArgs e) {
			try {
				// The grid writes its ranges first; the legend values follow in the order the load
				// handler reads them back.
				FileStream fileStream = rangeGridControl1.SaveRangesToFile();
				if (fileStream != null) {
					try {
						BinaryFormatter formatter = new BinaryFormatter();
						formatter.Serialize(fileStream, _presentationDescription.LegendColumns);
						formatter.Serialize(fileStream, _presentationDescription.LegendRangeStrings);
						formatter.Serialize(fileStream, _presentationDescription.LegendRangeStringsFont);
						formatter.Serialize(fileStream, _presentationDescription.LegendSubtitle);
						formatter.Serialize(fileStream, _presentationDescription.LegendSubtitleFont);
						formatter.Serialize(fileStream, _presentationDescription.LegendTitle);
						formatter.Serialize(fileStream, _presentationDescription.LegendTitleFont);
						formatter.Serialize(fileStream, _presentationDescription.UseDefaultLegendText);
						formatter.Serialize(fileStream, _presentationDescription.ShowLegendObjectCounts);
					} finally {
                        if (fileStream != null) { try { fileStream.Close(); } catch { } fileStream = null; }
					}
				}
			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// pos is the new number of classes chosen in the toolbar.
		/// </summary>
		private void handle_toolbar_ClassCountChanged(int pos) {
			try {
				changeRangeCount(pos);
				_presentationDescription.Ranges = rangeGridControl1.Ranges;
				descriptionChanged(true);
			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Counts depend on whether bounds are inclusive or exclusive, so they are recomputed
		/// before the mode is stored in the description.
		/// </summary>
		private void handle_toolbar_RangeBoundsModeChanged(RangeBoundsMode rbm) {
			try {
				rangeGridControl1.RangeBoundsMode = rbm;
				rangeGridControl1.RangeStats = GetRangeStats(_presentationDescription.LocationLayerKey, _presentationDescription.ColumnKey, _presentationDescription.Ranges, rangeGridControl1.RangeBoundsMode, _presentationDescription.UseAbsoluteValues);
				rangeGridControl1.InitRanges();
				_presentationDescription.RangeBoundsMode = rangeGridControl1.RangeBoundsMode;
				descriptionChanged(true);
			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Toggles the shared HistogramVisible setting on PresentationsControl_v13 and lays the
		/// grid out again for the new space.
		/// </summary>
		private void handle_toolbar_ShowDataDistributionClicked(object sender, System.EventArgs e) {
			if (PresentationsControl_v13.HistogramVisible) {
				PresentationsControl_v13.HistogramVisible = false;
				histogramControl.Visible = false;
			} else {
				PresentationsControl_v13.HistogramVisible = true;
				histogramControl.Visible = true;
			}
			initControlForMapLayerType();
		}

		/// <summary>
		/// The grid hands over the loaded bounds mode and ranges; events stay suppressed while
		/// grid, toolbar, color combobox and sizing manager are updated, and the sizing manager is
		/// told that sizes changed.
		/// </summary>
		private void rangeGridControl1_RangesLoaded(RangeBoundsMode rbm, SymeLor.GeoMarketing.Api.Range[] ranges) {
			try {
				_initializing = true;

				_presentationDescription.RangeBoundsMode = rbm;
				rangeGridControl1.RangeBoundsMode				 = rbm;
				_toolbar.SetClasses(ranges.Length);
				rangeGridControl1.Ranges							 = ranges;
				rangeGridControl1.RangeStats = GetRangeStats(_presentationDescription.LocationLayerKey, _presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode, _presentationDescription.UseAbsoluteValues);
				rangeGridControl1.InitRanges();
				cbColorCombinations.DisplayColorCount		 = ranges.Length;
				cbColorCombinations.SelectedObject			 = rangeGridControl1.GetBrushes();
				sizingManager_AttributesChanged(true);
				_initializing                              = false;
				_presentationDescription.Ranges            = rangeGridControl1.Ranges;
				descriptionChanged(true);
			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void cbColumns_SelectedIndexChanged(object sender, System.EventArgs e) {
			try {
				// Runs only when the chosen column differs from the stored one; the ranges stay as
				// they are, so only the counts are refreshed via InitRangeStats.
				if (!_initializing  &&  cbColumns.SelectedItem != null  &&  _presentationDescription.ColumnKey != (string) _columnKeys[cbColumns.SelectedIndex]) {
					_presentationDescription.ColumnKey = (string) _columnKeys[cbColumns.SelectedIndex];
					rangeGridControl1.RangeStats = GetRangeStats(_presentationDescription.LocationLayerKey, _presentationDescription.ColumnKey, _presentationDescription.Ranges, _presentationDescription.RangeBoundsMode, _presentationDescription.UseAbsoluteValues);
					rangeGridControl1.InitRangeStats();
					cbColorCombinations.DisplayColorCount = rangeGridControl1.Ranges.Length;
					cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();
					_presentationDescription.Ranges = rangeGridControl1.Ranges;
					descriptionChanged(true);
				}
			} catch (System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Like the equal-attributes handler, but the first range's symbol is copied including its
		/// size.
		/// </summary>
		private void btnSameSymbols_Click(object sender, System.EventArgs e) {
			try {
				if (rangeGridControl1.Ranges.Length > 0) {
					_initializing = true;
					for (int i=1; i < rangeGridControl1.Ranges.Length; i++) {
						rangeGridControl1.Ranges[i].Symbol = (SymeLor.GeoMarketing.Api.RgSymbol) rangeGridControl1.Ranges[0].Symbol.Clone();
					}
					setSelectedColorCombinationToRanges(rangeGridControl1.Ranges);
					rangeGridControl1.InitRanges();
					_presentationDescription.Ranges = rangeGridControl1.Ranges;
					_initializing = false;
					descriptionChanged(false);
				}
			}
			catch(System.Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			} finally {
				_initializing = false;
			}
		}

		/// <summary>
		/// Counts the objects falling into each range; the form is disabled and shows a wait cursor
		/// while the radial presentation counts.
		/// </summary>
		private int[] GetRangeStats(string locationLayerKey, string columnKey, Range[] ranges, RangeBoundsMode rangeBoundsMode, bool useAbsoluteValues) {
			int[] result;

			Form frm = this.FindForm();
			if (frm != null) {
				frm.Enabled = false;
				frm.Cursor = Cursors.WaitCursor;
			}

			result = _mapLayer.Presentations.Radial.CountObjectsInRadialRanges(locationLayerKey, columnKey, ranges, rangeBoundsMode, useAbsoluteValues);

			if (frm != null) {
				frm.Enabled = true;
				frm.Cursor = Cursors.Default;
			}

			return result;
		}

		/// <summary>
		/// Absolute mode shows the distribution button and no unit; switching into it recalculates
		/// equal-distance ranges. Percent mode hides the button, shows " (%)" and resets the ranges
		/// to an even percent split.
		/// </summary>
		private void SwitchAbsolutPercent() {
			if (rbAbsolut.Checked) {
				_toolbar.ButtonVisible_Distribution = true;
				rangeGridControl1.UnitString = "";
				if (!_presentationDescription.UseAbsoluteValues) {
					_presentationDescription.UseAbsoluteValues = true;
					SetNewRanges(RangeCalcMode.EqualDistance);
				}
			} else {
				_toolbar.ButtonVisible_Distribution = false;
				rangeGridControl1.UnitString = " (%)";
				if (_presentationDescription.UseAbsoluteValues) {
					_presentationDescription.UseAbsoluteValues = false;
					SetNewRanges();
				}
			}
		}

		/// <summary>
		/// Even percent split with an integer step, the last range forced up to 100; e.g. 3 ranges
		/// give step 33: 0-33, 33-66, 66-100, and 7 ranges give step 14, the last being 84-100. The
		/// description's ranges are changed in place and the grid gets the same array.
		/// </summary>
		private void SetNewRanges() {
			_initializing = true;
			int i;
			int rangeCount	= _presentationDescription.Ranges.Length;			
			int rangeGap = 100 / rangeCount;
			for (i=0; i < rangeCount; i++) {
				_presentationDescription.Ranges[i].LowValue		= i * rangeGap;
				_presentationDescription.Ranges[i].HighValue	= (i+1) * rangeGap;
			}
			_presentationDescription.Ranges[_presentationDescription.Ranges.Length -1].HighValue = 100;

			int[] counts = _mapLayer.Presentations.Radial.CountObjectsInRadialRanges(_presentationDescription.LocationLayerKey, _presentationDescription.ColumnKey, _presentationDescription.Ranges, _presentationDescription.RangeBoundsMode, _presentationDescription.UseAbsoluteValues);
			rangeGridControl1.Ranges = _presentationDescription.Ranges;
			rangeGridControl1.RangeStats = counts;
			rangeGridControl1.InitRanges();
			cbColorCombinations.SelectedObject	= rangeGridControl1.GetBrushes();
			_initializing = false;
		}

		private void SetNewRanges(RangeCalcMode calcMode) {
			_initializing = true;
			// The API returns low and high bounds and counts for the current range count; only the
			// bounds are copied into the existing ranges, so their styles are kept.
			CreateRangesResult result = _mapLayer.Presentations.Radial.CreateRanges(_presentationDescription.LocationLayerKey, _presentationDescription.ColumnKey, _presentationDescription.UseAbsoluteValues, calcMode, _presentationDescription.RangeBoundsMode, rangeGridControl1.Ranges.Length);
			for (int i = 0; i < _presentationDescription.Ranges.Length; i++) {
				_presentationDescription.Ranges[i].HighValue = result.HighValues[i];
				_presentationDescription.Ranges[i].LowValue = result.LowValues[i];
			}
			rangeGridControl1.Ranges = _presentationDescription.Ranges;
			rangeGridControl1.RangeStats = result.Counts;
			rangeGridControl1.InitRanges();
			cbColorCombinations.SelectedObject	= rangeGridControl1.GetBrushes();
			_initializing = false;
		}

		/// <summary>
		/// Both radio buttons share this handler, so it can run for the button being unchecked as
		/// well as the one being checked; SwitchAbsolutPercent recalculates only when the stored
		/// flag differs from rbAbsolut.Checked.
		/// </summary>
		private void rb_CheckedChanged(object sender, EventArgs e) {
			if (_initializing) {
				return;
			}
			SwitchAbsolutPercent();
			descriptionChanged(true);
		}

		internal int GetControlHeight(LayerType layerType) { 
			// Height needed to show the control: the toolbar's bottom edge plus a 4-pixel margin.
			return _toolbar.Bottom + 4;
		}

		/// <summary>
		/// Selection, reverted colors and transparency changes of the color combobox all go through
		/// colorCombinationChanged.
		/// </summary>
		private void handle_cbColorCombinations_SelectionChangeCommitted(object sender, EventArgs e) {
			colorCombinationChanged();
		}

		private void handle_cbColorCombinations_SelectedColorsReverted(object sender, EventArgs e) {
			colorCombinationChanged();
		}

		private void handle_cbColorCombinations_TransparencyChanged(object sender, EventArgs e) {
			colorCombinationChanged();
		}

		// Attribute-Sizing-Manager
		private void sizingManager_SetAttributes() {
			// The sizing manager is initialized only for symbol layers, so it is fed only for
			// them.
			if (_mapLayer.Layer.Type == LayerType.Symbol) {
				_sizingManager.SetAttributes(rangeGridControl1.GetSymbols());
			}
		}

		private void sizingManager_AttributesChanged(bool sizeChanged) {
			if (_mapLayer.Layer.Type == LayerType.Symbol) {
				_sizingManager.AttributesChanged(rangeGridControl1.GetSymbols(), sizeChanged);
			}
		}

		private Range[] sizingManager_BeforeSetSizesToRanges() {
			// The sizing manager writes sizes into these Range objects directly, which is why they
			// are the grid's own ranges.
			return rangeGridControl1.Ranges;
		}
		
		/// <summary>
		/// After sizes are set the grid redraws and the description takes its array; only the dirty
		/// checker is told, so no description event is raised and legend texts stay.
		/// </summary>
		private void sizingManager_AfterSetSizes() {
			rangeGridControl1.InitRanges();
			_presentationDescription.Ranges = rangeGridControl1.Ranges;
			DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
		}

		private void sizingManager_AfterSizingModeChanged() {
			DirtyChecker.SizingInfoChanged(_sizingManager.SizingInfo);
		}


		private void setSelectedColorCombinationToRanges(Range[] ranges) {
			// this way the style gets preserved 
			SymeLor.GeoMarketing.Api.RgBrush[] selectedBrushes = cbColorCombinations.GetSelectedBrushes();
			// Only as many ranges as there are selected brushes are updated, so the callers first
			// set DisplayColorCount to the range count; each symbol and pen is read, recolored
			// from the brush ForeColor and written back.
			for (int i=0; i < selectedBrushes.Length; i++) {
				ranges[i].Brush = selectedBrushes[i];
				SymeLor.GeoMarketing.Api.RgSymbol symbol = ranges[i].Symbol;
				symbol.UsesOriginalColor = false;
				symbol.Color = selectedBrushes[i].ForeColor;
				ranges[i].Symbol = symbol;
				SymeLor.GeoMarketing.Api.RgPen pen = ranges[i].Pen;
				pen.PredominantColor = selectedBrushes[i].ForeColor;
				ranges[i].Pen = pen;
			}
		}

		private void rangeGridControl1_ToggleColorRampDirection(object sender, System.EventArgs e) {
			// The grid's request to reverse the color ramp is handled by reversing the combobox
			// selection.
			cbColorCombinations.ReverseSelection();
		}

		/// <summary>
		/// Returns false when no other symbol layer is left. When the stored location layer is no
		/// longer listed, the first entry is selected, which runs cbLayers_SelectedIndexChanged and
		/// switches the location.
		/// </summary>
		private bool reinitLocationLayerSelection() {
			// die hier ausgewählte layerKey hat sich geändert oder zugehöriges Layer wurde gelöscht / hinzugefügt / verschoben ...
			if (!initLayers(false)) {
				return false;
			}

			for (int i = 0; i < _layerKeys.Count; ++i) {
				if ((string) _layerKeys[i] == _presentationDescription.LocationLayerKey) {
					cbLayers.SelectedIndex = i;
				}
			}
			
			if (cbLayers.SelectedIndex == -1) {
				if (cbLayers.Items.Count > 0) {
					cbLayers.SelectedIndex = 0;
				} else {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Events stay suppressed while the counts are refreshed; any exception makes the method
		/// return false and the flag is reset in finally.
		/// </summary>
		private bool updateRangeObjectCounts() {
			// anzahl darstellbarer objekte in den unterschiedlichen ranges neu ermitteln
			try { 
				_initializing = true;
				rangeGridControl1.RangeStats = GetRangeStats(_presentationDescription.LocationLayerKey, _presentationDescription.ColumnKey, _presentationDescription.Ranges, _presentationDescription.RangeBoundsMode, _presentationDescription.UseAbsoluteValues);
				rangeGridControl1.InitRanges();
				return true;
			} catch (System.Exception) {
				return false;
			} finally {
				_initializing = false;
			}
		}

    }
}
