using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections.ObjectModel;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.RegioControls;
using Resources = SymeLor.GeoMarketing.QuickStart.Properties.Resources;

namespace SymeLor.GeoMarketing.QuickStart
{
    /// <summary>
    /// Dialog to select the presentation of a layer.
    /// </summary>
	partial class frmLayerDisplay : LastLocationForm
	{

        #region variables

        //Referenz der Klasse zur schnelleren Interaktion und aus Konsistenzgründen.
        DataHandler _dataHandler;
        //Zurzeit gültiger Wert des Layerpräsentationstyps
        PresentationType _presentationType = PresentationType.Individual;
        //Zurzeit gültige(r) Wert(e) der Spalte(n)
        ColumnValueType _presentationColumnValueType;
        //Zurzeit gültige Spalte(n)
        SourceColumnWrapper _sourcePresentationColumn;
        SourceColumnWrapper[] _sourceChartColumns;
        
        //Typ des Layers
        LayerType _targetLayerType;

        //Bildet alle bisherigen Einstellungen in einem String ab.
        string _settingsDescription = "";

        #endregion variables

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="frmLayerDisplay"/> class.
        /// </summary>
        public frmLayerDisplay()
		{
			InitializeComponent();

            initDialog();

            // Manual start position lets ShowAtLastLocation place the dialog where it was last
            // shown.
            this.StartPosition = FormStartPosition.Manual;

            // Eventhandler hinzufügen
            this.btnAccept.Click += new EventHandler(Handle_btnAccept_Click);
            this.btnCancel.Click += new EventHandler(Handle_btnCancel_Click);

            this.rbIndividualPresentation.CheckedChanged += new EventHandler(Handle_rbIndividualPresentation_CheckedChanged);
            this.rbDataPresentation.CheckedChanged += new EventHandler(Handle_rbDataPresentation_CheckedChanged);
            this.rbChartPresentation.CheckedChanged += new EventHandler(Handle_rbChartPresentation_CheckedChanged);

            this.cmbPresentationColumn.SelectedValueChanged += new EventHandler(Handle_cmbPresentationColumn_SelectedValueChanged);


            // Both panels sit in the same place and only one is visible at a time; Data is shown
            // at start.
            this.pnlChartParams.Location = this.pnlDataParams.Location;
            this.pnlChartParams.Visible = false;
            this.pnlDataParams.Visible = true;
        }

        #endregion constructor

        #region private functions

        /// <summary>
        /// Initialization and localization of texts.
        /// </summary>
        void initDialog()
        {
            this.ShowInTaskbar = false;
            this.HelpTopic = "TaskImportDataDialog.htm#LayerDisplay";

            this.btnAccept.Text = QuickStartTools.GetGuiString("ButtonText_Accept");
            this.btnCancel.Text = QuickStartTools.GetGuiString("ButtonText_Cancel");
        }

        /// <summary>
        /// Localizes the option texts depending on the target layer type.
        /// </summary>
        void initStrings()
        {
            // TargetLayerType may be set before InitDefault; the texts are then filled later when
            // InitDefault calls this again.
            if (this._dataHandler == null)
                return;

            // Only Point layers get the point texts; every other layer type shares the "Other"
            // texts.
            if (_targetLayerType == LayerType.Point)
            {
                //den Radiobutton für einzelne Punkte und die Punktgruppe entsprechend anpassen
                this.rbIndividualPresentation.Text = QuickStartTools.GetLocalString("frmLayerPresentation_OptionText_Individual_Points");
                this.rbDataPresentation.Text = QuickStartTools.GetLocalString("frmLayerPresentation_OptionText_Data_Points");
            }
            else
            {
                //den Radiobutton für einzelne Shapes und die ggf. Shapesgruppe entsprechend anpassen
                this.rbIndividualPresentation.Text = QuickStartTools.GetLocalString("frmLayerPresentation_OptionText_Individual_Other");
                this.rbDataPresentation.Text = QuickStartTools.GetLocalString("frmLayerPresentation_OptionText_Data_Other");
            }

            this.rbChartPresentation.Text = QuickStartTools.GetLocalString("frmLayerPresentation_OptionText_Charts");
        }

        /// <summary>
        /// Writes the settings of the public properties of this dialog to the dialog controls.
        /// </summary>
        void SettingsToControls()
        {
            //die Spalte, nach der die Darstellung gesteuert wird
            ColumnValueType storedValueType = _presentationColumnValueType;
            this.cmbPresentationColumn.SelectedItem = _sourcePresentationColumn;
            foreach (ColumnValueTypeComboEntry item in this.cmbPresentationColumnValueType.Items)
            {
                if (item.ValueType == storedValueType)
                    _presentationColumnValueType = storedValueType;
            }

            for (int i = 0; i < this.chklbChartColumns.Items.Count; i++)
            {
                this.chklbChartColumns.SetItemChecked(i, false);
            }

            //Die pro Zeile angezeigten Spalten
            if (_sourceChartColumns != null)
            {
                int index;
                foreach (SourceColumnWrapper colWrapper in _sourceChartColumns)
                {
                    // Checks are matched by item identity; a wrapper not in the list is skipped
                    // quietly.
                    index = this.chklbChartColumns.Items.IndexOf(colWrapper);
                    if (index != -1)
                    {
                        this.chklbChartColumns.SetItemChecked(index, true);
                    }
                }
            }

            //den Layerpräsentationstyp
            if (_presentationType == PresentationType.Individual)
            {
                // Setting Checked fires the CheckedChanged handlers, which switch the parameter
                // panels to match.
                this.rbIndividualPresentation.Checked = true;
            }
            else if (_presentationType == PresentationType.Data)
            {
                this.rbDataPresentation.Checked = true;
            }
            else if (_presentationType == PresentationType.Charts)
            {
                this.rbChartPresentation.Checked = true;
            }

            //Den Werte-Typ
            this.cmbPresentationColumnValueType.SelectedItem = null;
            foreach (ColumnValueTypeComboEntry item in this.cmbPresentationColumnValueType.Items)
            {
                if (item.ValueType == _presentationColumnValueType)
                {
                    this.cmbPresentationColumnValueType.SelectedItem = item;
                    break;
                }
            }
        }

        /// <summary>
        /// Writes the checked settings of the dialog controls to the public dialog properties.
        /// </summary>
        void ControlsToSettings()
        {
            _sourcePresentationColumn = getSourcePresentationColumn();
            _sourceChartColumns = getSourceChartColumns();
            
            if (this.rbIndividualPresentation.Checked)
            {
                this._presentationType = PresentationType.Individual;
            }
            else if (this.rbDataPresentation.Checked)
            {
                this._presentationType = PresentationType.Data;
            }
            else if (this.rbChartPresentation.Checked)
            {
                this._presentationType = PresentationType.Charts;
            }

            _presentationColumnValueType = getPresentationColumnValueType();
        }

        /// <summary>
        /// Save the checked settings to the dialog settings.
        /// </summary>
        void updateCommonSettings()
        {
            if (this.rbIndividualPresentation.Checked)
            {
                // IsLayerPresentationTypeTouched is only ever set, never cleared here; it records
                // that the user moved away from the stored type at least once.
                if (DialogSettingsCommon.LayerPresentationType != PresentationType.Individual)
                {
                    DialogSettingsCommon.IsLayerPresentationTypeTouched = true;
                }

                DialogSettingsCommon.LayerPresentationType = PresentationType.Individual;
                // Individual presentation needs no column, so the stored column name and value
                // type are cleared; the stored chart column names are kept.
                DialogSettingsCommon.PresentationColumnName = "";
                DialogSettingsCommon.PresentationColumnValueType = ColumnValueType.None;
            }
            else if (this.rbDataPresentation.Checked)
            {
                if (DialogSettingsCommon.LayerPresentationType != PresentationType.Data)
                {
                    DialogSettingsCommon.IsLayerPresentationTypeTouched = true;
                }

                DialogSettingsCommon.LayerPresentationType = PresentationType.Data;
                // ValidateInput guarantees a selected column for Data before this runs, so
                // SourceColumnName is not read from null.
                DialogSettingsCommon.PresentationColumnName = getSourcePresentationColumn().SourceColumnName;
                DialogSettingsCommon.PresentationColumnValueType = getPresentationColumnValueType();
            }
            else if (this.rbChartPresentation.Checked)
            {
                if (DialogSettingsCommon.LayerPresentationType != PresentationType.Charts)
                {
                    DialogSettingsCommon.IsLayerPresentationTypeTouched = true;
                }

                DialogSettingsCommon.LayerPresentationType = PresentationType.Charts;
                // Chart mode is not checked for a selected presentation column, yet its name is
                // read here and shown in the chart description.
                DialogSettingsCommon.PresentationColumnName = getSourcePresentationColumn().SourceColumnName;
                DialogSettingsCommon.PresentationColumnValueType = getPresentationColumnValueType();
                DialogSettingsCommon.PresentationChartColumnNames = getSourceChartColumnNames();
            }
        }

        /// <summary>
        /// Determines the description of the current settings and saves it into a member variable 
        /// used when the settings are retrieved.
        /// </summary>
        void createSettingsDescriptionString()
        {
            // Each branch builds the text from the stored fields, not the controls, so
            // ControlsToSettings or InitPresentation must run first.
            if (_presentationType == PresentationType.None)
            {
                if (_targetLayerType == LayerType.Point)
                {
                    _settingsDescription = QuickStartTools.GetLocalString("frmLayerPresentation_DescriptionText_None_Point");
                }
                else
                {
                    _settingsDescription = QuickStartTools.GetLocalString("frmLayerPresentation_DescriptionText_None_Other");
                }
            }
            else if (_presentationType == PresentationType.Individual)
            {
                if (_targetLayerType == LayerType.Point)
                {
                    _settingsDescription = QuickStartTools.GetLocalString("frmLayerPresentation_DescriptionText_Individual_Point");
                }
                else
                {
                    _settingsDescription = QuickStartTools.GetLocalString("frmLayerPresentation_DescriptionText_Individual_Other");
                }

            }
            else if (_presentationType == PresentationType.Data)
            {
                if (_targetLayerType == LayerType.Point)
                {
                    // Data and Charts need a non-null presentation column here; InitPresentation
                    // ensures this for Data by falling back to Individual.
                    _settingsDescription = QuickStartTools.GetLocalString("frmLayerPresentation_DescriptionText_Data_Point",
                        _sourcePresentationColumn.SourceColumnName);
                }
                else
                {
                    _settingsDescription = QuickStartTools.GetLocalString("frmLayerPresentation_DescriptionText_Data_Other",
                        _sourcePresentationColumn.SourceColumnName);
                }
            }
            else if (_presentationType == PresentationType.Charts)
            {
                _settingsDescription = QuickStartTools.GetLocalString("frmLayerPresentation_DescriptionText_Charts",
                    _sourcePresentationColumn.SourceColumnName);
            }
        }

        #endregion private functions

        #region public properties
        /// <summary>
        /// Gets or sets the type of the target layer.
        /// </summary>
        /// <value>The type of the target layer.</value>
        public LayerType TargetLayerType
        {
            get { return _targetLayerType; }

            set
            {
                _targetLayerType = value;

                // Setting the layer type refreshes the option texts and the description, because
                // both depend on whether the layer holds points.
                initStrings();

                createSettingsDescriptionString();
            }
        }

        /// <summary>
        /// Gets the source presentation column.
        /// </summary>
        /// <value>The source presentation column.</value>
        public SourceColumnWrapper SourcePresentationColumn
        {
            get
            {
                return _sourcePresentationColumn;
            }
        }

        /// <summary>
        /// Gets the type of the presentation column value.
        /// </summary>
        /// <value>The type of the presentation column value.</value>
        public ColumnValueType PresentationColumnValueType
        {
            get
            {
                return _presentationColumnValueType;
            }
        }

        /// <summary>
        /// Used to get the values selected by the user after the dialog has been closed.
        /// </summary>
        public PresentationType PresentationType
        {
            get
            {
                return _presentationType;
            }
        }

        /// <summary>
        /// Gets the source chart columns.
        /// </summary>
        /// <value>The source chart columns.</value>
        public SourceColumnWrapper[] SourceChartColumns
        {
            get
            {
                return _sourceChartColumns;
            }
        }

        /// <summary>
        /// Retrieves a descriptive string of the settings made by the user
        /// </summary>
        public string SettingsDescription
        {
            get
            {
                return _settingsDescription;
            }
        }

        #endregion public properties

        #region public functions
        /// <summary>
        /// Initilizes the dialog.
        /// </summary>
        /// <param name="dataHandler">The data handler.</param>
        public void InitDefault(DataHandler dataHandler)
        {
            this._dataHandler = dataHandler;

            initStrings();

            // wenn es wenigstens 1 Spalte gibt
            if (_dataHandler.SourceColumns.Length > 0)
            {
                _sourcePresentationColumn = _dataHandler.SourceColumns[0];

                // sourceColumns in Combobox aufnehmen
                this.cmbPresentationColumn.Items.Clear();
                foreach (SourceColumnWrapper sc in _dataHandler.SourceColumns)
                {
                    this.cmbPresentationColumn.Items.Add(sc);
                }

                // source zahlenfelder in chlbCharts aufnehmen
                this.chklbChartColumns.Items.Clear();
                foreach (SourceColumnWrapper sc in _dataHandler.SourceColumns)
                {
                    if (sc.ColumnType == LayerColumnType.FloatingPoint || sc.ColumnType == LayerColumnType.Integer)
                        this.chklbChartColumns.Items.Add(sc);
                }

                // chart option disablen wenn weniger als 2 zahlen vorhanden
                if (this.chklbChartColumns.Items.Count < 2)
                    this.rbChartPresentation.Enabled = false;
            }
            else      //sind keine Daten vorhanden, ist Spaltendatenpräsentation nicht möglich
            {
                _sourcePresentationColumn = null;
                this.rbDataPresentation.Enabled = false;
            }

            // Letzte Einstellungen aufrufen und ins Dialogfenster laden 
            this.InitPresentation(
                DialogSettingsCommon.LayerPresentationType,
                DialogSettingsCommon.PresentationColumnValueType,
                DialogSettingsCommon.PresentationColumnName,
                DialogSettingsCommon.PresentationChartColumnNames);
        }

        /// <summary>
        /// Initializes the presentation settings for this dialog
        /// using the given data.
        /// </summary>
        /// <param name="presentationType">Type of the presentation.</param>
        /// <param name="presentationColumnValueType">Type of the presentation column value.</param>
        /// <param name="presentationColumnName">Name of the presentation column.</param>
        /// <param name="chartColumnNames">The chart column names.</param>
        public void InitPresentation(PresentationType presentationType, 
                                 ColumnValueType presentationColumnValueType, 
                                 string presentationColumnName, 
                                 string[] chartColumnNames)
        {
            this._presentationType = presentationType;
           
            bool foundColumn;

            if (_presentationType == PresentationType.Data)
            {
                foundColumn = false;

                foreach (SourceColumnWrapper sourceColumn in this._dataHandler.SourceColumns)
                {
                    if (sourceColumn.SourceColumnName == presentationColumnName)
                    {
                        _sourcePresentationColumn = sourceColumn;

                        // A Category column can only be shown as categories, so the stored value
                        // type is overridden here; numeric columns keep whatever type was saved
                        // last time.
                        if (sourceColumn.ColumnType == LayerColumnType.Category)
                        {
                            _presentationColumnValueType = ColumnValueType.Categories;
                        }
                        else
                        {
                            _presentationColumnValueType = presentationColumnValueType;
                        }
                        
                        foundColumn = true;
                        break;
                    }
                }

                //Not found? Reset to default settings!
                if (!foundColumn)
                {
                    _presentationType = PresentationType.Individual;
                }
            }
            else if (_presentationType == PresentationType.Charts)
            {
                Collection<SourceColumnWrapper> cols = new Collection<SourceColumnWrapper>();
                foreach (SourceColumnWrapper sourceColumn in _dataHandler.SourceColumns)
                {
                    // Chart columns are matched by name against all source columns, not only
                    // numeric ones; a stored name that now belongs to a text column would still be
                    // picked up here.
                    if (QuickStartTools.TermFound(sourceColumn.SourceColumnName, chartColumnNames))
                    {
                        cols.Add(sourceColumn);
                    }
                }

                // The array is sized to the matches, so if none of the stored names exist any more
                // the result is an empty array rather than null.
                this._sourceChartColumns = new SourceColumnWrapper[cols.Count];
                if (cols.Count > 0)
                {
                    cols.CopyTo(_sourceChartColumns, 0);
                }

                // If none of the stored chart column names matches a source column, or there is
                // no presentation column, the saved Charts choice is dropped and the dialog falls
                // back to Individual, so a later description never dereferences a missing column.
                if (cols.Count == 0 || _sourcePresentationColumn == null)
                {
                    _presentationType = PresentationType.Individual;
                }
            }

            // Writes the possibly corrected choice back to the common settings, so a fallback to
            // Individual or a reduced chart column list is what the next dialog instance starts
            // from.
            DialogSettingsCommon.LayerPresentationType = _presentationType;

            // With no source columns the presentation column is null; an empty name and
            // ColumnValueType.None are stored instead of dereferencing it.
            DialogSettingsCommon.PresentationColumnName = _sourcePresentationColumn == null ? "" : _sourcePresentationColumn.SourceColumnName;
            DialogSettingsCommon.PresentationColumnValueType = _sourcePresentationColumn == null ? ColumnValueType.None : _presentationColumnValueType;
            // Chart names are only rewritten when a chart column array exists; for Individual or
            // Data on a first run the previously stored chart names are left unchanged.
            if (_sourceChartColumns != null)
            {
                DialogSettingsCommon.PresentationChartColumnNames = new String[_sourceChartColumns.Length];
                for (int i = 0; i < _sourceChartColumns.Length; i++)
                {
                    DialogSettingsCommon.PresentationChartColumnNames[i] = _sourceChartColumns[i].SourceColumnName;
                }
            }

            createSettingsDescriptionString();
        }

        /// <summary>
        /// Re-reads the column headers for display in this dialog.
        /// </summary>
        public void RefreshColumnHeaders()
        {
            // The index is kept instead of the item because the list is rebuilt with the current
            // wrappers; restoring assumes the column order is unchanged.
            int indexPresentationColumn = cmbPresentationColumn.SelectedIndex;

            // Currently selected source column in Combobox aufnehmen
            this.cmbPresentationColumn.Items.Clear();
            foreach (SourceColumnWrapper sc in _dataHandler.SourceColumns)
            {
                this.cmbPresentationColumn.Items.Add(sc);
            }

            // Restore last selected item
            cmbPresentationColumn.SelectedIndex = indexPresentationColumn;

            // Source numeric fields in chlbCharts aufnehmen
            this.chklbChartColumns.Items.Clear();
            foreach (SourceColumnWrapper sc in _dataHandler.SourceColumns)
            {
                if (sc.ColumnType == LayerColumnType.FloatingPoint || sc.ColumnType == LayerColumnType.Integer)
                    this.chklbChartColumns.Items.Add(sc);
            }
            
            //Aktualisieren des Dialoginhaltes falls erforderlich
            SettingsToControls();
            // SettingsToControls restores checks and the value type from the stored fields, since
            // clearing the lists dropped them.
            createSettingsDescriptionString();
        }

        #endregion public functions

        #region public overrides

        public override DialogResult ShowAtLastLocation(IWin32Window owner, System.Drawing.Point defaultLocation)
        {
            // Pushes the stored settings into the controls on every show, so a cancelled earlier
            // edit does not stay visible.
            this.SettingsToControls();

            return base.ShowAtLastLocation(owner, defaultLocation);
        }
        #endregion public overrides

        #region eventhandler

        /// <summary>
        /// Handles the btnCancel.Click event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void Handle_btnCancel_Click(object sender, EventArgs e)
        {
            // Cancel does not touch the fields or common settings, so the previous choice stays in
            // force.
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Handles the btnAccept.Click event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void Handle_btnAccept_Click(object sender, EventArgs e)
        {
            //Prüfen der rechtmäßigkeit der eingegangenen Werte!
            if (!ValidateInput())
                return;

            //Speichern angeklickter Settings in den letzten Settings aus den Dialogsettings
            updateCommonSettings();

            // Must run after updateCommonSettings and before createSettingsDescriptionString: the
            // description reads the fields filled here, while the common settings are read
            // straight from the controls.
            ControlsToSettings();

            // Beschreibung der Auswahl produzieren
            createSettingsDescriptionString();

            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Handles the cmbPresentationColumn.SelectedValueChanged event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void Handle_cmbPresentationColumn_SelectedValueChanged(object sender, EventArgs e)
        {
            if (cmbPresentationColumn.SelectedItem == null)
            {
                cmbPresentationColumnValueType.Enabled = false;
            }
            else
            {
                cmbPresentationColumnValueType.Enabled = true;
                // The entries are rebuilt on every column change, so the value type always resets
                // to the first allowed entry and overwrites the stored value type.
                cmbPresentationColumnValueType.Items.Clear();

                SourceColumnWrapper scw = (SourceColumnWrapper)cmbPresentationColumn.SelectedItem;

                // Category columns offer only Categories; numeric columns offer Values first and
                // Categories as well.
                if (scw.ColumnType == LayerColumnType.Category)
                {
                    // Kategorien

                    cmbPresentationColumnValueType.Items.Add(new ColumnValueTypeComboEntry(ColumnValueType.Categories));

                    cmbPresentationColumnValueType.SelectedIndex = 0;
                    _presentationColumnValueType = ColumnValueType.Categories;
                }
                else
                {
                    // Zahlen

                    cmbPresentationColumnValueType.Items.Add(new ColumnValueTypeComboEntry(ColumnValueType.Values));
                    cmbPresentationColumnValueType.Items.Add(new ColumnValueTypeComboEntry(ColumnValueType.Categories));

                    cmbPresentationColumnValueType.SelectedIndex = 0;
                    _presentationColumnValueType = ColumnValueType.Values;
                }
            }
        }

        /// <summary>
        /// Handles the rbIndividualPresentation.CheckedChanged event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void Handle_rbIndividualPresentation_CheckedChanged(object sender, EventArgs e)
        {
            if (this.rbIndividualPresentation.Checked)
            {
                // Individual needs no parameters, so the group box is disabled but the last shown
                // panel stays visible.
                this.grpBoxParameters.Enabled = false;
            }
        }
        
        /// <summary>
        /// Handles the rbDataPresentation.CheckedChanged event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void Handle_rbDataPresentation_CheckedChanged(object sender, EventArgs e)
        {
            if (this.rbDataPresentation.Checked)
            {
                this.grpBoxParameters.Enabled = true;
                this.pnlChartParams.Visible = false;
                this.pnlDataParams.Visible = true;
            }
        }

        /// <summary>
        /// Handles the rbChartPresentation.CheckedChanged event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void Handle_rbChartPresentation_CheckedChanged(object sender, EventArgs e)
        {
            if (this.rbChartPresentation.Checked)
            {
                this.grpBoxParameters.Enabled = true;
                this.pnlDataParams.Visible = false;
                this.pnlChartParams.Visible = true;
            }
        }

        #endregion eventhandler

        #region helper functions

        SourceColumnWrapper getSourcePresentationColumn()
        {
            return (SourceColumnWrapper)this.cmbPresentationColumn.SelectedItem;
        }

        ColumnValueType getPresentationColumnValueType()
        {
            // None is returned when no value type is selected, for example when no column is
            // chosen.
            ColumnValueType columnValueType = ColumnValueType.None;

            if (cmbPresentationColumnValueType.SelectedItem != null)
            {
                columnValueType = ((ColumnValueTypeComboEntry)cmbPresentationColumnValueType.SelectedItem).ValueType;
            }

            return columnValueType;
        }

        SourceColumnWrapper[] getSourceChartColumns()
        {
            // Order follows the checked order in the list, not the order of the stored names.
            SourceColumnWrapper[] sourceChartColumns = new SourceColumnWrapper[chklbChartColumns.CheckedItems.Count];

            for (int i = 0; i < chklbChartColumns.CheckedItems.Count; i++)
            {
                sourceChartColumns[i] = (SourceColumnWrapper)chklbChartColumns.CheckedItems[i];
            }

            return sourceChartColumns;
        }

        string[] getSourceChartColumnNames()
        {
            string[] chartColumnNames = new String[chklbChartColumns.CheckedItems.Count];

            for (int i = 0; i < chklbChartColumns.CheckedItems.Count; i++)
            {
                chartColumnNames[i] = ((SourceColumnWrapper)chklbChartColumns.CheckedItems[i]).SourceColumnName;
            }

            return chartColumnNames;
        }


        /// <summary>
        /// Validates the input before the values are taken over.
        /// </summary>
        bool ValidateInput()
        {
            // Data needs a presentation column; focus is moved to the combo so the user can pick
            // one.
            if (rbDataPresentation.Checked && cmbPresentationColumn.SelectedItem == null)
            {
                MessageBox.Show(QuickStartTools.GetLocalString("frmLayerPresentation_Msg_ApplyColumn"));
                cmbPresentationColumn.Focus();
                return false;
            }

            // Charts need at least two checked columns; a single checked column is rejected here.
            if (rbChartPresentation.Checked && chklbChartColumns.CheckedItems.Count < 2)
            {
                MessageBox.Show(QuickStartTools.GetLocalString("frmLayerPresentation_Msg_ApplyAtLeast2Columns"));
                chklbChartColumns.Focus();
                return false;
            }

            return true;
        }
        #endregion helper functions

    }
}
