/*
 * Asks for a bookmark name, prefilled with a suggestion passed in by the caller.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Asks for the name of a map bookmark; OK needs a name that is not blank.
    /// </summary>
    internal class frmGetBookmarkName : DefaultModalFormBase
    {
        private Label lblName;
        private TextBox txtName;
        private Button btnOK;
        private Button btnCancel;

        /// <summary>
        /// OK starts disabled. Assigning a non-empty name raises TextChanged, which enables OK, and
        /// SelectAll lets the first keystroke replace the suggestion.
        /// </summary>
        public frmGetBookmarkName(string name)
        {
            InitializeComponent();
            txtName.Text = name;
            txtName.SelectAll();
        }

        public string BookmarkName
        {
            get { return txtName.Text.Trim(); }
        }

        private void Handle_txtName_TextChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = BookmarkName.Length > 0;
        }

        private void InitializeComponent()
        {
            this.lblName = new Label();
            this.txtName = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblName.Location = new System.Drawing.Point(12, 9);
            this.lblName.Size = new System.Drawing.Size(250, 18);
            this.lblName.Text = "Bookmark name:";
            this.txtName.Location = new System.Drawing.Point(12, 30);
            this.txtName.Size = new System.Drawing.Size(250, 20);
            this.txtName.Name = "txtName";
            this.txtName.TextChanged += new EventHandler(Handle_txtName_TextChanged);
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(106, 64);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(187, 64);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(274, 99);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "frmGetBookmarkName";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Map Bookmark";
            this.ResumeLayout(false);
        }
    }
}
