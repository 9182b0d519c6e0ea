using System;
using System.Collections.Generic;
using System.Data;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Shared;
using System.Collections;
using System.Drawing;
using System.Threading;
using SymeLor.GeoMarketing.Backend.Geocoder;
using SymeLor.GeoMarketing.Projections;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Supports the data matching and geocoding process.
	/// </summary>
	partial class DataImporter : IDataImporter, IDisposable
	{
    #region Backend classes: StreetProportionateMatcher

    /// <summary>
     /// Matches lines to street parts on a proportionate basis
     /// </summary>
    public partial class StreetProportionateMatcher : DataImporter.IProportionateMatcher, IDisposable
    {
      #region Private

      private IEnumerable<ProportionateMatch> YieldMatchesForPolyline(Point[][] geometry)
      {
        if (geometry == null)
          yield break;

        int totalBefore = 0;
        using (PointGeoIndex mergedPoints = new PointGeoIndex())
        {
          BoundingBox box = BoundingBox.CreateEmptyBoundingBox();
          foreach (Point[] part in geometry)
            box.Merge(new BoundingBox(part));
          // Only target objects whose boxes overlap the union of all the polyline's parts are
          // candidates.
          int[] indices = _importer._targetLayer.GetOverlappingUnsortedIndices_Impl(box);
          if (indices.Length == 0)
          { // do not continue while the target layer doesn't cover this area at all
            yield break;
          }

          foreach (Layer transferLayer in _transferLayers)
            foreach (Point pt in transferLayer.GetOverlappingCentroids_Impl(box))
            { // check whether the point is actually inside the polyline rather than just in the bounding box
              // Cancellation is checked inside every inner loop, so a long match stops within one
              // point check.
              if (_importer._matchCancelling)
                yield break;
              if (GeometryTools.PointInPolygon(pt, geometry))
              { // if yes, add it to the target bin
                ++totalBefore;
                mergedPoints.Add(pt);
              }
            }

          if (totalBefore == 0)
          { // do not continue while we found no points
            yield break;
          }

          foreach (int idx in indices)
          { // go through all targets' centroids...
            if (_importer._matchCancelling)
              yield break;
            BoundingBox bbox = _importer._targetLayer.GetGeoObjectBox_Unsorted_Impl(idx);
            Point[] points = mergedPoints.Query(bbox);
            if (points.Length > 0)
            { // and get the number of source rows inside their boundaries
              IGeoObject geoObj = _importer._targetLayer.GetGeoObject_Unsorted_Impl(idx);
              Point[][] polyline = geoObj.GetCoords();
              int absoluteValue = 0;
              foreach (Point pt in points)
              { // check whether the point is actually inside, not just in the bounding box
                if (_importer._matchCancelling)
                  yield break;
                if (GeometryTools.PointInPolygon(pt, polyline))
                  ++absoluteValue;
              }
              if (absoluteValue > 0)
              { // return them as a number of matches
                ProportionateMatch pm = new ProportionateMatch();
                // Targets are looked up by unsorted index, but each match reports the sorted
                // index.
                pm.TargetIndex = _importer._targetLayer.UnsortedIndexToSortedIndex_Impl(idx);
                pm.TargetAbsoluteValue = absoluteValue;
                // The share of this polyline's inside points that fall in this target. Example: 3
                // of 12 points gives 0.25. The fractions add up to less than 1 when some points
                // hit no target.
                pm.SourceFraction = 1.0 * absoluteValue / totalBefore;
                yield return pm;
              }
            }
          }
        }
      }

      #endregion
    }

    #endregion Backend classes: StreetProportionateMatcher

    #region Background Store Implementation

		class ErrorList : IDisposable
		{
			private class ErrorValue
			{
				public List<ErrorDescription> Errors = new List<ErrorDescription>();
				public int DataTableRow = -1; // -1: not yet converted to error set
        public PairOf<KeyValuePair<Geocoder.Geocoder, GeocodeResult>?> BestGCResults;          // this helps us display successful geocodings in Helios
			}
			/// <summary>
			/// Fixed cap on rows in the visible error tables. Rows past it keep DataTableRow -1,
			/// remain counted in FullErrorCount, and are built on demand in FullErrorData.
			/// </summary>
			private const int MAX_ERRORTABLE_SIZE = 500; // note: hard coded in non-debug version of the table formatting functions, change both!

			/// <summary>
			/// Every error entry belongs to a source row, and DataTableRow is that row's index in
			/// both Table 0 and Table 1, which stay in lockstep.
			/// </summary>
			private Dictionary<int, ErrorValue> _active; // key = source row index (== error set key)
			/// <summary>
			/// Rows whose errors were cleared with keepAsCorrected. ActiveOrCorrected still reports
			/// them, until ClearTargetErrors empties this set.
			/// </summary>
			private Dictionary<int, bool> _corrected;

			private DataSet _errorSet;
			private DataSetBackgroundStore _dataSet;
			/// <summary>
			/// The data and meta tables share one SyncObject, the owning DataSetBackgroundStore, so
			/// locking either one serializes work on both.
			/// </summary>
			private DataTableBackgroundStore _dataStore; // Table 0 of error set; not SyncObject, but _dataStore.BackTable
			private DataTableBackgroundStore _metaStore; // Table 1 of error set
			private int[] _setColumnList;

			private DataImporter _importer;

			public ErrorList(DataImporter importer)
			{
				_active = new Dictionary<int, ErrorValue>();
				_corrected = new Dictionary<int, bool>();
				_errorSet = null;
				_dataStore = _metaStore = null;
				_setColumnList = null;
				_importer = importer;
			}

			public void Dispose()
			{
				if (_errorSet != null)
				{
					_errorSet.Dispose();
					_errorSet = null;
				}
				if (_dataSet != null)
				{
					_dataSet.Dispose();
					_dataSet = null;
					_dataStore = _metaStore = null;
				}
			}

			public void Add(ErrorDescription ed)
			{
				ThreadSync.Enter(this);
				try
				{
					if (_metaStore == null)
						CreateDataSet();

					if (!_active.ContainsKey(ed.SourceRowIndex))
					{
						ErrorValue ev = new ErrorValue();
						ev.Errors.Add(ed);

						// When the data set has not been built yet, CreateDataSet later adds a row
						// for every _active entry, so none is added here.
						if (_errorSet != null)
							CreateErrorSetRow(ed.SourceRowIndex, ev);
						else
							ev.DataTableRow = -1;

						_active[ed.SourceRowIndex] = ev;
					}
					else
					{
						// Duplicate descriptions are ignored, relying on ErrorDescription's
						// Equals, so the list and the table are not changed twice.
						if (_active[ed.SourceRowIndex].Errors.Contains(ed))
							return; // this error is already known for this line

						_active[ed.SourceRowIndex].Errors.Add(ed);

						// An error whose column is not among the error-set columns (-1) is still
						// stored in Errors but changes no cell. The +1 skips the id column at
						// index 0.
						int setCol = ToSetColumn(ed.ColumnIndex, ed.MatcherIndex);
						if (setCol >= 0 &&
							_active[ed.SourceRowIndex].DataTableRow >= 0)
						{ // -> update existing line, if it's already in the data set
							_metaStore.SetValue(_active[ed.SourceRowIndex].DataTableRow, setCol + 1, GetErrorCode(ed.Type, ed.MatcherIndex));
						}
					}
				}
				finally
				{ ThreadSync.Exit(this); }
			}

			public void SetGCResult(int sourceRowIndex, int matcherId, KeyValuePair<Geocoder.Geocoder, GeocodeResult>? gcResult)
			{
				ThreadSync.Enter(this);
				try
				{
					if (!_active.ContainsKey(sourceRowIndex))
						return;
					// matcherId starts at 1, so index 0 or 1 of the pair is used and matcherId 1
					// maps to the first slot.
					_active[sourceRowIndex].BestGCResults[matcherId - 1] = gcResult;
				}
				finally
				{ ThreadSync.Exit(this); }
			}

			public KeyValuePair<Geocoder.Geocoder, GeocodeResult>? GetGCResult(int sourceRowIndex, int matcherId)
			{
				ThreadSync.Enter(this);
				try
				{
					if (!_active.ContainsKey(sourceRowIndex))
						return null;
					return _active[sourceRowIndex].BestGCResults[matcherId - 1];
				}
				finally
				{ ThreadSync.Exit(this); }
			}

			private object GetErrorCode(ErrorDescription.ErrorType errorType, int matcherIndex)
			{
				// Matcher index 0 means a conversion or non-matcher error and shows only the
				// prefix. Example: MatchErrorStreet with matcher 2 gives "M_STREET_2".
				if (matcherIndex > 0)
					return GetErrorPrefix(errorType) + "_" + matcherIndex; // ...multiple errors for different matcher indices... (side effect of the GC integration)
				else
					return GetErrorPrefix(errorType);
			}

			private string GetErrorPrefix(ErrorDescription.ErrorType errorType)
			{
				switch (errorType)
				{
					case ErrorDescription.ErrorType.MatchErrorCity:
						return "M_CITY";
					case ErrorDescription.ErrorType.MatchErrorIP:
						return "M_IP";
					case ErrorDescription.ErrorType.MatchErrorLatitude:
						return "M_LATITUDE";
					case ErrorDescription.ErrorType.MatchErrorLongitude:
						return "M_LONGITUDE";
					case ErrorDescription.ErrorType.MatchErrorMatchCol:
						return "M_COLUMN";
					case ErrorDescription.ErrorType.MatchErrorPostcode:
						return "M_POSTCODE";
					case ErrorDescription.ErrorType.MatchErrorStreet:
						return "M_STREET";
					case ErrorDescription.ErrorType.TypeConversionError:
						return "F";
					default:
						return "?";
				}
			}

			public void ClearErrorsOnLine(int sourceRowIndex)
			{
				ThreadSync.Enter(this);
				try
				{
					if (_active.ContainsKey(sourceRowIndex))
						_active[sourceRowIndex].Errors.Clear();
				}
				finally
				{ ThreadSync.Exit(this); }
			}

			public void RemoveLinesIfEmpty(int[] rowIndices, bool keepAsCorrected)
			{
				ThreadSync.Enter(this);
				// The data set is built first when it is missing (before the first error, or after
				// RebuildDataSet), because its store is the second lock.
				if (_metaStore == null)
					CreateDataSet();
				// The locks are taken as this list first, then the data set store, and released in
				// the reverse order. RefreshMetaLine and CreateErrorSetRow take them in the same
				// order and are entered again while these are held.
				ThreadSync.Enter(_metaStore.SyncObject);
				try
				{
					List<int> emptyList = new List<int>();
					for (int i = 0; i < rowIndices.Length; i++)
					{
						if (_active.ContainsKey(rowIndices[i]))
						{
							if (_active[rowIndices[i]].Errors.Count > 0)
								RefreshMetaLine(rowIndices[i]); // -> just a value update
							else
								emptyList.Add(rowIndices[i]);
						}
					}
					if (emptyList.Count == 0)
						return;

					int[] kills = new int[emptyList.Count]; // in Table indices
					for (int i = 0; i < emptyList.Count; i++)
						kills[i] = _active[emptyList[i]].DataTableRow;
					Array.Sort(kills);

					List<int> allIndices = new List<int>();
					foreach (ErrorValue ev in _active.Values)
					{
						if (ev.DataTableRow >= 0)
							allIndices.Add(ev.DataTableRow);
					}
					int[] all = allIndices.ToArray();
					Array.Sort(all);

					Dictionary<int, int> indexedMapOldRows = new Dictionary<int, int>(); // alte Tabellenzeile -> Anzahl der davor gelöschten Zeilen (Index springt bei gelöschten Zeilen für die nachfolgenden!)
					int deleted = 0;
					int lastFoundBeforeForward = 0; // Restriktion: "kills" muss aufsteigend sortiert sein
					for (int i = 0; i < kills.Length; i++)
						if (kills[i] >= 0)
						{
							// Every earlier removal shifts the rows after it up by one, so the
							// original table index is reduced by the count already deleted.
							// Example: kills {2, 5} removes row 2, then row 5 - 1 = 4.
							_dataStore.RemoveRow(kills[i] - deleted);
							_metaStore.RemoveRow(kills[i] - deleted);
							// Advances through the sorted live rows lying below this kill and
							// records how many rows were deleted before each. This only works
							// because both "kills" and "all" are sorted ascending.
							for (; all[lastFoundBeforeForward] < kills[i]; lastFoundBeforeForward++)
								indexedMapOldRows.Add(all[lastFoundBeforeForward], deleted);
							deleted++;
						}
					// Rows after the last kill are shifted by the full deleted count. Example:
					// with two kills, old row 9 becomes row 7.
					for (; lastFoundBeforeForward < all.Length; lastFoundBeforeForward++)
						indexedMapOldRows.Add(all[lastFoundBeforeForward], deleted);

					foreach (int key in emptyList)
					{
						_active.Remove(key);
						if (keepAsCorrected)
							_corrected[key] = true;
					}
					foreach (ErrorValue ev in _active.Values)
					{
						if (ev.DataTableRow >= 0)
							ev.DataTableRow -= indexedMapOldRows[ev.DataTableRow]; // Indizes anpassen!!
					}

					// Removing rows frees space under MAX_ERRORTABLE_SIZE, so entries that
					// overflowed earlier (DataTableRow -1) get a table row now, in dictionary
					// order.
					if (_active.Count > _dataStore.RowCount)
					{
						// add the remaining rows
						foreach (KeyValuePair<int, ErrorValue> kvp in _active)
							if (kvp.Value.DataTableRow < 0)
								CreateErrorSetRow(kvp.Key, kvp.Value);
					}
				}
				finally
				{
					ThreadSync.Exit(_metaStore.SyncObject);
					ThreadSync.Exit(this);
				}
			}

			private void RefreshMetaLine(int sourceRowIndex)
			{
				ThreadSync.Enter(this);
				ThreadSync.Enter(_metaStore.SyncObject);
				try
				{
					if (_metaStore == null)
						CreateDataSet();

					ErrorValue ev = _active[sourceRowIndex];
					if (ev.DataTableRow < 0)
						return;

					object[] metaRecord = new object[_setColumnList.Length + 1];
					metaRecord[0] = sourceRowIndex;
					foreach (ErrorDescription er in ev.Errors)
					{
						int setCol = ToSetColumn(er.ColumnIndex, er.MatcherIndex);
						if (setCol >= 0)
							metaRecord[setCol + 1] = GetErrorCode(er.Type, er.MatcherIndex);
					}
					_metaStore.ChangeRow(ev.DataTableRow, metaRecord, false);
				}
				finally
				{
					ThreadSync.Exit(_metaStore.SyncObject);
					ThreadSync.Exit(this);
				}
			}

			public bool ActiveOrCorrected(int sourceRowIndex)
			{
				ThreadSync.Enter(this);
				try { return _active.ContainsKey(sourceRowIndex) || _corrected.ContainsKey(sourceRowIndex); }
				finally { ThreadSync.Exit(this); }
			}

			public IEnumerable<ErrorDescription> Errors
			{
				get
				{
					foreach (ErrorValue ev in _active.Values)
						foreach (ErrorDescription ed in ev.Errors)
							yield return ed;
				}
			}

			public bool HasMatchError(int sourceRowIndex)
			{
				ThreadSync.Enter(this);
				try
				{
					if (!_active.ContainsKey(sourceRowIndex))
						return false;

					foreach (ErrorDescription ed in _active[sourceRowIndex].Errors)
						if (ed.MatcherIndex > 0)
							return true;
					return false;
				}
				finally { ThreadSync.Exit(this); }
			}

			public bool HasTargetError(int sourceRowIndex)
			{
				ThreadSync.Enter(this);
				try
				{
					if (!_active.ContainsKey(sourceRowIndex))
						return false;

					foreach (ErrorDescription ed in _active[sourceRowIndex].Errors)
						if (ed.Type == ErrorDescription.ErrorType.TypeConversionError)
							return true;
					return false;
				}
				finally { ThreadSync.Exit(this); }
			}

			public DataSet ErrorDataSet
			{
				get
				{
					ThreadSync.Enter(this);
					try
					{
						if (_errorSet == null)
							CreateDataSet();
						return _errorSet;
					}
					finally { ThreadSync.Exit(this); }
				}
			} // ErrorDataSet

			public void RebuildDataSet()
			{
				ThreadSync.Enter(this);
				try
				{
					if (_errorSet != null)
						_errorSet.Dispose();
					if (_dataSet != null)
						_dataSet.Dispose();

					_errorSet = null;
					_dataSet = null;
					_dataStore = _metaStore = null;
					// next getter call will regenerate everything
				}
				finally
				{ ThreadSync.Exit(this); }
			}

			private DataSet CreateDataSet()
			{
				ThreadSync.Enter(this);
				try
				{
					_errorSet = new DataSet("ImportErrors");
					_errorSet.Tables.Add();
					_errorSet.Tables.Add();
					DataTable dt = _errorSet.Tables[0];
					DataTable metaDt = _errorSet.Tables[1];

					// Column 0 of both tables holds the record id. Column i + 1 matches
					// _setColumnList[i], and a source column may appear more than once in that
					// list.
					AddTableColumn(dt, "", typeof(int));
					AddTableColumn(metaDt, "", typeof(int));

					_setColumnList = _importer.GetErrorColumns();
					foreach (int columnIndex in _setColumnList)
					{ 
						AddTableColumn(dt, _importer._sourceSchema[columnIndex].Name);
						AddTableColumn(metaDt, _importer._sourceSchema[columnIndex].Name);
					}

					_dataSet = new DataSetBackgroundStore(_importer._backend);
					// Table 1 gets its store first, so on each sync the meta table is refreshed
					// before the data table.
					_metaStore = _dataSet.AddTableStore(metaDt, null);
					_dataStore = _dataSet.AddTableStore(dt, null);

					// populate the table with already known error values
					foreach (KeyValuePair<int, ErrorValue> kvp in _active)
						CreateErrorSetRow(kvp.Key, kvp.Value);

					return _errorSet;
				}
				finally { ThreadSync.Exit(this); }
			}

			// fügt eine weitere Zeile in das Fehler-Dataset ein, solange die Tabelle noch nicht voll ist
			private void CreateErrorSetRow(int sourceRowIndex, ErrorValue ev)
			{
				ThreadSync.Enter(this);
				ThreadSync.Enter(_dataStore.SyncObject);
				try
				{
					// The row count of the back table is used because it is the copy this code
					// writes to. The front table only catches up on Sync.
					int tRow = _dataStore.BackTable.Rows.Count;
					if (tRow >= MAX_ERRORTABLE_SIZE)
					{
						ev.DataTableRow = -1; // -1 = existiert noch nicht
					}
					else
					{
						ev.DataTableRow = tRow;
						object[] record = _importer.GetErrorRecord(sourceRowIndex, _setColumnList);
						object[] metaRecord = new object[record.Length];
						metaRecord[0] = record[0]; // id
						foreach (ErrorDescription er in ev.Errors)
						{
							int setCol = ToSetColumn(er.ColumnIndex, er.MatcherIndex);
							if (setCol >= 0)
								metaRecord[setCol + 1] = GetErrorCode(er.Type, er.MatcherIndex);
						}
						// Meta and data rows are appended together so that both tables keep the
						// same row index for each entry.
						_metaStore.AddRow(metaRecord, false);
						_dataStore.AddRow(record, false);
					}
				}
				finally
				{
					ThreadSync.Exit(_dataStore.SyncObject);
					ThreadSync.Exit(this);
				}
			}

			private int ToSetColumn(int colIdx, int matcherIndex)
			{
				// A column that is listed twice has its first occurrence taken by matcher errors
				// and its last taken by all other errors, which keeps the two kinds apart.
				if (matcherIndex > 0)
				{
					// matching may result in multiple errors for different matchers,
					// than we want the forward index here:
					return Array.IndexOf(_setColumnList, colIdx);
				}
				else
				{
					// in any other error case, we want to return the column index corresponding to the source schema
					return Array.LastIndexOf(_setColumnList, colIdx);
				}
			}

			public object[] GetCorrectedTargetRecord(int sourceRowIndex)
			{
				ThreadSync.Enter(this);
				try
				{
					if (!_active.ContainsKey(sourceRowIndex))
						return null;
					// Entries past the table cap have no row to read corrections from, so null is
					// returned as for an unknown row.
					if (_active[sourceRowIndex].DataTableRow < 0)
						return null;

					DataTable dt = _errorSet.Tables[0];
					object[] errorRecord = dt.Rows[_active[sourceRowIndex].DataTableRow].ItemArray;

					// The error set contains multiple values for equal columns (for keeping back
					// the original, non-cleared values for that column at first).
					// However, we need to keep only one value for a column here, giving preference
					// to the more recent duplicates.
					object[] fullErrorRecord = new object[_importer._sourceSchema.Length];
					Dictionary<int, bool> registeredColumns = new Dictionary<int, bool>(); // helps us keep track of columns (in reverse order)
					// Walking backward means the last duplicate of a column wins.
					// GetCorrectedMatchRecord walks forward, so there the first duplicate wins,
					// matching ToSetColumn.
					for (int i = _setColumnList.Length - 1; i >= 0; i--)
					{
						if (!registeredColumns.ContainsKey(_setColumnList[i]))
						{
							// if there is not already a value for the column
							// inside
							fullErrorRecord[_setColumnList[i]] = errorRecord[i + 1];
							registeredColumns[_setColumnList[i]] = true; // insert the column into the dictionary
						}
					}

					return fullErrorRecord;
				}
				finally { ThreadSync.Exit(this); }
			}

			public object[] GetCorrectedMatchRecord(int sourceRowIndex)
			{
				ThreadSync.Enter(this);
				try
				{
					if (!_active.ContainsKey(sourceRowIndex))
						return null;
					if (_active[sourceRowIndex].DataTableRow < 0)
						return null;

					DataTable dt = _errorSet.Tables[0];
					object[] errorRecord = dt.Rows[_active[sourceRowIndex].DataTableRow].ItemArray;

					// The error set contains multiple values for equal columns (for keeping back
					// the original, non-cleared values for that column at first).
					// However, we need to keep only one value for a column here
					// (giving preference to the earlier duplicates).
					object[] fullErrorRecord = new object[_importer._sourceSchema.Length];
					Dictionary<int, bool> registeredColumns = new Dictionary<int, bool>(); // helps us keep track of columns (in forward order)
					for (int i = 0; i < _setColumnList.Length; i++)
					{
						if (!registeredColumns.ContainsKey(_setColumnList[i]))
						{
							// if there is not already a value for the column
							// inside
							fullErrorRecord[_setColumnList[i]] = errorRecord[i + 1];
							registeredColumns[_setColumnList[i]] = true; // insert the column into the dictionary
						}
					}

					return fullErrorRecord;
				}
				finally { ThreadSync.Exit(this); }
			}

			// remove target errors (will be executed after corrections)
			// and all lines left without any errors at all
			internal void ClearTargetErrors()
			{
				ThreadSync.Enter(this);
				try
				{
					List<int> emptyLines = new List<int>();
					foreach (KeyValuePair<int, ErrorValue> kvp in _active)
					{
						// Only conversion errors are dropped. Match errors stay, and rows left
						// with no errors are removed from both tables without being marked as
						// corrected.
						kvp.Value.Errors.RemoveAll(delegate(ErrorDescription ed)
						{ return ed.Type == ErrorDescription.ErrorType.TypeConversionError; });
						if (kvp.Value.Errors.Count == 0)
							emptyLines.Add(kvp.Key);
					}

					RemoveLinesIfEmpty(emptyLines.ToArray(), false);

					_corrected.Clear();
				}
				finally
				{ ThreadSync.Exit(this); }
			} // ClearTargetErrors()

			public int FullErrorCount
			{
				get
				{
					ThreadSync.Enter(this);
					try
					{
						return _active.Count;
					}
					finally
					{
						ThreadSync.Exit(this);
					}
				}
			}

			public IEnumerable<PairOf<object[]>> FullErrorData
			{
				get
				{
					// The lock is held for as long as the caller enumerates, and released only
					// when enumeration ends or the enumerator is disposed.
					ThreadSync.Enter(this);
					try
					{
						foreach (KeyValuePair<int, ErrorValue> kvp in _active)
						{
							object[] errorRecord, metaRecord;
							if (kvp.Value.DataTableRow >= 0)
							{
								errorRecord = _dataStore.BackTable.Rows[kvp.Value.DataTableRow].ItemArray;
								metaRecord = _metaStore.BackTable.Rows[kvp.Value.DataTableRow].ItemArray;
							}
							else
							{
								errorRecord = _importer.GetErrorRecord(kvp.Key, _setColumnList);
								metaRecord = new object[errorRecord.Length];
								metaRecord[0] = errorRecord[0];
								for (int i = 1; i < metaRecord.Length; ++i)
									metaRecord[i] = "";
								foreach (ErrorDescription er in kvp.Value.Errors)
								{
									int setCol = ToSetColumn(er.ColumnIndex, er.MatcherIndex);
									if (setCol >= 0)
										metaRecord[setCol + 1] = GetErrorCode(er.Type, er.MatcherIndex);
								}
							}
							yield return new PairOf<object[]>(errorRecord, metaRecord);
						}
					}
					finally
					{
						ThreadSync.Exit(this);
					}
				} // enumerator property
			} // FullErrorData
		} // ErrorList

		private class DataSetBackgroundStore : IDisposable
		{
			private Backend _backend;
			private List<DataTableBackgroundStore> _tableStores = new List<DataTableBackgroundStore>();
			private Timer _timer;
			private bool _syncNeeded;
			private static readonly TimeSpan SYNC_INTERVAL = TimeSpan.FromMilliseconds(200);

			public DataSetBackgroundStore(Backend be)
			{
				_backend = be;
				_timer = new Timer(new TimerCallback(SyncTick), null, SYNC_INTERVAL, SYNC_INTERVAL);
			}

			/// <summary>
			/// Runs on a thread-pool thread. The timer is paused while the marshalled Sync runs, so
			/// ticks don't pile up, and restarted afterwards.
			/// </summary>
			private void SyncTick(object dummy)
			{
				if (!_syncNeeded)
					return;
				try
				{
					_timer.Change(Timeout.Infinite, Timeout.Infinite); // Timer anhalten
					_backend.MarshalToMainThread(new Action(delegate { Sync(); }), new object[0]);
					_timer.Change(SYNC_INTERVAL, SYNC_INTERVAL); // Timer neu starten
				}
				catch (ObjectDisposedException)
				{ /* tried to tick after disposing -> ignore */ }
			}

			internal void MarkForSync()
			{
				_syncNeeded = true;
			}

			public DataTableBackgroundStore AddTableStore(DataTable table, DataImporter importer)
			{
				DataTableBackgroundStore store = new DataTableBackgroundStore(table, _backend, this, importer);
				_tableStores.Add(store);
				return store;
			}

			public void Sync()
			{
				// The flag is cleared before copying, so a change marked during Sync triggers
				// another sync on the next tick.
				_syncNeeded = false;
				ThreadSync.Enter(this);
				try
				{
					foreach (DataTableBackgroundStore dtbs in _tableStores)
						dtbs.Sync();
				}
				finally
				{
					ThreadSync.Exit(this);
				}
			}

			#region IDisposable Members

			public void Dispose()
			{
				_timer.Change(Timeout.Infinite, Timeout.Infinite);
				_timer.Dispose();
				foreach (DataTableBackgroundStore dtbs in _tableStores)
					dtbs.Dispose();
			}

			#endregion
		} // DataSetBackgroundStore

		private partial class DataTableBackgroundStore : IDisposable
		{
			private Backend _backend;
			private DataTable _frontTable;
			private DataTable _backTable;
			private SortedDictionary<int, bool> _changedRows = new SortedDictionary<int, bool>();
			private DataSetBackgroundStore _dataSetStore;

			private uint _nextAutoIncrementValue = 1;
			// when the correct column is auto increment (special columns only),
			// we have to remember those values being already in use
			private int _autoIncrementColumn;
			private Dictionary<uint, bool> _existingKeys;

			public DataTableBackgroundStore(DataTable dt, Backend be, DataSetBackgroundStore dataSetStore, DataImporter importer)
			{
				_frontTable = dt;
				// The back table is a copy that worker threads edit. The front table given by the
				// caller is the one the UI sees, and it is updated only through Sync.
				_backTable = dt.Copy();
				_backend = be;
				_dataSetStore = dataSetStore;

				_autoIncrementColumn = -1;
				if (importer != null && importer.UseAutoIncrementKeys())
				{
					for (int i = 0; i < importer.TargetLayer.ColumnCount; i++)
					{
						if (importer.TargetLayer.GetColumn(i).IsIDColumn)
						{
							_autoIncrementColumn = i;
							break;
						}
					}
					if (_autoIncrementColumn >= 0)
					{
						_existingKeys = new Dictionary<uint, bool>();
						bool sparse;
						// Keys already used in the target layer's ID column. Values that do not
						// parse as UInt32 are skipped and don't reserve a key.
						foreach (object o in (object[])importer.TargetLayer.GetColumn(_autoIncrementColumn).GetDistinctValues(importer.TargetLayer.ObjectCount, out sparse, null, false))
						{
							uint key;
							if (UInt32.TryParse(o.ToString(), out key))
								_existingKeys[key] = true;
						}
					}
				}
			}

			public void Dispose()
			{
				_backTable.Dispose();
			}

			public object SyncObject
			{
				get { return _dataSetStore; }
			}
		} // DataTableBackgroundStore

    #endregion Background Store Implementation

	}
}
