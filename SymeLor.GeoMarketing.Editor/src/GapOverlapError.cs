/*
 * Represents a gap or overlap between objects as a closed outline that was captured when the error
 * was detected. Bounds, drawing and fitting come only from that stored outline and never from the
 * current layer data. The error cannot be auto-corrected, and StillValid always reports it as no
 * longer valid.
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
	internal class GapOverlapError : EditorError {
		private Point[] _outline;

		public GapOverlapError(ErrorTracker tracker, int id, PairOf<int>[] involvedObjects, Point[] outline) :
			base(tracker, id, ErrorTypes.GapOrOverlap, involvedObjects) {
			_outline = outline;
		}

		public override BoundingBox BoundingBox {
			get {
				Layer layer = _tracker.TrackedLayer as Layer;
				Transaction t = layer.StartAndGetTransaction(null);
				try {
					// The box comes from the stored outline alone, so it stays the same when the
					// layer changes.
					return new BoundingBox(_outline);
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
				dm.LayerType = LayerType.Polygons;
				dm.ClearObject(dmBuffer);
				// The outline is drawn as a single polygon part.
				fixed (Point* ol = _outline) {
					dm.AddGeoPoints(ol, _outline.Length, dmBuffer);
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
			foreach (Point p in _outline) {
				r = r.AddL(editorMap.GeoToLayout(p, out valid));
			}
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
				return false;
			}
		}

		public override void AutoCorrect() {
		}

		public override bool UsesMarkAndDelete { get { return true; } }

		public override bool StillValid() {
			// Always false, so a recheck never keeps this error.
			return false;
		}

		public override bool IsIdentical(EditorError err) {
			GapOverlapError goErr = ((GapOverlapError) err);
			// Outlines match when they have equal length and every point of the other outline
			// occurs in this one; the check ignores point order, the starting vertex, and how
			// often a point repeats.
			if (_outline.Length != goErr._outline.Length)
				return false;
			Dictionary<Point, bool> points = new Dictionary<Point, bool>();
			for (int i = 0; i < _outline.Length; i++) {
				points[_outline[i]] = true;
			}

			for (int i = 0; i < goErr._outline.Length; i++) {
				if (!points.ContainsKey(goErr._outline[i]))
					return false;
			}
			return true;
		}
	}
}
