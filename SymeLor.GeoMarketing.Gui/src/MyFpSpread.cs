/*
 * Turns raw mouse, wheel and key input of the spread into higher-level events and leaves most
 * built-in handling to the base control. A left press on a row or column header either raises a
 * double-click event, if it comes within 350 ms of the previous header press, or starts a
 * selection and sets a selecting flag. Mouse moves then report the row or column under the
 * pointer, and mouse up reports the final one and clears the flag. While the left button is held,
 * a 200 ms timer checks whether the pointer has left the visible cell area and asks for scrolling
 * with a direction and speed class. Zoom changes from the Ctrl key shortcuts, Ctrl+wheel or the
 * TableZoom setter are reported through TableZoomChanged.
 */
using System;
using System.Linq;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using System.Drawing;
using FarPoint.Win.Spread.Model;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// This class extends the FarPoint-spread component and adds some functionality
    /// </summary>
    internal class MyFpSpread : FpSpread
    {
        public delegate void RowColumnDoubleClickedHandler(int RowOrColumn, MouseEventArgs e);
        public delegate void SelectionHandler(int RowOrColumn, MouseEventArgs e);
        public delegate void DefaultClickHandler(MouseEventArgs e);
        public delegate void SelectionScrollHandler(ScrollDirectionType st, ScrollDelta sd);
        public delegate void MouseWheelHandler(int delta);
        public delegate void DialogKeyDownHandler(Keys keyData);
        public delegate void TableZoomChangedHandler(float zoom);

        /// <summary>
        /// The user want to scroll the spread with the mouse wheel inside the spread
        /// </summary>
        public event MouseWheelHandler MouseWheeled;

        /// <summary>
        /// OnCellClick raises this event and does not call the base method.
        /// </summary>
        public event CellClickEventHandler CellClicked;

        /// <summary>
        /// A double click in the row header is performed
        /// </summary>
        public event RowColumnDoubleClickedHandler RowDoubleClicked;
        /// <summary>
        /// A double click in the column header is performed
        /// </summary>
        public event RowColumnDoubleClickedHandler ColumnDoubleClicked;
        /// <summary>
        /// An dialog key event has ocurred
        /// </summary>
        public event DialogKeyDownHandler DialogKeyDown;

        /// <summary>
        /// The one or more columns has been selected
        /// </summary>
        public event SelectionHandler ColumnsSelected;
        /// <summary>
        /// One or more columns is in a selecting state
        /// </summary>
        public event SelectionHandler ColumnSelecting;
        /// <summary>
        /// After columns selecting has been performed
        /// </summary>
        public event SelectionHandler AfterColumnsSelecting;
        /// <summary>
        /// One or more rows has been selected
        /// </summary>
        public event SelectionHandler RowsSelected;
        /// <summary>
        /// Fires when one or more rows are in a selecting state
        /// </summary>
        public event SelectionHandler RowSelecting;
        /// <summary>
        /// After rows selecting has been performed
        /// </summary>
        public event SelectionHandler AfterRowsSelecting;

        /// <summary>
        /// Happens when the column- or rowHeader get's a single mouse click
        /// </summary>
        public event DefaultClickHandler RowColumnHeaderClicked;

        /// <summary>
        /// The spread is in a state that would kind of want to scroll into a specific direction
        /// because of selecting columns or rows
        /// </summary>
        public event SelectionScrollHandler QuerySelectionScroll;

        /// <summary>
        /// The mouse has been clicked in the row or columnHeader
        /// </summary>
        public event EventHandler MouseDownInRowOrColumnHeader;

        /// <summary>
        /// The user pressed CTRL+V or Shift+Insert thus wants to paste from clipboard
        /// </summary>
        public event EventHandler ClipboardPaste;
        /// <summary>
        /// The user pressed CTRL+C or CTRL+Insert thus wants to copy to clipboard
        /// </summary>
        public event EventHandler ClipboardCopy;
        /// <summary>
        /// The table zoomfactor has been changed within the spread
        /// </summary>
        public event TableZoomChangedHandler TableZoomChanged;

        /// <summary>
        /// Set by RowColumnSelection_Start and cleared by RowColumnSelection_End; mouse moves and
        /// the scroll timer read them to decide which axis is being dragged.
        /// </summary>
        private bool _SelectingColumns = false;
        private bool _SelectingRows = false;

        /// <summary>
        /// Enabled on a left mouse down and disabled on any mouse up, so it only ticks while a drag
        /// may be in progress.
        /// </summary>
        private Timer _MouseDownTimer;
        /// <summary>
        /// Time of the last header press that passed the checks in RowColumnSelection_Start; the
        /// next such press compares against it to detect a double click.
        /// </summary>
        private DateTime _LastClickTime;

        /// <summary>
        /// ScrollDelta ranks how far the pointer is beyond the cell area, as worked out in
        /// GetScrollDelta.
        /// </summary>
        public enum ScrollDelta : int { Small = 0, Medium = 1, Large = 2 }
        public enum ScrollDirectionType : int { None = 0, Left = 1, Right = 2, Up = 3, Down = 4 }

        public MyFpSpread()
        {
            // Starting at the construction time means a header press within 350 ms of creating the
            // control already counts as a double click.
            _LastClickTime = DateTime.Now;
            _MouseDownTimer = new Timer();
            _MouseDownTimer.Interval = 200;
            _MouseDownTimer.Tick += new EventHandler(Handle_MouseDownTimer_Tick);
        }

        private bool _Disposed = false;

        /// <summary>
        /// The flag makes repeated Dispose calls disposing the timer and the base only once; the
        /// timer tick also checks it before touching the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_Disposed)
            {
                _MouseDownTimer.Dispose();
                base.Dispose(disposing);
                _Disposed = true;
            }
        }

        /// <summary>
        /// The setter raises TableZoomChanged even if the value is unchanged; code that sets
        /// ZoomFactor directly, such as OnKeyDown, raises the event itself.
        /// </summary>
        public float TableZoom
        {
            get
            {
                return ZoomFactor;
            }
            set
            {
                ZoomFactor = value;
                FireTableZoomChanged(value);
            }
        }

        /// <summary>
        /// The four edges are tested in the order left, right, top, bottom and the first match
        /// wins. Horizontal scrolling is asked for only while selecting columns and vertical only
        /// while selecting rows. Example: with the pointer 30 px beyond the right edge of the cell
        /// area, the result is Medium and Right.
        /// </summary>
        private void Handle_MouseDownTimer_Tick(object sender, EventArgs e)
        {
            if (_Disposed) return;
            Point ptMouse = PointToClient(Control.MousePosition);

            // The scrollbar sizes are taken off the client area only when the viewport does not
            // show every row or column.
            int vBarWidth = IsVerticalScrollbarVisible() ? VerticalScrollBarWidth : 0;
            int hBarHeight = IsHorizontalScrollbarVisible() ? HorizontalScrollBarHeight : 0;

            bool wantsToScroll = false;
            ScrollDelta scrollDelta = ScrollDelta.Small;
            ScrollDirectionType scrollDirection = ScrollDirectionType.None;

            // Left scrolling is wanted only when the pointer is over the row header and the
            // viewport does not start at column 0.
            if (ptMouse.X < ActiveSheet.RowHeader.Columns[0].Width && GetViewportLeftColumn(0) > 0 && _SelectingColumns)
            {
                scrollDelta = GetScrollDelta((int)ActiveSheet.RowHeader.Columns[0].Width - ptMouse.X);
                scrollDirection = ScrollDirectionType.Left;
                wantsToScroll = true;
            }
            else if (ptMouse.X > (ClientSize.Width - vBarWidth) && GetViewportRightColumn(0) < ActiveSheet.Columns.Count - 1 && _SelectingColumns)
            {
                scrollDelta = GetScrollDelta(ptMouse.X - (ClientSize.Width - vBarWidth));
                scrollDirection = ScrollDirectionType.Right;
                wantsToScroll = true;
            }
            else if (ptMouse.Y < ActiveSheet.ColumnHeader.Rows[0].Height && GetViewportTopRow(0) > 0 && _SelectingRows)
            {
                scrollDelta = GetScrollDelta((int)ActiveSheet.ColumnHeader.Rows[0].Height - ptMouse.Y);
                scrollDirection = ScrollDirectionType.Up;
                wantsToScroll = true;
            }
            else if (ptMouse.Y > (ClientSize.Height - hBarHeight) && GetViewportBottomRow(0) < ActiveSheet.Rows.Count - 1 && _SelectingRows)
            {
                scrollDelta = GetScrollDelta(ptMouse.Y - (ClientSize.Height - hBarHeight));
                scrollDirection = ScrollDirectionType.Down;
                wantsToScroll = true;
            }

            if (wantsToScroll && QuerySelectionScroll!=null)
            {
                QuerySelectionScroll(scrollDirection, scrollDelta);
            }
        }

        /// <summary>
        /// Only the magnitude counts: below 20 px gives Small, 20 to 49 gives Medium and 50 or more
        /// gives Large, so 19 is Small, 20 is Medium and -60 is Large.
        /// </summary>
        private ScrollDelta GetScrollDelta(int value)
        {
            ScrollDelta scrollDelta = ScrollDelta.Small;
            if (Math.Abs(value) < 20)
            {
                scrollDelta = ScrollDelta.Small;
            }
            else if (Math.Abs(value) >= 20 && Math.Abs(value) < 50)
            {
                scrollDelta = ScrollDelta.Medium;
            }
            else if (Math.Abs(value) >= 50)
            {
                scrollDelta = ScrollDelta.Large;
            }
            return scrollDelta;
        }

        /// <summary>
        /// Detects a press in the top-left corner where the row header meets the column header; the
        /// strict comparisons leave the exact borders outside. It returns true with or without a
        /// subscriber, so OnMouseDown stops there either way.
        /// </summary>
        private bool CheckRowColumnHeaderClicked(MouseEventArgs e)
        {
            Column c = this.ActiveSheet.RowHeader.Columns[0];
            Row r = this.ActiveSheet.ColumnHeader.Rows[0];
            if (e.X > 0 && e.X < c.Width && e.Y > 0 && e.Y < r.Height)
            {
                if (RowColumnHeaderClicked!=null)
                {
                    RowColumnHeaderClicked(e);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks the visible columns from the viewport's left column, adding zoomed widths to the
        /// zoomed row header width, and returns true when xPos lies within tol of a column's right
        /// border. Hidden columns add nothing. Example: at zoom 1 with a 40 px row header and a 100
        /// px first column, the border sits at 140 and the zone is 135 to 145.
        /// </summary>
        private bool IsInColumnResizeZone(int xPos, int yPos)
        {
            //Check y-position first (is the mouse inside the clickable zone?)
            if (yPos < 0 || yPos > ActiveSheet.ColumnHeader.Rows[0].Height * ActiveSheet.ZoomFactor)
            {
                return false;
            }

            // The tolerance is 5 px at zoom 1 or below and grows with the zoom above that.
            int tol = (int)Math.Max(5.0f * ActiveSheet.ZoomFactor, 5.0f);
          
            float width = ((float)ActiveSheet.RowHeader.Columns[0].Width) * ActiveSheet.ZoomFactor;

            for (int tmpColumn = GetViewportLeftColumn(0); tmpColumn < ActiveSheet.Columns.Count; tmpColumn++)
            {
                if (!ActiveSheet.Columns[tmpColumn].Visible) continue;

                width = width + ((float)ActiveSheet.Columns[tmpColumn].Width) * ActiveSheet.ZoomFactor;
                
                // Borders only increase from here on, so a position before this zone cannot fall
                // into a later one.
                if (xPos < width - tol)
                    //We don't have to look any further, because we are "before" the clickable zone
                    return false;

                //Are we inside the clickable zone?
                if ((xPos >= width - tol) && (xPos <= width + tol))
                    return true;
            }

            //Most of the time we end here, because there's nothing at xPos
            return false;
        }

        /// <summary>
        /// Visibility is inferred from the viewport: the bar counts as shown unless the first and
        /// last columns are both in view.
        /// </summary>
        private bool IsHorizontalScrollbarVisible()
        {
            return !(GetViewportLeftColumn(0) == 0 && GetViewportRightColumn(0) == ActiveSheet.Columns.Count - 1);
        }

        private bool IsVerticalScrollbarVisible()
        {
            return !(GetViewportTopRow(0) == 0 && GetViewportBottomRow(0) == ActiveSheet.Rows.Count - 1);
        }

        /// <summary>
        /// Only applies within the zoomed row header width. Row heights of the viewport rows are
        /// added below the zoomed column header height, and the zone around each bottom border runs
        /// from more than 3 px above it to 2 px below it. The bounds check skips viewport indexes
        /// outside the row range.
        /// </summary>
        private bool IsInRowResizeZone(int xPos, int yPos)
        {
            //Check x-position first (is the mouse inside the clickable zone?)
            if (xPos < 0 || xPos > ActiveSheet.RowHeader.Columns[0].Width * ActiveSheet.ZoomFactor)
            {
                return false;
            }

            float height = ActiveSheet.ColumnHeader.Rows[0].Height * ActiveSheet.ZoomFactor;

            int topRow = GetViewportTopRow(0);
            int bottomRow = GetViewportBottomRow(0);

            for (int r = topRow; r <= bottomRow; r++)
            {
                if (r >= 0 && r < ActiveSheet.Rows.Count)
                {
                    height = height + ((float)ActiveSheet.Rows[r].Height * ActiveSheet.ZoomFactor);
                    //Are we inside the clickable zone?
                    if ((yPos > height - 3) && (yPos <= height + 2))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when the press was consumed. It needs a column or row header cell under the
        /// pointer, no resize zone and the left button, and the column header is tested first. A
        /// double click raises only the double-click event and does not set a selecting flag.
        /// </summary>
        private bool RowColumnSelection_Start(MouseEventArgs e)
        {
            CellRange cellColumn = this.GetRootWorkbook().GetColumnHeaderCellFromPixel(e.X, e.Y);
            CellRange cellRow = this.GetRootWorkbook().GetRowHeaderCellFromPixel(e.X, e.Y);
            if (cellColumn.Column == -1 && cellRow.Row == -1)
            {
                return false;
            }
            if (IsInColumnResizeZone(e.X, e.Y) || IsInRowResizeZone(e.X, e.Y) || e.Button!=MouseButtons.Left)
            {
                return false;
            }
            // The timestamp is updated for every press that got this far, whatever header cell it
            // hit, so two quick presses on different headers also count as a double click.
            DateTime dtNow = DateTime.Now;
            bool doubleClicked = (dtNow - _LastClickTime).TotalMilliseconds<350;
            _LastClickTime = dtNow;
            
            if (cellColumn.Column != -1)
            {
                if (doubleClicked)
                {
                    if (ColumnDoubleClicked!=null)
                    {
                        ColumnDoubleClicked(cellColumn.Column, e);
                    }
                    return true;
                }
                if (ColumnsSelected!=null)
                {
                    ColumnsSelected(cellColumn.Column, e); 
                }
                _SelectingColumns = true;
                return true;
            }
            if (cellRow.Row != -1)
            {
                if (doubleClicked)
                {
                    if (RowDoubleClicked!=null)
                    {
                        RowDoubleClicked(cellRow.Row, e);
                    }
                    return true;
                }
                if (RowsSelected!=null)
                {
                    RowsSelected(cellRow.Row, e); ;
                }
                _SelectingRows = true;
                return true;   
            }
            return false;
        }

        /// <summary>
        /// Prefers the header cell under the pointer and falls back to the data cell of the first
        /// viewport, so dragging into the grid keeps reporting the column or row. It returns false,
        /// passing the move to the base, when nothing is found or nobody subscribes; columns take
        /// precedence over rows.
        /// </summary>
        private bool RowColumnSelection_Selecting(MouseEventArgs e)
        {
            if (e.Button!=MouseButtons.Left)
            {
                return false;
            }
            if (_SelectingColumns)
            {
                CellRange cell = this.GetRootWorkbook().GetColumnHeaderCellFromPixel(e.X, e.Y);
                if (cell.Column != -1 && ColumnSelecting!=null)
                {
                    ColumnSelecting(cell.Column, e); 
                    return true;
                }
                cell = this.GetCellFromPixel(0, 0, e.X, e.Y);
                if (cell.Column != -1 && ColumnSelecting!=null)
                {
                    ColumnSelecting(cell.Column,e);
                    return true;
                }
                return false;
            }
            if (_SelectingRows)
            {
                CellRange cell = this.GetRootWorkbook().GetRowHeaderCellFromPixel(e.X, e.Y);
                if (cell.Row != -1 && RowSelecting!=null)
                {
                    RowSelecting(cell.Row,e);
                    return true;
                }
                cell = this.GetCellFromPixel(0, 0, e.X, e.Y);
                if (cell.Row != -1 && RowSelecting!=null)
                {
                    RowSelecting(cell.Row,e);
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Runs on every mouse up regardless of button. The reported index comes from the header or
        /// else from the data cell, and may be -1 when the pointer is over neither.
        /// </summary>
        private void RowColumnSelection_End(MouseEventArgs e)
        {
            if (_SelectingColumns)
            {
                int col=-1;
                CellRange cell = this.GetRootWorkbook().GetColumnHeaderCellFromPixel(e.X, e.Y);
                if (cell.Column != -1)
                {
                    col = cell.Column;
                }
                else
                {
                    cell = this.GetCellFromPixel(0, 0, e.X, e.Y);
                    col = cell.Column;
                }
                if (AfterColumnsSelecting!=null)
                {
                    AfterColumnsSelecting(col,e );
                }
                _SelectingColumns = false;
            }
            if (_SelectingRows)
            {
                int col = -1;
                CellRange cell = this.GetRootWorkbook().GetRowHeaderCellFromPixel(e.X, e.Y);
                if (cell.Row != -1)
                {
                    col = cell.Row;
                }
                else
                {
                    cell = this.GetCellFromPixel(0, 0, e.X, e.Y);
                    col = cell.Row;
                }
                if (AfterRowsSelecting!=null)
                {
                    AfterRowsSelecting(col, e);
                }
                _SelectingRows = false;
            }
        }

        /// <summary>
        /// Raised by OnMouseDown whenever a header press was consumed, both for the corner and for
        /// a selection start or double click.
        /// </summary>
        private void Raise_MouseDownInRowOrColumnHeader()
        {
            if (MouseDownInRowOrColumnHeader != null)
            {
                MouseDownInRowOrColumnHeader(this, new EventArgs());
            }
        }

        private void FireTableZoomChanged(float zoom)
        {
            if (TableZoomChanged != null)
            {
                TableZoomChanged(zoom);
            }
        }

        /// <summary>
        /// Every key except Return and Escape is treated as an input key for the control; those two
        /// go to the dialog key handling.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            if (keyData == Keys.Return || keyData == Keys.Escape)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only plain Up and Down without modifiers match. They are reported as handled even when
        /// nobody subscribes, so the base does not process them.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Down || keyData == Keys.Up)
            {
                if (DialogKeyDown!=null)
                {
                    DialogKeyDown(keyData);
                }
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Only Ctrl alone matches, because ModifierKeys is compared for equality. Then the base
        /// wheel handling runs and the resulting ZoomFactor is reported. Any other wheel turn is
        /// not passed to the base, so the spread does not scroll by itself and subscribers get the
        /// raw delta.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (ModifierKeys == Keys.Control)
            {
                base.OnMouseWheel(e);
                FireTableZoomChanged(this.ZoomFactor);
                return;
            }

            if (MouseWheeled!=null)
            {
                MouseWheeled(e.Delta);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only the left button starts the auto-scroll timer.
            if (e.Button == MouseButtons.Left && !_MouseDownTimer.Enabled)
            {
                _MouseDownTimer.Enabled = true;
            }
            //Das Hinzufuegen nach einem Leisten-Header-Klick krachte immer
            //mit einer "nicht bearbeitbare Zelle"-Exception, wenn die Zelle
            //bearbeitet war, deshalb StopCellEditing()
            StopCellEditing();
           
            // The corner is checked before the selection logic, and when either consumes the press
            // the base handler is skipped, so the spread's own header selection does not run.
            if (CheckRowColumnHeaderClicked(e))
            {
                Raise_MouseDownInRowOrColumnHeader();
                return;
            }
            
            if (RowColumnSelection_Start(e))
            {
                Raise_MouseDownInRowOrColumnHeader();
                return;
            }

            try
            {
                // Exceptions from the base mouse-down handling are swallowed.
                base.OnMouseDown(e);
            }
            catch
            {
                // fix for #6042
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (RowColumnSelection_Selecting(e))
            {
                return;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // The timer stops on release of any button, and the selection end is reported before
            // the base sees the mouse up.
            if (_MouseDownTimer.Enabled)
            {
                _MouseDownTimer.Enabled = false;
            }
            RowColumnSelection_End(e);
            base.OnMouseUp(e);
        }

        protected override void OnCellClick(CellClickEventArgs e)
        {
            if (CellClicked != null)
                CellClicked(this, e);
        }

        /// <summary>
        /// Clipboard events are raised with null event args, so handlers must not use them. The
        /// base key handling runs only for keys that match none of these shortcuts.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if ((e.Control && e.KeyCode == Keys.V) || (e.Shift && e.KeyCode == Keys.Insert))
            {
                //CTRL+V was pressed, raise the event
                if (ClipboardPaste != null)
                {
                    ClipboardPaste(this, null);
                }
            }
            else if ((e.Control && e.KeyCode == Keys.C) || (e.Control && e.KeyCode == Keys.Insert))
            {
                if (ClipboardCopy != null)
                {
                    ClipboardCopy(this, null);
                }
            }
            else if (e.Control && (e.KeyCode == Keys.Oemplus || e.KeyCode == Keys.Add))
            {
                // Each step is 0.1, clamped to 0.5 to 2.5; for example 2.45 becomes 2.5 and a
                // further step stays 2.5, yet the event is still raised.
                ZoomFactor = Math.Min(2.5f, this.ZoomFactor + 0.1f);
                FireTableZoomChanged(this.ZoomFactor);
            }
            else if (e.Control && (e.KeyCode == Keys.OemMinus || e.KeyCode == Keys.Subtract))
            {
                ZoomFactor = Math.Max(0.5f, this.ZoomFactor - 0.1f);
                FireTableZoomChanged(this.ZoomFactor);
            }
            else if (e.Control && (e.KeyCode == Keys.D0 || e.KeyCode == Keys.NumPad0))
            {
                // Ctrl+0 on the main keys or the number pad resets the zoom to 100 percent.
                ZoomFactor = 1.0f;
                FireTableZoomChanged(this.ZoomFactor);
            }
            else
            {
                base.OnKeyDown(e);
            }
        }
    }
}
