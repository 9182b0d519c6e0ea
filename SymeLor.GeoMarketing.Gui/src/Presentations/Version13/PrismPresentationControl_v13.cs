/*
 * Builds the settings panel for a prism map presentation and writes the user's choices back to a
 * map layer. It has four tabs: the prism data editor, a distribution histogram, a legend editor
 * and a format page. Init hands the map layer to the embedded prism editor. Whenever that editor's
 * description changes, the legend and histogram are rebuilt from it. Legend edits are copied back
 * into the editor's description. SetPresentationToMapLayer merges the legend settings, computes
 * one prism height per range, and initializes and activates the layer's prism presentation inside
 * a project transaction.
 */
#region

using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

#endregion

namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
    /// <summary>
    /// The presentation control for prism presentations
    /// </summary>
    internal class PrismPresentationControl_v13 : PresentationBaseControl_v13
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The tab control holds four pages, keyed "Data", "Distribution", "Legend" and "Format";
        /// the Format page is created empty here and is passed to the base class in the
        /// constructor.
        /// </summary>
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
        private PrismPresentationControl prismPresentationControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
        private LegendControl legendControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
        private HistogramControl histogramControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl4;

        #region windows control designer stuff

        /// <summary>
        /// Clean up any resources being used.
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof (PrismPresentationControl_v13));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab4 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.prismPresentationControl1 = new SymeLor.GeoMarketing.Gui.PrismPresentationControl();
            this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.histogramControl1 = new SymeLor.GeoMarketing.Gui.HistogramControl();
            this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.legendControl1 = new SymeLor.GeoMarketing.Gui.LegendControl();
            this.ultraTabPageControl4 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.ultraTabPageControl1.SuspendLayout();
            this.ultraTabPageControl3.SuspendLayout();
            this.ultraTabPageControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraTabPageControl1
            // 
            this.ultraTabPageControl1.Controls.Add(this.prismPresentationControl1);
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // prismPresentationControl1
            // 
            resources.ApplyResources(this.prismPresentationControl1, "prismPresentationControl1");
            this.prismPresentationControl1.MapLayer = null;
            this.prismPresentationControl1.MinimumSize = new System.Drawing.Size(250, 160);
            this.prismPresentationControl1.Name = "prismPresentationControl1";
            // 
            // ultraTabPageControl3
            // 
            this.ultraTabPageControl3.Controls.Add(this.histogramControl1);
            resources.ApplyResources(this.ultraTabPageControl3, "ultraTabPageControl3");
            this.ultraTabPageControl3.Name = "ultraTabPageControl3";
            // 
            // histogramControl1
            // 
            this.histogramControl1.ColumnKey = "-2147483648";
            this.histogramControl1.DecimalPlaces = 0;
            resources.ApplyResources(this.histogramControl1, "histogramControl1");
            this.histogramControl1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.Black;
            this.histogramControl1.Heights = null;
            this.histogramControl1.MapLayer = null;
            this.histogramControl1.Maximum = new decimal(new int[]
                                                             {
                                                                 0,
                                                                 0,
                                                                 0,
                                                                 0
                                                             });
            this.histogramControl1.Minimum = new decimal(new int[]
                                                             {
                                                                 0,
                                                                 0,
                                                                 0,
                                                                 0
                                                             });
            this.histogramControl1.Name = "histogramControl1";
            this.histogramControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.LeftOpenRightClosed;
            this.histogramControl1.Ranges = null;
            // 
            // ultraTabPageControl2
            // 
            this.ultraTabPageControl2.Controls.Add(this.legendControl1);
            resources.ApplyResources(this.ultraTabPageControl2, "ultraTabPageControl2");
            this.ultraTabPageControl2.Name = "ultraTabPageControl2";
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
            // 
            // ultraTabPageControl4
            // 
            resources.ApplyResources(this.ultraTabPageControl4, "ultraTabPageControl4");
            this.ultraTabPageControl4.Name = "ultraTabPageControl4";
            // 
            // ultraTabControl1
            // 
            appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
            resources.ApplyResources(appearance1.FontData, "appearance1.FontData");
            resources.ApplyResources(appearance1, "appearance1");
            appearance1.ForceApplyResources = "FontData|";
            this.ultraTabControl1.Appearance = appearance1;
            appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.UseAlphaLevel;
            resources.ApplyResources(appearance2.FontData, "appearance2.FontData");
            resources.ApplyResources(appearance2, "appearance2");
            appearance2.ForceApplyResources = "FontData|";
            this.ultraTabControl1.ClientAreaAppearance = appearance2;
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl3);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl4);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            ultraTab1.Key = "Data";
            ultraTab1.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(ultraTab1, "ultraTab1");
            ultraTab1.ForceApplyResources = "";
            ultraTab2.Key = "Distribution";
            ultraTab2.TabPage = this.ultraTabPageControl3;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            ultraTab2.ForceApplyResources = "";
            ultraTab3.Key = "Legend";
            ultraTab3.TabPage = this.ultraTabPageControl2;
            resources.ApplyResources(ultraTab3, "ultraTab3");
            ultraTab3.ForceApplyResources = "";
            ultraTab4.Key = "Format";
            ultraTab4.TabPage = this.ultraTabPageControl4;
            resources.ApplyResources(ultraTab4, "ultraTab4");
            ultraTab4.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[]
                                                    {
                                                        ultraTab1,
                                                        ultraTab2,
                                                        ultraTab3,
                                                        ultraTab4
                                                    });
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // PrismPresentationControl_v13
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "PrismPresentationControl_v13";
            this.ultraTabPageControl1.ResumeLayout(false);
            this.ultraTabPageControl3.ResumeLayout(false);
            this.ultraTabPageControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize) (this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region construction / destuction

        /// <summary>
        /// default constructor
        /// </summary>
        public PrismPresentationControl_v13()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // These two subscriptions link the child controls: legend edits are written into the
            // prism description, and a changed prism description rebuilds the legend and the
            // histogram.
            legendControl1.LegendChanged += new EventHandler(legendControl1_LegendChanged);
            prismPresentationControl1.PrismPresentationDescriptionChanged +=
                new PrismPresentationControl.PositionAwareEventHandler(prismPresentationControl1_PrismPresentationDescriptionChanged);

            this.HelpTopic = "3d-prismen.htm";

            // Passes the empty Format page, the tab control, and the keys of the data tab and the
            // format tab to the base class.
            InitTabControlParams(ultraTabPageControl4,
                                 ultraTabControl1,
                                 "Data",
                                 "Format");


            _standardSize = new System.Drawing.Size(270, 290);
        }

        #endregion construction / destruction

        #region initializer / extractor helpers

        /// <summary>
        /// the init method
        /// </summary>
        /// <returns>true if initialized successfully, otherwise false</returns>
        public override bool Init(MapLayer mapLayer, bool showErrorMessage)
        {
            // The map layer must be assigned before init runs. When init returns false, the reason
            // can be read from InitializationErrorMessage.
            prismPresentationControl1.MapLayer = mapLayer;

            bool rv = prismPresentationControl1.init(showErrorMessage);

            return rv;
        }

        /// <summary>
        /// the initialization error message
        /// </summary>
        public string InitializationErrorMessage
        {
            get { return prismPresentationControl1.InitializationErrorMessage; }
        }


        /// <summary>
        /// copies the user selection to the MapLayers presentation object
        /// </summary>
        public override void SetPresentationToMapLayer()
        {
            // The outer handler reports any exception, including the one rethrown after a
            // rollback. This method therefore never throws to its caller.
            try
            {
                // Legend settings are copied into the description before the transaction starts,
                // so a failure at this point leaves nothing to roll back.
                PrismPresentationDescription newPd = prismPresentationControl1.PrismPresentationDescription;

                newPd.LegendColumns = legendControl1.LegendColumnCount;
                newPd.LegendRangeStrings = legendControl1.GetCategoryStrings();
                newPd.LegendRangeStringsFont = legendControl1.CategoryFont;
                newPd.LegendSubtitle = legendControl1.SubTitle;
                newPd.LegendSubtitleFont = legendControl1.SubTitleFont;
                newPd.LegendTitle = legendControl1.Title;
                newPd.LegendTitleFont = legendControl1.TitleFont;
                newPd.ShowLegendObjectCounts = legendControl1.ShowObjectCount;
                newPd.UseDefaultLegendText = legendControl1.UseDefaultText;

                // The owning project resource is reached by casting the layer's map to
                // LayoutElement and its layout to ProjectResource. A failed cast is reported by
                // the outer handler before any transaction is opened.
                ProjectResource resource = (ProjectResource)((LayoutElement)prismPresentationControl1.MapLayer.Map).Layout;
                resource.StartTransaction("TA_MapLayer_SetPresentation");

                try
                {
                    Range[] ranges = newPd.Ranges;
                    // One height per range. With no ranges the array is empty and the presentation
                    // receives no heights.
                    float[] heightList = new float[ranges.Length];

                    for (int i = 0; i < heightList.Length; i++)
                        heightList[i] = 0;


                    // When uniform heights are chosen, every prism gets the configured
                    // PrismHeight, whatever its range.
                    if (prismPresentationControl1.SameHeight)
                    {
                        for (int i = 0; i < ranges.Length; i++)
                            heightList[i] = prismPresentationControl1.PrismHeight;
                    }
                    else // all prims are different high, calc highest value beforehands
                    {
                        // Heights scale with each range's span relative to the widest span. For
                        // example, spans of 10, 5 and 0 with PrismHeight 100 give heights 100, 50
                        // and 0.
                        double highestValue = -1;
                        for (int i = 0; i < ranges.Length; i++)
                        {
                            if (highestValue < Math.Abs(ranges[i].HighValue - ranges[i].LowValue))
                                highestValue = Math.Abs(ranges[i].HighValue - ranges[i].LowValue);
                        }

                        // If every span is zero, highestValue stays 0 and all heights stay 0,
                        // which avoids a division by zero. With no ranges it stays -1.
                        if (highestValue > 0)
                        {
                            for (int i = 0; i < ranges.Length; i++)
                            {
                                heightList[i] = (float)(Math.Abs(ranges[i].HighValue - ranges[i].LowValue) / highestValue) * prismPresentationControl1.PrismHeight;
                            }
                        }
                    }

                    newPd.Heights = heightList;

                    // The presentation is initialized with the full description before it is made
                    // active.
                    prismPresentationControl1.MapLayer.Presentations.Prism.Initialize(newPd);
                    prismPresentationControl1.MapLayer.Presentations.Prism.Activate();

                    // #7139: Als Workaround legen wir in jedem Fall die zuletzt gühlts Einstellung
                    // im Maplayer ab. Dadurch merkt sich GG die gewählte Einstellung (welche nun überhaupt
                    // nicht mehr von den aktuell gewählten Range ergebnissen abhängig ist.
                    prismPresentationControl1.MapLayer.IsLegendVisible = legendControl1.ShowLegend;
                    // The commit happens only after the presentation, its activation and the
                    // legend flag have all been set.
                    resource.CommitTransaction();
                }
                catch
                {
                    // Rolls back and rethrows.
                    resource.RollbackTransaction();
                    // A bare throw keeps the original stack trace for the outer handler.
                    throw;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        #endregion

        #region overrided virtual methods

        /// <summary>
        /// returns if the format type is visible for the concrete presentation
        /// </summary>
        /// <param name="formatType">The format type to check</param>
        /// <returns></returns>
        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            // Format options are offered only for layers of type Black, and only ObjectLabel and
            // TooltipTemplate. For any other layer type every format type is hidden. MapLayer must
            // already be set through Init.
            if (prismPresentationControl1.MapLayer.Layer.Type == LayerType.Black)
            {
                if (formatType == FormatType.ObjectLabel || formatType == FormatType.TooltipTemplate)
                    return true;
                else
                    return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only the layer is forwarded. The changed column and the change details are not used
        /// here.
        /// </summary>
        public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
        {
            return prismPresentationControl1.UpdateAfterColumnsChanged(layer);
        }

        public override bool HasAnyTextboxFocus()
        {
            // True when a text box in either the prism editor or the legend editor has focus.
            return prismPresentationControl1.HasAnyTextboxFocus() || legendControl1.HasAnyTextboxFocus();
        }

        #endregion

        #region protected implemented methods

        /// <summary>
        /// Tab visibility is adjusted only for Black layers. For other layer types the format
        /// control's tabs are left unchanged.
        /// </summary>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            if (prismPresentationControl1.MapLayer.Layer.Type == LayerType.Black)
            {
                formatControl.SetTabVisible(FormatType.Image, false);
                formatControl.SetTabVisible(FormatType.ObjectLabel, true);
                formatControl.SetTabVisible(FormatType.NumberFormatting, false);
                formatControl.SetTabVisible(FormatType.TooltipTemplate, true);
                formatControl.SetTabVisible(FormatType.ClipboardTemplate, false);
            }
        }

        #endregion

        #region private methods

        void checkRanges(PrismPresentationDescription pd)
        {
            if (pd.RangeBoundsMode == RangeBoundsMode.LeftClosedRightOpen || pd.RangeBoundsMode == RangeBoundsMode.LeftOpenRightClosed)
            {
                for (int i = 0; i < pd.Ranges.Length - 1; ++i)
                {
                    // make sure high and low value of these ranges are the same
                    pd.Ranges[i].HighValue = pd.Ranges[i + 1].LowValue;
                }
            }
            else if (pd.RangeBoundsMode == RangeBoundsMode.VarianceFromAverage || pd.RangeBoundsMode == RangeBoundsMode.StandardDeviationFromAverage)
            {
                // make sure high and low value of two adjacent ranges are the same
                for (int i = 1; i < pd.Ranges.Length; ++i)
                {
                    pd.Ranges[i].LowValue = pd.Ranges[i - 1].HighValue;
                }
            }
        }

        /// <summary>
        /// Rebuilds the legend editor from the current prism description.
        /// </summary>
        private void initLegend()
        {
            PrismPresentationDescription pd = prismPresentationControl1.PrismPresentationDescription;

            bool legendVisible = false;

            // The legend is shown whenever prism is the active presentation. Otherwise the layer's
            // stored legend flag decides.
            if (prismPresentationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Prism)
                legendVisible = true;
            else
                legendVisible = prismPresentationControl1.MapLayer.IsLegendVisible;

            // The legend is initialized with the range strings and the range statistics first, and
            // the individual properties are overwritten afterwards.
            legendControl1.init(pd.LegendRangeStrings, prismPresentationControl1.RangeStats);
            legendControl1.ShowLegend = legendVisible; // #7139 statt dem PD das Maplayer Kennzeichen nehmen

            legendControl1.Title = pd.LegendTitle;
            legendControl1.TitleFont = pd.LegendTitleFont;
            legendControl1.SubTitle = pd.LegendSubtitle;
            legendControl1.SubTitleFont = pd.LegendSubtitleFont;
            legendControl1.CategoryFont = pd.LegendRangeStringsFont;
            legendControl1.UseDefaultText = pd.UseDefaultLegendText;
            legendControl1.ShowObjectCount = pd.ShowLegendObjectCounts;
            legendControl1.LegendColumnCount = pd.LegendColumns;
        }

        #endregion private methods

        #region event handlers

        /// <summary>
        /// Keeps the prism description in step with the legend editor.
        /// </summary>
        private void legendControl1_LegendChanged(object sender, EventArgs e)
        {
            try
            {
                PrismPresentationDescription pd = prismPresentationControl1.PrismPresentationDescription;

                // This case is entered only when the default-text option has just been switched
                // on: the editor says true while the description still says false. The
                // presentation's default texts are then loaded and pushed into the editor,
                // replacing the user's texts.
                if (legendControl1.UseDefaultText && !pd.UseDefaultLegendText)
                {
                    // the default checkbox was checked
                    // get the default text strings from the presentation
                    pd = prismPresentationControl1.MapLayer.Presentations.Prism.GetDefaultLegendTexts(pd);

                    legendControl1.Title = pd.LegendTitle;
                    legendControl1.SubTitle = pd.LegendSubtitle;
                    legendControl1.SetCategoryStrings(pd.LegendRangeStrings);
                }
                else
                {
                    // In every other case the user's texts flow from the editor into the
                    // description.
                    pd.LegendRangeStrings = legendControl1.GetCategoryStrings();
                    pd.LegendTitle = legendControl1.Title;
                    pd.LegendSubtitle = legendControl1.SubTitle;
                }

                // Fonts, column count, object-count flag and default-text flag are copied in both
                // cases.
                pd.LegendTitleFont = legendControl1.TitleFont;
                pd.LegendSubtitleFont = legendControl1.SubTitleFont;
                pd.LegendRangeStringsFont = legendControl1.CategoryFont;
                pd.LegendColumns = legendControl1.LegendColumnCount;
                pd.ShowLegendObjectCounts = legendControl1.ShowObjectCount;
                pd.UseDefaultLegendText = legendControl1.UseDefaultText;

                prismPresentationControl1.PrismPresentationDescription = pd;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }


        /// <summary>
        /// The position argument is not used. Every change rebuilds both the legend and the
        /// histogram.
        /// </summary>
        private void prismPresentationControl1_PrismPresentationDescriptionChanged(int position)
        {
            try
            {
                initLegend();
                initHistogram();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void initHistogram()
        {
            // Ranges, column key, bounds mode and layer type are refreshed on every call, so the
            // range markers follow the current description.
            histogramControl1.MapLayer = prismPresentationControl1.MapLayer;
            histogramControl1.Ranges = prismPresentationControl1.PrismPresentationDescription.Ranges;
            histogramControl1.ColumnKey = prismPresentationControl1.PrismPresentationDescription.ColumnKey;
            histogramControl1.RangeBoundsMode = prismPresentationControl1.PrismPresentationDescription.RangeBoundsMode;
            histogramControl1.DrawLayerType = prismPresentationControl1.MapLayer.Layer.Type;

            // Counts and limits are computed only while Heights is null, which is its designer
            // value. Later calls reuse the first computed counts, minimum and maximum and only
            // redraw.
            if (histogramControl1.Heights == null)
            {
                histogramControl1.DecimalPlaces =
                    prismPresentationControl1.MapLayer.Layer.Columns[
                        prismPresentationControl1.PrismPresentationDescription.ColumnKey].DecimalPlaces;

                // The histogram has one bucket per unit of HistogramWidth. CreateHistogram fills
                // the buckets and must assign min and max as out parameters, so the -1 initial
                // values are never used.
                uint[] heights = new uint[histogramControl1.HistogramWidth];
                decimal min = -1;
                decimal max = -1;

                prismPresentationControl1.MapLayer.CreateHistogram(
                    prismPresentationControl1.PrismPresentationDescription.ColumnKey, heights, out min, out max);

                histogramControl1.Heights = heights;
                histogramControl1.Minimum = min;
                histogramControl1.Maximum = max;
            }

            histogramControl1.RefreshHistogram();
        }

        #endregion event handlers
    }
}
