/*
 * A container with no logic of its own that exposes its free-text box and its font drop-down, so
 * callers fill and read them directly.
 */
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    internal partial class LayoutLegendContentIndividualHeaderControl : UserControl
    {
        public LayoutLegendContentIndividualHeaderControl()
        {
            InitializeComponent();
        }


        public TextBox FreeTextBox
        {
            get { return tbFreeText; }
        }


        public ComboBox FontComboBox
        {
            get { return cbFont; }
        }
    }
}
