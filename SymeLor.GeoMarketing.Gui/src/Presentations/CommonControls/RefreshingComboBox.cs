using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    /// <summary>
    /// A combo box whose owner can have one item's text read again, e.g. after the layer the item
    /// stands for was renamed, without rebuilding the list.
    /// </summary>
    public class RefreshingComboBox : ComboBox
    {
        public new void RefreshItem(int index)
        {
            base.RefreshItem(index);
        }
    }
}
