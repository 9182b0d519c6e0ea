using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
	public class MultiHistogramSlider : System.Windows.Forms.UserControl
	{
		System.Drawing.Image _Slider=Gui.Controls.SliderResources.SliderMiddleUp;

		Pen TrackPen1 = new Pen(Color.FromArgb(157,156,153));
		Pen TrackPen2 = new Pen(Color.FromArgb(242,241,233));
		Pen TrackPen3 = new Pen(Color.FromArgb(240,237,224));
		Pen TrackPen4 = new Pen(Color.FromArgb(255,255,255));

		const int TRACKBORDERSIDES=10;
		const int TRACKBORDERBOTTOM=10;
		const int SLIDERBORDERBOTTOM=3;

		EventHandler ValueChangedE;

        public event EventHandler ValueChanged
        {
            add { ValueChangedE += value; }
            remove { ValueChangedE -= value; }
        }

		public delegate void DrawHistogramEventHandler(Graphics g, Size s, double minimum, double maximum);
		event DrawHistogramEventHandler DrawHistogramE;

        public event DrawHistogramEventHandler DrawHistogram
        {
            add { DrawHistogramE += value; }
            remove { DrawHistogramE -= value; }
        }
		bool _ValueChangedOnMove=false;
		int _Dragging=-1;
		int _DecimalCount=2;

		List<double> _Values=new List<double>();
		System.Drawing.Bitmap _Histogram;
		bool _HistogramValid=false;

		double _Minimum=0;
		double _VisibleMinimum=0;
		double _Maximum=100;
		double _VisibleMaximum=100;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolTip toolTip1;

		public bool ValueChangedOnMove
		{
			get	{ return _ValueChangedOnMove; }
			set	{ _ValueChangedOnMove = value; }
		}
		public double Minimum
		{
			get	{ return _Minimum; }
			set
			{
				if (value != _Minimum)
				{
					_Minimum = value;
					_HistogramValid = false;
					Refresh();
				}
			}
		}

		public double Maximum
		{
			get	{ return _Maximum; }
			set
			{
				if (value != _Maximum)
				{
					_Maximum = value;
					_HistogramValid = false;
					Refresh();
				}
			}
		}

		public double VisibleMinimum
		{
			get	{ return _VisibleMinimum; }
			set
			{
				if (value != _VisibleMinimum)
				{
					_VisibleMinimum = value;
					_HistogramValid = false;
					Refresh();
				}
			}
		}

		public double VisibleMaximum
		{
			get	{ return _VisibleMaximum; }
			set
			{
				if (value != _VisibleMaximum)
				{
					_VisibleMaximum = value;
					_HistogramValid = false;
					Refresh();
				}
			}
		}

		public int DecimalCount
		{
			get	{ return _DecimalCount; }
			set
			{
				if (value != _DecimalCount)
				{
					_DecimalCount = value;
					Refresh();
				}
			}
		}

		public void SetVisibleRange(double min, double max)
		{
			if (min!=_VisibleMinimum || max!=_VisibleMaximum)
			{
				_VisibleMinimum=min;
				_VisibleMaximum=max;
				_HistogramValid = false;
				Refresh();
			}
		}

		public void SetValue(int pos, double value)
		{
			_Values[pos]=Math.Max(_Minimum,Math.Min(value,_Maximum));
			_Values.Sort();
			Refresh();
			FireValueChanged();
		}

		public void SetVisibleValue(int pos, double value)
		{
			_Values[pos] = Math.Max(_VisibleMinimum, Math.Min(value, _VisibleMaximum));
			_Values.Sort();
			Refresh();
			FireValueChanged();
		}
		public void SetValues(double[] values)
		{
			_Values.Clear();
			_Values.AddRange(values);
			_Values.Sort();
			Refresh();
			FireValueChanged();
		}
		public double[] GetValues()
		{
			return _Values.ToArray();
		}
		public MultiHistogramSlider()
		{
			InitializeComponent();
			this.DoubleBuffered = true;
		}

        private void MultiHistogramSlider_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                e.Graphics.Clear(BackColor);
                GetHistogramExternally();
                DrawHistogramBitmap(e.Graphics);
                DrawTrack(e.Graphics);
                DrawSlider(e.Graphics);
            }
            catch
            {
            }
        }

		void GetHistogramExternally()
		{
			double d = Width-TRACKBORDERSIDES*2-4;
			if (_VisibleMaximum!=_Maximum || _VisibleMinimum!=_Minimum)
			{
				d = d*(_Maximum-_Minimum)/(_VisibleMaximum-_VisibleMinimum);
			}
			if (d<0) return;
			FireDrawHistogram(new Size((int)Math.Round(d)+1, Height-6-_Slider.Height-2));
		}

		void DrawHistogramBitmap(Graphics g)
		{
            try
            {
                if (_Histogram != null)
                {
                    double xpos = 0;
                    if (_VisibleMinimum != _Minimum)
                    {
                        xpos -= GetPixelValue(_VisibleMinimum);
                        xpos = xpos * (_Maximum - _Minimum) / (_VisibleMaximum - _VisibleMinimum);
                    }
                    xpos += TRACKBORDERSIDES+ 2;
                    g.SetClip(new Rectangle(TRACKBORDERSIDES, 3, Width - TRACKBORDERSIDES * 2, _Histogram.Height));
                    g.DrawImage(_Histogram, (int)Math.Round(xpos), 3, _Histogram.Width, _Histogram.Height);
                    g.ResetClip();
                }
                using (Pen p1 = new Pen(Color.FromArgb(128, Color.White)),
                        p2 = new Pen(Color.FromArgb(128, Color.Black)))
                {
                    p1.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
                    p1.DashPattern = new float[] { 3, 3 };
                    p2.DashPattern = new float[] { float.Epsilon, 3, 3, float.Epsilon };
                    p2.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
                    for (int i = 0; i < _Values.Count; i++)
                    {
                        g.DrawLine(p2,
                            new Point(GetVisiblePos(_Values[i]), 3),
                            new Point(GetVisiblePos(_Values[i]), Height - SLIDERBORDERBOTTOM - _Slider.Height));

                        g.DrawLine(p1,
                            new Point(GetVisiblePos(_Values[i]), 3),
                            new Point(GetVisiblePos(_Values[i]), Height - SLIDERBORDERBOTTOM - _Slider.Height));
                    }
                }
            }
            catch
            {
            }
        }

		void DrawSlider(Graphics g)
		{
			for (int i=0;i<_Values.Count;i++)
			{
				if (_Values[i]>=_VisibleMinimum && _Values[i]<=_VisibleMaximum)
				{
					g.DrawImage(_Slider,GetVisiblePos(_Values[i])-_Slider.Width/2+1,Height-SLIDERBORDERBOTTOM-_Slider.Height,_Slider.Width,_Slider.Height);
				}
			}
		}

		void DrawTrack(Graphics g)
		{
			g.DrawLine(TrackPen1,new Point(TRACKBORDERSIDES,Height-TRACKBORDERBOTTOM-3),new Point(Width-TRACKBORDERSIDES,Height-TRACKBORDERBOTTOM-3));
			g.DrawLine(TrackPen2,new Point(TRACKBORDERSIDES,Height-TRACKBORDERBOTTOM-2),new Point(Width-TRACKBORDERSIDES,Height-TRACKBORDERBOTTOM-2));
			g.DrawLine(TrackPen3,new Point(TRACKBORDERSIDES,Height-TRACKBORDERBOTTOM-1),new Point(Width-TRACKBORDERSIDES,Height-TRACKBORDERBOTTOM-1));
			g.DrawLine(TrackPen4,new Point(TRACKBORDERSIDES,Height-TRACKBORDERBOTTOM),new Point(Width-TRACKBORDERSIDES,Height-TRACKBORDERBOTTOM));

			g.DrawLine(TrackPen2,new Point(TRACKBORDERSIDES,Height-TRACKBORDERBOTTOM-3),new Point(TRACKBORDERSIDES,Height-TRACKBORDERBOTTOM));
			g.DrawLine(TrackPen2,new Point(TRACKBORDERSIDES+1,Height-TRACKBORDERBOTTOM-3),new Point(TRACKBORDERSIDES+1,Height-TRACKBORDERBOTTOM));
			g.DrawLine(TrackPen2,new Point(Width-TRACKBORDERSIDES,Height-TRACKBORDERBOTTOM-3),new Point(Width-TRACKBORDERSIDES,Height-TRACKBORDERBOTTOM));
			g.DrawLine(TrackPen2,new Point(Width-TRACKBORDERSIDES-1,Height-TRACKBORDERBOTTOM-3),new Point(Width-TRACKBORDERSIDES-1,Height-TRACKBORDERBOTTOM));
		}
		/// <summary>
		/// returns the amount of pixel for the supplied value
		/// </summary>
		double GetPixelValue(double value)
		{
			double valuerange = _Maximum-_Minimum;
			double pixelrange = (Width-TRACKBORDERSIDES*2-4);

			return Math.Round(pixelrange/valuerange*(value-_Minimum));
		}

		int GetVisiblePos(double value)
		{
			double valuerange = _VisibleMaximum-_VisibleMinimum;
			double pixelrange = (Width-TRACKBORDERSIDES*2-4);
			return (int)Math.Round(pixelrange/valuerange*(value-_VisibleMinimum)+TRACKBORDERSIDES+2);
		}

		double GetVisibleValue(int pos)
		{
			double valuerange = _VisibleMaximum-_VisibleMinimum;
			double pixelrange = (Width-TRACKBORDERSIDES*2-4);
			return valuerange/pixelrange*pos+_VisibleMinimum;
		}
		int IsOverSlider(int x, int y)
		{
			for (int i=0;i<_Values.Count;i++)
			{
				int x1 = GetVisiblePos(_Values[i])-_Slider.Width/2;
				if (x>x1 && x<x1+_Slider.Width && y>Height-SLIDERBORDERBOTTOM-_Slider.Height && y<Height-SLIDERBORDERBOTTOM)
				{
					return i;
				}
			}
			return -1;
		}
		private void MultiHistogramSlider_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (_Dragging>=0)
			{
				double dragValue = Math.Max(_VisibleMinimum, Math.Min(GetVisibleValue(e.X-TRACKBORDERSIDES-2), _VisibleMaximum));
				SetVisibleValue(_Dragging,dragValue);
				_Dragging = _Values.IndexOf(dragValue);
                toolTip1.Show(_Values[_Dragging].ToString("N" + _DecimalCount), this, GetVisiblePos(_Values[_Dragging]), e.Y - 20, 500);
			}
			else
			{
				int pos = IsOverSlider(e.X,e.Y);
				if (pos>=0)
				{
					Cursor = Cursors.Hand;
				}
				else
				{
					Cursor = Cursors.Default;
				}
			}
		}

		private void MultiHistogramSlider_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			_Dragging=IsOverSlider(e.X,e.Y);
			if (_Dragging<0)
			{
				if (e.Y<23 && e.X<TRACKBORDERSIDES+_Slider.Width/2+40)
				{
					return;		
				}
				double newval = GetVisibleValue(e.X-TRACKBORDERSIDES-2);
				if (Control.ModifierKeys==(Keys.Control))
				{
					//add a new slider
					_Values.Add(newval);
					_Values.Sort();
					Refresh();
					_Dragging=IsOverSlider(e.X,e.Y);
					FireValueChanged();
				}
				else
				{
					//move the nearest slider to the clicked value
					if (_Values.Count == 0) return;
					double[] dist=new double[_Values.Count];
					//first get the absolute distance
					for (int i=0;i<_Values.Count;i++)
					{
						dist[i] = Math.Abs(_Values[i]-newval);
					}
					int mindist=0;
					//now find the first value which is no longer close
					for (mindist=0;mindist<dist.Length-1;mindist++)
					{
						if (dist[mindist]<=dist[mindist+1])
						{
							break;
						}
					}
					if (newval!=_Values[mindist])
					{
						_Values[mindist]=newval;
						Refresh();
						_Dragging=IsOverSlider(e.X,e.Y);
						FireValueChanged();
					}
				}
			}
			else
			{
                if (Control.ModifierKeys == (Keys.Control) && _Values.Count > 1)
                {
                    //remove a slider, but keep at least one
                    _Values.RemoveAt(_Dragging);
                    _Values.Sort();
                    Refresh();
                    _Dragging=-1;
        			FireValueChanged();
                }
            }
		}

		private void MultiHistogramSlider_MouseEnter(object sender, System.EventArgs e)
		{
			this._Dragging=-1;
			toolTip1.Hide(this);
		}

		private void MultiHistogramSlider_MouseLeave(object sender, System.EventArgs e)
		{
			this._Dragging=-1;
			toolTip1.Hide(this);
		}

		private void MultiHistogramSlider_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this._Dragging=-1;
			toolTip1.Hide(this);
		}

		void FireDrawHistogram(Size s)
		{
			if (DrawHistogramE!=null && !_HistogramValid)
			{
				try
				{
					if (_Histogram != null) _Histogram.Dispose();
					_Histogram = new Bitmap(s.Width, s.Height);
					using (Graphics g = Graphics.FromImage(_Histogram))
					{
						DrawHistogramE(g,s,_Minimum,_Maximum);
						_HistogramValid=true;
					}
				}
				catch
				{
					if (_Histogram != null) _Histogram.Dispose();
					_Histogram = new Bitmap(Width, s.Height);
					using (Graphics g = Graphics.FromImage(_Histogram))
					{
                        g.Clear(Color.White);
                        _HistogramValid=false;
					}
				}
			}
		}

		void FireValueChanged()
		{
			if (ValueChangedE!=null) ValueChangedE(this,null);
		}

		private void MultiHistogramSlider_SizeChanged(object sender, System.EventArgs e)
		{
			_HistogramValid=false;
			Refresh();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			if (disposing)
			{
				if (_Histogram != null) _Histogram.Dispose();
				TrackPen1.Dispose();
				TrackPen2.Dispose();
				TrackPen3.Dispose();
				TrackPen4.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "MultiHistogramSlider";
			this.Size = new System.Drawing.Size(332, 22);
			this.MouseLeave += new System.EventHandler(this.MultiHistogramSlider_MouseLeave);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MultiHistogramSlider_Paint);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MultiHistogramSlider_MouseMove);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MultiHistogramSlider_MouseDown);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MultiHistogramSlider_MouseUp);
			this.SizeChanged += new System.EventHandler(this.MultiHistogramSlider_SizeChanged);
			this.MouseEnter += new System.EventHandler(this.MultiHistogramSlider_MouseEnter);
			this.ResumeLayout(false);
		}
	}
}
