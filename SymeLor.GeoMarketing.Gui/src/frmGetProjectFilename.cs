/*
 * Takes a project file name, typed or picked in a save dialog. Filename is the trimmed text, and
 * OK stays disabled while it is empty. A file picked in the save dialog is written into the box,
 * whose change event then enables OK.
 */
using System;
using System.IO;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Asks for the file name of a new project, typed or chosen with a save dialog.
    /// </summary>
    internal class frmGetProjectFilename : DefaultModalFormBase
    {
        private RegioApplication _Application;
        private Label lblFilename;
        private TextBox txtFilename;
        private Button btnBrowse;
        private Button btnOK;
        private Button btnCancel;

        public frmGetProjectFilename(RegioApplication app)
        {
            _Application = app;
            InitializeComponent();
        }

        public string Filename
        {
            get { return txtFilename.Text.Trim(); }
            set { txtFilename.Text = value; }
        }

        private void Handle_txtFilename_TextChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = Filename.Length > 0;
        }

        private void Handle_btnBrowse_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = GuiManager.StringTable.Get("DlgFilter_NewRegioProjects", RegioApplication.Name);
                // A typed path preselects the dialog: C:\Projects\north gives the file name north
                // and the start folder C:\Projects. A bare name has an empty folder part, so the
                // dialog keeps its default folder.
                if (Filename.Length > 0)
                {
                    dlg.FileName = Path.GetFileName(Filename);
                    string dir = Path.GetDirectoryName(Filename);
                    if (!string.IsNullOrEmpty(dir))
                        dlg.InitialDirectory = dir;
                }
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    Filename = dlg.FileName;
            }
        }

        private void InitializeComponent()
        {
            this.lblFilename = new Label();
            this.txtFilename = new TextBox();
            this.btnBrowse = new Button();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblFilename.Location = new System.Drawing.Point(12, 9);
            this.lblFilename.Size = new System.Drawing.Size(360, 18);
            this.lblFilename.Text = "Project file name:";
            this.txtFilename.Location = new System.Drawing.Point(12, 30);
            this.txtFilename.Size = new System.Drawing.Size(330, 20);
            this.txtFilename.Name = "txtFilename";
            this.txtFilename.TextChanged += new EventHandler(Handle_txtFilename_TextChanged);
            this.btnBrowse.Location = new System.Drawing.Point(348, 28);
            this.btnBrowse.Size = new System.Drawing.Size(26, 23);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Text = "...";
            this.btnBrowse.Click += new EventHandler(Handle_btnBrowse_Click);
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(218, 64);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(299, 64);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(386, 99);
            this.Controls.Add(this.lblFilename);
            this.Controls.Add(this.txtFilename);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "frmGetProjectFilename";
            this.Text = "New Project";
            this.ResumeLayout(false);
        }
    }
}
