/*
 * Configures a distance-to-matched-location presentation for one map layer through four tabs:
 * location matching, distance settings, histogram and legend. init hands the layer to the matching
 * and distance controls, and it must succeed before the form is shown, because Load reads the
 * distance control's MapLayer. Changing the match writes the new keys into the description and
 * marks the histogram as stale. Changing the description rebuilds the legend and the histogram,
 * and legend edits are written back into the description. OK aligns the range bounds, copies in
 * the legend settings and applies the description inside a layout transaction. The
 * _MatchingChanged flag decides whether histogram heights are recomputed or reused.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Api = SymeLor.GeoMarketing.Api;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinTabControl;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;

#endregion

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    internal class frmDistanceToAssignedLocation : DefaultModalFormBase
    {
        Button btnCancel;
        Button btnOK;
        UltraTabControl ultraTabControl1;
        UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        UltraTabPageControl ultraTabPageControl1;
        UltraTabPageControl ultraTabPageControl2;
        LegendControl legendControl1;
        DistanceToAssignedLocationControl distanceToAssignedLocationControl1;
        UltraTabPageControl ultraTabPageControl3;
        SymeLor.GeoMarketing.Gui.Presentations.CommonControls.MatchLocationControl matchLocationControl1;
        UltraTabPageControl ultraTabPageControl4;
        HistogramControl histogramControl1;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Starts true so that the first initHistogram call computes heights. The matching handler
        /// sets it again, and initHistogram clears it after CreateHistogram has run.
        /// </summary>
        bool _MatchingChanged = true;

        public frmDistanceToAssignedLocation()
        {
            // Diese Methode ist für die Windows Form-Designerunterstützung erforderlich.
            InitializeComponent();
            HelpTopic = "DistanceToAssignedLocation.htm";
            // Runs after InitializeComponent because the buttons exist only then. The string-table
            // texts replace the captions applied from resources.
            initStrings();
        }

        void initStrings()
        {
            btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
        }

        /// <summary>
        /// Returns false and shows the NoPointLayerPresent hint when the matching control rejects
        /// the layer, and the distance control is then not initialized. Otherwise the result is
        /// true only when the distance control reports an empty InitializationErrorMessage.
        /// </summary>
        public bool init(MapLayer maplayer)
        {
            if (!matchLocationControl1.Init(maplayer))
            {
                GuiMessages.ShowHint(GuiManager.StringTable.Get("NoPointLayerPresent"));
                return false;
            }
            distanceToAssignedLocationControl1.Init(maplayer, true);
            return distanceToAssignedLocationControl1.InitializationErrorMessage == "";
        }

        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent() {
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance9 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab4 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDistanceToAssignedLocation));
            this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.ultraTabPageControl4 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.distanceToAssignedLocationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.DistanceToAssignedLocationControl();
            this.legendControl1 = new SymeLor.GeoMarketing.Gui.Presentations.LegendControl();
            this.matchLocationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.MatchLocationControl();
            this.histogramControl1 = new SymeLor.GeoMarketing.Gui.HistogramControl();
            this.ultraTabPageControl3.SuspendLayout();
            this.ultraTabPageControl1.SuspendLayout();
            this.ultraTabPageControl4.SuspendLayout();
            this.ultraTabPageControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraTabPageControl3
            // 
            this.ultraTabPageControl3.Controls.Add(this.matchLocationControl1);
            resources.ApplyResources(this.ultraTabPageControl3, "ultraTabPageControl3");
            this.ultraTabPageControl3.Name = "ultraTabPageControl3";
            // 
            // ultraTabPageControl1
            // 
            this.ultraTabPageControl1.Controls.Add(this.distanceToAssignedLocationControl1);
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // ultraTabPageControl4
            // 
            this.ultraTabPageControl4.Controls.Add(this.histogramControl1);
            resources.ApplyResources(this.ultraTabPageControl4, "ultraTabPageControl4");
            this.ultraTabPageControl4.Name = "ultraTabPageControl4";
            // 
            // ultraTabPageControl2
            // 
            this.ultraTabPageControl2.Controls.Add(this.legendControl1);
            resources.ApplyResources(this.ultraTabPageControl2, "ultraTabPageControl2");
            this.ultraTabPageControl2.Name = "ultraTabPageControl2";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // ultraTabControl1
            // 
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            appearance4.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
            resources.ApplyResources(appearance4.FontData, "appearance1.FontData");
            resources.ApplyResources(appearance4, "appearance1");
            appearance4.ForceApplyResources = "FontData|";
            this.ultraTabControl1.Appearance = appearance4;
            appearance9.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
            resources.ApplyResources(appearance9.FontData, "appearance2.FontData");
            resources.ApplyResources(appearance9, "appearance2");
            appearance9.ForceApplyResources = "FontData|";
            this.ultraTabControl1.ClientAreaAppearance = appearance9;
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl3);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl4);
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            ultraTab1.TabPage = this.ultraTabPageControl3;
            resources.ApplyResources(ultraTab1, "ultraTab1");
            ultraTab1.ForceApplyResources = "";
            ultraTab2.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            ultraTab2.ForceApplyResources = "";
            ultraTab3.TabPage = this.ultraTabPageControl4;
            resources.ApplyResources(ultraTab3, "ultraTab3");
            ultraTab3.ForceApplyResources = "";
            ultraTab4.TabPage = this.ultraTabPageControl2;
            resources.ApplyResources(ultraTab4, "ultraTab4");
            ultraTab4.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1,
            ultraTab2,
            ultraTab3,
            ultraTab4});
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // distanceToAssignedLocationControl1
            // 
            resources.ApplyResources(this.distanceToAssignedLocationControl1, "distanceToAssignedLocationControl1");
            this.distanceToAssignedLocationControl1.LayerMode = "RgBrush";
            this.distanceToAssignedLocationControl1.Name = "distanceToAssignedLocationControl1";
            this.distanceToAssignedLocationControl1.SymbolSize = 5F;
            this.distanceToAssignedLocationControl1.DistanceToMatchedLocationPresentationDescriptionChanged += new SymeLor.GeoMarketing.Gui.Presentations.DistanceToAssignedLocationControl.PositionAwareEventHandler(this.distanceToAssignedLocationControl1_DistanceToMatchedLocationPresentationDescriptionChanged);
            this.distanceToAssignedLocationControl1.AskForMatching += new System.EventHandler(this.distanceToAssignedLocationControl1_AskForMatching);
            // 
            // legendControl1
            // 
            resources.ApplyResources(this.legendControl1, "legendControl1");
            this.legendControl1.LegendColumnCount = 1;
            this.legendControl1.Name = "legendControl1";
            this.legendControl1.ShowColumnCountOption = true;
            this.legendControl1.ShowLegend = false;
            this.legendControl1.ShowObjectCount = false;
            this.legendControl1.ShowObjectCountOption = true;
            this.legendControl1.SubTitle = "Ein Untertitel";
            this.legendControl1.Title = "Ein Titel";
            this.legendControl1.UseDefaultText = true;
            this.legendControl1.LegendChanged += new System.EventHandler(this.legendControl1_LegendChanged);
            // 
            // matchLocationControl1
            // 
            resources.ApplyResources(this.matchLocationControl1, "matchLocationControl1");
            this.matchLocationControl1.LocationColumnKey = "-2147483648";
            this.matchLocationControl1.LocationLayerKey = GuiStrings.CategoryControlCategoryFormat;
            this.matchLocationControl1.Name = "matchLocationControl1";
            this.matchLocationControl1.ShowNoLocation = false;
            this.matchLocationControl1.TargetColumnKey = GuiStrings.CategoryControlCategoryFormat;
            this.matchLocationControl1.MatchingChanged += new System.EventHandler(this.matchLocationControl1_MatchingChanged);
            // 
            // histogramControl1
            // 
            this.histogramControl1.ColumnKey = "-2147483648";
            this.histogramControl1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.PointLayer;
            this.histogramControl1.Heights = null;
            resources.ApplyResources(this.histogramControl1, "histogramControl1");
            this.histogramControl1.MapLayer = null;
            this.histogramControl1.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.histogramControl1.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.histogramControl1.Name = "histogramControl1";
            this.histogramControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.Continuous;
            this.histogramControl1.Ranges = null;
            // 
            // frmDistanceToAssignedLocation
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.ultraTabControl1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Name = "frmDistanceToAssignedLocation";
            this.Load += new System.EventHandler(this.frmDistanceToAssignedLocation_Load);
            this.ultraTabPageControl3.ResumeLayout(false);
            this.ultraTabPageControl1.ResumeLayout(false);
            this.ultraTabPageControl4.ResumeLayout(false);
            this.ultraTabPageControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Any exception from the presentation steps is rethrown after rollback and reported by the
        /// outer catch, so Close is skipped and the dialog stays open.
        /// </summary>
        void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                DistanceToMatchedLocationPresentationDescription outDescription = distanceToAssignedLocationControl1.PresentationDescription;

                // The bounds are aligned before the description is applied so that neighbouring
                // ranges share their boundary values.
                checkRanges(outDescription);

                outDescription.LegendColumns = legendControl1.LegendColumnCount;
                outDescription.LegendRangeStrings = legendControl1.GetCategoryStrings();
                outDescription.LegendRangeStringsFont = legendControl1.CategoryFont;
                outDescription.LegendSubtitle = legendControl1.SubTitle;
                outDescription.LegendSubtitleFont = legendControl1.SubTitleFont;
                outDescription.LegendTitle = legendControl1.Title;
                outDescription.LegendTitleFont = legendControl1.TitleFont;
                outDescription.ShowLegendObjectCounts = legendControl1.ShowObjectCount;
                outDescription.UseDefaultLegendText = legendControl1.UseDefaultText;
                // When UseSameSize is set, every range symbol gets the control's SymbolSize and
                // any per-range sizes are dropped.
                if (distanceToAssignedLocationControl1.UseSameSize)
                {
                    for (int i = 0; i < outDescription.Ranges.Length; i++)
                    {
                        outDescription.Ranges[i].Symbol.Size = distanceToAssignedLocationControl1.SymbolSize;
                    }

                }

                // set presentation
                distanceToAssignedLocationControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
                // Initialize, registration with DialogManager, Activate and the legend visibility
                // all commit together. A failure in any of them rolls the layout back to its state
                // before StartTransaction.
                try
                {
                    distanceToAssignedLocationControl1.MapLayer.Presentations.DistanceToMatchedLocation.Initialize(outDescription);
                    // The description is stored under the layer key together with the location
                    // layer key and both match column keys.
                    DialogManager.Instance.AddDistanceToMatchedLocationPresentationDescription
                        (distanceToAssignedLocationControl1.MapLayer.Layer.Key,
                        outDescription.LocationLayerKey,
                        outDescription.LocationMatchColumnKey,
                        outDescription.MatchColumnKey,
                        outDescription);

                    distanceToAssignedLocationControl1.MapLayer.Presentations.DistanceToMatchedLocation.Activate();
                    distanceToAssignedLocationControl1.MapLayer.IsLegendVisible = legendControl1.ShowLegend;
                    distanceToAssignedLocationControl1.MapLayer.Map.Layout.CommitTransaction();
                }
                catch
                {
                    distanceToAssignedLocationControl1.MapLayer.Map.Layout.RollbackTransaction();
                    throw;
                }

                Close();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Only the continuous and discrete modes are adjusted, and any other mode leaves the
        /// ranges untouched. With an empty Ranges array neither loop runs.
        /// </summary>
        void checkRanges(DistanceToMatchedLocationPresentationDescription dd)
        {

            if (dd.RangeBoundsMode == RangeBoundsMode.Continuous || dd.RangeBoundsMode == RangeBoundsMode.ContinuousWithAutoUpdate)
            {
                // Continuous: each high is set to the next range's low, and the last high stays as
                // it is. For example, [0,5],[6,10],[10,20] becomes [0,6],[6,10],[10,20].
                for (int i = 0; i < dd.Ranges.Length - 1; i++)
                {
                    dd.Ranges[i].HighValue = dd.Ranges[i + 1].LowValue;
                }
            }
            else if (dd.RangeBoundsMode == RangeBoundsMode.DiscreteClosedOpen || dd.RangeBoundsMode == RangeBoundsMode.DiscreteOpenClosed)
            {
                // Discrete: each low is set to the previous range's high, and the first low stays
                // as it is. For example, [0,5],[6,10] becomes [0,5],[5,10].
                for (int i = 1; i < dd.Ranges.Length; i++)
                {
                    dd.Ranges[i].LowValue = dd.Ranges[i - 1].HighValue;
                }
            }

        }

        void distanceToAssignedLocationControl1_DistanceToMatchedLocationPresentationDescriptionChanged(int position)
        {
            try
            {
                // The form is disabled while the legend and histogram are rebuilt. Both the
                // success path and the catch path enable it again, so an exception cannot leave it
                // locked.
                Enabled = false;
                initLegend();
                initHistogram();
                Enabled = true;
            }
            catch (Exception ex)
            {
                Enabled = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Range bounds, mode and layer type are refreshed on every call. The costly height
        /// calculation runs only after the matching has changed, and otherwise the previous heights
        /// are redrawn against the new ranges.
        /// </summary>
        void initHistogram()
        {
            histogramControl1.MapLayer = distanceToAssignedLocationControl1.MapLayer;
            histogramControl1.Ranges = distanceToAssignedLocationControl1.PresentationDescription.Ranges;
            histogramControl1.RangeBoundsMode
                = distanceToAssignedLocationControl1.PresentationDescription.RangeBoundsMode;
            histogramControl1.DrawLayerType = distanceToAssignedLocationControl1.MapLayer.Layer.Type;
            // decide when to recalc histogram
            // immediately after MatchLocationControl changes
            if (_MatchingChanged)
            {
                // One bucket is created per unit of HistogramWidth. CreateHistogram fills the
                // buckets and returns the actual distance minimum and maximum, which become the
                // histogram's axis limits.
                uint[] heights = new uint[histogramControl1.HistogramWidth];
                decimal realMin = -1;
                decimal realMax = -1;
                distanceToAssignedLocationControl1.MapLayer.Presentations.DistanceToMatchedLocation.CreateHistogram
                    (distanceToAssignedLocationControl1.PresentationDescription.LocationLayerKey,
                    distanceToAssignedLocationControl1.PresentationDescription.MatchColumnKey,
                    distanceToAssignedLocationControl1.PresentationDescription.LocationMatchColumnKey,
                    distanceToAssignedLocationControl1.PresentationDescription.LengthUnits,
                    heights, out realMin, out realMax);
                histogramControl1.Heights = heights;
                histogramControl1.Minimum = realMin;
                histogramControl1.Maximum = realMax;
                _MatchingChanged = false;
            }
            histogramControl1.RefreshHistogram();
        }

        void initLegend()
        {
            Api.DistanceToMatchedLocationPresentationDescription dd = distanceToAssignedLocationControl1.PresentationDescription;
            bool showLegend = false;
            // The legend is forced visible while the layer's active presentation is a grid
            // presentation. Otherwise it follows the layer's current IsLegendVisible.
            if (distanceToAssignedLocationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.GridLayerPresentation)
            {
                showLegend = true;
            }
            else
                showLegend = distanceToAssignedLocationControl1.MapLayer.IsLegendVisible;
            // The legend is seeded from the description's range strings and the distance control's
            // RangeStats, and the remaining legend settings are then copied one by one.
            legendControl1.init(dd.LegendRangeStrings, distanceToAssignedLocationControl1.RangeStats);
            legendControl1.ShowLegend = showLegend;
            legendControl1.Title = dd.LegendTitle;
            legendControl1.TitleFont = dd.LegendTitleFont;
            legendControl1.SubTitle = dd.LegendSubtitle;
            legendControl1.SubTitleFont = dd.LegendSubtitleFont;
            legendControl1.CategoryFont = dd.LegendRangeStringsFont;
            legendControl1.UseDefaultText = dd.UseDefaultLegendText;
            legendControl1.ShowObjectCount = dd.ShowLegendObjectCounts;
            legendControl1.LegendColumnCount = dd.LegendColumns;
        }

        /// <summary>
        /// Keeps the description and the legend control in step after any legend edit. The modified
        /// description is assigned back to the distance control at the end.
        /// </summary>
        void legendControl1_LegendChanged(object sender, EventArgs e)
        {
            try
            {
                DistanceToMatchedLocationPresentationDescription dd = distanceToAssignedLocationControl1.PresentationDescription;
                // This branch runs only when the user has just switched to default text while the
                // description still holds custom text. The API then supplies the default title,
                // subtitle and category strings, which are pushed into the legend control. In
                // every other case the user's texts flow into the description.
                if (legendControl1.UseDefaultText && !dd.UseDefaultLegendText)
                {
                    dd = distanceToAssignedLocationControl1.MapLayer.Presentations.DistanceToMatchedLocation.GetDefaultLegendTexts(dd);
                    legendControl1.Title = dd.LegendTitle;
                    legendControl1.SubTitle = dd.LegendSubtitle;
                    legendControl1.SetCategoryStrings(dd.LegendRangeStrings);
                }
                else
                {
                    dd.LegendRangeStrings = legendControl1.GetCategoryStrings();
                    dd.LegendTitle = legendControl1.Title;
                    dd.LegendSubtitle = legendControl1.SubTitle;
                }

                // Fonts, column count, the object-count option and the default-text option are
                // copied in both cases.
                dd.LegendTitleFont = legendControl1.TitleFont;
                dd.LegendSubtitleFont = legendControl1.SubTitleFont;
                dd.LegendRangeStringsFont = legendControl1.CategoryFont;
                dd.LegendColumns = legendControl1.LegendColumnCount;
                dd.ShowLegendObjectCounts = legendControl1.ShowObjectCount;
                dd.UseDefaultLegendText = legendControl1.UseDefaultText;
                distanceToAssignedLocationControl1.PresentationDescription = dd;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }


        void matchLocationControl1_MatchingChanged(object sender, EventArgs e)
        {
            try
            {
                // Sets the flag so that the next initHistogram call recomputes heights for the new
                // pairing.
                _MatchingChanged = true;
                // saveRanges is called before the description changes.
                distanceToAssignedLocationControl1.saveRanges();

                DistanceToMatchedLocationPresentationDescription ddd = distanceToAssignedLocationControl1.PresentationDescription;
                // The location layer, location match column and target column from the matching
                // control replace the keys in the description, and RereadDescription makes the
                // distance control take them up.
                ddd.LocationLayerKey = matchLocationControl1.LocationLayerKey;
                ddd.LocationMatchColumnKey = matchLocationControl1.LocationColumnKey;
                ddd.MatchColumnKey = matchLocationControl1.TargetColumnKey;
                distanceToAssignedLocationControl1.PresentationDescription = ddd;
                distanceToAssignedLocationControl1.RereadDescription();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        void distanceToAssignedLocationControl1_AskForMatching(object sender, EventArgs e)
        {
            try
            {
                // Re-initializes the matching control with the current keys. Only when it accepts
                // them are the ranges cleared to an empty array and the description assigned back.
                bool ok = matchLocationControl1.Init(
                    distanceToAssignedLocationControl1.PresentationDescription.LocationLayerKey,
                    distanceToAssignedLocationControl1.PresentationDescription.LocationMatchColumnKey,
                    distanceToAssignedLocationControl1.PresentationDescription.MatchColumnKey);
                if (ok)
                {
                    DistanceToMatchedLocationPresentationDescription ddd
                        = distanceToAssignedLocationControl1.PresentationDescription;
                    ddd.Ranges = new Api.Range[0];
                    distanceToAssignedLocationControl1.PresentationDescription = ddd;

                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        void frmDistanceToAssignedLocation_Load(object sender, EventArgs e)
        {
            int controlHeight = 0;
            // The client height is first reduced to 100 before the final height is computed.
            ClientSize = new Size(ClientSize.Width, 100);
            // Grid and point layers get their control height from the distance control. Any other
            // layer type keeps a height of 0.
            if (distanceToAssignedLocationControl1.MapLayer.Layer.Type == Api.LayerType.GridLayer)
            {
                controlHeight = distanceToAssignedLocationControl1.GetControlHeight(Api.LayerType.GridLayer);
            }
            else if (distanceToAssignedLocationControl1.MapLayer.Layer.Type == Api.LayerType.PointLayer)
            {
                controlHeight = distanceToAssignedLocationControl1.GetControlHeight(Api.LayerType.PointLayer);
            }
            Size desiredClientSize = ClientSize;
            // The height is the tab control height, minus the shared page, plus the control
            // height, plus the Cancel button height, plus 4. For example, 300 - 250 + 200 + 23 + 4
            // gives 277.
            desiredClientSize.Height = ultraTabControl1.Size.Height
                - this.ultraTabSharedControlsPage1.Size.Height + controlHeight + this.btnCancel.Height + 4;
            ClientSize = desiredClientSize;
        }

    }
}
