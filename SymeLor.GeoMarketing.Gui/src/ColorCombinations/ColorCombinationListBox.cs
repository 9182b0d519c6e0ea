/*
 * A list box of every palette member, ramps and combinations alike, each drawn by a
 * ColorCombinationListEntry at the default color count. Callers add, update and remove entries,
 * which the control owns and disposes, and each change to an entry or to the row height is
 * followed by a forced remeasure. Double-clicking a color combination reports which of its colors
 * was hit.
 */
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.ColorCombinations
{
	internal class ColorCombinationListBox
		: ListBox
		, IColorCombinationDisplayParams
	{
		/*
		*	EVENTS
		*/
		public event ColorCombinationDoubleClickEventHandler ColorCombinationDoubleClick;

		/// <summary>
		/// Filled from the palette's default only when GuiManager exists; the limit properties
		/// report the same count, so no limit ever applies.
		/// </summary>
		private int _defNumberOfColors = 0;
		public int DefaultNumberOfColors { get { return _defNumberOfColors; } }
		public int LimitedNumberOfColors { get { return _defNumberOfColors; } }
		public bool UseLimitedNumberOfColors { get { return false; } }

		private bool _onDrawItemLocked = false;

		/// <summary>
		/// This list has no command rows, so every entry is enabled.
		/// </summary>
		public bool IsEntryEnabled(ColorCombinationListEntry entry)
		{
			return true;
		}

		public ColorCombinationListBox()
		{
			this.DrawMode = DrawMode.OwnerDrawVariable;
			this.DoubleBuffered = true;
			this.ItemHeight = 24;

			if (GuiManager.Instance != null)
			{
				_defNumberOfColors = ColorCombinationPalette.DefaultCountForColorRampDisplay;
				initFromPalette();
			}
		}

		public void UpdateSelectedItem(object newItem)
		{
			if (this.SelectedIndex == -1)
				return;

			// Restoring the saved top row keeps the view from moving after the remeasure.
			int topIndex = this.TopIndex;
			this.SuspendLayout();
			((ColorCombinationListEntry)(this.Items[this.SelectedIndex])).Update(newItem);
			forceMeasureItem();
			this.TopIndex = topIndex;
			this.ResumeLayout();
		}

		public int AddItem(object item)
		{
			return this.Items.Add(new ColorCombinationListEntry(item, this, this.ItemHeight));
		}

		/// <summary>
		/// Selects the row above the removed one, or row 0 when the first row was removed. Example:
		/// removing index 3 selects 2. The entry is disposed before removal because the list owns
		/// it.
		/// </summary>
		public void RemoveSelectedItem()
		{
			ColorCombinationListEntry entry = SelectedItem;
			if (entry != null)
			{
				int newSelectedIndex = this.SelectedIndex - 1;
				entry.Dispose();
				this.Items.Remove(entry);
				if (newSelectedIndex >= 0 && newSelectedIndex < this.Items.Count)
					this.SelectedIndex = newSelectedIndex;
				else
				{
					if (this.Items.Count > 0)
						this.SelectedIndex = 0;
				}
			}
		}

		public new ColorCombinationListEntry SelectedItem { get { return (ColorCombinationListEntry)(base.SelectedItem); } }

		public new int ItemHeight
		{
			get
			{
				return base.ItemHeight;
			}
			set
			{
				base.ItemHeight = value;
				foreach (ColorCombinationListEntry entry in this.Items)
					entry.RecalcItemRowHeight(value);

				forceMeasureItem();
			}
		}

		private void forceMeasureItem()
		{
			this._onDrawItemLocked = true;
			this.DrawMode = DrawMode.OwnerDrawFixed;
			this.DrawMode = DrawMode.OwnerDrawVariable;
			this._onDrawItemLocked = false;
			// Mono paints the list while DrawMode changes, when the items are not drawn: the list is
			// painted again with the new heights.
			this.Invalidate();
		}

		/*
		 *	INITIALIZATION
		*/
		private void initFromPalette()
		{
			// There is no mode filter and no fallback entry, so an empty palette gives an empty
			// list.
			ColorCombinationPalette palette = PaletteManager.GetManager().ColorCombinationPalette;
			if (palette == null)
				return;

			this.Items.Clear();
			ColorCombinationListEntry[] itemList = new ColorCombinationListEntry[palette.Count];
			for (int i = 0; i < palette.Count; i++)
				itemList[i] = new ColorCombinationListEntry(palette[i], this, this.ItemHeight);

			this.Items.AddRange(itemList);
		}

		/*
		 *	CLEANUP
		*/
		protected override void Dispose(bool disposing)
		{
			if (this.IsDisposed)
				return;

			// Each entry is disposed before the base control.
			foreach (ColorCombinationListEntry entry in this.Items)
				entry.Dispose();

			base.Dispose(disposing);
		}

		/*
		 *	OVERRIDES
		*/
		protected override void OnMeasureItem(MeasureItemEventArgs e)
		{
			if (e.Index >= 0 && e.Index < this.Items.Count)
				e.ItemHeight = ((ColorCombinationListEntry)(this.Items[e.Index])).GetItemHeight();
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			if (this.DesignMode || this._onDrawItemLocked)
			{
				base.OnDrawItem(e);
				return;
			}

			e.DrawBackground();

			if (e.Index == -1)
				return;

			((ColorCombinationListEntry)(this.Items[e.Index])).DrawTo(e);
		}

		protected override void OnDoubleClick(System.EventArgs e)
		{
			base.OnDoubleClick(e);

			// Only combinations report a hit; ramps and an empty selection end here.
			if (this.SelectedIndex == -1 ||
				!(this.SelectedItem.ColorCombi is RgColorCombination))
				return;

			Point p = this.PointToClient(Control.MousePosition);
			Rectangle rect = GetItemRectangle(this.SelectedIndex);

			// The cursor, in client coordinates, is tested against the selected row's rectangle;
			// -1 means no color was hit.
			int index = this.SelectedItem.GetIndexOfColorCombinationEntryAt(p, rect);

			if (index != -1 && ColorCombinationDoubleClick != null)
				ColorCombinationDoubleClick(new ColorCombinationDoubleClickEventArgs((RgColorCombination)(this.SelectedItem.ColorCombi), index));
		}
	}
}
