/*
 * Edits a classed presentation of a map layer in which each object is placed into a range by its
 * distance to its matched location. Init reads the description from the layer and checks or fills
 * in the location layer and both match columns. It then restores or builds the ranges and fills
 * the range grid, color combo, sizing manager, toolbar and histogram. Every later edit from the
 * toolbar, grid, color combo, matching display or histogram changes the grid's ranges, recounts
 * objects per range through the layer's API, copies the ranges into _presentationDescription, and
 * ends in descriptionChanged. _initializing is raised around programmatic grid updates so the
 * grid's own change handlers skip their work.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Infragistics.Shared;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// Hosts the range grid, toolbar, color combo, location matching display, histogram and the
	/// sizing controls, and keeps _presentationDescription in step with what they show.
	/// </summary>
	internal class DistanceToAssignedLocationControl : UserControl
	{
        /// <summary>
        /// Within this control the event is raised only by descriptionChanged, and always with -1.
        /// </summary>
        public delegate void PositionAwareEventHandler(int position);

        /// <summary>
        /// Fired whenever the description changed; the position is the index of the changed range or -1.
        /// </summary>
        public event PositionAwareEventHandler DistanceToMatchedLocationPresentationDescriptionChanged;

        /// <summary>
        /// Fired when no matching of locations and objects could be found; the host shows the
        /// matching and sets the chosen columns into the description.
        /// </summary>
        public event EventHandler AskForMatching;


        /// <summary>
        /// Shown or hidden by the shared static PresentationsControl_v13.HistogramVisible, so every
        /// control reading that flag follows the same choice.
        /// </summary>
        private SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19.HistogramControl histogramControl;
        private SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox cbColorCombinations;
        private SymeLor.GeoMarketing.Gui.Presentations.CommonControls.LocationMatchDisplayControl locationMatchDisplayControl1;
        /// <summary>
        /// Placeholder only: its location and size tell the sizing manager where to create its
        /// controls, and the constructor then hides it.
        /// </summary>
        private ComboBox cmbDummy;

        /// <summary>
        /// Starts true, so the PresentationDescription setter only stores its value until Init has
        /// finished. While it is set, the grid's RangeChanged and PropertyChanged handlers and
        /// changeRangeCount return at once.
        /// </summary>
        private bool _initializing = true;
        private RangeGridControl rangeGridControl1;
        private ToolTip toolTip1;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Null until Init runs; almost every handler dereferences it, so Init must come first.
        /// </summary>
        private MapLayer _mapLayer;
        /// <summary>
        /// Calculation mode passed to CreateRanges; changed only by the toolbar's distribution
        /// choice.
        /// </summary>
        private RangeCalcMode _distMode = RangeCalcMode.EqualDistance;
        /// <summary>
        /// Unit in which range bounds are shown and counted; read from the application settings in
        /// Init, and stored ranges in another unit are converted to it.
        /// </summary>
        private GeoLengthUnit _geoLengthUnit;
        /// <summary>
        /// The state this control edits. It is replaced wholesale by Init, by initRanges when a
        /// stored description is found, and by every GetDefaultLegendTexts call, so keep no
        /// long-lived references to it.
        /// </summary>
        private DistanceToMatchedLocationPresentationDescription _presentationDescription = DistanceToMatchedLocationPresentationDescription.CreateDefault();
        private string _initializationErrorMessage = "";
        private PresentationToolbar _toolbar;
        /// <summary>
        /// Owns the symbol size controls; it calls back into this control through the three
        /// delegates set in the constructor.
        /// </summary>
        private SizingManager _sizingManager = new SizingManager();
        /// <summary>
        /// Set only at the end of Init, after histogramControl.Init; until then descriptionChanged
        /// does not forward changes to the histogram.
        /// </summary>
        private bool _histogramInitialized = false;

 
        public string InitializationErrorMessage
        {
            get 
            {
                return _initializationErrorMessage;
            }
        }

		/// <summary>
		/// Attaches all toolbar, color combo, matching and sizing handlers and creates the sizing
		/// controls. When GuiManager.Instance is null it stops right after InitializeComponent,
		/// leaving none of those handlers attached and no sizing controls created.
		/// </summary>
		public DistanceToAssignedLocationControl()
		{

			// Dieser Aufruf ist für den Designer erforderlich.
			InitializeComponent();

            if (GuiManager.Instance == null)
            {
                return;
            }

            // These two buttons are also enabled in InitializeComponent; setting them here again
            // keeps them visible regardless of designer values.
            _toolbar.ButtonVisible_ShowDataDistribution = true;
            _toolbar.ButtonVisible_LegendSettings = true;
            _toolbar.LoadClicked					+= new EventHandler(handle_toolbar_LoadRangesClicked);
            _toolbar.SaveClicked					+= new EventHandler(handle_toolbar_SaveRangesClicked);
            _toolbar.DistributionChanged			+= new PresentationToolbar.DistModeEventHandler(handle_toolbar_DistributionChanged);
            _toolbar.ClassCountChanged				+= new PresentationToolbar.ValueEventHandler(handle_toolbar_ClassCountChanged);
            _toolbar.RangeBoundsModeChanged			+= new PresentationToolbar.BoundsEventHandler(handle_toolbar_RangeBoundsModeChanged);
            _toolbar.ShowDataDistributionClicked	+= new EventHandler(handle_toolbar_ShowDataDistributionClicked);
            _toolbar.EqualAttributesClicked			+= new EventHandler(handle_toolbar_EqualAttributesClicked);
            _toolbar.OpenCalculationsClicked += new EventHandler(Handle_toolbar_OpenCalculationsClicked);

            cbColorCombinations.SelectionChangeCommitted		+= new EventHandler(handle_cbColorCombinations_SelectionChangeCommitted);
            cbColorCombinations.SelectedColorsReverted			+= new EventHandler(handle_cbColorCombinations_SelectedColorsReverted);
            cbColorCombinations.TransparencyChanged				+= new EventHandler(handle_cbColorCombinations_TransparencyChanged);

            locationMatchDisplayControl1.MatchingChanged += new EventHandler(handle_matchLocationDisplayControl1_MatchingChanged);

            // Load and save on the toolbar work on ranges; the two handlers below append and read
            // the legend settings after the grid's own file content.
            _toolbar.SetLoadSaveMode(PresentationToolbar.LoadSaveMode.Ranges);

            // Before sizes are applied the sizing manager asks for the grid's range array and
            // writes into it. Afterwards the grid is refreshed and the description takes the
            // ranges, and mode changes go straight to the dirty checker.
            _sizingManager.BeforeSetSizesToRanges = new SizingManager.BeforeSetSizesToRangesDelegate(this.sizingManager_BeforeSetSizesToRanges);
            _sizingManager.AfterSetSizes          = new SizingManager.AfterSetSizesDelegate(this.sizingManager_AfterSetSizes);
            _sizingManager.AfterSizingModeChanged = new SizingManager.AfterSizingModeChangedDelegate(this.sizingManager_AfterSizingModeChanged);
            _sizingManager.CreateControls(this, cmbDummy.Location, cmbDummy.Size);
            
            // Visibility is taken from the shared flag here and again in Init, since the flag may
            // change between control instances.
            histogramControl.Visible = PresentationsControl_v13.HistogramVisible;
            cmbDummy.Visible = false;
        }

        /// <summary>
        /// Opens the calculations dialog preset for a distance-to-assigned calculation on this
        /// layer. It uses the location layer and the two match columns currently shown in the
        /// matching display.
        /// </summary>
        void Handle_toolbar_OpenCalculationsClicked(object sender, EventArgs e)
        {
            CalculationSettings cs = new CalculationSettings();
            cs.CalculationType = CalculationType.DistanceToAssigned;
            cs.Parameters.Add("DestLayer", MapLayer.Layer);
            // The work layer is cast to ProjectResource only to reach its project, whose layer
            // list is indexed by the location key from the matching display.
            cs.Parameters.Add("LocationLayer", ((ProjectResource)MapLayer.Layer).Project.Layers[locationMatchDisplayControl1.LocationsKey]);
            cs.Parameters.Add("MatchColumn", locationMatchDisplayControl1.WorkLayerMatchColumnKey);
            cs.Parameters.Add("LocationMatchColumn", locationMatchDisplayControl1.LocationsMatchColumnKey);
                   
            GuiComponentAccessor.Instance.ShowCalculationsDialog(cs);
        }

        public AttributeSizingInfo SizingInfo
        {
            get 
            {
                return _sizingManager.SizingInfo;
            }
        }

        public PresentationToolbar Toolbar
        {
            get
            {
                return _toolbar;
            }
        }

        /// <summary>
        /// Setting a description after Init copies it into the grid with each range cloned, so grid
        /// edits do not change the caller's Range objects. It then recounts, updates the sizing
        /// controls and marks the data changed. Before Init, or while _initializing is set, the
        /// value is only stored, and Init later replaces it with the layer's own description.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DistanceToMatchedLocationPresentationDescription PresentationDescription
        {
            get 
            {
                return _presentationDescription;
            }
            set
            {
                _presentationDescription = value;
                if (_mapLayer != null && !_initializing)
                {
                    // A new array of clones, not the description's array, so the description and
                    // the grid hold separate Range objects after this setter.
                    rangeGridControl1.Ranges = new Range[_presentationDescription.Ranges.Length];
                    for (int i = 0; i < rangeGridControl1.Ranges.Length; i++)
                        rangeGridControl1.Ranges[i] = (Range)_presentationDescription.Ranges[i].Clone();
                    rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
                    // Counts must be recomputed because the new ranges may have different bounds
                    // or bounds mode than the old ones.
                    rangeGridControl1.RangeStats = this.countObjectsInRanges(_presentationDescription.LocationLayerKey, _presentationDescription.MatchColumnKey, _presentationDescription.LocationMatchColumnKey, _geoLengthUnit, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
                    rangeGridControl1.InitRanges();
                    this.sizingManager_SetAttributes();
                    // Unlike descriptionChanged, this neither resets legend texts nor raises
                    // DistanceToMatchedLocationPresentationDescriptionChanged.
                    DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
                }
            }
        }

        /// <summary>
        /// Object count of each class.
        /// </summary>
        public int[] RangeStats
        {
            get { return rangeGridControl1.RangeStats; }
        }

        /// <summary>
        /// The style the ranges stand for: "RgBrush", "RgPen" or "RgSymbol".
        /// </summary>
        public string LayerMode
        {
            get { return rangeGridControl1.LayerMode; }
            set { rangeGridControl1.LayerMode = value; }
        }

        /// <summary>
        /// True when all symbols get the one SymbolSize (sizing mode Equal).
        /// </summary>
        public bool UseSameSize
        {
            // True only for AttributeSizingMode.Equal; any other sizing mode gives false.
            get { return _sizingManager.SizingInfo.Mode == AttributeSizingMode.Equal; }
        }

        /// <summary>
        /// The equal size of the sizing manager.
        /// </summary>
        public float SymbolSize
        {
            // Reads all three scaler values but returns only the equal size.
            get
            {
                float equalSize, fromScale, toScale;
                _sizingManager.GetScalerValues(out equalSize, out fromScale, out toScale);
                return equalSize;
            }
            // Reads the current scale values first so that only the equal size changes when they
            // are written back.
            set
            {
                float equalSize, fromScale, toScale;
                _sizingManager.GetScalerValues(out equalSize, out fromScale, out toScale);
                _sizingManager.SetScalerValues(value, fromScale, toScale);
            }
        }

        /// <summary>
        /// Stores the ranges of the description for its layers and columns, so they come back
        /// when this matching is chosen again.
        /// </summary>
        internal void saveRanges()
        {
            if (_presentationDescription.Ranges.Length == 0)
                return;

            DialogManager.Instance.AddDistanceToMatchedLocationPresentationDescription(_mapLayer.Layer.Key,
                _presentationDescription.LocationLayerKey, _presentationDescription.LocationMatchColumnKey, _presentationDescription.MatchColumnKey,
                _presentationDescription);
        }

        /// <summary>
        /// Takes over a matching set from outside into the description: shows it and builds the
        /// ranges for it, as a matching chosen in this control does.
        /// </summary>
        public void RereadDescription()
        {
            initMatching();
            createRanges();
            descriptionChanged(true);
        }


        public MapLayer MapLayer
        {
            get
            {
                return _mapLayer;
            }
        }

        /// <summary>
        /// Full (re)initialization for a layer. Dirty tracking is off while the description, grid,
        /// sizing and histogram are filled, so these steps are not recorded as user changes. The
        /// final SetInitialData call makes the loaded state the clean baseline. showErrorMessage is
        /// not read here.
        /// </summary>
        public void Init(MapLayer maplayer, bool showErrorMessage)
        {
            DirtyChecker.IsActive = false;

            AttributeSizingInfo sizingInfo;

            // Suppresses grid change handlers while initRanges and sizingManager_Init assign
            // ranges.
            _initializing = true;
            _histogramInitialized = false;
            _initializationErrorMessage = "";

            _mapLayer = maplayer;
            // Must run before initRanges and sizingManager_Init, since it sets the grid's
            // LayerMode and the sizing manager's visibility from the layer type.
            initControlForMapLayerType();
            _geoLengthUnit = _mapLayer.Application.Settings.DistanceDisplayUnits;
            // The unit text is wrapped in a leading space and parentheses for the grid.
            rangeGridControl1.UnitString = " (" + GuiTools.GetDistanceUnitString(_geoLengthUnit) + ")";

            // The sizing info comes back through the out parameter and is handed to
            // sizingManager_Init and to the dirty checker's baseline.
            _presentationDescription = _mapLayer.Presentations.DistanceToMatchedLocation.GetDescription(out sizingInfo);
            // validateDescription always runs, as the left operand, and may write default keys
            // into the description. The host is asked for a matching only when validation fails
            // and someone listens.
            if (!validateDescription() && AskForMatching != null)
                AskForMatching(this, EventArgs.Empty);
            // The matching display shows whatever keys the description now holds, including ones
            // the host set during AskForMatching.
            initMatching();
            initRanges();
            sizingManager_Init(ref sizingInfo);
            initGui();
            _initializing = false;
            // Runs after _initializing is cleared, unlike the InitRanges call inside initRanges.
            rangeGridControl1.InitRanges();
            histogramControl.Visible = PresentationsControl_v13.HistogramVisible;
            // The histogram gets ExternalRangesChange as its callback, so ranges edited in the
            // histogram come back through that method.
            histogramControl.Init(MapLayer, _presentationDescription, this.ExternalRangesChange);
            _histogramInitialized = true;

            DirtyChecker.IsActive = true;
            // Later DataChanged calls compare against this state and sizing info.
            DirtyChecker.SetInitialData(_mapLayer, _presentationDescription, sizingInfo);
        }

        public void UpdateDirtyState()
        {
            DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
        }

        /// <summary>
        /// Re-runs the whole of Init on the current layer. It needs a prior Init, since Init
        /// dereferences the layer.
        /// </summary>
        public void ReInit()
        {
            Init(_mapLayer, false);
        }


        public Range[] Ranges
        {
            get
            {
                return this.rangeGridControl1.Ranges;
            }
        }	

        public RangeBoundsMode RangeBoundsMode
        {
            get
            {
                return this.rangeGridControl1.RangeBoundsMode;
            }
        }	

        /// <summary>
        /// True while the sizing manager has a focused text box or the grid is editing a cell.
        /// </summary>
        public bool HasAnyTextboxFocus()
        {
            return this._sizingManager.HasAnyTextboxFocus() || this.rangeGridControl1.IsInEditMode;
        }

        /// <summary>
        /// Returns true without recounting when either layer is null or it is not this control's
        /// map layer. Otherwise it returns the outcome of the recount, which is false if counting
        /// threw.
        /// </summary>
        public bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
        {
            if (mapLayer == null || _mapLayer == null || !_mapLayer.Equals(mapLayer))
            {
                // Die Karte, auf die ich bezo, hat sich nicht geändert 
                return true;
            }

            return updateRangeObjectCounts();
        }

        public bool UpdateAfterLayerObjectCountChanged(Layer layer)
        {
            // Compares the underlying Layer rather than the MapLayer, so any map layer showing the
            // same layer triggers a recount.
            if (layer == null || _mapLayer == null || !(_mapLayer.Layer).Equals(layer))
            {
                // Der Layer, auf dessen Objektanzahl ich bezo, hat sich nicht geändert 
                return true;
            }

            return updateRangeObjectCounts();
        }

        /// <summary>
        /// Callback from the histogram. The given array becomes both the description's and the
        /// grid's ranges without copying. The color combo's current colors overwrite the ranges'
        /// brush, symbol and pen colors, the toolbar's class count follows the array length,
        /// objects are recounted, and default legend texts are rebuilt.
        /// </summary>
        public void ExternalRangesChange(Range[] changedRanges)
        {
            _presentationDescription.Ranges = changedRanges;

            // The color count is set before the combo's selected brushes are copied into the
            // ranges by setSelectedColorCombinationToRanges.
            cbColorCombinations.DisplayColorCount = changedRanges.Length;
            setSelectedColorCombinationToRanges(changedRanges);
            _toolbar.SetClasses(changedRanges.Length);
            this.rangeGridControl1.Ranges = changedRanges;
            this.rangeGridControl1.RangeStats = this.countObjectsInRanges(_presentationDescription.LocationLayerKey, _presentationDescription.MatchColumnKey, _presentationDescription.LocationMatchColumnKey, _geoLengthUnit, this.rangeGridControl1.Ranges, this.rangeGridControl1.RangeBoundsMode);
            this.rangeGridControl1.InitRanges();
            this.sizingManager_SetAttributes();
            descriptionChanged(true);
        }


        //################################################
		/// <summary> 
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
            
            // The color combo is disposed explicitly in addition to the components container.
            if (disposing) cbColorCombinations.Dispose();
			base.Dispose( disposing );
		}

        //################################################
		#region Vom Komponenten-Designer generierter Code
		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DistanceToAssignedLocationControl));
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.rangeGridControl1 = new SymeLor.GeoMarketing.Gui.RangeGridControl();
            this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
            this.cbColorCombinations = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
            this.locationMatchDisplayControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.LocationMatchDisplayControl();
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
            this.rangeGridControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.OpenZero;
            this.rangeGridControl1.Ranges = new SymeLor.GeoMarketing.Api.Range[0];
            this.rangeGridControl1.RangeStats = new int[0];
            this.rangeGridControl1.ShowContextMenu = false;
            this.rangeGridControl1.UnitString = "";
            this.rangeGridControl1.RangeChanged += new System.EventHandler(this.rangeGridControl1_RangeChanged);
            this.rangeGridControl1.PropertyChanged += new System.EventHandler(this.rangeGridControl1_PropertyChanged);
            this.rangeGridControl1.RangesLoaded += new SymeLor.GeoMarketing.Gui.RangeGridControl.RangesLoadedHandler(this.rangeGridControl1_RangesLoaded);
            this.rangeGridControl1.ToggleColorRampDirection += new System.EventHandler(this.rangeGridControl1_ToggleColorRampDirection);
            // 
            // _toolbar
            // 
            resources.ApplyResources(this._toolbar, "_toolbar");
            this._toolbar.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            this._toolbar.ButtonTooltip_Settings = "";
            this._toolbar.ButtonVisible_DefineSizes = false;
            this._toolbar.ButtonVisible_Distribution = true;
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
            // locationMatchDisplayControl1
            // 
            resources.ApplyResources(this.locationMatchDisplayControl1, "locationMatchDisplayControl1");
            this.locationMatchDisplayControl1.BackColor = System.Drawing.SystemColors.Control;
            this.locationMatchDisplayControl1.Name = "locationMatchDisplayControl1";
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
            // DistanceToAssignedLocationControl
            // 
            this.Controls.Add(this.histogramControl);
            this.Controls.Add(this.cmbDummy);
            this.Controls.Add(this.locationMatchDisplayControl1);
            this.Controls.Add(this.cbColorCombinations);
            this.Controls.Add(this._toolbar);
            this.Controls.Add(this.rangeGridControl1);
            this.MinimumSize = new System.Drawing.Size(256, 198);
            this.Name = "DistanceToAssignedLocationControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

		}
		#endregion

        //--------------------------------------------
        private void initControlForMapLayerType()
        {
            // Lays out for the layer type. Point layers use brush styles, hide the sizing controls
            // and the equal-attributes button, and put the color combo 4 pixels above the toolbar.
            // All other types use symbol styles, show sizing and put the combo 4 pixels above the
            // sizing controls. The grid is then stretched down to 4 pixels above the histogram
            // when it is shown, or above the combo.
            this.SuspendLayout();

            if (_mapLayer.Layer.Type == LayerType.Point)
            {
                rangeGridControl1.LayerMode = "RgBrush";
                _sizingManager.Visible                                      = false;
                _toolbar.ButtonVisible_EqualAttributes                      = false;

                // Anchoring is cleared while the location changes and then restored, so the new
                // position becomes the reference for later resizing.
                cbColorCombinations.Anchor                                  = AnchorStyles.None;
                cbColorCombinations.Location                                = new Point(cbColorCombinations.Left, _toolbar.Top - 4 - cbColorCombinations.Height);
                cbColorCombinations.Anchor                                  = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            }
            else
            {
                rangeGridControl1.LayerMode = "RgSymbol";
                _sizingManager.Visible                                      = true;
                _toolbar.ButtonVisible_EqualAttributes                      = true;
                _toolbar.SetAttributeType(PresentationToolbar.AttributeType.Symbol);

                cbColorCombinations.Anchor                                  = AnchorStyles.None;
                cbColorCombinations.Location                                = new Point(cbColorCombinations.Left, _sizingManager.Location.Y - 4 - cbColorCombinations.Height);
                cbColorCombinations.Anchor                                  = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            }

            rangeGridControl1.Anchor                                        = AnchorStyles.None;
            if (PresentationsControl_v13.HistogramVisible)
            {
                // Example: histogram top 300 and grid top 40 give a grid height of 300 - 40 - 4 =
                // 256.
                rangeGridControl1.Size                                      = new System.Drawing.Size(rangeGridControl1.Width, histogramControl.Top - rangeGridControl1.Top - 4);
            }
            else
            {
                rangeGridControl1.Size                                      = new System.Drawing.Size(rangeGridControl1.Width, cbColorCombinations.Top - rangeGridControl1.Top - 4);
            }
            rangeGridControl1.Anchor                                        = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            this.ResumeLayout();
        }

        //--------------------------------------------
        private bool validateDescription()
        {
            Layer _location = null;

            // An empty or unknown location key is replaced by a location group layer from the map,
            // other than the work layer itself.
            if (_presentationDescription.LocationLayerKey == "" || !_mapLayer.Map.Project.ResourceExists(_presentationDescription.LocationLayerKey))
            {
                // Searches from the last map layer backwards and takes the first match. With map
                // layers A (work), B and C both location groups, i starts at 2 and C is chosen.
                for (int i = _mapLayer.Map.MapLayers.Count - 1; i >= 0; i--)
                {
                    if (_mapLayer.Map.MapLayers[i].Layer.Type == LayerType.LocationGroup && _mapLayer.Map.MapLayers[i].Layer.Key != _mapLayer.Layer.Key)
                    {
                        _presentationDescription.LocationLayerKey = _mapLayer.Map.MapLayers[i].Layer.Key;
                        _location = _mapLayer.Map.MapLayers[i].Layer;
                        break;
                    }
                }
            }
            else
            {
                _location = (Layer)_mapLayer.Map.Project.GetResource(_presentationDescription.LocationLayerKey);
            }

            if (_location == null)
            {
                return false;
            }

            // A key equal to this literal, or one not found among the columns, is replaced by the
            // key of the location layer's first column.
            if (_presentationDescription.LocationMatchColumnKey == "-2147483648" || !_location.Columns.Exist(_presentationDescription.LocationMatchColumnKey))
            {
                if (_location.Columns.Count == 0)
                {
                    return false;
                }
                _presentationDescription.LocationMatchColumnKey = _location.Columns[0].Key;
            }

            // Same rule for the work layer's match column, checked only after the location side
            // passed.
            if (_presentationDescription.MatchColumnKey == "-2147483648" || !_mapLayer.Layer.Columns.Exist(_presentationDescription.MatchColumnKey))
            {
                if (_mapLayer.Layer.Columns.Count == 0)
                {
                    return false;
                }
                _presentationDescription.MatchColumnKey = _mapLayer.Layer.Columns[0].Key;
            }
            
            return true;
        }

        //--------------------------------------------
        private void initMatching()
        {
            // The final argument is passed as true in the only call here.
            this.locationMatchDisplayControl1.Init(_presentationDescription.LocationLayerKey, _presentationDescription.LocationMatchColumnKey, _mapLayer, _presentationDescription.MatchColumnKey, true);
        }
        
        //--------------------------------------------
        private void initRanges()
        {
            int[] counts = null;

            rangeGridControl1.RangeBoundsMode = RangeBoundsMode.ClosedOpen;
            _presentationDescription.RangeBoundsMode = RangeBoundsMode.ClosedOpen;
            
            // The stored description is keyed by work layer, location layer and both match
            // columns, the same key saveRanges writes.
            if (_presentationDescription.LocationLayerKey == "" || _presentationDescription.Ranges.Length == 0)
            {
                // derzeit noch keine ranges vorhanden. ev. existieren passende ranges in der Regblock-Datenbank
                DistanceToMatchedLocationPresentationDescription dPD = DialogManager.Instance.GetDistanceToMatchedLocationPresentationDescription(_mapLayer.Layer.Key, _presentationDescription.LocationLayerKey, _presentationDescription.LocationMatchColumnKey, _presentationDescription.MatchColumnKey);
    
                // A stored description with an empty location key counts as nothing stored.
                if (dPD.LocationLayerKey != "")
                {
                    // ranges sind vorhanden
                    _presentationDescription = dPD;
                    // The stored keys may point at layers or columns that no longer exist, so they
                    // are checked and defaulted again.
                    validateDescription();
                    // Bounds stored in another unit are converted to the display unit, and the
                    // description records the new unit so the conversion is not repeated.
                    if (_geoLengthUnit != _presentationDescription.LengthUnits)
                    {
                        _presentationDescription.Ranges = ApiTools.ConvertDistanceUnits(_presentationDescription.Ranges, _presentationDescription.LengthUnits, _geoLengthUnit);
                        _presentationDescription.LengthUnits = _geoLengthUnit;
                    }

                    rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
                    rangeGridControl1.Ranges = _presentationDescription.Ranges;
                    counts = this.countObjectsInRanges(_presentationDescription.LocationLayerKey, _presentationDescription.MatchColumnKey, _presentationDescription.LocationMatchColumnKey, _geoLengthUnit, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
                }
                else
                {
                    // es gibt keine ranges, neue ranges erzeugen
                    rangeGridControl1.Ranges = new Range[GuiTools.GetPresentationClassCount(this._mapLayer.Layer.ObjectCount)];
                    // One ramp color per class. Each new range gets a solid brush, a symbol of
                    // size 3 and a pen of width 0.6, all in the same color, so every layer mode
                    // shows the same color per class.
                    Color[] colors = ColorCombinationPalette.GetDefaultColorRampColors(rangeGridControl1.Ranges.Length, ColorRampType.CalcRgb);
                    RgBrush canvasBrush;
                    RgSymbol canvasSymbol;
                    RgPen canvasPen;

                    for (int i = 0; i < rangeGridControl1.Ranges.Length; i++)
                    {
                        canvasBrush = new RgBrush();
                        canvasBrush.Type = RegioBrushType.Solid;
                        canvasBrush.ForeColor = colors[i];

                        canvasSymbol = new RgSymbol();
                        canvasSymbol.UsesOriginalColor = false;
                        canvasSymbol.Color = colors[i];
                        canvasSymbol.Size = 3f;

                        canvasPen = new RgPen();
                        canvasPen.Size = 0.6f;
                        canvasPen.Color = colors[i];

                        rangeGridControl1.Ranges[i] = new Range();
                        rangeGridControl1.Ranges[i].Brush = canvasBrush;
                        rangeGridControl1.Ranges[i].Pen = canvasPen;
                        rangeGridControl1.Ranges[i].Symbol = canvasSymbol;
                    }

                    // The API computes bounds and per-class counts for the current matching, unit,
                    // distribution mode and bounds mode. Here the counts come from this call
                    // instead of a separate countObjectsInRanges pass.
                    CreateRangesResult msg = _mapLayer.Presentations.DistanceToMatchedLocation.CreateRanges(_presentationDescription.LocationLayerKey, _presentationDescription.MatchColumnKey, _presentationDescription.LocationMatchColumnKey, _geoLengthUnit, _distMode, rangeGridControl1.RangeBoundsMode, rangeGridControl1.Ranges.Length);

                    
                    for (int i = 0; i < rangeGridControl1.Ranges.Length; i++)
                    {
                        rangeGridControl1.Ranges[i].LowValue = msg.LowValues[i];
                        rangeGridControl1.Ranges[i].HighValue = msg.HighValues[i];
                    }
        
                    counts = msg.Counts;

                    // The description takes the grid's array itself, so later in-place edits of
                    // grid ranges are also seen through the description.
                    _presentationDescription.RangeBoundsMode = rangeGridControl1.RangeBoundsMode;
                    _presentationDescription.Ranges = rangeGridControl1.Ranges;
                    _presentationDescription.LengthUnits = _geoLengthUnit;
                }
            }
            else
            {
                validateDescription();
                if (_geoLengthUnit != _presentationDescription.LengthUnits)
                {
                    _presentationDescription.Ranges = ApiTools.ConvertDistanceUnits(_presentationDescription.Ranges, _presentationDescription.LengthUnits, _geoLengthUnit);
                    _presentationDescription.LengthUnits = _geoLengthUnit;
                }

                rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
                rangeGridControl1.Ranges = _presentationDescription.Ranges;
                counts = this.countObjectsInRanges(_presentationDescription.LocationLayerKey, _presentationDescription.MatchColumnKey, _presentationDescription.LocationMatchColumnKey, _geoLengthUnit, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
            }

            // Bounds are shown with three decimals whatever the branch.
            rangeGridControl1.DecimalPlaces = 3;
            rangeGridControl1.RangeStats = counts;
            rangeGridControl1.InitRanges();

            cbColorCombinations.DisplayColorCount = rangeGridControl1.Ranges.Length;
            // The combo shows the ranges' current brushes instead of forcing its own colors onto
            // them.
            cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();

            // false keeps existing legend texts; descriptionChanged still rebuilds them when their
            // count differs from the range count.
            descriptionChanged(false);
        }

        //--------------------------------------------
        private void initGui()
        {
            _toolbar.SetClasses(this.rangeGridControl1.Ranges.Length);
            _toolbar.SetRangeBoundsMode(this.rangeGridControl1.RangeBoundsMode);
        }
        
        //--------------------------------------------
        private Point getLocation(Control c)
        {
            Point p = System.Windows.Forms.Control.MousePosition;
            if (p.X + c.Width > Screen.FromControl(this).Bounds.Right)
            {
                p.X = Screen.FromControl(this).Bounds.Right - (c.Width + 50);
            }

            if (p.Y + c.Height > Screen.FromControl(this).Bounds.Bottom)
            {
                p.Y = Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);
            }
            return p;
        }

        //--------------------------------------------
        private void createRanges()
        {
            // Keeps the grid's RangeChanged handler from recounting while the new ranges are
            // assigned, since the counts come with the result.
            _initializing = true;
            Form form = this.FindForm();
            if (form != null)
            {
                form.Enabled = false;
                form.Cursor = Cursors.WaitCursor;
            }
            try
            {
            CreateRangesResult msg = _mapLayer.Presentations.DistanceToMatchedLocation.CreateRanges(_presentationDescription.LocationLayerKey, _presentationDescription.MatchColumnKey, _presentationDescription.LocationMatchColumnKey, _geoLengthUnit, _distMode, rangeGridControl1.RangeBoundsMode, rangeGridControl1.Ranges.Length);

            Range[] newRanges = new Range[rangeGridControl1.Ranges.Length];

            for (int i = 0; i < msg.LowValues.Length; i++)
            {
                newRanges[i] = (Range)rangeGridControl1.Ranges[i].Clone();
                newRanges[i].LowValue = msg.LowValues[i];
                newRanges[i].HighValue = msg.HighValues[i];
            }

            rangeGridControl1.Ranges = newRanges;
            _presentationDescription.Ranges = newRanges;
            rangeGridControl1.RangeStats = msg.Counts;
            rangeGridControl1.InitRanges();
            }
            finally
            {
            if (form != null)
            {
                form.Enabled = true;
                form.Cursor = Cursors.Default;
            }
            _initializing = false;
            }
        }

        //--------------------------------------------
        private void changeRangeCount(int newRangeCount)
        {
            if (_initializing)
            {
                return;
            }

            int diff = newRangeCount - rangeGridControl1.Ranges.Length;

            Range[] newRanges = new Range[newRangeCount];
            string[] newGridTexts = new string[newRangeCount];
            int select = rangeGridControl1.CurrentRow;
            if (select > newRangeCount - 1)
            {
                select = newRangeCount - 1;
            }

            // Growing example: bounds 0-10, 10-20, 20-30, row 1 selected, new count 5, diff 2.
            // Ranges 0 and 1 are kept and delta is (30 - 20) / 3 = 3.33. New ranges 20-23.33 and
            // 23.33-26.67 take the styles of range 1. The old range 2 becomes 26.67-30.
            if (diff > 0)
            {
                int i;
                for (i = 0; i <= select; i++)
                {
                    newRanges[i] = rangeGridControl1.Ranges[i];
                    newGridTexts[i] = _presentationDescription.LegendRangeStrings[i];
                }

                decimal delta;

                // When the last range is selected there is no following range to split. delta is
                // then 0, and the inserted ranges all start and end at the selected range's upper
                // bound.
                if (select == rangeGridControl1.Ranges.Length - 1)
                {
                    delta = 0m;
                }
                else
                {
                    // berechne die Intervallbreite des aktuellen Ranges.
                    delta = (rangeGridControl1.Ranges[select + 1].HighValue - rangeGridControl1.Ranges[select].HighValue) / (1 + diff);
                }

                for (; i <= select + diff; i++)
                {
                    // bilde neuen Range aus alter Intervallbreite
                    Range range = new Range(rangeGridControl1.Ranges[select].HighValue + (i - 1 - select) * delta,
                                            rangeGridControl1.Ranges[select].HighValue + (i - select) * delta);
                    // Inserted ranges get copies of the selected range's brush, symbol and pen, so
                    // later edits of one do not change the other.
                    range.Brush = new RgBrush(rangeGridControl1.Ranges[select].Brush);
                    range.Symbol = (RgSymbol) rangeGridControl1.Ranges[select].Symbol.Clone();
                    range.Pen = new RgPen(rangeGridControl1.Ranges[select].Pen);
                    newRanges[i] = range;
                    newGridTexts[i] = "";
                }

                // jetzt fehlen noch die ranges nach diesem eingerechneten Intervall                
                if (i < newRangeCount)
                {
                    // The first old range after the inserted ones is reused, not copied, and only
                    // its lower bound is moved to meet the last inserted range.
                    Range range = rangeGridControl1.Ranges[i - diff];
                    range.LowValue = rangeGridControl1.Ranges[select].HighValue + (i - 1 - select) * delta;
                    newRanges[i] = range;
                    newGridTexts[i] = _presentationDescription.LegendRangeStrings[i - diff];
                    i++;
                }

                for (; i < newRangeCount; i++)
                {
                    newRanges[i] = rangeGridControl1.Ranges[i - diff];
                    newGridTexts[i] = _presentationDescription.LegendRangeStrings[i - diff];
                }
            }
            else if (diff < 0)
            {
                decimal oldFirstLowValue = rangeGridControl1.Ranges[0].LowValue;
                int i;

                for (i = 0; i < select; i++)
                {
                    newRanges[i] = rangeGridControl1.Ranges[i];
                    newGridTexts[i] = _presentationDescription.LegendRangeStrings[i];
                }
                i -= diff;
                if (i < rangeGridControl1.Ranges.Length)
                {
                    // When the removal starts at row 0 there is no previous range; the new first
                    // range takes the old first lower bound, so the covered span still starts
                    // where it did.
                    if (i + diff == 0)
                    {
                        newRanges[i + diff] = rangeGridControl1.Ranges[i];
                        newRanges[i + diff].LowValue = oldFirstLowValue;
                    }
                    else
                    {
                        newRanges[i + diff] = rangeGridControl1.Ranges[i];
                        newRanges[i + diff].LowValue = rangeGridControl1.Ranges[i + diff - 1].HighValue;
                    } 
                    
                    newGridTexts[i + diff] = _presentationDescription.LegendRangeStrings[i];
                    i++;
                    for (; i < rangeGridControl1.Ranges.Length; i++)
                    {
                        newRanges[i + diff] = rangeGridControl1.Ranges[i];
                        newGridTexts[i + diff] = _presentationDescription.LegendRangeStrings[i];
                    }
                }
            }
            // Set again because the grid is updated below, and the grid's change handlers must not
            // recount a second time.
            _initializing = true;
            cbColorCombinations.DisplayColorCount = newRanges.Length;
            setSelectedColorCombinationToRanges(newRanges);
            rangeGridControl1.Ranges = newRanges;
            rangeGridControl1.RangeStats = this.countObjectsInRanges(_presentationDescription.LocationLayerKey, _presentationDescription.MatchColumnKey, _presentationDescription.LocationMatchColumnKey, _geoLengthUnit, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
            rangeGridControl1.InitRanges();

            // Written after the grid update. The caller's descriptionChanged(true) may still
            // replace these texts with defaults.
            _presentationDescription.LegendRangeStrings = newGridTexts;

            this.sizingManager_SetAttributes();

            _initializing = false;
        }

        //--------------------------------------------
        private void handle_matchLocationDisplayControl1_MatchingChanged(object sender, EventArgs e)
        {
            _presentationDescription.LocationLayerKey     = locationMatchDisplayControl1.LocationsKey;
            _presentationDescription.LocationMatchColumnKey     = locationMatchDisplayControl1.LocationsMatchColumnKey;
            _presentationDescription.MatchColumnKey            = locationMatchDisplayControl1.WorkLayerMatchColumnKey;
            createRanges();
            descriptionChanged(true);
        }

        //--------------------------------------------
        private void rangeGridControl1_RangeChanged(object sender, EventArgs e)
        {
            try
            {
                if (_initializing)
                {
                    return;
                }

                
                this.rangeGridControl1.RangeStats = this.countObjectsInRanges(_presentationDescription.LocationLayerKey, _presentationDescription.MatchColumnKey, _presentationDescription.LocationMatchColumnKey, _geoLengthUnit, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
                this.rangeGridControl1.InitRanges();
                _presentationDescription.Ranges = rangeGridControl1.Ranges;
                
                descriptionChanged(true);
            }
            catch (Exception x)
            {
                GuiTools.HandleUnexpectedException(this, x);
            }
        }

        //--------------------------------------------
        private void rangeGridControl1_PropertyChanged(object sender, EventArgs e)
        {
            try
            {
                if (_initializing)
                {
                    return;
                }

                bool sizeChanged = this.rangeGridControl1.GetSizeChangedFlag(true);
                _presentationDescription.Ranges = rangeGridControl1.Ranges;
                cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();
                sizingManager_AttributesChanged(sizeChanged);
                descriptionChanged(false);
            }
            catch (Exception x)
            {
                GuiTools.HandleUnexpectedException(this, x);
            }
        }

        //--------------------------------------------
        private void descriptionChanged(bool setDefaultLegendText)
        {
            if (setDefaultLegendText)
            {
                // GetDefaultLegendTexts returns the description to use from now on, so the field
                // is reassigned, not updated in place.
                _presentationDescription = _mapLayer.Presentations.DistanceToMatchedLocation.GetDefaultLegendTexts(_presentationDescription);
            }

            if (_presentationDescription.LegendRangeStrings.Length != _presentationDescription.Ranges.Length)
            {
                _presentationDescription = _mapLayer.Presentations.DistanceToMatchedLocation.GetDefaultLegendTexts(_presentationDescription);
            }

            if (_histogramInitialized)
            {
                histogramControl.DescriptionChanged(_presentationDescription);
            }
            
            DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
            if (DistanceToMatchedLocationPresentationDescriptionChanged != null)
                DistanceToMatchedLocationPresentationDescriptionChanged(-1);
        }

        //--------------------------------------------
        private void colorCombinationChanged()
        {
            setSelectedColorCombinationToRanges(rangeGridControl1.Ranges);
            rangeGridControl1.InitRanges();
            rangeGridControl1.Refresh();
            _presentationDescription.Ranges = rangeGridControl1.Ranges;
            sizingManager_SetAttributes();            
            descriptionChanged(false);
        }

        //--------------------------------------------
        private int[] countObjectsInRanges(string locationLayerKey, string matchColumnKey, string locationMatchColumnKey, GeoLengthUnit lengthUnit, Range[] ranges, RangeBoundsMode rangeBoundsMode)
        {
            Form form = this.FindForm();
            if (form != null)
            {
                form.Enabled = false;
                form.Cursor = Cursors.WaitCursor;
            }
            int[] counts = null;
            try
            {
                counts = _mapLayer.Presentations.DistanceToMatchedLocation.CountObjectsInRanges(locationLayerKey, matchColumnKey, locationMatchColumnKey, lengthUnit, ranges, rangeBoundsMode);
            }
            finally
            {
            if (form != null)
            {
                form.Enabled = true;
                form.Cursor = Cursors.Default;
            }
            }
            return counts;
        }

        //--------------------------------------------
        private void handle_toolbar_DistributionChanged(RangeCalcMode rcm)
        {
            try
            {
                _distMode = rcm;
                this.createRanges();
                descriptionChanged(true);
            }
            catch (Exception x)
            {
                GuiTools.HandleUnexpectedException(this, x);
            }
        }

        //--------------------------------------------
        private void handle_toolbar_LoadRangesClicked(object sender, System.EventArgs e)
        {
            try
            {
                FileStream fs = rangeGridControl1.LoadRangesFromFile();
                if (fs != null)
                {
                    try
                    {
                        BinaryFormatter bif = new BinaryFormatter();
                        bif.Binder = new StarDistControl.LegendSettingsBinder();
                        // Each Deserialize call must match the type and position of the
                        // corresponding Serialize call in the save handler; adding or reordering a
                        // field requires changing both.
                        _presentationDescription.LegendColumns = (int)bif.Deserialize(fs);
                        _presentationDescription.LegendRangeStrings = (string[])bif.Deserialize(fs);
                        _presentationDescription.LegendRangeStringsFont = (RgFont)bif.Deserialize(fs);
                        _presentationDescription.LegendSubtitle = (string)bif.Deserialize(fs);
                        _presentationDescription.LegendSubtitleFont = (RgFont)bif.Deserialize(fs);
                        _presentationDescription.LegendTitle = (string)bif.Deserialize(fs);
                        _presentationDescription.LegendTitleFont = (RgFont)bif.Deserialize(fs);
                        _presentationDescription.UseDefaultLegendText = (bool)bif.Deserialize(fs);
						_presentationDescription.ShowLegendObjectCounts = (bool)bif.Deserialize(fs);
                    }
                    catch 
                    {
                    }
                    finally
                    {
                        try
                        {
                            fs.Close();
                        }
                        catch {}
                        finally
                        {
                            fs = null;
                        }
                    }
                }
                descriptionChanged(_presentationDescription.UseDefaultLegendText);
            }
            catch (Exception x)
            {
                GuiTools.HandleUnexpectedException(this, x);
            }
        }

        //--------------------------------------------
        private void handle_toolbar_SaveRangesClicked(object sender, System.EventArgs e)
        {
            try
            {
                FileStream fs = rangeGridControl1.SaveRangesToFile();
                if (fs != null)
                {
                    try
                    {
                        BinaryFormatter bif = new BinaryFormatter();
                        bif.Serialize(fs, _presentationDescription.LegendColumns);
                        bif.Serialize(fs, _presentationDescription.LegendRangeStrings);
                        bif.Serialize(fs, _presentationDescription.LegendRangeStringsFont);
                        bif.Serialize(fs, _presentationDescription.LegendSubtitle);
                        bif.Serialize(fs, _presentationDescription.LegendSubtitleFont);
                        bif.Serialize(fs, _presentationDescription.LegendTitle);
                        bif.Serialize(fs, _presentationDescription.LegendTitleFont);
                        bif.Serialize(fs, _presentationDescription.UseDefaultLegendText);
						bif.Serialize(fs, _presentationDescription.ShowLegendObjectCounts);
					}
                    finally
                    {
                        try
                        {
                            fs.Close();
                        }
                        catch { }
                        finally
                        {
                            fs = null;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                GuiTools.HandleUnexpectedException(this, x);
            }
        }

        //--------------------------------------------
        private void handle_toolbar_ClassCountChanged(int pos)
        {
            try
            {
                this.changeRangeCount(pos);
                _presentationDescription.Ranges = rangeGridControl1.Ranges;
                descriptionChanged(true);
            }
            catch (Exception x)
            {
                GuiTools.HandleUnexpectedException(this, x);
            }
        }

        //--------------------------------------------
        private void handle_toolbar_RangeBoundsModeChanged(RangeBoundsMode rbm)
        {
            try
            {
                this.rangeGridControl1.RangeBoundsMode = rbm;
                this.rangeGridControl1.RangeStats = this.countObjectsInRanges(_presentationDescription.LocationLayerKey, _presentationDescription.MatchColumnKey, _presentationDescription.LocationMatchColumnKey, _geoLengthUnit, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
                this.rangeGridControl1.InitRanges();
                _presentationDescription.RangeBoundsMode = rangeGridControl1.RangeBoundsMode;
                descriptionChanged(true);
            }
            catch (Exception x)
            {
                GuiTools.HandleUnexpectedException(this, x);
            }
        }

        //--------------------------------------------
        private void handle_toolbar_EqualAttributesClicked(object sender, EventArgs e)
        {
            try
            {
                if (rangeGridControl1.LayerMode != "RgSymbol" || rangeGridControl1.Ranges.Length == 0)
                {
                    return;
                }
                // Suppresses grid change handlers during the bulk change; the finally block clears
                // it again if anything throws.
                _initializing = true;
                
                for (int i = 1; i < rangeGridControl1.Ranges.Length; i++)
                {
                    rangeGridControl1.Ranges[i].Symbol = (RgSymbol) rangeGridControl1.Ranges[0].Symbol.Clone();
                }
                setSelectedColorCombinationToRanges(rangeGridControl1.Ranges);
                rangeGridControl1.InitRanges();
                _presentationDescription.Ranges = rangeGridControl1.Ranges;
                _initializing = false;

                descriptionChanged(false);
            }
            catch (Exception x)
            {
                GuiTools.HandleUnexpectedException(this, x);
            }
            finally
            {
                _initializing = false;
            }
        }

        //--------------------------------------------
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

            initControlForMapLayerType();
        }

        //--------------------------------------------
        private void rangeGridControl1_RangesLoaded(RangeBoundsMode rbm, Range[] ranges)
        {
            try
            {
                _initializing = true;
                _presentationDescription.RangeBoundsMode = rbm;
                rangeGridControl1.RangeBoundsMode = rbm;
                _toolbar.SetClasses(ranges.Length);
                rangeGridControl1.Ranges = ranges;
                rangeGridControl1.RangeStats = this.countObjectsInRanges(_presentationDescription.LocationLayerKey, _presentationDescription.MatchColumnKey, _presentationDescription.LocationMatchColumnKey, _geoLengthUnit, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
                rangeGridControl1.InitRanges();
                cbColorCombinations.DisplayColorCount = ranges.Length;
                cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();
                sizingManager_AttributesChanged(true);
                _initializing = false;
                _presentationDescription.Ranges = rangeGridControl1.Ranges;

                descriptionChanged(true);
            }
            catch (Exception x)
            {
                GuiTools.HandleUnexpectedException(this, x);
            }
        }

        //--------------------------------------------
        internal int GetControlHeight(LayerType layerType)
        {
            return _toolbar.Bottom + 2;
        }

        //--------------------------------------------
        private void handle_cbColorCombinations_SelectionChangeCommitted(object sender, EventArgs e)
        {
            colorCombinationChanged();
        }

        //--------------------------------------------
        private void handle_cbColorCombinations_SelectedColorsReverted(object sender, EventArgs e)
        {
            colorCombinationChanged();
        }

        //--------------------------------------------
        private void handle_cbColorCombinations_TransparencyChanged(object sender, EventArgs e)
        {
            colorCombinationChanged();
        }

        //--------------------------------------------
        private void sizingManager_Init(ref AttributeSizingInfo sizingInfo)
        {
            AttributeSizingMode[] sizingModes                                                                                                       = null;

            if (_mapLayer.Layer.Type == LayerType.Point)
            {
                _sizingManager.Visible                                                                                                              = false;
                return;
            }

            if (_mapLayer.Layer.Type==LayerType.LocationGroup)
            {
                _sizingManager.Visible                                                                                                              = true;
                sizingModes                                                                                                                         = new AttributeSizingMode[] {AttributeSizingMode.DetailHi, AttributeSizingMode.DetailLow, AttributeSizingMode.AbstractHi, AttributeSizingMode.AbstractLow};
                _sizingManager.Init(_presentationDescription.GetSymbols(), sizingModes, sizingInfo);
            }
        }

        //--------------------------------------------
        private void sizingManager_SetAttributes()
        {
            if (_mapLayer.Layer.Type==LayerType.LocationGroup)
            {
                _sizingManager.SetAttributes(rangeGridControl1.GetSymbols());
            }
        }

        //--------------------------------------------
        private void sizingManager_AttributesChanged(bool sizeChanged)
        {
            if (_mapLayer.Layer.Type==LayerType.LocationGroup)
            {
                _sizingManager.AttributesChanged(rangeGridControl1.GetSymbols(), sizeChanged);
            }
        }

        //--------------------------------------------
        private Range[] sizingManager_BeforeSetSizesToRanges()
        {
            return rangeGridControl1.Ranges;
        }
    
        //--------------------------------------------
        private void sizingManager_AfterSetSizes()
        {
            rangeGridControl1.InitRanges();
            _presentationDescription.Ranges = rangeGridControl1.Ranges;

            DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
        }

        //--------------------------------------------
        private void sizingManager_AfterSizingModeChanged()
        {
            DirtyChecker.SizingInfoChanged(_sizingManager.SizingInfo);
        }
    
        //--------------------------------------------
        private void setSelectedColorCombinationToRanges(Range[] ranges)
        {
            RgBrush[]                       brushes                             = cbColorCombinations.GetSelectedBrushes();
            
            for (int i=0; i<brushes.Length; i++)
            {
                ranges[i].Brush                                                 = brushes[i];

                RgSymbol symbol                                                 = ranges[i].Symbol;
                symbol.UsesOriginalColor                                        = false;
                symbol.Color                                                    = brushes[i].ForeColor;
                ranges[i].Symbol                                                = symbol;

                RgPen pen                                                       = ranges[i].Pen;
                pen.PredominantColor                                            = brushes[i].ForeColor;
                ranges[i].Pen                                                   = pen;
            }
        }

        //--------------------------------------------
        private void rangeGridControl1_ToggleColorRampDirection(object sender, EventArgs e)
        {
            cbColorCombinations.ReverseSelection();
        }

        //--------------------------------------------
        private bool updateRangeObjectCounts()
        {
            try
            {
                _initializing = true;
                this.rangeGridControl1.RangeStats = this.countObjectsInRanges(_presentationDescription.LocationLayerKey, _presentationDescription.MatchColumnKey, _presentationDescription.LocationMatchColumnKey, _geoLengthUnit, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
                this.rangeGridControl1.InitRanges();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                _initializing = false;
            }
        }
    }
}
