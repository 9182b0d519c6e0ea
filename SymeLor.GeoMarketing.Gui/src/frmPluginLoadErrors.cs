/*
 * Shows one list row for each plug-in call error, with columns for plug-in, method and
 * description. The intro text and the column headers come from the GUI string resources. The form
 * derives from Form directly and offers only an OK button.
 */
using System.Collections.ObjectModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Lists the errors of plug-in calls made while the application started: the plug-in, the
    /// method called and what went wrong (GuiManager.ShowPluginLoadingErrors).
    /// </summary>
    internal class frmPluginLoadErrors : Form
    {
        private Label lblErrorText;
        private ListView lvErrors;
        private ColumnHeader chPlugin;
        private ColumnHeader chMethod;
        private ColumnHeader chDescription;
        private Button btnOk;

        public frmPluginLoadErrors(Collection<PluginCallError> errors)
        {
            InitializeComponent();
            this.Text = RegioApplication.Name;
            this.lblErrorText.Text = GuiStrings.frmPluginLoadErrors_ErrorText;
            // Read through ResourceManager.GetString with the resource culture, which returns null
            // when the key is missing.
            this.chPlugin.Text = GuiStrings.ResourceManager.GetString("frmPluginLoadErrors_PluginName", GuiStrings.Culture);
            this.chMethod.Text = GuiStrings.frmPluginLoadErrors_MethodName;
            this.chDescription.Text = GuiStrings.frmPluginLoadErrors_Description;
            // errors must not be null. An empty collection leaves the list empty.
            foreach (PluginCallError error in errors)
            {
                // Sub-items follow the order in which the columns are added in
                // InitializeComponent, so both must change together.
                ListViewItem item = new ListViewItem(error.PluginName);
                item.SubItems.Add(error.MethodName);
                item.SubItems.Add(error.Description);
                this.lvErrors.Items.Add(item);
            }
        }

        private void InitializeComponent()
        {
            this.lblErrorText = new Label();
            this.lvErrors = new ListView();
            this.chPlugin = new ColumnHeader();
            this.chMethod = new ColumnHeader();
            this.chDescription = new ColumnHeader();
            this.btnOk = new Button();
            this.SuspendLayout();
            // 
            // lblErrorText
            // 
            this.lblErrorText.Location = new System.Drawing.Point(12, 9);
            this.lblErrorText.Name = "lblErrorText";
            this.lblErrorText.Size = new System.Drawing.Size(560, 32);
            // 
            // lvErrors
            // 
            this.lvErrors.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lvErrors.Columns.AddRange(new ColumnHeader[] { this.chPlugin, this.chMethod, this.chDescription });
            this.lvErrors.FullRowSelect = true;
            this.lvErrors.Location = new System.Drawing.Point(12, 44);
            this.lvErrors.Name = "lvErrors";
            this.lvErrors.Size = new System.Drawing.Size(560, 200);
            this.lvErrors.View = View.Details;
            this.chPlugin.Width = 140;
            this.chMethod.Width = 140;
            this.chDescription.Width = 270;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(497, 254);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.Text = "OK";
            // 
            // frmPluginLoadErrors
            // 
            this.AcceptButton = this.btnOk;
            this.ClientSize = new System.Drawing.Size(584, 289);
            this.Controls.Add(this.lblErrorText);
            this.Controls.Add(this.lvErrors);
            this.Controls.Add(this.btnOk);
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.Name = "frmPluginLoadErrors";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }
    }
}
