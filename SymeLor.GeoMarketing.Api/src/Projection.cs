/*
 * Wraps a projection factory and an optional projection built from integer parameters, and
 * forwards forward and backward point and distance transforms to that projection. A Projection
 * built from a factory alone has no projection until Parameters is set; until then every transform
 * method throws through CheckParameters. Setting Parameters always asks the factory for a new
 * projection, which is also how copies and wrappers of existing projections get their own
 * instance. Static helpers turn a byte code into a hex string and back, and two DrawPreview
 * methods render a world bitmap and a grid of sample points through the projection onto a
 * Graphics.
 */
using System;
using System.Text;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    public class Projection
    {
        public string Name
        {
            get
            {
                return _ProjFactory.Name;
            }
        }

        public ProjectionType ProjectionType
        {
            get
            {
                return _Type;
            }
        }

        public bool IsEquidistant
        {
            get
            {
                return _ProjFactory.IsEquidistant;
            }
        }

        public bool IsEqualarea
        {
            get
            {
                return _ProjFactory.IsEqualarea;
            }
        }

        public bool IsConformal
        {
            get
            {
                return _ProjFactory.IsConformal;
            }
        }

        public bool IsSpherical
        {
            get
            {
                return _ProjFactory.IsSpherical;
            }

        }

        public int ParameterCount
        {
            get
            {
                return _ProjFactory.ParamCount;
            }
        }

        /// <summary>
        /// Reads the four values straight from the factory, so it works before Parameters is set;
        /// the index is passed on without a range check.
        /// </summary>
        public ProjectionParameterDescription GetParameterDescription(int index)
        {
            ProjectionParameterDescription description = new ProjectionParameterDescription();
            description.Name = _ProjFactory.GetParamName(index);
            description.MinValue = _ProjFactory.GetParamMinValue(index);
            description.MaxValue = _ProjFactory.GetParamMaxValue(index);
            description.DefaultValue = _ProjFactory.GetParamDefaultValue(index);
            return description;
        }



        /// <summary>
        /// The getter reads the current values back from the projection rather than keeping the
        /// array that was set.
        /// </summary>
        public int[] Parameters
        {
            get
            {
                // Null here means the parameters have never been set.
                if (_Projection == null)
                    return null;
                return GetProjectionParams(_Projection);
            }
            set
            {
                // A null value is ignored, so once a projection exists it cannot be cleared
                // through this setter.
                if (value != null)
                {
                    _Projection = _ProjFactory.CreateProjection(value);
                }
            }
        }

        // ******************* Forward projection *************************

        public bool CanProject(Point p)
        {
            // Every transform method calls CheckParameters first, so it throws the same
            // application exception when no parameters are defined.
            CheckParameters();
            return _Projection.CanProject(p);
        }

        public PointF Project(Point p)
        {
            CheckParameters();
            return _Projection.Project(p);
        }
        /// <summary>
        /// Both the point array and the destination array are passed on unchanged, along with
        /// whatever the projection returns.
        /// </summary>
        public PointF[] Project(Point[] points, PointF[] destination)
        {
            CheckParameters();
            return _Projection.Project(points, destination);
        }
        /// <summary>
        /// Converts a distance relative to a reference point rather than a single point;
        /// Unproject(float, Point) is the matching reverse call.
        /// </summary>
        public float Project(double geoDistance, Point ReferencePointGeo)
        {
            CheckParameters();

            return _Projection.Project(geoDistance, ReferencePointGeo);
        }

        // **************** Backward projection (unprojection) ********************

        public bool CanUnproject(PointF p)
        {
            CheckParameters();
            return _Projection.CanUnproject(p);
        }

        public Point Unproject(PointF p)
        {
            CheckParameters();

            return _Projection.Unproject(p);
        }
        public Point[] Unproject(PointF[] points, Point[] destination)
        {
            CheckParameters();
            return _Projection.Unproject(points, destination);
        }
        public double Unproject(float logicalDistance, Point ReferencePointGeo)
        {
            CheckParameters();

            return _Projection.Unproject(logicalDistance, ReferencePointGeo);
        }

        // ********************* Misc ************************
        public bool Equals(Projection p)
        {
            // Both sides must have parameters defined, and p must not be null; equality is then
            // left to the wrapped projections.
            CheckParameters();
            p.CheckParameters();

            return _Projection.Equals(p._Projection);
        }
        /// <summary>
        /// The copy shares the factory but gets its own projection, built from the same parameter
        /// values.
        /// </summary>
        public Projection Clone()
        {
            return new Projection(this);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public IProjection InternalProjection
        {
            get
            {
                return _Projection;
            }
        }

        // ************************ internal stuff *********************

        private ProjectionType _Type;
        private IProjectionFactory _ProjFactory;
        private IProjection _Projection = null;

        #region Constructors
        /// <summary>
        /// Setting Parameters goes through the factory, so the copy never shares the source's
        /// projection; a source without parameters yields a copy without parameters, because null
        /// is ignored by the setter.
        /// </summary>
        internal Projection(Projection proj)
        {
            _Type = proj.ProjectionType;
            _ProjFactory = proj._ProjFactory;

            Parameters = proj.Parameters;
        }
        /// <summary>
        /// Wraps an existing projection by reading its parameter values and building a fresh
        /// projection from them through ip's factory.
        /// </summary>
        internal Projection(IProjection ip)
        {
            _Type = RegioApplication.ProjectionTypeFromFactory(ip.Factory);
            _ProjFactory = ip.Factory;

            Parameters = GetProjectionParams(ip);
        }
        /// <summary>
        /// Leaves _Projection null, so callers must set Parameters before any transform or drawing
        /// call.
        /// </summary>
        internal Projection(IProjectionFactory pf)
        {
            _Type = RegioApplication.ProjectionTypeFromFactory(pf);
            _ProjFactory = pf;
        }
        #endregion


        /// <summary>
        /// The parameter count comes from ip's own factory, so the array length always matches that
        /// projection.
        /// </summary>
        internal int[] GetProjectionParams(IProjection ip)
        {
            int param_count = ip.Factory.ParamCount;
            int[] projparams = new int[param_count];
            for (int i = 0; i < param_count; ++i)
            {
                projparams[i] = ip.GetParamValue(i);
            }
            return projparams;
        }
        /// <summary>
        /// The single guard used by the transform and Equals methods.
        /// </summary>
        private void CheckParameters()
        {
            if (_Projection == null)
            {
                throw new RegioApplicationException(ExceptionReason.NoProjectionParametersDefined);
            }
        }


        /// <summary>
        /// Unlike the transform methods this does not call CheckParameters, so parameters must be
        /// set before it is read.
        /// </summary>
        public string Code
        {
            get
            {
                return ToStringCode(_Projection.ProjectionCode);
            }
        }


        #region Byte-String Conversion
        /// <summary>
        /// Converts a byte array to a hexadecimal string code.
        /// </summary>
        /// <param name="byteCode">A byte array.</param>
        /// <returns>The hex-codes representing the byte array.</returns>
        internal static string ToStringCode(byte[] byteCode)
        {
            // find last non-zero entry
            int teil = -1;
            // Scans from the end so trailing zero bytes are left out of the string.
            for (int i = byteCode.Length - 1; i >= 0; --i)
            {
                if (byteCode[i] != 0)
                {
                    teil = i;
                    break;
                }
            }

            // abort if byte array holds only zeros
            if (teil < 0)
                return "";

            StringBuilder sb = new StringBuilder();
            // Each byte becomes two lowercase hex digits up to and including the last non-zero
            // byte; for example, bytes 1a 00 05 00 00 give "1a0005", keeping the inner zero.
            for (int j = 0; j <= teil; ++j)
                sb.Append(String.Format("{0:x2}", byteCode[j]));
            return sb.ToString();
        }

        /// <summary>
        /// Converts a hexcode string to a byte array.
        /// </summary>
        internal static byte[] ToByteCode(string stringCode)
        {
            // The result is always 64 bytes, zero-filled past the end of the input.
            byte[] code = new byte[64];

            // Reads whole digit pairs only: an odd last character is ignored and input longer than
            // 128 characters is cut off, so "1a0005" gives 1a 00 05 followed by 61 zero bytes; a
            // non-hex pair makes Convert.ToByte throw.
            int stringLength = Math.Min(stringCode.Length / 2, code.Length);
            for (int i = 0; i < stringLength; ++i)
                code[i] = Convert.ToByte(stringCode.Substring(2 * i, 2), 16);

            return code;
        }
        #endregion

        /// <summary>
        /// Draws a square preview of the projection's preview box: each pixel is unprojected and
        /// coloured from the world bitmap, then a grid of sample points is projected and dotted on
        /// top. It uses _Projection directly, so parameters must already be set.
        /// </summary>
        public void DrawPreview(System.Drawing.Graphics g, int drawsize)
        {
            LayoutDisplayContext ldc = new LayoutDisplayContext();
            // Maps the projection's preview box onto a drawsize by drawsize pixel square, passing
            // the Graphics DPI ratio along.
            ldc.Init(new RECTANGLE(_Projection.PreviewBox), new RECTANGLE(0, 0, drawsize, drawsize), g.DpiX / g.DpiY);

            System.Drawing.Bitmap bmp = Tools.GetWorldMap();
            Int32 w1 = bmp.Width;
            Int32 h1 = bmp.Height;

            System.Drawing.Bitmap buffer = new System.Drawing.Bitmap(drawsize, drawsize);
            // Pixels that cannot be unprojected are painted black, so the visible area of the
            // projection shows as the coloured region.
            for (int i = 0; i < drawsize; ++i)
            {
                for (int j = 0; j < drawsize; ++j)
                {
                    System.Drawing.Point p1 = ldc.ToLayout(new System.Drawing.Point(i, j));
                    PointF p2 = new PointF(p1.X, p1.Y);
                    if (_Projection.CanUnproject(p2))
                    {
                        Point p3 = _Projection.Unproject(p2);
                        // Linear map from the unprojected X range -1.8e8 to 1.8e8 onto bitmap
                        // columns and from Y 9e7 at the top down to -9e7 onto rows; for example, X
                        // = 0 gives column w1 / 2 and Y = 9e7 gives row 0.
                        int x = (int)(w1 / 3.6e8 * (p3.X + 1.8e8));
                        int y = (int)(h1 / 1.8e8 * (9e7 - p3.Y));
                        // Clamping keeps GetPixel inside the bitmap for points at or past the
                        // range edges, such as X = 1.8e8, which would give column w1.
                        if (x < 0) x = 0;
                        if (x >= w1) x = w1 - 1;
                        if (y < 0) y = 0;
                        if (y >= h1) y = h1 - 1;
                        buffer.SetPixel(i, j, bmp.GetPixel(x, y));
                    }
                    else
                        buffer.SetPixel(i, j, System.Drawing.Color.Black);
                }
            }
            g.DrawImage(buffer, new System.Drawing.Rectangle(0, 0, drawsize, drawsize));
            buffer.Dispose();

            // Half-transparent white, alpha 0x7f, so the grid dots do not hide the map below them.
            System.Drawing.Brush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(0x7f, System.Drawing.Color.White));
            // X starts at -180000000 in steps of 30000000 (12 values) and Y starts at 90000000
            // going down in the same steps (6 values); at each corner 30 points spaced 1000000
            // apart are sampled downward and 30 to the right, so the dots form short grid
            // segments.
            for (int i = -180000000; i < 180000000; i += 30000000)
            {
                for (int j = 90000000; j > -90000000; j -= 30000000)
                {
                    for (int k = 0; k < 30; ++k)
                    {
                        Point p1 = new Point(i, j - 1000000 * k);
                        PointF p2 = _Projection.Project(p1);
                        // Points that project to an infinite coordinate are skipped before
                        // conversion to pixels.
                        if (p2.X != float.PositiveInfinity && p2.X != float.NegativeInfinity && p2.Y != float.PositiveInfinity && p2.Y != float.NegativeInfinity)
                        {
                            System.Drawing.Point p3 = ldc.ToPixel(new System.Drawing.Point((int)p2.X, (int)p2.Y));
                            // Points are drawn only within a margin from -5 to twice the draw
                            // size, as 1x1 rectangles.
                            if (p3.X > -5 && p3.X < (2 * drawsize) && p3.Y > -5 && p3.Y < (2 * drawsize))
                                g.FillRectangle(brush, p3.X, p3.Y, 1, 1);
                        }
                        p1 = new Point(i + 1000000 * k, j);
                        p2 = _Projection.Project(p1);
                        if (p2.X != float.PositiveInfinity && p2.X != float.NegativeInfinity && p2.Y != float.PositiveInfinity && p2.Y != float.NegativeInfinity)
                        {
                            System.Drawing.Point p3 = ldc.ToPixel(new System.Drawing.Point((int)p2.X, (int)p2.Y));
                            if (p3.X > -5 && p3.X < (2 * drawsize) && p3.Y > -5 && p3.Y < (2 * drawsize))
                                g.FillRectangle(brush, p3.X, p3.Y, 1, 1);
                        }
                    }
                }
            }

            brush.Dispose();
        }



        /// <summary>
        /// Same rendering as the square overload, but onto a drawsizex by drawsizey area showing
        /// the caller's bbox instead of the preview box, with the border world bitmap as its
        /// source.
        /// </summary>
        public void DrawPreview(System.Drawing.Graphics g, int drawsizex, int drawsizey, RectF bbox)
        {
            LayoutDisplayContext ldc = new LayoutDisplayContext();
            // Maps bbox onto the drawsizex by drawsizey pixel area, so the aspect of bbox and of
            // the target area can differ.
            ldc.Init(new RECTANGLE(bbox), new RECTANGLE(0, 0, drawsizex, drawsizey), g.DpiX / g.DpiY);

            System.Drawing.Bitmap bmp = Tools.GetBorderWorldMap();
            Int32 w1 = bmp.Width;
            Int32 h1 = bmp.Height;

            System.Drawing.Bitmap buffer = new System.Drawing.Bitmap(drawsizex, drawsizey);
            for (int i = 0; i < drawsizex; ++i)
            {
                for (int j = 0; j < drawsizey; ++j)
                {
                    System.Drawing.Point p1 = ldc.ToLayout(new System.Drawing.Point(i, j));
                    PointF p2 = new PointF(p1.X, p1.Y);
                    if (_Projection.CanUnproject(p2))
                    {
                        Point p3 = _Projection.Unproject(p2);
                        int x = (int)(w1 / 3.6e8 * (p3.X + 1.8e8));
                        int y = (int)(h1 / 1.8e8 * (9e7 - p3.Y));
                        if (x < 0) x = 0;
                        if (x >= w1) x = w1 - 1;
                        if (y < 0) y = 0;
                        if (y >= h1) y = h1 - 1;
                        buffer.SetPixel(i, j, bmp.GetPixel(x, y));
                    }
                    else
                        buffer.SetPixel(i, j, System.Drawing.Color.Black);
                }
            }
            g.DrawImage(buffer, new System.Drawing.Rectangle(0, 0, drawsizex, drawsizey));
            buffer.Dispose();

            // The grid overlay below matches the square overload, with the pixel margin checked
            // against each axis separately.
            System.Drawing.Brush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(0x7f, System.Drawing.Color.White));

            for (int i = -180000000; i < 180000000; i += 30000000)
            {
                for (int j = 90000000; j > -90000000; j -= 30000000)
                {
                    for (int k = 0; k < 30; ++k)
                    {
                        Point p1 = new Point(i, j - 1000000 * k);
                        PointF p2 = _Projection.Project(p1);
                        if (p2.X != float.PositiveInfinity && p2.X != float.NegativeInfinity && p2.Y != float.PositiveInfinity && p2.Y != float.NegativeInfinity)
                        {
                            System.Drawing.Point p3 = ldc.ToPixel(new System.Drawing.Point((int)p2.X, (int)p2.Y));
                            if (p3.X > -5 && p3.X < (2 * drawsizex) && p3.Y > -5 && p3.Y < (2 * drawsizey))
                                g.FillRectangle(brush, p3.X, p3.Y, 1, 1);
                        }
                        p1 = new Point(i + 1000000 * k, j);
                        p2 = _Projection.Project(p1);
                        if (p2.X != float.PositiveInfinity && p2.X != float.NegativeInfinity && p2.Y != float.PositiveInfinity && p2.Y != float.NegativeInfinity)
                        {
                            System.Drawing.Point p3 = ldc.ToPixel(new System.Drawing.Point((int)p2.X, (int)p2.Y));
                            if (p3.X > -5 && p3.X < (2 * drawsizex) && p3.Y > -5 && p3.Y < (2 * drawsizey))
                                g.FillRectangle(brush, p3.X, p3.Y, 1, 1);
                        }
                    }
                }
            }

            brush.Dispose();
        }
    }
}
