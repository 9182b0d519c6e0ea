/*
 * Wraps a fill distribution editor that edits a list of brushes, exposes them as a color
 * combination and passes its change notifications on as BrushesChanged with null event args.
 */
using System;
using System.Drawing;

using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.ColorCombinations
{
    internal partial class AdjustIndividualColorCombinationControl : UserControl
    {
        public AdjustIndividualColorCombinationControl()
        {
            InitializeComponent();
            fillDistributionControl1.BrushesChanged += new EventHandler(handle_fillDistributionControl1_BrushesChanged);
        }

        public event EventHandler BrushesChanged;

        /// <summary>
        /// One instance for the control's lifetime; the getter returns this same object every time.
        /// </summary>
        RgColorCombination _colorCombination = new RgColorCombination();

        public void Init()
        {
            fillDistributionControl1.Init();
            // Also switches PreviewMode off, which the designer turns on.
            fillDistributionControl1.ScalePalettes(true);
            fillDistributionControl1.PreviewMode = false;
        }

        public RgColorCombination ColorCombination
        {
            get
            {
                // The brushes are copied from the editor on every read, so the returned object
                // shows the current edits.
                _colorCombination.Brushes = this.fillDistributionControl1.Brushes;
                return _colorCombination;
            }
            set
            {
                // Only the brushes of the assigned value are used; the getter still returns the
                // internal object, not the one assigned.
                fillDistributionControl1.Brushes = value.Brushes;
            }
        }

        public void RemoveBrush(int index)
        {
            fillDistributionControl1.RemoveBrush(index);
        }

        public void SetToDefault()
        {
            fillDistributionControl1.Brushes = new RgBrush[0];
        }

        private void raiseBrushesChanged()
        {
            if (BrushesChanged != null)
            {
                BrushesChanged(this, null);
            }
        }

        private void handle_fillDistributionControl1_BrushesChanged(object sender, EventArgs e)
        {
            raiseBrushesChanged();
        }
    }
}
