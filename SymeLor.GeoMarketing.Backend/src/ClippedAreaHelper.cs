/*
 * Clips a stream of points against an axis-aligned rectangle and measures what is left, either as
 * the area of a polygon or as the length of a polyline. Each point enters through PushPoint and
 * passes through four edge stages in order: left, top, right and bottom. Each stage keeps the
 * inside part of every segment, adds crossing points where a segment meets its edge, and forwards
 * the result to the next stage. The last stage, PushPointArea, passes points to the optional
 * output delegate and adds each segment's shoelace term or length to a running total. Every stage
 * keeps its own first and previous point, with NaN meaning none yet. Init sets the rectangle and
 * clears this state, and Finish closes the rings in area mode, returns the absolute total and
 * resets for the next shape.
 */
using System;

using SymeLor.GeoMarketing.Shared;
using System.Drawing;

namespace SymeLor.GeoMarketing.Backend
{
    class ClippedAreaHelper
    {
        /// <summary>
        /// When true, the total is a signed polygon area and clipped runs stay connected along the
        /// edges; when false, the total is a polyline length and leaving the rectangle breaks the
        /// run.
        /// </summary>
        bool _calcArea;
        /// <summary>
        /// Inside means Left &lt;= X &lt;= Right and Bottom &lt;= Y &lt;= Top, because Init swaps
        /// the values so that Top is the larger Y.
        /// </summary>
        RectF _clipRect;

        /// <summary>
        /// For each stage, the first point received is kept so Finish can close the ring, and the
        /// last one received starts the next segment; a NaN coordinate marks either of them as
        /// unset.
        /// </summary>
        PointF _firstPointForLeft;
        PointF _prevPointForLeft;

        PointF _firstPointForTop;
        PointF _prevPointForTop;

        PointF _firstPointForRight;
        PointF _prevPointForRight;

        PointF _firstPointForBottom;
        PointF _prevPointForBottom;

        PointF _firstPointForArea;
        PointF _prevPointForArea;

        /// <summary>
        /// Holds the sum of signed area terms in area mode or the sum of segment lengths otherwise;
        /// Init and Finish set it back to 0.
        /// </summary>
        double _areaLength;

        /// <summary>
        /// Optional callback that receives points in clipped order from the last stage.
        /// </summary>
        ClippedAreaPipelineOutput _outputDelegate;

        public ClippedAreaHelper(bool calcArea, ClippedAreaPipelineOutput outputDelegate)
        {
            _calcArea = calcArea;
            _outputDelegate = outputDelegate;
            Init(new RectF(float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity));
        }

        public void Init(RectF clipRect)
        {
            _clipRect = clipRect;

            // Y grows upward here: the top stage keeps Y <= Top and the bottom stage keeps Y >=
            // Bottom. For example, Top 0 and Bottom 10 are swapped to Top 10 and Bottom 0, and the
            // band from 0 to 10 is kept.
            if (_clipRect.Top < _clipRect.Bottom)
            {
                _clipRect.Top = clipRect.Bottom;
                _clipRect.Bottom = clipRect.Top;
            }

            // With every point set to NaN, the next pushed point starts a fresh run in every
            // stage.
            _prevPointForLeft = new PointF(float.NaN, float.NaN);
            _prevPointForTop = new PointF(float.NaN, float.NaN);
            _prevPointForRight = new PointF(float.NaN, float.NaN);
            _prevPointForBottom = new PointF(float.NaN, float.NaN);
            _prevPointForArea = new PointF(float.NaN, float.NaN);

            _firstPointForLeft = new PointF(float.NaN, float.NaN);
            _firstPointForTop = new PointF(float.NaN, float.NaN);
            _firstPointForRight = new PointF(float.NaN, float.NaN);
            _firstPointForBottom = new PointF(float.NaN, float.NaN);
            _firstPointForArea = new PointF(float.NaN, float.NaN);

            _areaLength = 0;
        }

        public void PushPoint(PointF point)
        {
            PushPointLeft(point);
        }

        public float Finish()
        {
            // Each stage's closing edge runs from its last point back to its first. Stages are
            // closed in chain order, so points that an earlier stage emits while closing reach the
            // later stages before those are closed. A stage that never received a point still
            // holds NaN and is skipped.
            if (_calcArea)
            {
                if (!float.IsNaN(_firstPointForLeft.X))
                    PushPointLeft(_firstPointForLeft);
                if (!float.IsNaN(_firstPointForTop.X))
                    PushPointTop(_firstPointForTop);
                if (!float.IsNaN(_firstPointForRight.X))
                    PushPointRight(_firstPointForRight);
                if (!float.IsNaN(_firstPointForBottom.X))
                    PushPointBottom(_firstPointForBottom);
                if (!float.IsNaN(_firstPointForArea.X))
                    PushPointArea(_firstPointForArea);
            }

            _prevPointForLeft = new PointF(float.NaN, float.NaN);
            _prevPointForTop = new PointF(float.NaN, float.NaN);
            _prevPointForRight = new PointF(float.NaN, float.NaN);
            _prevPointForBottom = new PointF(float.NaN, float.NaN);
            _prevPointForArea = new PointF(float.NaN, float.NaN);
            _firstPointForLeft = new PointF(float.NaN, float.NaN);
            _firstPointForTop = new PointF(float.NaN, float.NaN);
            _firstPointForRight = new PointF(float.NaN, float.NaN);
            _firstPointForBottom = new PointF(float.NaN, float.NaN);
            _firstPointForArea = new PointF(float.NaN, float.NaN);
                        
            // Abs makes the area independent of whether the ring runs clockwise or
            // counterclockwise.
            float ret = (float)Math.Abs(_areaLength);
            
            _areaLength = 0;

            return ret;
        }

        private void PushPointLeft(PointF point)
        {
            if (float.IsNaN(_firstPointForLeft.X))
                _firstPointForLeft = point;

            // The first point of a run has no segment yet, so it is only stored.
            if (float.IsNaN(_prevPointForLeft.X))
            {
                _prevPointForLeft = point;
                return;
            }

            // A repeated point is dropped. This means forwarding a point that the next stage
            // already holds as its previous point has no effect, which the inside-to-inside
            // branches rely on.
            if (point == _prevPointForLeft)
                return;

            // Outside means X < Left. Going from outside to inside forwards the crossing point and
            // the new point; going from outside to outside forwards nothing.
            if (_prevPointForLeft.X < _clipRect.Left)
            {
                if (point.X >= _clipRect.Left)
                {
                    // Linear interpolation along the segment: prev (-2,0), point (2,4) and Left 0
                    // give slope 1 and the crossing (0,2). The two X values differ here because
                    // one lies left of Left and the other does not.
                    PointF cutPoint = new PointF(_clipRect.Left, (float)(_prevPointForLeft.Y + ((point.Y - _prevPointForLeft.Y) / (point.X - _prevPointForLeft.X))
                        * (_clipRect.Left - _prevPointForLeft.X)));

                    PushPointTop(cutPoint);
                    PushPointTop(point);
                }
            }
            else
            {
                if (point.X >= _clipRect.Left)
                {
                    PushPointTop(_prevPointForLeft);
                    PushPointTop(point);
                }
                else
                {
                    // Going from inside to outside forwards the segment only up to the crossing
                    // point.
                    PushPointTop(_prevPointForLeft);
                    
                    PointF cutPoint = new PointF(_clipRect.Left, (float)(_prevPointForLeft.Y + ((point.Y - _prevPointForLeft.Y) / (point.X - _prevPointForLeft.X))
                        * (_clipRect.Left - _prevPointForLeft.X)));

                    PushPointTop(cutPoint);

                    // In polyline mode, clearing the later stages' previous points makes the next
                    // re-entry start a disconnected run, so the stretch outside is neither
                    // measured nor output. In area mode the run stays connected, so the edge
                    // becomes part of the polygon.
                    if (!_calcArea)
                        _prevPointForTop = _prevPointForRight = _prevPointForBottom = _prevPointForArea = new PointF(float.NaN, float.NaN);
                }
            }

            // The raw input point is stored, not the crossing, so the next segment starts from the
            // true position.
            _prevPointForLeft = point;
        }

        private void PushPointTop(PointF point)
        {
            if (float.IsNaN(_firstPointForTop.Y))
                _firstPointForTop = point;

            if (float.IsNaN(_prevPointForTop.Y))
            {
                _prevPointForTop = point;
                return;
            }

            if (point == _prevPointForTop)
                return;

            // Uses the left-stage scheme with Y > Top as outside; the crossing solves for X at Y =
            // Top.
            if (_prevPointForTop.Y > _clipRect.Top)
            {
                if (point.Y <= _clipRect.Top)
                {
                    PointF cutPoint = new PointF((float)(_prevPointForTop.X + ((point.X - _prevPointForTop.X) / (point.Y - _prevPointForTop.Y))
                        * (_clipRect.Top - _prevPointForTop.Y)), _clipRect.Top);

                    PushPointRight(cutPoint);
                    PushPointRight(point);
                }
            }
            else
            {
                if (point.Y <= _clipRect.Top)
                {
                    PushPointRight(_prevPointForTop);
                    PushPointRight(point);
                }
                else
                {
                    PushPointRight(_prevPointForTop);

                    PointF cutPoint = new PointF((float)(_prevPointForTop.X + ((point.X - _prevPointForTop.X) / (point.Y - _prevPointForTop.Y))
                        * (_clipRect.Top - _prevPointForTop.Y)), _clipRect.Top);

                    PushPointRight(cutPoint);

                    if (!_calcArea)
                        _prevPointForRight = _prevPointForBottom = _prevPointForArea = new PointF(float.NaN, float.NaN);
                }
            }

            _prevPointForTop = point;
        }

        private void PushPointRight(PointF point)
        {
            if (float.IsNaN(_firstPointForRight.X))
                _firstPointForRight = point;

            if (float.IsNaN(_prevPointForRight.X))
            {
                _prevPointForRight = point;
                return;
            }

            if (point == _prevPointForRight)
                return;

            // Right stage: X > Right counts as outside.
            if (_prevPointForRight.X > _clipRect.Right)
            {
                if (point.X <= _clipRect.Right)
                {
                    PointF cutPoint = new PointF(_clipRect.Right, (float)(_prevPointForRight.Y + ((point.Y - _prevPointForRight.Y) / (point.X - _prevPointForRight.X))
                        * (_clipRect.Right - _prevPointForRight.X)));

                    PushPointBottom(cutPoint);
                    PushPointBottom(point);
                }
            }
            else
            {
                if (point.X <= _clipRect.Right)
                {
                    PushPointBottom(_prevPointForRight);
                    PushPointBottom(point);
                }
                else
                {
                    PushPointBottom(_prevPointForRight);

                    PointF cutPoint = new PointF(_clipRect.Right, (float)(_prevPointForRight.Y + ((point.Y - _prevPointForRight.Y) / (point.X - _prevPointForRight.X))
                        * (_clipRect.Right - _prevPointForRight.X)));

                    PushPointBottom(cutPoint);

                    if (!_calcArea)
                        _prevPointForBottom = _prevPointForArea = new PointF(float.NaN, float.NaN);
                }
            }

            _prevPointForRight = point;
        }

        private void PushPointBottom(PointF point)
        {
            if (float.IsNaN(_firstPointForBottom.Y))
                _firstPointForBottom = point;

            if (float.IsNaN(_prevPointForBottom.Y))
            {
                _prevPointForBottom = point;
                return;
            }

            if (point == _prevPointForBottom)
                return;

            // Bottom stage: Y < Bottom counts as outside.
            if (_prevPointForBottom.Y < _clipRect.Bottom)
            {
                if (point.Y >= _clipRect.Bottom)
                {
                    PointF cutPoint = new PointF((float)(_prevPointForBottom.X + ((point.X - _prevPointForBottom.X) / (point.Y - _prevPointForBottom.Y))
                        * (_clipRect.Bottom - _prevPointForBottom.Y)), _clipRect.Bottom);

                    PushPointArea(cutPoint);
                    PushPointArea(point);
                }
            }
            else
            {
                if (point.Y >= _clipRect.Bottom)
                {
                    PushPointArea(_prevPointForBottom);
                    PushPointArea(point);
                }
                else
                {
                    PushPointArea(_prevPointForBottom);

                    PointF cutPoint = new PointF((float)(_prevPointForBottom.X + ((point.X - _prevPointForBottom.X) / (point.Y - _prevPointForBottom.Y))
                        * (_clipRect.Bottom - _prevPointForBottom.Y)), _clipRect.Bottom);

                    PushPointArea(cutPoint);

                    if (!_calcArea)
                        _prevPointForArea = new PointF(float.NaN, float.NaN);
                }
            }

            _prevPointForBottom = point;
        }

        private void PushPointArea(PointF point)
        {
            if (float.IsNaN(_firstPointForArea.Y))
                _firstPointForArea = point;

            // The delegate is not called for a run's first point, because that point returns here.
            if (float.IsNaN(_prevPointForArea.Y))
            {
                _prevPointForArea = point;
                return;
            }

            if (point == _prevPointForArea)
                return;

            if (_outputDelegate != null)
                _outputDelegate(point);

            if (_calcArea)
            {
                // Shoelace term for the edge from prev to point. For the square
                // (0,0),(1,0),(1,1),(0,1) the edges add 0, 0.5 and 0.5, and the closing edge adds
                // 0, giving 1.
                _areaLength += 0.5 * (_prevPointForArea.X * point.Y - _prevPointForArea.Y * point.X);
            }
            else
            {
                // In length mode each segment adds its Euclidean length; for example, (0,0) to
                // (3,4) adds 5.
                double dx = _prevPointForArea.X - point.X;
                double dy = _prevPointForArea.Y - point.Y;
                _areaLength += Math.Sqrt(dx * dx + dy * dy);
            }

            _prevPointForArea = point;
        }
    }
}
