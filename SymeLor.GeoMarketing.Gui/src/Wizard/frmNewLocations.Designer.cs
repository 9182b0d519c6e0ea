namespace SymeLor.GeoMarketing.Gui.Wizard
{
    partial class frmNewLocations
    {
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.GroupBox grbSeparator;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label lNewAddress;
        private System.Windows.Forms.TextBox tbPostcode;
        private System.Windows.Forms.TextBox tbCity;
        private System.Windows.Forms.TextBox tbStreet;
        private System.Windows.Forms.NumericUpDown nudAttraction;
        private System.Windows.Forms.Button bAdd;
        private System.Windows.Forms.Button bRemove;
        private System.Windows.Forms.TextBox tbName;
        private System.Windows.Forms.Label lAttractivity;
        private System.Windows.Forms.Label lName;
        private System.Windows.Forms.CheckedListBox chkNewLocations;
        private System.Windows.Forms.CheckBox chkSelectAll;
        private System.Windows.Forms.Button bRelocate;
        private System.Windows.Forms.ToolTip toolTip1;

        private global::System.ComponentModel.IContainer components;

        #region Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmNewLocations));
            this.panel4 = new System.Windows.Forms.Panel();
            this.grbSeparator = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.lNewAddress = new System.Windows.Forms.Label();
            this.tbPostcode = new System.Windows.Forms.TextBox();
            this.tbCity = new System.Windows.Forms.TextBox();
            this.tbStreet = new System.Windows.Forms.TextBox();
            this.nudAttraction = new System.Windows.Forms.NumericUpDown();
            this.bAdd = new System.Windows.Forms.Button();
            this.bRemove = new System.Windows.Forms.Button();
            this.tbName = new System.Windows.Forms.TextBox();
            this.lAttractivity = new System.Windows.Forms.Label();
            this.lName = new System.Windows.Forms.Label();
            this.chkNewLocations = new System.Windows.Forms.CheckedListBox();
            this.chkSelectAll = new System.Windows.Forms.CheckBox();
            this.bRelocate = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudAttraction)).BeginInit();
            this.SuspendLayout();
            // 
            // panel4
            // 
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Controls.Add(this.grbSeparator);
            this.panel4.Controls.Add(this.btnCancel);
            this.panel4.Controls.Add(this.btnOK);
            this.panel4.Name = "panel4";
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
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // lNewAddress
            // 
            resources.ApplyResources(this.lNewAddress, "lNewAddress");
            this.lNewAddress.Name = "lNewAddress";
            // 
            // tbPostcode
            // 
            resources.ApplyResources(this.tbPostcode, "tbPostcode");
            this.tbPostcode.Name = "tbPostcode";
            // 
            // tbCity
            // 
            resources.ApplyResources(this.tbCity, "tbCity");
            this.tbCity.Name = "tbCity";
            // 
            // tbStreet
            // 
            resources.ApplyResources(this.tbStreet, "tbStreet");
            this.tbStreet.Name = "tbStreet";
            // 
            // nudAttraction
            // 
            this.nudAttraction.DecimalPlaces = 1;
            resources.ApplyResources(this.nudAttraction, "nudAttraction");
            this.nudAttraction.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.nudAttraction.Name = "nudAttraction";
            this.toolTip1.SetToolTip(this.nudAttraction, resources.GetString("nudAttraction.ToolTip"));
            this.nudAttraction.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // bAdd
            // 
            resources.ApplyResources(this.bAdd, "bAdd");
            this.bAdd.Name = "bAdd";
            this.toolTip1.SetToolTip(this.bAdd, resources.GetString("bAdd.ToolTip"));
            this.bAdd.UseVisualStyleBackColor = true;
            this.bAdd.Click += new System.EventHandler(this.bAdd_Click);
            // 
            // bRemove
            // 
            resources.ApplyResources(this.bRemove, "bRemove");
            this.bRemove.Name = "bRemove";
            this.toolTip1.SetToolTip(this.bRemove, resources.GetString("bRemove.ToolTip"));
            this.bRemove.UseVisualStyleBackColor = true;
            this.bRemove.Click += new System.EventHandler(this.bRemoveLocations_Click);
            // 
            // tbName
            // 
            resources.ApplyResources(this.tbName, "tbName");
            this.tbName.Name = "tbName";
            // 
            // lAttractivity
            // 
            resources.ApplyResources(this.lAttractivity, "lAttractivity");
            this.lAttractivity.Name = "lAttractivity";
            // 
            // lName
            // 
            resources.ApplyResources(this.lName, "lName");
            this.lName.Name = "lName";
            // 
            // chkNewLocations
            // 
            this.chkNewLocations.FormattingEnabled = true;
            resources.ApplyResources(this.chkNewLocations, "chkNewLocations");
            this.chkNewLocations.Name = "chkNewLocations";
            this.chkNewLocations.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.chkNewLocations_ItemCheck);
            // 
            // chkSelectAll
            // 
            resources.ApplyResources(this.chkSelectAll, "chkSelectAll");
            this.chkSelectAll.Name = "chkSelectAll";
            this.chkSelectAll.UseVisualStyleBackColor = true;
            this.chkSelectAll.CheckedChanged += new System.EventHandler(this.chkSelectAll_CheckedChanged);
            // 
            // bRelocate
            // 
            resources.ApplyResources(this.bRelocate, "bRelocate");
            this.bRelocate.Name = "bRelocate";
            this.toolTip1.SetToolTip(this.bRelocate, resources.GetString("bRelocate.ToolTip"));
            this.bRelocate.UseVisualStyleBackColor = true;
            this.bRelocate.Click += new System.EventHandler(this.bRelocate_Click);
            // 
            // frmNewLocations
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.bRelocate);
            this.Controls.Add(this.chkSelectAll);
            this.Controls.Add(this.chkNewLocations);
            this.Controls.Add(this.lName);
            this.Controls.Add(this.tbName);
            this.Controls.Add(this.bRemove);
            this.Controls.Add(this.bAdd);
            this.Controls.Add(this.nudAttraction);
            this.Controls.Add(this.tbStreet);
            this.Controls.Add(this.tbCity);
            this.Controls.Add(this.tbPostcode);
            this.Controls.Add(this.lAttractivity);
            this.Controls.Add(this.lNewAddress);
            this.Controls.Add(this.panel4);
            this.Name = "frmNewLocations";
            this.panel4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nudAttraction)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
