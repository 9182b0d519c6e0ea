/*
 * Adapts an inner Delaunay presentation control to the v13 presentation base by hosting it on a
 * single "Data" tab. The interface members mostly forward to that inner control.
 * SetPresentationToMapLayer takes the inner control's description and map layer, aligns
 * neighbouring range bounds, and then applies the description inside a map layout transaction. Tab
 * switches refresh the dirty state of whichever panel became visible. For point layers, format
 * choices are narrowed to pen and fill.
 */
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using Infragistics.Win;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    class DelaunayPresentationControl_v13 : PresentationBaseControl_v13
    {
        #region Ctor...

        public DelaunayPresentationControl_v13()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            
            // Returning here skips all tab setup, both event subscriptions, the help topic and
            // InitForMergedFormatTabs, so a control built this way has none of them.
            if (GuiManager.Instance == null) // workaround for problems with the UIElementBuilder (only used at designtime)
                return;

            // The tab text is cleared so only the centred image identifies the tab; the localized
            // name appears in the tooltip instead.
            ultraTabControl1.Tabs["Data"].Text = "";
            ultraTabControl1.Tabs["Data"].ToolTipText = GuiManager.StringTable.Get("TT_PresentationTab_Data", GuiTools.GetPresentationString(LayerPresentationType.Delaunay));
            ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(LayerPresentationType.Delaunay);
            ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = HAlign.Center;
            ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = VAlign.Middle;

            ultraTabControl1.SelectedTabChanged += new Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);
            delaunayPresentationControl1.Toolbar.LegendSettingsClicked += handle_PresentationToolbar_ShowLegendSettingsClicked;

            HelpTopic = "delaunay-analyse.htm";
            InitForMergedFormatTabs(ultraTabControl1, "Data");
        }

        #endregion

        #region Interface

        /// <summary>
        /// The legend settings button is shown or hidden once, here, from the full-screen state at
        /// the time of Init; a later change of full-screen state is not picked up by this method.
        /// </summary>
        public override bool Init(MapLayer mapLayer, bool showErrorMessage)
        {
            bool ret = delaunayPresentationControl1.Init(mapLayer, showErrorMessage);
            delaunayPresentationControl1.Toolbar.ButtonVisible_LegendSettings = !FullScreenManager.IsFullScreenActive;
            return ret;
        }

        public override string InitializationErrorMessage { get { return delaunayPresentationControl1.InitializationErrorMessage; } }

        public override void SetPresentationToMapLayer()
        {
            try
            {
                DelaunayPresentationDescription pd = delaunayPresentationControl1.PresentationDescription;
                MapLayer ml = delaunayPresentationControl1.MapLayer;

                // checkRanges changes pd in place, so the aligned bounds are what Initialize, the
                // DialogManager store and DirtyChecker all receive. A failure here happens before
                // the transaction starts, so only the outer catch handles it.
                checkRanges(pd);

                // If any step inside throws, the layout transaction is rolled back and the
                // exception rethrown to the outer catch. That catch reports it through
                // HandleUnexpectedException, so no exception reaches the caller.
                ml.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
                try
                {
                    ml.Presentations.Delaunay.Initialize(pd);
                    // The description is stored under both the layer key and the description's
                    // column key.
                    DialogManager.Instance.AddDelaunayPresentationDescription(ml.Layer.Key, pd.ColumnKey, pd);
                    DirtyChecker.SetInitialData(ml, pd);
                    ml.Presentations.Delaunay.Activate();
                    ml.Map.Layout.CommitTransaction();
                }
                catch
                {
                    ml.Map.Layout.RollbackTransaction();
                    throw;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Only Pen and Fill are visible, and only for point layers; every other format type, and
        /// every type on non-point layers, returns false.
        /// </summary>
        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            if (delaunayPresentationControl1.MapLayer.Layer.Type == LayerType.Point)
            {
                if (formatType == FormatType.Pen || formatType == FormatType.Fill) 
                    return true;
                return false;
            }
            return false;
        }

        public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
        {
            return delaunayPresentationControl1.UpdateAfterColumnsChanged(layer);
        }

        public override bool HasAnyTextboxFocus()
        {
            return delaunayPresentationControl1.HasAnyTextboxFocus();
        }
        #endregion

        #region Protected...

        /// <summary>
        /// For non-point layers this method changes no tab visibility.
        /// </summary>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            if (delaunayPresentationControl1.MapLayer.Layer.Type == LayerType.Point)
            {
                formatControl.SetTabVisible(FormatType.Unknown, false);
                formatControl.SetTabVisible(FormatType.Symbol, false);
                formatControl.SetTabVisible(FormatType.Pen, true);
                formatControl.SetTabVisible(FormatType.Fill, true);
                formatControl.SetTabVisible(FormatType.Font, false);
            }
        }

        #endregion

        #region Private... 


        /// <summary>
        /// In the first pair of modes, each range's high value is copied from the next range's low
        /// value, and the last range's high is kept. In the second pair, each low value is copied
        /// from the previous range's high, and the first range's low is kept. Example:
        /// [0,10],[12,20],[25,30] becomes [0,12],[12,25],[25,30] in the first case and
        /// [0,10],[10,20],[20,30] in the second. Arrays of zero or one range, and all other modes,
        /// are left unchanged.
        /// </summary>
        private void checkRanges(DelaunayPresentationDescription dd)
        {
            if (dd.RangeBoundsMode == RangeBoundsMode.GrEq_Le || dd.RangeBoundsMode == RangeBoundsMode.Gr_LeEq)
            {
                for (int i = 0; i < dd.Ranges.Length - 1; ++i)
                {
                    dd.Ranges[i].HighValue = dd.Ranges[i + 1].LowValue;
                }
            }
            else if (dd.RangeBoundsMode == RangeBoundsMode.LeEq_Lt || dd.RangeBoundsMode == RangeBoundsMode.Le_LtEq)
            {
                for (int i = 1; i < dd.Ranges.Length; ++i)
                {
                    dd.Ranges[i].LowValue = dd.Ranges[i - 1].HighValue;
                }
            }
        }

        #region event handlers

        /// <summary>
        /// A null tab is ignored. The "Data" key refreshes the inner control, TAB_KEY_SETTINGS
        /// refreshes the attached settings control if there is one, and any other key is treated as
        /// a format tab.
        /// </summary>
        void handle_ultraTabControl1_SelectedTabChanged(object sender, Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventArgs e)
        {
            if (e.Tab == null)
                return;

            if (e.Tab.Key == "Data")
            {
                delaunayPresentationControl1.UpdateDirtyState();
            }
            else if (e.Tab.Key == TAB_KEY_SETTINGS)
            {   // presentation settings
                if (_attachedSettingsControl != null)
                    _attachedSettingsControl.UpdateDirtyState();
            }
            else // a tab with format tools has been selected.
            {
                if (AttachedFormatControl != null)
                    AttachedFormatControl.UpdateDirtyState();
            }
        }

        void handle_PresentationToolbar_ShowLegendSettingsClicked(object sender, EventArgs e)
        {
            // The legend settings are opened for the inner control's map layer, the one it
            // received in Init.
            ShowLegendSettings(delaunayPresentationControl1.MapLayer);
        }

        #endregion

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // The designer components are disposed only on an explicit dispose; base.Dispose runs
            // in both cases.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #endregion

        #region Designer Code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DelaunayPresentationControl_v13));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.delaunayPresentationControl1 = new DelaunayPresentationControl();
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
            this.ultraTabPageControl1.Controls.Add(this.delaunayPresentationControl1);
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // delaunayPresentationControl1
            // 
            resources.ApplyResources(this.delaunayPresentationControl1, "delaunayPresentationControl1");
            this.delaunayPresentationControl1.MaxDistance = 150F;
            this.delaunayPresentationControl1.Name = "delaunayPresentationControl1";
            // 
            // ultraTabControl1
            // 
            appearance1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            appearance1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(230)))), ((int)(((byte)(234)))));
            appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
            this.ultraTabControl1.Appearance = appearance1;
            appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
            this.ultraTabControl1.ClientAreaAppearance = appearance2;
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.VisualStudio2010Dock;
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
            // DelaunayPresentationControl_v13
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "DelaunayPresentationControl_v13";
            resources.ApplyResources(this, "$this");
            this.ultraTabPageControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #region Fields

        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
        /// <summary>
        /// The inner control holds the presentation description and map layer that every interface
        /// member here reads or forwards to.
        /// </summary>
        private DelaunayPresentationControl delaunayPresentationControl1;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #endregion
    }
}
