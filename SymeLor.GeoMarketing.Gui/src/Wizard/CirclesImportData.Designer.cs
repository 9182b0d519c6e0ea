namespace SymeLor.GeoMarketing.Gui.Wizard
{
    partial class CirclesImportData
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CirclesImportData));
            this.cbImportSourceLayer = new System.Windows.Forms.ComboBox();
            this.ckbImportData = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.checkedListBox1 = new System.Windows.Forms.CheckedListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbAll = new System.Windows.Forms.CheckBox();
            this.ckbLinked = new System.Windows.Forms.CheckBox();
            this.pnlDistribution = new System.Windows.Forms.Panel();
            this.rbInfrastructure = new System.Windows.Forms.RadioButton();
            this.rbArea = new System.Windows.Forms.RadioButton();
            this.pnlDistribution.SuspendLayout();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // cbImportSourceLayer
            // 
            this.cbImportSourceLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbImportSourceLayer, "cbImportSourceLayer");
            this.cbImportSourceLayer.Name = "cbImportSourceLayer";
            this.cbImportSourceLayer.Sorted = true;
            this.cbImportSourceLayer.SelectedIndexChanged += new System.EventHandler(this.cbImportSourceLayer_SelectedIndexChanged);
            // 
            // ckbImportData
            // 
            resources.ApplyResources(this.ckbImportData, "ckbImportData");
            this.ckbImportData.Name = "ckbImportData";
            this.ckbImportData.UseVisualStyleBackColor = true;
            this.ckbImportData.CheckedChanged += new System.EventHandler(this.ckbImportData_CheckedChanged);
            // 
            // checkedListBox1
            // 
            this.checkedListBox1.CheckOnClick = true;
            this.checkedListBox1.FormattingEnabled = true;
            resources.ApplyResources(this.checkedListBox1, "checkedListBox1");
            this.checkedListBox1.Name = "checkedListBox1";
            this.checkedListBox1.SelectedIndexChanged += new System.EventHandler(this.checkedListBox1_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cbAll
            // 
            resources.ApplyResources(this.cbAll, "cbAll");
            this.cbAll.Name = "cbAll";
            this.cbAll.UseVisualStyleBackColor = true;
            this.cbAll.CheckedChanged += new System.EventHandler(this.cbAll_CheckedChanged);
            // 
            // ckbLinked
            // 
            resources.ApplyResources(this.ckbLinked, "ckbLinked");
            this.ckbLinked.Checked = true;
            this.ckbLinked.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbLinked.Name = "ckbLinked";
            this.ckbLinked.UseVisualStyleBackColor = true;
            this.ckbLinked.CheckedChanged += new System.EventHandler(this.ckbLinked_CheckedChanged);
            // 
            // pnlDistribution
            // 
            this.pnlDistribution.Controls.Add(this.rbInfrastructure);
            this.pnlDistribution.Controls.Add(this.rbArea);
            resources.ApplyResources(this.pnlDistribution, "pnlDistribution");
            this.pnlDistribution.Name = "pnlDistribution";
            // 
            // rbInfrastructure
            // 
            resources.ApplyResources(this.rbInfrastructure, "rbInfrastructure");
            this.rbInfrastructure.Name = "rbInfrastructure";
            this.rbInfrastructure.UseVisualStyleBackColor = true;
            // 
            // rbArea
            // 
            resources.ApplyResources(this.rbArea, "rbArea");
            this.rbArea.Checked = true;
            this.rbArea.Name = "rbArea";
            this.rbArea.TabStop = true;
            this.rbArea.UseVisualStyleBackColor = true;
            // 
            // CirclesImportData
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlDistribution);
            this.Controls.Add(this.ckbLinked);
            this.Controls.Add(this.checkedListBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ckbImportData);
            this.Controls.Add(this.cbImportSourceLayer);
            this.Controls.Add(this.cbAll);
            this.Name = "CirclesImportData";
            this.NextStep = "CreateCirclesFinished";
            this.PreviousStep = "ChooseCircleRadius";
            this.StepDescription = "Wählen Sie einen Datenlayer und die zu übertragenden Spalten aus.";
            this.StepTitle = "Sollen Daten in den Kreiselayer übernommen werden?";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.CirclesImportData_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.CirclesImportData_ValidateStep);
            this.Controls.SetChildIndex(this.cbAll, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.cbImportSourceLayer, 0);
            this.Controls.SetChildIndex(this.ckbImportData, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.checkedListBox1, 0);
            this.Controls.SetChildIndex(this.ckbLinked, 0);
            this.Controls.SetChildIndex(this.pnlDistribution, 0);
            this.pnlDistribution.ResumeLayout(false);
            this.pnlDistribution.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.ComboBox cbImportSourceLayer;
        private System.Windows.Forms.CheckBox ckbImportData;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.CheckedListBox checkedListBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox cbAll;
        private System.Windows.Forms.CheckBox ckbLinked;
        private System.Windows.Forms.Panel pnlDistribution;
        private System.Windows.Forms.RadioButton rbArea;
        private System.Windows.Forms.RadioButton rbInfrastructure;
    }
}
