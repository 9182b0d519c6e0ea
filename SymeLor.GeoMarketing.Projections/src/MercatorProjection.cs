/*
 * Maps integer longitude and latitude in millionths of a degree onto a spherical Mercator plane in
 * kilometres, and back. Longitudes are taken relative to a central meridian and wrapped, so the
 * seam falls on the opposite (cut) meridian. The constructor fixes both meridians and writes the
 * parameter code. The IsContinuous overloads use the cut meridian to find boxes and segments that
 * cross the seam, and the box forms of Project and Unproject are built from the point forms.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Projections
{
  /// <summary>
  /// Spherical Mercator with R = 6378.137 km. x is scaled so that ±180 degrees maps to ±20037.509
  /// km.
  /// </summary>
  public class MercatorProjection : IProjection
  {
    /// <summary>
    /// Subtracted from every longitude before projecting and added back after unprojecting.
    /// </summary>
    private int _centralMeridian;
    private int _cutMeridian;
    /// <summary>
    /// Holds a short type tag at offset 0 and the central meridian as an int at offset 2; the other
    /// bytes stay zero.
    /// </summary>
    private byte[] _projCode = new byte[64];
    private const double C1 = 0.00011131949440665054;
    private const double C2 = 0.78539816339744828;
    private const double C3 = 8.7266462599716470E-09;
    private const double C4 = 20037.508993197098;
    private const double C5 = 8983.1525496064167;
    private const double C6 = 57295779.513082327;
    private const double C7 = 1.7453292519943295E-08;

    public MercatorProjection(int centralMeridian)
    {
      this._centralMeridian = centralMeridian;
      unsafe
      {
        // Pinning the array lets the tag and meridian be written as raw short and int values into
        // its bytes.
        fixed (byte* hPtr = this._projCode)
        {
          *(short*) hPtr = (short) 64;
          *(int*) (hPtr + 2) = this._centralMeridian;
        }
      }
      // A central meridian of -90000000 gives a cut at 90000000, and a central meridian of zero
      // gives 180000000.
      this._cutMeridian = this._centralMeridian <= 0 ? this._centralMeridian + 180000000 : this._centralMeridian - 180000000;
    }

    public override string Name
    {
      get
      {
        return "Projection_Mercator";
      }
    }

    public override byte[] ProjectionCode
    {
      get
      {
        return this._projCode;
      }
    }

    public override bool IsContinuous(BoundingBox bbox)
    {
      // With a zero central meridian, a box whose back edge lies on 180 degrees only touches the
      // seam, so it is treated as unbroken.
      if (this._centralMeridian == 0 && (bbox.BackEast == 180000000 || bbox.BackWest == 180000000))
        return true;
      // Otherwise the box is broken when it contains the cut meridian at its middle latitude.
      return !bbox.Contains(new Point(this._cutMeridian, bbox.LatCenter));
    }

    public override bool IsContinuous(Point p, Point q, out Point cutPoint)
    {
      // An endpoint on the seam counts as a crossing and is itself the cut point.
      if (p.X == this._cutMeridian)
      {
        cutPoint = p;
        return false;
      }
      if (q.X == this._cutMeridian)
      {
        cutPoint = q;
        return false;
      }
      // Same-longitude segments not on the seam cannot cross it.
      if (p.X == q.X)
      {
        cutPoint = new Point(0, 0);
        return true;
      }
      if (q.X < 0)
      {
        if (p.X < q.X)
        {
          if (this._cutMeridian > p.X && this._cutMeridian < q.X)
          {
            // With p=(-170000000,0), q=(-100000000,70000000) and a cut at -150000000, y = 0 +
            // 70000000/70000000 × 20000000 = 20000000.
            cutPoint = new Point(this._cutMeridian, (int) ((double) p.Y + (double) (q.Y - p.Y) / (double) (q.X - p.X) * (double) (this._cutMeridian - p.X)));
            return false;
          }
        }
        else if (p.X > q.X + 180000000)
        {
          if (this._cutMeridian > p.X)
          {
            cutPoint = new Point(this._cutMeridian, (int) ((double) p.Y + (double) (q.Y - p.Y) / (double) (q.X - p.X + 360000000) * (double) (this._cutMeridian - p.X)));
            return false;
          }
          if (this._cutMeridian < q.X)
          {
            // Here the seam lies beyond the ±180 line as seen from p, so its offset from p is
            // unwrapped by 360 degrees as well.
            cutPoint = new Point(this._cutMeridian, (int) ((double) p.Y + (double) (q.Y - p.Y) / (double) (q.X - p.X + 360000000) * (double) (this._cutMeridian - p.X + 360000000)));
            return false;
          }
        }
        else
          return this.IsContinuous(q, p, out cutPoint);
      }
      else
      {
        // Swapping makes p the western end of a short span, so only one ordering reaches the test
        // below.
        if (p.X > q.X || p.X < q.X - 180000000)
          return this.IsContinuous(q, p, out cutPoint);
        if (this._cutMeridian > p.X && this._cutMeridian < q.X)
        {
          cutPoint = new Point(this._cutMeridian, (int) ((double) p.Y + (double) (q.Y - p.Y) / (double) (q.X - p.X) * (double) (this._cutMeridian - p.X)));
          return false;
        }
      }
      // No crossing was found, so the segment is continuous.
      cutPoint = new Point(0, 0);
      return true;
    }

    public override PointF Project(Point p)
    {
      // x uses 1.113e-4 km per millionth of a degree, so an offset of ±180 degrees lands at
      // ±20037.509 km.
      p.X -= this._centralMeridian;
      while (p.X < -180000000)
        p.X += 360000000;
      while (p.X > 180000000)
        p.X -= 360000000;
      // y = R·ln tan(π/4 + φ/2). The value grows without limit near the poles and is not defined
      // at ±90 degrees.
      return new PointF((float) ((double) p.X * 1.1131949440665054E-04), (float) (System.Math.Log(System.Math.Tan(0.78539816339744828 + (double) p.Y * 8.7266462599716470E-09)) * 6378.1372070312500));
    }

    public override RectF Project(BoundingBox bbox)
    {
      // A box that is smaller when measured from the back uses its back edges. The south-west
      // corner gives left and bottom, and the north-east corner gives right and top.
      if (bbox.SmallerFromBack)
      {
        PointF pointF1 = this.Project(new Point(bbox.BackWest, bbox.South));
        PointF pointF2 = this.Project(new Point(bbox.BackEast, bbox.North));
        // If the west edge projects east of the east edge, the box wraps the seam, so the full map
        // width is used.
        if ((double) pointF1.X > (double) pointF2.X)
          return new RectF(-20037.51f, pointF2.Y, 20037.51f, pointF1.Y);
        return new RectF(pointF1.X, pointF2.Y, pointF2.X, pointF1.Y);
      }
      PointF pointF3 = this.Project(new Point(bbox.West, bbox.South));
      PointF pointF4 = this.Project(new Point(bbox.East, bbox.North));
      if ((double) pointF3.X > (double) pointF4.X)
        return new RectF(-20037.51f, pointF4.Y, 20037.51f, pointF3.Y);
      return new RectF(pointF3.X, pointF4.Y, pointF4.X, pointF3.Y);
    }

    public override float Project(double geoDist, Point referencePoint)
    {
      // Mercator scale grows as 1/cos(latitude). At 60 degrees a ground distance is doubled.
      return (float) (geoDist / System.Math.Cos((double) referencePoint.Y * 1.7453292519943295E-08));
    }

    public override bool CanUnproject(PointF p)
    {
      // Only longitudes more than 180 degrees from the central meridian are rejected.
      if (System.Math.Abs(p.X) > 20037.508993197098)
        return false;
      return true;
    }

    public override Point Unproject(PointF p)
    {
      // x is clamped onto the map edge instead of being rejected.
      if (System.Math.Abs(p.X) > 20037.508993197098)
        p.X = (float) ((double) System.Math.Sign(p.X) * 20037.508993197098);
      // 8983.15 = 1e6·180/20037.509 converts km back to millionths of a degree.
      int longitude = (int) System.Math.Round(p.X * 8983.1525496064167) + this._centralMeridian;
      // Inverse Mercator: φ = atan(sinh(y/R)). Any y gives a finite latitude, which is why
      // CanUnproject checks only x.
      int latitude = (int) System.Math.Round(System.Math.Atan(System.Math.Sinh((double) (p.Y / 6378.137f))) * 57295779.513082327);
      // Adding the central meridian can push the longitude out of range, so it is wrapped back.
      while (longitude < -180000000)
        longitude += 360000000;
      while (longitude > 180000000)
        longitude -= 360000000;
      return new Point(longitude, latitude);
    }

    public override BoundingBox Unproject(RectF rect)
    {
      // Bottom-left gives the south-west corner and top-right the north-east corner, which fixes
      // the latitude range.
      Point bottomLeft = this.Unproject(new PointF(rect.Left, rect.Bottom));
      Point topRight = this.Unproject(new PointF(rect.Right, rect.Top));
      // A rectangle spanning the whole map width yields a box covering all longitudes.
      if ((double) rect.Left <= -20037.508993197098 && (double) rect.Right >= 20037.508993197098)
        return new BoundingBox(-180000000, bottomLeft.Y, 180000000, topRight.Y, 0, 360000000);
      // Reversed corner longitudes that straddle zero give a wrap-around box. Any other reversal
      // is widened to all longitudes.
      if (topRight.X < bottomLeft.X)
      {
        // For example, bottomLeft.X = 170000000 and topRight.X = -170000000 give a box running
        // east from 170 degrees across 180 to -170.
        if (topRight.X < 0 && bottomLeft.X > 0)
          return new BoundingBox(bottomLeft.X, bottomLeft.Y, topRight.X, topRight.Y);
        return new BoundingBox(-180000000, bottomLeft.Y, 180000000, topRight.Y, 0, 360000000);
      }
      return new BoundingBox(bottomLeft.X, bottomLeft.Y, topRight.X, topRight.Y);
    }

    public override double Unproject(float logicalDist, Point referencePoint)
    {
      // Inverse of the distance scaling in Project. The same latitude must be supplied for the
      // round trip to match.
      return (double) logicalDist * System.Math.Cos((double) referencePoint.Y * 1.7453292519943295E-08);
    }

    public override IProjectionFactory Factory
    {
      get
      {
        return (IProjectionFactory) new MercatorProjectionFactory();
      }
    }

    public override int GetParamValue(int index)
    {
      switch (index)
      {
        case 0:
          return this._centralMeridian;
        default:
          throw new IndexOutOfRangeException();
      }
    }

    public override SymeLor.GeoMarketing.Shared.RectF PreviewBox
    {
      get
      {
        // The cut meridian sits 180 degrees from the centre, so Value is the map's half-width of
        // about 20037.509 km.
        float Value = System.Math.Abs(this.Project(new Point(this._cutMeridian, 0)).X);
        // The preview covers the full map width around the equator, and MakeSquare then squares it
        // off.
        return this.MakeSquare(new SymeLor.GeoMarketing.Shared.RectF(-Value, 0.0f, Value, 0.0f));
      }
    }

    public override Point UndistortedCenter
    {
      get
      {
        // Mercator scale is 1 on the equator, so the central meridian at latitude zero is the
        // undistorted point.
        return new Point(this._centralMeridian, 0);
      }
    }
  }
}
