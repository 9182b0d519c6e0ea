/*
 * Lists the rows that failed during an import, lets the user select error cells and repair them,
 * and passes each repair back to the import handler. Initialize subscribes to the importer's
 * error-set notification. Each notification rebinds the grid to table 0 of the handler's
 * ImportErrors and keeps table 1 as per-cell error codes: codes starting with "M" mark match
 * errors, and format codes mark cells to edit. Selecting a single match cell shows the one fix
 * panel that fits the import and match mode, and that panel's callback writes the fix and calls
 * Correct for the row. The bulk actions read source row numbers from hidden column 0 before
 * detaching the grid for Correct, then reattach it.
 */
namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    using MatchConfiguration = SymeLor.GeoMarketing.Api.Import.MatchConfiguration;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics;
	using System.Drawing;
	using System.Drawing.Printing;
	using System.Linq;
	using System.Windows.Forms;

	using SymeLor.GeoMarketing.Api;
	using SymeLor.GeoMarketing.Api.Geocoding;
	using SymeLor.GeoMarketing.Api.Import;
	using SymeLor.GeoMarketing.Gui.DynamicWizard;
	using SymeLor.GeoMarketing.Interfaces;
	using SymeLor.GeoMarketing.Reporting;
	using SymeLor.GeoMarketing.Shared;

	internal partial class ErrorWorker : BaseWorker
	{
		#region Delegates

		/// <summary>
		/// Carries two flags for the current selection: whether it touches a match error and
		/// whether it touches a format error.
		/// </summary>
		public delegate void SelectionChangedEventHandler(bool matchError, bool formatError);

		#endregion

		#region Fields

		/// <summary>
		/// One-shot guard for dataGridView1_RowsAdded, so the automatic first-cell selection
		/// happens only once per worker.
		/// </summary>
		private bool _Initialized;

		/// <summary>
		/// Set by Initialize; almost every other member dereferences it, so Initialize must run
		/// before the worker is shown or the grid raises events.
		/// </summary>
		private DynamicImportHandler _DataHandler;

		/// <summary>
		/// Table 1 of the handler's ImportErrors, replaced on each error-set change. Its rows are
		/// indexed by grid row index, and each cell holds the error code for the matching data
		/// cell, or an empty value.
		/// </summary>
		private DataTable _ErrorMetaData;

		/// <summary>
		/// Wraps table 0 of ImportErrors and is recreated on every error-set change.
		/// AttachBindingSource and the ResetBindings calls reuse it, so it must have been created
		/// by Handle_DataImporter_ErrorSetChanged first.
		/// </summary>
		private BindingSource _BindingSource;

		/// <summary>
		/// Raised through FireSelectionChanged with (match, format) after every selection
		/// evaluation.
		/// </summary>
		internal event SelectionChangedEventHandler SelectionChanged;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Builds the designer layout, then sets a neutral starting state that
		/// ShowNecessaryErrorControl and the selection handler later adjust.
		/// </summary>
		public ErrorWorker()
		{
			InitializeComponent();

			// panels
			fixErrors_AddressesControl1.Dock = DockStyle.Fill;
			// All four fix controls fill the same match panel, so they overlap and only their
			// Visible flags decide which one the user sees.
			fixErrors_CoordinatesControl1.Dock = DockStyle.Fill;
			fixErrors_DataImportControl1.Dock = DockStyle.Fill;
			fixErrors_PlzControl1.Dock = DockStyle.Fill;

			// The address control is the default choice until ShowNecessaryErrorControl picks the
			// one that fits the import mode.
			fixErrors_AddressesControl1.Visible = true;
			fixErrors_CoordinatesControl1.Visible = false;
			fixErrors_DataImportControl1.Visible = false;
			fixErrors_PlzControl1.Visible = false;

			// The match panel starts hidden, and the errors panel takes its height. Every later
			// toggle pairs Visible with a matching += or -= of pnlMatchLayer.Height, so the two
			// panels keep the same combined height.
			pnlMatchLayer.Visible = false;
			pnlErrors.Height += pnlMatchLayer.Height;

			// Spreadsheet
			dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;

			// control
			this.BackColor = Color.White;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">
		///   true if managed resources should be disposed; otherwise, false.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			// The importer's event holds a delegate to this control; removing it stops later
			// error-set changes from reaching a disposed grid.
			if (_DataHandler != null && _DataHandler.DataImporter != null)
			{
				_DataHandler.DataImporter.ErrorSetChanged -= Handle_DataImporter_ErrorSetChanged;
			}
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		public void Initialize(DynamicImportHandler dataHandler)
		{
			// Re-initialising with another handler first detaches from the previous importer, so
			// only one importer feeds this grid.
			if (_DataHandler != null && _DataHandler.DataImporter != null)
			{
				_DataHandler.DataImporter.ErrorSetChanged -= Handle_DataImporter_ErrorSetChanged;
			}
			_DataHandler = dataHandler;
			// From now on each change of the importer's error set rebinds the grid through
			// Handle_DataImporter_ErrorSetChanged.
			_DataHandler.DataImporter.ErrorSetChanged += Handle_DataImporter_ErrorSetChanged;

			// Selection
			this.dataGridView1.CellFormatting += new DataGridViewCellFormattingEventHandler(dataGridView1_CellFormatting);
			// The first error set is loaded when the worker is shown, not here; see
			// ErrorWorker_WorkerShown.
			this.WorkerShown += ErrorWorker_WorkerShown;

			// Fix Error S-Controls
			fixErrors_AddressesControl1.Initialize(_DataHandler);
			// All four fix controls share the same handler, so a fix made in any of them runs
			// through the same Correct calls.
			fixErrors_CoordinatesControl1.Initialize(_DataHandler);
			fixErrors_DataImportControl1.Initialize(_DataHandler);
			fixErrors_PlzControl1.Initialize(_DataHandler);
		}

		#endregion

		/// <summary>
		/// Leaves exactly one fix control visible in the match panel. DataImport mode always wins.
		/// Otherwise only the first point's match mode decides, and a mode outside the four handled
		/// ones leaves visibility unchanged.
		/// </summary>
		public void ShowNecessaryErrorControl()
		{
			if (_DataHandler.ImportMode == DataImportMode.DataImport)
			{
				this.fixErrors_DataImportControl1.Visible = true;
				this.fixErrors_CoordinatesControl1.Visible = false;
				this.fixErrors_AddressesControl1.Visible = false;
				this.fixErrors_PlzControl1.Visible = false;

				fixErrors_DataImportControl1.InitializeTargetLayer();
			}
			else
			{
				// Post and Community both use the postcode control. The single '|' evaluates both
				// comparisons but gives the same result as '||'.
				if (_DataHandler.FirstPointConfiguration.MatchMode == ImportPositionMode.Post |
					_DataHandler.FirstPointConfiguration.MatchMode == ImportPositionMode.Community)
				{
					this.fixErrors_DataImportControl1.Visible = false;
					this.fixErrors_CoordinatesControl1.Visible = false;
					this.fixErrors_PlzControl1.Visible = true;
					this.fixErrors_AddressesControl1.Visible = false;

					fixErrors_PlzControl1.InitializeTargetLayer();
				}
				else if (_DataHandler.FirstPointConfiguration.MatchMode == ImportPositionMode.Address)
				{
					this.fixErrors_DataImportControl1.Visible = false;
					this.fixErrors_CoordinatesControl1.Visible = false;
					this.fixErrors_PlzControl1.Visible = false;
					this.fixErrors_AddressesControl1.Visible = true;
				}
				else if (_DataHandler.FirstPointConfiguration.MatchMode == ImportPositionMode.LatitudeLongitude)
				{
					this.fixErrors_DataImportControl1.Visible = false;
					this.fixErrors_CoordinatesControl1.Visible = true;
					this.fixErrors_PlzControl1.Visible = false;
					this.fixErrors_AddressesControl1.Visible = false;
				}
				else if (_DataHandler.FirstPointConfiguration.MatchMode == ImportPositionMode.LongitudeLatitude)
				{
					this.fixErrors_DataImportControl1.Visible = false;
					this.fixErrors_CoordinatesControl1.Visible = true;
					this.fixErrors_PlzControl1.Visible = false;
					this.fixErrors_AddressesControl1.Visible = false;
				}
			}
			// Re-evaluates the current selection so that the match panel and SelectionChanged
			// subscribers match the newly chosen control.
			dataGridView1_SelectionChanged(this, EventArgs.Empty);
		}


		/// <summary>
		/// Re-runs correction for the selected rows with their current values. Source rows are
		/// collected before RemoveBindingSource, because with DataSource null the grid has no rows
		/// left to read column 0 from.
		/// </summary>
		internal void Retry()
		{
			this.dataGridView1.SuspendLayout();
			List<int> selectedRows = GetSelectedSourceRows();
			this.RemoveBindingSource();
			this._DataHandler.Correct(selectedRows.ToArray());
			this.AttachBindingSource();
			this.dataGridView1.ResumeLayout();
			// Passing true also refreshes the column metadata, so the grid picks up any structural
			// change made by Correct.
			this._BindingSource.ResetBindings(true);
		}



		internal void RetryIgnoringQuality()
		{
			this.dataGridView1.SuspendLayout();
			List<int> selectedRows = GetSelectedSourceRows();
			this.RemoveBindingSource();
			// The quality override is raised only around this one Correct call and lowered again
			// before the grid is reattached.
			this._DataHandler.OverrideAddressQuality = true;
			this._DataHandler.Correct(selectedRows.ToArray());
			this._DataHandler.OverrideAddressQuality = false;
			this.AttachBindingSource();
			this.dataGridView1.ResumeLayout();
			this._BindingSource.ResetBindings(true);
		}

		/// <summary>
		/// MatchToNext, MatchToPrevious and MatchToNearest differ only in the LayerImportMatching
		/// strategy handed to ImportAgain, which does the detach, correct and reattach work.
		/// </summary>
		internal void MatchToNext()
		{
			this.dataGridView1.SuspendLayout();
			this.ImportAgain(LayerImportMatching.ChooseNext);
			this.dataGridView1.ResumeLayout();
			this._BindingSource.ResetBindings(true);
		}

		internal void MatchToPrevious()
		{
			this.dataGridView1.SuspendLayout();
			this.ImportAgain(LayerImportMatching.ChoosePrev);
			this.dataGridView1.ResumeLayout();
			this._BindingSource.ResetBindings(true);
		}

		internal void MatchToNearest()
		{
			this.dataGridView1.SuspendLayout();
			this.ImportAgain(LayerImportMatching.Nearest);
			this.dataGridView1.ResumeLayout();
			this._BindingSource.ResetBindings(true);
		}

		/// <summary>
		/// Overwrites the format-error cells of the selection with 0 before correcting; FormatEmpty
		/// does the same with DBNull.
		/// </summary>
		internal void FormatZero()
		{
			this.dataGridView1.SuspendLayout();
			this.ImportAgain(true);
			this.dataGridView1.ResumeLayout();
			this._BindingSource.ResetBindings(true);
		}

		internal void FormatEmpty()
		{
			this.dataGridView1.SuspendLayout();
			this.ImportAgain(false);
			this.dataGridView1.ResumeLayout();
			this._BindingSource.ResetBindings(true);
		}

		/// <summary>
		/// Drops the selected rows from the error set through the handler, following the same read,
		/// detach, call, reattach order as Retry.
		/// </summary>
		internal void RemoveSelected()
		{
			this.dataGridView1.SuspendLayout();
			List<int> selectedRows = GetSelectedSourceRows();
			this.RemoveBindingSource();
			this._DataHandler.RemoveErrors(selectedRows.ToArray());
			this.AttachBindingSource();
			this.dataGridView1.ResumeLayout();
			this._BindingSource.ResetBindings(true);
		}

		/// <summary>
		/// Reports whether the selection touches any "M" (match) or "F" (format) code. It checks in
		/// a fixed order (all cells, whole rows, whole columns, single cells), uses the first case
		/// that applies, and returns as soon as both flags are true.
		/// </summary>
		private void GetSelectedErrorTypes(out bool format, out bool match)
		{
			format = false;
			match = false;

			// Passing true counts invisible cells too, so the hidden OID column must also be
			// selected for this case.
			if (this.dataGridView1.AreAllCellsSelected(true))
			{
				// all cells
				for (int iRow = 0; iRow < _ErrorMetaData.Rows.Count; iRow++)
				{
					object[] errorMetaRow = this._ErrorMetaData.Rows[iRow].ItemArray;
					for (int j = 0; j < errorMetaRow.Length; j++)
					{
						if (errorMetaRow[j] is string && ((string)errorMetaRow[j]).StartsWith("M"))
						{
							match = true;
						}
						if (errorMetaRow[j] is string && ((string)errorMetaRow[j]).StartsWith("F"))
						{
							format = true;
						}
						if (match && format)
						{
							return;
						}
					}
				}

				return;
			}

			int countRows = this.dataGridView1.Rows.GetRowCount(DataGridViewElementStates.Selected);
			if (countRows > 0)
			{
				// Uses the grid row index directly as the metadata row index, so both tables are
				// read in the same row order.
				for (int iRow = 0; iRow < countRows; iRow++)
				{
					var row = this.dataGridView1.SelectedRows[iRow].Index;

					object[] errorMetaRow = this._ErrorMetaData.Rows[row].ItemArray;
					for (int j = 0; j < errorMetaRow.Length; j++)
					{
						if (errorMetaRow[j] is string && ((string)errorMetaRow[j]).StartsWith("M"))
						{
							match = true;
						}
						if (errorMetaRow[j] is string && ((string)errorMetaRow[j]).StartsWith("F"))
						{
							format = true;
						}
						if (match && format)
						{
							return;
						}
					}
				}
				return;
			}

			int countColumns = this.dataGridView1.Columns.GetColumnCount(DataGridViewElementStates.Selected);
			if (countColumns > 0)
			{
				// Whole-column selection scans every metadata row, but only in the selected
				// columns; grid column indices are used as metadata indices unchanged.
				List<int> selectedColumns = new List<int>();
				for (int i = 0; i < countColumns; i++)
				{
					selectedColumns.Add(this.dataGridView1.SelectedColumns[i].Index);
				}

				// http://stackoverflow.com/questions/5571135/c-sharp-datagridview-how-to-allow-copy-and-adding-rows-but-not-delete-non-selec
				for (int iRow = 0; iRow < _ErrorMetaData.Rows.Count; iRow++)
				{
					object[] errorMetaRow = this._ErrorMetaData.Rows[iRow].ItemArray;
					foreach (var iCol in selectedColumns)
					{
						if (errorMetaRow[iCol] is string && ((string)errorMetaRow[iCol]).StartsWith("M"))
						{
							match = true;
						}
						if (errorMetaRow[iCol] is string && ((string)errorMetaRow[iCol]).StartsWith("F"))
						{
							format = true;
						}
						if (match && format)
						{
							return;
						}
					}
				}
				return;
			}

			int count = this.dataGridView1.GetCellCount(DataGridViewElementStates.Selected);
			if (count > 0)
			{
				for (int i = 0; i < count; i++)
				{
					DataGridViewCell cell = this.dataGridView1.SelectedCells[i];

					int row = cell.RowIndex;
					int col = cell.ColumnIndex;

					// Skips cells whose row has no metadata row, rather than indexing past the
					// table.
					if (this._ErrorMetaData.Rows.Count > row)
					{
						object meta = this._ErrorMetaData.Rows[row].ItemArray[col];
						if (meta is string && ((string)meta).StartsWith("M"))
						{
							match = true;
						}
						if (meta is string && ((string)meta).StartsWith("F"))
						{
							format = true;
						}
						if (match && format)
						{
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Does no work when nobody listens. The out arguments follow GetSelectedErrorTypes' order
		/// (format, then match), and the event is raised as (match, format).
		/// </summary>
		internal void FireSelectionChanged()
		{
			if (SelectionChanged != null)
			{
				bool match;
				bool format;
				this.GetSelectedErrorTypes(out format, out match);
				SelectionChanged(match, format);
			}
		}

		/// <summary>
		/// Re-matches the selected source rows using the given layer-matching strategy, with a
		/// cancellable progress display whose maximum is the row count: five selected rows run from
		/// 0 to 5.
		/// </summary>
		private void ImportAgain(LayerImportMatching matchType)
		{
			this.dataGridView1.SuspendLayout();
			List<int> sourceRowIndices = GetSelectedSourceRows();

			Progress progress = new Progress("Progress_CorrectImportErrors", 0, sourceRowIndices.Count);
			progress.Text = GuiManager.StringTable.Get("Progress_CorrectImportErrors");
			progress.CanCancel = true;

			try
			{
				// Detaching happens inside try, so the finally block reattaches the grid and
				// resets the progress even if Correct throws.
				this.RemoveBindingSource();

				GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStart(progress);

				_DataHandler.Correct(sourceRowIndices.ToArray(), matchType, progress);
			}
			finally
			{
				this.AttachBindingSource();
				GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressReset(progress);
			}

			this.dataGridView1.ResumeLayout();
		}

		/// <summary>
		/// Turns the grid selection into source row numbers read from column 0. Whole rows give
		/// their own values. Selecting all cells or any whole column gives every grid row.
		/// Otherwise selected cells are grouped by row: cells at rows 2, 2 and 4 yield the values
		/// of rows 2 and 4 only.
		/// </summary>
		private List<int> GetSelectedSourceRows()
		{
			List<int> sourceRowIndices = new List<int>();
			int countRows = this.dataGridView1.Rows.GetRowCount(DataGridViewElementStates.Selected);

			if (countRows > 0)
			{
				for (int iRow = 0; iRow < countRows; iRow++)
				{
					// Column 0 is cast straight to int, so it must hold an integer row number in
					// every bound row.
					sourceRowIndices.Add((int)this.dataGridView1.SelectedRows[iRow].Cells[0].Value);
				}
			}
			else
			{
				if (this.dataGridView1.AreAllCellsSelected(true) || this.dataGridView1.Columns.GetColumnCount(DataGridViewElementStates.Selected) > 0)
				{
					for (int iRow = 0; iRow < this.dataGridView1.Rows.Count; iRow++)
					{
						int selectedVal = (int)this.dataGridView1.Rows[iRow].Cells[0].Value;

						sourceRowIndices.Add(selectedVal);
					}
				}
				else
				{
					int count = this.dataGridView1.GetCellCount(DataGridViewElementStates.Selected);

					if (count > 0)
					{
						// Tracks grid row indices already added, so that several selected cells in
						// one row produce one entry.
						Dictionary<int, bool> isAlreadyUsed = new Dictionary<int, bool>();
						for (int iCell = 0; iCell < count; iCell++)
						{
							DataGridViewRow row = this.dataGridView1.SelectedCells[iCell].OwningRow;

							int rowIndex = row.Index;
							if (!isAlreadyUsed.ContainsKey(rowIndex))
							{
								isAlreadyUsed.Add(rowIndex, true);

								var selectedVal = (int)row.Cells[0].Value;
								sourceRowIndices.Add(selectedVal);
							}
						}
					}
				}
			}
			return sourceRowIndices;
		}

		/// <summary>
		/// Clears the format-error cells of the selected rows to 0 or DBNull, then calls Correct on
		/// their source rows. Each branch keeps pairs of grid row index (for writing cells, which
		/// needs the attached grid) and source row number (for Correct).
		/// </summary>
		private void ImportAgain(bool zero)
		{
			this.dataGridView1.SuspendLayout();
			int countRows = this.dataGridView1.Rows.GetRowCount(DataGridViewElementStates.Selected);
			if (countRows > 0)
			{
				List<KeyValuePair<int, int>> changedSourceRow = new List<KeyValuePair<int, int>>();

				for (int iRow = 0; iRow < countRows; iRow++)
				{
					KeyValuePair<int, int> pair = new KeyValuePair<int, int>(this.dataGridView1.SelectedRows[iRow].Index, (int)(this.dataGridView1.SelectedRows[iRow].Cells[0].Value));
					changedSourceRow.Add(pair);
				}

				// The maximum is twice the row count, so the reset loop fills half the bar and
				// Correct the rest: with 3 rows the loop steps to 3 of 6.
				Progress progress = new Progress("Progress_CorrectImportErrors", 0, changedSourceRow.Count * 2);
				progress.Text = GuiManager.StringTable.Get("Progress_CorrectImportErrors");
				progress.CanCancel = true;

				bool cancelled = false;
				try
				{
					GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStart(progress);

					foreach (var row in changedSourceRow)
					{
						// Cell values are written while the grid is still bound, because
						// ResetFormatError addresses cells by grid row index.
						this.ResetFormatError(row.Key, zero);

						progress.Value++;
						GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);

						if (progress.Cancelled)
						{
							cancelled = true;
							break;
						}
					}

					// The grid is detached even after a cancel, so the finally block always
					// reattaches it to a fresh binding.
					this.RemoveBindingSource();

					// A cancel keeps the cells already cleared but skips Correct for all rows.
					if (!cancelled)
					{
						List<int> SourceRowsToFix = new List<int>();
						foreach (var row in changedSourceRow)
						{
							SourceRowsToFix.Add(row.Value);
						}

						_DataHandler.Correct(SourceRowsToFix.ToArray(), progress);
					}
				}
				finally
				{
					GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressReset(progress);
					this.AttachBindingSource();
				}
			}
			else if (this.dataGridView1.AreAllCellsSelected(true))
			{
				List<KeyValuePair<int, int>> changedSourceRow = new List<KeyValuePair<int, int>>();
				for (int iRow = 0; iRow < this.dataGridView1.Rows.Count; iRow++)
				{
					KeyValuePair<int, int> pair = new KeyValuePair<int, int>(iRow, (int)(this.dataGridView1.Rows[iRow].Cells[0].Value));
					changedSourceRow.Add(pair);
				}

				Progress progress = new Progress("Progress_CorrectImportErrors", 0, changedSourceRow.Count * 2);
				progress.Text = GuiManager.StringTable.Get("Progress_CorrectImportErrors");
				progress.CanCancel = true;

				bool cancelled = false;
				try
				{
					GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStart(progress);

					foreach (KeyValuePair<int, int> row in changedSourceRow)
					{
						this.ResetFormatError(row.Key, zero);
						GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);

						if (progress.Cancelled)
						{
							cancelled = true;
							break;
						}
					}

					this.RemoveBindingSource();

					if (!cancelled)
					{
						List<int> SourceRowsToFix = new List<int>();
						foreach (var row in changedSourceRow)
						{
							SourceRowsToFix.Add(row.Value);
						}

						_DataHandler.Correct(SourceRowsToFix.ToArray(), progress);
					}
				}
				finally
				{
					this.AttachBindingSource();
					GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressReset(progress);
				}
			}
			else
			{
				int count = this.dataGridView1.GetCellCount(DataGridViewElementStates.Selected);
				if (count > 0)
				{
					// Keeps each selected cell's row only once, so a row with several selected
					// cells is cleared and corrected one time.
					List<int> uniqueCSVRows = new List<int>();
					List<KeyValuePair<int, int>> changedSourceRow = new List<KeyValuePair<int, int>>();

					for (int iCell = 0; iCell < count; iCell++)
					{
						int rowInd = this.dataGridView1.SelectedCells[iCell].RowIndex;
						if (!uniqueCSVRows.Contains(rowInd))
						{
							// Key: row index in data grid view
							// Value: value of the OID column 
							var pair = new KeyValuePair<int, int>(rowInd, (int)dataGridView1.Rows[rowInd].Cells[0].Value);
							changedSourceRow.Add(pair);
							uniqueCSVRows.Add(rowInd);
						}
					}

					Progress progress = new Progress("Progress_CorrectImportErrors", 0, changedSourceRow.Count * 2);
					progress.Text = GuiManager.StringTable.Get("Progress_CorrectImportErrors");
					progress.CanCancel = true;

					bool cancelled = false;
					try
					{
						GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStart(progress);

						foreach (KeyValuePair<int, int> row in changedSourceRow)
						{
							this.ResetFormatError(row.Key, zero);
							GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);

							if (progress.Cancelled)
							{
								cancelled = true;
								break;
							}
						}

						this.RemoveBindingSource();

						if (!cancelled)
						{
							List<int> SourceRowsToFix = new List<int>();
							foreach (var row in changedSourceRow)
							{
								SourceRowsToFix.Add(row.Value);
							}

							_DataHandler.Correct(SourceRowsToFix.ToArray(), progress);
						}
					}
					finally
					{
						this.AttachBindingSource();
						GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressReset(progress);
					}
				}
			}
			this.dataGridView1.ResumeLayout();
		}

		/// <summary>
		/// Sets every cell of one grid row whose metadata code is "F" (compared upper-cased) to 0
		/// or DBNull. Cells with other codes are left as they are.
		/// </summary>
		private void ResetFormatError(int row, bool zero)
		{
			for (int i = 0; i < dataGridView1.ColumnCount; i++)
			{
				if (_ErrorMetaData.Rows[row].ItemArray[i].ToString().ToUpper() == "F")
				{
					if (zero)
					{
						dataGridView1.Rows[row].Cells[i].Value = 0;
					}
					else
					{
						dataGridView1.Rows[row].Cells[i].Value = DBNull.Value;
					}
				}
			}
		}

		/// <summary>
		/// Decides from the selection which UI to show. A single format cell hides the match panel
		/// and starts editing. A single match cell shows the panel and loads the cell's data into
		/// the visible fix control. Any other selection hides the panel. Every path ends by raising
		/// SelectionChanged.
		/// </summary>
		private void dataGridView1_SelectionChanged(object sender, EventArgs e)
		{
			// Returns early while the worker is not yet part of a wizard.
			if (Wizard == null) return;
			int row = -1;
			int col = -1;
			string error_code = "";
			string error_value = "";

			// Only a selection of exactly one cell can open the match panel or start editing.
			bool one_selected = this.dataGridView1.GetCellCount(DataGridViewElementStates.Selected) == 1;
			if (one_selected)
			{
				DataGridViewCell viewcell = this.dataGridView1.SelectedCells[0];
				row = viewcell.RowIndex;
				col = viewcell.ColumnIndex;
				// Leaves error_code empty when the cell lies outside the metadata table, so it
				// falls into the hide-panel branch below.
				if (_ErrorMetaData.Rows.Count > row && _ErrorMetaData.Columns.Count > col)
				{
					error_code = _ErrorMetaData.Rows[row][col].ToString().ToUpper();
				}
				error_value = this.dataGridView1.SelectedCells[0].Value.ToString();
			}

			if (one_selected && (error_code.StartsWith("M") || error_code == ErrorCodes.FORMAT))
			{
				if (error_code == "F")
				{
					// show editable box
					if (pnlMatchLayer.Visible)
					{
						pnlMatchLayer.Visible = false;
						pnlErrors.Height += pnlMatchLayer.Height;
					}
					// Passing true selects the whole cell text, so typing replaces the bad value.
					this.dataGridView1.BeginEdit(true);
				}
				else if (error_code.StartsWith("M"))
				{
					// not already visible?
					if (pnlMatchLayer.Visible == false)
					{
						// show map
						pnlMatchLayer.Visible = true;
						// Opening the panel shrinks the errors panel by the same height, keeping
						// the layout total constant.
						pnlErrors.Height -= pnlMatchLayer.Height;
					}
				}
			}
			else
			{
				// not already hidden?
				if (pnlMatchLayer.Visible)
				{
					// -> Map is to hide!
					pnlMatchLayer.Visible = false;
					pnlErrors.Height += pnlMatchLayer.Height;
				}
				this.FireSelectionChanged();
				return;
			}
			// From here only match errors remain; format cells skip loading the fix controls.
			if (error_code != ErrorCodes.FORMAT)
			{
				if (_DataHandler.ImportMode == DataImportMode.DataImport)
				{
					// In DataImport mode the raw cell value goes to the data-import control, and
					// the trailing "2" marks the second side.
					this.fixErrors_DataImportControl1.SetMatchValue(error_value, error_code.EndsWith("2"));

					this.FireSelectionChanged();
					return;
				}

				bool second = false;
				MatchConfiguration term = _DataHandler.FirstPointConfiguration;
				// A code ending in "2" belongs to the second point, so that configuration's match
				// mode and the "_2" error codes are used.
				if (error_code.EndsWith("2"))
				{
					second = true;
					term = _DataHandler.SecondPointConfiguration.Value;
				}
				switch (term.MatchMode)
				{
					case ImportPositionMode.Post:
					case ImportPositionMode.Community:
						// PLZ stellt sich erst nach Fokuswechsel dar...
						// darum error_value==""
						this.fixErrors_PlzControl1.SetPlz(error_value, error_code.EndsWith("2"));
						break;
					case ImportPositionMode.Address:
						string plz;
						string city;
						string street = null;
						// Gathers postcode, city and street from the cells of the same row that
						// carry this side's match codes.
						this.GetAddress(row, second, out plz, out city, out street);
						this.fixErrors_AddressesControl1.SetAddress(plz, city, street);
						break;
					case ImportPositionMode.LatitudeLongitude:
						string lat;
						string lon = null;
						this.GetLatLon(row, second, out lat, out lon);
						// Both coordinate orders pass values to the control as (lon, lat); the
						// match mode only changes which cells GetLatLon reads, not the call.
						this.fixErrors_CoordinatesControl1.SetCoordinates(lon, lat);
						break;
					case ImportPositionMode.LongitudeLatitude:
						this.GetLatLon(row, second, out lat, out lon);
						this.fixErrors_CoordinatesControl1.SetCoordinates(lon, lat);
						break;
				}
			}
			this.FireSelectionChanged();
		}

		/// <summary>
		/// Scans one metadata row for this side's postcode, city and street match codes and reads
		/// the grid cells at those indices. A part with no code stays empty, and the scan stops
		/// once all three are found.
		/// </summary>
		private void GetAddress(int row, bool second, out string plz, out string city, out string street)
		{
			plz = "";
			city = "";
			street = "";

			string errCode_Plz = ErrorCodes.MATCH_POSTCODE_1;
			string errCode_City = ErrorCodes.MATCH_CITY_1;
			string errCode_Street = ErrorCodes.MATCH_STREET_1;
			bool foundPlz = false;
			bool foundCity = false;
			bool foundStreet = false;
			if (second)
			{
				errCode_Plz = ErrorCodes.MATCH_POSTCODE_2;
				errCode_City = ErrorCodes.MATCH_CITY_2;
				errCode_Street = ErrorCodes.MATCH_STREET_2;
			}

			object[] metaRow = this._ErrorMetaData.Rows[row].ItemArray;
			for (int iCell = 0; iCell < metaRow.Length; iCell++)
			{
				if (metaRow[iCell].Equals(errCode_Plz))
				{
					plz = this.dataGridView1.Rows[row].Cells[iCell].Value.ToString();
					foundPlz = true;
				}

				if (metaRow[iCell].Equals(errCode_City))
				{
					city = this.dataGridView1.Rows[row].Cells[iCell].Value.ToString();
					foundCity = true;
				}

				if (metaRow[iCell].Equals(errCode_Street))
				{
					street = this.dataGridView1.Rows[row].Cells[iCell].Value.ToString();
					foundStreet = true;
				}
				if (foundPlz && foundCity && foundStreet)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Reads the latitude and longitude cells of one grid row by finding this side's match
		/// codes in the metadata row. A missing coordinate stays empty.
		/// </summary>
		private void GetLatLon(int row, bool second, out string lat, out string lon)
		{
			lat = "";
			lon = "";

			string errCode_Lat = ErrorCodes.MATCH_LATITUDE_1;
			string errCode_Lon = ErrorCodes.MATCH_LONGITUDE_1;
			bool foundLat = false;
			bool foundLon = false;
			if (second)
			{
				errCode_Lat = ErrorCodes.MATCH_LATITUDE_2;
				errCode_Lon = ErrorCodes.MATCH_LONGITUDE_2;
			}

			object[] metaRow = this._ErrorMetaData.Rows[row].ItemArray;
			for (int iCell = 0; iCell < metaRow.Length; iCell++)
			{
				if (metaRow[iCell].Equals(errCode_Lat))
				{
					lat = this.dataGridView1.Rows[row].Cells[iCell].Value.ToString();
					foundLat = true;
				}

				if (metaRow[iCell].Equals(errCode_Lon))
				{
					lon = this.dataGridView1.Rows[row].Cells[iCell].Value.ToString();
					foundLon = true;
				}

				if (foundLat && foundLon)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Writes a coordinate pair into the first matching code it finds and assumes the longitude
		/// column directly follows the latitude column. A latitude code at index 4 writes lat to
		/// cell 4 and lon to cell 5; a longitude code found first writes lat to cell 3.
		/// </summary>
		private void SetLatLon(int row, bool second, string lat, string lon)
		{
			string errCode_Lat = ErrorCodes.MATCH_LATITUDE_1;
			string errCode_Lon = ErrorCodes.MATCH_LONGITUDE_1;

			if (second)
			{
				errCode_Lat = ErrorCodes.MATCH_LATITUDE_2;
				errCode_Lon = ErrorCodes.MATCH_LONGITUDE_2;
			}

			object[] metaRow = this._ErrorMetaData.Rows[row].ItemArray;
			for (int iCell = 0; iCell < metaRow.Length; iCell++)
			{
				if (metaRow[iCell].Equals(errCode_Lat))
				{
					this.dataGridView1.Rows[row].Cells[iCell].Value = lat;
					this.dataGridView1.Rows[row].Cells[iCell + 1].Value = lon;
					return;
				}
				if (metaRow[iCell].Equals(errCode_Lon))
				{
					this.dataGridView1.Rows[row].Cells[iCell].Value = lon;
					this.dataGridView1.Rows[row].Cells[iCell - 1].Value = lat;
					return;
				}
			}
		}



		/// <summary>
		/// Maps a grid row index to the source row number stored in hidden column 0.
		/// </summary>
		private int GetSourceRowIndex(int errorIndex)
		{
			return (int)this.dataGridView1.Rows[errorIndex].Cells[0].Value;
		}

		/// <summary>
		/// The first selected cell decides the side. A code ending in "2" sends the result as the
		/// second point, with no result for the first point. Otherwise the result goes to the first
		/// point and the second-point arguments are null.
		/// </summary>
		private void fixErrors_AddressesControl1_GeocodeClicked(AddressGeocodeResult agResult)
		{
			if (dataGridView1.GetCellCount(DataGridViewElementStates.Selected) > 0)
			{
				int row = this.dataGridView1.SelectedCells[0].RowIndex;
				int col = this.dataGridView1.SelectedCells[0].ColumnIndex;
				string error_code = _ErrorMetaData.Rows[row][col].ToString().ToUpper();

				if (error_code.EndsWith("2"))
				{
					// right table
					this._DataHandler.Correct((int)dataGridView1.Rows[this.dataGridView1.SelectedCells[0].RowIndex].Cells[0].Value,
											  null, this._DataHandler.FirstPointConfiguration.Geocoders[0],
											  agResult, this._DataHandler.SecondPointConfiguration.Value.Geocoders[0]);
				}
				else
				{
					// left table
					this._DataHandler.Correct((int)dataGridView1.Rows[this.dataGridView1.SelectedCells[0].RowIndex].Cells[0].Value,
											  agResult, this._DataHandler.FirstPointConfiguration.Geocoders[0],
											  null, null);
				}
				// Rebinding after Correct shows the corrected row state in the grid.
				this._BindingSource.ResetBindings(true);
			}
		}

		private void fixErrors_DataImportControl1_ImportClicked(string matchValue)
		{
			// CSV wie in Spalte definiert wieder vervollständigen -- da nicht definiert ...
			int length = this._DataHandler.DataImporter.FirstPointConfiguration.MatchColumns[0].TrimmedCharacters;
			for (int i = 0; i < length; i++)
			{
				matchValue += "_";
			}

			// The padded value is written into the selected cell before the row is re-corrected.
			this.dataGridView1.SelectedCells[0].Value = matchValue;
			_DataHandler.Correct(new[] { GetSourceRowIndex(this.dataGridView1.SelectedCells[0].RowIndex) });
			this._BindingSource.ResetBindings(true);
		}

		private void fixErrors_CoordinatesControl1_GeocodeClicked(string longtitude, string latitude)
		{
			// The metadata code of the first selected cell decides whether the first or second
			// point's coordinate columns are updated.
			var errorCellIdentifier = this._ErrorMetaData.Rows[dataGridView1.SelectedCells[0].RowIndex].ItemArray[dataGridView1.SelectedCells[0].ColumnIndex].ToString();
			// Arguments are swapped here because SetLatLon takes latitude first, while the
			// callback delivers longitude first.
			SetLatLon(this.dataGridView1.SelectedCells[0].RowIndex, errorCellIdentifier.EndsWith("2"), latitude, longtitude);
			_DataHandler.Correct(new[] { (int)dataGridView1.Rows[this.dataGridView1.SelectedCells[0].RowIndex].Cells[0].Value });
			this._BindingSource.ResetBindings(true);
		}

		private void fixErrors_PlzControl1_GeocodeClicked(string plz)
		{
			// PLZ wie in Spalte definiert wieder vervollständigen -- da nicht auf Karte definiert ...
			int length = this._DataHandler.DataImporter.FirstPointConfiguration.MatchColumns[0].TrimmedCharacters;
			for (int i = 0; i < length; i++)
			{
				plz += "_";
			}

			this.dataGridView1.SelectedCells[0].Value = plz;
			_DataHandler.Correct(new[] { GetSourceRowIndex(this.dataGridView1.SelectedCells[0].RowIndex) });
			this._BindingSource.ResetBindings(true);
		}

		private void ErrorWorker_WorkerShown(object sender, EventArgs e)
		{
			// The grid shows the error set of the running import as soon as the worker is shown;
			// the importer only reports later changes of the set.
			Handle_DataImporter_ErrorSetChanged(this, EventArgs.Empty);
			// Hides column 0, which holds the source row numbers and is only read in code.
			this.dataGridView1.Columns[0].Visible = false;

			try
			{
				// Once the handler is done, the first cell of row 0 that has an error code is
				// focused. The metadata index i maps to grid cell i+1 because of the hidden
				// column. Any exception here is ignored, so the selection event below still fires.
				if ((_ErrorMetaData.Rows.Count > 0) && _DataHandler.Done)
				{
					for (int i = 0; i < _ErrorMetaData.Rows[0].ItemArray.Length; i++)
					{
						if (_ErrorMetaData.Rows[0].ItemArray[i].ToString().Trim() != "")
						{
							this.dataGridView1.Rows[0].Cells[i + 1].Selected = true;
							this.dataGridView1.CurrentCell = dataGridView1.Rows[0].Cells[i + 1];
							break;
						}
					}
				}
			}
			catch
			{
			}
			FireSelectionChanged();
		}

		/// <summary>
		/// Colors match cells light green and format cells light pink and makes only those two
		/// kinds editable. Rows without a metadata row keep their formatting and ReadOnly state.
		/// </summary>
		void dataGridView1_CellFormatting(object sender, System.Windows.Forms.DataGridViewCellFormattingEventArgs e)
		{
			if (e.RowIndex < this._ErrorMetaData.Rows.Count)
			{
				string code = this._ErrorMetaData.Rows[e.RowIndex][e.ColumnIndex].ToString().ToUpper();

				if (code.StartsWith("M"))
				{
					e.CellStyle.BackColor = Color.LightGreen;
					this.dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].ReadOnly = false;
				}
				else if (code == ErrorCodes.FORMAT)
				{
					e.CellStyle.BackColor = Color.LightPink;
					this.dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].ReadOnly = false;
				}
				else
				{
					this.dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].ReadOnly = true;
				}
			}
		}

		/// <summary>
		/// Clearing DataSource empties the grid's rows and columns, so every caller must read the
		/// selection before calling this.
		/// </summary>
		private void RemoveBindingSource()
		{
			this.dataGridView1.DataSource = null;
			// columns will not be resetted otherwise!
			this.dataGridView1.ColumnHeadersVisible = false;
		}

		/// <summary>
		/// Rebinds the existing _BindingSource rather than a new one, then reapplies the sorting
		/// and sizing per column that a fresh binding loses.
		/// </summary>
		private void AttachBindingSource()
		{
			this.dataGridView1.SelectionMode = DataGridViewSelectionMode.CellSelect;
			this.dataGridView1.DataSource = _BindingSource;
			this.dataGridView1.Columns[0].Visible = false; // Always hide OID!

			foreach (DataGridViewColumn Col in this.dataGridView1.Columns)
			{
				Col.SortMode = DataGridViewColumnSortMode.Automatic;
				Col.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
			}
			this.dataGridView1.ColumnHeadersVisible = true;

			this.dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
			this.dataGridView1.SelectionMode = DataGridViewSelectionMode.CellSelect;
		}

		/// <summary>
		/// Rebuilds the binding for a new error set. It disposes the previous BindingSource, binds
		/// table 0, stores table 1 as metadata, restores column settings, selects the first error
		/// cell of row 0 (offset by one for the hidden column), then re-runs the selection logic.
		/// </summary>
		private void Handle_DataImporter_ErrorSetChanged(object sender, EventArgs e)
		{
			this.dataGridView1.DataSource = null;
			if (this._BindingSource != null)
			{
				this._BindingSource.Dispose();
			}
			this.dataGridView1.SelectionMode = DataGridViewSelectionMode.CellSelect;

			this._BindingSource = new BindingSource();
			this._BindingSource.DataSource = this._DataHandler.ImportErrors.Tables[0];
			this._ErrorMetaData = this._DataHandler.ImportErrors.Tables[1];
			this.dataGridView1.DataSource = _BindingSource;

			foreach (DataGridViewColumn col in this.dataGridView1.Columns)
			{
				col.SortMode = DataGridViewColumnSortMode.Automatic;
				col.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
			}

			this.dataGridView1.SelectionMode = DataGridViewSelectionMode.CellSelect;
			if (_ErrorMetaData.Rows.Count > 0)
			{
				for (int i = 0; i < _ErrorMetaData.Rows[0].ItemArray.Length; i++)
				{
					if (_ErrorMetaData.Rows[0].ItemArray[i].ToString().Trim() != "")
					{
						this.dataGridView1.Rows[0].Cells[i + 1].Selected = true;
						this.dataGridView1.CurrentCell = dataGridView1.Rows[0].Cells[i + 1];
						break;
					}
				}
			}

			// Called directly, so the match panel and subscribers update even when setting
			// CurrentCell raised no SelectionChanged event.
			this.dataGridView1_SelectionChanged(this, EventArgs.Empty);
		}

		private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
		{
			try
			{
				// http://stackoverflow.com/questions/2319573/datagridview-how-to-make-cellclick-event-fire-for-the-entire-row-in-c-sharp
				if ((e.RowIndex >= 0) && (e.ColumnIndex == -1))
				{
					// search for first meta data that is not empty:
					for (int ErrorCol = 0; ErrorCol < this._ErrorMetaData.Columns.Count; ErrorCol++)
					{
						if (this._ErrorMetaData.Rows[e.RowIndex][ErrorCol].ToString() != "")
						{
							// make selection
							this.dataGridView1.ClearSelection();
							// Metadata column ErrorCol maps to grid cell ErrorCol + 1, past the
							// hidden row-number column.
							this.dataGridView1.Rows[e.RowIndex].Cells[ErrorCol + 1].Selected = true;
							this.dataGridView1.CurrentCell = dataGridView1.Rows[e.RowIndex].Cells[ErrorCol + 1];
							// force update
							this.dataGridView1_SelectionChanged(this, EventArgs.Empty);
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions are passed to the application's handler instead of escaping the
				// grid's event.
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Selects the first error cell once, when rows first arrive and nothing is selected yet,
		/// then re-runs the selection logic.
		/// </summary>
		private void dataGridView1_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
		{
			if (this._Initialized == true)
			{
				// Process the event only once
				return;
			}

			int count = this.dataGridView1.GetCellCount(DataGridViewElementStates.Selected);
			// The flag is set only once this condition holds, so earlier RowsAdded events with an
			// empty selection-free table keep the one-shot available.
			if (count == 0 && this._ErrorMetaData.Rows.Count > 0)
			{
				this._Initialized = true;
				object[] metaRow = this._ErrorMetaData.Rows[0].ItemArray;
				// Starts at metadata index 1 and uses the same index for the grid cell, unlike the
				// i+1 mapping used elsewhere.
				for (int i = 1; i < metaRow.Length; i++)
				{
					if (metaRow[i].ToString() != "")
					{
						this.dataGridView1.Rows[0].Cells[i].Selected = true;
						this.dataGridView1.CurrentCell = dataGridView1.Rows[0].Cells[i];
						this.dataGridView1_SelectionChanged(this, EventArgs.Empty);
						return;
					}
				}
			}
		}
	}
}
