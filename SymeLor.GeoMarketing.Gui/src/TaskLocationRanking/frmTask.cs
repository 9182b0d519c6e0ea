/*
 * Runs the location ranking dialog: it lists the project's point layers as location layers,
 * restores the last inputs from TaskLocationRankingSettings and keeps the zone options in an
 * ExtendedZoneParams value that the zone parameters dialog edits. On OK the input is validated,
 * written back to the settings, packed into TaskParams and handed to the OkClicked subscribers
 * while the progress panel is shown. Cancel either closes the dialog or, during a run, cancels it
 * and returns to the parameters. Point layers loaded for the list are tracked and closed again
 * when the form closes or is disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Routing;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Reporting;

namespace SymeLor.GeoMarketing.Gui.TaskLocationRanking
{
    internal partial class frmTask : DefaultModalFormBase
    {
        #region Types
        /// <summary>
        /// Zone options edited in frmZoneParams; the form holds one value of it and overwrites its
        /// fields only when that dialog is confirmed with OK.
        /// </summary>
        internal struct ExtendedZoneParams
        {
            public SpeedProfile SpeedProfile;
            public IsochronOverlapMode ZoneOverlapMode;
            /// <summary>
            /// Holds one slot per stored provider name; a slot stays null when no available
            /// provider has that name.
            /// </summary>
            public IRoutingProvider[] RoutingProviders;
            public int ZoneSmoothingFactor;
            public bool MakeZonesCompact;
        }

        /// <summary>
        /// Subscribers run the ranking with the given parameters; setting closeDialog to false
        /// keeps the dialog open and switches back to the parameters panel.
        /// </summary>
        public delegate void OkClickedHandler(TaskParams taskParams, ref bool closeDialog);
        #endregion

        #region Member
        /// <summary>
        /// Every point layer loaded in init is recorded here so closeLoadedLayers can close exactly
        /// those layers again.
        /// </summary>
        private Collection<Layer> _loadedLayers = new Collection<Layer>();
        private frmTask.ExtendedZoneParams _extendedZoneParams;
        private PanelManager _panelManager;

        private frmZoneParams _frmZoneParams = new frmZoneParams();
        private frmReportColumns _frmReportColumns = new frmReportColumns();

        /// <summary>
        /// Point.Empty means the child dialog was not yet confirmed, so it opens centered;
        /// afterwards it reopens where it was last confirmed.
        /// </summary>
        private Point _zoneParamsFormLocation = Point.Empty;
        private Point _reportColumnsFormLocation = Point.Empty;

        private List<Column> _linkedColumnsInReport = new List<Column>();
        private List<Column> _locationLayerColumnsInReport = new List<Column>();

        /// <summary>
        /// Inclusive range for the distance or time input checked in validateInput: 0.5 is
        /// rejected, 1 and 10000 are accepted.
        /// </summary>
        private const int MIN_DISTANCE_OR_TIME = 1;
        private const int MAX_DISTANCE_OR_TIME = 10000;
        #endregion

        #region Event
        public event frmTask.OkClickedHandler OkClicked;
        #endregion

        /// <summary>
        /// InitializeComponent must come first because every later step uses the controls, and the
        /// PanelManager must exist before setPanelVisible, which calls it.
        /// </summary>
        public frmTask()
        {
            InitializeComponent();
            initDialog();

            ShowInTaskbar = false;

            this.FormClosed += Handle_FormClosed;
            btnOK.Click += Handle_btnOK_Click;
            btnCancel.Click += Handle_btnCancel_Click;
            btnExtendedLayerAndData.Click += Handle_btnExtendedLayerAndData_Click;
            btnExtendedZoneParameters.Click += Handle_btnExtendedZoneParameters_Click;
            rbDistance.CheckedChanged += Handle_rbDistance_CheckedChanged;
            cmbLocations.SelectedIndexChanged += Handle_cmbLocations_SelectedIndexChanged;

            _panelManager = new PanelManager(this, pnlParameters);
            _panelManager.CreatePanel(PanelManager.PanelType.LocationRanking_Progress);

            setPanelVisible(PanelManager.PanelType.Parameters);
            btnOK.Visible = true;
            btnCancel.Visible = true;

            // Runs after the handlers are attached, so setting the selected layer and the radio
            // buttons in init also raises their change handlers.
            init();
        }

        /// <summary>
        /// The layer selector and the loaded layers are also released in Handle_FormClosed; since
        /// closeLoadedLayers empties its list, a second call closes nothing more.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            layerColumnSelector1.Uninitialize();
            closeLoadedLayers();

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void initDialog()
        {
            ShowInTaskbar = false;
            HelpTopic = "Standortpotenziale_ermitteln.htm";

            btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
        }

        /// <summary>
        /// Null when no layer is selected, for example when the project has no point layer.
        /// </summary>
        public Layer LocationLayer
        {
            get { return (Layer)cmbLocations.SelectedItem; }
        }

        public Column MarketDataColumn
        {
            get { return layerColumnSelector1.SelectedColumn; }
        }

        public IsochronCalcMode ZoneCalcMode
        {
            // Any state other than rbDistance checked, including neither button checked, counts as
            // Time.
            get
            {
                if (rbDistance.Checked)
                {
                    return IsochronCalcMode.Distance;
                }
                else
                {
                    return IsochronCalcMode.Time;
                }
            }
        }

        public double ZoneLimit
        {
            // Parses with the current culture and returns 0 when the text is not a number;
            // validateInput rejects such text before the value is used.
            get
            {
                double distOrTime = 0;

                if (double.TryParse(txtDistanceOrTime.Text, out distOrTime))
                {
                    return distOrTime;
                }
                return 0;
            }
        }

        /// <summary>
        /// Only point layers are offered as locations, and each one is loaded here and paired with
        /// a close in closeLoadedLayers.
        /// </summary>
        private void init()
        {
            cmbLocations.Items.Clear();
            Project project = GuiComponentAccessor.Instance.RegioApplication.Project;

            for (int i = 0; i < project.Layers.Count; i++)
            {
                if (project.Layers[i].Type == LayerType.Point)
                {
                    cmbLocations.Items.Add(project.Layers[i]);
                    project.LoadResource(project.Layers[i]);
                    _loadedLayers.Add(project.Layers[i]);
                }
            }

            setInitialLayer();
            layerColumnSelector1.Initialize(GuiComponentAccessor.Instance.RegioApplication, TaskLocationRankingSettings.LastUsedDataLayer, TaskLocationRankingSettings.LastUsedDataLayerColumn);
            layerColumnSelector1.ExcludeLayerFromSelection(LocationLayer);

            // A stored mode that is neither Distance nor Time leaves both buttons unchecked, which
            // ZoneCalcMode then reads as Time.
            if (TaskLocationRankingSettings.ZoneCalcMode == IsochronCalcMode.Distance)
            {
                rbDistance.Checked = true;
            }
            else if (TaskLocationRankingSettings.ZoneCalcMode == IsochronCalcMode.Time)
            {
                rbTime.Checked = true;
            }

            updateDistanceOrTimeLabel();
            txtDistanceOrTime.Text = TaskLocationRankingSettings.DistanceOrTime.ToString();

            _extendedZoneParams = new ExtendedZoneParams();

            SpeedProfile[] spds = GuiComponentAccessor.Instance.RegioApplication.RouterApi.GetSpeedProfiles();

            // Only a ProportionalConstant profile must also match the stored name; for other types
            // the type alone decides. If several profiles match, the last one wins, and if none
            // match SpeedProfile stays null and validateInput opens the zone parameters dialog.
            foreach (SpeedProfile sp in spds)
            {
                if (sp.Type == TaskLocationRankingSettings.SpeedProfileType)
                {
                    if (sp.Type != SpeedProfileType.ProportionalConstant || sp.Name.Equals(TaskLocationRankingSettings.SpeedProfileName))
                    {
                        _extendedZoneParams.SpeedProfile = sp;
                    }
                }
            }

            _extendedZoneParams.ZoneOverlapMode = TaskLocationRankingSettings.ZoneType;

            IRoutingProvider[] ps = GuiComponentAccessor.Instance.RegioApplication.RouterApi.GetProviders();

            // Providers are matched by name, taking the first provider with that name: stored
            // names A and B with only A available give the array {A, null}.
            _extendedZoneParams.RoutingProviders = new IRoutingProvider[TaskLocationRankingSettings.RoutingProviderNames.Length];

            for (int i = 0; i < TaskLocationRankingSettings.RoutingProviderNames.Length; i++)
            {
                for (int j = 0; j < ps.Length; j++)
                {
                    if (ps[j].Name.Equals(TaskLocationRankingSettings.RoutingProviderNames[i]))
                    {
                        _extendedZoneParams.RoutingProviders[i] = ps[j];
                        break;
                    }
                }
            }


            _extendedZoneParams.ZoneSmoothingFactor = TaskLocationRankingSettings.ZoneSmoothingFactor;
            _extendedZoneParams.MakeZonesCompact = TaskLocationRankingSettings.MakeZonesCompact;
            // Prepares the zone dialog with the restored values;
            // Handle_btnExtendedZoneParameters_Click initializes it again before each display.
            _frmZoneParams.ZoneParametersControl.Initialize(_extendedZoneParams);
        }

        /// <summary>
        /// Picks the start layer in this order: the layer with the last used name, the activated
        /// work layer, the first layer whose metadata has the LayerImportData key, the first layer;
        /// with no items nothing is selected.
        /// </summary>
        private void setInitialLayer()
        {
            for (int i = 0; i < cmbLocations.Items.Count; ++i)
            {
                Layer layer = cmbLocations.Items[i] as Layer;
                if (layer.Name.Equals(TaskLocationRankingSettings.LastUsedLocationLayer))
                {
                    cmbLocations.SelectedIndex = i;
                    return;
                }
            }

            if ((GuiComponentAccessor.Instance.ActivatedWorkLayer != null))
            {
                for (int i = 0; i < cmbLocations.Items.Count; ++i)
                {
                    Layer layer = cmbLocations.Items[i] as Layer;
                    if (layer == GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer)
                    {
                        cmbLocations.SelectedIndex = i;
                        return;
                    }
                }
            }

            for (int i = 0; i < cmbLocations.Items.Count; ++i)
            {
                Layer layer = cmbLocations.Items[i] as Layer;
                if (layer.Metadata.ContainsKey("LayerImportData"))
                {
                    cmbLocations.SelectedIndex = i;
                    return;
                }
            }

            if (cmbLocations.Items.Count > 0)
            {
                cmbLocations.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Closes only layers this form loaded, then empties the list so repeated calls have no
        /// effect.
        /// </summary>
        private void closeLoadedLayers()
        {
            foreach (Layer l in _loadedLayers)
            {
                GuiComponentAccessor.Instance.RegioApplication.Project.CloseResource(l);
            }
            _loadedLayers.Clear();
        }

        private void updateDistanceOrTimeLabel()
        {
            if (rbDistance.Checked)
            {
                lblTimeOrDistance.Text = GuiManager.StringTable.Get("Task_LocationRanking_Label_GetDistance");
            }
            else
            {
                lblTimeOrDistance.Text = GuiManager.StringTable.Get("Task_LocationRanking_Label_GetTime");
            }
        }

        /// <summary>
        /// Sets the description text for the panel type and then lets the PanelManager show that
        /// panel; NoPanel and unknown types blank the text.
        /// </summary>
        private void setPanelVisible(PanelManager.PanelType panelType)
        {
            switch (panelType)
            {
                case PanelManager.PanelType.Parameters:
                    {
                        lblDescription.Text = GuiManager.StringTable.Get("InfoText_LocationRanking_Parameters");
                    }
                    break;
                case PanelManager.PanelType.LocationRanking_Progress:
                    {
                        lblDescription.Text = GuiManager.StringTable.Get("InfoText_LocationRanking_Progress");
                    }
                    break;
                case PanelManager.PanelType.NoPanel:
                default:
                    {
                        lblDescription.Text = "";
                    }
                    break;
            }
            _panelManager.SetPanelVisible(panelType);
        }

        /// <summary>
        /// Runs only after validateInput succeeded, so the market data column and the speed profile
        /// are set here; the limit is truncated to an int, so 12.7 is stored as 12.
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

            string[] providerNames = new string[_extendedZoneParams.RoutingProviders.Length];
            for (int i = 0; i < _extendedZoneParams.RoutingProviders.Length; i++)
            {
                // Null slots from unmatched provider names are written back as null names.
                if (_extendedZoneParams.RoutingProviders[i] != null)
                {
                    providerNames[i] = _extendedZoneParams.RoutingProviders[i].Name;
                }
            }
            TaskLocationRankingSettings.RoutingProviderNames = providerNames;
            TaskLocationRankingSettings.ZoneSmoothingFactor = _extendedZoneParams.ZoneSmoothingFactor;
            TaskLocationRankingSettings.MakeZonesCompact = _extendedZoneParams.MakeZonesCompact;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, showing a message; the last two open
        /// the zone parameters dialog so the user can choose providers or a speed profile.
        /// </summary>
        private bool validateInput()
        {
            // A change of the location layer can leave no market data column to choose.
            if (MarketDataColumn == null)
            {
                MessageBox.Show(GuiManager.StringTable.Get("Msg_NoDataLayers"));
                return false;
            }

            if (LocationLayer.ObjectCount == 0)
            {
                MessageBox.Show(GuiManager.StringTable.Get("Task_LocationRanking_Msg_NoLocationsInLayer", LocationLayer.Name));
                return false;
            }

            if (!LocationLayer.IdColumnValuesOk)
            {
                MessageBox.Show(GuiManager.StringTable.Get("Task_LocationRanking_Msg_LocationsHaveInvalidIds", LocationLayer.Name));
                return false;
            }

            double value = 0;

            if (!double.TryParse(txtDistanceOrTime.Text, out value))
            {
                MessageBox.Show(GuiManager.StringTable.Get("Task_LocationRanking_Msg_ApplyValidDistanceOrTime", MIN_DISTANCE_OR_TIME, MAX_DISTANCE_OR_TIME));
                txtDistanceOrTime.Focus();
                return false;
            }

            // Applies the inclusive MIN_DISTANCE_OR_TIME to MAX_DISTANCE_OR_TIME range to the
            // parsed value, so 10000 passes and 10000.5 fails.
            if (value < MIN_DISTANCE_OR_TIME || value > MAX_DISTANCE_OR_TIME)
            {
                MessageBox.Show(GuiManager.StringTable.Get("Task_LocationRanking_Msg_ApplyValidDistanceOrTime", MIN_DISTANCE_OR_TIME, MAX_DISTANCE_OR_TIME));
                txtDistanceOrTime.Focus();
                return false;
            }

            if (_extendedZoneParams.RoutingProviders.Length == 0)
            {
                MessageBox.Show(GuiManager.StringTable.Get("Task_LocationRanking_Msg_NoRoutingProvidersSelected"));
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

        private Layer getSelectedLayer()
        {
            if (cmbLocations.SelectedItem != null)
            {
                return (Layer)cmbLocations.SelectedItem;
            }
            return null;
        }

        /// <summary>
        /// Collects the current inputs and the zone options into one TaskParams; the report column
        /// lists are passed as the form's own list objects.
        /// </summary>
        private TaskParams createTaskParams()
        {
            return new TaskParams()
            {
                ProgressControl = _panelManager.LocationRankingProgressControl,
                LocationLayer = LocationLayer,
                MarketDataColumn = MarketDataColumn,
                LinkedColumnsInReport = _linkedColumnsInReport,
                LocationLayerColumnsInReport = _locationLayerColumnsInReport,
                ZoneCalcMode = ZoneCalcMode,
                ZoneLimit = ZoneLimit,
                SpeedProfile = _extendedZoneParams.SpeedProfile,
                ZoneOverlapMode = _extendedZoneParams.ZoneOverlapMode,
                RoutingProviders = _extendedZoneParams.RoutingProviders,
                ZoneSmoothingFactor = _extendedZoneParams.ZoneSmoothingFactor,
                MakeZonesCompact = _extendedZoneParams.MakeZonesCompact
            };
        }

        #region Handle_Events
        /// <summary>
        /// Disposes the two child dialogs this form created and then releases the layer selector
        /// and the loaded layers.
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

        /// <summary>
        /// On the parameters panel Cancel closes the dialog; while a run shows progress it cancels
        /// the run and returns to the parameters with OK visible again.
        /// </summary>
        private void Handle_btnCancel_Click(object sender, EventArgs e)
        {
            if (_panelManager.IsPanelVisible(PanelManager.PanelType.Parameters))
            {
                DialogResult = System.Windows.Forms.DialogResult.Cancel;
            }
            else if (_panelManager.IsPanelVisible(PanelManager.PanelType.LocationRanking_Progress))
            {
                _panelManager.LocationRankingProgressControl.ProgressControl.Cancel();
                setPanelVisible(PanelManager.PanelType.Parameters);
                btnOK.Visible = true;
            }
        }

        /// <summary>
        /// Only acts on the parameters panel: it validates, saves settings, shows the progress
        /// panel, hides OK and raises OkClicked with fresh TaskParams.
        /// </summary>
        private void Handle_btnOK_Click(object sender, EventArgs e)
        {
            if (_panelManager.IsPanelVisible(PanelManager.PanelType.Parameters))
            {
                if (!validateInput())
                {
                    return;
                }

                saveSettings();
                setPanelVisible(PanelManager.PanelType.LocationRanking_Progress);

                if (OkClicked != null)
                {
                    bool closeDlg = true;
                    btnOK.Visible = false;

                    TaskParams taskParams = createTaskParams();

                    OkClicked(taskParams, ref closeDlg);

                    // A subscriber that keeps the dialog open returns the user to the parameters
                    // panel.
                    if (!closeDlg)
                    {
                        setPanelVisible(PanelManager.PanelType.Parameters);
                        btnOK.Visible = true;
                    }

                    // The dialog closes with OK only when the run was not cancelled and the
                    // subscriber allowed closing; a cancelled run leaves it open.
                    if (!_panelManager.LocationRankingProgressControl.ProgressControl.Cancelled)
                    {
                        if (closeDlg)
                        {
                            DialogResult = System.Windows.Forms.DialogResult.OK;
                        }
                    }
                }
            }
        }

        private void Handle_rbDistance_CheckedChanged(object sender, EventArgs e)
        {
            updateDistanceOrTimeLabel();
        }

        /// <summary>
        /// Also called from validateInput with null arguments. The control is initialized from the
        /// current values each time, so closing with Cancel discards any edits.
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

            // The speed profile is offered only when the zones are calculated by time.
            _frmZoneParams.SpeedProfileAvailable = rbTime.Checked;

            _frmZoneParams.ZoneParametersControl.Initialize(_extendedZoneParams);

            if (_frmZoneParams.ShowDialog(this) == DialogResult.OK)
            {
                _extendedZoneParams.SpeedProfile = _frmZoneParams.ZoneParametersControl.SpeedProfile;
                _extendedZoneParams.ZoneOverlapMode = _frmZoneParams.ZoneParametersControl.OverlapMode;
                _extendedZoneParams.RoutingProviders = _frmZoneParams.ZoneParametersControl.GetRoutingProviders();
                _extendedZoneParams.ZoneSmoothingFactor = _frmZoneParams.ZoneParametersControl.Smoothing;
                _extendedZoneParams.MakeZonesCompact = _frmZoneParams.ZoneParametersControl.MakeZonesCompact;

                _zoneParamsFormLocation = _frmZoneParams.Location;
            }
        }

        /// <summary>
        /// Opens the report column dialog with the current selections and takes its lists and
        /// position only when it is confirmed with OK.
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

            _frmReportColumns.Initialize(_linkedColumnsInReport, MarketDataColumn, LocationLayer, _locationLayerColumnsInReport);

            if (_frmReportColumns.ShowDialog(this) == DialogResult.OK)
            {
                _linkedColumnsInReport = _frmReportColumns.GetLinkedColumns();
                _locationLayerColumnsInReport = _frmReportColumns.GetLocationLayerColumns();
                _reportColumnsFormLocation = _frmReportColumns.Location;
            }
        }

        /// <summary>
        /// Location layer columns chosen for the report belong to the previous layer and are
        /// dropped; the new location layer is removed from the market data layer choices.
        /// </summary>
        private void Handle_cmbLocations_SelectedIndexChanged(object sender, EventArgs e)
        {
            _locationLayerColumnsInReport.Clear();
            layerColumnSelector1.ExcludeLayerFromSelection(LocationLayer);
        }
        #endregion
    }
}
