/*
 * Provides a small perspective editor for a map: three scroll bars set rotation, tilt and
 * tilt-axis angles, and a picture box shows a grid drawn through the resulting transformation. The
 * angle properties and the scroll-bar ValueChanged handlers both convert degrees to negated
 * radians and write them into one shared Transformation, and the Paint handler reads it back.
 * Listeners are told of a change only when a scroll ends, not on every intermediate value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
  internal class MapPerspectiveControl : UserControl
  {
    #region Private Fields
    /// <summary>
    /// Handlers receive the angle in degrees, as returned by the matching property getter.
    /// </summary>
    public delegate void MapPerspectiveChangedEventHandler(float NewValue);
    public event MapPerspectiveChangedEventHandler RotationChanged;
    public event MapPerspectiveChangedEventHandler TiltChanged;
    public event MapPerspectiveChangedEventHandler TiltAxisChanged;
    /// <summary>
    /// Written by the angle setters and ValueChanged handlers, and read by the Paint handler for
    /// every grid point.
    /// </summary>
    private Shared.Transformation _Transformation;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Panel panel1;
    private Infragistics.Win.UltraWinScrollBar.UltraScrollBar scrollBarRotation;
    private System.Windows.Forms.Panel panel2;
    private Infragistics.Win.UltraWinScrollBar.UltraScrollBar scrollBarTiltAxis;
    private System.Windows.Forms.Panel panel3;
    private Infragistics.Win.UltraWinScrollBar.UltraScrollBar scrollBarTilt;
    private System.Windows.Forms.ToolTip toolTip1;
    private System.Windows.Forms.PictureBox pictureBox1;
    #endregion

    #region  Private Methods
    /// <summary>
    /// Reduces the integer part modulo 360, keeps the fraction and sign, then multiplies by pi/180.
    /// For example, 370.5 gives remainder 10 plus 0.5, so 10.5 degrees, about 0.1833 radians;
    /// -370.5 gives -10.5 degrees.
    /// </summary>
    private float ToBogenmass(float grad)
    {

      int intQuoziehnt;
      float fQuoziehnt = grad - (int)grad;
      // The out value is the remainder, not the quotient, so this reduction keeps the angle within
      // one turn.
      Math.DivRem((int)grad, 360, out intQuoziehnt);

      float fWinkel = intQuoziehnt + fQuoziehnt;
      float fBogenmass = fWinkel * 0.017453292f;

      return fBogenmass;
    }

    #endregion

    #region Constructor
    public MapPerspectiveControl()
		{
			InitializeComponent();

			this.pictureBox1.Paint += new PaintEventHandler(this.eh_pictureBox1_Paint);
			this.scrollBarRotation.ValueChanged += new EventHandler(this.eh_scrollBarRotation_ValueChanged);
      this.scrollBarRotation.Scroll += new ScrollEventHandler(this.eh_scrollBarRotation_Scroll);
      this.scrollBarTilt.ValueChanged += new EventHandler(this.eh_scrollBarTilt_ValueChanged);
      this.scrollBarTilt.Scroll += new ScrollEventHandler(this.eh_scrollBarTilt_Scroll);
      this.scrollBarTiltAxis.ValueChanged += new EventHandler(this.eh_scrollBarTiltAxis_ValueChanged);
      this.scrollBarTiltAxis.Scroll += new ScrollEventHandler(this.eh_scrollBarTiltAxis_Scroll);

			// Uses the picture box's client size, so the component must be initialized before
			// this; with the 100x60 box this is (-50,-30) and p2 is (50,30).
			Point p1 = new Point(-1 * this.pictureBox1.ClientSize.Width / 2, -1 * this.pictureBox1.ClientSize.Height / 2);
			Point p2 = new Point(this.pictureBox1.ClientSize.Width / 2, this.pictureBox1.ClientSize.Height / 2);

			_Transformation = new Shared.Transformation(p1, 1, 1, 0, 0, 0, p2, 100);
		}
    #endregion

    #region Properties

    protected override Size DefaultSize
    {
      get
      {
        return new Size(131, 79);
      }
    }
    /// <summary>
    /// The getter always reports DefaultSize and the setter discards the value.
    /// </summary>
    new public Size Size
    {
      get
      {
        return DefaultSize;
      }
      set
      { 
      }
    }

    new public bool Enabled
    {
      get { return base.Enabled; }

      set
      {
        // Acts only on a real change; the repaint switches the grid between black/red and light
        // gray.
        if (base.Enabled != value)
        {
          this.scrollBarRotation.Enabled = value;
          this.scrollBarTilt.Enabled = value;
          this.scrollBarTiltAxis.Enabled = value;

          base.Enabled = value;

          this.pictureBox1.Refresh();
        }
      }
    }

    public float RotationAngle
    {
      get
      {
        return this.scrollBarRotation.Value;
      }
      set
      {
        // The scroll bar keeps whole degrees, while the transformation on the next line gets the
        // unrounded value.
        this.scrollBarRotation.Value = (int)Math.Round(value);
        this._Transformation.RotationAngle = -1 * ToBogenmass(value);
      }
    }

    public float TiltAngle
    {
      get
      {
        return 90 - this.scrollBarTilt.Value;
      }
      set
      {
        // The tilt bar is stored inverted: a tilt of 30 puts the bar at 60, and the getter returns
        // 90 - 60 = 30.
        this.scrollBarTilt.Value = (int)Math.Round(90 - value);
        this._Transformation.TiltAngle = -1 * ToBogenmass(value);
      }
    }

    public float TiltAxisAngle
    {
      get
      {
        return 360 - this.scrollBarTiltAxis.Value;
      }
      set
      {
        // Also inverted: a tilt-axis angle of 45 puts the bar at 315.
        this.scrollBarTiltAxis.Value = (int)Math.Round(360 - value);
        this._Transformation.TiltAxisAngle = -1 * ToBogenmass(value);
      }
    }
    #endregion

    #region Ereignishandler
    private void eh_scrollBarRotation_ValueChanged(object sender, System.EventArgs e)
    {
      try
      {
        this._Transformation.RotationAngle = -1 * ToBogenmass(this.scrollBarRotation.Value);
        this.pictureBox1.Refresh();
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }
    private void eh_scrollBarTilt_ValueChanged(object sender, System.EventArgs e)
    {
      try
      {
        // Reverses the inversion done by the TiltAngle setter before converting, so both paths
        // give the transformation the same angle.
        this._Transformation.TiltAngle = -1 * ToBogenmass(90 - this.scrollBarTilt.Value);
        this.pictureBox1.Refresh();
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }
    private void eh_scrollBarTiltAxis_ValueChanged(object sender, System.EventArgs e)
    {
      try
      {
        this._Transformation.TiltAxisAngle = -1 * ToBogenmass(360 - this.scrollBarTiltAxis.Value);
        this.pictureBox1.Refresh();
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// Dragging repaints through ValueChanged, but RotationChanged fires only once, at EndScroll.
    /// </summary>
    private void eh_scrollBarRotation_Scroll(object sender, ScrollEventArgs e)
    {
      try
      {
        if ((e.Type == ScrollEventType.EndScroll) && (this.RotationChanged != null))
        {
          this.RotationChanged(this.RotationAngle);

        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void eh_scrollBarTilt_Scroll(object sender, ScrollEventArgs e)
    {
      try
      {
        if ((e.Type == ScrollEventType.EndScroll) && (this.TiltChanged != null))
        {
          this.TiltChanged(this.TiltAngle);
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void eh_scrollBarTiltAxis_Scroll(object sender, ScrollEventArgs e)
    {
      try
      {
        if ((e.Type == ScrollEventType.EndScroll) && (this.TiltAxisChanged != null))
        {
          this.TiltAxisChanged(this.TiltAxisAngle);
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// Draws an 8-row by 12-column grid with 5-pixel spacing in untransformed coordinates from
    /// (20,10) to (75,45), passing each end point through ApplyForward before drawing.
    /// </summary>
    private void eh_pictureBox1_Paint(object sender, PaintEventArgs e)
    {
      try
      {
        int left = 20;
        int top = 10;
        int raster = 5;
        int anzCol = 12;
        int anzRow = 8;

        Point p1, p2, p1Trans, p2Trans;
        Pen pen = null;

        p1 = new Point(left, top);
        // (12 - 1) * 5 + 20 = 75 is the right edge of every horizontal line.
        p2 = new Point((anzCol - 1) * raster + left, top);
        p1Trans = _Transformation.ApplyForward(p1);
        p2Trans = _Transformation.ApplyForward(p2);
        for (int iRow = 1; iRow <= anzRow; iRow++)
        {
          // The last horizontal row is drawn in red while enabled, marking one edge of the grid.
          if (iRow == anzRow)
          {
            pen = (this.Enabled == true) ? Pens.Red : Pens.LightGray;
            e.Graphics.DrawLine(pen, p1Trans, p2Trans);
          }
          else
          {
            pen = (this.Enabled == true) ? Pens.Black : Pens.LightGray;
            e.Graphics.DrawLine(pen, p1Trans, p2Trans);
          }
          p1.Y += raster;
          p2.Y += raster;
          p1Trans = _Transformation.ApplyForward(p1);
          p2Trans = _Transformation.ApplyForward(p2);
        }
        p1.X = left;
        p1.Y = top;
        p2.X = left;
        // (8 - 1) * 5 + 10 = 45 is the bottom of every vertical line.
        p2.Y = (anzRow - 1) * raster + top;
        p1Trans = _Transformation.ApplyForward(p1);
        p2Trans = _Transformation.ApplyForward(p2);

        for (int iCol = 1; iCol <= anzCol; iCol++)
        {
          pen = (this.Enabled == true) ? Pens.Black : Pens.LightGray;
          e.Graphics.DrawLine(pen, p1Trans, p2Trans);
          p1.X += raster;
          p2.X += raster;
          p1Trans = _Transformation.ApplyForward(p1);
          p2Trans = _Transformation.ApplyForward(p2);
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }
    #endregion

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Places the tilt bar at the left, the tilt-axis bar at the right and the rotation bar under
    /// the picture box; the Maximum values of 90 and 360 and the LargeChange of 1 set the step and
    /// range that the angle properties map from.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      Infragistics.Win.UltraWinScrollBar.ScrollBarLook scrollBarLook1 = new Infragistics.Win.UltraWinScrollBar.ScrollBarLook();
      Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
      Infragistics.Win.UltraWinScrollBar.ScrollBarLook scrollBarLook2 = new Infragistics.Win.UltraWinScrollBar.ScrollBarLook();
      Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
      Infragistics.Win.UltraWinScrollBar.ScrollBarLook scrollBarLook3 = new Infragistics.Win.UltraWinScrollBar.ScrollBarLook();
      Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.panel1 = new System.Windows.Forms.Panel();
      this.scrollBarRotation = new Infragistics.Win.UltraWinScrollBar.UltraScrollBar();
      this.panel2 = new System.Windows.Forms.Panel();
      this.scrollBarTiltAxis = new Infragistics.Win.UltraWinScrollBar.UltraScrollBar();
      this.panel3 = new System.Windows.Forms.Panel();
      this.scrollBarTilt = new Infragistics.Win.UltraWinScrollBar.UltraScrollBar();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.panel1.SuspendLayout();
      this.panel2.SuspendLayout();
      this.panel3.SuspendLayout();
      this.SuspendLayout();
      // 
      // pictureBox1
      // 
      this.pictureBox1.BackColor = System.Drawing.SystemColors.Control;
      this.pictureBox1.Location = new System.Drawing.Point(15, 4);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new System.Drawing.Size(100, 60);
      this.pictureBox1.TabIndex = 13;
      this.pictureBox1.TabStop = false;
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.scrollBarRotation);
      this.panel1.Location = new System.Drawing.Point(15, 65);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(101, 13);
      this.panel1.TabIndex = 20;
      // 
      // scrollBarRotation
      // 
      this.scrollBarRotation.Location = new System.Drawing.Point(0, 0);
      this.scrollBarRotation.Name = "scrollBarRotation";
      this.scrollBarRotation.NonAutoSize = new System.Drawing.Size(100, 12);
      this.scrollBarRotation.ScrollBarInfo.ButtonStyle = Infragistics.Win.UIElementButtonStyle.Button;
      this.scrollBarRotation.ScrollBarInfo.Enabled = true;
      this.scrollBarRotation.ScrollBarInfo.LargeChange = 1;
      this.scrollBarRotation.ScrollBarInfo.Maximum = 360;
      scrollBarLook1.ScrollBarArrowStyle = Infragistics.Win.UltraWinScrollBar.ScrollBarArrowStyle.None;
      appearance1.BackColor = System.Drawing.SystemColors.Control;
      appearance1.BackColor2 = System.Drawing.SystemColors.ControlLightLight;
      appearance1.BackGradientStyle = Infragistics.Win.GradientStyle.Circular;
      scrollBarLook1.TrackAppearance = appearance1;
      this.scrollBarRotation.ScrollBarInfo.ScrollBarLook = scrollBarLook1;
      this.scrollBarRotation.ScrollBarInfo.SetFocusOnClick = true;
      this.scrollBarRotation.Size = new System.Drawing.Size(100, 12);
      this.scrollBarRotation.TabIndex = 0;
      // 
      // panel2
      // 
      this.panel2.Controls.Add(this.scrollBarTiltAxis);
      this.panel2.Location = new System.Drawing.Point(117, 4);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(13, 61);
      this.panel2.TabIndex = 21;
      // 
      // scrollBarTiltAxis
      // 
      this.scrollBarTiltAxis.Location = new System.Drawing.Point(0, 0);
      this.scrollBarTiltAxis.Name = "scrollBarTiltAxis";
      this.scrollBarTiltAxis.NonAutoSize = new System.Drawing.Size(12, 60);
      this.scrollBarTiltAxis.ScrollBarInfo.ButtonStyle = Infragistics.Win.UIElementButtonStyle.Button;
      this.scrollBarTiltAxis.ScrollBarInfo.Enabled = true;
      this.scrollBarTiltAxis.ScrollBarInfo.LargeChange = 1;
      this.scrollBarTiltAxis.ScrollBarInfo.Maximum = 360;
      this.scrollBarTiltAxis.ScrollBarInfo.Orientation = System.Windows.Forms.Orientation.Vertical;
      scrollBarLook2.ScrollBarArrowStyle = Infragistics.Win.UltraWinScrollBar.ScrollBarArrowStyle.None;
      appearance2.BackColor = System.Drawing.SystemColors.Control;
      appearance2.BackColor2 = System.Drawing.SystemColors.ControlLightLight;
      appearance2.BackGradientStyle = Infragistics.Win.GradientStyle.Circular;
      scrollBarLook2.TrackAppearance = appearance2;
      this.scrollBarTiltAxis.ScrollBarInfo.ScrollBarLook = scrollBarLook2;
      this.scrollBarTiltAxis.ScrollBarInfo.SetFocusOnClick = true;
      this.scrollBarTiltAxis.Size = new System.Drawing.Size(12, 60);
      this.scrollBarTiltAxis.TabIndex = 0;
      // 
      // panel3
      // 
      this.panel3.Controls.Add(this.scrollBarTilt);
      this.panel3.Location = new System.Drawing.Point(1, 2);
      this.panel3.Name = "panel3";
      this.panel3.Size = new System.Drawing.Size(13, 61);
      this.panel3.TabIndex = 22;
      // 
      // scrollBarTilt
      // 
      this.scrollBarTilt.Location = new System.Drawing.Point(0, 0);
      this.scrollBarTilt.Name = "scrollBarTilt";
      this.scrollBarTilt.NonAutoSize = new System.Drawing.Size(12, 60);
      this.scrollBarTilt.ScrollBarInfo.ButtonStyle = Infragistics.Win.UIElementButtonStyle.Button;
      this.scrollBarTilt.ScrollBarInfo.Enabled = true;
      this.scrollBarTilt.ScrollBarInfo.LargeChange = 1;
      this.scrollBarTilt.ScrollBarInfo.Maximum = 90;
      this.scrollBarTilt.ScrollBarInfo.Orientation = System.Windows.Forms.Orientation.Vertical;
      scrollBarLook3.ScrollBarArrowStyle = Infragistics.Win.UltraWinScrollBar.ScrollBarArrowStyle.None;
      appearance3.BackColor = System.Drawing.SystemColors.Control;
      appearance3.BackColor2 = System.Drawing.SystemColors.ControlLightLight;
      appearance3.BackGradientStyle = Infragistics.Win.GradientStyle.Circular;
      scrollBarLook3.TrackAppearance = appearance3;
      this.scrollBarTilt.ScrollBarInfo.ScrollBarLook = scrollBarLook3;
      this.scrollBarTilt.ScrollBarInfo.SetFocusOnClick = true;
      this.scrollBarTilt.Size = new System.Drawing.Size(12, 60);
      this.scrollBarTilt.TabIndex = 0;
      // 
      // MapPerspectiveControl
      // 
      this.BackColor = System.Drawing.SystemColors.Control;
      this.Controls.Add(this.panel3);
      this.Controls.Add(this.panel2);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.pictureBox1);
      this.Name = "MapPerspectiveControl";
      this.Size = new System.Drawing.Size(131, 79);
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.panel1.ResumeLayout(false);
      this.panel2.ResumeLayout(false);
      this.panel3.ResumeLayout(false);
      this.ResumeLayout(false);
    }
  }
}
