/*
 * Shows the records that failed an import or geocoding pass in a spreadsheet grid, lets the user
 * edit, search, replace, sort and delete them, and sends them back to the adapter one at a time
 * (through a correction control chosen by mode) or all at once. Initialize copies ImportFailures
 * into a new DataTable and moves the key fields to the front: the match value, the postcode, the
 * three address fields, or longitude and latitude. It drops their source copies and tags each grid
 * row with its failure DataRow. Before each resubmission, getSheetDataInSourceFormat puts the grid
 * values back into source column order in two shared buffers. A success deletes the DataRow and
 * removes the grid row. beginImport opens the adapter session in Initialize, and FinishImport
 * closes it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Drawing;

using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.QuickStart
{
	/// <summary>
	/// TransferMode and PositioningMode decide the grid layout, which correction control is created
	/// and which column indices every later method uses, so they must not change after Initialize.
	/// </summary>
	internal class FixErrorsControl : UserControl
	{
		#region Constants
		
		// Zero based column indices in fpSpreadImportFailures_Sheet1
		private const int IMPORT_MATCH_COLUMN = 0;
		/// <summary>
		/// Several constants share index 0 because each positioning mode has its own grid layout
		/// and only one layout is active at a time.
		/// </summary>
		private const int PLZ_COLUMN = 0;
		private const int ADDRESS_PLZ_COLUMN = 0;
		private const int ADDRESS_LOCATION_COLUMN = 1;
		private const int ADDRESS_STREET_COLUMN = 2;
		private const int COORDINATE_LONG_COLUMN = 0;
		private const int COORDINATE_LAT_COLUMN = 1;

		#endregion

		#region Data

		/// <summary>
		/// Set by Initialize; nearly every handler dereferences it, so Initialize must run before
		/// the grid or buttons raise events.
		/// </summary>
		private IImportSettings _importSettings;

		/// <summary>
		/// The mode-specific correction control made by createFixErrorsControl; lookUpError and
		/// disableFixErrorsControl cast it to the type that matches the current mode.
		/// </summary>
		private UserControl _FixErrorsControl;

		/// <summary>
		/// True until the Replace button first opens the dialog; after that, the dialog keeps
		/// wherever it was last placed.
		/// </summary>
		private bool _setDefaultSearchReplaceDialogLocation = true;

		/// <summary>
		/// Row left by the last LeaveCell; EnterCell compares against it so that moving between
		/// cells of the same row does not refresh the correction control.
		/// </summary>
		private int _lastActiveRow = -1;

		/// <summary>
		/// One dialog instance, created once and reused for every Replace click, so its options and
		/// position persist between openings.
		/// </summary>
		private frmSearchReplace _frmSearchReplace;

		// Buffers in the columns as they appear in fpSpreadImportFailures sheet
		private object[] _importFailuresValueBuffer;

		// Buffers in the columns as in all later processing
		private object[] _sourceFormatValueBuffer;

		#endregion

		/// <summary>
		/// Events are wired here once, and _importSettings is still null here, so nothing may fire
		/// a handler before Initialize.
		/// </summary>
		public FixErrorsControl()
		{
			// This call is required by the Windows Form designer.
			InitializeComponent();

			// Associate the events (that need not be altered)
			fpSpreadImportFailures.Change += Handle_fpSpreadImportFailures_Change;
			fpSpreadImportFailures.EnterCell += Handle_fpSpreadImportFailures_EnterCell;
			fpSpreadImportFailures.LeaveCell += Handle_fpSpreadImportFailures_LeaveCell;
			fpSpreadImportFailures.CellDoubleClick += Handle_fpSpreadImportFailures_CellDoubleClick;
			btnCopy.Click += Handle_btnCopy_Click;
			btnDelete.Click += Handle_btnDelete_Click;
			btnSearch.Click += Handle_btnSearch_Click;
			txtSearch.KeyDown += Handle_txtSearch_KeyDown;
			btnReplace.Click += Handle_btnReplace_Click;
			btnSortAddresses.Click += Handle_btnSortAddresses_Click;
			btnImportAll.Click += Handle_btnImportAll_Click;

			// FarPoint.Win.Spread is a very powerfull editor box
			fpSpreadImportFailures.SetCursor(FarPoint.Win.Spread.CursorType.Normal, Cursors.Arrow);

			// The dialog's Search, Replace and Replace All buttons route back into
			// searchInErrorList and stringReplace in this control.
			_frmSearchReplace = new frmSearchReplace();
			_frmSearchReplace.SearchClicked += Handle_frmSearchReplace_SearchClicked;
			_frmSearchReplace.ReplaceClicked += Handle_frmSearchReplace_ReplaceClicked;
			_frmSearchReplace.ReplaceAllClicked += Handle_frmSearchReplace_ReplaceAllClicked;

			initStrings();
		}


		#region Public

		// Method called by quickstart to initialize this instance
		public void Initialize(IImportSettings importSettings)
		{
			// With no failures table, the adapter session is reopened and nothing else is set up:
			// no grid data, no correction control and no buffers.
			_importSettings = importSettings;

			if (_importSettings.DataHandler.ImportFailures == null)
			{
				// Import failures is null if this WizardStep was reached due to a previous time
				// the user clicked Back in the WizardStep

				// All the import failures has already been read and removed from the datasource
				// queried by the geocoders. The wizardstep remains incomplete until the records
				// are either removed or fixed.

				beginImport();
				// The previous control is still visible
				return;
			}

			// Setup the FarPoint.Win.Spread display

			// The resulting dataset is used by the FarPoint.Win.Spread box
			DataSet ds = new DataSet();
			// The grid is bound to this new DataSet, not to ImportFailures, so grid edits never
			// reach ImportFailures; resubmission always reads the cell text from the grid.
			System.Data.DataTable dt = ds.Tables.Add();

			// In import mode the grid shows every failure column as is, with column 0 holding the
			// match value.
			if (_importSettings.DataHandler.TransferMode == DataTransferMode.Import)
			{
				for (int i = 0; i < _importSettings.DataHandler.ImportFailures.Tables[0].Columns.Count; i++)
				{
					string colName = _importSettings.DataHandler.ImportFailures.Tables[0].Columns[i].ColumnName;
					DataColumn column1 = dt.Columns.Add(colName);
					column1.DataType = typeof(System.String);
				}

				// Rows.Add copies the values into a new row, so one buf array can be refilled for
				// every row.
				object[] buf = new object[_importSettings.DataHandler.ImportFailures.Tables[0].Columns.Count];
				for (int j = 0; j < _importSettings.DataHandler.ImportFailures.Tables[0].Rows.Count; j++)
				{
					object[] values = _importSettings.DataHandler.ImportFailures.Tables[0].Rows[j].ItemArray;
					for (int i = 0; i < values.Length; i++)
					{
						buf[i] = values[i];
					}
					dt.Rows.Add(buf);
				}

				showButton_SortAddresses(false);
			}
			else if (_importSettings.DataHandler.TransferMode == DataTransferMode.Geocode)
			{
				// The grid gets the failure table's column 0 first, then the source columns
				// (failure column i is source column i - 1) except the source postcode column.
				if (_importSettings.PositioningMode == PositioningMode.PlzMatching)
				{
					string colName = _importSettings.DataHandler.ImportFailures.Tables[0].Columns[0].ColumnName;
					DataColumn column1 = dt.Columns.Add(colName);
					column1.DataType = typeof(System.String);
					for (int i = 1; i < _importSettings.DataHandler.ImportFailures.Tables[0].Columns.Count; i++)
					{
						// Omits the postcode column
						if (i - 1 != _importSettings.SourceColumnPlz.SourceColumnIndex)
						{
							colName = _importSettings.DataHandler.ImportFailures.Tables[0].Columns[i].ColumnName;
							dt.Columns.Add(colName).DataType = typeof(System.String);
						}
					}

					// One column fewer than the failure table, because the source postcode column
					// is dropped.
					object[] buf = new object[_importSettings.DataHandler.ImportFailures.Tables[0].Columns.Count - 1];
					for (int j = 0; j < _importSettings.DataHandler.ImportFailures.Tables[0].Rows.Count; j++)
					{
						// Resorts the table to start with PLZ, ... and omits the source PLZ column at the same time.

						object[] values = _importSettings.DataHandler.ImportFailures.Tables[0].Rows[j].ItemArray;

						// Example: the source columns are Name, PLZ and City with PLZ at index 1,
						// so the failure columns are P, Name, PLZ, City; i = 2 is skipped and the
						// grid row becomes P, Name, City.
						buf[0] = values[0];

						int i2 = 1;
						for (int i = 1; i < values.Length; i++)
						{
							if (i - 1 != _importSettings.SourceColumnPlz.SourceColumnIndex)
							{
								buf[i2] = values[i];
								i2++;
							}
						}

						dt.Rows.Add(buf);
					}

					showButton_SortAddresses(false);
				}
				else if (_importSettings.PositioningMode == PositioningMode.Coordinates)
				{
					// The failure table's longitude and latitude come first; for the other
					// columns, failure column i is source column i - 2, and the two source
					// coordinate columns are skipped.
					string colName = _importSettings.DataHandler.ImportFailures.Tables[0].Columns[0].ColumnName;
					DataColumn column1 = dt.Columns.Add(colName);
					column1.DataType = typeof(System.String);
					colName = _importSettings.DataHandler.ImportFailures.Tables[0].Columns[1].ColumnName;
					dt.Columns.Add(colName).DataType = typeof(System.String);
					for (int i = 2; i < _importSettings.DataHandler.ImportFailures.Tables[0].Columns.Count; i++)
					{
						// Omits the Long and Lat columns
						if (i - 2 != _importSettings.SourceColumnCoordinateLat.SourceColumnIndex &&
							i - 2 != _importSettings.SourceColumnCoordinateLong.SourceColumnIndex)
						{
							// Only this mode maps headers back through RenamedColumns, so
							// coordinate grids show names as they were before renaming.
							colName = getOriginalColumnName(_importSettings.DataHandler.ImportFailures.Tables[0].Columns[i].ColumnName);
							DataColumn column = dt.Columns.Add(colName);
							column.DataType = typeof(System.String);
						}
					}


					// Example: source Id, Lat, Long (lat 1, long 2) gives failure columns Lo, La,
					// Id, Lat, Long and a grid of Lo, La, Id, which is three columns, or five
					// minus two.
					object[] buf = new object[_importSettings.DataHandler.ImportFailures.Tables[0].Columns.Count - 2];
					for (int j = 0; j < _importSettings.DataHandler.ImportFailures.Tables[0].Rows.Count; j++)
					{
						// Resorts the table to start with Long, Lat, ... and omits the Long and Lat column at the same time.

						object[] values = _importSettings.DataHandler.ImportFailures.Tables[0].Rows[j].ItemArray;

						buf[0] = values[0];
						buf[1] = values[1];

						int i2 = 2;
						for (int i = 2; i < values.Length; i++)
						{
							if (i - 2 != _importSettings.SourceColumnCoordinateLat.SourceColumnIndex &&
								i - 2 != _importSettings.SourceColumnCoordinateLong.SourceColumnIndex)
							{
								buf[i2] = values[i];
								i2++;
							}
						}

						dt.Rows.Add(buf);
					}

					showButton_SortAddresses(false);
				}
				else if (_importSettings.PositioningMode == PositioningMode.Address)
				{
					// Failure columns 1, 2 and 0 become grid columns 0, 1 and 2, which the
					// constants read as postcode, location and street; for the rest, failure
					// column i is source column i - 3, minus the three source address columns.
					string colName = _importSettings.DataHandler.ImportFailures.Tables[0].Columns[1].ColumnName;
					DataColumn column1 = dt.Columns.Add(colName);
					column1.DataType = typeof(System.String);

					colName = _importSettings.DataHandler.ImportFailures.Tables[0].Columns[2].ColumnName;
					DataColumn column2 = dt.Columns.Add(colName);
					column2.DataType = typeof(System.String);

					colName = _importSettings.DataHandler.ImportFailures.Tables[0].Columns[0].ColumnName;
					DataColumn column3 = dt.Columns.Add(colName);
					column3.DataType = typeof(System.String);

					for (int i = 3; i < _importSettings.DataHandler.ImportFailures.Tables[0].Columns.Count; i++)
					{
						// Omits the address columns
						if (i - 3 != _importSettings.SourceColumnAddressPlz.SourceColumnIndex &&
							i - 3 != _importSettings.SourceColumnAddressLocation.SourceColumnIndex &&
							i - 3 != _importSettings.SourceColumnAddressStreet.SourceColumnIndex)
						{
							colName = _importSettings.DataHandler.ImportFailures.Tables[0].Columns[i].ColumnName;
							DataColumn column4 = dt.Columns.Add(colName);
							column4.DataType = typeof(System.String);
						}
					}

					// The rows are built the same way, so the width is the failure column count
					// minus the three dropped source address columns.
					object[] buf = new object[_importSettings.DataHandler.ImportFailures.Tables[0].Columns.Count - 3];
					for (int j = 0; j < _importSettings.DataHandler.ImportFailures.Tables[0].Rows.Count; j++)
					{
						// Resorts the table to start with Plz, Name, Straße, ... and omits the address columns at the same time.

						object[] values = _importSettings.DataHandler.ImportFailures.Tables[0].Rows[j].ItemArray;

						buf[0] = values[1];
						buf[1] = values[2];
						buf[2] = values[0];

						int i2 = 3;
						for (int i = 3; i < values.Length; i++)
						{
							if (i - 3 != _importSettings.SourceColumnAddressPlz.SourceColumnIndex &&
							    i - 3 != _importSettings.SourceColumnAddressLocation.SourceColumnIndex &&
							    i - 3 != _importSettings.SourceColumnAddressStreet.SourceColumnIndex)
							{
								buf[i2] = values[i];
								i2++;
							}
						}

						dt.Rows.Add(buf);
					}

					// Only address mode gets the sort button, which orders rows by postcode,
					// location and street.
					showButton_SortAddresses(true);
					toolTip1.SetToolTip(btnSortAddresses, QuickStartTools.GetLocalString("Tooltip_FixImportLocationsErrors_SortAddresses"));
				}
			}

			// The correction control must exist before lookUpActiveError below, because that
			// method casts and fills it.
			createFixErrorsControl();

			beginImport();


			// Tagging relies on the freshly bound grid rows being in the same order as the failure
			// rows; later sorting moves the grid rows but each keeps its Tag.
			fpSpreadImportFailures_Sheet1.DataSource = ds;
			// Each grid row keeps its failure record, so sorting or removing rows in the grid does
			// not part them.
			for (int j = 0; j < fpSpreadImportFailures_Sheet1.Rows.Count; j++)
				fpSpreadImportFailures_Sheet1.Rows[j].Tag = _importSettings.DataHandler.ImportFailures.Tables[0].Rows[j];

			// Import mode leaves out grid column 0 (the match value), so its buffer is one shorter
			// than the grid; geocode mode keeps all grid columns because the key columns are put
			// back into their source slots.
			if (_importSettings.DataHandler.TransferMode == DataTransferMode.Import)
			{
				_importFailuresValueBuffer = new object[dt.Columns.Count - 1];
			}
			else if (_importSettings.DataHandler.TransferMode == DataTransferMode.Geocode)
			{
				_importFailuresValueBuffer = new object[dt.Columns.Count];
			}

			// The source-format buffer has the same length, since each grid value except an import
			// match value ends up in exactly one source slot.
			_sourceFormatValueBuffer = new object[_importFailuresValueBuffer.Length];

			// Initialize the frmSearchReplace instance to hold the field names
			string[] colnames = new string[dt.Columns.Count];
			for (int i = 0; i < dt.Columns.Count; i++)
			{
				colnames[i] = dt.Columns[i].ColumnName;
			}

			// Column names are passed in grid column order.
			_frmSearchReplace.Initialize(colnames);

			// Maximize column widths
			foreach (FarPoint.Win.Spread.Column column in fpSpreadImportFailures_Sheet1.Columns)
			{
				column.Width = column.GetPreferredWidth();
			}

			// An empty failure table leaves no active cell, so the correction control is not
			// filled.
			if (fpSpreadImportFailures_Sheet1.Rows.Count > 0 && fpSpreadImportFailures_Sheet1.Columns.Count > 0)
			{
				// The active cell is the upper left corner
				fpSpreadImportFailures_Sheet1.SetActiveCell(0, 0);

				// Top row is selected
				_lastActiveRow = 0;
				// _lastActiveRow is set to 0 first, so a later EnterCell on row 0 does not look
				// the record up a second time.
				selectRow(0, true);

				lookUpActiveError();
			}
		}

		/// <summary>
		/// Ends the adapter session opened by beginImport; it does nothing if Initialize was never
		/// called.
		/// </summary>
		public void FinishImport()
		{
			endImport();
		}

		#endregion


		#region Event handlers

		/// <summary>
		/// Only edits to the key columns of the current mode refresh the correction control,
		/// because only those columns feed it.
		/// </summary>
		private void Handle_fpSpreadImportFailures_Change(object sender, FarPoint.Win.Spread.ChangeEventArgs e)
		{
			// Must be done in Change event instead of LeaveCell event, due to the combobox column implementation

			if (_importSettings.DataHandler.TransferMode == DataTransferMode.Import)
			{
				if (e.Column == IMPORT_MATCH_COLUMN)
				{
					lookUpActiveError();
				}
			}
			else if (_importSettings.DataHandler.TransferMode == DataTransferMode.Geocode)
			{
				if (_importSettings.PositioningMode == PositioningMode.PlzMatching)
				{
					if (e.Column == PLZ_COLUMN)
					{
						lookUpActiveError();
					}
				}
				else if (_importSettings.PositioningMode == PositioningMode.Address)
				{
					if (e.Column == ADDRESS_PLZ_COLUMN || e.Column == ADDRESS_LOCATION_COLUMN || e.Column == ADDRESS_STREET_COLUMN)
					{
						lookUpActiveError();
					}
				}
				else if (_importSettings.PositioningMode == PositioningMode.Coordinates)
				{
					if (e.Column == COORDINATE_LONG_COLUMN || e.Column == COORDINATE_LAT_COLUMN)
					{
						lookUpActiveError();
					}
				}
			}
		}

		/// <summary>
		/// Highlights the entered row, then refreshes the correction control only when the row
		/// differs from the one just left.
		/// </summary>
		private void Handle_fpSpreadImportFailures_EnterCell(object sender, FarPoint.Win.Spread.EnterCellEventArgs e)
		{
			selectRow(e.Row, true);

			if (_lastActiveRow != e.Row)
			{
				// Active row has been changed, which lead to the input of last active error
				_lastActiveRow = e.Row;
				lookUpActiveError();
			}
		}

		/// <summary>
		/// Records the row being left before EnterCell runs on the new cell, and removes its
		/// highlight.
		/// </summary>
		private void Handle_fpSpreadImportFailures_LeaveCell(object sender, FarPoint.Win.Spread.LeaveCellEventArgs e)
		{
			_lastActiveRow = e.Row;
			selectRow(e.Row, false);
		}

		/// <summary>
		/// A double click on a header sorts by that column. The highlight is taken off before the
		/// sort and put back on whichever row is active afterwards, and then the correction control
		/// is refreshed for that row.
		/// </summary>
		private void Handle_fpSpreadImportFailures_CellDoubleClick(object sender, FarPoint.Win.Spread.CellClickEventArgs e)
		{
			if (e.ColumnHeader)
			{
				// The column headers are double clicked i.e. user wants to sort

				selectActiveRow(false);

				fpSpreadImportFailures_Sheet1.SetColumnShowSortIndicator(e.Column, false);
				fpSpreadImportFailures_Sheet1.AutoSortColumn(e.Column);

				selectActiveRow(true);

				lookUpActiveError();
			}
		}

		/// <summary>
		/// Enter runs the default search from the search box: case-insensitive Contains, forward,
		/// over all columns.
		/// </summary>
		private void Handle_txtSearch_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return)
			{
				// Issue a search as default
				searchDefaultInErrorList();
			}
		}

		// The buttons in the upper right corner
		private void Handle_btnCopy_Click(object sender, EventArgs e)
		{
			// Builds tab-separated text (header labels first, then each row's cell text, with CRLF
			// after each line) in current grid order and puts it on the clipboard; any exception
			// goes to the shared unexpected-exception handler.
			try
			{
				// Copy the failures to the clipboard
				System.Text.StringBuilder sb = new System.Text.StringBuilder();

				// Write the column headers in a tab delimited list
				for (int i = 0; i < fpSpreadImportFailures_Sheet1.Columns.Count; i++)
				{
					sb.Append(fpSpreadImportFailures_Sheet1.Columns[i].Label);
					if (i < fpSpreadImportFailures_Sheet1.Columns.Count - 1)
					{
						sb.Append("\t"); // TAB
					}
				}
				sb.Append("\r\n");

				for (int i = 0; i < fpSpreadImportFailures_Sheet1.Rows.Count; i++)
				{
					for (int j = 0; j < fpSpreadImportFailures_Sheet1.Columns.Count; j++)
					{
						sb.Append(fpSpreadImportFailures_Sheet1.Cells[i, j].Text);
						if (j < fpSpreadImportFailures_Sheet1.Columns.Count - 1)
						{
							sb.Append("\t"); // TAB
						}
					}
					sb.Append("\r\n");
				}

				Clipboard.SetDataObject(sb.ToString());
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Deletes the active row's failure record without resubmitting it.
		/// </summary>
		private void Handle_btnDelete_Click(object sender, EventArgs e)
		{
			removeActiveError();
		}

		private void Handle_btnSearch_Click(object sender, EventArgs e)
		{
			searchDefaultInErrorList();
		}

		/// <summary>
		/// The first time, the dialog is placed with its top-left corner at the button's top-right
		/// point, moved up by the dialog's height, so it opens above the button.
		/// </summary>
		private void Handle_btnReplace_Click(object sender, EventArgs e)
		{
			if (_setDefaultSearchReplaceDialogLocation)
			{
				// Place the Search/Replace window over the right edge of this wizardstep
				_setDefaultSearchReplaceDialogLocation = false;

				Point screen = this.PointToScreen(new Point(btnReplace.Right, btnReplace.Top));
				Point pt = new Point(screen.X, screen.Y - _frmSearchReplace.Height);

				_frmSearchReplace.StartPosition = FormStartPosition.Manual;
				_frmSearchReplace.Location = pt;
			}

			_frmSearchReplace.SearchValue = txtSearch.Text;

			// ShowDialog is modal; while it is open, its buttons call back through the
			// SearchClicked, ReplaceClicked and ReplaceAllClicked handlers wired in the
			// constructor.
			_frmSearchReplace.ShowDialog();
		}

		private void Handle_btnSortAddresses_Click(object sender, EventArgs e)
		{
			// Sorts the addresses to be able more efficiently to select the right one

			FarPoint.Win.Spread.SortInfo[] si = null;

			// Sorts every row ascending by postcode, then location, then street; these indices
			// hold only in address mode, the only mode that shows this button.
			si = new FarPoint.Win.Spread.SortInfo[3];
			si[0] = new FarPoint.Win.Spread.SortInfo(ADDRESS_PLZ_COLUMN, true);
			si[1] = new FarPoint.Win.Spread.SortInfo(ADDRESS_LOCATION_COLUMN, true);
			si[2] = new FarPoint.Win.Spread.SortInfo(ADDRESS_STREET_COLUMN, true);


			selectActiveRow(false);

			fpSpreadImportFailures_Sheet1.SortRows(0, fpSpreadImportFailures_Sheet1.Rows.Count, si);

			selectActiveRow(true);

			lookUpActiveError();
		}

		/// <summary>
		/// Resubmits every grid row in current grid order with the call that fits the mode, and
		/// removes each row the adapter accepts.
		/// </summary>
		private void Handle_btnImportAll_Click(object sender, EventArgs e)
		{
			// Until a row is imported the result is a failure, so a row that is not imported stays.
			LayerImportResult gdlResult = new LayerImportResult { ResultType = LayerImportResultType.NotFound };

			selectActiveRow(false);

			for (int i = 0; i < fpSpreadImportFailures_Sheet1.Rows.Count; i++)
			{
				// The returned array is the shared buffer and is overwritten for the next row.
				object[] values = getSheetDataInSourceFormat(i);

				if (_importSettings.DataHandler.TransferMode == DataTransferMode.Import)
				{
					string strMatchValue = getImportMatchValueFromErrorRecord(i);

					gdlResult = _importSettings.DataHandler.PreviousExecutionImportAdapter.ImportData(strMatchValue, values);
				}
				else if (_importSettings.DataHandler.TransferMode == DataTransferMode.Geocode)
				{
					if (_importSettings.PositioningMode == PositioningMode.PlzMatching)
					{
						string strPlz = getPlzFromErrorRecord(i);

						gdlResult = _importSettings.DataHandler.PreviousExecutionImportAdapter.GeocodeData(strPlz, values);
					}
					else if (_importSettings.PositioningMode == PositioningMode.Address)
					{
						Address address = getAddressFromErrorRecord(i);

						gdlResult = ((IAddressImportAdapter)_importSettings.DataHandler.PreviousExecutionImportAdapter).GeocodeData(
								address.PostCode, address.City, address.Street, values);
					}
					else if (_importSettings.PositioningMode == PositioningMode.Coordinates)
					{
						string strLong = getLongtitudeFromErrorRecord(i);
						string strLat = getLatitudeFromErrorRecord(i);

						// A coordinate pair that cannot be parsed gets no geocode call in this
						// pass.
						Point? geodPoint = convertToGeoPoint(strLong, strLat);

						if (geodPoint.HasValue)
							gdlResult = _importSettings.DataHandler.PreviousExecutionImportAdapter.GeocodeData(geodPoint.Value, values);
					}
				}

				// NotFound and FormatError leave the row in the grid; every other result (Ok, or an
				// existing object updated) counts as success.
				if (gdlResult.ResultType != LayerImportResultType.NotFound && gdlResult.ResultType != LayerImportResultType.FormatError)
				{
					// Only delete the error when successful, else leave it for the next pass

					if (_importSettings.DataHandler.TransferMode == DataTransferMode.Geocode)
					{
						// Only geocoding adds objects to the GeocodeLayer, so only it assigns an
						// automatic id.
						setAutoId();
					}

					// Removing row i moves the next row into index i, so i is stepped back to
					// process it. Example: rows A, B, C; A succeeds at i = 0, B becomes row 0, i
					// goes to -1 and then back to 0.
					removeError(i);
					i--;
					// The row has now been moved but must be processed once more
				}
			}

			selectActiveRow(true);

			lookUpActiveError();
		}

		/// <summary>
		/// Raised by the address correction control with a chosen result; the active row's other
		/// columns are sent back unchanged.
		/// </summary>
		private void Handle_FixAddressErrorsControl_GeocodeClicked(AddressGeocodeResult agResult)
		{
			if (fpSpreadImportFailures_Sheet1.ActiveRowIndex == -1)
				return;

			object[] values = getSheetDataInSourceFormat(fpSpreadImportFailures_Sheet1.ActiveRowIndex);

			// The first geocoder joins street and house number into the single street string the
			// adapter expects.
			string strStreet = _importSettings.DataHandler.Geocoders[0].FormatStreetAddress(agResult.Street, agResult.HouseNumber);
			LayerImportResult gdlResult = ((IAddressImportAdapter)_importSettings.DataHandler.PreviousExecutionImportAdapter).GeocodeData(agResult.PostCode, agResult.City, strStreet, values);

			// The single-record handlers treat every result except these two as success, as Import
			// All does.
			if (gdlResult.ResultType == LayerImportResultType.NotFound || gdlResult.ResultType == LayerImportResultType.FormatError)
				return;

			// setAutoId runs before the row is removed; it writes into the layer, not the grid.
			setAutoId();

			removeActiveError();

			// This will lookup the nextfailure
			selectActiveRow(true);
			lookUpActiveError();
		}

		/// <summary>
		/// A null postcode from the correction control is ignored, like a missing active row.
		/// </summary>
		private void Handle_FixPlzErrorsControl_GeocodeClicked(string plz)
		{
			if (fpSpreadImportFailures_Sheet1.ActiveRowIndex == -1)
				return;

			if (plz == null)
				return;

			object[] values = getSheetDataInSourceFormat(fpSpreadImportFailures_Sheet1.ActiveRowIndex);

			LayerImportResult gdlResult = _importSettings.DataHandler.PreviousExecutionImportAdapter.GeocodeData(plz, values);

			if (gdlResult.ResultType == LayerImportResultType.NotFound || gdlResult.ResultType == LayerImportResultType.FormatError)
				return;

			setAutoId();

			removeActiveError();

			// This will lookup the nextfailure
			selectActiveRow(true);
			lookUpActiveError();
		}

		/// <summary>
		/// Import mode adds nothing to the geocode layer, so unlike the geocode handlers no
		/// automatic id is set.
		/// </summary>
		private void Handle_FixImportErrorsControl_ImportClicked(string matchValue)
		{
			if (fpSpreadImportFailures_Sheet1.ActiveRowIndex == -1)
				return;

			if (matchValue == null)
				return;

			object[] values = getSheetDataInSourceFormat(fpSpreadImportFailures_Sheet1.ActiveRowIndex);

			LayerImportResult gdlResult = _importSettings.DataHandler.PreviousExecutionImportAdapter.ImportData(matchValue, values);

			if (gdlResult.ResultType == LayerImportResultType.NotFound || gdlResult.ResultType == LayerImportResultType.FormatError)
				return;

			removeActiveError();

			// This will lookup the nextfailure
			selectActiveRow(true);
			lookUpActiveError();
		}

		/// <summary>
		/// The corrected coordinates go both into the source-format values (as text in their source
		/// columns) and into the converted point passed to the adapter.
		/// </summary>
		private void Handle_FixCoordinateErrorsControl_GeocodeClicked(float longtitude, float latitude)
		{
			if (fpSpreadImportFailures_Sheet1.ActiveRowIndex == -1)
				return;

			object[] values = getSheetDataInSourceFormat(fpSpreadImportFailures_Sheet1.ActiveRowIndex);
			// This writes into the shared source-format buffer; the next
			// getSheetDataInSourceFormat call overwrites it.
			values[_importSettings.SourceColumnCoordinateLong.SourceColumnIndex] = longtitude.ToString();
			values[_importSettings.SourceColumnCoordinateLat.SourceColumnIndex] = latitude.ToString();

			Point geocodedCoordinates = Tools.FloatToIntCoordinates(new PointF(longtitude,latitude));
			LayerImportResult gdlResult = _importSettings.DataHandler.PreviousExecutionImportAdapter.GeocodeData(geocodedCoordinates, values);

			if (gdlResult.ResultType == LayerImportResultType.NotFound || gdlResult.ResultType == LayerImportResultType.FormatError)
				return;

			setAutoId();

			removeActiveError();

			// This will lookup the nextfailure
			selectActiveRow(true);
			lookUpActiveError();
		}

		/// <summary>
		/// Searches from the active cell using every option set in the dialog.
		/// </summary>
		private void Handle_frmSearchReplace_SearchClicked(object sender, EventArgs e)
		{
			searchInErrorList(_frmSearchReplace.SearchValue, _frmSearchReplace.MatchCase, _frmSearchReplace.CompareType, _frmSearchReplace.SearchForward, _frmSearchReplace.SearchColumnIndices);
		}

		/// <summary>
		/// Replaces text only in the active cell, and only if that cell meets the criteria, then
		/// moves on to the next match so repeated clicks walk through the grid.
		/// </summary>
		private void Handle_frmSearchReplace_ReplaceClicked(object sender, EventArgs e)
		{
			if (fpSpreadImportFailures_Sheet1.ActiveCell == null || _frmSearchReplace.SearchValue == "")
				return;

			string searchValue = _frmSearchReplace.SearchValue;
			string testValue = fpSpreadImportFailures_Sheet1.ActiveCell.Text;

			// stringReplace replaces every occurrence of the search value in the cell's text, not
			// only the first.
			if (stringsMatchesSearchCriteria(searchValue, testValue, _frmSearchReplace.MatchCase, _frmSearchReplace.CompareType))
				fpSpreadImportFailures_Sheet1.ActiveCell.Text =
					stringReplace(testValue, searchValue, _frmSearchReplace.ReplaceValue, _frmSearchReplace.MatchCase);

			// Prepare for next search
			searchInErrorList(_frmSearchReplace.SearchValue, _frmSearchReplace.MatchCase, _frmSearchReplace.CompareType, _frmSearchReplace.SearchForward, _frmSearchReplace.SearchColumnIndices);
		}

		/// <summary>
		/// Walks matches from cell (0, 0) and replaces in each, stopping when the search wraps or
		/// the last found cell is the final cell.
		/// </summary>
		private void Handle_frmSearchReplace_ReplaceAllClicked(object sender, EventArgs e)
		{
			if (_frmSearchReplace.SearchValue == "")
				return;

			// Search all errorrecords
			int nextRow = -1;
			int nextCol = -1;

			// Starting at (0, 0) rather than at the active cell means the pass covers the grid
			// from its first cell.
			SearchResult res = searchInErrorList(_frmSearchReplace.SearchValue, _frmSearchReplace.MatchCase, _frmSearchReplace.CompareType, _frmSearchReplace.SearchForward, 0,0, _frmSearchReplace.SearchColumnIndices);
			// A result with BeginOrEndOfDataPassed set was found only after wrapping, so it is not
			// replaced and the loop ends.
			while (res.Found && !res.BeginOrEndOfDataPassed)
			{
				string searchValue = _frmSearchReplace.SearchValue;
				// After the replacement, getNextSearchCell returns true when the found cell was
				// the last cell; that ends the loop, and otherwise the search goes on from the
				// following cell.
				string testValue = fpSpreadImportFailures_Sheet1.Cells[res.RowFound, res.ColumnFound].Text;

				if (stringsMatchesSearchCriteria(searchValue, testValue, _frmSearchReplace.MatchCase, _frmSearchReplace.CompareType))
					fpSpreadImportFailures_Sheet1.Cells[res.RowFound, res.ColumnFound].Text =
						stringReplace(testValue, searchValue, _frmSearchReplace.ReplaceValue, _frmSearchReplace.MatchCase);

				// Is search complete
				if(getNextSearchCell(res.RowFound, res.ColumnFound, ref nextRow, ref nextCol))
					break;

				// Prepare for next search
				res = searchInErrorList(_frmSearchReplace.SearchValue, _frmSearchReplace.MatchCase, _frmSearchReplace.CompareType, _frmSearchReplace.SearchForward, nextRow, nextCol, _frmSearchReplace.SearchColumnIndices);
			}
		}

		#endregion

		#region Miscellaneous interaction with UI

		/// <summary>
		/// Tooltip texts come from localized resources; the sort button gets its tooltip in
		/// Initialize, and only in address mode.
		/// </summary>
		private void initStrings()
		{
			toolTip1.SetToolTip(btnCopy, QuickStartTools.GetLocalString("Tooltip_FixImportErrors_Copy"));
			toolTip1.SetToolTip(btnDelete, QuickStartTools.GetLocalString("Tooltip_FixImportErrors_Delete"));
			toolTip1.SetToolTip(btnSearch, QuickStartTools.GetLocalString("Tooltip_FixImportErrors_Search"));
			toolTip1.SetToolTip(btnReplace, QuickStartTools.GetLocalString("Tooltip_FixImportErrors_Replace"));
			toolTip1.SetToolTip(btnImportAll, QuickStartTools.GetLocalString("Tooltip_FixImportErrors_ImportAll"));
		}

		/// <summary>
		/// When hidden, the sort button's place is taken by the Import All button so no gap is
		/// left.
		/// </summary>
		private void showButton_SortAddresses(bool show)
		{
			// The 'sortaddresses' button is only available in addressmode

			if (show)
			{
				btnSortAddresses.Visible = true;
			}
			else
			{
				btnSortAddresses.Visible = false;

				// Lay the importall on top of that place
				btnImportAll.Location = btnSortAddresses.Location;
			}
		}

		/// <summary>
		/// Does nothing when there is no active cell, for example on an empty grid.
		/// </summary>
		private void selectActiveRow(bool select)
		{
			// Marks the active row as selected
			if (fpSpreadImportFailures_Sheet1.ActiveCell != null)
				selectRow(fpSpreadImportFailures_Sheet1.ActiveCell.Row.Index, select);
		}


		/// <summary>
		/// The highlight is only a row back color; it does not change the grid's own selection.
		/// </summary>
		private void selectRow(int rowIndex, bool select)
		{
			// Marks a specific row as selected
			if (select)
			{
				fpSpreadImportFailures_Sheet1.Rows[rowIndex].BackColor = Color.AliceBlue;
			}
			else
			{
				fpSpreadImportFailures_Sheet1.Rows[rowIndex].BackColor = Color.Empty;
			}
		}

		/// <summary>
		/// Gives the object most recently added to the GeocodeLayer its row count as id; with 5
		/// objects, row 4 gets "5". It relies on a successful geocode call appending exactly one
		/// object at the end.
		/// </summary>
		private void setAutoId()
		{
			if (_importSettings.IdCreationType == IdCreationType.Auto)
			{
				// The last id column in the datalayer geocoded must me given the value of the failures
				int idColumn = _importSettings.DataHandler.GeocodeLayer.IdColumnIndex;
				string id = _importSettings.DataHandler.GeocodeLayer.ObjectCount.ToString();
				int lastTableRow = _importSettings.DataHandler.GeocodeLayer.ObjectCount - 1;
				_importSettings.DataHandler.GeocodeLayer.SetValue(lastTableRow, idColumn, id);
			}
		}

		/// <summary>
		/// Each mode gets its own control, with its event wired before its Initialize; the control
		/// is placed at a fixed position in this control.
		/// </summary>
		private void createFixErrorsControl()
		{
			if (_importSettings.DataHandler.TransferMode == DataTransferMode.Import)
			{
				_FixErrorsControl = new FixErrors_DataImportControl();
				((FixErrors_DataImportControl)_FixErrorsControl).ImportClicked += Handle_FixImportErrorsControl_ImportClicked;
				((FixErrors_DataImportControl)_FixErrorsControl).Initialize(_importSettings);
			}
			else if (_importSettings.DataHandler.TransferMode == DataTransferMode.Geocode)
			{
				if (_importSettings.PositioningMode == PositioningMode.Address)
				{
					_FixErrorsControl = new FixErrors_AddressesControl();
					((FixErrors_AddressesControl)_FixErrorsControl).GeocodeClicked += Handle_FixAddressErrorsControl_GeocodeClicked;
					((FixErrors_AddressesControl)_FixErrorsControl).Initialize(_importSettings);
				}
				else if (_importSettings.PositioningMode == PositioningMode.PlzMatching)
				{
					_FixErrorsControl = new FixErrors_PlzControl();
					((FixErrors_PlzControl)_FixErrorsControl).GeocodeClicked += Handle_FixPlzErrorsControl_GeocodeClicked;
					((FixErrors_PlzControl)_FixErrorsControl).Initialize(_importSettings);
				}
				else if (_importSettings.PositioningMode == PositioningMode.Coordinates)
				{
					_FixErrorsControl = new FixErrors_CoordinatesControl();
					((FixErrors_CoordinatesControl)_FixErrorsControl).GeocodeClicked += Handle_FixCoordinateErrorsControl_GeocodeClicked;
					((FixErrors_CoordinatesControl)_FixErrorsControl).Initialize(_importSettings);
				}
			}

			this.Controls.Add(_FixErrorsControl);
			_FixErrorsControl.Location = new Point(6, 221);
		}

		// Gets the contents of an error record at index directly as it was in the source
		private object[] getSheetDataInSourceFormat(int errInx)
		{
			// Reads one grid row's cell text into the first buffer, then writes it into the second
			// in source column order; both arrays are shared, and the same second array is
			// returned on every call.
			if (_importSettings.DataHandler.TransferMode == DataTransferMode.Import)
			{
				// Column 0 is the selection, so omit this column
				for (int col = 1; col < fpSpreadImportFailures_Sheet1.Columns.Count; col++)
				{
					_importFailuresValueBuffer[col - 1] = fpSpreadImportFailures_Sheet1.Cells[errInx, col].Text;
				}
			}
			else if (_importSettings.DataHandler.TransferMode == DataTransferMode.Geocode)
			{
				// All columns are needed
				for (int col = 0; col < fpSpreadImportFailures_Sheet1.Columns.Count; col++)
				{
					_importFailuresValueBuffer[col] = fpSpreadImportFailures_Sheet1.Cells[errInx, col].Text;
				}
			}

			// Import mode needs no reordering; grid columns 1 to n map directly to source columns
			// 0 to n - 1.
			if (_importSettings.DataHandler.TransferMode == DataTransferMode.Import)
			{
				for (int i = 0; i < _importFailuresValueBuffer.Length; i++)
				{
					_sourceFormatValueBuffer[i] = _importFailuresValueBuffer[i];
				}
			}
			else if (_importSettings.DataHandler.TransferMode == DataTransferMode.Geocode)
			{
				if (_importSettings.PositioningMode == PositioningMode.PlzMatching)
				{
					// Reorder the columns to the original geometrical poistiongindata order
					int iValue = 1;
					// iValue walks the non-key grid columns in order. Example: source Name, PLZ,
					// City with PLZ at index 1 and grid P, Name, City gives offset 0 = Name,
					// offset 1 = the edited P, offset 2 = City.
					for (int i = 1; i < _importSettings.DataHandler.ImportFailures.Tables[0].Columns.Count; i++)
					{
						int iBufferOffset = i - 1;
						if (iBufferOffset == _importSettings.SourceColumnPlz.SourceColumnIndex)
						{
							_sourceFormatValueBuffer[iBufferOffset] = _importFailuresValueBuffer[PLZ_COLUMN];
						}
						else
						{
							_sourceFormatValueBuffer[iBufferOffset] = _importFailuresValueBuffer[iValue];
							iValue++;
						}
					}
				}
				else if (_importSettings.PositioningMode == PositioningMode.Address)
				{
					// Reorder the address columns to the the original geometrical poistiongindata order
					int iValue = 3;
					// The three key grid columns are put back into their source slots; every other
					// slot takes the next remaining grid column from 3 on.
					for (int i = 3; i < _importSettings.DataHandler.ImportFailures.Tables[0].Columns.Count; i++)
					{
						int iBufferOffset = i - 3;
						if (iBufferOffset == _importSettings.SourceColumnAddressPlz.SourceColumnIndex)
						{
							_sourceFormatValueBuffer[iBufferOffset] = _importFailuresValueBuffer[ADDRESS_PLZ_COLUMN];
						}
						else if (iBufferOffset == _importSettings.SourceColumnAddressLocation.SourceColumnIndex)
						{
							_sourceFormatValueBuffer[iBufferOffset] = _importFailuresValueBuffer[ADDRESS_LOCATION_COLUMN];
						}
						else if (iBufferOffset == _importSettings.SourceColumnAddressStreet.SourceColumnIndex)
						{
							_sourceFormatValueBuffer[iBufferOffset] = _importFailuresValueBuffer[ADDRESS_STREET_COLUMN];
						}
						else
						{
							_sourceFormatValueBuffer[iBufferOffset] = _importFailuresValueBuffer[iValue];
							iValue++;
						}
					}
				}
				else if (_importSettings.PositioningMode == PositioningMode.Coordinates)
				{
					// Reorder the coordinate columns to the the original geometrical poistiongindata order
					int iValue = 2;
					// Example: source Id, Lat, Long with lat 1 and long 2 and grid Lo, La, Id
					// gives Id, then La, then Lo.
					for (int i = 2; i < _importSettings.DataHandler.ImportFailures.Tables[0].Columns.Count; i++)
					{
						int iBufferOffset = i - 2;
						if (iBufferOffset == _importSettings.SourceColumnCoordinateLong.SourceColumnIndex)
						{
							_sourceFormatValueBuffer[iBufferOffset] = _importFailuresValueBuffer[COORDINATE_LONG_COLUMN];
						}
						else if (iBufferOffset == _importSettings.SourceColumnCoordinateLat.SourceColumnIndex)
						{
							_sourceFormatValueBuffer[iBufferOffset] = _importFailuresValueBuffer[COORDINATE_LAT_COLUMN];
						}
						else
						{
							_sourceFormatValueBuffer[iBufferOffset] = _importFailuresValueBuffer[iValue];
							iValue++;
						}
					}
				}
			}

			// Callers must use the array before the next call, which refills it.
			return _sourceFormatValueBuffer;
		}

		/// <summary>
		/// Does nothing when there is no active cell.
		/// </summary>
		private void lookUpActiveError()
		{
			// Replace the corrections control controls with the appropiate information of the active error
			if (fpSpreadImportFailures_Sheet1.ActiveCell != null)
				lookUpError(fpSpreadImportFailures_Sheet1.ActiveCell.Row.Index);
		}

		/// <summary>
		/// Fills the correction control from the given grid row; an index of -1 sends a single
		/// space for each field.
		/// </summary>
		private void lookUpError(int errInx)
		{
			// Replace the corrections control controls with the appropiate information of the referenced error
			if (_importSettings.DataHandler.TransferMode == DataTransferMode.Import)
			{
				string matchValue = errInx == -1 ? " " : getImportMatchValueFromErrorRecord(errInx);

				((FixErrors_DataImportControl)_FixErrorsControl).SetMatchValue(matchValue);
			}
			else if (_importSettings.DataHandler.TransferMode == DataTransferMode.Geocode)
			{
				if (_importSettings.PositioningMode == PositioningMode.Address)
				{
					string strPLZ = errInx == -1 ? " " : getPlzFromErrorRecord(errInx);
					string strCity = errInx == -1 ? " " : getCityFromErrorRecord(errInx);
					string strStreet = errInx == -1 ? " " : getStreetFromErrorRecord(errInx);

					((FixErrors_AddressesControl)_FixErrorsControl).SetAddress(strPLZ, strCity, strStreet);
				}
				else if (_importSettings.PositioningMode == PositioningMode.PlzMatching)
				{
					string strPlz = errInx == -1 ? " " : getPlzFromErrorRecord(errInx);

					((FixErrors_PlzControl)_FixErrorsControl).SetPlz(strPlz);
				}
				else if (_importSettings.PositioningMode == PositioningMode.Coordinates)
				{
					string longtitude = errInx == -1 ? " " : getLongtitudeFromErrorRecord(errInx);
					string latitude = errInx == -1 ? " " : getLatitudeFromErrorRecord(errInx);

					((FixErrors_CoordinatesControl)_FixErrorsControl).SetCoordinates(longtitude, latitude);
				}

			}

			// Focus goes back to the grid so keyboard navigation continues after the control is
			// updated.
			fpSpreadImportFailures.Focus();
		}

		/// <summary>
		/// Opens the adapter session that fits the mode; it must run before any ImportData or
		/// GeocodeData call made by the handlers.
		/// </summary>
		private void beginImport()
		{
			if (_importSettings.DataHandler.TransferMode == DataTransferMode.Import)
			{
				_importSettings.DataHandler.PreviousExecutionImportAdapter.BeginImport();
			}
			else if (_importSettings.DataHandler.TransferMode == DataTransferMode.Geocode)
			{
				if (_importSettings.PositioningMode == PositioningMode.Address)
				{
					((IAddressImportAdapter)_importSettings.DataHandler.PreviousExecutionImportAdapter).BeginGeocodeAddress(
						_importSettings.DataHandler.CityQuality, _importSettings.DataHandler.StreetQuality, _importSettings.DataHandler.Geocoders);

				}
				else if (_importSettings.PositioningMode == PositioningMode.PlzMatching)
				{
					_importSettings.DataHandler.PreviousExecutionImportAdapter.BeginGeocodeMatch();
				}
				else if (_importSettings.PositioningMode == PositioningMode.Coordinates)
				{
					_importSettings.DataHandler.PreviousExecutionImportAdapter.BeginGeocodeXY();
				}
			}
		}

		/// <summary>
		/// Guarded so that FinishImport is harmless if Initialize never ran.
		/// </summary>
		private void endImport()
		{
			if (_importSettings != null)
				_importSettings.DataHandler.PreviousExecutionImportAdapter.EndImport(false);
		}

		// Deletes the error record at position errInx
		private void removeError(int errInx)
		{
			// Delete the row from the spread and its record from the datatable
			((DataRow)fpSpreadImportFailures_Sheet1.Rows[errInx].Tag).Delete();
			// The DataRow is marked deleted through the Tag before the grid row goes, because the
			// Tag cannot be reached once the row is removed.
			fpSpreadImportFailures_Sheet1.Rows[errInx].Remove();

			// When the last row goes, every action is disabled and the search box cleared, since
			// they all need at least one row.
			if (fpSpreadImportFailures_Sheet1.Rows.Count == 0)
			{
				// All rows have been removed, and all buttons are removed, the databox is empty, therefore disabled
				btnCopy.Enabled = false;
				btnDelete.Enabled = false;
				btnSortAddresses.Enabled = false;
				btnImportAll.Enabled = false;
				btnReplace.Enabled = false;
				btnSearch.Enabled = false;
				txtSearch.Text = "";
				txtSearch.Enabled = false;

				disableFixErrorsControl();
			}
		}

		/// <summary>
		/// Uses the active row index; a caller with no active row would pass -1.
		/// </summary>
		private void removeActiveError()
		{
			// Deletes the record at the current row
			int errInx = fpSpreadImportFailures_Sheet1.ActiveRowIndex;
	
			removeError(errInx);
		}

		/// <summary>
		/// The last branch covers coordinates mode and any other positioning mode.
		/// </summary>
		private void disableFixErrorsControl()
		{
			if (_importSettings.DataHandler.TransferMode == DataTransferMode.Import)
			{
				((FixErrors_DataImportControl)_FixErrorsControl).DisableAll();
			}
			else if (_importSettings.DataHandler.TransferMode == DataTransferMode.Geocode)
			{
				if (_importSettings.PositioningMode == PositioningMode.Address)
				{
					((FixErrors_AddressesControl)_FixErrorsControl).DisableAll();
				}
				else if (_importSettings.PositioningMode == PositioningMode.PlzMatching)
				{
					((FixErrors_PlzControl)_FixErrorsControl).DisableAll();
				}
				else
				{
					((FixErrors_CoordinatesControl)_FixErrorsControl).DisableAll();
				}
			}
		}
		
		/// <summary>
		/// Passes null column indices, so every column is searched.
		/// </summary>
		private void searchDefaultInErrorList()
		{
			// Search as one has entered in the Search TextBox

			searchInErrorList(txtSearch.Text, false, SearchReplaceCompareType.Contains, true, null);
		}

		/// <summary>
		/// Starts one cell past the active cell in the search direction, or at (0, 0) when there is
		/// none, so the cell that was already found is not found again.
		/// </summary>
		private void searchInErrorList(string searchValue, bool caseSensitive, SearchReplaceCompareType compareType, bool searchForward, int[] searchcolumnIndices)
		{
			int nextRow = -1;
			int nextCol = -1;
			if (searchForward)
				getNextSearchCell(fpSpreadImportFailures_Sheet1.ActiveRowIndex, fpSpreadImportFailures_Sheet1.ActiveColumnIndex, ref nextRow, ref nextCol);
			else
				getPreviousSearchCell(fpSpreadImportFailures_Sheet1.ActiveRowIndex, fpSpreadImportFailures_Sheet1.ActiveColumnIndex, ref nextRow, ref nextCol);

			SearchResult searchResult = searchInErrorList(searchValue, caseSensitive, compareType, searchForward, nextRow, nextCol, searchcolumnIndices);

			if (searchResult.Found)
			{
				// Change focus to the cell found
				fpSpreadImportFailures_Sheet1.SetActiveCell(searchResult.RowFound, searchResult.ColumnFound);
				// Scrolls so the found cell's row is centred vertically.
				fpSpreadImportFailures.ShowCell(0, 0, searchResult.RowFound, searchResult.ColumnFound, FarPoint.Win.Spread.VerticalPosition.Center, FarPoint.Win.Spread.HorizontalPosition.Nearest);
			}
		}

		/// <summary>
		/// Tests each cell from startRow/startCol, moving with the same stepping helpers, until a
		/// match is found or the next cell is the start again, so each cell is tested at most once.
		/// </summary>
		private SearchResult searchInErrorList(string searchValue, bool caseSensitive, SearchReplaceCompareType compareType, bool searchForward, int startRow, int startCol, int[] searchcolumnIndices)
		{
			bool patternPassed = false;

			int nextRow = -1;
			int nextCol = -1;

			int iRow = startRow;
			int iCol = startCol;

			// An empty search value finds nothing at once.
			if (searchValue == "")
				return new SearchResult(-1, -1, false, patternPassed);

			// Loop through all the positions until a match is found or the rowpos is returned to the start, or the searchwhole area has ended
			while (startRow != nextRow || startCol != nextCol)
			{
				// When searchcolumnIndices is given, cells in other columns are stepped over
				// without a test.
				bool test = true;
				if (searchcolumnIndices != null)
				{
					// Search only in the columns specified
					bool columnMatched = false;
					for (int i = 0; i < searchcolumnIndices.Length; i++)
					{
						if (iCol == searchcolumnIndices[i])
						{
							columnMatched = true;
							break;
						}
					}

					if (!columnMatched)
						test = false;
				}

				if (test)
				{
					string testValue = fpSpreadImportFailures_Sheet1.Cells[iRow, iCol].Text;

					if (stringsMatchesSearchCriteria(searchValue, testValue, caseSensitive, compareType))
						return new SearchResult(iRow, iCol, true, patternPassed);
				}

				// Prepare for searching in next cell
				if (searchForward)
				{
					// patternPassed stays true once the walk has wrapped, so any later match is
					// reported as found after the wrap.
					if (getNextSearchCell(iRow, iCol, ref nextRow, ref nextCol))
						patternPassed = true;
				}
				else
				{
					if (getPreviousSearchCell(iRow, iCol, ref nextRow, ref nextCol))
						patternPassed = true;
				}
				// Example: a 2 by 3 grid searched forward from (1, 2) tests (1, 2), wraps to (0,
				// 0), tests on through (1, 1), and stops when the next cell is (1, 2) again.
				iRow = nextRow;
				iCol = nextCol;
			}

			// Searchwhole area is done
			return new SearchResult(-1, -1, false, patternPassed);
		}

		/// <summary>
		/// Exact compares whole strings; StartsWith and Contains both end in the shared position
		/// check, with its case flag, at the bottom.
		/// </summary>
		private bool stringsMatchesSearchCriteria(string searchValue, string testValue, bool caseSensitive, SearchReplaceCompareType compareType)
		{
			// Compares the values according to the specified compare criteria

			int pos = -1;

			// An Exact mismatch leaves pos at -1, so the shared check is skipped and the result is
			// false.
			if (compareType == SearchReplaceCompareType.Exact)
			{
				if (String.Compare(searchValue, testValue, !caseSensitive) == 0)
				{
					return true;
				}
			}
			else if (compareType == SearchReplaceCompareType.StartsWith)
			{
				pos = 0;
			}
			else if (compareType == SearchReplaceCompareType.Contains)
			{
				// The position is found ignoring case; the check below then compares at that
				// position under the caller's case setting. Example: "berlin" in "NEUBERLIN" gives
				// pos 3.
				pos = testValue.IndexOf(searchValue, StringComparison.CurrentCultureIgnoreCase);
			}

			// With StartsWith, this compares the first searchValue.Length characters of the test
			// value against the search value.
			if (pos != -1 && String.Compare(searchValue, 0, testValue, pos, searchValue.Length, !caseSensitive) == 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The case-sensitive path uses String.Replace, which replaces every occurrence.
		/// </summary>
		private string stringReplace(string original, string pattern, string replacement, bool caseSensitive)
		{
			// Same as the Srting.Replace method but with the option to perform a case sensitive search
			if (caseSensitive)
				return original.Replace(pattern, replacement);
			else
				return QuickStartTools.CaseInsensitiveStringReplace(original, pattern, replacement);
		}

		/// <summary>
		/// Returns null when the strings cannot be parsed as a coordinate pair, so callers skip the
		/// geocode call.
		/// </summary>
		private Point? convertToGeoPoint(string strLong, string strLat)
		{
			float x = 0;
			float y = 0;
			if (!QuickStartTools.ConvertStringsToFloatCoordinates(strLong, strLat, out x, out y))
			{
				return null;
			}
			// The result is converted to integer coordinates, the form the adapter's point
			// overload takes.
			Point pt = Tools.FloatToIntCoordinates(new PointF(x, y));
			return new Point(pt.X, pt.Y);
		}

		// Gets the next cell, iterating from left to right, then jumping a line
		private bool getNextSearchCell(int currentRow, int currentCol, ref int nextRow, ref int nextCol)
		{
			// Returns true only when stepping wraps from the last cell back to (0, 0); a -1 row or
			// column starts at (0, 0) without counting as a wrap.
			bool searchWhole = false;
			nextRow = -1;
			nextCol = -1;

			// No active cell means the search starts at the first cell.
			if (currentRow == -1 || currentCol == -1)
			{
				nextRow = 0;
				nextCol = 0;

				return searchWhole;
			}

			if (currentCol < fpSpreadImportFailures_Sheet1.Columns.Count - 1)
			{
				nextRow = currentRow;
				nextCol = currentCol + 1;
			}
			else if (currentRow < fpSpreadImportFailures_Sheet1.Rows.Count - 1)
			{
				nextRow = currentRow + 1;
				nextCol = 0;
			}
			else
			{
				// Example: in a 2 by 3 grid, (1, 2) is the last cell, so the next is (0, 0) and
				// the wrap flag is set.
				nextRow = 0;
				nextCol = 0;
				searchWhole = true;
			}

			return searchWhole;
		}

		// Gets the previous cell, iterating from right to left, then jumping a line
		private bool getPreviousSearchCell(int currentRow, int currentCol, ref int previousRow, ref int previousCol)
		{
			// Mirror of getNextSearchCell: moves left, then up to the previous row's last column,
			// and wraps from (0, 0) to the last cell.
			bool searchWhole = false;
			previousRow = -1;
			previousCol = -1;

			if (currentRow == -1 || currentCol == -1)
			{
				previousRow = 0;
				previousCol = 0;

				return searchWhole;
			}

			if (currentCol > 0)
			{
				previousRow = currentRow;
				previousCol = currentCol - 1;
			}
			else if (currentRow > 0)
			{
				previousRow = currentRow - 1;
				previousCol = fpSpreadImportFailures_Sheet1.Columns.Count - 1;
			}
			else
			{
				// Wrapping backwards from the first cell goes to the last cell of the last row and
				// sets the flag.
				previousRow = fpSpreadImportFailures_Sheet1.Rows.Count - 1;
				previousCol = fpSpreadImportFailures_Sheet1.Columns.Count - 1;

				searchWhole = true;
			}

			return searchWhole;
		}

		/// <summary>
		/// The first entry whose NewName matches wins; a name with no entry is returned unchanged.
		/// </summary>
		private string getOriginalColumnName(string name)
		{
			// Returns the name of a column in the import step, prior to a renaming

			foreach (DataHandler.RenamedColumnsListEntry entry in _importSettings.DataHandler.RenamedColumns)
			{
				if (entry.NewName == name)
				{
					return entry.OldName;
				}
			}

			return name;
		}

		// Retreive values from an error record
		private string getImportMatchValueFromErrorRecord(int errInx)
		{
			// Import mode keeps the match value in grid column 0.
			return fpSpreadImportFailures_Sheet1.Cells[errInx, IMPORT_MATCH_COLUMN].Text;
		}

		private string getPlzFromErrorRecord(int errInx)
		{
			// Returns null outside postcode and address modes; callers only ask for it in those
			// modes.
			if (_importSettings.PositioningMode == PositioningMode.PlzMatching)
				return fpSpreadImportFailures_Sheet1.Cells[errInx, PLZ_COLUMN].Text;
			else if (_importSettings.PositioningMode == PositioningMode.Address)
				return fpSpreadImportFailures_Sheet1.Cells[errInx, ADDRESS_PLZ_COLUMN].Text;

			return null;
		}

		private string getCityFromErrorRecord(int errInx)
		{
			if (_importSettings.PositioningMode == PositioningMode.Address)
				return fpSpreadImportFailures_Sheet1.Cells[errInx, ADDRESS_LOCATION_COLUMN].Text;

			return null;
		}

		private string getStreetFromErrorRecord(int errInx)
		{
			if (_importSettings.PositioningMode == PositioningMode.Address)
				return fpSpreadImportFailures_Sheet1.Cells[errInx, ADDRESS_STREET_COLUMN].Text;

			return null;
		}

		/// <summary>
		/// Fields outside address mode come back null from their getters.
		/// </summary>
		private Address getAddressFromErrorRecord(int errInx)
		{
			return new Address(getPlzFromErrorRecord(errInx), getCityFromErrorRecord(errInx), getStreetFromErrorRecord(errInx));
		}

		/// <summary>
		/// Returns null outside coordinates mode, as the latitude getter does.
		/// </summary>
		private string getLongtitudeFromErrorRecord(int errInx)
		{
			if (_importSettings.PositioningMode == PositioningMode.Coordinates)
				return fpSpreadImportFailures_Sheet1.Cells[errInx, COORDINATE_LONG_COLUMN].Text;

			return null;
		}

		private string getLatitudeFromErrorRecord(int errInx)
		{
			if (_importSettings.PositioningMode == PositioningMode.Coordinates)
				return fpSpreadImportFailures_Sheet1.Cells[errInx, COORDINATE_LAT_COLUMN].Text;

			return null;
		}

        #endregion

        #region Windows Form Designer generated code
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed components are released, and only when called with disposing set to
			// true.
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FixErrorsControl));
			FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.btnSortAddresses = new System.Windows.Forms.Button();
			this.btnImportAll = new System.Windows.Forms.Button();
			this.btnReplace = new System.Windows.Forms.Button();
			this.btnSearch = new System.Windows.Forms.Button();
			this.txtSearch = new System.Windows.Forms.TextBox();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnCopy = new System.Windows.Forms.Button();
			this.fpSpreadImportFailures = new FarPoint.Win.Spread.FpSpread();
			this.fpSpreadImportFailures_Sheet1 = new FarPoint.Win.Spread.SheetView();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.fpSpreadImportFailures)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpreadImportFailures_Sheet1)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox2
			// 
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Controls.Add(this.btnSortAddresses);
			this.groupBox2.Controls.Add(this.btnImportAll);
			this.groupBox2.Controls.Add(this.btnReplace);
			this.groupBox2.Controls.Add(this.btnSearch);
			this.groupBox2.Controls.Add(this.txtSearch);
			this.groupBox2.Controls.Add(this.btnDelete);
			this.groupBox2.Controls.Add(this.btnCopy);
			this.groupBox2.Controls.Add(this.fpSpreadImportFailures);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// btnSortAddresses
			// 
			resources.ApplyResources(this.btnSortAddresses, "btnSortAddresses");
			this.btnSortAddresses.FlatAppearance.BorderSize = 0;
			this.btnSortAddresses.Image = global::SymeLor.GeoMarketing.QuickStart.Properties.Resources.Sort;
			this.btnSortAddresses.Name = "btnSortAddresses";
			this.btnSortAddresses.UseVisualStyleBackColor = true;
			// 
			// btnImportAll
			// 
			resources.ApplyResources(this.btnImportAll, "btnImportAll");
			this.btnImportAll.FlatAppearance.BorderSize = 0;
			this.btnImportAll.Image = global::SymeLor.GeoMarketing.QuickStart.Properties.Resources.ImportData;
			this.btnImportAll.Name = "btnImportAll";
			this.btnImportAll.UseVisualStyleBackColor = true;
			// 
			// btnReplace
			// 
			resources.ApplyResources(this.btnReplace, "btnReplace");
			this.btnReplace.FlatAppearance.BorderSize = 0;
			this.btnReplace.Image = global::SymeLor.GeoMarketing.QuickStart.Properties.Resources.EditReplace;
			this.btnReplace.Name = "btnReplace";
			this.btnReplace.UseVisualStyleBackColor = true;
			// 
			// btnSearch
			// 
			resources.ApplyResources(this.btnSearch, "btnSearch");
			this.btnSearch.FlatAppearance.BorderSize = 0;
			this.btnSearch.Image = global::SymeLor.GeoMarketing.QuickStart.Properties.Resources.Search;
			this.btnSearch.Name = "btnSearch";
			this.btnSearch.UseVisualStyleBackColor = true;
			// 
			// txtSearch
			// 
			resources.ApplyResources(this.txtSearch, "txtSearch");
			this.txtSearch.Name = "txtSearch";
			// 
			// btnDelete
			// 
			resources.ApplyResources(this.btnDelete, "btnDelete");
			this.btnDelete.FlatAppearance.BorderSize = 0;
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.UseVisualStyleBackColor = true;
			// 
			// btnCopy
			// 
			resources.ApplyResources(this.btnCopy, "btnCopy");
			this.btnCopy.FlatAppearance.BorderSize = 0;
			this.btnCopy.Name = "btnCopy";
			this.btnCopy.UseVisualStyleBackColor = true;
			// 
			// fpSpreadImportFailures
			// 
			this.fpSpreadImportFailures.About = "2.0.7.0";
			resources.ApplyResources(this.fpSpreadImportFailures, "fpSpreadImportFailures");
			this.fpSpreadImportFailures.BackColor = System.Drawing.SystemColors.Control;
			this.fpSpreadImportFailures.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
			this.fpSpreadImportFailures.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
			this.fpSpreadImportFailures.Name = "fpSpreadImportFailures";
			this.fpSpreadImportFailures.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
			this.fpSpreadImportFailures.SelectionBlockOptions = FarPoint.Win.Spread.SelectionBlockOptions.None;
			this.fpSpreadImportFailures.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpreadImportFailures_Sheet1});
			tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
			tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
			this.fpSpreadImportFailures.TextTipAppearance = tipAppearance1;
			this.fpSpreadImportFailures.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
			// 
			// fpSpreadImportFailures_Sheet1
			// 
			this.fpSpreadImportFailures_Sheet1.Reset();
			this.fpSpreadImportFailures_Sheet1.SheetName = "Sheet1";
			// Formulas and custom names must be loaded with R1C1 reference style
			this.fpSpreadImportFailures_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
			this.fpSpreadImportFailures_Sheet1.ColumnHeader.DefaultStyle.BackColor = System.Drawing.SystemColors.Window;
			this.fpSpreadImportFailures_Sheet1.ColumnHeader.DefaultStyle.Locked = false;
			this.fpSpreadImportFailures_Sheet1.ColumnHeader.DefaultStyle.Parent = "HeaderDefault";
			this.fpSpreadImportFailures_Sheet1.DefaultStyle.BackColor = System.Drawing.SystemColors.Window;
			this.fpSpreadImportFailures_Sheet1.DefaultStyle.Locked = false;
			this.fpSpreadImportFailures_Sheet1.DefaultStyle.Parent = "DataAreaDefault";
			this.fpSpreadImportFailures_Sheet1.GrayAreaBackColor = System.Drawing.SystemColors.Window;
			this.fpSpreadImportFailures_Sheet1.HorizontalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
			this.fpSpreadImportFailures_Sheet1.RowHeader.Columns.Default.Resizable = false;
			this.fpSpreadImportFailures_Sheet1.RowHeader.Columns.Get(0).Width = 39F;
			this.fpSpreadImportFailures_Sheet1.RowHeader.DefaultStyle.BackColor = System.Drawing.SystemColors.Window;
			this.fpSpreadImportFailures_Sheet1.RowHeader.DefaultStyle.Locked = false;
			this.fpSpreadImportFailures_Sheet1.RowHeader.DefaultStyle.Parent = "HeaderDefault";
			this.fpSpreadImportFailures_Sheet1.RowHeader.Visible = false;
			this.fpSpreadImportFailures_Sheet1.VerticalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
			this.fpSpreadImportFailures_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
			// 
			// FixErrorsControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBox2);
			this.Name = "FixErrorsControl";
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.fpSpreadImportFailures)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpreadImportFailures_Sheet1)).EndInit();
			this.ResumeLayout(false);
		}
		
		#endregion

		private System.ComponentModel.IContainer components;
		private GroupBox groupBox2;
		private Button btnSearch;
		private TextBox txtSearch;
		private Button btnDelete;
		private Button btnCopy;
		private FarPoint.Win.Spread.FpSpread fpSpreadImportFailures;
		/// <summary>
		/// All cell reads and writes go through this sheet; its row order is the displayed order,
		/// which sorting changes, while each row's Tag keeps its failure DataRow.
		/// </summary>
		private FarPoint.Win.Spread.SheetView fpSpreadImportFailures_Sheet1;
		private ToolTip toolTip1;
		private Button btnReplace;
		private Button btnSortAddresses;
		private Button btnImportAll;

		/// <summary>
		/// A miss is reported as row and column -1 with Found false.
		/// </summary>
		private struct SearchResult
		{
			public int RowFound;
			public int ColumnFound;
			public bool Found;

			// Set to true when the iteration of the search values reaches the beginning (Forward) or end (Backward) values
			public bool BeginOrEndOfDataPassed;

			/// <summary>
			/// Leaves BeginOrEndOfDataPassed false, the same as passing false to the four-argument
			/// form.
			/// </summary>
			public SearchResult(int rowFound, int columnFound, bool found)
			{
				RowFound = rowFound;
				ColumnFound = columnFound;
				Found = found;
				BeginOrEndOfDataPassed = false;
			}

			public SearchResult(int rowFound, int columnFound, bool found, bool beginOrEndOfDataPassed)
			{
				RowFound = rowFound;
				ColumnFound = columnFound;
				Found = found;
				BeginOrEndOfDataPassed = beginOrEndOfDataPassed;
			}
		}

		/// <summary>
		/// Carries the three address fields of one grid row; in address mode none of them is null.
		/// </summary>
		private struct Address
		{
			public string PostCode;
			public string City;
			public string Street;

			public Address(string postCode, string city, string street)
			{
                PostCode = postCode;
                City = city;
                Street = street;
			}
		}
	}
}
