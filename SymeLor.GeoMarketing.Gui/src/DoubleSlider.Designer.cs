using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Drawable Double Slider
    /// </summary>
    public partial class DoubleSlider
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The side area that has no ticks
        /// </summary>
        const int TRACKBORDERSIDES = 10;

        /// <summary>
        /// the area at top that has no ticks
        /// </summary>
        const int TRACKBORDERTOP = 10;

        /// <summary>
        /// border between slider and track
        /// </summary>
        const int SLIDERBORDERTOP = 3;

        private System.Drawing.Image _SliderLeft;
        private System.Drawing.Image _SliderRight;
        private System.Drawing.Pen TrackPen1 = new System.Drawing.Pen(System.Drawing.Color.FromArgb(157, 156, 153));
        private System.Drawing.Pen TrackPen2 = new System.Drawing.Pen(System.Drawing.Color.FromArgb(242, 241, 233));
        private System.Drawing.Pen TrackPen3 = new System.Drawing.Pen(System.Drawing.Color.FromArgb(240, 237, 224));
        private System.Drawing.Pen TrackPen4 = new System.Drawing.Pen(System.Drawing.Color.FromArgb(255, 255, 255));
        private System.Drawing.Pen TickPen = new System.Drawing.Pen(System.Drawing.SystemColors.ControlDark);
        private System.Drawing.Brush TickAreaBrush = new System.Drawing.SolidBrush(System.Drawing.SystemColors.ControlDark);
        private bool _DraggingLeft;
        private bool _DraggingRight;
        private bool _ValueHasChanged;
        private double _ValueLeft;
        private double _ValueRight = 100;
        private double _Minimum;
        private double _Maximum = 100;
        private double _TickFrequency = 10;
        private bool _DrawZoomTick;
        private int _DecimalCount = 2;
        private bool _ValueChangedOnMove;
        private bool _singleMode;

        #region Public Methods

        public GetToolTipDelegate GetToolTip;

        /// <summary>
        /// Event that is triggered when a value has changed
        /// </summary>
        public event System.EventHandler ValueChanged;

        /// <summary>
        /// Event that is triggered when a value has changed while dragging
        /// </summary>
        public event System.EventHandler ValueChangeWhileDrag;

        /// <summary>
        /// Event that is triggered when a value has changed after a dahg
        /// </summary>
        public event System.EventHandler ValueChangedAfterDrag;

        /// <summary>
        /// Checks if the ValueChanged event sholud be triggered allready when dragging the slide and moving the mouse
        /// </summary>
        public bool ValueChangedOnMove
        {
            get
            {
                return _ValueChangedOnMove;
            }
            set
            {
                _ValueChangedOnMove = value;
            }
        }

        /// <summary>
        /// gets or sets the left value of the slider
        /// </summary>
        public double ValueLeft
        {
            get
            {
                return _ValueLeft;
            }
            set
            {
                if (_singleMode)
                {
                    _ValueHasChanged = _ValueHasChanged || value != _ValueLeft;
                    _ValueLeft = Math.Min(Math.Max(_Minimum, value), _Maximum);
                    _ValueRight = _ValueLeft;
                }
                else
                {
                    if (value != this.ValueLeft)
                    {
                        _ValueLeft = Math.Min(Math.Max(_Minimum, value), this.ValueRight);
                        _ValueHasChanged = true;
                    }
                }
                if (_ValueHasChanged)
                {
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Sets a double range values. This methode does not create any changed events.
        /// </summary>
        /// <param name="leftValue"></param>
        /// <param name="rightValue"></param>
        public void SetValues(double leftValue, double rightValue)
        {
            if (_singleMode)
            {
                return;
            }
            if (leftValue > rightValue)
            {
                return;
            }
            leftValue = Math.Min(Math.Max(leftValue, _Minimum), _Maximum);
            rightValue = Math.Min(rightValue, _Maximum);
            _ValueHasChanged = (leftValue != _ValueLeft || rightValue != _ValueRight);
            _ValueLeft = leftValue;
            _ValueRight = rightValue;
            if (_ValueHasChanged)
            {
                Refresh();
            }
        }

        /// <summary>
        /// gets or sets the right range value
        /// </summary>
        public double ValueRight
        {
            get
            {
                return _ValueRight;
            }
            set
            {
                if (_singleMode)
                {
                    _ValueHasChanged = _ValueHasChanged || value != _ValueRight;
                    _ValueRight = Math.Max(Math.Min(_Maximum, value), _Minimum);
                    _ValueLeft = _ValueRight;
                }
                else
                {
                    if (value != this.ValueRight)
                    {
                        _ValueRight = Math.Min(_Maximum, Math.Max(value, ValueLeft));
                        _ValueHasChanged = true;
                    }
                }
                if (_ValueHasChanged)
                {
                    Refresh();
                }
            }
        }

        /// <summary>
        /// gets or sets the minimum value
        /// </summary>
        public double Minimum
        {
            get
            {
                return this._Minimum;
            }
            set
            {
                if (value != _Minimum)
                {
                    _Minimum = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// gets or sets the maximum value
        /// </summary>
        public double Maximum
        {
            get
            {
                return this._Maximum;
            }
            set
            {
                if (value != _Maximum)
                {
                    _Maximum = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// gets or sets the frequency between the ticks
        /// </summary>
        public double TickFrequency
        {
            get
            {
                return _TickFrequency;
            }
            set
            {
                if (value != _TickFrequency)
                {
                    _TickFrequency = value;
                    Refresh();
                }
            }
        }

        public void SetRange(double left, double right)
        {
            if (left != _ValueLeft || right != _ValueRight)
            {
                _ValueLeft = left;
                _ValueRight = right;
                Refresh();
            }
        }

        /// <summary>
        /// gets or sets if the zoom tick area should be displayed. 
        /// </summary>
        public bool DrawZoomTick
        {
            get
            {
                return _DrawZoomTick;
            }
            set
            {
                if (value != _DrawZoomTick)
                {
                    _DrawZoomTick = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// gets or sets the number of decimal count
        /// </summary>
        public int DecimalCount
        {
            get
            {
                return _DecimalCount;
            }
            set
            {
                if (value != _DecimalCount)
                {
                    _DecimalCount = value;
                    Refresh();
                }
            }
        }

        public bool ShowTooltips { get { return _showTooltips; } set { _showTooltips = value; } }
        private double _valueOnMouseDown = Double.NaN;

        /// <summary>
        /// if in single value mode, the right and left value are tied and will be dragged simultaneously
        /// </summary>
        public bool SingleMode
        {
            get
            {
                return _singleMode;
            }
            set
            {
                _singleMode = value;
                this.ValueRight = ValueLeft;
            }
        }

        #endregion //Public Methods
        #region Private Methods
        private void RangeSlider_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            try
            {
                e.Graphics.Clear(this.BackColor);
                if (_DrawZoomTick)
                {
                    DrawZoomTickAreas(e.Graphics);
                }
                else
                {
                    DrawTicks(e.Graphics);
                }
                DrawTrack(e.Graphics);
                DrawSlider(e.Graphics);
            }
            catch { }
        }

        /// <summary>
        /// draws the zoom area between the slider values and the bottom of the control
        /// </summary>
        /// <param name="g"></param>
        private void DrawZoomTickAreas(System.Drawing.Graphics g)
        {
            TickAreaBrush.Dispose();
            TickAreaBrush = new System.Drawing.Drawing2D.LinearGradientBrush(new System.Drawing.RectangleF(0, TRACKBORDERTOP + 4, this.Width, this.Height - TRACKBORDERTOP - 4), System.Drawing.SystemColors.ControlLightLight, System.Drawing.SystemColors.Control, 90f);
            System.Drawing.Drawing2D.SmoothingMode oldSmoothingMode = g.SmoothingMode;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            try
            {
                g.FillPolygon(TickAreaBrush, new System.Drawing.Point[]
                {
                    new System.Drawing.Point(GetPos(_ValueRight),TRACKBORDERTOP + 4 ),
                    new System.Drawing.Point(this.Width-TRACKBORDERSIDES-2,this.Height),
                    new System.Drawing.Point(TRACKBORDERSIDES+2,this.Height),
                    new System.Drawing.Point(GetPos(_ValueLeft),TRACKBORDERTOP + 4)
                }
                );
            }
            finally
            {
                g.SmoothingMode = oldSmoothingMode;
            }
        }

        /// <summary>
        /// draws the slider images on the canvas
        /// </summary>
        /// <param name="g"></param>
        private void DrawSlider(System.Drawing.Graphics g)
        {
            if (Enabled)
            {
                g.DrawImage(_SliderLeft, new System.Drawing.Point(GetPos(_ValueLeft) - _SliderLeft.Width + 2, SLIDERBORDERTOP));
                g.DrawImage(_SliderRight, new System.Drawing.Point(GetPos(_ValueRight), SLIDERBORDERTOP));
            }
        }

        /// <summary>
        /// draws the track base of the slider
        /// </summary>
        /// <param name="g"></param>
        private void DrawTrack(System.Drawing.Graphics g)
        {
            g.DrawLine(TrackPen1, new System.Drawing.Point(TRACKBORDERSIDES, TRACKBORDERTOP), new System.Drawing.Point(this.Width - TRACKBORDERSIDES, TRACKBORDERTOP));
            g.DrawLine(TrackPen2, new System.Drawing.Point(TRACKBORDERSIDES, TRACKBORDERTOP + 1), new System.Drawing.Point(this.Width - TRACKBORDERSIDES, TRACKBORDERTOP + 1));
            g.DrawLine(TrackPen3, new System.Drawing.Point(TRACKBORDERSIDES, TRACKBORDERTOP + 2), new System.Drawing.Point(this.Width - TRACKBORDERSIDES, TRACKBORDERTOP + 2));
            g.DrawLine(TrackPen4, new System.Drawing.Point(TRACKBORDERSIDES, TRACKBORDERTOP + 3), new System.Drawing.Point(this.Width - TRACKBORDERSIDES, TRACKBORDERTOP + 3));
            g.DrawLine(TrackPen2, new System.Drawing.Point(TRACKBORDERSIDES, TRACKBORDERTOP), new System.Drawing.Point(TRACKBORDERSIDES, TRACKBORDERTOP + 4));
            g.DrawLine(TrackPen2, new System.Drawing.Point(TRACKBORDERSIDES + 1, TRACKBORDERTOP), new System.Drawing.Point(TRACKBORDERSIDES + 1, TRACKBORDERTOP + 4));
            g.DrawLine(TrackPen2, new System.Drawing.Point(this.Width - TRACKBORDERSIDES, TRACKBORDERTOP), new System.Drawing.Point(this.Width - TRACKBORDERSIDES, TRACKBORDERTOP + 4));
            g.DrawLine(TrackPen2, new System.Drawing.Point(this.Width - TRACKBORDERSIDES - 1, TRACKBORDERTOP), new System.Drawing.Point(this.Width - TRACKBORDERSIDES - 1, TRACKBORDERTOP + 4));
        }

        /// <summary>
        /// draws the included ticks
        /// </summary>
        /// <param name="g"></param>
        private void DrawTicks(System.Drawing.Graphics g)
        {
            int ticks = (int)((_Maximum - _Minimum) / _TickFrequency);
            for (int i = 0; i <= ticks; i++)
            {
                if (_Minimum + this._TickFrequency * i < _Maximum)
                {
                    g.DrawLine(TickPen, new System.Drawing.Point(GetPos(_Minimum + _TickFrequency * i), SLIDERBORDERTOP + _SliderLeft.Height + 2), new System.Drawing.Point(GetPos(_Minimum + _TickFrequency * i), this.Height - 1));
                }
            }
            g.DrawLine(TickPen, new System.Drawing.Point(GetPos(_Maximum), SLIDERBORDERTOP + _SliderLeft.Height + 2), new System.Drawing.Point(GetPos(_Maximum), this.Height - 1));
        }

        /// <summary>
        /// gets the Position on canvas from the value coordinate
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private int GetPos(double value)
        {
            double range = _Maximum - _Minimum;
            double width = this.Width - (2 * TRACKBORDERSIDES) - 4;
            return (int)Math.Round(width / range * (value - _Minimum) + TRACKBORDERSIDES + 2);
        }

        /// <summary>
        /// gets the value from the position on canvas
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        private double GetValue(int pos)
        {
            pos = pos - TRACKBORDERSIDES - 2;
            double range = _Maximum - _Minimum;
            double width = this.Width - (2 * TRACKBORDERSIDES) - 4;
            return (range / width * pos + _Minimum);
        }

        /// <summary>
        /// checkes if mouse is over left slider
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private bool IsOverLeftSlider(int x, int y)
        {
            int sliderX = GetPos(this.ValueLeft) - _SliderLeft.Width;
            if (x > sliderX && x < sliderX + _SliderLeft.Width && y > SLIDERBORDERTOP && y < SLIDERBORDERTOP + _SliderLeft.Height)
            {
                return true;
            }
            return false;
        }

        private bool IsOverRightSlider(int x, int y)
        {
            int sliderX = GetPos(this.ValueRight);
            if (x > sliderX && x < sliderX + _SliderRight.Width && y > SLIDERBORDERTOP && y < SLIDERBORDERTOP + _SliderRight.Height)
            {
                return true;
            }
            return false;
        }

        private void RangeSlider_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (this._DraggingLeft)
            {
                double oldValue = this.ValueLeft;
                if (Double.IsNaN(_valueOnMouseDown))
                {
                    _valueOnMouseDown = oldValue; //store mousedown value only if this is the first move event of the drag event
                }
                this.ValueLeft = GetValue(e.X);
                if (Control.ModifierKeys == Keys.Control)
                {
                    ValueRight = ValueRight - (oldValue - ValueLeft);

                }
                if (_showTooltips)
                {
                    if (GetToolTip != null)
                    {
                        toolTip1.Show(GetToolTip(ValueLeft), this, GetPos(ValueLeft), e.Y - 20, 500);
                    }
                    else
                    {
                        toolTip1.Show(this.ValueLeft.ToString("N" + this._DecimalCount), this, GetPos(ValueLeft), e.Y - 20, 500);

                    }
                }
                if (_ValueChangedOnMove)
                {
                    FireValueChanged();
                }
                if (!oldValue.Equals(this.ValueLeft))
                {
                    FireValueChangeWhileDrag();
                }
            }
            else if (this._DraggingRight)
            {
                double oldValue = this.ValueRight;
                if (Double.IsNaN(_valueOnMouseDown))
                {
                    _valueOnMouseDown = oldValue; //store mousedown value only if this is the first move event of the drag event
                }
                this.ValueRight = GetValue(e.X);
                if (Control.ModifierKeys == Keys.Control)
                {
                    ValueLeft = ValueLeft - (oldValue - ValueRight);

                }
                if (_showTooltips)
                {
                    if (GetToolTip != null)
                    {
                        toolTip1.Show(GetToolTip(ValueRight), this, GetPos(ValueRight), e.Y - 20, 500);
                    }
                    else
                    {
                        toolTip1.Show(this.ValueRight.ToString("N" + this._DecimalCount), this, GetPos(ValueRight), e.Y - 20, 500);
                    }
                }
                if (_ValueChangedOnMove)
                {
                    FireValueChanged();
                }
                if (!oldValue.Equals(this.ValueRight))
                {
                    FireValueChangeWhileDrag();
                }
            }
            else if (Enabled)
            {
                if (IsOverLeftSlider(e.X, e.Y) || IsOverRightSlider(e.X, e.Y))
                {
                    this.Cursor = System.Windows.Forms.Cursors.Hand;
                }
                else
                {
                    this.Cursor = System.Windows.Forms.Cursors.Default;
                }
            }
        }

        private void RangeSlider_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            this._DraggingLeft = false;
            this._DraggingRight = false;
            if (IsOverLeftSlider(e.X, e.Y))
            {
                this._DraggingLeft = true;
            }
            else if (IsOverRightSlider(e.X, e.Y))
            {
                this._DraggingRight = true;
            }
            else
            {
                double val = GetValue(e.X);
                if (Math.Abs(this.ValueLeft - val) < Math.Abs(this.ValueRight - val))
                {
                    this.ValueLeft = val;
                    if(_singleMode)
                    {
                        this.ValueRight = this.ValueLeft;
                    }
                }
                else
                {
                    this.ValueRight = val;
                    if (_singleMode)
                    {
                        this.ValueLeft = this.ValueRight;
                    }
                }
                this._ValueHasChanged = true;
            }
        }

        private void RangeSlider_MouseEnter(object sender, System.EventArgs e)
        {
            this._DraggingLeft = false;
            this._DraggingRight = false;
        }

        private void RangeSlider_MouseLeave(object sender, System.EventArgs e)
        {
            this._DraggingLeft = false;
            this._DraggingRight = false;
        }

        private void RangeSlider_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if(_DraggingLeft)
            {
                if(!Double.IsNaN(_valueOnMouseDown) && !this._valueOnMouseDown.Equals(ValueLeft))
                {
                    FireValueChangedAfterDrag();
                }
                _valueOnMouseDown = Double.NaN;
            } else if (this._DraggingRight)
            {
                if (!Double.IsNaN(_valueOnMouseDown) && !this._valueOnMouseDown.Equals(ValueRight))
                {
                    FireValueChangedAfterDrag();
                }
                _valueOnMouseDown = Double.NaN;
            }
            this._DraggingLeft = false;
            this._DraggingRight = false;
            FireValueChanged();
            this.toolTip1.Hide(this);
        }

        private void FireValueChanged()
        {
            if (this.ValueChanged != null && _ValueHasChanged)
            {
                this._ValueHasChanged = false;
                this.ValueChanged(this, null);
            }
        }

        void FireValueChangeWhileDrag()
        {
            if (this.ValueChangeWhileDrag != null)
            {
                this.ValueChangeWhileDrag(this, null);
            }
        }

        void FireValueChangedAfterDrag()
        {
            if (this.ValueChangedAfterDrag != null)
            {
                this.ValueChangedAfterDrag(this, null);
            }
        }

        private void RangeSlider_SizeChanged(object sender, System.EventArgs e)
        {
            this.Refresh();
        }
        #endregion //Private Methods

        private bool _showTooltips = true;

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
            if (disposing)
            {
                TrackPen1.Dispose();
                TrackPen2.Dispose();
                TrackPen3.Dispose();
                TrackPen4.Dispose();
                TickPen.Dispose();
                TickAreaBrush.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private System.Windows.Forms.ToolTip toolTip1;
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // RangeSlider
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "RangeSlider";
            this.Size = new System.Drawing.Size(332, 22);
            this.MouseLeave += new System.EventHandler(this.RangeSlider_MouseLeave);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.RangeSlider_Paint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.RangeSlider_MouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.RangeSlider_MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.RangeSlider_MouseUp);
            this.SizeChanged += new System.EventHandler(this.RangeSlider_SizeChanged);
            this.MouseEnter += new System.EventHandler(this.RangeSlider_MouseEnter);
            this.ResumeLayout(false);

        }
        #endregion //Component Designer generated code
    }
}
