/*
 * A drop-down of the palette's color ramps and color combinations, each drawn by a
 * ColorCombinationListEntry, followed by command rows for adding to the palette and for managing.
 * A value that matches no list item is kept as a copy in _selectedObject, with its own entry drawn
 * in the edit area while no list index is selected. initItems rebuilds the list on construction,
 * on mode changes and whenever the palette raises Changed, and the callers that capture the
 * selection first reapply it through SelectedObject. Reverse and transparency commands, from a
 * right-click menu or from callers, replace the selection with a modified copy and raise an event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.ColorCombinations
{
	internal class ColorCombinationComboBox
		: ComboBox
		, IColorCombinationDisplayParams
	{
		/// <summary>
		/// Chooses which palette members initFromPalette lists; the command rows are appended in
		/// every mode.
		/// </summary>
		public enum ListMode
		{
			OnlyColorRamps,
			OnlyColorCombinations,
			All
		}

		/// <summary>
		/// Refreshed from the palette's default display count on each initItems and used whenever
		/// no limit is set.
		/// </summary>
		private int _defNumberOfColors = 0;
		/// <summary>
		/// -1 means no limit; any value of zero or more is shown and returned instead of the
		/// default count.
		/// </summary>
		private int _limitedNumberOfColors = -1;
		/// <summary>
		/// Set only while forceMeasureItem toggles DrawMode, so OnDrawItem falls back to base
		/// drawing meanwhile.
		/// </summary>
		private bool _onDrawItemLocked = false;
		/// <summary>
		/// Indices of the command rows, compared with SelectedIndex when a selection is committed;
		/// -1 when the row is absent.
		/// </summary>
		private int _indexOfManageEntry = -1;
		private int _indexOfAddToPaletteEntry = -1;
		/// <summary>
		/// Captured when the list opens and restored after a command row is chosen.
		/// </summary>
		private object _selectedObjectBeforeDropDown = null;
		/// <summary>
		/// Copy of a selected value that matches no list item; null while the selection is a list
		/// index.
		/// </summary>
		private object _selectedObject = null;
		/// <summary>
		/// Draws _selectedObject in the edit area; this control owns it and disposes it on replace,
		/// reset and Dispose.
		/// </summary>
		private ColorCombinationListEntry _entryForSelectedObject = null;
		private bool _addToPaletteEntryAvailable = true;
		private ListMode _listMode = ListMode.All;
		private ContextMenu _contextMenu;

		/// <summary>
		/// Ids of the two string entries appended after the palette items.
		/// </summary>
		private const int ENTRY_ID_MANAGE = 1;
		private const int ENTRY_ID_ADD_TO_PALETTE = 2;

		public event EventHandler SelectedColorsReverted;
		public event EventHandler TransparencyChanged;

		public int DefaultNumberOfColors { get { return _defNumberOfColors; } }
		public int LimitedNumberOfColors { get { return _limitedNumberOfColors; } }
		public bool UseLimitedNumberOfColors { get { return _limitedNumberOfColors >= 0; } }

		/// <summary>
		/// Only the add-to-palette row is ever disabled, and only while no detached object exists
		/// to add.
		/// </summary>
		public bool IsEntryEnabled(ColorCombinationListEntry entry)
		{
			return !entry.IsStringEntry || entry.Id != ENTRY_ID_ADD_TO_PALETTE || this.SelectedObject != null;
		}

		public ColorCombinationComboBox()
		{
			InitializeComponent();

			// Without a GuiManager instance the control skips owner drawing, event wiring, the
			// palette subscription and item loading.
			if (GuiManager.Instance == null)
				return;

			this.DrawMode = DrawMode.OwnerDrawVariable;
			this.DoubleBuffered = true;
			this.DropDownStyle = ComboBoxStyle.DropDownList;
			this.ItemHeight = 15;
			this.DropDown += handle_ComboBox_DropDown;
			this.SelectionChangeCommitted += handle_ComboBox_SelectionChangeCommitted;
			this.MouseUp += handle_ComboBox_MouseUp;

			// Removed in Dispose under the same GuiManager check.
			PaletteManager.GetManager().ColorCombinationPalette.Changed += handle_ColorCombinationPalette_Changed;

			initItems();
			initContextMenu();
		}

		public RgBrush[] GetSelectedBrushes()
		{
			int count = this.UseLimitedNumberOfColors ? _limitedNumberOfColors : _defNumberOfColors;
			return GetSelectedBrushes(count);
		}

		/// <summary>
		/// Uses the selected list entry; with no list index it uses the detached object's entry, or
		/// failing that the first list item. Returns null when none applies or the object is
		/// neither a ramp nor a combination.
		/// </summary>
		public RgBrush[] GetSelectedBrushes(int count)
		{
			RgBrush[] brushes = null;
			if (this.SelectedItem == null)
			{
				if (_selectedObject != null)
				{
					// The type is tested on _selectedObject, but the brushes come from its entry,
					// which the SelectedObject setter builds from that same object.
					if (_selectedObject is RgColorRamp)
						return ((RgColorRamp)_entryForSelectedObject.ColorCombi).GetBrushes(count);
					else if (_selectedObject is RgColorCombination)
						return ((RgColorCombination)_entryForSelectedObject.ColorCombi).GetBrushes(count);
				}
				else if (this.Items.Count > 0)
				{
					ColorCombinationListEntry entry = (ColorCombinationListEntry)this.Items[0];
					if (entry.ColorCombi is RgColorRamp)
						return ((RgColorRamp)entry.ColorCombi).GetBrushes(count);
					else if (entry.ColorCombi is RgColorCombination)
						return ((RgColorCombination)entry.ColorCombi).GetBrushes(count);
				}

				return null;
			}
			
			if (this.SelectedItem.ColorCombi is RgColorRamp)
				brushes = ((RgColorRamp)this.SelectedItem.ColorCombi).GetBrushes(count);
			else if (this.SelectedItem.ColorCombi is RgColorCombination)
				brushes = ((RgColorCombination)this.SelectedItem.ColorCombi).GetBrushes(count);
			
			return brushes;
		}

		/// <summary>
		/// Falls back to a red-to-blue ramp when the list is empty or its first item is of another
		/// kind.
		/// </summary>
		public RgBrush[] GetDefaultBrushes(int count)
		{
			if (this.Items.Count > 0)
			{
				ColorCombinationListEntry entry = (ColorCombinationListEntry)this.Items[0];
				if (entry.ColorCombi is RgColorRamp)
					return ((RgColorRamp)entry.ColorCombi).GetBrushes(count);
				else if (entry.ColorCombi is RgColorCombination)
					return ((RgColorCombination)entry.ColorCombi).GetBrushes(count);
			}

			return RgColorRamp.CreateDefaultBrushRamp(Color.Red, Color.Blue, count, true);
		}

		/// <summary>
		/// Keys still present keep their brush, brushes of vanished keys go in order to new keys,
		/// and only then does a new key take the brush at its own position. Example: old keys A,B,C
		/// with a,b,c and new keys B,D,E,F give b, a, c and actualBrushes[3].
		/// </summary>
		public RgBrush[] GetUpdatedBrushes(string[] keysOfSelected, string[] newKeys)
		{
			RgBrush[] brushes = new RgBrush[newKeys.Length];

			RgBrush[] selectedBrushes = GetSelectedBrushes();
			RgBrush[] actualBrushes = GetSelectedBrushes(newKeys.Length);
			// selectedBrushes is indexed by position in keysOfSelected; a null result or a null
			// first brush switches to default brushes sized to each key list.
			if (selectedBrushes == null || selectedBrushes.Length > 0 && selectedBrushes[0] == null)
				selectedBrushes = GetDefaultBrushes(keysOfSelected.Length);

			if (actualBrushes == null || actualBrushes.Length > 0 && actualBrushes[0] == null)
				actualBrushes = GetDefaultBrushes(newKeys.Length);

			System.Collections.Generic.List<RgBrush> excessBrushes = new System.Collections.Generic.List<RgBrush>();

			for (int i = 0; i < keysOfSelected.Length; i++)
			{
				bool found = false;
				for (int j = 0; j < newKeys.Length; j++)
				{
					// The == operator on strings compares values, so equal keys match even if they
					// are distinct instances.
					if (keysOfSelected[i] == newKeys[j])
					{
						found = true;
						break;
					}
				}
				if (!found)
					excessBrushes.Add(selectedBrushes[i]);
			}

			for (int i = 0; i < newKeys.Length; i++)
			{
				bool found = false;
				int index = -1;
				for (int j = 0; j < keysOfSelected.Length; j++)
				{
					if (newKeys[i] == keysOfSelected[j])
					{
						found = true;
						index = j;
						break;
					}
				}
				if (found)
					brushes[i] = selectedBrushes[index];
				else if (excessBrushes.Count > 0)
				{
					brushes[i] = excessBrushes[0];
					excessBrushes.RemoveAt(0);
				}
				else
					brushes[i] = actualBrushes[i];
			}
			return brushes;
		}

		private void InitializeComponent()
		{
		}

		public new ColorCombinationListEntry SelectedItem
		{
			get
			{
				return (ColorCombinationListEntry)((ComboBox)this).SelectedItem;
			}
			set
			{
				if (value == null || value != null)
					((ComboBox)this).SelectedItem = value;
				else
					throw new Exception("Invalid type");
			}
		}

		/// <summary>
		/// A valid index drops the detached object so the list item becomes the selection; -1
		/// leaves the detached object in place.
		/// </summary>
		public new int SelectedIndex
		{
			get
			{
				return ((ComboBox)this).SelectedIndex;
			}
			set
			{
				if (value >= 0 && value < this.Items.Count)
					resetSelectedObject();

				((ComboBox)this).SelectedIndex = value;
			}
		}

		/// <summary>
		/// Entries derive their row height from the base height, so each one, the detached entry
		/// included, is recalculated before the forced remeasure.
		/// </summary>
		public new int ItemHeight
		{
			get
			{
				return ((ComboBox)this).ItemHeight;
			}
			set
			{
				((ComboBox)this).ItemHeight = value;
				foreach (ColorCombinationListEntry entry in this.Items)
					entry.RecalcItemRowHeight(value);

				if (_entryForSelectedObject != null)
					_entryForSelectedObject.RecalcItemRowHeight(value);

				forceMeasureItem();
			}
		}

		/// <summary>
		/// Every entry, the detached one included, is told the count changed before rows are
		/// remeasured; nothing happens if the count is unchanged.
		/// </summary>
		public void SetDisplayColorCount(int count)
		{
			if (_limitedNumberOfColors != count)
			{
				_limitedNumberOfColors = count;

				foreach (ColorCombinationListEntry entry in this.Items)
					entry.NumberOfColorsChanged();

				if (_entryForSelectedObject != null)
					_entryForSelectedObject.NumberOfColorsChanged();

				forceMeasureItem();
			}
		}

		/// <summary>
		/// Reading returns the effective count, but writing sets the limit, so writing a negative
		/// value makes later reads return the default count.
		/// </summary>
		public int DisplayColorCount
		{
			get
			{
				return this.UseLimitedNumberOfColors ? _limitedNumberOfColors : _defNumberOfColors;
			}
			set
			{
				if (_limitedNumberOfColors != value)
				{
					_limitedNumberOfColors = value;

					foreach (ColorCombinationListEntry entry in this.Items)
						entry.NumberOfColorsChanged();

					if (_entryForSelectedObject != null)
						_entryForSelectedObject.NumberOfColorsChanged();
					
					forceMeasureItem();
				}
			}
		}
		
		/// <summary>
		/// Setting null clears the detached object. A value equal to a list item selects that item;
		/// otherwise a copy becomes the detached object, a brush array is wrapped in a new
		/// combination, and the list index is cleared so the edit area draws the new entry.
		/// </summary>
		public object SelectedObject
		{
			get { return _selectedObject; }
			set
			{
				if (value == null)
				{
					resetSelectedObject();
					return;
				}

				int index = findItem(value);
				if (index == -1)
				{
					if (value is RgColorRamp)
						_selectedObject = ((RgColorRamp)value).CreateCopy();
					else if (value is RgColorCombination)
						_selectedObject = ((RgColorCombination)value).CreateCopy();
					else if (value is RgBrush[])
						_selectedObject = new RgColorCombination((RgBrush[])value);

					// The old entry is disposed only after the new one has been built.
					ColorCombinationListEntry previousEntry = _entryForSelectedObject;
					_entryForSelectedObject = new ColorCombinationListEntry(_selectedObject, this, this.ItemHeight);
					if (previousEntry != null)
						previousEntry.Dispose();

					base.SelectedIndex = -1;
					this.Refresh();
				}
				else
				{
					resetSelectedObject();
					this.SelectedIndex = index;
				}
			}
		}

		/// <summary>
		/// The detached object takes precedence over the list selection, the same order the brush,
		/// reverse and transparency methods use.
		/// </summary>
		public object GetSelectedColorCombi()
		{
			if (_selectedObject != null)
				return _selectedObject;
			else if (this.SelectedItem != null)
				return this.SelectedItem.ColorCombi;

			return null;
		}

		/// <summary>
		/// Combinations are reversed over the displayed color count. Assigning through
		/// SelectedObject selects a matching list item if one exists; with no selection at all
		/// colorCombi stays null, the detached object is cleared, and the event is still raised.
		/// </summary>
		public void ReverseSelection()
		{
			object colorCombi = null;
			if (_selectedObject != null)
			{
				if (_selectedObject is RgColorRamp)
					colorCombi = ((RgColorRamp)_selectedObject).CreateRevertedCopy();
				else if (_selectedObject is RgColorCombination)
					colorCombi = ((RgColorCombination)_selectedObject).CreateRevertedCopy(DisplayColorCount);
			}
			else if (this.SelectedItem != null)
			{
				if (this.SelectedItem.ColorCombi is RgColorRamp)
					colorCombi = ((RgColorRamp)this.SelectedItem.ColorCombi).CreateRevertedCopy();
				else if (this.SelectedItem.ColorCombi is RgColorCombination)
					colorCombi = ((RgColorCombination)this.SelectedItem.ColorCombi).CreateRevertedCopy(DisplayColorCount);
			}

			this.SelectedObject = colorCombi;

			if (SelectedColorsReverted != null)
				SelectedColorsReverted(this, null);
		}

		/// <summary>
		/// The dialog starts from the alpha of the first selected brush; the form is disposed on
		/// both the cancel and the OK path.
		/// </summary>
		public void AssignTransparency()
		{
			frmTransparency frm = new frmTransparency();
			frm.TransparencyValue = this.GetSelectedBrushes()[0].ForeColor.A;
			if (frm.ShowDialog(this) != DialogResult.OK)
			{
				frm.Dispose();
				return;
			}

			this.AssignTransparency(frm.TransparencyValue);
			frm.Dispose();
		}

		/// <summary>
		/// Follows the same flow as ReverseSelection but builds transparent copies.
		/// </summary>
		public void AssignTransparency(int transparency)
		{
			object colorCombi = null;
			if (_selectedObject != null)
			{
				if (_selectedObject is RgColorRamp)
					colorCombi = ((RgColorRamp)_selectedObject).CreateTransparentCopy(transparency);
				else if (_selectedObject is RgColorCombination)
					colorCombi = ((RgColorCombination)_selectedObject).CreateTransparentCopy(transparency);
			}
			else if (this.SelectedItem != null)
			{
				if (this.SelectedItem.ColorCombi is RgColorRamp)
					colorCombi = ((RgColorRamp)this.SelectedItem.ColorCombi).CreateTransparentCopy(transparency);
				else if (this.SelectedItem.ColorCombi is RgColorCombination)
					colorCombi = ((RgColorCombination)this.SelectedItem.ColorCombi).CreateTransparentCopy(transparency);
			}

			this.SelectedObject = colorCombi;

			if (TransparencyChanged != null)
				TransparencyChanged(this, null);
		}

		/// <summary>
		/// The rebuild adds or drops the add-to-palette row and so shifts the manage row's index;
		/// the selection captured beforehand is then reapplied.
		/// </summary>
		public bool AddToPaletteEntryAvailable
		{
			get { return _addToPaletteEntryAvailable; }
			set
			{
				if (value == _addToPaletteEntryAvailable)
					return;

				_addToPaletteEntryAvailable = value;

				object cur = GetSelectedColorCombi();

				initItems();

				SelectedObject = cur;
			}
		}

		/// <summary>
		/// The selection is not reapplied here; initItems selects row 0 when there is more than one
		/// row.
		/// </summary>
		public ListMode DisplayMode
		{
			get { return _listMode; }
			set
			{
				if (value != _listMode)
				{
					_listMode = value;
					initItems();
				}
			}
		}

		/// <summary>
		/// Returns null when the current selection is a combination rather than a ramp.
		/// </summary>
		public RgColorRamp GetSelectedColorRamp()
		{
			if (this.SelectedObject != null)
			{
				if (!(this.SelectedObject is RgColorRamp))
					return null;
				return this.SelectedObject as RgColorRamp;
			}
			else if (this.SelectedItem != null)
			{
				if (!(this.SelectedItem.ColorCombi is RgColorRamp))
					return null;
				return this.SelectedItem.ColorCombi as RgColorRamp;
			}
			return null;
		}

		/// <summary>
		/// Palette items come first, so item 0 is a color entry whenever the palette exists, which
		/// the brush methods rely on; the command rows follow and their indices are recorded.
		/// </summary>
		private void initItems()
		{
			this.Items.Clear();

			_defNumberOfColors = ColorCombinationPalette.DefaultCountForColorRampDisplay;

			initFromPalette();

			if (_addToPaletteEntryAvailable)
				this._indexOfAddToPaletteEntry = this.Items.Add(new ColorCombinationListEntry(ENTRY_ID_ADD_TO_PALETTE, GuiStrings.ColorCombisComboboxEntry_AddToPalette, this));
			else
				this._indexOfAddToPaletteEntry = -1;

			this._indexOfManageEntry = this.Items.Add(new ColorCombinationListEntry(ENTRY_ID_MANAGE, GuiStrings.ColorCombisComboboxEntry_Manage, this));

			// Selecting through this class's setter also clears any detached object.
			if (this.Items.Count > 1)
				this.SelectedIndex = 0;
		}

		private void initContextMenu()
		{
			this._contextMenu = new ContextMenu();
			this._contextMenu.MenuItems.Add(GuiStrings.ColorCombiCtxReverse, handle_ContextMenu_Reverse_Click);
			this._contextMenu.MenuItems.Add(GuiStrings.ColorCombiCtxTransparency, handle_ContextMenu_Transparency_Click);
		}

		/// <summary>
		/// When nothing qualifies, a red-green entry of the mode's kind is added, so a non-null
		/// palette always yields at least one color entry.
		/// </summary>
		private void initFromPalette()
		{
			ColorCombinationPalette palette = PaletteManager.GetManager().ColorCombinationPalette;
			if (palette == null)
				return;

			this.Items.Clear();
			System.Collections.Generic.List<ColorCombinationListEntry> itemList = new System.Collections.Generic.List<ColorCombinationListEntry>();

			for (int i = 0; i < palette.Count; i++)
			{
				if (palette[i] is RgColorRamp && (_listMode == ListMode.OnlyColorRamps || _listMode == ListMode.All))
					itemList.Add(new ColorCombinationListEntry(palette[i], this, this.ItemHeight));
				else if (palette[i] is RgColorCombination && (_listMode == ListMode.OnlyColorCombinations || _listMode == ListMode.All))
					itemList.Add(new ColorCombinationListEntry(palette[i], this, this.ItemHeight));
			}

			if (itemList.Count == 0)
			{
				if (_listMode == ListMode.OnlyColorRamps || _listMode == ListMode.All)
				{
					RgColorRamp colorRamp = new RgColorRamp();
					colorRamp.Colors = new Color[] { Color.Red, Color.Green };
					colorRamp.ColorRampType = ColorRampType.CustomColorCombination;
					itemList.Add(new ColorCombinationListEntry(colorRamp, this, this.ItemHeight));
				}
				else if (_listMode == ListMode.OnlyColorCombinations)
				{
					RgColorCombination colorCombination = new RgColorCombination();
					RgBrush[] brushes = new RgBrush[2];
					brushes[0] = new RgBrush(Color.Red);
					brushes[1] = new RgBrush(Color.Green);
					colorCombination.Brushes = brushes;
					itemList.Add(new ColorCombinationListEntry(colorCombination, this, this.ItemHeight));
				}
			}

			this.Items.AddRange(itemList.ToArray());
		}

		private void resetSelectedObject()
		{
			this._selectedObject = null;
			if (_entryForSelectedObject != null)
				_entryForSelectedObject.Dispose();
			this._entryForSelectedObject = null;
		}

		/// <summary>
		/// Switching DrawMode away and back makes the list measure its rows again through
		/// OnMeasureItem.
		/// </summary>
		private void forceMeasureItem()
		{
			this._onDrawItemLocked = true;
			this.DrawMode = DrawMode.OwnerDrawFixed;
			this.DrawMode = DrawMode.OwnerDrawVariable;
			this._onDrawItemLocked = false;
		}

		/// <summary>
		/// Linear search using entry equality; -1 when nothing matches.
		/// </summary>
		private int findItem(object colorCombi)
		{
			for (int i = 0; i < this.Items.Count; i++)
			{
				if (((ColorCombinationListEntry)(this.Items[i])).ColorCombinationEquals(colorCombi))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Cancel restores the selection captured on drop-down; OK rebuilds the list from the
		/// palette and selects the value the dialog returned.
		/// </summary>
		private void showManageColorCombinationsDialog()
		{
			object selected = null;

			if (GuiManager.Instance.ShowManageColorCombinationsDialog(out selected) != DialogResult.OK)
				this.SelectedObject = this._selectedObjectBeforeDropDown;
			else
			{
				initItems();
				this.SelectedObject = selected;
			}
		}

		/// <summary>
		/// Only a detached object is added; with a list index selected, SelectedObject is null and
		/// nothing happens.
		/// </summary>
		private void addSelectedObjectToPalette()
		{
			if (this.SelectedObject != null)
				PaletteManager.GetManager().ColorCombinationPalette.Add(this.SelectedObject);
		}

		/// <summary>
		/// Unsubscribes under the constructor's GuiManager check, then disposes every owned entry
		/// before the base control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (this.IsDisposed)
				return;

			if (GuiManager.Instance != null)
				PaletteManager.GetManager().ColorCombinationPalette.Changed -= handle_ColorCombinationPalette_Changed;

			foreach (ColorCombinationListEntry entry in this.Items)
				entry.Dispose();

			if (this._entryForSelectedObject != null)
			{
				this._entryForSelectedObject.Dispose();
				this._entryForSelectedObject = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Index -1 is the edit area, which is sized by the detached entry when one exists.
		/// </summary>
		protected override void OnMeasureItem(MeasureItemEventArgs e)
		{
			if (e.Index >= 0 && e.Index < this.Items.Count)
				e.ItemHeight = ((ColorCombinationListEntry)(this.Items[e.Index])).GetItemHeight();
			else if (_entryForSelectedObject != null)
				e.ItemHeight = _entryForSelectedObject.GetItemHeight();
		}

		/// <summary>
		/// With no detached object the edit area shows only the background.
		/// </summary>
		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			if (this.DesignMode || this._onDrawItemLocked)
			{
				base.OnDrawItem(e);
				return;
			}

			e.DrawBackground();

			if (e.Index == -1)
			{
				if (_entryForSelectedObject != null)
					_entryForSelectedObject.DrawTo(e);
				return;
			}

			((ColorCombinationListEntry)(this.Items[e.Index])).DrawTo(e);
		}

		private void handle_ComboBox_SelectionChangeCommitted(object sender, EventArgs e)
		{
			// Command rows act as actions, not selections. Setting -1 does not reset the detached
			// object, which addSelectedObjectToPalette still needs; choosing a palette row drops
			// it.
			if (this.SelectedIndex == this._indexOfManageEntry)
			{
				this.SelectedIndex = -1;
				showManageColorCombinationsDialog();
			}
			else if (this.SelectedIndex == this._indexOfAddToPaletteEntry)
			{
				this.SelectedIndex = -1;
				addSelectedObjectToPalette();
				this.SelectedObject = this._selectedObjectBeforeDropDown;
			}
			else
				this.SelectedObject = null;
		}

		private void handle_ComboBox_MouseUp(object sender, MouseEventArgs e)
		{
			// Shows the reverse and transparency menu at the cursor.
			if (e.Button == MouseButtons.Right)
				this._contextMenu.Show(this, this.PointToClient(Cursor.Position));
		}

		private void handle_ComboBox_DropDown(object sender, EventArgs e)
		{
			this._selectedObjectBeforeDropDown = GetSelectedColorCombi();
		}

		/// <summary>
		/// The rebuild resets the selection, so the current value is captured first; it becomes
		/// detached if it is no longer in the list.
		/// </summary>
		private void handle_ColorCombinationPalette_Changed(object sender, EventArgs e)
		{
			object cur = GetSelectedColorCombi();
			initItems();
			SelectedObject = cur;
		}

		private void handle_ContextMenu_Reverse_Click(object sender, EventArgs e)
		{
			this.ReverseSelection();
		}

		private void handle_ContextMenu_Transparency_Click(object sender, EventArgs e)
		{
			this.AssignTransparency();
		}
	}
}
