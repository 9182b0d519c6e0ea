/*
 * Projects MicroDegree points onto a disc of radius Earth_Radius as the hemisphere seen from a
 * chosen centre point, and maps disc points back. Several methods share one computation, cosC, the
 * cosine of the angular distance from the centre, which is negative on the far hemisphere: far
 * points are pushed to the rim when projected, rejected by CanProject and moved just inside the
 * rim by CorrectSingularity. The antipode of the centre serves as the discontinuity, and box
 * conversions rely on base class heuristics plus a latitude limit.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Projections
{
    public class OrthographicProjection: IProjection
    {
        private int       _longitude;
        private int       _latitude;
        /// <summary>
        /// Cosine and sine of the centre latitude, computed once and reused by every cosC
        /// evaluation and by Unproject.
        /// </summary>
        private double    _cosPhi1;
        private double    _sinPhi1;
        private Point     _oppositePoint;
        private byte[]    _projCode = new byte[64];
        private const double C1 = 1.7453292519943295e-8;
        private const double C2 = 57295779.513082325;

        unsafe public OrthographicProjection(int longitude, int latitude)
        {
            _longitude = longitude;
            _latitude = latitude;
            fixed (byte* pProjCode = _projCode)
            {
                *(short*)pProjCode = (short)ProjectionEnum.ORTHOGRAPHIC;
                *(int*)(pProjCode + 2) = _longitude;
                *(int*)(pProjCode + 6) = _latitude;
            }
            _cosPhi1 = Math.Cos(_latitude * C1);
            _sinPhi1 = Math.Sin(_latitude * C1);
            // Antipode of the centre: longitude moved 180 degrees within ±180 and latitude
            // negated, so centre (30°, 40°) gives (-150°, -40°).
            _oppositePoint = new Point(longitude > 0 ? longitude - 180 * MicroDegree.C : longitude + 180 * MicroDegree.C, -latitude);
        }

        public override String Name
        {
            get { return "Projection_Orthographic"; }
        }

        public override Byte[] ProjectionCode
        {
            get { return _projCode; }
        }

        #region Try to avoid singularity/discontinuity at the antimeridian

        public override bool IsContinuous(BoundingBox bbox)
        {
            return !bbox.Contains(_oppositePoint);
        }

        public override bool IsContinuous(Point p, Point q, out Point cutPoint)
        {
            cutPoint = _oppositePoint;

            // cutPoint is always the antipode; the segment counts as continuous only when both
            // ends lie nearer the centre than the antipode.
            return GeometryTools.GeoDistance(p, _oppositePoint) > GeometryTools.GeoDistance(p, new Point(_longitude, _latitude)) &&
                   GeometryTools.GeoDistance(q, _oppositePoint) > GeometryTools.GeoDistance(q, new Point(_longitude, _latitude));
        }

        public override bool CanProject(Point p)
        {
            p.X -= _longitude;
            while (p.X < -180 * MicroDegree.C)
                p.X += 360 * MicroDegree.C;
            while (p.X > 180 * MicroDegree.C)
                p.X -= 360 * MicroDegree.C;

            double cosDeltaLam = Math.Cos(p.Y * C1);
            double sinDeltaLam = Math.Sin(p.Y * C1);
            double cosDeltaPhi = Math.Cos(p.X * C1);

            double cosC = _sinPhi1 * sinDeltaLam + _cosPhi1 * cosDeltaLam * cosDeltaPhi;

            // cosC of zero or more is the visible hemisphere, horizon included.
            if (cosC < 0)
                return false;
            return true;
        }
        #endregion

        #region Projection and Unprojection

        private const float Earth_Radius = 6378.1372f;

        public override PointF Project(Point p)
        {
            p.X -= _longitude;
            while (p.X < -180 * MicroDegree.C)
                p.X += 360 * MicroDegree.C;
            while (p.X > 180 * MicroDegree.C)
                p.X -= 360 * MicroDegree.C;

            // cosDeltaLam and sinDeltaLam hold the cosine and sine of the point's latitude,
            // cosDeltaPhi the cosine of its longitude relative to the centre.
            double cosDeltaLam = Math.Cos(p.Y * C1);
            double sinDeltaLam = Math.Sin(p.Y * C1);
            double cosDeltaPhi = Math.Cos(p.X * C1);

            // cosC is 1 at the centre, 0 on the horizon and -1 at the antipode.
            double cosC = _sinPhi1 * sinDeltaLam + _cosPhi1 * cosDeltaLam * cosDeltaPhi;

            double x = Earth_Radius * cosDeltaLam * Math.Sin(p.X * C1);
            double y = (_cosPhi1 * sinDeltaLam - _sinPhi1 * cosDeltaLam * cosDeltaPhi) * Earth_Radius;

            // Far-side points keep their direction but are scaled out to the rim, so they land on
            // the horizon circle instead of over the near side.
            if (cosC < 0)
            {
                double h = Math.Sqrt(x * x + y * y);
                x *= Earth_Radius / h;
                y *= Earth_Radius / h;
            }
            
            return new PointF((float)x, (float)y);
        }

        public override RectF Project(BoundingBox bbox)
        {
            return base.HeuristicProject(bbox);
        }

        public override float Project(double geoDist, Point referencePoint)
        {
            referencePoint.X -= _longitude;
            while (referencePoint.X < -180 * MicroDegree.C)
                referencePoint.X += 360 * MicroDegree.C;
            while (referencePoint.X > 180 * MicroDegree.C)
                referencePoint.X -= 360 * MicroDegree.C;

            double cosDeltaLam = Math.Cos(referencePoint.Y * C1);
            double sinDeltaLam = Math.Sin(referencePoint.Y * C1);
            double cosDeltaPhi = Math.Cos(referencePoint.X * C1);
            double cosC = _sinPhi1 * sinDeltaLam + _cosPhi1 * cosDeltaLam * cosDeltaPhi;

            // Distances scale by sqrt(cosC): unchanged at the centre, shrinking to zero at the
            // horizon, and reported as 0 on the far side.
            if (cosC < 0)
                return 0;
            else
                return (float)(Math.Sqrt(cosC) * geoDist);
        }

        public override Boolean CanUnproject(PointF p)
        {
            double h = Math.Sqrt(p.X * p.X + p.Y * p.Y);
            if (h > Earth_Radius)
                return false;
            return true;
        }

        public override Point Unproject(PointF p)
        {
            double r = Math.Sqrt(p.X * p.X + p.Y * p.Y);

            // At the centre the direction is undefined and r is a divisor below, so the centre
            // point is returned directly.
            if (r < 0.0000001)
                return new Point(_longitude, _latitude);

            // Clamping keeps r/Earth_Radius within Asin's domain; points beyond the rim map onto
            // the horizon.
            if (r > Earth_Radius)
                r = Earth_Radius;

            double cosRoR = r / Earth_Radius;
            // sinRoR holds the angular distance c from the centre in radians; cosLat1 and sinLat1
            // are its cosine and sine.
            double sinRoR = Math.Asin(cosRoR);
            double cosLat1 = Math.Cos(sinRoR);
            double sinLat1 = Math.Sin(sinRoR);

            int x;
            // With a polar centre, longitude is the angle of the disc point itself: for a
            // north-pole centre a point with X = 0 and Y < 0 gets the central meridian.
            if (_latitude == 90 * MicroDegree.C)
            {
                x = (int) Math.Round(Math.Atan2(p.X, -p.Y) * C2) + _longitude;
            }
            else if (_latitude == -90 * MicroDegree.C)
            {
                x = (int)Math.Round(Math.Atan2(p.X, p.Y) * C2) + _longitude;
            }
            else
            {
                x = (int)Math.Round(Math.Atan2(p.X * sinLat1, r * _cosPhi1 * cosLat1 - p.Y * _sinPhi1 * sinLat1) * C2) + _longitude;
            }
            while (x < -180 * MicroDegree.C)
                x += 360 * MicroDegree.C;
            while (x > 180 * MicroDegree.C)
                x -= 360 * MicroDegree.C;

            // For a north-pole centre and point (0, -R/2): c = asin(0.5) = π/6, the argument is
            // about cos(π/6), and the latitude angle is π/3 before scaling by C2.
            int y = (int)Math.Round(Math.Asin(cosLat1 * _sinPhi1 + p.Y * sinLat1 * _cosPhi1 / r) * C2);

            if (y > 90 * MicroDegree.C)
                y = 90 * MicroDegree.C;
            if (y < -90 * MicroDegree.C)
                y = -90 * MicroDegree.C;

            return new Point(x, y);
        }

        public override BoundingBox Unproject(RectF rect)
        {
            Boolean persistent;
            BoundingBox res = base.HeuristicUnproject(rect, out persistent);

            // The visible hemisphere ends 90 degrees from the centre, so a centre at 40° limits
            // South to -50° and one at -40° limits North to 50°.
            if (_latitude < 0)
                res.North = Math.Min(res.North, _latitude + 90 * MicroDegree.C);
            else
                res.South = Math.Max(res.South, _latitude - 90 * MicroDegree.C);

            return res;
        }

        public override Double Unproject(Single logicalDist, Point referencePoint)
        {
            referencePoint.X -= _longitude;
            while (referencePoint.X < -180 * MicroDegree.C)
                referencePoint.X += 360 * MicroDegree.C;
            while (referencePoint.X > 180 * MicroDegree.C)
                referencePoint.X -= 360 * MicroDegree.C;

            double cosDeltaLam = Math.Cos(referencePoint.Y * C1);
            double sinDeltaLam = Math.Sin(referencePoint.Y * C1);
            double cosDeltaPhi = Math.Cos(referencePoint.X * C1);

            double cosC = _sinPhi1 * sinDeltaLam + _cosPhi1 * cosDeltaLam * cosDeltaPhi;

            // Inverse of the distance scaling; far-side points give positive infinity.
            if (cosC < 0)
                return Double.PositiveInfinity;
            else
                return logicalDist / Math.Sqrt(cosC);
        }

        #endregion

        #region Parameters of the projection
        public override IProjectionFactory Factory
        {
            get { return new OrthographicProjectionFactory(); }
        }

        public override Int32 GetParamValue(Int32 index)
        {
            switch (index)
            {
                case 0:
                    return _longitude;
                case 1:
                    return _latitude;
                default:
                    throw new IndexOutOfRangeException();
            }
        }

        public override RectF PreviewBox
        {
            // A square just enclosing the full disc.
            get { return new RectF(-(float)Earth_Radius, (float)Earth_Radius, (float)Earth_Radius, -(float)Earth_Radius); }
        }

        public override Point CorrectSingularity(Point p)
        {
            Point p1 = p;

            p.X -= _longitude;
            while (p.X < -180 * MicroDegree.C)
                p.X += 360 * MicroDegree.C;
            while (p.X > 180 * MicroDegree.C)
                p.X -= 360 * MicroDegree.C;

            double cosDeltaLam = Math.Cos(p.Y * C1);
            double sinDeltaLam = Math.Sin(p.Y * C1);
            double cosDeltaPhi = Math.Cos(p.X * C1);

            double cosC = _sinPhi1 * sinDeltaLam + _cosPhi1 * cosDeltaLam * cosDeltaPhi;

            // Points with cosC of at least 0.005 are left alone; the rest, on or beyond the
            // horizon, are moved to the circle where cosC equals 0.005.
            if (cosC >= 0.005)
                return p1;

            double alpha = Math.Acos(0.005);
            double sinDPhi = Math.Sin(p.X * C1);

            // beta is the point's direction on the disc, from the same x and y terms as Project;
            // the antipode has no direction, so π, pointing to negative Y, is used.
            double beta = p1 == _oppositePoint ? Math.PI : Math.Atan2(cosDeltaLam * sinDPhi, _cosPhi1 * sinDeltaLam - _sinPhi1 * cosDeltaLam * cosDeltaPhi);

            // Builds a disc point at radius Earth_Radius·sin(alpha) in that direction and
            // unprojects it, giving a point just inside the horizon on the same bearing.
            return Unproject(new PointF((float)(Earth_Radius * Math.Sin(alpha) * Math.Sin(beta)), (float)(Earth_Radius * Math.Sin(alpha) * Math.Cos(beta))));
        }

        public override Point UndistortedCenter
        {
            get { return new Point(_longitude, _latitude); }
        }
        #endregion
    }
}
