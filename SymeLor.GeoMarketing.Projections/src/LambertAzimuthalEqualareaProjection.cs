/*
 * Maps integer geographic points onto a disk centred on a chosen longitude/latitude and inverts
 * that mapping. The constructor caches the sine and cosine of the centre latitude and the point
 * opposite the centre. That point lands on the disk's rim and is the only place where the map is
 * split, so box and segment continuity, box projection and box inversion all test against it.
 * Rectangle work is delegated to the base-class heuristic methods, and the opposite point is added
 * when the heuristic reports an invalid result.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Projections
{
  public class LambertAzimuthalEqualareaProjection : IProjection
  {
    private const double C1 = 1.7453292519943295E-08;
    private const double C2 = 57295779.513082327;
    private const float C3 = 12756.274f;
    private const double C4 = 7.8392794599777610E-05;
    private const double C5 = 12756.2744140625;
    private int _longitude;
    private int _latitude;
    private byte[] _projCode;
    private double _cosPhi1;
    private double _sinPhi1;
    /// <summary>
    /// Antipode of the centre: longitude shifted by half a turn toward zero, latitude negated.
    /// Example: centre (30000000, 40000000) gives (−150000000, −40000000).
    /// </summary>
    private Point _oppositePoint;

    public LambertAzimuthalEqualareaProjection(int longitude, int latitude)
    {
      this._longitude = longitude;
      this._latitude = latitude;
      // Layout: a 16-bit value at offset 0, then longitude at offset 2 and latitude at offset 6,
      // the offsets the factories read back.
      this._projCode = new byte[64];
      unsafe
      {
        fixed (byte*  index = this._projCode)
        {
          *(short*) index = (short) 1440;
          *(int*) (index + 2) = this._longitude;
          *(int*) (index + 6) = this._latitude;
        }
      }
      this._cosPhi1 = System.Math.Cos((double) this._latitude * 1.7453292519943295E-08);
      this._sinPhi1 = System.Math.Sin((double) this._latitude * 1.7453292519943295E-08);
      this._oppositePoint = new Point(longitude <= 0 ? longitude + 180000000 : longitude - 180000000, -latitude);
    }

    public override string Name
    {
      get
      {
        return "Projection_LambertAzimuthalEqualarea";
      }
    }

    public override byte[] ProjectionCode
    {
      get
      {
        return this._projCode;
      }
    }

    public override SymeLor.GeoMarketing.Shared.RectF PreviewBox
    {
      get
      {
        return new SymeLor.GeoMarketing.Shared.RectF(-12756.274f, 12756.274f, 12756.274f, -12756.274f);
      }
    }

    public override Point UndistortedCenter
    {
      get
      {
        return new Point(this._longitude, this._latitude);
      }
    }

    public override bool IsContinuous(BoundingBox bbox)
    {
      return !bbox.Contains(this._oppositePoint);
    }

    public override bool IsContinuous(Point p, Point q, out Point cutPoint)
    {
      cutPoint = this._oppositePoint;
      // A segment counts as cut only if its great circle passes within 1/1000, as GeometryTools
      // measures it, of the opposite point, and its endpoints lie nearer in summed distance to
      // that point than to the centre, so the segment runs over the far side. cutPoint is set to
      // the opposite point even when the result is true.
      bool isCut = (double) GeometryTools.GreatCircleDistance(p, q, this._oppositePoint) < 1.0 / 1000.0 && (double) GeometryTools.GeoDistance(p, this._oppositePoint) + (double) GeometryTools.GeoDistance(q, this._oppositePoint) < (double) GeometryTools.GeoDistance(p, new Point(this._longitude, this._latitude)) + (double) GeometryTools.GeoDistance(q, new Point(this._longitude, this._latitude));
      return !isCut;
    }

    public override PointF Project(Point p)
    {
      p.X -= this._longitude;
      while (p.X < -180000000)
        p.X += 360000000;
      while (p.X > 180000000)
        p.X -= 360000000;
      // At the opposite point the scale denominator becomes 1 − sin² − cos² = 0, so a fixed rim
      // point is returned instead.
      if (p.Y == -this._latitude && (p.X == -180000000 || p.X == 180000000))
        return new PointF(0.0f, 12756.274f);
      double cosLatitude = System.Math.Cos((double) p.Y * 1.7453292519943295E-08);
      double sinLatitude = System.Math.Sin((double) p.Y * 1.7453292519943295E-08);
      double cosLongitudeOffset = System.Math.Cos((double) p.X * 1.7453292519943295E-08);
      // Scale factor derived from the cosine of the angular distance to the centre; it grows
      // toward the rim.
      double scale = System.Math.Sqrt(2.0 / (1.0 + this._sinPhi1 * sinLatitude + this._cosPhi1 * cosLatitude * cosLongitudeOffset));
      return new PointF((float) (6378.1372070312500 * scale * cosLatitude * System.Math.Sin((double) p.X * 1.7453292519943295E-08)), (float) (6378.1372070312500 * scale * (this._cosPhi1 * sinLatitude - this._sinPhi1 * cosLatitude * cosLongitudeOffset)));
    }

    public override RectF Project(BoundingBox bbox)
    {
      // A box holding the opposite point covers the whole disk, so the full square is returned.
      if (bbox.Contains(this._oppositePoint))
        return new RectF(-12756.274f, 12756.274f, 12756.274f, -12756.274f);
      return this.HeuristicProject(bbox);
    }

    public override float Project(double geoDist, Point referencePoint)
    {
      return (float) geoDist;
    }

    public override bool CanUnproject(PointF p)
    {
      if (System.Math.Sqrt((double) (p.X * p.X + p.Y * p.Y)) > 12756.2744140625)
        return false;
      return true;
    }

    public override Point Unproject(PointF p)
    {
      double a = System.Math.Sqrt((double) (p.X * p.X + p.Y * p.Y));
      // At the centre the longitude direction is undefined and the latitude formula divides by a,
      // so the centre is returned.
      if (a < 1E-07)
        return new Point(this._longitude, this._latitude);
      // Points outside the rim are pulled onto it, which keeps the Asin argument in range.
      if (a > 12756.2744140625)
        a = 12756.2744140625;
      double angle = 2.0 * System.Math.Asin(a * 7.8392794599777610E-05);
      double cosIt = System.Math.Cos(angle);
      double sinIt = System.Math.Sin(angle);
      int longitude;
      // At either pole the polar forms read the longitude straight from the direction of the
      // point, with y flipped for the north pole.
      if (this._latitude == 90000000)
      {
        longitude = (int) System.Math.Round(System.Math.Atan2((double) p.X, (double) -p.Y) * 57295779.513082327) + this._longitude;
      }
      else if (this._latitude == -90000000)
      {
        longitude = (int) System.Math.Round(System.Math.Atan2((double) p.X, (double) p.Y) * 57295779.513082327) + this._longitude;
      }
      else
      {
        longitude = (int) System.Math.Round(System.Math.Atan2((double) p.X * sinIt, (double) a * this._cosPhi1 * cosIt - (double) p.Y * this._sinPhi1 * sinIt) / System.Math.PI * 180000000.0) + this._longitude;
      }
      while (longitude < -180000000)
        longitude += 360000000;
      while (longitude > 180000000)
        longitude -= 360000000;
      // Latitude divides by a, which is nonzero here because of the early return.
      int latitude = (int) System.Math.Round(System.Math.Asin(cosIt * this._sinPhi1 + (double) p.Y * sinIt * this._cosPhi1 / a) * 57295779.513082327);
      return new Point(longitude, latitude);
    }

    public override BoundingBox Unproject(RectF rect)
    {
      bool isValid;
      // isValid false means the heuristic result may miss the split point, so the box is extended
      // to include it.
      BoundingBox boundingBox = this.HeuristicUnproject(rect, out isValid);
      if (!isValid)
        boundingBox.Extend(this._oppositePoint);
      return boundingBox;
    }

    public override double Unproject(float logicalDist, Point referencePoint)
    {
      return (double) logicalDist;
    }

    public override IProjectionFactory Factory
    {
      get
      {
        return (IProjectionFactory) new LambertAzimuthalEqualareaProjectionFactory();
      }
    }

    public override int GetParamValue(int index)
    {
      switch (index)
      {
        case 0:
          return this._longitude;
        case 1:
          return this._latitude;
        default:
          throw new IndexOutOfRangeException();
      }
    }
  }
}
