/*
 * Builds a panel of six analysis-task buttons. Each button starts one QuickStartManager task when
 * clicked. The constructor runs a fixed sequence: InitializeComponent builds the controls from
 * resources with German default descriptions, the click handlers and the two project events are
 * wired, initStrings swaps in localized descriptions, initFeatures sets visibility from
 * FeatureManager, and setOpenProjectState(false) disables the buttons. Visibility is decided only
 * once, in initFeatures, while Enabled keeps following the shared application's ProjectLoaded and
 * ProjectClosed events. Dispose removes those event subscriptions again.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.QuickStart
{
    /// <summary>
    /// Auswahl Analyseschritt
    /// </summary>
    class SelectReportControl : UserControl
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The task buttons are created in InitializeComponent and each is wired to one click
        /// handler in the constructor. initFeatures decides whether a button is visible, and
        /// setOpenProjectState decides whether it is enabled.
        /// </summary>
        private ExtendedUltraButton btnCalcGrowthOptions;
        private ExtendedUltraButton btnLocationRanking;
        private ExtendedUltraButton btnCompareDistricts;
        /// <summary>
        /// Heading label whose text and position come from the resource file through
        /// ApplyResources; no code after InitializeComponent touches it.
        /// </summary>
        private System.Windows.Forms.Label label1;
        private ExtendedUltraButton btnCompositionList;
        private ExtendedUltraButton btnCreateLayerStatistics;
        private ExtendedUltraButton btnCreateDistrictReport;

        #region Dispose() / InitializeComponent() ---------------------------------------

        /// <summary>
        /// components is never assigned in InitializeComponent, so it stays null here and the null
        /// check keeps Dispose from throwing. Base disposal runs in every case and releases the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Unsubscribing happens only on the disposing path, so a finalizer call with disposing
            // false leaves the handlers attached.
            if (disposing)
            {
                // RegioApplication is reached statically through QuickStartManager, so it can
                // outlive this control. If the handlers were left attached, its events would keep
                // the control alive and keep setting Enabled on disposed buttons. Removing a
                // freshly created delegate works because delegates compare equal by target and
                // method.
                QuickStartManager.RegioApplication.ProjectLoaded -= new DefaultHandler(Handle_RegioApplication_ProjectLoaded);
                QuickStartManager.RegioApplication.ProjectClosed -= new DefaultHandler(Handle_RegioApplication_ProjectClosed);
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Base disposal comes last, after the handlers are detached, so no project event can
            // reach the child buttons while they are being released.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each button gets its own Appearance instance. Changing one button's image, colours or
        /// font leaves the others untouched.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectReportControl));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance7 = new Infragistics.Win.Appearance();
            this.label1 = new System.Windows.Forms.Label();
            this.btnCreateLayerStatistics = new ExtendedUltraButton();
            this.btnCompareDistricts = new ExtendedUltraButton();
            this.btnLocationRanking = new ExtendedUltraButton();
            this.btnCalcGrowthOptions = new ExtendedUltraButton();
            this.btnCompositionList = new ExtendedUltraButton();
            this.btnCreateDistrictReport = new ExtendedUltraButton();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.Color.SteelBlue;
            this.label1.Name = "label1";
            // 
            // btnCreateLayerStatistics
            // 
            this.btnCreateLayerStatistics.AcceptsFocus = false;
            resources.ApplyResources(this.btnCreateLayerStatistics, "btnCreateLayerStatistics");
            appearance1.BackColor = System.Drawing.Color.Transparent;
            appearance1.BorderColor = System.Drawing.Color.Transparent;
            appearance1.Image = resources.GetObject("appearance1.Image");
            resources.ApplyResources(appearance1, "appearance1");
            resources.ApplyResources(appearance1.FontData, "appearance1.FontData");
            appearance1.ForceApplyResources = "FontData|";
            this.btnCreateLayerStatistics.Appearance = appearance1;
            this.btnCreateLayerStatistics.ButtonStyle = (Infragistics.Win.UIElementButtonStyle)17;
            this.btnCreateLayerStatistics.Description = "Analysieren Sie die Zahlenspalten in einem Layer.";
            this.btnCreateLayerStatistics.ImageSize = new System.Drawing.Size(24, 24);
            this.btnCreateLayerStatistics.Name = "btnCreateLayerStatistics";
            this.btnCreateLayerStatistics.ShowExpandImage = false;
            this.btnCreateLayerStatistics.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // btnCompareDistricts
            // 
            this.btnCompareDistricts.AcceptsFocus = false;
            resources.ApplyResources(this.btnCompareDistricts, "btnCompareDistricts");
            appearance4.BackColor = System.Drawing.Color.Transparent;
            appearance4.BorderColor = System.Drawing.Color.Transparent;
            appearance4.Image = resources.GetObject("appearance4.Image");
            resources.ApplyResources(appearance4, "appearance4");
            resources.ApplyResources(appearance4.FontData, "appearance4.FontData");
            appearance4.ForceApplyResources = "FontData|";
            this.btnCompareDistricts.Appearance = appearance4;
            this.btnCompareDistricts.ButtonStyle = (Infragistics.Win.UIElementButtonStyle)17;
            this.btnCompareDistricts.Description = "Stellen Sie verschiedene Gebietsplanungen gegenüber.";
            this.btnCompareDistricts.ImageSize = new System.Drawing.Size(24, 24);
            this.btnCompareDistricts.Name = "btnCompareDistricts";
            this.btnCompareDistricts.ShowExpandImage = false;
            this.btnCompareDistricts.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // btnLocationRanking
            // 
            this.btnLocationRanking.AcceptsFocus = false;
            resources.ApplyResources(this.btnLocationRanking, "btnLocationRanking");
            appearance2.BackColor = System.Drawing.Color.Transparent;
            appearance2.BorderColor = System.Drawing.Color.Transparent;
            appearance2.Image = resources.GetObject("appearance2.Image");
            resources.ApplyResources(appearance2, "appearance2");
            resources.ApplyResources(appearance2.FontData, "appearance2.FontData");
            appearance2.ForceApplyResources = "FontData|";
            this.btnLocationRanking.Appearance = appearance2;
            this.btnLocationRanking.ButtonStyle = (Infragistics.Win.UIElementButtonStyle)17;
            this.btnLocationRanking.Description = "Erstellen Sie ein Ranking Ihrer Standorte.";
            this.btnLocationRanking.ImageSize = new System.Drawing.Size(24, 24);
            this.btnLocationRanking.Name = "btnLocationRanking";
            this.btnLocationRanking.ShowExpandImage = false;
            this.btnLocationRanking.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // btnCalcGrowthOptions
            // 
            this.btnCalcGrowthOptions.AcceptsFocus = false;
            resources.ApplyResources(this.btnCalcGrowthOptions, "btnCalcGrowthOptions");
            appearance3.BackColor = System.Drawing.Color.Transparent;
            appearance3.BorderColor = System.Drawing.Color.Transparent;
            appearance3.Image = resources.GetObject("appearance3.Image");
            resources.ApplyResources(appearance3, "appearance3");
            resources.ApplyResources(appearance3.FontData, "appearance3.FontData");
            appearance3.ForceApplyResources = "FontData|";
            this.btnCalcGrowthOptions.Appearance = appearance3;
            this.btnCalcGrowthOptions.ButtonStyle = (Infragistics.Win.UIElementButtonStyle)17;
            this.btnCalcGrowthOptions.Description = "Ermitteln Sie Wachstumschancen in Ihren Vertriebsgebieten.";
            this.btnCalcGrowthOptions.ImageSize = new System.Drawing.Size(24, 24);
            this.btnCalcGrowthOptions.Name = "btnCalcGrowthOptions";
            this.btnCalcGrowthOptions.ShowExpandImage = false;
            this.btnCalcGrowthOptions.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // btnCompositionList
            // 
            this.btnCompositionList.AcceptsFocus = false;
            resources.ApplyResources(this.btnCompositionList, "btnCompositionList");
            appearance5.BackColor = System.Drawing.Color.Transparent;
            appearance5.BorderColor = System.Drawing.Color.Transparent;
            appearance5.Image = resources.GetObject("appearance5.Image");
            resources.ApplyResources(appearance5, "appearance5");
            resources.ApplyResources(appearance5.FontData, "appearance5.FontData");
            appearance5.ForceApplyResources = "FontData|";
            this.btnCompositionList.Appearance = appearance5;
            this.btnCompositionList.ButtonStyle = (Infragistics.Win.UIElementButtonStyle)17;
            this.btnCompositionList.Description = "Ermitteln Sie die Zusammensetzung von Zonen.";
            this.btnCompositionList.ImageSize = new System.Drawing.Size(24, 24);
            this.btnCompositionList.Name = "btnCompositionList";
            this.btnCompositionList.ShowExpandImage = false;
            this.btnCompositionList.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // btnCreateDistrictReport
            // 
            this.btnCreateDistrictReport.AcceptsFocus = false;
            resources.ApplyResources(this.btnCreateDistrictReport, "btnCreateDistrictReport");
            appearance7.BackColor = System.Drawing.Color.Transparent;
            appearance7.BorderColor = System.Drawing.Color.Transparent;
            appearance7.Image = resources.GetObject("appearance7.Image");
            resources.ApplyResources(appearance7, "appearance7");
            resources.ApplyResources(appearance7.FontData, "appearance7.FontData");
            appearance7.ForceApplyResources = "FontData|";
            this.btnCreateDistrictReport.Appearance = appearance7;
            this.btnCreateDistrictReport.ButtonStyle = (Infragistics.Win.UIElementButtonStyle)17;
            this.btnCreateDistrictReport.Description = "Analysieren Sie eine Planung oder Planungsalternativen.";
            this.btnCreateDistrictReport.ImageSize = new System.Drawing.Size(24, 24);
            this.btnCreateDistrictReport.Name = "btnCreateDistrictReport";
            this.btnCreateDistrictReport.ShowExpandImage = false;
            this.btnCreateDistrictReport.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // SelectReportControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.btnCreateLayerStatistics);
            this.Controls.Add(this.btnCreateDistrictReport);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCompareDistricts);
            this.Controls.Add(this.btnLocationRanking);
            this.Controls.Add(this.btnCalcGrowthOptions);
            this.Controls.Add(this.btnCompositionList);
            this.Name = "SelectReportControl";
            this.ResumeLayout(false);
        }

        #endregion

        #region ctor() ------------------------------------------------------------------

        /// <summary>
        /// Every instance subscribes to the application's shared project events, so each control
        /// built here has to be disposed for those subscriptions to end.
        /// </summary>
        public SelectReportControl()
        {
            // This must run first because all six buttons are created here, and the event wiring
            // and initialisation below dereference them.
            InitializeComponent();

            // Verdrahtung der Buttons
            this.btnCompareDistricts.Click   += new EventHandler(Handle_btnCompareDistricts_Click);
            this.btnLocationRanking.Click    += new EventHandler(Handle_btnLocationRanking_Click);
            this.btnCalcGrowthOptions.Click  += new EventHandler(Handle_btnCalcGrowthOptions_Click);
            this.btnCompositionList.Click    += new EventHandler(Handle_btnCompositionList_Click);
            // Each button gets exactly one handler, so a click runs exactly one ExecTask call;
            // registering the same handler twice would run the task twice per click.
            this.btnCreateDistrictReport.Click    +=new EventHandler(Handle_btnCreateDistrictReport_Click);
            this.btnCreateLayerStatistics.Click   +=new EventHandler(Handle_btnCreateLayerStatistics_Click);

            // Verdrahtung der Events von GeoMarketing
            QuickStartManager.RegioApplication.ProjectLoaded += new DefaultHandler(Handle_RegioApplication_ProjectLoaded);
            // After construction, only these two handlers change Enabled, so from here on the
            // buttons follow the application's project state.
            QuickStartManager.RegioApplication.ProjectClosed += new DefaultHandler(Handle_RegioApplication_ProjectClosed);

            // This runs after InitializeComponent so the localized descriptions replace the German
            // defaults set there instead of being overwritten by them.
            this.initStrings();
            // The order of initStrings and initFeatures does not matter, because one sets only
            // Description and the other only Visible.
            this.initFeatures();
            // The buttons start disabled and stay that way until ProjectLoaded is raised.
            this.setOpenProjectState(false);
        }

        #endregion
        
        #region initFeatures() ----------------------------------------------------------

        /// <summary>
        /// Initialisierung der einstellbar Texte
        /// </summary>
        private void initStrings()
        {
            // Only the constructor calls initStrings, so each key is looked up once and the
            // descriptions stay fixed for the control's lifetime.
            this.btnCompareDistricts.Description  = QuickStartTools.GetLocalString("ButtonDescription_Tasks_CompareDistricts");
            this.btnLocationRanking.Description   = QuickStartTools.GetLocalString("ButtonDescription_Tasks_LocationRanking");
            this.btnCalcGrowthOptions.Description = QuickStartTools.GetLocalString("ButtonDescription_Tasks_CalcGrowthOptions");
            this.btnCompositionList.Description   = QuickStartTools.GetLocalString("ButtonDescription_Tasks_CompositionList");
            this.btnCreateDistrictReport.Description = QuickStartTools.GetLocalString("ButtonDescription_Tasks_CreateDistrictReport");
            this.btnCreateLayerStatistics.Description= QuickStartTools.GetLocalString("ButtonDescription_Tasks_CreatelayerStatistics");
        }
 
        /// <summary>
        /// Initialisierung der einstellbaren Zustände aufgrund der Lizenz
        /// </summary>
        private void initFeatures()
        {
            // Everything is hidden first, so a button whose feature is not supported stays hidden.
            // Each check below can only turn buttons back on, never hide them.
            this.btnCalcGrowthOptions.Visible     = false;
            this.btnLocationRanking.Visible       = false;
            this.btnCompareDistricts.Visible      = false;
            this.btnCompositionList.Visible       = false;
            this.btnCreateDistrictReport.Visible  = false;
            this.btnCreateLayerStatistics.Visible = false;


            // A button's visibility depends only on whether its feature name string is supported.
            // The project state and Enabled have no effect on it.
            if (FeatureManager.SupportsFeature("QuickStartTask_CalcGrowthOptions"))
            {
                this.btnCalcGrowthOptions.Visible = true;
            }

            if (FeatureManager.SupportsFeature("QuickStartTask_LocationRanking"))
            {
                this.btnLocationRanking.Visible = true;
            }

            FeatureManager.SupportsFeature("QuickStartTask_CompareDistricts");

            if (FeatureManager.SupportsFeature("QuickStartTask_CompositionList"))
            {
                this.btnCompositionList.Visible = true;
            }

            // One feature, "District", governs two buttons: the district report and the layer
            // statistics. They are shown together or stay hidden together.
            if (FeatureManager.SupportsFeature("District"))
            {
                // Both buttons are keyed to the single "District" name, so for example a licence
                // with District but without QuickStartTask_CompositionList shows these two buttons
                // and hides the composition list.
                this.btnCreateDistrictReport.Visible = true;
                this.btnCreateLayerStatistics.Visible = true;
            }
        }

        #endregion

        #region setOpenProjectState() ---------------------------------------------------

        /// <summary>
        /// Steuert, welche Buttons abhängig vom Projektzustand enabled / disabled sind
        /// </summary>
        /// <param name="projectIsOpen"></param>
        private void setOpenProjectState(bool projectIsOpen)
        {
            // Aktionen verfügbar, wenn ein Projekt geöffnet ist.
            this.btnCalcGrowthOptions.Enabled = projectIsOpen;
            this.btnLocationRanking.Enabled   = projectIsOpen;
            this.btnCompareDistricts.Enabled  = projectIsOpen;
            this.btnCompositionList.Enabled   = projectIsOpen;
            // Visible and Enabled are independent. A button can be seen and clicked only when
            // initFeatures made it visible and this method was last called with true, for example
            // after ProjectLoaded with its feature supported.
            this.btnCreateLayerStatistics.Enabled = projectIsOpen;
            this.btnCreateDistrictReport.Enabled  = projectIsOpen;
        }

        #endregion

        #region Handle_<EVENT>...() -----------------------------------------------------

        /// <summary>
        /// Projekt geöffnet
        /// </summary>
        private void Handle_RegioApplication_ProjectLoaded()
        {
            // Only Enabled changes here. Visibility stays as initFeatures set it from the licence,
            // so a hidden button remains hidden after a project opens.
            this.setOpenProjectState(true);
        }

        /// <summary>
        /// Projekt geschlossen
        /// </summary>
        private void Handle_RegioApplication_ProjectClosed()
        {
            // Closing the project disables all six buttons, including hidden ones, so the Enabled
            // state of every button always matches the last project event.
            this.setOpenProjectState(false);
        }

        /// <summary>
        /// Handling Präsentations-Assistent
        /// </summary>
        private void Handle_btnPresentationWizard_Click(object sender, EventArgs e)
        {
            QuickStartManager.ExecTask_ShowPresentationWizard();
        }

        /// <summary>
        /// Handling Gebiets-Assistent
        /// </summary>
        private void Handle_btnDistrictWizard_Click(object sender, EventArgs e)
        {
            QuickStartManager.ExecTask_ShowDistrictWizard();
        }

        /// <summary>
        /// Eigene Layer aktualisieren
        /// </summary>
        private void Handle_btnUpdateProjectLayers_Click(object sender, EventArgs e)
        {
            QuickStartManager.ExecTask_ReplaceProjectLayer();
        }

        /// <summary>
        /// Each click handler forwards to one QuickStartManager task with no arguments; neither
        /// sender nor event data is passed on.
        /// </summary>
        private void Handle_btnCalcGrowthOptions_Click(object sender, EventArgs e)
        {
            QuickStartManager.ExecTask_CalcGrowthOptions();
        }

        /// <summary>
        /// Wired to btnLocationRanking, so it runs only when QuickStartTask_LocationRanking is
        /// supported and a project is open.
        /// </summary>
        private void Handle_btnLocationRanking_Click(object sender, EventArgs e)
        {
            QuickStartManager.ExecTask_LocationRanking();
        }

        /// <summary>
        /// Wired to btnCompareDistricts in the constructor, so its only route to running is a click
        /// on that button.
        /// </summary>
        private void Handle_btnCompareDistricts_Click(object sender, EventArgs e)
        {
            QuickStartManager.ExecTask_CompareDistricts();
        }

        /// <summary>
        /// Wired to btnCompositionList; the click can happen only while that button is both visible
        /// and enabled.
        /// </summary>
        private void Handle_btnCompositionList_Click(object sender, EventArgs e)
        {
            QuickStartManager.ExecTask_CompositionList();
        }

        private void Handle_btnCreateLayerStatistics_Click(object sender, EventArgs e)
        {
            // This is reached only through its button, which is visible only when the "District"
            // feature is supported and enabled only while a project is open.
            QuickStartManager.ExecTask_LayerStatistics();
        }

        private void Handle_btnCreateDistrictReport_Click(object sender, EventArgs e)
        {
            // This is reached only through its button, which is visible only when the "District"
            // feature is supported and enabled only while a project is open.
            QuickStartManager.ExecTask_DistrictReport();
        }

        #endregion

    }
}
