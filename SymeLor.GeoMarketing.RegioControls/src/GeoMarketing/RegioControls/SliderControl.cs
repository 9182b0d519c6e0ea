/*
 * Draws a horizontal slider with tick marks and a triangular marker, and sets an integer Value
 * within Minimum and Maximum from a left click or drag, or by one step with the left and right
 * arrow keys. Values map linearly onto the client width minus HORIZONTAL_OFFSET at each end.
 * SetValueFromMousePosition turns an x position into a value, and MarkerPolygon turns the value
 * back into a marker position that both painting and the hover tooltip use. Every accepted change
 * passes through the Value setter, which repaints and then raises ValueChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.RegioControls
{
	/// <summary>
	/// Slider Control for numeric values. 
	/// </summary>
	public partial class SliderControl : System.Windows.Forms.UserControl
	{
		#region	UI Members
		/// <summary>
		/// Created in InitializeComponent; its text is set only by the hover handler.
		/// </summary>
		private System.Windows.Forms.ToolTip toolTip1;
        #endregion

        #region	Constants
        /// <summary>
        /// Y position of the marker's apex and of the tick row.
        /// </summary>
        private const int TOP_OFFSET = 4;
        /// <summary>
        /// Pixels left free at each side; the usable track is ClientSize.Width - 20.
        /// </summary>
        private const int HORIZONTAL_OFFSET = 10;
        #endregion

        #region Fields
        private int _Min;
        private int _Max;
        private int _Value;
        private int _TickCount;
        private bool _ShowToolTips;
        private string _ToolTipSuffix;
        private Border3DStyle _Border3DStyle;
        private Border3DSide _Border3DSide;
        #endregion

        #region Events

        /// <summary>
        /// Receives the new value; raised only from the Value setter.
        /// </summary>
        public delegate void ValueChangedEventHandler ( int Value );
		public event ValueChangedEventHandler ValueChanged;

        #endregion

        #region Constructor
        /// <summary>
		/// Initializes a new instance of the <see cref="SliderControl"/> class.
		/// </summary>
		public SliderControl()
		{
			// Enables double buffering and user painting for the control, and UpdateStyles applies
			// the new styles.
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer,true );
			this.UpdateStyles();

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Register for events
			this.Paint				+= new PaintEventHandler(eh_SliderControl_Paint);
			this.Resize				+= new System.EventHandler(this.eh_SliderControl_Resize);
			this.MouseDown			+= new System.Windows.Forms.MouseEventHandler(this.eh_SliderControl_MouseDown);
			this.MouseMove			+= new System.Windows.Forms.MouseEventHandler(this.eh_SliderControl_MouseMove);
			this.MouseHover			+= new System.EventHandler(this.eh_SliderControl_MouseHover);
			this.KeyDown				+= new System.Windows.Forms.KeyEventHandler(this.eh_SliderControl_KeyDown);
			// Various initializations
			_Min			= 0;
			// Defaults: range 0..100, value 50, five ticks.
			_Max			= 100;
			_Value			= 50;
			_TickCount		= 5;
			_ShowToolTips	= false;
			_ToolTipSuffix	= "";
			_Border3DStyle	= Border3DStyle.Flat;
			_Border3DSide	= Border3DSide.All;
		}
		#endregion

        #region Properties

        public int Value 
		{ 
			get { return _Value; } 
			set
			{ 
				// Silently ignores an equal or out-of-range value instead of clamping it. With the
				// range 0..100, setting 120 leaves Value unchanged and raises no event.
				if   (_Value!=value && value>=_Min && value<=_Max)
				{
					_Value = value;
					Refresh();
					if (ValueChanged!=null )
					{
						ValueChanged ( _Value );
					}
				}
			}
		} 

		public int Minimum 
		{ 
			get { return _Min; }
			set 
			{ 
				// Refuses a minimum equal to the maximum so that _Max-_Min, used as a divisor in
				// MarkerPolygon, is not zero. This setter does not repaint.
				if   (value!=_Max)
				{
					_Min = value;
				}
			}
		} 
        
		public int Maximum 
		{ 
			get { return _Max; } 
			set 
			{ 
				if   (value!=_Min)
					_Max = value;
			}
		} 
		
		public int TickCount 
		{ 
			get { return _TickCount; } 
			set 
			{ 
				// At least 2, so the divisor _TickCount-1 in PaintTicks is at least 1 and both end
				// ticks are drawn.
				_TickCount = Math.Max ( 2, value ); 
				Refresh();
			} 
		}
		
		public bool ShowToolTips 
		{
			get { return _ShowToolTips; } 
			set { _ShowToolTips = value; } 
		}
		
		public string ToolTipSuffix 
		{ 
			get { return _ToolTipSuffix; } 
			set { _ToolTipSuffix = value; } 
		}

		public Border3DStyle Border3DStyle 
		{ 
			get { return _Border3DStyle; } 
			set 
			{ 
				if (_Border3DStyle!=value )
				{
					_Border3DStyle=value;
					Refresh();
				}
			}
		}

		public Border3DSide Border3DSide 
		{ 
			get { return _Border3DSide; } 
			set
			{ 
				if (_Border3DSide!=value )
				{
					_Border3DSide=value;
					Refresh();
				}
			}
		}
		
		#endregion
        
        #region Methods

        protected override bool IsInputKey(Keys keyData)
		{
			// Treating the left and right arrow keys as input lets them reach KeyDown instead of moving
			// focus to another control.
			Keys key = keyData & Keys.KeyCode;
			return key == Keys.Left || key == Keys.Right || base.IsInputKey(keyData);
		}

		private void SetValueFromMousePosition(int x, int y)
		{
			// Compute value from x position
			int iValue = (int)Math.Round (((float)(x - HORIZONTAL_OFFSET) / (float)(ClientSize.Width - 2* HORIZONTAL_OFFSET)) * (_Max-_Min));
			iValue+=_Min;
			//Limit range
			iValue = Math.Max(iValue, _Min);
			iValue = Math.Min(iValue, _Max);
			Value = iValue;
		}

		private Point[] MarkerPolygon()
		{
			// Create points for marker polygon
			int xbase = (int)Math.Round((((float)_Value-(float)_Min)/((float)_Max-(float)_Min))*(ClientSize.Width-2*HORIZONTAL_OFFSET))+HORIZONTAL_OFFSET;
			Point[] points = new Point[3];
			points[0].X = xbase;
			points[0].Y = TOP_OFFSET;
			// The base corners sit (Height-6)/2 px to either side of the apex. At height 19 that
			// is 6 px, using integer division.
			points[1].X = xbase + (ClientSize.Height-6)/2;
			points[1].Y = ClientSize.Height - 2;
			points[2].X = xbase - (ClientSize.Height-6)/2;
			points[2].Y = ClientSize.Height - 2;
			return points;
		}
        
		private Boolean IsPointInMarkerPolygon(int x, int y)
		{
			// Create points for marker polygon
			Point[] points = MarkerPolygon();
			// Passes the click point and the current marker triangle to Tools.PointInPolygon.
			return ( Tools.PointInPolygon(new Point( x, y ), points) );
		}

		private void PaintTicks(Graphics g)
		{
			int		iStep;
			int		iY;

			Point[]		points;


			// Compute step width
			iStep = (int)Math.Round((float)(this.ClientSize.Width-2*HORIZONTAL_OFFSET) / (float)(_TickCount-1));
			iY=TOP_OFFSET;
			for (int i=0; i < _TickCount; i++)
			{
				// The two end ticks are short vertical lines at the exact track ends; the inner
				// ticks are 2 px dots at multiples of iStep.
				if (i==0)
				{
					g.DrawLine(Pens.Black, 
								new Point(HORIZONTAL_OFFSET,iY-2),
								new Point(HORIZONTAL_OFFSET,iY+2) );

				}
				else if (i==_TickCount-1 )
				{
					g.DrawLine(Pens.Black, 
								new Point(ClientSize.Width-HORIZONTAL_OFFSET,iY-2),
								new Point(ClientSize.Width-HORIZONTAL_OFFSET,iY+2) );

				}
				else
					g.FillEllipse(Brushes.Black,
						HORIZONTAL_OFFSET + i*iStep -1,
						iY-2,
						2,
						2);
			}

			//Paint marker
			points = MarkerPolygon();
			g.FillPolygon ( SystemBrushes.Control, points );
			//Paint Lines White to Grey
			g.DrawLine ( SystemPens.ControlLight, new Point(points[0].X+1, points[0].Y), new Point ( points[2].X+1, points[2].Y ) );
			g.DrawLine ( SystemPens.ControlLight, new Point(points[2].X, points[2].Y-1), new Point ( points[1].X, points[1].Y-1 ) );

			g.DrawLine ( SystemPens.ControlLightLight, points[0],  points[2]  );
			g.DrawLine ( SystemPens.ControlLightLight, points[1],  points[2]  );

			g.DrawLine ( SystemPens.ControlDark, new Point(points[0].X-1, points[0].Y), new Point ( points[1].X-1, points[1].Y ) );
			g.DrawLine ( SystemPens.ControlDarkDark, points[0],  points[1]  );
		}

		#endregion

		#region Paint / Resize Events

		private void eh_SliderControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				// The border covers the whole client area and is drawn before the ticks and
				// marker.
				ControlPaint.DrawBorder3D ( e.Graphics, 0, 0, this.ClientSize.Width, this.ClientSize.Height, _Border3DStyle, _Border3DSide );
				PaintTicks( e.Graphics );
			}
			catch (Exception ex)
			{
				CommonThings.HandleUnexpectedException ( ex );
			}
		}

		private void eh_SliderControl_Resize(object sender, System.EventArgs e)
		{
			try
			{
				// Tick and marker positions depend on ClientSize, so every resize repaints.
				Refresh();
			}
			catch (Exception exc)
			{
				CommonThings.HandleUnexpectedException ( exc );
			}
		}

		#endregion

		#region Mouse/Key Events

		private void eh_SliderControl_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button==MouseButtons.Left)
			{
				SetValueFromMousePosition ( e.X, e.Y );
			}
		}

		private void eh_SliderControl_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				if (e.Button==MouseButtons.Left)
				{
					SetValueFromMousePosition ( e.X, e.Y );
				}
			}
			catch (Exception exc)
			{
				CommonThings.HandleUnexpectedException ( exc );
			}
		}

		private void eh_SliderControl_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				// Check for Cursor  key press
				if (e.KeyCode == Keys.Left)
				{
					// At Minimum or Maximum the setter rejects the step, so nothing changes and no
					// event is raised.
					Value=Value-1;
				}
				else if (e.KeyCode == Keys.Right)
				{
					Value=Value+1;				
				}
			}
			catch (Exception exc)
			{
				CommonThings.HandleUnexpectedException ( exc );
			}		
		}

		private void eh_SliderControl_MouseHover(object sender, System.EventArgs e)
		{
			try
			{
				if (_ShowToolTips)
				{
					// MouseHover supplies no coordinates, so the screen cursor position is read
					// and converted to client coordinates.
					System.Drawing.Point p = Control.MousePosition;
					p = this.PointToClient(p);
					if (IsPointInMarkerPolygon(p.X, p.Y))
					{
						// The text is the value, a space, then the suffix, such as "50 %" for the
						// suffix "%". When the pointer is off the marker, the previous text stays.
						toolTip1.SetToolTip (this, _Value.ToString() + " " + _ToolTipSuffix);
					}
				}
			}
			catch (Exception exc)
			{
				CommonThings.HandleUnexpectedException ( exc );
			}
		}
		#endregion
	}
}
