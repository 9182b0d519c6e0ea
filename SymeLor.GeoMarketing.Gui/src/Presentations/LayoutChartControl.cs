/*
 * Edits a chart element placed on a layout page, with one chart editor hosted in a tab control.
 * Init loads an existing element, while AddNew first picks a starting data layer, builds a default
 * description from it and adds a new chart to the page. _initialChartElement, set by Init, is the
 * element that AssignSettingsToLayoutElement writes back to inside a layout transaction and that
 * UpdateAfterProjectContentChanged reloads. Tab changes refresh the dirty state of the panel that
 * becomes visible, and GetActiveTab and SetActiveTab map tab keys to TabPath values, passing
 * format tabs to the attached format control.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Reporting;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

using Infragistics.Win;
using Infragistics.Win.UltraWinTabControl;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;


namespace SymeLor.GeoMarketing.Gui.Presentations
{
    internal partial class LayoutChartControl : PresentationBaseControl_v13
    {
        /// <summary>
        /// The element being edited; while it is null, AssignSettingsToLayoutElement does nothing
        /// and UpdateAfterProjectContentChanged reloads nothing.
        /// </summary>
        private ChartElement _initialChartElement = null;


        #region Ctor

        public LayoutChartControl()
        {
            InitializeComponent();

            // Without a GuiManager instance the rest of the setup is skipped, so the tab keeps its
            // resource text and the tab-change handler is never attached.
            if (GuiManager.Instance == null)
                return;
            // The caption is cleared so only the icon shows, centred by the next lines; the
            // tooltip carries the text instead.
            ultraTabControl1.Tabs["Chart"].Text = ""; 
            ultraTabControl1.Tabs["Chart"].ToolTipText = GuiStrings.TT_PresentationTab_LayoutChart;
            ultraTabControl1.Tabs["Chart"].Appearance.Image = GuiTools.GetMenuToolImage("InsertChart");
            ultraTabControl1.Tabs["Chart"].Appearance.ImageHAlign = HAlign.Center;
            ultraTabControl1.Tabs["Chart"].Appearance.ImageVAlign = VAlign.Middle;

            ultraTabControl1.SelectedTabChanged += new SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);

            base.HelpTopic = "diagramm_einstellen.htm";

            InitForMergedFormatTabs(ultraTabControl1, "Chart");
        }
        #endregion


        /// <summary>
        /// The element is stored before the editor is filled, so later saves and refreshes target
        /// it; the result is whatever the chart editor's Init reports.
        /// </summary>
        public bool Init(ChartElement chartElement)
        {
            _initialChartElement = chartElement;
            return chartControl1.Init(chartElement);
        }


        public ChartElement AddNew(Page page, RECTANGLE rectangle)
        {
            // make MapLayer/Layer (mit höchster Anzahl Datenspalten) finden, der als Initialer Übergabeparamter (für Konstruktor eines Charts) verwendet werden soll
            object initialLayerForNewChart = getInitialLayerForNewChart(page);
            // The helper returns null when no non-Wecom layer has any numeric column, and no chart
            // is created in that case.
            if (initialLayerForNewChart == null)
            {
                GuiMessages.ShowHint(GuiManager.StringTable.Get("NoDataLayersInProject"));
                return null;
            }

            ChartPresentationDescription15 newPresDesc = new ChartPresentationDescription15(true);
                newPresDesc.LabelFont = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().Chart1;

            // The helper returns a MapLayer from the page's first map or a Layer from the project;
            // both are unwrapped to a Layer for loading and default setup, while page.AddChart
            // still receives the original object.
            Layer initialLayerForNewChartAsLayer = null;
            if (initialLayerForNewChart is Layer)
            {
                initialLayerForNewChartAsLayer = (Layer)initialLayerForNewChart;
            }
            else if (initialLayerForNewChart is MapLayer)
            {
                initialLayerForNewChartAsLayer = ((MapLayer)initialLayerForNewChart).Layer;
            }

            // The layer's resource is opened before the defaults and the editor are built from it
            // and closed only after chartControl1.Init, so its data is available for both steps.
            GuiManager.RegioApplication.Project.LoadResource(initialLayerForNewChartAsLayer);
            newPresDesc.InitDefault(initialLayerForNewChartAsLayer);

            ChartElement chartElement = page.AddChart(rectangle, initialLayerForNewChart, newPresDesc);
            chartControl1.Init(chartElement);

            GuiManager.RegioApplication.Project.CloseResource(initialLayerForNewChartAsLayer);

            return chartElement; 
        }


        #region Interface-implementation: IPresentaionBaseControl 

        public ChartElement InitialChartElement
        {
            get { return _initialChartElement; }
        }


        /// <summary>
        /// Nothing is written when no element is stored or when the editor's validation fails.
        /// </summary>
        public override void AssignSettingsToLayoutElement()
        {
            if (_initialChartElement == null)
                return;

            if (!chartControl1.ValidateSettings())
                return;

            // ChangeSettings runs inside a layout transaction; on any exception the transaction is
            // rolled back and the exception rethrown, so the dirty-check baseline below is reset
            // only after a successful commit.
            _initialChartElement.Layout.StartTransaction("TA_Layout_ModifyChartElement");
            try
            {
                _initialChartElement.ChangeSettings(chartControl1.DocumentChartData.Description, chartControl1.DocumentChartData.DataSource);
                _initialChartElement.Layout.CommitTransaction();
            }
            catch
            {
                _initialChartElement.Layout.RollbackTransaction();
                throw;
            }

            // Resetting the baseline to the data just saved makes the panel read as unchanged
            // until the next edit.
            CommonControls.DirtyChecker.SetInitialData(chartControl1.DocumentChartData);
        }


        /// <summary>
        /// The checks run in order: the settings tab first, then the Chart tab, then the attached
        /// format control; Undefined is returned when none of them applies.
        /// </summary>
        public override TabPath GetActiveTab()
        {
            // "Other settings"
            if (_attachedSettingsControl != null && ultraTabControl1.SelectedTab != null && ultraTabControl1.SelectedTab.Key == TAB_KEY_SETTINGS)
                return TabPath.OtherSettings;

            // "Chart"
            if (ultraTabControl1.Tabs["Chart"].Active)
                return TabPath.LayoutChart;

            if (AttachedFormatControl != null)
                return AttachedFormatControl.GetActiveTab();

            return TabPath.Undefined;
        }


        /// <summary>
        /// Format paths go to the attached format control; OtherSettings is honoured only when a
        /// settings control is attached and its tab exists. Any other value, including
        /// OtherSettings without that tab, falls back to the Chart tab.
        /// </summary>
        public override void SetActiveTab(TabPath tabPath)
        {
            // Format tabs
            if (IsFormatTabPath(tabPath) && AttachedFormatControl != null)
            {
                AttachedFormatControl.SetActiveTab(tabPath);
            }
            // "Other settings"
            else if (tabPath == TabPath.OtherSettings && _attachedSettingsControl != null && ultraTabControl1.Tabs.Exists(TAB_KEY_SETTINGS))
            {
                ultraTabControl1.ActiveTab = ultraTabControl1.Tabs[TAB_KEY_SETTINGS];
                ultraTabControl1.Tabs[TAB_KEY_SETTINGS].Active = true;
                ultraTabControl1.Tabs[TAB_KEY_SETTINGS].Selected = true;
            }
            else // "Chart" (default)
            {
                ultraTabControl1.Tabs["Chart"].Active = true;
                ultraTabControl1.Tabs["Chart"].Selected = true;
            }
        }


        public override void AdjustFormatTabsVisibility()
        {
            if (_formatControlAttached)
                AdjustFormatTabsVisibility(AttachedFormatControl);
        }


        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            // Must match AdjustFormatTabsVisibility: Fill, Pen and Shadow shown; Font and
            // Symbol hidden.
            if (formatType == FormatType.Fill || formatType == FormatType.Pen || formatType == FormatType.Shadow)
                return true;

            return false;
        }


        public override bool HasAnyTextboxFocus()
        {
            return chartControl1.HasAnyTextboxFocus();
        }

        #endregion Interface-implementation: IPresentaionBaseControl


        #region Overriden from base class

        /// <summary>
        /// Fill, Pen and Shadow stay visible, while Font and Symbol are hidden.
        /// </summary>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            formatControl.SetTabVisible(FormatType.Fill, true);
            formatControl.SetTabVisible(FormatType.Pen, true);
            formatControl.SetTabVisible(FormatType.Font, false);
            formatControl.SetTabVisible(FormatType.Symbol, false);
            formatControl.SetTabVisible(FormatType.Shadow, true);
        }


        /// <summary>
        /// The stored element is reloaded only if it still exists and is not disposed; the result
        /// is true in every case.
        /// </summary>
        public override bool UpdateAfterProjectContentChanged()
        {   
            if (_initialChartElement != null && !_initialChartElement.IsDisposed)
                Init(_initialChartElement);
            return true;
        }


        /// <summary>
        /// The rename is passed to the chart editor, and the method returns true in every case.
        /// </summary>
        public override bool UpdateAfterLayerNameChanged(Layer layer)
        {
            chartControl1.UpdateAfterLayerNameChanged(layer);
            return true;
        }

        #endregion Overriden from base class

          
        #region Helper methods 

        /// <summary>
        /// Picks the layer with the most numeric columns, skipping buffer layers. Only the first map
        /// on the page is searched; the whole project is searched only if that yields nothing. The
        /// comparison is strict, so ties keep the earlier layer: counts 3, 7, 7 pick the first 7.
        /// Layers with zero numeric columns are never picked, so the result is null when all have
        /// zero.
        /// </summary>
        private object getInitialLayerForNewChart(Page page)
        {
            // A single maximum, starting at 0, is used by both passes. The project pass runs only
            // when the map pass found nothing, so it too starts from 0; a layer must have at least
            // one numeric column to be chosen.
            int initialLayerMaxNumericColumnCount = 0;

            // first prefer layers from relevant map
            if (page != null)
            {
                // page.Maps is copied into a list so the first map can be read by index.
                List<Map> maps = new List<Map>(page.Maps);
                if (maps.Count > 0)
                {
                    MapLayer maxNumericColumnMapLayer = null;
                    for (int iLayer = 0; iLayer < maps[0].MapLayers.Count; iLayer++)
                    {
                        if (maps[0].MapLayers[iLayer].Layer.Type != LayerType.Wecom)
                        {
                            int numericColumnCount = maps[0].MapLayers[iLayer].Layer.NumericColumnCount;
                            if (numericColumnCount > initialLayerMaxNumericColumnCount)
                            {
                                initialLayerMaxNumericColumnCount = numericColumnCount;
                                maxNumericColumnMapLayer = maps[0].MapLayers[iLayer];
                            }
                        }
                    }

                    // A hit on the page's map returns the MapLayer itself, not its Layer.
                    if (maxNumericColumnMapLayer != null)
                        return maxNumericColumnMapLayer;
                }
            }

            // then prefer all layers in the project (e.g. for high level pages)
            Layer maxNumericLayer = null;

            Project project = GuiComponentAccessor.Instance.RegioApplication.Project;
            for (int iLayer = 0; iLayer < project.Layers.Count; iLayer++)
            {
                if (project.Layers[iLayer].Type != LayerType.Wecom)
                {
                    // Each project layer is opened only to read NumericColumnCount and is closed
                    // straight after, so the search leaves no layer open.
                    project.LoadResource(project.Layers[iLayer]);

                    int numericColumnCount = project.Layers[iLayer].NumericColumnCount;
                    if (numericColumnCount > initialLayerMaxNumericColumnCount)
                    {
                        initialLayerMaxNumericColumnCount = numericColumnCount;
                        maxNumericLayer = project.Layers[iLayer];
                    }

                    project.CloseResource(project.Layers[iLayer]);
                }
            }

            return maxNumericLayer;
        }


        #endregion Helper methods


        #region Eventhandling

        /// <summary>
        /// The panel behind the newly selected tab refreshes its dirty state; any key other than
        /// Chart or the settings key is treated as a format tab.
        /// </summary>
        private void handle_ultraTabControl1_SelectedTabChanged(object sender, SelectedTabChangedEventArgs e)
        {
            if (e.Tab == null)
                return;
            
            // "Chart"
            if (e.Tab.Key == "Chart")
            {
                chartControl1.UpdateDirtyState();
            }
            // "Other settings"
            else if (e.Tab.Key == TAB_KEY_SETTINGS)
            {
                if (_attachedSettingsControl != null)
                    _attachedSettingsControl.UpdateDirtyState();
            }

            // Format-Tabs
            else
            {
                if (AttachedFormatControl != null)
                    AttachedFormatControl.UpdateDirtyState();
            }
        }

        #endregion Eventhandling
    }
}
