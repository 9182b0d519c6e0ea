/*
 * Maps integer coordinates, in millionths of a degree, onto a Lambert conformal cone unrolled
 * about an apex at (0, _rho0), and maps them back. The constructor orders the standard parallels,
 * writes the parameter bytes, and derives the cone constant n and the cached factors that Project
 * and Unproject share. If the parallels are equal and opposite, it builds a Mercator projection
 * instead, and most members delegate to that. Meridians become rays from the apex and parallels
 * become arcs around it, so bounding boxes are widened at arc extremes and at the back meridian,
 * where the cone is cut open.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Projections
{
    public class LambertConicConformalProjection : IProjection
    {
        #region private members

        /// <summary>
        /// C1 and C2 form the tangent argument C1 + lat * C2 in Project; C3 and C4 invert it in
        /// Unproject.
        /// </summary>
        private const double C1 = 0.7853981633974483;
        private const double C2 = 8.726646259971647E-09;
        private const double C3 = 1.5707963267948966;
        private const double C4 = 57295779.513082325;
        private int _centralMeridian;
        private int _standardParallel1;
        private int _standardParallel2;
        private double _cosPhi1;
        private double _tanFormula1; // tan^n(C1 + lat1 / 2)
        /// <summary>
        /// Cone constant: the angle around the apex is the longitude offset times n.
        /// </summary>
        private double _n;
        private double _F;

        // f1, f2 used in Project
        private double _f1;

        private double _f2;
        private int _f3;

        // f3..f6 used in Unproject
        private double _f4;

        private double _f5;
        private double _f6;

        /// <summary>
        /// Radius at latitude 0. Project subtracts it, so the equator point on the central meridian
        /// projects to (0, 0), because there dr = _f2 / tan^n(C1) = _rho0.
        /// </summary>
        private double _rho0;
        private double _mCutEdge;

        /// <summary>
        /// Found like _cutMeridian, 180 degrees from the centre. It is not set in the cylindrical
        /// case.
        /// </summary>
        private int _backMeridian;
        private int _horizMeridian1;
        private int _horizMeridian2;

        private int _cutMeridian;

        /// <summary>
        /// When true, _cylindricalProj handles projecting, unprojecting, continuity and the preview
        /// box.
        /// </summary>
        private bool _isCylindrical;
        private MercatorProjection _cylindricalProj;
        private byte[] _projCode = new byte[64];

        #endregion private members

        public LambertConicConformalProjection(int centralMeridian, int standardParallel1, int standardParallel2)
        {
            _centralMeridian = centralMeridian;
            _standardParallel1 = standardParallel1;
            _standardParallel2 = standardParallel2;
            // Swaps so that _standardParallel1 is the larger: 30e6 and 60e6 become 60e6 and 30e6.
            // _cosPhi1, _F and UndistortedCenter use the larger one.
            if (_standardParallel1 < _standardParallel2)
            {
                int tmp = _standardParallel1;
                _standardParallel1 = _standardParallel2;
                _standardParallel2 = tmp;
            }

            // Writes a short tag at bytes 0-1, then the centre and the ordered parallels as 32-bit
            // ints at bytes 2, 6 and 10. The cylindrical case replaces this array with the
            // Mercator code.
            unsafe
            {
                fixed (byte* p = _projCode)
                {
                    *((short*)p + 0) = 576;
                    *((Int32*)(p + 2)) = _centralMeridian;
                    *((Int32*)(p + 6)) = _standardParallel1;
                    *((Int32*)(p + 10)) = _standardParallel2;
                }
            }

            // Equal and opposite parallels, for example 30e6 and -30e6, have equal cosines and so
            // give n = 0, while _F and _f4 divide by n.
            if ((_standardParallel1 == -_standardParallel2)) // => cylindrical
            {
                _isCylindrical = true;
                _cylindricalProj = new MercatorProjection(_centralMeridian);
                _projCode = _cylindricalProj.ProjectionCode;
            }
            else
            {
                _isCylindrical = false;
                _cosPhi1 = Math.Cos(_standardParallel1*Math.PI/(180*1E6));

                // For a tangent cone, n is the sine of the shared parallel; the general formula
                // would be log 1 / log 1, that is zero over zero.
                if (_standardParallel1 == _standardParallel2)
                {
                    _n = Math.Sin(_standardParallel1*Math.PI/(180*1E6));
                }
                else
                {
                    _n = Math.Log(_cosPhi1/Math.Cos(_standardParallel2*Math.PI/(180*1E6)))
                         /
                         Math.Log(Math.Tan(C1 + _standardParallel2*Math.PI/(360*1E6))
                                  /Math.Tan(C1 + _standardParallel1*Math.PI/(360*1E6)));
                }

                // Cached for Project: _f1 turns a longitude offset into the apex angle, and _f2 is
                // the radius numerator.
                _f1 = _n*Math.PI/(180*1E6);
                _tanFormula1 = Math.Pow(Math.Tan(C1 + _standardParallel1*Math.PI/(360*1E6)), _n);
                _F = _cosPhi1*Math.Pow(Math.Tan(C1 + _standardParallel1*Math.PI/(360*1E6)), _n)/_n;
                _f2 = 6378.137f * _F;
                _f3 = Math.Sign(_n);

                // Cached for Unproject: _f4 turns an apex angle back into a longitude offset, _f5
                // equals _f2, and _f6 is the exponent 1/n.
                _f4 = 180 * 1E6 / (_n * Math.PI);
                _f5 = 6378.137f * _F;
                _f6 = 1 / _n;

                _rho0 = 6378.137f * _F / Math.Pow(Math.Tan(C1), _n);

                if (_centralMeridian > 0)
                {
                    _backMeridian = _centralMeridian - 180 * 1000 * 1000;
                }
                else
                {
                    _backMeridian = _centralMeridian + 180 * 1000 * 1000;
                }

                // The meridians at (pi/2)/|n| from the centre are where the cone arc turns
                // horizontal, and they bound the map's width. For example, with n = 0.5, dx = pi,
                // so there are none.
                double dx = C3/Math.Abs(_n);

                if (dx < Math.PI)
                {
                    // Example: n = 0.75 gives dx of 120 degrees, so centre 10e6 yields 130e6 and
                    // -110e6, each wrapped into ±180e6.
                    _horizMeridian1 = _centralMeridian + (int)Math.Round(dx*(180*1E6)/Math.PI);
                    if (_horizMeridian1 > 180*1000*1000)
                    {
                        _horizMeridian1 -= (360*1000*1000);
                    }

                    _horizMeridian2 = _centralMeridian - (int)Math.Round(dx*(180*1E6)/Math.PI);
                    if (_horizMeridian2 < -180*1000*1000)
                    {
                        _horizMeridian2 += (360*1000*1000);
                    }
                }
                else
                {
                    // When the cone covers no more than half a turn, no meridian reaches
                    // horizontal. Int32.MinValue marks these meridians as absent; the back
                    // meridian is kept, as its edge points then hold the extreme x.
                    _horizMeridian1 = Int32.MinValue;
                    _horizMeridian2 = Int32.MinValue;
                }
            }

            // Set in both the conic and the cylindrical case, the same way as the back meridian.
            if (_centralMeridian > 0)
            {
                _cutMeridian = _centralMeridian - 180 * 1000 * 1000;
            }
            else
            {
                _cutMeridian = _centralMeridian + 180 * 1000 * 1000;
            }
            var edgePt = Project(new Point(_cutMeridian, 0));
            if (edgePt.X > 0)
            {
                edgePt.X = -edgePt.X;
            }
            _mCutEdge = (edgePt.Y - _rho0)/edgePt.X;
        }

        #region IProjection

        public override string Name
        {
            get { return "Projection_LambertConicConformal"; }
        }

        public override byte[] ProjectionCode
        {
            get { return _projCode; }
        }

        /// <summary>
        /// A box is continuous unless it contains the cut at its middle latitude. With centre 0, a
        /// box whose BackEast or BackWest is exactly 180e6 returns true first.
        /// </summary>
        public override bool IsContinuous(BoundingBox bbox)
        {
            if (_isCylindrical)
            {
                return _cylindricalProj.IsContinuous(bbox);
            }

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
        /// Swaps the pair into an eastward run of under 180 degrees and adds 360e6 to the span when
        /// the run crosses ±180. A crossing gets a latitude interpolated linearly in longitude; a
        /// continuous segment returns cutPoint (0,0).
        /// </summary>
        public override bool IsContinuous(Point p, Point q, out Point cutPoint)
        {
            if (_isCylindrical)
            {
                return _cylindricalProj.IsContinuous(p, q, out cutPoint);
            }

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
                    if (_cutMeridian > p.X)
                    {
                        cutPoint = new Point(_cutMeridian, (int) (p.Y + 1.0*(q.Y - p.Y)/(q.X - p.X + 360*1000*1000)*(_cutMeridian - p.X)));
                        return false;
                    }
                    else if (_cutMeridian < q.X)
                    {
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
                        cutPoint = new Point(_cutMeridian, (int)(p.Y + 1.0 * (q.Y - p.Y)/(q.X - p.X)*(_cutMeridian - p.X)));
                        return false;
                    }
                }
            }

            cutPoint = new Point(0, 0);
            return true;
        }


        public override PointF Project(Point p)
        {
            if (_isCylindrical)
            {
                return _cylindricalProj.Project(p);
            }

            // The offset is wrapped into ±180e6. dd is then the angle around the apex and dr the
            // radius for the latitude, and the point lies dr along dd from the apex at (0, _rho0).
            p.X -= _centralMeridian;
            while (p.X < -180 * 1000 * 1000)
                p.X += (360 * 1000 * 1000);
            while (p.X > 180 * 1000 * 1000)
                p.X -= (360 * 1000 * 1000);

            double dd = p.X * _f1;
            double dr = _f2 / Math.Pow(Math.Tan(C1 + p.Y * C2), _n);

            return new PointF((float)(dr * Math.Sin(dd)), (float)(_rho0 - dr * Math.Cos(dd)));
        }


        public override RectF Project(BoundingBox bbox)
        {
            if (_isCylindrical)
            {
                return _cylindricalProj.Project(bbox);
            }

            // Widens the base result with points where an edge arc reaches an extreme between its
            // corners.
            RectF rect = base.Project(bbox);

            // For positive parallel sums the extremes are taken on the southern edge, otherwise on
            // the northern edge. On that edge, the central meridian gives the y extreme and the
            // horizontal meridians give x = ±dr. Latitude stays one unit off the pole, where dr in
            // Project is not finite.
            if ((_standardParallel1 + _standardParallel2) > 0)
            {
                if (bbox.Contains(new Point(_centralMeridian, bbox.South)))
                {
                    rect = rect.AddL(Project(new Point(_centralMeridian, Math.Max(bbox.South, -90 * 1000 * 1000 + 1))));
                }
                if (bbox.Contains(new Point(_horizMeridian1, bbox.South)))
                {
                    rect = rect.AddL(Project(new Point(_horizMeridian1, Math.Max(bbox.South, -90 * 1000 * 1000 + 1))));
                }
                if (bbox.Contains(new Point(_horizMeridian2, bbox.South)))
                {
                    rect = rect.AddL(Project(new Point(_horizMeridian2, Math.Max(bbox.South, -90 * 1000 * 1000 + 1))));
                }
            }
            else
            {
                if (bbox.Contains(new Point(_centralMeridian, bbox.North)))
                {
                    rect = rect.AddL(Project(new Point(_centralMeridian, Math.Min(bbox.North, 90 * 1000 * 1000 - 1))));
                }
                if (bbox.Contains(new Point(_horizMeridian1, bbox.North)))
                {
                    rect = rect.AddL(Project(new Point(_horizMeridian1, Math.Min(bbox.North, 90 * 1000 * 1000 - 1))));
                }
                if (bbox.Contains(new Point(_horizMeridian2, bbox.North)))
                {
                    rect = rect.AddL(Project(new Point(_horizMeridian2, Math.Min(bbox.North, 90 * 1000 * 1000 - 1))));
                }
            }

            // The back meridian projects to both sides of the cone's gap at ±x, so both mirrored
            // points are added at the southern and northern edges.
            if (bbox.Contains(new Point(_backMeridian, bbox.LatCenter)))
            {
                PointF pt = Project(new Point(_backMeridian, Math.Max(bbox.South, -90 * 1000 * 1000 + 1)));
                rect = rect.AddL(pt);
                rect = rect.AddL(new PointF(-pt.X, pt.Y));

                pt = Project(new Point(_backMeridian, Math.Min(bbox.North, 90 * 1000 * 1000 - 1)));
                rect = rect.AddL(pt);
                rect = rect.AddL(new PointF(-pt.X, pt.Y));
            }

            return rect;
        }


        public override float Project(double geoDist, Point referencePoint)
        {
            if (_isCylindrical)
            {
                return _cylindricalProj.Project(geoDist, referencePoint);
            }

            // k = cosφ1 tan^n(C1 + φ1/2) / (cosφ tan^n(C1 + φ/2)). It is exactly 1 on
            // _standardParallel1, and distances are multiplied by it.
            double scale = _cosPhi1*_tanFormula1
                           /Math.Cos(referencePoint.Y*Math.PI/(180*1E6))/Math.Pow(Math.Tan(C1 +referencePoint.Y*Math.PI/(360*1E6)), _n);
            return (float)(geoDist * scale);
        }


        public override Boolean CanUnproject(PointF p)
        {
            if (_isCylindrical)
            {
                return _cylindricalProj.CanUnproject(p);
            }

            // Recovers the apex angle dd used in Project for either sign of n, since dr and x flip
            // sign together when n < 0. dd/n is the longitude offset; example: n = 0.5 and dd = 2
            // give 4 > pi, so the point is rejected.
            double dd = 0;
            if (_n >= 0)
                dd = Math.Atan2(p.X, -p.Y + _rho0);
            else
                dd = Math.Atan2(-p.X, p.Y - _rho0);
            if (Math.Abs(dd/_n) > Math.PI)
            {
                return false;
            }

            return true;
        }

        public override Point Unproject(PointF p)
        {
            if (_isCylindrical)
            {
                return _cylindricalProj.Unproject(p);
            }

            double dd = 0;
            if (_n >= 0)
                dd = Math.Atan2(p.X, -p.Y + _rho0);
            else
                dd = Math.Atan2(-p.X, p.Y - _rho0);

            // Distance from the apex, signed like n to match the sign of dr in Project.
            double dr = _f3 * Math.Sqrt((p.X * p.X + (_rho0 - p.Y) * (_rho0 - p.Y)));
            int lon = (int)Math.Round(dd * _f4) + _centralMeridian;
            while (lon < -180 * 1000 * 1000)
                lon += (360 * 1000 * 1000);
            while (lon > 180 * 1000 * 1000)
                lon -= (360 * 1000 * 1000);

            // At the apex the radius vanishes; that point is the pole at sign(n) * 90e6, with
            // longitude taken from the angle.
            if (Math.Abs(dr) < 1E-7)
            {
                return new Point(lon, _f3*90*1000*1000);
            }
            else
            {
                // Inverts dr = _f2 / tan^n(C1 + lat * C2) for latitude, then clamps the result to
                // ±90e6.
                int lat = (int)Math.Round((2 * Math.Atan(Math.Pow(_f5/ dr, _f6)) -  C3) * C4);
                if (lat > 90*1000*1000)
                {
                    lat = 90 * 1000 * 1000;
                }
                if (lat < -90*1000*1000)
                {
                    lat = -90*1000*1000;
                }
                return new Point(lon, lat);
            }
        }

        public override double Unproject(float logicalDist, Point referencePoint)
        {
            if (_isCylindrical)
            {
                return _cylindricalProj.Unproject(logicalDist, referencePoint);
            }

            // Divides by the same factor that Project(double, Point) multiplies by.
            double scale = _cosPhi1*_tanFormula1
                           /Math.Cos(referencePoint.Y*Math.PI/(180*1E6))/Math.Pow(Math.Tan(C1 + referencePoint.Y * Math.PI / (360 * 1E6)), _n);
            return logicalDist / scale;
        }

        public override IProjectionFactory Factory
        {
            get
            {
                if (_isCylindrical)
                {
                    return _cylindricalProj.Factory;
                }
                return new LambertConicConformalProjectionFactory();
            }
        }

        /// <summary>
        /// Indices 0-2 give the centre and the parallels as ordered in the constructor, larger
        /// first; any other index throws.
        /// </summary>
        public override int GetParamValue(int index)
        {
            switch (index)
            {
                case 0:
                    return _centralMeridian;
                case 1:
                    return _standardParallel1;
                case 2:
                    return _standardParallel2;
                default:
                    throw new IndexOutOfRangeException();
            }
        }

        public override RectF PreviewBox
        {
            get
            {
                if (_isCylindrical)
                {
                    return _cylindricalProj.PreviewBox;
                }
                // Starts as an inverted rectangle that the sampled points then extend.
                RectF bounds = new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);
                PointF pt, pt1;
                // For positive sums, samples the north pole and latitude -30e6 on the central and
                // cut meridians; otherwise samples latitude 30e6 and the south pole.
                if ((_standardParallel1 + _standardParallel2) > 0)
                {
                    pt = Project(new Point(_centralMeridian, 90 * 1000 * 1000));
                    bounds = bounds.AddL(pt);
                    pt1 = Project(new Point(_centralMeridian, -30 * 1000 * 1000));
                    bounds = bounds.AddL(pt1);
                    bounds = bounds.AddL(Project(new Point(_cutMeridian, 90 * 1000 * 1000)));
                    PointF pt2 = Project(new Point(_cutMeridian, -30 * 1000 * 1000));
                    bounds = bounds.AddL(pt2);
                    // If the cut point at -30e6 lies above the pole point, each side's width is
                    // set to the height difference |pt.Y - pt1.Y|. Otherwise x is made symmetric
                    // about the centre using the larger side.
                    if (pt2.Y > pt.Y)
                    {
                        float halfMax = Math.Abs(pt.Y - pt1.Y);
                        bounds.Left = -halfMax;
                        bounds.Right = halfMax;
                    }
                    else
                    {
                        bounds.Right = Math.Max(-bounds.Left, bounds.Right);
                        bounds.Left = -bounds.Right;
                    }
                }
                else
                {
                    pt = Project(new Point(_centralMeridian, 30 * 1000 * 1000));
                    bounds = bounds.AddL(pt);
                    pt1 = Project(new Point(_centralMeridian, -90 * 1000 * 1000));
                    bounds = bounds.AddL(pt1);
                    PointF pt2 = Project(new Point(_cutMeridian, 30 * 1000 * 1000));
                    bounds = bounds.AddL(pt2);
                    bounds = bounds.AddL(Project(new Point(_cutMeridian, -90 * 1000 * 1000)));
                    if (pt2.Y < pt1.Y)
                    {
                        float halfMax = Math.Abs(pt.Y - pt1.Y);
                        bounds.Left = -halfMax;
                        bounds.Right = halfMax;
                    }
                    else
                    {
                        bounds.Right = Math.Max(-bounds.Left, bounds.Right);
                        bounds.Left = -bounds.Right;
                    }
                }
                return base.MakeSquare(bounds);
            }
        }

        /// <summary>
        /// Latitudes within 1e6 of either pole are clamped to ±89e6; all other points pass through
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
        /// The distance scale is 1 on _standardParallel1, so that parallel on the central meridian
        /// serves as the undistorted centre.
        /// </summary>
        public override Point UndistortedCenter
        {
            get { return new Point(_centralMeridian, _standardParallel1); }
        }

        #endregion
    }
}
