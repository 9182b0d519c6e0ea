/*
 * Maps integer geographic coordinates to the plane of a sinusoidal projection centered on one
 * meridian, and back. X is the longitude offset scaled by the cosine of the latitude, and Y
 * depends on latitude alone, so the map tears only along the meridian opposite the center. The
 * constructor stores that cut meridian and measures the map's half width and half height by
 * projecting points, and PreviewBox uses these. Box unprojection unprojects the rectangle's top
 * row, bottom row and, when it straddles Y = 0, the middle row, then merges the results. Distances
 * pass through unscaled in both directions.
 */
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Projections
{
    /// <summary>
    ///     Class <c>SinusoidalProjection</c> implements the Sinusoidal projection.
    /// </summary>
    public class SinusoidalProjection : IProjection
    {
        /// <summary>
        /// C1 turns an integer coordinate into planar units, C5 reverses this for X, C2 scales
        /// latitude into the cosine argument, and C6 turns an angle back into an integer
        /// coordinate.
        /// </summary>
        private const double C1 = 0.00011131949440665054;
        private const double C2 = 1.7453292519943295e-08;
        /// <summary>
        /// C3 sets the half width of the map at a given Y, used by CanUnproject, Unproject and
        /// BBoxUnprojectAtY.
        /// </summary>
        private const double C3 = 20037.508993197098;
        private const double C4 = Math.PI / 2.0;
        private const double C5 = 8983.152549606417;
        private const double C6 = 5.7295779513082325e+07;
        private const double C7 = 20037.508993197098;
        /// <summary>
        /// Largest |Y| on the map; CanUnproject rejects points beyond it and Unproject clamps them
        /// to it.
        /// </summary>
        private const double _maxYExtent = 10018.754496598549;

        private int _centralMeridian;
        /// <summary>
        /// The meridian opposite the center, where the map tears.
        /// </summary>
        private int _cutMeridian;
        /// <summary>
        /// Half width and half height of the projected map, measured once in the constructor.
        /// </summary>
        private float _width;
        private float _height;
        private byte[] _projCode = new byte[64];

        /// <summary>
        ///     Constructor for the Sinusoidal projection.
        /// </summary>
        unsafe public SinusoidalProjection(int centralMeridian)
        {
            _centralMeridian = centralMeridian;

            // Writes the type tag at offset 0 and the central meridian at offset 2; the rest of
            // the 64 bytes stay zero.
            fixed (byte* projCode = _projCode)
            {
                *(short*)(projCode + 0) = (short)ProjectionEnum.SINUSOIDAL;
                *(int*)(projCode + 2) = _centralMeridian;
            }

            // Example: a center of 30000000 gives a cut at -150000000, and a center of 0 gives
            // +180000000.
            if (_centralMeridian > 0)
                _cutMeridian = _centralMeridian - 180000000;
            else
                _cutMeridian = _centralMeridian + 180000000;

            // The constructor calls Project here, so _centralMeridian must already be set; |X| is
            // largest on the cut meridian at latitude 0.
            _height = Math.Abs(Project(new Point(_centralMeridian, 90000000)).Y);
            _width = Math.Abs(Project(new Point(_cutMeridian, 0)).X);
        }

        /// <inheritdoc />
        public override string Name => "Projection_Sinusoidal";

        /// <inheritdoc />
        unsafe public override byte[] ProjectionCode => _projCode;

        /// <inheritdoc />
        public override bool IsContinuous(BoundingBox bbox)
        {
            // With a center of 0 the cut lies on 180000000, and a box with BackEast or BackWest
            // equal to it is reported continuous.
            if (_centralMeridian == 0)
                if (bbox.BackEast == 180000000 || bbox.BackWest == 180000000)
                    return true;

            // Otherwise the box is discontinuous when it contains the cut meridian at its central
            // latitude.
            return !bbox.Contains(new Point(_cutMeridian, bbox.LatCenter));
        }

        /// <inheritdoc />
        public override bool IsContinuous(Point p, Point q, out Point cutPoint)
        {
            // A segment with an endpoint on the cut meridian is cut at that endpoint.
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

            // A segment of constant longitude can only meet the cut by lying on it, which the
            // checks above handle.
            if (p.X == q.X)
            {
                cutPoint = new Point(0, 0);
                return true;
            }
            // The crossing tests expect p west of q along the shorter way round and call
            // themselves with the endpoints swapped otherwise; a span over 180000000 is treated as
            // passing through ±180000000, hence the added 360000000.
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
                else if (p.X > q.X + 180000000)
                {
                    // The segment runs east from p through 180000000 to q, so the cut can lie east
                    // of p or, a full turn earlier, west of q.
                    if (_cutMeridian > p.X)
                    {
                        cutPoint = new Point(_cutMeridian, (int)(p.Y + 1.0 * (q.Y - p.Y) / (q.X - p.X + 360000000) * (_cutMeridian - p.X)));
                        return false;
                    }
                    if (_cutMeridian < q.X)
                    {
                        cutPoint = new Point(_cutMeridian, (int)(p.Y + 1.0 * (q.Y - p.Y) / (q.X - p.X + 360000000) * (_cutMeridian - p.X + 360000000)));
                        return false;
                    }
                }
                else return IsContinuous(q, p, out cutPoint); // reverse and refer to the upstairs
            }
            else
            {
                // For q at or east of 0, the endpoints are swapped when p is east of q or more
                // than half a turn west of it.
                if (p.X > q.X || p.X < q.X - 180000000)
                {
                    return IsContinuous(q, p, out cutPoint); // reverse and refer to the upstairs
                }
                else
                {
                    if (_cutMeridian > p.X && _cutMeridian < q.X)
                    {
                        // Y is interpolated linearly in longitude. Example with the cut at
                        // 30000000: p = (10000000, 0) and q = (50000000, 40000000) give Y =
                        // 40000000 / 40000000 · 20000000 = 20000000.
                        cutPoint = new Point(_cutMeridian, (int)(p.Y + 1.0 * (q.Y - p.Y) / (q.X - p.X) * (_cutMeridian - p.X)));
                        return false;
                    }
                }
            }
            cutPoint = new Point(0, 0);
            return true;
        }

        /// <inheritdoc />
        public override PointF Project(Point p)
        {
            p.X -= _centralMeridian;

            while (p.X < -180000000) p.X += 360000000;
            while (p.X > 180000000) p.X -= 360000000;

            // Longitude offset and latitude are scaled by C1, with X also multiplied by the cosine
            // of the latitude.
            return new PointF((float)(C1 * p.X * Math.Cos(p.Y * C2)), (float)(C1 * p.Y));
        }

        /// <inheritdoc />
        public override RectF Project(BoundingBox bbox)
        {
            RectF result = base.Project(bbox);

            // If the box holds latitude 0, its edge longitudes are also projected at latitude 0,
            // where |X| for a given longitude is largest.
            if (bbox.Contains(new Point(bbox.LongCenter, 0)))
            {
                // SmallerFromBack decides whether the Back edges or the plain West and East edges
                // supply the longitudes.
                if (bbox.SmallerFromBack)
                {
                    result = result.AddL(Project(new Point(bbox.BackWest, 0)));
                    result = result.AddL(Project(new Point(bbox.BackEast, 0)));
                }
                else
                {
                    result = result.AddL(Project(new Point(bbox.West, 0)));
                    result = result.AddL(Project(new Point(bbox.East, 0)));
                }
            }

            // A box across the cut reaches both sides of the map, so its width is set
            // symmetrically to the largest |X| on the cut within it: the full _width if latitude 0
            // is inside, else the value at the edge latitude nearer 0.
            if (bbox.Contains(new Point(_cutMeridian, bbox.LatCenter)))
            {
                float width = 0;
                // Math.Abs throws OverflowException on int.MinValue, so such edges are moved to
                // -int.MaxValue first.
                if (bbox.North == int.MinValue)
                    bbox.North = -int.MaxValue;
                if (bbox.South == int.MinValue)
                    bbox.South = -int.MaxValue;

                if (bbox.Contains(new Point(_cutMeridian, 0)))
                    width = _width;
                else
                {
                    if (Math.Abs(bbox.North) > Math.Abs(bbox.South))
                    {
                        PointF p = Project(new Point(_cutMeridian, bbox.South));
                        width = Math.Abs(p.X);
                    }
                    else
                    {
                        PointF p = Project(new Point(_cutMeridian, bbox.North));
                        width = Math.Abs(p.X);
                    }
                }

                result.Left = -width;
                result.Right = width;
            }

            return result;
        }

        /// <inheritdoc />
        public override float Project(double geoDist, Point referencePoint) => (float)geoDist;

        /// <inheritdoc />
        public override bool CanUnproject(PointF p)
        {
            // The side edge at a given Y lies at C3 times the cosine of Y/6378.137, floored at 0.
            if (Math.Abs(p.Y) > _maxYExtent)
                return false;

            double border = C3 * Math.Max(0, Math.Cos(p.Y / 6378.137f));
            if (Math.Abs(p.X) > border)
                return false;

            return true;
        }

        /// <inheritdoc />
        public override Point Unproject(PointF p)
        {
            // Unlike CanUnproject, out-of-range input is clamped onto the nearest edge, Y first
            // and then X against the edge for the clamped Y.
            if (Math.Abs(p.Y) > _maxYExtent)
                p.Y = (float)(Math.Sign(p.Y) * _maxYExtent);

            double border = C3 * Math.Max(0, Math.Cos(p.Y / 6378.137f));
            if (Math.Abs(p.X) > border)
                p.X = (float)(Math.Sign(p.X) * border);

            double phi = p.Y / 6378.137f;

            // Near ±π/2 the cosine in the X division approaches 0, so the pole is returned on the
            // central meridian.
            if (Math.Abs(phi - (Math.PI / 2.0)) < 1e-7)
                return new Point(_centralMeridian, 90000000);
            if (Math.Abs(phi + (Math.PI / 2.0)) < 1e-7)
                return new Point(_centralMeridian, -90000000);

            // Dividing by cos(phi) undoes the shrinking applied in Project before the central
            // meridian is added back.
            int x = (int)Math.Round(C5 * p.X / Math.Cos(phi)) + _centralMeridian;
            int y = (int)Math.Round(phi * C6);

            while (x < -180000000) x += 360000000;
            while (x > 180000000) x -= 360000000;
            if (y > 90000000) y = 90000000;
            if (y < -90000000) y = -90000000;

            return new Point(x, y);
        }

        /// <summary>
        /// When the given Rect is from tiles and the Sinusoidal is is near infinity, we need to be conservative
        /// Otherwise unprojecting can fail and return 90 or -90.
        /// Normal applications are fine, because there is a test before that checks CanUnproject
        /// </summary>
        private BoundingBox BBoxUnprojectAtY(float y, float left, float right)
        {
            // At or beyond this half width the longitude is taken from the cut meridian, not from
            // Unproject.
            double limit = C3 * Math.Max(0, Math.Cos(y / 6378.137f));

            if (left <= -limit)
            {
                // A row spanning both edges covers every longitude, so the box runs from
                // -180000000 to 180000000 at that latitude, with 0 and 360000000 as the extra
                // constructor arguments.
                if (right >= limit)
                {
                    int lat = Unproject(new PointF(0, y)).Y;
                    return new BoundingBox(-180000000, lat, 180000000, lat, 0, 360000000);
                }
                // Only the left edge lies outside the map, so the box starts at the cut meridian
                // and ends at the right edge's longitude.
                var end = Unproject(new PointF(right, y));
                return new BoundingBox(_cutMeridian, end.Y, end.X, end.Y);
            }
            else
            {
                if (right >= limit)
                {
                    var begin = Unproject(new PointF(left, y));
                    return new BoundingBox(begin.X, begin.Y, _cutMeridian, begin.Y);
                }
                // Both edges are inside; the box spans their longitudes at the left point's
                // latitude.
                var start = Unproject(new PointF(left, y));
                var end = Unproject(new PointF(right, y));
                return new BoundingBox(start.X, start.Y, end.X, start.Y);
            }
        }

        /// <inheritdoc />
        public override BoundingBox Unproject(RectF rect)
        {
            // Rows beyond the map are brought to just past ±_maxYExtent, and Unproject then clamps
            // them onto the extent.
            if(rect.Top > _maxYExtent)
                rect.Top = (float)(_maxYExtent + 1e-7);
            if (rect.Bottom < -_maxYExtent)
                rect.Bottom = (float)(-_maxYExtent - 1e-7);

            // Each row gives a box of one latitude. The middle row is added when the rectangle
            // crosses Y = 0, because the map is widest there.
            BoundingBox result = BBoxUnprojectAtY(rect.Top, rect.Left, rect.Right);
            result.Merge(BBoxUnprojectAtY(rect.Bottom, rect.Left, rect.Right));

            if (rect.Top > 0 && rect.Bottom < 0)
                result.Merge(BBoxUnprojectAtY(0, rect.Left, rect.Right));

            return result;
        }

        /// <inheritdoc />
        public override double Unproject(float logicalDist, Point referencePoint) => logicalDist;

        /// <inheritdoc />
        public override IProjectionFactory Factory => new SinusoidalProjectionFactory();

        /// <inheritdoc />
        public override int GetParamValue(int index)
        {
            // Index 0 is the only parameter; any other index throws.
            switch (index)
            {
                case 0: return _centralMeridian;
                default:
                    throw new IndexOutOfRangeException();
            }
        }

        /// <inheritdoc />
        public override RectF PreviewBox
        {
            get
            {
                // The full map rectangle from the measured half width and half height, passed
                // through MakeSquare.
                return base.MakeSquare(new RectF(-_width, _height, _width, -_height));
            }
        }

        /// <inheritdoc />
        public override Point UndistortedCenter => new Point(_centralMeridian, 0);
    }
}
