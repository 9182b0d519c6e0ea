namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings
{
    partial class PointLayerElementSettingsControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PointLayerElementSettingsControl));
            this.pnlControlContainer = new System.Windows.Forms.Panel();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.nudLabelAngle = new System.Windows.Forms.NumericUpDown();
            this.label11 = new System.Windows.Forms.Label();
            this.tbLabelLat = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.tbLabelLong = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.dataViewer = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings.LayerObjectDataViewer();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tbLatitude = new System.Windows.Forms.TextBox();
            this.tbLongtitude = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.pnlControlContainer.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudLabelAngle)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlControlContainer
            // 
            resources.ApplyResources(this.pnlControlContainer, "pnlControlContainer");
            this.pnlControlContainer.Controls.Add(this.groupBox3);
            this.pnlControlContainer.Controls.Add(this.dataViewer);
            this.pnlControlContainer.Controls.Add(this.groupBox1);
            this.pnlControlContainer.Name = "pnlControlContainer";
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.nudLabelAngle);
            this.groupBox3.Controls.Add(this.label11);
            this.groupBox3.Controls.Add(this.tbLabelLat);
            this.groupBox3.Controls.Add(this.label9);
            this.groupBox3.Controls.Add(this.tbLabelLong);
            this.groupBox3.Controls.Add(this.label10);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // nudLabelAngle
            // 
            resources.ApplyResources(this.nudLabelAngle, "nudLabelAngle");
            this.nudLabelAngle.Name = "nudLabelAngle";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // tbLabelLat
            // 
            this.tbLabelLat.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.tbLabelLat, "tbLabelLat");
            this.tbLabelLat.Name = "tbLabelLat";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // tbLabelLong
            // 
            this.tbLabelLong.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.tbLabelLong, "tbLabelLong");
            this.tbLabelLong.Name = "tbLabelLong";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // dataViewer
            // 
            resources.ApplyResources(this.dataViewer, "dataViewer");
            this.dataViewer.DataChangedMethod = null;
            this.dataViewer.Name = "dataViewer";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.tbLatitude);
            this.groupBox1.Controls.Add(this.tbLongtitude);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // tbLatitude
            // 
            resources.ApplyResources(this.tbLatitude, "tbLatitude");
            this.tbLatitude.Name = "tbLatitude";
            // 
            // tbLongtitude
            // 
            resources.ApplyResources(this.tbLongtitude, "tbLongtitude");
            this.tbLongtitude.Name = "tbLongtitude";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // PointLayerElementSettingsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlControlContainer);
            this.MinimumSize = new System.Drawing.Size(317, 265);
            this.Name = "PointLayerElementSettingsControl";
            this.pnlControlContainer.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudLabelAngle)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlControlContainer;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox tbLatitude;
        private System.Windows.Forms.TextBox tbLongtitude;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private LayerObjectDataViewer dataViewer;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.NumericUpDown nudLabelAngle;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox tbLabelLat;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox tbLabelLong;
        private System.Windows.Forms.Label label10;
    }
}
