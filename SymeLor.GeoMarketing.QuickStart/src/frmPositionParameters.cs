/*
 * Lets the user choose how imported rows are positioned: by longitude and latitude columns, by a
 * full address through the country's geocoder, or by postcode matching. InitDefault, or
 * InitDefaultForUpdate which builds on it, must run before the dialog is shown; it fills the
 * column combos from the import's data handler and guesses a mode and its columns, which
 * ShowAtLastLocation then copies into the controls. On accept the controls are validated and
 * copied back into the private fields that the read-only properties expose, together with a
 * localized summary in SettingsDescription. Changing the country reruns the guessing and updates
 * whether address mode can be used.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Gui;

namespace SymeLor.GeoMarketing.QuickStart {
  /// <summary>
  /// Summary description for frmPositionParameters.
  /// </summary>
  internal class frmPositionParameters : LastLocationForm {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.RadioButton rbPlzMode;
    private System.Windows.Forms.RadioButton rbCoordinateMode;
    private System.Windows.Forms.RadioButton rbAddressMode;
    private System.Windows.Forms.Button btnAccept;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.GroupBox grbSeparator;
    private System.Windows.Forms.GroupBox grpAddressParams;
    private System.Windows.Forms.ComboBox cmbAddressStreet;
    private System.Windows.Forms.Label lblAddressStreet;
    private System.Windows.Forms.ComboBox cmbAddressLocation;
    private System.Windows.Forms.Label lblAddressLocation;
    private System.Windows.Forms.ComboBox cmbAddressPlz;
    private System.Windows.Forms.Label lblAddressPlz;
    private System.Windows.Forms.GroupBox grpCoordinateParams;
    private System.Windows.Forms.ComboBox cmbLat;
    private System.Windows.Forms.Label lblLat;
    private System.Windows.Forms.ComboBox cmbLong;
    private System.Windows.Forms.Label lblLong;
    private System.Windows.Forms.GroupBox grpPlzParams;
    private System.Windows.Forms.ComboBox cmbPlz;
    private System.Windows.Forms.Label lblPlz;
    private System.Windows.Forms.ComboBox cmbCountries;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.ComboBox cmbCompareType;
    private System.Windows.Forms.Label label3;


    /// <summary>
    /// Handlers are attached before InitCountriesCombo, so a selection made while filling the
    /// country combo already reaches the country handler; _importSettings is still null then, so
    /// only the geocoder-dependent address-mode state is updated.
    /// </summary>
    public frmPositionParameters() {
      InitializeComponent();
      initDialog();

      // Address mode is hidden entirely when the application has no geocoder; availability per
      // country is handled separately in the country handler.
      rbAddressMode.Visible = QuickStartManager.RegioApplication.IsGeocoderPresent;
      rbAddressMode.CheckedChanged += new EventHandler(Handle_rbAddressMode_CheckedChanged);
      rbCoordinateMode.CheckedChanged += new EventHandler(Handle_rbCoordinateMode_CheckedChanged);
      rbPlzMode.CheckedChanged += new EventHandler(Handle_rbPlzMode_CheckedChanged);
      cmbCountries.SelectedValueChanged += new EventHandler(Handle_cmbCountries_SelectedValueChanged);

      btnAccept.Click += new EventHandler(Handle_btnAccept_Click);
      btnCancel.Click += new EventHandler(Handle_btnCancel_Click);

      // The compare type list always holds Text first and Numeric second, and index 0 is selected
      // so CompareType never casts a null item.
      cmbCompareType.Items.Clear();
      cmbCompareType.Items.Add(new ImportCompareTypeComboBoxEntry(ImportCompareType.Text));
      cmbCompareType.Items.Add(new ImportCompareTypeComboBoxEntry(ImportCompareType.Numeric));
      cmbCompareType.SelectedIndex = 0;

      // Saved before any country is selected so the country handler can restore this text after
      // replacing it with the no-geocoder message.
      _DefAddressModeRadioButtonText = rbAddressMode.Text;

      QuickStartTools.InitCountriesCombo(cmbCountries);
    }


    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }



    /// <summary>
    /// Runs right after InitializeComponent, so these texts override the values the designer
    /// resources set.
    /// </summary>
    private void initDialog() {
      ShowInTaskbar = false;

      HelpTopic = "PositionParametersDialog.htm";

      btnAccept.Text = QuickStartTools.GetGuiString("ButtonText_Accept");
      btnCancel.Text = QuickStartTools.GetGuiString("ButtonText_Cancel");
    }



    #region publics

    /// <summary>
    /// Rebuilt by CreateSettingsDescriptionString after each change of mode or columns.
    /// </summary>
    string _settingsDescription = "";


    /// <summary>
    /// Null when no country is selected; the cast assumes the combo holds only CountryInfo items.
    /// </summary>
    public CountryInfo SelectedCountry {
      get { return (CountryInfo)cmbCountries.SelectedItem; }
    }

    /// <summary>
    /// Stays None until InitDefault finds a mode.
    /// </summary>
    public PositioningMode PositioningMode {
      get { return _positioningMode; }
    }

    public SourceColumnWrapper SourceColumnAddressPlz {
      get { return _sourceColAddressPlz; }
    }

    public SourceColumnWrapper SourceColumnAddressLocation {
      get { return _sourceColAddressLocation; }
    }

    public SourceColumnWrapper SourceColumnAddressStreet {
      get { return _sourceColAddressStreet; }
    }

    public SourceColumnWrapper SourceColumnCoordinateLong {
      get { return _sourceColCoordinateLong; }
    }

    public SourceColumnWrapper SourceColumnCoordinateLat {
      get { return _sourceColCoordinateLat; }
    }

    public SourceColumnWrapper SourceColumnPlz {
      get { return _sourceColPlz; }
    }

    public string SettingsDescription {
      get { return _settingsDescription; }
    }
    
    public ImportCompareType CompareType {
      // Not part of the stored settings: it always reads the live combo, even after Cancel.
      get { return ((ImportCompareTypeComboBoxEntry)cmbCompareType.SelectedItem).CompareType; }
    }
    //-----



    public void InitDefault(IImportSettings importSettings) {

      // Every mode and column field is reset first, so columns found for an earlier country or
      // data source never survive into the new guess.
      _positioningMode = PositioningMode.None;

      _sourceColAddressPlz = null;
      _sourceColAddressLocation = null;
      _sourceColAddressStreet = null;

      _sourceColCoordinateLong = null;
      _sourceColCoordinateLat = null;

      _sourceColPlz = null;

      // Both must be set before InitColumnCombos, which reads the source columns from
      // _dataHandler.
      _importSettings = importSettings;
      _dataHandler = importSettings.DataHandler;

      InitColumnCombos();


      // Coordinates found?
      if (countriesInitialized) {
        // Coordinates are tried first and need both a longitude and a latitude column matching the
        // country's terms; a null result counts as not found.
        _sourceColCoordinateLong = QuickStartTools.FindSourceColumn(_dataHandler, Countries.GetColumnTerms(ColumnContentType.Longitude, SelectedCountry.CountryCode));
        _sourceColCoordinateLat = QuickStartTools.FindSourceColumn(_dataHandler, Countries.GetColumnTerms(ColumnContentType.Latitude, SelectedCountry.CountryCode));
      }
      
      // When both are found, coordinates win and the postcode and address search is skipped.
      if ((_sourceColCoordinateLong != null) && (_sourceColCoordinateLat != null)) {
        _positioningMode = PositioningMode.Coordinates;
        CreateSettingsDescriptionString(true);
        return;
      }

      // Postcode found?
      string[][] previewData = importSettings.PreviewData;

      Collection<SourceColumnWrapper> potentialCandidates = QuickStartTools.FindPostCodeColumnCandidates(_dataHandler, SelectedCountry, previewData);
      // With no postcode candidates the first source column becomes a fallback PLZ column, and the
      // description uses the nothing-found text, which names that column.
      if (potentialCandidates.Count == 0) {
        _sourceColPlz = _dataHandler.SourceColumns[0];
        cmbAddressPlz.SelectedIndex = 0;
        _positioningMode = PositioningMode.PlzMatching;
        CreateSettingsDescriptionString(false);
        return;
      }

      // We found potential candidates for the PLZ column
      bool completeAddressFound = false;

      // Each candidate is tested against the preview rows for matching location and street
      // columns. The loop does not stop at a match, so the last passing candidate wins: with
      // candidates 0, 1 and 2 where 0 and 2 pass, the address columns come from candidate 2.
      if (QuickStartManager.RegioApplication.IsGeocoderPresent && (SelectedCountry != null)) {
        for(int candidateIndex=0; candidateIndex<potentialCandidates.Count; candidateIndex++) {
          int sourceColLocationIndex, sourceColStreetIndex;
          if (QuickStartTools.IsAddressInPreviewData(_dataHandler, potentialCandidates[candidateIndex].SourceColumnIndex, previewData, SelectedCountry.GeoCoder, out sourceColLocationIndex, out sourceColStreetIndex)) {
            _sourceColAddressPlz = potentialCandidates[candidateIndex];
            _sourceColAddressLocation = _dataHandler.SourceColumns[sourceColLocationIndex];
            _sourceColAddressStreet = _dataHandler.SourceColumns[sourceColStreetIndex];
            _positioningMode = PositioningMode.Address;
            completeAddressFound = true;
          }
        }
      }
      
      // Without a geocoder, a selected country or any passing candidate, the first candidate is
      // used for postcode matching.
      if (!completeAddressFound) {
        // use the first candidate
        _sourceColPlz = potentialCandidates[0];
        _positioningMode = PositioningMode.PlzMatching;
      }

      CreateSettingsDescriptionString(true);
    }

    /// <summary>	
    /// Init the dlg at an import update - search potential update settings into
    /// the data source and select them, if successfull.
    /// </summary>

    public void InitDefaultForUpdate(IImportSettings importSettings, RecordedImportData recordedImportData) {

      // Auto-detection always runs first; the recorded settings replace its result only when a
      // country is selected and the recorded import was a geocode import.
      InitDefault(importSettings);

      if (!countriesInitialized || !recordedImportData.HasRecordedImport || (recordedImportData.ImportType != ImportType.Geocode))
      {
        return;
      }

      // Use the InitDefault() results as initial defaults. Try to override it with the saved import settings
      if (recordedImportData.PositioningMode == PositioningMode.PlzMatching)
      {
        SourceColumnWrapper sourceCol = QuickStartTools.FindSourceColumn(_dataHandler, recordedImportData.SourceColNamePlz);
        if (sourceCol != null)
        {
          _sourceColPlz = sourceCol;
          _positioningMode = PositioningMode.PlzMatching;
          CreateSettingsDescriptionString(true);
        }
      }
      else if (recordedImportData.PositioningMode == PositioningMode.Coordinates)
      {
        SourceColumnWrapper sourceColLong = QuickStartTools.FindSourceColumn(_dataHandler, recordedImportData.SourceColNameCoordinateLong);
        SourceColumnWrapper sourceColLat = QuickStartTools.FindSourceColumn(_dataHandler, recordedImportData.SourceColNameCoordinateLat);
        if ((sourceColLong != null) && (sourceColLat != null))
        {
          _sourceColCoordinateLong = sourceColLong;
          _sourceColCoordinateLat = sourceColLat;
          _positioningMode = PositioningMode.Coordinates;
          CreateSettingsDescriptionString(true);
        }
      }
      else if ((recordedImportData.PositioningMode == PositioningMode.Address) && QuickStartManager.RegioApplication.IsGeocoderPresent)
      {
        SourceColumnWrapper sourceColAddressPlz = QuickStartTools.FindSourceColumn(_dataHandler, recordedImportData.SourceColNameAddressPlz);
        SourceColumnWrapper sourceColAddressLocation = QuickStartTools.FindSourceColumn(_dataHandler, recordedImportData.SourceColNameAddressLocation);
        SourceColumnWrapper sourceColAddressStreet = QuickStartTools.FindSourceColumn(_dataHandler, recordedImportData.SourceColNameAddressStreet);
        
        if ((sourceColAddressPlz != null) && (sourceColAddressLocation != null) && (sourceColAddressStreet != null))
        {
          _sourceColAddressPlz = sourceColAddressPlz;
          _sourceColAddressLocation = sourceColAddressLocation;
          _sourceColAddressStreet = sourceColAddressStreet;
          _positioningMode = PositioningMode.Address;
          CreateSettingsDescriptionString(true);
        }
      }
    }
    //-----



    /// <summary>
    /// Get the "PlzMatch" layer for the selected country
    /// </summary>
    /// <returns>The PlzMatch layer, if found, else null</returns>
    
    public Layer GetPlzMatchLayerFromCountryInfos() {

      CountryInfo selectedCountry = SelectedCountry;
      if (selectedCountry == null)
        return null;

      return selectedCountry.MatchPostCodeLayer;
    }
    //-----



    public void RefreshColumnHeaders() {

      // new existing column headers



      InitColumnCombos();
      // The combos are refilled first so the stored wrappers can be selected among the new items
      // before the description is rebuilt.
      SettingsToControls();

      CreateSettingsDescriptionString(true);
    }



    /// <summary>
    /// The controls are loaded from the stored settings just before the form is shown, so the
    /// result of InitDefault or InitDefaultForUpdate is what the user sees.
    /// </summary>
    public override DialogResult ShowAtLastLocation(IWin32Window owner, System.Drawing.Point defaultLocation) {

      SettingsToControls();

      return base.ShowAtLastLocation(owner, defaultLocation);
    }

    #endregion


    #region privates


    /// <summary>
    /// True exactly when a country is selected in the combo.
    /// </summary>
    bool countriesInitialized { get { return (SelectedCountry != null); } }

    /// <summary>
    /// Checking a mode radio raises its CheckedChanged handler, which shows the matching parameter
    /// group. With PositioningMode.None no radio is changed, so the previously checked one stays.
    /// </summary>
    void SettingsToControls() {

      cmbAddressPlz.SelectedItem = _sourceColAddressPlz;
      cmbAddressLocation.SelectedItem = _sourceColAddressLocation;
      cmbAddressStreet.SelectedItem = _sourceColAddressStreet;

      cmbLong.SelectedItem = _sourceColCoordinateLong;
      cmbLat.SelectedItem = _sourceColCoordinateLat;

      cmbPlz.SelectedItem = _sourceColPlz;

      if (_positioningMode == PositioningMode.Address)
        rbAddressMode.Checked = true;
      else if (_positioningMode == PositioningMode.Coordinates)
        rbCoordinateMode.Checked = true;
      else if (_positioningMode == PositioningMode.PlzMatching)
        rbPlzMode.Checked = true;
    }

    /// <summary>
    /// Reads every combo regardless of the chosen mode, so the fields of inactive modes also take
    /// whatever is selected there; if no radio is checked, the mode is left unchanged.
    /// </summary>
    void ControlsToSettings() {
      _sourceColAddressPlz = (SourceColumnWrapper)cmbAddressPlz.SelectedItem;
      _sourceColAddressLocation = (SourceColumnWrapper)cmbAddressLocation.SelectedItem;
      _sourceColAddressStreet = (SourceColumnWrapper)cmbAddressStreet.SelectedItem;

      _sourceColCoordinateLong = (SourceColumnWrapper)cmbLong.SelectedItem;
      _sourceColCoordinateLat = (SourceColumnWrapper)cmbLat.SelectedItem;

      _sourceColPlz = (SourceColumnWrapper)cmbPlz.SelectedItem;

      if (rbAddressMode.Checked)
        _positioningMode = PositioningMode.Address;
      else if (rbCoordinateMode.Checked)
        _positioningMode = PositioningMode.Coordinates;
      else if (rbPlzMode.Checked)
        _positioningMode = PositioningMode.PlzMatching;

    }



    /// <summary>
    /// Closes the modal dialog without copying the controls, so the stored settings keep their
    /// previous values.
    /// </summary>
    private void Handle_btnCancel_Click(object sender, EventArgs e) {
      DialogResult = DialogResult.Cancel;
    }

    /// <summary>
    /// Validation comes first, so settings are copied and the description is rebuilt only for
    /// complete input; setting DialogResult then closes the modal dialog with OK.
    /// </summary>
    private void Handle_btnAccept_Click(object sender, EventArgs e) {
      if (!ValidateInput())
        return;
      ControlsToSettings();
      CreateSettingsDescriptionString(true);
      DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// If the user changed the selected country, then:
    /// - Disable the address process, if no geocoder installed for the country
    /// - Re-init all the controls with their default values, searching for coordinates, the postcode matchcode,
    ///   and the address in the data file
    /// </summary>
    
    private void Handle_cmbCountries_SelectedValueChanged(object sender, EventArgs e) {

      // Skipped until InitDefault has supplied import settings; after that, every country change
      // rediscovers the columns and replaces the user's manual selections.
      if (_importSettings != null) {
        InitDefault(_importSettings);
        SettingsToControls();
      }

      CountryInfo countryInfo = (CountryInfo)cmbCountries.SelectedItem;
      // For a country without a geocoder, address mode is disabled. If it is the checked mode, its
      // group and Accept are disabled too, so the user must pick another mode, whose handler
      // re-enables Accept.
      if (countryInfo.GeoCoder == null) {
        rbAddressMode.Text = QuickStartTools.GetLocalString("frmPositionParameters_CountryHasNoGeocoder", countryInfo.CountryName);
        rbAddressMode.Enabled = false;
        if (rbAddressMode.Checked) {
          grpAddressParams.Enabled = false;
          btnAccept.Enabled = false;
        }
      }
      else {
        rbAddressMode.Text = _DefAddressModeRadioButtonText;
        rbAddressMode.Enabled = true;
        grpAddressParams.Enabled = true;
        btnAccept.Enabled = true;
      }

      DialogSettingsCommon.CountryCode = countryInfo.CountryCode;
    }

    /// <summary>
    /// The mode handlers act only when their radio becomes checked. The parameter groups share one
    /// spot on the form, so the shown group is moved to the address group's location.
    /// </summary>
    private void Handle_rbPlzMode_CheckedChanged(object sender, EventArgs e) {
      if (rbPlzMode.Checked) {
        grpAddressParams.Visible = false;
        grpCoordinateParams.Visible = false;
        grpPlzParams.Visible = true;
        grpPlzParams.Location = grpAddressParams.Location;
        btnAccept.Enabled = true;
      }
    }

    private void Handle_rbCoordinateMode_CheckedChanged(object sender, EventArgs e) {
      if (rbCoordinateMode.Checked) {
        grpAddressParams.Visible = false;
        grpCoordinateParams.Visible = true;
        grpPlzParams.Visible = false;
        grpCoordinateParams.Location = grpAddressParams.Location;
        btnAccept.Enabled = true;
      }
    }

    /// <summary>
    /// Unlike the other modes, Accept is not re-enabled here; in address mode its state is set by
    /// the country handler.
    /// </summary>
    private void Handle_rbAddressMode_CheckedChanged(object sender, EventArgs e) {
      if (rbAddressMode.Checked) {
        grpAddressParams.Visible = true;
        grpCoordinateParams.Visible = false;
        grpPlzParams.Visible = false;
      }
    }



    /// <summary>
    /// With reasonableSettingsFound false the text names _sourceColPlz, so that field must be set;
    /// otherwise the columns of the current mode must be non-null. For PositioningMode.None the
    /// previous description stays.
    /// </summary>
    private void CreateSettingsDescriptionString(bool reasonableSettingsFound) {

      if (!reasonableSettingsFound) {
        _settingsDescription = QuickStartTools.GetLocalString("frmPositionParameters_Description_NothingFound", _sourceColPlz.SourceColumnName);
      }
      else if (_positioningMode == PositioningMode.Coordinates) {
        _settingsDescription = QuickStartTools.GetLocalString("frmPositionParameters_Description_Coordinates", 
					_sourceColCoordinateLong.SourceColumnName, _sourceColCoordinateLat.SourceColumnName);
      }
      else if (_positioningMode == PositioningMode.Address) {
        _settingsDescription = QuickStartTools.GetLocalString("frmPositionParameters_Description_Address", 
          SelectedCountry.CountryName,
					_sourceColAddressPlz.SourceColumnName, _sourceColAddressLocation.SourceColumnName, _sourceColAddressStreet.SourceColumnName);
      }
      else if (_positioningMode == PositioningMode.PlzMatching) {
        _settingsDescription = QuickStartTools.GetLocalString("frmPositionParameters_Description_PlzMatching", 
					_sourceColPlz.SourceColumnName);
      }
    }



    /// <summary>
    /// Every combo gets the same wrapper instances from _dataHandler.SourceColumns, which
    /// SettingsToControls and ControlsToSettings rely on to map selections to the stored fields;
    /// clearing the items also drops any earlier selection.
    /// </summary>
    private void InitColumnCombos() {
      cmbAddressPlz.Items.Clear();
      cmbAddressLocation.Items.Clear();
      cmbAddressStreet.Items.Clear();

      cmbLong.Items.Clear();
      cmbLat.Items.Clear();

      cmbPlz.Items.Clear();

      foreach (SourceColumnWrapper column in _dataHandler.SourceColumns) {
        cmbAddressPlz.Items.Add(column);
        cmbAddressLocation.Items.Add(column);
        cmbAddressStreet.Items.Add(column);

        cmbLong.Items.Add(column);
        cmbLat.Items.Add(column);

        cmbPlz.Items.Add(column);
      }
    }

    /// <summary>
    /// Checks only the combos of the checked mode, in display order, and the first empty one gets a
    /// message and the focus. It returns true when no mode is checked.
    /// </summary>
    private bool ValidateInput() {

      if (rbAddressMode.Checked) {
        if (cmbAddressPlz.SelectedItem == null) {
          MessageBox.Show(QuickStartTools.GetLocalString("frmPositionParameters_Msg_ApplyAddressColumns"));
          cmbAddressPlz.Focus();
          return false;
        }
        else if (cmbAddressLocation.SelectedItem == null) {
          MessageBox.Show(QuickStartTools.GetLocalString("frmPositionParameters_Msg_ApplyAddressColumns"));
          cmbAddressLocation.Focus();
          return false;
        }
        else if (cmbAddressStreet.SelectedItem == null) {
          MessageBox.Show(QuickStartTools.GetLocalString("frmPositionParameters_Msg_ApplyAddressColumns"));
          cmbAddressStreet.Focus();
          return false;
        }
      }
      else if (rbCoordinateMode.Checked) {
        if (cmbLong.SelectedItem == null) {
          MessageBox.Show(QuickStartTools.GetLocalString("frmPositionParameters_Msg_ApplyCoordinateColumns"));
          cmbLong.Focus();
          return false;
        }
        else if (cmbLat.SelectedItem == null) {
          MessageBox.Show(QuickStartTools.GetLocalString("frmPositionParameters_Msg_ApplyCoordinateColumns"));
          cmbLat.Focus();
          return false;
        }
      }
      else if (rbPlzMode.Checked) {
        if (cmbPlz.SelectedItem == null) {
          MessageBox.Show(QuickStartTools.GetLocalString("frmPositionParameters_Msg_ApplyPlzColumn"));
          cmbPlz.Focus();
          return false;
        }
      }

      return true;
    }


    /// <summary>
    /// Set by InitDefault and null until then, which the country handler tests before rerunning
    /// detection.
    /// </summary>
    IImportSettings _importSettings;
    DataHandler _dataHandler;

    /// <summary>
    /// The chosen mode and its columns are set by InitDefault, InitDefaultForUpdate and
    /// ControlsToSettings, and read by the properties and SettingsToControls.
    /// </summary>
    PositioningMode _positioningMode;

    SourceColumnWrapper _sourceColAddressPlz;
    SourceColumnWrapper _sourceColAddressLocation;
    SourceColumnWrapper _sourceColAddressStreet;

    SourceColumnWrapper _sourceColCoordinateLong;
    SourceColumnWrapper _sourceColCoordinateLat;

    SourceColumnWrapper _sourceColPlz;

    string _DefAddressModeRadioButtonText = "";

    #endregion


    #region Vom Windows Form-Designer generierter Code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPositionParameters));
      this.rbPlzMode = new System.Windows.Forms.RadioButton();
      this.rbCoordinateMode = new System.Windows.Forms.RadioButton();
      this.rbAddressMode = new System.Windows.Forms.RadioButton();
      this.btnAccept = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.grbSeparator = new System.Windows.Forms.GroupBox();
      this.grpAddressParams = new System.Windows.Forms.GroupBox();
      this.cmbAddressStreet = new System.Windows.Forms.ComboBox();
      this.lblAddressStreet = new System.Windows.Forms.Label();
      this.cmbAddressLocation = new System.Windows.Forms.ComboBox();
      this.lblAddressLocation = new System.Windows.Forms.Label();
      this.cmbAddressPlz = new System.Windows.Forms.ComboBox();
      this.lblAddressPlz = new System.Windows.Forms.Label();
      this.grpCoordinateParams = new System.Windows.Forms.GroupBox();
      this.cmbLat = new System.Windows.Forms.ComboBox();
      this.lblLat = new System.Windows.Forms.Label();
      this.cmbLong = new System.Windows.Forms.ComboBox();
      this.lblLong = new System.Windows.Forms.Label();
      this.grpPlzParams = new System.Windows.Forms.GroupBox();
      this.cmbPlz = new System.Windows.Forms.ComboBox();
      this.lblPlz = new System.Windows.Forms.Label();
      this.cmbCountries = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.cmbCompareType = new System.Windows.Forms.ComboBox();
      this.label3 = new System.Windows.Forms.Label();
      this.grpAddressParams.SuspendLayout();
      this.grpCoordinateParams.SuspendLayout();
      this.grpPlzParams.SuspendLayout();
      this.SuspendLayout();
      // 
      // rbPlzMode
      // 
      resources.ApplyResources(this.rbPlzMode, "rbPlzMode");
      this.rbPlzMode.Name = "rbPlzMode";
      this.rbPlzMode.TabStop = true;
      this.rbPlzMode.UseVisualStyleBackColor = true;
      // 
      // rbCoordinateMode
      // 
      resources.ApplyResources(this.rbCoordinateMode, "rbCoordinateMode");
      this.rbCoordinateMode.Name = "rbCoordinateMode";
      this.rbCoordinateMode.TabStop = true;
      this.rbCoordinateMode.UseVisualStyleBackColor = true;
      // 
      // rbAddressMode
      // 
      resources.ApplyResources(this.rbAddressMode, "rbAddressMode");
      this.rbAddressMode.Name = "rbAddressMode";
      this.rbAddressMode.TabStop = true;
      this.rbAddressMode.UseVisualStyleBackColor = true;
      // 
      // btnAccept
      // 
      resources.ApplyResources(this.btnAccept, "btnAccept");
      this.btnAccept.Name = "btnAccept";
      this.btnAccept.UseVisualStyleBackColor = true;
      // 
      // btnCancel
      // 
      resources.ApplyResources(this.btnCancel, "btnCancel");
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // grbSeparator
      // 
      resources.ApplyResources(this.grbSeparator, "grbSeparator");
      this.grbSeparator.Name = "grbSeparator";
      this.grbSeparator.TabStop = false;
      // 
      // grpAddressParams
      // 
      this.grpAddressParams.Controls.Add(this.cmbAddressStreet);
      this.grpAddressParams.Controls.Add(this.lblAddressStreet);
      this.grpAddressParams.Controls.Add(this.cmbAddressLocation);
      this.grpAddressParams.Controls.Add(this.lblAddressLocation);
      this.grpAddressParams.Controls.Add(this.cmbAddressPlz);
      this.grpAddressParams.Controls.Add(this.lblAddressPlz);
      resources.ApplyResources(this.grpAddressParams, "grpAddressParams");
      this.grpAddressParams.Name = "grpAddressParams";
      this.grpAddressParams.TabStop = false;
      // 
      // cmbAddressStreet
      // 
      this.cmbAddressStreet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbAddressStreet.FormattingEnabled = true;
      resources.ApplyResources(this.cmbAddressStreet, "cmbAddressStreet");
      this.cmbAddressStreet.Name = "cmbAddressStreet";
      // 
      // lblAddressStreet
      // 
      resources.ApplyResources(this.lblAddressStreet, "lblAddressStreet");
      this.lblAddressStreet.Name = "lblAddressStreet";
      // 
      // cmbAddressLocation
      // 
      this.cmbAddressLocation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbAddressLocation.FormattingEnabled = true;
      resources.ApplyResources(this.cmbAddressLocation, "cmbAddressLocation");
      this.cmbAddressLocation.Name = "cmbAddressLocation";
      // 
      // lblAddressLocation
      // 
      resources.ApplyResources(this.lblAddressLocation, "lblAddressLocation");
      this.lblAddressLocation.Name = "lblAddressLocation";
      // 
      // cmbAddressPlz
      // 
      this.cmbAddressPlz.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbAddressPlz.FormattingEnabled = true;
      resources.ApplyResources(this.cmbAddressPlz, "cmbAddressPlz");
      this.cmbAddressPlz.Name = "cmbAddressPlz";
      // 
      // lblAddressPlz
      // 
      resources.ApplyResources(this.lblAddressPlz, "lblAddressPlz");
      this.lblAddressPlz.Name = "lblAddressPlz";
      // 
      // grpCoordinateParams
      // 
      this.grpCoordinateParams.Controls.Add(this.cmbLat);
      this.grpCoordinateParams.Controls.Add(this.lblLat);
      this.grpCoordinateParams.Controls.Add(this.cmbLong);
      this.grpCoordinateParams.Controls.Add(this.lblLong);
      resources.ApplyResources(this.grpCoordinateParams, "grpCoordinateParams");
      this.grpCoordinateParams.Name = "grpCoordinateParams";
      this.grpCoordinateParams.TabStop = false;
      // 
      // cmbLat
      // 
      this.cmbLat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbLat.FormattingEnabled = true;
      resources.ApplyResources(this.cmbLat, "cmbLat");
      this.cmbLat.Name = "cmbLat";
      // 
      // lblLat
      // 
      resources.ApplyResources(this.lblLat, "lblLat");
      this.lblLat.Name = "lblLat";
      // 
      // cmbLong
      // 
      this.cmbLong.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbLong.FormattingEnabled = true;
      resources.ApplyResources(this.cmbLong, "cmbLong");
      this.cmbLong.Name = "cmbLong";
      // 
      // lblLong
      // 
      resources.ApplyResources(this.lblLong, "lblLong");
      this.lblLong.Name = "lblLong";
      // 
      // grpPlzParams
      // 
      this.grpPlzParams.Controls.Add(this.cmbCompareType);
      this.grpPlzParams.Controls.Add(this.label3);
      this.grpPlzParams.Controls.Add(this.cmbPlz);
      this.grpPlzParams.Controls.Add(this.lblPlz);
      resources.ApplyResources(this.grpPlzParams, "grpPlzParams");
      this.grpPlzParams.Name = "grpPlzParams";
      this.grpPlzParams.TabStop = false;
      // 
      // cmbPlz
      // 
      this.cmbPlz.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbPlz.FormattingEnabled = true;
      resources.ApplyResources(this.cmbPlz, "cmbPlz");
      this.cmbPlz.Name = "cmbPlz";
      // 
      // lblPlz
      // 
      resources.ApplyResources(this.lblPlz, "lblPlz");
      this.lblPlz.Name = "lblPlz";
      // 
      // cmbCountries
      // 
      this.cmbCountries.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbCountries.FormattingEnabled = true;
      resources.ApplyResources(this.cmbCountries, "cmbCountries");
      this.cmbCountries.Name = "cmbCountries";
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // cmbCompareType
      // 
      this.cmbCompareType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbCompareType.FormattingEnabled = true;
      resources.ApplyResources(this.cmbCompareType, "cmbCompareType");
      this.cmbCompareType.Name = "cmbCompareType";
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // frmPositionParameters
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.label1);
      this.Controls.Add(this.cmbCountries);
      this.Controls.Add(this.grpPlzParams);
      this.Controls.Add(this.grpCoordinateParams);
      this.Controls.Add(this.grpAddressParams);
      this.Controls.Add(this.grbSeparator);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnAccept);
      this.Controls.Add(this.rbPlzMode);
      this.Controls.Add(this.rbCoordinateMode);
      this.Controls.Add(this.rbAddressMode);
      this.Name = "frmPositionParameters";
      this.grpAddressParams.ResumeLayout(false);
      this.grpAddressParams.PerformLayout();
      this.grpCoordinateParams.ResumeLayout(false);
      this.grpCoordinateParams.PerformLayout();
      this.grpPlzParams.ResumeLayout(false);
      this.grpPlzParams.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

  }
}
