/*
 * An 80 by 64 user control that shows a 3 by 3 grid of image buttons, one for each
 * ContentAlignment value. Clicking a button raises AlignmentChanged with that button's value. The
 * constructor first builds the layout in InitializeComponent and then wires each button's Click to
 * its own handler in InitListeners. Each handler calls the subscribers synchronously and passes
 * any exception they throw to GuiTools.HandleUnexpectedException. The control keeps no selected
 * alignment of its own and only reports clicks.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace SymeLor.GeoMarketing.Gui
{
  class TextAlignmentControl : System.Windows.Forms.UserControl
  {

    /// <summary>
    /// Bordered panel the same size as the control, holding all nine buttons.
    /// </summary>
    private System.Windows.Forms.Panel panel1;
    /// <summary>
    /// Buttons are named by row and then column. Inside panel1 the columns sit at x 5, 29 and 53
    /// and the rows at y 8, 26 and 42, each button 16 by 16.
    /// </summary>
    private Infragistics.Win.Misc.UltraButton btnBottomRight;
    private Infragistics.Win.Misc.UltraButton btnBottomCenter;
    private Infragistics.Win.Misc.UltraButton btnMiddleRight;
    private Infragistics.Win.Misc.UltraButton btnMiddleCenter;
    private Infragistics.Win.Misc.UltraButton btnTopRight;
    private Infragistics.Win.Misc.UltraButton btnTopCenter;
    private Infragistics.Win.Misc.UltraButton btnBottomLeft;
    private Infragistics.Win.Misc.UltraButton btnTopLeft;
    private Infragistics.Win.Misc.UltraButton btnMiddleLeft;
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    /// <summary>
    /// Receives the alignment of the clicked button; for example, the button in the middle row and
    /// right column passes MiddleRight.
    /// </summary>
    public delegate void AlignmentChangedHandler(ContentAlignment NewValue);
    /// <summary>
    /// Null while nobody subscribes; raised on the thread that handles the button's Click.
    /// </summary>
    public event AlignmentChangedHandler AlignmentChanged;

    public TextAlignmentControl()
    {
      InitializeComponent();

      // Must come after InitializeComponent, because the buttons are null until then and
      // subscribing to their Click would throw NullReferenceException.
      InitListeners();
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // The null check matters because InitializeComponent never assigns components, so only the
      // base disposal runs here.
      if (disposing && components != null) components.Dispose();
      base.Dispose(disposing);
    }

    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.panel1 = new System.Windows.Forms.Panel();
      this.btnBottomRight = new Infragistics.Win.Misc.UltraButton();
      this.btnBottomCenter = new Infragistics.Win.Misc.UltraButton();
      this.btnMiddleRight = new Infragistics.Win.Misc.UltraButton();
      this.btnMiddleCenter = new Infragistics.Win.Misc.UltraButton();
      this.btnTopRight = new Infragistics.Win.Misc.UltraButton();
      this.btnTopCenter = new Infragistics.Win.Misc.UltraButton();
      this.btnBottomLeft = new Infragistics.Win.Misc.UltraButton();
      this.btnTopLeft = new Infragistics.Win.Misc.UltraButton();
      this.btnMiddleLeft = new Infragistics.Win.Misc.UltraButton();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // panel1
      // 
      this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
      this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.panel1.Controls.Add(this.btnBottomRight);
      this.panel1.Controls.Add(this.btnBottomCenter);
      this.panel1.Controls.Add(this.btnMiddleRight);
      this.panel1.Controls.Add(this.btnMiddleCenter);
      this.panel1.Controls.Add(this.btnTopRight);
      this.panel1.Controls.Add(this.btnTopCenter);
      this.panel1.Controls.Add(this.btnBottomLeft);
      this.panel1.Controls.Add(this.btnTopLeft);
      this.panel1.Controls.Add(this.btnMiddleLeft);
      this.panel1.Location = new System.Drawing.Point(0, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(80, 64);
      this.panel1.TabIndex = 10;
      // 
      // btnBottomRight
      // 
      this.btnBottomRight.Appearance.Image = IconResources.text_align_right_bottom_16;
      this.btnBottomRight.ButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsVistaButton;
      this.btnBottomRight.ImageTransparentColor = System.Drawing.Color.Teal;
      this.btnBottomRight.Location = new System.Drawing.Point(53, 42);
      this.btnBottomRight.Name = "btnBottomRight";
      this.btnBottomRight.ShowFocusRect = false;
      this.btnBottomRight.ShowOutline = false;
      this.btnBottomRight.Size = new System.Drawing.Size(16, 16);
      this.btnBottomRight.TabIndex = 26;
      this.btnBottomRight.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
      // 
      // btnBottomCenter
      // 
      this.btnBottomCenter.Appearance.Image = IconResources.text_align_center_bottom_16;
      this.btnBottomCenter.ButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsVistaButton;
      this.btnBottomCenter.ImageTransparentColor = System.Drawing.Color.Teal;
      this.btnBottomCenter.Location = new System.Drawing.Point(29, 42);
      this.btnBottomCenter.Name = "btnBottomCenter";
      this.btnBottomCenter.ShowFocusRect = false;
      this.btnBottomCenter.ShowOutline = false;
      this.btnBottomCenter.Size = new System.Drawing.Size(16, 16);
      this.btnBottomCenter.TabIndex = 25;
      this.btnBottomCenter.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
      // 
      // btnMiddleRight
      // 
      this.btnMiddleRight.Appearance.Image = IconResources.text_align_right_middle_16;
      this.btnMiddleRight.ButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsVistaButton;
      this.btnMiddleRight.ImageTransparentColor = System.Drawing.Color.Teal;
      this.btnMiddleRight.Location = new System.Drawing.Point(53, 26);
      this.btnMiddleRight.Name = "btnMiddleRight";
      this.btnMiddleRight.ShowFocusRect = false;
      this.btnMiddleRight.ShowOutline = false;
      this.btnMiddleRight.Size = new System.Drawing.Size(16, 16);
      this.btnMiddleRight.TabIndex = 24;
      this.btnMiddleRight.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
      // 
      // btnMiddleCenter
      // 
      this.btnMiddleCenter.Appearance.Image = IconResources.text_align_center_middle_16;
      this.btnMiddleCenter.ButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsVistaButton;
      this.btnMiddleCenter.ImageTransparentColor = System.Drawing.Color.Teal;
      this.btnMiddleCenter.Location = new System.Drawing.Point(29, 26);
      this.btnMiddleCenter.Name = "btnMiddleCenter";
      this.btnMiddleCenter.ShowFocusRect = false;
      this.btnMiddleCenter.ShowOutline = false;
      this.btnMiddleCenter.Size = new System.Drawing.Size(16, 16);
      this.btnMiddleCenter.TabIndex = 23;
      this.btnMiddleCenter.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
      // 
      // btnTopRight
      // 
      this.btnTopRight.Appearance.Image = IconResources.text_align_right_top_16;
      this.btnTopRight.ButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsVistaButton;
      this.btnTopRight.ImageTransparentColor = System.Drawing.Color.Teal;
      this.btnTopRight.Location = new System.Drawing.Point(53, 8);
      this.btnTopRight.Name = "btnTopRight";
      this.btnTopRight.ShowFocusRect = false;
      this.btnTopRight.ShowOutline = false;
      this.btnTopRight.Size = new System.Drawing.Size(16, 16);
      this.btnTopRight.TabIndex = 22;
      this.btnTopRight.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
      // 
      // btnTopCenter
      // 
      this.btnTopCenter.Appearance.Image = IconResources.text_align_center_top_16;
      this.btnTopCenter.ButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsVistaButton;
      this.btnTopCenter.ImageTransparentColor = System.Drawing.Color.Teal;
      this.btnTopCenter.Location = new System.Drawing.Point(29, 8);
      this.btnTopCenter.Name = "btnTopCenter";
      this.btnTopCenter.ShowFocusRect = false;
      this.btnTopCenter.ShowOutline = false;
      this.btnTopCenter.Size = new System.Drawing.Size(16, 16);
      this.btnTopCenter.TabIndex = 21;
      this.btnTopCenter.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
      // 
      // btnBottomLeft
      // 
      this.btnBottomLeft.Appearance.Image = IconResources.text_align_left_bottom_16;
      this.btnBottomLeft.ButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsVistaButton;
      this.btnBottomLeft.ImageTransparentColor = System.Drawing.Color.Teal;
      this.btnBottomLeft.Location = new System.Drawing.Point(5, 42);
      this.btnBottomLeft.Name = "btnBottomLeft";
      this.btnBottomLeft.ShowFocusRect = false;
      this.btnBottomLeft.ShowOutline = false;
      this.btnBottomLeft.Size = new System.Drawing.Size(16, 16);
      this.btnBottomLeft.TabIndex = 20;
      this.btnBottomLeft.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
      // 
      // btnTopLeft
      // 
      this.btnTopLeft.Appearance.Image = IconResources.text_align_left_top_16;
      this.btnTopLeft.ButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsVistaButton;
      this.btnTopLeft.ImageTransparentColor = System.Drawing.Color.Teal;
      this.btnTopLeft.Location = new System.Drawing.Point(5, 8);
      this.btnTopLeft.Name = "btnTopLeft";
      this.btnTopLeft.ShowFocusRect = false;
      this.btnTopLeft.ShowOutline = false;
      this.btnTopLeft.Size = new System.Drawing.Size(16, 16);
      this.btnTopLeft.TabIndex = 19;
      this.btnTopLeft.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
      // 
      // btnMiddleLeft
      // 
      this.btnMiddleLeft.Appearance.Image = IconResources.text_align_left_middle_16;
      this.btnMiddleLeft.ButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsVistaButton;
      this.btnMiddleLeft.ImageTransparentColor = System.Drawing.Color.Teal;
      this.btnMiddleLeft.Location = new System.Drawing.Point(5, 26);
      this.btnMiddleLeft.Name = "btnMiddleLeft";
      this.btnMiddleLeft.ShowFocusRect = false;
      this.btnMiddleLeft.ShowOutline = false;
      this.btnMiddleLeft.Size = new System.Drawing.Size(16, 16);
      this.btnMiddleLeft.TabIndex = 18;
      this.btnMiddleLeft.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
      this.btnMiddleLeft.Click += new System.EventHandler(this.btnMiddleLeft_Click_1);
      // 
      // TextAlignmentControl
      // 
      this.Controls.Add(this.panel1);
      this.Name = "TextAlignmentControl";
      this.Size = new System.Drawing.Size(80, 64);
      this.panel1.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Attaches exactly one handler per button; calling this a second time would raise
    /// AlignmentChanged twice for each click.
    /// </summary>
    private void InitListeners()
    {
      this.btnTopLeft.Click += new System.EventHandler(btnTopLeft_Click);
      this.btnTopCenter.Click += new System.EventHandler(btnTopCenter_Click);
      this.btnTopRight.Click += new System.EventHandler(btnTopRight_Click);
      this.btnMiddleLeft.Click += new System.EventHandler(btnMiddleLeft_Click);
      this.btnMiddleCenter.Click += new System.EventHandler(btnMiddleCenter_Click);
      this.btnMiddleRight.Click += new System.EventHandler(btnMiddleRight_Click);
      this.btnBottomLeft.Click += new System.EventHandler(btnBottomLeft_Click);
      this.btnBottomCenter.Click += new System.EventHandler(btnBottomCenter_Click);
      this.btnBottomRight.Click += new System.EventHandler(btnBottomRight_Click);
    }


    /// <summary>
    /// Raises TopLeft; the other eight handlers below follow the same pattern, each passing its own
    /// grid position.
    /// </summary>
    private void btnTopLeft_Click(object sender, System.EventArgs e)
    {
      try
      {
        // Skips raising when there are no subscribers, since invoking a null delegate would throw.
        if (AlignmentChanged != null)
        {
          AlignmentChanged(System.Drawing.ContentAlignment.TopLeft);
        }
      }
      catch (Exception ex)
      {
        // An exception thrown by a subscriber stops here instead of escaping the Click event, and
        // any later subscribers are not called.
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void btnTopCenter_Click(object sender, System.EventArgs e)
    {
      try
      {
        if (AlignmentChanged != null)
        {
          // Same pattern as the top-left handler, with TopCenter.
          AlignmentChanged(System.Drawing.ContentAlignment.TopCenter);
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }

    }

    private void btnTopRight_Click(object sender, System.EventArgs e)
    {
      try
      {
        if (AlignmentChanged != null)
        {
          // Same pattern, with TopRight, the button at x 53, y 8.
          AlignmentChanged(System.Drawing.ContentAlignment.TopRight);
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }

    }

    private void btnMiddleLeft_Click(object sender, System.EventArgs e)
    {
      try
      {
        if (AlignmentChanged != null)
        {
          // Same pattern, with MiddleLeft.
          AlignmentChanged(System.Drawing.ContentAlignment.MiddleLeft);
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void btnMiddleCenter_Click(object sender, System.EventArgs e)
    {
      try
      {
        if (AlignmentChanged != null)
        {
          // Same pattern, with MiddleCenter, the button at the center of the grid.
          AlignmentChanged(System.Drawing.ContentAlignment.MiddleCenter);
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }

    }

    private void btnMiddleRight_Click(object sender, System.EventArgs e)
    {
      try
      {
        if (AlignmentChanged != null)
        {
          // Same pattern, with MiddleRight.
          AlignmentChanged(System.Drawing.ContentAlignment.MiddleRight);
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }

    }

    private void btnBottomLeft_Click(object sender, System.EventArgs e)
    {
      try
      {
        if (AlignmentChanged != null)
        {
          // Same pattern, with BottomLeft.
          AlignmentChanged(System.Drawing.ContentAlignment.BottomLeft);
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }

    }

    private void btnBottomCenter_Click(object sender, System.EventArgs e)
    {
      try
      {
        if (AlignmentChanged != null)
        {
          // Same pattern, with BottomCenter.
          AlignmentChanged(System.Drawing.ContentAlignment.BottomCenter);
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }


    }

    private void btnBottomRight_Click(object sender, System.EventArgs e)
    {
      try
      {
        if (AlignmentChanged != null)
        {
          // Same pattern, with BottomRight, the button at x 53, y 42.
          AlignmentChanged(System.Drawing.ContentAlignment.BottomRight);
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }

    }




    private void btnMiddleLeft_Click_1(object sender, EventArgs e)
    {

    }

  }
}
