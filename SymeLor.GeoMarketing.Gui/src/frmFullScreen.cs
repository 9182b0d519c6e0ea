using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    internal partial class frmFullScreen : Form
    {
        /// <summary>
        /// if a empty maximized window gets closed, Windows sends a SW_SHOWNORMAL-Message.
        /// This would make the GeoMarketing Application (not this window) show restored, not maximized.
        /// To avoid this the Message gets catched and ignored.
        /// </summary>
        private bool _ignoreShowWindowMessage;


        public frmFullScreen()
        {
            InitializeComponent();
        }

        public void BeforeActivateApplication()
        {
            Visible = false;
            _ignoreShowWindowMessage = true;
        }

        public void AfterActivateApplication()
        {
            // Cleared before Visible = true, so the show message that follows reaches the default
            // handling instead of being swallowed.
            _ignoreShowWindowMessage = false;
            WindowState = FormWindowState.Maximized;
            Visible = true;
            Activate();
            FullScreenManager.ArrangeControls();
        }



        protected override void WndProc(ref Message m)
        {
            if (m.Msg == Win32.Constants.WM_SHOWWINDOW)
            {
                //empty window gets closed -> sends Window_SHOW message to GeoMarketingApp
                if (_ignoreShowWindowMessage)
                    return;
                //else invoked by GeoMarketingApp
                if (m.WParam.ToInt32() == 1)
                {
                    // A wParam of 1 means the window is being shown, so it is maximized again.
                    WindowState = FormWindowState.Maximized;
                    FullScreenManager.ArrangeControls();
                }
            }
            // Only the ignored show message returns early and skips default handling; everything
            // else must still reach it.
            base.WndProc(ref m);
        }
    }
}
