namespace SymeLor.GeoMarketing.Gui
{
    partial class CalcTrend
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalcTrend));
            this.resultColumnControl1 = new ResultColumnControl();
            this.cmbDestLayer = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.rbExponential = new System.Windows.Forms.RadioButton();
            this.rbLinear = new System.Windows.Forms.RadioButton();
            this.label3 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.clbTrendColumns = new SymeLor.GeoMarketing.Gui.DragCheckedListBox();
            this.SuspendLayout();
            // 
            // resultColumnControl1
            // 
            this.resultColumnControl1.AllowedColumnTypes = null;
            this.resultColumnControl1.DefaultNewColumnText = "";
            resources.ApplyResources(this.resultColumnControl1, "resultColumnControl1");
            this.resultColumnControl1.Name = "resultColumnControl1";
            this.resultColumnControl1.SelectedLayer = null;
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
            // rbExponential
            // 
            resources.ApplyResources(this.rbExponential, "rbExponential");
            this.rbExponential.Name = "rbExponential";
            this.toolTip1.SetToolTip(this.rbExponential, resources.GetString("rbExponential.ToolTip"));
            this.rbExponential.UseVisualStyleBackColor = true;
            // 
            // rbLinear
            // 
            this.rbLinear.Checked = true;
            resources.ApplyResources(this.rbLinear, "rbLinear");
            this.rbLinear.Name = "rbLinear";
            this.rbLinear.TabStop = true;
            this.toolTip1.SetToolTip(this.rbLinear, resources.GetString("rbLinear.ToolTip"));
            this.rbLinear.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // clbTrendColumns
            // 
            resources.ApplyResources(this.clbTrendColumns, "clbTrendColumns");
            this.clbTrendColumns.Name = "clbTrendColumns";
            this.clbTrendColumns.SelectedIndex = -1;
            this.clbTrendColumns.SelectedValue = null;
            this.clbTrendColumns.SelectionMode = System.Windows.Forms.SelectionMode.One;
            // 
            // CalcTrend
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.rbExponential);
            this.Controls.Add(this.rbLinear);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.resultColumnControl1);
            this.Controls.Add(this.cmbDestLayer);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.clbTrendColumns);
            this.Name = "CalcTrend";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ResultColumnControl resultColumnControl1;
        private System.Windows.Forms.ComboBox cmbDestLayer;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RadioButton rbExponential;
        private System.Windows.Forms.RadioButton rbLinear;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ToolTip toolTip1;
        private DragCheckedListBox clbTrendColumns;
    }
}
