/*
 * Imports a data source into an existing point layer, either adding new located objects or
 * updating existing ones that are matched by a chosen source column and target column. The
 * DataSourceSelector and the form share one DataHandler. When a source is chosen, the form picks a
 * target layer, fills the match-column combos and takes position and ID defaults from two helper
 * dialogs, whose settings it also exposes through IImportSettings. OK runs go(), which configures
 * the handler from the controls, can back up the target layer in update mode, and runs Execute
 * while a PanelManager swaps the parameters view for progress, result and error-fixing panels. The
 * import is committed only when the form closes, and FormClosed releases the handler and the point
 * layers that were loaded for the dialog's lifetime.
 */
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Controls;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.QuickStart
{
    /// <summary>
    /// Implements IImportSettings mostly by forwarding to the position and ID dialogs. The helper
    /// dialogs and the error-fixing control therefore read the current choices from this form
    /// rather than from copies.
    /// </summary>
    internal class frmTaskUpdateLocations : DefaultModalFormBase, IImportSettings
    {
        /// <summary>
        /// Point layers opened by loadPointLayers, each paired with the load state it had
        /// beforehand. finishImport consults this list to decide whether to save the target layer,
        /// and closeLoadedPointLayers empties it.
        /// </summary>
        private Collection<ProjectLayerInfo> _loadedPointLayers = new Collection<ProjectLayerInfo>();
        /// <summary>
        /// Path handed to the data source selector in the Load handler. It stays empty unless a
        /// caller sets StartPath first.
        /// </summary>
        private string _StartPath = "";
        /// <summary>
        /// Shared with the data source selector, which is initialised with this instance.
        /// DisposeAll sets it to null, so nothing may use it after the form has closed.
        /// </summary>
        private DataHandler _dataHandler;
        /// <summary>
        /// Created once in the constructor, so the position settings persist across repeated
        /// openings of that dialog. They feed go(), the IImportSettings properties and both
        /// position labels.
        /// </summary>
        private frmPositionParameters _frmPositionParameters;
        /// <summary>
        /// Holds the ID settings. go() reads IdCreationType and SourceMatchColumn from it in add
        /// mode.
        /// </summary>
        private frmIdMatching _frmIdMatching;
        /// <summary>
        /// Switches pnlParameters with the progress, result and error-fixing panels. Which panel is
        /// visible decides what OK and Cancel do.
        /// </summary>
        private PanelManager _panelManager;
        /// <summary>
        /// Set at the end of DisposeAll, so a repeated call returns at once.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Set only after Execute returned "ImportFinished". It tells finishImport that a commit is
        /// still pending when the form closes.
        /// </summary>
        private bool _importFinish;
        /// <summary>
        /// Set by go() when the handler has no source columns, and cleared at the start of any run
        /// that has them. The closing handler reads it together with DialogResult.
        /// </summary>
        private bool _cancelClose;

        private IContainer components;
        private Panel panel1;
        private Label lblDescription;
        private Panel pnlParameters;
        private GroupBox groupBox1;
        /// <summary>
        /// Items are RecordedImportData wrappers, one per point layer. The selection therefore
        /// carries both the layer and its recorded import settings.
        /// </summary>
        private ComboBox cmbTargetLayer;
        private Label lblDestLayer;
        private GroupBox grbSeparator;
        private Button btnClose;
        private Button btnCancel;
        private Button btnOK;
        private RadioButton rbUpdateLocations;
        private RadioButton rbAddLocations;
        private DataSourceSelector dataSourceSelector1;
        private Panel pnlParameters_UpdateLocations;
        private GroupBox grpBoxUpdateParameters;
        /// <summary>
        /// Items are SourceColumnWrapper objects taken from the handler's SourceColumns. The
        /// selected one supplies the compare column in update mode.
        /// </summary>
        private ComboBox cmbMatchColumnSource;
        private Label label1;
        /// <summary>
        /// Items are plain column names added in the layer's column order, so SelectedIndex doubles
        /// as the column index.
        /// </summary>
        private ComboBox cmbMatchColumnTarget;
        private Label lblMatchColumns;
        private CheckBox chkRepositionLocatins;
        private CheckBox chkCreateBackupLayer;
        private CheckBox chkDeleteUnmatchedObjects;
        private CheckBox chkOverwriteData;
        private GroupBox grpBoxPositionParameters_Update;
        private Label lblPositionParameters_Update;
        private Panel pnlParameters_AddLocations;
        private GroupBox grpBoxPositionParameters_Add;
        private Label lblPositionParameters_Add;
        private GroupBox grpBoxDestLayerID;
        private Label lblDestLayerId;
        private Panel panel2;
        private Button btnChangePositionParameters_Update;
        private Button btnChangePositionParameters_Add;
        private Button btnChangeDestLayerID;

        /// <summary>
        /// Read only in the Load handler, so a value set after the form has loaded never reaches
        /// the selector.
        /// </summary>
        public string StartPath
        {
            get
            {
                return this._StartPath;
            }
            set
            {
                this._StartPath = value;
            }
        }

        /// <summary>
        /// Exposed for IImportSettings users. It returns null once DisposeAll has run.
        /// </summary>
        public DataHandler DataHandler
        {
            get
            {
                return this._dataHandler;
            }
        }

        /// <summary>
        /// Calls the position dialog on every read instead of caching a layer.
        /// </summary>
        public Layer PlzMatchLayer
        {
            get
            {
                return this._frmPositionParameters.GetPlzMatchLayerFromCountryInfos();
            }
        }

        /// <summary>
        /// This member and the following ones up to SourceColumnPlz forward to the position dialog.
        /// They always report its current settings, including changes the user made there after the
        /// source was chosen.
        /// </summary>
        public PositioningMode PositioningMode
        {
            get
            {
                return this._frmPositionParameters.PositioningMode;
            }
        }

        public CountryInfo SelectedCountry
        {
            get
            {
                return this._frmPositionParameters.SelectedCountry;
            }
        }

        /// <summary>
        /// Comes from the ID dialog, not from the position dialog.
        /// </summary>
        public IdCreationType IdCreationType
        {
            get
            {
                return this._frmIdMatching.IdCreationType;
            }
        }

        public SourceColumnWrapper SourceColumnAddressPlz
        {
            get
            {
                return this._frmPositionParameters.SourceColumnAddressPlz;
            }
        }

        public SourceColumnWrapper SourceColumnAddressLocation
        {
            get
            {
                return this._frmPositionParameters.SourceColumnAddressLocation;
            }
        }

        public SourceColumnWrapper SourceColumnAddressStreet
        {
            get
            {
                return this._frmPositionParameters.SourceColumnAddressStreet;
            }
        }

        public SourceColumnWrapper SourceColumnCoordinateLong
        {
            get
            {
                return this._frmPositionParameters.SourceColumnCoordinateLong;
            }
        }

        public SourceColumnWrapper SourceColumnCoordinateLat
        {
            get
            {
                return this._frmPositionParameters.SourceColumnCoordinateLat;
            }
        }

        public SourceColumnWrapper SourceColumnPlz
        {
            get
            {
                return this._frmPositionParameters.SourceColumnPlz;
            }
        }

        /// <summary>
        /// Rows shown in the data source selector's preview, passed through unchanged.
        /// </summary>
        public string[][] PreviewData
        {
            get
            {
                return this.dataSourceSelector1.PreviewData;
            }
        }

        /// <summary>
        /// The order matters. Controls exist only after InitializeComponent. The CheckedChanged
        /// handlers are attached before the radio button is set, so that assignment already toggles
        /// the panels. The quality settings are on the handler before the selector is given it, and
        /// the layers are loaded before the target combo is filled.
        /// </summary>
        public frmTaskUpdateLocations()
        {
            this.InitializeComponent();
            this.initDialog();
            this.FormClosing += new FormClosingEventHandler(this.Handle_frmTaskUpdateLocations_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.Handle_frmTaskUpdateLocations_FormClosed);
            this.Load += new EventHandler(this.frmTaskUpdateLocations_Load);
            this.cmbTargetLayer.SelectedIndexChanged += new EventHandler(this.Handle_cmbTargetLayer_SelectedIndexChanged);
            this.rbAddLocations.CheckedChanged += new EventHandler(this.Handle_rbAddLocations_CheckedChanged);
            this.rbUpdateLocations.CheckedChanged += new EventHandler(this.Handle_rbUpdateLocations_CheckedChanged);
            this.btnChangePositionParameters_Add.Click += new EventHandler(this.Handle_btnChangePositionParameters_Add_Click);
            this.btnChangePositionParameters_Update.Click += new EventHandler(this.Handle_btnChangePositionParameters_Update_Click);
            this.btnChangeDestLayerID.Click += new EventHandler(this.Handle_btnChangeDestLayerID_Click);
            this.btnOK.Click += new EventHandler(this.Handle_btnOK_Click);
            this.btnCancel.Click += new EventHandler(this.Handle_btnCancel_Click);
            this.btnClose.Click += new EventHandler(this.Handle_btnClose_Click);
            // PanelManager takes pnlParameters as the Parameters panel and adds the three import
            // panels. The result control's error-details event is the only route to the fixing
            // panel shown here.
            this._panelManager = new PanelManager((Form)this, this.pnlParameters);
            this._panelManager.CreatePanel(PanelManager.PanelType.Import_Progress);
            this._panelManager.CreatePanel(PanelManager.PanelType.Import_Result);
            this._panelManager.CreatePanel(PanelManager.PanelType.Import_ErrorFixing);
            this._panelManager.ResultDisplayControl.ShowErrorDetailsClicked += new EventHandler(this.Handle_ResultDisplayControl_ShowErrorDetailsClicked);
            this._panelManager.SetPanelVisible(PanelManager.PanelType.Parameters);
            // The add and update panels share one position, and the radio buttons switch which one
            // is visible.
            this.pnlParameters_AddLocations.Location = this.pnlParameters_UpdateLocations.Location;
            // The CheckedChanged handler is already attached, so this shows the update panel and
            // hides the add panel. The checkbox values set here are replaced by the saved dialog
            // settings when initUpdateOptions runs further down.
            this.rbUpdateLocations.Checked = true;
            this.chkOverwriteData.Checked = true;
            this.chkDeleteUnmatchedObjects.Checked = true;
            this.chkCreateBackupLayer.Checked = true;
            this.chkRepositionLocatins.Checked = false;
            // setDataSourceDefined(false) at the end disables OK again until a source is chosen.
            // Close stays hidden until an import has finished.
            this.btnOK.Enabled = true;
            this.btnClose.Visible = false;
            // The handler gets the quality settings before the selector is initialised with it;
            // the selector and the target combo both expect it.
            this._dataHandler = new DataHandler(QuickStartManager.RegioApplication.Project, (Control)this);
            this._dataHandler.CityQuality = TaskSettings.GeocodeCityQuality;
            this._dataHandler.StreetQuality = TaskSettings.GeocodeStreetQuality;
            this._frmPositionParameters = new frmPositionParameters();
            this._frmIdMatching = new frmIdMatching();
            // Initialised in Geocode mode with the shared handler. The source handlers below then
            // read DataSourceType, SourceColumns and DataSourceFileName from that same handler.
            this.dataSourceSelector1.Initialize(this._dataHandler, DataTransferMode.Geocode);
            this.dataSourceSelector1.DataSourceChanged += new EventHandler(this.Handle_dataSourceSelector1_DataSourceChanged);
            this.dataSourceSelector1.QueryInitialTable += new DataSourceSelector.QueryInitialTableHandler(this.Handle_dataSourceSelector1_QueryInitialTable);
            this.dataSourceSelector1.EncodingChanged += new EventHandler(this.Handle_dataSourceSelector1_EncodingChanged);
            // Both loadPointLayers and initTargetLayersCombo walk the project's point layers, so
            // every target choice is a layer this dialog holds loaded until it closes.
            this.loadPointLayers();
            this.initTargetLayersCombo();
            this.initUpdateOptions();
            this.setDataSourceDefined(false, "");
        }

        /// <summary>
        /// Sets the help page and the button texts. The texts come from the GUI string table, which
        /// replaces whatever the designer resources put on the buttons.
        /// </summary>
        private void initDialog()
        {
            this.ShowInTaskbar = false;
            this.HelpTopic = "TaskUpdateLocations.htm";
            this.btnOK.Text = QuickStartTools.GetGuiString("ButtonText_OK");
            this.btnCancel.Text = QuickStartTools.GetGuiString("ButtonText_Cancel");
            this.btnClose.Text = QuickStartTools.GetGuiString("ButtonText_Close");
        }

        /// <summary>
        /// Runs at Load, so a caller can set StartPath between construction and showing the form.
        /// </summary>
        private void frmTaskUpdateLocations_Load(object sender, EventArgs e)
        {
            this.dataSourceSelector1.InitFrom(this._StartPath);
        }

        /// <summary>
        /// Guarded by _disposed, so a second call does nothing. It aborts and closes the handler
        /// before closing the layers this dialog loaded.
        /// </summary>
        public void DisposeAll()
        {
            if (this._disposed)
                return;
            // Abort and CloseConnection run even when nothing was imported. The field is cleared
            // afterwards, so later reads of DataHandler give null.
            this._dataHandler.Abort();
            this._dataHandler.CloseConnection();
            this._dataHandler = null;
            // The panels are released before the layers are closed, and _disposed is set only
            // after every step returned.
            this._panelManager.DisposeAll();
            this.closeLoadedPointLayers();
            this._disposed = true;
        }

        /// <summary>
        /// Selects the given layer. When that layer has a recorded import, it also restores that
        /// import's source and update options; otherwise only the selection changes.
        /// </summary>
        public void InitWithLayer(Layer layer)
        {
            this.setInitialTargetLayer(layer);
            RecordedImportData recordedImportData = new RecordedImportData(layer);
            if (!recordedImportData.HasRecordedImport)
                return;
            this.dataSourceSelector1.InitFrom(recordedImportData);
            this.initUpdateOptions(recordedImportData);
        }

        /// <summary>
        /// OK acts only while the parameters are shown. On the progress, result or fixing panels it
        /// does nothing.
        /// </summary>
        private void Handle_btnOK_Click(object sender, EventArgs e)
        {
            if (!this._panelManager.IsPanelVisible(PanelManager.PanelType.Parameters))
                return;
            this.go();
        }

        /// <summary>
        /// During import, Cancel only raises the Cancelled flag and Execute decides when to stop.
        /// On the result or fixing panels the button does nothing.
        /// </summary>
        private void Handle_btnCancel_Click(object sender, EventArgs e)
        {
            if (this._panelManager.IsPanelVisible(PanelManager.PanelType.Import_Progress))
            {
                this._dataHandler.Cancelled = true;
            }
            else
            {
                if (!this._panelManager.IsPanelVisible(PanelManager.PanelType.Parameters))
                    return;
                // Setting DialogResult on a modal form closes it, which runs the closing handler
                // below.
                this.DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Close is shown only after a finished import. go() cleared _cancelClose before that run,
        /// so this OK result passes the closing handler and finishImport commits.
        /// </summary>
        private void Handle_btnClose_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Each radio handler reacts only when its button becomes checked, so one change of
        /// selection toggles the panels once, not twice.
        /// </summary>
        private void Handle_rbAddLocations_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.rbAddLocations.Checked)
                return;
            this.pnlParameters_AddLocations.Visible = true;
            this.pnlParameters_UpdateLocations.Visible = false;
        }

        private void Handle_rbUpdateLocations_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.rbUpdateLocations.Checked)
                return;
            this.pnlParameters_AddLocations.Visible = false;
            this.pnlParameters_UpdateLocations.Visible = true;
        }

        /// <summary>
        /// Rebuilds the target match-column list for the newly selected layer and preselects that
        /// layer's ID column.
        /// </summary>
        private void Handle_cmbTargetLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.initTargetMatchColumnCombo();
        }

        /// <summary>
        /// The position dialog opens just right of this form, vertically centred on the button that
        /// opened it.
        /// </summary>
        private void Handle_btnChangePositionParameters_Add_Click(object sender, EventArgs e)
        {
            int x = this.Location.X + this.Width + 5;
            Point point = this.grpBoxPositionParameters_Add.PointToScreen(this.btnChangePositionParameters_Add.Location);
            // Example: with the form at X 100 and 400 wide, the dialog's X is 505. With the
            // button's top at screen Y 300 and a dialog 200 high, its Y is 200, so the dialog's
            // middle lines up with the button's top edge.
            int y = point.Y - this._frmPositionParameters.Height / 2;
            if (this._frmPositionParameters.ShowAtLastLocation((IWin32Window)this, new Point(x, y)) != DialogResult.OK)
                return;
            // The label changes only when the dialog closes with OK; any other result leaves the
            // earlier description.
            this.lblPositionParameters_Add.Text = this._frmPositionParameters.SettingsDescription;
        }

        private void Handle_btnChangePositionParameters_Update_Click(object sender, EventArgs e)
        {
            int x = this.Location.X + this.Width + 5;
            Point point = this.grpBoxPositionParameters_Update.PointToScreen(this.btnChangePositionParameters_Update.Location);
            // Same placement as for the add button, measured from the update group box.
            int y = point.Y - this._frmPositionParameters.Height / 2;
            if (this._frmPositionParameters.ShowAtLastLocation((IWin32Window)this, new Point(x, y)) != DialogResult.OK)
                return;
            this.lblPositionParameters_Update.Text = this._frmPositionParameters.SettingsDescription;
        }

        /// <summary>
        /// Same placement rule as the position buttons, using the ID dialog's height. The ID label
        /// changes only when that dialog closes with OK.
        /// </summary>
        private void Handle_btnChangeDestLayerID_Click(object sender, EventArgs e)
        {
            int x = this.Location.X + this.Width + 5;
            Point point = this.grpBoxDestLayerID.PointToScreen(this.btnChangeDestLayerID.Location);
            int y = point.Y - this._frmIdMatching.Height / 2;
            if (this._frmIdMatching.ShowAtLastLocation((IWin32Window)this, new Point(x, y)) != DialogResult.OK)
                return;
            this.lblDestLayerId.Text = this._frmIdMatching.SettingsDescription;
        }

        /// <summary>
        /// The close is cancelled only when the last OK run found no source columns. Otherwise the
        /// pending import is committed and the options are saved; an exception there is reported
        /// and does not block the close.
        /// </summary>
        private void Handle_frmTaskUpdateLocations_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this._cancelClose && this.DialogResult == DialogResult.OK)
            {
                e.Cancel = true;
            }
            else
            {
                try
                {
                    // finishImport runs first, so a failed commit also skips saving the checkbox
                    // options. This branch runs for every close that is not refused, including
                    // Cancel, so the options are saved then too.
                    this.finishImport();
                    this.saveUpdateOptions();
                }
                catch (Exception ex)
                {
                    GuiComponentAccessor.HandleUnexpectedException(this, ex);
                }
            }
        }

        /// <summary>
        /// Cleanup runs in FormClosed instead of Dispose because the DataHandler connection and the
        /// loaded layers have to be released once the window is gone.
        /// </summary>
        private void Handle_frmTaskUpdateLocations_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                this.DisposeAll();
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Exceptions here are swallowed, so a failure while switching panels leaves the result
        /// view in place.
        /// </summary>
        private void Handle_ResultDisplayControl_ShowErrorDetailsClicked(object sender, EventArgs e)
        {
            try
            {
                this._panelManager.SetPanelVisible(PanelManager.PanelType.Import_ErrorFixing);
                // The description label changes only after the panel switch succeeded.
                this.setDescriptionLabelForErrorFixing();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Choosing a source makes sure a target layer is selected before the position and ID
        /// dialogs read defaults from it. InitDefaultForUpdate casts SelectedItem and expects the
        /// combo to be non-empty.
        /// </summary>
        private void Handle_dataSourceSelector1_DataSourceChanged(object sender, EventArgs e)
        {
            // An undefined source disables the parameter controls again. The match combos and
            // labels keep their earlier contents.
            if (this._dataHandler.DataSourceType == DataSourceType.Undefined)
            {
                this.setDataSourceDefined(false, "");
            }
            else
            {
                // The first layer is picked only when nothing is selected. A selection made
                // earlier, for example by InitWithLayer, is kept.
                if (this.cmbTargetLayer.SelectedItem == null && this.cmbTargetLayer.Items.Count > 0)
                    this.cmbTargetLayer.SelectedItem = this.cmbTargetLayer.Items[0];
                // This runs before the position dialog takes its defaults, so the search for an
                // ID-named source column uses the country that the position dialog held until
                // then.
                this.initSourceMatchColumnCombo();
                this._frmPositionParameters.InitDefaultForUpdate((IImportSettings)this, (RecordedImportData)this.cmbTargetLayer.SelectedItem);
                this._frmIdMatching.InitDefaultForUpdate((IImportSettings)this, (RecordedImportData)this.cmbTargetLayer.SelectedItem);
                // Both position labels get the same text, since add and update share one position
                // dialog.
                this.lblPositionParameters_Add.Text = this._frmPositionParameters.SettingsDescription;
                this.lblPositionParameters_Update.Text = this._frmPositionParameters.SettingsDescription;
                this.lblDestLayerId.Text = this._frmIdMatching.SettingsDescription;
                this.setDataSourceDefined(true, this._dataHandler.DataSourceFileName);
            }
        }

        /// <summary>
        /// The position dialog and the source combo both show column headers that depend on the
        /// encoding. Both are rebuilt, and the labels are refreshed from the dialog.
        /// </summary>
        private void Handle_dataSourceSelector1_EncodingChanged(object sender, EventArgs e)
        {
            this._frmPositionParameters.RefreshColumnHeaders();
            this.lblPositionParameters_Add.Text = this._frmPositionParameters.SettingsDescription;
            this.lblPositionParameters_Update.Text = this._frmPositionParameters.SettingsDescription;
            this.refreshColumnHeaders();
        }

        /// <summary>
        /// Returns the table of a recorded import from the same file, that is an Access table or a
        /// plain file, and restores that layer and its options. Otherwise it picks a target layer
        /// from the file name and returns null.
        /// </summary>
        private string Handle_dataSourceSelector1_QueryInitialTable()
        {
            // Items are checked in the combo's sorted order, and the first recorded import whose
            // source file name equals the handler's file name wins. String.Equals here is an
            // exact, case-sensitive comparison.
            foreach (RecordedImportData recordedImportData in this.cmbTargetLayer.Items)
            {
                if (recordedImportData.HasRecordedImport && (recordedImportData.DataSourceType == DataSourceType.File && recordedImportData.FileType == FileType.OleDb || recordedImportData.DataSourceType == DataSourceType.File) && recordedImportData.SourceFilename.Equals(this._dataHandler.DataSourceFileName))
                {
                    this.setInitialTargetLayer(recordedImportData.Layer);
                    this.initUpdateOptions(recordedImportData);
                    return recordedImportData.TableName;
                }
            }
            // Without a recorded match, setInitialTargetLayer(string) applies its order of
            // preference before null is returned.
            this.setInitialTargetLayer(this._dataHandler.DataSourceFileName);
            return null;
        }

        /// <summary>
        /// Builds the DataHandler configuration from the dialog and runs the import. If there are
        /// no source columns, _cancelClose is set, so a close with DialogResult OK is refused and
        /// the dialog stays open.
        /// </summary>
        private void go()
        {
            try
            {
                // A missing or empty column list leaves the panels as they are and sends nothing
                // to the handler.
                if (this._dataHandler.SourceColumns == null || this._dataHandler.SourceColumns.Length == 0)
                {
                    this._cancelClose = true;
                    return;
                }
                this._cancelClose = false;
                // The layer has to be set first. objectCount below is read from it before the
                // import, and the column lookups that follow search its columns.
                this._dataHandler.GeocodeLayer = this.getSelectedTargetLayer();
                RecordedImportData rUpdateTargetLayer = this.getSelectedTargetLayersRecordedData();
                // The getters below are called only for their side effects: they throw early if no
                // match column is selected.
                int objectCount = this._dataHandler.GeocodeLayer.ObjectCount;
                this.getTargetLayerMatchColumn();
                this.getSourceLayerMatchColumn();
                Collection<ImportColumnMatching> importColumnMatchingCollection = new Collection<ImportColumnMatching>();
                // Each source column is matched to a target column by name through
                // FindColumnInLayer. The column's ColumnConfig then gets the target key and name
                // and is collected.
                for (int sourceColumnIndex = 0; sourceColumnIndex < this._dataHandler.SourceColumns.Length; ++sourceColumnIndex)
                {
                    Column column = QuickStartTools.FindColumnInLayer(this._dataHandler.GeocodeLayer, this._dataHandler.SourceColumns[sourceColumnIndex].SourceColumnName);
                    ImportColumnMatching columnConfig = this._dataHandler.SourceColumns[sourceColumnIndex].ColumnConfig;
                    // A source column with no same-named column in the target layer gets the key
                    // "-2147483648" (int.MinValue as text) and keeps its source name as the target
                    // name.
                    columnConfig.TargetColumnKey = column == null ? "-2147483648" : column.Key;
                    columnConfig.TargetColumnName = column == null ? this._dataHandler.SourceColumns[sourceColumnIndex].SourceColumnName : column.Name;
                    importColumnMatchingCollection.Add(columnConfig);
                }
                // The collection has one entry per source column. The guard only keeps CopyTo from
                // running on an empty collection.
                ImportColumnMatching[] array = new ImportColumnMatching[importColumnMatchingCollection.Count];
                if (importColumnMatchingCollection.Count > 0)
                    importColumnMatchingCollection.CopyTo(array, 0);
                // When adding with IDs taken from a source column, that column is redirected into
                // the layer's ID column, so its values become the object IDs instead of landing in
                // a same-named column.
                if (!this.rbUpdateLocations.Checked && this._frmIdMatching.IdCreationType == IdCreationType.SourceColumn)
                {
                    for (int index = 0; index < array.Length; ++index)
                    {
                        // The ID source column is found by SourceColumnIndex, and only the first
                        // entry with that index is redirected.
                        if (array[index].SourceColumnIndex == this._frmIdMatching.SourceMatchColumn.ColumnConfig.SourceColumnIndex)
                        {
                            // Key, name and type all come from the layer's ID column, so values
                            // are stored with that column's type.
                            array[index].TargetColumnKey = this._dataHandler.GeocodeLayer.IdColumn.Key;
                            array[index].TargetColumnName = this._dataHandler.GeocodeLayer.IdColumn.Name;
                            array[index].TargetColumnType = this._dataHandler.GeocodeLayer.IdColumn.Type;
                            string sourceColumnName = this._frmIdMatching.SourceMatchColumn.SourceColumnName;
                            break;
                        }
                    }
                }
                // From here on the handler's Matching array is the list that the update branch
                // below edits.
                this._dataHandler.Matching = array;
                // The positioning mode decides which source columns drive the geocoding: postcode
                // against a match layer's ID column, longitude and latitude, or address through
                // the geocoder of the chosen country.
                if (this._frmPositionParameters.PositioningMode == PositioningMode.PlzMatching)
                {
                    this._dataHandler.GeocodeType = GeocodeType.Match;
                    this._dataHandler.MatchLayer = this._frmPositionParameters.GetPlzMatchLayerFromCountryInfos();
                    Column idColumn = this._dataHandler.MatchLayer.IdColumn;
                    // The match layer's ID column forms the layer side of the postcode match and
                    // is mapped to itself with NoOperation.
                    this._dataHandler.LayerMatchColumn = new ImportColumnMatching(idColumn.Name, idColumn.Key, idColumn.Name, idColumn.Type, ColumnImportAction.NoOperation, -1, false, (IFormatProvider)null);
                    this._dataHandler.SourceStartMatchColumn = this._frmPositionParameters.SourceColumnPlz;
                    this._dataHandler.UseAdditionalMatchings = this._dataHandler.MatchLayer.SupportsAdditionalMatchings;
                }
                else if (this._frmPositionParameters.PositioningMode == PositioningMode.Coordinates)
                {
                    // Longitude feeds the X column and latitude the Y column.
                    this._dataHandler.GeocodeType = GeocodeType.Coordinates;
                    this._dataHandler.SourceStartXColumn = this._frmPositionParameters.SourceColumnCoordinateLong;
                    this._dataHandler.SourceStartYColumn = this._frmPositionParameters.SourceColumnCoordinateLat;
                }
                else if (this._frmPositionParameters.PositioningMode == PositioningMode.Address)
                {
                    this._dataHandler.GeocodeType = GeocodeType.Addresses;
                    this._dataHandler.SourceStartZip = this._frmPositionParameters.SourceColumnAddressPlz;
                    this._dataHandler.SourceStartCity = this._frmPositionParameters.SourceColumnAddressLocation;
                    this._dataHandler.SourceStartStreet = this._frmPositionParameters.SourceColumnAddressStreet;
                    // Only the selected country's geocoder is passed, as a one-element array.
                    this._dataHandler.Geocoders = new IAddressLocator[] { this._frmPositionParameters.SelectedCountry.GeoCoder };
                }
                // These are defaults. A layer with a recorded earlier import replaces them with
                // the stored match type, comparison and timestamp settings.
                this._dataHandler.MatchType = LayerImportMatching.Exact;
                // These values apply in every mode. Only CompareAsText reads the dialog, and it
                // comes from the position dialog's compare type.
                this._dataHandler.CompareAsText = this._frmPositionParameters.CompareType == ImportCompareType.Text;
                this._dataHandler.CutDigits = 0;
                this._dataHandler.ShowErrorListAfterImport = false;
                this._dataHandler.SaveOnlySourceDataToErrorFile = true;
                this._dataHandler.SkipUnmatched = false;
                this._dataHandler.SkipFormatError = false;
                this._dataHandler.SaveQualityInLayer = false;
                this._dataHandler.InsertGeocodedLayerIntoActiveMap = false;
                // The timestamp settings are assigned only from a recorded import. Without one,
                // the handler keeps whatever it held.
                if (rUpdateTargetLayer.HasRecordedImport)
                {
                    this._dataHandler.MatchType = rUpdateTargetLayer.MatchType;
                    this._dataHandler.CompareAsText = rUpdateTargetLayer.CompareAsText;
                    this._dataHandler.CutDigits = rUpdateTargetLayer.CutDigits;
                    this._dataHandler.CreateTimestampColumns = rUpdateTargetLayer.CreateTimestampColumns;
                    this._dataHandler.CreateTimestampColumnKey = rUpdateTargetLayer.CreateTimestampColumnKey;
                    this._dataHandler.CreateTimestampColumnName = rUpdateTargetLayer.CreateTimestampColumnName;
                    this._dataHandler.UpdateTimestampColumnKey = rUpdateTargetLayer.UpdateTimestampColumnKey;
                    this._dataHandler.UpdateTimestampColumnName = rUpdateTargetLayer.UpdateTimestampColumnName;
                }
                if (this.rbAddLocations.Checked)
                {
                    // Add mode sets only UpdateOnGeocode. The overwrite, delete and reposition
                    // flags are not touched and keep their earlier values in the handler.
                    this._dataHandler.UpdateOnGeocode = false;
                }
                else if (this.rbUpdateLocations.Checked)
                {
                    this._dataHandler.UpdateOnGeocode = true;
                    this._dataHandler.UpdateExistingData = this.chkOverwriteData.Checked;
                    this._dataHandler.RemoveUnupdatedObjects = this.chkDeleteUnmatchedObjects.Checked;
                    this._dataHandler.RepositionUpdatedObjects = this.chkRepositionLocatins.Checked;
                    ImportColumnMatching sourceLayerMatchColumn = this.getSourceLayerMatchColumn();
                    // In update mode the chosen source column is compared against the chosen
                    // target column; the loop below writes the same target key into Matching so
                    // the compare column and the imported column agree.
                    sourceLayerMatchColumn.TargetColumnKey = this.getTargetLayerMatchColumn().Key;
                    // The compare column gets the target column's key before it is handed to the
                    // handler.
                    this._dataHandler.ExtendedGcCompareColumn = sourceLayerMatchColumn;
                    // Only the first matching entry is changed, and since ImportColumnMatching
                    // items are written back by index, the copy taken here has to be stored again.
                    for (int index = 0; index < this._dataHandler.Matching.Length; ++index)
                    {
                        ImportColumnMatching itemToChange = this._dataHandler.Matching[index];
                        if (itemToChange.SourceColumnIndex == this._dataHandler.ExtendedGcCompareColumn.SourceColumnIndex)
                        {
                            itemToChange.TargetColumnKey = this._dataHandler.ExtendedGcCompareColumn.TargetColumnKey;
                            this._dataHandler.Matching[index] = itemToChange;
                            break;
                        }
                    }
                    // The backup is a copy of the target layer, exported as a template into memory
                    // and imported back into the same folder under the localised backup name. It
                    // is made before Execute so it holds the layer as it was before the update.
                    // Without a default export format (none licensed) no backup is made, as the
                    // layer copy to the clipboard copies nothing then.
                    if (this.chkCreateBackupLayer.Checked && QuickStartManager.RegioApplication.GetDefaultLayerExportFormat() != null)
                    {
                        // The form is disabled during the copy so that no second click can start
                        // another import. A failed backup is reported, and the import still goes
                        // on.
                        this.Enabled = false;
                        // The try covers the whole backup, so a failed export or import is
                        // reported and the form is enabled again below.
                        try
                        {
                            MemoryStream memoryStream = new MemoryStream();
                            QuickStartManager.RegioApplication.Project.ExportLayerAsTemplate(this._dataHandler.GeocodeLayer, memoryStream, QuickStartManager.RegioApplication.GetDefaultLayerExportFormat(), true, QuickStartTools.GetLocalString("DefaultBackupLayername", new object[1]
                            {
                                this._dataHandler.GeocodeLayer.Name
                            }));
                            // Writing the template leaves the stream position at its end. Without
                            // the rewind, ImportTemplate would start reading past the data.
                            memoryStream.Seek(0L, SeekOrigin.Begin);
                            QuickStartManager.RegioApplication.Project.ImportTemplate(memoryStream, this._dataHandler.GeocodeLayer.Folder, (Progress)null);
                            memoryStream.Close();
                            memoryStream.Dispose();
                        }
                        catch (Exception ex)
                        {
                            GuiComponentAccessor.HandleUnexpectedException(this, ex);
                        }
                        // Enabled is restored after both success and a reported failure, since the
                        // catch does not rethrow.
                        this.Enabled = true;
                    }
                }
                // The progress control is registered before the panel switch, so it is attached
                // before Execute starts. OK is disabled while the import runs.
                this._panelManager.ImportProgressControl.DescriptionText = QuickStartTools.GetLocalString("InfoText_Progress_Geocoding");
                this._dataHandler.AddExternalImportProgress((IImportProgress)this._panelManager.ImportProgressControl);
                this._panelManager.SetPanelVisible(PanelManager.PanelType.Import_Progress);
                this.btnOK.Enabled = false;
                // This value is handed to DataHandler before Execute. What it controls is defined
                // inside DataHandler.
                this._dataHandler.BeginEndTransactionsCounts = 2;
                string str = "";
                try
                {
                    // RemoveExternalImportProgress runs in finally, so the progress control is
                    // detached even when Execute throws; the outer catch then aborts the handler.
                    str = this._dataHandler.Execute();
                }
                finally
                {
                    this._dataHandler.RemoveExternalImportProgress();
                }
                // If the user cancels, the dialog goes back to the parameters panel and OK is
                // enabled again. Any other result except "ImportFinished" is shown as a general
                // error, and the dialog also goes back to the parameters panel.
                if (str != "ImportFinished")
                {
                    // Abort runs both for a user cancel and for any other error, before the
                    // parameters reappear.
                    this._dataHandler.Abort();
                    // A user interrupt shows no message.
                    if (str != "ErrorUserInterrupt")
                        MessageBox.Show(QuickStartTools.GetLocalString("Msg_Error"));
                    this._panelManager.SetPanelVisible(PanelManager.PanelType.Parameters);
                    this.btnOK.Enabled = true;
                }
                else
                {
                    // With automatic IDs in add mode, only the objects added by the import are
                    // numbered, continuing after the objects that were there before. For example, a
                    // layer with 3 objects that gains 2 gives them the IDs "4" and "5" as strings.
                    if (this.rbAddLocations.Checked && this._frmIdMatching.IdCreationType == IdCreationType.Auto)
                    {
                        // Objects that already existed, at indices below objectCount, keep their
                        // IDs untouched.
                        int idColumnIndex = this._dataHandler.GeocodeLayer.IdColumnIndex;
                        for (int objectIndex = objectCount; objectIndex < this._dataHandler.GeocodeLayer.ObjectCount; ++objectIndex)
                            this._dataHandler.GeocodeLayer.SetValue(objectIndex, idColumnIndex, (objectIndex + 1).ToString());
                    }
                    // The run's settings are stored on the layer at this point, before
                    // finishImport commits.
                    QuickStartTools.SaveLastImportAsLayerMetadata(this._dataHandler, this._dataHandler.GeocodeLayer);
                    // The error count joins unmatched rows and rows with format errors. Both
                    // figures go to the result panel, and its error details link opens the fixing
                    // panel.
                    int errorCount = this._dataHandler.NotFoundRowCount + this._dataHandler.FormatErrorCount;
                    // MatchedRowCount and the summed error count are the only figures the result
                    // panel receives.
                    int matchedCount = this._dataHandler.MatchedRowCount;
                    // The fixing control gets this form as its settings source before the result
                    // panel is shown.
                    this._panelManager.FixImportErrorsControl.Initialize(this);
                    this._panelManager.ResultDisplayControl.InitializeGeocode(this._frmPositionParameters.PositioningMode, matchedCount, errorCount);
                    this._panelManager.SetPanelVisible(PanelManager.PanelType.Import_Result);
                    this.btnOK.Visible = false;
                    this.btnCancel.Visible = false;
                    this.btnClose.Visible = true;
                    // Close takes Cancel's place, since OK and Cancel are hidden from now on.
                    this.btnClose.Location = this.btnCancel.Location;
                    // _importFinish tells the closing handler that a Commit is still pending; see
                    // finishImport.
                    this._importFinish = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including the match-column getters failing when nothing is
                // selected, aborts the handler and is reported. The dialog stays on whichever
                // panel was visible.
                this._dataHandler.Abort();
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Called from FormClosing. Only a completed import is committed, after the error-fixing
        /// control has applied its corrections. A layer that the project already had loaded is left
        /// for the project to save, and any other layer is saved here.
        /// </summary>
        private void finishImport()
        {
            // Without a finished import, a close commits nothing and saves no layer.
            if (!this._importFinish)
                return;
            // The fixing control applies its corrections before Commit, so they are part of the
            // committed data.
            this._panelManager.FixImportErrorsControl.FinishImport();
            this._dataHandler.Commit();
            // A layer not found in _loadedPointLayers counts as not loaded before and is saved.
            if (this.wasLayerLoadedBefore(this._dataHandler.GeocodeLayer))
                return;
            this._dataHandler.GeocodeLayer.Save();
        }

        /// <summary>
        /// Every point layer is loaded for the life of the dialog. ProjectLayerInfo is built before
        /// LoadResource, so WasLoaded records the state before this dialog loaded it.
        /// </summary>
        private void loadPointLayers()
        {
            // Uses the same point-layer filter as initTargetLayersCombo.
            foreach (Layer layer in (ProjectResourceCollection)QuickStartManager.RegioApplication.Project.Layers)
            {
                if (layer.Type == SymeLor.GeoMarketing.Api.LayerType.Point)
                {
                    ProjectLayerInfo projectLayerInfo = new ProjectLayerInfo(layer);
                    QuickStartManager.RegioApplication.Project.LoadResource((ProjectResource)layer);
                    this._loadedPointLayers.Add(projectLayerInfo);
                }
            }
        }

        /// <summary>
        /// Each layer is handed back through CloseResource; the ProjectLayerInfo built before
        /// loading holds whether it was loaded before.
        /// </summary>
        private void closeLoadedPointLayers()
        {
            foreach (ProjectLayerInfo loadedPointLayer in this._loadedPointLayers)
                QuickStartManager.RegioApplication.Project.CloseResource((ProjectResource)loadedPointLayer.Layer);
            // Emptying the list after closing means a second call closes nothing.
            while (this._loadedPointLayers.Count > 0)
                this._loadedPointLayers.RemoveAt(0);
        }

        /// <summary>
        /// Returns false for a layer that is not in the list, so finishImport saves such a layer.
        /// </summary>
        private bool wasLayerLoadedBefore(Layer layer)
        {
            foreach (ProjectLayerInfo loadedPointLayer in this._loadedPointLayers)
            {
                // Matching uses Layer.Equals, unlike setInitialTargetLayer, which compares keys.
                if (loadedPointLayer.Layer.Equals((object)layer))
                    return loadedPointLayer.WasLoaded;
            }
            return false;
        }

        /// <summary>
        /// The source match column is chosen first from the column that a recorded import mapped to
        /// the ID column. If there is none, the first column whose name matches the country's terms
        /// for the Id content type is used, and then the first column.
        /// </summary>
        private void initSourceMatchColumnCombo()
        {
            // idTermColumn keeps the first source column that TermFound accepts against the
            // country's Id terms. The search is skipped when no country is selected.
            SourceColumnWrapper idTermColumn = null;
            this.cmbMatchColumnSource.Items.Clear();
            foreach (SourceColumnWrapper sourceColumn in this._dataHandler.SourceColumns)
            {
                this.cmbMatchColumnSource.Items.Add(sourceColumn);
                if (this.SelectedCountry != null && idTermColumn == null && QuickStartTools.TermFound(sourceColumn.SourceColumnName, Countries.GetColumnTerms(ColumnContentType.Id, this.SelectedCountry.CountryCode)))
                    idTermColumn = sourceColumn;
            }
            SourceColumnWrapper recordedIdColumn = null;
            RecordedImportData recordedImportData = this.getSelectedTargetLayersRecordedData();
            // Only the first recorded mapping that targets the ID column is used. Its source name
            // is looked up among the current source columns, and the IndexOf check below keeps any
            // column that is not in the combo from being selected.
            if (recordedImportData != null && recordedImportData.HasRecordedImport)
            {
                foreach (UserTaskImportColumnMatching importColumnMatching in recordedImportData.UTImportColumnMatchings)
                {
                    if (importColumnMatching.TargetColumnIsIdColumn)
                    {
                        recordedIdColumn = QuickStartTools.FindSourceColumn(this._dataHandler, importColumnMatching.SourceColumnName);
                        break;
                    }
                }
            }
            if (recordedIdColumn != null && this.cmbMatchColumnSource.Items.IndexOf(recordedIdColumn) >= 0)
            {
                this.cmbMatchColumnSource.SelectedItem = recordedIdColumn;
            }
            else
            {
                if (idTermColumn != null && this.cmbMatchColumnSource.Items.IndexOf(idTermColumn) >= 0)
                {
                    this.cmbMatchColumnSource.SelectedItem = idTermColumn;
                    return;
                }
                // With no source columns the combo stays empty and has no selection.
                if (this.cmbMatchColumnSource.Items.Count <= 0)
                    return;
                this.cmbMatchColumnSource.SelectedIndex = 0;
            }
        }

        private void initTargetMatchColumnCombo()
        {
            this.cmbMatchColumnTarget.Items.Clear();
            Layer targetLayer = this.getSelectedTargetLayer();
            // Expects a selected target layer, since getSelectedTargetLayer casts SelectedItem.
            for (int index = 0; index < targetLayer.Columns.Count; ++index)
                this.cmbMatchColumnTarget.Items.Add(targetLayer.Columns[index].Name);
            // Preselects the layer's ID column, so a layer with no columns gives an invalid index.
            this.cmbMatchColumnTarget.SelectedIndex = targetLayer.IdColumnIndex;
        }

        /// <summary>
        /// Rebuilds the items after an encoding change altered the column headers and keeps the
        /// selected position. This relies on the column count staying the same.
        /// </summary>
        private void refreshColumnHeaders()
        {
            // Example: with the third column selected, index 2 is restored after the items are
            // rebuilt with the new headers.
            int selectedIndex = this.cmbMatchColumnSource.SelectedIndex;
            this.cmbMatchColumnSource.Items.Clear();
            foreach (SourceColumnWrapper sourceColumn in this._dataHandler.SourceColumns)
                this.cmbMatchColumnSource.Items.Add(sourceColumn);
            this.cmbMatchColumnSource.SelectedIndex = selectedIndex;
        }

        private void initTargetLayersCombo()
        {
            // Layers are sorted with LayerComparer before being wrapped. This fixes the order in
            // which QueryInitialTable and setInitialTargetLayer search. Nothing is selected here.
            Collection<Layer> collection = new Collection<Layer>();
            foreach (Layer layer in (ProjectResourceCollection)QuickStartManager.RegioApplication.Project.Layers)
            {
                if (layer.Type == SymeLor.GeoMarketing.Api.LayerType.Point)
                    collection.Add(layer);
            }
            Layer[] array = new Layer[collection.Count];
            collection.CopyTo(array, 0);
            Array.Sort<Layer>(array, (IComparer<Layer>)new LayerComparer());
            foreach (Layer layer in array)
                this.cmbTargetLayer.Items.Add(new RecordedImportData(layer));
        }

        private void setDataSourceDefined(bool defined, string fileName)
        {
            // The controls are switched as a group, and the three description labels are hidden
            // rather than disabled.
            this.lblDestLayer.Enabled = defined;
            this.cmbTargetLayer.Enabled = defined;
            this.rbAddLocations.Enabled = defined;
            this.rbUpdateLocations.Enabled = defined;
            this.pnlParameters_AddLocations.Enabled = defined;
            this.pnlParameters_UpdateLocations.Enabled = defined;
            this.btnOK.Enabled = defined;
            this.lblPositionParameters_Add.Visible = defined;
            this.lblDestLayerId.Visible = defined;
            this.lblPositionParameters_Update.Visible = defined;
            this.grpBoxPositionParameters_Add.Enabled = defined;
            this.grpBoxPositionParameters_Update.Enabled = defined;
            this.grpBoxDestLayerID.Enabled = defined;
        }

        /// <summary>
        /// Uses the options of a recorded import. The backup choice always comes from the saved
        /// dialog settings.
        /// </summary>
        private void initUpdateOptions(RecordedImportData rid)
        {
            // The overwrite, delete and reposition choices follow the recorded import, while the
            // backup box keeps the user's saved choice.
            this.chkOverwriteData.Checked = rid.UpdateExistingData;
            this.chkDeleteUnmatchedObjects.Checked = rid.RemoveUnupdatedObjects;
            this.chkRepositionLocatins.Checked = rid.RepositionUpdatedObjects;
            this.chkCreateBackupLayer.Checked = DialogSettingsUpdateLocations.CreateBackupLayer;
        }

        private void initUpdateOptions()
        {
            // Fills all four boxes from the saved dialog settings. The constructor calls it after
            // setting its own values, so the saved values win.
            this.chkOverwriteData.Checked = DialogSettingsUpdateLocations.OverwriteData;
            this.chkDeleteUnmatchedObjects.Checked = DialogSettingsUpdateLocations.DeleteUnmatchedObjects;
            this.chkRepositionLocatins.Checked = DialogSettingsUpdateLocations.RepositionLocations;
            this.chkCreateBackupLayer.Checked = DialogSettingsUpdateLocations.CreateBackupLayer;
        }

        private void saveUpdateOptions()
        {
            // Mirror of initUpdateOptions(). It is called on every close that the closing handler
            // does not refuse.
            DialogSettingsUpdateLocations.OverwriteData = this.chkOverwriteData.Checked;
            DialogSettingsUpdateLocations.DeleteUnmatchedObjects = this.chkDeleteUnmatchedObjects.Checked;
            DialogSettingsUpdateLocations.RepositionLocations = this.chkRepositionLocatins.Checked;
            DialogSettingsUpdateLocations.CreateBackupLayer = this.chkCreateBackupLayer.Checked;
        }

        private void setInitialTargetLayer(Layer layer)
        {
            foreach (RecordedImportData recordedImportData in this.cmbTargetLayer.Items)
            {
                // Matching is by Key. When no item matches, the current selection stays.
                if (recordedImportData.Layer.Key == layer.Key)
                {
                    this.cmbTargetLayer.SelectedItem = recordedImportData;
                    break;
                }
            }
        }

        /// <summary>
        /// Order of preference: a layer named after the import file, then the geocode import with
        /// the latest timestamp, then the last geocode import without a timestamp, then the first
        /// layer.
        /// </summary>
        private void setInitialTargetLayer(string importFileName)
        {
            // The layer name derived from the import file is compared exactly and
            // case-sensitively, and the first hit ends the search.
            string layerName = QuickStartManager.CreateDefaultTargetLayerName(importFileName);
            foreach (RecordedImportData recordedImportData in this.cmbTargetLayer.Items)
            {
                if (recordedImportData.Layer.Name.Equals(layerName))
                {
                    this.cmbTargetLayer.SelectedItem = recordedImportData;
                    return;
                }
            }
            RecordedImportData latestTimedImport = null;
            RecordedImportData untimedImport = null;
            DateTime dateTime = DateTime.MinValue;
            // Example: geocode imports with timestamps T1 < T2 and one without a timestamp give
            // the T2 layer. With only undated imports, the last one in combo order is used. Equal
            // timestamps keep the earlier item, since only a strictly later time replaces it.
            foreach (RecordedImportData candidate in this.cmbTargetLayer.Items)
            {
                // Recorded imports of any type other than Geocode are ignored.
                if (candidate.HasRecordedImport && candidate.ImportType == ImportType.Geocode)
                {
                    if (candidate.HasImportDateTime)
                    {
                        if (latestTimedImport == null)
                        {
                            latestTimedImport = candidate;
                            dateTime = candidate.ImportDateTime;
                        }
                        else if (dateTime.CompareTo(candidate.ImportDateTime) < 0)
                        {
                            latestTimedImport = candidate;
                            dateTime = candidate.ImportDateTime;
                        }
                    }
                    else
                        untimedImport = candidate;
                }
            }
            if (latestTimedImport != null)
                this.cmbTargetLayer.SelectedItem = latestTimedImport;
            else if (untimedImport != null)
            {
                this.cmbTargetLayer.SelectedItem = untimedImport;
            }
            else
            {
                // An empty combo leaves nothing selected.
                if (this.cmbTargetLayer.Items.Count <= 0)
                    return;
                this.cmbTargetLayer.SelectedIndex = 0;
            }
        }

        private void setDescriptionLabelForErrorFixing()
        {
            // Any positioning mode other than the three handled here leaves the description label
            // unchanged.
            if (this._frmPositionParameters.PositioningMode == PositioningMode.Address)
            {
                this.lblDescription.Text = QuickStartTools.GetLocalString("InfoText_GeocodeErrorFixing_Address");
            }
            else
            {
                if (this._frmPositionParameters.PositioningMode == PositioningMode.PlzMatching)
                {
                    this.lblDescription.Text = QuickStartTools.GetLocalString("InfoText_GeocodeErrorFixing_Plz");
                    return;
                }
                if (this._frmPositionParameters.PositioningMode != PositioningMode.Coordinates)
                    return;
                this.lblDescription.Text = QuickStartTools.GetLocalString("InfoText_GeocodeErrorFixing_Coordinates");
            }
        }

        private Layer getSelectedTargetLayer()
        {
            // Expects a selection. With none, the cast gives null and reading Layer throws.
            return ((RecordedImportData)this.cmbTargetLayer.SelectedItem).Layer;
        }

        private RecordedImportData getSelectedTargetLayersRecordedData()
        {
            return (RecordedImportData)this.cmbTargetLayer.SelectedItem;
        }

        /// <summary>
        /// Index into the layer's columns, which works because the combo was filled in column
        /// order.
        /// </summary>
        private Column getTargetLayerMatchColumn()
        {
            return this.getSelectedTargetLayer().Columns[this.cmbMatchColumnTarget.SelectedIndex];
        }

        private ImportColumnMatching getSourceLayerMatchColumn()
        {
            // With no selected source column the cast gives null and reading ColumnConfig throws,
            // which go() reports through its catch.
            return ((SourceColumnWrapper)this.cmbMatchColumnSource.SelectedItem).ColumnConfig;
        }

        /// <summary>
        /// Disposes only the designer container. The handler and the loaded layers are released in
        /// DisposeAll from FormClosed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout and texts come from the form's resource file through ApplyResources, and layout
        /// is suspended while the controls are nested and resumed at the end. Both parameter panels
        /// sit inside pnlParameters, and the constructor later moves the add panel onto the update
        /// panel's position.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmTaskUpdateLocations));
            this.panel1 = new Panel();
            this.panel2 = new Panel();
            this.lblDescription = new Label();
            this.pnlParameters = new Panel();
            this.pnlParameters_AddLocations = new Panel();
            this.grpBoxPositionParameters_Add = new GroupBox();
            this.btnChangePositionParameters_Add = new Button();
            this.lblPositionParameters_Add = new Label();
            this.grpBoxDestLayerID = new GroupBox();
            this.btnChangeDestLayerID = new Button();
            this.lblDestLayerId = new Label();
            this.pnlParameters_UpdateLocations = new Panel();
            this.grpBoxUpdateParameters = new GroupBox();
            this.cmbMatchColumnSource = new ComboBox();
            this.label1 = new Label();
            this.cmbMatchColumnTarget = new ComboBox();
            this.lblMatchColumns = new Label();
            this.chkRepositionLocatins = new CheckBox();
            this.chkCreateBackupLayer = new CheckBox();
            this.chkDeleteUnmatchedObjects = new CheckBox();
            this.chkOverwriteData = new CheckBox();
            this.grpBoxPositionParameters_Update = new GroupBox();
            this.btnChangePositionParameters_Update = new Button();
            this.lblPositionParameters_Update = new Label();
            this.groupBox1 = new GroupBox();
            this.dataSourceSelector1 = new DataSourceSelector();
            this.rbUpdateLocations = new RadioButton();
            this.rbAddLocations = new RadioButton();
            this.cmbTargetLayer = new ComboBox();
            this.lblDestLayer = new Label();
            this.grbSeparator = new GroupBox();
            this.btnClose = new Button();
            this.btnCancel = new Button();
            this.btnOK = new Button();
            this.panel1.SuspendLayout();
            this.pnlParameters.SuspendLayout();
            this.pnlParameters_AddLocations.SuspendLayout();
            this.grpBoxPositionParameters_Add.SuspendLayout();
            this.grpBoxDestLayerID.SuspendLayout();
            this.pnlParameters_UpdateLocations.SuspendLayout();
            this.grpBoxUpdateParameters.SuspendLayout();
            this.grpBoxPositionParameters_Update.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // panel1
            this.panel1.BackColor = Color.White;
            this.panel1.BorderStyle = BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.lblDescription);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // panel2
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // lblDescription
            this.lblDescription.BackColor = Color.White;
            resources.ApplyResources(this.lblDescription, "lblDescription");
            this.lblDescription.Name = "lblDescription";
            // pnlParameters
            this.pnlParameters.Controls.Add(this.pnlParameters_AddLocations);
            this.pnlParameters.Controls.Add(this.pnlParameters_UpdateLocations);
            this.pnlParameters.Controls.Add(this.groupBox1);
            resources.ApplyResources(this.pnlParameters, "pnlParameters");
            this.pnlParameters.Name = "pnlParameters";
            // pnlParameters_AddLocations
            this.pnlParameters_AddLocations.Controls.Add(this.grpBoxPositionParameters_Add);
            this.pnlParameters_AddLocations.Controls.Add(this.grpBoxDestLayerID);
            resources.ApplyResources(this.pnlParameters_AddLocations, "pnlParameters_AddLocations");
            this.pnlParameters_AddLocations.Name = "pnlParameters_AddLocations";
            // grpBoxPositionParameters_Add
            this.grpBoxPositionParameters_Add.Controls.Add(this.btnChangePositionParameters_Add);
            this.grpBoxPositionParameters_Add.Controls.Add(this.lblPositionParameters_Add);
            resources.ApplyResources(this.grpBoxPositionParameters_Add, "grpBoxPositionParameters_Add");
            this.grpBoxPositionParameters_Add.Name = "grpBoxPositionParameters_Add";
            this.grpBoxPositionParameters_Add.TabStop = false;
            // btnChangePositionParameters_Add
            resources.ApplyResources(this.btnChangePositionParameters_Add, "btnChangePositionParameters_Add");
            this.btnChangePositionParameters_Add.Name = "btnChangePositionParameters_Add";
            this.btnChangePositionParameters_Add.UseVisualStyleBackColor = true;
            // lblPositionParameters_Add
            resources.ApplyResources(this.lblPositionParameters_Add, "lblPositionParameters_Add");
            this.lblPositionParameters_Add.Name = "lblPositionParameters_Add";
            // grpBoxDestLayerID
            this.grpBoxDestLayerID.Controls.Add(this.btnChangeDestLayerID);
            this.grpBoxDestLayerID.Controls.Add(this.lblDestLayerId);
            resources.ApplyResources(this.grpBoxDestLayerID, "grpBoxDestLayerID");
            this.grpBoxDestLayerID.Name = "grpBoxDestLayerID";
            this.grpBoxDestLayerID.TabStop = false;
            // btnChangeDestLayerID
            resources.ApplyResources(this.btnChangeDestLayerID, "btnChangeDestLayerID");
            this.btnChangeDestLayerID.Name = "btnChangeDestLayerID";
            this.btnChangeDestLayerID.UseVisualStyleBackColor = true;
            // lblDestLayerId
            resources.ApplyResources(this.lblDestLayerId, "lblDestLayerId");
            this.lblDestLayerId.Name = "lblDestLayerId";
            // pnlParameters_UpdateLocations
            this.pnlParameters_UpdateLocations.Controls.Add(this.grpBoxUpdateParameters);
            this.pnlParameters_UpdateLocations.Controls.Add(this.grpBoxPositionParameters_Update);
            resources.ApplyResources(this.pnlParameters_UpdateLocations, "pnlParameters_UpdateLocations");
            this.pnlParameters_UpdateLocations.Name = "pnlParameters_UpdateLocations";
            // grpBoxUpdateParameters
            this.grpBoxUpdateParameters.Controls.Add(this.cmbMatchColumnSource);
            this.grpBoxUpdateParameters.Controls.Add(this.label1);
            this.grpBoxUpdateParameters.Controls.Add(this.cmbMatchColumnTarget);
            this.grpBoxUpdateParameters.Controls.Add(this.lblMatchColumns);
            this.grpBoxUpdateParameters.Controls.Add(this.chkRepositionLocatins);
            this.grpBoxUpdateParameters.Controls.Add(this.chkCreateBackupLayer);
            this.grpBoxUpdateParameters.Controls.Add(this.chkDeleteUnmatchedObjects);
            this.grpBoxUpdateParameters.Controls.Add(this.chkOverwriteData);
            resources.ApplyResources(this.grpBoxUpdateParameters, "grpBoxUpdateParameters");
            this.grpBoxUpdateParameters.Name = "grpBoxUpdateParameters";
            this.grpBoxUpdateParameters.TabStop = false;
            // cmbMatchColumnSource
            this.cmbMatchColumnSource.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbMatchColumnSource.FormattingEnabled = true;
            resources.ApplyResources(this.cmbMatchColumnSource, "cmbMatchColumnSource");
            this.cmbMatchColumnSource.Name = "cmbMatchColumnSource";
            // label1
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // cmbMatchColumnTarget
            this.cmbMatchColumnTarget.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbMatchColumnTarget.FormattingEnabled = true;
            resources.ApplyResources(this.cmbMatchColumnTarget, "cmbMatchColumnTarget");
            this.cmbMatchColumnTarget.Name = "cmbMatchColumnTarget";
            // lblMatchColumns
            resources.ApplyResources(this.lblMatchColumns, "lblMatchColumns");
            this.lblMatchColumns.Name = "lblMatchColumns";
            // chkRepositionLocatins
            resources.ApplyResources(this.chkRepositionLocatins, "chkRepositionLocatins");
            this.chkRepositionLocatins.Name = "chkRepositionLocatins";
            this.chkRepositionLocatins.UseVisualStyleBackColor = true;
            // chkCreateBackupLayer
            resources.ApplyResources(this.chkCreateBackupLayer, "chkCreateBackupLayer");
            this.chkCreateBackupLayer.Name = "chkCreateBackupLayer";
            this.chkCreateBackupLayer.UseVisualStyleBackColor = true;
            // chkDeleteUnmatchedObjects
            resources.ApplyResources(this.chkDeleteUnmatchedObjects, "chkDeleteUnmatchedObjects");
            this.chkDeleteUnmatchedObjects.Name = "chkDeleteUnmatchedObjects";
            this.chkDeleteUnmatchedObjects.UseVisualStyleBackColor = true;
            // chkOverwriteData
            resources.ApplyResources(this.chkOverwriteData, "chkOverwriteData");
            this.chkOverwriteData.Name = "chkOverwriteData";
            this.chkOverwriteData.UseVisualStyleBackColor = true;
            // grpBoxPositionParameters_Update
            this.grpBoxPositionParameters_Update.Controls.Add(this.btnChangePositionParameters_Update);
            this.grpBoxPositionParameters_Update.Controls.Add(this.lblPositionParameters_Update);
            resources.ApplyResources(this.grpBoxPositionParameters_Update, "grpBoxPositionParameters_Update");
            this.grpBoxPositionParameters_Update.Name = "grpBoxPositionParameters_Update";
            this.grpBoxPositionParameters_Update.TabStop = false;
            // btnChangePositionParameters_Update
            resources.ApplyResources(this.btnChangePositionParameters_Update, "btnChangePositionParameters_Update");
            this.btnChangePositionParameters_Update.Name = "btnChangePositionParameters_Update";
            this.btnChangePositionParameters_Update.UseVisualStyleBackColor = true;
            // lblPositionParameters_Update
            resources.ApplyResources(this.lblPositionParameters_Update, "lblPositionParameters_Update");
            this.lblPositionParameters_Update.Name = "lblPositionParameters_Update";
            // groupBox1
            this.groupBox1.Controls.Add(this.dataSourceSelector1);
            this.groupBox1.Controls.Add(this.rbUpdateLocations);
            this.groupBox1.Controls.Add(this.rbAddLocations);
            this.groupBox1.Controls.Add(this.cmbTargetLayer);
            this.groupBox1.Controls.Add(this.lblDestLayer);
            this.groupBox1.FlatStyle = FlatStyle.System;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // dataSourceSelector1
            resources.ApplyResources(this.dataSourceSelector1, "dataSourceSelector1");
            this.dataSourceSelector1.Name = "dataSourceSelector1";
            // rbUpdateLocations
            resources.ApplyResources(this.rbUpdateLocations, "rbUpdateLocations");
            this.rbUpdateLocations.Name = "rbUpdateLocations";
            this.rbUpdateLocations.TabStop = true;
            this.rbUpdateLocations.UseVisualStyleBackColor = true;
            // rbAddLocations
            resources.ApplyResources(this.rbAddLocations, "rbAddLocations");
            this.rbAddLocations.Name = "rbAddLocations";
            this.rbAddLocations.TabStop = true;
            this.rbAddLocations.UseVisualStyleBackColor = true;
            // cmbTargetLayer
            this.cmbTargetLayer.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbTargetLayer.FormattingEnabled = true;
            resources.ApplyResources(this.cmbTargetLayer, "cmbTargetLayer");
            this.cmbTargetLayer.Name = "cmbTargetLayer";
            // lblDestLayer
            resources.ApplyResources(this.lblDestLayer, "lblDestLayer");
            this.lblDestLayer.Name = "lblDestLayer";
            // grbSeparator
            resources.ApplyResources(this.grbSeparator, "grbSeparator");
            this.grbSeparator.Name = "grbSeparator";
            this.grbSeparator.TabStop = false;
            // btnClose
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            // btnCancel
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // btnOK
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            // frmTaskUpdateLocations
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.grbSeparator);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.pnlParameters);
            this.Controls.Add(this.panel1);
            this.Name = "frmTaskUpdateLocations";
            this.panel1.ResumeLayout(false);
            this.pnlParameters.ResumeLayout(false);
            this.pnlParameters_AddLocations.ResumeLayout(false);
            this.grpBoxPositionParameters_Add.ResumeLayout(false);
            this.grpBoxDestLayerID.ResumeLayout(false);
            this.pnlParameters_UpdateLocations.ResumeLayout(false);
            this.grpBoxUpdateParameters.ResumeLayout(false);
            this.grpBoxUpdateParameters.PerformLayout();
            this.grpBoxPositionParameters_Update.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
