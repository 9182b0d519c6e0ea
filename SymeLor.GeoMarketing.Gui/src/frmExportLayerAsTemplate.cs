/*
 * Collects a layer name, an export format and a target file path for exporting a layer as a
 * template. Init fills the formats, preselects one and proposes the folder joined with the layer
 * name plus that format's extension. Changing the format swaps the file name's extension. Every
 * change to the format or to either text box runs UpdateOK, which enables OK only when a format is
 * chosen and both trimmed names are non-empty. The browse button opens a save dialog seeded from
 * the current path.
 */
using System;
using System.IO;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Asks for the export format, the layer name written to the file and the file name when a
    /// map layer is exported as a template.
    /// </summary>
    internal class frmExportLayerAsTemplate : DefaultModalFormBase
    {
        private string _Folder = "";
        private Label lblLayername;
        private TextBox txtLayername;
        private Label lblFormat;
        private ComboBox cmbFormat;
        private Label lblFilename;
        private TextBox txtFilename;
        private Button btnBrowse;
        private Button btnOK;
        private Button btnCancel;

        public frmExportLayerAsTemplate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Offers the formats (the default one preselected) and proposes a file named after the
        /// layer in the given folder.
        /// </summary>
        public void Init(string layerName, LayerExportFormat[] formats, string folder)
        {
            _Folder = folder ?? "";
            txtLayername.Text = layerName;
            cmbFormat.Items.Clear();
            // If several formats are marked as default, the last of them is selected; if none is,
            // the first format is.
            int selected = 0;
            for (int i = 0; i < formats.Length; i++)
            {
                cmbFormat.Items.Add(formats[i]);
                if (formats[i].IsDefault)
                    selected = i;
            }
            // The format is selected before the file name is proposed, so the proposed name gets
            // that format's extension. With no formats, LayerExportFormat is null and the proposed
            // name has no extension.
            if (cmbFormat.Items.Count > 0)
                cmbFormat.SelectedIndex = selected;
            txtFilename.Text = Path.Combine(_Folder, layerName + GetExtension(LayerExportFormat));
        }

        public string Filename
        {
            get { return txtFilename.Text.Trim(); }
        }

        public LayerExportFormat LayerExportFormat
        {
            get { return (LayerExportFormat)cmbFormat.SelectedItem; }
        }

        public string Layername
        {
            get { return txtLayername.Text.Trim(); }
        }

        /// <summary>
        /// The extension of the first pattern of the format's filter, e.g. ".shp" for
        /// "Shape|*.shp"; empty when there is none.
        /// </summary>
        private static string GetExtension(LayerExportFormat format)
        {
            // A filter "Images|*.png;*.jpg" gives ".png". A filter "All files|*.*" gives ".*",
            // which contains a star and so yields an empty string.
            if (format == null || string.IsNullOrEmpty(format.FileFilter))
                return "";
            string[] parts = format.FileFilter.Split('|');
            if (parts.Length < 2)
                return "";
            string pattern = parts[1].Split(';')[0].Trim();
            string ext = Path.GetExtension(pattern);
            return ext.Contains("*") ? "" : ext;
        }

        private void Handle_cmbFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Filename.Length > 0)
                txtFilename.Text = Path.ChangeExtension(Filename, GetExtension(LayerExportFormat));
            UpdateOK();
        }

        private void Handle_TextChanged(object sender, EventArgs e)
        {
            UpdateOK();
        }

        private void UpdateOK()
        {
            btnOK.Enabled = LayerExportFormat != null && Filename.Length > 0 && Layername.Length > 0;
        }

        private void Handle_btnBrowse_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                if (LayerExportFormat != null)
                    dlg.Filter = LayerExportFormat.FileFilter;
                // A bare file name with no folder gives an empty directory, so InitialDirectory is
                // then left unset rather than taken from _Folder.
                string dir = Filename.Length > 0 ? Path.GetDirectoryName(Filename) : _Folder;
                if (!string.IsNullOrEmpty(dir))
                    dlg.InitialDirectory = dir;
                if (Filename.Length > 0)
                    dlg.FileName = Path.GetFileName(Filename);
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    txtFilename.Text = dlg.FileName;
            }
        }

        private void InitializeComponent()
        {
            this.lblLayername = new Label();
            this.txtLayername = new TextBox();
            this.lblFormat = new Label();
            this.cmbFormat = new ComboBox();
            this.lblFilename = new Label();
            this.txtFilename = new TextBox();
            this.btnBrowse = new Button();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblLayername.Location = new System.Drawing.Point(12, 15);
            this.lblLayername.Size = new System.Drawing.Size(90, 18);
            this.lblLayername.Text = "Layer name:";
            this.txtLayername.Location = new System.Drawing.Point(108, 12);
            this.txtLayername.Size = new System.Drawing.Size(266, 20);
            this.txtLayername.Name = "txtLayername";
            this.txtLayername.TextChanged += new EventHandler(Handle_TextChanged);
            this.lblFormat.Location = new System.Drawing.Point(12, 43);
            this.lblFormat.Size = new System.Drawing.Size(90, 18);
            this.lblFormat.Text = "Format:";
            this.cmbFormat.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbFormat.DisplayMember = "Name";
            this.cmbFormat.Location = new System.Drawing.Point(108, 40);
            this.cmbFormat.Size = new System.Drawing.Size(266, 21);
            this.cmbFormat.Name = "cmbFormat";
            this.cmbFormat.SelectedIndexChanged += new EventHandler(Handle_cmbFormat_SelectedIndexChanged);
            this.lblFilename.Location = new System.Drawing.Point(12, 72);
            this.lblFilename.Size = new System.Drawing.Size(90, 18);
            this.lblFilename.Text = "File name:";
            this.txtFilename.Location = new System.Drawing.Point(108, 69);
            this.txtFilename.Size = new System.Drawing.Size(234, 20);
            this.txtFilename.Name = "txtFilename";
            this.txtFilename.TextChanged += new EventHandler(Handle_TextChanged);
            this.btnBrowse.Location = new System.Drawing.Point(348, 67);
            this.btnBrowse.Size = new System.Drawing.Size(26, 23);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Text = "...";
            this.btnBrowse.Click += new EventHandler(Handle_btnBrowse_Click);
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(218, 104);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(299, 104);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(386, 139);
            this.Controls.Add(this.lblLayername);
            this.Controls.Add(this.txtLayername);
            this.Controls.Add(this.lblFormat);
            this.Controls.Add(this.cmbFormat);
            this.Controls.Add(this.lblFilename);
            this.Controls.Add(this.txtFilename);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "frmExportLayerAsTemplate";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Export Layer";
            this.ResumeLayout(false);
        }
    }
}
