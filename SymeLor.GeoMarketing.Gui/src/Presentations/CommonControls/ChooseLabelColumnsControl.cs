/*
 * Lets the user build an ordered subset of columns by moving items between an available list and a
 * selected list. Each item holds a column's name, key and original position, and the same
 * ListViewItem moves between the lists through the buttons or double clicks. The selected list can
 * be reordered one item at a time. AvailableColumns must be set before SelectedColumnKeys, because
 * the key setter can only move items already in the available list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
	internal partial class ChooseLabelColumnsControl : UserControl
	{
		public ChooseLabelColumnsControl()
		{
			InitializeComponent();
			this.btnAddSelected.Click += new EventHandler(btnAddSelected_Click);
			this.btnRemoveSelected.Click += new EventHandler(btnRemoveSelected_Click);

			this.lvAvailable.DoubleClick += new EventHandler(lvAvailable_DoubleClick);
			this.lvSelected.DoubleClick += new EventHandler(lvSelected_DoubleClick);
			// Subitem 2 holds each item's position in the array given to AvailableColumns.
			lvAvailable.ListViewItemSorter = new ListViewItemComparer(2);
		}


		public Column[] AvailableColumns
		{
			set
			{
				// Items are appended without clearing the list, so a second assignment adds them
				// again.
				for (int i = 0; i < value.Length; i++)
				{
					// Subitem 0 is the displayed name, subitem 1 the key read back by
					// SelectedColumnKeys, and subitem 2 the array index as text.
					lvAvailable.Items.Add(new ListViewItem(new string[] { value[i].Name, value[i].Key, i.ToString() }));
				}
				this.resizeColumns();
			}
		}


		public string[] SelectedColumnKeys
		{
			get
			{
				if (lvSelected.Items.Count == 0)
				{
					return new string[0];
				}

				// Keys come back in the displayed order of the selected list, so changes made with
				// the up and down buttons are kept.
				string[] keys = new string[lvSelected.Items.Count];
				for (int i = 0; i < lvSelected.Items.Count; i++)
				{
					keys[i] = lvSelected.Items[i].SubItems[1].Text;
				}

				return keys;
			}
			set
			{
				// A null array leaves both lists as they are.
				if (value == null)
				{
					return;
				}

				for (int i = 0; i < value.Length; i++)
				{
					string key = value[i];
					// Only the first matching item is moved. Keys with no match are skipped, and a
					// repeated key finds nothing more to move because its item has already left
					// the available list.
					for (int c = 0; c < lvAvailable.Items.Count; c++)
					{
						if (lvAvailable.Items[c].SubItems[1].Text == key)
						{
							ListViewItem lvi = lvAvailable.Items[c];
							lvAvailable.Items.Remove(lvi);
							lvSelected.Items.Add(lvi);
							break;
						}
					}
				}
			}
		}


		private void btnAddSelected_Click(object sender, EventArgs e)
		{
			try
			{
				foreach (ListViewItem lvi in this.lvAvailable.SelectedItems)
				{
					this.lvAvailable.Items.Remove(lvi);
					this.lvSelected.Items.Add(lvi);
				}
				this.resizeColumns();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}


		private void btnRemoveSelected_Click(object sender, EventArgs e)
		{
			try
			{
				foreach (ListViewItem lvi in this.lvSelected.SelectedItems)
				{
					this.lvSelected.Items.Remove(lvi);
					this.lvAvailable.Items.Add(lvi);
				}
				this.resizeColumns();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}


		private void lvAvailable_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				if (lvAvailable.SelectedItems.Count > 0)
				{
					foreach (ListViewItem lvi in this.lvAvailable.SelectedItems)
					{
						this.lvAvailable.Items.Remove(lvi);
						this.lvSelected.Items.Add(lvi);
					}
					this.resizeColumns();
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}


		private void lvSelected_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				if (lvSelected.SelectedItems.Count > 0)
				{
					foreach (ListViewItem lvi in this.lvSelected.SelectedItems)
					{
						this.lvSelected.Items.Remove(lvi);
						this.lvAvailable.Items.Add(lvi);
					}
					this.resizeColumns();
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}


		private void resizeColumns()
		{
			if (this.lvAvailable.Items.Count > 8)
			{
				// With more than 8 items the list is treated as scrolling, so the scroll bar width
				// is also taken off. For example, a width of 200, a scroll bar of 17 and a border
				// of 1 give 181 instead of 198.
				this.lvAvailable.Columns[0].Width = this.lvAvailable.Width - SystemInformation.VerticalScrollBarWidth - 2 * SystemInformation.BorderSize.Width;
			}
			else
			{
				this.lvAvailable.Columns[0].Width = this.lvAvailable.Width - 2 * SystemInformation.BorderSize.Width;
			}
			if (this.lvSelected.Items.Count > 8)
			{
				this.lvSelected.Columns[0].Width = this.lvSelected.Width - SystemInformation.VerticalScrollBarWidth - 2 * SystemInformation.BorderSize.Width;
			}
			else
			{
				this.lvSelected.Columns[0].Width = this.lvSelected.Width - 2 * SystemInformation.BorderSize.Width;
			}
		}

		private void btnUp_Click(object sender, EventArgs e)
		{
			try
			{
				// Moving only works when exactly one item is selected.
				if (lvSelected.SelectedIndices.Count == 0 || lvSelected.SelectedIndices.Count > 1)
				{
					return;
				}
				int pos = lvSelected.SelectedIndices[0];
				// The first item cannot go higher. For example, the item at position 3 is removed
				// and reinserted at 2.
				if (pos > 0)
				{
					ListViewItem item = lvSelected.Items[pos];
					lvSelected.Items.RemoveAt(pos);
					lvSelected.Items.Insert(pos - 1, item);
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void btnDown_Click(object sender, EventArgs e)
		{
			try
			{
				if (lvSelected.SelectedIndices.Count == 0 || lvSelected.SelectedIndices.Count > 1)
				{
					return;
				}
				int pos = lvSelected.SelectedIndices[0];
				// The last item cannot go lower.
				if (pos < lvSelected.Items.Count - 1)
				{
					ListViewItem item = lvSelected.Items[pos];
					lvSelected.Items.RemoveAt(pos);
					lvSelected.Items.Insert(pos + 1, item);
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
