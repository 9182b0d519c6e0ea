namespace SymeLor.GeoMarketing.Gui.Wizard
{
    partial class ConfigureDataTransferCalculation
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureDataTransferCalculation));
            this.tbMaxDistance = new System.Windows.Forms.TextBox();
            this.ckbMaxDistance = new System.Windows.Forms.CheckBox();
            this.rbMatch = new System.Windows.Forms.RadioButton();
            this.rbDistributeData = new System.Windows.Forms.RadioButton();
            this.rbContainingObject = new System.Windows.Forms.RadioButton();
            this.rbHierarchy = new System.Windows.Forms.RadioButton();
            this.rbObjectsContained = new System.Windows.Forms.RadioButton();
            this.rbNextLoc = new System.Windows.Forms.RadioButton();
            this.lblDescription = new System.Windows.Forms.Label();
            this.lblLengthUnit = new System.Windows.Forms.Label();
            this.rbStreetPoints = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // tbMaxDistance
            // 
            resources.ApplyResources(this.tbMaxDistance, "tbMaxDistance");
            this.tbMaxDistance.Name = "tbMaxDistance";
            this.tbMaxDistance.TextChanged += new System.EventHandler(this.tbMaxDistance_TextChanged);
            // 
            // ckbMaxDistance
            // 
            resources.ApplyResources(this.ckbMaxDistance, "ckbMaxDistance");
            this.ckbMaxDistance.Name = "ckbMaxDistance";
            this.ckbMaxDistance.CheckedChanged += new System.EventHandler(this.ckbMaxDistance_CheckedChanged);
            // 
            // rbMatch
            // 
            resources.ApplyResources(this.rbMatch, "rbMatch");
            this.rbMatch.Name = "rbMatch";
            this.rbMatch.TabStop = true;
            this.rbMatch.UseVisualStyleBackColor = true;
            this.rbMatch.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbDistributeData
            // 
            resources.ApplyResources(this.rbDistributeData, "rbDistributeData");
            this.rbDistributeData.Name = "rbDistributeData";
            this.rbDistributeData.TabStop = true;
            this.rbDistributeData.UseVisualStyleBackColor = true;
            this.rbDistributeData.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbContainingObject
            // 
            resources.ApplyResources(this.rbContainingObject, "rbContainingObject");
            this.rbContainingObject.Name = "rbContainingObject";
            this.rbContainingObject.TabStop = true;
            this.rbContainingObject.UseVisualStyleBackColor = true;
            this.rbContainingObject.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbHierarchy
            // 
            resources.ApplyResources(this.rbHierarchy, "rbHierarchy");
            this.rbHierarchy.Name = "rbHierarchy";
            this.rbHierarchy.TabStop = true;
            this.rbHierarchy.UseVisualStyleBackColor = true;
            this.rbHierarchy.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbObjectsContained
            // 
            resources.ApplyResources(this.rbObjectsContained, "rbObjectsContained");
            this.rbObjectsContained.Name = "rbObjectsContained";
            this.rbObjectsContained.TabStop = true;
            this.rbObjectsContained.UseVisualStyleBackColor = true;
            this.rbObjectsContained.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbNextLoc
            // 
            resources.ApplyResources(this.rbNextLoc, "rbNextLoc");
            this.rbNextLoc.Name = "rbNextLoc";
            this.rbNextLoc.TabStop = true;
            this.rbNextLoc.UseVisualStyleBackColor = true;
            this.rbNextLoc.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // lblDescription
            // 
            resources.ApplyResources(this.lblDescription, "lblDescription");
            this.lblDescription.Name = "lblDescription";
            // 
            // lblLengthUnit
            // 
            resources.ApplyResources(this.lblLengthUnit, "lblLengthUnit");
            this.lblLengthUnit.Name = "lblLengthUnit";
            // 
            // rbStreetPoints
            // 
            resources.ApplyResources(this.rbStreetPoints, "rbStreetPoints");
            this.rbStreetPoints.Name = "rbStreetPoints";
            this.rbStreetPoints.TabStop = true;
            this.rbStreetPoints.UseVisualStyleBackColor = true;
            // 
            // ConfigureDataTransferCalculation
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.rbStreetPoints);
            this.Controls.Add(this.lblLengthUnit);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.rbNextLoc);
            this.Controls.Add(this.rbObjectsContained);
            this.Controls.Add(this.rbHierarchy);
            this.Controls.Add(this.rbContainingObject);
            this.Controls.Add(this.rbDistributeData);
            this.Controls.Add(this.rbMatch);
            this.Controls.Add(this.tbMaxDistance);
            this.Controls.Add(this.ckbMaxDistance);
            this.Name = "ConfigureDataTransferCalculation";
            this.NextStep = "MatchDataTransferColumns";
            this.PreviousStep = "ChooseDataTransferLayers";
            this.StepDescription = "Wählen Sie die Methode, mit der die Daten übertragen werden.";
            this.StepTitle = "Wie sollen die Daten zugeordnet werden?";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ConfigureDataTransferCalculation_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ConfigureDataTransferCalculation_ValidateStep);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.ckbMaxDistance, 0);
            this.Controls.SetChildIndex(this.tbMaxDistance, 0);
            this.Controls.SetChildIndex(this.rbMatch, 0);
            this.Controls.SetChildIndex(this.rbDistributeData, 0);
            this.Controls.SetChildIndex(this.rbContainingObject, 0);
            this.Controls.SetChildIndex(this.rbHierarchy, 0);
            this.Controls.SetChildIndex(this.rbObjectsContained, 0);
            this.Controls.SetChildIndex(this.rbNextLoc, 0);
            this.Controls.SetChildIndex(this.lblDescription, 0);
            this.Controls.SetChildIndex(this.lblLengthUnit, 0);
            this.Controls.SetChildIndex(this.rbStreetPoints, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.TextBox tbMaxDistance;
        private System.Windows.Forms.CheckBox ckbMaxDistance;
        private System.Windows.Forms.RadioButton rbMatch;
        private System.Windows.Forms.RadioButton rbDistributeData;
        private System.Windows.Forms.RadioButton rbContainingObject;
        private System.Windows.Forms.RadioButton rbHierarchy;
        private System.Windows.Forms.RadioButton rbObjectsContained;
        private System.Windows.Forms.RadioButton rbNextLoc;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.Label lblLengthUnit;
        private System.Windows.Forms.RadioButton rbStreetPoints;
    }
}
