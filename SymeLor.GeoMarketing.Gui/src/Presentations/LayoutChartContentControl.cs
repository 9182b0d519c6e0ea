/*
 * Provides a form panel for configuring the charts of a layout chart frame. The user picks a data
 * source, either a project layer or a map and one of its map layers, and edits one or two charts
 * in the two tabbed chart controls. The chart settings live in one shared
 * ChartPresentationDescription: cCPrimary is bound to index 0 and cCSecondary to index 1, and both
 * are given this control as their owner. A caller first runs initNew or init. These fill the
 * source lists while _Initializing suppresses the selection handlers, then build the description,
 * bind both chart controls and clear the flag. After that, each source or chart change rebuilds or
 * refreshes the description, copies the current state into LayoutChartContentData and reports it
 * to DirtyChecker, and CheckInput validates the result before it is accepted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
using Infragistics.Win;
using Infragistics.Win.UltraWinTabControl;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    /// <summary>
    /// Implements IChartPresentationOwner, so the chart controls read the shared description and
    /// the data source modes and filters through this control.
    /// </summary>
    internal class LayoutChartContentControl : UserControl, IChartPresentationOwner
    {
        /// <summary>
        /// Upper bound written into every description's MaximumChartSize. It starts at 5000 until
        /// InitLayers derives it from the frame rectangle.
        /// </summary>
        private float _LayoutChartSize = 5000F;
        /// <summary>
        /// Keeps the second chart while two-diagram mode is off, so that unchecking and rechecking
        /// the box restores the same second chart instead of a fresh default.
        /// </summary>
        private ChartDescription _SecondChartDescription = ChartDescription.CreateDefault();
        /// <summary>
        /// Holds the shared chart settings. The two-diagram handler keeps its ChartDescriptions
        /// array at one or two entries, and index i belongs to the chart control initialised with
        /// index i.
        /// </summary>
        private ChartPresentationDescription _ChartPresentationDescription = ChartPresentationDescription.CreateDefault();
        /// <summary>
        /// Makes sure ActivateListeners is called only once per chart control, although
        /// initPresentation and init can run many times.
        /// </summary>
        private bool _chartControlListenersActivated = false;
        /// <summary>
        /// Set by InitLayers and cleared at the end of initNew and init. While it is set, the
        /// layer, map-layer and radio handlers return early, so filling the lists does not rebuild
        /// the presentation from half-filled selections.
        /// </summary>
        private bool _Initializing = false;
        /// <summary>
        /// Snapshot of the source, descriptions, modes and filters. updateContentData refreshes it
        /// and DirtyChecker receives it.
        /// </summary>
        private LayoutChartContentData _layoutChartContentData = new LayoutChartContentData();
        public LayoutChartContentData LayoutChartContentData { get { return _layoutChartContentData; } }

        private IContainer components = null;
        private RefreshingComboBox cbMapLayer;
        private ComboBox cbMap;
        private RefreshingComboBox cbLayer;
        private RadioButton rbMap;
        private RadioButton rbLayer;
        private Label label1;
        private UltraTabControl ultraTabControl1;
        private UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private UltraTabPageControl ultraTabPageControl1;
        private ChartControl cCPrimary;
        private UltraTabPageControl ultraTabPageControl2;
        private ChartControl cCSecondary;
        private CheckBox ckbTwoDiagrams;

        /// <summary>
        /// Handlers are attached after InitializeComponent, so the designer's initial Checked
        /// values raise no events here. Only rbLayer is subscribed, because checking rbMap unchecks
        /// rbLayer in the same container and raises rbLayer's CheckedChanged too.
        /// </summary>
        public LayoutChartContentControl()
        {
            InitializeComponent();
            ckbTwoDiagrams.CheckedChanged += new EventHandler(ckbTwoDiagrams_CheckedChanged);
            cCPrimary.ChartDescriptionChanged += new EventHandler(cCPrimary_ChartDescriptionChanged);
            cCPrimary.LegendChanged += new EventHandler(cCPrimary_LegendChanged);
            cCPrimary.DrawGeoObjectsChanged += new ChartControl.DrawGeoObjectEventHandler(cCPrimary_DrawGeoObjectsChanged);
            cCSecondary.ChartDescriptionChanged += new EventHandler(cCSecondary_ChartDescriptionChanged);
            cCSecondary.LegendChanged += new EventHandler(cCSecondary_LegendChanged);
            cCSecondary.DrawGeoObjectsChanged += new ChartControl.DrawGeoObjectEventHandler(cCSecondary_DrawGeoObjectsChanged);
            rbLayer.CheckedChanged += new EventHandler(rb_CheckedChanged);
            cbLayer.SelectedIndexChanged += new EventHandler(cbLayer_SelectedIndexChanged);
            cbMap.SelectedIndexChanged += new EventHandler(cbMap_SelectedIndexChanged);
            cbMapLayer.SelectedIndexChanged += new EventHandler(cbMapLayer_SelectedIndexChanged);
        }

        /// <summary>
        /// Resets the description to defaults through the PresentationDescription setter, resets
        /// both chart controls and selects layer mode. If rbLayer was unchecked, this raises
        /// rb_CheckedChanged, which rebuilds the presentation unless _Initializing is set.
        /// </summary>
        public void InitNew()
        {
            PresentationDescription = ChartPresentationDescription.CreateDefault();
            cCPrimary.InitNew();
            cCSecondary.InitNew();
            rbLayer.Checked = true;
        }

        /// <summary>
        /// Both chart controls are disposed explicitly before the designer container and the base
        /// class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            cCPrimary.Dispose();
            cCSecondary.Dispose();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region IChartPresentationOwner Members

        /// <summary>
        /// Returns the layer that supplies the data. In layer mode this is the selected project
        /// layer, and in map mode it is the layer wrapped by the selected map layer. It returns
        /// null when the active mode's list has no selection.
        /// </summary>
        internal Layer Layer
        {
            get
            {
                if (rbLayer.Checked && cbLayer.SelectedItem != null)
                {
                    return (Layer)cbLayer.SelectedItem;
                }
                else if (rbMap.Checked && cbMapLayer.SelectedItem != null)
                {
                    return ((MapLayer)cbMapLayer.SelectedItem).Layer;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns non-null only in map mode with a selected map layer. initPresentation uses this
        /// to decide whether to start from the map layer's stored chart settings.
        /// </summary>
        internal MapLayer MapLayer
        {
            get
            {
                if (rbMap.Checked && cbMapLayer.SelectedItem != null)
                {
                    return (MapLayer)cbMapLayer.SelectedItem;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The getter stamps every description with the frame-derived maximum size and InRow
        /// comparison before returning the object itself, so callers always receive the current
        /// size.
        /// </summary>
        public ChartPresentationDescription PresentationDescription
        {
            get
            {
                for (int i = 0; i < _ChartPresentationDescription.ChartDescriptions.Length; i++)
                {
                    _ChartPresentationDescription.ChartDescriptions[i].MaximumChartSize = _LayoutChartSize;
                    _ChartPresentationDescription.ChartDescriptions[i].CompareType = ChartCompareType.InRow;
                }

                return _ChartPresentationDescription;
            }

            // Stamps the outgoing descriptions with Global comparison and then replaces the whole
            // object. The incoming value is stored unchanged.
            set
            {
                for (int i = 0; i < _ChartPresentationDescription.ChartDescriptions.Length; i++)
                {
                    _ChartPresentationDescription.ChartDescriptions[i].MaximumChartSize = _LayoutChartSize;
                    _ChartPresentationDescription.ChartDescriptions[i].CompareType = ChartCompareType.Global;
                }

                _ChartPresentationDescription = value;
            }
        }

        /// <summary>
        /// This owner supplies no individual format control.
        /// </summary>
        public IndividualFormatControl_v13 FormatControl
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The array length follows the checkbox: one entry for a single chart, two with the second
        /// chart's mode when two diagrams are shown. A new array is built on each read.
        /// </summary>
        public ChartDataSourceMode[] DataSourceModes
        {
            get
            {
                ChartDataSourceMode[] r;
                if (ckbTwoDiagrams.Checked)
                {
                    r = new ChartDataSourceMode[2];
                }
                else
                {
                    r = new ChartDataSourceMode[1];
                }
                r[0] = cCPrimary.DataSourceMode;
                if (ckbTwoDiagrams.Checked)
                {
                    r[1] = cCSecondary.DataSourceMode;
                }
                return r;
            }
            // value[0] always goes to cCPrimary, and the second entry is applied only when
            // present. An empty array throws IndexOutOfRangeException.
            set
            {
                cCPrimary.DataSourceMode = value[0];
                if (value.Length > 1)
                {
                    cCSecondary.DataSourceMode = value[1];
                }
            }
        }

        /// <summary>
        /// Built the same way as DataSourceModes: the second formula is included only while two
        /// diagrams are enabled.
        /// </summary>
        public String[] Formulas
        {
            get
            {
                String[] r;
                if (ckbTwoDiagrams.Checked)
                {
                    r = new String[2];
                }
                else
                {
                    r = new String[1];
                }
                r[0] = cCPrimary.Formula;
                if (ckbTwoDiagrams.Checked)
                {
                    r[1] = cCSecondary.Formula;
                }
                return r;
            }
            // The same rule as the DataSourceModes setter: value[0] is required and value[1] is
            // optional.
            set
            {
                cCPrimary.Formula = value[0];
                if (value.Length > 1)
                {
                    cCSecondary.Formula = value[1];
                }
            }
        }

        #endregion

        #region util functions

        /// <summary>
        /// Returns the map layer's layer when one is selected, otherwise Layer. In each mode this
        /// gives the same layer as Layer. checkForLostColumns uses it to test column existence.
        /// </summary>
        private Layer WorkLayer
        {
            get
            {
                if (this.MapLayer != null)
                {
                    return this.MapLayer.Layer;
                }
                else if (this.Layer != null)
                {
                    return this.Layer;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion


        /// <summary>
        /// Sets up the control for a new chart frame and returns false when the project has no
        /// layer of a known type. Unlike init, it does not switch DirtyChecker off or set its
        /// initial data.
        /// </summary>
        public bool initNew(Page page, RECTANGLE layoutChartSize)
        {
            bool success = InitLayers(page, layoutChartSize);
            if (!success) { return false; }
            
            // Runs while _Initializing is still true, so selection events raised inside it cannot
            // re-enter initPresentation.
            initPresentation();

            _Initializing = false;
            // Enables only the combo boxes that match the radio mode selected by InitLayers.
            DisableUnusedControls();

            return true;
        }

        /// <summary>
        /// Forwards to the inner tab of the chart control on the active outer tab. It reads "" and
        /// ignores writes when neither outer tab is active.
        /// </summary>
        public string ActiveTabKey
        {
            get
            {
                if (ultraTabControl1.Tabs["Primary"].Active)
                {
                    return cCPrimary.ActiveTabKey;
                }
                else if (ultraTabControl1.Tabs["Secondary"].Active)
                {
                    return cCSecondary.ActiveTabKey;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                if (ultraTabControl1.Tabs["Primary"].Active)
                {
                    cCPrimary.ActiveTabKey = value;
                }
                else if (ultraTabControl1.Tabs["Secondary"].Active)
                {
                    cCSecondary.ActiveTabKey = value;
                }
            }
        }

        public void ActivateDefaultTab()
        {
            if(ultraTabControl1.Tabs["Primary"].Active)
            {
                cCPrimary.ActivateDefaultTab();
            }
            else if (ultraTabControl1.Tabs["Secondary"].Active)
            {
                cCSecondary.ActivateDefaultTab();
            }
        }

        /// <summary>
        /// Checks the description first, because descriptionOK shows its own message. It then
        /// rejects Formula mode with a blank filter. For example, if the second chart is in Formula
        /// mode with "   ", Trim gives "", so FilterNotSet2 is shown and the second tab's filter
        /// gets focus.
        /// </summary>
        public bool CheckInput()
        {
            if (!descriptionOK())
            {
                return false;
            }

            if (DataSourceModes[0] == ChartDataSourceMode.Formula && Formulas[0].Trim() == "")
            {
                GuiMessages.ShowMessage(GuiManager.StringTable.Get("FilterNotSet"));
                this.ultraTabControl1.Tabs[0].Active = true;
                cCPrimary.FocusFilter();
                return false;
            }
            // DataSourceModes has a second entry only while two diagrams are enabled, so a hidden
            // second chart is never checked.
            if (DataSourceModes.Length > 1 && DataSourceModes[1] == ChartDataSourceMode.Formula && Formulas[1].Trim() == "")
            {
                GuiMessages.ShowMessage(GuiManager.StringTable.Get("FilterNotSet2"));
                this.ultraTabControl1.Tabs[1].Active = true;
                cCSecondary.FocusFilter();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tab index 0 is the Primary tab and index 1 the Secondary tab, following the AddRange
        /// order in InitializeComponent.
        /// </summary>
        public bool HasAnyTextboxFocus()
        {
            if(ultraTabControl1.Tabs[0].Active)
            {
                return cCPrimary.HasAnyTextboxFocus();
            }
            else if (ultraTabControl1.Tabs[1].Active)
            {
                return cCSecondary.HasAnyTextboxFocus();
            }
            return false;
        }



        #region Auxiliary functions

        /// <summary>
        /// Calls RefreshItem on every index of cbLayer holding the renamed layer, and on every
        /// index of cbMapLayer whose map layer wraps it. All matches are refreshed, including
        /// duplicates. cbMap is a plain ComboBox and is not touched.
        /// </summary>
        public void UpdateAfterLayerNameChanged(Layer layer)
        {
            for (int i = 0; i < cbLayer.Items.Count; i++)
            {
                if (cbLayer.Items[i].Equals(layer)) { cbLayer.RefreshItem(i); }
            }
            for (int i = 0; i < cbMapLayer.Items.Count; i++)
            {
                if (((MapLayer)cbMapLayer.Items[i]).Layer.Equals(layer)) { cbMapLayer.RefreshItem(i); }
            }
        }


        /// <summary>
        /// Rebuilds the three source lists from the page's project and maps. It returns false
        /// before touching the maps or _LayoutChartSize if no known-type layer exists, and in that
        /// case _Initializing is left set.
        /// </summary>
        private bool InitLayers(Page page, RECTANGLE layoutChartSize)
        {
            // Layers of unknown type are excluded. A project made up only of such layers cannot host a chart.
            bool layerFound = false;
            _Initializing = true;
            cbLayer.Items.Clear();
            cbMap.Items.Clear();
            cbMapLayer.Items.Clear();
            foreach (Layer layer in page.Layout.Project.Layers)
            {
                if (layer.Type != SymeLor.GeoMarketing.Api.LayerType.Unknown)
                {
                    cbLayer.Items.Add(layer);
                    layerFound = true;
                }
            }
            // Stops before the maps are scanned, so cbMap stays empty after the Clear above.
            if (!layerFound) { return false; }
            bool layerUsed;
            foreach(Map map in page.Layout.AllMaps13)
            {
                // A map is listed only if at least one of its layers is of a known type. The map
                // option and its label are disabled when no map qualifies.
                if(map.MapLayers.Count > 0)
                {
                    layerUsed = false;
                    foreach (MapLayer mapLayer in map.MapLayers)
                    {
                        if (mapLayer.Layer.Type != SymeLor.GeoMarketing.Api.LayerType.Unknown)
                        {
                            layerUsed = true;
                            break;
                        }
                    }
                    if (layerUsed) { cbMap.Items.Add(map); }
                }
            }
            // Setting SelectedIndex raises cbLayer_SelectedIndexChanged, which returns at once
            // because _Initializing is set.
            if (cbLayer.Items.Count > 0)
            {
                cbLayer.SelectedIndex = 0;
            }
            if(cbMap.Items.Count > 0)
            {
                // cbMap_SelectedIndexChanged has no _Initializing guard, so this fills cbMapLayer
                // with the first map's known-type layers and selects the first of them.
                cbMap.SelectedIndex = 0;
                rbMap.Enabled = true;
                label1.Enabled = true;
            }
            else
            {
                rbMap.Enabled = false;
                label1.Enabled = false;
            }
            // Uses the smaller side divided by 100. For example, AbsWidth 12000 and AbsHeight 8000
            // give min(120, 80) = 80.
            _LayoutChartSize = Math.Min(layoutChartSize.AbsWidth / 100F, layoutChartSize.AbsHeight / 100F);
            return true;
        }

        /// <summary>
        /// Rebuilds the description for the current source. It starts from the map layer's stored
        /// chart settings, then the DialogManager settings for the layer, then defaults. It keeps
        /// the previous chart styles and keeps column selections only for a chart control still on
        /// the same layer. It then drops lost columns and rebinds both chart controls.
        /// </summary>
        private void initPresentation()
        {
            // temp keeps the previous description, so styles and columns can be copied from it
            // after _ChartPresentationDescription is replaced.
            ChartPresentationDescription temp = _ChartPresentationDescription;

            // No columns in the previous first chart, as with the default description on the first
            // run, means nothing is carried over from temp.
            bool columnKeysSelected = true;
            if(_ChartPresentationDescription.ChartDescriptions[0].ColumnKeys.Length == 0) {
                columnKeysSelected = false;
            }

            // The previous chart count, used below to restore a second chart the new source does
            // not have.
            int dcount = temp.ChartDescriptions.Length;
            if (this.MapLayer != null)
            {
                _ChartPresentationDescription = this.MapLayer.Presentations.Charts.GetDescription();
            }
            else
            {
                _ChartPresentationDescription = ChartPresentationDescription.CreateDefault();
            }

            // What follows was added to consider the settings made by DialogManager.
            if (_ChartPresentationDescription.ChartDescriptions[0].ColumnKeys.Length == 0)
            {
                // The same layer that WorkLayer returns. It is null when neither mode has a
                // selection.
                Layer workLayer = this.MapLayer != null ? this.MapLayer.Layer : this.Layer;
                if (workLayer != null && DialogManager.Instance.GetChartPresentationDescription(workLayer.Key).ChartDescriptions[0].ColumnKeys.Length != 0)
                {
                    _ChartPresentationDescription = DialogManager.Instance.GetChartPresentationDescription(workLayer.Key);
                }
                if (_ChartPresentationDescription.ChartDescriptions[0].ColumnKeys.Length == 0)
                {
                    _ChartPresentationDescription.LegendTitle = workLayer != null ? workLayer.Name : "";
                    // Outlines default to off for Object layers and on for every other case,
                    // including no layer.
                    if (workLayer != null && workLayer.Type == SymeLor.GeoMarketing.Api.LayerType.Object)
                    {
                        _ChartPresentationDescription.DrawObjectOutlines = false;
                    }
                    else
                    {
                        _ChartPresentationDescription.DrawObjectOutlines = true;
                    }
                }
            }

            if (columnKeysSelected)
            {
                if (_ChartPresentationDescription.ChartDescriptions.Length < dcount)
                {
                    // The second slot gets a deep copy of the first description, so the two
                    // charts share no arrays. The copy loop below then writes each old chart's
                    // style onto its own slot.
                    _ChartPresentationDescription.ChartDescriptions = new ChartDescription[] { _ChartPresentationDescription.ChartDescriptions[0], _ChartPresentationDescription.ChartDescriptions[0].DeepClone() };
                }
                for (int i = 0; i < _ChartPresentationDescription.ChartDescriptions.Length; i++)
                {
                    // Copies the style fields index by index. For example, if there were two old
                    // charts and the map layer stores one, the array is first expanded to [d0,
                    // clone of d0], and then slot 1 receives the old second chart's style.
                    _ChartPresentationDescription.ChartDescriptions[i].Alignment = temp.ChartDescriptions[i].Alignment;
                    _ChartPresentationDescription.ChartDescriptions[i].CompareType = temp.ChartDescriptions[i].CompareType;
                    _ChartPresentationDescription.ChartDescriptions[i].DrawBase = temp.ChartDescriptions[i].DrawBase;
                    _ChartPresentationDescription.ChartDescriptions[i].DrawYAxis = temp.ChartDescriptions[i].DrawYAxis;
                    _ChartPresentationDescription.ChartDescriptions[i].ExplosionFactor = temp.ChartDescriptions[i].ExplosionFactor;
                    _ChartPresentationDescription.ChartDescriptions[i].FaceDirection = temp.ChartDescriptions[i].FaceDirection;
                    _ChartPresentationDescription.ChartDescriptions[i].LabelAngle = temp.ChartDescriptions[i].LabelAngle;
                    _ChartPresentationDescription.ChartDescriptions[i].LabelFont = temp.ChartDescriptions[i].LabelFont;
                    _ChartPresentationDescription.ChartDescriptions[i].LabelPosition = temp.ChartDescriptions[i].LabelPosition;
                    _ChartPresentationDescription.ChartDescriptions[i].LabelType = temp.ChartDescriptions[i].LabelType;
                    _ChartPresentationDescription.ChartDescriptions[i].MaximumChartSize = temp.ChartDescriptions[i].MaximumChartSize;
                    _ChartPresentationDescription.ChartDescriptions[i].SingleObjects = temp.ChartDescriptions[i].SingleObjects;
                    _ChartPresentationDescription.ChartDescriptions[i].Type = temp.ChartDescriptions[i].Type;
                    _ChartPresentationDescription.ChartDescriptions[i].UnitsPerCube = temp.ChartDescriptions[i].UnitsPerCube;
                    _ChartPresentationDescription.ChartDescriptions[i].XAxisLabelType = temp.ChartDescriptions[i].XAxisLabelType;
                }
                // Column-related fields are restored only when the chart control reports the same
                // layer as the current selection. This is evaluated before the Init calls below,
                // so columns chosen for another layer are not carried over.
                if (Layer == cCPrimary.Layer)
                {
                    _ChartPresentationDescription.ChartDescriptions[0].Brushes = temp.ChartDescriptions[0].Brushes;
                    _ChartPresentationDescription.ChartDescriptions[0].ColumnKeys = temp.ChartDescriptions[0].ColumnKeys;
                    _ChartPresentationDescription.ChartDescriptions[0].LegendColumnCaptions = temp.ChartDescriptions[0].LegendColumnCaptions;
                    _ChartPresentationDescription.ChartDescriptions[0].ObjectNameColumnKey = temp.ChartDescriptions[0].ObjectNameColumnKey;
                    _ChartPresentationDescription.ChartDescriptions[0].Symbols = temp.ChartDescriptions[0].Symbols;
                }
                if (_ChartPresentationDescription.ChartDescriptions.Length > 1 && Layer == cCSecondary.Layer)
                {
                    _ChartPresentationDescription.ChartDescriptions[1].Brushes = temp.ChartDescriptions[1].Brushes;
                    _ChartPresentationDescription.ChartDescriptions[1].ColumnKeys = temp.ChartDescriptions[1].ColumnKeys;
                    _ChartPresentationDescription.ChartDescriptions[1].LegendColumnCaptions = temp.ChartDescriptions[1].LegendColumnCaptions;
                    _ChartPresentationDescription.ChartDescriptions[1].ObjectNameColumnKey = temp.ChartDescriptions[1].ObjectNameColumnKey;
                    _ChartPresentationDescription.ChartDescriptions[1].Symbols = temp.ChartDescriptions[1].Symbols;
                }
            }

            // Must run before the chart controls are bound, so they never read keys that the layer
            // no longer has.
            checkForLostColumns();

            // The index argument binds each control to its slot in ChartDescriptions.
            cCPrimary.Init(MapLayer, Layer, this, 0, true);
            cCSecondary.Init(MapLayer, Layer, this, 1, true);

            if (_ChartPresentationDescription.ChartDescriptions.Length > 1)
            {
                // If the box is already checked, setting Checked to true raises no event. The
                // handler is therefore called directly to enable the Secondary tab, set DualMode,
                // rebind cCSecondary and report the change.
                ckbTwoDiagrams.Checked = true;
                ckbTwoDiagrams_CheckedChanged(ckbTwoDiagrams, new EventArgs());
            }
            else if (_ChartPresentationDescription.ChartDescriptions.Length == 1)
            {
                // Turning the box off from checked raises the handler, which moves slot 1 into
                // _SecondChartDescription.
                ckbTwoDiagrams.Checked = false;
            }
            if (!_chartControlListenersActivated)
            {
                cCPrimary.ActivateListeners();
                cCSecondary.ActivateListeners();
                _chartControlListenersActivated = true;
            }
        }

        /// <summary>
        /// Restores an existing chart frame from the caller's descriptions, source, modes and
        /// filters. _Initializing stays set throughout, so the selection changes below do not run
        /// initPresentation, and the given descriptions are used as they are, apart from lost
        /// columns.
        /// </summary>
        internal bool init(Page page, RECTANGLE layoutChartSize, ChartDescription[] chartDescriptions, Layer layer, MapLayer mapLayer, ChartDataSourceMode[] chartDataSourceMode, string[] filters)
        {
            bool success = InitLayers(page, layoutChartSize);
            if (!success) { return false; }

            // Switched off so that the setup steps are not recorded as edits. The baseline is set
            // at the end.
            DirtyChecker.IsActive = false;

            _ChartPresentationDescription = ChartPresentationDescription.CreateDefault();
            // The caller's array is stored, not copied.
            _ChartPresentationDescription.ChartDescriptions = chartDescriptions;
            if (mapLayer != null)
            {
                // The map is selected before the map layer, because selecting a map refills
                // cbMapLayer with that map's layers and selects its first entry.
                if (cbMap.Items.Contains(mapLayer.Map)) { cbMap.SelectedItem = mapLayer.Map; }
                if (cbMapLayer.Items.Contains(mapLayer)) { cbMapLayer.SelectedItem = mapLayer; }
                rbMap.Checked = true;
            }
            else
            {
                rbLayer.Checked = true;
            }
            if (layer != null)
            {
                if (cbLayer.Items.Contains(layer)) { cbLayer.SelectedItem = layer; }
            }
            // Removes keys missing from the restored source before the chart controls read them.
            checkForLostColumns();

            cCPrimary.Init(MapLayer, Layer, this, 0, true);
            cCSecondary.Init(MapLayer, Layer, this, 1, true);
            
            if (_ChartPresentationDescription.ChartDescriptions.Length > 1)
            {
                ckbTwoDiagrams.Checked = true;
                ckbTwoDiagrams_CheckedChanged(ckbTwoDiagrams, new EventArgs());
            }
            else if (_ChartPresentationDescription.ChartDescriptions.Length == 1)
            {
                ckbTwoDiagrams.Checked = false;
            }

            // chartDataSourceMode must hold at least one entry. filters may be null, and then both
            // chart controls keep their current formulas.
            cCPrimary.DataSourceMode = chartDataSourceMode[0];
            if (chartDataSourceMode.Length > 1)
            {
                cCSecondary.DataSourceMode = chartDataSourceMode[1];
            }
            if (filters != null)
            {
                cCPrimary.Formula = filters[0];
                if (filters.Length > 1)
                {
                    cCSecondary.Formula = filters[1];
                }
            }

            if (!_chartControlListenersActivated)
            {
                cCPrimary.ActivateListeners();
                cCSecondary.ActivateListeners();
                _chartControlListenersActivated = true;
            }

            _Initializing = false;
            DisableUnusedControls();

            DirtyChecker.IsActive = true;
            // Records the fully restored state as the baseline against which later changes are
            // compared.
            DirtyChecker.SetInitialData(_layoutChartContentData);

            return true;
        }

        /// <summary>
        /// The snapshot is refreshed first, so DirtyChecker always receives the current state.
        /// </summary>
        private void contentDataChanged()
        {
            updateContentData();
            DirtyChecker.DataChanged(_layoutChartContentData);
        }

        /// <summary>
        /// DataSource keeps its previous value when the active mode's list has no selection.
        /// Descriptions refers to the live array.
        /// </summary>
        private void updateContentData()
        {
            if (rbLayer.Checked)
            {
                if (cbLayer.SelectedItem != null)
                {
                    _layoutChartContentData.DataSource = (Layer)cbLayer.SelectedItem;
                }
            }
            else if (rbMap.Checked)
            {
                if (cbMapLayer.SelectedItem != null)
                {
                    _layoutChartContentData.DataSource = (MapLayer)cbMapLayer.SelectedItem;
                }
            }
            _layoutChartContentData.Descriptions = _ChartPresentationDescription.ChartDescriptions;
            _layoutChartContentData.SourceModes = this.DataSourceModes;
            _layoutChartContentData.Filters = this.Formulas;
        }

        /// <summary>
        /// removes lost columns from chartframe data
        /// </summary>
        private void checkForLostColumns()
        {
            // Filters each chart's ColumnKeys down to the keys that still exist in WorkLayer and
            // keeps captions, brushes and symbols aligned by index. For example, keys [A, B, C]
            // with B deleted become [A, C], and the brushes become [b0, b2].
            ChartDescription desc;
            for (int i = 0; i < _ChartPresentationDescription.ChartDescriptions.Length; i++)
            {
                desc = _ChartPresentationDescription.ChartDescriptions[i];
                ArrayList newColumnKeys = new ArrayList();
                ArrayList newColumnCaptions = new ArrayList();
                ArrayList newBrushes = new ArrayList();
                ArrayList newSymbols = new ArrayList();
                for (int j = 0; j < desc.ColumnKeys.Length; j++)
                {
                    String key = desc.ColumnKeys[j];
                    if (this.WorkLayer.Columns.Exist(key))
                    {
                        newColumnKeys.Add(key);
                        // The caption array may be shorter than the key array, so the column's
                        // current name fills any missing caption.
                        if (desc.LegendColumnCaptions.Length > j)
                        {
                            newColumnCaptions.Add(desc.LegendColumnCaptions[j]);
                        }
                        else
                        {
                            newColumnCaptions.Add(this.WorkLayer.Columns[key].Name);
                        }
                        // Brushes and Symbols are read at index j, so each must be at least as
                        // long as ColumnKeys.
                        newBrushes.Add(desc.Brushes[j]);
                        newSymbols.Add(desc.Symbols[j]);
                    }
                }
                // The arrays are replaced only when a key was dropped. Otherwise the original
                // arrays stay, including a caption array shorter than the keys.
                if (newColumnKeys.Count < desc.ColumnKeys.Length)
                {
                    desc.ColumnKeys = (string[])newColumnKeys.ToArray(typeof(string));
                    desc.LegendColumnCaptions = (string[])newColumnCaptions.ToArray(typeof(string));
                    desc.Symbols = (RgSymbol[])newSymbols.ToArray(typeof(RgSymbol));
                    desc.Brushes = (RgBrush[])newBrushes.ToArray(typeof(RgBrush));
                    _ChartPresentationDescription.ChartDescriptions[i] = desc;
                }
            }
        }

        /// <summary>
        /// does some checks for incorrect values and forwards the focus if neccessary
        /// </summary>
        private bool descriptionOK()
        {
            // Checks charts in index order and stops at the first problem. It switches to that
            // chart's tab, focuses the relevant options, shows a warning and returns false, so
            // later charts are not checked in that call.
            for (int i = 0; i < _ChartPresentationDescription.ChartDescriptions.Length; i++)
            {
                ChartDescription desc = _ChartPresentationDescription.ChartDescriptions[i];
                // Only count chart types use UnitsPerCube, so only they reject zero.
                if (desc.Type == ChartType.Count2D ||
                    desc.Type == ChartType.Count25D ||
                    desc.Type == ChartType.Count3D ||
                    desc.Type == ChartType.MultiCount ||
                    desc.Type == ChartType.MultiCount25D)
                {
                    if (desc.UnitsPerCube == 0)
                    {
                        if (i == 0)
                        {
                            this.ultraTabControl1.Tabs["Primary"].Active = true;
                            this.ultraTabControl1.Tabs["Primary"].Selected = true;
                            cCPrimary.SetFocusToCountOptions();
                        }
                        else if (i == 1)
                        {
                            this.ultraTabControl1.Tabs["Secondary"].Active = true;
                            this.ultraTabControl1.Tabs["Secondary"].Selected = true;
                            cCSecondary.SetFocusToCountOptions();
                        }
                        MessageBox.Show(this, GuiManager.StringTable.Get("UnitsPerCubeIsZero"), GuiManager.StringTable.Get("ChartConstraintsErrorCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }
                // Every chart type needs at least one column.
                if (desc.ColumnKeys.Length == 0)
                {
                    if (i == 0)
                    {
                        this.ultraTabControl1.Tabs["Primary"].Active = true;
                        this.ultraTabControl1.Tabs["Primary"].Selected = true;
                        cCPrimary.SetFocusToColumnSelection();
                    }
                    else if (i == 1)
                    {
                        this.ultraTabControl1.Tabs["Secondary"].Active = true;
                        this.ultraTabControl1.Tabs["Secondary"].Selected = true;
                        cCSecondary.SetFocusToColumnSelection();
                    }
                    MessageBox.Show(this, GuiManager.StringTable.Get("ColumnCountZero"), GuiManager.StringTable.Get("ChartConstraintsErrorCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // A required count of 0 or less sets no fixed count here. Otherwise the selection
                // must match exactly. For example, a type requiring 2 with 3 columns selected
                // fails.
                if (ChartPresentation.GetRequiredColumnCountStatic(desc.Type, desc.SingleObjects) > 0 && ChartPresentation.GetRequiredColumnCountStatic(desc.Type, desc.SingleObjects) != desc.ColumnKeys.Length)
                {
                    if (i == 0)
                    {
                        this.ultraTabControl1.Tabs["Primary"].Active = true;
                        this.ultraTabControl1.Tabs["Primary"].Selected = true;
                        cCPrimary.SetFocusToColumnSelection();
                    }
                    else if (i == 1)
                    {
                        this.ultraTabControl1.Tabs["Secondary"].Active = true;
                        this.ultraTabControl1.Tabs["Secondary"].Selected = true;
                        cCSecondary.SetFocusToColumnSelection();
                    }
                    // A required count of 1 gets its own message. Any other count is inserted into
                    // the ColumnCountWrongN text, for example "2".
                    if (ChartPresentation.GetRequiredColumnCountStatic(desc.Type, desc.SingleObjects) == 1)
                    {
                        MessageBox.Show(this, GuiManager.StringTable.Get("ColumnCountWrong1"), GuiManager.StringTable.Get("ChartConstraintsErrorCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        MessageBox.Show(this, GuiManager.StringTable.Get("ColumnCountWrongN", new string[] { ChartPresentation.GetRequiredColumnCountStatic(desc.Type, desc.SingleObjects).ToString() }), GuiManager.StringTable.Get("ChartConstraintsErrorCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    return false;
                }
            }
            return true;
        }

        #endregion


        #region event handling

        /// <summary>
        /// Checking the box appends the remembered second chart to a single-chart array and turns
        /// on dual mode. Unchecking it stores slot 1 in _SecondChartDescription and truncates the
        /// array to one entry. Both cases end by reporting the new state. Exceptions go to
        /// GuiTools.HandleUnexpectedException instead of leaving the event handler.
        /// </summary>
        private void ckbTwoDiagrams_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (ckbTwoDiagrams.Checked)
                {
                    if (_ChartPresentationDescription.ChartDescriptions.Length == 1)
                    {
                        ChartDescription chartDescription = _ChartPresentationDescription.ChartDescriptions[0];
                        _ChartPresentationDescription.ChartDescriptions = new ChartDescription[2];
                        _ChartPresentationDescription.ChartDescriptions[0] = chartDescription;
                        _ChartPresentationDescription.ChartDescriptions[1] = this._SecondChartDescription;
                    }
                    ultraTabControl1.Tabs["Secondary"].Enabled = true;
                    cCPrimary.DualMode = true;
                    cCSecondary.DualMode = true;
                    // Rebinds cCSecondary, because slot 1 may have just been created.
                    cCSecondary.Init(MapLayer, Layer, this, 1, true);
                }
                else
                {
                    if (_ChartPresentationDescription.ChartDescriptions.Length == 2)
                    {
                        ChartDescription chartDescription = _ChartPresentationDescription.ChartDescriptions[0];
                        _SecondChartDescription = _ChartPresentationDescription.ChartDescriptions[1];
                        _ChartPresentationDescription.ChartDescriptions = new ChartDescription[1];
                        _ChartPresentationDescription.ChartDescriptions[0] = chartDescription;
                    }
                    cCPrimary.DualMode = false;
                    cCSecondary.DualMode = false;
                    this.ultraTabControl1.Tabs["Secondary"].Enabled = false;
                    // Moves to the Primary tab, because the Secondary tab has just been disabled.
                    ultraTabControl1.Tabs[0].Active = true;
                }
                this.contentDataChanged();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Refreshes both views after either chart changes, then reports the updated description.
        /// </summary>
        private void cCPrimary_ChartDescriptionChanged(object sender, EventArgs e)
        {
            try
            {
                cCPrimary.initView();
                cCSecondary.initView();
                this.contentDataChanged();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Keeps the DrawGeoObjects setting the same on both chart controls.
        /// </summary>
        private void cCPrimary_DrawGeoObjectsChanged(bool draw)
        {
            try
            {
                cCSecondary.DrawGeoObjects = draw;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Handled the same way as a change on the primary chart.
        /// </summary>
        private void cCSecondary_ChartDescriptionChanged(object sender, EventArgs e)
        {
            try
            {
                cCPrimary.initView();
                cCSecondary.initView();
                this.contentDataChanged();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Mirrors the secondary chart's DrawGeoObjects setting onto the primary chart.
        /// </summary>
        private void cCSecondary_DrawGeoObjectsChanged(bool draw)
        {
            try
            {
                cCPrimary.DrawGeoObjects = draw;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Passes the primary chart's ShowLegend value to the secondary chart's legend.
        /// </summary>
        private void cCPrimary_LegendChanged(object sender, EventArgs e)
        {
            try
            {
                cCSecondary.reInitLegend(cCPrimary.ShowLegend);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Passes the secondary chart's ShowLegend value back to the primary chart's legend.
        /// </summary>
        private void cCSecondary_LegendChanged(object sender, EventArgs e)
        {
            try
            {
                cCPrimary.reInitLegend(cCSecondary.ShowLegend);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }


        /// <summary>
        /// Handles a switch in either direction, since rbLayer's CheckedChanged fires both when it
        /// is checked and when rbMap takes over. The combos are enabled first, then the
        /// presentation is rebuilt for the new source and reported.
        /// </summary>
        private void rb_CheckedChanged(object sender, EventArgs e)
        {
            if (_Initializing) { return; }

            DisableUnusedControls();
            initPresentation();
            contentDataChanged();
        }

        /// <summary>
        /// Only the combo boxes of the active mode stay usable. Any state other than layer mode
        /// counts as map mode.
        /// </summary>
        private void DisableUnusedControls()
        {
            if (rbLayer.Checked)
            {
                cbLayer.Enabled = true;
                cbMap.Enabled = false;
                cbMapLayer.Enabled = false;
            }
            else 
            {
                cbLayer.Enabled = false;
                cbMap.Enabled = true;
                cbMapLayer.Enabled = true;
            }
        }

        /// <summary>
        /// Refills the map-layer list whenever the map changes, including during InitLayers and
        /// init, because it has no _Initializing guard.
        /// </summary>
        private void cbMap_SelectedIndexChanged(object sender, EventArgs e)
        {
            Map map = (Map)cbMap.SelectedItem;
            cbMapLayer.Items.Clear();
            // Layers of unknown type are never offered as a data source, in line with the filtering in
            // InitLayers.
            foreach (MapLayer mapLayer in map.MapLayers)
            {
                if (mapLayer.Layer.Type != SymeLor.GeoMarketing.Api.LayerType.Unknown)
                {
                    cbMapLayer.Items.Add(mapLayer);
                }
            }
            // Selecting the first entry raises cbMapLayer_SelectedIndexChanged. If no layer
            // qualifies, the list stays empty and MapLayer returns null.
            if (cbMapLayer.Items.Count > 0)
            {
                cbMapLayer.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// After initialisation, choosing another layer rebuilds the presentation for it and
        /// reports the change.
        /// </summary>
        private void cbLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_Initializing) { return; }

            initPresentation();
            contentDataChanged();
        }

        /// <summary>
        /// Same as for cbLayer: after initialisation, a new map layer rebuilds and reports the
        /// presentation.
        /// </summary>
        private void cbMapLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_Initializing) { return; }

            initPresentation();
            contentDataChanged();
        }
    
        #endregion event handling

        #region Component Designer generated code

        /// <summary>
        /// Designer layout. The tab keys "Primary" and "Secondary" are the names that the tab
        /// lookups above depend on, and AddRange puts them at indexes 0 and 1. rbLayer and
        /// ckbTwoDiagrams start checked before any handler is attached.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LayoutChartContentControl));
            UltraTab ultraTab1 = new UltraTab(true);
            UltraTab ultraTab2 = new UltraTab();
            this.ultraTabPageControl1 = new UltraTabPageControl();
            this.cCPrimary = new ChartControl();
            this.ultraTabPageControl2 = new UltraTabPageControl();
            this.cCSecondary = new ChartControl();
            this.cbMapLayer = new RefreshingComboBox();
            this.cbMap = new ComboBox();
            this.cbLayer = new RefreshingComboBox();
            this.rbMap = new RadioButton();
            this.rbLayer = new RadioButton();
            this.label1 = new Label();
            this.ultraTabControl1 = new UltraTabControl();
            this.ultraTabSharedControlsPage1 = new UltraTabSharedControlsPage();
            this.ckbTwoDiagrams = new CheckBox();
            this.ultraTabPageControl1.SuspendLayout();
            this.ultraTabPageControl2.SuspendLayout();
            ((ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraTabPageControl1
            // 
            this.ultraTabPageControl1.Controls.Add(this.cCPrimary);
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // cCPrimary
            // 
            resources.ApplyResources(this.cCPrimary, "cCPrimary");
            this.cCPrimary.DataSourceMode = ChartDataSourceMode.All;
            this.cCPrimary.DrawGeoObjects = false;
            this.cCPrimary.DualMode = false;
            this.cCPrimary.ForeColor = SystemColors.ControlText;
            this.cCPrimary.Name = "cCPrimary";
            // 
            // ultraTabPageControl2
            // 
            this.ultraTabPageControl2.Controls.Add(this.cCSecondary);
            resources.ApplyResources(this.ultraTabPageControl2, "ultraTabPageControl2");
            this.ultraTabPageControl2.Name = "ultraTabPageControl2";
            // 
            // cCSecondary
            // 
            resources.ApplyResources(this.cCSecondary, "cCSecondary");
            this.cCSecondary.DataSourceMode = ChartDataSourceMode.All;
            this.cCSecondary.DrawGeoObjects = false;
            this.cCSecondary.DualMode = false;
            this.cCSecondary.Name = "cCSecondary";
            // 
            // cbMapLayer
            // 
            resources.ApplyResources(this.cbMapLayer, "cbMapLayer");
            this.cbMapLayer.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbMapLayer.FormattingEnabled = true;
            this.cbMapLayer.Name = "cbMapLayer";
            this.cbMapLayer.Sorted = true;
            // 
            // cbMap
            // 
            resources.ApplyResources(this.cbMap, "cbMap");
            this.cbMap.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbMap.FormattingEnabled = true;
            this.cbMap.Name = "cbMap";
            // 
            // cbLayer
            // 
            resources.ApplyResources(this.cbLayer, "cbLayer");
            this.cbLayer.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbLayer.FormattingEnabled = true;
            this.cbLayer.Name = "cbLayer";
            this.cbLayer.Sorted = true;
            // 
            // rbMap
            // 
            resources.ApplyResources(this.rbMap, "rbMap");
            this.rbMap.Name = "rbMap";
            this.rbMap.UseVisualStyleBackColor = true;
            // 
            // rbLayer
            // 
            this.rbLayer.Checked = true;
            resources.ApplyResources(this.rbLayer, "rbLayer");
            this.rbLayer.Name = "rbLayer";
            this.rbLayer.TabStop = true;
            this.rbLayer.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // ultraTabControl1
            // 
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
            this.ultraTabControl1.MaxVisibleTabRows = 1;
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            this.ultraTabControl1.Style = UltraTabControlStyle.VisualStudio2005;
            this.ultraTabControl1.TabOrientation = Infragistics.Win.UltraWinTabs.TabOrientation.BottomLeft;
            ultraTab1.Key = "Primary";
            ultraTab1.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(ultraTab1, "ultraTab1");
            ultraTab1.ForceApplyResources = "";
            ultraTab2.Key = "Secondary";
            ultraTab2.TabPage = this.ultraTabPageControl2;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            ultraTab2.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new UltraTab[] { ultraTab1, ultraTab2 });
            this.ultraTabControl1.UseFlatMode = DefaultableBoolean.True;
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // ckbTwoDiagrams
            // 
            resources.ApplyResources(this.ckbTwoDiagrams, "ckbTwoDiagrams");
            this.ckbTwoDiagrams.Checked = true;
            this.ckbTwoDiagrams.CheckState = CheckState.Checked;
            this.ckbTwoDiagrams.Name = "ckbTwoDiagrams";
            // 
            // LayoutChartContentControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.ckbTwoDiagrams);
            this.Controls.Add(this.ultraTabControl1);
            this.Controls.Add(this.cbMapLayer);
            this.Controls.Add(this.cbMap);
            this.Controls.Add(this.cbLayer);
            this.Controls.Add(this.rbMap);
            this.Controls.Add(this.rbLayer);
            this.Controls.Add(this.label1);
            this.MinimumSize = new Size(364, 350);
            this.Name = "LayoutChartContentControl";
            this.ultraTabPageControl1.ResumeLayout(false);
            this.ultraTabPageControl2.ResumeLayout(false);
            ((ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
