/*
 * Hosts a data browser user control that shows layer objects in a spread sheet and reports key
 * sets back through events. The constructor builds the control only when the "Data" feature is
 * supported: it then creates the designer controls, captions and hides toolbar tools, and
 * subscribes to application events. FireFitInKeys, FireShowKeys and FireSelectKeys read the first
 * sheet of fpObjects and pass either its selected keys or a whole key set for the target layer.
 * FireTargetObjectsChanged gathers the compare, info and target layers with their keys into
 * parallel arrays, and all four read the same shared layer and key fields.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using O2S.Components.PDFView4NET;
using Infragistics.Win;
using Infragistics.Win.UltraWinChart;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinTabControl;
using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.DataApi
{
    /// <summary>
    /// DataBrowser
    /// </summary>
    internal partial class FilteredDataBrowser : UserControl
    {

        #region API Event

        /// <summary>
        /// Carries one layer together with the object keys chosen on it.
        /// </summary>
        public delegate void SelectionEventHandler(Layer layer, int[] objectKeys);

        /// <summary>
        /// Raised by FireFitInKeys with the target layer and the keys to fit.
        /// </summary>
        public event SelectionEventHandler FitInKeys;

        public event SelectionEventHandler ShowKeys;

        public event SelectionEventHandler SelectKeys;

        /// <summary>
        /// The two arrays are parallel: as FireTargetObjectsChanged builds them, objectKeys[i]
        /// holds the keys for layers[i].
        /// </summary>
        public delegate void MultiSelectionEventHandler(Layer[] layers, int[][] objectKeys);

        public event MultiSelectionEventHandler TargetObjectsChanged;

        private void FireFitInKeys()
        {
            // With no subscriber nothing is read. If the first sheet is not a SelectionSheetView,
            // the call also does nothing.
            if (this.FitInKeys != null)
            {
                if (this.fpObjects.Sheets[0] is SelectionSheetView)
                {
                    SelectionSheetView sheet = (SelectionSheetView)this.fpObjects.Sheets[0];
                    int[] objectKeys = sheet.SelectedObjectKeys;
                    // Selected rows take precedence. With none selected, all target keys are
                    // passed instead; for the info layer, whose target keys are not worked out,
                    // the keys the sheet lists.
                    if (objectKeys.Length > 0)
                    {
                        this.FitInKeys(_TargetLayer, objectKeys);
                    }
                    else
                    {
                        this.FitInKeys(_TargetLayer, _TargetLayer != _InfoLayer ? _TargetObjectKeys : sheet.ObjectKeys);
                    }
                }
            }
        }

        /// <summary>
        /// Picks its keys the same way as FireFitInKeys, but raises ShowKeys.
        /// </summary>
        private void FireShowKeys()
        {
            if (this.ShowKeys != null)
            {
                if (this.fpObjects.Sheets[0] is SelectionSheetView)
                {
                    SelectionSheetView sheet = (SelectionSheetView)this.fpObjects.Sheets[0];
                    int[] objectKeys = sheet.SelectedObjectKeys;
                    // Example: the target is the info layer, no rows are selected and the sheet
                    // lists keys {3, 7}, so ShowKeys receives (_InfoLayer, {3, 7}).
                    if (objectKeys.Length > 0)
                    {
                        this.ShowKeys(_TargetLayer, objectKeys);
                    }
                    else
                    {
                        this.ShowKeys(_TargetLayer, _TargetLayer != _InfoLayer ? _TargetObjectKeys : sheet.ObjectKeys);
                    }
                }
            }
        }

        /// <summary>
        /// Picks its keys the same way as FireFitInKeys, but raises SelectKeys.
        /// </summary>
        private void FireSelectKeys()
        {
            if (this.SelectKeys != null)
            {
                if (this.fpObjects.Sheets[0] is SelectionSheetView)
                {
                    SelectionSheetView sheet = (SelectionSheetView)this.fpObjects.Sheets[0];
                    int[] objectKeys = sheet.SelectedObjectKeys;
                    if (objectKeys.Length > 0)
                    {
                        this.SelectKeys(_TargetLayer, objectKeys);
                    }
                    else
                    {
                        this.SelectKeys(_TargetLayer, _TargetLayer != _InfoLayer ? _TargetObjectKeys : sheet.ObjectKeys);
                    }
                }
            }
        }

        private void FireTargetObjectsChanged()
        {
            // The two lists are filled in step so that an index in one matches the same index in
            // the other.
            List<Layer> layers = new List<Layer>();
            List<int[]> objectKeys = new List<int[]>();
            // The compare pair is added only when both the layer and its keys are set, and it
            // always comes first.
            if (_CompareLayer != null && _CompareObjectKeys != null)
            {
                layers.Add(_CompareLayer);
                objectKeys.Add(_CompareObjectKeys);
            }
            layers.Add(_InfoLayer);
            // Reads _ReportConfiguration without a null check, so it must be assigned before this
            // runs. When the filter is active, the info layer gets its filtered keys instead of
            // all of its keys.
            if (_ReportConfiguration.InfoFilterActive)
            {
                objectKeys.Add(_FilteredInfoObjectKeys);
            }
            else
            {
                objectKeys.Add(_InfoObjectKeys);
            }
            // Keeps the info layer from being listed twice. Example: with a compare layer set and
            // the target equal to the info layer, the event gets two layers; with a separate
            // target it gets three.
            if (_TargetLayer != _InfoLayer)
            {
                layers.Add(_TargetLayer);
                objectKeys.Add(_TargetObjectKeys);
            }
            // The lists are built even when there is no subscriber; only the raise is skipped.
            if (this.TargetObjectsChanged != null)
            {
                this.TargetObjectsChanged(layers.ToArray(), objectKeys.ToArray());
            }
        }

        #endregion

        #region DataApi

        private bool _HaltOnLayerChanged = false;

        private Layer _InfoLayer = null;

        private Layer _TargetLayer = null;

        /// <summary>
        /// These key arrays start empty rather than null, so before any assignment the Fire methods
        /// pass an empty array.
        /// </summary>
        private int[] _InfoObjectKeys = new int[0];

        private int[] _FilteredInfoObjectKeys = new int[0];

        private int[] _TargetObjectKeys = new int[0];

        private Relation _InfoToTargetRelation = null;

        #region Layout

        private Layout _DisplayLayout = null;

        #endregion

        #region Reporting

        private DataReportManager _ReportManager = null;

        #endregion

        #region Navigation

        private List<StateButtonTool> _StateButtonTools = new List<StateButtonTool>();

        private bool _SelectionChanging = false;

        #endregion

        #region Compare

        /// <summary>
        /// Unlike the other key fields, the compare layer and its keys start as null; while either
        /// is null, FireTargetObjectsChanged leaves the compare pair out.
        /// </summary>
        private Layer _CompareLayer = null;

        private int[] _CompareObjectKeys = null;

        private ColumnGroupProperties[] _CompareGroups = null;

        #endregion

        #region PdfTools

        /// <summary>
        /// Starts at 100, the same value as both the "100%" and the original-size items in the
        /// PageZoom list.
        /// </summary>
        private int _LastPageZoom = 100;

        #endregion

        #region ReportConfiguration

        ReportConfiguration _ReportConfiguration = null;
        ReportConfiguration _OldReportConfiguration = null;

        ReportTargetConfiguration _ReportTargetConfiguration = null;

        #endregion

        #region Controls

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolTip toolTip1;
        private FarPoint.Win.Spread.FpSpread fpStatistics;
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
        private Infragistics.Win.UltraWinChart.UltraChart ultraChart1;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ultraToolbarsManager1;
        private System.Windows.Forms.Panel FilteredDataBrowser_Fill_Panel;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _FilteredDataBrowser_Toolbars_Dock_Area_Left;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _FilteredDataBrowser_Toolbars_Dock_Area_Right;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _FilteredDataBrowser_Toolbars_Dock_Area_Top;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _FilteredDataBrowser_Toolbars_Dock_Area_Bottom;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
        private O2S.Components.PDFView4NET.PDFPageView pdfPageView1;
        private O2S.Components.PDFView4NET.PDFDocument pdfDocument1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.PrintDialog printDialog1;
        private SymeLor.GeoMarketing.RegioControls.LayoutControl layoutControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl4;
        private FarPoint.Win.Spread.FpSpread fpObjects;
        private FarPoint.Win.Spread.SheetView fpObjects_Sheet1;
        private FarPoint.Win.Spread.SheetView fpStatistics_Sheet1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog2;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.OpenFileDialog loadReportSettings;
        private System.Windows.Forms.SaveFileDialog saveReportSettings;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;

        #endregion

        /// <summary>
        /// Throws NotSupportedException before InitializeComponent, so an unsupported installation
        /// never creates any child controls.
        /// </summary>
        public FilteredDataBrowser()
        {
            if (!FeatureManager.SupportsFeature("Data"))
            {
                throw new NotSupportedException("Data browser not supported");
            }
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Must follow InitializeComponent, because it reads toolbar tools and fpObjects that
            // the designer code creates.
            InitializeControl();
            ConfigureTools();
            this.ultraChart1.TitleTop.FontSizeBestFit = true;
            // These handlers are attached to the shared application instance, so that instance
            // keeps a reference to this control for as long as they stay attached.
            GuiComponentAccessor.Instance.RegioApplication.ZoomRectChanged += new ZoomRectChangedHandler(RegioApplication_ZoomRectChanged);
            GuiComponentAccessor.Instance.RegioApplication.SettingChanged += new SettingChangedHandler(RegioApplication_SettingChanged);
            GuiComponentAccessor.Instance.RegioApplication.MapContentChanged += new MapContentChangedHandler(RegioApplication_MapContentChanged);
            GuiComponentAccessor.Instance.RegioApplication.MapLayerStateChanged += new MapLayerStateChangedHandler(RegioApplication_MapLayerStateChanged);
            GuiComponentAccessor.Instance.RegioApplication.LayerContentChanged += new LayerContentChangedHandler(RegioApplication_LayerContentChanged);
        }

        #endregion

        /// <summary>
        /// Public, so it can run again after construction. The list is cleared and the handler is
        /// detached first, so a repeat call does not duplicate items or handlers.
        /// </summary>
        public void InitializeControl()
        {
            //Tools
            ultraToolbarsManager1.Tools["First"].SharedProps.Caption = DataManager.StringTable.Get("ib_PdfTool_First");
            ultraToolbarsManager1.Tools["Previous"].SharedProps.Caption = DataManager.StringTable.Get("ib_PdfTool_Previous");
            ultraToolbarsManager1.Tools["Next"].SharedProps.Caption = DataManager.StringTable.Get("ib_PdfTool_Next");
            ultraToolbarsManager1.Tools["Last"].SharedProps.Caption = DataManager.StringTable.Get("ib_PdfTool_Last");
            ultraToolbarsManager1.Tools["ZoomIn"].SharedProps.Caption = DataManager.StringTable.Get("ib_PdfTool_ZoomIn");
            ultraToolbarsManager1.Tools["ZoomOut"].SharedProps.Caption = DataManager.StringTable.Get("ib_PdfTool_ZoomOut");
            ultraToolbarsManager1.Tools["Save"].SharedProps.Caption = DataManager.StringTable.Get("ib_PdfTool_Save");
            ultraToolbarsManager1.Tools["Print"].SharedProps.Caption = DataManager.StringTable.Get("ib_PdfTool_Print");
            ultraToolbarsManager1.Tools["PageNumber"].SharedProps.Caption = DataManager.StringTable.Get("ib_PdfTool_PageNumber");
            ultraToolbarsManager1.Tools["PageZoom"].SharedProps.Caption = DataManager.StringTable.Get("ib_PdfTool_PageZoom");
            // The cast throws InvalidCastException if the PageZoom tool is not a ComboBoxTool.
            ComboBoxTool cbt = (ComboBoxTool)ultraToolbarsManager1.Tools["PageZoom"];
            // Clearing first means a second call replaces the zoom items instead of adding a
            // second copy.
            cbt.ValueList.ValueListItems.Clear();
            // Positive item values are zoom percentages, from 10 up to 600.
            cbt.ValueList.ValueListItems.Add(10, "10%");
            cbt.ValueList.ValueListItems.Add(25, "25%");
            cbt.ValueList.ValueListItems.Add(50, "50%");
            cbt.ValueList.ValueListItems.Add(75, "75%");
            cbt.ValueList.ValueListItems.Add(100, "100%");
            cbt.ValueList.ValueListItems.Add(200, "200%");
            cbt.ValueList.ValueListItems.Add(400, "400%");
            cbt.ValueList.ValueListItems.Add(600, "600%");
            // This item shares the value 100 with "100%", so picking either one yields the same
            // value.
            cbt.ValueList.ValueListItems.Add(100, DataManager.StringTable.Get("ib_PdfTool_OriginalSize"));
            // The negative values, which cannot be percentages, mark the items captioned by the
            // window size, window width and window height strings.
            cbt.ValueList.ValueListItems.Add(-1, DataManager.StringTable.Get("ib_PdfTool_WindowSize"));
            cbt.ValueList.ValueListItems.Add(-2, DataManager.StringTable.Get("ib_PdfTool_WindowWidth"));
            cbt.ValueList.ValueListItems.Add(-3, DataManager.StringTable.Get("ib_PdfTool_WindowHeight"));
            //Tools no visible
            this.ultraToolbarsManager1.Tools["First"].SharedProps.Visible=false;
            this.ultraToolbarsManager1.Tools["Previous"].SharedProps.Visible = false;
            this.ultraToolbarsManager1.Tools["Next"].SharedProps.Visible = false;
            this.ultraToolbarsManager1.Tools["Last"].SharedProps.Visible = false;
            this.ultraToolbarsManager1.Tools["ZoomIn"].SharedProps.Visible = false;
            this.ultraToolbarsManager1.Tools["ZoomOut"].SharedProps.Visible = false;
            this.ultraToolbarsManager1.Tools["PageNumber"].SharedProps.Visible = false;
            this.ultraToolbarsManager1.Tools["PageZoom"].SharedProps.Visible = false;
            this.ultraToolbarsManager1.Tools["PagesCount"].SharedProps.Visible = false;
            this.ultraToolbarsManager1.Tools["Filter"].SharedProps.Visible = false;
            this.ultraToolbarsManager1.Tools["FilterDelete"].SharedProps.Visible = false;
            // This handler is attached here instead of in the constructor. It is detached first so
            // that calling this method again leaves a single handler attached.
            this.fpObjects.CellDoubleClick -= new CellClickEventHandler(fpObjects_CellDoubleClick);
            this.fpObjects.CellDoubleClick += new CellClickEventHandler(fpObjects_CellDoubleClick);
        }
    }
}
