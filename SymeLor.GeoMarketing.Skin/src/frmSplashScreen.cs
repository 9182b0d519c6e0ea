using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Skin
{
    /// <summary>
    /// Splash screen shown by the skins while the application starts: a plain borderless window
    /// with the application name and version.
    /// </summary>
    internal class frmSplashScreen : Form
    {
        private Label lblApplication;

        public frmSplashScreen()
        {
            lblApplication = new Label();
            lblApplication.Dock = DockStyle.Fill;
            lblApplication.TextAlign = ContentAlignment.MiddleCenter;
            lblApplication.Font = new Font(FontFamily.GenericSansSerif, 14f, FontStyle.Bold);
            lblApplication.Text = AppConfig.ApplicationAndVersionName;

            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            BackColor = Color.White;
            ClientSize = new Size(400, 240);
            Controls.Add(lblApplication);
        }
    }
}
