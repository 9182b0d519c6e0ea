/*
 * Detects and repairs an object on the tracked layer whose stored centroid does not lie inside its
 * own shape. Most members open a transaction on the layer and commit it in a finally block,
 * rolling back first when an exception escapes; readers take a read lock, AutoCorrect a write
 * lock. StillValid tests the centroid against every ring of the object, and AutoCorrect writes a
 * new centroid, then calls StillValid to decide whether a fallback point is needed. CanShow
 * depends on BoundingBox, which is empty once the object is deleted or grouped.
 */
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces.Editor;
using SymeLor.GeoMarketing.Interfaces;
using System.Drawing;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Editor
{
	/// <summary>
	/// Flags an object whose stored centroid lies outside its area.
	/// </summary>
	class CentroidOutsideError: EditorError
	{
		/// <summary>
		/// Records one involved-object pair, the tracked layer's integer key and the object's
		/// unsorted index; every member reads element 1 of that pair as the object index.
		/// </summary>
		public CentroidOutsideError(ErrorTracker tracker, int id, int objectIndex):
			base(tracker, id, ErrorTypes.CentroidOutsidePolygon, new PairOf<int>[] { new PairOf<int>(Tools.GetIntKey(((IProjectMember)tracker.TrackedLayer).Key), objectIndex) })
		{
		}

		public override BoundingBox BoundingBox
		{
			get
			{
				Layer l=_tracker.TrackedLayer as Layer;

				Transaction trans=l.StartAndGetTransaction(null);
				try
				{
					l.ReadLock(trans);

					int go=_involvedObjects[0][1];
					if(l.IsDeletedOrGrouped_Impl(go))
						return BoundingBox.CreateEmptyBoundingBox();

					BoundingBox result=l.GetGeoObjectBox_Unsorted_Impl(go);

					Point p=l.GetGeoObjectCentroid_Unsorted_Impl(go);
					// The centroid is included so the box covers it even when it lies outside the
					// shape.
					result.Add(p);

					return result;
				}
				catch
				{
					l.RollbackTransaction();
					throw;
				}
				finally
				{
					l.CommitTransaction();
				}
			}
		}

		internal override void Draw(BoundingBox geoBox, SymeLor.GeoMarketing.LowLevelBackend.DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance)
		{
			Layer l=_tracker.TrackedLayer as Layer;

			Transaction trans=l.StartAndGetTransaction(null);
			try
			{
				l.ReadLock(trans);

				dm.LayerType=LayerType.Polygon;

				int go=_involvedObjects[0][1];
				if(l.IsDeletedOrGrouped_Impl(go))
					return;

				Point centroid=l.GetGeoObjectCentroid_Unsorted_Impl(go);

				PointF p=dm.LDC.FromLayoutToClipBoxPixel_Float(dm.Transformation.ApplyForward(dm.Projection.Project(centroid)));

				// Two 16-pixel lines, reaching 8 pixels each way, draw a cross centred on the
				// centroid.
				dm.DrawPixelLine(new PointF(p.X, p.Y-8), new PointF(p.X, p.Y+8), 0);
				dm.DrawPixelLine(new PointF(p.X-8, p.Y), new PointF(p.X+8, p.Y), 0);
			}
			catch
			{
				l.RollbackTransaction();
				throw;
			}
			finally
			{
				l.CommitTransaction();
			}
		}

		public override bool CanShow
		{
			get { return !BoundingBox.IsEmpty(); }
		}

		public override RECTANGLE GetFitRectangle(Backend.Layer l, Backend.Map editorMap)
		{
			int go=_involvedObjects[0][1];
			// Starts inverted so the first AddL replaces it; returned unchanged for a deleted or
			// grouped object.
			RECTANGLE result=new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);

			if(l.IsDeletedOrGrouped_Impl(go))
				return result;

			IGeoObject geoObject=l.GetGeoObject_Unsorted_Impl(go);
			Point[][] coords=geoObject.GetCoords();
			bool secondPoint=true;
			foreach(Point[] coCluster in coords)
				foreach(Point p in coCluster)
					result=result.AddL(editorMap.GeoToLayout(p, out secondPoint));

			// The stored centroid is added after all vertices so the view covers it too.
			result=result.AddL(editorMap.GeoToLayout(geoObject.Centroid, out secondPoint));

			// The margins below use integer division, so an extent under 10 gets none, e.g. width
			// 9 gives 9/10 = 0.
			int width=result.AbsWidth;
			int height=result.AbsHeight;

			// Adds a 10% margin on each side so the shape and its centroid are not drawn at the
			// edge of the view.
			result.Left-=width/10;
			result.Right+=width/10;
			result.Top+=height/10;
			result.Bottom-=height/10;

			return result;
		}

		public override bool CanAutoCorrect
		{
			get
			{
				// No member-layer check is made, unlike the vertex-based errors.
				return true;
			}
		}

		public override void AutoCorrect()
		{
			Layer l=_tracker.TrackedLayer as Layer;
			Transaction trans=l.StartAndGetTransaction("TA_Autocorrect");

			try
			{
				l.WriteLock(trans);

				int go=_involvedObjects[0][1];
				if(l.IsDeletedOrGrouped_Impl(go))
					return;

				IGeoObject geoObject=l.GetGeoObject_Unsorted_Impl(go);

				// Recomputed as a polygon centroid whatever the layer type.
				Point mp=UnboundGeoObject.CalcCentroid(LayerType.Polygon, geoObject);

				// The setter takes a sorted index, while this class stores the unsorted one.
				l.SetGeoObjectCentroid(l.UnsortedIndexToSortedIndex_Impl(go), mp);

				// When the calculated centroid still lies outside, as with concave shapes, a point
				// from GetGeoRandomPoint_Unsorted is used instead.
				if(StillValid())
				{
					// StillValid reads the centroid just written, so true here means the new point
					// is still outside.
					mp=l.GetGeoRandomPoint_Unsorted(go);
					l.SetGeoObjectCentroid(l.UnsortedIndexToSortedIndex_Impl(go), mp);
				}
			}
			catch
			{
				l.RollbackTransaction();
				throw;
			}
			finally
			{
				l.CommitTransaction();
			}
		}

		public override bool UsesMarkAndDelete
		{
			get { return false; }
		}

		public override bool StillValid()
		{
			Layer l=_tracker.TrackedLayer as Layer;

			Transaction trans=l.StartAndGetTransaction(null);
			try
			{
				l.ReadLock(trans);

				int go=_involvedObjects[0][1];
				if(l.IsDeletedOrGrouped_Impl(go))
					return false;

				IGeoObject geoObject=l.GetGeoObject_Unsorted_Impl(go);

				bool crossed=false;
				// Even-odd rule: a point inside an outer ring and one hole toggles twice, so it
				// counts as outside.
				foreach(Point[] pts in geoObject.GetCoords())
				{
					// Each ring, outer or hole, is tested against the stored centroid.
					if(GeometryTools.PointInPolygon(geoObject.Centroid, pts))
						crossed=!crossed;
				}

				// True, meaning the error still holds, when an even number of rings contain the
				// centroid, including none.
				return !crossed;
			}
			catch
			{
				l.RollbackTransaction();
				throw;
			}
			finally
			{
				l.CommitTransaction();
			}
		}

		public override bool IsIdentical(EditorError err)
		{
			CentroidOutsideError ioe=(CentroidOutsideError)err;
			
			// Matches on the object alone, since an object has a single centroid.
			return ioe._involvedObjects[0][1]==_involvedObjects[0][1];
		}
	}
}
