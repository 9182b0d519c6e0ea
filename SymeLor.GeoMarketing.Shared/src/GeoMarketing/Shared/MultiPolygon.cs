/*
 * Keeps the outline of layout elements in three lists: polygons, ellipses stored as bounding
 * rectangles, and rounded rectangles. It comes in an integer form and a float form that mirror
 * each other. Callers add parts and then call UpdateBox, which refreshes every polygon's box and
 * folds all parts into Box. The copy constructors duplicate polygon point arrays, while
 * AddMultiPolygon and GetPolygon hand out the same polygon objects, so edits through them reach
 * every multipolygon that shares them. The float form can be built from the integer form, and
 * rotating it turns every ellipse and rounded rectangle into a polygon.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SymeLor.GeoMarketing.Shared
{
	/// <summary>
	/// A rounded rectangle: its bounding rectangle and the corner radius.
	/// </summary>
	[Serializable]
	public struct RoundRectDescription
	{
		public RECTANGLE Rectangle;
		public int RoundRadius;

		public RoundRectDescription(RECTANGLE rectangle, int roundRadius)
		{
			Rectangle = rectangle;
			RoundRadius = roundRadius;
		}

		/// <summary>
		/// Rounds the float description to whole units.
		/// </summary>
		public RoundRectDescription(RoundRectDescriptionF rr)
		{
			Rectangle = new RECTANGLE(rr.Rectangle);
			RoundRadius = RECTANGLE.ToInt(rr.RoundRadius);
		}
	}

	/// <summary>
	/// Float form of RoundRectDescription.
	/// </summary>
	[Serializable]
	public struct RoundRectDescriptionF
	{
		public RectF Rectangle;
		public float RoundRadius;

		public RoundRectDescriptionF(RectF rectangle, float roundRadius)
		{
			Rectangle = rectangle;
			RoundRadius = roundRadius;
		}
	}

	/// <summary>
	/// The outline of one or more layout elements: polygons, ellipses (by their bounding
	/// rectangles) and rounded rectangles. HasPixel tells whether the coordinates are pixels
	/// rather than layout units. Box is only brought up to date by UpdateBox.
	/// </summary>
	[Serializable]
	public class MultiPolygon
	{
		private List<Polygon> _polygons = new List<Polygon>();
		private List<RECTANGLE> _ellipses = new List<RECTANGLE>();
		private List<RoundRectDescription> _roundRects = new List<RoundRectDescription>();

		public bool HasPixel;
		public RECTANGLE Box;

		public MultiPolygon()
		{
		}

		public MultiPolygon(bool hasPixel)
		{
			HasPixel = hasPixel;
		}

		/// <summary>
		/// Deep copy: the point arrays are copied too.
		/// </summary>
		public MultiPolygon(MultiPolygon mp)
		{
			HasPixel = mp.HasPixel;
			// Box is copied as it is, not recomputed, so a box that was out of date in mp stays
			// out of date in the copy; the polygon boxes are copied the same way.
			Box = mp.Box;
			foreach (Polygon p in mp._polygons)
			{
				Polygon copy = new Polygon((Point[])p.Points.Clone());
				copy.Box = p.Box;
				_polygons.Add(copy);
			}
			_ellipses.AddRange(mp._ellipses);
			_roundRects.AddRange(mp._roundRects);
		}

		public int PolygonCount
		{
			get { return _polygons.Count; }
		}

		public int EllipseCount
		{
			get { return _ellipses.Count; }
		}

		public int RoundRectCount
		{
			get { return _roundRects.Count; }
		}

		public void AddPolygon(Polygon p)
		{
			_polygons.Add(p);
		}

		public void AddEllipse(RECTANGLE r)
		{
			_ellipses.Add(r);
		}

		public void AddRoundRect(RoundRectDescription rr)
		{
			_roundRects.Add(rr);
		}

		/// <summary>
		/// Adds all parts of mp; the polygons are shared, not copied.
		/// </summary>
		public void AddMultiPolygon(MultiPolygon mp)
		{
			_polygons.AddRange(mp._polygons);
			_ellipses.AddRange(mp._ellipses);
			_roundRects.AddRange(mp._roundRects);
		}

		/// <summary>
		/// Returns the stored Polygon itself. Changing its Points leaves its Box and this Box out
		/// of date until UpdateBox runs. An index out of range throws from the list.
		/// </summary>
		public Polygon GetPolygon(int i)
		{
			return _polygons[i];
		}

		public RECTANGLE GetEllipse(int i)
		{
			return _ellipses[i];
		}

		public void SetEllipse(int i, RECTANGLE r)
		{
			_ellipses[i] = r;
		}

		public RoundRectDescription GetRoundRect(int i)
		{
			return _roundRects[i];
		}

		public void SetRoundRect(int i, RoundRectDescription rr)
		{
			_roundRects[i] = rr;
		}

		/// <summary>
		/// Recomputes the box of every polygon and the combined box (layout orientation) of all
		/// parts.
		/// </summary>
		public void UpdateBox()
		{
			// Starts from an inverted box (Left and Bottom at int.MaxValue, Top and Right at
			// int.MinValue), so any real part's box lies outside it on every side. With no parts
			// at all, Box ends up as this inverted rectangle.
			RECTANGLE box = new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);
			foreach (Polygon p in _polygons)
			{
				p.UpdateBox();
				box = box.CombineL(p.Box);
			}
			// Ellipse and rounded-rectangle rectangles may be stored with their corners in either
			// order, so they are normalized before being combined.
			foreach (RECTANGLE r in _ellipses)
				box = box.CombineL(Normalized(r));
			foreach (RoundRectDescription rr in _roundRects)
				box = box.CombineL(Normalized(rr.Rectangle));
			Box = box;
		}

		private static RECTANGLE Normalized(RECTANGLE r)
		{
			// Orders the corners so Left is the smaller x and Top the larger y. Example: Left 10,
			// Top 5, Right 2, Bottom 9 becomes Left 2, Top 9, Right 10, Bottom 5.
			return new RECTANGLE(Math.Min(r.Left, r.Right), Math.Max(r.Top, r.Bottom), Math.Max(r.Left, r.Right), Math.Min(r.Top, r.Bottom));
		}
	}

	/// <summary>
	/// Float form of MultiPolygon.
	/// </summary>
	[Serializable]
	public class MultiPolygonF
	{
		private List<PolygonF> _polygons = new List<PolygonF>();
		private List<RectF> _ellipses = new List<RectF>();
		private List<RoundRectDescriptionF> _roundRects = new List<RoundRectDescriptionF>();

		public bool HasPixel;
		public RectF Box;

		public MultiPolygonF()
		{
		}

		public MultiPolygonF(bool hasPixel)
		{
			HasPixel = hasPixel;
		}

		/// <summary>
		/// Deep copy: the point arrays are copied too.
		/// </summary>
		public MultiPolygonF(MultiPolygonF mp)
		{
			HasPixel = mp.HasPixel;
			Box = mp.Box;
			foreach (PolygonF p in mp._polygons)
			{
				PolygonF copy = new PolygonF((PointF[])p.Points.Clone());
				copy.Box = p.Box;
				_polygons.Add(copy);
			}
			_ellipses.AddRange(mp._ellipses);
			_roundRects.AddRange(mp._roundRects);
		}

		/// <summary>
		/// Float copy of an integer multipolygon.
		/// </summary>
		public MultiPolygonF(MultiPolygon mp)
		{
			HasPixel = mp.HasPixel;
			// The overall box and each polygon box are converted, not recomputed, so they carry
			// over exactly as current or as out of date as they were in mp.
			Box = new RectF(mp.Box);
			for (int i = 0; i < mp.PolygonCount; i++)
			{
				Polygon p = mp.GetPolygon(i);
				PointF[] points = new PointF[p.Points.Length];
				for (int j = 0; j < points.Length; j++)
					points[j] = p.Points[j];
				PolygonF copy = new PolygonF(points);
				copy.Box = new RectF(p.Box);
				_polygons.Add(copy);
			}
			for (int i = 0; i < mp.EllipseCount; i++)
				_ellipses.Add(new RectF(mp.GetEllipse(i)));
			for (int i = 0; i < mp.RoundRectCount; i++)
			{
				RoundRectDescription rr = mp.GetRoundRect(i);
				_roundRects.Add(new RoundRectDescriptionF(new RectF(rr.Rectangle), rr.RoundRadius));
			}
		}

		public int PolygonCount
		{
			get { return _polygons.Count; }
		}

		public int EllipseCount
		{
			get { return _ellipses.Count; }
		}

		public int RoundRectCount
		{
			get { return _roundRects.Count; }
		}

		public void AddPolygon(PolygonF p)
		{
			_polygons.Add(p);
		}

		public void AddEllipse(RectF r)
		{
			_ellipses.Add(r);
		}

		public void AddRoundRect(RoundRectDescriptionF rr)
		{
			_roundRects.Add(rr);
		}

		/// <summary>
		/// Like the integer AddMultiPolygon, this shares mp's PolygonF objects and leaves Box
		/// unchanged until UpdateBox.
		/// </summary>
		public void AddMultiPolygon(MultiPolygonF mp)
		{
			_polygons.AddRange(mp._polygons);
			_ellipses.AddRange(mp._ellipses);
			_roundRects.AddRange(mp._roundRects);
		}

		public PolygonF GetPolygon(int i)
		{
			return _polygons[i];
		}

		public RectF GetEllipse(int i)
		{
			return _ellipses[i];
		}

		public void SetEllipse(int i, RectF r)
		{
			_ellipses[i] = r;
		}

		public RoundRectDescriptionF GetRoundRect(int i)
		{
			return _roundRects[i];
		}

		public void SetRoundRect(int i, RoundRectDescriptionF rr)
		{
			_roundRects[i] = rr;
		}

		public void UpdateBox()
		{
			// Uses the same inverted start as the integer UpdateBox, but with infinities, so an
			// empty MultiPolygonF ends with an infinite, inverted Box.
			RectF box = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
			foreach (PolygonF p in _polygons)
			{
				p.UpdateBox();
				box = box.CombineL(p.Box);
			}
			foreach (RectF r in _ellipses)
				box = box.CombineL(Normalized(r));
			foreach (RoundRectDescriptionF rr in _roundRects)
				box = box.CombineL(Normalized(rr.Rectangle));
			Box = box;
		}

		private static RectF Normalized(RectF r)
		{
			return new RectF(Math.Min(r.Left, r.Right), Math.Max(r.Top, r.Bottom), Math.Max(r.Left, r.Right), Math.Min(r.Top, r.Bottom));
		}

		/// <summary>
		/// A copy turned by angle degrees (counter-clockwise, y upward) around origin. Ellipses and
		/// rounded rectangles do not stay axis-parallel, so they come back as polygons.
		/// </summary>
		public MultiPolygonF RotateL(PointF origin, double angle)
		{
			// Converts degrees to radians, and cos and sin are computed once for all points. For
			// example, 90 degrees gives cos about 0 and sin 1.
			double rad = angle * Math.PI / 180.0;
			double cos = Math.Cos(rad);
			double sin = Math.Sin(rad);
			// The result keeps HasPixel but holds polygons only, so its EllipseCount and
			// RoundRectCount are 0.
			MultiPolygonF result = new MultiPolygonF(HasPixel);
			foreach (PolygonF p in _polygons)
				result.AddPolygon(new PolygonF(Rotate(p.Points, origin, cos, sin)));
			foreach (RectF r in _ellipses)
				result.AddPolygon(new PolygonF(Rotate(ToPointF(Tools.CalcEllipseArc(r, 0, 360, 361)), origin, cos, sin)));
			foreach (RoundRectDescriptionF rr in _roundRects)
				result.AddPolygon(new PolygonF(Rotate(ToPointF(Tools.CalcRoundRectPolygon(rr.Rectangle, rr.RoundRadius, true)), origin, cos, sin)));
			// The result's Box is computed fresh from the rotated points, unlike in the copy
			// constructors.
			result.UpdateBox();
			return result;
		}

		private static PointF[] ToPointF(PointD[] points)
		{
			PointF[] result = new PointF[points.Length];
			for (int i = 0; i < points.Length; i++)
				result[i] = points[i].ToPointF();
			return result;
		}

		private static PointF[] Rotate(PointF[] points, PointF origin, double cos, double sin)
		{
			PointF[] result = new PointF[points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				double dx = points[i].X - origin.X;
				double dy = points[i].Y - origin.Y;
				// Works in double and narrows to float only at the end. Example: origin (0, 0), 90
				// degrees, point (1, 0): dx is 1 and dy is 0, giving about (0, 1), a
				// counter-clockwise turn with y upward.
				result[i] = new PointF((float)(origin.X + dx * cos - dy * sin), (float)(origin.Y + dx * sin + dy * cos));
			}
			return result;
		}
	}
}
