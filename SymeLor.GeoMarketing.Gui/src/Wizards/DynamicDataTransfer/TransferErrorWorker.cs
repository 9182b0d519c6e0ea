using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.DynamicWizard;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer
{
	/// <summary>
	/// Worker of the data transfer wizard that lists the source rows the transfer could not use.
	/// The first table of the handler's error set holds the rows (column 0 is the source row
	/// index, hidden), the second one the error code of each cell: codes starting with "M" are
	/// match errors (no or no unique partner in the target layer), "F" marks a format error.
	/// The correcting step calls the actions on the selected rows.
	/// </summary>
	internal class TransferErrorWorker : BaseWorker
	{
		public delegate void SelectionChangedEventHandler(bool matchError, bool formatError);

		private TransferHandler _TransferHandler;
		private DataTable _ErrorMetaData;
		private BindingSource _BindingSource;
		private DataGridView dataGridView1;

		internal event SelectionChangedEventHandler SelectionChanged;

		public TransferErrorWorker()
		{
			this.dataGridView1 = new DataGridView();
			this.dataGridView1.Dock = DockStyle.Fill;
			this.dataGridView1.AllowUserToAddRows = false;
			this.dataGridView1.AllowUserToDeleteRows = false;
			this.dataGridView1.ReadOnly = false;
			this.dataGridView1.SelectionMode = DataGridViewSelectionMode.CellSelect;
			this.dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
			this.dataGridView1.CellFormatting += new DataGridViewCellFormattingEventHandler(this.dataGridView1_CellFormatting);
			this.dataGridView1.SelectionChanged += new EventHandler(this.dataGridView1_SelectionChanged);
			this.Controls.Add(this.dataGridView1);
			this.BackColor = Color.White;
		}

		public void Initialize(TransferHandler transferHandler)
		{
			if (_TransferHandler != null && _TransferHandler.DataImporter != null)
				_TransferHandler.DataImporter.ErrorSetChanged -= Handle_DataImporter_ErrorSetChanged;
			_TransferHandler = transferHandler;
			_TransferHandler.DataImporter.ErrorSetChanged += Handle_DataImporter_ErrorSetChanged;
		}

		protected override void Dispose(bool disposing)
		{
			if (_TransferHandler != null && _TransferHandler.DataImporter != null)
				_TransferHandler.DataImporter.ErrorSetChanged -= Handle_DataImporter_ErrorSetChanged;
			if (disposing && _BindingSource != null)
				_BindingSource.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Shows the current error set; a transfer has no address or coordinate errors, so the
		/// list is the only control the worker needs.
		/// </summary>
		public void ShowNecessaryErrorControl()
		{
			Handle_DataImporter_ErrorSetChanged(this, EventArgs.Empty);
		}

		internal void Retry()
		{
			List<int> rows = GetSelectedSourceRows();
			RemoveBindingSource();
			try { _TransferHandler.Correct(rows.ToArray()); }
			finally { AttachBindingSource(); }
		}

		internal void MatchToNext() { MatchAgain(LayerImportMatching.ChooseNext); }

		internal void MatchToPrevious() { MatchAgain(LayerImportMatching.ChoosePrev); }

		internal void MatchToNearest() { MatchAgain(LayerImportMatching.ChooseNearest); }

		/// <summary>Format errors of the selected rows become 0 and the rows are tried again.</summary>
		internal void FormatZero() { FormatAgain(true); }

		/// <summary>Format errors of the selected rows become empty and the rows are tried again.</summary>
		internal void FormatEmpty() { FormatAgain(false); }

		internal void RemoveSelected()
		{
			List<int> rows = GetSelectedSourceRows();
			RemoveBindingSource();
			try { _TransferHandler.RemoveErrors(rows.ToArray()); }
			finally { AttachBindingSource(); }
		}

		internal void FireSelectionChanged()
		{
			if (SelectionChanged == null)
				return;
			bool match = false, format = false;
			foreach (DataGridViewCell cell in dataGridView1.SelectedCells)
			{
				string code = ErrorCode(cell.RowIndex, cell.ColumnIndex);
				match |= code.StartsWith("M");
				format |= code.StartsWith("F");
			}
			SelectionChanged(match, format);
		}

		private void MatchAgain(LayerImportMatching matchType)
		{
			List<int> rows = GetSelectedSourceRows();
			RemoveBindingSource();
			try { _TransferHandler.Correct(rows.ToArray(), matchType); }
			finally { AttachBindingSource(); }
		}

		private void FormatAgain(bool zero)
		{
			List<int> gridRows = new List<int>();
			foreach (DataGridViewCell cell in dataGridView1.SelectedCells)
			{
				if (!gridRows.Contains(cell.RowIndex))
					gridRows.Add(cell.RowIndex);
			}
			List<int> sourceRows = new List<int>();
			foreach (int row in gridRows)
			{
				for (int i = 0; i < dataGridView1.ColumnCount; i++)
				{
					if (ErrorCode(row, i).StartsWith("F"))
						dataGridView1.Rows[row].Cells[i].Value = zero ? (object)0 : DBNull.Value;
				}
				sourceRows.Add((int)dataGridView1.Rows[row].Cells[0].Value);
			}
			RemoveBindingSource();
			try { _TransferHandler.Correct(sourceRows.ToArray()); }
			finally { AttachBindingSource(); }
		}

		/// <summary>The source rows of all rows that have a selected cell.</summary>
		private List<int> GetSelectedSourceRows()
		{
			List<int> rows = new List<int>();
			foreach (DataGridViewCell cell in dataGridView1.SelectedCells)
			{
				int sourceRow = (int)dataGridView1.Rows[cell.RowIndex].Cells[0].Value;
				if (!rows.Contains(sourceRow))
					rows.Add(sourceRow);
			}
			return rows;
		}

		private string ErrorCode(int row, int col)
		{
			if (_ErrorMetaData == null || row < 0 || col < 0 || row >= _ErrorMetaData.Rows.Count || col >= _ErrorMetaData.Columns.Count)
				return "";
			return _ErrorMetaData.Rows[row][col].ToString().Trim().ToUpper();
		}

		private void RemoveBindingSource()
		{
			dataGridView1.DataSource = null;
		}

		private void AttachBindingSource()
		{
			if (_BindingSource != null)
				_BindingSource.ResetBindings(true);
			dataGridView1.DataSource = _BindingSource;
			if (dataGridView1.Columns.Count > 0)
				dataGridView1.Columns[0].Visible = false; // the source row index
		}

		private void Handle_DataImporter_ErrorSetChanged(object sender, EventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler(Handle_DataImporter_ErrorSetChanged), sender, e);
				return;
			}
			dataGridView1.DataSource = null;
			if (_BindingSource != null)
				_BindingSource.Dispose();
			_BindingSource = new BindingSource();
			_BindingSource.DataSource = _TransferHandler.ImportErrors.Tables[0];
			_ErrorMetaData = _TransferHandler.ImportErrors.Tables.Count > 1 ? _TransferHandler.ImportErrors.Tables[1] : null;
			AttachBindingSource();
			FireSelectionChanged();
		}

		/// <summary>Cells with an error are shown on a coloured background.</summary>
		private void dataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			string code = ErrorCode(e.RowIndex, e.ColumnIndex);
			if (code.StartsWith("M"))
				e.CellStyle.BackColor = Color.MistyRose;
			else if (code.StartsWith("F"))
				e.CellStyle.BackColor = Color.LightYellow;
		}

		private void dataGridView1_SelectionChanged(object sender, EventArgs e)
		{
			if (Wizard == null)
				return;
			FireSelectionChanged();
		}
	}
}
