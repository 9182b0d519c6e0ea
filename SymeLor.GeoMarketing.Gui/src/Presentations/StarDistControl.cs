/*
 * A WinForms user control that edits how a map layer is drawn as distance classes between its
 * objects and the objects of a matched locations layer. Each class (range) has low and high
 * distance values, brush, pen and symbol styles, an object count and a legend text. Init reads the
 * layer's stored description and fills in a missing location layer or matching columns. It then
 * takes the ranges from the description, from a description stored earlier for the same matching,
 * or from bounds computed by the layer's StarDistances API, and pushes them into the range grid,
 * toolbar, color combo box, sizing manager and histogram. Afterwards most handlers write the
 * grid's ranges back into the single _presentationDescription, recount objects per range and call
 * descriptionChanged. The _initializing flag stays set until Init finishes and is set again while
 * ranges are rebuilt, so handlers triggered by those programmatic changes do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.ColorCombinations;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    /// <summary>
    /// Expected call order: construct, then Init with the map layer, then the Update* methods and
    /// PresentationDescription setter as the host reacts to outside changes; most members
    /// dereference _mapLayer and fail before Init has run.
    /// </summary>
    internal class StarDistControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Signature of StarDistancesPresentationDescriptionChanged; within this control the only
        /// value ever raised is -1, from descriptionChanged.
        /// </summary>
        public delegate void PositionAwareEventHandler(int position);

        /// <summary>
        /// Fired whenever the description changed; the position is the index of the changed range or -1.
        /// </summary>
        public event PositionAwareEventHandler StarDistancesPresentationDescriptionChanged;

        /// <summary>
        /// Fired when no matching of locations and objects could be found; the host shows the
        /// matching and sets the chosen columns into the description.
        /// </summary>
        public event EventHandler AskForMatching;

        #region Declarations

        /// <summary>
        /// Holds the working ranges; handlers write rangeGridControl1.Ranges back into
        /// _presentationDescription.Ranges after each change, and countObjectsInRanges reads its
        /// Ranges and RangeBoundsMode.
        /// </summary>
        private RangeGridControl rangeGridControl1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.ComponentModel.IContainer components;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ultraToolbarsManager1;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Top;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Bottom;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Left;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Right;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Slider from 0 to 100 bound to the description's Height3D; its handler is the only one
        /// that does not call descriptionChanged.
        /// </summary>
        private SymeLor.GeoMarketing.RegioControls.SliderControl scHeight;
        private SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox cbColorCombinations;
        private SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar _toolbar;
        private SymeLor.GeoMarketing.Gui.Presentations.CommonControls.LocationMatchDisplayControl locationMatchDisplayControl1;
        /// <summary>
        /// False until histogramControl.Init has run in Init; initRanges calls descriptionChanged
        /// before the histogram is set up, so descriptionChanged forwards to the histogram only
        /// when this is true.
        /// </summary>
        private bool _histogramInitialized;
        private SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19.HistogramControl histogramControl;
        /// <summary>
        /// Only a layout placeholder: the sizing manager creates its controls at this combo box's
        /// location and size, after which the box is hidden.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbDummy;

        /// <summary>
        /// Starts true, so the PresentationDescription setter and the event handlers ignore changes
        /// until Init clears it; createRanges, changeRangeCount and the count refresh methods set
        /// it again while they push values into child controls.
        /// </summary>
        private bool _initializing = true;

        /// <summary>
        /// Distribution mode for bound computation, changed only by the toolbar; it is passed to
        /// CreateRanges but not written into the description here.
        /// </summary>
        private RangeCalcMode _distMode = RangeCalcMode.EqualDistance;
        /// <summary>
        /// Display distance unit read from the application settings in Init; stored ranges in
        /// another unit are converted to this one before use.
        /// </summary>
        private GeoLengthUnit _geoLengthUnit;

        //the presentation description
        private StarDistancesPresentationDescription _presentationDescription =
                              StarDistancesPresentationDescription.CreateDefault();

        /// <summary>
        /// Null until Init; the PresentationDescription setter checks it, while most other members
        /// assume it is set.
        /// </summary>
        private SymeLor.GeoMarketing.Api.MapLayer _mapLayer;

        /// <summary>
        /// Manages pen sizing modes; it pulls ranges and pushes results back through the three
        /// callbacks assigned in the constructor.
        /// </summary>
        private SizingManager _sizingManager = new SizingManager();

        private string _initializationErrorMessage = "";
        public string InitializationErrorMessage
        {
            get { return _initializationErrorMessage; }
        }

        /// <summary>
        /// Sizing state as last held by the sizing manager; Init seeds it with the value read from
        /// the layer.
        /// </summary>
        public AttributeSizingInfo SizingInfo
        {
            get { return _sizingManager.SizingInfo; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public StarDistancesPresentationDescription PresentationDescription
        {
            get { return _presentationDescription; }
            // Before Init (no map layer, or still initializing) only the reference is stored;
            // afterwards the grid is rebuilt from the new description and the change is reported
            // to DirtyChecker without raising StarDistancesPresentationDescriptionChanged.
            set
            {
                _presentationDescription = value;
                if (_mapLayer != null && !_initializing)
                {
                    // Each range is cloned, so edits in the grid act on these clones until a
                    // handler writes the grid's ranges back into the description.
                    rangeGridControl1.Ranges = new Range[_presentationDescription.Ranges.Length];
                    for (int i = 0; i < rangeGridControl1.Ranges.Length; i++)
                        rangeGridControl1.Ranges[i] = (Range)_presentationDescription.Ranges[i].Clone();
                    rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
                    // countObjectsInRanges reads the grid's Ranges and RangeBoundsMode, which is
                    // why both are assigned on the lines above before counting.
                    rangeGridControl1.RangeStats = this.countObjectsInRanges();
                    rangeGridControl1.InitRanges();
                    // Compares against the baseline set in Init to update the layer's modified
                    // state.
                    DirtyChecker.DataChanged(this._mapLayer, _presentationDescription);
                }
            }
        }

        /// <summary>
        /// Object count of each class.
        /// </summary>
        public int[] RangeStats
        {
            // Counts come from the last recount; they follow the grid's range order.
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
        /// Takes over a matching set from outside into the description: shows it and builds the
        /// ranges for it, as a matching chosen in this control does.
        /// </summary>
        public void RereadDescription()
        {
            // initMatching must run first so the display shows the new keys; createRanges then
            // reads the keys from the description and keeps the current class count, and true
            // regenerates legend texts for the new bounds.
            initMatching();
            this.createRanges(this.rangeGridControl1.Ranges.Length);
            descriptionChanged(true);
        }

        public SymeLor.GeoMarketing.Api.MapLayer MapLayer
        {
            get { return _mapLayer; }
        }

        /// <summary>
        /// Gets the presentation toolbar.
        /// </summary>
        /// <value>The toolbar.</value>
        public SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar Toolbar
        {
            get { return _toolbar; }
        }
        #endregion Declarations

        #region Constructor
        /// <summary>
        /// Only designer setup and event wiring happen here; no data is loaded until Init.
        /// </summary>
        public StarDistControl()
        {
            InitializeComponent();

            //Set context menu style
            this.ultraToolbarsManager1.Style = GuiConstants.ContextMenuStyle;

            //if a MapApplication exists, hook up toolbar events
            if (GuiManager.Instance == null) return;

            // Reached only when a GuiManager instance exists; otherwise the control keeps its
            // designer state, including the LayerMode of RgBrush and the visible placeholder combo
            // box, and no events are wired.
            this.rangeGridControl1.LayerMode = "RgPen";

            // Toolbar buttons for data distribution and legend settings are shown, and the toolbar
            // is told the attributes are pens and that load/save handles ranges.
            _toolbar.ButtonVisible_ShowDataDistribution = true;
            _toolbar.ButtonVisible_LegendSettings = true;
            _toolbar.SetAttributeType(SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar.AttributeType.Pen);
            _toolbar.SetLoadSaveMode(SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar.LoadSaveMode.Ranges);

            //_toolbar events
            _toolbar.LoadClicked += new EventHandler(handle_toolbar_LoadRangesClicked);
            // Toolbar actions map onto the handlers in the "wire events from toolbar" region; each
            // one ends in descriptionChanged except the histogram toggle.
            _toolbar.SaveClicked += new EventHandler(handle_toolbar_SaveRangesClicked);
            _toolbar.DistributionChanged += new PresentationToolbar.DistModeEventHandler(handle_toolbar_DistributionChanged);
            _toolbar.ClassCountChanged += new PresentationToolbar.ValueEventHandler(handle_toolbar_ClassCountChanged);
            _toolbar.RangeBoundsModeChanged += new PresentationToolbar.BoundsEventHandler(handle_toolbar_RangeBoundsModeChanged);
            _toolbar.ShowHideLayerObjectsClicked += new EventHandler(handle_toolbar_ShowHideLayerObjectsClicked);
            _toolbar.EqualAttributesClicked += new EventHandler(handle_toolbar_EqualAttributesClicked);
            _toolbar.ShowDataDistributionClicked += new EventHandler(handle_toolbar_ShowDataDistributionClicked);

            // listen to events of cbColorCombinations
            this.cbColorCombinations.SelectionChangeCommitted += new EventHandler(handle_cbColorCombinations_SelectionChangeCommitted);
            this.cbColorCombinations.SelectedColorsReverted += new EventHandler(handle_cbColorCombinations_SelectedColorsReverted);
            this.cbColorCombinations.TransparencyChanged += new EventHandler(handle_cbColorCombinations_TransparencyChanged);

            // MatchLocationDisplayControl events
            this.locationMatchDisplayControl1.MatchingChanged += new EventHandler(handle_matchLocationDisplayControl1_MatchingChanged);

            // The sizing manager asks for the grid's ranges before it sets sizes, then re-inits
            // the grid and stores the ranges, and reports a sizing mode change to DirtyChecker.
            this._sizingManager.BeforeSetSizesToRanges = sizingManager_BeforeSetSizesToRanges;
            this._sizingManager.AfterSetSizes = sizingManager_AfterSetSizes;
            this._sizingManager.AfterSizingModeChanged = sizingManager_AfterSizingModeChanged;
            // Must run after the designer has placed cmbDummy, because its location and size
            // position the sizing controls.
            this._sizingManager.CreateControls(this, this.cmbDummy.Location, this.cmbDummy.Size);

            // The histogram's visibility is kept on the PresentationsControl_v13 type, so a toggle
            // in one control sets the start state of controls created later.
            histogramControl.Visible = PresentationsControl_v13.HistogramVisible;

            cmbDummy.Visible = false;

        }

        #endregion Constructor

        #region public methods

        #region Init

        /// <summary>
        /// Returns true in every path shown once initRanges succeeds; showErrorMessage is only
        /// passed on to initRanges.
        /// </summary>
        public bool Init(SymeLor.GeoMarketing.Api.MapLayer maplayer, bool showErrorMessage)
        {

            // DirtyChecker is kept off during loading so the many programmatic changes do not mark
            // the layer modified; it is switched on and given its baseline at the end.
            DirtyChecker.IsActive = false;

            // Cleared so descriptionChanged, called inside initRanges, does not forward to the
            // histogram before it is initialized below.
            this._histogramInitialized = false;

            //will contain any relevant error messages if initialization fails
            _initializationErrorMessage = "";

            _mapLayer = maplayer;
            // Taken before the description is read so initRanges can convert stored ranges into
            // this unit.
            _geoLengthUnit = _mapLayer.Application.Settings.DistanceDisplayUnits;
            //Add distance unit to the label
            this.rangeGridControl1.UnitString = " (" + GuiTools.GetDistanceUnitString(_geoLengthUnit) + ")";

            AttributeSizingInfo sizingInfo = new AttributeSizingInfo();
            // The out parameter replaces the object created on the line above.
            this._presentationDescription = _mapLayer.Presentations.StarDistances.GetDescription(out sizingInfo);

            // A false result means no location layer or no columns could be found; the host is
            // asked to choose a matching only if someone subscribed, and loading continues either
            // way.
            if (!validateDescription(ref this._presentationDescription) && AskForMatching != null)
                AskForMatching(this, EventArgs.Empty);

            // Shows the location layer and columns now in the description, including any filled in
            // by validateDescription.
            initMatching();

            //initialize/retrieve ranges
            if (!initRanges(showErrorMessage)) return false;

            //initialize toolbar and range combobox
            initGui();

            // Only these three pen sizing modes are offered to the sizing manager, which starts
            // from the pens of the loaded ranges.
            AttributeSizingMode[] supportedSizingModes =
                new AttributeSizingMode[] { AttributeSizingMode.UniformlyScaled, AttributeSizingMode.Equal, AttributeSizingMode.Natural };
            this._sizingManager.Init(this._presentationDescription.GetPens(), supportedSizingModes, sizingInfo);
            
            // From here on the handlers react to changes.
            this._initializing = false;

            // Rebuilt again now that the flag is clear and the sizing manager has applied its
            // sizes.
            this.rangeGridControl1.InitRanges();

            this.histogramControl.Visible = PresentationsControl_v13.HistogramVisible;
            // ExternalRangesChange is the callback through which edits made in the histogram come
            // back into this control.
            this.histogramControl.Init(this.MapLayer, this._presentationDescription, ExternalRangesChange);
            this._histogramInitialized = true;
            // Run after the histogram's visibility is set, because the grid's height depends on
            // which control sits below it.
            this.updateControlPositions();

            DirtyChecker.IsActive = true;
            // The baseline stored here is what later DataChanged calls compare against.
            DirtyChecker.SetInitialData(this._mapLayer, _presentationDescription, sizingInfo);

            return true;
        }

        #endregion Init

        /// <summary>
        /// Reports the current description to DirtyChecker without touching any control.
        /// </summary>
        public void UpdateDirtyState()
        {
            DirtyChecker.DataChanged(this._mapLayer, _presentationDescription);
        }

        /// <summary>
        /// True while a grid cell is being edited, which is how the host learns a text box has
        /// focus.
        /// </summary>
        public bool HasAnyTextboxFocus()
        {
            return this.rangeGridControl1.IsInEditMode;
        }

        /// <summary>
        /// Only revalidates the description's location layer and column keys; ranges and counts are
        /// not rebuilt, and false means no location layer or no usable column was found.
        /// </summary>
        public bool UpdateAfterColumnsChanged()
        {
            return validateDescription(ref this._presentationDescription);
        }

        //called if the project content changed
        public bool UpdateAfterMapContentChanged()
        {
            // Same check as UpdateAfterColumnsChanged.
            return this.validateDescription(ref this._presentationDescription);
        }

        /// <summary>
        /// Same check as UpdateAfterColumnsChanged.
        /// </summary>
        public bool UpdateAfterProjectContentChanged()
        {
            return this.validateDescription(ref this._presentationDescription);
        }

        #endregion public methods

        #region protected methods

        /// <summary>
        /// The color combination box is disposed explicitly as well as through the container and
        /// base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing) this.cbColorCombinations.Dispose();
            base.Dispose(disposing);
        }

        #endregion protected methods

        #region Component Designer generated code

        /// <summary>
        /// Designer-generated layout: sizes and texts come from the resource file, and the grid
        /// starts with no ranges, the RgBrush mode and no decimal places set until initRanges
        /// adjusts them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StarDistControl));
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnUniformly");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnEqual");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool3 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnNatural");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool4 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnLogarithmic");
            this.rangeGridControl1 = new RangeGridControl();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
            this._GridPresentationControl_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._GridPresentationControl_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._GridPresentationControl_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this.label1 = new System.Windows.Forms.Label();
            this.scHeight = new SymeLor.GeoMarketing.RegioControls.SliderControl();
            this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
            this.cbColorCombinations = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
            this.locationMatchDisplayControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.LocationMatchDisplayControl();
            this.cmbDummy = new System.Windows.Forms.ComboBox();
            this.histogramControl = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19.HistogramControl();
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
            this.SuspendLayout();
            // 
            // rangeGridControl1
            // 
            resources.ApplyResources(this.rangeGridControl1, "rangeGridControl1");
            this.rangeGridControl1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rangeGridControl1.DecimalPlaces = -1;
            this.rangeGridControl1.LayerMode = "RgBrush";
            this.rangeGridControl1.Name = "rangeGridControl1";
            this.rangeGridControl1.RangeBoundsMode = RangeBoundsMode.Colors_13;
            this.rangeGridControl1.Ranges = new Range[0];
            this.rangeGridControl1.RangeStats = new int[0];
            this.rangeGridControl1.ShowContextMenu = false;
            this.rangeGridControl1.UnitString = "";
            this.rangeGridControl1.RangeChanged += new System.EventHandler(this.rangeGridControl1_RangeChanged);
            this.rangeGridControl1.PropertyChanged += new System.EventHandler(this.rangeGridControl1_PropertyChanged);
            this.rangeGridControl1.RangesLoaded += new RangeGridControl.RangesLoadedHandler(this.rangeGridControl1_RangesLoaded);
            this.rangeGridControl1.ToggleColorRampDirection += new System.EventHandler(this.rangeGridControl1_ToggleColorRampDirection);
            // 
            // ultraToolbarsManager1
            // 
            this.ultraToolbarsManager1.AlwaysShowMenusExpanded = Infragistics.Win.DefaultableBoolean.True;
            this.ultraToolbarsManager1.DesignerFlags = 1;
            this.ultraToolbarsManager1.DockWithinContainer = this;
            this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
            this.ultraToolbarsManager1.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.OfficeXP;
            resources.ApplyResources(buttonTool1.SharedPropsInternal, "buttonTool1.SharedPropsInternal");
            buttonTool1.ForceApplyResources = "SharedPropsInternal";
            resources.ApplyResources(buttonTool2.SharedPropsInternal, "buttonTool2.SharedPropsInternal");
            buttonTool2.ForceApplyResources = "SharedPropsInternal";
            resources.ApplyResources(buttonTool3.SharedPropsInternal, "buttonTool3.SharedPropsInternal");
            buttonTool3.ForceApplyResources = "SharedPropsInternal";
            resources.ApplyResources(buttonTool4.SharedPropsInternal, "buttonTool4.SharedPropsInternal");
            buttonTool4.ForceApplyResources = "SharedPropsInternal";
            this.ultraToolbarsManager1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool1,
            buttonTool2,
            buttonTool3,
            buttonTool4});
            // 
            // _GridPresentationControl_Toolbars_Dock_Area_Top
            // 
            this._GridPresentationControl_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._GridPresentationControl_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(158, 190, 245);
            this._GridPresentationControl_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
            this._GridPresentationControl_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._GridPresentationControl_Toolbars_Dock_Area_Top, "_GridPresentationControl_Toolbars_Dock_Area_Top");
            this._GridPresentationControl_Toolbars_Dock_Area_Top.Name = "_GridPresentationControl_Toolbars_Dock_Area_Top";
            this._GridPresentationControl_Toolbars_Dock_Area_Top.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _GridPresentationControl_Toolbars_Dock_Area_Bottom
            // 
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(158, 190, 245);
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._GridPresentationControl_Toolbars_Dock_Area_Bottom, "_GridPresentationControl_Toolbars_Dock_Area_Bottom");
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.Name = "_GridPresentationControl_Toolbars_Dock_Area_Bottom";
            this._GridPresentationControl_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _GridPresentationControl_Toolbars_Dock_Area_Left
            // 
            this._GridPresentationControl_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._GridPresentationControl_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(158, 190, 245);
            this._GridPresentationControl_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
            this._GridPresentationControl_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._GridPresentationControl_Toolbars_Dock_Area_Left, "_GridPresentationControl_Toolbars_Dock_Area_Left");
            this._GridPresentationControl_Toolbars_Dock_Area_Left.Name = "_GridPresentationControl_Toolbars_Dock_Area_Left";
            this._GridPresentationControl_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _GridPresentationControl_Toolbars_Dock_Area_Right
            // 
            this._GridPresentationControl_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._GridPresentationControl_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(158, 190, 245);
            this._GridPresentationControl_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
            this._GridPresentationControl_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this._GridPresentationControl_Toolbars_Dock_Area_Right, "_GridPresentationControl_Toolbars_Dock_Area_Right");
            this._GridPresentationControl_Toolbars_Dock_Area_Right.Name = "_GridPresentationControl_Toolbars_Dock_Area_Right";
            this._GridPresentationControl_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // scHeight
            // 
            resources.ApplyResources(this.scHeight, "scHeight");
            this.scHeight.BackColor = System.Drawing.Color.White;
            this.scHeight.Border3DSide = System.Windows.Forms.Border3DSide.All;
            this.scHeight.Border3DStyle = System.Windows.Forms.Border3DStyle.Flat;
            this.scHeight.Maximum = 100;
            this.scHeight.Minimum = 0;
            this.scHeight.Name = "scHeight";
            this.scHeight.ShowToolTips = false;
            this.scHeight.TickCount = 5;
            this.scHeight.ToolTipSuffix = "";
            this.scHeight.Value = 50;
            this.scHeight.ValueChanged += new SymeLor.GeoMarketing.RegioControls.SliderControl.ValueChangedEventHandler(this.scHeight_ValueChanged);
            // 
            // _toolbar
            // 
            resources.ApplyResources(this._toolbar, "_toolbar");
            this._toolbar.BackColor = System.Drawing.Color.White;
            this._toolbar.ButtonTooltip_Settings = "";
            this._toolbar.ButtonVisible_DefineSizes = false;
            this._toolbar.ButtonVisible_Distribution = true;
            this._toolbar.ButtonVisible_EqualAttributes = true;
            this._toolbar.ButtonVisible_LegendSettings = true;
            this._toolbar.ButtonVisible_LoadSaveRanges = true;
            this._toolbar.ButtonVisible_RangeBounds = true;
            this._toolbar.ButtonVisible_RangeCount = true;
            this._toolbar.ButtonVisible_Settings = false;
            this._toolbar.ButtonVisible_ShowDataDistribution = true;
            this._toolbar.ButtonVisible_ShowHideLayerObjects = true;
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
            this.locationMatchDisplayControl1.BackColor = System.Drawing.Color.Transparent;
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
            // StarDistControl
            // 
            this.Controls.Add(this.histogramControl);
            this.Controls.Add(this.cmbDummy);
            this.Controls.Add(this.locationMatchDisplayControl1);
            this.Controls.Add(this.cbColorCombinations);
            this.Controls.Add(this._toolbar);
            this.Controls.Add(this.scHeight);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.rangeGridControl1);
            this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Right);
            this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Left);
            this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Bottom);
            this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Top);
            this.MinimumSize = new System.Drawing.Size(250, 173);
            this.Name = "StarDistControl";
            resources.ApplyResources(this, "$this");
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion Component Designer generated code

        #region methods for control layout
        /// <summary>
        /// This function checks the description and corrects/adds invalid entries.
        /// </summary>
        /// <param name="description">the description which should be checked</param>
        private bool validateDescription(ref StarDistancesPresentationDescription description)
        {
            // Stays null when no location layer can be found, which makes the method return false.
            SymeLor.GeoMarketing.Api.Layer locationsLayer = null;
            // A key is replaced when it is empty or names no layer on this map.
            if (description.LocationLayerKey == "" || !this._mapLayer.Map.MapLayers.LayerExists(description.LocationLayerKey))
            {
                //take first different locations layer in project
                for (int i = this._mapLayer.Map.MapLayers.Count - 1; i >= 0; i--)
                {
                    // Scans map layers from the highest index down and takes the first Locations
                    // layer that is not this map layer's own layer; for layers [Areas, Shops,
                    // Depots] with the last two Locations layers, Depots is chosen.
                    if (_mapLayer.Map.MapLayers[i].Layer.Type == LayerType.Locations
                        && _mapLayer.Map.MapLayers[i].Layer.Key != this._mapLayer.Layer.Key)
                    {
                        description.LocationLayerKey = _mapLayer.Map.MapLayers[i].Layer.Key;
                        locationsLayer = _mapLayer.Map.MapLayers[i].Layer;
                        break;
                    }
                }
            }
            else
            {
                // The key names a layer on this map, so the layer is fetched from the project by
                // that key.
                locationsLayer = (Layer)this._mapLayer.Map.Project.GetResource(description.LocationLayerKey);
            }

            // No valid location layer: the column keys are left as they are.
            if (locationsLayer == null) return false;

            //validate Column Keys
            if (description.LocationGroupColumnKey == int.MinValue.ToString() || !locationsLayer.Columns.Exist(description.LocationGroupColumnKey))
            {
                // The string form of int.MinValue marks an unset column key; an unset or unknown
                // key falls back to the locations layer's first column, and a layer with no
                // columns fails the check.
                if (locationsLayer.Columns.Count == 0) return false;
                description.LocationGroupColumnKey = locationsLayer.Columns[0].Key;
            }

            // Same fallback for the matching column of this map layer's own layer.
            if (description.GroupColumnKey == int.MinValue.ToString() || !_mapLayer.Layer.Columns.Exist(description.GroupColumnKey))
            {
                if (_mapLayer.Layer.Columns.Count == 0) return false;
                description.GroupColumnKey = _mapLayer.Layer.Columns[0].Key;
            }
            return true;
        }

        /// <summary>
        /// Passes both layers' keys and matching columns from the description to the display.
        /// </summary>
        private void initMatching()
        {
            this.locationMatchDisplayControl1.Init(this._presentationDescription.LocationLayerKey,
                                                this._presentationDescription.LocationGroupColumnKey,
                                                _mapLayer,
                                                this._presentationDescription.GroupColumnKey,
                                                true);
        }

        /// <summary>
        /// Fills the grid from one of three sources, sets counts and colors, and syncs legend
        /// texts; the return value is true in every path shown.
        /// </summary>
        private bool initRanges(bool showErrorMessage)
        {
            // Set by each branch below and given to the grid once at the end.
            int[] rangeStatsCount = null;

            // _presentationDescription.Ranges.Length==0 means  new created description without filled ranges.
            if (this._presentationDescription.Ranges.Length == 0)
            {
                // new description, check if a _presentationDescription with identical layers and columns was already stored

                this.rangeGridControl1.RangeBoundsMode = RangeBoundsMode.Colors_10;
                // A new description starts with the Colors_10 bounds mode in both the grid and the
                // description.
                this._presentationDescription.RangeBoundsMode = RangeBoundsMode.Colors_10;

                // Looks up a description stored by saveRanges for the same layer key, location
                // layer and matching columns.
                SymeLor.GeoMarketing.Api.StarDistancesPresentationDescription savedDescription =
                    DialogManager.Instance.GetStarDistancesPresentationDescription(_mapLayer.Layer.Key,
                                                                                _presentationDescription.LocationLayerKey,
                                                                                _presentationDescription.LocationGroupColumnKey,
                                                                                _presentationDescription.GroupColumnKey);

                // The returned description counts as found when its LocationLayerKey is not empty;
                // otherwise default ranges are built.
                if (savedDescription.LocationLayerKey != "")
                {
                    // matching description found in the project

                    this._presentationDescription = savedDescription;
                    // Stored bounds are converted into the current display unit and the
                    // description is relabelled with it, so later comparisons see no difference.
                    if (_geoLengthUnit != this._presentationDescription.LengthUnits)
                    {
                        _presentationDescription.Ranges = SymeLor.GeoMarketing.Api.ApiTools.ConvertDistanceUnits(_presentationDescription.Ranges, _presentationDescription.LengthUnits, _geoLengthUnit);
                        _presentationDescription.LengthUnits = _geoLengthUnit;
                    }

                    rangeGridControl1.RangeBoundsMode = this._presentationDescription.RangeBoundsMode;
                    rangeGridControl1.Ranges = this._presentationDescription.Ranges;
                    // The grid uses the description's array here, not clones as in the branch for
                    // an existing description.
                    rangeStatsCount = countObjectsInRanges();

                }
                else
                {
                    // kein matching description, schlage attributswerte vor

                    int matchedLocationCount = GetMatchedLocationCount();

                    // The class count starts from the object count of the layer; when 1 to 8
                    // location values match, that count wins, so 3 matched values give 3 classes
                    // whatever the object count.
                    int rangeCount = GuiTools.GetPresentationClassCount(this._mapLayer.Layer.ObjectCount);
                    if (matchedLocationCount > 0 && matchedLocationCount < 9)
                    {
                        rangeCount = matchedLocationCount;
                    }
                    rangeGridControl1.Ranges = new Range[rangeCount];
                    // One color per class from a default ramp; the brush, symbol and pen of each
                    // class all use the same color.
                    Color[] colors = ColorCombinationPalette.GetDefaultColorRampColors(rangeGridControl1.Ranges.Length, ColorRampType.CalcHls);

                    for (int i = 0; i < rangeCount; i++)
                    {
                        // Default styles: solid brush, symbol size 3 in the ramp color, and pen
                        // width 0.6.
                        RgBrush brush = new RgBrush();
                        brush.Type = RegioBrushType.Solid;
                        brush.ForeColor = colors[i];

                        RgSymbol symbol = new RgSymbol();
                        symbol.UsesOriginalColor = false;
                        symbol.Color = colors[i];
                        symbol.Size = 3;

                        RgPen pen = new RgPen();
                        pen.Size = 0.6f;
                        pen.Color = colors[i];

                        rangeGridControl1.Ranges[i] = new Range();
                        rangeGridControl1.Ranges[i].Brush = brush;
                        rangeGridControl1.Ranges[i].Pen = pen;
                        rangeGridControl1.Ranges[i].Symbol = symbol;
                    }

                    // Bounds and counts for exactly Ranges.Length classes are computed by the
                    // layer's StarDistances API, using the current distribution and bounds mode.
                    CreateRangesResult result = this._mapLayer.Presentations.StarDistances.CreateRanges(this._presentationDescription.LocationLayerKey,
                                                                                                    this._presentationDescription.GroupColumnKey,
                                                                                                    this._presentationDescription.LocationGroupColumnKey,
                                                                                                    _geoLengthUnit,
                                                                                                    _distMode,
                                                                                                    rangeGridControl1.RangeBoundsMode,
                                                                                                    rangeGridControl1.Ranges.Length);
                    // Only low and high values are copied; the styles set above are kept.
                    for (int i = 0; i < rangeGridControl1.Ranges.Length; i++)
                    {
                        rangeGridControl1.Ranges[i].LowValue = result.LowValues[i];
                        rangeGridControl1.Ranges[i].HighValue = result.HighValues[i];
                    }
                    // CreateRanges already returns counts, so no extra recount is needed in this
                    // branch.
                    rangeStatsCount = result.Counts;
                    this._presentationDescription.RangeBoundsMode = rangeGridControl1.RangeBoundsMode;
                    // The new ranges, bounds mode and unit are written into the description so it
                    // matches the grid.
                    this._presentationDescription.Ranges = rangeGridControl1.Ranges;
                    this._presentationDescription.LengthUnits = _geoLengthUnit;
                }
            }
            else
            {
                // An existing description in another unit is converted to the display unit first.
                if (_geoLengthUnit != this._presentationDescription.LengthUnits)
                {
                    _presentationDescription.Ranges = SymeLor.GeoMarketing.Api.ApiTools.ConvertDistanceUnits(_presentationDescription.Ranges, _presentationDescription.LengthUnits, _geoLengthUnit);
                    _presentationDescription.LengthUnits = _geoLengthUnit;
                }

                // Ranges are cloned into the grid so grid edits act on copies until a handler
                // writes them back.
                rangeGridControl1.Ranges = new Range[this._presentationDescription.Ranges.Length];
                for (int i = 0; i < rangeGridControl1.Ranges.Length; i++)
                {
                    rangeGridControl1.Ranges[i] = (Range)this._presentationDescription.Ranges[i].Clone();
                }
                rangeGridControl1.RangeBoundsMode = this._presentationDescription.RangeBoundsMode;
                rangeStatsCount = countObjectsInRanges();
            }

            // Bounds are shown with one decimal place.
            rangeGridControl1.DecimalPlaces = 1;
            rangeGridControl1.RangeStats = rangeStatsCount;
            rangeGridControl1.InitRanges();
            // The combo box shows as many colors as there are classes and selects the grid's
            // current brushes.
            cbColorCombinations.DisplayColorCount = rangeGridControl1.Ranges.Length;
            cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();

            // False keeps any existing legend texts, though descriptionChanged still regenerates
            // them when their count differs from the range count.
            this.descriptionChanged(false);
            return true;
        }


        /// <summary>
        /// Must run after initRanges, since the toolbar's class count and bounds mode are read from
        /// the grid.
        /// </summary>
        private void initGui()
        {
            this._toolbar.SetClasses(rangeGridControl1.Ranges.Length);
            this._toolbar.SetRangeBoundsMode(rangeGridControl1.RangeBoundsMode);
            // Set while _initializing is still true, so if this raises ValueChanged the handler
            // ignores it.
            this.scHeight.Value = (int)this._presentationDescription.Height3D;
            this._toolbar.InitShowHideLayerObjects(this._presentationDescription.DrawObjectOutlines);
        }

        private Point getLocation(Control c)
        {
            // Starts from the mouse position and moves it back when a control of c's size would
            // pass the right or bottom edge of this control's screen; with a screen right edge of
            // 1920, width 300 and mouse X 1800, X becomes 1920 - 350 = 1570.
            Point loc = Control.MousePosition;
            //Ensure that the rectangle is not outside the screen
            if ((loc.X + c.Width) > Screen.FromControl(this).Bounds.Right) { loc.X = Screen.FromControl(this).Bounds.Right - (c.Width + 50); }
            if ((loc.Y + c.Height) > Screen.FromControl(this).Bounds.Bottom) { loc.Y = Screen.FromControl(this).Bounds.Bottom - (c.Height + 75); }
            return loc;
        }
        #endregion methods for control layout

        #region private methods

        /// <summary>
        /// Recomputes bounds for rangeCount classes with the current matching, unit, distribution
        /// and bounds mode while keeping each class's styles; it needs at least one range in the
        /// grid to copy styles from.
        /// </summary>
        private void createRanges(int rangeCount)
        {
            //distribution has changed
            _initializing = true;

            // The parent is disabled with a wait cursor during the computation and restored on
            // both the success and the failure path.
            if (this.Parent != null)
            {
                this.Parent.Enabled = false;
                this.Parent.Cursor = Cursors.WaitCursor;
            }

            CreateRangesResult response;
            try
            {
                // Called while _initializing is true, so grid events raised below do nothing.
                response = _mapLayer.Presentations.StarDistances.CreateRanges(this._presentationDescription.LocationLayerKey,
                                                                                       this._presentationDescription.GroupColumnKey,
                                                                                       this._presentationDescription.LocationGroupColumnKey,
                                                                                       _geoLengthUnit,
                                                                                       _distMode,
                                                                                       rangeGridControl1.RangeBoundsMode,
                                                                                       rangeCount);
            }
            catch
            {
                // On failure the parent and flag are restored and the exception is rethrown for
                // the caller, such as handle_toolbar_DistributionChanged, to report.
                if (this.Parent != null)
                {
                    this.Parent.Enabled = true;
                    this.Parent.Cursor = Cursors.Default;
                }
                _initializing = false;
                throw;
            }
            Range[] newRanges = new Range[rangeCount];
            // Styles are taken by index; classes beyond the old count clone the last class, so
            // going from 3 to 5 classes gives classes 3 and 4 the styles of class 2.
            for (int c = 0; c < response.LowValues.Length; c++)
            {
                if (c < rangeGridControl1.Ranges.Length)
                {
                    newRanges[c] = (Range)rangeGridControl1.Ranges[c].Clone();
                }
                else
                {
                    newRanges[c] = (Range)rangeGridControl1.Ranges[rangeGridControl1.Ranges.Length - 1].Clone();
                }

                //only change the the values of ranges
                newRanges[c].LowValue = response.LowValues[c];
                newRanges[c].HighValue = response.HighValues[c];
            }

            // Grid and description share the new array.
            rangeGridControl1.Ranges = newRanges;
            _presentationDescription.Ranges = newRanges;
            rangeGridControl1.RangeStats = response.Counts;
            rangeGridControl1.InitRanges();

            if (this.Parent != null)
            {
                this.Parent.Enabled = true;
                this.Parent.Cursor = Cursors.Default;
            }
            // Keeps the toolbar's class count in step when the count came from outside the
            // toolbar, as with RereadDescription.
            _toolbar.SetClasses(rangeCount);
            _initializing = false;
        }

        /// <summary>
        /// Stores the description under this layer key, location layer and both matching columns,
        /// which is the lookup initRanges uses for a new description; nothing is stored when there
        /// are no ranges.
        /// </summary>
        internal void saveRanges()
        {
            //check if there are ranges in the desription to be saved
            if (_presentationDescription.Ranges.Length == 0)
                return;

            DialogManager.Instance.AddStarDistancesPresentationDescription(
                this._mapLayer.Layer.Key,
                _presentationDescription.LocationLayerKey, _presentationDescription.LocationGroupColumnKey, _presentationDescription.GroupColumnKey,
                _presentationDescription);
        }

        /// <summary>
        /// Changes the count of ranges (classes).
        /// </summary>
        /// <param name="newRangeCount">The new range count.</param>
        private void changeRangeCount(int newRangeCount)
        {
            // Runs only outside initialization, so a class count set programmatically on the
            // toolbar does not rebuild the ranges again.
            if (!_initializing)
            {
                // Positive means classes are inserted after the selected row, negative means
                // classes are removed starting at it.
                int difference = newRangeCount - rangeGridControl1.Ranges.Length;

                Range[] ranges = new Range[newRangeCount];
                string[] legendTexts = new string[newRangeCount];

                // The selected row is clamped to the last index of the new count; going from 5 to
                // 3 classes with row 4 selected works on row 2.
                int currentRow = rangeGridControl1.CurrentRow;
                if (currentRow > (newRangeCount - 1)) currentRow = newRangeCount - 1;

                // Insert example: bounds 0-10, 10-20, 20-30, 30-40, row 1 selected, 4 to 6
                // classes; rows 0 and 1 are kept and deltaX = (30 - 20) / 3 = 3.33.
                if (difference > 0)
                {
                    // insert classes

                    int i = 0;
                    for (; i <= currentRow; i++)
                    {
                        ranges[i] = rangeGridControl1.Ranges[i];
                        legendTexts[i] = this._presentationDescription.LegendRangeStrings[i];
                    }
                    decimal deltaX;
                    if (currentRow != (rangeGridControl1.Ranges.Length - 1))
                    {
                        // The gap between the selected row's high value and the next row's high
                        // value is split into difference + 1 equal steps; on the last row there is
                        // no next row and deltaX is 0.
                        deltaX = (rangeGridControl1.Ranges[currentRow + 1].HighValue - rangeGridControl1.Ranges[currentRow].HighValue) / (difference + 1);
                    }
                    else
                    {
                        deltaX = 0;
                    }
                    for (; i <= (currentRow + difference); i++)
                    {
                        // New classes follow the selected row with its styles: in the example they
                        // are 20-23.33 and 23.33-26.67, with empty legend texts.
                        Range newRange = new Range(rangeGridControl1.Ranges[currentRow].HighValue + (i - 1 - currentRow) * deltaX, rangeGridControl1.Ranges[currentRow].HighValue + (i - currentRow) * deltaX);
                        newRange.Brush = new RgBrush(rangeGridControl1.Ranges[currentRow].Brush);
                        newRange.Symbol = (RgSymbol)rangeGridControl1.Ranges[currentRow].Symbol.Clone();
                        newRange.Pen = new RgPen(rangeGridControl1.Ranges[currentRow].Pen);

                        ranges[i] = newRange;
                        legendTexts[i] = "";
                    }
                    if (i < newRangeCount)
                    {
                        // The old next row becomes the first one after the inserted classes, with
                        // its low value raised to the end of the last new class (26.67), so bounds
                        // stay contiguous; its legend text moves with it.
                        Range range = (Range)rangeGridControl1.Ranges[i - difference];
                        range.LowValue = rangeGridControl1.Ranges[currentRow].HighValue + (i - 1 - currentRow) * deltaX;
                        ranges[i] = range;
                        legendTexts[i] = this._presentationDescription.LegendRangeStrings[i - difference];
                        i++;
                    }
                    // The remaining old rows shift down by difference, here old row 3 becomes row
                    // 5.
                    for (; i < newRangeCount; i++)
                    {
                        ranges[i] = rangeGridControl1.Ranges[i - difference];
                        legendTexts[i] = this._presentationDescription.LegendRangeStrings[i - difference];
                    }
                }
                else if (difference < 0)
                {
                    // remove classes
                    decimal lowestValue = rangeGridControl1.Ranges[0].LowValue;
                    // Rows before the selected row are kept; legend texts are read by old index,
                    // which relies on descriptionChanged keeping LegendRangeStrings as long as
                    // Ranges.
                    int i = 0;
                    for (; i < currentRow; i++)
                    {
                        ranges[i] = rangeGridControl1.Ranges[i];
                        legendTexts[i] = this._presentationDescription.LegendRangeStrings[i];
                    }
                    // Skips the removed rows; with 5 classes, row 2 selected and 3 wanted, i jumps
                    // from 2 to 4, so old rows 2 and 3 go and old row 4 becomes row 2.
                    i = i - difference;
                    if (i < rangeGridControl1.Ranges.Length)
                    {
                        // The first kept row after the gap inherits the low value of the row
                        // before it, or the lowest low value when the gap starts at row 0, so the
                        // whole span stays covered.
                        if ((i + difference) == 0)
                        {
                            ranges[i + difference] = rangeGridControl1.Ranges[i];
                            ranges[i + difference].LowValue = lowestValue;
                        }
                        else
                        {
                            ranges[i + difference] = rangeGridControl1.Ranges[i];
                            ranges[i + difference].LowValue = ranges[i + difference - 1].HighValue;
                        }
                        legendTexts[i + difference] = this._presentationDescription.LegendRangeStrings[i];
                        i++;
                        for (; i < rangeGridControl1.Ranges.Length; i++)
                        {
                            ranges[i + difference] = rangeGridControl1.Ranges[i];
                            legendTexts[i + difference] = this._presentationDescription.LegendRangeStrings[i];
                        }
                    }
                }

                // Set so the grid events raised while assigning ranges and colors below do not
                // re-enter the handlers.
                this._initializing = true;

                // The color count is set before the colors are applied so the combo box offers one
                // color per new class.
                this.cbColorCombinations.DisplayColorCount = ranges.Length;
                this.setSelectedColorCombinationToRanges(ranges);

                rangeGridControl1.Ranges = ranges;
                rangeGridControl1.RangeStats = this.countObjectsInRanges();
                rangeGridControl1.InitRanges();

                //check legend texts
                this._presentationDescription.LegendRangeStrings = legendTexts;

                // The sizing manager gets the new pens so sizes can be reapplied to the new
                // classes.
                this.sizingManager_SetAttributes();

                // end recursive calling
                this._initializing = false;
            }
        }

        #endregion private methods


        #region event handling

        //called when the mapLayer filter changes
        public bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
        {
            // Only recounts objects for the current ranges; bounds are not changed, and any
            // exception turns into a false result with the flag cleared in finally.
            try
            {
                //no methods are called if _initializing
                _initializing = true;
                //get object counts for range colors

                rangeGridControl1.RangeStats = countObjectsInRanges();

                rangeGridControl1.InitRanges();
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
        public bool UpdateAfterLayerObjectCountChanged(Layer layer)
        {
            // Changes of other layers, or calls before Init, need no work and count as success.
            if (layer == null || _mapLayer == null || !this._mapLayer.Layer.Equals(layer))
                return true;
            return updateRangeObjectCounts();
        }

        /// <summary>
        /// Takes ranges edited outside this control and syncs the combo box, toolbar, grid, counts
        /// and sizing manager with them, then regenerates the legend texts.
        /// </summary>
        public void ExternalRangesChange(Range[] changedRanges)
        {
            this._presentationDescription.Ranges = changedRanges;
            this.cbColorCombinations.DisplayColorCount = changedRanges.Length;
            this.setSelectedColorCombinationToRanges(changedRanges);
            this._toolbar.SetClasses(changedRanges.Length);
            rangeGridControl1.Ranges = changedRanges;
            rangeGridControl1.RangeStats = countObjectsInRanges();
            rangeGridControl1.InitRanges();
            this.sizingManager_SetAttributes();
            this.descriptionChanged(true);
        }

        #region controls layout - UI, positions of controls

        /// <summary>
        /// Stretches the grid down to 4 pixels above the histogram when it is shown, otherwise
        /// above the color combo box; with the grid top at 40 and the histogram top at 300 the
        /// height becomes 256.
        /// </summary>
        private void updateControlPositions()
        {
            // Anchors are cleared while resizing and set again afterwards, so the anchor distances
            // are taken from the new size.
            rangeGridControl1.Anchor = AnchorStyles.None;
            if (PresentationsControl_v13.HistogramVisible)
            {
                rangeGridControl1.Size = new Size(this.rangeGridControl1.Width, histogramControl.Top - rangeGridControl1.Top - 4);
            }
            else
            {
                rangeGridControl1.Size = new Size(this.rangeGridControl1.Width, cbColorCombinations.Top - rangeGridControl1.Top - 4);
            }
            rangeGridControl1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Right;
        }



        #endregion controls layout - UI, positions of controls

        #region listening events of user interactions

        /// <summary>
        /// Raised when bounds change in the grid: counts are recomputed and the legend texts
        /// regenerated, because the old ones describe the old bounds.
        /// </summary>
        private void rangeGridControl1_RangeChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_initializing)
                {
                    rangeGridControl1.RangeStats = countObjectsInRanges();
                    rangeGridControl1.InitRanges();

                    // current _presentationDescription
                    _presentationDescription.Ranges = rangeGridControl1.Ranges;

                    descriptionChanged(true);
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }


        /// <summary>
        /// Raised when a style changes in the grid: bounds stay the same, so no recount happens and
        /// legend texts are kept.
        /// </summary>
        private void rangeGridControl1_PropertyChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_initializing)
                {
                    // The combo box is resynced from the grid's brushes, and the sizing manager
                    // learns whether a pen size was part of the change.
                    bool sizeChanged = rangeGridControl1.GetSizeChangedFlag(true);

                    // current _presentationDescription
                    _presentationDescription.Ranges = rangeGridControl1.Ranges;

                    cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();
                    this.sizingManager_AttributesChanged(sizeChanged);
                    descriptionChanged(false);
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Central step after any change: legend texts, histogram, DirtyChecker and the
        /// StarDistancesPresentationDescriptionChanged event are updated in this order.
        /// </summary>
        private void descriptionChanged(bool setDefaultLegendText)
        {
            // The API returns a new description with default texts; the field is replaced with it.
            if (setDefaultLegendText)
            {
                this._presentationDescription = _mapLayer.Presentations.StarDistances.GetDefaultLegendTexts(this._presentationDescription);
            }
            // Also regenerated when the text count no longer matches the range count, so
            // LegendRangeStrings always has one entry per range after this runs.
            if (this._presentationDescription.LegendRangeStrings.Length != this._presentationDescription.Ranges.Length)
            {
                this._presentationDescription = _mapLayer.Presentations.StarDistances.GetDefaultLegendTexts(this._presentationDescription);
            }

            // Skipped during Init until the histogram has been initialized.
            if (this._histogramInitialized)
            {
                this.histogramControl.DescriptionChanged(this._presentationDescription);
            }

            DirtyChecker.DataChanged(this._mapLayer, _presentationDescription);
            // -1 is raised because the change is not tied to one range.
            if (StarDistancesPresentationDescriptionChanged != null)
                StarDistancesPresentationDescriptionChanged(-1);
        }

        /// <summary>
        /// Applies the combo box's colors to the current ranges, redraws the grid, and keeps legend
        /// texts, since colors do not change bounds.
        /// </summary>
        private void colorCombinationChanged()
        {
            setSelectedColorCombinationToRanges(rangeGridControl1.Ranges);
            this.rangeGridControl1.InitRanges();

            // Refresh forces the grid to repaint with the new colors at once.
            this.rangeGridControl1.Refresh();
            _presentationDescription.Ranges = rangeGridControl1.Ranges;

            sizingManager_SetAttributes();
            descriptionChanged(false);
        }

        #endregion listening events of user interactions

        #region SizingManager

        /// <summary>
        /// Gives the sizing manager the current pens after classes or colors changed.
        /// </summary>
        private void sizingManager_SetAttributes()
        {
            this._sizingManager.SetAttributes(this.rangeGridControl1.GetPens());
        }
        /// <summary>
        /// sizeChanged tells the sizing manager whether a pen size changed, which a pure color
        /// change does not.
        /// </summary>
        private void sizingManager_AttributesChanged(bool sizeChanged)
        {
            this._sizingManager.AttributesChanged(this.rangeGridControl1.GetPens(), sizeChanged);
        }

        /// <summary>
        /// The sizing manager writes sizes into the grid's own ranges, which
        /// sizingManager_AfterSetSizes then stores.
        /// </summary>
        private Range[] sizingManager_BeforeSetSizesToRanges()
        {
            return this.rangeGridControl1.Ranges;
        }
        /// <summary>
        /// Stores the resized ranges and reports the change to DirtyChecker only, without
        /// descriptionChanged.
        /// </summary>
        private void sizingManager_AfterSetSizes()
        {
            this.rangeGridControl1.InitRanges();
            this._presentationDescription.Ranges = rangeGridControl1.Ranges;
            DirtyChecker.DataChanged(this._mapLayer, _presentationDescription);
        }
        /// <summary>
        /// Only the sizing info changed, so DirtyChecker is told about that alone.
        /// </summary>
        private void sizingManager_AfterSizingModeChanged()
        {
            DirtyChecker.SizingInfoChanged(this._sizingManager.SizingInfo);
        }
        #endregion SizingManager

        #region wire events from toolbar

        /// <summary>
        /// Ignored during initialization, so setting the slider in initGui is not written back.
        /// </summary>
        private void scHeight_ValueChanged(int Value)
        {
            try
            {
                if (!this._initializing)
                {
                    this._presentationDescription.Height3D = Value;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        // Changes from the Toolbar
        private void handle_toolbar_DistributionChanged(RangeCalcMode rcm)
        {
            // The new mode is kept, then bounds are recomputed for the current class count and the
            // legend texts regenerated.
            try
            {
                _distMode = rcm;
                createRanges(rangeGridControl1.Ranges.Length);

                descriptionChanged(true);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// The grid opens the file; the legend settings are then read from the stream's current
        /// position in the same order handle_toolbar_SaveRangesClicked writes them.
        /// </summary>
        private void handle_toolbar_LoadRangesClicked(object sender, EventArgs e)
        {
            try
            {
                // When no stream comes back, only descriptionChanged runs with the current
                // UseDefaultLegendText flag.
                FileStream fs = rangeGridControl1.LoadRangesFromFile();
                if (fs != null)
                {
                    using (fs)
                    {
                        try
                        {
                            // The binder limits the types the formatter may create while reading.
                            BinaryFormatter binaryReader = new BinaryFormatter();
                            binaryReader.Binder = new LegendSettingsBinder();
                            // Any read error ends the reading silently; fields read before it keep
                            // their new values.
                            this._presentationDescription.LegendColumns = (int)binaryReader.Deserialize(fs);
                            this._presentationDescription.LegendRangeStrings = (string[])binaryReader.Deserialize(fs);
                            this._presentationDescription.LegendRangeStringsFont = (RgFont)binaryReader.Deserialize(fs);
                            this._presentationDescription.LegendSubtitle = (string)binaryReader.Deserialize(fs);
                            this._presentationDescription.LegendSubtitleFont = (RgFont)binaryReader.Deserialize(fs);
                            this._presentationDescription.LegendTitle = (string)binaryReader.Deserialize(fs);
                            this._presentationDescription.LegendTitleFont = (RgFont)binaryReader.Deserialize(fs);
                            this._presentationDescription.UseDefaultLegendText = (bool)binaryReader.Deserialize(fs);
                            this._presentationDescription.ShowLegendObjectCounts = (bool)binaryReader.Deserialize(fs);
                        }
                        catch { }
                    }
                }

                // A file that turns on default legend texts has them regenerated; otherwise the
                // loaded texts are kept unless their count differs from the range count.
                descriptionChanged(this._presentationDescription.UseDefaultLegendText);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Restricts the types read from a ranges file (its ranges and legend settings) to plain values, drawing types,
        /// API types and the shared descriptions these hold.
        /// </summary>
        internal sealed class LegendSettingsBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the type by its full name and allows it only when it, or the element type
            /// of an array, is primitive, an enum, string, or comes from the assembly of RgFont,
            /// Color or FontDescription.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                // false makes an unknown type resolve to null instead of throwing, which the check
                // below turns into the exception.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                // Arrays are judged by their element type, so string[] for the legend texts is
                // allowed because string is.
                Type elementType = (type != null && type.IsArray) ? type.GetElementType() : type;
                if (elementType != null
                    && (elementType.IsPrimitive || elementType.IsEnum || elementType == typeof(string)
                        || elementType.Assembly == typeof(RgFont).Assembly || elementType.Assembly == typeof(Color).Assembly
                        || elementType.Assembly == typeof(SymeLor.GeoMarketing.Shared.FontDescription).Assembly))
                {
                    return type;
                }
                // Any other type stops reading with this exception, which the empty catch in
                // handle_toolbar_SaveRangesClicked's counterpart, the load handler, absorbs.
                throw new SerializationException("Unexpected type in ranges file: " + typeName);
            }
        }

        /// <summary>
        /// The grid writes the ranges and returns the open stream; legend settings are appended in
        /// the order the load handler reads them, so both lists must change together.
        /// </summary>
        private void handle_toolbar_SaveRangesClicked(object sender, EventArgs e)
        {
            try
            {
                FileStream fs = rangeGridControl1.SaveRangesToFile();
                if (fs != null)
                {
                    using (fs)
                    {
                        BinaryFormatter binaryWriter = new BinaryFormatter();
                        // Nine values in fixed order: legend column count, range texts and font,
                        // subtitle and font, title and font, then the default-text and
                        // object-count flags.
                        binaryWriter.Serialize(fs, this._presentationDescription.LegendColumns);
                        binaryWriter.Serialize(fs, this._presentationDescription.LegendRangeStrings);
                        binaryWriter.Serialize(fs, this._presentationDescription.LegendRangeStringsFont);
                        binaryWriter.Serialize(fs, this._presentationDescription.LegendSubtitle);
                        binaryWriter.Serialize(fs, this._presentationDescription.LegendSubtitleFont);
                        binaryWriter.Serialize(fs, this._presentationDescription.LegendTitle);
                        binaryWriter.Serialize(fs, this._presentationDescription.LegendTitleFont);
                        binaryWriter.Serialize(fs, this._presentationDescription.UseDefaultLegendText);
                        binaryWriter.Serialize(fs, this._presentationDescription.ShowLegendObjectCounts);
                    }
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }

        }

        /// <summary>
        /// pos is the new class count chosen on the toolbar.
        /// </summary>
        private void handle_toolbar_ClassCountChanged(int pos)
        {
            try
            {
                // Legend texts are regenerated afterwards, so texts kept by changeRangeCount are
                // replaced with defaults.
                changeRangeCount(pos);

                this._presentationDescription.Ranges = rangeGridControl1.Ranges;
                descriptionChanged(true);

            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Bounds stay the same, but counts are recomputed because the bounds mode is passed to the
        /// count, and legend texts are regenerated.
        /// </summary>
        private void handle_toolbar_RangeBoundsModeChanged(RangeBoundsMode rbm)
        {
            try
            {
                rangeGridControl1.RangeBoundsMode = rbm;

                rangeGridControl1.RangeStats = countObjectsInRanges();

                rangeGridControl1.InitRanges();

                this._presentationDescription.RangeBoundsMode = rangeGridControl1.RangeBoundsMode;
                descriptionChanged(true);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Gives every class the first class's pen while each class keeps its own pen width; colors
        /// are then reapplied from the combo box.
        /// </summary>
        private void handle_toolbar_EqualAttributesClicked(object sender, EventArgs e)
        {
            try
            {
                if (rangeGridControl1.Ranges.Length > 0)
                {
                    // Set so the grid events raised by the pen changes are ignored; finally clears
                    // it even when an exception occurs.
                    _initializing = true;
                    for (int i = 0; i < rangeGridControl1.Ranges.Length; i++)
                    {
                        // The width is saved before the pen is replaced and put back afterwards,
                        // so with widths 0.6, 1.2 and 2.0 only the other pen settings of class 0
                        // are copied.
                        float size = rangeGridControl1.Ranges[i].Pen.Size;
                        rangeGridControl1.Ranges[i].Pen = (RgPen)rangeGridControl1.Ranges[0].Pen.Clone();
                        rangeGridControl1.Ranges[i].Pen.Size = size;
                    }
                    // Reapplying the combo box colors sets each pen's predominant color back to
                    // its class color.
                    setSelectedColorCombinationToRanges(rangeGridControl1.Ranges);
                    this.rangeGridControl1.InitRanges();
                    _initializing = false;

                    // current _presentationDescription
                    _presentationDescription.Ranges = rangeGridControl1.Ranges;
                    descriptionChanged(false);
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _initializing = false;
            }

        }
        /// <summary>
        /// The toolbar's current state decides whether object outlines are drawn.
        /// </summary>
        private void handle_toolbar_ShowHideLayerObjectsClicked(object sender, EventArgs e)
        {
            _presentationDescription.DrawObjectOutlines = _toolbar.ShowLayerObjects;
            descriptionChanged(false);
        }
        /// <summary>
        /// Flips the histogram's visibility and the shared flag together, then resizes the grid to
        /// fill or free the space.
        /// </summary>
        private void handle_toolbar_ShowDataDistributionClicked(object sender, EventArgs e)
        {
            if (PresentationsControl_v13.HistogramVisible)
            {
                PresentationsControl_v13.HistogramVisible = false;
                this.histogramControl.Visible = false;
            }
            else
            {
                PresentationsControl_v13.HistogramVisible = true;
                this.histogramControl.Visible = true;
            }
            updateControlPositions();
        }
        #endregion wire events from toolbar

        /// <summary>
        /// Copies the new matching from the display into the description, then recomputes bounds
        /// for the current class count and regenerates legend texts.
        /// </summary>
        private void handle_matchLocationDisplayControl1_MatchingChanged(object sender, EventArgs e)
        {
            this._presentationDescription.LocationLayerKey = this.locationMatchDisplayControl1.LocationsKey;
            this._presentationDescription.LocationGroupColumnKey = this.locationMatchDisplayControl1.LocationsMatchColumnKey;
            this._presentationDescription.GroupColumnKey = this.locationMatchDisplayControl1.WorkLayerMatchColumnKey;
            this.createRanges(this.rangeGridControl1.Ranges.Length);
            descriptionChanged(true);
        }

        /// <summary>
        /// Takes ranges and bounds mode loaded through the grid and syncs toolbar, counts, combo
        /// box and sizing manager before storing them.
        /// </summary>
        private void rangeGridControl1_RangesLoaded(RangeBoundsMode rbm, Range[] ranges)
        {
            try
            {
                // Keeps the handlers quiet while the loaded ranges are pushed into the controls;
                // it is cleared before descriptionChanged.
                _initializing = true;

                this._presentationDescription.RangeBoundsMode = rbm;
                rangeGridControl1.RangeBoundsMode = rbm;

                // The toolbar's count is set while _initializing is true, so changeRangeCount does
                // nothing if the toolbar reports it back.
                this._toolbar.SetClasses(ranges.Length);

                rangeGridControl1.Ranges = ranges;
                rangeGridControl1.RangeStats = this.countObjectsInRanges();
                rangeGridControl1.InitRanges();

                cbColorCombinations.DisplayColorCount = ranges.Length;
                cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();

                // true tells the sizing manager that pen sizes may have changed, since whole
                // ranges were replaced.
                this.sizingManager_AttributesChanged(true);
                _initializing = false;

                // current _presentationDescription
                this._presentationDescription.Ranges = rangeGridControl1.Ranges;
                descriptionChanged(true);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
        /// <summary>
        /// Counts objects per class for the grid's current ranges and bounds mode, using the
        /// description's matching and the display unit.
        /// </summary>
        private int[] countObjectsInRanges()
        {
            return countObjectsInRanges(this._presentationDescription.LocationLayerKey,
                                        this._presentationDescription.GroupColumnKey,
                                        this._presentationDescription.LocationGroupColumnKey,
                                        _geoLengthUnit,
                                        rangeGridControl1.Ranges,
                                        rangeGridControl1.RangeBoundsMode);

        }
        /// <summary>
        /// Returns one count per range as computed by the layer's StarDistances API.
        /// </summary>
        private int[] countObjectsInRanges(string locationLayerKey, string groupColumnKey, string locationGroupColumnKey,
                                            GeoLengthUnit lengthUnit, Range[] ranges, RangeBoundsMode rangeBoundsMode)
        {
            int[] retValue;

            // A wait form is shown during counting; EndWait in finally closes it even when
            // counting throws.
            System.Windows.Forms.Form formWait = GuiTools.StartWait(this);
            try
            {
                retValue = _mapLayer.Presentations.StarDistances.CountObjectsInRanges(locationLayerKey,
                                        groupColumnKey, locationGroupColumnKey,
                                        lengthUnit,
                                        ranges, rangeBoundsMode);
            }
            finally
            {
                GuiTools.EndWait(formWait);
            }

            return retValue;
        }

        /// <summary>
        /// Recounts objects for the current ranges; an exception turns into false, and finally
        /// clears the flag in both cases.
        /// </summary>
        private bool updateRangeObjectCounts()
        {
            try
            {
                //no methods are called if _initializing
                _initializing = true;
                //get object counts for range colors
                rangeGridControl1.RangeStats = countObjectsInRanges();
                rangeGridControl1.InitRanges();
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

        /// <summary>
        /// Counts how many values of this layer's matching column also occur in the locations
        /// layer's matching column; returns 5 when the location layer key names no layer in the
        /// project.
        /// </summary>
        private int GetMatchedLocationCount()
        {
            Layer locationLayer = this._mapLayer.Layer.Project.Layers[this._presentationDescription.LocationLayerKey];

            if (locationLayer == null)
                return 5;

            bool limitReached;
            // Both value lists are capped at the application's category limit.
            object[] locationValues = locationLayer.GetCharacteristicValues(
                this._presentationDescription.LocationGroupColumnKey, GuiManager.RegioApplication.Settings.LimitOfCategories, false, out limitReached);


            // Values are compared by their string form, so 7 and "7" match.
            List<string> locationValueStrings = new List<string>();
            for (int i = 0; i < locationValues.Length; i++)
            {
                locationValueStrings.Add(locationValues[i].ToString());
            }

            object[] workLayerValues = _mapLayer.GetCharacteristicValues(this._presentationDescription.GroupColumnKey, GuiManager.RegioApplication.Settings.LimitOfCategories, false, out limitReached);

            int matchedLocationCount = 0;
            // Example: location values A, B, C and work layer values B, C, D give 2.
            for (int i = 0; i < workLayerValues.Length; i++)
            {
                if (locationValueStrings.Contains(workLayerValues[i].ToString()))
                    matchedLocationCount++;
            }

            return matchedLocationCount;
        }

        #region Interface to color combinations in upper left combo box

        /// <summary>
        /// Selecting, reverting or changing the transparency of the colors all take the same path.
        /// </summary>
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
        /// Set all ranges of the map layer to one of the currently selected colors.
        /// </summary>
        private void setSelectedColorCombinationToRanges(Range[] ranges)
        {
            //change the color ramp colors of the ranges
            RgBrush[] RgBrushes = cbColorCombinations.GetSelectedBrushes();
            // Applies the brush colors by index to as many ranges as there are brushes, so ranges
            // must be at least that many; changeRangeCount and ExternalRangesChange set
            // DisplayColorCount to the range count first.
            for (int i = 0; i < RgBrushes.Length; i++)
            {
                ranges[i].Brush = RgBrushes[i];
                //symbols changed
                RgSymbol symbol = ranges[i].Symbol;
                // Symbols switch from their own color to the brush's fore color.
                symbol.UsesOriginalColor = false;
                symbol.Color = RgBrushes[i].ForeColor;
                ranges[i].Symbol = symbol;

                RgPen pen = ranges[i].Pen;
                // Only the pen's predominant color follows the brush; its other settings are kept.
                pen.PredominantColor = RgBrushes[i].ForeColor;
                ranges[i].Pen = pen;
            }
        }

        /// <summary>
        /// Only the combo box selection is reversed here; the ranges are not touched in this
        /// handler.
        /// </summary>
        private void rangeGridControl1_ToggleColorRampDirection(object sender, EventArgs e)
        {
            this.cbColorCombinations.ReverseSelection();
        }

        #endregion Interface to color combinations in upper left combo box

        #endregion event handling
    }
}
