/*
 * Provides a WinForms user control for editing a map layer's grid presentation: the numeric column
 * it is based on, its value ranges, the colors of those ranges, the range bounds mode and the
 * legend texts. A call to init stores the container and layer. It then runs initRanges, which
 * builds the description from the layer, from per-column settings kept by DialogManager, or from a
 * new partition. initColumns then fills the column list and initGui syncs the toolbar and
 * selection, while the _initializing flag makes the event handlers ignore the changes this setup
 * causes. After init, each toolbar, grid and color-combo handler updates rangeGridControl1 and
 * _presentationDescription together and ends in descriptionChanged. That method refreshes legend
 * texts, informs DirtyChecker and raises GridPresentationDescriptionChanged. Partitions and
 * min/max values always come from the container's GetPartition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using Infragistics.Win;
using Infragistics.Win.UltraWinExplorerBar;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.Misc;
using Infragistics.Win.UltraWinEditors;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.ColorCombinations;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// Control for editing the grid presentation of a map layer.
	/// </summary>
	internal class GridPresentationControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Callback type for GridPresentationDescriptionChanged; descriptionChanged is the only
		/// place that raises it, and it always passes -1.
		/// </summary>
		public delegate void PositionAwareEventHandler(int position);

		/// <summary>
		/// Fired whenever the description changed; the position is the index of the changed range or -1.
		/// </summary>
		public event PositionAwareEventHandler GridPresentationDescriptionChanged;

    #region members
    /// <summary>
    /// Sentinel column key meaning that no usable column is chosen; it is compared both against the
    /// layer's description and against descriptions returned by DialogManager, where it marks that
    /// no saved settings exist.
    /// </summary>
    private const string NullColumnKey = "-2147483648";

    /// <summary>
    /// Grid that shows and edits the ranges; every handler copies its Ranges back into
    /// _presentationDescription so the two stay aligned.
    /// </summary>
    private SymeLor.GeoMarketing.Gui.RangeGridControl rangeGridControl1;
    
		/// <summary>
		/// Distribution mode last picked on the toolbar, used by createRanges; initRanges builds
		/// first-time ranges with Natural regardless of this value.
		/// </summary>
		private SymeLor.GeoMarketing.Api.RangeCalcMode _distMode = RangeCalcMode.EqualDistance;
    /// <summary>
    /// Description being edited; it is replaced as a whole by loaded settings, by
    /// GetDefaultLegendTexts and by the grid settings dialog, so no other reference to it should be
    /// held across those calls.
    /// </summary>
    private SymeLor.GeoMarketing.Api.GridPresentationDescription _presentationDescription;
		/// <summary>
		/// True while controls are filled by code; handlers check it so the events they trigger
		/// themselves are ignored. It starts true, so events fired before the first successful init
		/// do nothing.
		/// </summary>
		private bool _initializing = true;
    private SymeLor.GeoMarketing.Api.MapLayer _mapLayer = null;
		/// <summary>
		/// Keys of the Integer and Single columns, in the same order as cbColumns.Items, so combo
		/// index i maps to _columnKeys[i].
		/// </summary>
		private ArrayList _columnKeys = new ArrayList();
    private System.Windows.Forms.ToolTip toolTip1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.ComboBox cbColumns;
    private System.ComponentModel.IContainer components;
    private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ultraToolbarsManager1;
    private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Left;
    private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Right;
    private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Top;
    private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _GridPresentationControl_Toolbars_Dock_Area_Bottom;
    private System.Windows.Forms.Label lblMaxValue;
    private System.Windows.Forms.Label lblMinValue;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label5;
		private SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar _toolbar;
		/// <summary>
		/// Empty after a successful init; initRanges sets it when the layer has no numeric column.
		/// </summary>
		private string _initializationErrorMessage = "";
    /// <summary>
    /// Source of all partitions and min/max values; init must set it before initRanges,
    /// createRanges or GetMinMaxValue run.
    /// </summary>
    private IGridPresentationControlContainer _container = null;
    private SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox cbColorCombinations;
    private System.Windows.Forms.Button btnGridSettings;
    #endregion

    #region Constructor
	  /// <summary>
    /// Constructor
    /// </summary>
    public GridPresentationControl()
		{
			// Handlers are attached only after InitializeComponent, because that is where the
			// child controls are created.
			InitializeComponent();
      this.ultraToolbarsManager1.Style = GuiConstants.ContextMenuStyle;
      // The grid's count column is hidden; range statistics here are only zero-filled arrays.
      this.rangeGridControl1.SetCountColVisible(false);
      this.btnGridSettings.Click += new EventHandler(handle_btnGridSettings_Click);

      _toolbar.LoadClicked += new EventHandler(handle_toolbar_LoadRangesClicked);
      _toolbar.SaveClicked += new EventHandler(handle_toolbar_SaveRangesClicked);
			_toolbar.DistributionChanged += new CommonControls.PresentationToolbar.DistModeEventHandler(handle_toolbar_DistributionChanged);
      this._toolbar.ClassCountChanged += new CommonControls.PresentationToolbar.ValueEventHandler(handle_toolbar_ClassCountChanged);
      this._toolbar.RangeBoundsModeChanged += new CommonControls.PresentationToolbar.BoundsEventHandler(handle_toolbar_RangeBoundsModeChanged);
      cbColorCombinations.SelectionChangeCommitted += new System.EventHandler(handle_cbColorCombinations_SelectionChangeCommitted);
      cbColorCombinations.SelectedColorsReverted += new System.EventHandler(handle_cbColorCombinations_SelectedColorsReverted);
      cbColorCombinations.TransparencyChanged += new System.EventHandler(handle_cbColorCombinations_TransparencyChanged);
      // Puts the toolbar's load/save buttons into range mode; the matching click handlers write or
      // read the legend values after the ranges.
      _toolbar.SetLoadSaveMode(CommonControls.PresentationToolbar.LoadSaveMode.Ranges);
    }


		#endregion

    /// <summary>
    /// Clean up any resources being used.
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
      if (disposing) this.cbColorCombinations.Dispose();
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GridPresentationControl));
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnUniformly");
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnEqual");
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool3 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnNatural");
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool4 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnLogarithmic");
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.label2 = new System.Windows.Forms.Label();
      this.cbColumns = new System.Windows.Forms.ComboBox();
      this._GridPresentationControl_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
      this._GridPresentationControl_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
      this._GridPresentationControl_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
      this._GridPresentationControl_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
      this.lblMaxValue = new System.Windows.Forms.Label();
      this.lblMinValue = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.btnGridSettings = new System.Windows.Forms.Button();
      this.cbColorCombinations = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
      this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
      this.rangeGridControl1 = new SymeLor.GeoMarketing.Gui.RangeGridControl();
      this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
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
      // _GridPresentationControl_Toolbars_Dock_Area_Left
      // 
      this._GridPresentationControl_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
      this._GridPresentationControl_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(223, 233, 245);
      this._GridPresentationControl_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
      this._GridPresentationControl_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
      resources.ApplyResources(this._GridPresentationControl_Toolbars_Dock_Area_Left, "_GridPresentationControl_Toolbars_Dock_Area_Left");
      this._GridPresentationControl_Toolbars_Dock_Area_Left.Name = "_GridPresentationControl_Toolbars_Dock_Area_Left";
      this._GridPresentationControl_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1;
      // 
      // _GridPresentationControl_Toolbars_Dock_Area_Right
      // 
      this._GridPresentationControl_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
      this._GridPresentationControl_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(223, 233, 245);
      this._GridPresentationControl_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
      this._GridPresentationControl_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
      resources.ApplyResources(this._GridPresentationControl_Toolbars_Dock_Area_Right, "_GridPresentationControl_Toolbars_Dock_Area_Right");
      this._GridPresentationControl_Toolbars_Dock_Area_Right.Name = "_GridPresentationControl_Toolbars_Dock_Area_Right";
      this._GridPresentationControl_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1;
      // 
      // _GridPresentationControl_Toolbars_Dock_Area_Top
      // 
      this._GridPresentationControl_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
      this._GridPresentationControl_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(223, 233, 245);
      this._GridPresentationControl_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
      this._GridPresentationControl_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
      resources.ApplyResources(this._GridPresentationControl_Toolbars_Dock_Area_Top, "_GridPresentationControl_Toolbars_Dock_Area_Top");
      this._GridPresentationControl_Toolbars_Dock_Area_Top.Name = "_GridPresentationControl_Toolbars_Dock_Area_Top";
      this._GridPresentationControl_Toolbars_Dock_Area_Top.ToolbarsManager = this.ultraToolbarsManager1;
      // 
      // _GridPresentationControl_Toolbars_Dock_Area_Bottom
      // 
      this._GridPresentationControl_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
      this._GridPresentationControl_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(223, 233, 245);
      this._GridPresentationControl_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
      this._GridPresentationControl_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
      resources.ApplyResources(this._GridPresentationControl_Toolbars_Dock_Area_Bottom, "_GridPresentationControl_Toolbars_Dock_Area_Bottom");
      this._GridPresentationControl_Toolbars_Dock_Area_Bottom.Name = "_GridPresentationControl_Toolbars_Dock_Area_Bottom";
      this._GridPresentationControl_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1;
      // 
      // lblMaxValue
      // 
      resources.ApplyResources(this.lblMaxValue, "lblMaxValue");
      this.lblMaxValue.Name = "lblMaxValue";
      // 
      // lblMinValue
      // 
      resources.ApplyResources(this.lblMinValue, "lblMinValue");
      this.lblMinValue.Name = "lblMinValue";
      // 
      // label4
      // 
      resources.ApplyResources(this.label4, "label4");
      this.label4.Name = "label4";
      // 
      // label5
      // 
      resources.ApplyResources(this.label5, "label5");
      this.label5.Name = "label5";
      // 
      // btnGridSettings
      // 
      resources.ApplyResources(this.btnGridSettings, "btnGridSettings");
      this.btnGridSettings.Name = "btnGridSettings";
      this.btnGridSettings.UseVisualStyleBackColor = true;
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
      // _toolbar
      // 
      this._toolbar.BackColor = System.Drawing.Color.White;
      this._toolbar.ButtonTooltip_Settings = ToolbarCustomizerStrings.ImportToolsWizard_ImportingSubtitle;
      this._toolbar.ButtonVisible_DefineSizes = false;
      this._toolbar.ButtonVisible_Distribution = true;
      this._toolbar.ButtonVisible_EqualAttributes = false;
      this._toolbar.ButtonVisible_LegendSettings = true;
      this._toolbar.ButtonVisible_LoadSaveRanges = true;
      this._toolbar.ButtonVisible_RangeBounds = true;
      this._toolbar.ButtonVisible_RangeCount = true;
      this._toolbar.ButtonVisible_Settings = false;
      this._toolbar.ButtonVisible_ShowDataDistribution = false;
      this._toolbar.ButtonVisible_ShowHideLayerObjects = false;
      resources.ApplyResources(this._toolbar, "_toolbar");
      this._toolbar.Name = "_toolbar";
      // 
      // rangeGridControl1
      // 
      resources.ApplyResources(this.rangeGridControl1, "rangeGridControl1");
      this.rangeGridControl1.DecimalPlaces = -1;
      this.rangeGridControl1.LayerMode = "RgBrush";
      this.rangeGridControl1.Name = "rangeGridControl1";
      this.rangeGridControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.UnlimitedLeftUnlimitedRight;
      this.rangeGridControl1.Ranges = new SymeLor.GeoMarketing.Api.Range[0];
      this.rangeGridControl1.RangeStats = new int[0];
      this.rangeGridControl1.ShowContextMenu = false;
      this.rangeGridControl1.UnitString = ToolbarCustomizerStrings.ImportToolsWizard_ImportingSubtitle;
      this.rangeGridControl1.RangeChanged += new System.EventHandler(this.rangeGridControl1_RangeChanged);
      this.rangeGridControl1.PropertyChanged += new System.EventHandler(this.rangeGridControl1_PropertyChanged);
      this.rangeGridControl1.RangesLoaded += new SymeLor.GeoMarketing.Gui.RangeGridControl.RangesLoadedHandler(this.rangeGridControl1_RangesLoaded);
      this.rangeGridControl1.ToggleColorRampDirection += new System.EventHandler(this.rangeGridControl1_ToggleColorRampDirection);
      // 
      // ultraToolbarsManager1
      // 
      this.ultraToolbarsManager1.AlwaysShowMenusExpanded = Infragistics.Win.DefaultableBoolean.True;
      this.ultraToolbarsManager1.DesignerFlags = 1;
      this.ultraToolbarsManager1.DockWithinContainer = this;
      this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
      this.ultraToolbarsManager1.Style = (Infragistics.Win.UltraWinToolbars.ToolbarStyle)7;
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
      // GridPresentationControl
      // 
      this.Controls.Add(this.btnGridSettings);
      this.Controls.Add(this.cbColorCombinations);
      this.Controls.Add(this._toolbar);
      this.Controls.Add(this.lblMinValue);
      this.Controls.Add(this.lblMaxValue);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.cbColumns);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.rangeGridControl1);
      this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Left);
      this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Right);
      this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Bottom);
      this.Controls.Add(this._GridPresentationControl_Toolbars_Dock_Area_Top);
      this.MinimumSize = new System.Drawing.Size(284, 245);
      this.Name = "GridPresentationControl";
      resources.ApplyResources(this, "$this");
      ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
      this.ResumeLayout(false);
    }
    #endregion


    /// <summary>
    /// Message to show if init wasn't possible
    /// </summary>
    public string InitializationErrorMessage
    {
      get
      {
        return _initializationErrorMessage;
      }
    }

    public SymeLor.GeoMarketing.Api.MapLayer MapLayer
    {
      get
      {
        return _mapLayer;
      }
    }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public SymeLor.GeoMarketing.Api.GridPresentationDescription PresentationDescription
    {
      get
      {
        return _presentationDescription;
      }
      set
      {
        _presentationDescription = value;
        // Before init has completed, or without a layer, the value is only stored; once
        // initialized, the grid is rebuilt from it.
        if (_mapLayer != null && !_initializing)
        {
          // The grid receives a clone of each range, so edits in the grid do not reach the
          // assigned description until a handler copies Ranges back.
          rangeGridControl1.Ranges = new Range[_presentationDescription.Ranges.Length];
          for (int i = 0; i < rangeGridControl1.Ranges.Length; i++)
            rangeGridControl1.Ranges[i] = (Range)_presentationDescription.Ranges[i].Clone();
          rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
          // Statistics are reset to one zero entry per range before InitRanges redraws the grid.
          rangeGridControl1.RangeStats = new int[rangeGridControl1.Ranges.Length];
          rangeGridControl1.InitRanges();
          DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
        }
      }
    }

    /// <summary>
    /// Toolbar of the presentation.
    /// </summary>
    public SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar Toolbar
    {
      get
      {
        return _toolbar;
      }
    }

    /// <summary>
    /// Initializes the presentation control.
    /// </summary>
		/// <param name="container">The container.</param>
		/// <param name="mapLayer">The map layer.</param>
		/// <param name="showErrorMessage">If set to <c>true</c> an error message is shown if init is not possible.</param>
    /// <returns>false if ther presentation could not be initialized.</returns>
    public bool init(IGridPresentationControlContainer container,SymeLor.GeoMarketing.Api.MapLayer mapLayer, bool showErrorMessage)
    {
      // DirtyChecker is switched off while the description is rebuilt. At the end it is switched
      // back on and given the initial data, so later comparisons start from the state after init.
      DirtyChecker.IsActive = false;
      _initializationErrorMessage = "";
      _initializing = true;
      _container = container;
      _mapLayer = mapLayer;

      // Clears the unit text shown by the grid.
      rangeGridControl1.UnitString = "";

      // On failure the method returns at once, leaving _initializing true and DirtyChecker
      // inactive, so the handlers keep ignoring events until a later init succeeds.
      if (!initRanges(showErrorMessage))
        return false;

      // Order matters here. initRanges may change ColumnKey, initColumns then lists the columns,
      // and initGui selects the combo entry for that key. Because _initializing is still true,
      // that selection does not run the column-change logic.
      initColumns();

      initGui();

			_initializing = false;
      DirtyChecker.IsActive = true;
			DirtyChecker.SetInitialData(_mapLayer, _presentationDescription);
			return true;
    }

		/// <summary>
		/// Updates the state of the dirty.
		/// </summary>
		public void UpdateDirtyState()
		{
			// Lets callers push the current description to DirtyChecker after they change it from
			// outside.
			DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
		}

		/// <summary>
		/// Returns True, if a textbox in this control or one of his childcontrols has a infocus (e.g. for editing a range name.)
		/// </summary>
		public bool HasAnyTextboxFocus()
		{ 
			// there are no other textboxes than in RangeGridControl in this control
			return this.rangeGridControl1.IsInEditMode;
		}
		#region initializing
		/// <summary>
		/// Initializes the ranges.
		/// </summary>
		/// <param name="showErrorMessage">if set to <c>true</c> an error message is shown if no numeric column is found.</param>
		/// <returns>false when init problem occured (e.g. no numeric column found)</returns>
		private bool initRanges(bool showErrorMessage)
    {
      // Starts from the description currently stored in the layer's grid presentation.
      _presentationDescription = _mapLayer.Presentations.Grid.GetDescription();

      // The three legend fonts are captured here so they can be put back after new ranges are
      // generated below.
      RgFont f1 = _presentationDescription.LegendTitleFont;
      RgFont f2 = _presentationDescription.LegendSubtitleFont;
      RgFont f3 = _presentationDescription.LegendRangeStringsFont;

      // A key that is missing from the layer or names a non-numeric column is treated like no
      // column at all.
      if ((!_mapLayer.Layer.Columns.Exist(_presentationDescription.ColumnKey))
        || (!_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].IsNumeric))
          _presentationDescription.ColumnKey = NullColumnKey;

      if (_presentationDescription.ColumnKey == NullColumnKey)
      {
        // With no usable column, both the grid and the description switch to ranges limited on
        // both sides.
        this.rangeGridControl1.RangeBoundsMode = RangeBoundsMode.LimitedLeftLimitedRight;
        _presentationDescription.RangeBoundsMode =  RangeBoundsMode.LimitedLeftLimitedRight;

				//Use the first numeric (Integer or Single) column in the maplayer
				for (int c = 0; c < _mapLayer.Layer.Columns.Count; c++)
				{
					// The fallback column is the first Integer or Single column in layer order;
					// other numeric types are not picked here.
					if (_mapLayer.Layer.Columns[c].Type == LayerColumnType.Integer
						|| _mapLayer.Layer.Columns[c].Type == LayerColumnType.Single)
					{
						_presentationDescription.ColumnKey = _mapLayer.Layer.Columns[c].Key; break;
					}
				}
				// No such column exists, so the error text is always stored, shown only if
				// requested, and init reports failure.
				if (_presentationDescription.ColumnKey == NullColumnKey)
				{
					_initializationErrorMessage = GuiManager.StringTable.Get("NoNumericColumnFound", _mapLayer.Layer.Name);
					if (showErrorMessage)
					{
						System.Windows.Forms.MessageBox.Show(this, _initializationErrorMessage,
							GuiManager.StringTable.Get("NoNumericColumnFoundHeader"), MessageBoxButtons.OK);
					}
					return false;
				}

        // load appearance from settings
        GridPresentationDescription gpd = DialogManager.Instance.GetGridPresentationDescription(
          _mapLayer.Layer.Key, _presentationDescription.ColumnKey);
        // Settings saved earlier for this layer and column are used as they are when their key is
        // not the sentinel.
        if (gpd.ColumnKey != NullColumnKey)
        {
          _presentationDescription = gpd;
          this.rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
          rangeGridControl1.Ranges = _presentationDescription.Ranges;
					decimal dMinValue, dMaxValue;
					// Get Min:Max
					GetMinMaxValue(out dMinValue, out dMaxValue);

					// DecimalPlaces starts at -1 from the designer, and Math.Round does not accept
					// negative digits, so Math.Max clamps it; with -1 a maximum of 12.7 is shown
					// as 13. Decimal places are only set further down, so these labels use the
					// previous setting.
					lblMaxValue.Text = Math.Round(dMaxValue, Math.Max(0, this.rangeGridControl1.DecimalPlaces)).ToString();
					lblMinValue.Text = Math.Round(dMinValue, Math.Max(0, this.rangeGridControl1.DecimalPlaces)).ToString(); 
        }
        else
        {
          // set proper calculation mode
          
          switch (_mapLayer.Layer.Type)
          {
            // The grid calculation mode follows the layer type; any other type ends init with
            // false and no error message.
            case LayerType.Points_Polygons:
              _presentationDescription.CalcMode = GridCalcMode.AddUpOverlapping;
              break;
            case LayerType.Polygons:
              _presentationDescription.CalcMode = GridCalcMode.ValueAtCenter;
              break;
            case LayerType.Points:
              _presentationDescription.CalcMode = GridCalcMode.ProportionalSum;
              break;
            default:
              return false;
          }
          // The class count comes from the layer's object count, and the bounds come from a
          // Natural partition supplied by the container.
          CreateRangesResult ranges = _container.GetPartition(
                        GuiTools.GetPresentationClassCount((int)_mapLayer.Layer.ObjectCount), RangeCalcMode.Natural);
          // Range i spans LowValues[i] to HighValues[i]; all statistics start at zero.
          Range[] lRangesFirstQuantile = new Range[ranges.HighValues.Length];
          int[] lStats = new int[ranges.HighValues.Length];
          for (int i = 0; i < ranges.HighValues.Length; i++)
          {
            lRangesFirstQuantile[i] = new Range(ranges.LowValues[i], ranges.HighValues[i]);
            lStats[i] = 0;
          }

          //Sets the brushes colors of the ranges
          Color[] lBrushes = ColorCombinationPalette.GetDefaultColorRampColors(lRangesFirstQuantile.Length, ColorRampType.CalcTwoColors);
		      for (int j = 0; j < lRangesFirstQuantile.Length; j++)
					{
            RgBrush lGridBrush = new RgBrush();
            lGridBrush.Type = RegioBrushType.Solid;
            lGridBrush.ForeColor = lBrushes[j];
		        lRangesFirstQuantile[j].Brush = lGridBrush;
					}

          // set ranges
          rangeGridControl1.Ranges = lRangesFirstQuantile;
          rangeGridControl1.RangeStats = lStats;
          lblMaxValue.Text = Math.Round(ranges.MaxValue, Math.Max(0, this.rangeGridControl1.DecimalPlaces)).ToString();
          lblMinValue.Text = Math.Round(ranges.MinValue, Math.Max(0, this.rangeGridControl1.DecimalPlaces)).ToString(); 

          // The new ranges and bounds mode are written back so the description matches the grid.
          _presentationDescription.RangeBoundsMode = rangeGridControl1.RangeBoundsMode;
          _presentationDescription.Ranges = rangeGridControl1.Ranges;

          // set fonts again
          _presentationDescription.LegendTitleFont = f1;
          _presentationDescription.LegendSubtitleFont = f2;
          _presentationDescription.LegendRangeStringsFont = f3;
        }
      }
      else
      {
        // refresh from settings
        rangeGridControl1.Ranges = new Range[_presentationDescription.Ranges.Length];
        for (int i = 0; i < this.rangeGridControl1.Ranges.Length; i++)
        {
          rangeGridControl1.Ranges[i] = (Range)_presentationDescription.Ranges[i].Clone();
        }
        this.rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;

				decimal dMinValue, dMaxValue;
				// Get Min:Max
				GetMinMaxValue(out dMinValue, out dMaxValue);
				
				lblMaxValue.Text = Math.Round(dMaxValue, Math.Max(0, this.rangeGridControl1.DecimalPlaces)).ToString(); 
				lblMinValue.Text = Math.Round(dMinValue, Math.Max(0, this.rangeGridControl1.DecimalPlaces)).ToString(); 
			}

      
      // set decimal places
      if (_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].Type == LayerColumnType.Single)
      {
				rangeGridControl1.DecimalPlaces = 4;
			}
			else
			{
        rangeGridControl1.DecimalPlaces = _mapLayer.Layer.Columns[_presentationDescription.ColumnKey].DecimalPlaces + 2;
      }

      // Statistics are reset to match the range count; the color combo is then sized to the range
      // count and shown the grid's current brushes.
      rangeGridControl1.RangeStats = new int[rangeGridControl1.Ranges.Length];
      rangeGridControl1.InitRanges();
      cbColorCombinations.DisplayColorCount = rangeGridControl1.Ranges.Length;
      cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();
      
      // Passes false, so legend texts are regenerated only when their count differs from the range
      // count; DirtyChecker is still inactive at this point.
      descriptionChanged(false);

      return true;
    }

    /// <summary>
    /// Initializes the columns
    /// </summary>
    private void initColumns()
    {
      // init column combobox
      _columnKeys.Clear();
      // Only Integer and Single columns are offered, which keeps the list in step with the
      // fallback rule in initRanges.
      cbColumns.Items.Clear();
      for (int i = 0; i < _mapLayer.Layer.Columns.Count; i++)
      {
        if (_mapLayer.Layer.Columns[i].Type == LayerColumnType.Integer
          || _mapLayer.Layer.Columns[i].Type == LayerColumnType.Single)
        {
          _columnKeys.Add(_mapLayer.Layer.Columns[i].Key);
          cbColumns.Items.Add(_mapLayer.Layer.Columns[i].ToString());
        }
      }
    }

    /// <summary>
    /// Inititlaizes the contols.
    /// </summary>
    private void initGui()
    {
      // init toolbar 
			_toolbar.SetClasses(rangeGridControl1.Ranges.Length);
			// Syncs the toolbar's class count and bounds mode to the grid before the column is
			// selected.
			_toolbar.SetRangeBoundsMode(rangeGridControl1.RangeBoundsMode);
			
      // set combobox position
      for (int i = 0; i < _columnKeys.Count; i++)
      {
        // If the key is not in the list, the combo selection is left unchanged.
        if ((string)_columnKeys[i] == _presentationDescription.ColumnKey)
          cbColumns.SelectedIndex = i;
      }
    }
		#endregion

		#region events
		/// <summary>
    /// Determines the best location for a child control.
    /// </summary>
    /// <param name="c">The C.</param>
    /// <returns>The location.</returns>
    private System.Drawing.Point getLocation(System.Windows.Forms.Control c)
    {
      // Starts at the mouse position and moves the point left or up when the control would pass
      // the screen edge. For a screen with right edge 1920, width 300 and mouse X 1800, the result
      // is X = 1920 - 350 = 1570.
      System.Drawing.Point p = System.Windows.Forms.Control.MousePosition;
      if (p.X + c.Width > System.Windows.Forms.Screen.FromControl(this).Bounds.Right)
        p.X = System.Windows.Forms.Screen.FromControl(this).Bounds.Right - (c.Width + 50);
      if (p.Y + c.Height > System.Windows.Forms.Screen.FromControl(this).Bounds.Bottom)
        p.Y = System.Windows.Forms.Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);
      return p;
    }

    /// <summary>
    /// Creates ranges
    /// </summary>
    private void createRanges()
    {
      // The parent is disabled and shows a wait cursor while the container computes the partition;
      // the finally block restores it even if the call throws.
      if (this.Parent != null)
      {
        this.Parent.Enabled = false;
        this.Parent.Cursor = Cursors.WaitCursor;
      }

      try
      {
      // Uses the current range count with the last chosen distribution mode, so only the bounds
      // change.
      CreateRangesResult ranges = _container.GetPartition(rangeGridControl1.Ranges.Length, _distMode);

			Range[] tRanges = new Range[rangeGridControl1.Ranges.Length];
		
			int[] stats = new int[ranges.HighValues.Length];
			for (int i = 0; i < ranges.HighValues.Length; i++)
			{
				// Each existing range is cloned so its brush, symbol and pen are kept, and only
				// its low and high values are replaced.
				tRanges[i] = (Range)this.rangeGridControl1.Ranges[i].Clone();
				tRanges[i].HighValue = ranges.HighValues[i];
				tRanges[i].LowValue = ranges.LowValues[i];
				stats[i] = 0;
			}

			rangeGridControl1.Ranges = tRanges;
			// The description and the grid share the same new array after this step.
			_presentationDescription.Ranges = tRanges;
			rangeGridControl1.RangeStats = stats;
			rangeGridControl1.InitRanges();
			lblMaxValue.Text = Math.Round(ranges.MaxValue, Math.Max(0, this.rangeGridControl1.DecimalPlaces)).ToString();
			lblMinValue.Text = Math.Round(ranges.MinValue, Math.Max(0, this.rangeGridControl1.DecimalPlaces)).ToString(); 
			
      }
      finally
      {
			if (this.Parent != null)
			{
				this.Parent.Enabled = true;
				this.Parent.Cursor = Cursors.Default;
			}
      }
    }

    /// <summary>
    ///  Handles the selection change of the column combo box.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void cbColumns_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      try
      {
        // Selection changes made by code during initialization are ignored.
        if (!_initializing)
        {
          if (cbColumns.SelectedItem != null)
          {
            // The current description is stored under the old column key before switching, so
            // returning to that column restores its ranges and colors.
            saveRanges();
            // Set while the grid and toolbar are reloaded, so their change events are not handled
            // again.
            _initializing = true;

            // Reselecting the same column stops here, after the save above.
            if (_presentationDescription.ColumnKey != (string)_columnKeys[cbColumns.SelectedIndex])
            {
              // set column key
              _presentationDescription.ColumnKey = (string)_columnKeys[cbColumns.SelectedIndex];
              // load appearance from settings
              GridPresentationDescription gpd = DialogManager.Instance.GetGridPresentationDescription(
                _mapLayer.Layer.Key, _presentationDescription.ColumnKey);

              // Saved settings for the new column replace the description completely; without
              // them, createRanges keeps the current range count and colors and computes new
              // bounds for the new column.
              if (gpd.ColumnKey != NullColumnKey)
              {
                _presentationDescription = gpd;
                rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
                _toolbar.SetRangeBoundsMode(rangeGridControl1.RangeBoundsMode);
                rangeGridControl1.Ranges = _presentationDescription.Ranges;
                rangeGridControl1.RangeStats = new int[_presentationDescription.Ranges.Length];
                rangeGridControl1.InitRanges();
                cbColorCombinations.DisplayColorCount = rangeGridControl1.Ranges.Length;
                cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();

								decimal dMinValue, dMaxValue;
								// Get Min:Max
								GetMinMaxValue(out dMinValue, out dMaxValue);
								
								lblMaxValue.Text = Math.Round(dMaxValue, Math.Max(0, this.rangeGridControl1.DecimalPlaces)).ToString();
								lblMinValue.Text = Math.Round(dMinValue, Math.Max(0, this.rangeGridControl1.DecimalPlaces)).ToString();
              }
              else
              {
                // set previous values and create ranges
                createRanges();
              }
              
              // set decimal places
              if (_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].Type == LayerColumnType.Single)
              {
                // Same decimal-place rule as in initRanges: 4 for Single, otherwise the column's
                // count plus 2.
                rangeGridControl1.DecimalPlaces = 4;
              }
              else
              {
                rangeGridControl1.DecimalPlaces = _mapLayer.Layer.Columns[_presentationDescription.ColumnKey].DecimalPlaces + 2;
              }

              // The toolbar's class count follows the possibly different range count of the loaded
              // settings.
              _toolbar.SetClasses(rangeGridControl1.Ranges.Length);
              // update map data
              descriptionChanged(true);
            }
          }
          // Reset on every non-initializing call, including when nothing was selected.
          _initializing = false;
        }
      }
      catch (Exception x)
      {
        // Reset in the catch as well, so a failed switch does not leave every handler ignoring
        // events.
        _initializing = false;
        GuiTools.HandleUnexpectedException(this, x);
      }

    }

    private void saveRanges()
    {
      // Stores the whole description in DialogManager, keyed by layer and column; initRanges and
      // column switches read it back by the same keys.
      DialogManager.Instance.AddGridPresentationDescription(_mapLayer.Layer.Key, _presentationDescription.ColumnKey, _presentationDescription);
    }

    private void changeRangeCount(int newRangeCount)
    {
			// Rebuilds the range array for a new count around the selected grid row, keeping
			// existing ranges and their legend strings where it can.
			if (!_initializing)
			{
				// The difference is positive when ranges are added and negative when they are
				// merged.
				int difference = newRangeCount - rangeGridControl1.Ranges.Length;
				Range[] ranges = new Range[newRangeCount];
				string[] rangeStrings = new string[newRangeCount];
				// get range that is currently selected
				int newPos = rangeGridControl1.CurrentRow;
				// The selected row is clamped to the new last index, so shrinking below the
				// selected row acts on the new last position.
				if (newPos > newRangeCount - 1)
				{
					newPos = newRangeCount - 1;
				}

				if (difference > 0)
				{
					// at least one range into more ranges
					int i = 0;
					while (i <= newPos)
					{
						ranges[i] = rangeGridControl1.Ranges[i];
						rangeStrings[i] = _presentationDescription.LegendRangeStrings[i];
						i++;
					}
					decimal lowValue;
					// The selected range and all before it are already copied. New ranges split
					// the gap from the selected high to the next high into difference+1 equal
					// steps. With highs 10,20,30, row 0 and a new count of 5, the step is 10/3 and
					// the result is 0-10, 10-13.33, 13.33-16.67, 16.67-20, 20-30.
					if (newPos == rangeGridControl1.Ranges.Length - 1)
					{
						// last range is selected ==> last range is divided into n (difference) new ranges
						lowValue = 0;
					}
					else
					{
						// n (difference) new ranges ==> lowValue = divided difference of range to next range / (number of new ranges + 1)
						lowValue = (rangeGridControl1.Ranges[newPos + 1].HighValue 
							 - rangeGridControl1.Ranges[newPos].HighValue) / (difference + 1); 
					}
					// divide all new values into the range to be + 1
					while (i <= newPos + difference)
					{
						// Each inserted range copies the brush, symbol and pen of the selected
						// range and gets an empty legend string.
						Range r = new Range(rangeGridControl1.Ranges[newPos].HighValue 
							+ (i - 1 - newPos) * lowValue,
							rangeGridControl1.Ranges[newPos].HighValue + (i - newPos) * lowValue);
						r.Brush = new RgBrush(rangeGridControl1.Ranges[newPos].Brush);
						r.Symbol = (RgSymbol) rangeGridControl1.Ranges[newPos].Symbol.Clone();
						r.Pen = new RgPen(rangeGridControl1.Ranges[newPos].Pen);
						ranges[i] = r;
						rangeStrings[i] = "";
						i++;
					}
					// set new low value for others
					if (i < newRangeCount)
					{
						// The next old range is moved up by difference and its low value is set to
						// the end of the last inserted range, 16.67 in the example above.
						Range r = rangeGridControl1.Ranges[i - difference];
						r.LowValue = rangeGridControl1.Ranges[newPos].HighValue 
							+ (i - 1 - newPos) * lowValue;
						ranges[i] = r;
						rangeStrings[i] = _presentationDescription.LegendRangeStrings[i - difference];
						i++;
					}
					// The remaining old ranges and their legend strings are shifted up by
					// difference without change.
					while (i < newRangeCount)
					{
						ranges[i] = rangeGridControl1.Ranges[i - difference];
						rangeStrings[i] = _presentationDescription.LegendRangeStrings[i - difference];
						i++;
					}
				}
				else if (difference < 0)
				{
					// at least two into one range
					int i = 0;

					// The original first low value is kept in case the first range itself is
					// replaced.
					decimal low = rangeGridControl1.Ranges[0].LowValue;
					while (i < newPos)
					{
						ranges[i] = rangeGridControl1.Ranges[i];
						rangeStrings[i] = _presentationDescription.LegendRangeStrings[i];
						i++;
					}
					// skip removed rangestrings
					i = i - difference;
					if (i < rangeGridControl1.Ranges.Length)
					{
						// values of range0 width bigger numbers bounds properly for first new range
						if (i + difference == 0)
						{
							// When the merge starts at position 0, the surviving range takes the
							// original first low value.
							ranges[i + difference] = rangeGridControl1.Ranges[i];
							ranges[i + difference].LowValue = low;
						}
						else
						{
							ranges[i + difference] = rangeGridControl1.Ranges[i];
							// Otherwise the surviving range starts at the high value of the kept
							// range just before it.
							ranges[i + difference].LowValue = rangeGridControl1.Ranges[i + difference - 1].HighValue;
						}
						rangeStrings[i + difference] = _presentationDescription.LegendRangeStrings[i];
						i++;

						// set rest of ranges
						while (i < rangeGridControl1.Ranges.Length)
						{
							// Ranges after the merged one keep their bounds and move down by
							// |difference|.
							ranges[i + difference] = rangeGridControl1.Ranges[i];
							rangeStrings[i + difference] = _presentationDescription.LegendRangeStrings[i];
							i++;
						}
					}
				}
      
      	// Set while pushing the new array, so grid events caused by InitRanges are ignored.
      	_initializing = true;

				this.cbColorCombinations.DisplayColorCount = ranges.Length;

        // Brushes, symbol colors and pen colors from the selected color combination overwrite
        // those of as many ranges as the combo returns brushes, so inserted ranges do not keep the
        // copied brush of the selected range.
        setSelectedColorCombinationToRanges(ranges);

				rangeGridControl1.Ranges = ranges;
				rangeGridControl1.RangeStats = new int[ranges.Length];
				rangeGridControl1.InitRanges();
				// Legend strings are stored in the same order as the rebuilt ranges.
				_presentationDescription.LegendRangeStrings = rangeStrings;
      
				_initializing = false;
			}
    }

    /// <summary>
    /// Handles the RangeChanged event of the rangeGridControl1 control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void rangeGridControl1_RangeChanged(object sender, System.EventArgs e)
    {
			try
			{
				if (!_initializing)
				{
					// Statistics are recomputed before the edited ranges are copied into the
					// description and the default legend text is regenerated.
					rangeGridControl1.RangeStats = new int[rangeGridControl1.Ranges.Length];
					rangeGridControl1.InitRangeStats();
					_presentationDescription.Ranges = rangeGridControl1.Ranges;
					descriptionChanged(true); // set legend text
				}
			}
			catch(Exception x)
			{
				GuiTools.HandleUnexpectedException(this, x);
			}
    }

    /// <summary>
    /// New distribution mode selected.
    /// </summary>
		/// <param name="rcm">The calculation mode selected in the toolbar drop down.</param>
    private void handle_toolbar_DistributionChanged(SymeLor.GeoMarketing.Api.RangeCalcMode rcm)
    {
			try
			{
				if (!_initializing)
				{
					// The new mode is kept for later recalculations, and the bounds are recomputed
					// at once with the same class count.
					_distMode = rcm;
					createRanges();
					descriptionChanged(true); // set legend text
				}
			}
			catch(Exception x)
			{
				GuiTools.HandleUnexpectedException(this, x);
			}
    }

		private void handle_toolbar_LoadRangesClicked(object sender, System.EventArgs e)
		{
      try
      {
        // The grid reads the ranges and returns the open stream, or null when nothing was loaded.
        // The legend values follow in the stream in the order written by
        // handle_toolbar_SaveRangesClicked.
        System.IO.FileStream fs = this.rangeGridControl1.LoadRangesFromFile();
        if (fs != null)
        {
          try
          {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            bf.Binder = new StarDistControl.LegendSettingsBinder();
            // The order must match the save handler exactly: column count, range strings,
            // range-strings font, subtitle, subtitle font, title, title font, default-text flag.
            _presentationDescription.LegendColumns = (int)bf.Deserialize(fs);
            _presentationDescription.LegendRangeStrings = (string[])bf.Deserialize(fs);
            _presentationDescription.LegendRangeStringsFont = (RgFont)bf.Deserialize(fs);
            _presentationDescription.LegendSubtitle = (string)bf.Deserialize(fs);
            _presentationDescription.LegendSubtitleFont = (RgFont)bf.Deserialize(fs);
            _presentationDescription.LegendTitle = (string)bf.Deserialize(fs);
            _presentationDescription.LegendTitleFont = (RgFont)bf.Deserialize(fs);
            _presentationDescription.UseDefaultLegendText = (bool)bf.Deserialize(fs);
          }
          catch { }
          finally
          {
            if (fs != null) fs.Close();
          }
        }
        // Runs even when no file was loaded; default texts are regenerated only if the flag read
        // or already present is set.
        descriptionChanged(_presentationDescription.UseDefaultLegendText);
      }
      catch (Exception x) 
      {
        GuiTools.HandleUnexpectedException(this, x);
      }
		}

    private void handle_toolbar_SaveRangesClicked(object sender, System.EventArgs e)
    {
      try
      {
        // The grid writes the ranges first and returns the open stream, or null when nothing is
        // saved; the eight legend values are appended after them.
        System.IO.FileStream fs = this.rangeGridControl1.SaveRangesToFile();
        if (fs != null)
        {
          try
          {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            bf.Serialize(fs, _presentationDescription.LegendColumns);
            bf.Serialize(fs, _presentationDescription.LegendRangeStrings);
            bf.Serialize(fs, _presentationDescription.LegendRangeStringsFont);
            bf.Serialize(fs, _presentationDescription.LegendSubtitle);
            bf.Serialize(fs, _presentationDescription.LegendSubtitleFont);
            bf.Serialize(fs, _presentationDescription.LegendTitle);
            bf.Serialize(fs, _presentationDescription.LegendTitleFont);
            bf.Serialize(fs, _presentationDescription.UseDefaultLegendText);
          }
          finally
          {
            if (fs != null) fs.Close();
          }
        }
      }
      catch (Exception x)
      {
        GuiTools.HandleUnexpectedException(this, x);
      }
    }
    #endregion

    /// <summary>
    /// Handles the change of the number of ranges in the toolbar.
    /// </summary>
    /// <param name="pos">The new number of ranges.</param>
    private void handle_toolbar_ClassCountChanged(int pos)
    {
        try
        {
          if (!_initializing)
          {
            // Rebuilds the ranges for the new count, then copies them into the description and
            // regenerates the legend texts.
            changeRangeCount(pos);

            _presentationDescription.Ranges = rangeGridControl1.Ranges;
            descriptionChanged(true); // set legend text
        }
      }
			catch(Exception x)
			{
				GuiTools.HandleUnexpectedException(this, x);
			}
    }

    private void handle_toolbar_RangeBoundsModeChanged(RangeBoundsMode rbm)
    {
      try
      {
        if (!_initializing)
        {
          // The new bounds mode goes to the grid first, and the description then reads it back
          // from the grid.
          rangeGridControl1.RangeBoundsMode = rbm;
          rangeGridControl1.RangeStats = new int[rangeGridControl1.Ranges.Length];
          rangeGridControl1.InitRanges();
          this._presentationDescription.RangeBoundsMode = this.rangeGridControl1.RangeBoundsMode;
        	descriptionChanged(true);
        }
      }
      catch (Exception x)
      {
        GuiTools.HandleUnexpectedException(this, x);
      }
    }


    /// <summary>
    /// Handles the Click event of the btnGridSettings control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void handle_btnGridSettings_Click(object sender, EventArgs e)
    {
      Cluster.frmGridSettings gs = new Cluster.frmGridSettings();
      // The dialog receives the description by ref and writes its parameters back only when closed
      // with OK.
      gs.GridSettingsControl.Init( ref _presentationDescription, this._mapLayer );
      // The dialog is opened between the GuiManager calls made before and after each modal dialog.
      GuiManager.Instance.BeforeShowModalDialog();
      if (gs.ShowDialog(GuiManager.Instance.MainForm) == DialogResult.OK)
        gs.GridSettingsControl.GetParametersToDescription(ref _presentationDescription);
      GuiManager.Instance.AfterShowModalDialog();
      gs.Dispose();
      // DirtyChecker is informed whether the dialog was confirmed or cancelled.
      DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
    }


		/// <summary>
		/// Something has changed in the description.
		/// </summary>
    /// <param name="setDefaultLegendText">if set to <c>true</c> default legend text is set.</param>
		private void descriptionChanged(bool setDefaultLegendText)
		{
			// With true, legend texts are always regenerated from the layer's grid presentation,
			// which returns a new description.
			if (setDefaultLegendText)
			{
        _presentationDescription = _mapLayer.Presentations.Grid.GetDefaultLegendTexts(_presentationDescription);
			}
      // Even with false, the texts are regenerated when their count does not match the ranges, for
      // example 4 strings for 5 ranges.
      if (_presentationDescription.LegendRangeStrings.Length != _presentationDescription.Ranges.Length)
      {
        _presentationDescription = _mapLayer.Presentations.Grid.GetDefaultLegendTexts(_presentationDescription);
      }
			DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
			// Listeners always receive -1, because changes here are not reported per range.
			if (GridPresentationDescriptionChanged != null)
				GridPresentationDescriptionChanged(-1);
		}

    private void colorCombinationChanged()
    {
      // Applies the combo's colors to the grid's ranges, then redraws the grid before copying the
      // ranges into the description.
      setSelectedColorCombinationToRanges(rangeGridControl1.Ranges);
      rangeGridControl1.InitRanges();
      rangeGridControl1.Refresh();

      _presentationDescription.Ranges = rangeGridControl1.Ranges;
      descriptionChanged(false);
		}

    /// <summary>
    /// handle rangeGridControl1 property changed event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void rangeGridControl1_PropertyChanged(object sender, EventArgs e)
    {
      try
      {
        if (!_initializing)
        {
          // Edits made in the grid, such as brush changes, are copied into the description, and
          // the color combo is updated to show them.
          _presentationDescription.Ranges = rangeGridControl1.Ranges;
          cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();
          descriptionChanged(false);
        }
      }
			catch(Exception x)
			{
				GuiTools.HandleUnexpectedException(this, x);
			}
    }

    /// <summary>
    /// Event handler - rangeGridControl ranges loaded
    /// </summary>
    /// <param name="rbm">Range bounds mode</param>
    /// <param name="ranges">Ranges</param>
    private void rangeGridControl1_RangesLoaded(RangeBoundsMode rbm, Range[] ranges)
    {
      try
      {
        // Set while updating, so the toolbar and grid events caused by SetClasses and InitRanges
        // are ignored; it is cleared before descriptionChanged runs.
        _initializing = true;

        _presentationDescription.RangeBoundsMode = rbm;
        this.rangeGridControl1.RangeBoundsMode = rbm;
        _toolbar.SetClasses(ranges.Length);

        this.rangeGridControl1.Ranges = ranges;
        this.rangeGridControl1.RangeStats = new int[rangeGridControl1.Ranges.Length];
        this.rangeGridControl1.InitRanges();
        this.cbColorCombinations.DisplayColorCount = ranges.Length;
        this.cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();
        
        _initializing = false;

        this._presentationDescription.Ranges = this.rangeGridControl1.Ranges;
        // Loaded ranges always get regenerated default legend texts here; a load through the
        // toolbar may overwrite them afterwards with the values stored in the file.
        descriptionChanged(true);
      }
      catch (Exception x)
      {
        GuiTools.HandleUnexpectedException(this, x);
      }
    }

    /// <summary>
    /// Gets min / max values
    /// </summary>
    /// <param name="minValue">Min value out var</param>
    /// <param name="maxValue">Max value out var</param>
    private void GetMinMaxValue(out decimal minValue, out decimal maxValue)
    {
    	// A one-class partition with the default mode is requested only to read the data's minimum
    	// and maximum.
    	RangeCalcMode dummyMode = new RangeCalcMode();
      CreateRangesResult lRanges = _container.GetPartition(1, dummyMode);
      minValue = lRanges.MinValue;
      maxValue = lRanges.MaxValue;
    }

    #region color combination events

    /// <summary>
    /// Handle color combination selecetd item changed event
    /// </summary>
    /// <param name="sender">Sender control</param>
    /// <param name="e">Event args</param>
    private void handle_cbColorCombinations_SelectionChangeCommitted(object sender, EventArgs e)
    {
      // All three color-combo events are handled the same way, by colorCombinationChanged.
      colorCombinationChanged();
    }

    /// <summary>
    /// Handle color combination comboBox selected colors reverted event
    /// </summary>
    /// <param name="sender">Sender control</param>
    /// <param name="e">Event args</param>
    private void handle_cbColorCombinations_SelectedColorsReverted(object sender, EventArgs e)
    {
      colorCombinationChanged();
    }

    /// <summary>
    /// Handle color combination transparency change
    /// </summary>
    /// <param name="sender">Sender control</param>
    /// <param name="e">Event args</param>
    private void handle_cbColorCombinations_TransparencyChanged(object sender, EventArgs e)
    {
      colorCombinationChanged();
    }

    #endregion

    #region help methods

    /// <summary>
    /// Set selected color combination to ranges
    /// </summary>
    /// <param name="ranges">Ranges</param>
    private void setSelectedColorCombinationToRanges(Range[] ranges)
    {
      // Loops over the combo's brushes, not the ranges, so it writes at most as many ranges as
      // brushes returned.
      RgBrush[] lBrushes = cbColorCombinations.GetSelectedBrushes();

      // sets the color of the ranges brushes
      for (int i = 0; i < lBrushes.Length; )
      {
        // set brush
        ranges[i].Brush = lBrushes[i];

        // symbol
        RgSymbol lSymbol = ranges[i].Symbol;
        // Symbols stop using their own color and take the brush's fore color; symbol and pen are
        // written back through the range setters after the change.
        lSymbol.UsesOriginalColor = false;
        lSymbol.Color = lBrushes[i].ForeColor;
        ranges[i].Symbol = lSymbol;

        // pen
        RgPen lPen = ranges[i].Pen;
        lPen.Color = lBrushes[i].ForeColor;
        ranges[i].Pen = lPen;

        ++i;
      }
		}

    /// <summary>
    /// Handle toggle color ramp direction
    /// </summary>
    /// <param name="sender">Sender control</param>
    /// <param name="e">Event args</param>
    private void rangeGridControl1_ToggleColorRampDirection(object sender, System.EventArgs e)
    {
      // Only reverses the color order of the combo's selection.
      cbColorCombinations.ReverseSelection();
    }

    #endregion

    #region public methods 

    /// <summary>
    /// Update presentation after columns changed
    /// </summary>
    /// <param name="layer">Layer to update</param>
    /// <returns>TRUE when with or without errors</returns>
    internal bool UpdateAfterColumnsChanged(Layer layer)
    {
      // is used in other maplayer
      if (!_mapLayer.Layer.Equals(layer))
        return true;

      // column was deleted
      if ((!_mapLayer.Layer.Columns.Exist(_presentationDescription.ColumnKey))
        || (!_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].IsNumeric))
      {
        // re-initialize
        return this.init(_container, _mapLayer, false);
      }
      // nothing has changed to this presentation
      else
      {
        // The list is rebuilt, and setting SelectedIndex below runs cbColumns_SelectedIndexChanged
        // with _initializing false. That handler saves the description through saveRanges and then
        // skips reloading, because the key is unchanged.
        this.initColumns();

        // set combobox position
        for (int i = 0; i < _columnKeys.Count; i++)
        {
          if ((string)_columnKeys[i] == _presentationDescription.ColumnKey)
            cbColumns.SelectedIndex = i;
        }
      }

      // True whenever the layer differs from this control's layer or the column is still valid;
      // the re-init branch returns init's result.
      return true;
    }

    #endregion public
  }
}
