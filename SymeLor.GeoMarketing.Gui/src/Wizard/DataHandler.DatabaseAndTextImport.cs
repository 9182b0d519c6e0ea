/*
 * Imports rows from a database table or from a delimited or fixed-width text file into a layer,
 * passing each row with its compare value to an import adapter built by getImportAdapter. Both
 * paths first scan the source once to find the longest value for every Text target column and
 * widen those layer columns up to 1024 characters. They then call BeginImport, feed every row to
 * the adapter, and sort each result into imported, not-found or format-error counts on
 * _ImportProgress. Failures are written to an optional ErrorWriter and collected in a failure
 * DataSet capped at MAXERRORS. Afterwards they show the failures, store them in _importFailures
 * and _importErrors, call EndImport(false) and set decimal places on Decimal target columns.
 */
namespace SymeLor.GeoMarketing.Gui.Wizard
{
	using System;
	using System.IO;
	using System.Collections;
	using System.Windows.Forms;
	using System.Data;
	using System.Drawing;
	using System.Globalization;

	public partial class DataHandler
	{
        #region import
        /// <summary>
        /// Reads the table twice: once to measure text lengths (only when there are Text targets)
        /// and once to import. A row count query runs between the two reads. The connection is
        /// opened here if needed and is always closed in the finally block, whether the import
        /// succeeds or throws.
        /// </summary>
        private void executeDatabaseImport(IDbConnection connection, string tableName,
            SymeLor.GeoMarketing.Api.ImportColumnMatching compareColumn,
            SymeLor.GeoMarketing.Api.ImportColumnMatching[] importColumnConfigs,
            SymeLor.GeoMarketing.Api.Layer selectedTargetLayer,
            SymeLor.GeoMarketing.Api.LayerImportMatching matchType,
            bool compareAsText,
            bool skipFormatError,
            bool skipUnmatched,
            int cutDigits,
            bool countData,
            string countColName,
            string errorFilePath,
            DataSourceType dataSourceType,
            bool useAdditionalMatchingsData)
        {
            // Passed to getImportAdapter in the same argument position for both imports; its
            // source column index is -1.
            var nullColumn = new SymeLor.GeoMarketing.Api.ImportColumnMatching("", "-2147483648", "", SymeLor.GeoMarketing.Api.LayerColumnType.String, SymeLor.GeoMarketing.Api.ColumnImportAction.Overwrite, -1, false, NumberFormatInfo.CurrentInfo);

            string newfiltertxt = "";
            string newfilterlyr = "";
            // The adapter is kept in _PreviousExecutionImportAdapter so it is still reachable
            // after this method returns.
            var importAdapter = getImportAdapter(importColumnConfigs, selectedTargetLayer, matchType, compareAsText, false, SymeLor.GeoMarketing.Gui.Wizard.GeocodeType.Match, false, null, nullColumn, compareColumn, countData, countColName, false, false, false, false, new Api.ImportColumnMatching(), false, ref newfiltertxt, ref newfilterlyr, "", "", false, _beginEndTransactionCounts, useAdditionalMatchingsData);
            _PreviousExecutionImportAdapter = importAdapter;
            // Empty DataSet whose first table receives rows the adapter rejects; it is built from
            // the compare column and the column configs.
            System.Data.DataSet failures = this.getErrorDataSet(false, SymeLor.GeoMarketing.Gui.Wizard.GeocodeType.Match,
                (SymeLor.GeoMarketing.Api.LayerType)(-1),
                null, null, null, null, null, null, null, null, null, null,
                null, null, compareColumn, importColumnConfigs);
            var errors = new ArrayList();
            IDbCommand command = null;
            ErrorWriter errorWriter = null;
            try
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                command = connection.CreateCommand();

                int realColumnCount = 0;
                System.Collections.ArrayList realColumnIndices = new System.Collections.ArrayList();
                System.Collections.ArrayList realFieldNames = new System.Collections.ArrayList();

                // realColumnIndices and realFieldNames are parallel lists: entry i holds the
                // source index and target key of the i-th Text column.
                foreach (SymeLor.GeoMarketing.Api.ImportColumnMatching conf in importAdapter.ImportColumnMatchings)
                {
                    if (conf.TargetColumnType == SymeLor.GeoMarketing.Api.LayerColumnType.Text)
                    {
                        realColumnIndices.Add(conf.SourceColumnIndex);
                        realFieldNames.Add(conf.TargetColumnKey);
                        realColumnCount += 1;
                    }
                }
                // Repaints the progress control before the possibly long measuring pass starts.
                _ImportProgress.Control.Refresh();
                System.Windows.Forms.Application.DoEvents();

                // With no Text target columns, the measuring pass is skipped and the table is read
                // only once, for the import.
                if (realColumnCount > 0)
                {
                    int[] maxTextlength = new int[realColumnIndices.Count];
                    for (int i = 0; i < maxTextlength.Length; i++)
                    {
                        maxTextlength[i] = 0;
                    }
                    command.CommandText = "select * from " + AddDelimiter(tableName, dataSourceType);
                    IDataReader reader = command.ExecuteReader();
                    string rawstring = "";
                    int rowcount = 0;
                    while (reader.Read())
                    {
                        rowcount += 1;
                        _ImportProgress.Action = GuiManager.StringTable.Get("ImportActionTest", rowcount);
                        // The action text changes on every row, but the UI is repainted and
                        // cancellation checked only every 100 rows to keep the scan fast.
                        if (rowcount % 100 == 0)
                        {
                            _ImportProgress.Control.Refresh();
                            System.Windows.Forms.Application.DoEvents();
                            CheckCancelled();
                        }
                        for (int i = 0; i < realColumnIndices.Count; i++)
                        {
                            // A DBNull value counts as length 0, so a column holding only nulls
                            // leaves its maximum at 0.
                            object o = reader.GetValue((int)realColumnIndices[i]);
                            if (o is DBNull)
                            {
                                rawstring = "";
                            }
                            else
                            {
                                rawstring = o.ToString();
                            }
                            if (rawstring.Length > maxTextlength[i])
                            {
                                maxTextlength[i] = rawstring.Length;
                            }
                        }
                    }
                    // The reader is closed before the same command runs its next query, because
                    // providers commonly allow only one open reader per connection.
                    reader.Close();
                    // Columns only grow, never shrink. For example, length 20 and longest value 30
                    // becomes 30; a longest value of 2000 is capped at 1024; length 50 and longest
                    // value 30 stays 50.
                    for (int i = 0; i < realColumnIndices.Count; i++)
                    {
                        if (selectedTargetLayer.Columns[realFieldNames[i].ToString()].Length < Math.Min(maxTextlength[i], 1024))
                        {
                            selectedTargetLayer.Columns[realFieldNames[i].ToString()].Length = Math.Min(maxTextlength[i], 1024);
                        }
                    }
                }
                // The total row count sizes the progress bar and sets the refresh interval below.
                command.CommandText = "select count(*) from " + this.AddDelimiter(tableName, dataSourceType);
                object countRecords = command.ExecuteScalar();
                _ImportProgress.RowCount = Convert.ToInt32(countRecords);
                _ImportProgress.Action = GuiManager.StringTable.Get("ImportActionImport");
                // For example, 5000 rows gives an interval of 50, so the UI refreshes about every
                // 51 rows. Fewer than 100 rows gives 0, so it refreshes on every row. Large tables
                // are capped at 100. Starting updateCount above the interval forces a refresh on
                // the first row.
                int updateInterval = Math.Min(_ImportProgress.RowCount / 100, 100);
                int updateCount = updateInterval + 1;
                command.CommandText = "select * from " + this.AddDelimiter(tableName, dataSourceType);
                IDataReader importReader = command.ExecuteReader();
                int temperrors = 0;
                bool tooManyErrors = false;
                // Despite its name, each entry holds the largest numeric value seen in that
                // matching's column. It starts at 0, so negative values never raise it.
                // calcDecimalPlacesAfterImport uses it after the import.
                double[] maxDecimalPlaces = new double[importAdapter.ImportColumnMatchings.Length];
                for (int i = 0; i < maxDecimalPlaces.Length; i++)
                {
                    maxDecimalPlaces[i] = 0.0;
                }
                // Without a path, no error file is written; failures still go to the DataSet and
                // the error list.
                if (errorFilePath != null)
                {
                    errorWriter = new ErrorWriter(errorFilePath, importColumnConfigs, DataTransferMode.Import, SymeLor.GeoMarketing.Gui.Wizard.GeocodeType.Match, SymeLor.GeoMarketing.Api.LayerType.Point, _saveOnlySourceDataToErrorFile);
                }
                // BeginImport runs after the Text columns have been widened, so the layer already
                // has its final lengths when rows arrive.
                importAdapter.BeginImport();
                while (importReader.Read())
                {
                    // Values are placed in the order of ImportColumnMatchings, not in the source
                    // order, using each matching's SourceColumnIndex.
                    object[] row = new object[importAdapter.ImportColumnMatchings.Length];
                    for (int i = 0; i < importAdapter.ImportColumnMatchings.Length; i++)
                    {
                        row[i] = importReader.GetValue(importAdapter.ImportColumnMatchings[i].SourceColumnIndex);
                        // Text that is no number is left out here; the adapter reports its row as a format error.
                        if (importAdapter.ImportColumnMatchings[i].TargetColumnType == SymeLor.GeoMarketing.Api.LayerColumnType.Decimal && !(row[i] is DBNull)
                            && (!(row[i] is string) || Double.TryParse((string)row[i], out double number)))
                        {
                            maxDecimalPlaces[i] = Math.Max(maxDecimalPlaces[i], Convert.ToDouble(row[i]));
                        }
                    }
                    // The compare value loses its last cutDigits characters. For example, "12345"
                    // with cutDigits 2 becomes "123". If the value is not longer than cutDigits,
                    // as with "12" and cutDigits 2 or a DBNull, it becomes the empty string.
                    object compareTemp = importReader.GetValue(compareColumn.SourceColumnIndex);
                    if (compareTemp.ToString().Length - cutDigits > 0)
                    {
                        compareTemp = compareTemp.ToString().Substring(0, compareTemp.ToString().Length - cutDigits);
                    }
                    else
                    {
                        compareTemp = "";
                    }

                    SymeLor.GeoMarketing.Api.LayerImportResult result = importAdapter.ImportData(compareTemp, row);

                    // Both failure kinds go to the error file, whether or not they are later
                    // skipped in the on-screen list.
                    if (result.ResultType == SymeLor.GeoMarketing.Api.LayerImportResultType.NotFound || result.ResultType == SymeLor.GeoMarketing.Api.LayerImportResultType.FormatError)
                    {
                        if (errorWriter != null)
                        {
                            errorWriter.AppendPointMatch(row, compareTemp, result);
                        }
                    }
                    // temperrors counts format errors and not-found rows together. Once it reaches
                    // MAXERRORS, further failures are neither listed nor kept; they only set
                    // tooManyErrors.
                    if (result.ResultType == SymeLor.GeoMarketing.Api.LayerImportResultType.FormatError)
                    {
                        if (temperrors < SymeLor.GeoMarketing.Gui.Wizard.DataHandler.MAXERRORS)
                        {
                            errors.Add(result);
                            if (!skipFormatError)
                            {
                                // A failure row is the cut compare value followed by every matched
                                // source value, so it has one more column than row.
                                object[] tableRow = new object[row.Length + 1];
                                tableRow[0] = compareTemp;
                                for (int i = 0; i < row.Length; i++)
                                {
                                    tableRow[i + 1] = row[i];
                                }
                                failures.Tables[0].Rows.Add(tableRow);
                            }
                        }
                        else
                        {
                            tooManyErrors = true;
                        }
                        temperrors += 1;
                        // Progress counters count every failure, including those past the
                        // MAXERRORS cap, so the totals stay complete.
                        _ImportProgress.OverallRows += 1;
                        _ImportProgress.FormatErrorRows += 1;
                    }
                    else if (result.ResultType == SymeLor.GeoMarketing.Api.LayerImportResultType.NotFound)
                    {
                        if (temperrors < SymeLor.GeoMarketing.Gui.Wizard.DataHandler.MAXERRORS)
                        {
                            errors.Add(result);
                            if (!skipUnmatched)
                            {
                                object[] tableRow = new object[row.Length + 1];
                                tableRow[0] = compareTemp;
                                for (int i = 0; i < row.Length; i++)
                                {
                                    tableRow[i + 1] = row[i];
                                }
                                failures.Tables[0].Rows.Add(tableRow);
                            }
                        }
                        else
                        {
                            tooManyErrors = true;
                        }
                        temperrors += 1;
                        _ImportProgress.OverallRows += 1;
                        _ImportProgress.NotFoundRows += 1;
                    }
                    else
                    {
                        // Any result other than NotFound or FormatError is counted as imported.
                        _ImportProgress.OverallRows += 1;
                        _ImportProgress.ImportedRows += 1;
                    }
                    updateCount += 1;
                    if (updateCount > updateInterval)
                    {
                        // Besides repainting, DoEvents lets the cancel button be handled, and
                        // CheckCancelled is consulted only here, so a cancel is seen at most one
                        // interval late.
                        _ImportProgress.Control.Refresh();
                        System.Windows.Forms.Application.DoEvents();
                        CheckCancelled();
                        updateCount = 0; //Update control every partial 1%
                    }
                }
                // The error file is closed before the reader and the connection. The connection
                // closed here makes the finally block's close a no-op on success.
                if (errorWriter != null)
                {
                    errorWriter.Close();
                }
                importReader.Close();
                connection.Close();

                // The totals are copied from the progress counters to this object's properties
                // before any dialog is shown.
                this.MatchedRowCount = _ImportProgress.ImportedRows;
                this.NotFoundRowCount = _ImportProgress.NotFoundRows;
                this.FormatErrorCount = _ImportProgress.FormatErrorRows;

                // The failure list is shown and stored only when at least one failure kind is not
                // skipped and at least one row was collected.
                if (!skipFormatError || !skipUnmatched)
                {
                    if (failures.Tables[0].Rows.Count > 0)
                    {
                        // The warning about the cap is shown only when failures were actually
                        // dropped.
                        if (tooManyErrors)
                        {
                            MessageBox.Show(_Wizard, GuiManager.StringTable.Get("TooManyErrorsText", SymeLor.GeoMarketing.Gui.Wizard.DataHandler.MAXERRORS), GuiManager.StringTable.Get("TooManyErrorsCaption"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        if (_showErrorListAfterImport == true)
                        {
                            frmShowDataset frmshow = new frmShowDataset(this);
                            frmshow.Data = failures;
                            frmshow.ErrorList = errors;
                            frmshow.TargetLayer = selectedTargetLayer;
                            frmshow.ImportAdapter = importAdapter;
                            frmshow.StartPosition = FormStartPosition.CenterParent;
                            frmshow.ShowDialog(_Control);
                            frmshow.Dispose();
                        }
                        // Stored even when the dialog is turned off, so the failures are still
                        // available afterwards.
                        _importFailures = failures;
                        _importErrors = errors;
                    }
                }
                // AdditionalMatchCount is read from the adapter before EndImport is called.
                this.AdditionalMatchCount = importAdapter.AdditionalMatchCount;
                importAdapter.EndImport(false);
                // Decimal places are set only for Decimal targets, after EndImport, from each
                // column's largest value.
                for (int i = 0; i < importAdapter.ImportColumnMatchings.Length; i++)
                {
                    if (importAdapter.ImportColumnMatchings[i].TargetColumnType == SymeLor.GeoMarketing.Api.LayerColumnType.Decimal)
                    {
                        selectedTargetLayer.Columns[importAdapter.ImportColumnMatchings[i].TargetColumnKey.ToString()].DecimalPlaces =
                            this.calcDecimalPlacesAfterImport(maxDecimalPlaces[i]);
                    }
                }
            }
            catch
            {
                // On any exception, the error file is closed and the progress display removed.
                // Errors from that cleanup are swallowed so they cannot hide the original
                // exception.
                if (errorWriter != null)
                {
                    try
                    {
                        errorWriter.Close();
                    }
                    catch { }
                }
                if (_ImportProgress != null)
                {
                    try
                    {
                        this.RemoveImportProgress();
                    }
                    catch { }
                }
                // A bare throw rethrows the original exception with its stack trace.
                throw;
            }
            finally
            {
                // Runs on both success and failure: disposes the command and closes the connection
                // unless it is already closed.
                if (command != null)
                    command.Dispose();
                if (connection.State != ConnectionState.Closed)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Reads the file twice through getReader: a first pass counts lines and measures Text
        /// column lengths, and a second pass parses each line and imports it. Splitting, adapter
        /// calls and failure recording happen in importFixed or importSplit. Each stream is closed
        /// in its own finally block.
        /// </summary>
        private void executeTextImport(char separator, char textmarker, bool firstLineIsColumnHeader, bool useFixedWidth,
            SymeLor.GeoMarketing.Api.ImportColumnMatching compareColumn, SortedList columnIndices, string sourceName,
            System.Text.Encoding currentEncoding,
            SymeLor.GeoMarketing.Api.ImportColumnMatching[] importColumnConfigs,
            SymeLor.GeoMarketing.Api.Layer selectedTargetLayer,
            SymeLor.GeoMarketing.Api.LayerImportMatching matchType,
            bool compareAsText,
            bool skipFormatError,
            bool skipUnmatched,
            int cutDigits,
            bool countData,
            string countColName,
            string errorFilePath,
            bool useAdditionalMatchingsData)
        {
            var nullColumn = new SymeLor.GeoMarketing.Api.ImportColumnMatching("", "-2147483648", "", SymeLor.GeoMarketing.Api.LayerColumnType.String, SymeLor.GeoMarketing.Api.ColumnImportAction.Overwrite, -1, false, NumberFormatInfo.CurrentInfo);
            string newfiltertxt = "";
            string newfilterlyr = "";
            var importAdapter = getImportAdapter(importColumnConfigs, selectedTargetLayer, matchType, compareAsText, false, SymeLor.GeoMarketing.Gui.Wizard.GeocodeType.Match, false, null, nullColumn, compareColumn, countData, countColName, false, false, false, false, new Api.ImportColumnMatching(), false, ref newfiltertxt, ref newfilterlyr, "", "", false, _beginEndTransactionCounts, useAdditionalMatchingsData);
            _PreviousExecutionImportAdapter =  importAdapter;
            System.Data.DataSet failures = this.getErrorDataSet(false, SymeLor.GeoMarketing.Gui.Wizard.GeocodeType.Match, 
                (SymeLor.GeoMarketing.Api.LayerType)(-1),
                null, null, null, null, null, null, null, null, null, null, 
                null, null, compareColumn, importColumnConfigs);
            ArrayList errors = new ArrayList();
            ErrorWriter errorWriter = null;
            try
            {
                //Count number of columns to update and get their import definitions
                int realColumnCount = 0;
                System.Collections.ArrayList realColumnIndices = new System.Collections.ArrayList();
                System.Collections.ArrayList realFieldNames = new System.Collections.ArrayList();
                foreach (SymeLor.GeoMarketing.Api.ImportColumnMatching conf in importAdapter.ImportColumnMatchings)
                {
                    if (conf.TargetColumnType == SymeLor.GeoMarketing.Api.LayerColumnType.Text)
                    {
                        realColumnIndices.Add(conf.SourceColumnIndex);
                        realFieldNames.Add(conf.TargetColumnKey);
                        realColumnCount += 1;
                    }
                }

                //Check text length
                int[] maxTextlength = new int[realColumnIndices.Count];
                for (int i = 0; i < maxTextlength.Length; i++)
                {
                    maxTextlength[i] = 0;
                }
                // The first pass always runs, even without Text columns, because its line count
                // becomes the progress total.
                StreamReader s = getReader(sourceName, currentEncoding);
                string rawstring="";
                int rowcount = 0;
                _ImportProgress.Control.Refresh(); System.Windows.Forms.Application.DoEvents();
                try
                {
                    while ((rawstring = s.ReadLine()) != null)
                    {
                        rowcount += 1;
                        _ImportProgress.Action = GuiManager.StringTable.Get("ImportActionTest", rowcount);
                        if (rowcount % 100 == 0)
                        {
                            _ImportProgress.Control.Refresh(); System.Windows.Forms.Application.DoEvents();
                            CheckCancelled();
                        }

                        // rowcount is already 1 here, so the header line is counted in the total
                        // but not measured.
                        if (rowcount == 1 && firstLineIsColumnHeader)
                        {
                            //Ignore firstline
                            continue;
                        }
                        // When there are no Text columns, lines are only counted and never split.
                        if (realColumnCount > 0)
                        {
                            string[] row;
                            if (useFixedWidth)
                            {
                                // Fixed-width values are measured as splitLineFixed returns them,
                                // while delimited values are trimmed first, so padding around
                                // separators does not add to the length.
                                row = this.splitLineFixed(rawstring, textmarker, columnIndices);
                            }
                            else
                            {
                                //Check text length
                                row = this.splitLine(rawstring, separator, textmarker);
                                for (int i = 0; i < row.Length; i++)
                                {
                                    row[i] = row[i].Trim();
                                }
                            }
                            for (int i = 0; i < realColumnIndices.Count; i++)
                            {
                                // Lines with fewer fields than a Text column's index are skipped
                                // for that column instead of failing.
                                if ((int)realColumnIndices[i] < row.Length)
                                {
                                    string t = row[(int)realColumnIndices[i]];
                                    if (t.Length > maxTextlength[i])
                                    {
                                        maxTextlength[i] = t.Length;
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    s.Close();
                    s.Dispose();
                }
                // Same widening rule as the database import: grow only, capped at 1024, done
                // before BeginImport.
                for (int i = 0; i < realColumnIndices.Count; i++)
                {
                    if (selectedTargetLayer.Columns[realFieldNames[i].ToString()].Length < Math.Min(maxTextlength[i], 1024))
                    {
                        selectedTargetLayer.Columns[realFieldNames[i].ToString()].Length = Math.Min(maxTextlength[i], 1024);
                    }
                }

                // The total includes the header line and any empty lines, which the import pass
                // skips without counting.
                _ImportProgress.RowCount = rowcount;
                _ImportProgress.Action = GuiManager.StringTable.Get("ImportActionImport");
                int updateInterval = Math.Min(rowcount / 100, 100);
                int updateCount = updateInterval + 1;
                // Declared outside the inner try because it is still read after the second stream
                // has been closed.
                double[] maxDecimalPlaces = null;
                importAdapter.BeginImport();
                // Reopening the file restarts reading from the first line for the import pass.
                s = getReader(sourceName, currentEncoding);
                try
                {
                    string rawrow = "";
                    int rownum = 0;
                    maxDecimalPlaces = new double[importAdapter.ImportColumnMatchings.Length];
                    for (int i = 0; i < maxDecimalPlaces.Length; i++)
                    {
                        maxDecimalPlaces[i] = 0.0;
                    }
                    if (errorFilePath != null)
                    {
                        errorWriter = new ErrorWriter(errorFilePath, importColumnConfigs, DataTransferMode.Import, SymeLor.GeoMarketing.Gui.Wizard.GeocodeType.Match, SymeLor.GeoMarketing.Api.LayerType.Point, _saveOnlySourceDataToErrorFile);
                    }
                    while ((rawrow = s.ReadLine()) != null)
                    {
                        // rownum counts every line read, including skipped ones, so the first line
                        // is skipped only when a header was declared.
                        if (firstLineIsColumnHeader && (rownum == 0))
                        {
                            rownum += 1;
                            continue;
                        }
                        // Empty lines are skipped before parsing and do not change any progress
                        // counter.
                        if (rawrow == "")
                        {
                            rownum += 1; 
                            continue;
                        }
                        SymeLor.GeoMarketing.Api.LayerImportResult result;
                        // here the real import takes place
                        if (useFixedWidth)
                        {
                            // importFixed and importSplit receive the failure set, error list,
                            // decimal maxima and error writer, and return the adapter's result for
                            // that line.
                            result = this.importFixed(rawrow, textmarker, importAdapter, compareColumn, columnIndices, failures, errors, cutDigits, maxDecimalPlaces, errorWriter);
                        }
                        else
                        {
                            result = this.importSplit(rawrow, separator, textmarker, importAdapter, compareColumn, failures, errors, cutDigits, maxDecimalPlaces, errorWriter);
                        }
                        // Any result other than Ok or NotFound is counted as a format error.
                        if (result.ResultType == SymeLor.GeoMarketing.Api.LayerImportResultType.Ok)
                        {
                            _ImportProgress.OverallRows += 1;
                            _ImportProgress.ImportedRows += 1;
                        }
                        else if (result.ResultType == SymeLor.GeoMarketing.Api.LayerImportResultType.NotFound)
                        {
                            _ImportProgress.OverallRows += 1;
                            _ImportProgress.NotFoundRows += 1;
                        }
                        else
                        {
                            _ImportProgress.OverallRows += 1;
                            _ImportProgress.FormatErrorRows += 1;
                        }
                        updateCount += 1;
                        if (updateCount > updateInterval)
                        {
                            _ImportProgress.Control.Refresh();
                            System.Windows.Forms.Application.DoEvents();
                            CheckCancelled();
                            updateCount = 0; //Update control every partial 1%
                        }
                        rownum += 1;
                    }
                    // The error file is closed inside the try, before the finally block closes the
                    // source stream.
                    if (errorWriter != null)
                    {
                        errorWriter.Close();
                    }
                }
                finally
                {
                    s.Close();
                    s.Dispose();
                }
                this.MatchedRowCount = _ImportProgress.ImportedRows;
                this.NotFoundRowCount = _ImportProgress.NotFoundRows;
                this.FormatErrorCount = _ImportProgress.FormatErrorRows;
                
                // Same rule as the database import: show and store failures only if a failure kind
                // is not skipped and rows were collected.
                if (!skipFormatError || !skipUnmatched)
                {
                    if (failures.Tables[0].Rows.Count > 0)
                    {
                        // The cap warning depends on the _TextImportTooManyErrors field, not on a
                        // local flag as in the database import.
                        if (_TextImportTooManyErrors == true)
                        {
                            MessageBox.Show(_Wizard, GuiManager.StringTable.Get("TooManyErrorsText", SymeLor.GeoMarketing.Gui.Wizard.DataHandler.MAXERRORS), GuiManager.StringTable.Get("TooManyErrorsCaption"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        if (_showErrorListAfterImport == true)
                        {
                            frmShowDataset frmshow = new frmShowDataset(this);
                            frmshow.Data = failures;
                            frmshow.ErrorList = errors;
                            // The error form receives the _Importlayer field as its target layer,
                            // not the selectedTargetLayer parameter.
                            frmshow.TargetLayer = this._Importlayer;
                            frmshow.ImportAdapter = importAdapter;
                            frmshow.StartPosition = FormStartPosition.CenterParent;
                            frmshow.ShowDialog(_Control);
                            frmshow.Dispose();
                        }
                        _importFailures = failures;
                        _importErrors = errors;
                    }
                }
                // As in the database import, the additional match count is read before
                // EndImport(false).
                this.AdditionalMatchCount = importAdapter.AdditionalMatchCount;
                importAdapter.EndImport(false); 
                // Decimal places come from the largest values gathered during the import pass.
                for (int i = 0; i < importAdapter.ImportColumnMatchings.Length; i++)
                {
                    if (importAdapter.ImportColumnMatchings[i].TargetColumnType == SymeLor.GeoMarketing.Api.LayerColumnType.Decimal)
                    {
                        selectedTargetLayer.Columns[importAdapter.ImportColumnMatchings[i].TargetColumnKey.ToString()].DecimalPlaces = 
                            this.calcDecimalPlacesAfterImport(maxDecimalPlaces[i]);
                    }
                }
            }
            catch
            {
                // The text import has no outer finally block; its streams are closed by the inner
                // finally blocks, and only the error file and the progress display are cleaned up
                // here before rethrowing.
                if (errorWriter != null)
                {
                    try
                    {
                        errorWriter.Close();
                    }
                    catch { }
                }
                if (_ImportProgress != null)
                {
                    try
                    {
                        this.RemoveImportProgress();
                    }
                    catch { }
                }
                throw;
            }
        }
		#endregion
	}
}
