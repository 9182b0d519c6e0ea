/*
 * Edits a distance-based range presentation for one map layer, whose objects are matched to a
 * location layer through group columns. Each range has distance bounds plus a brush, pen and
 * symbol. Init loads the description from the map layer and repairs its keys, raising
 * AskForMatching if that fails. It then builds the ranges from the stored description, a saved one
 * or newly computed bounds, and sets up sizing and the histogram before arming the dirty checker.
 * After that, toolbar, grid, color combo, slider and matching events keep _presentationDescription
 * and rangeGridControl1.Ranges in step, recount objects per range and end in descriptionChanged.
 * The _initializing flag makes grid and slider handlers ignore the events raised by the control's
 * own programmatic updates.
 */
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.ColorCombinations;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.RegioControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	internal class RubiniDistControl : UserControl
	{
		/// <summary>
		/// Only descriptionChanged raises the event in this class, and it always passes -1.
		/// </summary>
		public delegate void PositionAwareEventHandler(int position);

		/// <summary>
		/// Fired whenever the description changed; the position is the index of the changed range or -1.
		/// </summary>
		public event PositionAwareEventHandler RubiniDistancesPresentationDescriptionChanged;

		/// <summary>
		/// Fired when no matching of locations and objects could be found; the host shows the
		/// matching and sets the chosen columns into the description.
		/// </summary>
		public event EventHandler AskForMatching;

		/// <summary>
		/// Stays true until Init has finished. It is also set around programmatic grid updates, so
		/// RangeChanged, PropertyChanged and the slider handler ignore those updates. The
		/// PresentationDescription setter and changeRangeCount do nothing to the grid while it is
		/// true.
		/// </summary>
		private bool _initializing = true;

		private RangeGridControl rangeGridControl1;

		private ToolTip toolTip1;

		private IContainer components = null;

		private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ultraToolbarsManager1;

		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Top;

		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Bottom;

		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Left;

		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Right;

		/// <summary>
		/// Null until Init runs; the PresentationDescription setter checks for this before touching
		/// the grid.
		/// </summary>
		private MapLayer _mapLayer;

		/// <summary>
		/// Distribution mode passed to every CreateRanges call. Only the toolbar
		/// DistributionChanged handler changes it, and it is not stored in the description.
		/// </summary>
		private RangeCalcMode _distMode = RangeCalcMode.Natural;

		private SliderControl scHeight;

		private Label label1;

		/// <summary>
		/// Read from the application's distance display setting in Init. Stored ranges in any other
		/// unit are converted into this unit before they are shown.
		/// </summary>
		private GeoLengthUnit _geoLengthUnit;

		private ColorCombinationComboBox cbColorCombinations;

		private PresentationToolbar _toolbar;

		private LocationMatchDisplayControl locationMatchDisplayControl1;

		/// <summary>
		/// Only marks the place and size where the sizing manager creates its controls; it is
		/// hidden once the constructor has used it.
		/// </summary>
		private ComboBox cmbDummy;

		/// <summary>
		/// A default description that serves until Init replaces it with the map layer's own.
		/// </summary>
		private RubiniDistancesPresentationDescription _presentationDescription = RubiniDistancesPresentationDescription.CreateDefault();

		private SizingManager _sizingManager = new SizingManager();

		/// <summary>
		/// Keeps descriptionChanged from calling the histogram before Init has given it a layer and
		/// description.
		/// </summary>
		private bool _histogramInitialized;

		private CommonControls.v19.HistogramControl histogramControl;

		public string InitializationErrorMessage => this._initializationErrorMessage;

	    /// <summary>
	    /// Reset to an empty string at the start of each Init.
	    /// </summary>
	    private string _initializationErrorMessage = "";

	    public AttributeSizingInfo SizingInfo => this._sizingManager.SizingInfo;

	    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public RubiniDistancesPresentationDescription PresentationDescription
		{
			get { return this._presentationDescription; }
			set
			{
				this._presentationDescription = value;
				// Before Init, or while initializing, only the field changes. Otherwise the grid
				// gets clones of the ranges, so grid edits do not touch the new description's
				// range objects until a handler writes the grid array back.
				if (this._mapLayer != null && !this._initializing)
				{
					this.rangeGridControl1.Ranges = new Range[this._presentationDescription.Ranges.Length];
					for (int i = 0; i < this.rangeGridControl1.Ranges.Length; i++)
						this.rangeGridControl1.Ranges[i] = (Range)this._presentationDescription.Ranges[i].Clone();
					this.rangeGridControl1.RangeBoundsMode = this._presentationDescription.RangeBoundsMode;
					// Counts depend on the ranges and the bounds mode, so they are recomputed
					// after both have been set.
					this.rangeGridControl1.RangeStats = this.countObjectsInRanges();
					this.rangeGridControl1.InitRanges();
					DirtyChecker.DataChanged(this._mapLayer, this._presentationDescription);
				}
			}
		}

		/// <summary>
		/// Object count of each class.
		/// </summary>
		public int[] RangeStats => this.rangeGridControl1.RangeStats;

		/// <summary>
		/// The style the ranges stand for: "RgBrush", "RgPen" or "RgSymbol".
		/// </summary>
		public string LayerMode
		{
			get { return this.rangeGridControl1.LayerMode; }
			set { this.rangeGridControl1.LayerMode = value; }
		}

		/// <summary>
		/// Takes over a matching set from outside into the description: shows it and builds the
		/// ranges for it, as a matching chosen in this control does.
		/// </summary>
		public void RereadDescription()
		{
			// Shows the new keys, rebuilds the bounds while keeping the current class count and
			// styles, and resets legend texts to their defaults.
			this.initMatching();
			this.createRanges(this.rangeGridControl1.Ranges.Length);
			this.descriptionChanged(setDefaultLegendText: true);
		}

	    public MapLayer MapLayer => this._mapLayer;

	    public PresentationToolbar Toolbar => this._toolbar;

	    public RubiniDistControl()
		{
			// When GuiManager.Instance is null the constructor stops after the layout. No toolbar,
			// combo or matching handlers are attached, and no sizing controls are created.
			this.InitializeComponent();
			this.ultraToolbarsManager1.Style = GuiConstants.ContextMenuStyle;
			if (GuiManager.Instance == null)
			{
				return;
			}
			// Replaces the RgBrush mode set in InitializeComponent, so the grid edits pens.
			this.rangeGridControl1.LayerMode = "RgPen";
			this._toolbar.ButtonVisible_ShowDataDistribution = true;
			this._toolbar.ButtonVisible_LegendSettings = true;
			this._toolbar.SetAttributeType(CommonControls.PresentationToolbar.AttributeType.Pen);
			this._toolbar.SetLoadSaveMode(CommonControls.PresentationToolbar.LoadSaveMode.Ranges);
			this._toolbar.LoadClicked += handle_toolbar_LoadRangesClicked;
			this._toolbar.SaveClicked += handle_toolbar_SaveRangesClicked;
			this._toolbar.DistributionChanged += handle_toolbar_DistributionChanged;
			this._toolbar.ClassCountChanged += handle_toolbar_ClassCountChanged;
			this._toolbar.RangeBoundsModeChanged += handle_toolbar_RangeBoundsModeChanged;
			this._toolbar.ShowHideLayerObjectsClicked += handle_toolbar_ShowHideLayerObjectsClicked;
			this._toolbar.EqualAttributesClicked += handle_toolbar_EqualAttributesClicked;
			this._toolbar.ShowDataDistributionClicked += handle_toolbar_ShowDataDistributionClicked;
			this.cbColorCombinations.SelectionChangeCommitted += handle_cbColorCombinations_SelectionChangeCommitted;
			this.cbColorCombinations.SelectedColorsReverted += handle_cbColorCombinations_SelectedColorsReverted;
			this.cbColorCombinations.TransparencyChanged += handle_cbColorCombinations_TransparencyChanged;
			this.locationMatchDisplayControl1.MatchingChanged += handle_matchLocationDisplayControl1_MatchingChanged;
			this._sizingManager.BeforeSetSizesToRanges = sizingManager_BeforeSetSizesToRanges;
			this._sizingManager.AfterSetSizes = sizingManager_AfterSetSizes;
			this._sizingManager.AfterSizingModeChanged = sizingManager_AfterSizingModeChanged;
			// The sizing manager's controls take the place and size of the hidden placeholder
			// combo.
			this._sizingManager.CreateControls(this, this.cmbDummy.Location, this.cmbDummy.Size);
			this.histogramControl.Visible = PresentationsControl_v13.HistogramVisible;
			this.cmbDummy.Visible = false;
		}

		public bool Init(MapLayer maplayer, bool showErrorMessage)
		{
			// The dirty checker stays off while Init rewrites the description, and is switched
			// back on at the end with the final state as its baseline.
			DirtyChecker.IsActive = false;
			this._histogramInitialized = false;
			this._initializationErrorMessage = "";
			this._mapLayer = maplayer;
			this._geoLengthUnit = this._mapLayer.Application.Settings.DistanceDisplayUnits;
			this.rangeGridControl1.UnitString = " (" + GuiTools.GetDistanceUnitString(this._geoLengthUnit) + ")";
			AttributeSizingInfo sizingInfo = default(AttributeSizingInfo);
			this._presentationDescription = this._mapLayer.Presentations.RubiniDistances.GetDescription(out sizingInfo);
			// AskForMatching is raised only when validation fails and a handler is attached.
			// initMatching then shows whatever keys the description holds after the host has had
			// its chance to set them.
			if (!this.validateDescription(ref this._presentationDescription) && this.AskForMatching != null)
				this.AskForMatching(this, EventArgs.Empty);
			this.initMatching();
			if (!this.initRanges())
			{
				return false;
			}
			this.initGui();
			// Offers these three sizing modes for the pens, starting from the sizing info that
			// GetDescription returned.
			AttributeSizingMode[] sizingModes = new AttributeSizingMode[3]
			{
				AttributeSizingMode.Input,
				AttributeSizingMode.LayerMaxValue,
				AttributeSizingMode.ViewMaxValue
			};
			this._sizingManager.Init(this._presentationDescription.GetPens(), sizingModes, sizingInfo);
			// From here on, grid and slider events are treated as user edits of the description.
			this._initializing = false;
			this.rangeGridControl1.InitRanges();
			this.histogramControl.Visible = PresentationsControl_v13.HistogramVisible;
			// The histogram gets ExternalRangesChange as its callback for ranges changed in the
			// histogram itself.
			this.histogramControl.Init(this.MapLayer, this._presentationDescription, ExternalRangesChange);
			this._histogramInitialized = true;
			this.updateControlPositions();
			DirtyChecker.IsActive = true;
			// The baseline includes Init's own adjustments, such as unit conversion, default
			// ranges and repaired keys, so these alone do not count as changes.
			DirtyChecker.SetInitialData(this._mapLayer, this._presentationDescription, sizingInfo);
			return true;
		}

		public void UpdateDirtyState()
		{
			// Reports the current description to the dirty checker without changing anything.
			DirtyChecker.DataChanged(this._mapLayer, this._presentationDescription);
		}

		public bool UpdateAfterColumnsChanged()
		{
			// Re-checks the layer and column keys and repairs them in place. It returns false only
			// when a layer that must provide a group column has no columns.
			return this.validateDescription(ref this._presentationDescription);
		}

		public bool UpdateAfterMapContentChanged()
		{
			return this.validateDescription(ref this._presentationDescription);
		}

		public bool UpdateAfterProjectContentChanged()
		{
			return this.validateDescription(ref this._presentationDescription);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			// cbColorCombinations is disposed explicitly, in addition to the components container.
			if (disposing) this.cbColorCombinations.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout code. Several values set here, such as LayerMode, DecimalPlaces and the
		/// slider value, are overwritten later by the constructor, initRanges or initGui.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymeLor.GeoMarketing.Gui.Presentations.RubiniDistControl));
			Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnUniformly");
			Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnEqual");
			Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool3 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnNatural");
			Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool4 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnLogarithmic");
			this.rangeGridControl1 = new SymeLor.GeoMarketing.Gui.RangeGridControl();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
			this._GridPresentationControl_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._GridPresentationControl_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._GridPresentationControl_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._GridPresentationControl_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this.scHeight = new SymeLor.GeoMarketing.RegioControls.SliderControl();
			this.label1 = new System.Windows.Forms.Label();
			this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
			this.cbColorCombinations = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
			this.locationMatchDisplayControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.LocationMatchDisplayControl();
			this.cmbDummy = new System.Windows.Forms.ComboBox();
			this.histogramControl = new CommonControls.v19.HistogramControl();
			((System.ComponentModel.ISupportInitialize)this.ultraToolbarsManager1).BeginInit();
			this.SuspendLayout();
			resources.ApplyResources(this.rangeGridControl1, "rangeGridControl1");
			this.rangeGridControl1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.rangeGridControl1.DecimalPlaces = -1;
			this.rangeGridControl1.LayerMode = "RgBrush";
			this.rangeGridControl1.Name = "rangeGridControl1";
			this.rangeGridControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.Custom1;
			this.rangeGridControl1.Ranges = new SymeLor.GeoMarketing.Api.Range[0];
			this.rangeGridControl1.RangeStats = new int[0];
			this.rangeGridControl1.ShowContextMenu = false;
			this.rangeGridControl1.UnitString = "";
			this.rangeGridControl1.RangeChanged += rangeGridControl1_RangeChanged;
			this.rangeGridControl1.PropertyChanged += rangeGridControl1_PropertyChanged;
			this.rangeGridControl1.RangesLoaded += rangeGridControl1_RangesLoaded;
			this.rangeGridControl1.ToggleColorRampDirection += rangeGridControl1_ToggleColorRampDirection;
			this.ultraToolbarsManager1.AlwaysShowMenusExpanded = Infragistics.Win.DefaultableBoolean.True;
			this.ultraToolbarsManager1.DesignerFlags = 1;
			this.ultraToolbarsManager1.DockWithinContainer = this;
			this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
			this.ultraToolbarsManager1.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.Office2003;
			resources.ApplyResources(buttonTool1.SharedPropsInternal, "buttonTool1.SharedPropsInternal");
			buttonTool1.ForceApplyResources = "SharedPropsInternal";
			resources.ApplyResources(buttonTool2.SharedPropsInternal, "buttonTool2.SharedPropsInternal");
			buttonTool2.ForceApplyResources = "SharedPropsInternal";
			resources.ApplyResources(buttonTool3.SharedPropsInternal, "buttonTool3.SharedPropsInternal");
			buttonTool3.ForceApplyResources = "SharedPropsInternal";
			resources.ApplyResources(buttonTool4.SharedPropsInternal, "buttonTool4.SharedPropsInternal");
			buttonTool4.ForceApplyResources = "SharedPropsInternal";
			this.ultraToolbarsManager1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[4]
			{
				buttonTool1,
				buttonTool2,
				buttonTool3,
				buttonTool4
			});
			this._GridPresentationControl_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._GridPresentationControl_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(158, 190, 245);
			this._GridPresentationControl_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
			this._GridPresentationControl_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
			resources.ApplyResources(this._GridPresentationControl_Toolbars_Dock_Area_Top, "_GridPresentationControl_Toolbars_Dock_Area_Top");
			this._GridPresentationControl_Toolbars_Dock_Area_Top.Name = "_GridPresentationControl_Toolbars_Dock_Area_Top";
			this._GridPresentationControl_Toolbars_Dock_Area_Top.ToolbarsManager = this.ultraToolbarsManager1;
			this._GridPresentationControl_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._GridPresentationControl_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(158, 190, 245);
			this._GridPresentationControl_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
			this._GridPresentationControl_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
			resources.ApplyResources(this._GridPresentationControl_Toolbars_Dock_Area_Bottom, "_GridPresentationControl_Toolbars_Dock_Area_Bottom");
			this._GridPresentationControl_Toolbars_Dock_Area_Bottom.Name = "_GridPresentationControl_Toolbars_Dock_Area_Bottom";
			this._GridPresentationControl_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1;
			this._GridPresentationControl_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._GridPresentationControl_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(158, 190, 245);
			this._GridPresentationControl_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
			this._GridPresentationControl_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
			resources.ApplyResources(this._GridPresentationControl_Toolbars_Dock_Area_Left, "_GridPresentationControl_Toolbars_Dock_Area_Left");
			this._GridPresentationControl_Toolbars_Dock_Area_Left.Name = "_GridPresentationControl_Toolbars_Dock_Area_Left";
			this._GridPresentationControl_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1;
			this._GridPresentationControl_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._GridPresentationControl_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(158, 190, 245);
			this._GridPresentationControl_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
			this._GridPresentationControl_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
			resources.ApplyResources(this._GridPresentationControl_Toolbars_Dock_Area_Right, "_GridPresentationControl_Toolbars_Dock_Area_Right");
			this._GridPresentationControl_Toolbars_Dock_Area_Right.Name = "_GridPresentationControl_Toolbars_Dock_Area_Right";
			this._GridPresentationControl_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1;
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
			this.scHeight.ValueChanged += scHeight_ValueChanged;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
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
			resources.ApplyResources(this.locationMatchDisplayControl1, "locationMatchDisplayControl1");
			this.locationMatchDisplayControl1.BackColor = System.Drawing.Color.Transparent;
			this.locationMatchDisplayControl1.Name = "locationMatchDisplayControl1";
			resources.ApplyResources(this.cmbDummy, "cmbDummy");
			this.cmbDummy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbDummy.FormattingEnabled = true;
			this.cmbDummy.Name = "cmbDummy";
			resources.ApplyResources(this.histogramControl, "histogramControl1");
			this.histogramControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.histogramControl.Name = "histogramControl1";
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
			this.Name = "RubiniDistControl";
			resources.ApplyResources(this, "$this");
			((System.ComponentModel.ISupportInitialize)this.ultraToolbarsManager1).EndInit();
			this.ResumeLayout(false);
		}

		public bool HasAnyTextboxFocus()
		{
			// An open cell editor in the grid counts as a focused textbox.
			return this.rangeGridControl1.IsInEditMode;
		}

		private void initMatching()
		{
			// Locations are optional here, so the display accepts a description with no location
			// layer.
			this.locationMatchDisplayControl1.Init(this._presentationDescription.LocationLayerKey, this._presentationDescription.LocationGroupColumnKey, this._mapLayer, this._presentationDescription.GroupColumnKey, locationsRequired: false);
		}

		/// <summary>
		/// Builds the grid ranges from one of three sources. These are the description's stored
		/// ranges, a description saved earlier through saveRanges for the same four keys, or new
		/// default-styled ranges with bounds from CreateRanges. It then sets counts, colors and
		/// legend texts. Every path ends with the grid and the description showing the same ranges
		/// in the current length unit.
		/// </summary>
		private bool initRanges()
		{
			int[] counts = null;
			if (this._presentationDescription.Ranges.Length == 0)
			{
				// New ranges always start in Custom bounds mode, both in the grid and in the
				// description.
				this.rangeGridControl1.RangeBoundsMode = RangeBoundsMode.Custom;
				this._presentationDescription.RangeBoundsMode = RangeBoundsMode.Custom;
				RubiniDistancesPresentationDescription loadedPresentation = DialogManager.Instance.GetRubiniDistancesPresentationDescription(this._mapLayer.Layer.Key, this._presentationDescription.LocationLayerKey, this._presentationDescription.LocationGroupColumnKey, this._presentationDescription.GroupColumnKey);
				// An empty location layer key in the returned description means nothing was saved
				// for these keys.
				if (loadedPresentation.LocationLayerKey != "")
				{
					this._presentationDescription = loadedPresentation;
					if (this._geoLengthUnit != this._presentationDescription.LengthUnits)
					{
						this._presentationDescription.Ranges = ApiTools.ConvertDistanceUnits(this._presentationDescription.Ranges, this._presentationDescription.LengthUnits, this._geoLengthUnit);
						this._presentationDescription.LengthUnits = this._geoLengthUnit;
					}
					this.rangeGridControl1.RangeBoundsMode = this._presentationDescription.RangeBoundsMode;
					// On this path the grid gets the saved description's array itself, not clones.
					this.rangeGridControl1.Ranges = this._presentationDescription.Ranges;
					counts = this.countObjectsInRanges();
				}
				else
				{
					// The class count defaults to a value derived from the layer's object count. A
					// matched-location count from 1 to 8 replaces it. For example, 5 matched
					// values give 5 classes, while 0 or 12 leave the default.
					int match = this.getMatchedLocationCount();
					int no = GuiTools.GetPresentationClassCount(this._mapLayer.Layer.ObjectCount);
					if (match > 0 && match < 9)
					{
						no = match;
					}
					this.rangeGridControl1.Ranges = new Range[no];
					// One ramp color per class is applied to brush, symbol and pen alike, with a
					// 0.6 pen size and a symbol size of 3.
					Color[] colors = ColorCombinationPalette.GetDefaultColorRampColors(this.rangeGridControl1.Ranges.Length, ColorRampType.CalcHls);
					for (int i = 0; i < no; i++)
					{
						RgBrush brush = new RgBrush();
						brush.Type = RegioBrushType.Solid;
						brush.ForeColor = colors[i];
						RgSymbol symbol = new RgSymbol();
						symbol.UsesOriginalColor = false;
						symbol.Color = colors[i];
						symbol.Size = 3f;
						RgPen pen = new RgPen();
						pen.Size = 0.6f;
						pen.Color = colors[i];
						this.rangeGridControl1.Ranges[i] = new Range();
						this.rangeGridControl1.Ranges[i].Brush = brush;
						this.rangeGridControl1.Ranges[i].Pen = pen;
						this.rangeGridControl1.Ranges[i].Symbol = symbol;
					}
					// Bounds and per-range counts both come from this single result, so no
					// separate recount is needed on this path.
					CreateRangesResult res = this._mapLayer.Presentations.RubiniDistances.CreateRanges(this._presentationDescription.LocationLayerKey, this._presentationDescription.GroupColumnKey, this._presentationDescription.LocationGroupColumnKey, this._geoLengthUnit, this._distMode, this.rangeGridControl1.RangeBoundsMode, this.rangeGridControl1.Ranges.Length);
					for (int j = 0; j < this.rangeGridControl1.Ranges.Length; j++)
					{
						this.rangeGridControl1.Ranges[j].LowValue = res.LowValues[j];
						this.rangeGridControl1.Ranges[j].HighValue = res.HighValues[j];
					}
					counts = res.Counts;
					this._presentationDescription.RangeBoundsMode = this.rangeGridControl1.RangeBoundsMode;
					this._presentationDescription.Ranges = this.rangeGridControl1.Ranges;
					this._presentationDescription.LengthUnits = this._geoLengthUnit;
				}
			}
			else
			{
				// Stored ranges in another unit are converted, and the description is relabelled
				// with the current unit so that the conversion happens only once.
				if (this._geoLengthUnit != this._presentationDescription.LengthUnits)
				{
					this._presentationDescription.Ranges = ApiTools.ConvertDistanceUnits(this._presentationDescription.Ranges, this._presentationDescription.LengthUnits, this._geoLengthUnit);
					this._presentationDescription.LengthUnits = this._geoLengthUnit;
				}
				this.rangeGridControl1.Ranges = new Range[this._presentationDescription.Ranges.Length];
				for (int k = 0; k < this.rangeGridControl1.Ranges.Length; k++)
				{
					this.rangeGridControl1.Ranges[k] = (Range)this._presentationDescription.Ranges[k].Clone();
				}
				this.rangeGridControl1.RangeBoundsMode = this._presentationDescription.RangeBoundsMode;
				counts = this.countObjectsInRanges();
			}
			// Bounds are shown with one decimal place, replacing the designer's -1.
			this.rangeGridControl1.DecimalPlaces = 1;
			this.rangeGridControl1.RangeStats = counts;
			this.rangeGridControl1.InitRanges();
			this.cbColorCombinations.DisplayColorCount = this.rangeGridControl1.Ranges.Length;
			// The color combo is set to show the ranges' current brushes rather than imposing its
			// own colors.
			this.cbColorCombinations.SelectedObject = this.rangeGridControl1.GetBrushes();
			// Legend texts are left as they are unless their count no longer matches the range
			// count.
			this.descriptionChanged(setDefaultLegendText: false);
			return true;
		}

		/// <summary>
		/// Repairs the description's keys in place. A location layer no longer on the map is
		/// replaced by the last regular layer, counting from the end of the map's layer list, that
		/// is not the work layer; if no such layer exists, the location key is cleared. A missing
		/// group column on either layer becomes that layer's first column. The method returns false
		/// when that fallback is needed but the layer has no columns. An empty location key skips
		/// the location checks entirely.
		/// </summary>
		private bool validateDescription(ref RubiniDistancesPresentationDescription description)
		{
			if (description.LocationLayerKey != "")
			{
				Layer loc = null;
				if (!this._mapLayer.Map.MapLayers.LayerExists(description.LocationLayerKey))
				{
					for (int i = this._mapLayer.Map.MapLayers.Count - 1; i >= 0; i--)
					{
						if (this._mapLayer.Map.MapLayers[i].Layer.Type == LayerType.RegularLayer && this._mapLayer.Map.MapLayers[i].Layer.Key != this._mapLayer.Layer.Key)
						{
							description.LocationLayerKey = this._mapLayer.Map.MapLayers[i].Layer.Key;
							loc = this._mapLayer.Map.MapLayers[i].Layer;
							break;
						}
					}
				}
				else
				{
					// A location layer that is on the map is fetched from the project's resources
					// by key.
					loc = (Layer)this._mapLayer.Map.Project.GetResource(description.LocationLayerKey);
				}
				if (loc != null)
				{
					// The key string "-2147483648" is treated the same way as a column that does
					// not exist.
					if (description.LocationGroupColumnKey == "-2147483648" || !loc.Columns.Exist(description.LocationGroupColumnKey))
					{
						if (loc.Columns.Count == 0)
						{
							return false;
						}
						description.LocationGroupColumnKey = loc.Columns[0].Key;
					}
				}
				else
				{
					description.LocationLayerKey = "";
				}
			}
			if (description.GroupColumnKey == "-2147483648" || !this._mapLayer.Layer.Columns.Exist(description.GroupColumnKey))
			{
				if (this._mapLayer.Layer.Columns.Count == 0)
				{
					return false;
				}
				description.GroupColumnKey = this._mapLayer.Layer.Columns[0].Key;
			}
			return true;
		}

		/// <summary>
		/// Counts the distinct work-layer group values whose string form also appears among the
		/// location layer's group values. For example, locations {A, B, C} and work values {A, C,
		/// D} give 2. Without a location layer it returns the number of distinct work values when
		/// that is 1 to 8, and 5 otherwise. Both value lists are capped at LimitOfCategories, and
		/// the truncation flags are not checked.
		/// </summary>
		private int getMatchedLocationCount()
		{
			Layer locationLayer = this._mapLayer.Layer.Project.Layers[this._presentationDescription.LocationLayerKey];
			if (locationLayer == null)
			{
				bool isDataTruncated = false;
				object[] values2 = this._mapLayer.GetCharacteristicValues(this._presentationDescription.GroupColumnKey, GuiManager.RegioApplication.Settings.LimitOfCategories, returnEmptyClass: false, out isDataTruncated);
				if (values2.Length != 0 && values2.Length < 9)
				{
					return values2.Length;
				}
				return 5;
			}
			bool isDataTruncated2 = false;
			object[] values = locationLayer.GetCharacteristicValues(this._presentationDescription.LocationGroupColumnKey, GuiManager.RegioApplication.Settings.LimitOfCategories, returnEmptyClass: false, out isDataTruncated2);
			List<string> set = new List<string>();
			for (int i = 0; i < values.Length; i++)
			{
				set.Add(values[i].ToString());
			}
			object[] valuesWorkLayer = this._mapLayer.GetCharacteristicValues(this._presentationDescription.GroupColumnKey, GuiManager.RegioApplication.Settings.LimitOfCategories, returnEmptyClass: false, out isDataTruncated2);
			int count = 0;
			for (int j = 0; j < valuesWorkLayer.Length; j++)
			{
				if (set.Contains(valuesWorkLayer[j].ToString()))
				{
					count++;
				}
			}
			return count;
		}

		private void initGui()
		{
			this._toolbar.SetClasses(this.rangeGridControl1.Ranges.Length);
			this._toolbar.SetRangeBoundsMode(this.rangeGridControl1.RangeBoundsMode);
			// Height3D is truncated to an int for the slider, whose range is 0 to 100.
			this.scHeight.Value = (int)this._presentationDescription.Height3D;
			this._toolbar.InitShowHideLayerObjects(this._presentationDescription.DrawObjectOutlines);
		}

		/// <summary>
		/// Starts at the mouse position and moves it left or up when control c would run past the
		/// screen edge. For example, with a screen right edge of 1920, a width of 300 and a mouse X
		/// of 1700, 2000 is greater than 1920, so X becomes 1920 - 350 = 1570.
		/// </summary>
		private Point getLocation(Control c)
		{
			Point location = MousePosition;
			if (location.X + c.Width > Screen.FromControl(this).Bounds.Right)
			{
				location.X = Screen.FromControl(this).Bounds.Right - (c.Width + 50);
			}
			if (location.Y + c.Height > Screen.FromControl(this).Bounds.Bottom)
			{
				location.Y = Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);
			}
			return location;
		}

		/// <summary>
		/// Recomputes the bounds for rangeCount classes from the current keys, unit, distribution
		/// mode and bounds mode. It keeps the styles by cloning the grid's ranges by index, and
		/// each extra class reuses the style of the last existing range. For example, going from 3
		/// to 5 classes gives classes 3 and 4 the style of class 2. The caller has to raise
		/// descriptionChanged itself.
		/// </summary>
		private void createRanges(int rangeCount)
		{
			this._initializing = true;
			Form myForm = GuiTools.StartWait(this);
			CreateRangesResult res;
			try
			{
				res = this._mapLayer.Presentations.RubiniDistances.CreateRanges(this._presentationDescription.LocationLayerKey, this._presentationDescription.GroupColumnKey, this._presentationDescription.LocationGroupColumnKey, this._geoLengthUnit, this._distMode, this.rangeGridControl1.RangeBoundsMode, rangeCount);
			}
			catch
			{
				// The flag is reset before the exception is rethrown; the wait form is closed in
				// finally either way.
				this._initializing = false;
				throw;
			}
			finally
			{
				GuiTools.EndWait(myForm);
			}
			Range[] ranges = new Range[rangeCount];
			// The loop runs over the number of bounds returned, so the array is completely filled
			// only when CreateRanges returns rangeCount bounds.
			for (int i = 0; i < res.LowValues.Length; i++)
			{
				if (this.rangeGridControl1.Ranges.Length > i)
				{
					ranges[i] = (Range)this.rangeGridControl1.Ranges[i].Clone();
				}
				else
				{
					ranges[i] = (Range)this.rangeGridControl1.Ranges[this.rangeGridControl1.Ranges.Length - 1].Clone();
				}
				ranges[i].LowValue = res.LowValues[i];
				ranges[i].HighValue = res.HighValues[i];
			}
			this._presentationDescription.Ranges = ranges;
			this.rangeGridControl1.Ranges = ranges;
			this.rangeGridControl1.RangeStats = res.Counts;
			this.rangeGridControl1.InitRanges();
			this._toolbar.SetClasses(rangeCount);
			this._initializing = false;
		}

		internal void saveRanges()
		{
			// A description without ranges is not saved. What is saved here is what initRanges
			// looks up for these four keys when a description has no ranges.
			if (this._presentationDescription.Ranges.Length != 0)
			{
				DialogManager.Instance.AddRubiniDistancesPresentationDescription(this._mapLayer.Layer.Key, this._presentationDescription.LocationLayerKey, this._presentationDescription.LocationGroupColumnKey, this._presentationDescription.GroupColumnKey, this._presentationDescription);
			}
		}

		/// <summary>
		/// Adds or removes classes next to the grid's current row, clamped to the new last index,
		/// and keeps all other ranges and their legend strings. It does not write the ranges to the
		/// description; handle_toolbar_ClassCountChanged does that afterwards. It relies on
		/// LegendRangeStrings having one entry per range, which descriptionChanged restores after
		/// every change.
		/// </summary>
		private void changeRangeCount(int newRangeCount)
		{
			if (!this._initializing)
			{
				int diff = newRangeCount - this.rangeGridControl1.Ranges.Length;
				Range[] ranges = new Range[newRangeCount];
				string[] legendStrings = new string[newRangeCount];
				int pos = this.rangeGridControl1.CurrentRow;
				if (pos > newRangeCount - 1)
				{
					pos = newRangeCount - 1;
				}
				if (diff > 0)
				{
					int j;
					for (j = 0; j <= pos; j++)
					{
						ranges[j] = this.rangeGridControl1.Ranges[j];
						legendStrings[j] = this._presentationDescription.LegendRangeStrings[j];
					}
					// When adding classes, the gap between the high value of pos and the high
					// value of the next range is split into diff+1 equal steps. For example, with
					// highs 10, 20 and 30, pos 0 and 5 classes, d = 10/3, giving new ranges
					// 10–13.33 and 13.33–16.67, and the old second range then starts at 16.67. If
					// pos is the last range, d is 0 and the new ranges have zero width at its high
					// value.
					decimal d = (pos != this.rangeGridControl1.Ranges.Length - 1) ? ((this.rangeGridControl1.Ranges[pos + 1].HighValue - this.rangeGridControl1.Ranges[pos].HighValue) / (decimal)(diff + 1)) : 0m;
					while (j <= pos + diff)
					{
						// New ranges copy the brush, symbol and pen of range pos and start with
						// empty legend strings.
						Range r = new Range(this.rangeGridControl1.Ranges[pos].HighValue + (decimal)(j - 1 - pos) * d, this.rangeGridControl1.Ranges[pos].HighValue + (decimal)(j - pos) * d);
						r.Brush = new RgBrush(this.rangeGridControl1.Ranges[pos].Brush);
						r.Symbol = (RgSymbol)this.rangeGridControl1.Ranges[pos].Symbol.Clone();
						r.Pen = new RgPen(this.rangeGridControl1.Ranges[pos].Pen);
						ranges[j] = r;
						legendStrings[j] = "";
						j++;
					}
					if (j < newRangeCount)
					{
						// The first old range after the inserted ones keeps its high value but
						// starts where the last inserted range ends.
						Range r2 = this.rangeGridControl1.Ranges[j - diff];
						r2.LowValue = this.rangeGridControl1.Ranges[pos].HighValue + (decimal)(j - 1 - pos) * d;
						ranges[j] = r2;
						legendStrings[j] = this._presentationDescription.LegendRangeStrings[j - diff];
						j++;
					}
					while (j < newRangeCount)
					{
						ranges[j] = this.rangeGridControl1.Ranges[j - diff];
						legendStrings[j] = this._presentationDescription.LegendRangeStrings[j - diff];
						j++;
					}
				}
				else if (diff < 0)
				{
					// When removing classes, -diff ranges are dropped starting at pos. The next
					// kept range is stretched down to the previous kept high value, or to the
					// original first low value if it becomes the first range. For example, with 5
					// ranges, pos 1 and 3 classes, old ranges 1 and 2 are dropped and old range 3
					// starts at old range 0's high value.
					decimal lowValue = this.rangeGridControl1.Ranges[0].LowValue;
					int j = 0;
					while (j < pos)
					{
						ranges[j] = this.rangeGridControl1.Ranges[j];
						legendStrings[j] = this._presentationDescription.LegendRangeStrings[j];
						j++;
					}
					j -= diff;
					if (j < this.rangeGridControl1.Ranges.Length)
					{
						if (j + diff == 0)
						{
							ranges[j + diff] = this.rangeGridControl1.Ranges[j];
							ranges[j + diff].LowValue = lowValue;
						}
						else
						{
							ranges[j + diff] = this.rangeGridControl1.Ranges[j];
							ranges[j + diff].LowValue = this.rangeGridControl1.Ranges[j + diff - 1].HighValue;
						}
						legendStrings[j + diff] = this._presentationDescription.LegendRangeStrings[j];
						j++;
						while (j < this.rangeGridControl1.Ranges.Length)
						{
							ranges[j + diff] = this.rangeGridControl1.Ranges[j];
							legendStrings[j + diff] = this._presentationDescription.LegendRangeStrings[j];
							j++;
						}
					}
				}
				// The selected color combination is applied to the resized array, so the new
				// classes get colors from the combo rather than copies.
				this._initializing = true;
				this.cbColorCombinations.DisplayColorCount = ranges.Length;
				this.setSelectedColorCombinationToRanges(ranges);
				this.rangeGridControl1.Ranges = ranges;
				this.rangeGridControl1.RangeStats = this.countObjectsInRanges();
				this.rangeGridControl1.InitRanges();
				this._presentationDescription.LegendRangeStrings = legendStrings;
				this.sizingManager_SetAttributes();
				this._initializing = false;
			}
		}

		/// <summary>
		/// Recomputes only the per-range counts; the bounds are unchanged. It returns false if
		/// counting throws, and the flag is reset in finally either way.
		/// </summary>
		public bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
		{
			try
			{
				this._initializing = true;
				this.rangeGridControl1.RangeStats = this.countObjectsInRanges();
				this.rangeGridControl1.InitRanges();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
			finally
			{
				this._initializing = false;
			}
		}

		public bool UpdateAfterLayerObjectCountChanged(Layer layer)
		{
			// Changes to any other layer, or calls before Init, need no update and report success.
			if (layer == null || this._mapLayer == null || !this._mapLayer.Layer.Equals(layer))
			{
				return true;
			}
			return this.updateRangeObjectCounts();
		}

		/// <summary>
		/// Callback for ranges changed in the histogram. The array is taken as it is, without
		/// cloning, for both the description and the grid. Colors, class count, counts, sizing and
		/// default legend texts then follow it.
		/// </summary>
		public void ExternalRangesChange(Range[] changedRanges)
		{
			this._presentationDescription.Ranges = changedRanges;
			this.cbColorCombinations.DisplayColorCount = changedRanges.Length;
			this.setSelectedColorCombinationToRanges(changedRanges);
			this._toolbar.SetClasses(changedRanges.Length);
			this.rangeGridControl1.Ranges = changedRanges;
			this.rangeGridControl1.RangeStats = this.countObjectsInRanges();
			this.rangeGridControl1.InitRanges();
			this.sizingManager_SetAttributes();
			this.descriptionChanged(setDefaultLegendText: true);
		}

		private void updateControlPositions()
		{
			// Anchors are cleared while the height changes and then set again, so WinForms records
			// the new bottom distance and later resizes keep the 4-pixel gap. The grid ends above
			// the histogram when it is visible, and otherwise above the color combo.
			this.rangeGridControl1.Anchor = AnchorStyles.None;
			if (PresentationsControl_v13.HistogramVisible)
			{
				this.rangeGridControl1.Size = new Size(this.rangeGridControl1.Width, this.histogramControl.Top - this.rangeGridControl1.Top - 4);
			}
			else
			{
				this.rangeGridControl1.Size = new Size(this.rangeGridControl1.Width, this.cbColorCombinations.Top - this.rangeGridControl1.Top - 4);
			}
			this.rangeGridControl1.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
		}

		private void rangeGridControl1_RangeChanged(object sender, EventArgs e)
		{
			// Runs after a bound is edited in the grid. It recounts objects, writes the grid array
			// to the description and regenerates the default legend texts for the new bounds.
			try
			{
				if (!this._initializing)
				{
					this.rangeGridControl1.RangeStats = this.countObjectsInRanges();
					this.rangeGridControl1.InitRanges();
					this._presentationDescription.Ranges = this.rangeGridControl1.Ranges;
					this.descriptionChanged(setDefaultLegendText: true);
				}
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		/// <summary>
		/// Ends every edit. Legend texts are regenerated when asked for, or when their count no
		/// longer matches the ranges; for example, 5 ranges with 4 texts forces new defaults. The
		/// histogram is updated, the dirty checker is told, and listeners get the change event.
		/// </summary>
		private void descriptionChanged(bool setDefaultLegendText)
		{
			if (setDefaultLegendText)
			{
				this._presentationDescription = this._mapLayer.Presentations.RubiniDistances.GetDefaultLegendTexts(this._presentationDescription);
			}
			if (this._presentationDescription.LegendRangeStrings.Length != this._presentationDescription.Ranges.Length)
			{
				this._presentationDescription = this._mapLayer.Presentations.RubiniDistances.GetDefaultLegendTexts(this._presentationDescription);
			}
			if (this._histogramInitialized)
			{
				this.histogramControl.DescriptionChanged(this._presentationDescription);
			}
			DirtyChecker.DataChanged(this._mapLayer, this._presentationDescription);
			if (this.RubiniDistancesPresentationDescriptionChanged != null)
				this.RubiniDistancesPresentationDescriptionChanged(-1);
		}

		private void colorCombinationChanged()
		{
			// Each range's brush comes from the combo, and the symbol and pen colors follow that
			// brush.
			this.setSelectedColorCombinationToRanges(this.rangeGridControl1.Ranges);
			this.rangeGridControl1.InitRanges();
			this.rangeGridControl1.Refresh();
			this._presentationDescription.Ranges = this.rangeGridControl1.Ranges;
			this.sizingManager_SetAttributes();
			this.descriptionChanged(setDefaultLegendText: false);
		}

		private void sizingManager_SetAttributes()
		{
			this._sizingManager.SetAttributes(this.rangeGridControl1.GetPens());
		}

		private void sizingManager_AttributesChanged(bool sizeChanged)
		{
			this._sizingManager.AttributesChanged(this.rangeGridControl1.GetPens(), sizeChanged);
		}

		/// <summary>
		/// The sizing manager writes sizes straight into the grid's own array, which
		/// sizingManager_AfterSetSizes then hands to the description.
		/// </summary>
		private Range[] sizingManager_BeforeSetSizesToRanges()
		{
			return this.rangeGridControl1.Ranges;
		}

		private void sizingManager_AfterSetSizes()
		{
			this.rangeGridControl1.InitRanges();
			this._presentationDescription.Ranges = this.rangeGridControl1.Ranges;
			DirtyChecker.DataChanged(this._mapLayer, this._presentationDescription);
		}

		private void sizingManager_AfterSizingModeChanged()
		{
			// Changes of sizing mode reach the dirty checker as sizing info, not as a description
			// change.
			DirtyChecker.SizingInfoChanged(this._sizingManager.SizingInfo);
		}

		private void scHeight_ValueChanged(int Value)
		{
			try
			{
				// Ignored while initializing, so initGui can set the slider from the description
				// without that counting as an edit.
				if (!this._initializing)
				{
					this._presentationDescription.Height3D = Value;
					this.descriptionChanged(setDefaultLegendText: false);
				}
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		/// <summary>
		/// The grid reads the ranges from the chosen file and returns the stream positioned after
		/// them. The legend settings follow as nine values, read in the same order
		/// handle_toolbar_SaveRangesClicked writes them. If reading fails, the remaining values are
		/// skipped; values read before the failure keep their new content and the others keep their
		/// old content.
		/// </summary>
		private void handle_toolbar_LoadRangesClicked(object sender, EventArgs e)
		{
			try
			{
				FileStream stream = this.rangeGridControl1.LoadRangesFromFile();
				if (stream != null)
				{
					try
					{
						try
						{
							System.Runtime.Serialization.Formatters.Binary.BinaryFormatter f = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
							// Deserialization uses the legend settings binder defined in
							// StarDistControl.
							f.Binder = new StarDistControl.LegendSettingsBinder();
							this._presentationDescription.LegendColumns = (int)f.Deserialize(stream);
							this._presentationDescription.LegendRangeStrings = (string[])f.Deserialize(stream);
							this._presentationDescription.LegendRangeStringsFont = (RgFont)f.Deserialize(stream);
							this._presentationDescription.LegendSubtitle = (string)f.Deserialize(stream);
							this._presentationDescription.LegendSubtitleFont = (RgFont)f.Deserialize(stream);
							this._presentationDescription.LegendTitle = (string)f.Deserialize(stream);
							this._presentationDescription.LegendTitleFont = (RgFont)f.Deserialize(stream);
							this._presentationDescription.UseDefaultLegendText = (bool)f.Deserialize(stream);
							this._presentationDescription.ShowLegendObjectCounts = (bool)f.Deserialize(stream);
						}
						catch
						{
						}
					}
					finally
					{
						try
						{
							stream.Close();
						}
						catch
						{
						}
					}
				}
				// This also runs when no stream was returned. If UseDefaultLegendText is true, the
				// loaded legend strings are replaced by the defaults.
				this.descriptionChanged(setDefaultLegendText: this._presentationDescription.UseDefaultLegendText);
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		private void handle_toolbar_SaveRangesClicked(object sender, EventArgs e)
		{
			try
			{
				// The grid writes the ranges first, and the legend settings are appended to the
				// same stream. Errors while closing the stream are ignored, and other errors go to
				// the unexpected-exception handler.
				FileStream stream = this.rangeGridControl1.SaveRangesToFile();
				if (stream != null)
				{
					try
					{
						System.Runtime.Serialization.Formatters.Binary.BinaryFormatter f = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
						f.Serialize(stream, this._presentationDescription.LegendColumns);
						f.Serialize(stream, this._presentationDescription.LegendRangeStrings);
						f.Serialize(stream, this._presentationDescription.LegendRangeStringsFont);
						f.Serialize(stream, this._presentationDescription.LegendSubtitle);
						f.Serialize(stream, this._presentationDescription.LegendSubtitleFont);
						f.Serialize(stream, this._presentationDescription.LegendTitle);
						f.Serialize(stream, this._presentationDescription.LegendTitleFont);
						f.Serialize(stream, this._presentationDescription.UseDefaultLegendText);
						f.Serialize(stream, this._presentationDescription.ShowLegendObjectCounts);
					}
					finally
					{
						try
						{
							stream.Close();
						}
						catch
						{
						}
					}
				}
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		private void handle_toolbar_ClassCountChanged(int pos)
		{
			try
			{
				// The toolbar passes the new class count as pos.
				this.changeRangeCount(pos);
				this._presentationDescription.Ranges = this.rangeGridControl1.Ranges;
				this.descriptionChanged(setDefaultLegendText: true);
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		private void handle_toolbar_RangeBoundsModeChanged(RangeBoundsMode rbm)
		{
			try
			{
				// Only the bounds mode changes; the bound values stay and the objects are
				// recounted under the new mode.
				this.rangeGridControl1.RangeBoundsMode = rbm;
				this.rangeGridControl1.RangeStats = this.countObjectsInRanges();
				this.rangeGridControl1.InitRanges();
				this._presentationDescription.RangeBoundsMode = this.rangeGridControl1.RangeBoundsMode;
				this.descriptionChanged(setDefaultLegendText: true);
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		private void handle_toolbar_EqualAttributesClicked(object sender, EventArgs e)
		{
			try
			{
				// Every range gets a clone of the first range's pen but keeps its own pen size.
				// The color combination is then applied again, so pen colors still differ per
				// range.
				if (this.rangeGridControl1.Ranges.Length != 0)
				{
					this._initializing = true;
					for (int i = 0; i < this.rangeGridControl1.Ranges.Length; i++)
					{
						float temp = this.rangeGridControl1.Ranges[i].Pen.Size;
						this.rangeGridControl1.Ranges[i].Pen = (RgPen)this.rangeGridControl1.Ranges[0].Pen.Clone();
						this.rangeGridControl1.Ranges[i].Pen.Size = temp;
					}
					this.setSelectedColorCombinationToRanges(this.rangeGridControl1.Ranges);
					this.rangeGridControl1.InitRanges();
					this._initializing = false;
					this._presentationDescription.Ranges = this.rangeGridControl1.Ranges;
					this.descriptionChanged(setDefaultLegendText: false);
				}
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
			finally
			{
				this._initializing = false;
			}
		}

		private void handle_toolbar_ShowHideLayerObjectsClicked(object sender, EventArgs e)
		{
			// The description follows the toolbar's current outline toggle state.
			this._presentationDescription.DrawObjectOutlines = this._toolbar.ShowLayerObjects;
			this.descriptionChanged(setDefaultLegendText: false);
		}

		private void handle_toolbar_DistributionChanged(RangeCalcMode rcm)
		{
			try
			{
				// The bounds are recomputed with the same class count, and range styles are kept.
				this._distMode = rcm;
				this.createRanges(this.rangeGridControl1.Ranges.Length);
				this.descriptionChanged(setDefaultLegendText: true);
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		private void handle_toolbar_ShowDataDistributionClicked(object sender, EventArgs e)
		{
			// The histogram visibility setting lives in PresentationsControl_v13, and the
			// constructor and Init read it from there as well.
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
			this.updateControlPositions();
		}

		private void handle_matchLocationDisplayControl1_MatchingChanged(object sender, EventArgs e)
		{
			// Takes the three keys from the matching display and rebuilds the bounds for them with
			// the current class count.
			this._presentationDescription.LocationLayerKey = this.locationMatchDisplayControl1.LocationsKey;
			this._presentationDescription.LocationGroupColumnKey = this.locationMatchDisplayControl1.LocationsMatchColumnKey;
			this._presentationDescription.GroupColumnKey = this.locationMatchDisplayControl1.WorkLayerMatchColumnKey;
			this.createRanges(this.rangeGridControl1.Ranges.Length);
			this.descriptionChanged(setDefaultLegendText: true);
		}

		private void rangeGridControl1_RangesLoaded(RangeBoundsMode rbm, Range[] ranges)
		{
			try
			{
				// Runs after the grid has loaded ranges from a file. The loaded bounds mode, class
				// count and ranges are adopted, and sizing is told that sizes changed. The color
				// combo then shows the loaded brushes instead of applying its own.
				this._initializing = true;
				this._presentationDescription.RangeBoundsMode = rbm;
				this.rangeGridControl1.RangeBoundsMode = rbm;
				this._toolbar.SetClasses(ranges.Length);
				this.rangeGridControl1.Ranges = ranges;
				this.rangeGridControl1.RangeStats = this.countObjectsInRanges();
				this.rangeGridControl1.InitRanges();
				this.sizingManager_AttributesChanged(sizeChanged: true);
				this._initializing = false;
				this._presentationDescription.Ranges = this.rangeGridControl1.Ranges;
				this.cbColorCombinations.DisplayColorCount = ranges.Length;
				this.cbColorCombinations.SelectedObject = this.rangeGridControl1.GetBrushes();
				this.descriptionChanged(setDefaultLegendText: true);
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
			finally
			{
				this._initializing = false;
			}
		}

		private void rangeGridControl1_PropertyChanged(object sender, EventArgs e)
		{
			try
			{
				if (!this._initializing)
				{
					// Asks the grid whether the edit changed a size and passes the answer to the
					// sizing manager.
					bool changedSize = this.rangeGridControl1.GetSizeChangedFlag(true);
					this._presentationDescription.Ranges = this.rangeGridControl1.Ranges;
					this.cbColorCombinations.SelectedObject = this.rangeGridControl1.GetBrushes();
					this.sizingManager_AttributesChanged(changedSize);
					this.descriptionChanged(setDefaultLegendText: false);
				}
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		private int[] countObjectsInRanges()
		{
			// Counts with the description's keys, the current unit and the grid's ranges and
			// bounds mode.
			return this.countObjectsInRanges(this._presentationDescription.LocationLayerKey, this._presentationDescription.GroupColumnKey, this._presentationDescription.LocationGroupColumnKey, this._geoLengthUnit, this.rangeGridControl1.Ranges, this.rangeGridControl1.RangeBoundsMode);
		}

		private int[] countObjectsInRanges(string locationLayerKey, string groupColumnKey, string locationGroupColumnKey, GeoLengthUnit lengthUnit, Range[] ranges, RangeBoundsMode rangeBoundsMode)
		{
			// The owning form is disabled and shows a wait cursor during the count, and is
			// restored in finally even if counting throws. When the control is not on a form,
			// nothing is disabled.
			Form form = this.FindForm();
			if (form != null)
			{
				form.Enabled = false;
				form.Cursor = Cursors.WaitCursor;
			}
			int[] counts;
			try
			{
				counts = this._mapLayer.Presentations.RubiniDistances.CountObjectsInRanges(locationLayerKey, groupColumnKey, locationGroupColumnKey, lengthUnit, ranges, rangeBoundsMode);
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

		private bool updateRangeObjectCounts()
		{
			try
			{
				// Works the same way as UpdateAfterMaplayerFilterChanged: it recounts, suppresses
				// grid events and returns false on any exception.
				this._initializing = true;
				this.rangeGridControl1.RangeStats = this.countObjectsInRanges();
				this.rangeGridControl1.InitRanges();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
			finally
			{
				this._initializing = false;
			}
		}

		private void handle_cbColorCombinations_SelectionChangeCommitted(object sender, EventArgs e)
		{
			// Committing a selection, reverting colors and changing transparency all apply the
			// combo's brushes the same way.
			this.colorCombinationChanged();
		}

		private void handle_cbColorCombinations_SelectedColorsReverted(object sender, EventArgs e)
		{
			this.colorCombinationChanged();
		}

		private void handle_cbColorCombinations_TransparencyChanged(object sender, EventArgs e)
		{
			this.colorCombinationChanged();
		}

		private void setSelectedColorCombinationToRanges(Range[] ranges)
		{
			// Loops over the combo's brushes, so ranges needs at least that many entries. Callers
			// set DisplayColorCount to the range count first. Each symbol stops using its original
			// color.
			RgBrush[] brushes = this.cbColorCombinations.GetSelectedBrushes();
			for (int j = 0; j < brushes.Length; j++)
			{
				ranges[j].Brush = brushes[j];
				RgSymbol symbol = ranges[j].Symbol;
				symbol.UsesOriginalColor = false;
				symbol.Color = brushes[j].ForeColor;
				ranges[j].Symbol = symbol;
				RgPen pen = ranges[j].Pen;
				pen.PredominantColor = brushes[j].ForeColor;
				ranges[j].Pen = pen;
			}
		}

		private void rangeGridControl1_ToggleColorRampDirection(object sender, EventArgs e)
		{
			// Reverses the order of the combo's selected colors when the grid asks for the color
			// ramp direction to be flipped.
			this.cbColorCombinations.ReverseSelection();
		}
	}
}
