/*
 * Maps geographic points, held as whole microdegrees (180000000 is 180 degrees), onto an
 * equidistant cone and back, and also converts distances and bounding boxes between the two
 * spaces. The constructor derives every cone constant once, and all later calls only read them.
 * When the two standard parallels are exact opposites, each public member hands its work to an
 * inner cylindrical equidistant projection. Boxes and segments that reach the meridian opposite
 * the central one are handled separately, because the cone is cut open there.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Projections
{
	/// <summary>
	/// Implements equidistant conic projection. (See John P. Snyder: Map
	/// Projections - A working Manual p 102 ff.)
	/// </summary>
	public class ConicEquidistantProjection : IProjection
	{
		/// <summary>
		/// Converts microdegrees to radians; C2 is the inverse factor.
		/// </summary>
		private const double C1 = Math.PI/180/1000000;
		private const double C2 = 180*1000000/Math.PI;
		private Int32       _centralMeridian;
		private Int32       _standardParallel1;
		private Int32       _standardParallel2;
		/// <summary>
		/// _n is the cone constant, _f1 turns a microdegree longitude offset into a cone angle, and
		/// _f2 = 1/_f1 turns it back.
		/// </summary>
		private double      _n, _f1, _f2;
		private Int32       _signum_n;
		/// <summary>
		/// Sum cos(phi1)/n + phi1, so the radius at latitude phi is the radius constant times (_G -
		/// phi).
		/// </summary>
		private double      _G;
		/// <summary>
		/// Radius at latitude zero; Project places the equator point on the central meridian at
		/// (0,0).
		/// </summary>
		private double      _rho0;
		/// <summary>
		/// _rhoMin and _rhoMax are the radii of the two poles, swapped so that _rhoMin &lt;=
		/// _rhoMax.
		/// </summary>
		private double      _rhoMax;
		private double      _rhoMin;
		/// <summary>
		/// Point at radius _rhoMin and cone angle PI*n, the edge of the fan at the cut; it supplies
		/// one vertical bound of _logicalExtent.
		/// </summary>
		private PointF      _cutZoneCorner;
		private RectF       _logicalExtent;
		private Int32       _backMeridian;
		/// <summary>
		/// Meridians whose projected line runs horizontally (cone angle plus or minus PI/2), where
		/// x reaches its extremes.
		/// </summary>
		private Int32       _horizMeridian1;
		private Int32       _horizMeridian2;
		private Int32       _cutMeridian;
		/// <summary>
		/// Parameter block: bytes 0-1 hold a fixed 16-bit tag, followed by three Int32 values at
		/// offsets 2, 6 and 10.
		/// </summary>
		private byte[]      _projCode = new byte[64];
		/// <summary>
		/// Set when the parallels are opposite; every public member then delegates to
		/// _cylindricalProj.
		/// </summary>
		private bool        _isCylindrical;
		private CylindricalEquidistantProjection _cylindricalProj;

		/// <summary>
		/// Parameters are microdegrees. The parallels are ordered so that _standardParallel1 &gt;=
		/// _standardParallel2, and this order is what GetParamValue and UndistortedCenter report.
		/// </summary>
		public ConicEquidistantProjection(int centralMeridian, 
			int standardParallel1, int standardParallel2)
		{
			_centralMeridian = centralMeridian;
			_standardParallel1 = standardParallel1;
			_standardParallel2 = standardParallel2;
			if(_standardParallel1 < _standardParallel2)
			{
				Int32	swap = _standardParallel1;
				_standardParallel1 = _standardParallel2;
				_standardParallel2 = swap;
			}
			// Writes the parameters into _projCode through a pinned pointer, in the machine's
			// native byte order.
			unsafe
			{
				fixed (byte  *p = _projCode)
				{
					*(Int16 *)p       = 528;
					*(Int32 *)(p + 2) = _centralMeridian;
					*(Int32 *)(p + 6) = _standardParallel1;
					*(Int32 *)(p + 10) = _standardParallel2;
				}
			}
			// Opposite parallels have equal cosines, so the formula for _n would give 0 and later
			// divide by it.
			if(_standardParallel1 == -_standardParallel2)
			{  // pseudoprojection to equidistant cylinder for scales
				_isCylindrical = true;
				_cylindricalProj = new CylindricalEquidistantProjection(_centralMeridian, 
					_standardParallel1);
				// The stored code is replaced by the cylindrical one, so the block filled above is
				// discarded in this case.
				_projCode = _cylindricalProj.ProjectionCode;
			}
			else
			{
				_isCylindrical = false;
				double      f1, f2, f3; // in rad, e.g. 3.1234567
				f1 = _standardParallel1*Math.PI/180000000;
				f2 = Math.Cos(f1);
				f3 = _standardParallel2*Math.PI/180000000;
				// For a single parallel, n = sin(phi1). Otherwise n = (cos phi1 - cos phi2)/(phi2
				// - phi1). For example, 60 and 30 degrees give (0.5 - 0.866)/(0.524 - 1.047) =
				// 0.699.
				if(_standardParallel1 == _standardParallel2)
					_n = Math.Sin(f1);
				else
					_n = (f2 - Math.Cos(f3))/(f3 - f1);
				_signum_n = Math.Sign(_n);
				_f1 = _n*Math.PI/180000000;
				_f2 = 1.0/_f1;
				_G = f2/_n + f1;
				// The same radius formula evaluated at latitude 0, and at +PI/2 and -PI/2 for the
				// poles.
				_rho0 = 6378.13720703125*_G;
				_rhoMin = 6378.13720703125
					*(_G - Math.PI/2);
				_rhoMax = 6378.13720703125
					*(_G + Math.PI/2);
				// When n is negative, _G is negative and the pole radii come out in reverse order.
				if(_rhoMin > _rhoMax)
				{
					double	tmp;
					tmp = _rhoMin;
					_rhoMin = _rhoMax;
					_rhoMax = tmp;
				}
				// Keeps the back meridian within -180 to +180 degrees.
				if(_centralMeridian > 0)
					_backMeridian = _centralMeridian - 180000000;
				else
					_backMeridian = _centralMeridian + 180000000;
				double   backPi; // rad
				backPi = Math.PI/2/Math.Abs(_n);
				// The horizontal meridians are only computed when PI/(2|n|) < PI. Otherwise both
				// are set to Int32.MinValue so that the bbox tests in Project(BoundingBox) never
				// match them; the back meridian is kept, as its edge points then hold the extreme x.
				if(backPi < Math.PI)
				{
					// With n = 0.699, backPi = 2.247 rad, which is about 128.76 degrees, so these
					// meridians lie at central plus and minus 128.76 degrees, wrapped into the
					// world range.
					_horizMeridian1 = _centralMeridian 
						+ (Int32)Math.Round(backPi*180000000/Math.PI); // within world map!
					if(_horizMeridian1 > 180000000)
						_horizMeridian1 -= 360000000;
					_horizMeridian2 = _centralMeridian
						- (Int32)Math.Round(backPi*180000000/Math.PI); // within world map!
					if(_horizMeridian2 < -180000000)
						_horizMeridian2 += 360000000;
				}
				else  // disable all usage of horiz meridians for low |n|
				{
					_horizMeridian1 = Int32.MinValue;
					_horizMeridian2 = Int32.MinValue;
				}
			}
			// The cut meridian lies 180 degrees from the central meridian. Unlike _backMeridian it
			// is set in the cylindrical case too, because IsContinuous and PreviewBox always need it.
			_cutMeridian = _centralMeridian > 0 ? 
				_centralMeridian - 180000000 : _centralMeridian + 180000000;
			double      x;
			// Cone angle at a longitude offset of 180 degrees, i.e. the half-opening of the
			// projected fan.
			x = Math.PI*_n;
			_cutZoneCorner = new PointF((float)(_rhoMin*Math.Sin(x)),
				(float)(_rho0 - _rhoMin*Math.Cos(x)));
			// For |n| > 0.5 the fan opens wider than a half turn, so the widest x is _rhoMax
			// itself. Otherwise the width is |_rhoMax*sin(PI*n)| at the fan's edge.
			if(_n > 0)
			{
				if(_n > 0.5)
				{
					float       bottom = (float)(_rho0 - _rhoMax*Math.Cos(x));
					_logicalExtent = new RectF((float)(-_rhoMax), bottom, 
						(float)_rhoMax, (float)(_rho0 - _rhoMax));
				}
				else
				{
					float	right = (float)Math.Abs(_rhoMax*Math.Sin(x));
					_logicalExtent = new RectF(-right, 
						_cutZoneCorner.Y, 
						right, 
						(float)(_rho0 - _rhoMax));
				}
			}
			else if(_n < -0.5)
			{
				float       top = (float)(_rho0 - _rhoMax*Math.Cos(x));
				_logicalExtent = new RectF((float)(-_rhoMax), 
					(float)(_rho0 + _rhoMax),
					(float)_rhoMax, top);
			}
			else  // _n >= -0.5
			{
				float	right = (float)Math.Abs(_rhoMax*Math.Sin(x));
				_logicalExtent = new RectF(-right, 
					(float)(_rho0 + _rhoMax),
					right,
					_cutZoneCorner.Y);
			}
		} // Constructor

		public override string Name
		{
			get {return "Projection_ConicEquidistant";}
		}


		public override byte[] ProjectionCode
		{
			get {return _projCode;}
		}


        public override bool IsContinuous(BoundingBox bbox)
		{
			// With central meridian 0, the cut lies at exactly 180 degrees, so a box whose back
			// edge ends there does not straddle it.
			if(_isCylindrical)
				return _cylindricalProj.IsContinuous(bbox);
			if(_centralMeridian == 0)
				if(bbox.BackEast == 180000000 || 
					bbox.BackWest == 180000000)
					return true;		   
			return !bbox.Contains(new Point(_cutMeridian, bbox.LatCenter)); 
		}


        /// <summary>
        /// Returns false and the crossing point when segment pq crosses or touches the cut
        /// meridian. Recursive calls swap p and q so that the span runs from p eastward.
        /// </summary>
        public override bool IsContinuous(Point p, Point q, out Point cutPoint)
		{
			if(_isCylindrical)
				return _cylindricalProj.IsContinuous(p, q, out cutPoint);
			double      y;
			if(p.X == _cutMeridian)
			{
				cutPoint = p;
				return false;
			}
			if(q.X == _cutMeridian)
			{
				cutPoint = q;
				return false;
			}

			if(p.X == q.X)
			{
				cutPoint = new Point(0, 0);
				return true;
			}
			// When p.X > q.X + 180000000, the segment runs eastward across 180 degrees, so
			// 360000000 is added to the span. For example, with cut 180e6, p = (170e6, 10e6) and q
			// = (-170e6, 20e6) give y = 10e6 + 10e6/20e6*10e6 = 15e6.
			if(q.X < 0)
			{
				if(p.X < q.X)
				{
					if(_cutMeridian > p.X && _cutMeridian < q.X)
					{
						y = p.Y + (q.Y - p.Y)*1.0/(q.X - p.X)*(_cutMeridian - p.X);
						cutPoint = new Point(_cutMeridian, (Int32)y);
						return false;
					}
				}
				else if(p.X > q.X + 180000000)
				{
					if(_cutMeridian > p.X)
					{
						y = p.Y + (q.Y - p.Y)*1.0/(q.X - p.X + 360000000)*
							(_cutMeridian - p.X);
						cutPoint = new Point(_cutMeridian, (Int32)y);
						return false;
					}
					if(_cutMeridian < q.X)
					{
						y = p.Y + (q.Y - p.Y)*1.0/(q.X - p.X + 360000000)*
							(_cutMeridian - p.X + 360000000);
						cutPoint = new Point(_cutMeridian, (Int32)y);
						return false;
					}
				}
				else
					return IsContinuous(q, p, out cutPoint);
			}
			else // q.X >= 0
			{
				if(p.X > q.X || p.X < q.X - 180000000)
					return IsContinuous(q, p, out cutPoint);
				if(_cutMeridian > p.X  && _cutMeridian < q.X)
				{
					y = p.Y + (q.Y - p.Y)*1.0/(q.X - p.X)*(_cutMeridian - p.X);
					cutPoint = new Point(_cutMeridian, (Int32)y);
					return false;
				}
			}
			cutPoint = new Point(0, 0);
			return true;
		}
		
		
		/// <summary>
		/// Shifts the longitude to an offset from the central meridian and wraps it. It then
		/// applies rho = R(_G - phi) and alpha = n*offset, with x = rho*sin(alpha) and y = _rho0 -
		/// rho*cos(alpha).
		/// </summary>
		public override PointF Project(Point p)
		{
			if(_isCylindrical)
				return _cylindricalProj.Project(p);
			p.X -= _centralMeridian;
			while(p.X < -180000000)
				p.X += 360000000;
			while(p.X > 180000000)
				p.X -= 360000000;
			double      rho, alpha;
			rho = 6378.13720703125 
				*(_G - p.Y*C1);
			alpha = p.X*_f1;
			return new PointF((float)(rho*Math.Sin(alpha)), 
				(float)(_rho0 - rho*Math.Cos(alpha))); 
		}


        public override RectF Project(BoundingBox bbox)
		{
			if(_isCylindrical)
				return _cylindricalProj.Project(bbox);
			// Starts from the base-class rectangle and then adds the points where the curved edges
			// may reach beyond it. The edge chosen is the box's south edge for a northern cone and
			// its north edge otherwise, tested at the central meridian and at the two horizontal
			// meridians.
			RectF		proj = base.Project(bbox);
			if(_standardParallel1 + _standardParallel2 > 0)
			{
				if(bbox.Contains(new Point(_centralMeridian, bbox.South)))
					proj = proj.AddL(Project(new Point(_centralMeridian, bbox.South)));
				if(bbox.Contains(new Point(_horizMeridian1, bbox.South)))
					proj = proj.AddL(Project(new Point(_horizMeridian1, bbox.South)));
				if(bbox.Contains(new Point(_horizMeridian2, bbox.South)))
					proj = proj.AddL(Project(new Point(_horizMeridian2, bbox.South)));
			}
			else
			{
				if(bbox.Contains(new Point(_centralMeridian, bbox.North)))
					proj = proj.AddL(Project(new Point(_centralMeridian, bbox.North)));
				if(bbox.Contains(new Point(_horizMeridian1, bbox.North)))
					proj = proj.AddL(Project(new Point(_horizMeridian1, bbox.North)));
				if(bbox.Contains(new Point(_horizMeridian2, bbox.North)))
					proj = proj.AddL(Project(new Point(_horizMeridian2, bbox.North)));
			}
			// if bbox contains back meridian, add points left and right to 
			// float estimated back meridian inbetween those points 
			if(bbox.Contains(new Point(this._backMeridian, bbox.LatCenter)))
			{
				PointF		projPoint;
				projPoint = Project(new Point(_backMeridian, bbox.South));
				proj = proj.AddL(projPoint);
				// The back meridian projects to either side of the cut, so each edge point is also
				// added mirrored in x.
				proj = proj.AddL(new PointF(-projPoint.X, projPoint.Y));
				projPoint = Project(new Point(_backMeridian, bbox.North));
				proj = proj.AddL(projPoint);
				proj = proj.AddL(new PointF(-projPoint.X, projPoint.Y));
			}
			return proj;
		}


        public override float Project(double geoDist, Point referencePoint)
		{
			if(_isCylindrical)
				return _cylindricalProj.Project(geoDist, referencePoint);
			double		height;
			// (_G - phi)*n/cos(phi) is the scale along the parallel. The meridian scale of this
			// projection is 1, so its square root is the geometric mean of the two scales.
			height = (_G - referencePoint.Y*Math.PI/180000000)
				*_n/Math.Cos(referencePoint.Y*Math.PI/180000000);
			return (float)(geoDist*Math.Sqrt(height));
		}


        public override bool CanUnproject(PointF p)
		{
			if(_isCylindrical)
				return _cylindricalProj.CanUnproject(p);
			// verify logical pt is inside mapping area
			double	ro;
			// A point is mappable only if its radius lies between the pole radii and its angle
			// divided by n stays within PI of the central meridian.
			ro = Math.Sign(_n)*Math.Sqrt(p.X*p.X + (_rho0 - p.Y)*(_rho0 - p.Y));
			if(ro < _rhoMin || ro > _rhoMax)
				return false;
			double		alpha = 0;
			if(_n >= 0)
				alpha = Math.Atan2(p.X, -p.Y + _rho0);
			else
				alpha = Math.Atan2(-p.X, p.Y - _rho0);
			if(Math.Abs(alpha/_n) > Math.PI)
				return false;
			return true;
		}

        public override Point Unproject(PointF p)
		{
			if(_isCylindrical)
				return _cylindricalProj.Unproject(p);
			double      ro;
			// The radius is clamped into the pole range, so points outside the fan still return a
			// position on its border.
			ro = _signum_n*Math.Sqrt(p.X*p.X + (_rho0 - p.Y)*(_rho0 - p.Y));
			if(ro < _rhoMin)
				ro = _rhoMin;
			else if(ro > _rhoMax)
				ro = _rhoMax;
			double      alpha;
			if(_n >= 0)  // use formula for northern hemisphere with all variables replaced
				alpha = Math.Atan2(p.X, -p.Y + _rho0)*_f2;
			else         // use formula for southern hemisphere
				alpha = Math.Atan2(-p.X, p.Y - _rho0)*_f2;
            Int32       x;
            // atan2 gives the cone angle and _f2 turns it into a microdegree offset, which is then
            // shifted by the central meridian and wrapped.
            x = (Int32)Math.Round(alpha) + _centralMeridian;
            while (x < -180000000)
                x += 360000000;
            while (x > 180000000)
                x -= 360000000;
            Int32		y;
			// Latitude = _G - rho/R, converted to microdegrees and clamped to plus or minus 90
			// degrees.
			y = (Int32)Math.Round((_G - ro/6378.13720703125)*C2);
			if(y > 90000000)
				y = 90000000;
			if(y < -90000000)
				y = -90000000;
			return new Point(x, y);
		}


        public override double Unproject(float logicalDist, Point referencePoint)
		{
			// Inverse of Project(double, Point): divides by the same square-root scale.
			if(_isCylindrical)
				return _cylindricalProj.Unproject(logicalDist, referencePoint);
			double		height;
			height = (_G - referencePoint.Y
				*Math.PI/180000000)*_n
				/Math.Cos(referencePoint.Y*Math.PI/180000000);
			return logicalDist/Math.Sqrt(height);
		}


        public override IProjectionFactory Factory
		{
			get
			{
				if(_isCylindrical)
					return _cylindricalProj.Factory;
				return new ConicEquidistantProjectionFactory();
			}
		}


        /// <summary>
        /// Indexes 0 to 2 return the central meridian and the ordered parallels; any other index
        /// throws.
        /// </summary>
        public override Int32 GetParamValue(Int32 index)
		{
			switch(index)
			{
				case 0 : return _centralMeridian;
				case 1 : return _standardParallel1;
				case 2 : return _standardParallel2;
				default : throw new IndexOutOfRangeException();
			}
		}


        public override RectF PreviewBox
		{
			get
			{
				if(_isCylindrical)
					return _cylindricalProj.PreviewBox;
				RectF		outer;
				// Starts as an inverted rectangle so that the first AddL defines it. It then takes
				// in the poles on the central and cut meridians, is made symmetric about x = 0 (or
				// set to the full pole radius when the pole on the cut is the outer edge), and is
				// squared.
				outer = new RectF(float.MaxValue, float.MinValue, 
					float.MinValue, float.MaxValue);
				outer = outer.AddL(Project(new Point(_centralMeridian, 90000000)));
				outer = outer.AddL(Project(new Point(_centralMeridian, -90000000)));
				PointF		a, b;
				a = Project(new Point(_cutMeridian, 90000000));
				outer = outer.AddL(a);
				b = Project(new Point(_cutMeridian, -90000000));
				outer = outer.AddL(b);
				if(_standardParallel1 + _standardParallel2 > 0) // north
				{
					if(b.Y == outer.Top)
					{
						outer.Left = -(float)_rhoMax;
						outer.Right = (float)_rhoMax;
					}
					else
					{
						outer.Right = Math.Max(-outer.Left, outer.Right);
						outer.Left = -outer.Right;
					}
				}
				else // south
				{
					if(a.Y == outer.Bottom)
					{
						outer.Left = (float)_rhoMin;
						outer.Right = -(float)_rhoMin;
					}
					else
					{
						outer.Right = Math.Max(-outer.Left, outer.Right);
						outer.Left = -outer.Right;
					}
				}
				return MakeSquare(outer);
			}
		}


		public override Point CorrectSingularity(Point p)
		{
			// Clamps latitude to plus or minus 89 degrees, keeping points away from the poles.
			if (p.Y > 89000000)
				p.Y = 89000000;
			else if (p.Y < -89000000)
				p.Y = -89000000;

			return p;
		}

		public override Point UndistortedCenter
		{
			get
			{
				// The central meridian at the larger standard parallel, where the scale is exact.
				return new Point(_centralMeridian, _standardParallel1);
			}
		}

	} // ConicEquidistantProjection
}
