using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Shared
{
	/// <summary>
	/// One closed outline in integer layout coordinates with its bounding box. Box is only brought
	/// up to date by UpdateBox.
	/// </summary>
	[Serializable]
	public class Polygon
	{
		public Point[] Points;
		public RECTANGLE Box;

		public Polygon(Point[] points)
		{
			Points = points;
		}

		/// <summary>
		/// The four corners of r, clockwise from the top left in layout orientation.
		/// </summary>
		public Polygon(RECTANGLE r)
		{
			Points = new Point[] { new Point(r.Left, r.Top), new Point(r.Right, r.Top), new Point(r.Right, r.Bottom), new Point(r.Left, r.Bottom) };
			Box = r;
		}

		/// <summary>
		/// Recomputes Box (layout orientation, Top the largest y) from the points.
		/// </summary>
		public void UpdateBox()
		{
			RECTANGLE box = new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);
			foreach (Point p in Points)
				box = box.AddL(p);
			Box = box;
		}
	}

	/// <summary>
	/// Float form of Polygon.
	/// </summary>
	[Serializable]
	public class PolygonF
	{
		public PointF[] Points;
		public RectF Box;

		public PolygonF(PointF[] points)
		{
			Points = points;
		}

		public PolygonF(RectF r)
		{
			Points = new PointF[] { new PointF(r.Left, r.Top), new PointF(r.Right, r.Top), new PointF(r.Right, r.Bottom), new PointF(r.Left, r.Bottom) };
			Box = r;
		}

		public void UpdateBox()
		{
			RectF box = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
			foreach (PointF p in Points)
				box = box.AddL(p);
			Box = box;
		}
	}
}
