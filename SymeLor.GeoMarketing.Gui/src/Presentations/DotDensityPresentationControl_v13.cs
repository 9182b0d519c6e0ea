/*
 * A WinForms panel for editing the dot density presentation of a map layer. It has one tab control
 * with a single "Data" tab hosting a DotDensityControl, and most overrides forward to that inner
 * control. SetPresentationToMapLayer first calls a workaround method on the inner control and then
 * reads its description. Inside one layout transaction it initializes, registers, records and
 * activates that description. Format tabs are offered only for point layers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using Infragistics.Win.UltraWinTabControl;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    /// <summary>
    /// Steuerelement mit dem die Punktdichte-Präsentation bearbeitet wird.
    /// </summary>
    [ToolboxItem(false)]
    internal class DotDensityPresentationControl_v13 : PresentationBaseControl_v13
    {
        IContainer components;
        Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
        /// <summary>
        /// Inner editor on the Data page; it supplies the map layer and description used
        /// throughout.
        /// </summary>
        DotDensityControl dotDensityControl1;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public DotDensityPresentationControl_v13()
        {
            // Must run first, because the tab setup and the event hookups use the fields it
            // creates.
            InitializeComponent();

            // if run in designer
            if (GuiManager.Instance == null)
                return;


            // The tab text is cleared so only the dot density image shows; the tooltip carries the
            // localized name.
            ultraTabControl1.Tabs["Data"].Text = "";
            ultraTabControl1.Tabs["Data"].ToolTipText = GuiManager.StringTable.Get("TT_PresentationTab_Data", GuiTools.GetPresentationString(LayerPresentationType.DotDensity));
            ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(LayerPresentationType.DotDensity);
            ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = Infragistics.Win.HAlign.Center;
            ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = Infragistics.Win.VAlign.Middle;

            // These handlers are attached only outside the designer, because of the early return
            // above.
            this.ultraTabControl1.SelectedTabChanged += new SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);
            this.dotDensityControl1.Toolbar.LegendSettingsClicked += new EventHandler(handle_PresentationToolbar_ShowLegendSettingsClicked);

            this.HelpTopic = "punktdichte.htm";
            this.InitForMergedFormatTabs(ultraTabControl1, "Data");
        }
        /// <summary>
        /// Init the presentation.
        /// </summary>
        /// <param name="mapLayer">the mapLayer to initialize from</param>
        /// <param name="showErrorMessage">if <c>true</c> display error message</param>
        public override bool Init(MapLayer mapLayer, bool showErrorMessage)
        {
            // The legend-settings button is hidden in full-screen mode, even when the inner Init
            // fails.
            bool retValue = this.dotDensityControl1.Init(mapLayer, showErrorMessage);
            this.dotDensityControl1.Toolbar.ButtonVisible_LegendSettings = !FullScreenManager.IsFullScreenActive;
            return retValue;
        }

        /// <summary>
        /// Holt eine Fehlermeldung, wenn die Initialisierung fehlgeschlagen ist.
        /// </summary>
        public override string InitializationErrorMessage
        {
            get { return this.dotDensityControl1.InitializationErrorMessage; }
        }

        /// <summary>
        /// Setzt die Präsentation am Kartenlayer.
        /// </summary>
        public override void SetPresentationToMapLayer()
        {
            try
            {
                // Called before PresentationDescription is read, so whatever it does to the inner
                // control's values is reflected in descr.
                this.dotDensityControl1.WorkAroundNumericUpDownEventBug();
                SymeLor.GeoMarketing.Api.DotDensityPresentationDescription descr = this.dotDensityControl1.PresentationDescription;
                SymeLor.GeoMarketing.Api.MapLayer mapLayer = this.dotDensityControl1.MapLayer;

                // Groups the four steps below so that a failure undoes the layout changes of the
                // earlier ones.
                mapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
                try
                {
                    mapLayer.Presentations.DotDensity.Initialize(descr);
                    // Keeps the description in the DialogManager, keyed by the layer key and the
                    // description's column key.
                    DialogManager.Instance.AddDotDensityPresentationDescription(mapLayer.Layer.Key, descr.ColumnKey, descr);
                    // Makes the applied state the baseline for later change detection.
                    DirtyChecker.SetInitialData(mapLayer, descr);
                    mapLayer.Presentations.DotDensity.Activate();
                    mapLayer.Map.Layout.CommitTransaction();
                }
                catch
                {
                    // Rolls back, then rethrows so the outer catch reports the error.
                    mapLayer.Map.Layout.RollbackTransaction();
                    throw;
                }
            }
            catch (Exception exc)
            {
                // Errors are reported here and not passed on to the caller.
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        /// <summary>
        /// Gibt zurück ob ein bestimmter Register gesetzt werden soll
        /// </summary>
        /// <param name="formatType">zu prüfender Format Reiter</param>
        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            // True only for point layers together with Fill, Pen or Symbol; every other layer type
            // or format gives false.
            return this.dotDensityControl1.MapLayer.Layer.Type == LayerType.PointLayer &&
                  (formatType == FormatType.Fill || formatType == FormatType.Pen || formatType == FormatType.Symbol);
        }

        /// <summary>
        /// Update the control to reflect changes in the project
        /// </summary>
        /// <param name="layer">layer that has changed</param>
        /// <param name="column">column that has changed</param>
        /// <param name="changes">kind of changes</param>
        /// <returns>True if the control is still valid after the action has been performed (thus does not need to be closed).</returns>
        public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
        {
            // Only the layer is passed on; the column and the change details are not used.
            return this.dotDensityControl1.UpdateAfterColumnsChanged(layer);
        }

        /// <summary>
        /// the control contains a textbox that has the focus
        /// </summary>
        public override bool HasAnyTextboxFocus()
        {
            return this.dotDensityControl1.HasAnyTextboxFocus();
        }

        /// <summary>
        /// Sichtbarkeit der Format Reiter einstellen
        /// </summary>
        /// <param name="formatControl">vorab instanziertes IndividualFormatControl_v13</param>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            // For point layers the Pen and Symbol tabs are shown and Unknown is hidden; other
            // layer types leave the tabs unchanged.
            if (this.dotDensityControl1.MapLayer.Layer.Type == LayerType.PointLayer)
            {
                formatControl.SetTabVisible(FormatType.Fill, true);
                formatControl.SetTabVisible(FormatType.Pen, true);
                formatControl.SetTabVisible(FormatType.Fill, false);
                formatControl.SetTabVisible(FormatType.Symbol, true);
                formatControl.SetTabVisible(FormatType.Unknown, false);
            }
        }

        /// <summary>
        /// Refreshes the dirty state of the page just selected and ignores a null tab; the routing
        /// is the same as in the other presentation controls.
        /// </summary>
        private void handle_ultraTabControl1_SelectedTabChanged(object sender, Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventArgs e)
        {
            if (e.Tab == null)
                return;

            if (e.Tab.Key == "Data")
                this.dotDensityControl1.UpdateDirtyState();
            else if (e.Tab.Key == PresentationBaseControl_v13.TAB_KEY_SETTINGS)
            {
                if (this._attachedSettingsControl != null)
                    this._attachedSettingsControl.UpdateDirtyState();
            }
            else if (this.AttachedFormatControl != null)
                this.AttachedFormatControl.UpdateDirtyState();
        }

        void handle_PresentationToolbar_ShowLegendSettingsClicked(object sender, EventArgs e)
        {
            // Opens the legend settings for the inner control's layer.
            this.ShowLegendSettings(this.dotDensityControl1.MapLayer);
        }

        #region Vom Designer generierter Code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the component container only on an explicit dispose and when one exists.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Builds the single "Data" tab hosting the inner control and applies the localized
        /// resources while layout is suspended.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DotDensityPresentationControl_v13));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.dotDensityControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.DotDensityControl();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.ultraTabPageControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraTabPageControl1
            // 
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Controls.Add(this.dotDensityControl1);
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // dotDensityControl1
            // 
            resources.ApplyResources(this.dotDensityControl1, "dotDensityControl1");
            this.dotDensityControl1.Name = "dotDensityControl1";
            // 
            // ultraTabControl1
            // 
            appearance1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            appearance1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(230)))), ((int)(((byte)(234)))));
            appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
            this.ultraTabControl1.Appearance = appearance1;
            appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.UseAlphaLevel;
            this.ultraTabControl1.ClientAreaAppearance = appearance2;
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.ExplorerBar;
            ultraTab1.Key = "Data";
            ultraTab1.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(ultraTab1, "ultraTab1");
            ultraTab1.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1});
            this.ultraTabControl1.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // DotDensityPresentationControl_v13
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "DotDensityPresentationControl_v13";
            resources.ApplyResources(this, "$this");
            this.ultraTabPageControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
