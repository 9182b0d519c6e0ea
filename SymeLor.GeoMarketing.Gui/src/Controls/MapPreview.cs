/*
 * Shows a small overview of a map: the silhouette of the map's largest extent is drawn into a
 * bitmap that serves as the panel background, and a translucent quadrilateral marks the part
 * currently in view, rotated with the map and notched at the middle of its top edge. getNewMap
 * builds that bitmap and the LayoutDisplayContext that converts between projected map coordinates
 * and panel pixels. getRectangle then uses this context to turn the map's view rectangle into four
 * corner points in both spaces, which painting and hit tests read. Dragging a corner rescales the
 * map about the opposite corner, and dragging inside moves its centre; both write back to the Map
 * and redraw. Application and accessor events, subscribed by Attach and removed by Detach, rebuild
 * the preview when the map or its view changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;


namespace SymeLor.GeoMarketing.Gui.Controls
{
    using LayoutDisplayContext = SymeLor.GeoMarketing.Api.LayoutDisplayContext;
    #region inner classes
    class MapPreviewPanel : Panel
    {
        /// <summary>
        /// Any exception from the base background painting, which includes drawing the
        /// BackgroundImage that MapPreview assigns, is swallowed so it cannot escape the paint
        /// cycle; the frame overlay is drawn separately in the Paint event.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            try
            {
                base.OnPaintBackground(e);
            }
            catch
            {
                // unmanaged exception...
            }
        }
    }
    #endregion

	internal class MapPreview : System.Windows.Forms.UserControl
	{
		private MapPreviewPanel pnlPreview;

		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Owned silhouette bitmap shown as the panel background; it is disposed whenever getNewMap
		/// replaces it and again in Dispose.
		/// </summary>
		private Bitmap _MapPreview;
		private Map _Map;
		/// <summary>
		/// Largest map extent widened by 10% per side; it is the source rectangle of _LDC.
		/// </summary>
		private RECTANGLE _MapExtent = new RECTANGLE();
		/// <summary>
		/// Map rotation in degrees, converted to radians for the transformation and stepped in
		/// 45-degree units for the resize cursors.
		/// </summary>
		private float _MapRotate;
		private GuiManager _GuiManager;
		private LayoutDisplayContext _LDC;
		/// <summary>
		/// The four view corners in projected map coordinates, the space used by setMapCenter and
		/// scaleMap when they call Unproject.
		/// </summary>
		private PointF _mapTopLeft = new PointF(0, 0);
		private PointF _mapTopRight = new PointF(0, 0);		
		private PointF _mapBottomLeft = new PointF(0, 0);
		private PointF _mapBottomRight = new PointF(0, 0);
		/// <summary>
		/// The same four corners in panel pixels, used for drawing and for mouse hit tests.
		/// </summary>
		private PointF _pixelTopLeft = new PointF(0, 0);
		private PointF _pixelTopRight = new PointF(0, 0);
		private PointF _pixelBottomLeft = new PointF(0, 0);
		private PointF _pixelBottomRight = new PointF(0, 0);	

		/// <summary>
		/// Set by MouseDown and cleared by the next MouseMove or MouseUp; at most one of the two
		/// flags is set by a press.
		/// </summary>
		private bool _Shifting = false;
		private bool _Stretching = false;
		/// <summary>
		/// Panel position of the press that started a shift or stretch.
		/// </summary>
		private Point _LastPoint = new Point(0, 0);
		/// <summary>
		/// Grabbed corner as 0 top-left, 1 top-right, 2 bottom-right, 3 bottom-left, the order
		/// nearEdge tests them in; -1 when none.
		/// </summary>
		private int _StretchEdge = -1;

        private float _DpiX;
        private float _DpiY;

		public MapPreview()
		{
			InitializeComponent();
			// Placeholder sized from the panel's designer size; getNewMap replaces it once a map
			// is known.
			_MapPreview = new Bitmap(pnlPreview.Width, pnlPreview.Height); // start with an empty map
		}

        public void Init(GuiManager guiManager, Map map)
        {
            // Only the first non-null manager is kept; later calls cannot replace it. The accessor
            // event handlers call _GuiManager.GetActiveMap, so Init must have supplied a manager
            // before those events fire.
            if (_GuiManager == null)
            {
                _GuiManager = guiManager;
            }
            // A null map is stored but leaves the current picture and frame untouched.
            _Map = map;

            // init map preview
            if (_Map != null)
            {
                // The bitmap step must come first, because it creates the _LDC that getRectangle
                // converts through.
                getNewMap();
                getRectangle();
                pnlPreview.Refresh();
            }
        }

        /// <summary>
        /// Each call adds one more subscription per event, so Attach and Detach have to be called
        /// in pairs.
        /// </summary>
        public void Attach()
        {
            GuiManager.RegioApplication.MapContentChanged +=new MapContentChangedHandler(RegioApplication_MapContentChanged);
            GuiManager.RegioApplication.MapViewChanged +=new MapViewChangedHandler(RegioApplication_MapViewChanged);
            GuiManager.RegioApplication.MapLayerStateChanged +=new MapLayerStateChangedHandler(RegioApplication_MapLayerStateChanged);

			GuiComponentAccessor.Instance.ActiveMapChanged += new GuiComponentAccessor.ActiveMapChangedHandler(Handle_GuiComponentAccessor_ActiveMapChanged);
			GuiComponentAccessor.Instance.ResourceActivated += new GuiComponentAccessor.ResourceActivatedHandler(Handle_GuiComponentAccessor_ResourceActivated);
			GuiComponentAccessor.Instance.ResourceVisibleChanged += new GuiComponentAccessor.ResourceVisibleChangedHandler(Handle_Instance_ResourceVisibleChanged);

            GuiManager.RegioApplication.ZoomRectChanged += new ZoomRectChangedHandler(RegioApplication_ZoomRectChanged);
        }

        public void Detach()
        {
            // Removing a newly created delegate works because delegates compare equal when target
            // and method match.
            GuiManager.RegioApplication.MapContentChanged -= new MapContentChangedHandler(RegioApplication_MapContentChanged);
            GuiManager.RegioApplication.MapViewChanged -= new MapViewChangedHandler(RegioApplication_MapViewChanged);
            GuiManager.RegioApplication.MapLayerStateChanged -= new MapLayerStateChangedHandler(RegioApplication_MapLayerStateChanged);

			GuiComponentAccessor.Instance.ActiveMapChanged -= new GuiComponentAccessor.ActiveMapChangedHandler(Handle_GuiComponentAccessor_ActiveMapChanged);
			GuiComponentAccessor.Instance.ResourceActivated -= new GuiComponentAccessor.ResourceActivatedHandler(Handle_GuiComponentAccessor_ResourceActivated);
			GuiComponentAccessor.Instance.ResourceVisibleChanged -= new GuiComponentAccessor.ResourceVisibleChangedHandler(Handle_Instance_ResourceVisibleChanged);

            GuiManager.RegioApplication.ZoomRectChanged -= new ZoomRectChangedHandler(RegioApplication_ZoomRectChanged);
        }

		private void getRectangle()
		{
			// Needs _LDC, which only getNewMap sets. Callers run getNewMap first, apart from
			// ZoomRectChanged, which relies on an earlier call. Until a map was drawn into a panel
			// of non-zero size there is no _LDC, and the frame is left as it is.
			if (_LDC == null)
				return;
			RECTANGLE rectMap = _Map.Rectangle;
			// Length of the frame's diagonal, handed to the Transformation together with the
			// frame's centre.
			double diag = Math.Sqrt(rectMap.AbsWidth * rectMap.AbsWidth + rectMap.AbsHeight * rectMap.AbsHeight);
			float diagl =(float)diag;
			Point centralPoint = _Map.CentralPoint;
			Projection projection = _Map.Projection;
			PointF projectedCenterPoint = projection.Project(centralPoint);
			double unprojectedScale = projection.Unproject(100000000f / _Map.Scale, centralPoint);
			_MapRotate = _Map.RotationAngle;

			// Translates by the negated projected centre, scales by the converted map scale and
			// rotates by the map angle in radians about the frame centre; ApplyBackward below runs
			// this in reverse to place the frame corners in projected coordinates.
			Transformation transformation = new Transformation(new PointF(-projectedCenterPoint.X, -projectedCenterPoint.Y), unprojectedScale, unprojectedScale, _MapRotate * Math.PI / 180, 0, 0, new PointF((rectMap.Left + rectMap.Right) * 0.5f, (rectMap.Top + rectMap.Bottom) * 0.5f), diagl);

			_mapTopLeft = transformation.ApplyBackward(new PointF(rectMap.Left, rectMap.Top));
			_mapTopRight = transformation.ApplyBackward(new PointF(rectMap.Right, rectMap.Top));
			_mapBottomLeft = transformation.ApplyBackward(new PointF(rectMap.Left, rectMap.Bottom));
			_mapBottomRight = transformation.ApplyBackward(new PointF(rectMap.Right, rectMap.Bottom));

			// Converting through _LDC places the corners in panel pixels relative to the extent
			// that getNewMap drew.
			_pixelTopLeft = _LDC.FromLayoutToClipBoxPixel_Float(_mapTopLeft);
			_pixelTopRight = _LDC.FromLayoutToClipBoxPixel_Float(_mapTopRight);
			_pixelBottomLeft = _LDC.FromLayoutToClipBoxPixel_Float(_mapBottomLeft);
			_pixelBottomRight = _LDC.FromLayoutToClipBoxPixel_Float(_mapBottomRight);	
		}

		private void drawRectangle(Graphics g)
		{
			// Without a map nothing is overlaid, though the last silhouette bitmap remains as the
			// background.
			if (_Map == null)
			{
				return;
			}
			
			// The notch size is the shorter of the top and right edge lengths in pixels. For a
			// frame 100 px wide and 60 px high it is 60, so the notch below is 3 px (0.05 × 60) to
			// each side of the top-edge midpoint and 3 px off the edge.
			float pixstrokewidth = (float)Math.Min(Math.Sqrt((_pixelTopLeft.X - _pixelTopRight.X) * (_pixelTopLeft.X - _pixelTopRight.X) + (_pixelTopLeft.Y - _pixelTopRight.Y) * (_pixelTopLeft.Y - _pixelTopRight.Y)),
				Math.Sqrt((_pixelBottomRight.X - _pixelTopRight.X) * (_pixelBottomRight.X - _pixelTopRight.X) + (_pixelBottomRight.Y - _pixelTopRight.Y) * (_pixelBottomRight.Y - _pixelTopRight.Y)));		
			// v1 runs along the top edge from top-left to top-right; v2 is perpendicular to it and
			// rescaled to the notch size, which lets the notch turn with the map.
			VectorF v1 = new VectorF(_pixelTopRight.X - _pixelTopLeft.X, _pixelTopRight.Y - _pixelTopLeft.Y);
			VectorF v2 = new VectorF(v1.y, -v1.x);
			float vlen = (float)Math.Sqrt(v2.x * v2.x + v2.y * v2.y);		
			v2.x = v2.x * (pixstrokewidth / vlen);
			v2.y = v2.y * (pixstrokewidth / vlen);
			
			// Alpha 85 of 255 lets the silhouette show through the frame.
			using (Brush brush = new SolidBrush(Color.FromArgb(85, Color.Black)))
			{
				// The three extra points make a small triangle at the top-edge midpoint, one step
				// back along the edge, one step out along v2 and one step forward, so the top of a
				// rotated view stays recognizable.
				g.FillPolygon(brush, new PointF[] { _pixelTopLeft,
													new PointF(_pixelTopLeft.X + 0.5f * v1.x + 0.05f * v2.y, _pixelTopLeft.Y + 0.5f * v1.y - 0.05f * v2.x),
													new PointF(_pixelTopLeft.X + 0.5f * v1.x + 0.05f * v2.x, _pixelTopLeft.Y + 0.5f * v1.y + 0.05f * v2.y),
													new PointF(_pixelTopLeft.X + 0.5f * v1.x - 0.05f * v2.y, _pixelTopLeft.Y + 0.5f * v1.y + 0.05f * v2.x),
													_pixelTopRight, _pixelBottomRight, _pixelBottomLeft});
		
				// When the shorter side is under 5 px the frame is too small to see or grab, so a
				// 40 px cross at the centre of the top-left to bottom-right diagonal marks the
				// view.
				if(pixstrokewidth < 5.0)
				{
					using (Pen pen = new Pen(brush))
					{
						PointF center = new PointF((_pixelTopLeft.X + _pixelBottomRight.X) / 2, (_pixelTopLeft.Y + _pixelBottomRight.Y) / 2);
						g.DrawLine(pen, new PointF(center.X - 20, center.Y), new PointF(center.X + 20, center.Y));
						g.DrawLine(pen, new PointF(center.X, center.Y - 20), new PointF(center.X, center.Y + 20));
					}
				}
			}
		}		

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
				if(_MapPreview != null)
				{
					// The panel's reference is cleared before the bitmap is disposed, so the panel
					// no longer holds a disposed image.
					pnlPreview.BackgroundImage = null;
					_MapPreview.Dispose();
					_MapPreview = null;
				}
			}
			base.Dispose(disposing);
		}

		#region Vom Komponenten-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            this.pnlPreview = new MapPreviewPanel();
            this.SuspendLayout();
			// 
            // pnlPreview
            // 
            this.pnlPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlPreview.Location = new System.Drawing.Point(0, 0);
            this.pnlPreview.Name = "pnlPreview";
            this.pnlPreview.Size = new System.Drawing.Size(224, 192);
            this.pnlPreview.TabIndex = 34;
            this.pnlPreview.Resize += new System.EventHandler(this.pnlPreview_Resize);
            this.pnlPreview.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pnlPreview_MouseUp);
            this.pnlPreview.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlPreview_Paint);
            this.pnlPreview.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pnlPreview_MouseMove);
            this.pnlPreview.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlPreview_MouseDown);
			// 
			// MapPreview
			// 
			this.Controls.Add(this.pnlPreview);
			this.Name = "MapPreview";
			this.Size = new System.Drawing.Size(224, 192);
            this.ResumeLayout(false);

		}
		#endregion		

		 #region PaintEvents

		private void pnlPreview_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
            try
            {
                drawRectangle(e.Graphics);
            }
            catch (Exception ex)
            {
                // Paint errors go to the shared handler and do not leave the event.
                GuiTools.HandleUnexpectedException(this, ex);
            }
		}

		private void pnlPreview_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
            try
            {
                if (_Map == null)
                {
                    return;
                }

                // Corners are tested before the interior, so a press near a corner always
                // stretches even if it is also inside the frame.
                if (nearEdge(new Point(e.X, e.Y), out _StretchEdge))
                {
                    _LastPoint = new Point(e.X, e.Y);
                    _Stretching = true;
                }
                else
                {
                    if (inRectangle(new Point(e.X, e.Y)))
                    {
                        _LastPoint = new Point(e.X, e.Y);
                        _Shifting = true;
                    }
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
		}

		/// <summary>
		/// A corner counts as hit when the sum of horizontal and vertical distances is below 6 px.
		/// A press at (103, 52) against a corner at (100, 50) gives 3 + 2 = 5 and hits. When
		/// corners lie within that range of one another, the first in the order top-left,
		/// top-right, bottom-right, bottom-left wins.
		/// </summary>
		private bool nearEdge(Point pos, out int edgenumber)
		{
			if(Math.Abs(pos.X - _pixelTopLeft.X) + Math.Abs(pos.Y - _pixelTopLeft.Y) < 6)
			{
				edgenumber = 0;
				return true;
			}
			if(Math.Abs(pos.X - _pixelTopRight.X) + Math.Abs(pos.Y - _pixelTopRight.Y) < 6)
			{
				edgenumber = 1;
				return true;
			}	
			if(Math.Abs(pos.X - _pixelBottomRight.X) + Math.Abs(pos.Y - _pixelBottomRight.Y) < 6)
			{
				edgenumber = 2;
				return true;
			}
			if(Math.Abs(pos.X - _pixelBottomLeft.X) + Math.Abs(pos.Y - _pixelBottomLeft.Y) < 6)
			{
				edgenumber = 3;
				return true;
			}
			
			edgenumber = -1;
			return false;
		}

		private bool inRectangle(Point pos)
		{
			// The panel point is tested against the frame quadrilateral in the same top-left,
			// top-right, bottom-right, bottom-left order used elsewhere.
			PointF p = pos;
			float rot;
			PointF[] p2 = new PointF[] { _pixelTopLeft, _pixelTopRight, _pixelBottomRight, _pixelBottomLeft };
			return GeometryTools.PointInPolygon(p, p2, out rot);		
		}

		private void pnlPreview_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
            try
            {
                if (_Shifting)
                {
                    // verschieben
                    FeedbackTool feedtool = new FeedbackTool(_LDC.ToLayout(new RECTANGLE(0, 0, pnlPreview.Width, pnlPreview.Height)), _LDC);
                    feedtool.UseLimitRectangle = false;
                    MultiPolygonF limit = new MultiPolygonF();
                    limit.AddPolygon(new PolygonF(new PointF[] { _mapTopLeft, _mapTopRight, _mapBottomRight, _mapBottomLeft, _mapTopLeft }));
                    // The returned vector is in projected coordinates and is added to the map
                    // centre by setMapCenter.
                    VectorF v = feedtool.Shift(_LDC.ToSource(_LastPoint), this.pnlPreview, limit);
                    // The flag is cleared after one Shift call, so each press moves the map once;
                    // later moves without a new press only update the cursor.
                    _Shifting = false;
                    setMapCenter(v);
                    pnlPreview.Refresh();
                }
                else if (_Stretching)
                {
                    // strecken / rotieren
                    FeedbackTool feedtool = new FeedbackTool(_LDC.ToLayout(new RECTANGLE(0, 0, pnlPreview.Width, pnlPreview.Height)), _LDC.ToLayout(new RECTANGLE(0, 0, pnlPreview.Width, pnlPreview.Height)), _LDC);
                    feedtool.UseLimitRectangle = false;
                    MultiPolygonF limit = new MultiPolygonF();
                    limit.AddPolygon(new PolygonF(new PointF[] { _mapTopLeft, _mapTopRight, _mapBottomRight, _mapBottomLeft, _mapTopLeft }));
                    float factor = 1.0f;
                    // The anchor passed to Stretch is always the corner diagonally opposite the
                    // grabbed one, and scaleMap keeps that corner fixed. _StretchEdge is 0 to 3
                    // here, because the flag is only set when nearEdge found a corner.
                    if (_StretchEdge == 0)
                    {
                        factor = feedtool.Stretch(_LDC.ToSource(_LastPoint), this.pnlPreview, _mapBottomRight, limit, 0.5f);
                    }
                    else if (_StretchEdge == 1)
                    {
                        factor = feedtool.Stretch(_LDC.ToSource(_LastPoint), this.pnlPreview, _mapBottomLeft, limit, 0.5f);
                    }
                    else if (_StretchEdge == 2)
                    {
                        factor = feedtool.Stretch(_LDC.ToSource(_LastPoint), this.pnlPreview, _mapTopLeft, limit, 0.5f);
                    }
                    else if (_StretchEdge == 3)
                    {
                        factor = feedtool.Stretch(_LDC.ToSource(_LastPoint), this.pnlPreview, _mapTopRight, limit, 0.5f);
                    }
                    _Stretching = false;
                    scaleMap(factor);
                }
                else
                {
                    // Edge...
                    int edgenumber;
                    if (nearEdge(new Point(e.X, e.Y), out edgenumber))
                    {
                        // Rounds the rotation to the nearest multiple of 45 degrees and folds it
                        // into four resize cursors. For example 30 degrees gives (30 + 22.5) / 45
                        // = 1.17, so rotflag is 1. A negative angle is rounded down and folded
                        // back into the range 0 to 3.
                        int rotflag = (((int)Math.Floor((_MapRotate + 22.5f) / 45.0f)) % 4 + 4) % 4;
                        // At rotflag 0 the top-left to bottom-right diagonal gets the north-west
                        // to south-east cursor, and each 45-degree step moves to the next cursor
                        // in the cycle; the other diagonal runs the same cycle offset by two.
                        if (edgenumber == 0 || edgenumber == 2)
                        {
                            switch (rotflag)
                            {
                                case 0:
                                    this.Cursor = Cursors.SizeNWSE;
                                    break;
                                case 1:
                                    this.Cursor = Cursors.SizeWE;
                                    break;
                                case 2:
                                    this.Cursor = Cursors.SizeNESW;
                                    break;
                                case 3:
                                    this.Cursor = Cursors.SizeNS;
                                    break;
                            }
                        }
                        else if (edgenumber == 1 || edgenumber == 3)
                        {
                            switch (rotflag)
                            {
                                case 0:
                                    this.Cursor = Cursors.SizeNESW;
                                    break;
                                case 1:
                                    this.Cursor = Cursors.SizeNS;
                                    break;
                                case 2:
                                    this.Cursor = Cursors.SizeNWSE;
                                    break;
                                case 3:
                                    this.Cursor = Cursors.SizeWE;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        //INSIDE=>Shift
                        if (inRectangle(new Point(e.X, e.Y)))
                        {
                            // Inside the frame the move cursor shows that a drag will shift the
                            // view.
                            this.Cursor = Cursors.SizeAll;
                        }
                        else
                        {
                            this.Cursor = Cursors.Default;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
		}

		private void pnlPreview_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
            try
            {
                // Releasing clears both flags, so a press followed by a release without movement
                // leaves the map unchanged.
                _Shifting = false;
                _Stretching = false;
            }
            catch(Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
		}

		private void setMapCenter(VectorF vf)
		{
			// The centre is shifted in projected space and converted back, so the offset matches
			// the preview's coordinate system.
			PointF pf = _Map.Projection.Project(_Map.CentralPoint);
			pf = new PointF(pf.X + vf.x, pf.Y + vf.y);
			_Map.CentralPoint = _Map.Projection.Unproject(pf);
			getRectangle();
			pnlPreview.Refresh();
		}

		private void getNewMap()
		{
			// A panel of zero width or height leaves the bitmap and _LDC as they are, and Bitmap
			// would not accept such a size.
			if(pnlPreview.Width > 0 && pnlPreview.Height > 0)
			{		
				if(_MapPreview != null)
				{
					// The previous bitmap is disposed before the new one is made, so each rebuild
					// holds only one preview image.
					_MapPreview.Dispose();
				}
				_MapPreview = new Bitmap(pnlPreview.Width, pnlPreview.Height);
				
				using(Graphics g = Graphics.FromImage(_MapPreview))
				{
					// A fresh context per rebuild, because its source extent and target size
					// change with the map and the panel.
					_LDC = new LayoutDisplayContext();

                    _DpiX = g.DpiX;
                    _DpiY = g.DpiY;

					// the maximum map extent is enlarged by 10% on each side so that every part of the map is shown in the preview.
					_MapExtent = new RECTANGLE(_Map.GetMaxMapExtent());
					// Top grows and Bottom shrinks, so the layout's y axis points up here. An
					// extent from Left 0, Right 1000, Top 500, Bottom 0 becomes (-100, 550, 1100,
					// -50); the int casts drop any fraction.
					_MapExtent = new RECTANGLE((int)(_MapExtent.Left - 0.1 * _MapExtent.AbsWidth), (int)(_MapExtent.Top + 0.1 * _MapExtent.AbsHeight), (int)(_MapExtent.Right + 0.1 * _MapExtent.AbsWidth), (int)(_MapExtent.Bottom - 0.1 * _MapExtent.AbsHeight));

					// sourcerect = display in layout / targetrect = preview panel
					_LDC.Init(_MapExtent, new RECTANGLE(0, 0, pnlPreview.Width, pnlPreview.Height), _DpiX / _DpiY);
					_Map.DrawSilhouette(_LDC, g, new RECTANGLE(0, 0, pnlPreview.Width, pnlPreview.Height));		
				}

				// The silhouette becomes the background, so the Paint handler only has to draw the
				// frame.
				pnlPreview.BackgroundImage = _MapPreview;
			}
		}

		private void scaleMap(float factor)
		{			
			PointF scalecenter = new PointF();
			// Math.Abs keeps the scale positive even if Stretch returns a negative factor; the
			// corner position below then lands beyond the anchor.
			float newscale = _Map.Scale * Math.Abs(factor);

			switch(_StretchEdge)
			{
				case 0:
				{
					// The grabbed corner is moved along the diagonal by factor, with the opposite
					// corner fixed, and the new centre is the midpoint of the two. With
					// bottom-right (100, 0), top-left (0, 100) and factor 0.5, the corner goes to
					// (50, 50) and the centre to (75, 25), while the scale is halved.
					PointF impos = new PointF(_mapBottomRight.X + factor * (_mapTopLeft.X - _mapBottomRight.X), _mapBottomRight.Y + factor * (_mapTopLeft.Y - _mapBottomRight.Y));
					scalecenter = new PointF(0.5f * (impos.X + _mapBottomRight.X), 0.5f * (impos.Y + _mapBottomRight.Y));
					break;
				}
				case 1:
				{
					PointF impos = new PointF(_mapBottomLeft.X + factor * (_mapTopRight.X - _mapBottomLeft.X), _mapBottomLeft.Y + factor * (_mapTopRight.Y - _mapBottomLeft.Y));
					scalecenter = new PointF(0.5f * (impos.X + _mapBottomLeft.X), 0.5f * (impos.Y + _mapBottomLeft.Y));
					break;
				}
				case 2:
				{
					PointF impos = new PointF(_mapTopLeft.X + factor * (_mapBottomRight.X - _mapTopLeft.X), _mapTopLeft.Y + factor * (_mapBottomRight.Y - _mapTopLeft.Y));
					scalecenter = new PointF(0.5f * (impos.X + _mapTopLeft.X), 0.5f * (impos.Y + _mapTopLeft.Y));
					break;
				}
				case 3:
				{
					PointF impos = new PointF(_mapTopRight.X + factor * (_mapBottomLeft.X - _mapTopRight.X), _mapTopRight.Y + factor * (_mapBottomLeft.Y - _mapTopRight.Y));
					scalecenter = new PointF(0.5f * (impos.X + _mapTopRight.X), 0.5f * (impos.Y + _mapTopRight.Y));
					break;
				}
			}	

			// Centre and scale are written in one call; the frame is then recomputed from the
			// updated map.
			_Map.UpdateView(_Map.Projection.Unproject(scalecenter), newscale);
			getRectangle();
			pnlPreview.Refresh();
		}		
		#endregion

		#region ResizeEvent
		private void pnlPreview_Resize(object sender, System.EventArgs e)
		{
            try
            {
                // A new panel size changes the target rectangle of _LDC, so bitmap, context and
                // pixel corners are all rebuilt.
                if (_Map != null)
                {
                    getNewMap();
                    getRectangle();
                    pnlPreview.Refresh();
                }
            }
            catch(Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
		}
		#endregion	
	
        #region IMAGE SERVER EVENT HANDLER


        /// <summary>
        /// Reaktion auf Änderungen des Layoutinhalts über die Programmlogik
        /// </summary>
        private void RegioApplication_MapContentChanged(Map map)
        {
            try
            {
                // The event's map replaces the stored one before the silhouette and frame are
                // rebuilt from it.
                _Map = map;
                getNewMap();
                getRectangle();
                pnlPreview.Refresh();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void RegioApplication_MapLayerStateChanged(MapLayer.StateChangeStyle changestyle, MapLayer maplayer, MapLayer OldWorkLayer)
        {
            try
            {

                // Reaktion auf Änderungen des Layoutinhalts über die Programmlogik
                _Map = maplayer.Map;
                getNewMap();
                getRectangle();
                pnlPreview.Refresh();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void RegioApplication_MapViewChanged(Map map)
        {
            try
            {

                // Reaktion auf Änderungen des Layoutinhalts über die Programmlogik
                _Map = map;
                getNewMap();
                getRectangle();
                pnlPreview.Refresh();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void Handle_GuiComponentAccessor_ActiveMapChanged(Layout layout)
        {
            try
            {

                // The accessor events carry no map, so the active map is read from the manager.
                // When there is none the frame is hidden, but the last silhouette stays as the
                // background.
                _Map = _GuiManager.GetActiveMap();
                if( _Map != null )
                {
                    getNewMap();
                    getRectangle();
                }
                pnlPreview.Refresh();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

		private void Handle_GuiComponentAccessor_ResourceActivated(ProjectResource resource)
		{
            try
            {

				_Map = _GuiManager.GetActiveMap();
				if(_Map != null)
				{	
					getNewMap();
					getRectangle();
				}
				pnlPreview.Refresh(); 
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
		}

		/// <summary>
		/// update wegen Option zum Ein-/Ausschalten von Masterkarten in Analyseflächen
		/// </summary>
		private void Handle_Instance_ResourceVisibleChanged(ProjectResource resource, bool IsVisible)
		{
			try
			{

				// Turning map visibility on or off can change what the silhouette shows, so the
				// whole preview is rebuilt.
				_Map = _GuiManager.GetActiveMap();
				if(_Map != null)
				{	
					getNewMap();
					getRectangle();
				}
				pnlPreview.Refresh(); 
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}


	    private void RegioApplication_ZoomRectChanged(Map map)
	    {
	        try
	        {
	            // Only the frame changes here: the bitmap and _LDC are kept and the map passed in
	            // is not used.
	            if(_Map == null)
                {
	                return;
	            }

                getRectangle();
                pnlPreview.Refresh();

	        }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
	    }

        #endregion
	}
}
