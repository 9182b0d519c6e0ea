namespace SymeLor.GeoMarketing.QuickStart.TaskLocationRanking
{
    partial class frmZoneParams
    {
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmZoneParams));
            this.panel4 = new System.Windows.Forms.Panel();
            this.grbSeparator = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.zoneParamsControl1 = new ZoneParamsControl();
            this.panel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel4
            // 
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Controls.Add(this.grbSeparator);
            this.panel4.Controls.Add(this.btnCancel);
            this.panel4.Controls.Add(this.btnOK);
            this.panel4.Name = "panel4";
            // 
            // grbSeparator
            // 
            resources.ApplyResources(this.grbSeparator, "grbSeparator");
            this.grbSeparator.Name = "grbSeparator";
            this.grbSeparator.TabStop = false;
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // zoneParamsControl1
            // 
            resources.ApplyResources(this.zoneParamsControl1, "zoneParamsControl1");
            this.zoneParamsControl1.Name = "zoneParamsControl1";
            // 
            // frmZoneParams
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.zoneParamsControl1);
            this.Controls.Add(this.panel4);
            this.Name = "frmZoneParams";
            this.panel4.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.GroupBox grbSeparator;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private ZoneParamsControl zoneParamsControl1;
    }
}
