/*
 * Wizard step that lets the user copy column values from another layer into the zone layer, then
 * runs the zone calculation. Showing the step creates the target layer through the shared
 * ZoneHandler and fills the source-layer list, refilling it only when the location or target layer
 * has changed. Picking a source layer opens it if needed and lists its copyable columns as
 * ImportColumnMatching entries. Validation writes all choices to the handler, resolves target
 * columns by name and calls Execute behind a progress overlay that the wizard's cancel button can
 * stop. A failed or cancelled run keeps the wizard on this step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
  //############################################################################

  class ZonesImportData : BaseInteriorStep
  {
    #region Attributes

    /// <summary>
    /// Shared with the other zone steps; must be set before the step is shown.
    /// </summary>
    private ZoneHandler _ZoneHandler;

    /// <summary>
    /// Location and target layers seen at the last list fill. ShowStep compares them by reference
    /// to decide whether the source list is stale.
    /// </summary>
    private SymeLor.GeoMarketing.Api.Layer _OldLocation;
    private SymeLor.GeoMarketing.Api.Layer _OldZones;
    /// <summary>
    /// Layer whose columns are listed, and whether GetColumns loaded it itself. Only a layer it
    /// loaded is closed when another is picked, and the flag is handed to the handler on
    /// validation.
    /// </summary>
    private SymeLor.GeoMarketing.Api.Layer _SourceLayer;
    private bool _SourceLayerOpened;
    /// <summary>
    /// Exists only while Execute runs inside ValidateStep and is null otherwise, which
    /// Wizard_CancelClicked checks for.
    /// </summary>
    private ProgressControl _ProgressControl;
    /// <summary>
    /// Set by the cancel handler during a run, read afterwards to suppress the error hint, and
    /// cleared at the end of ValidateStep.
    /// </summary>
    private bool _Cancelled;

    #endregion

    #region Properties

    public ZoneHandler ZoneHandler
    {
      get { return _ZoneHandler; }
      set { _ZoneHandler = value; }
    }

    #endregion

    #region Methods

    //##########################################################################

    public ZonesImportData()
    {
      InitializeComponent();
      // InitStrings runs after InitializeComponent, so its localized title and description replace
      // the fixed ones set there.
      InitStrings();

      // Starting empty makes the first ShowStep fill the list.
      cbImportSourceLayer.Items.Clear();
    }

    //##########################################################################

    private void InitStrings()
    {
      StepTitle = GuiManager.StringTable.Get("ZonesImportDataStepTitle", new object[0]);
      StepDescription = GuiManager.StringTable.Get("ZonesImportDataStepDescription", new object[0]);
    }

    //##########################################################################
    //##########################################################################

    private void ZonesImportData_ShowStep(object sender, ShowStepEventArgs e)
    {
      // The next button starts the calculation in ValidateStep, so it keeps this label until a run
      // succeeds.
      Wizard.NextButtonText = GuiManager.StringTable.Get("WizardCalculate", new object[0]);

      // Called on each show, before the staleness check reads TargetLayer.
      Api.Layer targetLayer = _ZoneHandler.CreateAndGetTargetLayer();

      // Refills on the first show or when earlier steps changed the location or target layer;
      // otherwise the earlier selection and checked columns stay. Because the list is sorted,
      // index 0 is the first layer in sort order. Selecting it raises the handler that fills the
      // column list.
      if (cbImportSourceLayer.Items.Count == 0 || _OldLocation != _ZoneHandler.LocationLayer || _OldZones != _ZoneHandler.TargetLayer)
      {
        cbImportSourceLayer.Items.Clear();
        cbImportSourceLayer.Items.AddRange(_ZoneHandler.GetExportImportLayers());

        if (cbImportSourceLayer.Items.Count > 0)
        {
          cbImportSourceLayer.SelectedIndex = 0;
        }

        _OldZones = _ZoneHandler.TargetLayer;
        _OldLocation = _ZoneHandler.LocationLayer;
      }

      // Data import can be switched on only when at least one source layer exists; otherwise it is
      // forced off.
      if (cbImportSourceLayer.Items.Count > 0)
      {
        ckbImportData.Enabled = true;
        ckbImportData.Checked = _ZoneHandler.ImportData;
      }
      else
      {
        ckbImportData.Enabled = false;
        ckbImportData.Checked = false;
      }

      // If this changes the value, ckbLinked_CheckedChanged rebuilds the column list with every
      // entry checked.
      ckbLinked.Checked = _ZoneHandler.LinkColumns;

      // The handlers are called directly to sync the enabled states and the all-checkbox, since
      // setting a checkbox to its current value raises no event.
      ckbImportData_CheckedChanged(this, null);
      checkedListBox1_SelectedIndexChanged(this, null);
    }

    //##########################################################################

    private void ckbImportData_CheckedChanged(object sender, EventArgs e)
    {
      cbImportSourceLayer.Enabled = ckbImportData.Checked;
      label1.Enabled = ckbImportData.Checked;
      checkedListBox1.Enabled = ckbImportData.Checked;
      cbAll.Enabled = ckbImportData.Checked;
      ckbLinked.Enabled = ckbImportData.Checked;
      rbArea.Enabled = ckbImportData.Checked;
      rbInfrastructure.Enabled = ckbImportData.Checked;
    }

    //##########################################################################

    private void cbImportSourceLayer_SelectedIndexChanged(object sender, EventArgs e)
    {
      checkedListBox1.Items.Clear();

      if (cbImportSourceLayer.SelectedItem == null)
      {
        return;
      }

      // Only non-geo layers show the linked option. For geo layers, the distribution panel appears
      // if the infrastructure feature is supported. ValidateStep combines Visible with Checked, so
      // hidden options count as off.
      if (((Api.Layer)cbImportSourceLayer.SelectedItem).Type != Api.LayerType.Geo)
      {
        pnlDistribution.Visible = false;
        ckbLinked.Visible = true;
      }

      if (((Api.Layer)cbImportSourceLayer.SelectedItem).Type == Api.LayerType.Geo)
      {
        if (SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("DataDistribution_Infrastructure"))
        {
          pnlDistribution.Visible = true;
        }
        else
        {
          pnlDistribution.Visible = false;
        }

        ckbLinked.Visible = false;
      }

      if (cbImportSourceLayer.SelectedItem != null)
      {
        // Each entry is added checked, so a freshly listed layer starts with all its columns
        // selected.
        Api.ImportColumnMatching[] matches = GetColumns((Api.Layer)cbImportSourceLayer.SelectedItem);

        for (int matchesIndex = 0; matchesIndex < matches.Length; matchesIndex++)
        {
          checkedListBox1.Items.Add(matches[matchesIndex], true);
        }
      }
    }

    //##########################################################################

    public Api.ImportColumnMatching[] GetColumns(Api.Layer l)
    {
      //Neuer Layer ausgewählt -> erst mal alten schließen wenn er denn offen ist
      if (_SourceLayer != l)
      {
        // Only a layer loaded here is closed, so a layer that was already open locally stays open.
        if (_SourceLayerOpened)
        {
          _SourceLayer.Project.CloseResource(_SourceLayer);
          _SourceLayerOpened = false;
        }

        _SourceLayer = l;

        // Loads the resource only when it is not open locally, and records that closing it is this
        // step's job.
        if (!_SourceLayer.IsLocalOpen)
        {
          _SourceLayer.Project.LoadResource(_SourceLayer);
          _SourceLayerOpened = true;
        }
        else
        {
          _SourceLayerOpened = false;
        }
      }

      //Die columns
      List<Api.ImportColumnMatching> l_colmatch = new List<Api.ImportColumnMatching>();

      // For a table source with linking on, a count entry comes first, with source index -1,
      // integer type and AddUp. Example: a table with its id column at index 0, a string Name and
      // an integer Sales yields the count entry plus Sales at index 2.
      if (_SourceLayer.Type == Api.LayerType.Table && ckbLinked.Checked)
      {
        //Count column hinzufügen
        Api.ImportColumnMatching icm = new Api.ImportColumnMatching();
        icm.SourceColumnName = GuiManager.StringTable.Get("TableDesignCountColumnName", new object[0]);
        icm.SourceColumnDisplayName = GuiManager.StringTable.Get("TableDesignCountColumnName", new object[0]);
        icm.SourceColumnIndex = -1;
        // Every entry gets this same fixed key. ValidateStep replaces it when the target layer
        // already has a column with the source name.
        icm.TargetColumnKey = "-2147483648";
        icm.TargetColumnName = icm.SourceColumnName;
        icm.Action = Api.ColumnImportAction.AddUp;
        icm.Format = null;
        icm.TargetColumnType = Api.LayerColumnType.Integer;

        l_colmatch.Add(icm);
      }

      for (int i = 0; i < _SourceLayer.Columns.Count; i++)
      {
        // Key columns are never offered for copying, nor text columns: they cannot be added up.
        if (i != _SourceLayer.IdColumnIndex && _SourceLayer.Columns[i].Type != Api.LayerColumnType.String)
        {
          Api.ImportColumnMatching icm = new Api.ImportColumnMatching();
          icm.SourceColumnName = _SourceLayer.Columns[i].Name;
          icm.SourceColumnDisplayName = _SourceLayer.Columns[i].ToString();
          icm.SourceColumnIndex = i;
          icm.TargetColumnKey = "-2147483648";
          icm.TargetColumnName = icm.SourceColumnName;
          icm.Action = Api.ColumnImportAction.AddUp;
          icm.Format = null;
          icm.TargetColumnType = _SourceLayer.Columns[i].Type;

          l_colmatch.Add(icm);
        }
      }

      return l_colmatch.ToArray();
    }

    //##########################################################################

    private void ZonesImportData_ValidateStep(object sender, CancelEventArgs e)
    {
      // These settings reach the handler before the column check, so they are stored even when
      // validation is cancelled below.
      _ZoneHandler.ImportData = ckbImportData.Checked;
      _ZoneHandler.ImportSourceLayer = _SourceLayer;
      _ZoneHandler.ImportSourceLayerOpened = _SourceLayerOpened;
      _ZoneHandler.LinkColumns = ckbLinked.Visible && ckbLinked.Checked;
      _ZoneHandler.UseInfrastructure = pnlDistribution.Visible && rbInfrastructure.Checked;

      if (checkedListBox1.CheckedItems.Count > 0)
      {
        Api.ImportColumnMatching[] colMatches = new Api.ImportColumnMatching[checkedListBox1.CheckedItems.Count];

        for (int i = 0; i < colMatches.Length; i++)
        {
          colMatches[i] = (Api.ImportColumnMatching)checkedListBox1.CheckedItems[i];
          
          // Matches by source column name. When the target layer has such a column, its key, name
          // and type replace the defaults from GetColumns; otherwise the entry keeps them.
          Api.Column column = _ZoneHandler.TargetLayer.Columns.GetFirstColumnWithName(colMatches[i].SourceColumnName);

          if (column != null)
          {
            colMatches[i].TargetColumnKey = column.Key;
            colMatches[i].TargetColumnName = column.Name;
            colMatches[i].TargetColumnType = column.Type;
          }
        }

        _ZoneHandler.ImportColumnMatching = colMatches;
      }
      else
      {
        // An empty selection blocks the step only when import is on. With import off, the
        // calculation proceeds and the handler keeps its previous ImportColumnMatching.
        if (_ZoneHandler.ImportData)
        {
          GuiMessages.ShowHint(GuiManager.StringTable.Get("NoColumnsSelected", new object[0]));

          checkedListBox1.Focus();
          e.Cancel = true;
          return;
        }
      }

      // The overlay covers the whole step while Execute runs, and the cancel button is hooked only
      // for that time.
      SuspendLayout();
      _ProgressControl = new ProgressControl();
      _ProgressControl.Dock = System.Windows.Forms.DockStyle.Fill;
      _ProgressControl.BackColor = System.Drawing.Color.White;
      _ProgressControl.Location = new System.Drawing.Point(0, 0);
      _ProgressControl.Name = "progressControl1";
      _ProgressControl.Size = Size;
      Controls.Add(_ProgressControl);
      _ProgressControl.BringToFront();

      Wizard.EnableProgress();
      Wizard.CancelClicked += Wizard_CancelClicked;

      string saveStepTitle = StepTitle;
      string saveDescription = StepDescription;
      StepTitle = GuiManager.StringTable.Get("CreatingZones", new object[0]);
      StepDescription = "";

      ResumeLayout();
      // Execute is called inside the validate event. Returning false sets e.Cancel, which keeps
      // the wizard on this step, and the hint is skipped when the user cancelled.
      if (!_ZoneHandler.Execute(_ProgressControl))
      {
        if (!_Cancelled)
        {
          GuiMessages.ShowHint(GuiManager.StringTable.Get("CreateCircles_ErrorCheckSettings", new object[0]));
        }

        e.Cancel = true;
      }

      // Cleanup runs after success and failure alike, undoing the setup and restoring the saved
      // title and description.
      Wizard.DisableProgress();
      Wizard.CancelClicked -= Wizard_CancelClicked;

      Controls.Remove(_ProgressControl);
      _ProgressControl.Dispose();
      _ProgressControl = null;

      StepTitle = saveStepTitle;
      StepDescription = saveDescription;
      // After success the button reads next again; after a failure it still offers the
      // calculation.
      Wizard.NextButtonText = GuiManager.StringTable.Get(e.Cancel ? "WizardCalculate" : "WizardNext", new object[0]);
      if (_Cancelled)
      {
        // After a cancel, the step is shown again so the lists and button text match the handler
        // state, and the flag is then cleared for the next run.
        ZonesImportData_ShowStep(this, null);
        _Cancelled = false;
      }
    }

    //##########################################################################

    private void Wizard_CancelClicked(object sender, EventArgs e)
    {
      try
      {
        // Set first so that ValidateStep can tell a cancel from a failure once Execute returns.
        _Cancelled = true;

        if (_ProgressControl != null)
        {
          _ProgressControl.Cancel();
        }
        if (Wizard != null)
        {
          Wizard.EnableButtons(true);
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    //##########################################################################

    private void cbAll_CheckedChanged(object sender, EventArgs e)
    {
      // checkedListBox1_SelectedIndexChanged sets the indeterminate state for a mixed selection.
      // Skipping that state here keeps the mixture from being overwritten, while checked or
      // unchecked applies to every item.
      if (cbAll.CheckState == CheckState.Checked || cbAll.CheckState == CheckState.Unchecked) //Nicht Indeterminate
      {
        checkedListBox1.SuspendLayout();

        for (int i = 0; i < checkedListBox1.Items.Count; i++)
        {
          checkedListBox1.SetItemChecked(i, cbAll.CheckState == CheckState.Checked);
        }

        checkedListBox1.ResumeLayout();
      }
    }

    //##########################################################################

    private void checkedListBox1_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Derives the all-checkbox from the checked items. None gives unchecked, every item gives
      // checked, and anything else, such as 2 of 5, gives indeterminate. An empty list counts as
      // none.
      if (checkedListBox1.CheckedItems.Count == 0)
      {
        cbAll.CheckState = CheckState.Unchecked;
      }
      else if (checkedListBox1.CheckedItems.Count == checkedListBox1.Items.Count)
      {
        cbAll.CheckState = System.Windows.Forms.CheckState.Checked;
      }
      else
      {
        cbAll.CheckState = System.Windows.Forms.CheckState.Indeterminate;
      }
    }

    //##########################################################################

    private void ckbLinked_CheckedChanged(object sender, EventArgs e)
    {
      // Rebuilds the column list because GetColumns adds the count entry only for a table source
      // with this box checked. The rebuild checks every entry again.
      cbImportSourceLayer_SelectedIndexChanged(this, EventArgs.Empty);
    }

    //##########################################################################

    #endregion

    #region Generated Code

    //##########################################################################
    //##########################################################################

    protected override void Dispose(bool disposing)
    {
      // The container also owns the tool tip created in InitializeComponent.
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private System.ComponentModel.IContainer components;

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZonesImportData));
      this.cbImportSourceLayer = new System.Windows.Forms.ComboBox();
      this.ckbImportData = new System.Windows.Forms.CheckBox();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.checkedListBox1 = new System.Windows.Forms.CheckedListBox();
      this.label1 = new System.Windows.Forms.Label();
      this.cbAll = new System.Windows.Forms.CheckBox();
      this.ckbLinked = new System.Windows.Forms.CheckBox();
      this.pnlDistribution = new System.Windows.Forms.Panel();
      this.rbInfrastructure = new System.Windows.Forms.RadioButton();
      this.rbArea = new System.Windows.Forms.RadioButton();
      this.pnlDistribution.SuspendLayout();
      this.SuspendLayout();
      // 
      // Description
      // 
      resources.ApplyResources(this.Description, "Description");
      // 
      // cbImportSourceLayer
      // 
      this.cbImportSourceLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      resources.ApplyResources(this.cbImportSourceLayer, "cbImportSourceLayer");
      this.cbImportSourceLayer.Name = "cbImportSourceLayer";
      this.cbImportSourceLayer.Sorted = true;
      this.cbImportSourceLayer.SelectedIndexChanged += new System.EventHandler(this.cbImportSourceLayer_SelectedIndexChanged);
      // 
      // ckbImportData
      // 
      resources.ApplyResources(this.ckbImportData, "ckbImportData");
      this.ckbImportData.Name = "ckbImportData";
      this.ckbImportData.UseVisualStyleBackColor = true;
      this.ckbImportData.CheckedChanged += new System.EventHandler(this.ckbImportData_CheckedChanged);
      // 
      // checkedListBox1
      // 
      this.checkedListBox1.CheckOnClick = true;
      this.checkedListBox1.FormattingEnabled = true;
      resources.ApplyResources(this.checkedListBox1, "checkedListBox1");
      this.checkedListBox1.Name = "checkedListBox1";
      this.checkedListBox1.SelectedIndexChanged += new System.EventHandler(this.checkedListBox1_SelectedIndexChanged);
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // cbAll
      // 
      resources.ApplyResources(this.cbAll, "cbAll");
      this.cbAll.Name = "cbAll";
      this.cbAll.UseVisualStyleBackColor = true;
      this.cbAll.CheckedChanged += new System.EventHandler(this.cbAll_CheckedChanged);
      // 
      // ckbLinked
      // 
      resources.ApplyResources(this.ckbLinked, "ckbLinked");
      this.ckbLinked.Checked = true;
      this.ckbLinked.CheckState = System.Windows.Forms.CheckState.Checked;
      this.ckbLinked.Name = "ckbLinked";
      this.ckbLinked.UseVisualStyleBackColor = true;
      this.ckbLinked.CheckedChanged += new System.EventHandler(this.ckbLinked_CheckedChanged);
      // 
      // pnlDistribution
      // 
      this.pnlDistribution.Controls.Add(this.rbInfrastructure);
      this.pnlDistribution.Controls.Add(this.rbArea);
      resources.ApplyResources(this.pnlDistribution, "pnlDistribution");
      this.pnlDistribution.Name = "pnlDistribution";
      // 
      // rbInfrastructure
      // 
      resources.ApplyResources(this.rbInfrastructure, "rbInfrastructure");
      this.rbInfrastructure.Name = "rbInfrastructure";
      this.rbInfrastructure.UseVisualStyleBackColor = true;
      // 
      // rbArea
      // 
      resources.ApplyResources(this.rbArea, "rbArea");
      this.rbArea.Checked = true;
      this.rbArea.Name = "rbArea";
      this.rbArea.TabStop = true;
      this.rbArea.UseVisualStyleBackColor = true;
      // 
      // ZonesImportData
      // 
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.pnlDistribution);
      this.Controls.Add(this.ckbLinked);
      this.Controls.Add(this.checkedListBox1);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.ckbImportData);
      this.Controls.Add(this.cbImportSourceLayer);
      this.Controls.Add(this.cbAll);
      this.Name = "ZonesImportData";
      this.NextStep = "ZonesFinished";
      this.PreviousStep = "ZonesClipping";
      this.StepDescription = "Wählen Sie einen Datenlayer und die zu übertragenden Spalten aus.";
      this.StepTitle = "Sollen Daten in den Zonenlayer übertragen werden?";
      this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ZonesImportData_ShowStep);
      this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ZonesImportData_ValidateStep);
      this.Controls.SetChildIndex(this.cbAll, 0);
      this.Controls.SetChildIndex(this.cbImportSourceLayer, 0);
      this.Controls.SetChildIndex(this.ckbImportData, 0);
      this.Controls.SetChildIndex(this.label1, 0);
      this.Controls.SetChildIndex(this.checkedListBox1, 0);
      this.Controls.SetChildIndex(this.ckbLinked, 0);
      this.Controls.SetChildIndex(this.pnlDistribution, 0);
      this.Controls.SetChildIndex(this.Description, 0);
      this.pnlDistribution.ResumeLayout(false);
      this.pnlDistribution.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    private System.Windows.Forms.ComboBox cbImportSourceLayer;
    private System.Windows.Forms.CheckBox ckbImportData;
    private System.Windows.Forms.ToolTip toolTip1;
    private System.Windows.Forms.CheckedListBox checkedListBox1;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.CheckBox cbAll;
    private System.Windows.Forms.CheckBox ckbLinked;
    private System.Windows.Forms.Panel pnlDistribution;
    private System.Windows.Forms.RadioButton rbInfrastructure;
    private System.Windows.Forms.RadioButton rbArea;
    //##########################################################################

    #endregion
  }

  //############################################################################
}
