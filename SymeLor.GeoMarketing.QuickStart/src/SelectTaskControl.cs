/*
 * Shows a WinForms panel of three task buttons that start QuickStartManager tasks: updating
 * project layers, the presentation wizard and the district wizard. The constructor builds the
 * layout, wires the button clicks and subscribes to the ProjectLoaded and ProjectClosed events of
 * the shared RegioApplication. It then loads localized descriptions, hides buttons whose feature
 * key FeatureManager does not support, and disables the buttons. Visibility is decided once, at
 * construction. The enabled state follows the project events. Dispose removes the event
 * subscriptions again.
 */
using System;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.Misc;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.QuickStart
{
    /// <summary>
    /// Auswahl Analyseschritt
    /// </summary>
    class SelectTaskControl : UserControl
    {
        /// <summary>
        /// Designer component container; Dispose releases it only when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private ExtendedUltraButton btnPresentationWizard;
        private ExtendedUltraButton btnUpdateProjectLayers;
        private System.Windows.Forms.Label label1;
        private ExtendedUltraButton btnDistrictWizard;

        #region Dispose() / InitializeComponent() ---------------------------------------

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                // RegioApplication is reached through a static member, so without these removals
                // it would keep a reference to this control and still call setOpenProjectState
                // after disposal. Removing a newly created delegate works because delegates
                // compare equal by target and method.
                QuickStartManager.RegioApplication.ProjectLoaded -= new DefaultHandler(Handle_RegioApplication_ProjectLoaded);
                QuickStartManager.RegioApplication.ProjectClosed -= new DefaultHandler(Handle_RegioApplication_ProjectClosed);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Texts, positions, images and fonts come from the resource file, and the Description
        /// literals set here are overwritten by initStrings in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectTaskControl));
            Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            this.label1 = new System.Windows.Forms.Label();
            this.btnUpdateProjectLayers = new ExtendedUltraButton();
            this.btnPresentationWizard = new ExtendedUltraButton();
            this.btnDistrictWizard = new ExtendedUltraButton();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.Color.SteelBlue;
            this.label1.Name = "label1";
            // 
            // btnUpdateProjectLayers
            // 
            this.btnUpdateProjectLayers.AcceptsFocus = false;
            resources.ApplyResources(this.btnUpdateProjectLayers, "btnUpdateProjectLayers");
            appearance6.BackColor = System.Drawing.Color.Transparent;
            appearance6.BorderColor = System.Drawing.Color.Transparent;
            appearance6.Image = resources.GetObject("appearance6.Image");
            resources.ApplyResources(appearance6, "appearance6");
            resources.ApplyResources(appearance6.FontData, "appearance6.FontData");
            appearance6.ForceApplyResources = "FontData|";
            this.btnUpdateProjectLayers.Appearance = appearance6;
            this.btnUpdateProjectLayers.ButtonStyle = (Infragistics.Win.UIElementButtonStyle)17;
            this.btnUpdateProjectLayers.Description = "Bringen Sie die im Projekt verwendeten Layer auf den aktuellen Stand.";
            this.btnUpdateProjectLayers.ImageSize = new System.Drawing.Size(24, 24);
            this.btnUpdateProjectLayers.Name = "btnUpdateProjectLayers";
            this.btnUpdateProjectLayers.ShowExpandImage = false;
            this.btnUpdateProjectLayers.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // btnPresentationWizard
            // 
            this.btnPresentationWizard.AcceptsFocus = false;
            resources.ApplyResources(this.btnPresentationWizard, "btnPresentationWizard");
            appearance5.BackColor = System.Drawing.Color.Transparent;
            appearance5.BorderColor = System.Drawing.Color.Transparent;
            appearance5.Image = resources.GetObject("appearance5.Image");
            resources.ApplyResources(appearance5, "appearance5");
            resources.ApplyResources(appearance5.FontData, "appearance5.FontData");
            appearance5.ForceApplyResources = "FontData|";
            this.btnPresentationWizard.Appearance = appearance5;
            this.btnPresentationWizard.ButtonStyle = (Infragistics.Win.UIElementButtonStyle)17;
            this.btnPresentationWizard.Description = "Analysieren Sie Ihre Daten mit Hilfe eines Assistenten.";
            this.btnPresentationWizard.ImageSize = new System.Drawing.Size(24, 24);
            this.btnPresentationWizard.Name = "btnPresentationWizard";
            this.btnPresentationWizard.ShowExpandImage = false;
            this.btnPresentationWizard.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // btnDistrictWizard
            // 
            this.btnDistrictWizard.AcceptsFocus = false;
            resources.ApplyResources(this.btnDistrictWizard, "btnDistrictWizard");
            appearance4.BackColor = System.Drawing.Color.Transparent;
            appearance4.BorderColor = System.Drawing.Color.Transparent;
            appearance4.Image = resources.GetObject("appearance4.Image");
            resources.ApplyResources(appearance4, "appearance4");
            resources.ApplyResources(appearance4.FontData, "appearance4.FontData");
            appearance4.ForceApplyResources = "FontData|";
            this.btnDistrictWizard.Appearance = appearance4;
            this.btnDistrictWizard.ButtonStyle = (Infragistics.Win.UIElementButtonStyle)17;
            this.btnDistrictWizard.Description = "Erstellen Sie eine Gebietsstruktur nach Ihren Kriterien.";
            this.btnDistrictWizard.ImageSize = new System.Drawing.Size(24, 24);
            this.btnDistrictWizard.Name = "btnDistrictWizard";
            this.btnDistrictWizard.ShowExpandImage = false;
            this.btnDistrictWizard.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // SelectTaskControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnPresentationWizard);
            this.Controls.Add(this.btnDistrictWizard);
            this.Controls.Add(this.btnUpdateProjectLayers);
            this.Name = "SelectTaskControl";
            this.ResumeLayout(false);
        }

        #endregion

        #region ctor() ------------------------------------------------------------------

        public SelectTaskControl()
        {
            // Must run first: it creates the buttons that the wiring below dereferences.
            InitializeComponent();

            // Verdrahtung der Buttons
            this.btnUpdateProjectLayers.Click += new EventHandler(Handle_btnUpdateProjectLayers_Click);
            this.btnPresentationWizard.Click += new EventHandler(Handle_btnPresentationWizard_Click);
            this.btnDistrictWizard.Click += new EventHandler(Handle_btnDistrictWizard_Click);

            // Verdrahtung der Events von GeoMarketing
            QuickStartManager.RegioApplication.ProjectLoaded += new DefaultHandler(Handle_RegioApplication_ProjectLoaded);
            // These subscriptions are the ones Dispose removes; each one added here needs its
            // removal there.
            QuickStartManager.RegioApplication.ProjectClosed += new DefaultHandler(Handle_RegioApplication_ProjectClosed);
            
            // Order matters. initStrings replaces the designer descriptions, and initFeatures sets
            // visibility. setOpenProjectState(false) disables all buttons, so they become usable
            // only after ProjectLoaded is raised.
            this.initStrings();
            this.initFeatures();
            this.setOpenProjectState(false);
        }

        #endregion

        #region initFeatures() ----------------------------------------------------------

        /// <summary>
        /// Initialisierung der einstellbar Texte
        /// </summary>
        private void initStrings()
        {
            // Each key is looked up through QuickStartTools, so the resource entries, not the
            // designer strings, decide the text the user sees.
            this.btnUpdateProjectLayers.Description  = QuickStartTools.GetLocalString("ButtonDescription_Tasks_UpdateProjectLayers");
            this.btnPresentationWizard.Description   = QuickStartTools.GetLocalString("ButtonDescription_Tasks_PresentationWizard");
            this.btnDistrictWizard.Description       = QuickStartTools.GetLocalString("ButtonDescription_Tasks_DistrictWizard");
        }

        /// <summary>
        /// Initialisierung der einstellbar Zustände aufgrund der Lizenz
        /// </summary>
        private void initFeatures()
        {
            // All buttons are hidden first, and each is shown only if its feature key is
            // supported. A hidden button stays hidden when a project opens, because
            // setOpenProjectState changes only Enabled.
            this.btnUpdateProjectLayers.Visible = false;
            this.btnPresentationWizard.Visible = false;
            this.btnDistrictWizard.Visible = false;

            if (FeatureManager.SupportsFeature("QuickStartTask_UpdateProjectLayer"))
            {
                this.btnUpdateProjectLayers.Visible = true;
            }

            if (FeatureManager.SupportsFeature("QuickStartTask_ShowPresentationWizard"))
            {
                this.btnPresentationWizard.Visible = true;
            }

            if (FeatureManager.SupportsFeature("QuickStartTask_ShowDistrictWizard"))
            {
                this.btnDistrictWizard.Visible = true;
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
            this.btnUpdateProjectLayers.Enabled = projectIsOpen;
            // Only Enabled is touched here, so the licensing-based Visible state from initFeatures
            // is kept.
            this.btnPresentationWizard.Enabled = projectIsOpen;
            this.btnDistrictWizard.Enabled = projectIsOpen;
        }

        #endregion

        #region Handle_<EVENT>...() -----------------------------------------------------

        /// <summary>
        /// Projekt geöffnet
        /// </summary>
        private void Handle_RegioApplication_ProjectLoaded()
        {
            // Raised by RegioApplication; after it all three buttons accept clicks until
            // ProjectClosed.
            setOpenProjectState(true);
        }

        /// <summary>
        /// Projekt geschlossen
        /// </summary>
        private void Handle_RegioApplication_ProjectClosed()
        {
            // Returns the buttons to the disabled state they had at construction.
            setOpenProjectState(false);
        }

        /// <summary>
        /// Handling Präsentations-Assistent
        /// </summary>
        private void Handle_btnPresentationWizard_Click(object sender, EventArgs e)
        {
            // Runs only while the button is enabled, which means a project has been loaded.
            QuickStartManager.ExecTask_ShowPresentationWizard();
        }

        /// <summary>
        /// Handling Gebiets-Assistent
        /// </summary>
        private void Handle_btnDistrictWizard_Click(object sender, EventArgs e)
        {
            // Forwards with no arguments; QuickStartManager works out the project context on its
            // own.
            QuickStartManager.ExecTask_ShowDistrictWizard();
        }

        /// <summary>
        /// Eigene Layer aktualisieren
        /// </summary>
        private void Handle_btnUpdateProjectLayers_Click(object sender, EventArgs e)
        {
            // The update-layers button starts the task named ReplaceProjectLayer.
            QuickStartManager.ExecTask_ReplaceProjectLayer();
        }

        #endregion
        
        #region Handle_UMUSED_<EVENT>...() ---------------------------------------------

        private void Handle_btnCalcGrowthOptions_Click(object sender, EventArgs e)
        {
            QuickStartManager.ExecTask_CalcGrowthOptions();
        }

        private void Handle_btnLocationRanking_Click(object sender, EventArgs e)
        {
            QuickStartManager.ExecTask_LocationRanking();
        }

        private void Handle_btnCompareDistricts_Click(object sender, EventArgs e)
        {
            QuickStartManager.ExecTask_CompareDistricts();
        }

        private void Handle_btnCompositionList_Click(object sender, EventArgs e)
        {
            QuickStartManager.ExecTask_CompositionList();
        }

        #endregion
    }
}
