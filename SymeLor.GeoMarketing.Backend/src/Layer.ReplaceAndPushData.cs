/*
 * Searches and replaces text in this layer's cells, and copies column values from this layer into
 * the target layer of an import adapter. FindValue_Impl scans objects in sorted order, forwards or
 * backwards, and reports each hit through its two ref arguments, so repeated calls step from one
 * hit to the next. Replace and ReplaceGlobally apply the same three match modes as the search,
 * then write the new text back inside a transaction. The PushData methods pair source and target
 * objects by a compare value, by nearest centroid, or by a centroid falling inside a polygon. Each
 * pairing fills one reused values array per match and collects only the ImportResults that did not
 * succeed, and the _Correct variants retry one such failed pairing with corrected values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;


using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Backend
{
    public partial class Layer : ProjectMember, ILayer
    {
		/// <inheritdoc />
        public void FindValue_Impl(string value, int[] columnIDs, FindFlags findType, ref int lastMatchIndex, ref int lastMatchColumn, MapLayer ml, Transaction ta)
        {
            //Prepare
            ReadLock(ta);
            // Cell values are read through the columns below, so the extended data is loaded on
            // demand before any column is touched.
            if (!_extendedDataCached)
                LoadExtendedData();

            // A null or empty search value finds nothing in StartOfField or PartOfField mode, because
            // every cell would match. In exact mode it is normalized to an empty string so that it
            // matches empty cells.
            if (value == null || value.Equals(""))
            {
                // For these two modes the search ends at once and both ref values are reset, so
                // the caller sees a miss.
                if ((findType & FindFlags.PartOfField) != 0 || (findType & FindFlags.StartOfField) != 0)
                {
                    // -1 for both values is also the fresh-search state, so a following call
                    // starts over from the first or last object.
                    lastMatchIndex = lastMatchColumn = -1;
                    return;
                }
                value = "";
            }

            // The search set is a new list in either case, so columns reached through _columns are
            // not changed by the scan.
            List<Column> columns = null;
            if (columnIDs == null)
                columns = new List<Column>(_columns); //search in all columns
            else
            {
                columns = new List<Column>(columnIDs.Length);
                foreach (int cid in columnIDs)
                {
                    // Unknown column IDs are dropped without an error; if none resolve, the list
                    // stays empty and the scan only visits rows and reports a miss.
                    Column column = (Column)GetColumnByID(cid);
                    if (column != null)
                        columns.Add(column);
                }
            }

            // Case-insensitive search lowers the needle once here and each cell value below, then
            // compares ordinally, so both sides go through the same ToLower call.
            if ((findType & FindFlags.CaseSensitive) == 0)
                value = value.ToLower();

            // With OnlySelected, rows not selected in the current user view are passed over; view
            // stays null otherwise and no selection test is made.
            UserLayerView view = null;
            if ((findType & FindFlags.OnlySelected) != 0)
                view = (UserLayerView)CurrentUserView;

            //Do
            if ((findType & FindFlags.Backwards) == FindFlags.Backwards) //go backwards
            {
                // A fresh backward search (-1) starts one past the last object, so startIX below
                // becomes the last sorted index, e.g. 9 for 10 objects.
                if (lastMatchIndex == -1)
                    lastMatchIndex = LogicalObjectCount_Impl;
                // startIX is one row before the last hit. That is right when no column is known,
                // because the whole hit row is then skipped.
                int startIX = lastMatchIndex - 1;
                bool skipUntilColMatch = true;
                // When the hit column is known, the search resumes in the same row, e.g.
                // lastMatchIndex 5 gives startIX 5, and skipUntilColMatch false makes the column
                // loop pass over every column up to and including the hit column before testing
                // again.
                if (lastMatchColumn >= 0)
                {
                    startIX++;
                    skipUntilColMatch = false;
                }

                // The step count runs from 0 up to startIX while the row index runs down, which is
                // why FireStep below is given startIX - i.
                Progress progress = new Progress(
                    "Progress_FindValue",
                    0,
                    startIX,
                    0,
                    true
                );

                // cancellable
                EventProgressParam progressParam = _project.Backend.CreateProgress(progress);
                progressParam.FireStart();
                try
                {

                    // Rows are visited by sorted index, the order the user sees, and each is
                    // mapped to its storage index before any cell is read.
                    for (int i = startIX; i >= 0; i--)
                    {
                        // A cancel request turns into TransactionCancelledException; the ref
                        // values are left as they were, and the finally block still resets the
                        // progress.
                        progressParam.FireStep(startIX - i);
                        if (progressParam.Cancelled)
                            throw new TransactionCancelledException();

                        // Selection, visibility and cell access all work on the unsorted index,
                        // while the reported hit index i stays a sorted one.
                        int unsortedIndex = SortedIndexToUnsortedIndex_Impl(i);

                        // A skipped row ends any pending skip of columns, so the next row that is
                        // searched is searched in full.
                        if (view != null && !view.IsSelected_Unsorted(unsortedIndex))
                        {
                            skipUntilColMatch = true;
                            continue;
                        }
                        // When a map layer is given, objects it does not show are skipped as well;
                        // ml may be null to search all objects.
                        if (ml != null && !ml.IsObjectVisible_Impl(unsortedIndex))
                        {
                            skipUntilColMatch = true;
                            continue;
                        }
                        // Backwards means columns are also walked from last to first, so a row's
                        // hits come in the reverse of the forward order.
                        for (int c = columns.Count - 1; c >= 0; c--)
                        {
                            Column column = columns[c];
                            // Resume mode: every column up to and including the previous hit
                            // column is passed over; after that column the flag is true for the
                            // rest of this row and all later rows.
                            if (!skipUntilColMatch)
                            {
                                if (column.ColumnID == lastMatchColumn)
                                    skipUntilColMatch = true;
                                continue;
                            }
                            // Matching uses the formatted text of a cell, so numbers and other
                            // values are compared as they are shown, not as they are stored.
                            string cellValue = column.GetFormattedValue(unsortedIndex);
                            if ((findType & FindFlags.CaseSensitive) == 0)
                                cellValue = cellValue.ToLower();

                            // Masking with both mode bits leaves only the match mode. WholeField is the
                            // exact-equality mode, and no case here is taken for any other mix of
                            // bits.
                            switch (findType & (FindFlags.StartOfField | FindFlags.PartOfField))
                            {
                                case FindFlags.WholeField:
                                    // A hit stores the column ID and the sorted row index and
                                    // leaves at once, ready for the next call to resume right
                                    // after it.
                                    if (value.Equals(cellValue, StringComparison.Ordinal))
                                    {
                                        lastMatchColumn = column.ColumnID;
                                        lastMatchIndex = i;
                                        return;
                                    }
                                    break;
                                case FindFlags.StartOfField:
                                    // StartOfField example: needle "ber" matches "berlin" and
                                    // "ber" but not "aber".
                                    if (cellValue.StartsWith(value, StringComparison.Ordinal))
                                    {
                                        lastMatchColumn = column.ColumnID;
                                        lastMatchIndex = i;
                                        return;
                                    }
                                    break;
                                case FindFlags.PartOfField:
                                    // PartOfField example: needle "lin" matches "berlin" and
                                    // "lint"; an empty needle never gets here, because it returned
                                    // earlier.
                                    if (cellValue.IndexOf(value, StringComparison.Ordinal) >= 0)
                                    {
                                        lastMatchColumn = column.ColumnID;
                                        lastMatchIndex = i;
                                        return;
                                    }
                                    break;
                            }
                        }
                    }
                }
                finally
                {
                    // The progress is reset on every exit, whether the search hit, missed or was
                    // cancelled.
                    progressParam.FireReset();
                }
            }
            else //forward
            {
                // Forward mode mirrors the backward setup: a fresh search (-1, -1) starts at 0,
                // and a known hit column makes the search resume in the hit row itself, e.g.
                // lastMatchIndex 5 gives startIX 5.
                int startIX = lastMatchIndex + 1;
                bool skipUntilColMatch = true;
                // skipUntilColMatch false means the columns of the start row are passed over up to
                // and including lastMatchColumn before matching resumes.
                if (lastMatchColumn >= 0)
                {
                    startIX--;
                    skipUntilColMatch = false;
                }

                // Here the progress range runs from the start row to the object count, so FireStep
                // can take the row index itself.
                Progress progress = new Progress(
                    "Progress_FindValue",
                    startIX,
                    LogicalObjectCount_Impl,
                    0,
                    true
                );

                // cancellable
                EventProgressParam progressParam = _project.Backend.CreateProgress(progress);
                progressParam.FireStart();
                try
                {

                    // The upper bound is read on every pass, so the scan always follows the
                    // current logical object count.
                    for (int i = startIX; i < LogicalObjectCount_Impl; i++)
                    {
                        progressParam.FireStep(i);
                        if (progressParam.Cancelled)
                            throw new TransactionCancelledException();

                        int unsortedIndex = SortedIndexToUnsortedIndex_Impl(i);

                        if (view != null && !view.IsSelected_Unsorted(unsortedIndex))
                        {
                            skipUntilColMatch = true;
                            continue;
                        }
                        if (ml != null && !ml.IsObjectVisible_Impl(unsortedIndex))
                        {
                            skipUntilColMatch = true;
                            continue;
                        }
                        // Columns are tested in list order, which is _columns order or the order
                        // of the given IDs.
                        foreach (Column column in columns)
                        {
                            if (!skipUntilColMatch)
                            {
                                if (column.ColumnID == lastMatchColumn)
                                    skipUntilColMatch = true;
                                continue;
                            }
                            // Cell text is lowered in the same way as the needle when the search
                            // ignores case.
                            string cellValue = column.GetFormattedValue(unsortedIndex);
                            if ((findType & FindFlags.CaseSensitive) == 0)
                                cellValue = cellValue.ToLower();

                            switch (findType & (FindFlags.StartOfField | FindFlags.PartOfField))
                            {
                                case FindFlags.WholeField:
                                    if (value.Equals(cellValue, StringComparison.Ordinal))
                                    {
                                        lastMatchColumn = column.ColumnID;
                                        lastMatchIndex = i;
                                        return;
                                    }
                                    break;
                                case FindFlags.StartOfField:
                                    if (cellValue.StartsWith(value, StringComparison.Ordinal))
                                    {
                                        lastMatchColumn = column.ColumnID;
                                        lastMatchIndex = i;
                                        return;
                                    }
                                    break;
                                case FindFlags.PartOfField:
                                    if (cellValue.IndexOf(value, StringComparison.Ordinal) >= 0)
                                    {
                                        lastMatchColumn = column.ColumnID;
                                        lastMatchIndex = i;
                                        return;
                                    }
                                    break;
                            }
                        }
                    }
                }
                finally
                {
                    progressParam.FireReset();
                }
            }
            //Not found
            lastMatchColumn = -1;
            // Both ref values are set to -1 only when the scan ends without a hit, which also arms
            // the next call to start from the beginning again.
            lastMatchIndex = -1;
        }

		/// <inheritdoc />
        public void Replace(string value, string replacement, int columnID, int objectIndex, FindFlags findType)
        {
            // A disposed layer refuses the call before any transaction or lock is taken.
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            // The replacement of one cell runs in its own transaction; an exception rolls it back
            // before it is rethrown.
            Transaction ta = StartAndGetTransaction("TA_FindAndReplace");
            try
            {
                // A write lock is taken because the cell may be changed, unlike FindValue_Impl,
                // which only reads.
                WriteLock(ta);
                if (!_extendedDataCached)
                    LoadExtendedData();
                // With an empty search value only WholeField mode goes on, and it then replaces
                // only cells whose formatted text is empty.
                if (value == null || value.Equals(""))
                {
                    if ((findType & FindFlags.StartOfField) != 0 || (findType & FindFlags.PartOfField) != 0)
                        return;
                    value = "";
                }

                // Cells of unknown, locked, formula or aggregated columns are never changed; the
                // method returns without an error, and nothing in the transaction is changed.
                Column column = (Column)GetColumnByID(columnID);
                if (column == null)
                    return;
                if (column.IsLocked)
                    return;
                if (column.UseFormula)
                    return;
                if (column.AggregationMode != ColumnAggregationMode.NoAggregation)
                    return;

                // seek is lowered for matching while value keeps its case; the lengths used below
                // come from seek.
                string seek = value;
                if ((findType & FindFlags.CaseSensitive) == 0)
                    seek = value.ToLower();

                // objectIndex is a sorted index, the same kind FindValue_Impl reports in
                // lastMatchIndex, so a hit can be passed straight on.
                int unsortedIndex = SortedIndexToUnsortedIndex_Impl(objectIndex);
                if (unsortedIndex < 0 )
                    return;

                // Two copies are kept: the lowered one is used to find matches, the original one
                // is edited so that text outside the match keeps its casing.
                string cellValue = column.GetFormattedValue(unsortedIndex);
                string cellValueLower = cellValue;
                if ((findType & FindFlags.CaseSensitive) == 0)
                    cellValueLower = cellValueLower.ToLower();

                try {
                    // The match modes are the same as in FindValue_Impl; if nothing matches, the
                    // cell is not written.
                    switch (findType & (FindFlags.StartOfField | FindFlags.PartOfField))
                    {
                        case FindFlags.WholeField:
                            if (seek.Equals(cellValueLower, StringComparison.Ordinal))
                                column[unsortedIndex] = replacement;
                            break;
                        case FindFlags.StartOfField:
                            // Only the matched prefix is swapped, e.g. cell "Berlin Mitte", seek
                            // "berlin", replacement "BER" gives "BER Mitte".
                            if (cellValueLower.StartsWith(seek, StringComparison.Ordinal))
                                column[unsortedIndex] = replacement + cellValue.Substring(seek.Length);
                            break;
                        case FindFlags.PartOfField:
                            // PartOfField replaces every occurrence in the cell, not only the
                            // first one.
                            int index = cellValueLower.IndexOf(seek, StringComparison.Ordinal);
                            if (index >= 0)
                            {
                                // Both copies are edited at the same position, so the lowered copy
                                // keeps guiding the search while the original copy collects the
                                // result.
                                while (index >= 0)
                                {
                                    cellValueLower = cellValueLower.Substring(0, index) + replacement + cellValueLower.Substring(index + seek.Length);
                                    cellValue = cellValue.Substring(0, index) + replacement + cellValue.Substring(index + seek.Length);
                                    // The next search starts after the inserted text, so a
                                    // replacement that contains the seek text is not matched
                                    // again. Example: "aXa", seek "a", replacement "aa": hit at 0
                                    // gives "aaXa", the next search from 2 hits at 3 and gives
                                    // "aaXaa", and the search from 5 finds nothing.
                                    index = cellValueLower.IndexOf(seek, index + replacement.Length, StringComparison.Ordinal);
                                }
                                // The cell is written once, after all occurrences have been
                                // replaced.
                                column[unsortedIndex] = cellValue;
                            }
                            break;
                    }
                }
                catch (FormatException e)
                {
                    // Writing text the column cannot take as its value raises FormatException,
                    // which is rethrown with this message key in place of the original text.
                    throw new FormatException("Err_InvalidReplaceOnNumericColumn");
                }
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                // The early returns above also pass through here, so the transaction is ended with
                // nothing changed.
                CommitTransaction();
            }
        }
	
		/// <inheritdoc />
        public int ReplaceGlobally(string value, string replacement, int[] columnIDs, FindFlags findType)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            // All replacements share one transaction, and each write below passes ta, so a failure
            // or a cancellation undoes the whole run through the rollback.
            Transaction ta = StartAndGetTransaction("TA_FindAndReplace");
            try
            {
                // occurrences counts whole-field and start-of-field hits once per cell, and
                // part-of-field hits once per occurrence; it stays 0 on every early return.
                int occurrences = 0;
                WriteLock(ta);
                if (!_extendedDataCached)
                    LoadExtendedData();
                if (value == null || value.Equals(""))
                {
                    if ((findType & FindFlags.StartOfField) != 0 || (findType & FindFlags.PartOfField) != 0)
                        return occurrences;
                    value = "";
                }

                List<Column> columns = null;
                // A null columnIDs means all columns; unknown IDs are dropped as in
                // FindValue_Impl.
                if (columnIDs == null)
                    columns = new List<Column>(_columns.ToArray()); //search in all columns
                else
                {
                    columns = new List<Column>(columnIDs.Length);
                    foreach (int cid in columnIDs)
                    {
                        Column column = (Column)GetColumnByID(cid);
                        if (column != null)
                            columns.Add(column);
                    }
                }
                // Columns that Replace would refuse are removed here up front; going from the end
                // keeps the indices still to be visited valid while RemoveAt shifts the list.
                for (int i = columns.Count - 1; i >= 0; i--)
                {
                    if (columns[i].IsLocked || columns[i].UseFormula || columns[i].AggregationMode != ColumnAggregationMode.NoAggregation)
                        columns.RemoveAt(i);
                }
                // With no writable column left, nothing is scanned and 0 is returned.
                if (columns.Count == 0)
                    return occurrences;

                string seek = value;
                if ((findType & FindFlags.CaseSensitive) == 0)
                    seek = value.ToLower();

                // With OnlySelected set, only objects selected in the current user view are
                // changed.
                UserLayerView view = null;
                if ((findType & FindFlags.OnlySelected) != 0)
                    view = (UserLayerView)CurrentUserView;

                // Unlike the search, this run walks all physical objects in storage order, so
                // sorting plays no part here.
                Progress progress = new Progress(
                    "Progress_ReplaceGlobally",
                    0,
                    PhysicalObjectCount_Impl,
                    0
                );
                // The search text and its replacement are given as format arguments, for the
                // progress text to show them.
                progress.SetFormatArgs(new object[] {
				    value,
				    replacement
                });

                // cancellable
                EventProgressParam progressParam = _project.Backend.CreateProgress(progress);
                progressParam.FireStart();
                try {
                    Dictionary<int, bool> skipColumns;
                    // skipColumns holds the IDs of columns that failed with FormatException; the
                    // value stored is always true and only the key is checked.
                    skipColumns = new Dictionary<int, bool>();
                    // The loop bound is the physical object count, so i is already an unsorted
                    // index and is used directly for selection and cell access.
                    for (int i = 0; i < PhysicalObjectCount_Impl; i++)
                    {
                        // Deleted or grouped entries are passed over, as are objects outside the
                        // selection, before a progress step is fired.
                        if (IsDeletedOrGrouped_Impl(i))
                            continue;
                        if (view != null && !view.IsSelected_Unsorted(i))
                            continue;

                        // Cancelling throws, and the catch below rolls back every replacement made
                        // so far.
                        progressParam.FireStep(i);
                        if (progressParam.Cancelled)
                            throw new TransactionCancelledException();

                        foreach (Column column in columns)
                        {
                            // A column that failed once is not tried again on later rows, so one
                            // bad column does not stop the rest of the run.
                            if (skipColumns.ContainsKey(column.ColumnID))
                                continue;
                            // As in Replace, matches are found in the lowered copy and the
                            // original copy is edited, so text around each hit keeps its case.
                            string cellValue = column.GetFormattedValue(i);
                            string cellValueLower = cellValue;
                            if ((findType & FindFlags.CaseSensitive) == 0)
                                cellValueLower = cellValueLower.ToLower();
                            try
                            {
                                switch (findType & (FindFlags.StartOfField | FindFlags.PartOfField))
                                {
                                    case FindFlags.WholeField:
                                        // Each matching cell is written through SetValue with this
                                        // transaction and counts as one occurrence.
                                        if (seek.Equals(cellValueLower, StringComparison.Ordinal))
                                        {
                                            column.SetValue(i, replacement, ta);
                                            occurrences++;
                                        }
                                        break;
                                    case FindFlags.StartOfField:
                                        if (cellValueLower.StartsWith(seek, StringComparison.Ordinal))
                                        {
                                            // The kept tail starts after value.Length characters,
                                            // e.g. "Berlin Mitte" with value "Berlin" and
                                            // replacement "BER" gives "BER Mitte".
                                            column.SetValue(i, replacement + cellValue.Substring(value.Length), ta);
                                            occurrences++;
                                        }
                                        break;
                                    case FindFlags.PartOfField:
                                        // All occurrences in one cell are replaced before a single
                                        // write, e.g. "a-a-a" with seek "a" and replacement "b"
                                        // becomes "b-b-b" and adds 3.
                                        int index = cellValueLower.IndexOf(seek, StringComparison.Ordinal);
                                        if (index >= 0)
                                        {
                                            // found counts the hits in this cell; it is added to
                                            // occurrences only after the write, so a cell whose
                                            // write throws adds nothing.
                                            int found = 0;
                                            while (index >= 0)
                                            {
                                                cellValueLower = cellValueLower.Substring(0, index) + replacement +
                                                                 cellValueLower.Substring(index + value.Length);
                                                cellValue = cellValue.Substring(0, index) + replacement +
                                                            cellValue.Substring(index + value.Length);
                                                found++;
                                                // The search resumes after the inserted replacement,
                                                // so text brought in by the replacement is never
                                                // matched again.
                                                index = cellValueLower.IndexOf(seek, index + replacement.Length, StringComparison.Ordinal);
                                            }
                                            column.SetValue(i, cellValue, ta);
                                            occurrences += found;
                                        }
                                        break;
                                }
                            }
                            catch (FormatException e)
                            {
                                skipColumns[column.ColumnID] = true; // skip this column from now on, as it would cause an exception again
                            }
                        }
                    }
                } finally
                {
                    progressParam.FireReset();
                }

                // The count of replaced occurrences is returned; the commit happens in the finally
                // block on the way out.
                return occurrences;
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }

		/// <inheritdoc />
        public ImportResult[] PushData(IImportAdapter adapter, int cutDigits)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            // The adapter is started before the lock and before any row is read.
            adapter.BeginImport();

            ReadLock();
            object layerCompareValue = null;
            // One values array is refilled for every row, and the same instance is handed to each
            // ImportData call.
            object[] values = new object[adapter.ImportColumnConfigs.Length];

            // The compare column gives the key that the adapter matches against the target, and
            // cols[i] is the source column of the i-th import config, in config order.
            Column colCompare = (Column)GetColumn(adapter.LayerCompareColumn.SourceColIndex);
            Column[] cols = new Column[adapter.ImportColumnConfigs.Length];
            for (int i = 0; i < adapter.ImportColumnConfigs.Length; i++)
                cols[i] = (Column)GetColumn(adapter.ImportColumnConfigs[i].SourceColIndex);

            List<ImportResult> results = new List<ImportResult>();
			
            Progress progress = new Progress(
                "Progress_CopyDataToTargetLayer",
                0,
                LogicalObjectCount_Impl,
                0,
                true
            );

            EventProgressParam progressParam = _project.Backend.CreateProgress(progress);
            progressParam.FireStart();
            try {
                // Objects are pushed in sorted order, and failures report that sorted index as
                // their RowIndex.
                for (int objectIndex = 0; objectIndex < LogicalObjectCount_Impl; objectIndex++)
                {
                    progressParam.FireStep(objectIndex);
                    // A cancel ends the push with null rather than an exception; rows pushed
                    // before that are not taken back here.
                    if (progressParam.Cancelled)
                        return null;

                    int unsortedIndex = SortedIndexToUnsortedIndex_Impl(objectIndex);
                    // With cutDigits > 0 the key is the formatted text minus its last cutDigits
                    // characters, e.g. "12345" with cutDigits 2 gives "123"; a text shorter than
                    // cutDigits becomes "", not an error.
                    if (cutDigits > 0)
                    {
                        string cellValue = colCompare.GetFormattedValue(unsortedIndex);
                        layerCompareValue = cellValue.Substring(0, Math.Max(0,cellValue.Length-cutDigits));
                    }
                    else
                        layerCompareValue = colCompare[unsortedIndex];
                    // The stored values are copied as they are, not as formatted text.
                    for (int i = 0; i < cols.Length; i++)
                        values[i] = cols[i][unsortedIndex];

                    // Only results that are not SuccessfulImport are kept, so an empty array means
                    // every row was imported.
                    ImportResult result = adapter.ImportData(layerCompareValue, values);
                    if (result.ResultType != ImportResultType.SuccessfulImport)
                    {
                        result.RowIndex = objectIndex;
                        results.Add(result);
                    }
                }
            } finally {
                progressParam.FireReset();
            }
            return results.ToArray();
        }
		
		/// <inheritdoc />
        public ImportResult[] PushData_NearestLocation(IImportAdapter adapter, double maxDistance)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            // A negative maxDistance turns the distance limit off, so every target gets the
            // nearest source there is.
            if (maxDistance < 0)
            maxDistance = double.PositiveInfinity;

            // The concrete ImportAdapter is needed for TargetLayer, ImportData_Index and
            // BeginImport(bool); any other IImportAdapter fails at this cast.
            ImportAdapter importAdapter = (ImportAdapter)adapter;
            importAdapter.BeginImport(false);

            ReadLock();
            object[] values = new object[adapter.ImportColumnConfigs.Length];

            Column[] cols = new Column[adapter.ImportColumnConfigs.Length];
            for (int i = 0; i < adapter.ImportColumnConfigs.Length; i++)
                cols[i] = (Column)GetColumn(adapter.ImportColumnConfigs[i].SourceColIndex);

            List<ImportResult> results = new List<ImportResult>();
            Layer targetLayer = importAdapter.TargetLayer;
			
            // Progress is counted over the target objects, because the outer loop below walks the
            // target layer.
            Progress progress = new Progress(
                "Progress_CopyDataToTargetLayer",
                0,
                targetLayer.LogicalObjectCount_Impl,
                0,
                true
            );

            // Source centroids are computed once, up front; a position in this array is later
            // turned back into a source object through SortedIndexToUnsortedIndex_Impl, so it is
            // used as a sorted index.
            Point[] locations = new Point[this.LogicalObjectCount_Impl];
            for (int i = 0; i < this.LogicalObjectCount_Impl; i++)
                locations[i] = GetObjectCentroid(i);

            // usedSource has one flag per source position; a flagged source is not imported again
            // for a later target.
            bool[] usedSource = new bool[this.LogicalObjectCount_Impl];

            EventProgressParam progressParam = _project.Backend.CreateProgress(progress);
            progressParam.FireStart();
            try {
                // Each target object, in sorted order, looks for its nearest source centroid.
                for (int targetObjectIndex = 0; targetObjectIndex < targetLayer.LogicalObjectCount_Impl; targetObjectIndex++)
                {
                    progressParam.FireStep(targetObjectIndex);
                    if (progressParam.Cancelled)
                        return null;

                    int unsortedIndexInTarget = targetLayer.SortedIndexToUnsortedIndex_Impl(targetObjectIndex);
                    // The nearest search gets the target's unsorted index and returns a position
                    // in locations; a negative result skips this target.
                    int nearestSourceObjectIndex = targetLayer.GetNearestLocationIndex_Unsorted_Impl(locations, unsortedIndexInTarget, maxDistance);

                    if (nearestSourceObjectIndex >= 0 && !usedSource[nearestSourceObjectIndex])
                    {
                        // The source row is read at its unsorted index, while the write goes to
                        // the target's unsorted index below.
                        int sourceUnsortedIndex = this.SortedIndexToUnsortedIndex_Impl(nearestSourceObjectIndex);

                        for (int i = 0; i < cols.Length; i++)
                            values[i] = cols[i][sourceUnsortedIndex];

                        // RowIndex in a failed result is the sorted source position, not the
                        // target index.
                        ImportResult result = importAdapter.ImportData_Index(unsortedIndexInTarget, values);
                        if (result.ResultType != ImportResultType.SuccessfulImport)
                        {
                            usedSource[nearestSourceObjectIndex] = true;
                            result.RowIndex = nearestSourceObjectIndex;
                            results.Add(result);
                        }
                    }
                }
            } finally {
                progressParam.FireReset();
            }
            return results.ToArray();
        }
		
		/// <inheritdoc />
        public ImportResult[] PushData_ContainedObjects(IImportAdapter adapter)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            // This method tests whether target centroids lie inside source polygons, so any other
            // source layer type is refused before the adapter is touched.
            if (this.Type != LayerType.Polygon)
                throw new InvalidOperationException("Err_SourceMustBePolygons");

            ImportAdapter importAdapter = (ImportAdapter)adapter;
            // The adapter is started without the option BeginImport(false) turns off, as in the
            // other pairings that write by target index.
            importAdapter.BeginImport(false);

            ReadLock();

            object[] values = new object[adapter.ImportColumnConfigs.Length];

            Column[] cols = new Column[adapter.ImportColumnConfigs.Length];
            for (int i = 0; i < adapter.ImportColumnConfigs.Length; i++)
                cols[i] = (Column)GetColumn(adapter.ImportColumnConfigs[i].SourceColIndex);

            List<ImportResult> results = new List<ImportResult>();
            Layer targetLayer = importAdapter.TargetLayer;

            // Progress follows the source polygons, the outer loop here.
            Progress progress = new Progress(
                "Progress_CopyDataToTargetLayer",
                0,
                this.LogicalObjectCount_Impl,
                0,
                true
            );

            EventProgressParam progressParam = _project.Backend.CreateProgress(progress);
            progressParam.FireStart();
            try
            {
                // Each source polygon pushes its values into every target object whose centroid
                // lies inside it.
                for (int objectIndex = 0; objectIndex < this.LogicalObjectCount_Impl; objectIndex++)
                {
                    progressParam.FireStep(objectIndex);
                    if (progressParam.Cancelled)
                        return null;

                    int unsortedIndex = this.SortedIndexToUnsortedIndex_Impl(objectIndex);

                    // The bounding box is a cheap first filter; the exact polygon test below runs
                    // only on the targets it returns.
                    BoundingBox boundingBox = this.GetGeoObjectBox_Unsorted_Impl(unsortedIndex);

                    // Test which objects are inside the bounding box of the current object.
                    int[] targetIndices = targetLayer.GetObjectCentroidsInside_Impl(boundingBox);

                    // Test if the actual centroids inside the current object.
                    if (targetIndices.Length > 0)
                    {
                        // The source geometry and values are read once per polygon, and only when
                        // at least one candidate was found.
                        IGeoObject geoObject = this.GetGeoObject_Unsorted_Impl(unsortedIndex);

                        for (int i = 0; i < cols.Length; i++)
                            values[i] = cols[i][unsortedIndex];

                        foreach (int targetIndex in targetIndices)
                        {
                            // The progress step is repeated for every candidate so that a cancel
                            // is noticed inside a polygon with many targets.
                            progressParam.FireStep(objectIndex);
                            if (progressParam.Cancelled)
                                return null;

                            // Candidates are mapped to unsorted target indices with
                            // GetUnsortedObjectIndex, and that index is used both for the centroid
                            // and for the import.
                            int targetUnsortedIndex = targetLayer.GetUnsortedObjectIndex(targetIndex);
                            Point point = targetLayer.GetGeoObjectCentroid_Unsorted_Impl(targetUnsortedIndex);

                            bool isPointInObject = false;
                            // The parts are combined by XOR, the even-odd rule, so a point inside
                            // an outer ring and inside one hole gives true ^ true = false, that is
                            // outside.
                            foreach (Point[] part in geoObject.GetCoords())
                            {
                                isPointInObject ^= GeometryTools.PointInPolygon(point, part);
                            }

                            // RowIndex in a failed result is the sorted index of the source
                            // polygon, which the matching _Correct method maps back to storage.
                            if (isPointInObject)
                            {
                                ImportResult result = importAdapter.ImportData_Index(targetUnsortedIndex, values);
                                if (result.ResultType != ImportResultType.SuccessfulImport)
                                {
                                    result.RowIndex = objectIndex;
                                    results.Add(result);
                                    break; // next object
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                progressParam.FireReset();
            }

            return results.ToArray();
        }

		/// <inheritdoc />
        public ImportResult PushData_ContainedObjects_Correct(ImportResult originalResult, IImportAdapter adapter, object[] correctedValues)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            // The retry keeps the same source rule as PushData_ContainedObjects.
            if (this.Type != LayerType.Polygon)
                throw new InvalidOperationException("Err_SourceMustBePolygons");

            ImportAdapter importAdapter = (ImportAdapter)adapter;

            ReadLock();

            Layer targetLayer = importAdapter.TargetLayer;
            // Unlike the bulk run, this test projects the polygon parts and the centroids with the
            // target layer's default projection and passes all parts to a single PointInPolygon
            // call.
            IProjection defaultProjection = targetLayer.DefaultProjection;
            // RowIndex is read as a sorted source index, matching what PushData_ContainedObjects
            // stores in it.
            int unsortedIndex = this.SortedIndexToUnsortedIndex_Impl(originalResult.RowIndex);

            BoundingBox boundingBox = this.GetGeoObjectBox_Unsorted_Impl(unsortedIndex);

            // Test which objects are inside the bounding box of the current object.
            int[] targetIndices = targetLayer.GetObjectCentroidsInside_Impl(boundingBox);

            // Test if the actual centroids inside the current object.
            if (targetIndices.Length > 0)
            {
                IGeoObject geoObject = this.GetGeoObject_Unsorted_Impl(unsortedIndex);
                // The parts are projected once per call, and each target candidate is then tested
                // against the same projected rings.
                PointF[][] projectedParts = new PointF[geoObject.PartCount][];
                for (int i = 0; i < geoObject.PartCount; i++)
                    projectedParts[i] = defaultProjection.Project(geoObject.GetCoords(i), null);

                foreach (int targetIndex in targetIndices)
                {
                    int targetUnsortedIndex = targetLayer.GetUnsortedObjectIndex(targetIndex);
                    PointF point = defaultProjection.Project(targetLayer.GetGeoObjectCentroid_Unsorted_Impl(targetUnsortedIndex));

                    // The parts are passed together here instead of being combined by XOR as in
                    // the bulk run.
                    bool isPointInObject = GeometryTools.PointInPolygon(point, projectedParts);

                    if (isPointInObject)
                    {
                        // The corrected values are written to every contained target; the first
                        // import that fails is returned with the original RowIndex.
                        ImportResult result = importAdapter.ImportData_Index(targetUnsortedIndex, correctedValues);
                        if (result.ResultType != ImportResultType.SuccessfulImport)
                        {
                            result.RowIndex = originalResult.RowIndex;
                            return result;
                        }
                    }
                }
            }
            // When no import failed, or no target lay inside, a success result with the original
            // RowIndex is returned.
            return new ImportResult(ImportResultType.SuccessfulImport, -1, originalResult.RowIndex);
        }
				
		/// <inheritdoc />
        public ImportResult[] PushData_ContainingObject(IImportAdapter adapter)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            // For each target polygon, the source objects (points too) whose centroids lie inside
            // it are collected.
            ImportAdapter importAdapter = (ImportAdapter)adapter;
            Layer targetLayer = importAdapter.TargetLayer;
            // The containment test needs target polygons; this check comes before BeginImport, so
            // a wrong layer type leaves the adapter unstarted.
            if(targetLayer.Type != LayerType.Polygon)
                throw new InvalidOperationException("Err_TargetLayerMustBePolygon");

            importAdapter.BeginImport(false);

            ReadLock();
            // The target layer is write-locked here, besides the read lock on this layer.
            targetLayer.WriteLock();

            object[] values = new object[adapter.ImportColumnConfigs.Length];

            Column[] cols = new Column[adapter.ImportColumnConfigs.Length];
            for (int i = 0; i < adapter.ImportColumnConfigs.Length; i++)
                cols[i] = (Column)GetColumn(adapter.ImportColumnConfigs[i].SourceColIndex);

            List<ImportResult> results = new List<ImportResult>();

			
			// The source layer is nested to accomodate line objects. In these cases the centroid method 
			// would not do any work, since lines do not have a centroid.

            Progress progress = new Progress(
                "Progress_CopyDataToTargetLayer",
                0,
                targetLayer.LogicalObjectCount_Impl,
                0,
                true
            );

            EventProgressParam progressParam = _project.Backend.CreateProgress(progress);
            progressParam.FireStart();
            try
            {
                // Here the outer loop walks the target polygons in sorted order, the reverse of
                // PushData_ContainedObjects.
                for (int objectIndex = 0; objectIndex < targetLayer.LogicalObjectCount_Impl; objectIndex++)
                {
                    progressParam.FireStep(objectIndex);
                    if (progressParam.Cancelled)
                        return null;

                    // unsortedIndex belongs to the target polygon; the bounding box then picks the
                    // source centroids it may contain.
                    int unsortedIndex = targetLayer.SortedIndexToUnsortedIndex_Impl(objectIndex);
                    BoundingBox boundingBox = targetLayer.GetGeoObjectBox_Unsorted_Impl(unsortedIndex);

                    // Test which objects are inside the bounding box of the current object.
                    int[] targetIndices = this.GetObjectCentroidsInside_Impl(boundingBox);

                    // Test if the actual centroids inside the current object.
                    if (targetIndices.Length > 0)
                    {
                        // Despite their names, targetIndices and targetUnsortedIndex in this loop
                        // index objects of this source layer.
                        IGeoObject geoObject = targetLayer.GetGeoObject_Unsorted_Impl(unsortedIndex);

                        // Several sources may lie in one polygon; each one is imported into the
                        // same target object in turn.
                        foreach (int targetIndex in targetIndices)
                        {
                            progressParam.FireStep(objectIndex);
                            if (progressParam.Cancelled)
                                return null;

                            // The source index is mapped with GetUnsortedObjectIndex before its
                            // centroid is read.
                            int targetUnsortedIndex = this.GetUnsortedObjectIndex(targetIndex);
                            Point point = this.GetGeoObjectCentroid_Unsorted_Impl(targetUnsortedIndex);

                            bool isPointInObject = false;
                            // The XOR over the target's parts is the same even-odd test as in
                            // PushData_ContainedObjects, e.g. a centroid inside a hole counts as
                            // outside.
                            foreach (Point[] part in geoObject.GetCoords())
                                isPointInObject ^= GeometryTools.PointInPolygon(point, part);

                            if (isPointInObject)
                            {
                                // copy the contained values
                                for (int i = 0; i < cols.Length; i++)
                                    values[i] = cols[i][targetUnsortedIndex];

                                // The values come from the contained source object and go to the
                                // containing target polygon.
                                ImportResult result = importAdapter.ImportData_Index(unsortedIndex, values);
                                if (result.ResultType != ImportResultType.SuccessfulImport)
                                {
                                    // RowIndex here is the unsorted source index, and
                                    // PushData_ContainingObject_Correct reads it back without any
                                    // sort mapping.
                                    result.RowIndex = targetUnsortedIndex;
                                    results.Add(result);
                                }
                            }
                        }
                    }
                }
            } finally {
                progressParam.FireReset();
            }
            return results.ToArray();
        }
		
		/// <inheritdoc />
        public ImportResult PushData_ContainingObject_Correct(ImportResult originalResult, IImportAdapter adapter, object[] correctedData)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            // Only point source layers are refused here; PushData_ContainingObject has no such
            // check.
            if (this.Type == LayerType.Point) // source layer must contain regions or lines
                throw new InvalidOperationException("Err_WrongSourceLayerType");

            ImportAdapter importAdapter = (ImportAdapter)adapter;
            Layer targetLayer = importAdapter.TargetLayer;
            if (targetLayer.Type != LayerType.Polygon)
                throw new InvalidOperationException("Err_TargetLayerMustBePolygon");

            ReadLock();
            targetLayer.WriteLock();

            IProjection defaultProjection = targetLayer.DefaultProjection;
            // RowIndex is taken as the unsorted source index stored by PushData_ContainingObject.
            int unsortedIndex = originalResult.RowIndex;
            Point centroid = this.GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);
            // A box around the single centroid point finds the target polygons whose boxes overlap
            // that point; only these get the exact test.
            BoundingBox boundingBox = new BoundingBox(centroid);

            // Test which objects are inside the bounding box of the current object.
            int[] targetIndices = targetLayer.GetOverlappingKeys_Impl(boundingBox);

            // Test if the actual centroids inside the current object.
            if (targetIndices.Length > 0)
            {
                // The centroid is projected once, and each candidate polygon is projected with the
                // same target projection before the test.
                PointF point = defaultProjection.Project(centroid);

                foreach (int targetIndex in targetIndices)
                {
                    int targetUnsortedIndex = targetLayer.GetUnsortedObjectIndex(targetIndex);
                    IGeoObject targetObject = targetLayer.GetGeoObject_Unsorted_Impl(targetUnsortedIndex);

                    // Each candidate target polygon gets its own projected parts, since the
                    // candidates differ in shape.
                    PointF[][] projectedParts = new PointF[targetObject.PartCount][];
                    for (int i = 0; i < targetObject.PartCount; i++)
                        projectedParts[i] = defaultProjection.Project(targetObject.GetCoords(i), null);

                    // All parts are passed together to one PointInPolygon call, as in
                    // PushData_ContainedObjects_Correct.
                    bool isPointInObject = GeometryTools.PointInPolygon(point, projectedParts);

                    if (isPointInObject)
                    {
                        // Every polygon that holds the centroid gets the corrected data; the first
                        // failing import is returned with the original RowIndex.
                        ImportResult result = importAdapter.ImportData_Index(targetUnsortedIndex, correctedData);
                        if (result.ResultType != ImportResultType.SuccessfulImport)
                        {
                            result.RowIndex = originalResult.RowIndex;
                            return result;
                        }
                    }
                }
            }
            // Success is reported when every import succeeded or no polygon held the centroid.
            return new ImportResult(ImportResultType.SuccessfulImport, -1, originalResult.RowIndex); 
        }
    }
}
