using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
	/// <summary>
	/// One label column of the LabelControl: the column, the font its labels get and the
	/// alternative font. A null Font means the labels of this column keep their different
	/// formats (the column is "unchecked" in the LabelColumnDefinerControl).
	/// </summary>
	internal class LabelColumnListEntry
	{
		private Column _column;
		private RgFont _font;
		private RgFont _alternativeFont;

		public LabelColumnListEntry(Column column, RgFont font, RgFont alternativeFont)
		{
			_column = column;
			_font = font;
			_alternativeFont = alternativeFont;
		}

		public Column Column
		{
			get { return _column; }
		}

		public RgFont Font
		{
			get { return _font; }
			set { _font = value; }
		}

		public RgFont AlternativeFont
		{
			get { return _alternativeFont; }
		}
	}

	/// <summary>
	/// Preview list of the LabelControl: one row per label column, in label order, showing the
	/// column name in its label font. The check box of a row tells whether the font settings of
	/// the LabelControl apply to the column; an unchecked column keeps the different formats of
	/// its labels. The font settings act on the rows that are both selected and checked.
	/// </summary>
	internal class LabelColumnDefinerControl : DataGridView
	{
		public delegate void CheckedChangedHandler(int rowIndex);

		/// <summary>
		/// Raised when the user checks or unchecks rows, once per changed row.
		/// </summary>
		public event CheckedChangedHandler ApplyFontCheckedChanged;

		/// <summary>
		/// Raised when the user changes the order of the label columns.
		/// </summary>
		public event EventHandler LabelColumnsChanged;

		private const int COL_CHECK = 0;
		private const int COL_PREVIEW = 1;

		private List<LabelColumnListEntry> _entries = new List<LabelColumnListEntry>();

		public LabelColumnDefinerControl()
		{
			this.AllowUserToAddRows = false;
			this.AllowUserToDeleteRows = false;
			this.AllowUserToResizeRows = false;
			this.RowHeadersVisible = false;
			this.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.MultiSelect = true;
			this.AutoGenerateColumns = false;

			this.CellContentClick += new DataGridViewCellEventHandler(handle_CellContentClick);
			this.CellPainting += new DataGridViewCellPaintingEventHandler(handle_CellPainting);
		}

		/// <summary>
		/// Creates the two grid columns; a second call does nothing.
		/// </summary>
		public void Init()
		{
			if (this.Columns.Count > 0)
				return;

			DataGridViewCheckBoxColumn checkColumn = new DataGridViewCheckBoxColumn();
			checkColumn.Name = "colApplyFont";
			checkColumn.HeaderText = "";
			checkColumn.Width = 24;
			checkColumn.ReadOnly = true;
			this.Columns.Add(checkColumn);

			DataGridViewTextBoxColumn previewColumn = new DataGridViewTextBoxColumn();
			previewColumn.Name = "colPreview";
			previewColumn.HeaderText = "";
			previewColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			previewColumn.ReadOnly = true;
			this.Columns.Add(previewColumn);
		}

		/// <summary>
		/// The getter returns a new list in row order; the setter replaces all rows and selects
		/// none. Neither raises an event.
		/// </summary>
		public List<LabelColumnListEntry> LabelColumns
		{
			get { return new List<LabelColumnListEntry>(_entries); }
			set
			{
				Init();
				_entries = value == null ? new List<LabelColumnListEntry>() : new List<LabelColumnListEntry>(value);
				fillRows();
				this.ClearSelection();
			}
		}

		public LabelColumnListEntry GetLabelColumn(string columnKey)
		{
			foreach (LabelColumnListEntry entry in _entries)
			{
				if (entry.Column != null && entry.Column.Key == columnKey)
					return entry;
			}
			return null;
		}

		/// <summary>
		/// The fonts in row order; null for unchecked columns.
		/// </summary>
		public RgFont[] GetFonts()
		{
			RgFont[] fonts = new RgFont[_entries.Count];
			for (int i = 0; i < fonts.Length; i++)
				fonts[i] = _entries[i].Font;
			return fonts;
		}

		public List<RgFont> GetFontsOfSelectedAndCheckedEntries()
		{
			List<RgFont> fonts = new List<RgFont>();
			foreach (int i in getSelectedIndices())
			{
				if (_entries[i].Font != null)
					fonts.Add(_entries[i].Font);
			}
			return fonts;
		}

		/// <summary>
		/// True when rows are selected and none of them is checked.
		/// </summary>
		public bool AreOnlyUncheckedColumnsSelected()
		{
			List<int> selected = getSelectedIndices();
			if (selected.Count == 0)
				return false;
			foreach (int i in selected)
			{
				if (_entries[i].Font != null)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Checks or unchecks the selected rows. A checked row gets a copy of its alternative font
		/// (or a default font); an unchecked row loses its font.
		/// </summary>
		public void CheckSelectedColumns(bool check)
		{
			foreach (int i in getSelectedIndices())
				setChecked(i, check);
		}

		/// <summary>
		/// Applies every non-null attribute to the fonts of the selected and checked rows: font
		/// family (string), size (float), bold, italic, underline, strikeout (bool), effect
		/// (RegioFontEffect), fore and back colour (Color).
		/// </summary>
		public void SetFontToSelectedColumns(object fontFamily, object fontSize, object fontBold, object fontItalic,
			object fontUnderline, object fontStrikeout, object fontEffect, object foreColor, object backColor)
		{
			foreach (int i in getSelectedIndices())
			{
				RgFont font = _entries[i].Font;
				if (font == null)
					continue;

				if (fontFamily != null)
					font.FontFamily = (string)fontFamily;
				if (fontSize != null)
					font.Size = (float)fontSize;
				FontStyle style = font.Style;
				style = setStyle(style, FontStyle.Bold, fontBold);
				style = setStyle(style, FontStyle.Italic, fontItalic);
				style = setStyle(style, FontStyle.Underline, fontUnderline);
				style = setStyle(style, FontStyle.Strikeout, fontStrikeout);
				font.Style = style;
				if (fontEffect != null)
					font.Effect = (RegioFontEffect)fontEffect;
				if (foreColor != null)
					font.ForeColor = (Color)foreColor;
				if (backColor != null)
					font.BackColor = (Color)backColor;
			}
			this.Invalidate();
		}

		public void MoveSelectedColumnsUp()
		{
			List<int> selected = getSelectedIndices();
			if (selected.Count == 0 || selected[0] == 0)
				return;
			foreach (int i in selected)
				swap(i, i - 1);
			reselect(selected, -1);
			raiseLabelColumnsChanged();
		}

		public void MoveSelectedColumnsDown()
		{
			List<int> selected = getSelectedIndices();
			if (selected.Count == 0 || selected[selected.Count - 1] == _entries.Count - 1)
				return;
			for (int k = selected.Count - 1; k >= 0; k--)
				swap(selected[k], selected[k] + 1);
			reselect(selected, 1);
			raiseLabelColumnsChanged();
		}

		#region private

		private static FontStyle setStyle(FontStyle style, FontStyle flag, object value)
		{
			if (value == null)
				return style;
			return (bool)value ? (style | flag) : (style & ~flag);
		}

		/// <summary>
		/// Selected row indices in ascending order.
		/// </summary>
		private List<int> getSelectedIndices()
		{
			List<int> indices = new List<int>();
			foreach (DataGridViewRow row in this.SelectedRows)
			{
				if (row.Index >= 0 && row.Index < _entries.Count)
					indices.Add(row.Index);
			}
			indices.Sort();
			return indices;
		}

		private void fillRows()
		{
			this.Rows.Clear();
			foreach (LabelColumnListEntry entry in _entries)
				this.Rows.Add(entry.Font != null, entry.Column == null ? "" : entry.Column.Name);
		}

		private void setChecked(int index, bool check)
		{
			LabelColumnListEntry entry = _entries[index];
			if ((entry.Font != null) == check)
				return;

			if (check)
				entry.Font = entry.AlternativeFont != null ? entry.AlternativeFont.DeepClone() : new RgFont();
			else
				entry.Font = null;

			this.Rows[index].Cells[COL_CHECK].Value = check;
			this.InvalidateRow(index);
			if (ApplyFontCheckedChanged != null)
				ApplyFontCheckedChanged(index);
		}

		private void swap(int a, int b)
		{
			LabelColumnListEntry entry = _entries[a];
			_entries[a] = _entries[b];
			_entries[b] = entry;
		}

		private void reselect(List<int> selected, int offset)
		{
			fillRows();
			this.ClearSelection();
			foreach (int i in selected)
				this.Rows[i + offset].Selected = true;
		}

		private void raiseLabelColumnsChanged()
		{
			if (LabelColumnsChanged != null)
				LabelColumnsChanged(this, EventArgs.Empty);
		}

		private void handle_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			if (e.ColumnIndex != COL_CHECK || e.RowIndex < 0 || e.RowIndex >= _entries.Count)
				return;
			setChecked(e.RowIndex, _entries[e.RowIndex].Font == null);
		}

		/// <summary>
		/// Draws the column name in its label font; unchecked columns are drawn as plain text.
		/// </summary>
		private void handle_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
		{
			if (e.ColumnIndex != COL_PREVIEW || e.RowIndex < 0 || e.RowIndex >= _entries.Count)
				return;
			RgFont font = _entries[e.RowIndex].Font;
			if (font == null)
				return;

			e.PaintBackground(e.CellBounds, (e.State & DataGridViewElementStates.Selected) != 0);
			Region oldClip = e.Graphics.Clip;
			e.Graphics.SetClip(e.CellBounds);
			font.DrawTo(e.Graphics, (string)e.FormattedValue, PreviewBackground.None, ContentAlignment.MiddleLeft);
			e.Graphics.Clip = oldClip;
			e.Handled = true;
		}

		#endregion
	}
}
