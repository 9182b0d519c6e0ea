/*
 * A modal dialog that lets the user edit a simple presentation for a map layer, with tabs for the
 * presentation settings, a histogram and a legend. The caller sets the layer through init before
 * showing the form, because the Load handler reads the layer type to size the window. Whenever the
 * presentation control reports a changed description, the legend and histogram are refilled from
 * it. Legend edits are written back into that description. On OK, the ranges are aligned, the
 * legend settings are copied in, and the description is applied to the layer inside one layout
 * transaction.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    internal partial class frmSimplePresentation : DefaultModalFormBase
    {
        public frmSimplePresentation()
        {
            // The buttons exist only after InitializeComponent, so their texts can only be set
            // after this call.
            InitializeComponent();

            this.HelpTopic = "SimplePresentation.htm";

            initStrings();
        }

        private void initStrings()
        {
            btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
        }

        /// <summary>
        /// The layer is stored on the presentation control before its init runs, and the result of
        /// that init is passed back unchanged to the caller.
        /// </summary>
        public bool init(MapLayer mapLayer)
        {
            this.simplePresentationControl1.MapLayer = mapLayer;

            return this.simplePresentationControl1.init();
        }

        private void btnOK_Click(System.Object sender, System.EventArgs e)
        {
            // Any exception, including one rethrown after a rollback, is reported here and skips
            // Close, so the dialog stays open for another try.
            try
            {
                SimplePresentationDescription sd = this.simplePresentationControl1.SimplePresentationDescription;

                // Aligns the range bounds first, so the description that is applied and stored
                // already has matching bounds.
                checkRanges(sd);

                sd.LegendColumns = this.legendControl1.LegendColumnCount;
                sd.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
                sd.LegendRangeStringsFont = this.legendControl1.CategoryFont;
                sd.LegendSubtitle = this.legendControl1.SubTitle;
                sd.LegendSubtitleFont = this.legendControl1.SubTitleFont;
                sd.LegendTitle = this.legendControl1.Title;
                sd.LegendTitleFont = this.legendControl1.TitleFont;
                sd.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;
                sd.UseDefaultLegendText = this.legendControl1.UseDefaultText;

                // Initialize, registration, activation and legend visibility are grouped in one
                // transaction so that a failure in any of them can be undone together.
                this.simplePresentationControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");

                try
                {
                    this.simplePresentationControl1.MapLayer.Presentations.Simple.Initialize(sd);
                    // Records the description under the layer key and column key, using the same
                    // object that was just applied to the layer.
                    DialogManager.Instance.AddSimplePresentationDescription(this.simplePresentationControl1.MapLayer.Layer.Key, sd.ColumnKey, sd);
                    this.simplePresentationControl1.MapLayer.Presentations.Simple.Activate();
                    this.simplePresentationControl1.MapLayer.IsLegendVisible = this.legendControl1.ShowLegend;
                    this.simplePresentationControl1.MapLayer.Map.Layout.CommitTransaction();
                }
                catch
                {
                    // Undoes the partial changes, then rethrows so the outer handler still reports
                    // the error.
                    this.simplePresentationControl1.MapLayer.Map.Layout.RollbackTransaction();
                    throw;
                }

                Close();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <remarks>
        /// In diesem Fenster kann man nicht die lowValues, sondern die highValues bearbeiten.
        /// Die Range-Grenzen müssen vor dem Speichern an die Range-Grenzen des Maplayer angeglichen werden.
        /// </remarks>
        private void checkRanges(SimplePresentationDescription sd)
        {
            // In left-closed modes each high value is overwritten by the next range's low value,
            // and only the last range keeps its own high. For example, ranges 0–10 and 12–20
            // become 0–12 and 12–20. With an empty or single-element array the loop does not run.
            if (sd.RangeBoundsMode == RangeBoundsMode.Rb_LeftClosedLeftFrom || sd.RangeBoundsMode == RangeBoundsMode.Rb_LeftClosedRightFrom)
            {
                // alle highValues werden auf den lowValue des nächsten Elements gesetzt (außer dem letzten, beim letzten wird der highValue verwendet)
                for (int i = 0; i < sd.Ranges.Length - 1; i++)
                {
                    sd.Ranges[i].HighValue = sd.Ranges[i + 1].LowValue;
                }
            }
            else if (sd.RangeBoundsMode == RangeBoundsMode.Rb_RightCloseLeftFrom || sd.RangeBoundsMode == RangeBoundsMode.Rb_RightCloseRightFrom) // alle lowValues werden auf den highValue des Vorgängers gesetzt (außer dem ersten, beim ersten wird der lowValue verwendet)
            {
                // Mirror case: each low value is taken from the previous range's high, and the
                // first range keeps its own low. For example, 0–10 and 12–20 become 0–10 and
                // 10–20.
                for (int i = 1; i < sd.Ranges.Length; i++)
                {
                    sd.Ranges[i].LowValue = sd.Ranges[i - 1].HighValue;
                }
            }
        }

        /// <summary>
        /// The position argument is not used. Both views are simply rebuilt from the current
        /// description.
        /// </summary>
        private void simplePresentationControl1_SimplePresentationDescriptionChanged(int position)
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
            this.histogramControl1.MapLayer = this.simplePresentationControl1.MapLayer;
            this.histogramControl1.Ranges = this.simplePresentationControl1.SimplePresentationDescription.Ranges;
            this.histogramControl1.ColumnKey = this.simplePresentationControl1.SimplePresentationDescription.ColumnKey;
            this.histogramControl1.RangeBoundsMode = this.simplePresentationControl1.SimplePresentationDescription.RangeBoundsMode;
            this.histogramControl1.DrawLayerType = this.simplePresentationControl1.MapLayer.Layer.Type;

            // Bar heights and the value bounds are computed only while Heights is still null.
            // Later calls reuse them and only pass on new ranges, column key and bounds mode
            // before redrawing.
            if (this.histogramControl1.Heights == null)
            {
                // One bucket per histogram pixel column. CreateHistogram fills the buckets and
                // returns the minimum and maximum through the out parameters, replacing the -1
                // defaults.
                uint[] heights = new uint[this.histogramControl1.HistogramWidth];
                decimal min = -1;
                decimal max = -1;

                this.simplePresentationControl1.MapLayer.CreateHistogram(this.simplePresentationControl1.SimplePresentationDescription.ColumnKey, heights, out min, out max);

                this.histogramControl1.Heights = heights;
                this.histogramControl1.Minimum = min;
                this.histogramControl1.Maximum = max;
            }

            this.histogramControl1.RefreshHistogram();
        }

        private void initLegend()
        {
            SimplePresentationDescription sd = this.simplePresentationControl1.SimplePresentationDescription;

            bool legendVisisble = false;

            // A thematic active presentation always turns the legend checkbox on. Otherwise the
            // layer's current legend visibility is kept.
            if (this.simplePresentationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Thematic)
            {
                legendVisisble = true;
            }
            else
            {
                legendVisisble = this.simplePresentationControl1.MapLayer.IsLegendVisible;
            }

            this.legendControl1.init(sd.LegendRangeStrings, this.simplePresentationControl1.RangeStats);
            this.legendControl1.ShowLegend = legendVisisble;
            this.legendControl1.Title = sd.LegendTitle;
            this.legendControl1.TitleFont = sd.LegendTitleFont;
            this.legendControl1.SubTitle = sd.LegendSubtitle;
            this.legendControl1.SubTitleFont = sd.LegendSubtitleFont;
            this.legendControl1.CategoryFont = sd.LegendRangeStringsFont;
            this.legendControl1.UseDefaultText = sd.UseDefaultLegendText;
            this.legendControl1.ShowObjectCount = sd.ShowLegendObjectCounts;
            this.legendControl1.LegendColumnCount = sd.LegendColumns;
        }

        private void legendControl1_LegendChanged(object sender, System.EventArgs e)
        {
            try
            {
                SimplePresentationDescription sd = this.simplePresentationControl1.SimplePresentationDescription;

                // The default texts are loaded only when the legend has just been switched to
                // default text while the description still says custom. Because the flag in the
                // description is updated further down, later events take the else branch and copy
                // the user's texts instead.
                if (this.legendControl1.UseDefaultText && !sd.UseDefaultLegendText)
                {
                    // The returned description replaces sd, so the font, column and flag updates
                    // below are made on the object that holds the default texts.
                    sd = this.simplePresentationControl1.MapLayer.Presentations.Simple.GetDefaultLegendTexts(sd);
                    this.legendControl1.Title = sd.LegendTitle;
                    this.legendControl1.SubTitle = sd.LegendSubtitle;
                    this.legendControl1.SetCategoryStrings(sd.LegendRangeStrings);
                }
                else
                {
                    sd.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
                    sd.LegendTitle = this.legendControl1.Title;
                    sd.LegendSubtitle = this.legendControl1.SubTitle;
                }

                sd.LegendTitleFont = this.legendControl1.TitleFont;
                sd.LegendSubtitleFont = this.legendControl1.SubTitleFont;
                sd.LegendRangeStringsFont = this.legendControl1.CategoryFont;
                sd.LegendColumns = this.legendControl1.LegendColumnCount;

                sd.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount; // SoPraDa-659
                sd.UseDefaultLegendText = this.legendControl1.UseDefaultText; // SoPraDa-693

                // Writing the description back keeps the presentation control and the OK handler
                // working from the edited legend values.
                this.simplePresentationControl1.SimplePresentationDescription = sd;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Korrigiert die Größe der Form.
        /// Ausgangsgröße der Form ist im Designer, wird hier aber dynamisch angepasst, weil der MapLayer
        /// Einfluß nimmt. Abhängig vom Typ des Maplayers gibt es ein entsprechendes Control, auf dem sich
        /// weitere Eingabefelder befinden.
        /// </summary>
        private void frmSimplePresentation_Load(object sender, EventArgs e)
        {
            // The height is first forced down to a small value, and the final height is then
            // computed from the sizes measured afterwards.
            base.ClientSize = new Size(base.ClientSize.Width, 100); // set to small value to shrink

            // Point layers use their own content height. Every other layer type uses the
            // polygon height.
            int heightDependendFromMapLayerType = 0;

            // dependend on maplayer type we get additional height, which depends on the content of the different Controls
            if (this.simplePresentationControl1.MapLayer.Layer.Type == Api.LayerType.Point)
            {
                // Point layers use their own content height. Every other layer type uses the
                // polygon height.
                heightDependendFromMapLayerType = this.simplePresentationControl1.GetControlHeight(Api.LayerType.Point);
            }
            else
            {
                heightDependendFromMapLayerType = this.simplePresentationControl1.GetControlHeight(Api.LayerType.Polygon);
            }

            // The tab control height minus the page height gives the tab strip and border
            // overhead. The content height, the button height and a 4 pixel margin are then added
            // to it. For example, a 300 tab control with a 270 page, 200 of content and a 23
            // button gives 30 + 200 + 23 + 4 = 257.
            this.ClientSize = new Size(ClientSize.Width, ultraTabControl1.Size.Height - this.ultraTabPageControl1.Size.Height + 
                heightDependendFromMapLayerType + btnCancel.Height + 4);
        }

    }
}
