namespace SymeLor.GeoMarketing.Gui.ColorCombinations
{
    partial class AdjustColorRampControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdjustColorRampControl));
            this.colorDropdownButton3 = new ColorDropdownButton();
            this.colorDropdownButton2 = new ColorDropdownButton();
            this.colorDropdownButton1 = new ColorDropdownButton();
            this.SuspendLayout();
            // 
            // colorDropdownButton3
            // 
            this.colorDropdownButton3.DisplayText = GuiStrings.String1;
            resources.ApplyResources(this.colorDropdownButton3, "colorDropdownButton3");
            this.colorDropdownButton3.Name = "colorDropdownButton3";
            this.colorDropdownButton3.SelectedColor = System.Drawing.Color.White;
            // 
            // colorDropdownButton2
            // 
            this.colorDropdownButton2.DisplayText = GuiStrings.String1;
            resources.ApplyResources(this.colorDropdownButton2, "colorDropdownButton2");
            this.colorDropdownButton2.Name = "colorDropdownButton2";
            this.colorDropdownButton2.SelectedColor = System.Drawing.Color.White;
            // 
            // colorDropdownButton1
            // 
            this.colorDropdownButton1.DisplayText = GuiStrings.String1;
            resources.ApplyResources(this.colorDropdownButton1, "colorDropdownButton1");
            this.colorDropdownButton1.Name = "colorDropdownButton1";
            this.colorDropdownButton1.SelectedColor = System.Drawing.Color.White;
            // 
            // AdjustColorRampControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.colorDropdownButton3);
            this.Controls.Add(this.colorDropdownButton2);
            this.Controls.Add(this.colorDropdownButton1);
            this.Name = "AdjustColorRampControl";
            this.ResumeLayout(false);
        }

        private ColorDropdownButton colorDropdownButton3;
        private ColorDropdownButton colorDropdownButton2;
        private ColorDropdownButton colorDropdownButton1;
    }
}
