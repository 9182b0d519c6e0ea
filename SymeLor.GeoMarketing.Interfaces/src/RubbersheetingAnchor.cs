using System.Drawing;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// Connects a geographic position with a position within an image.
    /// </summary>
    public struct RubbersheetingAnchor
    {
        /// <summary>
        /// Geographic anchor in integer map coordinates. The image anchor stays fractional so
        /// sub-pixel positions survive.
        /// </summary>
        public Point GeoAnchor;
        public PointF ImageAnchor;

        public RubbersheetingAnchor(Point geoAnchor, PointF imageAnchor)
        {
            GeoAnchor = geoAnchor;
            ImageAnchor = imageAnchor;
        }
    }
}
