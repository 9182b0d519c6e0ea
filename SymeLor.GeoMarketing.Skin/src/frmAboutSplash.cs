/*
 * Builds the about dialog in code. The title comes from AppConfig, and the about text and button
 * caption come from SkinStrings. A bold, centred strip at the top shows the long application name,
 * the about text fills the middle, and a close button sits at the bottom of a fixed-size window.
 */
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Skin
{
    /// <summary>
    /// About dialog of the district skin: application name and version, the about text and a close
    /// button.
    /// </summary>
    internal class frmAboutSplash : Form
    {
        private Label lblApplication;
        private Label lblAbout;
        private Button btnClose;

        public frmAboutSplash()
        {
            lblApplication = new Label();
            lblApplication.Dock = DockStyle.Top;
            lblApplication.Height = 40;
            lblApplication.TextAlign = ContentAlignment.MiddleCenter;
            lblApplication.Font = new Font(FontFamily.GenericSansSerif, 12f, FontStyle.Bold);
            lblApplication.Text = AppConfig.LongApplicationName;

            lblAbout = new Label();
            lblAbout.Dock = DockStyle.Fill;
            lblAbout.Padding = new Padding(8);
            lblAbout.Text = SkinStrings.AboutText;

            btnClose = new Button();
            btnClose.Dock = DockStyle.Bottom;
            btnClose.Text = SkinStrings.ButtonText_Close;
            btnClose.DialogResult = DialogResult.OK;

            Text = AppConfig.ApplicationName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 240);
            // Since btnClose is both the accept and the cancel button and carries DialogResult.OK,
            // Enter, Escape and a click all end a modal ShowDialog with OK.
            AcceptButton = btnClose;
            CancelButton = btnClose;
            // Docking lays out the last-added control first, so btnClose and lblApplication take
            // their edges and lblAbout fills what is left.
            Controls.Add(lblAbout);
            Controls.Add(lblApplication);
            Controls.Add(btnClose);
        }
    }
}
