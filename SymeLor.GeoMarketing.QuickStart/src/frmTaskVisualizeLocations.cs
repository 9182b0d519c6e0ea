/*
 * Runs a modal dialog that imports a chosen data source into a new point layer and then shows that
 * layer on a map. Each row is positioned by postcode matching, by coordinates or by address
 * geocoding. The constructor builds the panels, three settings sub-forms and a DataHandler, and
 * choosing a source fills the sub-forms with defaults and enables the parameter groups. OK calls
 * go, which copies the sub-form settings into the DataHandler, runs Execute synchronously and
 * switches to the result panel. When the form closes after a finished import, finishImport commits
 * the layer and puts it on the active map or a new layout, and FormClosed then releases the
 * handler, panels and sub-forms.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Interfaces;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using ChartType = SymeLor.GeoMarketing.Api.ChartType;
using ChartCompareType = SymeLor.GeoMarketing.Api.ChartCompareType;

namespace SymeLor.GeoMarketing.QuickStart
{
    /// <summary>
    /// Task for visualizing points.
    /// </summary>
	internal class frmTaskVisualizeLocations : DefaultModalFormBase, IImportSettings
	{
        #region variables

        /// <summary>
        /// Created in the constructor for the current project. It holds the source columns, every
        /// import setting and the geocoded layer, and DisposeAll sets it to null once the form has
        /// closed.
        /// </summary>
        private DataHandler _dataHandler;
        /// <summary>
        /// Settings sub-form for how rows are positioned. Its PositioningMode picks the branch
        /// taken in go, the error-fixing text and the result display, and its country supplies the
        /// background maps of a new layout.
        /// </summary>
        private frmPositionParameters _frmPositionParameters;
        /// <summary>
        /// Settings sub-form for the target ID. It decides whether a source column is mapped onto
        /// the layer's ID column before import or the IDs are numbered after it.
        /// </summary>
        private frmIdMatching _frmIdMatching;
        /// <summary>
        /// Settings sub-form for the layer's presentation, limited to symbol layers.
        /// setPresentation and createOrUpdateMap read its choices.
        /// </summary>
        private frmLayerDisplay _frmLayerDisplay;
        /// <summary>
        /// Swaps the contents of pnlParameters between the parameter view and the progress, result,
        /// map-creation and error-fixing panels. The button handlers ask it which panel is visible
        /// to decide what a click means.
        /// </summary>
        private PanelManager _panelManager;

        /// <summary>
        /// Guards DisposeAll, so a second call does nothing.
        /// </summary>
        private bool _disposed = false;
        /// <summary>
        /// Set only at the end of a successful go. finishImport commits and maps the layer only
        /// while this is true, so closing without a finished import skips both steps.
        /// </summary>
        private bool _importFinish = false;
        /// <summary>
        /// Set by go when there are no source columns; FormClosing then cancels a close requested
        /// with DialogResult.OK.
        /// </summary>
        private bool _cancelClose = false;

        /// <summary>
        /// Name of the source column that was mapped onto the ID column. formatGeocodedLayer
        /// renames the layer's ID column to it, and the empty default leaves that name unchanged.
        /// </summary>
        private string _idColumnName = "";
        /// <summary>
        /// Path handed to the data source selector when the form loads.
        /// </summary>
        private string _StartPath = "";
        
        #endregion variables

        #region Control generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the handler, panels and sub-forms are
            // released by DisposeAll from FormClosed.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel pnlParameters;
        private System.Windows.Forms.GroupBox grpBoxDestLayerPresentation;
        private System.Windows.Forms.Label lblDestLayerPresentation;
        private System.Windows.Forms.GroupBox grpBoxDestLayerID;
        private System.Windows.Forms.Label lblDestLayerId;
        private System.Windows.Forms.GroupBox grpBoxPositionParameters;
        private System.Windows.Forms.Label lblPositionParameters;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txtDestLayer;
        private System.Windows.Forms.Label lblDestLayer;
        /// <summary>
        /// Hidden until an import finishes. It then takes btnCancel's place and closes the form
        /// with DialogResult.OK.
        /// </summary>
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.GroupBox grbSeparator;
        private System.Windows.Forms.ToolTip toolTip1;
        /// <summary>
        /// Lets the user pick the source. It fills the DataHandler and raises DataSourceChanged and
        /// EncodingChanged, which this form handles.
        /// </summary>
        private DataSourceSelector dataSourceSelector1;
        private System.Windows.Forms.Button btnChangePositionParameters;
        private System.Windows.Forms.Button btnChangeDestLayerID;
        private System.Windows.Forms.Button btnChangeDestLayerPresentation;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTaskVisualizeLocations));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblDescription = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.pnlParameters = new System.Windows.Forms.Panel();
            this.grpBoxDestLayerPresentation = new System.Windows.Forms.GroupBox();
            this.btnChangeDestLayerPresentation = new System.Windows.Forms.Button();
            this.lblDestLayerPresentation = new System.Windows.Forms.Label();
            this.grpBoxDestLayerID = new System.Windows.Forms.GroupBox();
            this.btnChangeDestLayerID = new System.Windows.Forms.Button();
            this.lblDestLayerId = new System.Windows.Forms.Label();
            this.grpBoxPositionParameters = new System.Windows.Forms.GroupBox();
            this.btnChangePositionParameters = new System.Windows.Forms.Button();
            this.lblPositionParameters = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.dataSourceSelector1 = new SymeLor.GeoMarketing.QuickStart.DataSourceSelector();
            this.txtDestLayer = new System.Windows.Forms.TextBox();
            this.lblDestLayer = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.grbSeparator = new System.Windows.Forms.GroupBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel1.SuspendLayout();
            this.pnlParameters.SuspendLayout();
            this.grpBoxDestLayerPresentation.SuspendLayout();
            this.grpBoxDestLayerID.SuspendLayout();
            this.grpBoxPositionParameters.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.lblDescription);
            this.panel1.Controls.Add(this.panel2);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // lblDescription
            // 
            this.lblDescription.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.lblDescription, "lblDescription");
            this.lblDescription.Name = "lblDescription";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // pnlParameters
            // 
            this.pnlParameters.Controls.Add(this.grpBoxDestLayerPresentation);
            this.pnlParameters.Controls.Add(this.grpBoxDestLayerID);
            this.pnlParameters.Controls.Add(this.grpBoxPositionParameters);
            this.pnlParameters.Controls.Add(this.groupBox1);
            resources.ApplyResources(this.pnlParameters, "pnlParameters");
            this.pnlParameters.Name = "pnlParameters";
            // 
            // grpBoxDestLayerPresentation
            // 
            this.grpBoxDestLayerPresentation.Controls.Add(this.btnChangeDestLayerPresentation);
            this.grpBoxDestLayerPresentation.Controls.Add(this.lblDestLayerPresentation);
            resources.ApplyResources(this.grpBoxDestLayerPresentation, "grpBoxDestLayerPresentation");
            this.grpBoxDestLayerPresentation.Name = "grpBoxDestLayerPresentation";
            this.grpBoxDestLayerPresentation.TabStop = false;
            // 
            // btnChangeDestLayerPresentation
            // 
            resources.ApplyResources(this.btnChangeDestLayerPresentation, "btnChangeDestLayerPresentation");
            this.btnChangeDestLayerPresentation.Name = "btnChangeDestLayerPresentation";
            this.btnChangeDestLayerPresentation.UseVisualStyleBackColor = true;
            // 
            // lblDestLayerPresentation
            // 
            resources.ApplyResources(this.lblDestLayerPresentation, "lblDestLayerPresentation");
            this.lblDestLayerPresentation.Name = "lblDestLayerPresentation";
            // 
            // grpBoxDestLayerID
            // 
            this.grpBoxDestLayerID.Controls.Add(this.btnChangeDestLayerID);
            this.grpBoxDestLayerID.Controls.Add(this.lblDestLayerId);
            resources.ApplyResources(this.grpBoxDestLayerID, "grpBoxDestLayerID");
            this.grpBoxDestLayerID.Name = "grpBoxDestLayerID";
            this.grpBoxDestLayerID.TabStop = false;
            // 
            // btnChangeDestLayerID
            // 
            resources.ApplyResources(this.btnChangeDestLayerID, "btnChangeDestLayerID");
            this.btnChangeDestLayerID.Name = "btnChangeDestLayerID";
            this.btnChangeDestLayerID.UseVisualStyleBackColor = true;
            // 
            // lblDestLayerId
            // 
            resources.ApplyResources(this.lblDestLayerId, "lblDestLayerId");
            this.lblDestLayerId.Name = "lblDestLayerId";
            // 
            // grpBoxPositionParameters
            // 
            this.grpBoxPositionParameters.Controls.Add(this.btnChangePositionParameters);
            this.grpBoxPositionParameters.Controls.Add(this.lblPositionParameters);
            resources.ApplyResources(this.grpBoxPositionParameters, "grpBoxPositionParameters");
            this.grpBoxPositionParameters.Name = "grpBoxPositionParameters";
            this.grpBoxPositionParameters.TabStop = false;
            // 
            // btnChangePositionParameters
            // 
            resources.ApplyResources(this.btnChangePositionParameters, "btnChangePositionParameters");
            this.btnChangePositionParameters.Name = "btnChangePositionParameters";
            this.btnChangePositionParameters.UseVisualStyleBackColor = true;
            // 
            // lblPositionParameters
            // 
            resources.ApplyResources(this.lblPositionParameters, "lblPositionParameters");
            this.lblPositionParameters.Name = "lblPositionParameters";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.dataSourceSelector1);
            this.groupBox1.Controls.Add(this.txtDestLayer);
            this.groupBox1.Controls.Add(this.lblDestLayer);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // dataSourceSelector1
            // 
            resources.ApplyResources(this.dataSourceSelector1, "dataSourceSelector1");
            this.dataSourceSelector1.Name = "dataSourceSelector1";
            // 
            // txtDestLayer
            // 
            resources.ApplyResources(this.txtDestLayer, "txtDestLayer");
            this.txtDestLayer.Name = "txtDestLayer";
            // 
            // lblDestLayer
            // 
            resources.ApplyResources(this.lblDestLayer, "lblDestLayer");
            this.lblDestLayer.Name = "lblDestLayer";
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // grbSeparator
            // 
            resources.ApplyResources(this.grbSeparator, "grbSeparator");
            this.grbSeparator.Name = "grbSeparator";
            this.grbSeparator.TabStop = false;
            // 
            // frmTaskVisualizeLocations
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grbSeparator);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.pnlParameters);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Name = "frmTaskVisualizeLocations";
            this.panel1.ResumeLayout(false);
            this.pnlParameters.ResumeLayout(false);
            this.grpBoxDestLayerPresentation.ResumeLayout(false);
            this.grpBoxDestLayerID.ResumeLayout(false);
            this.grpBoxPositionParameters.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
		}

		#endregion

        #region properties

        /// <summary>
        /// Read only in the Load handler, so it has to be set before the form is shown to take
        /// effect.
        /// </summary>
        public string StartPath
        {
            get { return _StartPath; }
            set { _StartPath = value; }
        }

        /// <summary>
        /// Exposes the handler that holds the import state; it returns null after DisposeAll.
        /// </summary>
        public DataHandler DataHandler
        {
            get { return _dataHandler; }
        }

        /// <summary>
        /// PLZ-Match-Layer if the position mode is matching.
        /// </summary>
        public Layer PlzMatchLayer
        {
            // Delegates to the position sub-form on each call, the same lookup go uses to set the
            // match layer for postcode matching.
            get { return _frmPositionParameters.GetPlzMatchLayerFromCountryInfos(); }
        }

        /// <summary>
        /// These IImportSettings members forward the sub-forms' current values on every read, so
        /// they reflect what the user last confirmed there. This form is passed as the settings
        /// source to the sub-forms' InitDefault and to FixImportErrorsControl.Initialize.
        /// </summary>
        public PositioningMode PositioningMode
        {
            get { return _frmPositionParameters.PositioningMode; }
        }

        public CountryInfo SelectedCountry
        {
            get { return _frmPositionParameters.SelectedCountry; }
        }

        /// <summary>
        /// Could be 'Auto' as well, but then there would be no source column that is in 'SourceMatchColumn'
        /// </summary>
        public IdCreationType IdCreationType
        {
            // Read by go as well: SourceColumn maps the chosen column onto the layer's ID column
            // before import, and Auto numbers the IDs afterwards.
            get { return _frmIdMatching.IdCreationType; }
        }

        public SourceColumnWrapper SourceColumnAddressPlz
        {
            get { return _frmPositionParameters.SourceColumnAddressPlz; }
        }

        public SourceColumnWrapper SourceColumnAddressLocation
        {
            get { return _frmPositionParameters.SourceColumnAddressLocation; }
        }

        public SourceColumnWrapper SourceColumnAddressStreet
        {
            get { return _frmPositionParameters.SourceColumnAddressStreet; }
        }

        public SourceColumnWrapper SourceColumnCoordinateLong
        {
            get { return _frmPositionParameters.SourceColumnCoordinateLong; }
        }

        public SourceColumnWrapper SourceColumnCoordinateLat
        {
            get { return _frmPositionParameters.SourceColumnCoordinateLat; }
        }

        public SourceColumnWrapper SourceColumnPlz
        {
            get { return _frmPositionParameters.SourceColumnPlz; }
        }

        /// <summary>
        /// Nur für Dummklassenzugriff
        /// </summary>
        public string[][] PreviewData
        {
            // Forwards the selector's current preview rows.
            get { return dataSourceSelector1.PreviewData; }

        }


        #endregion properties

        #region constructors

		public frmTaskVisualizeLocations()
		{
            // InitializeComponent must run first, because every later step uses the designer
            // controls.
            InitializeComponent();

            initDialog();

            // Closing runs in two stages: FormClosing may veto the close or commit the import, and
            // FormClosed then releases everything through DisposeAll.
            this.FormClosing += new FormClosingEventHandler(Handle_frmTaskVisualizeLocations_FormClosing);
            this.FormClosed += new FormClosedEventHandler(Handle_frmVisualizePoints_FormClosed);
            this.Load += new EventHandler(frmTaskVisualizeLocations_Load);

            this.btnChangePositionParameters.Click += new EventHandler(Handle_btnChangePositionParameters_Click);
            this.btnChangeDestLayerID.Click += new EventHandler(Handle_btnChangeDestLayerID_Click);
            this.btnChangeDestLayerPresentation.Click += new EventHandler(Handle_btnChangeDestLayerPresentation_Click);
            this.btnOK.Click += new EventHandler(Handle_btnOK_Click);
            this.btnCancel.Click += new EventHandler(Handle_btnCancel_Click);
            this.btnClose.Click += new EventHandler(Handle_btnClose_Click);

            // The manager hosts its panels inside pnlParameters. The four extra panels are created
            // up front so that later SetPanelVisible calls and the ResultDisplayControl,
            // ImportProgressControl and FixImportErrorsControl accessors can use them.
            _panelManager = new PanelManager(this, pnlParameters);

            _panelManager.CreatePanel(PanelManager.PanelType.Import_Progress);
            _panelManager.CreatePanel(PanelManager.PanelType.Import_Result);
            _panelManager.CreatePanel(PanelManager.PanelType.Import_CreatingMap);
            _panelManager.CreatePanel(PanelManager.PanelType.Import_ErrorFixing);
            // The result panel's error details link switches the dialog to the error-fixing panel.
            _panelManager.ResultDisplayControl.ShowErrorDetailsClicked += new EventHandler(Handle_ResultDisplayControl_ShowErrorDetailsClicked);
            
            // Starts on the parameter panel, the only state in which OK starts an import and
            // Cancel closes the dialog.
            _panelManager.SetPanelVisible(PanelManager.PanelType.Parameters);
            

            // setDataSourceDefined(false, "") at the end of the constructor overrides this and
            // disables OK until a source is chosen.
            btnOK.Enabled = true;
            btnClose.Visible = false;

            lblPositionParameters.Text = "";

            //create project-based objects
            _dataHandler = new DataHandler(QuickStartManager.RegioApplication.Project, this);
            // The geocoding quality levels are read from the task settings once, at construction.
            _dataHandler.CityQuality = TaskSettings.GeocodeCityQuality;
            _dataHandler.StreetQuality = TaskSettings.GeocodeStreetQuality;

            // The sub-forms are built once and kept for the dialog's lifetime, so
            // ShowAtLastLocation reopens them with their last values. DisposeAll disposes them.
            _frmPositionParameters = new frmPositionParameters();
            _frmIdMatching = new frmIdMatching();
            _frmLayerDisplay = new frmLayerDisplay();
            // Restricts the presentation sub-form to symbol layer options, which fits the point
            // layer the import creates.
            _frmLayerDisplay.TargetLayerType = LayerType.Symbol;

            // The selector writes the chosen source into the same DataHandler that the button
            // handlers and go read.
            dataSourceSelector1.Initialize(_dataHandler, DataTransferMode.TU_TO_PROJECT);
            dataSourceSelector1.DataSourceChanged += new EventHandler(Handle_dataSourceSelector1_DataSourceChanged);
            dataSourceSelector1.EncodingChanged += new EventHandler(Handle_dataSourceSelector1_EncodingChanged);

            // No source is chosen yet, so the parameter groups and OK are disabled and the target
            // layer name is cleared.
            setDataSourceDefined(false, "");
        }
    
        #endregion constructors

        #region init

        /// <summary>
        /// Sets the window flags, the help topic and the localized button captions. It runs right
        /// after InitializeComponent, so these captions replace the ones from the resources.
        /// </summary>
        private void initDialog()
        {
            this.ShowInTaskbar = false;
            this.HelpTopic = "TaskVisualizeLocations.htm";

            btnOK.Text = QuickStartTools.GetGuiString("ButtonText_OK");
            btnCancel.Text = QuickStartTools.GetGuiString("ButtonText_Cancel");
            btnClose.Text = QuickStartTools.GetGuiString("ButtonText_Close");
        }

        #endregion init

        #region event handlers

        /// <summary>
        /// startet die quelldaten dateiauswahl nach wie die vorhandenen parameter im form
        /// öffnen des formularen
        /// </summary>
        private void frmTaskVisualizeLocations_Load(object sender, EventArgs e)
        {
            // Runs at Load rather than in the constructor, so a StartPath set after construction
            // is used.
            this.dataSourceSelector1.InitFrom(_StartPath);
        }

        #endregion

        #region methods

        /// <summary>
        /// Releases all resources used by the object.
        /// </summary>
        public void DisposeAll()
        {
            // Aborts the handler's import and closes its connection before dropping the reference,
            // then releases the panels and the three sub-forms.
            if(!_disposed)
            {
                _dataHandler.Abort();
                _dataHandler.CloseConnection();
                _dataHandler = null;

                _panelManager.DisposeAll();

                _frmPositionParameters.Dispose();
                _frmIdMatching.Dispose();
                _frmLayerDisplay.Dispose();

                _disposed = true;
            }
        }    

        #endregion methods

        #region event handlers

        private void Handle_btnOK_Click(object sender, EventArgs e)
        {
            // OK starts an import only from the parameter panel; a click while the progress or
            // result panel is showing is ignored.
            if (_panelManager.IsPanelVisible(PanelManager.PanelType.Parameters))	
            {
                this.go(); //import aktion
            }
            
            
        }

		private void Handle_btnCancel_Click(object sender, EventArgs e)
		{
            // During an import, Cancel only sets the handler's Cancelled flag, and go returns to
            // the parameter panel when Execute reports ErrorUserInterrupt. On any other panel than
            // these two, Cancel does nothing.
            if (_panelManager.IsPanelVisible(PanelManager.PanelType.Import_Progress))
            {
                _dataHandler.Cancelled = true;
            }
            else if (_panelManager.IsPanelVisible(PanelManager.PanelType.Parameters))
            {
                DialogResult = DialogResult.Cancel;
            }
        }

		/// <summary>
		/// Closing with OK leads into FormClosing, which commits the finished import and creates or
		/// updates the map.
		/// </summary>
		private void Handle_btnClose_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The sub-forms work on the source columns, so none opens until a source with at least one
        /// column is loaded.
        /// </summary>
        private void Handle_btnChangePositionParameters_Click(object sender, EventArgs e)
        {
            if (_dataHandler.SourceColumns == null || _dataHandler.SourceColumns.Length == 0)
            {
                return;
            }

            // Places the sub-form 5 pixels right of this dialog and centres it vertically on the
            // button. A button at screen Y 400 and a 300-pixel-high sub-form give Y 250.
            int x = this.Location.X + this.Width + 5;
            Point p = this.grpBoxPositionParameters.PointToScreen(this.btnChangePositionParameters.Location);
            int y = p.Y - _frmPositionParameters.Height / 2;

            // The label changes only on OK; a cancelled sub-form keeps the old description.
            if (_frmPositionParameters.ShowAtLastLocation(this, new Point(x, y)) == DialogResult.OK)
            {
                lblPositionParameters.Text = _frmPositionParameters.SettingsDescription;
            }
        }

        private void Handle_btnChangeDestLayerID_Click(object sender, EventArgs e)
        {
            if (_dataHandler.SourceColumns == null || _dataHandler.SourceColumns.Length == 0)
            {
                return;
            }

            // Same placement as the position sub-form, centred on the ID button.
            int x = this.Location.X + this.Width + 5;
            Point p = this.grpBoxDestLayerID.PointToScreen(this.btnChangeDestLayerID.Location);
            int y = p.Y - _frmIdMatching.Height / 2;

            if (_frmIdMatching.ShowAtLastLocation(this, new Point(x, y)) == DialogResult.OK)
            {
                lblDestLayerId.Text = _frmIdMatching.SettingsDescription;
            }

        }

        private void Handle_btnChangeDestLayerPresentation_Click(object sender, EventArgs e)
        {
            if (_dataHandler.SourceColumns == null || _dataHandler.SourceColumns.Length == 0)
            {
                return;
            }

            // The presentation sub-form instead opens just above its button, shifted 10 pixels
            // left. A button at screen (600, 500) with a 200-pixel-high form gives (590, 300).
            Point p = this.grpBoxDestLayerPresentation.PointToScreen(this.btnChangeDestLayerPresentation.Location);
            int x = p.X - 10;
            int y = p.Y - _frmLayerDisplay.Height;

            if (_frmLayerDisplay.ShowAtLastLocation(this, new Point(x, y)) == DialogResult.OK)
            {
                lblDestLayerPresentation.Text = _frmLayerDisplay.SettingsDescription;
            }

        }

        /// <summary>
        /// A close with OK after go found no source columns is blocked. Every other close runs
        /// finishImport, and an exception from it is reported rather than stopping the close.
        /// </summary>
        private void Handle_frmTaskVisualizeLocations_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_cancelClose && DialogResult == DialogResult.OK)
            {
                e.Cancel = true;
            }
            else
            {
                try
                {
                    // finishImport does work only after a successful go, so cancelling from the
                    // parameter panel commits nothing.
                    this.finishImport();
                }
                catch (Exception ex)
                {
                    GuiComponentAccessor.HandleUnexpectedException(this, ex);
                }
            }
                  
        }

        private void Handle_frmVisualizePoints_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                 // Runs after FormClosing has finished committing, so the handler is still
                 // available there.
                 DisposeAll();
                
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }


        private void Handle_ResultDisplayControl_ShowErrorDetailsClicked(object sender, EventArgs e)
        {
            try
            {
                // Switches to the error-fixing panel and sets the description for the positioning
                // mode; any failure here is ignored.
                _panelManager.SetPanelVisible(PanelManager.PanelType.Import_ErrorFixing);
                this.setDescriptionLabelForErrorFixing();
            }
            catch { }
        }

        /// <summary>
        /// if the data selector changed the default name for the new map
        /// layer will change too
        /// </summary>
        private void Handle_dataSourceSelector1_DataSourceChanged(object sender, EventArgs e)
        {
            // The selector has gone back to no source, so everything is disabled again and the
            // sub-form defaults are skipped.
            if (_dataHandler.DataSourceType == DataSourceType.Undefined)
            {
                setDataSourceDefined(false, "");
                return;
            }

            // All three sub-forms are reinitialized for the new source, replacing earlier choices,
            // and their summaries are shown.
            _frmPositionParameters.InitDefault(this);
            _frmIdMatching.InitDefault(this);
            _frmLayerDisplay.InitDefault(_dataHandler);

            lblPositionParameters.Text = _frmPositionParameters.SettingsDescription;
            lblDestLayerId.Text = _frmIdMatching.SettingsDescription;
            lblDestLayerPresentation.Text = _frmLayerDisplay.SettingsDescription;

            // Enables the parameter groups and derives the default layer name from the source file
            // name.
            setDataSourceDefined(true, _dataHandler.DataSourceFileName);
        }

        private void Handle_dataSourceSelector1_EncodingChanged(object sender, EventArgs e)
        {
            // Column headers depend on the text encoding, so each sub-form reloads them and its
            // summary label is refreshed.
            _frmPositionParameters.RefreshColumnHeaders();
            lblPositionParameters.Text = _frmPositionParameters.SettingsDescription;

            _frmIdMatching.RefreshColumnHeaders();
            lblDestLayerId.Text = _frmIdMatching.SettingsDescription;

            _frmLayerDisplay.RefreshColumnHeaders();
            lblDestLayerPresentation.Text = _frmLayerDisplay.SettingsDescription;
        }

        #endregion event handlers

        #region workflow

        /// <summary>
        /// Toggles every parameter control and OK together, so OK is enabled only while a source is
        /// defined.
        /// </summary>
        private void setDataSourceDefined(bool defined, string fileName)
        {
            lblDestLayer.Enabled = defined;
            txtDestLayer.Enabled = defined;

            grpBoxPositionParameters.Enabled = defined;
            grpBoxDestLayerID.Enabled = defined;
            grpBoxDestLayerPresentation.Enabled = defined;
            btnOK.Enabled = defined;

            lblPositionParameters.Visible = defined;
            lblDestLayerId.Visible = defined;
            lblDestLayerPresentation.Visible = defined;

            if (defined)
            {
                // An empty file name falls back to the localized default layer name.
                if (String.IsNullOrEmpty(fileName))
                {
                    txtDestLayer.Text = QuickStartTools.GetLocalString("DefaultLocationLayername");
                }
                else
                {
                    txtDestLayer.Text = QuickStartManager.CreateDefaultTargetLayerName(fileName);
                }
            }
            else
            {
                txtDestLayer.Text = "";
            }
        }

        /// <summary>
        /// Runs the whole import on the UI thread: it checks the source, builds column matchings,
        /// sets the positioning and import options, calls Execute and shows the result. Any
        /// exception aborts the handler and returns to the parameter panel.
        /// </summary>
        private void go()
        {
            try
            {
                // With no source columns nothing is imported, and _cancelClose keeps a following
                // OK close from shutting the dialog.
                if (_dataHandler.SourceColumns == null || _dataHandler.SourceColumns.Length == 0)
                {
                    _cancelClose = true;
                    return;
                }
                else
                {
                    _cancelClose = false;
                }

                // Runs before the ID mapping below, which reads GeocodeLayer's ID column.
                _dataHandler.SetNewPointLayer(txtDestLayer.Text);

                // Starts from each source column's own ImportColumnMatching, one entry per column
                // in source order.
                ImportColumnMatching[] matching = new ImportColumnMatching[_dataHandler.SourceColumns.Length];
                for (int n = 0; n < _dataHandler.SourceColumns.Length; n++)
                {
                    matching[n] = _dataHandler.SourceColumns[n].ColumnConfig;
                }

                //ID
                if (_frmIdMatching.IdCreationType == IdCreationType.SourceColumn)
                {
                    // Finds the entry whose source index equals the chosen ID column and retargets
                    // it to the layer's ID column key, name and type. Only the first match is
                    // changed, and if nothing matches, no source column feeds the ID.
                    for (int n = 0; n < matching.Length; n++)
                    {
                        if (matching[n].SourceColumnIndex == _frmIdMatching.SourceMatchColumn.ColumnConfig.SourceColumnIndex)
                        {
                            matching[n].TargetColumnKey = _dataHandler.GeocodeLayer.IdColumn.Key;
                            matching[n].TargetColumnName = _dataHandler.GeocodeLayer.IdColumn.Name;
                            matching[n].TargetColumnType = _dataHandler.GeocodeLayer.IdColumn.Type;

                            // Kept so that formatGeocodedLayer can rename the ID column after the
                            // source column.
                            _idColumnName = _frmIdMatching.SourceMatchColumn.SourceColumnName;
                            break;
                        }
                    }
                }

                _dataHandler.Matching = matching;

                //position
                if (_frmPositionParameters.PositioningMode == PositioningMode.PlzMatching)
                {
                    // Postcode matching compares rows with the country's postcode layer through
                    // that layer's ID column, which is described as an Overwrite matching with
                    // index -1.
                    _dataHandler.GeocodeType = SymeLor.GeoMarketing.Gui.Wizard.GeocodeType.Match;
                    _dataHandler.MatchLayer = _frmPositionParameters.GetPlzMatchLayerFromCountryInfos();

                    Column layerMatchColumn = _dataHandler.MatchLayer.IdColumn;
                    _dataHandler.LayerMatchColumn = new ImportColumnMatching(
                        layerMatchColumn.Name,
                        layerMatchColumn.Key,
                        layerMatchColumn.Name,
                        layerMatchColumn.Type,
                        ColumnImportAction.Overwrite,
                        -1,
                        false,
                        null);

                    // The postcode source column chosen in the sub-form is the value compared with
                    // that ID.
                    _dataHandler.SourceStartMatchColumn = _frmPositionParameters.SourceColumnPlz;

                    _dataHandler.UseAdditionalMatchings = _dataHandler.MatchLayer.SupportsAdditionalMatchings;
                }
                else if (_frmPositionParameters.PositioningMode == PositioningMode.Coordinates)
                {
                    // Coordinates mode: the longitude column is the X source and the latitude
                    // column the Y source.
                    _dataHandler.GeocodeType = SymeLor.GeoMarketing.Gui.Wizard.GeocodeType.Coordinates;
                    _dataHandler.SourceStartXColumn = _frmPositionParameters.SourceColumnCoordinateLong;
                    _dataHandler.SourceStartYColumn = _frmPositionParameters.SourceColumnCoordinateLat;
                }
                else if (_frmPositionParameters.PositioningMode == PositioningMode.Address)
                {
                    // Address mode: the zip, city and street columns feed the selected country's
                    // geocoder, the only locator given, and the geocoded address is saved in the
                    // layer.
                    _dataHandler.GeocodeType = SymeLor.GeoMarketing.Gui.Wizard.GeocodeType.Address;
                    _dataHandler.SourceStartZip = _frmPositionParameters.SourceColumnAddressPlz;
                    _dataHandler.SourceStartCity = _frmPositionParameters.SourceColumnAddressLocation;
                    _dataHandler.SourceStartStreet = _frmPositionParameters.SourceColumnAddressStreet;
                    _dataHandler.Geocoders = new IAddressLocator[] { _frmPositionParameters.SelectedCountry.GeoCoder };
                    _dataHandler.SaveGCAddressInLayer = true;
                }

                //import attribute
                _dataHandler.ShowErrorListAfterImport = false; //error display is shown directly after import
                _dataHandler.SaveOnlySourceDataToErrorFile = true; //geocode.db for error editing
                // Exact matching with nothing skipped, so unmatched rows and rows with format
                // errors are not dropped; their counts come back as NotFoundRowCount and
                // FormatErrorCount.
                _dataHandler.MatchType = LayerImportMatching.Exact;
                _dataHandler.SkipUnmatched = false;
                _dataHandler.SkipFormatError = false;
                // Values are compared as text only when the position sub-form's compare type is
                // Text.
                _dataHandler.CompareAsText = (_frmPositionParameters.CompareType == ImportCompareType.Text);
                _dataHandler.CutDigits = 0;
                _dataHandler.SaveQualityInLayer = false;
                // The handler does not put the layer into the active map; createOrUpdateMap does
                // that after the commit.
                _dataHandler.InsertGeocodedLayerIntoActiveMap = false;
                _dataHandler.UpdateOnGeocode = true;

                // Both timestamp columns use the same key string and get localized names.
                _dataHandler.CreateTimestampColumns = true;
                _dataHandler.CreateTimestampColumnKey = "-2147483648";
                _dataHandler.CreateTimestampColumnName = QuickStartTools.GetLocalString("DefaultTimestampColumnName_Create");
                _dataHandler.UpdateTimestampColumnKey = "-2147483648";
                _dataHandler.UpdateTimestampColumnName = QuickStartTools.GetLocalString("DefaultTimestampColumnName_Update");

                // The progress control is attached only while Execute runs; the finally removes it
                // even if Execute throws.
                _panelManager.ImportProgressControl.DescriptionText = QuickStartTools.GetLocalString("InfoText_Progress_Geocoding");
                _dataHandler.AddExternalImportProgress(_panelManager.ImportProgressControl);

                // Shows the progress panel and blocks a second start before the synchronous
                // Execute.
                _panelManager.SetPanelVisible(PanelManager.PanelType.Import_Progress);
                btnOK.Enabled = false;

                string result = "";
                try
                {
                    result = _dataHandler.Execute();
                }
                finally
                {
                    _dataHandler.RemoveExternalImportProgress();
                }

                //user interrupt
                if (result == "ErrorUserInterrupt")
                {
                    // The user cancelled: the partial import is discarded and the parameters can
                    // be changed for another try.
                    _dataHandler.Abort();
                    _panelManager.SetPanelVisible(PanelManager.PanelType.Parameters);
                    btnOK.Enabled = true;
                    return;
                }

                //nicht erfolgreich
                if (result != "ImportFinished")
                {
                    // Any result other than ImportFinished is a failure: abort, show the generic
                    // error message and return to the parameters.
                    _dataHandler.Abort();
                    MessageBox.Show(QuickStartTools.GetLocalString("Msg_Error"));
                    btnOK.Enabled = true;
                    _panelManager.SetPanelVisible(PanelManager.PanelType.Parameters);
                    return;
                }

                //Wenn standardmäßig generiert wird, so wird bei Auto PLZ-Matching nun
                //die ID genommen die die Standard-ID des Ziels ist.
                //Hier jetzt das Feld neu befüllen. Ist zwar ein hack, aber man darf
                //die geocode.db von außen nicht schreiben und ich will das subklassing hier nicht
                if (_frmIdMatching.IdCreationType == IdCreationType.Auto)
                {
                    // Auto IDs number the geocoded rows in object order, so a layer with 4 objects
                    // gets the text IDs 1 to 4.
                    int targetIdIndex = _dataHandler.GeocodeLayer.IdColumnIndex;
                    for (int n = 0; n < _dataHandler.GeocodeLayer.ObjectCount; n++)
                    {
                        _dataHandler.GeocodeLayer.SetValue(n, targetIdIndex, (n + 1).ToString());
                    }
                }

                //create metadata for case the data should be exported
                QuickStartTools.SaveLastImportAsLayerMetadata(_dataHandler, _dataHandler.GeocodeLayer);

                // When the country has a postcode layer, the new layer takes that layer's default
                // projection.
                if (_frmPositionParameters.SelectedCountry != null && _frmPositionParameters.SelectedCountry.MatchPostCodeLayer != null)
                {
                    _dataHandler.GeocodeLayer.DefaultProjection = _frmPositionParameters.SelectedCountry.MatchPostCodeLayer.DefaultProjection;
                }

                //result
                int notmatchCount = _dataHandler.NotFoundRowCount + _dataHandler.FormatErrorCount;
                // Rows not found and rows with format errors both count as not matched. For
                // example, 90 matched, 7 not found and 3 format errors show 90 against 10.
                int matchCount = _dataHandler.MatchedRowCount;

                if (notmatchCount > 0)
                {
                    // The error-fixing panel is prepared only when there is something to fix.
                    _panelManager.FixImportErrorsControl.Initialize(this);

                }
                _panelManager.ResultDisplayControl.InitializeGeocode(_frmPositionParameters.PositioningMode, matchCount, notmatchCount);
                _panelManager.SetPanelVisible(PanelManager.PanelType.Import_Result);

                // Result state: OK and Cancel are hidden and Close takes Cancel's position.
                // Whether the user clicks Close or closes the window, FormClosing runs
                // finishImport.
                btnOK.Visible = false;
                btnCancel.Visible = false;
                btnClose.Visible = true;

                btnClose.Location = btnCancel.Location;

                _importFinish = true;
                
            }

            catch (Exception ex)
            {
                // A thrown exception is handled like a failed import: the handler aborts, the
                // parameters come back and the exception is reported.
                _dataHandler.Abort();
                _panelManager.SetPanelVisible(PanelManager.PanelType.Parameters);
                btnOK.Enabled = true;
                
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private void finishImport()
        {

            // Runs in this order: pending error fixes are applied, the ID column is renamed and
            // the widths set, the handler commits, and only then is the committed layer put on a
            // map.
            if (_importFinish)
            {
                _panelManager.FixImportErrorsControl.FinishImport();
                this.formatGeocodedLayer();
                _dataHandler.Commit();
                this.createOrUpdateMap();
            }
        }
        
        private void formatGeocodedLayer()
        {
            try
            {
                // Only a source-column ID renames the layer's ID column; with Auto it keeps the
                // default name.
                if (_idColumnName != "")
                {
                    _dataHandler.GeocodeLayer.IdColumn.Name = _idColumnName;
                }

                QuickStartTools.AdjustColumnWidths(_dataHandler.GeocodeLayer, this);
            }
            catch (Exception e)
            {
                // Errors are reported here, so the commit in finishImport still runs.
                GuiComponentAccessor.HandleUnexpectedException(this, e);
            }
        }

        /// <summary>
        /// does pretty much what would happen of selecting a presentation via the
        /// presentation dialog
        /// </summary>
        private void setPresentation(MapLayer newLayer)
        {
            // The first palette symbol is the template for the symbols below. With an empty
            // palette, new default symbols are used and the Individual case sets no symbol.
            Collection<RgSymbol> symbols = GuiComponentAccessor.Instance.GetPaletteSymbols();
            RgSymbol mainSymbol = null;
            if (symbols.Count >= 1) mainSymbol = symbols[0];

            if (_frmLayerDisplay.PresentationType == PresentationType.Individual)
            {
                if (mainSymbol != null)
                {
                    mainSymbol.Size = 2.5f;
                    newLayer.Presentations.Individual.SetSymbol(-3, mainSymbol, AttributeUpdateType.All);
                }
                newLayer.Presentations.Individual.Activate();
            }
            else if (_frmLayerDisplay.PresentationType == PresentationType.Data)
            {
                // Maps the column chosen in the sub-form to the imported layer column; if none is
                // found, no data presentation is set.
                Column presentationColumn = QuickStartTools.FindImportedColumn(_frmLayerDisplay.SourcePresentationColumn, newLayer);

                if (presentationColumn != null && _frmLayerDisplay.PresentationColumnValueType == ColumnValueType.Values)
                {
                    // Five classes with sizes from 1 to 5 and colours running green, yellow, red.
                    int symbolCount = 5;
                    const int symbolMinSize = 1;
                    const int symbolMaxSize = 5;

                    SimplePresentationDescription desc = newLayer.Presentations.Symbol.GetDescription();
                    Color[] symbolColors = Tools.CalculateColorGradient(Color.Green, Color.Yellow, Color.Red, symbolCount, ColorGradientCalcMode.LinearHSVLight);
                    float[] symbolSizes = this.calcSymbolSizes(symbolMinSize, symbolMaxSize, symbolCount);

                    Range[] ranges = new Range[symbolCount];
                    for (int n = 0; n < symbolCount; n++)
                    {
                        ranges[n] = new Range();

                        // Each range gets its own copy of the template symbol, so size and colour
                        // can differ per class.
                        RgSymbol newSymbol = (mainSymbol != null) ? (RgSymbol)mainSymbol.Clone() : new RgSymbol();
                        newSymbol.UsesVariableColor = true;
                        newSymbol.UsesOriginalColor = false;
                        newSymbol.Size = symbolSizes[n];
                        newSymbol.Color = symbolColors[n];

                        ranges[n].Symbol = newSymbol;
                    }

                    // CreateRanges fills the five ranges from the column's values at equal
                    // distances with lower-inclusive bounds. The description then gets MinMax
                    // bounds, the ranges and the column key before Initialize and Activate.
                    newLayer.CreateRanges(presentationColumn.Key, RangeCalcMode.EqualDistance, RangeBoundsMode.GreaterEqualA_SmallerB, ranges);
                    desc.RangeBoundsMode = RangeBoundsMode.MinMax;
                    desc.Ranges = ranges;
                    desc.ColumnKey = presentationColumn.Key;

                    newLayer.Presentations.Symbol.Initialize(desc);
                    newLayer.Presentations.Symbol.Activate();


                }
                else if (presentationColumn != null && _frmLayerDisplay.PresentationColumnValueType == ColumnValueType.Categories)
                {
                    bool numericConversionCheck;
                    CharacteristicsPresentationDescription desc = newLayer.Presentations.Characteristics.GetDescription();
                    // Each characteristic value read from the column gets a template copy at size
                    // 2.5 with a colour from the same gradient, so three values give three colours
                    // from green to red.
                    desc.Values = newLayer.GetCharacteristicValues(presentationColumn.Key, 500, true, out numericConversionCheck);

                    RgSymbol[] symbols2 = new RgSymbol[desc.Values.Length];
                    Color[] symbolColors = Tools.CalculateColorGradient(Color.Green, Color.Yellow, Color.Red, desc.Values.Length, ColorGradientCalcMode.LinearHSVLight);
                    for (int n = 0; n < desc.Values.Length; n++)
                    {
                        symbols2[n] = (mainSymbol != null) ? (RgSymbol)mainSymbol.Clone() : new RgSymbol();
                        symbols2[n].UsesVariableColor = true;
                        symbols2[n].UsesOriginalColor = false;
                        symbols2[n].Size = 2.5f;
                        symbols2[n].Color = symbolColors[n];
                    }

                    desc.ColumnKey = presentationColumn.Key;
                    desc.Symbols = symbols2;

                    newLayer.Presentations.Characteristics.Initialize(desc);
                    newLayer.Presentations.Characteristics.Activate();
                }
            }
            else if (_frmLayerDisplay.PresentationType == PresentationType.Charts)
            {
                Column[] cols = QuickStartTools.FindImportedColumns(_frmLayerDisplay.SourceChartColumns, newLayer);
                // A pie chart needs at least two columns; if fewer are found in the layer, no
                // chart presentation is set.
                if (cols != null && cols.Length >= 2)
                {
                    string[] colKeys = new string[cols.Length];
                    for (int n = 0; n < cols.Length; n++)
                    {
                        colKeys[n] = cols[n].Key;
                    }

                    ChartPresentationDescription desc = newLayer.Presentations.Charts.GetDescription();
                    Color[] symbolColors = Tools.CalculateColorGradient(Color.Green, Color.Yellow, Color.Red, colKeys.Length, ColorGradientCalcMode.LinearHSVLight);

                    RgBrush[] brushes = new RgBrush[colKeys.Length];
                    for (int n = 0; n < brushes.Length; n++)
                    {
                        brushes[n] = new RgBrush(symbolColors[n]);
                    }

                    // Only the first chart description is filled: a centred pie of relative shares
                    // with a maximum size of 10, and one brush per column coloured green to red in
                    // column order.
                    desc.ChartDescriptions[0].Alignment = ContentAlignment.MiddleCenter;
                    desc.ChartDescriptions[0].ColumnKeys = colKeys;
                    desc.ChartDescriptions[0].Brushes = brushes;
                    desc.ChartDescriptions[0].CompareType = ChartCompareType.Relative;
                    desc.ChartDescriptions[0].DrawBase = true;
                    desc.ChartDescriptions[0].DrawYAxis = false;
                    desc.ChartDescriptions[0].MaximumChartSize = 10;
                    desc.ChartDescriptions[0].Type = ChartType.Pie;
                    desc.DrawObjectOutlines = true;
                    desc.UseDefaultLegendItemStrings = true;

                    newLayer.HasConstantSymbols = true;
                    newLayer.Presentations.Charts.Initialize(desc);
                    newLayer.Presentations.Charts.Activate();
                }
                
            }
        }

        /// <summary>
        /// Spreads count sizes upward from minSize in steps of (maxSize - minSize) / count and sets
        /// the last size to exactly maxSize. With 1, 5 and 5 the step is 0.8, giving 1, 1.8, 2.6,
        /// 3.4 and 5. With count 1 the loop does not run and the single size is maxSize.
        /// </summary>
        private float[] calcSymbolSizes(int minSize, int maxSize, int count)
        {
            float[] sizes = new float[count];
            float step = ((float)maxSize - (float)minSize) / (float)count;

            for (int n = 0; n < count - 1; n++)
            {
                sizes[n] = minSize + n * step;
            }

            sizes[count - 1] = maxSize;

            return sizes;
        }

        /// <summary>
        /// creates a map in the current project or adds the layer to the active map so
        /// that the user sees what he just imported
        /// </summary>
        private void createOrUpdateMap()
        {
            // Every exception inside is reported, so a map failure does not undo the commit that
            // has already run.
            try
            {
                int matches = _dataHandler.MatchedRowCount;
                // Nothing goes on a map when no row was geocoded or the sub-form chose NoDisplay.
                if (matches > 0)   //nur wenn was geokodiert wurde
                {
                    if (_frmLayerDisplay.PresentationType != PresentationType.NoDisplay)
                    {
                        MapLayer newLayer = null;
                        Layout newLayout = null;
                        // With an active map, the layer is added to it and made its work layer;
                        // without one, a new layout with a map is created.
                        Map activeMap = GuiComponentAccessor.Instance.ActivatedMap;
                        bool success = true;

                        //vorhandene Karte
                        if (activeMap != null)
                        {
                            Layout lay = activeMap.Layout;
                            // Insertion, presentation and save run inside a layout transaction. On
                            // an error the exception is reported and RollbackTransaction is
                            // called, and the finally always calls CommitTransaction and brings
                            // the new layer into view.
                            lay.StartTransaction("TA_AddMapLayer");
                            try
                            {
                                newLayer = activeMap.InsertSorted(_dataHandler.GeocodeLayer);
                                activeMap.WorkLayer = newLayer;
                                this.setPresentation(newLayer);
                                lay.Save();
                            }
                            catch (Exception x)
                            {
                                GuiComponentAccessor.HandleUnexpectedException(this, x);
                                lay.RollbackTransaction();
                            }

                            finally
                            {
                                lay.CommitTransaction();
                                GuiComponentAccessor.Instance.BringMapElementIntoView(newLayer);
                            }

                        }
                        else //neue Karte erstellen
                        {
                            // Disables Close and shows the map-creation panel; DoEvents lets the
                            // panel paint before the blocking layout work.
                            btnClose.Enabled = false;
                            _panelManager.SetPanelVisible(PanelManager.PanelType.Import_CreatingMap);
                            this.setDescriptionLabelForCreateMap();
                            Application.DoEvents();

                            // The layout name is the localized default with the layer name in
                            // brackets, for example "Map (Stores)" for a default of Map and a
                            // layer named Stores.
                            string mapName = QuickStartTools.GetGuiString("DefaultLayoutName") + " (" + _dataHandler.GeocodeLayer.Name + ")";
                            newLayout = QuickStartManager.RegioApplication.Project.NewLayout(mapName, null, QuickStartManager.RegioApplication.Settings.DefaultLayoutSize, QuickStartManager.RegioApplication.Settings.UseDefaultTemplates); ;
                            // The layout is loaded so it can be edited, and the finally closes it
                            // again.
                            QuickStartManager.RegioApplication.Project.LoadResource(newLayout);

                            newLayout.StartTransaction("");
                            try
                            {
                                Map newMap = null;
                                // Uses the template's first map if there is one; otherwise it adds
                                // a map to the first page, inset 500 from each edge. A section of
                                // 21000 by 29700 gives the rectangle (500, 29200, 20500, 500).
                                if (newLayout.AllMaps != null && newLayout.AllMaps.Length > 0)
                                {
                                    newMap = newLayout.AllMaps[0];
                                }
                                else
                                {
                                    newMap = newLayout.GetFirstPage().AddMap(new RECTANGLE(500, newLayout.GetFirstPage().Section.Height - 500, newLayout.GetFirstPage().Section.Width - 500, 500), null);
                                }

                                //Hintergrundlayer der neuen Karte hinzufügen
                                if (_frmPositionParameters.SelectedCountry != null && _frmPositionParameters.SelectedCountry.BackgroundProject != null)
                                {
                                    // The country's background maps go in first, then the geocoded
                                    // layer, each through InsertSorted.
                                    foreach (BackgroundMap bgLayer in _frmPositionParameters.SelectedCountry.BackgroundProject.BackgroundMaps)
                                    {
                                        newMap.InsertSorted(bgLayer);
                                    }
                                }


                                newLayer = newMap.InsertSorted(_dataHandler.GeocodeLayer);
                                this.setPresentation(newLayer);

                                newLayout.Save();


                            }
                            catch (Exception x)
                            {
                                GuiComponentAccessor.HandleUnexpectedException(this, x);
                                newLayout.RollbackTransaction();
                                // A failure skips showing and activating the layout below.
                                success = false;
                            }

                            finally
                            {
                                // CommitTransaction and CloseResource run even after a failure, so
                                // the layout is always released.
                                newLayout.CommitTransaction();
                                QuickStartManager.RegioApplication.Project.CloseResource(newLayout);
                            }

                            if (success)
                            {
                                // Shows the layout and activates the first element of its first
                                // page as the map; if that element is not a Map, the activated map
                                // is set to null.
                                GuiComponentAccessor.Instance.SetResourceVisible(newLayout, true);
                                GuiComponentAccessor.Instance.ActivatedMap = newLayout.GetFirstPage().Element(0) as Map;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }


        }

        /// <summary>
        /// Picks the error-fixing description for the positioning mode; any other mode leaves the
        /// label unchanged.
        /// </summary>
        private void setDescriptionLabelForErrorFixing()
        {
            if (_frmPositionParameters.PositioningMode == PositioningMode.Address)
            {
                lblDescription.Text = QuickStartTools.GetLocalString("InfoText_GeocodeErrorFixing_Address");
            }
            else if (_frmPositionParameters.PositioningMode == PositioningMode.PlzMatching)
            {
                lblDescription.Text = QuickStartTools.GetLocalString("InfoText_GeocodeErrorFixing_Plz");
            }
            else if (_frmPositionParameters.PositioningMode == PositioningMode.Coordinates)
            {
                lblDescription.Text = QuickStartTools.GetLocalString("InfoText_GeocodeErrorFixing_Coordinates");
            }
        }

        private void setDescriptionLabelForCreateMap()
        {
            // Shown on the map-creation panel while the new layout is built.
            lblDescription.Text = QuickStartTools.GetLocalString("InfoText_ImportFinish");
        }
        #endregion workflow

	}
}
