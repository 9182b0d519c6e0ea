/*
 * Lets the user reorder a ListView by dragging an item and shows a small arrow at the gap where it
 * would land. A mouse press on an item arms a drag box, and leaving that box during a move starts
 * a Move drag of the item. While the drag is over the list, the handlers work out the predecessor
 * and successor indices around the cursor and redraw the arrow only when that slot changes. The
 * arrow is painted directly onto the control, with a bitmap used to restore the area when erasing.
 * On drop the Drop event reports the dragged index and both neighbours; the class itself moves no
 * items.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
  /// <summary>
  /// Helper class to show the insert position when 
  /// dragging list view items.
  /// </summary>
  internal class InsertPositionDisplay
  {
    private ListView _listView;
    /// <summary>
    /// -1 means no item is being dragged.
    /// </summary>
    private int _indexOfDragItem = -1;
    /// <summary>
    /// Indices of the items just above and below the current insert gap; -1 means no item on that
    /// side.
    /// </summary>
    private int _indexOfPred = -1;
    private int _indexOfSucc = -1;
    /// <summary>
    /// Y coordinate where the arrow was last drawn; -1 means there is nothing on screen to erase.
    /// </summary>
    private int _yOfLastInsertPosition = -1;
    /// <summary>
    /// Area around the mouse-down point that the pointer must leave before a drag starts;
    /// Rectangle.Empty means no drag is armed.
    /// </summary>
    private Rectangle _dragBoxFromMouseDown;
    /// <summary>
    /// Image of the 16 x 16 area beneath the arrow, drawn back over it when the arrow is erased.
    /// </summary>
    private Bitmap _bmpSave = new Bitmap(16, 16);
    /// <summary>
    /// DragOver and DragDrop act only while this is set, i.e. for a drag started by MouseMove here.
    /// </summary>
    private bool _dragStarted;



    public InsertPositionDisplay(ListView lv)
    {
      _listView = lv;

      // The list's AllowDrop must be on for the drag events below to fire.
      _listView.MouseDown += new MouseEventHandler(
                             Handle_listView_MouseDown);
      _listView.MouseUp += new MouseEventHandler(
                             Handle_listView_MouseUp);
      _listView.MouseMove += new MouseEventHandler(
                             Handle_listView_MouseMove);
      _listView.DragOver += new DragEventHandler(
                             Handle_listView_DragOver);
      _listView.DragDrop += new DragEventHandler(
                             Handle_listView_DragDrop);
      _listView.DragEnter += new DragEventHandler(
                             Handle_listView_DragEnter);
      _listView.DragLeave += new EventHandler(
                             Handle_listView_DragLeave);
    }

    /// <summary>
    /// A second call does nothing because the field is set to null.
    /// </summary>
    public void Dispose()
    {
      if (_bmpSave != null)
      {
        _bmpSave.Dispose();
        _bmpSave = null;
      }
    }


    private void Handle_listView_MouseDown(object sender, 
                                           MouseEventArgs e)
    {
      try
      {
        ListViewItem item = _listView.GetItemAt(e.Location.X, 
                                                e.Location.Y);
        if (item != null)
        {
          Size dragSize = SystemInformation.DragSize;
          // The box has the system drag size centred on the press point, e.g. a 4 x 4 drag size at
          // (100, 50) gives a box starting at (98, 48).
          _dragBoxFromMouseDown = new Rectangle(
              new Point(e.X - (dragSize.Width / 2),
                        e.Y - (dragSize.Height / 2)),
                        dragSize);

          _indexOfDragItem = item.Index;
        }
        else
        {
          // A press on empty space disarms the drag, so a later move does nothing.
          _dragBoxFromMouseDown = Rectangle.Empty;
        }
      }
      catch
      {
      }
    }

    private void Handle_listView_MouseUp(object sender, 
                                         MouseEventArgs e)
    {
      try
      {
        // Releasing the button before leaving the box clears the armed drag.
        _dragBoxFromMouseDown = Rectangle.Empty;
        _indexOfDragItem      = -1;
        _dragStarted          = false;
      }
      catch
      {
      }
    }

    private void Handle_listView_MouseMove(object sender, 
                                           MouseEventArgs e)
    {
      try
      {
        if ((_dragBoxFromMouseDown != Rectangle.Empty) &&
           (!_dragBoxFromMouseDown.Contains(e.X, e.Y)))
        {
          _dragStarted = true;
          // DoDragDrop returns only when the drag ends, so the reset below runs after any drop or
          // cancel and also erases an arrow left by a cancelled drag.
          _listView.DoDragDrop(_listView.Items[_indexOfDragItem],
                               DragDropEffects.Move);
          _dragBoxFromMouseDown = Rectangle.Empty;
          resetDrag();
        }
      }
      catch
      {
      }
    }

    private void Handle_listView_DragOver(object sender,
                                          DragEventArgs e)
    {
      try
      {
        if (_dragStarted)
        {
          e.Effect = DragDropEffects.Move;

          // Screen coordinates from the event are converted to list coordinates before
          // hit-testing.
          bool destinationChanged = setDragDestination(
                                    _listView.PointToClient(new Point(
                                    e.X, e.Y)));
          // Erasing must come before drawing: the erase uses the old y and saved bitmap, and
          // drawing overwrites both.
          if (destinationChanged)
          {
            //
            // Redrawing the whole ListView would cause
            // an annoying flickering effect.
            //
            /// erase old insert position
            showInsertPosition(true);
            /// draw new insert position
            showInsertPosition(false);
          }
        }
      }
      catch
      {
      }
    }

    private void Handle_listView_DragDrop(object sender, 
                                          DragEventArgs e)
    {
      try
      {
        if (_dragStarted)
        {
          // The three values are copied first because resetDrag clears the dragged index before
          // Drop is raised.
          int indexOfSelected = _indexOfDragItem;
          int indexOfPredecessor = _indexOfPred;
          int indexOfSuccessor = _indexOfSucc;

          resetDrag();

          if (Drop != null)
          {
            Drop(indexOfSelected, indexOfPredecessor, 
                 indexOfSuccessor);
          }
        }
      }
      catch
      {
      }
    }

    private void Handle_listView_DragEnter(object sender, 
                                           DragEventArgs e)
    {
      try
      {
        // Sets the slot and draws the arrow on entry, since DragOver redraws only after a change.
        setDragDestination(_listView.PointToClient(new Point(
                           e.X, e.Y)));
        showInsertPosition(false);
      }
      catch
      {
      }
    }

    private void Handle_listView_DragLeave(object sender, EventArgs e)
    {
      try
      {
        showInsertPosition(true);
        // Clearing the y turns any later erase into a no-op until the arrow is drawn again.
        _yOfLastInsertPosition = -1;
      }
      catch
      {
      }
    }

    /// <summary>
    /// Returns true when either neighbour index differs from the stored one, and always stores the
    /// new pair.
    /// </summary>
    private bool setDragDestination(Point p)
    {
      int indexOfPred = -1;
      int indexOfSucc = -1;

      ListViewItem item = _listView.GetItemAt(p.X, p.Y);

      // Over no item, e.g. below the last row, the gap is placed after the bottom visible item.
      if (item == null)
      {
        indexOfPred = this.getIndexOfBottomListViewItem();
        indexOfSucc = -1;
      }
      else
      {
        Rectangle r = _listView.GetItemRect(item.Index);
        // The upper half of a row puts the gap above it and the lower half below it; e.g. row 3
        // spanning y 40 to 56 has midpoint 48, so y 45 gives pred 2 and succ 3, and y 50 gives
        // pred 3 and succ 4, or -1 if row 3 is last.
        if (p.Y < ((r.Top + r.Bottom) / 2))
        {
          indexOfPred = item.Index - 1;
          indexOfSucc = item.Index;
        }
        else
        {
          indexOfPred = item.Index;
          indexOfSucc = (item.Index == _listView.Items.Count - 1) ?
                         -1 : item.Index + 1;
        }
      }

      bool destinationChanged = false;

      // The three branches amount to a plain inequality test, with both values -1 counting as
      // equal.
      if (_indexOfPred != -1 && indexOfPred != -1)
      {
        destinationChanged = !(_indexOfPred == indexOfPred);
      }
      else if (_indexOfPred == -1 && indexOfPred == -1)
      {
        destinationChanged = false;
      }
      else
      {
        destinationChanged = true;
      }

      if (destinationChanged)
      {
        /// Drop position has changed
        _indexOfPred = indexOfPred;
        _indexOfSucc = indexOfSucc;
        return true;
      }

      // Reached only when the predecessor is unchanged, so the successor alone decides the result.
      bool destinationChanged2 = false;
      if (_indexOfSucc != -1 && indexOfSucc != -1)
      {
        destinationChanged2 = !(_indexOfSucc == indexOfSucc);
      }
      else if (_indexOfSucc == -1 && indexOfSucc == -1)
      {
        destinationChanged2 = false;
      }
      else
      {
        destinationChanged2 = true;
      }

      /// Update the values.
      _indexOfPred = indexOfPred;
      _indexOfSucc = indexOfSucc;
      return destinationChanged2;
    }

    private void showInsertPosition(bool erase)
    {
      // There is nothing to draw when there is no neighbour on either side.
      if ((_indexOfPred == -1) && (_indexOfSucc == -1))
        return;
      if (erase && (_yOfLastInsertPosition == -1))
        return;

      int y = -1;

      if (erase)
      {
        y = _yOfLastInsertPosition;
      }
      else
      {
        // The arrow sits on the predecessor's bottom edge, or on the successor's top edge when the
        // gap is before the first item.
        if (_indexOfPred != -1)
          y = _listView.GetItemRect(_indexOfPred).Bottom;
        else if (_indexOfSucc != -1)
          y = _listView.GetItemRect(_indexOfSucc).Top;
      }

      int left   = 10;
      int border = 20;

      int startX = left;
      int endX   = startX + _listView.ClientSize.Width - border;

      // The Graphics draws straight onto the control and is disposed at the end of each call.
      Graphics g = _listView.CreateGraphics();

      // The 16 x 16 box starts at x 0 and is centred vertically on the gap line, e.g. y 56 gives a
      // box from y 48 to 64.
      int destX = startX - 10;
      int destY = y - 8;
      int width = 16;
      int height = 16;
      Rectangle rr = new Rectangle(destX, destY, width, height);

      if (erase)
      {
        g.DrawImage(_bmpSave, rr);
      }
      else
      {
        // The area is stored in _bmpSave before the arrow covers it, and the y is recorded for the
        // erase branch.
        Tools.CaptureImage(g, rr, _bmpSave);
        g.DrawImage(getInsertPosImage(), rr);
        _yOfLastInsertPosition = y;
      }
      g.Dispose();
    }

    /// <summary>
    /// Only the arrow, the drag flag and the dragged index are cleared; _indexOfPred and
    /// _indexOfSucc keep their values.
    /// </summary>
    private void resetDrag()
    {
      this.showInsertPosition(true);
      _yOfLastInsertPosition = -1;
      _dragStarted = false;
      _indexOfDragItem = -1;
    }

    private int getIndexOfBottomListViewItem()
    {
      // Index of the first visible row plus the visible row count minus one, e.g. top index 5 with
      // 10 visible rows gives 14.
      int addValue = _listView.TopItem.Index;
      addValue = addValue + Tools.GetVisibleItemCount(_listView);
      //
      // -1 because index is zero based.
      //
      addValue--;
      return addValue;
    }

    private Image getInsertPosImage()
    {
      return IconResources.arrow_right_16;
    }

    /// <summary>
    /// Indices are positions in the list at drop time; -1 as predecessor or successor means no
    /// neighbour on that side.
    /// </summary>
    public delegate void DropHandler(int indexOfSelected,
                                     int indexOfPredecessor,
                                     int indexOfSuccessor);

    /// <summary>
    /// Raised only for a drop that ends a drag started in this list.
    /// </summary>
    public event DropHandler Drop;

  }
}
