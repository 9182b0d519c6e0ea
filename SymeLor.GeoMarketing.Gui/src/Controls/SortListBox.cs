using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Controls
{
    /// <summary>
    /// A list of sort columns (SortItem rows): each row shows its text and, at the right edge, an
    /// icon for its direction; a click on the icon turns the direction round.
    /// </summary>
    internal class SortListBox : ListBox
    {
        /// <summary>
        /// SortItem rows are drawn with the direction icon in a 16-pixel column at the right; the
        /// text is clipped short of it. Other items use the default drawing.
        /// </summary>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (e.Index < 0 || e.Index >= Items.Count || !(Items[e.Index] is SortItem))
            {
                base.OnDrawItem(e);
                return;
            }
            SortItem item = (SortItem)Items[e.Index];
            bool selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
            using (SolidBrush back = new SolidBrush(selected ? SystemColors.Highlight : BackColor))
                e.Graphics.FillRectangle(back, new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 18, e.Bounds.Height));
            using (SolidBrush back = new SolidBrush(BackColor))
                e.Graphics.FillRectangle(back, new Rectangle(e.Bounds.Right - 18, e.Bounds.Y, 18, e.Bounds.Height));
            using (SolidBrush text = new SolidBrush(selected ? SystemColors.HighlightText : ForeColor))
                e.Graphics.DrawString(item.ToString(), Font, text, new RectangleF(e.Bounds.X + 2, e.Bounds.Y, e.Bounds.Width - 20, e.Bounds.Height));
            e.Graphics.DrawImageUnscaled(item.Ascending ? IconResources.sort_az_descending_16 : IconResources.sort_az_descending2_16,
                new Point(e.Bounds.Right - 16, e.Bounds.Top));
        }

        /// <summary>
        /// A release in the icon column of a SortItem row turns its direction round; any other
        /// release goes to the base class.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            int index = IndexFromPoint(e.Location);
            if (index >= 0 && index < Items.Count && Items[index] is SortItem)
            {
                Rectangle bounds = GetItemRectangle(index);
                if (e.X > bounds.Right - 16 && e.X < bounds.Right)
                {
                    ((SortItem)Items[index]).Ascending = !((SortItem)Items[index]).Ascending;
                    Invalidate(bounds);
                    return;
                }
            }
            base.OnMouseUp(e);
        }
    }
}
