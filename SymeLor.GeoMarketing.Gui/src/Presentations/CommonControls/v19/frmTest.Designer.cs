namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19
{
    partial class frmTest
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTest));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lblRoundedValue = new System.Windows.Forms.Label();
            this.lblPBPos = new System.Windows.Forms.Label();
            this.lblBmpPos = new System.Windows.Forms.Label();
            this.lbLeftLimits = new System.Windows.Forms.ListBox();
            this.lblExactValue = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lbRasterPositions = new System.Windows.Forms.ListBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // lblRoundedValue
            // 
            resources.ApplyResources(this.lblRoundedValue, "lblRoundedValue");
            this.lblRoundedValue.Name = "lblRoundedValue";
            // 
            // lblPBPos
            // 
            resources.ApplyResources(this.lblPBPos, "lblPBPos");
            this.lblPBPos.Name = "lblPBPos";
            // 
            // lblBmpPos
            // 
            resources.ApplyResources(this.lblBmpPos, "lblBmpPos");
            this.lblBmpPos.Name = "lblBmpPos";
            // 
            // lbLeftLimits
            // 
            this.lbLeftLimits.FormattingEnabled = true;
            resources.ApplyResources(this.lbLeftLimits, "lbLeftLimits");
            this.lbLeftLimits.Name = "lbLeftLimits";
            // 
            // lblExactValue
            // 
            resources.ApplyResources(this.lblExactValue, "lblExactValue");
            this.lblExactValue.Name = "lblExactValue";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // lbRasterPositions
            // 
            this.lbRasterPositions.FormattingEnabled = true;
            resources.ApplyResources(this.lbRasterPositions, "lbRasterPositions");
            this.lbRasterPositions.Name = "lbRasterPositions";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // frmTest
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lbRasterPositions);
            this.Controls.Add(this.lblExactValue);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.lbLeftLimits);
            this.Controls.Add(this.lblBmpPos);
            this.Controls.Add(this.lblPBPos);
            this.Controls.Add(this.lblRoundedValue);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "frmTest";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblRoundedValue;
        private System.Windows.Forms.Label lblPBPos;
        private System.Windows.Forms.Label lblBmpPos;
        private System.Windows.Forms.ListBox lbLeftLimits;
        private System.Windows.Forms.Label lblExactValue;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ListBox lbRasterPositions;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label6;
    }
}
