/*
 * Declares an interface that exposes a WinForms UserControl and raises ItemSelected with a chosen
 * item's text, using the delegate declared below.
 */
using SymeLor.GeoMarketing;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinDock;

namespace SymeLor.GeoMarketing.Gui
{
    public interface IControlComboBoxBuddy
    {
        #region events

        event ItemSelectedHandler ItemSelected;

        #endregion

        #region properties

        UserControl UserControl { get; }

        #endregion

    }

    /// <summary>
    /// Handlers receive only the text, with no index or item object.
    /// </summary>
    public delegate void ItemSelectedHandler(string text);
}
