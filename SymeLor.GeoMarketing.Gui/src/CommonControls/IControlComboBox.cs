/*
 * Lets a buddy control set the shown text and close the popup.
 */
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.CommonControls
{
    interface IControlComboBox
    {
        void SetText(string text);
        void HideControl();
    }
}
