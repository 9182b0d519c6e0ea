namespace SymeLor.GeoMarketing.Gui.Wizard
{
    partial class RoutingParameters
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RoutingParameters));
            this.lOptimizedDistance = new System.Windows.Forms.Label();
            this.cbOptimizedDistance = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cbAll = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.clbRoutingProvider = new System.Windows.Forms.CheckedListBox();
            this.label3 = new System.Windows.Forms.Label();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.cbSpeedProfile = new System.Windows.Forms.ComboBox();
            this.lSpeedProfile = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // lOptimizedDistance
            // 
            resources.ApplyResources(this.lOptimizedDistance, "lOptimizedDistance");
            this.lOptimizedDistance.Name = "lOptimizedDistance";
            // 
            // cbOptimizedDistance
            // 
            this.cbOptimizedDistance.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbOptimizedDistance.FormattingEnabled = true;
            resources.ApplyResources(this.cbOptimizedDistance, "cbOptimizedDistance");
            this.cbOptimizedDistance.Name = "cbOptimizedDistance";
            this.cbOptimizedDistance.SelectedIndexChanged += new System.EventHandler(this.cbOptimizedDistance_SelectedIndexChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cbAll);
            this.panel1.Controls.Add(this.label7);
            this.panel1.Controls.Add(this.clbRoutingProvider);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // cbAll
            // 
            resources.ApplyResources(this.cbAll, "cbAll");
            this.cbAll.Name = "cbAll";
            this.cbAll.UseVisualStyleBackColor = true;
            this.cbAll.CheckedChanged += new System.EventHandler(this.cbAll_CheckedChanged);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // clbRoutingProvider
            // 
            this.clbRoutingProvider.CheckOnClick = true;
            this.clbRoutingProvider.FormattingEnabled = true;
            this.clbRoutingProvider.Items.AddRange(new object[] {
            resources.GetString("clbRoutingProvider.Items"),
            resources.GetString("clbRoutingProvider.Items1"),
            resources.GetString("clbRoutingProvider.Items2")});
            resources.ApplyResources(this.clbRoutingProvider, "clbRoutingProvider");
            this.clbRoutingProvider.Name = "clbRoutingProvider";
            this.clbRoutingProvider.SelectedIndexChanged += new System.EventHandler(this.clbRoutingProvider_SelectedIndexChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // numericUpDown1
            // 
            resources.ApplyResources(this.numericUpDown1, "numericUpDown1");
            this.numericUpDown1.Maximum = new decimal(new int[] {
            999999999,
            0,
            0,
            0});
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.label4);
            this.panel2.Controls.Add(this.panel3);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // panel3
            // 
            this.panel3.BackgroundImage = global::SymeLor.GeoMarketing.Gui.IconResources.information_16;
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // cbSpeedProfile
            // 
            this.cbSpeedProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSpeedProfile.FormattingEnabled = true;
            resources.ApplyResources(this.cbSpeedProfile, "cbSpeedProfile");
            this.cbSpeedProfile.Name = "cbSpeedProfile";
            // 
            // lSpeedProfile
            // 
            resources.ApplyResources(this.lSpeedProfile, "lSpeedProfile");
            this.lSpeedProfile.Name = "lSpeedProfile";
            // 
            // RoutingParameters
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lSpeedProfile);
            this.Controls.Add(this.cbSpeedProfile);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.numericUpDown1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lOptimizedDistance);
            this.Controls.Add(this.cbOptimizedDistance);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Logo = SymeLor.GeoMarketing.Gui.IconResources.graph_triangle_64;
            this.Name = "RoutingParameters";
            this.StepDescription = "Wählen Sie die Berechnungsart und die dazugehörenden Parameter aus.";
            this.StepTitle = "Wie sollen die Werte berechnet werden?";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.RoutingParameters_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.RoutingParameters_ValidateStep);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.panel2, 0);
            this.Controls.SetChildIndex(this.cbOptimizedDistance, 0);
            this.Controls.SetChildIndex(this.lOptimizedDistance, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.numericUpDown1, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.cbSpeedProfile, 0);
            this.Controls.SetChildIndex(this.lSpeedProfile, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lOptimizedDistance;
        private System.Windows.Forms.ComboBox cbOptimizedDistance;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox cbAll;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckedListBox clbRoutingProvider;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.ComboBox cbSpeedProfile;
        private System.Windows.Forms.Label lSpeedProfile;
    }
}
