/*
 * Shows a list of suggestions, each moving one member object of the base layer from one owner to
 * another, next to a map of a temporary layout, an overview map and a stacked column chart of each
 * owner's value as a percentage of its target. The constructor wires the suggestion list and
 * application events, then builds the list items (InitializeSuggestions) and the chart table
 * (InitializeData). Selecting rows calls SelectAndFit on the suggestion list, refreshes the
 * overview image and calls UpdateChartDataTable, which adds the effect of the selected suggestions
 * to the bars. _CancelMapFeedback is shared by all selection handlers and holds back that work
 * while rows are changed by code. The chart table keeps one row per column key for each owner,
 * followed by one empty separator row, so the row of owner o and column c is o *
 * (_ColumnKeys.Length + 1) + c.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.RegioControls;

namespace SymeLor.GeoMarketing.DistrictApi
{
    /// <summary>
    /// Fenster zum Anzeigen der Wechselvorschläge
    /// </summary>
    internal class frmSuggestions : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Infragistics.Win.UltraWinChart.UltraChart ultraChart1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.Button btnAccept;
        private System.Windows.Forms.Label label1;
        private SymeLor.GeoMarketing.RegioControls.LayoutControl layoutControl1;
        private SuggestionsMapOverview suggestionsMapOverview1;
        private System.Windows.Forms.ListView lvSuggestions;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.Button btnOptions;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem eigenschaftenToolStripMenuItem;
        private System.Windows.Forms.SplitContainer splitContainer4;
        private System.Windows.Forms.CheckBox checkBox1;
        private SuggestionsValues suggestionsValues1;
        private System.Windows.Forms.Panel pnlChart;
        private System.Windows.Forms.Button btnDeleteSlideshow;
        private System.Windows.Forms.Panel panel1;

        /// <summary>
        /// Supplies the suggestion list, the settings (colours, tolerances, zoom and fade), the
        /// string table and the project used to create the temporary layout.
        /// </summary>
        private DistrictManager _DistrictManager;
        /// <summary>
        /// List view item i shows suggestion i; the add and remove handlers, the tooltip code and
        /// GetSelectionChanges all rely on this positional match between list rows and suggestion
        /// indices.
        /// </summary>
        private IDistrictSuggestionList _SuggestionList;
        private Layer _BaseLayer;
        private MapLayer _MapLayer;
        /// <summary>
        /// Temporary layout created from the suggestion list's clone of the map; layoutControl1
        /// displays it, and zoom and view events are only acted on for maps belonging to it.
        /// </summary>
        private SymeLor.GeoMarketing.Api.Layout _TempLayout;
        /// <summary>
        /// Keys of the base layer's value columns; the position c of a key is the column index
        /// passed to GetOwnerValue, GetOwnerTarget and GetColumnValue.
        /// </summary>
        private String[] _ColumnKeys;
        /// <summary>
        /// Chart data source with two double columns (lower bar segment, difference segment) and
        /// one label column.
        /// </summary>
        private DataTable _DataTable;
        private int _Maximum;
        /// <summary>
        /// Set in FormClosing so that the panel layout handler and the owner-click handler stop
        /// acting while the form is torn down.
        /// </summary>
        private bool _Closing;
        /// <summary>
        /// Row used to reselect after accepting; the add and remove handlers shift it so it keeps
        /// pointing at the same list position relative to surviving rows.
        /// </summary>
        private int _ActiveSuggestionRow;
        private IDistrictFacade _DistrictBackend;
        /// <summary>
        /// While true, lvSuggestions_SelectedIndexChanged only records the selected row's texts and
        /// skips fitting the map, the chart update and the values panel.
        /// </summary>
        private bool _CancelMapFeedback;
        /// <summary>
        /// Member, from-owner and to-owner texts of the last selected row, used by
        /// InitializeSuggestions to reselect a matching row after the list is rebuilt.
        /// </summary>
        private string _OldMember;
        private string _OldOwner;
        private string _NewOwner;

        /// <summary>
        /// Lowest chart percentage, rounded down to a multiple of 10; InitializeData resets it to
        /// 200 before scanning the owners.
        /// </summary>
        private int _Minimum = 200;

        private List<int> _MinimumStatisticWidths = new List<int>();

        /// <summary>
        /// Passed to SelectAndFit; true at start so the first fit may zoom, reset to false after
        /// any fit with selected rows, and set again when Alt is held on key or mouse up.
        /// </summary>
        private bool _ZoomChange = true;

        /// <summary>
        /// Placeholder until the constructor assigns the base layer's Id column key; the options
        /// dialog can replace it with another description column.
        /// </summary>
        private string _BaseLayerDescriptionColumnKey = Int32.MinValue.ToString();

        /// <summary>
        /// Same as the base layer key, but for the owner layer column whose text names an owner in
        /// the list and tooltips.
        /// </summary>
        private string _OwnerLayerDescriptionColumnKey = Int32.MinValue.ToString();

        private bool _CanHandleLayoutEvent = true;

        /// <summary>
        /// Auf true setzen, wenn man das Layoutcontrol haben will, aber ohne bestimmte Event-Handler
        /// </summary>
        public bool CanHandleLayoutEvent
        {
            get { return _CanHandleLayoutEvent; }
            set { _CanHandleLayoutEvent = value; }
        }

        /// <summary>
        /// Fill of the upper bar segment when the selected suggestions lower an owner's value.
        /// </summary>
        private Color _ColorGive = Color.FromArgb(240, 240, 240);

        /// <summary>
        /// Owner index whose chart rows are drawn hatched; -1 means none.
        /// </summary>
        private int _ActiveOwnerIndex = -1;

        /// <summary>
        /// Row and column of the last built tooltip, so moving within the same cell does not
        /// rebuild the text.
        /// </summary>
        private int _LastToolTipIndex = -1;
        private int _LastColumnIndex = -1;

        /// <summary>
        /// Collects the manager, layers and column keys, obtains the suggestion list and creates
        /// the temporary layout before InitializeComponent, then fills the list and chart and
        /// attaches the layout to the map control.
        /// </summary>
        public frmSuggestions(DistrictManager dm, MapLayer mapLayer, Form Parent, Layer baseLayer, String[] columnKeys, IDistrictFacade districtBackend)
        {
            _DistrictManager = dm;
            _MapLayer = mapLayer;
            _BaseLayer = baseLayer;
            _BaseLayerDescriptionColumnKey = _BaseLayer.IdColumn.Key;
            _OwnerLayerDescriptionColumnKey = _BaseLayer.OwnerLayer.IdColumn.Key;
            _ColumnKeys = columnKeys;
            _DistrictBackend = districtBackend;

            if (_SuggestionList == null)
            {
                // The list is fetched from the manager and its change events are routed to the
                // handlers that keep lvSuggestions in step.
                _SuggestionList = _DistrictManager.GetSuggestionList();
                _SuggestionList.SuggestionAdded += _SuggestionList_SuggestionAdded;
                _SuggestionList.SuggestionRemoved += _SuggestionList_SuggestionRemoved;
                _SuggestionList.ListChanged += _SuggestionList_ListChanged;
            }
            // The clone is built for the district map's internal map and turned into a project
            // temp layout that only this form shows.
            SymeLor.GeoMarketing.Interfaces.ILayout cloneLayout = _SuggestionList.CloneForDistrict(_MapLayer.Map.InternalMap);
            _TempLayout = _DistrictManager.RegioApplication.Project.CreateTempLayout(cloneLayout);

            InitializeComponent();

            // The overview control draws from the same suggestion list and district layer as the
            // main map.
            suggestionsMapOverview1.SuggestionList = _SuggestionList;
            suggestionsMapOverview1.DistrictLayer = _DistrictManager.IDistrictLayer;
            // The form becomes an MDI child of the passed parent, and its closing handler undoes
            // every subscription made below.
            MdiParent = Parent;
            FormClosing += new FormClosingEventHandler(Handle_frmSuggestions_FormClosing);
            _TempLayout.Application.ZoomRectChanged += new ZoomRectChangedHandler(Application_ZoomRectChanged);
            _TempLayout.Application.MapViewChanged += new MapViewChangedHandler(Application_MapViewChanged);
            splitContainer2.Panel1.Layout += new LayoutEventHandler(Handle_Panel1_Layout);
            pnlChart.Layout += new LayoutEventHandler(Handle_pnlChart_Layout);

            // delay die Initialisierung. wenn das layout zu früh attached wird, macht er es zu grausig.....
            InitializeSuggestions();
            InitializeData();
            // Full mapping mode is set before the temporary layout is attached to the map control.
            layoutControl1.SetFullMappingMode(true);
            layoutControl1.AttachLayout(_TempLayout);
            // Right mouse clicks and navigation keys on the map are intercepted by the handlers
            // further down.
            layoutControl1.MouseDown += new LayoutControl.MouseHandler(Handle_layoutControl1_MouseDown);
            layoutControl1.KeyPressed += new LayoutControl.KeyHandler(Handle_layoutControl1_KeyPressed);

            // Selection made on the base layer elsewhere in the application is mirrored into the
            // list by Application_LayerSelectionChanged.
            _BaseLayer.Application.LayerSelectionChanged += new LayerSelectionChangedHandler(Application_LayerSelectionChanged);

            suggestionsMapOverview1.Owner = _BaseLayer.OwnerLayer;

            // Builds one name per chart row inside an owner group: the column names of all value
            // keys plus an empty entry for the separator row. Example: two keys give three
            // entries, matching the three table rows per owner. The object is registered under the
            // key that the chart tooltip format string references.
            System.Collections.Hashtable ht = new System.Collections.Hashtable();
            String[] columns = new String[_ColumnKeys.Length + 1];
            for (int i = 0; i < _ColumnKeys.Length; i++)
            {
                columns[i] = _BaseLayer.Columns[_ColumnKeys[i]].Name;
            }
            columns[columns.Length - 1] = "";
            ht.Add("MY_COLUMN_INFO", new MyRenderLabel(columns));
            ultraChart1.LabelHash = ht;

            // Publishes this form's map control as the external active layout control; FormClosing
            // sets it back to null.
            GuiComponentAccessor.Instance.ExternalActiveLayoutControl = layoutControl1;
            // Map and chart start hidden and only appear once a caller calls
            // SetControlsVisible(true).
            SetControlsVisible(false);
        }

        /// <summary>
        /// Creates and arranges the controls: the list view with its mouse and key handlers and
        /// context menu, the values panel in a split container, the buttons, and the stacked column
        /// chart whose custom Y range InitializeData replaces. The chart tooltip format combines
        /// the MY_COLUMN_INFO label with the data value in percent.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSuggestions));
            Infragistics.UltraChart.Resources.Appearance.PaintElement paintElement1 = new Infragistics.UltraChart.Resources.Appearance.PaintElement();
            this.btnDeleteSlideshow = new System.Windows.Forms.Button();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.splitContainer4 = new System.Windows.Forms.SplitContainer();
            this.lvSuggestions = new System.Windows.Forms.ListView();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.eigenschaftenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.suggestionsValues1 = new SuggestionsValues();
            this.btnOptions = new System.Windows.Forms.Button();
            this.btnAccept = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.suggestionsMapOverview1 = new SuggestionsMapOverview();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.layoutControl1 = new SymeLor.GeoMarketing.RegioControls.LayoutControl();
            this.pnlChart = new System.Windows.Forms.Panel();
            this.ultraChart1 = new Infragistics.Win.UltraWinChart.UltraChart();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.splitContainer4.Panel1.SuspendLayout();
            this.splitContainer4.Panel2.SuspendLayout();
            this.splitContainer4.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.pnlChart.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraChart1)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnDeleteSlideshow
            // 
            resources.ApplyResources(this.btnDeleteSlideshow, "btnDeleteSlideshow");
            this.btnDeleteSlideshow.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnDeleteSlideshow.ForeColor = System.Drawing.SystemColors.Control;
            this.btnDeleteSlideshow.Name = "btnDeleteSlideshow";
            this.toolTip1.SetToolTip(this.btnDeleteSlideshow, resources.GetString("btnDeleteSlideshow.ToolTip"));
            this.btnDeleteSlideshow.Click += new System.EventHandler(this.btnDeleteSlideshow_Click);
            // 
            // checkBox1
            // 
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // splitContainer4
            // 
            resources.ApplyResources(this.splitContainer4, "splitContainer4");
            this.splitContainer4.Name = "splitContainer4";
            // 
            // splitContainer4.Panel1
            // 
            this.splitContainer4.Panel1.Controls.Add(this.lvSuggestions);
            // 
            // splitContainer4.Panel2
            // 
            this.splitContainer4.Panel2.Controls.Add(this.suggestionsValues1);
            // 
            // lvSuggestions
            // 
            this.lvSuggestions.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.lvSuggestions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.lvSuggestions.ContextMenuStrip = this.contextMenuStrip1;
            resources.ApplyResources(this.lvSuggestions, "lvSuggestions");
            this.lvSuggestions.FullRowSelect = true;
            this.lvSuggestions.GridLines = true;
            this.lvSuggestions.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvSuggestions.HideSelection = false;
            this.lvSuggestions.Name = "lvSuggestions";
            this.lvSuggestions.UseCompatibleStateImageBehavior = false;
            this.lvSuggestions.View = System.Windows.Forms.View.Details;
            this.lvSuggestions.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lvSuggestions_MouseClick);
            this.lvSuggestions.SelectedIndexChanged += new System.EventHandler(this.lvSuggestions_SelectedIndexChanged);
            this.lvSuggestions.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lvSuggestions_MouseUp);
            this.lvSuggestions.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lvSuggestions_MouseMove);
            this.lvSuggestions.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lvSuggestions_MouseDown);
            this.lvSuggestions.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lvSuggestions_KeyUp);
            this.lvSuggestions.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvSuggestions_KeyDown);
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // columnHeader4
            // 
            resources.ApplyResources(this.columnHeader4, "columnHeader4");
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.eigenschaftenToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            // 
            // eigenschaftenToolStripMenuItem
            // 
            this.eigenschaftenToolStripMenuItem.Name = "eigenschaftenToolStripMenuItem";
            resources.ApplyResources(this.eigenschaftenToolStripMenuItem, "eigenschaftenToolStripMenuItem");
            this.eigenschaftenToolStripMenuItem.Click += new System.EventHandler(this.eigenschaftenToolStripMenuItem_Click);
            // 
            // suggestionsValues1
            // 
            resources.ApplyResources(this.suggestionsValues1, "suggestionsValues1");
            this.suggestionsValues1.Name = "suggestionsValues1";
            // 
            // btnOptions
            // 
            resources.ApplyResources(this.btnOptions, "btnOptions");
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.UseVisualStyleBackColor = true;
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // btnAccept
            // 
            resources.ApplyResources(this.btnAccept, "btnAccept");
            this.btnAccept.Name = "btnAccept";
            this.btnAccept.UseVisualStyleBackColor = true;
            this.btnAccept.Click += new System.EventHandler(this.btnAccept_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // suggestionsMapOverview1
            // 
            resources.ApplyResources(this.suggestionsMapOverview1, "suggestionsMapOverview1");
            this.suggestionsMapOverview1.Name = "suggestionsMapOverview1";
            this.suggestionsMapOverview1.OwnerClicked += new SuggestionsMapOverview.OwnerClickedEventHandler(this.suggestionsMapOverview1_OwnerClicked);
            // 
            // splitContainer2
            // 
            resources.ApplyResources(this.splitContainer2, "splitContainer2");
            this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.suggestionsMapOverview1);
            this.splitContainer2.Panel1.Controls.Add(this.layoutControl1);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.pnlChart);
            // 
            // layoutControl1
            // 
            this.layoutControl1.ActiveMap = null;
            this.layoutControl1.AutoCalcSize = true;
            this.layoutControl1.AutoText = null;
            this.layoutControl1.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.layoutControl1.CheckIsHiddenByMaximizedMdiChild = true;
            this.layoutControl1.ClickType = SymeLor.GeoMarketing.Api.LayoutClickType.None;
            this.layoutControl1.CollectRefreshRects = false;
            this.layoutControl1.ContextMenuLocked = false;
            resources.ApplyResources(this.layoutControl1, "layoutControl1");
            this.layoutControl1.DrawControlBorderAndShadow = true;
            this.layoutControl1.GuiContext = null;
            this.layoutControl1.InitialLayoutPosition = new System.Drawing.Point(0, 0);
            this.layoutControl1.InitialZoom = 100F;
            this.layoutControl1.InitialZoomType = SymeLor.GeoMarketing.Api.LayoutZoomType.Page;
            this.layoutControl1.LayoutPosition = new System.Drawing.Point(40, 40);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.RefreshEnabled = true;
            this.layoutControl1.TooltipsEnabled = true;
            this.layoutControl1.Zoom = 100F;
            this.layoutControl1.ZoomType = SymeLor.GeoMarketing.Api.LayoutZoomType.Page;
            // 
            // pnlChart
            // 
            resources.ApplyResources(this.pnlChart, "pnlChart");
            this.pnlChart.Controls.Add(this.ultraChart1);
            this.pnlChart.Name = "pnlChart";
            // 
            // ultraChart1
            // 
            this.ultraChart1.ChartType = Infragistics.UltraChart.Shared.Styles.ChartType.StackColumnChart;
            this.ultraChart1.Axis.BackColor = System.Drawing.Color.FromArgb(255, 248, 220);
            paintElement1.ElementType = Infragistics.UltraChart.Shared.Styles.PaintElementType.None;
            paintElement1.Fill = System.Drawing.Color.FromArgb(255, 248, 220);
            this.ultraChart1.Axis.PE = paintElement1;
            this.ultraChart1.Axis.X.Labels.HorizontalAlign = System.Drawing.StringAlignment.Near;
            this.ultraChart1.Axis.X.Labels.ItemFormatString = "<ITEM_LABEL>";
            this.ultraChart1.Axis.X.Labels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.VerticalLeftFacing;
            this.ultraChart1.Axis.X.Labels.SeriesLabels.HorizontalAlign = System.Drawing.StringAlignment.Center;
            this.ultraChart1.Axis.X.Labels.SeriesLabels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.Custom;
            this.ultraChart1.Axis.X.Labels.SeriesLabels.OrientationAngle = 90;
            this.ultraChart1.Axis.X.Labels.SeriesLabels.VerticalAlign = System.Drawing.StringAlignment.Center;
            this.ultraChart1.Axis.X.Labels.VerticalAlign = System.Drawing.StringAlignment.Center;
            this.ultraChart1.Axis.X.MajorGridLines.AlphaLevel = ((byte)(255));
            this.ultraChart1.Axis.X.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
            this.ultraChart1.Axis.X.MajorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            this.ultraChart1.Axis.X.MajorGridLines.Visible = true;
            this.ultraChart1.Axis.X.MinorGridLines.AlphaLevel = ((byte)(255));
            this.ultraChart1.Axis.X.MinorGridLines.Color = System.Drawing.Color.LightGray;
            this.ultraChart1.Axis.X.MinorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            this.ultraChart1.Axis.X.MinorGridLines.Visible = false;
            this.ultraChart1.Axis.X.TickmarkInterval = 50;
            this.ultraChart1.Axis.X.Visible = true;
            this.ultraChart1.Axis.X2.Labels.HorizontalAlign = System.Drawing.StringAlignment.Far;
            this.ultraChart1.Axis.X2.Labels.ItemFormatString = "<ITEM_LABEL>";
            this.ultraChart1.Axis.X2.Labels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.VerticalLeftFacing;
            this.ultraChart1.Axis.X2.Labels.SeriesLabels.HorizontalAlign = System.Drawing.StringAlignment.Far;
            this.ultraChart1.Axis.X2.Labels.SeriesLabels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.VerticalLeftFacing;
            this.ultraChart1.Axis.X2.Labels.SeriesLabels.VerticalAlign = System.Drawing.StringAlignment.Center;
            this.ultraChart1.Axis.X2.Labels.VerticalAlign = System.Drawing.StringAlignment.Center;
            this.ultraChart1.Axis.X2.MajorGridLines.AlphaLevel = ((byte)(255));
            this.ultraChart1.Axis.X2.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
            this.ultraChart1.Axis.X2.MajorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            this.ultraChart1.Axis.X2.MajorGridLines.Visible = true;
            this.ultraChart1.Axis.X2.MinorGridLines.AlphaLevel = ((byte)(255));
            this.ultraChart1.Axis.X2.MinorGridLines.Color = System.Drawing.Color.LightGray;
            this.ultraChart1.Axis.X2.MinorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            this.ultraChart1.Axis.X2.MinorGridLines.Visible = false;
            this.ultraChart1.Axis.X2.Visible = false;
            this.ultraChart1.Axis.Y.Extent = 49;
            this.ultraChart1.Axis.Y.Labels.HorizontalAlign = System.Drawing.StringAlignment.Far;
            this.ultraChart1.Axis.Y.Labels.ItemFormatString = "<DATA_VALUE:00.##> %";
            this.ultraChart1.Axis.Y.Labels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.Horizontal;
            this.ultraChart1.Axis.Y.Labels.SeriesLabels.FormatString = DistrictApiStrings.frmSuggestionValues_SuggestionProperties;
            this.ultraChart1.Axis.Y.Labels.SeriesLabels.HorizontalAlign = System.Drawing.StringAlignment.Far;
            this.ultraChart1.Axis.Y.Labels.SeriesLabels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.Horizontal;
            this.ultraChart1.Axis.Y.Labels.SeriesLabels.VerticalAlign = System.Drawing.StringAlignment.Near;
            this.ultraChart1.Axis.Y.Labels.VerticalAlign = System.Drawing.StringAlignment.Center;
            this.ultraChart1.Axis.Y.MajorGridLines.AlphaLevel = ((byte)(255));
            this.ultraChart1.Axis.Y.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
            this.ultraChart1.Axis.Y.MajorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            this.ultraChart1.Axis.Y.MajorGridLines.Visible = true;
            this.ultraChart1.Axis.Y.MinorGridLines.AlphaLevel = ((byte)(255));
            this.ultraChart1.Axis.Y.MinorGridLines.Color = System.Drawing.Color.LightGray;
            this.ultraChart1.Axis.Y.MinorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            this.ultraChart1.Axis.Y.MinorGridLines.Visible = false;
            this.ultraChart1.Axis.Y.RangeMax = 150;
            this.ultraChart1.Axis.Y.RangeMin = 50;
            this.ultraChart1.Axis.Y.RangeType = Infragistics.UltraChart.Shared.Styles.AxisRangeType.Custom;
            this.ultraChart1.Axis.Y.TickmarkInterval = 10;
            this.ultraChart1.Axis.Y.TickmarkStyle = Infragistics.UltraChart.Shared.Styles.AxisTickStyle.Percentage;
            this.ultraChart1.Axis.Y.Visible = true;
            this.ultraChart1.Axis.Y2.Labels.HorizontalAlign = System.Drawing.StringAlignment.Near;
            this.ultraChart1.Axis.Y2.Labels.ItemFormatString = "<DATA_VALUE:00.##>";
            this.ultraChart1.Axis.Y2.Labels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.Horizontal;
            this.ultraChart1.Axis.Y2.Labels.SeriesLabels.FormatString = DistrictApiStrings.frmSuggestionValues_SuggestionProperties;
            this.ultraChart1.Axis.Y2.Labels.SeriesLabels.HorizontalAlign = System.Drawing.StringAlignment.Near;
            this.ultraChart1.Axis.Y2.Labels.SeriesLabels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.Horizontal;
            this.ultraChart1.Axis.Y2.Labels.SeriesLabels.VerticalAlign = System.Drawing.StringAlignment.Center;
            this.ultraChart1.Axis.Y2.Labels.VerticalAlign = System.Drawing.StringAlignment.Center;
            this.ultraChart1.Axis.Y2.MajorGridLines.AlphaLevel = ((byte)(255));
            this.ultraChart1.Axis.Y2.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
            this.ultraChart1.Axis.Y2.MajorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            this.ultraChart1.Axis.Y2.MajorGridLines.Visible = true;
            this.ultraChart1.Axis.Y2.MinorGridLines.AlphaLevel = ((byte)(255));
            this.ultraChart1.Axis.Y2.MinorGridLines.Color = System.Drawing.Color.LightGray;
            this.ultraChart1.Axis.Y2.MinorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            this.ultraChart1.Axis.Y2.MinorGridLines.Visible = false;
            this.ultraChart1.Axis.Y2.Visible = false;
            this.ultraChart1.Axis.Z.Labels.HorizontalAlign = System.Drawing.StringAlignment.Near;
            this.ultraChart1.Axis.Z.Labels.ItemFormatString = "<DATA_VALUE:00.##>";
            this.ultraChart1.Axis.Z.Labels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.Horizontal;
            this.ultraChart1.Axis.Z.Labels.SeriesLabels.HorizontalAlign = System.Drawing.StringAlignment.Near;
            this.ultraChart1.Axis.Z.Labels.SeriesLabels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.Horizontal;
            this.ultraChart1.Axis.Z.Labels.SeriesLabels.VerticalAlign = System.Drawing.StringAlignment.Center;
            this.ultraChart1.Axis.Z.Labels.VerticalAlign = System.Drawing.StringAlignment.Center;
            this.ultraChart1.Axis.Z.MajorGridLines.AlphaLevel = ((byte)(255));
            this.ultraChart1.Axis.Z.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
            this.ultraChart1.Axis.Z.MajorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            this.ultraChart1.Axis.Z.MajorGridLines.Visible = true;
            this.ultraChart1.Axis.Z.MinorGridLines.AlphaLevel = ((byte)(255));
            this.ultraChart1.Axis.Z.MinorGridLines.Color = System.Drawing.Color.LightGray;
            this.ultraChart1.Axis.Z.MinorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            this.ultraChart1.Axis.Z.MinorGridLines.Visible = false;
            this.ultraChart1.Axis.Z.Visible = false;
            this.ultraChart1.Axis.Z2.Labels.HorizontalAlign = System.Drawing.StringAlignment.Near;
            this.ultraChart1.Axis.Z2.Labels.ItemFormatString = DistrictApiStrings.frmSuggestionValues_SuggestionProperties;
            this.ultraChart1.Axis.Z2.Labels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.Horizontal;
            this.ultraChart1.Axis.Z2.Labels.SeriesLabels.HorizontalAlign = System.Drawing.StringAlignment.Near;
            this.ultraChart1.Axis.Z2.Labels.SeriesLabels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.Horizontal;
            this.ultraChart1.Axis.Z2.Labels.SeriesLabels.VerticalAlign = System.Drawing.StringAlignment.Center;
            this.ultraChart1.Axis.Z2.Labels.VerticalAlign = System.Drawing.StringAlignment.Center;
            this.ultraChart1.Axis.Z2.MajorGridLines.AlphaLevel = ((byte)(255));
            this.ultraChart1.Axis.Z2.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
            this.ultraChart1.Axis.Z2.MajorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            this.ultraChart1.Axis.Z2.MajorGridLines.Visible = true;
            this.ultraChart1.Axis.Z2.MinorGridLines.AlphaLevel = ((byte)(255));
            this.ultraChart1.Axis.Z2.MinorGridLines.Color = System.Drawing.Color.LightGray;
            this.ultraChart1.Axis.Z2.MinorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            this.ultraChart1.Axis.Z2.MinorGridLines.Visible = false;
            this.ultraChart1.Axis.Z2.Visible = false;
            resources.ApplyResources(this.ultraChart1, "ultraChart1");
            this.ultraChart1.Border.CornerRadius = 5;
            this.ultraChart1.ColorModel.AlphaLevel = ((byte)(150));
            this.ultraChart1.ColorModel.ModelStyle = Infragistics.UltraChart.Shared.Styles.ColorModels.CustomLinear;
            this.ultraChart1.ColorModel.Scaling = Infragistics.UltraChart.Shared.Styles.ColorScaling.Increasing;
            this.ultraChart1.Data.EmptyStyle.LineStyle.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dash;
            this.ultraChart1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.ultraChart1.Legend.Location = Infragistics.UltraChart.Shared.Styles.LegendLocation.Right;
            this.ultraChart1.Name = "ultraChart1";
            this.ultraChart1.TitleBottom.Extent = 0;
            this.ultraChart1.TitleTop.Extent = 10;
            this.ultraChart1.Tooltips.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F);
            this.ultraChart1.Tooltips.FormatString = "<MY_COLUMN_INFO><DATA_VALUE:00.##> %";
            this.ultraChart1.InvalidDataReceived += new Infragistics.UltraChart.Shared.Events.ChartDataInvalidEventHandler(this.ultraChart1_InvalidDataReceived);
            this.ultraChart1.ChartDataClicked += new Infragistics.UltraChart.Shared.Events.ChartDataClickedEventHandler(this.ultraChart1_ChartDataClicked);
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 10000;
            this.toolTip1.InitialDelay = 1000;
            this.toolTip1.ReshowDelay = 0;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.btnDeleteSlideshow);
            this.panel1.Controls.Add(this.checkBox1);
            this.panel1.Controls.Add(this.btnAccept);
            this.panel1.Controls.Add(this.splitContainer4);
            this.panel1.Controls.Add(this.btnOptions);
            this.panel1.Controls.Add(this.label1);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // frmSuggestions
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.splitContainer2);
            this.Name = "frmSuggestions";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.frmSuggestions_Load);
            this.SizeChanged += new System.EventHandler(this.frmSuggestions_SizeChanged);
            this.splitContainer4.Panel1.ResumeLayout(false);
            this.splitContainer4.Panel2.ResumeLayout(false);
            this.splitContainer4.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.pnlChart.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraChart1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Refreshes the overview image when a map view changes, but only for maps on this form's
        /// temporary layout.
        /// </summary>
        void Application_MapViewChanged(SymeLor.GeoMarketing.Api.Map map)
        {
            try
            {
                if (map.Layout == this._TempLayout)
                {
                    this.suggestionsMapOverview1.UpdateImage();
                }
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Shows or hides the map control and the chart together.
        /// </summary>
        public void SetControlsVisible(bool visible)
        {
            this.layoutControl1.Visible = visible;
            this.ultraChart1.Visible = visible;
        }

        public void RefreshLayoutControl()
        {
            this.layoutControl1.RefreshLayout();
        }

        /// <summary>
        /// Besides the designer components, the suggestion list fetched in the constructor is
        /// disposed with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (_SuggestionList != null)
                {
                    _SuggestionList.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Same filter and refresh as the map view handler, for zoom rectangle changes.
        /// </summary>
        void Application_ZoomRectChanged(Map map)
        {
            try
            {
                if (map.Layout == this._TempLayout)
                {
                    this.suggestionsMapOverview1.UpdateImage();
                }
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Mirrors a base layer selection into the list: converts selected objects to suggestion
        /// rows, toggles only the rows whose state differs, then runs one full selection update.
        /// </summary>
        void Application_LayerSelectionChanged(Layer layer, int[] Indices)
        {
            try
            {
                // Selection changes on any other layer are ignored.
                if (_BaseLayer.Key != layer.Key) return;
                List<int> selectedSuggestion = new List<int>();
                // SelectByObjectIndex turns the layer's selected object indices into suggestion
                // indices, which equal list row indices.
                selectedSuggestion.AddRange(_SuggestionList.SelectByObjectIndex(_BaseLayer.SelectedIndices));

                // Feedback stays off while rows are toggled, so each single toggle does not refit
                // the map; the chart is updated once afterwards.
                _CancelMapFeedback = true;
                for (int i = 0; i < lvSuggestions.Items.Count; i++)
                {
                    if (lvSuggestions.Items[i].Selected == true &&
                        !selectedSuggestion.Contains(i))
                        lvSuggestions.Items[i].Selected = false;
                    else if (lvSuggestions.Items[i].Selected == false &&
                        selectedSuggestion.Contains(i))
                        lvSuggestions.Items[i].Selected = true;
                }
                // Scrolls to the last of the mirrored rows; with no matching suggestion nothing is
                // scrolled.
                if (selectedSuggestion.Count > 0)
                    lvSuggestions.EnsureVisible(selectedSuggestion[selectedSuggestion.Count - 1]);
                UpdateChartDataTable();
                _CancelMapFeedback = false;
                // Called with the flag cleared, so fitting and the values panel run once for the
                // final selection.
                lvSuggestions_SelectedIndexChanged(this, null);
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        public LayoutControl LayoutControl
        {
            get { return layoutControl1; }
        }

        /// <summary>
        /// Resizes the map control to fill Panel1 of splitContainer2. The display control is hidden
        /// while width and height are set, shown again, and the layout is then refreshed. Any
        /// exception here is ignored, unlike the other handlers, which report through
        /// HandleUnexpectedException.
        /// </summary>
        void Handle_Panel1_Layout(object sender, LayoutEventArgs e)
        {
            try
            {
                if (_Closing || !_CanHandleLayoutEvent) return;
                // When the sizes already match, no resize and no refresh take place.
                if (this.layoutControl1.Width == this.splitContainer2.Panel1.Width &&
                    this.layoutControl1.Height == this.splitContainer2.Panel1.Height) return;
                this.layoutControl1.DisplayControl.Visible = false;
                this.layoutControl1.Width = splitContainer2.Panel1.Width;
                this.layoutControl1.Height = splitContainer2.Panel1.Height;
                this.layoutControl1.DisplayControl.Visible = true;

                this.layoutControl1.RefreshLayout();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each layout of the chart panel recalculates the chart width.
        /// </summary>
        void Handle_pnlChart_Layout(object sender, EventArgs e)
        {
            ResizeChart();
        }

        /// <summary>
        /// Undoes what Load and the constructor set up: the two navigation elements added in Load
        /// are removed, the collapsed elements are expanded again, event handlers are removed, the
        /// layout is detached and the manager is told the suggestions are closed. GUI state change
        /// logic stays suspended for the whole sequence.
        /// </summary>
        void Handle_frmSuggestions_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                GuiComponentAccessor.Instance.SuspendGuiStateChangeLogic();
                GuiComponentAccessor.Instance.Navigation.Remove(suggestionsMapOverview1);
                GuiComponentAccessor.Instance.Navigation.Remove(panel1);
                GuiComponentAccessor.Instance.Navigation.ResetExternalNavigationState();
                // Re-expands in reverse order the elements collapsed in Load, skipping any index
                // that no longer exists in the navigation.
                for (int i = _ClosedControls.Count - 1; i >= 0; i--)
                    if (_ClosedControls[i] < GuiComponentAccessor.Instance.Navigation.ElementCount)
                        GuiComponentAccessor.Instance.Navigation.Expand(_ClosedControls[i], true);

                // Marked as closing before the layout is detached, so layout and owner-click
                // handlers that fire meanwhile return early.
                _Closing = true;
                this.layoutControl1.Layout -= new LayoutEventHandler(Handle_Panel1_Layout);
                this._TempLayout.Application.ZoomRectChanged -= new ZoomRectChangedHandler(Application_ZoomRectChanged);
                this._TempLayout.Application.MapViewChanged -= new MapViewChangedHandler(Application_MapViewChanged);
                layoutControl1.DetachLayout();
                _BaseLayer.Application.LayerSelectionChanged -= new LayerSelectionChangedHandler(Application_LayerSelectionChanged);
                GuiComponentAccessor.Instance.ExternalActiveLayoutControl = null;
                suggestionsMapOverview1.Dispose();
                _DistrictManager.SuggestionsClosed();
                // the menus given back take their states again
                GuiComponentAccessor.Instance.ResumeGuiStateChangeLogic();
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Right clicks on the map are cancelled so the map control does not act on them.
        /// </summary>
        void Handle_layoutControl1_MouseDown(LayoutControl sender, MouseEventArgs e, ref bool Cancel)
        {
            try
            {
                if (e.Button == MouseButtons.Right)
                {
                    Cancel = true;
                }
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Arrow keys on the map drive the list: Right accepts the selection, Down and Up move a
        /// single selection one row from the last selected row. At the first or last row nothing
        /// changes and Cancel stays false, so the map control handles the key itself.
        /// </summary>
        void Handle_layoutControl1_KeyPressed(LayoutControl sender, Keys keydata, ref bool Cancel)
        {
            try
            {
                // Without a selected row the keys are left to the map control.
                if (lvSuggestions.SelectedIndices.Count == 0) return;
                int LastSelectedIndex = lvSuggestions.SelectedIndices[lvSuggestions.SelectedIndices.Count - 1];
                if (keydata == Keys.Right)
                {
                    btnAccept_Click(this, null);
                    Cancel = true;
                }
                else if (keydata == Keys.Down)
                {
                    if (LastSelectedIndex < (lvSuggestions.Items.Count - 1))
                    {
                        // The old selection is cleared with feedback off, so only selecting the
                        // new row triggers the fit and the chart update.
                        this._CancelMapFeedback = true;
                        lvSuggestions.SelectedIndices.Clear();
                        this._CancelMapFeedback = false;
                        lvSuggestions.Items[LastSelectedIndex + 1].Selected = true;
                        lvSuggestions.EnsureVisible(LastSelectedIndex + 1);
                        Cancel = true;
                    }
                }
                else if (keydata == Keys.Up)
                {
                    if (LastSelectedIndex > 0)
                    {
                        this._CancelMapFeedback = true;
                        lvSuggestions.SelectedIndices.Clear();
                        this._CancelMapFeedback = false;
                        lvSuggestions.Items[LastSelectedIndex - 1].Selected = true;
                        lvSuggestions.EnsureVisible(LastSelectedIndex - 1);
                        Cancel = true;
                    }
                }
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Rebuilds the chart table and overrides from scratch. For each owner and column the
        /// percentage is value / target * 100, and the Y axis range is then centred on 100 so that
        /// under- and over-target bars are shown symmetrically.
        /// </summary>
        private void InitializeData()
        {
            _DataTable = new DataTable();
            _Minimum = 200;
            _Maximum = 0;

            // Two numeric columns hold the stacked segments, the third holds the label.
            for (int i = 0; i < 2; i++)
            {
                _DataTable.Columns.Add("", typeof(double));
            }
            _DataTable.Columns.Add("", typeof(string));

            // Without an owner layer no rows are added and the axis keeps its minimum range.
            int owner = 0;
            int mendorIndex = -1;
            if (_BaseLayer.OwnerLayer != null)
            {
                owner = _BaseLayer.OwnerLayer.ObjectCount;
                mendorIndex = _BaseLayer.OwnerLayer.IdColumn.Index;
            }

            for (int o = 0; o < owner; o++)
            {
                int ownerKey = _BaseLayer.OwnerLayer.GetObjectKey(o);
                for (int c = 0; c < _ColumnKeys.Length; c++)
                {
                    // Example: value 1100 against target 1000 gives 110 percent.
                    double percent = _SuggestionList.GetOwnerValue(ownerKey, c) / _SuggestionList.GetOwnerTarget(ownerKey, c) * 100.0;
                    // Minimum and maximum are rounded down to multiples of 10: 87.3 gives 80,
                    // 123.9 gives 120.
                    if (percent < _Minimum) // just to make top balks visible when they are too high / low
                        _Minimum = ((int)(percent / 10.0) * 10);

                    if (percent > _Maximum)
                        _Maximum = ((int)(percent / 10.0) * 10);

                    string ownerName = "";
                    // Only the first column row of each owner carries its name, so each owner
                    // group has a single label.
                    if (c == 0) // nur einmal Pro Geschäftsstelle!
                        ownerName = _BaseLayer.OwnerLayer.GetFormattedValue(o, mendorIndex);

                    System.Drawing.Color[] colors = new Color[] { };
                    // With a change of 0 the upper segment has height 0, so only the current
                    // percentage is shown.
                    _DataTable.Rows.Add(GetChartValues(percent, 0.0, ownerName, out colors));

                    for (int i = 0; i < colors.Length; i++)
                    {
                        // One override per stack segment, at the row computed by CreateOverride.
                        this.ultraChart1.Override.Overrides.Add(CreateOverride(o, c, colors, i));
                    }
                }
                // Empty separator row after each owner group; UpdateChartDataTable skips it when
                // it walks the rows.
                _DataTable.Rows.Add(0, 0, ""); // leerziele
            }
            // Widens the range by 10 on each side so the top bars are not cut at the edge.
            _Maximum += 10;
            _Minimum -= 10;

            // The half-range is the larger distance of either bound from 100. Example: minimum 70
            // and maximum 140 give distances 30 and 40, so the axis runs 60 to 140.
            int MaximumDistance = 100 - _Minimum;
            int MinimumDistance = _Maximum - 100;
            int BetterDistance = Math.Max(MaximumDistance, MinimumDistance);
            // The half-range never drops below 30, so the axis always spans at least 70 to 130.
            BetterDistance = Math.Max(BetterDistance, 30); // eigentlich sowieso für die suggestionskarten so

            // a is the axis span (RangeMax minus RangeMin) and b roughly a fifteenth of it,
            // rounded down to tens. Example: half-range 40 gives a = 80, b = 0, tick 10;
            // half-range 100 gives a = 200, b = 10, tick 20; half-range 500 gives a = 600, b = 40,
            // tick 40.
            int a = 100 + BetterDistance - Math.Max(0, (100 - BetterDistance));
            int b = a / 15;
            b = (b / 10) * 10;
            if (b < 10)
                this.ultraChart1.Axis.Y.TickmarkInterval = 10;
            else if (b < 30)
                this.ultraChart1.Axis.Y.TickmarkInterval = 20;
            else
                this.ultraChart1.Axis.Y.TickmarkInterval = b;

            this.ultraChart1.Axis.Y.RangeMax = 100 + BetterDistance;
            // The lower bound is clamped at 0 percent.
            this.ultraChart1.Axis.Y.RangeMin = Math.Max(0, 100 - BetterDistance);

            // The table now has exactly owner count * (keys + 1) rows, so UpdateChartDataTable
            // passes its size check and only recolours instead of calling back into
            // InitializeData.
            UpdateChartDataTable();
            this.ultraChart1.DataSource = this._DataTable;
            this.ultraChart1.DataBind();
        }

        /// <summary>
        /// Builds the colour override for one segment: ovcount picks the segment (0 lower, 1 upper)
        /// and the row is the owner's group start plus the column. Example: with two keys, owner 3
        /// and column 1 give row 3 * 3 + 1 = 10.
        /// </summary>
        private Infragistics.UltraChart.Resources.Appearance.Override CreateOverride(int owner, int column, Color[] colors, int ovcount)
        {
            Infragistics.UltraChart.Resources.Appearance.Override ov = new Infragistics.UltraChart.Resources.Appearance.Override();
            ov.Column = ovcount; //maximal, mitte, minimal => 3 // jetzt 2
            ov.Row = owner * (_ColumnKeys.Length + 1) + column;
            ov.Enabled = true;
            ov.PE = new Infragistics.UltraChart.Resources.Appearance.PaintElement(colors[ovcount]);
            ov.PE.FillOpacity = (byte)175;
            return ov;
        }

        /// <summary>
        /// Rebuilds every list item from the suggestion list and selects one row: preferably the
        /// previously selected member, else another row with the same from and to owners, else the
        /// first row.
        /// </summary>
        void InitializeSuggestions()
        {
            // The first column header shows the name of the current description column.
            this.lvSuggestions.Columns[0].Text = _BaseLayer.Columns[_BaseLayerDescriptionColumnKey].Name;
            List<ListViewItem> lviList = new List<ListViewItem>();
            int matchingIndex = -1;
            int Index = 0;

            for (int i = 0; i < _SuggestionList.Count; i++)
            {
                var ds = _SuggestionList[i];
                // Items are numbered from 1 in the hidden fourth subitem; their position in the
                // list still equals the suggestion index.
                ListViewItem li = GetListViewItem(i + 1, ds);
                li.BackColor = SystemColors.Window;
                li.ForeColor = SystemColors.WindowText;
                // Kamen diese vom gleichen Owner?
                if (_NewOwner != null)
                {
                    // Among rows with the same owner pair as the last selection, a row with the
                    // same member text wins wherever it appears; otherwise the first row with a
                    // different member is kept.
                    if (li.SubItems[2].Text == _NewOwner && li.SubItems[1].Text == _OldOwner) //Wechsel vom selben Owner
                    {
                        if (li.Text != _OldMember && matchingIndex == -1)
                        {
                            matchingIndex = i;
                            Index = i;
                        }
                        else if (li.Text == _OldMember)
                        {
                            matchingIndex = i;
                        }
                    }
                }
                lviList.Add(li);
            }
            lvSuggestions.SuspendLayout();
            lvSuggestions.Items.Clear();
            // All items are added in one call while layout is suspended.
            lvSuggestions.Items.AddRange(lviList.ToArray());

            // neuen matching suchen
            if (matchingIndex >= 0)
            {
                // Selecting the row and fitting refreshes the map and chart; the overview image is
                // redrawn when the fit reports true.
                lvSuggestions.Items[matchingIndex].Selected = true;
                if (FitInSelectedSuggestions())
                {
                    this.suggestionsMapOverview1.UpdateImage();
                }
                lvSuggestions.EnsureVisible(matchingIndex);
            }
            else
            {
                // Index is still 0 here, because it is only set together with matchingIndex, so
                // the first row is selected.
                if (lvSuggestions.Items.Count > 0)
                {
                    lvSuggestions.Items[Index].Selected = true;
                    if (FitInSelectedSuggestions())
                    {
                        this.suggestionsMapOverview1.UpdateImage();
                    }
                    lvSuggestions.EnsureVisible(Index);
                }
            }
            lvSuggestions.ResumeLayout();
        }

        /// <summary>
        /// Saves the texts of the selected row before the rebuild, so InitializeSuggestions can
        /// find the same or a related suggestion again.
        /// </summary>
        void _SuggestionList_ListChanged()
        {
            if (lvSuggestions.SelectedItems.Count > 0)
            {
                ListViewItem lvi = lvSuggestions.SelectedItems[0];
                if (lvi != null)
                {
                    _OldMember = lvi.Text;
                    _NewOwner = lvi.SubItems[2].Text;
                    _OldOwner = lvi.SubItems[1].Text;
                }
            }

            InitializeSuggestions();
        }

        /// <summary>
        /// Removes the row at the same index the list reports, with feedback off; an active row
        /// behind the removed one moves up by one.
        /// </summary>
        void _SuggestionList_SuggestionRemoved(int index)
        {
            try
            {
                if (index < _ActiveSuggestionRow) _ActiveSuggestionRow--;
                _CancelMapFeedback = true;
                lvSuggestions.Items.RemoveAt(index);
                _CancelMapFeedback = false;
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Inserts a row for the new suggestion at its index. Example: active row 4 and an insert
        /// at 4 move the active row to 5, because the inserted row takes position 4.
        /// </summary>
        void _SuggestionList_SuggestionAdded(int index)
        {
            try
            {
                if (index <= _ActiveSuggestionRow) _ActiveSuggestionRow++;

                IDistrictSuggestion ids = _SuggestionList[index];
                ListViewItem lvi = GetListViewItem(index, ids);
                lvSuggestions.Items.Insert(index, lvi);
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Builds a row: text is the member's description, subitem 1 the from-owner name (or the
        /// not-matched text when FromOwner is negative), subitem 2 the to-owner name, subitem 3 the
        /// passed number. Other code reads subitems 1 and 2 as from and to owner.
        /// </summary>
        private ListViewItem GetListViewItem(int index, IDistrictSuggestion ids)
        {
            ListViewItem lvi = new ListViewItem();
            int ownerNameColumnIndex = _BaseLayer.OwnerLayer.Columns[_OwnerLayerDescriptionColumnKey].Index;
            lvi.Text = _BaseLayer.GetFormattedValue(_BaseLayer.GetObjectIndex(ids.MemberKey), _BaseLayer.Columns[_BaseLayerDescriptionColumnKey].Index);
            if (ids.FromOwner >= 0)
                lvi.SubItems.Add(_BaseLayer.OwnerLayer.GetFormattedValue(_BaseLayer.OwnerLayer.GetObjectIndex(ids.FromOwner), ownerNameColumnIndex));
            else
                lvi.SubItems.Add(DistrictManager.StringTable.Get("SuggestionNotMatched"));
            lvi.SubItems.Add(_BaseLayer.OwnerLayer.GetFormattedValue(_BaseLayer.OwnerLayer.GetObjectIndex(ids.ToOwner), ownerNameColumnIndex));
            lvi.SubItems.Add(index.ToString());
            return lvi;
        }

        /// <summary>
        /// Returns {lower value, difference, short label} for one chart row plus two segment
        /// colours. Sorting makes the first segment the smaller of the current and changed
        /// percentage, and the second the gap between them. Example: base 110 and change -15 give
        /// {95, 15}; with tolerances 5 and 20 the difference 10 selects ColorHigh, and the negative
        /// change selects _ColorGive for the top segment.
        /// </summary>
        private object[] GetChartValues(double baseValue, double currentValue, String label, out System.Drawing.Color[] colors)
        {
            List<double> doubled = new List<double>();
            doubled.Add(baseValue);
            doubled.Add(baseValue + currentValue);
            doubled.Sort(); // damit die richtige farbe draufkommt - immer abieigender eigenwert
            object[] valueline = new object[] { doubled[0], doubled[1] - doubled[0], null };
            colors = new System.Drawing.Color[2];
            double diff = baseValue - 100;
            double tol1 = _DistrictManager.Settings.Suggestions_InnerTolerance;
            double tol2 = _DistrictManager.Settings.Suggestions_OuterTolerance;
            // Deviation strictly below the inner tolerance counts as okay; equal to it falls into
            // high or low, and from the outer tolerance on into very high or very low.
            if (Math.Abs(diff) < tol1)
                colors[0] = _DistrictManager.Settings.Suggestions_ColorOkay;
            else
                if (diff > 0)
                {
                    if (Math.Abs(diff) < tol2)
                        colors[0] = _DistrictManager.Settings.Suggestions_ColorHigh;
                    else
                        colors[0] = _DistrictManager.Settings.Suggestions_ColorVeryHigh;
                }
                else
                {
                    if (Math.Abs(diff) < tol2)
                        colors[0] = _DistrictManager.Settings.Suggestions_ColorLow;
                    else
                        colors[0] = _DistrictManager.Settings.Suggestions_ColorVeryLow;
                }
            
            // For a gain, the top segment is the base colour lightened by 50 per channel, capped
            // at 255.
            if (currentValue < 0) colors[1] = _ColorGive;
            else
                colors[1] = Color.FromArgb(Math.Min(255, colors[0].R + 50), Math.Min(255, colors[0].G + 50), Math.Min(255, colors[0].B + 50));
            // Labels are cut to at most 13 characters for the axis.
            valueline[2] = GetShortString(label, 13);
            return valueline;
        }

        /// <summary>
        /// Gibt label so kurz wie möglich zurück
        /// </summary>
        /// <returns></returns>
        private object GetShortString(String s, int maxLength)
        {
            if (s.Length <= maxLength) return s;
            return s.Substring(0, maxLength - 6) + "..." + s.Substring(s.Length - 3, 3);
        }

        /// <summary>
        /// Also called directly with null arguments from the mouse, key and layer selection
        /// handlers. The first selected row's texts are always recorded; fitting, the chart and the
        /// values panel only run when feedback is allowed.
        /// </summary>
        private void lvSuggestions_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (lvSuggestions.SelectedItems.Count > 0)
                {
                    ListViewItem lvi = lvSuggestions.SelectedItems[0];
                    if (lvi != null)
                    {
                        _OldMember = lvi.Text;
                        _NewOwner = lvi.SubItems[2].Text;
                        _OldOwner = lvi.SubItems[1].Text;
                    }
                }

                if (!_CancelMapFeedback)
                {
                    if (FitInSelectedSuggestions())
                    {
                        this.suggestionsMapOverview1.UpdateImage();
                    }
                    if (lvSuggestions.SelectedIndices.Count > 0)
                    {
                        int[] rows = new int[lvSuggestions.SelectedIndices.Count];
                        lvSuggestions.SelectedIndices.CopyTo(rows, 0);
                        // The values panel gets all selected row indices, which are suggestion
                        // indices, plus the current description column keys.
                        suggestionsValues1.Init(_DistrictManager, _BaseLayer, _ColumnKeys, _DistrictBackend, _SuggestionList, rows, _BaseLayerDescriptionColumnKey, _OwnerLayerDescriptionColumnKey);
                    }
                    else
                        suggestionsValues1.Clear();
                }
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Selects and fits the chosen suggestions on the map. With no selection it returns true,
        /// which callers treat as a cue to redraw the overview image.
        /// </summary>
        private bool FitInSelectedSuggestions()
        {
            if (lvSuggestions.SelectedIndices.Count == 0)
            {
                return true;
            }
            int[] rows = new int[lvSuggestions.SelectedIndices.Count];
            lvSuggestions.SelectedIndices.CopyTo(rows, 0);
            // _ZoomChange decides whether this fit may change the zoom; it is cleared afterwards,
            // so later selections keep the zoom until Alt is held again.
            bool b = this._SuggestionList.SelectAndFit(rows, _ZoomChange);
            if (rows.Length > 0) _ZoomChange = false;

            if (lvSuggestions.SelectedIndices.Count > 0)
            {
                UpdateChartDataTable();
            }
            return b;
        }

        // Wenn man zwischen den Items wechselt und bei einem ist, der nicht mehr in den Extent passt, dann wird mit SelectedIndexChanged zwar die Karte gezoomt, aber es wird nix neu eingezeichnet!
        // Workaround: in mouseup und keyup prüfene und invalidate zeichnen.
        // bei mouseDown die Schnittstelle ausshalten!
        void lvSuggestions_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                _CancelMapFeedback = true;
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Ends the suppression started on mouse down and runs one full selection update; holding
        /// Alt lets this fit zoom again.
        /// </summary>
        void lvSuggestions_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                _CancelMapFeedback = false;
                if ((Control.ModifierKeys & Keys.Alt) == Keys.Alt) _ZoomChange = true;
                lvSuggestions_SelectedIndexChanged(this, null); // wg. zoomen
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Accepts every selected suggestion and then selects a row at the position of the last
        /// selected one. If that position is not followed by another row, the last row is selected
        /// instead; example: with 5 rows and position 4, row 4 is selected. The chart and overview
        /// are redrawn afterwards.
        /// </summary>
        private void btnAccept_Click(object sender, EventArgs e)
        {
            try
            {
                if (lvSuggestions.SelectedIndices.Count > 0)
                {
                    _ActiveSuggestionRow = lvSuggestions.SelectedIndices[lvSuggestions.SelectedIndices.Count - 1];
                    _SuggestionList.AcceptAllSelected();

                    if (lvSuggestions.Items.Count > (_ActiveSuggestionRow + 1))
                    {
                        lvSuggestions.Items[_ActiveSuggestionRow].Selected = true;
                        lvSuggestions.Items[_ActiveSuggestionRow].Focused = true;
                        lvSuggestions.EnsureVisible(_ActiveSuggestionRow);
                    }
                    else
                    {
                        if (lvSuggestions.Items.Count > 0)
                        {
                            _ActiveSuggestionRow = lvSuggestions.Items.Count - 1;
                            lvSuggestions.Items[lvSuggestions.Items.Count - 1].Selected = true;
                            lvSuggestions.Items[lvSuggestions.Items.Count - 1].Focused = true;
                            lvSuggestions.EnsureVisible(lvSuggestions.Items.Count - 1);
                        }
                    }
                    // chart aktualsieren
                    UpdateChartDataTable();
                    suggestionsMapOverview1.UpdateImage();
                }
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Toggles which owner the list focuses on. When more than one owner is active, the clicked
        /// owner is set active; when at most one is active, clicking the active owner calls
        /// SetActiveOwner(-3) and clears the highlight, and clicking another owner activates it.
        /// Afterwards at least one row is selected and the chart highlight is updated.
        /// </summary>
        void suggestionsMapOverview1_OwnerClicked(int ownerIndex)
        {
            try
            {
                if (_Closing) return;
                lvSuggestions.SuspendLayout();
                int ownersActive = 0;
                int owner = 0;
                if (this._BaseLayer.OwnerLayer != null)
                {
                    owner = _BaseLayer.OwnerLayer.ObjectCount;

                }
                for (int i = 0; i < owner; i++)
                {
                    // Counts owners the suggestion list reports as active, checked by object key.
                    if (_SuggestionList.IsOwnerActive(_BaseLayer.OwnerLayer.GetObjectKey(i)))
                    {
                        ownersActive++;
                    }
                }

                if (ownersActive > 1)
                {
                    _SuggestionList.SetActiveOwner(_BaseLayer.OwnerLayer.GetObjectKey(ownerIndex));
                    _ActiveOwnerIndex = ownerIndex;
                }
                else
                {
                    if (_SuggestionList.IsOwnerActive(_BaseLayer.OwnerLayer.GetObjectKey(ownerIndex)))
                    {
                        _SuggestionList.SetActiveOwner(-3);
                        _ActiveOwnerIndex = -1;
                    }
                    else
                    {
                        _SuggestionList.SetActiveOwner(_BaseLayer.OwnerLayer.GetObjectKey(ownerIndex));
                        _ActiveOwnerIndex = ownerIndex;
                    }
                }

                lvSuggestions.ResumeLayout();
                _CancelMapFeedback = false; // feedback wieder zulassen, damit mindestens eine blaue zeile..
                if (lvSuggestions.SelectedItems.Count == 0 && lvSuggestions.Items.Count > 0)
                {
                    _CancelMapFeedback = true;
                    // kein gültiges markieren - nimm die erste Zeile, dann wird mindestens eine angzeigt
                    lvSuggestions.Items[0].Selected = true;
                    _CancelMapFeedback = false;
                }

                UpdateChartDataTable();
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Sums the effect of all selected suggestions per owner and column, keyed
        /// "ownerKey-columnKey". The from owner loses each value and the to owner gains it.
        /// Example: two selected suggestions moving 100 and 50 in column A from owner 7 to owner 9
        /// give "7-A" = -150 and "9-A" = 150. No selection gives an empty dictionary.
        /// </summary>
        private Dictionary<String, double> GetSelectionChanges()
        {
            Dictionary<String, double> dict = new Dictionary<String, double>();

            if (this.lvSuggestions.SelectedIndices.Count == 0)
                return dict;
            for (int i = 0; i < this.lvSuggestions.SelectedIndices.Count; i++)
            {
                int index = this.lvSuggestions.SelectedIndices[i];
                if (index != -1)
                {
                    for (int c = 0; c < _ColumnKeys.Length; c++)
                    {
                        String member = _SuggestionList[index].FromOwner + "-" + _ColumnKeys[c];
                        double val = -1.0 * _SuggestionList[index].GetColumnValue(c);
                        if (dict.ContainsKey(member)) dict[member] += val;
                        else dict.Add(member, val);

                        member = _SuggestionList[index].ToOwner + "-" + _ColumnKeys[c];
                        val = _SuggestionList[index].GetColumnValue(c);
                        if (dict.ContainsKey(member)) dict[member] += val;
                        else dict.Add(member, val);
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// Rewrites every data row with the current percentage and the percentage change caused by
        /// the selection, and rebuilds all colour overrides, hatching the active owner's rows.
        /// Labels are taken over from the existing rows.
        /// </summary>
        private void UpdateChartDataTable()
        {
            Dictionary<String, double> SelectionChanges = GetSelectionChanges();
            int owner = 0;
            if (this._BaseLayer.OwnerLayer != null)
            {
                owner = _BaseLayer.OwnerLayer.ObjectCount;
            }

            // A different owner or key count means the table no longer fits, so it is rebuilt;
            // InitializeData then calls back here with a matching size.
            if (owner * (_ColumnKeys.Length + 1) != _DataTable.Rows.Count)
            {
                this.InitializeData();
                return;
            }

            int overrideIndex = 0;
            this.ultraChart1.Override.Overrides.Clear();
            for (int o = 0; o < owner; o++)
            {
                int ownerKey = _BaseLayer.OwnerLayer.GetObjectKey(o);
                for (int c = 0; c < _ColumnKeys.Length; c++)
                {
                    System.Drawing.Color[] colors = new Color[] { };
                    if (SelectionChanges.ContainsKey(ownerKey.ToString() + "-" + _ColumnKeys[c]))
                    {
                        // Example: value 1100, target 1000 and a selected change of -150 give base
                        // 110 and change -15 percent.
                        this._DataTable.Rows[overrideIndex].ItemArray = GetChartValues(
                            _SuggestionList.GetOwnerValue(ownerKey, c) / _SuggestionList.GetOwnerTarget(ownerKey, c) * 100.0,
                            SelectionChanges[ownerKey.ToString() + "-" + _ColumnKeys[c]] / _SuggestionList.GetOwnerTarget(ownerKey, c) * 100.0,
                            (String)_DataTable.Rows[overrideIndex].ItemArray[2], out colors);
                    }
                    else
                    {
                        this._DataTable.Rows[overrideIndex].ItemArray = GetChartValues(
                            _SuggestionList.GetOwnerValue(ownerKey, c) / _SuggestionList.GetOwnerTarget(ownerKey, c) * 100.0, 0.0,
                            (String)_DataTable.Rows[overrideIndex].ItemArray[2], out colors);
                    }

                    for (int i = 0; i < colors.Length; i++)
                    {
                        Infragistics.UltraChart.Resources.Appearance.Override ov = new Infragistics.UltraChart.Resources.Appearance.Override();
                        ov.Column = i; //maximal, mitte, minimal => 3 // jetzt 2
                        ov.Row = overrideIndex;
                        ov.Enabled = true;

                        // aktuell selektierte umranden.
                        int firstIndexRow = _ActiveOwnerIndex * (_ColumnKeys.Length + 1);
                        int maxIndexRow = (_ActiveOwnerIndex + 1) * (_ColumnKeys.Length + 1);
                        if (overrideIndex >= firstIndexRow && overrideIndex < maxIndexRow)
                        {
                            // outer bg color
                            Infragistics.UltraChart.Resources.Appearance.PaintElement pe = new Infragistics.UltraChart.Resources.Appearance.PaintElement(colors[i], Color.White);
                            pe.ElementType = Infragistics.UltraChart.Shared.Styles.PaintElementType.GradientBackground;
                            pe.Hatch = Infragistics.UltraChart.Shared.Styles.FillHatchStyle.WideUpwardDiagonal;
                            ov.PE = pe;
                        }
                        else
                        {
                            ov.PE = new Infragistics.UltraChart.Resources.Appearance.PaintElement(colors[i]);
                        }
                        ov.PE.FillOpacity = (byte)175;
                        this.ultraChart1.Override.Overrides.Add(ov);
                    }
                    // One step per data row; the extra step after the inner loop skips the
                    // separator row.
                    overrideIndex++;
                }
                overrideIndex++;
            }

            ResizeChart();
            this.ultraChart1.DataBind();
            this.ultraChart1.InvalidateLayers();
        }

        /// <summary>
        /// Gives each table row 10 pixels of chart width. Example: 8 owners with two keys make 24
        /// rows, so a 200 pixel panel gets a 290 pixel chart, while a 300 pixel panel is filled.
        /// </summary>
        private void ResizeChart()
        {
            int perfectwidth = this._DataTable.Rows.Count * 10;
            if (pnlChart.Width > perfectwidth)
            {
                ultraChart1.Width = pnlChart.Width;
            }
            else
            {
                ultraChart1.Width = perfectwidth + 50;
            }
        }

        /// <summary>
        /// Right accepts as in the map handler. Feedback is switched off for every key, so arrow
        /// navigation does not refit on each step; KeyUp then runs the update once.
        /// </summary>
        private void lvSuggestions_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.Right)
                {
                    btnAccept_Click(this, null);
                    e.Handled = true;
                }
                _CancelMapFeedback = true;
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Puts focus back into the list after each resize, so arrow keys reach it.
        /// </summary>
        private void frmSuggestions_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                lvSuggestions.Focus();
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Mirror of MouseUp for the keyboard: feedback on, Alt allows zooming, one full selection
        /// update.
        /// </summary>
        private void lvSuggestions_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                _CancelMapFeedback = false;
                if ((Control.ModifierKeys & Keys.Alt) == Keys.Alt) _ZoomChange = true;
                lvSuggestions_SelectedIndexChanged(this, null);
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Maps the clicked chart row back to its owner group and treats it like a click on that
        /// owner in the overview. Example: with two keys, row 7 gives 7 / 3 = owner 2.
        /// </summary>
        private void ultraChart1_ChartDataClicked(object sender, Infragistics.UltraChart.Shared.Events.ChartDataEventArgs e)
        {
            try
            {
                int owner = e.DataRow / (_ColumnKeys.Length + 1);
                this.suggestionsMapOverview1_OwnerClicked(owner);
                suggestionsMapOverview1.UpdateImage();
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private void splitContainer1_Panel1_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                if (lvSuggestions != null && lvSuggestions.Columns.Count == 3)
                {
                    int maxWidth = lvSuggestions.Width - (2 * SystemInformation.Border3DSize.Width + SystemInformation.VerticalScrollBarWidth);
                    lvSuggestions.Columns[0].Width = Math.Max(40, (int)(maxWidth * 0.4));
                    int dividable = maxWidth - lvSuggestions.Columns[0].Width;
                    lvSuggestions.Columns[1].Width = Math.Max(30, dividable / 2);
                    dividable -= lvSuggestions.Columns[1].Width;
                    lvSuggestions.Columns[2].Width = Math.Max(30, dividable);
                }
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Opens the preferences dialog with the current settings and writes the results back on
        /// OK. Colours are shown opaque and stored with alpha 195, and the two tolerances are
        /// sorted so the inner one is never larger than the outer. Example: entries 20 and 5 store
        /// inner 5 and outer 20.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            try
            {
                frmSuggestionPreferences fsp = new frmSuggestionPreferences(_BaseLayer);
                fsp.VeryHigh = System.Drawing.Color.FromArgb(255, _DistrictManager.Settings.Suggestions_ColorVeryHigh);
                fsp.High = System.Drawing.Color.FromArgb(255, _DistrictManager.Settings.Suggestions_ColorHigh);
                fsp.Okay = System.Drawing.Color.FromArgb(255, _DistrictManager.Settings.Suggestions_ColorOkay);
                fsp.Low = System.Drawing.Color.FromArgb(255, _DistrictManager.Settings.Suggestions_ColorLow);
                fsp.VeryLow = System.Drawing.Color.FromArgb(255, _DistrictManager.Settings.Suggestions_ColorVeryLow);
                fsp.Mark = _DistrictManager.Settings.Suggestions_ColorSelected;
                fsp.FirstTolerance = _DistrictManager.Settings.Suggestions_InnerTolerance;
                fsp.SecondTolerance = _DistrictManager.Settings.Suggestions_OuterTolerance;
                fsp.KeepZoomSetting = _DistrictManager.Settings.Suggestions_KeepZoom;
                fsp.MapDimm = _DistrictManager.Settings.Suggestions_Fade;
                fsp.BaseLayerColumnKey = _BaseLayerDescriptionColumnKey;
                fsp.OwnerLayerColumnKey = _OwnerLayerDescriptionColumnKey;
                fsp.ShowNeutralSuggestions = _DistrictManager.Settings.Suggestions_ShowNeutral;
                if (fsp.ShowDialog(this) == DialogResult.OK)
                {
                    _DistrictManager.Settings.BeginUpdate();
                    _DistrictManager.Settings.Suggestions_ColorVeryHigh = System.Drawing.Color.FromArgb(195, fsp.VeryHigh);
                    _DistrictManager.Settings.Suggestions_ColorHigh = System.Drawing.Color.FromArgb(195, fsp.High);
                    _DistrictManager.Settings.Suggestions_ColorOkay = System.Drawing.Color.FromArgb(195, fsp.Okay);
                    _DistrictManager.Settings.Suggestions_ColorLow = System.Drawing.Color.FromArgb(195, fsp.Low);
                    _DistrictManager.Settings.Suggestions_ColorVeryLow = System.Drawing.Color.FromArgb(195, fsp.VeryLow);
                    _DistrictManager.Settings.Suggestions_ColorSelected = fsp.Mark;
                    _DistrictManager.Settings.Suggestions_InnerTolerance = System.Math.Min(fsp.FirstTolerance, fsp.SecondTolerance);
                    _DistrictManager.Settings.Suggestions_OuterTolerance = System.Math.Max(fsp.FirstTolerance, fsp.SecondTolerance);
                    _DistrictManager.Settings.Suggestions_KeepZoom = fsp.KeepZoomSetting;
                    _DistrictManager.Settings.Suggestions_Fade = (byte)fsp.MapDimm;
                    // The suggestions are only recalculated when the show-neutral option actually
                    // changed.
                    bool recalculate = (fsp.ShowNeutralSuggestions != _DistrictManager.Settings.Suggestions_ShowNeutral);
                    _DistrictManager.Settings.Suggestions_ShowNeutral = fsp.ShowNeutralSuggestions;
                    _DistrictManager.Settings.EndUpdate();
                    _BaseLayerDescriptionColumnKey = fsp.BaseLayerColumnKey;
                    _OwnerLayerDescriptionColumnKey = fsp.OwnerLayerColumnKey;

                    if (recalculate)
                        _SuggestionList.Recalculate();

                    // List, chart bars, overview and map are rebuilt because the colours,
                    // tolerances and description columns they use may have changed.
                    InitializeSuggestions();
                    InitializeData(); // das sind die balken im chart. wenn die einstellungen im config geändert werden, müssen die auch aktualisiert werden.
                    suggestionsMapOverview1.UpdateImage();
                    layoutControl1.RefreshLayout();
                }
                fsp.Dispose();
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Builds a tooltip for the cell under the mouse: the member's values for column 0, or the
        /// from-owner and to-owner values for columns 1 and 2. Text is only rebuilt when the row or
        /// column changes.
        /// </summary>
        private void lvSuggestions_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                ListViewItem lvi = lvSuggestions.GetItemAt(e.X, e.Y);
                int ColumnIndex = this.GetListviewColumn(e.X);
                if (lvi != null)
                {
                    // toolTip-flimmern entfernen und nur bei anderer zeile und spalte ausgeben
                    if (lvi.Index == _LastToolTipIndex && ColumnIndex == this._LastColumnIndex) return;

                    _LastToolTipIndex = lvi.Index;
                    _LastColumnIndex = ColumnIndex;


                    StringBuilder sb = new StringBuilder();
                    IDistrictSuggestion ids = _SuggestionList[lvi.Index];
                    switch (ColumnIndex)
                    {
                        case 0:
                            sb.AppendLine(_BaseLayer.GetFormattedValue(_BaseLayer.GetObjectIndex(ids.MemberKey),
                                _BaseLayer.Columns[_BaseLayerDescriptionColumnKey].Index) + ":");
                            for (int i = 0; i < _ColumnKeys.Length; i++)
                                sb.AppendLine(_BaseLayer.Columns[_ColumnKeys[i]].Name + ": " +
                                    _SuggestionList[lvi.Index].GetColumnValue(i).ToString("N" + _MapLayer.Layer.Columns[_ColumnKeys[i]].DecimalPlaces));
                            break;
                        case 1:
                            // A negative FromOwner has no owner row, so only the not-matched text
                            // is shown.
                            if (ids.FromOwner < 0)
                                sb.AppendLine(DistrictManager.StringTable.Get("SuggestionNotMatched"));
                            else
                            {
                                sb.AppendLine(_BaseLayer.OwnerLayer.GetFormattedValue(_BaseLayer.OwnerLayer.GetObjectIndex(ids.FromOwner),
                                    _BaseLayer.OwnerLayer.Columns[_OwnerLayerDescriptionColumnKey].Index) + ":");
                                for (int i = 0; i < _ColumnKeys.Length; i++)
                                    sb.AppendLine(_BaseLayer.OwnerLayer.Columns[_ColumnKeys[i]].Name + ": " +
                                        _BaseLayer.OwnerLayer.GetFormattedValue(_BaseLayer.OwnerLayer.GetObjectIndex(ids.FromOwner), _BaseLayer.OwnerLayer.Columns[_ColumnKeys[i]].Index));
                            }
                            break;
                        case 2:
                            sb.AppendLine(_BaseLayer.OwnerLayer.GetFormattedValue(_BaseLayer.OwnerLayer.GetObjectIndex(ids.ToOwner),
                                _BaseLayer.OwnerLayer.Columns[_OwnerLayerDescriptionColumnKey].Index) + ":");
                            for (int i = 0; i < _ColumnKeys.Length; i++)
                                sb.AppendLine(_BaseLayer.OwnerLayer.Columns[_ColumnKeys[i]].Name + ": " +
                                    _BaseLayer.OwnerLayer.GetFormattedValue(_BaseLayer.OwnerLayer.GetObjectIndex(ids.ToOwner), _BaseLayer.OwnerLayer.Columns[_ColumnKeys[i]].Index));
                            break;
                    }
                    String tooltipText = sb.ToString();
                    // The tooltip is only set again when its text differs from the current one.
                    if (toolTip1.GetToolTip(lvSuggestions) != tooltipText)
                        toolTip1.SetToolTip(lvSuggestions, tooltipText);
                }
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// 0, 1 oder 2 => Batchwahl, Zugang oder Abgang
        /// </summary>
        /// <param name="xpos"></param>
        /// <returns></returns>
        private int GetListviewColumn(int xpos)
        {
            if (xpos < lvSuggestions.Columns[0].Width)
                return 0;
            else
            {
                if (xpos < (lvSuggestions.Columns[0].Width + lvSuggestions.Columns[1].Width))
                    return 1;
                else
                    return 2;
            }
        }

        /// <summary>
        /// Opens the values dialog modally for all selected rows; without a selection nothing
        /// happens.
        /// </summary>
        private void eigenschaftenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (lvSuggestions.SelectedIndices.Count == 0) return;
                int[] rows = new int[lvSuggestions.SelectedIndices.Count];
                lvSuggestions.SelectedIndices.CopyTo(rows, 0);
                using (frmSuggestionsValues fsv = new frmSuggestionsValues(_DistrictManager, _BaseLayer, _ColumnKeys, _DistrictBackend, _SuggestionList, rows, _BaseLayerDescriptionColumnKey, _OwnerLayerDescriptionColumnKey))
                    fsv.ShowDialog(this);
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// The checkbox shows or collapses the panel holding the values control.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (checkBox1.Checked)
                {
                    splitContainer4.Panel2Collapsed = false;
                }
                else
                {
                    splitContainer4.Panel2Collapsed = true;
                }
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Replaces the chart's invalid-data display with a waiting message from the string table.
        /// </summary>
        private void ultraChart1_InvalidDataReceived(object sender, Infragistics.UltraChart.Shared.Events.ChartDataInvalidEventArgs e)
        {
            e.LabelStyle.FontColor = SystemColors.Control;
            e.LabelStyle.Font = new Font("Courier New", 24);
            e.Text = DistrictManager.StringTable.Get("Suggestions_ChartWaitingForData");
        }

        private void lvSuggestions_MouseClick(object sender, MouseEventArgs e)
        {
            // Sicherheitscode, falls wir auf einem leeren Eintrag klicken, wird die Karte noch nicht richtig aktualisiert.
            Point mousePosition = Control.MousePosition;
            // The cursor position is taken from the screen and converted to list coordinates to
            // test whether an item was hit.
            mousePosition = lvSuggestions.PointToClient(mousePosition);
            if (lvSuggestions.GetItemAt(mousePosition.X, mousePosition.Y) == null)
            {
                lvSuggestions.Refresh();
            }
        }

        private void btnDeleteSlideshow_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Navigation element indices collapsed in Load, expanded again in FormClosing.
        /// </summary>
        List<int> _ClosedControls = new List<int>();

        /// <summary>
        /// Collapses every navigation element that is not a map, remembering its index, and adds
        /// the overview map and the suggestion panel right after the last map element. An external
        /// navigation state is set under the manager's Guid, and FormClosing resets it.
        /// </summary>
        private void frmSuggestions_Load(object sender, EventArgs e)
        {
            int placetobe = 0;
            for (int i = 0; i < GuiComponentAccessor.Instance.Navigation.ElementCount; i++)
            {
                if (GuiComponentAccessor.Instance.Navigation.GetElementType(i) == NavigationElementType.Map)
                {
                    placetobe = i;
                }
                else
                {
                    _ClosedControls.Add(i);
                    GuiComponentAccessor.Instance.Navigation.Expand(i, false);
                }
            }
            GuiComponentAccessor.Instance.Navigation.SetExternalNavigationState(DistrictManager.Guid + ":SuggestionList");
            GuiComponentAccessor.Instance.Navigation.Add(suggestionsMapOverview1, DistrictManager.Guid + ":SuggestionMapOverview", DistrictManager.StringTable.Get("SuggestionMap"), placetobe + 1, null);
            GuiComponentAccessor.Instance.Navigation.Add(panel1, DistrictManager.Guid + ":Suggestions", DistrictManager.StringTable.Get("Suggestions"), placetobe + 1, null);
        }

    }
}
