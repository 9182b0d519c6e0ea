/*
 * Modal dialog that edits the Rubini distances presentation of one map layer, with tabs for
 * location matching, ranges, a histogram and a legend. After init loads the layer into the
 * matching and range controls, each control's change event writes into the presentation
 * description held by rubiniDistControl1. Each change to that description rebuilds the legend and
 * the histogram. The histogram heights are computed again only after the location matching has
 * changed, which _MatchingChanged tracks. OK aligns the range bounds, copies the legend settings,
 * then applies and activates the description inside a layout transaction that is rolled back on
 * failure.
 */
using System;
using System.Windows.Forms;

using Infragistics.Win.UltraWinTabControl;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.Presentations;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	internal partial class frmRubiniDistPresentation : DefaultModalFormBase
	{
        /// <summary>
        /// Starts true so that the first description change computes the histogram heights. Each
        /// matching change sets it again, and initHistogram clears it only after the heights have
        /// been computed.
        /// </summary>
        private bool _MatchingChanged = true;

        #region Constructor

		public frmRubiniDistPresentation()
		{
			InitializeComponent();
			HelpTopic = "RubiniDistPresentation.htm";
            initStrings();
		}
        private void initStrings()
        {
            btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
        }
        /// <summary>
        /// Returns false after showing a hint when the matching control cannot be set up from the
        /// layer. Returns false with no message of its own when the range control's Init fails.
        /// Show the dialog only on true.
        /// </summary>
        public bool init(MapLayer maplayer)
        {
            if (!matchLocationControl1.Init(maplayer))
            {
                GuiMessages.ShowHint(GuiManager.StringTable.Get("NoPointLayerPresent"));
                return false;
            }
            if (rubiniDistControl1.Init(maplayer, true) == false) return false;
            return true;
        }
        #endregion
        
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Any exception, including one from the commit, goes to HandleUnexpectedException. Close
		/// is then skipped, so the dialog stays open with the user's edits.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
            try
            {
                RubiniDistancesPresentationDescription rd = this.rubiniDistControl1.PresentationDescription;
                // The bounds must be aligned before the description is applied, so that
                // neighbouring ranges share one bound.
                checkRanges(rd);

                rd.LegendColumns = legendControl1.LegendColumnCount;
                rd.LegendRangeStrings = legendControl1.GetCategoryStrings();
                rd.LegendRangeStringsFont = legendControl1.CategoryFont;
                rd.LegendSubtitle = legendControl1.SubTitle;
                rd.LegendSubtitleFont = legendControl1.SubTitleFont;
                rd.LegendTitle = legendControl1.Title;
                rd.LegendTitleFont = legendControl1.TitleFont;
                rd.ShowLegendObjectCounts = legendControl1.ShowObjectCount;
                rd.UseDefaultLegendText = legendControl1.UseDefaultText;

                // Initialize, registration with DialogManager, activation and legend visibility
                // all run in one transaction. A failure in any of them rolls back all of them, and
                // the rethrow passes the exception to the outer handler.
                this.rubiniDistControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
                try
                {
                    this.rubiniDistControl1.MapLayer.Presentations.RubiniDistances.Initialize(rd);

                    DialogManager.Instance.AddRubiniDistancesPresentationDescription(
                                        rubiniDistControl1.MapLayer.Layer.Key,
                                        rd.LocationLayerKey,
                                        rd.LocationGroupColumnKey,
                                        rd.GroupColumnKey,
                                        rd);

                    rubiniDistControl1.MapLayer.Presentations.RubiniDistances.Activate();
                    rubiniDistControl1.MapLayer.IsLegendVisible = legendControl1.ShowLegend;
                    this.rubiniDistControl1.MapLayer.Map.Layout.CommitTransaction();
                }
                catch
                {
                    this.rubiniDistControl1.MapLayer.Map.Layout.RollbackTransaction();
                    throw;
                }
                this.Close();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
		}
        /// <summary>
        /// In the two "every second value" modes, each range's high bound is taken from the next
        /// range's low bound. In the two user-defined modes, each low bound is taken from the
        /// previous range's high bound. Example: [0–5],[7–10] becomes [0–7],[7–10] in the first
        /// case and [0–5],[5–10] in the second. The first low and the last high are never changed.
        /// With zero or one range neither loop runs, and any other mode leaves the ranges as they
        /// are.
        /// </summary>
        private void checkRanges(RubiniDistancesPresentationDescription rd)
        {
            if (rd.RangeBoundsMode == RangeBoundsMode.FixedEverySecondValue ||
                rd.RangeBoundsMode == RangeBoundsMode.RelativeEverySecondValue)
            {
                for (int i = 0; i < rd.Ranges.Length - 1; i++)
                {
                    rd.Ranges[i].HighValue = rd.Ranges[i + 1].LowValue;
                }
            }
            else if (rd.RangeBoundsMode == RangeBoundsMode.FixedUserdefinedBounds ||
                     rd.RangeBoundsMode == RangeBoundsMode.RelativeUserdefinedBounds)
            {
                for (int i = 1; i < rd.Ranges.Length; i++)
                {
                    rd.Ranges[i].LowValue = rd.Ranges[i - 1].HighValue;
                }  
            }
        }

        /// <summary>
        /// The position argument is not used. The legend is rebuilt before the histogram.
        /// </summary>
        private void rubiniDistControl1_RubiniDistancesPresentationDescriptionChanged(int position)
        {
            try
            {
                initLegend();
                initHistogram();
            }
            catch (Exception e)
            {
                GuiTools.HandleUnexpectedException(this, e);
            }
        }
        /// <summary>
        /// The map layer, ranges and bounds mode are copied on every call, but the costly height
        /// computation runs only while _MatchingChanged is set.
        /// </summary>
        private void initHistogram()
        {
            histogramControl1.MapLayer = rubiniDistControl1.MapLayer;
            histogramControl1.Ranges = rubiniDistControl1.PresentationDescription.Ranges;
            histogramControl1.RangeBoundsMode = rubiniDistControl1.PresentationDescription.RangeBoundsMode;
            histogramControl1.DrawLayerType = Api.LayerType.Point;
            if (_MatchingChanged)
            {
                // CreateHistogram fills this array, whose length is the control's HistogramWidth,
                // and returns the minimum and maximum through the out parameters.
                uint[] heights = new uint[histogramControl1.HistogramWidth];
                decimal minimum = -1;
                decimal maximum = -1;

                // Input is blocked and a wait cursor shown while the heights are computed. The
                // finally block restores both even if CreateHistogram throws. In that case the
                // flag stays true, so the next description change tries again.
                this.Enabled = false;
                this.Cursor = Cursors.WaitCursor;
                try
                {
                    rubiniDistControl1.MapLayer.Presentations.RubiniDistances.CreateHistogram(
                        rubiniDistControl1.PresentationDescription.LocationLayerKey,
                        rubiniDistControl1.PresentationDescription.GroupColumnKey,
                        rubiniDistControl1.PresentationDescription.LocationGroupColumnKey,
                        rubiniDistControl1.PresentationDescription.LengthUnits, heights,
                        out minimum, out maximum);
                }
                finally
                {
                    this.Enabled = true;
                    this.Cursor = Cursors.Default;
                }

                histogramControl1.Heights = heights;
                histogramControl1.Minimum = minimum;
                histogramControl1.Maximum = maximum;
                _MatchingChanged = false;
            }

            histogramControl1.RefreshHistogram();
        }
        /// <summary>
        /// The legend is shown when the layer's active presentation is already Rubini distances.
        /// Otherwise it follows the layer's current legend visibility.
        /// </summary>
        private void initLegend()
        {
            RubiniDistancesPresentationDescription rd = rubiniDistControl1.PresentationDescription;
            bool showlegend = false;
            if (rubiniDistControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.RubiniDistances)
            {
                showlegend = true;
            }
            else
            {
                showlegend = rubiniDistControl1.MapLayer.IsLegendVisible;
            }
            // init receives the range strings and statistics before the texts, fonts and options
            // are set on the control.
            legendControl1.init(rd.LegendRangeStrings, rubiniDistControl1.RangeStats);
            legendControl1.ShowLegend = showlegend;
            legendControl1.Title = rd.LegendTitle;
            legendControl1.TitleFont = rd.LegendTitleFont;
            legendControl1.SubTitle = rd.LegendSubtitle;
            legendControl1.SubTitleFont = rd.LegendSubtitleFont;
            legendControl1.CategoryFont = rd.LegendRangeStringsFont;
            legendControl1.UseDefaultText = rd.UseDefaultLegendText;
            legendControl1.ShowObjectCount = rd.ShowLegendObjectCounts;
            legendControl1.LegendColumnCount = rd.LegendColumns;
        }
        /// <summary>
        /// Switching UseDefaultText on replaces the title, subtitle and category strings in the
        /// control with the layer's default texts. Any other change copies the control's texts into
        /// the description. In both cases the fonts, column count, object-count flag and
        /// default-text flag are copied, and the description is assigned back to the range control.
        /// </summary>
        private void legendControl1_LegendChanged(object sender, EventArgs e)
        {
            try
            {
                RubiniDistancesPresentationDescription rd = rubiniDistControl1.PresentationDescription;
                if (legendControl1.UseDefaultText != rd.UseDefaultLegendText && legendControl1.UseDefaultText == true)
                {
                    rd = rubiniDistControl1.MapLayer.Presentations.RubiniDistances.GetDefaultLegendTexts(rd);
                    legendControl1.Title = rd.LegendTitle;
                    legendControl1.SubTitle = rd.LegendSubtitle;
                    legendControl1.SetCategoryStrings(rd.LegendRangeStrings);
                }
                else
                {
                    rd.LegendRangeStrings = legendControl1.GetCategoryStrings();
                    rd.LegendTitle = legendControl1.Title;
                    rd.LegendSubtitle = legendControl1.SubTitle;
                }
                rd.LegendTitleFont = legendControl1.TitleFont;
                rd.LegendSubtitleFont = legendControl1.SubTitleFont;
                rd.LegendRangeStringsFont = legendControl1.CategoryFont;
                rd.LegendColumns = legendControl1.LegendColumnCount;
                rd.ShowLegendObjectCounts = legendControl1.ShowObjectCount;
                rd.UseDefaultLegendText = legendControl1.UseDefaultText;
                rubiniDistControl1.PresentationDescription = rd;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
        private void matchLocationControl1_MatchingChanged(object sender, EventArgs e)
        {
            try
            {
                // The flag is set first, so the next description change computes the histogram
                // heights again.
                _MatchingChanged = true;
                this.Enabled = false;
                this.Cursor = Cursors.WaitCursor;
                // The edited ranges are saved before the description is read, so that reading it
                // back includes them.
                rubiniDistControl1.saveRanges();
                RubiniDistancesPresentationDescription rd = rubiniDistControl1.PresentationDescription;
                // The matching control's LocationColumnKey becomes LocationGroupColumnKey, and its
                // TargetColumnKey becomes GroupColumnKey.
                rd.LocationLayerKey = this.matchLocationControl1.LocationLayerKey;
                rd.LocationGroupColumnKey = this.matchLocationControl1.LocationColumnKey;
                rd.GroupColumnKey = this.matchLocationControl1.TargetColumnKey;
                rubiniDistControl1.PresentationDescription = rd;
                rubiniDistControl1.RereadDescription();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                this.Enabled = true;
                this.Cursor = Cursors.Default;
            }
        }
        /// <summary>
        /// Sets the matching control up again from the keys in the current description. Only when
        /// that succeeds are the ranges replaced by an empty array and the description written back
        /// to the range control.
        /// </summary>
        private void rubiniDistControl1_AskForMatching(object sender, EventArgs e)
        {
            try
            {
                bool ok = matchLocationControl1.Init(rubiniDistControl1.PresentationDescription.LocationLayerKey,
                                rubiniDistControl1.PresentationDescription.LocationGroupColumnKey,
                                rubiniDistControl1.PresentationDescription.GroupColumnKey);
                if (ok)
                {
                    RubiniDistancesPresentationDescription rubini = rubiniDistControl1.PresentationDescription;
                    rubini.Ranges = new Range[0];
                    rubiniDistControl1.PresentationDescription = rubini;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

   	}
}
