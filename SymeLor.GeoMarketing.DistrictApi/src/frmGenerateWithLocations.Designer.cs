using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.DistrictApi 
{
	internal partial class frmGenerateWithLocations 
	{

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) 
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Designer code
		private void InitializeComponent() 
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGenerateWithLocations));
			this.lbSubsidiaries = new System.Windows.Forms.ListBox();
			this.lbCustomerColumns = new System.Windows.Forms.ListBox();
			this.cbCustomerLayer = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.ckbUseSubsidiary = new System.Windows.Forms.CheckBox();
			this.cbSubsidiaries = new System.Windows.Forms.ComboBox();
			this.lblSubsidiaries = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.ckbUseInfrastructure = new System.Windows.Forms.CheckBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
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
			// ckbUseSubsidiary
			// 
			resources.ApplyResources(this.ckbUseSubsidiary, "ckbUseSubsidiary");
			this.ckbUseSubsidiary.Name = "ckbUseSubsidiary";
			this.ckbUseSubsidiary.UseVisualStyleBackColor = true;
			this.ckbUseSubsidiary.CheckedChanged += new System.EventHandler(this.ckbUseSubsidiary_CheckedChanged);
			// 
			// cbSubsidiaries
			// 
			this.cbSubsidiaries.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cbSubsidiaries, "cbSubsidiaries");
			this.cbSubsidiaries.Name = "cbSubsidiaries";
			this.cbSubsidiaries.SelectedIndexChanged += new System.EventHandler(this.cbSubsidiaries_SelectedIndexChanged);
			// 
			// lblSubsidiaries
			// 
			resources.ApplyResources(this.lblSubsidiaries, "lblSubsidiaries");
			this.lblSubsidiaries.Name = "lblSubsidiaries";
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Name = "btnOK";
			// 
			// ckbUseInfrastructure
			// 
			resources.ApplyResources(this.ckbUseInfrastructure, "ckbUseInfrastructure");
			this.ckbUseInfrastructure.Name = "ckbUseInfrastructure";
			this.ckbUseInfrastructure.UseVisualStyleBackColor = true;
			// 
			// frmGenerateWithLocations
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.ckbUseInfrastructure);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.cbSubsidiaries);
			this.Controls.Add(this.ckbUseSubsidiary);
			this.Controls.Add(this.lbSubsidiaries);
			this.Controls.Add(this.lbCustomerColumns);
			this.Controls.Add(this.cbCustomerLayer);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lblSubsidiaries);
			this.Name = "frmGenerateWithLocations";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

        #endregion

        #region Members

        public SymeLor.GeoMarketing.Api.MapLayer CustomerLayer
        {
            get
            {
                return (SymeLor.GeoMarketing.Api.MapLayer)cbCustomerLayer.SelectedItem;
            }
        }

        public SymeLor.GeoMarketing.Api.MapLayer SubsidiariesLayer
        {
            get
            {
                if (ckbUseSubsidiary.Checked)
                {
                    return (SymeLor.GeoMarketing.Api.MapLayer)cbSubsidiaries.SelectedItem;
                }
                else
                {
                    return null;
                }
            }
        }

        public SymeLor.GeoMarketing.Api.Column CustomerColumn
        {
            get
            {
                return (SymeLor.GeoMarketing.Api.Column)lbCustomerColumns.SelectedItem;
            }
        }

        public SymeLor.GeoMarketing.Api.Column SubsidiariesColumn
        {
            get
            {
                return (SymeLor.GeoMarketing.Api.Column)lbSubsidiaries.SelectedItem;
            }

        }
        public bool UseInfrastructure
        {
            get
            {
                return ckbUseInfrastructure.Checked;
            }

        }
        #endregion

        #region Private members

        private System.ComponentModel.IContainer components = null;


        private ListBox lbSubsidiaries;
        private ListBox lbCustomerColumns;
        private ComboBox cbCustomerLayer;
        private Label label3;
        private Label label1;
        private CheckBox ckbUseSubsidiary;
        private ComboBox cbSubsidiaries;
        private Label lblSubsidiaries;
        private Button btnCancel;
        private Button btnOK;
        private CheckBox ckbUseInfrastructure;
        private ToolTip toolTip1;

        #endregion
       
    }
}
