/*
 * Runs one wizard step that lists one grid row per object of the generator's cut layer, with
 * columns for name, page format, map scale and template, and hands the edited values to the
 * Generator. ShowStep builds the rows once, while the grid is empty, and keeps
 * Generator.ObjectIndices, LayoutFormats and TemplatePaths aligned with the rows by index. A
 * single "buddy" button is moved over the clicked cell to open the matching dialog for that row,
 * and bulk buttons apply one choice to every row. ValidateStep copies the grid back into the
 * Generator and picks the next step. When no template is set and no HTML is wanted, it runs the
 * generation itself behind a progress overlay set up by StartProgress and removed by StopProgress.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Shared;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
  internal class LayoutsToCreate : BaseInteriorStep
  {
    private Button btnFormat;
    private Button btnTemplate;
    private System.ComponentModel.IContainer components;
    private Button btnChoose;
    private OpenFileDialog openFileDialog1;
    /// <summary>
    /// Set through the Generator property; nearly every handler dereferences it, so it must be
    /// assigned before the step is shown.
    /// </summary>
    private Generator _Generator;

    public Generator Generator
    {
      get
      {
        return this._Generator;
      }
      set
      {
        this._Generator = value;
      }
    }

    /// <summary>
    /// Exists only between StartProgress and StopProgress and is null otherwise, which the status
    /// handler checks.
    /// </summary>
    private LayoutGeneratorProgress _LGProgressControl;
    /// <summary>
    /// Title, description and progress-ignore flag are saved by StartProgress and attachToProgress,
    /// and put back by StopProgress and detachFromProgress.
    /// </summary>
    private string _OldTitle = "";
    private string _OldDescription = "";
    private bool _OldIgnoreProgressEvents;
    private int _StepCount;
    /// <summary>
    /// Expected number of generation phases, set in StartProgress: one, plus one each for HTML and
    /// printouts.
    /// </summary>
    private int _Steps;
    private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
    private FarPoint.Win.Spread.FpSpread fpSpread1;
    /// <summary>
    /// Last status action seen, so _StepCount grows only when the action text changes, not on every
    /// status event.
    /// </summary>
    private string _OldAction = "";
    /// <summary>
    /// Row and column the buddy button currently sits on; -1 means it is not placed, and
    /// btnChoose_Click then does nothing.
    /// </summary>
    private int _CurrentButtonRow = -1;
    private int _CurrentButtonColumn = -1;
    private ToolTip toolTip1;
    private Button btnScale;
    private Button btnName;

    public LayoutsToCreate()
    {
      this.InitializeComponent();
      this.InitStrings();
      // A width of -1 is treated as "use the system default", so the system scroll bar width is
      // taken instead.
      int scrollWidth = this.fpSpread1.VerticalScrollBarWidth;
      if (scrollWidth == -1)
        scrollWidth = SystemInformation.VerticalScrollBarWidth;

      // Usable width is the control width minus the two 3D borders and the vertical scroll bar.
      int listWidth = (this.fpSpread1.Width - 2 * SystemInformation.Border3DSize.Width - scrollWidth);
      int width4th = listWidth / 4;

      this.fpSpread1_Sheet1.Columns[0].Width = width4th;
      this.fpSpread1_Sheet1.Columns[1].Width = width4th;
      this.fpSpread1_Sheet1.Columns[2].Width = width4th;
      // The last column takes the remainder of the integer division, e.g. listWidth 403 gives 100,
      // 100, 100 and 103.
      this.fpSpread1_Sheet1.Columns[3].Width = listWidth - 3 * width4th;

      // F2 starts cell editing. F3 is mapped to no action, so it has no effect inside the grid.
      this.fpSpread1.GetInputMap(FarPoint.Win.Spread.InputMapMode.WhenAncestorOfFocused).Put(
        new FarPoint.Win.Spread.Keystroke(Keys.F2, Keys.None, false), FarPoint.Win.Spread.SpreadActions.StartEditing);
      this.fpSpread1.GetInputMap(FarPoint.Win.Spread.InputMapMode.WhenAncestorOfFocused).Put(
        new FarPoint.Win.Spread.Keystroke(Keys.F3, Keys.None, false), FarPoint.Win.Spread.SpreadActions.None);
    }

    /// <summary>
    /// Runs after InitializeComponent, so these string-table texts replace the fixed header and
    /// step texts set by the designer code.
    /// </summary>
    private void InitStrings()
    {
      this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = GuiManager.StringTable.Get("LayoutsToCreateName");
      this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = GuiManager.StringTable.Get("LayoutsToCreateFormat");
      this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = GuiManager.StringTable.Get("LayoutsToCreateScale");
      this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 3).Value = GuiManager.StringTable.Get("LayoutsToCreateTemplate");
      this.fpSpread1_Sheet1.Columns.Get(0).Label = GuiManager.StringTable.Get("LayoutsToCreateName");
      this.fpSpread1_Sheet1.Columns.Get(1).Label = GuiManager.StringTable.Get("LayoutsToCreateFormat");
      this.fpSpread1_Sheet1.Columns.Get(2).Label = GuiManager.StringTable.Get("LayoutsToCreateScale");
      this.fpSpread1_Sheet1.Columns.Get(3).Label = GuiManager.StringTable.Get("LayoutsToCreateTemplate");
      this.StepTitle = GuiManager.StringTable.Get("LayoutsToCreateStepTitle");
      this.StepDescription = GuiManager.StringTable.Get("LayoutsToCreateStepDescription");
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer-generated layout. It locks the format and scale columns so they change only through
    /// the dialogs, and wires the grid and wizard events to the handlers below.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LayoutsToCreate));
      FarPoint.Win.Spread.CellType.TextCellType textCellType1 = new FarPoint.Win.Spread.CellType.TextCellType();
      FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
      this.btnFormat = new System.Windows.Forms.Button();
      this.btnTemplate = new System.Windows.Forms.Button();
      this.btnChoose = new System.Windows.Forms.Button();
      this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
      this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
      this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.btnScale = new System.Windows.Forms.Button();
      this.btnName = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
      this.SuspendLayout();
      // 
      // Description
      // 
      resources.ApplyResources(this.Description, "Description");
      // 
      // btnFormat
      // 
      resources.ApplyResources(this.btnFormat, "btnFormat");
      this.btnFormat.Name = "btnFormat";
      this.btnFormat.Click += new System.EventHandler(this.btnFormatAll_Click);
      // 
      // btnTemplate
      // 
      resources.ApplyResources(this.btnTemplate, "btnTemplate");
      this.btnTemplate.Name = "btnTemplate";
      this.btnTemplate.Click += new System.EventHandler(this.btnTemplateAll_Click);
      // 
      // btnChoose
      // 
      resources.ApplyResources(this.btnChoose, "btnChoose");
      this.btnChoose.Name = "btnChoose";
      this.btnChoose.Click += new System.EventHandler(this.btnChoose_Click);
      // 
      // fpSpread1_Sheet1
      // 
      this.fpSpread1_Sheet1.Reset();
      this.fpSpread1_Sheet1.SheetName = "Sheet1";
      // Formulas and custom names must be loaded with R1C1 reference style
      this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
      this.fpSpread1_Sheet1.ColumnCount = 4;
      this.fpSpread1_Sheet1.RowCount = 0;
      this.fpSpread1_Sheet1.RowHeader.ColumnCount = 0;
      this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = "Name";
      this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = "Format";
      this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = "Maßstab";
      this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 3).Value = "Vorlage";
      this.fpSpread1_Sheet1.Columns.Get(0).CellType = textCellType1;
      this.fpSpread1_Sheet1.Columns.Get(0).Label = "Name";
      this.fpSpread1_Sheet1.Columns.Get(0).Width = 156F;
      this.fpSpread1_Sheet1.Columns.Get(1).Label = "Format";
      this.fpSpread1_Sheet1.Columns.Get(1).Locked = true;
      this.fpSpread1_Sheet1.Columns.Get(1).Width = 76F;
      this.fpSpread1_Sheet1.Columns.Get(2).Label = "Maßstab";
      this.fpSpread1_Sheet1.Columns.Get(2).Locked = true;
      this.fpSpread1_Sheet1.Columns.Get(2).Width = 90F;
      this.fpSpread1_Sheet1.RowHeader.Columns.Default.Resizable = false;
      this.fpSpread1_Sheet1.CellChanged += new FarPoint.Win.Spread.SheetViewEventHandler(this.fpSpread1_Sheet1_CellChanged);
      this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
      // 
      // fpSpread1
      // 
      this.fpSpread1.About = "2.0.7.0";
      resources.ApplyResources(this.fpSpread1, "fpSpread1");
      this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
      this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
      this.fpSpread1.Name = "fpSpread1";
      this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
      this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpread1_Sheet1});
      tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
      tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
      this.fpSpread1.TextTipAppearance = tipAppearance1;
      this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Floating;
      this.fpSpread1.CellClick += new FarPoint.Win.Spread.CellClickEventHandler(this.fpSpread1_CellClick);
      this.fpSpread1.TopChange += new FarPoint.Win.Spread.TopChangeEventHandler(this.fpSpread1_TopChange);
      this.fpSpread1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.fpSpread1_KeyDown);
      // 
      // btnScale
      // 
      resources.ApplyResources(this.btnScale, "btnScale");
      this.btnScale.Name = "btnScale";
      this.btnScale.Click += new System.EventHandler(this.btnScale_Click);
      // 
      // btnName
      // 
      resources.ApplyResources(this.btnName, "btnName");
      this.btnName.Name = "btnName";
      this.btnName.Click += new System.EventHandler(this.btnName_Click);
      // 
      // LayoutsToCreate
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.btnName);
      this.Controls.Add(this.btnScale);
      this.Controls.Add(this.btnChoose);
      this.Controls.Add(this.btnFormat);
      this.Controls.Add(this.btnTemplate);
      this.Controls.Add(this.fpSpread1);
      this.Name = "LayoutsToCreate";
      this.NextStep = "ConfigureLayoutTemplates";
      this.PreviousStep = "ConfigurePointLayers";
      this.StepDescription = "Wählen Sie für jedes Dokument ein Format und eine Layoutvorlage aus.";
      this.StepTitle = "Wie sollen die Dokumente formatiert werden?";
      this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.LayoutsToCreate_ShowStep);
      this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.LayoutsToCreate_ValidateStep);
      this.Controls.SetChildIndex(this.fpSpread1, 0);
      this.Controls.SetChildIndex(this.btnTemplate, 0);
      this.Controls.SetChildIndex(this.btnFormat, 0);
      this.Controls.SetChildIndex(this.btnChoose, 0);
      this.Controls.SetChildIndex(this.Description, 0);
      this.Controls.SetChildIndex(this.btnScale, 0);
      this.Controls.SetChildIndex(this.btnName, 0);
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
      this.ResumeLayout(false);
    }

    #region Steps

    /// <summary>
    /// Copies every grid row into the Generator and chooses the next step. With template settings
    /// it goes to ConfigureLayoutTemplates, otherwise with HTML it goes to HtmlBitmapAndFolder,
    /// otherwise it generates here and goes to GeneratorExecute. Each branch points the target
    /// step's PreviousStep back here so Back returns to this page.
    /// </summary>
    private void LayoutsToCreate_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
    {
      try
      {
        // Get the layout/template pairs
        this._Generator.LayoutNames = new string[this.fpSpread1_Sheet1.RowCount];
        // TemplatePaths is rebuilt from column 3's current value, replacing what ShowStep and
        // btnChoose_Click stored in it.
        this._Generator.TemplatePaths = new string[this.fpSpread1_Sheet1.RowCount];
        this._Generator.Scales = new float[this.fpSpread1_Sheet1.RowCount];
        for (int i = 0; i < this._Generator.LayoutNames.Length; i++)
        {
          this._Generator.LayoutNames[i] = this.fpSpread1_Sheet1.Cells[i, 0].Value.ToString();
          this._Generator.TemplatePaths[i] = this.fpSpread1_Sheet1.Cells[i, 3].Value.ToString();
          // Unboxing cast: column 2 must hold a boxed float, as the DataTable's float column and
          // the scale dialog supply. Any other type throws, and the catch below cancels
          // navigation.
          this._Generator.Scales[i] = (float)this.fpSpread1_Sheet1.Cells[i, 2].Value;
        }
        // Works from the arrays filled just above, so it must come after the loop.
        this._Generator.CreateLayoutTemplateSettings();
        if (this._Generator.LayoutTemplateSettings.Count > 0)
        {
          if (this._Generator.LayoutTemplateSettings.Count > 0)
          {
            this.NextStep = "ConfigureLayoutTemplates";
            this.Wizard.GetStep("ConfigureLayoutTemplates").PreviousStep = "LayoutsToCreate";
          }
        }
        else
        {
          // html
          if (this._Generator.CreateHtml)
          {
            this.NextStep = "HtmlBitmapAndFolder";
            this.Wizard.GetStep("HtmlBitmapAndFolder").PreviousStep = "LayoutsToCreate";
          }
          else
          {
            // no html
            this.StartProgress();
            // This runs the generation synchronously inside validation. If Execute returns false,
            // the wizard stays on this step. StopProgress runs afterwards whether Execute returns
            // or throws, so the progress overlay and the handlers are always removed.
            try
            {
              e.Cancel = !this._Generator.Execute();
            }
            finally
            {
              this.StopProgress();
            }

            // NextStep is set even when Execute returned false. The cancel flag alone keeps the
            // wizard on this page.
            this.NextStep = "GeneratorExecute";
            this.Wizard.GetStep("GeneratorExecute").PreviousStep = "LayoutsToCreate";
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure while reading the grid or generating keeps the wizard on this step.
        e.Cancel = true;
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// Shows "Next" when at least one row has a template or HTML output is on, because a later step
    /// follows. Otherwise it shows "Calculate", because ValidateStep will run the generation
    /// directly.
    /// </summary>
    private void checkNextButtonState()
    {
      for (int i = 0; i < this.fpSpread1_Sheet1.RowCount; i++)
      {
        if (this.fpSpread1_Sheet1.Cells[i, 3] != null)
        {
          // This compares column 3, which holds the template, against the no-template text. Any row
          // whose column 3 differs from that text sets the button to "Next".
          if (this.fpSpread1_Sheet1.Cells[i, 3].Text != GuiStrings.LayoutGeneratorNoTemplate)
          {
            this.Wizard.NextButtonText = GuiStrings.WizardNext;
            return;
          }
        }
      }
      // Reached only when no row has a template, including when the sheet has no rows.
      if (this._Generator.CreateHtml)
      {
        this.Wizard.NextButtonText = GuiStrings.WizardNext;
      }
      else
      {
        this.Wizard.NextButtonText = GuiStrings.WizardCalculate;
      }
    }

    #region progress

    /// <summary>
    /// Must be paired with StopProgress, which undoes each step here. It swaps the step texts,
    /// subscribes to generator status and application progress, lays a full-size progress control
    /// over the page, and hooks the wizard's Cancel button.
    /// </summary>
    private void StartProgress()
    {
      this._StepCount = 0;
      // Example: with both HTML and printouts enabled, _Steps becomes 3.
      this._Steps = 1;
      if (this._Generator.CreateHtml)
        this._Steps++;
      if (this._Generator.CreatePrintouts)
        this._Steps++;

      this._OldTitle = this.StepTitle;
      this._OldDescription = this.StepDescription;
      this.StepTitle = GuiManager.StringTable.Get("LayoutGenerator_Calculating");
      this.StepDescription = "";
      this._Generator.GeneratorStatusChanged += new Generator.GeneratorStatusEventHandler(this._Generator_GeneratorStatusChanged);
      this.SuspendLayout();
      this._LGProgressControl = new LayoutGeneratorProgress();
      this._LGProgressControl.Dock = DockStyle.Fill;
      this._LGProgressControl.Location = new System.Drawing.Point(0, 0);
      this._LGProgressControl.Name = "progressControl1";
      this._LGProgressControl.Size = this.Size;
      this.Controls.Add(_LGProgressControl);
      this._LGProgressControl.BringToFront();
      this._LGProgressControl.Text = "";
      this._LGProgressControl.Maximum = 1;
      this._LGProgressControl.Value = 0;
      this.Wizard.EnableProgress();
      this.Wizard.CancelClicked += new EventHandler(this.Wizard_CancelClicked);
      // Execute runs on the UI thread, so this handler pumps messages to keep the overlay painting
      // and to let a Cancel click reach Wizard_CancelClicked.
      this._Generator.Project.Application.ProgressStep += new SymeLor.GeoMarketing.Interfaces.ProgressHandler(Application_ProgressStep);
      this.ResumeLayout();
      // Refresh paints the overlay before Execute blocks the thread.
      this.Refresh();
      this.attachToProgress();
    }

    /// <summary>
    /// DoEvents can run other handlers, such as Wizard_CancelClicked, while Execute is still on the
    /// call stack.
    /// </summary>
    private void Application_ProgressStep(Progress p)
    {
      System.Windows.Forms.Application.DoEvents();
    }

    /// <summary>
    /// The action string is used as a string-table key, formatted with the number of layouts and
    /// the action index. The counts drive the bar, e.g. overallCount 10 with currentPosition 4
    /// shows 4 of 10.
    /// </summary>
    private void _Generator_GeneratorStatusChanged(string action, int overallCount, int currentPosition, int actionIdx)
    {
      try
      {
        if (this._OldAction != action)
        {
          this._StepCount++;
          this._OldAction = action;
        }


        // Status events can arrive when no overlay exists, so the control is updated only while it
        // is present.
        if (this._LGProgressControl != null)
        {
          this._LGProgressControl.Text = GuiManager.StringTable.Get(action, this._Generator.LayoutNames.Length, actionIdx);
          this._LGProgressControl.Maximum = overallCount;
          this._LGProgressControl.Value = currentPosition;
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// Requires a prior StartProgress, because the overlay is disposed without a null check.
    /// Unsubscribing with new delegate instances works because delegates compare equal when their
    /// target and method match.
    /// </summary>
    private void StopProgress()
    {
      this.StepTitle = this._OldTitle;
      this.StepDescription = this._OldDescription;
      this._Generator.GeneratorStatusChanged -= new Generator.GeneratorStatusEventHandler(this._Generator_GeneratorStatusChanged);
      this.Controls.Remove(this._LGProgressControl);
      this._LGProgressControl.Dispose();
      this._LGProgressControl = null;
      this.Wizard.DisableProgress();
      this.Wizard.CancelClicked -= new EventHandler(this.Wizard_CancelClicked);
      this._Generator.Project.Application.ProgressStep -= new SymeLor.GeoMarketing.Interfaces.ProgressHandler(Application_ProgressStep);
      this.detachFromProgress();
    }

    private void attachToProgress()
    {
      // Turns progress-event ignoring on and keeps the value returned by the call, which
      // detachFromProgress passes back to restore the earlier setting.
      this._OldIgnoreProgressEvents = this._Generator.GuiManager.IgnoreProgressEvents(true);
    }

    private void detachFromProgress()
    {
      this._Generator.GuiManager.IgnoreProgressEvents(this._OldIgnoreProgressEvents);
    }

    #endregion

    /// <summary>
    /// Builds the grid only while it has no rows, so returning to this step keeps the user's edits.
    /// SetLayoutsToZero forces a rebuild. The wizard is disabled with a wait cursor during the
    /// build, and both are restored on success and in the catch.
    /// </summary>
    private void LayoutsToCreate_ShowStep(object sender, ShowStepEventArgs e)
    {
      try
      {
        if (this.fpSpread1_Sheet1.RowCount == 0)
        {
          this.Wizard.Enabled = false;
          this.Wizard.Cursor = System.Windows.Forms.Cursors.WaitCursor;
          Layer cutLayer = this._Generator.CutLayer;
          if (cutLayer != null)
          {
            // get the scrollbar-width
            int scrollWidth = this.fpSpread1.VerticalScrollBarWidth;
            if (scrollWidth == -1)
              scrollWidth = SystemInformation.VerticalScrollBarWidth;
            // set the columnsizes based on the layoutType
            if (cutLayer.Type != LayerType.Point)
            {
              this.fpSpread1_Sheet1.Columns[2].Visible = false;
              this.btnScale.Enabled = false;
              int listWidth = (this.fpSpread1.Width - 2 * SystemInformation.Border3DSize.Width - scrollWidth);
              int width3th = listWidth / 3;
              this.fpSpread1_Sheet1.Columns[0].Width = width3th;
              this.fpSpread1_Sheet1.Columns[1].Width = width3th;
              this.fpSpread1_Sheet1.Columns[3].Width = listWidth - 2 * width3th;
            }
            else
            {
              this.fpSpread1_Sheet1.Columns[2].Visible = true;
              this.btnScale.Enabled = true;
              int listWidth = (this.fpSpread1.Width - 2 * SystemInformation.Border3DSize.Width - scrollWidth);
              int width4th = listWidth / 4;
              this.fpSpread1_Sheet1.Columns[0].Width = width4th;
              this.fpSpread1_Sheet1.Columns[1].Width = width4th;
              this.fpSpread1_Sheet1.Columns[2].Width = width4th;
              this.fpSpread1_Sheet1.Columns[3].Width = listWidth - 3 * width4th;
            }
            // get all the indices
            if (cutLayer.SelectedIndices.Length == 0 || !this._Generator.OnlySelected) 
            {
              this._Generator.ObjectIndices = new int[cutLayer.ObjectCount];
              for (int i = 0; i < cutLayer.ObjectCount; i++)
              {
                this._Generator.ObjectIndices[i] = i;
              }
            }
            else
            {
              this._Generator.ObjectIndices = cutLayer.SelectedIndices;
            }
            // set the rows to the number of indices
            this.fpSpread1_Sheet1.RowCount = this._Generator.ObjectIndices.Length;
            this._Generator.TemplatePaths = new string[this._Generator.ObjectIndices.Length];
            this._Generator.LayoutFormats = new Size[this._Generator.ObjectIndices.Length];
            // Row names come from the id column when there is one, from column 0 when the layer
            // has columns but no id column, and from the object index text when it has no columns.
            bool useIdColumn = cutLayer.Columns.Count > 0;
            bool idColumnExist = cutLayer.IdColumn != null;
            int columnIndex = -1;
            if (idColumnExist)
            {
              columnIndex = cutLayer.IdColumn.Index;
            }
            // Every row starts with the source map's page section size as its format.
            Size layoutFormat = this._Generator.SouceMap.Page.Section.Size;
            string noTemplate = GuiManager.StringTable.Get("LayoutGeneratorNoTemplate");
            // Start transaction
            cutLayer.StartTransaction(null);
            // Columns A to D map by position to sheet columns 0 to 3. C is typed float so that the
            // scale cells hold floats that the casts elsewhere can unbox.
            DataTable table = new DataTable("Values");
            table.MinimumCapacity = this._Generator.ObjectIndices.Length;
            table.Columns.Add("A", typeof(string));
            table.Columns.Add("B", typeof(string));
            table.Columns.Add("C", typeof(float));
            table.Columns.Add("D", typeof(string));
            try
            {
              // get the layoutnames and fill with default template path
              for (int i = 0; i < this._Generator.ObjectIndices.Length; i++)
              {
                object[] rows = new object[4];
                if (useIdColumn)
                {
                  if (idColumnExist)
                  {
                    rows[0] = cutLayer.GetFormattedValue(this._Generator.ObjectIndices[i], columnIndex);
                  }
                  else
                  {
                    rows[0] = cutLayer.GetFormattedValue(this._Generator.ObjectIndices[i], 0);
                  }
                }
                else
                {
                  rows[0] = this._Generator.ObjectIndices[i].ToString();
                }
                // Format
                this._Generator.LayoutFormats[i] = layoutFormat;
                // Integer division truncates, e.g. a size of 21000 by 29700 shows "210 x 297 mm",
                // and 21050 would also show 210.
                rows[1] = (layoutFormat.Width / 100) + " x " + (layoutFormat.Height / 100) + " mm";
                // Template
                this._Generator.TemplatePaths[i] = "";
                // Scale
                rows[2] = 50000.0f;
                // Template
                rows[3] = noTemplate;
                table.Rows.Add(rows);
              }
            }
            finally
            {
              cutLayer.CommitTransaction();
            }
            // Binding the table replaces the rows with one row per object index.
            this.fpSpread1_Sheet1.DataSource = table;
            // Add Combobox to Scale
            this.fpSpread1_Sheet1.Columns[2].CellType = new ScaleCellType();
            this.ResizeColumns();
          }
        }
        // In bookmark-only mode the format and template columns are locked and grayed, and the
        // buttons that change them are disabled.
        if ((this._Generator.CreateBookmarks && !this._Generator.CreateHtml && !this._Generator.CreateLayouts && !this._Generator.CreatePrintouts))
        {
          this.fpSpread1_Sheet1.Columns[1].Locked = true;
          this.fpSpread1_Sheet1.Columns[1].ForeColor = System.Drawing.Color.LightGray;
          this.fpSpread1_Sheet1.Columns[3].Locked = true;
          this.fpSpread1_Sheet1.Columns[3].ForeColor = System.Drawing.Color.LightGray;
          this.btnChoose.Enabled = false;
          this.btnFormat.Enabled = false;
          this.btnTemplate.Enabled = false;
        }
        else
        {
          this.fpSpread1_Sheet1.Columns[1, 3].Locked = true;
          this.fpSpread1_Sheet1.Columns[1, 3].ForeColor = this.fpSpread1_Sheet1.Columns[0].ForeColor;
          // In every other output mode the buddy, format and template buttons are available.
          this.btnChoose.Enabled = true;
          this.btnFormat.Enabled = true;
          this.btnTemplate.Enabled = true;
        }
        this.Wizard.Enabled = true;
        this.Wizard.Cursor = System.Windows.Forms.Cursors.Default;
      }
      catch (Exception ex)
      {
        this.Wizard.Enabled = true;
        this.Wizard.Cursor = System.Windows.Forms.Cursors.Default;
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// Repeats ShowStep's width split: quarters when the scale column is visible, thirds otherwise,
    /// with the remainder going to the template column. Columns are also fixed against user
    /// resizing.
    /// </summary>
    private void ResizeColumns()
    {
      int scrollWidth = this.fpSpread1.VerticalScrollBarWidth;
      if (scrollWidth == -1)
        scrollWidth = SystemInformation.VerticalScrollBarWidth;

      if (this.fpSpread1_Sheet1.Columns[2].Visible)
      {
        int width = (this.fpSpread1.Width - 2 * SystemInformation.Border3DSize.Width - scrollWidth) / 4;
        this.fpSpread1_Sheet1.Columns[0].Width = width;
        this.fpSpread1_Sheet1.Columns[1].Width = width;
        this.fpSpread1_Sheet1.Columns[2].Width = width;
        this.fpSpread1_Sheet1.Columns[3].Width = (this.fpSpread1.Width - 2 * SystemInformation.Border3DSize.Width - scrollWidth) - width - width - width;
        this.fpSpread1_Sheet1.Columns[0].Resizable = false;
        this.fpSpread1_Sheet1.Columns[1].Resizable = false;
        this.fpSpread1_Sheet1.Columns[2].Resizable = false;
        this.fpSpread1_Sheet1.Columns[3].Resizable = false;
      }
      else
      {
        int width = (this.fpSpread1.Width - 2 * SystemInformation.Border3DSize.Width - scrollWidth) / 3;
        this.fpSpread1_Sheet1.Columns[0].Width = width;
        this.fpSpread1_Sheet1.Columns[1].Width = width;
        this.fpSpread1_Sheet1.Columns[3].Width = (this.fpSpread1.Width - 2 * SystemInformation.Border3DSize.Width - scrollWidth) - width - width;
        this.fpSpread1_Sheet1.Columns[0].Resizable = false;
        this.fpSpread1_Sheet1.Columns[1].Resizable = false;
        this.fpSpread1_Sheet1.Columns[3].Resizable = false;
      }
    }

    #endregion

    #region Cell Actions

    /// <summary>
    /// Moves the square buddy button, sized to the row height, to the right edge of the clicked
    /// cell for columns 1 to 3. A click in column 0 leaves the button where it is. The clicked row
    /// and column are remembered for btnChoose_Click.
    /// </summary>
    private void fpSpread1_CellClick(object sender, FarPoint.Win.Spread.CellClickEventArgs e)
    {
      try
      {
        if (e.Column > 0)
        {
          this.btnChoose.Visible = false;
          btnChoose.Size = new Size((int)(fpSpread1_Sheet1.Rows[e.Row].Height), (int)(fpSpread1_Sheet1.Rows[e.Row].Height));

          // calculate the location X-coord of the current cell
          float x = this.fpSpread1.Location.X + SystemInformation.Border3DSize.Width +
          fpSpread1_Sheet1.Columns[0].Width +
          fpSpread1_Sheet1.Columns[1].Width -
          this.btnChoose.Width;

          // set buddy button for the different columns (2: scale, 3: template)
          if (e.Column == 2)
          {
            x += fpSpread1_Sheet1.Columns[2].Width;
            
          }
          if (e.Column == 3)
          {
            // The hidden scale column is skipped so that column 3's button still lands at that
            // column's right edge.
            if (fpSpread1_Sheet1.Columns[2].Visible)
              x += fpSpread1_Sheet1.Columns[2].Width;
            x += fpSpread1_Sheet1.Columns[3].Width;
          }

          // calculate the location Y-coord of the current cell
          float y = this.fpSpread1.Location.Y + SystemInformation.Border3DSize.Height +
          fpSpread1_Sheet1.ColumnHeader.Rows[0].Height;
          for (int i = this.fpSpread1.GetViewportTopRow(0); i < e.Row; i++)
            y += fpSpread1_Sheet1.Rows[i].Height;

          // The one-pixel shift places the button over the cell's edge.
          this.btnChoose.Location = new Point((int)x - 1, (int)y - 1);
          this.btnChoose.Visible = true;
          this._CurrentButtonRow = e.Row;
          this._CurrentButtonColumn = e.Column;
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// After scrolling, the stored position no longer matches the cell, so the button is hidden and
    /// the remembered cell is cleared.
    /// </summary>
    private void fpSpread1_TopChange(object sender, FarPoint.Win.Spread.TopChangeEventArgs e)
    {
      try
      {
        this.btnChoose.Visible = false;
        this._CurrentButtonRow = -1;
        this._CurrentButtonColumn = -1;

      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// Opens the dialog for the remembered cell: page size for column 1, scale for column 2,
    /// template file for column 3. The cell and, for format and template, the matching Generator
    /// array are updated only when the dialog is confirmed.
    /// </summary>
    private void btnChoose_Click(object sender, EventArgs e)
    {
      try
      {
        if (this._CurrentButtonColumn == -1 || this._CurrentButtonRow == -1)
          return;
        if (this._CurrentButtonColumn == 1) // size
        {
          Size newSize = Dialogs.PickLayoutSize(this.Wizard, this, this._Generator.LayoutFormats[this._CurrentButtonRow]);
          // A width or height of -1 means the size dialog returned no choice.
          if (newSize.Width != -1 && newSize.Height != -1)
          {
            // set the new size
            this._Generator.LayoutFormats[this._CurrentButtonRow] = newSize;
            this.fpSpread1_Sheet1.Cells[this._CurrentButtonRow, this._CurrentButtonColumn].Text = (newSize.Width / 100) + " x " + (newSize.Height / 100) + " mm";
          }
        }
        else if (this._CurrentButtonColumn == 2) // scale
        {
          frmGetScale sf = new frmGetScale((float)this.fpSpread1_Sheet1.Cells[this._CurrentButtonRow, 2].Value);
          if (sf.ShowDialog(this) == DialogResult.OK)
          {
            this.fpSpread1_Sheet1.Cells[this._CurrentButtonRow, this._CurrentButtonColumn].Value = sf.MapScale;
          }
        }
        else if (this._CurrentButtonColumn == 3) // template
        {
          this.openFileDialog1.Filter = GuiManager.StringTable.Get("DlgFilterName_LayoutTemplates");
          if (this.openFileDialog1.ShowDialog(this) == DialogResult.OK)
          {
            // check whether this is a valid layout
            try
            {
              // The file is test-loaded as a layout only to check that it is valid. If loading
              // throws, an error is shown and the row's path is left unchanged.
              Layout templateLayout = this._Generator.Project.CreateTempLayoutFromTemplate(this.openFileDialog1.FileName);
              templateLayout = null;
            }
            catch
            {
              GuiMessages.ShowError("LayoutGeneratorFailedToLoadTemplateFile");
              return;
            }
            // set the new path
            this._Generator.TemplatePaths[this._CurrentButtonRow] = this.openFileDialog1.FileName;
            this.fpSpread1_Sheet1.Cells[this._CurrentButtonRow, this._CurrentButtonColumn].Text = this.openFileDialog1.FileName;
          }
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    #endregion

    #region Button-Actions

    /// <summary>
    /// The dialog is seeded with the active row's format, clamped to row 0 for a negative index.
    /// The chosen size is then written to every row and to every LayoutFormats entry.
    /// </summary>
    private void btnFormatAll_Click(object sender, EventArgs e)
    {
      try
      {
        if (this.fpSpread1_Sheet1.ActiveCell == null)
          return;
        int index = this.fpSpread1_Sheet1.ActiveCell.Row.Index;
        if (index < 0)
          index = 0;
        Size newSize = Dialogs.PickLayoutSize(this.Wizard, this, this._Generator.LayoutFormats[index]);
        if (newSize.Width != -1 && newSize.Height != -1)
        {
          for (int i = 0; i < this._Generator.LayoutFormats.Length; i++)
          {
            // set the new size
            this._Generator.LayoutFormats[i] = newSize;
            this.fpSpread1_Sheet1.Cells[i, 1].Text = (newSize.Width / 100) + " x " + (newSize.Height / 100) + " mm";
          }
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// One template file is validated once and written into column 3 of every row. ValidateStep
    /// later reads those cells into TemplatePaths.
    /// </summary>
    private void btnTemplateAll_Click(object sender, EventArgs e)
    {
      try
      {
        if (this.fpSpread1_Sheet1.ActiveCell == null)
          return;
        this.openFileDialog1.Filter = GuiManager.StringTable.Get("DlgFilterName_LayoutTemplates");
        if (this.openFileDialog1.ShowDialog(this) == DialogResult.OK)
        {
          // check whether this is a valid layout
          try
          {
            Layout templateLayout = this._Generator.Project.CreateTempLayoutFromTemplate(this.openFileDialog1.FileName);
            templateLayout = null;
          }
          catch
          {
            GuiMessages.ShowError("LayoutGeneratorFailedToLoadTemplateFile");
            return;
          }
          for (int i = 0; i < this.fpSpread1_Sheet1.RowCount; i++)
          {
            this.fpSpread1_Sheet1.Cells[i, 3].Text = this.openFileDialog1.FileName;
          }
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    #endregion

    #region Wizard-Events

    /// <summary>
    /// Reachable during a synchronous Execute because Application_ProgressStep pumps messages.
    /// </summary>
    private void Wizard_CancelClicked(object sender, EventArgs e)
    {
      try
      {
        this._Generator.Cancel();
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    #endregion

    /// <summary>
    /// Clears the rows so that the next ShowStep rebuilds them from the cut layer.
    /// </summary>
    public void SetLayoutsToZero()
    {
      this.fpSpread1_Sheet1.RowCount = 0;
    }

    #region unimportant

    /// <summary>
    /// Each cell change, including template text set by the buttons or the Delete key, recomputes
    /// the Next button label.
    /// </summary>
    private void fpSpread1_Sheet1_CellChanged(object sender, FarPoint.Win.Spread.SheetViewEventArgs e)
    {
      try
      {
        this.checkNextButtonState();
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// Delete or Backspace in the template column resets the cell to the no-template text instead
    /// of leaving it empty.
    /// </summary>
    private void fpSpread1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      try
      {
        if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
        {
          if (this.fpSpread1_Sheet1.ActiveCell.Column.Index == 3)
            this.fpSpread1_Sheet1.ActiveCell.Text = GuiManager.StringTable.Get("LayoutGeneratorNoTemplate");
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void btnScale_Click(object sender, EventArgs e)
    {
      // Row 0's scale seeds the dialog, so an empty sheet has nothing to seed it from.
      if (this.fpSpread1_Sheet1.RowCount == 0)
        return;
      // Unboxes row 0's float scale to seed the dialog. The confirmed scale is then written to
      // every row.
      frmGetScale sf = new frmGetScale((float)this.fpSpread1_Sheet1.Cells[0, 2].Value);
      if (sf.ShowDialog(this) == DialogResult.OK)
      {
        float scale = sf.MapScale;
        for (int i = 0; i < this.fpSpread1_Sheet1.RowCount;i++)
          this.fpSpread1_Sheet1.Cells[i, 2].Value = scale; 
      }
    }

    /// <summary>
    /// Renames every row with the formatted value of the column picked in the dialog. The loop
    /// follows ObjectIndices, whose length matches the row count set in ShowStep, and the reads are
    /// bracketed by a transaction committed in the finally block.
    /// </summary>
    private void btnName_Click(object sender, EventArgs e)
    {
      Layer layer = this._Generator.CutLayer;
      frmGetColumn dlg = new frmGetColumn(layer);
      if (dlg.ShowDialog(this.Wizard) == DialogResult.OK)
      {
        // Start transaction
        layer.StartTransaction(null);
        try
        {
          for (int i = 0; i < this._Generator.ObjectIndices.Length; i++)
          {
            this.fpSpread1_Sheet1.Cells[i, 0].Value = 
              layer.GetFormattedValue(this._Generator.ObjectIndices[i], dlg.Column.Index);
          }
        }
        finally
        {
          layer.CommitTransaction();
        }
      }
    }

    #endregion

  }
}
