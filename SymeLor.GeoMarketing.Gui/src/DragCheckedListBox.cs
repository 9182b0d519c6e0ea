/*
 * Wraps a checked list box with up and down buttons, a select-all check box and a hover tooltip,
 * and lets the user reorder items by dragging. A press on an item records its index and a small
 * drag box around the press point. Moving the held mouse out of that box starts a drag that
 * carries the item in a wrapper. Dropping on the list inserts the item at the target index with
 * its checked and selected state, then removes the original. Check changes on the inner list are
 * forwarded through ItemCheck and set the select-all box to checked, unchecked or indeterminate,
 * while a shared _Checking flag keeps the two handlers from setting off each other.
 */
using SymeLor.GeoMarketing.Gui.Controls;
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    public partial class DragCheckedListBox : UserControl
    {
        /// <summary>
        /// Raised for every ItemCheck of the inner list, including each item changed by the
        /// select-all loop, and raised once more with null event args after the select-all box
        /// changes, so subscribers must allow a null argument.
        /// </summary>
        public event ItemCheckEventHandler ItemCheck;
        /// <summary>
        /// Working-area origin captured when a drag starts; QueryContinueDrag subtracts it from the
        /// mouse position before comparing against the form bounds.
        /// </summary>
        Point _ScreenOffset;
        /// <summary>
        /// Index under the pointer during DragOver, taken after converting the screen coordinates
        /// of the drag event into list client coordinates.
        /// </summary>
        int _IndexOfItemUnderMouseToDrop;
        /// <summary>
        /// Index pressed at MouseDown; the item at this index is the one wrapped and sent when the
        /// drag starts.
        /// </summary>
        int _IndexOfItemUnderMouseToDrag;
        /// <summary>
        /// Box of the system drag size centred on the press point; Rectangle.Empty means no drag is
        /// armed, and a mouse up clears it.
        /// </summary>
        Rectangle _DragBoxFromMouseDown;

        // Quellposition
        int _OriIndex;

        // Zielposition
        int _NewIndex;

        // bool is checking...
        Boolean _Checking = false;

        #region properties
        /// <summary>
        /// These properties hand out the inner list's own collections and state, so anything done
        /// through them acts directly on the displayed list.
        /// </summary>
        public CheckedListBox.CheckedIndexCollection CheckedIndices
        {
            get
            {
                return this.checkedListBox.CheckedIndices;
            }
        }

        public CheckedListBox.CheckedItemCollection CheckedItems
        {
            get
            {
                return this.checkedListBox.CheckedItems;
            }
        }

        public CheckedListBox.ObjectCollection Items
        {
            get
            {
                return this.checkedListBox.Items;
            }
        }

        public int SelectedIndex
        {
            get
            {
                return this.checkedListBox.SelectedIndex;
            }
            set
            {
                this.checkedListBox.SelectedIndex = value;
            }
        }

        public ListBox.SelectedIndexCollection SelectedIndices
        {
            get
            {
                return this.checkedListBox.SelectedIndices;
            }
        }

        public object SelectedItem
        {
            get
            {
                return this.checkedListBox.SelectedItem;
            }
        }

        public ListBox.SelectedObjectCollection SelectedItems
        {
            get
            {
                return this.checkedListBox.SelectedItems;
            }
        }

        public object SelectedValue
        {
            get
            {
                return this.checkedListBox.SelectedValue;
            }
            set
            {
                this.checkedListBox.SelectedValue = value;
            }
        }

        public SelectionMode SelectionMode
        {
            get
            {
                return this.checkedListBox.SelectionMode;
            }
            set
            {
                this.checkedListBox.SelectionMode = value;
            }
        }
        #endregion properties

        #region constructor

        /// <summary>
        /// InitializeComponent has to run first, because AttachListeners subscribes to the buttons,
        /// check box and list that it creates.
        /// </summary>
        public DragCheckedListBox()
        {
            this.InitializeComponent();
            this.AttachListeners();
        }

        #endregion constructor

        #region methods

        /// <summary>
        /// Pair with EndUpdate around bulk item changes so the inner list does not redraw after
        /// every single change.
        /// </summary>
        public void BeginUpdate()
        {
            this.checkedListBox.BeginUpdate();
        }

        public void ClearSelected()
        {
            this.checkedListBox.ClearSelected();
        }

        public void EndUpdate()
        {
            this.checkedListBox.EndUpdate();
        }

        public bool GetItemChecked(int index)
        {
            return this.checkedListBox.GetItemChecked(index);
        }

        public CheckState GetItemCheckState(Int32 index)
        {
            return this.checkedListBox.GetItemCheckState(index);
        }

        public bool GetSelected(int index)
        {
            return this.checkedListBox.GetSelected(index);
        }

        /// <summary>
        /// Raises the inner ItemCheck, so subscribers are notified and the select-all box is
        /// recalculated as for a user click.
        /// </summary>
        public void SetItemChecked(int index, bool value)
        {
            this.checkedListBox.SetItemChecked(index, value);
        }

        public void SetItemCheckState(int index, CheckState checkState)
        {
            this.checkedListBox.SetItemCheckState(index, checkState);
        }

        public void SetSelected(int index, bool value)
        {
            this.checkedListBox.SetSelected(index, value);
        }

        #endregion methods

        #region EventHandlers

        /// <summary>
        /// Both arrow buttons share one click handler that tells the direction from the sender. The
        /// list's MouseMove ends up with two handlers: this drag handler and the tooltip handler
        /// wired in the designer.
        /// </summary>
        private void AttachListeners()
        {
            this.btnUp.Click += Handle_BtnUpDown_Click;
            this.btnDown.Click += Handle_BtnUpDown_Click;
            this.ckbAll.CheckedChanged += Handle_CkbAll_CheckedChanged;
            this.checkedListBox.ItemCheck += Handle_CheckedListBox_ItemCheck;
            this.checkedListBox.MouseDown += Handle_CheckedListBox_MouseDown;
            this.checkedListBox.MouseUp += Handle_CheckedListBox_MouseUp;
            this.checkedListBox.MouseMove += Handle_CheckedListBox_MouseMove;
            this.checkedListBox.DragOver += Handle_CheckedListBox_DragOver;
            this.checkedListBox.DragDrop += Handle_CheckedListBox_DragDrop;
            this.checkedListBox.QueryContinueDrag += Handle_CheckedListBox_QueryContinueDrag;
            this.checkedListBox.DragEnter += Handle_CheckedListBox_DragEnter;
        }

        private void Handle_BtnUpDown_Click(object sender, EventArgs e)
        {
            try
            {
                // Moves up unless the click came from the down button.
                bool up = true;
                if (sender == this.btnDown)
                {
                    up = false;
                }
                int sourceIndex;
                int targetIndex;

                // With nothing selected there is no item to move.
                if (this.checkedListBox.SelectedIndex < 0)
                {
                    return;
                }

                sourceIndex = this.checkedListBox.SelectedIndex;
                // The checked state and the item are saved first, because removing the item from
                // the list also drops its check state.
                Boolean ischecked = checkedListBox.GetItemChecked(sourceIndex);
                Object save = this.checkedListBox.Items[sourceIndex];

                targetIndex = sourceIndex + 1;
                if (up)
                {
                    targetIndex = sourceIndex - 1;
                }

                // The first item cannot move up and the last cannot move down, so these clicks do
                // nothing.
                if ((sourceIndex == 0) && up)
                {
                    return;
                }

                if ((sourceIndex == (this.checkedListBox.Items.Count - 1)) && !up)
                {
                    return;
                }

                // Example: with A, B, C and C selected, moving up gives source 2 and target 1;
                // removing C and inserting it at 1 yields A, C, B.
                this.checkedListBox.Items.RemoveAt(sourceIndex);
                this.checkedListBox.Items.Insert(targetIndex, save);
                this.checkedListBox.SetItemChecked(targetIndex, ischecked);
                // Reselecting the moved item lets repeated clicks keep moving the same item.
                this.checkedListBox.SetSelected(targetIndex, true);
            }
            catch (Exception ex)
            {
                // Any failure while moving is handed to the shared unexpected-exception handler
                // instead of escaping the click event.
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void Handle_CkbAll_CheckedChanged(object sender, EventArgs e)
        {
            // Ignores changes caused by ItemCheck setting this box's state, which would otherwise
            // check or uncheck every item.
            if (this._Checking)
            {
                return;
            }
            // In the indeterminate state neither branch runs and the items keep their states.
            if (this.ckbAll.CheckState.Equals(CheckState.Checked))
            {
                // The flag stays set during the loop so the ItemCheck handler raised by each
                // SetItemChecked skips recalculating the box.
                this._Checking = true;
                for (int i = 0; i < this.checkedListBox.Items.Count; i++)
                {
                    this.checkedListBox.SetItemChecked(i, true);
                }
                this._Checking = false;
            }
            else if (this.ckbAll.CheckState.Equals(CheckState.Unchecked))
            {
                this._Checking = true;
                for (int i = 0; i < this.checkedListBox.Items.Count; i++)
                {
                    this.checkedListBox.SetItemChecked(i, false);
                }
                this._Checking = false;
            }
            // Called with null args, the handler takes the checked count as it now stands and sets
            // the box state from it.
            this.Handle_CheckedListBox_ItemCheck(this.checkedListBox, null);
        }

        private void Handle_CheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Event information: http://msdn.microsoft.com/en-us/library/system.windows.forms.checkedlistbox.itemcheck.aspx

            //ItemCheckEventArgs := Index of the item to change; the current value of the item; and the new value of the item

            //This event occurs before the underlying data is changed, so the checked items count
            //does not yet contain the new state of the item.

            if (this.ItemCheck != null)
            {
                // Forwarded before the guard, so outside subscribers see every change, even those
                // made by the select-all loop.
                this.ItemCheck(sender, e);
            }

            // During the select-all loop the box state is settled afterwards by one explicit call.
            if (_Checking)
            {
                return;
            }

            int checkedItems = this.checkedListBox.CheckedItems.Count;

            // Because the event fires before the change is stored, the count is adjusted by hand:
            // a check-to-uncheck drops it by one and any other change adds one. Example: 5 items
            // with 4 checked, user checks the fifth: 4 becomes 5, which equals the item count, so
            // the box turns checked.
            if (e != null)
            {
                if ((e.CurrentValue == CheckState.Checked) && (e.NewValue == CheckState.Unchecked))
                {
                    --checkedItems;
                }
                else
                {
                    ++checkedItems;
                }
            }

            // Setting the box state raises its CheckedChanged; the flag keeps that handler from
            // checking or unchecking all items in response.
            this._Checking = true;
            // An empty list has a count of 0 and therefore leaves the box unchecked.
            if (checkedItems == 0)
            {
                this.ckbAll.CheckState = CheckState.Unchecked;
            }
            else if (checkedItems == this.checkedListBox.Items.Count)
            {
                this.ckbAll.CheckState = CheckState.Checked;
            }
            else
            {
                this.ckbAll.CheckState = CheckState.Indeterminate;
            }
            this._Checking = false;
        }

        private void Handle_CheckedListBox_MouseDown(object sender, MouseEventArgs e)
        {
            // With no items there is nothing to pick up for a drag.
            if (this.checkedListBox.Items.Count == 0)
            {
                return;
            }

            // DragDrop later uses this as the source index of the move.
            _OriIndex = this.checkedListBox.IndexFromPoint(e.X, e.Y);
            // A press outside any item clears the drag box.
            if (_OriIndex < 0) { _DragBoxFromMouseDown = Rectangle.Empty; return; }
            object item = this.checkedListBox.Items[_OriIndex];

            _IndexOfItemUnderMouseToDrag = this.checkedListBox.IndexFromPoint(e.X, e.Y);

            if (_IndexOfItemUnderMouseToDrag != ListBox.NoMatches)
            {
                // Remember the point where the mouse down occurred. 
                Size dragSize = SystemInformation.DragSize;

                // Create a rectangle using the DragSize, with the mouse position being 
                // at the center of the rectangle.
                _DragBoxFromMouseDown = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
            }
            else
                // Reset the rectangle if the mouse is not over an item in the ListBox.
                _DragBoxFromMouseDown = Rectangle.Empty;
        }

        private void Handle_CheckedListBox_MouseUp(object sender, MouseEventArgs e)
        {
            // Reset the drag rectangle when the mouse button is raised.
            _DragBoxFromMouseDown = Rectangle.Empty;
        }

        private void Handle_CheckedListBox_MouseMove(object sender, MouseEventArgs e)
        {
            // A drag only starts while the left button is held.
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // If the mouse moves outside the rectangle, start the drag.
                if (_DragBoxFromMouseDown != Rectangle.Empty && !_DragBoxFromMouseDown.Contains(e.X, e.Y))
                {
                    // Captured here so QueryContinueDrag can test the mouse against the form
                    // bounds throughout this drag.
                    _ScreenOffset = SystemInformation.WorkingArea.Location;

                    //wrap the object because it might be a value typ (int, double, ...), and belongs then to tagFormat.Text
                    CheckedListBoxObjectWrapper wrapper = new CheckedListBoxObjectWrapper(this.checkedListBox.Items[_IndexOfItemUnderMouseToDrag]);

                    // The drop itself is handled by the DragDrop handler of the list, which moves
                    // the item.
                    DragDropEffects dropEffect = this.checkedListBox.DoDragDrop(wrapper, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll);
                    // The DoDragDrop method does not return until the drop operation is complete. 
                }
            }
        }

        private void Handle_CheckedListBox_DragOver(object sender, DragEventArgs e)
        {
            // any object can be dropped on the checklistbox, but it doesn't make sence when the object has to dropped somewhere else
            // then on the checkedlistbox
            if (!e.Data.GetDataPresent(typeof(CheckedListBoxObjectWrapper)))
            {
                // Data without the wrapper type cannot be dropped here.
                e.Effect = DragDropEffects.None;
                return;
            }

            // Only a move is offered; a source that does not allow moving gets no drop effect.
            if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
            {
                e.Effect = DragDropEffects.Move;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
            _IndexOfItemUnderMouseToDrop = this.checkedListBox.IndexFromPoint(this.checkedListBox.PointToClient(new Point(e.X, e.Y)));
        }

        private void Handle_CheckedListBox_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(CheckedListBoxObjectWrapper)))
            {
                CheckedListBoxObjectWrapper objWrapper = (CheckedListBoxObjectWrapper)e.Data.GetData(typeof(CheckedListBoxObjectWrapper));

                // IndexFromPoint returns -1 when the drop lands below the last item or on empty
                // space, which selects the append branch.
                _NewIndex = this.checkedListBox.IndexFromPoint(this.checkedListBox.PointToClient(new Point(e.X, e.Y)));

                // if new position == old position, don't do anything
                if (_NewIndex != _OriIndex)
                {
                    // Checked and selected state are read before the list is changed, since the
                    // original item is removed afterwards.
                    Boolean ischecked = this.checkedListBox.GetItemChecked(_OriIndex);
                    Boolean selected = this.checkedListBox.GetSelected(_OriIndex);

                    #region dropped on an item
                    if (_NewIndex > -1)
                    {
                        // Example: items A, B, C, D, drag A (0) onto C (2): inserting at 3 gives
                        // A, B, C, A, D, and removing index 0 gives B, C, A, D, so the item lands
                        // after the target.
                        if (_NewIndex > _OriIndex)
                        {
                            this.checkedListBox.Items.Insert(_NewIndex + 1, objWrapper.Object);
                            if (ischecked)
                            {
                                this.checkedListBox.SetItemChecked(_NewIndex + 1, true);
                            }
                            if (selected)
                            {
                                this.checkedListBox.SetSelected(_NewIndex + 1, true);
                            }
                            // Removing the original after inserting keeps the source index valid,
                            // because the insertion point lies above it.
                            this.checkedListBox.Items.RemoveAt(_OriIndex);
                        }
                        else
                        {
                            // Example: drag D (3) onto B (1): inserting at 1 gives A, D, B, C, D,
                            // and removing index 4 gives A, D, B, C, so the item lands before the
                            // target.
                            this.checkedListBox.Items.Insert(_NewIndex, objWrapper.Object);
                            if (ischecked)
                            {
                                this.checkedListBox.SetItemChecked(_NewIndex, true);
                            }
                            if (selected)
                            {
                                this.checkedListBox.SetSelected(_NewIndex, true);
                            }
                            // The insertion above the original pushed it down by one, hence the
                            // +1.
                            this.checkedListBox.Items.RemoveAt(_OriIndex + 1);
                        }
                    }
                    #endregion dropped on an item
                    #region dropped below the last item
                    else
                    {
                        // Appending places the item last; the original index is still valid
                        // because the new item was added after it.
                        this.checkedListBox.Items.Add(objWrapper.Object);
                        if (ischecked)
                        {
                            this.checkedListBox.SetItemChecked(this.checkedListBox.Items.Count - 1, true);
                        }
                        if (selected)
                        {
                            this.checkedListBox.SetSelected(this.checkedListBox.Items.Count - 1, true);
                        }
                        this.checkedListBox.Items.RemoveAt(_OriIndex);
                    }
                    #endregion dropped below the last item
                }
            }
        }

        private void Handle_CheckedListBox_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Cancel the drag if the mouse moves off the form.
            Form f = this.checkedListBox.FindForm();
            // Stops the drag as soon as the offset mouse position leaves any side of the form's
            // desktop bounds.
            if (((Control.MousePosition.X - _ScreenOffset.X) < f.DesktopBounds.Left) ||
                ((Control.MousePosition.X - _ScreenOffset.X) > f.DesktopBounds.Right) ||
                ((Control.MousePosition.Y - _ScreenOffset.Y) < f.DesktopBounds.Top) ||
                ((Control.MousePosition.Y - _ScreenOffset.Y) > f.DesktopBounds.Bottom))
            {
                e.Action = DragAction.Cancel;
            }
        }

        private void Handle_CheckedListBox_DragEnter(object sender, DragEventArgs e)
        {
            // Sets the initial effect from whether the data carries text; DragOver then recomputes
            // the effect on every move from the wrapper type.
            if (e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effect = DragDropEffects.Move;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        int _HoveredIndex = -1;

        private void checkedListBox_MouseMove(object sender, MouseEventArgs e)
        {
            // Gives -1 when the pointer is not over any item.
            int newIndex = checkedListBox.IndexFromPoint(e.Location);

            // The tooltip is only touched when the hovered item changes, not on every pixel of
            // movement.
            if (_HoveredIndex != newIndex)
            {
                _HoveredIndex = newIndex;

                if (_HoveredIndex > -1)
                {
                    // disable and re-enable the tooltip, so it pops up immediately
                    this.toolTip1.Active = false;
                    // The tooltip shows the hovered item's ToString text for the whole list
                    // control.
                    this.toolTip1.SetToolTip(this.checkedListBox, checkedListBox.Items[_HoveredIndex].ToString());
                    this.toolTip1.Active = true;
                }
                else
                {
                    // Off any item the tooltip is turned off so no stale text appears.
                    this.toolTip1.Active = false;
                }
            }
        }
        #endregion EventHandlers
    }
}
