using System;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.Misc;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.QuickStart
{
    /// <summary>
    /// Auswahl Importschritt: Standorte visualisieren, Daten importieren, Standorte aktualisieren
    /// </summary>
    class SelectImportControl : UserControl
    {
        private System.ComponentModel.IContainer components;
        private ExtendedUltraButton btnGeocode;
        private ExtendedUltraButton btnUpdateLocations;
        private System.Windows.Forms.Label label1;
        private ExtendedUltraButton btnImport;

        #region Dispose() / InitializeComponent() ---------------------------------------

        /// <summary>
        /// components is never assigned in InitializeComponent, so it stays null here and the null
        /// check keeps Dispose from throwing. Base disposal runs in every case and releases the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each button gets its own Appearance instance. Changing one button's image, colours or
        /// font leaves the others untouched.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectImportControl));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            this.label1 = new System.Windows.Forms.Label();
            this.btnUpdateLocations = new ExtendedUltraButton();
            this.btnGeocode = new ExtendedUltraButton();
            this.btnImport = new ExtendedUltraButton();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.Color.SteelBlue;
            this.label1.Name = "label1";
            // 
            // btnUpdateLocations
            // 
            this.btnUpdateLocations.AcceptsFocus = false;
            resources.ApplyResources(this.btnUpdateLocations, "btnUpdateLocations");
            appearance1.BackColor = System.Drawing.Color.Transparent;
            appearance1.BorderColor = System.Drawing.Color.Transparent;
            appearance1.Image = resources.GetObject("appearance1.Image");
            resources.ApplyResources(appearance1, "appearance1");
            resources.ApplyResources(appearance1.FontData, "appearance1.FontData");
            appearance1.ForceApplyResources = "FontData|";
            this.btnUpdateLocations.Appearance = appearance1;
            this.btnUpdateLocations.ButtonStyle = (Infragistics.Win.UIElementButtonStyle)17;
            this.btnUpdateLocations.Description = "";
            this.btnUpdateLocations.ImageSize = new System.Drawing.Size(24, 24);
            this.btnUpdateLocations.Name = "btnUpdateLocations";
            this.btnUpdateLocations.ShowExpandImage = false;
            this.btnUpdateLocations.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // btnGeocode
            // 
            this.btnGeocode.AcceptsFocus = false;
            resources.ApplyResources(this.btnGeocode, "btnGeocode");
            appearance2.BackColor = System.Drawing.Color.Transparent;
            appearance2.BorderColor = System.Drawing.Color.Transparent;
            appearance2.Image = resources.GetObject("appearance2.Image");
            resources.ApplyResources(appearance2, "appearance2");
            resources.ApplyResources(appearance2.FontData, "appearance2.FontData");
            appearance2.ForceApplyResources = "FontData|";
            this.btnGeocode.Appearance = appearance2;
            this.btnGeocode.ButtonStyle = (Infragistics.Win.UIElementButtonStyle)17;
            this.btnGeocode.Description = "";
            this.btnGeocode.ImageSize = new System.Drawing.Size(24, 24);
            this.btnGeocode.Name = "btnGeocode";
            this.btnGeocode.ShowExpandImage = false;
            this.btnGeocode.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // btnImport
            // 
            this.btnImport.AcceptsFocus = false;
            resources.ApplyResources(this.btnImport, "btnImport");
            appearance3.BackColor = System.Drawing.Color.Transparent;
            appearance3.BorderColor = System.Drawing.Color.Transparent;
            appearance3.Image = resources.GetObject("appearance3.Image");
            resources.ApplyResources(appearance3, "appearance3");
            resources.ApplyResources(appearance3.FontData, "appearance3.FontData");
            appearance3.ForceApplyResources = "FontData|";
            this.btnImport.Appearance = appearance3;
            this.btnImport.ButtonStyle = (Infragistics.Win.UIElementButtonStyle)17;
            this.btnImport.Description = "";
            this.btnImport.ImageSize = new System.Drawing.Size(24, 24);
            this.btnImport.Name = "btnImport";
            this.btnImport.ShowExpandImage = false;
            this.btnImport.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // SelectTaskControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnGeocode);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.btnUpdateLocations);
            this.Name = "SelectImportControl";
            this.ResumeLayout(false);
        }

        #endregion

        #region ctor() ------------------------------------------------------------------

        public SelectImportControl()
        {
            // This must run first because the buttons are created here, and the event wiring and
            // initialisation below dereference them.
            InitializeComponent();

            // Verdrahtung der Buttons
            this.btnUpdateLocations.Click += new EventHandler(Handle_btnUpdateLocations_Click);
            this.btnGeocode.Click += new EventHandler(Handle_btnGeocode_Click);
            this.btnImport.Click += new EventHandler(Handle_btnImport_Click);

            // Verdrahtung der Events von GeoMarketing
            QuickStartManager.RegioApplication.ProjectLoaded += new DefaultHandler(Handle_RegioApplication_ProjectLoaded);
            // After construction, only these two handlers change Enabled, so from here on the
            // buttons follow the application's project state.
            QuickStartManager.RegioApplication.ProjectClosed += new DefaultHandler(Handle_RegioApplication_ProjectClosed);
            
            // This runs after InitializeComponent so the localized descriptions replace the empty
            // ones set there.
            this.initStrings();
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
            this.btnUpdateLocations.Description  = QuickStartTools.GetLocalString("ButtonDescription_Import_UpdateLocations");
            this.btnGeocode.Description   = QuickStartTools.GetLocalString("ButtonDescription_Import_Geocode");
            this.btnImport.Description       = QuickStartTools.GetLocalString("ButtonDescription_Import_Import");
        }

        /// <summary>
        /// Initialisierung der einstellbar Zustände aufgrund der Lizenz
        /// </summary>
        private void initFeatures()
        {
            // Everything is hidden first, so a button whose feature is not supported stays hidden.
            // Each check below can only turn its own button back on.
            this.btnUpdateLocations.Visible = false;
            this.btnGeocode.Visible = false;
            this.btnImport.Visible = false;

            if (FeatureManager.SupportsFeature("QuickStartTask_UpdateLocations"))
            {
                this.btnUpdateLocations.Visible = true;
            }

            if (FeatureManager.SupportsFeature("QuickStartTask_VisualizeLocations"))
            {
                this.btnGeocode.Visible = true;
            }

            if (FeatureManager.SupportsFeature("QuickStartTask_Import"))
            {
                this.btnImport.Visible = true;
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
            this.btnUpdateLocations.Enabled = projectIsOpen;
            this.btnGeocode.Enabled = projectIsOpen;
            this.btnImport.Enabled = projectIsOpen;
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
            setOpenProjectState(true);
        }

        /// <summary>
        /// Projekt geschlossen
        /// </summary>
        private void Handle_RegioApplication_ProjectClosed()
        {
            setOpenProjectState(false);
        }

        /// <summary>
        /// Handling Standorte visualisieren
        /// </summary>
        private void Handle_btnGeocode_Click(object sender, EventArgs e)
        {
            QuickStartManager.ExecTask_VisualizeLocations();
        }

        /// <summary>
        /// Handling Daten importieren
        /// </summary>
        private void Handle_btnImport_Click(object sender, EventArgs e)
        {
            QuickStartManager.ExecTask_Import();
        }

        /// <summary>
        /// Handling Standorte aktualisieren
        /// </summary>
        private void Handle_btnUpdateLocations_Click(object sender, EventArgs e)
        {
            QuickStartManager.ExecTask_UpdateLocations();
        }

        #endregion
    }
}
