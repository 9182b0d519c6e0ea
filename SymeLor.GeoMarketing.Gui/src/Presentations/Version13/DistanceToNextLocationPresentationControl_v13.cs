/*
 * Editor for a map layer's distance-to-next-location presentation, with a data page, a histogram
 * page and a legend page on tabs. The data control holds the presentation description. Each change
 * it reports rebuilds the legend and the histogram from that description, and legend edits are
 * written back into it. Init must run before the control loads or is applied, because the Load
 * handler and most members read the map layer through the data control. SetPresentationToMapLayer
 * makes the ranges contiguous, copies in the legend settings and applies the description inside a
 * layout transaction, rolling back if any step fails.
 */
using System;
using SymeLor.GeoMarketing.Api;


namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
    internal partial class DistanceToNextLocationPresentationControl_v13 : PresentationBaseControl_v13
    {
        /// <summary>
        /// Location layer key the current histogram heights were computed for. initHistogram
        /// compares it with the description's key to decide whether to recompute. It starts empty,
        /// but the null Heights check forces the first computation anyway.
        /// </summary>
        private string _LocationLayerKey = "";

        /// <summary>
        /// Length units the current histogram heights were computed in.
        /// </summary>
        private object _LengthUnits = null;

        public DistanceToNextLocationPresentationControl_v13()
        {
            InitializeComponent();

            // The handler ignores the position it receives, so every change rebuilds the legend
            // and histogram completely.
            this.distanceToLocationControl1.DistanceToNextLocationPresentationDescriptionChanged += 
                new DistanceToLocationControl.PositionAwareEventHandler(
                distanceToLocationControl1_DistanceToNextLocationPresentationDescriptionChanged);


            this.legendControl1.LegendChanged += 
                new EventHandler(legendControl1_LegendChanged);
            this.Load += new EventHandler(frmDistanceToLocationPresentation_Load);

            this.HelpTopic = "entfernung_zum_naechsten_stand.htm";

            // The tab keys "Data" and "Format" must match the keys given to the tabs in
            // InitializeComponent, so renaming a tab there means changing it here too.
            this.InitTabControlParams(ultraTabPageControl4, ultraTabControl1, "Data", "Format");

            this._standardSize = new System.Drawing.Size(300, 250);
        }


        #region PresentationBaseControl_v13 Members

        /// <summary>
        /// The layer is stored on the data control before its init runs, because the handlers of
        /// this class read MapLayer back from that control. Both the result and the error message
        /// come from the data control.
        /// </summary>
        public override bool Init(MapLayer mapLayer, bool showErrorMessage)
        {         
            this.distanceToLocationControl1.MapLayer = mapLayer;
            bool init = this.distanceToLocationControl1.init(mapLayer, this, showErrorMessage);
            return init;
        }

        /// <summary>
        /// Read from the data control, which sets it during Init.
        /// </summary>
        public override string InitializationErrorMessage
        {
            get { return this.distanceToLocationControl1.InitializationErrorMessage; }
        }

        public override void SetPresentationToMapLayer()
        {
            try
            {
                // The range and legend changes below are made on this description before it is
                // applied and registered.
                GeoMarketing.Api.DistanceToNextLocationPresentationDescription dd =
                    this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription;

                // Neighbouring ranges are joined before anything else, so the applied and
                // registered description has no gaps between ranges.
                checkRanges(dd);
                
                // The legend control's current settings override whatever legend values the
                // description held.
                dd.LegendColumns = legendControl1.LegendColumnCount;

                dd.LegendRangeStrings = legendControl1.GetCategoryStrings();
                dd.LegendRangeStringsFont = legendControl1.CategoryFont;

                dd.LegendSubtitle = legendControl1.SubTitle;
                dd.LegendSubtitleFont = legendControl1.SubTitleFont;

                dd.LegendTitle = legendControl1.Title;
                dd.LegendTitleFont = legendControl1.TitleFont;

                dd.ShowLegendObjectCounts = legendControl1.ShowObjectCount;

                dd.UseDefaultLegendText = legendControl1.UseDefaultText;

                // With the same-size option, every range symbol gets the single size from the data
                // control and loses its own size.
                if (this.distanceToLocationControl1.UseSameSize)
                {
                    for (int i = 0; i < dd.Ranges.Length; i++)
                    {
                        dd.Ranges[i].Symbol.Size = this.distanceToLocationControl1.SymbolSize;
                    }
                }

                MapLayer map_layer = this.distanceToLocationControl1.MapLayer;

                // Initialize, the DialogManager registration, Activate and the legend flag all run
                // in one transaction, so a failure in any of them leads to RollbackTransaction
                // instead of CommitTransaction.
                map_layer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");

                try
                {
                    map_layer.Presentations.DistanceToNextLocation.Initialize(dd);

                    // The description is registered under both the map layer key and the location
                    // layer key.
                    DialogManager.Instance.AddDistanceToNextLocationPresentationDescription(
                        map_layer.Layer.Key, dd.LocationLayerKey, dd);

                    map_layer.Presentations.DistanceToNextLocation.Activate();

                    map_layer.IsLegendVisible = this.legendControl1.ShowLegend;
                    map_layer.Map.Layout.CommitTransaction();
                }
                catch
                {
                    map_layer.Map.Layout.RollbackTransaction();
                    // Rethrown so the outer catch reports the error to the user.
                    throw; // this exception will be handled by "catch (Exception exc)"
                }
            }
            catch (Exception exc)
            {
                // Errors, including the one rethrown after rollback, end here and do not propagate
                // to the caller.
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        /// <summary>
        /// Point layers allow only Label and Pointposition, text layers only Pointposition, and
        /// every other layer type allows no format type. AdjustFormatTabsVisibility applies the
        /// same split to the format tabs, so the two methods must change together.
        /// </summary>
        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            if (this.distanceToLocationControl1.MapLayer.Layer.Type == LayerType.Point)
            {
                if (formatType == FormatType.Label || formatType == FormatType.Pointposition)
                {
                    return true;
                }

                return false;
            }
            else if (this.distanceToLocationControl1.MapLayer.Layer.Type == LayerType.Text)
            {
                if (formatType == FormatType.Pointposition)
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        public override bool UpdateAfterProjectContentChanged()
        {
            bool result = this.distanceToLocationControl1.UpdateAfterProjectContentChanged();
            return result;
        }

        public override bool UpdateAfterMapContentChanged(Map map)
        {
            return this.distanceToLocationControl1.UpdateAfterMapContentChanged(map);
        }

        public override bool HasAnyTextboxFocus()
        {
            // True if either child control has a focused text box.
            return this.distanceToLocationControl1.HasAnyTextboxFocus()
                || this.legendControl1.HasAnyTextboxFocus();
        }

        /// <summary>
        /// The tabs are left as they are for layer types other than point and text.
        /// </summary>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            if (this.distanceToLocationControl1.MapLayer.Layer.Type == LayerType.Point)
            {
                formatControl.SetTabVisible(FormatType.Color, false);
                formatControl.SetTabVisible(FormatType.Label, true);
                formatControl.SetTabVisible(FormatType.Rahmenlinie, false);
                formatControl.SetTabVisible(FormatType.Pointposition, true);
                formatControl.SetTabVisible(FormatType.Shadow, false);
            }
            else if (this.distanceToLocationControl1.MapLayer.Layer.Type == LayerType.Text)
            {
                formatControl.SetTabVisible(FormatType.Color, false);
                formatControl.SetTabVisible(FormatType.Label, false);
                formatControl.SetTabVisible(FormatType.Rahmenlinie, false);
                formatControl.SetTabVisible(FormatType.Pointposition, true);
                formatControl.SetTabVisible(FormatType.Shadow, false);
            }
        }
        #endregion

        /// <summary>
        /// Joins neighbouring ranges on the bound that holds a value. In ValueValue and ValueText
        /// modes, each range's high becomes the next range's low, and the last range keeps its own
        /// high. In TextValue and TextText modes, each range's low becomes the previous range's
        /// high, and the first range keeps its own low. For example, lows 0, 10 and 20 in a
        /// value-first mode give the first two ranges the highs 10 and 20 and leave the third high
        /// untouched. With zero or one range neither loop runs, and other modes change nothing.
        /// </summary>
        private void checkRanges(DistanceToNextLocationPresentationDescription dd)
        {
            if (dd.RangeBoundsMode == RangeBoundsMode.ValueValue 
                || dd.RangeBoundsMode == RangeBoundsMode.ValueText)
            {
                for (int i = 0; i < dd.Ranges.Length - 1; i++)
                {
                    dd.Ranges[i].HighValue = dd.Ranges[i + 1].LowValue;
                }
            }
            else if (dd.RangeBoundsMode == RangeBoundsMode.TextValue 
                || dd.RangeBoundsMode == RangeBoundsMode.TextText)
            {
                for (int i = 1; i < dd.Ranges.Length; i++)
                {
                    dd.Ranges[i].LowValue = dd.Ranges[i - 1].HighValue;
                }
            }
        }


        // -------------------------------------------------
        // Eventhandlers
        // -------------------------------------------------

        private void distanceToLocationControl1_DistanceToNextLocationPresentationDescriptionChanged(int position)
        {
            try
            {
                // Disabled while the legend and histogram are rebuilt so user input cannot raise
                // further change events mid-rebuild. The control is re-enabled even if an
                // exception occurs.
                this.Enabled = false;
                // The legend is rebuilt before the histogram, and both read the current
                // description from the data control.
                initLegend();
                initHistogram();
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
            finally
            {
                this.Enabled = true;
            }
        }

        /// <summary>
        /// The layer, ranges, bounds mode and layer type are copied to the histogram on every call,
        /// but the heights are recomputed only when the check below requires it.
        /// </summary>
        private void initHistogram()
        {
            this.histogramControl1.MapLayer = this.distanceToLocationControl1.MapLayer;
            this.histogramControl1.Ranges = this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription.Ranges;
            this.histogramControl1.RangeBoundsMode =
                this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription.RangeBoundsMode;
            this.histogramControl1.DrawLayerType =
                this.distanceToLocationControl1.MapLayer.Layer.Type;

            // Computing the distance histogram is costly, so it is redone only the first time or
            // when the location layer or the length units change; range or mode changes just
            // redraw the existing heights.
            if (this.histogramControl1.Heights == null
                || this._LocationLayerKey !=
                this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription.LocationLayerKey
                || !object.Equals(this._LengthUnits,
                this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription.LengthUnits))
            {
                // Freshly computed heights are shown with two decimal places instead of the
                // designer's zero.
                this.histogramControl1.DecimalPlaces = 2;
                // There is one bucket per histogram column. CreateHistogram fills the array and
                // returns the minimum and maximum through the out parameters, which replace the -1
                // defaults.
                uint[] histo_values = new uint[histogramControl1.HistogramWidth];
                decimal min = -1, max = -1;

                this.distanceToLocationControl1.MapLayer.Presentations.DistanceToNextLocation.CreateHistogram(
                    this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription.LocationLayerKey,
                    this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription.LengthUnits,
                    histo_values, out min, out max);

                this.histogramControl1.Heights = histo_values;
                this.histogramControl1.Minimum = min;
                this.histogramControl1.Maximum = max;

                // The cache keys are stored only after a successful computation. If
                // CreateHistogram throws, the stored keys still differ from the description, so
                // the next call recomputes.
                this._LocationLayerKey =
                    this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription.LocationLayerKey;
                this._LengthUnits =
                    this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription.LengthUnits;
            }

            this.histogramControl1.RefreshHistogram();
        }

        /// <summary>
        /// Copies the description's legend settings into the legend control. The legend is shown
        /// whenever the layer's active presentation is of type Statistics; otherwise the layer's
        /// current legend visibility is kept.
        /// </summary>
        private void initLegend()
        {
            DistanceToNextLocationPresentationDescription distanceDesc =
                this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription;

            bool showLegend;
            if (this.distanceToLocationControl1.MapLayer.Presentations.ActivePresentation.Type
                == LayerPresentationType.Statistics)
            {
                showLegend = true;
            }
            else
            {
                showLegend = this.distanceToLocationControl1.MapLayer.IsLegendVisible;
            }

            // init receives the range strings and the data control's range statistics before the
            // single properties below are set.
            this.legendControl1.init(distanceDesc.LegendRangeStrings, this.distanceToLocationControl1.RangeStats);
            this.legendControl1.ShowLegend = showLegend;

            this.legendControl1.Title = distanceDesc.LegendTitle;
            this.legendControl1.TitleFont = distanceDesc.LegendTitleFont;
            this.legendControl1.SubTitle = distanceDesc.LegendSubtitle;
            this.legendControl1.SubTitleFont = distanceDesc.LegendSubtitleFont;
            this.legendControl1.CategoryFont = distanceDesc.LegendRangeStringsFont;
            this.legendControl1.UseDefaultText = distanceDesc.UseDefaultLegendText;
            this.legendControl1.ShowObjectCount = distanceDesc.ShowLegendObjectCounts;
            this.legendControl1.LegendColumnCount = distanceDesc.LegendColumns;
        }


        /// <summary>
        /// Writes legend edits back into the description. If the legend has just switched to
        /// default text while the description has not yet, the default title, subtitle and range
        /// strings are taken from the layer presentation and shown in the legend. Otherwise the
        /// legend's own texts are copied into the description. Fonts, column count, the
        /// object-count flag and the default-text flag are copied in both cases.
        /// </summary>
        private void legendControl1_LegendChanged(object sender, EventArgs e)
        {
            try
            {
                DistanceToNextLocationPresentationDescription distanceDesc =
                    this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription;

                if (this.legendControl1.UseDefaultText && !distanceDesc.UseDefaultLegendText)
                {
                    distanceDesc =
                        this.distanceToLocationControl1.MapLayer.Presentations.DistanceToNextLocation.GetDefaultLegendTexts(
                        distanceDesc);
                    legendControl1.Title = distanceDesc.LegendTitle;
                    legendControl1.SubTitle = distanceDesc.LegendSubtitle;
                    legendControl1.SetCategoryStrings(distanceDesc.LegendRangeStrings);
                }
                else
                {
                    distanceDesc.LegendRangeStrings = legendControl1.GetCategoryStrings();
                    distanceDesc.LegendTitle = legendControl1.Title;
                    distanceDesc.LegendSubtitle = legendControl1.SubTitle;
                }

                distanceDesc.LegendTitleFont = legendControl1.TitleFont;
                distanceDesc.LegendSubtitleFont = legendControl1.SubTitleFont;
                distanceDesc.LegendRangeStringsFont = legendControl1.CategoryFont;
                distanceDesc.LegendColumns = legendControl1.LegendColumnCount;
                distanceDesc.ShowLegendObjectCounts = legendControl1.ShowObjectCount;
                distanceDesc.UseDefaultLegendText = legendControl1.UseDefaultText;


                // The description is assigned back to the data control because distanceDesc may
                // now hold the object returned by GetDefaultLegendTexts.
                this.distanceToLocationControl1.DistanceToNextLocationPresentationDescription = distanceDesc;

            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        /// <summary>
        /// Sizes the control to fit the data page. The client height is first set to 100, then to
        /// the tab control's height minus the data page's height, plus the data control's height
        /// for the layer type, plus 4. For example, a 250 high tab control, a 220 high page and a
        /// control height of 180 give 250 − 220 + 180 + 4 = 214. Layer types other than text and
        /// point use a control height of 0.
        /// </summary>
        private void frmDistanceToLocationPresentation_Load(object sender, EventArgs e)
        {
            this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, 100);
            int controlHeight = 0;
            if (distanceToLocationControl1.MapLayer.Layer.Type == LayerType.Text)
            {
                controlHeight = distanceToLocationControl1.GetControlHeight(LayerType.Text);
            }
            else if (distanceToLocationControl1.MapLayer.Layer.Type == LayerType.Point)
            {
                controlHeight = distanceToLocationControl1.GetControlHeight(LayerType.Point);
            }
            System.Drawing.Size size = this.ClientSize;
            size.Height = ultraTabControl1.Size.Height - ultraTabPageControl1.Size.Height + controlHeight + 4;
            this.ClientSize = size;
        }

    }
}
