namespace SymeLor.GeoMarketing.Gui.ColorCombinations
{
    internal partial class frmTransparency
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTransparency));
            this.scAlpha = new SymeLor.GeoMarketing.RegioControls.SliderControl();
            this.tbTransparency = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // scAlpha
            // 
            this.scAlpha.BackColor = System.Drawing.Color.White;
            this.scAlpha.Border3DSide = System.Windows.Forms.Border3DSide.All;
            this.scAlpha.Border3DStyle = System.Windows.Forms.Border3DStyle.Flat;
            resources.ApplyResources(this.scAlpha, "scAlpha");
            this.scAlpha.Maximum = 255;
            this.scAlpha.Minimum = 0;
            this.scAlpha.Name = "scAlpha";
            this.scAlpha.ShowToolTips = false;
            this.scAlpha.TickCount = 11;
            this.scAlpha.ToolTipSuffix = ToolbarCustomizerStrings.AccessibleName_RibbonCaption;
            this.scAlpha.Value = 0;
            // 
            // tbTransparency
            // 
            resources.ApplyResources(this.tbTransparency, "tbTransparency");
            this.tbTransparency.Name = "tbTransparency";
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmTransparency
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.scAlpha);
            this.Controls.Add(this.tbTransparency);
            this.Name = "frmTransparency";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private SymeLor.GeoMarketing.RegioControls.SliderControl scAlpha;
        private System.Windows.Forms.TextBox tbTransparency;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
    }
}
