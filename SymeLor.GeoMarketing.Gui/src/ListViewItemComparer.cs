/*
 * Orders ListView items by the integer value of one sub-item column, the first column by default;
 * each compared text must parse as an int, or int.Parse throws.
 */
using System.Collections;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
	internal class ListViewItemComparer : IComparer
	{
		private int col;

		public ListViewItemComparer() {
			col=0;
		}

		public ListViewItemComparer(int column) {
			col=column;
		}

		public int Compare(object x, object y) {
			int x_ = int.Parse(((ListViewItem)x).SubItems[col].Text);
			int y_ = int.Parse(((ListViewItem)y).SubItems[col].Text);
			return (x_ - y_);
        }
    }
}
