/*
 * Edits which layer columns the pictogram presentation of a map layer uses, with one symbol per
 * chosen column, in a list with check boxes. Init reads the description and sizing info from the
 * layer, collects the layer column keys and repairs a description whose columns are not all on the
 * layer. It tries the description that DialogManager keeps for the layer first, then falls back to
 * the first layer column. showColumns renders the description into the list, and checking or
 * unchecking a row rewrites ColumnKeys and Symbols through setColumns. The _initializing flag
 * keeps the handlers silent during loading and redisplay, and DirtyChecker gets its baseline only
 * after a successful init.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;

namespace SymeLor.GeoMarketing.Gui.Presentations.Pictogram
{
	/// <summary>
	/// Data page of the Pictogram presentation: each checked column shows its own symbol at the
	/// objects that have a value in it.
	/// </summary>
	internal class PictogramPresentationControl : System.Windows.Forms.UserControl
	{
		public delegate void PositionAwareEventHandler(int position);

		/// <summary>
		/// Fired whenever the description changed; the position is the index of the changed column or -1.
		/// </summary>
		public event PositionAwareEventHandler PictogramPresentationDescriptionChanged;

		private System.Windows.Forms.ListView lvColumns;
		private System.Windows.Forms.CheckBox chkDrawObjectOutlines;
		private System.Windows.Forms.CheckBox chkSameSize;
		private System.Windows.Forms.NumericUpDown nudSymbolSize;

		private MapLayer _mapLayer;
		private PresentationToolbar _toolbar;
		private PictogramPresentationDescription _presentationDescription = PictogramPresentationDescription.CreateDefault();
		private AttributeSizingInfo _sizingInfo = new AttributeSizingInfo();
		/// <summary>
		/// Keys of all layer columns in layer order; row i of lvColumns belongs to key i.
		/// </summary>
		private ArrayList _columnKeys = new ArrayList();
		/// <summary>
		/// Starts true, so control events before the first init are ignored.
		/// </summary>
		private bool _initializing = true;
		private string _initializationErrorMessage = "";

		public PictogramPresentationControl()
		{
			InitializeComponent();

			// The toolbar buttons are configured only when a GuiManager instance exists.
			if (GuiManager.Instance != null)
			{
				_toolbar.ButtonVisible_RangeCount = false;
				_toolbar.ButtonVisible_RangeBounds = false;
				_toolbar.ButtonVisible_Distribution = false;
				_toolbar.ButtonVisible_LoadSaveRanges = false;
				_toolbar.ButtonVisible_LegendSettings = true;
			}

			lvColumns.ItemChecked += new ItemCheckedEventHandler(handle_lvColumns_ItemChecked);
			chkDrawObjectOutlines.CheckedChanged += new EventHandler(handle_value_Changed);
			chkSameSize.CheckedChanged += new EventHandler(handle_value_Changed);
			nudSymbolSize.ValueChanged += new EventHandler(handle_value_Changed);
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

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PictogramPresentationDescription PictogramPresentationDescription
		{
			get { return _presentationDescription; }
			set
			{
				_presentationDescription = value;
				// This only redisplays; unlike init, it does not check the new description against
				// the layer columns.
				if (_mapLayer != null && !_initializing)
					showColumns();
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PictogramPresentationDescription PresentationDescription
		{
			get { return _presentationDescription; }
		}

		public AttributeSizingInfo SizingInfo
		{
			get { return _sizingInfo; }
		}

		public bool DrawObjectOutlines
		{
			get { return chkDrawObjectOutlines.Checked; }
			set { chkDrawObjectOutlines.Checked = value; }
		}

		public bool UseSameSize
		{
			get { return chkSameSize.Checked; }
			set { chkSameSize.Checked = value; }
		}

		public float SymbolSize
		{
			get { return (float)nudSymbolSize.Value; }
			// NumericUpDown throws on values outside its range, hence the clamp to 0.1..100: e.g.
			// 0 becomes 0.1 and 250 becomes 100.
			set { nudSymbolSize.Value = Math.Max(nudSymbolSize.Minimum, Math.Min(nudSymbolSize.Maximum, (decimal)value)); }
		}

		#endregion

		#region initialization

		public bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			_mapLayer = mapLayer;
			return init(showErrorMessage);
		}

		/// <summary>
		/// Reads the presentation of the map layer; a layer without columns cannot get one.
		/// </summary>
		public bool init(bool showErrorMessage)
		{
			// Dirty tracking is off while loading, so descriptionChanged does not update the dirty
			// state; it is switched on again only on the success path.
			DirtyChecker.IsActive = false;
			_initializing = true;
			_initializationErrorMessage = "";

			_presentationDescription = _mapLayer.Presentations.Pictogram.GetDescription(out _sizingInfo);
			initColumns();

			if (_columnKeys.Count == 0)
			{
				// The message is kept even when it is not shown, so a caller can read it from
				// InitializationErrorMessage.
				_initializationErrorMessage = GuiManager.StringTable.Get("NoColumnFound", _mapLayer.Layer.Name);
				if (showErrorMessage)
					MessageBox.Show(this, _initializationErrorMessage);
				_initializing = false;
				return false;
			}
			if (!hasValidColumns())
			{
				PictogramPresentationDescription stored = DialogManager.Instance.GetPictogramPresentationDescription(_mapLayer.Layer.Key);
				// The stored description is used only if it lists columns; if those are not all on
				// the layer either, the first layer column is chosen.
				if (stored.ColumnKeys != null && stored.ColumnKeys.Length > 0)
					_presentationDescription = stored;
				if (!hasValidColumns())
					setColumns(new string[] { (string)_columnKeys[0] });
			}

			showColumns();
			_initializing = false;

			DirtyChecker.IsActive = true;
			DirtyChecker.SetInitialData(_mapLayer, _presentationDescription, _sizingInfo);
			return true;
		}

		/// <summary>
		/// Valid means non-empty with every key a layer column; e.g. keys {A, X} on a layer with
		/// columns A and B are invalid.
		/// </summary>
		private bool hasValidColumns()
		{
			if (_presentationDescription.ColumnKeys == null || _presentationDescription.ColumnKeys.Length == 0)
				return false;
			foreach (string key in _presentationDescription.ColumnKeys)
				if (!_columnKeys.Contains(key))
					return false;
			return true;
		}

		private void initColumns()
		{
			_columnKeys.Clear();
			for (int i = 0; i < _mapLayer.Layer.Columns.Count; ++i)
				_columnKeys.Add(_mapLayer.Layer.Columns[i].Key);
		}

		/// <summary>
		/// Sets the columns; a column that had a symbol keeps it, a new one gets a colour of the default ramp.
		/// </summary>
		private void setColumns(string[] columnKeys)
		{
			// One default style per layer column (at least one), so a new column gets the ramp
			// colour of its layer position; an IndexOf of -1 falls back to style 0.
			Range[] styles = SimplePresentationControl.CreateDefaultRanges(Math.Max(1, _columnKeys.Count));
			RgSymbol[] symbols = new RgSymbol[columnKeys.Length];
			for (int i = 0; i < columnKeys.Length; ++i)
			{
				// Symbols runs parallel to ColumnKeys, so a kept column's symbol is found at its
				// old key index. E.g. with old keys {B} and symbol S, new keys {A, B} on layer
				// columns {A, B, C}: A gets styles[0].Symbol and B keeps S.
				int old = _presentationDescription.ColumnKeys == null ? -1 : Array.IndexOf(_presentationDescription.ColumnKeys, columnKeys[i]);
				if (old >= 0 && _presentationDescription.Symbols != null && old < _presentationDescription.Symbols.Length)
					symbols[i] = _presentationDescription.Symbols[old];
				else
					symbols[i] = styles[Math.Max(0, _columnKeys.IndexOf(columnKeys[i]))].Symbol;
			}
			_presentationDescription.ColumnKeys = columnKeys;
			_presentationDescription.Symbols = symbols;
		}

		private void showColumns()
		{
			// Saves and restores the flag, so the item checks and the outline and size writes
			// below do not reach the handlers.
			bool initializing = _initializing;
			_initializing = true;
			// Counts run parallel to the description's column keys, so each row looks up its count
			// at its key's index in ColumnKeys.
			int[] counts = _mapLayer.Presentations.Pictogram.GetObjectCounts(_presentationDescription.ColumnKeys);
			lvColumns.BeginUpdate();
			lvColumns.Items.Clear();
			// Rows follow layer column order, not description order; unused columns appear
			// unchecked with a blank count.
			for (int i = 0; i < _columnKeys.Count; ++i)
			{
				int index = Array.IndexOf(_presentationDescription.ColumnKeys, (string)_columnKeys[i]);
				ListViewItem item = new ListViewItem(_mapLayer.Layer.Columns[(string)_columnKeys[i]].ToString());
				item.SubItems.Add(index >= 0 && counts != null && index < counts.Length ? counts[index].ToString() : "");
				item.Checked = index >= 0;
				if (index >= 0 && _presentationDescription.Symbols != null && index < _presentationDescription.Symbols.Length)
					item.BackColor = _presentationDescription.Symbols[index].Color;
				lvColumns.Items.Add(item);
			}
			lvColumns.EndUpdate();
			chkDrawObjectOutlines.Checked = _presentationDescription.DrawObjectOutlines;
			if (_presentationDescription.Symbols != null && _presentationDescription.Symbols.Length > 0)
				SymbolSize = _presentationDescription.Symbols[0].Size;
			_initializing = initializing;
		}

		#endregion

		#region updates

		public void UpdateDirtyState()
		{
			DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
		}

		public bool HasAnyTextboxFocus()
		{
			return nudSymbolSize.Focused;
		}

		public bool UpdateAfterColumnsChanged(Layer layer)
		{
			// Changes to another layer need nothing here.
			if (!_mapLayer.Layer.Equals(layer))
				return true;

			_initializing = true;
			initColumns();
			_initializing = false;
			// If a column of the description was removed, a full init repairs it without a message
			// box; it returns false when the layer has no columns left.
			if (!hasValidColumns())
				return init(false);
			showColumns();
			return true;
		}

		private void descriptionChanged(int position)
		{
			if (PictogramPresentationDescriptionChanged != null)
				PictogramPresentationDescriptionChanged(position);
			// The dirty state is updated only after init has activated the DirtyChecker.
			if (DirtyChecker.IsActive)
				UpdateDirtyState();
		}

		#endregion

		#region event handling

		/// <summary>
		/// The checked columns become the columns of the description; at least one stays checked.
		/// </summary>
		private void handle_lvColumns_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			if (_initializing)
				return;
			try
			{
				ArrayList keys = new ArrayList();
				for (int i = 0; i < lvColumns.Items.Count; ++i)
					if (lvColumns.Items[i].Checked)
						keys.Add(_columnKeys[i]);
				// The last checked row cannot be unchecked: it is checked again under the guard,
				// so this handler is not re-entered and nothing changes.
				if (keys.Count == 0)
				{
					_initializing = true;
					e.Item.Checked = true;
					_initializing = false;
					return;
				}
				// Keys are collected in list order, which is layer column order.
				setColumns((string[])keys.ToArray(typeof(string)));
				showColumns();
				// The position passed is the row index, which equals the layer column index.
				descriptionChanged(e.Item.Index);
			}
			catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void handle_value_Changed(object sender, EventArgs e)
		{
			if (_initializing || _mapLayer == null)
				return;
			// Only the outline switch is copied into the description here; the same-size switch
			// and the size box only trigger the notification and are read through UseSameSize and
			// SymbolSize.
			_presentationDescription.DrawObjectOutlines = chkDrawObjectOutlines.Checked;
			descriptionChanged(-1);
		}

		#endregion

		#region designer code

		private void InitializeComponent()
		{
			this.lvColumns = new System.Windows.Forms.ListView();
			this.chkDrawObjectOutlines = new System.Windows.Forms.CheckBox();
			this.chkSameSize = new System.Windows.Forms.CheckBox();
			this.nudSymbolSize = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.nudSymbolSize)).BeginInit();
			this.SuspendLayout();
			this.Size = new System.Drawing.Size(250, 217);
			this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
			this._toolbar.Dock = DockStyle.Bottom;
			this._toolbar.Size = new System.Drawing.Size(250, 28);
			this._toolbar.Name = "_toolbar";
			this.Controls.Add(this._toolbar);
			this.lvColumns.View = View.Details;
			this.lvColumns.CheckBoxes = true;
			this.lvColumns.FullRowSelect = true;
			this.lvColumns.Columns.Add("Column", 160);
			this.lvColumns.Columns.Add("Count", 60);
			this.lvColumns.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lvColumns.Location = new System.Drawing.Point(4, 4);
			this.lvColumns.Size = new System.Drawing.Size(242, 126);
			this.lvColumns.Name = "lvColumns";
			this.chkDrawObjectOutlines.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.chkDrawObjectOutlines.Location = new System.Drawing.Point(4, 136);
			this.chkDrawObjectOutlines.Size = new System.Drawing.Size(200, 20);
			this.chkDrawObjectOutlines.Text = "Draw object outlines";
			this.chkDrawObjectOutlines.Name = "chkDrawObjectOutlines";
			this.chkSameSize.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.chkSameSize.Location = new System.Drawing.Point(4, 162);
			this.chkSameSize.Size = new System.Drawing.Size(140, 20);
			this.chkSameSize.Text = "Same size";
			this.chkSameSize.Name = "chkSameSize";
			this.nudSymbolSize.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.nudSymbolSize.DecimalPlaces = 1;
			this.nudSymbolSize.Minimum = 0.1m;
			this.nudSymbolSize.Maximum = 100;
			this.nudSymbolSize.Value = 3;
			this.nudSymbolSize.Location = new System.Drawing.Point(150, 162);
			this.nudSymbolSize.Size = new System.Drawing.Size(70, 20);
			this.nudSymbolSize.Name = "nudSymbolSize";
			this.Controls.Add(this.lvColumns);
			this.Controls.Add(this.chkDrawObjectOutlines);
			this.Controls.Add(this.chkSameSize);
			this.Controls.Add(this.nudSymbolSize);
			this.MinimumSize = new System.Drawing.Size(250, 189);
			this.Size = new System.Drawing.Size(250, 217);
			this.Name = "PictogramPresentationControl";
			((System.ComponentModel.ISupportInitialize)(this.nudSymbolSize)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
