/*
 * Lets the user set up a prism presentation for one map layer: pick a numeric column, split its
 * values into classes, colour the classes and set prism heights. Init loads the layer's stored
 * description, or builds default classes for the first numeric column, and then fills the column
 * list, toolbar, range grid, colour box and histogram. Toolbar, grid, colour-box, column-box,
 * slider and checkbox events all edit the shared _presentationDescription and finish in
 * descriptionChanged. descriptionChanged refreshes legend texts, the histogram and the heights,
 * reports the change to DirtyChecker and raises PrismPresentationDescriptionChanged. The
 * _initializing flag makes the handlers skip their work while the control itself rewrites the
 * grid.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Api;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Gui.ColorCombinations;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
  /// <summary>
  /// Steuerungselement für die Prismendarstellung.
  /// </summary>
  internal class PrismPresentationControl : UserControl {
    /// <summary>
    /// Handler for PrismPresentationDescriptionChanged; descriptionChanged always passes -1.
    /// </summary>
    public delegate void PositionAwareEventHandler(int position);

    /// <summary>
    /// Fired whenever the description changed; the position is the index of the changed range or -1.
    /// </summary>
    public event PositionAwareEventHandler PrismPresentationDescriptionChanged;


    /// <summary>
    /// Lists the numeric columns by display text; entry i belongs to the key at _columnKeys[i].
    /// </summary>
    private ComboBox cbColumns;
    private Label label2;
    private RangeGridControl rangeGridControl1;
    private ToolTip toolTip1;
    private CheckBox ckbSameHeight;
    private Label lblPrismHeight;
    private Label label1;
    private SliderControl scPrismHeight;
    private IContainer components;
    private MapLayer _mapLayer;
    private PrismPresentationDescription _presentationDescription;
    private UltraToolbarsManager ultraToolbarsManager1;
    private PresentationToolbar _toolbar;
    private ColorCombinationComboBox cbColorCombinations;
    private bool _histogramInitialized;
    /// <summary>
    /// Shows the value distribution. It is updated only after _histogramInitialized is set.
    /// </summary>
    private SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19.HistogramControl histogramControl;
    /// <summary>
    /// Distribution method that createRanges hands to MapLayer.CreateRanges; the toolbar's
    /// DistributionChanged event replaces it.
    /// </summary>
    private RangeCalcMode _distMode = RangeCalcMode.EqualDistance;
    /// <summary>
    /// Starts true, so the grid and column-box handlers ignore events raised during the first Init.
    /// changeRangeCount, rangeGridControl1_RangesLoaded and updateRangeObjectCounts set it again
    /// for the length of their batch updates.
    /// </summary>
    private bool _initializing = true;
    /// <summary>
    /// Column keys in the same order as cbColumns.Items, so the selected index maps to a key.
    /// </summary>
    private readonly ArrayList _columnKeys = new ArrayList();

    /// <summary>
    /// Empty unless initRanges found no numeric column; Init clears it on every call.
    /// </summary>
    private string _initializationErrorMessage = "";

    public string InitializationErrorMessage {
      get { return _initializationErrorMessage; }
    }

    /// <summary>
    /// Erzeugt ein neues Control.
    /// </summary>
    public PrismPresentationControl()
    {
      InitializeComponent();

      if (GuiManager.Instance == null) {
        // this is an error case that can only be encountered in the form editor.
        return;
      }

      // The event wiring below only runs at run time, when GuiManager.Instance exists.
      ultraToolbarsManager1.Style = GuiConstants.ContextMenuStyle;

      _toolbar.ButtonVisible_ShowDataDistribution = true;
      _toolbar.ButtonVisible_LegendSettings = true;

      _toolbar.LoadClicked += handle_toolbar_LoadRangesClicked;
      _toolbar.SaveClicked += handle_toolbar_SaveRangesClicked;
      _toolbar.DistributionChanged += handle_toolbar_DistributionChanged;
      _toolbar.ClassCountChanged += handle_toolbar_ClassCountChanged;
      _toolbar.RangeBoundsModeChanged += handle_toolbar_RangeBoundsModeChanged;
      _toolbar.ShowDataDistributionClicked += handle_toolbar_ShowDataDistributionClicked;

      cbColorCombinations.SelectionChangeCommitted += handle_cbColorCombinations_SelectionChangeCommitted;
      cbColorCombinations.SelectedColorsReverted += handle_cbColorCombinations_SelectedColorsReverted;
      cbColorCombinations.TransparencyChanged += handle_cbColorCombinations_TransparencyChanged;

      ckbSameHeight.CheckedChanged += handle_ckbSameHeight_CheckedChanged;

      _toolbar.SetLoadSaveMode(PresentationToolbar.LoadSaveMode.Ranges);
      // The histogram's visibility comes from a static flag on PresentationsControl_v13, so the
      // last toggle from the toolbar also applies here.
      histogramControl.Visible = PresentationsControl_v13.HistogramVisible;
    }

    public PresentationToolbar Toolbar
    {
      get { return _toolbar; }
    }

    /// <summary>
    /// Die Ebene, auf die sich die Darstellung bezieht.
    /// </summary>
    public MapLayer MapLayer
    {
      get { return _mapLayer; }
    }

    /// <summary>
    /// Die Parametrisierung der Darstellung.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public PrismPresentationDescription PresentationDescription
    {
      get { return _presentationDescription; }
      set {
        // The new description is always stored. The grid is rebuilt from it only once a layer is
        // set and Init has finished.
        _presentationDescription = value;
        if (_mapLayer != null && !_initializing) {
          rangeGridControl1.Ranges = new Range[_presentationDescription.Ranges.Length];
          for (int i = 0; i < rangeGridControl1.Ranges.Length; i++) {
            // The grid gets clones, so edits in the grid do not touch the description's own Range
            // objects until a handler copies the grid's array back.
            rangeGridControl1.Ranges[i] = (Range)_presentationDescription.Ranges[i].Clone();
          }
          rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
          rangeGridControl1.RangeStats = _mapLayer.CountObjectsInRanges(_presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
          rangeGridControl1.InitRanges();
          // Reports the replaced description to DirtyChecker so the dirty state matches it.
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

    public bool SameHeight {
      get { return ckbSameHeight.Checked; }
    }

    public int PrismHeight {
      get { return scPrismHeight.Value; }
    }

    /// <summary>
    /// Initialisiert das Control.
    /// </summary>
    /// <param name="mapLayer">Ebene, auf die sich die Darstellung bezieht.</param>
    /// <returns>true bei Erfolg, false bei einem Fehler.</returns>
    public bool Init(MapLayer mapLayer, bool showErrorMessage)
    {
      // DirtyChecker is off during setup, so the many intermediate description changes are not
      // taken as user edits. It is switched on again and given the finished description as its
      // baseline.
      DirtyChecker.IsActive = false;

      _histogramInitialized = false;
      _initializationErrorMessage = "";
      _mapLayer = mapLayer;
      rangeGridControl1.UnitString = "";

      // initRanges fixes the column key and the ranges, and initColumns and initGui then read
      // them. On failure the method returns at once, and DirtyChecker stays inactive.
      if (!initRanges(showErrorMessage)) {
        return false;
      }

      initColumns();
      initGui();
      _initializing = false;

      // Runs again after _initializing is cleared so the grid shows the ranges after the GUI
      // setup.
      rangeGridControl1.InitRanges();

      updateControlPositions();

      histogramControl.Visible = PresentationsControl_v13.HistogramVisible;
      // ExternalRangesChange is passed as the callback through which the histogram sends back
      // ranges edited there.
      histogramControl.Init(MapLayer, _presentationDescription, ExternalRangesChange);

      _histogramInitialized = true;

      DirtyChecker.IsActive = true;
      // Sets the finished description as the clean state that later DataChanged calls are compared
      // with.
      DirtyChecker.SetInitialData(mapLayer, _presentationDescription);

      return true;
    }

    public void UpdateDirtyState() {
      DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
    }

    /// <summary>
    /// Returns true when the change does not concern this layer or was handled. Otherwise it
    /// returns the result of a full Init.
    /// </summary>
    public bool UpdateAfterColumnsChanged(Layer layer) {

      // Is the caller's layer the same as ours? Then we are affected and have to update.
      if (!_mapLayer.Layer.Equals(layer)) {
        return true;
      }

      // If the shown column was removed or is no longer numeric, the whole presentation is built
      // again without a message box.
      if (!_mapLayer.Layer.Columns.Exist(_presentationDescription.ColumnKey) || !_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].IsNumeric) {
        // completely reinitialize the presentation.
        return Init(_mapLayer, false);
      }

      // our column is still existent, re-initialize the control and rebuild the column list.
      initColumns();
      for (int i = 0; i < _columnKeys.Count; i++) {
        if ((string)_columnKeys[i] == _presentationDescription.ColumnKey) {
          // Selecting the same key again runs cbColumns_SelectedIndexChanged. It stores the
          // description, but the column switch is skipped because the key is unchanged.
          cbColumns.SelectedIndex = i;
        }
      }

      return true;
    }

    /// <summary>
    /// Returns true when another map layer changed or either map layer is null. Otherwise only the
    /// object counts per class are recomputed.
    /// </summary>
    public bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer) {

      // Is the caller's map layer the same as ours? Then we are affected and have to update.
      if (mapLayer == null || _mapLayer == null || !_mapLayer.Equals(mapLayer)) {
        return true;
      }

      return updateRangeObjectCounts();
    }

    /// <summary>
    /// true if layer objects were added or deleted on the specified layer.
    /// </summary>
    /// <param name="layer"></param>
    /// <returns></returns>
    public bool UpdateAfterLayerObjectCountChanged(Layer layer) {

      // Is the caller's layer the same as ours? Then we are affected and have to update.
      if (layer == null || _mapLayer == null || !_mapLayer.Layer.Equals(layer)) {
        return true;
      }

      return updateRangeObjectCounts();
    }

    /// <summary>
    /// Takes ranges edited in the histogram. The array becomes both the description's and the
    /// grid's ranges, and the selected colour combination is painted over them first.
    /// </summary>
    public void ExternalRangesChange(Range[] changedRanges) {

      _presentationDescription.Ranges = changedRanges;
      // The colour count is set to the new class count before the brushes are taken, so
      // setSelectedColorCombinationToRanges covers every class.
      cbColorCombinations.DisplayColorCount = changedRanges.Length;
      setSelectedColorCombinationToRanges(changedRanges);
      _toolbar.SetClasses(changedRanges.Length);
      rangeGridControl1.Ranges = changedRanges;
      rangeGridControl1.RangeStats = _mapLayer.CountObjectsInRanges(_presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
      rangeGridControl1.InitRanges();
      descriptionChanged(true);
    }

    /// <summary>
    /// Stretches the grid down to just above the histogram, or above the colour box when the
    /// histogram is hidden, with a 4-pixel gap.
    /// </summary>
    private void updateControlPositions() {
      // The anchor is cleared while the size is set and then restored. The anchors then keep the
      // new size as their base when the control is resized. Example: histogram top 300 and grid
      // top 100 give a grid height of 196.
      rangeGridControl1.Anchor = AnchorStyles.None;
      
      if (PresentationsControl_v13.HistogramVisible) {
        rangeGridControl1.Size = new Size(rangeGridControl1.Width, histogramControl.Top - rangeGridControl1.Top - 4);
      } else {
        rangeGridControl1.Size = new Size(rangeGridControl1.Width, cbColorCombinations.Top - rangeGridControl1.Top - 4);
      }

      rangeGridControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
    }

    /// <summary>
    /// Returns true if any textbox has the focus. Required to check if any escape key stroke
    /// has to be handled by the host form or the control itself.
    /// </summary>
    /// <returns></returns>
    public bool HasAnyTextboxFocus() {

      // Reports only the grid's edit mode; no other text box is checked.
      return rangeGridControl1.IsInEditMode;
    }

    protected override void Dispose( bool disposing ) {
      if( disposing && components != null ) {
        components.Dispose();
      }

      if (disposing) cbColorCombinations.Dispose(); // else control remains in the application's memory
      base.Dispose( disposing );
    }

    /// <summary>
    /// Designer-built layout: creates the child controls, applies localized resources and connects
    /// the column-box, slider and grid events. The prism-height slider runs from 0 to 100 and
    /// starts at 15.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrismPresentationControl));
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnUniformly");
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnEqual");
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool3 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnNatural");
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool4 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BtnLogarithmic");
      this.cbColumns = new System.Windows.Forms.ComboBox();
      this.label2 = new System.Windows.Forms.Label();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.ckbSameHeight = new System.Windows.Forms.CheckBox();
      this.lblPrismHeight = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.scPrismHeight = new SymeLor.GeoMarketing.RegioControls.SliderControl();
      this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
      this.rangeGridControl1 = new SymeLor.GeoMarketing.Gui.RangeGridControl();
      this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
      this.cbColorCombinations = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
      this.histogramControl = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19.HistogramControl();
      ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
      this.SuspendLayout();
      // 
      // cbColumns
      // 
      resources.ApplyResources(this.cbColumns, "cbColumns");
      this.cbColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbColumns.Name = "cbColumns";
      this.cbColumns.SelectedIndexChanged += new System.EventHandler(this.cbColumns_SelectedIndexChanged);
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // ckbSameHeight
      // 
      resources.ApplyResources(this.ckbSameHeight, "ckbSameHeight");
      this.ckbSameHeight.Name = "ckbSameHeight";
      // 
      // lblPrismHeight
      // 
      resources.ApplyResources(this.lblPrismHeight, "lblPrismHeight");
      this.lblPrismHeight.Name = "lblPrismHeight";
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // scPrismHeight
      // 
      resources.ApplyResources(this.scPrismHeight, "scPrismHeight");
      this.scPrismHeight.BackColor = System.Drawing.Color.White;
      this.scPrismHeight.Border3DSide = System.Windows.Forms.Border3DSide.All;
      this.scPrismHeight.Border3DStyle = System.Windows.Forms.Border3DStyle.Flat;
      this.scPrismHeight.Maximum = 100;
      this.scPrismHeight.Minimum = 0;
      this.scPrismHeight.Name = "scPrismHeight";
      this.scPrismHeight.ShowToolTips = false;
      this.scPrismHeight.TickCount = 5;
      this.scPrismHeight.ToolTipSuffix = "";
      this.scPrismHeight.Value = 15;
      this.scPrismHeight.ValueChanged += new SymeLor.GeoMarketing.RegioControls.SliderControl.ValueChangedEventHandler(this.sliderControl1_ValueChanged);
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
      this.rangeGridControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.LowValueExclusive_HighValueInclusive;
      this.rangeGridControl1.Ranges = new SymeLor.GeoMarketing.Api.Range[0];
      this.rangeGridControl1.RangeStats = new int[0];
      this.rangeGridControl1.ShowContextMenu = false;
      this.rangeGridControl1.UnitString = "";
      this.rangeGridControl1.RangeChanged += new System.EventHandler(this.rangeGridControl1_RangeChanged);
      this.rangeGridControl1.PropertyChanged += new System.EventHandler(this.rangeGridControl1_PropertyChanged);
      this.rangeGridControl1.RangesLoaded += new SymeLor.GeoMarketing.Gui.RangeGridControl.RangesLoadedHandler(this.rangeGridControl1_RangesLoaded);
      this.rangeGridControl1.ToggleColorRampDirection += new System.EventHandler(this.rangeGridControl1_ToggleColorRampDirection);
      this.rangeGridControl1.Load += new System.EventHandler(this.rangeGridControl1_Load);
      //
      // ultraToolbarsManager1
      // 
      this.ultraToolbarsManager1.AlwaysShowMenusExpanded = Infragistics.Win.DefaultableBoolean.True;
      this.ultraToolbarsManager1.DesignerFlags = 1;
      this.ultraToolbarsManager1.DockWithinContainer = this;
      this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
      this.ultraToolbarsManager1.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.OfficeXP;
      resources.ApplyResources(buttonTool1.SharedPropsInternal, "buttonTool1.SharedPropsInternal");
      ((Infragistics.Shared.SubObjectBase)(buttonTool1)).ForceApplyResources = "SharedPropsInternal";
      resources.ApplyResources(buttonTool2.SharedPropsInternal, "buttonTool2.SharedPropsInternal");
      ((Infragistics.Shared.SubObjectBase)(buttonTool2)).ForceApplyResources = "SharedPropsInternal";
      resources.ApplyResources(buttonTool3.SharedPropsInternal, "buttonTool3.SharedPropsInternal");
      ((Infragistics.Shared.SubObjectBase)(buttonTool3)).ForceApplyResources = "SharedPropsInternal";
      resources.ApplyResources(buttonTool4.SharedPropsInternal, "buttonTool4.SharedPropsInternal");
      ((Infragistics.Shared.SubObjectBase)(buttonTool4)).ForceApplyResources = "SharedPropsInternal";
      this.ultraToolbarsManager1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool1,
            buttonTool2,
            buttonTool3,
            buttonTool4});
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
      // histogramControl
      // 
      resources.ApplyResources(this.histogramControl, "histogramControl");
      this.histogramControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.histogramControl.Name = "histogramControl";
      //
      // PrismPresentationControl
      //
      this.Controls.Add(this.histogramControl);
      this.Controls.Add(this.cbColorCombinations);
      this.Controls.Add(this.scPrismHeight);
      this.Controls.Add(this._toolbar);
      this.Controls.Add(this.ckbSameHeight);
      this.Controls.Add(this.lblPrismHeight);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.rangeGridControl1);
      this.Controls.Add(this.cbColumns);
      this.Controls.Add(this.label2);
      this.MinimumSize = new System.Drawing.Size(250, 160);
      this.Name = "PrismPresentationControl";
      resources.ApplyResources(this, "$this");
      ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
      this.ResumeLayout(false);
    }

    #region Private Methods

    /// <summary>
    /// Loads the ranges form the _mapLayer. _initializationError will have its value set here.
    /// </summary>
    /// <returns></returns>
    private bool initRanges(bool showErrorMessage) {

      // The map layer's stored description is the starting point. The three legend fonts are kept
      // aside so they can be put back after default ranges are built.
      _presentationDescription = _mapLayer.Presentations.Prism.GetDescription();
      RgFont titleFont = _presentationDescription.LegendTitleFont;
      RgFont subTitleFont = _presentationDescription.LegendSubtitleFont;
      RgFont rangeStringsFont = _presentationDescription.LegendRangeStringsFont;

      // A missing or non-numeric column is marked with the text of int.MinValue. That text is used
      // throughout as the "no column" marker.
      if( !_mapLayer.Layer.Columns.Exist(_presentationDescription.ColumnKey) || !_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].IsNumeric ) {
        _presentationDescription.ColumnKey = Convert.ToString(int.MinValue);
      }

      // With no usable column, the first floating-point or integer column is chosen and bounds
      // default to inclusive on both ends.
      if (_presentationDescription.ColumnKey == Convert.ToString(int.MinValue)) { // Initialize with default values from the Project
        // select first numeric column (temp and calc included)
        rangeGridControl1.RangeBoundsMode = RangeBoundsMode.LowValueInclusive_HighValueInclusive;
        _presentationDescription.RangeBoundsMode = RangeBoundsMode.LowValueInclusive_HighValueInclusive;

        for (int i = 0; i < _mapLayer.Layer.Columns.Count; i++) {
          if (_mapLayer.Layer.Columns[i].Type == LayerColumnType.FloatingPoint || _mapLayer.Layer.Columns[i].Type == LayerColumnType.Integer) {
            _presentationDescription.ColumnKey = _mapLayer.Layer.Columns[i].Key;
            break;
          }
        }

        // The marker is still set only if the layer has no numeric column. This is the only path
        // that returns false.
        if (_presentationDescription.ColumnKey == Convert.ToString(int.MinValue))
        {
          _initializationErrorMessage = GuiManager.StringTable.Get("NoNumericColumnFound",  _mapLayer.Layer.Name);

          if (showErrorMessage)
            MessageBox.Show(this, _initializationErrorMessage, GuiManager.StringTable.Get("NoNumericColumnFoundHeader"), MessageBoxButtons.OK);

          return false;
        }

        // ist eine PrismPresentationDescription in der Datenbank hinterlegt für
        // die selektierte Ebene&Spalte?
        PrismPresentationDescription rltemp = DialogManager.Instance.GetPrismPresentationDescription(_mapLayer.Layer.Key, _presentationDescription.ColumnKey);
        // DialogManager returns a description with the marker key when it holds none for this
        // layer and column.
        if (rltemp.ColumnKey != Convert.ToString(int.MinValue)) {
          _presentationDescription = rltemp;

          rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
          rangeGridControl1.Ranges = _presentationDescription.Ranges;
        }
        else {
          // Default classes: the count comes from the layer's object count, and each class gets a
          // solid brush from a default HLS colour ramp.
          rangeGridControl1.Ranges = new Range[GuiTools.GetPresentationClassCount(_mapLayer.Layer.ObjectCount)];
          Color[] rangeColors = ColorCombinationPalette.GetDefaultColorRampColors(rangeGridControl1.Ranges.Length, ColorRampType.CalcHls);
          for (int i = 0; i < rangeGridControl1.Ranges.Length; i++) {
            RgBrush brush = new RgBrush();
            brush.Type = RegioBrushType.Solid;
            brush.ForeColor = rangeColors[i];
            rangeGridControl1.Ranges[i] = new Range();
            rangeGridControl1.Ranges[i].Brush = brush;
          }

          // CreateRanges receives the column, the distribution mode, the bounds mode and the
          // brushed ranges. The same array then becomes the description's ranges.
          _mapLayer.CreateRanges(_presentationDescription.ColumnKey, _distMode, rangeGridControl1.RangeBoundsMode, rangeGridControl1.Ranges);
          _presentationDescription.RangeBoundsMode = rangeGridControl1.RangeBoundsMode;
          _presentationDescription.Ranges = rangeGridControl1.Ranges;

          // #129987 copy range font settings, which are initialized by maplayer
          _presentationDescription.LegendTitleFont = titleFont;
          _presentationDescription.LegendSubtitleFont = subTitleFont;
          _presentationDescription.LegendRangeStringsFont = rangeStringsFont;
        }
      }
      else {
        // A valid stored column keeps its stored ranges, given to the grid as clones.
        rangeGridControl1.Ranges = new Range[_presentationDescription.Ranges.Length];
        for (int i = 0; i < rangeGridControl1.Ranges.Length; i++) {
          rangeGridControl1.Ranges[i] = (Range)_presentationDescription.Ranges[i].Clone();
        }
        rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
      }

      // setting decimal places to 0 for integer columns
      if (_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].Type == LayerColumnType.Integer) {
        rangeGridControl1.DecimalPlaces = 0;
      }
      else {
        rangeGridControl1.DecimalPlaces = _mapLayer.Layer.Columns[_presentationDescription.ColumnKey].DecimalPlaces;
      }

      // Object counts per class are always computed against the current bounds mode, since that
      // mode decides which class a value on a boundary falls into.
      rangeGridControl1.RangeStats = _mapLayer.CountObjectsInRanges(_presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
      rangeGridControl1.InitRanges();

      cbColorCombinations.DisplayColorCount = rangeGridControl1.Ranges.Length;
      cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();

      // false keeps the legend texts as loaded. descriptionChanged still builds them again if
      // their count differs from the range count.
      descriptionChanged(false);

      return true;
    }

    /// <summary>
    /// Rebuilds the column list from scratch with the same filter initRanges uses. Clearing Items
    /// resets the selection, which the column handler ignores while SelectedItem is null.
    /// </summary>
    private void initColumns() {
      _columnKeys.Clear();
      cbColumns.Items.Clear();
      for (int i = 0; i < _mapLayer.Layer.Columns.Count; i++) {
        if (_mapLayer.Layer.Columns[i].Type == LayerColumnType.FloatingPoint || _mapLayer.Layer.Columns[i].Type == LayerColumnType.Integer) {
          _columnKeys.Add(_mapLayer.Layer.Columns[i].Key);
          cbColumns.Items.Add(_mapLayer.Layer.Columns[i].ToString());
        }
      }
    }

    private void initGui() {
      // Syncs the toolbar's class count and bounds mode with the grid.
      _toolbar.SetClasses(rangeGridControl1.Ranges.Length);
      _toolbar.SetRangeBoundsMode(rangeGridControl1.RangeBoundsMode);

      for (int i = 0; i < _columnKeys.Count; i++) {
        if ((string)_columnKeys[i] == _presentationDescription.ColumnKey) {
          cbColumns.SelectedIndex = i;
        }
      }

      Range[] ranges = rangeGridControl1.Ranges;

      // find range with lowValue != highValue & greatest difference, to derive maximum height from it
      double maxDif = -1.0;
      int maxIndex = -1;
      for (int i = 0; i < ranges.Length; i++) {
        if (maxDif < (double)System.Math.Abs(ranges[i].HighValue - ranges[i].LowValue)) {
          maxDif = (double)System.Math.Abs(ranges[i].HighValue - ranges[i].LowValue);
          maxIndex = i;
        }
      }

      // get prism height
      float prismHeight = -1f;
      bool looksLikeOnlyOneValueExists = false;
      for (int i = 0; i < _presentationDescription.Heights.Length; i++) {
        if (i > 0)
          if (prismHeight != _presentationDescription.Heights[i]) {
            looksLikeOnlyOneValueExists = true;
          }
        prismHeight = _presentationDescription.Heights[i];
      }
      // No positive last height: the checkbox is cleared and the slider reset to 10.
      if (prismHeight <= 0.0) {
        ckbSameHeight.Checked = false;
        scPrismHeight.Value = 10;
      }
      else {
        // The checkbox is ticked only when all heights are equal. Example: heights 15, 15, 15 tick
        // it; heights 5, 10, 15 clear it.
        ckbSameHeight.Checked = !looksLikeOnlyOneValueExists;
      }

      // a prism height is defined, for the range with maximum difference
      if (_presentationDescription.Heights.Length > maxIndex) {
        // Example: spans 10, 20, 30 with heights 5, 10, 15 give maxIndex 2 and a slider value of
        // 15.
        scPrismHeight.Value = (int)_presentationDescription.Heights[maxIndex];
      }
    }

    /// <summary>
    /// input parameter c is either message box, or control
    /// </summary>
    /// <param name="c"></param>
    /// <returns></returns>
    private Point getLocation(Control c) {
      // Starts at the mouse position and pulls it left and up when c would cross the right or
      // bottom screen edge. The margins are 50 and 75 pixels.
      Point p = MousePosition;
      if (p.X + c.Width > Screen.FromControl(this).Bounds.Right) {
        p.X = Screen.FromControl(this).Bounds.Right - (c.Width + 50);
      }

      if (p.Y + c.Height > Screen.FromControl(this).Bounds.Bottom) {
        p.Y = Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);
      }

      return p;
    }

    /// <summary>
    /// Erzeugt neue Wertebereiche unter anwendung der Klasseneinteilungsmethode (z.B. gleichvielekls) und der Klassengrenzenmethode (z.B. 10 Klassen)
    /// </summary>
    private void createRanges() {
      // The parent is disabled and shows a wait cursor while the classes are computed.
      if (this.Parent != null) {
        this.Parent.Enabled = false;
        this.Parent.Cursor = Cursors.WaitCursor; // #126716
      }

      // fill in RGRanges
      Range[] rgRanges = new Range[rangeGridControl1.Ranges.Length];
      // clone the object
      for (int i = 0; i < rangeGridControl1.Ranges.Length; i++) {
        // The classes are computed on clones of the current grid ranges. The grid's own array is
        // replaced only after CreateRanges returns.
        rgRanges[i] = (Range)rangeGridControl1.Ranges[i].Clone();
      }
      _mapLayer.CreateRanges(_presentationDescription.ColumnKey, _distMode, rangeGridControl1.RangeBoundsMode, rgRanges);
      _presentationDescription.Ranges = rgRanges;
      rangeGridControl1.Ranges = rgRanges;
      rangeGridControl1.RangeStats = _mapLayer.CountObjectsInRanges(_presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
      rangeGridControl1.InitRanges();

      if (this.Parent != null) {
        this.Parent.Enabled = true;
        this.Parent.Cursor = Cursors.Default; // #126716
      }
    }

    /// <summary>
    /// Derives one prism height per class and stores them in the description. All heights are 0
    /// when the spans are all 0.
    /// </summary>
    private void updateHeights() {
      Range[] rgRanges = _presentationDescription.Ranges;
      float[] heights = new float[rgRanges.Length];
      for (int i = 0; i < heights.Length; i++) {
        heights[i] = 0;
      }

      if (SameHeight == true) {
        for (int i = 0; i < rgRanges.Length; i++) {
          // Equal heights: every class gets the slider value.
          heights[i] = PrismHeight;
        }
      }
      else {
        double maxDif = -1.0;
        for (int i = 0; i < rgRanges.Length; i++) {
          if (maxDif < (double)System.Math.Abs(rgRanges[i].HighValue - rgRanges[i].LowValue)) {
            maxDif = (double)System.Math.Abs(rgRanges[i].HighValue - rgRanges[i].LowValue);
          }
        }
        if (maxDif > 0.0) {
          for (int i = 0; i < rgRanges.Length; i++) {
            // Otherwise heights scale with the class span, relative to the widest span. Example:
            // spans 10 and 30 with slider 20 give heights 6.67 and 20.
            heights[i] = (float)((double)System.Math.Abs(rgRanges[i].HighValue - rgRanges[i].LowValue) / maxDif) * PrismHeight;
          }
        }
      }
      _presentationDescription.Heights = heights;
    }

    #region Event-Handler

    private void cbColumns_SelectedIndexChanged(object sender, EventArgs e) {
      try {
        if (!_initializing && cbColumns.SelectedItem != null) {
          // The current description is stored under the old column key before switching, so coming
          // back to that column restores it.
          saveRanges();

          // Auswahl hat sich geändert: derzeit dargestellte Spalte ist _presentationDescription.ColumnKey
          if (_presentationDescription.ColumnKey != (string)_columnKeys[cbColumns.SelectedIndex]) {

            _presentationDescription.ColumnKey = (string)_columnKeys[cbColumns.SelectedIndex];

            // setting decimal places to 0 for integer columns
            if (_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].Type == LayerColumnType.Integer) {
              rangeGridControl1.DecimalPlaces = 0;
            }
            else {
              rangeGridControl1.DecimalPlaces = _mapLayer.Layer.Columns[_presentationDescription.ColumnKey].DecimalPlaces;
            }

            // ist eine PrismPresentationDescription in der Datenbank hinterlegt für
            // die selektierte Ebene&Spalte?
            PrismPresentationDescription rltemp = DialogManager.Instance.GetPrismPresentationDescription(_mapLayer.Layer.Key, _presentationDescription.ColumnKey);
            // A stored description for the new column replaces the current one, including its
            // bounds mode, which the toolbar is told about. Without one, classes are recomputed
            // with the current distribution mode.
            if (rltemp.ColumnKey != Convert.ToString(int.MinValue)) {
              _presentationDescription = rltemp;
              rangeGridControl1.RangeBoundsMode = _presentationDescription.RangeBoundsMode;
              _toolbar.SetRangeBoundsMode(rangeGridControl1.RangeBoundsMode);
              rangeGridControl1.Ranges = _presentationDescription.Ranges;
            }
            else {
              createRanges();
            }

            rangeGridControl1.RangeStats = _mapLayer.CountObjectsInRanges(_presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
            rangeGridControl1.InitRanges();

            cbColorCombinations.DisplayColorCount = rangeGridControl1.Ranges.Length;
            cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();

            _toolbar.SetClasses(rangeGridControl1.Ranges.Length);
            // true builds default legend texts for the new column's classes.
            descriptionChanged(true);
          }
        }
      }
      catch (Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void saveRanges() {
      // Stores the description in DialogManager under the layer and column key; the lookups in
      // initRanges and the column handler read it back.
      DialogManager.Instance.AddPrismPresentationDescription(_mapLayer.Layer.Key, _presentationDescription.ColumnKey, _presentationDescription);
    }

    /// <summary>
    /// Adds or removes classes around the grid's current row and keeps the other rows and their
    /// legend texts. Expects LegendRangeStrings to have an entry for every old range.
    /// </summary>
    private void changeRangeCount(int newRangeCount) {

      if (!_initializing) {

        // determine difference between old and new range count
        int diff = newRangeCount - rangeGridControl1.Ranges.Length;

        // max one row can be modified; anything else would create high volatility when user selects new row
        int rowWithFocus = rangeGridControl1.CurrentRow;
        // The focused row is clamped to the last index of the new count.
        if (rowWithFocus > newRangeCount - 1) {
          rowWithFocus = newRangeCount - 1;
        }

        Range[] newRanges = new Range[newRangeCount];
        string[] newRangeStrings = new string[newRangeCount];

        // did the range count change?
        if (diff > 0) {
          // fill up rows before [rowWithFocus + 1]
          for (int i = 0; i <= rowWithFocus; i++) {
            newRanges[i] = rangeGridControl1.Ranges[i];
            newRangeStrings[i] = _presentationDescription.LegendRangeStrings[i];
          }

          // fill up rows [rowWithFocus + 1, diff + 1> & [diff +1, newRangeCount>
          decimal step;
          // New rows split the gap between the focused row's high value and the next row's high
          // value. If the focused row is the last one, the step is 0 and the new rows are empty.
          if (rowWithFocus == rangeGridControl1.Ranges.Length - 1) {
            step = 0;
          }
          else {
            step = (rangeGridControl1.Ranges[rowWithFocus + 1].HighValue - rangeGridControl1.Ranges[rowWithFocus].HighValue) / (diff + 1);
          }

          for (int i = rowWithFocus + 1; i <= (rowWithFocus + diff); i++) {
            // New row k, counted from 1, spans focusHigh + (k-1)*step to focusHigh + k*step. It
            // copies the focused row's brush, symbol and pen and has an empty legend text.
            Range rgR = new Range(rangeGridControl1.Ranges[rowWithFocus].HighValue + (i - 1 - rowWithFocus) * step, rangeGridControl1.Ranges[rowWithFocus].HighValue + (i - rowWithFocus) * step);
            rgR.Brush = new RgBrush(rangeGridControl1.Ranges[rowWithFocus].Brush);
            rgR.Symbol = (RgSymbol)rangeGridControl1.Ranges[rowWithFocus].Symbol.Clone();
            rgR.Pen = new RgPen(rangeGridControl1.Ranges[rowWithFocus].Pen);
            newRanges[i] = rgR;
            newRangeStrings[i] = "";
          }

          // Example: ranges [0,10], [10,40], [40,50], focus 0, new count 5, diff 2, step 10. The
          // result is [0,10], [10,20], [20,30], then old row 1 with low 30, then old row 2.
          if (rowWithFocus + diff + 1 < newRangeCount) {
            // fill up remaining rows
            Range rgRow = rangeGridControl1.Ranges[rowWithFocus + 1];
            rgRow.LowValue = rangeGridControl1.Ranges[rowWithFocus].HighValue + diff * step;
            newRanges[rowWithFocus + diff + 1] = rgRow;
            newRangeStrings[rowWithFocus + diff + 1] = _presentationDescription.LegendRangeStrings[rowWithFocus + 1];
            for (int i = rowWithFocus + diff + 2; i < newRangeCount; i++) {
              newRanges[i] = rangeGridControl1.Ranges[i - diff];
              newRangeStrings[i] = _presentationDescription.LegendRangeStrings[i - diff];
            }
          }
        }
        else if (diff < 0) {
          // #112848
          // fill up rows before [rowWithFocus + 1]
          decimal lowValueFirstRow = rangeGridControl1.Ranges[0].LowValue;
          for (int i = 0; i < rowWithFocus; i++) {
            newRanges[i] = rangeGridControl1.Ranges[i];
            newRangeStrings[i] = _presentationDescription.LegendRangeStrings[i];
          }

          // fill rows [rowWithFocus + 1, newRangeCount>
          int j = System.Math.Max(rowWithFocus, 0) - diff;
          if (j < rangeGridControl1.Ranges.Length) {
            if ((j + diff) == 0) {
              newRanges[j + diff] = rangeGridControl1.Ranges[j];
              newRanges[j + diff].LowValue = lowValueFirstRow;
            }
            else {
              newRanges[j + diff] = rangeGridControl1.Ranges[j];
              newRanges[j + diff].LowValue = rangeGridControl1.Ranges[j - 1].HighValue;
            }
            newRangeStrings[j + diff] = _presentationDescription.LegendRangeStrings[j];
            j++;
            for (; j < rangeGridControl1.Ranges.Length; j++) {
              newRanges[j + diff] = rangeGridControl1.Ranges[j];
              newRangeStrings[j + diff] = _presentationDescription.LegendRangeStrings[j];
            }
          }
        }

        // _initializing suppresses grid events while the new ranges are installed.
        _initializing = true;
        cbColorCombinations.DisplayColorCount = newRanges.Length;
        // The colour count must match the new class count before the selected brushes are applied.
        setSelectedColorCombinationToRanges(newRanges);
        rangeGridControl1.Ranges = newRanges;
        rangeGridControl1.RangeStats = _mapLayer.CountObjectsInRanges(_presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
        rangeGridControl1.InitRanges();

        // Legend texts are stored only after the grid update. The caller then copies the grid's
        // ranges into the description.
        _presentationDescription.LegendRangeStrings = newRangeStrings;
        _initializing = false;
      }
    }

    private void rangeGridControl1_RangeChanged(object sender, EventArgs e) {
      try {
        if (!_initializing) {
          // Recomputes the object counts after the user edited a bound; only the counts in the
          // grid are refreshed.
          rangeGridControl1.RangeStats = _mapLayer.CountObjectsInRanges(_presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
          rangeGridControl1.InitRangeStats();
          _presentationDescription.Ranges = rangeGridControl1.Ranges;
          descriptionChanged(true);
        }
      }
      catch (Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void sliderControl1_ValueChanged(int Value) {
      try {
        lblPrismHeight.Text = Value.ToString() + "%";
        // The slider value goes into the heights through updateHeights inside descriptionChanged.
        descriptionChanged(false);
      }
      catch (Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// refreshes the legend texts if required, the histogram, the prism heights
    /// and the dirty state after the presentation description changed
    /// </summary>
    private void descriptionChanged(bool setDefaultLegendText) {

      if (setDefaultLegendText) {
        // Default legend texts are built from the current ranges, replacing the description
        // object.
        _presentationDescription = _mapLayer.Presentations.Prism.GetDefaultLegendTexts(_presentationDescription);
      }
      if (_presentationDescription.LegendRangeStrings.Length != _presentationDescription.Ranges.Length) {
        // it is possible that switching the nominal column is called twice in a row at program start/first use
        // The second call may come across with invalid data, which the default
        // legend generation system can't handle. As a workaround, we just do the regeneration here.
        _presentationDescription = _mapLayer.Presentations.Prism.GetDefaultLegendTexts(_presentationDescription);
      }

      // Before Init finishes, the histogram has no description yet and is skipped.
      if (_histogramInitialized) {
        histogramControl.DescriptionChanged(_presentationDescription);
      }

      // Heights are built again on every change, so they always follow the current ranges,
      // checkbox and slider.
      updateHeights();
      DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
      if (PrismPresentationDescriptionChanged != null)
        PrismPresentationDescriptionChanged(-1);
    }

    private void colorCombinationChanged() {
     
      // The colour box's selected brushes are applied to the grid's ranges, which then become the
      // description's ranges.
      setSelectedColorCombinationToRanges(rangeGridControl1.Ranges);
      rangeGridControl1.InitRanges();
      rangeGridControl1.Refresh();
      _presentationDescription.Ranges = rangeGridControl1.Ranges;
      descriptionChanged(false);
    }

    private void rangeGridControl1_Load(object sender, EventArgs e) {
      try {
        if (!_initializing) {
          // Copies the grid's ranges into the description when the grid raises Load after
          // initialization.
          _presentationDescription.Ranges = rangeGridControl1.Ranges;
          descriptionChanged(true);
        }
      }
      catch (Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// Toggling equal heights only changes the heights, so legend texts are kept.
    /// </summary>
    private void handle_ckbSameHeight_CheckedChanged(object sender, EventArgs e) {
      descriptionChanged(false);
    }

    #region Toolbar Event-Handler
    private void handle_toolbar_LoadRangesClicked(object sender, EventArgs e) {
      try {
        // The grid opens the file and hands back the stream, or null when nothing was chosen. The
        // legend settings are read after the grid's own part of the file.
        FileStream strmRanges = rangeGridControl1.LoadRangesFromFile();
        if (strmRanges != null) {
          using (strmRanges) {
            try {
              // The values are read back in the exact order the save handler writes them. Any
              // failure while reading is swallowed, and the fields read so far keep their new
              // values.
              BinaryFormatter formatter = new BinaryFormatter();
              formatter.Binder = new StarDistControl.LegendSettingsBinder();

              _presentationDescription.LegendColumns = (int)formatter.Deserialize(strmRanges);
              _presentationDescription.LegendRangeStrings = (string[])formatter.Deserialize(strmRanges);
              _presentationDescription.LegendRangeStringsFont = (RgFont)formatter.Deserialize(strmRanges);
              _presentationDescription.LegendSubtitle = (string)formatter.Deserialize(strmRanges);
              _presentationDescription.LegendSubtitleFont = (RgFont)formatter.Deserialize(strmRanges);
              _presentationDescription.LegendTitle = (string)formatter.Deserialize(strmRanges);
              _presentationDescription.LegendTitleFont = (RgFont)formatter.Deserialize(strmRanges);
              _presentationDescription.UseDefaultLegendText = (bool)formatter.Deserialize(strmRanges);
              _presentationDescription.ShowLegendObjectCounts = (bool)formatter.Deserialize(strmRanges);
            }
            catch { }
          }
        }

        // Legend texts are built again only when the loaded settings ask for default texts.
        descriptionChanged(_presentationDescription.UseDefaultLegendText);
      }
      catch (Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void handle_toolbar_SaveRangesClicked(object sender, EventArgs e) {
      try {
        // The grid writes its ranges first. The nine legend values follow in the same order that
        // the load handler reads them.
        FileStream strmRanges = rangeGridControl1.SaveRangesToFile();
        if (strmRanges != null) {
          using (strmRanges) {
            BinaryFormatter formatter = new BinaryFormatter();

            formatter.Serialize(strmRanges, _presentationDescription.LegendColumns);
            formatter.Serialize(strmRanges, _presentationDescription.LegendRangeStrings);
            formatter.Serialize(strmRanges, _presentationDescription.LegendRangeStringsFont);
            formatter.Serialize(strmRanges, _presentationDescription.LegendSubtitle);
            formatter.Serialize(strmRanges, _presentationDescription.LegendSubtitleFont);
            formatter.Serialize(strmRanges, _presentationDescription.LegendTitle);
            formatter.Serialize(strmRanges, _presentationDescription.LegendTitleFont);
            formatter.Serialize(strmRanges, _presentationDescription.UseDefaultLegendText);
            formatter.Serialize(strmRanges, _presentationDescription.ShowLegendObjectCounts);
          }
        }
      }
      catch (Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void handle_toolbar_ClassCountChanged(int pos) {
      try {
        // pos is the new class count from the toolbar.
        changeRangeCount(pos);
        _presentationDescription.Ranges = rangeGridControl1.Ranges;
        descriptionChanged(true);
      }
      catch (Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void handle_toolbar_RangeBoundsModeChanged(RangeBoundsMode rbm) {
      try {
        // A new bounds mode moves boundary values between classes, so the counts are recomputed.
        rangeGridControl1.RangeBoundsMode = rbm;
        rangeGridControl1.RangeStats = _mapLayer.CountObjectsInRanges(_presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
        rangeGridControl1.InitRanges();
        _presentationDescription.RangeBoundsMode = rangeGridControl1.RangeBoundsMode;
        descriptionChanged(true);
      }
      catch (Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void handle_toolbar_DistributionChanged(RangeCalcMode dm) {
      try {
        // A new distribution method always recomputes all class bounds.
        _distMode = dm;
        createRanges();
        descriptionChanged(true);
      }
      catch (Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void handle_toolbar_ShowDataDistributionClicked(object sender, EventArgs e) {

      // Toggles the shared flag on PresentationsControl_v13 and this control's histogram, then
      // resizes the grid to fill the freed or taken space.
      if (PresentationsControl_v13.HistogramVisible) {
        PresentationsControl_v13.HistogramVisible = false;
        histogramControl.Visible = false;
      }
      else {
        PresentationsControl_v13.HistogramVisible = true;
        histogramControl.Visible = true;
      }

      updateControlPositions();
    }
    #endregion // Toolbar
    #region RangeGridControl Event-Handler
    private void rangeGridControl1_PropertyChanged(object sender, EventArgs e) {
      try {
        if (!_initializing) {
          // Covers style edits in the grid. The colour box is synced with the grid's brushes, and
          // legend texts are left alone.
          _presentationDescription.Ranges = rangeGridControl1.Ranges;
          cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();
          descriptionChanged(false);
        }
      }
      catch (Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void rangeGridControl1_RangesLoaded(RangeBoundsMode rbm, Range[] ranges) {
      try {
        // _initializing suppresses the grid events raised by the batch of updates below. It is
        // cleared before the final sync so that descriptionChanged sees a consistent state.
        _initializing = true;
        _presentationDescription.RangeBoundsMode = rbm;
        rangeGridControl1.RangeBoundsMode = rbm;

        // The loaded class count may differ, so the toolbar and colour box follow it.
        _toolbar.SetClasses(ranges.Length);
        rangeGridControl1.Ranges = ranges;
        rangeGridControl1.RangeStats = _mapLayer.CountObjectsInRanges(_presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
        rangeGridControl1.InitRanges();
        cbColorCombinations.DisplayColorCount = ranges.Length;
        cbColorCombinations.SelectedObject = rangeGridControl1.GetBrushes();
        _initializing = false;
        _presentationDescription.Ranges = rangeGridControl1.Ranges;
        descriptionChanged(true);
      }
      catch (Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }
    #endregion // RangeGridControl

    private void handle_cbColorCombinations_SelectionChangeCommitted(object sender, EventArgs e) {
      colorCombinationChanged();
    }

    private void handle_cbColorCombinations_SelectedColorsReverted(object sender, EventArgs e) {
      colorCombinationChanged();
    }

    private void handle_cbColorCombinations_TransparencyChanged(object sender, EventArgs e) {
      colorCombinationChanged();
    }

    private void setSelectedColorCombinationToRanges(Range[] ranges)
    {
      // Assigns brush i of the selected combination to range i. The symbol and pen of that range
      // are recoloured to the brush's fore colour and written back. Needs at least as many ranges
      // as selected brushes, which the callers ensure by setting DisplayColorCount first.
      RgBrush[] selectedBrushes = cbColorCombinations.GetSelectedBrushes();

      for (int i = 0; i < selectedBrushes.Length; i++)
      {
        ranges[i].Brush = selectedBrushes[i];

        RgSymbol symbol = ranges[i].Symbol;
        // The symbol then uses the class colour instead of its own colour.
        symbol.UsesOriginalColor = false;
        symbol.Color = selectedBrushes[i].ForeColor;
        ranges[i].Symbol = symbol;

        RgPen pen = ranges[i].Pen;
        pen.Color = selectedBrushes[i].ForeColor;
        ranges[i].Pen = pen;
      }
    }

    private void rangeGridControl1_ToggleColorRampDirection(object sender, EventArgs e) {
      // Reverses the selected combination in the colour box. Whether that reaches the ranges
      // depends on the events the box raises.
      cbColorCombinations.ReverseSelection();
    }

    /// <summary>
    /// Updates the current presentation after data is changed. For instance to respected filtered objects.
    /// </summary>
    /// <returns></returns>
    private bool updateRangeObjectCounts() {
      // if any data is changed and the column has been changed and there is no reinit, the stat are smaller
      try {
        // Recomputes only the object counts, for example after a filter or objects changed.
        // _initializing keeps grid events from reaching the description, and the finally block
        // always clears it again.
        _initializing = true;
        rangeGridControl1.RangeStats = _mapLayer.CountObjectsInRanges(_presentationDescription.ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
        rangeGridControl1.InitRanges();
        return true;
      }
      catch (Exception) {
        // Any exception while counting becomes false for the caller.
        return false;
      }
      finally {
        _initializing = false;
      }
    }

    #endregion
    #endregion

  }
}
