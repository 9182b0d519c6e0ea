/*
 * Represents a segment that is longer than the maximum-distance preference, running from one
 * vertex to its successor in one object of the tracked layer. The vertex coordinate is stored so
 * that StillValid can find the vertex again through FindVertex after edits before it compares the
 * segment length with the preference. The bounding box, fit rectangle and drawing cover only that
 * segment, wrapping to the first vertex after the last one. AutoCorrect splits the segment by
 * inserting evenly spaced vertices computed in a projection centred on the segment, then writes
 * the repaired object back in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces.Editor;

namespace SymeLor.GeoMarketing.Editor
{
	class VerticesTooWideError: EditorError
	{
		int _partIndex;
		int _vertexIndex;
		int _nextVertexIndex;
		Point _vertex;
		Point _nextVertex;

		public VerticesTooWideError(ErrorTracker tracker, int id, int objectIndex, int partIndex, int vertexIndex, Point vertex, Point nextVertex):
			base(tracker, id, ErrorTypes.VerticesTooWide, new PairOf<int>[] { new PairOf<int>(Tools.GetIntKey(((IProjectMember)tracker.TrackedLayer).Key), objectIndex) })
		{
			_partIndex=partIndex;
			_vertexIndex=vertexIndex;
			_vertex=vertex;
			_nextVertex=nextVertex;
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

					// As with the angle error, polygons accept any index below the vertex count,
					// while other layer types return the whole part's box once the index reaches
					// the last vertex.
					if(l.Type==LayerType.Polygon)
					{
						if(co.Length<=_vertexIndex)
							return new BoundingBox(co);
					}
					else if(co.Length-1<=_vertexIndex)
						return new BoundingBox(co);

					// The box spans only the vertex and its successor: in a polygon with four
					// vertices and index 3, the successor is vertex 0.
					BoundingBox result=new BoundingBox(co[(_vertexIndex)]);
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

		internal unsafe override void Draw(BoundingBox geoBox, SymeLor.GeoMarketing.LowLevelBackend.DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance)
		{
			Layer l=_tracker.TrackedLayer as Layer;

			l.StartAndGetTransaction(null);
			try
			{
				l.ReadLock();
				int go=_involvedObjects[0][1];

				if(l.IsDeletedOrGrouped_Impl(go))
					return;

				IGeoObject geoObject=l.GetGeoObject_Unsorted_Impl(go);
				if(geoObject.PartCount<=_partIndex)
					return;

				Point[] co=geoObject.GetCoords()[_partIndex];
				if(co.Length<=_vertexIndex)
					return;

				dm.LayerType=LayerType.Polyline;
				dm.ClearObject(dmBuffer);
				// fixed pins the array so that pointer offsets into it stay valid while
				// AddGeoPoints reads them.
				fixed(Point* pp=co)
				{
					// Below the last vertex, two consecutive points are added. At the last vertex
					// the closing segment is drawn by adding the last point and then the first.
					if(_vertexIndex<co.Length-1)
						dm.AddGeoPoints(pp+_vertexIndex, 2, dmBuffer);
					else
					{
						dm.AddGeoPoints(pp+_vertexIndex, 1, dmBuffer);
						dm.AddGeoPoints(pp, 1, dmBuffer);
					}
				}
				dm.DrawObject(0, -1, -1, dmBuffer);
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
			RECTANGLE result=new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);

			if(l.IsDeletedOrGrouped_Impl(go))
				return result;

			IGeoObject geoObject=l.GetGeoObject_Unsorted_Impl(go);
			if(geoObject.PartCount<=_partIndex)
				return result;

			Point[] co=geoObject.GetCoords()[_partIndex];
			if(co.Length<=_vertexIndex)
				return result;

			// Uses the vertex and its successor only. The inverted start rectangle is returned
			// unchanged when the vertex cannot be resolved, and the rectangle is then widened by
			// its own size on each side.
			for(int i=0;i<=1;i++)
			{
				Point p=co[(_vertexIndex+i)%co.Length];
				bool b=true;
				result=result.AddL(editorMap.GeoToLayout(p, out b));
			}
			int width=result.AbsWidth;
			int height=result.AbsHeight;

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

				// Repeats the CanAutoCorrect test under the write lock. Every early return below
				// still commits in finally.
				if(l.MemberLayer!=null)
					return;

				int go=_involvedObjects[0][1];
				if(l.IsDeletedOrGrouped_Impl(go))
					return;

				int sortedIndex=l.UnsortedIndexToSortedIndex_Impl(go);

				IGeoObject geoObject=l.GetGeoObject_Unsorted_Impl(go);

				if(geoObject.PartCount<=_partIndex)
					return;

				Point[][] points2=geoObject.GetCoords();
				if(points2[_partIndex].Length<=_vertexIndex)
					return;

				Point vertex=points2[_partIndex][_vertexIndex];
				// The successor wraps, so at the last vertex the segment runs back to vertex 0.
				Point nextVertex=points2[_partIndex][(_vertexIndex+1)%points2[_partIndex].Length];

				double l1=GeometryTools.GeoDistance(vertex, nextVertex);
				EditorPreferences pref=((EditorSession)_tracker.Session).Facade.Preferences;
				// Example: a length of 30 with a maximum of 10 gives 30 / 0.8 / 10 = 3.75, which
				// rounds up to 4 intervals and 3 new vertices. Each piece is then about 7.5, below
				// the maximum of 10.
				int intervalCount=(int)Math.Ceiling(l1/0.8/pref.MaximumDistance);

				// A segment that needs at most one interval is left as it is.
				if(intervalCount<=1)
					return;

				System.Collections.Generic.List<Point> vertices=new System.Collections.Generic.List<Point>(points2[_partIndex]);
				int insertIndex=_vertexIndex+1;

				BoundingBox bb=new BoundingBox(vertex);
				bb.Extend(nextVertex);

				//koordinatenwerte per Loxodrome berechnen
				byte[] data=new byte[64];
				// The first byte selects the coordinate system and the longitude centre of the
				// segment's box is copied from offset 2. The other branch also copies the latitude
				// centre from offset 6.
				if(pref.CorrectLargeDistanceFollowingLoxodrome)
				{
					data[0]=(byte)CoordinateSystemIds.HighResolutionEquidistantCylindrical;
					data[1]=(byte)0;

					byte[] longPos=BitConverter.GetBytes(bb.LongCenter);

					for(int i=0;i<longPos.Length;i++)
						data[i+2]=longPos[i];
				}
				else
				{
					data[0]=(byte)CoordinateSystemIds.NormalResolutionNotEquidistantCylindrical;
					data[1]=(byte)5;

					byte[] longPos=BitConverter.GetBytes(bb.LongCenter);
					byte[] latPos=BitConverter.GetBytes(bb.LatCenter);

					for(int i=0;i<longPos.Length;i++)
						data[i+2]=longPos[i];

					for(int i=0;i<latPos.Length;i++)
						data[i+6]=latPos[i];
				}

				// The projection is built from the layer's project backend using this parameter
				// buffer.
				IProjection p2=_tracker.TrackedLayer.Project.Backend.CreateProjection(data);

				PointF projVert=p2.Project(vertex);
				PointF projNextVert=p2.Project(nextVertex);
				PointF outer=new PointF(projNextVert.X-projVert.X, projNextVert.Y-projVert.Y);

				// Points at fractions 1/n up to (n-1)/n of the projected vector are unprojected
				// and inserted in order after the vertex. With n = 4 that gives three points at a
				// quarter, a half and three quarters of the way.
				for(int i=1;i<intervalCount;i++)
				{
					PointF insertPoint=new PointF(projVert.X+i*outer.X/intervalCount, projVert.Y+i*outer.Y/intervalCount);

					Point unproj=p2.Unproject(insertPoint);

					vertices.Insert(insertIndex++, unproj);
				}

				points2[_partIndex]=vertices.ToArray();
				UnboundGeoObject newObject=new UnboundGeoObject(points2, geoObject.Centroid);

				newObject.Repair(l.Type);

				long dataIndex=long.MaxValue;

				// SetGeoObject takes the sorted index, which is why the unsorted index was
				// converted above.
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

				// If the part is missing, the vertex is looked up by coordinate, and when it is
				// found the checks go on with the new indices.
				if(geoObject.PartCount<=_partIndex)
				{
					FindVertex(geoObject);
					if(_vertexIndex<0)
						return false;
				}

				Point[] co=geoObject.GetCoords()[_partIndex];
				if(co.Length<=_vertexIndex)
				{
					// After the vertex is found again, the check runs again recursively with the
					// new indices.
					FindVertex(geoObject);
					if(_vertexIndex>=0)
						return StillValid();

					return false;
				}

				Point actP=co[_vertexIndex];

				if(!actP.Equals(_vertex))
				{
					FindVertex(geoObject);
					if(_vertexIndex>=0)
						return StillValid();

					return false;
				}

				// The successor is read from the current coordinates with wrap-around rather than
				// taken from _nextVertex.
				Point nextP=co[(_vertexIndex+1)%co.Length];

				double dist=GeometryTools.GeoDistance(actP, nextP);

				// The test is strictly greater than, so a segment exactly at the maximum is not an
				// error.
				return (dist>((EditorSession)_tracker.Session).Facade.Preferences.MaximumDistance);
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
			VerticesTooWideError asae=(VerticesTooWideError)err;
			
			// Matches on object, part index and vertex index rather than on coordinates. An
			// argument of another error type throws on the cast.
			return asae._involvedObjects[0][1]==_involvedObjects[0][1]&&asae._partIndex==_partIndex&&asae._vertexIndex==_vertexIndex;
		}
	}
}
