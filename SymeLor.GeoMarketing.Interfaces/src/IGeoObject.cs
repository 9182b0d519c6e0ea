using System.Drawing;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// Basic interface for geoobject interaction (Point2D, Polygon...)
    /// </summary>
    public interface IGeoObject
    {
        /// <summary>
        /// Coordinates by part and then by vertex. The overloads return all parts, one part, or one
        /// point.
        /// </summary>
        Point[][] GetCoords();
        Point[] GetCoords(int part);
        Point GetCoords(int part, int vertex);
        /// <summary>
        /// Valid part indices run from 0 to PartCount - 1.
        /// </summary>
        int PartCount { get; }
        /// <summary>
        /// Centroid can be set as well as read.
        /// </summary>
        Point Centroid { get; set; }
    }
}
