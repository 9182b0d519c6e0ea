/*
 * Represents a crossing between two edges, either within one object or between objects that may
 * come from another layer. It stores the four end points of the two edges along with part and
 * vertex indices into each object. StillValid locates those vertices again, moving the indices
 * when the geometry has changed, refreshes the edge end points and re-runs SegmentsIntersect. That
 * test projects the points gnomonically around the first point and then intersects straight
 * segments in the plane.
 */
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.Editor;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Editor {

	internal class IntersectionError : EditorError {
		/// <summary>
		/// Scale factor that turns integer coordinates into the radian values passed to Math.Sin
		/// and Math.Cos.
		/// </summary>
		private const double TO_RAD = 1.7453292519943295e-08;

		private int _partIndex;
		private int _vertexIndex;
		private int _overlappingPartIndex;
		private int _overlappingVertexIndex;
		/// <summary>
		/// [0]-[1] is the edge in the first involved object, starting at _vertexIndex; [2]-[3] is
		/// the edge in the overlapping object, starting at _overlappingVertexIndex.
		/// </summary>
		private Point[] _overlappingEdges;

		public IntersectionError(ErrorTracker tracker, int id, int objectIndex, int partIndex, int vertexIndex,
		PairOf<int> overlappingObject, int overlappingPartIndex, int overlappingVertexIndex,
		Point[] overlappingEdges) : base(tracker, id, ErrorTypes.Intersection, new PairOf<int>[] {
					new PairOf<int>(Tools.GetIntKey(tracker.TrackedLayer.Key), objectIndex), overlappingObject }) {
			// Within one layer, the pairs are reordered so that the object with the higher index
			// comes first, and part indices, vertex indices and edge points are swapped with them
			// so that they stay matched.
			if (_involvedObjects[0][0] == _involvedObjects[1][0] && _involvedObjects[0][1] < _involvedObjects[1][1]) {
				// Swap if necessary to simplify code
				int p = partIndex;
				partIndex = overlappingPartIndex;
				overlappingPartIndex = p;
				p = vertexIndex;
				vertexIndex = overlappingVertexIndex;
				overlappingVertexIndex = p;
				PairOf<int> q = _involvedObjects[0];
				_involvedObjects[0] = _involvedObjects[1];
				_involvedObjects[1] = q;
				// These swaps write into the caller's array before the Clone below takes the copy.
				Point c = overlappingEdges[0];
				overlappingEdges[0] = overlappingEdges[2];
				overlappingEdges[2] = c;
				c = overlappingEdges[1];
				overlappingEdges[1] = overlappingEdges[3];
				overlappingEdges[3] = c;
			}
			// A self-intersection of one object collapses to a single involved pair, and
			// StillValid then reads both edges from that object.
			if (_involvedObjects[1].Equals(_involvedObjects[0])) {
				_involvedObjects = new PairOf<int>[] { _involvedObjects[0] };
			}
			_partIndex = partIndex;
			_vertexIndex = vertexIndex;
			_overlappingPartIndex = overlappingPartIndex;
			_overlappingVertexIndex = overlappingVertexIndex;
			_overlappingEdges = (Point[]) overlappingEdges.Clone();
		}

		public override BoundingBox BoundingBox {
			get {
				Layer layer = _tracker.TrackedLayer as Layer;
				Transaction t = layer.StartAndGetTransaction(null);
				try {
					return new BoundingBox(_overlappingEdges);
				} catch {
					layer.RollbackTransaction();
					throw;
				} finally {
					layer.CommitTransaction();
				}
			}
		}

		internal override unsafe void Draw(BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance) {
			Layer layer = _tracker.TrackedLayer as Layer;
			Transaction t = layer.StartAndGetTransaction(null);
			try {
				dm.LayerType = LayerType.Lines;
				dm.ClearObject(dmBuffer);
				fixed (Point* ol = _overlappingEdges) {
					dm.AddGeoPoints(ol, 2, dmBuffer);
					dm.EndPart(dmBuffer);
					dm.AddGeoPoints(ol + 2, 2, dmBuffer);
				}
				dm.DrawObject(0, -1, -1, dmBuffer);
			} catch {
				layer.RollbackTransaction();
				throw;
			} finally {
				layer.CommitTransaction();
			}
		}

		public override bool CanShow {
			get {
				return !this.BoundingBox.IsEmpty();
			}
		}

		public override RECTANGLE GetFitRectangle(Layer l, Map editorMap) {
			RECTANGLE r = new RECTANGLE(Int32.MaxValue, Int32.MinValue, Int32.MinValue, Int32.MaxValue);
			bool valid = true;
			foreach (Point p in _overlappingEdges) {
				r = r.AddL(editorMap.GeoToLayout(p, out valid));
			}
			// Pads each side by the full extent, so a width of 200 becomes 600 and a tiny crossing
			// still gets visible context.
			int addX = r.AbsWidth;
			int addY = r.AbsHeight;
			r.Left -= addX;
			r.Right += addX;
			r.Top += addY;
			r.Bottom -= addY;
			return r;
		}

		public override bool CanAutoCorrect {
			get {
				return false;
			}
		}

		public override void AutoCorrect() {
		}

		public override bool UsesMarkAndDelete { get { return false; } }

		public override bool StillValid() {
			Layer l = _tracker.TrackedLayer as Layer;
			Transaction t = l.StartAndGetTransaction(null);
			try {
				l.ReadLock(t);
				int index = _involvedObjects[0][1];
				if (l.IsDeletedOrGrouped_Impl(index)) return false;
				// A single involved pair means both edges are in the tracked layer; otherwise the
				// layer is looked up in the project by its integer key.
				Layer other = _involvedObjects.Length == 1 ? l :
					l.Project.GetLayer(Tools.CreateResourceKey(ProjectResourceType.Layer, _involvedObjects[1][0])) as Layer;
				if (other == null) return false;
				int otherIndex = _involvedObjects.Length == 1 ? _involvedObjects[0][1] : _involvedObjects[1][1];
				if (other.IsDeletedOrGrouped_Impl(otherIndex)) return false;
				IGeoObject geo = l.GetGeoObject_Unsorted_Impl(index);
				// If the stored part no longer exists, the vertex is searched by its stored
				// coordinate; a negative vertex index afterwards is treated as not found.
				if (geo.PartCount <= _partIndex) {
					FindVertex(geo, _overlappingEdges[0], ref _partIndex, ref _vertexIndex);
					if (_vertexIndex < 0) return false;
				}
				IGeoObject geoOther = other.GetGeoObject_Unsorted_Impl(otherIndex);
				if (geoOther.PartCount <= _overlappingPartIndex) {
					FindVertex(geoOther, _overlappingEdges[2], ref _overlappingPartIndex, ref _overlappingVertexIndex);
					if (_overlappingVertexIndex < 0) return false;
				}
				Point[] coords = geo.GetCoords(_partIndex);
				// Stored indices are trusted only while they still point at the stored start
				// point; otherwise the start point is searched again and the indices are moved,
				// and these field updates carry over to later calls.
				if (coords.Length <= _vertexIndex || !coords[_vertexIndex].Equals(_overlappingEdges[0])) {
					FindVertex(geo, _overlappingEdges[0], ref _partIndex, ref _vertexIndex);
					if (_vertexIndex < 0) return false;
					coords = geo.GetCoords(_partIndex);
				}
				// The edge end is refreshed from the current geometry as the next vertex, wrapping
				// to vertex 0 after the last one.
				_overlappingEdges[1] = coords[(_vertexIndex + 1) % coords.Length];
				Point[] coordsOther = geoOther.GetCoords(_overlappingPartIndex);
				if (coordsOther.Length <= _overlappingVertexIndex || !coordsOther[_overlappingVertexIndex].Equals(_overlappingEdges[2])) {
					FindVertex(geoOther, _overlappingEdges[2], ref _overlappingPartIndex, ref _overlappingVertexIndex);
					if (_overlappingVertexIndex < 0) return false;
					coordsOther = geoOther.GetCoords(_overlappingPartIndex);
				}
				_overlappingEdges[3] = coordsOther[(_overlappingVertexIndex + 1) % coordsOther.Length];
				return SegmentsIntersect(_overlappingEdges[0], _overlappingEdges[1], _overlappingEdges[2], _overlappingEdges[3]);
			} catch {
				l.RollbackTransaction();
				throw;
			} finally {
				l.CommitTransaction();
			}
		}

		/// <summary>
		/// Gnomonic projection centred at center: div is the cosine of the angular distance from
		/// the centre, and the centre itself maps to (0, 0).
		/// </summary>
		private static PointD GnomonicProj(Point center, Point p, double sinPhi1, double cosPhi1) {
			double cosPhi = Math.Cos(p.Y * TO_RAD);
			double sinPhi = Math.Sin(p.Y * TO_RAD);
			double cosLambda = Math.Cos((p.X - center.X) * TO_RAD);
			double div = sinPhi1 * sinPhi + cosPhi1 * cosPhi * cosLambda;
			return new PointD(cosPhi * Math.Sin((p.X - center.X) * TO_RAD) / div,
				(cosPhi1 * sinPhi - sinPhi1 * cosPhi * cosLambda) / div);
		}

		public static bool SegmentsIntersect(Point p1, Point p2, Point q1, Point q2) {
			// No overlap if Point-Wise equal
			if (p1 == q1 || p1 == q2 || p2 == q1 || p2 == q2) {
				return false;
			}

			// Check if bounding boxes overlap
			BoundingBox bb1 = new BoundingBox(p1);
			bb1.Extend(p2);
			// A cheap rejection test on the bounding boxes runs before the trigonometry.
			BoundingBox bb2 = new BoundingBox(q1);
			bb2.Extend(q2);
			if (!bb1.Overlaps(bb2))
				return false;

			// Do a full overlap test.

			// We (implicitly) use an azimuthal gnomonic projection with the center at p1 to estimate the build the determinant.
			// This way the numerical errors are kept small
			double cosPhi1 = Math.Cos(p1.Y * TO_RAD); 
			double sinPhi1 = Math.Sin(p1.Y * TO_RAD);
			// The gnomonic projection maps great-circle arcs to straight lines, so a plain line
			// intersection in the projected plane decides the test; p1 is the centre, so it sits
			// at the origin.
			PointD p1a = new PointD(0, 0);
			PointD p1b = GnomonicProj(p1, p2, sinPhi1, cosPhi1);
			PointD p2a = GnomonicProj(p1, q1, sinPhi1, cosPhi1);
			PointD p2b = GnomonicProj(p1, q2, sinPhi1, cosPhi1);

			// The cross product of the two direction vectors is zero for parallel or collinear
			// segments, and those are reported as not intersecting.
			double det = (p2b.Y - p2a.Y) * (p1b.X - p1a.X) - (p2b.X - p2a.X) * (p1b.Y - p1a.Y);
			if (det == 0) // Parallel
				return false;

			// s1 is the position along p and s2 the position along q, and both must lie in [0, 1];
			// for p (0,0)-(2,0) and q (1,-1)-(1,1): det = 4, s1 = 2/4 = 0.5 and s2 = 2/4 = 0.5, so
			// the segments cross at their midpoints.
			double s1 = ((p2b.X - p2a.X) * (p1a.Y - p2a.Y) - (p2b.Y - p2a.Y) * (p1a.X - p2a.X)) / det;
			if (s1 < 0 || s1 > 1)
				return false;

			double s2 = ((p1b.X - p1a.X) * (p1a.Y - p2a.Y) - (p1b.Y - p1a.Y) * (p1a.X - p2a.X)) / det;
			if (s2 < 0 || s2 > 1)
				return false;

			return true;
		}

		public override bool IsIdentical(EditorError err) {
			IntersectionError ie = (IntersectionError) err;
			// Errors match when each edge has the same end points in either direction, whether the
			// two edges are in the same order or swapped between the errors.
			if (((ie._overlappingEdges[0].Equals(_overlappingEdges[0]) && ie._overlappingEdges[1].Equals(_overlappingEdges[1])) ||
				(ie._overlappingEdges[1].Equals(_overlappingEdges[0]) && ie._overlappingEdges[0].Equals(_overlappingEdges[1])))
				&& ((ie._overlappingEdges[2].Equals(_overlappingEdges[2]) && ie._overlappingEdges[3].Equals(_overlappingEdges[3])) ||
				(ie._overlappingEdges[3].Equals(_overlappingEdges[2]) && ie._overlappingEdges[2].Equals(_overlappingEdges[3])))
				|| ((ie._overlappingEdges[0].Equals(_overlappingEdges[2]) && ie._overlappingEdges[1].Equals(_overlappingEdges[3])) ||
				(ie._overlappingEdges[1].Equals(_overlappingEdges[2]) && ie._overlappingEdges[0].Equals(_overlappingEdges[3])))
				&& ((ie._overlappingEdges[2].Equals(_overlappingEdges[0]) && ie._overlappingEdges[3].Equals(_overlappingEdges[1])) ||
				(ie._overlappingEdges[3].Equals(_overlappingEdges[0]) && ie._overlappingEdges[2].Equals(_overlappingEdges[1]))))
				return true;
			return false;
		}

	}
}
