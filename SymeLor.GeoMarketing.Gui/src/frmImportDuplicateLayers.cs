/*
 * Fills a checked list from the duplicate names and, after the dialog, reports the names the user
 * left unchecked. CheckOnClick is set, so a single click toggles an item. The caller sets
 * DuplicateLayerNames before showing the dialog and reads UnSelectedDuplicateLayerNames
 * afterwards.
 */
using System.Collections.ObjectModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Lists the layers of an import whose names the project already holds. Checked layers are
    /// imported; the unchecked ones are left out and the project keeps its own layer.
    /// </summary>
    internal class frmImportDuplicateLayers : DefaultModalFormBase
    {
        private CheckedListBox lbLayers;
        private Label lblInfo;
        private Button btnOK;
        private Button btnCancel;

        public frmImportDuplicateLayers()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The duplicate layer names; each is listed checked.
        /// </summary>
        public Collection<string> DuplicateLayerNames
        {
            set
            {
                // Clears first, so setting the names again replaces the earlier list and any
                // checks the user had changed.
                lbLayers.Items.Clear();
                foreach (string name in value)
                    lbLayers.Items.Add(name, true);
            }
        }

        /// <summary>
        /// The names the user did not check, in list order.
        /// </summary>
        public Collection<string> UnSelectedDuplicateLayerNames
        {
            get
            {
                // Builds a new collection on each read. It is empty when every item stays checked.
                Collection<string> names = new Collection<string>();
                for (int i = 0; i < lbLayers.Items.Count; i++)
                {
                    // Checks each item by its index, so a name that appears twice is reported once
                    // for each unchecked entry.
                    if (!lbLayers.GetItemChecked(i))
                        names.Add((string)lbLayers.Items[i]);
                }
                return names;
            }
        }

        private void InitializeComponent()
        {
            this.lblInfo = new Label();
            this.lbLayers = new CheckedListBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblInfo.Location = new System.Drawing.Point(12, 9);
            this.lblInfo.Size = new System.Drawing.Size(300, 30);
            this.lblInfo.Text = "The project already contains layers of these names. Import the checked layers:";
            this.lbLayers.CheckOnClick = true;
            this.lbLayers.Location = new System.Drawing.Point(12, 42);
            this.lbLayers.Size = new System.Drawing.Size(300, 150);
            this.lbLayers.Name = "lbLayers";
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(156, 202);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(237, 202);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(324, 237);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.lbLayers);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "frmImportDuplicateLayers";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Duplicate Layers";
            this.ResumeLayout(false);
        }
    }
}
