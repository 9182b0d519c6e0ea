namespace SymeLor.GeoMarketing.QuickStart
{
    partial class frmLayerDisplay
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLayerDisplay));
            this.grbSeparator = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnAccept = new System.Windows.Forms.Button();
            this.grpBoxParameters = new System.Windows.Forms.GroupBox();
            this.pnlChartParams = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.chklbChartColumns = new System.Windows.Forms.CheckedListBox();
            this.pnlDataParams = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbPresentationColumnValueType = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbPresentationColumn = new System.Windows.Forms.ComboBox();
            this.rbDataPresentation = new System.Windows.Forms.RadioButton();
            this.rbChartPresentation = new System.Windows.Forms.RadioButton();
            this.rbIndividualPresentation = new System.Windows.Forms.RadioButton();
            this.grpBoxParameters.SuspendLayout();
            this.pnlChartParams.SuspendLayout();
            this.pnlDataParams.SuspendLayout();
            this.SuspendLayout();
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
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnAccept
            // 
            resources.ApplyResources(this.btnAccept, "btnAccept");
            this.btnAccept.Name = "btnAccept";
            this.btnAccept.UseVisualStyleBackColor = true;
            // 
            // grpBoxParameters
            // 
            this.grpBoxParameters.Controls.Add(this.pnlChartParams);
            this.grpBoxParameters.Controls.Add(this.pnlDataParams);
            resources.ApplyResources(this.grpBoxParameters, "grpBoxParameters");
            this.grpBoxParameters.Name = "grpBoxParameters";
            this.grpBoxParameters.TabStop = false;
            // 
            // pnlChartParams
            // 
            this.pnlChartParams.Controls.Add(this.label3);
            this.pnlChartParams.Controls.Add(this.chklbChartColumns);
            resources.ApplyResources(this.pnlChartParams, "pnlChartParams");
            this.pnlChartParams.Name = "pnlChartParams";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // chklbChartColumns
            // 
            this.chklbChartColumns.CheckOnClick = true;
            this.chklbChartColumns.FormattingEnabled = true;
            resources.ApplyResources(this.chklbChartColumns, "chklbChartColumns");
            this.chklbChartColumns.Name = "chklbChartColumns";
            // 
            // pnlDataParams
            // 
            this.pnlDataParams.Controls.Add(this.label2);
            this.pnlDataParams.Controls.Add(this.cmbPresentationColumnValueType);
            this.pnlDataParams.Controls.Add(this.label1);
            this.pnlDataParams.Controls.Add(this.cmbPresentationColumn);
            resources.ApplyResources(this.pnlDataParams, "pnlDataParams");
            this.pnlDataParams.Name = "pnlDataParams";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // cmbPresentationColumnValueType
            // 
            this.cmbPresentationColumnValueType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPresentationColumnValueType.FormattingEnabled = true;
            resources.ApplyResources(this.cmbPresentationColumnValueType, "cmbPresentationColumnValueType");
            this.cmbPresentationColumnValueType.Name = "cmbPresentationColumnValueType";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cmbPresentationColumn
            // 
            this.cmbPresentationColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPresentationColumn.FormattingEnabled = true;
            resources.ApplyResources(this.cmbPresentationColumn, "cmbPresentationColumn");
            this.cmbPresentationColumn.Name = "cmbPresentationColumn";
            // 
            // rbDataPresentation
            // 
            resources.ApplyResources(this.rbDataPresentation, "rbDataPresentation");
            this.rbDataPresentation.Name = "rbDataPresentation";
            this.rbDataPresentation.TabStop = true;
            this.rbDataPresentation.UseVisualStyleBackColor = true;
            // 
            // rbChartPresentation
            // 
            resources.ApplyResources(this.rbChartPresentation, "rbChartPresentation");
            this.rbChartPresentation.Name = "rbChartPresentation";
            this.rbChartPresentation.TabStop = true;
            this.rbChartPresentation.UseVisualStyleBackColor = true;
            // 
            // rbIndividualPresentation
            // 
            resources.ApplyResources(this.rbIndividualPresentation, "rbIndividualPresentation");
            this.rbIndividualPresentation.Name = "rbIndividualPresentation";
            this.rbIndividualPresentation.TabStop = true;
            this.rbIndividualPresentation.UseVisualStyleBackColor = true;
            // 
            // frmLayerDisplay
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.rbIndividualPresentation);
            this.Controls.Add(this.rbChartPresentation);
            this.Controls.Add(this.rbDataPresentation);
            this.Controls.Add(this.grpBoxParameters);
            this.Controls.Add(this.grbSeparator);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnAccept);
            this.Name = "frmLayerDisplay";
            this.grpBoxParameters.ResumeLayout(false);
            this.pnlChartParams.ResumeLayout(false);
            this.pnlChartParams.PerformLayout();
            this.pnlDataParams.ResumeLayout(false);
            this.pnlDataParams.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox grbSeparator;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnAccept;
        private System.Windows.Forms.GroupBox grpBoxParameters;
        private System.Windows.Forms.Panel pnlChartParams;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckedListBox chklbChartColumns;
        private System.Windows.Forms.Panel pnlDataParams;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbPresentationColumnValueType;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbPresentationColumn;
        private System.Windows.Forms.RadioButton rbDataPresentation;
        private System.Windows.Forms.RadioButton rbChartPresentation;
        private System.Windows.Forms.RadioButton rbIndividualPresentation;
    }
}
