using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    partial class frmLocationAllocation
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLocationAllocation));
			this.label1 = new System.Windows.Forms.Label();
			this.cbBaseLayer = new System.Windows.Forms.ComboBox();
			this.cbCandidates = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cbFixedLocations = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.cbMethod = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.cbWeightCol = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.nudLocationCount = new System.Windows.Forms.NumericUpDown();
			this.nudLimit = new System.Windows.Forms.NumericUpDown();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnCalculate = new System.Windows.Forms.Button();
			this.ckbInfrastructure = new System.Windows.Forms.CheckBox();
			this.progressControl1 = new SymeLor.GeoMarketing.Gui.ProgressControl();
			this.tbLocationName = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
            this.cbDemandLimit = new System.Windows.Forms.CheckBox();
            this.nudDemandLimit = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.nudLocationCount)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudLimit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudDemandLimit)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cbBaseLayer
			// 
			this.cbBaseLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbBaseLayer.FormattingEnabled = true;
			resources.ApplyResources(this.cbBaseLayer, "cbBaseLayer");
			this.cbBaseLayer.Name = "cbBaseLayer";
			this.cbBaseLayer.SelectedIndexChanged += new System.EventHandler(this.cbBaseLayer_SelectedIndexChanged);
			// 
			// cbCandidates
			// 
			this.cbCandidates.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbCandidates.FormattingEnabled = true;
			resources.ApplyResources(this.cbCandidates, "cbCandidates");
			this.cbCandidates.Name = "cbCandidates";
			this.cbCandidates.SelectedIndexChanged += new System.EventHandler(this.cbCandidates_SelectedIndexChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// cbFixedLocations
			// 
			this.cbFixedLocations.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbFixedLocations.FormattingEnabled = true;
			resources.ApplyResources(this.cbFixedLocations, "cbFixedLocations");
			this.cbFixedLocations.Name = "cbFixedLocations";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// cbMethod
			// 
			this.cbMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbMethod.FormattingEnabled = true;
			resources.ApplyResources(this.cbMethod, "cbMethod");
			this.cbMethod.Name = "cbMethod";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// cbWeightCol
			// 
			this.cbWeightCol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbWeightCol.FormattingEnabled = true;
			resources.ApplyResources(this.cbWeightCol, "cbWeightCol");
			this.cbWeightCol.Name = "cbWeightCol";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// nudLocationCount
			// 
			resources.ApplyResources(this.nudLocationCount, "nudLocationCount");
			this.nudLocationCount.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.nudLocationCount.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudLocationCount.Name = "nudLocationCount";
			this.nudLocationCount.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
			// 
			// nudLimit
			// 
			resources.ApplyResources(this.nudLimit, "nudLimit");
			this.nudLimit.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
			this.nudLimit.Name = "nudLimit";
			this.nudLimit.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnCalculate
			// 
			resources.ApplyResources(this.btnCalculate, "btnCalculate");
			this.btnCalculate.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnCalculate.Name = "btnCalculate";
			this.btnCalculate.Click += new System.EventHandler(this.btnCalculate_Click);
			// 
			// ckbInfrastructure
			// 
			resources.ApplyResources(this.ckbInfrastructure, "ckbInfrastructure");
			this.ckbInfrastructure.Name = "ckbInfrastructure";
			this.ckbInfrastructure.UseVisualStyleBackColor = true;
			// 
			// progressControl1
			// 
			this.progressControl1.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this.progressControl1, "progressControl1");
			this.progressControl1.Name = "progressControl1";
			// 
			// tbLocationName
			// 
			resources.ApplyResources(this.tbLocationName, "tbLocationName");
			this.tbLocationName.Name = "tbLocationName";
			// 
			// label9
			// 
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			// 
			// cbDemandLimit
			// 
			resources.ApplyResources(this.cbDemandLimit, "cbDemandLimit");
			this.cbDemandLimit.Name = "cbDemandLimit";
			this.cbDemandLimit.UseVisualStyleBackColor = true;
			this.cbDemandLimit.CheckedChanged += new System.EventHandler(this.cbDemandLimit_CheckedChanged);
			// 
			// nudDemandLimit
			// 
			resources.ApplyResources(this.nudDemandLimit, "nudDemandLimit");
			this.nudDemandLimit.Maximum = new decimal(new int[] {
            1215752192,
            23,
            0,
            0});
			this.nudDemandLimit.Name = "nudDemandLimit";
			this.nudDemandLimit.Value = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
			// 
			// frmLocationAllocation
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.nudDemandLimit);
			this.Controls.Add(this.cbDemandLimit);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.tbLocationName);
			this.Controls.Add(this.ckbInfrastructure);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnCalculate);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.nudLimit);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.nudLocationCount);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.cbWeightCol);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.cbMethod);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.cbFixedLocations);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.cbCandidates);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.cbBaseLayer);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.progressControl1);
			this.Name = "frmLocationAllocation";
			((System.ComponentModel.ISupportInitialize)(this.nudLocationCount)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudLimit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudDemandLimit)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cbBaseLayer;
		private System.Windows.Forms.ComboBox cbCandidates;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cbFixedLocations;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cbMethod;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox cbWeightCol;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.NumericUpDown nudLocationCount;
		private System.Windows.Forms.NumericUpDown nudLimit;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnCalculate;
		private SymeLor.GeoMarketing.Gui.ProgressControl progressControl1;
		private System.Windows.Forms.CheckBox ckbInfrastructure;
		private System.Windows.Forms.TextBox tbLocationName;
		private System.Windows.Forms.Label label9;
        private CheckBox cbDemandLimit;
        private NumericUpDown nudDemandLimit;
    }
}
