/*
 * Implements the gnomonic projection on a sphere of radius 6378.137 centred on a given point, with
 * angles as integers in millionths of a degree. Project, CanProject, the distance conversions and
 * CorrectSingularity each compute the cosine of the angular distance from the centre by the
 * spherical law of cosines, using the centre latitude's cosine and sine cached by the constructor.
 * Only the centre's hemisphere has finite images; the antipode in _oppositePoint is the cut for
 * continuity tests, and box conversions go to the base-class heuristics.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Projections
{
  public class GnomonicProjection : IProjection
  {

    private const double C1 = 1.7453292519943295E-8;
    private const double C2 = 57295779.513082325;
    private const float C3 = 12756.274f;

    private int _longitude;
    private int _latitude;
    private double _cosPhi1;
    private double _sinPhi1;
    /// <summary>
    /// Antipode of the centre: longitude shifted by 180000000 back toward the valid range and
    /// latitude negated, e.g. centre (10000000, 45000000) gives (-170000000, -45000000).
    /// </summary>
    private Point _oppositePoint;
    private byte[] _projCode = new byte[0x40];

    public unsafe GnomonicProjection(int longitude, int latitude)
    {
      this._longitude = longitude;
      this._latitude = latitude;
      fixed (byte* numRef = this._projCode)
      {
        *((short*) numRef) = 0x581;
        *((int*) (numRef + 2)) = this._longitude;
        *((int*) (numRef + 6)) = this._latitude;
      }
      this._cosPhi1 = Math.Cos((double) this._latitude * C1);
      this._sinPhi1 = Math.Sin((double) this._latitude * C1);
      this._oppositePoint = new Point(longitude > 0 ? this._longitude - 180000000 : this._longitude + 180000000, -this._latitude);
    }

    public override string Name
    {
      get{ return "Projection_Gnomonic"; }
    }

    public override byte[] ProjectionCode
    {
      get{ return this._projCode; }
    }

    public override bool IsContinuous(BoundingBox bbox)
    {
            return !bbox.Contains(this._oppositePoint);
    }

    public override bool IsContinuous(Point p, Point q, out Point cutPoint)
    {
      // cutPoint is the antipode even when true is returned. The result is true only when each
      // endpoint is nearer the centre than the antipode; the path between the endpoints is not
      // inspected.
      cutPoint = this._oppositePoint;
            return (GeometryTools.GeoDistance(p, this._oppositePoint) > GeometryTools.GeoDistance(p, new Point(this._longitude, this._latitude))) && (GeometryTools.GeoDistance(q, this._oppositePoint) > GeometryTools.GeoDistance(q, new Point(this._longitude, this._latitude)));
    }

    public override bool CanProject(Point p)
    {
      p.X -= this._longitude;
      while (p.X < -180000000)
      {
        p.X += 360000000;
      }
      while (p.X > 180000000)
      {
        p.X -= 360000000;
      }
      double cosLatitude = Math.Cos((double) p.Y * C1);
      double sinLatitude = Math.Sin((double) p.Y * C1);
      double cosLongitudeOffset = Math.Cos((double) p.X * C1);
      // A positive cosine means the point is less than 90 degrees from the centre; points on the
      // horizon or beyond are rejected.
      return ((this._sinPhi1 * sinLatitude) + ((this._cosPhi1 * cosLatitude) * cosLongitudeOffset)) > 0.0;
    }

    public override PointF Project(Point p)
    {
      p.X -= this._longitude;
      while (p.X < -180000000)
      {
        p.X += 360000000;
      }
      while (p.X > 180000000)
      {
        p.X -= 360000000;
      }
      double cosLatitude = Math.Cos((double) p.Y * C1);
      double sinLatitude = Math.Sin((double) p.Y * C1);
      double cosLongitudeOffset = Math.Cos((double) p.X * C1);
      double cosDistance = (this._sinPhi1 * sinLatitude) + ((this._cosPhi1 * cosLatitude) * cosLongitudeOffset);
      double scale = 0.0;
      // Points that CanProject rejects get an infinite scale, giving infinite or NaN coordinates
      // rather than an exception.
      if (cosDistance <= 0.0)
      {
        scale = double.PositiveInfinity;
      }
      else
      {
        scale = 1.0 / cosDistance;
      }
      // x = R cos(lat) sin(dlon) / cos c and y = R (cos(lat0) sin(lat) - sin(lat0) cos(lat)
      // cos(dlon)) / cos c, with 6378.137f widened to double. Example: centre (0, 0) and point
      // (45000000, 0) give x = R tan 45° ≈ 6378.14 and y = 0.
      return new PointF((float) (((6378.13720703125 * scale) * cosLatitude) * Math.Sin((double) p.X * C1)), (float) ((6378.13720703125 * scale) * ((this._cosPhi1 * sinLatitude) - ((this._sinPhi1 * cosLatitude) * cosLongitudeOffset))));
    }

    public override RectF Project(BoundingBox bbox)
    {
        return base.HeuristicProject(bbox);
    }

    public override float Project(double geoDist, Point referencePoint)
    {
      referencePoint.X -= this._longitude;
      while (referencePoint.X < -180000000)
      {
        referencePoint.X += 360000000;
      }
      while (referencePoint.X > 180000000)
      {
        referencePoint.X -= 360000000;
      }
      double cosLatitude = Math.Cos((double) referencePoint.Y * C1);
      double sinLatitude = Math.Sin((double) referencePoint.Y * C1);
      double cosLongitudeOffset = Math.Cos((double) referencePoint.X * C1);
      double cosDistance = (this._sinPhi1 * sinLatitude) + ((this._cosPhi1 * cosLatitude) * cosLongitudeOffset);
      if (cosDistance <= 0.0)
      {
        return float.PositiveInfinity;
      }
      // Divides by cos^(3/2) of the angular distance: at 60 degrees from the centre cos c = 0.5
      // and the divisor is about 0.354, so a distance grows about 2.83 times. Far-hemisphere
      // reference points give infinity.
      return (float) (geoDist / Math.Sqrt((cosDistance * cosDistance) * cosDistance));
    }

    public override bool CanUnproject(PointF p)
    {
      return true;
    }

    public override Point Unproject(PointF p)
    {
      double radius = Math.Sqrt((double) ((p.X * p.X) + (p.Y * p.Y)));
      if (radius < 1E-07)
      {
        return new Point(this._longitude, this._latitude);
      }
      // Angular distance c = atan(radius / R) stays below 90 degrees for any finite radius, which
      // is why CanUnproject accepts every point.
      double distanceAngle = Math.Atan2(radius, 6378.13720703125);
      double cosDistance = Math.Cos(distanceAngle);
      double sinDistance = Math.Sin(distanceAngle);
      int longitude = 0;
      // For a polar centre the general formula reduces to atan2(x, -y) at the north pole and
      // atan2(x, y) at the south pole, and those forms are used directly.
      if (this._latitude == 90000000)
      {
        longitude = ((int) Math.Round((Math.Atan2((double) p.X, (double) -p.Y) * C2))) + this._longitude;
      }
      else if (this._latitude == -90000000)
      {
        longitude = ((int) Math.Round((Math.Atan2((double) p.X, (double) p.Y) * C2))) + this._longitude;
      }
      else
      {
        longitude = ((int) Math.Round((Math.Atan2((double) (p.X * sinDistance), ((radius * this._cosPhi1) * cosDistance) - ((p.Y * this._sinPhi1) * sinDistance)) * C2))) + this._longitude;
      }
      while (longitude < -180000000)
      {
        longitude += 360000000;
      }
      while (longitude > 180000000)
      {
        longitude -= 360000000;
      }
      int latitude = (int) Math.Round((Math.Asin((cosDistance * this._sinPhi1) + (((p.Y * sinDistance) * this._cosPhi1) / radius)) * C2));
      if (latitude > 90000000)
      {
        latitude = 90000000;
      }
      if (latitude < -90000000)
      {
        latitude = -90000000;
      }
      return new Point(longitude, latitude);
    }

    public override BoundingBox Unproject(RectF rect)
    {
      bool couldProjectAll;
      return base.HeuristicUnproject(rect, out couldProjectAll);
    }

    public override double Unproject(float logicalDist, Point referencePoint)
    {
      referencePoint.X -= this._longitude;
      while (referencePoint.X < -180000000)
      {
        referencePoint.X += 360000000;
      }
      while (referencePoint.X > 180000000)
      {
        referencePoint.X -= 360000000;
      }
      double cosLatitude = Math.Cos((double) referencePoint.Y * C1);
      double sinLatitude = Math.Sin((double) referencePoint.Y * C1);
      double cosLongitudeOffset = Math.Cos((double) referencePoint.X * C1);
      double cosDistance = (this._sinPhi1 * sinLatitude) + ((this._cosPhi1 * cosLatitude) * cosLongitudeOffset);
      if (cosDistance <= 0.0)
      {
        // A far-hemisphere reference point yields 0, the counterpart of the infinite result of
        // Project(double, Point).
        return 0.0;
      }
      return (((double) logicalDist) * Math.Sqrt((cosDistance * cosDistance) * cosDistance));
    }

    public override IProjectionFactory Factory
    {
      get{ return new GnomonicProjectionFactory(); }
    }

    public override int GetParamValue(int index)
    {
      switch (index)
      {
        case 0:
          return this._longitude;

        case 1:
          return this._latitude;
      }
      throw new IndexOutOfRangeException();
    }

    public override RectF PreviewBox
    {
      // Fixed square of ±12756.274, twice the radius, which along the axes reaches tan c = 2,
      // about 63 degrees from the centre.
      get{ return new RectF(-12756.274f, 12756.274f, 12756.274f, -12756.274f); }
    }

    public override Point CorrectSingularity(Point p)
    {
      Point original = p;
      p.X -= this._longitude;
      while (p.X < -180000000)
      {
        p.X += 360000000;
      }
      while (p.X > 180000000)
      {
        p.X -= 360000000;
      }
      double cosLatitude = Math.Cos((double) p.Y * C1);
      double sinLatitude = Math.Sin((double) p.Y * C1);
      double cosLongitudeOffset = Math.Cos((double) p.X * C1);
      double cosDistance = (this._sinPhi1 * sinLatitude) + ((this._cosPhi1 * cosLatitude) * cosLongitudeOffset);
      // Points farther than acos(0.005), just under 90 degrees, from the centre are moved back
      // onto that circle along their bearing; nearer points pass through unchanged.
      if (cosDistance > 0.005)
      {
        return original;
      }
      double maxDistanceAngle = Math.Acos(0.005);
      double sinLongitudeOffset = Math.Sin((double) p.X * C1);
      // Bearing from the centre; it is undefined at the antipode, so pi is used there, which
      // points along negative y in the plane.
      double bearing = (original != this._oppositePoint) ? Math.Atan2(cosLatitude * sinLongitudeOffset, (this._cosPhi1 * sinLatitude) - ((this._sinPhi1 * cosLatitude) * cosLongitudeOffset)) : 3.141592653589793;
      // Builds the plane point at radius R tan(c max) along that bearing and unprojects it, giving
      // a point with cos c = 0.005 on the same side of the map.
      return this.Unproject(new PointF((float) ((6378.13720703125 * Math.Tan(maxDistanceAngle)) * Math.Sin(bearing)), (float) (6378.13720703125 * (Math.Tan(maxDistanceAngle) * Math.Cos(bearing)))));
    }

    public override Point UndistortedCenter
    {
      get{ return new Point(this._longitude, this._latitude); }
    }
  }
}
