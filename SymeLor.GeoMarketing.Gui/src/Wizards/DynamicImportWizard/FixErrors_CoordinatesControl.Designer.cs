namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    partial class FixErrors_CoordinatesControl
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FixErrors_CoordinatesControl));
            this.grpCoordinates = new System.Windows.Forms.GroupBox();
            this.ultraButton1 = new Infragistics.Win.Misc.UltraButton();
            this.btnGeocodeLocation = new Infragistics.Win.Misc.UltraButton();
            this.grpCoordinates.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpCoordinates
            // 
            resources.ApplyResources(this.grpCoordinates, "grpCoordinates");
            this.grpCoordinates.BackColor = System.Drawing.Color.White;
            this.grpCoordinates.Controls.Add(this.ultraButton1);
            this.grpCoordinates.Controls.Add(this.btnGeocodeLocation);
            this.grpCoordinates.Name = "grpCoordinates";
            this.grpCoordinates.TabStop = false;
            // 
            // ultraButton1
            // 
            resources.ApplyResources(this.ultraButton1, "ultraButton1");
            this.ultraButton1.ButtonStyle = (Infragistics.Win.UIElementButtonStyle)22;
            this.ultraButton1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ultraButton1.Name = "ultraButton1";
            this.ultraButton1.Click += new System.EventHandler(this.ultraButton1_Click);
            // 
            // btnGeocodeLocation
            // 
            resources.ApplyResources(this.btnGeocodeLocation, "btnGeocodeLocation");
            this.btnGeocodeLocation.ButtonStyle = (Infragistics.Win.UIElementButtonStyle)14;
            this.btnGeocodeLocation.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnGeocodeLocation.Name = "btnGeocodeLocation";
            // 
            // FixErrors_CoordinatesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grpCoordinates);
            this.Name = "FixErrors_CoordinatesControl";
            this.grpCoordinates.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox grpCoordinates;
        private Infragistics.Win.Misc.UltraButton btnGeocodeLocation;
        private Infragistics.Win.Misc.UltraButton ultraButton1;
    }
}
