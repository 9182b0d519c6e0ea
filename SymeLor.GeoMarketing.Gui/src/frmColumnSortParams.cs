/*
 * Lets the user pick the columns a table is sorted by, using a grid with three columns: a sort
 * check box, the read-only column name and a descending check box. Init adds one unchecked row per
 * layer column and stores the Column in the row's Tag. The Up and Down buttons move the current
 * row, and the order of SelectedColumns follows the row order. On OK the checked rows are read top
 * to bottom into two parallel arrays, so index i of SelectedColumns and SortModes always describes
 * the same column. WithHierarchy reads the check box directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Picks the columns a table is sorted by, in order, each ascending or descending, and
	/// whether the sort keeps the hierarchy of the objects.
	/// </summary>
	internal class frmColumnSortParams : DefaultModalFormBase
	{
		private DataGridView dgvColumns;
		private DataGridViewCheckBoxColumn colSort;
		private DataGridViewTextBoxColumn colName;
		private DataGridViewCheckBoxColumn colDescending;
		private Button btnUp;
		private Button btnDown;
		private CheckBox chkWithHierarchy;
		private Button btnOK;
		private Button btnCancel;

		/// <summary>
		/// Empty arrays rather than null, so a caller that reads the results after Cancel gets zero
		/// columns.
		/// </summary>
		private Column[] _SelectedColumns = new Column[0];
		private ColumnSortMode[] _SortModes = new ColumnSortMode[0];

		public frmColumnSortParams()
		{
			SuspendLayout();
			dgvColumns = new DataGridView();
			colSort = new DataGridViewCheckBoxColumn();
			colName = new DataGridViewTextBoxColumn();
			colDescending = new DataGridViewCheckBoxColumn();
			colSort.HeaderText = GuiManager.StringTable.Get("frmColumnSortParams_Sort");
			colSort.Width = 50;
			colName.HeaderText = GuiManager.StringTable.Get("frmColumnSortParams_Column");
			colName.ReadOnly = true;
			colName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			colDescending.HeaderText = GuiManager.StringTable.Get("frmColumnSortParams_Descending");
			colDescending.Width = 80;
			dgvColumns.Columns.AddRange(new DataGridViewColumn[] { colSort, colName, colDescending });
			dgvColumns.AllowUserToAddRows = false;
			dgvColumns.AllowUserToDeleteRows = false;
			dgvColumns.RowHeadersVisible = false;
			dgvColumns.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			dgvColumns.MultiSelect = false;
			dgvColumns.Location = new Point(10, 10);
			dgvColumns.Size = new Size(300, 220);
			btnUp = new Button();
			btnDown = new Button();
			btnUp.Location = new Point(316, 10);
			btnUp.Text = GuiManager.StringTable.Get("frmColumnSortParams_Up");
			btnUp.Click += new EventHandler(handle_btnUp_Click);
			btnDown.Location = new Point(316, 40);
			btnDown.Text = GuiManager.StringTable.Get("frmColumnSortParams_Down");
			btnDown.Click += new EventHandler(handle_btnDown_Click);
			chkWithHierarchy = new CheckBox();
			chkWithHierarchy.AutoSize = true;
			chkWithHierarchy.Location = new Point(10, 238);
			chkWithHierarchy.Text = GuiManager.StringTable.Get("frmColumnSortParams_WithHierarchy");
			btnOK = new Button();
			btnCancel = new Button();
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Location = new Point(235, 266);
			btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			btnOK.Click += new EventHandler(handle_btnOK_Click);
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(316, 266);
			btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
			Controls.AddRange(new Control[] { dgvColumns, btnUp, btnDown, chkWithHierarchy, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			ClientSize = new Size(400, 298);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			Text = GuiManager.StringTable.Get("frmColumnSortParams_Caption");
			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// Lists the columns of the layer, none of them chosen.
		/// </summary>
		public void Init(Column[] layerColumns)
		{
			// Clearing first keeps a second Init from adding duplicate rows; a null list leaves
			// the grid empty.
			dgvColumns.Rows.Clear();
			if (layerColumns == null) return;
			foreach (Column column in layerColumns)
			{
				// The values follow the grid's column order: sort unchecked, the name, ascending.
				// The Tag carries the Column object, so OK returns the column itself and never has
				// to match it by name.
				int row = dgvColumns.Rows.Add(false, column.Name, false);
				dgvColumns.Rows[row].Tag = column;
			}
		}

		/// <summary>
		/// The chosen columns in the order they are listed; set when the dialog is closed with OK.
		/// </summary>
		public Column[] SelectedColumns
		{
			get { return _SelectedColumns; }
		}

		/// <summary>
		/// The sort mode of each chosen column.
		/// </summary>
		public ColumnSortMode[] SortModes
		{
			get { return _SortModes; }
		}

		public bool WithHierarchy
		{
			get { return chkWithHierarchy.Checked; }
		}

		private void handle_btnOK_Click(object sender, EventArgs e)
		{
			// Commits a check box that is still being edited, so the loop below reads its current
			// value.
			dgvColumns.EndEdit();
			List<Column> columns = new List<Column>();
			List<ColumnSortMode> modes = new List<ColumnSortMode>();
			foreach (DataGridViewRow row in dgvColumns.Rows)
			{
				// Using true.Equals treats a null or non-bool cell value as unchecked, with no
				// cast that could throw. Cells[0] is the sort box and Cells[2] is the descending
				// box.
				if (true.Equals(row.Cells[0].Value))
				{
					columns.Add((Column)row.Tag);
					// Example: rows A (sort, descending), B (not sorted) and C (sort) give columns
					// [A, C] and modes [Down, Up].
					modes.Add(true.Equals(row.Cells[2].Value) ? ColumnSortMode.Down : ColumnSortMode.Up);
				}
			}
			_SelectedColumns = columns.ToArray();
			_SortModes = modes.ToArray();
		}

		private void moveSelectedRow(int delta)
		{
			// With an empty grid there is no current row, so nothing is moved.
			if (dgvColumns.CurrentRow == null) return;
			// Commits a pending edit before the row is taken out of the grid.
			dgvColumns.EndEdit();
			int index = dgvColumns.CurrentRow.Index;
			int target = index + delta;
			// Moving the first row up (target -1) or the last row down (target equals Count) is
			// ignored.
			if (target < 0 || target >= dgvColumns.Rows.Count) return;
			DataGridViewRow row = dgvColumns.Rows[index];
			dgvColumns.Rows.RemoveAt(index);
			// The same row object is inserted again, so its check boxes and Tag move with it.
			dgvColumns.Rows.Insert(target, row);
			// Keeps the moved row current, so repeated clicks keep moving the same row.
			dgvColumns.CurrentCell = dgvColumns.Rows[target].Cells[1];
		}

		private void handle_btnUp_Click(object sender, EventArgs e)
		{
			moveSelectedRow(-1);
		}

		private void handle_btnDown_Click(object sender, EventArgs e)
		{
			moveSelectedRow(1);
		}
	}
}
