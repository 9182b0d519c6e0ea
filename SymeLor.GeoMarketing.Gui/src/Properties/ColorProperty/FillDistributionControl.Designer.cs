namespace SymeLor.GeoMarketing.Gui.Properties.ColorProperty
{
	partial class FillDistributionControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FillDistributionControl));
            this.cbNumberOfColors = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.scAlpha = new SymeLor.GeoMarketing.RegioControls.SliderControl();
            this.cbCombinations = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cbNumberOfColors
            // 
            resources.ApplyResources(this.cbNumberOfColors, "cbNumberOfColors");
            this.cbNumberOfColors.FormattingEnabled = true;
            this.cbNumberOfColors.Name = "cbNumberOfColors";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // scAlpha
            // 
            resources.ApplyResources(this.scAlpha, "scAlpha");
            this.scAlpha.BackColor = System.Drawing.Color.White;
            this.scAlpha.Border3DSide = System.Windows.Forms.Border3DSide.All;
            this.scAlpha.Border3DStyle = System.Windows.Forms.Border3DStyle.Flat;
            this.scAlpha.Maximum = 255;
            this.scAlpha.Minimum = 0;
            this.scAlpha.Name = "scAlpha";
            this.scAlpha.ShowToolTips = false;
            this.scAlpha.TickCount = 11;
            this.scAlpha.ToolTipSuffix = "";
            this.scAlpha.Value = 0;
            this.scAlpha.ValueChanged += new SymeLor.GeoMarketing.RegioControls.SliderControl.ValueChangedEventHandler(this.Handle_scAlpha_ValueChanged);
            // 
            // cbCombinations
            // 
            this.cbCombinations.AddToPaletteEntryAvailable = true;
            resources.ApplyResources(this.cbCombinations, "cbCombinations");
            this.cbCombinations.DisplayColorCount = 0;
            this.cbCombinations.DisplayMode = SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox.ListMode.All;
            this.cbCombinations.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cbCombinations.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCombinations.FormattingEnabled = true;
            this.cbCombinations.Name = "cbCombinations";
            this.cbCombinations.SelectedItem = null;
            this.cbCombinations.SelectedObject = null;
            this.cbCombinations.TransparencyChanged += new System.EventHandler(this.cbCombinations_TransparencyChanged);
            this.cbCombinations.SelectedIndexChanged += new System.EventHandler(this.cbCombinations_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // FillDistributionControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.scAlpha);
            this.Controls.Add(this.cbNumberOfColors);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbCombinations);
            this.Name = "FillDistributionControl";
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

        private System.Windows.Forms.ComboBox cbNumberOfColors;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox cbCombinations;
        private SymeLor.GeoMarketing.RegioControls.SliderControl scAlpha;
        private System.Windows.Forms.Label label1;
	}
}
