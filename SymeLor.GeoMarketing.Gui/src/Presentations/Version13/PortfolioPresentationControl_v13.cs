/*
 * Provides a tabbed editor for the portfolio presentation of a map layer, with a data tab around
 * an inner portfolio control, a distribution tab with a 2D histogram, a legend tab and a format
 * tab. The inner control holds the working description and the map layer; this wrapper reads both
 * back through it. Events from the inner control rebuild the histogram and the legend axis texts.
 * Legend settings are copied out of the description by initLegend, and back into it when
 * SetPresentationToMapLayer writes the description to the map layer inside a layout transaction.
 */
using System;
using O2S.Components.PDFView4NET.Graphics;
using Infragistics.Win;
using System.Drawing;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
    /// <summary>
    /// 'Kachel' für Portfolio-Darstellung.
    /// </summary>
    internal class PortfolioPresentationControl_v13 : PresentationBaseControl_v13
    {
        private System.ComponentModel.IContainer components = null;
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
        private PortfolioLegendControl portfolioLegendControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
        private PortfolioPresentationControl portfolioPresentationControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl4;
        private Histogram2DControl histogram2DControl1;

        /// <summary>
        /// Buffer of 400 by 400 cells that MapLayer.CreateHistogram fills on each axis change; the
        /// same array is then assigned to the histogram control, so the buffer is reused rather
        /// than reallocated per change.
        /// </summary>
        private uint [,] _histogramPixels = new uint [400,400];               // Kopie der Histogramm-Pixeldaten des MapLayers
        
        public PortfolioPresentationControl_v13()
        {
            InitializeComponent();
            
            // Handlers are attached after InitializeComponent because the child controls only
            // exist from that point on.
            portfolioPresentationControl1.DescriptionChanged +=
                new EventHandler (portfolioPresentationControl1_DescriptionChanged);
            portfolioPresentationControl1.AxisColumnsChanged +=
                new PortfolioPresentationControl.ColumnsEventHandler(portfolioPresentationControl1_AxisColumnsChanged);
            
            portfolioLegendControl1.UseDefaultTextChanged += new EventHandler(portfolioLegendControl1_UseDefaultTextChanged);
            
            HelpTopic = "portfolio.htm";         // Hilfethema festlegen
            
            // Parameter für TabControl auf der letzten Tabpage übergeben
            InitTabControlParams(ultraTabPageControl4,        // TabPage mit dem TabControl
                                 ultraTabControl1,                // Das innere TabControl, constols ist der 'Name'
                                 "Data",                          // Name des ersten Tabs im TabControl
                                 "Format");                       // Name des zweiten Tabs im TabControl
            
            _standardSize = new Size(360, 430);   // Standardgröße des Controls, wird erst angezeigt, wenn init() läuft
        }

        /// <summary>
        /// Child controls added to Controls are disposed by the base class; only the container
        /// needs handling here.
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
        /// Designer layout. Tabs.AddRange fixes the visible order as Data, Distribution, Legend,
        /// Format, whatever the ultraTab numbering suggests. The histogram control starts with no
        /// data and with the "-2147483648" column keys, which
        /// portfolioPresentationControl1_DescriptionChanged treats as no column selected.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PortfolioPresentationControl_v13));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab4 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.portfolioPresentationControl1 = new PortfolioPresentationControl();
            this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.portfolioLegendControl1 = new PortfolioLegendControl();
            this.ultraTabPageControl4 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.histogram2DControl1 = new Histogram2DControl();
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
            this.portfolioPresentationControl1.MinimumSize = new System.Drawing.Size(285, 387);
            this.portfolioPresentationControl1.Name = "portfolioPresentationControl1";
            this.portfolioPresentationControl1.SymbolMode = false;
            // 
            // ultraTabPageControl3
            // 
            this.ultraTabPageControl3.Controls.Add(this.histogram2DControl1);
            resources.ApplyResources(this.ultraTabPageControl3, "ultraTabPageControl3");
            this.ultraTabPageControl3.Name = "ultraTabPageControl3";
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
            this.portfolioLegendControl1.UseDefaultTexts = true;
            this.portfolioLegendControl1.XAxisText = "X-Achse";
            this.portfolioLegendControl1.YAxisText = "Y-Achse";
            // 
            // ultraTabPageControl4
            // 
            resources.ApplyResources(this.ultraTabPageControl4, "ultraTabPageControl4");
            this.ultraTabPageControl4.Name = "ultraTabPageControl4";
            // 
            // ultraTabControl1
            // 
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
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl4);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            ultraTab1.Key = "Data";
            ultraTab1.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(ultraTab1, "ultraTab1");
            ultraTab1.ForceApplyResources = "";
            ultraTab3.Key = "Distribution";
            ultraTab3.TabPage = this.ultraTabPageControl3;
            resources.ApplyResources(ultraTab3, "ultraTab3");
            ultraTab3.ForceApplyResources = "";
            ultraTab2.Key = "Legend";
            ultraTab2.TabPage = this.ultraTabPageControl2;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            ultraTab2.ForceApplyResources = "";
            ultraTab4.Key = "Format";
            ultraTab4.TabPage = this.ultraTabPageControl4;
            resources.ApplyResources(ultraTab4, "ultraTab4");
            ultraTab4.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1,
            ultraTab3,
            ultraTab2,
            ultraTab4});
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // histogram2DControl1
            // 
            this.histogram2DControl1.Brushes = null;
            resources.ApplyResources(this.histogram2DControl1, "histogram2DControl1");
            this.histogram2DControl1.DrawLayerType = LayerType.Areas;
            this.histogram2DControl1.HistogramPixels = null;
            this.histogram2DControl1.MapLayer = null;
            this.histogram2DControl1.MinimumSize = new System.Drawing.Size(142, 142);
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
            this.histogram2DControl1.XRangeBoundsMode = RangeBoundsMode.Undefined;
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
            this.histogram2DControl1.YRangeBoundsMode = RangeBoundsMode.Undefined;
            // 
            // PortfolioPresentationControl_v13
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "PortfolioPresentationControl_v13";
            this.ultraTabPageControl1.ResumeLayout(false);
            this.ultraTabPageControl3.ResumeLayout(false);
            this.ultraTabPageControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Rebuilds the histogram only when both axis keys differ from the no-column marker; if
        /// either axis is still unset, the histogram keeps its previous content.
        /// </summary>
        private void portfolioPresentationControl1_DescriptionChanged(object sender, EventArgs e)
        {
            // Wenn bereits Spalten gewählt sind, neu Histogramm erstellen
            if (portfolioPresentationControl1.PortfolioPresentationDescription.xColumnKey != "-2147483648" &&
                portfolioPresentationControl1.PortfolioPresentationDescription.yColumnKey != "-2147483648")
            {
                initHistogram();
            }
        }

        /// <summary>
        /// The legend is initialized even when the inner init returns false, and the inner result
        /// is passed through unchanged.
        /// </summary>
        public override bool Init( SymeLor.GeoMarketing.Api.MapLayer mapLayer, bool showErrorMessage )
        {
            bool result = portfolioPresentationControl1.init( mapLayer, false, showErrorMessage );
            initLegend();

            // Höhe für den Inhalt des TabControls vorgeben, dieses kann dann in Abhängigkeit von den
            // aktiven Tabs vergrößert werden
            int controlHeight = 0;
            // Any layer type other than Symbols is sized like an Areas layer.
            if (mapLayer.Layer.Type == LayerType.Symbols)
            {
                controlHeight = portfolioPresentationControl1.GetControlHeight (LayerType.Symbols);
            }
            else
            {
                controlHeight = portfolioPresentationControl1.GetControlHeight (LayerType.Areas);
            }
            // The tab control height minus the data page height gives the space taken by tab
            // headers and borders, and the content height plus 4 pixels is added to that. For
            // example, a 430 high tab control with a 400 high page and a content height of 387
            // gives 30 + 387 + 4 = 421.
            this.ClientSize = new Size( this.ClientSize.Width,
                                    ultraTabControl1.Size.Height - ultraTabPageControl1.Size.Height +
                                    controlHeight + 4);

            return result;
        }

        public override string InitializationErrorMessage
        {
            get { return portfolioPresentationControl1.InitializationErrorMessage; }
        }

        /// <summary>
        /// Fills the legend fields of the description from the legend tab, then applies it to the
        /// map layer. Every exception ends in GuiTools.HandleUnexpectedException, so callers never
        /// see one. UseDefaultLegendText is not copied here;
        /// portfolioLegendControl1_UseDefaultTextChanged writes it into the description.
        /// </summary>
        public override void SetPresentationToMapLayer()
        {
            try
            {
                PortfolioPresentationDescription desc = portfolioPresentationControl1.PortfolioPresentationDescription;
                desc.LegendRangeStringsFont = portfolioLegendControl1.LegendTextFont;
                desc.LegendSubtitle = portfolioLegendControl1.SubTitle;
                desc.LegendSubtitleFont = portfolioLegendControl1.SubTitleFont;
                desc.LegendTitle = portfolioLegendControl1.Title;
                desc.LegendTitleFont = portfolioLegendControl1.TitleFont;
                desc.LegendAxisFont = portfolioLegendControl1.AxisTextFont;
                desc.xLegendAxisCaption = portfolioLegendControl1.XAxisText;
                desc.yLegendAxisCaption = portfolioLegendControl1.YAxisText;
                desc.ShowLegendObjectCounts = portfolioLegendControl1.ShowObjectCounts;
                
                // Initialize, registration, activation and legend visibility form one transaction.
                // A failure in any of them rolls back all of them; failures while copying the
                // legend fields happen before the transaction and need no rollback.
                portfolioPresentationControl1.MapLayer.Map.Layout.StartTransaction ("TA_MapLayer_SetPresentation");
                try
                {
                    // The description is registered with DialogManager under the layer key
                    // together with both axis column keys, so each column pair of a layer has its
                    // own stored description.
                    portfolioPresentationControl1.MapLayer.Presentations.Portfolio.Initialize(desc);
                    // Beschreibung in der globalen Datensammlung ablegen
                    DialogManager.Instance.AddPortfolioPresentationDescription
                        (portfolioPresentationControl1.MapLayer.Layer.Key, desc.xColumnKey, desc.yColumnKey, desc);

                    // Die Portfoliopräsentation gleich aktivieren
                    portfolioPresentationControl1.MapLayer.Presentations.Portfolio.Activate();

                    portfolioPresentationControl1.MapLayer.IsLegendVisible = portfolioLegendControl1.ShowLegend;

                    portfolioPresentationControl1.MapLayer.Map.Layout.CommitTransaction();
                }
                catch
                {
                    portfolioPresentationControl1.MapLayer.Map.Layout.RollbackTransaction();
                    // Rethrowing after the rollback hands the original exception to the outer
                    // catch for reporting.
                    throw;
                }
            }
            catch (Exception except)
            {
                GuiTools.HandleUnexpectedException (this, except);
            }
        }

        /// <summary>
        /// Must agree with AdjustFormatTabsVisibility. Area layers offer Contour and Area, Symbol
        /// layers offer only Area, and every other layer type offers no format.
        /// </summary>
        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.Areas)
            {
                if (formatType == FormatType.Contour || formatType == FormatType.Area)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.Symbols)
            {
                if (formatType == FormatType.Area)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only the layer is forwarded; the changed column and the change list are ignored, and the
        /// inner control decides what to update.
        /// </summary>
        public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
        {
            return portfolioPresentationControl1.UpdateAfterColumnsChanged(layer);
        }

        /// <summary>
        /// True if a text box has focus on either the data tab or the legend tab; the legend
        /// control is not asked when the data tab already reports focus.
        /// </summary>
        public override bool HasAnyTextboxFocus()
        {
            return portfolioPresentationControl1.HasAnyTextboxFocus() ||
                portfolioLegendControl1.HasAnyTextboxFocus();
        }

        /// <summary>
        /// Shaded, Pattern and Layerpoint are hidden for both layer types, and Contour shows only
        /// for area layers. For any other layer type the tab visibility is left unchanged.
        /// </summary>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.Areas)
            {
                formatControl.SetTabVisible (FormatType.Shaded, false);
                formatControl.SetTabVisible (FormatType.Contour, true);
                formatControl.SetTabVisible (FormatType.Pattern, false);
                formatControl.SetTabVisible (FormatType.Area, true);
                formatControl.SetTabVisible (FormatType.Layerpoint, false);
            }
            else if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.Symbols)
            {
                formatControl.SetTabVisible (FormatType.Shaded, false);
                formatControl.SetTabVisible (FormatType.Contour, false);
                formatControl.SetTabVisible (FormatType.Pattern, false);
                formatControl.SetTabVisible (FormatType.Area, true);
                formatControl.SetTabVisible (FormatType.Layerpoint, false);
            }
        }

        /// <summary>
        /// Copies the legend fields of the current description into the legend tab, the reverse of
        /// the copy in SetPresentationToMapLayer.
        /// </summary>
        private void initLegend()
        {
            PortfolioPresentationDescription desc = portfolioPresentationControl1.PortfolioPresentationDescription;
            portfolioLegendControl1.LegendTextFont = desc.LegendRangeStringsFont;
            portfolioLegendControl1.SubTitle = desc.LegendSubtitle;
            portfolioLegendControl1.SubTitleFont = desc.LegendSubtitleFont;
            portfolioLegendControl1.Title = desc.LegendTitle;
            portfolioLegendControl1.TitleFont = desc.LegendTitleFont;
            portfolioLegendControl1.AxisTextFont = desc.LegendAxisFont;
            portfolioLegendControl1.XAxisText = desc.xLegendAxisCaption;
            portfolioLegendControl1.YAxisText = desc.yLegendAxisCaption;
            portfolioLegendControl1.ShowObjectCounts = desc.ShowLegendObjectCounts;
            portfolioLegendControl1.UseDefaultTexts = desc.UseDefaultLegendText;
            bool showLegend = false;
            // When portfolio is already the active presentation, the legend checkbox is preset to
            // on. Otherwise it takes the layer's current legend visibility.
            if (portfolioPresentationControl1.MapLayer.Presentations.ActivePresentation.Type ==
                Api.LayerPresentationType.Portfolio)
            {
                showLegend = true;
            }
            else
            {
                showLegend = portfolioPresentationControl1.MapLayer.IsLegendVisible;
            }
            portfolioLegendControl1.ShowLegend = showLegend;
        }

        /// <summary>
        /// Passes styling and range settings from the description to the histogram control and
        /// redraws it. The pixel data and the axis minima and maxima are not set here; they come
        /// from portfolioPresentationControl1_AxisColumnsChanged.
        /// </summary>
        private void initHistogram()
        {
            // Stops when the layer type has no styling elements yet: an Areas layer with zero
            // brushes or a Symbols layer with zero pens. Other layer types always pass this check.
            if ((portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.Areas &&
                portfolioPresentationControl1.PortfolioPresentationDescription.Brushes.GetLength(0) == 0)||
                (portfolioPresentationControl1.MapLayer.Layer.Type == Api.LayerType.Symbols &&
                portfolioPresentationControl1.PortfolioPresentationDescription.Pens.GetLength(0) == 0))
            {
                // es sind keine Gestaltungselemente bekannt
                return;
            }

            histogram2DControl1.MapLayer                          = portfolioPresentationControl1.MapLayer;
            histogram2DControl1.Brushes                           = portfolioPresentationControl1.PortfolioPresentationDescription.Brushes;
            histogram2DControl1.Pens                              = portfolioPresentationControl1.PortfolioPresentationDescription.Pens;
            histogram2DControl1.Symbols                           = portfolioPresentationControl1.PortfolioPresentationDescription.Symbols;
            histogram2DControl1.XColumnKey                        = portfolioPresentationControl1.PortfolioPresentationDescription.xColumnKey;
            histogram2DControl1.YColumnKey                        = portfolioPresentationControl1.PortfolioPresentationDescription.yColumnKey;
            histogram2DControl1.XLowValues                        = portfolioPresentationControl1.PortfolioPresentationDescription.xLowValues;
            histogram2DControl1.XHighValues                       = portfolioPresentationControl1.PortfolioPresentationDescription.xHighValues;
            histogram2DControl1.YLowValues                        = portfolioPresentationControl1.PortfolioPresentationDescription.yLowValues;
            histogram2DControl1.YHighValues                       = portfolioPresentationControl1.PortfolioPresentationDescription.yHighValues;
            histogram2DControl1.XRangeBoundsMode                  = portfolioPresentationControl1.PortfolioPresentationDescription.xRangeBoundsMode;
            histogram2DControl1.YRangeBoundsMode                  = portfolioPresentationControl1.PortfolioPresentationDescription.yRangeBoundsMode;
            // The layer type decides whether the histogram control draws with brushes or with pens
            // and symbols.
            histogram2DControl1.DrawLayerType                     = portfolioPresentationControl1.MapLayer.Layer.Type;
            histogram2DControl1.Symbols                           = portfolioPresentationControl1.PortfolioPresentationDescription.Symbols;
            histogram2DControl1.RefreshHistogram();
        }

        /// <summary>
        /// The xaxis and yaxis strings only become the legend axis texts. The histogram itself is
        /// built from the column keys stored in the description.
        /// </summary>
        private void portfolioPresentationControl1_AxisColumnsChanged(string xaxis, string yaxis)
        {
            try
            {
                portfolioLegendControl1.XAxisText = xaxis;
                portfolioLegendControl1.YAxisText = yaxis;

                // die Histogrammdaten werden auf jeden Fall gleich gebraucht
                decimal xMinimum = -1;
                // These -1 values never reach the control, because CreateHistogram must assign
                // every out parameter before it returns.
                decimal xMaximum = -1;
                decimal yMinimum = -1;
                decimal yMaximum = -1;
                portfolioPresentationControl1.MapLayer.CreateHistogram (portfolioPresentationControl1.PortfolioPresentationDescription.xColumnKey,
                    portfolioPresentationControl1.PortfolioPresentationDescription.yColumnKey, _histogramPixels,
                    out xMinimum, out yMinimum, out xMaximum, out yMaximum);

                // The freshly filled buffer and its value ranges are set before RefreshHistogram
                // so the redraw uses the new data.
                histogram2DControl1.HistogramPixels = _histogramPixels;
                histogram2DControl1.XMinimum = xMinimum;
                histogram2DControl1.XMaximum = xMaximum;
                histogram2DControl1.YMinimum = yMinimum;
                histogram2DControl1.YMaximum = yMaximum;
                histogram2DControl1.RefreshHistogram();
            }
            catch (Exception except)
            {
                GuiTools.HandleUnexpectedException (this, except);
            }
        }

        /// <summary>
        /// Writes the default-text flag into the description. When the flag is on, the description
        /// is replaced by the result of GetLegendDefaultTexts.
        /// </summary>
        private void portfolioLegendControl1_UseDefaultTextChanged (object sender, EventArgs e)
        {
            try
            {
                PortfolioPresentationDescription desc = portfolioPresentationControl1.PortfolioPresentationDescription;
                desc.UseDefaultLegendText = portfolioLegendControl1.UseDefaultTexts;
                if(desc.UseDefaultLegendText == true)
                    desc = portfolioPresentationControl1.MapLayer.Presentations.Portfolio.GetLegendDefaultTexts (desc);
                // The description is written back before initLegend, which reads it again, so the
                // legend tab shows the default texts right away.
                portfolioPresentationControl1.PortfolioPresentationDescription = desc;
                initLegend();
            }
            catch (Exception except)
            {
                GuiTools.HandleUnexpectedException (this, except);
            }
        }
    }
}
