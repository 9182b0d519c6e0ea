/*
 * Matches rows of an import source to rows of a target layer by comparing one or more source
 * columns with layer columns, and holds small importer helpers for number formats, error records,
 * result table columns and index-build progress. A ColumnMatcher looks up candidates for its first
 * configured column, either in an in-memory CachedBTree built lazily on first use or, when the
 * layer column is already indexed, through the column's own FindValue. Each later configured
 * column then filters those candidates by comparing values directly, one candidate at a time.
 * Optional additional matchings substitute a mapped value when the plain value does not match, and
 * every result found that way is flagged as autocorrected. Candidates travel as pairs of a sorted
 * layer row index and that flag, and GetGeometry turns the first one into a point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.Collections;

namespace SymeLor.GeoMarketing.Backend
{
  internal partial class DataImporter : IDataImporter, IDisposable
  {

    /// <summary>
    /// One import thread per logical processor that the runtime reports.
    /// </summary>
    private static readonly int IMPORT_THREAD_COUNT = Environment.ProcessorCount;

    /// <summary>
    /// Returns the number format of a source column, or null for a negative index, so callers can
    /// pass the result straight to the type conversion.
    /// </summary>
    private IFormatProvider GetFormatProvider(int sourceColumnIndex)
    {
      if (sourceColumnIndex < 0) return null;
      return _sourceSchema[sourceColumnIndex].NumberFormat;
    }

    /// <summary>
    /// Records one import failure: what kind of failure it was, the source row, the source column
    /// and the matcher (1 or 2, as given by GetMatcherIndex) that reported it.
    /// </summary>
    private struct ErrorDescription
    {
      public ErrorDescription(ErrorType type, int index, int colIndex, int matcherIndex)
      {
        this.Type = type;
        this.SourceRowIndex = index;
        this.ColumnIndex = colIndex;
        this.MatcherIndex = matcherIndex;
      }

      public ErrorType Type;
      public int SourceRowIndex;
      public int ColumnIndex;
      public int MatcherIndex;

      public enum ErrorType
      {
        TypeConversionError,
        MatchErrorMatchCol,
        MatchErrorCity,
        MatchErrorPostcode,
        MatchErrorStreet,
        MatchErrorLatitude,
        MatchErrorLongitude,
        MatchErrorIP,
      }
    }


    /// <summary>
    /// Passes null and live columns through unchanged; a disposed column object is replaced by the
    /// column with the same ID that its layer currently holds.
    /// </summary>
    internal static IColumn RefreshColumn(IColumn oldColumn)
    {
      if (oldColumn == null) return oldColumn;
      if (!oldColumn.IsDisposed) return oldColumn;
      return oldColumn.Layer.GetColumnByID(oldColumn.ColumnID);
    }


    /// <summary>
    /// Gives 1 for the first matcher, 2 for the second and -1 for any other object, which is how
    /// error records tell the two matchers apart.
    /// </summary>
    internal int GetMatcherIndex(IMatcher matcher)
    {
      if (matcher == _firstMatcher) return 1;
      if (matcher == _secondMatcher) return 2;
      return -1;
    }

    /// <summary>
    /// Multi-matching is off whenever _importMode is not 0. In mode 0, lat/lon, IP, PLZ+city+street
    /// and city+street positioning always allow it, and the other modes defer to the
    /// _allowMultiMatch setting.
    /// </summary>
    private bool DoAllowMultiMatch
    {
      get
      {
        if (_importMode != 0) return false;

        switch (_firstMatchConfig.MatchMode)
        {
          case ImportPositionMode.LatLon:
          case ImportPositionMode.IP:
          case ImportPositionMode.PlzCityStreet:
          case ImportPositionMode.CityStreet:
            return true;

          case ImportPositionMode.City:
          case ImportPositionMode.CityPLZ:
          default:
            return _allowMultiMatch;
        }
      }
    }

    /// <summary>
    /// Any caller other than the second matcher is treated as the first. While the second value is
    /// NaN only the first counts; otherwise the two are averaged and truncated, so 40 and 79 give
    /// (40 + 79) / 2 = 59.5, which is stored as 59.
    /// </summary>
    internal void SetIndexPercentage(IMatcher caller, double percentage)
    {
      if (caller == _secondMatcher)
        _secondIndexPerc = percentage;
      else
        _firstIndexPerc = percentage;

      if (Double.IsNaN(_secondIndexPerc))
        _counts.IndexPercentage = (int)_firstIndexPerc;
      else
        _counts.IndexPercentage = (int)((_firstIndexPerc + _secondIndexPerc) / 2);
    }

    /// <summary>
    /// Appends " [n]" with the smallest free n when the name is taken, so if "City" and "City [1]"
    /// already exist the new column is named "City [2]".
    /// </summary>
    private static void AddTableColumn(System.Data.DataTable dataTable, string name, Type type)
    {
      int idx = 0;
      string newName = name;

      while (dataTable.Columns.Contains(newName))
      {
        idx++;
        newName = name + " [" + idx + "]";
      }

      dataTable.Columns.Add(newName, type);
    }

    /// <summary>
    /// Same naming rule as the overload above, but the column is added without an explicit type.
    /// </summary>
    private static void AddTableColumn(System.Data.DataTable dataTable, string name)
    {
      int idx = 0;
      string newName = name;

      while (dataTable.Columns.Contains(newName))
      {
        idx++;
        newName = name + " [" + idx + "]";
      }

      dataTable.Columns.Add(newName);
    }

    /// <summary>
    /// Wakes every thread waiting on _matchTargetSync so it can re-check index progress. The
    /// monitor is entered first because PulseAll needs it held, and the finally block releases it
    /// even if the pulse throws.
    /// </summary>
    private void OnBuildIndexProgress(object sender, EventArgs e)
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
    }

    /// <summary>
    /// Implementation of IMatcher which matches columns recursively.
    /// </summary>
    public class ColumnMatcher : IMatcher
    {
      /// <summary>
      /// Guards the lazy build in InitIndex so that only one thread builds the search index.
      /// </summary>
      private object _indexLockObject = new object();

      /// <summary>
      /// Match column configurations in order; only the first one drives the lookup, and the others
      /// only filter its candidates.
      /// </summary>
      private MatchColumnConfiguration[] _configs;
      /// <summary>
      /// Exact-match copies that point at the import target columns; set by InitUpdateGC and null
      /// until it succeeds.
      /// </summary>
      private MatchColumnConfiguration[] _updateConfigs;
      /// <summary>
      /// In-memory index over the first configured column, with sorted layer row indices as values.
      /// It stays null when the layer column is already indexed, which sends lookups to the
      /// column's FindValue instead.
      /// </summary>
      private CachedBTree<double, int> _searchIndex;
      private DataImporter _importer;
      private bool _returnRandomPoint;
      /// <summary>
      /// Value substitutions shared by all configs, taken from the layer of the first config that
      /// enables additional matchings.
      /// </summary>
      private Dictionary<string, string> _additionalStringMatches;
      /// <summary>
      /// Numeric form of the string substitutions, keeping only entries whose key and value both
      /// parse as doubles.
      /// </summary>
      private Dictionary<double, double> _additionalNumericMatches;
      /// <summary>
      /// True until the first-column index has been built successfully; checked twice in InitIndex.
      /// </summary>
      private bool _mustInitIndex;

      /// <summary>
      /// Creates a new ColumnMatcher instance.
      /// </summary>
      /// <param name="matchColumns">Array of column configurations.</param>
      /// <param name="returnRandomPoint">If true, a random point of the matched geometry is returned,
      /// otherwise its centroid.</param>
      public ColumnMatcher(MatchColumnConfiguration[] matchColumns, bool returnRandomPoint, DataImporter importer)
      {
        // An empty or null configuration list is rejected, because every lookup reads _configs[0].
        if (matchColumns == null) throw new InvalidOperationException();
        if (matchColumns.Length == 0) throw new InvalidOperationException();

        _configs = matchColumns;
        _importer = importer;
        _returnRandomPoint = returnRandomPoint;

        Layer layer = null;

        foreach (MatchColumnConfiguration config in _configs)
        {
          // Each config needs a layer column, a source column inside the source schema, and the
          // same layer as all the others.
          if (config.LayerColumn == null) throw new InvalidOperationException();
          if (config.SourceColumnIndex < 0 || config.SourceColumnIndex >= importer._sourceSchema.Length) throw new InvalidOperationException();

          var thisLayer = ((Column)config.LayerColumn).Layer;

          if (layer == null) layer = thisLayer;
          else if (layer != thisLayer) throw new InvalidOperationException();

          // Nearest-value search is allowed only on numeric comparison here.
          if (config.CompareAsText && config.MatchType == ImportMatchType.ChooseNearest) throw new InvalidOperationException();

          // The string map is taken from the first config that qualifies. The numeric map is built
          // once, as soon as any qualifying config compares numerically; for example "10115" →
          // "10117" becomes 10115.0 → 10117.0, while an entry with a non-numeric side is dropped.
          if (config.UseAdditionalMatchings && ((Column)config.LayerColumn).Layer.SupportsAdditionalMatchings)
          {
            if (_additionalStringMatches == null) _additionalStringMatches = ((Column)config.LayerColumn).Layer.AdditionalMatchings;

            if (!config.CompareAsText && _additionalNumericMatches == null && _additionalStringMatches != null)
            {
              _additionalNumericMatches = new Dictionary<double, double>();

              foreach (var v in _additionalStringMatches)
              {
                double vSrc, vTarget;
                if (Double.TryParse(v.Key, out vSrc) && Double.TryParse(v.Value, out vTarget))
                  _additionalNumericMatches[vSrc] = vTarget;
              }
            }
          }
        }

        // The index is not built here: the first lookup builds it, so the reported progress starts
        // at 0.
        _mustInitIndex = true;
        _importer.SetIndexPercentage(this, 0);

        // lock database to prevent indexed access
        layer.OpenOnce();

        // Any config column that is disposed at this point is swapped for the layer's live column
        // with the same ID, so later reads do not use a dead column object.
        for (int idx = 0; idx < _configs.Length; idx++)
          _configs[idx].LayerColumn = DataImporter.RefreshColumn(_configs[idx].LayerColumn);
      }

      /// <summary>
      /// Double-checked lazy build: the first check skips the lock once the index exists, and the
      /// second handles a thread that finished the build while this one waited. The flag is cleared
      /// only after a successful build, so an exception leads to another attempt on the next call.
      /// The layer transaction is committed in the finally block either way.
      /// </summary>
      private void InitIndex()
      {
        if (!_mustInitIndex) return;

        ThreadSync.Enter(_indexLockObject);
        try
        {
          if (!_mustInitIndex) return;
          var layer = ((Column)_configs[0].LayerColumn).Layer;
          layer.StartTransaction(null);
          try
          {
            if (_configs[0].CompareAsText)
              _searchIndex = CreateStringIndex(_importer._sourceSchema[_configs[0].SourceColumnIndex].NumberFormat, (Column)_configs[0].LayerColumn, false);
            else
              _searchIndex = CreateNumericIndex(_importer._sourceSchema[_configs[0].SourceColumnIndex].NumberFormat, (Column)_configs[0].LayerColumn, false);
            _mustInitIndex = false;
          }
          finally
          {
            layer.CommitTransaction();
          }
        }
        finally
        {
          ThreadSync.Exit(_indexLockObject);
        }
      }

      /// <summary>
      /// Balances the OpenOnce call in the constructor and releases the in-memory index if one was
      /// built.
      /// </summary>
      public void Dispose()
      {
        ((IProjectMember)_configs[0].LayerColumn.Layer).CloseOnce();

        if (_searchIndex != null)
        {
          _searchIndex.Dispose();
          _searchIndex = null;
        }
      }

      /// <summary>
      /// Must be called before call of ValidateUpdateRows.
      /// </summary>
      public void InitUpdateGC()
      {
        // For each match column, picks the first import target column fed by the same source
        // column and clones the match settings onto it as a plain exact, untrimmed match without
        // substitutions. If any match column has no such target, the method returns early and
        // _updateConfigs stays null.
        _updateConfigs = null;
        List<MatchColumnConfiguration> confList = new List<MatchColumnConfiguration>();

        foreach (var mcConf in _configs)
        {
          IColumn targetColumn = null;

          // find a column target config relating to the match source index
          foreach (var cConf in _importer.TargetColumns)
          {
            if (cConf.SourceColumnIndex == mcConf.SourceColumnIndex)
            {
              targetColumn = cConf.TargetColumn;

              MatchColumnConfiguration mClonedMatchConf = new MatchColumnConfiguration();
              mClonedMatchConf.LayerColumn = targetColumn;
              mClonedMatchConf.CompareAsText = mcConf.CompareAsText;
              mClonedMatchConf.MatchType = ImportMatchType.Exact; // fake exact match
              mClonedMatchConf.SourceColumnIndex = mcConf.SourceColumnIndex;
              mClonedMatchConf.TrimmedCharacters = 0;
              mClonedMatchConf.UseAdditionalMatchings = false;

              confList.Add(mClonedMatchConf);
              break;
            }
          }

          if (targetColumn == null) return;
        }

        _updateConfigs = confList.ToArray();
      }

      public MatchColumnConfiguration[] UpdatePreGCCheckConfig
      {
        get { return _updateConfigs; }
      }

      /// <summary>
      /// Yields every source index from 0 up to the highest configured one, each exactly once.
      /// Configs must be in strictly increasing source order; for configs on columns 2 and 5 the
      /// sequence is 0, 1, 2 and then 3, 4, 5.
      /// </summary>
      public IEnumerable<int> SourceColumnIndices
      {
        get
        {
          int last = -2;

          foreach (MatchColumnConfiguration cfg in _configs)
          {
            // A source index equal to or lower than the previous one breaks the ordering rule, so
            // the enumeration throws.
            if (cfg.SourceColumnIndex <= last) throw new InvalidOperationException("Invalid operation for ColumnMatcher.GetSourceColumnIndices - len count is wrong!");
            else if (cfg.SourceColumnIndex == last + 1) yield return ++last;
            else
            {
              for (int idx = Math.Max(last + 1, 0); idx <= cfg.SourceColumnIndex; idx++)
                yield return idx;
              last = cfg.SourceColumnIndex;
            }
          }
        }
      }

      /// <summary>
      /// Returns null when the layer column is already indexed and not a string column, so callers
      /// use FindValue instead. Otherwise each live, non-null row is converted to Real and stored
      /// under its sorted row index. Progress is the loop position: with 1000 rows, i = 250 reports
      /// 25%.
      /// </summary>
      private CachedBTree<double, int> CreateNumericIndex(System.IFormatProvider format, Column column, bool forceCreation)
      {
        if (!forceCreation)
        {
          if (column.Indexed && column.Type != ColumnType.String)
          {
            _importer.SetIndexPercentage(this, 100.0);
            return null;
          }
        }

        CachedBTree<double, int> index = new CachedBTree<double, int>(Backend.CacheManager, true);
        Layer layer = column.Layer;

        for (int i = 0; i < layer.PhysicalObjectCount_Impl; i++)
        {
          if (layer.IsDeletedOrGrouped_Impl(i)) continue;
          if (column.IsNullable_Impl && column.IsNull_Impl(i)) continue;

          // Cancelling the import stops the scan early and leaves a partial index.
          if (_importer._matchCancelling) break;
          _importer.SetIndexPercentage(this, (100.0 / (double)layer.PhysicalObjectCount_Impl) * i);

          double key = -1;
          object value = Column.ConvertToColumnType_TypeSafe(column[i], ColumnType.Real, format, true);
          if (value is double)
            key = (double)value;

          if (!Convert.IsDBNull(value))
            index.Insert(key, layer.UnsortedIndexToSortedIndex_Impl(i));
        }

        _importer.SetIndexPercentage(this, 100.0);

        // Lets the tree choose between the neighbouring keys when no equal key exists.
        index.PreviousKeyIsCloser = PrevKeyCloser;

        return index;
      }

      /// <summary>
      /// A tie goes to the next key: comparing 5 between 3 and 7 gives 2 &lt; 2, which is false, so
      /// 7 is treated as nearer.
      /// </summary>
      private static bool PrevKeyCloser(double compKey, double prevKey, double nextKey)
      {
        return Math.Abs(compKey - prevKey) < Math.Abs(nextKey - compKey);
      }

      /// <summary>
      /// Text version of CreateNumericIndex: it returns null for an already indexed string column,
      /// and otherwise stores each row's formatted text. The key length limit is the string column
      /// length, 32 for numeric columns, and 0 for any other type.
      /// </summary>
      private CachedBTree<double, int> CreateStringIndex(System.IFormatProvider format, Column column, bool forceCreation)
      {
        if (!forceCreation)
        {
          if (column.Indexed && column.Type == ColumnType.String)
          {
            _importer.SetIndexPercentage(this, 100.0);
            return null;
          }
        }

        int maxLen = 0;

        switch (column.Type)
        {
          case ColumnType.String:
            maxLen = column.Length;
            break;

          case ColumnType.Integer:
          case ColumnType.Real:
            maxLen = 32; // enough for any number
            break;
        }

        CachedBTree<double, int> index = new CachedBTree<double, int>(Backend.CacheManager, true, maxLen);
        Layer layer = column.Layer;

        for (int i = 0; i < layer.PhysicalObjectCount_Impl; i++)
        {
          if (layer.IsDeletedOrGrouped_Impl(i)) continue;
          if (column.IsNullable_Impl && column.IsNull_Impl(i)) continue;

          if (_importer._matchCancelling) break;
          _importer.SetIndexPercentage(this, (100.0 / (double)layer.PhysicalObjectCount_Impl) * i);

          index.Insert(column.GetFormattedValue(i, format), layer.UnsortedIndexToSortedIndex_Impl(i));
        }

        _importer.SetIndexPercentage(this, 100.0);
        return index;
      }

      /// <summary>
      /// rowIndex is not used; recursion starts at the last config and works down to the first.
      /// </summary>
      public IEnumerable<KeyValuePair<int, bool>> GetTargetIndices(int rowIndex, object[] row, ImportMatchType? matchTypeOverride)
      {
        return GetTargetIndices(row, _configs.Length - 1, matchTypeOverride);
      }

      /// <summary>
      /// With three configs, config 2 filters the candidates that config 1 let through from the
      /// candidates produced by config 0.
      /// </summary>
      private IEnumerable<KeyValuePair<int, bool>> GetTargetIndices(object[] row, int colIndex, ImportMatchType? matchTypeOverride)
      {
        if (colIndex == 0) return GetTargetIndices_FirstColumn(row, matchTypeOverride); // => terminates and calls itself on return
        else return GetTargetIndices_AdditionalColumn(row, colIndex, matchTypeOverride);
      }

      /// <summary>
      /// Looks up a single value against the first config only and returns the first sorted row
      /// index found, or -1. The layer transaction is committed in the finally block on every path.
      /// </summary>
      public int FindBestMatch(object compareValue, ImportMatchType matchType)
      {
        ((IProjectMember)_configs[0].LayerColumn.Layer).StartTransaction(null);
        try
        {
          bool autoCorrected = false;

          InitIndex();

          if (_searchIndex != null)
          {
            if (_configs[0].CompareAsText)
            {
              string sb = (string)Column.ConvertToColumnType_TypeSafe(compareValue, ColumnType.String, _importer.GetFormatProvider(_configs[0].SourceColumnIndex), true);
              sb = Trim(sb, _configs[0].TrimmedCharacters);

              if (_configs[0].UseAdditionalMatchings)
              {
                // An exact hit is returned before any substitution, so values that already exist
                // in the layer are never remapped.
                if (_searchIndex.SearchAll(sb, ImportMatchType.Exact).Any())
                  return _searchIndex.SearchAll(sb, ImportMatchType.Exact).First().Key;

                sb = (string)TransformAdditionalMatching(sb, 0, ref autoCorrected);
              }

              if (_searchIndex.SearchAll(sb, matchType).Any())
                return _searchIndex.SearchAll(sb, matchType).First().Key;

              return -1;
            }

            object o;
            try
            {
              // With trimming, the number is first turned into text, shortened, and then parsed
              // again as a Real.
              if (_configs[0].TrimmedCharacters > 0)
              {
                o = Column.ConvertToColumnType_TypeSafe(compareValue, ColumnType.String, _importer.GetFormatProvider(_configs[0].SourceColumnIndex), true);
                string s = (o is string) ? (string)o : "";
                compareValue = Trim(s, _configs[0].TrimmedCharacters);
              }

              o = Column.ConvertToColumnType_TypeSafe(compareValue, ColumnType.Real, _importer.GetFormatProvider(_configs[0].SourceColumnIndex), true, out autoCorrected);

              // A value that needed autocorrection while being converted counts as no match.
              if (autoCorrected)
                return -1;
            }
            catch (FormatException) { return -1; }

            if (o is double)
            {
              if (_configs[0].UseAdditionalMatchings)
              {
                if (_searchIndex.SearchAll((double)o, ImportMatchType.Exact).Any())
                  return _searchIndex.SearchAll((double)o, ImportMatchType.Exact).First().Key;

                o = TransformAdditionalMatching(o, 0, ref autoCorrected);
              }

              if (_searchIndex.SearchAll((double)o, matchType).Any())
                return _searchIndex.SearchAll((double)o, matchType).First().Key;

              return -1;
            }
            else // SQL.NULL
              return -1;
          }

          // use database
          object sqlObj = Column.ConvertToColumnType_TypeSafe(compareValue, _configs[0].CompareAsText ? ColumnType.String : ColumnType.Real, _importer.GetFormatProvider(_configs[0].SourceColumnIndex), true);
          // Database path, used when no in-memory index exists. FindValue returns an unsorted row
          // index, which is converted to the sorted index so both paths report the same kind of
          // index.
          if (sqlObj == null || Convert.IsDBNull(sqlObj)) return -1;

          int matchIndex;

          if (_configs[0].UseAdditionalMatchings)
          {
            matchIndex = ((Column)_configs[0].LayerColumn).FindValue(sqlObj, ImportMatchType.Exact, 0);

            if (matchIndex < 0)
            {
              sqlObj = TransformAdditionalMatching(sqlObj, 0, ref autoCorrected);
              matchIndex = ((Column)_configs[0].LayerColumn).FindValue(sqlObj, matchType, 0);
            }
          }
          else
          {
            matchIndex = ((Column)_configs[0].LayerColumn).FindValue(sqlObj, matchType, 0);
          }

          if (matchIndex < 0) return -1;

          try { return ((Layer)_configs[0].LayerColumn.Layer).UnsortedIndexToSortedIndex_Impl(matchIndex); }
          catch (FormatException) { return -1; }
        }
        finally
        {
          ((IProjectMember)_configs[0].LayerColumn.Layer).CommitTransaction();
        }
      }

      /// <summary>
      /// Produces the first-level candidates as (sorted row index, autocorrected) pairs. A non-null
      /// override replaces the config's match type.
      /// </summary>
      private IEnumerable<KeyValuePair<int, bool>> GetTargetIndices_FirstColumn(object[] row, ImportMatchType? matchTypeOverride)
      {
        bool autoCorrected = false;

        ImportMatchType matchType = _configs[0].MatchType;
        if (matchTypeOverride != null) matchType = (ImportMatchType)matchTypeOverride;

        InitIndex();

        if (_searchIndex != null)
        {
          if (_configs[0].CompareAsText)
          {
            // Any conversion result that is not a string is compared as an empty string.
            string sb = "";
            object compareValue = Column.ConvertToColumnType_TypeSafe(row[_configs[0].SourceColumnIndex], ColumnType.String, _importer.GetFormatProvider(_configs[0].SourceColumnIndex), true);
            if (compareValue is string)
              sb = (string)compareValue;

            sb = Trim(sb, _configs[0].TrimmedCharacters);

            if (_configs[0].UseAdditionalMatchings)
            {
              // An exact hit is returned unflagged; only a match found after substitution is
              // marked through MixAutocorrected.
              if (_searchIndex.SearchAll(sb, ImportMatchType.Exact).Any())
                return _searchIndex.SearchAll(sb, ImportMatchType.Exact);

              sb = (string)TransformAdditionalMatching(sb, 0, ref autoCorrected);
            }

            return MixAutocorrected(_searchIndex.SearchAll(sb, matchType), autoCorrected);
          }
          else
          {
            object o;
            try
            {
              object vOrg = row[_configs[0].SourceColumnIndex];

              if (_configs[0].TrimmedCharacters > 0)
              {
                object compareValue = Column.ConvertToColumnType_TypeSafe(vOrg, ColumnType.String, _importer.GetFormatProvider(_configs[0].SourceColumnIndex), true);
                string sb = (compareValue is string) ? (string)compareValue : "";

                vOrg = Trim(sb, _configs[0].TrimmedCharacters);
              }

              o = Column.ConvertToColumnType_TypeSafe(vOrg, ColumnType.Real, _importer.GetFormatProvider(_configs[0].SourceColumnIndex), true);

              // A null or unparseable number yields no candidates instead of an exception.
              if (o == null || Convert.IsDBNull(o))
                return new KeyValuePair<int, bool>[0];
            }
            catch (FormatException) { return new KeyValuePair<int, bool>[0]; }

            // index vs. database - int or double?
            if (o is double)
            {
              if (_configs[0].UseAdditionalMatchings)
              {
                if (_searchIndex.SearchAll((double)o, ImportMatchType.Exact).Any())
                  return _searchIndex.SearchAll((double)o, ImportMatchType.Exact);
              }

              // TransformAdditionalMatching returns the value unchanged when the config does not
              // use additional matchings, so a substitution only happens here after the exact
              // search above has found nothing.
              o = TransformAdditionalMatching(o, 0, ref autoCorrected);
              return MixAutocorrected(_searchIndex.SearchAll((double)o, matchType), autoCorrected);
            }
            else // SQL.NULL
              return new KeyValuePair<int, bool>[0];
          }
        }
        else
        {
          // Without an index, FindValue returns at most one row, so this path yields zero or one
          // candidate.
          object compareValue;
          try
          {
            compareValue = Column.ConvertToColumnType_TypeSafe(row[_configs[0].SourceColumnIndex], _configs[0].CompareAsText ? ColumnType.String : ColumnType.Real, _importer.GetFormatProvider(_configs[0].SourceColumnIndex), true);

            if (compareValue == null || Convert.IsDBNull(compareValue))
              return new KeyValuePair<int, bool>[0];
          }
          catch (FormatException) { return new KeyValuePair<int, bool>[0]; }

          int index;

          if (_configs[0].UseAdditionalMatchings)
          {
            index = ((Column)_configs[0].LayerColumn).FindValue(compareValue, ImportMatchType.Exact, 0);

            if (index < 0)
            {
              compareValue = TransformAdditionalMatching(compareValue, 0, ref autoCorrected);
              index = ((Column)_configs[0].LayerColumn).FindValue(compareValue, matchType, 0);
            }
          }
          else
          {
            index = ((Column)_configs[0].LayerColumn).FindValue(compareValue, matchType, 0);
          }

          if (index < 0)
            return new KeyValuePair<int, bool>[0];

          object layerValue;
          try
          {
            // Reads the layer value at the found row and converts it the same way as the source
            // value; a null result or a FormatException means no candidate.
            layerValue = Column.ConvertToColumnType_TypeSafe(_configs[0].LayerColumn[index], _configs[0].CompareAsText ? ColumnType.String : ColumnType.Real, _importer.GetFormatProvider(_configs[0].SourceColumnIndex), true);
            if (layerValue == null || Convert.IsDBNull(layerValue))
              return new KeyValuePair<int, bool>[0];
          }
          catch (FormatException) { return new KeyValuePair<int, bool>[0]; }

          autoCorrected |= layerValue.Equals(compareValue);

          // FindValue returns an unsorted row index, so it is converted to the sorted form that
          // all candidates carry.
          return new KeyValuePair<int, bool>[] {  new KeyValuePair<int, bool>(
            ((Column)_configs[0].LayerColumn).Layer.UnsortedIndexToSortedIndex_Impl(index),
            autoCorrected) };
        }
      }

      /// <summary>
      /// Lazily ORs the flag into every pair, so a match found through substitution stays flagged.
      /// </summary>
      private IEnumerable<KeyValuePair<int, bool>> MixAutocorrected(IEnumerable<KeyValuePair<int, bool>> list, bool autocorrected)
      {
        foreach (var kvp in list)
          yield return new KeyValuePair<int, bool>(kvp.Key, kvp.Value || autocorrected);
      }

      /// <summary>
      /// Keeps a candidate from the previous level only if this config's layer value matches the
      /// row, and carries the candidate's flag forward. For example, rows 4 and 9 from the first
      /// column shrink to just 9 when only row 9 has the right second value. Candidates are
      /// evaluated lazily, one at a time.
      /// </summary>
      private IEnumerable<KeyValuePair<int, bool>> GetTargetIndices_AdditionalColumn(object[] row, int colIndex, ImportMatchType? matchTypeOverride)
      {
        foreach (KeyValuePair<int, bool> sortedIndex in GetTargetIndices(row, colIndex - 1, matchTypeOverride))
        {
          bool autoCorrected = sortedIndex.Value;
          // Candidates carry sorted indices, but the layer column is read by unsorted index.
          int unsortedIndex = ((Column)_configs[colIndex].LayerColumn).Layer.SortedIndexToUnsortedIndex_Impl(sortedIndex.Key);

          if (Compare(row[_configs[colIndex].SourceColumnIndex], _configs[colIndex].LayerColumn[unsortedIndex], _configs[colIndex].CompareAsText, _configs[colIndex].TrimmedCharacters, colIndex, ref autoCorrected))
            yield return new KeyValuePair<int, bool>(sortedIndex.Key, autoCorrected);
        }
      }

      /// <summary>
      /// Converts both sides with the source column's number format, to string or Real as
      /// configured. A null, DBNull or FormatException on either side means no match, and a
      /// substitution is tried only after direct equality has failed.
      /// </summary>
      private bool Compare(object srcObject, object layerObject, bool asText, int trimmedChars, int colIndex, ref bool autoCorrected)
      {
        /* normalize */
        try
        {
          // Trimming works on the text form: "12345" with 2 trimmed characters becomes "123"
          // before it is converted to the compare type.
          if (trimmedChars > 0)
          {
            object compareValue = Column.ConvertToColumnType_TypeSafe(srcObject, ColumnType.String, _importer._sourceSchema[_configs[colIndex].SourceColumnIndex].NumberFormat, true);
            string sb = (compareValue is string) ? (string)compareValue : "";

            srcObject = Trim(sb, trimmedChars);
          }
          // srcObject is autocorrected only if untrimmed compare has failed, not now!

          srcObject = Column.ConvertToColumnType_TypeSafe(srcObject, asText ? ColumnType.String : ColumnType.Real, _importer._sourceSchema[_configs[colIndex].SourceColumnIndex].NumberFormat, true);
          if (srcObject == null || Convert.IsDBNull(srcObject)) { return false; }
        }
        catch (FormatException) { return false; }

        try
        {
          layerObject = Column.ConvertToColumnType_TypeSafe(layerObject, asText ? ColumnType.String : ColumnType.Real, _importer._sourceSchema[_configs[colIndex].SourceColumnIndex].NumberFormat, true);
          if (layerObject == null || Convert.IsDBNull(layerObject)) { return false; }
        }
        catch (FormatException) { return false; }

        /* compare */
        if (srcObject.Equals(layerObject))
          return true;

        srcObject = TransformAdditionalMatching(srcObject, colIndex, ref autoCorrected);
        return srcObject.Equals(layerObject);
      }

      /// <summary>
      /// Returns the mapped replacement when the value is a key in the shared map, and sets the
      /// flag; any other value comes back unchanged. The value must already be a string for text
      /// configs or a double for numeric ones, because it is cast directly; with a map entry 10115
      /// → 10117, 10115.0 becomes 10117.0.
      /// </summary>
      private object TransformAdditionalMatching(object obj, int colIndex, ref bool autoCorrected)
      {
        if (_configs[colIndex].UseAdditionalMatchings == false) return obj;

        if (_configs[colIndex].CompareAsText)
        {
          if (_additionalStringMatches == null)
            return obj;

          string v = (string)obj;

          if (_additionalStringMatches.ContainsKey(v))
          {
            autoCorrected = true;
            return _additionalStringMatches[v];
          }
          else return obj;
        }
        else
        {
          if (_additionalNumericMatches == null)
            return obj;

          double v = (double)obj;

          if (_additionalNumericMatches.ContainsKey(v))
          {
            autoCorrected = true;
            return _additionalNumericMatches[v];
          }
          else return obj;
        }
      }

      /// <summary>
      /// Removes characters from the end: "12345" with 2 gives "123", and a trim count at least as
      /// long as the string, such as "ab" with 3, gives an empty string.
      /// </summary>
      private string Trim(string s, int trimmedChars)
      {
        if (trimmedChars == 0) return s;

        if (s.Length - trimmedChars <= 0)
          return "";
        else
          return s.Substring(0, s.Length - trimmedChars);
      }

      /// <summary>
      /// Uses only the first candidate and returns either a random point or the centroid of its
      /// geometry, or null when nothing matches. The geocoder outputs are always reset to null. The
      /// autoCorrected flag is only ever set to true here, so the caller has to initialise it.
      /// </summary>
      public Point? GetGeometry(object[] row, ref GeocodeResult? gcr, ref Geocoder.Geocoder gc, ImportMatchType? matchTypeOverride, ref bool autoCorrected)
      {
        gcr = null; gc = null;

        foreach (KeyValuePair<int, bool> sortedIndex in GetTargetIndices(-1, row, matchTypeOverride))
        {
          if (sortedIndex.Value) autoCorrected = true;
          int unsortedIndex = ((Column)_configs[0].LayerColumn).Layer.SortedIndexToUnsortedIndex_Impl(sortedIndex.Key);
          
          if (_returnRandomPoint)
            return ((Column)_configs[0].LayerColumn).Layer.GetGeoRandomPoint_Unsorted(unsortedIndex);
          else
            return ((Column)_configs[0].LayerColumn).Layer.GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);
        }

        return null;
      }

      /// <summary>
      /// Stores one MatchErrorMatchCol record for each configured source column, tagged with this
      /// matcher's index.
      /// </summary>
      public void StoreMatchError(Int32 index, object[] record)
      {
        foreach (MatchColumnConfiguration mConfig in _configs)
          _importer.StoreError(ErrorDescription.ErrorType.MatchErrorMatchCol, index, mConfig.SourceColumnIndex, _importer.GetMatcherIndex(this));
      }
    }

  }

}
