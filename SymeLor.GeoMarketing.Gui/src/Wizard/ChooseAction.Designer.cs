using SymeLor.GeoMarketing.Gui.Properties;


namespace SymeLor.GeoMarketing.Gui.Wizard
{
  partial class ChooseAction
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseAction));
      this.rbText = new System.Windows.Forms.RadioButton();
      this.rbGraphic = new System.Windows.Forms.RadioButton();
      this.rbHtml = new System.Windows.Forms.RadioButton();
      this.lblDescription = new System.Windows.Forms.Label();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.label1 = new System.Windows.Forms.Label();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.SuspendLayout();
      // 
      // Description
      // 
      resources.ApplyResources(this.Description, "Description");
      // 
      // rbText
      // 
      resources.ApplyResources(this.rbText, "rbText");
      this.rbText.Name = "rbText";
      this.rbText.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
      // 
      // rbGraphic
      // 
      this.rbGraphic.Checked = true;
      resources.ApplyResources(this.rbGraphic, "rbGraphic");
      this.rbGraphic.Name = "rbGraphic";
      this.rbGraphic.TabStop = true;
      this.rbGraphic.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
      // 
      // rbHtml
      // 
      resources.ApplyResources(this.rbHtml, "rbHtml");
      this.rbHtml.Name = "rbHtml";
      this.rbHtml.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
      // 
      // lblDescription
      // 
      resources.ApplyResources(this.lblDescription, "lblDescription");
      this.lblDescription.Name = "lblDescription";
      // 
      // pictureBox1
      // 
      this.pictureBox1.Image = global::SymeLor.GeoMarketing.Gui.IconResources.information_24;
      resources.ApplyResources(this.pictureBox1, "pictureBox1");
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.TabStop = false;
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // ChooseAction
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.label1);
      this.Controls.Add(this.pictureBox1);
      this.Controls.Add(this.lblDescription);
      this.Controls.Add(this.rbHtml);
      this.Controls.Add(this.rbGraphic);
      this.Controls.Add(this.rbText);
      this.Logo = ((System.Drawing.Image)(resources.GetObject("$this.Logo")));
      this.Name = "ChooseAction";
      this.NextStep = "ExportFinished";
      this.SideBarLogo = ((System.Drawing.Image)(resources.GetObject("$this.SideBarLogo")));
      this.StepDescription = "Willkommen im Export-Assistenten!";
      this.StepTitle = "Was wollen Sie tun?";
      this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ChooseAction_ShowStep);
      this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ChooseAction_ValidateStep);
      this.Controls.SetChildIndex(this.rbText, 0);
      this.Controls.SetChildIndex(this.Description, 0);
      this.Controls.SetChildIndex(this.rbGraphic, 0);
      this.Controls.SetChildIndex(this.rbHtml, 0);
      this.Controls.SetChildIndex(this.lblDescription, 0);
      this.Controls.SetChildIndex(this.pictureBox1, 0);
      this.Controls.SetChildIndex(this.label1, 0);
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.RadioButton rbText;
    private System.Windows.Forms.RadioButton rbGraphic;
    private System.Windows.Forms.RadioButton rbHtml;
    private System.Windows.Forms.Label lblDescription;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.Label label1;
  }
}
