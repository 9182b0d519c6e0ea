using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Shared
{
	/// <summary>
	/// Integer rectangle given by its four edges. Methods ending in L treat it as a layout (world)
	/// rectangle, where y grows upward and Top is the larger y; methods ending in P treat it as a
	/// pixel rectangle, where y grows downward and Top is the smaller y. The width and height are
	/// edge differences (Right - Left), not pixel counts.
	/// </summary>
	[Serializable]
	public struct RECTANGLE
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public RECTANGLE(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public RECTANGLE(RECTANGLE r)
			: this(r.Left, r.Top, r.Right, r.Bottom)
		{
		}

		/// <summary>
		/// The float edges are rounded; values beyond the int range saturate, so an inverted
		/// (infinite) RectF stays inverted.
		/// </summary>
		public RECTANGLE(RectF r)
			: this(ToInt(r.Left), ToInt(r.Top), ToInt(r.Right), ToInt(r.Bottom))
		{
		}

		/// <summary>
		/// Takes the edges of a System.Drawing rectangle as they are: Top = Y, Bottom = Y + Height.
		/// </summary>
		public RECTANGLE(RectangleF r)
			: this(ToInt(r.Left), ToInt(r.Top), ToInt(r.Right), ToInt(r.Bottom))
		{
		}

		internal static int ToInt(double v)
		{
			if (double.IsNaN(v))
				return 0;
			if (v >= int.MaxValue)
				return int.MaxValue;
			if (v <= int.MinValue)
				return int.MinValue;
			return (int)Math.Round(v);
		}

		public void Set(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public int AbsWidth
		{
			get { return Math.Abs(Right - Left); }
		}

		public int AbsHeight
		{
			get { return Math.Abs(Top - Bottom); }
		}

		public Size SizeL
		{
			get { return new Size(Right - Left, Top - Bottom); }
		}

		public Size SizeP
		{
			get { return new Size(Right - Left, Bottom - Top); }
		}

		public Rectangle RectangleP
		{
			get { return new Rectangle(Left, Top, Right - Left, Bottom - Top); }
		}

		public RectF ToRectF()
		{
			return new RectF(this);
		}

		/// <summary>
		/// True when all four edges are zero, the value returned for a cancelled rectangle.
		/// </summary>
		public bool IsNull()
		{
			return Left == 0 && Top == 0 && Right == 0 && Bottom == 0;
		}

		public bool IsValidLAndLargerThanZero()
		{
			return Right > Left && Top > Bottom;
		}

		public bool IsPointInsideL(Point p)
		{
			return p.X >= Left && p.X <= Right && p.Y <= Top && p.Y >= Bottom;
		}

		public bool IsPointInsideP(Point p)
		{
			return p.X >= Left && p.X <= Right && p.Y >= Top && p.Y <= Bottom;
		}

		/// <summary>
		/// True when r lies completely inside this rectangle (edges may touch).
		/// </summary>
		public bool IsRectInsideL(RECTANGLE r)
		{
			return r.Left >= Left && r.Right <= Right && r.Top <= Top && r.Bottom >= Bottom;
		}

		/// <summary>
		/// True when the two rectangles share at least one point (touching edges count).
		/// </summary>
		public bool OverlapsL(RECTANGLE r)
		{
			return r.Left <= Right && r.Right >= Left && r.Bottom <= Top && r.Top >= Bottom;
		}

		public bool OverlapsP(RECTANGLE r)
		{
			return r.Left <= Right && r.Right >= Left && r.Top <= Bottom && r.Bottom >= Top;
		}

		/// <summary>
		/// The common part of both rectangles. Without overlap the result is inverted.
		/// </summary>
		public RECTANGLE IntersectL(RECTANGLE r)
		{
			return new RECTANGLE(Math.Max(Left, r.Left), Math.Min(Top, r.Top), Math.Min(Right, r.Right), Math.Max(Bottom, r.Bottom));
		}

		public RECTANGLE IntersectP(RECTANGLE r)
		{
			return new RECTANGLE(Math.Max(Left, r.Left), Math.Max(Top, r.Top), Math.Min(Right, r.Right), Math.Min(Bottom, r.Bottom));
		}

		/// <summary>
		/// The smallest rectangle holding both. An inverted rectangle (Left > Right) holds nothing,
		/// so combining with it returns the other one.
		/// </summary>
		public RECTANGLE CombineL(RECTANGLE r)
		{
			return new RECTANGLE(Math.Min(Left, r.Left), Math.Max(Top, r.Top), Math.Max(Right, r.Right), Math.Min(Bottom, r.Bottom));
		}

		public RECTANGLE CombineP(RECTANGLE r)
		{
			return new RECTANGLE(Math.Min(Left, r.Left), Math.Min(Top, r.Top), Math.Max(Right, r.Right), Math.Max(Bottom, r.Bottom));
		}

		public RECTANGLE AddL(Point p)
		{
			return new RECTANGLE(Math.Min(Left, p.X), Math.Max(Top, p.Y), Math.Max(Right, p.X), Math.Min(Bottom, p.Y));
		}

		public RECTANGLE AddP(Point p)
		{
			return new RECTANGLE(Math.Min(Left, p.X), Math.Min(Top, p.Y), Math.Max(Right, p.X), Math.Max(Bottom, p.Y));
		}

		public void Shift(int dx, int dy)
		{
			Left += dx;
			Right += dx;
			Top += dy;
			Bottom += dy;
		}

		/// <summary>
		/// Grows the rectangle by s.Width on the left and right and by s.Height at top and bottom.
		/// </summary>
		public void StretchL(Size s)
		{
			Left -= s.Width;
			Right += s.Width;
			Top += s.Height;
			Bottom -= s.Height;
		}

		public void StretchP(Size s)
		{
			Left -= s.Width;
			Right += s.Width;
			Top -= s.Height;
			Bottom += s.Height;
		}

		public bool Equals(RECTANGLE r)
		{
			return Left == r.Left && Top == r.Top && Right == r.Right && Bottom == r.Bottom;
		}

		public override bool Equals(object obj)
		{
			return obj is RECTANGLE && Equals((RECTANGLE)obj);
		}

		public override int GetHashCode()
		{
			return ((Left * 397 ^ Top) * 397 ^ Right) * 397 ^ Bottom;
		}

		public static bool operator ==(RECTANGLE a, RECTANGLE b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(RECTANGLE a, RECTANGLE b)
		{
			return !a.Equals(b);
		}

		public static explicit operator RectF(RECTANGLE r)
		{
			return new RectF(r);
		}
	}
}
