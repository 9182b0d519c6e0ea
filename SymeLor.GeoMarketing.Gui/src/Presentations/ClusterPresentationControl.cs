/*
 * Hosts a cluster presentation in a single "Data" tab and delegates initialisation, column
 * updates, focus checks and the error text to the embedded ClusterControl.
 * SetPresentationToMapLayer reads the cluster data and map layer from that control. Inside a
 * layout transaction it then initialises the layer's cluster presentation, stores the data with
 * DialogManager, resets the dirty checker and activates the presentation. Switching tabs refreshes
 * the dirty state of the data, settings or format control on the selected tab. Of the format tabs,
 * only Color is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Gui.Presentations.Cluster;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    internal class ClusterPresentationControl : PresentationBaseControl_v13
    {
        #region --- Fields ---

        private System.ComponentModel.IContainer components;
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
        private ClusterControl clusterControl1;

        #endregion

        #region --- Constructor ---

        public ClusterPresentationControl()
        {
            InitializeComponent();

            // only for designer
            if (GuiManager.Instance == null) { return; }

            // Sets up the "Data" tab
            this.ultraTabControl1.Tabs["Data"].Text = "";
            // The tab text is emptied so the tab shows only the centred presentation image, while
            // the tooltip names the presentation type.
            this.ultraTabControl1.Tabs["Data"].ToolTipText =
                GuiManager.StringTable.Get("TT_PresentationTab_Data", GuiTools.GetPresentationString(LayerPresentationType.Cluster));
            this.ultraTabControl1.Tabs["Data"].Appearance.Image =
                GuiTools.GetPresentationImage(LayerPresentationType.Cluster);
            this.ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = Infragistics.Win.HAlign.Center;
            this.ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = Infragistics.Win.VAlign.Middle;

            // Adds all event handlers to the controls
            // overall elements
            this.ultraTabControl1.SelectedTabChanged +=
                new Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);

            // presentation toolbar
            this.clusterControl1.Toolbar.LegendSettingsClicked +=
                new EventHandler(handle_PresentationToolbar_ShowLegendSettingsClicked);

            // help
            HelpTopic = "cluster.htm";

            // Runs last, after the Data tab's text, tooltip, image and event wiring are set up,
            // and passes the key of the tab that holds the presentation data.
            this.InitForMergedFormatTabs(this.ultraTabControl1, "Data");
        }

        #endregion

        #region --- Init ---

        /// <summary>
        /// The result is whatever ClusterControl.Init returns; when it is false,
        /// InitializationErrorMessage exposes that control's message.
        /// </summary>
        public override bool Init(MapLayer mapLayer, bool showErrorMessage)
        {
            return this.clusterControl1.Init(mapLayer, showErrorMessage);
        }

        #endregion

        #region --- Apply all changes to the map layer ---

        public override void SetPresentationToMapLayer()
        {
            try
            {
                // Both values come from the embedded control, so it must have been initialised
                // with a map layer before this runs.
                ClusterPresentationDescription clusterData = this.clusterControl1.ClusterData;
                MapLayer mapLayer = this.clusterControl1.MapLayer;

                // Transaction for commit/rollback
                ((Map)mapLayer.Map).Layout.StartTransaction("TA_MapLayer_SetPresentation");
                // On failure the layout is rolled back and the exception is rethrown to the outer
                // catch, which passes it to HandleUnexpectedException instead of letting it escape
                // this method.
                try
                {
                    // Order matters: the presentation is initialised first, the stored data and
                    // the dirty checker's baseline are then set to that same clusterData, and
                    // activation comes last.
                    mapLayer.Presentations.Cluster.Initialize(clusterData);

                    // stores the current cluster data
                    DialogManager.Instance.AddClusterData(mapLayer.Layer.Key, clusterData);

                    // dirty checker sets its initial data
                    DirtyChecker.SetInitialData(mapLayer, clusterData);

                    // and realize the presentation (activate)
                    mapLayer.Presentations.Cluster.Activate();
                }
                catch
                {
                    ((Map)mapLayer.Map).Layout.RollbackTransaction();
                    throw;
                }
                finally
                {
                    ((Map)mapLayer.Map).Layout.CommitTransaction();
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        #endregion

        #region --- Which format tabs that are visible? ---

        /// <summary>
        /// Returns true only for Color, in step with AdjustFormatTabsVisibility below.
        /// </summary>
        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            if (formatType == FormatType.Color) return true;
            return false;   // all other tabs is hidden
        }

        #endregion

        #region --- UpdateAfterColumnsChanged ---

        /// <summary>
        /// The column and change details are ignored; ClusterControl gets only the layer.
        /// </summary>
        public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
        {
            return this.clusterControl1.UpdateAfterColumnsChanged(layer);
        }

        #endregion

        #region --- Are any control textboxes focused? ---
        /// <summary>
        /// Returns true if any textbox in the control is focused.
        /// </summary>
        /// <returns></returns>
        public override bool HasAnyTextboxFocus()
        {
            return this.clusterControl1.HasAnyTextboxFocus();
        }
        #endregion

        #region --- Hide format tabs ---
        /// <summary>
        /// Will hide the irrelevant format types.
        /// </summary>
        /// <param name="formatControl"></param>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            // Every listed format tab except Color is hidden, matching IsFormatTypeVisible.
            formatControl.SetTabVisible(FormatType.VerticalAxis, false);
            formatControl.SetTabVisible(FormatType.HorizontalAxis, false);
            formatControl.SetTabVisible(FormatType.Hatching, false);
            formatControl.SetTabVisible(FormatType.Color, true);
            formatControl.SetTabVisible(FormatType.Price, false);
        }
        #endregion

        #region --- Initialization Error Message ---

        public override string InitializationErrorMessage
        {
            get { return clusterControl1.InitializationErrorMessage; }
        }

        #endregion

        #region --- Event Handlers ---

        /// <summary>
        /// Updates dirty status when changing tabs:
        /// </summary>
        private void handle_ultraTabControl1_SelectedTabChanged(object sender, Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventArgs e)
        {
            // A null tab is ignored, so no dirty state is refreshed.
            if (e.Tab == null) return;

            // Dispatch is by tab key: "Data" goes to ClusterControl, the settings key goes to the
            // attached settings control if any, and any other tab goes to the attached format
            // control if one exists.
            if (e.Tab.Key == "Data")
            {
                this.clusterControl1.UpdateDirtyState();
            }
            else if (e.Tab.Key == TAB_KEY_SETTINGS)
            {
                if (this._attachedSettingsControl != null)
                    this._attachedSettingsControl.UpdateDirtyState();
            }
            else if (this.AttachedFormatControl != null)
            {
                this.AttachedFormatControl.UpdateDirtyState();
            }
        }

        private void handle_PresentationToolbar_ShowLegendSettingsClicked(object sender, EventArgs e)
        {
            // Opens the legend settings for the map layer currently held by ClusterControl.
            base.ShowLegendSettings(this.clusterControl1.MapLayer);
        }

        #endregion

        #region --- Dispose ---

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region --- InitializeComponent ---

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClusterPresentationControl));
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab9 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.clusterControl1 = new SymeLor.GeoMarketing.Gui.Presentations.Cluster.ClusterControl();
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
            this.ultraTabPageControl1.Controls.Add(this.clusterControl1);
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // clusterControl1
            // 
            resources.ApplyResources(this.clusterControl1, "clusterControl1");
            this.clusterControl1.Name = "clusterControl1";
            // 
            // ultraTabControl1
            // 
            appearance4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            appearance4.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(230)))), ((int)(((byte)(234)))));
            appearance4.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
            this.ultraTabControl1.Appearance = appearance4;
            appearance5.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
            this.ultraTabControl1.ClientAreaAppearance = appearance5;
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.OfficeXP;
            ultraTab9.Key = "Data";
            ultraTab9.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(ultraTab9, "ultraTab1");
            ultraTab9.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab9});
            this.ultraTabControl1.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // ClusterPresentationControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "ClusterPresentationControl";
            this.ultraTabPageControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
