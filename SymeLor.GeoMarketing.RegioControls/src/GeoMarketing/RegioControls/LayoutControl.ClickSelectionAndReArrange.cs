/*
 * Turns mouse clicks and drags on the layout into edits: selecting layout elements and table
 * cells, selecting objects of the active map's work layer by rectangle, ellipse, polygon or single
 * click, measuring distances, picking formats, and moving work-layer objects to another owner
 * object. Most paths build a FeedbackTool for the layout or map rectangle, let it track the mouse
 * from the click point, and then act on the shape it returns. Selection changes are bracketed by
 * Begin/End selection calls, and owner changes run inside a layer transaction. Rearranging runs
 * its own message loop in DoReArrange. The helpers at the end collect the outlines of selected
 * elements as multipolygons.
 */
namespace SymeLor.GeoMarketing.RegioControls {
	using System;
	using System.Collections;
	using System.Drawing;

	using System.Windows.Forms;
	using SymeLor.GeoMarketing.Shared;
	using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
	using Shared = SymeLor.GeoMarketing.Shared;
	using SymeLor.GeoMarketing.Shared.WinTypes;


	public partial class LayoutControl : System.Windows.Forms.UserControl {
		#region Layout Edit Operation

		/// <summary>
		/// Handles a click or drag on a table. A drag with area replaces or extends the range
		/// selection. A zero-size result is treated as a click, and its corner r.Left/r.Top is the
		/// point used for every cell lookup.
		/// </summary>
		private void ExecuteTableActions(TableElement table, Point ClickPointL, MouseButtons Button) {
			// Only the left button tracks a rectangle; for other buttons r stays the zero
			// rectangle at the origin and the click branch runs with that point.
			RECTANGLE r = new RECTANGLE(0, 0, 0, 0);

			if(Button == MouseButtons.Left) {
				FeedbackTool ft = new FeedbackTool(_DisplayContext!.LayoutRectangle, _DisplayContext.LayoutRectangle, _DisplayContext);
				r = ft.GetRectangle(ClickPointL, this.pictLayout!, false);
			}

			if(r.IsValidLAndLargerThanZero()) {
				// An active cell would conflict with the new range selection, so it is cleared
				// first.
				if(table.GetActiveCell(out var c, out var row)) {
					table.ClearActiveCell();
				}
				table.SetSelection(WorkingPage, r, Tools.IsShiftKeyDown());
				Signal_LayoutSelectionChanged();
			}
			else if(r.AbsHeight == 0 && r.AbsWidth == 0) {
				// With an active cell, a click on a different cell either spans a range (Shift) or
				// moves the active cell; a click on the same cell changes nothing.
				if(table.GetActiveCell(out var c, out var row)) {
					if(table.GetCell(WorkingPage, new Point(r.Left, r.Top), out var c1, out var row1)) {
						if(c != c1 || row != row1) {
							if(Tools.IsShiftKeyDown()) {
								// c_min/c_max take the row values and r_min/r_max the column
								// values. Example: active cell column 2 row 5, click on column 4
								// row 1 gives TableArea(1, 5, 2, 4).
								int c_min = Math.Min(row, row1);
								int c_max = Math.Max(row, row1);
								int r_min = Math.Min(c, c1);
								int r_max = Math.Max(c, c1);
								TableArea ta = new TableArea(c_min, c_max, r_min, r_max);
								table.SetSelection(ta, false);
								Signal_LayoutSelectionChanged();
							}
							else {
								// Returns without Signal_LayoutSelectionChanged, unlike the Shift
								// case above.
								table.SetActiveCell(WorkingPage, new Point(r.Left, r.Top));
								return;
							}
						}
					}
					else { // Click aufs leere
						table.ClearActiveCell();
						return;
					}
				}
				else {
					// Without an active cell, the hit zone of the click (cell, row or column
					// header, whole table, or outside) picks the action.
					Point[]? p;
					TableSelectionMode tsm = table.GetSelectionMode(WorkingPage, new Point(r.Left, r.Top), out p);
					if(tsm == TableSelectionMode.Cell) {    // click direkt auf Zelle in nicht selektierte Tabelle
						table.SetActiveCell(WorkingPage, new Point(r.Left, r.Top));
						return;
					}
					if(tsm == TableSelectionMode.Row || tsm == TableSelectionMode.Column || tsm == TableSelectionMode.Table) {
						table.SetSelection(WorkingPage, new Point(r.Left, r.Top), Tools.IsShiftKeyDown());
						return;
					}
					if(tsm == TableSelectionMode.None) {  //Click out of table
						// A click outside the table drops both the range selection and any active
						// cell.
						if(table.IsAnySelected()) {
							table.ClearSelection();
						}
						if(table.GetActiveCell(out var c2, out var row2)) {
							table.ClearActiveCell();
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Selects layout elements on the working page, either all that lie fully inside a dragged
		/// rectangle or the single element under the click. Shift keeps the current selection, and
		/// Begin/EndLayoutSelection bracket every exit path.
		/// </summary>
		private void DoLayoutSelection(System.Drawing.Point ClickPointL, bool LeftMouseButton) {
			RECTANGLE r = new RECTANGLE(0, 0, 0, 0);
			BeginLayoutSelection();
			if(!Tools.IsShiftKeyDown()) {
				this.ClearSelection();
			}

			if(LeftMouseButton) {
				FeedbackTool ft = new FeedbackTool(_DisplayContext!.LayoutRectangle, _DisplayContext.LayoutRectangle, _DisplayContext);
				r = ft.GetRectangle(ClickPointL, this.pictLayout!, false);
			}

			if(r.IsValidLAndLargerThanZero() && LeftMouseButton != false) {
				for(int i = 0; i < WorkingPage.ElementCount; i++) {
					LayoutElement ele = WorkingPage.Element(i);
					if(ele is TableElement t) {
						// Tables are tested with their rectangle on the working page rather than
						// ele.Rectangle.
						RECTANGLE rt = t.GetRectangle(WorkingPage);
						if(r.IsRectInsideL(rt)) {
							SelectElement(ele.Key, true);
						}
					}
					else if(r.IsRectInsideL(ele.Rectangle)) {
						SelectElement(ele.Key, true);
					}
				}
			}
			else {
				// A click, or any button other than the left, hit-tests the click point directly.
				LayoutElement? ele = WorkingPage.GetElementAt(ClickPointL);
				if(ele != null) {
					// Clicking the active map does not reselect it; the early return still ends
					// the selection.
					if(ele.Type == RgLayoutElementType.Map && ele.Equals(_ActiveMap)) {
						EndLayoutSelection();
						return;
					}
					SelectElement(ele.Key, true);
				}
			}

			EndLayoutSelection();
		}

		/// <summary>
		/// Selects work-layer objects of the active map with a dragged rectangle, or toggles the
		/// single object under a click. Tracking is not limited to the map rectangle, and the track
		/// type is set before GetRectangle so the change delegates see it during the drag.
		/// </summary>
		private void DoRectangleLayerSelection(Point ClickPointL) {
			try {
				if(ActiveMap == null || ActiveMap.WorkLayer == null)
					return;
				FeedbackTool ft = new FeedbackTool(ActiveMap!.Rectangle, _DisplayContext); 
				ft.SetRectangleChangeDelegates(FbtDel_TrackRectangleChanging, FbtDel_TrackRectangleChanged);
				ft.UseLimitRectangle = false;
				_LayoutTrackType = LayoutTrackType.RectangleLayerSelection;
				RECTANGLE r = ft.GetRectangle(ClickPointL, this.pictLayout!, false);
				// A null rectangle ends the method before any selection bracket is opened.
				if(r.IsNull())
					return;

				if(r.IsValidLAndLargerThanZero()) {
					// The rectangle path brackets on WorkLayer, the click path below on
					// WorkLayer.Layer.
					ActiveMap.WorkLayer.BeginSelection();
					if(!Tools.IsShiftKeyDown()) {
						ActiveMap.WorkLayer.Layer.SelectAll(false);
						
					}
					ActiveMap.WorkLayer.SelectObjectsInRect(r, _DisplayContext);
					ActiveMap.WorkLayer.EndSelection();
				}
				else {  // einen Punkt, oder einen ganz schmalen Rahmen aufgezogen
					ActiveMap.WorkLayer.Layer.BeginSelection();
					int olo = ActiveMap.WorkLayer.GetObjectKeyAt(ClickPointL, DisplayContext, true);
					if(olo != -1) {
						int olo_Index = ActiveMap.WorkLayer.Layer.GetObjectIndex(olo);
						if(olo_Index != -1) {
							// The selected state and count are read before the Shift-less clear,
							// because the clear would erase them.
							bool selolo = ActiveMap.WorkLayer.Layer.IsSelected(olo_Index);
							int anzahl_sel = ActiveMap.WorkLayer.Layer.SelectedObjectCount;
							if(!Tools.IsShiftKeyDown()) {
								ActiveMap.WorkLayer.Layer.SelectAll(false);
							}
							if(selolo == false) {
								ActiveMap.WorkLayer.Layer.SelectObject(olo_Index, true);
								LayerObjectByClickSelected(ActiveMap.WorkLayer, olo_Index);
							}
							else {
								// A selected object is deselected with Shift, or without Shift
								// when it was the only one; without Shift among several selected,
								// the clear leaves only it reselected. Example: three selected,
								// clicked one among them, no Shift: all are cleared, then the
								// clicked one is selected again, leaving one.
								if((anzahl_sel == 1 && !Tools.IsShiftKeyDown()) || Tools.IsShiftKeyDown())
									ActiveMap.WorkLayer.Layer.SelectObject(olo_Index, false);
								else {
									ActiveMap.WorkLayer.Layer.SelectObject(olo_Index, true);
									LayerObjectByClickSelected(ActiveMap.WorkLayer, olo_Index);
								}
							}
						}
					}
					else if(!Tools.IsShiftKeyDown()) {
						ActiveMap.WorkLayer.Layer.SelectAll(false);
					}
					ActiveMap.WorkLayer.Layer.EndSelection();
				}
			}
			catch(Exception) {
				// Any exception is swallowed here after closing the layer's selection bracket.
				ActiveMap!.WorkLayer!.Layer.EndSelection();
			}
		}

		/// <summary>
		/// Dispatches a layer selection by shape: rectangles go to DoRectangleLayerSelection,
		/// ellipse and polygon are tracked here, and any other type returns before a selection
		/// bracket is opened.
		/// </summary>
		private void DoLayerSelection(Point ClickPointL, LayerSelectionType st) {
			if(ActiveMap == null || ActiveMap.WorkLayer == null)
				return;
			if(st == LayerSelectionType.Rectangle) {
				DoRectangleLayerSelection(ClickPointL);
				return;
			}
			FeedbackTool? ft = null;
			if(st == LayerSelectionType.Ellipse) {
				ft = new FeedbackTool(ActiveMap.Rectangle, _DisplayContext);
				ft.SetRectangleChangeDelegates(FbtDel_TrackRectangleChanging, FbtDel_TrackRectangleChanged);
				ft.UseLimitRectangle = false;
				_LayoutTrackType = LayoutTrackType.EllipseLayerSelection;
			}
			else if(st == LayerSelectionType.Polygon) {
				ft = new FeedbackTool(ActiveMap.Rectangle, _DisplayContext);
				ft.SetRectangleChangeDelegates(FbtDel_TrackRectangleChanging, FbtDel_TrackRectangleChanged);
				ft.UseLimitRectangle = false;
				// Polygon tracking records LayoutTrackType.Unknown, unlike the ellipse case.
				_LayoutTrackType = LayoutTrackType.Unknown;
			}
			else
				return;

			ActiveMap.WorkLayer.BeginSelection();
			// The clear happens before tracking, so an ellipse too small to use or a null polygon
			// still leaves the selection cleared when Shift is not held.
			if(!Tools.IsShiftKeyDown()) {
				ActiveMap.WorkLayer.Layer.SelectAll(false);
			}
			if(st == LayerSelectionType.Ellipse) {
				RECTANGLE r = ft!.GetEllipse(ClickPointL, this.pictLayout!, true, true);
				if(r.IsValidLAndLargerThanZero()) {
					ActiveMap.WorkLayer.SelectObjectsInEllipse(r, _DisplayContext);
				}
			}
			else if(st == LayerSelectionType.Polygon) {
				Point[]? p = ft!.GetPolygon(ClickPointL, pictLayout);
				if(p != null) {
					ActiveMap.WorkLayer.SelectObjectsInPolygon(p, _DisplayContext);
				}
			}
			ActiveMap.WorkLayer.EndSelection();
		}

		/// <summary>
		/// Lets the user draw a polyline in the active map, with distance and position delegates
		/// reporting lengths, limited to the map rectangle.
		/// </summary>
		private void ShowDistance(Point ClickPointL) {
			if(ActiveMap == null)
				return;
			FeedbackTool fbt = new FeedbackTool(ActiveMap.Rectangle, ActiveMap.Rectangle, _DisplayContext);
			fbt.GetDistance_Delegate = FbtDel_GetDistance_ShowDistance;
			fbt.PolylineLenghtChanged_Delegate = FbtDel_PolylineLengthChanged_ShowDistance;
			fbt.SetCurrentMousePositionChangedDelegate(FbtDel_CurrentMousePositionChanged_WhileShowDistance);
			fbt.UseLimitRectangle = true;
			// The flag is true only for the duration of the GetPolyline call, so the delegates see
			// it set while tracking.
			_DisplayingDistanceTooltip = true;
			fbt.GetPolyline(ClickPointL, this.pictLayout!, 0);
			_DisplayingDistanceTooltip = false;
			if(IsTooltipVisible) {
				HideTooltip();
			}
		}

		/// <summary>
		/// Format pipette: hands the brush, pen, symbol, font and shadow of the clicked element or
		/// object to the GUI context, then returns to Select mode. Early returns (nothing under the
		/// click, no work layer) keep the pipette mode active.
		/// </summary>
		private void PickFormat(Point ClickPointL) {
			RgBrush? RgB = null;
			RgPen? RgP = null;
			RgSymbol? RgS = null;
			RgFont? RgF = null;
			RgShadow? RgShad = null;
			if(ActiveMap == null) {
				LayoutElement? le = WorkingPage.GetElementAt(ClickPointL);
				if(le == null)
					return;
				if(_GuiContext != null) {
					// A layout element has no symbol, so null is passed in that slot.
					_GuiContext.FormatPipetteClicked(le.Brush, le.Pen, null, le.Font, le.Shadow);
				}
			}
			else {
				if(ActiveMap.WorkLayer == null)
					return;
				int OK = this.ActiveMap.WorkLayer.GetObjectKeyAt(ClickPointL, _DisplayContext, true);
				if(OK == -1)
					return;

				// Each layer type supplies only some attributes; the rest stay null, and a type
				// not listed passes all nulls. Image layers read their font from the presentation
				// instead of the label font.
				if(this.ActiveMap.WorkLayer.Layer.Type == LayerType.Normal) {
					RgB = this.ActiveMap.WorkLayer.Presentations.Individual.GetBrush(OK);
					RgP = this.ActiveMap.WorkLayer.Presentations.Individual.GetPen(OK);
					RgF = this.ActiveMap.WorkLayer.GetLabelFont(OK);
				}
				else if(this.ActiveMap.WorkLayer.Layer.Type == LayerType.Symbol) {
					RgS = this.ActiveMap.WorkLayer.Presentations.Individual.GetSymbol(OK);
					RgF = this.ActiveMap.WorkLayer.GetLabelFont(OK);
				}
				else if(this.ActiveMap.WorkLayer.Layer.Type == LayerType.Line) {
					RgP = this.ActiveMap.WorkLayer.Presentations.Individual.GetPen(OK);
					RgF = this.ActiveMap.WorkLayer.GetLabelFont(OK);
				}
				else if(this.ActiveMap.WorkLayer.Layer.Type == LayerType.Image) {
					RgB = this.ActiveMap.WorkLayer.Presentations.Individual.GetBrush(OK);
					RgP = this.ActiveMap.WorkLayer.Presentations.Individual.GetPen(OK);
					RgF = this.ActiveMap.WorkLayer.Presentations.Individual.GetFont(OK);
					RgShad = this.ActiveMap.WorkLayer.Presentations.Individual.GetShadow(OK);
				}
				if(_GuiContext != null) {
					_GuiContext.FormatPipetteClicked(RgB, RgP, RgS, RgF, RgShad);
				}
			}
			this.ClickType = LayoutClickType.Select;
		}

		/// <summary>
		/// Assigns the selected work-layer objects to the owner object under the click, identified
		/// by the value of its ID column. Image layers and layers without an owner layer present in
		/// the map are skipped.
		/// </summary>
		private void AddToOwner(Point ClickPointL) {
			if(ActiveMap == null || ActiveMap.WorkLayer == null || ActiveMap.WorkLayer.Layer.Type == LayerType.Image)
				return;
			// Returns taken before the ID check leave ClickType unchanged.
			if(ActiveMap.WorkLayer.Layer.OwnerLayer == null) {
				return;
			}
			int OwnerLiIndex = ActiveMap.FindFirstLayer(ActiveMap.WorkLayer.Layer.OwnerLayer.Key);
			if(OwnerLiIndex == -1) {
				return;
			}
			MapLayer OwnerMapLayer = ActiveMap.MapLayers[OwnerLiIndex];
			int ObjectKey = OwnerMapLayer.GetObjectKeyAt(ClickPointL, _DisplayContext, true);
			if(ObjectKey == -1) {
				return;
			}
			int ObjectIndex = OwnerMapLayer.Layer.GetObjectIndex(ObjectKey);

			object o = OwnerMapLayer.Layer.GetValue(ObjectIndex, OwnerMapLayer.Layer.IdColumnIndex);
			// An owner object with no ID cannot be referenced, so the previous click type is
			// restored without changing anything.
			if(o is System.DBNull) {
				this.ClickType = _ClickTypeBeforeAddToOwner;
				return;
			}
			ActiveMap.WorkLayer.Layer.StartTransaction("TA_Layer_Aggregate");
			try {
				ActiveMap.WorkLayer.Layer.AddSelectedObjectsToOwner((string)o);
				ActiveMap.WorkLayer.Layer.SelectAll(false);
			}
			catch {
				ActiveMap.WorkLayer.Layer.RollbackTransaction();
				throw;
			}
			finally {
				// Filtered feedback events are switched off only around the commit and then
				// restored.
				bool temp = _DoFilteredEventsWhileDrawFeedback;
				_DoFilteredEventsWhileDrawFeedback = false;
				ActiveMap.WorkLayer.Layer.CommitTransaction();
				_DoFilteredEventsWhileDrawFeedback = temp;
			}
			this.ClickType = _ClickTypeBeforeAddToOwner;

		}

		/// <summary>
		/// Moves the clicked work-layer object, together with the other selected objects, to the
		/// owner object it is dropped on, or out of its owner when dropped on empty space.
		/// </summary>
		private void ReArrangeLayerStructure(Point ClickPointL) {
			Layer? OwnerLayer = ActiveMap!.WorkLayer!.Layer.OwnerLayer;
			if(OwnerLayer == null) {
				return;
			}
			int OwnerLiIndex = ActiveMap.FindFirstLayer(OwnerLayer.Key);
			if(OwnerLiIndex == -1) {
				return;
			}
			int ObjectKey = ActiveMap.WorkLayer.GetObjectKeyAt(ClickPointL, _DisplayContext, true);
			if(ObjectKey == -1) {
				return;
			}
			int Index = ActiveMap.WorkLayer.Layer.GetObjectIndex(ObjectKey);
			// Remembered so a plain click can toggle: an unselected object stays selected after
			// NoChange, a selected one is deselected.
			bool WasSelected = ActiveMap.WorkLayer.Layer.IsSelected(Index);

			bool DoFilteredevents = _DoFilteredEventsWhileDrawFeedback;
			bool DoAllevents = _DoAllEventsWhileDrawFeedback;
			// Both feedback event flags are suspended while DoReArrange runs its own message loop,
			// then restored whatever the result.
			_DoFilteredEventsWhileDrawFeedback = false;
			_DoAllEventsWhileDrawFeedback = false;


			// The clicked object is selected so the Selected-objects calls below include it; on
			// Cancel it stays selected.
			if(WasSelected == false) {
				ActiveMap.WorkLayer.Layer.SelectObject(Index, true);
			}
			int OwnerOK;
			ReArrangeResult Result = DoReArrange(ClickPointL, out OwnerOK);

			_DoAllEventsWhileDrawFeedback = DoAllevents;
			_DoFilteredEventsWhileDrawFeedback = DoFilteredevents;


			if(Result == ReArrangeResult.Cancel) {
				return;
			}

			if(Result == ReArrangeResult.ClickPointOutsideMap) {
				UpdateActiveMap(ClickPointL);
				this.ClickType = LayoutClickType.Select;
				return;
			}
			if(Result == ReArrangeResult.NoChange) {
				if(WasSelected) {
					ActiveMap.WorkLayer.Layer.SelectObject(Index, false);
				}
				return;
			}

			if(Result == ReArrangeResult.Ok) {
				ActiveMap.WorkLayer.Layer.StartTransaction("TA_Layer_Aggregate");
				try {
					// An owner key of -1 means the drop hit no owner object, so the objects are
					// detached from their owner.
					if(OwnerOK == -1) {
						ActiveMap.WorkLayer.Layer.RemoveSelectedObjectsFromOwner();
					}
					else {
						Layer NeueOwnerLayer = ActiveMap.WorkLayer.Layer.OwnerLayer!;
						int index = NeueOwnerLayer.GetObjectIndex(OwnerOK);
						object o = NeueOwnerLayer.GetValue(index,NeueOwnerLayer.IdColumnIndex);
						if(o is System.DBNull) {
							// This return sits inside the try, so the finally block still commits
							// the open transaction.
							return;
						}
						ActiveMap.WorkLayer.Layer.AddSelectedObjectsToOwner((string)o);
					}
					ActiveMap.WorkLayer.Layer.SelectAll(false);
				}
				catch {
					ActiveMap.WorkLayer.Layer.RollbackTransaction();
					throw;
				}
				finally {
					ActiveMap.WorkLayer.Layer.CommitTransaction();
				}

			}
		}

		/// <summary>
		/// Tracks the drag until the left button is released or Escape is pressed, updating the
		/// cursor to show whether an owner object is under the pointer, and returns the outcome
		/// with the owner key found at release.
		/// </summary>
		private ReArrangeResult DoReArrange(Point ClickPointL, out int OwnerObjectKey) {

			OwnerObjectKey = -1;
			Point ClickPointDummy;
			Point ClickPointPix = this._DisplayContext!.ToPixel(ClickPointL);
			ReArrangeResult Result = ReArrangeResult.Cancel;
			MSG Message = new MSG();
			
			System.Windows.Forms.Cursor oldCursor = pictLayout!.Cursor;
			RECTANGLE LayoutEleemntRectL = ActiveMap!.Rectangle;
			Layer ActiveLayer = ActiveMap.WorkLayer!.Layer;
			MapLayer OwnerMapLayer = ActiveMap.MapLayers[ActiveMap.FindFirstLayer(ActiveLayer.OwnerLayer!.Key)];

			// Inside means Bottom <= Y <= Top, so layout Y grows upward. This return comes before
			// mouse capture, so nothing needs releasing.
			if(ClickPointL.X < LayoutEleemntRectL.Left || ClickPointL.X > LayoutEleemntRectL.Right || ClickPointL.Y < LayoutEleemntRectL.Bottom || ClickPointL.Y > LayoutEleemntRectL.Top) {
				return ReArrangeResult.ClickPointOutsideMap;
			}

			Win.SetCapture(pictLayout.Handle);

			Graphics g = pictLayout.CreateGraphics();
			IntPtr hdc = g.GetHdc();

			RECTANGLE LayoutElementRectPix = _DisplayContext.ToPixel(ActiveMap.Rectangle);
			// The device context is clipped to the map rectangle in pixels; the clip and region
			// are released after the loop.
			IntPtr regEx = Win.CreateRectRgn(LayoutElementRectPix.Left, LayoutElementRectPix.Top,
				LayoutElementRectPix.Right, LayoutElementRectPix.Bottom);
			Int32 Result1 = Win.SelectClipRgn(hdc, regEx);

			// Modal loop to track the object movement
			bool Finished = false;
			while(!Finished) {
				// Messages are polled with PM_REMOVE and never dispatched, so kinds not handled
				// below are dropped while the loop runs.
				if(Win.PeekMessage(ref Message, IntPtr.Zero, 0, 0, 1) == 1) { //PM_REMOVE
					switch(Message.message) {
						case Win.WM_KEYDOWN:
							// Only the low 16 bits of wParam are compared; Escape leaves Result as
							// Cancel.
							if ((short)(int)Message.wParam == Win.VK_ESCAPE) {
								Finished = true;
							}
							break;

						case Win.WM_MOUSEMOVE:
							ClickPointDummy = WinTools.LParamToPoint(Message.lParam);
							ClickPointL = _DisplayContext.ToLayout(ClickPointDummy);
							OwnerObjectKey = OwnerMapLayer.GetObjectKeyAt(ClickPointL, _DisplayContext, true);
							// DragMinus means no owner object lies under the pointer, DragPlus
							// that one does.
							pictLayout.Cursor = (OwnerObjectKey == -1) ? MyResources.Cursors.DragMinus : MyResources.Cursors.DragPlus;
							break;

						case Win.WM_LBUTTONUP:
							ClickPointDummy = WinTools.LParamToPoint(Message.lParam);
							ClickPointL = _DisplayContext.ToLayout(ClickPointDummy);
							// A release within 5 pixels of the press in both axes counts as a
							// click. Example: press at (100,100), release at (104,97) gives
							// NoChange; release at (105,100) gives Ok.
							if(Math.Abs(ClickPointDummy.X - ClickPointPix.X) < 5 && Math.Abs(ClickPointDummy.Y - ClickPointPix.Y) < 5) {
								Result = ReArrangeResult.NoChange;
							}
							else {
								OwnerObjectKey = OwnerMapLayer.GetObjectKeyAt(ClickPointL, _DisplayContext, true);
								Result = ReArrangeResult.Ok;
							}
							Finished = true;
							break;
					}
				}
			}
			// Cleanup runs in reverse of setup: clip removed, region deleted, DC released,
			// graphics disposed, capture released, cursor restored.
			Result1 = Win.SelectClipRgn(hdc, new IntPtr(0));
			Result1 = Win.DeleteObject(regEx);
			g.ReleaseHdc(hdc);
			g.Dispose();
			Win.ReleaseCapture();
			pictLayout.Cursor = oldCursor;
			return Result;
		}

		#endregion


		#region Helper

		/// <summary>
		/// Collects the outlines of all selected elements on the working page into one
		/// multipolygon; returns null when there is no layout.
		/// </summary>
		MultiPolygon? GetPolygonsOfSelectedObjects() {
			if(_Layout == null) return null;
			MultiPolygon Result = new MultiPolygon(false);
			for(int i = 0; i < WorkingPage.ElementCount; i++) {
					LayoutElement le = WorkingPage.Element(i);
					if(this.IsElementSelected(le.Key) == true) {
						if(le.Type == RgLayoutElementType.Group) {
							Result.AddMultiPolygon(((GroupElement)le).GetMultiPolygon());
						}
						else if(le.Type == RgLayoutElementType.Ellipse) {
							Result.AddEllipse(le.Rectangle);
						}
						else if(le.Type == RgLayoutElementType.RoundRectangle) {
							RoundRectDescription rd = new RoundRectDescription(le.Rectangle, ((RoundRectangleElement)le).RoundRadius);
							Result.AddRoundRect(rd);
						}
						else if(le.Type == RgLayoutElementType.Table) {
							// Table outlines are cut to the minimal table height, measured down
							// from Top. Example: Top 500, Bottom 100, minimal height 150 gives a
							// rectangle from 500 down to 350.
							RECTANGLE tw = GetActivePageRectangle(le);
							int Minimalheight = ((TableElement)le).GetMinimalTableHeight();
							if(tw.AbsHeight > Minimalheight) {
								tw = new RECTANGLE(tw.Left, tw.Top, tw.Right, tw.Top - Minimalheight);
							}
							Result.AddPolygon(new Polygon(((TableElement)le).Points(tw)));
						}
						else {
							Result.AddPolygon(new Polygon(le.Points));
						}
					}
			}
			Result.HasPixel = false;
			return Result;
		}

		/// <summary>
		/// Collects projected outlines of the layer's selected objects using the map's projection.
		/// Indices without a layout element are skipped, and tables are not special-cased here, so
		/// they fall to the point outline.
		/// </summary>
		MultiPolygonF? GetPolygonsOfSelectedObjects(MapLayer objectLayer) {
			if(_Layout == null) return null;
			Projection proj = ((MapElement)objectLayer).Map.Projection;
			MultiPolygonF Result = new MultiPolygonF(false);
			int[] si = objectLayer.Layer.SelectedIndices;
			for(int i = 0; i < si.Length; i++) {
				LayoutElement? le = objectLayer.Layer.GetObjectLayerElement(si[i]);
				if(le != null) {
					if(le.Type == RgLayoutElementType.Group) {
						Result.AddMultiPolygon(((GroupElement)le).GetProjectedMultiPolygon(proj));
					}
					else if(le.Type == RgLayoutElementType.Ellipse) {
						Result.AddEllipse(le.GetProjectedRectangle(proj));
					}
					else if(le.Type == RgLayoutElementType.RoundRectangle) {
						RoundRectDescriptionF rd = new RoundRectDescriptionF(le.GetProjectedRectangle(proj), ((RoundRectangleElement)le).GetProjectedRoundRadius(proj));
						Result.AddRoundRect(rd);
					}
					else {
						Result.AddPolygon(new PolygonF(le.GetProjectedPoints(proj)));
					}

				}
			}
			Result.HasPixel = false;
			return Result;
		}

		/// <summary>
		/// Splits selected elements into one multipolygon of simple shapes and one multipolygon per
		/// group, in page order. Both outputs are null when there is no layout, and tables here use
		/// their full page rectangle without the height cut.
		/// </summary>
		void GetPolygonsOfSelectedObjects(out MultiPolygon SimpleObjects, out MultiPolygon[] Groups) {
			if(_Layout == null) {
				SimpleObjects = null!;
				Groups = null!;
				return;
			}
			SimpleObjects = new MultiPolygon(false);
			ArrayList a = new ArrayList();
			for(int i = 0; i < WorkingPage.ElementCount; i++) {
				LayoutElement le = WorkingPage.Element(i);
				if(this.IsElementSelected(le.Key) == true) {
					if(le.Type == RgLayoutElementType.Group) {
						a.Add(new MultiPolygon(((GroupElement)le).GetMultiPolygon()));
					}
					else if(le.Type == RgLayoutElementType.Ellipse) {
						SimpleObjects.AddEllipse(le.Rectangle);
					}
					else if(le.Type == RgLayoutElementType.RoundRectangle) {
						RoundRectDescription rd = new RoundRectDescription(le.Rectangle, ((RoundRectangleElement)le).RoundRadius);
						SimpleObjects.AddRoundRect(rd);
					}
					else if(le.Type == RgLayoutElementType.Table) {
						RECTANGLE tw = ((TableElement)le).GetRectangle(WorkingPage);
						SimpleObjects.AddPolygon(new Polygon(tw));
					}
					else {
						SimpleObjects.AddPolygon(new Polygon(le.Points));
					}
				}
			}
			Groups = new MultiPolygon[a.Count];
			for(int i = 0; i < a.Count; i++) {
				Groups[i] = (MultiPolygon)a[i];
			}
		}
		#endregion
	}
}
