/*
 * A modal dialog for setting up a prism presentation on a map layer, with three tabs for prism
 * settings, a histogram of the column values and legend options. The prism control holds the
 * presentation description. Each time it raises its change event, the form rebuilds the legend tab
 * and the histogram from that description, and legend edits are written back into it. init hands
 * the layer to the prism control, and the handlers later read the layer back through that
 * control's MapLayer. On OK, legend settings and computed prism heights go into the description
 * and are applied to the layer inside a layout transaction that is rolled back on failure.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Api;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    internal class frmPrismPresentation : DefaultModalFormBase
    {
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button btnOK;
        private System.ComponentModel.IContainer components;
        private SymeLor.GeoMarketing.Gui.Presentations.LegendControl legendControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
        private SymeLor.GeoMarketing.Gui.HistogramControl histogramControl1;
        private SymeLor.GeoMarketing.Gui.Presentations.PrismPresentationControl prismPresentationControl1;


        public frmPrismPresentation()
        {
            InitializeComponent();
            HelpTopic = "PrismPresentation.htm";
            initStrings();
        }


        private void initStrings()
        {
            this.btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            this.btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
        }


        /// <summary>
        /// Returns the prism control's Init result for the layer unchanged, with the second
        /// argument fixed to true.
        /// </summary>
        public bool init(MapLayer mapLayer)
        {
            return prismPresentationControl1.Init(mapLayer, true);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                PrismPresentationDescription pd = prismPresentationControl1.PresentationDescription;
                
                // The legend settings are copied again at confirmation, so the applied description
                // matches the legend control as it is now, not only as of the last LegendChanged.
                pd.LegendColumns = this.legendControl1.LegendColumnCount;
                pd.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
                pd.LegendRangeStringsFont = this.legendControl1.CategoryFont;
                pd.LegendSubtitle = this.legendControl1.SubTitle;
                pd.LegendSubtitleFont = this.legendControl1.SubTitleFont;
                pd.LegendTitle = this.legendControl1.Title;
                pd.LegendTitleFont = this.legendControl1.TitleFont;
                pd.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;
                pd.UseDefaultLegendText = this.legendControl1.UseDefaultText;

                // The presentation change and the legend visibility are grouped into one layout
                // transaction. The inner catch undoes both if any step fails.
                prismPresentationControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
                try
                {
                    Range[] ranges = pd.Ranges;

                    // There is one height per range, and each starts at zero. With no ranges the
                    // array is empty and nothing is drawn tall.
                    float[] heights = new float[ranges.Length];
                    for (int i = 0; i < heights.Length; i++)
                    {
                        heights[i] = 0;
                    }

                    // When all prisms share one height, every range gets PrismHeight no matter how
                    // wide it is.
                    if (prismPresentationControl1.SameHeight)
                    {
                        for (int i = 0; i < ranges.Length; i++)
                        {
                            heights[i] = prismPresentationControl1.PrismHeight;
                        }
                    }
                    else
                    {
                        // max starts below any possible width, so the first range always replaces
                        // it. Widths are absolute differences, so a range with reversed bounds
                        // still counts as positive.
                        double max = -1;
                        for (int i = 0; i < ranges.Length; i++)
                        {
                            if (max < (double)Math.Abs(ranges[i].HighValue - ranges[i].LowValue))
                            {
                                max = (double)Math.Abs(ranges[i].HighValue - ranges[i].LowValue);
                            }
                        }
                        // If every range has zero width, or there are no ranges, max stays at or
                        // below zero. The heights then stay zero instead of dividing by zero.
                        if (max > 0)
                        {
                            for (int i = 0; i < ranges.Length; i++)
                            {
                                // Each height scales linearly to the widest range. For example,
                                // widths 10, 5 and 20 with PrismHeight 100 give max 20 and heights
                                // 50, 25 and 100.
                                heights[i] = ((float)((double)Math.Abs(ranges[i].HighValue - ranges[i].LowValue) / max))
                                             * prismPresentationControl1.PrismHeight;
                            }
                        }
                    }

                    pd.Heights = heights;

                    // The description is initialized first and then activated, so the prism
                    // becomes the active presentation with the new heights.
                    prismPresentationControl1.MapLayer.Presentations.Prism.Initialize(pd);
                    prismPresentationControl1.MapLayer.Presentations.Prism.Activate();

                    prismPresentationControl1.MapLayer.IsLegendVisible = legendControl1.ShowLegend;
                    prismPresentationControl1.MapLayer.Map.Layout.CommitTransaction();
                }
                catch
                {
                    prismPresentationControl1.MapLayer.Map.Layout.RollbackTransaction();
                    // Rethrowing sends the error to the outer handler and skips Close, so the
                    // dialog stays open after a rollback.
                    throw;
                }

                this.Close();
            } catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }


        /// <summary>
        /// Makes neighbouring range bounds meet, depending on the bounds mode. For the right modes,
        /// each range's high value becomes the next range's low value and the last range is left
        /// alone, so [0,9],[10,19] becomes [0,10],[10,19]. For the left modes, each low value
        /// becomes the previous high value and the first range is left alone. Any other mode
        /// changes nothing.
        /// </summary>
        private void checkRanges(PrismPresentationDescription pd)
        {
            if (pd.RangeBoundsMode == RangeBoundsMode.RightMaximum
                || pd.RangeBoundsMode == RangeBoundsMode.RightMinimum)
            {
                // ranges bis auf die letzte
                for (int i = 0; i < pd.Ranges.Length - 1; i++)
                {
                    pd.Ranges[i].HighValue = pd.Ranges[i + 1].LowValue;
                }
            }
            else if (pd.RangeBoundsMode == RangeBoundsMode.LeftMinimum
                || pd.RangeBoundsMode == RangeBoundsMode.LeftMaximum)
            {
                // ranges bis auf die erste
                for (int i = 1; i < pd.Ranges.Length; i++)
                {
                    pd.Ranges[i].LowValue = pd.Ranges[i - 1].HighValue;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The histogram starts with Heights set to null, so the first initHistogram call computes
        /// the counts. The tab order is prism settings, then histogram, then legend, even though
        /// the page fields are numbered differently.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPrismPresentation));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.prismPresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.PrismPresentationControl();
            this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.histogramControl1 = new SymeLor.GeoMarketing.Gui.HistogramControl();
            this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.legendControl1 = new SymeLor.GeoMarketing.Gui.Presentations.LegendControl();
            this.btnCancel = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.btnOK = new System.Windows.Forms.Button();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.ultraTabPageControl1.SuspendLayout();
            this.ultraTabPageControl3.SuspendLayout();
            this.ultraTabPageControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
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
            this.prismPresentationControl1.Name = "prismPresentationControl1";
            this.prismPresentationControl1.PrismPresentationDescriptionChanged += new SymeLor.GeoMarketing.Gui.Presentations.PrismPresentationControl.PositionAwareEventHandler(this.prismPresentationControl1_PrismPresentationDescriptionChanged);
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
            this.histogramControl1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.Standard;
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
            this.histogramControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.RightMaximum;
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
            this.legendControl1.LegendChanged += new System.EventHandler(this.legendControl1_LegendChanged);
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
            appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
            resources.ApplyResources(appearance1.FontData, "appearance1.FontData");
            resources.ApplyResources(appearance1, "appearance1");
            appearance1.ForceApplyResources = "FontData|";
            this.ultraTabControl1.Appearance = appearance1;
            appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
            resources.ApplyResources(appearance2.FontData, "appearance2.FontData");
            resources.ApplyResources(appearance2, "appearance2");
            appearance2.ForceApplyResources = "FontData|";
            this.ultraTabControl1.ClientAreaAppearance = appearance2;
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl3);
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            ultraTab1.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(ultraTab1, "ultraTab1");
            ultraTab1.ForceApplyResources = "";
            ultraTab2.TabPage = this.ultraTabPageControl3;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            ultraTab2.ForceApplyResources = "";
            ultraTab3.TabPage = this.ultraTabPageControl2;
            resources.ApplyResources(ultraTab3, "ultraTab3");
            ultraTab3.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1,
            ultraTab2,
            ultraTab3});
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // frmPrismPresentation
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.ultraTabControl1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Name = "frmPrismPresentation";
            this.ultraTabPageControl1.ResumeLayout(false);
            this.ultraTabPageControl3.ResumeLayout(false);
            this.ultraTabPageControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The legend checkbox is ticked when prism is already the layer's active presentation.
        /// Otherwise it keeps the layer's current legend visibility.
        /// </summary>
        private void initLegend()
        {
            PrismPresentationDescription pd = this.prismPresentationControl1.PresentationDescription;
            bool legendVisible = false;
            if (prismPresentationControl1.MapLayer.Presentations.ActivePresentation.Type == SymeLor.GeoMarketing.Api.LayerPresentationType.Prism)
            {
                legendVisible = true;
            }
            else
            {
                legendVisible = prismPresentationControl1.MapLayer.IsLegendVisible;
            }


            // The category strings and range statistics are passed through init before the single
            // properties are set.
            legendControl1.init(pd.LegendRangeStrings, this.prismPresentationControl1.RangeStats);
            legendControl1.ShowLegend = legendVisible;
            legendControl1.Title = pd.LegendTitle;
            legendControl1.TitleFont = pd.LegendTitleFont;
            legendControl1.SubTitle = pd.LegendSubtitle;
            legendControl1.SubTitleFont = pd.LegendSubtitleFont;
            legendControl1.CategoryFont = pd.LegendRangeStringsFont;
            legendControl1.UseDefaultText = pd.UseDefaultLegendText;
            legendControl1.ShowObjectCount = pd.ShowLegendObjectCounts;
            legendControl1.LegendColumnCount = pd.LegendColumns;
        }
        
        
        private void legendControl1_LegendChanged(object sender, EventArgs e)
        {
            try
            {
                PrismPresentationDescription pd = this.prismPresentationControl1.PresentationDescription;
                // Defaults are fetched only when the user has just switched on default text,
                // meaning the control asks for it but the description does not have it yet. The
                // default title, subtitle and category strings are then pushed back into the
                // control. In every other case the control's texts are treated as user edits and
                // stored.
                if (this.legendControl1.UseDefaultText && pd.UseDefaultLegendText == false)
                {
                    pd = this.prismPresentationControl1.MapLayer.Presentations.Prism.GetDefaultLegendTexts(pd);
                    this.legendControl1.Title = pd.LegendTitle;
                    this.legendControl1.SubTitle = pd.LegendSubtitle;
                    this.legendControl1.SetCategoryStrings(pd.LegendRangeStrings);
                }
                else
                {
                    pd.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
                    pd.LegendTitle = this.legendControl1.Title;
                    pd.LegendSubtitle = this.legendControl1.SubTitle;
                }
                pd.LegendTitleFont = this.legendControl1.TitleFont;
                pd.LegendSubtitleFont = this.legendControl1.SubTitleFont;
                pd.LegendRangeStringsFont = this.legendControl1.CategoryFont;
                pd.LegendColumns = this.legendControl1.LegendColumnCount;
                pd.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;
                pd.UseDefaultLegendText = this.legendControl1.UseDefaultText;
                // The whole changed description is assigned back so the prism control holds the
                // legend settings.
                this.prismPresentationControl1.PresentationDescription = pd;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }






        /// <summary>
        /// The position argument is ignored. Every description change refreshes the legend first
        /// and then the histogram.
        /// </summary>
        private void prismPresentationControl1_PrismPresentationDescriptionChanged(int position)
        {
            try
            {
                initLegend();
                initHistogram();
            } catch (Exception ex)
            {
                SymeLor.GeoMarketing.Gui.GuiTools.HandleUnexpectedException(this, ex);
            }
        }


        private void initHistogram()
        {
            this.histogramControl1.MapLayer = prismPresentationControl1.MapLayer;
            this.histogramControl1.Ranges = prismPresentationControl1.PresentationDescription.Ranges;
            this.histogramControl1.ColumnKey = prismPresentationControl1.PresentationDescription.ColumnKey;
            this.histogramControl1.RangeBoundsMode = prismPresentationControl1.PresentationDescription.RangeBoundsMode;

            // The histogram draws in the style of the layer's own layer type.
            this.histogramControl1.DrawLayerType = prismPresentationControl1.MapLayer.Layer.Type;

            // neuberechnen, aber nur, wenn es noch nicht geschehen ist
            if (histogramControl1.Heights == null)
            {
                // The count buffer has one slot per histogram column, and CreateHistogram fills it
                // along with the value minimum and maximum. Counts are computed only while Heights
                // is still null. Later calls keep the first counts and pass along only the new
                // ranges, column key and bounds mode.
                uint[] heights = new uint[histogramControl1.HistogramWidth];
                decimal minimum = -1;
                decimal maximum = -1;
                prismPresentationControl1.MapLayer.CreateHistogram(prismPresentationControl1.PresentationDescription.ColumnKey, heights, out minimum, out maximum);
                this.histogramControl1.Heights = heights;
                this.histogramControl1.Minimum = minimum;
                this.histogramControl1.Maximum = maximum;
            }

            // A redraw happens on every call, so new ranges show even when the counts are reused.
            histogramControl1.RefreshHistogram();
        }


    }
}
