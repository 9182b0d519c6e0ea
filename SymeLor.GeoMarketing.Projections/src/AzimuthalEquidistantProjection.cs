/*
 * Maps points, boxes and distances from integer geographic coordinates to a plane centered on a
 * chosen point, and back. The constructor stores the center, caches the sine and cosine of its
 * latitude and the point opposite it, and writes a 64-byte code. The point, distance and
 * singularity methods each wrap the longitude offset into ±180000000 and compute k, the cosine of
 * the angular distance to the center, with special cases for k near 1 at the center and near -1 at
 * the opposite point. That opposite point is where the map tears, so the continuity checks, box
 * methods and singularity correction all test against it.
 */
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Projections
{
    /// <summary>
    ///     Class <c>AzimuthalEquidistantProjection</c> implements the Azimuthal Equidistant projection.
    /// </summary>
    public class AzimuthalEquidistantProjection : IProjection
    {
        /// <summary>
        /// C1 scales an integer coordinate into the angle passed to the trigonometric functions,
        /// and C4 scales angles from Math.Atan2 and Math.Asin back into integer coordinates.
        /// </summary>
        private const double C1 = 1.7453292519943295e-08;
        /// <summary>
        /// C2 is the float bound used for the preview box, for the fallback box and for the
        /// projected opposite point; C3 is the largest distance from the origin that can be
        /// unprojected.
        /// </summary>
        private const float C2 = 20037.51f;
        private const double C3 = 20037.508993197098;
        private const double C4 = 5.7295779513082325e+07;

        /// <summary>
        /// Center of the projection, exposed by GetParamValue as indexes 0 and 1 and by
        /// UndistortedCenter as a point.
        /// </summary>
        private int _longitude;
        private int _latitude;
        /// <summary>
        /// Computed once because every point, distance and singularity calculation needs them.
        /// </summary>
        private double _cosPhi1;
        private double _sinPhi1;
        private Point _oppositePoint;
        /// <summary>
        /// Holds a short type tag at offset 0, the longitude at offset 2 and the latitude at offset
        /// 6; the remaining bytes stay zero.
        /// </summary>
        private byte[] _projCode = new byte[64];

        /// <summary>
        ///     Constructor for the Azimuthal Equidistant projection.
        /// </summary>
        unsafe public AzimuthalEquidistantProjection(int longitude, int latitude)
        {
            _longitude = longitude;
            _latitude = latitude;

            // Pins the array so the tag and parameters can be written through pointers at fixed
            // byte offsets, which any reader of the code must use too.
            fixed (byte* projCode = _projCode)
            {
                *(short*)(projCode + 0) = (short)ProjectionEnum.AZIMUTHAL_EQUIDISTANT;
                *(int*)(projCode + 2) = _longitude;
                *(int*)(projCode + 6) = _latitude;
            }

            _cosPhi1 = Math.Cos(_latitude * C1);
            _sinPhi1 = Math.Sin(_latitude * C1);
            // Longitude moves half a turn and latitude is negated. Example: a center of (10000000,
            // 45000000) gives (-170000000, -45000000), and a center longitude of 0 gives
            // +180000000.
            _oppositePoint = new Point(longitude > 0 ? longitude - 180000000 : longitude + 180000000, -latitude);
        }

        /// <inheritdoc />
        public override string Name => "Projection_AzimuthalEquidistant";

        /// <inheritdoc />
        unsafe public override byte[] ProjectionCode => _projCode;

        /// <inheritdoc />
        public override bool IsContinuous(BoundingBox bbox) => !bbox.Contains(_oppositePoint);

        /// <inheritdoc />
        public override bool IsContinuous(Point p, Point q, out Point cutPoint)
        {
            // The opposite point is returned as cutPoint even when the segment turns out
            // continuous.
            cutPoint = _oppositePoint;
            // The segment is cut when GreatCircleDistance of p, q and the opposite point is under
            // 0.001 and p and q together are closer to the opposite point than to the center.
            var cut = (GeometryTools.GreatCircleDistance(p, q, _oppositePoint) < 0.001) &&
                             ((GeometryTools.GeoDistance(p, _oppositePoint) + GeometryTools.GeoDistance(q, _oppositePoint)) <
                              (GeometryTools.GeoDistance(p, new Point(_longitude, _latitude)) + GeometryTools.GeoDistance(q, new Point(_longitude, _latitude))));

            return !cut;
        }

        /// <inheritdoc />
        public override PointF Project(Point p)
        {
            // p is a struct copy, so shifting it does not change the caller's point; wrapping
            // keeps the longitude offset within half a turn.
            p.X -= _longitude;

            while (p.X < -180000000) p.X += 360000000;
            while (p.X > 180000000) p.X -= 360000000;

            double cosLat = Math.Cos(p.Y * C1);
            double sinLat = Math.Sin(p.Y * C1);
            double cosLong = Math.Cos(p.X * C1);

            // Spherical law of cosines: k is 1 at the center and -1 at the opposite point.
            double k = _sinPhi1 * sinLat + _cosPhi1 * cosLat * cosLong;

            // At the center c/sin(c) is 0/0 and at the opposite point sin(c) is 0, so both cases
            // return fixed points.
            if (Math.Abs(k - 1.0) < 1e-7)
                return new PointF(0, 0);
            else if (Math.Abs(k + 1.0) < 1e-10)
                return new PointF(0, C2);

            double c = Math.Acos(k);
            // kp = c / sin(c) makes the distance from the origin grow linearly with the angular
            // distance c. Example: c = π/2 gives kp ≈ 1.571.
            double kp = c / Math.Sin(c);
            return new PointF((float)(6378.137f * kp * cosLat * Math.Sin(p.X * C1)),
                                         (float)(6378.137f * kp * (_cosPhi1 * sinLat - _sinPhi1 * cosLat * cosLong)));
        }

        /// <inheritdoc />
        public override RectF Project(BoundingBox bbox)
        {
            // A box holding the opposite point reaches the tear, so it gets the same rectangle as
            // PreviewBox.
            if (IsContinuous(bbox))
                return base.HeuristicProject(bbox);
            else
                return new RectF(-C2, C2, C2, -C2);
        }

        /// <inheritdoc />
        public override float Project(double geoDist, Point referencePoint)
        {
            // Same wrapping and k as Project(Point), used here to find the local scale at
            // referencePoint.
            referencePoint.X -= _longitude;

            while (referencePoint.X < -180000000) referencePoint.X += 360000000;
            while (referencePoint.X > 180000000) referencePoint.X -= 360000000;

            double cosLat = Math.Cos(referencePoint.Y * C1);
            double sinLat = Math.Sin(referencePoint.Y * C1);
            double cosLong = Math.Cos(referencePoint.X * C1);

            double k = _sinPhi1 * sinLat + _cosPhi1 * cosLat * cosLong;

            // The scale is 1 at the center and unbounded at the opposite point.
            if (Math.Abs(k - 1.0) < 1e-7)
                return (float)geoDist;
            else if (Math.Abs(k + 1.0) < 1e-7)
                return float.PositiveInfinity;

            double c = Math.Acos(k);
            // Example: with c = π/2, a geoDist of 10 becomes about 15.71.
            return (float)((geoDist * c) / Math.Sin(c));
        }

        /// <inheritdoc />
        public override bool CanUnproject(PointF p)
        {
            // Unproject clamps such points instead, so callers that must reject them check here
            // first.
            double dist = Math.Sqrt(p.X * p.X + p.Y * p.Y);

            if (dist > C3)
                return false;

            return true;
        }

        /// <inheritdoc />
        public override Point Unproject(PointF p)
        {
            double dist = Math.Sqrt((double)(p.X * p.X + p.Y * p.Y));

            // Returning the center for the origin also avoids dividing by a zero dist in the
            // latitude formula.
            if (Math.Abs(dist) < 1e-7)
                return new Point(_longitude, _latitude);

            // Points beyond the limit are treated as lying on the outer edge.
            if (dist > C3)
                dist = C3;

            double c = dist / 6378.137f;
            double sinc = Math.Sin(c);
            double cosc = Math.Cos(c);

            int x;
            // At a polar center the general formula loses its direction, so the longitude comes
            // from the angle of p alone, with the sign of Y flipped between north and south.
            if (_latitude == 90000000)
                x = (int)Math.Round(Math.Atan2(p.X, -p.Y) * C4) + _longitude;
            else if (_latitude == -90000000)
                x = (int)Math.Round(Math.Atan2(p.X, p.Y) * C4) + _longitude;
            else
                x = (int)Math.Round(Math.Atan2(p.X * sinc,
                                    dist * _cosPhi1 * cosc - p.Y * _sinPhi1 * sinc) * C4) + _longitude;

            while (x < -180000000) x += 360000000;
            while (x > 180000000) x -= 360000000;

            // The asin argument can round slightly past +-1, so it is clamped first. The clamps
            // below then only act on a NaN input, whose cast gives int.MinValue.
            int y = (int)Math.Round(Math.Asin(Math.Max(-1.0, Math.Min(1.0, cosc * _sinPhi1 + p.Y * sinc * _cosPhi1 / dist))) * C4);

            if (y > 90000000)
                y = 90000000;
            if (y < -90000000)
                y = -90000000;

            return new Point(x, y);
        }

        /// <inheritdoc />
        public override BoundingBox Unproject(RectF rect)
        {
            // If the heuristic could not unproject the whole rectangle, the opposite point is
            // added so the box takes in the region around the tear.
            bool couldProjectAll;
            BoundingBox result = base.HeuristicUnproject(rect, out couldProjectAll);
            if (!couldProjectAll)
                result.Extend(_oppositePoint);
            return result;
        }

        /// <inheritdoc />
        public override double Unproject(float logicalDist, Point referencePoint)
        {
            // Reverses the distance Project by dividing by the same c/sin(c) scale, so 15.71 at c
            // = π/2 returns about 10; at the opposite point the result is 0.
            referencePoint.X -= _longitude;

            while (referencePoint.X < -180000000) referencePoint.X += 360000000;
            while (referencePoint.X > 180000000) referencePoint.X -= 360000000;

            double cosLat = Math.Cos(referencePoint.Y * C1);
            double sinLat = Math.Sin(referencePoint.Y * C1);
            double cosLong = Math.Cos(referencePoint.X * C1);

            double k = _sinPhi1 * sinLat + _cosPhi1 * cosLat * cosLong;

            if (Math.Abs(k - 1.0) < 1e-7)
                return logicalDist;
            else if (Math.Abs(k + 1.0) < 1e-7)
                return 0;

            double c = Math.Acos(k);
            return (logicalDist * Math.Sin(c) / c);
        }

        /// <inheritdoc />
        public override IProjectionFactory Factory => new AzimuthalEquidistantProjectionFactory();

        /// <inheritdoc />
        public override int GetParamValue(int index)
        {
            // Any index other than 0 or 1 throws.
            switch (index)
            {
                case 0: return _longitude;
                case 1: return _latitude;
                default: throw new IndexOutOfRangeException();
            }
        }

        /// <inheritdoc />
        public override RectF PreviewBox => new RectF(-C2, C2, C2, -C2);

        /// <inheritdoc />
        public override Point CorrectSingularity(Point p)
        {
            // pOrig keeps the unshifted input, because p is changed for the offset and the
            // opposite-point check needs the original.
            Point pOrig = p;
            p.X -= _longitude;

            while (p.X < -180000000) p.X += 360000000;
            while (p.X > 180000000) p.X -= 360000000;

            double cosLat = Math.Cos(p.Y * C1);
            double sinLat = Math.Sin(p.Y * C1);
            double cosLong = Math.Cos(p.X * C1);

            double k = _sinPhi1 * sinLat + _cosPhi1 * cosLat * cosLong;

            // Points with k above -0.995 come back unchanged; closer ones move onto the circle
            // where k is -0.995 while keeping their azimuth from the center.
            if (k > -0.995)
                return pOrig;

            double c = Math.Acos(-0.995);
            double sinP = Math.Sin(p.X * C1);
            // At the opposite point atan2 has no defined direction, so π is used, placing the
            // result straight below the origin in the plane.
            double azimuth = pOrig == _oppositePoint ? Math.PI : Math.Atan2(cosLat * sinP, _cosPhi1 * sinLat - _sinPhi1 * cosLat * cosLong);
            // Builds the planar point at distance 6378.137·c along that azimuth and unprojects it
            // to get the corrected coordinates.
            return Unproject(new PointF((float)(6378.137f * c * Math.Sin(azimuth)),
                                        (float)(6378.137f * c * Math.Cos(azimuth))));
        }

        /// <inheritdoc />
        public override Point UndistortedCenter => new Point(_longitude, _latitude);
    }
}
