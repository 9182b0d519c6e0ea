/*
 * Keeps an open line of points on the layout. Points in layout coordinates are read and written
 * for ordinary elements. Points in projected float space are used for object-layer elements, and
 * the projection turns them back into stored integer points. Each accessor checks
 * IsObjectLayerElement and does nothing, or returns an empty array or false, for the other kind of
 * element. The line is stored as given, with no closing point added. Hit tests ask whether a point
 * lies on the line, not inside an area.
 */
using System.Web;
using System.Drawing;
using System.Drawing.Drawing2D;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    #region CLASS Polyline

    public class PolylineElement : LayoutElement
    {
        #region PROPERTIES
        // coordinates of points in mm for the current paper size
        public override Point[] Points
        {
            get
            {
                if (!this.IsObjectLayerElement)
                    return (InternalLayoutElement as IPolylineElement).Points;
                else
                    return new Point[0];
            }
        }

        public override PointF[] GetProjectedPoints(Projection projection)
        {
            if (IsObjectLayerElement)
            {
                Point[] present = (InternalLayoutElement as IPolylineElement).Points;
                PointF[] proj = projection.Project(present, null);
                return proj;
            }
            else
                return new PointF[0];
        }

        /// <summary>
        /// A line of fewer than two points is ignored without a message, and the stored points stay
        /// as they were.
        /// </summary>
        public override void SetPoints(Point[] points)
        {
            if (!this.IsObjectLayerElement)
            {
                // set new coordinates
                if (points.Length < 2)
                {
                    // no polyline => set nothing
                    return;
                }

                (InternalLayoutElement as IPolylineElement).Points = points;
            }
        }

        /// <summary>
        /// The float points are turned back through the projection before they are stored. An input
        /// of fewer than two points leaves the element unchanged.
        /// </summary>
        public override void SetPoints(PointF[] points, Projection projection)
        {
            // set new coordinates
            if (this.IsObjectLayerElement)
            {
                if (points.Length < 2)
                {
                    // no polyline => set nothing
                    return;
                }

                Point[] newPoints = projection.Unproject(points, null);
                (InternalLayoutElement as IPolylineElement).Points = newPoints;
            }
        }
        #endregion

        #region METHODS
        /// <summary>
        /// A hit means the point is on the line as PointOnPolylineL measures it. The segment index
        /// it returns through ret is not used.
        /// </summary>
        public override bool IsPointInside(Point p)
        {
            if (!this.IsObjectLayerElement)
            {
                // found pos on polyline?
                int ret;
                return Tools.PointOnPolylineL(p, this.Points, false, out ret);
            }
            else
                return false;
        }

        public override bool IsPointInside(PointF p, Projection projection)
        {
            if (this.IsObjectLayerElement)
            {
                // found pos on polyline?
                int ret;
                return Tools.PointOnPolylineL(p, this.GetProjectedPoints(projection), false, out ret);
            }
            else
                return false;
        }
        #endregion

        #region CONSTRUCTORS
        internal PolylineElement(IPolylineElement ipe, ProjectResource resource)
            : base(ipe, resource)
        {
            InitType (RgLayoutElementType.Polyline); 
        }
        #endregion

        /// <summary>
        /// Accepts only rectangles whose Top is at least their Bottom, which means the vertical
        /// axis grows upward. Both x edges must lie in 0..Section.Width, and both y edges in
        /// FooterMargin..Height-HeaderMargin. For example, with Width 2100, Height 2970,
        /// HeaderMargin 100 and FooterMargin 50, the edges must have x in 0..2100 and y in
        /// 50..2870.
        /// </summary>
        internal override bool CheckRectangle(RECTANGLE r)
        {
            if (r.Left > r.Right || r.Bottom > r.Top)
                return false;
            else
            {
                int w = Section.Width;
                int h = Section.Height - Section.HeaderMargin;
                int f = Section.FooterMargin;

                return r.Left >= 0 && r.Left <= w &&
                    r.Right >= 0 && r.Right <= w &&
                    r.Top >= f && r.Top <= h &&
                    r.Bottom >= f && r.Bottom <= h;
            }
        }

        #region rearrange on layout size change
        /// <summary>
        /// The rearranged points go back through SetPoints, so its two-point minimum and its
        /// object-layer check still hold.
        /// </summary>
        internal override void ReArrange_LayoutSizeChanged(Size size, Point centerOld, Point centerNew, double dScale)
        {
            SetPoints(Layout.ReArrange(Points, centerOld, centerNew, dScale));
        }
        #endregion

    }
    #endregion
}
