/*
 * Hosts the chart editor, which edits chart settings for either a map layer or a chart element on
 * a document page; one of the two Init overloads picks the mode, and every later branch follows
 * that choice. Init copies or builds the chart description, repairs it against the source layer,
 * and passes it to the child controls for data series, parameters, labels and preview. Change
 * events from those children come back here, refresh the preview and report the new state to
 * DirtyChecker. In document mode the user can also switch the source between a project layer and a
 * map layer, which remaps the series columns. ValidateSettings checks the finished description
 * before it is accepted.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15
{

    /// <summary>
    /// A user control with a preview area on top, three tabs below it and a toolbar at the bottom;
    /// in document mode a source chooser sits above the preview. The control works on exactly one
    /// description at a time, reached through getChartData.
    /// </summary>
    internal class ChartControl : UserControl
    {
        /// <summary>
        /// Names the kind of object whose chart is edited; getSourceLayer, getChartData,
        /// chartDataChanged and updateControlPositions all branch on it.
        /// </summary>
        internal enum ChartContainerType
        {
            /// <summary>
            /// Chart of a map layer, set by Init(MapLayer, bool).
            /// </summary>
            MapLayer,
            /// <summary>
            /// Chart element on a document page, set by Init(ChartElement).
            /// </summary>
            Document,
            /// <summary>
            /// Value held before any Init call; the branching helpers then return null or do
            /// nothing.
            /// </summary>
            Unknown,
            // the other version's name of the map layer container, which ChartTypeSelectorControl uses
            Atlas = MapLayer
        }


        /// <summary>
        /// Key of the data tab; it must match the Key given to that tab in InitializeComponent, or
        /// GetActiveTab and SetActiveTab stop finding it.
        /// </summary>
        private const string TAB_KEY_DATA = "Data";

        /// <summary>
        /// Key of the presentation tab, used in the same two places and in InitializeComponent.
        /// </summary>
        private const string TAB_KEY_PRESENTATION = "Presentation";

        /// <summary>
        /// Message of the most recent map-layer initialisation that failed for a layer without
        /// numeric columns or without objects; it is set whether or not the message box is shown.
        /// </summary>
        private string _initializationErrorMessage = "";

        /// <summary>
        /// Mode chosen by the last Init call; it stays Unknown until then.
        /// </summary>
        private ChartContainerType _containerType = ChartContainerType.Unknown;

        /// <summary>
        /// Cleared while either init overload fills the controls; the source-chooser handlers
        /// return at once while it is false, so selecting combo items or checking radio buttons
        /// during initialisation never calls changeDocumentChartDataSource. The other child
        /// handlers do not test it.
        /// </summary>
        private bool _controlEventListenersEnabled = true;

        /// <summary>
        /// Map layer being edited, used only in map-layer mode; it is replaced only when init is
        /// asked to read the description from the layer.
        /// </summary>
        private MapLayer _mapLayer;

        /// <summary>
        /// Working description in map-layer mode; validateChartData may swap it for a template or
        /// defaults when it is not initialised.
        /// </summary>
        private ChartPresentationDescription15 _chartData;

        /// <summary>
        /// Description together with its data source in document mode, built from the chart element
        /// by DocumentChartData.Create.
        /// </summary>
        private DocumentChartData _documentChartData;

        /// <summary>
        /// Chart element given to the last document-mode Init.
        /// </summary>
        private ChartElement _initialChartElement;

        /// <summary>
        /// Preview created in the constructor and added to pnlPreviewContainer; its chart type
        /// selector is shared with the data series control.
        /// </summary>
        private ChartPreviewControl _previewControl;




        /// <summary>
        /// The designer children exist once InitializeComponent has run; the rest of the
        /// constructor wires them together.
        /// </summary>
        public ChartControl()
        {
            InitializeComponent();

            // Without a GuiManager instance no preview is created and no handler is attached; the
            // Init methods use _previewControl, so they need this setup to have taken place.
            if (GuiManager.Instance == null)
            {
                return;
            }

            _previewControl = new ChartPreviewControl();

            pnlPreviewContainer.Controls.Add(_previewControl);

            SizeChanged += new EventHandler(handle_ChartControl_SizeChanged);
            dataSeriesDefinerControl1.DataChanged += new EventHandler(handle_dataSeriesDefinerControl1_DataChanged);
            dataSeriesDefinerControl1.AfterRemoveDataSeries += new EventHandler(handle_dataSeriesDefinerControl1_AfterRemoveDataSeries);
            chartParamsControl1.ObjectModeChanged += new EventHandler(handle_chartParamsControl1_ObjectModeChanged);
            chartParamsControl1.ParamsChanged += new EventHandler(handle_chartParamsControl1_ParamsChanged);
            chartLabelsControl1.ParamsChanged += new EventHandler(handle_chartLabelsControl1_ParamsChanged);
            _previewControl.ChartTypeSelectorControl.ChartTypeChanged += new EventHandler(handle_ChartTypeSelectorControl_ChartTypeChanged);
            chooseLayoutChartSourceControl1.LayerRadioButton.CheckedChanged += new EventHandler(hamdle_LayerRadioButton_CheckedChanged);
            chooseLayoutChartSourceControl1.MapRadioButton.CheckedChanged += new EventHandler(handle_MapRadioButton_CheckedChanged);
            chooseLayoutChartSourceControl1.LayerComboBox.SelectedIndexChanged += new EventHandler(handle_LayerComboBox_SelectedIndexChanged);
            chooseLayoutChartSourceControl1.MapComboBox.SelectedIndexChanged += new EventHandler(handle_MapComboBox_SelectedIndexChanged);
            chooseLayoutChartSourceControl1.MapLayerComboBox.SelectedIndexChanged += new EventHandler(handle_MapLayerComboBox_SelectedIndexChanged);
            _toolbar.EqualAttributesClicked += new EventHandler(handle_toolbar_EqualAttributesClicked);
            _toolbar.ShowHideLayerObjectsClicked += new EventHandler(handle_toolbar_ShowHideLayerObjectsClicked);

            // The data series control needs the preview's type selector, which exists only after
            // the preview has been created above.
            dataSeriesDefinerControl1.ChartTypeSelectorControl = _previewControl.ChartTypeSelectorControl;

            _toolbar.SetAttributeType(PresentationToolbar.AttributeType.Symbol);
        }

        /// <summary>
        /// Sets the mode before calling init, since getSourceLayer and getChartData inside it
        /// branch on _containerType. Returns false, optionally after a message box, when the layer
        /// has no numeric columns or no objects, or when an exception occurs. The layout is
        /// recalculated afterwards because it differs between modes.
        /// </summary>
        public bool Init(MapLayer mapLayer, bool showErrorMessage)
        {
            _containerType = ChartContainerType.MapLayer;
            _previewControl.ChartTypeSelectorControl.InitContainerSpecific(ChartContainerType.MapLayer);

            bool ret = init(mapLayer, showErrorMessage, true);
            updateControlPositions();

            return ret;
        }

        /// <summary>
        /// Document-mode counterpart of the map-layer Init: sets the mode, initialises the type
        /// selector for documents, builds the description from the element, and lays the controls
        /// out.
        /// </summary>
        public bool Init(ChartElement chartElement)
        {
            _containerType = ChartContainerType.Document;
            _previewControl.ChartTypeSelectorControl.InitContainerSpecific(ChartContainerType.Document);

            bool ret = init(chartElement);
            updateControlPositions();

            return ret;
        }

        /// <summary>
        /// Edited map-layer description; after init this may be a template or a freshly defaulted
        /// object rather than the one read from the layer.
        /// </summary>
        public ChartPresentationDescription15 MapLayerChartData
        {
            get
            {
                return _chartData;
            }
        }

        /// <summary>
        /// Edited document description and data source; it is null until document-mode Init has
        /// run.
        /// </summary>
        public DocumentChartData DocumentChartData
        {
            get
            {
                return _documentChartData;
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
        /// True only while the presentation tab is active and one of the parameter control's text
        /// boxes has focus.
        /// </summary>
        public bool HasAnyTextboxFocus()
        {
            return GetActiveTab() == TabPath.ChartPresentation && chartParamsControl1.HasAnyTextboxFocus();
        }

        /// <summary>
        /// Map-layer mode only: a change to another layer is ignored and reported as success. For
        /// the edited layer, init runs again with initDescriptionFromMapLayer false, so the
        /// description being edited is kept and validateChartData drops column keys that no longer
        /// exist or are no longer numeric.
        /// </summary>
        public bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
        {
            if (!_mapLayer.Layer.Equals(layer))
            {
                return true;
            }

            return init(_mapLayer, false, false);
        }

        /// <summary>
        /// Refreshes every entry whose layer matches so the renamed layer shows its new text; both
        /// combo boxes are searched, and more than one entry may match.
        /// </summary>
        public void UpdateAfterLayerNameChanged(Layer layer)
        {
            RefreshingComboBox layerComboBox = chooseLayoutChartSourceControl1.LayerComboBox;
            RefreshingComboBox mapLayerComboBox = chooseLayoutChartSourceControl1.MapLayerComboBox;

            // Layer combo items are Layer objects compared directly.
            for (int i = 0; i < layerComboBox.Items.Count; i++)
            {
                if (layerComboBox.Items[i].Equals(layer))
                {
                    layerComboBox.RefreshItem(i);
                }
            }

            // Map-layer combo items are MapLayer objects, so the comparison goes through their
            // Layer.
            for (int i = 0; i < mapLayerComboBox.Items.Count; i++)
            {
                if (((MapLayer)mapLayerComboBox.Items[i]).Layer.Equals(layer))
                {
                    mapLayerComboBox.RefreshItem(i);
                }
            }
        }

        /// <summary>
        /// Lets the owner have the current description compared with its starting state again.
        /// </summary>
        public void UpdateDirtyState()
        {
            chartDataChanged();
        }

        /// <summary>
        /// Map-layer mode only: a fresh description is read from the layer, but only the label font
        /// size and the maximum chart size are copied into the working copy, so the user's other
        /// edits survive the zoom change.
        /// </summary>
        public void UpdateAfterZoomRectChanged()
        {
            ChartPresentationDescription15 mapDescr = _mapLayer.Presentations.Charts.GetData();

            _chartData.LabelFont.Size = mapDescr.LabelFont.Size;
            _chartData.MaximumChartSize = mapDescr.MaximumChartSize;

            chartParamsControl1.UpdateAfterZoomRectChanged();

            _previewControl.UpdatePreview();

            // Runs after the copy so the checker is given the new sizes of the working
            // description.
            DirtyChecker.UpdateSizesAfterZoomChange(_chartData);
        }

        /// <summary>
        /// Maps the active tab to a TabPath by key; no active tab, and the Labels tab, both give
        /// Undefined.
        /// </summary>
        public TabPath GetActiveTab()
        {
            if (ultraTabControl1.ActiveTab == null)
            {
                return TabPath.Undefined;
            }

            if (ultraTabControl1.ActiveTab.Key == TAB_KEY_DATA)
            {
                return TabPath.ChartData;
            }

            if (ultraTabControl1.ActiveTab.Key == TAB_KEY_PRESENTATION)
            {
                return TabPath.ChartPresentation;
            }

            return TabPath.Undefined;
        }

        /// <summary>
        /// Activates and selects the tab for ChartData or ChartPresentation; any other value leaves
        /// the tabs unchanged.
        /// </summary>
        public void SetActiveTab(TabPath tabPath)
        {
            if (tabPath == TabPath.ChartData)
            {
                ultraTabControl1.Tabs[TAB_KEY_DATA].Active = true;
                ultraTabControl1.Tabs[TAB_KEY_DATA].Selected = true;
            }
            else if (tabPath == TabPath.ChartPresentation)
            {
                ultraTabControl1.Tabs[TAB_KEY_PRESENTATION].Active = true;
                ultraTabControl1.Tabs[TAB_KEY_PRESENTATION].Selected = true;
            }
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failing check shows its message, moves focus
        /// to the setting involved and returns false. Two size checks instead ask whether extra
        /// columns or series may be dropped: OK trims them and returns true at once without running
        /// the later checks, Cancel returns false. True is returned when nothing fails.
        /// </summary>
        public bool ValidateSettings()
        {
            ChartPresentationDescription15 chartData = getChartData();

            // Part-percentage bar and line, part map markers, polar and scatter series all need a
            // non-zero units-per-cube value.
            for (int i = 0; i < chartData.DataSeries.Length; i++)
            {
                if (chartData.DataSeries[i].Type == ChartType.PartPercentageBar ||
                    chartData.DataSeries[i].Type == ChartType.PartPercentageLine ||
                    chartData.DataSeries[i].Type == ChartType.MapMarkerParts ||
                    chartData.DataSeries[i].Type == ChartType.Polar ||
                    chartData.DataSeries[i].Type == ChartType.Scatter)
                {
                    if (chartData.UnitsPerCube == 0)
                    {
                        SetActiveTab(TabPath.ChartPresentation);
                        chartParamsControl1.SetFocusToUnitsPerCube();

                        MessageBox.Show(this, GuiStrings.UnitsPerCubeIsZero, GuiStrings.ChartConstraintsErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }
            }

            // At least one series must have a column; from then on DataSeries has at least one
            // element, which makes the DataSeries[0] accesses below valid.
            bool columnCount_Above_0 = false;

            for (int i = 0; i < chartData.DataSeries.Length; i++)
            {
                if (chartData.DataSeries[i].ColumnKeys != null && chartData.DataSeries[i].ColumnKeys.Length > 0)
                {
                    columnCount_Above_0 = true;
                    break;
                }
            }

            if (!columnCount_Above_0)
            {
                MessageBox.Show(this, GuiStrings.ColumnCountZero, GuiStrings.ChartConstraintsErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                dataSeriesDefinerControl1.ShowColumnSelectionDialog();
                return false;
            }

            // Only document charts are checked for formula-mode series with an empty filter.
            if (_containerType == ChartContainerType.Document)
            {
                for (int i = 0; i < chartData.DataSeries.Length; i++)
                {
                    if (chartData.DataSeries[i].SourceMode == ChartDataSourceMode.Formula && chartData.DataSeries[i].Filter == "")
                    {
                        SetActiveTab(TabPath.ChartPresentation);
                        chartParamsControl1.SetFocusToFilter();

                        MessageBox.Show(this, GuiStrings.FilterNotSet, GuiStrings.ChartConstraintsErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }
            }

            // The next three checks set a minimum column count for the first series: 2 for
            // percentage bars, 3 for box and mean-dot plots, 4 for spline box plots.
            if (chartData.DataSeries[0].Type == ChartType.PercentageBar &&  chartData.DataSeries[0].ColumnKeys.Length < 2)
            {
                MessageBox.Show(this, GuiManager.StringTable.Get("ChartControl_Msg_AtLeastNColumnsRequired", 2), GuiStrings.ChartConstraintsErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                dataSeriesDefinerControl1.ShowColumnSelectionDialog();
                dataSeriesDefinerControl1.SelectDataSeries(0);
                return false;
            }

            if (chartData.DataSeries[0].Type == ChartType.BoxPlot || chartData.DataSeries[0].Type == ChartType.MeanDotPlot)
            {
                if (chartData.DataSeries[0].ColumnKeys.Length < 3)
                {
                    MessageBox.Show(this, GuiManager.StringTable.Get("ChartControl_Msg_AtLeastNColumnsRequired", 3), GuiStrings.ChartConstraintsErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    dataSeriesDefinerControl1.ShowColumnSelectionDialog();
                    dataSeriesDefinerControl1.SelectDataSeries(0);
                    return false;
                }
            }

            if (chartData.DataSeries[0].Type == ChartType.SplineBoxPlot && chartData.DataSeries[0].ColumnKeys.Length < 4)
            {
                MessageBox.Show(this, GuiManager.StringTable.Get("ChartControl_Msg_AtLeastNColumnsRequired", 4), GuiStrings.ChartConstraintsErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                dataSeriesDefinerControl1.ShowColumnSelectionDialog();
                dataSeriesDefinerControl1.SelectDataSeries(0);
                return false;
            }
            // Gathers the distinct column keys over every series in first-seen order; for example
            // series keys [A, B] and [B, C] give [A, B, C].
            List<string> allColumns = new List<string>();
            for (int i = 0; i < chartData.DataSeries.Length; i++)
            {
                if (chartData.DataSeries[i].ColumnKeys != null)
                {
                    for (int j = 0; j < chartData.DataSeries[i].ColumnKeys.Length; j++)
                    {
                        if (!allColumns.Contains(chartData.DataSeries[i].ColumnKeys[j]))
                        {
                            allColumns.Add(chartData.DataSeries[i].ColumnKeys[j]);
                        }
                    }
                }
            }
            // Maximum number of distinct columns for the first series' type; -1 means no limit.
            // Together with the minimums above, percentage bars need exactly 2, box and mean-dot
            // plots exactly 3, and spline box plots exactly 4.
            int maxColumns = -1;
            if (chartData.DataSeries[0].Type == ChartType.Bar || chartData.DataSeries[0].Type == ChartType.Line || chartData.DataSeries[0].Type == ChartType.Area)
            {
                maxColumns = 1;
            }
            else if (chartData.DataSeries[0].Type == ChartType.PercentageBar)
            {
                maxColumns = 2;
            }
            else if (chartData.DataSeries[0].Type == ChartType.BoxPlot || chartData.DataSeries[0].Type == ChartType.MeanDotPlot)
            {
                maxColumns = 3;
            }
            else if (chartData.DataSeries[0].Type == ChartType.SplineBoxPlot)
            {
                maxColumns = 4;
            }

            // Example: a Bar chart whose series use A and B gives 2 distinct columns against a
            // limit of 1, so the dialog asks to keep only the first; for a limit of 1 the message
            // names the column whose key comes first in allColumns.
            if (maxColumns != -1 && allColumns.Count > maxColumns)
            {
                frmTooMuchColumnsDefined open = new frmTooMuchColumnsDefined();
                if (maxColumns == 1)
                {
                    string columnName = "";
                    // The column name is looked up only when there is a source layer; otherwise
                    // the message gets an empty name.
                    Layer sourceLayer = getSourceLayer();
                    if (sourceLayer != null)
                    {
                        columnName = sourceLayer.Columns[allColumns[0]].Name;
                    }
                    open.SetLabelText(GuiManager.StringTable.Get("ChartControl_Msg_OnlyOneColumnUsed", columnName));
                }
                else
                {
                    open.SetLabelText(GuiManager.StringTable.Get("ChartControl_Msg_OnlyNColumnsUsed", maxColumns));
                }
                // The dialog is shown between the BeforeShowModalDialog and AfterShowModalDialog
                // calls on GuiManager.
                GuiManager.Instance.BeforeShowModalDialog();
                DialogResult ret = open.ShowDialog(this);
                GuiManager.Instance.AfterShowModalDialog();
                if (ret == DialogResult.OK)
                {
                    dataSeriesDefinerControl1.KeepOnlyFirstColumns(maxColumns);
                    return true;
                }
                return false;
            }
            // The chart types listed below, and the raw type value tested last, use just one
            // series, so a second series leads to the offer to keep only the first.
            if (chartData.DataSeries.Length > 1)
            {
                if ( chartData.GlobalType == GlobalChartType.BoxPlot || 
                    chartData.GlobalType == GlobalChartType.MeanDotPlot || 
                    chartData.GlobalType == GlobalChartType.SplineBoxPlot || 
                    chartData.GlobalType == GlobalChartType.Pie ||
                    chartData.GlobalType == GlobalChartType.ProportionalPie ||
                    chartData.GlobalType == GlobalChartType.VariableProportionalPie ||
                    chartData.GlobalType == GlobalChartType.Polar ||
                    chartData.GlobalType == GlobalChartType.Scatter ||
                    chartData.GlobalType == GlobalChartType.ValueComparison2 ||
                    chartData.GlobalType == GlobalChartType.ValueComparison3 ||
                    (int)chartData.GlobalType == 255
                    )
                {
                    frmTooMuchColumnsDefined open = new frmTooMuchColumnsDefined();
                    open.SetLabelText(GuiManager.StringTable.Get("ChartControl_Msg_OnlyOneDataSeriesUsed"));
                    GuiManager.Instance.BeforeShowModalDialog();
                    DialogResult ret = open.ShowDialog(this);
                    GuiManager.Instance.AfterShowModalDialog();
                    if (ret == DialogResult.OK)
                    {
                        dataSeriesDefinerControl1.KeepOnlyFirstDataSeries();
                        return true;
                    }
                    return false;
                }
            }
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// initDescriptionFromMapLayer true takes mapLayer as the edited layer and reads its
        /// description; false keeps both _mapLayer and _chartData, and callers then pass _mapLayer.
        /// The layer checks run against the mapLayer argument. Exceptions are reported through
        /// GuiTools and give false, and the finally block turns the listeners back on after every
        /// return.
        /// </summary>
        private bool init(MapLayer mapLayer, bool showErrorMessage, bool initDescriptionFromMapLayer)
        {
            _controlEventListenersEnabled = false;

            try
            {
                // Checked before the object count, so a layer that has no numeric columns and is
                // also empty shows only the numeric-column message.
                if (!mapLayer.Layer.HasNumericColumns)
                {
                    _initializationErrorMessage = GuiManager.StringTable.Get("NoNumericColumnFound", mapLayer.Layer.Name);
                    if (showErrorMessage)
                    {
                        MessageBox.Show(this,_initializationErrorMessage, GuiManager.StringTable.Get("NoNumericColumnFoundHeader"), MessageBoxButtons.OK);
                    }

                    return false;
                }
                else
                    if (mapLayer.Layer.ObjectCount == 0)
                    {
                        _initializationErrorMessage = GuiManager.StringTable.Get("LayerIsEmptyError", mapLayer.Layer.Name);
                        if (showErrorMessage)
                        {
                            MessageBox.Show(this, _initializationErrorMessage, GuiManager.StringTable.Get("LayerIsEmptyErrorCaption"), MessageBoxButtons.OK);
                        }

                        return false;
                    }
                    else
                    {
                        // The dirty checker is off while the children are initialised and is
                        // turned on again only at the end, followed by SetInitialData, so its
                        // baseline is the description as it stands after validation and
                        // initialisation.
                        DirtyChecker.IsActive = false;

                        if (initDescriptionFromMapLayer)
                        {
                            _mapLayer = mapLayer;
                            _chartData = _mapLayer.Presentations.Charts.GetData();
                        }

                        // Must run before DataSeries[0] is read below; it may also replace
                        // _chartData, so later lines use the field rather than a copy held
                        // earlier.
                        if (!validateChartData())
                        {
                            return false;
                        }

                        // The type selector gets the global type together with the first series'
                        // type.
                        ApiChartIdentifier chart = new ApiChartIdentifier(_chartData.GlobalType, _chartData.DataSeries[0].Type);
                        _previewControl.ChartTypeSelectorControl.SelectedChart = chart;

                        dataSeriesDefinerControl1.Init(_mapLayer.Layer, _chartData);
                        chartParamsControl1.Init(getSourceLayer(), _chartData);
                        chartLabelsControl1.Init(_chartData);

                        _previewControl.Init(_mapLayer.Presentations.Charts, _chartData);
                        _previewControl.UpdatePreview();

                        _toolbar.InitShowHideLayerObjects(_chartData.DrawObjects);

                        DirtyChecker.IsActive = true;
                        DirtyChecker.SetInitialData(mapLayer, _chartData);

                        return true;
                    }
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
                return false;
            }
            finally
            {
                _controlEventListenersEnabled = true;
            }
        }

        /// <summary>
        /// Document-mode initialisation. The description and its data source come from the element;
        /// validation may pick a data source before the source layer is read, and the source
        /// chooser is filled while listeners are off. The equal-symbols button is updated here and
        /// after type changes, but not in map-layer init. Exceptions are reported and give false.
        /// </summary>
        private bool init(ChartElement chartElement)
        {
            _controlEventListenersEnabled = false;

            try
            {
                _initialChartElement = chartElement;

                _documentChartData = DocumentChartData.Create(chartElement);

                if (!validateChartData())
                {
                    return false;
                }

                DirtyChecker.IsActive = false;

                // Read after validation, because correctDocumentChartDataSource may have set the
                // data source that this layer comes from.
                Layer sourceLayer = getSourceLayer();

                initDocumentChartSourceControl(chartElement);

                ApiChartIdentifier chart = new ApiChartIdentifier(_documentChartData.Description.GlobalType, _documentChartData.Description.DataSeries[0].Type);
                _previewControl.ChartTypeSelectorControl.SelectedChart = chart;

                dataSeriesDefinerControl1.Init(sourceLayer, _documentChartData.Description);
                chartParamsControl1.Init(sourceLayer, _documentChartData);
                chartLabelsControl1.Init(_documentChartData);

                _previewControl.Init(chartElement, _documentChartData.Description);
                _previewControl.UpdatePreview();

                _toolbar.InitShowHideLayerObjects(_documentChartData.Description.DrawObjects);

                updateVisibilityOfEqualSymbolsButton();

                DirtyChecker.IsActive = true;
                DirtyChecker.SetInitialData(_documentChartData);

                return true;
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
                return false;
            }
            finally
            {
                _controlEventListenersEnabled = true;
            }
        }

        /// <summary>
        /// In document mode the source is either a MapLayer, whose layer is returned, or a Layer; a
        /// null DataSource gives null through the cast. Unknown mode also gives null.
        /// </summary>
        private Layer getSourceLayer()
        {
            if (_containerType == ChartContainerType.MapLayer)
            {
                return _mapLayer.Layer;
            }

            if (_containerType == ChartContainerType.Document)
            {
                if (_documentChartData.DataSource is MapLayer)
                {
                    return ((MapLayer)_documentChartData.DataSource).Layer;
                }

                return (Layer)_documentChartData.DataSource;
            }

            return null;
        }

        /// <summary>
        /// Returns the description the current mode edits, or null before any Init.
        /// </summary>
        private ChartPresentationDescription15 getChartData()
        {
            if (_containerType == ChartContainerType.MapLayer)
            {
                return _chartData;
            }

            if (_containerType == ChartContainerType.Document)
            {
                return _documentChartData.Description;
            }

            return null;
        }

        /// <summary>
        /// True at the first non-overlay layer that has numeric columns; false for a project with
        /// no such layer, including an empty one.
        /// </summary>
        private bool layerWithNumericColumnsExists(Project project)
        {
            foreach (Layer layer in project.Layers)
            {
                if (layer.Type != LayerType.RLF_Overlay && layer.HasNumericColumns)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the keys of the first count Integer or FloatingPoint columns in layer order;
        /// count -1 means all of them. Example: columns [text, int A, float B, int C] with count 2
        /// give [A, B]. Fewer numeric columns than count give fewer keys, and count 0 gives an
        /// empty list.
        /// </summary>
        private List<string> getFirstNumericColumnKeys(Layer layer, int count)
        {
            UnloadedColumnCollection allColumns =  layer.GetUnloadedColumns();
            List<UnloadedColumn> col = new List<UnloadedColumn>();
            for (int i = 0; i < allColumns.Count; i++)
            {
                if (allColumns[i].Type == LayerColumnType.Integer || allColumns[i].Type == LayerColumnType.FloatingPoint)
                {
                    col.Add(allColumns[i]);
                }
            }

            if (count == -1)
            {
                count = col.Count;
            }

            List<string> keys = new List<string>();
            for (int i = 0; i < col.Count; i++)
            {
                // Tested before each add, so count 0 stops before the first key is added.
                if (keys.Count == count)
                {
                    break;
                }

                keys.Add(col[i].Key);
            }

            return keys;
        }

        /// <summary>
        /// Fills the three source combo boxes and sets the radio buttons from the element's source.
        /// It runs while listeners are disabled, so none of the selections made here triggers a
        /// source change. A SourceLayer takes precedence over a SourceMapLayer; when the element
        /// has neither, the enabled states and radio buttons are left as they were.
        /// </summary>
        private void initDocumentChartSourceControl(ChartElement chartElement)
        {
            ComboBox layerComboBox = chooseLayoutChartSourceControl1.LayerComboBox;
            ComboBox mapComboBox = chooseLayoutChartSourceControl1.MapComboBox;
            ComboBox mapLayerComboBox = chooseLayoutChartSourceControl1.MapLayerComboBox;

            layerComboBox.Items.Clear();
            mapComboBox.Items.Clear();
            mapLayerComboBox.Items.Clear();

            Project project = GuiManager.RegioApplication.Project;
            foreach (Layer currentLayer in project.Layers)
            {
                if (currentLayer.Type != LayerType.RLF_Overlay)
                {
                    // Each layer is loaded to check for numeric columns, then closed again.
                    project.LoadResource(currentLayer);
                    if (currentLayer.HasNumericColumns)
                    {
                        layerComboBox.Items.Add(currentLayer);
                    }

                    project.CloseResource(currentLayer);
                }
            }

            // -1 means the element's current source was not found in the list; the first item is
            // then selected if the list has one.
            int selectIndex_Layer = -1;
            int selectIndex_MapLayer = -1;

            for (int i = 0; i < layerComboBox.Items.Count; i++)
            {
                Layer currLayer = (Layer)layerComboBox.Items[i];
                if (chartElement.SourceLayer != null && chartElement.SourceLayer.Equals(currLayer))
                {
                    selectIndex_Layer = i;
                    break;
                }
            }

            // A map is listed when at least one of its non-overlay map layers has numeric columns;
            // the layers are not loaded for this test, unlike the project layers above.
            foreach (Map map in chartElement.Page.Layout.AllMaps13)
            {
                bool numericColumnFound = false;
                foreach (MapLayer mapLayer in map.MapLayers)
                {
                    if (mapLayer.Layer.Type != LayerType.RLF_Overlay && mapLayer.Layer.HasNumericColumns)
                    {
                        numericColumnFound = true;

                        break;
                    }
                }

                if (numericColumnFound)
                {
                    mapComboBox.Items.Add(map);
                }
            }

            //select map element in map combobox
            for (int i = 0; i < mapComboBox.Items.Count; i++)
            {
                Map currMap = (Map)mapComboBox.Items[i];
                if (chartElement.SourceMapLayer != null && chartElement.SourceMapLayer.MapElement.Map.Equals(currMap))
                {
                    selectIndex_MapLayer = i;
                    break;
                }
            }

            if (chartElement.SourceLayer != null)
            {
                layerComboBox.Enabled = true;
                mapComboBox.Enabled = false;
                mapLayerComboBox.Enabled = false;
                chooseLayoutChartSourceControl1.MapLayerComboBoxLabel.Enabled = false;
                chooseLayoutChartSourceControl1.LayerRadioButton.Checked = true;
            }
            else
            {
                if (chartElement.SourceMapLayer != null)
                {
                    layerComboBox.Enabled = false;
                    mapComboBox.Enabled = true;
                    mapLayerComboBox.Enabled = true;
                    chooseLayoutChartSourceControl1.MapLayerComboBoxLabel.Enabled = true;
                    chooseLayoutChartSourceControl1.MapRadioButton.Checked = true;
                }
            }

            if (selectIndex_Layer != -1)
            {
                layerComboBox.SelectedIndex = selectIndex_Layer;
            }
            else
            {
                if (chooseLayoutChartSourceControl1.LayerComboBox.Items.Count > 0)
                {
                    layerComboBox.SelectedIndex = 0;
                }
            }

            if (selectIndex_MapLayer != -1)
            {
                mapComboBox.SelectedIndex = selectIndex_MapLayer;
            }
            else
            {
                if (chooseLayoutChartSourceControl1.MapComboBox.Items.Count > 0)
                {
                    mapComboBox.SelectedIndex = 0;
                }
            }

            // The map-layer combo is filled only for the selected map, with its non-overlay layers
            // that have numeric columns; the element's map layer is selected if it is among them,
            // otherwise the first entry.
            if (mapComboBox.SelectedItem != null)
            {
                Map selectedMap = (Map)mapComboBox.SelectedItem;

                foreach (MapLayer mapLayer in selectedMap.MapLayers)
                {
                    if (mapLayer.Layer.Type != LayerType.RLF_Overlay && mapLayer.Layer.HasNumericColumns)
                    {
                        mapLayerComboBox.Items.Add(mapLayer);
                    }
                }

                int selectIndex_MapLayer1 = -1;
                for (int i = 0; i < mapLayerComboBox.Items.Count; i++)
                {
                    MapLayer currMapLayer = (MapLayer)mapLayerComboBox.Items[i];
                    if (chartElement.SourceMapLayer != null && chartElement.SourceMapLayer.Equals(currMapLayer))
                    {
                        selectIndex_MapLayer1 = i;
                        break;
                    }
                }

                if (selectIndex_MapLayer1 != -1)
                {
                    mapLayerComboBox.SelectedIndex = selectIndex_MapLayer1;
                }
                else
                {
                    if (mapLayerComboBox.Items.Count > 0)
                    {
                        mapLayerComboBox.SelectedIndex = 0;
                    }
                }
            }

            // With no map listed, the map option cannot be chosen.
            if (mapComboBox.Items.Count == 0)
            {
                chooseLayoutChartSourceControl1.MapRadioButton.Enabled = false;
            }
            else
            {
                chooseLayoutChartSourceControl1.MapRadioButton.Enabled = true;
            }
        }

        /// <summary>
        /// Brings the description into a usable state for its source layer and fixes it in place:
        /// it supplies a document source if needed, initialises an empty map-layer description,
        /// fills in defaults, realigns the per-column arrays with the column keys and drops columns
        /// that are missing or not numeric. It returns false only when no document source can be
        /// found.
        /// </summary>
        private bool validateChartData()
        {
            Layer source = getSourceLayer();

            // A document chart without a source gets one chosen automatically; the layer is then
            // read again.
            if (_containerType == ChartContainerType.Document && source == null)
            {
                if (!correctDocumentChartDataSource())
                {
                    return false;
                }

                source = getSourceLayer();
            }

            // An uninitialised map-layer description is replaced by the template DialogManager
            // holds for this layer's key when that template is initialised, and otherwise filled
            // with defaults for the layer.
            if (_containerType == ChartContainerType.MapLayer && !_chartData.IsInitialized)
            {
                ChartPresentationDescription15 template = DialogManager.Instance.GetChartData(source.Key);

                if (template != null && template.IsInitialized)
                {
                    _chartData = template;
                }
                else
                {
                    _chartData.InitDefault(source);
                }
            }

            ChartPresentationDescription15 chartData = getChartData();

            if (chartData.UnitsPerCube == 0)
            {
                chartData.SetDefaultUnitsPerCubeValue(source);
            }

            // A compare type that is not among the available ones becomes the first available;
            // with none available it is left unchanged.
            ChartCompareType[] types = chartData.AvailableCompareTypes;
            bool contains = false;
            for (int i = 0; i < types.Length; i++)
            {
                if (types[i] == chartData.CompareType)
                {
                    contains = true;
                    break;
                }
            }

            if (!contains && types.Length > 0)
            {
                chartData.CompareType = types[0];
            }

            // Brushes are repaired before symbols because new symbols take their colour from the
            // brush at the same index, which is in range only once the brush array has as many
            // entries as there are column keys.
            for (int i = 0; i < chartData.DataSeries.Length; i++)
            {
                if (chartData.DataSeries[i].Brushes == null || chartData.DataSeries[i].Brushes.Length != chartData.DataSeries[i].ColumnKeys.Length)
                {
                    chartData.DataSeries[i].Brushes = chartData.GetDefaultColumnBrushes(GuiManager.RegioApplication, i, chartData.DataSeries[i].ColumnKeys.Length);
                }

                if (chartData.DataSeries[i].Symbols == null || chartData.DataSeries[i].Symbols.Length != chartData.DataSeries[i].ColumnKeys.Length)
                {
                    chartData.DataSeries[i].Symbols = new RgSymbol[chartData.DataSeries[i].ColumnKeys.Length];
                    PaletteManager.GetManager().GetDefaultSymbols(chartData.DataSeries[i].Symbols);
                    for (int j = 0; j < chartData.DataSeries[i].Symbols.Length; j++)
                    {
                        chartData.DataSeries[i].Symbols[j].ActiveColor = chartData.DataSeries[i].Brushes[j].ForeColor;
                    }
                }

                // Captions of the wrong length are replaced by a new array of nulls of the right
                // length.
                if (chartData.DataSeries[i].LegendColumnCaptions == null || chartData.DataSeries[i].LegendColumnCaptions.Length != chartData.DataSeries[i].ColumnKeys.Length)
                {
                    chartData.DataSeries[i].LegendColumnCaptions = new string[chartData.DataSeries[i].ColumnKeys.Length];
                }
            }

            // Keeps each series' keys that still exist as numeric columns, each with its brush and
            // symbol at the same index. Example: keys [A, B, C] with B removed give keys [A, C]
            // and brushes [b0, b2]. The arrays are replaced only when something was dropped.
            List<string> sel_list = new List<string>();
            List<RgBrush> sel_brush_list = new List<RgBrush>();
            List<RgSymbol> sel_symbols_list = new List<RgSymbol>();
            for (int j = 0; j < chartData.DataSeries.Length; j++)
            {
                sel_list.Clear();
                sel_brush_list.Clear();
                sel_symbols_list.Clear();

                for (int i = 0; i < chartData.DataSeries[j].ColumnKeys.Length; i++)
                {
                    string key = chartData.DataSeries[j].ColumnKeys[i];
                    if (source.Columns.Exist(key) && source.Columns[key].IsNumeric)
                    {
                        sel_list.Add(key);
                        sel_brush_list.Add(chartData.DataSeries[j].Brushes[i]);
                        sel_symbols_list.Add(chartData.DataSeries[j].Symbols[i]);
                    }
                }

                if (sel_list.Count < chartData.DataSeries[j].ColumnKeys.Length)
                {
                    chartData.DataSeries[j].ColumnKeys = sel_list.ToArray();
                    chartData.DataSeries[j].Brushes = sel_brush_list.ToArray();
                    chartData.DataSeries[j].Symbols = sel_symbols_list.ToArray();
                }
            }

            // When the object-name column key holds the exact text compared here, the source
            // layer's ID column is used instead.
            if (chartData.ObjectNameColumnKey == "-2147483648")
            {
                chartData.ObjectNameColumnKey = source.IdColumn.Key;
            }

            chartData.ValidateLabelPositions();
            chartData.ValidateCompareType();

            return true;
        }

        /// <summary>
        /// Chooses the non-overlay project layer with the most numeric columns, loading and closing
        /// each layer to count them. The comparison is strict, so on a tie the earlier layer wins,
        /// and a layer without numeric columns is never chosen. Example: counts 3, 5, 5 pick the
        /// second layer. False means no layer qualifies; a source already present, or map-layer
        /// mode, returns true without changes.
        /// </summary>
        private bool correctDocumentChartDataSource()
        {
            if (_containerType != ChartContainerType.Document || _documentChartData.DataSource != null)
            {
                return true;
            }

            int maxNumericColumnsInLayer = 0;
            Layer layerWithMaxNumericColumns = null;

            Project project = GuiComponentAccessor.Instance.RegioApplication.Project;

            for (int i = 0; i < project.Layers.Count; i++)
            {
                if (project.Layers[i].Type != LayerType.RLF_Overlay)
                {
                    project.LoadResource(project.Layers[i]);

                    int currNumericColumnCount = project.Layers[i].NumericColumnCount;
                    if (currNumericColumnCount > maxNumericColumnsInLayer)
                    {
                        maxNumericColumnsInLayer = currNumericColumnCount;
                        layerWithMaxNumericColumns = project.Layers[i];
                    }

                    project.CloseResource(project.Layers[i]);
                }
            }

            if (layerWithMaxNumericColumns != null)
            {
                _documentChartData.DataSource = layerWithMaxNumericColumns;

                return true;
            }

            return false;
        }

        //add the data series required by the new type
        private void validateNewChartType(GlobalChartType newType, ChartType newChartType)
        {
            // Runs before the description's type is updated. The loop reads DataSeries.Length
            // again on every pass, so it ends only once AddDataSeries has grown the series array
            // to the minimum count for the new global type.
            ChartPresentationDescription15 chartData = getChartData();
            Layer source = getSourceLayer();

            int numDataSeriesWithMinCountRequired = ChartPresentationDescription15.GetMinDataSeriesCount(newType);
            while (chartData.DataSeries.Length< numDataSeriesWithMinCountRequired)
            {
                Column[] columns = chartData.GetColumnsForNewDataSeries(source, 2);
                string[] keys = new string[columns.Length];
                for (int i = 0; i < columns.Length; i++)
                {
                    keys[i] = columns[i].Key;
                }

                dataSeriesDefinerControl1.AddDataSeries(false);                
            }

            // Bubble and XY charts that have only one series get a second one.
            if (chartData.DataSeries.Length == 1)
            {
                if (newChartType == ChartType.BubbleChart || newChartType == ChartType.XYChart)
                {
                    Column[] columns = chartData.GetColumnsForNewDataSeries(source, 2);
                    string[] keys = new string[columns.Length];
                    for (int i = 0; i < columns.Length; i++)
                    {
                        keys[i] = columns[i].Key;
                    }

                    dataSeriesDefinerControl1.AddDataSeries(false);                    
                }
            }
        }

        /// <summary>
        /// Switches a document chart to a Layer or MapLayer source, rebuilding each series' keys,
        /// brushes and symbols in one of three ways. If the resolved layer is unchanged, everything
        /// is kept. If a template for the new layer is initialised, its columns are taken.
        /// Otherwise the first two numeric columns of the new layer are used. The stored DataSource
        /// keeps the object as given, so a MapLayer stays a MapLayer.
        /// </summary>
        private void changeDocumentChartDataSource(object newDataSource)
        {
            Layer newSource = null;
            if (newDataSource is Layer)
            {
                newSource = (Layer)newDataSource;
            }
            else if (newDataSource is MapLayer)
            {
                newSource = ((MapLayer)newDataSource).Layer;
            }

            List<List<string>> keysPerChartColumns = new List<List<string>>();
            List<List<RgBrush>> brushesPerChartColumns = new List<List<RgBrush>>();
            List<List<RgSymbol>> symbolsPerChartColumns = new List<List<RgSymbol>>();

            for (int i = 0; i < _documentChartData.Description.DataSeries.Length; i++)
            {
                keysPerChartColumns.Add(new List<string>());
                brushesPerChartColumns.Add(new List<RgBrush>());
                symbolsPerChartColumns.Add(new List<RgSymbol>());
            }

            Layer oldSource = null;
            if (_documentChartData.DataSource is Layer)
            {
                oldSource = (Layer)_documentChartData.DataSource;
            }
            else if (_documentChartData.DataSource is MapLayer)
            {
                oldSource = ((MapLayer)_documentChartData.DataSource).Layer;
            }

            // With no previous source the source always counts as changed; choosing a MapLayer
            // whose layer equals the old Layer counts as unchanged.
            bool sourceChanged = oldSource == null || !oldSource.Equals(newSource);
            ChartPresentationDescription15 newChartTemplate = DialogManager.Instance.GetChartData(newSource.Key);

            if (!sourceChanged)
            {
                for (int i = 0; i < _documentChartData.Description.DataSeries.Length; i++)
                {
                    for (int j = 0; j < _documentChartData.Description.DataSeries[i].ColumnKeys.Length; j++)
                    {
                        keysPerChartColumns[i].Add(_documentChartData.Description.DataSeries[i].ColumnKeys[j]);
                        brushesPerChartColumns[i].Add(_documentChartData.Description.DataSeries[i].Brushes[j]);
                        symbolsPerChartColumns[i].Add(_documentChartData.Description.DataSeries[i].Symbols[j]);
                    }
                }
            }
            else if (newChartTemplate != null && newChartTemplate.IsInitialized)
            {
                // Template columns are copied only up to the current number of series and, within
                // each series, up to its current column count. Example: a template series with 4
                // columns and a current series with 2 gives the first 2 template columns. A series
                // with no template counterpart ends up with no columns.
                for (int i = 0; i < newChartTemplate.DataSeries.Length; i++)
                {

                    if (i == _documentChartData.Description.DataSeries.Length)
                    {
                        break;
                    }

                    for (int j = 0; j < newChartTemplate.DataSeries[i].ColumnKeys.Length; j++)
                    {
                        if (j == _documentChartData.Description.DataSeries[i].ColumnKeys.Length)
                        {
                            break;
                        }

                        keysPerChartColumns[i].Add(newChartTemplate.DataSeries[i].ColumnKeys[j]);
                        brushesPerChartColumns[i].Add(newChartTemplate.DataSeries[i].Brushes[j]);
                        symbolsPerChartColumns[i].Add(newChartTemplate.DataSeries[i].Symbols[j]);
                    }

                }
            }
            else
            {
                // Every series gets the same first two numeric columns; brushes and symbols are
                // reused by position, and positions beyond the old column count get red ones.
                // Example: one old column and new columns [X, Y] give brushes [old0, red].
                List<string> columnKeys = getFirstNumericColumnKeys(newSource, 2);

                for (int i = 0; i < _documentChartData.Description.DataSeries.Length; i++)
                {
                    for (int j = 0; j < columnKeys.Count; j++)
                    {
                        keysPerChartColumns[i].Add(columnKeys[j]);
                        if (j < _documentChartData.Description.DataSeries[i].ColumnKeys.Length)
                        {
                            brushesPerChartColumns[i].Add(_documentChartData.Description.DataSeries[i].Brushes[j]);
                            symbolsPerChartColumns[i].Add(_documentChartData.Description.DataSeries[i].Symbols[j]);
                        }
                        else
                        {
                            brushesPerChartColumns[i].Add(new RgBrush(System.Drawing.Color.Red));
                            symbolsPerChartColumns[i].Add(new RgSymbol(System.Drawing.Color.Red));
                        }
                    }
                }
            }

            for (int i = 0; i < _documentChartData.Description.DataSeries.Length; i++)
            {
                _documentChartData.Description.DataSeries[i].ColumnKeys = keysPerChartColumns[i].ToArray();
                _documentChartData.Description.DataSeries[i].Brushes = brushesPerChartColumns[i].ToArray();
                _documentChartData.Description.DataSeries[i].Symbols = symbolsPerChartColumns[i].ToArray();
            }

            _documentChartData.DataSource = newDataSource;

            // Every series is set to the All source mode after a source change.
            for (int i = 0; i < _documentChartData.Description.DataSeries.Length; i++)
            {
                _documentChartData.Description.DataSeries[i].SourceMode = ChartDataSourceMode.All;
            }

            chartParamsControl1.DocumentChartSourceChanged();

            dataSeriesDefinerControl1.Init(newSource, _documentChartData.Description);
            _previewControl.SetDocumentChartDataSource(newDataSource);
            _previewControl.UpdatePreview();

            chartDataChanged();
        }

        /// <summary>
        /// Reports the current description to DirtyChecker in the form the mode uses; a missing
        /// description, or Unknown mode, sends nothing.
        /// </summary>
        private void chartDataChanged()
        {
            if (_containerType == ChartContainerType.MapLayer)
            {
                if (_chartData != null)
                {
                    DirtyChecker.DataChanged(_mapLayer, _chartData);
                }
            }
            else if (_containerType == ChartContainerType.Document)
            {
                //document
                if (_documentChartData != null)
                {
                    DirtyChecker.DataChanged(_documentChartData);
                }
            }
        }

        /// <summary>
        /// Sizes the child controls by hand and does nothing until a tab is active, since the tab
        /// pages are sized from the active tab page. The area left after the toolbar, and in
        /// document mode also after the source chooser, is split 30% to the preview and 70% to the
        /// tabs, less 4 or 10 pixels. Example: height 600 and toolbar 40 in map-layer mode give
        /// 560, a 168-pixel preview and a 388-pixel tab control.
        /// </summary>
        private void updateControlPositions()
        {
            if (ultraTabControl1.ActiveTab == null)
            {
                return;
            }

            // Lets the parameter panel scroll once it is smaller than the parameter control's
            // minimum size.
            pnlChartParamsContainer.AutoScrollMinSize = chartParamsControl1.MinimumSize;

            if (_containerType == ChartContainerType.MapLayer)
            {
                chooseLayoutChartSourceControl1.Visible = false;

                int spaceForTabControl = Height - _toolbar.Height;
                int previewHeight = (int)(spaceForTabControl * 0.30);
                int tabControlHeight = (int)(spaceForTabControl * 0.70) - 4;

                pnlPreviewContainer.Location = new System.Drawing.Point(0, 0);
                pnlPreviewContainer.Size = new System.Drawing.Size(Width, previewHeight);
                _previewControl.Location = new System.Drawing.Point(0, 0);
                _previewControl.Size = pnlPreviewContainer.Size;

                ultraTabControl1.Location = new System.Drawing.Point(3, pnlPreviewContainer.Bottom + 3);
                ultraTabControl1.Size = new System.Drawing.Size(Width - 6, tabControlHeight);

                // All three tab pages take the active page's size, so the later size calculations
                // can read any of them.
                utpCtrl_Data.Size = ultraTabControl1.ActiveTab.TabPage.Size;
                utpCtrl_Presentation.Size = ultraTabControl1.ActiveTab.TabPage.Size;
                utpCtrl_Labels.Size = ultraTabControl1.ActiveTab.TabPage.Size;

                dataSeriesDefinerControl1.Location = new System.Drawing.Point(3, 0);
                dataSeriesDefinerControl1.Size = new System.Drawing.Size(utpCtrl_Data.Width - 6, utpCtrl_Data.Height);

                pnlChartParamsContainer.Location = new System.Drawing.Point(0, 0);
                pnlChartParamsContainer.Size = new System.Drawing.Size(utpCtrl_Presentation.Width, utpCtrl_Presentation.Height);
                chartParamsControl1.Size = new System.Drawing.Size(pnlChartParamsContainer.ClientSize.Width, chartParamsControl1.Height);

                pnlChartLabelsContainer.Location = new System.Drawing.Point(0, 0);
                pnlChartLabelsContainer.Size = new System.Drawing.Size(utpCtrl_Labels.Width, utpCtrl_Labels.Height);
                chartLabelsControl1.Size = new System.Drawing.Size(pnlChartLabelsContainer.ClientSize.Width - 6, chartLabelsControl1.Height);

                // The buttons for showing or hiding layer objects and for legend settings are
                // shown only for map-layer charts.
                _toolbar.ButtonVisible_ShowHideLayerObjects = true;
                _toolbar.ButtonVisible_LegendSettings = true;

                _toolbar.Location = new System.Drawing.Point(3, ultraTabControl1.Bottom + 1);
                _toolbar.Size = new System.Drawing.Size(ultraTabControl1.Width, _toolbar.Height);
            }
            else if (_containerType == ChartContainerType.Document)
            {
                chooseLayoutChartSourceControl1.Visible = true;

                int spaceForTabControl = Height - chooseLayoutChartSourceControl1.Height - _toolbar.Height;
                int previewHeight = (int)(spaceForTabControl * 0.30);
                int tabControlHeight = (int)(spaceForTabControl * 0.70) - 10;

                pnlPreviewContainer.Location = new System.Drawing.Point(0, chooseLayoutChartSourceControl1.Bottom + 3);
                pnlPreviewContainer.Size = new System.Drawing.Size(Width, previewHeight);
                _previewControl.Location = new System.Drawing.Point(0, 0);
                _previewControl.Size = pnlPreviewContainer.Size;

                ultraTabControl1.Location = new System.Drawing.Point(3, pnlPreviewContainer.Bottom + 3);
                ultraTabControl1.Size = new System.Drawing.Size(Width - 6, tabControlHeight);


                utpCtrl_Data.Size = ultraTabControl1.ActiveTab.TabPage.Size;
                utpCtrl_Presentation.Size = ultraTabControl1.ActiveTab.TabPage.Size;
                utpCtrl_Labels.Size = ultraTabControl1.ActiveTab.TabPage.Size;

                dataSeriesDefinerControl1.Location = new System.Drawing.Point(3, 0);
                dataSeriesDefinerControl1.Size = new System.Drawing.Size(utpCtrl_Data.Width - 6, utpCtrl_Data.Height);

                pnlChartParamsContainer.Location = new System.Drawing.Point(0, 0);
                // The height is taken from the data page, which was given the same size as the
                // presentation page above.
                pnlChartParamsContainer.Size = new System.Drawing.Size(utpCtrl_Presentation.Width, utpCtrl_Data.Height);
                chartParamsControl1.Size = new System.Drawing.Size(pnlChartParamsContainer.ClientSize.Width, chartParamsControl1.Height);

                pnlChartLabelsContainer.Location = new System.Drawing.Point(0, 0);
                pnlChartLabelsContainer.Size = new System.Drawing.Size(utpCtrl_Labels.Width, utpCtrl_Labels.Height);
                chartLabelsControl1.Size = new System.Drawing.Size(pnlChartLabelsContainer.ClientSize.Width - 6, chartLabelsControl1.Height);

                _toolbar.ButtonVisible_ShowHideLayerObjects = false;
                _toolbar.ButtonVisible_LegendSettings = false;

                _toolbar.Location = new System.Drawing.Point(3, ultraTabControl1.Bottom + 1);
                _toolbar.Size = new System.Drawing.Size(ultraTabControl1.Width, _toolbar.Height);
            }
        }

        /// <summary>
        /// The equal-attributes button appears only for time charts and time overlay charts.
        /// </summary>
        private void updateVisibilityOfEqualSymbolsButton()
        {
            ChartPresentationDescription15 chartData = getChartData();

            if (chartData.GlobalType == GlobalChartType.TimeChart || chartData.GlobalType == GlobalChartType.TimeOverlayChart)
            {
                _toolbar.ButtonVisible_EqualAttributes = true;
            }
            else
            {
                _toolbar.ButtonVisible_EqualAttributes = false;
            }
        }

        /// <summary>
        /// In map-layer mode the layout waits until a layer has been set and is open locally; in
        /// the other modes every size change lays the controls out and redraws the preview.
        /// </summary>
        private void handle_ChartControl_SizeChanged(object sender, EventArgs e)
        {
            if (_containerType == ChartContainerType.MapLayer)
            {
                if (_mapLayer == null || !_mapLayer.Layer.IsLocalOpen)
                {
                    return;
                }
            }

            updateControlPositions();
            _previewControl.UpdatePreview();
        }

        /// <summary>
        /// The parameter and label controls are told about the series change before the preview is
        /// redrawn and the dirty state is updated.
        /// </summary>
        private void handle_dataSeriesDefinerControl1_DataChanged(object sender, EventArgs e)
        {
            chartParamsControl1.DataSeriesChanged();
            chartLabelsControl1.DataSeriesChanged();
            _previewControl.UpdatePreview();
            chartDataChanged();
        }

        /// <summary>
        /// With a pie type selected and at least one series left, a first-series type from the Out
        /// variants is mapped back to its base pie type, for example ProportionalOut2ValuePie to
        /// Pie. Only the first series' type changes, and this handler neither redraws the preview
        /// nor calls chartDataChanged.
        /// </summary>
        private void handle_dataSeriesDefinerControl1_AfterRemoveDataSeries(object sender, EventArgs e)
        {
            //determine the new chart type, if a pie-based chart was modified

            ChartTypeSelectorControl cc = _previewControl.ChartTypeSelectorControl;

            if (cc.PiesSelected)
            {
                ChartPresentationDescription15 data = getChartData();
                if (data.DataSeries.Length == 0)
                {
                    return;
                }

                if (data.DataSeries[0].Type == ChartType.ProportionalOut2ValuePie)
                {
                    data.DataSeries[0].Type = ChartType.Pie;
                }
                else if (data.DataSeries[0].Type == ChartType.ProportionalOut3ValuePie)
                {
                    data.DataSeries[0].Type = ChartType.PartPercentagePie;
                }
                else if (data.DataSeries[0].Type == ChartType.ProportionalOut2ValuePartPie)
                {
                    data.DataSeries[0].Type = ChartType.ProportionalPie;
                }
                else if (data.DataSeries[0].Type == ChartType.ProportionalOut3ValuePartPie)
                {
                    data.DataSeries[0].Type = ChartType.ProportionalPartPercentagePie;
                }
                else if (data.DataSeries[0].Type == ChartType.VariableProportionalOut3ValuePie)
                {
                    data.DataSeries[0].Type = ChartType.VariableProportionalPartPercentagePie;
                }
                else if (data.DataSeries[0].Type == ChartType.VariableProportionalOut2ValuePie)
                {
                    data.DataSeries[0].Type = ChartType.VariableProportionalPie;
                }
            }
        }

        private void handle_chartParamsControl1_ObjectModeChanged(object sender, EventArgs e)
        {
            chartLabelsControl1.ObjectModeChanged();
        }

        private void handle_chartParamsControl1_ParamsChanged(object sender, EventArgs e)
        {
            _previewControl.UpdatePreview();
            chartDataChanged();
        }

        private void handle_chartLabelsControl1_ParamsChanged(object sender, EventArgs e)
        {
            _previewControl.UpdatePreview();
            chartDataChanged();
        }

        /// <summary>
        /// validateNewChartType runs before UpdateType so that the series the new type needs are in
        /// place when the type is applied; the children, the preview, the equal-attributes button
        /// and the dirty state follow.
        /// </summary>
        private void handle_ChartTypeSelectorControl_ChartTypeChanged(object sender, EventArgs e)
        {
            ApiChartIdentifier newChart = _previewControl.ChartTypeSelectorControl.SelectedChart;

            ChartPresentationDescription15 chartData = getChartData();

            validateNewChartType(newChart.GlobalType, newChart.ChartType);

            chartData.UpdateType(newChart.GlobalType, newChart.ChartType);

            chartParamsControl1.ChartTypeChanged();
            chartLabelsControl1.ChartTypeChanged();
            dataSeriesDefinerControl1.ChartTypeChanged();
            _previewControl.UpdatePreview();

            updateVisibilityOfEqualSymbolsButton();

            chartDataChanged();
        }



        //only for document charts editing
        private void handle_MapRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Checked on every event because initialisation sets these controls while listeners
            // are off.
            if (_controlEventListenersEnabled == false)
            {
                return;
            }

            // CheckedChanged is also raised for the button being unchecked, so only the newly
            // checked option enables its combos and switches the source.
            if (chooseLayoutChartSourceControl1.MapRadioButton.Checked)
            {
                chooseLayoutChartSourceControl1.LayerComboBox.Enabled = false;
                chooseLayoutChartSourceControl1.MapComboBox.Enabled = true;
                chooseLayoutChartSourceControl1.MapLayerComboBox.Enabled = true;
                chooseLayoutChartSourceControl1.MapLayerComboBoxLabel.Enabled = true;

                changeDocumentChartDataSource(chooseLayoutChartSourceControl1.MapLayerComboBox.SelectedItem);
            }
        }

        //only for document charts editing
        private void hamdle_LayerRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (_controlEventListenersEnabled == false)
            {
                return;
            }

            if (chooseLayoutChartSourceControl1.LayerRadioButton.Checked)
            {
                chooseLayoutChartSourceControl1.LayerComboBox.Enabled = true;
                chooseLayoutChartSourceControl1.MapComboBox.Enabled = false;
                chooseLayoutChartSourceControl1.MapLayerComboBox.Enabled = false;
                chooseLayoutChartSourceControl1.MapLayerComboBoxLabel.Enabled = false;

                changeDocumentChartDataSource(chooseLayoutChartSourceControl1.LayerComboBox.SelectedItem);
            }
        }

        //only for document charts editing
        private void handle_MapComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // After this handler rebuilds the map-layer list, selecting its first entry raises
            // that combo's own handler, which switches the source; the final call here then finds
            // the same layer and keeps the columns.
            if (_controlEventListenersEnabled == false)
            {
                return;
            }

            ComboBox mapComboBox = chooseLayoutChartSourceControl1.MapComboBox;
            ComboBox mapLayerComboBox = chooseLayoutChartSourceControl1.MapLayerComboBox;

            if (mapComboBox.SelectedItem != null)
            {
                // The map-layer list is rebuilt for the chosen map, and its first entry is
                // selected. As at initialisation, layers without numeric columns are left out.
                mapLayerComboBox.Items.Clear();

                Map selectedMap = (Map)mapComboBox.SelectedItem;

                foreach (MapLayer mapLayer in selectedMap.MapLayers)
                {
                    if (mapLayer.Layer.Type != LayerType.RLF_Overlay && mapLayer.Layer.HasNumericColumns)
                    {
                        mapLayerComboBox.Items.Add(mapLayer);
                    }
                }

                if (mapLayerComboBox.Items.Count > 0)
                {
                    mapLayerComboBox.SelectedIndex = 0;
                }
            }

            changeDocumentChartDataSource(mapLayerComboBox.SelectedItem);
        }

        //only for document charts editing
        private void handle_MapLayerComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_controlEventListenersEnabled == false)
            {
                return;
            }

            changeDocumentChartDataSource(chooseLayoutChartSourceControl1.MapLayerComboBox.SelectedItem);
        }

        //only for document charts editing
        private void handle_LayerComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_controlEventListenersEnabled == false)
            {
                return;
            }

            changeDocumentChartDataSource(chooseLayoutChartSourceControl1.LayerComboBox.SelectedItem);
        }

        private void handle_toolbar_EqualAttributesClicked(object sender, EventArgs e)
        {
            dataSeriesDefinerControl1.SetEqualSymbols();
        }

        /// <summary>
        /// The toolbar's show-objects state is written into the description that the current mode
        /// edits, and the dirty state is updated.
        /// </summary>
        private void handle_toolbar_ShowHideLayerObjectsClicked(object sender, EventArgs e)
        {
            ChartPresentationDescription15 chartData = getChartData();
            chartData.DrawObjects = _toolbar.ShowLayerObjects;
            chartDataChanged();
        }

#region Designer
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        // Required method for Designer support - do not modify 
        // the contents of this method with the code editor.
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChartControl));
            Infragistics.Win.Appearance appearance22 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance24 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.Appearance appearance41 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.Appearance appearance42 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.Appearance appearance60 = new Infragistics.Win.Appearance();
            this.utpCtrl_Data = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.dataSeriesDefinerControl1 = new DataSeriesDefinerControl();
            this.utpCtrl_Presentation = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.pnlChartParamsContainer = new System.Windows.Forms.Panel();
            this.chartParamsControl1 = new ChartParamsControl();
            this.utpCtrl_Labels = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.pnlChartLabelsContainer = new System.Windows.Forms.Panel();
            this.chartLabelsControl1 = new ChartLabelsControl();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.pnlPreviewContainer = new System.Windows.Forms.Panel();
            this.chooseLayoutChartSourceControl1 = new SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15.ChooseDocumentChartSourceControl();
            this._toolbar = new PresentationToolbar();
            this.utpCtrl_Data.SuspendLayout();
            this.utpCtrl_Presentation.SuspendLayout();
            this.pnlChartParamsContainer.SuspendLayout();
            this.utpCtrl_Labels.SuspendLayout();
            this.pnlChartLabelsContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // utpCtrl_Data
            // 
            this.utpCtrl_Data.Controls.Add(this.dataSeriesDefinerControl1);
            resources.ApplyResources(this.utpCtrl_Data, "utpCtrl_Data");
            this.utpCtrl_Data.Name = "utpCtrl_Data";
            // 
            // dataSeriesDefinerControl1
            // 
            this.dataSeriesDefinerControl1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            this.dataSeriesDefinerControl1.ChartTypeSelectorControl = null;
            resources.ApplyResources(this.dataSeriesDefinerControl1, "dataSeriesDefinerControl1");
            this.dataSeriesDefinerControl1.Name = "dataSeriesDefinerControl1";
            // 
            // utpCtrl_Presentation
            // 
            this.utpCtrl_Presentation.Controls.Add(this.pnlChartParamsContainer);
            resources.ApplyResources(this.utpCtrl_Presentation, "utpCtrl_Presentation");
            this.utpCtrl_Presentation.Name = "utpCtrl_Presentation";
            // 
            // pnlChartParamsContainer
            // 
            resources.ApplyResources(this.pnlChartParamsContainer, "pnlChartParamsContainer");
            this.pnlChartParamsContainer.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            this.pnlChartParamsContainer.Controls.Add(this.chartParamsControl1);
            this.pnlChartParamsContainer.Name = "pnlChartParamsContainer";
            // 
            // chartParamsControl1
            // 
            this.chartParamsControl1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            resources.ApplyResources(this.chartParamsControl1, "chartParamsControl1");
            this.chartParamsControl1.Name = "chartParamsControl1";
            // 
            // utpCtrl_Labels
            // 
            this.utpCtrl_Labels.Controls.Add(this.pnlChartLabelsContainer);
            resources.ApplyResources(this.utpCtrl_Labels, "utpCtrl_Labels");
            this.utpCtrl_Labels.Name = "utpCtrl_Labels";
            // 
            // pnlChartLabelsContainer
            // 
            resources.ApplyResources(this.pnlChartLabelsContainer, "pnlChartLabelsContainer");
            this.pnlChartLabelsContainer.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            this.pnlChartLabelsContainer.Controls.Add(this.chartLabelsControl1);
            this.pnlChartLabelsContainer.Name = "pnlChartLabelsContainer";
            // 
            // chartLabelsControl1
            // 
            this.chartLabelsControl1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            resources.ApplyResources(this.chartLabelsControl1, "chartLabelsControl1");
            this.chartLabelsControl1.Name = "chartLabelsControl1";
            // 
            // ultraTabControl1
            // 
            appearance22.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            appearance22.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(230)))), ((int)(((byte)(234)))));
            appearance22.ThemedElementAlpha = Infragistics.Win.Alpha.UseAlphaLevel;
            this.ultraTabControl1.Appearance = appearance22;
            appearance24.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
            this.ultraTabControl1.ClientAreaAppearance = appearance24;
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.utpCtrl_Data);
            this.ultraTabControl1.Controls.Add(this.utpCtrl_Presentation);
            this.ultraTabControl1.Controls.Add(this.utpCtrl_Labels);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.FlatAngled;
            appearance41.BackColor = System.Drawing.SystemColors.Window;
            ultraTab1.Appearance = appearance41;
            ultraTab1.Key = TAB_KEY_DATA;
            ultraTab1.TabPage = this.utpCtrl_Data;
            resources.ApplyResources(ultraTab1, "ultraTab1");
            ultraTab1.ForceApplyResources = "";
            appearance42.BackColor = System.Drawing.SystemColors.Window;
            ultraTab2.Appearance = appearance42;
            ultraTab2.Key = TAB_KEY_PRESENTATION;
            ultraTab2.TabPage = this.utpCtrl_Presentation;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            ultraTab2.ForceApplyResources = "";
            appearance60.BackColor = System.Drawing.SystemColors.Window;
            ultraTab3.Appearance = appearance60;
            ultraTab3.Key = "Labels";
            ultraTab3.TabPage = this.utpCtrl_Labels;
            resources.ApplyResources(ultraTab3, "ultraTab3");
            ultraTab3.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1,
            ultraTab2,
            ultraTab3});
            this.ultraTabControl1.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
            this.ultraTabControl1.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // pnlPreviewContainer
            // 
            this.pnlPreviewContainer.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            resources.ApplyResources(this.pnlPreviewContainer, "pnlPreviewContainer");
            this.pnlPreviewContainer.Name = "pnlPreviewContainer";
            // 
            // chooseLayoutChartSourceControl1
            // 
            resources.ApplyResources(this.chooseLayoutChartSourceControl1, "chooseLayoutChartSourceControl1");
            this.chooseLayoutChartSourceControl1.Name = "chooseLayoutChartSourceControl1";
            // 
            // _toolbar
            // 
            this._toolbar.ButtonTooltip_Settings = "";
            this._toolbar.ButtonVisible_DefineSizes = false;
            this._toolbar.ButtonVisible_Distribution = false;
            this._toolbar.ButtonVisible_EqualAttributes = true;
            this._toolbar.ButtonVisible_LegendSettings = true;
            this._toolbar.ButtonVisible_LoadSaveRanges = false;
            this._toolbar.ButtonVisible_RangeBounds = false;
            this._toolbar.ButtonVisible_RangeCount = false;
            this._toolbar.ButtonVisible_Settings = false;
            this._toolbar.ButtonVisible_ShowDataDistribution = false;
            this._toolbar.ButtonVisible_ShowHideLayerObjects = true;
            resources.ApplyResources(this._toolbar, "_toolbar");
            this._toolbar.Name = "_toolbar";
            // 
            // ChartControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            this.Controls.Add(this.pnlPreviewContainer);
            this.Controls.Add(this.ultraTabControl1);
            this.Controls.Add(this.chooseLayoutChartSourceControl1);
            this.Controls.Add(this._toolbar);
            this.Name = "ChartControl";
            this.utpCtrl_Data.ResumeLayout(false);
            this.utpCtrl_Presentation.ResumeLayout(false);
            this.pnlChartParamsContainer.ResumeLayout(false);
            this.utpCtrl_Labels.ResumeLayout(false);
            this.pnlChartLabelsContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
#endregion

        /// <summary>
        /// Source chooser with layer and map options, shown only in document mode.
        /// </summary>
        private ChooseDocumentChartSourceControl chooseLayoutChartSourceControl1;




        /// <summary>
        /// Holds three tabs keyed Data, Presentation and Labels.
        /// </summary>
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl utpCtrl_Data;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl utpCtrl_Presentation;

        private DataSeriesDefinerControl dataSeriesDefinerControl1;

        /// <summary>
        /// Scrollable host for the parameter control; its minimum scroll size is set in
        /// updateControlPositions.
        /// </summary>
        private System.Windows.Forms.Panel pnlChartParamsContainer;
        private ChartParamsControl chartParamsControl1;
        /// <summary>
        /// Host for the preview control added in the constructor.
        /// </summary>
        private System.Windows.Forms.Panel pnlPreviewContainer;


        /// <summary>
        /// Bottom toolbar; the buttons shown depend on the mode and on the chart type.
        /// </summary>
        private PresentationToolbar _toolbar;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl utpCtrl_Labels;
        private System.Windows.Forms.Panel pnlChartLabelsContainer;
        private ChartLabelsControl chartLabelsControl1;
    }
}
