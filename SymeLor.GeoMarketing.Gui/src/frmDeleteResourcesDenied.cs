/*
 * Shows one row per resource whose deletion was refused, with the resource name and a reason text.
 * Init rebuilds the list on each call, and GetReason turns each descriptor's flags into a single
 * reason.
 */
using System.Collections;
using System.Text;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Lists the resources that could not be deleted, each with the reason.
    /// </summary>
    internal class frmDeleteResourcesDenied : DefaultModalFormBase
    {
        private Label lblInfo;
        private ListView lvResources;
        private Button btnOK;

        public frmDeleteResourcesDenied()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the list from ResourceDeleteDeniedDescriptor entries.
        /// </summary>
        public void Init(ArrayList deleteDenied)
        {
            lvResources.Items.Clear();
            // Each element is cast to ResourceDeleteDeniedDescriptor, so an element of any other
            // type throws InvalidCastException.
            foreach (ResourceDeleteDeniedDescriptor descr in deleteDenied)
            {
                ListViewItem item = new ListViewItem(descr.Resource.Name);
                item.SubItems.Add(GetReason(descr));
                lvResources.Items.Add(item);
            }
        }

        /// <summary>
        /// The checks run in a fixed order and the first true flag wins. Layouts named A and B give
        /// "Used in A, B", and a descriptor with no matching flag gets an empty string.
        /// </summary>
        private static string GetReason(ResourceDeleteDeniedDescriptor descr)
        {
            if (descr.IsOpenElseWhere)
                return "Opened by another user";
            if (descr.IsOpenLocal)
                return "Still open";
            if (descr.IsInInfoBrowserArchiv)
                return "Used in the info browser archive";
            if (descr.ContainingLayouts != null && descr.ContainingLayouts.Length > 0)
            {
                StringBuilder sb = new StringBuilder("Used in ");
                for (int i = 0; i < descr.ContainingLayouts.Length; i++)
                {
                    if (i > 0)
                        sb.Append(", ");
                    sb.Append(descr.ContainingLayouts[i].Name);
                }
                return sb.ToString();
            }
            return "";
        }

        private void InitializeComponent()
        {
            this.lblInfo = new Label();
            this.lvResources = new ListView();
            this.btnOK = new Button();
            this.SuspendLayout();
            this.lblInfo.Location = new System.Drawing.Point(12, 9);
            this.lblInfo.Size = new System.Drawing.Size(400, 18);
            this.lblInfo.Text = "These resources could not be deleted:";
            this.lvResources.Location = new System.Drawing.Point(12, 30);
            this.lvResources.Size = new System.Drawing.Size(400, 160);
            this.lvResources.Name = "lvResources";
            this.lvResources.View = View.Details;
            this.lvResources.FullRowSelect = true;
            this.lvResources.Columns.Add("Resource", 180);
            this.lvResources.Columns.Add("Reason", 200);
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(337, 200);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(424, 235);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.lvResources);
            this.Controls.Add(this.btnOK);
            this.Name = "frmDeleteResourcesDenied";
            this.Text = "Delete Resources";
            this.ResumeLayout(false);
        }
    }
}
