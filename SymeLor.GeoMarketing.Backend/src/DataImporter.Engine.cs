using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Threading;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
	// The match and target stages of the import: StartMatching queues MatchOnPool workers that
	// match the cached source rows and store one match record per hit, StartTarget queues
	// TargetOnPool workers that turn those match records into cached result rows, and
	// WriteResult hands the result rows to the WriteResultContext callbacks below.
	internal partial class DataImporter : IDataImporter, IDisposable
	{
		#region Matching

		// Prepares the match stage: error list, match cache, geocoding cache and the matchers
		// built from the match configuration. Called by StartMatching while it holds _matchTasks.
		private void InitMatch()
		{
			InitSource();

			if (_importErrors == null)
				_importErrors = new ErrorList(this);

			if (_matchDataProjectId < 0)
				_matchDataProjectId = _cacheManager.CreateTempProject();
			_matchWritten = 0;
			_sourceRead = 0;
			_lastInsertIndex = 0;

			if (_matchings != null)
				_matchings.Dispose();
			// one source row may match several target objects, so the source index repeats
			_matchings = new CachedBTree<int, int>(_cacheManager, true);

			if (_gcDataProjectId < 0)
				_gcDataProjectId = _cacheManager.CreateTempProject();
			_gcDataWritePosition = 0;
			if (_gcDataPositions != null)
				_gcDataPositions.Dispose();
			_gcDataPositions = new CachedBTree<int, long>(_cacheManager, false);

			DisposeMatchers();
			_firstIndexPerc = 0;
			_secondIndexPerc = double.NaN;
			CreateMatchers();

			// A match record holds source and target index, then either one point, two points
			// (both matchers) or the source fraction and transfer value of a proportionate match.
			if (_proportionateMatcher != null || (IsPositionImport && _importMode == DataImportMode.Both))
				_matchSize = 24;
			else
				_matchSize = 16;

			_matchDone = false;
			_matchRunning = true;
		}

		// Builds the matchers from the first and second match configuration.
		private void CreateMatchers()
		{
			switch (_firstMatchConfig.MatchMode)
			{
				case ImportPositionMode.Transfer:
				case ImportPositionMode.AssignedDataTransfer:
				case ImportPositionMode.EnclosingAreaColumn:
					_proportionateMatcher = new AreaProportionateMatcher(this);
					return;
				case ImportPositionMode.KeyPointObject:
					_proportionateMatcher = new StreetProportionateMatcher(ToLayers(_firstMatchConfig.TransferLayers), this);
					return;
				case ImportPositionMode.KeyPointLocation:
				case ImportPositionMode.PointToBestArea:
					_reverseMatcher = new NearestLocationMatcher(this, _firstMatchConfig.MaxLocationDistance);
					return;
			}

			_firstMatcher = CreateMatcher(_firstMatchConfig);
			_firstMatcher.InitUpdateGC();

			if (_secondMatchConfig.HasValue)
			{
				_secondMatcher = CreateMatcher(_secondMatchConfig.Value);
				_secondMatcher.InitUpdateGC();
			}

			// When matched objects are updated instead of created, the target columns marked as
			// geocode match keys find the existing object of a source row.
			if (IsPositionImport && !_advancedGeocodeSettings.CreateOnMatch)
			{
				List<MatchColumnConfiguration> keys = new List<MatchColumnConfiguration>();
				foreach (TargetColumnConfiguration tcc in _targetColumns)
				{
					if (!tcc.UpdateGeocodeMatch || tcc.TargetColumn == null || tcc.SourceColumnIndex < 0)
						continue;
					MatchColumnConfiguration key = new MatchColumnConfiguration();
					key.LayerColumn = tcc.TargetColumn;
					key.SourceColumnIndex = tcc.SourceColumnIndex;
					key.CompareAsText = true;
					key.MatchType = ImportMatchType.Exact;
					key.TrimmedCharacters = 0;
					key.UseAdditionalMatchings = false;
					keys.Add(key);
				}
				if (keys.Count > 0)
				{
					keys.Sort((a, b) => a.SourceColumnIndex.CompareTo(b.SourceColumnIndex));
					_updateGcMatcher = new ColumnMatcher(keys.ToArray(), false, this);
				}
			}
		}

		private IMatcher CreateMatcher(MatchConfiguration config)
		{
			switch (config.MatchMode)
			{
				case ImportPositionMode.Coordinates:
				case ImportPositionMode.LatLon:
				case ImportPositionMode.LonLat:
				case ImportPositionMode.LatitudeLongitude:
				case ImportPositionMode.LongitudeLatitude:
				case ImportPositionMode.Spherical:
				case ImportPositionMode.KeyPointCoordinates:
					return new LatLongMatcher(config.SourceLatitudeColumnIndex, config.SourceLongitudeColumnIndex, this);
				case ImportPositionMode.IP:
				case ImportPositionMode.IPGeocode:
					return new IPMatcher(config.IPGeocoders, config.SourceIPColumnIndex, this);
				case ImportPositionMode.Geocode:
				case ImportPositionMode.GeocodingResult:
				case ImportPositionMode.Address:
				case ImportPositionMode.AddressQuality:
				case ImportPositionMode.FullAddress:
				case ImportPositionMode.PlzCityStreet:
				case ImportPositionMode.CityStreet:
					return new AddressMatcher(config.Geocoders, config.SourcePostcodeColumnIndex, config.SourceCityColumnIndex,
						config.SourceStreetColumnIndex, this, config.MinimumCityQuality, config.MinimumStreetQuality);
				case ImportPositionMode.SourceGeometry:
				case ImportPositionMode.WKT_InternalTable:
				case ImportPositionMode.ContainingAreaObject:
					return new SourceGeometryMatcher(this);
				case ImportPositionMode.ParentColumn:
				case ImportPositionMode.Assignables:
					return new HierarchyMatcher(this);
				default:
					// column matching; ConvexityCenter places the row on a point inside the matched
					// object instead of its centroid
					return new ColumnMatcher(config.MatchColumns, config.MatchMode == ImportPositionMode.ConvexityCenter, this);
			}
		}

		private static Layer[] ToLayers(ILayer[] layers)
		{
			if (layers == null)
				return new Layer[0];
			return Array.ConvertAll(layers, l => (Layer)l);
		}

		// Imports that place objects (geocoding, coordinates, source geometry) take the position
		// from the matchers; all other imports look for the target objects of a row.
		private bool IsPositionImport
		{
			get
			{
				switch (_importMode)
				{
					case DataImportMode.GeocodingOnly:
					case DataImportMode.LinePosition:
					case DataImportMode.PointList:
					case DataImportMode.PointLocations:
					case DataImportMode.PointPosition:
						return true;
					default:
						return false;
				}
			}
		}

		// Runs on the pool: takes the next source row, waiting for the source reader when needed,
		// until the source is exhausted or matching is reset.
		private void MatchOnPool()
		{
			try
			{
				if (_reverseMatcher != null)
				{
					MatchTargetsOnPool();
					return;
				}

				while (true)
				{
					int srcIndex;
					object[] record;
					Point[][] geometry;
					ThreadSync.Enter(_sourceMatchSync);
					try
					{
						while (!_matchCancelling && _sourceRead >= _sourceWritten && !_sourceComplete)
							ThreadSync.Wait(_sourceMatchSync);
						if (_matchCancelling || _sourceRead >= _sourceWritten)
							return;
						srcIndex = _sourceRead++;
						record = GetCachedRecord(srcIndex, out geometry);
					}
					finally
					{
						ThreadSync.Exit(_sourceMatchSync);
					}

					bool useFirst = false;
					// The matchers read the target layer's index maps, which takes a transaction
					// on this thread.
					MatchResult result;
					_targetLayer.StartTransaction(null);
					try { result = Match(srcIndex, record, geometry, null, ref useFirst); }
					finally { _targetLayer.CommitTransaction(); }
					CountMatchResult(result, useFirst);
				}
			}
			finally
			{
				EndMatchOnPool(PrioritizableThreadPool.MyID);
			}
		}

		// A reverse matcher is asked once per target object for the source rows it takes.
		private void MatchTargetsOnPool()
		{
			int targetCount = _targetLayer.LogicalObjectCount_Impl;
			while (!_matchCancelling)
			{
				int targetIndex = Interlocked.Increment(ref _sourceRead) - 1;
				if (targetIndex >= targetCount)
					return;

				// The reverse matcher reads the target layer's index maps, which takes a
				// transaction on this thread.
				_targetLayer.StartTransaction(null);
				try
				{
					foreach (KeyValuePair<int, bool> source in _reverseMatcher.GetSourceIndices(targetIndex))
					{
						StoreMatch(source.Key, targetIndex, TargetGeometryMarker());
						CountMatchResult(MatchResult.Matched, source.Value);
					}
				}
				finally { _targetLayer.CommitTransaction(); }
			}
		}

		private void CountMatchResult(MatchResult result, bool useFirst)
		{
			switch (result)
			{
				case MatchResult.Matched:
					if (useFirst)
						Interlocked.Increment(ref _counts.MatchedWithAutomaticCorrection);
					else
						Interlocked.Increment(ref _counts.MatchedPerfectly);
					break;
				case MatchResult.Error:
					Interlocked.Increment(ref _counts.ActiveMatchErrors);
					break;
				case MatchResult.Skipped:
					Interlocked.Increment(ref _counts.SkippedOnMatch);
					break;
			}
		}

		// Called by each match worker when it ends and, for a worker removed from the queue before
		// it ran, by the pool. The last one ends the match stage.
		private void EndMatchOnPool(ulong taskId)
		{
			bool finished = false;
			ThreadSync.Enter(_matchTasks);
			try
			{
				if (_matchTasks.Remove(taskId) && _matchTasks.Count == 0 && _matchRunning)
				{
					if (!_matchCancelling)
						_matchDone = true;
					_matchRunning = false;
					finished = true;
				}
			}
			finally
			{
				ThreadSync.Exit(_matchTasks);
			}

			if (finished)
			{
				// target workers waiting for more matchings see the end of matching
				ThreadSync.Enter(_matchTargetSync);
				try
				{
					ThreadSync.PulseAll(_matchTargetSync);
				}
				finally
				{
					ThreadSync.Exit(_matchTargetSync);
				}
			}
		}

		private MatchResult Match(int srcIndex, object[] record, Point[][] geometry, ImportMatchType? matchTypeOverride, ref bool useFirst)
		{
			return Match(srcIndex, record, geometry, null, null, null, null, matchTypeOverride, ref useFirst);
		}

		// Matches one source row and stores a match record for each target it goes to. useFirst
		// tells that the match needed an automatic choice: a corrected value or the first of
		// several candidates. Geocode results given by the caller are used instead of geocoding.
		private MatchResult Match(int srcIndex, object[] record, Point[][] geometry,
			GeocodeResult? gcr1, Geocoder.Geocoder gc1, GeocodeResult? gcr2, Geocoder.Geocoder gc2,
			ImportMatchType? matchTypeOverride, ref bool useFirst)
		{
			// rows beyond the error table have no corrected record; they keep the source values
			if (record == null)
				record = GetRecordWithoutGeometry(srcIndex);
			if (record == null)
				return MatchResult.Error;

			if (_proportionateMatcher != null)
			{
				bool anyMatch = false;
				foreach (ProportionateMatch pm in _proportionateMatcher.GetTargetIndices(srcIndex, geometry))
				{
					StoreProportionalMatch(srcIndex, pm.TargetIndex, pm.SourceFraction, pm.TargetAbsoluteValue);
					anyMatch = true;
				}
				return anyMatch ? MatchResult.Matched : MatchResult.Skipped;
			}

			if (_firstMatcher == null)
				return MatchResult.Error;

			if (IsPositionImport)
			{
				int targetIndex = -1;
				if (_updateGcMatcher != null)
				{
					foreach (KeyValuePair<int, bool> existing in _updateGcMatcher.GetTargetIndices(srcIndex, record, null))
					{
						targetIndex = existing.Key;
						break;
					}
				}
				// without an existing object the row creates one, unless new objects are not wanted
				if (targetIndex < 0 && !_advancedGeocodeSettings.CreateNewObjects)
					return MatchResult.Skipped;

				bool autoCorrected = false;
				Point[][] position = GetGcPosition(srcIndex, targetIndex, record, geometry, ref gcr1, ref gc1, ref gcr2, ref gc2, matchTypeOverride, ref autoCorrected);
				if (position == null)
				{
					// a geocoding that succeeded is kept with the error line, so the correction
					// can show and reuse it
					if (gcr1 != null && gc1 != null)
						_importErrors.SetGCResult(srcIndex, 1, new KeyValuePair<Geocoder.Geocoder, GeocodeResult>(gc1, gcr1.Value));
					if (gcr2 != null && gc2 != null)
						_importErrors.SetGCResult(srcIndex, 2, new KeyValuePair<Geocoder.Geocoder, GeocodeResult>(gc2, gcr2.Value));
					return MatchResult.Error;
				}

				if (targetIndex < 0)
					targetIndex = _targetLayer.LogicalObjectCount_Impl + Interlocked.Increment(ref _lastInsertIndex) - 1;

				StoreGcResults(srcIndex, position[0], gcr1, gc1, gcr2, gc2);
				StoreMatch(srcIndex, targetIndex, position);
				useFirst = autoCorrected;
				return MatchResult.Matched;
			}

			bool matched = false;
			foreach (KeyValuePair<int, bool> target in _firstMatcher.GetTargetIndices(srcIndex, record, matchTypeOverride))
			{
				if (matched && !DoAllowMultiMatch)
				{
					useFirst = true;
					break;
				}
				if (target.Value)
					useFirst = true;
				StoreMatch(srcIndex, target.Key, TargetGeometryMarker());
				matched = true;
			}
			if (matched)
				return MatchResult.Matched;

			_firstMatcher.StoreMatchError(srcIndex, record);
			return MatchResult.Error;
		}

		// The int.MaxValue point tells that the position is the one of the existing target object.
		private static Point[][] TargetGeometryMarker()
		{
			return new Point[][] { new Point[] { new Point(int.MaxValue, int.MaxValue) } };
		}

		// Stores the geocode results of a matched row in the order GetGcResults reads them.
		private void StoreGcResults(int srcIndex, Point[] position, GeocodeResult? gcr1, Geocoder.Geocoder gc1, GeocodeResult? gcr2, Geocoder.Geocoder gc2)
		{
			long first = -1;
			if (_firstMatcher is AddressMatcher && !UseTargetGeometry(position, 0) && gcr1 != null && gc1 != null)
				first = WriteGcResult(gcr1.Value, gc1);
			if (_secondMatcher is AddressMatcher && !UseTargetGeometry(position, 1) && gcr2 != null && gc2 != null)
			{
				long second = WriteGcResult(gcr2.Value, gc2);
				if (first < 0)
					first = second;
			}
			if (first < 0)
				return;

			ThreadSync.Enter(_matchTargetSync);
			try
			{
				_gcDataPositions.Insert(srcIndex, first);
			}
			finally
			{
				ThreadSync.Exit(_matchTargetSync);
			}
		}

		// Reads the match record with the given ordinal number (see StoreMatch).
		private MatchDescription MatchAtIndex(int matchIndex)
		{
			ThreadSync.Enter(_matchTargetSync);
			try
			{
				long position = (long)matchIndex * _matchSize;
				MatchDescription match = new MatchDescription();
				match.SourceIndex = _cacheManager.ReadInt(_matchDataProjectId, position);
				match.TargetIndex = _cacheManager.ReadInt(_matchDataProjectId, position + 4);

				if (_proportionateMatcher != null)
				{
					match.SourceFraction = _cacheManager.ReadDouble(_matchDataProjectId, position + 8);
					match.TargetValue = _cacheManager.ReadDouble(_matchDataProjectId, position + 16);
					match.Geometry = null;
					return match;
				}

				// a plain match counts fully, with the same weight as any other
				match.SourceFraction = 1;
				match.TargetValue = 1;
				int pointCount = (_matchSize - 8) / 8;
				match.Geometry = new Point[pointCount];
				for (int i = 0; i < pointCount; i++)
				{
					long pointPosition = position + 8 + 8 * i;
					match.Geometry[i] = new Point(_cacheManager.ReadInt(_matchDataProjectId, pointPosition),
						_cacheManager.ReadInt(_matchDataProjectId, pointPosition + 4));
				}
				return match;
			}
			finally
			{
				ThreadSync.Exit(_matchTargetSync);
			}
		}

		#endregion

		#region Targeting

		// Prepares the target stage: target schema, result cache and result preview. Called by
		// StartTarget while it holds _targetTasks.
		private void InitTarget()
		{
			_targetSchema = new SourceColumnDescription[_targetColumns.Length];
			_maxStringLengths = new int[_targetColumns.Length];
			_sourceTargetTransfer = new PairOf<int>[_targetColumns.Length];
			_newColumnCount = 0;
			_newObjectCount = 0;
			_useCombinedTarget = _proportionateMatcher != null;
			_targetUsesGcResult = false;

			for (int i = 0; i < _targetColumns.Length; i++)
			{
				_targetColumns[i].TargetColumn = RefreshColumn(_targetColumns[i].TargetColumn);
				TargetColumnConfiguration config = _targetColumns[i];
				SourceColumnDescription scd = new SourceColumnDescription();
				scd.Index = i;
				int layerColumnIndex;
				if (config.TargetColumn != null)
				{
					scd.Name = config.TargetColumn.Name;
					scd.Type = config.TargetColumn.Type;
					scd.Decimals = config.TargetColumn.DecimalPlaces;
					scd.ID = config.TargetColumn.ColumnID;
					layerColumnIndex = _targetLayer.GetColumnIndex(config.TargetColumn.ColumnID);
				}
				else
				{
					scd.Name = config.TargetColumnName;
					if (config.SourceColumnIndex >= 0)
					{
						scd.Type = _sourceSchema[config.SourceColumnIndex].Type;
						scd.Decimals = _sourceSchema[config.SourceColumnIndex].Decimals;
					}
					else
					{
						scd.Type = GetSpecialColumnType(config.SourceColumnIndex);
						scd.Decimals = 0;
					}
					layerColumnIndex = _targetLayer.ColumnCount + _newColumnCount;
					_newColumnCount++;
				}
				if (config.SourceColumnIndex >= 0)
					scd.NumberFormat = _sourceSchema[config.SourceColumnIndex].NumberFormat;
				_targetSchema[i] = scd;
				_sourceTargetTransfer[i] = new PairOf<int>(config.SourceColumnIndex, layerColumnIndex);

				// several source rows may go into one target row, which has to combine them
				if (config.Action != ImportAction.Overwrite || config.SourceColumnIndex == -1)
					_useCombinedTarget = true;
				if (config.SourceColumnIndex <= -16 && config.SourceColumnIndex >= -40)
					_targetUsesGcResult = true;
			}

			_timestamp = DateTime.Now.ToString(CultureInfo.CurrentCulture);

			if (_resultDataProjectId < 0)
				_resultDataProjectId = _cacheManager.CreateTempProject();
			_resultWritePosition = 0;
			if (_resultDataPositions != null)
				_resultDataPositions.Dispose();
			_resultDataPositions = new CachedBTree<int, KeyValuePair<long, int>>(_cacheManager, false);
			if (_targetedSourceIndices != null)
				_targetedSourceIndices.Dispose();
			_targetedSourceIndices = new CachedBTree<int, int>(_cacheManager, true);

			// every existing object counts as deleted until a row matches it (see StoreTargetRecord)
			if (_advancedGeocodeSettings.DeleteUnmatchedObjects && !_advancedGeocodeSettings.CreateOnMatch && _importMode != DataImportMode.GeocodingOnly)
				_counts.TargetRowsDeleted = _targetLayer.LogicalObjectCount_Impl;

			// target errors of an earlier run are found again by this one; the error table has to
			// exist before lines can be dropped from it
			if (_importErrors != null && _importErrors.FullErrorCount > 0)
			{
				System.Data.DataSet errorSet = _importErrors.ErrorDataSet;
				_importErrors.ClearTargetErrors();
			}

			System.Data.DataSet resultSet = new System.Data.DataSet("ResultPreview");
			System.Data.DataTable table = resultSet.Tables.Add(_targetLayer.Name);
			for (int j = 0; j < _targetLayer.ColumnCount; j++)
			{
				IColumn column = _targetLayer.GetColumn(j);
				AddTableColumn(table, column.Name, ToNetType(column.Type));
			}
			for (int i = 0; i < _targetColumns.Length; i++)
			{
				if (_targetColumns[i].TargetColumn == null)
					AddTableColumn(table, _targetSchema[i].Name, ToNetType(_targetSchema[i].Type));
			}
			_resultDataSetPositions.Clear();
			_resultDataSet = resultSet;
			_resultBackgroundDataSet = new DataSetBackgroundStore(_backend);
			_resultDataStore = _resultBackgroundDataSet.AddTableStore(table, this);

			_matchRead = 0;
			_targetDone = false;
			_targetRunning = true;

			if (ResultPreviewChanged != null)
				ResultPreviewChanged(this, EventArgs.Empty);
		}

		// Type of a new column fed by a special source code (see GetSpecialSourceValue).
		private static ColumnType GetSpecialColumnType(int specialColumnCode)
		{
			switch (specialColumnCode)
			{
				case -1:
					return ColumnType.FloatingPoint;
				case -16:
				case -17:
				case -18:
				case -32:
				case -33:
				case -34:
					return ColumnType.Integer;
				default:
					return ColumnType.String;
			}
		}

		// Runs on the pool: takes the next match record, waiting while matching goes on, until all
		// matchings are targeted or targeting is reset.
		private void TargetOnPool()
		{
			try
			{
				while (true)
				{
					int matchIndex;
					ThreadSync.Enter(_matchTargetSync);
					try
					{
						while (!_targetCancelling && _matchRead >= _matchWritten && _matchRunning)
							ThreadSync.Wait(_matchTargetSync);
						if (_targetCancelling || _matchRead >= _matchWritten)
							return;
						matchIndex = _matchRead++;
					}
					finally
					{
						ThreadSync.Exit(_matchTargetSync);
					}

					MatchDescription match = MatchAtIndex(matchIndex);
					// rows with errors or corrections are targeted by Correct
					if (_importErrors != null && _importErrors.ActiveOrCorrected(match.SourceIndex))
						continue;

					// Targeting reads the target layer's index maps and values, which takes a
					// transaction on this thread.
					bool targeted;
					_targetLayer.StartTransaction(null);
					try { targeted = Target(match, GetRecordWithoutGeometry(match.SourceIndex)); }
					finally { _targetLayer.CommitTransaction(); }
					if (targeted)
						Interlocked.Increment(ref _counts.TargetedCorrectly);
					else
						Interlocked.Increment(ref _counts.ActiveTargetErrors);
				}
			}
			finally
			{
				EndTargetOnPool(PrioritizableThreadPool.MyID);
			}
		}

		// Called by each target worker when it ends and, for a worker removed from the queue
		// before it ran, by the pool. The last one ends the target stage and wakes WriteResult.
		private void EndTargetOnPool(ulong taskId)
		{
			bool finished = false;
			ThreadSync.Enter(_targetTasks);
			try
			{
				if (_targetTasks.Remove(taskId) && _targetTasks.Count == 0 && _targetRunning && !_targetCancelling)
				{
					_targetRunning = false;
					_targetDone = true;
					finished = true;
				}
			}
			finally
			{
				ThreadSync.Exit(_targetTasks);
			}

			if (finished)
			{
				ThreadSync.Enter(this);
				try
				{
					ThreadSync.PulseAll(this);
				}
				finally
				{
					ThreadSync.Exit(this);
				}

				if (ResultReady != null)
					ResultReady(this, EventArgs.Empty);
			}
		}

		// Writes the given (corrected) source row into every target row it is matched to; false
		// when a value does not convert to its target column.
		private bool Target(int sourceIndex, object[] record)
		{
			List<int> matchIndices;
			ThreadSync.Enter(_matchTargetSync);
			try
			{
				matchIndices = _matchings.SearchAll(sourceIndex);
			}
			finally
			{
				ThreadSync.Exit(_matchTargetSync);
			}

			if (record == null)
				record = GetRecordWithoutGeometry(sourceIndex);

			bool allOk = true;
			foreach (int matchIndex in matchIndices)
			{
				if (!Target(MatchAtIndex(matchIndex), record))
					allOk = false;
			}
			return allOk;
		}

		private bool Target(MatchDescription match, object[] record)
		{
			if (record == null)
				return false;

			// a new object has no values of its own yet (see GetSpecialSourceValue)
			bool isNew = match.TargetIndex < 0 || match.TargetIndex >= _targetLayer.LogicalObjectCount_Impl;
			object[] target = ConvertToTarget(match.SourceIndex, isNew ? -1 : match.TargetIndex, record, match.Geometry);
			if (target == null)
				return false;

			StoreTargetRecord(match.TargetIndex, match.SourceIndex, match.Geometry, target, match.SourceFraction, match.TargetValue);

			ThreadSync.Enter(_matchTargetSync);
			try
			{
				_targetedSourceIndices.Insert(match.SourceIndex, match.TargetIndex);
			}
			finally
			{
				ThreadSync.Exit(_matchTargetSync);
			}
			return true;
		}

		#endregion

		private sealed partial class WriteResultContext
		{
			// target rows already inserted as new objects
			public Dictionary<int, bool> InsertedTargets = new Dictionary<int, bool>();

			private bool IsNewTarget(int targetIndex)
			{
				return targetIndex < 0 || targetIndex >= OriginalObjectCount;
			}

			// Adds up the geodata size of the result rows that become new objects.
			public void AddNewGeoSize(int targetIndex, KeyValuePair<long, int> position)
			{
				if (targetIndex >= 0 && targetIndex < Importer._targetLayer.LogicalObjectCount_Impl)
					return;
				NewGeoSize += Importer.GetTargetGeometrySize(position.Key);
			}

			// Writes a result row into its existing object; new objects follow in source order
			// through InsertTargetedSource.
			public void WriteResultRow(int targetIndex, KeyValuePair<long, int> position)
			{
				if (IsNewTarget(targetIndex))
					return;

				ProgressParam.FireStep(ProgressIndex++);
				int unsortedIndex = 0;
				Importer.StoreToLayer(position.Key, targetIndex, ResultColumns, ColumnIsOwner, ref InternalInsertOffset,
					ref unsortedIndex, Transaction, AggregationStatus, AutoIdColumn, ref NextAutoIncrementKey, ExistingKeys,
					MaxImportedValues, HasDecimals);
			}

			// Inserts the new object of a targeted source row, once per result row.
			public void InsertTargetedSource(int sourceIndex, int targetIndex)
			{
				if (!IsNewTarget(targetIndex) || InsertedTargets.ContainsKey(targetIndex))
					return;

				bool found;
				KeyValuePair<long, int> position = Importer._resultDataPositions.Search(targetIndex, out found);
				if (!found)
					return;
				InsertedTargets[targetIndex] = true;

				ProgressParam.FireStep(ProgressIndex++);
				int unsortedIndex = NextInsertIndex;
				Importer.StoreToLayer(position.Key, -1, ResultColumns, ColumnIsOwner, ref InternalInsertOffset,
					ref unsortedIndex, Transaction, AggregationStatus, AutoIdColumn, ref NextAutoIncrementKey, ExistingKeys,
					MaxImportedValues, HasDecimals);
				NextInsertIndex = unsortedIndex + 1;
			}
		}
	}
}
