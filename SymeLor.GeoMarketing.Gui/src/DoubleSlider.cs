/*
 * Sets up the slider: creates the designer parts, loads both thumb images from the shared
 * resources and enables double buffering against repaint flicker.
 */
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.Controls;

namespace SymeLor.GeoMarketing.Gui
{
    public partial class DoubleSlider : UserControl
    {
        public delegate string GetToolTipDelegate(double value);

        public DoubleSlider()
        {
            InitializeComponent();
            _SliderLeft = SliderResources.SlideLeft;
            _SliderRight = SliderResources.SlideRight;
            this.DoubleBuffered = true;
        }
    }
}
