using System;
using System.Web;
using System.Drawing;
using System.Drawing.Drawing2D;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    #region CLASS Polygon

    /// <summary>
    /// Polygon in paper coordinates or, for object-layer elements, in map coordinates through a
    /// projection.
    /// </summary>
    public class PolygonElement : LayoutElement
    {

        #region PROPERTIES
        // coordinates of points in mm for the current paper size
        public override Point[] Points
        {
            get
            {
                // Object-layer polygons return no paper points. Use GetProjectedPoints for them.
                if (!this.IsObjectLayerElement)
                    return (InternalLayoutElement as IPolygonElement).Points;
                else
                    return new Point[0];
            }
        }

        /// <summary>
        /// Only object-layer polygons have map coordinates. Paper polygons return an empty array.
        /// </summary>
        public override PointF[] GetProjectedPoints(Projection projection)
        {
            if (IsObjectLayerElement)
            {
                Point[] present = (InternalLayoutElement as IPolygonElement).Points;
                PointF[] proj = projection.Project(present, null);
                return proj;
            }
            else
                return new PointF[0];
        }

        public override void SetPoints(Point[] points)
        {
            // set new coordinates
            if (!this.IsObjectLayerElement)
            {
                // Fewer than 3 points are ignored and the stored shape is kept.
                if (points.Length < 3)
                {
                    // no polygon => set nothing
                    return;
                }

                // polygon must be closed => add first point at the end or correct last point
                if (points[0] != points[points.Length - 1])
                {
                    // copy array and add point
                    Point[] newpoints = new Point[points.Length + 1];
                    points.CopyTo(newpoints, 0);
                    newpoints[newpoints.Length - 1] = newpoints[0];	// close polygon with first point

                    (InternalLayoutElement as IPolygonElement).Points = newpoints;
                }
                else
                    (InternalLayoutElement as IPolygonElement).Points = points;
            }
        }

        public override void SetPoints(PointF[] points, Projection projection)
        {
            // set new coordinates
            if (IsObjectLayerElement)
            {
                // Fewer than 3 points are ignored.
                if (points.Length < 3)
                {
                    // no polygon => set nothing
                    return;
                }

                // polygon must be closed => add first point at the end or correct last point
                if (points[0] != points[points.Length - 1])
                {
                    // copy array and add point
                    PointF[] floatpoints = new PointF[points.Length + 1];
                    points.CopyTo(floatpoints, 0);
                    floatpoints[floatpoints.Length - 1] = floatpoints[0];	// close polygon with first point

                    Point[] intpoints = projection.Unproject(floatpoints, null);
                    (InternalLayoutElement as IPolygonElement).Points = intpoints;
                    return;
                }

                Point[] newPoints = projection.Unproject(points, null);
                (InternalLayoutElement as IPolygonElement).Points = newPoints;
            }
        }

        #endregion

        #region METHODS
        /// <summary>
        /// Only paper-space polygons can be hit here.
        /// </summary>
        public override bool IsPointInside(Point p)
        {
            if (!this.IsObjectLayerElement)
            {
                // p inside polygon defined in points?
                return (Tools.PointInPolygon(p, this.Points) ? true : false);
            }
            else
                return false;
        }

        public override bool IsPointInside(PointF p, Projection projection)
        {
            if (this.IsObjectLayerElement)
            {
                // p inside polygon defined in points?
                return (Tools.PointInPolygon(p, this.GetProjectedPoints(projection)) ? true : false);
            }
            else
                return false;
        }
        #endregion

        #region CONSTRUCTORS
        internal PolygonElement(IPolygonElement ipe, ProjectResource resource)
            : base(ipe, resource)
        {
            InitType(RgLayoutElementType.Polygon); 
        }

        #endregion

        #region rearrange on layout size change
        /// <summary>
        /// Scales the points about the old and new centres. Results with fewer than 3 points are
        /// dropped by SetPoints.
        /// </summary>
        internal override void ReArrange_LayoutSizeChanged(Size size, Point centerOld, Point centerNew, double dScale)
        {
            SetPoints(Layout.ReArrange(Points, centerOld, centerNew, dScale));
        }
        #endregion

    }
    #endregion
}
