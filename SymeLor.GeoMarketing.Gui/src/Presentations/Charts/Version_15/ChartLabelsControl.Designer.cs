using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15 {
    partial class ChartLabelsControl {

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChartLabelsControl));
            this.grpDataSeriesLevelParams = new System.Windows.Forms.GroupBox();
            this.cmbYAxis = new System.Windows.Forms.ComboBox();
            this.lblYAxis = new System.Windows.Forms.Label();
            this.cmbLabelTypes = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.cmbLabelPositions = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.cmbDataSeries = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnChooseFont = new System.Windows.Forms.Button();
            this.cmbXAxisLabelTypes = new System.Windows.Forms.ComboBox();
            this.lblXAxisLabelType = new System.Windows.Forms.Label();
            this.cmbObjectNameColumns = new System.Windows.Forms.ComboBox();
            this.lblObjectNameColumns = new System.Windows.Forms.Label();
            this.ckbDrawSecondaryYAxis = new System.Windows.Forms.CheckBox();
            this.ckbDrawPrimaryYAxis = new System.Windows.Forms.CheckBox();
            this.grpDataSeriesLevelParams.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpDataSeriesLevelParams
            // 
            resources.ApplyResources(this.grpDataSeriesLevelParams, "grpDataSeriesLevelParams");
            this.grpDataSeriesLevelParams.Controls.Add(this.cmbYAxis);
            this.grpDataSeriesLevelParams.Controls.Add(this.lblYAxis);
            this.grpDataSeriesLevelParams.Controls.Add(this.cmbLabelTypes);
            this.grpDataSeriesLevelParams.Controls.Add(this.label7);
            this.grpDataSeriesLevelParams.Controls.Add(this.cmbLabelPositions);
            this.grpDataSeriesLevelParams.Controls.Add(this.label8);
            this.grpDataSeriesLevelParams.Controls.Add(this.cmbDataSeries);
            this.grpDataSeriesLevelParams.Name = "grpDataSeriesLevelParams";
            this.grpDataSeriesLevelParams.TabStop = false;
            // 
            // cmbYAxis
            // 
            resources.ApplyResources(this.cmbYAxis, "cmbYAxis");
            this.cmbYAxis.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbYAxis.Name = "cmbYAxis";
            // 
            // lblYAxis
            // 
            resources.ApplyResources(this.lblYAxis, "lblYAxis");
            this.lblYAxis.Name = "lblYAxis";
            // 
            // cmbLabelTypes
            // 
            resources.ApplyResources(this.cmbLabelTypes, "cmbLabelTypes");
            this.cmbLabelTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLabelTypes.Items.AddRange(new object[] {
            resources.GetString("cmbLabelTypes.Items"),
            resources.GetString("cmbLabelTypes.Items1"),
            resources.GetString("cmbLabelTypes.Items2")});
            this.cmbLabelTypes.Name = "cmbLabelTypes";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // cmbLabelPositions
            // 
            resources.ApplyResources(this.cmbLabelPositions, "cmbLabelPositions");
            this.cmbLabelPositions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLabelPositions.Items.AddRange(new object[] {
            resources.GetString("cmbLabelPositions.Items"),
            resources.GetString("cmbLabelPositions.Items1"),
            resources.GetString("cmbLabelPositions.Items2"),
            resources.GetString("cmbLabelPositions.Items3")});
            this.cmbLabelPositions.Name = "cmbLabelPositions";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // cmbDataSeries
            // 
            resources.ApplyResources(this.cmbDataSeries, "cmbDataSeries");
            this.cmbDataSeries.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDataSeries.Items.AddRange(new object[] {
            resources.GetString("cmbDataSeries.Items"),
            resources.GetString("cmbDataSeries.Items1"),
            resources.GetString("cmbDataSeries.Items2")});
            this.cmbDataSeries.Name = "cmbDataSeries";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // btnChooseFont
            // 
            resources.ApplyResources(this.btnChooseFont, "btnChooseFont");
            this.btnChooseFont.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnChooseFont.ForeColor = System.Drawing.SystemColors.Control;
            this.btnChooseFont.Image = global::SymeLor.GeoMarketing.Gui.IconResources.font_16;
            this.btnChooseFont.Name = "btnChooseFont";
            // 
            // cmbXAxisLabelTypes
            // 
            resources.ApplyResources(this.cmbXAxisLabelTypes, "cmbXAxisLabelTypes");
            this.cmbXAxisLabelTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbXAxisLabelTypes.FormattingEnabled = true;
            this.cmbXAxisLabelTypes.Name = "cmbXAxisLabelTypes";
            // 
            // lblXAxisLabelType
            // 
            resources.ApplyResources(this.lblXAxisLabelType, "lblXAxisLabelType");
            this.lblXAxisLabelType.Name = "lblXAxisLabelType";
            // 
            // cmbObjectNameColumns
            // 
            resources.ApplyResources(this.cmbObjectNameColumns, "cmbObjectNameColumns");
            this.cmbObjectNameColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbObjectNameColumns.FormattingEnabled = true;
            this.cmbObjectNameColumns.Name = "cmbObjectNameColumns";
            // 
            // lblObjectNameColumns
            // 
            resources.ApplyResources(this.lblObjectNameColumns, "lblObjectNameColumns");
            this.lblObjectNameColumns.Name = "lblObjectNameColumns";
            // 
            // ckbDrawSecondaryYAxis
            // 
            resources.ApplyResources(this.ckbDrawSecondaryYAxis, "ckbDrawSecondaryYAxis");
            this.ckbDrawSecondaryYAxis.Name = "ckbDrawSecondaryYAxis";
            // 
            // ckbDrawPrimaryYAxis
            // 
            resources.ApplyResources(this.ckbDrawPrimaryYAxis, "ckbDrawPrimaryYAxis");
            this.ckbDrawPrimaryYAxis.Name = "ckbDrawPrimaryYAxis";
            // 
            // ChartLabelsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.ckbDrawSecondaryYAxis);
            this.Controls.Add(this.ckbDrawPrimaryYAxis);
            this.Controls.Add(this.cmbObjectNameColumns);
            this.Controls.Add(this.lblObjectNameColumns);
            this.Controls.Add(this.cmbXAxisLabelTypes);
            this.Controls.Add(this.lblXAxisLabelType);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnChooseFont);
            this.Controls.Add(this.grpDataSeriesLevelParams);
            this.Name = "ChartLabelsControl";
            this.grpDataSeriesLevelParams.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox grpDataSeriesLevelParams;
        private System.Windows.Forms.ComboBox cmbLabelTypes;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox cmbLabelPositions;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox cmbDataSeries;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnChooseFont;
        private System.Windows.Forms.ComboBox cmbXAxisLabelTypes;
        private System.Windows.Forms.Label lblXAxisLabelType;
        private System.Windows.Forms.ComboBox cmbObjectNameColumns;
        private System.Windows.Forms.Label lblObjectNameColumns;
        private System.Windows.Forms.ComboBox cmbYAxis;
        private System.Windows.Forms.Label lblYAxis;
        private System.Windows.Forms.CheckBox ckbDrawSecondaryYAxis;
        private System.Windows.Forms.CheckBox ckbDrawPrimaryYAxis;
    }
}
