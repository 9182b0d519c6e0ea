/*
 * Shows a modal dialog where the user chooses how record IDs are produced during an import:
 * generated automatically or read from one column of the loaded source data. The choice is kept in
 * three private fields. InitDefault or InitDefaultForUpdate fills those fields from the import
 * settings, and SettingsToControls copies them into the radio buttons and combo box just before
 * the dialog appears. ControlsToSettings copies the controls back only when Accept passes
 * validation. After each change CreateSettingsDescriptionString rebuilds a localized summary,
 * which callers read through SettingsDescription. InitDefault must run before RefreshColumnHeaders
 * or showing the dialog, because both read _dataHandler.
 */
namespace SymeLor.GeoMarketing.QuickStart
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;

  using SymeLor.GeoMarketing.Api;
  using SymeLor.GeoMarketing.Gui;
  using SymeLor.GeoMarketing.Gui.Wizard;

  internal class frmIdMatching : LastLocationForm
  {
    #region Constructor / Dispose

    public frmIdMatching()
    {
      // This must come before initDialog and the handler wiring, since both use the controls it
      // creates.
      InitializeComponent();

      // init local dialog things
      initDialog();

      btnAccept.Click += new System.EventHandler(this.Handle_btnAccept_Click);
      btnCancel.Click += new System.EventHandler(this.Handle_btnCancel_Click);

      // Each handler reacts only when its own button becomes checked; unchecking is ignored,
      // because the other button's handler sets the combo box state in that case.
      rbGetIdFromSourceColumn.CheckedChanged += new System.EventHandler(this.Handle_rbGetIdFromSourceColumn_CheckedChanged);
      rbCreateAutoId.CheckedChanged += new System.EventHandler(this.Handle_rbCreateAutoId_CheckedChanged);
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    #endregion

    #region Public Properties + Fields

    /// <summary>
    /// Returns the last accepted or initialized setting, not the live state of the radio buttons.
    /// </summary>
    public IdCreationType IdCreationType
    {
      get { return _idCreationType; }
    }

    public SourceColumnWrapper SourceMatchColumn
    {
      get { return _sourceMatchColumn; }
    }

    public string SettingsDescription
    {
      get { return _settingsDescription; }
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Defaults are applied in two stages: first Auto plus the first source column, then a
    /// heuristic override. For example, with columns "Name" and "ID", the selection starts as Auto
    /// with "Name"; if "ID" matches the country's ID terms, the result becomes SourceColumn with
    /// "ID".
    /// </summary>
    public void InitDefault(IImportSettings importSettings)
    {
      _dataHandler = importSettings.DataHandler;

      _idCreationType = IdCreationType.Auto;

      // set missing values from secondary loading format
      if (_dataHandler.SourceColumns.Length > 0)
      {
        // Selecting the first column up front gives the combo box a value if the user later
        // switches to the source-column option.
        _sourceMatchColumn = _dataHandler.SourceColumns[0];

        // set to first match or matching column defined in secondary loading format
        cmbIdSourceColumns.Items.Clear();
        foreach (SourceColumnWrapper sw in _dataHandler.SourceColumns)
        {
          cmbIdSourceColumns.Items.Add(sw);
        }
      }
      else
      {
        _sourceMatchColumn = null;

        // only one choice: create auto Ids, since file doesn't contain matching columns
        this.rbGetIdFromSourceColumn.Enabled = false;
      }

      // overwrite with heuristic autoconfig, given according ID column is present
      // in loaded table, and the default country and PC4 level is selected
      SourceColumnWrapper scwId = null;
      // The short-circuit means GetColumnTerms is called only when a country is selected.
      if ((importSettings.SelectedCountry != null) &&
        (IsIdAvailable(Countries.GetColumnTerms(ColumnContentType.Id, importSettings.SelectedCountry.CountryCode), out scwId)))
      {
        _sourceMatchColumn = scwId;
        _idCreationType = IdCreationType.SourceColumn;
      }

      // create local dialog string
      CreateSettingsDescriptionString();
    }

    /// <summary>
    /// For a recorded geocode import, the normal defaults are replaced by the first recorded
    /// ID-column matching whose source column still exists by name. If there is none, the defaults
    /// from InitDefault remain.
    /// </summary>
    public void InitDefaultForUpdate(IImportSettings importSettings, RecordedImportData recordedImportData)
    {
      this.InitDefault(importSettings);

      if (recordedImportData.HasRecordedImport &&
        recordedImportData.ImportType == ImportType.Geocode)
      {
        foreach (UserTaskImportColumnMatching utMatch in recordedImportData.UTImportColumnMatchings)
        {
          if (utMatch.TargetColumnIsIdColumn)
          {
            SourceColumnWrapper scwId = null;
            if (QuickStartTools.IsSourceColumnAvailable(this._dataHandler, utMatch.SourceColumnName, out scwId))
            {
              _sourceMatchColumn = scwId;
              _idCreationType = IdCreationType.SourceColumn;

              // create local dialog string
              this.CreateSettingsDescriptionString();

              // Stop at the first usable matching so earlier recorded matchings take priority.
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Rebuilds the combo items from the current source columns and restores the selection by
    /// position, so index 2 stays index 2 even if its wrapper object changed. SettingsToControls
    /// then selects the stored column object.
    /// </summary>
    public void RefreshColumnHeaders()
    {
      int iSelected = cmbIdSourceColumns.SelectedIndex;

      cmbIdSourceColumns.Items.Clear();

      foreach (SourceColumnWrapper scw in _dataHandler.SourceColumns)
      {
        cmbIdSourceColumns.Items.Add(scw);
      }

      cmbIdSourceColumns.SelectedIndex = iSelected;

      SettingsToControls();

      // create local dialog string
      CreateSettingsDescriptionString();
    }
    #endregion

    #region Overrides

    /// <summary>
    /// Show in last location
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="defaultLocation"></param>
    /// <returns></returns>
    public override System.Windows.Forms.DialogResult ShowAtLastLocation(IWin32Window owner, Point defaultLocation)
    {
      // before dialog is shown, apply settings to controls
      this.SettingsToControls();

      // Because the controls are reset from the stored fields on every show, edits left behind by
      // a Cancel are discarded when the dialog is reopened.
      return base.ShowAtLastLocation(owner, defaultLocation);
    }

    #endregion

    #region Private Methods

    #region Dialog Internals

    /// <summary>
    /// Setting Checked raises CheckedChanged, which enables or disables the combo box as a side
    /// effect. With IdCreationType.None, neither button is checked here.
    /// </summary>
    private void SettingsToControls()
    {
      cmbIdSourceColumns.SelectedItem = _sourceMatchColumn;

      if (_idCreationType == IdCreationType.Auto)
        this.rbCreateAutoId.Checked = true;
      else if (_idCreationType == IdCreationType.SourceColumn)
        this.rbGetIdFromSourceColumn.Checked = true;
    }

    /// <summary>
    /// The combo box selection is captured even when Auto is chosen, so _sourceMatchColumn can be
    /// non-null in Auto mode.
    /// </summary>
    private void ControlsToSettings()
    {
      _sourceMatchColumn = (SourceColumnWrapper)cmbIdSourceColumns.SelectedItem;

      if (this.rbCreateAutoId.Checked)
        _idCreationType = IdCreationType.Auto;
      else if (this.rbGetIdFromSourceColumn.Checked)
        _idCreationType = IdCreationType.SourceColumn;
      else
        _idCreationType = IdCreationType.None;
    }

    #endregion

    #region Events

    /// <summary>
    /// Cancel leaves all settings fields untouched.
    /// </summary>
    private void Handle_btnCancel_Click(object sender, System.EventArgs e)
    {
      this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
    }

    private void Handle_btnAccept_Click(object sender, System.EventArgs e)
    {
      // Validation runs first, so an invalid choice leaves both the fields and the open dialog
      // unchanged.
      if (!this.ValidateInput()) return;
      this.ControlsToSettings();

      // create local dialog string
      this.CreateSettingsDescriptionString();

      // Assigning DialogResult closes the modal dialog and returns OK to ShowAtLastLocation's
      // caller.
      this.DialogResult = System.Windows.Forms.DialogResult.OK;
    }

    private void Handle_rbCreateAutoId_CheckedChanged(object sender, System.EventArgs e)
    {
      if (this.rbCreateAutoId.Checked)
        this.cmbIdSourceColumns.Enabled = false;
    }

    private void Handle_rbGetIdFromSourceColumn_CheckedChanged(object sender, System.EventArgs e)
    {
      if (this.rbGetIdFromSourceColumn.Checked)
        this.cmbIdSourceColumns.Enabled = true;
    }
    #endregion

    /// <summary>
    /// In SourceColumn mode this reads _sourceMatchColumn's name, so that field must be set; on
    /// Accept, ValidateInput ensures this. With IdCreationType.None, the previous description stays
    /// as it was.
    /// </summary>
    private void CreateSettingsDescriptionString()
    {
      if (_idCreationType == IdCreationType.Auto)
        _settingsDescription = QuickStartTools.GetLocalString("frmIdMatching_Description_AutoId");
      else if (_idCreationType == IdCreationType.SourceColumn)
        _settingsDescription = QuickStartTools.GetLocalString("frmIdMatching_Description_IdFromSourceColumn", _sourceMatchColumn.SourceColumnName);
    }

    /// <summary>
    /// Scans the source columns in order and returns the first whose name matches any of the given
    /// terms according to TermFound. It returns false with a null out value when nothing matches or
    /// there are no columns.
    /// </summary>
    private bool IsIdAvailable(string[] idTerms, out SourceColumnWrapper scwId)
    {
      scwId = null;

      foreach (SourceColumnWrapper wrapper in _dataHandler.SourceColumns)
      {
        // do not detect "External ID" columns here, or some data might be mixed
        if (QuickStartTools.TermFound(wrapper.SourceColumnName, idTerms))
        {
          scwId = wrapper;
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// ensure proper entries in dialog (ID column)
    /// </summary>
    /// <returns></returns>
    private bool ValidateInput()
    {
      // import column must be chosen if activated
      if (this.rbGetIdFromSourceColumn.Checked &&
        (this.cmbIdSourceColumns.SelectedItem == null))
      {
        // Focus moves to the combo box so the user can pick the missing column right away.
        MessageBox.Show(QuickStartTools.GetLocalString("frmIdMatching_Msg_ApplyIdColumn"));
        cmbIdSourceColumns.Focus();
        return false;
      }

      return true;
    }

    #endregion

    #region Initialization

    private void initDialog()
    {
      this.ShowInTaskbar = false;
      // This help topic name is what the base form uses for this dialog's help.
      this.HelpTopic = "IdMatchingDialog.htm";

      // init text
      this.btnAccept.Text = QuickStartTools.GetGuiString("ButtonText_Accept");
      this.btnCancel.Text = QuickStartTools.GetGuiString("ButtonText_Cancel");
    }
    #endregion

    #region Windows Form Designer generated code

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.Button btnAccept;
    private System.Windows.Forms.RadioButton rbCreateAutoId;
    private System.Windows.Forms.RadioButton rbGetIdFromSourceColumn;
    private System.Windows.Forms.ComboBox cmbIdSourceColumns;
    private System.Windows.Forms.GroupBox grbSeparator;

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmIdMatching));
      this.btnCancel = new System.Windows.Forms.Button();
      this.btnAccept = new System.Windows.Forms.Button();
      this.rbCreateAutoId = new System.Windows.Forms.RadioButton();
      this.rbGetIdFromSourceColumn = new System.Windows.Forms.RadioButton();
      this.cmbIdSourceColumns = new System.Windows.Forms.ComboBox();
      this.grbSeparator = new System.Windows.Forms.GroupBox();
      this.SuspendLayout();
      // 
      // btnCancel
      // 
      resources.ApplyResources(this.btnCancel, "btnCancel");
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // btnAccept
      // 
      resources.ApplyResources(this.btnAccept, "btnAccept");
      this.btnAccept.Name = "btnAccept";
      this.btnAccept.UseVisualStyleBackColor = true;
      // 
      // rbCreateAutoId
      // 
      resources.ApplyResources(this.rbCreateAutoId, "rbCreateAutoId");
      this.rbCreateAutoId.Name = "rbCreateAutoId";
      this.rbCreateAutoId.TabStop = true;
      this.rbCreateAutoId.UseVisualStyleBackColor = true;
      // 
      // rbGetIdFromSourceColumn
      // 
      resources.ApplyResources(this.rbGetIdFromSourceColumn, "rbGetIdFromSourceColumn");
      this.rbGetIdFromSourceColumn.Name = "rbGetIdFromSourceColumn";
      this.rbGetIdFromSourceColumn.TabStop = true;
      this.rbGetIdFromSourceColumn.UseVisualStyleBackColor = true;
      // 
      // cmbIdSourceColumns
      // 
      this.cmbIdSourceColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbIdSourceColumns.FormattingEnabled = true;
      resources.ApplyResources(this.cmbIdSourceColumns, "cmbIdSourceColumns");
      this.cmbIdSourceColumns.Name = "cmbIdSourceColumns";
      // 
      // grbSeparator
      // 
      resources.ApplyResources(this.grbSeparator, "grbSeparator");
      this.grbSeparator.Name = "grbSeparator";
      this.grbSeparator.TabStop = false;
      // 
      // frmIdMatching
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.grbSeparator);
      this.Controls.Add(this.cmbIdSourceColumns);
      this.Controls.Add(this.rbGetIdFromSourceColumn);
      this.Controls.Add(this.rbCreateAutoId);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnAccept);
      this.Name = "frmIdMatching";
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    #region Private Fields

    // data handling
    private DataHandler _dataHandler;

    // local settings description
    private string _settingsDescription = "";

    // import settings
    private IdCreationType _idCreationType;

    // source columns
    SourceColumnWrapper _sourceMatchColumn;

    #endregion
  }
}
