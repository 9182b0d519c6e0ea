namespace SymeLor.GeoMarketing.Gui
{
    partial class ResultColumnControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResultColumnControl));
            this.grpResultColumn = new System.Windows.Forms.GroupBox();
            this.txtNewColumnName = new System.Windows.Forms.TextBox();
            this.lblNewColumnName = new System.Windows.Forms.Label();
            this.cmbResultColumn = new System.Windows.Forms.ComboBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.grpResultColumn.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpResultColumn
            // 
            this.grpResultColumn.Controls.Add(this.txtNewColumnName);
            this.grpResultColumn.Controls.Add(this.lblNewColumnName);
            this.grpResultColumn.Controls.Add(this.cmbResultColumn);
            resources.ApplyResources(this.grpResultColumn, "grpResultColumn");
            this.grpResultColumn.Name = "grpResultColumn";
            this.grpResultColumn.TabStop = false;
            // 
            // txtNewColumnName
            // 
            resources.ApplyResources(this.txtNewColumnName, "txtNewColumnName");
            this.txtNewColumnName.Name = "txtNewColumnName";
            // 
            // lblNewColumnName
            // 
            resources.ApplyResources(this.lblNewColumnName, "lblNewColumnName");
            this.lblNewColumnName.Name = "lblNewColumnName";
            // 
            // cmbResultColumn
            // 
            this.cmbResultColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cmbResultColumn, "cmbResultColumn");
            this.cmbResultColumn.Name = "cmbResultColumn";
            this.toolTip1.SetToolTip(this.cmbResultColumn, resources.GetString("cmbResultColumn.ToolTip"));
            // 
            // ResultColumnControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grpResultColumn);
            this.Name = "ResultColumnControl";
            this.grpResultColumn.ResumeLayout(false);
            this.grpResultColumn.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox grpResultColumn;
        private System.Windows.Forms.TextBox txtNewColumnName;
        private System.Windows.Forms.Label lblNewColumnName;
        private System.Windows.Forms.ComboBox cmbResultColumn;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
