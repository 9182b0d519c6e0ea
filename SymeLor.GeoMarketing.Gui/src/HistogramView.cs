/*
 * Draws a histogram of per-bin object counts into a square bitmap and shows it as the control's
 * stretched background image. Callers supply the bin counts through HistogramPixels and the
 * drawing settings (Minimum, Maximum, Ranges, RangeBoundsMode, DrawLayerType) through their
 * properties, then call RefreshHistogram, which passes everything to HistogramRenderer. Changing
 * MapLayer or ColumnKey drops the bin counts, so new counts must be supplied before the next
 * refresh can draw anything. ObjectCount and MaxCount are computed again on every read from the
 * current bin counts.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    internal class HistogramView : UserControl
    {
        private System.ComponentModel.Container components;

        /// <summary>
        /// Bitmap currently shown as BackgroundImage, kept so RefreshHistogram can dispose it when
        /// a newer one replaces it.
        /// </summary>
        private Bitmap _Bitmap;

        private MapLayer _MapLayer = null;
        private Range[] _Ranges = null;
        private string _ColumnKey = "-2147483648";
        private RangeBoundsMode _RangeBoundsMode = RangeBoundsMode.Absolute;

        private LayerType _LayerType;

        /// <summary>
        /// Object count per histogram bin; null means no histogram is available, and the array
        /// length sets both the width and the height of the rendered bitmap.
        /// </summary>
        private uint[] _histogramPixels = null;

        private decimal _Minimum;

        public decimal Maximum
        {
            get { return _Maximum; }
            set { _Maximum = value; }
        }
        private decimal _Maximum;

        public decimal Minimum
        {
            get { return _Minimum; }
            set { _Minimum = value; }
        }


        public uint ObjectCount
        {
            get
            {
                // Sum of all bins, e.g. bins {3, 0, 5} give 8; the result is 0 when no counts are
                // set.
                uint count = 0;
                if (_histogramPixels != null)
                {
                    for (int i = 0; i < _histogramPixels.Length; i++)
                    {
                        count += _histogramPixels[i];
                    }
                }
                return count;
            }
        }

        public uint MaxCount
        {
            get
            {
                // Largest single bin, e.g. bins {3, 0, 5} give 5; the result is 0 when no counts
                // are set or every bin is empty.
                uint count = 0;
                if (_histogramPixels != null)
                {
                    for (int i = 0; i < _histogramPixels.Length; i++)
                    {
                        if (count < _histogramPixels[i]) count = _histogramPixels[i];
                    }
                }
                return count;
            }
        }

        public MapLayer MapLayer
        {
            get { return _MapLayer; }
            set 
            {
                // Only a real change clears the counts, so assigning the same layer again keeps
                // the current histogram.
                if (_MapLayer != value)
                {
                    _MapLayer = value;
                    _histogramPixels = null;
                }
            }
        }

        public Range[] Ranges
        {
            get { return _Ranges; }
            set { _Ranges = value; }
        }

        public string ColumnKey
        {
            get { return _ColumnKey; }
            set 
            {
                // As with MapLayer, a different column makes the counts stale, so they are cleared
                // and RefreshHistogram draws nothing until HistogramPixels is set again.
                if (_ColumnKey != value)
                {
                    _ColumnKey = value;
                    _histogramPixels = null;
                }
            }
        }

        public RangeBoundsMode RangeBoundsMode
        {
            get { return _RangeBoundsMode; }
            set { _RangeBoundsMode = value; }
        }

        public LayerType DrawLayerType
        {
            get { return _LayerType; }
            set { _LayerType = value; }
        }

        public uint[] HistogramPixels
        {
            get { return _histogramPixels; }
            set { _histogramPixels = value; }
        }


        public HistogramView()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // HistogramView
            // 
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.Name = "HistogramView";
            this.Size = new System.Drawing.Size(216, 200);
            this.Resize += new System.EventHandler(this.HistogramView_Resize);
            this.ResumeLayout(false);

        }
        #endregion

        private void HistogramView_Resize(object sender, System.EventArgs e)
        {
        }
            
        public void RefreshHistogram()
        {
            // Without a layer or counts the method does nothing, and the previous image stays
            // visible.
            if (_MapLayer != null && _histogramPixels != null)
            {
                int size = _histogramPixels.Length;

                // The bitmap is square with one pixel per bin on each side, e.g. 100 bins give a
                // 100 x 100 bitmap, which the Stretch background layout then scales to the
                // control's size.
                Bitmap bitmap = new Bitmap(size, size);
                using (Graphics graf = Graphics.FromImage(bitmap))
                {
                    HistogramRenderer.RenderHistogram(_histogramPixels, _Minimum, _Maximum, _Ranges, _RangeBoundsMode, graf, new Rectangle(0, 0, size, size), _LayerType);
                }

                this.BackgroundImage = bitmap;
                // The previous bitmap is disposed once it is replaced, so repeated refreshes do
                // not pile up GDI handles.
                if (_Bitmap != null)
                {
                    _Bitmap.Dispose();
                }
                _Bitmap = bitmap;
              
            }
        }
    }
}
