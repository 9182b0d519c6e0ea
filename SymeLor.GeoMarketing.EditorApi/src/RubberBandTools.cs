/*
 * Runs blocking mouse-and-keyboard loops that let the user edit map geometry on screen: move one
 * vertex, move or delete a chain of vertices, digitize a polyline, polygon or split line, drag a
 * marker square or a group of objects, and pick an image reference point. Each public method
 * captures the mouse on the callbacks' control, takes a device context clipped to the view
 * rectangle, polls the thread's message queue itself and draws rubber-band feedback, which it
 * removes by drawing the same figure a second time in the same place. Geometry enters and leaves
 * in geo coordinates through IRubberBandToolsCallbacks, while drawing uses pixel coordinates that
 * are recomputed from the stored geo values after every shift, scroll, zoom or pan. The private
 * Before/After helpers bracket each view change: Before erases the moving feedback and clears the
 * snapper, After re-reads the cursor and draws again. Holding Ctrl blocks a loop, so mouse
 * messages are forwarded to the callbacks until Ctrl is released.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.Editor;
using SymeLor.GeoMarketing.Shared;
using WinTypes = SymeLor.GeoMarketing.Shared.WinTypes;

namespace SymeLor.GeoMarketing.EditorApi
{
	/// <summary>
	/// Only static members; the two pen fields below are shared by every loop and helper, so the
	/// color and width of the polyline rubbers drawn by the helpers are whatever the most recently
	/// started digitizing tool stored there.
	/// </summary>
	internal class RubberBandTools
	{
    /// <summary>
    /// Red until DigitizePolyline or DigitizeSplitline copies Settings.DigitizePenColor here;
    /// GetAdjustImageRefPoint sets it back to red, and the value then stays for later calls.
    /// </summary>
    private static Color _DigitizePolyPenColor = Color.Red;

    /// <summary>
    /// Read by the digitize helpers instead of taking a color parameter, so they draw with the pen
    /// of the loop that called them.
    /// </summary>
    public static Color DigitizePolyPenColor
    {
      get { return _DigitizePolyPenColor; }
    }

    /// <summary>
    /// Pen width in pixels; 2 until a digitizing loop stores the converted
    /// Settings.DigitizePenWidth, and GetAdjustImageRefPoint sets it to 0.
    /// </summary>
    private static int _DigitizePolyPenWidth = 2;

    /// <summary>
    /// Read together with DigitizePolyPenColor by every rubber line of the digitize loops and their
    /// helpers, so erase and redraw always use the same width.
    /// </summary>
    public static int DigitizePolyPenWidth
    {
      get { return _DigitizePolyPenWidth; }
    }

    #region Blocking Rubber Band Tools

    /// <summary>
    /// Waits until the user releases the left mouse button, which returns true, or presses Escape,
    /// which returns false. Every other message is taken from the queue and dropped. Capture stays
    /// on the callbacks' control for the whole wait, so a button release outside the control still
    /// ends the loop.
    /// </summary>
    public static bool ClickOk(IRubberBandToolsCallbacks callbacks)
    {
      bool loopFinished = false;
      bool clickOk = false;

      // Reused for every message read; PeekMessage overwrites it in place through the ref
      // parameter.
      WinTypes.MSG msg = new WinTypes.MSG();

      // While captured, mouse input goes to this control even when the cursor is outside it;
      // ReleaseCapture below must run on every way out of the loop.
      Win.SetCapture(callbacks.GetControl().Handle);

      while (!loopFinished)
      {
        // A null window handle with both filters 0 takes any message of this thread's windows, and
        // PM_REMOVE takes it off the queue; nothing here dispatches it, so only the cases handled
        // in the switch have any effect.
        if (Win.PeekMessage(
              ref msg,         // messages 
              IntPtr.Zero,     // handle to window 
              0,               // first message
              0,               // last message
              Win.PM_REMOVE)   // removal options
          == 1)
        {
          // Process message:

          switch (msg.message)
          {
            case Win.WM_KEYDOWN:
              // For WM_KEYDOWN, wParam holds the virtual-key code; both sides are cut to 16 bits
              // before the comparison.
              if (((short)msg.wParam) == ((short)Keys.Escape))
              {
                clickOk = false;
                loopFinished = true;
              }
              break;
            // Only the release is watched, so the press that began the operation before this call
            // has no effect here.
            case Win.WM_LBUTTONUP:
              clickOk = true;
              loopFinished = true;
              break;
          }
        }
      }
      // Capture ends before the result is returned, for both outcomes.
      Win.ReleaseCapture();

      return clickOk;
    }

    /// <summary>
    /// Verschieben eines selektierten Polyline oder Polygon Punktes im Kartenfenster
    /// </summary>
    /// <param name="p">Punkt (geo-coordinate)</param>
    /// <param name="connectedPoints">die verbundenen Nachbarpunkte (geo-coordinate)</param>
    /// <param name="callbacks">Callbacks des Zeichenfensters</param>
    /// <returns>Gibt die verschobene Position des RubberBand Punktes zurück</returns>
    public static Nullable<Point> MovePolygonPoint(
                                      Point p, 
                                      Point[] connectedPoints, 
                                      IRubberBandToolsCallbacks callbacks,
                                      IPointSnapper pointSnapper)
    {
      // The rubber lines run from the moving end (the cursor, or the snapped point while a snap is
      // active) to every neighbour in pixelPoints. returnValue stays null unless the left button
      // is released, so Escape returns null.
      bool loopFinished = false;
      Nullable<Point> returnValue = null;
      // True while Ctrl is held; then messages go to ForwardMessage instead of the switch until
      // Ctrl is released.
      bool loopBlocked = false;

      WinTypes.MSG msg = new WinTypes.MSG();

      // The Graphics object exists only to lend its device context; all drawing in this loop goes
      // through hdc.
      Graphics g = callbacks.GetControl().CreateGraphics();
      // While the HDC is taken, g must not be used for drawing; ReleaseHdc has to run before
      // g.Dispose, which the end of the method does in that order.
      IntPtr hdc = g.GetHdc();
      // Capture is taken after the DC, and released last, after the DC is given back.
      Win.SetCapture(callbacks.GetControl().Handle);

      // create clipping region (View-Bereich)
      // alle nachfolgenden Zeichenoperationen werden auf diesen Bereich begrenzt !!!!!
      RectF clipRect = callbacks.GetCoordinateMapper().ToViewport(callbacks.GetClipRectangle());
      // The viewport rectangle is truncated to integers. SelectClipRgn stores a copy of the region
      // in the DC, so clipRgn is still owned here and is deleted after the loop, once the DC's
      // clipping has been cleared.
      IntPtr clipRgn = Win.CreateRectRgn((int)clipRect.Left, (int)clipRect.Top,
                                         (int)clipRect.Right, (int)clipRect.Bottom);
      Win.SelectClipRgn(hdc, clipRgn);

      // --> Output Informations
      //
      // Umrechnung der Ausgabeinformationen in Pixelkoordinaten:
      Point[] pixelPoints = new Point[connectedPoints.Length];
      for (int i = 0; i < pixelPoints.Length; ++i)
      {
        // Neighbour pixels are computed once here; after any view change they are stale, and
        // AfterChangeMapSection_MovePolyPoint rewrites this same array in place.
        pixelPoints[i] = callbacks.TransformGeoToPixel(connectedPoints[i]);
      }
      // ptMove is where the lines are drawn while unsnapped; it must always match what is on
      // screen, because the next erase draws at exactly this position.
      Point ptMove = callbacks.TransformGeoToPixel(p);

      // draw first Rubbers
      for (int i = 0; i < pixelPoints.Length; ++i)
      {
        // First draw; from here on each line is drawn once to show it and once more at the same
        // coordinates to remove it, so every draw needs a matching erase.
        FeedbackTool.DrawRubberLine(hdc, ptMove, pixelPoints[i], 1, Color.Red);
      }

      // A new local snapper is started at the vertex's pixel position with the caller's
      // IPointSnapper and is reset after the loop.
      DefaultPointSnapper snapper = new DefaultPointSnapper();
      snapper.Init(ptMove, pointSnapper, callbacks.GetControl());

      while (!loopFinished)
      {
        // Same queue polling as in ClickOk: messages removed here are handled only by this loop.
        if (Win.PeekMessage(
              ref msg,         // messages 
              IntPtr.Zero,     // handle to window 
              0,               // first message
              0,               // last message
              Win.PM_REMOVE)   // removal options
          == 1)
        {
          // Process message:
          if (loopBlocked)
          {
            // While blocked, each message is offered to ForwardMessage and otherwise ignored; only
            // a Ctrl key-up falls through to the switch, where the WM_KEYUP case ends blocking and
            // redraws.
            ForwardMessage(msg, callbacks);
            if (!IsUnblockLoopMessage(msg))
            {
              continue;
            }
          }

          switch (msg.message)
          {
            case Win.WM_MOUSEMOVE:
              Point tmp = WinTools.LParamToPoint(msg.lParam);
              // The callback can refuse the move; a refused move leaves ptMove and the lines on
              // screen unchanged.
              if (!callbacks.MousePositionChanged(tmp))
              {
                break;
              }

              // Erase the lines at the old cursor only when unsnapped; while snapped the visible
              // lines start at the snapped point and the transition cases below handle them.
              if (!snapper.IsPointSnapped)
              {
                for (int i = 0; i < pixelPoints.Length; ++i)
                {
                  FeedbackTool.DrawRubberLine(hdc, ptMove, pixelPoints[i], 1, Color.Red);
                }
              }

              ptMove = WinTools.LParamToPoint(msg.lParam);
              // After this call SnapChangeType tells how the snap state changed with this move and
              // IsPointSnapped gives the new state; the cases below depend on both.
              snapper.MouseMove(ptMove);

              // Once the cursor leaves the client area, the lines are erased, ScrollMap shifts the
              // map until the re-read cursor is inside again, and the neighbour pixels are
              // recomputed. IntPtr.Zero makes After skip drawing, because the tail of this handler
              // draws the new lines and drawing them twice would remove them.
              if (IsPointOutside(ptMove, callbacks.GetControl()))
              {
                BeforeChangeMapSection_MovePolyPoint(hdc, ptMove, pixelPoints, snapper, callbacks);
                ScrollMap(ref ptMove, callbacks);
                AfterChangeMapSection_MovePolyPoint(IntPtr.Zero, ref ptMove, pixelPoints, connectedPoints, callbacks);
              }

              // Unsnapped to snapped: the cursor lines were already erased above, so only the new
              // lines at the snapped point are drawn.
              if (snapper.SnapChangeType == SnapChangeType.FromUnsnappedToSnapped)
              {
                for (int i = 0; i < pixelPoints.Length; i++)
                {
                  FeedbackTool.DrawRubberLine(hdc, snapper.SnappedPoint.Value.PixelCoordinates, pixelPoints[i], 1, Color.Red);
                }
              }
              else if (snapper.SnapChangeType == SnapChangeType.FromSnappedToUnsnapped)
              {
                for (int i = 0; i < pixelPoints.Length; i++)
                {
                  FeedbackTool.DrawRubberLine(hdc, snapper.PreviousSnappedPoint.Value.PixelCoordinates, pixelPoints[i], 1, Color.Red);
                }
              }
              else if (snapper.SnapChangeType == SnapChangeType.FromSnappedToSnapped)
              {
                for (int i = 0; i < pixelPoints.Length; i++)
                {
                  FeedbackTool.DrawRubberLine(hdc, snapper.PreviousSnappedPoint.Value.PixelCoordinates, pixelPoints[i], 1, Color.Red);
                }
                for (int i = 0; i < pixelPoints.Length; i++)
                {
                  FeedbackTool.DrawRubberLine(hdc, snapper.SnappedPoint.Value.PixelCoordinates, pixelPoints[i], 1, Color.Red);
                }
              }

              // Still snapped: the lines at the snapped point are already correct, so the cursor
              // redraw is skipped.
              if (snapper.IsPointSnapped)
              {
                break;
              }

              // Reached when unsnapped after this move, including a move with no snap change,
              // whose old lines were erased at the start of the handler.
              for (int i = 0; i < pixelPoints.Length; ++i)
              {
                FeedbackTool.DrawRubberLine(hdc, ptMove, pixelPoints[i], 1, Color.Red);
              }
              break;
            case Win.WM_LBUTTONUP:
              // A snapped end returns the snap target's geo coordinates exactly; otherwise the
              // cursor pixel is converted back, which is only as exact as one pixel.
              returnValue = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PointCoordinates : callbacks.TransformPixelToGeo(ptMove);
              loopFinished = true;
              break;
            // Escape ends the loop with returnValue still null.
            case Win.WM_KEYDOWN:
              if (((short)msg.wParam) == ((short)Keys.Escape))
              {
                loopFinished = true;
              }
              else if (((short)msg.wParam) == ((short)Keys.Left))
              {
                // Arrow keys move the map by a fifth of the control size, e.g. -160 px for Left on
                // an 800 px wide control. The geo position under the cursor is kept: it is
                // converted to geo before the shift, back to pixels after, and the system cursor
                // is moved onto it.
                int shift_x = -callbacks.GetControl().Width / 5;
                Point pred_geo = callbacks.TransformPixelToGeo(ptMove);
                // Erase must happen before the shift, while the pixel positions of the lines still
                // match the screen.
                BeforeChangeMapSection_MovePolyPoint(hdc, ptMove, pixelPoints, snapper, callbacks);
                ShiftMap(shift_x, 0, callbacks);
                ptMove = callbacks.TransformGeoToPixel(pred_geo);
                Cursor.Position = callbacks.GetControl().PointToScreen(ptMove);
                // Here After draws, because no handler tail follows that would draw the lines
                // again.
                AfterChangeMapSection_MovePolyPoint(hdc, ref ptMove, pixelPoints, connectedPoints, callbacks);
              }
              else if (((short)msg.wParam) == ((short)Keys.Up))
              {
                // Up, Right and Down repeat the Left steps: Up uses minus a fifth of the height,
                // Right plus a fifth of the width, Down plus a fifth of the height.
                int shift_y = -callbacks.GetControl().Height / 5;
                Point pred_geo = callbacks.TransformPixelToGeo(ptMove);
                BeforeChangeMapSection_MovePolyPoint(hdc, ptMove, pixelPoints, snapper, callbacks);
                ShiftMap(0, shift_y, callbacks);
                ptMove = callbacks.TransformGeoToPixel(pred_geo);
                Cursor.Position = callbacks.GetControl().PointToScreen(ptMove);
                AfterChangeMapSection_MovePolyPoint(hdc, ref ptMove, pixelPoints, connectedPoints, callbacks);
              }
              else if (((short)msg.wParam) == ((short)Keys.Right))
              {
                int shift_x = callbacks.GetControl().Width / 5;
                Point pred_geo = callbacks.TransformPixelToGeo(ptMove);
                BeforeChangeMapSection_MovePolyPoint(hdc, ptMove, pixelPoints, snapper, callbacks);
                ShiftMap(shift_x, 0, callbacks);
                ptMove = callbacks.TransformGeoToPixel(pred_geo);
                Cursor.Position = callbacks.GetControl().PointToScreen(ptMove);
                AfterChangeMapSection_MovePolyPoint(hdc, ref ptMove, pixelPoints, connectedPoints, callbacks);
              }
              else if (((short)msg.wParam) == ((short)Keys.Down))
              {
                int shift_y = callbacks.GetControl().Height / 5;
                Point pred_geo = callbacks.TransformPixelToGeo(ptMove);
                BeforeChangeMapSection_MovePolyPoint(hdc, ptMove, pixelPoints, snapper, callbacks);
                ShiftMap(0, shift_y, callbacks);
                ptMove = callbacks.TransformGeoToPixel(pred_geo);
                Cursor.Position = callbacks.GetControl().PointToScreen(ptMove);
                AfterChangeMapSection_MovePolyPoint(hdc, ref ptMove, pixelPoints, connectedPoints, callbacks);
              }
              else if (((short)msg.wParam) == ((short)Keys.OemBackslash) && snapper.IsPointSnapped)
              {
                // Only acts while snapped; passes whether Shift is held at that moment, so the key
                // with and without Shift give two different calls.
                snapper.ChangeSnapDistance(Tools.IsShiftKeyDown());
              }
              else if (((short)msg.wParam) == ((short)Keys.Add) ||
                    ((short)msg.wParam) == ((short)Keys.Subtract))
              {
                // The +/- keys zoom around the current view; the lines are erased before and drawn
                // after because every pixel position changes.
                BeforeChangeMapSection_MovePolyPoint(hdc, ptMove, pixelPoints, snapper, callbacks);
                // Only Add zooms in; Subtract is the only other key that reaches this branch.
                bool zoomIn = ((short)msg.wParam) == ((short)Keys.Add);
                callbacks.ChangeMapZoom(zoomIn);
                AfterChangeMapSection_MovePolyPoint(hdc, ref ptMove, pixelPoints, connectedPoints, callbacks);
              }
              else if (((short)msg.wParam) == ((short)Keys.ControlKey))
              {
                // Enters blocked mode; the helper erases the lines so nothing stale stays on
                // screen while other handlers run.
                ControlKeyDown_MovePolyPoint(hdc, ref loopBlocked, ptMove, pixelPoints, snapper, callbacks);
              }
              break;
            case Win.WM_KEYUP:
              if (((short)msg.wParam) == ((short)Keys.ControlKey))
              {
                // Ctrl release ends blocked mode and redraws the lines at the current cursor.
                ControlKeyUp_MovePolyPoint(hdc, ref loopBlocked, ref ptMove, pixelPoints, callbacks);
              }
              break;
            case Win.WM_MBUTTONDOWN:
              // Capture is released for the duration of callbacks.Pan and set again afterward, so
              // Pan runs while this loop holds no capture; the lines are erased before and redrawn
              // after because the view changes.
              Win.ReleaseCapture();
              BeforeChangeMapSection_MovePolyPoint(hdc, ptMove, pixelPoints, snapper, callbacks);
              callbacks.Pan(ptMove);
              AfterChangeMapSection_MovePolyPoint(hdc, ref ptMove, pixelPoints, connectedPoints, callbacks);
              Win.SetCapture(callbacks.GetControl().Handle);
              break;
            case Win.WM_MOUSEWHEEL:
              BeforeChangeMapSection_MovePolyPoint(hdc, ptMove, pixelPoints, snapper, callbacks);
              // The high word of wParam is the signed wheel delta; a positive value, wheel turned
              // away from the user, zooms in.
              callbacks.ChangeMapZoom(WinTools.HiWord((int)msg.wParam) > 0);
              AfterChangeMapSection_MovePolyPoint(hdc, ref ptMove, pixelPoints, connectedPoints, callbacks);
              break;
          }
        }
        else
        {
          // Empty queue: wait 20 ms before polling again instead of keeping the CPU busy.
          System.Threading.Thread.Sleep(20);
        }
      }

      // delete Rubbers
      for (int i = 0; i < pixelPoints.Length; ++i)
      {
        // Final erase at the end shown last, snapped point or cursor, so the control is left
        // without feedback on every exit path.
        Point start = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PixelCoordinates : ptMove;
        FeedbackTool.DrawRubberLine(hdc, start, pixelPoints[i], 1, Color.Red, null);
      }
      // Reset runs after the final erase, since the erase still reads the snapped point.
      snapper.Reset();

      // end-tasks:
      Win.SelectClipRgn(hdc, (IntPtr)0);
      // The DC's clipping was cleared just before with a null region, so the region can now be
      // deleted.
      Win.DeleteObject(clipRgn);
      // The HDC goes back before the Graphics object is disposed; the reverse order is not allowed
      // while the HDC is out.
      g.ReleaseHdc(hdc);
      g.Dispose();

      // Capture is released last, after all drawing.
      Win.ReleaseCapture();

      // Null for Escape, otherwise the new geo position of the moved vertex.
      return returnValue;
    }
   
    /// <summary>
    /// Verschiebt ein Polyline- oder Polygonsegment. Mit der Taste X/Del kann man statt zu
    /// verschieben das Segment löschen.
    /// </summary>
    /// <param name="p">erster Punkt des Segmentes</param>
    /// <param name="connectedPoints">die inneren Punkte des Segmentes</param>
    /// <param name="neighbour1">dem 1. BestandsPoint Neighbour zugehörig</param>
    /// <param name="neighbour2">dem 2. BestandsPoint Neighbour zugehörig</param>
    /// <param name="callbacks"></param>
    /// <param name="deleteSection">gibt true wenn das Segment gelöscht werden soll</param>
    /// <returns></returns>
    public static Nullable<Point> MoveOrDeletePolygonSection(Point p, Point[] connectedPoints, Point neighbour1, Point neighbour2,
                                                             IRubberBandToolsCallbacks callbacks, IPointSnapper pointSnapper, 
                                                             ref bool deleteSection)
    {
      // Cleared first, so every way out except X or Delete reports false.
      deleteSection = false;

      bool loopFinished = false;
      // Stays null for Escape and for X/Delete; only a left button release sets it.
      Nullable<Point> returnValue = null; ;
      // Same blocked-mode flag as in MovePolygonPoint.
      bool loopBlocked = false;

      WinTypes.MSG msg = new WinTypes.MSG();

      Graphics g = callbacks.GetControl().CreateGraphics();
      IntPtr hdc = g.GetHdc();
      // Capture is set after the DC is taken and released only after the DC has been given back.
      Win.SetCapture(callbacks.GetControl().Handle);

      // create clipping region (View-Bereich)
      // alle nachfolgenden Zeichenoperationen werden auf diesen Bereich begrenzt !!!!!
      RectF clipRect = callbacks.GetCoordinateMapper().ToViewport(callbacks.GetClipRectangle());
      // Clip region as in MovePolygonPoint, owned here and deleted after the loop.
      IntPtr clipRgn = Win.CreateRectRgn((int)clipRect.Left, (int)clipRect.Top,
                                         (int)clipRect.Right, (int)clipRect.Bottom);
      Win.SelectClipRgn(hdc, clipRgn);

      // --> Output Informations
      //
      // Umrechnung der Ausgabeinformationen in Pixelkoordinaten:
      Point ptMove = callbacks.TransformGeoToPixel(p);
      // oldPoint is the pixel anchor; each drawn chain is oldConnectedPoints shifted by cursor
      // minus oldPoint. Example: anchor (100,100) and cursor (130,90) give (30,-10), so a chain
      // point at (120,140) is drawn at (150,130).
      Point oldPoint = ptMove;
      // Pixel copies of the inner points; they are only ever drawn shifted, never moved
      // themselves.
      Point[] oldConnectedPoints = new Point[connectedPoints.Length];
      for (int i = 0; i < oldConnectedPoints.Length; ++i)
      {
        oldConnectedPoints[i] = callbacks.TransformGeoToPixel(connectedPoints[i]);
      }

      Point oldNeighbour1 = new Point();
      // A neighbour equal to the default Point (0,0) means there is none: its pixel stays (0,0)
      // and its outer line is never drawn. A real neighbour at geo (0,0) is handled the same way.
      if (!neighbour1.Equals(new Point()))
      {
        oldNeighbour1 = callbacks.TransformGeoToPixel(neighbour1);
      }
      Point oldNeighbour2 = new Point();
      if (!neighbour2.Equals(new Point()))
      {
        oldNeighbour2 = callbacks.TransformGeoToPixel(neighbour2);
      }

      // draw first Rubbers
      if (!oldNeighbour1.Equals(new Point()))
      {
        // Index 0 and Length-1 are read, so connectedPoints must hold at least one point whenever
        // a neighbour is set.
        FeedbackTool.DrawRubberLine(hdc, oldNeighbour1, oldConnectedPoints[0], 1, Color.Red);
      }
      if (!oldNeighbour2.Equals(new Point()))
      {
        FeedbackTool.DrawRubberLine(hdc, oldConnectedPoints[oldConnectedPoints.Length - 1], oldNeighbour2, 1, Color.Red);
      }
      // Inner segments of the chain; with a single inner point there are none and only the
      // neighbour lines show.
      for (int i = 0; i < oldConnectedPoints.Length - 1; ++i)
      {
        FeedbackTool.DrawRubberLine(hdc, oldConnectedPoints[i], oldConnectedPoints[i + 1], 1, Color.Red);
      }

      // Snapping starts at the anchor; a snap later moves the anchor, and with it the whole chain,
      // onto the snapped point.
      DefaultPointSnapper snapper = new DefaultPointSnapper();
      snapper.Init(oldPoint, pointSnapper, callbacks.GetControl());

      // Same message loop as MovePolygonPoint, except that the whole chain moves and the X and
      // Delete keys are handled.
      while (!loopFinished)
      {
        if (Win.PeekMessage(
              ref msg,         // messages 
              IntPtr.Zero,     // handle to window 
              0,               // first message
              0,               // last message
              Win.PM_REMOVE)   // removal options
          == 1)
        {
          // Process message:
          if (loopBlocked)
          {
            // Blocked-mode forwarding as in MovePolygonPoint.
            ForwardMessage(msg, callbacks);
            if (!IsUnblockLoopMessage(msg))
            {
              continue;
            }
          }

          switch (msg.message)
          {
            case Win.WM_MOUSEMOVE:

              Point tmp = WinTools.LParamToPoint(msg.lParam);
              // A move refused by the callback leaves the chain where it was drawn.
              if (!callbacks.MousePositionChanged(tmp))
              {
                break;
              }

              // Erase at the previous cursor offset, only when unsnapped; while snapped, the chain
              // on screen sits at the snapped point and the transition cases handle it.
              if (!snapper.IsPointSnapped)
              {
                // Offset of the previous cursor from the anchor; the same offset applies to every
                // inner point and the neighbours stay fixed.
                Vector oldVector = new Vector((ptMove.X - oldPoint.X), ptMove.Y - oldPoint.Y);
                Point[] oldConnection = new Point[oldConnectedPoints.Length];
                for (int i = 0; i < oldConnection.Length; ++i)
                {
                  oldConnection[i] = new Point((oldConnectedPoints[i].X + oldVector.x), (oldConnectedPoints[i].Y + oldVector.y));
                }
                if (!oldNeighbour1.Equals(new Point()))
                {
                  FeedbackTool.DrawRubberLine(hdc, oldNeighbour1, oldConnection[0], 1, Color.Red);
                }
                if (!oldNeighbour2.Equals(new Point()))
                {
                  FeedbackTool.DrawRubberLine(hdc, oldConnection[oldConnection.Length - 1], oldNeighbour2, 1, Color.Red);
                }
                for (int i = 0; i < oldConnection.Length - 1; i++)
                {
                  FeedbackTool.DrawRubberLine(hdc, oldConnection[i], oldConnection[i + 1], 1, Color.Red);
                }
              }

              // The cursor is updated only after the erase above, which needs the old position.
              ptMove = WinTools.LParamToPoint(msg.lParam);
              snapper.MouseMove(ptMove);

              // Scrolling as in MovePolygonPoint: erase, shift, recompute every cached pixel from
              // geo without drawing, and let the handler tail draw at the cursor.
              if (IsPointOutside(ptMove, callbacks.GetControl()))
              {
                BeforeChangeMapSection_MovePolySection(hdc, ptMove, oldPoint, oldConnectedPoints, oldNeighbour1, oldNeighbour2, snapper, callbacks);
                ScrollMap(ref ptMove, callbacks);
                AfterChangeMapSection_MovePolySection(IntPtr.Zero, ref ptMove, ref oldPoint, oldConnectedPoints, ref oldNeighbour1, ref oldNeighbour2,
                                                      p, connectedPoints, neighbour1, neighbour2, callbacks);
              }

              // Same transition table as in MovePolygonPoint, but each draw builds the chain
              // translated so that the anchor lands on the snapped or previously snapped point.
              if (snapper.SnapChangeType == SnapChangeType.FromUnsnappedToSnapped)
              {
                Vector oldVector = new Vector((snapper.SnappedPoint.Value.PixelCoordinates.X - oldPoint.X),
                                              (snapper.SnappedPoint.Value.PixelCoordinates.Y - oldPoint.Y));
                Point[] oldConnection = new Point[oldConnectedPoints.Length];
                for (int i = 0; i < oldConnection.Length; ++i)
                {
                  oldConnection[i] = new Point((oldConnectedPoints[i].X + oldVector.x), (oldConnectedPoints[i].Y + oldVector.y));
                }
                if (!oldNeighbour1.Equals(new Point()))
                {
                  FeedbackTool.DrawRubberLine(hdc, oldNeighbour1, oldConnection[0], 1, Color.Red);
                }
                if (!oldNeighbour2.Equals(new Point()))
                {
                  FeedbackTool.DrawRubberLine(hdc, oldConnection[oldConnection.Length - 1], oldNeighbour2, 1, Color.Red);
                }
                for (int i = 0; i < oldConnection.Length - 1; i++)
                {
                  FeedbackTool.DrawRubberLine(hdc, oldConnection[i], oldConnection[i + 1], 1, Color.Red);
                }
              }
              else if (snapper.SnapChangeType == SnapChangeType.FromSnappedToUnsnapped)
              {
                Vector oldVector = new Vector((snapper.PreviousSnappedPoint.Value.PixelCoordinates.X - oldPoint.X),
                                              (snapper.PreviousSnappedPoint.Value.PixelCoordinates.Y - oldPoint.Y));
                Point[] oldConnection = new Point[oldConnectedPoints.Length];
                for (int i = 0; i < oldConnection.Length; ++i)
                {
                  oldConnection[i] = new Point((oldConnectedPoints[i].X + oldVector.x), (oldConnectedPoints[i].Y + oldVector.y));
                }
                if (!oldNeighbour1.Equals(new Point()))
                {
                  FeedbackTool.DrawRubberLine(hdc, oldNeighbour1, oldConnection[0], 1, Color.Red);
                }
                if (!oldNeighbour2.Equals(new Point()))
                {
                  FeedbackTool.DrawRubberLine(hdc, oldConnection[oldConnection.Length - 1], oldNeighbour2, 1, Color.Red);
                }
                for (int i = 0; i < oldConnection.Length - 1; i++)
                {
                  FeedbackTool.DrawRubberLine(hdc, oldConnection[i], oldConnection[i + 1], 1, Color.Red);
                }
              }
              else if (snapper.SnapChangeType == SnapChangeType.FromSnappedToSnapped)
              {
                Vector oldVector = new Vector((snapper.PreviousSnappedPoint.Value.PixelCoordinates.X - oldPoint.X),
                                              (snapper.PreviousSnappedPoint.Value.PixelCoordinates.Y - oldPoint.Y));
                Point[] oldConnection = new Point[oldConnectedPoints.Length];
                for (int i = 0; i < oldConnection.Length; ++i)
                {
                  oldConnection[i] = new Point((oldConnectedPoints[i].X + oldVector.x), (oldConnectedPoints[i].Y + oldVector.y));
                }
                if (!oldNeighbour1.Equals(new Point()))
                {
                  FeedbackTool.DrawRubberLine(hdc, oldNeighbour1, oldConnection[0], 1, Color.Red);
                }
                if (!oldNeighbour2.Equals(new Point()))
                {
                  FeedbackTool.DrawRubberLine(hdc, oldConnection[oldConnection.Length - 1], oldNeighbour2, 1, Color.Red);
                }
                for (int i = 0; i < oldConnection.Length - 1; i++)
                {
                  FeedbackTool.DrawRubberLine(hdc, oldConnection[i], oldConnection[i + 1], 1, Color.Red);
                }

                // Second half of the snapped-to-snapped case: after removal at the previous snap,
                // the chain is drawn at the new snapped point.
                oldVector = new Vector((snapper.SnappedPoint.Value.PixelCoordinates.X - oldPoint.X),
                                       (snapper.SnappedPoint.Value.PixelCoordinates.Y - oldPoint.Y));
                oldConnection = new Point[oldConnectedPoints.Length];
                for (int i = 0; i < oldConnection.Length; ++i)
                {
                  oldConnection[i] = new Point((oldConnectedPoints[i].X + oldVector.x), (oldConnectedPoints[i].Y + oldVector.y));
                }
                if (!oldNeighbour1.Equals(new Point()))
                {
                  FeedbackTool.DrawRubberLine(hdc, oldNeighbour1, oldConnection[0], 1, Color.Red);
                }
                if (!oldNeighbour2.Equals(new Point()))
                {
                  FeedbackTool.DrawRubberLine(hdc, oldConnection[oldConnection.Length - 1], oldNeighbour2, 1, Color.Red);
                }
                for (int i = 0; i < oldConnection.Length - 1; i++)
                {
                  FeedbackTool.DrawRubberLine(hdc, oldConnection[i], oldConnection[i + 1], 1, Color.Red);
                }
              }

              // Still snapped: the chain at the snap is already drawn, so the cursor draw is
              // skipped.
              if (snapper.IsPointSnapped)
              {
                break;
              }

              // Draw the chain at the new cursor offset, the counterpart of the erase at the start
              // of the handler.
              Vector oldVec = new Vector((ptMove.X - oldPoint.X), ptMove.Y - oldPoint.Y);
              Point[] oldConn = new Point[oldConnectedPoints.Length];
              for (int i = 0; i < oldConn.Length; ++i)
              {
                oldConn[i] = new Point((oldConnectedPoints[i].X + oldVec.x), (oldConnectedPoints[i].Y + oldVec.y));
              }
              if (!oldNeighbour1.Equals(new Point()))
              {
                FeedbackTool.DrawRubberLine(hdc, oldNeighbour1, oldConn[0], 1, Color.Red);
              }
              if (!oldNeighbour2.Equals(new Point()))
              {
                FeedbackTool.DrawRubberLine(hdc, oldConn[oldConn.Length - 1], oldNeighbour2, 1, Color.Red);
              }
              for (int i = 0; i < oldConn.Length - 1; i++)
              {
                FeedbackTool.DrawRubberLine(hdc, oldConn[i], oldConn[i + 1], 1, Color.Red);
              }
              break;
            case Win.WM_LBUTTONUP:
              // The result is only the anchor's new geo position; the shift of the other chain
              // points is not returned.
              returnValue = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PointCoordinates : callbacks.TransformPixelToGeo(ptMove);
              loopFinished = true;
              break;
            case Win.WM_KEYDOWN:
              if (((short)msg.wParam) == ((short)Keys.Escape))
              {
                loopFinished = true;
              }
              else if (((short)msg.wParam) == ((short)Keys.Left))
              {
                // Arrow shift as in MovePolygonPoint, with After also refreshing the anchor, the
                // inner points and the neighbours from their geo values.
                int shift_x = -callbacks.GetControl().Width / 5;
                Point pred_geo = callbacks.TransformPixelToGeo(ptMove);
                BeforeChangeMapSection_MovePolySection(hdc, ptMove, oldPoint, oldConnectedPoints, oldNeighbour1, oldNeighbour2, snapper, callbacks);
                ShiftMap(shift_x, 0, callbacks);
                ptMove = callbacks.TransformGeoToPixel(pred_geo);
                Cursor.Position = callbacks.GetControl().PointToScreen(ptMove);
                AfterChangeMapSection_MovePolySection(hdc, ref ptMove, ref oldPoint, oldConnectedPoints, ref oldNeighbour1, ref oldNeighbour2,
                                                      p, connectedPoints, neighbour1, neighbour2, callbacks);
              }
              else if (((short)msg.wParam) == ((short)Keys.Up))
              {
                // Up, Right and Down follow the Left steps with minus a fifth of the height, plus
                // a fifth of the width and plus a fifth of the height.
                int shift_y = -callbacks.GetControl().Height / 5;
                Point pred_geo = callbacks.TransformPixelToGeo(ptMove);
                BeforeChangeMapSection_MovePolySection(hdc, ptMove, oldPoint, oldConnectedPoints, oldNeighbour1, oldNeighbour2, snapper, callbacks);
                ShiftMap(0, shift_y, callbacks);
                ptMove = callbacks.TransformGeoToPixel(pred_geo);
                Cursor.Position = callbacks.GetControl().PointToScreen(ptMove);
                AfterChangeMapSection_MovePolySection(hdc, ref ptMove, ref oldPoint, oldConnectedPoints, ref oldNeighbour1, ref oldNeighbour2,
                                                      p, connectedPoints, neighbour1, neighbour2, callbacks);
              }
              else if (((short)msg.wParam) == ((short)Keys.Right))
              {
                int shift_x = callbacks.GetControl().Width / 5;
                Point pred_geo = callbacks.TransformPixelToGeo(ptMove);
                BeforeChangeMapSection_MovePolySection(hdc, ptMove, oldPoint, oldConnectedPoints, oldNeighbour1, oldNeighbour2, snapper, callbacks);
                ShiftMap(shift_x, 0, callbacks);
                ptMove = callbacks.TransformGeoToPixel(pred_geo);
                Cursor.Position = callbacks.GetControl().PointToScreen(ptMove);
                AfterChangeMapSection_MovePolySection(hdc, ref ptMove, ref oldPoint, oldConnectedPoints, ref oldNeighbour1, ref oldNeighbour2,
                                                      p, connectedPoints, neighbour1, neighbour2, callbacks);
              }
              else if (((short)msg.wParam) == ((short)Keys.Down))
              {
                int shift_y = callbacks.GetControl().Height / 5;
                Point pred_geo = callbacks.TransformPixelToGeo(ptMove);
                BeforeChangeMapSection_MovePolySection(hdc, ptMove, oldPoint, oldConnectedPoints, oldNeighbour1, oldNeighbour2, snapper, callbacks);
                ShiftMap(0, shift_y, callbacks);
                ptMove = callbacks.TransformGeoToPixel(pred_geo);
                Cursor.Position = callbacks.GetControl().PointToScreen(ptMove);
                AfterChangeMapSection_MovePolySection(hdc, ref ptMove, ref oldPoint, oldConnectedPoints, ref oldNeighbour1, ref oldNeighbour2,
                                                      p, connectedPoints, neighbour1, neighbour2, callbacks);
              }
              else if (((short)msg.wParam) == ((short)Keys.OemBackslash) && snapper.IsPointSnapped)
              {
                // Only while snapped; passes the Shift state to the snapper.
                snapper.ChangeSnapDistance(Tools.IsShiftKeyDown());
              }
              else if (((short)msg.wParam) == ((short)Keys.Add) ||
                       ((short)msg.wParam) == ((short)Keys.Subtract))
              {
                // Zoom keys bracketed by Before/After, because every cached pixel position
                // changes.
                BeforeChangeMapSection_MovePolySection(hdc, ptMove, oldPoint, oldConnectedPoints, oldNeighbour1, oldNeighbour2, snapper, callbacks);
                bool zoomIn = ((short)msg.wParam) == ((short)Keys.Add);
                callbacks.ChangeMapZoom(zoomIn);
                AfterChangeMapSection_MovePolySection(hdc, ref ptMove, ref oldPoint, oldConnectedPoints, ref oldNeighbour1, ref oldNeighbour2,
                                                      p, connectedPoints, neighbour1, neighbour2, callbacks);
              }
              else if (((short)msg.wParam) == ((short)Keys.ControlKey))
              {
                // Ctrl press erases the translated chain and enters blocked mode.
                ControlKeyDown_MovePolySection(hdc, ref loopBlocked, ptMove, oldPoint, oldConnectedPoints, oldNeighbour1, oldNeighbour2, snapper, callbacks);
              }
              else if (((short)msg.wParam) == ((short)Keys.X) ||
                       ((short)msg.wParam) == ((short)Keys.Delete))
              {
                // X or Delete ends the loop with deleteSection true and a null result; the chain
                // is still erased below like on any other exit.
                deleteSection = true;
                loopFinished = true;
              }
              break;
            case Win.WM_KEYUP:
              if (((short)msg.wParam) == ((short)Keys.ControlKey))
              {
                // Ctrl release draws the chain at the current cursor and leaves blocked mode.
                ControlKeyUp_MovePolySection(hdc, ref loopBlocked, ref ptMove, oldPoint, oldConnectedPoints, oldNeighbour1, oldNeighbour2, callbacks);
              }
              break;
            case Win.WM_MBUTTONDOWN:
              // Capture is released around Pan, as in MovePolygonPoint, and the chain is rebuilt
              // from geo afterward.
              Win.ReleaseCapture();
              BeforeChangeMapSection_MovePolySection(hdc, ptMove, oldPoint, oldConnectedPoints, oldNeighbour1, oldNeighbour2, snapper, callbacks);
              callbacks.Pan(ptMove);
              AfterChangeMapSection_MovePolySection(hdc, ref ptMove, ref oldPoint, oldConnectedPoints, ref oldNeighbour1, ref oldNeighbour2,
                                                    p, connectedPoints, neighbour1, neighbour2, callbacks);
              Win.SetCapture(callbacks.GetControl().Handle);
              break;
            case Win.WM_MOUSEWHEEL:
              BeforeChangeMapSection_MovePolySection(hdc, ptMove, oldPoint, oldConnectedPoints, oldNeighbour1, oldNeighbour2, snapper, callbacks);
              // Positive wheel delta zooms in, negative zooms out.
              callbacks.ChangeMapZoom(WinTools.HiWord((int)msg.wParam) > 0);
              AfterChangeMapSection_MovePolySection(hdc, ref ptMove, ref oldPoint, oldConnectedPoints, ref oldNeighbour1, ref oldNeighbour2,
                                                    p, connectedPoints, neighbour1, neighbour2, callbacks);
              break;
          }
        }
        else
        {
          // Idle poll pause of 20 ms, as in the other loops.
          System.Threading.Thread.Sleep(20);
        }
      }

      // delete Rubbers
      Point start = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PixelCoordinates : ptMove;
      // Final erase at the offset shown last, snapped point or cursor, so no chain is left on the
      // control.
      Vector vector = new Vector((start.X - oldPoint.X), start.Y - oldPoint.Y);
      Point[] connection = new Point[oldConnectedPoints.Length];
      for (int i = 0; i < connection.Length; ++i)
      {
        connection[i] = new Point((oldConnectedPoints[i].X + vector.x), (oldConnectedPoints[i].Y + vector.y));
      }
      if (!oldNeighbour1.Equals(new Point()))
      {
        FeedbackTool.DrawRubberLine(hdc, oldNeighbour1, connection[0], 1, Color.Red);
      }
      if (!oldNeighbour2.Equals(new Point()))
      {
        FeedbackTool.DrawRubberLine(hdc, connection[connection.Length - 1], oldNeighbour2, 1, Color.Red);
      }
      for (int i = 0; i < connection.Length - 1; ++i)
      {
        // Inner segments erased last, with the same positions used for their last draw.
        FeedbackTool.DrawRubberLine(hdc, connection[i], connection[i + 1], 1, Color.Red, null);
      }
      // Reset after the erase, which still needed the snapped point.
      snapper.Reset();

      // end-tasks:
      Win.SelectClipRgn(hdc, (IntPtr)0);
      // Cleanup order as in MovePolygonPoint: clipping cleared, region deleted, HDC released,
      // Graphics disposed, capture released.
      Win.DeleteObject(clipRgn);
      g.ReleaseHdc(hdc);
      g.Dispose();

      Win.ReleaseCapture();

      // Null for Escape or delete; deleteSection tells the two apart.
      return returnValue;
    }


    /// <summary>
    /// Verwaltet PolyLine Objekte (Durchgangsstrassen...)
    /// </summary>
    /// <returns>geoPoly</returns>
    public static Collection<Point> DigitizePolyline(Point clickPoint, bool closePoly, 
                                                     IRubberBandToolsCallbacks callbacks, IPointSnapper pointSnapper)
    {
      // Collects vertices click by click and returns them in geo coordinates, closed when
      // closePoly is set, or null for Escape or an invalid start.
      bool loopFinished = false;
      bool clickOk = false;
      // True while the green closing circle at the first vertex is on screen; since drawing it
      // again removes it, every show or hide must follow this flag.
      bool IsClosingCircleVisible = false;
      // True while Ctrl holds the loop in blocked mode.
      bool loopBlocked = false;

      //------ initialisations ---------------
      Point initialPoint = callbacks.TransformGeoToPixel(clickPoint);
      WinTypes.MSG msg = new WinTypes.MSG();
      // polyPixel and polyGeo are parallel lists of equal length. The vertex count is always 1
      // plus the sum of snappedPathsSplits, because each click records how many vertices it
      // appended.
      Collection<Point> polyPixel = new Collection<Point>();
      Collection<Point> polyGeo = new Collection<Point>();
      // One entry per click: 1 for a single vertex, PixelPath.Length-1 for a snapped path, so
      // Backspace can remove exactly one click at a time.
      Collection<int> snappedPathsSplits = new Collection<int>();

      // An invalid start returns null before capture or the DC are taken, so there is nothing to
      // clean up.
      if (!callbacks.IsGeoPositionValid(initialPoint))
      {
        return null;
      }

      Win.SetCapture(callbacks.GetControl().Handle);
      Point currentPoint;
      Point snapPoint;


      // get Drawing Surface and Clipping Region to draw the Rubbers during digitize loop
      Graphics graph = callbacks.GetControl().CreateGraphics();
      // Read before GetHdc, while the Graphics object may still be used, for the
      // millimetre-to-pixel conversion of the pen width.
      float DpiY = graph.DpiY;
      IntPtr DigitizeHDC = graph.GetHdc();
      // create clipping region (View-Bereich)
      // alle nachfolgenden Zeichenoperationen werden auf diesen Bereich begrenzt !!!!!
      RectF clip = callbacks.GetCoordinateMapper().ToViewport(callbacks.GetClipRectangle());
      // The clip region keeps every rubber inside the view rectangle; it is deleted after the
      // loop.
      IntPtr DigitizeClipRgn = Win.CreateRectRgn((int)clip.Left, (int)clip.Top,
                                                 (int)clip.Right, (int)clip.Bottom);
      Win.SelectClipRgn(DigitizeHDC, DigitizeClipRgn);


      // --> Output Informations
      //            
      // Umrechnung der Ausgabeinformationen in Pixelkoordinaten:

      //....Default-Werte..............
      currentPoint = initialPoint;
      IsClosingCircleVisible = false;
      clickOk = false;
      loopFinished = false;


      // The static pen fields are set before any helper draws, so all rubbers of this loop share
      // one color and width.
      _DigitizePolyPenColor = Settings.DigitizePenColor;
      // The converted width is truncated toward zero by the int cast.
      _DigitizePolyPenWidth = (int)UnitConverter.MmToPixel(Settings.DigitizePenWidth, DpiY);

      DefaultPointSnapper snapper = new DefaultPointSnapper();
      // The snapper is started at the start pixel, so a snap there decides the first vertex.
      snapper.Init(currentPoint, pointSnapper, callbacks.GetControl());

      // If the start is already snapped, the first vertex is the snapped pixel and geo point
      // instead of the clicked one.
      polyPixel.Add(snapper.IsPointSnapped ? snapper.SnappedPoint.Value.PixelCoordinates : initialPoint);
      polyGeo.Add(snapper.IsPointSnapped ? snapper.SnappedPoint.Value.PointCoordinates : callbacks.TransformPixelToGeo(initialPoint));

      // ------------- This is the point editing loop ------------------
      while (!loopFinished)
      {
        // Same polling as in the other loops; only the switch reacts to the messages taken here.
        if (Win.PeekMessage(
              ref msg,          // Message-Informationen
              IntPtr.Zero,	    // zugehörendes Window
              0,                // filter 1.Message
              0,                // filter letzte Message
              Win.PM_REMOVE)    // 
          == 1)
        {
          // Process message:
          if (loopBlocked)
          {
            // Blocked-mode forwarding; only Ctrl key-up reaches the switch.
            ForwardMessage(msg, callbacks);
            if (!IsUnblockLoopMessage(msg))
            {
              continue;
            }
          }

          switch (msg.message)
          {
            // Mausbewegung?
            case Win.WM_MOUSEMOVE:
              // Erase the straight rubber from the last vertex to the old cursor when unsnapped;
              // while snapped, it starts at the snapped point and the transition cases handle it.
              if (!snapper.IsPointSnapped)
              {
                FeedbackTool.DrawRubberLine(DigitizeHDC, currentPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
              }

              currentPoint = WinTools.LParamToPoint(msg.lParam);
              // A move refused by the callback stops handling here, after the update of
              // currentPoint.
              if (!callbacks.MousePositionChanged(currentPoint))
              {
                break;
              }

              // Remembers whether a path was snapped before this move; while a path is snapped no
              // straight rubber is shown, so erases for a previous path snap are skipped.
              bool previousPathSnap = snapper.IsPathSnapped;
              // The snapper also receives the last committed geo vertex along with the cursor.
              snapper.MouseMove(currentPoint, polyGeo[polyGeo.Count - 1]);

              // After a scroll, polyPixel is rebuilt from polyGeo because every pixel position has
              // changed; drawLastConnection false leaves the rubber to the cases below.
              if (IsPointOutside(currentPoint, callbacks.GetControl()))
              {
                BeforeChangeMapSection_DigitizePoly(DigitizeHDC, currentPoint, polyPixel, IsClosingCircleVisible, snapper);
                ScrollMap(ref currentPoint, callbacks);
                polyPixel = GeoToPixel(polyGeo, callbacks);
                AfterChangeMapSection_DigitizePoly(DigitizeHDC, ref currentPoint, polyPixel, polyGeo, IsClosingCircleVisible, false, snapper, callbacks);
              }

              // Snapped to unsnapped: remove the rubber at the previous snap unless that snap was
              // a path, then draw it at the cursor.
              if (snapper.SnapChangeType == SnapChangeType.FromSnappedToUnsnapped)
              {
                if (!previousPathSnap)
                {
                  FeedbackTool.DrawRubberLine(DigitizeHDC, snapper.PreviousSnappedPoint.Value.PixelCoordinates, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
                }
                FeedbackTool.DrawRubberLine(DigitizeHDC, currentPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);                
              }
              else if (snapper.SnapChangeType == SnapChangeType.FromUnsnappedToSnapped)
              {
                if (!snapper.IsPathSnapped)
                {
                  FeedbackTool.DrawRubberLine(DigitizeHDC, snapper.SnappedPoint.Value.PixelCoordinates, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
                }
              }
              else if (snapper.SnapChangeType == SnapChangeType.FromSnappedToSnapped)
              {
                if (!previousPathSnap)
                {
                  FeedbackTool.DrawRubberLine(DigitizeHDC, snapper.PreviousSnappedPoint.Value.PixelCoordinates, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
                }
                if (!snapper.IsPathSnapped)
                {
                  FeedbackTool.DrawRubberLine(DigitizeHDC, snapper.SnappedPoint.Value.PixelCoordinates, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
                }
              }
              else if (snapper.SnapChangeType == SnapChangeType.None)
              {
                // No transition: draw at the cursor only while unsnapped; a snapped point that
                // stays snapped keeps its rubber.
                if (!snapper.IsPointSnapped)
                {
                  FeedbackTool.DrawRubberLine(DigitizeHDC, currentPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
                }
              }

              // The circle toggles only when closability changes: with the first vertex at
              // (100,100) it appears when the cursor or snapped point reaches (104,96) and
              // disappears again at (106,100). Without closePoly it is only ever hidden.
              if (closePoly)
              {
                if (CanClosePolygon(polyPixel, (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PixelCoordinates : currentPoint))
                {
                  if (!IsClosingCircleVisible)
                  {
                    DrawPolygonClosingCircle(DigitizeHDC, polyPixel[0]);
                  }
                  IsClosingCircleVisible = true;
                }
                else
                {
                  if (IsClosingCircleVisible)
                  {
                    DrawPolygonClosingCircle(DigitizeHDC, polyPixel[0]);
                  }
                  IsClosingCircleVisible = false;
                }
              }
              else
              {
                if (IsClosingCircleVisible)
                {
                  DrawPolygonClosingCircle(DigitizeHDC, polyPixel[0]);
                }
                IsClosingCircleVisible = false;
              }
              break;
            // Clicks on invalid geo positions add nothing and do not end the loop.
            case Win.WM_LBUTTONDOWN:
              // Klick-Position ist im Geo-Bereich?
              if (!callbacks.IsGeoPositionValid(currentPoint))
              {
                break;
              }

              // A snapped path is appended without its first point, index 0, the split count
              // records how many vertices came in, and the segments from the previous last vertex
              // onward are drawn as committed lines.
              if (snapper.IsPathSnapped)
              {
                int currentIndex = polyPixel.Count - 1;

                for (int i = 1; i < snapper.SnappedPath.Value.GeoPath.Length; ++i)
                {
                  polyPixel.Add(snapper.SnappedPath.Value.PixelPath[i]);
                  polyGeo.Add(snapper.SnappedPath.Value.GeoPath[i]);
                }

                // Stores PixelPath.Length-1, the number of vertices appended by the loop above.
                snappedPathsSplits.Add(snapper.SnappedPath.Value.PixelPath.Length-1);
                // The path has been used up; the next mouse move starts snapping afresh from the
                // new last vertex.
                snapper.ResetCurrentSnapPath();

                for (int i = currentIndex; i < polyPixel.Count - 1; ++i)
                {
                  FeedbackTool.DrawRubberLine(DigitizeHDC, polyPixel[i], polyPixel[i + 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
                }

                // If the path ends within 5 px of the first vertex, the polygon is finished; the
                // exact closing vertex is added after the loop.
                if (closePoly && CanClosePolygon(polyPixel, polyPixel[polyPixel.Count - 1]))
                {
                  // Schluss-Node
                  loopFinished = true;
                  clickOk = true;
                }
              }
              else
              {
                // The click position that is tested and stored: the snapped pixel while a point
                // snap is active, otherwise the cursor.
                snapPoint = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PixelCoordinates : currentPoint;

                // Doppelpunkt? dann nicht in Punktearray adden
                if (snapPoint.Equals(polyPixel[polyPixel.Count - 1]))
                {
                  break;
                }

                // A click within 5 px of the first vertex of a polygon with more than two vertices
                // finishes it without adding the click point; the exact first point is appended to
                // polyGeo after the loop.
                if (closePoly && CanClosePolygon(polyPixel, snapPoint))
                {
                  // Schluss-Node
                  loopFinished = true;
                  clickOk = true;
                }
                else
                {
                  // The rubber to this point stays on screen and from now on counts as a committed
                  // segment.
                  polyPixel.Add(snapPoint);
                  // The geo value comes from the snap target when snapped, otherwise from
                  // converting the cursor pixel.
                  polyGeo.Add((snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PointCoordinates : callbacks.TransformPixelToGeo(currentPoint));
                  // A single click always records a split of 1.
                  snappedPathsSplits.Add(1);
                }
              }

              break;
            // The first click of the double click has already arrived as WM_LBUTTONDOWN and added
            // its vertex; this message ends digitizing once a polygon has at least 3 and a line at
            // least 2 vertices.
            case Win.WM_LBUTTONDBLCLK:
              // Klick-Position ist im Geo-Bereich?
              if (!callbacks.IsGeoPositionValid(currentPoint))
              {
                break;
              }

              // Doppelklick => Linie schließen
              if (closePoly && polyPixel.Count <= 2)
              {
                break;
              }
              else if (!closePoly && polyPixel.Count <= 1)
              {
                break;
              }

              loopFinished = true;
              clickOk = true;
              break;
            case Win.WM_KEYDOWN:
              // Escape ends with clickOk false, so null is returned after the cleanup.
              if (((short)msg.wParam) == ((short)Keys.Escape))
              {
                // esc zum Abbrechen auswerten
                loopFinished = true;
                clickOk = false;
              }
              else if (((short)msg.wParam) == ((short)Keys.S))
              {
                // S switches snapping on or off for the rest of the loop.
                snapper.ToggleSnappingActive();
              }
              else if (((short)msg.wParam) == ((short)Keys.Left))
              {
                // Unlike the scroll case, After is told not to draw the rubber; the cursor is put
                // back over the same geo position and the rubber is drawn here from there.
                int shift_x = -callbacks.GetControl().Width / 5;
                Point pred_geo = callbacks.TransformPixelToGeo(currentPoint);
                BeforeChangeMapSection_DigitizePoly(DigitizeHDC, currentPoint, polyPixel, IsClosingCircleVisible, snapper);
                ShiftMap(shift_x, 0, callbacks);
                polyPixel = GeoToPixel(polyGeo, callbacks);
                AfterChangeMapSection_DigitizePoly(DigitizeHDC, ref currentPoint, polyPixel, polyGeo, IsClosingCircleVisible, false, snapper, callbacks);
                currentPoint = callbacks.TransformGeoToPixel(pred_geo);
                Cursor.Position = callbacks.GetControl().PointToScreen(currentPoint);
                FeedbackTool.DrawRubberLine(DigitizeHDC, currentPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
              }
              else if (((short)msg.wParam) == ((short)Keys.Up))
              {
                // Up, Right and Down repeat the Left steps with minus a fifth of the height, plus
                // a fifth of the width and plus a fifth of the height.
                int shift_y = -callbacks.GetControl().Height / 5;
                Point pred_geo = callbacks.TransformPixelToGeo(currentPoint);
                BeforeChangeMapSection_DigitizePoly(DigitizeHDC, currentPoint, polyPixel, IsClosingCircleVisible, snapper);
                ShiftMap(0, shift_y, callbacks);
                polyPixel = GeoToPixel(polyGeo, callbacks);
                AfterChangeMapSection_DigitizePoly(DigitizeHDC, ref currentPoint, polyPixel, polyGeo, IsClosingCircleVisible, false, snapper, callbacks);
                currentPoint = callbacks.TransformGeoToPixel(pred_geo);
                Cursor.Position = callbacks.GetControl().PointToScreen(currentPoint);
                FeedbackTool.DrawRubberLine(DigitizeHDC, currentPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
              }
              else if (((short)msg.wParam) == ((short)Keys.Right))
              {
                int shift_x = callbacks.GetControl().Width / 5;
                Point pred_geo = callbacks.TransformPixelToGeo(currentPoint);
                BeforeChangeMapSection_DigitizePoly(DigitizeHDC, currentPoint, polyPixel, IsClosingCircleVisible, snapper);
                ShiftMap(shift_x, 0, callbacks);
                polyPixel = GeoToPixel(polyGeo, callbacks);
                AfterChangeMapSection_DigitizePoly(DigitizeHDC, ref currentPoint, polyPixel, polyGeo, IsClosingCircleVisible, false, snapper, callbacks);
                currentPoint = callbacks.TransformGeoToPixel(pred_geo);
                Cursor.Position = callbacks.GetControl().PointToScreen(currentPoint);
                FeedbackTool.DrawRubberLine(DigitizeHDC, currentPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
              }
              else if (((short)msg.wParam) == ((short)Keys.Down))
              {
                int shift_y = callbacks.GetControl().Height / 5;
                Point pred_geo = callbacks.TransformPixelToGeo(currentPoint);
                BeforeChangeMapSection_DigitizePoly(DigitizeHDC, currentPoint, polyPixel, IsClosingCircleVisible, snapper);
                ShiftMap(0, shift_y, callbacks);
                polyPixel = GeoToPixel(polyGeo, callbacks);
                AfterChangeMapSection_DigitizePoly(DigitizeHDC, ref currentPoint, polyPixel, polyGeo, IsClosingCircleVisible, false, snapper, callbacks);
                currentPoint = callbacks.TransformGeoToPixel(pred_geo);
                Cursor.Position = callbacks.GetControl().PointToScreen(currentPoint);
                FeedbackTool.DrawRubberLine(DigitizeHDC, currentPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
              }
              else if (((short)msg.wParam) == ((short)Keys.Back))
              {
                // With fewer than two vertices nothing is removed: the start vertex is never
                // undone, which also keeps snappedPathsSplits from being read while empty.
                if (polyPixel.Count < 2)
                {
                  break;
                }

                snapPoint = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PixelCoordinates : currentPoint;

                // Remove the current rubber; a snapped path shows none.
                if (!snapper.IsPathSnapped)
                {
                  FeedbackTool.DrawRubberLine(DigitizeHDC, snapPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
                }

                // Both snaps are cleared before vertices are removed, so the erased rubber and
                // snap feedback no longer refer to the old last vertex.
                snapper.ResetCurrentSnap();
                snapper.ResetCurrentSnapPath();

                // Remove as many vertices as the last click added, erasing each committed segment
                // by drawing it again before dropping its end. Example: splits [1,3] and 5
                // vertices remove 3, leaving 2 vertices and splits [1].
                for (int i = 0; i < snappedPathsSplits[snappedPathsSplits.Count - 1]; ++i)
                {
                  FeedbackTool.DrawRubberLine(DigitizeHDC, polyPixel[polyPixel.Count - 1], polyPixel[polyPixel.Count - 2], 0,
                          DigitizePolyPenWidth, DigitizePolyPenColor);
                  polyPixel.RemoveAt(polyPixel.Count - 1);
                  polyGeo.RemoveAt(polyGeo.Count - 1);
                }

                snappedPathsSplits.RemoveAt(snappedPathsSplits.Count - 1);

                // Snapping is evaluated again from the new last vertex, so the rubber can start
                // there.
                snapper.MouseMove(snapPoint, polyGeo[polyGeo.Count - 1]);

                // A path snap now shows no straight rubber, so nothing is drawn.
                if (snapper.IsPathSnapped)
                {
                  break;
                }

                FeedbackTool.DrawRubberLine(DigitizeHDC, snapPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
              }
              else if (((short)msg.wParam) == ((short)Keys.Tab))
              {
                // Tab switches the snapper to another snapped path candidate.
                snapper.SwitchSnappedPath();
              }
              else if (((short)msg.wParam) == ((short)Keys.Add) ||
                       ((short)msg.wParam) == ((short)Keys.Subtract))
              {
                // Zoom keys: erase, zoom, rebuild polyPixel from geo, then let After draw the
                // rubber as well, since no handler tail follows.
                BeforeChangeMapSection_DigitizePoly(DigitizeHDC, currentPoint, polyPixel, IsClosingCircleVisible, snapper);
                bool zoomIn = ((short)msg.wParam) == ((short)Keys.Add);
                callbacks.ChangeMapZoom(zoomIn);
                polyPixel = GeoToPixel(polyGeo, callbacks);
                AfterChangeMapSection_DigitizePoly(DigitizeHDC, ref currentPoint, polyPixel, polyGeo, IsClosingCircleVisible, true, snapper, callbacks);
              }
              else if (((short)msg.wParam) == ((short)Keys.OemBackslash) && snapper.IsPointSnapped)
              {
                // Only while a point is snapped; passes the Shift state to the snapper.
                snapper.ChangeSnapDistance(Tools.IsShiftKeyDown());
              }
              else if (((short)msg.wParam) == ((short)Keys.ControlKey))
              {
                // Ctrl press erases the rubber, every committed segment and the closing circle,
                // then enters blocked mode.
                ControlKeyDown_DigitizePoly(DigitizeHDC, ref loopBlocked, currentPoint, polyPixel,
                                              ref IsClosingCircleVisible, snapper, callbacks);
              }
              break;

            case Win.WM_KEYUP:
              if (((short)msg.wParam) == ((short)Keys.ControlKey))
              {
                // Ctrl release draws the segments and the rubber at the current cursor again.
                ControlKeyUp_DigitizePoly(DigitizeHDC, ref loopBlocked, ref currentPoint, polyPixel, callbacks);
              }
              break;
            case Win.WM_MBUTTONDOWN:
              // Capture is released around Pan and taken back afterward; the pixel polyline is
              // rebuilt for the new view.
              Win.ReleaseCapture();
              BeforeChangeMapSection_DigitizePoly(DigitizeHDC, currentPoint, polyPixel, IsClosingCircleVisible, snapper);
              callbacks.Pan(currentPoint);
              polyPixel = GeoToPixel(polyGeo, callbacks);
              AfterChangeMapSection_DigitizePoly(DigitizeHDC, ref currentPoint, polyPixel, polyGeo, IsClosingCircleVisible, true, snapper, callbacks);
              Win.SetCapture(callbacks.GetControl().Handle);
              break;
            case Win.WM_MOUSEWHEEL:
              BeforeChangeMapSection_DigitizePoly(DigitizeHDC, currentPoint, polyPixel, IsClosingCircleVisible, snapper);
              // Positive wheel delta zooms in, negative zooms out.
              callbacks.ChangeMapZoom(WinTools.HiWord((int)msg.wParam) > 0);
              polyPixel = GeoToPixel(polyGeo, callbacks);
              AfterChangeMapSection_DigitizePoly(DigitizeHDC, ref currentPoint, polyPixel, polyGeo, IsClosingCircleVisible, true, snapper, callbacks);
              break;
          }
        }
        else
        {
          // Idle poll pause of 20 ms.
          System.Threading.Thread.Sleep(20);
        }
      }
      // EO while (!loopFinished)...

      // ------- clean up rubbers ---------------
      snapPoint = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PixelCoordinates : currentPoint;
      // Cleanup removes the rubber unless a path is snapped, then every committed segment and the
      // circle, leaving the control as it was before the loop.
      if (!snapper.IsPathSnapped)
      {
        FeedbackTool.DrawRubberLine(DigitizeHDC, snapPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
      }
      for (int i = 0; i < polyPixel.Count - 1; i++)
      {
        FeedbackTool.DrawRubberLine(DigitizeHDC, polyPixel[i], polyPixel[i + 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
      }
      if (IsClosingCircleVisible)
      {
        DrawPolygonClosingCircle(DigitizeHDC, polyPixel[0]);
      }
      // Reset after the cleanup, which still read the snap state.
      snapper.Reset();

      // ------- end tasks ---------------
      Win.SelectClipRgn(DigitizeHDC, (IntPtr)0);
      // Region deleted after the DC's clipping was cleared, then HDC released before the Graphics
      // object is disposed.
      Win.DeleteObject(DigitizeClipRgn);

      graph.ReleaseHdc(DigitizeHDC);
      graph.Dispose();

      // Capture released last on every path out of the loop.
      Win.ReleaseCapture();

      // ------- create polyline and return --------
      if (!clickOk)
      {
        // Escape returns null; the collected vertices are discarded.
        return null;
      }

      if (closePoly)
      {
        // Closes the ring in geo: [A,B,C] becomes [A,B,C,A]; when a snapped path already ended
        // exactly on A, nothing is appended.
        if (polyGeo.Count > 2 && polyGeo[0] != polyGeo[polyGeo.Count - 1])
        {
          polyGeo.Add(polyGeo[0]);
        }
      }

      return polyGeo;
    }

    /// <summary>
    /// Digitizes a line that starts on a snapped point of an existing object and ends when a click
    /// lands on a snapped point that callbacks.CanSplitObject accepts; returns the geo vertices or
    /// null for Escape. Vertex lists, split counts, Backspace and view changes work as in
    /// DigitizePolyline, but there is no closing circle and no double-click finish.
    /// </summary>
    public static Collection<Point> DigitizeSplitline(Nullable<SnapPointDescription> firstPoint, 
                                                      IRubberBandToolsCallbacks callbacks, IPointSnapper pointSnapper)
    {
      bool loopFinished, clickOk;
      bool loopBlocked = false;
      WinTypes.MSG msg = new WinTypes.MSG();
      Collection<Point> polyPixel = new Collection<Point>();
      Collection<Point> polyGeo = new Collection<Point>();
      // Per-click vertex counts, as in DigitizePolyline, so Backspace removes one click at a time.
      Collection<int> snappedPathsSplits = new Collection<int>();

      Win.SetCapture(callbacks.GetControl().Handle);

      Point currentPoint;
      Point snapPoint;
      // firstPoint must have a value; reading Value of an empty Nullable throws
      // InvalidOperationException.
      Point initialPoint = firstPoint.Value.PixelCoordinates;

      // get Drawing Surface and Clipping Region to draw the Rubbers during digitize loop
      Graphics graph = callbacks.GetControl().CreateGraphics();
      float DpiY = graph.DpiY;
      IntPtr DigitizeHDC = graph.GetHdc();
      // create clipping region (View-Bereich)
      // alle nachfolgenden Zeichenoperationen werden auf diesen Bereich begrenzt !!!!!

      RectF clip = callbacks.GetCoordinateMapper().ToViewport(callbacks.GetClipRectangle());
      IntPtr DigitizeClipRgn = Win.CreateRectRgn((int)clip.Left, (int)clip.Top,
                                                 (int)clip.Right, (int)clip.Bottom);
      Win.SelectClipRgn(DigitizeHDC, DigitizeClipRgn);


      //....Default-Werte..............
      currentPoint = initialPoint;
      loopFinished = false;
      clickOk = false;

      // Sets the shared pen fields from Settings, as DigitizePolyline does.
      _DigitizePolyPenColor = Settings.DigitizePenColor;
      _DigitizePolyPenWidth = (int)UnitConverter.MmToPixel(Settings.DigitizePenWidth, DpiY);

      DefaultPointSnapper snapper = new DefaultPointSnapper();
      snapper.Init(firstPoint.Value.PixelCoordinates, pointSnapper, callbacks.GetControl());
      // Path snapping is switched off for the object the line starts on, identified by its layer
      // key and object index.
      snapper.IgnorePathSnappingOn(((IProjectMember)firstPoint.Value.Layer).Key, firstPoint.Value.ObjectIndex);

      // The start vertex is taken as given, without an IsGeoPositionValid check.
      polyPixel.Add(firstPoint.Value.PixelCoordinates);
      polyGeo.Add(firstPoint.Value.PointCoordinates);

      // ------------- This is the point editing loop ------------------
      while (!loopFinished)
      {
        if (Win.PeekMessage(
              ref msg,          // Message-Informationen
              IntPtr.Zero,	    // zugehörendes Window
              0,                // filter 1.Message
              0,                // filter letzte Message
              Win.PM_REMOVE)    // 
          == 1)
        {
          // Process message:
          if (loopBlocked)
          {
            // Blocked-mode forwarding; only Ctrl key-up reaches the switch.
            ForwardMessage(msg, callbacks);
            if (!IsUnblockLoopMessage(msg))
            {
              continue;
            }
          }

          switch (msg.message)
          {
            // Mausbewegung?
            case Win.WM_MOUSEMOVE:
              // Erase the straight rubber at the old cursor when unsnapped, as in
              // DigitizePolyline.
              if (!snapper.IsPointSnapped)
              {
                FeedbackTool.DrawRubberLine(DigitizeHDC, currentPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
              }

              currentPoint = WinTools.LParamToPoint(msg.lParam);
              if (!callbacks.MousePositionChanged(currentPoint))
              {
                break;
              }

              // Path-snap state before this move; a previous path snap showed no straight rubber,
              // so it is not erased.
              bool previousPathSnap = snapper.IsPathSnapped;
              snapper.MouseMove(currentPoint, polyGeo[polyGeo.Count - 1]);

              // Same scroll handling as in DigitizePolyline, with the circle flag always false.
              if (IsPointOutside(currentPoint, callbacks.GetControl()))
              {
                BeforeChangeMapSection_DigitizePoly(DigitizeHDC, currentPoint, polyPixel, false, snapper);
                ScrollMap(ref currentPoint, callbacks);
                polyPixel = GeoToPixel(polyGeo, callbacks);
                AfterChangeMapSection_DigitizePoly(DigitizeHDC, ref currentPoint, polyPixel, polyGeo, false, false, snapper, callbacks);
              }

              // Snapped to unsnapped: remove at the previous point snap, then draw at the cursor.
              if (snapper.SnapChangeType == SnapChangeType.FromSnappedToUnsnapped)
              {
                if (!previousPathSnap)
                {
                  FeedbackTool.DrawRubberLine(DigitizeHDC, snapper.PreviousSnappedPoint.Value.PixelCoordinates, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
                }
                FeedbackTool.DrawRubberLine(DigitizeHDC, currentPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
              }
              else if (snapper.SnapChangeType == SnapChangeType.FromUnsnappedToSnapped)
              {
                if (!snapper.IsPathSnapped)
                {
                  FeedbackTool.DrawRubberLine(DigitizeHDC, snapper.SnappedPoint.Value.PixelCoordinates, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
                }
              }
              else if (snapper.SnapChangeType == SnapChangeType.FromSnappedToSnapped)
              {
                if (!previousPathSnap)
                {
                  FeedbackTool.DrawRubberLine(DigitizeHDC, snapper.PreviousSnappedPoint.Value.PixelCoordinates, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
                }
                if (!snapper.IsPathSnapped)
                {
                  FeedbackTool.DrawRubberLine(DigitizeHDC, snapper.SnappedPoint.Value.PixelCoordinates, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
                }
              }
              else if (snapper.SnapChangeType == SnapChangeType.None)
              {
                if (!snapper.IsPointSnapped)
                {
                  FeedbackTool.DrawRubberLine(DigitizeHDC, currentPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
                }
              }
              break;
            case Win.WM_LBUTTONDOWN:
              // Klick-Position ist im Geo-Bereich?
              if (!callbacks.IsGeoPositionValid(currentPoint))
              {
                break;
              }

              // A snapped path is appended without its first point, and its length is recorded for
              // Backspace.
              if (snapper.IsPathSnapped)
              {
                int currentIndex = polyPixel.Count - 1;

                for (int i = 1; i < snapper.SnappedPath.Value.GeoPath.Length; ++i)
                {
                  polyPixel.Add(snapper.SnappedPath.Value.PixelPath[i]);
                  polyGeo.Add(snapper.SnappedPath.Value.GeoPath[i]);
                }
                snappedPathsSplits.Add(snapper.SnappedPath.Value.PixelPath.Length - 1);
                snapper.ResetCurrentSnapPath();

                for (int i = currentIndex; i < polyPixel.Count - 1; ++i)
                {
                  FeedbackTool.DrawRubberLine(DigitizeHDC, polyPixel[i], polyPixel[i + 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
                }
              }
              else
              {
                snapPoint = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PixelCoordinates : currentPoint;

                // Doppelpunkt? dann nicht in Punktearray adden
                if (snapPoint.Equals(polyPixel[polyPixel.Count - 1]))
                {
                  break;
                }

                polyPixel.Add(snapPoint);
                polyGeo.Add((snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PointCoordinates : callbacks.TransformPixelToGeo(currentPoint));
                snappedPathsSplits.Add(1);
              }

              // The finishing test runs after the click's vertices were appended, so the end
              // vertex is part of the result; a click on the same pixel as the last vertex left
              // the switch earlier and never reaches this test.
              if (snapper.IsPointSnapped && callbacks.CanSplitObject(firstPoint, snapper.SnappedPoint))
              {
                loopFinished = true;
                clickOk = true;
              }

              break;
            case Win.WM_KEYDOWN:
              // Escape ends with clickOk false, so null is returned.
              if (((short)msg.wParam) == ((short)Keys.Escape))
              {
                // esc zum Abbrechen auswerten
                loopFinished = true;
                clickOk = false;
              }
              else if (((short)msg.wParam) == ((short)Keys.S))
              {
                snapper.ToggleSnappingActive();
              }
              else if (((short)msg.wParam) == ((short)Keys.Left))
              {
                // Arrow keys shift by a fifth of the control size and keep the cursor over the
                // same geo position, as in DigitizePolyline.
                int shift_x = -callbacks.GetControl().Width / 5;
                Point pred_geo = callbacks.TransformPixelToGeo(currentPoint);
                BeforeChangeMapSection_DigitizePoly(DigitizeHDC, currentPoint, polyPixel, false, snapper);
                ShiftMap(shift_x, 0, callbacks);
                polyPixel = GeoToPixel(polyGeo, callbacks);
                AfterChangeMapSection_DigitizePoly(DigitizeHDC, ref currentPoint, polyPixel, polyGeo, false, false, snapper, callbacks);
                currentPoint = callbacks.TransformGeoToPixel(pred_geo);
                Cursor.Position = callbacks.GetControl().PointToScreen(currentPoint);
                FeedbackTool.DrawRubberLine(DigitizeHDC, currentPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
              }
              else if (((short)msg.wParam) == ((short)Keys.Up))
              {
                int shift_y = -callbacks.GetControl().Height / 5;
                Point pred_geo = callbacks.TransformPixelToGeo(currentPoint);
                BeforeChangeMapSection_DigitizePoly(DigitizeHDC, currentPoint, polyPixel, false, snapper);
                ShiftMap(0, shift_y, callbacks);
                polyPixel = GeoToPixel(polyGeo, callbacks);
                AfterChangeMapSection_DigitizePoly(DigitizeHDC, ref currentPoint, polyPixel, polyGeo, false, false, snapper, callbacks);
                currentPoint = callbacks.TransformGeoToPixel(pred_geo);
                Cursor.Position = callbacks.GetControl().PointToScreen(currentPoint);
                FeedbackTool.DrawRubberLine(DigitizeHDC, currentPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
              }
              else if (((short)msg.wParam) == ((short)Keys.Right))
              {
                int shift_x = callbacks.GetControl().Width / 5;
                Point pred_geo = callbacks.TransformPixelToGeo(currentPoint);
                BeforeChangeMapSection_DigitizePoly(DigitizeHDC, currentPoint, polyPixel, false, snapper);
                ShiftMap(shift_x, 0, callbacks);
                polyPixel = GeoToPixel(polyGeo, callbacks);
                AfterChangeMapSection_DigitizePoly(DigitizeHDC, ref currentPoint, polyPixel, polyGeo, false, false, snapper, callbacks);
                currentPoint = callbacks.TransformGeoToPixel(pred_geo);
                Cursor.Position = callbacks.GetControl().PointToScreen(currentPoint);
                FeedbackTool.DrawRubberLine(DigitizeHDC, currentPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
              }
              else if (((short)msg.wParam) == ((short)Keys.Down))
              {
                int shift_y = callbacks.GetControl().Height / 5;
                Point pred_geo = callbacks.TransformPixelToGeo(currentPoint);
                BeforeChangeMapSection_DigitizePoly(DigitizeHDC, currentPoint, polyPixel, false, snapper);
                ShiftMap(0, shift_y, callbacks);
                polyPixel = GeoToPixel(polyGeo, callbacks);
                AfterChangeMapSection_DigitizePoly(DigitizeHDC, ref currentPoint, polyPixel, polyGeo, false, false, snapper, callbacks);
                currentPoint = callbacks.TransformGeoToPixel(pred_geo);
                Cursor.Position = callbacks.GetControl().PointToScreen(currentPoint);
                FeedbackTool.DrawRubberLine(DigitizeHDC, currentPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
              }
              else if (((short)msg.wParam) == ((short)Keys.Back))
              {
                // The start vertex on the split object is never removed.
                if (polyPixel.Count < 2)
                {
                  break;
                }

                snapPoint = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PixelCoordinates : currentPoint;
                if (!snapper.IsPathSnapped)
                {
                  FeedbackTool.DrawRubberLine(DigitizeHDC, snapPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
                }

                snapper.ResetCurrentSnap();
                snapper.ResetCurrentSnapPath();

                // Remove the vertices of the last click, erasing each segment before dropping its
                // end point.
                for (int i = 0; i < snappedPathsSplits[snappedPathsSplits.Count - 1]; ++i)
                {
                  FeedbackTool.DrawRubberLine(DigitizeHDC, polyPixel[polyPixel.Count - 1], polyPixel[polyPixel.Count - 2], 0,
                          DigitizePolyPenWidth, DigitizePolyPenColor);
                  polyPixel.RemoveAt(polyPixel.Count - 1);
                  polyGeo.RemoveAt(polyGeo.Count - 1);
                }

                snappedPathsSplits.RemoveAt(snappedPathsSplits.Count - 1);

                // Snapping is evaluated again from the new last vertex.
                snapper.MouseMove(snapPoint, polyGeo[polyGeo.Count - 1]);

                if (snapper.IsPathSnapped)
                {
                  break;
                }

                FeedbackTool.DrawRubberLine(DigitizeHDC, snapPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
              }
              else if (((short)msg.wParam) == ((short)Keys.Tab))
              {
                snapper.SwitchSnappedPath();
              }
              else if (((short)msg.wParam) == ((short)Keys.Add) ||
                       ((short)msg.wParam) == ((short)Keys.Subtract))
              {
                // Zoom keys rebuild the pixel polyline and let After draw the rubber.
                BeforeChangeMapSection_DigitizePoly(DigitizeHDC, currentPoint, polyPixel, false, snapper);
                bool zoomIn = ((short)msg.wParam) == ((short)Keys.Add);
                callbacks.ChangeMapZoom(zoomIn);
                polyPixel = GeoToPixel(polyGeo, callbacks);
                AfterChangeMapSection_DigitizePoly(DigitizeHDC, ref currentPoint, polyPixel, polyGeo, false, true, snapper, callbacks);
              }
              else if (((short)msg.wParam) == ((short)Keys.OemBackslash) && snapper.IsPointSnapped)
              {
                snapper.ChangeSnapDistance(Tools.IsShiftKeyDown());
              }
              else if (((short)msg.wParam) == ((short)Keys.ControlKey))
              {
                // Splitline variant of blocked mode: no closing circle to hide.
                ControlKeyDown_DigitizeSplitline(DigitizeHDC, ref loopBlocked, currentPoint, polyPixel, snapper, callbacks);
              }
              break;

            case Win.WM_KEYUP:
              if (((short)msg.wParam) == ((short)Keys.ControlKey))
              {
                // The key-up handler is shared with DigitizePolyline; it needs only the vertex
                // list.
                ControlKeyUp_DigitizePoly(DigitizeHDC, ref loopBlocked, ref currentPoint, polyPixel, callbacks);
              }
              break;
            case Win.WM_MBUTTONDOWN:
              // Capture is released around Pan and set again afterward.
              Win.ReleaseCapture();
              BeforeChangeMapSection_DigitizePoly(DigitizeHDC, currentPoint, polyPixel, false, snapper);
              callbacks.Pan(currentPoint);
              polyPixel = GeoToPixel(polyGeo, callbacks);
              AfterChangeMapSection_DigitizePoly(DigitizeHDC, ref currentPoint, polyPixel, polyGeo, false, true, snapper, callbacks);
              Win.SetCapture(callbacks.GetControl().Handle);
              break;
            case Win.WM_MOUSEWHEEL:
              BeforeChangeMapSection_DigitizePoly(DigitizeHDC, currentPoint, polyPixel, false, snapper);
              callbacks.ChangeMapZoom(WinTools.HiWord((int)msg.wParam) > 0);
              polyPixel = GeoToPixel(polyGeo, callbacks);
              AfterChangeMapSection_DigitizePoly(DigitizeHDC, ref currentPoint, polyPixel, polyGeo, false, true, snapper, callbacks);
              break;
          }
        }
        else
        {
          // Idle poll pause of 20 ms.
          System.Threading.Thread.Sleep(20);
        }
      }
      // EO while (!loopFinished)...

      // ------- clean up rubbers ---------------
      snapPoint = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PixelCoordinates : currentPoint;
      // Cleanup erases the rubber and all committed segments before the DC is given back.
      if (!snapper.IsPathSnapped)
      {
        FeedbackTool.DrawRubberLine(DigitizeHDC, snapPoint, polyPixel[polyPixel.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
      }
      for (int i = 0; i < polyPixel.Count - 1; i++)
      {
        FeedbackTool.DrawRubberLine(DigitizeHDC, polyPixel[i], polyPixel[i + 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
      }
      // Reset after the cleanup.
      snapper.Reset();

      // ------- end tasks ---------------
      Win.SelectClipRgn(DigitizeHDC, (IntPtr)0);
      Win.DeleteObject(DigitizeClipRgn);

      graph.ReleaseHdc(DigitizeHDC);
      graph.Dispose();

      Win.ReleaseCapture();

      // ------- create polyline and return --------
      if (!clickOk)
      {
        return null;
      }

      // No closing point is appended, unlike DigitizePolyline; the line ends at the vertex that
      // passed CanSplitObject.
      return polyGeo;
    }

    /// <summary>
    /// Verschiebt einen Textpunkt im Kartenfenster
    /// </summary>
    /// <param name="ptSpecial">Punkt (geo-coordinate)</param>
    /// <param name="callbacks">Callbacks des Zeichenfensters</param>
    public static Nullable<Point> MoveSpecialPoint(Point ptSpecial, IRubberBandToolsCallbacks callbacks)
    {
      // Drags a small square marker with the mouse and returns the new geo position, or null for
      // Escape; there is no snapping, scrolling, zooming or blocked mode in this loop.
      bool loopFinished, clickOk;
      WinTypes.MSG msg = new WinTypes.MSG();

      // Punkt in Pixel umwandeln
      Point pBaseOLD = callbacks.TransformGeoToPixel(ptSpecial);

      // ursprüngliche Jede-Punkt-Koordinaten berechnen
      Point[] ptBaseHalo = new Point[5];
      // Half the side of the marker: the square is 10 px wide. Corners run top-left, top-right,
      // bottom-right, bottom-left, and [4] repeats [0] so four segments close it; a point at
      // (300,200) gives (295,195), (305,195), (305,205), (295,205).
      int edge2 = 5;
      ptBaseHalo[0].X = pBaseOLD.X - edge2;
      ptBaseHalo[0].Y = pBaseOLD.Y - edge2;
      ptBaseHalo[1].X = pBaseOLD.X + edge2;
      ptBaseHalo[1].Y = pBaseOLD.Y - edge2;
      ptBaseHalo[2].X = pBaseOLD.X + edge2;
      ptBaseHalo[2].Y = pBaseOLD.Y + edge2;
      ptBaseHalo[3].X = pBaseOLD.X - edge2;
      ptBaseHalo[3].Y = pBaseOLD.Y + edge2;
      ptBaseHalo[4] = ptBaseHalo[0];

      // Current drag offset in pixels; both the erase and the next draw use it, so it is updated
      // only between them.
      Int32 offsetX = 0, offsetY = 0;
      // Mausposition beim Start
      Point ptMouseStart = callbacks.GetControl().PointToClient(Control.MousePosition);

      // Capture taken after the start cursor was read and released after the DC is returned.
      Win.SetCapture(callbacks.GetControl().Handle);

      // get Drawing Surface and Clipping Region to draw the Rubbers during digitize loop
      Graphics graph = callbacks.GetControl().CreateGraphics();
      IntPtr hdc = graph.GetHdc();
      // create clipping region (View-Bereich)
      // alle nachfolgenden Zeichenoperationen werden auf diesen Bereich begrenzt !!!!!

      RectF clip = callbacks.GetCoordinateMapper().ToViewport(callbacks.GetClipRectangle());

      // Clip region as in the other loops, deleted after the loop.
      IntPtr clipRgn = Win.CreateRectRgn((int)clip.Left, (int)clip.Top,
                                         (int)clip.Right, (int)clip.Bottom);
      Win.SelectClipRgn(hdc, clipRgn);


      //....Default-Werte..............
      loopFinished = false;
      clickOk = false;

      // now run the edit loop
      // diesen Punkt hier malen, Mausevents holen und evtl. den Punkt bewegen,
      // d.h. zeichnen wir

      //*** draw initial red dot
      DrawRubbers_MoveSpecialPoints(hdc, ptBaseHalo, 0, 0);

      //*** enter the loop
      while (!loopFinished)
      {
        if (Win.PeekMessage(
              ref msg,   // messages 
              IntPtr.Zero,     // handle to window 
              0,               // first message
              0,               // last message
              Win.PM_REMOVE)   // removal options
          == 1)
        {
          // Process message:
          switch (msg.message)
          {
            // The braces scope ptMove to this case.
            case Win.WM_MOUSEMOVE:
              {
                Point tmp = WinTools.LParamToPoint(msg.lParam);
                // A move refused by the callback keeps the old offset and the square where it is.
                if (!callbacks.MousePositionChanged(tmp))
                {
                  break;
                }

                //***  ... unsere Karte neu zeichnen; also Rubber an diesem Punkte löschen ... 
                DrawRubbers_MoveSpecialPoints(hdc, ptBaseHalo, offsetX, offsetY);

                // mouse pos in pixel
                Point ptMove = WinTools.LParamToPoint(msg.lParam);

                // Offset updaten
                offsetX = (ptMove.X - ptMouseStart.X);
                // Offsets are measured from the cursor at the start, not from the point: start
                // cursor (200,150) and cursor (215,140) give (15,-10), so a point at pixel
                // (300,200) ends at (315,190).
                offsetY = ptMove.Y - ptMouseStart.Y;

                // ... Punkt am Kartenfenster neu malen!
                DrawRubbers_MoveSpecialPoints(hdc, ptBaseHalo, offsetX, offsetY);
              }
              break;
            case Win.WM_LBUTTONUP:
              // Releasing the left button commits the current offset.
              clickOk = true;
              loopFinished = true;
              break;
            case Win.WM_KEYDOWN:
              // Escape ends the loop; the square is still erased below.
              if (((short)msg.wParam) == ((short)Keys.Escape))
              {
                // esc zum Abbrechen auswerten
                loopFinished = true;
                clickOk = false;
              }
              break;
          }
        }
        else
        {
          // Idle poll pause of 20 ms.
          System.Threading.Thread.Sleep(20);
        }
      }
      // EO while loop
      //******* end

      //remove rubbers
      DrawRubbers_MoveSpecialPoints(hdc, ptBaseHalo, offsetX, offsetY);

      // end-tasks:
      Win.SelectClipRgn(hdc, (IntPtr)0);
      // Region deleted after clipping was cleared; HDC released before the Graphics object is
      // disposed.
      Win.DeleteObject(clipRgn);

      graph.ReleaseHdc(hdc);
      graph.Dispose();

      // Capture released after all drawing.
      Win.ReleaseCapture();

      if (!clickOk)
      {
        return null;
      }

      // Apply the final offset to the original pixel position, then convert back to geo; a
      // one-pixel rounding of the geo position is possible.
      pBaseOLD.X += offsetX;
      pBaseOLD.Y += offsetY;

      Nullable<Point> returnPoint = new Nullable<Point>(new Point());
      returnPoint = callbacks.TransformPixelToGeo(pBaseOLD);

      return returnPoint;
    }

    /// <summary>
    /// Verschiebt ein Kartenobjekt im Kartenfenster
    /// </summary>
    public static bool MovePolys(Point clickPoint, Collection<Point[][]> polyObjects, bool closed,
                                 IRubberBandToolsCallbacks callbacks, IPointSnapper isnapper)
    {
      // Drags all polyObjects together and, when the drag is committed, shifts every vertex in
      // place and returns true; Escape or an invalid click point returns false and leaves the
      // objects unchanged.
      bool loopFinished, clickOk;
      // movePoint is the latest cursor, origMovePoint the last cursor whose move passed
      // CanMovePolys and was drawn, and translationVector the final geo offset.
      Point movePoint, origMovePoint, translationVector;
      // movX/movY hold the pixel offset being drawn; xOffs/yOffs keep the same last drawn offset
      // for the final erase.
      int movX, movY, xOffs, yOffs;
      WinTypes.MSG msg = new WinTypes.MSG();

      // Pixel position of the click; every drag offset is measured from it.
      Point notYetMovedPoint = callbacks.TransformGeoToPixel(clickPoint);

      // --> Convert world coordinates into pixel:
      Collection<Point[][]> pixelPolyObjects = GeoToPixel(polyObjects, callbacks);
      // The bounding box of all vertices in pixels, used to keep the dragged group inside valid
      // geo positions.
      RECTANGLE pixelBBox = GetPixelBoundingBox(pixelPolyObjects);

      movePoint = notYetMovedPoint;
      origMovePoint = movePoint;

      // user has clicked outside visible area?
      if (!callbacks.IsGeoPositionValid(notYetMovedPoint))
      {
        // Returns before capture or the DC are taken, so nothing has to be cleaned up.
        return false;
      }

      // Snapping is optional: with a null isnapper the objects follow the cursor only.
      DefaultPointSnapper snapper = null;
      if (isnapper != null)
      {
        snapper = new DefaultPointSnapper();
        snapper.Init(movePoint, isnapper, callbacks.GetControl());
      }

      Win.SetCapture(callbacks.GetControl().Handle);
      // get Drawing Surface and Clipping Region to draw the Rubbers during digitize loop
      Graphics graph = callbacks.GetControl().CreateGraphics();
      IntPtr hdc = graph.GetHdc();

      // create clipping region (View-Bereich)
      // alle nachfolgenden Zeichenoperationen werden auf diesen Bereich begrenzt !!!!!
      RectF clip = callbacks.GetCoordinateMapper().ToViewport(callbacks.GetClipRectangle());
      IntPtr clipRgn = Win.CreateRectRgn((int)clip.Left, (int)clip.Top, (int)clip.Right, (int)clip.Bottom);
      // Clip region as in the other loops, deleted after the loop.
      Win.SelectClipRgn(hdc, clipRgn);

      //....Default-Werte..............
      movX = 0;
      movY = 0;
      xOffs = 0;
      yOffs = 0;
      loopFinished = false;
      clickOk = false;

      // --> Rubber to Start Pt.
      DrawRubbers_MoveObjects(hdc, pixelPolyObjects, closed, movX, movY);
      // ------------- This is the point editing loop ------------------
      while (!loopFinished)
      {
        // Same polling as in the other loops, written on one line.
        if (Win.PeekMessage(ref msg, IntPtr.Zero, 0, 0, Win.PM_REMOVE) == 1)
        {
          // Process message:
          switch (msg.message)
          {
            // Mausbewegung?
            case Win.WM_MOUSEMOVE:
              movePoint = WinTools.LParamToPoint(msg.lParam);

              if (snapper != null)
              {
                // The snapper sees every move, even ones that CanMovePolys rejects below.
                snapper.MouseMove(movePoint);
              }

              // A move that would put any corner of the shifted bounding box on an invalid geo
              // position is dropped, and the outline stays at its last accepted offset; the test
              // uses the cursor offset even while snapped.
              if (!CanMovePolys(movePoint.X - notYetMovedPoint.X, movePoint.Y - notYetMovedPoint.Y, pixelBBox, callbacks))
              {
                break;
              }

              // Erase the outline at the previous offset before computing the new one.
              DrawRubbers_MoveObjects(hdc, pixelPolyObjects, closed, movX, movY);
              if (snapper != null)
              {
                // While snapped, the offset targets the snapped pixel instead of the cursor, so
                // the clicked point of the objects lands on the snap.
                movX = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PixelCoordinates.X - notYetMovedPoint.X : movePoint.X - notYetMovedPoint.X;
                movY = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PixelCoordinates.Y - notYetMovedPoint.Y : movePoint.Y - notYetMovedPoint.Y;
              }
              else
              {
                movX = movePoint.X - notYetMovedPoint.X;
                movY = movePoint.Y - notYetMovedPoint.Y;
              }
              xOffs = movX;
              yOffs = movY;
              // Remembered as the last accepted cursor; the final geo offset is computed from it,
              // not from the latest movePoint.
              origMovePoint = movePoint;
              // Draw the outline at the new offset; the next move or the end of the loop erases it
              // with the same values.
              DrawRubbers_MoveObjects(hdc, pixelPolyObjects, closed, movX, movY);
              break;
            case Win.WM_LBUTTONUP:
              // Erase at the last drawn offset before committing.
              DrawRubbers_MoveObjects(hdc, pixelPolyObjects, closed, xOffs, yOffs);
              clickOk = true;
              loopFinished = true;
              break;
            case Win.WM_KEYDOWN:
              if (((short)msg.wParam) == ((short)Keys.Escape))
              {
                // esc zum Abbrechen auswerten
                DrawRubbers_MoveObjects(hdc, pixelPolyObjects, closed, xOffs, yOffs);
                loopFinished = true;
                clickOk = false;
              }
              break;
          }
        }
        else
        {
          // Idle poll pause of 20 ms.
          System.Threading.Thread.Sleep(20);
        }
      }
      // EO while (!loopFinished)...

      // end-tasks:
      Win.SelectClipRgn(hdc, (IntPtr)0);
      // Region deleted after clipping was cleared; HDC released before the Graphics object is
      // disposed, then capture released.
      Win.DeleteObject(clipRgn);
      graph.ReleaseHdc(hdc);
      graph.Dispose();

      Win.ReleaseCapture();

      // ------- create polyline and return --------
      if (clickOk)
      {
        // The geo offset is computed from the last accepted cursor position; with a snapper,
        // MouseMove runs once more at that position, and a snap found there wins.
        Point movPointGeo = callbacks.TransformPixelToGeo(origMovePoint);
        if (snapper != null)
        {
          snapper.MouseMove(origMovePoint);
          translationVector = snapper.IsPointSnapped
                              ? new Point(snapper.SnappedPoint.Value.PointCoordinates.X - clickPoint.X,
                                          snapper.SnappedPoint.Value.PointCoordinates.Y - clickPoint.Y)
                              : new Point(movPointGeo.X - clickPoint.X, movPointGeo.Y - clickPoint.Y);
        }
        else
        {
          translationVector = new Point(movPointGeo.X - clickPoint.X, movPointGeo.Y - clickPoint.Y);
        }
        // Vertices are shifted in place: each Point is a struct, so it is copied, changed and
        // written back into the caller's arrays. Example: clickPoint (1000,2000) and target
        // (1030,1990) give (30,-10), and a vertex at (1200,2100) becomes (1230,2090).
        for (int i = 0; i < polyObjects.Count; i++)
        {
          Point[][] polyPolygon = polyObjects[i];
          for (int j = 0; j < polyPolygon.Length; j++)
          {
            for (int k = 0; k < polyPolygon[j].Length; k++)
            {
              Point pt = polyPolygon[j][k];
              pt.X = pt.X + translationVector.X;
              pt.Y = pt.Y + translationVector.Y;
              polyPolygon[j][k] = pt;
            }
          }
        }
        // True only after a commit, once every vertex has been shifted.
        return true;
      }
      else
      {
        return false;
      }
    }


    /// <summary>
    /// Shows a red rubber line from the clicked point to the cursor and returns the geo position of
    /// the next left click on a valid position, or null for Escape or an invalid start. Zoom and
    /// pan recompute the anchor's pixel position from clickPoint and take the cursor position
    /// again.
    /// </summary>
    public static Nullable<Point> GetAdjustImageRefPoint(Point clickPoint, IRubberBandToolsCallbacks callbacks)
    {
      bool loopFinished, clickOk;
      WinTypes.MSG msg = new WinTypes.MSG();

      Point initialPoint = callbacks.TransformGeoToPixel(clickPoint);

      // user has clicked outside visible AREA?
      if (!callbacks.IsGeoPositionValid(initialPoint))
      {
        // Returns before capture or DC, nothing to clean up.
        return null;
      }

      Win.SetCapture(callbacks.GetControl().Handle);
      Point movePoint;
      // get Drawing Surface and Clipping Region to draw the Rubbers during digitize loop
      Graphics graph = callbacks.GetControl().CreateGraphics();
      float DpiY = graph.DpiY;
      IntPtr DigitizeHDC = graph.GetHdc();

      // create clipping region (View-Bereich)
      // alle nachfolgenden Zeichenoperationen werden auf diesen Bereich begrenzt !!!!!
      RectF clip = callbacks.GetCoordinateMapper().ToViewport(callbacks.GetClipRectangle());
      IntPtr DigitizeClipRgn = Win.CreateRectRgn((int)clip.Left, (int)clip.Top,
                                                 (int)clip.Right, (int)clip.Bottom);
      // Clip region as in the other loops, deleted after the loop.
      Win.SelectClipRgn(DigitizeHDC, DigitizeClipRgn);

      // --> Output Informations
      //
      // Umrechnung der Ausgabeinformationen in Pixelkoordinaten:

      //....Default-Werte..............
      movePoint = initialPoint;
      clickOk = false;
      loopFinished = false;

      // Resets the shared pen fields to red and width 0 for later helper calls; this loop itself
      // draws with explicit width 1 and red.
      _DigitizePolyPenColor = Color.Red;
      _DigitizePolyPenWidth = 0;

      // ------------- This is the point editing loop ------------------
      while (!loopFinished)
      {
        if (Win.PeekMessage(
              ref msg,          // Message-Informationen
              IntPtr.Zero,	    // zugehörendes Window
              0,                // filter 1.Message
              0,                // filter letzte Message
              Win.PM_REMOVE)    // 
          == 1)
        {
          // Process message:

          switch (msg.message)
          {
            // Mausbewegung?
            case Win.WM_MOUSEMOVE:
              // Erase the line at the previous cursor before taking the new position.
              FeedbackTool.DrawRubberLine(DigitizeHDC, movePoint, initialPoint, 1, Color.Red);
              movePoint = WinTools.LParamToPoint(msg.lParam);
              if (!callbacks.MousePositionChanged(movePoint))
              {
                break;
              }
              // Draw at the new cursor; the next move erases it here again.
              FeedbackTool.DrawRubberLine(DigitizeHDC, movePoint, initialPoint, 1, Color.Red);
              break;
            // Clicks on invalid geo positions are ignored and the loop continues.
            case Win.WM_LBUTTONDOWN:
              // Klick-Position ist im Geo-Bereich?
              if (!callbacks.IsGeoPositionValid(movePoint))
              {
                break;
              }

              loopFinished = true;
              clickOk = true;
              break;
            case Win.WM_KEYDOWN:
              if (((short)msg.wParam) == ((short)Keys.Escape))
              {
                // esc zum Abbrechen auswerten
                loopFinished = true;
                clickOk = false;
              }
              else if (((short)msg.wParam) == ((short)Keys.Add) ||
                       ((short)msg.wParam) == ((short)Keys.Subtract))
              {
                // Erase before zooming, while the old pixel positions are still on screen.
                FeedbackTool.DrawRubberLine(DigitizeHDC, movePoint, initialPoint, 1, Color.Red);
                bool zoomIn = ((short)msg.wParam) == ((short)Keys.Add);
                callbacks.ChangeMapZoom(zoomIn);
                // Cursor.Position is in screen coordinates; PointToClient converts it to the
                // control, as Control.MousePosition is converted in the other branches.
                movePoint.X = Cursor.Position.X;
                movePoint.Y = Cursor.Position.Y;
                movePoint = callbacks.GetControl().PointToClient(movePoint);
                // The anchor pixel is recomputed from clickPoint, because zooming moves it on
                // screen.
                initialPoint = callbacks.TransformGeoToPixel(clickPoint);
                FeedbackTool.DrawRubberLine(DigitizeHDC, movePoint, initialPoint, 1, Color.Red);
              }
              break;
            case Win.WM_MBUTTONDOWN:
              // Capture is released around Pan and taken back afterward; anchor and cursor are
              // re-read for the new view.
              Win.ReleaseCapture();
              FeedbackTool.DrawRubberLine(DigitizeHDC, movePoint, initialPoint, 1, Color.Red);
              callbacks.Pan(movePoint);
              movePoint = callbacks.GetControl().PointToClient(Control.MousePosition);
              initialPoint = callbacks.TransformGeoToPixel(clickPoint);
              FeedbackTool.DrawRubberLine(DigitizeHDC, movePoint, initialPoint, 1, Color.Red);
              Win.SetCapture(callbacks.GetControl().Handle);
              break;
            case Win.WM_MOUSEWHEEL:
              FeedbackTool.DrawRubberLine(DigitizeHDC, movePoint, initialPoint, 1, Color.Red);
              // Positive wheel delta zooms in, negative zooms out.
              callbacks.ChangeMapZoom(WinTools.HiWord((int)msg.wParam) > 0);
              movePoint = callbacks.GetControl().PointToClient(Control.MousePosition);
              initialPoint = callbacks.TransformGeoToPixel(clickPoint);
              FeedbackTool.DrawRubberLine(DigitizeHDC, movePoint, initialPoint, 1, Color.Red);
              break;
          }
        }
        else
        {
          // Idle poll pause of 20 ms.
          System.Threading.Thread.Sleep(20);
        }
      }
      // EO while (!loopFinished)...

      // ------- clean up rubbers ---------------
      FeedbackTool.DrawRubberLine(DigitizeHDC, movePoint, initialPoint, 1, Color.Red);

      // ------- end tasks ---------------
      Win.SelectClipRgn(DigitizeHDC, (IntPtr)0);
      // Region deleted after clipping was cleared; HDC released before the Graphics object is
      // disposed.
      Win.DeleteObject(DigitizeClipRgn);

      graph.ReleaseHdc(DigitizeHDC);
      graph.Dispose();

      Win.ReleaseCapture();

      if (!clickOk)
      {
        return null;
      }

      // The geo value is converted from the cursor pixel; there is no snapping in this tool.
      return callbacks.TransformPixelToGeo(movePoint);
    }

    #endregion // Blocking RubberBand Tools


    #region Support Functions

    /// <summary>
    /// Draws a circle of the given radius around p with the NOTXOR raster operation, so a second
    /// identical call removes it. Arc gets the same start and end point, which in GDI draws the
    /// complete ellipse inside the bounding box; p must have a value.
    /// </summary>
    internal static void DrawSnapCircle(IntPtr hdc, Nullable<Point> p, int radius, int penStyle, int penWidth, Color color)
    {
      // Start and end point of the arc: the leftmost point of the circle.
      Point edgePoint = new Point(p.Value.X - radius, p.Value.Y);

      // The previous raster mode is saved and restored at the end, so the caller's DC keeps its
      // mode.
      int oldRop2 = Win.SetROP2(hdc, Win.R2_NOTXORPEN);
      // hOldBrush first holds the stock null brush; the SelectObject swap below puts it into the
      // DC and stores the previously selected brush in the same variable.
      IntPtr hOldBrush = Win.GetStockObject(Win.NULL_BRUSH);
      IntPtr hOldPen, hPen;

      // A new pen is created per call and deleted before returning.
      hPen = Win.CreatePen(penStyle, penWidth, WinTools.GetRGB(color));
      hOldBrush = Win.SelectObject(hdc, hOldBrush);
      hOldPen = Win.SelectObject(hdc, hPen);
      Win.Arc(hdc, p.Value.X - radius, p.Value.Y - radius,
            p.Value.X + radius, p.Value.Y + radius,
            edgePoint.X, edgePoint.Y,     // starting point defined by
            edgePoint.X, edgePoint.Y);  // ending point defined by

      // SelectObject returns the pen it replaces, which is hPen, and that pen is then deleted.
      Win.DeleteObject(Win.SelectObject(hdc, hOldPen));
      // Puts the caller's brush back; the stock null brush needs no deleting.
      Win.SelectObject(hdc, hOldBrush);
      Win.SetROP2(hdc, oldRop2);
    }

    /// <summary>
    /// Closable only with more than two vertices and p inside the 11 by 11 px box (±5, inclusive)
    /// around the first vertex; with a first vertex at (100,100), (105,95) passes and (106,100)
    /// fails. Null or at most two vertices give false.
    /// </summary>
    private static bool CanClosePolygon(Collection<Point> polygon, Point p)
    {
      if (polygon == null || polygon.Count <= 2)
      {
        return false;
      }

      return p.X >= polygon[0].X - 5 && p.X <= polygon[0].X + 5 &&
             p.Y >= polygon[0].Y - 5 && p.Y <= polygon[0].Y + 5;
    }

    /// <summary>
    /// Green circle of radius 5; pen style 0 is PS_SOLID and width 0 gives a one-pixel pen in GDI.
    /// A second call at the same center removes it.
    /// </summary>
    private static void DrawPolygonClosingCircle(IntPtr hdc, Point center)
    {
      DrawSnapCircle(hdc, new Nullable<Point>(center), 5, 0, 0, Color.Green);
    }

    /// <summary>
    /// Erases the lines at the visible start, snapped point or cursor, and clears the snap, so
    /// After starts unsnapped at the re-read cursor.
    /// </summary>
    private static void BeforeChangeMapSection_MovePolyPoint(IntPtr hdc, Point currentPoint, Point[] connectedPoints, DefaultPointSnapper snapper,
                                                        IRubberBandToolsCallbacks callbacks)
    {
      Point start = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PixelCoordinates : currentPoint;

      for (int i = 0; i < connectedPoints.Length; ++i)
      {
        FeedbackTool.DrawRubberLine(hdc, start, connectedPoints[i], 1, Color.Red);
      }

      // Without this reset the snapper would still report a snap at a pixel position that the view
      // change has made invalid.
      snapper.ResetCurrentSnap();
    }

    /// <summary>
    /// Removes the chain at its visible position, the cached chain shifted by the current offset
    /// from the anchor.
    /// </summary>
    private static void BeforeChangeMapSection_MovePolySection(IntPtr hdc, Point currentPoint, Point oldPoint, Point[] oldConnectedPoints,
                                                              Point oldNeighbour1, Point oldNeighbour2, DefaultPointSnapper snapper,
                                                              IRubberBandToolsCallbacks callbacks)
    {
      // The chain is on screen at the snapped point while snapped, otherwise at the cursor.
      Point start = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PixelCoordinates : currentPoint;
      Vector oldVector = new Vector((start.X - oldPoint.X), start.Y - oldPoint.Y);
      Point[] pointsToDraw = new Point[oldConnectedPoints.Length];

      for (int i = 0; i < pointsToDraw.Length; ++i)
      {
        pointsToDraw[i] = new Point((oldConnectedPoints[i].X + oldVector.x), (oldConnectedPoints[i].Y + oldVector.y));
      }

      // draw first Rubbers
      if (!oldNeighbour1.Equals(new Point()))
      {
        FeedbackTool.DrawRubberLine(hdc, oldNeighbour1, pointsToDraw[0], 1, Color.Red);
      }
      if (!oldNeighbour2.Equals(new Point()))
      {
        FeedbackTool.DrawRubberLine(hdc, pointsToDraw[pointsToDraw.Length - 1], oldNeighbour2, 1, Color.Red);
      }
      for (int i = 0; i < pointsToDraw.Length - 1; ++i)
      {
        FeedbackTool.DrawRubberLine(hdc, pointsToDraw[i], pointsToDraw[i + 1], 1, Color.Red);
      }

      // Snap cleared for the same reason as in the vertex variant.
      snapper.ResetCurrentSnap();
    }

    /// <summary>
    /// Re-reads the cursor and rewrites connectedPixelPoints in place from the geo points, so the
    /// caller's array is current for the new view. Drawing is skipped when hdc is IntPtr.Zero, for
    /// callers that draw the lines afterwards themselves.
    /// </summary>
    private static void AfterChangeMapSection_MovePolyPoint(IntPtr hdc, ref Point currentPoint, Point[] connectedPixelPoints, Point[] connectedGeoPoints,
                                                        IRubberBandToolsCallbacks callbacks)
    {
      // The cursor is read from the system, because ScrollMap, zooming and panning may have left
      // the last message position out of date.
      currentPoint = callbacks.GetControl().PointToClient(Control.MousePosition);

      for (int i = 0; i < connectedGeoPoints.Length; ++i)
      {
        connectedPixelPoints[i] = callbacks.TransformGeoToPixel(connectedGeoPoints[i]);
        if (hdc != IntPtr.Zero)
        {
          FeedbackTool.DrawRubberLine(hdc, currentPoint, connectedPixelPoints[i], 1, Color.Red);
        }
      }
    }

    /// <summary>
    /// Rebuilds every cached pixel value of a moved section from geo after a view change: cursor,
    /// anchor, inner points and set neighbours, all written back through ref or into the caller's
    /// array. Draws the chain at the cursor offset unless hdc is IntPtr.Zero.
    /// </summary>
    private static void AfterChangeMapSection_MovePolySection(IntPtr hdc, ref Point currentPoint, ref Point oldPoint, Point[] oldConnectedPoints,
                                                        ref Point oldNeighbour1, ref Point oldNeighbour2,
                                                        Point geoPoint, Point[] connectedGeoPoints, Point geoNeighbour1, Point geoNeighbour2,
                                                        IRubberBandToolsCallbacks callbacks)
    {
      currentPoint = callbacks.GetControl().PointToClient(Control.MousePosition);
      // The anchor must be refreshed together with the inner points, since the drawn offset is
      // cursor minus anchor.
      oldPoint = callbacks.TransformGeoToPixel(geoPoint);
      for (int i = 0; i < oldConnectedPoints.Length; ++i)
      {
        oldConnectedPoints[i] = callbacks.TransformGeoToPixel(connectedGeoPoints[i]);
      }

      // Only set neighbours are refreshed; a (0,0) neighbour stays (0,0) and so stays absent.
      if (!oldNeighbour1.Equals(new Point()))
      {
        oldNeighbour1 = callbacks.TransformGeoToPixel(geoNeighbour1);
      }
      if (!oldNeighbour2.Equals(new Point()))
      {
        oldNeighbour2 = callbacks.TransformGeoToPixel(geoNeighbour2);
      }

      // Offset from the cursor only; snapping was cleared by Before and is not consulted here.
      Vector oldVector = new Vector((currentPoint.X - oldPoint.X), currentPoint.Y - oldPoint.Y);
      Point[] pointsToDraw = new Point[oldConnectedPoints.Length];
      for (int i = 0; i < pointsToDraw.Length; ++i)
      {
        pointsToDraw[i] = new Point((oldConnectedPoints[i].X + oldVector.x), (oldConnectedPoints[i].Y + oldVector.y));
      }

      // draw first Rubbers
      if (hdc != IntPtr.Zero)
      {
        if (!oldNeighbour1.Equals(new Point()))
        {
          FeedbackTool.DrawRubberLine(hdc, oldNeighbour1, pointsToDraw[0], 1, Color.Red);
        }
        if (!oldNeighbour2.Equals(new Point()))
        {
          FeedbackTool.DrawRubberLine(hdc, pointsToDraw[pointsToDraw.Length - 1], oldNeighbour2, 1, Color.Red);
        }
        for (int i = 0; i < pointsToDraw.Length - 1; ++i)
        {
          FeedbackTool.DrawRubberLine(hdc, pointsToDraw[i], pointsToDraw[i + 1], 1, Color.Red);
        }
      }
    }

    /// <summary>
    /// Hides the closing circle and the rubber, then clears point and path snap. The caller's
    /// circle flag is left as is, so After draws the circle again with the same flag and its
    /// visibility survives the view change.
    /// </summary>
    private static void BeforeChangeMapSection_DigitizePoly(IntPtr hdc, Point currentPoint, Collection<Point> poly, bool IsClosingCircleVisible,
                                                           DefaultPointSnapper snapper)
    {
      if (IsClosingCircleVisible)
      {
        DrawPolygonClosingCircle(hdc, poly[0]);
      }

      Point start = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PixelCoordinates : currentPoint;

      // A snapped path shows no straight rubber, so there is nothing to erase.
      if (!snapper.IsPathSnapped)
      {
        FeedbackTool.DrawRubberLine(hdc, start, poly[poly.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
      }

      snapper.ResetCurrentSnap();
      snapper.ResetCurrentSnapPath();
    }

    /// <summary>
    /// pixelPoly must already be rebuilt from geoPoly for the new view, as every caller does just
    /// before. Draws the committed segments, restarts the snapper at the cursor, re-evaluates
    /// snapping from the last geo vertex, and optionally draws the rubber and the circle.
    /// </summary>
    private static void AfterChangeMapSection_DigitizePoly(IntPtr hdc, ref Point currentPoint, Collection<Point> pixelPoly, Collection<Point> geoPoly,
                                                        bool IsClosingCircleVisible, bool drawLastConnection, DefaultPointSnapper snapper, IRubberBandToolsCallbacks callbacks)
    {
      // The committed segments are drawn here without a previous erase; Before removes only the
      // rubber and the circle.
      for (int i = 0; i < pixelPoly.Count - 1; i++)
      {
        FeedbackTool.DrawRubberLine(hdc, pixelPoly[i], pixelPoly[i + 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
      }
      currentPoint = callbacks.GetControl().PointToClient(Control.MousePosition);

      // Restarting at the re-read cursor gives the snapper a fresh start position after the view
      // change.
      snapper.RestartSnap(currentPoint);

      Point start = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PixelCoordinates : currentPoint;

      // Snap evaluation from the last committed geo vertex, as in the mouse-move handler.
      snapper.MouseMove(start, geoPoly[geoPoly.Count - 1]);

      // Callers whose own code draws the rubber next pass false, because a second draw would
      // remove it.
      if (drawLastConnection && !snapper.IsPathSnapped)
      {
        FeedbackTool.DrawRubberLine(hdc, start, pixelPoly[pixelPoly.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
      }
      if (IsClosingCircleVisible)
      {
        // Drawn at the new pixel position of the first vertex, matching the hide that Before did
        // at the old one.
        DrawPolygonClosingCircle(hdc, pixelPoly[0]);
      }
    }

    /// <summary>
    /// Outside means not contained in the client rectangle and not exactly on x 0/Width or y
    /// 0/Height. Rectangle.Contains excludes the right and bottom edges, so with width 800 x 800
    /// counts as inside here and 801 as outside; a point with y 0 is never outside, even with a
    /// negative x.
    /// </summary>
    private static bool IsPointOutside(Point p, Control control)
    {
      Rectangle r = new Rectangle(control.ClientRectangle.Location, control.ClientRectangle.Size);

      if (!r.Contains(new Point(p.X, p.Y)))
      {
        if (p.X == 0 || (p.X == control.ClientRectangle.Width ||
                  p.Y == 0 || p.Y == control.ClientRectangle.Height))
        {
          return false;
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// Hands the shift straight to the callbacks; the sign convention is that of
    /// ShiftMapCentralPoint.
    /// </summary>
    private static void ShiftMap(int shift_x, int shift_y, IRubberBandToolsCallbacks callBacks)
    {
      callBacks.ShiftMapCentralPoint(shift_x, shift_y);
    }

    /// <summary>
    /// Each loop shifts the map by the overshoot and then re-reads the cursor; shifting the map
    /// does not move the cursor, so the map keeps shifting until the cursor is back within the
    /// control. Left and top shift by the negative overshoot, bottom by the exact overshoot, right
    /// by at least 10 px.
    /// </summary>
    private static void ScrollMap(ref Point currentPoint, IRubberBandToolsCallbacks callbacks)
    {
      while (currentPoint.X < 0)
      {
        callbacks.ShiftMapCentralPoint(currentPoint.X, 0);
        currentPoint = callbacks.GetControl().PointToClient(Control.MousePosition);
      }
      while (currentPoint.X > callbacks.GetControl().Width)
      {
        int deltaNeeded = currentPoint.X - callbacks.GetControl().Width;
        // Example: width 800 and cursor at 803 give an overshoot of 3, so 10 px are shifted; at
        // 850 the shift is 50.
        int scrollFactor = (int)Math.Max(10, deltaNeeded);
        callbacks.ShiftMapCentralPoint(scrollFactor, 0);
        currentPoint = callbacks.GetControl().PointToClient(Control.MousePosition);
      }
      while (currentPoint.Y < 0)
      {
        callbacks.ShiftMapCentralPoint(0, currentPoint.Y);
        currentPoint = callbacks.GetControl().PointToClient(Control.MousePosition);
      }
      while (currentPoint.Y > callbacks.GetControl().Height)
      {
        callbacks.ShiftMapCentralPoint(0, currentPoint.Y - callbacks.GetControl().Height);
        currentPoint = callbacks.GetControl().PointToClient(Control.MousePosition);
      }
    }

    /// <summary>
    /// Entering blocked mode erases the lines, clears snapping, sets the flag and tells the
    /// callbacks; the guard makes a second key-down do nothing.
    /// </summary>
    private static void ControlKeyDown_MovePolyPoint(IntPtr hdc, ref bool loopBlocked, Point currentPoint, Point[] connectedPoints,
                                                     DefaultPointSnapper snapper, IRubberBandToolsCallbacks callbacks)
    {
      if (!loopBlocked)
      {
        Point start = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PixelCoordinates : currentPoint;
        for (int i = 0; i < connectedPoints.Length; ++i)
        {
          FeedbackTool.DrawRubberLine(hdc, start, connectedPoints[i], 1, Color.Red);
        }
        snapper.ResetCurrentSnap();
        loopBlocked = true;
        callbacks.MessageLoopBlocked(true);
      }
    }

    /// <summary>
    /// Section variant: erases the translated chain and its neighbour lines at the visible offset,
    /// then enters blocked mode like the vertex variant.
    /// </summary>
    private static void ControlKeyDown_MovePolySection(IntPtr hdc, ref bool loopBlocked, Point currentPoint, Point oldPoint, Point[] oldConnectedPoints,
                                                       Point oldNeighbour1, Point oldNeighbour2, DefaultPointSnapper snapper,
                                                       IRubberBandToolsCallbacks callbacks)
    {
      if (!loopBlocked)
      {
        Point start = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PixelCoordinates : currentPoint;
        Vector oldVector = new Vector((start.X - oldPoint.X), start.Y - oldPoint.Y);
        Point[] pointsToDraw = new Point[oldConnectedPoints.Length];
        for (int i = 0; i < pointsToDraw.Length; ++i)
        {
          pointsToDraw[i] = new Point((oldConnectedPoints[i].X + oldVector.x), (oldConnectedPoints[i].Y + oldVector.y));
        }
        // draw first Rubbers
        if (!oldNeighbour1.Equals(new Point()))
        {
          FeedbackTool.DrawRubberLine(hdc, oldNeighbour1, pointsToDraw[0], 1, Color.Red);
        }
        if (!oldNeighbour2.Equals(new Point()))
        {
          FeedbackTool.DrawRubberLine(hdc, pointsToDraw[pointsToDraw.Length - 1], oldNeighbour2, 1, Color.Red);
        }
        for (int i = 0; i < pointsToDraw.Length - 1; ++i)
        {
          FeedbackTool.DrawRubberLine(hdc, pointsToDraw[i], pointsToDraw[i + 1], 1, Color.Red);
        }

        snapper.ResetCurrentSnap();
        loopBlocked = true;
        callbacks.MessageLoopBlocked(true);
      }
    }

    /// <summary>
    /// Leaving blocked mode reads the cursor and draws the lines from it; snapping is not consulted
    /// until the next mouse move, and the guard makes a second key-up do nothing.
    /// </summary>
    private static void ControlKeyUp_MovePolyPoint(IntPtr hdc, ref bool loopBlocked, ref Point currentPoint, Point[] connectedPoints,
                                                  IRubberBandToolsCallbacks callbacks)
    {
      if (loopBlocked)
      {
        currentPoint = callbacks.GetControl().PointToClient(Control.MousePosition);
        for (int i = 0; i < connectedPoints.Length; ++i)
        {
          FeedbackTool.DrawRubberLine(hdc, currentPoint, connectedPoints[i], 1, Color.Red);
        }
        loopBlocked = false;
        callbacks.MessageLoopBlocked(false);
      }
    }

    /// <summary>
    /// Section variant: draws the chain at the cursor offset from the cached anchor, then leaves
    /// blocked mode.
    /// </summary>
    private static void ControlKeyUp_MovePolySection(IntPtr hdc, ref bool loopBlocked, ref Point currentPoint, Point oldPoint, Point[] oldConnectedPoints,
                                                    Point oldNeighbour1, Point oldNeighbour2,
                                                    IRubberBandToolsCallbacks callbacks)
    {
      if (loopBlocked)
      {
        currentPoint = callbacks.GetControl().PointToClient(Control.MousePosition);
        Vector oldVector = new Vector((currentPoint.X - oldPoint.X), currentPoint.Y - oldPoint.Y);
        Point[] pointsToDraw = new Point[oldConnectedPoints.Length];
        pointsToDraw[0] = oldConnectedPoints[0];
        pointsToDraw[pointsToDraw.Length - 1] = oldConnectedPoints[pointsToDraw.Length - 1];

        // Every entry is computed here from the cached inner points and the cursor offset.
        for (int i = 0; i < pointsToDraw.Length; ++i)
        {
          pointsToDraw[i] = new Point((oldConnectedPoints[i].X + oldVector.x), (oldConnectedPoints[i].Y + oldVector.y));
        }

        // draw first Rubbers
        if (!oldNeighbour1.Equals(new Point()))
        {
          FeedbackTool.DrawRubberLine(hdc, oldNeighbour1, pointsToDraw[0], 1, Color.Red);
        }
        if (!oldNeighbour2.Equals(new Point()))
        {
          FeedbackTool.DrawRubberLine(hdc, pointsToDraw[pointsToDraw.Length - 1], oldNeighbour2, 1, Color.Red);
        }
        for (int i = 0; i < pointsToDraw.Length - 1; ++i)
        {
          FeedbackTool.DrawRubberLine(hdc, pointsToDraw[i], pointsToDraw[i + 1], 1, Color.Red);
        }
        loopBlocked = false;
        callbacks.MessageLoopBlocked(false);
      }
    }

    /// <summary>
    /// Besides the rubber, it erases all committed segments and hides the closing circle, clearing
    /// the flag through ref, so none of the feedback is on screen while blocked.
    /// </summary>
    private static void ControlKeyDown_DigitizePoly(IntPtr hdc, ref bool loopBlocked, Point currentPoint, Collection<Point> poly,
                                                    ref bool IsClosingCircleVisible, DefaultPointSnapper snapper,
                                                    IRubberBandToolsCallbacks callbacks)
    {
      if (!loopBlocked)
      {
        if (IsClosingCircleVisible)
        {
          DrawPolygonClosingCircle(hdc, poly[0]);
          IsClosingCircleVisible = false;
        }

        Point start = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PixelCoordinates : currentPoint;
        FeedbackTool.DrawRubberLine(hdc, start, poly[poly.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
        for (int i = 0; i < poly.Count - 1; i++)
        {
          FeedbackTool.DrawRubberLine(hdc, poly[i], poly[i + 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
        }
        snapper.ResetCurrentSnap();
        loopBlocked = true;
        callbacks.MessageLoopBlocked(true);
      }
    }

    /// <summary>
    /// Splitline variant: erases the rubber and committed segments, without a closing circle, then
    /// enters blocked mode.
    /// </summary>
    private static void ControlKeyDown_DigitizeSplitline(IntPtr hdc, ref bool loopBlocked, Point currentPoint, Collection<Point> poly,
                                                        DefaultPointSnapper snapper, IRubberBandToolsCallbacks callbacks)
    {
      if (!loopBlocked)
      {
        Point start = (snapper.IsPointSnapped) ? snapper.SnappedPoint.Value.PixelCoordinates : currentPoint;
        FeedbackTool.DrawRubberLine(hdc, start, poly[poly.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
        for (int i = 0; i < poly.Count - 1; i++)
        {
          FeedbackTool.DrawRubberLine(hdc, poly[i], poly[i + 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
        }
        snapper.ResetCurrentSnap();
        loopBlocked = true;
        callbacks.MessageLoopBlocked(true);
      }
    }

    /// <summary>
    /// Draws the committed segments and the rubber from the current cursor again; the circle stays
    /// hidden until the next mouse move decides.
    /// </summary>
    private static void ControlKeyUp_DigitizePoly(IntPtr hdc, ref bool loopBlocked, ref Point currentPoint, Collection<Point> poly,
                                                 IRubberBandToolsCallbacks callbacks)
    {
      if (loopBlocked)
      {
        currentPoint = callbacks.GetControl().PointToClient(Control.MousePosition);
        FeedbackTool.DrawRubberLine(hdc, currentPoint, poly[poly.Count - 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
        for (int i = 0; i < poly.Count - 1; i++)
        {
          FeedbackTool.DrawRubberLine(hdc, poly[i], poly[i + 1], 0, DigitizePolyPenWidth, DigitizePolyPenColor);
        }
        loopBlocked = false;
        callbacks.MessageLoopBlocked(false);
      }
    }

    // all messages which should be forwarded to MapProj
    private static void ForwardMessage(WinTypes.MSG msg, IRubberBandToolsCallbacks callbacks)
    {
      // Only mouse messages from WM_MOUSEFIRST up to WM_MOUSEWHEEL are passed on; capture is
      // released around the send and taken back, and focus returns to the control. Keyboard
      // messages are not forwarded.
      if (msg.message >= Win.WM_MOUSEFIRST && msg.message <= Win.WM_MOUSEWHEEL)
      {
        Win.ReleaseCapture();
        callbacks.SendMouseMessageFromBlockedLoop(msg);
        Win.SetCapture(callbacks.GetControl().Handle);
        callbacks.GetControl().Focus();
      }
    }

    // a message which should unblock the loop
    private static bool IsUnblockLoopMessage(WinTypes.MSG msg)
    {
      // True only for the key-up of Ctrl; the message id is cut to 16 bits before the comparison.
      return ((short)msg.message == Win.WM_KEYUP &&
               ((short)msg.wParam) == ((short)Keys.ControlKey));
    }

    // converting from GEO -> PIXEL ------------------------------
    private static Collection<Point> GeoToPixel(Collection<Point> points, IRubberBandToolsCallbacks callbacks)
    {
      // Returns a new collection; callers replace their pixel list with it instead of updating it.
      Collection<Point> pixelPoints = new Collection<Point>();

      for (int i = 0; i < points.Count; ++i)
      {
        pixelPoints.Add(callbacks.TransformGeoToPixel(points[i]));
      }

      return pixelPoints;
    }

    // converting from PIXEL -> GEO ------------------------------
    private static Collection<Point> PixelToGeo(Collection<Point> points, IRubberBandToolsCallbacks callbacks)
    {
      // The reverse conversion, point by point, also into a new collection.
      Collection<Point> geoPoints = new Collection<Point>();

      for (int i = 0; i < points.Count; ++i)
      {
        geoPoints.Add(callbacks.TransformPixelToGeo(points[i]));
      }

      return geoPoints;
    }

    // converting from GEO -> PIXEL ------------------------------
    private static Collection<Point[][]> GeoToPixel(Collection<Point[][]> polyObjects, IRubberBandToolsCallbacks callbacks)
    {
      // Builds a new nested structure of the same shape: one array per ring and one collection
      // entry per object.
      Collection<Point[][]> pixelPolyObjects = new Collection<Point[][]>();

      for (int i = 0; i < polyObjects.Count; ++i)
      {
        Point[][] polyPolygon = polyObjects[i];
        Point[][] pixelPolyPolygon = new Point[polyPolygon.Length][];
        for (int j = 0; j < polyPolygon.Length; ++j)
        {
          pixelPolyPolygon[j] = new Point[polyPolygon[j].Length];
          for (int k = 0; k < polyPolygon[j].Length; ++k)
          {
            pixelPolyPolygon[j][k] = callbacks.TransformGeoToPixel(polyPolygon[j][k]);
          }
        }
        pixelPolyObjects.Add(pixelPolyPolygon);
      }

      return pixelPolyObjects;
    }

    // get bounding box around selected objects to check moving bounds
    private static RECTANGLE GetPixelBoundingBox(Collection<Point[][]> polyPolygons)
    {
      // Starts inverted, so the first vertex sets all four sides; with no vertices the inverted
      // box is returned unchanged.
      RECTANGLE bBox = new RECTANGLE(Int32.MaxValue, Int32.MaxValue, Int32.MinValue, Int32.MinValue);

      for (int i = 0; i < polyPolygons.Count; ++i)
      {
        Point[][] polyPolygon = polyPolygons[i];
        for (int j = 0; j < polyPolygon.Length; ++j)
        {
          for (int k = 0; k < polyPolygon[j].Length; ++k)
          {
            bBox.Left = Math.Min(bBox.Left, polyPolygon[j][k].X);
            bBox.Top = Math.Min(bBox.Top, polyPolygon[j][k].Y);
            bBox.Right = Math.Max(bBox.Right, polyPolygon[j][k].X);
            bBox.Bottom = Math.Max(bBox.Bottom, polyPolygon[j][k].Y);
          }
        }
      }

      return bBox;
    }

    // check if moving region inside Geo-Bounds
    // Yes! done for speed, but can be done for each polygon bound too..
    private static bool CanMovePolys(int xOffs, int yOffs, RECTANGLE box, IRubberBandToolsCallbacks callbacks)
    {
      // Tests only the four shifted corners of the box; with box (10,20)-(110,80) and offsets
      // (-15,5) the tested points are (-5,25), (95,25), (95,85) and (-5,85).
      if (!callbacks.IsGeoPositionValid(new Point(box.Left + xOffs, box.Top + yOffs)))
      {
        return false;
      }
      if (!callbacks.IsGeoPositionValid(new Point(box.Right + xOffs, box.Top + yOffs)))
      {
        return false;
      }
      if (!callbacks.IsGeoPositionValid(new Point(box.Right + xOffs, box.Bottom + yOffs)))
      {
        return false;
      }
      if (!callbacks.IsGeoPositionValid(new Point(box.Left + xOffs, box.Bottom + yOffs)))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Draws every ring of every object in gray, shifted by the offset; a second call with the same
    /// offset removes the outline.
    /// </summary>
    private static void DrawRubbers_MoveObjects(IntPtr hdc, Collection<Point[][]> polyObjects, bool closed, Int32 xOffset, Int32 yOffset)
    {
      // --> Draw Rubbers
      for (int i = 0; i < polyObjects.Count; i++)
      {
        Point[][] polyPolygon = polyObjects[i];

        for (int j = 0; j < polyPolygon.Length; j++)
        {
          // Consecutive vertex pairs; a ring with fewer than two points draws nothing.
          for (int k = 0; k < polyPolygon[j].Length - 1; k++)
          {
            Point start = polyPolygon[j][k];
            Point end = polyPolygon[j][k + 1];
            start.X += xOffset;
            start.Y += yOffset;
            end.X += xOffset;
            end.Y += yOffset;
            FeedbackTool.DrawRubberLine(hdc, start, end, 1, Color.Gray);
          }

          // zusätzlich schließen (nur beim Polygon)
          if (closed && polyPolygon[j].Length > 2 && (!polyPolygon[j][0].Equals(polyPolygon[j][polyPolygon[j].Length - 1])))
          {
            Point start = polyPolygon[j][0];
            Point end = polyPolygon[j][polyPolygon[j].Length - 1];
            start.X += xOffset;
            start.Y += yOffset;
            end.X += xOffset;
            end.Y += yOffset;
            FeedbackTool.DrawRubberLine(hdc, start, end, 1, Color.Gray);
          }
        }
      }
      //--- EO rubbers
    }

    /// <summary>
    /// Draws the point list as an open polyline shifted by the offset; MoveSpecialPoint's
    /// five-point list repeats its first corner to close the square.
    /// </summary>
    private static void DrawRubbers_MoveSpecialPoints(IntPtr hdc, Point[] poly, Int32 xOffset, Int32 yOffset)
    {
      // --> Draw Rubbers
      for (int i = 0; i < poly.Length - 1; i++)
      {
        Point start = poly[i];
        Point end = poly[i + 1];
        start.X += xOffset;
        start.Y += yOffset;
        end.X += xOffset;
        end.Y += yOffset;
        FeedbackTool.DrawRubberLine(hdc, start, end, 1, Color.Red);
      }
      //--- EO rubbers
    }

    #endregion // Support Functions
  }
}
