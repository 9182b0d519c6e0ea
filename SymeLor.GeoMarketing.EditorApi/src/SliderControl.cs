/*
 * A custom-painted horizontal slider that holds an integer between a minimum and a maximum and
 * draws it as a triangular marker over a row of tick marks inside a 3D border. Left-button clicks
 * and drags, and the Left/Right arrow keys, all go through the Value setter, which checks the
 * range, repaints and raises ValueChanged. Painting and hover hit-testing both take the marker
 * from MarkerPolygon, so the triangle that is drawn is the same one that is tested. Pixel mapping
 * keeps HORIZONTAL_OFFSET (10) free on each side, which is why track widths subtract 20.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.EditorApi
{
	/// <summary>
	/// Summary description for SliderControl.
	/// </summary>
	internal class SliderControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Y coordinate of the tick row and of the marker's tip.
		/// </summary>
		private const int TOP_OFFSET = 4;
		/// <summary>
		/// Left and right margin of the track; the literal 20 used in the width calculations is
		/// twice this value.
		/// </summary>
		private const int HORIZONTAL_OFFSET = 10;

		#region - Fields -

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Backing delegate for ValueChanged; the Synchronized accessors lock the instance while
		/// handlers are added or removed.
		/// </summary>
		private ValueChangedEventHandler ValueChangedEvent;

		private int					_Min;
		private int					_Max;
		private int					_Value;
		private int					_TickCount;
		private bool				_ShowToolTips;
		private string				_ToolTipSuffix;
		private Border3DStyle		_Border3DStyle;

		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Border3DSide _Border3DSide;
		#endregion 

		#region - Events -
		public delegate void ValueChangedEventHandler (int Value);
		public event ValueChangedEventHandler ValueChanged
		{
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			add
			{
				ValueChangedEvent += value;
			}
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			remove 
			{
				ValueChangedEvent -= value;
			}
		}
		#endregion 

		#region - Construct -
		public SliderControl()
		{
			// Double-buffered user painting avoids flicker, since every drag step calls Refresh.
			SetStyle( ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true );
			UpdateStyles();

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			Paint		+= new PaintEventHandler(eh_SliderControl_Paint);
			Resize		+= new EventHandler(eh_SliderControl_Resize);

			MouseDown	+= new MouseEventHandler(eh_SliderControl_MouseDown);
			MouseMove	+= new MouseEventHandler(eh_SliderControl_MouseMove);
			MouseHover	+= new EventHandler(eh_SliderControl_MouseHover);

			KeyDown		+= new KeyEventHandler(eh_SliderControl_KeyDown);

			_Min	= 0;
			_Max	= 100;
			_Value	= 50;
			_TickCount = 5;

			_ShowToolTips = false;
			_ToolTipSuffix = "";

			_Border3DStyle = Border3DStyle.Flat;
			_Border3DSide = Border3DSide.All;
		}
		#endregion 

		#region - Properties -
		public int Value
		{
			get
			{
				return _Value;
			}
			set
			{
				// Values outside Minimum..Maximum are ignored rather than clamped, and setting the
				// current value raises nothing; e.g. with 0..100, setting 150 leaves Value
				// unchanged.
				if(_Value != value && value>=_Min && value<=_Max)
				{
					_Value = value;
					Refresh();

					if(ValueChangedEvent!=null)
					{
						ValueChangedEvent(_Value);
					}
				}
			}
		}

		public int Minimum
		{
			get
			{
				return _Min;
			}
			set
			{
				// Only equality with _Max is rejected, which keeps _Max-_Min, the divisor in
				// MarkerPolygon and SetValueFromMousePosition, from being zero; the order of the
				// bounds is not checked and _Value is not adjusted or repainted.
				if(value!=_Max)
				{
					_Min = value;
				}
			}
		}

		public int Maximum
		{
			get
			{
				return _Max;
			}
			set
			{
				if(value!=_Min)
				{
					_Max = value;
				}
			}
		}

		public int TickCount
		{
			get
			{
				return _TickCount;
			}
			set
			{
				// Held at 2 or more because PaintTicks divides by _TickCount-1.
				_TickCount = Math.Max( 2, value );
				Refresh();
			}
		}

		public bool ShowToolTips
		{
			get
			{
				return _ShowToolTips;
			}
			set
			{
				_ShowToolTips = value;
			}
		}

		public string ToolTipSuffix
		{
			get
			{
				return _ToolTipSuffix;
			}
			set
			{
				_ToolTipSuffix = value;
			}
		}

		public Border3DStyle Border3DStyle
		{
			get
			{
				return _Border3DStyle;
			}
			set
			{
				if(_Border3DStyle != value)
				{
					_Border3DStyle = value;
					Refresh();
				}
			}
		}

		public Border3DSide Border3DSide
		{
			get
			{
				return _Border3DSide;
			}
			set
			{
				if(_Border3DSide != value)
				{
					_Border3DSide = value;
					Refresh();
				}
			}
		}
		#endregion 

		#region - Overrides -
		/// <summary>
		/// Treating every key as an input key lets the arrow keys reach KeyDown instead of moving
		/// focus.
		/// </summary>
		protected override bool IsInputKey( Keys keyData )
		{
			return true;
		}
		#endregion 

		#region - Operations -
		/// <summary>
		/// Maps x linearly from the track onto Min..Max and clamps the result; y is ignored.
		/// Example: width 120 (track 100 px), range 0..100, x=60 gives (60-10)/100*100 = 50.
		/// </summary>
		void SetValueFromMousePosition( int x, int y )
		{
			// Calculate the relative position of the mouse (Count
			// reaches from 0-(100 - HORIZONTAL_OFFSET+HORIZONTAL_OFFSET).
			int relativePosition = (int)System.Math.Round( ((float)(x - HORIZONTAL_OFFSET) / ((float)ClientSize.Width - 20) * ((float)_Max-_Min)) );

			// Add the zero/min count (minimum reach is zero/min).
			relativePosition += _Min;

			// Limit the position to minimum the zero/min reach.
			relativePosition = Math.Max( relativePosition, _Min);

			// Limit the position to maximum the 100/max reach.
			relativePosition = Math.Min( relativePosition, _Max);
                
			// Set the value.
			Value = relativePosition;
		}

		/// <summary>
		/// Inverse of the mouse mapping: the tip sits at the value's x position at TOP_OFFSET, and
		/// the base spans (Height-6)/2 to each side at the bottom. Example: Value 50, 0..100,
		/// 120x19 gives (60,4), (66,17), (54,17).
		/// </summary>
		Point[] MarkerPolygon()
		{
			// Calculate the displayed position of the slider handle
			int newValue = (int)Math.Round( ((float)(_Value-_Min)/(float)(_Max-_Min)*(float)(ClientSize.Width - 20)) ) + HORIZONTAL_OFFSET;

			Point[] myList = new Point[3] {new Point( newValue, TOP_OFFSET ),
										   new Point( newValue+(ClientSize.Height-6)/2, ClientSize.Height-2 ),
										   new Point( newValue-(ClientSize.Height-6)/2, ClientSize.Height-2) };
			return myList;

		}

		/// <summary>
		/// Hit-tests against the same triangle that PaintTicks draws.
		/// </summary>
		bool IsPointInMarkerPolygon( int x, int y )
		{
			// Figure out the marker polygon
			Point[] myList = MarkerPolygon();

			// Return whehter the specified point is within the marker polygon or not.
			return Tools.PointInPolygon( new Point(x,y), myList );
		}
	
		void PaintTicks( Graphics g )
		{
			int distance;
			int i;
			int ticksTop;

			Size clientRectangle = ClientSize;

			// Spacing of the inner dots. Example: width 120 and 5 ticks gives 100/4 = 25, so dots
			// at 35, 60 and 85 between end ticks at 10 and 110; rounding can shift the dots
			// slightly from even spacing.
			distance = (int)Math.Round( ((float)clientRectangle.Width - 20)/((float)_TickCount-1) );

			ticksTop = TOP_OFFSET;

			for(i=0; i<_TickCount; i++)
			{
				if(i==0)
				{
					// draw first
					g.DrawLine( Pens.Black, new Point(HORIZONTAL_OFFSET, ticksTop-2), new Point(HORIZONTAL_OFFSET, ticksTop+2) );
				}
				else if(i== (_TickCount-1 ))
				{
					// draw last
					g.DrawLine( Pens.Black, new Point(ClientSize.Width-HORIZONTAL_OFFSET, ticksTop-2), new Point(ClientSize.Width-HORIZONTAL_OFFSET, ticksTop+2) );
				}
				else
				{
					// draw ellipse
					g.FillEllipse( Brushes.Black, HORIZONTAL_OFFSET+i * distance - 1, ticksTop-2, 2,2 );
				}
			}

			Point[] myList;

			myList = MarkerPolygon();

			// The marker is drawn after the ticks so that it covers them; the left edge and base
			// get light pens and the right edge gets dark pens, giving a raised look (index 0 is
			// the tip, 1 the bottom right, 2 the bottom left).
			g.FillPolygon( SystemBrushes.Control, myList );
			g.DrawLine( SystemPens.ControlLight, new Point( myList[0].X+1, myList[0].Y ), new Point( myList[2].X+1, myList[2].Y ) );
			g.DrawLine( SystemPens.ControlLight,  new Point( myList[2].X, myList[2].Y-1 ), new Point( myList[1].X, myList[1].Y-1 ) );
			
			g.DrawLine( SystemPens.ControlLightLight, myList[0], myList[2] );
			g.DrawLine( SystemPens.ControlLightLight, myList[1], myList[2] );

			g.DrawLine( SystemPens.ControlDark, new Point(myList[0].X-1, myList[0].Y), new Point(myList[1].X-1, myList[1].Y) );
			g.DrawLine( SystemPens.ControlDarkDark, myList[0], myList[1] );	
		}
		#endregion 

		#region - Event Handlers -

		void eh_SliderControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)		
		{
			// Any exception while painting is swallowed here, so it does not escape the Paint
			// event.
			try
			{
				ControlPaint.DrawBorder3D(e.Graphics, 0, 0, ClientSize.Width, ClientSize.Height,  _Border3DStyle, _Border3DSide );

				PaintTicks(e.Graphics);
			}
			catch
			{
			}
		}

		void eh_SliderControl_Resize(object sender, EventArgs e)
		{
			try
			{
				// Everything is positioned from ClientSize, so a resize needs a full repaint.
				Refresh();
			}
			catch
			{
			}
		}

		void eh_SliderControl_MouseDown(object sender, MouseEventArgs e)
		{
			// A click anywhere on the control jumps the value there, not only a click on the
			// marker.
			if( e.Button == MouseButtons.Left )
			{
				SetValueFromMousePosition( e.X, e.Y );
			}
		}

		void eh_SliderControl_MouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				// Change the value if the left mouse button is pressed.
				if( e.Button == MouseButtons.Left )
				{
					SetValueFromMousePosition( e.X, e.Y );
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Steps by one; at either bound the setter ignores the step, so no event is raised.
		/// </summary>
		void eh_SliderControl_KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				// Change the value
				if( e.KeyCode == Keys.Left )
				{
					// Decrease
					Value = Value-1 ;
				}
				else if( e.KeyCode == Keys.Right )
				{
					// Increase
					Value = Value+1 ;
				}
			}
			catch
			{
			}
		}

		void eh_SliderControl_MouseHover(object sender, System.EventArgs e)
		{
			try
			{
				if(ShowToolTips)
				{
					// Position des Cursor feststellen
					Point pt = MousePosition;
					pt = PointToClient( pt );

					if( IsPointInMarkerPolygon( pt.X, pt.Y ) )
					{
						// Set only while the cursor is over the marker; the text is the value, a
						// space, then the suffix.
						toolTip1.SetToolTip( this, Value.ToString() + " " + ToolTipSuffix );
					}
				}
			}
			catch
			{
			}
		}
		#endregion 

		#region - Component Designer generated code -
		/// <summary>
		/// The components container owns toolTip1, so disposing it also releases the tooltip.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Creates the container and tooltip used by the hover handler and sets the default 189x19
		/// size.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			// 
			// SliderControl
			// 
			this.Name = "SliderControl";
			this.Size = new System.Drawing.Size(189, 19);
		}

	}
	#endregion 
}
