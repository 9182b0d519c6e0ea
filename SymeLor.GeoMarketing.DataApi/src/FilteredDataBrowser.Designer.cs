using System.Windows.Forms;

using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinTabControl;

namespace SymeLor.GeoMarketing.DataApi
{
	/// <summary>
	/// The designer part of the data browser: four tab pages (0 objects, 1 summary, 2 chart,
	/// 3 report) and the toolbars with the tools the other parts of the class find by key.
	/// </summary>
	partial class FilteredDataBrowser
	{
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
			this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.ultraTabPageControl4 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.fpObjects = new FarPoint.Win.Spread.FpSpread();
			this.fpObjects_Sheet1 = new FarPoint.Win.Spread.SheetView();
			this.fpStatistics = new FarPoint.Win.Spread.FpSpread();
			this.fpStatistics_Sheet1 = new FarPoint.Win.Spread.SheetView();
			this.panel1 = new System.Windows.Forms.Panel();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.ultraChart1 = new Infragistics.Win.UltraWinChart.UltraChart();
			this.panel2 = new System.Windows.Forms.Panel();
			this.pdfPageView1 = new O2S.Components.PDFView4NET.PDFPageView();
			this.pdfDocument1 = new O2S.Components.PDFView4NET.PDFDocument(this.components);
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.saveFileDialog2 = new System.Windows.Forms.SaveFileDialog();
			this.printDialog1 = new System.Windows.Forms.PrintDialog();
			this.loadReportSettings = new System.Windows.Forms.OpenFileDialog();
			this.saveReportSettings = new System.Windows.Forms.SaveFileDialog();
			this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
			this.FilteredDataBrowser_Fill_Panel = new System.Windows.Forms.Panel();
			this._FilteredDataBrowser_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._FilteredDataBrowser_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._FilteredDataBrowser_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._FilteredDataBrowser_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this.ultraTabControl1.SuspendLayout();
			this.FilteredDataBrowser_Fill_Panel.SuspendLayout();
			this.SuspendLayout();
			//
			// ultraTabPageControl1: the objects
			//
			this.fpObjects.Dock = System.Windows.Forms.DockStyle.Fill;
			this.fpObjects.Name = "fpObjects";
			this.fpObjects.Sheets.Add(this.fpObjects_Sheet1);
			this.fpObjects.Resize += new System.EventHandler(this.fpObjects_Resize);
			this.fpObjects.ColumnDragMoveCompleted += new FarPoint.Win.Spread.DragMoveCompletedEventHandler(this.fpObjects_ColumnDragMoveCompleted);
			this.fpObjects.SelectionChanged += new FarPoint.Win.Spread.SelectionChangedEventHandler(this.fpObjects_SelectionChanged);
			this.ultraTabPageControl1.Controls.Add(this.fpObjects);
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			//
			// ultraTabPageControl2: the summary, with the description of the chosen group above it
			//
			this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox1.Multiline = true;
			this.textBox1.ReadOnly = true;
			this.textBox1.Name = "textBox1";
			this.panel1.Controls.Add(this.textBox1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Height = 48;
			this.panel1.Name = "panel1";
			this.fpStatistics.Dock = System.Windows.Forms.DockStyle.Fill;
			this.fpStatistics.Name = "fpStatistics";
			this.fpStatistics.Sheets.Add(this.fpStatistics_Sheet1);
			this.ultraTabPageControl2.Controls.Add(this.fpStatistics);
			this.ultraTabPageControl2.Controls.Add(this.panel1);
			this.ultraTabPageControl2.Name = "ultraTabPageControl2";
			//
			// ultraTabPageControl3: the chart
			//
			this.ultraChart1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ultraChart1.Name = "ultraChart1";
			this.ultraTabPageControl3.Controls.Add(this.ultraChart1);
			this.ultraTabPageControl3.Name = "ultraTabPageControl3";
			//
			// ultraTabPageControl4: the report
			//
			this.pdfPageView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pdfPageView1.Name = "pdfPageView1";
			this.pdfPageView1.PageNumberChanged += new System.EventHandler<System.EventArgs>(this.pdfPageView1_PageNumberChanged);
			this.panel2.Controls.Add(this.pdfPageView1);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Name = "panel2";
			this.ultraTabPageControl4.Controls.Add(this.panel2);
			this.ultraTabPageControl4.Name = "ultraTabPageControl4";
			//
			// ultraTabControl1
			//
			UltraTab ultraTab1 = new UltraTab("Objects", "Objects");
			UltraTab ultraTab2 = new UltraTab("Statistics", "Statistics");
			UltraTab ultraTab3 = new UltraTab("Chart", "Chart");
			UltraTab ultraTab4 = new UltraTab("Report", "Report");
			ultraTab1.TabPage = this.ultraTabPageControl1;
			ultraTab2.TabPage = this.ultraTabPageControl2;
			ultraTab3.TabPage = this.ultraTabPageControl3;
			ultraTab4.TabPage = this.ultraTabPageControl4;
			this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl3);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl4);
			this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
			this.ultraTabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ultraTabControl1.Name = "ultraTabControl1";
			this.ultraTabControl1.Style = UltraTabControlStyle.Wizard;
			this.ultraTabControl1.Tabs.AddRange(new UltraTab[] { ultraTab1, ultraTab2, ultraTab3, ultraTab4 });
			this.ultraTabControl1.SelectedTabChanged += new SelectedTabChangedEventHandler(this.ultraTabControl1_SelectedTabChanged);
			//
			// dialogs
			//
			this.saveFileDialog1.DefaultExt = "pdf";
			this.saveFileDialog1.Filter = "PDF (*.pdf)|*.pdf";
			this.saveFileDialog2.DefaultExt = "xls";
			this.saveFileDialog2.Filter = "Excel (*.xls)|*.xls";
			this.loadReportSettings.DefaultExt = "xml";
			this.loadReportSettings.Filter = "XML (*.xml)|*.xml";
			this.saveReportSettings.DefaultExt = "xml";
			this.saveReportSettings.Filter = "XML (*.xml)|*.xml";
			//
			// ultraToolbarsManager1: the tools
			//
			this.ultraToolbarsManager1.DockWithinContainer = this;
			LabelTool labelLayer = new LabelTool("LabelLayer");
			ComboBoxTool layerCombo = new ComboBoxTool("LayerCombo");
			LabelTool labelGroup = new LabelTool("LabelGroup");
			ComboBoxTool groupCombo = new ComboBoxTool("GroupCombo");
			LabelTool labelCompare = new LabelTool("LabelCompare");
			ComboBoxTool compareCombo = new ComboBoxTool("CompareCombo");
			layerCombo.DropDownStyle = Infragistics.Win.DropDownStyle.DropDownList;
			groupCombo.DropDownStyle = Infragistics.Win.DropDownStyle.DropDownList;
			compareCombo.DropDownStyle = Infragistics.Win.DropDownStyle.DropDownList;
			layerCombo.SharedProps.Width = 200;
			groupCombo.SharedProps.Width = 200;
			compareCombo.SharedProps.Width = 200;
			PopupMenuTool view = new PopupMenuTool("View");
			PopupMenuTool chartType = new PopupMenuTool("ChartType");
			PopupMenuTool settings = new PopupMenuTool("Settings");
			PopupMenuTool listComponents = new PopupMenuTool("ListComponents");
			PopupMenuTool summaryComponents = new PopupMenuTool("SummaryComponents");
			PopupMenuTool chartComponents = new PopupMenuTool("ChartComponents");
			StateButtonTool viewObjects = new StateButtonTool("ViewObjects", "View");
			StateButtonTool viewStatistics = new StateButtonTool("ViewStatistics", "View");
			StateButtonTool viewChart = new StateButtonTool("ViewChart", "View");
			StateButtonTool viewReport = new StateButtonTool("ViewReport", "View");
			StateButtonTool chartBar = new StateButtonTool("ChartBar", "ChartType");
			StateButtonTool chartPie = new StateButtonTool("ChartPie", "ChartType");
			StateButtonTool chartScatter = new StateButtonTool("ChartScatter", "ChartType");
			StateButtonTool chartWhisker = new StateButtonTool("ChartWhisker", "ChartType");
			StateButtonTool chartDistribution = new StateButtonTool("ChartDistribution", "ChartType");
			StateButtonTool chartRange = new StateButtonTool("ChartRange", "ChartType");
			StateButtonTool reportChart = new StateButtonTool("ReportChart");
			StateButtonTool reportSummary = new StateButtonTool("ReportSummary");
			StateButtonTool reportList = new StateButtonTool("ReportList");
			StateButtonTool reportMap = new StateButtonTool("ReportMap");
			ButtonTool reportView = new ButtonTool("ReportView");
			ButtonTool addColumnGroup = new ButtonTool("AddColumnGroup");
			ButtonTool customizeGroups = new ButtonTool("CustomizeGroups");
			ButtonTool filter = new ButtonTool("Filter");
			ButtonTool filterDelete = new ButtonTool("FilterDelete");
			ButtonTool removeSelectedObjects = new ButtonTool("RemoveSelectedObjects");
			ButtonTool transferObjects = new ButtonTool("TransferObjects");
			ButtonTool fitInMap = new ButtonTool("FitInMap");
			ButtonTool selectInMap = new ButtonTool("SelectInMap");
			ButtonTool showInMap = new ButtonTool("ShowInMap");
			ButtonTool print = new ButtonTool("Print");
			ButtonTool openDnBPage = new ButtonTool("OpenDnBPage");
			ButtonTool first = new ButtonTool("First");
			ButtonTool previous = new ButtonTool("Previous");
			TextBoxTool pageNumber = new TextBoxTool("PageNumber");
			LabelTool pagesCount = new LabelTool("PagesCount");
			ButtonTool next = new ButtonTool("Next");
			ButtonTool last = new ButtonTool("Last");
			ButtonTool zoomIn = new ButtonTool("ZoomIn");
			ButtonTool zoomOut = new ButtonTool("ZoomOut");
			ComboBoxTool pageZoom = new ComboBoxTool("PageZoom");
			ButtonTool save = new ButtonTool("Save");
			pageNumber.SharedProps.Width = 40;
			pageZoom.SharedProps.Width = 100;
			reportChart.Checked = true;
			reportSummary.Checked = true;
			reportList.Checked = true;
			reportMap.Checked = true;
			this.ultraToolbarsManager1.Tools.AddRange(new ToolBase[] {
				labelLayer, layerCombo, labelGroup, groupCombo, labelCompare, compareCombo,
				view, chartType, settings, listComponents, summaryComponents, chartComponents,
				viewObjects, viewStatistics, viewChart, viewReport,
				chartBar, chartPie, chartScatter, chartWhisker, chartDistribution, chartRange,
				reportChart, reportSummary, reportList, reportMap, reportView,
				addColumnGroup, customizeGroups, filter, filterDelete, removeSelectedObjects, transferObjects,
				fitInMap, selectInMap, showInMap, print, openDnBPage,
				first, previous, pageNumber, pagesCount, next, last, zoomIn, zoomOut, pageZoom, save });
			view.Tools.AddToolRange(new string[] { "ViewObjects", "ViewStatistics", "ViewChart", "ViewReport" });
			chartType.Tools.AddToolRange(new string[] { "ChartBar", "ChartPie", "ChartScatter", "ChartWhisker", "ChartDistribution", "ChartRange" });
			settings.Tools.AddToolRange(new string[] { "ReportSummary", "ReportChart", "ReportList", "ReportMap", "ReportView" });
			//
			// the toolbars
			//
			UltraToolbar dataToolbar = new UltraToolbar("DataBrowser");
			dataToolbar.DockedColumn = 0;
			dataToolbar.DockedRow = 0;
			dataToolbar.Text = "DataBrowser";
			UltraToolbar pdfToolbar = new UltraToolbar("PDFNavi");
			pdfToolbar.DockedColumn = 0;
			pdfToolbar.DockedRow = 1;
			pdfToolbar.Text = "PDFNavi";
			this.ultraToolbarsManager1.Toolbars.AddRange(new UltraToolbar[] { dataToolbar, pdfToolbar });
			dataToolbar.Tools.AddToolRange(new string[] {
				"View", "LabelLayer", "LayerCombo", "LabelGroup", "GroupCombo", "LabelCompare", "CompareCombo",
				"ChartType", "Settings", "ListComponents", "SummaryComponents", "ChartComponents",
				"AddColumnGroup", "CustomizeGroups", "Filter", "FilterDelete", "RemoveSelectedObjects", "TransferObjects",
				"FitInMap", "SelectInMap", "ShowInMap", "Print", "OpenDnBPage" });
			pdfToolbar.Tools.AddToolRange(new string[] {
				"First", "Previous", "PageNumber", "PagesCount", "Next", "Last", "ZoomIn", "ZoomOut", "PageZoom", "Save" });
			this.ultraToolbarsManager1.ToolClick += new ToolClickEventHandler(this.ultraToolbarsManager1_ToolClick);
			this.ultraToolbarsManager1.ToolKeyUp += new ToolKeyEventHandler(this.ultraToolbarsManager1_ToolKeyUp);
			this.ultraToolbarsManager1.ToolValueChanged += new ToolEventHandler(this.ultraToolbarsManager1_ToolValueChanged);
			//
			// FilteredDataBrowser_Fill_Panel and the dock areas
			//
			this.FilteredDataBrowser_Fill_Panel.Controls.Add(this.ultraTabControl1);
			this.FilteredDataBrowser_Fill_Panel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.FilteredDataBrowser_Fill_Panel.Name = "FilteredDataBrowser_Fill_Panel";
			this._FilteredDataBrowser_Toolbars_Dock_Area_Left.DockedPosition = DockedPosition.Left;
			this._FilteredDataBrowser_Toolbars_Dock_Area_Left.Name = "_FilteredDataBrowser_Toolbars_Dock_Area_Left";
			this._FilteredDataBrowser_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1;
			this._FilteredDataBrowser_Toolbars_Dock_Area_Right.DockedPosition = DockedPosition.Right;
			this._FilteredDataBrowser_Toolbars_Dock_Area_Right.Name = "_FilteredDataBrowser_Toolbars_Dock_Area_Right";
			this._FilteredDataBrowser_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1;
			this._FilteredDataBrowser_Toolbars_Dock_Area_Top.DockedPosition = DockedPosition.Top;
			this._FilteredDataBrowser_Toolbars_Dock_Area_Top.Name = "_FilteredDataBrowser_Toolbars_Dock_Area_Top";
			this._FilteredDataBrowser_Toolbars_Dock_Area_Top.ToolbarsManager = this.ultraToolbarsManager1;
			this._FilteredDataBrowser_Toolbars_Dock_Area_Bottom.DockedPosition = DockedPosition.Bottom;
			this._FilteredDataBrowser_Toolbars_Dock_Area_Bottom.Name = "_FilteredDataBrowser_Toolbars_Dock_Area_Bottom";
			this._FilteredDataBrowser_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1;
			//
			// FilteredDataBrowser
			//
			this.Controls.Add(this.FilteredDataBrowser_Fill_Panel);
			this.Controls.Add(this._FilteredDataBrowser_Toolbars_Dock_Area_Left);
			this.Controls.Add(this._FilteredDataBrowser_Toolbars_Dock_Area_Right);
			this.Controls.Add(this._FilteredDataBrowser_Toolbars_Dock_Area_Bottom);
			this.Controls.Add(this._FilteredDataBrowser_Toolbars_Dock_Area_Top);
			this.Name = "FilteredDataBrowser";
			this.Size = new System.Drawing.Size(800, 600);
			this.ultraTabControl1.ResumeLayout(false);
			this.FilteredDataBrowser_Fill_Panel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
