namespace SymeLor.GeoMarketing.DistrictApi.DistrictWizard
{
    partial class ChooseGenerateWithCustomersOptions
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseGenerateWithCustomersOptions));
            this.cbSubsidiaries = new System.Windows.Forms.ComboBox();
            this.ckbUseSubsidiary = new System.Windows.Forms.CheckBox();
            this.lbSubsidiaries = new System.Windows.Forms.ListBox();
            this.lbCustomerColumns = new System.Windows.Forms.ListBox();
            this.cbCustomerLayer = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lblSubsidiaries = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // cbSubsidiaries
            // 
            this.cbSubsidiaries.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbSubsidiaries, "cbSubsidiaries");
            this.cbSubsidiaries.Name = "cbSubsidiaries";
            this.cbSubsidiaries.SelectedIndexChanged += new System.EventHandler(this.cbSubsidiaries_SelectedIndexChanged);
            // 
            // ckbUseSubsidiary
            // 
            resources.ApplyResources(this.ckbUseSubsidiary, "ckbUseSubsidiary");
            this.ckbUseSubsidiary.Name = "ckbUseSubsidiary";
            this.ckbUseSubsidiary.UseVisualStyleBackColor = true;
            this.ckbUseSubsidiary.CheckedChanged += new System.EventHandler(this.ckbUseSubsidiary_CheckedChanged);
            // 
            // lbSubsidiaries
            // 
            resources.ApplyResources(this.lbSubsidiaries, "lbSubsidiaries");
            this.lbSubsidiaries.Name = "lbSubsidiaries";
            this.lbSubsidiaries.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnAnyListBoxMouseMove);
            this.lbSubsidiaries.MouseLeave += new System.EventHandler(this.OnAnyListboxMouseLeave);
            // 
            // lbCustomerColumns
            // 
            resources.ApplyResources(this.lbCustomerColumns, "lbCustomerColumns");
            this.lbCustomerColumns.Name = "lbCustomerColumns";
            this.lbCustomerColumns.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnAnyListBoxMouseMove);
            this.lbCustomerColumns.MouseLeave += new System.EventHandler(this.OnAnyListboxMouseLeave);
            // 
            // cbCustomerLayer
            // 
            this.cbCustomerLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbCustomerLayer, "cbCustomerLayer");
            this.cbCustomerLayer.Name = "cbCustomerLayer";
            this.cbCustomerLayer.SelectedIndexChanged += new System.EventHandler(this.cbCustomerLayer_SelectedIndexChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // lblSubsidiaries
            // 
            resources.ApplyResources(this.lblSubsidiaries, "lblSubsidiaries");
            this.lblSubsidiaries.Name = "lblSubsidiaries";
            // 
            // ChooseGenerateWithCustomersOptions
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cbSubsidiaries);
            this.Controls.Add(this.ckbUseSubsidiary);
            this.Controls.Add(this.lbSubsidiaries);
            this.Controls.Add(this.lbCustomerColumns);
            this.Controls.Add(this.cbCustomerLayer);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblSubsidiaries);
            this.Name = "ChooseGenerateWithCustomersOptions";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ChooseGenerateWithCustomersOptions_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ChooseGenerateWithCustomersOptions_ValidateStep);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.lblSubsidiaries, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.cbCustomerLayer, 0);
            this.Controls.SetChildIndex(this.lbCustomerColumns, 0);
            this.Controls.SetChildIndex(this.lbSubsidiaries, 0);
            this.Controls.SetChildIndex(this.ckbUseSubsidiary, 0);
            this.Controls.SetChildIndex(this.cbSubsidiaries, 0);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ComboBox cbSubsidiaries;
        private System.Windows.Forms.CheckBox ckbUseSubsidiary;
        private System.Windows.Forms.ListBox lbSubsidiaries;
        private System.Windows.Forms.ListBox lbCustomerColumns;
        private System.Windows.Forms.ComboBox cbCustomerLayer;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblSubsidiaries;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
