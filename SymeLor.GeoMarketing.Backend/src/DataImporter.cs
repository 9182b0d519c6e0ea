/*
 * Runs one data import from a source into a target layer in several stages. The source is read
 * into a cache, a set of pool workers matches the source rows, and a second set of workers builds
 * target results from those matches. WriteResult then waits for all of them and writes the rows
 * into a layer inside one transaction. Each task list is also the lock for starting and resetting
 * its stage. _sourceMatchSync and _matchTargetSync are pulsed so that waiting workers wake up.
 * Resets run downstream first: a source reset resets matching, and a matching reset resets the
 * target.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Data;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using IMapLayer = SymeLor.GeoMarketing.Interfaces.IMapLayer;
using System.Globalization;
using System.Linq;

namespace SymeLor.GeoMarketing.Backend
{
#pragma warning disable 169

	// This class represents a data import project.
	// First the user has to set a source that provides the data.
	// Second the user sets target columns after source columns has successfully been set.
	// Third the user creates match configurations after target columns has successfully been set.
	// Source and target are ready then.
	// Forth the user starts all configurations after source and target are ready.
	// In background:
	// 1) source, result and error tables are initialized  and the source is opened
	// 2) source is read into source table (sortable file is prepared for matching)
	// 3) with two configurations of matching, matching and error tables are filled
	// 5) error correction tables are read and matching and error tables are filled
	// 6) error correction geo index tables are read and matching table is filled
	// 7) finally error table is truncated by corrected rows again and then it gets sorted
	// That's it. Now the user has results available.
	// When there's at least one matching done the user can start writing the results back
	//  and rejecting errors
	// For the writing to the target layer it's always required to read one matching to
	//  write the result. We don't need some other matching done.
	// We may write results gradually.
	// It makes sense to write them if the user has once read all matching. Then he has it
	//  all written.
	// If there ever becomes something wrong with the users settings we'll recreate the result from scratch.
	// Also while the user is writing results he has to deal with the unsorted target table.

	internal partial class DataImporter : IDataImporter, IDisposable
	{
		private Dictionary<int, int> _resultDataSetPositions = new Dictionary<int, int>();
		/// <summary>
		/// Ids of the queued matching workers; the list object is also the monitor that
		/// StartMatching and ResetMatching hold.
		/// </summary>
		private List<ulong> _matchTasks = new List<ulong>();
		/// <summary>
		/// Ids of the queued target workers; the list object is also the monitor that StartTarget
		/// and ResetTarget hold.
		/// </summary>
		private List<ulong> _targetTasks = new List<ulong>();
		/// <summary>
		/// Pulsed by ResetMatching so that matching workers waiting on this monitor wake up and see
		/// _matchCancelling before they are joined.
		/// </summary>
		private object _sourceMatchSync = new object();
		/// <summary>
		/// Pulsed by ResetTarget and by the ResultReady handler in WriteResult, to wake target
		/// workers waiting on this monitor.
		/// </summary>
		private object _matchTargetSync = new object();

		private IImportDataSource _source;
		private DataImportMode _importMode;
		private MatchConfiguration _firstMatchConfig;
		private MatchConfiguration? _secondMatchConfig;
		private TargetColumnConfiguration[] _targetColumns;
		private bool _targetLayerOpen;
		private Layer _targetLayer;
		private AdvancedGeocodeSettings _advancedGeocodeSettings;
		private ErrorList _importErrors;
		private bool _allowMultiMatch;
		private bool _createAutoIncrementKey;
		private int _previewSize;

		private DataSet _errorDataSet;								// real target data set with all errors for preview
		private DataSet _resultDataSet;								// preview of results after initial set of target columns
		private DataSetBackgroundStore _resultBackgroundDataSet;	// background thread filling results backing store
		private DataTableBackgroundStore _resultDataStore;			// data loaded from backing store or resultDataSet

		private ImportResultCounts _counts;

		private Backend _backend;
		private CacheManager _cacheManager;

		/// <summary>
		/// A value of -1 means no cache project is open; the reset methods close the project only
		/// when the id is 0 or more.
		/// </summary>
		private int _sourceDataProjectId;
		private CachedBTree<int, long> _sourceDataPositions;    // maps source row index to source cache position
		private int _sourceRead, _sourceWritten;
		private long _sourceWritePosition;

		private int _matchDataProjectId, _matchSize;
		private int _matchRead, _matchWritten;

		private int _gcDataProjectId;
		private long _gcDataWritePosition;
		private CachedBTree<int, long> _gcDataPositions;

		private int _resultDataProjectId;
		private long _resultWritePosition;
		private CachedBTree<int, KeyValuePair<long, int>> _resultDataPositions; // maps result (source) row index to arbitrary gc row index which matches the source row index

		private CachedBTree<int, int> _targetedSourceIndices;

		/// <summary>
		/// Running and done flags are checked under the task-list locks in StartMatching and
		/// StartTarget, so a stage that is running or finished is never queued twice.
		/// </summary>
		private bool _matchRunning, _matchCancelling, _matchDone, _targetRunning, _targetCancelling, _targetDone;

		private SourceColumnDescription[] _sourceSchema, _targetSchema;
		private int[] _maxStringLengths;
		private bool _useCombinedTarget;
		private PairOf<int>[] _sourceTargetTransfer; // source index => target index

		private bool _sourceCancelled, _sourceComplete;
		private ulong _sourceReadTask;
		private Exception _sourceError; // what ended the source read early, reported by WriteResult
		private int _newColumnCount, _newObjectCount;

		private IMatcher _firstMatcher, _secondMatcher, _updateGcMatcher;
		private IReverseMatcher _reverseMatcher;
		private IProportionateMatcher _proportionateMatcher;
		private int _lastInsertIndex; // needed for inserting new objects
		private CachedBTree<int, int> _matchings; // source index => gc index

		string _timestamp;
		bool _targetUsesGcResult;
		private Map _previewMap;

		private double _firstIndexPerc;
		private double _secondIndexPerc = double.NaN;

        public event EventHandler ResultReady;
        public event EventHandler SourcePreviewChanged;
        public event EventHandler TargetPreviewChanged;
        public event EventHandler ResultPreviewChanged;
        public event EventHandler ErrorSetChanged;

		/// <summary>
		/// Leaves every stage idle: the cache project ids are -1, no task is queued, no layer is
		/// open, the mode is AppendNewObjects, previews hold 50 rows and auto-increment keys are
		/// on.
		/// </summary>
		public DataImporter(Backend be)
		{
			_backend = be;
			_cacheManager = Backend.CacheManager;

			_sourceDataProjectId = _matchDataProjectId = _gcDataProjectId = _resultDataProjectId = -1;
			_sourceDataPositions = null;
			_gcDataPositions = null;
			_gcDataWritePosition = 0;
			_resultDataPositions = null;
			_resultWritePosition = 0;

			_matchRunning = _targetRunning = _matchCancelling = _targetCancelling = _matchDone = _targetDone = false;

			_source = null;
			_sourceSchema = null;
			_sourceCancelled = false;
			_sourceComplete = false;
			_sourceReadTask = 0;

			_targetSchema = null;
			_useCombinedTarget = false;
			_sourceTargetTransfer = null;

			_importMode = DataImportMode.AppendNewObjects;
			_targetColumns = new TargetColumnConfiguration[] { };
			_targetLayer = null;
			_advancedGeocodeSettings = AdvancedGeocodeSettings.CreateDefault();
			// ResetMatching disposes this list and sets the field to null.
			_importErrors = new ErrorList(this);
			_allowMultiMatch = false;

			_firstMatcher = _secondMatcher = _updateGcMatcher = null;
			_reverseMatcher = null;
			_proportionateMatcher = null;
			_lastInsertIndex = 0;
			_matchings = null;

			_newColumnCount = 0;
			_newObjectCount = 0;

			_timestamp = null;
			_targetUsesGcResult = false;

			_previewSize = 50;

			_errorDataSet = _resultDataSet = null;
			_resultDataStore = null;

			_counts = new ImportResultCounts();
			_targetedSourceIndices = null;

			_previewMap = null;

			_createAutoIncrementKey = true;
		}

        /// <summary>
        /// Has an event-handler signature. It cancels the source read and resets matching and
        /// target, but unlike ResetSource it raises no SourcePreviewChanged.
        /// </summary>
        public void CancelRead(object sender, EventArgs e)
        {
            ResetSource_CancelRead();
        }

		public void StartMatching()
		{
			StartMatching(false);
		}

		/// <summary>
		/// Under the _matchTasks lock, returns without effect while matching runs or is done. A
		/// user call (false) starts only when CreateOnMatch is set, while StartTarget passes true
		/// so matching always runs ahead of the target workers. It queues IMPORT_THREAD_COUNT
		/// workers that run MatchOnPool.
		/// </summary>
		private void StartMatching(bool autostartFromTarget)
		{
			ThreadSync.Enter(_matchTasks);
			try
			{
				bool s = _matchRunning;
				if (s || _matchDone)
					return;
				if (!_advancedGeocodeSettings.CreateOnMatch && !autostartFromTarget)
					return;

				InitMatch();

                WaitCallback workItem = obj => MatchOnPool();
				for (int i = 0; i < IMPORT_THREAD_COUNT; i++)
				{
					ulong taskId = PrioritizableThreadPool.QueueUserWorkItem(workItem, null);
					_matchTasks.Add(taskId);
					// taskId is declared inside the loop, so each removal callback captures its
					// own id and passes it to EndMatchOnPool.
					PrioritizableThreadPool.RegisterRemovalCallback(taskId, () => EndMatchOnPool(taskId));
				}
			}
			finally
			{
				ThreadSync.Exit(_matchTasks);
			}
		}

		/// <summary>
		/// Sets the cancel flag first so that workers stop. It resets the target before the
		/// matching state, then joins the matching workers one by one.
		/// </summary>
		public void ResetMatching()
		{
			_matchCancelling = true;
			ResetTarget();
			ThreadSync.Enter(_matchTasks);
			try
			{
				// The loop removes no ids itself. It ends only as ids leave _matchTasks through
				// the removal callbacks registered in StartMatching, and the lock is released
				// around the pulse and Join so it is not held while waiting on a worker.
				while (_matchTasks.Count > 0)
				{
					ulong taskId = _matchTasks[_matchTasks.Count - 1];
					ThreadSync.Exit(_matchTasks);
					try
					{
						ThreadSync.Enter(_sourceMatchSync);
						try
						{
							// Wakes every worker blocked on _sourceMatchSync so that it can notice
							// _matchCancelling and return.
							ThreadSync.PulseAll(_sourceMatchSync);
						}
						finally
						{
							ThreadSync.Exit(_sourceMatchSync);
						}
						PrioritizableThreadPool.Join(taskId);
					}
					finally
					{
						ThreadSync.Enter(_matchTasks);
					}
				}
			}
			finally
			{
				ThreadSync.Exit(_matchTasks);
			}
			_matchCancelling = false;
			_matchWritten = 0;
			_sourceRead = 0;

			if (_importErrors != null)
			{
				_importErrors.Dispose();
				_importErrors = null;
			}

			DisposeMatchers();

			if (_matchings != null)
			{
				_matchings.Dispose();
				_matchings = null;
			}

			_matchDone = false;
			// Only the match counters are zeroed; the source and target counts stay as they are.
			_counts.ActiveMatchErrors = _counts.CorrectedMatchErrors = _counts.MatchedPerfectly = _counts.MatchedWithAutomaticCorrection = _counts.SkippedOnMatch = _counts.TotalMatches = 0;
		}

		/// <summary>
		/// Disposes each matcher that exists and sets its field to null, so a second call does
		/// nothing.
		/// </summary>
		private void DisposeMatchers()
		{
			if (_firstMatcher != null)
			{
				_firstMatcher.Dispose();
				_firstMatcher = null;
			}
			if (_secondMatcher != null)
			{
				_secondMatcher.Dispose();
				_secondMatcher = null;
			}
			if (_updateGcMatcher != null)
			{
				_updateGcMatcher.Dispose();
				_updateGcMatcher = null;
			}
			if (_reverseMatcher != null)
			{
				_reverseMatcher.Dispose();
				_reverseMatcher = null;
			}
			if (_proportionateMatcher != null)
			{
				_proportionateMatcher.Dispose();
				_proportionateMatcher = null;
			}
		}

		/// <summary>
		/// Under the _targetTasks lock, returns while the target runs or is done. Otherwise it
		/// opens the target layer once and starts matching, then queues IMPORT_THREAD_COUNT workers
		/// running TargetOnPool.
		/// </summary>
		public void StartTarget()
		{
			ThreadSync.Enter(_targetTasks);
			try
			{
				bool s = _targetRunning;
				if (s || _targetDone)
					return;

				// _targetLayerOpen pairs this OpenOnce with the single CloseOnce in ResetTarget or
				// WriteResult.
				if (!_targetLayerOpen)
				{
					_targetLayer.OpenOnce();
					_targetLayerOpen = true;
				}

				// Passing true skips the CreateOnMatch check, so the target workers always have
				// matching running beneath them.
				StartMatching(true);

				InitTarget();

				WaitCallback workItem = obj => TargetOnPool();
				for (int i = 0; i < IMPORT_THREAD_COUNT; i++)
				{
					ulong taskId = PrioritizableThreadPool.QueueUserWorkItem(workItem, null);
					_targetTasks.Add(taskId);
					PrioritizableThreadPool.RegisterRemovalCallback(taskId, () => EndTargetOnPool(taskId));
				}
			}
			finally
			{
				ThreadSync.Exit(_targetTasks);
			}
		}

		/// <summary>
		/// Stops the target workers and discards every target result: the result cache project, the
		/// position tree, the result data sets and the target counters. Matching results are kept,
		/// so the target stage can be run again from them.
		/// </summary>
		public void ResetTarget()
		{
			_targetCancelling = true;
			ThreadSync.Enter(_targetTasks);
			try
			{
				while (_targetTasks.Count > 0)
				{
					ulong taskId = _targetTasks[_targetTasks.Count - 1];
					ThreadSync.Exit(_targetTasks);
					try
					{
						// A worker still queued is taken off the pool's queue: Join returns at
						// once for it, and it would start later inside the next target run.
						PrioritizableThreadPool.CancelUserWorkItem(taskId);
						ThreadSync.Enter(_matchTargetSync);
						try
						{
							// Wakes target workers waiting on _matchTargetSync for more matches so
							// that they see _targetCancelling.
							ThreadSync.PulseAll(_matchTargetSync);
						}
						finally
						{
							ThreadSync.Exit(_matchTargetSync);
						}
						PrioritizableThreadPool.Join(taskId);
					}
					finally
					{
						ThreadSync.Enter(_targetTasks);
					}
					_targetTasks.Remove(taskId);
				}
			}
			finally
			{
				ThreadSync.Exit(_targetTasks);
			}
			_targetRunning = false;
			_targetDone = false;
			_targetCancelling = false;
			_matchRead = 0;

			if (_targetLayerOpen)
			{
				_targetLayer.CloseOnce();
				_targetLayerOpen = false;
			}

			if (_resultDataProjectId >= 0)
				_cacheManager.CloseProject(_resultDataProjectId);
			_resultDataProjectId = -1;
			if (_resultDataPositions != null)
				_resultDataPositions.Dispose();
			_resultDataPositions = null;

			if (_resultDataSet != null)
				_resultDataSet.Dispose();
			_resultDataSet = null;

			if (_resultBackgroundDataSet != null)
			{
				_resultBackgroundDataSet.Dispose();
				_resultBackgroundDataSet = null;
				// _resultDataStore is only set to null here and is not disposed on its own.
				_resultDataStore = null;
			}

			_targetDone = false;
			_counts.ActiveTargetErrors = _counts.CorrectedTargetErrors = _counts.TargetedCorrectly = _counts.TargetRowsChanged = _counts.TargetRowsCreated = _counts.TargetRowsDeleted = _counts.TotalTargeted = 0;
		}

		public bool ImportInProgress
		{
			get { return _matchRunning || _targetRunning; }
		}

		public void WriteResult()
		{
			WriteResult(_targetLayer.Project);
		}

		/// <summary>
		/// Starts the target stage if needed, then blocks until Done. While it blocks, each
		/// ResultReady event pulses _matchTargetSync so that target workers waiting for matches go
		/// on. After that it prepares the columns, writes the changed rows, deletes unmatched
		/// objects, inserts new rows and sets the decimal places, all in one transaction.
		/// </summary>
		public void WriteResult(IProject targetProject)
		{
			WriteResultContext context = new WriteResultContext();
			context.Importer = this;

			if (!_targetDone && !_targetRunning)
				StartTarget();

			EventHandler pulseTarget = (sender, e) =>
			{
				ThreadSync.Enter(_matchTargetSync);
				try
				{
					ThreadSync.PulseAll(_matchTargetSync);
				}
				finally
				{
					ThreadSync.Exit(_matchTargetSync);
				}
			};
			ResultReady += pulseTarget;
			ThreadSync.Enter(this);
			try
			{
				// Wait releases the monitor on this while it sleeps, and the loop checks Done
				// again after every wakeup.
				while (!Done)
					ThreadSync.Wait(this);
			}
			finally
			{
				ThreadSync.Exit(this);
			}
			// The handler is removed, so later ResultReady events no longer pulse the target
			// workers.
			ResultReady -= pulseTarget;
			// A source that failed while being read leaves only part of its rows; nothing is written.
			if (_sourceError != null)
				throw new Exception(_sourceError.Message, _sourceError);

			DisposeMatchers();

			if (_targetLayerOpen)
			{
				_targetLayer.CloseOnce();
				_targetLayerOpen = false;
			}

			Layer layer = _targetLayer;
			bool duplicated = false;
			// For another project the layer is copied under a free name. For example, if "Shops"
			// and "Shops (1)" exist, the loop stops at suffix 2 and the copy is named "Shops (2)".
			if (_targetLayer.Project != targetProject)
			{
				string layerName = layer.Name;
				int suffix = 0;
				while (targetProject.Layers.GetByName(layerName) != null)
				{
					suffix++;
					layerName = layer.Name + " (" + suffix + ")";
				}
				layer = (Layer)layer.DuplicateToProject(targetProject);
				if (suffix > 0)
					layer.Name = layerName;
				duplicated = true;
			}

			context.Transaction = layer.StartAndGetTransaction("TA_DataImport");
			try
			{
				try
				{
					context.ResultColumns = new Column[_targetColumns.Length];
					context.ColumnIsOwner = new bool[_targetColumns.Length];
					// The step total is the number of created, changed and deleted rows.
					Progress progress = new Progress("Progress_WriteImportResult", 0, _counts.TargetRowsCreated + _counts.TargetRowsChanged + _counts.TargetRowsDeleted, 0);
					context.ProgressParam = _backend.CreateProgress(progress);
					context.ProgressParam.FireStart();
					try
					{
						context.AggregationStatus = null;
						for (int i = 0; i < _targetColumns.Length; i++)
						{
							TargetColumnConfiguration config = _targetColumns[i];
							if (config.TargetColumn != null)
							{
								// A copied layer has its own column objects, so the configured
								// column is looked up by its ID in the copy.
								if (duplicated)
									context.ResultColumns[i] = (Column)layer.GetColumnByID(config.TargetColumn.ColumnID);
								else
									context.ResultColumns[i] = (Column)RefreshColumn(config.TargetColumn);

								Column existing = context.ResultColumns[i];
								// The else-if chain undoes at most one of aggregation, formula or
								// link per column, checked in that order.
								if (existing.IsAggregatedFromBelow)
									existing.AggregationMode = ColumnAggregationMode.NoAggregation;
								else if (existing.UseFormula)
									existing.UseFormula = false;
								else if (existing.IsLinkedIn)
									existing.Unlink();

								// A string column is widened to the longest imported string and is
								// never narrowed.
								if (_targetSchema[i].Type == ColumnType.String && _maxStringLengths[i] > existing.Length)
									existing.Length = _maxStringLengths[i];

								if (config.ClearBeforeImport)
									existing.Clear();
							}
							else
							{
								Column added = (Column)layer.AddColumn(layer.ColumnCount, _targetSchema[i].Name, _targetSchema[i].Type, _maxStringLengths[i]);
								context.ResultColumns[i] = added;
								// Non-double columns and doubles with fixed decimals get
								// Max(Decimals, 0) here. A double with Decimals -1 gets its
								// decimal places after the rows are written.
								if (_targetSchema[i].Decimals != -1 || added.Type != ColumnType.Double)
									added.DecimalPlaces = Math.Max(_targetSchema[i].Decimals, 0);
								// A negative source index is kept in the column metadata as an
								// invariant string, for example "-2".
								if (config.SourceColumnIndex < 0)
									added.Metadata.Add("ColumnSpecialImport", config.SourceColumnIndex.ToString(CultureInfo.InvariantCulture));
								config.TargetColumn = added;
								config.TargetColumnName = added.Name;
								// The updated configuration is stored back into the array, so
								// UseAutoIncrementKeys and later writes see the new column.
								_targetColumns[i] = config;
							}

							Column resultColumn = context.ResultColumns[i];
							context.ColumnIsOwner[i] = resultColumn.IsOwnerColumn || resultColumn.IsAlternativeOwnerColumn;
							// Aggregation starts once, at the first owner column. It is told rows
							// will be created only if some were created and unmatched objects are
							// kept, or CreateOnMatch is set, or the mode is append.
							if (context.ColumnIsOwner[i] && context.AggregationStatus == null)
							{
								bool createsRows = _counts.TargetRowsCreated > 0;
								context.AggregationStatus = layer.StartMultiAggregation(createsRows && (!_advancedGeocodeSettings.DeleteUnmatchedObjects || _advancedGeocodeSettings.CreateOnMatch || _importMode == DataImportMode.AppendNewObjects));
							}
						}

						// If no owner column started aggregation, point layers with cells still
						// aggregate when rows are created or deleted, or when positions are
						// updated without creating on match.
						if (context.AggregationStatus == null
							&& (_counts.TargetRowsCreated > 0 || _counts.TargetRowsDeleted > 0 || !_advancedGeocodeSettings.CreateOnMatch && _advancedGeocodeSettings.UpdatePosition)
							&& _targetLayer.Type == LayerType.Point && _targetLayer.IsPointLayerWithCells_Impl)
						{
							context.AggregationStatus = layer.StartMultiAggregation(true);
						}

						context.NewGeoSize = 0;
						// Sums the geodata size that the result rows will add, so that
						// AllocationHint can reserve objects and geodata in one step.
						_resultDataPositions.ForEach(context.AddNewGeoSize);
						layer.AllocationHint(layer.PhysicalObjectCount_Impl + _newObjectCount, layer.ColumnCount, layer.GeodataBlockSize + context.NewGeoSize, -1);

						foreach (Column column in context.ResultColumns)
							column.StoreAllReservedForUndo(context.Transaction);

						context.MaxImportedValues = new double[_targetColumns.Length];
						context.HasDecimals = new bool[_targetColumns.Length];
						context.ProgressIndex = 0;
						// It stays -1 while existing rows are written, and is set to
						// GeodataBlockEnd only before the inserts.
						context.InternalInsertOffset = -1;
						context.OriginalObjectCount = layer.ObjectCount;
						context.NextAutoIncrementKey = 1;
						context.NextInsertIndex = -1;
						_resultDataPositions.ForEach(context.WriteResultRow);

						// Unmatched objects are deleted only in a non-append mode without
						// CreateOnMatch. Aggregation is finished before the deletion and restarted
						// after it.
						if (_advancedGeocodeSettings.DeleteUnmatchedObjects && !_advancedGeocodeSettings.CreateOnMatch && _importMode != DataImportMode.AppendNewObjects)
						{
							if (context.AggregationStatus != null)
								layer.FinishMultiAggregation(context.AggregationStatus);

							List<int> unmatched = new List<int>();
							for (int index = 0; index < layer.PhysicalObjectCount_Impl; index++)
							{
								if (layer.IsDeletedOrGrouped_Impl(index))
									continue;
								// An object counts as matched when its sorted index is a key of
								// _resultDataPositions, so the unsorted physical index is
								// converted first.
								int sortedIndex = layer.UnsortedIndexToSortedIndex_Impl(index);
								if (!_resultDataPositions.ContainsKey(sortedIndex))
								{
									context.ProgressParam.FireStep(context.ProgressIndex++);
									unmatched.Add(index);
								}
							}
							if (unmatched.Count > 0)
							{
								// The counter is replaced by the number of objects actually
								// deleted.
								_counts.TargetRowsDeleted = unmatched.Count;
								layer.DeleteGeoObjects_Unsorted_Impl(unmatched.ToArray(), context.Transaction, true);
							}

							if (context.AggregationStatus != null)
								context.AggregationStatus = layer.StartMultiAggregation(_counts.TargetRowsCreated > 0);
						}

						context.InternalInsertOffset = layer.GeodataBlockEnd;
						context.ExistingKeys = null;
						context.AutoIdColumn = null;
						// With auto-increment keys, every existing ID that parses as a nonzero
						// uint is recorded so it is not handed out again. For example "17" is
						// kept, while "0" and "abc" are ignored.
						if (UseAutoIncrementKeys())
						{
							context.AutoIdColumn = layer.IDColumn as Column;
							context.ExistingKeys = new Dictionary<uint, bool>();
							bool truncated;
							object[] idValues = context.AutoIdColumn.GetDistinctValues(layer.ObjectCount, out truncated, (IMapLayer)null, false);
							foreach (object idValue in idValues)
							{
								uint key;
								if (uint.TryParse(idValue.ToString(), out key) && key != 0)
									context.ExistingKeys[key] = true;
							}
						}

						// New objects are inserted after the last physical object, and this index
						// is taken after any deletions.
						context.NextInsertIndex = layer.PhysicalObjectCount_Impl;
						_targetedSourceIndices.ForEach(context.InsertTargetedSource);

						if (context.AggregationStatus != null)
							layer.FinishMultiAggregation(context.AggregationStatus);

						// Doubles without fixed decimals get 0 places if no imported value had a
						// fraction. Otherwise the largest value is multiplied by 10 until it
						// reaches 10, at most 15 times, with 2 places as the minimum. For example,
						// 0.004 needs 4 steps and gets 4 places, while 123.5 gets 2.
						for (int col = 0; col < context.ResultColumns.Length; col++)
						{
							if (_targetSchema[col].Decimals != -1 || context.ResultColumns[col].Type != ColumnType.Double)
								continue;

							if (!context.HasDecimals[col])
							{
								context.ResultColumns[col].DecimalPlaces = 0;
							}
							else
							{
								int decimals = 0;
								if (context.MaxImportedValues[col] > 0)
								{
									while (context.MaxImportedValues[col] < 10 && decimals < 15)
									{
										context.MaxImportedValues[col] *= 10;
										decimals++;
									}
								}
								context.ResultColumns[col].DecimalPlaces = Math.Max(decimals, 2);
							}
						}
					}
					finally
					{
						context.ProgressParam.FireReset();
					}
					// After a copy, the importer targets the copied layer, so a later
					// WriteResult() writes into that layer's project.
					_targetLayer = layer;
				}
				catch
				{
					// On any failure the transaction is rolled back and the exception is rethrown.
					layer.RollbackTransaction();
					throw;
				}
			}
			finally
			{
				layer.CommitTransaction();
			}
		}

		/// <summary>
		/// Keys are generated only when the option is on, the mode is not AppendNewObjects, and no
		/// target column writes into the layer's ID column, since the source would then supply the
		/// IDs.
		/// </summary>
		private bool UseAutoIncrementKeys()
		{
			if (!_createAutoIncrementKey)
				return false;
			if (_importMode == DataImportMode.AppendNewObjects)
				return false;

			int idColumnId = _targetLayer.IDColumn.ColumnID;
			foreach (TargetColumnConfiguration config in _targetColumns)
			{
				if (config.TargetColumn != null && config.TargetColumn.ColumnID == idColumnId)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Reacts only to events from the current source. It discards all cached and derived data
		/// and then raises SourcePreviewChanged.
		/// </summary>
		private void ResetSource(object sender, EventArgs e)
		{
			if (sender != _source)
				return;

			ResetSource_CancelRead();
			ResetSource_SendEvent();
		}

		/// <summary>
		/// _sourceCancelled is set before the reset and join so that the read task stops. It is
		/// cleared only after the join, so the next read does not start out cancelled.
		/// </summary>
		private void ResetSource_CancelRead()
		{
			_sourceCancelled = true;
			// Matching (and with it the target) is reset before the source cache is closed,
			// because those workers read from it.
			ResetMatching();
			PrioritizableThreadPool.Join(_sourceReadTask);

			if (_sourceDataProjectId >= 0)
				_cacheManager.CloseProject(_sourceDataProjectId);
			_sourceDataProjectId = -1;
			if (_sourceDataPositions != null)
				_sourceDataPositions.Dispose();
			_sourceDataPositions = null;

			_sourceRead = _sourceWritten = 0;
			_sourceWritePosition = 0;
			_counts.ReadFromSource = 0;
			_sourceCancelled = false;
		}

		private void ResetSource_SendEvent()
		{
			if (SourcePreviewChanged != null)
				SourcePreviewChanged(this, EventArgs.Empty);
		}

		// state shared by the callbacks that write the import result into the target layer
		private sealed partial class WriteResultContext
		{
			public DataImporter Importer;
			public Transaction Transaction;
			public Column[] ResultColumns;
			public bool[] ColumnIsOwner;
			public EventProgressParam ProgressParam;
			public object AggregationStatus;
			public long NewGeoSize;
			public double[] MaxImportedValues;
			public bool[] HasDecimals;
			/// <summary>
			/// Step counter passed to FireStep while rows are written and unmatched objects are
			/// found.
			/// </summary>
			public int ProgressIndex;
			/// <summary>
			/// -1 while existing rows are written; set to the layer's GeodataBlockEnd before new
			/// objects are inserted.
			/// </summary>
			public long InternalInsertOffset;
			public int OriginalObjectCount;
			/// <summary>
			/// Starts at 1 and is used only when UseAutoIncrementKeys returns true.
			/// </summary>
			public uint NextAutoIncrementKey;
			/// <summary>
			/// -1 until the inserts begin, then the physical object count of the layer.
			/// </summary>
			public int NextInsertIndex;
			/// <summary>
			/// Stays null unless auto-increment keys are used; it then holds every nonzero numeric
			/// ID already in the layer.
			/// </summary>
			public Dictionary<uint, bool> ExistingKeys;
			public Column AutoIdColumn;
		}
	}
}
