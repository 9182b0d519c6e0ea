/*
 * Lets the user pick a point layer and a bounding layer from two combo boxes and type a name for
 * the new layer. The constructor fills both boxes through Fill. The properties read the current
 * selections and the trimmed name whenever they are called.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Chooses the point layer whose Voronoi regions are built, the polygon layer that bounds
    /// them and the name of the new layer.
    /// </summary>
    internal class frmCreateVoronoiLayer : DefaultModalFormBase
    {
        private Label lblPointLayer;
        private ComboBox cmbPointLayer;
        private Label lblBoundingLayer;
        private ComboBox cmbBoundingLayer;
        private Label lblName;
        private TextBox txtName;
        private Button btnOK;
        private Button btnCancel;

        /// <param name="pointLayerKey">Key of the point layer to preselect, or empty.</param>
        /// <param name="boundingLayerKey">Key of the bounding layer to preselect, or empty.</param>
        public frmCreateVoronoiLayer(Layer[] boundingLayers, Layer[] pointLayers, string pointLayerKey, string boundingLayerKey)
        {
            InitializeComponent();
            Fill(cmbPointLayer, pointLayers, pointLayerKey);
            Fill(cmbBoundingLayer, boundingLayers, boundingLayerKey);
        }

        /// <summary>
        /// Compares each layer's Key with key, so when several layers match, the last one stays
        /// selected. With no match the first item is chosen. An empty array leaves no selection,
        /// and the matching property then returns null.
        /// </summary>
        private static void Fill(ComboBox cmb, Layer[] layers, string key)
        {
            foreach (Layer layer in layers)
            {
                cmb.Items.Add(layer);
                if (((ProjectResource)layer).Key == key)
                    cmb.SelectedItem = layer;
            }
            if (cmb.SelectedIndex < 0 && cmb.Items.Count > 0)
                cmb.SelectedIndex = 0;
        }

        public string VoronoiLayerName
        {
            get { return txtName.Text.Trim(); }
            set { txtName.Text = value; }
        }

        public Layer PointLayer
        {
            get { return (Layer)cmbPointLayer.SelectedItem; }
        }

        public Layer BoundingLayer
        {
            get { return (Layer)cmbBoundingLayer.SelectedItem; }
        }

        private void Handle_txtName_TextChanged(object sender, EventArgs e)
        {
            // Because VoronoiLayerName trims, a name made only of spaces disables OK.
            btnOK.Enabled = VoronoiLayerName.Length > 0;
        }

        private void InitializeComponent()
        {
            this.lblPointLayer = new Label();
            this.cmbPointLayer = new ComboBox();
            this.lblBoundingLayer = new Label();
            this.cmbBoundingLayer = new ComboBox();
            this.lblName = new Label();
            this.txtName = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblPointLayer.Location = new System.Drawing.Point(12, 15);
            this.lblPointLayer.Size = new System.Drawing.Size(110, 18);
            this.lblPointLayer.Text = "Point layer:";
            this.cmbPointLayer.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbPointLayer.DisplayMember = "Name";
            this.cmbPointLayer.Location = new System.Drawing.Point(128, 12);
            this.cmbPointLayer.Size = new System.Drawing.Size(220, 21);
            this.cmbPointLayer.Name = "cmbPointLayer";
            this.lblBoundingLayer.Location = new System.Drawing.Point(12, 43);
            this.lblBoundingLayer.Size = new System.Drawing.Size(110, 18);
            this.lblBoundingLayer.Text = "Bounding layer:";
            this.cmbBoundingLayer.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbBoundingLayer.DisplayMember = "Name";
            this.cmbBoundingLayer.Location = new System.Drawing.Point(128, 40);
            this.cmbBoundingLayer.Size = new System.Drawing.Size(220, 21);
            this.cmbBoundingLayer.Name = "cmbBoundingLayer";
            this.lblName.Location = new System.Drawing.Point(12, 71);
            this.lblName.Size = new System.Drawing.Size(110, 18);
            this.lblName.Text = "New layer name:";
            this.txtName.Location = new System.Drawing.Point(128, 68);
            this.txtName.Size = new System.Drawing.Size(220, 20);
            this.txtName.Name = "txtName";
            this.txtName.TextChanged += new EventHandler(Handle_txtName_TextChanged);
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(192, 102);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(273, 102);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(360, 137);
            this.Controls.Add(this.lblPointLayer);
            this.Controls.Add(this.cmbPointLayer);
            this.Controls.Add(this.lblBoundingLayer);
            this.Controls.Add(this.cmbBoundingLayer);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "frmCreateVoronoiLayer";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Voronoi Layer";
            this.ResumeLayout(false);
        }
    }
}
