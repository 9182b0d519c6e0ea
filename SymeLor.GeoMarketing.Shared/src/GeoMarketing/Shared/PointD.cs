using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Shared
{
	/// <summary>
	/// Point with double coordinates, used where float precision is not enough.
	/// </summary>
	[Serializable]
	public struct PointD
	{
		public double X;
		public double Y;

		public PointD(double x, double y)
		{
			X = x;
			Y = y;
		}

		public PointD(Point p)
			: this(p.X, p.Y)
		{
		}

		public PointD(PointF p)
			: this(p.X, p.Y)
		{
		}

		public PointF ToPointF()
		{
			return new PointF((float)X, (float)Y);
		}
	}
}
