namespace SymeLor.GeoMarketing.Gui
{
    partial class CalcDiffOrQuot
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalcDiffOrQuot));
            this.cmbDestLayer = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.resultColumnControl1 = new SymeLor.GeoMarketing.Gui.ResultColumnControl();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lbResult = new System.Windows.Forms.Label();
            this.cmbFirstColumn = new System.Windows.Forms.ComboBox();
            this.cmbSecondColumn = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmbDestLayer
            // 
            this.cmbDestLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDestLayer.FormattingEnabled = true;
            resources.ApplyResources(this.cmbDestLayer, "cmbDestLayer");
            this.cmbDestLayer.Name = "cmbDestLayer";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // resultColumnControl1
            // 
            this.resultColumnControl1.AllowedColumnTypes = null;
            this.resultColumnControl1.DefaultNewColumnText = GuiStrings.CreateCirclesFinishedStepTitle;
            resources.ApplyResources(this.resultColumnControl1, "resultColumnControl1");
            this.resultColumnControl1.Name = "resultColumnControl1";
            this.resultColumnControl1.SelectedLayer = null;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.lbResult);
            this.groupBox1.Controls.Add(this.cmbFirstColumn);
            this.groupBox1.Controls.Add(this.cmbSecondColumn);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // lbResult
            // 
            resources.ApplyResources(this.lbResult, "lbResult");
            this.lbResult.Name = "lbResult";
            // 
            // cmbFirstColumn
            // 
            this.cmbFirstColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFirstColumn.FormattingEnabled = true;
            resources.ApplyResources(this.cmbFirstColumn, "cmbFirstColumn");
            this.cmbFirstColumn.Name = "cmbFirstColumn";
            this.cmbFirstColumn.SelectedIndexChanged += new System.EventHandler(this.cmb_SelectedIndexChanged);
            // 
            // cmbSecondColumn
            // 
            this.cmbSecondColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSecondColumn.FormattingEnabled = true;
            resources.ApplyResources(this.cmbSecondColumn, "cmbSecondColumn");
            this.cmbSecondColumn.Name = "cmbSecondColumn";
            this.cmbSecondColumn.SelectedIndexChanged += new System.EventHandler(this.cmb_SelectedIndexChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // CalcDiffOrQuot
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.resultColumnControl1);
            this.Controls.Add(this.cmbDestLayer);
            this.Controls.Add(this.label2);
            this.Name = "CalcDiffOrQuot";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox cmbDestLayer;
        private System.Windows.Forms.Label label2;
        private ResultColumnControl resultColumnControl1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cmbFirstColumn;
        private System.Windows.Forms.ComboBox cmbSecondColumn;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lbResult;
        private System.Windows.Forms.Label label1;


    }
}
