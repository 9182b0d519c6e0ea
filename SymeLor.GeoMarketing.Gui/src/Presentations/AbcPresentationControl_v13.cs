/*
 * Hosts the ABC presentation editor in a one-tab Infragistics tab control and forwards the base
 * presentation control's calls to the embedded ABCPresentationControl, which holds the map layer,
 * description, sizing info and toolbar. The constructor styles the Data tab, wires the tab-change
 * and legend-settings events, and then hands the tab control to the base for merged format tabs.
 * Several members dereference the inner control's MapLayer, so they need the layer that Init
 * passes in. SetPresentationToMapLayer first closes gaps between adjacent ranges with checkRanges,
 * then applies the description inside a layout transaction that is rolled back on failure.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using Infragistics.Win.UltraWinTabControl;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using System.Drawing;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    internal class AbcPresentationControl_v13 : PresentationBaseControl_v13
    {
        private System.ComponentModel.IContainer components;
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
        private ABCPresentationControl abcPresentationControl1;

        #region SECTION: construction, initialisation and destruction

        public AbcPresentationControl_v13()
        {
            InitializeComponent();

            // Without a GuiManager instance the constructor stops once the layout is built, so it
            // skips tab styling, event handlers, the help topic and the base format-tab setup.
            if (GuiManager.Instance == null)
            {
                return;
            }
            // Clearing the text leaves the tab showing only its image, centered both ways, while
            // the localized tooltip names the presentation.
            this.ultraTabControl1.Tabs["Data"].Text = "";
            this.ultraTabControl1.Tabs["Data"].ToolTipText = GuiManager.StringTable.Get("TT_PresentationTab_Data", GuiTools.GetPresentationString(LayerPresentationType.Abc));
            this.ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(LayerPresentationType.ABC);
            this.ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = Infragistics.Win.HAlign.Center;
            ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = Infragistics.Win.VAlign.Middle;

            ultraTabControl1.SelectedTabChanged += new SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);

            abcPresentationControl1.Toolbar.LegendSettingsClicked += handle_PresentationToolbar_ShowLegendSettingsClicked;

            this.HelpTopic = "abc-analyse.htm";

            // This comes last, so the base receives the tab control with its Data tab already
            // configured, together with that tab's key.
            base.InitForMergedFormatTabs(this.ultraTabControl1, "Data");
        }

        /// <summary>
        /// Returns the inner control's success flag unchanged. The legend-settings button is hidden
        /// while full-screen mode is active, whether or not initialisation succeeded.
        /// </summary>
        public override bool Init(MapLayer mapLayer, bool showErrorMessage)
        {
            bool result = this.abcPresentationControl1.Init(mapLayer, showErrorMessage);
            this.abcPresentationControl1.Toolbar.ButtonVisible_LegendSettings = !FullScreenManager.IsFullScreenActive;
            return result;
        }

        public override string InitializationErrorMessage
        {
            get { return abcPresentationControl1.InitializationErrorMessage; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a single tab keyed Data whose page holds the inner editor, plus the shared
        /// controls page. Layout is suspended before resources are applied and resumed only at the
        /// end, so the resource sizes and positions are laid out in one pass.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AbcPresentationControl_v13));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.abcPresentationControl1 = new ABCPresentationControl();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.ultraTabPageControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Controls.Add(this.abcPresentationControl1);
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            resources.ApplyResources(this.abcPresentationControl1, "abcPresentationControl1");
            this.abcPresentationControl1.Name = "abcPresentationControl1";
            appearance1.BackColor = System.Drawing.Color.FromArgb(246, 250, 254);
            appearance1.BorderColor = System.Drawing.Color.FromArgb(226, 230, 234);
            appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
            this.ultraTabControl1.Appearance = appearance1;
            appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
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
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.FromArgb(246, 250, 254);
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "AbcPresentationControl_v13";
            resources.ApplyResources(this, "$this");
            this.ultraTabPageControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion SECTION: construction, initialisation and destruction

        #region SECTION: update methods

        public override void SetPresentationToMapLayer()
        {
            try
            {
                /* Bugzilla 1930
                 * Ursache: In der AbcPresentation kommt es beim manuellen einstellen der Ranges zu 
                 * undefinierten Werten und damit zu Fehlern, beim Einfärben (cerateThemes folgende).
                 * Lösung: übergebene Ranges die manuell eingegeben wurden, werden auf Stetigkeit geprueft 
                 * und ggf. robuster gemacht.
                 * */
                AbcPresentationDescription presDesc = abcPresentationControl1.AbcPresentationDescription;
                MapLayer mapLayer = abcPresentationControl1.MapLayer;
                // This runs before the transaction and changes the description's ranges in place,
                // so Initialize, DialogManager and DirtyChecker all receive the adjusted ranges.
                // An exception here skips the transaction and goes straight to the outer handler.
                checkRanges(presDesc);

                // Groups initialisation, registration and activation, so a failure in any of them
                // rolls the layout back.
                mapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
                try
                {
                    mapLayer.Presentations.Abc.Initialize(presDesc, abcPresentationControl1.SizingInfo);
                    // Stores the applied description under the layer key and the description's
                    // column key.
                    DialogManager.Instance.AddAbcPresentationDescription(mapLayer.Layer.Key, presDesc.ColumnKey, presDesc);
                    // Records this description and sizing as the initial data for dirty checking,
                    // so later edits are compared with what was just applied.
                    DirtyChecker.SetInitialData(mapLayer, presDesc, abcPresentationControl1.SizingInfo);
                    mapLayer.Presentations.Abc.Activate();
                    mapLayer.Map.Layout.CommitTransaction();
                }
                catch
                {
                    mapLayer.Map.Layout.RollbackTransaction();
                    // The exception is rethrown after the rollback so that the outer handler
                    // reports it.
                    throw;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Dots layers allow Font and Fill, and Line and Regions layers allow only Fill. Any other
        /// layer type allows none. These are the same tabs that AdjustFormatTabsVisibility makes
        /// visible.
        /// </summary>
        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            // layer dots
            if (abcPresentationControl1.MapLayer.Layer.Type == LayerType.Dots)
            {
                if (formatType == FormatType.Font || formatType == FormatType.Fill)
                {
                    return true;
                }
                return false;
            }
            // layer line
            if (abcPresentationControl1.MapLayer.Layer.Type == LayerType.Line)
            {
                if (formatType == FormatType.Fill)
                {
                    return true;
                }
                return false;
            }
            // layer regions
            if (abcPresentationControl1.MapLayer.Layer.Type == LayerType.Regions)
            {
                if (formatType == FormatType.Fill)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Only the layer is forwarded. The changed column and the change details are not used, and
        /// the presentation is not reapplied here.
        /// </summary>
        public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
        {
            return abcPresentationControl1.UpdateAfterColumnsChanged(layer);
        }

        public override bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
        {
            return abcPresentationControl1.UpdateAfterMaplayerFilterChanged(mapLayer);
        }

        /// <summary>
        /// Content changes are passed on as a change in the layer's object count.
        /// </summary>
        public override bool UpdateAfterLayerContentChanged(Layer layer)
        {
            return abcPresentationControl1.UpdateAfterLayerObjectCountChanged(layer);
        }

        #endregion SECTION: update methods

        #region SECTION: misc

        public override bool HasAnyTextboxFocus()
        {
            return abcPresentationControl1.HasAnyTextboxFocus();
        }

        /// <summary>
        /// Shows Fill for every handled layer type and Font only for Dots layers, and hides Symbol,
        /// Pen and Shadow. For any other layer type no tab is touched, so earlier visibility
        /// settings remain.
        /// </summary>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            // layer dots
            if (abcPresentationControl1.MapLayer.Layer.Type == LayerType.Dots)
            {
                formatControl.SetTabVisible(FormatType.Symbol, false);
                formatControl.SetTabVisible(FormatType.Font, true);
                formatControl.SetTabVisible(FormatType.Pen, false);
                formatControl.SetTabVisible(FormatType.Fill, true);
                formatControl.SetTabVisible(FormatType.Shadow, false);
            }
                // layer line
            else if (abcPresentationControl1.MapLayer.Layer.Type == LayerType.Line)
            {
                formatControl.SetTabVisible(FormatType.Symbol, false);
                formatControl.SetTabVisible(FormatType.Font, false);
                formatControl.SetTabVisible(FormatType.Pen, false);
                formatControl.SetTabVisible(FormatType.Fill, true);
                formatControl.SetTabVisible(FormatType.Shadow, false);
            }
                // layer regions
            else if (abcPresentationControl1.MapLayer.Layer.Type == LayerType.Regions)
            {
                formatControl.SetTabVisible(FormatType.Symbol, false);
                formatControl.SetTabVisible(FormatType.Font, false);
                formatControl.SetTabVisible(FormatType.Pen, false);
                formatControl.SetTabVisible(FormatType.Fill, true);
                formatControl.SetTabVisible(FormatType.Shadow, false);
            }
        }

        #endregion SECTION: misc

        #region SECTION: Ranges

        /// <summary>
        /// Makes adjacent ranges contiguous by copying one shared bound over the other. In Highest
        /// or HigherAndEqual mode each high value becomes the next range's low value. In Lowest or
        /// LowerAndEqual mode each low value becomes the previous range's high value. For example,
        /// in Highest mode the ranges 0–10 and 12–20 become 0–12 and 12–20. The last high or the
        /// first low is never changed. Other modes, and arrays with zero or one range, stay as they
        /// are.
        /// </summary>
        private void checkRanges(AbcPresentationDescription ad)
        {
            if (ad.RangeBoundsMode == RangeBoundsMode.Highest || ad.RangeBoundsMode == RangeBoundsMode.HigherAndEqual)
                for (int i = 0; i < ad.Ranges.Length - 1; i++)
                    ad.Ranges[i].HighValue = ad.Ranges[i + 1].LowValue;
            else if (ad.RangeBoundsMode == RangeBoundsMode.Lowest || ad.RangeBoundsMode == RangeBoundsMode.LowerAndEqual)
                for (int i = 1; i < ad.Ranges.Length; i++)
                    ad.Ranges[i].LowValue = ad.Ranges[i - 1].HighValue;
        }

        #endregion

        #region SECTION: event handling

        /// <summary>
        /// Refreshes the dirty state of the page just shown: the inner editor for Data, the
        /// attached settings control for the settings tab, and the attached format control for any
        /// other tab. A null tab or a missing control is skipped.
        /// </summary>
        private void handle_ultraTabControl1_SelectedTabChanged(object sender, SelectedTabChangedEventArgs e)
        {
            if (e.Tab == null)
            {
                return;
            }
            if (e.Tab.Key == "Data")
            {
                this.abcPresentationControl1.UpdateDirtyState();
                return;
            }
            if (e.Tab.Key == TAB_KEY_SETTINGS)
            {
                if (this._attachedSettingsControl != null)
                {
                    this._attachedSettingsControl.UpdateDirtyState();
                }
                return;
            }
            if (this.AttachedFormatControl != null)
            {
                this.AttachedFormatControl.UpdateDirtyState();
            }
        }

        /// <summary>
        /// Opens the legend settings for the layer that the inner editor currently holds.
        /// </summary>
        private void handle_PresentationToolbar_ShowLegendSettingsClicked(object sender, EventArgs e)
        {
            ShowLegendSettings(abcPresentationControl1.MapLayer);
        }

        #endregion SECTION: event handling
    }
}
