/*
 * Hosts the settings panel for a matched radial presentation on a map layer, with tabs for
 * locations, data, distribution, legend and format. The radial control holds the working
 * MatchedRadialPresentationDescription, and the other child controls read from it or write into it
 * through event handlers. Init must succeed before the other members are used, because they read
 * the radial control's MapLayer. A change to the description rebuilds the legend and histogram, a
 * change to the matching updates the keys and recalculates, and a legend edit copies text and
 * fonts back. SetPresentationToMapLayer then applies the finished description to the layer inside
 * a layout transaction.
 */
namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using SymeLor.GeoMarketing.Api;
    using SymeLor.GeoMarketing.Gui.Controls;
    using Infragistics.Win;
    using Infragistics.Win.UltraWinTabControl;

    /// <summary>
    /// Most members reach the layer through regRadialControl1.MapLayer, so they depend on Init
    /// having handed the layer to that control.
    /// </summary>
    internal class RadialRegionalPresentationControl_v13 : PresentationBaseControl_v13
    {
        private IContainer components;
        /// <summary>
        /// An empty string means this panel found no error of its own, and
        /// InitializationErrorMessage then falls back to the radial control's message.
        /// </summary>
        private string _initializationErrorMessage = "";
        private UltraTabControl ultraTabControl1;
        private UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private UltraTabPageControl ultraTabPageControl1;
        private RegRadialControl regRadialControl1;
        private UltraTabPageControl ultraTabPageControl2;
        private LegendControl legendControl1;
        private UltraTabPageControl ultraTabPageControl3;
        private MatchLocationControl matchLocationControl1;
        private UltraTabPageControl ultraTabPageControl4;
        private HistogramControl histogramControl1;
        /// <summary>
        /// Page of the "Format" tab; no child control is added to it here, and it is handed to
        /// InitTabControlParams in the constructor.
        /// </summary>
        private UltraTabPageControl ultraTabPageControl5;

        public RadialRegionalPresentationControl_v13()
        {
            // The handlers can only be attached after InitializeComponent has created the child
            // controls they subscribe to.
            this.InitializeComponent();
            this.regRadialControl1.MatchedRadialPresentationDescriptionChanged += new RegRadialControl.PositionAwareEventHandler(this.regRadialControl1_MatchedRadialPresentationDescriptionChanged);
            this.legendControl1.LegendChanged += new EventHandler(this.legendControl1_LegendChanged);
            this.matchLocationControl1.MatchingChanged += new EventHandler(this.matchLocationControl1_MatchingChanged);
            this.regRadialControl1.AskForMatching += new EventHandler(this.regRadialControl_AskForMatching);
            this.Load += new EventHandler(this.frmRegRadialPresentation_Load);
            base.HelpTopic = "regionale_radial-analyse.htm";
            // Passes the Format tab page, the tab control and the "Data" and "Format" tab keys to
            // the base class.
            base.InitTabControlParams(this.ultraTabPageControl5, this.ultraTabControl1, "Data", "Format");
            base._standardSize = new Size(300, 290);
        }

        /// <summary>
        /// Closes gaps between neighbouring ranges in place; which bound gets overwritten depends
        /// on the bounds mode. Empty arrays pass through unchanged, because neither loop runs.
        /// </summary>
        private void checkRanges(MatchedRadialPresentationDescription md)
        {
            if ((md.RangeBoundsMode == RangeBoundsMode.HORIZONTAL_RANGE) || (md.RangeBoundsMode == RangeBoundsMode.VERTICAL_RANGE))
            {
                // Each high value is set to the next range's low value, and the last range keeps
                // its own high; for example, [0–10] followed by [12–20] gives [0–12] and [12–20].
                for (int i = 0; i < (md.Ranges.Length - 1); i++)
                {
                    md.Ranges[i].HighValue = md.Ranges[i + 1].LowValue;
                }
            }
            else
            {
                if ((md.RangeBoundsMode == RangeBoundsMode.VALUE_IS_LOW_VALUE) || (md.RangeBoundsMode == RangeBoundsMode.VALUE_IS_HIGH_VALUE))
                {
                    // Each low value is set to the previous range's high value, and the first
                    // range keeps its own low; for example, [0–10] followed by [12–20] gives
                    // [0–10] and [10–20].
                    for (int j = 1; j < md.Ranges.Length; j++)
                    {
                        md.Ranges[j].LowValue = md.Ranges[j - 1].HighValue;
                    }
                }
            }
        }

        public override bool HasAnyTextboxFocus()
        {
            // Only the radial and legend controls are asked; the location and histogram tabs are
            // not.
            return (this.regRadialControl1.HasAnyTextboxFocus() || this.legendControl1.HasAnyTextboxFocus());
        }

        public override bool Init(MapLayer mapLayer, bool showErrorMessage)
        {
            // The old message is cleared first, so a failure from an earlier call does not hide
            // the radial control's message later.
            this._initializationErrorMessage = "";
            // When the location control cannot initialise for this layer, the hint is shown and
            // the radial control is never initialised.
            if (!this.matchLocationControl1.Init(mapLayer))
            {
                this._initializationErrorMessage = GuiManager.StringTable.Get("NoPointLayerPresent", new object[0]);
                GuiMessages.ShowHint(this._initializationErrorMessage);
                return false;
            }
            bool initialized = this.regRadialControl1.init(mapLayer, this, showErrorMessage);
            return initialized;
        }

        private void frmRegRadialPresentation_Load(object sender, EventArgs e)
        {
            // The client height is set to 100 before the tab control height is read, so the
            // difference below is measured at that height.
            this.ClientSize = new Size(this.ClientSize.Width, 100);
            int controlHeight = 0;
            // Symbol and polygon layers take their height from the radial control; for any other
            // layer type the extra height stays 0.
            if (this.regRadialControl1.MapLayer.Layer.Type == LayerType.Symbol)
            {
                controlHeight = this.regRadialControl1.GetControlHeight(this.regRadialControl1.MapLayer.Layer.Type);
            }
            else
            {
                if (this.regRadialControl1.MapLayer.Layer.Type == LayerType.Polygon)
                {
                    controlHeight = this.regRadialControl1.GetControlHeight(this.regRadialControl1.MapLayer.Layer.Type);
                }
            }
            Size clientSize = this.ClientSize;
            {
                // Example: a tab control 290 high, a shared page 250 high and a control height of
                // 200 give a client height of 40 + 200 + 4 = 244.
                clientSize.Height = (this.ultraTabControl1.Height - this.ultraTabSharedControlsPage1.Height) + controlHeight + 4;
                this.ClientSize = clientSize;
            }
        }

        /// <summary>
        /// Builds the child controls, applies their resources and creates five tabs keyed
        /// "Locations", "Data", "Distribution", "Legend" and "Format". The tab order comes from the
        /// AddRange call, not from the order in which the pages are added to Controls. Layout is
        /// suspended until every child has been configured.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(RadialRegionalPresentationControl_v13));
            Infragistics.Win.Appearance appearance = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            UltraTab tab = new UltraTab();
            UltraTab tab2 = new UltraTab();
            UltraTab tab3 = new UltraTab();
            UltraTab tab4 = new UltraTab();
            UltraTab tab5 = new UltraTab();
            this.ultraTabPageControl3 = new UltraTabPageControl();
            this.matchLocationControl1 = new MatchLocationControl();
            this.ultraTabPageControl1 = new UltraTabPageControl();
            this.regRadialControl1 = new RegRadialControl();
            this.ultraTabPageControl4 = new UltraTabPageControl();
            this.histogramControl1 = new HistogramControl();
            this.ultraTabPageControl2 = new UltraTabPageControl();
            this.legendControl1 = new LegendControl();
            this.ultraTabPageControl5 = new UltraTabPageControl();
            this.ultraTabControl1 = new UltraTabControl();
            this.ultraTabSharedControlsPage1 = new UltraTabSharedControlsPage();
            this.ultraTabPageControl3.SuspendLayout();
            this.ultraTabPageControl1.SuspendLayout();
            this.ultraTabPageControl4.SuspendLayout();
            this.ultraTabPageControl2.SuspendLayout();
            this.ultraTabControl1.BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            this.ultraTabPageControl3.Controls.Add(this.matchLocationControl1);
            resources.ApplyResources(this.ultraTabPageControl3, "ultraTabPageControl3");
            this.ultraTabPageControl3.Name = "ultraTabPageControl3";
            resources.ApplyResources(this.matchLocationControl1, "matchLocationControl1");
            this.matchLocationControl1.LocationColumnKey = "-2147483648";
            this.matchLocationControl1.LocationLayerKey = GuiStrings.CategoryControlCategoryFormat;
            this.matchLocationControl1.Name = "matchLocationControl1";
            this.matchLocationControl1.ShowNoLocation = false;
            this.matchLocationControl1.TargetColumnKey = GuiStrings.CategoryControlCategoryFormat;
            this.ultraTabPageControl1.Controls.Add(this.regRadialControl1);
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            resources.ApplyResources(this.regRadialControl1, "regRadialControl1");
            this.regRadialControl1.LayerMode = "RgBrush";
            this.regRadialControl1.MapLayer = null;
            this.regRadialControl1.MinimumSize = new Size(260, 200);
            this.regRadialControl1.Name = "regRadialControl1";
            this.regRadialControl1.SymbolSize = 5f;
            this.ultraTabPageControl4.Controls.Add(this.histogramControl1);
            resources.ApplyResources(this.ultraTabPageControl4, "ultraTabPageControl4");
            this.ultraTabPageControl4.Name = "ultraTabPageControl4";
            this.histogramControl1.ColumnKey = "-2147483648";
            this.histogramControl1.DecimalPlaces = 0;
            resources.ApplyResources(this.histogramControl1, "histogramControl1");
            this.histogramControl1.DrawLayerType = LayerType.Polygon;
            this.histogramControl1.Heights = null;
            this.histogramControl1.MapLayer = null;
            this.histogramControl1.Maximum = new decimal(new int[] { 0, 0, 0, 0 });
            this.histogramControl1.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
            this.histogramControl1.Name = "histogramControl1";
            this.histogramControl1.RangeBoundsMode = RangeBoundsMode.VERTICAL_RANGE;
            this.histogramControl1.Ranges = null;
            this.ultraTabPageControl2.Controls.Add(this.legendControl1);
            resources.ApplyResources(this.ultraTabPageControl2, "ultraTabPageControl2");
            this.ultraTabPageControl2.Name = "ultraTabPageControl2";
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
            resources.ApplyResources(this.ultraTabPageControl5, "ultraTabPageControl5");
            this.ultraTabPageControl5.Name = "ultraTabPageControl5";
            appearance.ThemedElementAlpha = Alpha.Transparent;
            resources.ApplyResources(appearance.FontData, "appearance1.FontData");
            resources.ApplyResources(appearance, "appearance1");
            appearance.ForceApplyResources = "FontData|";
            this.ultraTabControl1.Appearance = appearance;
            appearance2.ThemedElementAlpha = Alpha.Opaque;
            resources.ApplyResources(appearance2.FontData, "appearance2.FontData");
            resources.ApplyResources(appearance2, "appearance2");
            appearance2.ForceApplyResources = "FontData|";
            this.ultraTabControl1.ClientAreaAppearance = appearance2;
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl3);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl4);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl5);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            tab.Key = "Locations";
            tab.TabPage = this.ultraTabPageControl3;
            resources.ApplyResources(tab, "ultraTab1");
            tab.ForceApplyResources = "";
            tab2.Key = "Data";
            tab2.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(tab2, "ultraTab2");
            tab2.ForceApplyResources = "";
            tab3.Key = "Distribution";
            tab3.TabPage = this.ultraTabPageControl4;
            resources.ApplyResources(tab3, "ultraTab3");
            tab3.ForceApplyResources = "";
            tab4.Key = "Legend";
            tab4.TabPage = this.ultraTabPageControl2;
            resources.ApplyResources(tab4, "ultraTab4");
            tab4.ForceApplyResources = "";
            tab5.Key = "Format";
            tab5.TabPage = this.ultraTabPageControl5;
            resources.ApplyResources(tab5, "ultraTab5");
            tab5.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new UltraTab[] { tab, tab2, tab3, tab4, tab5 });
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            this.AutoScaleMode = AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "RadialRegionalPresentationControl_v13";
            this.ultraTabPageControl3.ResumeLayout(false);
            this.ultraTabPageControl1.ResumeLayout(false);
            this.ultraTabPageControl4.ResumeLayout(false);
            this.ultraTabPageControl2.ResumeLayout(false);
            this.ultraTabControl1.EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Copies the layer, ranges, bounds mode and value column from the current description into
        /// the histogram control, then has the layer compute the bar heights and the value range.
        /// </summary>
        private void initHistogram()
        {
            this.histogramControl1.MapLayer = this.regRadialControl1.MapLayer;
            this.histogramControl1.Ranges = this.regRadialControl1.MatchedRadialPresentationDescription.Ranges;
            this.histogramControl1.RangeBoundsMode = this.regRadialControl1.MatchedRadialPresentationDescription.RangeBoundsMode;
            this.histogramControl1.ColumnKey = this.regRadialControl1.MatchedRadialPresentationDescription.ColumnKey;
            this.histogramControl1.DrawLayerType = this.regRadialControl1.MapLayer.Layer.Type;
            this.histogramControl1.DecimalPlaces = 2;
            // The histogram control's width sets the number of buckets, and CreateHistogram fills
            // this array in place.
            uint[] heights = new uint[this.histogramControl1.HistogramWidth];
            // These starting values are always replaced, because CreateHistogram returns min and
            // max as out parameters.
            decimal min = -1;
            decimal max = -1;
            this.regRadialControl1.MapLayer.Presentations.MatchedRadial.CreateHistogram(this.regRadialControl1.MatchedRadialPresentationDescription.LocationLayerKey, this.regRadialControl1.MatchedRadialPresentationDescription.MatchColumnKey, this.regRadialControl1.MatchedRadialPresentationDescription.LocationMatchColumnKey, this.regRadialControl1.MatchedRadialPresentationDescription.ColumnKey, this.regRadialControl1.MatchedRadialPresentationDescription.UseAbsoluteValues, heights, out min, out max);
            this.histogramControl1.Heights = heights;
            this.histogramControl1.Minimum = min;
            this.histogramControl1.Maximum = max;
            this.histogramControl1.RefreshHistogram();
        }

        private void initLegend()
        {
            MatchedRadialPresentationDescription description = this.regRadialControl1.MatchedRadialPresentationDescription;
            bool showLegend = false;
            // While the matched radial presentation is the active one the legend is switched on;
            // otherwise the layer's current legend visibility is kept.
            if (this.regRadialControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.MatchedRadial)
            {
                showLegend = true;
            }
            else
            {
                showLegend = this.regRadialControl1.MapLayer.IsLegendVisible;
            }
            // The legend is built from the description's range strings and the radial control's
            // range statistics before the separate text and font properties are set.
            this.legendControl1.init(description.LegendRangeStrings, this.regRadialControl1.RangeStats);
            this.legendControl1.ShowLegend = showLegend;
            this.legendControl1.Title = description.LegendTitle;
            this.legendControl1.TitleFont = description.LegendTitleFont;
            this.legendControl1.SubTitle = description.LegendSubtitle;
            this.legendControl1.SubTitleFont = description.LegendSubtitleFont;
            this.legendControl1.CategoryFont = description.LegendRangeStringsFont;
            this.legendControl1.UseDefaultText = description.UseDefaultLegendText;
            this.legendControl1.ShowObjectCount = description.ShowLegendObjectCounts;
            this.legendControl1.LegendColumnCount = description.LegendColumns;
        }

        private void legendControl1_LegendChanged(object sender, EventArgs e)
        {
            try
            {
                MatchedRadialPresentationDescription description = this.regRadialControl1.MatchedRadialPresentationDescription;
                // Default text is looked up only when the user has just turned it on; if it was
                // already on, the branch below copies the control's texts into the description
                // instead.
                if (this.legendControl1.UseDefaultText && !description.UseDefaultLegendText)
                {
                    description = this.regRadialControl1.MapLayer.Presentations.MatchedRadial.GetDefaultLegendTexts(description);
                    this.legendControl1.Title = description.LegendTitle;
                    this.legendControl1.SubTitle = description.LegendSubtitle;
                    // The default texts are pushed into the legend control so that the user sees
                    // them.
                    this.legendControl1.SetCategoryStrings(description.LegendRangeStrings);
                }
                else
                {
                    description.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
                    description.LegendTitle = this.legendControl1.Title;
                    description.LegendSubtitle = this.legendControl1.SubTitle;
                }
                // Fonts, column count, object-count flag and default-text flag are copied in both
                // cases.
                description.LegendTitleFont = this.legendControl1.TitleFont;
                description.LegendSubtitleFont = this.legendControl1.SubTitleFont;
                description.LegendRangeStringsFont = this.legendControl1.CategoryFont;
                description.LegendColumns = this.legendControl1.LegendColumnCount;
                description.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;
                description.UseDefaultLegendText = this.legendControl1.UseDefaultText;
                // The description is written back through the property, so the radial control
                // holds the edited values.
                this.regRadialControl1.MatchedRadialPresentationDescription = description;
            }
            catch (Exception exception)
            {
                GuiTools.HandleUnexpectedException(this, exception);
            }
        }

        /// <summary>
        /// The panel is disabled while Recalc runs and enabled again even if an exception is
        /// thrown.
        /// </summary>
        private void matchLocationControl1_MatchingChanged(object sender, EventArgs e)
        {
            try
            {
                this.Enabled = false;
                MatchedRadialPresentationDescription matchedRadialPresentationDescription = this.regRadialControl1.MatchedRadialPresentationDescription;
                // The three matching keys come straight from the location control, and they are
                // assigned before Recalc so that the recalculation uses them.
                matchedRadialPresentationDescription.LocationLayerKey = this.matchLocationControl1.LocationLayerKey;
                matchedRadialPresentationDescription.LocationMatchColumnKey = this.matchLocationControl1.LocationColumnKey;
                matchedRadialPresentationDescription.MatchColumnKey = this.matchLocationControl1.TargetColumnKey;
                this.regRadialControl1.MatchedRadialPresentationDescription = matchedRadialPresentationDescription;
                this.regRadialControl1.Recalc();
            }
            catch (Exception exception)
            {
                GuiTools.HandleUnexpectedException(this, exception);
            }
            finally
            {
                this.Enabled = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        public override string InitializationErrorMessage
        {
            get
            {
                // The panel's own initialisation error takes priority over the radial control's.
                if (this._initializationErrorMessage != "")
                {
                    return this._initializationErrorMessage;
                }
                return this.regRadialControl1.InitializationErrorMessage;
            }
        }

        public override void SetPresentationToMapLayer()
        {
            try
            {
                MatchedRadialPresentationDescription description = this.regRadialControl1.MatchedRadialPresentationDescription;
                // Ranges are made contiguous before anything is stored on the layer.
                this.checkRanges(description);
                description.LegendColumns = this.legendControl1.LegendColumnCount;
                // The legend's current state is copied again here, so the stored description
                // matches what the legend tab shows even if no LegendChanged event was raised.
                description.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
                description.LegendRangeStringsFont = this.legendControl1.CategoryFont;
                description.LegendSubtitle = this.legendControl1.SubTitle;
                description.LegendSubtitleFont = this.legendControl1.SubTitleFont;
                description.LegendTitle = this.legendControl1.Title;
                description.LegendTitleFont = this.legendControl1.TitleFont;
                description.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;
                description.UseDefaultLegendText = this.legendControl1.UseDefaultText;
                // When one common size is chosen, every range symbol takes the radial control's
                // SymbolSize and any size set per range is replaced.
                if (this.regRadialControl1.UseSameSize)
                {
                    for (int i = 0; i < description.Ranges.Length; i++)
                    {
                        description.Ranges[i].Symbol.Size = this.regRadialControl1.SymbolSize;
                    }
                }
                // Initialisation, registration, activation and the legend visibility change happen
                // inside one layout transaction, and the transaction is committed only if all of
                // them succeed.
                this.regRadialControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
                try
                {
                    this.regRadialControl1.MapLayer.Presentations.MatchedRadial.Initialize(description);
                    // The description is registered with the dialog manager under the layer key,
                    // location layer, both match columns and the value column.
                    DialogManager.Instance.AddMatchedRadialPresentationDescription(this.regRadialControl1.MapLayer.Layer.Key, description.LocationLayerKey, description.MatchColumnKey, description.LocationMatchColumnKey, description.ColumnKey, description);
                    this.regRadialControl1.MapLayer.Presentations.MatchedRadial.Activate();
                    this.regRadialControl1.MapLayer.IsLegendVisible = this.legendControl1.ShowLegend;
                    this.regRadialControl1.MapLayer.Map.Layout.CommitTransaction();
                }
                catch
                {
                    this.regRadialControl1.MapLayer.Map.Layout.RollbackTransaction();
                    // After the rollback the exception is rethrown so that the outer handler
                    // reports it.
                    throw;
                }
            }
            catch (Exception exception)
            {
                GuiTools.HandleUnexpectedException(this, exception);
            }
        }

        /// <summary>
        /// Polygon layers show the Symbol and Column formats, symbol layers show only Symbol, and
        /// every other layer type shows none.
        /// </summary>
        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            if (this.regRadialControl1.MapLayer.Layer.Type == LayerType.Polygon)
            {
                if ((formatType == FormatType.Symbol) || (formatType == FormatType.Column))
                {
                    return true;
                }
                return false;
            }
            if (this.regRadialControl1.MapLayer.Layer.Type == LayerType.Symbol)
            {
                if (formatType == FormatType.Symbol)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// This handler rebuilds the legend and histogram every time the description changes. As
        /// above, the panel is enabled again even if either call throws.
        /// </summary>
        private void regRadialControl1_MatchedRadialPresentationDescriptionChanged(int position)
        {
            try
            {
                this.Enabled = false;
                this.initLegend();
                this.initHistogram();
            }
            catch (Exception exception)
            {
                GuiTools.HandleUnexpectedException(this, exception);
            }
            finally
            {
                this.Enabled = true;
            }
        }

        private void regRadialControl_AskForMatching(object sender, EventArgs e)
        {
            try
            {
                // Ranges are cleared only when the location control accepts the description's
                // current location layer and match columns.
                if (this.matchLocationControl1.Init(this.regRadialControl1.MatchedRadialPresentationDescription.LocationLayerKey, this.regRadialControl1.MatchedRadialPresentationDescription.LocationMatchColumnKey, this.regRadialControl1.MatchedRadialPresentationDescription.MatchColumnKey))
                {
                    MatchedRadialPresentationDescription matchedRadialPresentationDescription = this.regRadialControl1.MatchedRadialPresentationDescription;
                    // An empty array, not null, is stored, so code that reads Ranges.Length still
                    // works.
                    matchedRadialPresentationDescription.Ranges = new Range[0];
                    this.regRadialControl1.MatchedRadialPresentationDescription = matchedRadialPresentationDescription;
                }
            }
            catch (Exception exception)
            {
                GuiTools.HandleUnexpectedException(this, exception);
            }
        }

        /// <summary>
        /// Uses the same layer-type rules as IsFormatTypeVisible; for other layer types the tab
        /// visibility is left as it is.
        /// </summary>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            if (this.regRadialControl1.MapLayer.Layer.Type == LayerType.Polygon)
            {
                formatControl.SetTabVisible(FormatType.Font, false);
                formatControl.SetTabVisible(FormatType.Column, true);
                formatControl.SetTabVisible(FormatType.Style, false);
                formatControl.SetTabVisible(FormatType.Symbol, true);
                formatControl.SetTabVisible(FormatType.CoverageSmart, false);
            }
            else
            {
                if (this.regRadialControl1.MapLayer.Layer.Type == LayerType.Symbol)
                {
                    formatControl.SetTabVisible(FormatType.Font, false);
                    formatControl.SetTabVisible(FormatType.Column, false);
                    formatControl.SetTabVisible(FormatType.Style, false);
                    formatControl.SetTabVisible(FormatType.Symbol, true);
                    formatControl.SetTabVisible(FormatType.CoverageSmart, false);
                }
            }
        }

        public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
        {
            // If the location control reports false, the radial control is not asked at all.
            if (!this.matchLocationControl1.UpdateAfterColumnsChanged(layer))
            {
                return false;
            }
            return this.regRadialControl1.UpdateAfterColumnsChanged(layer);
        }

        /// <summary>
        /// Only the location control reacts to changes in the map content.
        /// </summary>
        public override bool UpdateAfterMapContentChanged(Map map)
        {
            return this.matchLocationControl1.UpdateAfterMapContentChanged(map);
        }

        public override bool UpdateAfterProjectContentChanged()
        {
            // Only the location control reacts to changes in the project content.
            return this.matchLocationControl1.UpdateAfterProjectContentChanged();
        }
    }
}
