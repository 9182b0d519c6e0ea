/*
 * Exposes the protected RefreshItems so other classes can refresh all items.
 */
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.RegioControls
{
      class LayerColumnsComboBox : ComboBox
      {
            public void DoItemRefresh()
            {
                  RefreshItems();
            }
      }
}
