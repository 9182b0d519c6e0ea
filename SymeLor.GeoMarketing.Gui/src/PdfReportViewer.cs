/*
 * Shows a PDF report in a user control with a toolbar for saving, printing, report settings, page
 * navigation and zoom. The PDF is either loaded from a stream the caller passes in or generated
 * from a layer into a memory stream the control owns. The four toolbar event handlers call the
 * public navigation, zoom, save and print methods, and pdfPageView1_PageNumberChanged keeps the
 * navigation buttons and the page box in step with the view. The zoom choice is kept in
 * _LastPageZoom, either as a percentage or as -1, -2 or -3 for the fit modes, and is written back
 * into the PageZoom combo after each load. The order of the combo's items fixes the indices 9 to
 * 11 that the fit modes use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using O2S.Components.PDFView4NET;
using Infragistics.Win.UltraWinToolbars;
using O2S.Components.PDFView4NET.Printing;
using SymeLor.GeoMarketing.Api;
using System.Collections.ObjectModel;
using System.IO;
using SymeLor.GeoMarketing.Reporting;
using System.Drawing.Printing;
using SymeLor.GeoMarketing.Gui.Forms;
using Infragistics.Win;


namespace SymeLor.GeoMarketing.Gui
{
  /// <summary>
  /// Hosts one PDFPageView bound to one PDFDocument. Every report load replaces the content of that
  /// same document object.
  /// </summary>
  internal class PdfReportViewer : System.Windows.Forms.UserControl
  {

    #region Events

    /// <summary>
    /// Raised by Save(string) only after the document has been written. Outside code that calls
    /// Save(fileName) directly also raises it.
    /// </summary>
    public event EventHandler Saved;

    #endregion

    #region Fields

    /// <summary>
    /// Holds the PDF generated by InitializeReport(Layer, ...). It stays open while that document
    /// is shown. CreateNewReportStream replaces it and DisposeReportStream releases it. Streams
    /// passed to InitializeReport(Stream) are never stored here.
    /// </summary>
    MemoryStream _ReportStream;
    /// <summary>
    /// A positive percentage, or -1, -2 or -3 for fit visible, fit width and fit height. Any other
    /// value, such as 0 or -4, leaves the combo unchanged when it is restored.
    /// </summary>
    int _LastPageZoom = 100;

    private System.ComponentModel.IContainer components;
    private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ultraToolbarsManager1;
    private System.Windows.Forms.Panel ReportViewer_Fill_Panel;
    private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _ReportViewer_Toolbars_Dock_Area_Left;
    private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _ReportViewer_Toolbars_Dock_Area_Right;
    private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _ReportViewer_Toolbars_Dock_Area_Top;
    private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _ReportViewer_Toolbars_Dock_Area_Bottom;
    private O2S.Components.PDFView4NET.PDFPageView pdfPageView1;
    private O2S.Components.PDFView4NET.PDFDocument pdfDocument1;
    private System.Windows.Forms.SaveFileDialog saveFileDialog1;
    private System.Windows.Forms.PrintDialog printDialog1;

    #endregion

    #region "Construction"

    public PdfReportViewer()
    {
      // Must run first, because the lines below look up tools by the keys that InitializeComponent
      // creates.
      InitializeComponent();

      // Replaces the toolbar style set in the designer with the application-wide style.
      ultraToolbarsManager1.Style = GuiConstants.ContextMenuStyle;
      // Each tool key used here must match a tool added in InitializeComponent. PagesCount gets no
      // caption here, because its caption is set after each load.
      InitStrings();
      // Replaces the combo items built by the designer with the list from InitZoomCombo, so the
      // runtime item order comes from that method.
      InitZoomCombo();
      // The surrounding fill panel keeps the default cursor, so the hand cursor appears only over
      // the page view.
      this.pdfPageView1.Cursor = Cursors.Hand;
    }

    private void InitStrings()
    {
      ultraToolbarsManager1.Tools["First"].SharedProps.Caption = GuiManager.StringTable.Get("ib_PdfTool_First");
      ultraToolbarsManager1.Tools["Previous"].SharedProps.Caption = GuiManager.StringTable.Get("ib_PdfTool_Previous");
      ultraToolbarsManager1.Tools["Next"].SharedProps.Caption = GuiManager.StringTable.Get("ib_PdfTool_Next");
      ultraToolbarsManager1.Tools["Last"].SharedProps.Caption = GuiManager.StringTable.Get("ib_PdfTool_Last");
      ultraToolbarsManager1.Tools["ZoomIn"].SharedProps.Caption = GuiManager.StringTable.Get("ib_PdfTool_ZoomIn");
      ultraToolbarsManager1.Tools["ZoomOut"].SharedProps.Caption = GuiManager.StringTable.Get("ib_PdfTool_ZoomOut");
      ultraToolbarsManager1.Tools["Save"].SharedProps.Caption = GuiManager.StringTable.Get("ib_PdfTool_Save");
      ultraToolbarsManager1.Tools["Print"].SharedProps.Caption = GuiManager.StringTable.Get("ib_PdfTool_Print");
      ultraToolbarsManager1.Tools["PageNumber"].SharedProps.Caption = GuiManager.StringTable.Get("ib_PdfTool_PageNumber");
      ultraToolbarsManager1.Tools["PageZoom"].SharedProps.Caption = GuiManager.StringTable.Get("ib_PdfTool_PageZoom");
      ultraToolbarsManager1.Tools["ReportSettings"].SharedProps.Caption = GuiManager.StringTable.Get("ib_PdfTool_ReportSettings");
    }

    /// <summary>
    /// The order of the items is part of the contract. initZoomComboWithLastZoom and
    /// AfterToolDeactivate select by index (9 = -1, 10 = -2, 11 = -3), so inserting or reordering
    /// items shifts those lookups.
    /// </summary>
    private void InitZoomCombo()
    {
      ComboBoxTool cmb = (ComboBoxTool)ultraToolbarsManager1.Tools["PageZoom"];
      // Clearing first keeps the designer's items from being duplicated, which would shift the
      // indices that the fit modes rely on.
      cmb.ValueList.ValueListItems.Clear();
      cmb.ValueList.ValueListItems.Add(10, "10%");
      cmb.ValueList.ValueListItems.Add(25, "25%");
      cmb.ValueList.ValueListItems.Add(50, "50%");
      cmb.ValueList.ValueListItems.Add(75, "75%");
      cmb.ValueList.ValueListItems.Add(100, "100%");
      cmb.ValueList.ValueListItems.Add(200, "200%");
      cmb.ValueList.ValueListItems.Add(400, "400%");
      cmb.ValueList.ValueListItems.Add(600, "600%");
      // A second item with the value 100 ("original size") sits at index 8. Selecting it zooms to
      // 100% exactly like the "100%" item at index 4.
      cmb.ValueList.ValueListItems.Add(100, GuiManager.StringTable.Get("ib_PdfTool_OriginalSize"));
      // Negative data values are fit modes rather than percentages. ToolValueChanged sends -1, -2
      // and -3 to FitVisible, FitWidth and FitHeight.
      cmb.ValueList.ValueListItems.Add(-1, GuiManager.StringTable.Get("ib_PdfTool_WindowSize"));
      cmb.ValueList.ValueListItems.Add(-2, GuiManager.StringTable.Get("ib_PdfTool_WindowWidth"));
      cmb.ValueList.ValueListItems.Add(-3, GuiManager.StringTable.Get("ib_PdfTool_WindowHeight"));
    }

    /// <summary>
    /// Maps the stored zoom back onto the PageZoom combo. Positive values are written as "N%" text.
    /// -1, -2 and -3 select indices 9, 10 and 11, which are the window-size, window-width and
    /// window-height items InitZoomCombo adds after the nine percentage items.
    /// </summary>
    private void initZoomComboWithLastZoom()
    {
      // 0 or any negative value other than -1, -2 and -3 matches no branch and leaves the combo as
      // it was.
      if (_LastPageZoom > 0)
      {
        ((TextBoxTool)((ComboBoxTool)ultraToolbarsManager1.Tools["PageZoom"])).Text = _LastPageZoom + "%";
      }
      else if(_LastPageZoom == -3)
      {
        ((ComboBoxTool)ultraToolbarsManager1.Tools["PageZoom"]).SelectedIndex = 11;
      }
      else if(_LastPageZoom == -1)
      {
        ((ComboBoxTool)ultraToolbarsManager1.Tools["PageZoom"]).SelectedIndex = 9;
      }
      else if(_LastPageZoom == -2)
      {
        ((ComboBoxTool)ultraToolbarsManager1.Tools["PageZoom"]).SelectedIndex = 10;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      // The report stream is released whether or not disposing is true, and before the base class
      // disposes.
      DisposeReportStream();
      base.Dispose(disposing);
    }

    /// <summary>
    /// The caller keeps ownership of the stream. It is not stored in _ReportStream, so any stream
    /// generated earlier stays held until the next generated report or Dispose.
    /// </summary>
    public void InitializeReport(System.IO.Stream pdfReportStream)
    {
      // Any failure while loading is reported to the user and not rethrown, so the caller cannot
      // tell whether the load succeeded.
      try
      {
        // Captures the page before Load, because loading a new document can move the view. With
        // this, the reader stays on the same page after a report is regenerated.
        int pageNumberBeforeReload = this.PageNumber;

        // Rewinds first, because a stream that was just written to sits at its end, and loading
        // from there would read nothing.
        pdfReportStream.Position = 0;
        pdfDocument1.Load(pdfReportStream);
        // Refreshes the combo from _LastPageZoom. The line after it shows the page count as "/ N",
        // for example "/ 12" for a 12-page report.
        initZoomComboWithLastZoom();

        ((LabelTool)ultraToolbarsManager1.Tools["PagesCount"]).SharedProps.Caption = "/ " + this.pdfDocument1.Pages.Count;

        // If the view already reports the old page number, assigning it again may not raise
        // PageNumberChanged. The else branch calls the handler directly so the navigation buttons
        // and the page box still reflect the new document's page count.
        if (this.PageNumber != pageNumberBeforeReload)
        {
          this.PageNumber = pageNumberBeforeReload;
        }
        else
        {
          pdfPageView1_PageNumberChanged(this, null);
        }
      }
      catch(Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// Generates the report, loads it, restores the zoom shown in the combo and refreshes the page
    /// count and navigation. Unlike the stream overload, this path does not put back the previous
    /// page number.
    /// </summary>
    public void InitializeReport(Layer layer, int[] columnIndices, int[] objectKeys, bool statisticsVisible)
    {

      try
      {

        PdfReportManager reportManager = new PdfReportManager();

        // Disposes the stream of the previous report before creating a new one, so at most one
        // report stream is held. The stream stays open after Load, and Dispose releases it.
        CreateNewReportStream();

        // columnIndices, objectKeys and statisticsVisible are passed through unchanged to the
        // report generator.
        reportManager.CreateLayerReport(layer, null, _ReportStream, columnIndices, objectKeys, statisticsVisible);

        // CreateLayerReport leaves the position at the end of the written PDF. Load needs it back
        // at 0.
        _ReportStream.Position = 0;

        pdfDocument1.Load(_ReportStream);
        // Uses the same mapping as initZoomComboWithLastZoom, so any change to the combo's item
        // order must be made in both places.
        if(_LastPageZoom>0) 
        {
          ((TextBoxTool)((ComboBoxTool)this.ultraToolbarsManager1.Tools["PageZoom"])).Text = this._LastPageZoom+"%";
        }
        else if(_LastPageZoom ==-3) 
        {
          ((ComboBoxTool)this.ultraToolbarsManager1.Tools["PageZoom"]).SelectedIndex = 11;
        }
        else if(_LastPageZoom ==-1) 
        {
          ((ComboBoxTool)this.ultraToolbarsManager1.Tools["PageZoom"]).SelectedIndex = 9;
        }
        else if(_LastPageZoom ==-2) 
        {
          ((ComboBoxTool)this.ultraToolbarsManager1.Tools["PageZoom"]).SelectedIndex = 10;
        }

        ((LabelTool)ultraToolbarsManager1.Tools["PagesCount"]).SharedProps.Caption = "/ " + this.pdfDocument1.Pages.Count;
        
        // Called directly so the navigation buttons and page box are refreshed even when the page
        // number does not change on load.
        pdfPageView1_PageNumberChanged(this, null);
       
      }
      catch(Exception ex)
      {
        // Errors from generation and loading are shown to the user. The previous report stream has
        // already been disposed at this point.
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// Converts the visible columns into indices in layer column order, not in the order of
    /// visibleColumns. For example, columns {C2, C0} over layer columns C0..C3 give [0, 2]. A null
    /// argument makes the call a no-op.
    /// </summary>
    public void UpdateReport(Layer layer, Collection<Column> visibleColumns, int[] objectKeys, bool statisticsVisible)
    {
      if (layer == null || visibleColumns == null || objectKeys == null)
      {
        return;
      }
      // Sized by visibleColumns.Count. If a visible column is not in layer.Columns, the trailing
      // slots stay 0, which is column 0.
      int[] indices = new int[visibleColumns.Count];
      int counter = 0;
      // Walks the layer's columns instead of visibleColumns, so the indices come out ascending in
      // layer order. Contains uses the collection's equality check on Column.
      for (int i = 0; i < layer.Columns.Count; i++)
      {
        if (visibleColumns.Contains(layer.Columns[i]))
        {
          indices[counter] = i;
          counter++;
        }
      }
      InitializeReport(layer, indices, objectKeys, statisticsVisible);
    }

    /// <summary>
    /// Steps down by 10% of the current zoom, never below 10%. For example, 100 gives 90, and 11
    /// gives 10 after truncation to int.
    /// </summary>
    public void ZoomOut()
    {
      ((TextBoxTool)this.ultraToolbarsManager1.Tools["PageZoom"]).Text = Math.Max(10, (int)(pdfPageView1.Zoom * 0.9)) + "%";
      // Writes the new percentage as text and parses it back, so ParseComboText applies the zoom,
      // switches to percentage mode and updates _LastPageZoom. For example, 100 becomes "90%" and
      // then 90. In a fit mode, the starting point is whatever zoom the view currently has.
      ParseComboText(((TextBoxTool)this.ultraToolbarsManager1.Tools["PageZoom"]).Text);
    }

    /// <summary>
    /// Steps up by 10%, capped at 800. Truncation can stall growth at small zooms: 10 * 1.1 = 11,
    /// but 5 * 1.1 = 5.5 gives 5.
    /// </summary>
    public void ZoomIn()
    {
      ((TextBoxTool)this.ultraToolbarsManager1.Tools["PageZoom"]).Text = Math.Min(800, (int)(pdfPageView1.Zoom * 1.1)) + "%";
      // As in ZoomOut, the text round trip applies the zoom and stores it. For example, 100
      // becomes "110%" and then 110.
      ParseComboText(((TextBoxTool)this.ultraToolbarsManager1.Tools["PageZoom"]).Text);
    }
    
    
    /// <summary>
    /// The setter also updates the combo so it shows the zoom. It does not apply the zoom to the
    /// page view; that happens on the next load.
    /// </summary>
    public int LastPageZoom
    {
      get { return _LastPageZoom; }
      set { _LastPageZoom = value;
      // Combo selection changes made here go through the toolbar, so any value-changed handling
      // happens as the combo reacts.
      initZoomComboWithLastZoom();
      }
    }
    #endregion

    #region Actions

    /// <summary>
    /// With showDialog false, the document's existing printer settings are used without asking.
    /// Cancelling the dialog prints nothing.
    /// </summary>
    public void Print(PrintDocument document, bool showDialog)
    {
      printDialog1.Document = document;
      if (showDialog)
      {
        if (printDialog1.ShowDialog(this) != DialogResult.OK)
        {
          return;
        }
      }
      // Prints at actual size rather than scaled to the paper, using the printer settings chosen
      // in the dialog.
      PDFPrintSettings settings = new PDFPrintSettings(printDialog1.Document.PrinterSettings);
      settings.PageScaling = PageScaling.ActualSize;
      this.pdfDocument1.Print(settings);
    }

    /// <summary>
    /// Returns false when the dialog is cancelled, when GuiTools.CheckFileAccessRW rejects the
    /// file, or when any exception is thrown. Saved is raised only on success.
    /// </summary>
    public bool Save()
    {
      try
      {
        if (saveFileDialog1.ShowDialog(this) == DialogResult.Cancel)
        {
          return false;
        }
        // A rejected file returns false without saving and without raising Saved.
        if (!GuiTools.CheckFileAccessRW(saveFileDialog1.FileName))
        {
          return false;
        }
        Save(saveFileDialog1.FileName);
        return true;
      }
      catch(Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
        return false;
      }
    }

    /// <summary>
    /// Exceptions from writing the file reach the caller, because this overload has no catch. The
    /// parameterless Save catches them for the toolbar path.
    /// </summary>
    public void Save(string fileName)
    {
      this.pdfDocument1.Save(fileName);
      if (this.Saved != null)
      {
        this.Saved(this, new EventArgs());
      }
    }

    public void GoToFirstPage()
    {
      // The view moves the page. The button and page-box state is updated through the
      // PageNumberChanged handler wired in InitializeComponent.
      pdfPageView1.GoToFirstPage();
    }

    public void GoToPrevPage()
    {
      pdfPageView1.GoToPrevPage();
    }

    public void GoToNextPage()
    {
      pdfPageView1.GoToNextPage();
    }

    public void GoToLastPage()
    {
      pdfPageView1.GoToLastPage();
    }
    #endregion

    #region Properties

    /// <summary>
    /// Zero-based, passed straight to the view. The page box shows this value plus 1.
    /// </summary>
    public int PageNumber
    {
      get { return pdfPageView1.PageNumber; }
      set { pdfPageView1.PageNumber = value; }
    }

    public int PageCount
    {
      // 0 when the loaded document has no pages.
      get { return pdfDocument1.Pages.Count; }
    }

    public void FitVisible()
    {
      // The three fit methods change only the view's mode. They do not update _LastPageZoom, so a
      // fit mode set from outside the combo is not restored after a reload.
      pdfPageView1.ZoomMode = PDFZoomMode.FitVisible;
    }

    public void FitWidth()
    {
      pdfPageView1.ZoomMode = PDFZoomMode.FitWidth;
    }

    public void FitHeight()
    {
      pdfPageView1.ZoomMode = PDFZoomMode.FitHeight;
    }

    public void Zoom(float percentage)
    {
      // Sets the percentage before switching the mode to Percentage. Neither the combo text nor
      // _LastPageZoom is touched here; ParseComboText and ToolValueChanged do that.
      this.pdfPageView1.Zoom = percentage;
      this.pdfPageView1.ZoomMode = PDFZoomMode.Percentage;
    }

    public bool ToolbarVisible
    {
      // Hides or shows the whole toolbar manager, both toolbars at once.
      get { return ultraToolbarsManager1.Visible; }
      set { ultraToolbarsManager1.Visible = value; }
    }

    public bool PrintButtonVisible
    {
      get { return ultraToolbarsManager1.Tools["Print"].SharedProps.Visible; }
      set { ultraToolbarsManager1.Tools["Print"].SharedProps.Visible = value; }
    }

    public bool SaveButtonVisible
    {
      get { return ultraToolbarsManager1.Tools["Save"].SharedProps.Visible; }
      set { ultraToolbarsManager1.Tools["Save"].SharedProps.Visible = value; }
    }

    #endregion

    #region Events

    /// <summary>
    /// PageNumber is zero-based, while the page box shows it one-based. The first-page check comes
    /// before the last-page check, so a one-page document disables all four navigation buttons.
    /// </summary>
    private void pdfPageView1_PageNumberChanged(object sender, EventArgs e)
    {
      // For a 3-page document: on page 0, First and Previous are off and Next and Last are on. On
      // page 2, Next and Last are off. On page 1, all four are on. For an empty document on page
      // 0, all four are off.
      if (pdfPageView1.PageNumber == 0)
      {
        ultraToolbarsManager1.Tools["First"].SharedProps.Enabled = false;
        ultraToolbarsManager1.Tools["Previous"].SharedProps.Enabled = false;
        ultraToolbarsManager1.Tools["Next"].SharedProps.Enabled = pdfDocument1.Pages.Count > 1;
        ultraToolbarsManager1.Tools["Last"].SharedProps.Enabled = pdfDocument1.Pages.Count > 1;
      }
      else if (pdfPageView1.PageNumber == pdfDocument1.Pages.Count - 1)
      {
        ultraToolbarsManager1.Tools["First"].SharedProps.Enabled = true;
        ultraToolbarsManager1.Tools["Previous"].SharedProps.Enabled = true;
        ultraToolbarsManager1.Tools["Next"].SharedProps.Enabled = false;
        ultraToolbarsManager1.Tools["Last"].SharedProps.Enabled = false;
      }
      else
      {
        ultraToolbarsManager1.Tools["First"].SharedProps.Enabled = true;
        ultraToolbarsManager1.Tools["Previous"].SharedProps.Enabled = true;
        ultraToolbarsManager1.Tools["Next"].SharedProps.Enabled = true;
        ultraToolbarsManager1.Tools["Last"].SharedProps.Enabled = true;
      }
      ((TextBoxTool)ultraToolbarsManager1.Tools["PageNumber"]).Text = (pdfPageView1.PageNumber + 1).ToString();
    }

    /// <summary>
    /// Enter commits the text typed into the page box or the zoom box. A page number outside
    /// 1..PageCount restores the current page. Text that is not a number is left as typed until the
    /// tool deactivates.
    /// </summary>
    private void ultraToolbarsManager1_ToolKeyUp(object sender, ToolKeyEventArgs e)
    {
      if (e.Tool.Key == "PageNumber")
      {
        if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
        {
          int pageNumber = -1;
          // Text that is not a whole number skips both branches, so the typed text stays until
          // AfterToolDeactivate restores it.
          if (int.TryParse(((TextBoxTool)this.ultraToolbarsManager1.Tools["PageNumber"]).Text, out pageNumber))
          {
            if (pageNumber <= PageCount && pageNumber > 0)
            {
              // The typed number is one-based and the view's page is zero-based, so typing "3"
              // shows page index 2.
              pdfPageView1.PageNumber = pageNumber -1;
            }
            else
            {
              ((TextBoxTool)this.ultraToolbarsManager1.Tools["PageNumber"]).Text = (pdfPageView1.PageNumber + 1).ToString();
            }
          }
        }
      }
      else if(e.Tool.Key == "PageZoom")
      {
        if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
        {
          // Applies the typed zoom only on Enter; other keys leave the view unchanged.
          ParseComboText(((ComboBoxTool)e.Tool).Text);
        }
      }
    }

    /// <summary>
    /// On losing focus, rewrites the page and zoom boxes from the view's actual state, discarding
    /// text that was typed but not committed.
    /// </summary>
    private void ultraToolbarsManager1_AfterToolDeactivate(object sender, ToolEventArgs e)
    {
      if (e.Tool.Key == "PageNumber")
      {
        // Writes the text only when it differs from the current page, so a page box that is
        // already correct is left alone.
        if (((TextBoxTool)this.ultraToolbarsManager1.Tools["PageNumber"]).Text.Equals((pdfPageView1.PageNumber + 1).ToString()) == false)
        {
          ((TextBoxTool)this.ultraToolbarsManager1.Tools["PageNumber"]).Text = (pdfPageView1.PageNumber + 1).ToString();
        }
      }
      if(e.Tool.Key == "PageZoom")
      {
        if(pdfPageView1.ZoomMode == PDFZoomMode.Percentage) 
        {

          // Compares against the float zoom formatted in the current culture. For example, 90
          // shows as "90%", and 33.5 shows with the culture's decimal separator.
          if (!((TextBoxTool)((ComboBoxTool)this.ultraToolbarsManager1.Tools["PageZoom"])).Text.Equals(pdfPageView1.Zoom+"%"))
          {
            ((TextBoxTool)((ComboBoxTool)this.ultraToolbarsManager1.Tools["PageZoom"])).Text = this.pdfPageView1.Zoom + "%";
          }
        }

        else if(pdfPageView1.ZoomMode == PDFZoomMode.FitHeight) 
        {
            ((ComboBoxTool)this.ultraToolbarsManager1.Tools["PageZoom"]).SelectedIndex = 11;
        }
        else if(pdfPageView1.ZoomMode == PDFZoomMode.FitVisible) 
        {
          ((ComboBoxTool)this.ultraToolbarsManager1.Tools["PageZoom"]).SelectedIndex = 9;
        }
        else if(pdfPageView1.ZoomMode == PDFZoomMode.FitWidth) 
        {
          ((ComboBoxTool)this.ultraToolbarsManager1.Tools["PageZoom"]).SelectedIndex = 10;
        }
      }
    }

    /// <summary>
    /// All exceptions from toolbar actions are caught here and reported to the user.
    /// </summary>
    private void ultraToolbarsManager1_ToolClick(object sender, ToolClickEventArgs e)
    {
      try
      {
        // Cases match the tool keys created in InitializeComponent. Other keys, such as the page
        // box, the page count label and the zoom combo, are handled by the key and value handlers
        // instead.
        switch (e.Tool.Key)
        {
          case "First":
            this.GoToFirstPage();
            break;

          case "Previous":
            this.GoToPrevPage();
            break;

          case "Next":
            this.GoToNextPage();
            break;

          case "Last":
            this.GoToLastPage();
            break;

          case "ZoomIn":
            this.ZoomIn();
            break;

          case "ZoomOut":
            this.ZoomOut();
            break;

          case "Save":
            this.Save();
            break;

          case "Print":
            // The toolbar always prints the application's shared PrintDocument and always shows
            // the dialog first.
            this.Print(GuiComponentAccessor.Instance.RegioApplication.PrintDocument, true);
            break;
          case "ReportSettings":
            ChangeReportSettings();
            break;
        }
      }
      catch(Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }

    private void ChangeReportSettings()
    {
      GuiComponentAccessor.Instance.ShowReportConfigDialog(this.ParentForm);
    }

    /// <summary>
    /// A typed value has no SelectedItem and goes through ParseComboText. A selected list item
    /// carries an int, with negative values standing for fit modes.
    /// </summary>
    private void ultraToolbarsManager1_ToolValueChanged(object sender, ToolEventArgs e)
    {
      if (e.Tool.Key == "PageZoom")
      {
        // SelectedItem is null when the text was typed rather than picked from the list.
        if (((ComboBoxTool)e.Tool).SelectedItem == null)
        {
          ParseComboText(((ComboBoxTool)e.Tool).Text);
        }
        else if(((ValueListItem)((ComboBoxTool)e.Tool).SelectedItem).DataValue != null && 
          ((ValueListItem)((ComboBoxTool)e.Tool).SelectedItem).DataValue is int)
        {
          // Every item added by InitZoomCombo carries an int, so picking from the list always
          // reaches this point.
          int val = (int)((ValueListItem)((ComboBoxTool)e.Tool).SelectedItem).DataValue;
          // Stored before the mode is applied, so the next reload restores the same choice.
          _LastPageZoom=val;
          if(val < 0)
          {
            if(val == -1)
            {
              FitVisible();
              return;
            }
            if(val == -2)
            {
              FitWidth();
              return;
            }
            if(val == -3)
            {
              FitHeight();
              return;
            }
          }
          else
          {
            // Covers 10 to 600 and both 100 items, which all zoom as percentages.
            Zoom(val);
            return;
          }
        }
      }
    }

    /// <summary>
    /// Accepts "150" or "150%". Values in (0, 800] are applied. Any other number resets the text to
    /// the current zoom. Text that is not a number changes nothing.
    /// </summary>
    private void ParseComboText(string text)
    {
      // Only one trailing percent sign is removed, so "150%" becomes "150".
      if (text.EndsWith("%"))
      {
        text = text.Substring(0, text.Length - 1);
      }
      float val = -1;
      // float.TryParse uses the current culture, so the decimal separator the user types must
      // match it.
      if(float.TryParse(text, out val))
      {
        // The upper limit of 800 matches the cap in ZoomIn. Zero and negative values are rejected,
        // so fit-mode values never arrive here as text.
        if (val <= 800 && val > 0)
        {
          Zoom(val);
          ((TextBoxTool)this.ultraToolbarsManager1.Tools["PageZoom"]).Text = val + "%";
          // Truncated to int for storage. For example, 33.5 is kept as 33 and becomes "33%" on
          // reload.
          _LastPageZoom = (int)val;
          return;
        }
        else
        {
          ((TextBoxTool)this.ultraToolbarsManager1.Tools["PageZoom"]).Text = this.pdfPageView1.Zoom + "%";
          // For example, typing "900" while the view is at 75% writes "75%" back and stores 75.
          _LastPageZoom = (int)this.pdfPageView1.Zoom;
        }
      }
    }

    #endregion
    #region Report Stream
    private void CreateNewReportStream()
    {
      // Disposes the old stream first, so at most one generated stream exists at a time.
      DisposeReportStream();
      _ReportStream = new MemoryStream();
    }
    /// <summary>
    /// Exceptions from Dispose are ignored, and the field is always cleared, so calling this again
    /// is harmless.
    /// </summary>
    private void DisposeReportStream()
    {
      try
      {
        // Leaves the field at null even when Dispose throws, so a later CreateNewReportStream
        // starts from a clean state.
        if (_ReportStream != null)
          _ReportStream.Dispose();
      }
      catch { }
      finally
      {
        _ReportStream = null;
      }
    }
    #endregion

    #region Component Designer generated code

    /// <summary>
    /// Builds two toolbars docked at the top in row 0. "Report", in column 0, holds Save, Print,
    /// ReportSettings, the four navigation buttons, the page box and the page-count label. "Pages",
    /// in column 1, holds ZoomIn, ZoomOut and the zoom combo. Icons and resource text go on the
    /// manager-level tools, which share their properties with the toolbar instances that have the
    /// same key. The page view is bound to pdfDocument1 in one-column layout with no interactive
    /// work mode, and its PageNumberChanged event is wired here. The four toolbar handlers are
    /// attached at the end.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PdfReportViewer));
      Infragistics.Win.UltraWinToolbars.UltraToolbar ultraToolbar1 = new Infragistics.Win.UltraWinToolbars.UltraToolbar("Report");
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Save");
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Print");
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool3 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ReportSettings");
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool4 = new Infragistics.Win.UltraWinToolbars.ButtonTool("First");
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool5 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Previous");
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool6 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Next");
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool7 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Last");
      Infragistics.Win.UltraWinToolbars.TextBoxTool textBoxTool1 = new Infragistics.Win.UltraWinToolbars.TextBoxTool("PageNumber");
      Infragistics.Win.UltraWinToolbars.LabelTool labelTool1 = new Infragistics.Win.UltraWinToolbars.LabelTool("PagesCount");
      Infragistics.Win.UltraWinToolbars.UltraToolbar ultraToolbar2 = new Infragistics.Win.UltraWinToolbars.UltraToolbar("Pages");
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool8 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ZoomIn");
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool18 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ZoomOut");
      Infragistics.Win.UltraWinToolbars.ComboBoxTool comboBoxTool1 = new Infragistics.Win.UltraWinToolbars.ComboBoxTool("PageZoom");
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool9 = new Infragistics.Win.UltraWinToolbars.ButtonTool("First");
      Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool10 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Previous");
      Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool11 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Next");
      Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool12 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Last");
      Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
      Infragistics.Win.UltraWinToolbars.TextBoxTool textBoxTool2 = new Infragistics.Win.UltraWinToolbars.TextBoxTool("PageNumber");
      Infragistics.Win.UltraWinToolbars.LabelTool labelTool2 = new Infragistics.Win.UltraWinToolbars.LabelTool("PagesCount");
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool13 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ZoomIn");
      Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool14 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ZoomOut");
      Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
      Infragistics.Win.UltraWinToolbars.ComboBoxTool comboBoxTool2 = new Infragistics.Win.UltraWinToolbars.ComboBoxTool("PageZoom");
      Infragistics.Win.ValueList valueList1 = new Infragistics.Win.ValueList(0);
      Infragistics.Win.ValueListItem valueListItem1 = new Infragistics.Win.ValueListItem();
      Infragistics.Win.ValueListItem valueListItem2 = new Infragistics.Win.ValueListItem();
      Infragistics.Win.ValueListItem valueListItem3 = new Infragistics.Win.ValueListItem();
      Infragistics.Win.ValueListItem valueListItem4 = new Infragistics.Win.ValueListItem();
      Infragistics.Win.ValueListItem valueListItem5 = new Infragistics.Win.ValueListItem();
      Infragistics.Win.ValueListItem valueListItem6 = new Infragistics.Win.ValueListItem();
      Infragistics.Win.ValueListItem valueListItem7 = new Infragistics.Win.ValueListItem();
      Infragistics.Win.ValueListItem valueListItem8 = new Infragistics.Win.ValueListItem();
      Infragistics.Win.ValueListItem valueListItem9 = new Infragistics.Win.ValueListItem();
      Infragistics.Win.ValueListItem valueListItem10 = new Infragistics.Win.ValueListItem();
      Infragistics.Win.ValueListItem valueListItem11 = new Infragistics.Win.ValueListItem();
      Infragistics.Win.ValueListItem valueListItem12 = new Infragistics.Win.ValueListItem();
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool15 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Save");
      Infragistics.Win.Appearance appearance7 = new Infragistics.Win.Appearance();
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool16 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Print");
      Infragistics.Win.Appearance appearance8 = new Infragistics.Win.Appearance();
      Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool17 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ReportSettings");
      Infragistics.Win.Appearance appearance9 = new Infragistics.Win.Appearance();
      this.ReportViewer_Fill_Panel = new System.Windows.Forms.Panel();
      this.pdfPageView1 = new O2S.Components.PDFView4NET.PDFPageView();
      this.pdfDocument1 = new O2S.Components.PDFView4NET.PDFDocument(this.components);
      this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
      this.printDialog1 = new System.Windows.Forms.PrintDialog();
      this._ReportViewer_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
      this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
      this._ReportViewer_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
      this._ReportViewer_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
      this._ReportViewer_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
      this.ReportViewer_Fill_Panel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
      this.SuspendLayout();
      // 
      // ReportViewer_Fill_Panel
      // 
      this.ReportViewer_Fill_Panel.Controls.Add(this.pdfPageView1);
      this.ReportViewer_Fill_Panel.Cursor = System.Windows.Forms.Cursors.Default;
      resources.ApplyResources(this.ReportViewer_Fill_Panel, "ReportViewer_Fill_Panel");
      this.ReportViewer_Fill_Panel.Name = "ReportViewer_Fill_Panel";
      // 
      // pdfPageView1
      // 
      resources.ApplyResources(this.pdfPageView1, "pdfPageView1");
      this.pdfPageView1.Document = this.pdfDocument1;
      this.pdfPageView1.Name = "pdfPageView1";
      this.pdfPageView1.PageDisplayLayout = O2S.Components.PDFView4NET.PDFPageDisplayLayout.OneColumn;
      this.pdfPageView1.PageNumber = 0;
      this.pdfPageView1.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
      this.pdfPageView1.WorkMode = O2S.Components.PDFView4NET.UserInteractiveWorkMode.None;
      this.pdfPageView1.PageNumberChanged += new System.EventHandler<System.EventArgs>(this.pdfPageView1_PageNumberChanged);
      // 
      // pdfDocument1
      // 
      this.pdfDocument1.PageLayout = O2S.Components.PDFView4NET.PDFPageLayout.SinglePage;
      this.pdfDocument1.PageMode = O2S.Components.PDFView4NET.PDFPageMode.UseNone;
      this.pdfDocument1.SerialNumber = "YOUR-PDFVIEW4NET-SERIAL-NUMBER";
      // 
      // saveFileDialog1
      // 
      this.saveFileDialog1.DefaultExt = "pdf";
      resources.ApplyResources(this.saveFileDialog1, "saveFileDialog1");
      this.saveFileDialog1.SupportMultiDottedExtensions = true;
      // 
      // printDialog1
      // 
      this.printDialog1.AllowSelection = true;
      this.printDialog1.AllowSomePages = true;
      this.printDialog1.UseEXDialog = true;
      // 
      // _ReportViewer_Toolbars_Dock_Area_Left
      // 
      this._ReportViewer_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
      this._ReportViewer_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
      this._ReportViewer_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
      this._ReportViewer_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
      resources.ApplyResources(this._ReportViewer_Toolbars_Dock_Area_Left, "_ReportViewer_Toolbars_Dock_Area_Left");
      this._ReportViewer_Toolbars_Dock_Area_Left.Name = "_ReportViewer_Toolbars_Dock_Area_Left";
      this._ReportViewer_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1;
      // 
      // ultraToolbarsManager1
      // 
      this.ultraToolbarsManager1.DesignerFlags = 1;
      this.ultraToolbarsManager1.DockWithinContainer = this;
      this.ultraToolbarsManager1.RuntimeCustomizationOptions = Infragistics.Win.UltraWinToolbars.RuntimeCustomizationOptions.None;
      this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
      this.ultraToolbarsManager1.ShowQuickCustomizeButton = false;
      this.ultraToolbarsManager1.ShowShortcutsInToolTips = true;
      this.ultraToolbarsManager1.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.Office2013;
      ultraToolbar1.DockedColumn = 0;
      ultraToolbar1.DockedRow = 0;
      buttonTool4.InstanceProps.IsFirstInGroup = true;
      textBoxTool1.InstanceProps.IsFirstInGroup = true;
      textBoxTool1.InstanceProps.Width = 31;
      labelTool1.InstanceProps.Width = 27;
      ultraToolbar1.NonInheritedTools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool1,
            buttonTool2,
            buttonTool3,
            buttonTool4,
            buttonTool5,
            buttonTool6,
            buttonTool7,
            textBoxTool1,
            labelTool1});
      ultraToolbar1.Settings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
      ultraToolbar1.Settings.AllowDockBottom = Infragistics.Win.DefaultableBoolean.False;
      ultraToolbar1.Settings.AllowDockLeft = Infragistics.Win.DefaultableBoolean.False;
      ultraToolbar1.Settings.AllowDockRight = Infragistics.Win.DefaultableBoolean.False;
      ultraToolbar1.Settings.AllowDockTop = Infragistics.Win.DefaultableBoolean.True;
      ultraToolbar1.Settings.AllowFloating = Infragistics.Win.DefaultableBoolean.False;
      ultraToolbar1.Settings.AllowHiding = Infragistics.Win.DefaultableBoolean.False;
      ultraToolbar1.Settings.BorderStyleDocked = Infragistics.Win.UIElementBorderStyle.None;
      ultraToolbar2.DockedColumn = 1;
      ultraToolbar2.DockedRow = 0;
      comboBoxTool1.InstanceProps.Width = 101;
      ultraToolbar2.NonInheritedTools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool8,
            buttonTool18,
            comboBoxTool1});
      this.ultraToolbarsManager1.Toolbars.AddRange(new Infragistics.Win.UltraWinToolbars.UltraToolbar[] {
            ultraToolbar1,
            ultraToolbar2});
      appearance1.Image = IconResources.navigate_beginning_16;
      buttonTool9.SharedPropsInternal.AppearancesSmall.Appearance = appearance1;
      resources.ApplyResources(buttonTool9.SharedPropsInternal, "buttonTool9.SharedPropsInternal");
      buttonTool9.ForceApplyResources = "SharedPropsInternal";
      appearance2.Image = IconResources.navigate_left_16;
      buttonTool10.SharedPropsInternal.AppearancesSmall.Appearance = appearance2;
      resources.ApplyResources(buttonTool10.SharedPropsInternal, "buttonTool10.SharedPropsInternal");
      buttonTool10.ForceApplyResources = "SharedPropsInternal";
      appearance3.Image = IconResources.navigate_right3_16;
      buttonTool11.SharedPropsInternal.AppearancesSmall.Appearance = appearance3;
      resources.ApplyResources(buttonTool11.SharedPropsInternal, "buttonTool11.SharedPropsInternal");
      buttonTool11.ForceApplyResources = "SharedPropsInternal";
      appearance4.Image = IconResources.navigate_end_16;
      buttonTool12.SharedPropsInternal.AppearancesSmall.Appearance = appearance4;
      resources.ApplyResources(buttonTool12.SharedPropsInternal, "buttonTool12.SharedPropsInternal");
      buttonTool12.ForceApplyResources = "SharedPropsInternal";
      resources.ApplyResources(textBoxTool2.SharedPropsInternal, "textBoxTool2.SharedPropsInternal");
      textBoxTool2.ForceApplyResources = "SharedPropsInternal";
      resources.ApplyResources(labelTool2.SharedPropsInternal, "labelTool2.SharedPropsInternal");
      labelTool2.SharedPropsInternal.DisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.TextOnlyAlways;
      labelTool2.SharedPropsInternal.Width = 10;
      labelTool2.ForceApplyResources = "SharedPropsInternal";
      appearance5.Image = IconResources.plus_16;
      buttonTool13.SharedPropsInternal.AppearancesSmall.Appearance = appearance5;
      resources.ApplyResources(buttonTool13.SharedPropsInternal, "buttonTool13.SharedPropsInternal");
      buttonTool13.ForceApplyResources = "SharedPropsInternal";
      appearance6.Image = IconResources.minus_16;
      buttonTool14.SharedPropsInternal.AppearancesSmall.Appearance = appearance6;
      resources.ApplyResources(buttonTool14.SharedPropsInternal, "buttonTool14.SharedPropsInternal");
      buttonTool14.ForceApplyResources = "SharedPropsInternal";
      comboBoxTool2.DropDownStyle = Infragistics.Win.DropDownStyle.Default;
      resources.ApplyResources(comboBoxTool2.SharedPropsInternal, "comboBoxTool2.SharedPropsInternal");
      valueList1.MaxDropDownItems = 12;
      resources.ApplyResources(valueListItem1, "valueListItem1");
      valueListItem1.ForceApplyResources = "";
      resources.ApplyResources(valueListItem2, "valueListItem2");
      valueListItem2.ForceApplyResources = "";
      resources.ApplyResources(valueListItem3, "valueListItem3");
      valueListItem3.ForceApplyResources = "";
      resources.ApplyResources(valueListItem4, "valueListItem4");
      valueListItem4.ForceApplyResources = "";
      resources.ApplyResources(valueListItem5, "valueListItem5");
      valueListItem5.ForceApplyResources = "";
      resources.ApplyResources(valueListItem6, "valueListItem6");
      valueListItem6.ForceApplyResources = "";
      resources.ApplyResources(valueListItem7, "valueListItem7");
      valueListItem7.ForceApplyResources = "";
      resources.ApplyResources(valueListItem8, "valueListItem8");
      valueListItem8.ForceApplyResources = "";
      valueListItem9.DataValue = 100;
      resources.ApplyResources(valueListItem9, "valueListItem9");
      valueListItem9.ForceApplyResources = "";
      valueListItem10.DataValue = -1;
      resources.ApplyResources(valueListItem10, "valueListItem10");
      valueListItem10.ForceApplyResources = "";
      valueListItem11.DataValue = -2;
      resources.ApplyResources(valueListItem11, "valueListItem11");
      valueListItem11.ForceApplyResources = "";
      valueListItem12.DataValue = -3;
      resources.ApplyResources(valueListItem12, "valueListItem12");
      valueListItem12.ForceApplyResources = "";
      valueList1.ValueListItems.AddRange(new Infragistics.Win.ValueListItem[] {
            valueListItem1,
            valueListItem2,
            valueListItem3,
            valueListItem4,
            valueListItem5,
            valueListItem6,
            valueListItem7,
            valueListItem8,
            valueListItem9,
            valueListItem10,
            valueListItem11,
            valueListItem12});
      comboBoxTool2.ValueList = valueList1;
      comboBoxTool2.ForceApplyResources = "SharedPropsInternal";
      appearance7.Image = IconResources.floppy_disk_16;
      buttonTool15.SharedPropsInternal.AppearancesSmall.Appearance = appearance7;
      resources.ApplyResources(buttonTool15.SharedPropsInternal, "buttonTool15.SharedPropsInternal");
      buttonTool15.ForceApplyResources = "SharedPropsInternal";
      appearance8.Image = IconResources.printer3_16;
      buttonTool16.SharedPropsInternal.AppearancesSmall.Appearance = appearance8;
      resources.ApplyResources(buttonTool16.SharedPropsInternal, "buttonTool16.SharedPropsInternal");
      buttonTool16.ForceApplyResources = "SharedPropsInternal";
      appearance9.Image = IconResources.document_gear_16;
      buttonTool17.SharedPropsInternal.AppearancesSmall.Appearance = appearance9;
      resources.ApplyResources(buttonTool17.SharedPropsInternal, "buttonTool17.SharedPropsInternal");
      buttonTool17.ForceApplyResources = "SharedPropsInternal";
      this.ultraToolbarsManager1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool9,
            buttonTool10,
            buttonTool11,
            buttonTool12,
            textBoxTool2,
            labelTool2,
            buttonTool13,
            buttonTool14,
            comboBoxTool2,
            buttonTool15,
            buttonTool16,
            buttonTool17});
      this.ultraToolbarsManager1.AfterToolDeactivate += new Infragistics.Win.UltraWinToolbars.ToolEventHandler(this.ultraToolbarsManager1_AfterToolDeactivate);
      this.ultraToolbarsManager1.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.ultraToolbarsManager1_ToolClick);
      this.ultraToolbarsManager1.ToolKeyUp += new Infragistics.Win.UltraWinToolbars.ToolKeyEventHandler(this.ultraToolbarsManager1_ToolKeyUp);
      this.ultraToolbarsManager1.ToolValueChanged += new Infragistics.Win.UltraWinToolbars.ToolEventHandler(this.ultraToolbarsManager1_ToolValueChanged);
      // 
      // _ReportViewer_Toolbars_Dock_Area_Right
      // 
      this._ReportViewer_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
      this._ReportViewer_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
      this._ReportViewer_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
      this._ReportViewer_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
      resources.ApplyResources(this._ReportViewer_Toolbars_Dock_Area_Right, "_ReportViewer_Toolbars_Dock_Area_Right");
      this._ReportViewer_Toolbars_Dock_Area_Right.Name = "_ReportViewer_Toolbars_Dock_Area_Right";
      this._ReportViewer_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1;
      // 
      // _ReportViewer_Toolbars_Dock_Area_Top
      // 
      this._ReportViewer_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
      this._ReportViewer_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
      this._ReportViewer_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
      this._ReportViewer_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
      resources.ApplyResources(this._ReportViewer_Toolbars_Dock_Area_Top, "_ReportViewer_Toolbars_Dock_Area_Top");
      this._ReportViewer_Toolbars_Dock_Area_Top.Name = "_ReportViewer_Toolbars_Dock_Area_Top";
      this._ReportViewer_Toolbars_Dock_Area_Top.ToolbarsManager = this.ultraToolbarsManager1;
      // 
      // _ReportViewer_Toolbars_Dock_Area_Bottom
      // 
      this._ReportViewer_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
      this._ReportViewer_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
      this._ReportViewer_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
      this._ReportViewer_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
      resources.ApplyResources(this._ReportViewer_Toolbars_Dock_Area_Bottom, "_ReportViewer_Toolbars_Dock_Area_Bottom");
      this._ReportViewer_Toolbars_Dock_Area_Bottom.Name = "_ReportViewer_Toolbars_Dock_Area_Bottom";
      this._ReportViewer_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1;
      // 
      // PdfReportViewer
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.ReportViewer_Fill_Panel);
      this.Controls.Add(this._ReportViewer_Toolbars_Dock_Area_Left);
      this.Controls.Add(this._ReportViewer_Toolbars_Dock_Area_Right);
      this.Controls.Add(this._ReportViewer_Toolbars_Dock_Area_Bottom);
      this.Controls.Add(this._ReportViewer_Toolbars_Dock_Area_Top);
      this.Name = "PdfReportViewer";
      this.ReportViewer_Fill_Panel.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
      this.ResumeLayout(false);
    }

    #endregion

  }
}
