/*
 * Describes an ellipse on the layout by a polygon that follows its bounding rectangle, which is
 * how hit tests and group shapes handle the curve. For elements in layout coordinates, Points
 * builds that polygon from Rectangle. For elements on an object layer, GetProjectedPoints builds
 * it from the rectangle after projection. Each of the two returns an empty array for the other
 * kind of element.
 */
using System.Web;
using System.Drawing;
using System.Drawing.Drawing2D;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    #region CLASS Ellipse

    public class EllipseElement : LayoutElement
    {
        #region PROPERTIES
        public override Point[] Points
        {
            get
            {
                if (!this.IsObjectLayerElement)
                {
                    // The float vertices become integers by a cast, which truncates toward zero,
                    // so 12.9 becomes 12 and -3.7 becomes -3.
                    PointF[] points = ApiTools.GetEllipsePolygon(Rectangle);
                    Point[] ret = new Point[points.Length];
                    for (int i = 0; i < ret.Length; i++)
                    {
                        ret[i].X = (int)points[i].X;
                        ret[i].Y = (int)points[i].Y;
                    }
                    return ret;
                }
                else
                    return new Point[0];
            }
        }
        public override PointF[] GetProjectedPoints(Projection projection)
        {
            if (IsObjectLayerElement)
            {
                // The polygon is built from the projected rectangle, so the curve is sampled in
                // projected space and the stored rectangle is not transformed point by point.
                PointF[] points = ApiTools.GetEllipsePolygonF(GetProjectedRectangle(projection));
                return points;
            }
            else
                return new PointF[0];
        }
        #endregion

        #region CONSTRUCTORS
        internal EllipseElement(IEllipseElement ile, ProjectResource resource)
            :
            base(ile, resource)
        {
            InitType(RgLayoutElementType.Ellipse); 
        }
        #endregion
    }
    #endregion
}
