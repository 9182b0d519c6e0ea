using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Shared.WinTypes;
using SymeLor.GeoMarketing.Interfaces.Editor;

namespace SymeLor.GeoMarketing.EditorApi
{
    /// <summary>
    /// Implements the snapping mechanism.
    /// </summary>
    internal interface IPointSnapper
    {
        /// <summary>
        /// Supplies a snap point description for a specified location.
        /// </summary>
        /// <param name="mousePosition">The location.</param>
        /// <returns>The snap point description.</returns>
        SnapPointDescription? GetSnapPoint(Point mousePosition);

        /// <summary>
        /// The search distance.
        /// </summary>
        int SnapDistance { get; set; }

        /// <summary>
        /// Supplies the array of paths between two points.
        /// </summary>
        /// <param name="geoStartPoint">The start point.</param>
        /// <param name="pixelEndPoint">The end point.</param>
        /// <returns>The path.</returns>
        SnapPath[] GetSnapPaths(Point geoStartPoint, Point pixelEndPoint);
    }

    /// <summary>
    /// The snapping correction mode.
    /// </summary>
    public enum LongSegmentCorrectionMode
    {
        /// <summary>
        /// Loxodrome correction mode.
        /// </summary>
        Loxodrome,
        /// <summary>
        /// Orthodrome correction mode.
        /// </summary>
        Orthodrome
    }

    /// <summary>
    /// The change type for the snapped point during drawing.
    /// </summary>
    internal enum SnapChangeType
    {
        /// <summary>
        /// No change.
        /// </summary>
        NoChange,
        /// <summary>
        /// From snapped to unsnapped point.
        /// </summary>
        FromSnappedToUnsnapped,
        /// <summary>
        /// From unsnapped to snapped point.
        /// </summary>
        FromUnsnappedToSnapped,
        /// <summary>
        /// Between two snapped points.
        /// </summary>
        FromSnappedToSnapped,
        // Other versions' names of these values, which callers in this code use:
        None = NoChange
    }

    /// <summary>
    /// The snapped path structure.
    /// </summary>
    internal struct SnapPath
    {
        /// <summary>
        /// GeoPath and PixelPath describe the same path, one in geo coordinates and one in screen
        /// pixels; the callbacks below convert between the two with TransformPixelToGeo and
        /// TransformGeoToPixel.
        /// </summary>
        public Point[] GeoPath;
        public Point[] PixelPath;
        /// <summary>
        /// Length is kept with each path so the paths returned by GetSnapPaths can be compared
        /// without measuring them again.
        /// </summary>
        public double Length;
        /// <summary>
        /// The point where the path ends, given as a snap description, so drawing can carry on from
        /// that point as the next start.
        /// </summary>
        public SnapPointDescription PathEndPoint;
    }
    
    /// <summary>
    /// Encloses operations needed during shape drawing.
    /// </summary>
    internal interface IRubberBandToolsCallbacks
    {
        /// <summary>
        /// Gets the map coordinate mapper.
        /// </summary>
        /// <returns>The mapper.</returns>
        ICoordinateMapper GetCoordinateMapper();

        /// <summary>
        /// Gets the client rectangle.
        /// </summary>
        /// <returns>The client rectangle.</returns>
        RectF GetClipRectangle();

        /// <summary>
        /// Gets the map control.
        /// </summary>
        /// <returns>The map control.</returns>
        Control GetControl();

        /// <summary>
        /// Redraws based on the new mouse position.
        /// </summary>
        /// <param name="MousePosition">The new position.</param>
        /// <returns>Whether the redraw was successful.</returns>
        bool MousePositionChanged(Point MousePosition);

        /// <summary>
        /// Verifies if a pixel point can be transformed in geo coordinates.
        /// </summary>
        /// <param name="pixelPoint">The point.</param>
        /// <returns>True if it can.</returns>
        bool IsGeoPositionValid(Point pixelPoint);

        /// <summary>
        /// Zoom in or out.
        /// </summary>
        /// <param name="zoomIn">True if zoom in.</param>
        void ChangeMapZoom(bool zoomIn);

        /// <summary>
        /// Transform a point from pixel coordinates to Geo Coordinates.
        /// </summary>
        /// <param name="pixelPoint">The point in pixel coordinates</param>
        /// <returns>The point in geo coordinates.</returns>
        Point TransformPixelToGeo(Point pixelPoint);

        /// <summary>
        /// Transform a point from geo coordinates to pixel coordinates.
        /// </summary>
        /// <param name="geoPoint">The point in geo coordinates.</param>
        /// <returns>The point in pixel coordinates.</returns>
        Point TransformGeoToPixel(Point geoPoint);

        /// <summary>
        /// Shift map by a predefined constant.
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        void ShiftMapCentralPoint(int x, int y);

        /// <summary>
        /// This method is used to allow snapping and splitting in RubberBand mouse capturing methods (when using loop).
        /// </summary>
        /// <param name="blocked">offscreen drawing is blocked so treat snapping specially.</param>
        void MessageLoopBlocked(bool blocked);

        /// <summary>
        /// Operates with mouse messages in RubberBand captured methods (they have a message loop in which snapping is needed).
        /// </summary>
        /// <param name="msg">the next message.</param>
        void SendMouseMessageFromBlockedLoop(MSG msg);

        /// <summary>
        /// Pans (shifts the map, keeping the same zoom).
        /// </summary>
        /// <param name="clickPoint">Geo position of the CLICKED point.</param>
        void Pan(Point clickPoint);

        /// <summary>
        /// Verifies whether a snapped path can be drawn between two snap points.
        /// </summary>
        /// <param name="spdFirst">The first point.</param>
        /// <param name="spdCurrent">The end point.</param>
        /// <returns>True if it can be drawn.</returns>
        bool CanSplitObject(SnapPointDescription? spdFirst, SnapPointDescription? spdCurrent);
    }
}
