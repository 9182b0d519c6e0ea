/*
 * Lets the user split a map layer's objects into value ranges over one numeric column and give
 * each range a symbol, brush and pen. Edits from the toolbar, color-combination box, range grid,
 * sizing manager and histogram all feed one SimplePresentationDescription. Most methods use
 * _mapLayer, so Init must run first: it loads the description, builds ranges in initRanges, sets
 * up the sizing manager, fills the column list and clears _initializing. Whenever ranges or bounds
 * mode change, object counts are recomputed with CountObjectsInRanges, and descriptionChanged
 * reports the result to the histogram, DirtyChecker and SymbolPresentationDescriptionChanged.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.ColorCombinations;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	#region class SymbolPresentationControl

	internal class SymbolPresentationControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Receives the index of the changed range; every raise shown in this class passes -1.
		/// </summary>
		public delegate void PositionAwareEventHandler(int position);

		/// <summary>
		/// Fired whenever the description changed; the position is the index of the changed range or -1.
		/// </summary>
		public event PositionAwareEventHandler SymbolPresentationDescriptionChanged;

		/// <summary>
		/// Holds the working Range array; most handlers read and replace Ranges here and then copy
		/// them into the description.
		/// </summary>
		private RangeGridControl rangeGridControl1;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cbColumns;
		private System.ComponentModel.IContainer components;

		private MapLayer _mapLayer = null;
		private PresentationToolbar _toolbar = null;
		private ColorCombinationComboBox cbColorCombinations;
		/// <summary>
		/// Never shown to the user; its location and size only tell the sizing manager where to
		/// create its own controls.
		/// </summary>
		private System.Windows.Forms.ComboBox cmbDummy;
		/// <summary>
		/// Stays false until Init has handed the description to the histogram, so
		/// descriptionChanged does not call the histogram earlier.
		/// </summary>
		private bool _histogramInitialized;
		private CommonControls.v19.HistogramControl histogramControl;
		/// <summary>
		/// Calculation mode passed to CreateRanges; the toolbar's distribution button changes it.
		/// </summary>
		private RangeCalcMode _distMode = RangeCalcMode.Natural;
		/// <summary>
		/// True from construction until Init finishes, and set again while ranges are changed in
		/// code, so grid and column-box handlers ignore the events this causes.
		/// </summary>
		private bool _initializing = true;
		/// <summary>
		/// Parallel to cbColumns.Items: index i of the combo box maps to the column key at index i
		/// here.
		/// </summary>
		private ArrayList _columnKeys = new ArrayList();
#pragma warning disable 414
		/// <summary>
		/// Replaced by the layer's stored description in Init; until then it is only the default.
		/// </summary>
		private SimplePresentationDescription _presentationDescription = SimplePresentationDescription.CreateDefault();
		private SizingManager _sizingManager = new SizingManager();

		public string InitializationErrorMessage
		{
			get { return _initializationErrorMessage; }
		}
		private string _initializationErrorMessage = "";
#pragma warning restore 414

		/// <summary>
		/// When GuiManager.Instance is null the constructor stops after building the child
		/// controls, so no toolbar, color-box or sizing-manager handlers are wired.
		/// </summary>
		public SymbolPresentationControl()
		{
			InitializeComponent();

			if (GuiManager.Instance == null)
				return;

			_toolbar.ButtonVisible_EqualAttributes = true;
			_toolbar.ButtonVisible_ShowHideLayerObjects = true;
			_toolbar.ButtonVisible_ShowDataDistribution = true;
			_toolbar.ButtonVisible_LegendSettings = true;

			_toolbar.SetAttributeType(PresentationToolbar.AttributeType.Symbol);
			_toolbar.LoadClicked += new System.EventHandler(handle_toolbar_LoadRangesClicked);
			_toolbar.SaveClicked += new System.EventHandler(handle_toolbar_SaveRangesClicked);
			_toolbar.DistributionChanged += new PresentationToolbar.DistModeEventHandler(handle_toolbar_DistributionChanged);
			_toolbar.ClassCountChanged += new PresentationToolbar.ValueEventHandler(handle_toolbar_ClassCountChanged);
			_toolbar.RangeBoundsModeChanged += new PresentationToolbar.BoundsEventHandler(handle_toolbar_RangeBoundsModeChanged);
			_toolbar.EqualAttributesClicked += new System.EventHandler(handle_toolbar_EqualAttributesClicked);
			_toolbar.ShowHideLayerObjectsClicked += new System.EventHandler(handle_toolbar_ShowHideLayerObjectsClicked);
			_toolbar.ShowDataDistributionClicked += new System.EventHandler(handle_toolbar_ShowDataDistributionClicked);
			cbColorCombinations.SelectionChangeCommitted += new System.EventHandler(handle_cbColorCombinations_SelectionChangeCommitted);
			cbColorCombinations.SelectedColorsReverted += new System.EventHandler(handle_cbColorCombinations_SelectedColorsReverted);
			cbColorCombinations.TransparencyChanged += new System.EventHandler(handle_cbColorCombinations_TransparencyChanged);
			histogramControl.LocationChanged += new System.EventHandler(handle_histogramControl_LocationChanged);

			_toolbar.SetLoadSaveMode(PresentationToolbar.LoadSaveMode.Ranges);
			_sizingManager.BeforeSetSizesToRanges = new SizingManager.BeforeSetSizesToRangesDelegate(sizingManager_BeforeSetSizesToRanges);
			_sizingManager.AfterSetSizes = new SizingManager.AfterSetSizesDelegate(sizingManager_AfterSetSizes);
			_sizingManager.AfterSizingModeChanged = new SizingManager.AfterSizingModeChangedDelegate(sizingManager_AfterSizingModeChanged);

			// The sizing manager's controls take the place of cmbDummy, which is hidden below.
			_sizingManager.CreateControls(this, cmbDummy.Location, cmbDummy.Size);

			// Replaces the "RgBrush" value given in InitializeComponent.
			rangeGridControl1.LayerMode = "RgSymbol";

			histogramControl.Visible = PresentationsControl_v13.HistogramVisible;
			this.cmbDummy.Visible = false;
		}

		public AttributeSizingInfo SizingInfo
		{
			get { return _sizingManager.SizingInfo; }
		}

#pragma warning disable 414
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SimplePresentationDescription SymbolPresentationDescription
		{
			get { return this._presentationDescription; }
			set
			{
				// The value is always stored, but the grid is refreshed only after Init has set a
				// layer and cleared _initializing.
				this._presentationDescription = value;
				if (this._mapLayer != null && !this._initializing)
				{
					// Each range is cloned into a new array, so later grid edits do not reach the
					// array of the assigned description.
					this.rangeGridControl1.Ranges = new Range[this._presentationDescription.Ranges.Length];
					for (int i = 0; i < this.rangeGridControl1.Ranges.Length; i++)
						this.rangeGridControl1.Ranges[i] = (Range)this._presentationDescription.Ranges[i].Clone();
					this.rangeGridControl1.RangeBoundsMode = this._presentationDescription.RangeBoundsMode;
					this.rangeGridControl1.RangeStats = this._mapLayer.CountObjectsInRanges
						(this._presentationDescription.ColumnKey, this.rangeGridControl1.Ranges, this.rangeGridControl1.RangeBoundsMode);
					this.rangeGridControl1.InitRanges();
					this._sizingManager.SetAttributes(this.rangeGridControl1.GetSymbols());
					// Only DirtyChecker is told; neither the legend texts nor
					// SymbolPresentationDescriptionChanged are touched here.
					DirtyChecker.DataChanged_Symbols(this._mapLayer, this._presentationDescription);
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
			get { return this._sizingManager.SizingInfo.Mode == AttributeSizingMode.Equal; }
		}

		/// <summary>
		/// The equal size of the sizing manager.
		/// </summary>
		public float SymbolSize
		{
			get
			{
				float equalSize, fromScale, toScale;
				// The manager returns three values; only the equal size is read here.
				this._sizingManager.GetScalerValues(out equalSize, out fromScale, out toScale);
				return equalSize;
			}
			set
			{
				float equalSize, fromScale, toScale;
				// The current scale bounds are read first so they are written back unchanged and
				// only the equal size changes.
				this._sizingManager.GetScalerValues(out equalSize, out fromScale, out toScale);
				this._sizingManager.SetScalerValues(value, fromScale, toScale);
			}
		}

		[Browsable(false)]
		public MapLayer MapLayer
		{
			get { return this._mapLayer; }
		}

		public PresentationToolbar Toolbar
		{
			get { return this._toolbar; }
		}
#pragma warning restore 414

		public bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			DirtyChecker.IsActive = false;

			this._histogramInitialized = false;
			this._initializationErrorMessage = "";

			this._mapLayer = mapLayer;

			AttributeSizingInfo missingValuesSizingInfo;
			// The missing-values sizing info from the layer is passed to the sizing manager and
			// DirtyChecker below.
			this._presentationDescription = this._mapLayer.Presentations.Symbol.GetDescription(out missingValuesSizingInfo);

			rangeGridControl1.UnitString = "";

			updateControlPositions();

			// Fails only when the layer has no Integer or Decimal column; the rest of the setup is
			// then skipped.
			if (!this.initRanges(showErrorMessage))
				return false;

			AttributeSizingMode[] availableAttributeSizingModes = null;
			// Only HighResoChoro layers offer NoSizing in addition to the three scaled modes.
			if (this._mapLayer.Layer.Type == LayerType.HighResoChoro)
			{
				availableAttributeSizingModes = new AttributeSizingMode[]
				{
					AttributeSizingMode.NoSizing,
					AttributeSizingMode.AttributeScaled,
					AttributeSizingMode.Arithmetic,
					AttributeSizingMode.Geometric
				};
			}
			else
			{
				availableAttributeSizingModes = new AttributeSizingMode[]
				{
					AttributeSizingMode.AttributeScaled,
					AttributeSizingMode.Arithmetic,
					AttributeSizingMode.Geometric
				};
			}
			_sizingManager.Init
				(
					this._presentationDescription.GetSymbols(),
					availableAttributeSizingModes,
					missingValuesSizingInfo
				);

			this.initColumns();
			this.initGui();

			// Cleared only after initGui has set cbColumns.SelectedIndex, so the column handler
			// this triggers returns early instead of saving and rebuilding ranges.
			this._initializing = false;
			this.rangeGridControl1.InitRanges();

			histogramControl.Visible = PresentationsControl_v13.HistogramVisible;
			// ExternalRangesChange is the callback through which histogram edits come back into
			// this control.
			histogramControl.Init(MapLayer,_presentationDescription,ExternalRangesChange,true);
			_histogramInitialized = true;

			DirtyChecker.IsActive = true;
			DirtyChecker.SetInitialData_Symbols
				(
					mapLayer,
					this._presentationDescription,
					missingValuesSizingInfo
				);

			return true;
		}

		public void UpdateDirtyState()
		{
			DirtyChecker.DataChanged_Symbols
				(
					this._mapLayer,
					this._presentationDescription
				);
		}

		public bool HasAnyTextboxFocus()
		{
			return (this._sizingManager.HasAnyTextboxFocus() || this.rangeGridControl1.IsInEditMode);
		}
		public bool UpdateAfterColumnsChanged(Layer layer)
		{
			// Notifications for other layers are ignored and count as success.
			if (!this._mapLayer.Layer.Equals(layer))
				return true;

			// If the shown column was removed or is no longer numeric, the whole control is
			// rebuilt without showing a message box.
			if (!this._mapLayer.Layer.Columns.Exist(this._presentationDescription.ColumnKey) ||
				!this._mapLayer.Layer.Columns[this._presentationDescription.ColumnKey].IsNumeric)
				return this.Init(this._mapLayer, false);

			initColumns();
			// Reselecting fires cbColumns_SelectedIndexChanged, which saves the current
			// description and then finds the key unchanged, so ranges stay as they are.
			for (int i = 0; i < _columnKeys.Count; ++i)
				if ((string)_columnKeys[i] == this._presentationDescription.ColumnKey)
					cbColumns.SelectedIndex = i;

			return true;
		}

		public bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
		{
			// A null layer, an uninitialized control or another layer is not an error and returns
			// true.
			if ((mapLayer == null) || (this._mapLayer == null) || (!(this._mapLayer.Equals(mapLayer))))
				return true;

			return this.updateRangeObjectCounts();
		}

		public bool UpdateAfterLayerObjectCountChanged(Layer layer)
		{
			if ((layer == null) || (this._mapLayer == null) || (!(this._mapLayer.Layer.Equals(layer))))
				return true;

			return this.updateRangeObjectCounts();
		}

		public void ExternalRangesChange(Range[] changedRanges)
		{
			// The array from the histogram is used as is for both the description and the grid, so
			// both share the same Range objects.
			this._presentationDescription.Ranges = changedRanges;
			cbColorCombinations.DisplayColorCount = changedRanges.Length;
			// The selected color combination is written onto the new ranges, so histogram edits
			// keep the palette colors.
			setSelectedColorCombinationToRanges(changedRanges);
			this._toolbar.SetClasses(changedRanges.Length);
			this.rangeGridControl1.Ranges = changedRanges;
			this.rangeGridControl1.RangeStats = this._mapLayer.CountObjectsInRanges		
				(this._presentationDescription.ColumnKey, this.rangeGridControl1.Ranges, this.rangeGridControl1.RangeBoundsMode);
			rangeGridControl1.InitRanges();
			this._sizingManager.SetAttributes(this.rangeGridControl1.GetSymbols());
			// Passing true regenerates the default legend texts for the new bounds.
			this.descriptionChanged(true);
		}

		#region dispose, InitializeComponent

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
					components.Dispose();
			}
			// The color combo box is disposed here in addition to the components container.
			if (disposing) cbColorCombinations.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymbolPresentationControl));
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label2 = new System.Windows.Forms.Label();
            this.cbColumns = new System.Windows.Forms.ComboBox();
            this.cbColorCombinations = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
            this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
            this.rangeGridControl1 = new SymeLor.GeoMarketing.Gui.RangeGridControl();
            this.cmbDummy = new System.Windows.Forms.ComboBox();
            this.histogramControl = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19.HistogramControl();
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
            // rangeGridControl1
            // 
            resources.ApplyResources(this.rangeGridControl1, "rangeGridControl1");
            this.rangeGridControl1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rangeGridControl1.DecimalPlaces = -1;
            this.rangeGridControl1.LayerMode = "RgBrush";
            this.rangeGridControl1.Name = "rangeGridControl1";
            this.rangeGridControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.LowValueInclusiveHighValueInclusive;
            this.rangeGridControl1.Ranges = new SymeLor.GeoMarketing.Api.Range[0];
            this.rangeGridControl1.RangeStats = new int[0];
            this.rangeGridControl1.ShowContextMenu = false;
            this.rangeGridControl1.UnitString = "";
            this.rangeGridControl1.RangeChanged += new System.EventHandler(this.rangeGridControl1_RangeChanged);
            this.rangeGridControl1.PropertyChanged += new System.EventHandler(this.rangeGridControl1_PropertyChanged);
            this.rangeGridControl1.RangesLoaded += new SymeLor.GeoMarketing.Gui.RangeGridControl.RangesLoadedHandler(this.rangeGridControl1_RangesLoaded);
            this.rangeGridControl1.ToggleColorRampDirection += new System.EventHandler(this.rangeGridControl1_ToggleColorRampDirection);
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
            // SymbolPresentationControl
            // 
            this.Controls.Add(this.histogramControl);
            this.Controls.Add(this.cmbDummy);
            this.Controls.Add(this.cbColorCombinations);
            this.Controls.Add(this._toolbar);
            this.Controls.Add(this.cbColumns);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.rangeGridControl1);
            this.MinimumSize = new System.Drawing.Size(270, 210);
            this.Name = "SymbolPresentationControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

		}
		#endregion

		private bool initRanges(bool showErrorMessage)
		{
			// An unknown or non-numeric column key is replaced by the literal key value that the
			// code below tests for.
			if (!this._mapLayer.Layer.Columns.Exist(_presentationDescription.ColumnKey)
				|| !_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].IsNumeric)
				_presentationDescription.ColumnKey = "-2147483648";

			// Without a usable column, the first Integer or Decimal column is chosen and bounds
			// are made Flat.
			if (_presentationDescription.ColumnKey == "-2147483648")
			{
				this.rangeGridControl1.RangeBoundsMode = RangeBoundsMode.Flat;
				this._presentationDescription.RangeBoundsMode = RangeBoundsMode.Flat;

				for (int i = 0; i < _mapLayer.Layer.Columns.Count; ++i)
				{
					if (_mapLayer.Layer.Columns[i].Type == LayerColumnType.Integer ||
						_mapLayer.Layer.Columns[i].Type == LayerColumnType.Decimal)
					{
						_presentationDescription.ColumnKey = _mapLayer.Layer.Columns[i].Key;
						break;
					}
				}

                // No numeric column at all: the message is kept for InitializationErrorMessage,
                // optionally shown, and Init fails.
                if (_presentationDescription.ColumnKey == "-2147483648")
				{
						_initializationErrorMessage = GuiManager.StringTable.Get("NoNumericColumnFound", this._mapLayer.Layer.Name);

						if (showErrorMessage)
							MessageBox.Show(this, _initializationErrorMessage,
								GuiManager.StringTable.Get("NoNumericColumnFoundHeader"));

						return false;
				}

				// gibts schon eine gespeicherte Anzeigetypbeschreibung
                SimplePresentationDescription presentationDescription =
					DialogManager.Instance.GetSymbolPresentationDescription
						(_mapLayer.Layer.Key, _presentationDescription.ColumnKey);

				// wenn ja, diese übernehmen
				if (presentationDescription.ColumnKey != "-2147483648")
				{
					// A description stored earlier for this layer and column is used directly; its
					// Ranges array is shared with the grid, not cloned.
					this._presentationDescription = presentationDescription;
					this.rangeGridControl1.RangeBoundsMode = this._presentationDescription.RangeBoundsMode;
					this.rangeGridControl1.Ranges = this._presentationDescription.Ranges;
				}
				else	// sonst: automatische Klassenbildung
				{
					// The number of classes comes from the layer's object count through GuiTools.
					this.rangeGridControl1.Ranges = new Range[GuiTools.GetPresentationClassCount(_mapLayer.Layer.ObjectCount)];

					// One diverging ramp color per class; brush, symbol and pen of a class all get
					// the same color.
					Color[] colors = ColorCombinationPalette.GetDefaultColorRampColors
						(this.rangeGridControl1.Ranges.Length, ColorRampType.Diverging);

					for (int i = 0; i < this.rangeGridControl1.Ranges.Length; ++i)
					{
						RgBrush brush = new RgBrush();
						brush.Type = RegioBrushType.Solid;
						brush.ForeColor = colors[i];

						RgSymbol symbol = new RgSymbol();
						symbol.UsesOriginalColor = false;
						symbol.Color = colors[i];
						// New symbols start at size 3.0 and pens at 0.6; the sizing manager may
						// change symbol sizes later.
						symbol.Size = 3.0f;

						RgPen pen = new RgPen();
						pen.Size = 0.6f;
						pen.Color = colors[i];

						this.rangeGridControl1.Ranges[i] = new Range();
						this.rangeGridControl1.Ranges[i].Brush = brush;
						this.rangeGridControl1.Ranges[i].Pen = pen;
						this.rangeGridControl1.Ranges[i].Symbol = symbol;
					}

					// CreateRanges is given the styled ranges to compute their bounds from the
					// column data with _distMode.
					this._mapLayer.CreateRanges
						(
							this._presentationDescription.ColumnKey,
							this._distMode,
							this.rangeGridControl1.RangeBoundsMode,
							this.rangeGridControl1.Ranges
						);
					this._presentationDescription.RangeBoundsMode = this.rangeGridControl1.RangeBoundsMode;
					this._presentationDescription.Ranges = this.rangeGridControl1.Ranges;
				}
			}
			else
			{
				// A valid column from the stored description: its ranges are cloned so grid edits
				// do not change the layer's description until it is written back.
				this.rangeGridControl1.Ranges = new Range[_presentationDescription.Ranges.Length];
				for (int i = 0; i < this.rangeGridControl1.Ranges.Length; ++i)
					this.rangeGridControl1.Ranges[i] = (Range)this._presentationDescription.Ranges[i].Clone();

				this.rangeGridControl1.RangeBoundsMode = this._presentationDescription.RangeBoundsMode;
			}

			// Integer columns show no decimals; other columns use the column's own decimal places.
			if (this._mapLayer.Layer.Columns[this._presentationDescription.ColumnKey].Type == LayerColumnType.Integer)
				this.rangeGridControl1.DecimalPlaces = 0;
			else
                this.rangeGridControl1.DecimalPlaces = this._mapLayer.Layer.Columns[this._presentationDescription.ColumnKey].DecimalPlaces;

			this.rangeGridControl1.RangeStats = this._mapLayer.CountObjectsInRanges
				(
					this._presentationDescription.ColumnKey,
					this.rangeGridControl1.Ranges,
					this.rangeGridControl1.RangeBoundsMode
				);
			this.rangeGridControl1.InitRanges();

			this._toolbar.InitShowHideLayerObjects(this._presentationDescription.DrawObjectOutlines);

			this.cbColorCombinations.DisplayColorCount = this.rangeGridControl1.Ranges.Length;
			this.cbColorCombinations.SelectedObject = this.rangeGridControl1.GetBrushes();

			// With false, legend texts are regenerated only when their count differs from the
			// range count; the histogram is not yet set up here.
			descriptionChanged(false);

			return true;

		}

		/// <summary>
		/// Lists only Integer and Decimal columns; the combo box text is the column's ToString and
		/// the key goes to _columnKeys at the same index.
		/// </summary>
		private void initColumns()
		{
			this._columnKeys.Clear();
			this.cbColumns.Items.Clear();

			for (int i = 0; i < this._mapLayer.Layer.Columns.Count; ++i)
			{
				if (this._mapLayer.Layer.Columns[i].Type == LayerColumnType.Integer ||
					this._mapLayer.Layer.Columns[i].Type == LayerColumnType.Decimal)
				{
					this._columnKeys.Add(this._mapLayer.Layer.Columns[i].Key);
					this.cbColumns.Items.Add(this._mapLayer.Layer.Columns[i].ToString());
				}
			}
		}

		/// <summary>
		/// Runs while _initializing is still true, so selecting the column does not trigger a range
		/// rebuild; a key not in the list leaves nothing selected.
		/// </summary>
		private void initGui()
		{
			this._toolbar.SetClasses(this.rangeGridControl1.Ranges.Length);
			this._toolbar.SetRangeBoundsMode(this.rangeGridControl1.RangeBoundsMode);
			for (int i = 0; i < this._columnKeys.Count; ++i)
				if ((string)_columnKeys[i] == this._presentationDescription.ColumnKey)
					this.cbColumns.SelectedIndex = i;
		}

		/// <summary>
		/// Starts at the mouse position and pulls it back when c would overflow this control's
		/// screen; e.g. right edge 1920, width 300, mouse X 1800: 2100 &gt; 1920, so X becomes 1920
		/// - 350 = 1570.
		/// </summary>
		private Point getLocation( Control c )
		{
			Point p = Control.MousePosition;
			if ( p.X + c.Width > Screen.FromControl(this).Bounds.Right )
				p.X = Screen.FromControl(this).Bounds.Right - (c.Width + 50);
			if ( p.Y + c.Height > Screen.FromControl(this).Bounds.Bottom )
				p.Y = Screen.FromControl(this).Bounds.Bottom -(c.Height + 75);

			return p;
		}

		private void createRanges()
		{
			// The parent is disabled with a wait cursor while bounds are computed.
			if (Parent != null)
			{
				Parent.Enabled = false;
				Parent.Cursor = Cursors.WaitCursor;
			}

			// CreateRanges works on clones, so the range count stays the same and the grid's
			// current array is not the one being filled.
			Range[] ranges = new Range[this.rangeGridControl1.Ranges.Length];
			for (int i = 0; i < this.rangeGridControl1.Ranges.Length; ++i)
				ranges[i] = (Range)rangeGridControl1.Ranges[i].Clone();

			this._mapLayer.CreateRanges
				(
					this._presentationDescription.ColumnKey,
					this._distMode,
					this.rangeGridControl1.RangeBoundsMode,
					ranges
				);

			this._presentationDescription.Ranges = ranges;
			this.rangeGridControl1.Ranges = ranges;

			this.rangeGridControl1.RangeStats = this._mapLayer.CountObjectsInRanges
				(
					this._presentationDescription.ColumnKey,
					this.rangeGridControl1.Ranges,
					this.rangeGridControl1.RangeBoundsMode
				);
			this.rangeGridControl1.InitRanges();

            if (Parent != null)
            {
                Parent.Enabled = true;
                Parent.Cursor = Cursors.Default;
            }
		}

		#region SizingManager

		/// <summary>
		/// Gives the sizing manager the grid's own Range array to write sizes into.
		/// </summary>
		private Range[] sizingManager_BeforeSetSizesToRanges()
		{
			return this.rangeGridControl1.Ranges;
		}

		/// <summary>
		/// After the manager has written sizes, the grid is redrawn and the description takes the
		/// same array.
		/// </summary>
		private void sizingManager_AfterSetSizes()
		{
			this.rangeGridControl1.InitRanges();
			this._presentationDescription.Ranges = this.rangeGridControl1.Ranges;
			DirtyChecker.DataChanged_Symbols(this._mapLayer, this._presentationDescription);
		}

		private void sizingManager_AfterSizingModeChanged()
		{
			DirtyChecker.SizingInfoChanged(this._sizingManager.SizingInfo);
		}

		#endregion

		#region save settings
		// Anzeigeoptionenanzeigetypbeschreibung
		private void saveRanges()
		{
            // Stored under layer key and column key; initRanges and the column handler read it
            // back when that column is chosen again.
            DialogManager.Instance.AddSymbolPresentationDescription
					(
						this._mapLayer.Layer.Key,
						this._presentationDescription.ColumnKey,
						this._presentationDescription
					);
		}
		#endregion

		private void changeRangeCount(int newRangeCount)
		{
			// Ignored during setup and during other code-driven changes.
			if (_initializing) return;

			int difference = newRangeCount - this.rangeGridControl1.Ranges.Length;

			Range[] newRanges = new Range[newRangeCount];
            string[] legendStrings = new string[newRangeCount];
            // Ranges are added or removed at the grid's current row, clamped to the last new
            // index.
            int topRow = this.rangeGridControl1.CurrentRow;
            if (topRow > newRangeCount - 1)
                topRow = newRangeCount - 1;

            // Growing inserts difference ranges after topRow, splitting the gap up to the next
            // HighValue into difference + 1 steps. E.g. [0-10],[10-20],[20-30], topRow 0, new
            // count 5: x = 10/3, inserted [10-13.33],[13.33-16.67], old [10-20] becomes
            // [16.67-20], then [20-30].
            if (difference > 0)
            {
                int i;
                for (i = 0; i <= topRow; ++i)
                {
                    newRanges[i] = this.rangeGridControl1.Ranges[i];
                    legendStrings[i] = this._presentationDescription.LegendRangeStrings[i];
                }

                decimal x;
                // When topRow is the last range there is no next bound, so x is 0 and the inserted
                // ranges all start and end at topRow's HighValue.
                if (topRow != this.rangeGridControl1.Ranges.Length - 1)
                    x = (this.rangeGridControl1.Ranges[topRow + 1].HighValue - this.rangeGridControl1.Ranges[topRow].HighValue) / (difference + 1);
                else
                    x = 0;

                for (i = topRow + 1; i <= topRow + difference; ++i)
                {
                    Range range = new Range
						(
							(this.rangeGridControl1.Ranges[topRow].HighValue + (i - 1 - topRow) * x),
							(this.rangeGridControl1.Ranges[topRow].HighValue + (i - topRow) * x)
						);

					// Inserted ranges copy topRow's brush, symbol and pen; their legend strings
					// are left empty.
					range.Brush = new RgBrush(this.rangeGridControl1.Ranges[topRow].Brush);
					range.Symbol = (RgSymbol)this.rangeGridControl1.Ranges[topRow].Symbol.Clone();
					range.Pen = new RgPen(this.rangeGridControl1.Ranges[topRow].Pen);
					newRanges[i] = range;

                    legendStrings[i] = "";
                }

				if (i < newRangeCount)
				{
					// The first old range after the inserted block is the same object, with its
					// LowValue raised in place to the end of the last inserted range.
					Range range = this.rangeGridControl1.Ranges[i - difference];
					range.LowValue = (this.rangeGridControl1.Ranges[topRow].HighValue + (i - 1 - topRow) * x);
					newRanges[i] = range;
                    legendStrings[i] = this._presentationDescription.LegendRangeStrings[i - difference];
					++i;
				}

				for (; i < newRangeCount; ++i)
				{
					newRanges[i] = this.rangeGridControl1.Ranges[i - difference];
					legendStrings[i] = this._presentationDescription.LegendRangeStrings[i - difference];
				}
            }
            else if (difference < 0)
            {
                // Shrinking removes -difference ranges starting at topRow and closes the gap. E.g.
                // 5 ranges, topRow 1, new count 3: old[0] stays, old[3] moves to index 1 with
                // LowValue = old[0].HighValue, old[4] moves to index 2.
                decimal lowValue = this.rangeGridControl1.Ranges[0].LowValue;
                int i;

                for (i = 0; i < topRow; ++i)
                {
                    newRanges[i] = this.rangeGridControl1.Ranges[i];
                    legendStrings[i] = this._presentationDescription.LegendRangeStrings[i];
                }

                i -= difference;

                if (i < this.rangeGridControl1.Ranges.Length)
                {
                    // If the removal starts at the first range, the moved range takes the old
                    // first LowValue so the lowest bound is kept.
                    if (i + difference == 0)
                    {
                        newRanges[i + difference] = this.rangeGridControl1.Ranges[i];
                        newRanges[i + difference].LowValue = lowValue;
                    }
                    else
                    {
                        newRanges[i + difference] = this.rangeGridControl1.Ranges[i];
                        newRanges[i + difference].LowValue = this.rangeGridControl1.Ranges[i + difference - 1].HighValue;
                    }
                    legendStrings[i + difference] = this._presentationDescription.LegendRangeStrings[i];
                    ++i;

                    for (; i < this.rangeGridControl1.Ranges.Length; ++i)
                    {
                        newRanges[i + difference] = this.rangeGridControl1.Ranges[i];
                        legendStrings[i + difference] = this._presentationDescription.LegendRangeStrings[i];
                    }
                }
            }

            // Set so the grid events raised while the new ranges are applied are ignored.
            this._initializing = true;
            this.cbColorCombinations.DisplayColorCount = newRanges.Length;
            // Brushes, symbol colors and pen colors are reset from the color combination for the
            // new count.
            setSelectedColorCombinationToRanges(newRanges);
            this.rangeGridControl1.Ranges = newRanges;

            this.rangeGridControl1.RangeStats = this._mapLayer.CountObjectsInRanges
                (
                    this._presentationDescription.ColumnKey,
                    this.rangeGridControl1.Ranges,
                    this.rangeGridControl1.RangeBoundsMode
                );

            rangeGridControl1.InitRanges();

            // The description's Ranges are not set here; handle_toolbar_ClassCountChanged does
            // that after this returns.
            this._presentationDescription.LegendRangeStrings = legendStrings;
            this._sizingManager.SetAttributes(this.rangeGridControl1.GetSymbols());
            this._initializing = false;
        }

		private void cbColumns_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				if (_initializing || cbColumns.SelectedItem == null) return;

				// Aktuellen Einstellungen sichern
				this.saveRanges();

				// Nothing more happens when the same column is selected again, apart from the save
				// above.
				if (this._presentationDescription.ColumnKey != (string)_columnKeys[cbColumns.SelectedIndex])
				{
					this._presentationDescription.ColumnKey = (string)_columnKeys[cbColumns.SelectedIndex];

					if (this._mapLayer.Layer.Columns[this._presentationDescription.ColumnKey].Type == LayerColumnType.Integer)
						this.rangeGridControl1.DecimalPlaces = 0;
					else
                        this.rangeGridControl1.DecimalPlaces = this._mapLayer.Layer.Columns[this._presentationDescription.ColumnKey].DecimalPlaces;

					// A description saved earlier for the new column replaces the whole current
					// one, legend settings included.
					SimplePresentationDescription presentationDescription =
						DialogManager.Instance.GetSymbolPresentationDescription
							(_mapLayer.Layer.Key, _presentationDescription.ColumnKey);

					if (presentationDescription.ColumnKey != "-2147483648")
					{
						this._presentationDescription = presentationDescription;
						this.rangeGridControl1.RangeBoundsMode = this._presentationDescription.RangeBoundsMode;
						this._toolbar.SetRangeBoundsMode(this.rangeGridControl1.RangeBoundsMode);
						this.rangeGridControl1.Ranges = this._presentationDescription.Ranges;
					}
					else
						this.createRanges();

					this.rangeGridControl1.RangeStats = this._mapLayer.CountObjectsInRanges
						(
							this._presentationDescription.ColumnKey,
							this.rangeGridControl1.Ranges,
							this.rangeGridControl1.RangeBoundsMode
						);
					this.rangeGridControl1.InitRanges();
					this._toolbar.SetClasses(this.rangeGridControl1.Ranges.Length);
					this._toolbar.InitShowHideLayerObjects(this._presentationDescription.DrawObjectOutlines);
					this.cbColorCombinations.DisplayColorCount = this.rangeGridControl1.Ranges.Length;
					this.cbColorCombinations.SelectedObject = this.rangeGridControl1.GetBrushes();
					this.descriptionChanged(true);
				}
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		private void rangeGridControl1_RangeChanged(object sender, System.EventArgs e)
		{
			try
			{
				if (!this._initializing)
				{
					this.rangeGridControl1.RangeStats = this._mapLayer.CountObjectsInRanges
						(
							this._presentationDescription.ColumnKey,
							this.rangeGridControl1.Ranges,
							this.rangeGridControl1.RangeBoundsMode
						);

					// Only the counts are refreshed here, not the whole grid with InitRanges.
					this.rangeGridControl1.InitRangeStats();

					// The description shares the grid's array, and passing true rebuilds default
					// legend texts for the edited bounds.
					this._presentationDescription.Ranges = this.rangeGridControl1.Ranges;
					this.descriptionChanged(true);
				}
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		private void handle_toolbar_LoadRangesClicked(object sender, System.EventArgs e)
		{
			try
			{
				// The grid reads the ranges from the chosen file and hands back the stream to read
				// the legend settings that follow them.
				FileStream fs = this.rangeGridControl1.LoadRangesFromFile();
				if (fs != null)
				{
					using (fs)
					{
						try
						{
							BinaryFormatter bf = new BinaryFormatter();
							bf.Binder = new StarDistControl.LegendSettingsBinder();
							// Values are read in exactly the order
							// handle_toolbar_SaveRangesClicked writes them.
							this._presentationDescription.LegendColumns = (int)bf.Deserialize(fs);
							this._presentationDescription.LegendRangeStrings = (string[])bf.Deserialize(fs);
							this._presentationDescription.LegendRangeStringsFont = (RgFont)bf.Deserialize(fs);
							this._presentationDescription.LegendSubtitle = (string)bf.Deserialize(fs);
							this._presentationDescription.LegendSubtitleFont = (RgFont)bf.Deserialize(fs);
							this._presentationDescription.LegendTitle = (string)bf.Deserialize(fs);
							this._presentationDescription.LegendTitleFont = (RgFont)bf.Deserialize(fs);
							this._presentationDescription.UseDefaultLegendText = (bool)bf.Deserialize(fs);
							this._presentationDescription.ShowLegendObjectCounts = (bool)bf.Deserialize(fs);
						}
						catch
						{
							// kompatibilität
						}
					}
				}

				// Runs even when no file was read; default legend texts are regenerated only when
				// UseDefaultLegendText is set.
				this.descriptionChanged(this._presentationDescription.UseDefaultLegendText);
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		private void handle_toolbar_SaveRangesClicked(object sender, System.EventArgs e)
		{
			try
			{
				// The grid writes the ranges first; the legend settings are appended in the order
				// the load handler expects.
				FileStream fs = this.rangeGridControl1.SaveRangesToFile();
				if (fs != null)
				{
					using (fs)
					{
						BinaryFormatter bf = new BinaryFormatter();
						bf.Serialize(fs, this._presentationDescription.LegendColumns);
						bf.Serialize(fs, this._presentationDescription.LegendRangeStrings);
						bf.Serialize(fs, this._presentationDescription.LegendRangeStringsFont);
						bf.Serialize(fs, this._presentationDescription.LegendSubtitle);
						bf.Serialize(fs, this._presentationDescription.LegendSubtitleFont);
						bf.Serialize(fs, this._presentationDescription.LegendTitle);
						bf.Serialize(fs, this._presentationDescription.LegendTitleFont);
						bf.Serialize(fs, this._presentationDescription.UseDefaultLegendText);
						bf.Serialize(fs, this._presentationDescription.ShowLegendObjectCounts);
					}
				}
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
				// With no ranges there is no first symbol to copy.
				if (this.rangeGridControl1.Ranges.Length == 0)
					return;

				this._initializing = true;

				// Every range gets a copy of the first range's symbol but keeps its own size.
				for (int i = 1; i < this.rangeGridControl1.Ranges.Length; ++i)
				{
					float size = this.rangeGridControl1.Ranges[i].Symbol.Size;
					this.rangeGridControl1.Ranges[i].Symbol = (RgSymbol)this.rangeGridControl1.Ranges[0].Symbol.Clone();
					this.rangeGridControl1.Ranges[i].Symbol.Size = size;
				}

				// Colors are then reapplied from the color combination, so only the other symbol
				// settings become equal.
				setSelectedColorCombinationToRanges(this.rangeGridControl1.Ranges);
				this.rangeGridControl1.InitRanges();

				this._initializing = false;
				this.descriptionChanged(false);
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
			finally
			{
				// Also runs on exceptions, so the grid handlers are not left switched off.
				this._initializing = false;
			}
		}

		private void handle_toolbar_ShowHideLayerObjectsClicked(object sender, System.EventArgs e)
		{
			this._presentationDescription.DrawObjectOutlines = this._toolbar.ShowLayerObjects;
			this.descriptionChanged(false);
		}

		private void handle_toolbar_ShowDataDistributionClicked(object sender, System.EventArgs e)
		{
			// HistogramVisible is a static of PresentationsControl_v13, so the choice carries over
			// to other controls that read it.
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

			// The grid is resized to end above the histogram or above the color box.
			updateControlPositions();
		}

		private void handle_toolbar_ClassCountChanged(int pos)
		{
			try
			{
				// The new class count comes in as pos.
				changeRangeCount(pos);
				this._presentationDescription.Ranges = this.rangeGridControl1.Ranges;
				this.descriptionChanged(true);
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
				// Changing inclusive or exclusive bounds can move objects between ranges, so the
				// counts are recomputed.
				this.rangeGridControl1.RangeBoundsMode = rbm;
				this.rangeGridControl1.RangeStats = this._mapLayer.CountObjectsInRanges
					(
						this._presentationDescription.ColumnKey,
						this.rangeGridControl1.Ranges,
						this.rangeGridControl1.RangeBoundsMode
					);
				this.rangeGridControl1.InitRanges();
				this._presentationDescription.RangeBoundsMode = this.rangeGridControl1.RangeBoundsMode;
				this.descriptionChanged(true);
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		private void handle_toolbar_DistributionChanged(RangeCalcMode rcm)
		{
			try
			{
				this._distMode = rcm;
				// Bounds are computed again with the new mode; the class count is kept.
				this.createRanges();
				this.descriptionChanged(true);
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		private void handle_histogramControl_LocationChanged(object sender, EventArgs e)
		{
			this.updateControlPositions();
		}

		private void descriptionChanged(bool setDefaultLegendText)
		{
			// Both calls replace the description object with the one GetDefaultLegendTexts
			// returns.
			if (setDefaultLegendText)
				this._presentationDescription = this._mapLayer.Presentations.Symbol.GetDefaultLegendTexts(this._presentationDescription);

			// Forces fresh texts when counts differ, e.g. 5 ranges but 4 legend strings, even if
			// false was passed.
			if (this._presentationDescription.LegendRangeStrings.Length != this._presentationDescription.Ranges.Length)
				this._presentationDescription = this._mapLayer.Presentations.Symbol.GetDefaultLegendTexts(this._presentationDescription);

			if (this._histogramInitialized)
				histogramControl.DescriptionChanged(_presentationDescription);

			DirtyChecker.DataChanged_Symbols(this._mapLayer, this._presentationDescription);
			// -1 means the description as a whole changed, not a single range.
			if (SymbolPresentationDescriptionChanged != null)
				SymbolPresentationDescriptionChanged(-1);
		}

		private void updateControlPositions()
		{
			// Anchoring is removed while the height is set and restored afterwards, so the grid
			// keeps stretching with the control from its new size.
			rangeGridControl1.Anchor = System.Windows.Forms.AnchorStyles.None;

			if (PresentationsControl_v13.HistogramVisible)
				rangeGridControl1.Size = new System.Drawing.Size(rangeGridControl1.Width, histogramControl.Top - rangeGridControl1.Top - 4);
			else
				rangeGridControl1.Size = new System.Drawing.Size(rangeGridControl1.Width, cbColorCombinations.Top - rangeGridControl1.Top - 4);

			rangeGridControl1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
		}

		/// <summary>
		/// Shared by all three color-box events: the palette is applied to the ranges, the grid
		/// redrawn and the sizing manager given the new symbols.
		/// </summary>
		private void colorCombinationChanged()
		{
			setSelectedColorCombinationToRanges(this.rangeGridControl1.Ranges);
			this.rangeGridControl1.InitRanges();
			this.rangeGridControl1.Refresh();
			this._presentationDescription.Ranges = this.rangeGridControl1.Ranges;
			_sizingManager.SetAttributes(this.rangeGridControl1.GetSymbols());
			descriptionChanged(false);
		}

		private void rangeGridControl1_PropertyChanged(object sender, EventArgs e)
		{
			try
			{
				if (!_initializing)
				{
					// The flag is passed to the sizing manager so it can reset its settings after
					// a size was edited in the grid.
					bool reset = this.rangeGridControl1.GetSizeChangedFlag(true);

					this._presentationDescription.Ranges = this.rangeGridControl1.Ranges;
					// Brushes edited in the grid are shown back in the color-combination box.
					this.cbColorCombinations.SelectedObject = this.rangeGridControl1.GetBrushes();
					_sizingManager.AttributesChanged(this.rangeGridControl1.GetSymbols(), reset);
					this.descriptionChanged(false);
				}
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		private void rangeGridControl1_RangesLoaded(RangeBoundsMode rbm, Range[] ranges)
		{
			try
			{
				// Set while the loaded ranges are applied so grid events are ignored; cleared
				// before descriptionChanged runs.
				this._initializing = true;
				this._presentationDescription.RangeBoundsMode = rbm;
				this.rangeGridControl1.RangeBoundsMode = rbm;
				this._toolbar.SetClasses(ranges.Length);
				this.rangeGridControl1.Ranges = ranges;
				this.rangeGridControl1.RangeStats = this._mapLayer.CountObjectsInRanges(this._presentationDescription.ColumnKey, this.rangeGridControl1.Ranges, this.rangeGridControl1.RangeBoundsMode);
				this.rangeGridControl1.InitRanges();
				this.cbColorCombinations.DisplayColorCount = ranges.Length;
				this.cbColorCombinations.SelectedObject = this.rangeGridControl1.GetBrushes();
				// true makes the sizing manager reset to the loaded symbols.
				_sizingManager.AttributesChanged(this.rangeGridControl1.GetSymbols(), true);
				this._initializing = false;
				this._presentationDescription.Ranges = this.rangeGridControl1.Ranges;
				this.descriptionChanged(true);
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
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

		private void setSelectedColorCombinationToRanges(Range[] ranges)
		{
			// Loops over the brush count, so the ranges array must be at least that long; callers
			// set DisplayColorCount to the range count first.
			RgBrush[] brushes = this.cbColorCombinations.GetSelectedBrushes();
			for (int i = 0; i < brushes.Length; ++i)
			{
				ranges[i].Brush = brushes[i];
				RgSymbol symbol = ranges[i].Symbol;
				symbol.UsesOriginalColor = false;
				symbol.Color = brushes[i].ForeColor;
				// Symbol and pen are assigned back after changing them, so the change is kept even
				// if the getters return copies.
				ranges[i].Symbol = symbol;
				RgPen pen = ranges[i].Pen;
				pen.PredominantColor = brushes[i].ForeColor;
				ranges[i].Pen = pen;
			}
		}

		private void rangeGridControl1_ToggleColorRampDirection(object sender, EventArgs e)
		{
			// Only the color box selection is reversed here.
			this.cbColorCombinations.ReverseSelection();
		}

		private bool updateRangeObjectCounts()
		{
			try
			{
				// Set so events from the grid refresh are ignored.
				this._initializing = true;

				this.rangeGridControl1.RangeStats = this._mapLayer.CountObjectsInRanges
					(
						this._presentationDescription.ColumnKey,
						this.rangeGridControl1.Ranges,
						this.rangeGridControl1.RangeBoundsMode
					);

				this.rangeGridControl1.InitRanges();

				return true;
			}
			catch (Exception)
			{
				// silent catch
				return false;
			}
			finally
			{
				this._initializing = false;
			}
		}
	}
	#endregion // class SymbolPresentationControl

}
