namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings
{
    partial class PolygonLayerElementSettingsControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PolygonLayerElementSettingsControl));
            this.pnlControlContainer = new System.Windows.Forms.Panel();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.nudLabelAngle = new System.Windows.Forms.NumericUpDown();
            this.label11 = new System.Windows.Forms.Label();
            this.tbLabelLat = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.tbLabelLong = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tbEast = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.tbWest = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tbSouth = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tbNorth = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.ckbArea = new System.Windows.Forms.CheckBox();
            this.lblAreaUnits = new System.Windows.Forms.Label();
            this.tbArea = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbScope = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.dataViewer = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings.LayerObjectDataViewer();
            this.pnlControlContainer.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudLabelAngle)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlControlContainer
            // 
            resources.ApplyResources(this.pnlControlContainer, "pnlControlContainer");
            this.pnlControlContainer.Controls.Add(this.groupBox3);
            this.pnlControlContainer.Controls.Add(this.groupBox2);
            this.pnlControlContainer.Controls.Add(this.groupBox1);
            this.pnlControlContainer.Controls.Add(this.dataViewer);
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
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.tbEast);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.tbWest);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.tbSouth);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.tbNorth);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // tbEast
            // 
            this.tbEast.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.tbEast, "tbEast");
            this.tbEast.Name = "tbEast";
            this.tbEast.ReadOnly = true;
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // tbWest
            // 
            this.tbWest.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.tbWest, "tbWest");
            this.tbWest.Name = "tbWest";
            this.tbWest.ReadOnly = true;
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // tbSouth
            // 
            this.tbSouth.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.tbSouth, "tbSouth");
            this.tbSouth.Name = "tbSouth";
            this.tbSouth.ReadOnly = true;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // tbNorth
            // 
            this.tbNorth.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.tbNorth, "tbNorth");
            this.tbNorth.Name = "tbNorth";
            this.tbNorth.ReadOnly = true;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.ckbArea);
            this.groupBox1.Controls.Add(this.lblAreaUnits);
            this.groupBox1.Controls.Add(this.tbArea);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.tbScope);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // ckbArea
            // 
            resources.ApplyResources(this.ckbArea, "ckbArea");
            this.ckbArea.Name = "ckbArea";
            this.ckbArea.UseVisualStyleBackColor = true;
            // 
            // lblAreaUnits
            // 
            resources.ApplyResources(this.lblAreaUnits, "lblAreaUnits");
            this.lblAreaUnits.Name = "lblAreaUnits";
            // 
            // tbArea
            // 
            this.tbArea.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.tbArea, "tbArea");
            this.tbArea.Name = "tbArea";
            this.tbArea.ReadOnly = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // tbScope
            // 
            this.tbScope.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.tbScope, "tbScope");
            this.tbScope.Name = "tbScope";
            this.tbScope.ReadOnly = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // dataViewer
            // 
            resources.ApplyResources(this.dataViewer, "dataViewer");
            this.dataViewer.DataChangedMethod = null;
            this.dataViewer.Name = "dataViewer";
            // 
            // PolygonLayerElementSettingsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlControlContainer);
            this.MinimumSize = new System.Drawing.Size(347, 321);
            this.Name = "PolygonLayerElementSettingsControl";
            this.pnlControlContainer.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudLabelAngle)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlControlContainer;
        private LayerObjectDataViewer dataViewer;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.NumericUpDown nudLabelAngle;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox tbLabelLat;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox tbLabelLong;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox tbEast;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox tbWest;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox tbSouth;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox tbNorth;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label lblAreaUnits;
        private System.Windows.Forms.TextBox tbArea;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbScope;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox ckbArea;
    }
}
