namespace SymeLor.GeoMarketing.Gui.Presentations
{
    internal partial class LayoutLegendContentIndividualHeaderControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LayoutLegendContentIndividualHeaderControl));
            this.cbFont = new System.Windows.Forms.ComboBox();
            this.tbFreeText = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // cbFont
            // 
            resources.ApplyResources(this.cbFont, "cbFont");
            this.cbFont.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFont.FormattingEnabled = true;
            this.cbFont.Items.AddRange(new object[] {
            resources.GetString("cbFont.Items"),
            resources.GetString("cbFont.Items1"),
            resources.GetString("cbFont.Items2"),
            resources.GetString("cbFont.Items3"),
            resources.GetString("cbFont.Items4")});
            this.cbFont.Name = "cbFont";
            // 
            // tbFreeText
            // 
            resources.ApplyResources(this.tbFreeText, "tbFreeText");
            this.tbFreeText.Name = "tbFreeText";
            // 
            // LayoutLegendContentIndividualHeaderControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cbFont);
            this.Controls.Add(this.tbFreeText);
            this.Name = "LayoutLegendContentIndividualHeaderControl";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox cbFont;
        private System.Windows.Forms.TextBox tbFreeText;
    }
}
