namespace SymeLor.GeoMarketing.Gui.Wizard
{
  partial class BmpOptions
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BmpOptions));
      this.rbEightBit = new System.Windows.Forms.RadioButton();
      this.label1 = new System.Windows.Forms.Label();
      this.rb24Bit = new System.Windows.Forms.RadioButton();
      this.SuspendLayout();
      // 
      // rbEightBit
      // 
      resources.ApplyResources(this.rbEightBit, "rbEightBit");
      this.rbEightBit.Name = "rbEightBit";
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // rb24Bit
      // 
      this.rb24Bit.Checked = true;
      resources.ApplyResources(this.rb24Bit, "rb24Bit");
      this.rb24Bit.Name = "rb24Bit";
      this.rb24Bit.TabStop = true;
      // 
      // BmpOptions
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.rb24Bit);
      this.Controls.Add(this.rbEightBit);
      this.Controls.Add(this.label1);
      this.Name = "BmpOptions";
      this.ResumeLayout(false);
    }
    #endregion

    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.RadioButton rbEightBit;
    private System.Windows.Forms.RadioButton rb24Bit;
  }
}
