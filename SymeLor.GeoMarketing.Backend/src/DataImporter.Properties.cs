/*
 * Exposes an importer's settings and results, and lets the user correct failed rows, for an import
 * that reads source records, matches them by matchers or geocoders, and writes them into a target
 * layer. Most setters check the match-phase or target-phase running/done flags and throw
 * InvalidOperationException once the phase that depends on them has started. The preview getters
 * build new DataSets from the source, the target layer or the cached result store. The Correct
 * overloads clear a row's errors, re-run Match and Target inside a layer transaction, and update
 * the shared counters with Interlocked. The remaining helpers walk cached binary records through
 * the cache manager to size or rebuild geometries, and Dispose releases the cache projects,
 * position indexes, matchers and data sets.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Backend.Geocoder;
using System.Data;
using SymeLor.GeoMarketing.Projections;

namespace SymeLor.GeoMarketing.Backend
{
    internal partial class DataImporter : IDataImporter, IDisposable
    {
        #region Public properties

        /// <summary>
        /// Gets the state of the import process. True when all of the data has been imported.
        /// </summary>
        public bool Done
        {
            get
            {
                // Reflects only the target-phase flag, so this stays false while matching has
                // finished but targeting has not.
                return _targetDone;
            }
        }


        /// <summary>
        /// The source can only be replaced before the match phase starts. Event handlers move from
        /// the old source to the new one, and the reset event fires afterwards.
        /// </summary>
        public IImportDataSource Source
        {
            get
            {
                return _source;
            }
            set
            {
                if (_matchRunning || _matchDone)
                    throw new System.InvalidOperationException("Err_Importing");

                if (_source != null)
                {
                    // The handlers are detached before the field changes, so the old source's
                    // later change notifications no longer cancel reads or reset this importer.
                    _source.BeforeChange -= CancelRead;
                    //because of ExchangeObject we introduced, we may not be the owner of this callback
                    _source.AfterChange -= ResetSource;
                    ResetSource_CancelRead();
                }

                // Null is accepted: it leaves no source subscribed, and the reset event below
                // still fires.
                _source = value;

                if (_source != null)
                {
                    _source.BeforeChange += CancelRead;
                    //because of ExchangeObject we introduced, we may not be the owner of this callback
                    _source.AfterChange += ResetSource;
                }

                // Raised on every assignment, including null or the same source again.
                ResetSource_SendEvent();
            }
        }

        public ILayer TargetLayer
        {
            get
            {
                return _targetLayer;
            }
            set
            {
                // In TargetLayer mode the layer is locked by the match-phase flags. In the other
                // modes it is locked only by the target-phase flags.
                if (_importMode == DataImportMode.TargetLayer)
                {
                    if (_matchRunning || _matchDone)
                        throw new System.InvalidOperationException("Err_Importing");
                }
                else
                {
                    if (_targetRunning || _targetDone)
                        throw new System.InvalidOperationException("Err_Importing");
                }

                //if we had a layer before, we have to close it
                if (_targetLayerOpen)
                {
                    // The previously opened layer is closed before the reference is replaced. The
                    // flag is cleared so that Dispose and later setters do not close it a second
                    // time.
                    _targetLayer.CloseOnce();
                    _targetLayerOpen = false;
                }

                // Casting to Layer means any other ILayer implementation throws
                // InvalidCastException, while null passes through.
                _targetLayer = (Layer)value;

                // Fires even when the same layer is assigned again.
                if (TargetPreviewChanged != null)
                    TargetPreviewChanged(this, EventArgs.Empty);
            }
        }

        public DataImportMode ImportMode
        {
            get
            {
                return _importMode;
            }
            set
            {
                if (_matchRunning || _matchDone)
                    throw new System.InvalidOperationException("Err_Importing");

                // Locked only by the match-phase flags, whichever mode is currently set.
                _importMode = value;
            }
        }

        public MatchConfiguration FirstPointConfiguration
        {
            get
            {
                return _firstMatchConfig;
            }
            set
            {
                if (_matchRunning || _matchDone)
                    throw new System.InvalidOperationException("Err_Importing");

                _firstMatchConfig = value;
            }
        }

        /// <summary>
        /// Nullable, unlike the first configuration, and locked by the same match-phase flags.
        /// </summary>
        public MatchConfiguration? SecondPointConfiguration
        {
            get
            {
                return _secondMatchConfig;
            }
            set
            {
                if (_matchRunning || _matchDone)
                    throw new System.InvalidOperationException("Err_Importing");

                _secondMatchConfig = value;
            }
        }

        public bool AllowMultiMatch
        {
            get
            {
                return _allowMultiMatch;
            }
            set
            {
                if (_matchRunning || _matchDone)
                    throw new System.InvalidOperationException("Err_Importing");

                _allowMultiMatch = value;
            }
        }

        public TargetColumnConfiguration[] TargetColumns
        {
            get
            {
                // Returns a copy of the array, so callers that reorder or replace elements do not
                // change the importer's configuration. Array.Clone is shallow, so the elements
                // themselves are shared.
                return (TargetColumnConfiguration[])_targetColumns.Clone();
            }
            set
            {
                // Target columns are locked only by the target phase, so they can still be changed
                // while matching runs.
                if (_targetRunning || _targetDone)
                    throw new System.InvalidOperationException("Err_Importing");

                //if we had a layer before, we have to close it
                if (_targetLayerOpen)
                {
                    _targetLayer.CloseOnce();
                    _targetLayerOpen = false;
                }

                if (value == null)
                {
                    // A null value is normalised to an empty array, so _targetColumns is not left
                    // null by this setter.
                    _targetColumns = new TargetColumnConfiguration[0];
                }
                else
                {
                    // The incoming array is copied, which keeps later changes by the caller from
                    // reaching the importer.
                    _targetColumns = (TargetColumnConfiguration[])value.Clone();
                }

                //if there's an error data set, rebuild it, because the matching may have to be done agains
                if (_errorDataSet != null)
                {
                    // Clearing the cached set makes the ImportErrors getter fetch ErrorDataSet
                    // again from _importErrors on its next access.
                    _errorDataSet = null;

                    if (_importErrors != null)
                        _importErrors.RebuildDataSet();

                    if (ErrorSetChanged != null)
                    {
                        // Listeners are notified only when matching has started or finished,
                        // because the ImportErrors getter throws before that.
                        if (_matchDone || _matchRunning)
                            ErrorSetChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public bool CreateAutoIncrementKey
        {
            get
            {
                return _createAutoIncrementKey;
            }
            set
            {
                // Whether a key column is created is fixed once targeting starts.
                if (_targetRunning || _targetDone)
                    throw new System.InvalidOperationException("Err_Importing");

                _createAutoIncrementKey = value;
            }
        }

        public int PreviewSize
        {
            get
            {
                return _previewSize;
            }
            set
            {
                // Takes effect immediately: AdjustPreviewSize rebuilds the result store whenever
                // its row count differs from the new size.
                _previewSize = value;
                AdjustPreviewSize();
            }
        }

        public DataSet SourcePreview
        {
            get
            {
                // Built fresh on every access, so each caller gets its own DataSet.
                DataSet ds = new DataSet("SourcePreview");
                // Called before _sourceSchema and _source.Name are read below.
                InitSource();
                DataTable dt = ds.Tables.Add(_source.Name);
                foreach (SourceColumnDescription scd in _sourceSchema)
                {
                    // Every column is typed string, because each value is converted to a string
                    // before the row is added.
                    AddTableColumn(dt, scd.Name, typeof(string));
                }

                // Stops early when GetRecordWithoutGeometry returns null. For example, a preview
                // size of 10 over 4 records yields 4 rows.
                for(int rowIndex = 0; rowIndex < _previewSize; rowIndex++)
                {
                    object[] data = GetRecordWithoutGeometry(rowIndex);

                    if (data == null)
                        break;

                    for (int i = 0; i < data.Length; i++)
                    {
                        // Each value is converted with its own source column's number format, so
                        // the preview shows numbers as that column formats them.
                        data[i] = Column.ConvertToColumnType_TypeSafe(data[i], ColumnType.String,
                            _sourceSchema[i].NumberFormat, true);
                    }

                    dt.Rows.Add(data);
                }
                return ds;
            }
        }

        public DataSet TargetLayerPreview
        {
            get
            {
                // Without a target layer the result is null rather than an empty DataSet.
                if (_targetLayer == null)
                    return null;

                DataSet ds = new DataSet("TargetLayerPreview");
                IImportDataSource source = _targetLayer.GetDataSource(false);
                DataTable dt = ds.Tables.Add(source.Name);
                foreach (SourceColumnDescription scd in source.Schema)
                {
                    // Unlike the source preview, these columns keep their .NET types mapped from
                    // the layer schema.
                    AddTableColumn(dt, scd.Name, ToNetType(scd.Type));
                }

                int rowIndex = 0;

                // With a size of zero, only the schema is returned and GetData is never
                // enumerated.
                if (_previewSize == 0)
                    return ds;

                foreach (object[] record in source.GetData())
                {
                    dt.Rows.Add(record);

                    rowIndex++;
                    // The count is checked after adding a row. With a size of 3, rows 0, 1 and 2
                    // are added and the loop breaks when rowIndex reaches 3.
                    if (rowIndex >= _previewSize)
                        break;
                }

                return ds;
            }
        }

        public DataSet ResultPreview
        {
            get
            {
                //last import mode didn't write a result and thus the background thread of the data set isn't
                //running. We have to return the unsorted target layer instead.
                if (_resultDataSet == null)
                    return TargetLayerPreview;
                // The stored instance is returned as is, not a copy.
                return _resultDataSet;
            }
        }

        public DataSet ImportErrors
        {
            get
            {
                // Error data exists only once matching has started, so earlier access throws.
                if (!_matchRunning && !_matchDone)
                    throw new System.InvalidOperationException();

                if (_errorDataSet == null)
                {
                    // The fetched set is cached in _errorDataSet until the TargetColumns setter or
                    // Dispose clears it.
                    InitSource();
                    _errorDataSet = _importErrors.ErrorDataSet;
                }
                return _errorDataSet;
            }
        }

        public int FullErrorCount
        {
            get
            {
                // Full error figures are only available after targeting has completed.
                if (!_targetDone)
                    throw new System.InvalidOperationException();

                return _importErrors.FullErrorCount;
            }
        }

        public IEnumerable<PairOf<object[]>> FullErrorData
        {
            get
            {
                if (!_targetDone)
                    throw new System.InvalidOperationException();

                return _importErrors.FullErrorData;
            }
        }

        /// <summary>
        /// Index 1 counts the first matcher's source columns and falls back to the reverse matcher
        /// when there is no first matcher. Index 2 uses the second matcher. Any other index, or a
        /// missing matcher, gives 0.
        /// </summary>
        public int GetMatchColumnCount(int index)
        {
            if (index == 1)
            {
                if(_firstMatcher != null)
                    return CountEnumeration(_firstMatcher.SourceColumnIndices);

                if(_reverseMatcher != null)
                    return CountEnumeration(_reverseMatcher.SourceColumnIndices);
            }
            else if(index == 2 && _secondMatcher != null)
            {
                return CountEnumeration(_secondMatcher.SourceColumnIndices);
            }
            return 0;
        }

        private int CountEnumeration(IEnumerable<int> e)
        {
            // Counts by enumerating the sequence once, since only IEnumerable<int> is available.
            int cnt = 0;
            foreach (var _ in e)
                cnt++;
            return cnt;
        }

        /// <summary>
        /// Builds an array of source columns that are used to import the data. That includes the
        /// following columns: all of those, that are used to match and those that are just simply
        /// mapped to target columns.
        /// </summary>
        private int[] GetErrorColumns()
        {
            // The matcher columns are kept in first-seen order without duplicates. For example, a
            // first matcher on [2,5] and a second on [5,7] give [2,5,7]. Target-column indices are
            // appended without the Contains check, so a target column mapped from 2 makes it
            // [2,5,7,2].
            List<int> l = new List<int>();

            if (_firstMatcher != null)
            {
                foreach (int i in _firstMatcher.SourceColumnIndices)
                {
                    if (!l.Contains(i))
                        l.Add(i);
                }
            }

            if (_reverseMatcher != null)
            {
                foreach (int i in _reverseMatcher.SourceColumnIndices)
                {
                    if (!l.Contains(i))
                        l.Add(i);
                }
            }

            if (_secondMatcher != null)
            {
                foreach (int i in _secondMatcher.SourceColumnIndices)
                {
                    if (!l.Contains(i))
                        l.Add(i);
                }
            }

            if (_targetColumns != null)
            {
                foreach (TargetColumnConfiguration tcc in _targetColumns)
                {
                    // Target columns with a negative source index contribute nothing.
                    if(tcc.SourceColumnIndex >= 0)
                        l.Add(tcc.SourceColumnIndex);
                }
            }
            return l.ToArray();
        }

        public AdvancedGeocodeSettings AdvancedGeocodeSettings
        {
            get
            {
                return _advancedGeocodeSettings;
            }
            set
            {
                // Geocode settings influence matching, so they are locked by the match-phase
                // flags.
                if (_matchRunning || _matchDone)
                    throw new System.InvalidOperationException("Err_Importing");

                _advancedGeocodeSettings = value;
            }
        }

        public ImportResultCounts Counts
        {
            get
            {
                return _counts;
            }
        }

        #endregion

        #region Public methods

        public void Dispose()
        {
            // A running phase is stopped through ResetMatching first, before the caches it works
            // on are closed below.
            if (_matchRunning || _targetRunning)
            {
                ResetMatching();
            }

            // Each resource is released and then reset to -1 or null, so a repeated Dispose call
            // skips what was already released.
            if (_sourceDataProjectId >= 0)
            {
                _cacheManager.CloseProject(_sourceDataProjectId);
                _sourceDataProjectId = -1;
            }
            if (_sourceDataPositions != null)
            {
                _sourceDataPositions.Dispose();
                _sourceDataPositions = null;
            }

            if (_gcDataProjectId >= 0)
            {
                _cacheManager.CloseProject(_gcDataProjectId);
                _gcDataProjectId = -1;
            }
            if (_gcDataPositions != null)
            {
                _gcDataPositions.Dispose();
                _gcDataPositions = null;
            }

            if (_resultDataProjectId >= 0)
            {
                _cacheManager.CloseProject(_resultDataProjectId);
                _resultDataProjectId = -1;
            }
            if (_resultDataPositions != null)
            {
                _resultDataPositions.Dispose();
                _resultDataPositions = null;
            }

            // Matchers are disposed after the cache projects and position indexes are closed.
            DisposeMatchers();

            if (_targetLayerOpen)
            {
                _targetLayer.CloseOnce();
                _targetLayerOpen = false;
            }

            if (_matchings != null)
            {
                _matchings.Dispose();
                _matchings = null;
            }

            if (_importErrors != null)
            {
                _importErrors.Dispose();
                _importErrors = null;
                _errorDataSet = null;
            }

            if (_resultDataSet != null)
            {
                _resultDataSet.Dispose();
                _resultDataSet = null;
            }

            if (_resultBackgroundDataSet != null)
            {
                _resultBackgroundDataSet.Dispose();
                _resultBackgroundDataSet = null;
                // The data store is cleared together with the background data set it belongs to.
                _resultDataStore = null;
            }

            if (_targetedSourceIndices != null)
            {
                _targetedSourceIndices.Dispose();
                _targetedSourceIndices = null;
            }

            if (_previewMap != null)
            {
                // The draw callback is detached, but the _previewMap reference is kept.
                _previewMap.AdditionalDraw -= PreviewDrawCallback;
            }
        }

        /// <summary>
        /// Delegates to matcher 1 or 2. Any other id, or a requested matcher that does not exist,
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public int FindBestMatch(object compareValue, int matcherId, ImportMatchType matchType)
        {
            if (matcherId == 1)
            {
                if (_firstMatcher != null)
                    return _firstMatcher.FindBestMatch(compareValue, matchType);
            }
            else if (matcherId == 2)
            {
                if (_secondMatcher != null)
                    return _secondMatcher.FindBestMatch(compareValue, matchType);
            }

            throw new System.ArgumentOutOfRangeException();
        }

        public void RemoveErrors(int[] sourceRowIndices)
        {
            //remove all errors on lines that are selected
            for (int i = 0; i < sourceRowIndices.Length; i++)
            {
                // The counters are decremented before ClearErrorsOnLine, because the Has…Error
                // checks read the state that clearing removes. Interlocked keeps each decrement
                // atomic against other updates of the shared counters.
                int rowIndex = sourceRowIndices[i];
                if (_importErrors.HasMatchError(rowIndex))
                    Interlocked.Decrement(ref _counts.ActiveMatchErrors);

                if (_importErrors.HasTargetError(rowIndex))
                    Interlocked.Decrement(ref _counts.ActiveTargetErrors);

                _importErrors.ClearErrorsOnLine(rowIndex);
            }
            // Lines are removed only after every selected row has been cleared. The second
            // argument is false here, whereas Correct passes whether the target phase has started.
            _importErrors.RemoveLinesIfEmpty(sourceRowIndices, false);
        }

        public void Correct(int[] sourceRowIndices, Progress progress)
        {
            // Null leaves the match type unspecified for Match.
            Correct(sourceRowIndices, (ImportMatchType?)null, progress);
        }

        public void Correct(int[] sourceRowIndices, ImportMatchType matchType, Progress progress)
        {
            // A concrete match type is wrapped into the nullable form used by the shared
            // implementation.
            Correct(sourceRowIndices, (ImportMatchType?)matchType, progress);
        }

        private void Correct(int[] sourceRowIndices, ImportMatchType? matchType, Progress progress)
        {
            //user operation, we want undo because user can tell that he/she wants all modifications
            //being rolled back
            _targetLayer.StartAndGetTransaction(null);

            EventProgressParam ep = null;
            if (progress != null)
            {
                // A progress event is created only when a Progress is supplied, and every use of
                // ep below is guarded by the same check.
                ep = _backend.CreateProgress(progress);
            }

            try
            {
                //check all errors and see, whether any can be fixed
                for (int i = 0; i < sourceRowIndices.Length; i++)
                {
                    int sourceRowIndex = sourceRowIndices[i];
                    // A match error takes precedence. A line that has one goes through matching,
                    // and its target record is only written after a successful match.
                    if (_importErrors.HasMatchError(sourceRowIndex))
                    {
                        //we have to clear any error on this very line, because we disabled the heuristic
                        //matching if calling GetCorrectedMatchRecord
                        _importErrors.ClearErrorsOnLine(sourceRowIndex);

                        object[] record = _importErrors.GetCorrectedMatchRecord(sourceRowIndex);

                        bool useFirst = false;

                        // The useFirst flag returned by Match is not read here.
                        MatchResult result = Match(sourceRowIndex, record, GetSourceGeometry(sourceRowIndex), matchType, ref useFirst);

                        // A successful match moves one row from active to corrected match errors.
                        // For example, 5 active and 0 corrected become 4 and 1. The target write
                        // then counts either as targeted correctly or as a new active target
                        // error.
                        if (result == MatchResult.Matched)
                        {
                            Interlocked.Increment(ref _counts.CorrectedMatchErrors);
                            Interlocked.Decrement(ref _counts.ActiveMatchErrors);

                            //no need to update statistics here, because multi-matching shouldn't be possible
                            object[] targetRecord = _importErrors.GetCorrectedTargetRecord(sourceRowIndex);

                            if (Target(sourceRowIndex, targetRecord))
                            {
                                Interlocked.Increment(ref _counts.TargetedCorrectly);
                            }
                            else
                            {
                                Interlocked.Increment(ref _counts.ActiveTargetErrors);
                            }
                        }
                        else if (result == MatchResult.Skipped)
                        {
                            //only in heuristic mode
                            Interlocked.Increment(ref _counts.CorrectedMatchErrors);
                            // A skipped row counts as corrected, but nothing is written to the
                            // target layer.
                            Interlocked.Decrement(ref _counts.ActiveMatchErrors);
                        }
                    }
                    else if (_importErrors.HasTargetError(sourceRowIndex))
                    {
                        // For a row with only a target error, the counters change only when Target
                        // succeeds. On failure they are left as they were.
                        _importErrors.ClearErrorsOnLine(sourceRowIndex);
                        object[] targetRecord = _importErrors.GetCorrectedTargetRecord(sourceRowIndex);
                        if (Target(sourceRowIndex, targetRecord))
                        {
                            Interlocked.Increment(ref _counts.CorrectedTargetErrors);
                            Interlocked.Decrement(ref _counts.ActiveTargetErrors);
                        }
                    }

                    if (progress != null)
                    {
                        // Cancellation is checked after each row. The exception thrown lands in
                        // the catch below, which rolls back every change made in this call.
                        ep.FireStep(i);

                        if (ep.Cancelled)
                            throw new TransactionCancelledException();
                    }
                }

                //remove errors we just removed
                _importErrors.RemoveLinesIfEmpty(sourceRowIndices, _targetRunning || _targetDone);
            }
            catch
            {
                // Rolls back and rethrows the original exception, so the caller still sees the
                // cancellation or failure.
                _targetLayer.RollbackTransaction();
                throw;
            }
            finally
            {
                //if the transaction has been cancelled (rolled back), committing doesn't make any difference.
                _targetLayer.CommitTransaction();
            }
        }


        /// <summary>
        /// Corrects a single row with explicit geocode results for points 1 and 2. When a result is
        /// null, the result stored for that point in the error store is used together with its
        /// geocoder.
        /// </summary>
        public void Correct(int sourceRowIndex, GeocodeResult? firstCorrectedResult, IGeocoder firstGC, GeocodeResult? secondCorrectedResult, IGeocoder secondGC)
        {
            //user operation, we want undo because user can tell that he/she wants all modifications
            //being rolled back
            _targetLayer.StartAndGetTransaction(null);

            try
            {
                if (_importErrors.HasMatchError(sourceRowIndex))
                {
                    //we have to clear any error on this very line, because we disabled the heuristic matching if calling GetCorrectedMatchRecord
                    _importErrors.ClearErrorsOnLine(sourceRowIndex);

                    object[] record = _importErrors.GetCorrectedMatchRecord(sourceRowIndex);

                    bool useFirst = false;

                    if(firstCorrectedResult == null)
                    {
                        var first = _importErrors.GetGCResult(sourceRowIndex, 1);
                        if (first != null)
                        {
                            // When a stored result is reused, its geocoder replaces the firstGC
                            // argument as well.
                            firstGC = first.Value.Key;
                            firstCorrectedResult = first.Value.Value;
                        }
                    }

                    if (secondCorrectedResult == null)
                    {
                        var second = _importErrors.GetGCResult(sourceRowIndex, 2);
                        if (second != null)
                        {
                            secondGC = second.Value.Key;
                            secondCorrectedResult = second.Value.Value;
                        }
                    }

                    // Both geocoders are cast to Geocoder.Geocoder, so another IGeocoder
                    // implementation throws here while null passes. The throw is rolled back by
                    // the catch.
                    MatchResult result = Match(sourceRowIndex, record, GetSourceGeometry(sourceRowIndex), firstCorrectedResult, (Geocoder.Geocoder)firstGC, secondCorrectedResult, (Geocoder.Geocoder)secondGC, null, ref useFirst);

                    if (result == MatchResult.Matched)
                    {
                        Interlocked.Decrement(ref _counts.ActiveMatchErrors);
                        Interlocked.Increment(ref _counts.CorrectedMatchErrors);

                        //no need to update statistics here, because multi-matching shouldn't be possible
                        object[] targetRecord = _importErrors.GetCorrectedTargetRecord(sourceRowIndex);
                        if (Target(sourceRowIndex, targetRecord))
                        {
                            Interlocked.Increment(ref _counts.TargetedCorrectly);
                        }
                        else
                        {
                            Interlocked.Increment(ref _counts.ActiveTargetErrors);
                        }
                    }
                    else if (result == MatchResult.Skipped)
                    {
                        //only in heuristic mode
                        Interlocked.Decrement(ref _counts.ActiveMatchErrors);
                        Interlocked.Increment(ref _counts.CorrectedMatchErrors);
                    }
                    // Only this one row is considered for removal.
                    _importErrors.RemoveLinesIfEmpty(new int[] { sourceRowIndex }, _targetRunning || _targetDone);
                }
                else if (_importErrors.HasTargetError(sourceRowIndex))
                {
                    // A row with only a target error goes through the batch overload without
                    // progress, which opens and commits its own transaction inside this one.
                    Correct(new int[] { sourceRowIndex }, null);
                }

                // Runs whether or not the row had an error. Each stored result gets 100 for city,
                // street and address quality, whatever scores the geocoder reported.
                if (firstCorrectedResult != null)
                {
                    // GeocodeResult is a nullable value type, so a copy is modified and then
                    // assigned back before it is stored.
                    GeocodeResult correctedResult = firstCorrectedResult.Value;
                    correctedResult.CityQuality = 100;
                    correctedResult.StreetQuality = 100;
                    correctedResult.AddressQuality = 100;
                    firstCorrectedResult = correctedResult;
                    // The as cast stores a null geocoder key for a non-Geocoder instance instead
                    // of throwing.
                    _importErrors.SetGCResult(sourceRowIndex, 1, new KeyValuePair<Geocoder.Geocoder, GeocodeResult>(firstGC as Geocoder.Geocoder, firstCorrectedResult.Value));
                }
                if (secondCorrectedResult != null)
                {
                    GeocodeResult correctedResult = secondCorrectedResult.Value;
                    correctedResult.CityQuality = 100;
                    correctedResult.StreetQuality = 100;
                    correctedResult.AddressQuality = 100;
                    secondCorrectedResult = correctedResult;
                    _importErrors.SetGCResult(sourceRowIndex, 2, new KeyValuePair<Geocoder.Geocoder, GeocodeResult>(secondGC as Geocoder.Geocoder, secondCorrectedResult.Value));
                }

            }
            catch
            {
                _targetLayer.RollbackTransaction();
                throw;
            }
            finally
            {
                //if the transaction has been cancelled (rolled back), committing doesn't make any difference.
                _targetLayer.CommitTransaction();
            }
        }


        #endregion

        #region Preview map for PointImport

        public IMap PreviewMap
        {
            get
            {
                return _previewMap;
            }
            set
            {
                // The draw callback moves from the old map to the new one, so at most one map
                // draws this preview at a time.
                if (_previewMap != null)
                {
                    _previewMap.AdditionalDraw -= PreviewDrawCallback;
                }

                // Any IMap that is not a Map throws InvalidCastException here, while null only
                // detaches.
                _previewMap = (Map)value;

                if (_previewMap != null)
                {
                    _previewMap.AdditionalDraw += PreviewDrawCallback;
                }
            }
        }

        #endregion

        #region Result preview

        private void AdjustPreviewSize()
        {
            // Rebuilds only when a result store exists and its row count differs. For example, a
            // store of 50 rows with a preview size of 20 is refilled with 20 rows.
            if (_resultDataStore != null && _resultDataStore.RowCount != _previewSize)
            {
                // The lock on this importer is held for the whole rebuild and released in finally,
                // even if reading the target rows throws.
                ThreadSync.Enter(this);
                try
                {
                    // The target rows are read inside a layer transaction that is committed in
                    // finally.
                    _targetLayer.StartTransaction(null);
                    try
                    {
                        _resultDataStore.Clear();
                        _resultDataSetPositions.Clear();

                        // Every position entry is visited, but rows are only added until the store
                        // reaches the preview size. _resultDataSetPositions maps each shown target
                        // index to its row number in the store.
                        _resultDataPositions.ForEach((int targetIndex, KeyValuePair<long, int> kvp) =>
                        {
                            if (_resultDataStore.RowCount < _previewSize)
                            {
                                _resultDataSetPositions[targetIndex] = _resultDataStore.RowCount;
                                // The flag is true when the index lies outside the layer's
                                // existing physical objects. With 100 objects, index 42 gives
                                // false, and -1 or 105 give true.
                                _resultDataStore.AddRow(GetFullTargetRow(targetIndex),
                                    targetIndex < 0 || targetIndex >= _targetLayer.PhysicalObjectCount_Impl);
                            }
                        });
                    }
                    finally
                    {
                        _targetLayer.CommitTransaction();
                    }
                }
                finally
                {
                    ThreadSync.Exit(this);
                }
            }
        }

        #endregion

        #region Target importing

        #region store to layer

        // targetIndex = the target layer index, which the record shall be added to
        // -1 if it has to be created
        private void StoreToLayer(long dataPosition, int targetIndex, Column[] resultCols, bool[] colIsOwner,
            ref long internalInsertOffset, ref int unsortedIndex, Transaction ta, object aggregationStatus,
            Column idColumn, ref uint nextAutoIncrementKey, Dictionary<uint, bool> existingKeys,
            double[] maxImportedValues, bool[] hasDecimals)
        {
            Point[][] geometry;
            // The attribute values and the geometry come from the same cached record at
            // dataPosition.
            object[] record = ReadTargetRecord(dataPosition, out geometry);

            int sortedIndex = 0;

            // A negative target index creates a new object. Its centroid is computed for the layer
            // type, it is inserted unsorted, and its sorted index is looked up for aggregation.
            if (targetIndex < 0)
            {
                unsafe
                {
                    UnboundGeoObject ugo = new UnboundGeoObject(geometry, Point.Empty);
                    ugo.CalcCentroid(_targetLayer.Type);
                    unsortedIndex = _targetLayer.InsertGeoObject_Unsorted_Impl(ugo, ta, ref internalInsertOffset, unsortedIndex);
                    sortedIndex = _targetLayer.UnsortedIndexToSortedIndex_Impl(unsortedIndex);
                }
            }
            else
            {
                // Both index forms are needed, because SetValue and the id column use the unsorted
                // index while AggregateObject uses the sorted one.
                unsortedIndex = _targetLayer.SortedIndexToUnsortedIndex_Impl(targetIndex);
                sortedIndex = targetIndex;

                unsafe
                {
                    // Positions of existing objects are only updated outside TargetLayer mode,
                    // when CreateOnMatch is off and UpdatePosition is on.
                    if (_importMode != DataImportMode.TargetLayer && !_advancedGeocodeSettings.CreateOnMatch && this._advancedGeocodeSettings.UpdatePosition)
                    {
                        bool dynamicGeometry = false;
                        bool staticGeometry = false;

                        // Only the first part is scanned. A point with both coordinates equal to
                        // int.MaxValue is a placeholder. For example, [(10,20),(Max,Max)] sets
                        // both flags.
                        for (int i = 0; i < geometry[0].Length; i++)
                        {
                            if (geometry[0][i].X == int.MaxValue && geometry[0][i].Y == int.MaxValue)
                            {
                                dynamicGeometry = true;
                            }
                            else
                            {
                                staticGeometry = true;
                            }
                        }

                        // A geometry made only of placeholders leaves the object unchanged. A
                        // mixed one first has its placeholders filled from the current target
                        // object, with no second scan needed.
                        if (staticGeometry)
                        {
                            if (dynamicGeometry)
                            {
                                UpdateGeometryFromTarget(unsortedIndex, geometry, false);
                            }

                            Point[][] geometry2 = _targetLayer.GetGeoObject(sortedIndex).GetCoords();

                            // The object is only rewritten when the coordinates actually differ,
                            // and the object's current aggregation lock is passed through.
                            if (!CoordsMatch(geometry, geometry2))
                            {
                                UnboundGeoObject ugo = new UnboundGeoObject(geometry, Point.Empty);
                                ugo.CalcCentroid(_targetLayer.Type);
                                _targetLayer.SetGeoObject_Impl(_targetLayer.UnsortedIndexToKey_Impl(unsortedIndex), ugo,
                                    ta, _targetLayer.IsObjectAggregationLocked_Unsorted_Impl(unsortedIndex),
                                    aggregationStatus, -1, ref internalInsertOffset);
                            }
                        }
                    }
                }
            }

            // Under the same mode conditions with UpdateData off, existing objects keep their
            // attributes and get no new key. Newly created objects are always filled in.
            if (_importMode != DataImportMode.TargetLayer && !_advancedGeocodeSettings.CreateOnMatch && !this._advancedGeocodeSettings.UpdateData && targetIndex >= 0)
            {
                return;
            }
            for (int i = 0; i < resultCols.Length; i++)
            {
                // Owner columns aggregate the string form of the converted value by sorted index.
                // The other columns set the raw value by unsorted index within the transaction.
                if (colIsOwner[i])
                {
                    resultCols[i].AggregateObject(sortedIndex, resultCols[i].ConvertToColumnType_TypeSafe(record[i]).ToString(), aggregationStatus);
                }
                else
                {
                    resultCols[i].SetValue(unsortedIndex, record[i], ta);
                    // For doubles in columns whose Decimals is -1, the largest absolute value is
                    // tracked, along with whether any value has a fraction. For example, -3.5
                    // gives 3.5 and sets hasDecimals, while 4.0 does not.
                    if (record[i] is double && _targetSchema[i].Decimals == -1)
                    {
                        double temp = Math.Abs((double)record[i]);
                        maxImportedValues[i] = Math.Max(maxImportedValues[i], temp);
                        if (temp != Math.Floor(temp))
                            hasDecimals[i] = true;
                    }
                }
            }

            if (idColumn != null)
            {
                // Keys already in use are skipped and removed as they are passed, since the
                // counter only grows. For example, next=5 with existing {5,6,9} removes 5 and 6,
                // assigns 7, and leaves next at 8.
                while (existingKeys.ContainsKey(nextAutoIncrementKey))
                {
                    existingKeys.Remove(nextAutoIncrementKey);
                    ++nextAutoIncrementKey;
                }
                idColumn[unsortedIndex] = nextAutoIncrementKey++;
            }
        }


        /// <summary>
        /// Replaces placeholder points in the first part of the geometry, in place, with the target
        /// object's points at the same positions. A negative index leaves the geometry unchanged.
        /// </summary>
        unsafe private void UpdateGeometryFromTarget(int unsortedTargetIndex, Point[][] geometry, bool checkNeeded)
        {
            if (unsortedTargetIndex < 0)
                return;

            // With checkNeeded set, the first part is scanned, and the method returns early when
            // it contains no placeholder.
            if (checkNeeded)
            {
                bool dynamicGeometry = false;
                for (int i = 0; i < geometry[0].Length; i++)
                {
                    if (geometry[0][i].X == int.MaxValue && geometry[0][i].Y == int.MaxValue)
                    {
                        dynamicGeometry = true;
                        break;
                    }
                }
                if (!dynamicGeometry)
                    return;
            }

            Point[] targetGeometry = _targetLayer.GetGeoObject_Unsorted_Impl(unsortedTargetIndex).GetCoords(0);
            // Only the overlapping positions are filled. For example, with 3 source points and 2
            // target points, a placeholder in the third position stays.
            for (int i = 0; i < Math.Min(geometry[0].Length, targetGeometry.Length); i++)
            {
                if (geometry[0][i].X == int.MaxValue && geometry[0][i].Y == int.MaxValue)
                {
                    geometry[0][i] = targetGeometry[i];
                }
            }
        }

        #endregion

        #region geometry sizes

        // skips all target columns and weight sums of a cached result record and reads the source index stored behind them
        private int GetSourceGeometryIndex(long recordPosition)
        {
            // The cached result record holds the target columns in schema order, then one Double
            // weight sum per schema column, followed by the source row index. Strings are
            // length-prefixed (4 bytes plus length). Integers take 8 bytes for sum and average,
            // since those accumulate wider, and 4 bytes otherwise. Doubles take 8 bytes.
            for (int i = 0; i < _targetSchema.Length; i++)
            {
                switch (_targetSchema[i].Type)
                {
                    case ColumnType.String:
                        // A string takes its stored length plus the 4-byte length prefix. For
                        // example, a 3-byte string advances the position by 7.
                        recordPosition += _cacheManager.ReadInt(_resultDataProjectId, recordPosition) + 4;
                        break;
                    case ColumnType.Integer:
                        // _targetColumns is indexed in parallel with _targetSchema, so column i's
                        // action decides the stored width.
                        if (_targetColumns[i].Action == ImportAction.AddUp || _targetColumns[i].Action == ImportAction.Average)
                            recordPosition += 8;
                        else
                            recordPosition += 4;
                        break;
                    case ColumnType.Double:
                        recordPosition += 8;
                        break;
                }
            }
            // Skips one 8-byte weight sum per schema column. For example, 3 columns skip 24 bytes.
            recordPosition += 8 * _targetSchema.Length;
            return _cacheManager.ReadInt(_resultDataProjectId, recordPosition);
        }

        /// <summary>
        /// Geometry mode with source-geometry matching uses the cached source geometry's size.
        /// Otherwise Geometry mode is a header plus one 8-byte point, and Line mode is a header,
        /// one part header and two points. Any other mode gives 0.
        /// </summary>
        unsafe private int GetTargetGeometrySize(long targetOffset)
        {
            switch (_importMode)
            {
                case DataImportMode.Geometry:
                    if (_firstMatchConfig.MatchMode == ImportPositionMode.SourceGeometry)
                        return GetSourceGeometrySize(GetSourceGeometryIndex(targetOffset));
                    return sizeof(RGX_GeoObjectHeader) + 8;
                case DataImportMode.Line:
                    return sizeof(RGX_GeoObjectHeader) + sizeof(RGX_ObjectPartHeader) + 16;
                default:
                    return 0;
            }
        }

        unsafe private int GetSourceGeometrySize(int sourceIndex)
        {
            bool found = false;
            // An index missing from the position table yields size 0.
            long position = _sourceDataPositions.Search(sourceIndex, out found);
            if (!found)
                return 0;

            //skip the attribute values
            for (int i = 0; i < _sourceSchema.Length; i++)
            {
                // GetCachedValue advances the position past each attribute, and the values
                // themselves are discarded.
                GetCachedValue(ref position, i);
            }

            int partCount = _cacheManager.ReadInt(_sourceDataProjectId, position);
            // A negative part count yields size 0.
            if (partCount < 0)
                return 0;
            position += 4;

            // For example, 2 parts of 3 and 4 points give a header, two part headers and 56 bytes
            // of points.
            int size = sizeof(RGX_GeoObjectHeader) + partCount * sizeof(RGX_ObjectPartHeader);
            for (int part = 0; part < partCount; part++)
            {
                int pointCount = _cacheManager.ReadInt(_sourceDataProjectId, position);
                size += pointCount * 8;
                // Skips the 4-byte point count and 8 bytes for each point.
                position += 4 + 8 * pointCount;
            }
            return size;
        }

        /// <summary>
        /// Rebuilds the source geometry with the same record walk as GetSourceGeometrySize. It
        /// returns null for an unknown index or a negative part count, and the Correct methods pass
        /// the result to Match.
        /// </summary>
        unsafe private Point[][] GetSourceGeometry(int sourceIndex)
        {
            bool found = false;
            long position = _sourceDataPositions.Search(sourceIndex, out found);
            if (!found)
                return null;

            //skip the attribute values
            for (int i = 0; i < _sourceSchema.Length; i++)
            {
                GetCachedValue(ref position, i);
            }

            int partCount = _cacheManager.ReadInt(_sourceDataProjectId, position);
            if (partCount < 0)
                return null;

            Point[][] geometry = new Point[partCount][];
            position += 4;
            for (int part = 0; part < partCount; part++)
            {
                int pointCount = _cacheManager.ReadInt(_sourceDataProjectId, position);
                position += 4;
                geometry[part] = new Point[pointCount];
                // Pinning the array lets ReadTo copy the raw bytes straight into the Point
                // structs, 8 bytes each for two ints.
                fixed (Point* points = geometry[part])
                {
                    _cacheManager.ReadTo(_sourceDataProjectId, position, (void*)points, 8 * pointCount);
                    position += 8 * pointCount;
                }
            }
            return geometry;
        }

        #endregion

        #endregion   

    }
}
