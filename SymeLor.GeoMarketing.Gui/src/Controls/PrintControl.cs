/*
 * A user control that previews and prints either the active layout or the active layer table,
 * falling back to the application's shared print document when neither is active. Initialize fills
 * the page-range and zoom choices and calls ReReadPrinter, which rebuilds the printer list,
 * creates a fresh print document and hands it to one of the SetPrintDocument overloads. Those
 * overloads attach the document to the preview, store each layout page's rows and columns of
 * sheets, and reset the page counter through InitShowAllPages. Choosing a printer, accepting the
 * driver's properties dialog or closing page setup copies the printer settings into the
 * application's print document and rebuilds the print document so the preview follows. Printing
 * calls Initialize(false, …) on the document, applies the page range and copies, prints, and then
 * calls Initialize(true, …) again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using Infragistics.Win.UltraWinStatusBar;
using Infragistics.Win.Misc;
using Infragistics.Shared;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.RegioControls;

namespace SymeLor.GeoMarketing.Gui.Controls
{
    class PrintControl : UserControl
    {
        #region dll imports

        /// <summary>
        /// Win32 DocumentProperties: with fMode 0 and no output buffer it returns the DEVMODE size
        /// the driver needs; with the prompt flags it shows the driver's dialog.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "DocumentPropertiesW", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int DocumentProperties(IntPtr hwnd, IntPtr hPrinter, [MarshalAs(UnmanagedType.LPWStr)] string pDeviceName, IntPtr pDevModeOutput, IntPtr pDevModeInput, int fMode);

        /// <summary>
        /// Locks the movable memory behind the DEVMODE handle from GetHdevmode so a pointer to it
        /// can be passed to DocumentProperties.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern bool GlobalFree(IntPtr hMem);

        #endregion

        #region fields, events

        /// <summary>
        /// While false, cbPrinter_SelectedIndexChanged keeps the current layout print document
        /// instead of rebuilding it. ReReadPrinter clears it only while it reselects the item that
        /// was already selected, then sets it back to true.
        /// </summary>
        private bool _ChangedPrinterSettings = true;
        /// <summary>
        /// Indexed by layout page: how many rows of sheets that page spans in the preview. Together
        /// with _ColumnsPerPage, a page covers rows × columns preview pages, and the array length
        /// is the number of layout pages.
        /// </summary>
        private int[] _RowsPerPage;
        private int[] _ColumnsPerPage;
        private LayoutPrintDocument _LayoutPrintDocument = null;
        private LayerTablePrintDocument _LayerTablePrintDocument = null;

        #endregion

        #region properties

        /// <summary>
        /// Prefers the layout document, then the layer table document, then the application's
        /// document. When both a layout and a layer table are active, the layout document wins
        /// here, as it does in ReReadPrinter and btnPrint_Click.
        /// </summary>
        public PrintDocument PrintDocument
        {
            get
            {
                if (_LayoutPrintDocument != null)
                    return _LayoutPrintDocument;
                if (_LayerTablePrintDocument != null)
                    return _LayerTablePrintDocument;
                return GuiComponentAccessor.Instance.RegioApplication.PrintDocument;
            }
        }

        #endregion

        #region methods

        public PrintControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Entry point before the control is shown. It must run before printing, because
        /// btnPrint_Click and cbPrintPages_SelectedIndexChanged depend on the order of the three
        /// page-range items added here.
        /// </summary>
        public void Initialize()
        {
            this.toolTip1.SetToolTip(this.ckbShowAllPages, GuiManager.StringTable.Get("PrintPreviewDlg_ShowAllPages"));
            this.toolTip1.SetToolTip(this.cbPageZoom, GuiManager.StringTable.Get("PrintPreviewDlg_Zoom"));

            // Index 0 means auto zoom. It is set only when nothing is chosen, so calling
            // Initialize again keeps the user's zoom.
            if (cbPageZoom.SelectedIndex == -1)
                cbPageZoom.SelectedIndex = 0;

            // Item order is significant: 0 means all pages, 1 means the current page and 2 means
            // the typed selection.
            cbPrintPages.Items.Clear();
            cbPrintPages.Items.Add(new ExtendedImageComboBoxItem(IconResources.documents_empty_24, GuiManager.StringTable.Get("PrintAllPagesTitle"), GuiManager.StringTable.Get("PrintAllPagesSubtitle")));
            cbPrintPages.Items.Add(new ExtendedImageComboBoxItem(IconResources.document_empty_24, GuiManager.StringTable.Get("PrintCurrentPageTitle"), GuiManager.StringTable.Get("PrintCurrentPageSubtitle")));
            cbPrintPages.Items.Add(new ExtendedImageComboBoxItem(IconResources.documents_empty_selected_24, GuiManager.StringTable.Get("PrintSelectedPagesTitle"), GuiManager.StringTable.Get("PrintSelectedPagesSubtitle")));
            cbPrintPages.SelectedIndex = 0;

            this.toolTip1.SetToolTip(this.panel1, GuiManager.StringTable.Get("PrintSelectedPagesHint"));

            ReReadPrinter();
        }

        /// <summary>
        /// Rebuilds everything from the current application state: the print documents, the printer
        /// list with its selection, and the preview. The EndPrint handler is detached before the
        /// preview lets go of its document, so the dropped document no longer calls back into this
        /// control.
        /// </summary>
        public void ReReadPrinter()
        {
            if (printPreviewControl1.Document != null)
            {
                printPreviewControl1.Document.EndPrint -= new PrintEventHandler(Document_EndPrint);
                printPreviewControl1.Document = null;
            }
            if (_LayoutPrintDocument != null)
                _LayoutPrintDocument.Dispose();
            _LayoutPrintDocument = null;
            _LayerTablePrintDocument = null;

            Layout layout = GuiComponentAccessor.Instance.ActivatedLayout;
            PrintDocument printDocument = GuiComponentAccessor.Instance.RegioApplication.PrintDocument;

            LayoutControl layoutControl = null;
            if (layout != null)
            {
                layoutControl = (LayoutControl)GuiComponentAccessor.Instance.GetLayoutControl(layout);
                Map maximizedMap = null;
                if (layoutControl != null)
                    maximizedMap = layoutControl.MaximizedMap;
                // A maximized map is first set back to normal in the layout control, and only then
                // is the print document created from the layout.
                if (maximizedMap != null)
                    layoutControl.MaximizeActiveMap(false);

                _LayoutPrintDocument = layout.CreatePrintDocument(true);
            }

            Layer layerTable = GuiComponentAccessor.Instance.ActivatedLayerTable;
            if (layerTable != null)
            {
                _LayerTablePrintDocument = new LayerTablePrintDocument(layerTable, GuiComponentAccessor.Instance.RegioApplication.PrintDocument);
                _LayerTablePrintDocument.Initialize(true);
            }

            // Read through the PrintDocument property, so the name comes from the document just
            // created, or from the application's document when no layout or layer table is active.
            string printername = PrintDocument.PrinterSettings.PrinterName;

            PrinterItem toSelect = null;
            PrinterItem defaultDrucker = null;

            // Existing printer items are reused by name, which keeps settings already chosen for
            // them. New printers get new items, and printers no longer installed drop out because
            // the list is refilled only from InstalledPrinters.
            Dictionary<string, PrinterItem> existingItems = new Dictionary<string, PrinterItem>();
            foreach (PrinterItem printerItem in cbPrinter.Items)
            {
                existingItems.Add(printerItem.PrinterName, printerItem);
            }

            PrinterItem old = (PrinterItem)cbPrinter.SelectedItem;

            cbPrinter.Items.Clear();
            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                if (!existingItems.ContainsKey(printer))
                {
                    PrinterItem printerItem = new PrinterItem(printer);
                    if (printername != null)
                    {
                        if (printerItem.Text == printername)
                            toSelect = printerItem;
                        else
                            if (printerItem.IsDefault)
                                defaultDrucker = printerItem;
                    }
                    cbPrinter.Items.Add(printerItem);
                }
                else
                {
                    PrinterItem printerItem = existingItems[printer];
                    cbPrinter.Items.Add(printerItem);
                    if (existingItems[printer].Text == printername)
                        toSelect = existingItems[printer];
                    else
                        if (existingItems[printer].IsDefault)
                            defaultDrucker = existingItems[printer];
                    // A reused item refreshes its settings, either synchronously or asynchronously
                    // according to AppConfig.PrinterReReadAsynchronous.
                    printerItem.UpdatePrinterSettings(AppConfig.PrinterReReadAsynchronous);
                }
            }
            // Selection priority: the item named like the document's current printer, then the
            // default printer, then the first item. For example, if the document names printer B
            // and A is the default, B is selected.
            if (toSelect != null)
            {
                // Items.Clear reset the selection, so reselecting raises SelectedIndexChanged.
                // When the item is unchanged, the flag stops the handler from rebuilding the
                // document just created above.
                if (old == toSelect)
                    _ChangedPrinterSettings = false;
                cbPrinter.SelectedItem = toSelect;
                _ChangedPrinterSettings = true;
            }
            else
                if (defaultDrucker != null)
                    cbPrinter.SelectedItem = defaultDrucker;
                else if (cbPrinter.Items.Count > 0)
                    cbPrinter.SelectedIndex = 0;

            // Without a printer the documents have no sheets (no page settings to lay them out on),
            // so there is no page to preview.
            if (cbPrinter.Items.Count == 0)
            {
                // nor sheets to show all of (its rows and columns per page stay unset)
                ckbShowAllPages.Enabled = false;
                return;
            }
            // The layout document takes precedence over the layer table document for the preview.
            if (_LayoutPrintDocument != null)
            {
                SetPrintDocument(_LayoutPrintDocument);

                try
                {
                    // The preview jumps to the layout's active page only for regular pages, not
                    // the master page. Any failure here is ignored so the preview still shows from
                    // its first page.
                    if (layoutControl != null && !layoutControl.ShowMasterPage)
                        this.SetPageIndex(layoutControl.ActivePageIndex);
                }
                catch { }
            }
            else if (_LayerTablePrintDocument != null)
                SetPrintDocument(_LayerTablePrintDocument);
        }

        /// <summary>
        /// Attaches a layout document to the preview and takes ownership of it. Example of the
        /// pagination check: RowsPerPage {1,2} with ColumnsPerPage {1,1} gives true, because page 2
        /// spans two sheets, so "show all pages" is offered. All ones gives false and keeps the
        /// checkbox disabled.
        /// </summary>
        public void SetPrintDocument(LayoutPrintDocument lpd)
        {
            printPreviewControl1.Document = lpd;
            printPreviewControl1.Document.EndPrint += new PrintEventHandler(Document_EndPrint);
            bool pagination = false;
            foreach (int rows in lpd.RowsPerPage)
            {
                if (rows > 1)
                {
                    pagination = true;
                    break;
                }
            }
            if (!pagination)
                foreach (int columns in lpd.ColumnsPerPage)
                {
                    if (columns > 1)
                    {
                        pagination = true;
                        break;
                    }
                }

            this.cbPrintPages.Enabled = true;
            ckbShowAllPages.Enabled = pagination;
            // Page navigation is enabled only when there is more than one page.
            lbPage.Enabled = lpd.PageCount > 1;
            numUpDownPages.Enabled = lpd.PageCount > 1;
            lbPageCount.Enabled = lpd.PageCount > 1;

            // These arrays drive show-all mode, numUpDownPages_ValueChanged and SetPageIndex, so
            // they are replaced together with the document.
            _RowsPerPage = lpd.RowsPerPage;
            _ColumnsPerPage = lpd.ColumnsPerPage;

            // The control owns the layout print document: a previous one is disposed before the
            // new one replaces it; the same one set again is kept.
            if (_LayoutPrintDocument != null && _LayoutPrintDocument != lpd)
                _LayoutPrintDocument.Dispose();
            _LayoutPrintDocument = lpd;

            // Reapplies the current show-all state so the preview grid and the page counter match
            // the new document's page count.
            InitShowAllPages(ckbShowAllPages.Checked);
        }

        /// <summary>
        /// A layer table has no sheet grid, so the page range is fixed to all pages and show-all is
        /// turned off. Unlike the layout overload, the previous layer table document is not
        /// disposed here.
        /// </summary>
        internal void SetPrintDocument(LayerTablePrintDocument ltpd)
        {
            printPreviewControl1.Document = ltpd;
            printPreviewControl1.Document.EndPrint += new PrintEventHandler(Document_EndPrint);

            this.cbPrintPages.Enabled = false;
            this.cbPrintPages.SelectedIndex = 0;
            ckbShowAllPages.Enabled = false;
            lbPage.Enabled = ltpd.PageCount > 1;
            numUpDownPages.Enabled = ltpd.PageCount > 1;
            lbPageCount.Enabled = ltpd.PageCount > 1;

            this._LayerTablePrintDocument = ltpd;
            InitShowAllPages(false);
        }

        /// <summary>
        /// Runs after each print or preview rendering pass and lets pending window messages be
        /// processed. Any exception is reported through HandleUnexpectedException instead of
        /// escaping the print event.
        /// </summary>
        void Document_EndPrint(object sender, PrintEventArgs e)
        {
            try
            {
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        #endregion

        #region ui

        /// <summary>
        /// Makes the selected printer's settings the application's settings and bounds the copy
        /// count by the driver's MaximumCopies. It then rebuilds the active document so the preview
        /// shows the new paper and sheet layout. The layout document is recreated from its API
        /// layout, and SetPrintDocument disposes the old one.
        /// </summary>
        private void cbPrinter_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbPrinter.SelectedItem != null)
            {
                GuiComponentAccessor.Instance.RegioApplication.PrintDocument.PrinterSettings = ((PrinterItem)cbPrinter.SelectedItem).PrinterSettings;
                nudPrintCount.Minimum = 1;
                nudPrintCount.Maximum = GuiComponentAccessor.Instance.RegioApplication.PrintDocument.PrinterSettings.MaximumCopies;

                if (_LayoutPrintDocument != null && _ChangedPrinterSettings)
                {
                    SetPrintDocument(_LayoutPrintDocument.ApiLayout.CreatePrintDocument(true));
                }
                else if (_LayerTablePrintDocument != null)
                {
                    LayerTablePrintDocument d = new LayerTablePrintDocument(_LayerTablePrintDocument.ApiLayer, GuiComponentAccessor.Instance.RegioApplication.PrintDocument);
                    d.Initialize(true);
                    SetPrintDocument(d);
                }
            }
        }

        /// <summary>
        /// Runs the driver's own properties dialog on the selected printer's settings and reapplies
        /// them only when the user accepts. Errors from the native calls are swallowed and leave
        /// the settings as they were.
        /// </summary>
        private void llPrinterProperties_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (cbPrinter.SelectedItem == null)
                return;

            try
            {
                if (OpenPrinterPropertiesDialog(((PrinterItem)cbPrinter.SelectedItem).PrinterSettings))
                {
                    cbPrinter_SelectedIndexChanged(this, EventArgs.Empty);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Opens page setup for the selected printer without margin editing, seeding the paper size
        /// whose name matches the application document's paper. After the dialog closes, whether
        /// accepted or cancelled, the printer selection is reapplied to rebuild the preview.
        /// </summary>
        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (cbPrinter.SelectedItem == null)
                return;

            PageSetupDialog psd = new PageSetupDialog();
            psd.PrinterSettings = ((PrinterItem)cbPrinter.SelectedItem).PrinterSettings;
            // If no paper size name matches, the new PageSettings keeps its default paper size.
            psd.PageSettings = new PageSettings();

            foreach (PaperSize paperSize in psd.PrinterSettings.PaperSizes)
            {
                if (paperSize.PaperName == GuiComponentAccessor.Instance.RegioApplication.PrintDocument.DefaultPageSettings.PaperSize.PaperName)
                {
                    psd.PageSettings.PaperSize = paperSize;
                    break;
                }
            }

            psd.Document = GuiComponentAccessor.Instance.RegioApplication.PrintDocument;
            psd.AllowMargins = false;
            psd.ShowDialog();
            psd.Dispose();

            cbPrinter_SelectedIndexChanged(this, EventArgs.Empty);
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
            // Without a valid printer the print controller throws: the program's printer check says so instead.
            if (!GuiManager.CheckPrinter())
                return;
            // The typed selection is validated only when the page-range choice is "selected pages"
            // (index 2).
            if (cbPrintPages.SelectedIndex == 2 && !this.CheckSelectionValid())
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("PrintSelectionInvalid"));
                this.textBox1.Focus();
                this.textBox1.SelectAll();
                return;
            }

            if (_LayoutPrintDocument != null)
            {
                // The document is switched with Initialize(false, true) before the range and
                // copies are set, and restored with Initialize(true, true) after Print, the same
                // state SetPrintDocument sees for the preview.
                _LayoutPrintDocument.Initialize(false, true);
                if (this.cbPrintPages.SelectedIndex == 0)
                    _LayoutPrintDocument.RegioPrintRange = PrintRange.AllPages;
                else if (this.cbPrintPages.SelectedIndex == 1)
                {
                    _LayoutPrintDocument.RegioPrintRange = PrintRange.CurrentPage;
                    // With a single page the counter is disabled and page 0 is used; otherwise the
                    // counter's value is passed.
                    if (!this.numUpDownPages.Enabled)
                        _LayoutPrintDocument.RegioCurrentPreviewPage = 0;
                    else
                        _LayoutPrintDocument.RegioCurrentPreviewPage = (int)this.numUpDownPages.Value;
                }
                else if (this.cbPrintPages.SelectedIndex == 2)
                {
                    _LayoutPrintDocument.RegioPrintRange = PrintRange.Selection;
                    _LayoutPrintDocument.RegioPrintSelection = this.textBox1.Text;
                }

                // The copy count fits in a short because nudPrintCount's maximum is the printer's
                // MaximumCopies.
                _LayoutPrintDocument.PrinterSettings.Copies = (short)this.nudPrintCount.Value;
                _LayoutPrintDocument.Print();
                _LayoutPrintDocument.Initialize(true, true);
            }
            else if (_LayerTablePrintDocument != null)
            {
                _LayerTablePrintDocument.Initialize(false);
                _LayerTablePrintDocument.PrinterSettings.Copies = (short)this.nudPrintCount.Value;
                _LayerTablePrintDocument.Print();
                _LayerTablePrintDocument.Initialize(true);
            }
        }

        /// <summary>
        /// Accepts comma-separated page numbers and ranges written as a-b, each between 1 and the
        /// page counter's maximum, with a ≤ b. int.TryParse tolerates surrounding spaces. With a
        /// maximum of 6, "1, 3-5" passes, while "5-3", "2-" (the empty part fails to parse) and
        /// empty text fail. The maximum is whatever InitShowAllPages made the counter count.
        /// </summary>
        private bool CheckSelectionValid()
        {
            string selection = this.textBox1.Text;

            string[] ranges = selection.Split(',');

            if (ranges.Length == 0) return true;

            foreach (string range in ranges)
            {
                if (range.Contains("-"))
                {
                    string[] values = range.Split('-');
                    if (values.Length != 2) return false;

                    int start = -1;
                    int end = -1;
                    bool check = int.TryParse(values[0], out start);
                    if (!check) return false;

                    check = int.TryParse(values[1], out end);
                    if (!check) return false;

                    if (start < 1 || end < 1 || start > (int)this.numUpDownPages.Maximum || end > (int)this.numUpDownPages.Maximum || end < start) return false;

                }
                else
                {
                    int page = -1;
                    if (!int.TryParse(range.Trim(), out page)) return false;
                    if (page < 1 || page > (int)this.numUpDownPages.Maximum) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The cases follow the order of the nine zoom items. Index 0 and any unknown index use
        /// auto zoom, and the others set a fixed factor (index 4 gives 1.0, actual size). Setting
        /// Zoom turns AutoZoom off.
        /// </summary>
        private void cbPageZoom_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (cbPageZoom.SelectedIndex)
            {
                case 0: printPreviewControl1.AutoZoom = true; break;
                case 1: printPreviewControl1.Zoom = 5.0; break;
                case 2: printPreviewControl1.Zoom = 2.0; break;
                case 3: printPreviewControl1.Zoom = 1.5; break;
                case 4: printPreviewControl1.Zoom = 1.0; break;
                case 5: printPreviewControl1.Zoom = 0.75; break;
                case 6: printPreviewControl1.Zoom = 0.5; break;
                case 7: printPreviewControl1.Zoom = 0.25; break;
                case 8: printPreviewControl1.Zoom = 0.1; break;
                default: printPreviewControl1.AutoZoom = true; break;
            }
        }

        private void ckbShowAllPages_CheckedChanged(object sender, EventArgs e)
        {
            InitShowAllPages(((CheckBox)sender).Checked);
        }

        /// <summary>
        /// Switches what the page counter counts. In show-all mode with a layout, the counter
        /// counts layout pages and the grid takes the first page's rows × columns; a layer table
        /// shows all pages in one row. Otherwise the grid is 1 × 1, the counter counts preview
        /// pages, and the preview starts at page 0.
        /// </summary>
        private void InitShowAllPages(bool showAll)
        {
            if (showAll)
            {
                if (_LayoutPrintDocument != null)
                {
                    // Requires at least one layout page in the arrays set by SetPrintDocument.
                    printPreviewControl1.Rows = _RowsPerPage[0];
                    printPreviewControl1.Columns = _ColumnsPerPage[0];
                    numUpDownPages.Minimum = 1;
                    numUpDownPages.Maximum = _ColumnsPerPage.Length;
                    lbPageCount.Text = "/ " + _ColumnsPerPage.Length;
                }
                else if (_LayerTablePrintDocument != null)
                {
                    printPreviewControl1.Rows = 1;
                    printPreviewControl1.Columns = _LayerTablePrintDocument.PageCount;
                    numUpDownPages.Minimum = 1;
                    numUpDownPages.Maximum = _LayerTablePrintDocument.PageCount;
                    lbPageCount.Text = "/ " + _LayerTablePrintDocument.PageCount;
                }
                // Resetting to 1 raises numUpDownPages_ValueChanged only if the value actually
                // changes.
                numUpDownPages.Value = 1;
                numUpDownPages.Enabled = true;
            }
            else
            {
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
                printPreviewControl1.StartPage = 0;
            }
        }

        /// <summary>
        /// The text box for page selections is editable only for "selected pages" (index 2).
        /// </summary>
        private void cbPrintPages_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cbPrintPages.SelectedIndex == 0)
            {
                this.textBox1.Enabled = false;
            }
            else if (this.cbPrintPages.SelectedIndex == 1)
            {
                this.textBox1.Enabled = false;
            }
            else if (this.cbPrintPages.SelectedIndex == 2)
            {
                this.textBox1.Enabled = true;
            }
        }

        /// <summary>
        /// In show-all mode with a layout, the counter is a layout page number. The preview starts
        /// after the sheets of all earlier pages and takes that page's grid. Example: rows {1,2,1},
        /// columns {1,2,1} and value 3 give startPage 1 + 4 = 5 and a 1 × 1 grid. Otherwise the
        /// value is a 1-based preview page, clamped at 0 after subtracting one.
        /// </summary>
        private void numUpDownPages_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (ckbShowAllPages.Checked && _LayoutPrintDocument != null)
                {
                    int lastPage = (int)numUpDownPages.Value - 1;
                    int startPage = 0;
                    int rows = _RowsPerPage[0];
                    int columns = _ColumnsPerPage[0];
                    for (int i = 0; i < lastPage; i++)
                    {
                        startPage += (_RowsPerPage[i] * _ColumnsPerPage[i]);
                        rows = _RowsPerPage[i + 1];
                        columns = _ColumnsPerPage[i + 1];
                    }
                    // Layout is suspended so the start page and the grid size change in one step.
                    this.SuspendLayout();
                    printPreviewControl1.StartPage = startPage;
                    printPreviewControl1.Rows = rows;
                    printPreviewControl1.Columns = columns;
                    this.ResumeLayout();
                }
                else
                    printPreviewControl1.StartPage = Math.Max((int)numUpDownPages.Value - 1, 0);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        #endregion

        #region internal

        /// <summary>
        /// Converts a layout page index into a counter value. Outside show-all mode the counter
        /// counts sheets, so the value is the sheets before the page plus one. Example: index 2
        /// with rows {1,2} and columns {1,2} gives 1 + 4 + 1 = 6. In show-all mode it is index + 1.
        /// Out-of-range indexes throw, which ReReadPrinter's catch absorbs.
        /// </summary>
        private void SetPageIndex(int pageIndex)
        {
            if (_LayoutPrintDocument == null)
                return;

            if (!ckbShowAllPages.Checked)
            {
                int startPage = 0;
                for (int i = 0; i < pageIndex; i++)
                {
                    startPage += (_RowsPerPage[i] * _ColumnsPerPage[i]);
                }

                numUpDownPages.Value = startPage + 1;
            }
            else
                numUpDownPages.Value = pageIndex + 1;
        }

        /// <summary>
        /// Returns true only when the user confirms the driver dialog. The first DocumentProperties
        /// call sizes the output buffer. The second merges the input DEVMODE, prompts, and writes
        /// the result using flags 8 | 2 | 4 = 14. On OK the result goes to both the printer
        /// settings and their default page settings.
        /// </summary>
        private bool OpenPrinterPropertiesDialog(PrinterSettings printerSettings)
        {
            bool result = false;

            IntPtr hDevMode = IntPtr.Zero;
            IntPtr hDevModeOut = IntPtr.Zero;
            try
            {
                hDevMode = printerSettings.GetHdevmode(printerSettings.DefaultPageSettings);
                IntPtr pDevMode = GlobalLock(hDevMode);

                int sizeNeeded = PrintControl.DocumentProperties(this.Handle, IntPtr.Zero, printerSettings.PrinterName, IntPtr.Zero, pDevMode, 0);
                hDevModeOut = Marshal.AllocHGlobal(sizeNeeded);
                int retval = PrintControl.DocumentProperties(this.Handle, IntPtr.Zero, printerSettings.PrinterName, hDevModeOut, pDevMode, DM_IN_BUFFER | DM_OUT_BUFFER | DM_IN_PROMPT);

                // The input DEVMODE is unlocked once the driver has read it, before its memory is
                // released in the finally block.
                PrintControl.GlobalUnlock(hDevMode);

                if (retval == IDOK)
                {
                    printerSettings.SetHdevmode(hDevModeOut);
                    printerSettings.DefaultPageSettings.SetHdevmode(hDevModeOut);
                    result = true;
                }
            }
            finally
            {
                // Both buffers are released on every path, including when a native call throws.
                if (hDevMode != IntPtr.Zero)
                    Marshal.FreeHGlobal(hDevMode);
                if (hDevModeOut != IntPtr.Zero)
                    Marshal.FreeHGlobal(hDevModeOut);
            }
            return result;
        }

        /// <summary>
        /// Disposes and clears both documents, so the PrintDocument property falls back to the
        /// application's print document until ReReadPrinter runs again.
        /// </summary>
        internal void ResetPrintDocument()
        {
            if (_LayoutPrintDocument != null)
            {
                _LayoutPrintDocument.Dispose();
                _LayoutPrintDocument = null;
            }
            if (_LayerTablePrintDocument != null)
            {
                _LayerTablePrintDocument.Dispose();
                _LayerTablePrintDocument = null;
            }
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrintControl));
            this.lbTitle = new System.Windows.Forms.Label();
            this.label28 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.nudPrintCount = new System.Windows.Forms.NumericUpDown();
            this.llPrinterProperties = new System.Windows.Forms.LinkLabel();
            this.label3 = new System.Windows.Forms.Label();
            this.lbPageCount = new System.Windows.Forms.Label();
            this.lbPage = new System.Windows.Forms.Label();
            this.numUpDownPages = new System.Windows.Forms.NumericUpDown();
            this.printPreviewControl1 = new SymeLor.GeoMarketing.Gui.Controls.MyPrintPreviewControl();
            this.cbPageZoom = new System.Windows.Forms.ComboBox();
            this.ckbShowAllPages = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnPrint = new System.Windows.Forms.Button();
            this.cbPrintPages = new SymeLor.GeoMarketing.Gui.Controls.ExtendedImageComboBox();
            this.cbPrinter = new SymeLor.GeoMarketing.Gui.Controls.ExtendedImageComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.nudPrintCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDownPages)).BeginInit();
            this.SuspendLayout();
            // 
            // lbTitle
            // 
            resources.ApplyResources(this.lbTitle, "lbTitle");
            this.lbTitle.ForeColor = System.Drawing.SystemColors.GrayText;
            this.lbTitle.Name = "lbTitle";
            // 
            // label28
            // 
            resources.ApplyResources(this.label28, "label28");
            this.label28.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(65)))), ((int)(((byte)(134)))));
            this.label28.Name = "label28";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // nudPrintCount
            // 
            resources.ApplyResources(this.nudPrintCount, "nudPrintCount");
            this.nudPrintCount.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudPrintCount.Name = "nudPrintCount";
            this.nudPrintCount.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // llPrinterProperties
            // 
            this.llPrinterProperties.ActiveLinkColor = System.Drawing.SystemColors.ControlText;
            this.llPrinterProperties.DisabledLinkColor = System.Drawing.SystemColors.ControlText;
            this.llPrinterProperties.LinkColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this.llPrinterProperties, "llPrinterProperties");
            this.llPrinterProperties.Name = "llPrinterProperties";
            this.llPrinterProperties.TabStop = true;
            this.llPrinterProperties.VisitedLinkColor = System.Drawing.SystemColors.ControlText;
            this.llPrinterProperties.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llPrinterProperties_LinkClicked);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(65)))), ((int)(((byte)(134)))));
            this.label3.Name = "label3";
            // 
            // lbPageCount
            // 
            resources.ApplyResources(this.lbPageCount, "lbPageCount");
            this.lbPageCount.Name = "lbPageCount";
            // 
            // lbPage
            // 
            resources.ApplyResources(this.lbPage, "lbPage");
            this.lbPage.Name = "lbPage";
            // 
            // numUpDownPages
            // 
            resources.ApplyResources(this.numUpDownPages, "numUpDownPages");
            this.numUpDownPages.Name = "numUpDownPages";
            this.numUpDownPages.ValueChanged += new System.EventHandler(this.numUpDownPages_ValueChanged);
            // 
            // printPreviewControl1
            // 
            resources.ApplyResources(this.printPreviewControl1, "printPreviewControl1");
            this.printPreviewControl1.AutoZoom = false;
            this.printPreviewControl1.Name = "printPreviewControl1";
            // 
            // cbPageZoom
            // 
            resources.ApplyResources(this.cbPageZoom, "cbPageZoom");
            this.cbPageZoom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPageZoom.FormattingEnabled = true;
            this.cbPageZoom.Items.AddRange(new object[] {
            resources.GetString("cbPageZoom.Items"),
            resources.GetString("cbPageZoom.Items1"),
            resources.GetString("cbPageZoom.Items2"),
            resources.GetString("cbPageZoom.Items3"),
            resources.GetString("cbPageZoom.Items4"),
            resources.GetString("cbPageZoom.Items5"),
            resources.GetString("cbPageZoom.Items6"),
            resources.GetString("cbPageZoom.Items7"),
            resources.GetString("cbPageZoom.Items8")});
            this.cbPageZoom.Name = "cbPageZoom";
            this.cbPageZoom.SelectedIndexChanged += new System.EventHandler(this.cbPageZoom_SelectedIndexChanged);
            // 
            // ckbShowAllPages
            // 
            resources.ApplyResources(this.ckbShowAllPages, "ckbShowAllPages");
            this.ckbShowAllPages.Name = "ckbShowAllPages";
            this.ckbShowAllPages.UseVisualStyleBackColor = true;
            this.ckbShowAllPages.CheckedChanged += new System.EventHandler(this.ckbShowAllPages_CheckedChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(65)))), ((int)(((byte)(134)))));
            this.label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = global::SymeLor.GeoMarketing.Gui.IconResources.information_16;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // btnPrint
            // 
            this.btnPrint.Image = global::SymeLor.GeoMarketing.Gui.IconResources.printer3_32;
            resources.ApplyResources(this.btnPrint, "btnPrint");
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.UseVisualStyleBackColor = true;
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // cbPrintPages
            // 
            this.cbPrintPages.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cbPrintPages.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPrintPages.FormattingEnabled = true;
            resources.ApplyResources(this.cbPrintPages, "cbPrintPages");
            this.cbPrintPages.Name = "cbPrintPages";
            this.cbPrintPages.SelectedIndexChanged += new System.EventHandler(this.cbPrintPages_SelectedIndexChanged);
            // 
            // cbPrinter
            // 
            this.cbPrinter.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cbPrinter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPrinter.FormattingEnabled = true;
            resources.ApplyResources(this.cbPrinter, "cbPrinter");
            this.cbPrinter.Name = "cbPrinter";
            this.cbPrinter.SelectedIndexChanged += new System.EventHandler(this.cbPrinter_SelectedIndexChanged);
            // 
            // PrintControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cbPrintPages);
            this.Controls.Add(this.cbPrinter);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.ckbShowAllPages);
            this.Controls.Add(this.cbPageZoom);
            this.Controls.Add(this.lbPageCount);
            this.Controls.Add(this.lbPage);
            this.Controls.Add(this.numUpDownPages);
            this.Controls.Add(this.printPreviewControl1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.llPrinterProperties);
            this.Controls.Add(this.nudPrintCount);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnPrint);
            this.Controls.Add(this.label28);
            this.Controls.Add(this.lbTitle);
            this.MinimumSize = new System.Drawing.Size(700, 572);
            this.Name = "PrintControl";
            ((System.ComponentModel.ISupportInitialize)(this.nudPrintCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDownPages)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region ui fields
        private System.ComponentModel.IContainer components;
        private Label lbTitle;
        private Label label28;
        private Button btnPrint;
        private Label label2;
        /// <summary>
        /// Number of copies to print; its maximum follows the selected printer's MaximumCopies.
        /// </summary>
        private NumericUpDown nudPrintCount;
        private LinkLabel llPrinterProperties;
        private Label label3;
        private Label lbPageCount;
        private Label lbPage;
        /// <summary>
        /// Page counter whose meaning depends on show-all mode: layout pages in show-all mode,
        /// preview sheets otherwise (see InitShowAllPages).
        /// </summary>
        private NumericUpDown numUpDownPages;
        private MyPrintPreviewControl printPreviewControl1;
        private ComboBox cbPageZoom;
        private CheckBox ckbShowAllPages;
        private Label label5;
        private Label label6;
        private TextBox textBox1;
        private Panel panel1;
        private ToolTip toolTip1;
        /// <summary>
        /// Page-range choice; its item indices 0, 1 and 2 are tested in btnPrint_Click and
        /// cbPrintPages_SelectedIndexChanged.
        /// </summary>
        private ExtendedImageComboBox cbPrintPages;
        private ExtendedImageComboBox cbPrinter;
        #endregion

        #endregion

        #region Konstanten für DocumentProperties
        // Mode selection for the DocumentProperties routine
        private const int DM_IN_PROMPT = 4;     // Invoke the driver's Document Properties dialog box.
        /// <summary>
        /// Makes the driver write the resulting settings into the output buffer.
        /// </summary>
        private const int DM_OUT_BUFFER = 2;     //  DEVMODE-Structure
        private const int DM_IN_BUFFER = 8;      // Merge the input DEVMODE-Structure

        // Return values for IDOK:
        private const int IDOK = 1;
        #endregion

    }
}
