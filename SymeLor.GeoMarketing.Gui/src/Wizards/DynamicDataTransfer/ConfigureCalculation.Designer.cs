namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer
{
    partial class ConfigureCalculation
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureCalculation));
            this.rbStreetPoints = new System.Windows.Forms.RadioButton();
            this.lblLengthUnit = new System.Windows.Forms.Label();
            this.lblDescription = new System.Windows.Forms.Label();
            this.rbNextLoc = new System.Windows.Forms.RadioButton();
            this.rbHierarchy = new System.Windows.Forms.RadioButton();
            this.rbContainingObject = new System.Windows.Forms.RadioButton();
            this.rbDistributeData = new System.Windows.Forms.RadioButton();
            this.rbMatch = new System.Windows.Forms.RadioButton();
            this.tbMaxDistance = new System.Windows.Forms.TextBox();
            this.ckbMaxDistance = new System.Windows.Forms.CheckBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // rbStreetPoints
            // 
            resources.ApplyResources(this.rbStreetPoints, "rbStreetPoints");
            this.rbStreetPoints.Name = "rbStreetPoints";
            this.rbStreetPoints.TabStop = true;
            this.rbStreetPoints.UseVisualStyleBackColor = true;
            this.rbStreetPoints.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // lblLengthUnit
            // 
            resources.ApplyResources(this.lblLengthUnit, "lblLengthUnit");
            this.lblLengthUnit.Name = "lblLengthUnit";
            // 
            // lblDescription
            // 
            resources.ApplyResources(this.lblDescription, "lblDescription");
            this.lblDescription.BackColor = System.Drawing.Color.White;
            this.lblDescription.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblDescription.Name = "lblDescription";
            // 
            // rbNextLoc
            // 
            resources.ApplyResources(this.rbNextLoc, "rbNextLoc");
            this.rbNextLoc.Name = "rbNextLoc";
            this.rbNextLoc.TabStop = true;
            this.rbNextLoc.UseVisualStyleBackColor = true;
            this.rbNextLoc.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbHierarchy
            // 
            resources.ApplyResources(this.rbHierarchy, "rbHierarchy");
            this.rbHierarchy.Name = "rbHierarchy";
            this.rbHierarchy.TabStop = true;
            this.rbHierarchy.UseVisualStyleBackColor = true;
            this.rbHierarchy.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbContainingObject
            // 
            resources.ApplyResources(this.rbContainingObject, "rbContainingObject");
            this.rbContainingObject.Name = "rbContainingObject";
            this.rbContainingObject.TabStop = true;
            this.rbContainingObject.UseVisualStyleBackColor = true;
            this.rbContainingObject.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbDistributeData
            // 
            resources.ApplyResources(this.rbDistributeData, "rbDistributeData");
            this.rbDistributeData.Name = "rbDistributeData";
            this.rbDistributeData.TabStop = true;
            this.rbDistributeData.UseVisualStyleBackColor = true;
            this.rbDistributeData.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbMatch
            // 
            resources.ApplyResources(this.rbMatch, "rbMatch");
            this.rbMatch.Name = "rbMatch";
            this.rbMatch.TabStop = true;
            this.rbMatch.UseVisualStyleBackColor = true;
            this.rbMatch.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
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
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.BackgroundImage = IconResources.information_32;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // ConfigureCalculation
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.rbStreetPoints);
            this.Controls.Add(this.lblLengthUnit);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.rbNextLoc);
            this.Controls.Add(this.rbHierarchy);
            this.Controls.Add(this.rbContainingObject);
            this.Controls.Add(this.rbDistributeData);
            this.Controls.Add(this.rbMatch);
            this.Controls.Add(this.tbMaxDistance);
            this.Controls.Add(this.ckbMaxDistance);
            this.Name = "ConfigureCalculation";
            this.StepDescription = "Wählen Sie einen Ziellayer aus. Danach können Sie die Methode wählen, nach der die Daten verteilt werden sollen.";
            this.StepTitle = "Wohin sollen die Daten transferiert werden?";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.DynamicWizard.ShowStepEventHandler(this.ConfigureCalculation_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ConfigureCalculation_ValidateStep);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.RadioButton rbStreetPoints;
        private System.Windows.Forms.Label lblLengthUnit;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.RadioButton rbNextLoc;
        private System.Windows.Forms.RadioButton rbHierarchy;
        private System.Windows.Forms.RadioButton rbContainingObject;
        private System.Windows.Forms.RadioButton rbDistributeData;
        private System.Windows.Forms.RadioButton rbMatch;
        private System.Windows.Forms.TextBox tbMaxDistance;
        private System.Windows.Forms.CheckBox ckbMaxDistance;
        private System.Windows.Forms.PictureBox pictureBox1;
    }
}
