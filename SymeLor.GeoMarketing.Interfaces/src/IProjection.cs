using System;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	/// <summary>
	/// Base class for all projections. 
	/// Multiple instances can exist, and they don't have to be thread safe.
	/// </summary>
	public abstract class IProjection
		: IEquatable<IProjection>
	{
		/// <summary>
		/// Name of the projection, for debugging and logging purposes
		/// </summary>
		public abstract string Name { get; }

		/// <summary>
		/// Returns a byte array containing a unique identifier covering the concrete class and constructor parameters. 
		/// After deserialization, the same byte array can be passed to IProjectionFactory.Instantiate to reconstitute
		/// an equivalent projection instance.
		/// </summary>
		public abstract byte[] ProjectionCode { get; }

		/// <summary>
		/// Returns true if the bounding box is continuous over the current projection.
		/// A bounding box is continuous if Project() can be applied to all its edges, without an interruption.
		/// </summary>
		/// <param name="bbox">Bounding box</param>
		/// <returns>True if the bounding box is continuous over the current projection</returns>
		public abstract bool IsContinuous(BoundingBox bbox);

		/// <summary>
		/// Determines if the edge between geographical points p and q is continuous, using an efficient method suitable for
		/// on-demand evaluation. If a discontinuity is detected, cutPoint is set to the geographical point just before the
		/// discontinuity, and false is returned.
		/// </summary>
		/// <param name="p">First geographical point</param>
		/// <param name="q">Second geographical point</param>
		/// <param name="cutPoint">(out) Best approximation of the point before the convergence discontinuity</param>
		public abstract bool IsContinuous(Point p, Point q, out Point cutPoint);

		/// <summary>
		/// Projects a (longitude, latitude) to (x, y) geographical correct projection.
		/// </summary>
		/// <param name="p">Point to be projected</param>
		/// <returns>Projected point</returns>
		public abstract PointF Project(Point p);

		/// <summary>
		/// Returns true if the specified geographical point can be projected
		/// </summary>
		/// <param name="p">Geographical point to project</param>
		/// <returns>True if this is a valid geographical coordinate</returns>
		public virtual bool CanProject(Point p)
		{
			return true; // Default
		}

		/// <summary>
		/// Projection of a geographical distance in 0.1 micro degrees into a logical distance
		/// next to the specified reference point.
		/// </summary>
		/// <remarks>Should not be interpreted as a Euclidean distance.</remarks>
		/// <param name="geoDist">Geographical distance in 0.1 micro degrees</param>
		/// <param name="referencePoint">Reference point to compute the logical distance</param>
		/// <returns>Logical distance scaling factor</returns>
		public abstract float Project(double geoDist, Point referencePoint);

		/// <summary>
		/// Projects geographical points p into logical points q. p and q can point to the same memory block.
		/// </summary>
		/// <param name="source">Geographical points p</param>
		/// <param name="destination">Logical points q. Can be null, in that case new memory is allocated. Can be equal to p.</param>
		/// <returns>Projected points</returns>
		public virtual PointF[] Project(Point[] source, PointF[] destination)
		{
			// Reuses the caller's array only when it is long enough; a shorter or null one is
			// replaced, so callers must use the returned array rather than assume destination was
			// filled.
			PointF[] result = destination == null || destination.Length < source.Length ? new PointF[source.Length] : destination;
			for (int i = 0; i < source.Length; ++i)
				result[i] = Project(source[i]);
			return result;
		}

		/// <summary>
		/// Projects geographical points p into logical points q, unsafe version.
		/// </summary>
		/// <param name="source">Source geographical points array</param>
		/// <param name="count">Number of points to project</param>
		/// <param name="destination">Destination logical points array. Must be of same or greater length than source array.</param>
		public virtual unsafe void Project(Point* source, int count, PointF* destination)
		{
			// No bounds check: the caller guarantees both buffers hold at least count elements,
			// and a negative or zero count projects nothing.
			for (int i = 0; i < count; ++i)
				destination[i] = Project(source[i]);
		}

		/// <summary>
		/// Projects a geographical box into a logical bounding rectangle containing all the points of the source rectangle.
		/// No discontinuities allowed in the range.
		/// </summary>
		/// <param name="bbox">Bounding box</param>
		/// <returns>Projected rectangle</returns>
		public virtual RectF Project(BoundingBox bbox)
		{
			return ProjectCorners(bbox);
		}

		/// <summary>
		/// Projects the corners of the bounding box
		/// </summary>
		/// <param name="bbox">Bounding box</param>
		/// <returns>Projected bounding box</returns>
		protected RectF ProjectCorners(BoundingBox bbox)
		{
			// A box that is smaller when measured across the back meridian stores its longitudes
			// on the 0..360 degree scale, so each edge above 180 degrees is folded back into
			// -180..180 before projecting.
			if (bbox.SmallerFromBack)
			{
				int west = bbox.BackWest;
				if (west > 180000000)
					west -= 360000000;
				int east = bbox.BackEast;
				if (east > 180000000)
					east -= 360000000;

				// Starts inverted (left at +infinity, right at -infinity) so the first AddL sets
				// every edge from a real corner.
				RectF result = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
				result = result.AddL(Project(new Point(west, bbox.South)));
				result = result.AddL(Project(new Point(east, bbox.South)));
				result = result.AddL(Project(new Point(west, bbox.North)));
				result = result.AddL(Project(new Point(east, bbox.North)));
				return result;
			}

			// Simple case
			RectF r = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
			r = r.AddL(Project(new Point(bbox.West, bbox.South)));
			r = r.AddL(Project(new Point(bbox.East, bbox.South)));
			r = r.AddL(Project(new Point(bbox.West, bbox.North)));
			r = r.AddL(Project(new Point(bbox.East, bbox.North)));
			return r;
		}

		/// <summary>
		/// Specialized function designed to help in HeuristicProject
		/// </summary>
		protected void ProjectHorizLineHeuristic(int we1, int we2, int ns, ref RectF result)
		{
			// Samples 25 evenly spaced points, with i running 0..24, so the weight on we1 never
			// reaches 25 and the we1 endpoint itself is never sampled; the long counter keeps we1
			// * i from overflowing int. Example: we1 = 170000000, we2 = 190000000, i = 0 gives
			// 190000000, which folds to -170000000.
			for (long i = 0; i < 25; ++i)
			{
				int we = (int)((we1 * i + we2 * (25 - i)) / 25);
				if (we > 180000000) we -= 360000000;
				// Points the projection rejects are skipped, so an edge crossing an invalid region
				// only adds its projectable samples.
				if (this.CanProject(new Point(we, ns)))
					result = result.AddL(Project(new Point(we, ns)));
			}
		}

		/// <summary>
		/// Specialized function designed to help in HeuristicProject
		/// </summary>
		protected void ProjectVertLineHeuristic(int ns1, int ns2, int we, ref RectF result)
		{
			// Folds only the fixed longitude; latitudes here never exceed the int range, so no
			// wrap is needed.
			if (we > 180000000) we -= 360000000;
			for (long i = 0; i < 25; ++i)
			{
				int ns = (int)((ns1 * i + ns2 * (25 - i)) / 25);
				if (this.CanProject(new Point(we, ns)))
					result = result.AddL(Project(new Point(we, ns)));
			}
		}

		/// <summary>
		/// Projects a geographical box into a logical bounding rectangle containing all the points of the source rectangle.
		/// </summary>
		/// <param name="bbox">Source geographical rectangle</param>
		/// <returns>Destination logical bounding rectangle</returns>
		protected RectF HeuristicProject(BoundingBox bbox)
		{
			// Uses MaxValue/MinValue rather than infinities, so a box with no projectable samples
			// comes back with those finite extremes.
			RectF result = new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);

			if (bbox.SmallerFromBack)
			{
				ProjectHorizLineHeuristic(bbox.BackWest, bbox.BackEast,	bbox.North, ref result);
				ProjectVertLineHeuristic(bbox.North, bbox.South, bbox.BackEast,	ref result);
				ProjectHorizLineHeuristic(bbox.BackEast, bbox.BackWest,	bbox.South,	ref result);
				ProjectVertLineHeuristic(bbox.South, bbox.North, bbox.BackWest, ref result);
				// The two center lines catch bulges inside the box that the sampled edges alone
				// would miss.
				ProjectHorizLineHeuristic(bbox.BackWest, bbox.BackEast,	bbox.LatCenter, ref result);
				ProjectVertLineHeuristic(bbox.South, bbox.North, bbox.LongCenter, ref result);
			}
			else
			{
				ProjectHorizLineHeuristic(bbox.West, bbox.East,	bbox.North,	ref result);
				ProjectVertLineHeuristic(bbox.North, bbox.South, bbox.East, ref result);
				ProjectHorizLineHeuristic(bbox.East, bbox.West,	bbox.South,	ref result);
				ProjectVertLineHeuristic(bbox.South, bbox.North, bbox.West, ref result);
				ProjectHorizLineHeuristic(bbox.West, bbox.East,	bbox.LatCenter, ref result);
				ProjectVertLineHeuristic(bbox.South, bbox.North, bbox.LongCenter, ref result);
			}

			return result;
		}

		/// <summary>
		/// Unprojects points q into geographical points p. q and p can point to the
		/// same memory block.
		/// </summary>
		/// <param name="source">Logical points q</param>
		/// <param name="destination">Geographical points p. Can be null, in that case new memory is allocated. Can be equal to q.</param>
		/// <returns>Unprojected points</returns>
		public virtual Point[] Unproject(PointF[] source, Point[] destination)
		{
			// Same reuse rule as Project: callers must use the returned array.
			Point[] result = destination == null || destination.Length < source.Length ? new Point[source.Length] : destination;
			for (int i = 0; i < source.Length; ++i)
				result[i] = Unproject(source[i]);
			return result;
		}

		/// <summary>
		/// Unprojects points q into geographical points p, unsafe version.
		/// </summary>
		/// <param name="source">Source logical points array</param>
		/// <param name="count">Number of points to unproject</param>
		/// <param name="destination">Destination geographic points array. Must be of same or greater
		/// length than source array.</param>
		public virtual unsafe void Unproject(PointF* source, int count, Point* destination)
		{
			for (int i = 0; i < count; ++i)
				destination[i] = Unproject(source[i]);
		}

		/// <summary>
		/// Returns true if the specified logical point can be unprojected
		/// </summary>
		/// <param name="p">Logical point</param>
		/// <returns>True if this is a logical coordinate in the range of this projection</returns>
		public abstract bool CanUnproject(PointF p);

		/// <summary>
		/// Unprojects a logical point q into a geographical point p
		/// </summary>
		/// <param name="p">Point q to be unprojected</param>
		/// <returns>Unprojected point p</returns>
		public abstract Point Unproject(PointF p);

		/// <summary>
		/// Unprojection of a logical distance into a geographical distance in 0.1 micro degrees,
		/// next to the specified reference point.
		/// </summary>
		/// <remarks>Should not be interpreted as a Euclidean distance.</remarks>
		/// <param name="logicalDist">Logical distance</param>
		/// <param name="referencePoint">Reference point to compute the geographical distance</param>
		/// <returns>Geographical distance in 0.1 micro degrees</returns>
		public abstract double Unproject(float logicalDist, Point referencePoint);

		/// <summary>
		/// Unprojects a logical bounding rectangle into a geographical bounding box containing all the points of the source bounding rectangle.
		/// </summary>
		/// <param name="rect">Logical bounding rectangle</param>
		/// <returns>Geographical bounding box</returns>
		public virtual BoundingBox Unproject(RectF rect)
		{
			return UnprojectCorners(rect);
		}

		/// <summary>
		/// Unprojects the corners of the rectangle
		/// </summary>
		/// <param name="rect">Source rectangle</param>
		/// <returns>Destination bounding box</returns>
		protected BoundingBox UnprojectCorners(RectF rect)
		{
			BoundingBox bbox = BoundingBox.CreateEmptyBoundingBox();

			bbox.Add(Unproject(new PointF(rect.Left, rect.Top)));
			bbox.Extend(Unproject(new PointF(rect.Left, rect.Bottom)));
			bbox.Extend(Unproject(new PointF(rect.Right, rect.Bottom)));
			bbox.Extend(Unproject(new PointF(rect.Right, rect.Top)));
			return bbox;
		}

		/// <summary>
		/// Specialized function designed to help in HeuristicUnproject
		/// </summary>
		protected bool UnprojectHorizLineHeuristic(float x1, float x2, float y, ref BoundingBox bbox)
		{
			// Every sample is still unprojected and added even when CanUnproject fails, so the box
			// can absorb out-of-range values; the flag lets the caller know that happened.
			bool couldProjectAll = true;
			for (int i = 0; i < 25; ++i)
			{
				// As with the projecting helpers, only 25 samples are taken with i in 0..24, so x1
				// is never reached exactly.
				float x = (x1 * i + x2 * (25 - i)) / 25;
				if (!CanUnproject(new PointF(x, y)))
					couldProjectAll = false;
				bbox.Extend(Unproject(new PointF(x, y)));
			}
			return couldProjectAll;
		}

		/// <summary>
		/// Specialized function designed to help in HeuristicUnproject
		/// </summary>
		protected bool UnprojectVertLineHeuristic(float y1, float y2, float x, ref BoundingBox bbox)
		{
			bool couldProjectAll = true;
			for (int i = 0; i < 25; ++i)
			{
				float y = (y1 * i + y2 * (25 - i)) / 25;
				if (!CanUnproject(new PointF(x, y)))
					couldProjectAll = false;
				bbox.Extend(Unproject(new PointF(x, y)));
			}
			return couldProjectAll;
		}

		/// <summary>
		/// Unprojects a logical bounding rectangle into a geographical bounding box containing all the points of the source bounding rectangle.
		/// </summary>
		/// <param name="rect">Source logical bounding rectangle</param>
		/// <returns>Destination geographical bounding box</returns>
		protected BoundingBox HeuristicUnproject(RectF rect, out bool couldProjectAll)
		{
			// Flag and box are combined over all four edges, so one unprojectable sample anywhere
			// marks the whole result.
			couldProjectAll = true;
			BoundingBox result = BoundingBox.CreateEmptyBoundingBox();

			couldProjectAll &= UnprojectHorizLineHeuristic(rect.Left, rect.Right, rect.Top, ref result);
			couldProjectAll &= UnprojectVertLineHeuristic(rect.Top, rect.Bottom, rect.Right, ref result);
			couldProjectAll &= UnprojectHorizLineHeuristic(rect.Right, rect.Left, rect.Bottom, ref result);
			couldProjectAll &= UnprojectVertLineHeuristic(rect.Bottom, rect.Top, rect.Left, ref result);

			// Extend simple special cases to account for curved lines not covered by the above
			if (this.CanProject(new Point(-180000000, result.LatCenter)) && rect.ContainsL(Project(new Point(-180000000, result.LatCenter))))
				result.Extend(new Point(-180000000, result.LatCenter));
			if (this.CanProject(new Point(-90000000, result.LatCenter)) && rect.ContainsL(Project(new Point(-90000000, result.LatCenter))))
				result.Extend(new Point(-90000000, result.LatCenter));
			if (this.CanProject(new Point(0, result.LatCenter)) && rect.ContainsL(Project(new Point(0, result.LatCenter))))
				result.Extend(new Point(0, result.LatCenter));
			if (this.CanProject(new Point(90000000, result.LatCenter)) && rect.ContainsL(Project(new Point(90000000, result.LatCenter))))
				result.Extend(new Point(90000000, result.LatCenter));
			if (this.CanProject(new Point(180000000, result.LatCenter)) && rect.ContainsL(Project(new Point(180000000, result.LatCenter))))
				result.Extend(new Point(180000000, result.LatCenter));
			// A pole inside rect stretches the box to full latitude on that side, since the edge
			// samples may never reach it.
			if (this.CanProject(new Point(0, 90000000)) && rect.ContainsL(Project(new Point(0, 90000000))))
				result.North = 90000000;
			if (this.CanProject(new Point(0, -90000000)) && rect.ContainsL(Project(new Point(0, -90000000))))
				result.South = -90000000;

			return result;
		}

		/// <summary>
		/// Returns true if the object is an instance of IProjection class and Equals(IProjection) returns true.
		/// </summary>
		/// <param name="obj">Object to compare.</param>
		/// <returns>True if they are equal.</returns>
		public override bool Equals(object obj)
		{
			// Equality is decided purely by ProjectionCode bytes, never by the concrete type, so
			// two classes with the same code compare equal.
			if (!(obj is IProjection)) return false;

			IProjection p = (IProjection)obj;
			byte[] pA = this.ProjectionCode;
			byte[] pB = p.ProjectionCode;

			if (pA.Length != pB.Length) return false;
			for (int i = 0; i < pA.Length; ++i)
				if (pA[i] != pB[i])
					return false;
			return true;
		}

		/// <summary>
		/// Compares two projections, returning true if they are equivalent.
		/// </summary>
		/// <param name="p">Projection to compare with.</param>
		/// <returns>True if they are equivalent.</returns>
		public bool Equals(IProjection p)
		{
			if (ReferenceEquals(p, null)) return false;
			byte[] a = ProjectionCode;
			// p is known to be non-null here.
			byte[] b = p.ProjectionCode;

			if (a.Length != b.Length) return false;
			for (int i = 0; i < a.Length; ++i)
				if (a[i] != b[i])
					return false;
			return true;
		}

		/// <summary>
		/// Hashes this projection to an integer.
		/// </summary>
		/// <returns>Hash code.</returns>
		public unsafe override int GetHashCode()
		{
			byte[] code = ProjectionCode;
			int r = 0;
			// XORs whole 4-byte words only, so up to three trailing bytes are ignored; codes
			// differing only there share a hash, which Equals still tells apart. Word order does
			// not matter either, since XOR is commutative.
			fixed (byte* arrayP8 = code)
			{
				int* arrayP32 = (int*)arrayP8;
				for (int i = 0; i < code.Length / 4; ++i)
					r = r ^ arrayP32[i];
			}
			return r;
		}

		/// <summary>
		/// Returns the projection factory for generating concrete projection instances from projection codes.
		/// </summary>
		/// <returns>Concrete projection factory.</returns>
		public abstract IProjectionFactory Factory { get; }

		/// <summary>
		/// Returns I-th projection parameter as an integer.
		/// </summary>
		/// <param name="index">Parameter index to return.</param>
		/// <returns>Value of parameter.</returns>
		public abstract int GetParamValue(int index);

		/// <summary>
		/// Forces a rect into a square.
		/// </summary>
		/// <param name="rect">Rectangle</param>
		protected RectF MakeSquare(RectF rect)
		{
			// Grows the shorter side about the same center until it equals the longer one, and
			// never shrinks anything. Example: w = 4, h = 2, centerY = 0 gives Top = 2, Bottom =
			// -2.
			float w = rect.AbsWidth;
			float h = rect.AbsHeight;
			float cX = (rect.Left + rect.Right) / 2;
			float cY = (rect.Top + rect.Bottom) / 2;

			if (w == h) return rect;
			if (w > h)
			{
				// Top is set above Bottom, matching the orientation where Top holds the larger y
				// value.
				rect.Top = cY + w / 2;
				rect.Bottom = cY - w / 2;
			}
			else
			{
				rect.Left = cX - h / 2;
				rect.Right = cX + h / 2;
			}
			return rect;
		}

		/// <summary>
		/// Preview box of the projection, using default parameters.
		/// </summary>
		public abstract RectF PreviewBox { get; }

		/// <summary>
		/// Undistorted center of the preview box, using default parameters.
		/// </summary>
		public abstract Point UndistortedCenter { get; }

		/// <summary>
		/// Corrects a single point that doesn't project nicely to its neighbors even if physically they actually are.
		/// Same results are expected after Try(Project/Unproject)(CorrectSingularity(p)) where p is the original point.
		/// </summary>
		/// <param name="p">Point to apply the correction.</param>
		public virtual Point CorrectSingularity(Point p)
		{
			return p;
		}
	}
}
