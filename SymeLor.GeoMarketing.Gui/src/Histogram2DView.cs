/*
 * Stores the settings of a two-dimensional histogram in fields and draws them only on request. The
 * setters just store values. RefreshHistogram turns the stored low and high arrays into ranges,
 * lets Histogram2DRenderer.RenderHistogram paint the pixel counts into a new bitmap, and shows
 * that bitmap as the stretched background image. The view owns the bitmap it shows and disposes
 * the previous one on each refresh, so callers must call RefreshHistogram after changing any
 * setting.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    internal partial class Histogram2DView : UserControl
    {
        /// <summary>
        /// The bitmap currently set as BackgroundImage, kept only so that it can be disposed when
        /// the next refresh replaces it.
        /// </summary>
        private Bitmap _Bitmap = null;
        private RangeBoundsMode _XRangeBoundsMode = RangeBoundsMode.NextLessThan;
        private RangeBoundsMode _YRangeBoundsMode = RangeBoundsMode.NextLessThan;
        private MapLayer _MapLayer = null;
        private RgBrush[,] _Brushes = null;
        private RgPen[,] _Pens = null;
        private RgSymbol[,] _Symbols = null;
        private decimal _XMinimum;
        private decimal _XMaximum;
        private decimal _YMinimum;
        private decimal _YMaximum;

        /// <summary>
        /// Low and high arrays are read in parallel: index i of a low array and index i of the
        /// matching high array form range i. Each high array must be at least as long as its low
        /// array.
        /// </summary>
        private decimal[] _XLowValues;
        private decimal[] _XHighValues;
        private decimal[] _YLowValues;
        private decimal[] _YHighValues;

        private string _XColumnKey = "-2147483648";
        private string _YColumnKey = "-2147483648";
        private LayerType _LayerType = LayerType.Other;

        /// <summary>
        /// Counts per cell, indexed as [x, y]; its dimensions set the size of the rendered bitmap.
        /// </summary>
        private UInt32[,] _histogramPixels = null;

        public RgBrush[,] Brushes { get { return _Brushes; } set { _Brushes = value; } }
        public RgPen[,] Pens { get { return _Pens; } set { _Pens = value; } }
        public RgSymbol[,] Symbols { get { return _Symbols; } set { _Symbols = value; } }

        public decimal XMaximum
        {
            get { return this._XMaximum; }
            set { this._XMaximum = value; }
        }

        public decimal YMaximum
        {
            get { return this._YMaximum; }
            set { this._YMaximum = value; }
        }

        public decimal XMinimum
        {
            get { return this._XMinimum; }
            set { this._XMinimum = value; }
        }

        public decimal YMinimum
        {
            get { return this._YMinimum; }
            set { this._YMinimum = value; }
        }

        /// <summary>
        /// Changing the layer does not redraw; a null layer makes RefreshHistogram draw nothing.
        /// </summary>
        public MapLayer MapLayer
        {
            get { return this._MapLayer; }
            set
            {
                if (this._MapLayer != value)
                {
                    _MapLayer = value;
                }
            }
        }

        public decimal[] XLowValues
        {
            get { return _XLowValues; }
            set { _XLowValues = value; }
        }
        public decimal[] YLowValues
        {
            get { return _YLowValues; }
            set { _YLowValues = value; }
        }

        public decimal[] YHighValues
        {
            get { return _YHighValues; }
            set { _YHighValues = value; }
        }

        public decimal[] XHighValues
        {
            get { return _XHighValues; }
            set { _XHighValues = value; }
        }

        public string XColumnKey
        {
            get { return _XColumnKey; }
            set
            {
                if (_XColumnKey != value)
                {
                    _XColumnKey = value;
                }
            }
        }

        public string YColumnKey
        {
            get { return _YColumnKey; }
            set
            {
                if (_YColumnKey != value)
                {
                    _YColumnKey = value;
                }
            }
        }

        public RangeBoundsMode XRangeBoundsMode
        {
            get { return _XRangeBoundsMode; }
            set { _XRangeBoundsMode = value; }
        }

        public RangeBoundsMode YRangeBoundsMode
        {
            get { return _YRangeBoundsMode; }
            set { _YRangeBoundsMode = value; }
        }

        public LayerType DrawLayerType
        {
            get { return _LayerType; }
            set { _LayerType = value; }
        }

        public UInt32[,] HistogramPixels
        {
            get { return _histogramPixels; }
            set { _histogramPixels = value; }
        }

        public Histogram2DView()
        {
            InitializeComponent();
        }

        private void Histogram2DView_Resize(object sender, EventArgs e)
        {
        }

        public void RefreshHistogram()
        {
            // If either the layer or the pixels are null, the method returns without touching the
            // image, so the last drawn histogram stays visible. The range arrays are not checked
            // and must be set whenever both of these are set.
            if (this._MapLayer != null && _histogramPixels != null)
            {
                int xSize = _histogramPixels.GetLength(0);
                int ySize = _histogramPixels.GetLength(1);

                // Each refresh allocates a new bitmap, and the previous one is disposed once the
                // new one is shown so only one is held.
                Bitmap bitmap = new Bitmap(xSize, ySize);
                // On any failure while drawing, the new bitmap is disposed and the exception is
                // rethrown before BackgroundImage changes, so the old image stays shown and still
                // owned.
                try
                {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {

                // Example: XLowValues {0, 10} and XHighValues {10, 20} give two ranges, 0 to 10
                // and 10 to 20. The count of ranges comes from the low array only.
                Range[] xRanges = new Range[_XLowValues.Length];
                for (int i = 0; i < xRanges.Length; i++)
                {
                    xRanges[i] = new Range(_XLowValues[i], XHighValues[i]);
                }

                Range[] yRanges = new Range[_YLowValues.Length];
                for (int i = 0; i < yRanges.Length; i++)
                {
                    yRanges[i] = new Range(_YLowValues[i], _YHighValues[i]);
                }

                // The target rectangle has exactly the bitmap's size, so the renderer fills the
                // whole bitmap; scaling to the control happens through the stretched background
                // layout.
                Histogram2DRenderer.RenderHistogram(_histogramPixels, _XMinimum, _XMaximum, _YMinimum, _YMaximum,
                    xRanges, yRanges,
                    _Brushes, _Pens, _Symbols,
                    _XRangeBoundsMode, _YRangeBoundsMode,
                    graphics, new System.Drawing.Rectangle(0, 0, xSize, ySize), _LayerType);


                }
                }
                catch
                {
                    bitmap.Dispose();
                    throw;
                }

                // The new image is assigned before the old one is disposed, so the control never
                // holds a disposed bitmap as its background, even for a moment.
                this.BackgroundImage = bitmap;
                if (_Bitmap != null)
                    _Bitmap.Dispose();
                _Bitmap = bitmap;
            }
        }
    }
}
