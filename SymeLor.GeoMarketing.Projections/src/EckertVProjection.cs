/*
 * Converts integer coordinates, given in millionths of a degree, to planar map coordinates with
 * the pseudocylindrical Eckert V formulas, and converts them back. Longitudes are measured from a
 * central meridian and wrapped into ±180 degrees. The opposite meridian is the cut where the map
 * splits, and the continuity tests, the bounding-box projection and the inverse all test against
 * it. The constructor writes the parameter bytes, then calls Project to size the half height and
 * half width used by PreviewBox and Project(BoundingBox). Distances are scaled by one
 * latitude-dependent factor shared by both distance conversions.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Projections
{
	public class EckertVProjection : IProjection
	{
		#region private members

        /// <summary>
        /// Fixed factors of the formulas: C1 and C2 scale x and y in Project, C3 feeds the cosine
        /// in ScaleAt, and C4 and C5 undo the x and y scaling in Unproject.
        /// </summary>
        private const Double C1 = 5.565974720332527E-05;
        private const Double C2 = 0.00011131949440665054;
        private const Double C3 = 1.7453292519943295E-08;
        private const Double C4 = 17966.305099212834;
        private const Double C5 = 57295779.513082325;

        /// <summary>
        /// CanUnproject and Unproject bound |y| by this value, and bound the half width of row y by
        /// (1 + cos) times it.
        /// </summary>
        private const double _maxYExtent = 10018.754496598549; // half height extent in km
		/// <summary>
		/// Meridian 180 degrees from the centre, where the map is split; the continuity and
		/// bounding-box methods test against it.
		/// </summary>
		private int _centralMeridian;
		private int _cutMeridian;
		private float _width;	// validation box in km
		private float _height;
		private Point _p1;
		/// <summary>
		/// Bytes 0-1 hold a short tag and bytes 2-5 the central meridian; the rest stay zero.
		/// ProjectionCode returns this array itself.
		/// </summary>
		private Byte[] _projCode = new Byte[64];

		#endregion private members

        public EckertVProjection(int centralMeridian)
		{
			_centralMeridian = centralMeridian;
			
			unsafe
			{
				fixed (Byte* p = _projCode)
				{
					*((short*) p) = 1553;
					*((Int32*) (p + 2)) = centralMeridian;
				}
			}

            // The centre is shifted by 180 degrees toward zero: centre 30e6 gives -150e6, centre
            // -30e6 gives 150e6, and centre 0 gives +180e6 because 0 is not positive.
            _cutMeridian = _centralMeridian > 0 ? _centralMeridian - 180 * 1000 * 1000 : _centralMeridian + 180 * 1000 * 1000;
			// Half height is |y| of the pole; half width is |x| at the equator on the cut, the
			// widest point, because x grows with the longitude offset and with cos(latitude).
			// _cutMeridian must be set before the second call.
			_height = (float)Math.Abs(Project(new Point(_centralMeridian, 90 * 1000 * 1000)).Y);
			_width = (float)Math.Abs(Project(new Point(_cutMeridian, 0)).X);
			_p1 = new Point(_cutMeridian, 0);
		}

		#region IProjection

		public override string Name
		{
			get { return "Projection_EckertV"; }
		}

		public override Byte[] ProjectionCode
		{
			get { return _projCode; }
		}

		/// <summary>
		/// A box is continuous unless it contains the cut at its middle latitude. With centre 0 the
		/// cut is +180e6, and a box whose BackEast or BackWest equals it returns true without the
		/// containment test.
		/// </summary>
		public override bool IsContinuous(BoundingBox bbox)
		{
			if ((_centralMeridian == 0) && (bbox.BackEast == 180 * 1000 * 1000))
			{
				return true;
			}
			if (bbox.BackWest == 180 * 1000 * 1000 && _centralMeridian == 0)
			{
				return true;
			}

            return !bbox.Contains(new Point(_cutMeridian, bbox.LatCenter));
		}

		
		/// <summary>
		/// Returns false if segment p-q meets the cut meridian, with cutPoint on the cut and its
		/// latitude interpolated linearly in longitude. An endpoint on the cut is itself the cut
		/// point. A continuous segment yields cutPoint (0,0).
		/// </summary>
		public override bool IsContinuous (Point p, Point q, out Point cutPoint)
		{
			if (p.X == _cutMeridian)
			{
				cutPoint = p;
				return false;
			}
			if (q.X == _cutMeridian)
			{
				cutPoint = q;
				return false;
			}
			if (p.X == q.X)
			{
				cutPoint = new Point(0, 0);
				return true;
			}


			// Each pair is reduced to an eastward run from p to q of under 180 degrees, and pairs
			// in the other order are swapped by recursion. With longitudes inside ±180e6, one swap
			// always reaches a non-recursive branch.
			if (q.X < 0)
			{
				if (p.X < q.X)
				{
					if (_cutMeridian > p.X && _cutMeridian < q.X)
					{
						cutPoint = new Point(_cutMeridian, (int) (p.Y + 1.0*(q.Y - p.Y)/(q.X - p.X)*(_cutMeridian - p.X)));
						return false;
					}
				}
				else if (p.X > q.X + 180 * 1000 * 1000)
				{
					// Here p lies over 180 degrees east of q, so the short path crosses ±180 and
					// spans q - p + 360e6. Example: p = 170e6, q = -170e6 and cut 175e6 give a
					// span of 20e6 and latitude p.Y + (q.Y - p.Y) * 5/20.
					if (_cutMeridian > p.X)
					{
						cutPoint = new Point(_cutMeridian, (int) (p.Y + 1.0*(q.Y - p.Y)/(q.X - p.X + 360*1000*1000)*(_cutMeridian - p.X)));
						return false;
					}
					else if (_cutMeridian < q.X)
					{
						// The cut lies past the wrap, so 360e6 is also added to its offset from p.
						cutPoint = new Point(_cutMeridian, (int) (p.Y + 1.0*(q.Y - p.Y)/(q.X - p.X + 360*1000*1000)*(_cutMeridian - p.X + 360*1000*1000)));
						return false;
					}
				}
				else
				{
					return IsContinuous(q, p, out cutPoint);
				}
			}
			else
			{
				if (p.X > q.X || p.X < q.X - 180 * 1000 * 1000)
				{
					return IsContinuous(q, p, out cutPoint);
				}
				else
				{
					if (_cutMeridian > p.X && _cutMeridian < q.X)
					{
						cutPoint = new Point(_cutMeridian, (int)(p.Y + 1.0 * (q.Y - p.Y) / (q.X - p.X) * (_cutMeridian - p.X)));
						return false;
					}
				}
			}

			cutPoint = new Point(0, 0);
			return true;
		}


		public override PointF Project(Point p)
		{
			// Wraps the offset into ±180e6: longitude 170e6 with centre -30e6 gives 200e6, which
			// becomes -160e6.
			p.X -= _centralMeridian;
			while (p.X < -180 * 1000 * 1000)
				p.X += (360 * 1000 * 1000);
			while (p.X > 180 * 1000 * 1000)
				p.X -= (360 * 1000 * 1000);

			// x is C1 times the offset times (1 + cos latitude), so a meridian's x at a pole is
			// half its x at the equator; y is linear in latitude alone.
			return new PointF((float)(C1 * p.X * (1 + Math.Cos(p.Y * Math.PI/(180*1E6)))),
								(float)(C2 * p.Y));
		}


        public override RectF Project(BoundingBox bbox)
        {
			RectF rect = base.Project(bbox);

			// If the box spans the equator, where every meridian is widest, the equator points of
			// its edge longitudes are added. SmallerFromBack selects the Back edges instead of
			// West and East.
			if (bbox.Contains(new Point(bbox.LongCenter, 0)))
			{
				if (bbox.SmallerFromBack)
				{
					rect = rect.AddL(Project(new Point(bbox.BackWest, 0)));
					rect = rect.AddL(Project(new Point(bbox.BackEast, 0)));
				}
				else
				{
					rect = rect.AddL(Project(new Point(bbox.West, 0)));
					rect = rect.AddL(Project(new Point(bbox.East, 0)));
				}
			}

            // A box over the cut wraps around the map, so its x range is made symmetric at the
            // largest |x| the cut reaches inside the box.
            if (bbox.Contains(new Point(_cutMeridian, bbox.LatCenter)))
            {
				float extremumHeight = 0;
				// Int32.MinValue is raised by one so that the Math.Abs calls below do not throw
				// OverflowException.
				if (bbox.North == Int32.MinValue)
				{
					bbox.North = Int32.MinValue + 1;
					System.Diagnostics.Debug.WriteLine("Projection_EckertV: coordinate North is not defined in bounding box - Bounding box: South: " + bbox.South + " East: " + bbox.East + " West: " + bbox.West + " North: " + bbox.North);
				}
				if(bbox.South == Int32.MinValue)
				{
					bbox.South = Int32.MinValue + 1;
					System.Diagnostics.Debug.WriteLine("Projection_EckertV: coordinate South is not defined in bounding box - Bounding box: South: " + bbox.South + " East: " + bbox.East + " West: " + bbox.West + " North: " + bbox.North);
				}
				// If the box contains the equator point, the full half width applies. Otherwise
				// the edge of smaller |latitude| is used, since |x| on the cut rises toward the
				// equator; for example, South 20e6 and North 50e6 use South.
				if (bbox.Contains (_p1))
				{
					extremumHeight = _width;
				}
				else if(Math.Abs(bbox.North) > Math.Abs(bbox.South))
				{
					PointF pt = Project(new Point(_cutMeridian, bbox.South));
					extremumHeight = Math.Abs (pt.X);
				}
				else
				{
					extremumHeight = Math.Abs(Project(new Point(_cutMeridian, bbox.North)).X);
				}
				rect.Left = -extremumHeight;
				rect.Right = extremumHeight;
            }

            return rect;
        }


		/// <summary>
		/// Returns sqrt((1 + cos) / (2 cos)) of the latitude: 1 at the equator, and about 1.22
		/// where the cosine is 0.5. Project multiplies by it and Unproject divides by it.
		/// </summary>
		private double ScaleAt(Point referencePoint)
		{
			double radlat = Math.Abs(referencePoint.Y * C3);
			double pk = Math.Cos(radlat);
			double scale = (1 + pk) / (2 * pk);
			return Math.Sqrt (scale);
		}

		public override float Project(double geoDist, Point referencePoint)
		{
			return (float)(geoDist * ScaleAt(referencePoint));
		}


        public override Boolean CanUnproject(PointF p)
		{
			// Accepts only points inside the outline: |y| within the half height, and |x| within
			// (1 + cos(y / 6378.137)) times _maxYExtent.
			if (Math.Abs (p.Y) > _maxYExtent)
			{
				return false;
			}

			// worst case for x: y = 0
			double deltaX = Math.Cos(p.Y / 6378.137f) * _maxYExtent;

			if (Math.Abs(p.X) > (_maxYExtent + deltaX))
			{
				return false;
			}

            return true;
        }

        public override Point Unproject(PointF p)
		{
			// Input outside the outline is clamped rather than rejected: y first, then x against
			// the half width of the clamped row.
			if (Math.Abs(p.Y) > _maxYExtent)
			{
				p.Y = (float)(Math.Sign(p.Y) * _maxYExtent);
			}

			double theta = p.Y / 6378.137f;
			double deltaX = Math.Cos(theta) * _maxYExtent;
			if (Math.Abs(p.X) > (_maxYExtent + deltaX))
			{
				p.X = (float) (Math.Sign(p.X) * (_maxYExtent + deltaX));
			}
			
			// Inverts Project: x is divided by (1 + cos theta) and the centre added back, and
			// latitude is linear in theta. Longitude is then wrapped into ±180e6 and latitude
			// clamped to ±90e6.
			int x = (int)Math.Round(C4 * p.X / (1 + Math.Cos(theta))) + _centralMeridian;
			int y = (int)Math.Round(theta * C5);

			while (x < -180 * 1000 * 1000)
				x += (360 * 1000 * 1000);
			while (x > 180 * 1000 * 1000)
				x -= (360 * 1000 * 1000);

			if (y > 90*1000*1000)
			{
				y = 90 * 1000 * 1000;
			}
			if (y < -90*1000*1000)
			{
				y = -90*1000*1000;
			}

			return new Point(x, y);
		}

		/// <summary>
		/// Unprojects row y between left and right into a zero-height box. An edge at or beyond the
		/// row's half width snaps to the cut meridian; if both edges are beyond it, the box circles
		/// the globe at that latitude.
		/// </summary>
		private BoundingBox BBoxUnprojectAtY(Single y, Single left, Single right)
		{
			double deltaX = Math.Cos(y/6378.137f);
			deltaX = (deltaX + 1)*_maxYExtent;
			if (left <= - deltaX)
			{
				if (right >= deltaX) // 360 degrees bbox with relatively big N-S difference
				{
					int latitude = Unproject(new PointF(0, (Single)y)).Y;
					return new BoundingBox(-180*1000*1000, latitude, 180*1000*1000, latitude, 0, 360*1000*1000);
				}
				else
				{
					Point pflr = Unproject(new PointF(right, y));
					return new BoundingBox(_cutMeridian, pflr.Y, pflr.X, pflr.Y);
				}
			}
			else if (right >= deltaX)
			{
				Point pflr = Unproject(new PointF(left, y));
				return new BoundingBox(pflr.X, pflr.Y, _cutMeridian, pflr.Y);
			}
			else
			{
				Point ptl = Unproject(new PointF(left, y));
				Point ptr = Unproject(new PointF(right, y));
				return new BoundingBox(ptl.X, ptl.Y, ptr.X, ptl.Y);
			}
		}

        public override BoundingBox Unproject(RectF rect)
		{
			// Clamps the rectangle to the map height and merges its top and bottom rows. If it
			// straddles y = 0, the equator row is merged as well, since it is the widest row.
			if (rect.Top > _maxYExtent)
			{
				rect.Top = (float) _maxYExtent;
			}
			if (rect.Bottom < -_maxYExtent)
			{
				rect.Bottom = (float) -_maxYExtent;
			}

			BoundingBox bboxLT = BBoxUnprojectAtY(rect.Top, rect.Left, rect.Right);
			BoundingBox bboxLB = BBoxUnprojectAtY(rect.Bottom, rect.Left, rect.Right);

			BoundingBox bbox = bboxLT;
			bbox.Merge(bboxLB);
			if (rect.Top > 0 && rect.Bottom < 0)
			{
				BoundingBox bboxLC = BBoxUnprojectAtY(0, rect.Left, rect.Right);
				bbox.Merge(bboxLC);
			}
			return bbox;
		}


        /// <summary>
        /// Inverse of Project(double, Point); it divides by the same ScaleAt factor.
        /// </summary>
        public override Double Unproject(Single logicalDist, Point referencePoint)
        {
			double scale = ScaleAt(referencePoint);
			return logicalDist / scale;
        }

		public override IProjectionFactory Factory
		{
			get { return new EckertVProjectionFactory(); }
		}

	    /// <summary>
	    /// Only index 0, the central meridian, exists; any other index throws.
	    /// </summary>
	    public override int GetParamValue(int index)
	    {
		    switch (index)
		    {
			    case 0:
				    return _centralMeridian;
			    default:
				    throw new IndexOutOfRangeException();
			}
	    }
	    
	    public override RectF PreviewBox
		{
			get
			{
				return base.MakeSquare(new RectF(-_width, _height, _width, -_height));
			}
		}
		
		/// <summary>
		/// Latitudes within 1e6 of a pole are pulled back to ±89e6; all other points pass through
		/// unchanged.
		/// </summary>
		public override Point CorrectSingularity(Point p)
		{
			if (p.Y > 90 * 1000 * 1000 - 1000000)
			{
				p.Y = 90 * 1000 * 1000 - 1000000;
			}
			else if (p.Y < -90 * 1000 * 1000 + 1000000)
			{
				p.Y = -90 * 1000 * 1000 + 1000000;
			}
			return p;
		}
		
		/// <summary>
		/// ScaleAt gives 1 on the equator, so the centre is the central meridian at latitude 0.
		/// </summary>
		public override Point UndistortedCenter
		{
			get
			{
				return new Point(_centralMeridian, 0);
			}
		}
		#endregion
	}
}
