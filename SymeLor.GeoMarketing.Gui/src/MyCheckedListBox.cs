using System;
using System.Windows.Forms;
using System.Drawing;


namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// A Checkbox listbox that shows an ascending/descending icon in the correct box.
    /// </summary>
    public class MyCheckedListBox : CheckedListBox
    {
        /// <summary>
        /// Only SortItem rows are drawn here: checkbox at the left, text 16 pixels in, and a
        /// 16-pixel sort icon at the right edge. All other items use the default drawing.
        /// </summary>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (e.Index >= 0 && e.Index < Items.Count && Items[e.Index] is SortItem)
            {
                System.Windows.Forms.VisualStyles.CheckBoxState state = System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal;
                if (GetItemChecked(e.Index))
                {
                    state = System.Windows.Forms.VisualStyles.CheckBoxState.CheckedNormal;
                }

                // clear the old content
                e.Graphics.SetClip(new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height));
                // This clears the whole row, icon column included, so an icon left over from a
                // checked state disappears. The later clears only reach the narrower clip.
                e.Graphics.Clear(this.BackColor);

                // set clipping
                e.Graphics.SetClip(new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 18, e.Bounds.Height));

                // draw content
                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    // Clear fills only the current clip, so the highlight stops 18 pixels short of
                    // the right edge and leaves the icon column in the back colour.
                    e.Graphics.Clear(SystemColors.Highlight);

                    CheckBoxRenderer.DrawCheckBox(e.Graphics, e.Bounds.Location, state);
                    // The text rectangle keeps the full row width. The clip set above is what
                    // keeps the text out of the icon column.
                    e.Graphics.DrawString(((SortItem)Items[e.Index]).ToString(),
                        this.Font,
                        SystemBrushes.HighlightText,
                        new Rectangle(e.Bounds.X + 16, e.Bounds.Y,
                        e.Bounds.Width, e.Bounds.Height));
                }
                else
                {
                    e.Graphics.Clear(BackColor);
                    CheckBoxRenderer.DrawCheckBox(e.Graphics, e.Bounds.Location, state);
                    using (SolidBrush foreBrush = new SolidBrush(this.ForeColor))
                    e.Graphics.DrawString(((SortItem)Items[e.Index]).ToString(),
                        this.Font,
                        foreBrush,
                        new Rectangle(e.Bounds.X + 16, e.Bounds.Y,
                        e.Bounds.Width, e.Bounds.Height));
                }

                // unset clipping
                e.Graphics.ResetClip();

                // draw Icon
                if (GetItemChecked(e.Index))
                {
                    // The icon appears only while the row is checked. Ascending chooses which of
                    // the two images is shown.
                    if (((SortItem)Items[e.Index]).Ascending)
                        e.Graphics.DrawImageUnscaled(IconResources.sort_az_descending_16, new Point(e.Bounds.Right - 16, e.Bounds.Top));
                    else
                        e.Graphics.DrawImageUnscaled(IconResources.sort_az_descending2_16, new Point(e.Bounds.Right - 16, e.Bounds.Top));
                }
            }
            else
                base.OnDrawItem(e);
        }

        /// <summary>
        /// A release inside the icon column of a SortItem row is handled here, and base.OnMouseUp
        /// is then skipped. Any other release goes to the base class.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            int index = this.IndexFromPoint(e.Location);
            if (index >= 0 && index < Items.Count)
            {
                Rectangle bounds = this.GetItemRectangle(index);
                // Both bounds are exclusive. With bounds.Right = 200, only X from 185 to 199
                // counts, and a release on the row's top edge does not.
                if (e.X > bounds.Right - 16 && e.X < bounds.Right
                     && e.Y > bounds.Top && e.Y < bounds.Bottom)
                {
                    if(Items[index] is SortItem)
                    {
                        ((SortItem)Items[index]).Ascending = !((SortItem)Items[index]).Ascending;
                        Invalidate(bounds);
                        // Each icon-area click flips both the direction and the check state.
                        // Clicking an unchecked row therefore checks it and reverses its
                        // direction. Two clicks restore the original pair.
                        SetItemChecked(index, !GetItemChecked(index));
                        return;
                    }
                }
            }

            base.OnMouseUp(e);
        }
    }

    /// <summary>
    /// Some Objects cannot be put directly into a Listbox. Since CheckedListBox also inherites ListBox this also affects Checklistbox.
    /// For some reason, e.g. if one is using DataContext then the items have to be DeclaringTypes, and somtimes one want to access
    /// the Object via the index. In these cases use the CheckedListBoxObjectWrapper
    /// </summary>
    public class CheckedListBoxObjectWrapper
    {
        /// <summary>
        /// The instance of the c# Object that is passes to the Checklistbox directly or by a databinding source.
        /// </summary>
        public Object Object { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="myObject">
        /// The c# Object that should be wrapped.
        /// </param>
        public CheckedListBoxObjectWrapper(Object myObject)
        {
            this.Object = myObject;
        }
    }

    /// <summary>
    /// A simple item that helps to store and sort
    /// </summary>
    class SortItem
    {
        public object SortObject { get; set; }
        public bool Ascending { get; set; }

        public override string ToString()
        {
            // SortObject must be non-null, because this text is what the list draws and what the
            // owner-draw code calls.
            return SortObject.ToString();
        }

        public SortItem(object o, bool ascending)
        {
            SortObject = o;
            Ascending = ascending;
        }
    }
}
