/*
 * Provides a user control that lists a layer's columns in a checked list box so the user can
 * choose which columns to use and in what order, with a checkbox that checks or unchecks them all
 * at once. Init fills the list with the selected columns first, checked, then the layer's other
 * columns unchecked, and GetCheckedColumns reads the checked ones back in list order. The up,
 * down, checked-to-top and sort buttons, as well as mouse drag and drop, reorder items by removing
 * entries and inserting them again. While the control rewrites the list itself,
 * _listBoxHandlersEnabled keeps the list box handlers from reacting. Init, the ItemCheck handler
 * and the all checkbox keep _checkedColumnsList in step, and that list drives the tri-state all
 * checkbox; ColumnSelected and CheckChanged report single selections and check changes to the
 * host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;
using Infragistics.Win.AppStyling;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    public class CheckChangedHandler
    {
    }


    /// <summary>
    /// Allows users to select and sort columns from a list.
    /// </summary>
    class ColumnSelectorControl : UserControl
    {
        /// <summary>
        /// Signature of CheckChanged: the column and tag of the item being checked or unchecked,
        /// and its new state; the all checkbox raises it with a null column and tag.
        /// </summary>
        public delegate void CheckChangedHandler(Column column, object tag, bool isChecked);
        /// <summary>
        /// Signature of ColumnSelected: the column, tag and current check state of the single
        /// selected item.
        /// </summary>
        public delegate void ColumnSelectedHandler(Column column, object tag, bool isChecked);

        public event ColumnSelectedHandler ColumnSelected;
        public event CheckChangedHandler CheckChanged;
        /// <summary>
        /// Cleared while the control rewrites the list itself, so ItemCheck and
        /// SelectedIndexChanged ignore those changes and raise no events; each method that clears
        /// it sets it back in a finally block.
        /// </summary>
        private bool _listBoxHandlersEnabled = true;

        /// <summary>
        /// Item stored in the list box: it pairs a column with a tag supplied by the caller, and
        /// the tag goes with the column when entries are reordered; ToString supplies the text the
        /// list box shows.
        /// </summary>
        class ListEntry
        {
            public Column Column;
            public Object Tag;
            public ListEntry(Column column, object tag)
            {
                Column = column;
                Tag = tag;
            }
            public override string ToString()
            {
                return Column.ToString();
            }
        }

        /// <summary>
        /// Checked columns as recorded by Init, ItemCheck and the all checkbox; its count, compared
        /// with the item count, decides the state of the all checkbox.
        /// </summary>
        private List<Column> _checkedColumnsList = new List<Column>();
        /// <summary>
        /// Working-area origin taken when a drag starts; QueryContinueDrag subtracts it from the
        /// mouse position before comparing with the form bounds.
        /// </summary>
        private Point _ScreenOffset;
        private int _IndexOfItemUnderMouseToDrop;
        /// <summary>
        /// Index of the item pressed in MouseDown; that item is handed to DoDragDrop.
        /// </summary>
        private int _IndexOfItemUnderMouseToDrag;
        /// <summary>
        /// Drag threshold box centred on the mouse-down point; Rectangle.Empty means no drag is
        /// pending, and a drag starts only when the mouse leaves the box with the left button held.
        /// </summary>
        private Rectangle _DragBoxFromMouseDown;
        /// <summary>
        /// _OriIndex is the pressed item's index set in MouseDown; DragDrop compares it with the
        /// drop index stored in _NewIndex.
        /// </summary>
        private int _OriIndex, _NewIndex;
        /// <summary>
        /// Layer from the last Init call, which the sort button uses again to restore the layer's
        /// column order.
        /// </summary>
        private Layer _Layer;

        private System.ComponentModel.IContainer components;
        private CheckedListBox cklbColumns;
        private Button btnUp;
        private Button btnDown;
        private Button btnUpAll;
        private ToolTip toolTip1;
        private CheckBox ckbAll;
        private Button btnSortLayer;

        /// <summary>
        /// Wires the button, list and all-checkbox events and sets the tooltips; the mouse and
        /// drag-drop handlers are wired in InitializeComponent.
        /// </summary>
        public ColumnSelectorControl() : base()
        {
            InitializeComponent();
            btnUp.Click += handle_btnUp_Click;
            btnDown.Click += handle_btnDown_Click;
            btnUpAll.Click += handle_btnUpAll_Click;
            cklbColumns.SelectedIndexChanged += handle_cklbColumns_SelectedIndexChanged;
            cklbColumns.ItemCheck += handle_cklbColumns_ItemCheck;
            ckbAll.CheckedChanged += handle_ckbAll_CheckedChanged;
            btnSortLayer.Click += Handle_btnSort_Click;
            toolTip1.SetToolTip(btnUp, GuiStrings.ColumnSelector_TT_BtnUp);
            toolTip1.SetToolTip(btnDown, GuiStrings.ColumnSelector_TT_BtnDown);
            toolTip1.SetToolTip(btnUpAll, GuiStrings.ColumnSelector_TT_BtnUpAll);
            toolTip1.SetToolTip(btnSortLayer, GuiStrings.ColumnSelector_TT_BtnSort);
        }






        /// <summary>
        /// Rebuilds the list: selectedColumns come first, checked and in their given order, then
        /// the layer's remaining columns unchecked and in layer order, all with null tags. Columns
        /// are matched by Key, so a selected column is not listed a second time. Example: layer A,
        /// B, C, D with selected C, A gives C and A checked, then B and D.
        /// </summary>
        public void Init(Layer layer, List<Column> selectedColumns)
        {
            _Layer = layer;
            try
            {
                // Any ItemCheck or SelectedIndexChanged raised while the list is rebuilt is
                // ignored, so the host gets no events for loading.
                _listBoxHandlersEnabled = false;
                cklbColumns.Items.Clear();

                // Rebuilt directly because the disabled ItemCheck handler does not maintain it
                // during loading.
                _checkedColumnsList.Clear();
                foreach (Column col in selectedColumns)
                {
                    cklbColumns.Items.Add(new ListEntry(col, null), true);
                    _checkedColumnsList.Add(col);
                }
                foreach (Column col in layer.Columns)
                    if (getIndexOfColumn(col, selectedColumns) == -1)
                        cklbColumns.Items.Add(new ListEntry(col, null), false);

                // Runs only after the list is complete, because the tri-state depends on the final
                // item count.
                updateCheckAllState();

            }
            catch { }
            finally
            {
                _listBoxHandlersEnabled = true;
            }

        }



        /// <summary>
        /// Rebuilds the list in layer column order and reuses the existing entries, so their tags
        /// are kept. Entries from checkedColumns come first, checked, followed by entries from
        /// otherColumns, unchecked; each lookup uses the Column itself as the dictionary key. An
        /// entry whose column is not in layer.Columns is left out. Unlike Init, it does not refresh
        /// the all checkbox or the selection.
        /// </summary>
        private void InitSortedByLayer(Layer layer, Dictionary<Column, ListEntry> checkedColumns, Dictionary<Column, ListEntry> otherColumns)
        {
            _Layer = layer;
            try
            {
                _listBoxHandlersEnabled = false;
                cklbColumns.Items.Clear();

                _checkedColumnsList.Clear();
                foreach (Column col in layer.Columns)
                {
                    if (checkedColumns.ContainsKey(col))
                    {
                        cklbColumns.Items.Add(checkedColumns[col], true);
                        _checkedColumnsList.Add(col);
                    }
                }

                foreach (Column col in layer.Columns)
                {
                    if (otherColumns.ContainsKey(col))
                    {
                        cklbColumns.Items.Add(otherColumns[col], false);
                    }
                }

            }
            catch { }
            finally
            {
                _listBoxHandlersEnabled = true;
            }

        }





        /// <summary>
        /// Same layout as the two-argument Init, except that tags[i] becomes the tag of
        /// selectedColumns[i], so tags needs at least as many items as selectedColumns; unselected
        /// columns get null tags.
        /// </summary>
        public void Init(Layer layer, List<Column> selectedColumns, List<object> tags)
        {
            _Layer = layer;
            try
            {
                _listBoxHandlersEnabled = false;
                cklbColumns.Items.Clear();

                _checkedColumnsList.Clear();
                for (int i = 0; i < selectedColumns.Count; i++)
                {
                    cklbColumns.Items.Add(new ListEntry(selectedColumns[i], tags[i]), true);
                    _checkedColumnsList.Add(selectedColumns[i]);
                }
                foreach (Column col in layer.Columns)
                    if (getIndexOfColumn(col, selectedColumns) == -1)
                        cklbColumns.Items.Add(new ListEntry(col, null), false);

            }
            catch { }
            finally
            {
                _listBoxHandlersEnabled = true;

                // Runs after the handlers are enabled again, so when this selection changes the
                // index, ColumnSelected is raised for the first item if the host subscribes.
                if (cklbColumns.Items.Count > 0)
                    cklbColumns.SelectedIndex = 0;


                updateCheckAllState();



            }

        }



        /// <summary>
        /// Reads check states from the list box rather than from _checkedColumnsList, so the result
        /// follows the current on-screen order after any reordering.
        /// </summary>
        public List<Column> GetCheckedColumns()
        {
            List<Column> result = new List<Column>();
            for (int i = 0; i < cklbColumns.Items.Count; i++)
                if (cklbColumns.GetItemChecked(i))
                    result.Add(getListEntry(i).Column);
            return result;
        }




        /// <summary>
        /// Like GetCheckedColumns, but also fills tagList with each checked entry's tag at the
        /// matching position; tagList is cleared first and must not be null.
        /// </summary>
        public List<Column> GetCheckedColumns(List<object> tagList)
        {
            tagList.Clear();

            List<Column> result = new List<Column>();
            for (int i = 0; i < cklbColumns.Items.Count; i++)
                if (cklbColumns.GetItemChecked(i))
                {
                    result.Add(getListEntry(i).Column);
                    tagList.Add(getListEntry(i).Tag);
                }
            return result;
        }



        /// <summary>
        /// Changes the tag only when exactly one item is selected; with no selection the call does
        /// nothing.
        /// </summary>
        public void SetTagOfSelectedColumn(object tag)
        {
            if (cklbColumns.SelectedIndices.Count == 1)
            {
                int index = cklbColumns.SelectedIndices[0];
                ((ListEntry)cklbColumns.Items[index]).Tag = tag;
            }
        }

        /// <summary>
        /// Returns null when exactly one item is not selected, and a caller cannot tell that apart
        /// from a null tag.
        /// </summary>
        public object GetTagOfSelectedColumn()
        {
            if (cklbColumns.SelectedIndices.Count == 1)
            {
                int index = cklbColumns.SelectedIndices[0];
                return ((ListEntry)cklbColumns.Items[index]).Tag;
            }
            return null;
        }





        /// <summary>
        /// Returns null unless exactly one item is selected.
        /// </summary>
        public Column GetSelectedColumn()
        {
            if (cklbColumns.SelectedIndices.Count == 1)
            {
                int index = cklbColumns.SelectedIndices[0];
                return ((ListEntry)cklbColumns.Items[index]).Column;
            }
            return null;
        }

        /// <summary>
        /// Linear search that compares Key values, not references; it returns the first matching
        /// position, or -1 if none matches.
        /// </summary>
        private int getIndexOfColumn(Column column, List<Column> columnlist)
        {
            for (int i = 0; i < columnlist.Count; i++)
                if (columnlist[i].Key == column.Key)
                    return i;
            return -1;
        }

        private ListEntry getListEntry(int index)
        {
            return ((ListEntry)cklbColumns.Items[index]);
        }

        /// <summary>
        /// Detaches the all checkbox handler while setting the state, because otherwise setting it
        /// would run handle_ckbAll_CheckedChanged and check or uncheck every item. None, all or
        /// some checked map to Unchecked, Checked or Indeterminate, and an empty list gives
        /// Unchecked.
        /// </summary>
        private void updateCheckAllState()
        {
            ckbAll.CheckedChanged -= handle_ckbAll_CheckedChanged;
            if (_checkedColumnsList.Count == 0)
                ckbAll.CheckState = CheckState.Unchecked;
            else if (_checkedColumnsList.Count == cklbColumns.Items.Count)
                ckbAll.CheckState = CheckState.Checked;
            else
                ckbAll.CheckState = CheckState.Indeterminate;
            ckbAll.CheckedChanged += handle_ckbAll_CheckedChanged;


        }

        /// <summary>
        /// Moves every checked entry to the top in its existing relative order, and the unchecked
        /// entries keep their order below. Example: A unchecked, B checked, C unchecked, D checked
        /// becomes B, D, A, C, with B and D still checked.
        /// </summary>
        private void handle_btnUpAll_Click(object sender, EventArgs e)
        {
            try
            {
                _listBoxHandlersEnabled = false;

                // collect all entries that must be moved
                List<Column> entriesToBeMoved = new List<Column>();
                List<object> tagsToBeMoved = new List<object>();
                for (int i = 0; i < cklbColumns.Items.Count; i++)
                {
                    if (cklbColumns.GetItemChecked(i))
                    {
                        entriesToBeMoved.Add(getListEntry(i).Column);
                        tagsToBeMoved.Add(getListEntry(i).Tag);
                        cklbColumns.Items.RemoveAt(i);
                        // Steps back because RemoveAt shifts the next item into index i, which
                        // would otherwise be skipped.
                        i--;
                    }
                }

                // now insert the entries to be moved at the beginning of the list
                int target_index = 0;
                for (int i = 0; i < entriesToBeMoved.Count; i++)
                {
                    cklbColumns.Items.Insert(target_index, new ListEntry(entriesToBeMoved[i], tagsToBeMoved[i]));
                    // Insert adds the item unchecked, so its check is restored here.
                    cklbColumns.SetItemChecked(target_index, true);
                    target_index++;
                }
            }
            catch { }
            finally
            {
                _listBoxHandlersEnabled = true;
            }

        }



        /// <summary>
        /// Moves each selected item one place down, keeping its tag and check state and selecting
        /// it again; the last item stays where it is. Selected indices are visited from the highest
        /// to the lowest.
        /// </summary>
        private void handle_btnDown_Click(object sender, EventArgs e)
        {
            try
            {
                _listBoxHandlersEnabled = false;
                for (int j = cklbColumns.SelectedIndices.Count - 1; j >= 0; j--)
                {
                    int i = cklbColumns.SelectedIndices[j];
                    if (i < cklbColumns.Items.Count - 1)
                    {
                        Column column = getListEntry(i).Column;
                        object tag = getListEntry(i).Tag;
                        bool isChecked = cklbColumns.GetItemChecked(i);
                        cklbColumns.Items.RemoveAt(i);
                        cklbColumns.Items.Insert(i + 1, new ListEntry(column, tag));
                        cklbColumns.SetSelected(i + 1, true);
                        cklbColumns.SetItemChecked(i + 1, isChecked);
                    }
                }

            }
            catch { }
            finally
            {
                _listBoxHandlersEnabled = true;
            }

        }

        /// <summary>
        /// Mirror of the down button: each selected item moves one place up with its tag and check
        /// state, and the first item stays where it is.
        /// </summary>
        private void handle_btnUp_Click(object sender, EventArgs e)
        {
            try
            {
                _listBoxHandlersEnabled = false;
                for (int j = 0; j < cklbColumns.SelectedIndices.Count; j++)
                {
                    int i = cklbColumns.SelectedIndices[j];
                    if (i > 0)
                    {
                        Column column = getListEntry(i).Column;
                        object tag = getListEntry(i).Tag;
                        bool isChecked = cklbColumns.GetItemChecked(i);
                        cklbColumns.Items.RemoveAt(i);
                        cklbColumns.Items.Insert(i - 1, new ListEntry(column, tag));
                        cklbColumns.SetSelected(i - 1, true);
                        cklbColumns.SetItemChecked(i - 1, isChecked);
                    }
                }
            }
            catch { }
            finally
            {
                _listBoxHandlersEnabled = true;
            }

        }


        /// <summary>
        /// ItemCheck fires before the check state changes, so e.NewValue rather than GetItemChecked
        /// gives the state being applied. The handler updates _checkedColumnsList without adding
        /// duplicates, refreshes the all checkbox, and then reports the column, tag and new state
        /// through CheckChanged.
        /// </summary>
        private void handle_cklbColumns_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (!_listBoxHandlersEnabled) return;
            Column column = getListEntry(e.Index).Column;
            if (_checkedColumnsList.Contains(column) && e.NewValue == CheckState.Unchecked)
                _checkedColumnsList.Remove(column);
            else if (!_checkedColumnsList.Contains(column) && e.NewValue == CheckState.Checked)
                _checkedColumnsList.Add(column);

            updateCheckAllState();

            if (CheckChanged != null)
            {
                Object tag = getListEntry(e.Index).Tag;
                bool isChecked = (e.NewValue == CheckState.Checked);
                CheckChanged(column, tag, isChecked);
            }
        }

        /// <summary>
        /// Raises ColumnSelected only for a selection of exactly one item that the control did not
        /// make itself, passing that item's column, tag and check state.
        /// </summary>
        private void handle_cklbColumns_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_listBoxHandlersEnabled) return;
            if (ColumnSelected != null && cklbColumns.SelectedIndices.Count == 1)
            {
                Column column = getListEntry(cklbColumns.SelectedIndices[0]).Column;
                Object tag = getListEntry(cklbColumns.SelectedIndices[0]).Tag;
                bool isChecked = cklbColumns.GetItemChecked(cklbColumns.SelectedIndices[0]);
                this.ColumnSelected(column, tag, isChecked);
            }
        }

        /// <summary>
        /// Applies the all checkbox's Checked value to every item with the list handlers off, so no
        /// CheckChanged is raised for each item. It then sets _checkedColumnsList to all columns or
        /// to none and raises one summary event.
        /// </summary>
        private void handle_ckbAll_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                _listBoxHandlersEnabled = false;
                bool chk = ckbAll.Checked;
                for (int index = 0; index < cklbColumns.Items.Count; index++)
                    cklbColumns.SetItemChecked(index, chk);

                if (chk)
                {
                    _checkedColumnsList.Clear();
                    for (int i = 0; i < cklbColumns.Items.Count; i++)
                        _checkedColumnsList.Add(getListEntry(i).Column);
                }
                else
                    _checkedColumnsList.Clear();

                // Change Event übergibt nach aussen nur "null" daher wird kein tag und keine Column übermittelt
                if (this.CheckChanged != null)
                    CheckChanged(null, null, chk);
            }
            catch { }
            finally
            {
                _listBoxHandlersEnabled = true;
            }

        }

        /// <summary>
        /// Records the pressed item's index and sets up a drag by centring a rectangle of the
        /// system drag size on the press point; a press on an empty list or on empty space returns
        /// early. Example: with a 4 by 4 drag size, a press at (10, 20) gives a box from (8, 18) to
        /// (12, 22).
        /// </summary>
        private void Handle_cklbColumns_MouseDown(object sender, MouseEventArgs e)
        {
            if (((CheckedListBox)sender).Items.Count == 0)
            {
                return;
            }
            _OriIndex = ((CheckedListBox)sender).IndexFromPoint(e.X, e.Y);
            if (_OriIndex < 0)
            {
                return;
            }

            ListEntry item = (ListEntry)((CheckedListBox)sender).Items[_OriIndex];

            _IndexOfItemUnderMouseToDrag = ((CheckedListBox)sender).IndexFromPoint(e.X, e.Y);
            if (_IndexOfItemUnderMouseToDrag != -1)
            {
                Size dragSize = SystemInformation.DragSize;
                _DragBoxFromMouseDown = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
            }
            else
            {
                _DragBoxFromMouseDown = Rectangle.Empty;
            }
        }

        /// <summary>
        /// Releasing the button cancels a pending drag.
        /// </summary>
        private void Handle_cklbColumns_MouseUp(object sender, MouseEventArgs e)
        {
            _DragBoxFromMouseDown = Rectangle.Empty;
        }

        /// <summary>
        /// Starts a drag once the mouse moves outside the threshold box with the left button held,
        /// passing the pressed ListEntry as the data. DoDragDrop returns when the drag ends; if the
        /// result is Move, the item above the dragged position, or the first item, is selected.
        /// </summary>
        private void Handle_cklbColumns_MouseMove(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                if (_DragBoxFromMouseDown != Rectangle.Empty && !_DragBoxFromMouseDown.Contains(e.X, e.Y))
                {
                    _ScreenOffset = SystemInformation.WorkingArea.Location;
                    DragDropEffects dropEffect = ((CheckedListBox)sender).DoDragDrop(((CheckedListBox)sender).Items[_IndexOfItemUnderMouseToDrag], DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll);
                    if (dropEffect == DragDropEffects.Move)
                    {
                        if (_IndexOfItemUnderMouseToDrag > 0)
                        {
                            ((CheckedListBox)sender).SelectedIndex = _IndexOfItemUnderMouseToDrag - 1;
                        }
                        else
                        {
                            if (((CheckedListBox)sender).Items.Count > 0)
                            {
                                ((CheckedListBox)sender).SelectedIndex = 0;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Allows Move only for ListEntry data and only if the source permits moving; it also
        /// records the index under the cursor, converting the screen coordinates in the event to
        /// client coordinates.
        /// </summary>
        private void Handle_cklbColumns_DragOver(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(ListEntry)))
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
            {
                e.Effect = DragDropEffects.Move;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
            _IndexOfItemUnderMouseToDrop = ((CheckedListBox)sender).IndexFromPoint(((CheckedListBox)sender).PointToClient(new Point(e.X, e.Y)));
        }

        /// <summary>
        /// Moves the dragged entry from _OriIndex to the drop position by inserting the same
        /// ListEntry object there, copying its check, and then removing the original. Because the
        /// insert comes before the removal, indices shift. Dropping down from 1 onto 3 inserts at
        /// 4, and removing 1 leaves the entry at 3. Dropping up from 3 onto 1 inserts at 1, which
        /// pushes the original to 4, where it is read and removed. Dropping below the last item
        /// appends the entry.
        /// </summary>
        private void Handle_cklbColumns_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ListEntry)))
            {
                ListEntry item = (ListEntry)e.Data.GetData(typeof(ListEntry));
                _NewIndex = ((CheckedListBox)sender).IndexFromPoint(((CheckedListBox)sender).PointToClient(new Point(e.X, e.Y)));
                if (_NewIndex != _OriIndex)
                {
                    if (_NewIndex > -1)
                    {
                        if (_NewIndex > _OriIndex)
                        {
                            ((CheckedListBox)sender).Items.Insert(_NewIndex + 1, item);
                            if (((CheckedListBox)sender).GetItemChecked(_OriIndex))
                            {
                                ((CheckedListBox)sender).SetItemChecked(_NewIndex + 1, true);
                            }
                            ((CheckedListBox)sender).Items.RemoveAt(_OriIndex);
                        }
                        else
                        {
                            ((CheckedListBox)sender).Items.Insert(_NewIndex, item);
                            if (((CheckedListBox)sender).GetItemChecked(_OriIndex + 1))
                            {
                                ((CheckedListBox)sender).SetItemChecked(_NewIndex, true);
                            }
                            ((CheckedListBox)sender).Items.RemoveAt(_OriIndex + 1);
                        }
                    }
                    else
                    {
                        ((CheckedListBox)sender).Items.Add(item);
                        if (((CheckedListBox)sender).GetItemChecked(_OriIndex))
                        {
                            ((CheckedListBox)sender).SetItemChecked(((CheckedListBox)sender).Items.Count - 1, true);
                        }
                        ((CheckedListBox)sender).Items.RemoveAt(_OriIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the drag as soon as the mouse position, shifted by the working-area origin taken
        /// at drag start, falls outside the parent form's desktop bounds.
        /// </summary>
        private void Handle_cklbColumns_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            CheckedListBox chkListBox = sender as CheckedListBox;
            if (chkListBox != null)
            {
                Form parentform = chkListBox.FindForm();
                if (Control.MousePosition.X - _ScreenOffset.X < parentform.DesktopBounds.Left ||
                    Control.MousePosition.X - _ScreenOffset.X > parentform.DesktopBounds.Right ||
                    Control.MousePosition.Y - _ScreenOffset.Y < parentform.DesktopBounds.Top ||
                    Control.MousePosition.Y - _ScreenOffset.Y > parentform.DesktopBounds.Bottom)
                {
                    e.Action = DragAction.Cancel;
                }
            }
        }

        /// <summary>
        /// Offers Move only when the data is present in text format; for any other data the effect
        /// is None.
        /// </summary>
        private void Handle_cklbColumns_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effect = DragDropEffects.Move;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Splits the current entries by check state, keyed by column, and rebuilds the list in
        /// layer order through InitSortedByLayer, so checked columns come first and tags are kept.
        /// Example: layer A, B, C, D shown as D checked, B, A checked, C becomes A and D checked,
        /// followed by B and C.
        /// </summary>
        private void Handle_btnSort_Click(object sender, EventArgs e)
        {
            Dictionary<Column, ListEntry> columnCheckedDict = new Dictionary<Column, ListEntry>();
            Dictionary<Column, ListEntry> columnOtherDict = new Dictionary<Column, ListEntry>();
            foreach(ListEntry entry in cklbColumns.Items)
            {
                if(cklbColumns.CheckedItems.Contains(entry)) columnCheckedDict.Add(entry.Column, entry);
                else columnOtherDict.Add(entry.Column, entry);
            }
            
            this.InitSortedByLayer(_Layer, columnCheckedDict, columnOtherDict);
        }

        /// <summary>
        /// Disposing the designer container also disposes the tooltip, which was created in that
        /// container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the child controls; layout and text come from the control's resources, and
        /// checking on a single click, dropping, and every mouse and drag handler are set up here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnSelectorControl));
            this.cklbColumns = new CheckedListBox();
            this.btnUp = new Button();
            this.btnDown = new Button();
            this.btnUpAll = new Button();
            this.toolTip1 = new ToolTip(this.components);
            this.ckbAll = new CheckBox();
            this.btnSortLayer = new Button();
            this.SuspendLayout();
            // 
            // cklbColumns
            // 
            this.cklbColumns.AllowDrop = true;
            resources.ApplyResources(this.cklbColumns, "cklbColumns");
            this.cklbColumns.CheckOnClick = true;
            this.cklbColumns.FormattingEnabled = true;
            this.cklbColumns.Name = "cklbColumns";
            this.cklbColumns.DragDrop += new DragEventHandler(this.Handle_cklbColumns_DragDrop);
            this.cklbColumns.DragEnter += new DragEventHandler(this.Handle_cklbColumns_DragEnter);
            this.cklbColumns.DragOver += new DragEventHandler(this.Handle_cklbColumns_DragOver);
            this.cklbColumns.QueryContinueDrag += new QueryContinueDragEventHandler(this.Handle_cklbColumns_QueryContinueDrag);
            this.cklbColumns.MouseDown += new MouseEventHandler(this.Handle_cklbColumns_MouseDown);
            this.cklbColumns.MouseMove += new MouseEventHandler(this.Handle_cklbColumns_MouseMove);
            this.cklbColumns.MouseUp += new MouseEventHandler(this.Handle_cklbColumns_MouseUp);
            // 
            // btnUp
            // 
            resources.ApplyResources(this.btnUp, "btnUp");
            this.btnUp.FlatAppearance.BorderSize = 0;
            this.btnUp.Image = IconResources.navigate_up;
            this.btnUp.Name = "btnUp";
            this.btnUp.UseVisualStyleBackColor = true;
            // 
            // btnDown
            // 
            resources.ApplyResources(this.btnDown, "btnDown");
            this.btnDown.FlatAppearance.BorderSize = 0;
            this.btnDown.Image = IconResources.navigate_down;
            this.btnDown.Name = "btnDown";
            this.btnDown.UseVisualStyleBackColor = true;
            // 
            // btnUpAll
            // 
            resources.ApplyResources(this.btnUpAll, "btnUpAll");
            this.btnUpAll.FlatAppearance.BorderSize = 0;
            this.btnUpAll.Image = IconResources.navigate_up2;
            this.btnUpAll.Name = "btnUpAll";
            this.btnUpAll.UseVisualStyleBackColor = true;
            // 
            // ckbAll
            // 
            resources.ApplyResources(this.ckbAll, "ckbAll");
            this.ckbAll.Name = "ckbAll";
            this.ckbAll.UseVisualStyleBackColor = true;
            // 
            // btnSortLayer
            // 
            resources.ApplyResources(this.btnSortLayer, "btnSortLayer");
            this.btnSortLayer.FlatAppearance.BorderSize = 0;
            this.btnSortLayer.Image = IconResources.LayerTypeAll_16;
            this.btnSortLayer.Name = "btnSortLayer";
            this.btnSortLayer.UseVisualStyleBackColor = true;
            this.btnSortLayer.Click += new EventHandler(this.Handle_btnSort_Click);
            // 
            // ColumnSelectorControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.btnSortLayer);
            this.Controls.Add(this.ckbAll);
            this.Controls.Add(this.btnUpAll);
            this.Controls.Add(this.btnDown);
            this.Controls.Add(this.btnUp);
            this.Controls.Add(this.cklbColumns);
            this.Name = "ColumnSelectorControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
