/*
 * Runs modal mouse-tracking sessions on a WinForms control. They let the user drag out rectangles,
 * ellipses and rounded rectangles, click out polygons and polylines, and move, stretch, rotate or
 * reshape existing outlines; most results come back in world coordinates. Each session captures
 * the mouse and takes a device context clipped to the clip rectangle. It then polls the thread's
 * message queue itself until a button-up, a finishing click or Escape, drawing feedback with an
 * inverting pen so that drawing an outline a second time erases it. An ICoordinateMapper converts
 * between the pixel positions carried by mouse messages and world points, while the limit
 * rectangle, the UseLimitRectangle switch and the optional check delegates restrict where the
 * cursor may act. Progress goes out through optional callbacks for the live rectangle, the cursor
 * pixel and the polyline length, and the Cancelled flag records whether the latest session ended
 * with Escape.
 */
using System;  
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// World rectangles here keep Top above Bottom: every limit check treats a point as inside when
    /// Left &lt;= X &lt;= Right and Bottom &lt;= Y &lt;= Top, so Top holds the larger Y. Mouse
    /// messages carry client pixels, which each session converts to world points with the mapper's
    /// ToSource before comparing them with the limit. Each tracking method runs synchronously on
    /// the calling thread and reads that thread's queue, so it must be called on the thread that
    /// owns the control.
    /// </summary>
    public class FeedbackTool
    {
        // Members
        private RectF _limitRectangle;
        /// <summary>
        /// World rectangle that each drawing session maps to pixels and selects as the GDI clip
        /// region, so rubber-band drawing cannot spill outside it. MouseScroll instead uses its
        /// values directly as pixels, with Bottom below Top.
        /// </summary>
        private RectF _clipRectangle;
        /// <summary>
        /// Converts between world points and control pixels in both directions. It also turns
        /// ellipses and rounded rectangles into pixel polygons for drawing.
        /// </summary>
        private ICoordinateMapper _CoordinateMapper;

        /// <summary>
        /// GDI pen style used by the rectangle, ellipse and round-rectangle sessions; Init sets it
        /// to PS_SOLID, and the other sessions pass their own fixed styles.
        /// </summary>
        private int _rubberStyle;
        /// <summary>
        /// Pen color for the same three sessions, black after Init; the polygon, polyline, shift,
        /// stretch and rotate sessions use their own fixed colors.
        /// </summary>
        private Color _rubberColor;

        // Delegates

        public delegate bool CheckMousePositionDelegate(
            Point pxlPoint,
            params object[] args);

        /// <summary>
        /// Used only by Shift when UseLimitRectangle is false. It receives the cursor pixel and the
        /// pixel box of the shifted outline, and returning false keeps the outline at its previous
        /// offset.
        /// </summary>
        public delegate bool CheckMousePositionAndBoxDelegate(
            Point pxlPoint,
            RECTANGLE pxlRect,
            params object[] args);

        /// <summary>
        /// Receives two world points truncated to integers. GetPolyline adds up its results for the
        /// length callback, and without it every reported length is 0.
        /// </summary>
        public delegate float GetDistanceDelegate(
            Point pL0,
            Point pL1);

        /// <summary>
        /// Receives the cursor in client pixels after a move is accepted, not the constrained or
        /// world point.
        /// </summary>
        public delegate void CurrentMousePositionChangedDelegate(
            Point pxlPoint);

        public delegate bool CanConvertToGeoPointDelegate(
            PointF pxlPoint);

        /// <summary>
        /// Called with the summed length of the committed segments and the length from the last
        /// vertex to the cursor.
        /// </summary>
        public delegate void PolylineLenghtChangedDelegate(float TotalLenght, 
            float LastSectorLength);

        /// <summary>
        /// Receives shape bounds whose edges have been truncated to integers by the CallRectangle
        /// helpers.
        /// </summary>
        public delegate void RectangleChangeDelegate(RECTANGLE CurrentRect);

        [Obsolete("No longer used")]
        public delegate PointF[] GetEllipsePolygonDelegate(RectF rSource);

        /// <summary>
        /// Must return the rounded-rectangle outline as world points; GetRoundRect and
        /// ModifyRoundRect call it on every move and draw the result through the mapper.
        /// </summary>
        public delegate PointF[] GetRoundRectPolygonDelegate(RectF rSource, float RoundRadius);

        /// <summary>
        /// Changing fires on each accepted move of the rectangle, ellipse, round-rectangle, shift
        /// and stretch sessions with the live bounds. Changed fires once when such a session ends,
        /// with an all-zero rectangle on Escape.
        /// </summary>
        private RectangleChangeDelegate _RectangleChanging = null;
        private RectangleChangeDelegate _RectangleChanged = null;
        private CurrentMousePositionChangedDelegate _CurrentMousePositionChanged = null;
        private CheckMousePositionDelegate _CheckMousePosition = null;
        private CheckMousePositionAndBoxDelegate _CheckMousePositionAndBox = null;
        private GetDistanceDelegate _GetDistance = null;
        private PolylineLenghtChangedDelegate _PolylineLenghtChanged = null;

        /// <summary>
        /// Extra arguments stored with each check delegate and handed back to it on every call.
        /// </summary>
        private Object[] _CheckMousePositionDelegateArgs = null;
        private Object[] _CheckMousePositionAndBoxDelegateArgs = null;

        /// <summary>
        /// Guards Dispose so the timer is disposed only once.
        /// </summary>
        private bool _Disposed = false;
        private bool _Cancelled = false;
        /// <summary>
        /// Defaults to true, so the limit rectangle applies unless it is switched off. The
        /// clip-only constructors never assign the limit field.
        /// </summary>
        private bool _UseLimitRectangle = true;
        System.Windows.Forms.Timer _RespondToSystemTimer = new System.Windows.Forms.Timer();

        // Constructors
        public FeedbackTool(
            RectF LimitRectangle,
            RectF ClipRectangle, 
            ICoordinateMapper mapper)
        {
            // Both rectangles are stored as given: the limit in world units for the bound checks
            // and clamps, and the clip in world units to be mapped to pixels in each session.
            Init(LimitRectangle, ClipRectangle, mapper);
        }

        public FeedbackTool(
            RECTANGLE LimitRectangle,
            RECTANGLE ClipRectangle,
            ICoordinateMapper mapper)
        {
            // The integer rectangles are converted to RectF before being stored, with the same
            // meaning as in the RectF constructor.
            Init(new RectF(LimitRectangle),
                new RectF(ClipRectangle),
                mapper);
        }

        public FeedbackTool(System.Drawing.Rectangle LimitRectangle, System.Drawing.Rectangle ClipRectangle, ICoordinateMapper mapper)
        {
            RectF RectLimit = new RectF();
            RectF RectClip = new RectF();

            RectLimit.Left = LimitRectangle.Left;
            RectLimit.Top = LimitRectangle.Top;
            // System.Drawing.Rectangle grows downward from Top, while RectF here keeps Top as the
            // larger Y, so Bottom is Top minus Height. Example: Top 100 and Height 30 give Bottom
            // 70; Left 10 and Width 50 give Right 60.
            RectLimit.Bottom = LimitRectangle.Top - LimitRectangle.Height;
            RectLimit.Right = LimitRectangle.Left + LimitRectangle.Width;

            RectClip.Left = ClipRectangle.Left;
            RectClip.Top = ClipRectangle.Top;
            RectClip.Bottom = ClipRectangle.Top - ClipRectangle.Height;
            RectClip.Right = ClipRectangle.Left + ClipRectangle.Width;
            Init(RectLimit, RectClip, mapper);
        }

        public FeedbackTool(
            RECTANGLE ClipRectangle,
            ICoordinateMapper mapper)
        {
            // Only the clip rectangle and mapper are set; _limitRectangle keeps its default value
            // while UseLimitRectangle stays true.
            Init(new RectF(ClipRectangle), mapper);
        }

        public FeedbackTool(
            RectF ClipRectangle,
            ICoordinateMapper mapper)
        {
            // Same as the RECTANGLE overload, without the conversion.
            Init(ClipRectangle, mapper);
        }

        /// <summary>
        /// Disposes the timer on the first call; later calls only repeat SuppressFinalize.
        /// </summary>
        public void Dispose()
        {
            if (!_Disposed)
            {
                _RespondToSystemTimer.Dispose();
                _Disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        // Methods
        // Sets the delegates
        public void SetRectangleChangeDelegates(RectangleChangeDelegate delChanging, RectangleChangeDelegate delChanged)
        {
            _RectangleChanging = delChanging;
            _RectangleChanged = delChanged;
        }

        public void SetCurrentMousePositionChangedDelegate(CurrentMousePositionChangedDelegate delCurrentMousePositionChanged)
        {
            _CurrentMousePositionChanged = delCurrentMousePositionChanged;
        }

        /// <summary>
        /// The args array is kept by reference and passed on every position check, so changing its
        /// items later changes what the delegate receives.
        /// </summary>
        public void SetCheckMousePositionDelegate(
            CheckMousePositionDelegate del, params Object[] args)
        {
            _CheckMousePositionDelegateArgs = args;
            _CheckMousePosition = del;
        }

        public void SetCheckMousePositionAndBoxDelegate(
            CheckMousePositionAndBoxDelegate del, params Object[] args)
        {
            // Same storage rule as the single-position check: the array is kept and passed back on
            // each call.
            _CheckMousePositionAndBoxDelegateArgs = args;
            _CheckMousePositionAndBox = del;
        }

        // Properties
        public GetDistanceDelegate GetDistance_Delegate
        {
            get
            {
                return _GetDistance;
            }

            set
            {
                _GetDistance = value;
            }
        }

        /// <summary>
        /// Called with zeros when a GetPolyline session starts, then after every accepted move,
        /// click and backspace.
        /// </summary>
        public PolylineLenghtChangedDelegate PolylineLenghtChanged_Delegate
        {
            get
            {
                return _PolylineLenghtChanged;
            }

            set
            {
                _PolylineLenghtChanged = value;
            }
        }

        /// <summary>
        /// When false, sessions skip the start-point check against the limit and all clamping, and
        /// Shift consults the position-and-box delegate instead. ModifyRoundRect checks the limit
        /// regardless of this switch.
        /// </summary>
        public bool UseLimitRectangle
        {
            set
            {
                _UseLimitRectangle = value;
            }
            get
            {
                return _UseLimitRectangle;
            }
        }

        /// <summary>
        /// Pen style handed to CreatePen by GetRectangle, GetEllipse and GetRoundRect.
        /// </summary>
        public int RubberStyle
        {
            set
            {
                _rubberStyle = value;
            }
            get
            {
                return _rubberStyle;
            }
        }

        public Color RubberColor
        {
            set
            {
                _rubberColor = value;
            }
            get
            {
                return _rubberColor;
            }
        }

        /// <summary>
        /// Set to true whenever Escape ends any tracking method. Each tracking method resets it to
        /// false when it starts, so it reflects the latest call on the same instance.
        /// </summary>
        public bool Cancelled
        {
            get
            {
                return _Cancelled;
            }
        }

        //***********************************************************************************

        //**********************************************************************
        //  Module      :   GetRectangle
        //--------------------------------------------------------------------
        //  Parameters given    :   P1 (System.Drawing.Point)
        //                          P2 (System.Windows.Forms.Control)
        //
        //  Parameters returned :   System.Drawing.Rectangle
        //--------------------------------------------------------------------
        //  Description :   Gets a valid rectangle from the specified 
        //                  control, starting from point P1.
        //                  Tracking is performed until the left mouse 
        //                  button is released (returns a valid rectangle).
        //                  Pressing <Esc> interrupts the whole transaction, 
        //                  therefore the return value is (0,0)-(0,0).
        //**********************************************************************

        // GetRectangle In one point: Tracking the mouse
        public RECTANGLE GetRectangle(
            Point ClickPoint,
            Control control,
            bool Proportional)
        {
            // Edges are truncated toward zero, so 12.8 becomes 12 and -3.7 becomes -3; a cancelled
            // or rejected session still comes back as all zeros.
            RectF r;
            r = GetRectangle(new PointF(ClickPoint.X, ClickPoint.Y), control,
                Proportional);
            return new RECTANGLE((int)r.Left, (int)r.Top, (int)r.Right,
                (int)r.Bottom);
        }
        //***********************************************************************************

        public RectF GetRectangle(
            PointF ClickPoint,
            Control control,
            bool Proportional)
        {
            // Reset first so Cancelled reports only this session, including the early returns
            // below where nothing is tracked.
            _Cancelled = false;
            // Members
            RectF LimitRect = new RectF(_limitRectangle);
            PointF MousePosL = new PointF(ClickPoint.X, ClickPoint.Y);
            // The click is checked in pixels by the position delegate, while the limit test below
            // works in world coordinates.
            PointF MousePosP = _CoordinateMapper.ToViewport(ClickPoint);
            RectF ReturnValue = new RectF();
            WinTypes.MSG Msg = new WinTypes.MSG();

            //1: Check the given parameters. (MousePosG should be inside the LimitRect)
            if (_UseLimitRectangle)
            {
                // The click must lie inside the limit, edges included; otherwise an all-zero
                // rectangle is returned before the mouse is captured and without any callback, and
                // Cancelled stays false.
                if (ClickPoint.X < _limitRectangle.Left || ClickPoint.X > _limitRectangle.Right ||
                    ClickPoint.Y < _limitRectangle.Bottom || ClickPoint.Y > _limitRectangle.Top)
                {
                    return new RectF(0, 0, 0, 0);
                }
            }
            if (!IsMousePositionValid(MousePosP))
            {
                return new RectF(0, 0, 0, 0);
            }

            //2: Capture mouse + set default parameters for the rectangle
            Win.SetCapture(control.Handle);
            ReturnValue.Left = ClickPoint.X;
            ReturnValue.Top = ClickPoint.Y;
            ReturnValue.Right = ClickPoint.X;
            ReturnValue.Bottom = ClickPoint.Y;
            // Before the first move, the tracked rectangle and its outline polygon sit collapsed
            // on the click point.
            PointF[] pPolygon = Tools.RectangleToPolygon(ReturnValue);


            //3: Get the DC, restrict clipping
            Graphics gr = control.CreateGraphics();
            IntPtr hDC = gr.GetHdc();
            RectF ClipRect = _CoordinateMapper.ToViewport(_clipRectangle);
            IntPtr hRgn = Win.CreateRectRgn(
                (int)ClipRect.Left,
                (int)ClipRect.Top,
                (int)ClipRect.Right,
                (int)ClipRect.Bottom);
            Win.SelectClipRgn(hDC, hRgn);

            //4: Start tracking
            while (true)
            {
                // Polls the queue with the remove flag set. Taken messages are never dispatched,
                // so the control's own handlers do not see them during tracking; when the queue is
                // empty the thread sleeps 20 ms before polling again.
                if (Win.PeekMessage(ref Msg, IntPtr.Zero, 0, 0, 1) == 1)
                {
                    switch ((uint)Msg.message)
                    {
                        case (uint)Win.WM_MOUSEMOVE:
                            // Compute new position.
                            PointF MousePosG = WinTools.LParamToPointF(Msg.lParam);
                            PointF OldMousePos = MousePosG;
                            // OldMousePos keeps the pixel value for the validity check and the
                            // cursor callback, while MousePosG becomes the world point used for
                            // the geometry.
                            MousePosG = _CoordinateMapper.ToSource(MousePosG);
                            // Draw a new rectangle (erase the old one)

                            if (!IsMousePositionValid(OldMousePos))
                            {
                                // An invalid cursor pixel is skipped before anything is erased, so
                                // the last accepted outline stays on screen and no callback fires.
                                continue;
                            }

                            // Drawing the previous polygon again with the inverting pen restores
                            // the pixels beneath it, which is how the old outline is erased.
                            DrawRubberLine(hDC, pPolygon, _rubberStyle, _rubberColor, _CoordinateMapper);

                            // Proportional mode yields a square. The larger of the horizontal drag
                            // lineLength and the vertical drag HalfNegativeLineLength sets the
                            // side, and the two signs decide which quadrant around the click the
                            // square occupies.
                            if (Proportional)
                            {
                                int lineLength = (int)(MousePosG.X - ClickPoint.X);
                                int HalfNegativeLineLength = (int)(MousePosG.Y - ClickPoint.Y);

                                // Horizontal drag dominates. Example: click (100,100) and mouse
                                // (130,110) give 30 and 10, so the square is Left 100, Right 130,
                                // Bottom 100, Top 130. Mouse (70,90) gives -30 and -10, so Left
                                // 70, Right 100, Top 100, Bottom 70.
                                if (Math.Abs(lineLength) > Math.Abs(HalfNegativeLineLength))
                                {
                                    if (_UseLimitRectangle)
                                    {
                                        // With the limit on, lineLength is held between minLength
                                        // and maxLength. maxLength is the smaller of the distances
                                        // from the click to the right edge and to the top edge
                                        // (when the vertical drag is positive) or the bottom edge
                                        // (otherwise). minLength is the negated smaller of the
                                        // distances to the left edge and that same vertical edge.
                                        int maxLength = (int)(HalfNegativeLineLength > 0 ?
                                                                           Math.Min(Math.Abs(LimitRect.Right - ClickPoint.X),
                                                                                Math.Abs(ClickPoint.Y - LimitRect.Top)) :
                                                                           Math.Min(Math.Abs(ClickPoint.X - LimitRect.Right),
                                                                                Math.Abs(ClickPoint.Y - LimitRect.Bottom)));

                                        int minLength = (int)(HalfNegativeLineLength > 0 ?
                                                                           Math.Min(Math.Abs(ClickPoint.X - LimitRect.Left),
                                                                                Math.Abs(ClickPoint.Y - LimitRect.Top)) * -1 :
                                                                           Math.Min(Math.Abs(ClickPoint.X - LimitRect.Left),
                                                                                Math.Abs(ClickPoint.Y - LimitRect.Bottom)) * -1);
                                        // Example: click (100,100) with the right edge at 120 and
                                        // the top at 150; a drag of 30 and 10 gives maxLength
                                        // min(20, 50) = 20, so the square shrinks to 20 units.
                                        lineLength = lineLength < minLength ? minLength : lineLength;
                                        lineLength = lineLength > maxLength ? maxLength : lineLength;
                                    }
                                    MousePosG.X = ClickPoint.X + lineLength;
                                    MousePosG.Y = ClickPoint.Y + lineLength;
                                    ReturnValue.Left = Math.Min(MousePosG.X, ClickPoint.X);
                                    ReturnValue.Right = Math.Max(MousePosG.X, ClickPoint.X);

                                    ReturnValue.Top = HalfNegativeLineLength > 0 ? ClickPoint.Y + Math.Abs(lineLength) : ClickPoint.Y;
                                    ReturnValue.Bottom = HalfNegativeLineLength > 0 ? ClickPoint.Y : ClickPoint.Y - Math.Abs(lineLength);
                                }
                                else
                                {
                                    // The vertical drag dominates or the two are equal, a zero
                                    // drag included. HalfNegativeLineLength is clamped the same
                                    // way with the roles swapped, and lineLength only chooses
                                    // whether the square extends right (positive) or left.
                                    if (_UseLimitRectangle)
                                    {
                                        // maxLength is the smaller of the distances to the top
                                        // edge and to the right edge (positive horizontal drag) or
                                        // the left edge. minLength is the negated smaller of the
                                        // distances to the bottom edge and that same side edge.
                                        int maxLength = (int)(lineLength > 0 ?
                                                               Math.Min(Math.Abs(ClickPoint.Y - LimitRect.Top),
                                                                    Math.Abs(ClickPoint.X - LimitRect.Right)):
                                                               Math.Min(Math.Abs(ClickPoint.Y - LimitRect.Top),
                                                                    Math.Abs(ClickPoint.X - LimitRect.Left)));

                                        int minLength = (int)(lineLength > 0 ?
                                                               Math.Min(Math.Abs(ClickPoint.Y - LimitRect.Bottom),
                                                                    Math.Abs(ClickPoint.X - LimitRect.Right)) * -1 :
                                                               Math.Min(Math.Abs(ClickPoint.Y - LimitRect.Bottom),
                                                                    Math.Abs(ClickPoint.X - LimitRect.Left)) * -1);
                                        HalfNegativeLineLength = HalfNegativeLineLength < minLength ? minLength : HalfNegativeLineLength;
                                        HalfNegativeLineLength = HalfNegativeLineLength > maxLength ? maxLength : HalfNegativeLineLength;
                                    }
                                    MousePosG.X = ClickPoint.X + HalfNegativeLineLength;
                                    MousePosG.Y = ClickPoint.Y + HalfNegativeLineLength;
                                    // Example: click (100,100) and mouse (90,140) give -10 and 40,
                                    // so Top 140, Bottom 100, Left 60, Right 100.
                                    ReturnValue.Top = Math.Max(MousePosG.Y, ClickPoint.Y);
                                    ReturnValue.Bottom = Math.Min(MousePosG.Y, ClickPoint.Y);

                                    ReturnValue.Left = lineLength > 0 ? ClickPoint.X : ClickPoint.X - Math.Abs(HalfNegativeLineLength);
                                    ReturnValue.Right = lineLength > 0 ? ClickPoint.X + Math.Abs(HalfNegativeLineLength) : ClickPoint.X;
                                }
                            }
                            else
                            {
                                if (_UseLimitRectangle)
                                {
                                    // The free rectangle clamps the cursor into the limit and then
                                    // orders the corners, with Top taking the larger Y. Example:
                                    // click (10,10) and cursor (-5,30) with the limit's Left at 0
                                    // give Left 0, Right 10, Top 30, Bottom 10.
                                    MousePosG.X = Math.Max(MousePosG.X, _limitRectangle.Left);
                                    MousePosG.X = Math.Min(MousePosG.X, _limitRectangle.Right);
                                    MousePosG.Y = Math.Max(MousePosG.Y, _limitRectangle.Bottom);
                                    MousePosG.Y = Math.Min(MousePosG.Y, _limitRectangle.Top);
                                }
                                ReturnValue.Left = Math.Min(ClickPoint.X, MousePosG.X);
                                ReturnValue.Right = Math.Max(ClickPoint.X, MousePosG.X);
                                ReturnValue.Top = Math.Max(ClickPoint.Y, MousePosG.Y);
                                ReturnValue.Bottom = Math.Min(ClickPoint.Y, MousePosG.Y);
                            }
                            // The new outline is drawn once and left on screen, to be erased by
                            // the next move, the button-up or Escape.
                            pPolygon = Tools.RectangleToPolygon(ReturnValue);
                            DrawRubberLine(hDC, pPolygon, _rubberStyle, _rubberColor, _CoordinateMapper);

                            // Changing receives the world rectangle truncated to integers, while
                            // the position callback gets the raw cursor pixel rather than the
                            // constrained corner.
                            CallRectangleChanging(ReturnValue);

                            CallCurrentMousePositionChanged(new Point((int)OldMousePos.X,
                                (int)OldMousePos.Y));

                            break;

                        // Ends the session. The last outline is erased while the HDC is still
                        // held, and only then are the clip, region, HDC and capture released.
                        case (uint)Win.WM_LBUTTONUP:

                            // Erase the last rectangle
                            DrawRubberLine(hDC, pPolygon, _rubberStyle, _rubberColor, _CoordinateMapper);
                            // Release the device context (IMPORTANT)
                            Win.SelectClipRgn(hDC, (IntPtr)0);
                            Win.DeleteObject(hRgn);
                            gr.ReleaseHdc(hDC);
                            gr.Dispose();
                            // Release mouse
                            Win.ReleaseCapture();

                            // A drag smaller than 5 pixels on either axis collapses to a
                            // zero-size rectangle at the Right/Bottom corner, so a plain click
                            // does not produce a sliver. Example: width 3 px with height 40 px
                            // gives Left = Right and Top = Bottom. Pixels, because world units
                            // differ (1/100 mm on the page, km on a map).
                            RectF PxlRect = _CoordinateMapper.ToViewport(ReturnValue);
                            if (Math.Abs(PxlRect.Right - PxlRect.Left) < 5 ||
                               Math.Abs(PxlRect.Top - PxlRect.Bottom) < 5)
                            {
                                ReturnValue.Left = ReturnValue.Right;
                                ReturnValue.Top = ReturnValue.Bottom;
                            }
                            // Changed receives the possibly collapsed rectangle, the same value
                            // that is returned.
                            CallRectangleChanged(ReturnValue);
                            return ReturnValue;

                        case (uint)Win.WM_KEYDOWN:
                            // wParam holds the virtual-key code; only Escape ends the session, and
                            // other keys are consumed and ignored. Here _Cancelled is set after
                            // Changed returns, so a Changed handler that reads Cancelled still
                            // sees false.
                            if ((short)((int)Msg.wParam) == (short)Win.VK_ESCAPE)
                            {
                                DrawRubberLine(hDC, pPolygon, _rubberStyle, _rubberColor, _CoordinateMapper);

                                Win.SelectClipRgn(hDC, (IntPtr)0);
                                Win.DeleteObject(hRgn);
                                gr.ReleaseHdc(hDC);
                                gr.Dispose();
                                Win.ReleaseCapture();
                                CallRectangleChanged(new RectF(0, 0, 0, 0));
                                _Cancelled = true;
                                return new RectF(0, 0, 0, 0);
                            }
                            break;
                    }
                }
                else
                {
                    // Let the Thread to sleep for a while ...
                    Thread.Sleep(20);
                }
            }
        }
        //***********************************************************************************
        //**********************************************************************
        //  Module      :   GetPolygon
        //--------------------------------------------------------------------
        //  Parameters given    :   -P1-    Start Point 
        //                          -P2-    Windows control
        //
        //  Parameters returned :   System.Drawing.Point[]
        //--------------------------------------------------------------------
        //  Description :   Gets a valid polygon from the specified control,
        //                  starting from the given point. 
        //                  Each left click adds a point; clicking near the first 
        //                  point or double clicking finishes the polygon. 
        //                  Pressing <Esc> interrupts the whole operation and all drawings made. 
        //                  <Backspace> removes the last point.
        //**********************************************************************
        public Point[] GetPolygon(Point ClickPoint, Control control)
        {
            // Tools.Copy converts the points to integers; a null from the float version, whether
            // from a rejected start or Escape, passes through unchanged.
            PointF pt = new PointF(ClickPoint.X, ClickPoint.Y);
            PointF[] pts = GetPolygon(pt, control);
            if (pts == null)
                return null;
            Point[] ret = new Point[pts.Length];
            Tools.Copy(pts, ret);
            return ret;
        }

        /// <summary>
        /// Each click appends a vertex, and a rubber segment from the last vertex follows the
        /// cursor; dragging with the button held appends a vertex on every move, giving freehand
        /// edges. The session succeeds by clicking within 5 pixels of the first vertex once three
        /// exist, or by double-clicking with more than two. The result is then closed by repeating
        /// the first vertex.
        /// </summary>
        public PointF[] GetPolygon(PointF ClickPoint, Control control)
        {
            _Cancelled = false;
            // Members
            RectF LimitRect = new RectF(_limitRectangle);
            // A local loop flag, separate from the Cancelled property: it also ends the loop on
            // success, and Success tells the two endings apart.
            bool Cancelled = false;
            bool Success = false;
            WinTypes.MSG msg = new WinTypes.MSG();
            Collection<PointF> Points = new Collection<PointF>();


            //1: Check the given parameters. (MousePosG should be inside the LimitRect)
            if (_UseLimitRectangle)
            {
                if (ClickPoint.X < _limitRectangle.Left || ClickPoint.X > _limitRectangle.Right ||
                    ClickPoint.Y < _limitRectangle.Bottom || ClickPoint.Y > _limitRectangle.Top)
                {
                    return null;
                }
            }

            PointF MousePosL;
            // Pixel position of the first vertex. It never changes afterward and is where the red
            // closing marker is drawn.
            PointF MousePosP = _CoordinateMapper.ToViewport(ClickPoint);

            if (!IsMousePositionValid(MousePosP))
            {
                return null;
            }

            //2: Capture mouse
            Win.SetCapture(control.Handle);

            //3: Get the DC, restrict clipping
            Graphics gr = control.CreateGraphics();
            IntPtr hDC = gr.GetHdc();
            RectF ClipRect = _CoordinateMapper.ToViewport(_clipRectangle);
            IntPtr hRgn = Win.CreateRectRgn(
                (int)ClipRect.Left,
                (int)ClipRect.Top,
                (int)ClipRect.Right,
                (int)ClipRect.Bottom);
            Win.SelectClipRgn(hDC, hRgn);

            //4: Start tracking
            Points.Add(ClickPoint);
            // MousePosL holds the latest world cursor position and OldMousePosL its pixel. Clicks
            // and double-clicks use these values rather than the coordinates in their own
            // messages.
            MousePosL = new PointF(ClickPoint.X, ClickPoint.Y); // world coordinates
            PointF OldMousePosL = new PointF(MousePosP.X, MousePosP.Y); // viewport coordinates
            // Records whether the red marker is on screen. It is toggled only when closability
            // changes, so the inverting marker is never drawn twice in a row by accident.
            bool ClosedPolygon = false;
            bool lButtonPressed = false;
            while (!Cancelled)
            {
                if (Win.PeekMessage(ref msg, System.IntPtr.Zero, 0, 0, 1) == 1)
                {
                    // For mouse messages wParam carries the key-state flags, so this tells whether
                    // the left button is held during a move.
                    lButtonPressed = ((ushort)((int)msg.wParam) & (ushort)WinTypes.KeyStateFlags.MK_LBUTTON) > 0;
                    switch ((uint)msg.message)
                    {
                        case (uint)Win.WM_MOUSEMOVE:
                            // With the button up, the rubber segment is moved: it is erased at the
                            // old cursor, then redrawn at the new one. These draws happen before
                            // the limit and validity checks, so the rubber line follows the cursor
                            // even where a click would be refused.
                            if (!lButtonPressed)
                            {
                                DrawRubberLine(hDC, MousePosL, Points[Points.Count - 1], 0, Color.Black,
                                    _CoordinateMapper);
                            }
                            // Compute new position.
                            MousePosL = WinTools.LParamToPointF(msg.lParam); // viewport
                            OldMousePosL = MousePosL;
                            MousePosL = _CoordinateMapper.ToSource(MousePosL); // world

                            if (!lButtonPressed)
                            {
                                DrawRubberLine(hDC, MousePosL, Points[Points.Count - 1], 0, Color.Black,
                                    _CoordinateMapper);
                            }

                            if (_UseLimitRectangle)
                            {
                                if (!_limitRectangle.IsPointInsideL(MousePosL))
                                {
                                    // Outside the limit, the move neither creates a vertex nor
                                    // changes the closing marker, and no cursor callback fires.
                                    continue;
                                }
                            }

                            if (!IsMousePositionValid(OldMousePosL))
                            {
                                continue;
                            }

                            // if we are moving with the button down, then create a new point
                            if (lButtonPressed)
                            {
                                // create the new point
                                DrawRubberLine(hDC, MousePosL, Points[Points.Count - 1], 0, Color.Black,
                                    _CoordinateMapper);
                                // While dragging, the segment from the last vertex to the cursor
                                // is drawn once, and the cursor then becomes a vertex, so that
                                // segment stays on screen as a committed edge.
                                Points.Add(MousePosL);
                            }

                            // determine if the polygon can be closed at the current position
                            if (CanClosePolygon(Points, MousePosL, _CoordinateMapper))
                            {
                                // Example: with the first vertex at pixel (100,100), a cursor at
                                // (104,95) is closable and the marker appears; moving to (106,100)
                                // leaves the 5-pixel box, and the same draw call removes it.
                                if (!ClosedPolygon)
                                {
                                    DrawRubberCircle(hDC, MousePosP, 4, Color.Red);
                                }
                                ClosedPolygon = true;
                            }
                            else
                            {
                                if (ClosedPolygon)
                                {
                                    DrawRubberCircle(hDC, MousePosP, 4, Color.Red);
                                }
                                ClosedPolygon = false;
                            }

                            CallCurrentMousePositionChanged(new Point((int)OldMousePosL.X, (int)OldMousePosL.Y));
                            break;

                        // A committed edge needs no extra drawing. Once the click appends the
                        // cursor point, the next move's erase draws a zero-length segment from the
                        // new last vertex, so the previous rubber line stays on screen as an edge.
                        case (uint)Win.WM_LBUTTONDOWN:
                            if (_UseLimitRectangle)
                            {
                                if (!_limitRectangle.IsPointInsideL(MousePosL))
                                {
                                    continue;
                                }
                            }

                            if (!IsMousePositionValid(OldMousePosL))
                            {
                                continue;
                            }

                            // A click at the same world point as the last vertex adds nothing, so
                            // repeated clicks without moving give no zero-length edges.
                            if (MousePosL.Equals(Points[Points.Count - 1]))
                            {
                                continue;
                            }

                            // A closing click finishes without appending itself; after the loop
                            // the first vertex is appended instead.
                            if (CanClosePolygon(Points, MousePosL, _CoordinateMapper))
                            {
                                Success = true;
                                Cancelled = true;
                            }
                            else
                            {
                                Points.Add(MousePosL);
                            }

                            break;

                        // Finishes only with more than two vertices. The first click of a
                        // double-click has already arrived as a button-down and appended its
                        // point.
                        case (uint)Win.WM_LBUTTONDBLCLK:
                            if (_UseLimitRectangle)
                            {
                                if (!_limitRectangle.IsPointInsideL(MousePosL))
                                {
                                    continue;
                                }
                            }
                            if (Points.Count <= 2)
                            {
                                continue;
                            }
                            Success = true;
                            Cancelled = true;
                            break;

                        // Escape clears Success and sets the public flag. Backspace with at least
                        // two vertices erases the rubber segment and the last edge, removes the
                        // last vertex and redraws the rubber segment from the new last one, so the
                        // first vertex cannot be removed.
                        case (uint)Win.WM_KEYDOWN:
                            if ((short)((int)msg.wParam) == (short)Win.VK_ESCAPE)
                            {
                                Cancelled = true;
                                Success = false;
                                _Cancelled = true;
                            }
                            else if ((short)((int)msg.wParam) == (short)Win.VK_BACK &&
                                Points.Count >= 2)
                            {
                                DrawRubberLine(hDC, MousePosL, Points[Points.Count - 1], 0, Color.Black,
                                    _CoordinateMapper);
                                DrawRubberLine(hDC, Points[Points.Count - 2], Points[Points.Count - 1], 0,
                                    Color.Black,
                                    _CoordinateMapper);
                                Points.RemoveAt(Points.Count - 1);
                                DrawRubberLine(hDC, MousePosL, Points[Points.Count - 1], 0, Color.Black,
                                    _CoordinateMapper);

                            }
                            break;
                    }
                }
                else
                {
                    // Let the Thread to sleep for a while ...
                    Thread.Sleep(20);
                }
            }

            // Clean-up draws the rubber segment and every committed edge once more to erase them,
            // then removes the marker if it is showing, leaving the control as it was before the
            // session.
            DrawRubberLine(hDC, MousePosL, Points[Points.Count - 1], 0, Color.Black,
                _CoordinateMapper);

            for (int i = 0; i < Points.Count - 1; ++i)
            {
                DrawRubberLine(hDC, Points[i], Points[i + 1], 0, Color.Black,
                    _CoordinateMapper);
            }

            if (ClosedPolygon)
            {
                DrawRubberCircle(hDC, MousePosP, 4, Color.Red);
            }

            // Release the device context (IMPORTANT)
            Win.SelectClipRgn(hDC, (IntPtr)0);
            Win.DeleteObject(hRgn);
            gr.ReleaseHdc(hDC);
            gr.Dispose();
            // Release mouse
            Win.ReleaseCapture();
            // Escape returns null, and the count test covers any ending with fewer than three
            // vertices. Example: clicks at A, B, C and D followed by a closing click near A give
            // A, B, C, D, A.
            if (!Success || Points.Count < 3)
            {
                return null;
            }

            // close the polygon if needed
            if (Points[0] != Points[Points.Count - 1])
            {
                Points.Add(Points[0]);
            }

            PointF[] ret = new PointF[Points.Count];
            Points.CopyTo(ret, 0);
            return ret;
        }
        // Polyline
        //**********************************************************************
        // Get polyline
        // The polyline size is limited by the maxpoint parameter. 
        // If maxpoint=0, the size is limitless.
        //**********************************************************************
        public Point[] GetPolyline(
    Point ClickPoint,
    Control control,
    int maxPoints)
        {

            // Same conversion as GetPolygon: null passes through, and the float points become
            // integers through Tools.Copy.
            PointF pt = new PointF((float)ClickPoint.X, (float)ClickPoint.Y);
            PointF[] pts = GetPolyline(
                           pt,
                           control,
                           maxPoints);
            if (pts == null)
                return null;
            Point[] ret = new Point[pts.Length];
            Tools.Copy(pts, ret);
            return ret;


        }

        /// <summary>
        /// Clicks append vertices, and with maxPoints 0, dragging with the button held appends one
        /// per move. The session succeeds on a double-click with at least two vertices or, when
        /// maxPoints is positive, on the click that brings the count to maxPoints; the open
        /// polyline is returned without closing. Lengths from the GetDistance delegate are reported
        /// through the length callback as the user works.
        /// </summary>
        public PointF[] GetPolyline(
            PointF ClickPoint,
            Control control,
            int maxPoints)
        {
            _Cancelled = false;
            // Members
            RectF LimitRect = new RectF(_limitRectangle);
            bool Cancelled = false;
            bool Success = false;
            WinTypes.MSG msg = new WinTypes.MSG();
            Collection<PointF> Points = new Collection<PointF>();
            float TotalLength = 0;
            float LastSegmentLength = 0;


            //1: Check the given parameters. (MousePosG should be inside the LimitRect)
            if (maxPoints < 0 || maxPoints == 1)
            {
                return null;
            }
            if (_UseLimitRectangle)
            {
                if (ClickPoint.X < _limitRectangle.Left || ClickPoint.X > _limitRectangle.Right ||
                    ClickPoint.Y < _limitRectangle.Bottom || ClickPoint.Y > _limitRectangle.Top)
                {
                    return null;
                }
            }

            PointF MousePosL;
            PointF MousePosP = _CoordinateMapper.ToViewport(ClickPoint);

            if (!IsMousePositionValid(MousePosP))
            {
                return null;
            }

            //2: Capture mouse
            Win.SetCapture(control.Handle);

            //3: Get the DC, restrict clipping
            Graphics gr = control.CreateGraphics();
            IntPtr hDC = gr.GetHdc();
            RectF ClipRect = _CoordinateMapper.ToViewport(_clipRectangle);
            IntPtr hRgn = Win.CreateRectRgn(
                (int)ClipRect.Left,
                (int)ClipRect.Top,
                (int)ClipRect.Right,
                (int)ClipRect.Bottom);
            Win.SelectClipRgn(hDC, hRgn);

            //4: Start tracking
            Points.Add(ClickPoint);
            // The length callback is primed with zeros before any move arrives.
            CallPolylineLenghtChanged(0, 0);
            MousePosL = new PointF(ClickPoint.X, ClickPoint.Y); // wolrd
            PointF OldMousePosL = new PointF(MousePosP.X, MousePosP.Y);  // viewport
            bool lButtonPressed = false;
            while (!Cancelled)
            {
                if (Win.PeekMessage(ref msg, System.IntPtr.Zero, 0, 0, 1) == 1)
                {
                    lButtonPressed = ((ushort)((int)msg.wParam) & (ushort)WinTypes.KeyStateFlags.MK_LBUTTON) > 0;
                    switch ((uint)msg.message)
                    {
                        case (uint)Win.WM_MOUSEMOVE:
                            // With the limit on, a drag that leaves the limit is dropped before
                            // the rubber segment is touched; only the cursor pixel is reported.
                            if (_UseLimitRectangle)
                            {
                                if (lButtonPressed)
                                {
                                    PointF tmpPoint = WinTools.LParamToPointF(msg.lParam);
                                    if (!_limitRectangle.IsPointInsideL(_CoordinateMapper.ToSource(tmpPoint)))
                                    {
                                        CallCurrentMousePositionChanged(
                                            new Point((int)tmpPoint.X, (int)tmpPoint.Y));
                                        continue;
                                    }
                                }
                            }
                            // As in GetPolygon, the rubber segment is erased and redrawn only with
                            // the button up, and before the limit check.
                            if (!lButtonPressed)
                            {
                                DrawRubberLine(hDC, MousePosL, Points[Points.Count - 1], 0, Color.Black,
                                    _CoordinateMapper);
                            }
                            // Compute new position.
                            MousePosL = WinTools.LParamToPointF(msg.lParam); // viewport
                            OldMousePosL = MousePosL;
                            MousePosL = _CoordinateMapper.ToSource(MousePosL); // world
                            if (!lButtonPressed)
                            {
                                DrawRubberLine(hDC, MousePosL, Points[Points.Count - 1], 0, Color.Black,
                                    _CoordinateMapper);
                            }

                            // A cursor outside the limit is reported but creates no vertex and
                            // sends no length update.
                            if (_UseLimitRectangle)
                            {
                                if (!_limitRectangle.IsPointInsideL(MousePosL))
                                {
                                    CallCurrentMousePositionChanged(
                                   new Point((int)OldMousePosL.X, (int)OldMousePosL.Y));
                                    continue;
                                }
                            }

                            if (!IsMousePositionValid(OldMousePosL))
                            {
                                continue;
                            }

                            // Freehand vertices are added only for unlimited polylines, so a
                            // capped count is reached only by clicks. Example: with the last
                            // vertex at (0,0), a drag to (30,40) and a delegate returning
                            // straight-line distance, 50 is added to TotalLength and reported as
                            // the last segment.
                            if (lButtonPressed && maxPoints == 0)
                            {
                                // create the new point (only free-sized polylines are handled this way)
                                DrawRubberLine(hDC, MousePosL, Points[Points.Count - 1], 0, Color.Black,
                                    _CoordinateMapper);
                                LastSegmentLength = CallGetDistance(MousePosL, Points[Points.Count - 1]);
                                TotalLength += LastSegmentLength;
                                Points.Add(MousePosL);
                            }
                            else
                            {
                                // Otherwise the pending length is the distance from the last
                                // vertex to the cursor, which the next click adds to the total.
                                LastSegmentLength = CallGetDistance(MousePosL, Points[Points.Count - 1]);
                            }

                            CallCurrentMousePositionChanged(
                                new Point((int)OldMousePosL.X, (int)OldMousePosL.Y));
                            CallPolylineLenghtChanged(TotalLength, LastSegmentLength);

                            break;

                        case (uint)Win.WM_LBUTTONDOWN:
                            // Each left press is logged together with the reason the loop moved
                            // on; the duplicate-point skip below is the one path without a log
                            // line.
                            AppLog.WriteLine("FeedbackTool.GetPolyline: WM_LBUTTONDOWN");

                            if (_UseLimitRectangle)
                            {
                                if (!_limitRectangle.IsPointInsideL(MousePosL))
                                {
                                    AppLog.WriteLine("\tbreaking: outside limit");
                                    continue;
                                }
                            }
                            if (!IsMousePositionValid(OldMousePosL))
                            {
                                AppLog.WriteLine("\tbreaking: invalid position");
                                continue;
                            }

                            if (MousePosL.Equals(Points[Points.Count - 1]))
                            {
                                continue;
                            }

                            // Unlike GetPolygon there is no closing test, so every accepted click
                            // appends its point.
                            Points.Add(MousePosL);
                            if (0 != maxPoints && maxPoints == Points.Count)
                            {
                                Success = true;
                                Cancelled = true;
                            }
                            // The click commits the pending segment: the length measured on the
                            // last move joins the total, and the pending length drops to 0.
                            // Example: a total of 50 with the cursor 20 units from the last vertex
                            // becomes 70 after the click, with 0 pending.
                            TotalLength += LastSegmentLength;
                            LastSegmentLength = 0;
                            CallPolylineLenghtChanged(TotalLength, LastSegmentLength);
                            AppLog.WriteLine("\tbreaking: normal");

                            break;

                        case (uint)Win.WM_LBUTTONDBLCLK:
                            if (_UseLimitRectangle)
                            {
                                if (!_limitRectangle.IsPointInsideL(MousePosL))
                                {
                                    continue;
                                }
                            }
                            // A double-click needs at least the start point and one more vertex.
                            if (Points.Count < 2)
                            {
                                continue;
                            }
                            Success = true;
                            Cancelled = true;
                            break;

                        case (uint)Win.WM_KEYDOWN:
                            if ((short)((int)msg.wParam) == (short)Win.VK_ESCAPE)
                            {
                                Cancelled = true;
                                Success = false;
                                _Cancelled = true;
                            }
                            else if ((short)((int)msg.wParam) == (short)Win.VK_BACK &&
                                Points.Count >= 2)
                            {
                                DrawRubberLine(hDC, MousePosL, Points[Points.Count - 1], 0, Color.Black,
                                    _CoordinateMapper);
                                DrawRubberLine(hDC, Points[Points.Count - 2], Points[Points.Count - 1], 0,
                                    Color.Black,
                                    _CoordinateMapper);
                                // The removed edge is measured before removal and subtracted, then
                                // the pending segment is measured again from the new last vertex.
                                // Example: a total of 70 made of 50 and 20 drops to 50, and the
                                // cursor's distance from the previous vertex is reported as
                                // pending.
                                float LastPointDist = CallGetDistance(Points[Points.Count - 1],
                                    Points[Points.Count - 2]);
                                Points.RemoveAt(Points.Count - 1);
                                DrawRubberLine(hDC, MousePosL, Points[Points.Count - 1], 0, Color.Black,
                                    _CoordinateMapper);
                                TotalLength -= LastPointDist;
                                LastSegmentLength = CallGetDistance(Points[Points.Count - 1], MousePosL);
                                CallPolylineLenghtChanged(TotalLength, LastSegmentLength);
                            }
                            break;
                    }
                }
                else
                {
                    // Let the Thread to sleep for a while ...
                    Thread.Sleep(20);
                }
            }

            // Clean-up erases the rubber segment and every committed edge by drawing each once
            // more.
            DrawRubberLine(hDC, MousePosL, Points[Points.Count - 1], 0, Color.Black,
                _CoordinateMapper);

            for (int i = 0; i < Points.Count - 1; ++i)
            {
                DrawRubberLine(hDC, Points[i], Points[i + 1], 0, Color.Black,
                    _CoordinateMapper);
            }

            // Release the device context (IMPORTANT)
            Win.SelectClipRgn(hDC, (IntPtr)0);
            Win.DeleteObject(hRgn);
            gr.ReleaseHdc(hDC);
            gr.Dispose();
            // Release mouse
            Win.ReleaseCapture();

            // Only a successful finish returns the points; Escape returns null.
            if (Success)
            {
                PointF[] ret = new PointF[Points.Count];
                Points.CopyTo(ret, 0);
                return ret;
            }
            return null;
        }

        // Ellipse

        [Obsolete("No longer used", false)]
        public RECTANGLE GetEllipse(
            Point ClickPoint,
            Control control,
            bool Proportional,
            bool FromCenter,
            GetEllipsePolygonDelegate getEllipsePolygon)
        {
            // The polygon delegate is ignored; the outline comes from the mapper's
            // GetViewportEllipsePolygon.
            RectF r;
            r = GetEllipse(new PointF(ClickPoint.X, ClickPoint.Y), control,
                Proportional, FromCenter);
            return new RECTANGLE((int)r.Left, (int)r.Top, (int)r.Right,
                (int)r.Bottom);
        }

        [Obsolete("No longer used", false)]
        public RectF GetEllipse(
            PointF ClickPoint,
            Control control,
            bool Proportional,
            bool FromCenter,
            GetEllipsePolygonDelegate getEllipsePolygon)
        {
            // Forwards without the delegate.
            return GetEllipse(ClickPoint, control, Proportional, FromCenter);
        }

        public RECTANGLE GetEllipse(
            Point ClickPoint,
            Control control,
            bool Proportional,
            bool FromCenter)
        {
            // Edges are truncated toward zero, as in GetRectangle.
            RectF r;
            r = GetEllipse(new PointF(ClickPoint.X, ClickPoint.Y), control,
                Proportional, FromCenter);
            return new RECTANGLE((int)r.Left, (int)r.Top, (int)r.Right,
                (int)r.Bottom);
        }

        //***********************************************************************************
        //**********************************************************************
        //  Module      :   GetEllipse
        //--------------------------------------------------------------------
        //  Description :   Gets the bounding rectangle of an ellipse from the 
        //                  specified control, starting from the given point.
        //                  Tracking is performed until the left mouse 
        //                  button is released.
        //                  Pressing <Esc> interrupts the whole transaction, 
        //                  therefore the return value is (0,0)-(0,0).
        //**********************************************************************
        public RectF GetEllipse(
            PointF ClickPoint,
            Control control,
            bool Proportional,
            bool FromCenter)
        {
            // Reset first so Cancelled reports only this session.
            _Cancelled = false;
            // Members
            RectF LimitRect = new RectF(_limitRectangle);
            PointF MousePosL = new PointF(ClickPoint.X, ClickPoint.Y);
            PointF MousePosP = _CoordinateMapper.ToViewport(ClickPoint);
            RectF ReturnValue = new RectF();
            WinTypes.MSG Msg = new WinTypes.MSG();

            //1: Check the given parameters. (MousePosG should be inside the LimitRect)
            if (_UseLimitRectangle)
            {
                if (ClickPoint.X < _limitRectangle.Left || ClickPoint.X > _limitRectangle.Right ||
                    ClickPoint.Y < _limitRectangle.Bottom || ClickPoint.Y > _limitRectangle.Top)
                {
                    return new RectF(0, 0, 0, 0);
                }
            }
            if (!IsMousePositionValid(MousePosP))
            {
                return new RectF(0, 0, 0, 0);
            }

            //2: Capture mouse + set default parameters for the rectangle
            Win.SetCapture(control.Handle);
            ReturnValue.Left = ClickPoint.X;
            ReturnValue.Top = ClickPoint.Y;
            ReturnValue.Right = ClickPoint.X;
            ReturnValue.Bottom = ClickPoint.Y;

            // calculate the ReferencePoint position and the maximum size of the ellipse
            int MaxSizeLeft = int.MaxValue;
            int MaxSizeRight = int.MaxValue;
            int MaxSizeUp = int.MaxValue;

            if (_UseLimitRectangle)
            {
                if (FromCenter)
                {
                    MaxSizeLeft = (int)Math.Min(
                                    Math.Abs(LimitRect.Right - MousePosL.X),
                                    Math.Abs(MousePosL.X - LimitRect.Left));
                    MaxSizeLeft = (int)Math.Min(MaxSizeLeft,
                                    Math.Min(Math.Abs(LimitRect.Top - MousePosL.Y),
                                    Math.Abs(MousePosL.Y - LimitRect.Bottom)));

                    MaxSizeRight = (int)Math.Min(
                                    Math.Abs(LimitRect.Right - MousePosL.X),
                                    Math.Abs(MousePosL.X - LimitRect.Left));

                    MaxSizeUp = (int)Math.Min(Math.Abs(LimitRect.Top - MousePosL.Y),
                                    Math.Abs(MousePosL.Y - LimitRect.Bottom));
                }
            }



            //3: Get the DC, restrict clipping
            Graphics gr = control.CreateGraphics();
            // Resources are taken and released in the same pattern as in GetRectangle.
            IntPtr hDC = gr.GetHdc();
            RectF ClipRect = _CoordinateMapper.ToViewport(_clipRectangle);
            IntPtr hRgn = Win.CreateRectRgn(
                (int)ClipRect.Left,
                (int)ClipRect.Top,
                (int)ClipRect.Right,
                (int)ClipRect.Bottom);
            Win.SelectClipRgn(hDC, hRgn);

            //4: Start tracking
            while (true)
            {
                if (Win.PeekMessage(ref Msg, IntPtr.Zero, 0, 0, 1) == 1)
                {
                    switch ((uint)Msg.message)
                    {
                        case (uint)Win.WM_MOUSEMOVE:
                            // Compute new position.
                            PointF MousePosG = WinTools.LParamToPointF(Msg.lParam); // viewport
                            PointF OldMousePos = MousePosG;
                            MousePosG = _CoordinateMapper.ToSource(MousePosG); // world

                            if (!IsMousePositionValid(OldMousePos))
                            {
                                continue;
                            }

                            // Draw a new ellipse (erase the old one)
                            DrawRubberEllipse(hDC, ReturnValue, _rubberStyle, 
                                _rubberColor, _CoordinateMapper);

                            // The previous ellipse has just been erased by redrawing its bounds.
                            // The drag distances are truncated to integers, so a drag under one
                            // world unit counts as 0.
                            int lineLength = (int)(MousePosG.X - ClickPoint.X);
                            int lineHeight = (int)(MousePosG.Y - ClickPoint.Y);

                            if (Proportional)
                            {
                                if (FromCenter)
                                {
                                    // A centred circle uses the larger of the two drags as its
                                    // radius, capped by MaxSizeLeft. Example: click (50,50) and
                                    // cursor (60,45) give radius 10 and bounds from 40 to 60 on
                                    // both axes; with the caps above, a drag of 40 is held to 30.
                                    int circleSize = Math.Max(Math.Abs(lineLength), Math.Abs(lineHeight));
                                    circleSize = Math.Min(circleSize, MaxSizeLeft);
                                    ReturnValue.Left = ClickPoint.X - circleSize;
                                    ReturnValue.Right = ClickPoint.X + circleSize;
                                    ReturnValue.Top = ClickPoint.Y + circleSize;
                                    ReturnValue.Bottom = ClickPoint.Y - circleSize;
                                }
                                else if (Math.Abs(lineLength) > Math.Abs(lineHeight))
                                {
                                    // A corner-anchored circle follows the same square rules and
                                    // limit clamps as GetRectangle; here the horizontal drag
                                    // dominates.
                                    if (_UseLimitRectangle)
                                    {
                                        int maxLength = (int)(lineHeight > 0 ?
                                                                           Math.Min(Math.Abs(LimitRect.Right - ClickPoint.X),
                                                                                Math.Abs(ClickPoint.Y - LimitRect.Top)) :
                                                                           Math.Min(Math.Abs(ClickPoint.X - LimitRect.Right),
                                                                                Math.Abs(ClickPoint.Y - LimitRect.Bottom)));

                                        int minLength = (int)(lineHeight > 0 ?
                                                                           Math.Min(Math.Abs(ClickPoint.X - LimitRect.Left),
                                                                                Math.Abs(ClickPoint.Y - LimitRect.Top)) * -1 :
                                                                           Math.Min(Math.Abs(ClickPoint.X - LimitRect.Left),
                                                                                Math.Abs(ClickPoint.Y - LimitRect.Bottom)) * -1);
                                        lineLength = lineLength < minLength ? minLength : lineLength;
                                        lineLength = lineLength > maxLength ? maxLength : lineLength;
                                    }
                                    MousePosG.X = ClickPoint.X + lineLength;
                                    MousePosG.Y = ClickPoint.Y + lineLength;
                                    ReturnValue.Left = Math.Min(MousePosG.X, ClickPoint.X);
                                    ReturnValue.Right = Math.Max(MousePosG.X, ClickPoint.X);

                                    ReturnValue.Top = lineHeight > 0 ? ClickPoint.Y + Math.Abs(lineLength) : ClickPoint.Y;
                                    ReturnValue.Bottom = lineHeight > 0 ? ClickPoint.Y : ClickPoint.Y - Math.Abs(lineLength);
                                }
                                else
                                {
                                    // The vertical drag dominates or the drags are equal; the
                                    // clamps mirror the matching branch in GetRectangle.
                                    if (_UseLimitRectangle)
                                    {
                                        int maxLength = (int)(lineLength > 0 ?
                                                               Math.Min(Math.Abs(ClickPoint.Y - LimitRect.Top),
                                                                    Math.Abs(ClickPoint.X - LimitRect.Right)):
                                                               Math.Min(Math.Abs(ClickPoint.Y - LimitRect.Top),
                                                                    Math.Abs(ClickPoint.X - LimitRect.Left)));

                                        int minLength = (int)(lineLength > 0 ?
                                                               Math.Min(Math.Abs(ClickPoint.Y - LimitRect.Bottom),
                                                                    Math.Abs(ClickPoint.X - LimitRect.Right)) * -1 :
                                                               Math.Min(Math.Abs(ClickPoint.Y - LimitRect.Bottom),
                                                                    Math.Abs(ClickPoint.X - LimitRect.Left)) * -1);
                                        lineHeight = lineHeight < minLength ? minLength : lineHeight;
                                        lineHeight = lineHeight > maxLength ? maxLength : lineHeight;
                                    }
                                    MousePosG.X = ClickPoint.X + lineHeight;
                                    MousePosG.Y = ClickPoint.Y + lineHeight;
                                    ReturnValue.Top = Math.Max(MousePosG.Y, ClickPoint.Y);
                                    ReturnValue.Bottom = Math.Min(MousePosG.Y, ClickPoint.Y);

                                    ReturnValue.Left = lineLength > 0 ? ClickPoint.X : ClickPoint.X - Math.Abs(lineHeight);
                                    ReturnValue.Right = lineLength > 0 ? ClickPoint.X + Math.Abs(lineHeight) : ClickPoint.X;
                                }

                            }
                            else
                            {
                                if (FromCenter)
                                {
                                    // A centred free ellipse mirrors each drag around the click,
                                    // each axis capped by its own room. Example: click (50,50) and
                                    // cursor (80,10) with the caps above give half-width 30 and
                                    // half-height 30, reduced from 40, so Left 20, Right 80, Top
                                    // 80, Bottom 20.
                                    ReturnValue.Left = ClickPoint.X - Math.Min(Math.Abs(lineLength), MaxSizeRight);
                                    ReturnValue.Right = ClickPoint.X + Math.Min(Math.Abs(lineLength), MaxSizeRight);
                                    ReturnValue.Top = ClickPoint.Y + Math.Min(Math.Abs(lineHeight), MaxSizeUp);
                                    ReturnValue.Bottom = ClickPoint.Y - Math.Min(Math.Abs(lineHeight), MaxSizeUp);
                                }
                                else
                                {
                                    if (_UseLimitRectangle)
                                    {
                                        // A corner-anchored free ellipse clamps the cursor into
                                        // the limit and orders the corners exactly as the free
                                        // rectangle does.
                                        MousePosG.X = Math.Max(MousePosG.X, _limitRectangle.Left);
                                        MousePosG.X = Math.Min(MousePosG.X, _limitRectangle.Right);
                                        MousePosG.Y = Math.Max(MousePosG.Y, _limitRectangle.Bottom);
                                        MousePosG.Y = Math.Min(MousePosG.Y, _limitRectangle.Top);
                                    }
                                    ReturnValue.Left = Math.Min(ClickPoint.X, MousePosG.X);
                                    ReturnValue.Right = Math.Max(ClickPoint.X, MousePosG.X);
                                    ReturnValue.Top = Math.Max(ClickPoint.Y, MousePosG.Y);
                                    ReturnValue.Bottom = Math.Min(ClickPoint.Y, MousePosG.Y);
                                }

                                
                            }
                            DrawRubberEllipse(hDC, ReturnValue, _rubberStyle, 
                                _rubberColor, _CoordinateMapper);

                            CallRectangleChanging(ReturnValue);

                            CallCurrentMousePositionChanged(new Point((int)OldMousePos.X,
                                (int)OldMousePos.Y));
                            break;

                        // Unlike GetRectangle there is no small-drag collapse, so the bounds come
                        // back exactly as last tracked.
                        case (uint)Win.WM_LBUTTONUP:

                            // Erase the last ellipse
                            DrawRubberEllipse(hDC, ReturnValue, _rubberStyle,
                                _rubberColor, _CoordinateMapper);
                            // Release the device context (IMPORTANT)
                            Win.SelectClipRgn(hDC, (IntPtr)0);
                            Win.DeleteObject(hRgn);
                            gr.ReleaseHdc(hDC);
                            gr.Dispose();
                            // Release mouse
                            Win.ReleaseCapture();

                            CallRectangleChanged(ReturnValue);
                            return ReturnValue;

                        case (uint)Win.WM_KEYDOWN:
                            if ((short)((int)Msg.wParam) == (short)Win.VK_ESCAPE)
                            {
                                DrawRubberEllipse(hDC, ReturnValue, _rubberStyle,
                                _rubberColor, _CoordinateMapper);
                                Win.SelectClipRgn(hDC, (IntPtr)0);
                                Win.DeleteObject(hRgn);
                                gr.ReleaseHdc(hDC);
                                gr.Dispose();
                                Win.ReleaseCapture();
                                // Here _Cancelled is set before Changed runs, so a handler that
                                // reads Cancelled during that call already sees true.
                                _Cancelled = true;
                                CallRectangleChanged(new RectF(0, 0, 0, 0));
                                return new RectF(0, 0, 0, 0);
                            }
                            break;
                    }
                }
                else
                {
                    // Let the Thread to sleep for a while ...
                    Thread.Sleep(20);
                }
            }
        }
        //***********************************************************************************


        //**********************************************************************
        //  Module      : GetRoundRect
        //--------------------------------------------------------------------
        //  Parameters given    :   -P1-    Start Point 
        //                          -P2-    Windows control
        //                          -P3-    Proportional
        //                          -P4-    Delegate method 
        //
        //  Parameters returned :   System.Drawing.Rectangle
        //--------------------------------------------------------------------
        //  Description :   Gets a valid RoundRectangle from the specified control.
        //                  Parameter Proportional - rectangle similar to that of a square.
        //                  Starting from the given point, tracking is performed until 
        //                  the left mouse button is released (returns a valid rectangle). 
        //                  Pressing <Esc> interrupts the whole operation and all drawings 
        //                  made. 
        //**********************************************************************
        // Delegate functions
        public RECTANGLE GetRoundRect(
            Point ClickPoint,
            Control control,
            bool Proportional,
            GetRoundRectPolygonDelegate getRoundRectPolygon,
            out int RoundRadius)
        {
            // The radius is truncated to an integer, like the rectangle edges.
            float roundRadius = 0;
            RectF r;
            r = GetRoundRect(
                new PointF(ClickPoint.X, ClickPoint.Y),
                control,
                Proportional,
                getRoundRectPolygon,
                out roundRadius);
            RoundRadius = (int)roundRadius;
            return new RECTANGLE((int)r.Left, (int)r.Top, (int)r.Right,
                (int)r.Bottom);
        }

        /// <summary>
        /// Tracks the rectangle with the same rules as GetRectangle and outlines it as a rounded
        /// rectangle whose corner radius is a quarter of its shorter side, reported through
        /// RoundRadius. getRoundRectPolygon is invoked without a null check, so it must be
        /// supplied.
        /// </summary>
        public RectF GetRoundRect(
            PointF ClickPoint,
            Control control,
            bool Proportional,
            GetRoundRectPolygonDelegate getRoundRectPolygon,
            out float RoundRadius)
        {
            _Cancelled = false;
            // On Escape the returned rectangle is all zeros, while RoundRadius keeps the last
            // value computed during the drag.
            RoundRadius = 0;

            // Members
            RectF LimitRect = new RectF(_limitRectangle);
            PointF MousePosL = new PointF(ClickPoint.X, ClickPoint.Y);
            PointF MousePosP = _CoordinateMapper.ToViewport(ClickPoint);
            RectF ReturnValue = new RectF();
            WinTypes.MSG Msg = new WinTypes.MSG();
            // Two copies of the click point stand in for the outline until the first move replaces
            // them with the delegate's polygon.
            PointF[] pPolygon = new PointF[2];

            //1: Check the given parameters. (MousePosG should be inside the LimitRect)
            if (_UseLimitRectangle)
            {
                if (ClickPoint.X < _limitRectangle.Left || ClickPoint.X > _limitRectangle.Right ||
                    ClickPoint.Y < _limitRectangle.Bottom || ClickPoint.Y > _limitRectangle.Top)
                {
                    return new RectF(0, 0, 0, 0);
                }
            }
            if (!IsMousePositionValid(MousePosP))
            {
                return new RectF(0, 0, 0, 0);
            }

            //2: Capture mouse + set default parameters for the rectangle
            Win.SetCapture(control.Handle);
            ReturnValue.Left = ClickPoint.X;
            ReturnValue.Top = ClickPoint.Y;
            ReturnValue.Right = ClickPoint.X;
            ReturnValue.Bottom = ClickPoint.Y;
            pPolygon[0] = ClickPoint;
            pPolygon[1] = ClickPoint;

            //3: Get the DC, restrict clipping
            Graphics gr = control.CreateGraphics();
            IntPtr hDC = gr.GetHdc();
            RectF ClipRect = _CoordinateMapper.ToViewport(_clipRectangle);
            IntPtr hRgn = Win.CreateRectRgn(
                (int)ClipRect.Left,
                (int)ClipRect.Top,
                (int)ClipRect.Right,
                (int)ClipRect.Bottom);
            Win.SelectClipRgn(hDC, hRgn);

            //4: Start tracking
            while (true)
            {
                if (Win.PeekMessage(ref Msg, IntPtr.Zero, 0, 0, 1) == 1)
                {
                    switch ((uint)Msg.message)
                    {
                        case (uint)Win.WM_MOUSEMOVE:
                            // Compute new position.
                            PointF MousePosG = WinTools.LParamToPointF(Msg.lParam); // viewport
                            PointF OldMousePos = MousePosG;
                            MousePosG = _CoordinateMapper.ToSource(MousePosG); // wolrd

                            // Draw a new rectangle (erase the old one)

                            if (!IsMousePositionValid(OldMousePos))
                            {
                                continue;
                            }

                            // Redrawing the previous polygon erases it before the new rectangle is
                            // computed.
                            DrawRubberLine(hDC, pPolygon, _rubberStyle, _rubberColor, _CoordinateMapper);

                            if (Proportional)
                            {
                                int lineLength = (int)(MousePosG.X - ClickPoint.X);
                                int HalfNegativeLineLength = (int)(MousePosG.Y - ClickPoint.Y);

                                if (Math.Abs(lineLength) > Math.Abs(HalfNegativeLineLength))
                                {
                                    if (_UseLimitRectangle)
                                    {
                                        int maxLength = (int)(HalfNegativeLineLength > 0 ?
                                                                           Math.Min(Math.Abs(LimitRect.Right - ClickPoint.X),
                                                                                Math.Abs(ClickPoint.Y - LimitRect.Top)) :
                                                                           Math.Min(Math.Abs(ClickPoint.X - LimitRect.Right),
                                                                                Math.Abs(ClickPoint.Y - LimitRect.Bottom)));

                                        int minLength = (int)(HalfNegativeLineLength > 0 ?
                                                                           Math.Min(Math.Abs(ClickPoint.X - LimitRect.Left),
                                                                                Math.Abs(ClickPoint.Y - LimitRect.Top)) * -1 :
                                                                           Math.Min(Math.Abs(ClickPoint.X - LimitRect.Left),
                                                                                Math.Abs(ClickPoint.Y - LimitRect.Bottom)) * -1);
                                        lineLength = lineLength < minLength ? minLength : lineLength;
                                        lineLength = lineLength > maxLength ? maxLength : lineLength;
                                    }
                                    MousePosG.X = ClickPoint.X + lineLength;
                                    MousePosG.Y = ClickPoint.Y + lineLength;
                                    ReturnValue.Left = Math.Min(MousePosG.X, ClickPoint.X);
                                    ReturnValue.Right = Math.Max(MousePosG.X, ClickPoint.X);

                                    ReturnValue.Top = HalfNegativeLineLength > 0 ? ClickPoint.Y + Math.Abs(lineLength) : ClickPoint.Y;
                                    ReturnValue.Bottom = HalfNegativeLineLength > 0 ? ClickPoint.Y : ClickPoint.Y - Math.Abs(lineLength);
                                }
                                else
                                {
                                    if (_UseLimitRectangle)
                                    {
                                        int maxLength = (int)(lineLength > 0 ?
                                                               Math.Min(Math.Abs(ClickPoint.Y - LimitRect.Top),
                                                                    Math.Abs(ClickPoint.X - LimitRect.Right)) :
                                                               Math.Min(Math.Abs(ClickPoint.Y - LimitRect.Top),
                                                                    Math.Abs(ClickPoint.X - LimitRect.Left)));

                                        int minLength = (int)(lineLength > 0 ?
                                                               Math.Min(Math.Abs(ClickPoint.Y - LimitRect.Bottom),
                                                                    Math.Abs(ClickPoint.X - LimitRect.Right)) * -1 :
                                                               Math.Min(Math.Abs(ClickPoint.Y - LimitRect.Bottom),
                                                                    Math.Abs(ClickPoint.X - LimitRect.Left)) * -1);
                                        HalfNegativeLineLength = HalfNegativeLineLength < minLength ? minLength : HalfNegativeLineLength;
                                        HalfNegativeLineLength = HalfNegativeLineLength > maxLength ? maxLength : HalfNegativeLineLength;
                                    }
                                    MousePosG.X = ClickPoint.X + HalfNegativeLineLength;
                                    MousePosG.Y = ClickPoint.Y + HalfNegativeLineLength;
                                    ReturnValue.Top = Math.Max(MousePosG.Y, ClickPoint.Y);
                                    ReturnValue.Bottom = Math.Min(MousePosG.Y, ClickPoint.Y);

                                    ReturnValue.Left = lineLength > 0 ? ClickPoint.X : ClickPoint.X - Math.Abs(HalfNegativeLineLength);
                                    ReturnValue.Right = lineLength > 0 ? ClickPoint.X + Math.Abs(HalfNegativeLineLength) : ClickPoint.X;
                                }
                            }
                            else
                            {
                                if (_UseLimitRectangle)
                                {
                                    MousePosG.X = Math.Max(MousePosG.X, _limitRectangle.Left);
                                    MousePosG.X = Math.Min(MousePosG.X, _limitRectangle.Right);
                                    MousePosG.Y = Math.Max(MousePosG.Y, _limitRectangle.Bottom);
                                    MousePosG.Y = Math.Min(MousePosG.Y, _limitRectangle.Top);
                                }
                                ReturnValue.Left = Math.Min(ClickPoint.X, MousePosG.X);
                                ReturnValue.Right = Math.Max(ClickPoint.X, MousePosG.X);
                                ReturnValue.Top = Math.Max(ClickPoint.Y, MousePosG.Y);
                                ReturnValue.Bottom = Math.Min(ClickPoint.Y, MousePosG.Y);
                            }

                            // Example: a rectangle 80 wide and 40 high gives a radius of min(20,
                            // 10) = 10; a zero-width rectangle gives 0.
                            RoundRadius = (float)Math.Min(ReturnValue.AbsWidth / 4, ReturnValue.AbsHeight / 4);
                            pPolygon = getRoundRectPolygon(ReturnValue, RoundRadius);
                            DrawRubberLine(hDC, pPolygon, _rubberStyle, _rubberColor, _CoordinateMapper);

                            CallRectangleChanging(ReturnValue);

                            CallCurrentMousePositionChanged(new Point((int)OldMousePos.X,
                                (int)OldMousePos.Y));

                            break;

                        case (uint)Win.WM_LBUTTONUP:

                            // Erase the last rectangle
                            pPolygon = getRoundRectPolygon(ReturnValue, RoundRadius);
                            DrawRubberLine(hDC, pPolygon, _rubberStyle, _rubberColor, _CoordinateMapper);
                            // Release the device context (IMPORTANT)
                            Win.SelectClipRgn(hDC, (IntPtr)0);
                            Win.DeleteObject(hRgn);
                            gr.ReleaseHdc(hDC);
                            gr.Dispose();
                            // Release mouse
                            Win.ReleaseCapture();
                            // No small-drag collapse is applied here either.
                            CallRectangleChanged(ReturnValue);
                            return ReturnValue;

                        case (uint)Win.WM_KEYDOWN:
                            if ((short)((int)Msg.wParam) == (short)Win.VK_ESCAPE)
                            {
                                DrawRubberLine(hDC, pPolygon, _rubberStyle, _rubberColor, _CoordinateMapper);

                                Win.SelectClipRgn(hDC, (IntPtr)0);
                                Win.DeleteObject(hRgn);
                                gr.ReleaseHdc(hDC);
                                gr.Dispose();
                                Win.ReleaseCapture();
                                // _Cancelled is set before Changed runs, as in GetEllipse.
                                _Cancelled = true;
                                CallRectangleChanged(new RectF(0, 0, 0, 0));
                                return new RectF(0, 0, 0, 0);
                            }
                            break;
                    }
                }
                else
                {
                    // Let the Thread to sleep for a while ...
                    Thread.Sleep(20);
                }
            }
        }

        /// <summary>
        /// Lets the user change the corner radius of an existing rounded rectangle by moving the
        /// mouse horizontally. Returns the new factor from Tools.CalcRoundingFactor, or -1 when the
        /// click is outside the limit or Escape is pressed.
        /// </summary>
        public float ModifyRoundRect(
            PointF ClickPoint,
            Control control,
            GetRoundRectPolygonDelegate getRoundRectPolygon,
            RectF RoundRect, float OldRoundFactor)
        {
            _Cancelled = false;
            // The radius may range from 0 up to the radius for factor 1. minRoundRadius keeps the
            // starting radius, minFactor is its negation and serves as the lowest shift, and
            // maxRoundRadius is the remaining room and serves as the highest shift. Example: a
            // start radius of 10 and a full radius of 40 allow shifts from -10 to 30.
            float oldRoundRadius = Tools.CalcRoundingRadius(RoundRect, OldRoundFactor);
            float minRoundRadius = oldRoundRadius;

            float maxRoundRadius =
                Tools.CalcRoundingRadius(RoundRect, 1) - oldRoundRadius;
            float minFactor = oldRoundRadius * -1;
            float shift = 0;

            // Members
            RectF LimitRect = new RectF(_limitRectangle);
            PointF MousePosL = new PointF(ClickPoint.X, ClickPoint.Y);
            WinTypes.MSG Msg = new WinTypes.MSG();

            //1: Check the given parameters. (MousePosG should be inside the LimitRect)
            if (ClickPoint.X < _limitRectangle.Left || ClickPoint.X > _limitRectangle.Right ||
                    ClickPoint.Y < _limitRectangle.Bottom || ClickPoint.Y > _limitRectangle.Top)
            {
                // Here the limit applies even when UseLimitRectangle is false, and no position
                // delegate is consulted; the -1 leaves Cancelled false.
                return -1;
            }

            //2: Capture mouse 
            Win.SetCapture(control.Handle);
            PointF[] pPolygon;

            //3: Get the DC, restrict clipping
            Graphics gr = control.CreateGraphics();
            IntPtr hDC = gr.GetHdc();
            RectF ClipRect = _CoordinateMapper.ToViewport(_clipRectangle);
            IntPtr hRgn = Win.CreateRectRgn(
                (int)ClipRect.Left,
                (int)ClipRect.Top,
                (int)ClipRect.Right,
                (int)ClipRect.Bottom);
            Win.SelectClipRgn(hDC, hRgn);

            // The starting outline is drawn before any move, with a fixed style and gray; the
            // session's style and color properties are not used here.
            pPolygon = getRoundRectPolygon(RoundRect, oldRoundRadius);
            DrawRubberLine(hDC, pPolygon, 2, Color.Gray, _CoordinateMapper);

            //4: Start tracking
            while (true)
            {
                if (Win.PeekMessage(ref Msg, IntPtr.Zero, 0, 0, 1) == 1)
                {
                    switch ((uint)Msg.message)
                    {
                        case (uint)Win.WM_MOUSEMOVE:
                            // Compute new position.
                            PointF MousePosG = WinTools.LParamToPointF(Msg.lParam); // viewport
                            PointF OldMousePos = MousePosG;
                            MousePosG = _CoordinateMapper.ToSource(MousePosG); // wolrd

                            // Draw a new rectangle (erase the old one)
                            DrawRubberLine(hDC, pPolygon, 2, Color.Gray, _CoordinateMapper);

                            // Only horizontal movement counts: the shift is the world X drag,
                            // truncated to an integer and clamped, and the new radius is the start
                            // radius plus the shift. Example: start radius 10 and room 30; a drag
                            // 50 units right gives 40, and a drag 15 units left gives 0.
                            shift = (int)Math.Max(MousePosG.X - ClickPoint.X, minFactor);
                            shift = (int)Math.Min(shift, maxRoundRadius);

                            oldRoundRadius = minRoundRadius + shift;
                            pPolygon = getRoundRectPolygon(RoundRect, oldRoundRadius);
                            DrawRubberLine(hDC, pPolygon, 2, Color.Gray, _CoordinateMapper);

                            CallCurrentMousePositionChanged(new Point((int)OldMousePos.X,
                                (int)OldMousePos.Y));

                            break;

                        case (uint)Win.WM_LBUTTONUP:

                            // Erase the last rectangle
                            DrawRubberLine(hDC, pPolygon, 2, Color.Gray, _CoordinateMapper);
                            // Release the device context (IMPORTANT)
                            Win.SelectClipRgn(hDC, (IntPtr)0);
                            Win.DeleteObject(hRgn);
                            gr.ReleaseHdc(hDC);
                            gr.Dispose();
                            // Release mouse
                            Win.ReleaseCapture();
                            // The factor is recomputed from the final radius; no rectangle
                            // callbacks fire in this session.
                            return Tools.CalcRoundingFactor(RoundRect, oldRoundRadius);

                        case (uint)Win.WM_KEYDOWN:
                            if ((short)((int)Msg.wParam) == (short)Win.VK_ESCAPE)
                            {
                                DrawRubberLine(hDC, pPolygon, 2, Color.Gray, _CoordinateMapper);
                                Win.SelectClipRgn(hDC, (IntPtr)0);
                                Win.DeleteObject(hRgn);
                                gr.ReleaseHdc(hDC);
                                gr.Dispose();
                                Win.ReleaseCapture();
                                _Cancelled = true;
                                // -1 also marks a click outside the limit, but only Escape sets
                                // Cancelled.
                                return -1;
                            }
                            break;
                    }
                }
                else
                {
                    // Let the Thread to sleep for a while ...
                    Thread.Sleep(20);
                }
            }
        }

        // Shift ...
        //-------------------------------------------------------------------------------
        // Shift 
        //**********************************************************************
        //  Parameters given    :   -P1-    Start Point 
        //                          -P2-    Windows control
        //                          -P3-    objects to move
        //
    
        //  Parameters returned :   VectorF
        //--------------------------------------------------------------------
        //  Description :   Moves the map objects in the specified frame
        //                  Returns the vector which length equals to the length 
        //                  of the drawing tool selected shift
        //**********************************************************************
        public Vector Shift(
            Point ClickPoint,
            Control control,
            MultiPolygon mp)
        {
            // The world offset is rounded to the nearest integer on each axis.
            PointF MousePosG = new PointF(ClickPoint.X, ClickPoint.Y);
            MultiPolygonF MsF = new MultiPolygonF(mp);
            VectorF retV = Shift(
                MousePosG,
                control,
                MsF);
            return new Vector((int)Math.Round(retV.x), (int)Math.Round(retV.y));
        }

        /// <summary>
        /// Drags a copy of the outlines by the cursor's world offset from the click and returns
        /// that offset on button-up. Escape or a rejected click returns a zero vector. The method
        /// only returns the vector and does not itself move the objects passed in.
        /// </summary>
        public VectorF Shift(
            PointF ClickPoint,
            Control control,
            MultiPolygonF mp)
        {
            _Cancelled = false;
            //***********************************************************************************

            // Mebers
            bool Cancelled = false;
            bool Success = false;
            VectorF minP, maxP;

            VectorF retVector;                      //	this vector is returned
            WinTypes.MSG msg = new WinTypes.MSG();

            retVector.x = 0;
            retVector.y = 0;

            //1: Check the given parameters. (MousePosG should be inside the LimitRect)
            if (_UseLimitRectangle)
            {
                if (ClickPoint.X < _limitRectangle.Left || ClickPoint.X > _limitRectangle.Right ||
                    ClickPoint.Y < _limitRectangle.Bottom || ClickPoint.Y > _limitRectangle.Top)
                {
                    return retVector;
                }
            }
            // The click is also checked in pixels by the position delegate before any resource is
            // taken.
            if (!IsMousePositionValid(_CoordinateMapper.ToViewport(ClickPoint)))
            {
                return retVector;
            }

            //2: Capture mouse
            //3: Get the DC, restrict clipping

            Graphics gr = control.CreateGraphics();
            IntPtr hDC = gr.GetHdc();
            // Here the DC is taken before the capture, the reverse of the drawing sessions above;
            // the release order at the end is unchanged.
            Win.SetCapture(control.Handle);
            RectF ClipRect = _CoordinateMapper.ToViewport(_clipRectangle);
            IntPtr hRgn = Win.CreateRectRgn(
                (int)ClipRect.Left,
                (int)ClipRect.Top,
                (int)ClipRect.Right,
                (int)ClipRect.Bottom);
            Win.SelectClipRgn(hDC, hRgn);

            // Normalize data
            MultiPolygonF mp_current = new MultiPolygonF(mp);

            // The box must be current before the limits are computed from it.
            mp.UpdateBox();   //shows the max/min values

            minP.x = 0;
            minP.y = 0;

            maxP.x = 0;
            maxP.y = 0;

            if (_UseLimitRectangle)
            {
                // minP and maxP act as the lower and upper clamp on each axis of the offset below;
                // without the limit they stay zero and are not used.
                Tools.GetShiftLimits(mp.Box, _limitRectangle, out minP, out maxP);
            }

            // Draw the initial rectangle
            DrawRubberLine(hDC, mp_current, 2, Color.Gray, _CoordinateMapper);

            // Start the message _LOOP
            while (!Cancelled)
            {

                if (Win.PeekMessage(ref msg, IntPtr.Zero, 0, 0, 1) == 1)
                {
                    switch ((uint)msg.message)
                    {
                        case (uint)Win.WM_MOUSEMOVE:
                            // Each move erases the outline on screen first, and every path below
                            // either draws a new one or redraws the old one, so one outline stays
                            // visible.
                            DrawRubberLine(hDC, mp_current, 2, Color.Gray, _CoordinateMapper);

                            PointF ViewportMousePosG = WinTools.LParamToPoint(msg.lParam);
                            PointF MousePosG = _CoordinateMapper.ToSource(ViewportMousePosG);

                            if (_UseLimitRectangle)
                            {
                                retVector.x = MousePosG.X - ClickPoint.X;
                                retVector.y = MousePosG.Y - ClickPoint.Y;

                                // Example: a click at X 100 and a cursor at 180 give 80; with
                                // minP.x at -50 and maxP.x at 60, the offset becomes 60.
                                retVector.x = Math.Max(retVector.x, minP.x);
                                retVector.x = Math.Min(retVector.x, maxP.x);
                                retVector.y = Math.Max(retVector.y, minP.y);
                                retVector.y = Math.Min(retVector.y, maxP.y);
                            }
                            else
                            {
                                // Without the limit, the whole shifted copy is passed through the
                                // mapper's ToViewport, and its box goes with the cursor pixel to
                                // the position-and-box delegate. A refusal redraws the outline at
                                // the previous offset and skips the callbacks.
                                VectorF v_offset = new VectorF(MousePosG.X - ClickPoint.X, MousePosG.Y - ClickPoint.Y);
                                MultiPolygonF mpCheck = Tools.Shift(mp, v_offset);
                                _CoordinateMapper.ToViewport(mpCheck);
                                mpCheck.UpdateBox();
                                if (IsMousePositionAndBoxValid(ViewportMousePosG, mpCheck))
                                {
                                    retVector = v_offset;
                                }
                                else
                                {
                                    DrawRubberLine(hDC, mp_current, 2, Color.Gray, _CoordinateMapper);
                                    continue;
                                }
                            }

                            // The outline on screen is always rebuilt from the original objects
                            // plus the full offset, so it depends only on the current offset and
                            // not on earlier moves.
                            mp_current = Tools.Shift(mp, retVector);
                            DrawRubberLine(hDC, mp_current, 2, Color.Gray, _CoordinateMapper);

                            mp_current.UpdateBox();  //calculate the actual box according to new positi
                            CallRectangleChanging(mp_current.Box);

                            CallCurrentMousePositionChanged(new Point((int)ViewportMousePosG.X,
                                (int)ViewportMousePosG.Y));
                            break;

                        // Button-up ends the loop with Success false, so the code after the loop
                        // returns the tracked offset; Changed receives the moved outline's box.
                        case (uint)Win.WM_LBUTTONUP:
                            DrawRubberLine(hDC, mp_current, 2, Color.Gray, _CoordinateMapper);
                            Cancelled = true;
                            Success = false;
                            CallRectangleChanged(mp_current.Box);

                            break;

                        case (uint)Win.WM_KEYDOWN:
                            // Escape sets Success, which the code after the loop turns into a zero
                            // offset, and Changed receives an all-zero rectangle.
                            if ((short)((int)msg.wParam) == (short)Win.VK_ESCAPE)
                            {
                                // Remove the last selection rectangle
                                DrawRubberLine(hDC, mp_current, 2, Color.Gray, _CoordinateMapper);
                                Cancelled = true;
                                Success = true;
                                _Cancelled = true;
                                CallRectangleChanged(new RectF(0, 0, 0, 0));
                            }
                            break;


                    }
                }
                else
                {
                    Thread.Sleep(20);
                }
            }

            // Release the device context (IMPORTANT)
            Win.SelectClipRgn(hDC, (IntPtr)0);
            Win.DeleteObject(hRgn);
            gr.ReleaseHdc(hDC);
            gr.Dispose();
            // Release mouse
            Win.ReleaseCapture();

            // Example: a drag of (30, -12) returns (30, -12) after button-up and (0, 0) after
            // Escape.
            if (Success)
            {
                retVector.x = 0;
                retVector.y = 0;
            }

            return retVector;
        }

        //-----------------------------------------------------------------------------------
        //----------------------------------------------------------------------------
        // Streching
        //----------------------------------------------------------------------------

        public Vector Stretch(
            Point ClickPoint,
            Control control,
            StretchType stretchType,
            bool Proportional,
            MultiPolygon SimpleObjects,
            MultiPolygon[] Groups,
            float minsize)
        {
            // Each group is converted separately so the float version can stretch it as a unit;
            // the result is rounded on each axis.
            PointF MousePosG = new PointF(ClickPoint.X, ClickPoint.Y);
            MultiPolygonF SimpleObjectsF = new MultiPolygonF(SimpleObjects);
            MultiPolygonF[] GroupsF = new MultiPolygonF[Groups.Length];
            for (int i = 0; i < Groups.Length; i++)
            {
                GroupsF[i] = new MultiPolygonF(Groups[i]);
            }
            VectorF retV = Stretch(
                MousePosG,
                control,
                stretchType,
                Proportional,
                SimpleObjectsF,
                GroupsF,
                minsize);
            return new Vector((int)Math.Round(retV.x), (int)Math.Round(retV.y));
        }

        /// <summary>
        /// Drags a handle of kind stretchType and returns the cursor's world offset from the click
        /// on button-up; Escape or a click outside the limit returns a zero vector. SimpleObjects
        /// go through Tools.Stretch and each group through Tools.StretchAsGroup, all with the same
        /// offset, proportional flag and minsize.
        /// </summary>
        public VectorF Stretch(
            PointF ClickPoint,
            Control control,
            StretchType stretchType,
            bool Proportional,
            MultiPolygonF SimpleObjects,
            MultiPolygonF[] Groups,
            float minsize)
        {
            bool Cancelled = false;
            bool Success = false;
            VectorF maxP, globalMaxP, globalMinP, minP, retVector;
            _Cancelled = false;

            WinTypes.MSG msg = new WinTypes.MSG();

            retVector.x = 0;
            retVector.y = 0;

            //1: Check the given parameters. (MousePosG should be inside the LimitRect)
            if (_UseLimitRectangle)
            {
                if (ClickPoint.X < _limitRectangle.Left || ClickPoint.X > _limitRectangle.Right ||
                    ClickPoint.Y < _limitRectangle.Bottom || ClickPoint.Y > _limitRectangle.Top)
                {
                    return retVector;
                }
            }
            //2: Capture mouse
            //3: Get the DC, restrict clipping

            Graphics gr = control.CreateGraphics();
            IntPtr hDC = gr.GetHdc();
            Win.SetCapture(control.Handle);
            RectF ClipRect = _CoordinateMapper.ToViewport(_clipRectangle);
            IntPtr hRgn = Win.CreateRectRgn(
                (int)ClipRect.Left,
                (int)ClipRect.Top,
                (int)ClipRect.Right,
                (int)ClipRect.Bottom);
            Win.SelectClipRgn(hDC, hRgn);

            // globalMaxP collects the largest lower bound and globalMinP the smallest upper bound
            // across all objects, so the clamp below keeps the offset inside every object's range.
            // Example: ranges of -20 to 30 and -10 to 50 on X combine to -10 to 30. With no
            // objects they stay at the float extremes, and the clamp changes nothing.
            globalMaxP.x = float.MinValue;
            globalMaxP.y = float.MinValue;
            globalMinP.x = float.MaxValue;
            globalMinP.y = float.MaxValue;

            SimpleObjects.UpdateBox();
            if (_UseLimitRectangle)
            {
                // Limits for SimpleObjects come from each polygon's own box, counting only its
                // polygons, while each group contributes its combined box.
                for (int i = 0; i < SimpleObjects.PolygonCount; ++i)
                {
                    Tools.GetStretchLimits(
                        SimpleObjects.GetPolygon(i).Box,
                        _limitRectangle,
                        stretchType,
                        Proportional,
                        out minP,
                        out maxP);
                    globalMaxP.x = Math.Max(globalMaxP.x, minP.x);
                    globalMaxP.y = Math.Max(globalMaxP.y, minP.y);
                    globalMinP.x = Math.Min(globalMinP.x, maxP.x);
                    globalMinP.y = Math.Min(globalMinP.y, maxP.y);
                }
                for (int i = 0; i < Groups.Length; ++i)
                {
                    Groups[i].UpdateBox();
                    Tools.GetStretchLimits(
                        Groups[i].Box,
                        _limitRectangle,
                        stretchType,
                        Proportional,
                        out minP,
                        out maxP);
                    globalMaxP.x = Math.Max(globalMaxP.x, minP.x);
                    globalMaxP.y = Math.Max(globalMaxP.y, minP.y);
                    globalMinP.x = Math.Min(globalMinP.x, maxP.x);
                    globalMinP.y = Math.Min(globalMinP.y, maxP.y);
                }
            }

            // Normalize data

            MultiPolygonF SimpleObjectsCurrent = new MultiPolygonF(SimpleObjects);
            // The current copies start equal to the originals; on each move they are replaced by
            // stretching the originals with the full offset.
            MultiPolygonF[] GroupsCurrent = new MultiPolygonF[Groups.Length];
            for (int i = 0; i < Groups.Length; i++)
            {
                GroupsCurrent[i] = new MultiPolygonF(Groups[i]);
            }

            // Draw the initial rectangle
            DrawRubberLine(hDC, SimpleObjectsCurrent, 2, Color.Gray, _CoordinateMapper);
            for (int i = 0; i < Groups.Length; ++i)
            {
                DrawRubberLine(hDC, GroupsCurrent[i], 2, Color.Gray, _CoordinateMapper);
            }

            // Start the message loop
            while (!Cancelled)
            {

                if (Win.PeekMessage(ref msg, IntPtr.Zero, 0, 0, 1) == 1)
                {
                    switch ((uint)msg.message)
                    {
                        // Every outline on screen, simple and grouped, is erased before the new
                        // offset is applied.
                        case (uint)Win.WM_MOUSEMOVE:
                            DrawRubberLine(hDC, SimpleObjectsCurrent, 2, Color.Gray, _CoordinateMapper);
                            for (int i = 0; i < Groups.Length; ++i)
                            {
                                DrawRubberLine(hDC, GroupsCurrent[i], 2, Color.Gray, _CoordinateMapper);
                            }

                            PointF MousePosP = WinTools.LParamToPointF(msg.lParam);
                            PointF MousePosG = _CoordinateMapper.ToSource(MousePosP);

                            if (_UseLimitRectangle)
                            {
                                retVector.x = MousePosG.X - ClickPoint.X;
                                retVector.y = MousePosG.Y - ClickPoint.Y;

                                // Example: an offset of 45 on X with combined bounds of -10 to 30
                                // becomes 30; an offset of -25 becomes -10.
                                retVector.x = Math.Max(retVector.x, globalMaxP.x);
                                retVector.x = Math.Min(retVector.x, globalMinP.x);
                                retVector.y = Math.Max(retVector.y, globalMaxP.y);
                                retVector.y = Math.Min(retVector.y, globalMinP.y);
                            }
                            else
                            {
                                retVector.x = MousePosG.X - ClickPoint.X;
                                retVector.y = MousePosG.Y - ClickPoint.Y;
                            }


                            SimpleObjectsCurrent = Tools.Stretch(
                                SimpleObjects,
                                retVector,
                                stretchType,
                                Proportional,
                                minsize);
                            for (int i = 0; i < Groups.Length; ++i)
                            {
                                GroupsCurrent[i] = Tools.StretchAsGroup(
                                    Groups[i],
                                    retVector,
                                    stretchType,
                                    Proportional,
                                    minsize);
                            }

                            DrawRubberLine(hDC, SimpleObjectsCurrent, 2, Color.Gray, _CoordinateMapper);
                            for (int i = 0; i < Groups.Length; ++i)
                            {
                                DrawRubberLine(hDC, GroupsCurrent[i], 2, Color.Gray, _CoordinateMapper);
                            }

                            // Changing receives the combined box of all stretched outlines,
                            // refreshed by GetBoundingBox.
                            CallRectangleChanging(
                                GetBoundingBox(SimpleObjectsCurrent, GroupsCurrent));

                            CallCurrentMousePositionChanged(new Point((int)MousePosP.X,
                                (int)MousePosP.Y));
                            break;

                        // Button-up erases the outlines and leaves Success false, so the tracked
                        // offset is returned.
                        case (uint)Win.WM_LBUTTONUP:
                            DrawRubberLine(hDC, SimpleObjectsCurrent, 2, Color.Gray, _CoordinateMapper);
                            for (int i = 0; i < Groups.Length; ++i)
                            {
                                DrawRubberLine(hDC, GroupsCurrent[i], 2, Color.Gray, _CoordinateMapper);
                            }
                            Cancelled = true;
                            Success = false;
                            CallRectangleChanged(
                                GetBoundingBox(SimpleObjectsCurrent, GroupsCurrent));

                            break;

                        case (uint)Win.WM_KEYDOWN:
                            // Escape sets Success, so the offset returned after the loop is zero,
                            // and Changed receives an all-zero rectangle.
                            if ((short)((int)msg.wParam) == (short)Win.VK_ESCAPE)
                            {
                                DrawRubberLine(hDC, SimpleObjectsCurrent, 2, Color.Gray, _CoordinateMapper);
                                for (int i = 0; i < Groups.Length; ++i)
                                {
                                    DrawRubberLine(hDC, GroupsCurrent[i], 2, Color.Gray,
                                        _CoordinateMapper);
                                }
                                Cancelled = true;
                                Success = true;
                                _Cancelled = true;
                                CallRectangleChanged(new RectF(0, 0, 0, 0));
                            }
                            break;


                    }
                }
                else
                {
                    Thread.Sleep(20);
                }
            }

            // Release the device context (IMPORTANT)
            Win.SelectClipRgn(hDC, (IntPtr)0);
            Win.DeleteObject(hRgn);
            gr.ReleaseHdc(hDC);
            gr.Dispose();

            // Release mouse
            Win.ReleaseCapture();

            // Example: a drag of (15, 8) returns (15, 8) after button-up and (0, 0) after Escape.
            if (Success)
            {
                retVector.x = 0;
                retVector.y = 0;
            }

            return retVector;
        }

        /// <summary>
        /// Scales the objects about fixedPoint by one factor that follows the cursor and returns it
        /// on button-up. Escape or a click outside the limit returns 1, and no limit clamping is
        /// applied during the drag.
        /// </summary>
        public float Stretch( //Centered
            PointF ClickPoint,
            Control control,
            PointF fixedPoint,
            MultiPolygonF SimpleObjects,
            float minsize)
        {
            bool Cancelled = false;
            bool Success = false;
            float retFact;
            _Cancelled = false;
            WinTypes.MSG msg = new WinTypes.MSG();


            // 1 is the value returned by every path that ends without a button-up.
            retFact = 1;

            //1: Check the given parameters. (MousePosG should be inside the LimitRect)
            if (_UseLimitRectangle)
            {
                if (ClickPoint.X < _limitRectangle.Left || ClickPoint.X > _limitRectangle.Right ||
                    ClickPoint.Y < _limitRectangle.Bottom || ClickPoint.Y > _limitRectangle.Top)
                {
                    return retFact;
                }
            }
            //2: Capture mouse
            //3: Get the DC, restrict clipping

            Graphics gr = control.CreateGraphics();
            IntPtr hDC = gr.GetHdc();
            Win.SetCapture(control.Handle);
            RectF ClipRect = _CoordinateMapper.ToViewport(_clipRectangle);
            IntPtr hRgn = Win.CreateRectRgn(
                (int)ClipRect.Left,
                (int)ClipRect.Top,
                (int)ClipRect.Right,
                (int)ClipRect.Bottom);
            Win.SelectClipRgn(hDC, hRgn);

            // Normalize data
            SimpleObjects.UpdateBox();
            // The shown copy starts as the original and is replaced on each move.
            MultiPolygonF SimpleObjectesCurrent = new MultiPolygonF(SimpleObjects);


            // Draw the initial rectangle
            DrawRubberLine(hDC, SimpleObjectesCurrent, 2, Color.Gray, _CoordinateMapper);

            // Start the message loop
            while (!Cancelled)
            {

                if (Win.PeekMessage(ref msg, IntPtr.Zero, 0, 0, 1) == 1)
                {
                    switch ((uint)msg.message)
                    {
                        case (uint)Win.WM_MOUSEMOVE:

                            DrawRubberLine(hDC, SimpleObjectesCurrent, 2, Color.Gray, _CoordinateMapper);
                            PointF OldMousePos = WinTools.LParamToPointF(msg.lParam);
                            PointF MousePosG = _CoordinateMapper.ToSource(OldMousePos);
                            // The factor is the ratio of the cursor's distance from fixedPoint to
                            // the click's distance, per axis. Example: fixed (0,0), click (10,10),
                            // mouse (20,15) gives 2 and 1.5. If ClickPoint shares an X or Y with
                            // fixedPoint, that axis gives 0 and the other axis decides.
                            float factorX = ClickPoint.X == fixedPoint.X ? 0 : (MousePosG.X - fixedPoint.X) /
                                (float)(ClickPoint.X - fixedPoint.X);
                            float factorY = ClickPoint.Y == fixedPoint.Y ? 0 : (MousePosG.Y - fixedPoint.Y) /
                                (float)(ClickPoint.Y - fixedPoint.Y);

                            // The axis with the larger absolute factor wins, and its sign is kept.
                            // Example: factors 2 and -3 give -3; when both are 0, the factor is 0.
                            if (Math.Abs(factorX) > Math.Abs(factorY))
                            {
                                retFact = factorX;
                            }
                            else
                            {
                                retFact = factorY;
                            }

                            // Each move rescales the original objects, not the previous result,
                            // and passes minsize on to Tools.CenteredStretch.
                            SimpleObjectesCurrent = Tools.CenteredStretch(
                                             SimpleObjects,
                                             retFact,
                                             fixedPoint,
                                             minsize);

                            DrawRubberLine(hDC, SimpleObjectesCurrent, 2, Color.Gray, _CoordinateMapper);

                            // An empty group array makes the bounds those of the stretched objects
                            // alone.
                            CallRectangleChanging(
                                GetBoundingBox(SimpleObjectesCurrent, new MultiPolygonF[0]));

                            CallCurrentMousePositionChanged(new Point((int)OldMousePos.X,
                                (int)OldMousePos.Y));
                            break;

                        case (uint)Win.WM_LBUTTONUP:
                            DrawRubberLine(hDC, SimpleObjectesCurrent, 2, Color.Gray, _CoordinateMapper);
                            Cancelled = true;
                            Success = false;
                            CallRectangleChanged(
                                GetBoundingBox(SimpleObjectesCurrent, new MultiPolygonF[0]));

                            break;

                        case (uint)Win.WM_KEYDOWN:
                            if ((short)((int)msg.wParam) == (short)Win.VK_ESCAPE)
                            {
                                // Remove the last selection rectangle
                                DrawRubberLine(hDC, SimpleObjectesCurrent, 2, Color.Gray, _CoordinateMapper);
                                Cancelled = true;
                                Success = true;
                                _Cancelled = true;
                                CallRectangleChanged(new RectF(0, 0, 0, 0));
                            }
                            break;


                    }
                }
                else
                {
                    Thread.Sleep(20);
                }
            }

            // Release the device context (IMPORTANT)
            Win.SelectClipRgn(hDC, (IntPtr)0);
            Win.DeleteObject(hRgn);
            gr.ReleaseHdc(hDC);
            gr.Dispose();

            // Release mouse
            Win.ReleaseCapture();

            // Escape sets Success, which resets the factor to 1 here.
            if (Success)
            {
                retFact = 1;
            }
            return retFact;
        }

        ///-----------------------------------------------------------------------------------

        public Vector ShiftPolyPoint(
            Point p,
            Point[] ConnectedPoints,
            Control control)
        {
            // The result is rounded to integers on each axis.
            PointF MousePosG = new PointF(p.X, p.Y);
            PointF[] MousePosGArray = Tools.Copy(ConnectedPoints);

            VectorF tmp = ShiftPolyPoint(
                MousePosG,
                MousePosGArray,
                control);

            return new Vector((int)Math.Round(tmp.x), (int)Math.Round(tmp.y));
        }

        /// <summary>
        /// Moves a single vertex p: lines from it to each connected point follow the cursor, and
        /// the world offset from p to the last accepted position is returned on button-up. Escape
        /// returns a zero vector, and no rectangle callbacks fire.
        /// </summary>
        public VectorF ShiftPolyPoint(
            PointF p,
            PointF[] ConnectedPoints,
            Control control)
        {

            //***********************************************************************************
            // Module      :   ShiftPolyPoint
            //----------------------------------------------------------------------------
            // Parameters given    :   P1 (System.Drawing.PointF)
            //                         - P2 (System.Drawing.PointF[])
            //                         - P3 (System.Windows.Forms.Control)
            //
            // Parameters returned :   VectorF
            //----------------------------------------------------------------------------
            // Description :   Moves a polygon point connected to the given points
            //                 and returns the shift vector.
            //----------------------------------------------------------------------------
            //***********************************************************************************

            // Mebers
            bool Cancelled = false;
            bool Success = false;
            VectorF MousePosG;
            _Cancelled = false;
            WinTypes.MSG msg = new WinTypes.MSG();


            MousePosG.x = 0;
            MousePosG.y = 0;

            //1: Check the given parameters. (MousePosG should be inside the LimitRect)
            if (_UseLimitRectangle)
            {
                if (p.X < _limitRectangle.Left | p.X > _limitRectangle.Right ||
                    p.Y < _limitRectangle.Bottom || p.Y > _limitRectangle.Top)
                {
                    return MousePosG;
                }
            }
            //2: Capture mouse
            //3: Get the DC, restrict clipping

            Graphics gr = control.CreateGraphics();
            IntPtr hDC = gr.GetHdc();
            Win.SetCapture(control.Handle);
            RectF ClipRect = _CoordinateMapper.ToViewport(_clipRectangle);
            IntPtr hRgn = Win.CreateRectRgn(
                (int)ClipRect.Left,
                (int)ClipRect.Top,
                (int)ClipRect.Right,
                (int)ClipRect.Bottom);
            Win.SelectClipRgn(hDC, hRgn);

            // Draw the initial rectangle
            for (int i = 0; i < ConnectedPoints.Length; i++)
            {
                // The initial red lines run from p to each connected point in world coordinates
                // and are erased by the same call at the end.
                DrawRubberLine(hDC, p, ConnectedPoints[i], 1, Color.Red, _CoordinateMapper);
            }

            // Start the message loop
            PointF OldMousePosP = p;
            // OldMousePosP holds the last accepted world position of the vertex, starting at p;
            // the lines on screen always run from it.
            while (!Cancelled)
            {
                if (Win.PeekMessage(ref msg, IntPtr.Zero, 0, 0, 1) == 1)
                {
                    switch ((uint)msg.message)
                    {
                        case (uint)Win.WM_MOUSEMOVE:
                            for (int i = 0; i < ConnectedPoints.Length; i++)
                            {
                                DrawRubberLine(hDC, OldMousePosP, ConnectedPoints[i], 1, Color.Red, _CoordinateMapper);
                            }
                            PointF ViewportMousePosG = WinTools.LParamToPointF(msg.lParam);
                            PointF MousePosP = ViewportMousePosG;
                            MousePosP = _CoordinateMapper.ToSource(MousePosP);

                            if (_UseLimitRectangle)
                            {
                                // A cursor outside the limit redraws the lines just erased and
                                // keeps the previous position; the break leaves the switch, not
                                // the loop.
                                if (!_limitRectangle.IsPointInsideL(MousePosP))
                                {
                                    for (int i = 0; i < ConnectedPoints.Length; i++)
                                    {
                                        DrawRubberLine(hDC, OldMousePosP, ConnectedPoints[i], 1, Color.Red, _CoordinateMapper);
                                    }
                                    break;
                                }
                            }

                            // An accepted pixel moves the vertex and redraws the lines; a rejected
                            // one redraws them at the old position.
                            if (IsMousePositionValid(ViewportMousePosG))
                            {
                                OldMousePosP = MousePosP;

                                for (int i = 0; i < ConnectedPoints.Length; i++)
                                {
                                    DrawRubberLine(hDC, OldMousePosP, ConnectedPoints[i], 1, Color.Red, _CoordinateMapper);
                                }
                                CallCurrentMousePositionChanged(new Point((int)ViewportMousePosG.X,
                                   (int)ViewportMousePosG.Y));
                            }
                            else
                            {
                                for (int i = 0; i < ConnectedPoints.Length; i++)
                                {
                                    DrawRubberLine(hDC, OldMousePosP, ConnectedPoints[i], 1, Color.Red, _CoordinateMapper);
                                }
                            }
                            break;

                        // The offset uses the last accepted position, so a button-up after
                        // rejected moves returns where the lines were last shown. Example: p at
                        // (10,10) and a last accepted position of (25,4) return (15,-6).
                        case (uint)Win.WM_LBUTTONUP:
                            // return the vector
                            MousePosG.x = OldMousePosP.X - p.X;
                            MousePosG.y = OldMousePosP.Y - p.Y;
                            Success = true;
                            Cancelled = true;

                            break;

                        case (uint)Win.WM_KEYDOWN:
                            if ((short)((int)msg.wParam) == (short)Win.VK_ESCAPE)
                            {
                                Success = false;
                                Cancelled = true;
                                _Cancelled = true;
                            }
                            break;


                    }
                }
                else
                {
                    Thread.Sleep(20);
                }
            }

            // Whichever way the loop ended, the final lines are erased here.
            for (int i = 0; i < ConnectedPoints.Length; i++)
            {
                DrawRubberLine(hDC, OldMousePosP, ConnectedPoints[i], 1, Color.Red, _CoordinateMapper);
            }

            // Release the device context (IMPORTANT)
            Win.SelectClipRgn(hDC, (IntPtr)0);
            Win.DeleteObject(hRgn);
            gr.ReleaseHdc(hDC);
            gr.Dispose();
            // Release mouse
            Win.ReleaseCapture();

            if (!Success)
            {
                MousePosG.x = 0;
                MousePosG.y = 0;
            }

            return MousePosG;
        }

        // rotarion

        public double Rotate(
            Point ClickPoint,
            Point Origin,
            double CurrentAngle,
            MultiPolygon mp,
            Control control)
        {
            // Points and objects are converted to float; the angle comes back unchanged.
            return Rotate(
                new PointF(ClickPoint.X, ClickPoint.Y),
                new PointF(Origin.X, Origin.Y),
                CurrentAngle,
                new MultiPolygonF(mp),
                control);
        }

        //***********************************************************************************

        public double Rotate(
            PointF ClickPoint,
            PointF Origin,
            double CurrentAngle,
            MultiPolygonF mp,
            Control control)
        {
            //***********************************************************************************
            // Module      :   Rotate
            //----------------------------------------------------------------------------
            // Parameters given    :   P1 (System.Drawing.PointF)
            //                         P2 (System.Drawing.PointF)
            //                         P3 (double)
            //                         P4 (MultiPolygonF)
            //                         P5 (System.Windows.Forms.Control)
            //
            // Parameters returned :   double
            //----------------------------------------------------------------------------
            // Description :   Rotates the objects around the origin following the mouse;
            //                 returns the new angle, or -1 if cancelled.
            //----------------------------------------------------------------------------
            //***********************************************************************************

            // Mebers
            bool Cancelled = false;
            // Local loop flag; Success is set only by Escape in this method.
            bool Success = false;
            double retRotation;
            double DragStartAngle;
            _Cancelled = false;
            WinTypes.MSG msg = new WinTypes.MSG();
            PointF MousePosP;

            retRotation = 0;

            // Angles are measured in pixels around the origin's pixel position, so the cursor
            // needs no conversion to world on each move.
            PointF ViewportOrigin = _CoordinateMapper.ToViewport(Origin);
            MousePosP = _CoordinateMapper.ToViewport(ClickPoint);
            DragStartAngle = Tools.GetRotationAngle(MousePosP, ViewportOrigin);

            //2: Capture mouse
            //3: Get the DC, restrict clipping
            Graphics gr = control.CreateGraphics();
            IntPtr hDC = gr.GetHdc();
            Win.SetCapture(control.Handle);
            RectF ClipRect = _CoordinateMapper.ToViewport(_clipRectangle);
            IntPtr hRgn = Win.CreateRectRgn(
                (int)ClipRect.Left,
                (int)ClipRect.Top,
                (int)ClipRect.Right,
                (int)ClipRect.Bottom);
            Win.SelectClipRgn(hDC, hRgn);

            MultiPolygonF PolyVector = new MultiPolygonF(mp);
            // newPolyVector is the objects rotated by minus CurrentAngle; each move rotates it by
            // the full new angle from there, so the outline never accumulates rotation across
            // moves.
            MultiPolygonF  newPolyVector = PolyVector.RotateL(Origin, CurrentAngle * (-1));

            // Draw the initial rectangle
            DrawRubberLine(hDC, PolyVector, 2, Color.Gray, _CoordinateMapper);

            // Start the message loop
            while (!Cancelled)
            {

                if (Win.PeekMessage(ref msg, IntPtr.Zero, 0, 0, 1) == 1)
                {
                    switch ((uint)msg.message)
                    {
                        case (uint)Win.WM_MOUSEMOVE:
                            DrawRubberLine(hDC, PolyVector, 2, Color.Gray, _CoordinateMapper);
                            PointF OldMousePos = WinTools.LParamToPointF(msg.lParam);
                            PointF MousePosG = OldMousePos;
                            double CursorAngle = Tools.GetRotationAngle(MousePosG, ViewportOrigin);
                            // The drag adds the cursor's turn since the click to the current
                            // angle. Example: CurrentAngle 30, DragStartAngle 90 and a cursor
                            // angle of 120 give 60 before NormalizeAngle.
                            retRotation = Tools.NormalizeAngle(CursorAngle + (CurrentAngle - DragStartAngle));
                            PolyVector = newPolyVector.RotateL(Origin, retRotation);
                            DrawRubberLine(hDC, PolyVector, 2, Color.Gray, _CoordinateMapper);

                            CallCurrentMousePositionChanged(new Point((int)OldMousePos.X,
                                (int)OldMousePos.Y));

                            break;

                        case (uint)Win.WM_LBUTTONUP:
                            DrawRubberLine(hDC, PolyVector, 2, Color.Gray, _CoordinateMapper);
                            Cancelled = true;
                            Success = false;

                            break;

                        case (uint)Win.WM_KEYDOWN:
                            if ((short)((int)msg.wParam) == (short)Win.VK_ESCAPE)
                            {
                                DrawRubberLine(hDC, PolyVector, 2, Color.Gray, _CoordinateMapper);
                                Cancelled = true;
                                Success = true;
                                _Cancelled = true;
                            }
                            break;


                    }
                }
                else
                {
                    Thread.Sleep(20);
                }
            }

            // The outline drawn last is erased on button-up and on Escape; the DC is released after the
            // capture here.
            Win.SelectClipRgn(hDC, (IntPtr)0);
            Win.DeleteObject(hRgn);
            Win.ReleaseCapture();
            gr.ReleaseHdc(hDC);
            gr.Dispose();

            // Button-up leaves Success false and returns the tracked angle, while Escape returns
            // -1. A button-up before any move returns 0.
            if (Success == false)
            {
                return retRotation;
            }
            else
                return -1;


        }

        // mouse scroll
        //----------------------------------------------------------------------------
        // MouseScroll

        public Vector MouseScroll(Point ClickPoint, Control control, Image image, Color bkColor,
            out RECTANGLE HorizontalInvalidRect, out RECTANGLE VerticalInvalidRect)
        {
            //***********************************************************************************
            // Module      :   MouseScroll
            //----------------------------------------------------------------------------
            // Parameters given    :   P1 (System.Drawing.point)
            //                         P2 (System.Windows.forms.control)
            //                         P3 (System.Drawing.Image)
            //                         P4 (color)
            //
            // Parameters returned :   Vector(int, int)
            //----------------------------------------------------------------------------
            // Description :   
            // Scrolls the image using mouse movement
            //----------------------------------------------------------------------------
            //***********************************************************************************

            WinTypes.MSG msg = new WinTypes.MSG();
            // Drags a bitmap of the view with the mouse, fills the uncovered strips with the
            // background color, and returns the last pixel offset from the click when the left or
            // middle button is released. The out rectangles hold the strips uncovered by the last
            // move.
            Vector ret = new Vector(0, 0);
            bool cancelled = false;
            int x = 0, y = 0;

            System.Drawing.Point OldPoint = new System.Drawing.Point(ClickPoint.X, ClickPoint.Y);
            // _clipRectangle is used as pixels here, with Bottom below Top, unlike the world
            // mapping in the other sessions.
            System.Drawing.Rectangle ClipRect = new System.Drawing.Rectangle((int)_clipRectangle.Left,
                (int)_clipRectangle.Top, (int)(_clipRectangle.Right - _clipRectangle.Left), (int)(_clipRectangle.Bottom - _clipRectangle.Top));

            HorizontalInvalidRect = new RECTANGLE(0, 0, 0, 0);
            VerticalInvalidRect = new RECTANGLE(0, 0, 0, 0);

            Graphics gr = control.CreateGraphics();

            gr.SetClip(new RectangleF(_clipRectangle.Left, _clipRectangle.Top,
                _clipRectangle.Right - _clipRectangle.Left, _clipRectangle.Bottom - _clipRectangle.Top));
            IntPtr hWnd = control.Handle;
            Win.SetCapture(hWnd);
            Brush BkBrush = new SolidBrush(bkColor);

            while (!cancelled)
            {
                // Only mouse messages, WM_MOUSEFIRST through WM_MOUSEWHEEL, are taken from the
                // queue, so keyboard messages wait and Escape does not end this session.
                if (Win.PeekMessage(ref msg, IntPtr.Zero, Win.WM_MOUSEFIRST, Win.WM_MOUSEWHEEL, 1) == 1)
                {
                    switch ((uint)msg.message)
                    {
                        case (uint)Win.WM_MOUSEMOVE:
                            System.Drawing.Point NewPoint = WinTools.LParamToPoint(msg.lParam);

                            // The offset is always measured from the click, not from the previous
                            // move.
                            x = NewPoint.X - OldPoint.X;
                            y = NewPoint.Y - OldPoint.Y;

                            // The image moved by the offset uncovers a strip |x| wide on the side
                            // it moved away from and a strip |y| high likewise. Example: a clip of
                            // 0 to 400 by 0 to 300 and an offset of (30, -10) fill the left strip
                            // from 0 to 30 and the bottom strip from 290 to 300.
                            int x1 = x > 0 ? ClipRect.Left : ClipRect.Right + x;
                            int y1 = y > 0 ? ClipRect.Top : ClipRect.Bottom + y;
                            Rectangle invalidRectH = new Rectangle(x1, ClipRect.Top, Math.Abs(x), ClipRect.Bottom - ClipRect.Top);
                            Rectangle invalidRectV = new Rectangle(ClipRect.Left, y1, ClipRect.Right - ClipRect.Left, Math.Abs(y));

                            gr.FillRectangle(BkBrush, invalidRectH);
                            gr.FillRectangle(BkBrush, invalidRectV);
                            // The image is drawn with its top-left corner at the clip origin plus
                            // the offset.
                            gr.DrawImage(image, ClipRect.Left + x, ClipRect.Top + y);

                            // HorizontalInvalidRect receives the full-width strip and
                            // VerticalInvalidRect the full-height one.
                            HorizontalInvalidRect.Set(invalidRectV.Left, invalidRectV.Top,
                                invalidRectV.Right, invalidRectV.Bottom);
                            VerticalInvalidRect.Set(invalidRectH.Left, invalidRectH.Top,
                                invalidRectH.Right, invalidRectH.Bottom);

                            break;

                        case (uint)Win.WM_LBUTTONUP:
                        case (uint)Win.WM_MBUTTONUP:
                            // A release returns the last offset; a release with no move returns
                            // (0,0) and leaves both strips empty.
                            ret.x = x; ret.y = y;
                            cancelled = true;
                            break;
                    }
                }
                else
                {
                    Thread.Sleep(20);
                }
            }

            // The brush, capture, clip and Graphics created for this session are released after
            // the loop ends.
            BkBrush.Dispose();
            Win.ReleaseCapture();
            gr.ResetClip();
            gr.Dispose();

            return ret;
        }

        #region drawing functions
        //-----------------------------------------------------------------
        // Public functions
        public static void DrawRubberLine(Graphics g,
            PointF p0, PointF p1,
            int penStyle, Color color)
        {
            // Takes the HDC from the Graphics for one line and releases it; with no mapper, the
            // points are used as pixels.
            IntPtr hDC = g.GetHdc();

            DrawRubberLine(hDC, p0, p1, penStyle, color, null);
            g.ReleaseHdc(hDC);
        }

        // DrawLine: PointF units
        public static void DrawRubberLine(IntPtr hdc,
            PointF p0, PointF p1,
            int penStyle, Color color, ICoordinateMapper mapper)
        {
            // With a mapper, world points are converted to pixels; with null, they are taken as
            // pixels already. Coordinates are truncated to integers.
            if (mapper != null)
            {
                p0 = mapper.ToViewport(p0);
                p1 = mapper.ToViewport(p1);
            }
            // R2_NOTXORPEN makes drawing the same line twice restore the pixels, which is how
            // every tracking method erases outlines. The old mode is restored at the end so other
            // drawing on the DC is unaffected.
            int oldRopMode = Win.SetROP2(hdc, Win.R2_NOTXORPEN);

            // Width 0 gives a one-pixel pen regardless of mapping.
            IntPtr hPen = Win.CreatePen(
                penStyle,
                0,
                WinTools.GetRGB(color));
            IntPtr oldPen = Win.SelectObject(
                hdc,
                hPen);
            WinTypes.POINT p = new WinTypes.POINT();
            Win.MoveToEx(hdc, (int)p0.X, (int)p0.Y, ref p);
            Win.LineTo(hdc, (int)p1.X, (int)p1.Y);

            // SelectObject returns the pen that was selected, here the one created above, so this
            // call restores the old pen and deletes the new one in one step.
            Win.DeleteObject(Win.SelectObject(
                hdc,
                oldPen));
            Win.SetROP2(hdc, oldRopMode);
        }

        // DrawLine: system units
        public static void DrawRubberLine(IntPtr hdc,
            Point p0, Point p1,
            int penStyle, Color color)
        {
            // Same inverting draw with integer pixel points and no mapper.
            int oldRopMode = Win.SetROP2(hdc, Win.R2_NOTXORPEN);

            IntPtr hPen = Win.CreatePen(
                penStyle,
                0,
                WinTools.GetRGB(color));

            IntPtr oldPen = Win.SelectObject(
                hdc,
                hPen);
            WinTypes.POINT p = new WinTypes.POINT();
            Win.MoveToEx(hdc, p0.X, p0.Y, ref p);
            Win.LineTo(hdc, p1.X, p1.Y);

            Win.DeleteObject(Win.SelectObject(
                hdc,
                oldPen));
            Win.SetROP2(hdc, oldRopMode);
        }

        // DrawLine: system untis, custom penWidth
        public static void DrawRubberLine(IntPtr hdc,
            Point p0, Point p1,
            int penStyle,
            int penWidth,
            Color color)
        {
            // Same inverting draw with a caller-chosen pen width in pixels.
            int oldRopMode = Win.SetROP2(hdc, Win.R2_NOTXORPEN);

            IntPtr hPen = Win.CreatePen(
                penStyle,
                penWidth,
                WinTools.GetRGB(color));
            IntPtr oldPen = Win.SelectObject(
                hdc,
                hPen);
            WinTypes.POINT p = new WinTypes.POINT();
            Win.MoveToEx(hdc, p0.X, p0.Y, ref p);
            Win.LineTo(hdc, p1.X, p1.Y);

            Win.DeleteObject(Win.SelectObject(
                hdc,
                oldPen));
            Win.SetROP2(hdc, oldRopMode);
        }

        // DrawPolyline
        public static void DrawRubberLine(IntPtr hdc,
            PointF[] points,
            int penStyle, Color color, ICoordinateMapper mapper)
        {
            // Fewer than two points draw nothing and touch no GDI state.
            if (points.Length < 2)
            {
                return;
            }

            int oldRopMode = Win.SetROP2(hdc, Win.R2_NOTXORPEN);

            IntPtr hPen = Win.CreatePen(
                penStyle,
                0,
                WinTools.GetRGB(color));

            IntPtr oldPen = Win.SelectObject(
                hdc,
                hPen);

            WinTypes.POINT p = new WinTypes.POINT();
            PointF pPoint;

            // Each vertex is mapped on its own and truncated, and the path is drawn as connected
            // segments with no closing edge unless the array repeats its first point.
            if (mapper != null)
            {
                pPoint = mapper.ToViewport(points[0]);
                Win.MoveToEx(hdc, (int)pPoint.X, (int)pPoint.Y, ref p);
            }
            else
                Win.MoveToEx(hdc, (int)points[0].X, (int)points[0].Y, ref p);

            for (int i = 1; i < points.Length; i++)
            {
                if (mapper != null)
                {
                    pPoint = mapper.ToViewport(points[i]);
                    Win.LineTo(hdc, (int)pPoint.X, (int)pPoint.Y);
                }
                else
                    Win.LineTo(hdc, (int)points[i].X, (int)points[i].Y);
            }

            Win.DeleteObject(Win.SelectObject(
                hdc,
                oldPen));
            Win.SetROP2(hdc, oldRopMode);
        }
        /// <summary>
        /// Polygons are drawn through the mapper. Ellipses and rounded rectangles are first turned
        /// into pixel polygons by the mapper and then drawn with a null mapper, so they are not
        /// converted twice; the mapper must therefore be present whenever they exist.
        /// </summary>
        public static void DrawRubberLine(IntPtr hdc,
            MultiPolygonF mp,
            int penStyle, Color color, ICoordinateMapper mapper)
        {

            for (int i = 0; i < mp.PolygonCount; ++i)
            {
                DrawRubberLine(hdc, mp.GetPolygon(i).Points, penStyle, color,
                    mapper);
            }
            for (int i = 0; i < mp.EllipseCount; ++i)
            {
                PointF[] pts = mapper.GetViewportEllipsePolygon(mp.GetEllipse(i));
                DrawRubberLine(hdc, pts, penStyle, color, null);
            }
            for (int i = 0; i < mp.RoundRectCount; ++i)
            {
                RoundRectDescriptionF r = mp.GetRoundRect(i);
                PointF[] pts = mapper.GetViewportRoundRectPolygon(r.Rectangle, r.RoundRadius);
                DrawRubberLine(hdc, pts, penStyle, color, null);
            }
        }

        // DrawEllipse
        public static void DrawRubberEllipse(IntPtr hdc,
            RectF ellipseRect,
            int penStyle, Color color, ICoordinateMapper mapper)
        {
            // The mapper returns pixel points, so they are drawn with no further mapping.
            PointF[] EllipsePoints =
                mapper.GetViewportEllipsePolygon(ellipseRect);

            DrawRubberLine(hdc, EllipsePoints, penStyle, color, null);
        }

        public static void DrawRubberCircle(IntPtr hdc,
            PointF p, int radius, Color color)
        {
            // Draws a circle outline of the given pixel radius with the inverting pen, so a second
            // identical call removes it.
            int oldRopMode = Win.SetROP2(hdc, Win.R2_NOTXORPEN);

            // The stock null brush is selected and later only deselected, since stock objects are
            // not deleted.
            IntPtr hStockObject = Win.GetStockObject(Win.NULL_BRUSH);

            IntPtr hPen = Win.CreatePen(
                0, // solid
                0, // n-bit width
                WinTools.GetRGB(color));

            IntPtr oldBrush = Win.SelectObject(
                hdc,
                hStockObject);
            IntPtr oldPen = Win.SelectObject(
                hdc,
                hPen);

            // Giving Arc the same start and end point draws the complete ellipse, here the circle
            // in the box from p minus radius to p plus radius.
            Point pFrom = new Point((int)(p.X - radius), (int)p.Y);

            Win.Arc(hdc,
                (int)p.X - radius,
                (int)p.Y - radius,
                (int)p.X + radius,
                (int)p.Y + radius,
                pFrom.X, pFrom.Y,
                pFrom.X, pFrom.Y);
            Win.DeleteObject(Win.SelectObject(hdc, oldPen));
            Win.SelectObject(hdc, oldBrush);
            Win.SetROP2(hdc, oldRopMode);
        }

        #endregion

        //----------------------------------------------------------------------------
        // Utilities
        //----------------------------------------------------------------------------
        private void Init(
            RectF LimitRectangle,
            RectF ClipRectangle,
            ICoordinateMapper mapper)
        {
            // Sets the rectangles, mapper and default pen; the rectangle callbacks are cleared,
            // and the other delegates keep their field defaults.
            _limitRectangle = LimitRectangle;
            _clipRectangle = ClipRectangle;
            _CoordinateMapper = mapper;

            _rubberStyle = Win.PS_SOLID;
            _rubberColor = Color.Black;

            _RectangleChanging = null;
            _RectangleChanged = null;
        }

        private void Init(
            RectF ClipRectangle,
            ICoordinateMapper mapper)
        {
            // Same as the full Init except that _limitRectangle is left unassigned.
            _clipRectangle = ClipRectangle;
            _CoordinateMapper = mapper;

            _rubberStyle = Win.PS_SOLID;
            _rubberColor = Color.Black;

            _RectangleChanging = null;
            _RectangleChanged = null;
        }

        /// <summary>
        /// Truncates each edge to an integer before the callback. Example: Left 10.9 and Top -2.5
        /// become 10 and -2.
        /// </summary>
        private void CallRectangleChanging(RectF CurrentRect)
        {
            if (_RectangleChanging != null)
            {
                _RectangleChanging(new RECTANGLE(
                    (int)CurrentRect.Left,
                    (int)CurrentRect.Top,
                    (int)CurrentRect.Right,
                    (int)CurrentRect.Bottom));
            }
        }

        private void CallRectangleChanging(RECTANGLE CurrentRect)
        {
            if (_RectangleChanging != null)
            {
                _RectangleChanging(CurrentRect);
            }
        }

        /// <summary>
        /// Same truncation as for Changing; the all-zero rectangles used on Escape pass through as
        /// zeros.
        /// </summary>
        private void CallRectangleChanged(RectF CurrentRect)
        {
            if (_RectangleChanged != null)
            {
                _RectangleChanged(new RECTANGLE(
                    (int)CurrentRect.Left,
                    (int)CurrentRect.Top,
                    (int)CurrentRect.Right,
                    (int)CurrentRect.Bottom));
            }
        }

        private void CallRectangleChanged(RECTANGLE CurrentRect)
        {
            if (_RectangleChanged != null)
            {
                _RectangleChanged(CurrentRect);
            }
        }

        private void CallCurrentMousePositionChanged(Point pxlPoint)
        {
            if (_CurrentMousePositionChanged != null)
            {
                _CurrentMousePositionChanged(pxlPoint);
            }
        }

        /// <summary>
        /// Both points are truncated to integers before measuring; with no delegate the distance is
        /// 0.
        /// </summary>
        private float CallGetDistance(PointF pL0, PointF pL1)
        {
            if (_GetDistance != null)
            {
                return _GetDistance(
                    new Point((int)pL0.X, (int)pL0.Y),
                    new Point((int)pL1.X, (int)pL1.Y));
            }
            return 0;
        }

        private void CallPolylineLenghtChanged(float TotalLength, float LastSectorLength)
        {
            if (_PolylineLenghtChanged != null)
            {
                _PolylineLenghtChanged(TotalLength, LastSectorLength);
            }
        }

        /// <summary>
        /// Truncates to integer pixels before checking.
        /// </summary>
        private bool IsMousePositionValid(PointF MousePosP)
        {
            return IsMousePositionValid(new Point(
                (int)MousePosP.X, (int)MousePosP.Y));
        }

        /// <summary>
        /// With no delegate, every position is accepted.
        /// </summary>
        private bool IsMousePositionValid(Point MousePosP)
        {
            if (_CheckMousePosition != null)
            {
                return _CheckMousePosition(MousePosP, _CheckMousePositionDelegateArgs);
            }
            return true;
        }

        /// <summary>
        /// Passes the cursor pixel, truncated, and the outline's box as a RECTANGLE; with no
        /// delegate, the position is accepted.
        /// </summary>
        private bool IsMousePositionAndBoxValid(PointF MousePosP, MultiPolygonF mpP)
        {
            if (_CheckMousePositionAndBox != null)
            {
                RECTANGLE r = new RECTANGLE(mpP.Box);
                Point pP = new Point((int)MousePosP.X, (int)MousePosP.Y);
                return _CheckMousePositionAndBox(pP,
                    r, _CheckMousePositionAndBoxDelegateArgs);
            }
            return true;
        }

        /// <summary>
        /// Closable only with at least three vertices and the cursor within 5 pixels of the first
        /// vertex on both axes, edges included, measured after mapping both to pixels.
        /// </summary>
        private static bool CanClosePolygon(Collection<PointF> polygon,
            PointF p, ICoordinateMapper mapper)
        {
            if (polygon == null || polygon.Count <= 2)
            {
                return false;
            }
            PointF p0 = mapper.ToViewport(polygon[0]);
            PointF np = mapper.ToViewport(p);
            return (np.X >= p0.X - 5 && np.X <= p0.X + 5 && np.Y >= p0.Y - 5 && np.Y <= p0.Y + 5);
        }

        /// <summary>
        /// Refreshes each box before combining, so callers need not call UpdateBox first; an empty
        /// Groups array yields the box of SimpleObjects alone.
        /// </summary>
        private static RectF GetBoundingBox(
            MultiPolygonF SimpleObjects, MultiPolygonF[] Groups)
        {
            SimpleObjects.UpdateBox();
            RectF Box = SimpleObjects.Box;
            for (int i = 0; i < Groups.Length; ++i)
            {
                Groups[i].UpdateBox();
                Box = Box.CombineL(Groups[i].Box);
            }
            return Box;
        }

    }
}
