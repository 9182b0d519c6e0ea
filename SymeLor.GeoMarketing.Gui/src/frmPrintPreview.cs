/*
 * Shows a print preview window with a toolbar for either a layout document or a layer table
 * document. One SetPrintDocument overload hands the document to the PrintPreviewControl, sets tool
 * visibility, title and tooltips, and records the page limits that the handlers read later.
 * Toolbar clicks go through ultraToolbarsManager1_ToolClick to printing, the show-all toggle or a
 * zoom level. The page selector moves the preview's StartPage, or in show-all mode picks a whole
 * sheet grid for layouts. _ToolClickEventEnabled is turned off while the zoom menu's checkmarks
 * are rewritten, so that rewriting them does not count as a user click.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

using Infragistics.Win;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Api;

using SymeLor.GeoMarketing.Shared;
using FarPoint.Win.Spread;

using SymeLor.GeoMarketing.Gui;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// This form encapsulates a PrintPreviewControl and adds a toolbar.
	/// </summary>
	internal class frmPrintPreview : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PrintPreviewControl printPreviewControl1;
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ultraToolbarsManager1;
		private System.Windows.Forms.Panel frmPreview_Fill_Panel;
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmPreview_Toolbars_Dock_Area_Left;
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmPreview_Toolbars_Dock_Area_Right;
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmPreview_Toolbars_Dock_Area_Top;
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmPreview_Toolbars_Dock_Area_Bottom;
		private System.Windows.Forms.ImageList imageList1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.NumericUpDown numUpDownPages;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Only one SetPrintDocument overload fills each of these two fields. Every branch tests
		/// _LayoutPrintDocument first, so if both were set, the layout document would win.
		/// </summary>
		private SymeLor.GeoMarketing.Api.LayoutPrintDocument _LayoutPrintDocument;
		private LayerTablePrintDocument _LayerTablePrintDocument;
		/// <summary>
		/// These are the bounds that numUpDownPages_TextChanged enforces on typed text. Both stay 0
		/// until a SetPrintDocument overload runs.
		/// </summary>
		private int _MinPage;
		private int _MaxPage;
		/// <summary>
		/// These are parallel per-sheet grid sizes, indexed together and filled only by the layout
		/// overload, so they stay null for table documents.
		/// </summary>
		private int[] _RowsPerPage;
		private int[] _ColumnsPerPage;
		private Label lbPageCount;
		/// <summary>
		/// It starts false and is set true at the end of the constructor, so ToolClick ignores
		/// clicks until then.
		/// </summary>
		private bool _ToolClickEventEnabled;

		public frmPrintPreview()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			ultraToolbarsManager1.Style = GuiConstants.ContextMenuStyle;
			// The image indexes must follow the order of the images in imageList1.
			ultraToolbarsManager1.Tools["Print"].SharedProps.AppearancesSmall.Appearance.Image  = imageList1.Images[0];
			ultraToolbarsManager1.Tools["ShowAllPages"].SharedProps.AppearancesSmall.Appearance.Image  = imageList1.Images[1];
			ultraToolbarsManager1.Tools["Zoom"].SharedProps.AppearancesSmall.Appearance.Image  = imageList1.Images[2];

			ultraToolbarsManager1.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(ultraToolbarsManager1_ToolClick);
			ultraToolbarsManager1.BeforeToolDropdown += new BeforeToolDropdownEventHandler(ultraToolbarsManager1_BeforeToolDropdown);
			
			// Overrides the designer value so the first page fits the window when the form opens.
			printPreviewControl1.AutoZoom = true;
			// The control fills frmPreview_Fill_Panel, which in turn fills the form between the
			// toolbar dock areas.
			printPreviewControl1.Dock = DockStyle.Fill;
			numUpDownPages.ValueChanged  += new EventHandler(numUpDownPages_ValueChanged);
			// Typed text is checked in TextChanged; ValueChanged only sees values inside the
			// selector's Minimum..Maximum.
			numUpDownPages.TextChanged += new EventHandler(numUpDownPages_TextChanged);

			Icon  = Skin.Instance.GetApplicationIcon();
			label1.Text = GuiManager.StringTable.Get("str_Page");

			_ToolClickEventEnabled = true;
		}

		public void SetPrintDocument(LayoutPrintDocument lpd)
		{
			printPreviewControl1.Document = lpd;
			printPreviewControl1.Document.EndPrint += new PrintEventHandler(Document_EndPrint);

			// Example: RowsPerPage {1,1} and ColumnsPerPage {1,2}. No row count exceeds 1, so the
			// column loop runs, finds the 2, and the show-all tool is shown.
			bool bShowAllPages = false;
			// The show-all button is offered only when some sheet spans more than one row or
			// column.
			foreach (Int32 iRow in lpd.RowsPerPage)
			{
				if (iRow > 1)
				{
					bShowAllPages = true;
					break;
				}
			}

			if (!bShowAllPages)
			{
				foreach (Int32 iColumn in lpd.ColumnsPerPage)
				{
					if (iColumn > 1)
					{
						bShowAllPages = true;
						break;
					}
				}
			}

			ultraToolbarsManager1.Tools["ShowAllPages"].SharedProps.Visible  = bShowAllPages;
			// The selector and its label are hidden in the designer and appear only through these
			// toolbar tools, so a one-page document shows no page selector.
			ultraToolbarsManager1.Tools["Page"].SharedProps.Visible  = (lpd.PageCount > 1);
			ultraToolbarsManager1.Tools["LabelPage"].SharedProps.Visible  = (lpd.PageCount > 1);
			
			// The title is the localized caption followed by the printer name in parentheses, and
			// the Print tooltip ends with the same printer name.
			Text  = GuiManager.StringTable.Get("PrintPreviewDlg_Title") + @" (" + lpd.PrinterSettings.PrinterName + @")";
			ultraToolbarsManager1.Tools["Print"].SharedProps.ToolTipText = GuiManager.StringTable.Get("PrintPreviewDlg_Print") + lpd.PrinterSettings.PrinterName;
			ultraToolbarsManager1.Tools["ShowAllPages"].SharedProps.ToolTipText = GuiManager.StringTable.Get("PrintPreviewDlg_ShowAllPages");
			ultraToolbarsManager1.Tools["Zoom"].SharedProps.ToolTipText = GuiManager.StringTable.Get("PrintPreviewDlg_Zoom");

			_MinPage = 1;
			// For layouts the page limit is PageCount, as for the Page tool visibility and the
			// single-page selector maximum.
			_MaxPage = lpd.PageCount;
			_RowsPerPage = lpd.RowsPerPage;
			_ColumnsPerPage = lpd.ColumnsPerPage;
			// Unlike the table overload, this one does not call InitShowAllPages here, so the grid
			// and the selector range keep their current settings for now.
			_LayoutPrintDocument = lpd;
		}

		/// <summary>
		/// Table documents always show one page at a time, so the show-all tool is hidden and the
		/// grid is reset here.
		/// </summary>
		public void SetPrintDocument(LayerTablePrintDocument ltpd)
		{
			printPreviewControl1.Document = ltpd;
			printPreviewControl1.Document.EndPrint += new PrintEventHandler(Document_EndPrint);

			ultraToolbarsManager1.Tools["ShowAllPages"].SharedProps.Visible  = false;
			ultraToolbarsManager1.Tools["Page"].SharedProps.Visible  = (ltpd.PageCount > 1);
			ultraToolbarsManager1.Tools["LabelPage"].SharedProps.Visible  = (ltpd.PageCount > 1);

			this.Text = GuiManager.StringTable.Get("PrintPreviewDlg_Title") + @" (" + ltpd.PrinterSettings.PrinterName + @")";
			ultraToolbarsManager1.Tools["Print"].SharedProps.ToolTipText = GuiManager.StringTable.Get("PrintPreviewDlg_Print") + ltpd.PrinterSettings.PrinterName;
			ultraToolbarsManager1.Tools["ShowAllPages"].SharedProps.ToolTipText = GuiManager.StringTable.Get("PrintPreviewDlg_ShowAllPages");
			ultraToolbarsManager1.Tools["Zoom"].SharedProps.ToolTipText = GuiManager.StringTable.Get("PrintPreviewDlg_Zoom");

			_MinPage = 1;
			_MaxPage = ltpd.PageCount;
			_LayerTablePrintDocument = ltpd;
			// This resets the view to a 1x1 grid on page 1 and sets the selector range to
			// 1..PageCount.
			InitShowAllPages(false);
		}

		public bool ShowAllPages
		{
			get
			{
				// The getter reads the toolbar button's check state for either document kind, so
				// for tables it reports the button and not the grid shown.
				return (ultraToolbarsManager1.Tools["ShowAllPages"] as StateButtonTool).Checked;
			}
			set
			{
				// The tool state is only changed for layout documents, the only kind that offers
				// show-all.
				if (_LayoutPrintDocument != null)
				{
					(ultraToolbarsManager1.Tools["ShowAllPages"] as StateButtonTool).Checked = value;
				}
			}
		}

		/// <summary>
		/// With showAll the page selector steps through sheets for layouts and through single pages
		/// for tables, which are laid out in one row. Either way the selector restarts at 1.
		/// </summary>
		private void InitShowAllPages(bool showAll)
		{
			if (showAll)
			{
				if (_LayoutPrintDocument != null)
				{
					// The first sheet's grid is shown; later sheets get their own grid when the
					// selector changes.
					printPreviewControl1.Rows = _RowsPerPage[0];
					printPreviewControl1.Columns = _ColumnsPerPage[0];
					numUpDownPages.Minimum = 1;
					// The selector counts sheets, not pages. With three sheets, Maximum is 3 and
					// the label reads "/ 3".
					numUpDownPages.Maximum = _ColumnsPerPage.Length;
					lbPageCount.Text = "/ " + _ColumnsPerPage.Length;
				}
				else if (_LayerTablePrintDocument != null)
				{
					printPreviewControl1.Rows = 1;
					// All table pages sit in one row. With PageCount 4 the grid is 1x4, and the
					// selector then scrolls that row through the else branch of
					// numUpDownPages_ValueChanged.
					printPreviewControl1.Columns = _LayerTablePrintDocument.PageCount;
					numUpDownPages.Minimum = 1;
					numUpDownPages.Maximum = _LayerTablePrintDocument.PageCount;
					lbPageCount.Text = "/ " + _LayerTablePrintDocument.PageCount;
				}
				// If Value was not already 1, this raises ValueChanged, which moves the preview to
				// the first sheet or page.
				numUpDownPages.Value = 1;
				numUpDownPages.Enabled = true;
			}
			else
			{
				// Single-page mode always uses a 1x1 grid, whatever the document kind.
				printPreviewControl1.Rows = 1;
				printPreviewControl1.Columns = 1;

				numUpDownPages.Minimum = 1;

				if (_LayoutPrintDocument != null)
				{
					numUpDownPages.Maximum = _LayoutPrintDocument.PageCount;
					lbPageCount.Text = "/ " + _LayoutPrintDocument.PageCount;
				}
				else if (_LayerTablePrintDocument != null)
				{
					numUpDownPages.Maximum = _LayerTablePrintDocument.PageCount;
					lbPageCount.Text = "/ " + _LayerTablePrintDocument.PageCount;
				}
				numUpDownPages.Value = 1;
				numUpDownPages.Enabled = true;
				// StartPage is reset directly because ValueChanged does not fire when Value was
				// already 1.
				printPreviewControl1.StartPage = 0;
			}
		}

		private void PrintActiveDocument()
		{
			try
			{
				if (_LayoutPrintDocument != null)
				{
					// Print runs between two Initialize calls that differ only in the first
					// argument; the call after Print returns the document to the setting used for
					// previewing. If Print throws, that second call is skipped and one error
					// message is shown.
					_LayoutPrintDocument.Initialize(false, true);
					_LayoutPrintDocument.Print();
					_LayoutPrintDocument.Initialize(true, true);
				}
				else if (_LayerTablePrintDocument != null)
				{
					// The table document follows the same pattern, with a single argument.
					_LayerTablePrintDocument.Initialize(false);
					_LayerTablePrintDocument.Print();
					_LayerTablePrintDocument.Initialize(true);
				}
			}
			catch
			{
				GuiMessages.ShowError(GuiStrings.Msg_ErrPrintDocument);
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// The components container holds the toolbars manager and imageList1, so both are disposed
		/// here; base.Dispose then disposes the child controls.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		/// <summary>
		/// Tools placed on the "Main" toolbar are instances of the root tools that are added to the
		/// manager under the same keys, and the string keys used elsewhere in this class look up
		/// those root tools. Three container tools host label1, numUpDownPages and lbPageCount,
		/// which all start hidden. AutoZoom is set to false here and is later overridden by the
		/// constructor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			Infragistics.Win.UltraWinToolbars.UltraToolbar ultraToolbar1 = new Infragistics.Win.UltraWinToolbars.UltraToolbar("Main");
			Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Print");
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool1 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("ShowAllPages", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool1 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("Zoom");
			Infragistics.Win.UltraWinToolbars.ControlContainerTool controlContainerTool1 = new Infragistics.Win.UltraWinToolbars.ControlContainerTool("LabelPage");
			Infragistics.Win.UltraWinToolbars.ControlContainerTool controlContainerTool2 = new Infragistics.Win.UltraWinToolbars.ControlContainerTool("Page");
			Infragistics.Win.UltraWinToolbars.ControlContainerTool controlContainerTool3 = new Infragistics.Win.UltraWinToolbars.ControlContainerTool("ControlContainerTool1");
			Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Print");
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool2 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("ShowAllPages", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool2 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("Zoom");
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool3 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("ZoomAuto", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool4 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("Zoom500", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool5 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("Zoom200", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool6 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("Zoom150", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool7 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("Zoom100", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool8 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("Zoom75", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool9 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("Zoom50", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool10 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("Zoom25", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool11 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("Zoom10", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool12 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("ZoomAuto", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool13 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("Zoom500", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool14 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("Zoom200", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool15 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("Zoom150", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool16 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("Zoom100", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool17 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("Zoom75", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool18 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("Zoom50", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool19 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("Zoom25", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.StateButtonTool stateButtonTool20 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("Zoom10", GuiStrings.CreateCirclesFinishedStepTitle);
			Infragistics.Win.UltraWinToolbars.ControlContainerTool controlContainerTool4 = new Infragistics.Win.UltraWinToolbars.ControlContainerTool("Page");
			Infragistics.Win.UltraWinToolbars.ControlContainerTool controlContainerTool5 = new Infragistics.Win.UltraWinToolbars.ControlContainerTool("LabelPage");
			Infragistics.Win.UltraWinToolbars.ControlContainerTool controlContainerTool6 = new Infragistics.Win.UltraWinToolbars.ControlContainerTool("ControlContainerTool1");
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPrintPreview));
			this.label1 = new System.Windows.Forms.Label();
			this.numUpDownPages = new System.Windows.Forms.NumericUpDown();
			this.printPreviewControl1 = new System.Windows.Forms.PrintPreviewControl();
			this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
			this.frmPreview_Fill_Panel = new System.Windows.Forms.Panel();
			this.lbPageCount = new System.Windows.Forms.Label();
			this._frmPreview_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._frmPreview_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._frmPreview_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._frmPreview_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			((System.ComponentModel.ISupportInitialize)(this.numUpDownPages)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
			this.frmPreview_Fill_Panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(0, 208);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "Seite:";
			this.label1.Visible = false;
			// 
			// numUpDownPages
			// 
			this.numUpDownPages.Location = new System.Drawing.Point(40, 208);
			this.numUpDownPages.Name = "numUpDownPages";
			this.numUpDownPages.Size = new System.Drawing.Size(48, 20);
			this.numUpDownPages.TabIndex = 1;
			this.numUpDownPages.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.numUpDownPages.Visible = false;
			// 
			// printPreviewControl1
			// 
			this.printPreviewControl1.AutoZoom = false;
			this.printPreviewControl1.Location = new System.Drawing.Point(0, 0);
			this.printPreviewControl1.Name = "printPreviewControl1";
			this.printPreviewControl1.Size = new System.Drawing.Size(296, 264);
			this.printPreviewControl1.TabIndex = 0;
			// 
			// ultraToolbarsManager1
			// 
			this.ultraToolbarsManager1.DesignerFlags = 1;
			this.ultraToolbarsManager1.DockWithinContainer = this;
			this.ultraToolbarsManager1.DockWithinContainerBaseType = typeof(System.Windows.Forms.Form);
			this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
			this.ultraToolbarsManager1.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.Office2013;
			ultraToolbar1.DockedColumn = 0;
			ultraToolbar1.DockedRow = 0;
			controlContainerTool1.ControlName = "label1";
			controlContainerTool2.ControlName = "numUpDownPages";
			controlContainerTool3.ControlName = "lbPageCount";
			ultraToolbar1.NonInheritedTools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool1,
            stateButtonTool1,
            popupMenuTool1,
            controlContainerTool1,
            controlContainerTool2,
            controlContainerTool3});
			ultraToolbar1.Settings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
			ultraToolbar1.Settings.AllowFloating = Infragistics.Win.DefaultableBoolean.False;
			ultraToolbar1.Settings.GrabHandleStyle = Infragistics.Win.UltraWinToolbars.GrabHandleStyle.Hidden;
			ultraToolbar1.ShowInToolbarList = false;
			ultraToolbar1.Text = "Main";
			this.ultraToolbarsManager1.Toolbars.AddRange(new Infragistics.Win.UltraWinToolbars.UltraToolbar[] {
            ultraToolbar1});
			appearance1.Image = ((object)(resources.GetObject("appearance1.Image")));
			buttonTool2.SharedPropsInternal.AppearancesSmall.Appearance = appearance1;
			buttonTool2.SharedPropsInternal.Caption = "Print";
			stateButtonTool2.SharedPropsInternal.Caption = "ShowAllPages";
			popupMenuTool2.DropDownArrowStyle = Infragistics.Win.UltraWinToolbars.DropDownArrowStyle.Segmented;
			popupMenuTool2.InstanceProps.DisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.ImageOnlyOnToolbars;
			popupMenuTool2.Settings.IsSideStripVisible = Infragistics.Win.DefaultableBoolean.False;
			popupMenuTool2.SharedPropsInternal.Caption = "Zoom";
			popupMenuTool2.SharedPropsInternal.DisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.ImageOnlyOnToolbars;
			stateButtonTool3.MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
			stateButtonTool4.MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
			stateButtonTool5.MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
			stateButtonTool6.MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
			stateButtonTool7.MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
			stateButtonTool8.MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
			stateButtonTool9.MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
			stateButtonTool10.MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
			stateButtonTool11.MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
			popupMenuTool2.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            stateButtonTool3,
            stateButtonTool4,
            stateButtonTool5,
            stateButtonTool6,
            stateButtonTool7,
            stateButtonTool8,
            stateButtonTool9,
            stateButtonTool10,
            stateButtonTool11});
			stateButtonTool12.MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
			stateButtonTool12.SharedPropsInternal.Caption = "Auto";
			stateButtonTool13.MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
			stateButtonTool13.SharedPropsInternal.Caption = "500%";
			stateButtonTool14.MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
			stateButtonTool14.SharedPropsInternal.Caption = "200%";
			stateButtonTool15.MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
			stateButtonTool15.SharedPropsInternal.Caption = "150%";
			stateButtonTool16.MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
			stateButtonTool16.SharedPropsInternal.Caption = "100%";
			stateButtonTool17.MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
			stateButtonTool17.SharedPropsInternal.Caption = "75%";
			stateButtonTool18.MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
			stateButtonTool18.SharedPropsInternal.Caption = "50%";
			stateButtonTool19.MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
			stateButtonTool19.SharedPropsInternal.Caption = "25%";
			stateButtonTool20.MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
			stateButtonTool20.SharedPropsInternal.Caption = "10%";
			controlContainerTool4.ControlName = "numUpDownPages";
			controlContainerTool4.SharedPropsInternal.Caption = "Page";
			controlContainerTool5.ControlName = "label1";
			controlContainerTool6.ControlName = "lbPageCount";
			controlContainerTool6.SharedPropsInternal.Caption = "ControlContainerTool1";
			this.ultraToolbarsManager1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool2,
            stateButtonTool2,
            popupMenuTool2,
            stateButtonTool12,
            stateButtonTool13,
            stateButtonTool14,
            stateButtonTool15,
            stateButtonTool16,
            stateButtonTool17,
            stateButtonTool18,
            stateButtonTool19,
            stateButtonTool20,
            controlContainerTool4,
            controlContainerTool5,
            controlContainerTool6});
			// 
			// frmPreview_Fill_Panel
			// 
			this.frmPreview_Fill_Panel.Controls.Add(this.lbPageCount);
			this.frmPreview_Fill_Panel.Controls.Add(this.label1);
			this.frmPreview_Fill_Panel.Controls.Add(this.numUpDownPages);
			this.frmPreview_Fill_Panel.Controls.Add(this.printPreviewControl1);
			this.frmPreview_Fill_Panel.Cursor = System.Windows.Forms.Cursors.Default;
			this.frmPreview_Fill_Panel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.frmPreview_Fill_Panel.Location = new System.Drawing.Point(0, 24);
			this.frmPreview_Fill_Panel.Name = "frmPreview_Fill_Panel";
			this.frmPreview_Fill_Panel.Size = new System.Drawing.Size(296, 246);
			this.frmPreview_Fill_Panel.TabIndex = 0;
			// 
			// lbPageCount
			// 
			this.lbPageCount.Location = new System.Drawing.Point(94, 208);
			this.lbPageCount.Name = "lbPageCount";
			this.lbPageCount.Size = new System.Drawing.Size(40, 16);
			this.lbPageCount.TabIndex = 3;
			this.lbPageCount.Text = "/ nnn";
			this.lbPageCount.Visible = false;
			// 
			// _frmPreview_Toolbars_Dock_Area_Left
			// 
			this._frmPreview_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._frmPreview_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245)))));
			this._frmPreview_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
			this._frmPreview_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
			this._frmPreview_Toolbars_Dock_Area_Left.Location = new System.Drawing.Point(0, 24);
			this._frmPreview_Toolbars_Dock_Area_Left.Name = "_frmPreview_Toolbars_Dock_Area_Left";
			this._frmPreview_Toolbars_Dock_Area_Left.Size = new System.Drawing.Size(0, 246);
			this._frmPreview_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1;
			// 
			// _frmPreview_Toolbars_Dock_Area_Right
			// 
			this._frmPreview_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._frmPreview_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245)))));
			this._frmPreview_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
			this._frmPreview_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
			this._frmPreview_Toolbars_Dock_Area_Right.Location = new System.Drawing.Point(296, 24);
			this._frmPreview_Toolbars_Dock_Area_Right.Name = "_frmPreview_Toolbars_Dock_Area_Right";
			this._frmPreview_Toolbars_Dock_Area_Right.Size = new System.Drawing.Size(0, 246);
			this._frmPreview_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1;
			// 
			// _frmPreview_Toolbars_Dock_Area_Top
			// 
			this._frmPreview_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._frmPreview_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245)))));
			this._frmPreview_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
			this._frmPreview_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
			this._frmPreview_Toolbars_Dock_Area_Top.Location = new System.Drawing.Point(0, 0);
			this._frmPreview_Toolbars_Dock_Area_Top.Name = "_frmPreview_Toolbars_Dock_Area_Top";
			this._frmPreview_Toolbars_Dock_Area_Top.Size = new System.Drawing.Size(296, 24);
			this._frmPreview_Toolbars_Dock_Area_Top.ToolbarsManager = this.ultraToolbarsManager1;
			// 
			// _frmPreview_Toolbars_Dock_Area_Bottom
			// 
			this._frmPreview_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._frmPreview_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245)))));
			this._frmPreview_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
			this._frmPreview_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
			this._frmPreview_Toolbars_Dock_Area_Bottom.Location = new System.Drawing.Point(0, 270);
			this._frmPreview_Toolbars_Dock_Area_Bottom.Name = "_frmPreview_Toolbars_Dock_Area_Bottom";
			this._frmPreview_Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(296, 0);
			this._frmPreview_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1;
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "");
			this.imageList1.Images.SetKeyName(1, "");
			this.imageList1.Images.SetKeyName(2, "");
			// 
			// frmPrintPreview
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(296, 270);
			this.Controls.Add(this.frmPreview_Fill_Panel);
			this.Controls.Add(this._frmPreview_Toolbars_Dock_Area_Left);
			this.Controls.Add(this._frmPreview_Toolbars_Dock_Area_Right);
			this.Controls.Add(this._frmPreview_Toolbars_Dock_Area_Top);
			this.Controls.Add(this._frmPreview_Toolbars_Dock_Area_Bottom);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(100, 100);
			this.Name = "frmPrintPreview";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "frmPreview";
			((System.ComponentModel.ISupportInitialize)(this.numUpDownPages)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
			this.frmPreview_Fill_Panel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Tools are dispatched by key. Each zoom item sets a fixed factor, for example "Zoom150"
		/// sets 1.5 and "Zoom500" sets 5. Keys without a case, such as the "Zoom" popup itself, do
		/// nothing.
		/// </summary>
		private void ultraToolbarsManager1_ToolClick(object sender, ToolClickEventArgs e)
		{
			try
			{
				if (false == _ToolClickEventEnabled)
				{	// Avoid unnecessary call.
					return;
				}

				String sToolKey = e.Tool.Key;
				switch (sToolKey)
				{
					case "Print":
						PrintActiveDocument();
						break;
					case "ShowAllPages":
						StateButtonTool showAllTool = (StateButtonTool)e.Tool;
						// The button's current check state decides between the sheet or row grid
						// and the single-page view.
						InitShowAllPages(showAllTool.Checked);
						break;
					case "ZoomAuto":
						printPreviewControl1.AutoZoom = true;
						break;
					case "Zoom500":
						printPreviewControl1.Zoom = 5;
						break;
					case "Zoom200":
						printPreviewControl1.Zoom = 2;
						break;
					case "Zoom150":
						printPreviewControl1.Zoom = 1.5;
						break;
					case "Zoom100":
						printPreviewControl1.Zoom = 1;
						break;
					case "Zoom75":
						printPreviewControl1.Zoom = 0.75;
						break;
					case "Zoom50":
						printPreviewControl1.Zoom = 0.5;
						break;
					case "Zoom25":
						printPreviewControl1.Zoom = 0.25;
						break;
					case "Zoom10":
						printPreviewControl1.Zoom = 0.1;
						break;
				}
			}
			catch (Exception ex)
			{
				// Exceptions from any tool action are handed to the shared handler instead of
				// leaving the event.
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void ultraToolbarsManager1_BeforeToolDropdown(object sender, BeforeToolDropdownEventArgs e)
		{
			try
			{
				// ToolClick does nothing while this flag is false, so checking the zoom items
				// below does not apply a zoom.
				_ToolClickEventEnabled = false;

				// Dropdowns other than "Zoom" only toggle the flag off and on again.
				if (e.Tool.Key == "Zoom")
				{
					// First uncheck everything.
					(ultraToolbarsManager1.Tools["ZoomAuto"] as StateButtonTool).Checked = false;
					(ultraToolbarsManager1.Tools["Zoom500"] as StateButtonTool).Checked = false;
					(ultraToolbarsManager1.Tools["Zoom200"] as StateButtonTool).Checked = false;
					(ultraToolbarsManager1.Tools["Zoom150"] as StateButtonTool).Checked = false;
					(ultraToolbarsManager1.Tools["Zoom100"] as StateButtonTool).Checked = false;
					(ultraToolbarsManager1.Tools["Zoom75"] as StateButtonTool).Checked = false;
					(ultraToolbarsManager1.Tools["Zoom50"] as StateButtonTool).Checked = false;
					(ultraToolbarsManager1.Tools["Zoom25"] as StateButtonTool).Checked = false;
					(ultraToolbarsManager1.Tools["Zoom10"] as StateButtonTool).Checked = false;
					// AutoZoom is tested first because assigning Zoom turns AutoZoom off. The
					// exact comparisons match only the literals that ToolClick assigns; any other
					// zoom leaves no item checked.
					if (printPreviewControl1.AutoZoom)
					{
						(ultraToolbarsManager1.Tools["ZoomAuto"] as StateButtonTool).Checked = true;
					}
					else if (printPreviewControl1.Zoom == 5)
					{
						(ultraToolbarsManager1.Tools["Zoom500"] as StateButtonTool).Checked = true;
					}
					else if (printPreviewControl1.Zoom == 2)
					{
						(ultraToolbarsManager1.Tools["Zoom200"] as StateButtonTool).Checked = true;
					}
					else if (printPreviewControl1.Zoom == 1.5)
					{
						(ultraToolbarsManager1.Tools["Zoom150"] as StateButtonTool).Checked = true;
					}
					else if (printPreviewControl1.Zoom == 1)
					{
						(ultraToolbarsManager1.Tools["Zoom100"] as StateButtonTool).Checked = true;
					}
					else if (printPreviewControl1.Zoom == 0.75)
					{
						(ultraToolbarsManager1.Tools["Zoom75"] as StateButtonTool).Checked = true;
					}
					else if (printPreviewControl1.Zoom == 0.5)
					{
						(ultraToolbarsManager1.Tools["Zoom50"] as StateButtonTool).Checked = true;
					}
					else if (printPreviewControl1.Zoom == 0.25)
					{
						(ultraToolbarsManager1.Tools["Zoom25"] as StateButtonTool).Checked = true;
					}
					else if (printPreviewControl1.Zoom == 0.1)
					{
						(ultraToolbarsManager1.Tools["Zoom10"] as StateButtonTool).Checked = true;
					}
				}

				_ToolClickEventEnabled = true;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void numUpDownPages_ValueChanged(object sender, System.EventArgs e)
		{
			try
			{
				// ShowAllPages reads the button, so a table document in show-all mode still takes
				// the else branch and scrolls its 1xN row by StartPage.
				if (ShowAllPages && (_LayoutPrintDocument != null))
				{
					// In show-all mode each entry of _RowsPerPage/_ColumnsPerPage is one sheet of
					// rows*columns preview pages, so StartPage is the sum of the sizes of all
					// earlier sheets. Example: rows {2,1,1}, columns {2,3,1}, sheet 3 gives
					// StartPage 4+3 = 7 and a 1x1 grid.
					int pagesCalculated = (int)numUpDownPages.Value - 1;
					int pageCounter = 0;

					int rows = _RowsPerPage[0];
					int columns = _ColumnsPerPage[0];
					// For sheet 1, pagesCalculated is 0, so the loop is skipped: StartPage is 0
					// and the grid is that of the first sheet.
					for (int pageNum = 0; pageNum < pagesCalculated; pageNum++)
					{
						pageCounter += _RowsPerPage[pageNum]*_ColumnsPerPage[pageNum];
						// Reads the next sheet, so Value must not exceed the array length;
						// InitShowAllPages caps Maximum at _ColumnsPerPage.Length, and both arrays
						// are indexed in parallel.
						rows = _RowsPerPage[pageNum + 1];
						columns = _ColumnsPerPage[pageNum + 1];
					}

                    // The start page and grid size are changed together while the form's layout is
                    // suspended.
                    SuspendLayout(); 
					printPreviewControl1.StartPage = pageCounter;
					printPreviewControl1.Rows = rows;
					printPreviewControl1.Columns = columns;					
					ResumeLayout();
				}
				else
				{
					// Value is 1-based while StartPage is 0-based: page 3 shows StartPage 2.
					printPreviewControl1.StartPage = (int)numUpDownPages.Value - 1;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void numUpDownPages_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Tools.StringToInteger decides here whether the text counts as a number, and
				// iPage receives the parsed value.
				int iPage = 0;

				if (Tools.StringToInteger(numUpDownPages.Text, out iPage))
				{
					// Typed text that is not a number or lies outside _MinPage.._MaxPage is
					// replaced by the current Value; with _MaxPage 3, typing 7 reverts.
					if (iPage < _MinPage || iPage > _MaxPage)
					{
						numUpDownPages.Text = numUpDownPages.Value.ToString();
					}
				}
				else
				{
					numUpDownPages.Text = numUpDownPages.Value.ToString();
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void Document_EndPrint(object sender, PrintEventArgs e)
		{
			try
			{
				// EndPrint is raised after the preview is rendered as well as after a real print
				// run. The setter acts only when a layout document is set.
				ShowAllPages = true;
				// This lets pending window messages, such as repaints caused by the state change,
				// run before the handler returns.
				Application.DoEvents();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
