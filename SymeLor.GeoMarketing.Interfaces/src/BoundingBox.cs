/*
 * Represents a longitude/latitude rectangle in integer units of a millionth of a degree, and keeps
 * two longitude ranges at once. West/East lie in -180..180 degrees, while BackWest/BackEast lie in
 * 0..360 with negative longitudes shifted up by 360. SmallerFromBack picks whichever range is
 * narrower, so a box crossing the antimeridian (for example 170 to -170 degrees, back range
 * 170..190) is measured, tested and centred through the back range. Add grows both ranges by a
 * point. Extend also looks at the segment from the previously added point and opens one range to
 * the full circle when that segment crosses the 0 or 180 meridian. The polygon constructor,
 * CreateExactBoundingBox and the buffer methods build on Add and Extend, while ResetExtend, Merge
 * and Intersect drop the remembered point so the next Extend acts as a plain Add.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	public struct BoundingBox
	{
		public int West, South, East, North;
		/// <summary>
		/// The same longitude span measured in 0..360 degrees; for example, -170 degrees is stored
		/// as 190.
		/// </summary>
		public int BackWest, BackEast;

		/// <summary>
		/// Becomes true once Add has stored _lastPointAdded, so Extend can treat the next point as
		/// the end of a segment starting there.
		/// </summary>
		private bool _canExtend;
		private Point _lastPointAdded;

		/// <summary>
		/// Inverted extremes make the first Add set every bound to that point, and they keep
		/// IsEmpty true until then.
		/// </summary>
		public static BoundingBox CreateEmptyBoundingBox()
		{
			BoundingBox result = new BoundingBox(0, 0, 0, 0);
			result.West = int.MaxValue;
			result.East = int.MinValue;
			result.South = int.MaxValue;
			result.North = int.MinValue;
			result.BackWest = int.MaxValue;
			result.BackEast = int.MinValue;
			result._canExtend = false;
			result._lastPointAdded = new Point();
			return result;
		}

		public static BoundingBox CreateWholeEarth()
		{
			// Both longitude ranges are full, so either representation covers every longitude and
			// SmallerFromBack is false.
			BoundingBox result = new BoundingBox(-180000000, -90000000,180000000, 90000000,0, 360000000);
			return result;
		}

		/// <summary>
		/// The radius is in whatever distance unit GeometryTools.MoveNorth and MoveEast take.
		/// </summary>
		public static BoundingBox CreateBuffer(Point center, float bufferRadius)
		{
			BoundingBox result = new BoundingBox(center);
			result.ExtendBuffer(bufferRadius);
			return result;
		}

		public static BoundingBox CreateExactBoundingBox(Point a, Point b)
		{
			// Construct a bounding box using the two input points.
			// If the longitudes of the input points are equal, or
			// if either latitude coordinate is at one of the poles,
			// we know we have all four bounds, and can return.
			BoundingBox bbox = new BoundingBox(a);
			bbox.Add(b);

			if (a.X == b.X || Math.Abs(a.Y) >= 90000000 || Math.Abs(b.Y) >= 90000000)
			{
				return bbox;
			}

			// If the longitudes of the input points are close to being
			// antipodal, we still know that the north and south poles
			// are at known locations.
			int diff = a.X - b.X + 180000000;
			// Normalizes the longitude difference plus 180 degrees into 0..360 degrees; a result of
			// 0 means the points are on opposite meridians (e.g. 30 and -150 degrees), so the path
			// runs over a pole.
			while (diff < 0)
			{
				diff += 360000000;
			}
			diff %= 360000000;

			if (diff == 0)
			{
				// With the points on opposite meridians, the path passes the pole on the side of
				// the larger combined latitude; for example, latitudes 10 and 20 degrees sum to
				// 30, so North becomes the pole.
				if (a.Y + b.Y >= 0)
				{
					bbox.North = 90000000;
				}
				else
				{
					bbox.South = -90000000;
				}

				return bbox;
			}

			// Otherwise, calculate parameters for the great-circle segment between
			// the points in radians, so spherical trigonometry can be used to find
			// any latitudes outside the range of the end points.
			PointD p1 = new PointD(a.X * Math.PI / 180000000, a.Y * Math.PI / 180000000);
			PointD p2 = new PointD(b.X * Math.PI / 180000000, b.Y * Math.PI / 180000000);

			// Gives the course at a toward b up to its sign, which Abs removes below; 0 points
			// north and pi points south.
			double cross = Math.Atan2(Math.Sin(p1.X - p2.X) * Math.Cos(p2.Y), Math.Cos(p1.Y) * Math.Sin(p2.Y) - Math.Sin(p1.Y) * Math.Cos(p2.Y) * Math.Cos(p1.X - p2.X));
			// By Clairaut's relation, the cosine of the highest latitude the great circle reaches
			// equals |sin(course)·cos(latitude)| at any point on it, here at a.
			double maxLat = Math.Acos(Math.Abs(Math.Sin(cross) * Math.Cos(p1.Y)));

			// Gives the course at b toward a, using the same formula with the points swapped.
			double crossBack = Math.Atan2(Math.Sin(p2.X - p1.X) * Math.Cos(p1.Y), Math.Cos(p2.Y) * Math.Sin(p1.Y) - Math.Sin(p2.Y) * Math.Cos(p1.Y) * Math.Cos(p2.X - p1.X));

			cross = Math.Abs(cross);
			crossBack = Math.Abs(crossBack);

			// If the course from one of the end points is less than pi/2 from the
			// north pole, north latitude values greater than that of the end point
			// may still be within the great-circle segment.
			if (cross < Math.PI / 2)
			{
				// Both end courses must point toward the same pole for the vertex to lie
				// between the endpoints; otherwise the endpoint latitudes already bound the
				// segment.
				if (crossBack < Math.PI / 2)
				{
					// The vertex latitude is at least both endpoint latitudes, so this can only
					// raise North.
					bbox.North = (int) Math.Round(maxLat * 180000000 / Math.PI);
				}
			}
			// Otherwise, southern latitudes outside the range are within the segment.
			else
			{
				if (crossBack > Math.PI / 2)
				{
					bbox.South = -(int) Math.Round(maxLat * 180000000 / Math.PI);
				}
			}

			return bbox;
		}

		/// <summary>
		/// Grows the box by bufferRadius on every side: north and south along the centre meridian,
		/// then east and west at the latitude farthest from the equator. Passing a pole, or
		/// wrapping around the globe, switches to the full longitude range. Empty boxes are left
		/// unchanged.
		/// </summary>
		public void ExtendBuffer(float bufferRadius)
		{

			if (IsEmpty())
			{
				return;
			}

			// Discards any remembered point from earlier calls so it cannot pair with the Extend
			// calls below.
			ResetExtend();

			int longCenter = LongCenter;
			bool fullLatitudeExtension = false;

			// Buffer along the center longitude, up to the North Pole.
			Point temp = GeometryTools.MoveNorth(new Point(longCenter, North), bufferRadius);
			// A changed longitude, or a result at the pole, is taken as the buffer reaching past
			// the North Pole, and a box touching the pole spans every longitude.
			if (temp.X == longCenter && temp.Y < 90000000)
			{
				Add(temp);
			}
			else
			{
				North = 90000000;
				West = -180000000;
				East = 180000000;
				BackWest = 0;
				BackEast = 360000000;

				fullLatitudeExtension = true;
			}

			// Buffer along the center longitude, down to the South Pole.
			temp = GeometryTools.MoveNorth(new Point(longCenter, South), -bufferRadius);
			// Applies the same test toward the South Pole.
			if (temp.X == longCenter && temp.Y > -90000000)
			{
				Add(temp);
			}
			else
			{
				South = -90000000;
				West = -180000000;
				East = 180000000;
				BackWest = 0;
				BackEast = 360000000;

				fullLatitudeExtension = true;
			}

			// Buffer horizontally away from the center in both directions, unless we already know
			// the entire longitude has been covered.
			if (fullLatitudeExtension)
			{
				return;
			}

			int latitude = 0;
			// The latitude farther from the equator lies on the shortest circle, so a given
			// distance spans the most longitude there; for example, North 60 and South -10 degrees
			// pick 60.
			if (Math.Abs(North) > Math.Abs(South))
			{
				latitude = North;
			}
			else
			{
				latitude = South;
			}

			// If the extension would be large enough to extend the bounding box all the way
			// around the earth, it is simplest to just use the whole longitude range.
			double maxLongExtent = GeometryTools.CircumferenceAtLatitude(latitude);
			// If the buffers on both sides together reach the circle length at that latitude, the
			// east and west edges would meet.
			if (2.0f * bufferRadius >= maxLongExtent)
			{
				West = -180000000;
				East = 180000000;
				BackWest = 0;
				BackEast = 360000000;

				return;
			}

			// When the extension is not that big, we get the longitude bounds from
			// the existing longitude variables.
			int tempWest;
			int tempEast;

			// Edges come from the narrower representation, and back values above 180 degrees are
			// moved into -180..180 for MoveEast; for example, BackEast 190 degrees becomes -170.
			if (SmallerFromBack)
			{
				tempWest = BackWest;
				if (tempWest > 180000000)
				{
					tempWest -= 360000000;
				}

				tempEast = BackEast;
				if (tempEast > 180000000)
				{
					tempEast -= 360000000;
				}
			}
			else
			{
				tempWest = West;
				tempEast = East;
			}

			// Each Add makes an edge the remembered point, so the following Extend sees the
			// segment from that edge to the moved point and can catch a crossing of the 0 or 180
			// meridian.
			Add(new Point(tempEast, latitude));
			Extend(GeometryTools.MoveEast(new Point(tempEast, latitude), bufferRadius));

			Add(new Point(tempWest, latitude));
			// A negative radius moves the point west.
			Extend(GeometryTools.MoveEast(new Point(tempWest, latitude), -bufferRadius));
		}

		/// <summary>
		/// Works like ExtendBuffer but grows by geoUnits raw coordinate units instead of a
		/// distance. Latitude is clamped at the poles, and moved longitudes are wrapped back into
		/// range.
		/// </summary>
		public void ExtendBufferRaw(int geoUnits)
		{
			if(IsEmpty())
			{
				return;
			}

			ResetExtend();

			int longCenter = LongCenter;

			Point p = new Point(longCenter, Math.Min(North + geoUnits, 90000000));
			Add(p);

			p = new Point(longCenter, Math.Max(South - geoUnits, -90000000));
			Add(p);
            
			// The centre is read after the north and south growth, and adding it makes the first
			// Extend run from the centre.
			Point center = new Point(LongCenter, LatCenter);
			Add(center);
            
			if(SmallerFromBack)
			{
				p = new Point(BackWest - geoUnits, LatCenter);
				if(p.X > 180000000)
				{
					p.X -= 360000000;
				}
				Extend(p);

				// Re-adding the centre makes the east Extend start from the centre rather than
				// from the west point just added.
				Add(center);
				p = new Point(BackEast + geoUnits, LatCenter);

				if(p.X > 180000000)
				{
					p.X -= 360000000;
				}
				Extend(p);				
			}
			else
			{
				p = new Point(West - geoUnits, LatCenter);
				// A west edge pushed to -180 degrees or beyond wraps to the east side; for
				// example, -179 degrees minus 2 gives -181, which is stored as 179.
				if(p.X <= -180000000)
				{
					p.X += 360000000;
				}
				Extend(p);

				Add(center);
				p = new Point(East + geoUnits, LatCenter);
				if(p.X > 180000000)
				{
					p.X -= 360000000;
				}
				Extend(p);
			}
		}

		public BoundingBox(Point p)
			: this(p.X, p.Y, p.X, p.Y)
		{
		}

		/// <summary>
		/// Uses Extend over the vertices in order, so each edge that crosses the 0 or 180 meridian
		/// opens the matching range. The array needs at least one point, since poly[0] is read
		/// after the loop.
		/// </summary>
		public BoundingBox(Point[] poly)
		{
			this.West = int.MaxValue;
			this.East = int.MinValue;
			this.South = int.MaxValue;
			this.North = int.MinValue;
			this.BackWest = int.MaxValue;
			this.BackEast = int.MinValue;
			this._canExtend = false;
			this._lastPointAdded = new Point();

			for (int i = 0; i < poly.Length; i++)
			{
				Extend(poly[i]); // this also gets the last one
			}

			Extend(poly[0]); // closed polygon; last piece of segment between first and last point
		}

		/// <summary>
		/// West greater than east means the box wraps eastward across the antimeridian; both
		/// representations are filled from the two values.
		/// </summary>
		public BoundingBox(int west, int south, int east, int north)
		{
			this.North = north;
			this.South = south;

			this._canExtend = false;
			this._lastPointAdded = new Point();

			// Catch the simplest case immediately
			if (west == east)
			{
				this.West = this.East = this.BackWest = this.BackEast = west;
				return;
			}

			// Load non-wrapping case into the normal bounds, and wrapping into the back bounds
			if (west < east)
			{
				this.West = west;
				this.East = east;

				// A range straddling 0 degrees cannot be contiguous in 0..360, so the back range
				// becomes the whole circle.
				if (west < 0 && east > 0)
				{
					this.BackWest = 0;
					this.BackEast = 360000000;
				}
				else
				{
					this.BackWest = west;
					if (this.BackWest < 0)
					{
						this.BackWest += 360000000;
					}

					this.BackEast = east;
					// An east edge at 0 counts as 360 so it stays east of the shifted west edge;
					// for example, -10..0 degrees gives back 350..360.
					if (this.BackEast <= 0)
					{
						this.BackEast += 360000000;
					}
				}
			}
			else
			{
				// Wrapping from the eastern into the western hemisphere crosses only 180 degrees;
				// for example, west 170 and east -170 give a full front range and back 170..190.
				if (west >= 0 && east <= 0)
				{
					this.West = -180000000;
					this.East = 180000000;
					this.BackWest = west;
					this.BackEast = east + 360000000;
				}
				else
				{
					// Otherwise the span crosses both 0 and 180 degrees (for example, west 20 and
					// east 10 degrees), so neither range can hold it and both are set full.
					this.West = -180000000;
					this.East = 180000000;
					this.BackWest = 0;
					this.BackEast = 360000000;
				}
			}
		}

		/// <summary>
		/// Takes both ranges as given and shifts negative back values by 360; nothing here ties the
		/// two ranges to each other.
		/// </summary>
		public BoundingBox(int west, int south, int east, int north, int backwest, int backeast)
		{
			this.North = north;
			this.South = south;

			this.West = west;
			this.East = east;
			this.BackWest = backwest;
			this.BackEast = backeast;
			if (this.BackWest < 0)
			{
				this.BackWest += 360000000;
			}
			if (this.BackEast < 0)
			{
				this.BackEast += 360000000;
			}

			this._canExtend = false;
			this._lastPointAdded = new Point();
		}

		/// <summary>
		/// Compares only the six bounds and ignores the remembered point that Extend uses.
		/// </summary>
		public bool Equals(BoundingBox bbox)
		{
			return this.West == bbox.West && this.East == bbox.East
				&& this.South == bbox.South && this.North == bbox.North
				&& this.BackWest == bbox.BackWest && this.BackEast == bbox.BackEast;
		}

		public bool IsEmpty()
		{
			// Any inverted pair counts as empty, which includes the initial state from
			// CreateEmptyBoundingBox.
			return this.West > this.East || this.South > this.North || this.BackWest > this.BackEast;
		}

		/// <summary>
		/// Records p unshifted as the last point, then widens both representations. Point is a
		/// struct passed by value, so shifting p.X for the back range leaves the caller's point
		/// alone.
		/// </summary>
		public void Add(Point p)
		{
			_lastPointAdded = p;
			_canExtend = true;

			if (p.X < this.West)
			{
				this.West = p.X;
			}
			if (p.X > this.East)
			{
				this.East = p.X;
			}
			if(p.X < 0)
			{
				p.X += 360000000;
			}
			if (p.X < this.BackWest)
			{
				this.BackWest = p.X;
			}
			if (p.X > this.BackEast)
			{
				this.BackEast = p.X;
			}
			if (p.Y < this.South)
			{
				this.South = p.Y;
			}
			if (p.Y > this.North)
			{
				this.North = p.Y;
			}
		}

		/// <summary>
		/// Adds p, and when p and the last added point lie on opposite sides of 0 degrees, opens
		/// the range that the segment between them crosses. A gap of at most 180 degrees is taken
		/// to cross 0; a wider gap is taken to cross 180.
		/// </summary>
		public void Extend(Point p)
		{
            if (!this._canExtend)
            {
                Add(p);
                return;
            }

            // crossing the zero/antimeridian meridian with a short degree point
            if(p.X < 0 ^ _lastPointAdded.X < 0)
			{
				if(p.X < _lastPointAdded.X)
				{
					if(p.X + 180000000 >= _lastPointAdded.X)
					{
						// Crossing 0 degrees would split the back range at 0/360, so the back
						// range becomes the whole circle.
						this.BackWest = 0;
						this.BackEast = 360000000;
					}
					else
					{
						// This is the crossing of 180 degrees. For example, with the last point at
						// 170 and p at -170 degrees, p + 180 = 10 is below 170, so the front range
						// becomes full and Add then sets back 170..190.
						this.West = -180000000;
						this.East = 180000000;						
					}
				}
				else
				{
					if(p.X - 180000000 <= _lastPointAdded.X)
					{
						this.BackWest = 0;
						this.BackEast = 360000000;
					}
					else
					{
						this.West = -180000000;
						this.East = 180000000;	
					}
				}
			}
			
			Add(p);
		}

		public void ResetExtend()
		{
			this._canExtend = false;
		}

		/// <summary>
		/// Takes the outer bounds of each representation separately.
		/// </summary>
		public void Merge(BoundingBox bbox)
		{
			if (bbox.West < this.West)
			{
				this.West = bbox.West;
			}
			if (bbox.BackWest < this.BackWest)
			{
				this.BackWest = bbox.BackWest;
			}
			if (bbox.East > this.East)
			{
				this.East = bbox.East;
			}
			if (bbox.BackEast > this.BackEast)
			{
				this.BackEast = bbox.BackEast;
			}
			if (bbox.South < this.South)
			{
				this.South = bbox.South;
			}
			if (bbox.North > this.North)
			{
				this.North = bbox.North;
			}
			this._canExtend = false; // That's probably better than either of the two fragments
		}

		/// <summary>
		/// Takes the inner bounds of each representation; boxes that do not meet leave inverted
		/// values, which IsEmpty reports.
		/// </summary>
		public void Intersect(BoundingBox bbox)
		{
			if (bbox.West > this.West)
			{
				this.West = bbox.West;
			}
			if (bbox.BackWest > this.BackWest)
			{
				this.BackWest = bbox.BackWest;
			}
			if (bbox.East < this.East)
			{
				this.East = bbox.East;
			}
			if (bbox.BackEast < this.BackEast)
			{
				this.BackEast = bbox.BackEast;
			}
			if (bbox.South > this.South)
			{
				this.South = bbox.South;
			}
			if (bbox.North < this.North)
			{
				this.North = bbox.North;
			}
			this._canExtend = false; // That's probably better than either of the two fragments
		}

		public bool SmallerFromBack
		{
			get
			{
				// Ties go to the front range; a box crossing 180 degrees has a narrow back range
				// and a full front range, so this is true for it.
				return ((this.BackEast - this.BackWest) < (this.East - this.West));
			}
		}

		/// <summary>
		/// Latitudes are checked first, and longitudes are compared in the representation each box
		/// prefers. When the two differ, the back box's BackEast is shifted by -360 to meet the
		/// other box's front bounds.
		/// </summary>
		public bool Overlaps(BoundingBox bbox)
		{
			if ((this.South > bbox.North) || (this.North < bbox.South))
				return false;

			if (this.SmallerFromBack)
			{
				if (bbox.SmallerFromBack)
				{
					return (this.BackWest <= bbox.BackEast) && (this.BackEast >= bbox.BackWest);
				}
				else
				{
					return (this.BackWest <= bbox.East) || (this.BackEast - 360000000 >= bbox.West);
				}
			}
			else
			{
				if (bbox.SmallerFromBack)
				{
					return (bbox.BackWest <= this.East) || (bbox.BackEast - 360000000 >= this.West);
				}
				else
				{
					return (this.West <= bbox.East) && (this.East >= bbox.West);
				}
			}
		}

		public bool Contains(Point p)
		{
			if ((this.South > p.Y) || (this.North < p.Y))
				return false;

			if (this.SmallerFromBack)
			{
				// A point matches at or east of BackWest, or at or west of BackEast moved into
				// -180..180; for example, back 170..190 degrees accepts both 175 and -175.
				return (this.BackWest <= p.X) || (this.BackEast - 360000000 >= p.X);
			}
			else
			{
				return (this.West <= p.X) && (this.East >= p.X);
			}
		}

		public bool Contains(BoundingBox bbox)
		{
			if ((this.South > bbox.South) || (this.North < bbox.North))
				return false;

			if (this.SmallerFromBack)
			{
				if (bbox.SmallerFromBack)
				{
					return (this.BackWest <= bbox.BackWest) && (this.BackEast >= bbox.BackEast);
				}
				else
				{
					return (this.BackWest <= bbox.West) || (this.BackEast - 360000000 >= bbox.East);
				}
			}
			else
			{
				if (bbox.SmallerFromBack)
				{
					return false;
				}
				else
				{
					return (this.West <= bbox.West) && (this.East >= bbox.East);
				}
			}
		}

		public int Width
		{
			get
			{
				if (this.SmallerFromBack)
				{
					return this.BackEast - this.BackWest;
				}
				else
				{
					return this.East - this.West;
				}
			}
		}

		public int Height
		{
			get
			{
				return this.North - this.South;
			}
		}

		public int LongCenter
		{
			get
			{
				if (this.SmallerFromBack)
				{
					int result = (this.BackWest + this.BackEast) / 2;
					// A back centre above 180 degrees is moved into -180..180; for example,
					// 175..195 degrees gives 185, which is returned as -175.
					if (result <= 180000000)
					{
						return result;
					}
					else
					{
						return result - 360000000;
					}
				}
				else
				{
					return (this.East + this.West) / 2;
				}
			}
		}

		public int LatCenter
		{
			get
			{
				return (this.North + this.South) / 2;
			}
		}

		public Point Center
		{
			get
			{
				return new Point(this.LongCenter, this.LatCenter);
			}
		}

		public Point[] ToPolygon()
		{
			// Corners run NW, NE, SE, SW. Back X values above 180 degrees are shifted by -360, so
			// for a wrapping box the eastern corners have smaller X than the western ones.
			Point[] polygon = new Point[4];

			if (SmallerFromBack)
			{
				polygon[0] = new Point(BackWest, North);
				polygon[1] = new Point(BackEast, North);
				polygon[2] = new Point(BackEast, South);
				polygon[3] = new Point(BackWest, South);

				for (int i = 0; i < 4; i++)
				{
					if(polygon[i].X > 180000000)
					{
						polygon[i].X -= 360000000;
					}
				}
			}
			else
			{
				polygon[0] = new Point(West, North);
				polygon[1] = new Point(East, North);
				polygon[2] = new Point(East, South);
				polygon[3] = new Point(West, South);
			}

			return polygon;
		}

		static private Random _random = new Random();

		public Point GetRandomPoint()
		{
			int lng = 0;

			if (this.SmallerFromBack)
			{
				// The upper bound of Next is exclusive, hence the + 1 to include the east edge.
				lng = _random.Next(this.BackWest, this.BackEast + 1);
				if(lng > 180000000)
				{
					lng -= 360000000;
				}
			}
			else
			{
				lng = _random.Next(this.West, this.East + 1);
			}

			// Drawing the sine of the latitude uniformly makes points uniform by area on a sphere
			// instead of crowding toward the poles.
			double sinSouth = Math.Sin(this.South / 180000000.0 * Math.PI);
			double sinNorth = Math.Sin(this.North / 180000000.0 * Math.PI);
			double distWithinSinRange = _random.NextDouble();
			double sinLat = distWithinSinRange * (sinNorth - sinSouth) + sinSouth;

			// The cast truncates toward zero.
			int lat = (int)(Math.Asin(sinLat) * 180000000.0 / Math.PI);

			return new Point(lng, lat);
		}

		/// <summary>
		/// Counts the leading bits shared by the Hilbert codes of the south-west and north-east
		/// corners, which is 32 minus the bit length of their XOR. For example, identical codes
		/// give 32, and an XOR of 5 (three bits) gives 29. Empty and back-measured boxes return 0.
		/// </summary>
		public int CalcHilbertLevel()
		{
			if (this.IsEmpty() || this.SmallerFromBack)
				return 0;

			uint mask = GeometryTools.CalcHilbertCode(new Point(this.West, this.South));
			mask ^= GeometryTools.CalcHilbertCode(new Point(this.East, this.North));
			int result = 32;

			while (mask > 0)
			{
				result--;
				mask >>= 1;
			}

			return result;
		}

		public bool OverlapsLine(Point from, Point to)
		{
			if (this.Contains(from))
			{
				return true;
			}
			if (this.Contains(to))
			{
				return true;
			}

			// The box of the endpoints is built with Extend, so meridian crossings count; if it
			// misses this box, the segment cannot touch it.
			BoundingBox bbox = new BoundingBox(from);
			bbox.Extend(to);
			if (!this.Overlaps(bbox))
				return false;

			int diffLng = to.X - from.X;
			// Reduces the longitude step to (-180, 180] degrees so the segment runs the shorter
			// way; for example, 170 to -170 gives -340, which becomes 20.
			while (diffLng > 180000000)
			{
				diffLng -= 360000000;
			}
			while (diffLng <= -180000000)
			{
				diffLng += 360000000;
			}

			// Equal longitudes mean a piece of a meridian, and that meridian already met this box
			// in the Overlaps test.
			if (diffLng == 0)
				return true;

			bool posDiff = diffLng > 0;

			if (this.SmallerFromBack)
			{
				// Endpoints are put into 0..360, then one is shifted by 360 so X runs
				// monotonically from `from` to `to` in the direction that posDiff gives.
				if (from.X < 0)
				{
					from.X += 360000000;
				}
				if (to.X < 0)
				{
					to.X += 360000000;
				}
				if (posDiff)
				{
					if (to.X < from.X)
					{
						from.X -= 360000000;
					}
				}
				else
				{
					if (from.X < to.X)
					{
						to.X -= 360000000;
					}
				}

				// Once both endpoints are inside the latitude band and the longitudes already
				// overlap, the segment is accepted.
				if (from.Y <= this.North && from.Y >= this.South && to.Y <= this.North && to.Y >= this.South)
				{
					return true;
				}

				// These are the longitudes where the segment, taken as straight in degree space,
				// meets the North and South edges. The divisor is non-zero, because equal endpoint
				// latitudes either passed the band test above or failed the Overlaps check.
				double cutNorth = (from.X + ((((double)to.X) - ((double)from.X)) / ((double)to.Y - (double)from.Y) * ((double)this.North - (double)from.Y)));
				double cutSouth = (from.X + ((((double)to.X) - ((double)from.X)) / ((double)to.Y - (double)from.Y) * ((double)this.South - (double)from.Y)));

				// The segment is accepted when the two crossing longitudes, taken in either order,
				// reach into the back range.
				if (cutNorth >= this.BackWest && cutSouth <= this.BackEast)
				{
					return true;
				}
				if (cutNorth <= this.BackEast && cutSouth >= this.BackWest)
				{
					return true;
				}

				return false;
			}
			else
			{
				// Repeats the same steps in the front range; here the shift by 360 moves an
				// endpoint past 180 degrees so X stays monotonic.
				if (from.X > 180000000)
				{
					from.X -= 360000000;
				}
				if (to.X > 180000000)
				{
					to.X -= 360000000;
				}
				if (posDiff)
				{
					if (to.X < from.X)
					{
						to.X += 360000000;
					}
				}
				else
				{
					if (from.X < to.X)
					{
						from.X += 360000000;
					}
				}

				if (from.Y <= this.North && from.Y >= this.South && to.Y <= this.North && to.Y >= this.South)
				{
					return true;
				}

				double cutNorth = (from.X + ((((double)to.X) - ((double)from.X)) / ((double)to.Y - (double)from.Y) * ((double)this.North - (double)from.Y)));
				double cutSouth = (from.X + ((((double)to.X) - ((double)from.X)) / ((double)to.Y - (double)from.Y) * ((double)this.South - (double)from.Y)));

				if (cutNorth >= this.West && cutSouth <= this.East)
				{
					return true;
				}
				if (cutNorth <= this.East && cutSouth >= this.West)
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Grows the box one unit per side per pass until Height and then Width reach minSize,
		/// stopping each side at its limit. Both longitude representations grow because Width reads
		/// whichever is narrower.
		/// </summary>
		public void EnsureMinSize(int minSize)
		{
			while (this.Height < minSize)
			{
				if (this.North < 90000000)
				{
					this.North++;
				}
				if (this.South > -90000000)
				{
					this.South--;
				}
			}
			while (this.Width < minSize)
			{
				if (this.West > -180000000)
				{
					this.West--;
				}
				if (this.BackWest > 0)
				{
					this.BackWest--;
				}
				if (this.East < 180000000)
				{
					this.East++;
				}
				if (this.BackEast < 360000000)
				{
					this.BackEast++;
				}
			}
		}
	}
}
