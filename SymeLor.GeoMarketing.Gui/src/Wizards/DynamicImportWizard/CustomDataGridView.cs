using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    /// <summary>
    /// The error grid of the import wizard: a DataGridView that paints double buffered, since its cells
    /// are formatted on every paint.
    /// </summary>
    internal class CustomDataGridView : DataGridView
    {
        public CustomDataGridView()
        {
            DoubleBuffered = true;
        }
    }
}
