/*
 * Represents an acute-angle error at one vertex of one object on the tracked layer. It keeps the
 * part index, the vertex index and the vertex coordinate. StillValid reads the object under a read
 * lock, finds the vertex again by coordinate through FindVertex when the indices no longer match,
 * and tests the angle with its two neighbours against the minimum-angle preference. The bounding
 * box and fit rectangle cover the vertex and its neighbours, and AutoCorrect removes the vertex
 * and writes the repaired object back in one transaction.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.Editor;
using System.Drawing;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Editor
{
	class AcuteAngleError: EditorError
	{
		/// <summary>
		/// The part and vertex indices are only a cache that FindVertex overwrites from _vertex,
		/// and StillValid treats a negative vertex index as not found.
		/// </summary>
		int _partIndex;
		int _vertexIndex;
		Point _vertex;

		public AcuteAngleError(ErrorTracker tracker, int id, int objectIndex, int partIndex, int vertexIndex, Point vertex):
			base(tracker, id, ErrorTypes.AcuteAngle, new PairOf<int>[] { new PairOf<int>(Tools.GetIntKey(((IProjectMember)tracker.TrackedLayer).Key), objectIndex) })
		{
			_partIndex=partIndex;
			_vertexIndex=vertexIndex;
			_vertex=vertex;
		}

		public override BoundingBox BoundingBox
		{
			get
			{
				Layer l=_tracker.TrackedLayer as Layer;

				l.StartAndGetTransaction(null);
				try
				{
					l.ReadLock();
					int go=_involvedObjects[0][1];

					if(l.IsDeletedOrGrouped_Impl(go))
						return BoundingBox.CreateEmptyBoundingBox();

					IGeoObject geoObject=l.GetGeoObject_Unsorted_Impl(go);
					if(geoObject.PartCount<=_partIndex)
						return l.GetGeoObjectBox_Unsorted_Impl(go);

					Point[] co=geoObject.GetCoords()[_partIndex];
					if(co.Length==0)
						return l.GetGeoObjectBox_Unsorted_Impl(go);

					// Polygons wrap around, so any index below the vertex count can be used. For
					// other layer types the last vertex has no successor, so the box of the whole
					// part is returned instead.
					if(l.Type==LayerType.Polygon)
					{
						if(co.Length<=_vertexIndex)
							return new BoundingBox(co);
					}
					else if(co.Length-1<=_vertexIndex)
						return new BoundingBox(co);

					// Neighbour indices wrap around: with five vertices and index 0, the box spans
					// vertices 4, 0 and 1.
					BoundingBox result=new BoundingBox(co[(_vertexIndex+co.Length-1)%co.Length]);

					result.Extend(co[_vertexIndex]);
					result.Extend(co[(_vertexIndex+1)%co.Length]);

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

			l.StartAndGetTransaction(null);
			try
			{
				dm.LayerType=LayerType.Polygon;

				PointF p=dm.LDC.FromLayoutToClipBoxPixel_Float(dm.Transformation.ApplyForward(dm.Projection.Project(_vertex)));

				// Only the stored coordinate is drawn, as a 10 by 10 pixel ellipse, and the object
				// itself is not read.
				dm.DrawPixelEllipse(p, 10, 10, -1, 0);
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
			// Starts inverted, with left at int.MaxValue and right at int.MinValue, and is
			// returned that way when the vertex cannot be resolved.
			RECTANGLE result=new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);

			if(l.IsDeletedOrGrouped_Impl(go))
				return result;

			IGeoObject geoObject=l.GetGeoObject_Unsorted_Impl(go);
			if(geoObject.PartCount<=_partIndex)
				return result;

			Point[] co=geoObject.GetCoords()[_partIndex];
			if(co.Length<=_vertexIndex)
				return result;

			for(int i=-1;i<=1;i++)
			{
				Point p=co[(_vertexIndex+co.Length+i)%co.Length];
				bool b=true;
				result=result.AddL(editorMap.GeoToLayout(p, out b));
			}
			int width=result.AbsWidth;
			int height=result.AbsHeight;

			// Grows the rectangle by its own width and height on every side, so the result is
			// three times as wide and tall as the three points.
			result.Left-=width;
			result.Right+=width;
			result.Top+=height;
			result.Bottom-=height;

			return result;
		}

		public override bool CanAutoCorrect
		{
			get
			{
				return _tracker.TrackedLayer.MemberLayer==null;
			}
		}

		public override void AutoCorrect()
		{
			Layer l=_tracker.TrackedLayer as Layer;
			Transaction trans=l.StartAndGetTransaction("TA_Autocorrect");

			try
			{
				l.WriteLock(trans);

				// Repeats the CanAutoCorrect test under the write lock. The early returns below
				// still commit the transaction in finally.
				if(l.MemberLayer!=null)
					return;

				int go=_involvedObjects[0][1];
				if(l.IsDeletedOrGrouped_Impl(go))
					return;

				int sortedIndex=l.UnsortedIndexToSortedIndex_Impl(go);


				IGeoObject geoObject=l.GetGeoObject_Unsorted_Impl(go);

				if(geoObject.PartCount<=_partIndex)
					return;

				Point[][] points=geoObject.GetCoords();
				if(points[_partIndex].Length<=_vertexIndex)
					return;

				System.Collections.Generic.List<Point> vertices=new System.Collections.Generic.List<Point>(points[_partIndex]);
				// Removing the vertex joins its two neighbours directly. The old centroid is kept
				// and Repair is run for the layer type.
				vertices.RemoveAt(_vertexIndex);

				points[_partIndex]=vertices.ToArray();

				UnboundGeoObject newObject=new UnboundGeoObject(points, geoObject.Centroid);

				newObject.Repair(l.Type);

				long dataIndex=long.MaxValue;

				l.SetGeoObject(sortedIndex, newObject, -1, ref dataIndex);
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

		void FindVertex(IGeoObject go)
		{
			FindVertex(go, _vertex, ref _partIndex, ref _vertexIndex);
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

				// If the part is gone, the vertex is looked up by coordinate, and when it is found
				// the checks go on with the new indices without restarting.
				if(geoObject.PartCount<=_partIndex)
				{
					FindVertex(geoObject);
					if(_vertexIndex<0)
						return false;
				}

				Point[] co=geoObject.GetCoords()[_partIndex];
				if(co.Length<=_vertexIndex)
				{
					FindVertex(geoObject);
					// After the vertex is found again, the whole check runs again recursively with
					// the updated indices.
					if(_vertexIndex>=0)
						return StillValid();

					return false;
				}

				Point lastP=co[(_vertexIndex+co.Length-1)%co.Length];
				Point actP=co[(_vertexIndex)];
				Point nextP=co[(_vertexIndex+1)%co.Length];

				if(!actP.Equals(_vertex))
				{
					FindVertex(geoObject);
					if(_vertexIndex>=0)
						return StillValid();

					return false;
				}


				// Both legs and the chord between the neighbours are divided by the same constant,
				// so only their relative sizes matter in the comparison below.
				double sMal=GeometryTools.GeoDistance(lastP, actP)/6378.137f;
				double sMan=GeometryTools.GeoDistance(nextP, actP)/6378.137f;
				double sMalMan=GeometryTools.SinGeoAngle(GeometryTools.ToPoint3D(lastP), GeometryTools.ToPoint3D(actP), GeometryTools.ToPoint3D(nextP));
				double shortestDistance=GeometryTools.GeoDistance(lastP, nextP)/6378.137f;

				// The chord is the longest side when the vertex angle is right or obtuse, so this
				// rules out near-straight angles whose sine is also small.
				if(shortestDistance<sMal||shortestDistance<sMan)
				{
					// The preference is in degrees. For example, 10 becomes about 0.1745 radians
					// with a sine of about 0.1736, and the error stands while the sine of the
					// vertex angle is below that.
					double min=((EditorSession)_tracker.Session).Facade.Preferences.MinimumAngle/180.0*Math.PI;
					return (sMalMan<Math.Sin(min));
				}
				else
					return false;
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
			AcuteAngleError aae=(AcuteAngleError)err;
			
			// Compares the object index and the vertex coordinate rather than the indices. An
			// argument of another error type throws on the cast.
			return aae._involvedObjects[0][1]==_involvedObjects[0][1]&&aae._vertex.Equals(_vertex);
		}
	}
}
