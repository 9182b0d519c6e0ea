/*
 * A modal dialog for setting up a portfolio presentation on one map layer, with three tabs: the
 * presentation settings, a 2D histogram preview and legend options. Call init with the layer
 * first. It hands the layer to the presentation control, copies that control's description into
 * the legend control and sizes the window. Later edits in the presentation control reach the
 * histogram through DescriptionChanged, and a change of axis columns clears the histogram counts
 * and fills the legend axis captions. On OK the legend values are merged into the description,
 * which is applied and activated on the layer inside one layout transaction and kept in the dialog
 * manager's recent history.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;


namespace SymeLor.GeoMarketing.Gui.Presentations
{
    //-----------------------------------------------------------------------------
    /// <summary>
    /// class frmPortfolioPresentation
    /// </summary>
    /// <date>07.11.2005 11:37:11</date>
    internal class frmPortfolioPresentation : DefaultModalFormBase
    {
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        /// <summary>
        /// Legend tab editor. Its values are loaded from the description by initLegend and written
        /// back into it by btnOK_Click.
        /// </summary>
        private PortfolioLegendControl portfolioLegendControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
        /// <summary>
        /// Holds the description that the dialog edits and the layer it belongs to. The histogram,
        /// legend and OK handling all read their state through this control's
        /// PortfolioPresentationDescription and MapLayer.
        /// </summary>
        private PortfolioPresentationControl portfolioPresentationControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
        /// <summary>
        /// Histogram preview. Its counts stay cached in HistogramPixels until an axis column change
        /// sets them back to null.
        /// </summary>
        private Histogram2DControl histogram2DControl1;
        private System.ComponentModel.Container components = null;

        //-----------------------------------------------------------------------------
        /// <summary>
        /// constructor frmPortfolioPresentation.
        /// </summary>
        /// <date>02.07.2006 16:22:02</date>
        public frmPortfolioPresentation()
        {
            // Must run before initStrings and before the handler is attached, because the buttons
            // and the presentation control are created here.
            InitializeComponent();
            this.HelpTopic = "PortfolioPresentation.htm";

            // Replaces the designer's button captions with string table entries, so the keys must
            // exist in GuiManager.StringTable.
            initStrings();

            // After all definitions
            this.portfolioPresentationControl1.DescriptionChanged += new System.EventHandler(this.portfolioPresentationControl1_DescriptionChanged);
        }

        //-----------------------------------------------------------------------------
        /// <summary>
        /// portfolioPresentationControl1_DescriptionChanged.
        /// </summary>
        /// <date>09.09.2007 17:22:44</date>
        private void portfolioPresentationControl1_DescriptionChanged(object sender, System.EventArgs e)
        {
            // Reset Histogram
            if (this.portfolioPresentationControl1.PortfolioPresentationDescription.xColumnKey != int.MinValue.ToString()
                &&
                this.portfolioPresentationControl1.PortfolioPresentationDescription.yColumnKey != int.MinValue.ToString())
            {
                // Both axis keys must differ from int.MinValue.ToString(), the designer's
                // placeholder key. While either axis is still unset, no histogram is built. For
                // example, a description with x chosen but y still "-2147483648" is skipped.
                this.initHistogram();
            }
        }

        #region private methods

        //-----------------------------------------------------------------------------
        /// <summary>
        /// initStrings.
        /// </summary>
        /// <date>02.07.2006 16:22:28</date>
        private void initStrings()
        {
            // Looked up by key at run time, which overrides the text applied from the form's
            // resources.
            btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
        }

        #region public methods

        //-----------------------------------------------------------------------------
        /// <summary>
        /// init.
        /// </summary>
        /// <date>13.05.2005 15:17:39</date>
        public bool init(MapLayer maplayer)
        {
            // The presentation control must get the layer first, because initLegend and the height
            // lookup below read its description and layer. The success flag is only passed back;
            // legend setup and sizing run even when it is false.
            bool ok = this.portfolioPresentationControl1.init(maplayer);
            initLegend();

            // Best height for the portfolio presentation control with the new map layer type
            int controlheight = 0;
            // Point layers get the point height. Every other layer type, not only polygons, gets
            // the polygon height.
            if (maplayer.Layer.Type == Api.LayerType.Point)
            {
                controlheight = this.portfolioPresentationControl1.GetControlHeight(Api.LayerType.Point);
            }
            else
            {
                controlheight = this.portfolioPresentationControl1.GetControlHeight(Api.LayerType.Polygon);
            }

            Size temp = this.ClientSize;
            // The difference between the tab control and its page is the tab strip and frame.
            // Added to that are the control height, one button row and 4 pixels. For example, a
            // 300 tab control with a 276 page, a control height of 200 and a 23 button gives 24 +
            // 200 + 23 + 4 = 251.
            temp.Height = (this.ultraTabControl1.Size.Height - this.ultraTabPageControl1.Size.Height) + controlheight + this.btnCancel.Height + 4;
            this.ClientSize = temp;

            // The caller gets the presentation control's init result, not a result for the sizing.
            return ok;
        }

        #endregion

        //-----------------------------------------------------------------------------
        /// <summary>
        /// Dispose.
        /// </summary>
        /// <date>14.10.2005 15:38:42</date>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit dispose, not from the finalizer
            // path. The base class is called in both cases.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows-Forms-Designer-generierter Code

        //-----------------------------------------------------------------------------
        /// <summary>
        /// InitializeComponent.
        /// </summary>
        /// <date>14.10.2005 15:39:24</date>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPortfolioPresentation));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.portfolioPresentationControl1 = new PortfolioPresentationControl();
            this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.histogram2DControl1 = new Histogram2DControl();
            this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.portfolioLegendControl1 = new PortfolioLegendControl();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.btnCancel = new System.Windows.Forms.Button();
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
            this.ultraTabPageControl1.Controls.Add(this.portfolioPresentationControl1);
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // portfolioPresentationControl1
            // 
            resources.ApplyResources(this.portfolioPresentationControl1, "portfolioPresentationControl1");
            this.portfolioPresentationControl1.Name = "portfolioPresentationControl1";
            this.portfolioPresentationControl1.SymbolMode = false;
            this.portfolioPresentationControl1.AxisColumnsChanged += new SymeLor.GeoMarketing.Gui.Presentations.PortfolioPresentationControl.ColumnsEventHandler(this.portfolioPresentationControl1_AxisColumnsChanged);
            // 
            // ultraTabPageControl3
            // 
            this.ultraTabPageControl3.Controls.Add(this.histogram2DControl1);
            resources.ApplyResources(this.ultraTabPageControl3, "ultraTabPageControl3");
            this.ultraTabPageControl3.Name = "ultraTabPageControl3";
            // 
            // histogram2DControl1
            // 
            this.histogram2DControl1.Brushes = null;
            this.histogram2DControl1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.ThematicArea;
            this.histogram2DControl1.HistogramPixels = null;
            resources.ApplyResources(this.histogram2DControl1, "histogram2DControl1");
            this.histogram2DControl1.MapLayer = null;
            this.histogram2DControl1.Name = "histogram2DControl1";
            this.histogram2DControl1.Pens = null;
            this.histogram2DControl1.Symbols = null;
            this.histogram2DControl1.XColumnKey = "-2147483648";
            this.histogram2DControl1.XHighValues = null;
            this.histogram2DControl1.XLowValues = null;
            this.histogram2DControl1.XMaximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.histogram2DControl1.XMinimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.histogram2DControl1.XRangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.GreaterEqualA_SmallerB;
            this.histogram2DControl1.YColumnKey = "-2147483648";
            this.histogram2DControl1.YHighValues = null;
            this.histogram2DControl1.YLowValues = null;
            this.histogram2DControl1.YMaximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.histogram2DControl1.YMinimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.histogram2DControl1.YRangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.GreaterEqualA_SmallerB;
            // 
            // ultraTabPageControl2
            // 
            this.ultraTabPageControl2.Controls.Add(this.portfolioLegendControl1);
            resources.ApplyResources(this.ultraTabPageControl2, "ultraTabPageControl2");
            this.ultraTabPageControl2.Name = "ultraTabPageControl2";
            // 
            // portfolioLegendControl1
            // 
            resources.ApplyResources(this.portfolioLegendControl1, "portfolioLegendControl1");
            this.portfolioLegendControl1.Name = "portfolioLegendControl1";
            this.portfolioLegendControl1.ShowLegend = false;
            this.portfolioLegendControl1.ShowObjectCounts = true;
            this.portfolioLegendControl1.SubTitle = "Ein Untertitel";
            this.portfolioLegendControl1.Title = "Ein Titel";
            this.portfolioLegendControl1.UseDefaultText = true;
            this.portfolioLegendControl1.XAxisText = "X-Achse";
            this.portfolioLegendControl1.YAxisText = "Y-Achse";
            this.portfolioLegendControl1.SetDefaultTextClicked += new System.EventHandler(this.portfolioLegendControl1_UseDefaultTextChanged);
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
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
            ultraTab3.TabPage = this.ultraTabPageControl3;
            resources.ApplyResources(ultraTab3, "ultraTab3");
            ultraTab3.ForceApplyResources = "";
            ultraTab2.TabPage = this.ultraTabPageControl2;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            ultraTab2.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1,
            ultraTab3,
            ultraTab2});
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // frmPortfolioPresentation
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.ultraTabControl1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Name = "frmPortfolioPresentation";
            this.ultraTabPageControl1.ResumeLayout(false);
            this.ultraTabPageControl3.ResumeLayout(false);
            this.ultraTabPageControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        //-----------------------------------------------------------------------------
        /// <summary>
        /// btnOK_Click.
        /// </summary>
        /// <date>07.11.2005 13:54:17</date>
        private void btnOK_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The legend tab keeps its own fonts and texts, so they are copied into the
                // description before it is applied.
                PortfolioPresentationDescription desc = this.portfolioPresentationControl1.PortfolioPresentationDescription;

                // Get additional data from the legend page
                desc.LegendRangeStringsFont = portfolioLegendControl1.LegendTextFont;
                desc.LegendSubtitle = portfolioLegendControl1.SubTitle;
                desc.LegendSubtitleFont = portfolioLegendControl1.SubTitleFont;
                desc.LegendTitle = portfolioLegendControl1.Title;
                desc.LegendTitleFont = portfolioLegendControl1.TitleFont;
                desc.LegendAxisFont = portfolioLegendControl1.AxisTextFont;
                desc.xLegendAxisCaption = portfolioLegendControl1.XAxisText;
                desc.yLegendAxisCaption = portfolioLegendControl1.YAxisText;
                desc.ShowLegendObjectCounts = portfolioLegendControl1.ShowObjectCounts;

                // Everything done to the layer below is grouped into one layout transaction, so a
                // failure part way through can be undone as a whole.
                this.portfolioPresentationControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
                try
                {
                    // The description is initialised before it is recorded and activated, so the
                    // history entry and the active presentation both reflect the confirmed
                    // settings.
                    this.portfolioPresentationControl1.MapLayer.Presentations.Portfolio.Initialize(desc);
                    // Portfolio configuration was confirmed by the user, so add to Recent History
                    DialogManager.Instance.AddPortfolioPresentationDescription(
                        this.portfolioPresentationControl1.MapLayer.Layer.Key,
                        desc.xColumnKey, desc.yColumnKey, desc);

                    // Activate the new presentation
                    this.portfolioPresentationControl1.MapLayer.Presentations.Portfolio.Activate();

                    // Set legend visibility
                    this.portfolioPresentationControl1.MapLayer.IsLegendVisible = portfolioLegendControl1.ShowLegend;
                    // Commit runs only after all the steps above succeed.
                    this.portfolioPresentationControl1.MapLayer.Map.Layout.CommitTransaction();
                }
                catch
                {
                    // The changes are undone and the exception is thrown again. The outer handler
                    // then reports it, and Close is never reached, so the dialog stays open.
                    this.portfolioPresentationControl1.MapLayer.Map.Layout.RollbackTransaction();
                    throw;
                }

                // Runs only after a successful commit.
                this.Close();
            }
            catch (Exception ex)
            {
                // Any failure, including one thrown again after the rollback, is shown to the user
                // instead of leaving the handler.
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        //-----------------------------------------------------------------------------
        /// <summary>
        /// initLegend.
        /// </summary>
        /// <date>07.11.2005 15:51:24</date>
        private void initLegend()
        {
            // This is the reverse of the copy in btnOK_Click: every legend field is loaded from
            // the description held by the presentation control.
            PortfolioPresentationDescription portDesc = this.portfolioPresentationControl1.PortfolioPresentationDescription;

            this.portfolioLegendControl1.LegendTextFont = portDesc.LegendRangeStringsFont;
            this.portfolioLegendControl1.SubTitle = portDesc.LegendSubtitle;
            this.portfolioLegendControl1.SubTitleFont = portDesc.LegendSubtitleFont;
            this.portfolioLegendControl1.Title = portDesc.LegendTitle;
            this.portfolioLegendControl1.TitleFont = portDesc.LegendTitleFont;
            this.portfolioLegendControl1.AxisTextFont = portDesc.LegendAxisFont;
            this.portfolioLegendControl1.XAxisText = portDesc.xLegendAxisCaption;
            this.portfolioLegendControl1.YAxisText = portDesc.yLegendAxisCaption;
            this.portfolioLegendControl1.ShowObjectCounts = portDesc.ShowLegendObjectCounts;
            // UseDefaultText is set last among the text fields, after the texts it refers to have
            // been loaded.
            this.portfolioLegendControl1.UseDefaultText = portDesc.UseDefaultLegendText;

            // When the active presentation is a portfolio presentation, the legend visibility is
            // hardcoded to true, to show the legend regardless of the map display state
            bool isLegendVisible = false;
            // A portfolio presentation forces the legend checkbox on, so the legend is shown
            // whatever the layer's own legend flag says.
            if (this.portfolioPresentationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Portfolio)
            {
                // ActivePresentation must be non-null here; the layer's current presentation type
                // decides the initial checkbox state.
                isLegendVisible = true;
            }
            else
            {
                // For any other active presentation, the layer's own legend flag is used.
                isLegendVisible = this.portfolioPresentationControl1.MapLayer.IsLegendVisible;
            }

            // Because this is recomputed on every call, re-running initLegend resets the checkbox
            // from the layer state.
            this.portfolioLegendControl1.ShowLegend = isLegendVisible;
        }
        
        //-----------------------------------------------------------------------------
        /// <summary>
        /// initHistogram.
        /// </summary>
        /// <date>09.09.2007 17:24:35</date>
        private void initHistogram()
        {
            // Avoid initialization of empty presentation descriptions
            if ((this.portfolioPresentationControl1.MapLayer.Layer.Type == Api.LayerType.Polygon) && 
                (this.portfolioPresentationControl1.PortfolioPresentationDescription.Brushes.GetLength(0) == 0)) return;
            // The second guard covers point layers, which draw with pens instead of brushes. For
            // other layer types neither guard applies.
            if ((this.portfolioPresentationControl1.MapLayer.Layer.Type == Api.LayerType.Point) &&
                (this.portfolioPresentationControl1.PortfolioPresentationDescription.Pens.GetLength(0) == 0)) return;

            // Classes, colours, symbols, value ranges and bound modes are copied on every call, so
            // the preview follows each description change even when the cached counts are kept.
            this.histogram2DControl1.MapLayer = this.portfolioPresentationControl1.MapLayer;
            this.histogram2DControl1.Brushes = this.portfolioPresentationControl1.PortfolioPresentationDescription.Brushes;
            this.histogram2DControl1.Pens = this.portfolioPresentationControl1.PortfolioPresentationDescription.Pens;
            this.histogram2DControl1.Symbols = this.portfolioPresentationControl1.PortfolioPresentationDescription.Symbols;
            this.histogram2DControl1.XColumnKey = this.portfolioPresentationControl1.PortfolioPresentationDescription.xColumnKey;
            this.histogram2DControl1.YColumnKey = this.portfolioPresentationControl1.PortfolioPresentationDescription.yColumnKey;
            this.histogram2DControl1.XLowValues = this.portfolioPresentationControl1.PortfolioPresentationDescription.xLowValues;
            this.histogram2DControl1.XHighValues = this.portfolioPresentationControl1.PortfolioPresentationDescription.xHighValues;
            this.histogram2DControl1.YLowValues = this.portfolioPresentationControl1.PortfolioPresentationDescription.yLowValues;
            this.histogram2DControl1.YHighValues = this.portfolioPresentationControl1.PortfolioPresentationDescription.yHighValues;
            this.histogram2DControl1.XRangeBoundsMode = this.portfolioPresentationControl1.PortfolioPresentationDescription.xRangeBoundsMode;
            this.histogram2DControl1.YRangeBoundsMode = this.portfolioPresentationControl1.PortfolioPresentationDescription.yRangeBoundsMode;
            // Replaces the designer's ThematicArea default with the layer's actual type.
            this.histogram2DControl1.DrawLayerType = this.portfolioPresentationControl1.MapLayer.Layer.Type;
            this.histogram2DControl1.Symbols = this.portfolioPresentationControl1.PortfolioPresentationDescription.Symbols;

            // If not yet created, create the histogram data
            if (this.histogram2DControl1.HistogramPixels == null)
            {
                // The counts are built the first time this runs and again after new axis columns
                // were chosen; other description changes keep the same heights and ranges and
                // only pass on the new classes and colours.
                uint[,] heights;
                decimal xMin;
                decimal xMax;
                decimal yMin;
                decimal yMax;

                // The grid is half the histogram's pixel size on each axis. For example, a 200 by
                // 150 histogram gives 100 by 75 cells.
                heights = new uint[this.histogram2DControl1.HistogramSize.Width / 2, this.histogram2DControl1.HistogramSize.Height / 2];
                // These starting values are never read, because the out parameters of
                // CreateHistogram must be assigned by the call.
                xMin = -1;
                xMax = -1;
                yMin = -1;
                yMax = -1;
                // The heights array is handed over and afterwards used as the pixel grid, together
                // with the minimum and maximum values returned for each axis.
                this.portfolioPresentationControl1.MapLayer.CreateHistogram(this.portfolioPresentationControl1.PortfolioPresentationDescription.xColumnKey, 
                    this.portfolioPresentationControl1.PortfolioPresentationDescription.yColumnKey, 
                    heights, out xMin, out yMin, out xMax, out yMax);

                this.histogram2DControl1.HistogramPixels = heights;
                this.histogram2DControl1.XMinimum = xMin;
                this.histogram2DControl1.XMaximum = xMax;
                this.histogram2DControl1.YMinimum = yMin;
                this.histogram2DControl1.YMaximum = yMax;
            }

            // Redraws on every call, whether or not the counts were rebuilt.
            this.histogram2DControl1.RefreshHistogram();
        }
        
        //-----------------------------------------------------------------------------
        /// <summary>
        /// portfolioPresentationControl1_AxisColumnsChanged.
        /// </summary>
        /// <date>09.01.2008 15:47:51</date>
        private void portfolioPresentationControl1_AxisColumnsChanged(string xaxis, string yaxis)
        {
            try
            {
                // The new column captions replace the legend axis texts at once, including any the
                // user typed.
                portfolioLegendControl1.XAxisText = xaxis;
                portfolioLegendControl1.YAxisText = yaxis;
                // The counts of the former columns are dropped, so the description change that
                // follows counts the new ones.
                this.histogram2DControl1.HistogramPixels = null;
            }
            catch (Exception ex)
            {
                // Errors are reported to the user so the event source is not interrupted.
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        //-----------------------------------------------------------------------------
        /// <summary>
        /// portfolioLegendControl1_UseDefaultTextChanged.
        /// </summary>
        /// <date>25.06.2008 18:06:43</date>
        private void portfolioLegendControl1_UseDefaultTextChanged(object sender, System.EventArgs e)
        {
            // Runs on the legend control's SetDefaultTextClicked event.
            try
            {
                PortfolioPresentationDescription desc;

                desc = this.portfolioPresentationControl1.PortfolioPresentationDescription;
                // Only when the flag is turned on are the texts replaced. When it is turned off,
                // the texts already in the description are kept.
                desc.UseDefaultLegendText = portfolioLegendControl1.UseDefaultText;
                if (desc.UseDefaultLegendText)
                {
                    // Values other than the default value were not written to the
                    // portfolio description by the portfolio presentation control. So,
                    // reset the texts by setting them from the default values.
                    desc = this.portfolioPresentationControl1.MapLayer.Presentations.Portfolio.GetLegendDefaultTexts(desc);
                }
                // The result is written back so that the presentation control holds the same state
                // that initLegend reads next.
                this.portfolioPresentationControl1.PortfolioPresentationDescription = desc;
                // Necessary to update the user interface
                initLegend();
            }
            catch (Exception ex)
            {
                // Reported like the other handlers, so a failure leaves the dialog usable.
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
    }
    #endregion

}
