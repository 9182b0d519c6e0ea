/*
 * Hosts a Delaunay analysis editor in a four-tab control: Data holds the description editor,
 * Distribution a histogram, Legend the legend settings and Format a page handed to the base class.
 * Each description change on the Data tab rebuilds the legend and the histogram from that
 * description. Each legend edit is written back into the description held by the Data control.
 * SetPresentationToMapLayer adjusts the range bounds, adds the legend settings and applies the
 * result to the map layer inside one layout transaction. Init must run first, because most members
 * read the map layer that Init stores in the Data control.
 */
#region

using System;
using SymeLor.GeoMarketing.Api;

#endregion

namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
    /// <summary>
    /// "Delaunay" analysis
    /// </summary>
    internal class DelaunayPresentationControl_v13 : PresentationBaseControl_v13
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The tab pages are not numbered in tab order: page 1 is the Data tab, page 3 the
        /// Distribution tab, page 2 the Legend tab and page 4 the Format tab, as set by the tab
        /// Keys in InitializeComponent.
        /// </summary>
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
        private DelaunayPresentationControl delaunayPresentationControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
        private LegendControl legendControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
        private HistogramControl histogramControl1;
        /// <summary>
        /// No child control is added to this page here; it is passed to InitTabControlParams in the
        /// constructor.
        /// </summary>
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl4;



        #region Dispose    
        #region VS-Generated code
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
        #endregion
        #endregion Dispose



        #region Component Designer generated code
        #region VS-Generated code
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
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab4 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.delaunayPresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.Version13.DelaunayPresentationControl();
            this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.histogramControl1 = new SymeLor.GeoMarketing.Gui.Presentations.Version13.HistogramControl();
            this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.legendControl1 = new SymeLor.GeoMarketing.Gui.Presentations.Version13.LegendControl();
            this.ultraTabPageControl4 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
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
            this.ultraTabPageControl1.Controls.Add(this.delaunayPresentationControl1);
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // delaunayPresentationControl1
            // 
            resources.ApplyResources(this.delaunayPresentationControl1, "delaunayPresentationControl1");
            this.delaunayPresentationControl1.MapLayer = null;
            this.delaunayPresentationControl1.MaxDistance = 150F;
            this.delaunayPresentationControl1.MinimumSize = new System.Drawing.Size(250, 175);
            this.delaunayPresentationControl1.Name = "delaunayPresentationControl1";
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
            this.histogramControl1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.Regio;
            this.histogramControl1.Heights = null;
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
            this.histogramControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.ManualCalculatorCategories;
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
            // DelaunayPresentationControl_v13
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "DelaunayPresentationControl_v13";
            this.ultraTabPageControl1.ResumeLayout(false);
            this.ultraTabPageControl3.ResumeLayout(false);
            this.ultraTabPageControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        #endregion Component Designer generated code



        #region Construction

        public DelaunayPresentationControl_v13()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // The handler ignores the position argument and rebuilds both the legend and the
            // histogram on every description change.
            delaunayPresentationControl1.DelaunayPresentationDescriptionChanged +=
                    new DelaunayPresentationControl.PositionAwareEventHandler(simplePresentationControl1_SimplePresentationDescriptionChanged);
            legendControl1.LegendChanged += new System.EventHandler(legendControl1_LegendChanged);

            HelpTopic = "delaunay-analyse.htm";
            // "Data" and "Format" are the Key values given to the first and fourth tabs in
            // InitializeComponent.
            InitTabControlParams(ultraTabPageControl4, ultraTabControl1, "Data", "Format");
            _standardSize = new System.Drawing.Size(300, 300);
        }
        #endregion Construction



        #region PresentationBaseControl Implementation

        public override bool Init(SymeLor.GeoMarketing.Api.MapLayer mapLayer, bool showErrorMessage)
        {
            delaunayPresentationControl1.MapLayer = mapLayer;
            // The map layer must be set before init runs; when init returns false,
            // InitializationErrorMessage reads the reason from the same inner control.
            bool ok = delaunayPresentationControl1.init(showErrorMessage);
            return ok;
        }

        public override string InitializationErrorMessage
        {
            get { return delaunayPresentationControl1.InitializationErrorMessage; }
        }

        public override void SetPresentationToMapLayer()
        {
            try
            {
                DelaunayPresentationDescription dpd = delaunayPresentationControl1.DelaunayPresentationDescription;
                // The bounds are made contiguous before the legend values are added and the
                // description is handed to the layer.
                checkRanges(dpd);
                dpd.LegendColumns = legendControl1.LegendColumnCount;
                dpd.LegendRangeStrings = legendControl1.GetCategoryStrings();
                dpd.LegendSubtitle = legendControl1.SubTitle;
                dpd.LegendTitle = legendControl1.Title;
                dpd.UseDefaultLegendText = legendControl1.UseDefaultText;

                // Initialize, registration, activation and the legend visibility flag are grouped
                // so that a failure in any one rolls back all of them. The exception is then
                // rethrown to the outer catch, which reports it through GuiTools instead of
                // passing it to the caller.
                delaunayPresentationControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
                try
                {
                    delaunayPresentationControl1.MapLayer.Presentations.Delaunay.Initialize(dpd);
                    // The description is registered under the layer key and the description's
                    // column key.
                    DialogManager.Instance.AddDelaunayPresentationDescription(delaunayPresentationControl1.MapLayer.Layer.Key, dpd.ColumnKey, dpd);
                    delaunayPresentationControl1.MapLayer.Presentations.Delaunay.Activate();

                    delaunayPresentationControl1.MapLayer.IsLegendVisible = legendControl1.ShowLegend;
                    delaunayPresentationControl1.MapLayer.Map.Layout.CommitTransaction();
                }
                catch
                {
                    delaunayPresentationControl1.MapLayer.Map.Layout.RollbackTransaction();
                    throw;
                }
                
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        public override bool IsFormatTypeVisible(FormatType formatType)
        {

            // Only MkRegion layers offer format types here, and only SolidColor and ColorGradient;
            // every other format type, and every type on any other layer, is reported as not
            // visible.
            if (delaunayPresentationControl1.MapLayer.Layer.Type == LayerType.MkRegion)
            {
                if (formatType == FormatType.SolidColor || formatType == FormatType.ColorGradient)
                    return true;
                else
                    return false;
            }
            return false;

        }

        public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
        {
            // Only the layer is passed on; the changed column and the change list are ignored.
            return delaunayPresentationControl1.UpdateAfterColumnsChanged(layer);
        }

        public override bool HasAnyTextboxFocus()
        {
            return delaunayPresentationControl1.HasAnyTextboxFocus() || legendControl1.HasAnyTextboxFocus();
        }

        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            // For layers other than MkRegion the tab visibility is left unchanged.
            if (delaunayPresentationControl1.MapLayer.Layer.Type == LayerType.MkRegion)
            {
                formatControl.SetTabVisible(FormatType.ThreeDBars, false);
                formatControl.SetTabVisible(FormatType.PictogramLayer, false);
                formatControl.SetTabVisible(FormatType.SolidColor, true);
                formatControl.SetTabVisible(FormatType.ColorGradient, true);
                formatControl.SetTabVisible(FormatType.Category2DBar, false);
            }
        }
        #endregion PresentationBaseControl Implementation

        /// <summary>
        /// Changes the description's Ranges in place, and only for the four listed modes. Example
        /// for lower-bound modes: ranges with lows 0, 10, 25 and highs 12, 30, 40 end with highs
        /// 10, 25, 40. For ManualUpperBounds the same highs would give lows 0, 12, 30.
        /// </summary>
        private void checkRanges(SymeLor.GeoMarketing.Api.DelaunayPresentationDescription dd)
        {
            if (dd.RangeBoundsMode == RangeBoundsMode.AutomaticCalculatorCategories ||
                dd.RangeBoundsMode == RangeBoundsMode.ManualCalculatorCategories ||
                dd.RangeBoundsMode == RangeBoundsMode.ManualLowerBounds)
            {
                for (int i = 0; i < dd.Ranges.Length - 1; i++)
                {
                    // For calculator categories and manual lower bounds the lower bounds lead: each
                    // range's high value is set to the next range's low value so adjacent ranges
                    // share one boundary with no gap. The last range keeps its own high value, and
                    // an empty or one-element array passes through unchanged.
                    dd.Ranges[i].HighValue = dd.Ranges[i + 1].LowValue;
                }
                return;
            }

            if (dd.RangeBoundsMode == RangeBoundsMode.ManualUpperBounds)
            {
                // For manual upper bounds the upper bounds lead: each range's low value is copied
                // from the previous range's high value. The first range keeps its own low value.
                for (int i = 1; i < dd.Ranges.Length; i++)
                {
                    dd.Ranges[i].LowValue = dd.Ranges[i - 1].HighValue;
                }
                return;
            }
        }


        private void simplePresentationControl1_SimplePresentationDescriptionChanged(int position)
        {
            try
            {
                // The legend is rebuilt before the histogram, and a failure in either is reported
                // instead of being passed back to the Data control.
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
            histogramControl1.MapLayer = delaunayPresentationControl1.MapLayer;
            histogramControl1.Ranges = delaunayPresentationControl1.DelaunayPresentationDescription.Ranges;
            histogramControl1.ColumnKey = delaunayPresentationControl1.DelaunayPresentationDescription.ColumnKey;
            histogramControl1.RangeBoundsMode = delaunayPresentationControl1.DelaunayPresentationDescription.RangeBoundsMode;
            histogramControl1.DrawLayerType = delaunayPresentationControl1.MapLayer.Layer.Type;

            // The histogram is computed while no heights are stored: on the first call and after a
            // column change, as setting another ColumnKey drops the stored heights. Other description
            // changes refresh ranges and mode but reuse the stored heights, minimum and maximum.
            if (histogramControl1.Heights == null)
            {
                // Decimal places come from the layer column that the description's ColumnKey
                // points to.
                histogramControl1.DecimalPlaces = delaunayPresentationControl1.MapLayer.Layer.Columns[delaunayPresentationControl1.DelaunayPresentationDescription.ColumnKey].DecimalPlaces;
                // CreateHistogram fills one count per histogram column, so the array length
                // follows HistogramWidth. The -1 starting values are always replaced, because the
                // callee must assign an out parameter.
                uint[] heights = new uint[histogramControl1.HistogramWidth];
                decimal min = -1, max = -1;
                delaunayPresentationControl1.MapLayer.CreateHistogram(delaunayPresentationControl1.DelaunayPresentationDescription.ColumnKey, heights, out min, out max);
                histogramControl1.Heights = heights;
                histogramControl1.Minimum = min;
                histogramControl1.Maximum = max;
            }
            // Runs on every call, so new ranges or a new mode appear even when the stored heights
            // are reused.
            histogramControl1.RefreshHistogram();
        }

        private void initLegend()
        {
            DelaunayPresentationDescription dd = delaunayPresentationControl1.DelaunayPresentationDescription;
            bool showLegend = false;
            // A Scatterplot as the active presentation always turns the legend option on;
            // otherwise it follows the layer's current legend visibility.
            if (delaunayPresentationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Scatterplot)
            {
                showLegend = true;
            }
            else
            {
                showLegend = delaunayPresentationControl1.MapLayer.IsLegendVisible;
            }
            
            // The legend categories come from the description's stored strings together with the
            // range statistics of the Data control.
            legendControl1.init(dd.LegendRangeStrings, delaunayPresentationControl1.RangeStats);
            legendControl1.ShowLegend = showLegend;
            legendControl1.Title = dd.LegendTitle;
            legendControl1.TitleFont = new RgFont(); // don't display this
            legendControl1.SubTitle = dd.LegendSubtitle;
            legendControl1.SubTitleFont = new RgFont(); // don't display this
            legendControl1.CategoryFont = new RgFont(); // don't display this
            legendControl1.UseDefaultText = dd.UseDefaultLegendText;
            legendControl1.ShowObjectCount = false;
            legendControl1.LegendColumnCount = dd.LegendColumns;
        }

        private void legendControl1_LegendChanged(object sender, System.EventArgs e)
        {
            try
            {
                DelaunayPresentationDescription dpd = delaunayPresentationControl1.DelaunayPresentationDescription;

                // This branch is taken only when the control has default text switched on and the
                // description does not yet. That is, the user has just chosen the default texts,
                // so they are fetched from the layer and shown in the control.
                if (legendControl1.UseDefaultText && !dpd.UseDefaultLegendText)
                {
                    dpd = delaunayPresentationControl1.MapLayer.Presentations.Delaunay.GetDefaultLegendTexts(dpd);
                    legendControl1.Title = dpd.LegendTitle;
                    legendControl1.SubTitle = dpd.LegendSubtitle;
                    legendControl1.SetCategoryStrings(dpd.LegendRangeStrings);
                }
                else //CS_ENH_015: nicht mehr Default, auch bei nur ähnlicher Beschriftung nicht
                {
                    // In every other case the texts typed in the control are taken into the
                    // description, so the control's texts win over the stored ones.
                    dpd.LegendRangeStrings = legendControl1.GetCategoryStrings();
                    dpd.LegendTitle = legendControl1.Title;
                    dpd.LegendSubtitle = legendControl1.SubTitle;
                }
                dpd.LegendColumns = legendControl1.LegendColumnCount;
                dpd.UseDefaultLegendText = legendControl1.UseDefaultText;
                // Assigning the description back is what stores the legend edits in the Data
                // control.
                delaunayPresentationControl1.DelaunayPresentationDescription = dpd;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
    }
}
