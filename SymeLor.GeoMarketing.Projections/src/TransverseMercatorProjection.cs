using System;

using System.Linq;
using System.Drawing;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Projections
{
    // See: John P. Snyder (p.43f, 60f)
    public class TransverseMercatorProjection : IProjection
    {
        #region Members

        /// <summary>
        /// Converts micro-degrees to radians: 90,000,000 * C1 = PI/2.
        /// </summary>
        private const double C1 = Math.PI / 180 / 1E6;
        private const double C2 = Math.PI / 2;
        /// <summary>
        /// Half the sphere radius in km; x = R/2 * ln((1+d)/(1-d)) is the forward transverse
        /// Mercator x.
        /// </summary>
        private const double C3 = 6378.137f / 2;
        /// <summary>
        /// Half the circumference in km (about 20037.5), the y limit used by CanUnproject and
        /// Unproject.
        /// </summary>
        private const double C4 = Math.PI * 6378.137f;
        private const double C5 = C4 / 2;

        private int _centralMeridian;
        private int _oppositeMeridian;
        private int _infiniteMeridianLeft;
        private int _infiniteMeridianRight;

        // bounding box of singularity : lat=+-90 long=centralMeridian (south and north poles)
        // it is partially covered (see Overlaps(.) usage below) if world is not continuous:
        //    if meridian = central meridian -> north and south way are cut
        //    if meridian = background meridian (central meridian 180) -> left/right way cut
        private BoundingBox _cutLine;

        //projection-code voor registry: binary-data in array, zie chapters
        private byte[] _projCode = new byte[64];
        #endregion

        /// <summary>
        /// The central meridian is in micro-degrees; the factory allows -180,000,000..180,000,000.
        /// </summary>
        public TransverseMercatorProjection(int centralMeridian)
        {
            _centralMeridian = centralMeridian;

            // The projection code stores the type as a short at offset 0 and the central meridian
            // as an int at offset 2; the factories read the meridian back from offset 2, so both
            // layouts must change together.
            unsafe
            {
                fixed (byte* p = _projCode)
                {
                    //versie 
                    *(short*)p = (short)ProjectionEnum.TRANSVERSE_MERCATOR;
                    //centralMeridian
                    *(int*)(p + 2) = _centralMeridian;
                }
            }

            // The meridians 90 degrees either side of the central one are where x goes to
            // infinity; near the edges one of them is written wrapped so it stays inside -180..180
            // degrees, e.g. central -120 gives left 150 and right -30.
            if (_centralMeridian <= -90 * (int)1E6)
            {
                _infiniteMeridianLeft = _centralMeridian + 270 * (int)1E6;
                _infiniteMeridianRight = _centralMeridian + 90 * (int)1E6;

                _cutLine = new BoundingBox(_centralMeridian + 90 * (int)1E6, 0, _centralMeridian + 270 * (int)1E6 ,0);
            }
            else if (_centralMeridian >= 90 * (int)1E6)
            {
                _infiniteMeridianLeft = _centralMeridian - 90 * (int)1E6;
                _infiniteMeridianRight = _centralMeridian - 270 * (int)1E6;

                _cutLine = new BoundingBox(_centralMeridian - 270 * (int)1E6, 0, _centralMeridian - 90 * (int)1E6, 0);
            }
            else
            {
                _infiniteMeridianLeft = _centralMeridian - 90 * (int)1E6;
                _infiniteMeridianRight = _centralMeridian + 90 * (int)1E6;

                // Here the cut line runs across the full longitude range, with its back range
                // starting 90 degrees east of the central meridian.
                _cutLine = new BoundingBox(-180 * (int)1E6, 0, 180 * (int)1E6, 0, _centralMeridian + 90 * (int)1E6, _centralMeridian + 270 * (int)1E6);
            }

            // The opposite meridian is 180 degrees away, kept within -180..180: central 30 gives
            // -150, central -30 gives 150.
            if (_centralMeridian <= 0)
            {
                _oppositeMeridian = _centralMeridian + 180 * (int)1E6;
            }
            else
            {
                _oppositeMeridian = _centralMeridian - 180 * (int)1E6;
            }
        }

        #region Properties

        public override string Name
        {
            get { return "Projection_TransverseMercator"; }
        }

        public override byte[] ProjectionCode
        {
            get { return _projCode; }
        }
        #endregion


        public override bool IsContinuous(BoundingBox bbox)
        {
            // logically, the projection is discontinous only if the bbox overlaps the cut line : this for both projection types (mercator and gvcp)
            return !bbox.Overlaps(_cutLine);
        }

        /// <summary>
        /// Only a segment whose end points lie on opposite sides of y = 0 can cross the cut; same
        /// sign or zero counts as continuous.
        /// </summary>
        public override bool IsContinuous(Point p, Point q, out Point cutPoint)
        {
            // if one point at left and other at right side, always discontinuity: round the world!
            if (Math.Sign(p.Y) * Math.Sign(q.Y) >= 0)
            {
                cutPoint = new Point(0, 0);
                return true;
            }

            // cut point with y = 0 =>calculate x; discontinuity when within cut line
            cutPoint = new Point((int)(p.X - 1.0 * (q.X - p.X) / (q.Y - p.Y) * p.Y), 0);

            if (cutPoint.X > 180 * (int)1E6)
            {
                cutPoint.X -= 360 * (int)1E6;
            }

            if (cutPoint.X < -180 * (int)1E6)
            {
                cutPoint.X += 360 * (int)1E6;
            }

            return !_cutLine.Contains(cutPoint);
        }

        public override PointF Project(Point p)
        {
            // Longitude is made relative to the central meridian before wrapping, so d =
            // cos(lat)*sin(dlon) is 0 on the central meridian.
            p.X -= _centralMeridian;

            // normalize lat/long to -180..180
            while (p.X < -180 * (int)1E6)
                p.X += 360 * (int)1E6;
            while (p.X > 180 * (int)1E6)
                p.X -= 360 * (int)1E6;

            double d = Math.Cos(p.Y * C1) * Math.Sin(p.X * C1);

            // When d reaches +-1 (90 degrees off the central meridian at the equator) the log is
            // infinite.
            float x = (float)(C3 * Math.Log((1.0 + d) / (1.0 - d)));
            float y;
            // At the poles and on the two infinite meridians atan2 is replaced by the limit
            // +-R*PI/2 with the sign of the latitude.
            if (p.Y <= -90 * (int)1E6 || p.Y >= 90 * (int)1E6 || p.X == -90 * (int)1E6 || p.X == 90 * (int)1E6)
            {
                y = (float)(6378.137f * Math.Sign(p.Y) * C2);
            }
            else
            {
                y = (float)(6378.13720703125 * Math.Atan2(Math.Tan(p.Y * C1), Math.Cos(p.X * C1)));
            }

            return new PointF(x, y);
        }

        /// <summary>
        /// The base box misses extremes where the bbox reaches the cut line or the special
        /// meridians, so those points are added explicitly.
        /// </summary>
        public override RectF Project(BoundingBox bbox)
        {
            // base implementation returns a box that we have to refine by considering the cutline at centralmeridian+-180 /centralMeridian in case the bbox overlaps it

            RectF r = base.Project(bbox);

            if (bbox.Overlaps(_cutLine))
            {
                //note that infinity horizontal extent is not serializable so _cutline has to be narrowed to +-180 centralmeridian in this case!

                //latCenter is always 0 here because latitude is between -90 and 90 

                if (bbox.Contains(new Point(_infiniteMeridianLeft, 0)))
                {
                    r.Left = Single.NegativeInfinity;
                }
                if (bbox.Contains(new Point(_infiniteMeridianRight, 0)))
                {
                    r.Right = Single.PositiveInfinity;
                }
                else if (bbox.SmallerFromBack) // BBox width < 360 degrees 
                {
                    r = r.AddL(Project(new Point(bbox.BackWest, 0)));
                    r = r.AddL(Project(new Point(bbox.BackEast, 0)));
                }
                else
                {
                    r = r.AddL(Project(new Point(bbox.West, 0)));
                    r = r.AddL(Project(new Point(bbox.East, 0)));
                }

                // set bounding box co to max
                r.Top = 20037.51f;
                r.Bottom = -20037.51f;
            }
            // default to base method and overwrite for cut lines at meridianBack on extreme example country with north crossing centralmerdian (arabic peninsula includes the pole
            // project medium latitudes of the longitude lines (edges of bbox)
            if (bbox.Contains(new Point(_centralMeridian, bbox.LatCenter)))
            {
                r = r.AddL(Project(new Point(_centralMeridian, bbox.South)));
                r = r.AddL(Project(new Point(_centralMeridian, bbox.North)));
            }

            if (bbox.Contains(new Point(_infiniteMeridianLeft, bbox.LatCenter)))
            {
                r = r.AddL(Project(new Point(_infiniteMeridianLeft, bbox.South)));
                r = r.AddL(Project(new Point(_infiniteMeridianLeft, bbox.North)));
            }

            if (bbox.Contains(new Point(_infiniteMeridianRight, bbox.LatCenter)))
            {
                r = r.AddL(Project(new Point(_infiniteMeridianRight, bbox.South)));
                r = r.AddL(Project(new Point(_infiniteMeridianRight, bbox.North)));
            }

            if (bbox.Contains(new Point(_oppositeMeridian, bbox.LatCenter)))
            {
                r = r.AddL(Project(new Point(_oppositeMeridian, bbox.South)));
                r = r.AddL(Project(new Point(_oppositeMeridian, bbox.North)));
            }

            return r;
        }

        // projection factor in latitude direction relative to the known dist dimension in central parallel
        public override float Project(double geoDist, Point referencePoint)
        {
            // refpoint.range(-PI/2, PI/2)! do not use the symmetry of cos
            double el = Math.Cos(referencePoint.Y * C1) * Math.Sin((referencePoint.X - _centralMeridian) * C1);
            double projectionFactor = 1 / Math.Sqrt(1 - el * el); // see John P. Snyder (p.43)

            return (float)(geoDist * projectionFactor);
        }

        public override bool CanUnproject(PointF p)
        {
            // y range is -PI..^PI in radials (earth circumference includies 2PI*R hence the normalization in Unproject(..)
            return (Math.Abs(p.Y) <= C4);
        }

        /// <summary>
        /// Y beyond the half circumference is clamped first so the asin and cos below stay in
        /// range.
        /// </summary>
        public override Point Unproject(PointF p)
        {
            // translate y int pos of earth = PI*R * x between (-pi .. +pi); x left at 1/2pi earth -180 long, center 0, right earth pos at +1/2pi
            // cut off the part exceeding earth circumference
            if (p.Y > C4)
            {
                p.Y = 20037.51f;
            }
            if (p.Y < -C4)
            {
                p.Y = -20037.51f;
            }

            // translate x: lot at equator means that left or right is 180 degrees away (round the world), and this reflects in tan(atan)
            int lo = (int)Math.Round(Math.Atan2(Math.Sinh(p.X / 6378.137f), Math.Cos(p.Y / 6378.137f)) / Math.PI * (180 * 1E6)) + _centralMeridian;
            int la = (int)Math.Round(Math.Asin(Math.Sin(p.Y / 6378.137f) / Math.Cosh(p.X / 6378.137f)) / Math.PI * (180 * 1E6));

            // normalize lat/long to -180..180
            while (lo < -180 * (int)1E6)
                lo += 360 * (int)1E6;

            while (lo > 180 * (int)1E6)
                lo -= 360 * (int)1E6;

            // cut data/calculations above north and south pole, this is an approximation to the shape, but still correct in geographic dimension
            if (la > 90 * (int)1E6)
            {
                la = 90 * (int)1E6;
            }
            if (la < -90 * (int)1E6)
            {
                la = -90 * (int)1E6;
            }

            return new Point(lo, la);
        }

        /// <summary>
        /// Besides the base result, the poles, the central meridian and y = 0 are checked, since
        /// they give the extreme latitudes and longitudes.
        /// </summary>
        public override BoundingBox Unproject(RectF rect)
        {
            BoundingBox bbox = base.Unproject(rect);

            // we give a modified implementation that can cover +-90 latitude, the normal version projects only to 15 degrees on sphere surface due to overlapping coordinates 
            // at top top (east can cover longitudes none/some/all, but always covers south/north pole)

            // 20.000 is the full extent of the projection (at most), therefore +-10.000 are the northern and southern limits

            float maxY = (float)C5;
            // A rect holding a pole point gets the full longitude range along with that pole's
            // latitude.
            if (rect.IsPointInsideL(new PointF(0, maxY)))
            {
                // northern most extent
                bbox.North = 90 * (int)1E6;

                // it also includes the pole as point
                bbox.West = -180 * (int)1E6;
                bbox.East = 180 * (int)1E6;

                // which results in skinny small boundingbox!!
                bbox.BackWest = 0;
                bbox.BackEast = 360 * (int)1E6;
            }

            if (rect.IsPointInsideL(new PointF(0, -maxY)))
            {
                // southern most extent
                bbox.South = -90 * (int)1E6;

                // it also includes the pole as point
                bbox.West = -180 * (int)1E6;
                bbox.East = 180 * (int)1E6;

                // which results in skinny small boundingbox!!
                bbox.BackWest = 0;
                bbox.BackEast = 360 * (int)1E6;
            }

            // base implementation of general stripe between west to east cannot handle this exterme geographic edge case, we firstly returned a geographically wrong edge at cutline of (meridian+180)
            // but it also happen without overlapping this cutline, consider also the image projections that are taken from the above and northmost image area
            // solution: two point extended on meridian + two edges of the rect in case the rect overlaps the meridian
            if (rect.Left <= 0 && rect.Right >= 0)
            {
                bbox.Extend(Unproject(new PointF(0, rect.Top)));
                bbox.Extend(Unproject(new PointF(0, rect.Bottom)));
            }

            //if rect is exactly poleward, it also covers special cases of the under- and northmost pole
            //exteme testcase: middle eastern countries include north pole as edge! (straight line top/bottom edge of rect
            for (int y = -1; y <= 1; y++)
            {
                if (rect.Top >= y * maxY && rect.Bottom <= y * maxY)
                {
                    bbox.Extend(Unproject(new PointF(rect.Left, y * maxY)));
                    bbox.Extend(Unproject(new PointF(rect.Right, y * maxY)));
                }
            }


            return bbox;
        }

        // projection factor in latitude direction relative to the known dist dimension in central parallel
        public override double Unproject(float logicalDist, Point referencePoint)
        {
            double el = Math.Cos(referencePoint.Y * C1) * Math.Sin((referencePoint.X - _centralMeridian) * C1);
            double projectionFactor = 1 / Math.Sqrt(1 - el * el); // see John P. Snyder (p.43)


            return logicalDist / projectionFactor;
        }

        #region Support Methods

        public override IProjectionFactory Factory
        {
            get
            {
                return new TransverseMercatorProjectionFactory();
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
                // Twice the projected y of the pole, so the preview spans the whole map height.
                float halfSize = Math.Abs(2 * Project(new Point(0, 90 * (int)1E6)).Y);
                
                // create a non distorted, square preview box
                return base.MakeSquare(new RectF(0,halfSize,0,-halfSize));
            }
        }

        public override Point UndistortedCenter
        {
            get
            {
                return new Point(_centralMeridian,0);
            }
        }

        #endregion
    }
}
