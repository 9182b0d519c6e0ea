using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.Editor;

namespace SymeLor.GeoMarketing.EditorApi
{
    /// <summary>
    /// Follows the mouse during drawing: asks an IPointSnapper for the snap point and the snap
    /// paths, keeps the current and the previous snap, and shows them on the control in XOR mode
    /// (a circle at the snapped point, the snapped path as a thick line), so drawing the same
    /// feedback again removes it.
    /// </summary>
    internal class DefaultPointSnapper
    {
        private const int SnapCircleRadius = 6;

        private static Color _SnappedPathColor = Color.LightBlue;
        private static int _SnappedPathWidth = 8;

        private IPointSnapper _Snapper;
        private Control _Control;
        private bool _Initialized;
        private bool _SnappingActive = true;
        private SnapPointDescription? _SnappedPoint;
        private SnapPointDescription? _PreviousSnappedPoint;
        private SnapChangeType _SnapChangeType = SnapChangeType.NoChange;
        private SnapPath[] _Paths;
        private int _PathIndex = -1;
        private string _IgnoreLayerKey = "";
        private int _IgnoreObjectIndex = -1;

        public static Color SnappedPathColor
        {
            get { return _SnappedPathColor; }
            set { _SnappedPathColor = value; }
        }

        public static int SnappedPathWidth
        {
            get { return _SnappedPathWidth; }
            set { _SnappedPathWidth = value; }
        }

        public bool Initialized
        {
            get { return _Initialized; }
        }

        public bool IsPointSnapped
        {
            get { return _SnappedPoint.HasValue; }
        }

        public SnapPointDescription? SnappedPoint
        {
            get { return _SnappedPoint; }
        }

        public SnapPointDescription? PreviousSnappedPoint
        {
            get { return _PreviousSnappedPoint; }
        }

        public SnapChangeType SnapChangeType
        {
            get { return _SnapChangeType; }
        }

        public bool IsPathSnapped
        {
            get { return _PathIndex >= 0; }
        }

        public SnapPath? SnappedPath
        {
            get
            {
                if (_PathIndex < 0)
                    return null;
                return _Paths[_PathIndex];
            }
        }

        /// <summary>
        /// Starts snapping on the control and snaps the start position at once.
        /// </summary>
        public void Init(Point mousePosition, IPointSnapper snapper, Control control)
        {
            _Snapper = snapper;
            _Control = control;
            _Initialized = true;
            _SnappedPoint = null;
            _PreviousSnappedPoint = null;
            _Paths = null;
            _PathIndex = -1;
            MouseMove(mousePosition);
        }

        /// <summary>
        /// Snaps the mouse position to a point.
        /// </summary>
        public void MouseMove(Point mousePosition)
        {
            MouseMove(mousePosition, null);
        }

        /// <summary>
        /// Snaps the mouse position to a point and, when a start point is given, to a path along
        /// the snapped objects from the start point to the mouse position.
        /// </summary>
        public void MouseMove(Point mousePosition, Point? geoStartPoint)
        {
            if (!_Initialized)
                return;
            bool wasSnapped = _SnappedPoint.HasValue;
            DrawFeedback();
            _PreviousSnappedPoint = _SnappedPoint;
            _SnappedPoint = null;
            _Paths = null;
            _PathIndex = -1;

            if (_SnappingActive)
            {
                _SnappedPoint = _Snapper.GetSnapPoint(mousePosition);
                if (_SnappedPoint.HasValue && geoStartPoint.HasValue)
                {
                    _Paths = FilterPaths(_Snapper.GetSnapPaths(geoStartPoint.Value, mousePosition));
                    if (_Paths.Length > 0)
                        _PathIndex = 0;
                }
            }

            bool isSnapped = _SnappedPoint.HasValue;
            if (wasSnapped && isSnapped)
                _SnapChangeType = SnapChangeType.FromSnappedToSnapped;
            else if (wasSnapped)
                _SnapChangeType = SnapChangeType.FromSnappedToUnsnapped;
            else if (isSnapped)
                _SnapChangeType = SnapChangeType.FromUnsnappedToSnapped;
            else
                _SnapChangeType = SnapChangeType.NoChange;
            DrawFeedback();
        }

        /// <summary>
        /// Removes the feedback and snaps the position again, as after the map section changed.
        /// </summary>
        public void RestartSnap(Point mousePosition)
        {
            ResetCurrentSnap();
            MouseMove(mousePosition);
        }

        /// <summary>
        /// Removes the feedback and forgets the current snap (and path).
        /// </summary>
        public void ResetCurrentSnap()
        {
            DrawFeedback();
            _SnappedPoint = null;
            _PreviousSnappedPoint = null;
            _Paths = null;
            _PathIndex = -1;
            _SnapChangeType = SnapChangeType.NoChange;
        }

        /// <summary>
        /// Forgets the snapped path after it was taken over; the snapped point stays.
        /// </summary>
        public void ResetCurrentSnapPath()
        {
            DrawPath();
            _Paths = null;
            _PathIndex = -1;
        }

        /// <summary>
        /// Ends snapping and removes the feedback.
        /// </summary>
        public void Reset()
        {
            ResetCurrentSnap();
            _Initialized = false;
            _IgnoreLayerKey = "";
            _IgnoreObjectIndex = -1;
        }

        /// <summary>
        /// Switches snapping off (removing the current snap) or on again.
        /// </summary>
        public void ToggleSnappingActive()
        {
            if (_SnappingActive)
                ResetCurrentSnap();
            _SnappingActive = !_SnappingActive;
        }

        /// <summary>
        /// Shows the next of the snap paths found for the current position.
        /// </summary>
        public void SwitchSnappedPath()
        {
            if (_Paths == null || _Paths.Length < 2)
                return;
            DrawPath();
            _PathIndex = (_PathIndex + 1) % _Paths.Length;
            DrawPath();
        }

        /// <summary>
        /// Paths that run along the given object are not offered.
        /// </summary>
        public void IgnorePathSnappingOn(string layerKey, int objectIndex)
        {
            _IgnoreLayerKey = layerKey;
            _IgnoreObjectIndex = objectIndex;
        }

        /// <summary>
        /// Enlarges (shift key down) or reduces the snap distance within its limits.
        /// </summary>
        public void ChangeSnapDistance(bool increase)
        {
            if (_Snapper == null)
                return;
            int distance = _Snapper.SnapDistance + (increase ? 1 : -1);
            if (distance < Settings.MinSnapDistance)
                distance = Settings.MinSnapDistance;
            if (distance > Settings.MaxSnapDistance)
                distance = Settings.MaxSnapDistance;
            _Snapper.SnapDistance = distance;
        }

        private SnapPath[] FilterPaths(SnapPath[] paths)
        {
            if (paths == null)
                return new SnapPath[0];
            if (_IgnoreObjectIndex < 0)
                return paths;
            System.Collections.Generic.List<SnapPath> result = new System.Collections.Generic.List<SnapPath>();
            foreach (SnapPath path in paths)
            {
                SnapPointDescription end = path.PathEndPoint;
                IProjectMember member = end.Layer as IProjectMember;
                if (member != null && member.Key == _IgnoreLayerKey && end.ObjectIndex == _IgnoreObjectIndex)
                    continue;
                result.Add(path);
            }
            return result.ToArray();
        }

        private void DrawFeedback()
        {
            if (_Control == null || !_SnappedPoint.HasValue)
                return;
            IntPtr hdc = Win.GetDC(_Control.Handle);
            try
            {
                RubberBandTools.DrawSnapCircle(hdc, _SnappedPoint.Value.PixelCoordinates, SnapCircleRadius, 0, 1, Color.Red);
            }
            finally
            {
                Win.ReleaseDC(_Control.Handle, hdc);
            }
            DrawPath();
        }

        private void DrawPath()
        {
            if (_Control == null || _PathIndex < 0)
                return;
            Point[] pixels = _Paths[_PathIndex].PixelPath;
            IntPtr hdc = Win.GetDC(_Control.Handle);
            try
            {
                for (int i = 0; i < pixels.Length - 1; ++i)
                    FeedbackTool.DrawRubberLine(hdc, pixels[i], pixels[i + 1], 0, _SnappedPathWidth, _SnappedPathColor);
            }
            finally
            {
                Win.ReleaseDC(_Control.Handle, hdc);
            }
        }
    }

    /// <summary>
    /// The point snapper for inserting and moving objects: snaps first to the snap layers, then
    /// to all active layers; paths may run along any object.
    /// </summary>
    internal class InsertObjectPointSnapper : IPointSnapper
    {
        private Api.Map _Map;
        private Api.LayoutDisplayContext _DisplayContext;

        public InsertObjectPointSnapper(Api.Map map, Api.LayoutDisplayContext ldc)
        {
            _Map = map;
            _DisplayContext = ldc;
        }

        SnapPointDescription? IPointSnapper.GetSnapPoint(Point mousePosition)
        {
            SnapPointDescription? snapPoint = EditorManager.Instance.EditorSession.GetNearestSnapPoint(mousePosition, _DisplayContext.InternalDisplayContext, true, true, Settings.SnapDistance, true);
            if (snapPoint.HasValue)
                return snapPoint;
            if (EditorManager.Instance.EditorSession.SnapLayers.Length == 0)
                return null;
            return EditorManager.Instance.EditorSession.GetNearestSnapPoint(mousePosition, _DisplayContext.InternalDisplayContext, false, false, Settings.SnapDistance, true);
        }

        int IPointSnapper.SnapDistance
        {
            get { return Settings.SnapDistance; }
            set { Settings.SnapDistance = value; }
        }

        SnapPath[] IPointSnapper.GetSnapPaths(Point geoStartPoint, Point pixelEndPoint)
        {
            SnapPathDescription[] pdrv = EditorManager.Instance.EditorSession.GetSnappedPaths(geoStartPoint, pixelEndPoint, _DisplayContext.InternalDisplayContext, false, false, Settings.SnapDistance, true, "", -1);
            if (pdrv == null)
                return new SnapPath[0];
            SnapPath[] descrv = new SnapPath[pdrv.Length];
            for (int i = 0; i < pdrv.Length; i++)
            {
                descrv[i].PixelPath = new Point[pdrv[i].Path.Length];
                descrv[i].GeoPath = new Point[pdrv[i].Path.Length];
                for (int j = 0; j < pdrv[i].Path.Length; j++)
                {
                    descrv[i].PixelPath[j] = _DisplayContext.ToPixel(_Map.GeoToLayout(pdrv[i].Path[j]));
                    descrv[i].GeoPath[j] = pdrv[i].Path[j];
                }
                descrv[i].Length = pdrv[i].PathLength;
                descrv[i].PathEndPoint = pdrv[i].EndPoint;
            }
            return descrv;
        }
    }
}
