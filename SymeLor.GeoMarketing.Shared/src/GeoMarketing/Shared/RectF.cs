using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Shared
{
	/// <summary>
	/// Float rectangle given by its four edges, the float form of RECTANGLE. Methods ending in L
	/// treat it as a layout (world) rectangle with Top the larger y; methods ending in P as a pixel
	/// rectangle with Top the smaller y. A rectangle whose Left is greater than its Right (for
	/// example built from +infinity and -infinity) is empty: combining or adding to it takes the
	/// other operand as it is.
	/// </summary>
	[Serializable]
	public struct RectF
	{
		public float Left;
		public float Top;
		public float Right;
		public float Bottom;

		public RectF(float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public RectF(double left, double top, double right, double bottom)
			: this((float)left, (float)top, (float)right, (float)bottom)
		{
		}

		public RectF(RectF r)
			: this(r.Left, r.Top, r.Right, r.Bottom)
		{
		}

		public RectF(RECTANGLE r)
			: this((float)r.Left, (float)r.Top, (float)r.Right, (float)r.Bottom)
		{
		}

		public float AbsWidth
		{
			get { return Math.Abs(Right - Left); }
		}

		public float AbsHeight
		{
			get { return Math.Abs(Top - Bottom); }
		}

		public RectangleF RectangleP
		{
			get { return new RectangleF(Left, Top, Right - Left, Bottom - Top); }
		}

		public bool IsValidLAndLargerThanZero()
		{
			return Right > Left && Top > Bottom;
		}

		public bool IsPointInsideL(PointF p)
		{
			return p.X >= Left && p.X <= Right && p.Y <= Top && p.Y >= Bottom;
		}

		public bool IsPointInsideL(Point p)
		{
			return IsPointInsideL(new PointF(p.X, p.Y));
		}

		public bool ContainsL(PointF p)
		{
			return IsPointInsideL(p);
		}

		/// <summary>
		/// True when r lies completely inside this rectangle (edges may touch).
		/// </summary>
		public bool ContainsL(RectF r)
		{
			return r.Left >= Left && r.Right <= Right && r.Top <= Top && r.Bottom >= Bottom;
		}

		/// <summary>
		/// True when the two rectangles share at least one point (touching edges count).
		/// </summary>
		public bool IntersectsL(RectF r)
		{
			return r.Left <= Right && r.Right >= Left && r.Bottom <= Top && r.Top >= Bottom;
		}

		public bool IntersectsP(RectF r)
		{
			return r.Left <= Right && r.Right >= Left && r.Top <= Bottom && r.Bottom >= Top;
		}

		/// <summary>
		/// Overlap test that does not depend on the orientation of either rectangle.
		/// </summary>
		public bool IntersectsWith(RectF r)
		{
			return Math.Min(r.Left, r.Right) <= Math.Max(Left, Right) && Math.Max(r.Left, r.Right) >= Math.Min(Left, Right)
				&& Math.Min(r.Top, r.Bottom) <= Math.Max(Top, Bottom) && Math.Max(r.Top, r.Bottom) >= Math.Min(Top, Bottom);
		}

		/// <summary>
		/// The common part of both rectangles. Without overlap the result is inverted.
		/// </summary>
		public RectF IntersectL(RectF r)
		{
			return new RectF(Math.Max(Left, r.Left), Math.Min(Top, r.Top), Math.Min(Right, r.Right), Math.Max(Bottom, r.Bottom));
		}

		public RectF IntersectP(RectF r)
		{
			return new RectF(Math.Max(Left, r.Left), Math.Max(Top, r.Top), Math.Min(Right, r.Right), Math.Min(Bottom, r.Bottom));
		}

		public RectF CombineL(RectF r)
		{
			return new RectF(Math.Min(Left, r.Left), Math.Max(Top, r.Top), Math.Max(Right, r.Right), Math.Min(Bottom, r.Bottom));
		}

		public RectF CombineP(RectF r)
		{
			return new RectF(Math.Min(Left, r.Left), Math.Min(Top, r.Top), Math.Max(Right, r.Right), Math.Max(Bottom, r.Bottom));
		}

		public RectF AddL(PointF p)
		{
			return new RectF(Math.Min(Left, p.X), Math.Max(Top, p.Y), Math.Max(Right, p.X), Math.Min(Bottom, p.Y));
		}

		/// <summary>
		/// Moves every edge outward by d (layout orientation).
		/// </summary>
		public RectF ExtendL(float d)
		{
			return new RectF(Left - d, Top + d, Right + d, Bottom - d);
		}

		/// <summary>
		/// Adds the edges of an offset rectangle, such as a maximal draw offset (-w, h, w, -h),
		/// to the edges of this one.
		/// </summary>
		public RectF Extend(RectF offset)
		{
			return new RectF(Left + offset.Left, Top + offset.Top, Right + offset.Right, Bottom + offset.Bottom);
		}

		public bool Equals(RectF r)
		{
			return Left == r.Left && Top == r.Top && Right == r.Right && Bottom == r.Bottom;
		}

		public override bool Equals(object obj)
		{
			return obj is RectF && Equals((RectF)obj);
		}

		public override int GetHashCode()
		{
			return ((Left.GetHashCode() * 397 ^ Top.GetHashCode()) * 397 ^ Right.GetHashCode()) * 397 ^ Bottom.GetHashCode();
		}
	}
}
