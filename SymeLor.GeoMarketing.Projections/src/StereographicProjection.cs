/*
 * Projects points in millionths of a degree onto the plane of a sphere of radius 6378.137 km, in
 * km, seen from a centre point given as longitude and latitude. The constructor stores the centre,
 * writes the projection code and caches the sine and cosine of the centre latitude and the
 * centre's antipode, which every later call reads. Project and Unproject are the forward and
 * inverse formulas. The distance overloads scale by the local factor k. Bounding boxes go through
 * the base class helpers unless the antipode is inside them. CorrectSingularity pulls points lying
 * too near the antipode back to a finite distance.
 */
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Projections
{
    /// <summary>
    ///     Class <c>StereographicProjection</c> implements the Stereographic projection.
    /// </summary>
    public class StereographicProjection : IProjection
    {
        /// <summary>
        /// C1 turns millionths of a degree into radians, so 90,000,000 times C1 is pi/2.
        /// </summary>
        private const double C1 = 1.7453292519943295e-08;
        /// <summary>
        /// C2 is the inverse of C1 and turns radians into millionths of a degree.
        /// </summary>
        private const double C2 = 5.7295779513082325e+07;
        /// <summary>
        /// C3 is twice the radius 6378.137 km, the stereographic scale 2R.
        /// </summary>
        private const double C3 = 12756.2744140625;
        /// <summary>
        /// C4 is the preview half-width, twice C3, so the preview shows the area within 90 degrees
        /// of the centre.
        /// </summary>
        private const float C4 = 25512.549f;

        private int _longitude;
        private int _latitude;
        private double _cosPhi1;
        private double _sinPhi1;
        /// <summary>
        /// Computed in the constructor with the same 180-degree shift rule as the Sinusoidal cut
        /// meridian, with the latitude negated.
        /// </summary>
        private Point _oppositePoint;
        /// <summary>
        /// Only the first 10 bytes are written; the rest of the buffer stays zero.
        /// </summary>
        private byte[] _projCode = new byte[64];

        /// <summary>
        ///     Constructor for the Stereographic projection.
        /// </summary>
        unsafe public StereographicProjection(int longitude, int latitude)
        {
            _longitude = longitude;
            _latitude = latitude;

            // Layout: short type tag at byte 0, longitude as an int at byte 2, latitude as an int
            // at byte 6.
            fixed (byte* projCode = _projCode)
            {
                *(short*)(projCode + 0) = (short)ProjectionEnum.STEREOGRAPHIC;
                *(int*)(projCode + 2) = _longitude;
                *(int*)(projCode + 6) = _latitude;
            }

            // Cached because Project, Unproject, the distance overloads and CorrectSingularity all
            // need them.
            _cosPhi1 = Math.Cos(_latitude * C1);
            _sinPhi1 = Math.Sin(_latitude * C1);

            // The antipode of the centre projects to infinity.
            _oppositePoint = new Point(longitude > 0 ? longitude - 180000000 : longitude + 180000000, -latitude);
        }

        /// <inheritdoc />
        public override string Name => "Projection_Stereographic";

        /// <inheritdoc />
        unsafe public override byte[] ProjectionCode => _projCode;

        /// <inheritdoc />
        public override bool IsContinuous(BoundingBox bbox) => !bbox.Contains(_oppositePoint);

        /// <inheritdoc />
        public override bool IsContinuous(Point p, Point q, out Point cutPoint)
        {
            // The out point is always the antipode, whether the result is true or false.
            cutPoint = _oppositePoint;

            // The segment is treated as continuous when GreatCircleDistance of p, q and the
            // antipode is at least 0.001, or when p and q together lie farther from the antipode
            // than from the centre.
            var continuous = (GeometryTools.GreatCircleDistance(p, q, _oppositePoint) >= 0.001) ||
                             ((GeometryTools.GeoDistance(p, _oppositePoint) + GeometryTools.GeoDistance(q, _oppositePoint)) >
                              (GeometryTools.GeoDistance(p, new Point(_longitude, _latitude)) + GeometryTools.GeoDistance(q, new Point(_longitude, _latitude))));


            return continuous;
        }

        /// <inheritdoc />
        public override PointF Project(Point p)
        {
            // Longitude is made relative to the centre and then wrapped into -180..180 degrees.
            p.X -= _longitude;

            while (p.X < -180000000) p.X += 360000000;
            while (p.X > 180000000) p.X -= 360000000;

            // The antipode is caught exactly before the division by zero in k.
            if ((p.Y == -_latitude) && (p.X == -180000000 || p.X == 180000000))
                return new PointF(0, float.PositiveInfinity);

            // Example with the centre at (0, 0): the point (90,000,000, 0) has cosLong 0, so k is
            // 2 and x is 2 * 6378.137, about 12756.27 km, which equals C3.
            double cosLat = Math.Cos(p.Y * C1);
            double sinLat = Math.Sin(p.Y * C1);
            double cosLong = Math.Cos(p.X * C1);

            // Stereographic scale k = 2/(1+cos c): 1 at the centre, 2 at 90 degrees, unbounded
            // near the antipode.
            double k = 2 / (1 + _sinPhi1 * sinLat + _cosPhi1 * cosLat * cosLong);
            return new PointF((float)(6378.137f * k * cosLat * Math.Sin(p.X * C1)),
                              (float)(6378.137f * k * (_cosPhi1 * sinLat - _sinPhi1 * cosLat * cosLong)));
        }

        /// <inheritdoc />
        public override RectF Project(BoundingBox bbox)
        {
            // Any box holding the antipode maps to an unbounded rectangle.
            if (bbox.Contains(_oppositePoint))
                return new RectF(float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity);
            return base.HeuristicProject(bbox);
        }

        /// <inheritdoc />
        public override float Project(double geoDist, Point referencePoint)
        {
            // Same shift and wrap as in Project, so k matches the one used for the point itself.
            referencePoint.X -= _longitude;

            while (referencePoint.X < -180000000) referencePoint.X += 360000000;
            while (referencePoint.X > 180000000) referencePoint.X -= 360000000;

            // The same exact antipode test as in Project.
            if ((referencePoint.Y == -_latitude) && (referencePoint.X == -180000000 || referencePoint.X == 180000000))
                return float.PositiveInfinity;

            double cosLat = Math.Cos(referencePoint.Y * C1);
            double sinLat = Math.Sin(referencePoint.Y * C1);
            double cosLong = Math.Cos(referencePoint.X * C1);

            // Logical length is geographic length times k: unchanged at the centre, doubled 90
            // degrees away.
            double k = 2 / (1 + _sinPhi1 * sinLat + _cosPhi1 * cosLat * cosLong);
            return (float)(k * geoDist);
        }

        /// <inheritdoc />
        public override bool CanUnproject(PointF p) => true;

        /// <inheritdoc />
        public override Point Unproject(PointF p)
        {
            // Map distance from the centre, which maps back to an angular distance c.
            double dist = Math.Sqrt((double)(p.X * p.X + p.Y * p.Y));

            // The origin is the centre itself; returning early also avoids the division by dist
            // further down.
            if (dist < 1e-7)
                return new Point(_longitude, _latitude);

            // This is the inverse of r = 2R tan(c/2).
            double c = 2 * Math.Atan2(dist, C3);
            double sinc = Math.Sin(c);
            double cosc = Math.Cos(c);
            int x;

            // With a polar centre, longitude follows directly from the direction of the point
            // around the origin. For the north pole, a point straight below the origin gets the
            // centre longitude.
            if (_latitude == 90000000)
                x = (int)Math.Round(Math.Atan2(p.X, -p.Y) * C2) + _longitude;
            else if (_latitude == -90000000)
                x = (int)Math.Round(Math.Atan2(p.X, p.Y) * C2) + _longitude;
            else
                x = (int)Math.Round(Math.Atan2(p.X * sinc,
                                    dist * _cosPhi1 * cosc - p.Y * _sinPhi1 * sinc) * C2) + _longitude;

            while (x < -180000000) x += 360000000;
            while (x > 180000000) x -= 360000000;

            // Asin gives the latitude from the inverse formula. The clamps below keep the rounded
            // result within ±90,000,000.
            int y = (int)Math.Round(Math.Asin(cosc * _sinPhi1 + p.Y * sinc * _cosPhi1 / dist) * C2);

            if (y > 90000000)
                y = 90000000;
            if (y < -90000000)
                y = -90000000;

            return new Point(x, y);
        }

        /// <inheritdoc />
        public override BoundingBox Unproject(RectF rect)
        {
            // The bounding box comes entirely from the base class helper.
            bool couldProjectAll;
            return base.HeuristicUnproject(rect, out couldProjectAll);
        }

        /// <inheritdoc />
        public override double Unproject(float logicalDist, Point referencePoint)
        {
            referencePoint.X -= _longitude;

            while (referencePoint.X < -180000000) referencePoint.X += 360000000;
            while (referencePoint.X > 180000000) referencePoint.X -= 360000000;

            // At the antipode k is unbounded, so the geographic distance shrinks to 0, mirroring
            // the infinity returned by the forward overload.
            if ((referencePoint.Y == -_latitude) && (referencePoint.X == -180000000 || referencePoint.X == 180000000))
                return 0;

            double cosLat = Math.Cos(referencePoint.Y * C1);
            double sinLat = Math.Sin(referencePoint.Y * C1);
            double cosLong = Math.Cos(referencePoint.X * C1);

            // This is the exact inverse of the forward distance overload, since both divide or
            // multiply by the same k.
            double k = 2 / (1 + _sinPhi1 * sinLat + _cosPhi1 * cosLat * cosLong);
            return logicalDist / k;
        }

        /// <inheritdoc />
        public override IProjectionFactory Factory => new StereographicProjectionFactory();

        /// <inheritdoc />
        public override int GetParamValue(int index)
        {
            // Index 0 is the longitude and 1 the latitude, the same order as in the projection
            // code.
            switch (index)
            {
                case 0: return _longitude;
                case 1: return _latitude;
                default: throw new IndexOutOfRangeException();
            }
        }

        /// <inheritdoc />
        public override RectF PreviewBox => new RectF(-C4, C4, C4, -C4);

        /// <inheritdoc />
        public override Point CorrectSingularity(Point p)
        {
            // Kept so that points far from the antipode are returned unchanged.
            Point pOrig = p;
            p.X -= _longitude;

            while (p.X < -180000000) p.X += 360000000;
            while (p.X > 180000000) p.X -= 360000000;

            double cosLat = Math.Cos(p.Y * C1);
            double sinLat = Math.Sin(p.Y * C1);
            double cosLong = Math.Cos(p.X * C1);

            // This sum is cos c, the cosine of the angular distance from the centre: 1 at the
            // centre and -1 at the antipode.
            double k = _sinPhi1 * sinLat + _cosPhi1 * cosLat * cosLong;

            // Points that lie too close to the antipode to project usefully are moved to angular
            // distance acos(-0.995) along the same azimuth and re-projected with r = 2R tan(c/2).
            if (k > -0.995)
                return pOrig;

            // acos(-0.995) is about 174.3 degrees, the farthest angular distance a corrected point
            // keeps.
            double c = Math.Acos(-0.995);
            double sinP = Math.Sin(p.X * C1);
            // At the exact antipode both Atan2 inputs vanish, so pi is used. The point is then
            // placed straight below the centre, with x 0 and a negative y.
            double azimuth = pOrig == _oppositePoint ? Math.PI : Math.Atan2(cosLat * sinP, _cosPhi1 * sinLat - _sinPhi1 * cosLat * cosLong);
            return Unproject(new PointF((float)(C3 * Math.Tan(0.5 * c) * Math.Sin(azimuth)),
                                        (float)(C3 * Math.Tan(0.5 * c) * Math.Cos(azimuth))));
        }

        /// <inheritdoc />
        public override Point UndistortedCenter => new Point(_longitude, _latitude);
    }
}
