/*
 * Shows a panel of six info buttons under a localized header, and opens a localized web address
 * for the button that was clicked. The constructor builds the controls, points every button at one
 * shared click handler and creates one background worker. It then replaces the designer's fixed
 * descriptions and sets the header text. The click handler picks the address by comparing the
 * sender with each button field, and the worker's DoWork launches that address off the UI thread,
 * ignoring any failure.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Infragistics.Win.Misc;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.QuickStart
{
    internal class SelectInfosControl : UserControl
    {
        private System.ComponentModel.IContainer components;
        private ExtendedUltraButton btnFirstSteps;
        private ExtendedUltraButton btnNewFeatures;
        private ExtendedUltraButton btnResources;
        private ExtendedUltraButton btnMarketData;
        private ExtendedUltraButton btnMaps;
        private ExtendedUltraButton btnConsulting;
        private System.Windows.Forms.Label lblHeader;
        /// <summary>
        /// This single worker is shared by all buttons, so only one launch can be pending at a
        /// time.
        /// </summary>
        private BackgroundWorker _backgroundWorker;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectInfosControl));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
            this.lblHeader = new System.Windows.Forms.Label();
            this.btnConsulting = new ExtendedUltraButton();
            this.btnMaps = new ExtendedUltraButton();
            this.btnMarketData = new ExtendedUltraButton();
            this.btnResources = new ExtendedUltraButton();
            this.btnNewFeatures = new ExtendedUltraButton();
            this.btnFirstSteps = new ExtendedUltraButton();
            this.SuspendLayout();
            // 
            // lblHeader
            // 
            this.lblHeader.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblHeader, "lblHeader");
            this.lblHeader.ForeColor = System.Drawing.Color.SteelBlue;
            this.lblHeader.Name = "lblHeader";
            // 
            // btnConsulting
            // 
            this.btnConsulting.AcceptsFocus = false;
            resources.ApplyResources(this.btnConsulting, "btnConsulting");
            appearance1.BackColor = System.Drawing.Color.Transparent;
            appearance1.BorderColor = System.Drawing.Color.Transparent;
            appearance1.Image = resources.GetObject("appearance1.Image");
            resources.ApplyResources(appearance1, "appearance1");
            resources.ApplyResources(appearance1.FontData, "appearance1.FontData");
            appearance1.ForceApplyResources = "FontData|";
            this.btnConsulting.Appearance = appearance1;
            this.btnConsulting.ButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsVistaButton;
            this.btnConsulting.Description = "Consulting für Standortfragen und Gebietsplanung.";
            this.btnConsulting.ImageSize = new System.Drawing.Size(24, 24);
            this.btnConsulting.Name = "btnConsulting";
            this.btnConsulting.ShowExpandImage = false;
            this.btnConsulting.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // btnMaps
            // 
            this.btnMaps.AcceptsFocus = false;
            resources.ApplyResources(this.btnMaps, "btnMaps");
            appearance2.BackColor = System.Drawing.Color.Transparent;
            appearance2.BorderColor = System.Drawing.Color.Transparent;
            appearance2.Image = resources.GetObject("appearance2.Image");
            resources.ApplyResources(appearance2, "appearance2");
            resources.ApplyResources(appearance2.FontData, "appearance2.FontData");
            appearance2.ForceApplyResources = "FontData|";
            this.btnMaps.Appearance = appearance2;
            this.btnMaps.ButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsVistaButton;
            this.btnMaps.Description = "Weltweite Postleitzahlenkarten für RegioGraph.";
            this.btnMaps.ImageSize = new System.Drawing.Size(24, 24);
            this.btnMaps.Name = "btnMaps";
            this.btnMaps.ShowExpandImage = false;
            this.btnMaps.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // btnMarketData
            // 
            this.btnMarketData.AcceptsFocus = false;
            resources.ApplyResources(this.btnMarketData, "btnMarketData");
            appearance3.BackColor = System.Drawing.Color.Transparent;
            appearance3.BorderColor = System.Drawing.Color.Transparent;
            appearance3.Image = resources.GetObject("appearance3.Image");
            resources.ApplyResources(appearance3, "appearance3");
            resources.ApplyResources(appearance3.FontData, "appearance3.FontData");
            appearance3.ForceApplyResources = "FontData|";
            this.btnMarketData.Appearance = appearance3;
            this.btnMarketData.ButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsVistaButton;
            this.btnMarketData.Description = "Regionale B2B- und B2C-Potenziale für Europa.";
            this.btnMarketData.ImageSize = new System.Drawing.Size(24, 24);
            this.btnMarketData.Name = "btnMarketData";
            this.btnMarketData.ShowExpandImage = false;
            this.btnMarketData.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // btnResources
            // 
            this.btnResources.AcceptsFocus = false;
            resources.ApplyResources(this.btnResources, "btnResources");
            appearance4.BackColor = System.Drawing.Color.Transparent;
            appearance4.BorderColor = System.Drawing.Color.Transparent;
            appearance4.Image = resources.GetObject("appearance4.Image");
            resources.ApplyResources(appearance4, "appearance4");
            resources.ApplyResources(appearance4.FontData, "appearance4.FontData");
            appearance4.ForceApplyResources = "FontData|";
            this.btnResources.Appearance = appearance4;
            this.btnResources.ButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsVistaButton;
            this.btnResources.Description = "Tipps & Tricks, Downloads und mehr.";
            this.btnResources.ImageSize = new System.Drawing.Size(24, 24);
            this.btnResources.Name = "btnResources";
            this.btnResources.ShowExpandImage = false;
            this.btnResources.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // btnNewFeatures
            // 
            this.btnNewFeatures.AcceptsFocus = false;
            resources.ApplyResources(this.btnNewFeatures, "btnNewFeatures");
            appearance5.BackColor = System.Drawing.Color.Transparent;
            appearance5.BorderColor = System.Drawing.Color.Transparent;
            appearance5.Image = resources.GetObject("appearance5.Image");
            resources.ApplyResources(appearance5, "appearance5");
            resources.ApplyResources(appearance5.FontData, "appearance5.FontData");
            appearance5.ForceApplyResources = "FontData|";
            this.btnNewFeatures.Appearance = appearance5;
            this.btnNewFeatures.ButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsVistaButton;
            this.btnNewFeatures.Description = "Was ist neu in RegioGraph 2011?";
            this.btnNewFeatures.ImageSize = new System.Drawing.Size(24, 24);
            this.btnNewFeatures.Name = "btnNewFeatures";
            this.btnNewFeatures.ShowExpandImage = false;
            this.btnNewFeatures.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // btnFirstSteps
            // 
            this.btnFirstSteps.AcceptsFocus = false;
            resources.ApplyResources(this.btnFirstSteps, "btnFirstSteps");
            appearance6.BackColor = System.Drawing.Color.Transparent;
            appearance6.BorderColor = System.Drawing.Color.Transparent;
            appearance6.Image = resources.GetObject("appearance6.Image");
            resources.ApplyResources(appearance6, "appearance6");
            resources.ApplyResources(appearance6.FontData, "appearance6.FontData");
            appearance6.ForceApplyResources = "FontData|";
            this.btnFirstSteps.Appearance = appearance6;
            this.btnFirstSteps.ButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsVistaButton;
            this.btnFirstSteps.Description = "Überblick über die Grundfunktionen von RegioGraph.";
            this.btnFirstSteps.ImageSize = new System.Drawing.Size(24, 24);
            this.btnFirstSteps.Name = "btnFirstSteps";
            this.btnFirstSteps.ShowExpandImage = false;
            this.btnFirstSteps.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // SelectInfosControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.btnConsulting);
            this.Controls.Add(this.btnMaps);
            this.Controls.Add(this.btnMarketData);
            this.Controls.Add(this.btnResources);
            this.Controls.Add(this.btnNewFeatures);
            this.Controls.Add(this.btnFirstSteps);
            this.Name = "SelectInfosControl";
            this.ResumeLayout(false);
        }

        public SelectInfosControl()
        {
            InitializeComponent();

            // The handler tells buttons apart only by reference, so a new button must be wired
            // here and added to the sender chain, or its click does nothing.
            btnConsulting.Click += new EventHandler(Handle_InfoButton_Click);
            btnMaps.Click += new EventHandler(Handle_InfoButton_Click);
            btnMarketData.Click += new EventHandler(Handle_InfoButton_Click);
            btnResources.Click += new EventHandler(Handle_InfoButton_Click);
            btnNewFeatures.Click += new EventHandler(Handle_InfoButton_Click);
            btnFirstSteps.Click += new EventHandler(Handle_InfoButton_Click);

            // Only DoWork is hooked, so no completion code runs back on the UI thread.
            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.DoWork += new DoWorkEventHandler(Handle_backgroundWorker_DoWork);

            // This must follow InitializeComponent, because it overwrites the fixed German
            // descriptions that the designer assigned.
            initStrings();
            
            setHeaderText();
        }

        private void initStrings()
        {
            btnResources.Description = QuickStartTools.GetLocalString("ButtonDescription_Infos_Resources");
            btnNewFeatures.Description = QuickStartTools.GetLocalString("ButtonDescription_Infos_NewFeatures");
            btnFirstSteps.Description = QuickStartTools.GetLocalString("ButtonDescription_Infos_FirstSteps");            
            btnConsulting.Description = QuickStartTools.GetLocalString("ButtonDescription_Infos_Consulting");
            btnMaps.Description = QuickStartTools.GetLocalString("ButtonDescription_Infos_Maps");
            btnMarketData.Description = QuickStartTools.GetLocalString("ButtonDescription_Infos_MarketData");
        }

        private void setHeaderText()
        {
            // The application's long name is passed along with the resource key for the header
            // text.
            lblHeader.Text = QuickStartTools.GetLocalString("InfoMenuCaption", AppConfig.LongApplicationName);
        }

        private void Handle_InfoButton_Click(object sender, EventArgs e)
        {
            // An empty string marks "no match": a sender that is none of the six buttons leaves it
            // empty, and nothing is launched.
            string url = "";

            if (sender.Equals(btnFirstSteps))
            {
                // The resource value gets "?" appended directly, so it must not already carry a
                // query; with build 5 and edition X it ends in "?build=5&edition=X".
                url = QuickStartTools.GetLocalString("SymeLorGeoMarketingWebsiteFirstSteps") + "?build=" + AppConfig.VersionNumber + "&edition=" + AppConfig.VersionEdition;
            }
            else if (sender.Equals(btnNewFeatures))
            {
                url = QuickStartTools.GetLocalString("SymeLorGeoMarketingWebsiteNewFeatures") + "?build=" + AppConfig.VersionNumber + "&edition=" + AppConfig.VersionEdition;
            }
            else if (sender.Equals(btnResources))
            {
                url = QuickStartTools.GetLocalString("SymeLorGeoMarketingWebsiteResources") + "?build=" + AppConfig.VersionNumber + "&edition=" + AppConfig.VersionEdition;
            }
            else if (sender.Equals(btnMarketData))
            {
                // The last three addresses get no build or edition parameters.
                url = QuickStartTools.GetLocalString("SymeLorGeoMarketingWebsiteMarketData");
            }
            else if (sender.Equals(btnMaps))
            {
                url = QuickStartTools.GetLocalString("SymeLorGeoMarketingWebsiteMaps");
            }
            else if (sender.Equals(btnConsulting))
            {
                url = QuickStartTools.GetLocalString("SymeLorGeoMarketingWebsiteConsulting");
            }

            // A click while a launch is still busy is dropped, not queued.
            if (url != "" && !_backgroundWorker.IsBusy)
            {
                _backgroundWorker.RunWorkerAsync(url);
            }
        }

        private void Handle_backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The argument is the url string passed to RunWorkerAsync, so this cast holds.
            string uri = (string)e.Argument;
            try
            {
                // Any exception from the launch is swallowed, so a failed start shows nothing to
                // the user.
                Process.Start(uri);
            }
            catch
            {
                // ignore errors when the browser cannot be started
            }
        }
    }
}
