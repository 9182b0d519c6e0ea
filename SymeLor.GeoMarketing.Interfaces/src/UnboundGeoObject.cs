/*
 * Keeps an object's geometry in memory as an array of parts, each a Point array, together with a
 * stored centroid. Repair first runs the point, line or polygon cleanup, which may drop vertices
 * or set parts to null, and RemoveEmptyParts then deletes null or too-short parts. The static
 * centroid methods accept any IGeoObject and fall back to its current Centroid when no usable part
 * exists. CalcHoles, CalcHoles_Detailed and GetContainingPart sort parts by area, so nesting is
 * judged against the smallest containing part.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	public class UnboundGeoObject:IGeoObject
	{
		private Point[][] _coordinates;
		private Point _centroid;

		public UnboundGeoObject( Point[][] coordinates, Point centroid ) {
			_coordinates=coordinates;
			_centroid=centroid;
		}

		#region IGeoObject Members

		public int PartCount {
			get {
				return _coordinates.Length;
			}
		}

		public Point[][] GetCoords() {
			return _coordinates;
		}

		public Point[] GetCoords( int part ) {
			return _coordinates[part];
		}

		public Point GetCoords( int part,int vertex ) {
			return _coordinates[part][vertex];
		}

		public void Repair( LayerType type ) {
			switch( type ) {
				case LayerType.polygon:
					RepairPolygon();
					break;
				case LayerType.line:
					RepairLine();
					break;
				case LayerType.point:
					RepairPoint();
					break;
			}
			// An unknown layer type gets a minimum of 0, so only null parts are removed.
			RemoveEmptyParts( MinPartSize( type ) );
		}

		private int MinPartSize( LayerType type ) {
			switch( type ) {
				case LayerType.polygon:
					return 3;
				case LayerType.line:
					return 2;
				case LayerType.point:
					return 1;
			}
			return 0;
		}

		private void RemoveEmptyParts( int minPartSize ) {
			// Walking backward keeps the indices of parts not yet visited valid after a removal.
			// Each removal copies the parts before and after i into an array one element shorter.
			for( int i=_coordinates.Length - 1;i >= 0;i-- ) {
				if( _coordinates[i] == null || _coordinates[i].Length < minPartSize ) {
					Point[][] newStuff=new Point[_coordinates.Length - 1][];
					Array.Copy( _coordinates,0,newStuff,0,i );
					Array.Copy( _coordinates,i + 1,newStuff,i,newStuff.Length - i );
					_coordinates=newStuff;
				}
			}
		}

		private void RepairPoint() {
			Dictionary<Point,bool> hash=new Dictionary<Point,bool>();
			for( int part=0;part < _coordinates.Length;part++ ) {
				if( _coordinates[part] != null ) {
					// Duplicates are dropped across the whole object, not only within one part.
					// Scanning each part from its end keeps the highest-index copy, so [A, B, A]
					// becomes [B, A]. Parts left empty are removed later by RemoveEmptyParts.
					for( int vertex=_coordinates[part].Length - 1;vertex >= 0;vertex-- ) {
						if( hash.ContainsKey( _coordinates[part][vertex] ) ) {
							Point[] temp=new Point[_coordinates[part].Length - 1];
							Array.Copy( _coordinates[part],0,temp,0,vertex );
							Array.Copy( _coordinates[part],vertex + 1,temp,vertex,temp.Length - vertex );
							_coordinates[part]=temp;
						} else {
							hash.Add( _coordinates[part][vertex],true );
						}
					}
				}
			}
		}
		private void RepairLine() {
			for( int part=0;part < _coordinates.Length;part++ ) {
				if( _coordinates[part] != null ) {
					// Removes runs of equal consecutive vertices, so [A, A, A, B] becomes [A, B].
					// Going backward means a removal only shifts vertices that were already
					// checked.
					for( int vertex=_coordinates[part].Length - 1;vertex > 0;vertex-- ) {
						if( _coordinates[part][vertex] == _coordinates[part][vertex - 1] ) {
							Point[] temp=new Point[_coordinates[part].Length - 1];
							Array.Copy( _coordinates[part],0,temp,0,vertex );
							Array.Copy( _coordinates[part],vertex + 1,temp,vertex,temp.Length - vertex );
							_coordinates[part]=temp;
						}
					}
					if( _coordinates[part].Length < 2 ) {
						_coordinates[part]=null;
					}
				}
			}
		}
		private void RepairPolygon() {
			for( int part=0;part < _coordinates.Length;part++ ) {
				if( _coordinates[part] != null ) {
					for( int vertex=_coordinates[part].Length - 1;vertex > 0;vertex-- ) {
						if( _coordinates[part][vertex] == _coordinates[part][vertex - 1] ) {
							Point[] temp=new Point[_coordinates[part].Length - 1];
							Array.Copy( _coordinates[part],0,temp,0,vertex );
							Array.Copy( _coordinates[part],vertex + 1,temp,vertex,temp.Length - vertex );
							_coordinates[part]=temp;
						}
					}
					if( _coordinates[part].Length < 3 ) {
						_coordinates[part]=null;
					} else {
						// A ring closed by repeating its first vertex is stored open, so [A, B, C,
						// A] becomes [A, B, C]. The length is checked again because dropping the
						// closing vertex can leave fewer than three vertices.
						if( _coordinates[part][0] == _coordinates[part][_coordinates[part].Length - 1] ) {
							Point[] temp=new Point[_coordinates[part].Length - 1];
							Array.Copy( _coordinates[part],0,temp,0,temp.Length );
							_coordinates[part]=temp;
						}
						if( _coordinates[part].Length < 3 ) {
							_coordinates[part]=null;
						}
					}
				}
			}
		}

		public Point Centroid {
			get {
				return _centroid;
			}
			set {
				_centroid=value;
			}
		}

		/// <summary>
		/// For a layer type not listed here the stored centroid stays unchanged, whereas the static
		/// overload returns Point.Empty.
		/// </summary>
		public void CalcCentroid( LayerType layerType ) {
			switch( layerType ) {
				case LayerType.polygon:
					_centroid=CalcPolygonCentroid( this );
					break;
				case LayerType.line:
					_centroid=CalcLineCentroid( this );
					break;
				case LayerType.point:
					_centroid=CalcPointCentroid( this );
					break;
			}
		}
		#endregion

		public static Point CalcCentroid( LayerType layerType,IGeoObject go ) {
			switch( layerType ) {
				case LayerType.polygon:
					return CalcPolygonCentroid( go );
				case LayerType.line:
					return CalcLineCentroid( go );
				case LayerType.point:
					return CalcPointCentroid( go );
			}
			return Point.Empty;
		}

		public static Point CalcPointCentroid( IGeoObject go ) {
			double z=0,y=0,x=0;
			foreach( Point[] part in go.GetCoords() ) {
				if( part != null ) {
					foreach( Point vertex in part ) {
						// Coordinates are millionths of a degree, with 180000000 mapping to pi.
						// Each vertex becomes a unit vector on the sphere, and these vectors are
						// summed instead of the raw coordinates.
						double xr=Math.Sin( vertex.X / 180000000.0 * Math.PI );
						double yr=Math.Sin( vertex.Y / 180000000.0 * Math.PI );
						double zr=Math.Cos( vertex.X / 180000000.0 * Math.PI );
						double yr2=Math.Cos( vertex.Y / 180000000.0 * Math.PI );
						xr *= yr2;
						zr *= yr2;
						x += xr;
						y += yr;
						z += zr;
					}
				}
			}
			// A zero sum, from no vertices or from points that cancel out, keeps the object's
			// current centroid.
			if( x == 0 && y == 0 && z == 0 ) { return go.Centroid; }
			double dt=Math.Sqrt( x * x + y * y + z * z );
			// Only y needs normalizing for Asin, because Atan2 is unaffected by scale. For
			// example, (0,0) and (90000000,0) give the vectors (0,0,1) and (1,0,0), so the
			// longitude is atan2(1,1) = 45000000 and the latitude is 0.
			y=y / dt;

			double latRad=Math.Asin( y );
			double lonRad=Math.Atan2( x,z );

			return new Point( (int)( lonRad * 180000000.0 / Math.PI ),(int)( latRad * 180000000.0 / Math.PI ) );
		}

		public static Point CalcLineCentroid( IGeoObject go ) {
			float maxLength=float.NegativeInfinity;
			Point[][] parts=go.GetCoords();
			Point pt=go.Centroid;
			// The part with the longest summed GeoDistance wins, and ties go to the earlier part.
			// Its vertex at index Length/2 is used, which is index 2 for 4 or 5 vertices; a
			// two-vertex part uses the midpoint of both vertices instead.
			for( int part=0;part < parts.Length;part++ ) {
				if( parts[part] != null && parts[part].Length != 0 ) {
					float length=0;
					for( int vertex=1;vertex < parts[part].Length;vertex++ ) {
						length += GeometryTools.GeoDistance( parts[part][vertex - 1],parts[part][vertex] );
					}
					if( length > maxLength ) {
						maxLength=length;
						if( parts[part].Length != 2 ) {
							pt=parts[part][parts[part].Length / 2];
						} else {
							pt=new Point( ( parts[part][0].X + parts[part][1].X ) / 2,( parts[part][0].Y + parts[part][1].Y ) / 2 );
						}
					}
				}
			}
			return pt;
		}
		public static Point CalcPolygonCentroid( IGeoObject go ) {
			double maxArea=double.NegativeInfinity;
			int part=-1;
			Point[][] parts=go.GetCoords();
			Point pt=go.Centroid;
			for( int i=0;i < parts.Length;i++ ) {
				if( parts[i] != null && parts[i].Length >= 3 ) {
					double area=Math.Abs( GeometryTools.PolygonArea( parts[i] ) );
					if( area > maxArea ) {
						maxArea=area;
						pt=GeometryTools.PolygonCentroid( parts[i] );
						part=i;
					}
				}
			}
			// pt is now the area centroid of the largest part. It is accepted only if an odd
			// number of parts contain it, which places it inside an outer ring but outside any
			// hole.
			if( part < 0 ) { return pt; }
			bool found=false;
			BoundingBox bbox=new BoundingBox( parts[part] );
			for( int c=0;c < 100;c++ ) {
				found=false;
				for( int i=0;i < parts.Length;i++ ) {
					if( GeometryTools.PointInPolygon( pt,parts[i] ) ) {
						found=!found;
					}
				}
				if( found ) { return pt; }

				// Otherwise up to 100 random points from the largest part's bounding box are tried
				// until one lies inside that part, and the outer loop re-tests it against all
				// parts for up to 100 rounds. If nothing passes, the first vertex of the largest
				// part is returned.
				bool foundInside=false;
				for( int i=0;i < 100;i++ ) {
					pt=bbox.GetRandomPoint();
					foundInside=GeometryTools.PointInPolygon( pt,parts[part] );
					if( foundInside ) { break; }
				}
				if( !foundInside ) { break; }
			}
			return parts[part][0];
		}

		public int TotalPointCount {
			get {
				int ret=0;
				for( int part=0;part < _coordinates.Length;part++ ) {
					ret += _coordinates[part].Length;
				}
				return ret;
			}
		}

		public static bool[] CalcHoles( IGeoObject obj ) {
			return CalcHoles( obj.GetCoords() );
		}
		public static bool[] CalcHoles( Point[][] data ) {
			// With fewer than two parts nothing can be a hole, so every flag is false.
			if( data.Length < 2 ) { return new bool[data.Length]; }
			int len=data.Length;
			double[] areas=new double[len];
			int[] indices=new int[len];
			bool[] holes=new bool[len];
			BoundingBox[] bboxes=new BoundingBox[len];

			// calculate area and bounding boxes
			for( int p=0;p < len;p++ ) {
				holes[p]=false;
				bboxes[p]=BoundingBox.CreateEmptyBoundingBox();
				if( data[p] == null ) {
					// A null part gets the largest area so that it sorts to the end.
					areas[p]=double.MaxValue;
					indices[p]=p;
				} else {
					areas[p]=Math.Abs( GeometryTools.UnprojPolygonArea( data[p] ) );
					indices[p]=p;
					for( int vertex=0;vertex < data[p].Length;vertex++ ) {
						bboxes[p].Extend( data[p][vertex] );
					}
				}
			}
			// sort the polygons by their area in ascending order 
			Array.Sort<double,int>( areas,indices );

			// look for holes
			for( int q=len - 1;q >= 0;q-- ) {
				// After the keyed sort, indices[q] is the part with the q-th smallest area.
				// Walking q downward makes every larger part's flag final before any smaller part
				// reads it.
				int p=indices[q];
				// Parts with fewer than three vertices keep false and are never tested.
				if( data[p] != null && data[p].Length >= 3 ) {
					holes[p]=false;
					// for each larger polygon
					for( int r=q + 1;r < len;r++ ) {
						// Larger parts are visited in increasing area, so the first match is the
						// smallest part containing this one. A match requires both the bounding
						// box test and the test on the midpoint of this part's first edge.
						int s=indices[r];
						// if the polygon does not exist, skip it
						if( data[s] == null ) { continue; }
						// if the smaller polygon is contained in the bounding box of the larger polygon
						if( bboxes[s].Contains( bboxes[p] ) ) {
							// check if the midpoint of an edge of the smaller polygon is contained in the larger one
							Point pt=new Point( ( data[p][0].X + data[p][1].X ) / 2,( data[p][0].Y + data[p][1].Y ) / 2 );
							if( GeometryTools.PointInPolygon( pt,data[s] ) ) {
								holes[p]=!holes[s];
								break;
							}
						}
					}
				}
			}
			return holes;
		}

		// similar to bool CalcHoles (Point[][]) but returns
		// the containing part number
		public static int[] CalcHoles_Detailed( Point[][] data ) {
			// An object with fewer than two parts gets -1 for every part.
			if( data.Length < 2 ) {
				int[] _none=new int[data.Length];
				for( int i=0;i < _none.Length;i++ ) {
					_none[i]=-1;
				}
				return _none;
			}
			int len=data.Length;
			int[] holes=new int[len];
			double[] areas=new double[len];
			int[] indices=new int[len];
			BoundingBox[] bboxes=new BoundingBox[len];

			// calculate area and bounding boxes
			for( int p=0;p < len;p++ ) {
				holes[p]=-1;
				bboxes[p]=BoundingBox.CreateEmptyBoundingBox();
				if( data[p] == null ) {
					areas[p]=double.MaxValue;
					indices[p]=p;
				} else {
					areas[p]=Math.Abs( GeometryTools.UnprojPolygonArea( data[p] ) );
					indices[p]=p;
					for( int vertex=0;vertex < data[p].Length;vertex++ ) {
						bboxes[p].Extend( data[p][vertex] );
					}
				}
			}
			// sort the polygons by their area in ascending order 
			Array.Sort<double,int>( areas,indices );

			// look for holes
			for( int q=len - 1;q >= 0;q-- ) {
				int p=indices[q];
				if( data[p] != null && data[p].Length >= 3 ) {
					holes[p]=-1;
					// for each larger polygon
					for( int r=q + 1;r < len;r++ ) {
						int s=indices[r];
						// if the polygon does not exist, skip it
						if( data[s] == null ) { continue; }
						// if the smaller polygon is contained in the bounding box of the larger polygon
						if( bboxes[s].Contains( bboxes[p] ) ) {
							// check if the midpoint of an edge of the smaller polygon is contained in the larger one
							Point pt=new Point( ( data[p][0].X + data[p][1].X ) / 2,( data[p][0].Y + data[p][1].Y ) / 2 );
							if( GeometryTools.PointInPolygon( pt,data[s] ) ) {
								// A part directly inside an outer ring gets that ring's index,
								// while a part inside a hole counts as outer and gets -1. With
								// nested rings O, H and I, the result is -1, O's index and -1.
								if( holes[s] < 0 ) {
									holes[p]=s;
									break;
								} else {
									holes[p]=-1;
									break;
								}
							}
						}
					}
				}
			}
			return holes;
		}

		/// <summary>
		/// Finds the smallest-area part whose polygon contains the point, or returns -1 if none
		/// does. No hole parity is applied, so a hole ring can be returned.
		/// </summary>
		public static int GetContainingPart( Point searchPoint,Point[][] coords ) {
			int len=coords.Length;
			double[] areas=new double[len];
			int[] indices=new int[len];
			BoundingBox[] bboxes=new BoundingBox[len];

			// calculate area and bounding boxes
			for( int i=0;i < len;i++ ) {
				bboxes[i]=BoundingBox.CreateEmptyBoundingBox();
				if( coords[i] == null ) {
					areas[i]=double.PositiveInfinity;
					indices[i]=i;
				} else {
					indices[i]=i;
					for( int vertex=0;vertex < coords[i].Length;vertex++ ) {
						bboxes[i].Extend( coords[i][vertex] );
					}
					// A part whose bounding box misses the point gets infinite area and sorts
					// after every candidate, which lets the scan below stop at the first infinity.
					if( bboxes[i].Contains( searchPoint ) ) {
						areas[i]=Math.Abs( GeometryTools.UnprojPolygonArea( coords[i] ) );
					} else {
						areas[i]=double.PositiveInfinity;
					}
				}
			}
			// sort the polygons by their area in ascending order (ignore the not-containing ones)
			Array.Sort<double,int>( areas,indices );

			for( int k=0;k < len;k++ ) {
				if( double.IsPositiveInfinity( areas[k] ) ) { return -1; }
				int i=indices[k];
				// Parts with fewer than three vertices are skipped even when their box contains
				// the point.
				if( coords[i] != null && coords[i].Length >= 3 ) {
					if( bboxes[i].Contains( searchPoint ) ) {
						if( GeometryTools.PointInPolygon( searchPoint,coords[i] ) ) {
							return i;
						}
					}
				}
			}
			return -1;
		}
	}
}
