/*
 * Switches the layout control between its normal page view and two map-only views, full mapping
 * mode and a maximized map, and handles interactive panning of the active map, scroll-bar moves,
 * the border and shadow painting, and cursor choice on mouse move. Both map-only views feed
 * IsMapMaximized, which the layout event handler uses to choose between rearranging the whole page
 * and only recomputing dimensions. View switches disable layout events and hide the display
 * control while the API layout is changed, so intermediate states do not trigger rearranging.
 * InitApiListeners and DetachApiListeners add and remove the same thirteen application event
 * handlers and both need ApiLayout to be set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Imaging;

namespace SymeLor.GeoMarketing.RegioControls
{
	public partial class LayoutControl : UserControl
	{

		#region Full mapping mode

		/// <summary>
		/// Acts only on a real transition; calling it with the current value just reassigns the
		/// same flag and does nothing else.
		/// </summary>
		public void SetFullMappingMode(Boolean fullMappingMode)
		{
			// Records whether a transition happened, because only then are dimensions recomputed
			// and the page refreshed.
			var reDim = false;
			if (fullMappingMode && !_FullMappingMode)
			{
				DrawControlBorderAndShadow = false;
				// Without a layout, entering the mode still removes the border and triggers the
				// redimension, but no map-only mode is set.
				if (ApiLayout!=null) {
					ApiLayout.InternalLayout.MapOnlyMode = true;
					ActivateFirstMap();
				}
				reDim = true;
			}
			else if ((!fullMappingMode) && _FullMappingMode)
			{
				DrawControlBorderAndShadow = true;
				// Layout events are off and the display control hidden while MapOnlyMode is
				// cleared, so the half-restored state does not fire Handle_LayoutControl_Layout.
				EnableLayoutEvent(false);
				Boolean displayControlVisible = DisplayControl.Visible;
				DisplayControl.Visible = false;
				if (ApiLayout!=null) {
					ApiLayout.InternalLayout.MapOnlyMode = false;
				}
				// While detaching, the display control stays hidden and layout events stay
				// disabled.
				if (!_IsDetaching)
				{
					DisplayControl.Visible = displayControlVisible;
					EnableLayoutEvent(true);
				}
				reDim = true;
			}
			// Set before OnDimensionChanged so IsMapMaximized already reflects the new mode during
			// the redimension.
			_FullMappingMode = fullMappingMode;
			if (reDim)
			{
				this.OnDimensionChanged();
				// Only leaving the mode refreshes the page; entering relies on OnDimensionChanged
				// alone.
				if (!_FullMappingMode)
				{
					RefreshLayout();
				}
			}
		}

		#endregion


		#region maximized map

		/// <summary>
		/// True in either map-only view; Handle_LayoutControl_Layout uses it to skip the full page
		/// rearrangement.
		/// </summary>
		public Boolean IsMapMaximized { get { return _FullMappingMode || _maximizedMap != null; } }

		public Map MaximizedMap { get { return _maximizedMap; } }

		/// <summary>
		/// Resets any currently maximized map first, then binds the control to the given map and
		/// shows it alone. Passing null only performs the reset; the mode becomes AnyMap in every
		/// case.
		/// </summary>
		public void SetMaximizedMap(Map map, Boolean loadLayout)
		{
			if (_maximizedMap != null)
				ResetMaximizedMap();
			if ((map != null) && (_maximizedMap == null || !_maximizedMap.Equals(map)))
			{
				// Full mapping mode is cleared so that IsMapMaximized now depends only on
				// _maximizedMap.
				_FullMappingMode = false;
				// A layout loaded here is remembered in _closeLayoutWhenResettingMaximizedMap so
				// that ResetMaximizedMap closes it again; a layout not loaded here is left open.
				if (loadLayout)
					map.Layout.Application.Project.LoadResource(map.Layout);
				// Initialize binds the control to the map's layout; ResetMaximizedMap undoes this
				// with Uninitialize.
				Initialize(map);
				DrawControlBorderAndShadow = false;
				// The map-only map is set before _maximizedMap and OnDimensionChanged so the
				// redimension sees the map-only layout.
				ApiLayout.InternalLayout.MapOnlyMap = map.InternalMap;
				_maximizedMap = map;
				this.OnDimensionChanged();
				_closeLayoutWhenResettingMaximizedMap = loadLayout;
				ActiveMap = map;
			}
			_maxMapMode = MaximizeMapMode.AnyMap;
		}

		/// <summary>
		/// Maximizes the already active map without rebinding the control, unlike SetMaximizedMap.
		/// If a map is already maximized, maximizing only switches the mode to ActiveMap.
		/// Unmaximizing restores the border, clears the map-only map and re-lays out through
		/// OnResize, without Uninitialize or closing any layout. The change signal is raised on
		/// every call, even when nothing changed.
		/// </summary>
		public void MaximizeActiveMap(Boolean maximize)
		{
			if (maximize)
			{
				if (_ActiveMap != null && _maximizedMap == null)
				{
					DrawControlBorderAndShadow = false;
					ApiLayout.InternalLayout.MapOnlyMap = _ActiveMap.InternalMap;
					_maximizedMap = _ActiveMap;
					OnDimensionChanged();
				}
				_maxMapMode = MaximizeMapMode.ActiveMap;
			}
			else if (_maximizedMap != null)
			{
				DrawControlBorderAndShadow = true;
				ApiLayout.InternalLayout.MapOnlyMap = null;
				_maximizedMap = null;
				OnResize(null);
				_maxMapMode = MaximizeMapMode.Unknown;
			}
			Signal_MapMaximizedChanged();
		}

		/// <summary>
		/// Reverses SetMaximizedMap: clears the map-only map, closes the layout if SetMaximizedMap
		/// loaded it, unbinds the control and restores the display control's earlier visibility.
		/// </summary>
		public void ResetMaximizedMap()
		{
			if (_maximizedMap != null)
			{
				DrawControlBorderAndShadow = true;
				// Layout events and display visibility are suspended around the unbinding so the
				// control does not rearrange while half reset.
				EnableLayoutEvent(false);
				Boolean displayControlVisible = DisplayControl.Visible;
				DisplayControl.Visible = false;
				ApiLayout.InternalLayout.MapOnlyMap = null;
				if (_closeLayoutWhenResettingMaximizedMap)
					_Application.Project.CloseResource(ApiLayout);
				Uninitialize();
				DisplayControl.Visible = displayControlVisible;
				EnableLayoutEvent(true);
				_maximizedMap = null;
			}
			// The mode returns to Unknown even when no map was maximized.
			_maxMapMode = MaximizeMapMode.Unknown;
		}

		/// <summary>
		/// Reads the extended map rectangle from _Layout rather than from ApiLayout.
		/// </summary>
		private RECTANGLE MaximizedMapRectangle
		{
			get
			{
				return _Layout.InternalLayout.ExtendedMapRectangle;
			}
		}
		#endregion

		/// <summary>
		/// Copies the visible part of the active map from _cachedImage into a temporary bitmap,
		/// lets FeedbackTool.MouseScroll drag it, then shifts the map's zoom rectangle by the
		/// opposite of the dragged offset. Afterwards it refreshes either a few areas or the whole
		/// map element.
		/// </summary>
		public void Pan()
		{
			var mouseMovePoint = DisplayContext.ToLayout(DisplayControl.PointToClient(MousePosition));
			// Without a layout, an active map or a cached image the method returns before any
			// drawing or shifting.
			if (_Layout == null || ActiveMap == null || _cachedImage == null) return;
			var rectPix = _DisplayContext.ToPixel(mouseMovePoint);
			var mapRect = ((LayoutElement)ActiveMap).Rectangle;
			mapRect = _DisplayContext.ToPixel(mapRect);
			// Only the part of the map that lies inside ClipBox is copied and dragged.
			var intersect = Tools.IntersectP(mapRect, ClipBox);
			var oldRect = new RECTANGLE(intersect.Left, intersect.Top, intersect.Right, intersect.Bottom);
			oldRect = _DisplayContext.ToLayout(oldRect);
			oldRect = _DisplayContext.FromLayoutToClipBoxPixel(oldRect);
			// Left and top are inset by 2 pixels while right and bottom stay put; for Left 10, Top
			// 20 and SizeP 100 by 50 this gives the rectangle (12, 22, 98, 48), ending at 110 and
			// 70.
			var byeBye = new System.Drawing.Rectangle(oldRect.Left + 2, oldRect.Top + 2, oldRect.SizeP.Width - 2, oldRect.SizeP.Height - 2);
			// The bitmap is created from the picture box's Graphics so it takes that surface's
			// resolution; that Graphics is no longer needed afterwards.
			Graphics graphics = pictLayout.CreateGraphics();
			Image image = new Bitmap(byeBye.Width, byeBye.Height, graphics);
			graphics.Dispose();
			Graphics t = Graphics.FromImage(image);
			t.DrawImage(_cachedImage, 0, 0, byeBye, GraphicsUnit.Pixel);
      // The current cursor is saved and restored around the drag so the pan cursor shows only
      // while MouseScroll runs.
      var cur = pictLayout.Cursor;
      pictLayout.Cursor = MyResources.Cursors.Pan;
			var tool = new FeedbackTool(intersect, intersect, null);
			RECTANGLE posRect1, posRect2;
			// MouseScroll returns the dragged pixel offset and two rectangles that are used below
			// as refresh areas.
			var p = tool.MouseScroll(rectPix, pictLayout, image, SystemColors.Window, out posRect1, out posRect2);
      pictLayout.Cursor = cur;
			// For maps without perspective the dragged image is pasted into the cache at its new
			// offset, clipped to the copied area, so the cache matches the screen until the
			// refresh.
			if (!ActiveMap.HasPerspective)
			{
				Graphics g = Graphics.FromImage(_cachedImage);
				g.SetClip(byeBye);
				g.DrawImage(image, oldRect.Left + p.x + 2, oldRect.Top + p.y + 2);
				g.ResetClip();
				g.Dispose();
			}
			// The offset is converted to layout units and negated so the zoom rectangle moves
			// opposite to the dragged image.
			p = _DisplayContext.ToLayout(p);
			p.x = p.x * -1;
			p.y = p.y * -1;
			// Refreshing is off during ShiftZoomRect so the shift does not redraw by itself; the
			// earlier setting is restored and the refresh below is chosen explicitly.
			Boolean refresh_enabled = RefreshEnabled;
			RefreshEnabled = false;
			ActiveMap.ShiftZoomRect(p);
			RefreshEnabled = refresh_enabled;
			// When the two rectangles share a bottom or top edge, posRect2 is cut back to the
			// opposite edge of posRect1.
			if (posRect1.Bottom == posRect2.Bottom) posRect2.Bottom = posRect1.Top;
			if (posRect1.Top == posRect2.Top) posRect2.Top = posRect1.Bottom;
			RECTANGLE[] r, m;
			Int32 mc = 0;
			RECTANGLE[] rp;
			// A map that needs a complete redraw skips the partial refresh and redraws the whole
			// element.
			if (!(ActiveMap.InternalMap.NeedsCompleteRedraw))
			{
				// The first rectangle is widened by 4 units vertically and the second by 4 units
				// horizontally.
				posRect1.Bottom = posRect1.Bottom + 4;
				posRect1.Top = posRect1.Top - 4;
				posRect2.Left = posRect2.Left - 4;
				posRect2.Right = posRect2.Right + 4;
				r = null;
				// For each overlapping polygon rectangle, r keeps the position before the pan and
				// m gets the position after it; both are stretched by 300 by 300 and converted to
				// pixels.
				m = GetOverlappingPolygonRects(ActiveMap);
				mc = 0;
				if (m != null && m.Length > 0)
				{
					r = new RECTANGLE[m.Length];
					m.CopyTo(r, 0);
					// The offset is negated back to the drag direction so m follows the dragged
					// content.
					p.x = p.x * -1;
					p.y = p.y * -1;
					for (Int32 i = 0; i < m.Length; i++)
					{
						m[i].Left = m[i].Left + p.x;
						m[i].Right = m[i].Right + p.x;
						m[i].Top = m[i].Top + p.y;
						m[i].Bottom = m[i].Bottom + p.y;
						m[i].StretchL(new System.Drawing.Size(300, 300));
						r[i].StretchL(new System.Drawing.Size(300, 300));
					}
					m = _DisplayContext.ToPixel(m);
					r = _DisplayContext.ToPixel(r);
					mc = m.Length;
				}
				// The array holds the two rectangles from MouseScroll, then the mc shifted
				// rectangles, then the mc original ones: 2 * mc + 2 entries, for example 4 with
				// one overlapping polygon.
				rp = new RECTANGLE[mc * 2 + 2];
				rp[0] = posRect1;
				rp[1] = posRect2;
				for (Int32 i = 0; i < mc; i++)
				{
					rp[i + 2] = m[i];
				}
				for (Int32 i = 0; i < mc; i++)
				{
					rp[i + mc + 2] = r[i];
				}
				RECTANGLE[] prp = new RECTANGLE[rp.Length];
				for (Int32 i = 0; i < rp.Length; i++)
				{
					prp[i] = _DisplayContext.ToLayout(rp[i]);
				}
				// More than five areas, which means at least two overlapping polygons (2 * 2 + 2 =
				// 6), refresh the whole map element; otherwise only the listed areas are
				// refreshed.
				if (prp.Length > 5)
				{
					RefreshElement(ActiveMap);
				}
				else
				{
					RefreshLayout(prp);
				}
			}
			else
			{
				RefreshElement(ActiveMap);
			}
			// The temporary bitmap and its Graphics are disposed only at the end, after the bitmap
			// has been pasted into the cache.
			t.Dispose();
			image.Dispose();
		}

		#region Public methods (API pass-through)

		/// <summary>
		/// The stretch type found by the overload is discarded.
		/// </summary>
		public LayoutElement GetSelectedElementAt(Point p)
		{
			StretchType st;
			return GetSelectedElementAt(p, out st);
		}

		/// <summary>
		/// Map elements become the active map, text elements open the edit textbox, and null or any
		/// other type is ignored.
		/// </summary>
		public void SetEditModeOn(LayoutElement element)
		{
			if (element != null && element.Type == RgLayoutElementType.Map)
			{
				ActiveMap = (Map)element;
			}
			else if (element != null && element.Type == RgLayoutElementType.Text)
			{
				EditTextbox((TextElement)element, null);
			}
		}

		/// <summary>
		/// Separates the legend from the map.
		/// Uses the api method that transforms the single legend into a group of its elements
		/// and selects that group.
		/// </summary>
		/// <param name="element"></param>
		public void SeparateLegend(LayoutElement element)
		{
			// Null and non-legend elements are ignored; the Key of the value ConvertToGroup
			// returns is passed to SelectElement.
			if (element != null && element.Type == RgLayoutElementType.MapLegend)
			{
				var group = ((MapLegendElement)element).ConvertToGroup();
				SelectElement(group.Key, true);
			}
		}
		#endregion

		#region Text editing

		public void InsertTextAtCursor(string text)
		{
			// Does nothing unless the edit textbox is shown; setting SelectedText replaces the
			// current selection or inserts at the caret when nothing is selected.
			if (_TextBox.Visible)
			{
				var pos = _TextBox.SelectionStart;
				if (pos >= 0)
					_TextBox.SelectedText = text;
			}
		}

		#endregion


		/// <summary>
		/// Gets/sets the RegioControl for not only displaying the selected map elements, but also
		/// for showing tooltips.
		/// </summary>
		public bool TooltipsEnabled
		{
			get { return _TooltipsEnabled; }
			set { _TooltipsEnabled = value; }
		}

		public String[] VisibleContextMenuToolKeys
		{
			get { return _visibleContextMenuToolKeys; }
			set { _visibleContextMenuToolKeys = value; }
		}

        public bool RenderAsync
        {
            get { return _renderAsync; }
            set { _renderAsync = value; }
        }

		#region private methods

		public IGuiContext GuiContext
		{
			get { return _GuiContext; }
			set { _GuiContext = value; }
		}

		public bool CheckIsHiddenByMaximizedMdiChild
		{
			get { return _CheckIsHiddenByMaximizedMdiChild; }
			set { _CheckIsHiddenByMaximizedMdiChild = value; }
		}

		/// <summary>
		/// Registers the handlers for the events of this control, its scroll bars and its display control.
		/// </summary>
		private void InitListeners()
		{
            this.Layout += new LayoutEventHandler(Handle_LayoutControl_Layout);
            this.Paint += new PaintEventHandler(Handle_LayoutControl_Paint);
            vScrollBar1.Scroll += new ScrollEventHandler(Handle_vScrollBar1_Scroll);
            hScrollBar1.Scroll += new ScrollEventHandler(Handle_hScrollBar1_Scroll);

            pictLayout.MouseMove += new MouseEventHandler(Handle_pictLayout_MouseMove);
            pictLayout.MouseDown += new MouseEventHandler(Handle_pictLayout_MouseDown);
            pictLayout.MouseUp += new MouseEventHandler(Handle_pictLayout_MouseUp);
            pictLayout.MouseWheel += new MouseEventHandler(Handle_pictLayout_MouseWheel);
            pictLayout.MouseLeave += new EventHandler(Handle_pictLayout_MouseLeave);
            pictLayout.MouseEnter += new EventHandler(Handle_pictLayout_MouseEnter);
            pictLayout.Paint += new PaintEventHandler(Handle_pictLayout_Paint);
            pictLayout.DragOver += new DragEventHandler(Handle_pictLayout_DragOver);
            pictLayout.DragDrop += new DragEventHandler(Handle_pictLayout_DragDrop);

		}

		/* Should be called in SetLayout, because _Layout has to be set already.
		 */
		private void InitApiListeners()
		{
			// Each handler added here must also be removed in DetachApiListeners, or the
			// application keeps calling this control.
			ApiLayout.Application.PageRefreshRequired += new PageRefreshRequiredHandler(Handle_Application_PageRefreshRequired);
			ApiLayout.Application.LayerSelectionChanged += new LayerSelectionChangedHandler(Handle_Application_LayerSelectionChanged);
			ApiLayout.Application.MapLayerStateChanged += new MapLayerStateChangedHandler(Handle_Application_MapLayerStateChanged);
			ApiLayout.Application.ZoomRectChanged += new ZoomRectChangedHandler(Handle_Application_ZoomRectChanged);
			ApiLayout.Application.MapNorthArrowChanged += new MapNorthArrowChangedHandler(Handle_Application_MapNorthArrowChanged);
			ApiLayout.Application.MapScaleChanged += new MapScaleChangedHandler(Handle_Application_MapScaleChanged);
			ApiLayout.Application.PageSizeChanged += new PageSizeChangedHandler(Handle_Application_PageSizeChanged);
			ApiLayout.Application.PageContentChanged += new PageContentChangedHandler(Handle_Application_PageContentChanged);
			ApiLayout.Application.BeforeUndo += new UndoRedoHandler(Handle_Application_BeforeUndo);
			ApiLayout.Application.BeforeRedo += new UndoRedoHandler(Handle_Application_BeforeRedo);
			ApiLayout.Application.ProgressStart += new ProgressHandler(Handle_Application_ProgressStart);
			ApiLayout.Application.ProgressReset += new ProgressHandler(Handle_Application_ProgressReset);
			ApiLayout.Application.LayoutPagesChanged += new LayoutPagesChangedHandler(Handle_Application_LayoutPagesChanged);
		}

		/* Detach any API listeners. _Layout has to be set still.
		 */
		private void DetachApiListeners()
		{
			// Removes exactly the handlers that InitApiListeners added, so both lists must stay in
			// step.
			ApiLayout.Application.PageRefreshRequired -= Handle_Application_PageRefreshRequired;
			ApiLayout.Application.LayerSelectionChanged -= Handle_Application_LayerSelectionChanged;
			ApiLayout.Application.MapLayerStateChanged -= Handle_Application_MapLayerStateChanged;
			ApiLayout.Application.ZoomRectChanged -= Handle_Application_ZoomRectChanged;
			ApiLayout.Application.MapNorthArrowChanged -= Handle_Application_MapNorthArrowChanged;
			ApiLayout.Application.MapScaleChanged -= Handle_Application_MapScaleChanged;
			ApiLayout.Application.PageSizeChanged -= Handle_Application_PageSizeChanged;
			ApiLayout.Application.PageContentChanged -= Handle_Application_PageContentChanged;
			ApiLayout.Application.BeforeUndo -= Handle_Application_BeforeUndo;
			ApiLayout.Application.BeforeRedo -= Handle_Application_BeforeRedo;
			ApiLayout.Application.ProgressStart -= Handle_Application_ProgressStart;
			ApiLayout.Application.ProgressReset -= Handle_Application_ProgressReset;
			ApiLayout.Application.LayoutPagesChanged -= Handle_Application_LayoutPagesChanged;
		}

		protected virtual void Handle_LayoutControl_Layout(object sender, LayoutEventArgs e)
		{
			// Is side-stepped during corrections of the edit mode. If not, a recursive redimensioning crashes the UI.
			if (_LayoutEventEnabled && _Layout != null)
			{
				// The normal view syncs zoom and rearranges all elements, while a map-only view
				// only recomputes dimensions; the picture box is repainted in both cases.
				if (!IsMapMaximized)
				{
					SyncZoomAndZoomType();
					ReArrangeAll();
				}
				else
				{
					OnDimensionChanged();
				}
				pictLayout.Refresh();
			}
		}

		/// <summary>
		/// Ignores EndScroll. The paint, layout and feedback-event flags are saved and cleared
		/// while the picture box moves, then restored. Layout and paint are restored before
		/// Invalidate and Refresh so the repaint runs; the feedback flags are restored only after
		/// the repaint.
		/// </summary>
		protected virtual void Handle_vScrollBar1_Scroll(object sender, ScrollEventArgs e)
		{
			if (e.Type != ScrollEventType.EndScroll)
			{
				Boolean pe = _PaintEnabled;
				Boolean le = _LayoutEventEnabled;
				Boolean fe = _DoFilteredEventsWhileDrawFeedback;
				Boolean ae = _DoAllEventsWhileDrawFeedback;

				_PaintEnabled = false;
				_LayoutEventEnabled = false;
				_DoFilteredEventsWhileDrawFeedback = false;
				_DoAllEventsWhileDrawFeedback = false;

				// The delta is taken against the old scroll value; for Value 100 and NewValue 140,
				// h is 40 and the picture box top becomes -140.
				Int32 h = e.NewValue - vScrollBar1.Value;
				pictLayout.Top = e.NewValue * -1;
				ScrollPicture(new Size(0, h));
				
				_LayoutEventEnabled = le;
				_PaintEnabled = pe;
				
				this.Invalidate();
				pictLayout.Refresh();
				
				_DoFilteredEventsWhileDrawFeedback = fe;
				_DoAllEventsWhileDrawFeedback = ae;
			}
		}

		/// <summary>
		/// Horizontal counterpart of the vertical handler: it moves the picture box's Left instead
		/// of its Top and scrolls by a width delta.
		/// </summary>
		protected virtual void Handle_hScrollBar1_Scroll(object sender, ScrollEventArgs e)
		{
			if (e.Type != ScrollEventType.EndScroll)
			{
				Boolean pe = _PaintEnabled;
				Boolean le = _LayoutEventEnabled;
				Boolean fe = _DoFilteredEventsWhileDrawFeedback;
				Boolean ae = _DoAllEventsWhileDrawFeedback;

				_PaintEnabled = false;
				_LayoutEventEnabled = false;
				_DoFilteredEventsWhileDrawFeedback = false;
				_DoAllEventsWhileDrawFeedback = false;

				Int32 h = e.NewValue - hScrollBar1.Value;
				pictLayout.Left = e.NewValue * -1;
				ScrollPicture(new Size(h, 0));

				_LayoutEventEnabled = le;
				_PaintEnabled = pe;

				this.Invalidate();
				pictLayout.Refresh();
				
				_DoFilteredEventsWhileDrawFeedback = fe;
				_DoAllEventsWhileDrawFeedback = ae;
			}
		}

		/// <summary>
		/// Draws a 1-pixel black frame just outside the picture box and a 2-pixel shadow along its
		/// right and bottom edges. It draws nothing when the picture box is hidden or the border
		/// flag is cleared, which the map-only views do.
		/// </summary>
		protected virtual void Handle_LayoutControl_Paint(object sender, PaintEventArgs e)
		{
            if (pictLayout.Visible && _DrawControlBorderAndShadow)
            {
				Pen pen = new Pen(Color.Black, 1.0f);
				e.Graphics.DrawRectangle(pen, pictLayout.Left - 1, pictLayout.Top - 1, pictLayout.Width + 1, pictLayout.Height + 1);
				pen.Dispose();
				Pen sha = new Pen(Color.Black, 2.0f);
				e.Graphics.DrawLine(sha, pictLayout.Right + 1, pictLayout.Top + 1, pictLayout.Right + 1, pictLayout.Bottom + 1);
				e.Graphics.DrawLine(sha, pictLayout.Left + 1, pictLayout.Bottom + 1, pictLayout.Right + 1, pictLayout.Bottom + 1);
				sha.Dispose();
            }
        }

		protected virtual void Handle_pictLayout_MouseMove(object sender, MouseEventArgs e)
		{
			if (_Layout == null) return;
			Point p = new Point(e.X, e.Y);
			// The time and point of the last move are stored, and the tooltip timer is started
			// unless it is running or a distance tooltip is shown.
			_LastMouseMoveTime = System.DateTime.Now;
			_LastMouseMovePoint = p;
			if (!TooltipTimerEnabled() && !_DisplayingDistanceTooltip)
			{
				EnableTooltipTimer(true);
			}
			// The handler stops if a subscriber to the move signal returns false, while text is
			// edited, or when no click type is set.
			if (!Signal_MouseMove(e)) return;
			if (_TextBox.Visible) return;
			if (ClickType == LayoutClickType.None) return;
			else
			{
				// Mapping click types outside the active map fall back to the arrow cursor.
				if (IsMappingClickType(ClickType) && !ActiveMapHit(p))
				{
					pictLayout.Cursor = Cursors.Arrow;
					return;
				}
				CheckClickType();
				if (ActiveMap != null && ActiveMap.WorkLayer != null)
				{
					// Any insert-object click type is replaced by the one matching the work
					// layer's geometry; for example, InsertPointObject on a line layer becomes
					// InsertPolylineObject. Other layer types keep the current click type.
					if (ClickType == LayoutClickType.InsertPointObject
						 || ClickType == LayoutClickType.InsertPolylineObject
						 || ClickType == LayoutClickType.InsertPolygonObject)
					{
						if (ActiveMap.WorkLayer.Layer.Type == LayerType.Point)
							ClickType = LayoutClickType.InsertPointObject;
						else if (ActiveMap.WorkLayer.Layer.Type == LayerType.Line)
							ClickType = LayoutClickType.InsertPolylineObject;
						else if (ActiveMap.WorkLayer.Layer.Type == LayerType.Polygon)
							ClickType = LayoutClickType.InsertPolygonObject;
					}
				}
				switch (ClickType)
				{
					// The special cursors are tried in order (table, label edit, presentation
					// symbol) and the first that applies wins; otherwise the edit cursor is set.
					case LayoutClickType.Select:
						if (SetTableCursor(p)) return;
						if (SetLabelEditCursor(p)) return;
						if (SetMovePresentationSymbolCursor(p)) return;
						SetEditCursor(p);
						return;
					case LayoutClickType.AddLayerPolyline:
						pictLayout.Cursor = MyResources.Cursors.AddPolygon;
						return;
					case LayoutClickType.AddLayerElement:
						pictLayout.Cursor = MyResources.Cursors.AddEllipse;
						return;
					case LayoutClickType.AddMapFrame:
						pictLayout.Cursor = CanAddLayoutElementAt(p) ? MyResources.Cursors.AddRectangle : MyResources.Cursors.No;
						return;
					case LayoutClickType.AddToMapScope:
						pictLayout.Cursor = MyResources.Cursors.AddRectangle;
						return;
					case LayoutClickType.InsertMap:
						pictLayout.Cursor = MyResources.Cursors.AddMap;
						return;
					case LayoutClickType.InsertLegend:
						pictLayout.Cursor = MyResources.Cursors.AddRectangle;
						return;
					case LayoutClickType.InsertMapScale:
						pictLayout.Cursor = MyResources.Cursors.AddRectangle;
						return;
					case LayoutClickType.InsertPolygonObject:
						pictLayout.Cursor = CanAddPolygonElementAt(p) ? MyResources.Cursors.AddPolygon : MyResources.Cursors.No;
						return;
					case LayoutClickType.InsertPolylineObject:
						pictLayout.Cursor = CanAddPolylineElementAt(p) ? MyResources.Cursors.AddPolyline : MyResources.Cursors.No;
						return;
					case LayoutClickType.InsertPointObject:
						pictLayout.Cursor = CanAddPointAt(p) ? MyResources.Cursors.AddGeoPoint : MyResources.Cursors.No;
						return;
					case LayoutClickType.InsertText:
						pictLayout.Cursor = CanAddLayoutElementAt(p) ? MyResources.Cursors.AddText : MyResources.Cursors.No;
						return;
					case LayoutClickType.InsertImageFromFile:
						pictLayout.Cursor = CanAddLayoutElementAt(p) ? MyResources.Cursors.AddImage : MyResources.Cursors.No;
						return;
					case LayoutClickType.InsertImageFromPalette:
						pictLayout.Cursor = CanAddLayoutElementAt(p) ? MyResources.Cursors.AddImage : MyResources.Cursors.No;
						return;
					case LayoutClickType.InsertCircle:
						pictLayout.Cursor = CanAddLayoutElementAt(p) ? MyResources.Cursors.AddEllipse : MyResources.Cursors.No;
						return;
					case LayoutClickType.InsertRoundRect:
						pictLayout.Cursor = CanAddLayoutElementAt(p) ? MyResources.Cursors.AddRoundRect : MyResources.Cursors.No;
						return;
					case LayoutClickType.InsertChart:
						pictLayout.Cursor = MyResources.Cursors.AddRectangle;
						return;
					case LayoutClickType.Zoom:
						pictLayout.Cursor = MyResources.Cursors.Zoom;
						return;
					case LayoutClickType.Pan:
						pictLayout.Cursor = MyResources.Cursors.Pan;
						return;
					case LayoutClickType.PickFormat:
						pictLayout.Cursor = MyResources.Cursors.Pipette;
						return;
					case LayoutClickType.AddToOwner:
						pictLayout.Cursor = MyResources.Cursors.AddToOwner;
						return;
					case LayoutClickType.ReArrange:
						// Without permission to rearrange, the click type falls back to Select and
						// the cursor is left unchanged for this move.
						if (CanReArrange)
						{
							pictLayout.Cursor = MyResources.Cursors.ReArrange;
							return;
						}
						else
						{
							ClickType = LayoutClickType.Select;
							return;
						}
					case LayoutClickType.PasteFormat:
						pictLayout.Cursor = MyResources.Cursors.PasteFormat;
						return;
					case LayoutClickType.ShowDistance:
						pictLayout.Cursor = MyResources.Cursors.ShowDistance;
						return;
				}
			}
		}

		protected virtual void Handle_pictLayout_MouseUp(object sender, MouseEventArgs e)
		{
			// Mouse-up is forwarded only while a layout is set.
			if (_Layout == null) return;
			Signal_MouseUp(e);
		}

		protected virtual void Handle_pictLayout_MouseEnter(object sender, EventArgs e)
		{
			Signal_MouseEnter();
		}

		protected virtual void Handle_pictLayout_MouseLeave(object sender, EventArgs e)
		{
			// The tooltip is checked before subscribers hear that the mouse left.
			CheckTooltipOnMouseLeave();
			Signal_MouseLeave();
		}
        #endregion

    }
}
