using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    /// <summary>
    /// The presentations pane of the main window. It holds the individual format of the
    /// selected map layers or layout elements, opens it at the tab a caller asks for and hands
    /// the toolbar state on to it.
    /// </summary>
    internal class PresentationsControl_v13 : UserControl
    {
        private static bool _HistogramVisible = true;
        private readonly TabControl tabControl;
        private readonly TabPage tpFormat;
        private readonly TabPage tpData;
        private readonly Panel pnlPresentation;
        private readonly Button btnApply;
        private readonly IndividualFormatControl_v13 _IndividualFormatControl;
        private PresentationBaseControl_v13 _PresentationControl;
        private MapLayer _MapLayer;
        private LayerPresentationType _PresentationType = LayerPresentationType.Undefined;
        private bool _EventHandlersEnabled = true;
        private bool _IsAssigningSettingsToLayoutElement;
        private TabPath _ActivePath = TabPath.Undefined;
        private TableElement _ActiveTableElement;

        public PresentationsControl_v13()
        {
            _IndividualFormatControl = new IndividualFormatControl_v13();
            _IndividualFormatControl.Dock = DockStyle.Fill;
            tpFormat = new TabPage(GuiManager.StringTable.Get("DefaultPresentationsControlCaption"));
            tpFormat.Controls.Add(_IndividualFormatControl);
            tabControl = new TabControl();
            tabControl.Dock = DockStyle.Fill;
            tabControl.TabPages.Add(tpFormat);
            // The data tab holds the presentation dialog of the selected map layer; it is only in
            // the tab control while a layer with such a dialog is shown.
            pnlPresentation = new Panel();
            pnlPresentation.Dock = DockStyle.Fill;
            // A dialog taller than the pane (a legend's or a table's settings) scrolls in it.
            pnlPresentation.AutoScroll = true;
            btnApply = new Button();
            btnApply.Text = GuiManager.StringTable.Get("ButtonText_Accept");
            btnApply.Dock = DockStyle.Bottom;
            btnApply.Click += handle_btnApply_Click;
            tpData = new TabPage();
            tpData.Controls.Add(pnlPresentation);
            tpData.Controls.Add(btnApply);
            Controls.Add(tabControl);
            Name = "PresentationsControl_v13";
        }

        /// <summary>
        /// Whether the presentation controls show their histograms; shared by all of them.
        /// </summary>
        public static bool HistogramVisible
        {
            get { return _HistogramVisible; }
            set { _HistogramVisible = value; }
        }

        public IndividualFormatControl_v13 IndividualFormatControl
        {
            get { return _IndividualFormatControl; }
        }

        /// <summary>
        /// The presentation dialog shown on the data tab, or null.
        /// </summary>
        public PresentationBaseControl_v13 PresentationControl
        {
            get { return _PresentationControl; }
        }

        /// <summary>
        /// True while settings of the pane are being written to a layout element, so that the
        /// selection does not write them back into the pane.
        /// </summary>
        public bool IsAssigningSettingsToLayoutElement
        {
            get { return _IsAssigningSettingsToLayoutElement; }
        }

        /// <summary>
        /// Switches the pane's event handling on or off and returns the former setting.
        /// </summary>
        public bool EnableEventHandlers(bool enable)
        {
            bool old = _EventHandlersEnabled;
            _EventHandlersEnabled = enable;
            _IndividualFormatControl.SetToolStateEnabled = enable;
            return old;
        }

        /// <summary>
        /// Opens the tab of the given path; the format paths open the matching format tab.
        /// </summary>
        public void SetActivePath(TabPath path)
        {
            _ActivePath = path;
            switch (path)
            {
                case TabPath.FormatFillSolid:
                case TabPath.FormatFillGradient:
                case TabPath.FormatFillPattern:
                case TabPath.FormatFillTexture:
                case TabPath.FormatFillDistribution:
                    ActivateFormat(FormatType.Fill);
                    break;
                case TabPath.FormatPen:
                    ActivateFormat(FormatType.Pen);
                    break;
                case TabPath.FormatSymbol:
                    ActivateFormat(FormatType.Symbol);
                    break;
                case TabPath.FormatShadow:
                    ActivateFormat(FormatType.Shadow);
                    break;
                case TabPath.FormatFontFont:
                case TabPath.FormatFontColumns:
                case TabPath.FormatFontSettings:
                    ActivateFormat(FormatType.Font);
                    break;
                case TabPath.Data:
                case TabPath.ChartPresentation:
                    showSelectedMapLayer();
                    tabControl.SelectedTab = tabControl.TabPages.Contains(tpData) ? tpData : tpFormat;
                    break;
                case TabPath.LayoutTableSettings:
                case TabPath.LayoutLegendSettings:
                case TabPath.LayoutMapScaleSettings:
                case TabPath.LayoutNorthArrowSettings:
                case TabPath.LayoutTocSettings:
                case TabPath.LayoutChart:
                case TabPath.ChartData:
                    showSelectedLayoutElement(path);
                    tabControl.SelectedTab = tabControl.TabPages.Contains(tpData) ? tpData : tpFormat;
                    break;
                default:
                    tabControl.SelectedTab = tpFormat;
                    break;
            }
        }

        /// <summary>
        /// Shows on the data tab the presentation dialog of the given type, initialized by the map
        /// layer; a type without a dialog of its own (the individual format) or a dialog that
        /// cannot be initialized leaves the data tab out. Returns whether a dialog is shown.
        /// </summary>
        public bool ShowPresentation(MapLayer mapLayer, LayerPresentationType presentationType)
        {
            removePresentationControl();
            PresentationBaseControl_v13 control = createPresentationControl(presentationType);
            if (control == null)
                return false;
            if (!control.Init(mapLayer, false))
            {
                control.Dispose();
                return false;
            }
            _MapLayer = mapLayer;
            _PresentationType = presentationType;
            showControl(control, GuiTools.GetPresentationString(presentationType));
            return true;
        }

        /// <summary>
        /// Writes the settings of the data tab: the presentation to its map layer, or the settings
        /// of a layout element to the element.
        /// </summary>
        public void ApplyPresentation()
        {
            if (_PresentationControl == null)
                return;
            if (_MapLayer == null)
            {
                _IsAssigningSettingsToLayoutElement = true;
                try
                {
                    _PresentationControl.AssignSettingsToLayoutElement();
                }
                finally
                {
                    _IsAssigningSettingsToLayoutElement = false;
                }
                return;
            }
            _PresentationControl.SetPresentationToMapLayer();
            _PresentationType = _MapLayer.Presentations.ActivePresentation.Type;
            // the controls take their snapshot before the presentation is activated: now applied
            ShowDirtyState(false);
        }

        private void showControl(PresentationBaseControl_v13 control, string caption)
        {
            control.Dock = DockStyle.Fill;
            pnlPresentation.AutoScrollMinSize = control.MinimumSize;
            pnlPresentation.Controls.Add(control);
            control.InitializationComplete();
            _PresentationControl = control;
            tpData.Text = caption;
            tabControl.TabPages.Insert(0, tpData);
            // Mono keeps the selected index on an insert before it, so the index names the new
            // page without showing it: the format page is selected first, then the data page.
            tabControl.SelectedTab = tpFormat;
            tabControl.SelectedTab = tpData;
        }

        /// <summary>
        /// Shows on the data tab the settings of the last selected layout element, when it is of
        /// the kind the path names.
        /// </summary>
        private void showSelectedLayoutElement(TabPath path)
        {
            removePresentationControl();
            LayoutControl layoutControl = GuiManager.Instance != null ? GuiManager.Instance.GetActiveLayoutControl() : null;
            LayoutElement element = layoutControl != null ? GuiTools.GetLastSelectedLayoutElement(layoutControl) : null;
            if (path == TabPath.LayoutTableSettings && element is TableElement)
            {
                _ActiveTableElement = (TableElement)element;
                LayoutTableControl control = new LayoutTableControl();
                control.Init(_ActiveTableElement);
                showControl(control, GuiManager.StringTable.Get("TT_PresentationTab_LayoutTable"));
            }
            else if (path == TabPath.LayoutLegendSettings && element is MapLegendElement)
            {
                LayoutLegendControl control = new LayoutLegendControl();
                control.Init((MapLegendElement)element);
                showControl(control, GuiManager.StringTable.Get("TT_PresentationTab_LayoutLegend"));
            }
            else if (path == TabPath.LayoutMapScaleSettings && element is MapScaleElement)
            {
                MapScaleControl control = new MapScaleControl();
                control.Init((MapScaleElement)element);
                showControl(control, GuiManager.StringTable.Get("TT_PresentationTab_LayoutMapScale"));
            }
            else if ((path == TabPath.LayoutChart || path == TabPath.ChartData) && element is ChartElement)
            {
                LayoutChartControl control = new LayoutChartControl();
                control.Init((ChartElement)element);
                showControl(control, GuiManager.StringTable.Get("TT_PresentationTab_LayoutChart"));
            }
            else if (path == TabPath.LayoutNorthArrowSettings && element is NorthArrowElement)
            {
                NorthArrowControl control = new NorthArrowControl();
                control.Init((NorthArrowElement)element);
                showControl(control, GuiManager.StringTable.Get("TT_PresentationTab_LayoutNorthArrow"));
            }
            else if (path == TabPath.LayoutTocSettings && element is TOCElement)
            {
                TocControl control = new TocControl();
                control.Init((TOCElement)element);
                // its settings are those of the format tabs it holds
                control.AttachFormatControl(new IndividualFormatControl_v13());
                showControl(control, GuiManager.StringTable.Get("TOCElement"));
            }
        }

        /// <summary>
        /// The presentation dialog of each presentation type; null for a type without one.
        /// </summary>
        private static PresentationBaseControl_v13 createPresentationControl(LayerPresentationType presentationType)
        {
            switch (presentationType)
            {
                case LayerPresentationType.Simple:
                    return new SimplePresentationControl_v13();
                case LayerPresentationType.Prism:
                    return new PrismPresentationControl_v13();
                case LayerPresentationType.Grid:
                    return new GridPresentationControl_v13();
                case LayerPresentationType.Portfolio:
                    return new PortfolioPresentationControl_v13();
                case LayerPresentationType.Characteristics:
                    return new CategoryPresentationControl_v13();
                case LayerPresentationType.Symbol:
                    return new SymbolPresentationControl_v13();
                case LayerPresentationType.SymbolPortfolio:
                    return new SymbolPortfolioPresentationControl_v13();
                case LayerPresentationType.DotDensity:
                    return new DotDensityPresentationControl_v13();
                case LayerPresentationType.Abc:
                    return new AbcPresentationControl_v13();
                case LayerPresentationType.AbcLimited:
                    return new RegAbcPresentationControl_v13();
                case LayerPresentationType.DistanceToNextLocation:
                    return new DistanceToNextLocationPresentationControl_v13();
                case LayerPresentationType.Radial:
                    return new RadialPresentationControl_v13();
                case LayerPresentationType.MatchedRadial:
                    return new RadialRegionalPresentationControl_v13();
                case LayerPresentationType.StarDistances:
                    return new StarDistancesPresentationControl_v13();
                case LayerPresentationType.StarCharacteristics:
                    return new StarCategoriesPresentationControl_v13();
                case LayerPresentationType.RubiniDistances:
                    return new RubiniDistancesPresentationControl_v13();
                case LayerPresentationType.RubiniCharacteristics:
                    return new RubiniCategoriesPresentationControl_v13();
                case LayerPresentationType.Pictogram:
                    return new PictogramPresentationControl_v13();
                case LayerPresentationType.Symbol3DPortfolio:
                    return new Symbol3DPortfolioPresentationControl_v13();
                case LayerPresentationType.Delaunay:
                    return new DelaunayPresentationControl_v13();
                case LayerPresentationType.Stream:
                    return new FlowPresentationControl_v13();
                case LayerPresentationType.Cluster:
                    return new ClusterPresentationControl();
                case LayerPresentationType.Charts:
                    return new ChartPresentationControl_v15();
                default:
                    return null;
            }
        }

        /// <summary>
        /// The selected map layer is the work layer of the active map; the data tab shows its
        /// presentation, unless it shows that one already.
        /// </summary>
        private void showSelectedMapLayer()
        {
            LayoutControl layoutControl = GuiManager.Instance != null ? GuiManager.Instance.GetActiveLayoutControl() : null;
            Map map = layoutControl != null ? layoutControl.ActiveMap : null;
            MapLayer workLayer = map != null ? map.WorkLayer : null;
            if (workLayer == null)
            {
                // the settings of a layout element stay until another path is opened
                if (_MapLayer != null)
                    removePresentationControl();
                return;
            }
            Presentation active = workLayer.Presentations.ActivePresentation;
            LayerPresentationType type = active != null ? active.Type : LayerPresentationType.Undefined;
            if (workLayer == _MapLayer && type == _PresentationType && _PresentationControl != null)
                return;
            ShowPresentation(workLayer, type);
        }

        private void removePresentationControl()
        {
            // Mono shows no page after the selected one is removed: the format page is selected first.
            tabControl.SelectedTab = tpFormat;
            if (tabControl.TabPages.Contains(tpData))
                tabControl.TabPages.Remove(tpData);
            if (_PresentationControl != null)
            {
                _PresentationControl.UnInitialize();
                pnlPresentation.Controls.Remove(_PresentationControl);
                _PresentationControl.Dispose();
            }
            _PresentationControl = null;
            _MapLayer = null;
            _PresentationType = LayerPresentationType.Undefined;
        }

        private void handle_btnApply_Click(object sender, EventArgs e)
        {
            try
            {
                ApplyPresentation();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Opens the format tab at the given format.
        /// </summary>
        public void ActivateFormat(FormatType formatType)
        {
            tabControl.SelectedTab = tpFormat;
            switch (formatType)
            {
                case FormatType.Fill:
                    _IndividualFormatControl.ActivateFill();
                    break;
                case FormatType.Pen:
                    _IndividualFormatControl.ActivatePen();
                    break;
                case FormatType.Symbol:
                    _IndividualFormatControl.ActivateSymbol();
                    break;
                case FormatType.Font:
                    _IndividualFormatControl.ActivateFont();
                    break;
                case FormatType.Shadow:
                    _IndividualFormatControl.ActivateShadow();
                    break;
                default:
                    _IndividualFormatControl.ActivateDefaultTab();
                    break;
            }
        }

        /// <summary>
        /// Opens the fill tab at the distribution of brushes.
        /// </summary>
        public void ActivateBrushDistribution()
        {
            SetActivePath(TabPath.FormatFillDistribution);
        }

        public void ActivateDefaultTab()
        {
            tabControl.SelectedTab = tpFormat;
            _IndividualFormatControl.ActivateDefaultTab();
        }

        /// <summary>
        /// Hands the toolbar state (MenuToolState flags) on to the format tabs.
        /// </summary>
        public void SetState(int toolbarState, bool activeMapLayerIsTransparent)
        {
            if (_EventHandlersEnabled)
                _IndividualFormatControl.SetState((MenuToolState)toolbarState, activeMapLayerIsTransparent);
        }

        /// <summary>
        /// The table element the pane shows the settings of, or null.
        /// </summary>
        public TableElement GetActiveTableElement()
        {
            return _ActivePath == TabPath.LayoutTableSettings ? _ActiveTableElement : null;
        }

        /// <summary>
        /// Adds an empty table of two columns and two rows to the page.
        /// </summary>
        public TableElement AddNewLayoutTable(Page page, RECTANGLE r)
        {
            string[,] content = new string[2, 2] { { "", "" }, { "", "" } };
            float width = (r.Right - r.Left) / 2f;
            _ActiveTableElement = page.AddTable(content, r, new float[] { width, width }, new string[0], false, false);
            return _ActiveTableElement;
        }

        /// <summary>
        /// Adds a chart of the layer with the most numeric columns to the page; its data is set
        /// afterwards in the chart data tab. Null when the project has no such layer.
        /// </summary>
        public ChartElement AddNewLayoutChart(Page page, RECTANGLE r)
        {
            using (LayoutChartControl control = new LayoutChartControl())
                return control.AddNew(page, r);
        }

        /// <summary>
        /// Takes over the text settings of the table of contents into the font tab.
        /// </summary>
        public void UpdateTocFontSettings()
        {
            ActivateFormat(FormatType.Font);
        }

        /// <summary>
        /// Called when the pane is shown or hidden: a shown pane shows the current selection.
        /// </summary>
        public void VisibilityChanged()
        {
            if (Visible)
            {
                showSelectedMapLayer();
                _IndividualFormatControl.Refresh();
            }
        }

        /// <summary>
        /// Shows the settings of the current selection again, e.g. after the full screen view.
        /// </summary>
        public void UpdateSettings()
        {
            showSelectedMapLayer();
            _IndividualFormatControl.Refresh();
        }

        /// <summary>
        /// Marks the format tab while its settings differ from those applied.
        /// </summary>
        public void ShowDirtyState(bool dirty)
        {
            string caption = GuiManager.StringTable.Get("DefaultPresentationsControlCaption");
            tpFormat.Text = dirty ? caption + " *" : caption;
        }

        /// <summary>
        /// Opens the pane at the settings of the map, the work layer or the selected object;
        /// here these are the format settings of the selection.
        /// </summary>
        public void SetActiveSettingsPath(OtherSettingsTabPath path)
        {
            tabControl.SelectedTab = tpFormat;
        }

        public void WorkspaceLoaded()
        {
            ActivateDefaultTab();
        }

        public void BeforeSaveWorkspace()
        {
        }
    }
}
