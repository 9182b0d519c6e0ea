/*
 * Wraps a histogram view with labels for the object count, the highest count and the value range.
 * All the data properties pass straight through to the inner view, so the control stores nothing
 * itself except the decimal places. Callers set layer, column, ranges and bounds first, then call
 * RefreshHistogram, which redraws the view and then fills the labels from it.
 */
using System.Windows.Forms;
using GfkgeoApi = SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Control showing a histogram of column values.
    /// </summary>
    internal partial class HistogramControl : UserControl
    {
        /// <summary>
        /// Used only to format the minimum and maximum labels; the inner view never sees it.
        /// </summary>
        private int _decimalPlaces;

        /// <summary>
        /// Initializes a new instance of the <see cref="SymeLor.GeoMarketing.Gui.HistogramControl"/> class.
        /// </summary>
        public HistogramControl()
        {
            InitializeComponent();
        }

        public SymeLor.GeoMarketing.Api.MapLayer MapLayer
        {
            get { return histogramView1.MapLayer; }
            set { histogramView1.MapLayer = value; }
        }

        public SymeLor.GeoMarketing.Api.Range[] Ranges
        {
            get { return histogramView1.Ranges; }
            set { histogramView1.Ranges = value; }
        }

        public string ColumnKey
        {
            get { return histogramView1.ColumnKey; }
            set { histogramView1.ColumnKey = value; }
        }

        public GfkgeoApi.RangeBoundsMode RangeBoundsMode
        {
            get { return histogramView1.RangeBoundsMode; }
            set { histogramView1.RangeBoundsMode = value; }
        }

        public GfkgeoApi.LayerType DrawLayerType
        {
            get { return histogramView1.DrawLayerType; }
            set { histogramView1.DrawLayerType = value; }
        }

        public uint[] Heights
        {
            get { return histogramView1.HistogramPixels; }
            set { histogramView1.HistogramPixels = value; }
        }

        /// <summary>
        /// Read-only; the view is anchored on all sides, so this width follows the control's size.
        /// </summary>
        public int HistogramWidth
        {
            get { return histogramView1.Width; }
        }

        public decimal Minimum
        {
            get { return histogramView1.Minimum; }
            set { histogramView1.Minimum = value; }
        }

        public decimal Maximum
        {
            get { return histogramView1.Maximum; }
            set { histogramView1.Maximum = value; }
        }

        public int DecimalPlaces
        {
            get { return _decimalPlaces; }
            set { _decimalPlaces = value; }
        }

        public void RefreshHistogram()
        {
            // The view is refreshed first so that MaxCount and ObjectCount read below reflect the
            // current data.
            histogramView1.RefreshHistogram();
            lblMaxCount.Text = histogramView1.MaxCount.ToString();
            // The range labels are blanked unless Minimum is strictly below Maximum; both are 0 by
            // default.
            if (histogramView1.Minimum < histogramView1.Maximum)
            {
                // With DecimalPlaces 2 and Minimum 3.5 the format is "F2", giving "3.50" in the
                // current culture.
                lblMin.Text = histogramView1.Minimum.ToString("F" + _decimalPlaces.ToString());
                lblMax.Text = histogramView1.Maximum.ToString("F" + _decimalPlaces.ToString());
            }
            else
            {
                lblMin.Text = "";
                lblMax.Text = "";
            }

            // The count is appended directly to the localized text, with no separator added here.
            lblObjectCount.Text = GuiManager.StringTable.Get("HistogramObjectCount") + histogramView1.ObjectCount.ToString();
        }

    }
}
