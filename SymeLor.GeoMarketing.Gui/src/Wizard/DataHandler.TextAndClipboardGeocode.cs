/*
 * Geocodes rows of delimited or fixed-width text, read either from a file or from an array of
 * clipboard lines, into a target layer. Both routines build an import adapter and an error
 * DataSet, then pass over every line to find the longest trimmed value of each string target
 * column and widen those layer columns, capped at 1024. After starting the kind of geocoding
 * chosen by geocodeType, a second pass sends each non-header, non-empty line to geocodeFixed or
 * geocodeSplit and tallies the results on _ImportProgress. Failures can then be shown in a dialog,
 * the import is ended and decimal places of double columns are set; on an exception the error
 * writer is closed, the progress display removed and the exception rethrown.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    public partial class DataHandler
    {
        #region private methods
        /// <summary>
        /// The two ref timestamp keys are handed by ref to getImportAdapter, so any value it
        /// assigns reaches the caller. The source file is opened twice through getReader: once to
        /// measure and count lines, and once to geocode them.
        /// </summary>
        private void executeTextGeocode(char separator,
            bool firstLineIsColumnHeader,
            bool useFixedWidth,
            char textmarker,
            string sourceName,
            System.Text.Encoding currentEncoding,
            GeocodeType geocodeType,
            LayerType geocodeTargetLayerType,
            SourceColumnWrapper geocodeSourceStartMatchColumn,
            SourceColumnWrapper geocodeSourceEndMatchColumn,
            SourceColumnWrapper geocodeSourceStartXColumn,
            SourceColumnWrapper geocodeSourceStartYColumn,
            SourceColumnWrapper geocodeSourceEndXColumn,
            SourceColumnWrapper geocodeSourceEndYColumn,
            SourceColumnWrapper geocodeSourceStartCity,
            SourceColumnWrapper geocodeSourceStartZip,
            SourceColumnWrapper geocodeSourceStartStreet,
            SourceColumnWrapper geocodeSourceEndCity,
            SourceColumnWrapper geocodeSourceEndZip,
            SourceColumnWrapper geocodeSourceEndStreet,
            int minCityQuality,
            int minStreetQuality,
            bool saveQualityInLayer,
            GeoMarketing.Api.Geocoding.IAddressLocator[] geocoders,
            SymeLor.GeoMarketing.Api.ImportColumnMatching compareColumn,
            ImportColumnMatching[] importColumnConfigs,
            Layer selectedTargetLayer,
            SymeLor.GeoMarketing.Api.LayerImportMatching matchType,
            bool compareAsText,
            Layer geocodeMatchLayer,
            ImportColumnMatching geocodeMatchColumn,
            bool skipFormatError,
            bool skipUnmatched,
            SortedList columnIndices,
            int cutDigits,
            string errorFilePath,
            bool updateOnGeocode,
            bool updateExistingData,
            bool removeUnupdatedObjects,
            bool repositionUpdatedObjects,
            SymeLor.GeoMarketing.Api.ImportColumnMatching extendedGcCompareColumn,
            bool createTimestampColumns,
            ref string createTimestampColumnKey,
            ref string updateTimestampColumnKey,
            string createTimestampColumnName,
            string updateTimestampColumnName,
            bool addGcAdresses,
            bool useAdditionalMatchingsData)
        {
            // The adapter is created for geocoding (true) and not for storing a shape file only
            // (false, with an empty string), and it receives the shared _beginEndTransactionCounts
            // field.
            ImportAdapter hAdapter = getImportAdapter(importColumnConfigs,
                selectedTargetLayer,
                matchType,
                compareAsText,
                true, //geocode
                geocodeType,
                saveQualityInLayer,
                geocodeMatchLayer,
                geocodeMatchColumn,
                compareColumn,
                false, //onlyStoreShapeFile
                "",
                updateOnGeocode,
                updateExistingData,
                removeUnupdatedObjects,
                repositionUpdatedObjects,
                extendedGcCompareColumn,
                createTimestampColumns,
                ref createTimestampColumnKey,
                ref updateTimestampColumnKey,
                createTimestampColumnName,
                updateTimestampColumnName,
                addGcAdresses,
                this._beginEndTransactionCounts,
				useAdditionalMatchingsData);

            // The adapter is stored before any reading starts, so _PreviousExecutionImportAdapter
            // refers to it even if a later step throws.
            _PreviousExecutionImportAdapter = hAdapter;

            // The error DataSet gets its layout from the geocoding source columns and the import
            // configs. geocodeFixed and geocodeSplit add failed rows to it, and the row count of
            // its first table later decides whether failures are reported.
            DataSet hData = getErrorDataSet(true,
                geocodeType,
                geocodeTargetLayerType,
                geocodeSourceStartMatchColumn,
                geocodeSourceEndMatchColumn,
                geocodeSourceStartXColumn,
                geocodeSourceStartYColumn,
                geocodeSourceEndXColumn,
                geocodeSourceEndYColumn,
                geocodeSourceStartCity,
                geocodeSourceStartZip,
                geocodeSourceStartStreet,
                geocodeSourceEndCity,
                geocodeSourceEndZip,
                geocodeSourceEndStreet,
                compareColumn,
                importColumnConfigs);

            // Collects error entries alongside hData. It is passed to each geocode call and later
            // handed to the result dialog and to _importErrors.
            ArrayList hErrorList = new ArrayList();

            // Declared outside the try block so that the finally block can close whichever reader
            // is open at the time.
            System.IO.StreamReader hFileStream = null;
            // Declared outside the try block so that the catch block can close a writer that was
            // already created.
            ErrorWriter hErrorWriter = null;
            try
            {
                //Determining type sizes is done on the first pass, we need to read all lines...
                int aColumnCount = 0;
                // aImportLengthConfigs and aTargetColumnConfigs are parallel lists: entry i of
                // each belongs to the same string-typed matching, and aLengths[i] will hold its
                // longest value. Non-string target columns are not measured.
                ArrayList aImportLengthConfigs = new ArrayList(); //int of SourceColumn Index
                ArrayList aTargetColumnConfigs = new ArrayList(); //int of TargetColumnKey
                foreach (ImportColumnMatching aMatching in hAdapter.ImportColumnMatchings)
                {
                    if (aMatching.TargetColumnType == Api.LayerColumnType.ColumnTypeString)
                    {
                        aImportLengthConfigs.Add(aMatching.SourceColumnIndex);
                        aTargetColumnConfigs.Add(aMatching.TargetColumnKey);
                        aColumnCount += 1;
                    }
                }

                // All lengths start at zero. If every value in a column is empty, its length stays
                // 0, which never exceeds the existing column length, so that column is left
                // unchanged.
                int[] aLengths = new int[aImportLengthConfigs.Count];
                for (int i = 0; i < aLengths.Length; i++)
                    aLengths[i] = 0;

                // First reader; it is used only for measuring and counting and is closed before
                // the second pass.
                hFileStream = getReader(sourceName, currentEncoding);

                int aImportCount = 0;
                string[] aImportLine;
                string aInputLine = "";

                // Repaints the progress control and pumps pending window messages before the long
                // read, so the dialog does not appear frozen.
                _ImportProgress.Control.Refresh();
                System.Windows.Forms.Application.DoEvents();

                // Every line is counted in aImportCount, including the header and empty lines.
                // That total later becomes the object count hint and RowCount, so the progress
                // total can be higher than the number of lines actually geocoded.
                while ((aInputLine = hFileStream.ReadLine()) != null)
                {
                    aImportCount++;
                    _ImportProgress.Action = GuiManager.StringTable.Get("ImportActionTest", aImportCount);

                    // On every 100th line the UI is refreshed and CheckCancelled is called.
                    // Anything it throws leaves through the catch block below, which cleans up and
                    // rethrows.
                    if ((aImportCount % 100) == 0)
                    {
                        _ImportProgress.Control.Refresh();
                        System.Windows.Forms.Application.DoEvents();
                        CheckCancelled();
                    }

                    // The header line is counted above but is neither split nor measured.
                    if ((aImportCount == 1) && firstLineIsColumnHeader)
                        continue;

                    // When no target column is a string, the lines are only counted, and the split
                    // is skipped entirely.
                    if (aColumnCount > 0)
                    {
                        if (useFixedWidth)
                            aImportLine = splitLineFixed(aInputLine, textmarker, columnIndices);
                        else
                            aImportLine = splitLine(aInputLine, separator, textmarker);

                        // Values are trimmed before they are measured, so padding does not widen
                        // columns. For example, "  Main St " counts as 7 characters.
                        for (int i = 0; i < aImportLine.Length; i++)
                            aImportLine[i] = aImportLine[i].Trim();

                        for (int i = 0; i < aImportLengthConfigs.Count; i++)
                        {
                            // A line with fewer fields than the configured source index is skipped
                            // for that column instead of causing an index error.
                            if (((int)aImportLengthConfigs[i]) < aImportLine.Length)
                            {
                                string aValue = aImportLine[(int)aImportLengthConfigs[i]];

                                if (aValue.Length > aLengths[i])
                                    aLengths[i] = aValue.Length;
                            }
                        }
                    }
                }

                // This array has one slot per adapter matching, in adapter order, not only for
                // string columns. The geocode calls fill it, and slot i is read for matching i
                // after EndImport.
                double[] aMinMaxDecimalPlaces = new double[hAdapter.ImportColumnMatchings.Length];
                for (int i = 0; i < aMinMaxDecimalPlaces.Length; i++)
                    aMinMaxDecimalPlaces[i] = 0;

                // The hint is the raw line count, header included.
                hAdapter.SetObjectCountHint(aImportCount);
                for (int i = 0; i < aImportLengthConfigs.Count; i++)
                {
                    // Columns are only ever widened, never shrunk, and never beyond 1024. For
                    // example, longest 30 and current 20 gives 30; longest 2000 gives 1024;
                    // longest 30 and current 50 leaves 50. This happens before geocoding begins,
                    // so the columns are sized before any row is written.
                    if (selectedTargetLayer.Columns[aTargetColumnConfigs[i].ToString()].Length < Math.Min(aLengths[i], 1024))
                        selectedTargetLayer.Columns[aTargetColumnConfigs[i].ToString()].Length
                            = Math.Min(aLengths[i], 1024);
                }

                // RowCount reuses the first-pass total, so it also includes the header and any
                // empty lines.
                _ImportProgress.RowCount = aImportCount;
                // The gap grows with the row count up to 100. For 5,000 rows it is 50, and because
                // the test below uses >, the check runs every 51 rows; 50,000 rows gives 100;
                // under 100 rows gives 0, which means a check after every row.
                int aCheckCancelGap = Math.Min(_ImportProgress.RowCount / 100, 100);
                int aCheckCancelCount = 0;
                _ImportProgress.Action = GuiManager.StringTable.Get("ImportActionImport");

                // Match and Coordinates each have their own begin call. Every other geocodeType is
                // treated as address geocoding, which needs the adapter to implement
                // IAddressImportAdapter; otherwise the cast throws InvalidCastException, which the
                // catch block rethrows.
                if (geocodeType == GeocodeType.Match)
                    hAdapter.BeginGeocodeMatch();
                else if (geocodeType == GeocodeType.Coordinates)
                    hAdapter.BeginGeocodeXY();
                else
                    ((Api.Geocoding.IAddressImportAdapter)hAdapter).BeginGeocodeAddress(minCityQuality, minStreetQuality, geocoders);

                // An error file is written only when a path is given. Passing null leaves
                // hErrorWriter null, and the geocode calls receive null.
                if (errorFilePath != null)
                    hErrorWriter = new ErrorWriter(errorFilePath, importColumnConfigs, DataTransferMode.Geocode, geocodeType, geocodeTargetLayerType, _saveOnlySourceDataToErrorFile);

                // Second pass: the first reader is closed and a new one starts again from the
                // first line of the source.
                hFileStream.Close();
                // The first reader is at end of stream, so a fresh reader is needed to read from
                // the first line again, using the same encoding.
                hFileStream = getReader(sourceName, currentEncoding);

                string aImportInput = "";

                // This counter is only tested for zero, together with firstLineIsColumnHeader.
                // Raising it on empty lines does not change which line is taken as the header:
                // only the first line is.
                int aHeaderLineCount = 0;
                while ((aImportInput = hFileStream.ReadLine()) != null)
                {
                    if (firstLineIsColumnHeader && aHeaderLineCount == 0)
                    {
                        aHeaderLineCount += 1;
                        continue;
                    }

                    // Only lines that are exactly empty are skipped. They count toward no tally,
                    // not even OverallRows, while a line of blanks still goes on to geocoding.
                    if (aImportInput == "")
                    {
                        aHeaderLineCount += 1;
                        continue;
                    }

                    // The fixed-width path splits by columnIndices and the other path by
                    // separator. Both record failures in hData, hErrorList and the error writer,
                    // and both update aMinMaxDecimalPlaces.
                    LayerImportResult aResult;
                    if (useFixedWidth)
                    {
                        aResult = geocodeFixed(geocodeType,
                            geocodeTargetLayerType,
                            geocodeSourceStartMatchColumn,
                            geocodeSourceEndMatchColumn,
                            geocodeSourceStartXColumn,
                            geocodeSourceStartYColumn,
                            geocodeSourceEndXColumn,
                            geocodeSourceEndYColumn,
                            geocodeSourceStartCity,
                            geocodeSourceStartZip,
                            geocodeSourceStartStreet,
                            geocodeSourceEndCity,
                            geocodeSourceEndZip,
                            geocodeSourceEndStreet,
                            aImportInput,
                            textmarker,
                            hAdapter,
                            hData,
                            hErrorList,
                            columnIndices,
                            cutDigits,
                            aMinMaxDecimalPlaces,
                            hErrorWriter);
                    }
                    else
                    {
                        aResult = geocodeSplit(geocodeType,
                            geocodeTargetLayerType,
                            geocodeSourceStartMatchColumn,
                            geocodeSourceEndMatchColumn,
                            geocodeSourceStartXColumn,
                            geocodeSourceStartYColumn,
                            geocodeSourceEndXColumn,
                            geocodeSourceEndYColumn,
                            geocodeSourceStartCity,
                            geocodeSourceStartZip,
                            geocodeSourceStartStreet,
                            geocodeSourceEndCity,
                            geocodeSourceEndZip,
                            geocodeSourceEndStreet,
                            aImportInput,
                            separator,
                            textmarker,
                            hAdapter,
                            hData,
                            hErrorList,
                            cutDigits,
                            aMinMaxDecimalPlaces,
                            hErrorWriter);
                    }

                    // Ok and Updated both count as imported rows, and Updated also raises
                    // _UpdatedRecords. NotFound has its own tally, and any other result type is
                    // counted as a format error.
                    if (aResult.ResultType == LayerImportResultType.Ok)
                        _ImportProgress.ImportedRows += 1;
                    else if (aResult.ResultType == LayerImportResultType.Updated)
                    {
                        _ImportProgress.ImportedRows += 1;
                        _UpdatedRecords += 1;
                    }
                    else if (aResult.ResultType == LayerImportResultType.NotFound)
                        _ImportProgress.NotFoundRows += 1;
                    else
                        _ImportProgress.FormatErrorRows += 1;

                    // OverallRows counts every line that reached a geocode call, whatever its
                    // result.
                    _ImportProgress.OverallRows += 1;

                    aCheckCancelCount += 1;

                    // After the check the counter is reset, so the UI refresh and cancel check run
                    // once per aCheckCancelGap + 1 rows.
                    if (aCheckCancelCount > aCheckCancelGap)
                    {
                        _ImportProgress.Control.Refresh();
                        System.Windows.Forms.Application.DoEvents();
                        CheckCancelled();
                        aCheckCancelCount = 0;
                    }
                }

                // The writer is closed here on the normal path, before any dialog opens; the catch
                // block closes it only on failure.
                if (hErrorWriter != null)
                    hErrorWriter.Close();

                // MatchedRowCount includes updated rows, because those were also added to
                // ImportedRows.
                MatchedRowCount = _ImportProgress.ImportedRows;
                NotFoundRowCount = _ImportProgress.NotFoundRows;
                FormatErrorCount = _ImportProgress.FormatErrorRows;

                // Failures are reported and stored only when neither skip option is set. Otherwise
                // no dialog is shown, and _importFailures and _importErrors keep whatever they
                // held before.
                if ((skipFormatError == false) && (skipUnmatched == false))
                {
                    if (hData.Tables[0].Rows.Count > 0)
                    {
                        // The too-many-errors notice, with MAXERRORS in its text, appears before
                        // the error list dialog.
                        if (_TextImportTooManyErrors)
                            MessageBox.Show(_Wizard, GuiManager.StringTable.Get("TooManyErrorsText", MAXERRORS), GuiManager.StringTable.Get("TooManyErrorsCaption"), MessageBoxButtons.OK, MessageBoxIcon.Information);

                        if (_showErrorListAfterImport)
                        {
                            // The dialog opens modally over _Control while the adapter's import
                            // has not yet been ended, so it gets the live adapter and the
                            // geocoders. Its target layer is _GeocodeLayer, not
                            // selectedTargetLayer, and the form is disposed once it closes.
                            frmShowDataset aShowDataset = new frmShowDataset(this);
                            aShowDataset.Data = hData;
                            aShowDataset.ErrorList = hErrorList;
                            aShowDataset.TargetLayer = _GeocodeLayer;
                            aShowDataset.ImportAdapter = hAdapter;
                            aShowDataset.StartPosition = FormStartPosition.CenterParent;
                            aShowDataset.Geocoders = geocoders;
                            aShowDataset.ShowDialog(_Control);
                            aShowDataset.Dispose();
                        }

                        _importFailures = hData;
                        _importErrors = hErrorList;
                    }
                }

                // AdditionalMatchCount is read from the adapter before EndImport, which is the
                // next call.
                AdditionalMatchCount = hAdapter.AdditionalMatchCount;

                //Ende des Updates
                hAdapter.EndImport(false);

                // Runs after EndImport: for each double target column, the decimal places come
                // from calcDecimalPlacesAfterImport applied to the value collected for that
                // matching's index.
                for (int i = 0; i < hAdapter.ImportColumnMatchings.Length; i++)
                    if (hAdapter.ImportColumnMatchings[i].TargetColumnType == GeoMarketing.Api.LayerColumnType.ColumnTypeDouble)
                        selectedTargetLayer.Columns[hAdapter.ImportColumnMatchings[i].TargetColumnKey.ToString()].DecimalPlaces = calcDecimalPlacesAfterImport(aMinMaxDecimalPlaces[i]);
            }
            catch
            {
                // Each cleanup step has its own try block, so a failure while closing or removing
                // cannot replace the original exception, and throw; rethrows it with its stack
                // trace intact.
                if (hErrorWriter != null)
                {
                    try
                    {
                        hErrorWriter.Close();
                    }
                    catch { }
                }
                // The progress display is removed only on failure; on success it stays in place
                // for the caller.
                if (_ImportProgress != null)
                {
                    try
                    {
                        this.RemoveImportProgress();
                    }
                    catch { }
                }
                // Rethrows the original exception so the caller still sees why the import failed.
                throw;
            }
            finally
            {
                // Closes the reader on both success and failure. An error while closing is
                // swallowed, and the reference is cleared either way.
                try
                {
                    if (hFileStream != null)
                    {
                        hFileStream.Close();
                        hFileStream.Dispose();
                        hFileStream = null;
                    }
                }
                catch { hFileStream = null; }
            }
        }

        /// <summary>
        /// Follows the same flow as executeTextGeocode, but over an in-memory array that is walked
        /// twice by index. Without a stream there is no finally block, and the ref timestamp keys
        /// pass through getImportAdapter in the same way.
        /// </summary>
        private void executeClipboardGeocode(string[] clipboardLines,
            bool firstLineIsColumnHeader,
            bool useFixedWidth,
            char separator,
            char textmarker,
            GeocodeType geocodeType,
            LayerType geocodeTargetLayerType,
            SourceColumnWrapper geocodeSourceStartMatchColumn,
            SourceColumnWrapper geocodeSourceEndMatchColumn,
            SourceColumnWrapper geocodeSourceStartXColumn,
            SourceColumnWrapper geocodeSourceStartYColumn,
            SourceColumnWrapper geocodeSourceEndXColumn,
            SourceColumnWrapper geocodeSourceEndYColumn,
            SourceColumnWrapper geocodeSourceStartCity,
            SourceColumnWrapper geocodeSourceStartZip,
            SourceColumnWrapper geocodeSourceStartStreet,
            SourceColumnWrapper geocodeSourceEndCity,
            SourceColumnWrapper geocodeSourceEndZip,
            SourceColumnWrapper geocodeSourceEndStreet,
            int minCityQuality,
            int minStreetQuality,
            bool saveQualityInLayer,
            GeoMarketing.Api.Geocoding.IAddressLocator[] geocoders,
            SymeLor.GeoMarketing.Api.ImportColumnMatching compareColumn,
            ImportColumnMatching[] importColumnConfigs,
            Layer selectedTargetLayer,
            SymeLor.GeoMarketing.Api.LayerImportMatching matchType,
            bool compareAsText,
            Layer geocodeMatchLayer,
            ImportColumnMatching geocodeMatchColumn,
            bool skipFormatError,
            bool skipUnmatched,
            SortedList columnIndices,
            int cutDigits,
            string errorFilePath,
            bool updateOnGeocode,
            bool updateExistingData,
            bool removeUnupdatedObjects,
            bool repositionUpdatedObjects,
            SymeLor.GeoMarketing.Api.ImportColumnMatching extendedGcCompareColumn,
            bool createTimestampColumns,
            ref string createTimestampColumnKey,
            ref string updateTimestampColumnKey,
            string createTimestampColumnName,
            string updateTimestampColumnName,
            bool addGcAdresses,
            bool useAdditionalMatchingsData)
        {
            // The adapter is created for geocoding and not for storing a shape file only, and it
            // shares the _beginEndTransactionCounts field.
            ImportAdapter hAdapter = getImportAdapter(importColumnConfigs,
                selectedTargetLayer,
                matchType,
                compareAsText,
                true, //Geocode
                geocodeType,
                saveQualityInLayer,
                geocodeMatchLayer,
                geocodeMatchColumn,
                compareColumn,
                false, //onlyStoreShapeFile
                "",
                updateOnGeocode,
                updateExistingData,
                removeUnupdatedObjects,
                repositionUpdatedObjects,
                extendedGcCompareColumn,
                createTimestampColumns,
                ref createTimestampColumnKey,
                ref updateTimestampColumnKey,
                createTimestampColumnName,
                updateTimestampColumnName,
                addGcAdresses,
                this._beginEndTransactionCounts,
				useAdditionalMatchingsData);

            // Stored before any work starts, so it is set even if a later step throws.
            _PreviousExecutionImportAdapter = hAdapter;

            // Later the row count of this DataSet's first table decides whether failures are shown
            // and stored.
            DataSet hData = getErrorDataSet(true,
                geocodeType,
                geocodeTargetLayerType,
                geocodeSourceStartMatchColumn,
                geocodeSourceEndMatchColumn,
                geocodeSourceStartXColumn,
                geocodeSourceStartYColumn,
                geocodeSourceEndXColumn,
                geocodeSourceEndYColumn,
                geocodeSourceStartCity,
                geocodeSourceStartZip,
                geocodeSourceStartStreet,
                geocodeSourceEndCity,
                geocodeSourceEndZip,
                geocodeSourceEndStreet,
                compareColumn,
                importColumnConfigs);

            // Filled by the geocode calls and handed to the dialog and to _importErrors, just as
            // in the file routine.
            ArrayList hErrorList = new ArrayList();
            ErrorWriter hErrorWriter = null;

            try
            {
                //Determining type sizes is done on the first pass, we need to read all lines...
                int aColumnCount = 0;
                // Parallel lists: entry j of each, together with aLengths[j], describes the same
                // string-typed matching.
                ArrayList aImportLengthConfigs = new ArrayList(); //int of SourceColumn Index
                ArrayList aTargetColumnConfigs = new ArrayList(); //int of TargetColumnKey
                foreach (ImportColumnMatching aMatching in hAdapter.ImportColumnMatchings)
                {
                    if (aMatching.TargetColumnType == Api.LayerColumnType.ColumnTypeString)
                    {
                        aImportLengthConfigs.Add(aMatching.SourceColumnIndex);
                        aTargetColumnConfigs.Add(aMatching.TargetColumnKey);
                        aColumnCount += 1;
                    }
                }

                int[] aLengths = new int[aImportLengthConfigs.Count];
                for (int i = 0; i < aLengths.Length; i++)
                    aLengths[i] = 0;

                string[] aClipboardLine;
                string aInputLine = "";

                _ImportProgress.Control.Refresh();
                System.Windows.Forms.Application.DoEvents();

                // Here the UI is refreshed and CheckCancelled is called when i % 100 == 0, which
                // includes the very first line at i = 0.
                for (int i = 0; i < clipboardLines.Length; i++)
                {
                    _ImportProgress.Action = GuiManager.StringTable.Get("ImportActionTest", i + 1);

                    if ((i % 100) == 0)
                    {
                        _ImportProgress.Control.Refresh();
                        System.Windows.Forms.Application.DoEvents();
                        CheckCancelled();
                    }

                    aInputLine = clipboardLines[i];

                    // The header is skipped by its index and is not measured.
                    if ((i == 0) && firstLineIsColumnHeader)
                        continue;

                    if (aColumnCount > 0)
                    {
                        if (useFixedWidth)
                            aClipboardLine = splitLineFixed(aInputLine, textmarker, columnIndices);
                        else
                            aClipboardLine = splitLine(aInputLine, separator, textmarker);

                        // Values are trimmed before measuring, so surrounding whitespace does not
                        // widen a column.
                        for (int j = 0; j < aClipboardLine.Length; j++)
                            aClipboardLine[j] = aClipboardLine[j].Trim();

                        for (int j = 0; j < aImportLengthConfigs.Count; j++)
                        {
                            // Fields missing from short lines are skipped for that column.
                            if (((int)aImportLengthConfigs[j]) < aClipboardLine.Length)
                            {
                                string aValue = aClipboardLine[(int)aImportLengthConfigs[j]];

                                if (aValue.Length > aLengths[j])
                                    aLengths[j] = aValue.Length;
                            }
                        }
                    }
                }

                // The same widen-only rule with the 1024 cap; for example, longest 40 and current
                // 25 sets the column to 40.
                for (int i = 0; i < aImportLengthConfigs.Count; i++)
                {
                    if (selectedTargetLayer.Columns[aTargetColumnConfigs[i].ToString()].Length < Math.Min(aLengths[i], 1024))
                        selectedTargetLayer.Columns[aTargetColumnConfigs[i].ToString()].Length
                            = Math.Min(aLengths[i], 1024);
                }

                // The total includes the header and empty lines, because it is the array length.
                _ImportProgress.RowCount = clipboardLines.Length;
                // For 300 lines the gap is 3, so the check runs every 4 rows; for fewer than 100
                // lines it runs after every row.
                int aCheckCancelGap = Math.Min(_ImportProgress.RowCount / 100, 100);
                int aCheckCancelCount = 0;
                _ImportProgress.Action = GuiManager.StringTable.Get("ImportActionImport");

                // One slot per adapter matching, in adapter order; it is filled during the second
                // pass and read after EndImport.
                double[] aMinMaxDecimalPlaces = new double[hAdapter.ImportColumnMatchings.Length];
                for (int i = 0; i < aMinMaxDecimalPlaces.Length; i++)
                    aMinMaxDecimalPlaces[i] = 0;

                // Geocoding must begin only after the columns are widened and before any row is
                // sent to geocodeFixed or geocodeSplit.
                hAdapter.SetObjectCountHint(clipboardLines.Length);
                if (geocodeType == GeocodeType.Match)
                    hAdapter.BeginGeocodeMatch();
                else if (geocodeType == GeocodeType.Coordinates)
                    hAdapter.BeginGeocodeXY();
                else
                    ((Api.Geocoding.IAddressImportAdapter)hAdapter).BeginGeocodeAddress(minCityQuality, minStreetQuality, geocoders);

                // Without a path, the geocode calls receive a null writer.
                if (errorFilePath != null)
                    hErrorWriter = new ErrorWriter(errorFilePath, importColumnConfigs, DataTransferMode.Geocode, geocodeType, geocodeTargetLayerType, _saveOnlySourceDataToErrorFile);

                string aImportInput = "";

                // Second pass over the same array; the header index is skipped again.
                for (int i = 0; i < clipboardLines.Length; i++)
                {
                    if (firstLineIsColumnHeader && i == 0)
                        continue;

                    aImportInput = clipboardLines[i];

                    // Only exact empty strings are skipped, and they are left out of OverallRows
                    // and every result tally.
                    if (aImportInput == "")
                        continue;

                    LayerImportResult aResult;
                    if (useFixedWidth)
                    {
                        aResult = geocodeFixed(geocodeType,
                            geocodeTargetLayerType,
                            geocodeSourceStartMatchColumn,
                            geocodeSourceEndMatchColumn,
                            geocodeSourceStartXColumn,
                            geocodeSourceStartYColumn,
                            geocodeSourceEndXColumn,
                            geocodeSourceEndYColumn,
                            geocodeSourceStartCity,
                            geocodeSourceStartZip,
                            geocodeSourceStartStreet,
                            geocodeSourceEndCity,
                            geocodeSourceEndZip,
                            geocodeSourceEndStreet,
                            aImportInput,
                            textmarker,
                            hAdapter,
                            hData,
                            hErrorList,
                            columnIndices,
                            cutDigits,
                            aMinMaxDecimalPlaces,
                            hErrorWriter);
                    }
                    else
                    {
                        aResult = geocodeSplit(geocodeType,
                            geocodeTargetLayerType,
                            geocodeSourceStartMatchColumn,
                            geocodeSourceEndMatchColumn,
                            geocodeSourceStartXColumn,
                            geocodeSourceStartYColumn,
                            geocodeSourceEndXColumn,
                            geocodeSourceEndYColumn,
                            geocodeSourceStartCity,
                            geocodeSourceStartZip,
                            geocodeSourceStartStreet,
                            geocodeSourceEndCity,
                            geocodeSourceEndZip,
                            geocodeSourceEndStreet,
                            aImportInput,
                            separator,
                            textmarker,
                            hAdapter,
                            hData,
                            hErrorList,
                            cutDigits,
                            aMinMaxDecimalPlaces,
                            hErrorWriter);
                    }

                    // Updated rows count as imported and also raise _UpdatedRecords, while
                    // unrecognized result types are counted as format errors.
                    if (aResult.ResultType == LayerImportResultType.Ok)
                        _ImportProgress.ImportedRows += 1;
                    else if (aResult.ResultType == LayerImportResultType.Updated)
                    {
                        _ImportProgress.ImportedRows += 1;
                        _UpdatedRecords += 1;
                    }
                    else if (aResult.ResultType == LayerImportResultType.NotFound)
                        _ImportProgress.NotFoundRows += 1;
                    else
                        _ImportProgress.FormatErrorRows += 1;

                    _ImportProgress.OverallRows += 1;

                    aCheckCancelCount += 1;

                    // The counter resets after each check, so checks happen once per
                    // aCheckCancelGap + 1 rows.
                    if (aCheckCancelCount > aCheckCancelGap)
                    {
                        _ImportProgress.Control.Refresh();
                        System.Windows.Forms.Application.DoEvents();
                        CheckCancelled();
                        aCheckCancelCount = 0;
                    }
                }

                // Closed on the normal path before reporting; the catch block handles the failure
                // path.
                if (hErrorWriter != null)
                    hErrorWriter.Close();

                MatchedRowCount = _ImportProgress.ImportedRows;
                NotFoundRowCount = _ImportProgress.NotFoundRows;
                FormatErrorCount = _ImportProgress.FormatErrorRows;

                // With either skip option set, nothing is shown, and the earlier _importFailures
                // and _importErrors stay as they were.
                if ((skipFormatError == false) && (skipUnmatched == false))
                {
                    if (hData.Tables[0].Rows.Count > 0)
                    {
                        if (_TextImportTooManyErrors)
                            MessageBox.Show(_Wizard, GuiManager.StringTable.Get("TooManyErrorsText", MAXERRORS), GuiManager.StringTable.Get("TooManyErrorsCaption"), MessageBoxButtons.OK, MessageBoxIcon.Information);

                        if (_showErrorListAfterImport)
                        {
                            // The dialog receives the adapter before EndImport, together with
                            // _GeocodeLayer as its target layer; it is shown modally and disposed
                            // when it closes.
                            frmShowDataset aShowDataset = new frmShowDataset(this);
                            aShowDataset.Data = hData;
                            aShowDataset.ErrorList = hErrorList;
                            aShowDataset.TargetLayer = _GeocodeLayer;
                            aShowDataset.ImportAdapter = hAdapter;
                            aShowDataset.StartPosition = FormStartPosition.CenterParent;
                            aShowDataset.Geocoders = geocoders;
                            aShowDataset.ShowDialog(_Control);
                            aShowDataset.Dispose();
                        }

                        _importFailures = hData;
                        _importErrors = hErrorList;
                    }
                }

                // Read before EndImport ends the adapter's import.
                AdditionalMatchCount = hAdapter.AdditionalMatchCount;

                //Ende des Updates
                hAdapter.EndImport(false);

                // Each double column gets its decimal places from the value collected at the same
                // matching index.
                for (int i = 0; i < hAdapter.ImportColumnMatchings.Length; i++)
                    if (hAdapter.ImportColumnMatchings[i].TargetColumnType == GeoMarketing.Api.LayerColumnType.ColumnTypeDouble)
                        selectedTargetLayer.Columns[hAdapter.ImportColumnMatchings[i].TargetColumnKey.ToString()].DecimalPlaces = calcDecimalPlacesAfterImport(aMinMaxDecimalPlaces[i]);
            }
            catch
            {
                // Each cleanup step is wrapped separately, so the original exception is the one
                // that is rethrown.
                if (hErrorWriter != null)
                {
                    try
                    {
                        hErrorWriter.Close();
                    }
                    catch { }
                }
                // The progress display is removed only when the import fails.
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
} //End class DataHandler
} //End namespace SymeLor.GeoMarketing.Gui.Wizard
