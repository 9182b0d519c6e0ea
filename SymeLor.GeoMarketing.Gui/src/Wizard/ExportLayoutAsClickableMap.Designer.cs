namespace SymeLor.GeoMarketing.Gui.Wizard
{
    partial class ExportLayoutAsClickableMap
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox tbWidth;
        private System.Windows.Forms.TextBox tbHeight;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tbFilename;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.RadioButton rbCenter;
        private System.Windows.Forms.RadioButton rbRight;
        private System.Windows.Forms.RadioButton rbLeft;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox cbLayouts;
        private System.Windows.Forms.Label label6;

        private bool _Initialized;
        private System.Windows.Forms.Button btnChooseFilename;
        private System.Windows.Forms.ToolTip toolTip1;
        private SymeLor.GeoMarketing.Api.Layout _Layout;

        /// <summary> 
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportLayoutAsClickableMap));
            this.tbWidth = new System.Windows.Forms.TextBox();
            this.tbHeight = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.btnChooseFilename = new System.Windows.Forms.Button();
            this.tbFilename = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.rbCenter = new System.Windows.Forms.RadioButton();
            this.rbRight = new System.Windows.Forms.RadioButton();
            this.rbLeft = new System.Windows.Forms.RadioButton();
            this.label9 = new System.Windows.Forms.Label();
            this.cbLayouts = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // tbWidth
            // 
            resources.ApplyResources(this.tbWidth, "tbWidth");
            this.tbWidth.Name = "tbWidth";
            // 
            // tbHeight
            // 
            resources.ApplyResources(this.tbHeight, "tbHeight");
            this.tbHeight.Name = "tbHeight";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // btnChooseFilename
            // 
            resources.ApplyResources(this.btnChooseFilename, "btnChooseFilename");
            this.btnChooseFilename.Name = "btnChooseFilename";
            this.btnChooseFilename.Click += new System.EventHandler(this.btnChooseFilename_Click);
            // 
            // tbFilename
            // 
            this.tbFilename.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.tbFilename, "tbFilename");
            this.tbFilename.Name = "tbFilename";
            this.tbFilename.ReadOnly = true;
            this.tbFilename.TextChanged += new System.EventHandler(this.tbFilename_TextChanged);
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // rbCenter
            // 
            resources.ApplyResources(this.rbCenter, "rbCenter");
            this.rbCenter.Name = "rbCenter";
            // 
            // rbRight
            // 
            resources.ApplyResources(this.rbRight, "rbRight");
            this.rbRight.Name = "rbRight";
            // 
            // rbLeft
            // 
            this.rbLeft.Checked = true;
            resources.ApplyResources(this.rbLeft, "rbLeft");
            this.rbLeft.Name = "rbLeft";
            this.rbLeft.TabStop = true;
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // cbLayouts
            // 
            this.cbLayouts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLayouts.Items.AddRange(new object[] {
            resources.GetString("cbLayouts.Items"),
            resources.GetString("cbLayouts.Items1"),
            resources.GetString("cbLayouts.Items2"),
            resources.GetString("cbLayouts.Items3"),
            resources.GetString("cbLayouts.Items4")});
            resources.ApplyResources(this.cbLayouts, "cbLayouts");
            this.cbLayouts.Name = "cbLayouts";
            this.cbLayouts.SelectedIndexChanged += new System.EventHandler(this.cbLayouts_SelectedIndexChanged);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // ExportLayoutAsClickableMap
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.rbRight);
            this.Controls.Add(this.rbCenter);
            this.Controls.Add(this.rbLeft);
            this.Controls.Add(this.cbLayouts);
            this.Controls.Add(this.btnChooseFilename);
            this.Controls.Add(this.tbFilename);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.tbHeight);
            this.Controls.Add(this.tbWidth);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Logo = ((System.Drawing.Image)(resources.GetObject("$this.Logo")));
            this.Name = "ExportLayoutAsClickableMap";
            this.NextStep = "ConfigurateClickActions";
            this.PreviousStep = "ChooseAction";
            this.StepDescription = "Wählen Sie das Layout und einen Namen für die HTML-Datei.";
            this.StepTitle = "Wie soll das erstellte HTML-Dokument aussehen?";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ExportLayoutAsClickableMap_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ExportLayoutAsClickableMap_ValidateStep);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.label8, 0);
            this.Controls.SetChildIndex(this.label9, 0);
            this.Controls.SetChildIndex(this.label6, 0);
            this.Controls.SetChildIndex(this.tbWidth, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.tbHeight, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.label5, 0);
            this.Controls.SetChildIndex(this.tbFilename, 0);
            this.Controls.SetChildIndex(this.btnChooseFilename, 0);
            this.Controls.SetChildIndex(this.cbLayouts, 0);
            this.Controls.SetChildIndex(this.rbLeft, 0);
            this.Controls.SetChildIndex(this.rbCenter, 0);
            this.Controls.SetChildIndex(this.rbRight, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
