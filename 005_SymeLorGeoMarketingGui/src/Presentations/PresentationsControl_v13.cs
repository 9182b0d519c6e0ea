using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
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
        private readonly IndividualFormatControl_v13 _IndividualFormatControl;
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
                default:
                    tabControl.SelectedTab = tpFormat;
                    break;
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
        /// Adds an empty chart to the page; its data is set afterwards in the chart data tab.
        /// </summary>
        public ChartElement AddNewLayoutChart(Page page, RECTANGLE r)
        {
            return page.AddChart(r, new ChartDescription[0], new ChartDataSourceMode[0], new int[0][], new string[0], null, null);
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
                _IndividualFormatControl.Refresh();
        }

        /// <summary>
        /// Shows the settings of the current selection again, e.g. after the full screen view.
        /// </summary>
        public void UpdateSettings()
        {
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
