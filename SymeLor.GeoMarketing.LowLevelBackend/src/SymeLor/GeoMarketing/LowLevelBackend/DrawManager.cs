/*
 * Renders map geometry through the GDI+ flat API, either into an off-screen bitmap later copied
 * onto a System.Drawing Graphics or, in vector mode, directly onto the target. The three
 * constructors differ only in the arguments they pass to Init. Pens, brushes and symbols sit in
 * native arrays addressed by caller indices, and each pen index owns six stroke entries. Once
 * SetFeedbackFlag raises _timeForFeedback, AllowFeedback or ClearEdgeBuffer calls ShowSnapshot,
 * which runs GiveFeedback directly or through MarshalDelegate. A false answer from the feedback
 * delegate sets Cancelled.
 */
using System;
using System.Runtime.CompilerServices;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.Threading;

namespace SymeLor.GeoMarketing.LowLevelBackend
{
    public sealed unsafe partial class DrawManager : IDisposable
    {
        #region Private fields
        /// <summary>
        /// True when drawing goes straight to the target Graphics; when false, GiveFeedback copies
        /// _drawCanvas onto _originalGraphics. IsDirectDraw exposes this value.
        /// </summary>
        private bool _drawAsVectors;
        private CacheManager _cacheManager;
        private Graphics _originalGraphics;
        /// <summary>
        /// Off-screen GDI+ bitmap that GiveFeedback draws at (_leftEdge, _topEdge) on the original
        /// Graphics in bitmap mode.
        /// </summary>
        private Gdiplus.Bitmap* _drawCanvas;
        private IProjection _projection;
        private Transformation _transformation;
        private RECTANGLE _effectiveMapRectangle;
        private Point _referencePoint;
        private LayoutDisplayContext _ldc;
        private Point _textureOffset;
        private LayerType _layerType;
        private bool _disposed;
        private HDC__* _hdc;
        private Gdiplus.Graphics* _graphics;
        /// <summary>
        /// Clip region that ClearInternalLayoutClip restores with Replace mode.
        /// </summary>
        private HRGN__* _originalClipRegion;
        /// <summary>
        /// Pixel clip returned by GetMainPixelClip and handed to the feedback delegate on each
        /// snapshot.
        /// </summary>
        private RECTANGLE _pixelClipRectangle;
        private RECTANGLE _objectClipRectangle;
        private bool _clippingActive;
        /// <summary>
        /// Each count pairs with the native array below it; the pixel drawing methods check pen and
        /// brush indices against _penCount and _brushCount.
        /// </summary>
        private int _fontCount;
        private InternalFont* _fonts;
        private int _penCount;
        /// <summary>
        /// Holds six InternalPen entries per pen index, so index 2 covers entries 12 through 17.
        /// Drawing stops at the first entry whose penIsOpaque is zero.
        /// </summary>
        private InternalPen* _pens;
        private int _brushCount;
        private InternalBrush* _brushes;
        private int _symbolCount;
        private InternalSymbol* _symbols;
        private int _shadowCount;
        private InternalShadow* _shadows;
        private Gdiplus.Bitmap* _pixelBitmap;
        private Gdiplus.Brush* _markBrush;
        private Gdiplus.Brush* _defaultMarkBrush;
        private Gdiplus.Brush* _darkMarkBrush;
        private Gdiplus.Brush* _defaultDarkMarkBrush;
        /// <summary>
        /// Destination offset of _drawCanvas on the original Graphics.
        /// </summary>
        private int _leftEdge;
        private int _topEdge;
        private int _bmpWidth;
        private int _bmpHeight;
        private BeforeDrawFeedbackDelegate _beforeFeedback;
        private DrawFeedbackDelegate _feedback;
        private MarshalDelegate _marshalDelegate;
        private Timer _feedbackTimer;
        /// <summary>
        /// Set by SetFeedbackFlag and cleared after AllowFeedback or ClearEdgeBuffer has shown a
        /// snapshot.
        /// </summary>
        private bool _timeForFeedback;
        /// <summary>
        /// Owned GDI+ region, deleted and freed whenever CheckRegion is assigned again.
        /// </summary>
        private Gdiplus.Region* _checkRegion;
        /// <summary>
        /// Set when the feedback delegate returns false; ShowSnapshot does nothing while it is
        /// true.
        /// </summary>
        private bool _cancelled;
        #endregion

        #region Constructors
        // Constructor for standard drawing pixel-wise
        public DrawManager(
            LayoutDisplayContext ldc,
            int width,
            int height,
            float dpi,
            CacheManager manager,
            bool transparentBackground)
        {
            Point textureOffset = new Point(0, 0);
            // Bitmap mode: no Graphics, the given size and dpi, zero feedback frequency, no
            // delegates and drawAsVectors false. The last argument chooses a transparent
            // background.
            Init(null, width, height, dpi, ldc, textureOffset, manager,
                TimeSpan.Zero, null, null, false, transparentBackground);
        }

        // Constructor for direct draw on Graphics
        public DrawManager(Graphics graphics, LayoutDisplayContext ldc, CacheManager manager)
        {
            Point textureOffset = new Point(0, 0);
            // Passes drawAsVectors true with zero size and dpi, so drawing targets the supplied
            // Graphics.
            Init(graphics, 0, 0, 0, ldc, textureOffset, manager, TimeSpan.Zero,
                null, null, true, false);
        }

        //Constructor for feedback drawing
        public DrawManager(
            Graphics graphics,
            LayoutDisplayContext ldc,
            Point pixelOffset,
            CacheManager manager,
            TimeSpan feedbackFrequency,
            BeforeDrawFeedbackDelegate beforeFeedback,
            DrawFeedbackDelegate feedback,
            bool drawAsVectors)
        {
            // The caller's pixel offset becomes the texture offset, and the caller picks vector or
            // bitmap mode. GiveFeedback copies the canvas only when drawAsVectors is false.
            Init(graphics, 0, 0, 0, ldc, pixelOffset, manager, feedbackFrequency,
                beforeFeedback, feedback, drawAsVectors, false);
        }
        #endregion

        #region Public properties
        public bool IsDirectDraw
        {
            get { return _drawAsVectors; }
        }
        #endregion

        #region Drawing

        public void ClearInternalLayoutClip()
        {
            // Replace mode discards any layout clip and restores the region saved in
            // _originalClipRegion. A non-zero GDI+ status (0 is Ok) is recorded on the graphics
            // wrapper instead of throwing.
            var lastStatus = Module1.GdipSetClipHrgn(_graphics->Pointer, _originalClipRegion, Gdiplus.CombineMode.Replace);
            if (lastStatus != 0)
                _graphics->Status = (Gdiplus.Status)lastStatus;
            _clippingActive = false;
            this.SetClippingActive(_clippingActive);
        }

        public RECTANGLE GetMainPixelClip()
        {
            return _pixelClipRectangle;
        }

       

        public DrawManagerBuffer CreateBuffer()
        {
            return new DrawManagerBuffer();
        }

        public bool IsGradient(int brushIndex)
        {
            unchecked
            {
                // brushIndex must lie in 0.._brushCount-1, because it is not range-checked.
                // unchecked affects only arithmetic overflow, not pointer indexing.
                return _brushes[brushIndex].brushIsGradient != 0;
            }
        }
        #endregion

        #region Public methods

        public IProjection Projection
        {
            get { return _projection;  }
            set { _projection = value; }
        }
        public Transformation Transformation
        {
            get { return _transformation; }
            set { _transformation = value; }
        }

        public RECTANGLE EffectiveMapRectangle {
            get { return _effectiveMapRectangle; }
            set { _effectiveMapRectangle = value; }
        }

        public MarshalDelegate MarshalDelegate
        {
            get { return _marshalDelegate; }
            set { _marshalDelegate = value; }
        }

        public LayoutDisplayContext LDC { get { return this._ldc; } }

        public Point ReferencePoint
        {
            set { _referencePoint = value; }
            get { return _referencePoint; }
        }

        public LayerType LayerType
        {
            set { _layerType = value; }
        }

        /*
         * CheckRegion sets the check region derived from the HRGN.
         */
        public IntPtr CheckRegion
        {
            set {
                // The previous region is deleted and its wrapper freed before replacement, so
                // assigning IntPtr.Zero releases it and leaves no check region.
                if (_checkRegion != null) {
                    Module1.GdipDeleteRegion(_checkRegion->Pointer);
                    Module1.GdipFree(_checkRegion);
                }
                if (value.ToPointer() == null) {
                    _checkRegion = null;
                } else {
                    HRGN__* original = (HRGN__*)value.ToPointer();
                    // Stores a region produced by Module1.CloneRegionHandle from the handle rather
                    // than the handle itself.
                    _checkRegion = Module1.CloneRegionHandle(original);
                }
            }
        }

        public SizeF GetSymbolPixelSize(int index)
        {
            unchecked
            {
                // Width and height come straight from the symbol table; index must lie in
                // 0.._symbolCount-1.
                return new SizeF(_symbols[index].width, _symbols[index].height);
            }
        }

        public bool Cancelled
        {
            get { return _cancelled; }
            set { _cancelled = value; }
        }

        /// <summary>
        /// Returns the same value as the Cancelled getter, in method form.
        /// </summary>
        public bool GetCancelled()
        {
            return _cancelled;
        }

        public void ClearCanvas(Color color)
        {
            // On a little-endian machine the bytes B, G, R, A read as a UInt32 give the 0xAARRGGBB
            // value GDI+ expects. For example, opaque red (A 255, R 255, G 0, B 0) becomes
            // 0xFFFF0000.
            var lastStatus = Module1.GdipGraphicsClear(_graphics->Pointer, BitConverter.ToUInt32(
                new byte[] { color.B, color.G, color.R, color.A }, 0));
            if(lastStatus != 0)
                this._graphics->Status = (Gdiplus.Status)lastStatus;
        }

        public void ClearEdgeBuffer(DrawManagerBuffer buffer)
        {
            // Empties the buffer's edge node tree, then uses this point as a chance to show a
            // pending snapshot.
            Module1.ClearNodeTree((NodeTreeHeader*)buffer._edgeMap);
            // For better performance, but might lead to flicker for different layouts in the interactive viewer
            if (_timeForFeedback)
            {
                ShowSnapshot();
                _timeForFeedback = false;
            }
        }

        public void AddGeoBBox(BoundingBox bbox, DrawManagerBuffer buffer)
        {
            // Adds the four corners in the order (west,north), (east,north), (east,south),
            // (west,south), taking the Back longitudes when SmallerFromBack is set.
            if (bbox.SmallerFromBack)
            {
                var sw = new Point(bbox.BackWest, bbox.North);
                AddGeoPoint(sw, buffer);
                var nw = new Point(bbox.BackEast, bbox.North);
                AddGeoPoint(nw, buffer);
                var ne = new Point(bbox.BackEast, bbox.South);
                AddGeoPoint(ne, buffer);
                var se = new Point(bbox.BackWest, bbox.South);
                AddGeoPoint(se, buffer);
            }
            else
            {
                var sw = new Point(bbox.West, bbox.North);
                AddGeoPoint(sw, buffer);
                var nw = new Point(bbox.East, bbox.North);
                AddGeoPoint(nw, buffer);
                var ne = new Point(bbox.East, bbox.South);
                AddGeoPoint(ne, buffer);
                var se = new Point(bbox.West, bbox.South);
                AddGeoPoint(se, buffer);
            }
        }

        /// <summary>
        /// Only the size of the possibly rotated text box survives. Its position is rebuilt from
        /// the anchor so the box lies beside the anchor as outerAlignment says, with Top
        /// numerically above Bottom.
        /// </summary>
        public static RectF GetLayoutTextBoundingRect(PointF anchor, float angle, string text, ContentAlignment outerAlignment, FontDescription font)
        {
            PointF topLeft = new PointF(0f, 0f);
            PointF origin = new PointF(0f, 0f);
            // Transformation that carries the text angle; ApplyForward turns each corner of the
            // unrotated box.
            var t = new Transformation(origin, 1.0, 1.0, angle, 0.0, 0.0, topLeft, 1.0);

            var clip = new RECTANGLE(0,0, 100000000, -10000000);
            // Measures the text without rotation through the clip-taking overload.
            var unrotatedrect = GetLayoutTextBoundingRect(clip, text, font);
            // Starts from extreme Min/Max values so that the corners added with AddL set its
            // extent.
            var rect = new RectF(Single.MaxValue, Single.MinValue, Single.MinValue, Single.MaxValue);

            if (angle != 0)
            {
                var unrotatedPoint = new PointF(unrotatedrect.Left, unrotatedrect.Top);
                var rotatedPoint = t.ApplyForward(unrotatedPoint);
                rect = rect.AddL(rotatedPoint);

                var unrotatedPoint2 = new PointF(unrotatedrect.Left, unrotatedrect.Bottom);
                var rotatedPoint2 = t.ApplyForward(unrotatedPoint2);
                rect = rect.AddL(rotatedPoint2);

                var unrotatedPoint3 = new PointF(unrotatedrect.Right, unrotatedrect.Top);
                var rotatedPoint3 = t.ApplyForward(unrotatedPoint3);
                rect = rect.AddL(rotatedPoint3);

                var unrotatedPoint4 = new PointF(unrotatedrect.Right, unrotatedrect.Bottom);
                var rotatedPoint4 = t.ApplyForward(unrotatedPoint4);
                rect = rect.AddL(rotatedPoint4);
            }
            else
            {
                // With no rotation, the measured box is used as it is.
                rect = unrotatedrect;
            }

            // Absolute sizes keep the result independent of the orientation of the measured box.
            float width = rect.AbsWidth;
            float height = rect.AbsHeight;

            // Left alignments put the box's right edge on the anchor, Right alignments put its
            // left edge there, and Center alignments split the width. For example, a center
            // alignment with anchor X 10 and width 40 gives Left -10 and Right 30.
            switch (outerAlignment)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.BottomLeft:
                    rect.Left = anchor.X - width;
                    rect.Right = anchor.X;
                    break;

                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    double w = width * 0.5;
                    rect.Left = (float)(anchor.X - w);
                    rect.Right = (float)(anchor.X + w);
                    break;

                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    rect.Left = anchor.X;
                    rect.Right = anchor.X + width;
                    break;

                // Any other value keeps the horizontal extent of the measured box.
                default:
                    break;
            }
            // Top alignments span anchor.Y to anchor.Y + height, and Bottom alignments span
            // anchor.Y - height to anchor.Y. Middle with height 10 at Y 20 gives Top 25 and Bottom
            // 15. Unlisted values keep the measured vertical extent.
            switch (outerAlignment)
            {
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    double h = height * 0.5;
                    rect.Top = (float)(anchor.Y + h);
                    rect.Bottom = (float)(anchor.Y - h);
                    break;

                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    rect.Top = anchor.Y;
                    rect.Bottom = anchor.Y - height;
                    break;

                case ContentAlignment.TopLeft:
                case ContentAlignment.TopCenter:
                case ContentAlignment.TopRight:
                    rect.Top = anchor.Y + height;
                    rect.Bottom = anchor.Y;
                    break;
            }
            return rect;
        }

        #endregion

        #region Pixel drawing
        public unsafe void DrawPixelPolyline(PointF* points, int pointCount, int penIndex)
        {
            // An out-of-range pen draws nothing rather than throwing.
            if (penIndex < 0 || penIndex >= _penCount) return;
            // Exit runs in finally, so the section is released even if a GDI+ call throws.
            ThreadSync.Enter(this);
            try
            {
                // Strokes up to six layered entries of this pen in order, so later entries paint
                // over earlier ones.
                for (int i = 0; i < 6; i++)
                {
                    InternalPen* lastPen = &_pens[penIndex*6+i];
                    if (lastPen->penIsOpaque == 0)
                        break;
                    Module1.DrawLines(_graphics, lastPen->penObject, points, pointCount);
                }
            }
            finally
            {
                ThreadSync.Exit(this);
            }
        }

        /// <summary>
        /// Fills first, then outlines, so the outline stays on top. An invalid brush or pen index
        /// becomes -1 and skips that part.
        /// </summary>
        public unsafe void DrawPixelPolygon(
            PointF* points,
            int pointCount,
            int brushIndex,
            int penIndex)
        {
            if (penIndex < 0 || penIndex >= _penCount)
                penIndex = -1;
            if (brushIndex < 0 || brushIndex >= _brushCount)
                brushIndex = -1;
            ThreadSync.Enter(this);
            try
            {
                InternalPen* lastPen;

                if (brushIndex >= 0)
                {
                    // A gradient brush is refitted to this polygon's points before filling.
                    if (this._brushes[brushIndex].brushIsGradient != 0) CreateFittingGradientBrush(brushIndex, points, pointCount);
                    Module1.FillPolygon(_graphics, _brushes[brushIndex].brushObject, points, pointCount);
                }
                if (penIndex >= 0)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        lastPen = &_pens[penIndex*6+i];
                        if (lastPen->penIsOpaque == 0)
                            break;
                        Module1.DrawPolygon(_graphics, lastPen->penObject, points, pointCount);
                    }
                }
            }
            finally
            {
                ThreadSync.Exit(this);
            }
        }

        /// <summary>
        /// Integer-point overload with the same order and index handling as the PointF version.
        /// </summary>
        public unsafe void DrawPixelPolygon(
            Point* points,
            int pointCount,
            int brushIndex,
            int penIndex)
        {
            if (penIndex < 0 || penIndex >= _penCount)
                penIndex = -1;
            if (brushIndex < 0 || brushIndex >= _brushCount)
                brushIndex = -1;
            ThreadSync.Enter(this);
            try
            {
                InternalPen* lastPen;
                if (brushIndex >= 0)
                {
                    if (this._brushes[brushIndex].brushIsGradient != 0) CreateFittingGradientBrush(brushIndex, points, pointCount);
                    Module1.FillPolygon(_graphics, _brushes[brushIndex].brushObject, points, pointCount);
                }
                if (penIndex >= 0)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        lastPen = &_pens[penIndex*6+i];
                        if (lastPen->penIsOpaque == 0)
                            break;
                        Module1.DrawPolygon(_graphics, lastPen->penObject, points, pointCount);
                    }
                }
            }
            finally
            {
                ThreadSync.Exit(this);
            }
        }

         public void DrawPixelBox(
             PointF origin,
             float width,
             float height,
             float depth,
             int brushIndex)
         {
             // Back faces go first so the front faces drawn next cover them.
             DrawPixelBox_Back(origin, width, height, depth, brushIndex);
             DrawPixelBox_Front(origin, width, height, depth, brushIndex);
         }
        #endregion

        #region internal methods

        public void ShowSnapshot()
        {
            // A cancelled draw shows no further snapshots.
            if (!_cancelled)
            {
                ThreadSync.Enter(this);
                try
                {
                    // Without a MarshalDelegate, GiveFeedback runs on the calling thread;
                    // otherwise the delegate decides how the WaitCallback runs.
                    if (_marshalDelegate == null)
                        GiveFeedback(null);
                    else
                        _marshalDelegate(new WaitCallback(GiveFeedback));
                }
                finally
                {
                    ThreadSync.Exit(this);
                }
            }
        }

        public void AllowFeedback()
        {
            // Shows a snapshot only if the flag was raised since the last one, then clears it.
            if (_timeForFeedback)
            {
                ShowSnapshot();
                _timeForFeedback = false;
            }
        }

        /// <summary>
        /// Fills targetBuffer with targetBuffer.Length points spaced evenly from startAngle to
        /// startAngle + sweepAngle inclusive, both in degrees, on the ellipse inscribed in
        /// rectangle.
        /// </summary>
        public static void FlattenEllipseArc(RectF rectangle, float startAngle, float sweepAngle, PointD[] targetBuffer)
        {
            int pointcount = targetBuffer.Length;
            // The step per point is sweep / (n - 1), so the last point lands exactly on the end
            // angle; 90 degrees over 4 points gives 30-degree steps.
            double angle = sweepAngle * Math.PI / 180.0 / (pointcount - 1);
            double cx = (rectangle.Left + rectangle.Right) * 0.5;
            double cy = (rectangle.Top + rectangle.Bottom) * 0.5;
            double a = rectangle.AbsWidth * 0.5;
            double b = rectangle.AbsHeight * 0.5;

            double currentAngle = startAngle * Math.PI / 180.0;

            double sin, cos;
            for (int id = 0; id < pointcount; ++id)
            {
                sin = Math.Sin(currentAngle);
                cos = Math.Cos(currentAngle);
                // Polar radius of an ellipse about its centre, a*b / sqrt(a²sin² + b²cos²). With a
                // 2 and b 1 it is 2 at 0 degrees and 1 at 90, giving (cx+2, cy) and (cx, cy+1).
                double radius = a * b / Math.Sqrt(a * a * sin * sin + b * b * cos * cos);
                targetBuffer[id] = new PointD(radius * cos + cx, radius * sin + cy);
                currentAngle += angle;
            }

        }

        #endregion

        #region private methods

        // Second part of draw feedback:
        // draws map from cache bitmap onto GDI+ graphics
        // and checks cancellation flag
        private void GiveFeedback(object obj)
        {
            // Lets the caller prepare before anything is drawn.
            if(_beforeFeedback != null)
                _beforeFeedback();
            // Only bitmap mode has a canvas to copy; vector mode has already drawn on the target.
            if (_drawAsVectors == false)
            {
                //convert and draw image
                Region clipRegion = _originalGraphics.Clip;
                // The clip is read and turned into an HRGN before GetHdc, because the
                // System.Drawing Graphics cannot be used while its HDC is held.
                IntPtr clipptr = clipRegion.GetHrgn(_originalGraphics);
                clipRegion.Dispose();
                HRGN__* clip = (HRGN__*)clipptr.ToPointer();

                IntPtr hdcpointer = _originalGraphics.GetHdc();
                // A separate GDI+ graphics on the HDC draws the canvas, clipped to the same
                // region.
                Gdiplus.Graphics* drawContext = Module1.GraphicsFromHdc((HDC__*)hdcpointer.ToPointer());

                var lastStatus = Module1.GdipSetClipHrgn(drawContext->Pointer, clip, Gdiplus.CombineMode.Replace);
                if(lastStatus != 0)
                    drawContext->Status = (Gdiplus.Status)lastStatus;

                Int32 dy = _topEdge;
                Int32 dx = _leftEdge;
                Gdiplus.Image* img= (Gdiplus.Image*)_drawCanvas;
                // Copies the canvas at (_leftEdge, _topEdge); a null canvas passes a default image
                // handle.
                lastStatus = Module1.GdipDrawImageI(drawContext->Pointer, img != null ?img->Pointer : default, dx, dy);
                if(lastStatus != 0)
                    drawContext->Status = (Gdiplus.Status)lastStatus;

                // The temporary graphics, its wrapper and the HRGN are released before the HDC
                // goes back to _originalGraphics.
                Module1.GdipDeleteGraphics(drawContext->Pointer);
                Module1.GdipFree(drawContext);
                Module1.DeleteObject(clip);

                _originalGraphics.ReleaseHdc(hdcpointer);

            }

            // check for cancellation
            if (_feedback != null && _feedback(this._pixelClipRectangle) == false)
                _cancelled = true;
        }

        /*
         * SetFeedbackFlag sets flag which tells ProcessDrawOperations to show a snapshot of the
         * processing state.
         */
        private void SetFeedbackFlag(Object dummy)
        {
            // Its object parameter fits the TimerCallback signature of System.Threading.Timer, the
            // type of _feedbackTimer. It only raises the flag; the snapshot happens at the next
            // AllowFeedback or ClearEdgeBuffer call.
            _timeForFeedback = true;
        }

        /// <summary>
        /// Draws the part of an arc that falls in the lower wall span of 45 to 225 degrees. Angles
        /// past 360 are unwrapped by comparing with 405 (45 + 360), and each sweep is capped at
        /// 180.
        /// </summary>
        private void DrawPixelStandingLowerWall(
            PointF origin,
            float width,
            float height,
            float depth,
            int brushIndex,
            float startAngle,
            float sweepAngle)
        {
            if (brushIndex < 0 || brushIndex >= _brushCount) brushIndex = -1;
            // Example: start 300 with sweep 200 ends at 500, so 95 degrees are drawn from 45.
            if (startAngle >= 225)
            {
                // lower right
                double end = startAngle + sweepAngle;
                if (end > 405)
                {
                    float swa = (float)Math.Min(end - 405, 180);
                    DrawPixelStandingWall(origin, width, height, depth, brushIndex, 45f, swa);
                }
            }
            else if (startAngle > 45)
            {
                // lower left
                float swa = (float)Math.Min(sweepAngle, 225 - startAngle);
                // Example: start 100 with sweep 200 is cut at 225, drawing 125 degrees.
                DrawPixelStandingWall(origin, width, height, depth, brushIndex, startAngle, swa);
            }
            else
            {
                // lower right continued
                double end = startAngle + sweepAngle;
                // Example: start 0 with sweep 90 draws 45 to 90.
                if (end > 45)
                {
                    float swa = (float)Math.Min(end - 45, 180);
                    DrawPixelStandingWall(origin, width, height, depth, brushIndex, 45f, swa);
                }
            }
        }

        /// <summary>
        /// Draws the parts of an arc in the upper span from 225 to 405 degrees, that is 225..360
        /// plus 0..45, so one arc can yield two pieces.
        /// </summary>
        private void DrawPixelStandingUpperWall(
            PointF origin,
            float width,
            float height,
            float depth,
            int brushIndex,
            float startAngle,
            float sweepAngle)
        {
            if (brushIndex < 0 || brushIndex >= _brushCount) brushIndex = -1;
            // Example: start 10 with sweep 300 draws 10 to 45, then 225 to 310 as a second piece.
            if (startAngle <= 45)
            {
                // upper left
                float swa = (float)Math.Min(sweepAngle, 45 - startAngle);
                DrawPixelStandingWall(origin, width, height, depth, brushIndex, startAngle, swa);
                // upper right continued
                double end = startAngle + sweepAngle;
                if (end > 225)
                {
                    DrawPixelStandingWall(origin, width, height, depth, brushIndex, 225f, (float)(end - 225));
                }
            }
            else if (startAngle > 225)
            {
                // upper right
                float swa = (float)Math.Min(sweepAngle, 405 - startAngle);
                // Example: start 300 with sweep 200 is capped at 405, drawing 105 degrees.
                DrawPixelStandingWall(origin, width, height, depth, brushIndex, startAngle, swa);
            }
            else
            {
                // upper right continued
                double end = startAngle + sweepAngle;
                // Example: start 100 with sweep 200 ends at 300, drawing 225 to 300.
                if (end > 225)
                {
                    DrawPixelStandingWall(origin, width, height, depth, brushIndex, 225f, (float)(end - 225));
                }
            }
        }

        /// <summary>
        /// The back half spans 180 to 360 degrees. Parameters come in width, depth, height order
        /// and are passed on in that order.
        /// </summary>
        private void DrawPixelLyingBackWall(
            PointF origin,
            float width,
            float depth,
            float height,
            int brushIndex,
            float startAngle,
            float sweepAngle)
        {
            if (brushIndex < 0 || brushIndex >= _brushCount) brushIndex = -1;
            // A start in the back half draws up to 360, and anything past 540 (180 + 360) wraps
            // around to begin again at 180.
            if (startAngle > 180f)
            {
                // left
                float swa= (float)Math.Min(sweepAngle, 360 - startAngle);
                DrawPixelLyingWall(origin, width, depth, height, brushIndex, startAngle, swa);
                // right continued
                double end = startAngle + sweepAngle;
                if (end > 540)
                {
                    DrawPixelLyingWall(origin, width, depth, height, brushIndex, 180f, (float)(end - 540));
                }
            }
            else
            {
                // right continued
                double end = startAngle + sweepAngle;
                // Example: start 90 with sweep 180 ends at 270, drawing 180 to 270.
                if (end > 180)
                {
                    DrawPixelLyingWall(origin, width, depth, height, brushIndex, 180f, (float)(end - 180));
                }
            }
        }

        /// <summary>
        /// The front half spans 0 to 180 degrees, and each piece is capped at 180.
        /// </summary>
        private void DrawPixelLyingFrontWall(
            PointF origin,
            float width,
            float depth,
            float height,
            int brushIndex,
            float startAngle,
            float sweepAngle)
        {
            if (brushIndex < 0 || brushIndex >= _brushCount) brushIndex = -1;
            // Example: start 90 with sweep 180 is cut at 180, drawing 90 degrees.
            if (startAngle <= 180f)
            {
                // right
                float swa = (float)Math.Min(sweepAngle, 180 - startAngle);
                DrawPixelLyingWall(origin, width, depth, height, brushIndex, startAngle, swa);
            }
            else
            {
                double end = startAngle + sweepAngle;
                // left continued
                if (end > 360)
                {
                    // Example: start 270 with sweep 180 ends at 450, so 0 to 90 is drawn after
                    // wrapping past 360.
                    float swa = (float)Math.Min(end - 360, 180);
                    DrawPixelLyingWall(origin, width, depth, height, brushIndex, 0f, swa);
                }
            }
        }

        /// <summary>
        /// Bends a point along a polyline. After the offsets are subtracted, X is the distance
        /// along the line and Y is the signed perpendicular distance. The result is the point at
        /// that distance on the line, moved by Y along the normal of the line direction averaged
        /// over a window of length |Y| centred on X. The segment arrays are parallel, segment i
        /// spans cumulativeLengths[i-1] (0 for the first) to cumulativeLengths[i], and lengths must
        /// be non-zero.
        /// </summary>
        private unsafe Gdiplus.PointF* TransformPoint(Gdiplus.PointF* result, Gdiplus.PointF* origPoint, double xOffset, double yOffset, double[] cumulativeLengths, double[] lengths, double[] dx, double[] dy, System.Drawing.PointF[] startPoints)
        {
            double orthX = *(float*)origPoint - xOffset;
            double orthY = *((float*)origPoint + 1) - yOffset;
            double absOrthY = Math.Abs(orthY);

            // Half the window; larger offsets average the direction over more of the line, which
            // smooths corners.
            double hW = absOrthY / 2.0;

            double xBegin = orthX - hW;
            double xEnd = orthX + hW;

            double x = 0.0;
            double y = 0.0;
            int segmentId = 0;
            double segmentMin = 0.0;

            // The part of the window before the start extends the first segment's direction
            // backwards.
            if (xBegin < 0.0)
            {
                // loop has a length before the begin of the polyline
                double overlap = Math.Min(0.0, xEnd) - xBegin;
                x = dx[0] / lengths[0] * overlap + 0.0;
                y = dy[0] / lengths[0] * overlap + 0.0;


                if (orthX < 0.0)
                {
                    // the vertex is before the beginning of the polyline
                    segmentId = 0;
                    // A negative fraction extrapolates back along segment 0.
                    segmentMin = orthX / cumulativeLengths[0];
                }
            }

            double prev = 0.0;
            int i = 0;
            for (; i < cumulativeLengths.Length; ++i)
            {
                // Each overlapping segment adds its unit direction weighted by the length of the
                // overlap.
                if (xBegin <= cumulativeLengths[i] && xEnd >= prev)
                {
                    // overlap detected
                    double min = Math.Max(prev, xBegin);
                    double max = Math.Min(cumulativeLengths[i], xEnd);
                    x = dx[i] / lengths[i] * (max - min) + x;
                    y = dy[i] / lengths[i] * (max - min) + y;
                }

                // A vertex exactly at 0 matches no interval, but the defaults (segment 0, fraction
                // 0) give startPoints[0].
                if (orthX > prev && orthX <= cumulativeLengths[i])
                {
                    // the vertex is in this segment
                    segmentId = i;
                    segmentMin = (orthX - prev) / (cumulativeLengths[i] - prev);
                }

                prev = cumulativeLengths[i];

            }

            int last = cumulativeLengths.Length - 1;
            // The part of the window past the end extends the last segment's direction, and a
            // vertex beyond the end gets a fraction above 1 on the last segment.
            if (xEnd > cumulativeLengths[last])
            {
                // the loop has a part after the end of the polyline
                double max = Math.Max(cumulativeLengths[last], xBegin);
                double min = xEnd - max;
                int k = cumulativeLengths.Length;
                x = dx[k - 1] / lengths[k - 1] * min + x;
                y = dy[k - 1] / lengths[k - 1] * min + y;

                if (orthX > cumulativeLengths[k - 1])
                {
                    // the vertex is after the end of the polyline
                    segmentId = k - 1;
                    double preL = (k < 2) ? 0.0 : cumulativeLengths[k - 2];
                    segmentMin = (orthX - preL) / (cumulativeLengths[k - 1] - preL);
                }
            }

            // Near-zero offsets skip normalising a tiny vector and return the point on the line.
            if (absOrthY < 1e-06)
            {
                y = 0.0;
                x = 0.0;
            }
            else
            {
                // Divides by the vector's length, leaving a unit direction (x, y).
                double invlen = Math.Sqrt(y * y + x * x);
                x /= invlen;
                y /= invlen;
            }


            // Base point at the vertex's fraction of its segment; the two writes below add orthY
            // times the normal (-y, x). Example: one segment from (0,0) with dx 10, dy 0 and
            // length 10, and point (4, 2), gives window 3..5, direction (1,0), base (4,0) and
            // result (4,2).
            double dxBegin = startPoints[segmentId].X + dx[segmentId] * segmentMin;
            double dyBegin = startPoints[segmentId].Y + dy[segmentId] * segmentMin;

            *(float*)result = (float)(dxBegin - y * orthY);
            *((float*)result + 1) = (float)(x * orthY + dyBegin);
            return result;
        }
        #endregion

        #region Dispose stuff
        /// <summary>
        /// Only the true path releases anything, through DestructorBody; false does nothing here.
        /// </summary>
        private void Dispose(bool destructor)
        {
            if (destructor)
            {
                DestructorBody();
            }
        }


        public void Dispose()
        {
            Dispose(true);
            // Prevents a later finalizer run once the resources have been released.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
