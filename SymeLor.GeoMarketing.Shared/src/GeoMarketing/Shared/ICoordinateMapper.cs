/*
 * Converts points, point arrays, multipolygons and rectangles between a source coordinate system
 * and a viewport in both directions. It also builds viewport polygons for an ellipse or a rounded
 * rectangle given in source coordinates.
 */
namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Maps points between two coordinate systems
    /// </summary>
    public interface ICoordinateMapper
    {
        System.Drawing.PointF ToViewport(System.Drawing.PointF p);
        System.Drawing.PointF[] ToViewport(System.Drawing.PointF[] p);
        /// <summary>
        /// Returns nothing, so the converted coordinates can only come back through the
        /// multipolygon passed in.
        /// </summary>
        void ToViewport(MultiPolygonF mp);
        RectF ToViewport(RectF r);

        System.Drawing.PointF ToSource(System.Drawing.PointF p);
        System.Drawing.PointF[] ToSource(System.Drawing.PointF[] p);
        void ToSource(MultiPolygonF mp);
        RectF ToSource(RectF r);

        System.Drawing.PointF[] GetViewportEllipsePolygon(RectF rEllipse);
        System.Drawing.PointF[] GetViewportRoundRectPolygon(RectF rRoundRect, float roundRadius);
    
    }
    
}
