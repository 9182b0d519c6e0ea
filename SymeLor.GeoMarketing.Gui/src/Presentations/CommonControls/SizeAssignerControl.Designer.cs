namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    partial class SizeAssignerControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SizeAssignerControl));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            this.rbScaled = new System.Windows.Forms.RadioButton();
            this.rbEqual = new System.Windows.Forms.RadioButton();
            this.rbRangeDefined = new System.Windows.Forms.RadioButton();
            this.sizeScalerControl1 = new SizeScalerControl();
            this.btnClose = new Infragistics.Win.Misc.UltraButton();
            this.rbLayerDefined = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // rbScaled
            // 
            resources.ApplyResources(this.rbScaled, "rbScaled");
            this.rbScaled.Name = "rbScaled";
            this.rbScaled.TabStop = true;
            this.rbScaled.UseVisualStyleBackColor = true;
            // 
            // rbEqual
            // 
            resources.ApplyResources(this.rbEqual, "rbEqual");
            this.rbEqual.Name = "rbEqual";
            this.rbEqual.TabStop = true;
            this.rbEqual.UseVisualStyleBackColor = true;
            // 
            // rbRangeDefined
            // 
            resources.ApplyResources(this.rbRangeDefined, "rbRangeDefined");
            this.rbRangeDefined.Name = "rbRangeDefined";
            this.rbRangeDefined.TabStop = true;
            this.rbRangeDefined.UseVisualStyleBackColor = true;
            // 
            // sizeScalerControl1
            // 
            resources.ApplyResources(this.sizeScalerControl1, "sizeScalerControl1");
            this.sizeScalerControl1.Name = "sizeScalerControl1";
            this.sizeScalerControl1.OneSize = float.NaN;
            this.sizeScalerControl1.OneSizeMode = false;
            // 
            // btnClose
            // 
            this.btnClose.AcceptsFocus = false;
            resources.ApplyResources(this.btnClose, "btnClose");
            appearance1.Image = resources.GetObject("appearance1.Image");
            appearance1.ImageHAlign = Infragistics.Win.HAlign.Center;
            appearance1.ImageVAlign = Infragistics.Win.VAlign.Middle;
            resources.ApplyResources(appearance1.FontData, "appearance1.FontData");
            resources.ApplyResources(appearance1, "appearance1");
            appearance1.ForceApplyResources = "FontData|";
            this.btnClose.Appearance = appearance1;
            this.btnClose.ButtonStyle = Infragistics.Win.UIElementButtonStyle.Borderless;
            this.btnClose.Name = "btnClose";
            this.btnClose.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
            this.btnClose.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // rbLayerDefined
            // 
            resources.ApplyResources(this.rbLayerDefined, "rbLayerDefined");
            this.rbLayerDefined.Name = "rbLayerDefined";
            this.rbLayerDefined.TabStop = true;
            this.rbLayerDefined.UseVisualStyleBackColor = true;
            // 
            // SizeAssignerControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.rbLayerDefined);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.sizeScalerControl1);
            this.Controls.Add(this.rbScaled);
            this.Controls.Add(this.rbEqual);
            this.Controls.Add(this.rbRangeDefined);
            this.Name = "SizeAssignerControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.RadioButton rbRangeDefined;
        private System.Windows.Forms.RadioButton rbEqual;
        private System.Windows.Forms.RadioButton rbScaled;
        private SizeScalerControl sizeScalerControl1;
        private Infragistics.Win.Misc.UltraButton btnClose;
        private System.Windows.Forms.RadioButton rbLayerDefined;
    }
}
