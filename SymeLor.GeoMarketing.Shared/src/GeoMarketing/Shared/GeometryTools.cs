using System;
using System.Collections.Generic;
using System.Drawing;

namespace SymeLor.GeoMarketing.Shared
{
	/// <summary>
	/// Geometry on geographic and plane coordinates. Geographic points hold longitude (X) and
	/// latitude (Y) in millionths of a degree; distances on the earth are in kilometres on a
	/// sphere with the equatorial radius 6378.137 km.
	/// </summary>
	public static class GeometryTools
	{
		/// <summary>
		/// Earth radius in km.
		/// </summary>
		private const double EARTH_RADIUS = 6378.137;

		private const double MICRODEGREE_TO_RADIANS = Math.PI / 180000000.0;

		/// <summary>
		/// A point in space; on the unit sphere it stands for a geographic position (x towards
		/// longitude 0 on the equator, z towards the north pole). Vectors are ordered by X, then Y,
		/// then Z, so they can be keys of sorted stores.
		/// </summary>
		[Serializable]
		public struct Vector3D : IEquatable<Vector3D>, IComparable<Vector3D>
		{
			public double X;
			public double Y;
			public double Z;

			public Vector3D(double x, double y, double z)
			{
				X = x;
				Y = y;
				Z = z;
			}

			public Point ToGeoPoint()
			{
				return GeometryTools.ToGeoPoint(this);
			}

			public bool Equals(Vector3D other)
			{
				return X == other.X && Y == other.Y && Z == other.Z;
			}

			public override bool Equals(object obj)
			{
				return obj is Vector3D && Equals((Vector3D)obj);
			}

			public int CompareTo(Vector3D other)
			{
				int c = X.CompareTo(other.X);
				if (c == 0)
					c = Y.CompareTo(other.Y);
				if (c == 0)
					c = Z.CompareTo(other.Z);
				return c;
			}

			public override int GetHashCode()
			{
				return (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode();
			}

			public static bool operator ==(Vector3D a, Vector3D b)
			{
				return a.Equals(b);
			}

			public static bool operator !=(Vector3D a, Vector3D b)
			{
				return !a.Equals(b);
			}
		}

		#region Geographic distances

		/// <summary>
		/// Great-circle distance in km between two geographic points (haversine formula).
		/// </summary>
		public static float GeoDistance(Point p1, Point p2)
		{
			double lat1 = p1.Y * MICRODEGREE_TO_RADIANS;
			double lat2 = p2.Y * MICRODEGREE_TO_RADIANS;
			double dLat = lat2 - lat1;
			double dLon = ((long)p2.X - p1.X) * MICRODEGREE_TO_RADIANS;
			double sinLat = Math.Sin(dLat / 2);
			double sinLon = Math.Sin(dLon / 2);
			double a = sinLat * sinLat + Math.Cos(lat1) * Math.Cos(lat2) * sinLon * sinLon;
			return (float)(2 * EARTH_RADIUS * Math.Asin(Math.Min(1.0, Math.Sqrt(a))));
		}

		/// <summary>
		/// Length in km of a line through the points; closed adds the edge from the last point
		/// back to the first.
		/// </summary>
		public static float TotalLength(Point[] coords, bool closed)
		{
			double length = 0;
			for (int i = 1; i < coords.Length; i++)
				length += GeoDistance(coords[i - 1], coords[i]);
			if (closed && coords.Length > 1)
				length += GeoDistance(coords[coords.Length - 1], coords[0]);
			return (float)length;
		}

		/// <summary>
		/// Distance in km of p from the great circle through a and b. NaN when a and b coincide.
		/// </summary>
		public static float GreatCircleDistance(Point a, Point b, Point p)
		{
			Vector3D n = Cross(ToPoint3D(a), ToPoint3D(b));
			double length = Math.Sqrt(Dot(n, n));
			double sin = Math.Abs(Dot(n, ToPoint3D(p))) / length;
			return (float)(EARTH_RADIUS * Math.Asin(Math.Min(1.0, sin)));
		}

		/// <summary>
		/// Distance in km of x from the segment p-q. partial is the position (0 at p, 1 at q) of
		/// the nearest point of the segment. The segment is measured in a plane where longitudes
		/// are shortened by the cosine of the latitude of x.
		/// </summary>
		public static float SegmentDistance(Point p, Point q, Point x, out float partial)
		{
			double cos = Math.Cos(x.Y * MICRODEGREE_TO_RADIANS);
			double dx = ((long)q.X - p.X) * cos;
			double dy = (long)q.Y - p.Y;
			double px = ((long)x.X - p.X) * cos;
			double py = (long)x.Y - p.Y;
			double lengthSquared = dx * dx + dy * dy;
			double t = lengthSquared == 0 ? 0 : (px * dx + py * dy) / lengthSquared;
			if (t < 0)
				t = 0;
			else if (t > 1)
				t = 1;
			partial = (float)t;
			Point nearest = new Point((int)Math.Round(p.X + t * ((long)q.X - p.X)), (int)Math.Round(p.Y + t * ((long)q.Y - p.Y)));
			return GeoDistance(nearest, x);
		}

		/// <summary>
		/// Length in km of the parallel at the given latitude (millionths of a degree).
		/// </summary>
		public static double CircumferenceAtLatitude(int latitude)
		{
			return 2 * Math.PI * EARTH_RADIUS * Math.Cos(latitude * MICRODEGREE_TO_RADIANS);
		}

		/// <summary>
		/// Moves p by km kilometres along its meridian (southward when negative). Beyond a pole the
		/// path goes on down the opposite meridian, so the longitude turns by 180 degrees.
		/// </summary>
		public static Point MoveNorth(Point p, float km)
		{
			double lat = p.Y + km / EARTH_RADIUS / MICRODEGREE_TO_RADIANS;
			long lon = p.X;
			if (lat > 90000000)
			{
				lat = 180000000 - lat;
				lon += 180000000;
			}
			else if (lat < -90000000)
			{
				lat = -180000000 - lat;
				lon += 180000000;
			}
			return new Point(NormalizeLongitude(lon), (int)Math.Round(lat));
		}

		/// <summary>
		/// Moves p by km kilometres along its parallel (westward when negative).
		/// </summary>
		public static Point MoveEast(Point p, float km)
		{
			double cos = Math.Cos(p.Y * MICRODEGREE_TO_RADIANS);
			double lon = p.X + km / (EARTH_RADIUS * cos) / MICRODEGREE_TO_RADIANS;
			if (double.IsInfinity(lon) || double.IsNaN(lon))
				return p;
			return new Point(NormalizeLongitude((long)Math.Round(lon)), p.Y);
		}

		private static int NormalizeLongitude(long lon)
		{
			lon %= 360000000;
			if (lon > 180000000)
				lon -= 360000000;
			else if (lon <= -180000000)
				lon += 360000000;
			return (int)lon;
		}

		/// <summary>
		/// Position of p on a Hilbert curve of order 16 laid over the world (longitude -180..180,
		/// latitude -90..90), so nearby points mostly get codes with a long common prefix.
		/// </summary>
		public static uint CalcHilbertCode(Point p)
		{
			uint x = (uint)Math.Min(65535L, Math.Max(0L, ((long)p.X + 180000000L) * 65536L / 360000000L));
			uint y = (uint)Math.Min(65535L, Math.Max(0L, ((long)p.Y + 90000000L) * 65536L / 180000000L));
			uint d = 0;
			for (uint s = 32768; s > 0; s >>= 1)
			{
				uint rx = (x & s) > 0 ? 1u : 0u;
				uint ry = (y & s) > 0 ? 1u : 0u;
				d += s * s * ((3 * rx) ^ ry);
				// rotate the quadrant so the sub-curve has the right orientation
				if (ry == 0)
				{
					if (rx == 1)
					{
						x = 65535 - x;
						y = 65535 - y;
					}
					uint t = x;
					x = y;
					y = t;
				}
			}
			return d;
		}

		#endregion

		#region Polygons

		/// <summary>
		/// Even-odd test whether p lies inside the ring; the ring may be open or closed.
		/// </summary>
		public static bool PointInPolygon(Point p, Point[] polygon)
		{
			bool inside = false;
			for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
			{
				if ((polygon[i].Y > p.Y) != (polygon[j].Y > p.Y))
				{
					double x = polygon[i].X + ((double)p.Y - polygon[i].Y) * ((double)polygon[j].X - polygon[i].X) / ((double)polygon[j].Y - polygon[i].Y);
					if (p.X < x)
						inside = !inside;
				}
			}
			return inside;
		}

		public static bool PointInPolygon(PointF p, PointF[] polygon)
		{
			bool inside = false;
			for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
			{
				if ((polygon[i].Y > p.Y) != (polygon[j].Y > p.Y))
				{
					double x = polygon[i].X + ((double)p.Y - polygon[i].Y) * ((double)polygon[j].X - polygon[i].X) / ((double)polygon[j].Y - polygon[i].Y);
					if (p.X < x)
						inside = !inside;
				}
			}
			return inside;
		}

		/// <summary>
		/// As PointInPolygon(p, polygon); distance receives the distance from p to the nearest
		/// edge of the ring.
		/// </summary>
		public static bool PointInPolygon(PointF p, PointF[] polygon, out float distance)
		{
			double min = double.PositiveInfinity;
			for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
			{
				double dx = polygon[i].X - polygon[j].X;
				double dy = polygon[i].Y - polygon[j].Y;
				double lengthSquared = dx * dx + dy * dy;
				double t = lengthSquared == 0 ? 0 : ((p.X - polygon[j].X) * dx + (p.Y - polygon[j].Y) * dy) / lengthSquared;
				t = Math.Max(0, Math.Min(1, t));
				double ex = polygon[j].X + t * dx - p.X;
				double ey = polygon[j].Y + t * dy - p.Y;
				min = Math.Min(min, Math.Sqrt(ex * ex + ey * ey));
			}
			distance = (float)min;
			return PointInPolygon(p, polygon);
		}

		/// <summary>
		/// Even-odd test over all parts, so a point inside a hole counts as outside.
		/// </summary>
		public static bool PointInPolygon(Point p, Point[][] parts)
		{
			bool inside = false;
			foreach (Point[] part in parts)
				if (part != null && PointInPolygon(p, part))
					inside = !inside;
			return inside;
		}

		public static bool PointInPolygon(PointF p, PointF[][] parts)
		{
			bool inside = false;
			foreach (PointF[] part in parts)
				if (part != null && PointInPolygon(p, part))
					inside = !inside;
			return inside;
		}

		/// <summary>
		/// Signed area of the ring (shoelace formula) in squared coordinate units: positive when
		/// it runs counter-clockwise with y upward, negative when clockwise.
		/// </summary>
		public static double PolygonArea(Point[] polygon)
		{
			double area = 0;
			for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
				area += ((double)polygon[j].X - polygon[i].X) * ((double)polygon[j].Y + polygon[i].Y);
			return area / 2;
		}

		public static double PolygonArea(PointF[] polygon)
		{
			double area = 0;
			for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
				area += ((double)polygon[j].X - polygon[i].X) * ((double)polygon[j].Y + polygon[i].Y);
			return area / 2;
		}

		/// <summary>
		/// Net area of a polygon with several parts. The largest part is the outer shell; a part
		/// lying inside a larger part takes the opposite role of that part, so holes are
		/// subtracted and islands inside holes are added again. clockwise receives, per part,
		/// whether it was subtracted as a hole. boxes holds the layout bounding box of each part.
		/// </summary>
		public static double PolygonArea(PointF[][] parts, RectF[] boxes, out bool[] clockwise)
		{
			int n = parts.Length;
			clockwise = new bool[n];
			double[] areas = new double[n];
			int[] index = new int[n];
			for (int i = 0; i < n; i++)
			{
				index[i] = i;
				areas[i] = Math.Abs(PolygonArea(parts[i]));
			}
			Array.Sort(areas, index);
			double result = 0;
			for (int i = n - 1; i >= 0; i--)
			{
				PointF[] part = parts[index[i]];
				if (part.Length >= 2)
				{
					// The midpoint of the first edge is tested, so a hole touching its shell at a
					// vertex is still recognised.
					PointF pt = new PointF((part[0].X + part[1].X) / 2, (part[0].Y + part[1].Y) / 2);
					for (int j = i + 1; j < n; j++)
					{
						int k = index[j];
						if (parts[k].Length >= 3 && boxes[k].ContainsL(boxes[index[i]]) && PointInPolygon(pt, parts[k]))
						{
							clockwise[index[i]] = !clockwise[k];
							break;
						}
					}
				}
				result += clockwise[index[i]] ? -areas[i] : areas[i];
			}
			return result;
		}

		/// <summary>
		/// Signed area in km² of a ring of geographic points on the sphere; positive when it runs
		/// counter-clockwise (west to east along its south side).
		/// </summary>
		public static double UnprojPolygonArea(Point[] polygon)
		{
			double area = 0;
			for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
			{
				double lon1 = polygon[j].X * MICRODEGREE_TO_RADIANS;
				double lon2 = polygon[i].X * MICRODEGREE_TO_RADIANS;
				double dLon = lon2 - lon1;
				if (dLon > Math.PI)
					dLon -= 2 * Math.PI;
				else if (dLon < -Math.PI)
					dLon += 2 * Math.PI;
				area += dLon * (2 + Math.Sin(polygon[j].Y * MICRODEGREE_TO_RADIANS) + Math.Sin(polygon[i].Y * MICRODEGREE_TO_RADIANS));
			}
			return area * EARTH_RADIUS * EARTH_RADIUS / 2;
		}

		/// <summary>
		/// True when the ring runs clockwise with y (latitude) upward, the orientation of outer
		/// parts.
		/// </summary>
		public static bool RunsClockwise(Point[] polygon)
		{
			return PolygonArea(polygon) < 0;
		}

		/// <summary>
		/// Centre of gravity of the ring's area. It may lie outside a concave ring. A ring without
		/// area gives the mean of its points.
		/// </summary>
		public static Point PolygonCentroid(Point[] polygon)
		{
			double ox = polygon.Length > 0 ? polygon[0].X : 0;
			double oy = polygon.Length > 0 ? polygon[0].Y : 0;
			double[] xs = new double[polygon.Length];
			double[] ys = new double[polygon.Length];
			for (int i = 0; i < polygon.Length; i++)
			{
				xs[i] = polygon[i].X - ox;
				ys[i] = polygon[i].Y - oy;
			}
			double cx, cy;
			Centroid(xs, ys, out cx, out cy);
			return new Point((int)Math.Round(cx + ox), (int)Math.Round(cy + oy));
		}

		public static PointF PolygonCentroid(PointF[] polygon)
		{
			double[] xs = new double[polygon.Length];
			double[] ys = new double[polygon.Length];
			for (int i = 0; i < polygon.Length; i++)
			{
				xs[i] = polygon[i].X;
				ys[i] = polygon[i].Y;
			}
			double cx, cy;
			Centroid(xs, ys, out cx, out cy);
			return new PointF((float)cx, (float)cy);
		}

		private static void Centroid(double[] xs, double[] ys, out double cx, out double cy)
		{
			double area = 0;
			cx = 0;
			cy = 0;
			for (int i = 0, j = xs.Length - 1; i < xs.Length; j = i++)
			{
				double cross = xs[j] * ys[i] - xs[i] * ys[j];
				area += cross;
				cx += (xs[j] + xs[i]) * cross;
				cy += (ys[j] + ys[i]) * cross;
			}
			if (area != 0)
			{
				cx /= 3 * area;
				cy /= 3 * area;
				return;
			}
			for (int i = 0; i < xs.Length; i++)
			{
				cx += xs[i];
				cy += ys[i];
			}
			if (xs.Length > 0)
			{
				cx /= xs.Length;
				cy /= xs.Length;
			}
		}

		/// <summary>
		/// Convex hull of the points, counter-clockwise with y upward, without repeating the first
		/// point (monotone chain).
		/// </summary>
		public static Point[] ConvexHull(Point[] points)
		{
			Point[] sorted = (Point[])points.Clone();
			Array.Sort(sorted, delegate (Point a, Point b) { return a.X != b.X ? a.X.CompareTo(b.X) : a.Y.CompareTo(b.Y); });
			if (sorted.Length < 3)
				return sorted;
			Point[] hull = new Point[2 * sorted.Length];
			int k = 0;
			for (int i = 0; i < sorted.Length; i++)
			{
				while (k >= 2 && Turn(hull[k - 2], hull[k - 1], sorted[i]) <= 0)
					k--;
				hull[k++] = sorted[i];
			}
			for (int i = sorted.Length - 2, lower = k + 1; i >= 0; i--)
			{
				while (k >= lower && Turn(hull[k - 2], hull[k - 1], sorted[i]) <= 0)
					k--;
				hull[k++] = sorted[i];
			}
			Point[] result = new Point[k - 1];
			Array.Copy(hull, result, k - 1);
			return result;
		}

		private static double Turn(Point o, Point a, Point b)
		{
			return ((double)a.X - o.X) * ((double)b.Y - o.Y) - ((double)a.Y - o.Y) * ((double)b.X - o.X);
		}

		#endregion

		#region Points on the unit sphere

		/// <summary>
		/// The unit vector of a geographic point.
		/// </summary>
		public static Vector3D ToPoint3D(this Point p)
		{
			double lon = p.X * MICRODEGREE_TO_RADIANS;
			double lat = p.Y * MICRODEGREE_TO_RADIANS;
			return new Vector3D(Math.Cos(lat) * Math.Cos(lon), Math.Cos(lat) * Math.Sin(lon), Math.Sin(lat));
		}

		/// <summary>
		/// The geographic point in the direction of v; v need not have length 1.
		/// </summary>
		public static Point ToGeoPoint(Vector3D v)
		{
			double lon = Math.Atan2(v.Y, v.X);
			double lat = Math.Atan2(v.Z, Math.Sqrt(v.X * v.X + v.Y * v.Y));
			return new Point((int)Math.Round(lon / MICRODEGREE_TO_RADIANS), (int)Math.Round(lat / MICRODEGREE_TO_RADIANS));
		}

		/// <summary>
		/// Straight-line (chord) distance between two points in space.
		/// </summary>
		public static double Distance3D(Vector3D a, Vector3D b)
		{
			double dx = a.X - b.X;
			double dy = a.Y - b.Y;
			double dz = a.Z - b.Z;
			return Math.Sqrt(dx * dx + dy * dy + dz * dz);
		}

		/// <summary>
		/// Normal of the plane through the origin that halves the way between the unit vectors a
		/// and b. It points to a's side, so PointInHalfSpace is true for points nearer to a.
		/// </summary>
		public static Vector3D CentralPlane(Vector3D a, Vector3D b)
		{
			return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		/// <summary>
		/// True when p lies on the side of the plane (through the origin) that its normal points
		/// to, or on the plane.
		/// </summary>
		public static bool PointInHalfSpace(Vector3D p, Vector3D plane)
		{
			return Dot(p, plane) >= 0;
		}

		/// <summary>
		/// Where the arc from p to q crosses the plane (through the origin), as a unit vector.
		/// </summary>
		public static Vector3D CrossingPoint(Vector3D p, Vector3D q, Vector3D plane)
		{
			double dp = Dot(p, plane);
			double dq = Dot(q, plane);
			double t = dp == dq ? 0.5 : dp / (dp - dq);
			return Normalize(new Vector3D(p.X + t * (q.X - p.X), p.Y + t * (q.Y - p.Y), p.Z + t * (q.Z - p.Z)));
		}

		/// <summary>
		/// Centre of the circle on the unit sphere through a, b and c, on the side of a.
		/// </summary>
		public static Vector3D CircumCenter(Vector3D a, Vector3D b, Vector3D c)
		{
			Vector3D n = Normalize(Cross(new Vector3D(b.X - a.X, b.Y - a.Y, b.Z - a.Z), new Vector3D(c.X - a.X, c.Y - a.Y, c.Z - a.Z)));
			if (Dot(n, a) < 0)
				n = new Vector3D(-n.X, -n.Y, -n.Z);
			return n;
		}

		/// <summary>
		/// Sine of the angle at b between the great-circle arcs to a and to c (0 to 1, so an
		/// angle and its supplement give the same value).
		/// </summary>
		public static double SinGeoAngle(Vector3D a, Vector3D b, Vector3D c)
		{
			double ab = Dot(a, b);
			double cb = Dot(c, b);
			Vector3D t1 = new Vector3D(a.X - ab * b.X, a.Y - ab * b.Y, a.Z - ab * b.Z);
			Vector3D t2 = new Vector3D(c.X - cb * b.X, c.Y - cb * b.Y, c.Z - cb * b.Z);
			Vector3D cross = Cross(t1, t2);
			return Math.Sqrt(Dot(cross, cross)) / (Math.Sqrt(Dot(t1, t1)) * Math.Sqrt(Dot(t2, t2)));
		}

		private static double Dot(Vector3D a, Vector3D b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		private static Vector3D Cross(Vector3D a, Vector3D b)
		{
			return new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		private static Vector3D Normalize(Vector3D v)
		{
			double length = Math.Sqrt(Dot(v, v));
			return new Vector3D(v.X / length, v.Y / length, v.Z / length);
		}

		#endregion
	}
}
