/*
 * Modal dialog that asks for an ODBC user name and password, filled in with the values passed to
 * the constructor. The caller shows the dialog and, if it closed with OK, reads User and Password,
 * which return the current contents of the two text boxes.
 */
using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    /// <summary>
    /// Asks for the user name and password of an ODBC data source; starts with the given values.
    /// </summary>
    internal class frmOdbcPassword : Form
    {
        private TextBox tbUser;
        private TextBox tbPassword;

        public frmOdbcPassword(string username, string password)
        {
            Label lbUser = new Label();
            lbUser.Text = GuiManager.StringTable.Get("OdbcPassword_User");
            lbUser.SetBounds(12, 15, 100, 20);
            tbUser = new TextBox();
            tbUser.SetBounds(120, 12, 200, 20);
            tbUser.Text = username;
            Label lbPassword = new Label();
            lbPassword.Text = GuiManager.StringTable.Get("OdbcPassword_Password");
            lbPassword.SetBounds(12, 43, 100, 20);
            tbPassword = new TextBox();
            tbPassword.SetBounds(120, 40, 200, 20);
            // The input is masked on screen, but Password still returns the plain text.
            tbPassword.UseSystemPasswordChar = true;
            tbPassword.Text = password;
            Button btnOk = new Button();
            btnOk.Text = GuiManager.StringTable.Get("OK");
            btnOk.DialogResult = DialogResult.OK;
            btnOk.SetBounds(164, 75, 75, 23);
            Button btnCancel = new Button();
            btnCancel.Text = GuiManager.StringTable.Get("Cancel");
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.SetBounds(245, 75, 75, 23);

            this.Text = GuiManager.StringTable.Get("OdbcPassword_Title");
            // A fixed dialog border with no minimise or maximise button keeps this small dialog,
            // built from fixed control bounds, at its set size.
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new System.Drawing.Size(332, 110);
            // Enter confirms and Esc cancels through these two buttons, and their DialogResult
            // values close the modal dialog.
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
            this.Controls.AddRange(new Control[] { lbUser, tbUser, lbPassword, tbPassword, btnOk, btnCancel });
        }

        public string User
        {
            get { return tbUser.Text; }
        }

        public string Password
        {
            get { return tbPassword.Text; }
        }
    }
}
