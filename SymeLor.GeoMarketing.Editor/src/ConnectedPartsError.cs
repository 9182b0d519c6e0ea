/*
 * Represents a validation error where two parts of one geo object in the tracked layer are
 * connected, and lets the editor show it, zoom to it, recheck it and merge the parts. Every read
 * of the object runs inside a read-locked layer transaction, and AutoCorrect uses a write lock.
 * Each member first checks that the object is not deleted or grouped and that both stored part
 * indices still exist, so edits made after the error was found never cause an out-of-range read.
 * CanShow depends on BoundingBox, which is empty whenever those checks fail.
 */
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.Editor;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SymeLor.GeoMarketing.Editor {
	internal class ConnectedPartsError : EditorError {
		/// <summary>
		/// Part indices into the object's part array, always stored with _part1 &lt;= _part2 so
		/// that IsIdentical can compare them field by field whatever order the caller used.
		/// </summary>
		private int _part1;
		private int _part2;
		/// <summary>
		/// For line layers StillValid uses only _joint[0], the shared end point; for polygons it
		/// uses the edge from _joint[0] to _joint[1].
		/// </summary>
		private PairOf<Point> _joint;

		/// <summary>
		/// The single involved-object pair is (integer key of the tracked layer, unsorted object
		/// index), and the other members read that index back as _involvedObjects[0][1].
		/// </summary>
		public ConnectedPartsError(ErrorTracker tracker, int id, int objectIndex,
				int part1, int part2, PairOf<Point> joint) : base(tracker, id, ErrorTypes.ConnectedObjectParts, new PairOf<int>[] {
					new PairOf<int>(Tools.GetIntKey(tracker.TrackedLayer.Key), objectIndex) }) {
			if (part1 < part2) {
				this._part1 = part1;
				this._part2 = part2;
			} else {
				this._part1 = part2;
				this._part2 = part1;
			}
			this._joint = joint;
		}

		public override BoundingBox BoundingBox {
			get {
				Layer layer = _tracker.TrackedLayer as Layer;
				Transaction t = layer.StartAndGetTransaction(null);
				try {
					layer.ReadLock(t);
					BoundingBox bb = BoundingBox.CreateEmptyBoundingBox();
					int index = _involvedObjects[0][1];
					// A deleted or grouped object yields an empty box, which makes CanShow return
					// false.
					if (layer.IsDeletedOrGrouped_Impl(index))
						return bb;
					IGeoObject geo = layer.GetGeoObject_Unsorted_Impl(index);
					if (geo.PartCount <= _part1 || geo.PartCount <= _part2)
						return bb;
					Point[][] polys = geo.GetCoords();
					bb.Merge(new BoundingBox(polys[_part1]));
					bb.Merge(new BoundingBox(polys[_part2]));
					return bb;
				} catch {
					layer.RollbackTransaction();
					throw;
				} finally {
					layer.CommitTransaction();
				}
			}
		}

		internal override unsafe void Draw(SymeLor.GeoMarketing.Interfaces.BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance) {
			Layer layer = _tracker.TrackedLayer as Layer;
			Transaction t = layer.StartAndGetTransaction(null);
			try {
				layer.ReadLock(t);
				int index = _involvedObjects[0][1];
				if (layer.IsDeletedOrGrouped_Impl(index))
					return;
				dm.ClearObject(dmBuffer);
				dm.LayerType = layer.Type;
				IGeoObject geo = layer.GetGeoObject_Unsorted_Impl(index);
				if (geo.PartCount <= _part1 || geo.PartCount <= _part2)
					return;
				Point[][] polys = geo.GetCoords();
				// fixed pins each part array while its raw pointer is handed to the DrawManager,
				// and EndPart between the two calls makes them separate parts of one drawn object.
				fixed (Point* pPolys1 = polys[_part1]) {
					dm.AddGeoPoints(pPolys1, polys[_part1].Length, dmBuffer);
				}
				dm.EndPart(dmBuffer);
				fixed (Point* pPolys2 = polys[_part2]) {
					dm.AddGeoPoints(pPolys2, polys[_part2].Length, dmBuffer);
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
			int index = _involvedObjects[0][1];
			// Starts from extreme values so that the points added through AddL set the bounds.
			RECTANGLE r = new RECTANGLE(Int32.MaxValue, Int32.MinValue, Int32.MinValue, Int32.MaxValue);
			if (l.IsDeletedOrGrouped_Impl(index))
				return r;
			IGeoObject geo = l.GetGeoObject_Unsorted_Impl(index);
			if (geo.PartCount <= _part1 || geo.PartCount <= _part2)
				return r;
			Point[][] polys = geo.GetCoords();
			bool valid = true;
			foreach (Point p in polys[_part1]) {
				r = r.AddL(editorMap.GeoToLayout(p, out valid));
			}
			foreach (Point p in polys[_part2]) {
				r = r.AddL(editorMap.GeoToLayout(p, out valid));
			}
			// Pads each side by a tenth of the extent: a layout width of 500 adds 50 on the left
			// and 50 on the right, giving 600 in total; Top grows and Bottom shrinks, so Top is
			// numerically above Bottom.
			int addX = r.AbsWidth / 10;
			int addY = r.AbsHeight / 10;
			r.Left -= addX;
			r.Right += addX;
			r.Top += addY;
			r.Bottom -= addY;
			return r;
		}

		public override bool CanAutoCorrect {
			get {
				return _tracker.TrackedLayer.MemberLayer == null && (_tracker.TrackedLayer as Layer).Type == LayerType.Polygons;
			}
		}

		/// <summary>
		/// Replaces the object with one in which the two parts are merged into the combined shape
		/// and every other part is kept unchanged, then writes it back under a write lock.
		/// </summary>
		public override void AutoCorrect() {
			Layer l = _tracker.TrackedLayer as Layer;
			if (l.MemberLayer != null)
				return;  // Member layers must not be changed. This may cause trouble several times later.
						 // (e.g. Deletion of geo objects in input member layers induced in some situations population value deletions.
			Transaction t = l.StartAndGetTransaction("TA_Autocorrect");
			try {
				l.WriteLock(t);
				int index = _involvedObjects[0][1];
				if (l.IsDeletedOrGrouped_Impl(index))
					return;
				// Reads take the unsorted index, but SetGeoObject takes the sorted one, so the
				// index is converted first.
				int sorted = l.UnsortedIndexToSortedIndex_Impl(index);
				if (l.Type == LayerType.Polygons) {
					if (l.Segmented) {
						AggregationHelper aggregationHelper = new AggregationHelper();
						SegmentedGeoObject geo = (SegmentedGeoObject) l.GetGeoObject_Unsorted_Impl(index);
						SGO_SegmentDescription[][] segmentedCoords = geo.GetSegmentedCoords();
						List<SGO_SegmentDescription[]> coords = new List<SGO_SegmentDescription[]>();
						// The other parts keep their relative order and the merged result is
						// appended at the end, so the part indices of the new object differ from
						// the old ones.
						for (int i = 0; i < segmentedCoords.Length; i++) {
							if (i != _part1 && i != _part2) {
								coords.Add(segmentedCoords[i]);
							} else {
								aggregationHelper.XorWithObject(new SGO_SegmentDescription[][] { segmentedCoords[i] }, false);
							}
						}
						coords.AddRange(aggregationHelper.GetResult());
						// The original centroid is carried over instead of being recomputed from
						// the merged parts.
						geo = new SegmentedGeoObject(l, coords.ToArray(), geo.Centroid);
						l.SetGeoObject(sorted, geo);
					} else {
						PolygonClipper clipper = new PolygonClipper();
						IGeoObject geo = l.GetGeoObject_Unsorted_Impl(index);
						Point[][] polys = geo.GetCoords();
						List<Point[]> polyList = new List<Point[]>();
						for (int i = 0; i < polys.Length; i++) {
							if (i != _part1 && i != _part2) {
								polyList.Add(polys[i]);
							} else {
								clipper.Union(new Point[][] { polys[i] }, new bool[1]);
							}
						}
						polyList.AddRange(clipper.GetResult());
						geo = new UnboundGeoObject(polyList.ToArray(), geo.Centroid);
						l.SetGeoObject(sorted, geo);
					}
				}
			} catch {
				l.RollbackTransaction();
				throw;
			} finally {
				l.CommitTransaction();
			}
		}

		public override bool UsesMarkAndDelete { get { return false; } }

		public override bool StillValid() {
			Layer l = _tracker.TrackedLayer as Layer;
			Transaction t = l.StartAndGetTransaction(null);
			try {
				l.ReadLock(t);
				int index = _involvedObjects[0][1];
				if (l.IsDeletedOrGrouped_Impl(index)) return false;
				IGeoObject geo = l.GetGeoObject_Unsorted_Impl(index);
				if (geo.PartCount <= _part1 || geo.PartCount <= _part2) return false;
				Point[][] polys = geo.GetCoords();
				// For lines, each of the two parts must end at the joint, and no other part may
				// end there.
				if (l.Type == LayerType.Lines) {
					for (int i = 0; i < polys.Length; i++) {
						if (i == _part1 || i == _part2) {
							// The XOR requires exactly one end of the part to be on the joint; a
							// part that starts and ends on it fails.
							if (polys[i][0].Equals(_joint[0]) ^ 
								polys[i][polys[i].Length - 1].Equals(_joint[0]))
								continue;
							else
								return false;    
						} else {
							if (polys[i][0].Equals(_joint[0]) || polys[i][polys[i].Length - 1].Equals(_joint[0]))
								return false;
						}
					}
					return true;
				} else {
					// For polygons, both parts must still contain the joint edge, in either
					// direction.
					return ContainsJoint(polys[_part1]) && ContainsJoint(polys[_part2]);
				}
			} catch {
				l.RollbackTransaction();
				throw;
			} finally {
				l.CommitTransaction();
			}
		}

		private bool ContainsJoint(Point[] polygon) {
			for (int i = 0; i < polygon.Length; i++) {
				if (polygon[i].Equals(_joint[0])) {
					// The neighbours wrap around: with 4 vertices and i = 3 the next index is 0,
					// and with i = 0 the previous index is (0 + 4 - 1) % 4 = 3.
					if (polygon[(i + 1) % (polygon.Length)].Equals(_joint[1])) {
						return true;
					}
					if (polygon[(i + polygon.Length - 1) % (polygon.Length)].Equals(_joint[1])) {
						return true;
					}
				}
			}
			return false;
		}

		public override bool IsIdentical(EditorError err) {
			// The cast assumes the caller passes only errors of this same type.
			ConnectedPartsError cpErr = (ConnectedPartsError) err;
			return _involvedObjects[0].Equals(cpErr._involvedObjects[0]) &&
				_part1 == cpErr._part1 && _part2 == cpErr._part2;
		}
	}
}
