/*
 * Wraps a Histogram2DView together with four labels that show the axis bounds around it, and keeps
 * no state of its own: every property reads or writes the inner view directly. Callers set the
 * ranges, pixel counts, styles and layer through these properties, then call RefreshHistogram,
 * which redraws the view and copies the current minimum and maximum values into the labels.
 * Setting a property alone changes neither the image nor the labels.
 */
using System;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    internal partial class Histogram2DControl : UserControl
    {
        public decimal XMaximum
        {
            get { return histogram2DView1.XMaximum; }
            set { histogram2DView1.XMaximum = value; }
        }


        public decimal YMaximum
        {
            get { return histogram2DView1.YMaximum; }
            set { histogram2DView1.YMaximum = value; }
        }
        
        public decimal XMinimum
        {
            get { return histogram2DView1.XMinimum; }
            set { histogram2DView1.XMinimum = value; }
        }

        public decimal YMinimum
        {
            get { return histogram2DView1.YMinimum; }
            set { histogram2DView1.YMinimum = value; }
        }


        public decimal[] XLowValues
        {
            get { return histogram2DView1.XLowValues; }
            set { histogram2DView1.XLowValues = value; }
        }


        public decimal[] YLowValues
        {
            get { return histogram2DView1.YLowValues; }
            set { histogram2DView1.YLowValues = value; }
        }

        public decimal[] YHighValues
        {
            get { return histogram2DView1.YHighValues; }
            set { histogram2DView1.YHighValues = value; }
        }

        public decimal[] XHighValues
        {
            get { return histogram2DView1.XHighValues; }
            set { histogram2DView1.XHighValues = value; }
        }

        public string XColumnKey
        {
            get { return histogram2DView1.XColumnKey; }
            set { histogram2DView1.XColumnKey = value; }
        }

        public string YColumnKey
        {
            get { return histogram2DView1.YColumnKey; }
            set { histogram2DView1.YColumnKey = value; }
        }

        public RangeBoundsMode XRangeBoundsMode
        {
            get { return histogram2DView1.XRangeBoundsMode; }
            set { histogram2DView1.XRangeBoundsMode = value; }
        }

        public RangeBoundsMode YRangeBoundsMode
        {
            get { return histogram2DView1.YRangeBoundsMode; }
            set { histogram2DView1.YRangeBoundsMode = value; }
        }

        public LayerType DrawLayerType
        {
            get { return histogram2DView1.DrawLayerType; }
            set { histogram2DView1.DrawLayerType = value; }
        }

        /// <summary>
        /// The first dimension of this array becomes the bitmap width and the second its height
        /// when the view refreshes. For example, a 90 by 113 array gives a 90 by 113 image, which
        /// the view stretches to its own size.
        /// </summary>
        public UInt32[,] HistogramPixels
        {
            get { return histogram2DView1.HistogramPixels; }
            set { histogram2DView1.HistogramPixels = value; }
        }

        /// <summary>
        /// The size in pixels of the area the histogram image fills.
        /// </summary>
        public System.Drawing.Size HistogramSize
        {
            // The view is anchored on all four sides, so this size follows the control as it is
            // resized and is not fixed at the designer value.
            get { return histogram2DView1.Size; }
        }

        public MapLayer MapLayer
        {
            get { return histogram2DView1.MapLayer; }
            set { histogram2DView1.MapLayer = value; }
        }

        public RgBrush[,] Brushes
        {
            get { return histogram2DView1.Brushes; }
            set { histogram2DView1.Brushes = value; }
        }

        public RgPen[,] Pens
        {
            get { return histogram2DView1.Pens; }
            set { histogram2DView1.Pens = value; }
        }
        public RgSymbol[,] Symbols
        {
            get { return histogram2DView1.Symbols; }
            set { histogram2DView1.Symbols = value; }
        }

        /// <summary>
        /// Every forwarding property uses histogram2DView1, which is created here, so none of them
        /// can be used before this call.
        /// </summary>
        public Histogram2DControl()
        {
            InitializeComponent();
        }

        public void RefreshHistogram()
        {
            // The labels are updated after the view whether or not the view actually drew
            // anything, so they show the bounds even when no layer or pixels are set; if the
            // view's refresh throws, the labels keep their old text.
            histogram2DView1.RefreshHistogram();

            // The bounds are formatted with decimal.ToString in the current culture, for example
            // 12.5 may show as "12,5".
            lblXMax.Text = histogram2DView1.XMaximum.ToString();
            lblYMax.Text = histogram2DView1.YMaximum.ToString();
            lblXMin.Text = histogram2DView1.XMinimum.ToString();
            lblYMin.Text = histogram2DView1.YMinimum.ToString();
        }

        private void Histogram2DControl_Resize(object sender, EventArgs e)
        {
        }
    }
}
