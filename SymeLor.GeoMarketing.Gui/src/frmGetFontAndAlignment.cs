/*
 * Shows a modal dialog that sets a font and a text alignment together, using a font control and
 * three alignment radio buttons. The caller passes the starting font and StringAlignment to Init.
 * Init hands the font to the font control and checks the matching button. After the dialog closes,
 * Font and Alignment read the choices back. Left maps to Near, Center to Center and Right to Far.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.Properties;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
  /// <summary>
  /// Zusatzdialog um Schriftart und Ausrichtung gleichzeitig einzustellen
  /// </summary>
  internal class frmGetFontAndAlignment : DefaultModalFormBase
  {
    #region Components and variables

    private System.ComponentModel.IContainer components;
    private SymeLor.GeoMarketing.Gui.Properties.FontControl fontControl1;
    private System.Windows.Forms.RadioButton rbAlignCenter;
    private System.Windows.Forms.RadioButton rbAlignRight;
    private System.Windows.Forms.RadioButton rbAlignLeft;
    private System.Windows.Forms.Button btnOk;
    private System.Windows.Forms.Button btnCancel;

    #endregion

    /// <summary>
    /// Konstruktor
    /// </summary>
    public frmGetFontAndAlignment()
    {
      InitializeComponent();
      initStrings();
    }
    /// <summary>
    /// muss aufgerufen werden um die schrift und ausrichtung zu setzen
    /// </summary>
    public void Init(RgFont font, StringAlignment alignment)
    {
      // The font is assigned before fontControl1.Init, so Init runs with the passed font.
      fontControl1.SelectedFont = font;
      fontControl1.Init();
      switch (alignment)
      {
        case StringAlignment.Near:
          rbAlignLeft.Checked = true;
          break;
        case StringAlignment.Far:
          rbAlignRight.Checked = true;

          break;
        case StringAlignment.Center:
          rbAlignCenter.Checked = true;
          break;
        // Any other alignment value leaves the radio buttons untouched. With none checked,
        // Alignment later falls back to Near.
        default:
          break;
      }
    }
    /// <summary>
    /// liefert den ausgewählten Schriftschnitt zurück
    /// </summary>
    public RgFont Font { get { return fontControl1.SelectedFont; } }

    /// <summary>
    /// liefert die Textausrichtung zurück
    /// </summary>
    public StringAlignment Alignment
    {
      get
      {
        if (rbAlignLeft.Checked)
          return StringAlignment.Near;
        if (rbAlignCenter.Checked)
          return StringAlignment.Center;
        if (rbAlignRight.Checked)
          return StringAlignment.Far;
        // This is reached only when no button is checked, for example when Init was never called,
        // so the result matches left alignment.
        return StringAlignment.Near;
      }
    }

    private void initStrings()
    {
      // These run after InitializeComponent, so they replace any button or title text that
      // ApplyResources set from the resources.
      btnOk.Text = GuiStrings.ButtonText_OK;
      btnCancel.Text = GuiStrings.ButtonText_Cancel;
      Text = GuiStrings.frmGetFontAndAlignment_Title;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null) 
        components.Dispose();
      
      base.Dispose(disposing);
    }
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGetFontAndAlignment));
      this.fontControl1 = new SymeLor.GeoMarketing.Gui.Properties.FontControl();
      this.btnOk = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.rbAlignCenter = new System.Windows.Forms.RadioButton();
      this.rbAlignRight = new System.Windows.Forms.RadioButton();
      this.rbAlignLeft = new System.Windows.Forms.RadioButton();
      this.SuspendLayout();
      // 
      // fontControl1
      // 
      this.fontControl1.EnableEffect = true;
      resources.ApplyResources(this.fontControl1, "fontControl1");
      this.fontControl1.Name = "fontControl1";
      this.fontControl1.SizeSelectionEnabled = true;
      // 
      // btnOk
      // 
      this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
      resources.ApplyResources(this.btnOk, "btnOk");
      this.btnOk.Name = "btnOk";
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      resources.ApplyResources(this.btnCancel, "btnCancel");
      this.btnCancel.Name = "btnCancel";
      // 
      // rbAlignCenter
      // 
      resources.ApplyResources(this.rbAlignCenter, "rbAlignCenter");
      this.rbAlignCenter.BackColor = System.Drawing.SystemColors.ControlLightLight;
      this.rbAlignCenter.BackgroundImage = global::SymeLor.GeoMarketing.Gui.IconResources.text_align_center_16;
      this.rbAlignCenter.Name = "rbAlignCenter";
      this.rbAlignCenter.TabStop = true;
      this.rbAlignCenter.UseVisualStyleBackColor = false;
      // 
      // rbAlignRight
      // 
      resources.ApplyResources(this.rbAlignRight, "rbAlignRight");
      this.rbAlignRight.BackColor = System.Drawing.SystemColors.ControlLightLight;
      this.rbAlignRight.BackgroundImage = global::SymeLor.GeoMarketing.Gui.IconResources.text_align_right_16;
      this.rbAlignRight.Name = "rbAlignRight";
      this.rbAlignRight.TabStop = true;
      this.rbAlignRight.UseVisualStyleBackColor = false;
      // 
      // rbAlignLeft
      // 
      resources.ApplyResources(this.rbAlignLeft, "rbAlignLeft");
      this.rbAlignLeft.BackColor = System.Drawing.SystemColors.ControlLightLight;
      this.rbAlignLeft.BackgroundImage = global::SymeLor.GeoMarketing.Gui.IconResources.text_align_left_16;
      this.rbAlignLeft.Name = "rbAlignLeft";
      this.rbAlignLeft.TabStop = true;
      this.rbAlignLeft.UseVisualStyleBackColor = false;
      // 
      // frmGetFontAndAlignment
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.btnOk);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.rbAlignCenter);
      this.Controls.Add(this.rbAlignRight);
      this.Controls.Add(this.rbAlignLeft);
      this.Controls.Add(this.fontControl1);
      this.Name = "frmGetFontAndAlignment";
      this.ResumeLayout(false);
    }
	}
}
