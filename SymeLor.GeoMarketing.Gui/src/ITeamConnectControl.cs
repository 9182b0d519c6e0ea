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

        /// <summary>Whether the user is logged in to the team server.</summary>
        public abstract bool IsLoggedIn { get; }

        /// <summary>Asks the user to log in; false when the login failed or was cancelled.</summary>
        public abstract bool Login();

        /// <summary>Fills the control with the user's files; false when that failed.</summary>
        public abstract bool Initialize();

        protected void OnFileSelected()
        {
            if (FileSelected != null)
                FileSelected(this, EventArgs.Empty);
        }
    }
}
