/*
 * Modal list dialog for choosing a map. Init fills the list with Map objects, shown by their Name,
 * and selects the first. OK stays disabled until an item is selected, and SelectedMap casts the
 * selected item back to Map.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Lets the user pick one of the maps of a layout.
    /// </summary>
    internal class frmSelectMap : DefaultModalFormBase
    {
        private Label lblInfo;
        private ListBox lbMaps;
        private Button btnOK;
        private Button btnCancel;

        public frmSelectMap()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the maps, the first one selected.
        /// </summary>
        public void Init(Map[] maps)
        {
            lbMaps.Items.Clear();
            foreach (Map map in maps)
                lbMaps.Items.Add(map);
            // With an empty array nothing is selected, OK stays disabled and SelectedMap returns
            // null.
            if (lbMaps.Items.Count > 0)
                lbMaps.SelectedIndex = 0;
        }

        public Map SelectedMap
        {
            get { return (Map)lbMaps.SelectedItem; }
        }

        /// <summary>
        /// Init's preselection also raises this event, which enables OK.
        /// </summary>
        private void Handle_lbMaps_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = lbMaps.SelectedIndex >= 0;
        }

        private void InitializeComponent()
        {
            this.lblInfo = new Label();
            this.lbMaps = new ListBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblInfo.Location = new System.Drawing.Point(12, 9);
            this.lblInfo.Size = new System.Drawing.Size(250, 18);
            this.lblInfo.Text = "Choose a map:";
            this.lbMaps.DisplayMember = "Name";
            this.lbMaps.Location = new System.Drawing.Point(12, 30);
            this.lbMaps.Size = new System.Drawing.Size(250, 130);
            this.lbMaps.Name = "lbMaps";
            this.lbMaps.SelectedIndexChanged += new EventHandler(Handle_lbMaps_SelectedIndexChanged);
            this.lbMaps.DoubleClick += delegate { if (lbMaps.SelectedIndex >= 0) DialogResult = DialogResult.OK; };
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(106, 170);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(187, 170);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(274, 205);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.lbMaps);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "frmSelectMap";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Select Map";
            this.ResumeLayout(false);
        }
    }
}
