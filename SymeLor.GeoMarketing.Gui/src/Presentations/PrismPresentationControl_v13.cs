/*
 * Hosts the prism presentation editor inside a single tab page keyed "Data" and adapts it to the
 * v13 presentation base class. Nearly every override forwards to the inner
 * PrismPresentationControl, which holds the map layer and the presentation description.
 * SetPresentationToMapLayer reads that description and applies it to the layer's prism
 * presentation inside a layout transaction, recording it as the dirty-check baseline. Tab switches
 * refresh the dirty state of whichever page becomes visible, and the inner toolbar's legend
 * settings button opens the legend settings for the inner control's map layer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    /// <summary>
    /// Controlling class for the prism presentation.
    /// </summary>
	internal class PrismPresentationControl_v13 : PresentationBaseControl_v13
	{
        #region designer fields
        private System.ComponentModel.IContainer components;
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
        private PrismPresentationControl prismPresentationControl1;
        #endregion

		#region constructor/destructor ============================================

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="PrismPresentationControl_v13"/>-Klasse.
        /// </summary>
        public PrismPresentationControl_v13()
        {
            InitializeComponent();

            // Without a GuiManager instance the constructor stops after the designer setup, so the
            // tab keeps its resource text, none of the handlers below are attached and HelpTopic
            // stays unset.
            if (GuiManager.Instance == null)
                return;

            // The tab text is cleared so the tab shows only the prism image, centred both ways,
            // with a localized tooltip naming the presentation type.
            ultraTabControl1.Tabs["Data"].Text = String.Empty;
            ultraTabControl1.Tabs["Data"].ToolTipText = GuiManager.StringTable.Get("TT_PresentationTab_Data", new object[] { GuiTools.GetPresentationString(LayerPresentationType.Prism) });
            ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(LayerPresentationType.Prism);
            ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = Infragistics.Win.HAlign.Center;
            ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = Infragistics.Win.VAlign.Middle;
            ultraTabControl1.SelectedTabChanged += new Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);

            prismPresentationControl1.Toolbar.LegendSettingsClicked += new EventHandler(handle_PresentationToolbar_ShowLegendSettingsClicked);

            HelpTopic = "3d-prismen.htm";

            // Runs after the Data tab has been styled and the handlers attached; the base class
            // receives the tab control and the key of the data tab.
            InitForMergedFormatTabs(ultraTabControl1, "Data");
        }

        /// <summary>
        /// Releases the resources used by this control.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
        #endregion

        #region designer ===========================================================
        /// <summary>
        /// Designer code: one tab keyed "Data" whose page hosts the inner prism control, plus the
        /// shared controls page; layout values come from the resource file.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrismPresentationControl_v13));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.prismPresentationControl1 = new PrismPresentationControl();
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
            this.ultraTabPageControl1.Controls.Add(this.prismPresentationControl1);
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // prismPresentationControl1
            // 
            resources.ApplyResources(this.prismPresentationControl1, "prismPresentationControl1");
            this.prismPresentationControl1.Name = "prismPresentationControl1";
            // 
            // ultraTabControl1
            // 
            appearance1.BackColor = System.Drawing.Color.FromArgb(246, 250, 254);
            appearance1.BorderColor = System.Drawing.Color.FromArgb(226, 230, 234);
            appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
            this.ultraTabControl1.Appearance = appearance1;
            appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.UseAlphaLevel;
            this.ultraTabControl1.ClientAreaAppearance = appearance2;
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.Office2003;
            ultraTab1.Key = "Data";
            ultraTab1.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(ultraTab1, "ultraTab1");
            ultraTab1.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] { ultraTab1 });
            this.ultraTabControl1.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // PrismPresentationControl_v13
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.FromArgb(246, 250, 254);
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "PrismPresentationControl_v13";
            resources.ApplyResources(this, "$this");
            this.ultraTabPageControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        #region from PresentationBaseControl ======================================

        /// <summary>
        /// Initialization and its success flag come from the inner control; the legend settings
        /// button visibility is set afterwards whatever that result is.
        /// </summary>
        public override bool Init(MapLayer mapLayer, bool showErrorMessage)
        {
            var ret = prismPresentationControl1.Init(mapLayer, showErrorMessage);
            // 30773: Show settings button only for normal mode
            prismPresentationControl1.Toolbar.ButtonVisible_LegendSettings = FullScreenManager.IsFullScreenActive ? false : true;
            return ret;
        }

        /// <summary>
        /// Gets the error message after failed initialization.
        /// </summary>
        public override string InitializationErrorMessage
        {
            get
            {
                return prismPresentationControl1.InitializationErrorMessage;
            }
        }

        /// <summary>
        /// Applies the settings of this class to the current MapLayer
        /// </summary>
        public override void SetPresentationToMapLayer()
        {
            // Two levels of handling: a failure inside the transaction rolls it back and is
            // rethrown, and every exception, including one from reading the layer or its layout
            // before the transaction starts, ends in GuiTools.HandleUnexpectedException rather
            // than reaching the caller.
            try
            {
                PrismPresentationDescription pd = prismPresentationControl1.PresentationDescription;
                
                MapLayer mapLayer = prismPresentationControl1.MapLayer;
                Layout layout = mapLayer.Map.Layout;

                layout.StartTransaction("TA_MapLayer_SetPresentation");
                try
                {
                    // Order of steps: the prism presentation is initialized from the description,
                    // the description becomes the dirty checker's baseline for this layer, then
                    // the presentation is activated and the transaction committed.
                    mapLayer.Presentations.Prism.Initialize(pd);
                    DirtyChecker.SetInitialData(mapLayer, pd);
                    mapLayer.Presentations.Prism.Activate();
                    layout.CommitTransaction();
                }
                catch
                {
                    layout.RollbackTransaction();
                    throw;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Only GIS object layers show format tabs here, and then only Fill and Pen; for example a
        /// Pen query on another layer type returns false.
        /// </summary>
        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            if (prismPresentationControl1.MapLayer.Layer.Type != LayerType.GisObjects)
                return false;

            if (formatType == FormatType.Fill || formatType == FormatType.Pen)
                return true;

            return false;
        }

        /// <summary>
        /// Update after columns changed.
        /// </summary>
        /// <param name="layer">Layer that is beeing changed.</param>
        /// <param name="column">Single column that is beeing changed.</param>
        /// <param name="changes">Change information for the columns.</param>
        /// <returns>True if the presentation has taken care of drawing.</returns>
        public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
        {
            // The column and change details are not passed on; the inner control is updated from
            // the layer alone and its result is returned as it is.
            return prismPresentationControl1.UpdateAfterColumnsChanged(layer);
        }

        public override bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
        {
            return prismPresentationControl1.UpdateAfterMaplayerFilterChanged(mapLayer);
        }

        public override bool UpdateAfterLayerContentChanged(Layer layer)
        {
            // A content change is handled as an object count change on the inner control.
            return prismPresentationControl1.UpdateAfterLayerObjectCountChanged(layer);
        }

        #endregion

        #region other members =====================================================

        /// <summary>
        /// Determines whether any of the child textbox controls has the focus.
        /// </summary>
        /// <returns>True if the focus is with a child textbox</returns>
        public override bool HasAnyTextboxFocus()
        {
            return prismPresentationControl1.HasAnyTextboxFocus();
        }

        /// <summary>
        /// For GIS object layers the calls end with the Fill and Pen tabs visible and the Unknown
        /// tab hidden; other layer types leave the format control's tabs as they are.
        /// </summary>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            if (prismPresentationControl1.MapLayer.Layer.Type == LayerType.GisObjects)
            {
                formatControl.SetTabVisible(FormatType.Fill, false);
                formatControl.SetTabVisible(FormatType.Fill, true);
                formatControl.SetTabVisible(FormatType.Unknown, false);
                formatControl.SetTabVisible(FormatType.Pen, true);
                formatControl.SetTabVisible(FormatType.Unknown, false);
            }
        }

		#endregion

		#region utils =============================================================
        /// <summary>
        /// Aligns neighbouring range bounds by bounds mode. In the high-based modes each HighValue
        /// takes the next range's LowValue, so 0–10 and 12–20 become 0–12 and 12–20; in the
        /// low-based modes each LowValue takes the previous HighValue, giving 0–10 and 10–20. The
        /// last high or first low is left alone, and other modes change nothing.
        /// </summary>
        private void checkRanges( PrismPresentationDescription pd )
        {
            if( pd.RangeBoundsMode == RangeBoundsMode.HighLowBounds || pd.RangeBoundsMode == RangeBoundsMode.HighOnlyBounds )
            {
                for( int i = 0; i < pd.Ranges.Length-1; i++ )
                    pd.Ranges[i].HighValue = pd.Ranges[i+1].LowValue;
            }
            else if( pd.RangeBoundsMode == RangeBoundsMode.LowHighBounds || pd.RangeBoundsMode == RangeBoundsMode.LowOnlyBounds )
            {
                for( int i = 1; i < pd.Ranges.Length; i++ )
                    pd.Ranges[i].LowValue = pd.Ranges[i-1].HighValue;
            }
        }

        #endregion

        #region event handler =======================================================

        /// <summary>
        /// Refreshes the dirty state of the page just shown: the inner prism control for "Data",
        /// the attached settings control for the settings tab, and the attached format control for
        /// any other key; a null tab or a missing control does nothing.
        /// </summary>
        private void handle_ultraTabControl1_SelectedTabChanged(object sender, Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventArgs e)
        {
            if (e.Tab == null)
                return;

            if (e.Tab.Key == "Data")
            {
                prismPresentationControl1.UpdateDirtyState();
                return;
            }

            if (e.Tab.Key == TAB_KEY_SETTINGS)
            {
                if (_attachedSettingsControl != null)
                    _attachedSettingsControl.UpdateDirtyState();
                return;
            }

            if (AttachedFormatControl != null)
                AttachedFormatControl.UpdateDirtyState();
        }

        private void handle_PresentationToolbar_ShowLegendSettingsClicked(object sender, EventArgs e)
        {
            ShowLegendSettings(prismPresentationControl1.MapLayer);
        }
        #endregion
    }
}
