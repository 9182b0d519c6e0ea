namespace SymeLor.GeoMarketing.CACopyData
{
    partial class LayerSelector
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblLayers = new System.Windows.Forms.Label();
            this.tvLayers = new System.Windows.Forms.TreeView();
            this.lblBackgroundMaps = new System.Windows.Forms.Label();
            this.tvBackgroundMaps = new System.Windows.Forms.TreeView();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblLayers
            // 
            this.lblLayers.Location = new System.Drawing.Point(12, 9);
            this.lblLayers.Name = "lblLayers";
            this.lblLayers.Size = new System.Drawing.Size(360, 18);
            this.lblLayers.Text = "Zu kopierende Karten:";
            // 
            // tvLayers
            // 
            this.tvLayers.CheckBoxes = true;
            this.tvLayers.Location = new System.Drawing.Point(12, 30);
            this.tvLayers.Name = "tvLayers";
            this.tvLayers.Size = new System.Drawing.Size(360, 180);
            this.tvLayers.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tv_AfterCheck);
            // 
            // lblBackgroundMaps
            // 
            this.lblBackgroundMaps.Location = new System.Drawing.Point(12, 219);
            this.lblBackgroundMaps.Name = "lblBackgroundMaps";
            this.lblBackgroundMaps.Size = new System.Drawing.Size(360, 18);
            this.lblBackgroundMaps.Text = "Zu kopierende Hintergrundkarten:";
            // 
            // tvBackgroundMaps
            // 
            this.tvBackgroundMaps.CheckBoxes = true;
            this.tvBackgroundMaps.Location = new System.Drawing.Point(12, 240);
            this.tvBackgroundMaps.Name = "tvBackgroundMaps";
            this.tvBackgroundMaps.Size = new System.Drawing.Size(360, 120);
            this.tvBackgroundMaps.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tv_AfterCheck);
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(216, 372);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(297, 372);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "Abbrechen";
            // 
            // LayerSelector
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(384, 405);
            this.Controls.Add(this.lblLayers);
            this.Controls.Add(this.tvLayers);
            this.Controls.Add(this.lblBackgroundMaps);
            this.Controls.Add(this.tvBackgroundMaps);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LayerSelector";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Daten auswählen";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label lblLayers;
        private System.Windows.Forms.TreeView tvLayers;
        private System.Windows.Forms.Label lblBackgroundMaps;
        private System.Windows.Forms.TreeView tvBackgroundMaps;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
    }
}
