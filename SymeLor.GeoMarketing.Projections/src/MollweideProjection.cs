using System;
using System.Linq;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Projections
{
    //See:John P. Snyder (p.49f, 63f)

    public class MollweideProjection : IProjection
    {
        #region Constants

        private const double SQRT2 = 1.41421356237309504880;
        private const double SQRT8 = 2.82842712474619009760;

        /// <summary>
        /// Micro-degrees to radians.
        /// </summary>
        private const double C1 = Math.PI / 180 * 1E-6;
        private const double C2 = 2 / Math.PI;
        /// <summary>
        /// Scales longitude in micro-degrees to x: 2*sqrt(2)*R/PI per radian.
        /// </summary>
        private const double C3 = C2 * C4 * C1;

        private const double C4 = 6378.137f * SQRT2;

        private const double C5 = 1 / C1;
        private const double C6 = Math.PI / 2;
        private const double C7 = 1 / C3;

        /// <summary>
        /// Largest y, sqrt(2)*R in km; the x limit at y = 0 is twice that.
        /// </summary>
        private const double _maxYExtent = 9020.048140860048;
        /// <summary>
        /// Square of the y extent, for the ellipse boundary x = 2*sqrt(ymax^2 - y^2).
        /// </summary>
        private const double _quad_maxYExtent = 8.13612684634328E+07;  //quadratic limit equation to circle for unbounding box
        #endregion

        #region Members

        private int _centralMeridian;
        private int _cutMeridian;

        private float _width;
        private float _height;

        //projection-code voor connection: binary-data in array, zie chapters
        private byte[] _projCode = new byte[64];

        #endregion

        /// <summary>
        /// The cut meridian is 180 degrees from the central one, wrapped into -180..180 degrees.
        /// </summary>
        public unsafe MollweideProjection(int centralMeridian)
        {
            _centralMeridian = centralMeridian;

            fixed (byte* p = _projCode)
            {
                //versie 
                *(short*)p = (short)ProjectionEnum.MOLLWEIDE;
                //centralMeridian
                *(int*)(p + 2) = _centralMeridian;
            }

            if (_centralMeridian > 0)
            {
                _cutMeridian = _centralMeridian - 180 * (int)1E6;
            }
            else
            {
                _cutMeridian = _centralMeridian + 180 * (int)1E6;
            }

            // Height and width are measured by projecting the pole and the equator point on the
            // cut meridian; PreviewBox uses them.
            _height = Math.Abs(Project(new Point(_centralMeridian, 90 * (int)1E6)).Y);
            _width = Math.Abs(Project(new Point(_cutMeridian, 0)).X);
        }


        #region Properties

        public override string Name
        {
            get { return "Projection_Mollweide"; }
        }

        public override byte[] ProjectionCode
        {
            get { return _projCode; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// With central meridian 0 a box edge on 180 degrees is treated as continuous.
        /// </summary>
        public override bool IsContinuous(BoundingBox bbox)
        {
            //'special case' in full world projections with meridian 180 is always continuous
            if (_centralMeridian == 0)
            {
                if (bbox.BackEast == 180 * (int)1E6 || bbox.BackWest == 180 * (int)1E6)
                {
                    return true;
                }
            }

            //check if 180 is within the rle from east to west
            return !bbox.Contains(new Point(_cutMeridian, bbox.LatCenter));
        }

        /// <summary>
        /// Segments are put in order by x, swapping the points by recursion, before testing whether
        /// the cut meridian lies strictly between them.
        /// </summary>
        public override bool IsContinuous(System.Drawing.Point p, System.Drawing.Point q, out Point cutPoint)
        {
            // cutMeridian is determined in the .ctor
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

            // straight line parallel to meridian
            if (p.X == q.X)
            {
                cutPoint = new Point(0, 0);
                return true;
            }

            // this is clear: Move x modulo 360
            if (q.X < 0)
            {
                if (p.X < q.X)
                {
                    if (_cutMeridian > p.X && _cutMeridian < q.X)
                    {
                        cutPoint = new Point(_cutMeridian, (int)(p.Y + 1.0 * (q.Y - p.Y) / (q.X - p.X) * (_cutMeridian - p.X)));
                        return false;
                    }
                }
                else if (p.X > q.X + 180 * (int)1E6)
                {
                    if (_cutMeridian > p.X)
                    {
                        cutPoint = new Point(_cutMeridian, (int)(p.Y + 1.0 * (q.Y - p.Y) / (q.X - p.X + 360 * (int)1E6) * (_cutMeridian - p.X)));
                        return false;
                    }
                    if (_cutMeridian < q.X)
                    {
                        cutPoint = new Point(_cutMeridian, (int)(p.Y + 1.0 * (q.Y - p.Y) / (q.X - p.X + 360 * (int)1E6) * (_cutMeridian - p.X + 360 * (int)1E6)));
                        return false;
                    }
                }
                else
                {
                    // swap back
                    return IsContinuous(q, p, out cutPoint);
                }
            }
            else
            {
                if (p.X > q.X || p.X < q.X - 180 * (int)1E6)
                {
                    // points are swapped, call directly ourself
                    return IsContinuous(q, p, out cutPoint);
                }

                if (_cutMeridian > p.X && _cutMeridian < q.X)
                {
                    cutPoint = new Point(_cutMeridian, (int)(p.Y + 1.0 * (q.Y - p.Y) / (q.X - p.X) * (_cutMeridian - p.X)));
                    return false;
                }
            }

            cutPoint = new Point(0, 0);
            return true;
        }

        public override PointF Project(Point p)
        {
            p.X -= _centralMeridian;

            // normalize lat/long to -180..180
            while (p.X < -180 * (int)1E6)
                p.X += 360 * (int)1E6;
            while (p.X > 180 * (int)1E6)
                p.X -= 360 * (int)1E6;

            // Newton iteration for 2*theta + sin(2*theta) = PI*sin(lat), with the start value
            // 2*asin(2/PI*lat).
            double f = p.Y * C1;
            double sin = Math.Sin(f);
            double theta = 2.0 * Math.Asin(C2 * f);
            double delta;

            do
            {
                // Near the poles 1 + cos(theta) goes to zero, so the iteration stops before
                // dividing by it.
                if (Math.Abs(Math.Abs(theta) - Math.PI) < 1E-7) { break; }

                delta = -(theta + Math.Sin(theta) - Math.PI * sin) / (1 + Math.Cos(theta));
                theta += delta;
            }
            while (Math.Abs(delta) > 1E-7);

            theta /= 2;

            return new PointF((float)(p.X * C3 * Math.Cos(theta)), (float)(_maxYExtent * Math.Sin(theta)));
        }

        /// <summary>
        /// Where the bbox holds the cut meridian, x extends to the map's half width at the extreme
        /// latitude.
        /// </summary>
        public override RectF Project(BoundingBox bbox)
        {
            // a simple bounding box makes this rect, but cutting the (left/right) longitude line is necessary if centralMeridian or antiCentralMeridian are included
            RectF rValue = base.Project(bbox);

            // only include the opposite cut line is already included under normal conditions because  east/west is included, but we need the center of the cut in case of
            // central meridian point included
            if (bbox.Contains(new Point(bbox.LongCenter, 0)))
            {
                if (bbox.SmallerFromBack)  // BBox width < 360 degrees 
                {
                    rValue = rValue.AddL(Project(new Point(bbox.BackWest, 0)));
                    rValue = rValue.AddL(Project(new Point(bbox.BackEast, 0)));
                }
                else
                {
                    rValue = rValue.AddL(Project(new Point(bbox.West, 0)));
                    rValue = rValue.AddL(Project(new Point(bbox.East, 0)));
                }
            }

            // latitude of center should be the vertical center bcs getting maximal extending of the cut along the central meridian
            if (bbox.Contains(new Point(_cutMeridian, bbox.LatCenter)))
            {
                float X = 0;

                // int.MinValue is moved up by one because Math.Abs of int.MinValue throws
                // OverflowException.
                if (bbox.North == int.MinValue)
                {
                    bbox.North = int.MinValue+1;
                }

                if (bbox.South == int.MinValue)
                {
                    bbox.South = int.MinValue+1;
                }

                // On the equator the cut meridian is at its widest x, so that point gives the
                // extreme width.
                if (bbox.Contains(new Point(_cutMeridian, 0)))
                {
                    // take equator as determination ==> max. extents 
                    PointF equator = Project(new Point(_cutMeridian, 0));
                    X = Math.Abs(equator.X);
                }
                else if (Math.Abs(bbox.North) > Math.Abs(bbox.South))
                {
                    PointF polarNorth = Project(new Point(_cutMeridian, bbox.South));
                    X = Math.Abs(polarNorth.X);
                }
                else
                {
                    X = Math.Abs(Project(new Point(_cutMeridian, bbox.North)).X);
                }

                // the cut line connects west and east side of the right hand side when looking the world from its descriptive center 
                // (here, there is in fact no radial transformation including the assymtric stretching outwards from center to the area between 0..179 and -180..-1)
                rValue.Left = -X;
                rValue.Right = X;
            }

            return rValue;
        }

        // projfactor instead of project to pass the referencepoint for geographic preservation based on latitude influence error only 
        // be altered for locally preserving x or y to special geographic units on given position
        public override float Project(double geoDist, Point referencePoint)
        {
            return (float)geoDist;
        }

        /// <summary>
        /// A point can be unprojected only inside the ellipse |x| &lt;= 2*sqrt(ymax^2 - y^2), |y|
        /// &lt;= ymax.
        /// </summary>
        public override bool CanUnproject(PointF p)
        {
            //ypos outside our max bounding box so we cannot unproject
            if (Math.Abs(p.Y) > _maxYExtent)
            {
                return false;
            }

            double quad_maxX = 2 * Math.Sqrt(_quad_maxYExtent - p.Y * p.Y);

            if (Math.Abs(p.X) > quad_maxX)
                return false;

            return true;
        }

        /// <summary>
        /// Points outside the ellipse are clamped onto its edge first so the asin and division stay
        /// defined.
        /// </summary>
        public override Point Unproject(PointF p)
        {
            if (Math.Abs(p.Y) > _maxYExtent)
            {
                p.Y = (float)(Math.Sign(p.Y) * _maxYExtent);
            }

            double quad_maxX = 2 * Math.Sqrt(_quad_maxYExtent - p.Y * p.Y);

            if (Math.Abs(p.X) > quad_maxX)
            {
                p.X = (float)(Math.Sign(p.X) * quad_maxX);
            }

            double m = Math.Asin(p.Y / _maxYExtent);

            // At the poles x cannot be recovered, because cos(m) is zero.
            if (Math.Abs(m - C6) < 1E-7)
            {
                return new Point(_centralMeridian, 90 * (int)1E6);
            }
            if (Math.Abs(m + C6) < 1E-7)
            {
                return new Point(_centralMeridian, -90 * (int)1E6);
            }

            int f = (int)Math.Round(p.X * C7 / Math.Cos(m)) + _centralMeridian;
            // Latitude from sin(lat) = (2m + sin 2m)/PI.
            int d = (int)Math.Round(Math.Asin((2.0 * m + Math.Sin(2.0 * m)) / Math.PI) * C5);

            // normalize lat/long to -180..180
            while (f < -180 * (int)1E6)
            {
                f += 360 * (int)1E6;
            }
            while (f > 180 * (int)1E6)
            {
                f -= 360 * (int)1E6;
            }

            //in unprojcetion d āllways <>+-90 because m in X-y-formula using sin()..,  always calculate right position
            if (d > 90 * (int)1E6)
            {
                d = 90 * (int)1E6;
            }
            if (d < -90 * (int)1E6)
            {
                d = -90 * (int)1E6;
            }

            return new Point(f, d);
        }
        #endregion

        #region Unproject overrides


        /// <summary>
        /// Unprojects one horizontal line; an end at or beyond the ellipse edge maps to the cut
        /// meridian.
        /// </summary>
        BoundingBox BBoxUnprojectAtY(float y, float left, float right)
        {
            double quad_maxX = 2*Math.Sqrt(Math.Max(_quad_maxYExtent - y * y, 0));

            if (left <= -quad_maxX)
            {
                if (right >= quad_maxX)
                {
                    // the extreme edge case with maximab bounding box in x-value (represented by a quarter section y=0; 9.020.048 x =+-18.040.096)
                    Point pleft = Unproject(new PointF(0, y));
                    return new BoundingBox(-180 * (int)1E6, pleft.Y, 180 * (int)1E6, pleft.Y, 0, 360*(int)1E6);
                }
                else
                {
                    Point p0 = Unproject(new PointF(right, y));
                    return new BoundingBox(_cutMeridian, p0.Y, p0.X, p0.Y);
                }
            }
            else
            {
                if (right >= quad_maxX)
                {
                    Point p = Unproject(new PointF(left, y));
                    return new BoundingBox(p.X, p.Y, _cutMeridian, p.Y);
                }
                else
                {
                    Point p = Unproject(new PointF(left, y));
                    Point q = Unproject(new PointF(right, y));

                    return new BoundingBox(p.X,p.Y,q.X,p.Y);
                }
            }
        }

        /// <summary>
        /// The top and bottom lines are merged; if the rect straddles y = 0 the equator line is
        /// added, as it is the widest.
        /// </summary>
        public override BoundingBox Unproject(RectF rect)
        {
            // heighest/deepest extents are allowed as all y coordinates are allowed
            if (rect.Top > _maxYExtent)
            {
                rect.Top = (float)_maxYExtent;
            }

            if (rect.Bottom < -_maxYExtent)
            {
                rect.Bottom = (float)-_maxYExtent;
            }

            BoundingBox bbox = BBoxUnprojectAtY(rect.Top, rect.Left, rect.Right);
            bbox.Merge(BBoxUnprojectAtY(rect.Bottom, rect.Left, rect.Right));

            // there is an special case on the 'reversal points' of the limit quadratic curve at y=0 (rect.top =0 / rect.bottom = 0, 
            // the nor/south edges of the bbox are by rows going forward to x-extremes (treated with positive and negative left-values
            // while the variable rect.left < 0 == rectright > 0 not giving a independet result.
            if (rect.Top > 0 && rect.Bottom < 0)
            {
                bbox.Merge(BBoxUnprojectAtY(0, rect.Left, rect.Right));
            }

            return bbox;
        }

        // reverse projection of logical distance from current position
        public override double Unproject(float logicalDist, Point referencePoint)
        {
            return logicalDist;
        }
        #endregion

        #region Support methods

        public override IProjectionFactory Factory
        {
            get
            {
                return new MollweideProjectionFactory();
            }
        }

        // projectionparam 0 is centralmeridian
        public override int GetParamValue(int index)
        {
            switch (index)
            {
                case 0:
                    return _centralMeridian;
            }
            throw new IndexOutOfRangeException();
        }

        public override RectF PreviewBox
        {
            get
            {
                return base.MakeSquare(new RectF(-_width, _height, _width, -_height));
            }
        }

        public override Point UndistortedCenter
        {
            get
            {
                return new Point(_centralMeridian, 40738889);
            }
        }
 
        #endregion
    }
}
