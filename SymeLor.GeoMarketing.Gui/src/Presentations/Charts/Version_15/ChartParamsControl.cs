/*
 * Edits the display parameters of one chart description inside a WinForms user control, either for
 * a chart attached to a map layer or for a chart placed in a document. An Init overload fixes the
 * container type and the data. After that, getChartData returns the matching description,
 * initContainerSpecific arranges and sizes the group boxes, and initControls copies every value
 * into the editors while _controlEventListenersEnabled is false. Each handler writes its control's
 * value back into the description and raises ParamsChanged, and the object-mode handler also
 * raises ObjectModeChanged. In document mode the user can address one data series or all of them
 * through cmbDataSeries. Units-per-cube values are remembered per layer key and first column key
 * in _upcValueList.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Shared;
using Trace = System.Diagnostics.Trace;
using ChartType = SymeLor.GeoMarketing.Api.ChartType;
using ChartFaceDirection = SymeLor.GeoMarketing.Api.ChartFaceDirection;

namespace SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15
{
    using ChartCompareType = SymeLor.GeoMarketing.Api.ChartCompareType;
    using ChartLabelType = SymeLor.GeoMarketing.Api.ChartLabelType;
    /// <summary>
    /// Shows nothing useful until one Init overload has run. Before that _containerType is Unknown,
    /// getChartData returns null, and the paint, click and label handlers return early on that
    /// null.
    /// </summary>
    internal class ChartParamsControl : UserControl
    {
        #region members

        /// <summary>
        /// Smallest width in pixels that initContainerSpecific allows. The minimum height is taken
        /// from the laid-out group boxes instead.
        /// </summary>
        private const Int32 MINIMUM_CONTROL_WIDTH = 270;

        /// <summary>
        /// Selects which field getChartData reads. It is set only by the two Init overloads and
        /// stays Unknown until one of them runs.
        /// </summary>
        private ChartControl.ChartContainerType _containerType = ChartControl.ChartContainerType.Unknown;

        /// <summary>
        /// Description edited when the container is MapLayer. It is not read in Document mode.
        /// </summary>
        private ChartPresentationDescription15 _chartData;
        /// <summary>
        /// Document-side data. Its Description is edited in Document mode, and its DataSource
        /// decides which source modes are offered and which layer the filter dialog opens on.
        /// </summary>
        private DocumentChartData _documentChartData;
        /// <summary>
        /// Layer whose Key identifies remembered units-per-cube values. The document overload of
        /// Init may store null here, and the units-per-cube code then skips remembering.
        /// </summary>
        private Layer _layer;

        /// <summary>
        /// Combo positions of the four orientation entries, captured from Items.Add in the
        /// constructor. Selection and reading back therefore never depend on the order the entries
        /// were added. They stay -1 if the constructor returned early.
        /// </summary>
        private int _indexOfOrientationLeft = -1;
        private int _indexOfOrientationRight = -1;
        private int _indexOfOrientationTop = -1;
        private int _indexOfOrientationBottom = -1;

        /// <summary>
        /// One instance per object mode, added once to cmbObjectMode. Assigning these same objects
        /// to SelectedItem finds them again in Items, so the code selects by instance instead of by
        /// index.
        /// </summary>
        private ObjectModeComboEntry _entrySingle = new ObjectModeComboEntry(DocumentChartObjectMode.Single);
        private ObjectModeComboEntry _entryCombined = new ObjectModeComboEntry(DocumentChartObjectMode.Combined);

        /// <summary>
        /// Shared source-mode entries. initSourceModeCombo re-adds a subset of them after every
        /// Clear, so SelectedItem can be set by instance whatever subset is currently listed.
        /// </summary>
        private SourceModeComboEntry _entrySourceAll = new SourceModeComboEntry(ChartDataSourceMode.All);
        private SourceModeComboEntry _entrySourceFormula = new SourceModeComboEntry(ChartDataSourceMode.Formula);
        private SourceModeComboEntry _entrySourceSelected = new SourceModeComboEntry(ChartDataSourceMode.Selection);
        private SourceModeComboEntry _entrySourceKeepObjects = new SourceModeComboEntry(ChartDataSourceMode.Objects);
        private SourceModeComboEntry _entrySourceVisibility = new SourceModeComboEntry(ChartDataSourceMode.Visibility);

        /// <summary>
        /// While false, every value and selection handler returns at once. This stops programmatic
        /// writes in initControls from being written back into the description or from raising
        /// ParamsChanged.
        /// </summary>
        private bool _controlEventListenersEnabled = true;

        /// <summary>
        /// Remembers units-per-cube values for the lifetime of this control instance only, keyed by
        /// layer key and the first column key of series 0.
        /// </summary>
        private UPCValueList _upcValueList = new UPCValueList();

        #endregion

        #region designer members

        private IContainer components;
        private GroupBox grpDataSeriesLevelParams;
        private GroupBox grpChartLevelParams;
        private ComboBox cmbDataSeries;
        private ComboBox cmbOrientation;
        private Label lblOrientation;
        private NumericTextBox ntbUnitsPerCube;
        private Label lblUnitsPerCube;
        private CheckBox ckbDrawBase;
        private SliderControl scDataSeriesDistance;
        private Label lblDataSeriesDistance;
        private SliderControl scColumnDistance;
        private Label lblColumnDistance;
        private Button btnChooseFilter;
        private TextBox tbFilter;
        private ComboBox cmbObjectFilter;
        private ComboBox cmbObjectMode;
        private ComboBox cmbSortMode;
        private Label label3;
        private Label label1;
        private TextBox tbOtherLabel;
        private Label lblOtherLabel;
        private Panel pnlOtherAttribute;
        private Label lblOtherAttribute;
        private NumericTextBox ntbOtherLimit;
        private Label lblOtherMode;
        private ComboBox cmbOther;
        private GroupBox grpSize;
        private ComboBox cmbChartCompareType;
        private SliderControl scAspectRatio;
        private Label lblAspectRatio;
        private NumericTextBox ntbChartSize;
        private Label lblChartSize;

        #endregion

        #region events

        /// <summary>
        /// Raised with null EventArgs after any edit has been written into the description, so the
        /// host can redraw or store the chart.
        /// </summary>
        public event EventHandler ParamsChanged;

        /// <summary>
        /// Raised only by the object-mode handler, before its ParamsChanged. This lets the host
        /// react to a switch between single and combined objects first.
        /// </summary>
        public event EventHandler ObjectModeChanged;

        #endregion

        #region constructor

        /// <summary>
        /// Builds the child controls, wires their handlers, and fills the fixed combo items. The
        /// data-dependent values are left to Init.
        /// </summary>
        public ChartParamsControl()
        {
            InitializeComponent();

            // deactivate all eventHandlers if NOT executed within Runtime (otherwise error in Visual Designer)
            if (GuiManager.Instance == null)
                return;

            // register methods of this class with appropriate events
            ntbChartSize.ValueChanged += handle_ntbChartSize_ValueChanged;

            // Combo boxes use SelectionChangeCommitted, which WinForms raises only for user
            // changes. Sliders, text boxes and the check box use value events that also fire on
            // programmatic changes, which is why those handlers check
            // _controlEventListenersEnabled.
            cmbOrientation.SelectionChangeCommitted += handle_cmbOrientation_SelectionChangeCommitted;
            scDataSeriesDistance.ValueChanged += handle_scDataSeriesDistance_ValueChanged;
            scColumnDistance.ValueChanged += handle_scColumnDistance_ValueChanged;
            scAspectRatio.ValueChanged += handle_scAspectRatio_ValueChanged;
            cmbChartCompareType.SelectionChangeCommitted += handle_cmbChartCompareType_SelectionChangeCommitted;
            ckbDrawBase.CheckedChanged += handle_ckbDrawBase_CheckedChanged;
            ntbUnitsPerCube.ValueChanged += handle_ntbUnitsPerCube_ValueChanged;

            cmbDataSeries.SelectionChangeCommitted += handle_cmbDataSeries_SelectionChangeCommitted;
            cmbObjectMode.SelectionChangeCommitted += handle_cmbObjectMode_SelectionChangeCommitted;
            cmbObjectFilter.SelectionChangeCommitted += handle_cmbObjectFilter_SelectionChangeCommitted;
            btnChooseFilter.Click += handle_btnChooseFilter_Click;

            cmbSortMode.SelectionChangeCommitted += handle_cmbSortMode_SelectionChangeCommitted;
            cmbOther.SelectionChangeCommitted += handle_cmbOther_SelectionChangeCommitted;
            ntbOtherLimit.ValueChanged += handle_ntbOtherLimit_ValueChanged;
            pnlOtherAttribute.Paint += handle_pnlOtherAttribute_Paint;
            pnlOtherAttribute.Click += handle_pnlOtherAttribute_Click;
            tbOtherLabel.KeyDown += handle_tbOtherLabel_KeyDown;
            tbOtherLabel.LostFocus += handle_tbOtherLabel_LostFocus;

            // init controls' values
            cmbOrientation.Items.Clear();
            // Items.Add returns the new item's index. With the cleared list these become 0 to 3 in
            // the order Top, Bottom, Left, Right.
            _indexOfOrientationTop = cmbOrientation.Items.Add(GuiStrings.ChartUp);
            _indexOfOrientationBottom = cmbOrientation.Items.Add(GuiStrings.ChartDown);
            _indexOfOrientationLeft = cmbOrientation.Items.Add(GuiStrings.ChartLeft);
            _indexOfOrientationRight = cmbOrientation.Items.Add(GuiStrings.ChartRight);

            // Distance sliders work in hundredths: a slider value of 35 stands for a distance of
            // 0.35 in the description.
            scDataSeriesDistance.Minimum = 0;
            scDataSeriesDistance.Maximum = 100;

            scColumnDistance.Minimum = 0;
            scColumnDistance.Maximum = 100;

            scAspectRatio.Minimum = 0;
            // This runs after InitializeComponent, so it overrides the designer maximum of 100.
            // With the 8 / value mapping, 16 is the slider value for a width factor of 0.5 and 1
            // gives 8.
            scAspectRatio.Maximum = 16; // corresponds to WidthFactor 0.5f (see getSliderValueFromWidthFactor)

            // Overrides the designer's Integer type so fractional units per cube can be entered.
            // initControls later replaces the plain n format with one sized to the value.
            ntbUnitsPerCube.Type = NumericTextBox.NumericType.Double;
            ntbUnitsPerCube.FormatStringForDoubles = "n";

            // Also overrides the designer's Integer type, so cutoff limits such as percentages can
            // hold fractions.
            ntbOtherLimit.Type = NumericTextBox.NumericType.Double;

            // add entries of the object mode combo box
            cmbObjectMode.Items.Add(_entrySingle);
            cmbObjectMode.Items.Add(_entryCombined);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Map-layer entry point. The container type and data must be stored before
        /// initContainerSpecific and initControls run, because both reach the description through
        /// getChartData.
        /// </summary>
        public void Init(Layer layer, ChartPresentationDescription15 chartData)
        {
            // Must be set first: getChartData switches on it.
            _containerType = ChartControl.ChartContainerType.MapLayer;
            _layer = layer;
            _chartData = chartData;

            initContainerSpecific();
            initControls();

            // Seeds the remembered units per cube for this layer and first column, so a later
            // DataSeriesChanged can restore it. Series 0 must exist, and _layer is used without a
            // null check in this overload.
            if (_chartData.DataSeries[0].HasColumns == true)
                _upcValueList.UpdateValue(_layer.Key, _chartData.DataSeries[0].ColumnKeys[0],
                                          _chartData.UnitsPerCube);
        }

        /// <summary>
        /// Document entry point. Same order as the map overload, but the layer may be null and the
        /// data series controls become active.
        /// </summary>
        public void Init(Layer layer, DocumentChartData documentChartData)
        {
            _containerType = ChartControl.ChartContainerType.Document;
            _layer = layer;
            _documentChartData = documentChartData;

            initContainerSpecific();
            initControls();

            // Seeds the remembered value only when series 0 has columns and a layer is given,
            // because the entry key needs both.
            if (_documentChartData.Description.DataSeries[0].HasColumns == true && layer != null)
                _upcValueList.UpdateValue(layer.Key, _documentChartData.Description.DataSeries[0].ColumnKeys[0],
                                          _documentChartData.Description.UnitsPerCube);
        }

        /// <summary>
        /// Rebuilds every editor from the description. Allowed flags, available compare types and
        /// the object-mode rule depend on the chart type.
        /// </summary>
        public void ChartTypeChanged()
        {
            // update control; usually has changed if charttyp has changed
            initControls();
        }

        /// <summary>
        /// Rebuilds the editors, then restores the remembered units per cube for the new first
        /// column, or the layer default if none is remembered. updateUnitsPerCubeValue writes into
        /// the description but raises no ParamsChanged itself.
        /// </summary>
        public void DataSeriesChanged()
        {
            initControls();
            updateUnitsPerCubeValue();
        }

        /// <summary>
        /// Rebuilds only the source-mode combo for the series currently selected. A result of -1
        /// means nothing is selected, and then nothing changes.
        /// </summary>
        public void DocumentChartSourceChanged()
        {
            int sel = getSelectedDataSeriesIndex();
            if (sel != -1)
                initSourceModeCombo(sel);
        }

        /// <summary>
        /// Shows the description's maximum chart size rounded to whole units, so 12.6 is shown as
        /// 13. The event flag is left as it is here.
        /// </summary>
        public void UpdateAfterZoomRectChanged()
        {
            ntbChartSize.IntValue = (int)Math.Round(getChartData().MaximumChartSize);
        }

        /// <summary>
        /// Checks only the chart-size and units-per-cube boxes. Focus in the cutoff limit or label
        /// boxes reports false.
        /// </summary>
        public Boolean HasAnyTextboxFocus()
        {
            if (ntbChartSize.Focused == true)
                return true;
            if (ntbUnitsPerCube.Focused == true)
                return true;

            return false;
        }

        public void SetFocusToUnitsPerCube()
        {
            ntbUnitsPerCube.Focus();
        }

        public void SetFocusToFilter()
        {
            tbFilter.Focus();
        }

        /// <summary>
        /// Sets the minimum height to the bottom of the chart-level group plus a 6 pixel margin and
        /// keeps the current minimum width. The layout must already be arranged by
        /// initContainerSpecific for Bottom to be right.
        /// </summary>
        public void UpdateMinimumSize(ChartControl.ChartContainerType containerType)
        {
            MinimumSize = new Size(MinimumSize.Width, grpChartLevelParams.Bottom + 6);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Copies every value of the description into the editors and enables only those the chart
        /// allows. It also clears and refills the data series, compare, sort and cutoff combos, and
        /// resets the series selection to index 0. Exceptions are reported through GuiTools instead
        /// of being thrown.
        /// </summary>
        private void initControls()
        {
            int selectedIndex = -1;
            // Null before Init, which makes the first property access throw into the catch below.
            ChartPresentationDescription15 chartData = getChartData();

            // no events should be fired during init
            _controlEventListenersEnabled = false;
            // The finally block turns the listeners back on even when filling fails, so the
            // editors never stay dead after an error.
            try
            {
                // common params
                ntbChartSize.IntValue = (int)Math.Round(chartData.MaximumChartSize);

                // specific params allowed?
                if (chartData.WidthFactorAllowed == true)
                {
                    lblAspectRatio.Enabled = true;
                    scAspectRatio.Enabled = true;
                    // Converts the stored factor to a slider position; for example, a width factor
                    // of 1 gives 8 and 0.5 gives 16.
                    scAspectRatio.Value = getSliderValueFromWidthFactor(chartData.WidthFactor);
                }
                else
                {
                    lblAspectRatio.Enabled = false;
                    scAspectRatio.Enabled = false;
                }

                // Compare types are offered only for map-layer charts. In Document mode the combo
                // is also hidden by initContainerSpecific.
                if ((chartData.CompareTypeAllowed == true) && (_containerType == ChartControl.ChartContainerType.MapLayer))
                {
                    ChartCompareType[] compareTypes = chartData.AvailableCompareTypes;
                    // Stays -1 if the stored compare type is not in AvailableCompareTypes. The
                    // combo is then left without a selection.
                    selectedIndex = -1;

                    cmbChartCompareType.Enabled = true;
                    cmbChartCompareType.Items.Clear();
                    for (Int32 i = 0; i < compareTypes.Length; i++)
                    {
                        Int32 index = cmbChartCompareType.Items.Add(getTextOfCompareType(compareTypes[i]));

                        // compare with value from chart-description
                        if (compareTypes[i] == chartData.CompareType)
                            selectedIndex = index;
                    }

                    if (selectedIndex != -1)
                        cmbChartCompareType.SelectedIndex = selectedIndex;
                }
                else
                    cmbChartCompareType.Enabled = false;

                if (chartData.FaceDirectionAllowed == true)
                {
                    lblOrientation.Enabled = true;
                    cmbOrientation.Enabled = true;

                    // A face direction outside these four leaves the previous selection in the
                    // combo.
                    switch (chartData.FaceDirection)
                    {
                        case ChartFaceDirection.Top:
                            cmbOrientation.SelectedIndex = _indexOfOrientationTop;
                            break;
                        case ChartFaceDirection.Bottom:
                            cmbOrientation.SelectedIndex = _indexOfOrientationBottom;
                            break;
                        case ChartFaceDirection.Left:
                            cmbOrientation.SelectedIndex = _indexOfOrientationLeft;
                            break;
                        case ChartFaceDirection.Right:
                            cmbOrientation.SelectedIndex = _indexOfOrientationRight;
                            break;
                    }
                }
                else
                {
                    lblOrientation.Enabled = false;
                    cmbOrientation.Enabled = false;
                }

                if (chartData.DataSeriesDistanceAllowed == true)
                {
                    lblDataSeriesDistance.Enabled = true;
                    scDataSeriesDistance.Enabled = true;
                    // The cast truncates, so a stored distance of 0.357 shows as 35 and is written
                    // back as 0.35 only if the user moves the slider.
                    scDataSeriesDistance.Value = (Int32)(chartData.DataSeriesDistance * 100);
                }
                else
                {
                    lblDataSeriesDistance.Enabled = false;
                    scDataSeriesDistance.Enabled = false;
                }

                if (chartData.ColumnDistanceAllowed == true)
                {
                    lblColumnDistance.Enabled = true;
                    scColumnDistance.Enabled = true;
                    scColumnDistance.Value = (Int32)(chartData.ColumnDistance * 100);
                }
                else
                {
                    lblColumnDistance.Enabled = false;
                    scColumnDistance.Enabled = false;
                }

                if (chartData.DrawBaseAllowed == true)
                {
                    ckbDrawBase.Enabled = true;
                    ckbDrawBase.Checked = chartData.DrawBase;
                }
                else
                {
                    ckbDrawBase.Enabled = false;
                }

                if (chartData.UnitsPerCubeAllowed == true)
                {
                    lblUnitsPerCube.Enabled = true;
                    ntbUnitsPerCube.Enabled = true;
                    // The format is picked first so the assigned value is shown with enough
                    // decimals to survive a round trip.
                    ntbUnitsPerCube.FormatStringForDoubles = getUnitsPerCubeFormatString(chartData.UnitsPerCube);
                    ntbUnitsPerCube.DoubleValue = chartData.UnitsPerCube;
                }
                else
                {
                    lblUnitsPerCube.Enabled = false;
                    ntbUnitsPerCube.Enabled = false;
                }

                // Replaces the designer's resource items on every rebuild.
                cmbDataSeries.Items.Clear();
                // With a single series the lone entry is at index 0, which the index checks
                // elsewhere read as series 0, not as all series. Only with several series is the
                // last entry, at index DataSeries.Length, the all-series choice.
                if (chartData.DataSeries.Length == 1)
                {
                    cmbDataSeries.Items.Add(GuiStrings.ChartLabelControl_AllDataSeries);
                }
                else
                {
                    // if there is more than one dataseries then start naming them at one!!! not at zero (zero is spoken: one)
                    for (int i = 0; i < chartData.DataSeries.Length; i++)
                    {
                        // Entries are numbered from 1. For example, the third series is shown as
                        // DefaultName plus 3, followed by its own name in parentheses when that
                        // name is set and differs from DefaultName.
                        string s = ChartDataSeries.DefaultName + (i + 1).ToString();

                        if (chartData.DataSeries[i].Name != ChartDataSeries.DefaultName
                            && chartData.DataSeries[i].Name != ""
                            && chartData.DataSeries[i].Name != null)
                        {
                            s += " (" + chartData.DataSeries[i].Name + ")";
                        }

                        cmbDataSeries.Items.Add(s);
                    }
                    // Appended last so its index equals DataSeries.Length. The code elsewhere uses
                    // that index as the all-series marker.
                    cmbDataSeries.Items.Add(GuiStrings.ChartLabelControl_AllDataSeries);
                }

                if (cmbDataSeries.Items.Count > 0)
                {
                    cmbDataSeries.SelectedIndex = 0;
                }

                // init the controls related to the dataseries, with index 0
                // every changed datasereis does a init at these controls, no problem
                initDataSeriesControls(0);

                // fill values of sort mode
                selectedIndex = -1;
                // Items are added in the same order as the index chain below, so positions 0 to 4
                // map to NoSort through ColumnNamesDescending. Changing one list requires changing
                // the other.
                cmbSortMode.Items.Clear();
                cmbSortMode.Items.Add(getTextOfSortMode(ChartSortOrder.NoSort));
                cmbSortMode.Items.Add(getTextOfSortMode(ChartSortOrder.ValuesAscending));
                cmbSortMode.Items.Add(getTextOfSortMode(ChartSortOrder.ValuesDescending));
                cmbSortMode.Items.Add(getTextOfSortMode(ChartSortOrder.ColumnNamesAscending));
                cmbSortMode.Items.Add(getTextOfSortMode(ChartSortOrder.ColumnNamesDescending));
                if (chartData.SortMode == ChartSortOrder.NoSort)
                {
                    selectedIndex = 0;
                }
                else if (chartData.SortMode == ChartSortOrder.ValuesAscending)
                {
                    selectedIndex = 1;
                }
                else if (chartData.SortMode == ChartSortOrder.ValuesDescending)
                {
                    selectedIndex = 2;
                }
                else if (chartData.SortMode == ChartSortOrder.ColumnNamesAscending)
                {
                    selectedIndex = 3;
                }
                else if (chartData.SortMode == ChartSortOrder.ColumnNamesDescending)
                {
                    selectedIndex = 4;
                }

                // A sort mode outside the five listed leaves selectedIndex at -1, which clears the
                // selection.
                cmbSortMode.SelectedIndex = selectedIndex;
                // The list is always filled, but it is editable only when the description allows
                // sorting segments.
                cmbSortMode.Enabled = chartData.IsSegmentSortingAllowed;

                // fill values of cutoff-mode
                selectedIndex = -1;
                cmbOther.Items.Clear();
                // The cutoff entries follow the same fixed order as the index chain, 0 for
                // NoCutoff through 4 for PercentOfMax.
                if (chartData.OtherSegmentAllowed == true)
                {
                    cmbOther.Items.Add(getTextOfCutoffMode(ChartCutoffMode.NoCutoff));
                    cmbOther.Items.Add(getTextOfCutoffMode(ChartCutoffMode.NumberOfValues));
                    cmbOther.Items.Add(getTextOfCutoffMode(ChartCutoffMode.AbsoluteValue));
                    cmbOther.Items.Add(getTextOfCutoffMode(ChartCutoffMode.PercentOfSum));
                    cmbOther.Items.Add(getTextOfCutoffMode(ChartCutoffMode.PercentOfMax));

                    if (chartData.CutOffMode == ChartCutoffMode.NoCutoff)
                    {
                        selectedIndex = 0;
                    }
                    else if (chartData.CutOffMode == ChartCutoffMode.NumberOfValues)
                    {
                        selectedIndex = 1;
                    }
                    else if (chartData.CutOffMode == ChartCutoffMode.AbsoluteValue)
                    {
                        selectedIndex = 2;
                    }
                    else if (chartData.CutOffMode == ChartCutoffMode.PercentOfSum)
                    {
                        selectedIndex = 3;
                    }
                    else if (chartData.CutOffMode == ChartCutoffMode.PercentOfMax)
                    {
                        selectedIndex = 4;
                    }

                    cmbOther.SelectedIndex = selectedIndex;
                }
                else
                {
                    // When an other segment is not allowed, only NoCutoff is listed and selected.
                    // The combo itself is disabled just below.
                    cmbOther.Items.Add(getTextOfCutoffMode(ChartCutoffMode.NoCutoff));
                    cmbOther.SelectedIndex = 0;
                }

                cmbOther.Enabled = chartData.OtherSegmentAllowed;
                // Runs while listeners are still off, so the limit and label values it writes are
                // not sent back.
                updateOtherSegmentControls();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _controlEventListenersEnabled = true;
            }
        }

        /// <summary>
        /// Fills the object-mode, source-mode and filter editors for one series, or for all series
        /// when the index is at least DataSeries.Length. Only Document containers use these
        /// controls, so other containers return at once.
        /// </summary>
        private void initDataSeriesControls(Int32 dataSeriesIndex)
        {
            if (_containerType != ChartControl.ChartContainerType.Document)
                return;

            ChartPresentationDescription15 chartData = getChartData();
            Boolean allDataSeries = (dataSeriesIndex >= chartData.DataSeries.Length);

            // disable controls
            ChartType type = _documentChartData.Description.DataSeries[0].Type;
            if (type == ChartType.Bowl2D
                || type == ChartType.Bowl3D
                || type == ChartType.Cone2D
                || type == ChartType.Cone3D
                || type == ChartType.Pyramid2D
                || type == ChartType.Pyramid3D
                || type == ChartType.Wedge3D)
            {
                // not possible to display this charts with more than one value
                cmbObjectMode.Enabled = false;
            }
            else
            {
                cmbObjectMode.Enabled = true;
                if (allDataSeries == true)
                {
                    // In all-series mode a selection is shown only if every series has the same
                    // SingleObjects value. For example, flags true, true, false leave the combo
                    // blank.
                    Boolean sameSetting = true;
                    Boolean isSingle = chartData.DataSeries[0].SingleObjects;
                    for (Int32 i = 1; i < chartData.DataSeries.Length; i++)
                    {
                        if (chartData.DataSeries[i].SingleObjects != isSingle)
                        {
                            sameSetting = false;
                            break;
                        }
                    }

                    if (sameSetting == true)
                    {
                        if (isSingle == true)
                            cmbObjectMode.SelectedItem = _entrySingle;
                        else
                            cmbObjectMode.SelectedItem = _entryCombined;
                    }
                    else
                    {
                        cmbObjectMode.SelectedItem = null;
                    }
                }
                else
                {
                    if (chartData.DataSeries[dataSeriesIndex].SingleObjects == true)
                        cmbObjectMode.SelectedItem = _entrySingle;
                    else
                        cmbObjectMode.SelectedItem = _entryCombined;
                }
            }

            // Requires _documentChartData, which holds here because of the Document check above.
            initSourceModeCombo(dataSeriesIndex);

            Boolean filterBoxActive = false;
            String filterBoxText = "";
            // For all series, the filter box is enabled only when GetCommonDataSeriesSourceMode
            // reports a shared mode of Formula. The text shown is then the filter of series 0.
            if (allDataSeries == true)
            {
                ChartDataSourceMode sourceMode = chartData.DataSeries[0].SourceMode;
                Boolean sameMode = chartData.GetCommonDataSeriesSourceMode(ref sourceMode);
                if (sameMode == true && sourceMode == ChartDataSourceMode.Formula)
                {
                    filterBoxText = getDisplayFilterText(0);
                    filterBoxActive = true;
                }
            }
            else
            {
                ChartDataSourceMode sourceMode = chartData.DataSeries[dataSeriesIndex].SourceMode;
                if (sourceMode == ChartDataSourceMode.Formula)
                {
                    filterBoxText = getDisplayFilterText(dataSeriesIndex);
                    filterBoxActive = true;
                }
            }

            // In any mode other than Formula the filter box and its button are disabled and
            // cleared.
            tbFilter.Text = filterBoxText;
            tbFilter.Enabled = filterBoxActive;
            btnChooseFilter.Enabled = filterBoxActive;
        }

        /// <summary>
        /// Refills the source-mode combo with the modes offered for the data source type and
        /// selects the mode of the series, or the common mode for all series. It reads
        /// _documentChartData, so it may only run in Document mode.
        /// </summary>
        private void initSourceModeCombo(Int32 dataSeriesIndex)
        {
            ChartPresentationDescription15 chartData = getChartData();
            Boolean allDataSeries = (dataSeriesIndex >= chartData.DataSeries.Length);
            // For all series the combo is filled as if the mode were All. The selection below uses
            // the common mode instead.
            ChartDataSourceMode sourceMode = (allDataSeries == true) ?
                ChartDataSourceMode.All : chartData.DataSeries[dataSeriesIndex].SourceMode;

            // Set when any series already uses Objects. Objects can be kept as a choice but is not
            // offered to series that do not use it.
            Boolean isKeepObjectsAllowed = false;
            for (Int32 i = 0; i < chartData.DataSeries.Length; i++)
            {
                if (chartData.DataSeries[i].SourceMode == ChartDataSourceMode.Objects)
                {
                    isKeepObjectsAllowed = true;
                    break;
                }
            }

            ChartDataSourceMode commonSourceMode = chartData.DataSeries[0].SourceMode;
            // Its Boolean result and the mode it leaves in commonSourceMode decide the all-series
            // selection below.
            Boolean hasCommonSourceMode = chartData.GetCommonDataSeriesSourceMode(ref commonSourceMode);

            cmbObjectFilter.Items.Clear();

            // A Layer source offers All, Selection, the optional Objects entry and Formula. A
            // source of neither type leaves the combo empty.
            if (_documentChartData.DataSource is Layer)
            {
                cmbObjectFilter.Items.Add(_entrySourceAll);
                cmbObjectFilter.Items.Add(_entrySourceSelected);
                if ((allDataSeries == false && sourceMode == ChartDataSourceMode.Objects)
                    || (allDataSeries == true && isKeepObjectsAllowed == true))
                    cmbObjectFilter.Items.Add(_entrySourceKeepObjects);
                cmbObjectFilter.Items.Add(_entrySourceFormula);

                // If the mode to select is not in the list, for example Visibility with a Layer
                // source, the combo stays without a selection after the Clear above.
                if (allDataSeries == true)
                {
                    // check for a common specification -> several datasereis
                    if (hasCommonSourceMode == true)
                    {
                        if (commonSourceMode == ChartDataSourceMode.All)
                            cmbObjectFilter.SelectedItem = _entrySourceAll;
                        else if (commonSourceMode == ChartDataSourceMode.Formula)
                            cmbObjectFilter.SelectedItem = _entrySourceFormula;
                        else if (commonSourceMode == ChartDataSourceMode.Selection)
                            cmbObjectFilter.SelectedItem = _entrySourceSelected;
                        else if (commonSourceMode == ChartDataSourceMode.Objects)
                            cmbObjectFilter.SelectedItem = _entrySourceKeepObjects;
                    }
                    else
                    {
                        cmbObjectFilter.SelectedItem = null;
                    }
                }
                else
                {
                    if (sourceMode == ChartDataSourceMode.All)
                        cmbObjectFilter.SelectedItem = _entrySourceAll;
                    else if (sourceMode == ChartDataSourceMode.Formula)
                        cmbObjectFilter.SelectedItem = _entrySourceFormula;
                    else if (sourceMode == ChartDataSourceMode.Selection)
                        cmbObjectFilter.SelectedItem = _entrySourceSelected;
                    else if (sourceMode == ChartDataSourceMode.Objects)
                        cmbObjectFilter.SelectedItem = _entrySourceKeepObjects;
                }
            }
            else if (_documentChartData.DataSource is MapLayer)
            {
                // A MapLayer source also offers Visibility, inserted before Formula.
                cmbObjectFilter.Items.Add(_entrySourceAll);
                cmbObjectFilter.Items.Add(_entrySourceSelected);
                if ((allDataSeries == false && sourceMode == ChartDataSourceMode.Objects)
                    || (allDataSeries == true && isKeepObjectsAllowed == true))
                    cmbObjectFilter.Items.Add(_entrySourceKeepObjects);
                cmbObjectFilter.Items.Add(_entrySourceVisibility);
                cmbObjectFilter.Items.Add(_entrySourceFormula);

                if (allDataSeries == true)
                {
                    // check for a common specification -> several dataseries
                    if (hasCommonSourceMode == true)
                    {
                        if (commonSourceMode == ChartDataSourceMode.All)
                            cmbObjectFilter.SelectedItem = _entrySourceAll;
                        else if (commonSourceMode == ChartDataSourceMode.Formula)
                            cmbObjectFilter.SelectedItem = _entrySourceFormula;
                        else if (commonSourceMode == ChartDataSourceMode.Selection)
                            cmbObjectFilter.SelectedItem = _entrySourceSelected;
                        else if (commonSourceMode == ChartDataSourceMode.Objects)
                            cmbObjectFilter.SelectedItem = _entrySourceKeepObjects;
                        else if (commonSourceMode == ChartDataSourceMode.Visibility)
                            cmbObjectFilter.SelectedItem = _entrySourceVisibility;
                    }
                    else
                    {
                        cmbObjectFilter.SelectedItem = null;
                    }
                }
                else
                {
                    if (sourceMode == ChartDataSourceMode.All)
                        cmbObjectFilter.SelectedItem = _entrySourceAll;
                    else if (sourceMode == ChartDataSourceMode.Formula)
                        cmbObjectFilter.SelectedItem = _entrySourceFormula;
                    else if (sourceMode == ChartDataSourceMode.Selection)
                        cmbObjectFilter.SelectedItem = _entrySourceSelected;
                    else if (sourceMode == ChartDataSourceMode.Objects)
                        cmbObjectFilter.SelectedItem = _entrySourceKeepObjects;
                    else if (sourceMode == ChartDataSourceMode.Visibility)
                        cmbObjectFilter.SelectedItem = _entrySourceVisibility;
                }
            }
        }

        /// <summary>
        /// Shows, hides and places the group boxes for the container type. It then sets the control
        /// height to the chart-level group's bottom plus 6 pixels and the minimum size to 270
        /// pixels wide by that height.
        /// </summary>
        private void initContainerSpecific()
        {
            if (_containerType == ChartControl.ChartContainerType.MapLayer)
            {
                grpSize.Visible = true;
                // The map-layer size group holds three rows, chart size, aspect ratio and compare
                // type, in a fixed 81 pixel height.
                grpSize.Size = new Size(grpSize.Width, 81);
                lblChartSize.Visible = true;
                ntbChartSize.Visible = true;
                lblAspectRatio.Visible = true;
                scAspectRatio.Visible = true;
                cmbChartCompareType.Visible = true;

                // move controls for the current container
                lblChartSize.Location = new Point(6, 16);
                ntbChartSize.Location = new Point(ntbChartSize.Left, 13);
                lblAspectRatio.Location = new Point(6, 38);
                scAspectRatio.Location = new Point(scAspectRatio.Left, 39);
                cmbChartCompareType.Location = new Point(3, 57);

                // Map-layer charts have no per-series editing, so the chart-level group moves up
                // to sit 6 pixels below the size group.
                grpDataSeriesLevelParams.Visible = false;
                grpChartLevelParams.Location = new Point(grpChartLevelParams.Left, grpSize.Bottom + 6);
            }
            else if (_containerType == ChartControl.ChartContainerType.Document)
            {
                grpSize.Visible = true;
                // Only the aspect-ratio row remains in Document mode, so the group is shrunk to
                // that label's height plus 20 pixels.
                grpSize.Size = new Size(grpSize.Width, lblAspectRatio.Height + 20);
                lblChartSize.Visible = false;
                ntbChartSize.Visible = false;
                lblAspectRatio.Visible = true;
                scAspectRatio.Visible = true;
                cmbChartCompareType.Visible = false;

                // move controls for the current container
                lblAspectRatio.Location = new Point(6, 16);
                scAspectRatio.Location = new Point(scAspectRatio.Left, 16);

                grpDataSeriesLevelParams.Visible = true;
                // The data-series group is stacked 6 pixels below the size group, and the
                // chart-level group 6 pixels below that. This order matters because each location
                // reads the Bottom of the box above.
                grpDataSeriesLevelParams.Location =
                    new Point(grpDataSeriesLevelParams.Left, grpSize.Bottom + 6);
                grpChartLevelParams.Location =
                    new Point(grpChartLevelParams.Left, grpDataSeriesLevelParams.Bottom + 6);
            }

            // With an Unknown container neither branch runs, and only this sizing is applied to
            // the designer layout.
            Size = new Size(Width, grpChartLevelParams.Bottom + 6);
            MinimumSize = new Size(MINIMUM_CONTROL_WIDTH, Height);
        }

        /// <summary>
        /// Enables and fills the cutoff limit, attribute and label editors from the description's
        /// cutoff mode. NoCutoff disables them and clears the label text.
        /// </summary>
        private void updateOtherSegmentControls()
        {
            ChartPresentationDescription15 chartData = getChartData();
            ChartCutoffMode mode = chartData.CutOffMode;

            if (mode == ChartCutoffMode.NoCutoff)
            {
                lblOtherMode.Enabled = false;
                ntbOtherLimit.Enabled = false;
                lblOtherAttribute.Enabled = false;
                pnlOtherAttribute.Enabled = false;
                lblOtherLabel.Enabled = false;
                tbOtherLabel.Enabled = false;

                lblOtherMode.Text = GuiStrings.ChartCutoffLabel_None;
                tbOtherLabel.Text = "";
            }
            else
            {
                lblOtherMode.Enabled = true;
                ntbOtherLimit.Enabled = true;
                lblOtherAttribute.Enabled = true;
                pnlOtherAttribute.Enabled = true;
                lblOtherLabel.Enabled = true;
                tbOtherLabel.Enabled = true;

                // The limit's caption names the unit of the limit, for example a count of values
                // or a percent of the sum.
                if (mode == ChartCutoffMode.NumberOfValues)
                    lblOtherMode.Text = GuiStrings.ChartCutoffLabel_ValueCount;
                else if (mode == ChartCutoffMode.AbsoluteValue)
                    lblOtherMode.Text = GuiStrings.ChartCutoffLabel_AbsoluteValue;
                else if (mode == ChartCutoffMode.PercentOfSum)
                    lblOtherMode.Text = GuiStrings.ChartCutoffLabel_PercentOfSum;
                else if (mode == ChartCutoffMode.PercentOfMax)
                    lblOtherMode.Text = GuiStrings.ChartCutoffLabel_PercentOfMax;

                ntbOtherLimit.DoubleValue = chartData.CutOffValue;

                // If neither a brush nor a symbol is available, the attribute caption keeps its
                // previous text.
                if (chartData.HasBrushForOtherSegment == true)
                {
                    // show brush
                    lblOtherAttribute.Text = GuiStrings.ChartCutoff_BrushLabel;
                }
                else if (chartData.HasSymbolForOtherSegment == true)
                {
                    // show symbol
                    lblOtherAttribute.Text = GuiStrings.ChartCutoff_SymbolLabel;
                }

                tbOtherLabel.Text = chartData.CutOffLabel;
            }
        }

        /// <summary>
        /// Restores the units per cube remembered for this layer and the first column of series 0.
        /// If none is remembered, the chart's default for the layer is applied. It stops early when
        /// there is no layer, series or column to key on.
        /// </summary>
        private void updateUnitsPerCubeValue()
        {
            // Returns before any change when there is no series, no first column key or no layer,
            // because the lookup key needs all three.
            ChartPresentationDescription15 chartData = getChartData();

            if (chartData.DataSeries == null || chartData.DataSeries.Length == 0)
                return;
            if (chartData.DataSeries[0].ColumnKeys == null || chartData.DataSeries[0].ColumnKeys.Length == 0)
                return;

            if (_layer == null)
                return;

            UPCValueListEntry entry = _upcValueList.Find(_layer.Key, chartData.DataSeries[0].ColumnKeys[0]);

            if (entry == null)
            {
                // No value is remembered for this layer and column, so the description computes
                // its own default from the layer.
                chartData.SetDefaultUnitsPerCubeValue(_layer);
            }
            else
            {
                chartData.UnitsPerCube = entry.Value;
            }

            ntbUnitsPerCube.FormatStringForDoubles = getUnitsPerCubeFormatString(chartData.UnitsPerCube);
            ntbUnitsPerCube.DoubleValue = chartData.UnitsPerCube;
        }

        /// <summary>
        /// Returns an n format with the fewest decimals, up to 14, at which rounding changes the
        /// value by less than 0.001 percent. For example, the float 0.3 is stored as about
        /// 0.30000001: 0 decimals gives 0, an error of 100 percent, and 1 decimal gives 0.3, an
        /// error of about 4e-8, so the result is n1.
        /// </summary>
        private string getUnitsPerCubeFormatString(float unitsPerCube)
        {
            // Count the number of digits after the decimal separator.
            // This occurs when the relation between the units per cube value and its rounded values
            // is below a certain (internally defined) limit.

            int ndigits = 0;

            for (ndigits = 0; ndigits < 15; ndigits++)
            {
                double v1 = Math.Round(unitsPerCube, ndigits);
                // The error is relative to the value. For zero the ratio is NaN, no comparison
                // succeeds, and the loop ends with ndigits 15, giving n15.
                double f = Math.Abs((v1 - unitsPerCube) / unitsPerCube);

                if (f < 0.00001)
                {
                    break;
                }
            }

            return "n" + ndigits;
        }

        /// <summary>
        /// Returns the description that matches the container type, or null before Init. Every
        /// handler and fill method reads and writes through this one method.
        /// </summary>
        private ChartPresentationDescription15 getChartData()
        {
            if (_containerType == ChartControl.ChartContainerType.MapLayer)
                return _chartData;
            else if (_containerType == ChartControl.ChartContainerType.Document)
                return _documentChartData.Description;

            return null;
        }

        /// <summary>
        /// Raises ParamsChanged with null EventArgs when a listener is attached.
        /// </summary>
        private void chartDataChanged()
        {
            if (ParamsChanged != null)
                ParamsChanged(this, null);
        }

        /// <summary>
        /// Maps a label type to its caption. Unlisted types give an empty string.
        /// </summary>
        private string getTextOfLabelType(ChartLabelType labelType)
        {
            switch (labelType)
            {
                case ChartLabelType.ColumnSumValues:
                    return GuiStrings.ChartCaptionColumns;
                case ChartLabelType.ValueCount:
                    return GuiStrings.ChartCaptionValues;
                case ChartLabelType.None:
                    return GuiStrings.ChartCaptionNone;
                case ChartLabelType.ObjectName:
                    return GuiStrings.ChartCaptionObjectName;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Inverse of getTextOfLabelType by exact string comparison with the captions. Text that
        /// matches no caption returns the enum cast of -1.
        /// </summary>
        private ChartLabelType getLabelTypeOfText(string text)
        {
            if (text == GuiStrings.ChartCaptionNone)
                return ChartLabelType.None;
            else if (text == GuiStrings.ChartCaptionColumns)
                return ChartLabelType.ColumnSumValues;
            else if (text == GuiStrings.ChartCaptionValues)
                return ChartLabelType.ValueCount;
            else if (text == GuiStrings.ChartCaptionObjectName)
                return ChartLabelType.ObjectName;

            return (ChartLabelType)(-1);
        }

        /// <summary>
        /// Caption for a compare type. The handler reads the choice back by this text, so the
        /// captions must differ from one another.
        /// </summary>
        private string getTextOfCompareType(ChartCompareType compareType)
        {
            switch (compareType)
            {
                case ChartCompareType.AbsoluteRelative:
                    return GuiStrings.ChartScale_AbsolutRelative;
                case ChartCompareType.Relative:
                    return GuiStrings.ChartScale_Relative;
                case ChartCompareType.Absolute:
                    return GuiStrings.ChartScale_Absolut;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns the enum cast of -1 when the text matches no caption, for example a null item
        /// cast to string.
        /// </summary>
        private ChartCompareType getCompareTypeOfText(string text)
        {
            if (text == GuiStrings.ChartScale_Absolut)
                return ChartCompareType.Absolute;
            else if (text == GuiStrings.ChartScale_Relative)
                return ChartCompareType.Relative;
            else if (text == GuiStrings.ChartScale_AbsolutRelative)
                return ChartCompareType.AbsoluteRelative;

            return (ChartCompareType)(-1);
        }

        /// <summary>
        /// Caption used in cmbSortMode. getSortModeOfText must map the same strings back.
        /// </summary>
        private string getTextOfSortMode(ChartSortOrder sortMode)
        {
            switch (sortMode)
            {
                case ChartSortOrder.NoSort:
                    return GuiStrings.ChartSort_None;
                case ChartSortOrder.ValuesAscending:
                    return GuiStrings.ChartSort_ValuesAsc;
                case ChartSortOrder.ValuesDescending:
                    return GuiStrings.ChartSort_ValuesDesc;
                case ChartSortOrder.ColumnNamesAscending:
                    return GuiStrings.ChartSort_ColumnNamesAsc;
                case ChartSortOrder.ColumnNamesDescending:
                    return GuiStrings.ChartSort_ColumnNamesDesc;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Unknown text falls back to NoSort instead of an invalid value.
        /// </summary>
        private ChartSortOrder getSortModeOfText(string text)
        {
            if (text == GuiStrings.ChartSort_None)
                return ChartSortOrder.NoSort;
            else if (text == GuiStrings.ChartSort_ValuesAsc)
                return ChartSortOrder.ValuesAscending;
            else if (text == GuiStrings.ChartSort_ValuesDesc)
                return ChartSortOrder.ValuesDescending;
            else if (text == GuiStrings.ChartSort_ColumnNamesAsc)
                return ChartSortOrder.ColumnNamesAscending;
            else if (text == GuiStrings.ChartSort_ColumnNamesDesc)
                return ChartSortOrder.ColumnNamesDescending;

            return ChartSortOrder.NoSort;
        }

        /// <summary>
        /// Caption used in cmbOther. It is read back by getCutoffModeOfText.
        /// </summary>
        private string getTextOfCutoffMode(ChartCutoffMode mode)
        {
            switch (mode)
            {
                case ChartCutoffMode.NoCutoff:
                    return GuiStrings.ChartCutoffMode_None;
                case ChartCutoffMode.NumberOfValues:
                    return GuiStrings.ChartCutoffMode_ValueCount;
                case ChartCutoffMode.AbsoluteValue:
                    return GuiStrings.ChartCutoffMode_AbsolutValue;
                case ChartCutoffMode.PercentOfSum:
                    return GuiStrings.ChartCutoffMode_PercentOfSum;
                case ChartCutoffMode.PercentOfMax:
                    return GuiStrings.ChartCutoffMode_PercentOfMax;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Unknown text falls back to NoCutoff.
        /// </summary>
        private ChartCutoffMode getCutoffModeOfText(string text)
        {
            if (text == GuiStrings.ChartCutoffMode_None)
                return ChartCutoffMode.NoCutoff;
            else if (text == GuiStrings.ChartCutoffMode_ValueCount)
                return ChartCutoffMode.NumberOfValues;
            else if (text == GuiStrings.ChartCutoffMode_AbsolutValue)
                return ChartCutoffMode.AbsoluteValue;
            else if (text == GuiStrings.ChartCutoffMode_PercentOfSum)
                return ChartCutoffMode.PercentOfSum;
            else if (text == GuiStrings.ChartCutoffMode_PercentOfMax)
                return ChartCutoffMode.PercentOfMax;

            return ChartCutoffMode.NoCutoff;
        }

        /// <summary>
        /// Returns the series index the editors act on. A hidden combo gives 0, which includes
        /// map-layer mode, because hiding grpDataSeriesLevelParams also makes its children report
        /// Visible false. A visible combo gives its SelectedIndex, which is -1 with no selection
        /// and DataSeries.Length for all series.
        /// </summary>
        private Int32 getSelectedDataSeriesIndex()
        {
            if (cmbDataSeries.Visible == false)
                return 0;    // for layer charts
            else
                return cmbDataSeries.SelectedIndex;
        }

        /// <summary>
        /// Enables and fills the filter box only when the chosen source mode is Formula. With no
        /// chosen mode or no series selection it changes nothing.
        /// </summary>
        private void updateFilterTextBox()
        {
            // do nothing, if no process has been selected by the user
            if (cmbObjectFilter.SelectedItem == null)
                return;

            Int32 selectedDataSeries = getSelectedDataSeriesIndex();
            if (selectedDataSeries == -1)
                return;

            ChartPresentationDescription15 chartData = getChartData();
            Boolean allDataSeries = (selectedDataSeries >= chartData.DataSeries.Length);

            if (((SourceModeComboEntry)cmbObjectFilter.SelectedItem).ChartDataSourceMode == ChartDataSourceMode.Formula)
            {
                tbFilter.Enabled = true;

                // For all series the box shows the filter only if every series has exactly the
                // same string. For example, filters a, a, b show an empty box.
                if (allDataSeries == true)
                {
                    // check for a common setting of formula
                    String formula = chartData.DataSeries[0].Filter;
                    for (Int32 i = 1; i < chartData.DataSeries.Length; i++)
                    {
                        if (chartData.DataSeries[i].Filter != formula)
                        {
                            formula = "";
                            break;
                        }
                    }

                    tbFilter.Text = formula;
                }
                else
                {
                    tbFilter.Text = getDisplayFilterText(selectedDataSeries);
                }

                btnChooseFilter.Enabled = true;
            }
            else
            {
                tbFilter.Enabled = false;
                tbFilter.Text = "";
                btnChooseFilter.Enabled = false;
            }
        }

        /// <summary>
        /// Returns the raw filter string of one series. The index must be a real series index, not
        /// the all-series value.
        /// </summary>
        private string getDisplayFilterText(Int32 dataSeriesIndex)
        {
            ChartPresentationDescription15 chartData = getChartData();
            return chartData.DataSeries[dataSeriesIndex].Filter;
        }

        /// <summary>
        /// Inverts 8 / slider: a factor of 2 gives 4, 0.5 gives 16, and a zero or negative factor
        /// gives 0.
        /// </summary>
        private Int32 getSliderValueFromWidthFactor(Single widthFactor)
        {
            if (widthFactor > 0)
                return (Int32)Math.Round(8 / widthFactor);

            return 0;
        }

        /// <summary>
        /// Slider values 0 and 1 both give a factor of 8, so a round trip from factor 8 can move
        /// the slider from 0 to 1. Otherwise, for example, 4 gives 2 and 16 gives 0.5.
        /// </summary>
        private Single getWidthFactorFromSliderValue(int sliderValue)
        {
            // these "magic numbers" must fit to the ClassificationDialogSection_AspectRatio-methods.

            if (sliderValue == 0)
                return 8f;

            return 8f / sliderValue;
        }

        /// <summary>
        /// Raises ObjectModeChanged with null EventArgs when a listener is attached.
        /// </summary>
        private void raiseObjectModeChanged()
        {
            if (ObjectModeChanged != null)
                ObjectModeChanged(this, null);
        }

        #endregion

        #region handle methods

        private void handle_ntbChartSize_ValueChanged(object sender, EventArgs e)
        {
            if (_controlEventListenersEnabled == false)
                return;

            // The integer from the box replaces the stored maximum chart size directly.
            getChartData().MaximumChartSize = ntbChartSize.IntValue;
            chartDataChanged();
        }

        private void handle_cmbOrientation_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (_controlEventListenersEnabled == false)
                return;

            ChartPresentationDescription15 chartData = getChartData();

            // The selected index is compared with the indexes captured in the constructor. An
            // index matching none of them leaves the face direction unchanged, but ParamsChanged
            // is still raised.
            if (cmbOrientation.SelectedIndex == _indexOfOrientationTop)
                chartData.FaceDirection = ChartFaceDirection.Top;
            else if (cmbOrientation.SelectedIndex == _indexOfOrientationBottom)
                chartData.FaceDirection = ChartFaceDirection.Bottom;
            else if (cmbOrientation.SelectedIndex == _indexOfOrientationLeft)
                chartData.FaceDirection = ChartFaceDirection.Left;
            else if (cmbOrientation.SelectedIndex == _indexOfOrientationRight)
                chartData.FaceDirection = ChartFaceDirection.Right;

            chartDataChanged();
        }

        private void handle_scColumnDistance_ValueChanged(Int32 value)
        {
            if (_controlEventListenersEnabled == false)
                return;

            // Turns the 0 to 100 slider value back into a fraction: 35 becomes 0.35.
            getChartData().ColumnDistance = value / 100f;
            chartDataChanged();
        }

        private void handle_scAspectRatio_ValueChanged(Int32 value)
        {
            if (_controlEventListenersEnabled == false)
                return;

            // Converts the slider position with 8 / value, so 16 stores a width factor of 0.5.
            getChartData().WidthFactor = getWidthFactorFromSliderValue(value);
            chartDataChanged();

            // Writes the slider value and the stored factor to the diagnostic trace output.
            Trace.WriteLine(value.ToString() + " ; " + getChartData().WidthFactor);
        }

        private void handle_scDataSeriesDistance_ValueChanged(Int32 value)
        {
            if (_controlEventListenersEnabled == false)
                return;

            getChartData().DataSeriesDistance = value / 100f;
            chartDataChanged();
        }

        private void handle_cmbChartCompareType_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (_controlEventListenersEnabled == false)
                return;

            // The selected caption is mapped back to the enum through getCompareTypeOfText.
            getChartData().CompareType = getCompareTypeOfText((string)cmbChartCompareType.SelectedItem);
            chartDataChanged();
        }

        private void handle_ckbDrawBase_CheckedChanged(object sender, EventArgs e)
        {
            if (_controlEventListenersEnabled == false)
                return;

            getChartData().DrawBase = ckbDrawBase.Checked;
            chartDataChanged();
        }

        private void handle_ntbUnitsPerCube_ValueChanged(object sender, EventArgs e)
        {
            if (_controlEventListenersEnabled == false)
                return;

            // The value is narrowed to float before storing. It is then remembered for the layer
            // and the first column of series 0, which must have at least one column key when a
            // layer is set.
            getChartData().UnitsPerCube = (float)ntbUnitsPerCube.DoubleValue;
            if (_layer != null)
                _upcValueList.UpdateValue(_layer.Key, getChartData().DataSeries[0].ColumnKeys[0],
                    getChartData().UnitsPerCube);
            chartDataChanged();
        }

        /// <summary>
        /// Changing the series only refills the per-series editors. It writes nothing into the
        /// description and raises no event.
        /// </summary>
        private void handle_cmbDataSeries_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (_controlEventListenersEnabled == false)
                return;

            if (cmbDataSeries.SelectedIndex == -1)
                return;

            initDataSeriesControls(cmbDataSeries.SelectedIndex);
        }

        private void handle_cmbObjectMode_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (_controlEventListenersEnabled == false)
                return;

            if (cmbObjectMode.SelectedItem == null)
                return;
            Int32 selectedDataSeries = getSelectedDataSeriesIndex();
            if (selectedDataSeries == -1)
                return;

            ChartPresentationDescription15 chartData = getChartData();
            Boolean allDataSeries = (selectedDataSeries >= chartData.DataSeries.Length);

            // The choice is single exactly when the selected item equals the shared _entrySingle
            // instance.
            Boolean singleObjects = ((ObjectModeComboEntry)cmbObjectMode.SelectedItem).Equals(_entrySingle);
            // The all-series choice applies the mode to every series. Otherwise only the selected
            // one changes.
            if (allDataSeries == true)
            {
                for (Int32 i = 0; i < chartData.DataSeries.Length; i++)
                {
                    chartData.DataSeries[i].SingleObjects = singleObjects;
                }
            }
            else
            {
                chartData.DataSeries[selectedDataSeries].SingleObjects = singleObjects;
            }

            // A full rebuild follows. It refills every combo and resets the series selection to
            // index 0 before both events are raised.
            initControls();
            raiseObjectModeChanged();
            chartDataChanged();
        }

        private void handle_cmbObjectFilter_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (_controlEventListenersEnabled == false)
                return;

            if (cmbObjectFilter.SelectedItem == null)
                return;
            Int32 selectedDataSeries = getSelectedDataSeriesIndex();
            if (selectedDataSeries == -1)
                return;

            ChartPresentationDescription15 chartData = getChartData();
            Boolean allDataSeries = (selectedDataSeries >= chartData.DataSeries.Length);

            // The chosen mode replaces the mode of the selected series, or of every series for the
            // all-series choice.
            ChartDataSourceMode sourceMode = ((SourceModeComboEntry)cmbObjectFilter.SelectedItem).ChartDataSourceMode;
            if (allDataSeries == true)
            {
                for (Int32 i = 0; i < chartData.DataSeries.Length; i++)
                {
                    chartData.DataSeries[i].SourceMode = sourceMode;
                }
            }
            else
            {
                chartData.DataSeries[selectedDataSeries].SourceMode = sourceMode;
            }

            // Updates only the filter box. The source-mode combo keeps its current item list.
            updateFilterTextBox();
            chartDataChanged();
        }

        /// <summary>
        /// Opens the selection dialog on the source layer, seeded from the current filter text. On
        /// OK it stores the result as the filter of the selected series or of all series. Cancel
        /// leaves the description unchanged.
        /// </summary>
        private void handle_btnChooseFilter_Click(object sender, EventArgs e)
        {
            if (_containerType != ChartControl.ChartContainerType.Document)
                return;

            Int32 selectedDataSeries = getSelectedDataSeriesIndex();
            if (selectedDataSeries == -1)
                return;

            ChartPresentationDescription15 chartData = getChartData();
            Boolean allDataSeries = (selectedDataSeries >= chartData.DataSeries.Length);

            // A MapLayer source is resolved to its Layer. Any other source is cast to Layer
            // directly, which throws if it is neither type.
            Layer l = (_documentChartData.DataSource is MapLayer) ? ((MapLayer)_documentChartData.DataSource).Layer : (Layer)_documentChartData.DataSource;
            frmSelection selectionDialog = new frmSelection(l);
            selectionDialog.SetSelectionPropertiesInvisible();
            SelectionCondition[] conditions = null;
            Boolean allExpressionsValid = true;
            // If the text can be parsed into conditions, the dialog opens with them. Otherwise it
            // opens with the raw text.
            l.AnalysePredicate(tbFilter.Text, out conditions, out allExpressionsValid);
            if (conditions != null)
                selectionDialog.InitializeDialog(conditions, allExpressionsValid);
            else
                selectionDialog.InitializeDialog(tbFilter.Text);

            selectionDialog.ShowAdvanced = false;

            if (selectionDialog.ShowDialog(this) == DialogResult.OK)
            {
                // The box, the description and the registered selection setting all take the
                // dialog's SelectionString.
                tbFilter.Text = selectionDialog.SelectionString;

                if (allDataSeries == true)
                {
                    for (Int32 i = 0; i < chartData.DataSeries.Length; i++)
                    {
                        chartData.DataSeries[i].Filter = selectionDialog.SelectionString;
                    }
                }
                else
                {
                    chartData.DataSeries[selectedDataSeries].Filter = selectionDialog.SelectionString;
                }

                chartDataChanged();

                // Hands the dialog's settings to DialogManager after the description is updated
                // and ParamsChanged is raised.
                DialogManager.Instance.AddSelectionSetting(selectionDialog.GetSelectionSettings());
            }
        }

        private void handle_cmbSortMode_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (_controlEventListenersEnabled == false)
                return;

            if (cmbSortMode.SelectedItem == null)
                return;

            // A caption that matches no sort mode would store NoSort.
            getChartData().SortMode = getSortModeOfText((string)cmbSortMode.SelectedItem);
            chartDataChanged();
        }

        private void handle_cmbOther_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (_controlEventListenersEnabled == false)
                return;

            if (cmbOther.SelectedItem == null)
                return;

            // The new mode is stored before updateOtherSegmentControls, because that method reads
            // the mode from the description to set captions and enabled states.
            getChartData().CutOffMode = getCutoffModeOfText((string)cmbOther.SelectedItem);
            updateOtherSegmentControls();
            chartDataChanged();
        }

        private void handle_ntbOtherLimit_ValueChanged(object sender, EventArgs e)
        {
            if (_controlEventListenersEnabled == false)
                return;

            // Stored as entered. How the limit is read depends on the cutoff mode, for example a
            // count or a percentage.
            getChartData().CutOffValue = ntbOtherLimit.DoubleValue;
            chartDataChanged();
        }

        /// <summary>
        /// Draws the brush or symbol for the other segment as a preview inside the panel. It is not
        /// gated by the listener flag because it only paints.
        /// </summary>
        private void handle_pnlOtherAttribute_Paint(object sender, PaintEventArgs e)
        {
            ChartPresentationDescription15 chartData = getChartData();
            if (chartData == null)
                return;

            // set clipping region to inner part of the panel
            Rectangle rect = new Rectangle(0, 0, pnlOtherAttribute.Width, pnlOtherAttribute.Height);
            // Limits drawing to the panel's client area while the brush or symbol draws into the
            // shared Graphics.
            e.Graphics.SetClip(rect);

            try
            {
                // A brush takes precedence over a symbol when both flags are set. A null brush or
                // symbol draws nothing.
                if (chartData.HasBrushForOtherSegment == true)
                {
                    if (chartData.CutOffBrush != null)
                        chartData.CutOffBrush.DrawTo(e.Graphics, PreviewBackground.None);
                }
                else if (chartData.HasSymbolForOtherSegment == true)
                {
                    if (chartData.CutOffSymbol != null)
                        chartData.CutOffSymbol.DrawTo(e.Graphics, false, PreviewBackground.None, true);
                }
            }
            catch
            {
            }
            finally
            {
                // restore old Graphics-Object
                e.Graphics.ResetClip();
            }
        }

        /// <summary>
        /// Opens the brush or symbol picker that matches the other segment. A null result means the
        /// picker was cancelled, and then nothing is stored or raised.
        /// </summary>
        private void handle_pnlOtherAttribute_Click(object sender, EventArgs e)
        {
            ChartPresentationDescription15 chartData = getChartData();
            if (chartData == null)
                return;

            if (chartData.HasBrushForOtherSegment == true)
            {
                // open brush picker
                RgBrush brush = Dialogs.PickBrush(ParentForm, this, chartData.CutOffBrush);
                if (brush != null)
                {
                    chartData.CutOffBrush = brush;
                    // Forces an immediate repaint so the preview shows the new brush.
                    pnlOtherAttribute.Refresh();

                    chartDataChanged();
                }
            }
            else if (chartData.HasSymbolForOtherSegment == true)
            {
                // open symbol picker
                RgSymbol symbol = Dialogs.PickSymbol(ParentForm, this, chartData.CutOffSymbol, false);
                if (symbol != null)
                {
                    chartData.CutOffSymbol = symbol;
                    pnlOtherAttribute.Refresh();

                    chartDataChanged();
                }
            }
        }

        /// <summary>
        /// The label is committed on Return only. Other keys change just the text box until focus
        /// leaves.
        /// </summary>
        private void handle_tbOtherLabel_KeyDown(object sender, KeyEventArgs e)
        {
            if (_controlEventListenersEnabled == false)
                return;

            ChartPresentationDescription15 chartData = getChartData();
            if (chartData == null)
                return;

            if (e.KeyCode == Keys.Return)
            {
                chartData.CutOffLabel = tbOtherLabel.Text;
                chartDataChanged();
            }
        }

        /// <summary>
        /// Also commits on leaving the box. Pressing Return and then leaving the box therefore
        /// raises ParamsChanged twice with the same label.
        /// </summary>
        private void handle_tbOtherLabel_LostFocus(object sender, EventArgs e)
        {
            if (_controlEventListenersEnabled == false)
                return;

            ChartPresentationDescription15 chartData = getChartData();
            if (chartData == null)
                return;

            chartData.CutOffLabel = tbOtherLabel.Text;
            chartDataChanged();
        }
        #endregion

        #region designer methods

        /// <summary>
        /// Disposes the designer component container before the base control releases its children.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the child controls and applies their texts, sizes and positions from the
        /// resource file. The constructor and initContainerSpecific later override some of these:
        /// slider ranges, numeric types, group visibility and locations.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ChartParamsControl));
            grpDataSeriesLevelParams = new GroupBox();
            btnChooseFilter = new Button();
            tbFilter = new TextBox();
            cmbObjectFilter = new ComboBox();
            cmbObjectMode = new ComboBox();
            cmbDataSeries = new ComboBox();
            grpChartLevelParams = new GroupBox();
            label3 = new Label();
            label1 = new Label();
            tbOtherLabel = new TextBox();
            lblOtherLabel = new Label();
            pnlOtherAttribute = new Panel();
            lblOtherAttribute = new Label();
            lblOtherMode = new Label();
            cmbOther = new ComboBox();
            cmbSortMode = new ComboBox();
            cmbOrientation = new ComboBox();
            lblOrientation = new Label();
            lblUnitsPerCube = new Label();
            ckbDrawBase = new CheckBox();
            scDataSeriesDistance = new SliderControl();
            lblDataSeriesDistance = new Label();
            scColumnDistance = new SliderControl();
            lblColumnDistance = new Label();
            grpSize = new GroupBox();
            cmbChartCompareType = new ComboBox();
            scAspectRatio = new SliderControl();
            lblAspectRatio = new Label();
            lblChartSize = new Label();
            ntbChartSize = new NumericTextBox();
            ntbOtherLimit = new NumericTextBox();
            ntbUnitsPerCube = new NumericTextBox();
            grpDataSeriesLevelParams.SuspendLayout();
            grpChartLevelParams.SuspendLayout();
            grpSize.SuspendLayout();
            SuspendLayout();
            //
            // grpDataSeriesLevelParams
            //
            resources.ApplyResources(grpDataSeriesLevelParams, "grpDataSeriesLevelParams");
            grpDataSeriesLevelParams.Controls.Add(btnChooseFilter);
            grpDataSeriesLevelParams.Controls.Add(tbFilter);
            grpDataSeriesLevelParams.Controls.Add(cmbObjectFilter);
            grpDataSeriesLevelParams.Controls.Add(cmbObjectMode);
            grpDataSeriesLevelParams.Controls.Add(cmbDataSeries);
            grpDataSeriesLevelParams.Name = "grpDataSeriesLevelParams";
            grpDataSeriesLevelParams.TabStop = false;
            //
            // btnChooseFilter
            //
            resources.ApplyResources(btnChooseFilter, "btnChooseFilter");
            btnChooseFilter.Name = "btnChooseFilter";
            btnChooseFilter.UseVisualStyleBackColor = true;
            //
            // tbFilter
            //
            resources.ApplyResources(tbFilter, "tbFilter");
            tbFilter.BackColor = Color.White;
            tbFilter.Name = "tbFilter";
            //
            // cmbObjectFilter
            //
            resources.ApplyResources(cmbObjectFilter, "cmbObjectFilter");
            cmbObjectFilter.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbObjectFilter.FormattingEnabled = true;
            cmbObjectFilter.Name = "cmbObjectFilter";
            //
            // cmbObjectMode
            //
            resources.ApplyResources(cmbObjectMode, "cmbObjectMode");
            cmbObjectMode.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbObjectMode.FormattingEnabled = true;
            cmbObjectMode.Name = "cmbObjectMode";
            //
            // cmbDataSeries
            //
            resources.ApplyResources(cmbDataSeries, "cmbDataSeries");
            cmbDataSeries.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbDataSeries.Items.AddRange(new object[] {
                resources.GetString("cmbDataSeries.Items"),
                resources.GetString("cmbDataSeries.Items1"),
                resources.GetString("cmbDataSeries.Items2")});
            cmbDataSeries.Name = "cmbDataSeries";
            //
            // grpChartLevelParams
            //
            resources.ApplyResources(grpChartLevelParams, "grpChartLevelParams");
            grpChartLevelParams.Controls.Add(label3);
            grpChartLevelParams.Controls.Add(label1);
            grpChartLevelParams.Controls.Add(tbOtherLabel);
            grpChartLevelParams.Controls.Add(lblOtherLabel);
            grpChartLevelParams.Controls.Add(pnlOtherAttribute);
            grpChartLevelParams.Controls.Add(lblOtherAttribute);
            grpChartLevelParams.Controls.Add(ntbOtherLimit);
            grpChartLevelParams.Controls.Add(lblOtherMode);
            grpChartLevelParams.Controls.Add(cmbOther);
            grpChartLevelParams.Controls.Add(cmbSortMode);
            grpChartLevelParams.Controls.Add(cmbOrientation);
            grpChartLevelParams.Controls.Add(lblOrientation);
            grpChartLevelParams.Controls.Add(ntbUnitsPerCube);
            grpChartLevelParams.Controls.Add(lblUnitsPerCube);
            grpChartLevelParams.Controls.Add(ckbDrawBase);
            grpChartLevelParams.Controls.Add(scDataSeriesDistance);
            grpChartLevelParams.Controls.Add(lblDataSeriesDistance);
            grpChartLevelParams.Controls.Add(scColumnDistance);
            grpChartLevelParams.Controls.Add(lblColumnDistance);
            grpChartLevelParams.Name = "grpChartLevelParams";
            grpChartLevelParams.TabStop = false;
            //
            // label3
            //
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            //
            // label1
            //
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            //
            // tbOtherLabel
            //
            resources.ApplyResources(tbOtherLabel, "tbOtherLabel");
            tbOtherLabel.Name = "tbOtherLabel";
            //
            // lblOtherLabel
            //
            resources.ApplyResources(lblOtherLabel, "lblOtherLabel");
            lblOtherLabel.Name = "lblOtherLabel";
            //
            // pnlOtherAttribute
            //
            resources.ApplyResources(pnlOtherAttribute, "pnlOtherAttribute");
            pnlOtherAttribute.BackColor = Color.Silver;
            pnlOtherAttribute.BorderStyle = BorderStyle.FixedSingle;
            pnlOtherAttribute.Cursor = Cursors.Hand;
            pnlOtherAttribute.Name = "pnlOtherAttribute";
            //
            // lblOtherAttribute
            //
            resources.ApplyResources(lblOtherAttribute, "lblOtherAttribute");
            lblOtherAttribute.Name = "lblOtherAttribute";
            //
            // lblOtherMode
            //
            resources.ApplyResources(lblOtherMode, "lblOtherMode");
            lblOtherMode.Name = "lblOtherMode";
            //
            // cmbOther
            //
            resources.ApplyResources(cmbOther, "cmbOther");
            cmbOther.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbOther.FormattingEnabled = true;
            cmbOther.Name = "cmbOther";
            //
            // cmbSortMode
            //
            resources.ApplyResources(cmbSortMode, "cmbSortMode");
            cmbSortMode.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbSortMode.FormattingEnabled = true;
            cmbSortMode.Name = "cmbSortMode";
            //
            // cmbOrientation
            //
            resources.ApplyResources(cmbOrientation, "cmbOrientation");
            cmbOrientation.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbOrientation.FormattingEnabled = true;
            cmbOrientation.Name = "cmbOrientation";
            //
            // lblOrientation
            //
            resources.ApplyResources(lblOrientation, "lblOrientation");
            lblOrientation.Name = "lblOrientation";
            //
            // lblUnitsPerCube
            //
            resources.ApplyResources(lblUnitsPerCube, "lblUnitsPerCube");
            lblUnitsPerCube.Name = "lblUnitsPerCube";
            //
            // ckbDrawBase
            //
            resources.ApplyResources(ckbDrawBase, "ckbDrawBase");
            ckbDrawBase.Name = "ckbDrawBase";
            //
            // scDataSeriesDistance
            //
            resources.ApplyResources(scDataSeriesDistance, "scDataSeriesDistance");
            scDataSeriesDistance.BackColor = Color.White;
            scDataSeriesDistance.Border3DSide = Border3DSide.All;
            scDataSeriesDistance.Border3DStyle = Border3DStyle.Flat;
            scDataSeriesDistance.Maximum = 100;
            scDataSeriesDistance.Minimum = 0;
            scDataSeriesDistance.Name = "scDataSeriesDistance";
            scDataSeriesDistance.ShowToolTips = false;
            scDataSeriesDistance.TickCount = 5;
            scDataSeriesDistance.ToolTipSuffix = ToolbarCustomizerStrings.AccessibleName_RibbonCaption;
            scDataSeriesDistance.Value = 0;
            //
            // lblDataSeriesDistance
            //
            resources.ApplyResources(lblDataSeriesDistance, "lblDataSeriesDistance");
            lblDataSeriesDistance.Name = "lblDataSeriesDistance";
            //
            // scColumnDistance
            //
            resources.ApplyResources(scColumnDistance, "scColumnDistance");
            scColumnDistance.BackColor = Color.White;
            scColumnDistance.Border3DSide = Border3DSide.All;
            scColumnDistance.Border3DStyle = Border3DStyle.Flat;
            scColumnDistance.Maximum = 100;
            scColumnDistance.Minimum = 0;
            scColumnDistance.Name = "scColumnDistance";
            scColumnDistance.ShowToolTips = false;
            scColumnDistance.TickCount = 5;
            scColumnDistance.ToolTipSuffix = ToolbarCustomizerStrings.AccessibleName_RibbonCaption;
            scColumnDistance.Value = 0;
            //
            // lblColumnDistance
            //
            resources.ApplyResources(lblColumnDistance, "lblColumnDistance");
            lblColumnDistance.Name = "lblColumnDistance";
            //
            // grpSize
            //
            resources.ApplyResources(grpSize, "grpSize");
            grpSize.Controls.Add(cmbChartCompareType);
            grpSize.Controls.Add(scAspectRatio);
            grpSize.Controls.Add(lblAspectRatio);
            grpSize.Controls.Add(ntbChartSize);
            grpSize.Controls.Add(lblChartSize);
            grpSize.Name = "grpSize";
            grpSize.TabStop = false;
            //
            // cmbChartCompareType
            //
            resources.ApplyResources(cmbChartCompareType, "cmbChartCompareType");
            cmbChartCompareType.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbChartCompareType.FormattingEnabled = true;
            cmbChartCompareType.Name = "cmbChartCompareType";
            //
            // scAspectRatio
            //
            resources.ApplyResources(scAspectRatio, "scAspectRatio");
            scAspectRatio.BackColor = Color.White;
            scAspectRatio.Border3DSide = Border3DSide.All;
            scAspectRatio.Border3DStyle = Border3DStyle.Flat;
            scAspectRatio.Maximum = 100;
            scAspectRatio.Minimum = 0;
            scAspectRatio.Name = "scAspectRatio";
            scAspectRatio.ShowToolTips = false;
            scAspectRatio.TickCount = 5;
            scAspectRatio.ToolTipSuffix = ToolbarCustomizerStrings.AccessibleName_RibbonCaption;
            scAspectRatio.Value = 0;
            //
            // lblAspectRatio
            //
            resources.ApplyResources(lblAspectRatio, "lblAspectRatio");
            lblAspectRatio.Name = "lblAspectRatio";
            //
            // lblChartSize
            //
            resources.ApplyResources(lblChartSize, "lblChartSize");
            lblChartSize.Name = "lblChartSize";
            //
            // ntbChartSize
            //
            resources.ApplyResources(ntbChartSize, "ntbChartSize");
            ntbChartSize.CheckMinMax = false;
            ntbChartSize.DoubleValue = 0d;
            ntbChartSize.EmptyTextAllowed = false;
            ntbChartSize.FormatStringForDoubles = null;
            ntbChartSize.IntValue = 0;
            ntbChartSize.MaxDouble = 100d;
            ntbChartSize.MaxInt = 100;
            ntbChartSize.MessageInvalidInput = "Invalid Input";
            ntbChartSize.MessageOutOfLimit = "Out of limit";
            ntbChartSize.MinDouble = 0d;
            ntbChartSize.MinInt = 0;
            ntbChartSize.Name = "ntbChartSize";
            ntbChartSize.ShowInvalidInputMessage = true;
            ntbChartSize.Type = NumericTextBox.NumericType.Integer;
            //
            // ntbOtherLimit
            //
            resources.ApplyResources(ntbOtherLimit, "ntbOtherLimit");
            ntbOtherLimit.CheckMinMax = false;
            ntbOtherLimit.DoubleValue = 0d;
            ntbOtherLimit.EmptyTextAllowed = false;
            ntbOtherLimit.FormatStringForDoubles = null;
            ntbOtherLimit.IntValue = 0;
            ntbOtherLimit.MaxDouble = 100d;
            ntbOtherLimit.MaxInt = 100;
            ntbOtherLimit.MessageInvalidInput = "Invalid Input";
            ntbOtherLimit.MessageOutOfLimit = "Out of limit";
            ntbOtherLimit.MinDouble = 0d;
            ntbOtherLimit.MinInt = 0;
            ntbOtherLimit.Name = "ntbOtherLimit";
            ntbOtherLimit.ShowInvalidInputMessage = true;
            ntbOtherLimit.Type = NumericTextBox.NumericType.Integer;
            //
            // ntbUnitsPerCube
            //
            resources.ApplyResources(ntbUnitsPerCube, "ntbUnitsPerCube");
            ntbUnitsPerCube.CheckMinMax = false;
            ntbUnitsPerCube.DoubleValue = 0d;
            ntbUnitsPerCube.EmptyTextAllowed = false;
            ntbUnitsPerCube.FormatStringForDoubles = null;
            ntbUnitsPerCube.IntValue = 0;
            ntbUnitsPerCube.MaxDouble = 100d;
            ntbUnitsPerCube.MaxInt = 100;
            ntbUnitsPerCube.MessageInvalidInput = "Invalid Input";
            ntbUnitsPerCube.MessageOutOfLimit = "Out of limit";
            ntbUnitsPerCube.MinDouble = 0d;
            ntbUnitsPerCube.MinInt = 0;
            ntbUnitsPerCube.Name = "ntbUnitsPerCube";
            ntbUnitsPerCube.ShowInvalidInputMessage = true;
            ntbUnitsPerCube.Type = NumericTextBox.NumericType.Integer;
            //
            // ChartParamsControl
            //
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Window;
            Controls.Add(grpSize);
            Controls.Add(grpChartLevelParams);
            Controls.Add(grpDataSeriesLevelParams);
            Name = "ChartParamsControl";
            grpDataSeriesLevelParams.ResumeLayout(false);
            grpDataSeriesLevelParams.PerformLayout();
            grpChartLevelParams.ResumeLayout(false);
            grpChartLevelParams.PerformLayout();
            grpSize.ResumeLayout(false);
            grpSize.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        #region nested types

        /// <summary>
        /// One remembered units-per-cube value for a layer key and column key pair.
        /// </summary>
        private class UPCValueListEntry
        {
            public String LayerKey;
            public String ColumnKey;
            public Single Value;

            public UPCValueListEntry(String layerKey, String columnKey, Single value)
            {
                LayerKey = layerKey;
                ColumnKey = columnKey;
                Value = value;
            }
        }

        /// <summary>
        /// A small list of remembered values searched linearly. UpdateValue keeps at most one entry
        /// per key pair.
        /// </summary>
        private class UPCValueList
        {
            private List<UPCValueListEntry> _list = new List<UPCValueListEntry>();

            /// <summary>
            /// Returns the first entry whose two keys equal the given ones by ordinary string
            /// equality, or null when none does.
            /// </summary>
            public UPCValueListEntry Find(String layerKey, String columnKey)
            {
                for (Int32 i = 0; i < _list.Count; i++)
                {
                    if (_list[i].LayerKey == layerKey && _list[i].ColumnKey == columnKey)
                        return _list[i];
                }

                return null;
            }

            /// <summary>
            /// Replaces the value of an existing entry for the key pair, or appends a new entry
            /// when none exists. Repeated calls therefore never create duplicates.
            /// </summary>
            public void UpdateValue(String layerKey, String columnKey, Single value)
            {
                UPCValueListEntry entry = Find(layerKey, columnKey);

                if (entry == null)
                {
                    // add new entry
                    _list.Add(new UPCValueListEntry(layerKey, columnKey, value));
                }
                else
                {
                    // update value of entry
                    entry.Value = value;
                }
            }
        }

        #endregion
    }
}
