/*
 * Runs the modal dialog for the location ranking task: it collects a location layer, a market data
 * column, a distance or time limit for the zones and the extended zone and report settings, and
 * restores them from TaskLocationRankingSettings when it opens. The constructor builds the
 * controls, registers the handlers, creates the progress panel through PanelManager and then calls
 * init, which fills the location combo and rebuilds the zone parameters. On OK, Handle_btnOK_Click
 * runs validateInput, saveSettings and createTaskParams in that order, switches to the progress
 * panel and raises OkClicked, whose closeDialog flag decides between closing and going back to the
 * parameters. Location layers loaded in init are kept in _loadedLayers and closed, with the two
 * sub-dialogs disposed, when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Drawing;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Api.Routing;
using SymeLor.GeoMarketing.Gui;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;


namespace SymeLor.GeoMarketing.QuickStart.TaskLocationRanking
{
    #region internal partial class frmTask : DefaultModalFormBase


    internal partial class frmTask : DefaultModalFormBase
    {
        #region internal struct ExtendedZoneParams

        /// <summary>
        /// Holds the values edited in frmZoneParams; init fills it from the settings,
        /// Handle_btnExtendedZoneParameters_Click replaces its fields on OK, and saveSettings and
        /// createTaskParams read it back.
        /// </summary>
        internal struct ExtendedZoneParams
        {
            public SpeedProfile SpeedProfile;
            public IsochronOverlapMode ZoneOverlapMode;
            /// <summary>
            /// Sized in init by the number of stored provider names; an entry stays null when no
            /// current provider has that name.
            /// </summary>
            public IRoutingProvider[] RoutingProviders;
            public int ZoneSmoothingFactor;
            public bool MakeZonesCompact;
        }
        #endregion

        #region public delegate void OkClickedHandler(TaskParams; ref bool)

        /// <summary>
        /// The handler runs the ranking with the collected parameters; leaving closeDialog true
        /// closes the dialog with OK, setting it false brings the parameters panel back.
        /// </summary>
        public delegate void OkClickedHandler(TaskParams taskParams, ref bool closeDialog);

        #endregion

        #region public event OkClickedHandler OkClicked

        /// <summary>
        /// Raised by Handle_btnOK_Click only after validation and saving succeed; with no
        /// subscriber, the click still validates, saves and shows the progress panel, but no
        /// DialogResult is set.
        /// </summary>
        public event OkClickedHandler OkClicked;

        #endregion

        #region private zone's radius constants

        /// <summary>
        /// Inclusive bounds that validateInput applies to the zone limit whether it is read as
        /// kilometers or minutes: 1 and 10000 pass, 0.5 and 10000.1 fail.
        /// </summary>
        const int MIN_DISTANCE_OR_TIME = 1;
        const int MAX_DISTANCE_OR_TIME = 10000;

        #endregion

        #region private data members

        /// <summary>
        /// Layers that init loaded with LoadResource; closeLoadedLayers closes each of them again
        /// when the form closes.
        /// </summary>
        private Collection<Layer> _loadedLayers = new Collection<Layer>();
        private PanelManager _panelManager;
        private ExtendedZoneParams _extendedZoneParams;
        /// <summary>
        /// Both sub-dialogs are created once and reused on every button click, so they keep their
        /// state between openings until Handle_FormClosed disposes them.
        /// </summary>
        private frmZoneParams _frmZoneParams = new frmZoneParams();
        private frmReportColumns _frmReportColumns = new frmReportColumns();

        /// <summary>
        /// Point.Empty means the sub-dialog has not yet been confirmed with OK, so it opens
        /// centered; after that it reopens where the user left it.
        /// </summary>
        private Point _zoneParamsFormLocation = Point.Empty;
        private Point _reportColumnsFormLocation = Point.Empty;

        /// <summary>
        /// Report column choices from frmReportColumns; replaced with new lists on its OK, and the
        /// location layer list is cleared whenever the location layer changes.
        /// </summary>
        private List<Column> _linkedColumnsInReport = new List<Column>();
        private List<Column> _locationLayerColumnsInReport = new List<Column>();
        #endregion

        #region public FrmTask

        public frmTask()
        {
            // Handlers are registered before init runs, so selecting the initial layer and
            // checking a radio button inside init already fire
            // Handle_cmbLocations_SelectedIndexChanged and, on a change of rbDistance,
            // Handle_rbDistance_CheckedChanged.
            InitializeComponent();
            initDialog();

            ShowInTaskbar = false;

            // register event handlers
            FormClosed += Handle_FormClosed;
            btnOK.Click += Handle_btnOK_Click;
            btnCancel.Click += Handle_btnCancel_Click;
            btnExtendedLayerAndData.Click += new EventHandler(Handle_btnExtendedLayerAndData_Click);
            btnExtendedZoneParameters.Click += new EventHandler(Handle_btnExtendedZoneParameters_Click);
            rbDistance.CheckedChanged += new EventHandler(Handle_rbDistance_CheckedChanged);
            cmbLocations.SelectedIndexChanged += new EventHandler(Handle_cmbLocations_SelectedIndexChanged);

            // setPanelVisible calls into _panelManager, so the manager has to exist before the
            // start panel is chosen below.
            _panelManager = new PanelManager(this, pnlParameters);
            _panelManager.CreatePanel(PanelManager.PanelType.LocationRanking_Progress);

            // set start panel and its depending button
            setPanelVisible(PanelManager.PanelType.Parameters);
            btnOK.Visible = true;
            btnCancel.Visible = true;

            // set values and settings
            init();
        }

        #endregion

        #region private void initDialog()

        private void initDialog()
        {
            ShowInTaskbar = false;
            HelpTopic = "TaskLocationRankingDialog.htm";
            btnOK.Text = QuickStartTools.GetGuiString("ButtonText_OK");
            btnCancel.Text = QuickStartTools.GetGuiString("ButtonText_Cancel");
        }

        #endregion

        #region public Layer LocationLayer {get;}

        /// <summary>
        /// Null when the combo has no selection, for example when the project contains no location
        /// layer.
        /// </summary>
        public Layer LocationLayer
        {
            get
            {
                return (Layer)cmbLocations.SelectedItem;
            }
        }

        #endregion

        #region public Column MarketDataColumn {get;}

        public Column MarketDataColumn
        {
            get
            {
                return layerColumnSelector1.SelectedColumn;
            }
        }

        #endregion

        #region public IsochronCalcMode ZoneCalcMode {get;}

        /// <summary>
        /// Any state other than rbDistance checked gives Minutes, including neither button checked,
        /// which happens when the stored mode is neither of the two checked in init.
        /// </summary>
        public IsochronCalcMode ZoneCalcMode
        {
            get
            {
                if (rbDistance.Checked)
                    return IsochronCalcMode.Kilometers;
                else
                    return IsochronCalcMode.Minutes;
            }
        }

        #endregion

        #region public double ZoneLimit {get;}

        /// <summary>
        /// Parses with the current culture; text that does not parse gives 0, so "abc" yields 0
        /// rather than an error, while validateInput reports such text to the user.
        /// </summary>
        public double ZoneLimit
        {
            get
            {
                double limit = 0;
                if (Double.TryParse(txtDistanceOrTime.Text, out limit))
                    return limit;
                else
                    return 0;
            }
        }

        #endregion

        #region private void init()

        /// <summary>
        /// Each project layer of type Location is added to the combo, loaded and tracked so that
        /// closeLoadedLayers can close it later; other layer types are left untouched.
        /// </summary>
        private void init()
        {
            cmbLocations.Items.Clear();
            Project proj = QuickStartManager.RegioApplication.Project;
            for (int i = 0; i < proj.Layers.Count; i++)
            {
                if (proj.Layers[i].Type == LayerType.Location)
                {
                    cmbLocations.Items.Add(proj.Layers[i]);
                    proj.LoadResource(proj.Layers[i]);
                    _loadedLayers.Add(proj.Layers[i]);
                }
            }
            setInitialLayer();

            // Runs after setInitialLayer, so LocationLayer already holds the chosen layer when it
            // is excluded from the market data choice below; the exclusion is repeated here
            // because the selection handler fired before the selector was initialized.
            layerColumnSelector1.Initialize(QuickStartManager.RegioApplication, 
                                            TaskLocationRankingSettings.LastUsedDataLayer, 
                                            TaskLocationRankingSettings.LastUsedDataLayerColumn);
            layerColumnSelector1.ExcludeLayerFromSelection(LocationLayer);


            if (TaskLocationRankingSettings.ZoneCalcMode == IsochronCalcMode.Kilometers)
            {
                 rbDistance.Checked = true;
            }
            else if (TaskLocationRankingSettings.ZoneCalcMode == IsochronCalcMode.Minutes)
            {
                rbTime.Checked = true;
            }

            // Called explicitly because checking rbTime, or keeping rbDistance unchecked, raises
            // no CheckedChanged on rbDistance, so the handler alone would leave the label unset.
            updateDistanceOrTimeLabel();
            txtDistanceOrTime.Text = TaskLocationRankingSettings.DistanceOrTime.ToString();

            _extendedZoneParams = new ExtendedZoneParams();
            // If no profile matches, SpeedProfile stays null, and validateInput then opens the zone
            // parameters dialog. When several profiles match, the last one wins.
            foreach (SpeedProfile prf in QuickStartManager.RegioApplication.RouterApi.GetSpeedProfiles())
            {
                if (prf.Type == TaskLocationRankingSettings.SpeedProfileType)
                {
                    // Built-in profiles match by type alone; a user-defined profile also needs its
                    // stored name to match.
                    if (prf.Type != SpeedProfileType.UserDefined ||
                        prf.Name.Equals(TaskLocationRankingSettings.SpeedProfileName))
                        _extendedZoneParams.SpeedProfile = prf;
                }
            }

            _extendedZoneParams.ZoneOverlapMode = TaskLocationRankingSettings.ZoneType;

            IRoutingProvider[] providers = QuickStartManager.RegioApplication.RouterApi.GetProviders();
            // Keeps one slot per stored name, matched by exact name with the first match winning;
            // for stored names "A" and "X" with only "A" available the result is [A, null], still
            // of length 2.
            _extendedZoneParams.RoutingProviders = new IRoutingProvider[TaskLocationRankingSettings.RoutingProviderNames.Length];
            {
                for (int i = 0; i < TaskLocationRankingSettings.RoutingProviderNames.Length; i++)
                {
                    for (int j = 0; j < providers.Length; j++)
                    {
                        if (providers[j].Name.Equals(TaskLocationRankingSettings.RoutingProviderNames[i]))
                        {
                            _extendedZoneParams.RoutingProviders[i] = providers[j];
                            break;
                        }
                    }
                }

                _extendedZoneParams.ZoneSmoothingFactor = TaskLocationRankingSettings.ZoneSmoothingFactor;
                _extendedZoneParams.MakeZonesCompact = TaskLocationRankingSettings.MakeZonesCompact;
                // Brings the sub-dialog in line with the restored values before it is first shown.
                _frmZoneParams.ZoneParametersControl.Initialize(_extendedZoneParams);
            }
        }

        #endregion

        #region private void setInitialLayer()

        /// <summary>
        /// Tries four rules in order and stops at the first hit: the layer named as last used, the
        /// activated work layer compared by reference, a layer whose metadata has the
        /// "LayerImportData" key, then the first entry; an empty combo leaves SelectedIndex at -1.
        /// </summary>
        private void setInitialLayer()
        {
            // first: try to set to last used layer
            for (int i = 0; i < cmbLocations.Items.Count; i++)
            {
                var currLayer = cmbLocations.Items[i] as Layer;
                if (currLayer.Name.Equals(TaskLocationRankingSettings.LastUsedLocationLayer))
                {
                    cmbLocations.SelectedIndex = i;
                    return;
                }
            }

            // second: try to set to activated layer
            if (GuiComponentAccessor.Instance.ActivatedWorkLayer != null)
            {
                for (int i = 0; i < cmbLocations.Items.Count; i++)
                {
                    var currLayer = cmbLocations.Items[i] as Layer;
                    if (currLayer == GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer)
                    {
                        cmbLocations.SelectedIndex = i;
                        return;
                    }
                }
            }

            // third: try to set to layer with import data
            for (int i = 0; i < cmbLocations.Items.Count; i++)
            {
                var currLayer = cmbLocations.Items[i] as Layer;
                if (currLayer.Metadata.ContainsKey("LayerImportData"))
                {
                    cmbLocations.SelectedIndex = i;
                    return;
                }
            }

            // otherwise: try to set to first layer
            if (cmbLocations.Items.Count > 0)
            {
                cmbLocations.SelectedIndex = 0;
            }
        }

        #endregion

        #region private void closeLoadedLayers()

        private void closeLoadedLayers()
        {
            foreach (Layer layer in _loadedLayers)
                QuickStartManager.RegioApplication.Project.CloseResource(layer);
        }

        #endregion

        #region private void updateDistanceOrTimeLabel()

        /// <summary>
        /// Switches the caption of the limit field between distance and time to match the checked
        /// radio button.
        /// </summary>
        private void updateDistanceOrTimeLabel()
        {
            if (rbDistance.Checked)
                lblTimeOrDistance.Text = QuickStartTools.GetLocalString("Task_LocationRanking_Label_GetDistance");
            else
                lblTimeOrDistance.Text = QuickStartTools.GetLocalString("Task_LocationRanking_Label_GetTime");
        }

        #endregion

        #region private void setPanelVisible(PanelManager.PanelType panelType)

        /// <summary>
        /// Sets the description text for the panel being shown, clearing it for any other panel
        /// type, and then lets the panel manager switch the visible panel.
        /// </summary>
        private void setPanelVisible(PanelManager.PanelType panelType)
        {
            switch (panelType)
            {
                case PanelManager.PanelType.Parameters:
                    lblDescription.Text = QuickStartTools.GetLocalString("InfoText_LocationRanking_Parameters");
                    break;
                case PanelManager.PanelType.LocationRanking_Progress:
                    lblDescription.Text = QuickStartTools.GetLocalString("InfoText_LocationRanking_Progress");
                    break;
                default:
                    lblDescription.Text = "";
                    break;
            }

            _panelManager.SetPanelVisible(panelType);
        }

        #endregion

        #region private void saveSettings()

        /// <summary>
        /// Expects validateInput to have passed, since it reads MarketDataColumn.Layer and
        /// SpeedProfile without null checks. The limit is stored truncated to an int, so 12.7 is
        /// saved as 12. Null provider entries are written as null names, so the stored array keeps
        /// its length for the next init.
        /// </summary>
        private void saveSettings()
        {
            TaskLocationRankingSettings.LastUsedLocationLayer = LocationLayer.Name;
            TaskLocationRankingSettings.LastUsedDataLayer = MarketDataColumn.Layer.Name;
            TaskLocationRankingSettings.LastUsedDataLayerColumn = MarketDataColumn.Name;
            TaskLocationRankingSettings.ZoneCalcMode = ZoneCalcMode;
            TaskLocationRankingSettings.DistanceOrTime = (int)ZoneLimit;

            TaskLocationRankingSettings.SpeedProfileType = _extendedZoneParams.SpeedProfile.Type;
            TaskLocationRankingSettings.SpeedProfileName = _extendedZoneParams.SpeedProfile.Name;
            TaskLocationRankingSettings.ZoneType = _extendedZoneParams.ZoneOverlapMode;
            string[] routingProviderNames = new string[_extendedZoneParams.RoutingProviders.Length];
            for (int i = 0; i < _extendedZoneParams.RoutingProviders.Length; i++)
            {
                if (_extendedZoneParams.RoutingProviders[i] != null)
                    routingProviderNames[i] = _extendedZoneParams.RoutingProviders[i].Name;
            }
            TaskLocationRankingSettings.RoutingProviderNames = routingProviderNames;
            TaskLocationRankingSettings.ZoneSmoothingFactor = _extendedZoneParams.ZoneSmoothingFactor;
            TaskLocationRankingSettings.MakeZonesCompact = _extendedZoneParams.MakeZonesCompact;
        }

        #endregion

        #region private bool validateInput()

        /// <summary>
        /// Checks run in order and the first failure shows its message and returns false, keeping
        /// the parameters panel open.
        /// </summary>
        private bool validateInput()
        {
            // check market data column: a change of the location layer can leave none to choose
            if (MarketDataColumn == null)
            {
                MessageBox.Show(QuickStartTools.GetLocalString("Msg_NoDataLayers"));
                return false;
            }

            // check location layer
            if (LocationLayer.ObjectCount == 0)
            {
                MessageBox.Show(QuickStartTools.GetLocalString("Task_LocationRanking_Msg_NoLocationsInLayer", LocationLayer.Name));
                return false;
            }
            if (!LocationLayer.IdColumnValuesOk)
            {
                MessageBox.Show(QuickStartTools.GetLocalString("Task_LocationRanking_Msg_LocationsHaveInvalidIds", LocationLayer.Name));
                return false;
            }

            // distance or time 
            double doubleValue = 0;
            if (!Double.TryParse(txtDistanceOrTime.Text, out doubleValue))
            {
                MessageBox.Show(QuickStartTools.GetLocalString("Task_LocationRanking_Msg_ApplyValidDistanceOrTime", MIN_DISTANCE_OR_TIME, MAX_DISTANCE_OR_TIME));
                txtDistanceOrTime.Focus();
                return false;
            }
            else if (doubleValue < MIN_DISTANCE_OR_TIME || doubleValue > MAX_DISTANCE_OR_TIME)
            {
                MessageBox.Show(QuickStartTools.GetLocalString("Task_LocationRanking_Msg_ApplyValidDistanceOrTime", MIN_DISTANCE_OR_TIME, MAX_DISTANCE_OR_TIME));
                txtDistanceOrTime.Focus();
                return false;
            }

            
            // Only an empty array fails here; an array whose entries are all null still passes.
            // The zone parameters dialog is opened so the user can pick providers, and OK must be
            // pressed again afterwards.
            if (_extendedZoneParams.RoutingProviders.Length == 0)
            {
                MessageBox.Show(QuickStartTools.GetLocalString("Task_LocationRanking_Msg_NoRoutingProvidersSelected"));
                Handle_btnExtendedZoneParameters_Click(null, null);
                return false;
            }

            // A stored speed profile that no longer exists leaves none chosen.
            if (_extendedZoneParams.SpeedProfile == null)
            {
                Handle_btnExtendedZoneParameters_Click(null, null);
                return false;
            }

            return true;
        }

        #endregion

        #region private Layer getSelectedLayer()

        private Layer getSelectedLayer()
        {
            if (cmbLocations.SelectedItem != null)
                return (Layer)cmbLocations.SelectedItem;
            else
                return null;
        }

        #endregion

        #region private TaskParams createTaskParams()

        /// <summary>
        /// The report column lists are handed over as the same list objects, so a later Clear in
        /// Handle_cmbLocations_SelectedIndexChanged also empties the list the returned TaskParams
        /// refers to.
        /// </summary>
        private TaskParams createTaskParams()
        {
            TaskParams taskParams = new TaskParams();

            // general parameters
            taskParams.ProgressControl = _panelManager.LocationRankingProgressControl;
            taskParams.LocationLayer = LocationLayer;
            taskParams.MarketDataColumn = MarketDataColumn;
            taskParams.LinkedColumnsInReport = _linkedColumnsInReport;
            taskParams.LocationLayerColumnsInReport = _locationLayerColumnsInReport;
            taskParams.ZoneCalcMode = ZoneCalcMode;
            taskParams.ZoneLimit = ZoneLimit;

            // extended parameters
            taskParams.SpeedProfile = _extendedZoneParams.SpeedProfile;
            taskParams.ZoneOverlapMode = _extendedZoneParams.ZoneOverlapMode;
            taskParams.RoutingProviders = _extendedZoneParams.RoutingProviders;
            taskParams.ZoneSmoothingFactor = _extendedZoneParams.ZoneSmoothingFactor;
            taskParams.MakeZonesCompact = _extendedZoneParams.MakeZonesCompact;

            return taskParams;
        }

        #endregion

        #region private void Handle_FormClosed(object, FormClosedEventArgs)

        /// <summary>
        /// Disposes the reused sub-dialogs, releases the column selector and closes the layers that
        /// init loaded.
        /// </summary>
        private void Handle_FormClosed(object sender, FormClosedEventArgs e)
        {
            _frmZoneParams.Dispose();
            _frmZoneParams = null;
            _frmReportColumns.Dispose();
            _frmReportColumns = null;
            layerColumnSelector1.Uninitialize();
            closeLoadedLayers();
        }

        #endregion

        #region private void Handle_btnCancel_Click(object, EventArgs)

        /// <summary>
        /// On the parameters panel, setting DialogResult closes the modal form; on the progress
        /// panel the running progress is cancelled and the parameters come back with OK shown
        /// again, leaving the dialog open.
        /// </summary>
        private void Handle_btnCancel_Click(object sender, EventArgs e)
        {
            if (_panelManager.IsPanelVisible(PanelManager.PanelType.Parameters))
            {
                // close directly if only the parameters panel is visible
                DialogResult = DialogResult.Cancel;
            }
            else if (_panelManager.IsPanelVisible(PanelManager.PanelType.LocationRanking_Progress))
            {
                // cancel means to do nothing; go back to parameter form
                _panelManager.LocationRankingProgressControl.ProgressControl.Cancel();
                setPanelVisible(PanelManager.PanelType.Parameters);
                btnOK.Visible = true;
            }
        }

        #endregion

        #region private void Handle_btnOK_Click(object, EventArgs)

        /// <summary>
        /// Does nothing unless the parameters panel is showing, because the OK button is hidden
        /// while the progress panel is up.
        /// </summary>
        private void Handle_btnOK_Click(object sender, EventArgs e)
        {
            if (_panelManager.IsPanelVisible(PanelManager.PanelType.Parameters))
            {
                if (!validateInput())
                    return;

                // save settings to application-configuration
                saveSettings();

                // show panel LocationRanking_Progress without closing the parameter form
                setPanelVisible(PanelManager.PanelType.LocationRanking_Progress);

                // start location-ranking if corresponding parameter form is open
                if (OkClicked != null)
                {
                    // Defaults to closing, so a handler that does not touch the flag ends the
                    // dialog with OK unless the progress was cancelled.
                    bool closeDialog = true;

                    // hide Panel OK-Button
                    btnOK.Visible = false;

                    // collect all task-parameters
                    TaskParams taskParams = createTaskParams();

                    // execute location-ranking-call
                    OkClicked(taskParams, ref closeDialog);

                    // only close the parameter form if the user doesn't want to change settings
                    if (!closeDialog)
                    {
                        // back to parameter dialog
                        setPanelVisible(PanelManager.PanelType.Parameters);
                        btnOK.Visible = true;
                    }

                    // special case: cancel button is visible and user clicked CANCEL
                    if (!_panelManager.LocationRankingProgressControl.ProgressControl.Cancelled)
                    {
                        // return with OK within DialogResult if user must leave this dialog
                        if (closeDialog)
                        {
                            DialogResult = DialogResult.OK;
                        }
                    }
                }
            }

        }

        #endregion

        #region private void Handle_rbDistance_CheckedChanged(object, EventArgs)

        /// <summary>
        /// Both radio buttons sit in groupBox2, so switching between them always changes rbDistance
        /// and this one handler sees every switch.
        /// </summary>
        private void Handle_rbDistance_CheckedChanged(object sender, EventArgs e)
        {
            updateDistanceOrTimeLabel();
        }

        #endregion

        #region private void Handle_btnExtendedZoneParameters_Click(object, EventArgs)

        /// <summary>
        /// Also called with null arguments from validateInput. The sub-dialog is reinitialized from
        /// _extendedZoneParams each time, so edits made before a Cancel are discarded; only OK
        /// copies its five values back and remembers its position.
        /// </summary>
        private void Handle_btnExtendedZoneParameters_Click(object sender, EventArgs e)
        {
            if (_zoneParamsFormLocation.Equals(Point.Empty))
            {
                _frmZoneParams.StartPosition = FormStartPosition.CenterScreen;
            }
            else
            {
                _frmZoneParams.StartPosition = FormStartPosition.Manual;
                _frmZoneParams.Location = _zoneParamsFormLocation;
            }

            _frmZoneParams.ZoneParametersControl.Initialize(_extendedZoneParams);
            if (_frmZoneParams.ShowDialog(this) == DialogResult.OK)
            {
                _extendedZoneParams.SpeedProfile =
                    _frmZoneParams.ZoneParametersControl.SpeedProfile;
                _extendedZoneParams.ZoneOverlapMode =
                    _frmZoneParams.ZoneParametersControl.OverlapMode;
                _extendedZoneParams.RoutingProviders =
                    _frmZoneParams.ZoneParametersControl.GetRoutingProviders();
                _extendedZoneParams.ZoneSmoothingFactor =
                    _frmZoneParams.ZoneParametersControl.Smoothing;
                _extendedZoneParams.MakeZonesCompact =
                    _frmZoneParams.ZoneParametersControl.MakeZonesCompact;

                _zoneParamsFormLocation = _frmZoneParams.Location;
            }
        }

        #endregion

        #region private void Handle_btnExtendedLayerAndData_Click(object, EventArgs)

        /// <summary>
        /// Opens the report column dialog with the current column lists, market data column and
        /// location layer; only OK replaces the lists and remembers the dialog's position.
        /// </summary>
        private void Handle_btnExtendedLayerAndData_Click(object sender, EventArgs e)
        {
            if (_reportColumnsFormLocation.Equals(Point.Empty))
            {
                _frmReportColumns.StartPosition = FormStartPosition.CenterScreen;
            }
            else
            {
                _frmReportColumns.StartPosition = FormStartPosition.Manual;
                _frmReportColumns.Location = _reportColumnsFormLocation;
            }
            
            _frmReportColumns.Initialize(_linkedColumnsInReport, 
                                         MarketDataColumn, 
                                         LocationLayer, 
                                         _locationLayerColumnsInReport);
            if (_frmReportColumns.ShowDialog(this) == DialogResult.OK)
            {
                _linkedColumnsInReport = _frmReportColumns.GetLinkedColumns();
                _locationLayerColumnsInReport = _frmReportColumns.GetLocationLayerColumns();

                _reportColumnsFormLocation = _frmReportColumns.Location;
            }
        }

        #endregion

        #region private void Handle_cmbLocations_SelectedIndexChanged(object, EventArgs)

        /// <summary>
        /// Location layer report columns belong to the previous layer and are dropped; the new
        /// location layer is excluded from the market data choice, which can leave no column to
        /// pick, a case that validateInput reports.
        /// </summary>
        private void Handle_cmbLocations_SelectedIndexChanged(object sender, EventArgs e)
        {
            _locationLayerColumnsInReport.Clear();
            layerColumnSelector1.ExcludeLayerFromSelection(LocationLayer);
        }

        #endregion
    }
    #endregion
}
