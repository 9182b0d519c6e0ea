using System;
using SymeLor.GeoMarketing.Interfaces;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Projections
{
    /// <summary>
    /// Albers conic equal-area projection on a sphere. Coordinates are in millionths of a degree,
    /// so 180000000 is 180 degrees. When the two standard parallels are opposite, every call goes
    /// to a cylindrical equal-area projection instead.
    /// </summary>
    public unsafe class AlbersConicEqualareaProjection : IProjection
    {
        /// <summary>
        /// Radians per millionth of a degree, that is pi / 180000000.
        /// </summary>
        const double C1 = 1.7453292519943295e-08;
        /// <summary>
        /// Millionths of a degree per radian, the inverse of C1.
        /// </summary>
        const double C2 = 180000000 / Math.PI;

        int _centralMeridian;
        int _standardParallel1;
        int _standardParallel2;

        /// <summary>
        /// Cone constant: the mean of the sines of the two standard parallels. It is zero when the
        /// parallels are opposite, which is why that case goes to the cylindrical projection.
        /// </summary>
        double _n;
        double _C;
        double _f1;
        double _f2;
        double _f3;
        double _f4;
        double _f5;
        double _rho0;
        /// <summary>
        /// Radii of the arcs for the two poles, ordered so that _rhoMin &lt;= _rhoMax. Unproject
        /// clamps to this ring.
        /// </summary>
        double _rhoMin;
        double _rhoMax;

        PointF _cutZoneCorner;
        RectF _logicalExtent;

        /// <summary>
        /// The meridians opposite the centre and where the cone turns horizontal. When the cone
        /// angle reaches pi they are set to int.MinValue.
        /// </summary>
        int _backMeridian;
        int _horizMeridian1;
        int _horizMeridian2;
        int _cutMeridian;

        bool _isCylindrical;
        CylindricalEqualareaProjection _cylindricalProj;
        /// <summary>
        /// Projection code of 64 bytes: a ushort type at offset 0, then int parameters from offset
        /// 2. The factory reads the parameters back at these same offsets.
        /// </summary>
        byte[] _projCode = new byte[64];

        public AlbersConicEqualareaProjection(int centralMeridian, int standardParallel1, int standardParallel2)
        {
            _centralMeridian = centralMeridian;
            _standardParallel1 = standardParallel1;
            _standardParallel2 = standardParallel2;
            // Ordering the parallels puts the larger one in _standardParallel1. The code,
            // GetParamValue and UndistortedCenter all see this order and not the argument order.
            if (_standardParallel1 < _standardParallel2)
            {
                int t = _standardParallel1;
                _standardParallel1 = _standardParallel2;
                _standardParallel2 = t;
            }
            fixed (byte* p = _projCode)
            {
                *(ushort*)p = 0x0220;
                *(int*)(p + 2) = _centralMeridian;
                *(int*)(p + 2 + 4) = _standardParallel1;
                *(int*)(p + 2 + 4 + 4) = _standardParallel2;
            }

            // With opposite parallels, _n would be 0 and the divisions below would fail. The code
            // of the cylindrical delegate replaces this one.
            if (_standardParallel1 == -_standardParallel2)
            {
                // special case: so called cylindrical equalarea projection
                _isCylindrical = true;
                _cylindricalProj = new CylindricalEqualareaProjection(_centralMeridian, _standardParallel1);
                _projCode = _cylindricalProj.ProjectionCode;
            }
            else
            {
                _isCylindrical = false;

                double phi0 = _standardParallel1 * Math.PI / 180000000;
                double sin_phi0 = Math.Sin(phi0);
                double cos_phi0 = Math.Cos(phi0);
                double phi1 = _standardParallel2 * Math.PI / 180000000;

                // Example: parallels at 60 and 30 degrees give n = (0.866 + 0.5) / 2 = 0.683.
                _n = 0.5 * (sin_phi0 + Math.Sin(phi1));
                // This factor turns a longitude in millionths into the polar angle on the cone,
                // theta = n * lambda.
                _f1 = _n * Math.PI / 180000000;
                // 6378.137 is the sphere radius in kilometres, so logical units are kilometres.
                _f2 = 6378.13720703125 / _n;

                _f3 = 2 * _n;
                // _f4 and _f5 turn rho back into sin(lat) in Unproject: sin(lat) = (C - rho^2 n^2
                // / R^2) / (2n).
                _f4 = _n * _n / 6378.13720703125 / 6378.13720703125;
                _f5 = 2 * _n;

                _C = cos_phi0 * cos_phi0 + 2 * _n * sin_phi0;
                // rho0 is the radius of the first standard parallel. The cone apex is placed at
                // (0, rho0), so that parallel passes through the origin.
                _rho0 = 6378.13720703125 * Math.Sqrt(_C) / _n;
                // The radii at latitude +90 and -90 are sqrt(C - 2n) and sqrt(C + 2n). Abs() keeps
                // them positive when n < 0.
                _rhoMin = Math.Abs(6378.13720703125 * Math.Sqrt(_C - 2 * _n) / _n);
                _rhoMax = Math.Abs(6378.13720703125 * Math.Sqrt(_C + 2 * _n) / _n);
                if (_rhoMin > _rhoMax)
                {
                    double t = _rhoMin;
                    _rhoMin = _rhoMax;
                    _rhoMax = t;
                }

                if (_centralMeridian > 0)
                {
                    _backMeridian = _centralMeridian - 180000000;
                }
                else
                {
                    _backMeridian = _centralMeridian + 180000000;
                }

                // Angle of longitude at which the cone's polar angle reaches 90 degrees, so the
                // arc there is horizontal. If it is pi or more, no such meridian exists inside the
                // map.
                double angle = Math.PI / 2 / Math.Abs(_n);
                if (angle < Math.PI)
                {
                    _horizMeridian1 = _centralMeridian + (int)Math.Round(angle * 180000000.0 / Math.PI);
                    // Wrap the result into -180..180 degrees so that BoundingBox.Contains can find
                    // it.
                    if (_horizMeridian1 > 180000000)
                    {
                        _horizMeridian1 -= 360000000;
                    }
                    _horizMeridian2 = _centralMeridian - (int)Math.Round(angle * 180000000.0 / Math.PI);
                    if (_horizMeridian2 < -180000000)
                    {
                        _horizMeridian2 += 360000000;
                    }
                }
                else
                {
                    _horizMeridian1 = int.MinValue;
                    _horizMeridian2 = int.MinValue;
                }
            }

            // The cut meridian is always 180 degrees from the centre and is needed in the
            // cylindrical case too. Example: a centre of 10 degrees gives -170 degrees.
            if (_centralMeridian > 0)
            {
                _cutMeridian = _centralMeridian - 180000000;
            }
            else
            {
                _cutMeridian = _centralMeridian + 180000000;
            }

            {
                // The cut meridian lies at polar angle n * pi. The extent below is built from
                // where the pole arcs meet it.
                double angleCutLimit = Math.PI * _n;
                _cutZoneCorner = new PointF((float)(_rhoMin * Math.Sin(angleCutLimit)),
                    (float)(_rho0 - _rhoMin * Math.Cos(angleCutLimit)));

                if (_n > 0.0)
                {
                    // If n > 0.5 the polar angle passes 90 degrees, so the widest point is the
                    // full rhoMax arc. Otherwise the width comes from the arc's end at the cut.
                    if (_n > 0.5)
                    {
                        float bottom = (float)(_rho0 - _rhoMax * Math.Cos(angleCutLimit));
                        _logicalExtent = new RectF((float)-_rhoMax, bottom, (float)_rhoMax, (float)(_rho0 - _rhoMax));
                    }
                    else
                    {
                        float maxX = (float)Math.Abs(_rhoMax * Math.Sin(angleCutLimit));
                        _logicalExtent = new RectF(-maxX, _cutZoneCorner.Y, maxX, (float)(_rho0 - _rhoMax));
                    }
                }
                else if (_n < -0.5)
                {
                    float bottom = (float)(_rho0 - _rhoMax * Math.Cos(angleCutLimit));
                    _logicalExtent = new RectF((float)-_rhoMax, (float)(_rho0 + _rhoMax), (float)_rhoMax, bottom);
                }
                else
                {
                    float maxX = (float)Math.Abs(_rhoMax * Math.Sin(angleCutLimit));
                    _logicalExtent = new RectF(-maxX, (float)(_rho0 + _rhoMax), maxX, _cutZoneCorner.Y);
                }
            }
        }

        public override string Name
        {
            get { return "Projection_AlbersConicEqualarea"; }
        }

        public override byte[] ProjectionCode
        {
            get { return _projCode; }
        }

        /// <summary>
        /// Tells whether the specified bounding box is continuous. 
        /// The default implementation returns false if the bounding box contains both
        /// of the left and right edges of the logical map.
        /// </summary>
        /// <param name="bbox">The bounding box query.</param>
        /// <returns>Returns false if the bounding box contains both
        /// of the left and right edges of the logical map; true otherwise.</returns>
        public override bool IsContinuous(BoundingBox bbox)
        {
            if (_isCylindrical)
            {
                return _cylindricalProj.IsContinuous(bbox);
            }

            // With the centre at 0, a box edge at +180 degrees touches the cut without crossing
            // it.
            if (_centralMeridian == 0)
            {
                if (bbox.BackEast == 180000000 || bbox.BackWest == 180000000)
                {
                    return true;
                }
            }

            return !bbox.Contains(new Point(_cutMeridian, bbox.LatCenter));
        }
      
        /// <summary>
        /// Tells whether the line segment starting at <paramref name="p"/> and ending at <paramref name="q"/> is continuous on
        /// the logical map. If this function returns false, then it computes a point where the segment is discontinuous
        /// and saves this value in the <paramref name="cutPoint"/> parameter. An element is continuous if and only if
        /// the straight line segment between its start and end points is completely contained in the map rectangle [-180000000to 180000000] x
        /// [-90000000 to 90000000].
        /// </summary>
        /// <param name="p">The start point of the element.</param>
        /// <param name="q">The end point of the element.</param>
        /// <param name="cutPoint">If the element is not continuous, this parameter is set to a pont where the segment is non-continuous.</param>
        /// <returns>Returns true if the specified element is continuous, otherwise false.</returns>
        public override bool IsContinuous(Point p, Point q, out Point cutPoint)
        {
            if (_isCylindrical)
            {
                return _cylindricalProj.IsContinuous(p, q, out cutPoint);
            }

            // An endpoint that lies on the cut meridian is reported as the cut point.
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

            // A north-south segment never crosses the cut, and it would divide by zero below.
            if (p.X == q.X)
            {
                cutPoint = new Point(0, 0);
                return true;
            }

            // Segments take the shorter way around, less than 180 degrees. A case not handled in
            // this order is retried with the endpoints swapped. That swap cannot recurse again,
            // because the swapped order lands in a handled branch.
            if (q.X < 0)
            {
                if (p.X < q.X)
                {
                    if (_cutMeridian > p.X && _cutMeridian < q.X)
                    {
                        cutPoint = new Point((int)_cutMeridian,
                            (int)(p.Y + 1.0 * (q.Y - p.Y) / (q.X - p.X) * (_cutMeridian - p.X)));
                        return false;
                    }
                }
                else if (p.X > q.X + 180000000)
                {
                    if (_cutMeridian > p.X)
                    {
                        cutPoint = new Point((int)_cutMeridian,
                            (int)(p.Y + 1.0 * (q.Y - p.Y) / (q.X - p.X + 360000000) * (_cutMeridian - p.X)));
                        return false;
                    }

                    if (_cutMeridian < q.X)
                    {
                        cutPoint = new Point((int)_cutMeridian,
                            (int)(p.Y + 1.0 * (q.Y - p.Y) / (q.X - p.X + 360000000) * (_cutMeridian - p.X + 360000000)));
                        return false;
                    }
                }
                else
                {
                    // the first condition of the if statement above wasn't fulfilled, try the reverted segment
                    return this.IsContinuous(q, p, out cutPoint);
                }
            }
            else
            {
                if (p.X > q.X || p.X < q.X - 180000000)
                {
                    // the first condition ( q.X < 0) wasn't fulfilled, and the second condition (p.X<q.X) wasn't fulfilled.
                    // The only thing left to try is (p.X>q.X)
                    return this.IsContinuous(q, p, out cutPoint);
                }

                // else p.X <= q.X <= p.X+180000000 : continue
                if (_cutMeridian > p.X && _cutMeridian < q.X)
                {
                    cutPoint = new Point((int)_cutMeridian,
                        (int)(p.Y + 1.0 * (q.Y - p.Y) / (q.X - p.X) * (_cutMeridian - p.X)));
                    return false;
                }
            }

            cutPoint = new Point(0, 0);
            return true;
        }

        /// <summary>
        /// Projects the given point from the geographic coordinate system into logical coordinates.
        /// </summary>
        /// <param name="p">The point in geographic coordinates.</param>
        /// <returns>A point in logical coordinates.</returns>
        public override PointF Project(Point p)
        {
            if (_isCylindrical)
            {
                return _cylindricalProj.Project(p);
            }

            // Longitude is taken relative to the centre and wrapped to -180..180 degrees, so theta
            // stays inside the fan of the cone.
            p.X -= _centralMeridian;
            while (p.X < -180000000) p.X += 360000000;
            while (p.X > 180000000) p.X -= 360000000;

            double lat = p.Y * C1;
            double xx = p.X * _f1;
            double rho = _f2 * Math.Sqrt(_C - _f3 * Math.Sin(lat));

            return new PointF((float)(rho * Math.Sin(xx)), (float)(_rho0 - rho * Math.Cos(xx)));
        }

        /// <summary>
        /// Computes the logical extent of an element.
        /// </summary>
        /// <param name="bbox">The bounding box of the element in geographic coordinates.</param>
        /// <returns>The logical extent of the element in logical coordinates.</returns>
        public override RectF Project(BoundingBox bbox)
        {
            if (_isCylindrical)
            {
                return _cylindricalProj.Project(bbox);
            }

            RectF result = base.Project(bbox);

            // The sign of the parallels' sum gives the direction the cone opens. That decides
            // whether the extremes of the box lie on its south or its north edge.
            if(_standardParallel1 + _standardParallel2 > 0)
            {
                if(bbox.Contains(new System.Drawing.Point(_centralMeridian, bbox.South)))
                {
                    result = result.AddL(Project(new System.Drawing.Point(_centralMeridian, bbox.South)));
                }
                if(bbox.Contains(new System.Drawing.Point(_horizMeridian1, bbox.South)))
                {
                    result = result.AddL(Project(new System.Drawing.Point(_horizMeridian1, bbox.South)));
                }
                if(bbox.Contains(new System.Drawing.Point(_horizMeridian2, bbox.South)))
                {
                    result = result.AddL(Project(new System.Drawing.Point(_horizMeridian2, bbox.South)));
                }
            }
            else
            {
                if(bbox.Contains(new System.Drawing.Point(_centralMeridian, bbox.North)))
                {
                    result = result.AddL(Project(new System.Drawing.Point(_centralMeridian, bbox.North)));
                }
                if(bbox.Contains(new System.Drawing.Point(_horizMeridian1, bbox.North)))
                {
                    result = result.AddL(Project(new System.Drawing.Point(_horizMeridian1, bbox.North)));
                }
                if(bbox.Contains(new System.Drawing.Point(_horizMeridian2, bbox.North)))
                {
                    result = result.AddL(Project(new System.Drawing.Point(_horizMeridian2, bbox.North)));
                }
            }

            // At the back meridian the fan splits, so each side is also added mirrored in X.
            if(bbox.Contains(new System.Drawing.Point(_backMeridian, bbox.LatCenter)))
            {
                PointF q = Project(new System.Drawing.Point(_backMeridian, bbox.South));
                result = result.AddL(q);
                result = result.AddL(new PointF(-q.X, q.Y));
                q = Project(new System.Drawing.Point(_backMeridian, bbox.North));
                result = result.AddL(q);
                result = result.AddL(new PointF(-q.X, q.Y));
            }

            return result;
        }

        /// <summary>
        /// Projects the specified distance. The length of a short distance on the logical map depends
        /// on the actual point on the map. See <paramref name="referencePoint"/>.
        /// </summary>
        /// <param name="geoDist">The geographic distance to project.</param>
        /// <param name="referencePoint">Reference point on the logical map.</param>
        /// <returns>The projected distance.</returns>
        public override float Project(double geoDist, Point referencePoint)
        {
            if (_isCylindrical)
            {
                return _cylindricalProj.Project(geoDist, referencePoint);
            }

            // Distances pass through unchanged.
            return (float)geoDist;
        }

        /// <summary>
        /// Tells whether the specified logical point is a valid one or not. A logical point is valid if and
        /// only if it corresponds to a geographic point.
        /// </summary>
        /// <param name="p">The logical point query.</param>
        /// <returns>Returns true if the logical point corresponds to a geographic point; otherwise false.</returns>
        public override bool CanUnproject(PointF p)
        {
            if (_isCylindrical)
            {
                return _cylindricalProj.CanUnproject(p);
            }

            double py = _rho0 - p.Y;
            double pres = Math.Sqrt(p.X * p.X + py * py);
            if (pres < _rhoMin || pres > _rhoMax)
            {
                return false;
            }

            double atan2 = 0;
            if (_n >= 0)
            {
                atan2 = Math.Atan2(p.X, -p.Y + _rho0);
            }
            else
            {
                atan2 = Math.Atan2(-p.X, p.Y - _rho0);
            }

            // A polar angle beyond n * pi lies in the gap cut out of the cone.
            if (Math.Abs(atan2 / _n) > Math.PI)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Projects the given point from logical coordinates into geographic coordinates.
        /// </summary>
        /// <param name="p">The point in logical coordinates.</param>
        /// <returns>The corresponding point in geographic coordinates.</returns>
        public override Point Unproject(PointF p)
        {
            if (_isCylindrical)
            {
                return _cylindricalProj.Unproject(p);
            }

            // Points outside the pole ring are clamped to it. Unproject therefore always returns a
            // point, even where CanUnproject says no.
            double c = Math.Sqrt((p.X * p.X) + (_rho0 - p.Y) * (_rho0 - p.Y));
            if (c < _rhoMin)
            {
                c = _rhoMin;
            }
            else if (c > _rhoMax)
            {
                c = _rhoMax;
            }

            double Y = 0;
            if (_n >= 0)
            {
                Y = Math.Atan2(p.X, -p.Y + _rho0);
            }
            else
            {
                Y = Math.Atan2(-p.X, p.Y - _rho0);
            }

            // The longitude is clamped to +-180 degrees before the central meridian is added. This
            // keeps points in the gap at the edge of the cut.
            int longit = (int)Math.Round(Y / _n / Math.PI * 180000000);
            if (longit > 180000000)
            {
                longit = 180000000;
            }
            if (longit < -180000000)
            {
                longit = -180000000;
            }
            longit += _centralMeridian;
            while (longit < -180000000)
            {
                longit += 360000000;
            }
            while (longit > 180000000)
            {
                longit -= 360000000;
            }

            // Rounding can push this value outside [-1, 1], so it is clamped before Asin.
            double arcsin = (_C - c * c * _f4) / _f5;
            if (arcsin > 1)
            {
                arcsin = 1;
            }
            if (arcsin < -1)
            {
                arcsin = -1;
            }
            int lat = (int)Math.Round(Math.Asin(arcsin) * C2);
            if (lat > 90000000)
            {
                lat = 90000000;
            }
            if (lat < -90000000)
            {
                lat = -90000000;
            }

            return new Point(longit, lat);
        }

        /// <summary>
        /// Projects the specified distance from logical coordinates to geographic coordinates.
        /// </summary>
        /// <param name="logicalDist">The logical distance to project.</param>
        /// <param name="referencePoint">Reference point on the logical map.</param>
        /// <returns>The projected distance in geographic degrees.</returns>
        public override double Unproject(float logicalDist, Point referencePoint)
        {
            if (_isCylindrical)
            {
                return _cylindricalProj.Unproject(logicalDist, referencePoint);
            }

            return logicalDist;
        }

        public override IProjectionFactory Factory
        {
            get 
            {
                if (_isCylindrical)
                {
                    return _cylindricalProj.Factory;
                }

                return new AlbersConicEqualareaProjectionFactory();
            }
        }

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

                RectF extents;
                // This is an inverted empty rectangle, so the first AddL sets every side.
                extents = new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);
                extents = extents.AddL(Project(new Point(_centralMeridian, 90000000)));
                extents = extents.AddL(Project(new Point(_centralMeridian, -90000000)));
                PointF c1, c2;
                c1 = Project(new Point(_cutMeridian, 90000000));
                extents = extents.AddL(c1);
                c2 = Project(new Point(_cutMeridian, -90000000));
                extents = extents.AddL(c2);
                // The preview is made symmetric around X = 0, because the cone is symmetric about
                // the central meridian.
                if (_standardParallel1 + _standardParallel2 > 0)
                {
                    if (c2.Y == (float)extents.Top)
                    {
                        extents.Left = -(float)_rhoMax;
                        extents.Right = (float)_rhoMax;
                    }
                    else
                    {
                        extents.Right = Math.Max(-extents.Left, extents.Right);
                        extents.Left = -extents.Right;
                    }
                }
                else
                {
                    if (c1.Y == (float)extents.Bottom)
                    {
                        extents.Right = (float)_rhoMax;
                        extents.Left = -extents.Right;
                    }
                    else
                    {
                        extents.Right = Math.Max(-extents.Left, extents.Right);
                        extents.Left = -extents.Right;
                    }
                }

                return MakeSquare(extents);
            }
        }

        public override Point UndistortedCenter
        {
            get 
            {
                // The first standard parallel is the larger one after the swap.
                return new Point(_centralMeridian, _standardParallel1);
            }
        }
    }
}
