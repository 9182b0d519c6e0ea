using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// The control a team plug-in places beside the recent files of the application menu
    /// (RecentsControl adds it to its layout, so it is a control); it raises FileSelected when
    /// the user opens a file through it.
    /// </summary>
    public abstract class ITeamConnectControl : UserControl
    {
        public event EventHandler FileSelected;

        protected void OnFileSelected()
        {
            if (FileSelected != null)
                FileSelected(this, EventArgs.Empty);
        }
    }
}
