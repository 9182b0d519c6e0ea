namespace SymeLor.GeoMarketing.Gui
{
    partial class ForeBackColorSelector
    {
        private System.ComponentModel.IContainer components = null;

        private Infragistics.Win.Misc.UltraButton ultraButton1;
        private Infragistics.Win.Misc.UltraButton ultraButton2;
        private Infragistics.Win.Misc.UltraPopupControlContainer ultraPopupControlContainer1;
        private SymeLor.GeoMarketing.Gui.Properties.ColorControl colorControl1;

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
            this.components = new System.ComponentModel.Container();
            this.ultraButton1 = new Infragistics.Win.Misc.UltraButton();
            this.ultraButton2 = new Infragistics.Win.Misc.UltraButton();
            this.ultraPopupControlContainer1 = new Infragistics.Win.Misc.UltraPopupControlContainer(this.components);
            this.colorControl1 = new SymeLor.GeoMarketing.Gui.Properties.ColorControl();
            this.SuspendLayout();
            // 
            // ultraButton1
            // 
            this.ultraButton1.BackColorInternal = System.Drawing.Color.White;
            this.ultraButton1.ButtonStyle = Infragistics.Win.UIElementButtonStyle.FlatBorderless;
            this.ultraButton1.Location = new System.Drawing.Point(8, 8);
            this.ultraButton1.Name = "ultraButton1";
            this.ultraButton1.ShowFocusRect = false;
            this.ultraButton1.ShowOutline = false;
            this.ultraButton1.Size = new System.Drawing.Size(20, 20);
            this.ultraButton1.TabIndex = 1;
            this.ultraButton1.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            this.ultraButton1.Paint += new System.Windows.Forms.PaintEventHandler(this.ultraButton1_Paint);
            this.ultraButton1.MouseEnter += new System.EventHandler(this.ultraButton1_MouseEnter);
            this.ultraButton1.MouseLeave += new System.EventHandler(this.ultraButton1_MouseLeave);
            this.ultraButton1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.button_up);
            // 
            // ultraButton2
            // 
            this.ultraButton2.BackColorInternal = System.Drawing.Color.DimGray;
            this.ultraButton2.ButtonStyle = Infragistics.Win.UIElementButtonStyle.FlatBorderless;
            this.ultraButton2.Location = new System.Drawing.Point(0, 0);
            this.ultraButton2.Name = "ultraButton2";
            this.ultraButton2.ShowFocusRect = false;
            this.ultraButton2.ShowOutline = false;
            this.ultraButton2.Size = new System.Drawing.Size(20, 20);
            this.ultraButton2.TabIndex = 0;
            this.ultraButton2.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            this.ultraButton2.Paint += new System.Windows.Forms.PaintEventHandler(this.ultraButton2_Paint);
            this.ultraButton2.MouseEnter += new System.EventHandler(this.ultraButton2_MouseEnter);
            this.ultraButton2.MouseLeave += new System.EventHandler(this.ultraButton2_MouseLeave);
            this.ultraButton2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.button_up);
            // 
            // ultraPopupControlContainer1
            // 
            this.ultraPopupControlContainer1.PopupControl = this.colorControl1;
            // 
            // colorControl1
            // 
            this.colorControl1.AutoScroll = true;
            this.colorControl1.BackColor = System.Drawing.SystemColors.Control;
            this.colorControl1.ButtonSize = 14;
            this.colorControl1.Location = new System.Drawing.Point(0, 24);
            this.colorControl1.Name = "colorControl1";
            this.colorControl1.SelectedColor = System.Drawing.Color.White;
            this.colorControl1.ShowSelected = true;
            this.colorControl1.Size = new System.Drawing.Size(241, 320);
            this.colorControl1.TabIndex = 2;
            this.colorControl1.Visible = false;
            this.colorControl1.ColorSelected += new System.EventHandler(this.colorControl1_ColorSelected);
            // 
            // ForeBackColorSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.colorControl1);
            this.Controls.Add(this.ultraButton2);
            this.Controls.Add(this.ultraButton1);
            this.Name = "ForeBackColorSelector";
            this.Size = new System.Drawing.Size(32, 32);
            this.Load += new System.EventHandler(this.ForeBackColorSelector_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
