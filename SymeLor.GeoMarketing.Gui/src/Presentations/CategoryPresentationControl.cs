/*
 * Lets the user pick a column of a map layer, reads that column's values (at most MaxValueCount),
 * gives each value a brush, pen and symbol, and lists them with object counts in a checkable list.
 * Init reads the layer's stored characteristics description and falls back to the first column
 * when the stored column no longer exists or has no values. Picking a column, reloading values and
 * filter changes all pass through setColumn and showValues, then descriptionChanged raises
 * LegendChanged and refreshes the dirty state. While _initializing is true, the handlers ignore
 * the events raised when the code itself fills the combo box and the list. Values, Brushes, Pens
 * and Symbols are parallel arrays with the same indexing, and the list items follow that same
 * order.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// Data page of the Characteristics presentation: one style for each value of a column. The
	/// values are listed with their object counts; unchecked values are left out of the presentation.
	/// </summary>
	internal class CategoryPresentationControl : System.Windows.Forms.UserControl
	{
		private const string NullColumnKey = "-2147483648";

		/// <summary>
		/// The greatest number of values a column may have to be shown by characteristics.
		/// </summary>
		private const int MaxValueCount = 1000;

		/// <summary>
		/// Fired when the column or the values changed, so that the legend can be shown anew.
		/// </summary>
		public event EventHandler LegendChanged;

		private System.Windows.Forms.Label lblColumn;
		private System.Windows.Forms.ComboBox cbColumns;
		private System.Windows.Forms.ListView lvValues;

		private MapLayer _mapLayer;
		private PresentationToolbar _toolbar;
		/// <summary>
		/// Starts from a default description so the property never returns null before Init runs.
		/// </summary>
		private CharacteristicsPresentationDescription _presentationDescription = CharacteristicsPresentationDescription.CreateDefault();
		/// <summary>
		/// Kept parallel to cbColumns.Items: initColumns fills both in the same order, so a combo
		/// box index is also an index into this list.
		/// </summary>
		private ArrayList _columnKeys = new ArrayList();
		/// <summary>
		/// Starts true so the handlers do nothing until Init has run to completion.
		/// </summary>
		private bool _initializing = true;
		private string _initializationErrorMessage = "";

		public CategoryPresentationControl()
		{
			InitializeComponent();

			// The toolbar buttons are configured only when a GuiManager instance exists; of these
			// buttons, only legend settings is left visible.
			if (GuiManager.Instance != null)
			{
				_toolbar.ButtonVisible_RangeCount = false;
				_toolbar.ButtonVisible_RangeBounds = false;
				_toolbar.ButtonVisible_Distribution = false;
				_toolbar.ButtonVisible_LoadSaveRanges = false;
				_toolbar.ButtonVisible_LegendSettings = true;
			}

			cbColumns.SelectedIndexChanged += new EventHandler(handle_cbColumns_SelectedIndexChanged);
			lvValues.ItemChecked += new ItemCheckedEventHandler(handle_lvValues_ItemChecked);
		}

		#region properties

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public MapLayer MapLayer
		{
			get { return _mapLayer; }
			set { _mapLayer = value; }
		}

		public string InitializationErrorMessage
		{
			get { return _initializationErrorMessage; }
		}

		public PresentationToolbar Toolbar
		{
			get { return _toolbar; }
		}

		/// <summary>
		/// The description with all values of the column, the unchecked ones included.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CharacteristicsPresentationDescription CharacteristicsPresentationDescription
		{
			get { return _presentationDescription; }
			set { _presentationDescription = value; }
		}

		#endregion

		#region initialization

		/// <summary>
		/// Lower-case entry point that only forwards to Init.
		/// </summary>
		public bool init(MapLayer mapLayer, bool showErrorMessage)
		{
			return Init(mapLayer, showErrorMessage);
		}

		/// <summary>
		/// Reads the presentation of the map layer; a layer without columns cannot get one.
		/// </summary>
		public bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			// Switched off so that building the initial state is not counted as a user change; it
			// is switched back on and given the initial data only on the successful path.
			DirtyChecker.IsActive = false;
			_initializing = true;
			_initializationErrorMessage = "";
			_mapLayer = mapLayer;

			_presentationDescription = _mapLayer.Presentations.Characteristics.GetDescription();
			initColumns();

			// Falls back when the stored column is gone or has no values. A layer with columns
			// gets its first column; a layer without any fails with a message.
			if (!_mapLayer.Layer.Columns.Exist(_presentationDescription.ColumnKey)
				|| _presentationDescription.Values == null || _presentationDescription.Values.Length == 0)
			{
				if (_columnKeys.Count == 0)
				{
					_initializationErrorMessage = GuiManager.StringTable.Get("NoColumnFound", _mapLayer.Layer.Name);
					if (showErrorMessage)
						MessageBox.Show(this, _initializationErrorMessage, GuiManager.StringTable.Get("NoColumnFoundHeader"));
					_initializing = false;
					return false;
				}
				setColumn((string)_columnKeys[0]);
			}

			// The column key is known to exist at this point, so IndexOf finds it. _initializing
			// is still true, so the selection handler does not reload the values.
			cbColumns.SelectedIndex = _columnKeys.IndexOf(_presentationDescription.ColumnKey);
			showValues(null);
			_initializing = false;

			DirtyChecker.IsActive = true;
			DirtyChecker.SetInitialData(_mapLayer, _presentationDescription);
			return true;
		}

		private void initColumns()
		{
			_columnKeys.Clear();
			cbColumns.Items.Clear();
			for (int i = 0; i < _mapLayer.Layer.Columns.Count; ++i)
			{
				_columnKeys.Add(_mapLayer.Layer.Columns[i].Key);
				cbColumns.Items.Add(_mapLayer.Layer.Columns[i].ToString());
			}
		}

		/// <summary>
		/// Reads the values of the column and gives each one a style: the stored one of a former
		/// description of this column, else a colour of the default ramp.
		/// </summary>
		private void setColumn(string columnKey)
		{
			bool incomplete;
			// The out flag reporting an incomplete read is not used here.
			object[] values = _mapLayer.Layer.GetCharacteristicValues(columnKey, MaxValueCount, _mapLayer.Layer.ObjectCount, false, out incomplete);

			CharacteristicsPresentationDescription stored =
				DialogManager.Instance.GetCharacteristicsPresentationDescription16(_mapLayer.Layer.Columns[columnKey]);

			_presentationDescription.ColumnKey = columnKey;
			_presentationDescription.Values = values;
			// Stored styles are reused only for the same column with the same number of values,
			// and they are matched by index, not by value. For example, 5 stored brushes and 5
			// values are reused one to one; with 6 values the default ramp is used instead.
			if (stored.ColumnKey == columnKey && stored.Brushes != null && stored.Brushes.Length == values.Length)
			{
				_presentationDescription.Brushes = stored.Brushes;
				_presentationDescription.Pens = stored.Pens;
				_presentationDescription.Symbols = stored.Symbols;
				return;
			}

			// Produces one default range per value, so styles[i] belongs to values[i].
			Range[] styles = SimplePresentationControl.CreateDefaultRanges(values.Length);
			_presentationDescription.Brushes = new RgBrush[values.Length];
			_presentationDescription.Pens = new RgPen[values.Length];
			_presentationDescription.Symbols = new RgSymbol[values.Length];
			for (int i = 0; i < values.Length; ++i)
			{
				_presentationDescription.Brushes[i] = styles[i].Brush;
				_presentationDescription.Pens[i] = styles[i].Pen;
				_presentationDescription.Symbols[i] = styles[i].Symbol;
			}
		}

		/// <summary>
		/// Lists the values with their counts; those in hiddenValues stay unchecked.
		/// </summary>
		private void showValues(ArrayList hiddenValues)
		{
			// A null value list produces an empty list view instead of an exception.
			object[] values = _presentationDescription.Values ?? new object[0];
			int[] counts = _mapLayer.CountObjectsWithValues(_presentationDescription.ColumnKey, values);

			// Setting item.Checked raises ItemChecked, so the flag is forced on to stop
			// descriptionChanged firing once per item, and the caller's state is restored
			// afterwards.
			bool initializing = _initializing;
			_initializing = true;
			lvValues.BeginUpdate();
			lvValues.Items.Clear();
			for (int i = 0; i < values.Length; ++i)
			{
				ListViewItem item = new ListViewItem(values[i] == null ? "" : values[i].ToString());
				item.SubItems.Add(counts != null && i < counts.Length ? counts[i].ToString() : "");
				if (_presentationDescription.Brushes != null && i < _presentationDescription.Brushes.Length)
					item.BackColor = _presentationDescription.Brushes[i].ForeColor;
				// A null hiddenValues leaves every item checked. Otherwise values are matched
				// through ArrayList.Contains, which compares with Equals.
				item.Checked = hiddenValues == null || !hiddenValues.Contains(values[i]);
				lvValues.Items.Add(item);
			}
			lvValues.EndUpdate();
			_initializing = initializing;
		}

		private ArrayList getHiddenValues()
		{
			ArrayList hidden = new ArrayList();
			// The loop is bounded by both lengths because the list and the value array can differ
			// in size for a moment.
			for (int i = 0; i < lvValues.Items.Count && i < _presentationDescription.Values.Length; ++i)
				if (!lvValues.Items[i].Checked)
					hidden.Add(_presentationDescription.Values[i]);
			return hidden;
		}

		#endregion

		#region description

		/// <summary>
		/// The description with the checked values only, each with its own styles.
		/// </summary>
		public CharacteristicsPresentationDescription GetDescriptionWithVisibleCategories()
		{
			// The working description is cloned, so it keeps every value and only the copy is
			// filtered.
			CharacteristicsPresentationDescription desc = _presentationDescription.DeepClone();
			ArrayList values = new ArrayList();
			ArrayList brushes = new ArrayList();
			ArrayList pens = new ArrayList();
			ArrayList symbols = new ArrayList();
			for (int i = 0; i < _presentationDescription.Values.Length; ++i)
			{
				// A value with no list item yet counts as visible. Each kept value takes its style
				// at the same index, so Brushes, Pens and Symbols must be at least as long as
				// Values.
				if (i < lvValues.Items.Count && !lvValues.Items[i].Checked)
					continue;
				values.Add(_presentationDescription.Values[i]);
				brushes.Add(_presentationDescription.Brushes[i]);
				pens.Add(_presentationDescription.Pens[i]);
				symbols.Add(_presentationDescription.Symbols[i]);
			}
			desc.Values = values.ToArray();
			desc.Brushes = (RgBrush[])brushes.ToArray(typeof(RgBrush));
			desc.Pens = (RgPen[])pens.ToArray(typeof(RgPen));
			desc.Symbols = (RgSymbol[])symbols.ToArray(typeof(RgSymbol));
			return desc;
		}

		public void UpdateDirtyState()
		{
			DirtyChecker.DataChanged(_mapLayer, GetDescriptionWithVisibleCategories());
		}

		private void descriptionChanged()
		{
			// The legend is notified first. The dirty state is recomputed only while the
			// DirtyChecker is active, which means not during Init.
			if (LegendChanged != null)
				LegendChanged(this, EventArgs.Empty);
			if (DirtyChecker.IsActive)
				UpdateDirtyState();
		}

		#endregion

		#region updates

		public bool HasAnyTextboxFocus()
		{
			// The page has no text boxes, so the answer is always false.
			return false;
		}

		public bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
		{
			// Changes to other layers need no work and count as handled.
			if (!_mapLayer.Layer.Equals(layer))
				return true;

			// When the shown column has been removed, a full Init chooses the first column again.
			if (!_mapLayer.Layer.Columns.Exist(_presentationDescription.ColumnKey))
				return Init(_mapLayer, false);

			// Otherwise only the column list is rebuilt, for example after a rename, and the same
			// key is selected again without reloading the values.
			_initializing = true;
			initColumns();
			cbColumns.SelectedIndex = _columnKeys.IndexOf(_presentationDescription.ColumnKey);
			_initializing = false;
			return true;
		}

		public bool UpdateAfterLayerContentChanged(Layer layer)
		{
			if (layer == null || _mapLayer == null || !_mapLayer.Layer.Equals(layer))
				return true;
			return updateValues();
		}

		public bool UpdateAfterLayerDataChanged(Layer layer, int startRow, int endRow)
		{
			if (layer == null || _mapLayer == null || !_mapLayer.Layer.Equals(layer))
				return true;
			return updateValues();
		}

		public bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
		{
			if (mapLayer == null || _mapLayer == null || !_mapLayer.Equals(mapLayer))
				return true;
			try
			{
				// A filter change only changes the counts. The unchecked values are collected
				// before the list is cleared, so they stay unchecked.
				showValues(getHiddenValues());
				return true;
			}
			catch (Exception) { return false; }
		}

		/// <summary>
		/// Reads the values of the column again; values already shown keep their styles and their check.
		/// </summary>
		private bool updateValues()
		{
			try
			{
				// Read before setColumn replaces the value array, because getHiddenValues pairs
				// list items with the current values.
				ArrayList hidden = getHiddenValues();
				CharacteristicsPresentationDescription old = _presentationDescription;
				setColumn(_presentationDescription.ColumnKey);
				for (int i = 0; i < _presentationDescription.Values.Length; ++i)
				{
					int oldIndex = Array.IndexOf(old.Values, _presentationDescription.Values[i]);
					if (oldIndex < 0)
						continue;
					_presentationDescription.Brushes[i] = old.Brushes[oldIndex];
					_presentationDescription.Pens[i] = old.Pens[oldIndex];
					_presentationDescription.Symbols[i] = old.Symbols[oldIndex];
				}
				showValues(hidden);
				descriptionChanged();
				return true;
			}
			catch (Exception) { return false; }
		}

		#endregion

		#region event handling

		private void handle_cbColumns_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Ignores changes made by the code itself and the empty selection (-1).
			if (_initializing || cbColumns.SelectedIndex < 0)
				return;
			try
			{
				setColumn((string)_columnKeys[cbColumns.SelectedIndex]);
				// A newly picked column starts with all of its values checked.
				showValues(null);
				descriptionChanged();
			}
			catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void handle_lvValues_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			if (_initializing)
				return;
			descriptionChanged();
		}

		#endregion

		#region designer code

		private void InitializeComponent()
		{
			this.lblColumn = new System.Windows.Forms.Label();
			this.cbColumns = new System.Windows.Forms.ComboBox();
			this.lvValues = new System.Windows.Forms.ListView();
			this.SuspendLayout();
			this.Size = new System.Drawing.Size(265, 228);
			this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
			this._toolbar.Dock = DockStyle.Bottom;
			this._toolbar.Size = new System.Drawing.Size(265, 28);
			this._toolbar.Name = "_toolbar";
			this.Controls.Add(this._toolbar);
			this.lblColumn.Location = new System.Drawing.Point(4, 8);
			this.lblColumn.Size = new System.Drawing.Size(70, 16);
			this.lblColumn.Text = "Column:";
			this.cbColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbColumns.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.cbColumns.Location = new System.Drawing.Point(78, 4);
			this.cbColumns.Size = new System.Drawing.Size(180, 21);
			this.cbColumns.Name = "cbColumns";
			this.lvValues.View = View.Details;
			this.lvValues.CheckBoxes = true;
			this.lvValues.FullRowSelect = true;
			this.lvValues.Columns.Add("Value", 160);
			this.lvValues.Columns.Add("Count", 60);
			this.lvValues.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lvValues.Location = new System.Drawing.Point(4, 32);
			this.lvValues.Size = new System.Drawing.Size(254, 164);
			this.lvValues.Name = "lvValues";
			this.Controls.Add(this.lblColumn);
			this.Controls.Add(this.cbColumns);
			this.Controls.Add(this.lvValues);
			this.MinimumSize = new System.Drawing.Size(265, 200);
			this.Size = new System.Drawing.Size(265, 228);
			this.Name = "CategoryPresentationControl";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
